// Stand-in for the engine UI's edit-town info panel; the gameplay reads whether lot locking is on.
namespace Sims3.UI.GameEntry
{
    public static class EditTownInfoPanel
    {
        public static bool LotLockingEnabled;
    }
}
