// Stand-in for the engine's WindIntensity: how hard the wind blows.
namespace Sims3.SimIFace.Enums
{
    public enum WindIntensity
    {
        None = 0,
        Moderate = 1,
        Light = 2,
        Heavy = 3
    }
}
