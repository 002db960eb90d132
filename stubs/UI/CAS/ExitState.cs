// Stand-in for the engine UI's wizard exit states.
namespace Sims3.UI.CAS
{
    public enum ExitState
    {
        None,
        Default,
        Invalid,
        Cancel,
        GoToFriends,
        StartedNewWizard,
        PopupCancel,
        Cancelled,
        WizardIncomplete,
        ViewFriends,
        DoneFadeOut,
        Done
    }
}
