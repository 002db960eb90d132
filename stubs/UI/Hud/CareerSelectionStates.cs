// Stand-in for the engine UI's career selection screen states.
namespace Sims3.UI.Hud
{
    public enum CareerSelectionStates
    {
        Map,
        Selected,
        Details
    }
}
