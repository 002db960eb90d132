/*
 * Burn result kinds; None is an alias for DoesNotBurn, and both are zero, the default.
 */
namespace Sims3.Gameplay.Controllers
{
    public enum FireType
    {
        DoesNotBurn = 0,
        None = DoesNotBurn,
        Chars = 1,
        AshPile = 2
    }
}
