// Stand-in for the engine's flags of repairs to apply to loaded sims.
namespace Sims3.Metadata
{
    [System.Flags]
    public enum SimFixes
    {
        Patterns = 1,
        Composite = 2,
        Blends = 4
    }
}
