// Stand-in for the engine UI's passport wizard flows.
namespace Sims3.UI
{
    public enum PassportWizardFlow
    {
        HostWizard,
        SendWizard,
        SendInviteReplyWizard
    }
}
