/*
 * Names household membership changes; kNone (0) is the default value.
 */
namespace Sims3.Gameplay.CAS
{
    public enum HouseholdEvent
    {
        kNone,
        kSimAdded,
        kSimRemoved
    }
}
