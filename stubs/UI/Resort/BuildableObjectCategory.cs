// Stand-in for the engine UI's resort buildable object categories.
namespace Sims3.UI.Resort
{
    public enum BuildableObjectCategory
    {
        kNone,
        kTree,
        kLandscapeAndGrass,
        kHedges
    }
}
