// Stand-in for the engine UI's message box: a title and a message with an OK button.
namespace Sims3.UI
{
    public class SimpleMessageDialog : ModalDialog
    {
        public readonly string Title;
        public readonly string Message;

        public SimpleMessageDialog(string title, string message, PauseMode pauseMode) : this(title, message, pauseMode, "SimpleMessageDialog")
        {
        }

        public SimpleMessageDialog(string title, string message, PauseMode pauseMode, string layoutName) : base(layoutName, 1, true, pauseMode, null)
        {
            Title = title;
            Message = message;
        }

        public static void Show(string title, string message)
        {
            Show(title, message, PauseMode.PauseSimulator);
        }

        public static void Show(string title, string message, string layoutName)
        {
            if (EnableModalDialogs)
            {
                new SimpleMessageDialog(title, message, PauseMode.PauseSimulator, layoutName).StartModal();
            }
        }

        public static void ShowSocialGroup(string title, string message, PauseMode pauseMode)
        {
            if (EnableModalDialogs)
            {
                new SimpleMessageDialog(title, message, pauseMode, "SocialGroupMessageDialog").StartModal();
            }
        }

        public static void Show(string title, string message, PauseMode pauseMode)
        {
            if (EnableModalDialogs)
            {
                new SimpleMessageDialog(title, message, pauseMode).StartModal();
            }
        }
    }
}
