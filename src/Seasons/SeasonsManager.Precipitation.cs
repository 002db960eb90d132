/*
 * Keeps the current wind on the seasons manager instance and answers whether rain or snow is
 * falling. When no instance exists, the wind getters return zero and None, and SetWind does
 * nothing. Both precipitation checks read the weather manager's current event, and the terrain
 * cover check also counts the magical rains as rain.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.Weather;

namespace Sims3.Gameplay.Seasons
{
    public partial class SeasonsManager
    {
        private float mWindStrength;
        private WindIntensity mWindIntensity = WindIntensity.None;

        public static float CurrentWindStrength
        {
            get { return sInstance != null ? sInstance.mWindStrength : 0f; }
        }

        public static WindIntensity CurrentWindIntensity
        {
            get { return sInstance != null ? sInstance.mWindIntensity : WindIntensity.None; }
        }

        public static void SetWind(float windStrength, WindIntensity windIntensity)
        {
            if (sInstance != null)
            {
                sInstance.mWindStrength = windStrength;
                sInstance.mWindIntensity = windIntensity;
            }
        }

        private partial class WeatherManager
        {
            public bool IsRaining(out PrecipitationIntensity intensity)
            {
                return IsPrecipitating(Weather.Rain, out intensity);
            }

            public bool IsSnowing(out PrecipitationIntensity intensity)
            {
                return IsPrecipitating(Weather.Snow, out intensity);
            }

            private bool IsPrecipitating(Weather weather, out PrecipitationIntensity intensity)
            {
                PrecipitationEvent precipitation = mCurrentEvent as PrecipitationEvent;
                // Only a current, unstopped precipitation event of the requested type counts, and
                // even then an intensity of None reports false.
                if (precipitation != null && !precipitation.Stopped && precipitation.Type == weather)
                {
                    intensity = precipitation.GetIntensity();
                    return intensity != PrecipitationIntensity.None;
                }
                // Any other event, or no event, reports None as well as false, so callers always
                // receive a defined intensity.
                intensity = PrecipitationIntensity.None;
                return false;
            }
        }

        private partial class TerrainCoverManager
        {
            // Any falling water wets the ground: rain, and the magical rains that fall like it.
            private static bool IsEffectivelyRaining(out PrecipitationIntensity intensity)
            {
                if (IsRaining(out intensity))
                {
                    return true;
                }
                Weather weather = CurrentWeather;
                if (weather == Weather.BewitchingRain || weather == Weather.RevivingSprinkle)
                {
                    // These rains carry no intensity of their own here, so a fixed Medium is
                    // reported. Real rain is checked first and keeps its own intensity.
                    intensity = PrecipitationIntensity.Medium;
                    return true;
                }
                intensity = PrecipitationIntensity.None;
                return false;
            }
        }
    }
}
