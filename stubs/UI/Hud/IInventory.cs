// Stand-in for the engine UI's view of an inventory that the inventory panel shows.
namespace Sims3.UI.Hud
{
    public interface IInventory
    {
    }
}
