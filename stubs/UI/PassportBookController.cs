// Stand-in for the engine UI's passport book panel: opened from the HUD; it pauses the game speed while open and restores it.
namespace Sims3.UI
{
    public static class PassportBookController
    {
        public static bool IsShowing { get; private set; }
        public static int SpeedRestores { get; private set; }

        public static void Show()
        {
            IsShowing = true;
        }

        public static void SetSpeedToPrePassportSpeed()
        {
            IsShowing = false;
            SpeedRestores++;
        }
    }
}
