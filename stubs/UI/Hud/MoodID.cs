// Stand-in for the engine UI's mood states shown on the HUD.
namespace Sims3.UI.Hud
{
    public enum MoodID
    {
        Neutral,
        Happy,
        Uncomfortable,
        Stressed,
        Sad,
        GhostBase,
        Angry
    }
}
