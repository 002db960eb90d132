// Stand-in for the engine UI's tutorial bubble: a lesson text pointing at a HUD control, with Next and Exit buttons; it keeps
// the texts it was asked to show.
namespace Sims3.UI.CAS
{
    public static class TutorialBubbleDialog
    {
        public delegate void ButtonPressedEventHandler();

        public enum Image
        {
            None
        }

        private static ButtonPressedEventHandler sButtonPressed;

        public static readonly System.Collections.Generic.List<string> Shown = new System.Collections.Generic.List<string>();

        public static bool IsShowing { get; private set; }
        public static string TextKey { get; private set; }
        public static uint ControlId { get; private set; }
        public static bool NextVisible { get; private set; }
        public static bool NextEnabled { get; set; }
        public static bool ExitButtonHidden { get; private set; }
        public static string NextButtonText { get; private set; }

        /// <summary>
        /// This stub keeps only textKey, controlId and nextVisible. It ignores image, showTail and
        /// arrowDelaySeconds, which the game's bubble uses to draw its picture and the tail that
        /// points at the control.
        /// </summary>
        public static void Show(string textKey, uint controlId, bool nextVisible, Image image, bool showTail, float arrowDelaySeconds)
        {
            TextKey = textKey;
            Shown.Add(textKey);
            ControlId = controlId;
            NextVisible = nextVisible;
            IsShowing = true;
        }

        public static void Close()
        {
            IsShowing = false;
            sButtonPressed = null;
            ExitButtonHidden = false;
        }

        public static void AddButtonPressedHandler(ButtonPressedEventHandler handler)
        {
            sButtonPressed += handler;
        }

        public static void SetNextButtonText(string text)
        {
            NextButtonText = text;
        }

        public static void HideExitButton()
        {
            ExitButtonHidden = true;
        }

        public static void PressNext()
        {
            if (IsShowing && NextEnabled && sButtonPressed != null)
            {
                sButtonPressed();
            }
        }
    }
}
