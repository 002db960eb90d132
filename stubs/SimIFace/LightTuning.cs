// Stand-in for the engine's LightTuning: the lighting presets of the world.
namespace Sims3.SimIFace
{
    public enum LightTuning
    {
        All = 0,
        SimRoom = 1,
        NightFullMoon = 2,
        DayClassic = 3
    }
}
