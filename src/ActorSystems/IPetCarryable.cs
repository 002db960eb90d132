/*
 * IBaseCarryable under its own name, adding no members to it.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public interface IPetCarryable : IBaseCarryable
    {
    }
}
