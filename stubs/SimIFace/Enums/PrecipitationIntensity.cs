// Stand-in for the engine's PrecipitationIntensity: how hard it rains or snows.
namespace Sims3.SimIFace.Enums
{
    public enum PrecipitationIntensity
    {
        None = 0,
        Heavy = 1,
        Medium = 2,
        Large = 3,
        Small = 4,
        High = 5,
        INVALID = 6,
        Moderate = 7
    }
}
