// Stand-in for the engine UI's online gifting wizard model.
namespace Sims3.UI
{
    public interface IOnlineGiftingWizardModel
    {
        void LaunchWizard();
        void LaunchWizard(long friendID);
        void LaunchWizard(OnlineGiftingObject item);
    }
}
