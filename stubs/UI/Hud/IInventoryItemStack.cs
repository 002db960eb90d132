// Stand-in for the engine UI's view of one stack of an inventory.
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public interface IInventoryItemStack
    {
        uint StackId { get; }
        ObjectGuid TopObject { get; }
        bool IsHidden { get; }
    }
}
