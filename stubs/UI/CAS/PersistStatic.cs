// Stand-in for the engine UI's state kept across game states (whether the main menu is loading).
namespace Sims3.UI.CAS
{
    public static class PersistStatic
    {
        public static bool MainMenuLoading;
    }
}
