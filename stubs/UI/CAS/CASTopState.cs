// Stand-in for the engine UI's top-level create-a-sim screens.
namespace Sims3.UI.CAS
{
    public enum CASTopState
    {
        None,
        Basics,
        Appearance,
        Clothing,
        Personality,
        Finish
    }
}
