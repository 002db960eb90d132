// Stand-in for the engine UI's screen grab (photo or painting capture) tool: the player frames a region; with no player, a
// capture is cancelled and nothing is in progress.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public static class ScreenGrabController
    {
        public static bool InProgress { get; private set; }
        public static uint LastType { get; private set; }

        public static bool Capture(uint type, uint initialFrame, uint minFrame, uint maxFrame, uint initialStyle,
            ref uint x, ref uint y, ref uint width, ref uint height, ref uint frame, ref PaintingStyle style)
        {
            LastType = type;
            if (!ModalDialog.EnableModalDialogs)
            {
                return false;
            }
            InProgress = true;
            frame = initialFrame;
            style = (PaintingStyle)initialStyle;
            Cancel();
            return false;
        }

        public static void Cancel()
        {
            InProgress = false;
        }
    }
}
