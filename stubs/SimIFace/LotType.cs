// Stand-in for the engine's LotType: the kind of a lot (residential, commercial, ...).
namespace Sims3.SimIFace
{
    public enum LotType
    {
        Residential = 1,
        Commercial = 2,
        Community = 3,
        Tutorial = 4,
        World = 5,
        Unknown = 0,
        SameWorld = 6,
        None_Apartment = 7,
        City = 8
    }
}
