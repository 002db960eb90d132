/*
 * Short-backed states: None 0, Virtuous 1 and Cheating 2.
 */
namespace Sims3.Gameplay.Socializing
{
    public enum RomanceVisibilityStateType : short
    {
        None,
        Virtuous,
        Cheating
    }
}
