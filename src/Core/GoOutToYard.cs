/*
 * A meta interaction that sends a non-selectable Sim from inside its home out toward the front
 * door or mailbox. The test requires the target to be the Sim's home lot, the Sim to be standing
 * on it, and the Sim to be in a room. Run routes within the Sim class's yard distance range.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
	internal class GoOutToYard : Interaction<Sim, Lot>
	{
		private sealed class Definition : MetaInteractionDefinition<Sim, Lot, GoOutToYard>
		{
			protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Selectable Sims always fail here, so only non-selectable Sims can receive this
				// interaction.
				if (a.IsSelectable)
				{
					return false;
				}
				if (a.LotHome != target)
				{
					return false;
				}
				if (a.LotCurrent != a.LotHome)
				{
					return false;
				}
				// Room ids 0 and -1 both fail the test. Any other room id passes.
				if (a.RoomId == 0 || a.RoomId == -1)
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// Bubble-up autonomy reads the commodity map stored on the target lot itself.
			/// </summary>
			public override CommodityInteractionMap GetCommodityInteractionMapsForBubbleUp(Lot target)
			{
				return target.Map;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			Door door = null;
			// The door found by routing is returned through the ref parameter but is not used. The
			// route result is returned directly as the interaction's result.
			return Target.RouteToFrontDoorOrMailbox(base.Actor, Sim.MinDistanceFromDoorWhenGoingIntoYard, Sim.MaxDistanceFromDoorWhenGoingIntoYard, ref door, true);
		}
	}
}
