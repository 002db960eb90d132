/*
 * Makes a pet route to one side of its lot's front door and play the door-reaction animation, from
 * outside or from inside depending on ScratchType. Run finds the front door and picks a routing
 * slot with one of the two slot helpers. It then routes there without passing through the door,
 * plays the reaction inside commodity updates, and finally routes away from the door.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Queries = Sims3.Gameplay.Queries;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Core
{
	public sealed class PetScratchAtFrontDoor : Interaction<Sim, Lot>
	{

		// Types
		public enum ScratchTypes
		{
			ScratchOutside,
			ScratchInside
		};
		// Parameters
		public static readonly InteractionDefinition Singleton = new Definition();
		// Fields
		public ScratchTypes ScratchType = ScratchTypes.ScratchInside;
		[Tunable, TunableComment("The chance (0 - 100) that a pet will react to a doorbell by scratching at the door.")]
		public static float kDoorbellPetScratchChance = 60f;
		[Tunable, TunableComment("The chance (0 - 100) that a aggressive or hyper pet will react to a doorbell by scratching at the door.")]
		public static float kDoorbellPetScratchChanceAggressiveOrHyper = 80f;
		[Tunable, TunableComment("The chance 0 - 100) that a lazy will react to a doorbell by scratching at the door.")]
		public static float kDoorbellPetScratchChanceLazy = 10f;


		// Methods
		protected override bool Run()
		{
			Door frontDoor = Target.FindFrontDoor();
			if (frontDoor == null)
			{
				return false;
			}

			Slot outsideInsideSlot;
			if (ScratchType == ScratchTypes.ScratchOutside)
			{
				outsideInsideSlot = GetOutsideSlotOfDoor(frontDoor);
			}
			else
			{
				outsideInsideSlot = GetInsideSlotOfDoor(frontDoor);
			}

			// Run fails without animating if there is no front door or the chosen slot cannot be
			// reached.
			if (!frontDoor.RouteSimToSlotWithoutPassingThroughDoor(Actor, outsideInsideSlot))
			{
				return false;
			}

			BeginCommodityUpdates();
			Actor.PlayPetDoorReact(frontDoor);
			EndCommodityUpdates(true);

			frontDoor.RouteSimAwayFromDoor(Actor);
			return true;
		}

		private Slot GetOutsideSlotOfDoor(Door door)
		{
			// Of the door's first two upgrade routing slots, the first whose room id is 0 is taken
			// as outside. If both lie in rooms, (Slot)0 is returned, and routing to it decides
			// what Run does next.
			Slot[] doorRoutingSlots = Door.UpgradeRoutingSlots;

			int roomId = door.GetRoomIdOfSlot(doorRoutingSlots[0]);
			if (roomId == 0)
			{
				return doorRoutingSlots[0];
			}

			roomId = door.GetRoomIdOfSlot(doorRoutingSlots[1]);
			if (roomId == 0)
			{
				return doorRoutingSlots[1];
			}

			return (Slot)0;
		}

		private Slot GetInsideSlotOfDoor(Door door)
		{
			// Mirrors GetOutsideSlotOfDoor: the first slot with a non-zero room id is taken as
			// inside, and (Slot)0 is returned when both have room id 0.
			Slot[] doorRoutingSlots = Door.UpgradeRoutingSlots;
			int roomId = door.GetRoomIdOfSlot(doorRoutingSlots[0]);
			if (roomId != 0)
			{
				return doorRoutingSlots[0];
			}

			roomId = door.GetRoomIdOfSlot(doorRoutingSlots[1]);
			if (roomId != 0)
			{
				return doorRoutingSlots[1];
			}

			return (Slot)0;
		}

		private sealed class Definition : InteractionDefinition<Sim, Lot, PetScratchAtFrontDoor>
		{

			// Methods
			protected override bool Test(Sim actor, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Offered only while the actor stands in a room with a non-zero id, the same rule
				// the slot helpers use for inside.
				return actor.GetRoomId() != 0;
			}

		}
	}
}
