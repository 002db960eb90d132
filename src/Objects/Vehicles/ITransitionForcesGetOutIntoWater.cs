/*
 * Declares an empty interface with no members, usable only as a marker.
 */
namespace Sims3.Gameplay.Objects.Vehicles
{
    public interface ITransitionForcesGetOutIntoWater
    {
    }
}
