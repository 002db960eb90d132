// Stand-in for the engine UI's kinds of thing a sim can know about another.
namespace Sims3.UI.CAS
{
    public enum KnownInfoType
    {
        Career,
        Degree,
        Trait,
        RelationShip,
        Partner,
        DegreeElement,
        Zodiac,
        School,
        Rich,
        Millionaire,
        Description,
        Celebrity,
        AlmaMater
    }
}
