/*
 * Models an elevator cabin as a routing portal. Each interior in a column is linked to the others
 * by portals. A nested portal component queues sims inside the car, holds them until a departure
 * alarm fires and every rider is waiting, then moves them to the matching slot on the interior
 * above or below. RegisterSim hands out slots and starts that alarm, OnPortalStart parks each
 * rider's task in a sleep loop until launch, and OnPortalStop re-registers the rider on the
 * destination car. Column membership is decided by VerifyElevatorConnection, which portal building
 * and use-list bookkeeping both rely on.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects.Elevator
{
	public class ElevatorInterior : GameObject, IElevatorObject, IPortalConnectionObject, IDoNotGetFogged, ILight
	{
		/// <summary>
		/// Tracks the riders of one car and runs the departure cycle. mAssignedSims and
		/// mAvailableSlots must stay in step: a slot held by a registered sim is absent from the
		/// free list, and UnregisterSim puts it back.
		/// </summary>
		public class ElevatorPortalComponent : PortalComponent
		{
			/// <summary>
			/// Persisted per-rider state, keyed by SimDescription. mTask lets OnLoad wake a rider
			/// whose task was asleep in OnPortalStart.
			/// </summary>
			[PersistableAttribute]
			protected class ActiveUserEntry
			{
				public bool mbSleeping;

				public Slot mSlotAssignment;

				public bool mbGoingUp;

				public ObjectGuid mTask;

				public bool mbResult;

				public ActiveUserEntry()
				{
					mTask = ObjectGuid.InvalidObjectGuid;
					mbResult = true;
				}
			}

			/// <summary>
			/// Set by the first rider to see the launch condition and held for one tick so every
			/// other sleeping rider leaves its wait loop on that same tick.
			/// </summary>
			private bool mbElevatorReadyForLaunch;

			/// <summary>
			/// Set when the departure alarm fires. Launch needs this flag and all riders asleep.
			/// </summary>
			private bool mbRequiredTimeElapsedBeforeLaunch;

			/// <summary>
			/// Shared by all riders of a launch. It is cleared by each OnPortalStart entry and set
			/// by the launching rider when the doors were open, so each rider then waits out the
			/// door effects.
			/// </summary>
			private bool mbDoorWasOpenWhenLaunched;

			protected Dictionary<SimDescription, ActiveUserEntry> mAssignedSims = new Dictionary<SimDescription, ActiveUserEntry>();

			protected List<Slot> mAvailableSlots = new List<Slot>();

			/// <summary>
			/// Departure alarm that runs OnSimApproachTimeout.
			/// </summary>
			private AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;

			private DateAndTime mFailsafeTime = default(DateAndTime);

			/// <summary>
			/// Give-up alarm started by RequestElevator. Registering any sim cancels it.
			/// </summary>
			private AlarmHandle mRequestAlarmHandle = AlarmHandle.kInvalidHandle;

			private bool mbElevatorRequested;

			/// <summary>
			/// Priority order of the six real slots: both routing slots first, then the four
			/// containment slots. The free list is kept sorted in this order, so automatic
			/// assignment fills routing slots first.
			/// </summary>
			private static readonly List<Slot> kSortSlots = new List<Slot>(new Slot[6]
			{
				ElevatorInterior.kSimRoutingSlots[0],
				ElevatorInterior.kSimRoutingSlots[1],
				ElevatorInterior.kSimContainmentSlots[0],
				ElevatorInterior.kSimContainmentSlots[1],
				ElevatorInterior.kSimContainmentSlots[2],
				ElevatorInterior.kSimContainmentSlots[3]
			});

			/// <summary>
			/// Orders slots by their position in kSortSlots. A slot not in that list has index -1
			/// and sorts ahead of all others.
			/// </summary>
			private static System.Comparison<Slot> SortSlots = delegate(Slot slot1, Slot slot2)
			{
				int index1 = kSortSlots.IndexOf(slot1);
				int index2 = kSortSlots.IndexOf(slot2);
				return index1.CompareTo(index2);
			};

			public ElevatorPortalComponent()
			{
			}

			public ElevatorPortalComponent(GameObject o)
				: base(o)
			{
			}

			public override PortalObjectType GetPortalObjectType()
			{
				return PortalObjectType.AnimateThroughPortalObject;
			}

			protected override PortalAddInitTime ShouldAddPortalAtInit => PortalAddInitTime.OnStartup;

			private ElevatorInterior PortalOwner => Owner as ElevatorInterior;

			/// <summary>
			/// Both use-list flags are off because OnPortalStart adds the rider to the interior's
			/// use list itself, at launch time.
			/// </summary>
			protected override bool AddToUseListDuringTraversal => false;

			protected override bool RemoveFromUseListAfterTraversal => false;

			public override bool CanUseUmbrella => false;

			/// <summary>
			/// Lanes 0 and 1 are the two routing-slot lanes and are marked irregular. Every lane
			/// ignores the portal object in planning.
			/// </summary>
			protected override LaneInfoFlags GetLaneFlagsForLaneIndex(uint laneIndex)
			{
				LaneInfoFlags laneInfoFlags = LaneInfoFlags.PortalPlanIgnoresPortalObject;
				switch (laneIndex)
				{
				case 0u:
				case 1u:
					laneInfoFlags |= LaneInfoFlags.IrregularLane;
					break;
				}
				return laneInfoFlags;
			}

			/// <summary>
			/// Runs WakeAll as a separate one-shot task after load, so riders saved mid-wait resume
			/// their OnPortalStart loop.
			/// </summary>
			public override void OnLoad()
			{
				Simulator.AddObject(new OneShotFunctionTask(WakeAll));
			}

			private void WakeAll()
			{
				foreach (ActiveUserEntry value in mAssignedSims.Values)
				{
					if (value.mbSleeping)
					{
						Simulator.Wake(value.mTask, false);
					}
				}
			}

			/// <summary>
			/// One lane per slot: two routing slots and four containment slots.
			/// </summary>
			public override uint GetNumLanes()
			{
				return 6u;
			}

			/// <summary>
			/// Each lane starts and ends at the same slot. An unknown index falls back to the
			/// routing slot 0 lane.
			/// </summary>
			public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
			{
				switch (laneIndex)
				{
				case 0u:
					return new Slot[2]
					{
						ElevatorInterior.kSimRoutingSlots[0],
						ElevatorInterior.kSimRoutingSlots[0]
					};
				case 1u:
					return new Slot[2]
					{
						ElevatorInterior.kSimRoutingSlots[1],
						ElevatorInterior.kSimRoutingSlots[1]
					};
				case 2u:
					return new Slot[2]
					{
						ElevatorInterior.kSimContainmentSlots[0],
						ElevatorInterior.kSimContainmentSlots[0]
					};
				case 3u:
					return new Slot[2]
					{
						ElevatorInterior.kSimContainmentSlots[1],
						ElevatorInterior.kSimContainmentSlots[1]
					};
				case 4u:
					return new Slot[2]
					{
						ElevatorInterior.kSimContainmentSlots[2],
						ElevatorInterior.kSimContainmentSlots[2]
					};
				case 5u:
					return new Slot[2]
					{
						ElevatorInterior.kSimContainmentSlots[3],
						ElevatorInterior.kSimContainmentSlots[3]
					};
				default:
					return new Slot[2]
					{
						ElevatorInterior.kSimRoutingSlots[0],
						ElevatorInterior.kSimRoutingSlots[0]
					};
				}
			}

			/// <summary>
			/// An approaching sim may only start at the slot it was assigned in RegisterSim. An
			/// unregistered sim, or one with slot 0, gets an empty list. The magic slot maps to
			/// containment slot 0. For a routing-slot assignment the caller's preferred-lane choice
			/// is cleared.
			/// </summary>
			public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
			{
				List<Slot> list = new List<Slot>();
				if (mAssignedSims.TryGetValue(s.SimDescription, out var value) && value.mSlotAssignment != 0)
				{
					if (value.mSlotAssignment == ElevatorInterior.kSimMagicSlot)
					{
						list.Add(ElevatorInterior.kSimContainmentSlots[0]);
					}
					else
					{
						list.Add(value.mSlotAssignment);
					}
					if (value.mSlotAssignment == ElevatorInterior.kSimRoutingSlots[0] || value.mSlotAssignment == ElevatorInterior.kSimRoutingSlots[1])
					{
						preferredLaneSelected = false;
					}
				}
				return list;
			}

			/// <summary>
			/// Lanes are never reported blocked. Riders are set to ignore one another in
			/// RegisterSim instead.
			/// </summary>
			public override bool IsLaneUnobstructed(Slot[] laneSlots, Sim sim, bool checkForSims, Route.RouteOption routeOptions)
			{
				return true;
			}

			public override void OnLaneLocked(Sim s, LaneInfo lane)
			{
			}

			/// <summary>
			/// When a sim object has gone away while holding a lane, its registration, column
			/// use-list entries and the doors' exit bookkeeping are cleared here, since it will
			/// never reach OnPortalStop.
			/// </summary>
			public override void OnLaneUnlocked(Sim s, LaneInfo lane)
			{
				if (!Sims3.SimIFace.Objects.IsValid(s.ObjectId))
				{
					UnregisterSim(s);
					PortalOwner.RemoveElevatorColumnFromUseList(s, exclude: false);
					PortalOwner.DoorsObj.OnExitElevator(s);
				}
			}

			/// <summary>
			/// The slot pool is refilled only when it is empty and no sims are registered. A pool
			/// restored with riders still assigned is kept as is.
			/// </summary>
			public override void OnStartup()
			{
				mAddPortalsCallback = AddPortals;
				if (mAvailableSlots.Count == 0 && IsElevatorEmpty())
				{
					ResetAvailableSlots();
				}
				base.OnStartup();
			}

			/// <summary>
			/// Clears all riders and launch flags and refills the full slot pool.
			/// </summary>
			public override void OnReset()
			{
				ResetAvailableSlots();
				mbElevatorReadyForLaunch = false;
				mbRequiredTimeElapsedBeforeLaunch = false;
				mAssignedSims.Clear();
				base.OnReset();
			}

			private void ResetAvailableSlots()
			{
				mAvailableSlots.Clear();
				mAvailableSlots.AddRange(kSortSlots);
			}

			public void AddPortals()
			{
				UpdateAllElevatorPortalsOnLot(PortalOwner.LotCurrent);
			}

			/// <summary>
			/// Rebuilds every portal among the interiors on a lot. It first drops all portals and
			/// above/below links, then adds portals for each ordered pair that
			/// VerifyElevatorConnection accepts, so both directions are covered. The column check
			/// is given only ElevatorShaft objects, so intermediate levels must be filled by
			/// shafts.
			/// </summary>
			public static void UpdateAllElevatorPortalsOnLot(Lot lot)
			{
				// One of two fixed availability masks is picked depending on
				// GameUtils.IsInstalled.
				CASAGSAvailabilityFlags casagsAvailabilityFlags = (CASAGSAvailabilityFlags)(GameUtils.IsInstalled((ProductVersion)512u) ? 14354431L : 2047L);
				ElevatorInterior[] objects = lot.GetObjects<ElevatorInterior>();
				List<IElevatorObject> list = new List<IElevatorObject>();
				list.AddRange(lot.GetObjects<ElevatorShaft>());
				ElevatorInterior[] array = objects;
				foreach (ElevatorInterior elevatorInterior in array)
				{
					Route.RemovePortals(elevatorInterior.ObjectId);
					elevatorInterior.ElevatorInteriorBelow = null;
					elevatorInterior.ElevatorInteriorAbove = null;
				}
				ElevatorInterior[] array2 = objects;
				for (int i = 0; i < array2.Length; i++)
				{
					ElevatorInterior elevatorInterior2 = array2[i];
					ElevatorInterior[] array3 = objects;
					foreach (ElevatorInterior elevatorInterior3 in array3)
					{
						if (elevatorInterior3 == elevatorInterior2 || !ElevatorInterior.VerifyElevatorConnection(elevatorInterior2, elevatorInterior3, list))
						{
							continue;
						}
						// Six portals per pair, each joining one slot on this car to the same slot
						// on the other car, so a rider keeps its slot across floors.
						Route.AddPortal(elevatorInterior2.ObjectId, elevatorInterior2.GetPositionOfSlot(ElevatorInterior.kSimRoutingSlots[0]), elevatorInterior3.GetPositionOfSlot(ElevatorInterior.kSimRoutingSlots[0]), ElevatorInterior.kElevatorToElevatorPortalCost, (PortalType)45250, (RoutePortalFlags)1, casagsAvailabilityFlags);
						Route.AddPortal(elevatorInterior2.ObjectId, elevatorInterior2.GetPositionOfSlot(ElevatorInterior.kSimRoutingSlots[1]), elevatorInterior3.GetPositionOfSlot(ElevatorInterior.kSimRoutingSlots[1]), ElevatorInterior.kElevatorToElevatorPortalCost, (PortalType)45250, (RoutePortalFlags)1, casagsAvailabilityFlags);
						Route.AddPortal(elevatorInterior2.ObjectId, elevatorInterior2.GetPositionOfSlot(ElevatorInterior.kSimContainmentSlots[0]), elevatorInterior3.GetPositionOfSlot(ElevatorInterior.kSimContainmentSlots[0]), ElevatorInterior.kElevatorToElevatorPortalCost, (PortalType)45250, (RoutePortalFlags)1, casagsAvailabilityFlags);
						Route.AddPortal(elevatorInterior2.ObjectId, elevatorInterior2.GetPositionOfSlot(ElevatorInterior.kSimContainmentSlots[1]), elevatorInterior3.GetPositionOfSlot(ElevatorInterior.kSimContainmentSlots[1]), ElevatorInterior.kElevatorToElevatorPortalCost, (PortalType)45250, (RoutePortalFlags)1, casagsAvailabilityFlags);
						Route.AddPortal(elevatorInterior2.ObjectId, elevatorInterior2.GetPositionOfSlot(ElevatorInterior.kSimContainmentSlots[2]), elevatorInterior3.GetPositionOfSlot(ElevatorInterior.kSimContainmentSlots[2]), ElevatorInterior.kElevatorToElevatorPortalCost, (PortalType)45250, (RoutePortalFlags)1, casagsAvailabilityFlags);
						Route.AddPortal(elevatorInterior2.ObjectId, elevatorInterior2.GetPositionOfSlot(ElevatorInterior.kSimContainmentSlots[3]), elevatorInterior3.GetPositionOfSlot(ElevatorInterior.kSimContainmentSlots[3]), ElevatorInterior.kElevatorToElevatorPortalCost, (PortalType)45250, (RoutePortalFlags)1, casagsAvailabilityFlags);
						// When several interiors connect, the last one in array order on each side
						// wins the above or below link.
						if (elevatorInterior3.Level > elevatorInterior2.Level)
						{
							elevatorInterior2.ElevatorInteriorAbove = elevatorInterior3;
						}
						else
						{
							elevatorInterior2.ElevatorInteriorBelow = elevatorInterior3;
						}
					}
				}
			}

			public void RemovePortals()
			{
				Route.RemovePortals(Owner.ObjectId);
			}

			/// <summary>
			/// Extends the hold of an occupied car. An existing alarm is reset to the extra time
			/// plus kMinutesToHoldElevator, so with a hold of 5, passing 10 gives 15 minutes.
			/// Otherwise a new alarm is started and the elapsed flag cleared. An empty car is left
			/// untouched.
			/// </summary>
			public void DelayElevatorFromLeaving(float additionalTimeInMinutes)
			{
				if (IsElevatorEmpty())
				{
					return;
				}
				if (mAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					PortalOwner.SetNewAlarmTime(mAlarmHandle, additionalTimeInMinutes + ElevatorInterior.kMinutesToHoldElevator, TimeUnit.Minutes);
					return;
				}
				mbRequiredTimeElapsedBeforeLaunch = false;
				mAlarmHandle = PortalOwner.AddAlarm(additionalTimeInMinutes + ElevatorInterior.kMinutesToHoldElevator, TimeUnit.Minutes, OnSimApproachTimeout, "ElevatorInterior: OnSimApproachTimeout", AlarmType.AlwaysPersisted);
			}

			/// <summary>
			/// Runs on the rider's own task. It records the task, optionally plays the button
			/// press, then sleeps one tick at a time until launch or the 30-minute failsafe. It
			/// finally teleports the sim to its slot on the next car, and OnPortalStop completes
			/// the hand-off. It returns false for unregistered sims or when the failsafe resets the
			/// sim.
			/// </summary>
			public override bool OnPortalStart(Sim s)
			{
				if (mAssignedSims.TryGetValue(s.SimDescription, out var value))
				{
					mbDoorWasOpenWhenLaunched = false;
					value.mTask = Simulator.CurrentTask;
					// Only a rider at routing slot 0 with the doors open faces the panel and, if
					// human, plays the push-button animation and starts the button effect for its
					// direction.
					if (PortalOwner.DoorsObj.mIsOpen && value.mSlotAssignment == ElevatorInterior.kSimRoutingSlots[0])
					{
						s.SetForward(PortalOwner.GetForwardOfSlot(value.mSlotAssignment));
						if (s.IsHuman)
						{
							StateMachineClient stateMachineClient = StateMachineClient.Acquire(s.ObjectId, "elevator", unchecked((AnimationPriority)(-2)), false);
							stateMachineClient.SetActor("x", s);
							stateMachineClient.SetActor("elevatorInterior", PortalOwner);
							stateMachineClient.EnterState("x", "Enter");
							stateMachineClient.RequestState("x", "PushButton");
							PortalOwner.DoorsObj.StartButtonEffect(IsSimGoingUp(s));
							stateMachineClient.RequestState("x", "Exit");
						}
					}
					else if (value.mSlotAssignment == ElevatorInterior.kSimRoutingSlots[1])
					{
						s.SetForward(PortalOwner.GetForwardOfSlot(value.mSlotAssignment));
					}
					s.LoopIdle();
					// IsElevatorFull returns false, so this early timeout is not taken here.
					if (IsElevatorFull())
					{
						OnSimApproachTimeout();
					}
					mFailsafeTime = SimClock.CurrentTime();
					bool flag = false;
					value.mbSleeping = true;
					// Each rider loops here. The one that first finds the alarm elapsed and all
					// riders asleep claims the launch. The others see mbElevatorReadyForLaunch
					// during the single tick before it is cleared, break out, and add themselves
					// to the use list below.
					while (!mbElevatorReadyForLaunch)
					{
						if (mbRequiredTimeElapsedBeforeLaunch && IsElevatorReadyForLaunch())
						{
							mbElevatorReadyForLaunch = true;
							mbRequiredTimeElapsedBeforeLaunch = false;
							PortalOwner.AddToUseList(s);
							flag = true;
							if (PortalOwner.DoorsObj.mIsOpen)
							{
								mbDoorWasOpenWhenLaunched = true;
								PortalOwner.StartOneShotFunction(TriggerLeaveEffect, GameObject.OneShotFunctionDisposeFlag.OnReset);
							}
							Simulator.Sleep(0u);
							mbElevatorReadyForLaunch = false;
							break;
						}
						// Failsafe measured from mFailsafeTime, which each entering rider
						// overwrites, so the 30 minutes count from the latest rider.
						if (SimClock.ElapsedTime(TimeUnit.Minutes, mFailsafeTime) >= 30f)
						{
							s.SetObjectToReset();
							Simulator.Sleep(0u);
							return false;
						}
						Simulator.Sleep(0u);
					}
					if (!flag)
					{
						PortalOwner.AddToUseList(s);
					}
					if (mbDoorWasOpenWhenLaunched)
					{
						Simulator.Sleep((uint)SimClock.ConvertToTicks(ElevatorDoors.kLongEffectsTime, TimeUnit.Minutes));
						PortalOwner.DoorsObj.KillAllEffects();
					}
					value.mbSleeping = false;
					value.mTask = Simulator.kBadObjectGuid;
					ElevatorPortalComponent elevatorPortalComponent = null;
					// The destination is the car above only when going up and one exists.
					// Otherwise the car below is used if linked, including for an up-bound rider
					// with no car above.
					if (value.mbGoingUp && PortalOwner.mElevatorInteriorAbove != null)
					{
						elevatorPortalComponent = PortalOwner.mElevatorInteriorAbove.ElevatorPortal;
					}
					else if (PortalOwner.mElevatorInteriorBelow != null)
					{
						elevatorPortalComponent = PortalOwner.mElevatorInteriorBelow.ElevatorPortal;
					}
					if (elevatorPortalComponent != null)
					{
						// Magic-slot riders land on containment slot 0 of the destination, as with
						// the start slot.
						if (value.mSlotAssignment == ElevatorInterior.kSimMagicSlot)
						{
							s.SetPosition(elevatorPortalComponent.PortalOwner, ElevatorInterior.kSimContainmentSlots[0]);
						}
						else
						{
							s.SetPosition(elevatorPortalComponent.PortalOwner, value.mSlotAssignment);
						}
					}
					return true;
				}
				return false;
			}

			public void TriggerLeaveEffect()
			{
				PortalOwner.DoorsObj.CloseElevatorDoors();
				PortalOwner.DoorsObj.StartLeaveEffects(IsElevatorGoingUp());
			}

			/// <summary>
			/// Moves the rider's registration to the destination car chosen by the same above/below
			/// rule. It passes on the same slot and direction. The rider is kept for
			/// kMinutesToHoldElevator if that car was requested, or else for the span of 5 ticks.
			/// It returns false when no destination exists or the sim was not registered.
			/// </summary>
			protected override bool OnPortalStop(Sim s)
			{
				if (mAssignedSims.TryGetValue(s.SimDescription, out var value))
				{
					ElevatorPortalComponent elevatorPortalComponent = null;
					if (value.mbGoingUp && PortalOwner.mElevatorInteriorAbove != null)
					{
						elevatorPortalComponent = PortalOwner.mElevatorInteriorAbove.ElevatorPortal;
					}
					else if (PortalOwner.mElevatorInteriorBelow != null)
					{
						elevatorPortalComponent = PortalOwner.mElevatorInteriorBelow.ElevatorPortal;
					}
					if (elevatorPortalComponent != null)
					{
						UnregisterSim(s);
						EventTracker.SendEvent(EventTypeId.kRideInElevator, s, PortalOwner.DoorsObj);
						if (elevatorPortalComponent.PortalOwner.IsActorUsingMe(s))
						{
							elevatorPortalComponent.PortalOwner.RemoveFromUseList(s);
						}
						float timeToWait = (elevatorPortalComponent.IsElevatorRequested ? ElevatorInterior.kMinutesToHoldElevator : SimClock.ConvertFromTicks(5L, TimeUnit.Minutes));
						elevatorPortalComponent.RegisterSim(s, value.mSlotAssignment, value.mbGoingUp, timeToWait);
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Clears this car's registration and all column use-list entries for the sim, this
			/// interior included, before the base reset.
			/// </summary>
			public override void OnPortalActionReset(Sim sim)
			{
				UnregisterSim(sim);
				PortalOwner.RemoveElevatorColumnFromUseList(sim, exclude: false);
				base.OnPortalActionReset(sim);
			}

			public bool IsElevatorFull()
			{
				return false;
			}

			public bool IsElevatorEmpty()
			{
				return mAssignedSims.Count == 0;
			}

			/// <summary>
			/// True once riders are at least as many as the routing slots, that is two or more.
			/// </summary>
			public bool ElevatorHasEnoughSimsToTeleportSkip()
			{
				return mAssignedSims.Count >= ElevatorInterior.kSimRoutingSlots.Length;
			}

			/// <summary>
			/// Direction of the car is the direction of whichever entry the dictionary yields
			/// first. An empty car reports false.
			/// </summary>
			public bool IsElevatorGoingUp()
			{
				if (mAssignedSims.Count > 0)
				{
					foreach (ActiveUserEntry value in mAssignedSims.Values)
					{
						return value.mbGoingUp;
					}
				}
				return false;
			}

			public bool IsSimInElevator(Sim sim)
			{
				return mAssignedSims.ContainsKey(sim.SimDescription);
			}

			/// <summary>
			/// Clears the pending request and registers with slot 0, which means pick
			/// automatically. In that path the direction comes from the sim's route, so the false
			/// passed here is not used.
			/// </summary>
			public bool RegisterSim(Sim sim)
			{
				mbElevatorRequested = false;
				return RegisterSim(sim, (Slot)0u, bIsGoingUp: false, ElevatorInterior.kMinutesToHoldElevator);
			}

			/// <summary>
			/// Assigns a slot, rearms the departure alarm and makes the rider ignore, and be
			/// ignored by, the others already inside. It returns false for a sim already registered
			/// or when the car reports full.
			/// </summary>
			public bool RegisterSim(Sim sim, Slot assignedSlot, bool bIsGoingUp, float minutesToDelayElevator)
			{
				if (IsElevatorFull())
				{
					return false;
				}
				if (IsSimInElevator(sim))
				{
					return false;
				}
				ActiveUserEntry activeUserEntry = new ActiveUserEntry();
				// A requested slot that is already taken is dropped to 0, so an automatic slot is
				// chosen instead. The magic slot is always accepted because it holds no space.
				if (assignedSlot != 0 && assignedSlot != ElevatorInterior.kSimMagicSlot && !mAvailableSlots.Contains(assignedSlot))
				{
					assignedSlot = (Slot)0u;
				}
				if (assignedSlot == 0)
				{
					activeUserEntry.mbGoingUp = IsSimGoingUp(sim);
					// With no free slot the rider shares the magic slot, which is never taken from
					// or returned to the pool.
					if (mAvailableSlots.Count == 0)
					{
						activeUserEntry.mSlotAssignment = ElevatorInterior.kSimMagicSlot;
					}
					else
					{
						activeUserEntry.mSlotAssignment = mAvailableSlots[0];
						// A full-size dog takes the first free slot only if it is a routing slot,
						// or else the magic slot. Its routing slot is removed from the pool in the
						// dog block below rather than here.
						if (!sim.IsFullSizeDog)
						{
							mAvailableSlots.RemoveAt(0);
						}
						else if (activeUserEntry.mSlotAssignment != ElevatorInterior.kSimRoutingSlots[0] && activeUserEntry.mSlotAssignment != ElevatorInterior.kSimRoutingSlots[1])
						{
							activeUserEntry.mSlotAssignment = ElevatorInterior.kSimMagicSlot;
						}
					}
				}
				else
				{
					activeUserEntry.mbGoingUp = bIsGoingUp;
					activeUserEntry.mSlotAssignment = assignedSlot;
					if (activeUserEntry.mSlotAssignment != ElevatorInterior.kSimMagicSlot)
					{
						mAvailableSlots.Remove(assignedSlot);
					}
				}
				// A full-size dog fills two extra containment slots beside its routing slot. For
				// example, on an empty car a dog gets routing slot 0, and routing 0 and
				// containment 2 and 3 leave the pool, leaving routing 1 and containment 0 and 1.
				if (sim.IsFullSizeDog && activeUserEntry.mSlotAssignment != ElevatorInterior.kSimMagicSlot)
				{
					if (activeUserEntry.mSlotAssignment == ElevatorInterior.kSimRoutingSlots[0])
					{
						mAvailableSlots.Remove(ElevatorInterior.kSimRoutingSlots[0]);
						mAvailableSlots.Remove(ElevatorInterior.kSimContainmentSlots[2]);
						mAvailableSlots.Remove(ElevatorInterior.kSimContainmentSlots[3]);
					}
					else if (activeUserEntry.mSlotAssignment == ElevatorInterior.kSimRoutingSlots[1])
					{
						mAvailableSlots.Remove(ElevatorInterior.kSimRoutingSlots[1]);
						mAvailableSlots.Remove(ElevatorInterior.kSimContainmentSlots[0]);
						mAvailableSlots.Remove(ElevatorInterior.kSimContainmentSlots[1]);
					}
				}
				if (mRequestAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					PortalOwner.RemoveAlarm(mRequestAlarmHandle);
					mRequestAlarmHandle = AlarmHandle.kInvalidHandle;
				}
				bool flag = true;
				// A running alarm with more than kMinutesToHoldElevator left is kept. A shorter
				// one is replaced by a fresh alarm of minutesToDelayElevator. With a hold of 5, an
				// alarm at 8 minutes stays, while one at 3 is restarted so the newcomer gets its
				// full wait.
				if (mAlarmHandle != AlarmHandle.kInvalidHandle)
				{
					if (PortalOwner.GetTimeLeft(mAlarmHandle, TimeUnit.Minutes) > ElevatorInterior.kMinutesToHoldElevator)
					{
						flag = false;
					}
					else
					{
						PortalOwner.RemoveAlarm(mAlarmHandle);
						mAlarmHandle = AlarmHandle.kInvalidHandle;
					}
				}
				// Launch again waits for an alarm to fire after this registration.
				mbRequiredTimeElapsedBeforeLaunch = false;
				if (flag)
				{
					mAlarmHandle = PortalOwner.AddAlarm(minutesToDelayElevator, TimeUnit.Minutes, OnSimApproachTimeout, "ElevatorInterior: OnSimApproachTimeout", AlarmType.AlwaysPersisted);
				}
				// Runs before the new sim is added to mAssignedSims, so each pair of riders is
				// made to ignore one another on their current routes and the sim never ignores
				// itself.
				foreach (SimDescription key in mAssignedSims.Keys)
				{
					Sim createdSim = key.CreatedSim;
					if (createdSim == null)
					{
						continue;
					}
					Route currentRoute = createdSim.RoutingComponent.GetCurrentRoute();
					if (currentRoute != null)
					{
						currentRoute.AddObjectToIgnoreForRoute(sim.ObjectId);
					}
					Route currentRoute2 = sim.RoutingComponent.GetCurrentRoute();
					if (currentRoute2 != null)
					{
						currentRoute2.AddObjectToIgnoreForRoute(createdSim.ObjectId);
					}
				}
				// Riders cannot be pushed, ignore obstacles and force-walk until UnregisterSim
				// restores these settings.
				sim.SimRoutingComponent.DisallowBeingPushed = true;
				sim.SimRoutingComponent.ShouldIgnoreAllObstacles = true;
				sim.SimRoutingComponent.RequestWalkStyle(Sim.WalkStyle.ForceWalk);
				sim.SimRoutingComponent.OnRouteActionsFinished += ElevatorOnRouteActionsFinished;
				mAssignedSims.Add(sim.SimDescription, activeUserEntry);
				return true;
			}

			/// <summary>
			/// If a registered sim's route actions end while it is still registered to this car or
			/// still on an elevator interior's use list, it never reached OnPortalStop, so it is
			/// unregistered, removed from the column use lists and reset. The handler always
			/// unsubscribes itself.
			/// </summary>
			private void ElevatorOnRouteActionsFinished(GameObject routingObject, bool routeSuccess)
			{
				if (!(routingObject is Sim sim))
				{
					return;
				}
				if (IsSimInElevator(sim) || ElevatorInterior.IsSimInsideElevator(sim))
				{
					UnregisterSim(sim);
					PortalOwner.RemoveElevatorColumnFromUseList(sim, exclude: false);
					sim.SetObjectToReset();
				}
				sim.SimRoutingComponent.OnRouteActionsFinished -= ElevatorOnRouteActionsFinished;
			}

			/// <summary>
			/// Departure alarm callback. It only marks the hold as elapsed, and the waiting riders
			/// in OnPortalStart perform the launch.
			/// </summary>
			private void OnSimApproachTimeout()
			{
				mbRequiredTimeElapsedBeforeLaunch = true;
				PortalOwner.RemoveAlarm(mAlarmHandle);
				mAlarmHandle = AlarmHandle.kInvalidHandle;
			}

			/// <summary>
			/// Reverses RegisterSim: it removes the rider, drops the mutual route ignores with each
			/// remaining rider, restores routing settings and returns its slot to the pool. It
			/// returns false if the sim was not registered.
			/// </summary>
			public bool UnregisterSim(Sim s)
			{
				if (mAssignedSims.TryGetValue(s.SimDescription, out var value))
				{
					mAssignedSims.Remove(s.SimDescription);
					s.SimRoutingComponent.OnRouteActionsFinished -= ElevatorOnRouteActionsFinished;
					foreach (SimDescription key in mAssignedSims.Keys)
					{
						Sim createdSim = key.CreatedSim;
						if (createdSim == null)
						{
							continue;
						}
						Route currentRoute = createdSim.RoutingComponent.GetCurrentRoute();
						if (currentRoute != null)
						{
							currentRoute.RemoveObjectToIgnoreForRoute(s.ObjectId);
						}
						Route currentRoute2 = s.RoutingComponent.GetCurrentRoute();
						if (currentRoute2 != null)
						{
							currentRoute2.RemoveObjectToIgnoreForRoute(createdSim.ObjectId);
						}
					}
					s.SimRoutingComponent.DisallowBeingPushed = false;
					s.SimRoutingComponent.ShouldIgnoreAllObstacles = false;
					s.SimRoutingComponent.UnrequestWalkStyle(Sim.WalkStyle.ForceWalk);
					// A full-size dog also returns the two containment slots it blocked. The pool
					// is re-sorted so the next automatic pick again starts with routing slots.
					if (value.mSlotAssignment != ElevatorInterior.kSimMagicSlot)
					{
						mAvailableSlots.Add(value.mSlotAssignment);
						if (s.IsFullSizeDog)
						{
							if (value.mSlotAssignment == ElevatorInterior.kSimRoutingSlots[0])
							{
								mAvailableSlots.Add(ElevatorInterior.kSimContainmentSlots[2]);
								mAvailableSlots.Add(ElevatorInterior.kSimContainmentSlots[3]);
							}
							else if (value.mSlotAssignment == ElevatorInterior.kSimRoutingSlots[1])
							{
								mAvailableSlots.Add(ElevatorInterior.kSimContainmentSlots[0]);
								mAvailableSlots.Add(ElevatorInterior.kSimContainmentSlots[1]);
							}
						}
						mAvailableSlots.Sort(SortSlots);
					}
					return true;
				}
				return false;
			}

			public bool IsElevatorRequested => mbElevatorRequested;

			/// <summary>
			/// Marks the car as requested and starts a give-up alarm of kElevatorGiveupTime. It
			/// returns false without restarting the alarm if a request is already pending. The
			/// single-argument RegisterSim clears the flag, and the four-argument one only cancels
			/// the alarm.
			/// </summary>
			public bool RequestElevator()
			{
				if (!mbElevatorRequested)
				{
					mbElevatorRequested = true;
					if (mRequestAlarmHandle != AlarmHandle.kInvalidHandle)
					{
						PortalOwner.RemoveAlarm(mRequestAlarmHandle);
						mRequestAlarmHandle = AlarmHandle.kInvalidHandle;
					}
					mRequestAlarmHandle = PortalOwner.AddAlarm(ElevatorInterior.kElevatorGiveupTime, TimeUnit.Minutes, OnRequestTimeout, "ElevatorInterior: OnRequestTimeout", AlarmType.AlwaysPersisted);
					return true;
				}
				return false;
			}

			private void OnRequestTimeout()
			{
				mbElevatorRequested = false;
				PortalOwner.RemoveAlarm(mRequestAlarmHandle);
				mRequestAlarmHandle = AlarmHandle.kInvalidHandle;
			}

			/// <summary>
			/// Passing Vector3.Invalid means teleport to the rider's slot on this car.
			/// </summary>
			public bool TeleportIfNecessary(Sim s, bool bAlwaysTeleport)
			{
				return TeleportIfNecessary(s, bAlwaysTeleport, Vector3.Invalid);
			}

			/// <summary>
			/// Teleports a registered rider when forced or when it holds a containment or magic
			/// slot. Routing-slot riders are otherwise left to walk. It returns true only when a
			/// teleport happened.
			/// </summary>
			public bool TeleportIfNecessary(Sim s, bool bAlwaysTeleport, Vector3 position)
			{
				if (mAssignedSims.TryGetValue(s.SimDescription, out var value))
				{
					if (bAlwaysTeleport || value.mSlotAssignment == ElevatorInterior.kSimContainmentSlots[0] || value.mSlotAssignment == ElevatorInterior.kSimContainmentSlots[1] || value.mSlotAssignment == ElevatorInterior.kSimContainmentSlots[2] || value.mSlotAssignment == ElevatorInterior.kSimContainmentSlots[3] || value.mSlotAssignment == ElevatorInterior.kSimMagicSlot)
					{
						bool flag = false;
						// Without a target position the sim fades out and goes to its slot, with
						// the magic slot mapped to containment slot 0. With a position, a nearby
						// good location is searched under extra constraint flags, and only
						// non-magic riders are faded out at once.
						if (position == Vector3.Invalid)
						{
							flag = true;
							s.FadeOut(true, false);
							if (value.mSlotAssignment == ElevatorInterior.kSimMagicSlot)
							{
								position = Owner.GetPositionOfSlot(ElevatorInterior.kSimContainmentSlots[0]);
							}
							else
							{
								position = Owner.GetPositionOfSlot(value.mSlotAssignment);
							}
						}
						else
						{
							Vector3 pNewForward = Vector3.Invalid;
							World.FindGoodLocationParams findGoodLocationParams = new World.FindGoodLocationParams(position);
							findGoodLocationParams.BooleanConstraints |= (FindGoodLocationBooleans)16;
							findGoodLocationParams.BooleanConstraints |= (FindGoodLocationBooleans)4;
							findGoodLocationParams.BooleanConstraints |= (FindGoodLocationBooleans)2;
							GlobalFunctions.FindGoodLocation(s, findGoodLocationParams, out position, out pNewForward);
							if (value.mSlotAssignment != ElevatorInterior.kSimMagicSlot)
							{
								s.FadeOut(true, false, 0f);
							}
						}
						if (value.mSlotAssignment != ElevatorInterior.kSimMagicSlot)
						{
							s.SetForward(Owner.GetForwardOfSlot(value.mSlotAssignment));
						}
						s.SetPosition(position);
						// A magic-slot rider sent to its slot position stays faded out. Every
						// other case fades the sim back in.
						if (!flag || value.mSlotAssignment != ElevatorInterior.kSimMagicSlot)
						{
							s.FadeIn();
						}
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Walks the path start points of the sim's current route until one lies on a different
			/// level from the sim, and reports whether that level is higher. For example, a sim on
			/// level 1 with starts on levels 1, 1 and 3 stops at 3 and returns true. A route that
			/// never changes level returns false.
			/// </summary>
			public bool IsSimGoingUp(Sim sim)
			{
				Route currentRoute = sim.RoutingComponent.GetCurrentRoute();
				if (currentRoute != null)
				{
					int level = sim.Level;
					int level2 = sim.Level;
					uint numPaths = currentRoute.GetNumPaths();
					for (uint num = 0u; level2 == level && num < numPaths; num++)
					{
						LotLocation lotLocation = default(LotLocation);
						Vector3 pReturn = Vector3.Invalid;
						currentRoute.GetPathStartPoint(num, ref pReturn);
						World.GetLotLocation(pReturn, ref lotLocation);
						level2 = lotLocation.mLevel;
					}
					return level2 > level;
				}
				return false;
			}

			/// <summary>
			/// True when any path of the sim's current route has the given path type and belongs to
			/// this portal's owner.
			/// </summary>
			public bool HasSimPlannedElevatorRoute(Sim s)
			{
				Route currentRoute = s.RoutingComponent.GetCurrentRoute();
				if (currentRoute != null)
				{
					for (uint num = 0u; num < currentRoute.GetNumPaths(); num++)
					{
						PathData pathData = currentRoute.GetPathData(num);
						if ((int)pathData.PathType == 1348865362 && pathData.ObjectId == PortalOwner.ObjectId)
						{
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// The car may launch only when it has riders and every one of them is asleep in
			/// OnPortalStart's wait loop.
			/// </summary>
			public bool IsElevatorReadyForLaunch()
			{
				if (IsElevatorEmpty())
				{
					return false;
				}
				foreach (ActiveUserEntry value in mAssignedSims.Values)
				{
					if (!value.mbSleeping)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Exposes the parent doors' interactions on the interior: Test passes only when the parent
		/// is ElevatorDoors, and AddInteractions forwards all of that object's interactions for the
		/// actor. The proxy itself is never run.
		/// </summary>
		private sealed class ElevatorDoorsInteractionProxy : Interaction<Sim, ElevatorInterior>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, ElevatorInterior, ElevatorDoorsInteractionProxy>
			{
				protected override string GetInteractionName(Sim a, ElevatorInterior target, InteractionObjectPair interaction)
				{
					return "Never Displayed: ElevatorDoorsInteractionProxy";
				}

				protected override bool Test(Sim Actor, ElevatorInterior Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return Target.Parent is ElevatorDoors;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim Actor, ElevatorInterior Target, List<InteractionObjectPair> results)
				{
					if (Target.Parent is ElevatorDoors elevatorDoors)
					{
						results.AddRange(elevatorDoors.GetAllInteractionsForActor(Actor));
					}
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				throw new System.NotImplementedException("This interaction should never be run");
			}
		}

		private static readonly Slot[] kSimRoutingSlots = new Slot[2]
		{
			(Slot)824351308u,
			(Slot)824351309u
		};

		private static readonly Slot[] kSimContainmentSlots = new Slot[4]
		{
			(Slot)2820733094u,
			(Slot)2820733095u,
			(Slot)2820733092u,
			(Slot)2820733093u
		};

		private static readonly Slot kSimMagicSlot = (Slot)1390898896u;

		private const int kTicksBetweenFloors = 5;

		[TunableAttribute]
		[TunableCommentAttribute("Time in sim minutes to wait between sims before sending off the elevator.")]
		private static float kMinutesToHoldElevator = 5f;

		[TunableCommentAttribute("Time in sim minutes to wait for the elevator to free before giving up on route.")]
		[TunableAttribute]
		private static float kElevatorGiveupTime = 30f;

		[TunableAttribute]
		[TunableCommentAttribute("Time in sim minutes to wait for the elevator to free before giving up on route.")]
		private static float kElevatorToElevatorPortalCost = 10f;

		[TunableCommentAttribute("Time in sim minutes we wait in line for the elevator before we try to teleport rather than route in.")]
		[TunableAttribute]
		private static float kElevatorSimQueueWaitBeforeTeleportSkipTime = 15f;

		public static float ElevatorGiveUpTime => kElevatorGiveupTime;

		public static float ElevatorSimQueueWaitBeforeTeleportSkipTime => kElevatorSimQueueWaitBeforeTeleportSkipTime;

		public ElevatorPortalComponent ElevatorPortal => PortalComponent as ElevatorPortalComponent;

		public ElevatorDoors DoorsObj => Parent as ElevatorDoors;

		public ElevatorInterior ElevatorInteriorBelow
		{
			get
			{
				return mElevatorInteriorBelow;
			}
			set
			{
				mElevatorInteriorBelow = value;
			}
		}

		public ElevatorInterior ElevatorInteriorAbove
		{
			get
			{
				return mElevatorInteriorAbove;
			}
			set
			{
				mElevatorInteriorAbove = value;
			}
		}

		public LightGameObject.LightColor Color
		{
			get
			{
				return mColor;
			}
			set
			{
				mColor = value;
			}
		}

		public float CustomColorRed
		{
			get
			{
				return mCustomColorRed;
			}
			set
			{
				mCustomColorRed = value;
			}
		}

		public float CustomColorGreen
		{
			get
			{
				return mCustomColorGreen;
			}
			set
			{
				mCustomColorGreen = value;
			}
		}

		public float CustomColorBlue
		{
			get
			{
				return mCustomColorBlue;
			}
			set
			{
				mCustomColorBlue = value;
			}
		}

		public bool IsBlackLight => false;

		public bool ICanUpdateOtherLights => false;

		private ElevatorInterior mElevatorInteriorBelow;

		private ElevatorInterior mElevatorInteriorAbove;

		private LightGameObject.LightColor mColor;

		private float mCustomColorRed;

		private float mCustomColorGreen;

		private float mCustomColorBlue;

		public ElevatorInterior()
		{
		}

		/// <summary>
		/// Attaches the portal component, whose own startup registers portals, and the doors
		/// interaction proxy.
		/// </summary>
		public override void OnStartup()
		{
			AddComponent<ElevatorPortalComponent>();
			AddInteraction(ElevatorDoorsInteractionProxy.Singleton);
		}

		/// <summary>
		/// Rebuilds elevator portals and above/below links on every lot after a world load.
		/// </summary>
		public static void PostWorldLoadFixup()
		{
			foreach (Lot allLot in LotManager.AllLots)
			{
				ElevatorPortalComponent.UpdateAllElevatorPortalsOnLot(allLot);
			}
		}

		public string LightLocalizeString(string name, params object[] parameters)
		{
			return string.Empty;
		}

		public int GetAdjoiningRoom(int roomId)
		{
			return roomId;
		}

		/// <summary>
		/// The rooms joined by this portal are this interior's own room plus the rooms of the
		/// linked interiors above and below, when set.
		/// </summary>
		public int[] GetRoomConnections()
		{
			List<int> list = new List<int>();
			list.Add(World.GetRoomId(Position));
			if (ElevatorInteriorAbove != null)
			{
				list.Add(World.GetRoomId(ElevatorInteriorAbove.Position));
			}
			if (ElevatorInteriorBelow != null)
			{
				list.Add(World.GetRoomId(ElevatorInteriorBelow.Position));
			}
			return list.ToArray();
		}

		public Vector3[] GetPortalOpenings()
		{
			return new Vector3[1]
			{
				GetSlotPosition(kSimRoutingSlots[0])
			};
		}

		/// <summary>
		/// Toddlers and younger are blocked with a door restriction, and everyone else may pass.
		/// </summary>
		public PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
		{
			if (actor.SimDescription.ToddlerOrBelow)
			{
				return PortalRestriction.DoorRestriction;
			}
			return PortalRestriction.None;
		}

		/// <summary>
		/// Collects the elevator objects on the lot that share this object's column and have a
		/// contiguous run of levels to it. The object itself passes its own check, so it is
		/// included unless excluded.
		/// </summary>
		public static List<IElevatorObject> GetElevatorColumnObjects(IElevatorObject obj, bool bExcludeGivenElevatorObject)
		{
			List<IElevatorObject> list = new List<IElevatorObject>(obj.LotCurrent.GetObjects<IElevatorObject>());
			List<IElevatorObject> list2 = new List<IElevatorObject>();
			foreach (IElevatorObject toCheckConnect in list)
			{
				if ((!bExcludeGivenElevatorObject || toCheckConnect != obj) && VerifyElevatorConnection(obj, toCheckConnect, list))
				{
					list2.Add(toCheckConnect);
				}
			}
			return list2;
		}

		/// <summary>
		/// Projects the stored position back half a unit along forward and half a unit to the side
		/// to reach a shared column center. For example, with pos (10, 4) and forward along +x, fwd
		/// gives (1, 0) and its side vector (0, -1), so the result is (9.5, 3.5).
		/// </summary>
		public static Vector2 ElevatorCenter(Vector2 pos, Vector3 fwd)
		{
			Vector2 vector = new Vector2(fwd.x, fwd.z);
			Vector2 vector2 = new Vector2(vector.y, 0f - vector.x);
			return new Vector2(pos.x - 0.5f * vector.x + 0.5f * vector2.x, pos.y - 0.5f * vector.y + 0.5f * vector2.y);
		}

		/// <summary>
		/// Compares squared distance against 0.1, so centers within about 0.32 units count as the
		/// same column.
		/// </summary>
		public static bool ApproxEqual(Vector2 a, Vector2 b)
		{
			float num = a.x - b.x;
			float num2 = a.y - b.y;
			return num * num + num2 * num2 < 0.1f;
		}

		/// <summary>
		/// True when x and y share a column center and every level from x's level up to, but not
		/// including, y's level is present. Levels count if they belong to x, to y, to a toCheck
		/// object at that center, or are level 0 when a deck foundation lies under x. For example,
		/// with x on 1 and y on 3, level 2 must come from toCheck.
		/// </summary>
		public static bool VerifyElevatorConnection(IElevatorObject x, IElevatorObject y, List<IElevatorObject> toCheck)
		{
			if (!ApproxEqual(ElevatorCenter(x.PositionXZ, x.ForwardVector), ElevatorCenter(y.PositionXZ, y.ForwardVector)))
			{
				return false;
			}
			List<int> list = new List<int>();
			list.Add(x.Level);
			list.Add(y.Level);
			LotLocation pLotLoc = default(LotLocation);
			ulong lotLocation = World.GetLotLocation(x.Position, ref pLotLoc);
			if (World.IsDeckFoundationAtLotLoc(lotLocation, pLotLoc.mX, pLotLoc.mZ, 0))
			{
				list.Add(0);
			}
			foreach (IElevatorObject item in toCheck)
			{
				if (ApproxEqual(ElevatorCenter(item.PositionXZ, item.ForwardVector), ElevatorCenter(x.PositionXZ, x.ForwardVector)))
				{
					list.Add(item.Level);
				}
			}
			int num = ((x.Level > y.Level) ? (-1) : 1);
			for (int i = x.Level; i != y.Level; i += num)
			{
				if (!list.Contains(i))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Puts the sim on the use list of every other object in the column and closes any other
		/// car's doors, so the column reads as busy while it rides. Unique idle animations are
		/// turned off until RemoveElevatorColumnFromUseList.
		/// </summary>
		public void AddElevatorColumnToUseList(Sim sim)
		{
			foreach (IElevatorObject elevatorColumnObject in GetElevatorColumnObjects(this, bExcludeGivenElevatorObject: true))
			{
				if (!elevatorColumnObject.IsActorUsingMe(sim))
				{
					elevatorColumnObject.AddToUseList(sim);
				}
				if (elevatorColumnObject is ElevatorDoors elevatorDoors && elevatorDoors != DoorsObj)
				{
					elevatorDoors.CloseElevatorDoors();
				}
			}
			sim.IdleManager.DisallowUniqueIdleAnimations = true;
		}

		public void RemoveElevatorColumnFromUseList(Sim sim)
		{
			RemoveElevatorColumnFromUseList(sim, exclude: true);
		}

		/// <summary>
		/// The default overload leaves this interior's own use-list entry alone. Passing false also
		/// clears it, as the reset and cleanup paths do.
		/// </summary>
		public void RemoveElevatorColumnFromUseList(Sim sim, bool exclude)
		{
			foreach (IElevatorObject elevatorColumnObject in GetElevatorColumnObjects(this, exclude))
			{
				if (elevatorColumnObject.IsActorUsingMe(sim))
				{
					elevatorColumnObject.RemoveFromUseList(sim);
				}
			}
			sim.IdleManager.DisallowUniqueIdleAnimations = false;
		}

		public static bool IsSimInsideElevator(Sim sim)
		{
			return SimsCurrentElevator(sim) != null;
		}

		/// <summary>
		/// Finds the interior in the sim's current room whose use list holds the sim, or null if
		/// there is none or the sim or its lot is null.
		/// </summary>
		public static ElevatorInterior SimsCurrentElevator(Sim sim)
		{
			if (sim != null)
			{
				Lot lotCurrent = sim.LotCurrent;
				if (lotCurrent != null)
				{
					List<ElevatorInterior> objectsInRoom = lotCurrent.GetObjectsInRoom<ElevatorInterior>(sim.RoomId);
					foreach (ElevatorInterior item in objectsInRoom)
					{
						if (item.ActorsUsingMe.Contains(sim))
						{
							return item;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// For a sim in an elevator WooHoo, the interior counts as free when either WooHoo
		/// participant is on its use list. Otherwise the plain InUse value is returned.
		/// </summary>
		public bool InUseIgnoringWooHoo(Sim sim)
		{
			bool flag = InUse;
			if (sim.CurrentInteraction is ElevatorDoors.WooHoo wooHoo)
			{
				flag &= !ActorsUsingMe.Contains(wooHoo.WooHooee) && !ActorsUsingMe.Contains(wooHoo.WooHooer);
			}
			return flag;
		}
	}
}
