/*
 * Declares no members; a type takes it on just by implementing it.
 */
namespace Sims3.Gameplay.Pools
{
    public interface ICannotStartInPool
    {
    }
}
