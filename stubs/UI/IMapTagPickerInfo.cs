// Stand-in for the engine UI's map tag picker entry: a lot or place the player can pick on the map.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public interface IMapTagPickerInfo
    {
        ulong LotId { get; }
        ObjectGuid ObjectGuid { get; }
        ObjectGuid NonProxyObjectGuid { get; }
    }
}
