/*
 * Short-backed levels, from None 0 through High 3.
 */
namespace Sims3.Gameplay.Socializing
{
    public enum JealousyLevel: short
    {
        None,
        Low,
        Medium,
        High
    }
}
