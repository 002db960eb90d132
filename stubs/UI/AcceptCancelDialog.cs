// Stand-in for the engine UI's accept/cancel question box; unanswered, it answers cancel.
namespace Sims3.UI
{
    public class AcceptCancelDialog : ModalDialog
    {
        public readonly string Prompt;
        private bool mResult;

        public AcceptCancelDialog(string prompt, bool pauseGame) : base("AcceptCancelDialog", 1, true, pauseGame ? PauseMode.PauseSimulator : PauseMode.NoPause, null)
        {
            Prompt = prompt;
            OkayID = 1;
            CancelID = 2;
        }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID;
            return true;
        }

        public static bool Show(string prompt)
        {
            return Show(prompt, false);
        }

        public static bool Show(string prompt, bool pauseGame)
        {
            if (!EnableModalDialogs)
            {
                return false;
            }
            AcceptCancelDialog dialog = new AcceptCancelDialog(prompt, pauseGame);
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
