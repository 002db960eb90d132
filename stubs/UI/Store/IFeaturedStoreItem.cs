// Stand-in for the engine UI's featured store item: an item of the online store the UI advertises.
using Sims3.SimIFace;

namespace Sims3.UI.Store
{
    public interface IFeaturedStoreItem
    {
        string Name { get; }
        string OFBId { get; }
        int Price { get; }
        ulong InstanceID { get; }
        uint MoodletIconFlag { get; set; }
        uint MoodletIconDegree { get; set; }
        string WorldFileName { get; set; }
        string MainMenuSetURLPathName { get; set; }
        uint NumberOfLots { get; set; }
        uint NumberOfResidentialLots { get; set; }
        uint NumberOfCommercialLots { get; set; }
        uint NumberOfOccupiedLots { get; set; }
        uint NumberOfSims { get; set; }
        void AddMoodletTextInfo(uint textFlag, uint textDegree);
        void AddWorldBannerKey(ThumbnailKey worldBannerKey);
    }
}
