// Stand-in for the engine UI's play flow model: the screen's view of the gameplay's new-game play flow.
namespace Sims3.UI.GameEntry
{
    public interface IPlayFlowModel
    {
        void Initialize();
        void Shutdown();
        void PlayExisting(ulong lotId);
    }
}
