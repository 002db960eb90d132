/*
 * Names show-off moves as implicit ints, from Plie at 0 to TyingKnot at 5.
 */
namespace Sims3.Gameplay.Careers
{
    public enum ShowOffMoveType
    {
        Plie,
        Pirouette,
        Echapee,
        Badges,
        Salute,
        TyingKnot
    }
}
