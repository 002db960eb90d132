// Stand-in for the engine UI's passport wizard: its steps, how the last run ended, and the host wizard it can start.
using Sims3.UI.CAS;

namespace Sims3.UI
{
    public static class PassportWizardController
    {
        public enum PassportWizardState
        {
            ChooseVenue,
            ChooseSim,
            ChooseChallenge,
            ChooseFriends,
            Confirm
        }

        public static ExitState mExitState = ExitState.None;
        public static bool HostWizardStarted;

        public static void StartHostWizard()
        {
            HostWizardStarted = true;
            mExitState = ExitState.Cancelled;
        }
    }
}
