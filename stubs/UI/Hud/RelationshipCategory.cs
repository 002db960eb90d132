// Stand-in for the engine UI's relationship panel filters.
namespace Sims3.UI.Hud
{
    public enum RelationshipCategory
    {
        All,
        Work,
        Hunted,
        Household,
        Friends,
        Boss
    }
}
