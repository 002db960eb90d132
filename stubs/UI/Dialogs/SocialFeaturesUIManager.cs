// Stand-in for the engine UI's online social features panels: logging out closes them.
namespace Sims3.UI.Dialogs
{
    public static class SocialFeaturesUIManager
    {
        public static bool LoggedOut { get; private set; }

        public static void Logout()
        {
            LoggedOut = true;
        }
    }
}
