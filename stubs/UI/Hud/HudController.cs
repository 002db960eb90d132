// Stand-in for the engine UI's HUD controller: which HUD panel is open and which modes the HUD offers.
namespace Sims3.UI.Hud
{
    /// <summary>
    /// Holds HUD flags in static fields set by calls; Unload also resets the open info panel to
    /// None.
    /// </summary>
    public static class HudController
    {
        private static bool sLoaded;
        private static InfoState sInfoState = InfoState.None;

        public static bool AllowMapViewController { get; set; } = true;
        public static bool EnableBuildMode { get; set; } = true;
        public static bool EnableBuyMode { get; set; } = true;
        public static bool FullHudShown { get; private set; }

        public static bool IsLoaded
        {
            get { return sLoaded; }
        }

        public static InfoState InfoState
        {
            get { return sInfoState; }
        }

        public static void Load()
        {
            sLoaded = true;
        }

        public static void Unload()
        {
            sLoaded = false;
            sInfoState = InfoState.None;
        }

        public static void SetInfoState(InfoState state)
        {
            sInfoState = state;
        }

        public static void ForceShowFullHud()
        {
            FullHudShown = true;
        }
    }
}
