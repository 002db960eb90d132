/*
 * Declares a chest that controls removal from its inventory and reports tab-delimited info.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ITreasureChest
	{
		bool CanItemsBeRemovedFromInventory();

		string GetTabDelimitedTreasureChestInfo();
	}
}
