/*
 * Defines a beeper item that lives in a Sim's inventory, one per slot since it does not stack; its
 * interfaces mark it as not passed on at death and not purged from NPC inventories.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Electronics;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
	public class LawEnforcementBeeper : GameObject, INotTransferableOnDeath, INonPurgeableFromNPCInventory
	{
		public LawEnforcementBeeper()
		{
		}

		public override void OnStartup()
		{
			AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
			AddFlags(FlagField.DoesNotStack);
		}
	}
}
