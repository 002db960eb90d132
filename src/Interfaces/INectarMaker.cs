/*
 * Declares a nectar-maker contract that checks whether a given game object may be added to its
 * inventory.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface INectarMaker : ILiveDragOutOfMyInventoryAvailableOnCommunityLot
    {
        bool CanAddToInventory(GameObject obj);
    }
}
