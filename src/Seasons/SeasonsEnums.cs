/*
 * Short-backed pond states and snow levels (SnowMedium aliases Medium), plus uint debug flags, one
 * bit each, so TemperatureOverride | WindIntensityOverride equals 5.
 */
namespace Sims3.Gameplay.Seasons
{
    public enum PondState : short
    {
        Liquid = 0,
        FreezingMelting = 1,
        FrozenSolid = 2,
        TryingToMelt = 3
    }

    public enum SnowLevel : short
    {
        None = 0,
        Low = 1,
        Medium = 2,
        Deep = 3,
        SnowMedium = Medium
    }

    public enum SeasonsDebugFlag : uint
    {
        None = 0,
        TemperatureOverride = 1 << 0,
        TreeCycleFastLoop = 1 << 1,
        WindIntensityOverride = 1 << 2
    }
}
