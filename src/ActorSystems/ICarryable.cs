/*
 * Joins IBaseCarryable and IHasRouteRadius into one type, adding no members.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public interface ICarryable : IBaseCarryable, IHasRouteRadius
    {
    }
}
