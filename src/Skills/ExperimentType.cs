/*
 * Names three experiment kinds, each pinned to a fixed ulong starting at 1.
 */
namespace Sims3.Gameplay.Skills
{
    public enum ExperimentType : ulong
    {
        Horticulture = 1,
        GeneSplicing = 2,
        Herbal = 3
    }
}
