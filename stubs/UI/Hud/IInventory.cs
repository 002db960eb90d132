// Stand-in for the engine UI's view of an inventory that the inventory panel shows.
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public interface IInventory
    {
        bool Contains(ObjectGuid objectGuid);
    }
}
