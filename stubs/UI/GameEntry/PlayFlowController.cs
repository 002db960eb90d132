// Stand-in for the engine UI's new-game play flow panel: loaded during the play flow, it starts the gameplay's play flow model
// and shuts it down when unloaded; it can hide and be told of a finished move.
namespace Sims3.UI.GameEntry
{
    public class PlayFlowController
    {
        private static PlayFlowController sSingleton;

        public static PlayFlowController Singleton
        {
            get { return sSingleton; }
        }

        public bool UIHidden { get; private set; }
        public ulong MovingBinId { get; private set; }
        public bool MovingWorldSaved { get; private set; }

        public static void Load()
        {
            sSingleton = new PlayFlowController();
            Responder.Instance.PlayFlowModel.Initialize();
        }

        public static void Unload()
        {
            if (sSingleton != null)
            {
                Responder.Instance.PlayFlowModel.Shutdown();
            }
            sSingleton = null;
        }

        public void HidePlayFlowUI()
        {
            UIHidden = true;
        }

        public void TriggerMovingArrival(ulong movingBinId, bool worldSaved)
        {
            MovingBinId = movingBinId;
            MovingWorldSaved = worldSaved;
        }
    }
}
