/*
 * Implements the shared routing, animation and interaction logic for doors built on CommonDoor. A
 * DoorPortalComponent added at startup receives the route system's lane callbacks and turns them
 * into Open and Close calls. Those calls keep a per-leaf use count and close each leaf only
 * through a delayed alarm, driving the "GenericDoor" state machine through SacsRequest. Portal
 * cost, NPC-door status and velvet rope links live on the door and are written to the route system
 * through SetPortalCost. The nested interaction classes cover front door selection, doorbell
 * sounds, breaking a locked door, ringing NPC residences, three prank flows with their matching
 * reactions, and debug tools.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.Gameplay.MapTags;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Abstracts
{
	/// <summary>
	/// Subclasses supply GetDoorState and SetDoorState for each leaf. Everything else here treats a
	/// door as at most two leaves, indexed 0 and 1, each with a Front and a Back routing slot.
	/// </summary>
	public abstract class Door : CommonDoor, Sims3.Gameplay.ObjectComponents.IHasPortalComponent, Sims3.Gameplay.Interfaces.INotHauntable, Sims3.Gameplay.Interfaces.IGameObject, Sims3.Gameplay.Interfaces.IScriptObject, Sims3.SimIFace.IScriptLogic, Sims3.SimIFace.IHasScriptProxy, Sims3.Gameplay.Interfaces.IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent, Sims3.Gameplay.Interfaces.ICanHavePuddlesUnderMe
	{
		/// <summary>
		/// Tracks one door leaf between the first lane lock and the delayed close. Two of these
		/// exist per door once InitializeDoorOpenStates runs.
		/// </summary>
		[Persistable]
		protected class DoorOpenState
		{
			/// <summary>
			/// Pending close alarm, or kInvalidHandle when no close is scheduled. Open uses this
			/// handle to tell a closed door from one that is still open and counting down.
			/// </summary>
			public AlarmHandle mAlarm = AlarmHandle.kInvalidHandle;
			/// <summary>
			/// Number of lanes currently holding this leaf open. Open raises it and Close lowers
			/// it, never below zero, and ForceClosed sets it to zero.
			/// </summary>
			public int mUseCount;
			/// <summary>
			/// Side recorded by the Open call that raised the count from 0 to 1. The close alarm
			/// handlers reuse it so the closing animation plays toward the same side.
			/// </summary>
			public CommonDoor.tSide mFirstSideOpened;
			public DoorOpenState()
			{
			}
		}
		/// <summary>
		/// Portal component that makes the route system treat the door as a route-through portal.
		/// It maps lanes to leaves and forwards lane lock and unlock events to the owning Door.
		/// </summary>
		[VersionAttribute(2)]
		public class DoorPortalComponent : PortalComponent
		{
			/// <summary>
			/// Set from the constructor's cast, so it stays null for the parameterless constructor
			/// or when the owner is not a Door. Every override below dereferences it without a
			/// check.
			/// </summary>
			private Door OwnerDoor;
			public DoorPortalComponent()
			{
			}
			public DoorPortalComponent(GameObject o) : base(o)
			{
				OwnerDoor = o as Door;
			}
			public override Sims3.Gameplay.ObjectComponents.PortalObjectType GetPortalObjectType()
			{
				return Sims3.Gameplay.ObjectComponents.PortalObjectType.RouteThroughPortalObject;
			}
			/// <summary>
			/// Umbrellas may stay up only when the owner is one of the gate types or an electronic
			/// gate; ordinary doors return false.
			/// </summary>
			public override bool CanUseUmbrella
			{
				get
				{
					return (Owner is GateSingle || Owner is GateDouble || Owner is IElectronicGate);
				}
			}
			/// <summary>
			/// Both flags are true, so a Sim joins the door's use list while traversing and leaves
			/// it afterwards.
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
			/// <summary>
			/// One lane per leaf. A double door with six routing slots gives (6 - 2) / 2 = 2 lanes.
			/// </summary>
			public override uint GetNumLanes()
			{
				return (uint)OwnerDoor.GetNumDoors();
			}
			/// <summary>
			/// Builds the slot names from the lane index. Lane 1 yields the hashes of
			/// "RoutingSlot_Door1_Front" and "RoutingSlot_Door1_Rear", in that order, and
			/// OnLaneLocked relies on the Front slot coming first.
			/// </summary>
			public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
			{
				return new Slot[]
				{
					Slots.Hash("RoutingSlot_Door" + laneIndex + "_Front"),
					Slots.Hash("RoutingSlot_Door" + laneIndex + "_Rear")
				};
			}
			/// <summary>
			/// Picks the side nearest the preferred position, judged only by the leaf 0 slots, and
			/// offers every leaf's slot on that side as a start slot. preferredLaneSelected is left
			/// unchanged.
			/// </summary>
			public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
			{
				CommonDoor.tSide doorSide = OwnerDoor.GetDoorSide(preferredPos);
				return OwnerDoor.GetRoutingSlotsOnSide(doorSide);
			}
			/// <summary>
			/// While an upgrade interaction is running at the door, IsUpgrading marks every lane as
			/// fully blocked, so routes cannot pass through a door that a Sim is working on.
			/// </summary>
			public override bool IsFullyBlocked(Sim sim)
			{
				return OwnerDoor.IsUpgrading || base.IsFullyBlocked(sim);
			}
			/// <summary>
			/// Asks the door whether the Sim may pass from its current room into the room across
			/// the door. The door counts as locked only when the DoorRestriction bit is set in the
			/// returned restriction flags.
			/// </summary>
			protected bool IsPortalLockedForSim(Sim sim)
			{
				return (OwnerDoor.IsAllowedThrough(sim.RoomId, OwnerDoor.GetAdjoiningRoom(sim.RoomId), sim) & Sims3.Gameplay.ObjectComponents.PortalRestriction.DoorRestriction) == Sims3.Gameplay.ObjectComponents.PortalRestriction.DoorRestriction;
			}
			/// <summary>
			/// Refusing here stops the approach, so a locked door never reaches OnLaneLocked for
			/// that Sim.
			/// </summary>
			public override bool OnApproachingPortalObject(Sim sim)
			{
				if (IsPortalLockedForSim(sim))
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			/// <summary>
			/// Opens the leaf matching the lane's first slot, using that slot's side as the opening
			/// side. Only the four leaf 0 and leaf 1 slot constants are matched. A lane whose first
			/// slot is something else opens nothing, and a locked Sim opens nothing either.
			/// </summary>
			public override void OnLaneLocked(Sim s, Sims3.Gameplay.ObjectComponents.PortalComponent.LaneInfo lane)
			{
				if (!IsPortalLockedForSim(s))
				{
					if (lane.mLaneSlots[0] == RoutingSlots.Door0_Front)
					{
						OwnerDoor.Open(0u, CommonDoor.tSide.Front);
					}
					if (lane.mLaneSlots[0] == RoutingSlots.Door0_Rear)
					{
						OwnerDoor.Open(0u, CommonDoor.tSide.Back);
					}
					if (lane.mLaneSlots[0] == RoutingSlots.Door1_Front)
					{
						OwnerDoor.Open(1u, CommonDoor.tSide.Front);
					}
					if (lane.mLaneSlots[0] == RoutingSlots.Door1_Rear)
					{
						OwnerDoor.Open(1u, CommonDoor.tSide.Back);
					}
				}
			}
			/// <summary>
			/// Mirrors OnLaneLocked without the lock check, so every locked lane is balanced by a
			/// Close. Close only schedules the shutting animation through an alarm.
			/// </summary>
			public override void OnLaneUnlocked(Sim s, Sims3.Gameplay.ObjectComponents.PortalComponent.LaneInfo lane)
			{
				if (lane.mLaneSlots[0] == RoutingSlots.Door0_Front)
				{
					OwnerDoor.Close(0u, CommonDoor.tSide.Front);
				}
				if (lane.mLaneSlots[0] == RoutingSlots.Door0_Rear)
				{
					OwnerDoor.Close(0u, CommonDoor.tSide.Back);
				}
				if (lane.mLaneSlots[0] == RoutingSlots.Door1_Front)
				{
					OwnerDoor.Close(1u, CommonDoor.tSide.Front);
				}
				if (lane.mLaneSlots[0] == RoutingSlots.Door1_Rear)
				{
					OwnerDoor.Close(1u, CommonDoor.tSide.Back);
				}
			}
			/// <summary>
			/// Once no lane holds the door, all counts and pending alarms are cleared and both
			/// leaves are sent their closed state right away.
			/// </summary>
			public override void OnAllLanesUnlocked()
			{
				OwnerDoor.ForceClosed();
			}
			public override bool OnPortalStart(Sim s)
			{
				return true;
			}
			/// <summary>
			/// Reports the finished traversal to the door's walked-through handling before allowing
			/// the portal to stop.
			/// </summary>
			protected override bool OnPortalStop(Sim s)
			{
				OwnerDoor.OnWalkedThrough(s);
				return true;
			}
			/// <summary>
			/// Decides whether this lane is usable. Returning false rejects it only when the far
			/// slot is more than partially blocked for a non-human or a horse leader. Partial
			/// blockage instead pushes idle Sims off both slots and keeps the lane.
			/// </summary>
			protected override bool DoAdditionalLaneChecks(bool bPreferedLane, Sim s, Sims3.Gameplay.ObjectComponents.PortalComponent.LaneInfo laneInfo)
			{
				bool blockedFront = false;
				bool blockedBack = false;
				// Humans on foot get a simple yes or no test of both slots. Any obstruction counts
				// as a front blockage to push away, and a human never has the lane rejected.
				if (s.IsHuman && !(s.Posture is LeadingHorsePosture))
				{
					blockedFront = (Owner.IsRoutingSlotObstructed(s, laneInfo.mLaneSlots[0], s, true, default(Route.RouteOption)) || Owner.IsRoutingSlotObstructed(s, laneInfo.mLaneSlots[1], s, true, default(Route.RouteOption)));
					blockedBack = false;
				}
				else
				{
					CASAgeGenderFlags ageGenderSpecies = s.SimDescription.AgeGenderSpecies;
					// A Sim leading a horse is tested with an adult horse's footprint instead of
					// its own species flags.
					if (s.Posture is LeadingHorsePosture)
					{
						ageGenderSpecies = (CASAgeGenderFlags.Adult | CASAgeGenderFlags.Pet | CASAgeGenderFlags.Horse);
					}
					BlockedStatus blockedFrontStatus = BlockedStatus.Clear;
					Owner.IsRoutingSlotObstructed(s, laneInfo.mLaneSlots[0], s, true, default(Route.RouteOption), ageGenderSpecies, false, out blockedFrontStatus);
					// The back slot is tested only when the front is no worse than Partial. The
					// worse of the two statuses is kept, so a Partial front with a fully blocked
					// back becomes fully blocked.
					if (blockedFrontStatus <= BlockedStatus.Partial)
					{
						BlockedStatus blockedBackStatus;
						if (Owner.IsRoutingSlotObstructed(s, laneInfo.mLaneSlots[1], s, true, default(Route.RouteOption), ageGenderSpecies, true, out blockedBackStatus))
						{
							blockedFrontStatus = (BlockedStatus)System.Math.Max((int)blockedFrontStatus, (int)blockedBackStatus);
						}
					}
					// Partial leads to pushing Sims aside; anything above Partial leads to
					// rejecting the lane. A clear status does neither.
					blockedFront = (blockedFrontStatus == BlockedStatus.Partial);
					blockedBack = (blockedFrontStatus > BlockedStatus.Partial);
				}
				if (blockedFront)
				{
					// Gathers Sims standing within 0.5 of either slot of this lane. A Sim near
					// both slots appears twice.
					List<Sim> obstructingSims = new List<Sim>(Queries.GetObjects<Sim>(Owner.GetPositionOfSlot(laneInfo.mLaneSlots[0]), 0.5f));
					obstructingSims.AddRange(Queries.GetObjects<Sim>(Owner.GetPositionOfSlot(laneInfo.mLaneSlots[1]), 0.5f));
					int i = 0;
					while (i < obstructingSims.Count)
					{
						// Sims that are already routing are left alone and removed from the list.
						// The index advances only when nothing is removed, so no entry is skipped.
						if (obstructingSims[i] == null || obstructingSims[i].IsRouting)
						{
							obstructingSims.RemoveAt(i);
						}
						else
                        {
							i++;
						}
					}
					Sims3.Gameplay.ObjectComponents.RoutingComponent.PushSimsStatic(s, obstructingSims, Sims3.Gameplay.Actors.SimRoutingComponent.PushSimsAwayDistanceMin, Sims3.Gameplay.Actors.SimRoutingComponent.PushSimsAwayDistanceMax, true, true);

				}
				else if (blockedBack)
				{
					// A lane blocked beyond Partial is refused and the route system has to choose
					// another lane or door.
					return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Per-leaf state as reported and set by subclasses. DEBUG_OpenClose shows an open option
		/// only when a leaf reports Closed.
		/// </summary>
		public enum tState : uint
		{
			Opened,
			Closed,
			Opening,
			Closing,
			Locked
		}
		[Obsolete]
		public class DoorRouteThroughComponent : StaticObjectComponent
		{
			private DoorRouteThroughComponent()
			{
			}
			public override Type BaseType
			{
				get
				{
					return typeof(DoorRouteThroughComponent);
				}
			}
		}
		/// <summary>
		/// Fixed slot ids compared with lane slots in the lane callbacks and used to read leaf 0
		/// positions. The Upgrade slots are where Sims stand for doorbell upgrades and for breaking
		/// the door down.
		/// </summary>
		public static class RoutingSlots
		{
			public static Slot Door0_Front = (Slot)1318896844u;
			public static Slot Door0_Rear = (Slot)3709893461u;
			public static Slot Door1_Front = (Slot)4056181741u;
			public static Slot Door1_Rear = (Slot)1284345274u;
			public static Slot Upgrade_Front = (Slot)2036919264u;
			public static Slot Upgrade_Rear = (Slot)2051078009u;
		}
		public const float kHorseOffsetEntry = -0.325f;
		public const float kHorseOffsetExit = 1.6f;
		/// <summary>
		/// Delay before a leaf's close animation, passed to AddAlarm in Close. A Sim arriving
		/// inside this window finds the leaf still open and no new open animation is played.
		/// </summary>
		[TunableAttribute]
		[TunableCommentAttribute("The minimum time before a door closes, after being opened (in sim minutes).")]
		private static float kMinimumTimeBeforeClosingDoor = 10f;
		private const string sLocalizationKey = "Gameplay/Abstracts/Door";
		[TunableComment("The default cost of traversing the portal to the path planner."), TunableAttribute]
		private static float kDefaultPortalCost = 1f;
		/// <summary>
		/// Applied by EnablePrivacy. At 100000 the path planner strongly avoids the door but can
		/// still use it.
		/// </summary>
		[TunableComment("The cost during privacy of traversing the portal to the path planner.  To disable doors completely during privacy, set to > 1,000,000.0f."), TunableAttribute]
		private static float kPrivacyPortalCost = 100000f;
		/// <summary>
		/// Holds the same value as the property key that ImportContent and ExportContent use for
		/// mIsNPCDoor.
		/// </summary>
		private const uint kIsNPCDoor = 170425543u;
		/// <summary>
		/// Both upgrade standing slots, front first.
		/// </summary>
		public static readonly Slot[] UpgradeRoutingSlots = new Slot[]{RoutingSlots.Upgrade_Front, RoutingSlots.Upgrade_Rear};
		[TunableComment("The upgrade tuning for changing the doorbell sound of the household."), TunableAttribute]
		private static Handiness.UpgradeTuning kUpgradeDoorbellSoundTuning = new Handiness.UpgradeTuning();
		public static float kCloseDoorClearanceDistance = 2f;
		public static string kBreakDownLockedEffect = "ep2firemanaxe";
		/// <summary>
		/// Parallel to kDoorbellSoundEffects: the key at index i names the sound effect at index i.
		/// Both arrays must keep the same order and length.
		/// </summary>
		private static string[] kDoorbellSoundLocalizationKeys = new string[]
		{
			"DefaultDoorbellSound",
			"DoorbellSims",
			"DoorbellSpooky",
			"DoorbellExpensive",
			"DoorbellComedy"
		};
		public static string[] kDoorbellSoundEffects = new string[]
		{
			"Doorbell_ring",
			"doorbell_ringa",
			"doorbell_ringb",
			"doorbell_ringc",
			"doorbell_ringd"
		};
		/// <summary>
		/// Set by ChangeDoorbellSound for the length of the upgrade. IsFullyBlocked reads it to
		/// shut routing through the door.
		/// </summary>
		public bool IsUpgrading;
		/// <summary>
		/// One list of DoorEvent per event type, all created in the constructor. CanOpen and
		/// CanClose use only the routing-through-door list.
		/// </summary>
		private Dictionary<DoorEvent.tEventType, List<DoorEvent>> mEventListDictionary;
		/// <summary>
		/// Next index handed out by AddEvent. It only grows until ResetEventCounter sets it back to
		/// zero.
		/// </summary>
		private uint mEventCounter;
		/// <summary>
		/// State machine client reused by SacsRequest. It is acquired lazily and dropped on reset.
		/// </summary>
		protected StateMachineClient mSmcDoor;
		/// <summary>
		/// Last cost given to the route system, replayed on load and when build/buy mode exits.
		/// </summary>
		private float mCost;
		/// <summary>
		/// Shared definitions that BuildInteractions and TestInteractions evaluate against this
		/// door. Definitions used only from build/buy or debug menus are added elsewhere.
		/// </summary>
		private static InteractionDefinition[] sInteractionDefinitions = new InteractionDefinition[]
		{
			ChangeDoorbellSound.Singleton,
			CommonDoor.EnterDoor.Singleton,
			SetFrontDoor.Singleton,
			UnsetFrontDoor.Singleton,
			BreakDownDoor.Singleton,
			RingNPCDoor.Singleton,
			VelvetRopesInteractionProxy.Singleton,
			HolidayHouseLights.SetHolidayHouseLights.Singleton,
			HolidayHouseLights.SetHolidayHouseLightsCustom.Singleton
		};
		/// <summary>
		/// Null until the first Open, Close or InitializeDoorOpenStates call. After that it always
		/// has two entries, so only leaf indices 0 and 1 are valid.
		/// </summary>
		protected Door.DoorOpenState[] mDoorOpenStates;
		/// <summary>
		/// When true, CanGoThrough is false and the lot's interactions are not offered through this
		/// door. MakeNPCDoor toggles it together with the lock type.
		/// </summary>
		private bool mIsNPCDoor;
		public VisualEffect DoorEffect;
		public IVelvetRopes VelvetRope;
		/// <summary>
		/// Subclasses report and set the real animated state of a leaf. Open and Close themselves
		/// only drive the state machine.
		/// </summary>
		public abstract Door.tState GetDoorState(uint doorIndex);
		protected abstract bool SetDoorState(uint doorIndex, Door.tState newState);
		/// <summary>
		/// NPC doors cannot be walked through. The flag comes from world builder data, imported
		/// content or MakeNPCDoor.
		/// </summary>
		protected override bool CanGoThrough
		{
			get
			{
				return !mIsNPCDoor;
			}
		}
		public bool IsNPCDoor
		{
			get
			{
				return mIsNPCDoor;
			}
		}
		public float PortalCost
		{
			get
			{
				return mCost;
			}
		}
		public bool HasVelvetRopes
		{
			get
			{
				return VelvetRope != null;
			}
		}
		/// <summary>
		/// Prefixes the door's localization key, so "RecentlyPranked" is looked up as
		/// "Gameplay/Abstracts/Door:RecentlyPranked".
		/// </summary>
		public static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Abstracts/Door" + ":" + name, parameters);
		}
		/// <summary>
		/// Starts at the default portal cost and creates an empty event list for every DoorEvent
		/// type. Later lookups can therefore index the dictionary by any enum value without first
		/// adding a key.
		/// </summary>
		public Door()
		{
			mEventCounter = 0u;
			mCost = kDefaultPortalCost;
			mEventListDictionary = new Dictionary<DoorEvent.tEventType, List<DoorEvent>>();
			foreach (DoorEvent.tEventType type in Enum.GetValues(typeof(DoorEvent.tEventType)))
			{
				mEventListDictionary[type] = new List<DoorEvent>();
			}
		}
		/// <summary>
		/// A new door does not set a cost directly; it asks its lot for a privacy update, which may
		/// then call EnablePrivacy or DisablePrivacy.
		/// </summary>
		public override void OnCreation()
		{
			RecalculatePortalCost();
		}
		/// <summary>
		/// The saved mCost is pushed back to the route system, which does not keep portal costs
		/// across a load.
		/// </summary>
		public override void OnLoad()
		{
			SetPortalCost(mCost);
		}
		/// <summary>
		/// The upgradable component must exist before ChangeDoorbellSound reads Target.Upgradable.
		/// The portal component wires routing to Open and Close. The footprint lock key is
		/// registered under this door's own object id.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();
			base.AddComponent<UpgradableComponent>(new object[0]);
			base.AddComponent<DoorPortalComponent>(new object[0]);
			RoutingFootprintLocking.AddLockKey(ObjectId, RoutingFootprintLocking.LockType.DOORLOCK, ObjectId.mValue);
		}
		/// <summary>
		/// Any visual effect left by a break-in attempt is stopped and released along with the
		/// door.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			StopEffect();
		}
		/// <summary>
		/// The NPC-door flag is kept in world builder data under this door's id, and written back
		/// with false as the default.
		/// </summary>
		public override void LoadWorldBuilderData()
		{
			base.LoadWorldBuilderData();
			WorldBuilderData.Get<bool>(kSystemName, ObjectId, "mIsNPCDoor", ref mIsNPCDoor);
		}
		public override void SaveWorldBuilderData()
		{
			base.SaveWorldBuilderData();
			WorldBuilderData.Set<bool>(kSystemName, ObjectId, "mIsNPCDoor", mIsNPCDoor, false);
		}
		/// <summary>
		/// Reads the NPC flag, links velvet ropes found in the door's rope slot and then asks for a
		/// privacy update. The update runs last so the cost logic sees the imported rope and flag.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			reader.ReadBool(170425543u, out mIsNPCDoor, false);
			IVelvetRopes container = base.GetContainedObject((Slot)2820733094u) as IVelvetRopes;
			if (container != null)
			{
				VelvetRope = container;
			}
			RecalculatePortalCost();
			return result;
		}
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			writer.WriteBool(170425543u, mIsNPCDoor);
			return result;
		}
		/// <summary>
		/// Clearing the client first makes ForceClosed's close requests acquire a fresh state
		/// machine. Clearing it again afterwards means the next Open starts from another newly
		/// acquired client.
		/// </summary>
		protected override void DoReset(GameObject.ResetInformation resetInformation)
		{
			base.DoReset(resetInformation);
			mSmcDoor = null;
			ForceClosed();
			mSmcDoor = null;
		}
		/// <summary>
		/// The contained velvet rope is told about placement before the base placement logic runs;
		/// pickup below follows the same order.
		/// </summary>
		public override void OnHandToolPlacement()
		{
			if (HasVelvetRopes)
			{
				(GetContainedObject((Slot)2820733094u) as IVelvetRopes).OnDoorPlacement();
			}
			base.OnHandToolPlacement();
		}
		public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
		{
			if (HasVelvetRopes)
			{
				(GetContainedObject((Slot)2820733094u) as IVelvetRopes).OnDoorPickup(pickupType);
			}
			base.OnHandToolPickup(pickupType);
		}
		/// <summary>
		/// Any failure other than a reset while acquiring gives null, and SacsRequest then reports
		/// false without animating. A ResetException is rethrown so object resets still unwind. A
		/// client that is acquired gets this door as its "door" actor and starts in the "Enable"
		/// state.
		/// </summary>
		protected virtual StateMachineClient AcquireStateMachineClient()
		{
			StateMachineClient smcDoor = null;
			try
			{
				smcDoor = StateMachineClient.Acquire(ObjectId, "GenericDoor", AnimationPriority.kAPDefault, false);
			}
			catch (ResetException)
			{
				throw;
			}
			catch
			{
				return null;
			}
			if (smcDoor != null)
			{
				smcDoor.UseActorBridgeOrigins = false;
				smcDoor.SetActor("door", this);
				smcDoor.EnterState("door", "Enable");
			}
			return smcDoor;
		}
		public string GetObjectStateMachineName()
		{
			return "GenericDoor";
		}
		/// <summary>
		/// One parameter per leaf controls swing direction. Opening leaf 1 from the Back side sets
		/// "outward1" to YES, while the Front side gives NO.
		/// </summary>
		protected virtual void SetSacsParameters(StateMachineClient smcDoor, uint doorIndex, CommonDoor.tSide doorSide)
		{
			Sims3.SimIFace.Enums.YesOrNo emerging = (doorSide == CommonDoor.tSide.Front) ? Sims3.SimIFace.Enums.YesOrNo.NO : Sims3.SimIFace.Enums.YesOrNo.YES;
			smcDoor.SetParameter("outward" + doorIndex, emerging);
		}
		/// <summary>
		/// Requests the state named by the prefix plus the leaf index, so ("Opened", 0) requests
		/// "Opened0". Returns false only when no client can be acquired.
		/// </summary>
		protected virtual bool SacsRequest(uint doorIndex, CommonDoor.tSide doorSide, string statePrefix)
		{
			if (mSmcDoor == null)
			{
				mSmcDoor = AcquireStateMachineClient();
			}
			if (mSmcDoor != null)
			{
				SetSacsParameters(mSmcDoor, doorIndex, doorSide);
				mSmcDoor.RequestState(false, "door", statePrefix + doorIndex);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Translates a localization key into its sound effect through the parallel arrays.
		/// "DoorbellSpooky" sits at index 2, so it yields "doorbell_ringb". Null, empty or unknown
		/// keys give an empty string.
		/// </summary>
		public static string GetDoorbellSoundFromLocalizationKey(string soundEffectKey)
		{
			if (!string.IsNullOrEmpty(soundEffectKey))
			{
				int soundIndex = Door.IndexOfDoorbellSoundEffectKey(soundEffectKey);
				if (soundIndex >= 0 && soundIndex < kDoorbellSoundEffects.Length)
				{
					return kDoorbellSoundEffects[soundIndex];
				}
			}
			return string.Empty;
		}
		private static int IndexOfDoorbellSoundEffectKey(string soundEffectKey)
		{
			for (int i = 0; i < kDoorbellSoundLocalizationKeys.Length; i++)
			{
				if (kDoorbellSoundLocalizationKeys[i] == soundEffectKey)
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// The household's chosen doorbell sound wins when it is set. Otherwise the first built-in
		/// effect plays. Reactions are broadcast either way.
		/// </summary>
		public void RingBell()
		{
			if (this.LotCurrent != null && this.LotCurrent.Household != null && !string.IsNullOrEmpty(this.LotCurrent.Household.DoorbellSound))
			{
				Audio.StartObjectSound(ObjectId, this.LotCurrent.Household.DoorbellSound, false);
			}
			else if (kDoorbellSoundEffects.Length > 0)
			{
				Audio.StartObjectSound(ObjectId, Door.kDoorbellSoundEffects[0], false);
			}
			this.BroadcastDoorbellEffects();
		}
		/// <summary>
		/// Indoor Sims get a doorbell noise disturbance, pets among the lot's animals react to the
		/// door, and indoor large birds that pass their shared test hear it. A door without a lot
		/// broadcasts nothing.
		/// </summary>
		public void BroadcastDoorbellEffects()
		{
			if (this.LotCurrent != null)
			{

					foreach (Sims3.Gameplay.Actors.Sim sim in this.LotCurrent.GetSims())
					{
						if (!sim.IsOutside)
						{
							ReactToDisturbance.NoiseBroadcastCallback(sim, this, true, ActorSystems.Origin.FromDoorbell, false);
						}
					}
					foreach (Sims3.Gameplay.Actors.Sim sim2 in this.LotCurrent.GetAnimals())
					{
						if (sim2.IsPet)
						{
							sim2.PetReactToDoorbell(this);
						}
					}
					foreach (ILargeBird bird in this.LotCurrent.GetObjects<ILargeBird>())
					{
						if (!bird.IsOutside && bird.SharedBirdTest())
						{
							bird.HeardDoorbell();
						}
					}
				
			}
		}
		/// <summary>
		/// Front door and NPC door settings are offered in build/buy as well as in live mode.
		/// </summary>
		protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
		{
			base.AddBuildBuyInteractions(buildBuyInteractions);
			buildBuyInteractions.Add(SetFrontDoor.Singleton);
			buildBuyInteractions.Add(UnsetFrontDoor.Singleton);
			buildBuyInteractions.Add(MakeNPCDoor.Singleton);
		}
		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(Door.DEBUG_OpenClose.Singleton);
			debugInteractions.Add(Door.DEBUG_SetCost.Singleton);
			debugInteractions.Add(Door.SetFrontDoor.Singleton);
			debugInteractions.Add(Door.DEBUG_UnsetFrontDoor.Singleton);
			debugInteractions.Add(Door.DEBUG_CheckLockStatus.Singleton);
			base.AddDebugInteractions(debugInteractions);
		}
		/// <summary>
		/// Lot debug interactions are merged into the door's list whenever the door sits on a lot.
		/// </summary>
		public override List<InteractionObjectPair> GetAllDebugInteractionsForActor(IActor s)
		{
			List<InteractionObjectPair> results = base.GetAllDebugInteractionsForActor(s);
			if (LotCurrent != null)
			{
				AddDebugInteractionsForObject(s, LotCurrent, ref results);
			}
			return results;
		}
		/// <summary>
		/// Buildable shell doors with a parent pass on their parent's interactions. Other non-NPC
		/// doors on a lot pass on the lot's interactions, as clicking the door of a home would. The
		/// door's own shared definitions are added last through BuildInteractions.
		/// </summary>
		public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
		{
			List<InteractionObjectPair> interactions = base.GetAllInteractionsForActor(s);
			if (this.Parent != null)
			{
				if (this is DoorBuildableShell || this is DoorSingleBuildableShell || this is DoorSlidingBuildableShell)
				{
					AddInteractionsForObject(s, Parent, ref interactions);
				}
				else if (!IsNPCDoor && LotCurrent != null)
				{
					AddInteractionsForObject(s, LotCurrent, ref interactions);
				}
			}
			else if (!IsNPCDoor && LotCurrent != null)
			{
				AddInteractionsForObject(s, LotCurrent, ref interactions);
			}
			return BuildInteractions(s, interactions, sInteractionDefinitions);
		}
		/// <summary>
		/// Mirrors GetAllInteractionsForActor in cheapest-first order: the door's own definitions,
		/// then the base and shell parent, and finally the lot for non-NPC doors. The lot is asked
		/// only when nothing else matched.
		/// </summary>
		public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
		{
			if (TestInteractions(actor, ref parameters, sInteractionDefinitions))
			{
				return true;
			}
			else
			{
				bool hasInteraction = base.HasAnyInteraction(actor, ref parameters);
				if (Parent != null)
				{
					if (this is DoorBuildableShell || this is DoorSingleBuildableShell || this is DoorSlidingBuildableShell)
					{
						hasInteraction |= Parent.HasAnyInteraction(actor, ref parameters);
					}
				}
				if (!hasInteraction)
				{
					if (!IsNPCDoor && LotCurrent != null)
					{
						return LotCurrent.HasAnyInteraction(actor, ref parameters);
					}
				}
				return hasInteraction;
			}
		}
		/// <summary>
		/// Drops the asking Sim's own routing events. It reports false if any other Sim still has
		/// an event on the same leaf, so a leaf stays open while someone else is passing. The
		/// dictionary is walked over a copy because entries are removed during the loop.
		/// </summary>
		protected virtual bool CanClose(uint doorIndex, ObjectGuid simId)
		{
			DoorEvent.tEventType type = DoorEvent.tEventType.EventRoutingThroughDoor;
			if (mEventListDictionary.ContainsKey(type))
			{
				bool isOkToClose = true;
				if (0 < mEventListDictionary[type].Count)
				{
					List<DoorEvent> evList = mEventListDictionary[type];
					DoorEvent[] array = evList.ToArray();
					foreach (DoorEvent ev in array)
					{
						if (simId == ev.SenderObjId)
						{
							mEventListDictionary[type].Remove(ev);
						}
						else
						{
							if (doorIndex == ev.DoorIndex)
							{
								isOkToClose = false;
							}
						}
					}
				}
				return isOkToClose;
			}
			return false;
		}
		/// <summary>
		/// Registers the Sim's routing event for this leaf unless an equal event is already listed.
		/// Either way the door may open, and false is possible only if the event list is missing.
		/// </summary>
		protected virtual bool CanOpen(uint doorIndex, ObjectGuid simId)
		{
			DoorEvent.tEventType type = DoorEvent.tEventType.EventRoutingThroughDoor;
			if (mEventListDictionary.ContainsKey(type))
			{
				DoorEvent ev = new DoorEvent(type, mEventCounter);
				ev.DoorIndex = doorIndex;
				ev.SenderObjId = simId;
				ev.DoorObjId = ObjectId;
				foreach (DoorEvent e in mEventListDictionary[type])
				{
					if (e.IsSameAs(ev))
					{
						return true;
					}
				}
				return AddEvent(ev);
			}
			return false;
		}
		/// <summary>
		/// Both leaf states are created together, even for a door with a single leaf.
		/// </summary>
		protected void InitializeDoorOpenStates()
		{
			if (mDoorOpenStates == null)
			{
				mDoorOpenStates = new Door.DoorOpenState[2];
				mDoorOpenStates[0] = new Door.DoorOpenState();
				mDoorOpenStates[1] = new Door.DoorOpenState();
			}
		}
		/// <summary>
		/// Counts one more lane holding the leaf and cancels any pending close. doorIndex must be 0
		/// or 1.
		/// </summary>
		public virtual bool Open(uint doorIndex, CommonDoor.tSide doorSide)
		{
			InitializeDoorOpenStates();
			mDoorOpenStates[doorIndex].mUseCount++;
			// The open animation plays only on the first holder of a fully closed leaf. If a close
			// alarm is still pending, the leaf never shut, so reopening it is silent and only the
			// alarm is cancelled.
			if (mDoorOpenStates[doorIndex].mUseCount == 1 && mDoorOpenStates[doorIndex].mAlarm == AlarmHandle.kInvalidHandle)
			{
				mDoorOpenStates[doorIndex].mFirstSideOpened = doorSide;
				// When PlayOpenAnimation is false, as BreakDownDoor sets it after the door is
				// kicked open, the animation is skipped once and the flag is restored for later
				// opens.
				if (PlayOpenAnimation)
				{
					SacsRequest(doorIndex, doorSide, "Opened");
				}
				else
				{
					PlayOpenAnimation = true;
				}
			}
			// Runs on every Open, so a second Sim arriving during the close delay keeps the leaf
			// open.
			RemoveAlarm(mDoorOpenStates[doorIndex].mAlarm);
			mDoorOpenStates[doorIndex].mAlarm = AlarmHandle.kInvalidHandle;
			return true;
		}
		/// <summary>
		/// Alarm callback for leaf 0. It plays the close toward the side first opened and marks no
		/// close as pending, so the next Open animates again.
		/// </summary>
		private void CloseDoor0AlarmHandler()
		{
			SacsRequest(0u, mDoorOpenStates[0].mFirstSideOpened, "Closed");
			mDoorOpenStates[0u].mAlarm = AlarmHandle.kInvalidHandle;
		}
		private void CloseDoor1AlarmHandler()
		{
			SacsRequest(1u, mDoorOpenStates[1].mFirstSideOpened, "Closed");
			mDoorOpenStates[1u].mAlarm = AlarmHandle.kInvalidHandle;
		}
		/// <summary>
		/// Lowers the holder count. When it reaches zero, the close is delayed by
		/// kMinimumTimeBeforeClosingDoor minutes instead of played at once. With two Sims through
		/// leaf 0, the count goes 2, 1, 0, and only the last Close schedules the alarm. A Close at
		/// zero does nothing.
		/// </summary>
		public virtual bool Close(uint doorIndex, CommonDoor.tSide doorSide)
		{
			PlayOpenAnimation = true;
			InitializeDoorOpenStates();
			if (mDoorOpenStates[doorIndex].mUseCount > 0)
			{
				mDoorOpenStates[doorIndex].mUseCount--;
				if (mDoorOpenStates[doorIndex].mUseCount == 0)
				{
					// Each leaf has its own handler, so the alarm knows which leaf to close. Any
					// index other than 1 uses the leaf 0 handler.
					AlarmTimerCallback alarmHandler = new AlarmTimerCallback(CloseDoor0AlarmHandler);
					if (doorIndex == 1u)
					{
						alarmHandler = new AlarmTimerCallback(CloseDoor1AlarmHandler);
					}
					mDoorOpenStates[doorIndex].mAlarm = base.AddAlarm(kMinimumTimeBeforeClosingDoor, Sims3.Gameplay.Utilities.TimeUnit.Minutes, alarmHandler, this + "_CloseLane_" + doorIndex, Sims3.Gameplay.Utilities.AlarmType.DeleteOnReset);
				}
			}
			return true;
		}
		/// <summary>
		/// Resets both leaves at once: counts go to zero, pending alarms are removed and both close
		/// animations are requested immediately. A door that was never opened has no states and is
		/// left alone.
		/// </summary>
		protected bool ForceClosed()
		{
			if (mDoorOpenStates != null)
			{
				mDoorOpenStates[0].mUseCount = 0;
				mDoorOpenStates[1].mUseCount = 0;
				RemoveAlarm(mDoorOpenStates[0].mAlarm);
				RemoveAlarm(mDoorOpenStates[1].mAlarm);
				CloseDoor0AlarmHandler();
				CloseDoor1AlarmHandler();
			}
			return true;
		}
		/// <summary>
		/// Both routing hooks here decline and leave the door untouched; subclasses may override
		/// them.
		/// </summary>
		public virtual bool ToOpen(ObjectGuid approachingSim, uint doorIndex, CommonDoor.tSide doorSide)
		{
			return false;
		}
		public virtual bool ToClose(ObjectGuid approachingSim, uint doorIndex, CommonDoor.tSide doorSide)
		{
			return false;
		}
		/// <summary>
		/// DisablePrivacy and EnablePrivacy overwrite mCost as well. The chosen cost therefore
		/// survives a load or a build/buy exit.
		/// </summary>
		public void DisablePrivacy()
		{
			SetPortalCost(kDefaultPortalCost);
		}
		public void EnablePrivacy()
		{
			SetPortalCost(kPrivacyPortalCost);
		}
		/// <summary>
		/// Build/buy edits can change route data, so the stored cost is pushed to the route system
		/// again.
		/// </summary>
		public virtual void OnBuildBuyExit()
		{
			SetPortalCost(mCost);
		}
		/// <summary>
		/// Does nothing for an invalid object or while build/buy mode is on. Otherwise the lot
		/// recomputes privacy, which in turn sets the cost.
		/// </summary>
		public void RecalculatePortalCost()
		{
			if (!Sims3.SimIFace.Objects.IsValid(ObjectId))
			{
				return;
			}
			if (!LotManager.sIsBuildBuyModeOn)
			{
				if (LotCurrent != null)
				{
					LotCurrent.RequestPrivacyUpdate();
				}
			}
		}
		public void SetPortalAgeGenderFlags(CASAgeGenderFlags flags)
		{
			Sims3.SimIFace.Route.SetPortalAgeGenderFlags(this.ObjectId, (uint)flags);
		}
		/// <summary>
		/// Ignored in inventory or with velvet ropes attached; in that case mCost also stays
		/// unchanged. DEBUG_SetCost goes through the same check.
		/// </summary>
		public void SetPortalCost(float cost)
		{
			if (!InInventory && !HasVelvetRopes)
			{
				mCost = cost;
				Sims3.SimIFace.Route.SetPortalCost(ObjectId, cost);
			}
		}
		/// <summary>
		/// Two rooms count as adjacent when any door in the first room connects to the second. A
		/// room with no doors gives false.
		/// </summary>
		public static bool AreRoomsAdjacent(Lot lot, int roomId1, int roomId2)
		{
			List<Door> doors = lot.GetObjectsInRoom<Door>(roomId1);
			foreach (Door door in doors)
			{
				if (door.ConnectsToRoom(roomId2))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Returns every door in the object's room. An object that is null or off any lot gives
		/// null, not an empty list.
		/// </summary>
		public static List<Door> GetDoorsEnclosingObject(IGameObject obj)
		{
			if (obj != null && obj.LotCurrent != null)
			{
				return obj.LotCurrent.GetObjectsInRoom<Door>(obj.RoomId);
			}
			return null;
		}
		/// <summary>
		/// Searches the leaves for a slot on either side. An unmatched slot gives uint.MaxValue.
		/// </summary>
		private uint GetDoorIndexFromSlot(Slot slot)
		{
			int numDoors = GetNumDoors();
			for (uint i = 0u; i < numDoors; i += 1u)
			{
				if (slot == Slots.Hash("RoutingSlot_Door" + i + "_Front") || slot == Slots.Hash("RoutingSlot_Door" + i + "_Rear"))
				{
					return i;
				}
			}
			return uint.MaxValue;
		}
		/// <summary>
		/// Only leaf 0's slots decide the side. Any position not nearest the Front slot counts as
		/// Back.
		/// </summary>
		private CommonDoor.tSide GetDoorSide(Vector3 position)
		{
			Slot[] routingSlots = new Slot[]
			{
				Door.RoutingSlots.Door0_Front,
				Door.RoutingSlots.Door0_Rear
			};
			Slot nearestSlot = this.GetNearestSlot(position, routingSlots);
			if (nearestSlot == Door.RoutingSlots.Door0_Front)
			{
				return CommonDoor.tSide.Front;
			}
			return CommonDoor.tSide.Back;
		}
		/// <summary>
		/// Counts leaves from routing slots. Two slots are set aside and each leaf owns a front and
		/// rear pair, so 4 slots give 1 leaf and 6 give 2. Fewer than 2 slots give 0, and 3 slots
		/// also give 0 through integer division.
		/// </summary>
		public virtual int GetNumDoors()
		{
			int numSlots = this.GetRoutingSlots().Length;
			if (numSlots < 2)
			{
				return 0;
			}
			return (numSlots - 2) / 2;
		}
		/// <summary>
		/// A side whose room id is 0 is the outdoor side, and Front is checked first. If both sides
		/// are rooms, the side facing away from the room the lot connects to outside is used. For
		/// example, with front room 3, back room 5 and connected room 3, the answer is Back. Back
		/// is also the fallback when nothing matches.
		/// </summary>
		public virtual CommonDoor.tSide GetOutdoorSide()
		{
			int frontRoomId = this.GetRoomIdOfDoorSide(CommonDoor.tSide.Front);
			int backRoomId = this.GetRoomIdOfDoorSide(CommonDoor.tSide.Back);
			CommonDoor.tSide outdoorSide = CommonDoor.tSide.Back;
			if (frontRoomId == 0)
			{
				outdoorSide = CommonDoor.tSide.Front;
			}
			else if (backRoomId == 0)
			{
				outdoorSide = CommonDoor.tSide.Back;
			}
			else if (this.LotCurrent != null)
			{
				int connectedRoomId = this.LotCurrent.GetRoomConnectedToOutside(this);
				if (connectedRoomId == frontRoomId)
				{
					outdoorSide = CommonDoor.tSide.Back;
				}
				else if (connectedRoomId == backRoomId)
				{
					outdoorSide = CommonDoor.tSide.Front;
				}
			}
			return outdoorSide;
		}
		/// <summary>
		/// Returns the opposite slot of the same leaf, so leaf 1's Rear gives leaf 1's Front. A
		/// slot from no leaf gives slot 0.
		/// </summary>
		public Slot GetPairedSlot(Slot slot)
		{
			int numDoors = GetNumDoors();
			for (int i = 0; i < numDoors; i++)
			{
				if (slot == Slots.Hash("RoutingSlot_Door" + i + "_Front"))
				{
					return Slots.Hash("RoutingSlot_Door" + i + "_Rear");
				}
				if (slot == Slots.Hash("RoutingSlot_Door" + i + "_Rear"))
				{
					return Sims3.SimIFace.Slots.Hash("RoutingSlot_Door" + i + "_Front");
				}
			}
			return (Slot)0u;
		}
		/// <summary>
		/// Reads the room under leaf 0's slot on the given side; a second leaf is never consulted.
		/// </summary>
		public int GetRoomIdOfDoorSide(CommonDoor.tSide side)
		{
			Slot slot;
			if (side == CommonDoor.tSide.Front)
			{
				slot = Door.RoutingSlots.Door0_Front;
			}
			else
			{
				slot = Door.RoutingSlots.Door0_Rear;
			}
			LotLocation lotLoc = default(LotLocation);
			World.GetLotLocation(this.GetSlotPosition(slot), ref lotLoc);
			return lotLoc.mRoom;
		}
		/// <summary>
		/// Collects one slot per leaf on the requested side, in leaf order. A two-leaf door asked
		/// for Front returns leaf 0 Front then leaf 1 Front, and a door with no leaves returns an
		/// empty list.
		/// </summary>
		public override List<Slot> GetRoutingSlotsOnSide(CommonDoor.tSide side)
		{
			string sideString;
			if (side == CommonDoor.tSide.Front)
			{
				sideString = "_Front";
			}
			else
			{
				sideString = "_Rear";
			}
			List<Slot> routingSlots = new List<Slot>();
			int numDoors = GetNumDoors();
			for (int i = 0; i < numDoors; i++)
			{
				routingSlots.Add(Slots.Hash("RoutingSlot_Door" + i + sideString));
			}
			return routingSlots;
		}
		/// <summary>
		/// Only 0 maps to Front; every other value is Back.
		/// </summary>
		public static CommonDoor.tSide GetSide(uint side)
		{
			if (side == 0u)
			{
				return CommonDoor.tSide.Front;
			}
			return CommonDoor.tSide.Back;
		}
		/// <summary>
		/// Tests the room under the leaf 0 Front slot first, then Rear. When neither matches, the
		/// result is false with side defaulted to Front.
		/// </summary>
		public override bool GetSideOfDoorInRoom(int roomId, out CommonDoor.tSide side)
		{
			LotLocation lotLoc = default(LotLocation);
			World.GetLotLocation(this.GetSlotPosition(Door.RoutingSlots.Door0_Front), ref lotLoc);
			if (lotLoc.mRoom == roomId)
			{
				side = CommonDoor.tSide.Front;
				return true;
			}
			World.GetLotLocation(this.GetSlotPosition(Door.RoutingSlots.Door0_Rear), ref lotLoc);
			if (lotLoc.mRoom == roomId)
			{
				side = CommonDoor.tSide.Back;
				return true;
			}
			side = CommonDoor.tSide.Front;
			return false;
		}
		/// <summary>
		/// Stamps the event with the current counter before incrementing. With the counter at 3,
		/// the event gets index 3 and the counter becomes 4.
		/// </summary>
		public bool AddEvent(DoorEvent ev)
		{
			if (mEventListDictionary.ContainsKey(ev.Type))
			{
				ev.EventIndex = mEventCounter;
				mEventListDictionary[ev.Type].Add(ev);
				mEventCounter += 1u;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Accepts every routing event and records nothing.
		/// </summary>
		public bool AddRoutingEvent(World.DoorRoutingEventArgs evArgs)
		{
			return true;
		}
		/// <summary>
		/// True while any routing-through-door event is still listed, that is, while CanOpen has
		/// registered a Sim that CanClose has not yet cleared.
		/// </summary>
		public bool IsInUse()
		{
			return mEventListDictionary.ContainsKey(DoorEvent.tEventType.EventRoutingThroughDoor) && 0 < mEventListDictionary[DoorEvent.tEventType.EventRoutingThroughDoor].Count;
		}
		public void ResetEventCounter()
		{
			mEventCounter = 0u;
		}
		/// <summary>
		/// Shared gate for all three pranks. The door must be the lot's front door on an occupied
		/// lot the prankster neither lives on nor was greeted on. The lot must be past its prank
		/// cooldown and, when asked, have a resident at home, and the shared prank/trap test must
		/// pass. Only some failures set a tooltip.
		/// </summary>
		public bool GenericPrankTest(Sim prankster, bool requiresResidentAtHome, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Lot lot = this.LotCurrent;
			if (lot != null)
			{
				// Players cannot prank their own lot.
				if (lot == prankster.LotHome || prankster.IsGreetedOnLot(lot))
					return false;
	
				//  Cannot prank a lot that doesn't have a front door.
				Door frontDoor = lot.GetFrontDoor(eFrontDoorType.All);
				if (frontDoor == null || frontDoor != this)
				{
					return false;
				}

				Household household = lot.Household;
				if (household == null)
				{
					// Cannot prank a lot that's not zoned.
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Core/VisitLot:NoOneLivesHere", new object[0]));
					return false;
				}
				// A lot that was never pranked has an invalid time and skips the cooldown.
				// Otherwise fewer elapsed hours than Lot.kPrankCooldownHours blocks the prank.
				float hoursSinceLastPranked = SimClock.ElapsedTime(TimeUnit.Hours, lot.LastTimePranked);
				if (lot.LastTimePranked != DateAndTime.Invalid && hoursSinceLastPranked < Lot.kPrankCooldownHours)
				{
					// Cannot prank a lot that was pranked too recently.
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("RecentlyPranked", new object[0]));
					return false;
				}
				if (requiresResidentAtHome)
				{
					bool householdHome = false;
					foreach (Sim resident in household.Sims)
					{
						if (resident.IsAtHome)
						{
							householdHome = true;
							break;
						}
					}
					if (!householdHome)
					{
						// Cannot prank an abandoned lot.
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("NobodyHome", new object[0]));
						return false;
					}
				}
				if (!BoobyTrapComponent.SharedPrankOrTrapTest(prankster, ref greyedOutTooltipCallback))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only one effect runs at a time, attached to a fixed slot on the door. A second call is
		/// ignored until StopEffect releases the first.
		/// </summary>
		public void StartEffect(string effectName)
		{
			if (this.DoorEffect == null)
			{
				this.DoorEffect = VisualEffect.Create(effectName);
				this.DoorEffect.SetUseBoneParenting(true);
				this.DoorEffect.ParentTo(this, (Slot)3446206465u);
				this.DoorEffect.Start();
			}
		}
		public void StopEffect()
		{
			if (this.DoorEffect != null)
			{
				this.DoorEffect.Stop();
				this.DoorEffect.Dispose();
				this.DoorEffect = null;
			}
		}
		/// <summary>
		/// A residential lot resolves to its front door, and a door resolves to itself. A community
		/// lot, a lot without a front door or any other object gives null, which fails every prank
		/// Test.
		/// </summary>
		public static Door GetFrontDoorFromTarget(GameObject target)
		{
			Lot lot = target as Lot;
			if (lot != null && !lot.IsCommunityLot)
			{
				Door frontDoor = lot.FindFrontDoor();
				if (frontDoor != null)
				{
					return frontDoor;
				}
			}
			Door door = target as Door;
			if (door != null)
			{
				return door;
			}
			return null;
		}
		/// <summary>
		/// Upgrade interaction that changes the household's doorbell sound. Each menu entry is a
		/// Definition carrying one sound key, and the upgrade result decides whether that key's
		/// sound, a bad sound or nothing is stored.
		/// </summary>
		private sealed class ChangeDoorbellSound : Interaction<Sim, Door>, IOutfitChangeInteraction, IInteractionInstance
		{
			private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
			public Sim.SwitchOutfitHelper SwitchOutfitHelper
			{
				get
				{
					return this.mSwitchOutfitHelper;
				}
				// Replacing the helper disposes the previous one. Setting null in Cleanup is
				// therefore enough to release it.
				set
				{
					if (this.mSwitchOutfitHelper == value)
					{
						return;
					}
					if (this.mSwitchOutfitHelper != null)
					{
						this.mSwitchOutfitHelper.Dispose();
					}
					this.mSwitchOutfitHelper = value;
				}
			}
			public override void Cleanup()
			{
				this.SwitchOutfitHelper = null;
				base.Cleanup();
			}
			/// <summary>
			/// Upgrade stages are configured before Run so the upgradable component knows the
			/// doorbell tuning.
			/// </summary>
			public override void ConfigureInteraction()
			{
				base.ConfigureInteraction();
				base.Target.Upgradable.ConfigureStages(this, Door.kUpgradeDoorbellSoundTuning, Upgrade.CustomDoorbellSound);
			}
			/// <summary>
			/// The Sim routes to an upgrade slot and blocks routing through the door while it
			/// works. It then runs the upgrade loop and maps the result to the household's doorbell
			/// sound. Finally it rings the bell so the new sound is heard.
			/// </summary>
			protected override bool Run()
			{
				Slot entry;
				if (!base.Actor.RouteToSlotListAndCheckInUse(base.Target, new Slot[]
				{
					Door.RoutingSlots.Upgrade_Front,
					Door.RoutingSlots.Upgrade_Rear
				}, out entry))
				{
					return false;
				}
				// Set only after the route succeeds and cleared at the very end. A failed route
				// never leaves the door blocked, but an interrupted run before the last line keeps
				// it blocked.
				base.Target.IsUpgrading = true;
				base.StandardEntry();
				Household currentHousehold = base.Target.LotCurrent.Household;
				UpgradableComponent currentUpgradableComponent = base.Target.Upgradable;
				base.Target.Upgradable.CurrentUpgrade = Upgrade.None;
				base.EnterStateMachine("genericdoor", "Enable", new string[]
				{
					"x",
					"door"
				});
				base.AnimateSim("Upgrade");
				currentUpgradableComponent.StartUpgrade(Upgrade.CustomDoorbellSound, this, Door.kUpgradeDoorbellSoundTuning);
				base.BeginCommodityUpdates();
				bool finishedNaturally = base.DoLoop(ExitReason.Default);
				base.EndCommodityUpdates(finishedNaturally);
				base.AnimateSim("Exit");
				UpgradeResult result = currentUpgradableComponent.StopUpgrade(this, Door.kUpgradeDoorbellSoundTuning);
				// Only BadFailure and Success change the sound; any other result keeps the current
				// one.
				if (result == UpgradeResult.BadFailure)
				{
					currentHousehold.DoorbellSound = "doorbell_ring_bad";
				}
				else if (result == UpgradeResult.Success)
				{
					currentHousehold.DoorbellSound = Door.GetDoorbellSoundFromLocalizationKey((this.InteractionDefinition as ChangeDoorbellSound.Definition).SoundEffectKey);
				}
				base.AnimateSim("Exit");
				base.Target.RingBell();
				base.StandardExit();
				base.Target.IsUpgrading = false;
				return true;
			}
			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(ChangeDoorbellSound.kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
			}
			public ChangeDoorbellSound()
			{
			}
			public static readonly InteractionDefinition Singleton = new ChangeDoorbellSound.Definition();
			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_ringbell");
			/// <summary>
			/// One Definition exists per sound key. The shared Singleton has no key and only serves
			/// to create the per-key entries, which are grouped under the "ChangeDoorbellSound"
			/// menu path.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, Door, Door.ChangeDoorbellSound>
			{
				public string SoundEffectKey;
				protected override string GetInteractionName(Sim a, Door target, InteractionObjectPair interaction)
				{
					return Door.LocalizeString(this.SoundEffectKey, new object[0]);
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Door.LocalizeString("ChangeDoorbellSound", new object[0])
					};
				}
				/// <summary>
				/// Offered only on a lot's front door that is not an electronic gate and whose
				/// household does not already use this sound. The door must also connect to room 0.
				/// Choosing the current sound greys out the entry with a tooltip.
				/// </summary>
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is IElectronicGate)
					{
						return false;
					}
					Door frontDoor = target.LotCurrent.FindFrontDoor();
					if (target != frontDoor)
					{
						return false;
					}
					if (target.LotCurrent != null && target.LotCurrent.Household != null)
					{
						if (target.LotCurrent.Household.DoorbellSound != Door.GetDoorbellSoundFromLocalizationKey(this.SoundEffectKey))
						{
							return target.ConnectsToRoom(0);
						}
						greyedOutTooltipCallback = (() => Door.LocalizeString("GreyTooltip_DoorbellSoundIsTheSameAsCurrent", new object[0]));
						return false;
					}
					else
					{
						return false;
					}
				}
				/// <summary>
				/// Expands the one shared definition into five entries, one per key in
				/// kDoorbellSoundLocalizationKeys.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Door target, List<InteractionObjectPair> results)
				{
					for (int i = 0; i < Door.kDoorbellSoundLocalizationKeys.Length; i++)
					{
						results.Add(this.CreateIop(Door.kDoorbellSoundLocalizationKeys[i], target));
					}
				}
				private InteractionObjectPair CreateIop(string soundEffectKey, Door target)
				{
					return new InteractionObjectPair(new ChangeDoorbellSound.Definition(soundEffectKey), target);
				}
				public Definition() 
				{
				}
				private Definition(string soundEffectKey)
				{
					this.SoundEffectKey = soundEffectKey;
				}
			}
		}
		/// <summary>
		/// Makes the target the player-chosen front door of its lot.
		/// </summary>
		private sealed class SetFrontDoor : ImmediateInteraction<Sim, Door>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Door, Door.SetFrontDoor>
			{
				/// <summary>
				/// Rejects doors off a lot, NPC doors and doors in restricted public residential
				/// rooms. Outside edit-in-game mode it also rejects doors marked as never a front
				/// door and doors not on the active Sim's home lot. Beyond that, the door must have
				/// a usable room on side 0, not already be the player front door, and border a room
				/// the lot accepts for a front door.
				/// </summary>
				protected override bool Test(Sim ignored, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.LotCurrent == null)
					{
						return false;
					}
					else if (target.IsNPCDoor)
					{
						return false;
					}
					else if (Sims3.Gameplay.Core.Commands.sRestrictBuildBuyInBuildings && target.IsInPublicResidentialRoom)
					{
						return false;
					}
					else if (target is IAmNotAFrontDoor && !Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
					{
						return false;
					}
					else if (!Sims3.SimIFace.Environment.HasEditInGameModeSwitch && Sim.ActiveActor != null && target.LotCurrent != Sim.ActiveActor.LotHome)
					{
						return false;
					}
					else
					{
						// An adjoining room of 36863 rejects the door, and room 0 rejects it too
						// unless the target is an electronic gate.
						int adjoiningRoom = target.GetAdjoiningRoom(0, default(eRoomDefinition));
						if (adjoiningRoom == 36863 || (adjoiningRoom == 0 && !(target is IElectronicGate)))
						{
							return false;
						}
						Door frontDoor = target.LotCurrent.GetFrontDoor(eFrontDoorType.Player);
						if (frontDoor == target)
						{
							return false;
						}
						int connectedRoomIndex = target.LotCurrent.GetRoomConnectedToOutside(target);
						// The lot's validation returns float.MaxValue for a room it will not
						// accept as a front door.
						if (target.LotCurrent.ValidateRoomForFrontDoor(connectedRoomIndex, target.Level) == float.MaxValue)
						{
							return false;
						}
						else
						{
							return true;
						}
					}
				}
				protected override string GetInteractionName(Sim actor, Door target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/Abstracts/Door/SetFrontDoor:InteractionName", new object[0]);
				}
			}
			public static readonly InteractionDefinition Singleton = new SetFrontDoor.Definition();
			/// <summary>
			/// Run passes true to SetFrontDoor; UnsetFrontDoor clears the player front door with
			/// false.
			/// </summary>
			protected override bool Run()
			{
				return base.Target.LotCurrent.SetFrontDoor(base.Target, eFrontDoorType.Player, true);
			}
		}
		/// <summary>
		/// Offered only on the door that is currently the player front door, under the same
		/// edit-mode and restricted-room rules as SetFrontDoor.
		/// </summary>
		private sealed class UnsetFrontDoor : ImmediateInteraction<Sim, Door>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Door, Door.UnsetFrontDoor>
			{
				protected override bool Test(Sim ignored, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is IAmNotAFrontDoor)
					{
						return false;
					}
					else if (!Sims3.SimIFace.Environment.HasEditInGameModeSwitch && Sim.ActiveActor != null && target.LotCurrent != Sim.ActiveActor.LotHome)
					{
						return false;
					}
					else if (Sims3.Gameplay.Core.Commands.sRestrictBuildBuyInBuildings && target.IsInPublicResidentialRoom)
					{
						return false;
					}
					else
					{
						Door frontDoor = target.LotCurrent.GetFrontDoor(eFrontDoorType.Player);
						if (frontDoor == target)
						{
							return true;
						}
						return false;
					}
				}
				protected override string GetInteractionName(Sim actor, Door target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/Abstracts/Door/UnsetFrontDoor:InteractionName", new object[0]);
				}
			}
			public static readonly InteractionDefinition Singleton = new UnsetFrontDoor.Definition();
			protected override bool Run()
			{
				base.Target.LotCurrent.SetFrontDoor(null, eFrontDoorType.Player, false);
				return true;
			}
		}
		/// <summary>
		/// Firefighter interaction that kicks a locked door open, or fails after a set time and
		/// leaves an effect on the door.
		/// </summary>
		public class BreakDownDoor : Interaction<Sim, Door>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Door, Door.BreakDownDoor>, Controllers.IUsableDuringFire
			{
				/// <summary>
				/// Hidden on doors that forbid breaking, doors touching a hidden room and
				/// VIP-locked doors. It is greyed out while major window fires burn, and otherwise
				/// it is available only on locked doors to an active firefighter.
				/// </summary>
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Lot lot = target.LotCurrent;
					if (target is IBreakDoorNotAllowed)
						return false;

					int[] array = target.GetRoomConnections();
					// check to see if this door connects to a hidden room.  if so, dont show the break door option
					foreach (int roomIndex in array)
					{
						if (lot.IsRoomHidden(roomIndex))
						{
							return false;
						}
					}
					if (lot.FireManager.HasMajorWindowFires())
					{
						greyedOutTooltipCallback = delegate
						{
							return Localization.LocalizeString("Gameplay/Abstracts/Door/BreakDownDoor:ExtinguishWindowFiresFirst", new object[0]);
						};
						return false;
					}
					if (target.LockType == CommonDoor.tLock.VIPRoom)
						return false;

					// The lock test comes after the fire check, so the fire tooltip can appear
					// even on an unlocked door.
					if (target.IsLocked)
						return a.IsActiveFirefighter;
					return false;
				}
			}
			[TunableComment("Range:  float  Description:  Min and Max Time sim needs to break down door"), TunableAttribute]
			private static float[] kMinMaxTimeToBreakDownDoor = new float[]
			{
				15f,
				30f
			};
			[TunableComment("Range:  float  Description:  Num minutes taken off for each athletic skill sim has"), TunableAttribute]
			private static float kAthleticSkillDecrement = 2f;
			[TunableComment("Range:  1-100  Description:  Chance Sim will fail at kicking door"), TunableAttribute]
			private static float kChanceSimWillFail = 20f;
			[TunableComment("Range:  int  Description:  Skill Level in which sim cannot fail"), TunableAttribute]
			private static int kAthleticSkillMaxFail = 4;
			[TunableAttribute, TunableComment("Range:  float  Description:  Minutes until sim fails door kick.")]
			private static float kMinutesTillFail = 15f;
			private float mTimeToCompletion;
			/// <summary>
			/// Runs to an upgrade slot and, if the door is locked, picks a kicking time. The loop
			/// then ends on time through LoopDel, and a loop that reached its time plays success or
			/// failure, while an interruption plays Stop. An unlocked door skips all of this and
			/// returns false.
			/// </summary>
			protected override bool Run()
			{
				base.RequestWalkStyle(Sim.WalkStyle.Run);
				Slot entry;
				if (!base.Actor.RouteToSlotListAndCheckInUse(base.Target, new Slot[]
				{
					Door.RoutingSlots.Upgrade_Front,
					Door.RoutingSlots.Upgrade_Rear
				}, out entry))
				{
					base.UnrequestWalkStyle(Sim.WalkStyle.Run);
					return false;
				}
				base.UnrequestWalkStyle(Sim.WalkStyle.Run);
				bool finishedNaturally = false;
				// The lock is checked again after routing, since it may have changed on the way.
				if (base.Target.IsLocked)
				{
					bool kHateItAndGetHurt = false;
					int athleticLevel = base.Actor.SkillManager.GetSkillLevel(SkillNames.Athletic);
					// Below athletic level kAthleticSkillMaxFail the Sim fails with
					// kChanceSimWillFail percent chance and gives up after kMinutesTillFail
					// minutes. At or above that level the Sim never fails.
					if (athleticLevel < kAthleticSkillMaxFail && RandomUtil.RandomChance(kChanceSimWillFail))
					{
						mTimeToCompletion = kMinutesTillFail;
						kHateItAndGetHurt = true;
					}
					else
					{
						// The base time is random between the two tunables and shortened by
						// kAthleticSkillDecrement per athletic level. A random 20 at level 3 gives
						// 20 - 2 * 3 = 14 minutes. The time can drop to zero or below, and LoopDel
						// then ends the loop on its first check.
						mTimeToCompletion = RandomUtil.GetFloat(kMinMaxTimeToBreakDownDoor[0], kMinMaxTimeToBreakDownDoor[1]);
						mTimeToCompletion -= kAthleticSkillDecrement * athleticLevel;
					}
					base.StandardEntry();
					base.BeginCommodityUpdates();
					bool isDoubleDoor = base.Target is DoorDouble;
					base.Target.StopEffect();
					base.EnterStateMachine("breakOpenDoor", "Enter", new string[]
					{
						"x",
						isDoubleDoor ? "doubleDoor" : "singleDoor"
					});
					base.mCurrentStateMachine.SetParameter("usingFrontSlot", entry == Door.RoutingSlots.Upgrade_Front);
					base.mCurrentStateMachine.SetParameter("isDoubleDoor", isDoubleDoor);
					base.AnimateSim("Loop");
					// LoopDel adds ExitReason.Finished once the loop has run mTimeToCompletion
					// minutes; the check below tells that apart from an interruption.
					finishedNaturally = base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.LoopDel), null);
					if (base.Actor.HasExitReason(ExitReason.Finished))
					{
						if (kHateItAndGetHurt)
						{
							base.Target.StartEffect(Door.kBreakDownLockedEffect);
							base.AnimateSim("Fail");
						}
						else
						{
							base.AnimateSim("Success");
							base.Target.SetLockType(CommonDoor.tLock.Anybody);
							base.Target.PlayOpenAnimation = false;
							// The lock is opened and the open animation skipped, since the kick
							// already shows the door opening. Exit reasons are cleared for the
							// walk through and then restored, so Finished is still set when the
							// interaction ends.
							ExitReason exitReason = base.Actor.ExitReason;
							base.Actor.ClearExitReasons();
							base.Target.RouteThroughDoor(base.Actor);
							base.Actor.AddExitReason(exitReason);
							base.Target.AddToUseList(base.Actor);
						}
					}
					else
					{
						base.Target.StartEffect(Door.kBreakDownLockedEffect);
						base.AnimateSim("Stop");
					}
					base.EndCommodityUpdates(finishedNaturally);
					base.StandardExit();
				}
				// Returns false when the door was not locked or the loop was interrupted.
				return finishedNaturally;
			}
			/// <summary>
			/// mLifeTime is the loop's elapsed time, compared in minutes against the chosen
			/// completion time.
			/// </summary>
			public void LoopDel(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime >= this.mTimeToCompletion)
				{
					base.Actor.AddExitReason(ExitReason.Finished);
				}
			}
			public static readonly InteractionDefinition Singleton = new BreakDownDoor.Definition();
		}
		/// <summary>
		/// Toggles a door between an NPC door and a normal one.
		/// </summary>
		private sealed class MakeNPCDoor : ImmediateInteraction<Sim, Door>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Door, Door.MakeNPCDoor>
			{
				protected override bool Test(Sim ignored, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Lot currentLot = target.LotCurrent;
					if (currentLot == null)
					{
						return false;
					}
					if (target is IAmNotAFrontDoor && !Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
					{
						return false;
					}
					Door frontDoor = currentLot.GetFrontDoor(eFrontDoorType.All);
					if (frontDoor == target)
					{
						return false;
					}
					// Only residential lots that have both public room markers and hidden room
					// markers qualify; any other lot gives false.
					if (currentLot.IsResidentialLot)
					{
						List<int> roomsWithPublicTag = new List<int>();
						List<int> privateRooms = new List<int>();
						PublicRoomMarker[] objects = currentLot.GetObjects<PublicRoomMarker>();
						if (objects.Length > 0)
						{
							HiddenRoomMarker[] hiddenRooms = currentLot.GetObjects<HiddenRoomMarker>();
							if (hiddenRooms.Length > 0)
							{
								foreach (HiddenRoomMarker hiddenRoom in hiddenRooms)
								{
									privateRooms.Add(hiddenRoom.RoomId);
								}
								// Room 0 is always put in the private list, so an exterior door
								// can qualify.
								privateRooms.Add(0);
								PublicRoomMarker[] array = objects;
								for (int i = 0; i < array.Length; i++)
								{
									PublicRoomMarker publicMarker = array[i];
									int roomId = publicMarker.RoomId;
									if (!privateRooms.Contains(roomId))
									{
										roomsWithPublicTag.Add(publicMarker.RoomId);
									}
								}
								int[] roomConnections = target.GetRoomConnections();
								// The door must join exactly one public room and exactly one
								// private room. With connections [2, 0], public room 2 and private
								// room 0, both comparisons differ and the door qualifies. Two
								// public rooms fail the first comparison.
								return roomsWithPublicTag.Contains(roomConnections[0]) != roomsWithPublicTag.Contains(roomConnections[1]) && privateRooms.Contains(roomConnections[0]) != privateRooms.Contains(roomConnections[1]);
							}
						}
					}
					return false;
				}
				protected override string GetInteractionName(Sim actor, Door target, InteractionObjectPair iop)
				{
					if (!target.mIsNPCDoor)
					{
						return Door.MakeNPCDoor.LocalizeString("MakeNPCDoor", new object[0]);
					}
					return Door.MakeNPCDoor.LocalizeString("UnmakeNPCDoor", new object[0]);
				}
			}
			private const string sLocalizationKey = "Gameplay/Abstracts/Door/MakeNPCDoor";
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Abstracts/Door/MakeNPCDoor" + ":" + name, parameters);
			}
			public static readonly InteractionDefinition Singleton = new MakeNPCDoor.Definition();
			/// <summary>
			/// Making a door an NPC door locks it to Nobody; unmaking it unlocks it for Anybody.
			/// </summary>
			protected override bool Run()
			{
				if (base.Target.mIsNPCDoor)
				{
					base.Target.SetLockType(CommonDoor.tLock.Anybody);
					base.Target.mIsNPCDoor = false;
				}
				else
				{
					base.Target.SetLockType(CommonDoor.tLock.Nobody);
					base.Target.mIsNPCDoor = true;
				}
				return true;
			}
		}
		/// <summary>
		/// Rings an NPC residence's door and brings out one resident not yet in the world to greet
		/// the visitor.
		/// </summary>
		public class RingNPCDoor : Interaction<Sim, Door>
		{
			private sealed class Definition : InteractionDefinition<Sim, Door, Door.RingNPCDoor>
			{
				/// <summary>
				/// Passes when the door's NPC resident, a single SimDescription or a whole
				/// household, has someone not yet in the world who may answer. That means a
				/// non-child, or a child when the visitor is a child. A household with only younger
				/// members left greys out with "NobodyOldEnough"; otherwise the tooltip is
				/// "NobodyHome".
				/// </summary>
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Lot lot = target.LotCurrent;
					object associatedNPCResident = lot.GetAssociatedNPCResident(target);
					if (associatedNPCResident == null)
					{
						if (target.IsNPCDoor)
						{
							greyedOutTooltipCallback = delegate
							{
								return Localization.LocalizeString("Gameplay/Core/VisitLot:NoOneLivesHere", new object[0]);
							};
						}
						return false;
					}
					bool isYoung = a.SimDescription.Child;
					List<SimDescription> targetSims = null;
					SimDescription targetSim = associatedNPCResident as SimDescription;
					if (targetSim != null)
					{
						targetSims = new List<SimDescription>();
						targetSims.Add(targetSim);
					}
					else
					{
						Household targetHousehold = associatedNPCResident as Household;
						if (targetHousehold != null)
						{
							targetSims = targetHousehold.SimDescriptions;
						}
					}
					if (targetSims != null)
					{
						bool hasAdult = false;
						// Members already in the world are skipped.
						foreach (SimDescription desc in targetSims)
						{
							if (desc.CreatedSim == null)
							{
								if (desc.Child && isYoung)
								{
									return true;
								}
								else if (desc.ChildOrBelow)
								{
									hasAdult = true;
								}
								else
								{
									return true;
								}
							}
						}
						// Despite its name, hasAdult is set only when an eligible member is a
						// child or younger who cannot answer this visitor.
						if (hasAdult)
						{
							greyedOutTooltipCallback = delegate
							{
								return Door.RingNPCDoor.LocalizeString("NobodyOldEnough", new object[0]);
							};
						}
						else
						{
							greyedOutTooltipCallback = delegate
							{
								return Door.RingNPCDoor.LocalizeString("NobodyHome", new object[0]);
							};
						}
						return false;
					}
					return false;
				}
			}
			private const string sLocalizationKey = "Gameplay/Abstracts/Door/RingNPCDoor";
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Abstracts/Door/RingNPCDoor" + ":" + name, parameters);
			}
			/// <summary>
			/// Routes to the lot, then to any leaf slot on either side. It rings on animation event
			/// 1001 and steps back, then spawns a random eligible resident and queues a greeting
			/// social toward the visitor. The result is whether the step-back route was planned,
			/// even when a resident appears.
			/// </summary>
			protected override bool Run()
			{
				Lot lot = base.Target.LotCurrent;
				bool success = false;
				// The mailbox route is tried first without route-fail feedback. If it is missing,
				// fails or ends off the lot, a general lot route is the fallback, and failure of
				// both sets FailedToStart.
				if (base.Actor.LotCurrent != lot)
				{
					Route r = null;
					lot.RouteToMailbox(base.Actor, Lot.kMailboxRouteMin, Lot.kMailboxRouteMax, ref r, false);
					if (r != null)
					{
						r.DoRouteFail = false;
					}
					if (r == null || (!base.Actor.DoRoute(r) || base.Actor.LotCurrent != lot))
					{
						r = base.Actor.CreateRoute();
						lot.PlanToLotEx(r);
						if (!base.Actor.DoRoute(r) || base.Actor.LotCurrent != lot)
						{
							base.Actor.AddExitReason(ExitReason.FailedToStart);
							return false;
						}
					}
				}
				// Front slots come first, followed by Back slots, so the Sim may ring from
				// whichever reachable slot is closest.
				List<Slot> entryList = base.Target.GetRoutingSlotsOnSide(CommonDoor.tSide.Front);
				foreach (Slot slot in base.Target.GetRoutingSlotsOnSide(CommonDoor.tSide.Back))
				{
					entryList.Add(slot);
				}
				Slot entry;
				if (!base.Actor.RouteToSlotListAndCheckInUse(base.Target, entryList.ToArray(), out entry))
				{
					base.Actor.AddExitReason(ExitReason.FailedToStart);
					return false;
				}
				base.BeginCommodityUpdates();
				base.EnterStateMachine("ringDoorbell", "Enter", new string[]
				{
					"x"
				});
				// The bell rings on the animation event rather than when the state machine starts,
				// so the sound matches the button press.
				base.AddOneShotScriptEventHandler(1001u, new SacsEventHandler(this.RingBell));
				base.AnimateSim("Exit");
				base.EndCommodityUpdates(true);
				Door door = base.Target;
				// Middle is the point between leaf 0's two slots. Back points from that middle
				// toward the Sim, for example middle (0,0,0) and Sim at (0,0,2) give (0,0,2), so
				// the Sim steps back on its own side of the door.
				Vector3 middle = (door.GetPositionOfSlot(Door.RoutingSlots.Door0_Front) + door.GetPositionOfSlot(Door.RoutingSlots.Door0_Rear)) * 0.5f;
				Vector3 back = -(middle - base.Actor.Position);
				Route route = base.Actor.CreateRoute();
				// The stand-back point is kept inside the Sim's current room and at least one unit
				// beyond the usual minimum stand-back distance.
				route.PlanToPointRadialRange(middle, Sim.MinStandBackFromDoorDistance + 1f, Sim.MaxStandBackFromDoorDistance, back, Lot.ConeAngleWhenRoutingToDoor, RouteDistancePreference.PreferNearestToDestination, RouteOrientationPreference.DontCare, door.LotCurrent.LotId, new int[]
				{
					base.Actor.RoomId
				});
				success = route.PlanResult.Succeeded();
				if (success)
				{
					base.Actor.DoRoute(route);
				}
				base.Actor.RouteTurnToFace(door.Position);
				List<SimDescription> simsToCreate = new List<SimDescription>();
				object associatedNPCResident = lot.GetAssociatedNPCResident(base.Target);
				if (associatedNPCResident == null)
				{
					return false;
				}
				// A single resident must be human. Household members follow the same age rule as
				// Test but without a species check.
				SimDescription targetSim = associatedNPCResident as SimDescription;
				if (targetSim != null)
				{
					if (targetSim.CreatedSim == null && targetSim.IsHuman)
					{
						simsToCreate.Add(targetSim);
					}
				}
				else
				{
					Household targetHousehold = associatedNPCResident as Household;
					if (targetHousehold != null)
					{
						bool isChild = base.Actor.SimDescription.Child;
						foreach (SimDescription desc in targetHousehold.SimDescriptions)
						{
							if (desc.CreatedSim == null)
							{
								if (desc.Child && isChild)
								{
									simsToCreate.Add(desc);
								}
								else if (!desc.ChildOrBelow)
								{
									simsToCreate.Add(desc);
								}
							}
						}
					}
				}
				if (simsToCreate.Count == 0)
				{
					return false;
				}
				// One eligible resident is chosen at random and created on the lot with socials
				// shown and motives decaying.
				SimDescription randomObjectFromList = RandomUtil.GetRandomObjectFromList<SimDescription>(simsToCreate);
				randomObjectFromList.Instantiate(lot);
				randomObjectFromList.ShowSocialsOnSim = true;
				randomObjectFromList.MotivesDontDecay = false;
				Sim createdSim = randomObjectFromList.CreatedSim;
				if (createdSim != null)
				{
					// A resident in sleepwear or swimwear is changed to everyday clothes before
					// coming out.
					if (createdSim.CurrentOutfitCategory == OutfitCategories.Sleepwear || createdSim.CurrentOutfitCategory == OutfitCategories.Swimwear)
					{
						createdSim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
					}
					SocialInteractionA.Definition definition = null;
					if (createdSim.IsEP11Bot)
					{
						definition = new SocialInteractionA.Definition("Robot Scan", new string[0], null, false);
					}
					else
					{
						definition = new SocialInteractionA.Definition("Chat", new string[0], null, false);
					}
					InteractionInstance socialJuggleInteractionForSimOrDefault = definition.CreateInstance(base.Actor, createdSim, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, true);
					// If the social cannot be created, the resident instead routes to the visitor
					// with the same required priority.
					if (socialJuggleInteractionForSimOrDefault == null)
					{
						socialJuggleInteractionForSimOrDefault = Sims3.Gameplay.Objects.Electronics.Callbox.RouteToSim.Singleton.CreateInstance(base.Actor, createdSim, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, true);
					}
					createdSim.InteractionQueue.AddNext(socialJuggleInteractionForSimOrDefault);
				}
				EventTracker.SendEvent(EventTypeId.kVisitLot, base.Actor, door);
				base.Actor.LastVisitedSomeone = SimClock.CurrentTime();
				// kVisitLot and the visit time are recorded even when the step-back route failed.
				return success;
			}
			private void RingBell(StateMachineClient sender, IEvent evt)
			{
				base.Target.RingBell();
			}
			public static readonly InteractionDefinition Singleton = new RingNPCDoor.Definition();
		}
		/// <summary>
		/// Base reaction for a prank target: route to the front door, run the subclass's
		/// PostRouteBehavior, then end the prankster's interaction. A failed route cancels the
		/// prankster. Success adds Finished, which the pranks read as success.
		/// </summary>
		public class PrankReaction : Interaction<Sim, Door>
		{
			public Sim Prankster;
			protected override bool Run()
			{
				Route route = base.Actor.CreateRoute();
				if (!base.Target.LotCurrent.RouteToDoor(base.Target, base.Actor, Sim.MinStandBackFromDoorDistance, Sim.MaxStandBackFromDoorDistance, ref base.Target, true, ref route, true, true, null, float.MaxValue))
				{
					if (Prankster != null)
					{
						Prankster.AddExitReason(ExitReason.CanceledByScript);
					}
					return false;
				}
				PostRouteBehavior();
				if (Prankster != null)
				{
					// Prank interactions check HasExitReason(ExitReason.Finished) after their
					// timed loop, so this marks the prank as successful and cuts the giggle short.
					Prankster.AddExitReason(ExitReason.Finished);
				}
				return true;
			}
			public virtual void PostRouteBehavior()
			{
			}
		}
		/// <summary>
		/// Reaction to a doorbell ditch: the Sim looks confused at the door and walks back inside
		/// through it.
		/// </summary>
		public sealed class PrankReactionDoorbellDitch : PrankReaction
		{
			public sealed class Definition : InteractionDefinition<Sim, Door, Door.PrankReactionDoorbellDitch>
			{
				private bool mReactingToBird;
				public Definition()
				{
					this.mReactingToBird = false;
				}
				public Definition(bool fromBird)
				{
					this.mReactingToBird = fromBird;
				}
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
				/// <summary>
				/// Created with fromBird set, the entry is named as a bird answering the door;
				/// otherwise it uses the default name.
				/// </summary>
				protected override string GetInteractionName(Sim actor, Door target, InteractionObjectPair iop)
				{
					if (!this.mReactingToBird)
					{
						return base.GetInteractionName(actor, target, iop);
					}
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/MinorPets/Bird:AnswerDoor", new object[0]);
				}
			}
			public static readonly InteractionDefinition Singleton = new Door.PrankReactionDoorbellDitch.Definition();
			public override void PostRouteBehavior()
			{
				base.EnterStateMachine("DoorbellDitch", "Enter", new string[]
				{
					"x"
				});
				ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("hud_interactions_contemplate");
				balloonData.mPriority = ThoughtBalloonPriority.Medium;
				balloonData.mCoolDown = ThoughtBalloonCooldown.Medium;
				base.Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
				base.AnimateSim("Look Confused");
				base.AnimateSim("Exit");
				base.Target.RouteThroughDoor(base.Actor);
			}
		}
		/// <summary>
		/// Reaction to a flaming bag: the Sim runs to the bag and stomps it out, losing hygiene and
		/// gaining the Smelly buff.
		/// </summary>
		private sealed class PrankReactionFlamingBag : PrankReaction
		{
			private sealed class Definition : InteractionDefinition<Sim, Door, PrankReactionFlamingBag>
			{
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			[TunableAttribute, TunableComment("The amount of hygiene a Sim will lose from stomping on the flaming bag.")]
			private static int kFlamingBagHygieneLoss = 50;
			public static readonly InteractionDefinition Singleton = new PrankReactionFlamingBag.Definition();
			public FlamingBag Bag;
			/// <summary>
			/// Animation event 102 swaps the bag to its smashed look and puts out the fire partway
			/// through the stomp. StopFlamingBag then ends the bag's own behaviour once the
			/// animation is done.
			/// </summary>
			public override void PostRouteBehavior()
			{
				base.RequestWalkStyle(Sim.WalkStyle.Run);
				base.Actor.RouteToObjectRadialRange(this.Bag, 0.2f, 0.25f);
				base.EnterStateMachine("FlamingBag", "Enter", new string[]
				{
					"x"
				});
				// Registered before any animation plays, so the stomp event cannot be missed.
				base.AddOneShotScriptEventHandler(102u, new SacsEventHandler(this.EventCallbackSetSmashedState));
				if (base.Actor.TraitManager.HasAnyElement(new TraitNames[]
				{
					TraitNames.Coward,
					TraitNames.Loser,
					TraitNames.Childish
				}))
				{
					base.AnimateSim("Panic");
				}
				base.AnimateSim("Stomp");
				base.AnimateSim("Exit");
				base.Actor.Motives.ChangeValue(CommodityKind.Hygiene, (float)(-(float)Door.PrankReactionFlamingBag.kFlamingBagHygieneLoss));
				base.Actor.BuffManager.AddElement(BuffNames.Smelly, Origin.FromPrankFlamingBag);
				this.Bag.StopFlamingBag();
			}
			/// <summary>
			/// Runs from the stomp animation event; the geometry change and the fire shutdown
			/// happen together.
			/// </summary>
			private void EventCallbackSetSmashedState(StateMachineClient sender, IEvent evt)
			{
				this.Bag.SetGeometryState("smashed");
				this.Bag.TurnOffFire();
			}
		}
		/// <summary>
		/// Reaction to egg throwing. If the thrower is still at it on this lot, the Sim catches
		/// them, stops the prank and may call the police.
		/// </summary>
		private sealed class PrankReactionThrowingEggs : Door.PrankReaction
		{
			[TunableAttribute, TunableComment("The chance a rebellious Sim will get the police called on them when a Sim yells at them for throwing eggs (it always happens for other Sims).")]
			private static int kThrowingEggsRebelliousPoliceChance = 30;
			public static readonly InteractionDefinition Singleton = new Door.PrankReactionThrowingEggs.Definition();
			private sealed class Definition : InteractionDefinition<Sim, Door, Door.PrankReactionThrowingEggs>
			{
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			public override void PostRouteBehavior()
			{
				// The prank counts as in progress only while the prankster's current interaction
				// is egg throwing and the prankster is still on the door's lot.
				Door.PrankThrowingEggs prankThrowingEggs = base.Prankster.CurrentInteraction as Door.PrankThrowingEggs;
				bool isPrankInProgress = prankThrowingEggs != null && base.Prankster.LotCurrent == base.Target.LotCurrent;
				base.EnterStateMachine("ThrowEggs", "Enter", new string[]
				{
					"x"
				});
				if (isPrankInProgress)
				{
					ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(base.Prankster.GetThumbnailKey());
					balloonData.mPriority = ThoughtBalloonPriority.Medium;
					balloonData.mCoolDown = ThoughtBalloonCooldown.Medium;
					balloonData.BalloonType = ThoughtBalloonTypes.kScreamBalloon;

					base.Actor.ThoughtBalloonManager.ShowBalloon(balloonData);

					prankThrowingEggs.GotCaught = true;
					base.Prankster.AddExitReason(ExitReason.CanceledByScript);
					base.Actor.RouteTurnToFace(base.Prankster.Position);
					// Police may be called for any non-rebellious prankster, and for a rebellious
					// one only with kThrowingEggsRebelliousPoliceChance percent chance. They are
					// still not called if the two are friends or romantic.
					if (!base.Prankster.HasTrait(TraitNames.Rebellious) || (base.Prankster.HasTrait(TraitNames.Rebellious) && RandomUtil.RandomChance(Door.PrankReactionThrowingEggs.kThrowingEggsRebelliousPoliceChance)))
					{
						Relationship relationship = Relationship.Get(base.Actor, base.Prankster, false);
						if (relationship == null || !relationship.AreFriendsOrRomantic())
						{
							Police instance = Police.Instance;
							if (instance != null)
							{
								instance.MakeServiceRequest(base.Prankster.LotCurrent, true, base.Prankster.ObjectId, true);
							}
						}
					}
				}
				base.AnimateSim("Yell At Thrower");
				base.AnimateSim("Exit");
				base.Target.RouteThroughDoor(base.Actor);
			}
		}
		/// <summary>
		/// Doorbell ditch prank: sneak to the outdoor side of the front door, ring, run off and
		/// watch. It succeeds if a resident is sent out to check and the giggle loop finishes.
		/// </summary>
		public class PrankDoorbellDitch : Interaction<Sim, GameObject>
		{
			private sealed class Definition : InteractionDefinition<Sim, GameObject, Door.PrankDoorbellDitch>
			{
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Door frontDoor = Door.GetFrontDoorFromTarget(target);
					return frontDoor != null && frontDoor.GenericPrankTest(a, true, ref greyedOutTooltipCallback);
				}
			}
			[TunableComment("The min distance the Sim will try to wander from the door after ringing the doorbell."), TunableAttribute]
			private static float kMinWanderDistance = 5f;
			[TunableAttribute, TunableComment("The max distance the Sim will try to wander from the door after ringing the doorbell.")]
			private static float kMaxWanderDistance = 10f;
			[TunableComment("The max amount of time a Sim will giggle after they rang they doorbell and ran away.  Note this should be long enough to provide enough time for the Prankee to route outside and look around.  Also, once they Prankee reacts the Prankster will stop giggleing regardless if the max time was reached."), TunableAttribute]
			private static float kGiggleDuration = 15f;
			public static readonly InteractionDefinition Singleton = new Door.PrankDoorbellDitch.Definition();
			private Door mFrontDoor;
			/// <summary>
			/// The door is resolved once and cached, so the ring callback uses the same door.
			/// </summary>
			protected override bool Run()
			{
				if (this.mFrontDoor == null)
				{
					this.mFrontDoor = Door.GetFrontDoorFromTarget(base.Target);
					if (this.mFrontDoor == null)
					{
						return false;
					}
				}
				Lot currentLot = this.mFrontDoor.LotCurrent;
				if (base.Actor.LotCurrent != currentLot && !base.Actor.RouteToLot(currentLot.LotId))
				{
					return false;
				}
				List<Slot> entryList = null;
				// Entry slots come from the outdoor side, so the prankster rings from outside.
				CommonDoor.tSide outdoorSide = this.mFrontDoor.GetOutdoorSide();
				if (outdoorSide == CommonDoor.tSide.Front)
				{
					entryList = this.mFrontDoor.GetRoutingSlotsOnSide(CommonDoor.tSide.Front);
				}
				else
				{
					entryList = this.mFrontDoor.GetRoutingSlotsOnSide(CommonDoor.tSide.Back);
				}
				base.RequestWalkStyle(Sim.WalkStyle.Sneak);
				Slot entry;
				if (!base.Actor.RouteToSlotListAndCheckInUse(this.mFrontDoor, entryList.ToArray(), out entry))
				{
					return false;
				}
				base.EnterStateMachine("DoorbellDitch", "Enter", new string[]
				{
					"x"
				});
				base.AddOneShotScriptEventHandler(1001u, new SacsEventHandler(this.RingBell));
				base.AnimateSim("Giggle");
				base.AnimateSim("Ring Doorbell");
				base.UnrequestWalkStyle(Sim.WalkStyle.Sneak);
				base.RequestWalkStyle(Sim.WalkStyle.Run);
				base.Actor.Wander(Door.PrankDoorbellDitch.kMinWanderDistance, Door.PrankDoorbellDitch.kMaxWanderDistance, true, RouteDistancePreference.PreferFartherFromDestination, false);
				base.Actor.RouteTurnToFace(this.mFrontDoor.Position);
				// Every household member at home can be chosen as the one who answers.
				List<Sim> potentialPrankees = new List<Sim>();
				foreach (Sim sim in currentLot.Household.Sims)
				{
					if (sim.IsAtHome)
					{
						potentialPrankees.Add(sim);
					}
				}
				Sim randomObjectFromList = RandomUtil.GetRandomObjectFromList<Sim>(potentialPrankees);
				if (randomObjectFromList != null)
				{
					Door.PrankReactionDoorbellDitch reaction = Door.PrankReactionDoorbellDitch.Singleton.CreateInstance(this.mFrontDoor, randomObjectFromList, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Door.PrankReactionDoorbellDitch;
					reaction.Prankster = base.Actor;
					// Only a queued reaction leads to the giggle or hide wait. If nobody is home
					// or the reaction cannot be queued, the prank exits with no success buffs and
					// no cooldown.
					if (randomObjectFromList.InteractionQueue.AddNext(reaction))
					{
						if (RandomUtil.CoinFlip())
						{
							base.AnimateSim("Giggle");
						}
						else
						{
							base.AnimateSim("Hide");
						}
						// Success comes either from waiting out kGiggleDuration or from the
						// reaction adding Finished. LastTimePranked then starts the lot's cooldown
						// for GenericPrankTest.
						bool finishedNaturally = base.DoTimedLoop(Door.PrankDoorbellDitch.kGiggleDuration, ExitReason.Default);
						if (finishedNaturally || base.Actor.HasExitReason(ExitReason.Finished))
						{
							currentLot.LastTimePranked = SimClock.CurrentTime();
							base.Actor.BuffManager.AddElement(BuffNames.SuccessfulPrank, Origin.FromPrankDoorbellDitch);
							base.Actor.BuffManager.AddElement(BuffNames.FightThePower, Origin.FromPrankDoorbellDitch);
							base.Actor.Play3dStingIfSelectable("sting_prank");
						}
					}
				}
				base.AnimateSim("Exit");
				return true;
			}
			private void RingBell(StateMachineClient sender, IEvent evt)
			{
				if (this.mFrontDoor != null)
				{
					this.mFrontDoor.RingBell();
				}
			}
		}
		/// <summary>
		/// Flaming bag prank: route near the front door, place and light a bag, run off and give a
		/// resident at home a reaction that stomps it out.
		/// </summary>
		public class PrankFlamingBag : Interaction<Sim, GameObject>
		{
			private sealed class Definition : InteractionDefinition<Sim, GameObject, Door.PrankFlamingBag>
			{
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Door frontDoor = Door.GetFrontDoorFromTarget(target);
					return frontDoor != null && frontDoor.GenericPrankTest(a, true, ref greyedOutTooltipCallback);
				}
			}
			[TunableComment("The min distance the Sim will try to route to the door before finding a place to put the bag on the ground.  The Sim will prefer the closest distance."), TunableAttribute]
			private static float kMinRouteToDoorDistance = 1f;
			[TunableAttribute, TunableComment("The max distance the Sim will try to route to the door before finding a place to put the bag on the ground.  The Sim will prefer the closest distance.")]
			private static float kMaxRouteToDoorDistance = 5f;
			[TunableComment("The min distance the Sim will try to wander from the bag after setting it on fire."), TunableAttribute]
			private static float kMinWanderDistance = 5f;
			[TunableAttribute, TunableComment("The max distance the Sim will try to wander from the bag after setting it on fire.")]
			private static float kMaxWanderDistance = 10f;
			[TunableAttribute, TunableComment("The max amount of time a Sim will giggle after they set the bag on fire and ran away.  Note this should be long enough to provide enough time for the Prankee to route outside and look around.  Also, once they Prankee reacts the Prankster will stop giggleing regardless if the max time was reached.")]
			private static float kGiggleDuration = 15f;
			public static readonly InteractionDefinition Singleton = new Door.PrankFlamingBag.Definition();
			private IGameObject mBagJig;
			private FlamingBag mBag;
			/// <summary>
			/// The bag and jig are created only after both routes succeed. Every later failure
			/// destroys the bag, and Cleanup destroys the jig. On success the bag stays in the
			/// world for the reaction to stomp.
			/// </summary>
			protected override bool Run()
			{
				Door frontDoor = Door.GetFrontDoorFromTarget(this.Target);
				if (frontDoor == null)
				{
					return false;
				}
				Lot currentLot = frontDoor.LotCurrent;
				if (base.Actor.LotCurrent != currentLot && !base.Actor.RouteToLot(currentLot.LotId))
				{
					return false;
				}
				base.RequestWalkStyle(Sim.WalkStyle.Sneak);
				Route r = base.Actor.CreateRoute();
				if (!currentLot.RouteToDoor(frontDoor, base.Actor, Door.PrankFlamingBag.kMinRouteToDoorDistance, Door.PrankFlamingBag.kMaxRouteToDoorDistance, ref frontDoor, true, ref r, true, true, null, float.MaxValue))
				{
					return false;
				}
				// Created outside the world. The jig stands in for it during placement, and the
				// bag only enters the world through the animation and the parenting event.
				this.mBag = (GlobalFunctions.CreateObjectOutOfWorld("flamingBag", ProductVersion.EP4) as FlamingBag);
				this.mBag.SetGeometryState("unsmashed");
				this.mBag.Prankster = base.Actor;
				this.mBagJig = GlobalFunctions.CreateJigFromObject(this.mBag);
				if (this.mBagJig == null)
				{
					this.mBag.Destroy();
					return false;
				}
				this.mBagJig.AddToWorld();
				Vector3 currentPosition = base.Actor.Position;
				Vector3 currentForwardVec = base.Actor.ForwardVector;
				World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(base.Actor.Position, FindGoodLocationBooleans.BestZ | FindGoodLocationBooleans.ValidOnFloor | FindGoodLocationBooleans.ConstrainToSameLevel);
				// Placement only has to succeed somewhere valid; the jig is then put back at the
				// Sim's own position and facing.
				if (!GlobalFunctions.PlaceAtGoodLocation(this.mBagJig, fglParams, false))
				{
					this.mBag.Destroy();
					return false;
				}
				this.mBagJig.SetPosition(currentPosition);
				this.mBagJig.SetForward(currentForwardVec);
				r = base.Actor.CreateRoute();
				r.PlanToPointRadius(this.mBagJig.Position, 0.7f);
				if (!base.Actor.DoRoute(r))
				{
					this.mBag.Destroy();
					return false;
				}
				base.EnterStateMachine("flamingbag", "Enter", new string[]
				{
					"x"
				});
				base.SetActor("bag", this.mBag);
				base.SetActor("jig", this.mBagJig);
				// Event 101 lights the bag during "Ignite". Event 104 unparents the bag at the
				// jig's position and facing, so it stays on the ground where the jig was.
				base.AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.EventCallbackStartFire));
				base.AddOneShotScriptEventHandler(104u, new SacsEventHandler(this.EventCallbackParentBagToJig));
				// The broadcaster runs only while the bag is being lit and is turned off once the
				// Sim has run away.
				this.mBag.TurnOnBroadcaster();
				base.AnimateSim("Ignite");
				base.UnrequestWalkStyle(Sim.WalkStyle.Sneak);
				base.RequestWalkStyle(Sim.WalkStyle.Run);
				base.Actor.Wander(Door.PrankFlamingBag.kMinWanderDistance, Door.PrankFlamingBag.kMaxWanderDistance, true, RouteDistancePreference.PreferFartherFromDestination, false);
				this.mBag.TurnOffBroadcaster();
				base.Actor.RouteTurnToFace(this.mBag.Position);
				this.mBag.StartFlamingBagAlarm();
				// Only Sims at home aged child or older can be sent to stomp the bag. If none
				// qualify, the bag is left with only the alarm started above.
				List<Sim> potentialPrankees = new List<Sim>();
				foreach (Sim sim in currentLot.Household.Sims)
				{
					if (sim.IsAtHome && sim.SimDescription.ChildOrAbove)
					{
						potentialPrankees.Add(sim);
					}
				}
				Sim sim2 = null;
				if (potentialPrankees.Count > 0)
				{
					sim2 = RandomUtil.GetRandomObjectFromList<Sim>(potentialPrankees);
				}
				if (sim2 != null)
				{
					Door.PrankReactionFlamingBag reaction = Door.PrankReactionFlamingBag.Singleton.CreateInstance(frontDoor, sim2, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Door.PrankReactionFlamingBag;
					reaction.Prankster = base.Actor;
					reaction.Bag = this.mBag;
					sim2.InteractionQueue.AddNext(reaction);
				}
				base.AnimateSim("Giggle");
				// As with the doorbell ditch, success means waiting out kGiggleDuration or the
				// reaction's Finished exit reason. It sets the lot's prank cooldown and the
				// success buff.
				bool finishedNaturally = base.DoTimedLoop(Door.PrankFlamingBag.kGiggleDuration, ExitReason.Default);
				if (finishedNaturally || base.Actor.HasExitReason(ExitReason.Finished))
				{
					currentLot.LastTimePranked = SimClock.CurrentTime();
					base.Actor.BuffManager.AddElement(BuffNames.SuccessfulPrank, Origin.FromPrankFlamingBag);
					base.Actor.Play3dStingIfSelectable("sting_prank");
				}
				base.AnimateSim("Exit");
				return true;
			}
			private void EventCallbackStartFire(StateMachineClient sender, IEvent evt)
			{
				this.mBag.TurnOnFire();
			}
			private void EventCallbackParentBagToJig(StateMachineClient sender, IEvent evt)
			{
				this.mBag.UnParent(this.mBagJig.Position, this.mBagJig.ForwardVector);
				this.mBag.ResetBindPose();
			}
			/// <summary>
			/// Only the jig is destroyed here; the bag belongs to the world and the reaction.
			/// </summary>
			public override void Cleanup()
			{
				if (this.mBagJig != null)
				{
					this.mBagJig.Destroy();
					this.mBagJig = null;
				}
				base.Cleanup();
			}
		}
		/// <summary>
		/// Egg-throwing prank: stand outside facing the front door and throw eggs for up to
		/// kTimeLimit minutes. The prank keeps trying to send a resident out, and the resident may
		/// catch the thrower.
		/// </summary>
		public class PrankThrowingEggs : Interaction<Sim, GameObject>
		{
			private sealed class Definition : InteractionDefinition<Sim, GameObject, Door.PrankThrowingEggs>
			{
				protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Door frontDoor = Door.GetFrontDoorFromTarget(target);
					return frontDoor != null && frontDoor.GenericPrankTest(a, true, ref greyedOutTooltipCallback);
				}
			}
			[TunableAttribute, TunableComment("The arc/cone's angle for finding a suitable spot for a Sim that will throw eggs. Units: Radians. Valid range [0, Pi]. Initial GPE Default: 3(Pi)/8.")]
			private static float kConeAngleInFrontOfDoor = 1.17809725f;
			[TunableComment("The closest distance to the front door a Sim will throw eggs."), TunableAttribute]
			private static float kMinThrowDistance = 3f;
			[TunableComment("The furthest distance to the front door a Sim will throw eggs."), TunableAttribute]
			private static float kMaxThrowDistance = 7f;
			[TunableAttribute, TunableComment("The max number of minutes a Sim will throw eggs if they don't get caught.")]
			private static int kTimeLimit = 15;
			public static readonly InteractionDefinition Singleton = new Door.PrankThrowingEggs.Definition();
			private Door mFrontDoor;
			private Lot mCurrentLot;
			private bool mPrankeeFound;
			public bool GotCaught;
			/// <summary>
			/// Success effects are applied in PreLoopBehavior before the loop, so the prank counts
			/// even if the thrower is caught. GotCaught is set by the reaction and picked up in
			/// PostLoopBehavior.
			/// </summary>
			protected override bool Run()
			{
				this.mFrontDoor = Door.GetFrontDoorFromTarget(base.Target);
				if (this.mFrontDoor == null)
				{
					return false;
				}
				this.mCurrentLot = this.mFrontDoor.LotCurrent;
				if (!this.RouteToDoorCone())
				{
					return false;
				}
				base.EnterStateMachine("ThrowEggs", "Enter", new string[]
				{
					"x"
				});
				base.SetParameter("isEP8", GameUtils.IsInstalled(ProductVersion.EP8));
				// The handler is persistent because event 101 fires on every throw in the loop,
				// not just once.
				base.AddPersistentScriptEventHandler(101u, new SacsEventHandler(this.EventCallbackExplodeEgg));
				base.AnimateSim("Throw Eggs");
				this.PreLoopBehavior();
				base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.LoopDel), null);
				this.PostLoopBehavior();
				base.AnimateSim("Exit");
				return true;
			}
			/// <summary>
			/// Sends one kThrowEggs event per household member, then sets the lot's prank cooldown
			/// and the success buffs up front.
			/// </summary>
			protected virtual void PreLoopBehavior()
			{
				foreach (Sim sim in base.Target.LotCurrent.Household.Sims)
				{
					EventTracker.SendEvent(EventTypeId.kThrowEggs, base.Actor, sim);
				}
				this.mCurrentLot.LastTimePranked = SimClock.CurrentTime();
				base.Actor.BuffManager.AddElement(BuffNames.SuccessfulPrank, Origin.FromPrankThrowingEggs);
				base.Actor.BuffManager.AddElement(BuffNames.FightThePower, Origin.FromPrankThrowingEggs);
				base.Actor.Play3dStingIfSelectable("sting_prank");
			}
			protected virtual void PostLoopBehavior()
			{
				if (this.GotCaught)
				{
					base.AnimateSim("Got Caught");
				}
			}
			/// <summary>
			/// Ends the loop after kTimeLimit minutes. Until a reaction has been queued, each call
			/// picks a random resident at home aged child or older and tries to queue one.
			/// mPrankeeFound stops further attempts once a reaction is accepted.
			/// </summary>
			protected virtual void LoopDel(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime >= (float)Door.PrankThrowingEggs.kTimeLimit)
				{
					base.Actor.AddExitReason(ExitReason.Finished);
				}
				if (this.mPrankeeFound)
				{
					return;
				}
				List<Sim> potentialPrankees = new List<Sim>();
				foreach (Sim sim in this.mCurrentLot.Household.Sims)
				{
					if (sim.IsAtHome && sim.SimDescription.ChildOrAbove)
					{
						potentialPrankees.Add(sim);
					}
				}
				if (potentialPrankees.Count > 0)
				{
					Sim randomObjectFromList = RandomUtil.GetRandomObjectFromList<Sim>(potentialPrankees);
					if (randomObjectFromList != null)
					{
						Door.PrankReactionThrowingEggs reaction = Door.PrankReactionThrowingEggs.Singleton.CreateInstance(this.mFrontDoor, randomObjectFromList, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false) as Door.PrankReactionThrowingEggs;
						reaction.Prankster = base.Actor;
						if (randomObjectFromList.InteractionQueue.AddNext(reaction))
						{
							this.mPrankeeFound = true;
						}
					}
				}
			}
			/// <summary>
			/// The egg-break effect fires on the door only while the door is not in use, so a Sim
			/// walking through does not get the splat.
			/// </summary>
			private void EventCallbackExplodeEgg(StateMachineClient sender, IEvent evt)
			{
				if (evt.EventId == 101u && !this.mFrontDoor.InUse)
				{
					VisualEffect.FireOneShotEffect("ep4prankeggbreak", this.mFrontDoor, (Slot)831137836u, VisualEffect.TransitionType.Detach);
				}
			}
			/// <summary>
			/// Finds a throwing spot between kMinThrowDistance and kMaxThrowDistance from the door,
			/// inside a cone facing the outdoor side. The spot must face the door and lie only in
			/// room 0 of the lot; the result is whether the Sim got there.
			/// </summary>
			private bool RouteToDoorCone()
			{
				CommonDoor.tSide outdoorSide = this.mFrontDoor.GetOutdoorSide();
				// Rear to Front along leaf 0 points toward the Front side. It is flipped when the
				// outdoor side is Back, so the cone always opens outdoors.
				Vector3 vector = this.mFrontDoor.GetPositionOfSlot(Door.RoutingSlots.Door0_Front) - this.mFrontDoor.GetPositionOfSlot(Door.RoutingSlots.Door0_Rear);
				if (outdoorSide != CommonDoor.tSide.Front)
				{
					vector = -vector;
				}
				RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
				radialRangeDestination.mTargetObject = this.mFrontDoor;
				radialRangeDestination.mCenterPoint = this.mFrontDoor.Position;
				radialRangeDestination.mConeVector = vector;
				radialRangeDestination.mfConeAngle = Door.PrankThrowingEggs.kConeAngleInFrontOfDoor;
				radialRangeDestination.mfMinRadius = Door.PrankThrowingEggs.kMinThrowDistance;
				radialRangeDestination.mfMaxRadius = Door.PrankThrowingEggs.kMaxThrowDistance;
				radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsObject;
				radialRangeDestination.ScoreFunctionWeights[6] = 1f;
				Route route = base.Actor.CreateRoute();
				route.AddDestination(radialRangeDestination);
				route.SetValidRooms(this.mCurrentLot.LotId, new int[]
				{
					0
				});
				route.Plan();
				return base.Actor.DoRoute(route);
			}
		}
		/// <summary>
		/// Placeholder that lists a door's velvet rope interactions in the door's own menu. It
		/// never runs itself.
		/// </summary>
		private sealed class VelvetRopesInteractionProxy : Interaction<Sim, Door>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Door, Door.VelvetRopesInteractionProxy>
			{
				protected override string GetInteractionName(Sim a, Door target, InteractionObjectPair interaction)
				{
					return "Never Displayed: VelvetRopesInteractionProxy";
				}
				protected override bool Test(Sim Actor, Door Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return Target.HasVelvetRopes;
				}
				protected override void AddInteractions(InteractionObjectPair iop, Sim Actor, Door Target, List<InteractionObjectPair> results)
				{
					if (Target.HasVelvetRopes)
					{
						results.AddRange(Target.VelvetRope.GetAllInteractionsForActor(Actor));
					}
				}
			}
			public static readonly InteractionDefinition Singleton = new Door.VelvetRopesInteractionProxy.Definition();
			/// <summary>
			/// The entries come from the rope's own interactions, so this instance is never chosen
			/// to run.
			/// </summary>
			protected override bool Run()
			{
				throw new NotImplementedException("This interaction should never be run");
			}
		}
		/// <summary>
		/// Debug check that reports whether the clicking Sim may pass this door.
		/// </summary>
		private sealed class DEBUG_CheckLockStatus : ImmediateInteraction<Sim, Door>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Door, Door.DEBUG_CheckLockStatus>
			{
				protected override string GetInteractionName(Sim a, Door target, InteractionObjectPair interaction)
				{
					return "DEBUG: Check Lock Status";
				}
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Door.DEBUG_CheckLockStatus.Definition();
			protected override bool Run()
			{
				if (base.Target.IsAllowedThrough(base.Actor))
				{
					base.Actor.ShowTNSIfSelectable("You are allowed through this door", StyledNotification.NotificationStyle.kGameMessagePositive);
				}
				else
				{
					base.Actor.ShowTNSIfSelectable("You are not allowed through this door", StyledNotification.NotificationStyle.kGameMessagePositive);
				}
				return true;
			}
		}
		/// <summary>
		/// Debug tool that opens or closes a single leaf from a chosen side and then forces that
		/// leaf's reported state.
		/// </summary>
		private sealed class DEBUG_OpenClose : ImmediateInteraction<Sim, Door>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Door, DEBUG_OpenClose>
			{
				public bool mOpen;
				public CommonDoor.tSide mSide;
				public uint mDoorIndex;
				public Definition()
				{
				}
				private Definition(bool open, CommonDoor.tSide side, uint doorIndex) : this()
				{
					this.mOpen = open;
					this.mSide = side;
					this.mDoorIndex = doorIndex;
				}
				protected override string GetInteractionName(Sim a, Door target, InteractionObjectPair interaction)
				{
					return (this.mOpen ? "Open" : "Close") + " Door Index " + this.mDoorIndex + " " + this.mSide;
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						"Door . . . "
					};
				}
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
				/// <summary>
				/// Adds two entries per leaf, one per side. A leaf reporting Closed gets open
				/// entries and any other state gets close entries, so a two-leaf door offers four
				/// items.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Door target, List<InteractionObjectPair> results)
				{
					uint numDoors = (uint)target.GetNumDoors();
					for (uint i = 0u; i < numDoors; i += 1u)
					{
						if (target.GetDoorState(i) == Door.tState.Closed)
						{
							results.Add(new InteractionObjectPair(new Door.DEBUG_OpenClose.Definition(true, CommonDoor.tSide.Front, i), target));
							results.Add(new InteractionObjectPair(new Door.DEBUG_OpenClose.Definition(true, CommonDoor.tSide.Back, i), target));
						}
						else
						{
							results.Add(new InteractionObjectPair(new Door.DEBUG_OpenClose.Definition(false, CommonDoor.tSide.Front, i), target));
							results.Add(new InteractionObjectPair(new Door.DEBUG_OpenClose.Definition(false, CommonDoor.tSide.Back, i), target));
						}
					}
				}
			}
			public static readonly InteractionDefinition Singleton = new Door.DEBUG_OpenClose.Definition();
			/// <summary>
			/// Open and Close keep the use count and alarm bookkeeping, while SetDoorState makes
			/// the reported state match at once. A debug Close therefore still leaves the close
			/// animation to the delayed alarm.
			/// </summary>
			protected override bool Run()
			{
				Door.DEBUG_OpenClose.Definition definition = InteractionDefinition as Door.DEBUG_OpenClose.Definition;
				if (definition.mOpen)
				{
					base.Target.Open(definition.mDoorIndex, definition.mSide);
					base.Target.SetDoorState(definition.mDoorIndex, Door.tState.Opened);
				}
				else
				{
					base.Target.Close(definition.mDoorIndex, definition.mSide);
					base.Target.SetDoorState(definition.mDoorIndex, Door.tState.Closed);
				}
				return true;
			}
		}
		/// <summary>
		/// Debug tool that sets the portal cost to one of seventeen fixed values, from
		/// float.MinValue to float.MaxValue.
		/// </summary>
		private sealed class DEBUG_SetCost : ImmediateInteraction<Sim, Door>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Door, DEBUG_SetCost>
			{
				public float mCost;
				public Definition()
				{
				}
				private Definition(float cost) : this()
				{
					this.mCost = cost;
				}
				protected override string GetInteractionName(Sim a, Door target, InteractionObjectPair interaction)
				{
					return "Set Cost: " + this.mCost;
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						"Door . . . ",
						"Set Cost . . . "
					};
				}
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
				/// <summary>
				/// Creates one menu entry per fixed cost value, each definition carrying its own
				/// cost.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Door target, List<InteractionObjectPair> results)
				{
					float[] costList = new float[]
					{
						float.MinValue,
						-500f,
						-100f,
						-50f,
						-25f,
						-10f,
						-5f,
						-1f,
						0f,
						1f,
						5f,
						10f,
						25f,
						50f,
						100f,
						500f,
						float.MaxValue
					};
					float[] array = costList;
					for (int i = 0; i < array.Length; i++)
					{
						float value = array[i];
						float cost = value;
						results.Add(new InteractionObjectPair(new Door.DEBUG_SetCost.Definition(cost), target));
					}
				}
			}
			public static readonly InteractionDefinition Singleton = new Door.DEBUG_SetCost.Definition();
			/// <summary>
			/// Goes through SetPortalCost, so doors in inventory or with velvet ropes keep their
			/// cost.
			/// </summary>
			protected override bool Run()
			{
				Door.DEBUG_SetCost.Definition definition = InteractionDefinition as Door.DEBUG_SetCost.Definition;
				base.Target.SetPortalCost(definition.mCost);
				return true;
			}
		}
		/// <summary>
		/// Debug tool that makes the door the lot's automatic front door. It uses the same room
		/// validation as SetFrontDoor but with the AutoUseExclusively front door type.
		/// </summary>
		private sealed class DEBUG_SetCalculatedFrontDoor : ImmediateInteraction<Sim, Door>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Door, DEBUG_SetCalculatedFrontDoor>
			{
				protected override string GetInteractionName(Sim a, Door target, InteractionObjectPair interaction)
				{
					return "Set as Calculated Front Door";
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						"Door . . . "
					};
				}
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.LotCurrent == null)
					{
						return false;
					}
					if (target is IAmNotAFrontDoor)
					{
						return false;
					}
					Door frontDoor = target.LotCurrent.GetFrontDoor(eFrontDoorType.AutoUseExclusively);
					if (frontDoor == target)
					{
						return false;
					}
					int connectedRoomIndex = target.LotCurrent.GetRoomConnectedToOutside(target);
					if (target.LotCurrent.ValidateRoomForFrontDoor(connectedRoomIndex, target.Level) == float.MaxValue)
					{
						return false;
					}
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Door.DEBUG_SetCalculatedFrontDoor.Definition();
			protected override bool Run()
			{
				return base.Target.LotCurrent.SetFrontDoor(base.Target, eFrontDoorType.AutoUseExclusively, true);
			}
		}
		/// <summary>
		/// Offered only on the door that is currently the lot's automatic front door, and clears
		/// that setting.
		/// </summary>
		private sealed class DEBUG_UnsetCalculatedFrontDoor : ImmediateInteraction<Sim, Door>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Door, DEBUG_UnsetCalculatedFrontDoor>
			{
				protected override string GetInteractionName(Sim a, Door target, InteractionObjectPair interaction)
				{
					return "Unset as Calculated Front Door";
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						"Door . . . "
					};
				}
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is IAmNotAFrontDoor)
					{
						return false;
					}
					Door frontDoor = target.LotCurrent.GetFrontDoor(eFrontDoorType.AutoUseExclusively);
					if (frontDoor == target)
					{
						return true;
					}
					return false;
				}
			}
			public static readonly InteractionDefinition Singleton = new Door.DEBUG_UnsetCalculatedFrontDoor.Definition();
			protected override bool Run()
			{
				base.Target.LotCurrent.SetFrontDoor(null, eFrontDoorType.AutoUseExclusively, false);
				return true;
			}
		}
		/// <summary>
		/// Debug version of UnsetFrontDoor that checks only the front door marking and skips the
		/// home-lot and restricted-room checks.
		/// </summary>
		private sealed class DEBUG_UnsetFrontDoor : ImmediateInteraction<Sim, Door>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Door, DEBUG_UnsetFrontDoor>
			{
				protected override string GetInteractionName(Sim a, Door target, InteractionObjectPair interaction)
				{
					return "Unset Front Door";
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						"Door . . . "
					};
				}
				protected override bool Test(Sim a, Door target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target is IAmNotAFrontDoor)
					{
						return false;
					}
					Door frontDoor = target.LotCurrent.GetFrontDoor(eFrontDoorType.Player);
					if (frontDoor == target)
					{
						return true;
					}
					return false;
				}
			}
			public static readonly InteractionDefinition Singleton = new Door.DEBUG_UnsetFrontDoor.Definition();
			protected override bool Run()
			{
				base.Target.LotCurrent.SetFrontDoor(null, eFrontDoorType.Player, false);
				return true;
			}
		}
	}
}
