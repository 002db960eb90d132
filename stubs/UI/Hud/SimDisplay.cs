// Stand-in for the engine UI's sim display panel: the job tracker and the weather wave indicator.
namespace Sims3.UI.Hud
{
    public static class SimDisplay
    {
        public enum WaveTypes
        {
            None,
            HeatWave,
            ColdWave
        }

        public static bool JobTrackerVisibility { get; set; }
    }
}
