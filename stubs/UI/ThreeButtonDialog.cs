// Stand-in for the engine UI's three-choice question box; unanswered, it answers with the third (cancel) button.
namespace Sims3.UI
{
    public class ThreeButtonDialog : ModalDialog
    {
        public enum ButtonPressed
        {
            FirstButton,
            SecondButton,
            ThirdButton
        }

        public readonly string Prompt;
        public readonly string[] ButtonTexts;
        private ButtonPressed mResult = ButtonPressed.ThirdButton;

        public ThreeButtonDialog(string prompt, string first, string second, string third) : base("ThreeButtonDialog", 1, true, PauseMode.PauseSimulator, null)
        {
            Prompt = prompt;
            ButtonTexts = new string[] { first, second, third };
            OkayID = 1;
            CancelID = 3;
        }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == 1 ? ButtonPressed.FirstButton : endID == 2 ? ButtonPressed.SecondButton : ButtonPressed.ThirdButton;
            return true;
        }

        // A button by its number or text; yes presses the first.
        protected override uint Answer(string answer)
        {
            int button = Row(answer, 3, delegate(int i) { return ButtonTexts[i]; });
            return button >= 0 ? (uint)(button + 1) : base.Answer(answer);
        }

        public static ButtonPressed Show(string prompt, string first, string second, string third)
        {
            ThreeButtonDialog dialog = new ThreeButtonDialog(prompt, first, second, third);
            if (EnableModalDialogs)
            {
                dialog.StartModal();
            }
            return dialog.mResult;
        }
    }
}
