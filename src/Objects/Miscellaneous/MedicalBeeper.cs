/*
 * Defines an item with no interactions of its own. On startup it becomes a Sim-inventory item that
 * never stacks. It implements two marker interfaces that other code can test for.
 */
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Metadata;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
	/// <summary>
	/// Behavior comes only from the inventory component and the interfaces listed here.
	/// </summary>
	public class MedicalBeeper : Sims3.Gameplay.Abstracts.GameObject, Sims3.Gameplay.Interfaces.INotTransferableOnDeath, INonPurgeableFromNPCInventory
	{
		#region Methods
		public MedicalBeeper ()
		{
		}
		
		public override void OnStartup()
		{
			// Component: Make this into an inventory object
			AddComponent<ItemComponent>(new object[]{ItemComponent.SimInventoryItem});
			// DoesNotStack keeps each beeper in its own inventory slot, even when several are
			// held.
			AddFlags(Sims3.Gameplay.Abstracts.GameObject.FlagField.DoesNotStack);
		} // OnStartup()
		#endregion
	}
}
