// Stand-in for the engine UI's moodlet polarities.
namespace Sims3.UI.Hud
{
    public enum BuffPolarity
    {
        Neutral,
        Positive,
        Negative
    }
}
