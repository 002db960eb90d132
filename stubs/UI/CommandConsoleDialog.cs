// Stand-in for the engine UI's cheat console window; with no player to type, it opens and is closed again.
namespace Sims3.UI
{
    public static class CommandConsoleDialog
    {
        public static int TimesShown { get; private set; }

        public static void Show()
        {
            TimesShown++;
        }
    }
}
