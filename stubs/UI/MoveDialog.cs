// Stand-in for the engine UI's household move dialog; unanswered, the household stays where it is.
using Sims3.SimIFace.Enums;
using Sims3.UI.MapView;

namespace Sims3.UI
{
    public static class MoveDialog
    {
        private static IMovingModel sModel;

        public static IMovingModel Model
        {
            get { return sModel; }
        }

        public static bool InProgress()
        {
            return sModel != null;
        }

        public static bool Show(IMovingModel model)
        {
            if (!ModalDialog.EnableModalDialogs)
            {
                return false;
            }
            sModel = model;
            return true;
        }

        /// <summary>
        /// Always CANCEL here, with no answer read from ModalDialog.Answers; the game's dialog
        /// returns the player's choice.
        /// </summary>
        public static MoveDialogBase.Result Run()
        {
            return MoveDialogBase.Result.CANCEL;
        }

        public static MoveDialogBase.Result RunWithPickedLot(ulong lotId, HouseboatSize houseboatSize)
        {
            return MoveDialogBase.Result.CANCEL;
        }

        public static void Shutdown()
        {
            sModel = null;
        }
    }
}
