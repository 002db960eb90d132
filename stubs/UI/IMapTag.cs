// Stand-in for the engine UI's map tag: a marker the map view shows over a lot or object.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public interface IMapTag
    {
        ulong LotId { get; }
        MapTagType TagType { get; }
        ObjectGuid ObjectGuid { get; }
    }
}
