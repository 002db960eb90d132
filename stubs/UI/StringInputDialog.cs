// Stand-in for the engine UI's text entry box; unanswered, it is cancelled and gives back no text, unless it can be
// neither cancelled nor left blank: then the task that shows it waits for the player's answer. A box with no cancel button
// refuses a cancel.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class StringInputDialog : ModalDialog
    {
        public enum Validation
        {
            None,
            ValidateDefault,
            Name,
            SimpleName,
            SimNameText,
            SimDescription,
            NoBlankNames,
            OnlyNonEmptyNames,
            OnlyEmptyAllowed,
            OnlyCharacters,
            OnlyLetters,
            FloatOnly,
            CAS,
            AgainstProfanity,
            FILE_NAME_VALIDATION
        }

        public readonly string Title;
        public readonly string Prompt;
        public readonly string DefaultText;
        public readonly int MaxLength;
        public readonly Validation ValidationType;
        private string mResult;

        public StringInputDialog(string title, string prompt, string defaultText, int maxLength, Validation validation, PauseMode pauseMode)
            : base("StringInputDialog", 1, true, pauseMode, null)
        {
            Title = title;
            Prompt = prompt;
            DefaultText = defaultText;
            MaxLength = maxLength;
            ValidationType = validation;
            OkayID = 1;
            CancelID = 2;
        }

        public string Text { get; set; }

        // The cancels the player answered that the box, with no cancel button, refused.
        public int CancelsRefused { get; private set; }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID ? (Text ?? DefaultText) : null;
            if (mResult != null && MaxLength > 0 && mResult.Length > MaxLength)
            {
                mResult = mResult.Substring(0, MaxLength);
            }
            return true;
        }

        // The answer is the text typed; ok keeps the default text, cancel cancels.
        protected override uint Answer(string answer)
        {
            if (string.Equals(answer, "cancel", System.StringComparison.OrdinalIgnoreCase))
            {
                return CancelID;
            }
            if (!IsYes(answer))
            {
                Text = answer;
            }
            return OkayID;
        }

        public static string Show(string title, string prompt, string defaultText)
        {
            return Show(title, prompt, defaultText, -1, Validation.None);
        }

        public static string Show(string title, string prompt, string defaultText, bool numbersOnly)
        {
            return Show(title, prompt, defaultText, -1, numbersOnly ? Validation.FloatOnly : Validation.None);
        }

        public static string Show(string title, string prompt, string defaultText, Validation validation)
        {
            return Show(title, prompt, defaultText, -1, validation);
        }

        public static string Show(string title, string prompt, string defaultText, bool numbersOnly, PauseMode pauseMode)
        {
            return Show(title, prompt, defaultText, -1, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1f, -1f), numbersOnly ? Validation.FloatOnly : Validation.None, numbersOnly, pauseMode, false, false);
        }

        public static string Show(string title, string prompt, string defaultText, bool numbersOnly, bool allowCancel)
        {
            return Show(title, prompt, defaultText, -1, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1f, -1f), numbersOnly ? Validation.FloatOnly : Validation.None, numbersOnly, PauseMode.PauseSimulator, allowCancel, false);
        }

        public static string Show(string title, string prompt, string defaultText, bool numbersOnly, int maxLength)
        {
            return Show(title, prompt, defaultText, maxLength, numbersOnly ? Validation.FloatOnly : Validation.None);
        }

        public static string Show(string title, string prompt, string defaultText, int maxLength, Validation validation)
        {
            return Show(title, prompt, defaultText, maxLength, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1f, -1f), validation, false, PauseMode.PauseSimulator, false, false);
        }

        public static string Show(string title, string prompt, string defaultText, int maxLength, ThumbnailKey thumbnail, Vector2 position, Validation validation, bool numbersOnly, PauseMode pauseMode, bool allowCancel, bool showCheckbox)
        {
            if (!EnableModalDialogs)
            {
                return null;
            }
            // A box that can be neither cancelled nor left blank stays up until the player types an answer: the task that
            // shows it waits for the answer, as the engine's modal dialog holds it. A box with no cancel button takes no cancel:
            // the player's cancel presses nothing, and the box takes the next answer.
            StringInputDialog dialog = new StringInputDialog(title, prompt, defaultText, maxLength, validation, pauseMode);
            bool needsText = validation == Validation.SimNameText || validation == Validation.NoBlankNames || validation == Validation.OnlyNonEmptyNames;
            while (!allowCancel && (Answers.Count > 0 ? string.Equals(Answers.Peek(), "cancel", System.StringComparison.OrdinalIgnoreCase) : needsText && Simulator.CheckYieldingContext(false)))
            {
                if (Answers.Count > 0)
                {
                    Answers.Dequeue();
                    dialog.CancelsRefused++;
                }
                else
                {
                    Simulator.Sleep(1u);
                }
            }
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
