/*
 * Models a door that has no walking-through animation of its own: it is either open, with routing
 * portals registered so sims can path through, or closed, with the portals removed and passage
 * refused. Opening and closing run a state machine on the door. A script event from that state
 * machine sets mIsOpen, adds or removes the portals and swaps the geometry state, so the routing
 * data always follows the door's logical state. The nested portal component builds one portal per
 * lane from named front and rear routing slots, and adds extra location variations for barn doors.
 * When auto-shut is on, each sim that finishes crossing schedules a one-shot that closes the door
 * once nobody is using it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Vector3=Sims3.SimIFace.Vector3;

namespace Sims3.Gameplay.Abstracts
{
	public abstract class NonAnimatedDoor : CommonDoor
	{
		/// <summary>
		/// Property key that ImportContent and ExportContent use to stream the auto-shut flag.
		/// </summary>
		private const uint kNonAnimatedDoorIsAutoShut = 3602696444u;

		/// <summary>
		/// Lane 0 slots, used by GetSideOfDoorInRoom to tell which room lies on which side.
		/// </summary>
		private static readonly Slot kSlotOnFront = Slots.Hash("RoutingSlot_Door0_Front");

		private static readonly Slot kSlotOnRear = Slots.Hash("RoutingSlot_Door0_Rear");

		private bool mIsAutoshut;

		/// <summary>
		/// Pending close attempt. While it is non-null, further CloseWhenAble calls are ignored.
		/// </summary>
		private OneShotFunction mTryToCloseOneShot;

		/// <summary>
		/// Sim passed to CloseWhenAble; cleared when the close attempt finishes or the door is
		/// disposed.
		/// </summary>
		protected Sim mSimCausingAutoshut;

		private bool mIsOpen;

		/// <summary>
		/// True while AnimateDoor runs; a second animation waits on it, and OpenAndClose refuses to
		/// run.
		/// </summary>
		private bool mIsMoving;

		/// <summary>
		/// Interactions offered to every actor through GetAllInteractionsForActor and
		/// HasAnyInteraction.
		/// </summary>
		private static InteractionDefinition[] sInteractionDefinitions = new InteractionDefinition[]
		{
			NonAnimatedDoor.OpenAndClose.Singleton, 
			NonAnimatedDoor.ToggleAutoShut.Singleton
		};

		/// <summary>
		/// Routing side of the door: registers portals only while the owner is open and checks
		/// lanes before a sim commits to one.
		/// </summary>
		public class NonAnimatedDoorPortalComponent : PortalComponent
		{
			private readonly float kDogOffsetEntry = 0.066f;

			private readonly float kDogOffsetExit = 0.271f;

			public new NonAnimatedDoor Owner
			{
				get
				{
					return base.Owner as NonAnimatedDoor;
				}
			}

			/// <summary>
			/// Crossing sims join the door's use list, so InUse is true while they traverse; that
			/// blocks OpenAndClose and makes TryToClose wait.
			/// </summary>
			protected override bool AddToUseListDuringTraversal
			{
				get
				{
					return true;
				}
			}

			protected override bool RemoveFromUseListAfterTraversal
			{
				get
				{
					return true;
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
			/// Required (e.g. during load) constructor
			/// </summary>
			protected NonAnimatedDoorPortalComponent()
			{
			}

			/// <summary>
			/// Regular constructor
			/// </summary>
			public NonAnimatedDoorPortalComponent(GameObject owner)
				: base(owner)
			{
				// The base class calls this callback when it wants portals added, so a door loaded
				// or placed closed gets no portals.
				this.mAddPortalsCallback = AddPortalsComponentCallback;
			}

			private void AddPortalsComponentCallback()
			{
				if (this.Owner.IsOpen)
				{
					AddPortals();
				}
			}

			/// <summary>
			/// For each lane, adds a portal from the front slot to the rear slot with the door's
			/// PortalCost. It then adds a variation under a second availability mask, shifted along
			/// the unit front-to-rear direction. With front at x=0 and rear at x=1, the variation
			/// points are 0.066, 1.271, 0.934 and -0.271. Barn doors also get a third variation
			/// taken from four horse slots.
			/// </summary>
			public void AddPortals()
			{
				uint num = GetNumLanes();
				for (uint job = 0; job < num; job += 1)
				{
					Slot[] slotsForLaneIndex = GetSlotsForLaneIndex(job);
					Vector3 positionOfSlot = Owner.GetPositionOfSlot(slotsForLaneIndex[0]);
					Vector3 positionOfSlot2 = Owner.GetPositionOfSlot(slotsForLaneIndex[1]);
					const CASAGSAvailabilityFlags cASAGSAvailabilityFlags = unchecked((CASAGSAvailabilityFlags)(-1058566145L));
					PortalHandle portalHandle = Route.AddPortal(Owner.ObjectId, positionOfSlot, positionOfSlot2, Owner.PortalCost, (PortalType)47144, (RoutePortalFlags)0, cASAGSAvailabilityFlags);
					Vector3 vector = positionOfSlot2 - positionOfSlot;
					vector = vector.Normalize();
					CASAGSAvailabilityFlags cASAGSAvailabilityFlags2 = (CASAGSAvailabilityFlags)1574784L;
					Route.AddPortalLocationVariation(Owner.ObjectId, portalHandle, positionOfSlot + vector * kDogOffsetEntry, positionOfSlot2 + vector * kDogOffsetExit, positionOfSlot2 - vector * kDogOffsetEntry, positionOfSlot - vector * kDogOffsetExit, cASAGSAvailabilityFlags2);
					if (!(Owner is IBarnDoor))
					{
						continue;
					}
					const CASAGSAvailabilityFlags cASAGSAvailabilityFlags3 = (CASAGSAvailabilityFlags)16803712L;
					Slot[] horseSlotsForLaneIndex = GetHorseSlotsForLaneIndex(job);
					Vector3 positionOfSlot3 = Owner.GetPositionOfSlot(horseSlotsForLaneIndex[0]);
					Vector3 positionOfSlot4 = Owner.GetPositionOfSlot(horseSlotsForLaneIndex[1]);
					Vector3 positionOfSlot5 = Owner.GetPositionOfSlot(horseSlotsForLaneIndex[2]);
					Vector3 positionOfSlot6 = Owner.GetPositionOfSlot(horseSlotsForLaneIndex[3]);
					Route.AddPortalLocationVariation(Owner.ObjectId, portalHandle, positionOfSlot3, positionOfSlot4, positionOfSlot5, positionOfSlot6, cASAGSAvailabilityFlags3);
				}
			}

			public void RemovePortals()
			{
				Route.RemovePortals(Owner.ObjectId);
			}

			/// <summary>
			/// Slots come in front/rear pairs, so 4 routing slots give 2 lanes; an odd count rounds
			/// down, e.g. 5 gives 2.
			/// </summary>
			public override uint GetNumLanes()
			{
				return (uint)(Owner.GetRoutingSlots().Length / 2);
			}

			public override PortalObjectType GetPortalObjectType()
			{
				return PortalObjectType.RouteThroughPortalObject;
			}

			public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
			{
				string strValue = ("RoutingSlot_Door" + laneIndex) + "_Front";
				string strValue2 = ("RoutingSlot_Door" + laneIndex) + "_Rear";
				return new[]
				{
					Slots.Hash(strValue), 
					Slots.Hash(strValue2)
				};
			}

			/// <summary>
			/// The order is front entry, rear exit, rear entry, front exit, matching the four
			/// position arguments of AddPortalLocationVariation.
			/// </summary>
			public Slot[] GetHorseSlotsForLaneIndex(uint laneIndex)
			{
				string strValue = (("RoutingSlot_Door" + laneIndex) + "_Horse") + "_FrontEntry";
				string strValue2 = (("RoutingSlot_Door" + laneIndex) + "_Horse") + "_RearExit";
				string strValue3 = (("RoutingSlot_Door" + laneIndex) + "_Horse") + "_RearEntry";
				string strValue4 = (("RoutingSlot_Door" + laneIndex) + "_Horse") + "_FrontExit";
				return new[]
				{
					Slots.Hash(strValue), 
					Slots.Hash(strValue2), 
					Slots.Hash(strValue3), 
					Slots.Hash(strValue4)
				};
			}

			/// <summary>
			/// Only lane 0 decides the side: whichever of its slots is nearest preferredPos picks
			/// front or rear, and that side is used for every lane. With 2 lanes and the sim
			/// nearest Door0_Rear, the result is Door0_Rear, Door1_Rear. preferredLaneSelected is
			/// left untouched.
			/// </summary>
			public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
			{
				Slot[] slotsForLaneIndex = GetSlotsForLaneIndex(0u);
				Slot nearestSlot = Owner.GetNearestSlot(preferredPos, slotsForLaneIndex);
				bool flag = nearestSlot == slotsForLaneIndex[0];
				uint numLanes = GetNumLanes();
				var result = new List<Slot>((int)numLanes);
				for (uint laneIndex = 0; laneIndex < numLanes; laneIndex += 1)
				{
					Slot[] slotsForLaneIndex2 = GetSlotsForLaneIndex(laneIndex);
					if (flag)
					{
						result.Add(slotsForLaneIndex2[0]);
					}
					else
					{
						result.Add(slotsForLaneIndex2[1]);
					}
				}
				return result;
			}

			/// <summary>
			/// A closed door drops the sim from its use list, so a stale entry does not keep InUse
			/// true and block closing or toggling.
			/// </summary>
			public override bool IsLaneUnobstructed(Slot[] laneSlots, Sim s, bool checkForSims, Route.RouteOption routeOptions)
			{
				if (!Owner.IsOpen && Owner.IsActorUsingMe(s))
				{
					Owner.RemoveFromUseList(s);
				}
				return Owner.IsOpen;
			}

			public override bool LockRoutingLane(Sim s, Vector3 preferredPos, bool checkForSims, Route.RouteOption routeOptions, out bool preferredLaneSelected)
			{
				// A fully blocked door fails right away and reports that no preferred lane was
				// chosen.
				if (IsFullyBlocked(s))
				{
					preferredLaneSelected = false;
					return false;
				}
				return base.LockRoutingLane(s, preferredPos, checkForSims, routeOptions, out preferredLaneSelected);
			}

			public override bool OnPortalStart(Sim s)
			{
				return true;
			}

			/// <summary>
			/// Auto-shut is scheduled before OnWalkedThrough, and only when the subclass allows
			/// closing. The close itself waits in TryToClose until InUse clears.
			/// </summary>
			protected override bool OnPortalStop(Sim s)
			{
				if (Owner.IsAutoshut && Owner.CanClose)
				{
					Owner.CloseWhenAble(s);
				}
				Owner.OnWalkedThrough(s);
				return true;
			}

			/// <summary>
			/// Humans count as soft-blocked if either lane slot is obstructed. Other species check
			/// slot 0 by age, gender and species first. Only when that status is 1 or less is slot
			/// 1 checked, and its status is merged with Math.Max when the call reports an
			/// obstruction. A status of 1 means push sims away and accept the lane; above 1 means
			/// reject the lane.
			/// </summary>
			protected override bool DoAdditionalLaneChecks(bool bPreferedLane, Sim s, LaneInfo laneInfo)
			{
				bool flag = false;
				bool flag2 = false;
				if (s.IsHuman)
				{
					flag = (Owner.IsRoutingSlotObstructed(s, laneInfo.mLaneSlots[0], s, true, default(Route.RouteOption)) || Owner.IsRoutingSlotObstructed(s, laneInfo.mLaneSlots[1], s, true, default(Route.RouteOption)));
					flag2 = false;
				}
				else
				{
					BlockedStatus bs;
					Owner.IsRoutingSlotObstructed(s, laneInfo.mLaneSlots[0], s, true, default(Route.RouteOption), s.SimDescription.AgeGenderSpecies, false, out bs);
					if ((int)bs <= 1)
					{
						BlockedStatus bs2 = default(BlockedStatus);
						if (Owner.IsRoutingSlotObstructed(s, laneInfo.mLaneSlots[1], s, true, default(Route.RouteOption), s.SimDescription.AgeGenderSpecies, true, out bs2))
						{
							bs = (BlockedStatus)Math.Max((int)bs, (int)bs2);
						}
					}
					flag = ((int)bs == 1);
					flag2 = ((int)bs > 1);
				}
				if (flag)
				{
					// Gathers sims within 0.5 of both lane slots and drops nulls and sims already
					// routing, so only standing sims get pushed.
					var list = new List<Sim>(Queries.GetObjects<Sim>(Owner.GetPositionOfSlot(laneInfo.mLaneSlots[0]), 0.5f));
					list.AddRange(Queries.GetObjects<Sim>(Owner.GetPositionOfSlot(laneInfo.mLaneSlots[1]), 0.5f));
					for (int i = 0; i < list.Count; )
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
					RoutingComponent.PushSimsStatic(s, list, SimRoutingComponent.PushSimsAwayDistanceMin, SimRoutingComponent.PushSimsAwayDistanceMax, true, true);
				}
				else if (flag2)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Toggles the door with no animation of the actor: closes it if open, otherwise opens it.
		/// </summary>
		private sealed class OpenAndClose : ImmediateInteraction<IActor, NonAnimatedDoor>
		{
			protected override bool Run()
			{
				if (Target.IsOpen)
				{
					Target.Close();
				}
				else
				{
					Target.Open();
				}
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<IActor, NonAnimatedDoor, NonAnimatedDoor.OpenAndClose>
			{
				protected override string GetInteractionName(IActor a, NonAnimatedDoor target, InteractionObjectPair interaction)
				{
					if (target.IsOpen)
					{
						return Localization.LocalizeString("Gameplay/Abstracts/Doors:Close", new object[0]);
					}
					return Localization.LocalizeString("Gameplay/Abstracts/Doors:Open", new object[0]);
				}

				/// <summary>
				/// Refused when the subclass forbids the change, while an animation runs, or while
				/// anyone is crossing. Only the in-use case supplies a greyed-out tooltip, which
				/// may be null.
				/// </summary>
				protected override bool Test(IActor a, NonAnimatedDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.IsOpen && !target.CanClose)
					{
						return false;
					}
					if (!target.IsOpen && !target.CanOpen)
					{
						return false;
					}
					if (target.IsMoving)
					{
						return false;
					}
					if (target.InUse)
					{
						greyedOutTooltipCallback = target.InUseGreyedOutTooltip;
						return false;
					}
					return true;
				}
			}
		}

		private sealed class ToggleAutoShut : ImmediateInteraction<IActor, NonAnimatedDoor>
		{
			protected override bool Run()
			{
				Target.IsAutoshut = !Target.IsAutoshut;
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Offered without conditions through the build/buy and debug interaction lists.
			/// </summary>
			public static readonly InteractionDefinition DebugSingleton = new DebugDefinition();

			[DoesntRequireTuning]
			private class DebugDefinition : ActorlessInteractionDefinition<IActor, NonAnimatedDoor, NonAnimatedDoor.ToggleAutoShut>
			{
				protected override string GetInteractionName(IActor a, NonAnimatedDoor target, InteractionObjectPair interaction)
				{
					if (target.IsAutoshut)
					{
						return Door.LocalizeString("AutoshutOff", new object[0]);
					}
					return Door.LocalizeString("AutoshutOn", new object[0]);
				}

				protected override bool Test(IActor a, NonAnimatedDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			[DoesntRequireTuning]
			private class Definition : ImmediateInteractionDefinition<IActor, NonAnimatedDoor, NonAnimatedDoor.ToggleAutoShut>
			{
				protected override string GetInteractionName(IActor a, NonAnimatedDoor target, InteractionObjectPair interaction)
				{
					if (target.IsAutoshut)
					{
						return Door.LocalizeString("AutoshutOff", new object[0]);
					}
					return Door.LocalizeString("AutoshutOn", new object[0]);
				}

				/// <summary>
				/// Offered only on the actor's home lot, and only when the subclass overrides
				/// CanAutoshut to return true.
				/// </summary>
				protected override bool Test(IActor a, NonAnimatedDoor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.LotCurrent != a.LotHome)
					{
						return false;
					}
					return target.CanAutoshut;
				}
			}
		}

		protected NonAnimatedDoor()
		{
		}

		public bool IsAutoshut
		{
			get
			{
				return mIsAutoshut;
			}
			set
			{
				mIsAutoshut = value;
			}
		}

		protected virtual bool CanAutoshut
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Locking is allowed only while the door is shut.
		/// </summary>
		protected override bool CanBeLocked
		{
			get
			{
				return !mIsOpen;
			}
		}

		protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
		{
			buildBuyInteractions.Add(NonAnimatedDoor.ToggleAutoShut.DebugSingleton);
			base.AddBuildBuyInteractions(buildBuyInteractions);
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(NonAnimatedDoor.ToggleAutoShut.DebugSingleton);
			base.AddDebugInteractions(debugInteractions);
		}

		/// <summary>
		/// A new door starts with closed geometry; mIsOpen keeps its default of false.
		/// </summary>
		public override void OnCreation()
		{
			OnClose();
		}

		/// <summary>
		/// Removes all portals first, then re-adds them only if the saved state is open, so the
		/// portals match mIsOpen after loading.
		/// </summary>
		public override void OnLoad()
		{
			if (PortalComponent != null)
			{
				PortalComponent.RemovePortals();
				if (mIsOpen)
				{
					PortalComponent.AddPortals();
				}
			}
			base.OnLoad();
		}

		/// <summary>
		/// The component is added before OnOpen or OnClose runs. OnOpen's geometry update comes
		/// first, and the portals are then handled by the component's add callback.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();
			this.AddComponent<NonAnimatedDoor.NonAnimatedDoorPortalComponent>(new object[0]);
			if (mIsOpen)
			{
				OnOpen();
				return;
			}
			OnClose();
		}

		public override void LoadWorldBuilderData()
		{
			base.LoadWorldBuilderData();
			WorldBuilderData.Get<bool>(kSystemName, ObjectId, "mIsAutoshut", ref mIsAutoshut);
		}

		public override void SaveWorldBuilderData()
		{
			base.SaveWorldBuilderData();
			WorldBuilderData.Set<bool>(kSystemName, ObjectId, "mIsAutoshut", mIsAutoshut, false);
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			// Reads the auto-shut flag with a default of false and resets the geometry to closed.
			// mIsOpen is not changed here.
			reader.ReadBool(kNonAnimatedDoorIsAutoShut, out mIsAutoshut, false);
			OnClose();
			return result;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			writer.WriteBool(kNonAnimatedDoorIsAutoShut, mIsAutoshut);
			return result;
		}

		/// <summary>
		/// Destroys any pending close attempt so TryToClose no longer acts on a disposed door.
		/// </summary>
		public override void Dispose()
		{
			if (mTryToCloseOneShot != null)
			{
				mTryToCloseOneShot.Destroy();
				mTryToCloseOneShot = null;
			}
			mSimCausingAutoshut = null;
			base.Dispose();
		}

		/// <summary>
		/// Room-to-room pathing is refused while closed, whatever the rooms or sim.
		/// </summary>
		public override PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
		{
			if (!mIsOpen)
			{
				return PortalRestriction.DoorRestriction;
			}
			return PortalRestriction.None;
		}

		public override List<Slot> GetRoutingSlotsOnSide(CommonDoor.tSide side)
		{
			var result = new List<Slot>();
			uint numLanes = PortalComponent.GetNumLanes();
			for (uint laneIndex = 0; laneIndex < numLanes; laneIndex += 1)
			{
				if (side == CommonDoor.tSide.Front)
				{
					result.Add(Slots.Hash(("RoutingSlot_Door" + laneIndex) + "_Front"));
				}
				else
				{
					result.Add(Slots.Hash(("RoutingSlot_Door" + laneIndex) + "_Rear"));
				}
			}
			return result;
		}

		/// <summary>
		/// Side defaults to Front. It returns false when there are no lanes or when neither lane 0
		/// slot lies in roomId.
		/// </summary>
		public override bool GetSideOfDoorInRoom(int roomId, out CommonDoor.tSide side)
		{
			side = CommonDoor.tSide.Front;
			if (PortalComponent.GetNumLanes() == 0u)
			{
				return false;
			}
			LotLocation location = default(LotLocation);
			World.GetLotLocation(GetSlotPosition(kSlotOnFront), ref location);
			if (location.mRoom == roomId)
			{
				side = CommonDoor.tSide.Front;
				return true;
			}
			World.GetLotLocation(GetSlotPosition(kSlotOnRear), ref location);
			if (location.mRoom == roomId)
			{
				side = CommonDoor.tSide.Back;
				return true;
			}
			return false;
		}

		public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
		{
			return BuildInteractions(s, base.GetAllInteractionsForActor(s), sInteractionDefinitions);
		}

		public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
		{
			if (TestInteractions(actor, ref parameters, sInteractionDefinitions))
			{
				return true;
			}
			return base.HasAnyInteraction(actor, ref parameters);
		}

		/// <summary>
		/// Two entries per lane, front at the even index and rear at the odd one: 2 lanes give F0,
		/// R0, F1, R1.
		/// </summary>
		public override Vector3[] GetPortalOpenings()
		{
			uint numLanes = PortalComponent.GetNumLanes();
			var openings = new Vector3[2u * numLanes];
			for (uint laneIndex = 0; laneIndex < numLanes; laneIndex += 1)
			{
				openings[2u * laneIndex] = GetSlotPosition(Slots.Hash(("RoutingSlot_Door" + laneIndex) + "_Front"));
				openings[2u * laneIndex + 1u] = GetSlotPosition(Slots.Hash(("RoutingSlot_Door" + laneIndex) + "_Rear"));
			}
			return openings;
		}

		protected override bool CanGoThrough
		{
			get
			{
				return IsOpen;
			}
		}

		public bool IsOpen
		{
			get
			{
				return mIsOpen;
			}
		}

		public bool IsMoving
		{
			get
			{
				return mIsMoving;
			}
		}

		public new NonAnimatedDoorPortalComponent PortalComponent
		{
			get
			{
				return base.PortalComponent as NonAnimatedDoorPortalComponent;
			}
		}

		public virtual GreyedOutTooltipCallback InUseGreyedOutTooltip
		{
			get
			{
				return null;
			}
		}

		protected abstract bool CanClose { get; }

		protected abstract bool CanOpen { get; }

		public abstract string StateMachineName { get; }

		public abstract string StateMachineActorName { get; }

		public abstract string OpenGeoState { get; }

		public abstract string ClosedGeoState { get; }

		public abstract float PortalCost { get; }

		/// <summary>
		/// Animates against a non animating door.
		/// </summary>
		/// <param name="open">True if the door is supposed to open, false for close.</param>
		private void AnimateDoor(bool open)
		{
			// Polls every 10 ticks until any running animation ends, so opens and closes never
			// overlap.
			while (mIsMoving)
			{
				Simulator.Sleep(10u);
			}
			mIsMoving = true;
			OnStartMoving();
			try
			{
				try
				{
					StateMachineClient stateMachineClient = StateMachineClient.Acquire(this, StateMachineName);
					try
					{
						AddEventHandlers(open, stateMachineClient);
						stateMachineClient.SetActor(StateMachineActorName, this);
						// Starts in the opposite state and requests the target one. The event
						// handlers added above flip mIsOpen when the state machine fires them.
						stateMachineClient.EnterState(StateMachineActorName, open ? "Closed" : "Open");
						stateMachineClient.RequestState(true, StateMachineActorName, open ? "Open" : "Closed");
					}
					finally
					{
						stateMachineClient.Dispose();
					}
				}
				catch (ResetException)
				{
					throw;
				}
				catch
				{
					if (open)
					{
						OnOpen(null, null);
					}
					else
					{
						OnClose(null, null);
					}
				}
			}
			finally
			{
				// Cleared in every case, including a reset, so later animations do not wait
				// forever.
				mIsMoving = false;
			}
		}

		/// <summary>
		/// Method to add needed event handlers before executing a given statemachine
		/// </summary>
		/// <param name="isOpening">Indicating visual movement of door, true if door is </param>
		/// <param name="smc">The statemachine we attach to</param>
		protected virtual void AddEventHandlers(bool isOpening, StateMachineClient smc)
		{
			// Event 100 applies the new state in both directions. Only closing also gets event
			// 226, which calls OnDoneMoving.
			if (isOpening)
			{
				smc.AddOneShotScriptEventHandler(100u, OnOpen);
				return;
			}
			smc.AddOneShotScriptEventHandler(100u, OnClose);
			smc.AddOneShotScriptEventHandler(226u, OnDoneMoving);
		}

		/// <summary>
		/// Called before anything happens, to see if we'll allow an incomplete interaction with the door.
		/// </summary>
		/// <returns>True to continue opening, false to stop (and leave the door shut).</returns>
		protected virtual bool ShouldOpen()
		{
			return true;
		}

		/// <summary>
		/// Called before anything happens, to see if we'll allow an incomplete attempt to close the door.
		/// </summary>
		/// <returns>True to continue closing, false to stop (and leave the door content within its frame).</returns>
		protected virtual bool ShouldClose()
		{
			return true;
		}

		/// <summary>
		/// Called to close the door.
		/// </summary>
		public void Close()
		{
			// Returns at once if already closed; mIsOpen changes only when the close event or the
			// fallback fires.
			if (mIsOpen && ShouldClose())
			{
				AnimateDoor(false);
			}
		}

		/// <summary>
		/// Keeps trying to close the door each second until the door isn't in use anymore
		/// </summary>
		public void CloseWhenAble()
		{
			CloseWhenAble(null);
		}

		/// <summary>
		/// Keeps trying to close the door each second until the door isn't in use anymore
		/// </summary>
		public void CloseWhenAble(Sim simCausingAutoshut)
		{
			// Only the first call while a close attempt is pending records its sim; later calls do
			// nothing.
			if (mTryToCloseOneShot == null)
			{
				mSimCausingAutoshut = simCausingAutoshut;
				mTryToCloseOneShot = new OneShotFunction(TryToClose);
				Simulator.AddObject(mTryToCloseOneShot);
			}
		}

		/// <summary>
		/// Helper function for oneshot so that we repeat for a few seconds
		/// </summary>
		protected void TryToClose()
		{
			// The attempt ends as soon as the door is closed, or after 3 failed closes made while
			// the door was free. Time spent in use does not count toward the 3, so the loop keeps
			// sleeping 10 ticks while sims cross.
			int num = 0;
			while (num < 3)
			{
				if (!InUse)
				{
					Close();
					if (!IsOpen)
					{
						break;
					}
					num++;
				}
				Simulator.Sleep(10u);
			}
			// Clearing the reference lets the next CloseWhenAble schedule a new attempt.
			mTryToCloseOneShot = null;
			mSimCausingAutoshut = null;
		}

		/// <summary>
		/// Opens the door.
		/// </summary>
		/// <returns>True if the door will be able to open, false otherwise.</returns>
		public bool Open()
		{
			// Returns true whenever an open was attempted, even if the animation fell back to its
			// catch path.
			if (!mIsOpen && ShouldOpen())
			{
				AnimateDoor(true);
				return true;
			}
			return false;
		}

		protected virtual void OnClose()
		{
			SetGeometryState(ClosedGeoState);
		}

		/// <summary>
		/// State, portals, restriction notice, then geometry. mIsOpen is set first so
		/// IsAllowedThrough already reports the new state when OnPortalRestrictionChanged runs.
		/// </summary>
		private void OnClose(StateMachineClient sender, IEvent evt)
		{
			mIsOpen = false;
			PortalComponent.RemovePortals();
			OnPortalRestrictionChanged();
			OnClose();
		}

		protected virtual void OnOpen()
		{
			SetGeometryState(OpenGeoState);
			// Tomb rooms are told about every opening; closing sends no such notice.
			if (LotCurrent.TombRoomManager != null)
			{
				LotCurrent.TombRoomManager.NotifyDoorChanged(this);
			}
		}

		/// <summary>
		/// Same order as the closing handler, but portals are added. AddPortals does not check
		/// mIsOpen itself.
		/// </summary>
		private void OnOpen(StateMachineClient sender, IEvent evt)
		{
			mIsOpen = true;
			PortalComponent.AddPortals();
			OnPortalRestrictionChanged();
			OnOpen();
		}

		protected virtual void OnStartMoving()
		{
		}

		private void OnDoneMoving(StateMachineClient sender, IEvent evt)
		{
			OnDoneMoving();
		}

		protected virtual void OnDoneMoving()
		{
		}

		/// <summary>
		/// Applies the open state at once, with no state machine and no wait on mIsMoving.
		/// </summary>
		public void SetOpen()
		{
			OnOpen(null, null);
		}

		/// <summary>
		/// Function to skip animating the door closed without breaking the call chain 
		/// that holds animation calls for a CommonDoor.
		/// </summary>
		public void SetClose()
		{
			OnClose(null, null);
		}
	}
}
