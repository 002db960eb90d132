// Stand-in for the engine UI's in-game store browser: whether it is available and which page it was last asked to open.
namespace Sims3.UI
{
    public static class InGameBrowser
    {
        public static bool Enable;

        public static string LastPage { get; private set; }

        public static int SharePrompts { get; private set; }

        public static void StartPromptForShareCredentialsTask()
        {
            SharePrompts++;
        }

        public static void Show(string page)
        {
            if (Enable)
            {
                LastPage = page;
            }
        }
    }
}
