/*
 * Availability kinds for autonomy; NumTypes equals 2, the count of members before it.
 */
namespace Sims3.Gameplay.Autonomy
{
    public enum AvailabilityType
    {
        Base,
        Autonomous,
        NumTypes
    }
}
