/*
 * Junk mail is a non-stacking carryable item for Sim and mailbox inventories. It has a single
 * inventory interaction that throws it away. That interaction's test always passes: it picks the
 * item up from the Sim's inventory and hands it to the trash-pile code to go into a can, reusing
 * the bill's localization table and carry model.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sim = Sims3.Gameplay.Actors.Sim;

namespace Sims3.Gameplay.Core
{
	public class JunkMail : GameObject, ICarryable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		private sealed class ThrowAwayJunkMail : Interaction<Sim, JunkMail>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, JunkMail, ThrowAwayJunkMail>
			{
				protected override string GetInteractionName(Sim a, JunkMail target, InteractionObjectPair interaction)
				{
					return Bill.LocalizeString("ThrowAwayJunkMail");
				}

				protected override bool Test(Sim a, JunkMail target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Only an inventory run is defined. If pickup from the Sim's inventory fails, nothing
			/// is thrown away and the interaction reports false.
			/// </summary>
			protected override bool RunFromInventory()
			{
				if (CarrySystem.PickUpFromSimInventory(Actor, Target))
				{
					Sims3.Gameplay.Objects.Miscellaneous.TrashPile.PutHeldTrashInCan(this, true, 0);
					return true;
				}
				return false;
			}
		}

		public float CarryRouteToObjectRadius => 0.45f;

		public string CarryModelName => "bills";

		/// <summary>
		/// Unlike Bill, no world interaction is registered, so throwing it away is offered only
		/// from inventory.
		/// </summary>
		public override void OnStartup()
		{
			AddComponent<ItemComponent>(ItemComponent.SimAndMailboxInventoryItem);
			AddFlags(FlagField.DoesNotStack);
			AddInventoryInteraction(ThrowAwayJunkMail.Singleton);
		}
	}
}
