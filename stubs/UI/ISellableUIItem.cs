// Stand-in for the engine UI's view of an item the household can sell in the shopping screen.
namespace Sims3.UI
{
    public interface ISellableUIItem : IShopItem
    {
    }
}
