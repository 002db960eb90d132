// Stand-in for the engine UI's results of pushing an interaction from the HUD.
namespace Sims3.UI.Hud
{
    public enum PushInteractionErrorCode
    {
        NoError,
        Queue_FailedToPush,
        Queue_CantPlayerQueue
    }
}
