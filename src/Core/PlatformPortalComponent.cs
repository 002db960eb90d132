/*
 * Routes Sims across a Platform's walls through lanes, each lane being a pair of routing slots
 * named by an outside or inside prefix plus the lane index. Slot arrays are indexed by lane, and
 * slots that are disabled or lie in the wrong room are set to 0 rather than removed, so index i
 * always stays lane i. On traversal, OnPortalStart compares the heights of a lane's two slots to
 * choose the platform's GetUp or GetDown, with a footprint enabled only for that call.
 * DoAdditionalLaneChecks tests for room with a temporary out-of-world object for large dogs and
 * horses. On a preferred lane it also pushes Sims away when a wall probe is blocked.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using ResourceKey = System.UInt64;
using Type = System.UInt32;
using Group = System.UInt32;
using Instance = System.UInt64;

namespace Sims3.Gameplay.Core
{
	public class PlatformPortalComponent : PortalComponent
	{
		#region DeclaredVariables
		/// <summary>
		/// Null when the owning object is not a Platform; OnStartup then installs no portal
		/// callback.
		/// </summary>
		public Platform OwnerPlatformPortalObject = null;

		/// <summary>
		/// String prefix for the slots leading from inside the platform to the walls
		/// </summary>
		private const string kOutsideRoutingSlotPrefix = "RoutingSlot_Platform_Outside";

		/// <summary>
		/// String prefix for the slots leading from outside the platform to the walls
		/// </summary>
		private const string kInsideRoutingSlotPrefix = "RoutingSlot_Platform_Inside";

		/// <summary>
		/// Arrays of slots for looking up lane slots quickly.
		/// </summary>
		private const uint kNumPreHashedSlots = 32;
		/// <summary>
		/// Cached hashes of prefix plus index for lanes 0 to kNumPreHashedSlots - 1; higher lanes
		/// are hashed on demand.
		/// </summary>
		private static Slot[] sPreHashedSlotsInside;
		private static Slot[] sPreHashedSlotsOutside;

		/// <summary>
		/// Distances along a slot's forward axis to the probe point used by SpecialSlotClearTest;
		/// outside slots probe 0.22 and inside slots 0.18.
		/// </summary>
		static float kPlatformWallOutsideOffset = 0.22f;
		static float kPlatformWallInsideOffset = 0.18f;
		#endregion

		#region Public Enums/Structs
		public enum RoutingSlotGroupSide
		{
			Inside,
			Outside
		};

		/// <summary>
		/// Identifies slots by wall side and by the room id found with eHackedWallsOnly.
		/// </summary>
		public struct RoutingSlotGroup
		{
			public RoutingSlotGroupSide Side;
			public int PlatformRoomId;
		};
		#endregion

		#region Methods

		public PlatformPortalComponent() { }

		static PlatformPortalComponent()
		{
			// Fills both caches once, e.g. index 5 holds the hash of the inside prefix followed by
			// "5".
			if (sPreHashedSlotsInside == null) {
				sPreHashedSlotsInside = new Slot[kNumPreHashedSlots];
				sPreHashedSlotsOutside = new Slot[kNumPreHashedSlots];
				for (uint i = 0; i < kNumPreHashedSlots; ++i) {
					sPreHashedSlotsInside[i] = Slots.Hash(kInsideRoutingSlotPrefix + i);
					sPreHashedSlotsOutside[i] = Slots.Hash(kOutsideRoutingSlotPrefix + i);
				}
			}
		}
		
		public PlatformPortalComponent(GameObject o)
			: base(o)
		{
			OwnerPlatformPortalObject = o as Platform;
		}

		public override void OnStartup()
		{
			if (OwnerPlatformPortalObject != null) {
				// Set before base.OnStartup so the base startup can use the platform's portal
				// callback.
				mAddPortalsCallback = new AddPortalsCallback(OwnerPlatformPortalObject.AddPlatformPortalsCallback);
			}

			base.OnStartup();
		}

		protected override LaneInfoFlags GetLaneFlagsForLaneIndex(uint laneIndex)
		{
			// Every lane gets the same flags, so when no lane is available the route fails and
			// additional lane checks are skipped.
			return (LaneInfoFlags.PlanToSlotNotPosition | LaneInfoFlags.NoLanesAvailableFailsRoute | LaneInfoFlags.NoLanesAvailableSkipsAdditionalLaneChecks);
		}

		/// <summary>
		/// Route the sim to a group of slots
		/// </summary>
		/// <param name="s">The sim to route</param>
		/// <param name="slotGroup">The group of slots to route to</param>
		/// <returns>Whether the sim is able to route to the dynamic slots</returns>
		public bool RouteToSlotGroup(Sim s, RoutingSlotGroup slotGroup)
		{
			// The array has one entry per lane, so Length > 0 only means lanes exist; entries may
			// still be 0.
			Slot[] slotsArray = GetRoutingSlotsForGroup(slotGroup);
			if (slotsArray.Length > 0){
				Route r = ComponentCreateRoute(s);
				// Plans to the whole group at once, so the planner picks among the candidate
				// slots.
				r.PlanToSlot(Owner, slotsArray, null, true);
				return s.DoRoute(r);
			}
			return false;
		}
		
		public override PortalObjectType GetPortalObjectType()
		{
			return PortalObjectType.AnimateThroughPortalObject;
		}

		protected override bool AddToUseListDuringTraversal{
			get{ return true; }
		}
		
		protected override bool RemoveFromUseListAfterTraversal{
			get{ return true; }
		}

		public override bool CanUseUmbrella
		{
			get{ return true; }
		}

		public override uint GetNumLanes()
		{
			// Each lane uses two routing slots, so 8 slots give 4 lanes and an odd count such as 7
			// truncates to 3.
			return (uint)(Owner.GetRoutingSlots().Length / 2);
		}

		public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
		{
			// Element 0 is the lane's outside slot and element 1 its inside slot, hashed fresh on
			// each call.
			return new Slot[2]{ Slots.Hash(kOutsideRoutingSlotPrefix+laneIndex.ToString()), Slots.Hash(kInsideRoutingSlotPrefix+laneIndex.ToString()) };
		}

		public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
		{
			RoutingSlotGroup slotGroup;
			// A Sim already standing on a platform starts from the inside slots; any other Sim
			// starts from the outside ones.
			if (World.IsOnPlatform(s.Position)){
				slotGroup.Side = RoutingSlotGroupSide.Inside;
			}
			else{
				slotGroup.Side = RoutingSlotGroupSide.Outside;
			}
			slotGroup.PlatformRoomId = World.GetRoomId(preferredPos, eRoomDefinition.eHackedWallsOnly);
			Slot[] candidates = GetRoutingSlotsForGroup(slotGroup);
			// The slot nearest preferredPos decides the room the Sim should arrive in, through its
			// paired slot.
			Slot preferred = Owner.GetNearestSlot(s, false, preferredPos, candidates);
			Slot otherLayer = GetPairedSlot(preferred);
			int roomToMatch = Owner.GetRoomIdOfSlot(otherLayer, eRoomDefinition.eHackedWallsOnly);
			for (int i = 0; i < candidates.Length; ++i)
			{
				// Clears every candidate whose paired slot leads into a different room than the
				// preferred one, so all remaining starts end in the same room.
				if (candidates[i] != 0 && Owner.GetRoomIdOfSlot(GetPairedSlot(candidates[i]), eRoomDefinition.eHackedWallsOnly) != roomToMatch){
					candidates[i] = 0;
				}
			}
			// The list keeps the zero entries, so positions still match lane indices.
			return new List<Slot>(candidates);
		}


		public Slot[] GetRoutingSlotsForGroupSide(RoutingSlotGroupSide slotGroupSide)
		{
			Slot[] preHashedSlotsArray = (slotGroupSide == RoutingSlotGroupSide.Inside) ? sPreHashedSlotsInside : sPreHashedSlotsOutside;
			string slotPrefix = (slotGroupSide == RoutingSlotGroupSide.Inside) ? kInsideRoutingSlotPrefix : kOutsideRoutingSlotPrefix;
			uint numLanes = GetNumLanes();
			Slot[] resultArray = new Slot[numLanes];
			Slot currentSlot;

			for (uint i = 0; i < numLanes; ++i)
			{
				// Lanes past the cache, e.g. lane 40, are hashed from the prefix plus "40" on each
				// call.
				currentSlot = (i < kNumPreHashedSlots) ? preHashedSlotsArray[i] : Slots.Hash(slotPrefix + i.ToString());
				Vector3 dbgTestPos = Owner.GetPositionOfSlot(currentSlot);
				// Disabled slots become 0 so the array length and lane indexing stay intact.
				if (Slots.IsSlotEnabled(Owner.ObjectId, (uint)currentSlot))
				{
					resultArray[i] = currentSlot;
				}
				else{
					resultArray[i] = 0;
				}
			}
			
			return resultArray;
		}
		
		/// <summary>
		/// Given the starting Platform and the target, find the Slots that the sim can start using to get to the target
		/// </summary>
		/// <param name="slotGroup">The start group</param>
		/// <returns></returns>
		public Slot[] GetRoutingSlotsForGroup(RoutingSlotGroup slotGroup)
		{
			uint numLanes = GetNumLanes();
			
			Slot[] candidates =  GetRoutingSlotsForGroupSide(slotGroup.Side);
			for (uint i = 0; i < numLanes; ++i)
			{
				// Narrows the side's enabled slots to those in the requested room; slots already 0
				// are skipped.
				if (candidates[i] != 0 && Owner.GetRoomIdOfSlot(candidates[i], eRoomDefinition.eHackedWallsOnly) != slotGroup.PlatformRoomId){
					candidates[i] = 0;
				}
			}
			
			return candidates;
		}

		/// <summary>
		/// Get the RoutingSlotGroup that the specified Slot belongs to
		/// </summary>
		/// <param name="slot">The slot to get the RoutingSlotGroup for</param>
		/// <returns></returns>
		public RoutingSlotGroup GetRoutingSlotGroupForSlot(Slot slot)
		{
			RoutingSlotGroup ret;
			// Inside is the default, so any slot not found among the enabled outside slots counts
			// as inside, including disabled or unknown slots.
			ret.Side = RoutingSlotGroupSide.Inside;
			Slot[] outsideRoutingSlots = GetRoutingSlotsForGroupSide(RoutingSlotGroupSide.Outside);
			foreach (Slot outsideRoutingSlot in outsideRoutingSlots)
			{
				if (slot == outsideRoutingSlot){
					ret.Side = RoutingSlotGroupSide.Outside;
				}
			}
			// The room is read from the slot itself, whatever side was found.
			ret.PlatformRoomId = Owner.GetRoomIdOfSlot(slot, eRoomDefinition.eHackedWallsOnly);

			return ret;
		}

		/// <summary>
		/// Test to see if the way from the given portal slot to the platform wall is not blocked.
		/// </summary>
		/// <param name="slot">The entry portal slot to the platform.</param>
		/// <param name="sim">The sim who wants to use the slot, may be null.</param>
		/// <returns>True if nothing blocks the slot, false otherwise</returns>
		private bool SpecialSlotClearTest(Slot slot, Sim sim)
		{
			RoutingSlotGroupSide groupSide = GetRoutingSlotGroupForSlot(slot).Side;

			// The probe runs from the slot's position along its forward axis, taken from the
			// matrix's at row.
			Matrix44 mat = Owner.GetMatrixOfSlot(slot);
			Vector3 startPos = mat.pos.V3;
			Vector3 fwd = mat.at.V3;
			Vector3 testPos;

			if (groupSide == RoutingSlotGroupSide.Outside){
				testPos = startPos + fwd*kPlatformWallOutsideOffset;
			}
			else{
				testPos = startPos + fwd*kPlatformWallInsideOffset;
			}

			// With no Sim, the check runs with an invalid id and empty age, gender and species
			// flags.
			ObjectGuid desiringSimId = ObjectGuid.InvalidObjectGuid;
			CASAgeGenderFlags desiringSimAGS = 0;
			if (sim != null) {
				desiringSimId = sim.ObjectId;
				desiringSimAGS = sim.SimDescription.AgeGenderSpecies;
			}
			// Only a 2D line check between the slot and the probe point; the platform and the Sim
			// are passed by id to the blocker check.
			BlockedStatus result = Route.RoutingBlockerCheck2d(startPos, testPos, Route.RouteOption.LimitLineDrawToBlocker, Owner.ObjectId, desiringSimId, desiringSimAGS);

			return (result == BlockedStatus.NotBlocked);
		}

		#region overridden
		public override bool OnPortalStart(Sim s)
		{
			// Toddlers and younger play a route failure and are refused; deer are refused without
			// the failure animation.
			if (s.SimDescription.ToddlerOrBelow){
				s.PlayRouteFailure();
				return false;
			}
			else if (s.IsDeer)
			{ return false; }

			PortalComponent.LaneInfo laneInfo;
			bool hadLane = GetLaneInfo(s, out laneInfo);
			if (hadLane)
			{
				// Height difference from the lane's first slot to its second; positions depend on
				// the Sim's age, gender and species.
				Vector3 diff = OwnerPlatformPortalObject.GetPositionOfSlot(laneInfo.mLaneSlots[1], s.SimDescription.AgeGenderSpecies, true) - OwnerPlatformPortalObject.GetPositionOfSlot(laneInfo.mLaneSlots[0], s.SimDescription.AgeGenderSpecies, false);
				// Slots at the same position give no direction to travel, so the traversal fails.
				if (diff.IsSimilarTo(Vector3.Zero))
				{
					s.PlayRouteFailure();
					return false;
				}
				uint hideFlag = (uint)laneInfo.mLaneSlots[0];
				try
				{
					// A positive y means the second slot is higher, so the Sim climbs up and the
					// first slot's footprint is enabled; otherwise the second slot's footprint is
					// enabled and the Sim climbs down.
					if (diff.y > 0){
						OwnerPlatformPortalObject.EnableFootprint(hideFlag);
						return OwnerPlatformPortalObject.GetUp(s, laneInfo.mLaneSlots[0], laneInfo.mLaneSlots[1]);
					}
					else{
						hideFlag = (uint)laneInfo.mLaneSlots[1];
						OwnerPlatformPortalObject.EnableFootprint(hideFlag);
						return OwnerPlatformPortalObject.GetDown(s, laneInfo.mLaneSlots[0], laneInfo.mLaneSlots[1]);
					}
				}
				finally{
					// Disables whichever footprint was enabled, even if GetUp or GetDown throws.
					OwnerPlatformPortalObject.DisableFootprint(hideFlag);
				}
			}

			// Without lane info the traversal reports success without animating.
			return true;
		}

		public override Route ComponentCreateRoute(Sim s)
		{
			// Routes from this component do not reroute on live path blocks, do not avoid other
			// Sims' paths and do not use the long-path option.
			Route r = s.CreateRoute();
			r.SetOption(Route.RouteOption.DontRerouteOnLivePathBlock, true);
			r.SetOption(Route.RouteOption.AvoidLineOfSimPaths, false);
			r.SetOption(Route.RouteOption.HasUserLongPath, false);
			return r;
		}

		public string DebugGetNameOfSlot(Slot s)
		{
			// Linear search that hashes both prefixes for each lane; slots beyond GetNumLanes
			// return "<Unknown>".
			uint numLanes = GetNumLanes();
			for (uint i = 0; i < numLanes; ++i)
			{
				if (s ==  Slots.Hash(kOutsideRoutingSlotPrefix + i)){
					return kOutsideRoutingSlotPrefix + i;
				}
				if (s == Slots.Hash(kInsideRoutingSlotPrefix + i))
				{
					return kInsideRoutingSlotPrefix + i;
				}
			}
			return "<Unknown>";
		}

		/// <summary>
		/// For Platforms used by large animals, we need to make sure that the lane's slots
		/// leave room for the animal's footprint.  On the preferred lane, sims blocking
		/// either slot are pushed away.
		/// </summary>
		/// <param name="bPreferedLane">Did we choose this lane because it was the closest or preferred?</param>
		/// <param name="s">The sim who is using this portalcomponent.</param>
		/// <param name="laneInfo">The lane info struct of the active lane.</param>
		/// <returns></returns>
		protected override bool DoAdditionalLaneChecks(bool bPreferedLane, Sim s, PortalComponent.LaneInfo laneInfo)
		{
			// Positions are taken with the Sim's age, gender and species; slot 1 is read twice,
			// with the flag true and false, for use in the separate checks below.
			Vector3 slotPos0 = Owner.GetPositionOfSlot(laneInfo.mLaneSlots[0], s.SimDescription.AgeGenderSpecies, false);
			Vector3 slotPos1_Outside = Owner.GetPositionOfSlot(laneInfo.mLaneSlots[1], s.SimDescription.AgeGenderSpecies, true);

			Vector3 slotPos1_Inside = Owner.GetPositionOfSlot(laneInfo.mLaneSlots[1], s.SimDescription.AgeGenderSpecies, false);
			GameObject temp = null;

			// Only large dogs and horses need the footprint check.
			if ((s.SimDescription.Species == CASAgeGenderFlags.Dog && s.SimDescription.Age != CASAgeGenderFlags.Child) ||
				(s.SimDescription.Species == CASAgeGenderFlags.Horse)){
				temp = GlobalFunctions.CreateObjectOutOfWorld("DynamicSlot") as GameObject;
				temp.SetHiddenFlags(HiddenFlags.Unknown1);
			}

			try{
				if (temp != null)
				{
					// An unplannable path to the lane rejects it before any placement test.
					Route r = GetPathToLane(s, ref laneInfo);
					if (r == null || !r.PlanResult.Succeeded()){
						if (temp != null)
						{
							temp.Destroy();
							temp = null;
						}
						return false;
					}

					// The platform's and the Sim's ids go to each placement test; the Sim's is
					// cleared before the final test.
					ObjectGuid[] simGuids = new ObjectGuid[2];
					simGuids[0] = mScriptObject.ObjectId;
					simGuids[1] = s.ObjectId;

					TestObjectPlacementBooleans testFlags = TestObjectPlacementBooleans.Valid | TestObjectPlacementBooleans.DisableIntersectionWithTerrain;
					Vector3 forwardInside = Owner.GetForwardOfSlot(laneInfo.mLaneSlots[0]);
					Vector3 forwardOutside = Owner.GetForwardOfSlot(laneInfo.mLaneSlots[1]);
					bool bOnPlatform = World.IsOnPlatform(s.Position);
					Vector3[] points = new Vector3[4];


					bool isValidPlacement = true;
					//current level
					temp.SetPosition(slotPos0);
					temp.SetForward(forwardInside);
					DynamicSimFootprint.UpdateDynamicFootprintShape(ref points, s, slotPos0, forwardInside, Owner.GetSideOfSlot(laneInfo.mLaneSlots[0]), true, false);
					// Each test adds a discourage footprint around the temporary object and
					// removes it right after.
					Route.AddDiscourageFootprint(temp.ObjectId.Value, points, true, true, true);
					testFlags |= TestObjectPlacementBooleans.UsesFootprintRadius;
					isValidPlacement &= World.TestObjectPlacement(temp.ObjectId, testFlags, simGuids, slotPos0, forwardInside);
					Route.RemoveDiscourageFootprint(temp.ObjectId.Value);
					// The radius bit is turned off again so each later test chooses it on its own.
					testFlags &= ~TestObjectPlacementBooleans.UsesFootprintRadius;

					if (!isValidPlacement){
						if (temp != null){
							temp.Destroy();
							temp = null;
						}
						return false;
					}

					//Next level
					temp.SetPosition(slotPos1_Outside);
					temp.SetForward(forwardInside);
					DynamicSimFootprint.UpdateDynamicFootprintShape(ref points, s, slotPos1_Outside, forwardInside, Owner.GetSideOfSlot(laneInfo.mLaneSlots[0]), true, false);
					Route.AddDiscourageFootprint(temp.ObjectId.Value, points, true, true, true);
					if (!bOnPlatform){
						testFlags |= TestObjectPlacementBooleans.UsesFootprintRadius;
					}
					isValidPlacement &= World.TestObjectPlacement(temp.ObjectId, testFlags, simGuids, slotPos1_Outside, forwardInside);
					Route.RemoveDiscourageFootprint(temp.ObjectId.Value);
					if (!bOnPlatform){
						testFlags &= ~TestObjectPlacementBooleans.UsesFootprintRadius;
					}

					if (!isValidPlacement){
						if (temp != null){
							temp.Destroy();
							temp = null;
						}
						return false;
					}

					//Current Level on Platform
					Vector3 slotPosResult = (bOnPlatform) ? slotPos0 : slotPos1_Outside;
					temp.SetPosition(slotPosResult);
					temp.SetForward(forwardInside);
					DynamicSimFootprint.UpdateDynamicFootprintShape(ref points, s, slotPosResult, forwardInside, Owner.GetSideOfSlot(laneInfo.mLaneSlots[0]), true, true);
					Route.AddDiscourageFootprint(temp.ObjectId.Value, points, true, true, true);
					isValidPlacement &= World.TestObjectPlacement(temp.ObjectId, testFlags, simGuids, slotPosResult, forwardInside);
					Route.RemoveDiscourageFootprint(temp.ObjectId.Value);

					if (!isValidPlacement){
						if (temp != null){
							temp.Destroy();
							temp = null;
						}
						return false;
					}

					//Current level if on platform
					simGuids[1] = ObjectGuid.InvalidObjectGuid;
					// A dot product below -0.7 means the Sim faces more than about 134 degrees
					// away from slot 0's forward.
					float fDot = forwardInside * s.ForwardVector;
					// Fourth test, only for a Sim on the platform facing that way: slot 1's
					// position with the flag false, facing slot 1's forward.
					if (bOnPlatform && (fDot < -0.7))
					{
						temp.SetPosition(slotPos1_Inside);
						temp.SetForward(forwardOutside);
						DynamicSimFootprint.UpdateDynamicFootprintShape(ref points, s, slotPos1_Inside, forwardOutside, Owner.GetSideOfSlot(laneInfo.mLaneSlots[1]), true, false);
						Route.AddDiscourageFootprint(temp.ObjectId.Value, points, true, true, true);
						testFlags |= TestObjectPlacementBooleans.UsesFootprintRadius;
						isValidPlacement &= World.TestObjectPlacement(temp.ObjectId, testFlags, simGuids, slotPos1_Inside, forwardOutside);
						Route.RemoveDiscourageFootprint(temp.ObjectId.Value);
						testFlags &= ~TestObjectPlacementBooleans.UsesFootprintRadius;

						if (!isValidPlacement){
							if (temp != null){
								temp.Destroy();
								temp = null;
							}
							return false;
						}
					}
				}
			}
			finally{
				// Destroys the temporary object on every exit path, including early returns.
				if (temp != null){
					temp.Destroy();
					temp = null;
				}
			}

			if (bPreferedLane){
				// If either slot's wall probe is blocked, Sims within 1 unit of both slot
				// positions are pushed away and the lane is still accepted.
				if (!SpecialSlotClearTest(laneInfo.mLaneSlots[0], s) || !SpecialSlotClearTest(laneInfo.mLaneSlots[1], s)){
					s.PushSims(slotPos0, 1f, true);
					s.PushSims(slotPos1_Inside, 1f, true);
				}
			}

			return true;
		}
		#endregion

		#endregion
	}
}
