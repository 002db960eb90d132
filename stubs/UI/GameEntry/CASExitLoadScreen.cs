// Stand-in for the engine UI's loading screen shown while leaving create-a-sim.
namespace Sims3.UI.GameEntry
{
    public static class CASExitLoadScreen
    {
        public static bool IsShowing { get; private set; }
        public static bool Animated { get; private set; }

        public static void Show(bool animated)
        {
            IsShowing = true;
            Animated = animated;
        }

        public static void Close()
        {
            IsShowing = false;
        }
    }
}
