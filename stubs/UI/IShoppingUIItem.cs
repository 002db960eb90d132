// Stand-in for the engine UI's view of an item for sale in the shopping screen.
namespace Sims3.UI
{
    public interface IShoppingUIItem : IShopItem
    {
    }
}
