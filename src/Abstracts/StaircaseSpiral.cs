/*
 * Defines an abstract spiral staircase object that links two floors through one routing portal
 * between its bottom and top entry slots. OnStartup attaches StaircaseSpiralPortalComponent, and
 * that component's startup registers AddPortals as its portal callback. When a Sim reaches the
 * portal, OnPortalStart builds a hidden UseInternal interaction. That interaction waits in the
 * object's SimQueue, plays the climb or descend animation, chains onto staircases stacked further
 * along the route, and places the Sim at an exit slot. With ProductVersion.EP5 installed, extra
 * pet portals and a location variation are registered, and the big-dog bottom exit is chosen from
 * walls around the base. mbHasPortalVariations and mBigDogBottomExit record what was registered,
 * so ValidatePortals can rebuild portals on load, on reset and when leaving build/buy mode.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Routing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Abstracts
{
	/// <summary>
	/// Derive from this class to add a walk-up/walk-down staircase to your lot.
	/// </summary>
	public abstract class StaircaseSpiral : GameObject, IStairs, Sims3.Gameplay.ObjectComponents.IHasPortalComponent, INotHauntable, Sims3.Gameplay.ObjectComponents.IPortalConnectionObject, IBuildBuyListener
	{
		/// <summary>
		/// Routes Sims across the staircase on a single lane and hands the actual traversal to the
		/// owner's UseInternal interaction.
		/// </summary>
		public class StaircaseSpiralPortalComponent : PortalComponent
		{
			protected StaircaseSpiral Owner
			{
				get
				{
					return base.Owner as StaircaseSpiral;
				}
			}

			protected override bool AddToUseListDuringTraversal
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Reading this property also clears mHasRunInteraction, so it answers once per
			/// traversal: false when UseInternal ran, because Run removes the Sim from the use list
			/// itself, possibly on a different chained staircase.
			/// </summary>
			protected override bool RemoveFromUseListAfterTraversal
			{
				get
				{
					bool result = !mHasRunInteraction;
					mHasRunInteraction = false;
					return result;
				}
			}

			protected override PortalAddInitTime ShouldAddPortalAtInit
			{
				get
				{
					return PortalAddInitTime.OnStartup;
				}
			}

			public override bool CanUseUmbrella
			{
				get
				{
					return false;
				}
			}

			/// <summary>
			/// Set to true by UseInternal.Run once the climb or descend animation has started.
			/// </summary>
			public bool HasRunInteraction
			{
				set
				{
					mHasRunInteraction = value;
				}
			}


			private bool mHasRunInteraction;

			public StaircaseSpiralPortalComponent()
			{
			}

			public StaircaseSpiralPortalComponent(GameObject owner)
				: base(owner)
			{
			}

			public override Sims3.Gameplay.ObjectComponents.PortalObjectType GetPortalObjectType()
			{
				return Sims3.Gameplay.ObjectComponents.PortalObjectType.AnimateThroughPortalObject;
			}

			protected override PortalComponent.LaneInfoFlags GetLaneFlagsForLaneIndex(uint laneIndex)
			{
				return PortalComponent.LaneInfoFlags.PlanToSlotNotPosition;
			}

			public override uint GetNumLanes()
			{
				return 1u;
			}

			/// <summary>
			/// The one lane joins the bottom and top entry slots; the lane info's mLaneSlots[0] and
			/// [1] are read elsewhere as the start and end slot.
			/// </summary>
			public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
			{
				return new Slot[]
				{
					kEnterBottom,
					kEnterTop
				};
			}

			/// <summary>
			/// Picks the entry slot nearer to preferredPos by comparing squared distances, and ties
			/// go to the top. Example: 1 unit from the bottom and 3 from the top gives 1 &lt; 9, so
			/// the bottom is chosen. The list always holds exactly one slot.
			/// </summary>
			public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
			{
				Vector3 positionOfSlot = Owner.GetPositionOfSlot(kEnterBottom);
				Vector3 positionOfSlot2 = Owner.GetPositionOfSlot(kEnterTop);
				List<Slot> list = new List<Slot>();
				Vector3 v = preferredPos - positionOfSlot;
				if (v.LengthSqr() < (preferredPos - positionOfSlot2).LengthSqr())
				{
					list.Add(kEnterBottom);
				}
				else
				{
					list.Add(kEnterTop);
				}
				preferredLaneSelected = false;
				return list;
			}

			public override void OnLaneLocked(Sim s, PortalComponent.LaneInfo laneInfo)
			{
				PortalAction portalAction = s.RoutingComponent.GetCurrentRouteAction() as PortalAction;
				if (portalAction != null)
				{
					// If the Sim ends at the bottom entry, the path's end orientation comes from
					// the bottom exit slot, otherwise from the top exit slot, so the route
					// finishes facing the way the Sim will leave.
					Slot slot = (laneInfo.mLaneSlots[1] == kEnterBottom) ? kExitBottom : kExitTop;
					portalAction.RouteToBeFollowed.SetPathEndOrientation(0u, Slots.GetMatrixOfSlot(Owner.ObjectId, slot));
				}
				base.OnLaneLocked(s, laneInfo);
			}

			/// <summary>
			/// If either lane slot is obstructed for this Sim, it gathers the Sims standing within
			/// 0.5 of both slots, drops null or routing ones, and pushes the rest away. It returns
			/// true in every case, so an obstruction never rejects the lane.
			/// </summary>
			protected override bool DoAdditionalLaneChecks(bool bPreferedLane, Sim s, PortalComponent.LaneInfo laneInfo)
			{
				if (Owner.IsRoutingSlotObstructed(s, laneInfo.mLaneSlots[0], s, true, default(Route.RouteOption), s.SimDescription.AgeGenderSpecies, false) || Owner.IsRoutingSlotObstructed(s, laneInfo.mLaneSlots[1], s, true, default(Route.RouteOption), s.SimDescription.AgeGenderSpecies, true))
				{
					List<Sim> list = new List<Sim>(Queries.GetObjects<Sim>(Owner.GetPositionOfSlot(laneInfo.mLaneSlots[0]), 0.5f));
					list.AddRange(Queries.GetObjects<Sim>(Owner.GetPositionOfSlot(laneInfo.mLaneSlots[1]), 0.5f));
					int i = 0;
					// i only advances when nothing was removed, because RemoveAt shifts the next
					// Sim into index i.
					while (i < list.Count)
					{
						if (list[i] == null || list[i].IsRouting)
						{
							list.RemoveAt(i);
						}
						else
						{
							i++;
						}
					}
					RoutingComponent.PushSimsStatic(s, list, SimRoutingComponent.PushSimsAwayDistanceMin, SimRoutingComponent.PushSimsAwayDistanceMax, true, false);
				}
				return true;
			}

			/// <summary>
			/// Toddlers release the lane and fail the portal. Otherwise the actor turns to the
			/// start slot's forward, and the use interaction from the start to the end slot runs
			/// inline; its result becomes the portal result.
			/// </summary>
			public override bool OnPortalStart(Sim actor)
			{
				if (actor.SimDescription.Age == CASAgeGenderFlags.Toddler)
				{
					FreeRoutingLane(actor);
					return false;
				}
				PortalComponent.LaneInfo laneInfo;
				if (!GetLaneInfo(actor, out laneInfo))
				{
					return false;
				}
				Slot slot = laneInfo.mLaneSlots[0];
				Slot slot2 = laneInfo.mLaneSlots[1];
				actor.SetForward(Slots.GetForwardOfSlot(Owner.ObjectId, slot));
				InteractionInstance interaction = Owner.CreateUseInteraction(actor, slot, slot2);
				return interaction.RunInteraction();
			}

			protected override bool OnPortalStop(Sim s)
			{
				// When the active Sim finishes a player-facing Use and the camera is not following
				// it, the camera refocuses on the selected Sim.
				if (s.CurrentInteraction is StaircaseSpiral.Use && s.IsActiveSim && !Sims3.Gameplay.Core.Camera.sCameraFollow.IsSimBeingFollowed(s))
				{
					Sims3.Gameplay.Core.Camera.FocusOnSelectedSim();
				}
				return base.OnPortalStop(s);
			}

			public override void OnStartup()
			{
				// The callback is assigned before base.OnStartup runs, so it is in place during
				// base startup.
				this.mAddPortalsCallback = new PortalComponent.AddPortalsCallback(this.Owner.AddPortals);
				base.OnStartup();
			}
		}

		/// <summary>
		/// Player-facing interaction: Test rejects toddlers and younger, and Run hands the whole
		/// trip to Stairs.RouteUpOrDownStairs.
		/// </summary>
		private sealed class Use : Interaction<Sim, StaircaseSpiral>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, StaircaseSpiral, StaircaseSpiral.Use>
			{
				protected override bool Test(Sim previousUser, StaircaseSpiral target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (previousUser.SimDescription.ToddlerOrBelow)
					{
						return false;
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, StaircaseSpiral target, InteractionObjectPair iop)
				{
					return Sims3.Gameplay.Core.Stairs.LocalizeString("Use", new object[0]);
				}
			}

			protected override bool Run()
			{
				return Sims3.Gameplay.Core.Stairs.RouteUpOrDownStairs(Target, Actor);
			}
		}

		[Sims3.SimIFace.TunableComment("kMaximumNumberOfSimsInLine: Maximum number of sims that should wait around before using this object.")]
		[Sims3.SimIFace.Tunable]
		private static int kMaximumNumberOfSimsInLine = 3;

		/// <summary>
		/// kMaximumNumberOfSimsInLine is read only here, when each staircase is constructed, to
		/// size its queue.
		/// </summary>
		private Sims3.Gameplay.ActorSystems.SimQueue mQueue = new Sims3.Gameplay.ActorSystems.SimQueue(Sims3.Gameplay.ActorSystems.SimQueue.WaitLocation.StayAtCurrentLocation, kMaximumNumberOfSimsInLine);
		[Sims3.SimIFace.TunableComment("kTimeToWaitInLine: Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
		[Sims3.SimIFace.Tunable]
		protected static float kTimeToWaitInLine = 15f;

		/// <summary>
		/// Slot roles: the enter slots are the portal ends, the exit slots are where a Sim is
		/// placed after the exit animation, and the transition slots must line up with the next
		/// staircase's entry for chaining.
		/// </summary>
		protected const Slot kEnterBottom = Slot.RoutingSlot_0;

		protected const Slot kEnterTop = Slot.RoutingSlot_1;

		protected const Slot kExitBottom = Slot.RoutingSlot_2;

		protected const Slot kExitTop = Slot.RoutingSlot_3;

		protected const Slot kTransitionBottom = Slot.RoutingSlot_4;

		protected const Slot kTransitionTop = Slot.RoutingSlot_5;

		public Slot TopSlot
		{
			get
			{
				return kEnterTop;
			}
		}

		public override SimQueue SimLine
		{
			get
			{
				return this.mQueue;
			}
		}

		/// <summary>
		/// These offsets scale the slot forward and side vectors to shift pet portal points and the
		/// big-dog side-exit spot.
		/// </summary>
		private readonly float kPetOffsetTopExit = 0.184f;

		private readonly float kPetOffsetBottomExit = 0.379f;

		private readonly float kPetOffsetBottomSideExit = 0.35f;

		/// <summary>
		/// The bottom exit style for full-size dogs. AddPortals overwrites it whenever the EP5
		/// branch runs.
		/// </summary>
		private StaircaseSpiral.BigDogBottomExitSlotType mBigDogBottomExit = StaircaseSpiral.BigDogBottomExitSlotType.Forwards;

		/// <summary>
		/// True only after AddPortals has registered the pet location variation. ValidatePortals
		/// compares it with the EP5 install state.
		/// </summary>
		private bool mbHasPortalVariations;

		public override void OnStartup()
		{
			base.AddComponent<StaircaseSpiral.StaircaseSpiralPortalComponent>(new object[0]);
			base.AddInteraction(StaircaseSpiral.Use.Singleton);
		}

		public override void OnLoad()
		{
			// With false, portals are rebuilt only when the variation state no longer matches the
			// install state.
			this.ValidatePortals(false);
			base.OnLoad();
		}

		protected override void DoReset(GameObject.ResetInformation resetInformation)
		{
			this.ValidatePortals(false);
			base.DoReset(resetInformation);
		}

		public void OnEnterBuildBuyMode()
		{
		}

		public void OnExitBuildBuyMode()
		{
			if (GameUtils.IsInstalled(ProductVersion.EP5))
			{
				// Passing true also recomputes the big-dog exit, because walls around the base may
				// have changed in build/buy mode.
				this.ValidatePortals(true);
			}
		}

		/// <summary>
		/// Copies priority, autonomy and cancellability from the actor's running interaction, which
		/// must exist. A start at the bottom entry means a climb, and any other start slot means a
		/// descent.
		/// </summary>
		protected virtual InteractionInstance CreateUseInteraction(Sim actor, Slot startSlot, Slot endSlot)
		{
			InteractionInstance runningInteraction = actor.InteractionQueue.RunningInteraction;
			InteractionInstance obj = StaircaseSpiral.UseInternal.Singleton.CreateInstance(this, actor, runningInteraction.GetPriority(), runningInteraction.Autonomous, runningInteraction.CancellableByPlayer);
			StaircaseSpiral.UseInternal useInternal = obj as StaircaseSpiral.UseInternal;
			if (startSlot == kEnterBottom)
			{
				useInternal.IsClimb = true;
			}
			else
			{
				useInternal.IsClimb = false;
			}
			return useInternal;
		}

		private void AddPortals()
		{
			this.AddPortals(StaircaseSpiral.BigDogBottomExitSlotType.Unspecified);
		}

		/// <summary>
		/// Rotates the bottom exit forward a quarter turn about the vertical axis, (x,y,z) to
		/// (z,y,-x); for example, (0,0,1) becomes (1,0,0). The dog is placed at the slot plus
		/// forward times kPetOffsetBottomExit plus side times kPetOffsetBottomSideExit, and it
		/// faces along that side vector.
		/// </summary>
		private void SetFullSizeDogPositionAndForwardToExitLeft(Sim dog)
		{
			Sims3.SimIFace.Vector3 positionOfSlot = this.GetPositionOfSlot(kExitBottom);
			Sims3.SimIFace.Vector3 forwardOfSlot = this.GetForwardOfSlot(kExitBottom);
			Sims3.SimIFace.Vector3 vector = new Sims3.SimIFace.Vector3(forwardOfSlot.z, forwardOfSlot.y, -forwardOfSlot.x);
			Sims3.SimIFace.Vector3 v = positionOfSlot + forwardOfSlot * this.kPetOffsetBottomExit;
			Sims3.SimIFace.Vector3 position = v + vector * this.kPetOffsetBottomSideExit;
			dog.SetPosition(position);
			dog.SetForward(vector);
		}

		private void SetActorPositionToExits(Sim actor, Slot slot, bool isExitingBottom)
		{
			// Only a full-size dog leaving from the bottom while the exit type is Side gets the
			// offset side spot; every other actor goes to the given slot.
			if (isExitingBottom && this.mBigDogBottomExit == StaircaseSpiral.BigDogBottomExitSlotType.Side && actor.IsFullSizeDog)
			{
				this.SetFullSizeDogPositionAndForwardToExitLeft(actor);
				return;
			}
			this.SetActorPositionAndForwardToSlot(actor, slot, true);
		}

		private void SetActorPositionAndForwardToSlot(Sim actor, Slot slot, bool isExit)
		{
			Vector3 forwardOfSlot = this.GetForwardOfSlot(slot);
			// With EP5, pets use the slot position for their age, gender and species. A full-size
			// dog exiting while the exit is Side is looked up with the adult female little-dog
			// flags instead. Every branch faces the slot's forward.
			if (GameUtils.IsInstalled(ProductVersion.EP5) && actor.IsPet)
			{
				Sims3.SimIFace.CAS.CASAgeGenderFlags aGS = actor.SimDescription.AgeGenderSpecies;
				if (isExit && actor.IsFullSizeDog && this.mBigDogBottomExit == StaircaseSpiral.BigDogBottomExitSlotType.Side)
				{
					aGS = CASAgeGenderFlags.Adult | CASAgeGenderFlags.LittleDog | CASAgeGenderFlags.Female;
				}
				Vector3 positionOfSlot = this.GetPositionOfSlot(slot, aGS, isExit);
				actor.SetPosition(positionOfSlot);
				actor.SetForward(forwardOfSlot);
				return;
			}
			actor.SetPosition(this, slot);
			actor.SetForward(forwardOfSlot);
		}

		/// <summary>
		/// Exits early when the object id is invalid. Otherwise it adds the base bottom-to-top
		/// portal, and without EP5 or a portal handle it stops with mbHasPortalVariations false.
		/// </summary>
		private void AddPortals(StaircaseSpiral.BigDogBottomExitSlotType bigDogBottomExit)
		{
			if (!Sims3.SimIFace.Objects.IsValid(this.ObjectId))
			{
				return;
			}
			Vector3 positionOfSlot = this.GetPositionOfSlot(kEnterBottom);
			Vector3 positionOfSlot2 = this.GetPositionOfSlot(kEnterTop);
			Sims3.SimIFace.CAS.CASAGSAvailabilityFlags bitVectorOfAllAges = (Sims3.SimIFace.CAS.CASAGSAvailabilityFlags)2047u;
			PortalHandle portalHandle = Route.AddPortal(this.ObjectId, positionOfSlot, positionOfSlot2, 2f, PortalType.StrcSpiral_01, default(RoutePortalFlags), bitVectorOfAllAges);
			if (portalHandle == null || !GameUtils.IsInstalled(ProductVersion.EP5))
			{
				this.mbHasPortalVariations = false;
				return;
			}
			Vector3 forwardOfSlot = this.GetForwardOfSlot(kEnterBottom);
			Vector3 forwardOfSlot2 = this.GetForwardOfSlot(kEnterTop);
			// Pet points are pulled back from each entry slot against that slot's forward: the
			// bottom by kPetOffsetBottomExit and the top by kPetOffsetTopExit.
			Vector3 beginPoint = positionOfSlot - forwardOfSlot * this.kPetOffsetBottomExit;
			Vector3 vector = positionOfSlot2 - forwardOfSlot2 * this.kPetOffsetTopExit;
			// A side vector perpendicular to the bottom forward, built with the same quarter-turn
			// rotation as SetFullSizeDogPositionAndForwardToExitLeft.
			Vector3 vector2 = new Vector3(forwardOfSlot.z, forwardOfSlot.y, -forwardOfSlot.x);
			Sims3.SimIFace.CAS.CASAGSAvailabilityFlags aGSFlags = (Sims3.SimIFace.CAS.CASAGSAvailabilityFlags)12781440u;
			Sims3.SimIFace.CAS.CASAGSAvailabilityFlags bitVectorOfPetSizes = (Sims3.SimIFace.CAS.CASAGSAvailabilityFlags)1574784u;
			// Unspecified means the exit should be worked out now from nearby walls.
			// ValidatePortals passes a value it has already computed.
			if (bigDogBottomExit == StaircaseSpiral.BigDogBottomExitSlotType.Unspecified)
			{
				this.mBigDogBottomExit = this.CalculateOutBigDogBottomExit();
			}
			else
			{
				this.mBigDogBottomExit = bigDogBottomExit;
			}
			// Forwards merges the pet-size flags into the variation. Side instead adds two
			// separate portals limited to pet sizes, the second ending at the side-shifted bottom
			// point. None does neither.
			if (this.mBigDogBottomExit == StaircaseSpiral.BigDogBottomExitSlotType.Forwards)
			{
				aGSFlags |= bitVectorOfPetSizes;
			}
			else if (this.mBigDogBottomExit == StaircaseSpiral.BigDogBottomExitSlotType.Side)
			{
				Vector3 vector3 = beginPoint + vector2 * this.kPetOffsetBottomSideExit;
				Route.AddPortal(this.ObjectId, positionOfSlot, vector, 2f, PortalType.StrcSpiral_01, RoutePortalFlags.IgnoreLongRouteDistancePenalty, bitVectorOfPetSizes);
				Route.AddPortal(this.ObjectId, positionOfSlot2, vector3, 2f, PortalType.StrcSpiral_01, RoutePortalFlags.IgnoreLongRouteDistancePenalty, bitVectorOfPetSizes);
			}
			Route.AddPortalLocationVariation(this.ObjectId, portalHandle, positionOfSlot, vector, positionOfSlot2, beginPoint, aGSFlags);
			this.mbHasPortalVariations = true;
		}

		private void RemovePortals()
		{
			Route.RemovePortals(this.ObjectId);
			this.mbHasPortalVariations = false;
		}

		/// <summary>
		/// If the variation state disagrees with the EP5 install state, it does a full rebuild and
		/// recalculates the exit. If EP5 is absent and the states agree, it does nothing. If EP5 is
		/// present and this runs on leaving build/buy, it recomputes the exit and rebuilds only if
		/// the exit changed.
		/// </summary>
		private void ValidatePortals(bool bOnExitBuildBuy)
		{
			bool flag = GameUtils.IsInstalled(ProductVersion.EP5);
			if (this.mbHasPortalVariations != flag)
			{
				this.RemovePortals();
				this.AddPortals();
				return;
			}
			if (!flag)
			{
				return;
			}
			if (bOnExitBuildBuy)
			{
				StaircaseSpiral.BigDogBottomExitSlotType bigDogBottomExitSlotType = this.CalculateOutBigDogBottomExit();
				if (bigDogBottomExitSlotType != this.mBigDogBottomExit)
				{
					this.RemovePortals();
					this.AddPortals(bigDogBottomExitSlotType);
				}
			}
		}

		/// <summary>
		/// Returns None when the object is not in the world or its id is invalid.
		/// </summary>
		private StaircaseSpiral.BigDogBottomExitSlotType CalculateOutBigDogBottomExit()
		{
			if (!base.InWorld)
			{
				return StaircaseSpiral.BigDogBottomExitSlotType.None;
			}
			if (!Sims3.SimIFace.Objects.IsValid(this.ObjectId))
			{
				return StaircaseSpiral.BigDogBottomExitSlotType.None;
			}
			// Probe point v sits 0.5 behind the position and 0.5 to the side. v2 is a further 0.75
			// to the side and v3 a further 0.75 behind. No wall between v and v2 gives Forwards;
			// otherwise, no wall between v and v3 gives Side; otherwise None.
			Vector3 v = this.Position - 0.5f * this.ForwardVector + 0.5f * this.SideVector;
			Vector3 v2 = v + 0.75f * this.SideVector;
			Vector3 v3 = v - 0.75f * this.ForwardVector;
			LotLocation lotLocation = LotLocation.Invalid;
			LotLocation lotLocation2 = LotLocation.Invalid;
			ulong lotLocation3 = Sims3.SimIFace.World.GetLotLocation(v, ref lotLocation);
			Sims3.SimIFace.World.GetLotLocation(v2, ref lotLocation2);
			if (!Sims3.SimIFace.World.WallExistsBetween(lotLocation3, lotLocation, lotLocation2))
			{
				return StaircaseSpiral.BigDogBottomExitSlotType.Forwards;
			}
			LotLocation lotLocation4 = LotLocation.Invalid;
			Sims3.SimIFace.World.GetLotLocation(v3, ref lotLocation4);
			if (!Sims3.SimIFace.World.WallExistsBetween(lotLocation3, lotLocation, lotLocation4))
			{
				return StaircaseSpiral.BigDogBottomExitSlotType.Side;
			}
			return StaircaseSpiral.BigDogBottomExitSlotType.None;
		}

		public Sims3.Gameplay.ObjectComponents.PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
		{
			// Toddlers and younger, horses and wild animals get DoorRestriction, and everyone else
			// is unrestricted.
			if (!actor.SimDescription.ToddlerOrBelow && !actor.IsHorse && !actor.IsWildAnimal)
			{
				return Sims3.Gameplay.ObjectComponents.PortalRestriction.None;
			}
			return Sims3.Gameplay.ObjectComponents.PortalRestriction.DoorRestriction;
		}

		public int GetAdjoiningRoom(int roomId)
		{
			// Any room other than the bottom room, even one not touching the staircase, maps to
			// the bottom room.
			int roomIdOfSlot = this.GetRoomIdOfSlot(kEnterBottom);
			if (roomId == roomIdOfSlot)
			{
				return this.GetRoomIdOfSlot(kEnterTop);
			}
			return roomIdOfSlot;
		}

		public int[] GetRoomConnections()
		{
			return new int[]
			{
				this.GetRoomIdOfSlot(kEnterBottom),
				this.GetRoomIdOfSlot(kEnterTop)
			};
		}

		public Vector3[] GetPortalOpenings()
		{
			return new Vector3[]
			{
				this.GetSlotPosition(kEnterBottom),
				this.GetSlotPosition(kEnterTop)
			};
		}

		public Slot[] GetSlotsForSide(bool isBottom)
		{
			return new Slot[]
			{
				isBottom ? kEnterBottom : kEnterTop
			};
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			// Portals are re-added before base import continues.
			this.AddPortals();
			return base.ImportContent(resKeyTable, objIdTable, reader);
		}

		public Slot[] GetExitSlots()
		{
			return new Slot[]
			{
				kTransitionBottom,
				kTransitionTop,
				kExitBottom,
				kExitTop
			};
		}


		/// <summary>
		/// Hidden interaction created by CreateUseInteraction. Test always passes and the name is
		/// empty, so it is only started from OnPortalStart.
		/// </summary>
		private sealed class UseInternal : Interaction<Sim, StaircaseSpiral>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, StaircaseSpiral, StaircaseSpiral.UseInternal>
			{
				protected override bool Test(Sim actor, StaircaseSpiral target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, StaircaseSpiral target, InteractionObjectPair iop)
				{
					return string.Empty;
				}
			}

			/// <summary>
			/// Set through IsClimb before Run starts; it selects the climb or descend animations
			/// and the slots used.
			/// </summary>
			private bool mIsClimb;

			/// <summary>
			/// True while GetNextTarget has moved the Sim onto a following staircase, which keeps
			/// the chaining loop running.
			/// </summary>
			private bool mIsTransitioning;

			/// <summary>
			/// The staircase the Sim is on right now; it starts as Target and changes with each
			/// chained staircase.
			/// </summary>
			private StaircaseSpiral mCurrentTarget;

			public bool IsClimb
			{
				set
				{
					this.mIsClimb = value;
				}
			}

			protected override bool Run()
			{
				// Fails if the Sim's turn does not come within kTimeToWaitInLine; higher-priority
				// Sims may cut ahead of lower-priority ones.
				if (!Target.SimLine.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, StaircaseSpiral.kTimeToWaitInLine))
				{
					return false;
				}
				StandardEntry(false);
				BeginCommodityUpdates();
				this.mCurrentTarget = Target;
				EnterStateMachine("SpiralStaircase", "Enter", "x");
				this.mCurrentStateMachine.SetParameter("x:IsHoverbot", Actor.HasTrait(TraitNames.HoverBot));
				// The persistent handler for event 103 snaps the Sim to the bottom exit whenever
				// that event fires during this interaction.
				AddPersistentSynchronousScriptEventHandler(103u, OnAnimationEvent);
				AnimateSim(this.mIsClimb ? "Climb" : "Descend");
				((StaircaseSpiral.StaircaseSpiralPortalComponent)this.mCurrentTarget.PortalComponent).HasRunInteraction = true;
				do
				{
					// Each pass may move the Sim onto the next stacked staircase. Events 101 and
					// 102 then place it at that staircase's transition slot and entry slot in
					// turn.
					this.GetNextTarget();
					if (this.mIsTransitioning)
					{
						AddSynchronousOneShotScriptEventHandler(101u, OnAnimationEvent);
						AnimateSim(this.mIsClimb ? "Keep Climbing" : "Keep Descending");
						AddSynchronousOneShotScriptEventHandler(102u, OnAnimationEvent);
						AnimateSim(this.mIsClimb ? "Climb" : "Descend");
					}
				}
				while (this.mIsTransitioning);
				if (!this.mIsClimb && this.mCurrentTarget.mBigDogBottomExit == StaircaseSpiral.BigDogBottomExitSlotType.Side && Actor.IsFullSizeDog)
				{
					AddSynchronousOneShotScriptEventHandler(107u, OnAnimationEvent);
					AnimateSim("ExitBottomSide");
				}
				else
				{
					AnimateSim("Exit");
				}
				// Final placement and use-list removal apply to the staircase where the chain
				// ended, and that one is recorded as the last stairs used.
				SetPosition(this.mCurrentTarget);
				this.mCurrentTarget.RemoveFromUseList(Actor);
				Actor.SimRoutingComponent.LastStairsUsedGuid = this.mCurrentTarget.ObjectId;
				EndCommodityUpdates(true);
				StandardExit(false);
				Actor.RemoveExitReason(ExitReason.Finished);
				return true;
			}

			/// <summary>
			/// Looks only at the route segment after the current one, since every branch of the
			/// loop body leaves it. The Sim moves on only if that segment is a spiral staircase
			/// that exists, is not in use, and has its entry (bottom when climbing, top when
			/// descending) exactly equal to this staircase's transition slot (top when climbing,
			/// bottom when descending). Example: climbing A, where A's top transition equals B's
			/// bottom entry, continues onto B.
			/// </summary>
			private void GetNextTarget()
			{
				this.mIsTransitioning = false;
				Route currentRoute = Actor.SimRoutingComponent.GetCurrentRoute();
				uint currentSegment = currentRoute.GetCurrentSegment();
				for (uint num = currentSegment; num < currentRoute.GetNumSegments(); num++)
				{
					PathData pathData = currentRoute.GetPathData(num + 1u);
					if (pathData.PathType != PathType.SpiralStaircase)
					{
						break;
					}
					StaircaseSpiral staircaseSpiral = pathData.ObjectId.ObjectFromId<StaircaseSpiral>();
					if (staircaseSpiral == null)
					{
						break;
					}
					if (staircaseSpiral.InUse)
					{
						return;
					}
					Slot slot = kTransitionBottom;
					Slot slot2 = kEnterTop;
					if (this.mIsClimb)
					{
						slot = kTransitionTop;
						slot2 = kEnterBottom;
					}
					Vector3 positionOfSlot = staircaseSpiral.GetPositionOfSlot(slot2);
					Vector3 positionOfSlot2 = this.mCurrentTarget.GetPositionOfSlot(slot);
					if (positionOfSlot != positionOfSlot2)
					{
						return;
					}
					this.mIsTransitioning = true;
					// The consumed path is popped, and use-list membership moves from the old
					// staircase to the new one.
					currentRoute.PopPath();
					this.mCurrentTarget.RemoveFromUseList(Actor);
					this.mCurrentTarget = staircaseSpiral;
					this.mCurrentTarget.AddToUseList(Actor);
					return;
				}
			}

			private void SetPosition(StaircaseSpiral stairs)
			{
				Actor.StartDefaultPose();
				if (this.mIsClimb)
				{
					stairs.SetActorPositionToExits(Actor, kExitTop, false);
					return;
				}
				stairs.SetActorPositionToExits(Actor, kExitBottom, true);
			}

			/// <summary>
			/// Handles event 101. Non-pets stand on the transition slot facing opposite its
			/// forward; with EP5, pets stand on the entry slot facing its forward.
			/// </summary>
			private void SetTransitionPosition(StaircaseSpiral stairs)
			{
				if (this.mIsClimb)
				{
					if (GameUtils.IsInstalled(ProductVersion.EP5) && Actor.IsPet)
					{
						Actor.SetPosition(stairs, kEnterBottom);
						Actor.SetForward(stairs.GetForwardOfSlot(kEnterBottom));
						return;
					}
					Actor.SetPosition(stairs, kTransitionBottom);
					Actor.SetForward(-stairs.GetForwardOfSlot(kTransitionBottom));
					return;
				}
				else
				{
					if (GameUtils.IsInstalled(ProductVersion.EP5) && Actor.IsPet)
					{
						Actor.SetPosition(stairs, kEnterTop);
						Actor.SetForward(stairs.GetForwardOfSlot(kEnterTop));
						return;
					}
					Actor.SetPosition(stairs, kTransitionTop);
					Actor.SetForward(-stairs.GetForwardOfSlot(kTransitionTop));
					return;
				}
			}

			/// <summary>
			/// Handles event 102 by placing the Sim on the new staircase's entry slot as a
			/// non-exit, bottom when climbing and top when descending.
			/// </summary>
			private void SetNextPosition(StaircaseSpiral stairs)
			{
				if (this.mIsClimb)
				{
					stairs.SetActorPositionAndForwardToSlot(Actor, kEnterBottom, false);
					return;
				}
				stairs.SetActorPositionAndForwardToSlot(Actor, kEnterTop, false);
			}

			private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
			{
				// 101 handles the transition, 102 the next entry, 103 the bottom exit placed as an
				// exit, and 107 the big-dog side spot; any other event is ignored.
				switch (evt.EventId)
				{
				case 101:
					this.SetTransitionPosition(this.mCurrentTarget);
					return;
				case 102:
					this.SetNextPosition(this.mCurrentTarget);
					return;
				case 103:
					this.mCurrentTarget.SetActorPositionAndForwardToSlot(Actor, kExitBottom, true);
					return;
				case 107:
					this.mCurrentTarget.SetFullSizeDogPositionAndForwardToExitLeft(Actor);
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// Unspecified appears only as an AddPortals argument meaning "calculate". None adds no
		/// extra pet portals, Forwards merges pet flags into the variation, and Side adds the
		/// separate side-exit portals.
		/// </summary>
		private enum BigDogBottomExitSlotType
		{
			Unspecified,
			None,
			Forwards,
			Side
		}
	}
}
