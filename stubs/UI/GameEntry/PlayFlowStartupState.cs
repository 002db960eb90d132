// Stand-in for the engine UI's play flow startup states.
namespace Sims3.UI.GameEntry
{
    public enum PlayFlowStartupState
    {
        TravelState,
        StartupTutorial,
        StartState,
        StartStateNoFlyThrough,
        MovingWorldsState,
        kPlayFlowStartupInSims3,
        ReturnFromEditTown,
        GotoCAS,
        GoodbyeState
    }
}
