// Stand-in for the engine UI's screenshot flash effect.
namespace Sims3.UI.Dialogs
{
    public static class CameraFlash
    {
        public static int Flashes { get; private set; }

        public static void Flash()
        {
            Flashes++;
        }
    }
}
