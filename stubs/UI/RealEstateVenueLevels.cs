// Stand-in for the engine UI's real estate venue levels, lowest first.
namespace Sims3.UI
{
    public enum RealEstateVenueLevels
    {
        Nonexistant,
        Offline,
        Level1,
        Level3
    }
}
