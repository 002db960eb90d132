// Stand-in for the engine's ResourceKeyContentCategory: the kinds of exported content.
namespace Sims3.SimIFace
{
    public enum ResourceKeyContentCategory
    {
        None = 0,
        HouseholdPC = 1,
        LotPC = 2,
        kSimDescription = 3,
        Household = 4,
        Lot = 5,
        HouseholdMAC = 6
    }
}
