/*
 * Memberless marker interface, so implementing it only tags a type.
 */
namespace Sims3.Gameplay.Actors
{
    public interface INonPurgeableFromNPCInventory
    {
    }
}
