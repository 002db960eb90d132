/*
 * A mail item that is a non-stacking Sim or mailbox inventory item, but whose add-to-inventory
 * check accepts only inventories owned by a mailbox.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Metadata;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Core
{
	public class BlogMoneyMail : GameObject
	{
		public override void OnStartup()
		{
			AddComponent<ItemComponent>(ItemComponent.SimAndMailboxInventoryItem);
			AddFlags(FlagField.DoesNotStack);
			base.ItemComp.CanAddToInventoryDelegate = CanAddToInventory;
		}

		public bool CanAddToInventory(Inventory inventory)
		{
			// Try and prevent people from dragging it to their inventory.
			if (inventory.Owner is Mailbox)
			{
				return true;
			}
			return false;
		}
	}
}
