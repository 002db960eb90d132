// Stand-in for the engine UI's create-a-sim loading screen.
namespace Sims3.UI.CAS
{
    public static class LoadScreen
    {
        private static bool sShowing;

        public static void Show()
        {
            sShowing = true;
        }

        public static void Close()
        {
            sShowing = false;
        }

        public static bool Loading()
        {
            return sShowing;
        }
    }
}
