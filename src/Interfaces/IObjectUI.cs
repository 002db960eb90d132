/*
 * Declares UI hooks for picking an object in the world or from inventory, and for selecting it.
 */
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Interfaces
{
    public interface IObjectUI
    {
        void OnPick(UIMouseEventArgs eventArgs, GameObjectHit hitInfo);

        void OnPickFromInventory(UIMouseEventArgs eventArgs, bool stackOfObjectsPicked);

        bool OnSelect(UIMouseEventArgs eventArgs);
    }
}
