// Stand-in for the engine UI's screen capture overlay: a still picture laid over the screen while the world changes under it.
namespace Sims3.UI.GameEntry
{
    public static class ScreenCaptureOverlay
    {
        private static bool sShowing;

        public static bool IsShowing
        {
            get { return sShowing; }
        }

        public static void Display(bool show)
        {
            Display(show, false);
        }

        public static void Display(bool show, bool updateScrim)
        {
            sShowing = show;
        }
    }
}
