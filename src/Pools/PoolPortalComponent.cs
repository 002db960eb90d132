/*
 * Moves Sims between dry ground and the water across a pool edge. Each lane is a pair of routing
 * slots on the owner object: one outside the wall and one inside. The lane count comes from the
 * owner's total routing slots. Slot hashes for the first 32 lanes are computed once in the static
 * constructor, and any higher lanes are hashed when needed. Route planning picks start slots from
 * the Sim's posture. Lane checks add a short 2D blocker test from each slot. OnPortalStart refuses
 * some Sims, then plays the get-in or get-out animation with one lane footprint enabled for the
 * duration.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System.Collections.Generic;

namespace Sims3.Gameplay.Pools
{
	public class PoolPortalComponent : PortalComponent
	{
		public enum RoutingSlotGroup
		{
			Inside,
			Outside
		}

		private const string kOutsideRoutingSlotPrefix = "RoutingSlot_Pool_Outside";

		private const string kInsideRoutingSlotPrefix = "RoutingSlot_Pool_Inside";

		private const uint kNumPreHashedSlots = 32u;

		public PoolPortalObject OwnerPoolPortalObject;

		/// <summary>
		/// Hashes of the inside slot names for lanes 0 to 31, indexed by lane number; the outside
		/// table below is built the same way.
		/// </summary>
		private static Slot[] sPreHashedSlotsInside;

		private static Slot[] sPreHashedSlotsOutside;

		/// <summary>
		/// Distance along a slot's facing vector that SpecialSlotClearTest sweeps for blockers;
		/// outside slots use 0.2 and inside slots use 0.45, both set in the static constructor.
		/// </summary>
		private static float kPoolWallOutsideOffset;

		private static float kPoolWallInsideOffset;

		protected override bool AddToUseListDuringTraversal => true;

		/// <summary>
		/// Pool owners keep the Sim in the use list after traversal, and any other owner removes
		/// it.
		/// </summary>
		protected override bool RemoveFromUseListAfterTraversal => !(Owner is Pool);

		public override bool CanUseUmbrella => false;

		public PoolPortalComponent()
		{
		}

		static PoolPortalComponent()
		{
			kPoolWallOutsideOffset = 0.2f;
			kPoolWallInsideOffset = 0.45f;
			// The tables are filled together, so a null inside table also means the outside one is
			// empty.
			if (PoolPortalComponent.sPreHashedSlotsInside == null)
			{
				PoolPortalComponent.sPreHashedSlotsInside = new Slot[32u];
				PoolPortalComponent.sPreHashedSlotsOutside = new Slot[32u];
				for (uint i = 0u; i < 32u; i++)
				{
					PoolPortalComponent.sPreHashedSlotsInside[i] = Slots.Hash("RoutingSlot_Pool_Inside" + i);
					PoolPortalComponent.sPreHashedSlotsOutside[i] = Slots.Hash("RoutingSlot_Pool_Outside" + i);
				}
			}
		}

		public PoolPortalComponent(GameObject o)
			: base(o)
		{
			OwnerPoolPortalObject = (o as PoolPortalObject);
		}

		public override void OnStartup()
		{
			if (OwnerPoolPortalObject != null)
			{
				// Set before base.OnStartup so that it is already in place when base startup runs.
				mAddPortalsCallback = OwnerPoolPortalObject.AddPortalsCallback;
			}
			base.OnStartup();
		}

		/// <summary>
		/// Plans one route to any slot of the group, preferring this portal, and returns the result
		/// of DoRoute. Disabled slots appear as zero entries in the array. When the owner has no
		/// lanes, it returns false without routing.
		/// </summary>
		public bool RouteToSlotGroup(Sim s, RoutingSlotGroup slotGroup)
		{
			Slot[] routingSlotsForGroup = GetRoutingSlotsForGroup(slotGroup);
			if (routingSlotsForGroup.Length > 0)
			{
				Route route = ComponentCreateRoute(s);
				route.SetPreferredPortal(Owner.ObjectId);
				route.PlanToSlot(Owner, routingSlotsForGroup, null, true);
				return s.DoRoute(route);
			}
			return false;
		}

		public override PortalObjectType GetPortalObjectType()
		{
			return PortalObjectType.AnimateThroughPortalObject;
		}

		public override uint GetNumLanes()
		{
			// Two routing slots make one lane, so 8 slots give 4 lanes; an odd count rounds down,
			// so 9 slots also give 4.
			return (uint)(Owner.GetRoutingSlots().Length / 2);
		}

		/// <summary>
		/// Element 0 is the outside slot and element 1 the inside slot; OnPortalStart depends on
		/// this order to tell which way the Sim is crossing.
		/// </summary>
		public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
		{
			return new Slot[2]
			{
				Slots.Hash("RoutingSlot_Pool_Outside" + laneIndex),
				Slots.Hash("RoutingSlot_Pool_Inside" + laneIndex)
			};
		}

		public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
		{
			RoutingSlotGroup slotGroup;
			// A Sim already swimming starts from the inside slots, and every other Sim starts from
			// the outside slots.
			if (s.Posture is SwimmingInPool)
			{
				slotGroup = RoutingSlotGroup.Inside;
			}
			else
			{
				slotGroup = RoutingSlotGroup.Outside;
			}
			return new List<Slot>(GetRoutingSlotsForGroup(slotGroup));
		}

		/// <summary>
		/// Returns one entry per lane, indexed by lane number. A disabled slot becomes a zero entry
		/// rather than being dropped, so each position still matches its lane. A lane past 31, such
		/// as lane 40, is hashed from the name plus its number instead of read from the table.
		/// </summary>
		public Slot[] GetRoutingSlotsForGroup(RoutingSlotGroup slotGroup)
		{
			Slot[] array;
			string text;
			if (slotGroup == RoutingSlotGroup.Inside)
			{
				text = "RoutingSlot_Pool_Inside";
				array = PoolPortalComponent.sPreHashedSlotsInside;
			}
			else
			{
				text = "RoutingSlot_Pool_Outside";
				array = PoolPortalComponent.sPreHashedSlotsOutside;
			}
			uint numLanes = GetNumLanes();
			Slot[] array2 = new Slot[numLanes];
			ObjectGuid objectId = Owner.ObjectId;
			for (uint num = 0u; num < numLanes; num++)
			{
				Slot slot = num < 32 ? array[num] : Slots.Hash(text + num);
				if (Slots.IsSlotEnabled(objectId, (uint)slot))
				{
					array2[num] = slot;
				}
				else
				{
					array2[num] = (Slot)0u;
				}
			}
			return array2;
		}

		/// <summary>
		/// Scans lanes in order and returns the first enabled slot in the group, or zero when none
		/// is enabled.
		/// </summary>
		public Slot GetValidSlotFromGroup(RoutingSlotGroup group)
		{
			Slot[] array;
			string text;
			if (group == RoutingSlotGroup.Inside)
			{
				text = "RoutingSlot_Pool_Inside";
				array = PoolPortalComponent.sPreHashedSlotsInside;
			}
			else
			{
				text = "RoutingSlot_Pool_Outside";
				array = PoolPortalComponent.sPreHashedSlotsOutside;
			}
			uint numLanes = GetNumLanes();
			ObjectGuid objectId = Owner.ObjectId;
			for (uint num = 0u; num < numLanes; num++)
			{
				Slot slot = num < 32 ? array[num] : Slots.Hash(text + num);
				if (Slots.IsSlotEnabled(objectId, (uint)slot))
				{
					return slot;
				}
			}
			return (Slot)0u;
		}

		/// <summary>
		/// Any slot not matched among the outside group's entries is treated as Inside, including
		/// unknown slots.
		/// </summary>
		public RoutingSlotGroup GetRoutingSlotGroupForSlot(Slot slot)
		{
			Slot[] routingSlotsForGroup = GetRoutingSlotsForGroup(RoutingSlotGroup.Outside);
			foreach (Slot slot2 in routingSlotsForGroup)
			{
				if (slot == slot2)
				{
					return RoutingSlotGroup.Outside;
				}
			}
			return RoutingSlotGroup.Inside;
		}

		/// <summary>
		/// Checks a 2D segment from the slot's position along its facing vector by the group's
		/// offset. The given Sim is excluded from the blockers; with a null Sim, no Sim is
		/// excluded.
		/// </summary>
		private BlockedStatus SpecialSlotClearTest(Slot slot, Sim sim)
		{
			RoutingSlotGroup routingSlotGroupForSlot = GetRoutingSlotGroupForSlot(slot);
			Matrix44 matrixOfSlot = Owner.GetMatrixOfSlot(slot);
			Vector3 v = matrixOfSlot.pos.V3;
			Vector3 v2;
			if (routingSlotGroupForSlot == RoutingSlotGroup.Outside)
			{
				v2 = v + matrixOfSlot.at.V3 * kPoolWallOutsideOffset;
			}
			else
			{
				v2 = v + matrixOfSlot.at.V3 * kPoolWallInsideOffset;
			}
			ObjectGuid ignoreSim = ObjectGuid.InvalidObjectGuid;
			CASAgeGenderFlags ignoreSimAgeSpecies = (CASAgeGenderFlags)0u;
			if (sim != null)
			{
				ignoreSim = sim.ObjectId;
				ignoreSimAgeSpecies = sim.SimDescription.AgeGenderSpecies;
			}
			return Route.RoutingBlockerCheck2d(v, v2, Route.RouteOption.DesireInteractionLocked, Owner.ObjectId, ignoreSim, ignoreSimAgeSpecies);
		}

		public override bool OnPortalStart(Sim s)
		{
			// Toddlers and younger, Sims carrying a child, Sims holding an object and fountain
			// owners are each refused, with a route-failure balloon and a false return.
			if (s.SimDescription.ToddlerOrBelow)
			{
				s.PlayRouteFailure(Owner.GetThoughtBalloonThumbnailKey());
				return false;
			}
			if (s.CarryingChildPosture != null)
			{
				s.PlayRouteFailure(s.CarryingChildPosture.Container.GetThoughtBalloonThumbnailKey());
				return false;
			}
			// The left hand is checked first, and the right hand only if the left is empty.
			GameObject gameObject = (s.GetObjectInLeftHand() == null) ? s.GetObjectInRightHand() : s.GetObjectInLeftHand();
			if (gameObject != null)
			{
				s.PlayRouteFailure(gameObject.GetThoughtBalloonThumbnailKey());
				return false;
			}
			if (this.OwnerPoolPortalObject is IBuildableFountain)
			{
				s.PlayRouteFailure();
				return false;
			}
			PortalComponent.LaneInfo laneInfo;
			// With no lane info the method returns true without animating.
			if (GetLaneInfo(s, out laneInfo))
			{
				// Vector from the outside slot to the inside slot; if the two slots coincide,
				// there is no direction to cross in and the start fails.
				Vector3 vector = OwnerPoolPortalObject.GetPositionOfSlot(laneInfo.mLaneSlots[1]) - OwnerPoolPortalObject.GetPositionOfSlot(laneInfo.mLaneSlots[0]);
				if (vector.IsSimilarTo(Vector3.Zero))
				{
					s.PlayRouteFailure();
					return false;
				}
				// Declared outside the try so that the finally block disables the same footprint
				// slot that was enabled, even if the animation throws.
				uint num = (uint)laneInfo.mLaneSlots[0];
				try
				{
					// An inside slot lower than the outside slot means the Sim is entering the
					// water; for example, outside y 0 and inside y -1 give y -1, so GetIn runs.
					if (vector.y < 0f)
					{
						OwnerPoolPortalObject.EnableFootprint(num);
						if (OwnerPoolPortalObject.GetIn(s, laneInfo.mLaneSlots[0], laneInfo.mLaneSlots[1]))
						{
							// Humans entering while Exhausted or Fatigued start drowning, unless
							// they are an imaginary friend that is not yet real.
							if (s.IsHuman && (!OccultImaginaryFriend.TryGetOccultFromSim(s, out OccultImaginaryFriend occult) || occult.IsReal) && s.BuffManager.HasAnyElement(new BuffNames[2]
							{
							BuffNames.Exhausted,
							BuffNames.Fatigued
							}))
							{
								s.BuffManager.AddElement(BuffNames.Drowning, Origin.FromSwimming);
							}
							return true;
						}
						return false;
					}
					// Getting out switches the footprint to the inside slot and clears drowning
					// before the exit animation plays.
					num = (uint)laneInfo.mLaneSlots[1];
					OwnerPoolPortalObject.EnableFootprint(num);
					s.BuffManager.RemoveElement(BuffNames.Drowning);
					if (OwnerPoolPortalObject.GetOut(s, laneInfo.mLaneSlots[0], laneInfo.mLaneSlots[1]))
					{
						s.LoopIdle();
						if (s.HasTrait(TraitNames.Hydrophobic))
						{
							s.PlayReaction(ReactionTypes.WhyMe, ReactionSpeed.ImmediateWithoutOverlay);
						}
						return true;
					}
					return false;
				}
				finally
				{
					OwnerPoolPortalObject.DisableFootprint(num);
				}
			}
			return true;
		}

		/// <summary>
		/// Portal routes path along walls, may not revisit a portal and may not break portal locks.
		/// </summary>
		public override Route ComponentCreateRoute(Sim s)
		{
			Route result = s.CreateRoute();
			result.SetOption(Route.RouteOption.IsWallPathing, true);
			result.SetOption(Route.RouteOption.CanRevisitPortal, false);
			result.SetOption(Route.RouteOption.CanBreakPortalLocks, false);
			return result;
		}

		/// <summary>
		/// Rehashes each lane's names on every call, checking the outside name before the inside
		/// one, and returns "&lt;Unknown&gt;" for a slot that matches no lane.
		/// </summary>
		public string DebugGetNameOfSlot(Slot s)
		{
			uint numLanes = GetNumLanes();
			for (uint num = 0u; num < numLanes; num++)
			{
				if (s == Slots.Hash("RoutingSlot_Pool_Outside" + num))
				{
					return "RoutingSlot_Pool_Outside" + num;
				}
				if (s == Slots.Hash("RoutingSlot_Pool_Inside" + num))
				{
					return "RoutingSlot_Pool_Inside" + num;
				}
			}
			return "<Unknown>";
		}

		public override bool IsLaneUnobstructed(Slot[] laneSlots, Sim s, bool checkForSims, Route.RouteOption routeOptions)
		{
			if (!base.IsLaneUnobstructed(laneSlots, s, checkForSims, routeOptions))
			{
				return false;
			}
			// Runs only after the base check passes; the lane fails only when one of its slots
			// reports Blocked.
			BlockedStatus blockedStatus = SpecialSlotClearTest(laneSlots[0], s);
			BlockedStatus blockedStatus2 = SpecialSlotClearTest(laneSlots[1], s);
			if (blockedStatus == BlockedStatus.Blocked || blockedStatus2 == BlockedStatus.Blocked)
			{
				return false;
			}
			return true;
		}

		protected override bool DoAdditionalLaneChecks(bool bPreferedLane, Sim s, LaneInfo laneInfo)
		{
			BlockedStatus blockedStatus = SpecialSlotClearTest(laneInfo.mLaneSlots[0], s);
			BlockedStatus blockedStatus2 = SpecialSlotClearTest(laneInfo.mLaneSlots[1], s);
			if (blockedStatus == BlockedStatus.Blocked || blockedStatus2 == BlockedStatus.Blocked)
			{
				return false;
			}
			Lot lotCurrent = Owner.LotCurrent;
			// On visa resort lots, a selectable Sim still on dry land that has not checked in may
			// use the pool only if their household owns the venue; a household without a real
			// estate manager owns no venue and is refused.
			if (lotCurrent.CommercialLotSubType == CommercialLotSubType.kLot_Visa && s.IsSelectable && !lotCurrent.IsCheckedInResort(s) && !(s.Posture is SwimmingInPool))
			{
				if (s.Household.RealEstateManager == null || s.Household.RealEstateManager.FindVenueProperty(lotCurrent) == null)
				{
					return false;
				}
			}
			// Statuses that are nonzero but not Blocked reach this point, since Blocked has
			// already returned false. On the preferred lane they make the Sim push other Sims from
			// around both slot positions within a radius of 1.
			if (bPreferedLane && (blockedStatus != 0 || blockedStatus2 != 0))
			{
				s.PushSims(Owner.GetPositionOfSlot(laneInfo.mLaneSlots[0]), 1f, true);
				s.PushSims(Owner.GetPositionOfSlot(laneInfo.mLaneSlots[1]), 1f, true);
			}
			return true;
		}
	}
}
