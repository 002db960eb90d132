// Stand-in for the engine UI's online login box; with no player to type credentials, no login is made and nothing waits on it.
namespace Sims3.UI.Dialogs
{
    public static class LoginDialog
    {
        public static int PromptCount { get; private set; }
        public static string ProgressText { get; private set; }

        public static void StartShowTask()
        {
            PromptCount++;
        }

        public static void StartFromScript()
        {
            PromptCount++;
        }

        public static void ShowProgressDialog(string text)
        {
            ProgressText = text;
        }

        public static void CloseProgressDialog()
        {
            ProgressText = null;
        }

        public static void PromptIfSuccessCall(Function onSuccess)
        {
            PromptCount++;
        }
    }
}
