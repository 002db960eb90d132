// Stand-in for the engine UI's career selection screen states.
namespace Sims3.UI.Hud
{
    // The screen opens on the details of the careers; the map shows only once the player asks to see a location.
    public enum CareerSelectionStates
    {
        Details,
        Map,
        Selected
    }
}
