// Stand-in for the engine UI's yes/no question box; unanswered, it answers no.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class TwoButtonDialog : ModalDialog
    {
        public const string kLayoutName = "TwoButtonDialog";
        public const uint kYesButton = 1;
        public const uint kNoButton = 2;

        public readonly string Prompt;
        public readonly string YesText;
        public readonly string NoText;
        public readonly bool YesEnabled;
        public readonly bool NoEnabled;
        public readonly Vector2 Position;
        protected bool mResult;

        public TwoButtonDialog(string prompt, string yesText, string noText, PauseMode pauseMode)
            : this(prompt, yesText, noText, true, true, new Vector2(-1f, -1f), false, kLayoutName, pauseMode)
        {
        }

        public TwoButtonDialog(string prompt, string yesText, string noText, bool yesEnabled, bool noEnabled, Vector2 position, bool disableTooltip, string layoutName)
            : this(prompt, yesText, noText, yesEnabled, noEnabled, position, disableTooltip, layoutName, PauseMode.PauseSimulator)
        {
        }

        private TwoButtonDialog(string prompt, string yesText, string noText, bool yesEnabled, bool noEnabled, Vector2 position, bool disableTooltip, string layoutName, PauseMode pauseMode)
            : base(layoutName, 1, true, pauseMode, null)
        {
            Prompt = prompt;
            YesText = yesText;
            NoText = noText;
            YesEnabled = yesEnabled;
            NoEnabled = noEnabled;
            Position = position;
            OkayID = kYesButton;
            CancelID = kNoButton;
        }

        public bool Result
        {
            get { return mResult; }
        }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID;
            return true;
        }

        public static bool Show(string prompt, string yesText, string noText)
        {
            return Show(prompt, yesText, noText, false);
        }

        public static bool Show(string prompt, string yesText, string noText, bool pauseGame)
        {
            if (!EnableModalDialogs)
            {
                return false;
            }
            TwoButtonDialog dialog = new TwoButtonDialog(prompt, yesText, noText, pauseGame ? PauseMode.PauseSimulator : PauseMode.NoPause);
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
