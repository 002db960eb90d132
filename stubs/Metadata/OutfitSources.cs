// Stand-in for the engine's flags of places outfits can come from.
namespace Sims3.Metadata
{
    [System.Flags]
    public enum OutfitSources
    {
        SavedOutfits = 1,
        Packaged = 2,
        LocalHouseholds = 4,
        Global = 8,
        DownloadFolder = 16,
        CAX = 32
    }
}
