// Stand-in for the engine UI's border treatments panel (the screen frame shown in some game modes).
namespace Sims3.UI.Hud
{
    public static class BorderTreatmentsController
    {
        public static bool IsShowing { get; private set; }

        public static void Show()
        {
            IsShowing = true;
        }

        public static void Hide()
        {
            IsShowing = false;
        }
    }
}
