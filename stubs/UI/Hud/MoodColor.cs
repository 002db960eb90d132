// Stand-in for the engine UI's mood colours of the HUD.
namespace Sims3.UI.Hud
{
    public enum MoodColor
    {
        kMoodColorUndefined
    }
}
