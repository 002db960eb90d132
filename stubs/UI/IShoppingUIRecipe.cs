// Stand-in for the engine UI's view of a recipe for sale in the shopping screen (its ingredients as items).
using System.Collections.Generic;

namespace Sims3.UI
{
    public interface IShoppingUIRecipe : IShopItem
    {
        List<IShoppingUIItem> ItemsForRecipe { get; }
    }
}
