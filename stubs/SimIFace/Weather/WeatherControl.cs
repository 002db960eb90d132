// Stand-in for the engine's weather renderer control: the weather settings in force and what the seasons system last
// told it (precipitation, fog, heat shimmer, leaves, snow and wetness cover, season, sun offsets). Nothing is drawn.
using Sims3.SimIFace.Enums;

namespace Sims3.SimIFace.Weather
{
    public class WeatherSettings
    {
        public static readonly WeatherSettings DefaultSettings = new WeatherSettings();

        public WeatherTerrainType WeatherTerrain = WeatherTerrainType.Normal;
    }

    public static class WeatherControl
    {
        public static WeatherSettings Settings = WeatherSettings.DefaultSettings;
        public static PrecipitationType Precipitation;
        public static float PrecipitationAmount;
        public static PrecipitationIntensity Intensity = PrecipitationIntensity.None;
        public static float FogStrength;
        public static float FogTime;
        public static float HeatShimmer;
        public static float Cloudiness;
        public static float TreeLeafColor;
        public static float TreeLeafAmount;
        public static bool LeavesRegrowing;
        public static Season CurrentSeason;
        public static float SunriseOffset;
        public static float SunsetOffset;
        public static float WorldLeavesAmount;
        public static WeatherTerrainType WeatherTerrain = WeatherTerrainType.Normal;
        public static float[] TerrainCover = new float[6];
        public static int SettingsSent;

        public static void SetPrecipitation(PrecipitationType type, float amount, PrecipitationIntensity intensity)
        {
            Precipitation = type;
            PrecipitationAmount = amount;
            Intensity = intensity;
        }

        public static void ClearPrecipitation()
        {
            PrecipitationAmount = 0f;
            Intensity = PrecipitationIntensity.None;
        }

        public static void SetFogStrength(float strength, float time)
        {
            FogStrength = strength;
            FogTime = time;
        }

        public static void SetHeatShimmer(float amount) { HeatShimmer = amount; }
        public static void SetCloudinessTarget(float cloudiness) { Cloudiness = cloudiness; }
        public static void SetCurrentSeason(Season season) { CurrentSeason = season; }
        public static void SetWorldLeavesAmount(float amount) { WorldLeavesAmount = amount; }
        public static void SetWeatherTerrain(WeatherTerrainType terrain) { WeatherTerrain = terrain; }

        public static void SetTreeLeafCover(float color, float amount, bool regrowing)
        {
            TreeLeafColor = color;
            TreeLeafAmount = amount;
            LeavesRegrowing = regrowing;
        }

        public static void SetSunriseAndSunsetTimeOffsets(float sunrise, float sunset)
        {
            SunriseOffset = sunrise;
            SunsetOffset = sunset;
        }

        public static void SetTerrainCoverAmounts(float frost, float snow, bool snowMelting, float snowTrackDepth, float wetness, float pondFreeze)
        {
            TerrainCover = new float[] { frost, snow, snowMelting ? 1f : 0f, snowTrackDepth, wetness, pondFreeze };
        }

        /// <summary>
        /// This stub only counts the calls. None of the fields above is read or sent anywhere, so a
        /// host can check how often settings went out but not what they held.
        /// </summary>
        public static void SendSettings()
        {
            SettingsSent++;
        }
    }
}
