// Stand-in for the engine UI's life event natures.
namespace Sims3.UI.CAS
{
    public enum LifeEventNature
    {
        Neutral,
        Good,
        Bad
    }
}
