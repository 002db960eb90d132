// Stand-in for the engine UI's view of a shop item (an item, a sellable item or a recipe) in the shopping screen.
namespace Sims3.UI
{
    public interface IShopItem
    {
        string StoreUIItemID { get; }
        int OrigPrice { get; }
        int ActualPrice { get; }
    }
}
