using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    /// <summary>
    /// Register for potion consignment sales.
    /// </summary>
    [Persistable]
    public interface IPotionShopConsignmentRegister : IShoppingRegister
    {
        // This override will be called (by the generic code in NPCShoppingLotManager.ArrangeSaleBehavior) when a
        // sale is made.  It gives us an opportunity to record the sale for future payment or storage allocation.

        void OnBoughtItem(Sim customer, IGameObject obj, int cost);
    }
}
