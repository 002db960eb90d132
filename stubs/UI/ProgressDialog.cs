// Stand-in for the engine UI's busy box shown while the game saves or loads.
namespace Sims3.UI
{
    public static class ProgressDialog
    {
        private static bool sShowing;
        private static string sText;
        private static bool sCursorOnly;

        public static bool IsShowing
        {
            get { return sShowing; }
        }

        public static string Text
        {
            get { return sText; }
        }

        public static bool CursorOnly
        {
            get { return sCursorOnly; }
        }

        public static void Show()
        {
            Show(null, true);
        }

        public static void Show(string text)
        {
            Show(text, true);
        }

        public static void Show(string text, bool showCursor)
        {
            sShowing = true;
            sText = text;
            sCursorOnly = false;
        }

        public static void ShowCursorOnly()
        {
            sShowing = true;
            sText = null;
            sCursorOnly = true;
        }

        public static void Close()
        {
            sShowing = false;
            sText = null;
            sCursorOnly = false;
        }
    }
}
