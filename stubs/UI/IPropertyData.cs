// Stand-in for the engine UI's view of a real estate property (a lot or venue a household owns).
using Sims3.SimIFace;

namespace Sims3.UI
{
    public interface IPropertyData
    {
        ulong LotId { get; }
        ObjectGuid ObjectId { get; }
        WorldName World { get; }
        RealEstatePropertyType PropertyType { get; }
    }
}
