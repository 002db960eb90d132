/*
 * Implements a firefighter pole that moves Sims between floors, either by sliding down or by
 * climbing up. On startup it adds a PolePortalComponent, which registers two route portals per
 * lane (a cheap one going down and a costly one going up), and it creates a floor cutout rim whose
 * visibility it keeps in step with hand-tool, lot and design-mode swap events. A Sim reaches the
 * pole in one of two ways: the router starts a portal traversal, and OnPortalStart builds a
 * SlideDown or ClimbUp with its slots already set, or the player picks the interaction directly
 * and it routes to a slot list itself. Both interactions wait in the shared Line, check both ends
 * of the lane, enable footprints on those slots and run the "firefighterspole" state machine.
 * Cleanup disables the footprints again.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using ReactionTypes=Sims3.Gameplay.ActorSystems.ReactionTypes;

namespace Sims3.Gameplay.Objects
{
	/// <summary>
	/// Slides poles, and such.
	/// </summary>
	public class FirefighterPole : GameObject, IPortalConnectionObject, IDoNotGetFogged
	{
		#region Private Animation Variables
		/// <summary>
		/// Rim object paired with this pole; OnStartup creates or reuses it. OnHandToolPlacement,
		/// OnHandToolPickup and Destroy dereference it directly, so they assume OnStartup managed
		/// to set it.
		/// </summary>
		private FirefighterPoleRim mFloorCutoutRim;
		#endregion

		#region Localization
		private const string kLocalizationKey = "Gameplay/Objects/FirefighterPole";

		private static string LocalizeString(string name, params object[] parameters)
		{
			// Builds keys under this object's namespace, so LocalizeString("HoldingBaby") looks up
			// "Gameplay/Objects/FirefighterPole:HoldingBaby".
			return Localization.LocalizeString(kLocalizationKey + ":" + name, parameters);
		}
		#endregion

		#region Slots
		/// <summary>
		/// Routing slots associated with this firepole.
		/// </summary>
		public static class RoutingSlots
		{
			/// <summary>
			/// Top[i] and Bottom[i] form lane i. GetMatchingSlot, GetSlotsForLaneIndex and
			/// GetIKSuffixFromSlot all index the two arrays in parallel, so they must keep the same
			/// length and order as each other and as IKSuffix.
			/// </summary>
			public static Slot[] Top = {(Slot)824351300U,
									   (Slot)824351301U,
									   (Slot)2792941319U,
									   (Slot)2792941318U,
									   (Slot)2792941317U,
									   (Slot)2792941316U,
									   (Slot)2792941315U,
									   (Slot)2792941314U};
			/// <summary>
			/// Bottom[0] doubles as GenericBottomSlot, the reference point for position, room and
			/// opening queries on the bottom side.
			/// </summary>
			public static Slot[] Bottom = {(Slot)824351308U,
									   (Slot)824351309U,
									   (Slot)824351310U,
									   (Slot)824351311U,
									   (Slot)824351304U,
									   (Slot)824351305U,
									   (Slot)824351306U,
									   (Slot)824351307U};
			
			/// <summary>
			/// Each index corresponds to an number, which is appended to IK slot commands, 
			/// except for the first case.
			/// </summary>
			public static string[] IKSuffix = { "", "01_", "02_", "03_", "04_", "05_", "06_", "07_" };
		}

		/// <summary>
		/// The costs are passed to Route.AddPortal for the two directions of each lane. At 1000
		/// against 1, the route planner strongly prefers sliding down over climbing up.
		/// </summary>
		[Tunable, TunableComment("kPortalUpCost: Cost of this portal in the up direction.")]
		private static float kPortalUpCost = 1000f;
		[Tunable, TunableComment("kPortalDownCost: Cost of this portal in the down direction.")]
		private static float kPortalDownCost = 1f;
		#endregion

		#region Properties
		/// <summary>
		/// Gets first of the two slots representing the top of a pole.
		/// </summary>
		public static Slot GenericTopSlot { get { return RoutingSlots.Top[0]; } }

		/// <summary>
		/// Gets first of the two slots representing the bottom of a pole.
		/// </summary>
		public static Slot GenericBottomSlot { get { return RoutingSlots.Bottom[0]; } }


		//====================================== PORTAL COMPONENT =======================================================
		public PolePortalComponent PolePortal { get { return PortalComponent as PolePortalComponent; } }

		/// <summary>
		/// Read when each pole's Line is constructed, so it caps the queue created at that time.
		/// </summary>
		[Tunable, TunableComment("kMaximumNumberOfSimsInLine: Maximum number of sims that should wait around before using this object.")]
		private static int kMaximumNumberOfSimsInLine = 3;
		/// <summary>
		/// Passed to WaitForTurn by both interactions. A Sim still waiting when it runs out gives
		/// up, and Run returns false.
		/// </summary>
		[Tunable, TunableComment("kTimeToWaitInLine: Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
		private static float kTimeToWaitInLine = 15f;

		/// <summary>
		/// One queue shared by SlideDown and ClimbUp and exposed as SimLine, so Sims going up and
		/// Sims going down wait in the same line.
		/// </summary>
		public SimQueue Line = new SimQueue(SimQueue.WaitLocation.StayAtCurrentLocation, kMaximumNumberOfSimsInLine);

		#endregion

		#region Event Handler
		/// <summary>
		/// Make sure the portals are set to the new orientation when the fire pole is un/upgraded.
		/// </summary>
		/// <param name="objId">The object's GUID.</param>
		void DesignModeSwapComplete(ObjectGuid objId)
		{
			// The swap event is global and fires for every swapped object, so only a swap of this
			// pole reapplies its look to the rim.
			if (objId == ObjectId)
				mFloorCutoutRim.ApplyComplateFromObject(this);
		}
		#endregion

		#region GameObject Overrides
		/// <summary>
		/// Called after construction and when loading a saved game.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();
			// Destroy removes this subscription; if it were left, the static event would keep
			// calling into a destroyed pole.
			Sims3.Metadata.DesignModeSwap.DesignModeSwapComplete += DesignModeSwapComplete;
			// This component adds its portals at startup through the callback it installs in its
			// own OnStartup.
			AddComponent<PolePortalComponent>();

			AddInteraction(SlideDown.Singleton);
			AddInteraction(ClimbUp.Singleton);

			

			// An existing rim is reused only while it still reports a pole parent. Otherwise a new
			// one is created out of world, with this pole's ObjectId passed in its init
			// parameters.
			if (mFloorCutoutRim == null || !mFloorCutoutRim.HasPoleParent())
			{
				//NOTE: This is a bit funny, can't create statically declared IGameObjects, 
				//they must be created with the CreateObjectOutOfWorld.
				IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld("firePoleCutoutRim", ProductVersion.EP8, null, new FirefighterPoleRim.RimInitParameters(ObjectId));
				mFloorCutoutRim = obj as FirefighterPoleRim;
				if (mFloorCutoutRim != null)
				{
					// Casting -1 sets every hidden flag, so the rim starts fully hidden. It then
					// takes the pole's look, enters the world, and UpdateVisibility decides what
					// is shown.
					mFloorCutoutRim.SetHiddenFlags(unchecked((HiddenFlags)(-1)));
					mFloorCutoutRim.ApplyComplateFromObject(this);

					mFloorCutoutRim.AddToWorld();
					mFloorCutoutRim.UpdateVisibility(this);
				}
				else if (obj != null)
					obj.Destroy();
			}
		}

		/// <summary>
		/// The object has just changed lots, so we need to make sure it's in the correct location
		/// </summary>
		/// <param name="previousLot">The previous lot</param>
		/// <param name="previousLevel">The previous level</param>
		/// <param name="previousRoomId">The previous roomId</param>
		public override void LotChanged(Lot previousLot, int previousLevel, int previousRoomId)
		{
			base.LotChanged(previousLot, previousLevel, previousRoomId);
			if (mFloorCutoutRim != null)
			{
				// While the hand tool is holding this pole, the visibility update is skipped.
				// OnHandToolPlacement refreshes it once the pole is dropped.
				ObjectGuid firefighterPoleGUID = World.HandToolGetObjectHeld();
				if (firefighterPoleGUID != ObjectId)
				{
					mFloorCutoutRim.UpdateVisibility(this);
				}
			}
		}

		public override void OnHandToolPlacement()
		{
			mFloorCutoutRim.UpdateVisibility(this);
			base.OnHandToolPlacement();
		}

		public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
		{
			// On pickup the rim is fully hidden, in the same way as at creation, until placement
			// calls UpdateVisibility again.
			mFloorCutoutRim.SetHiddenFlags(unchecked((HiddenFlags)(-1)));
			base.OnHandToolPickup (pickupType);
		}

		public override void Destroy()
		{
			// Order: unsubscribe from the global event, destroy the paired rim, then destroy the
			// pole itself.
			Sims3.Metadata.DesignModeSwap.DesignModeSwapComplete -= DesignModeSwapComplete;
			mFloorCutoutRim.Destroy();
			base.Destroy();
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool toReturn = base.ImportContent(resKeyTable, objIdTable, reader);
			// Portal endpoints come from slot positions, so the portals are registered again after
			// the base import has restored the object.
			PolePortal.AddFirefighterPolePortals();
			return toReturn;
		}
		#endregion
		
		#region Helper Routines
		/// <summary>
		/// Returns the top of pole slot given a bottom of pole slot and vice-a-versa.
		/// </summary>
		public static Slot GetMatchingSlot(Slot slot)
		{
			// Searches Bottom first and then Top, returning the counterpart at the same index; for
			// example, Bottom[2] returns Top[2] and Top[5] returns Bottom[5].
			int i = 0;
			foreach (Slot b in RoutingSlots.Bottom)
			{
				if (b == slot)
				{
					return RoutingSlots.Top[i];
				}
				++i;
			}
			i = 0;
			foreach (Slot t in RoutingSlots.Top)
			{
				if (t == slot)
				{
					return RoutingSlots.Bottom[i];
				}
				++i;
			}
			// A slot found in neither array comes back unchanged.
			return slot;
		}

		/// <summary>
		/// Determine whether this position is at the bottom of the pole.
		/// </summary>
		/// <param name="position">Position in world space.</param>
		/// <returns>True if position is at bottom, false if at top.</returns>
		public bool IsPositionAtBottomOfPole(Vector3 position)
		{
			Vector3 bottomPosition = GetPositionOfSlot(GenericBottomSlot);
			Vector3 topPosition    = GetPositionOfSlot(GenericTopSlot);

			// Squared distances are enough because only the order of the two distances matters. A
			// tie counts as the bottom.
			float distToBottomSquared = (position - bottomPosition).LengthSqr();
			float distToTopSquared   = (position - topPosition).LengthSqr();

			if (distToBottomSquared <= distToTopSquared)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Determine whether a slot is the bottom slot of a pole.
		/// </summary>
		/// <param name="slot">Slot.</param>
		/// <returns>True if it is, false if it isn't.</returns>
		public static bool IsBottomSlot(Slot slot)
		{
			foreach (Slot s in RoutingSlots.Bottom)
			{
				if (s == slot)
				{
					return true;
				}
			}
			return false;
		}

		public static string GetIKSuffixFromSlot(Slot slot)
		{
			// Each suffix is looked up by the lane index of either end. Lane 0 maps to "" and lane
			// 3 maps to "03_", so both ends of a lane share one suffix.
			for (int i = 0; i < RoutingSlots.IKSuffix.Length; i++)
			{
				if (RoutingSlots.Top[i] == slot ||
					RoutingSlots.Bottom[i] == slot)
				{
					return RoutingSlots.IKSuffix[i];
				}
			}
			// An unknown slot gets the same "" suffix as lane 0.
			return "";
		}
		#endregion

		#region Pole Path Finding Logic
		public bool RouteToPoleSlotList(Slot[] slotList, Sim actor, out Slot startSlot, out Slot endSlot)
		{
			// Keeps only start slots whose matching slot on the other end is also valid.
			Slot[] validLanes = GetAllUnobstructedSlotLanes(actor, slotList);

			if (validLanes.Length == 0)
			{
				// try using the passed-in list of possible slots, in case no slot lanes are open to avoid not routing to the pole
				validLanes = slotList;
			}
			// The actor picks and routes to one start slot, and the end slot is that slot's
			// partner in the same lane.
			if (actor.RouteToSlotListAndCheckInUse(this, validLanes, out startSlot)) {
				endSlot = GetMatchingSlot (startSlot);
				return true;
			}	
			// On failure both out slots are reset to default.
			startSlot = default(Slot);
			endSlot = default(Slot);
			return false;
		}

		public bool IsSlotValid(Sim sim ,Slot slot)
		{
			LotLocation floorLevel = LotLocation.Invalid;
			// A slot counts only if the floor level under its position is solid on the pole's
			// current lot and the slot is not obstructed for this Sim.
			World.GetLotLocationAtFloor(GetPositionOfSlot(slot), ref floorLevel);
			bool solidFloor = World.HasSolidFloor(LotCurrent.LotId, floorLevel);

			bool slotObstructed = IsRoutingSlotObstructed(sim, slot);
			return solidFloor && !slotObstructed;
		}

		public Slot[] GetAllUnobstructedSlotLanes(Sim sim, Slot[] startingSlots)
		{
			// Returns start slots rather than pairs; each one stands for its whole lane, because
			// its partner passed the same check.
			List<Slot> laneChoices = new List<Slot>();
			
			foreach (Slot startingSlot in startingSlots)
			{
				Slot endingSlot = GetMatchingSlot(startingSlot);

				bool startSlotUnobstructed = IsSlotValid(sim, startingSlot);
				bool endSlotUnobstructed = IsSlotValid(sim, endingSlot);

				if (startSlotUnobstructed && endSlotUnobstructed)
					laneChoices.Add(startingSlot);
			}
			return laneChoices.ToArray();
		}
		#endregion // Path Finding Logic

		#region IPortalConnectionObject Overrides and Interface

		public override SimQueue SimLine { get { return Line; } }

		public int GetAdjoiningRoom(int roomId)
		{
			// Any room id other than the bottom room, including one unrelated to the pole, maps to
			// the bottom room.
			int bottomRoomId = this.GetRoomIdOfSlot(FirefighterPole.GenericBottomSlot);
			if (roomId == bottomRoomId)
				return this.GetRoomIdOfSlot(FirefighterPole.GenericTopSlot);
			else
				return bottomRoomId; 
		}

		public int[] GetRoomConnections()
		{
			// Index 0 is the bottom and index 1 is the top. GetPortalOpenings uses the same order.
			int[] roomConnects = new int[2];
			roomConnects[0] = this.GetRoomIdOfSlot(FirefighterPole.GenericBottomSlot);
			roomConnects[1] = this.GetRoomIdOfSlot(FirefighterPole.GenericTopSlot);
			return roomConnects;
		}

		public Vector3[] GetPortalOpenings()
		{
			Vector3[] openings = new Vector3[2];
			openings[0] = this.GetSlotPosition(FirefighterPole.GenericBottomSlot);
			openings[1] = this.GetSlotPosition(FirefighterPole.GenericTopSlot);
			return openings;
		}


		public PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
		{
			// Toddlers and younger, and any Sim carrying a child, get DoorRestriction whatever the
			// rooms. The interaction tests also reject child carriers.
			if (actor.SimDescription.ToddlerOrBelow || actor.Posture is CarryingChildPosture)
				return PortalRestriction.DoorRestriction;
			return PortalRestriction.None;
		}	
		#endregion

		#region PolePortalComponent

		/// <summary>
		/// Describes the pole to the routing system as eight two-slot lanes and turns each portal
		/// traversal into a pole interaction.
		/// </summary>
		public class PolePortalComponent : PortalComponent
		{
			public PolePortalComponent()
			{
			}
			      
			public PolePortalComponent(GameObject o)
				: base(o)
			{
			}
			public override PortalObjectType GetPortalObjectType()
			{
				// Portal traversal is played as an animation; OnPortalStart runs the pole
				// interaction that animates it.
				return PortalObjectType.AnimateThroughPortalObject;
			}

			protected override PortalAddInitTime ShouldAddPortalAtInit
			{
				get { return PortalAddInitTime.OnStartup; }
			}

			FirefighterPole PoleOwner { get { return Owner as FirefighterPole; } }

			/// <summary>
			/// The portal adds no use-list entry during or after traversal. The interactions it
			/// starts wait in the pole's Line instead.
			/// </summary>
			protected override bool AddToUseListDuringTraversal
			{
				get { return false; }
			}

			protected override bool RemoveFromUseListAfterTraversal
			{
				get { return false; }
			}

			public override bool CanUseUmbrella
			{
				get { return false; }
			}

			public override uint GetNumLanes()
			{
				// One lane per Top slot, which is eight.
				return Convert.ToUInt32(RoutingSlots.Top.Length);
			}

			public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
			{
				// Always returns bottom first and top second; lane 2 gives {Bottom[2], Top[2]}.
				return new Slot[] { RoutingSlots.Bottom[laneIndex], RoutingSlots.Top[laneIndex] };
			}

			public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
			{
				// If preferredPos is nearer the bottom, all bottom slots are offered, otherwise
				// all top slots. The list is empty if the owner is not a FirefighterPole, and
				// preferredLaneSelected is left as passed.
				List<Slot> startSlots = new List<Slot>();
				FirefighterPole pole = Owner as FirefighterPole;

				if(pole != null)
				{
					if (pole.IsPositionAtBottomOfPole(preferredPos) == true)
					{
						foreach (Slot bottomSlot in RoutingSlots.Bottom)
						{
							startSlots.Add(bottomSlot);                            
						}
					}
					else
					{
						foreach (Slot slot in RoutingSlots.Top)
						{
							startSlots.Add(slot);
						}
					}
				}
				return startSlots;
			}

			public override void OnLaneLocked(Sim s, LaneInfo laneInfo)
			{
				// Lock down the route orientation
				PortalAction action = s.RoutingComponent.GetCurrentRouteAction() as PortalAction;
				if(action != null)
				{
					// Uses the matrix of mLaneSlots[0], the slot that OnPortalStart treats as the
					// starting slot, so the Sim arrives facing that slot.
					action.RouteToBeFollowed.SetPathEndOrientation(0, Slots.GetMatrixOfSlot(Owner.ObjectId, laneInfo.mLaneSlots[0]));
				}
				base.OnLaneLocked(s, laneInfo);
			}

			public override bool IsLaneUnobstructed(Slot[] laneSlots, Sim sim, bool checkForSims, Route.RouteOption routeOptions)
			{
				// A lane is open only when both its ends are unobstructed for this Sim.
				return (Owner.IsRoutingSlotObstructed(sim, laneSlots[0], sim, false, routeOptions) == false &&
						Owner.IsRoutingSlotObstructed(sim, laneSlots[1], sim, false, routeOptions) == false);
			}

			public override void OnStartup()
			{
				// Add callback function for OnAddPortals
				mAddPortalsCallback = AddFirefighterPolePortals;
				// The callback is set before the base startup, so it is already in place when the
				// base adds portals at startup.
				base.OnStartup();
			}

			/// <summary>
			/// add the portals to the route system
			/// </summary>
			public void AddFirefighterPolePortals()
			{
				// Nothing is registered for an owner whose id is not a valid object.
				if (Sims3.SimIFace.Objects.IsValid(Owner.ObjectId) == false) return;

				uint numLanes = GetNumLanes();
				for (uint i = 0; i < numLanes; i++)
				{
					Slot[] slots = GetSlotsForLaneIndex(i);

					// lock bottom and top position
					Vector3 laneBottomPos = Owner.GetPositionOfSlot(slots[0]);
					Vector3 laneTopPos = Owner.GetPositionOfSlot(slots[1]);

					CASAGSAvailabilityFlags availabilityFlags = CASAGSAvailabilityFlags.ExpansionsData;

					// add the portal to go down the pole
					Route.AddPortal(Owner.ObjectId, laneTopPos, laneBottomPos, kPortalDownCost, PortalType.Type_FiremanPole, RoutePortalFlags.UseExactDestination, availabilityFlags);
					
					// add the portal to go up the pole
					Route.AddPortal(Owner.ObjectId, laneBottomPos, laneTopPos, kPortalUpCost, PortalType.Type_FiremanPole, RoutePortalFlags.UseExactDestination, availabilityFlags);
				}
			}

			/// <summary>
			/// remove the portal from the route system
			/// </summary>
			public void RemovePortals()
			{
				// Removes every route portal registered under the owner's ObjectId.
				Route.RemovePortals(Owner.ObjectId);
			}

			public override bool OnPortalStart(Sim s)
			{
				LaneInfo info;
				bool performedInteraction = false;

				// Without lane info no interaction runs and the traversal reports false.
				if (this.GetLaneInfo(s, out info))
				{
					Slot startingSlot = info.mLaneSlots[0];
					Slot endingSlot = info.mLaneSlots[1];

					InteractionInstance inst = s.InteractionQueue.RunningInteraction;

					// A start slot at the bottom means the Sim is going up. The new interaction
					// copies the running interaction's priority, autonomy and cancel setting.
					if (FirefighterPole.IsBottomSlot(startingSlot))
					{
						ClimbUp interaction = (ClimbUp.Singleton.CreateInstance(Owner, s, inst.GetPriority(), inst.Autonomous, inst.CancellableByPlayer) as ClimbUp);
						// The portal flag makes Run skip its own routing and use the lane slots
						// set here.
						interaction.IsPortalInteraction = true;
						interaction.StartingSlot = startingSlot;
						interaction.EndingSlot = endingSlot;

						// The interaction runs inline, and its result becomes the portal's result.
						performedInteraction = interaction.RunInteraction();
					}
					else
					{
						SlideDown interaction = (SlideDown.Singleton.CreateInstance(Owner, s, inst.GetPriority(), inst.Autonomous, inst.CancellableByPlayer) as SlideDown);
						interaction.IsPortalInteraction = true;
						interaction.StartingSlot = startingSlot;
						interaction.EndingSlot = endingSlot;

						performedInteraction = interaction.RunInteraction();
					}
				}
				return performedInteraction;
			}
		}
		#endregion

        #region Interaction Slide Down
		/// <summary>
		/// Slide-down interaction. It always ends at the bottom and returns true once animation
		/// starts, even after a fall.
		/// </summary>
		private sealed class SlideDown : Interaction<Sim, FirefighterPole>
		{
			#region Tunable Values
			[Tunable, TunableComment("kFailChance: Range: 0 - 100 Percent chance that a regular sim will fail the slide down interaction.")]
			private static float kFailChance = 10f;
			[Tunable, TunableComment("kBadTraits: List of bad traits that will use the bad trait fail chance tuning.")]
			private static TraitNames[] kBadTraits = { TraitNames.Clumsy, TraitNames.Unlucky };
			[Tunable, TunableComment("kBadTraitFailChance: Range: 0 - 100 Percent chance that a sim with any of the bad traits will fail the slide down interaction.")]
			private static float kBadTraitFailChance = 50f;


			[Tunable, TunableComment("kReactionTraits: If the sim has one of the following traits, they perform pre and post pole reactions.")]
			private static TraitNames[] kReactionTraits = { TraitNames.Coward};
			[Tunable, TunableComment("kPrePoleReactions: If the sim has one of the reaction traits, they will play one of these reactions after routing to the pole, but before using it.")]
			private static ReactionTypes[] kPrePoleReactions = { ReactionTypes.Scared, ReactionTypes.TraitCoward, ReactionTypes.TraitCoward2 };
			[Tunable, TunableComment("kSuccessReactions: If the sim has one of the reaction traits, they will play one of these reactions after reaching the bottom.")]
			private static ReactionTypes[] kSuccessReactions = { ReactionTypes.WipeBrow, ReactionTypes.PumpFist, ReactionTypes.Cheer };

			#endregion
			public bool IsPortalInteraction;
			public Slot StartingSlot;
			public Slot EndingSlot;

            protected override bool Run()
            {
				// Both interactions queue here; they may cut ahead of lower-priority Sims.
				if(!Target.Line.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, kTimeToWaitInLine))
				{
					return false;
				}

				if (!IsPortalInteraction)
				{					
					// Only a directly chosen interaction routes itself, to a free top lane. A
					// portal interaction already has its slots.
					if (!Target.RouteToPoleSlotList(RoutingSlots.Top, Actor, out StartingSlot, out EndingSlot))
					{
						return false;
					}

				}
				// Both ends are checked again even for portal traversals, since the slots may have
				// become blocked since routing.
				if (!Target.IsSlotValid(Actor, StartingSlot) || !Target.IsSlotValid(Actor,EndingSlot))
				{
					// Only end here if we're doing automatic routing branch. If this is a hastily set
					// interaction from the portal traverse, don't make the Sim go back.
					Actor.PlayRouteFailure();
					return false;
				}

				// Sims with a reaction trait play a random pre-pole reaction before starting.
				if (Actor.TraitManager.HasAnyElement(kReactionTraits))
				{
					Actor.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(kPrePoleReactions),
						Target, ReactionSpeed.ImmediateWithoutOverlay);
				}

				// Footprints on both ends push other Sims away; Cleanup disables them again.
				Target.EnableFootprintAndPushSims((uint)StartingSlot, Actor);
				Target.EnableFootprintAndPushSims((uint)EndingSlot, Actor);

				StandardEntry();
				EnterStateMachine("firefighterspole", "Enter", "x", "Pole");
				// Event 201 in the animation snaps the Sim to EndingSlot, which moves it to the
				// bottom during the slide.
				AddSynchronousOneShotScriptEventHandler(201U, TriggerSimSnapToBottom);

				// The start slot's lane picks the IK variant; starting at Top[4] sets "04_".
				string ikSuffix = GetIKSuffixFromSlot(StartingSlot);
				SetParameter("IkSuffix", ikSuffix);

				// The base roll is 10%. A bad-trait Sim rerolls at 50% on a coin flip, which gives
				// it a 0.5×10 + 0.5×50 = 30% overall fall chance.
				bool chance = RandomUtil.RandomChance(kFailChance);
				if (Actor.TraitManager.HasAnyElement(kBadTraits) && RandomUtil.CoinFlip())
				{
					chance = RandomUtil.RandomChance(kBadTraitFailChance);
				}

				AnimateSim("StartSlideDown");

				BeginCommodityUpdates();

				if (chance)
				{
					AnimateSim("FallingSlide");
				}
				else
				{
					AnimateSim("SuccessfulSlide");
				}
				// Commodity updates always end as a success, because the Sim reaches the bottom
				// either way.
				EndCommodityUpdates(true);
				AnimateSim("Exit");

				// The camera is refocused only for the active Sim, and only when it is not already
				// being followed.
				if (Actor.IsActiveSim && !Camera.sCameraFollow.IsSimBeingFollowed(Actor))
				{
					Camera.FocusOnSelectedSim();
				}

				StandardExit();
				// Reaction-trait Sims get a success reaction half of the time.
				if (Actor.TraitManager.HasAnyElement(kReactionTraits) && RandomUtil.CoinFlip())
				{
					Actor.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(kSuccessReactions), ReactionSpeed.ImmediateWithoutOverlay);
				}

				return true;
            }

            public override void Cleanup()
            {
                // Turns off the footprints that Run enabled on the lane slots.
                Target.DisableFootprint((uint)StartingSlot);
                Target.DisableFootprint((uint)EndingSlot);
                base.Cleanup();
            }

			void TriggerSimSnapToBottom(StateMachineClient sender, IEvent evt)
			{
				// Called by the state machine event registered in Run.
				Actor.SetPosition(Target, EndingSlot);
			}



			public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, FirefighterPole, SlideDown>
			{
                protected override bool Test(Sim a, FirefighterPole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Offered only to Sims nearer the top of the pole.
					if (target.IsPositionAtBottomOfPole(a.Position) != false)
						return false;
					if (a.Posture is CarryingChildPosture)
					{
						// A Sim carrying a child is greyed out with the HoldingBaby tooltip.
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("HoldingBaby"));
						return false;
					}
					return true;
                }

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
					return Localization.LocalizeString("Gameplay/Objects/Firepole/SlideDown:InteractionName", new Object[0]);
                }
            }
        }
		#endregion // Interaction Slide Down

		#region Interaction Climb Up
		/// <summary>
		/// Climb-up interaction that retries until the climb succeeds or the Sim gets another exit
		/// reason.
		/// </summary>
		private sealed class ClimbUp : Interaction<Sim, FirefighterPole>
		{

			#region Tunable Values
			[Tunable, TunableComment("kBadTraits: List of bad traits that will use the bad trait fail chance tuning.")]
			private static TraitNames[] kBadTraits = { TraitNames.Clumsy, TraitNames.Unlucky };
			[Tunable, TunableComment("kBadTraitFailChance: Range: 0 - 100 Percent chance that a sim with any of bad traits will fail during one loop of the climb up interaction.")]
			private static float kBadTraitFailChance = 80f;
			[Tunable, TunableComment("kAthleticFailChance: Range: 0 - 100 Percent chance that a sim with the given athletic skill level will fail during one loop of the climb up interaction.")]
			private static float[] kAthleticSkillFailChance = { 60f, 60f, 60f, 50f, 40f, 30f, 20f, 10f, 0f };
			[Tunable, TunableComment("kMartialArtsNeverFailLevel: Range: 0 - 9 Martial arts skill level at which the sim never fails when trying to climb up.")]
			private static float kMartialArtsNeverFailLevel = 7f;
			[Tunable, TunableComment("kSuccessReactionThreshold: Range: 0 - 100 Sims with a failure chance greater than this value should display a happy reaction upon successfully climbing a pole.")]
			private static float kSuccessReactionThreshold = 50f;
			[Tunable, TunableComment("kSuccessReactions: If the sim has a fail chance greater than kSuccessReactionThreshold they will play one of these reactions after reaching the top.")]
			private static ReactionTypes[] kSuccessReactions = { ReactionTypes.WipeBrow, ReactionTypes.PumpFist, ReactionTypes.Cheer };

			#endregion
			public bool IsPortalInteraction;
			public Slot StartingSlot;
			public Slot EndingSlot;
			protected override bool Run()
			{
				if (!Target.Line.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, kTimeToWaitInLine))
				{
					return false;
				}

				if (!IsPortalInteraction)
				{
					if (!Target.RouteToPoleSlotList(RoutingSlots.Bottom, Actor, out StartingSlot, out EndingSlot))
					{
						return false;
					}
				}
				if (!Target.IsSlotValid(Actor, StartingSlot) || !Target.IsSlotValid(Actor, EndingSlot))	
				{
					// Only end here if we're doing automatic routing branch. If this is a hastily set
					// interaction from the portal traverse, don't make the Sim go back.
					Actor.PlayRouteFailure();
					return false;
				}

				Target.EnableFootprintAndPushSims((uint)StartingSlot, Actor);
				Target.EnableFootprintAndPushSims((uint)EndingSlot, Actor);

				StandardEntry();
				EnterStateMachine("firefighterspole", "Enter", "x", "Pole");

				string ikSuffix = GetIKSuffixFromSlot(StartingSlot);
				SetParameter("IkSuffix", ikSuffix);
				AnimateSim("StartClimb");

				// Make sure all sims can use the firepole.
				Actor.SkillManager.AddElement(SkillNames.Athletic);

				BeginCommodityUpdates();
				// With athletic 0 the index becomes 1, and with level 10 it is clamped to 8.
				int index = Math.Max(1, Actor.SkillManager.GetSkillLevel(SkillNames.Athletic));
				index = Math.Min(index, kAthleticSkillFailChance.Length - 1);
				// Martial arts is also floored at 1 before it is compared with
				// kMartialArtsNeverFailLevel.
				int martialArtIndex = Math.Max(1, Actor.SkillManager.GetSkillLevel(SkillNames.MartialArts));
				float failChance = kAthleticSkillFailChance[index];

				if (Actor.TraitManager.HasAnyElement(kBadTraits))
				{
					// Bad traits average the athletic chance with 80%; athletic level 5 gives (30
					// + 80) / 2 = 55%.
					failChance += kBadTraitFailChance;
					failChance *= 0.5f;
				}

				// If sim's MartialArts skill is high enough, then it automatically succeeds.
				if (martialArtIndex >= (int)kMartialArtsNeverFailLevel)
				{
					// A martial arts level of 7 or more overrides everything else with a 0% fail
					// chance.
					failChance = 0;
				}

				bool completedClimb = false;
				// Each pass climbs to height 1 and rolls the fail chance. On a failure, a coin
				// flip decides whether the Sim slips from height 1 or height 2, a second roll
				// picks a poor or graceful fall, and the Sim restarts. On success the Sim reaches
				// height 2, and the Finished exit reason ends the loop. Any other exit reason,
				// such as a cancel, also ends it, leaving completedClimb false.
				while (!Actor.HasExitReason())
				{
					AnimateSim("ClimbToHeight1");
					if (RandomUtil.RandomChance(failChance))
					{
						string fail = "1";
						if (RandomUtil.CoinFlip())
						{
							AnimateSim("ClimbToHeight2");
							fail = "2";
						}

						if (RandomUtil.RandomChance(failChance))
							AnimateSim("Height" + fail + "FailPoorly");
						else
							AnimateSim("Height" + fail + "FailGracefully");
						AnimateSim("StartClimb");
					}
					else
					{
						AnimateSim("ClimbToHeight2");
						Actor.AddExitReason(ExitReason.Finished);
						completedClimb = true;
					}
				}

				// Commodity updates end as a success only if the climb was completed.
				EndCommodityUpdates(completedClimb);
				AnimateSim("Exit");

				if (Actor.HasExitReason(ExitReason.Finished))
				{
					// Only a finished climb places the Sim at EndingSlot, facing away from the
					// slot's forward direction.
					Actor.StartDefaultPose();
					Actor.SetForward(-(Target.GetForwardOfSlot(EndingSlot)));
					Actor.SetPosition(Target, EndingSlot);
					if (Actor.IsActiveSim && !Camera.sCameraFollow.IsSimBeingFollowed(Actor))
					{
						Camera.FocusOnSelectedSim();
					}

					// Hard climbs earn a reaction half of the time; for example, athletic level 2
					// gives 60%, which is above the 50% threshold.
					if (failChance > kSuccessReactionThreshold && RandomUtil.CoinFlip())
					{
						Actor.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(kSuccessReactions), ReactionSpeed.ImmediateWithoutOverlay);
					}
				}

				if (IsPortalInteraction)
				{
					// Removes the Finished reason added in the loop, so it does not stay on the
					// Sim when control goes back to the portal that started this interaction.
					Actor.RemoveExitReason(ExitReason.Finished);
				}

				StandardExit();
				// A cancelled climb returns false, which OnPortalStart passes on as the portal
				// result.
				return completedClimb;
			}

			public override void Cleanup()
			{
				Target.DisableFootprint((uint)StartingSlot);
				Target.DisableFootprint((uint)EndingSlot);
				base.Cleanup();
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, FirefighterPole, ClimbUp>
			{
				protected override bool Test(Sim a, FirefighterPole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Offered only to Sims nearer the bottom, the mirror of SlideDown's test.
					if (target.IsPositionAtBottomOfPole(a.Position) == false)
						return false;
					if (a.Posture is CarryingChildPosture)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("HoldingBaby"));
						return false;
					}

					return true;
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return Localization.LocalizeString("Gameplay/Objects/Firepole/ClimbUp:InteractionName", new Object[0]);
				}
			}
		}
		#endregion // Interaction Climb Up
	}
}
