// Stand-in for the engine's MapTagFilterType: the map view filters a map tag shows under.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum MapTagFilterType
    {
        None = 0,
        Any = -1,
        FilterEverything = -1,
        Family = 1 << 0,
        PeopleDot = 1 << 1,
        LocationOrAptMailbox = 1 << 2,
        FilterRelationships = 1 << 3,
        FilterInvestments = 1 << 4,
        SimsSocializing = 1 << 5,
        PurchaseableVenue = 1 << 6,
        PerformanceVenues = 1 << 7,
        NightlifeVenue = 1 << 8,
        Households = 1 << 9,
        FilterNightlife = 1 << 10,
        FilterHomes = 1 << 11,
        CareerLocation = 1 << 12,
        All = -1
    }
}
