/*
 * Uint-backed tomb kinds, from Normal at 0 to NonTomb at 5.
 */
namespace Sims3.Gameplay.Controllers
{
    public enum TombType : uint
    {
        Normal,
        Fire,
        Water,
        Magic,
        Death,
        NonTomb
    }
}
