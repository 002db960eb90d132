// Stand-in for the engine's PrecipitationIntensity: how hard it rains or snows. The gameplay indexes its three-entry
// tuning arrays (light, moderate, heavy) by it and takes 2 as the peak (High, Heavy: WeatherManager GetIntensity,
// GetCloudinessIntensity), so the light, moderate and heavy names share 0, 1 and 2.
namespace Sims3.SimIFace.Enums
{
    public enum PrecipitationIntensity
    {
        None = 0,
        Small = 0,
        Medium = 1,
        Moderate = 1,
        Large = 2,
        Heavy = 2,
        High = 2,
        INVALID = 3
    }
}
