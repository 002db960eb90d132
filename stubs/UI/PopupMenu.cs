// Stand-in for the engine UI's popup (options) menu.
namespace Sims3.UI
{
    public static class PopupMenu
    {
        public static bool OptionsOpen { get; set; }

        public static void CloseOptions()
        {
            OptionsOpen = false;
        }
    }
}
