/*
 * Provides an abstract boat object whose walkable deck is a separate houseboat lot parented to it,
 * and which can dock at a port gangway. Sims cross between water, small boats, the deck and the
 * port through a single-lane portal at the bottom ladder slot. OnPortalStart picks one of four
 * hidden interactions (climb out of water, dive in, walk off, walk on) and runs it in the middle
 * of the sim's route. Boat movement that plans a route ends in DoRoute, which holds the driver,
 * current route and Routing status only while the route runs; status changes then drive
 * seasickness alarms, buffs and the ladder geometry. An autopilot queue runs queued routes one at
 * a time on a one-shot function, and a daily alarm may push an NPC household member to move the
 * boat or return it to port. World-builder data stores the lot id and gangway id, and loading
 * re-parents the lot and re-links the gangway.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Sims3.SimIFace.RouteDestinations;
using Responder = Sims3.Gameplay.UI.Responder;

using ObjectPicker = Sims3.UI.ObjectPicker;
using Sims3.SimIFace.CustomContent;
namespace Sims3.Gameplay.Objects.Island
{
	/// <summary>
	/// Subclasses supply only Size, which HouseboatUtils.GetInfo maps to the lot width and height,
	/// the boat species, and the gangway lead and docking slots used by the routing and docking
	/// code.
	/// </summary>
	public abstract class Houseboat : GameObject, IBoat, ICanExistNotOnLot, IHasWorldBuilderData, ICannotBeDestroyedByMeteor, ICantBeDetonated, INotHauntable
	{
		/// <summary>
		/// Slot on the houseboat model where the portal lane starts and ends; the same slot is also
		/// read from Gangway objects in DEBUG_GangwayTest.
		/// </summary>
		public const Slot kSlotLadderBottom = (Slot)824351308L;
		/// <summary>
		/// Geometry state names used by SetLadder; the ladder is switched on when the boat starts
		/// Routing and off when it becomes Docked.
		/// </summary>
		private const string kGeoStateLadderOn = "LadderOn";
		private const string kGeoStateLadderOff = "LadderOff";
		public const Slot kSlotJigContainment = (Slot)2820733094L;
		public const Slot kSlotLotContainment = (Slot)2820733095L;
		private const Slot kSlotJigLadder = (Slot)824351301L;
		private const Slot kSlotLadderTop = (Slot)824351310L;
		/// <summary>
		/// Minutes that FreezeHouseboatMovement adds to the current time; WaitForSafeToRoute keeps
		/// polling until that moment has passed.
		/// </summary>
		private const float kFreezeHouseboatTime = 15f;
		/// <summary>
		/// Serves both as the world-builder data section name and as the animation state machine
		/// name in EnterExitWater.
		/// </summary>
		private const string kWorldBuilderDataName = "Houseboat";
		/// <summary>
		/// Numeric keys that kWorldBuilderDataKeyRemap pairs with the string names used by
		/// Save/LoadWorldBuilderData.
		/// </summary>
		private const uint kHouseboatLotId = 253827872u;
		private const uint kPortGangwayId = 253827888u;
		public static readonly string sLocalizationKey = "Gameplay/Objects/Island/Houseboat:";
		[Tunable]
		[TunableComment("When taking a boat to the houseboat, this is the min distance away from the back of the houseboat the boat will be before the Sim disembarks the boat and moves to the houseboat")]
		public static float kBoatToHouseboatMinRadius = 5f;
		[Tunable]
		[TunableComment("When taking a boat to the houseboat, this is the max distance away from the back of the houseboat the boat will be before the Sim disembarks the boat and moves to the houseboat")]
		public static float kBoatToHouseboatMaxRadius = 15f;
		/// <summary>
		/// Rolled with RandomChance01 on each NPC move-port check; at 0.15 about fifteen checks in
		/// a hundred push a move to another port.
		/// </summary>
		[TunableComment("0-1f. Chance per day for an NPC household to move ports.")]
		[Tunable]
		public static float kNpcMovePortDailyChance = 0.15f;
		/// <summary>
		/// Together with kNpcMovePortLatestTime this bounds the random hour of day that
		/// GetTimeToNextNpcMovePortCheck picks for the next check.
		/// </summary>
		[TunableComment("Earliest hour of day for npc moving port.")]
		[Tunable]
		public static float kNpcMovePortEarliestTime = 8f;
		[Tunable]
		[TunableComment("Latest hour of day for npc moving port.")]
		public static float kNpcMovePortLatestTime = 20f;
		[Tunable]
		[TunableComment("LTR threshold for NPC to accept a request to Change Port (aka social Ask To Change Port).")]
		public static float kLtrForNpcAcceptRequestToChangePort = 0f;
		[Tunable]
		[TunableComment("Max queuable autopilot orders.")]
		public static int kAutopilotQueueMax = 8;

		/// <summary>
		/// Guid of the linked port gangway, or InvalidObjectGuid when the boat has no port;
		/// GetPortGangway resolves it each time, so a gangway that no longer exists yields null.
		/// </summary>
		private ObjectGuid mPortGangwayId = ObjectGuid.InvalidObjectGuid;
		/// <summary>
		/// Not persisted, so the alarm is recreated in OnStartup; AddNpcMovePortAlarm only
		/// schedules when this handle is invalid, which prevents two alarms running at once.
		/// </summary>
		[Persistable(false)]
		private AlarmHandle mNpcMoveAlarmHandle = AlarmHandle.kInvalidHandle;
		/// <summary>
		/// Time of the last NPC move-port check; GetTimeToNextNpcMovePortCheck compares its day of
		/// week with the current day to decide whether the next check goes on the following day.
		/// </summary>
		private DateAndTime mLastNpcMoveCheckTime = DateAndTime.Invalid;
		/// <summary>
		/// Invalid means routing is not frozen; otherwise WaitForSafeToRoute blocks until the clock
		/// passes this time.
		/// </summary>
		private DateAndTime mSafeToMoveTime = DateAndTime.Invalid;
		/// <summary>
		/// Exposed through SeasicknessAlarms so the Seasickness helper can add and remove per-sim
		/// alarms when SetStatus changes the boat's status.
		/// </summary>
		private Dictionary<ulong, AlarmHandle> mSeasicknessAlarms = new Dictionary<ulong, AlarmHandle>();

		public abstract HouseboatSize Size { get; }

		/// <summary>
		/// Prefixes the key with sLocalizationKey so callers pass only the entry name.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}

		/// <summary>
		/// Single-lane portal whose two ends are the same kSlotLadderBottom slot; the sim walks to
		/// that slot and OnPortalStart moves it across by running an interaction rather than by
		/// animating between two ends.
		/// </summary>
		private class HouseboatPortalComponent : PortalComponent
		{
			public HouseboatPortalComponent() { }
			public HouseboatPortalComponent(GameObject o)
				: base(o)
			{
			}

			public override PortalObjectType GetPortalObjectType()
			{
				return PortalObjectType.AnimateThroughPortalObject;
			}

			/// <summary>
			/// Adding the sim to the use list while crossing and removing it afterwards marks the
			/// portal as in use only for the duration of one crossing.
			/// </summary>
			protected override bool AddToUseListDuringTraversal
			{
				get { return true; }
			}

			protected override bool RemoveFromUseListAfterTraversal
			{
				get { return true; }
			}

			public override uint GetNumLanes()
			{
				return 1;
			}

			public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
			{
				// Both lane ends are the same slot because the actual crossing is carried out by
				// the interaction chosen in OnPortalStart.
				return new Slot[] { kSlotLadderBottom, kSlotLadderBottom };
			}

			public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
			{
				return new List<Slot>() { kSlotLadderBottom };
			}

			/// <summary>
			/// Picks the crossing from the sim's state, checked in this order: swimming sims climb
			/// out; sims that should enter the water by ladder dive in, which is allowed only while
			/// the boat is StationaryAtSea; sims already on the houseboat lot walk off; everyone
			/// else walks on. Returns false without a houseboat or a deck jig.
			/// </summary>
			public override bool OnPortalStart(Sim s)
			{
				Houseboat houseboat = Owner as Houseboat;
				if (houseboat == null)
				{
					return false;
				}

				HouseboatJig jig = houseboat.GetHouseboatJig();
				if (jig == null)
				{
					return false;
				}

				InteractionDefinition interactionDef = null;

				if (s.Posture is SwimmingInPool)
				{
					interactionDef = EnterExitWater.ExitSingleton;
				}
				else if (SimRoutingComponent.CanUseLadder(s) && SimRoutingComponent.SimShouldEnterWaterThroughLadder(s))
				{
					// Diving in while the boat is Routing or Docked plays the route failure
					// reaction and ends the crossing.
					if (houseboat.CurrentStatus != Status.StationaryAtSea)
					{
						s.PlayRouteFailure();
						return false;
					}
					interactionDef = EnterExitWater.EnterSingleton;
				}
				else if (s.LotCurrent.LotId == houseboat.GetHouseboatLotId())
				{
					interactionDef = RouteOffHouseboat.Singleton;
				}
				else
				{
					interactionDef = RouteOntoHouseboat.Singleton;
				}

				// The crossing interaction copies priority, autonomy and player cancellability
				// from the interaction currently running, so it behaves as part of that action;
				// RunInteraction runs it immediately instead of queueing it.
				InteractionInstance parentInstance = s.InteractionQueue.RunningInteraction;
				InteractionInstance entryOrExitInteraction = interactionDef.CreateInstance(Owner, s, parentInstance.GetPriority(), parentInstance.Autonomous, parentInstance.CancellableByPlayer);
				if (entryOrExitInteraction.RunInteraction())
				{
					// The interaction has teleported the sim or changed its posture, so the
					// current portal action is told to replan the rest of the route from the new
					// position.
					PortalAction action = s.RoutingComponent.GetCurrentRouteAction() as PortalAction;
					if (action != null)
					{
						action.ForceReplan(false);
					}
					return true;
				}

				return false;
			}

			public override bool CanUseUmbrella
			{
				get { return false; }
			}
		}

		/// <summary>
		/// Sends a sim to the below-deck level of the houseboat lot near the clicked point.
		/// Singleton targets the houseboat object, and LotProxySingleton offers the same action
		/// when the player clicks the houseboat lot, by wrapping a Definition flagged with
		/// PointIsOnHouseboatLot.
		/// </summary>
		public class GoBelowDeck : Interaction<Sim, Houseboat>
		{
			public static InteractionDefinition Singleton = new Definition();
			public static InteractionDefinition LotProxySingleton = new LotDefinition();

			private Vector3 mHitPos = Vector3.Invalid;
			private EventListener mOnRoomChangedListener;

			private class Definition : InteractionDefinition<Sim, Houseboat, GoBelowDeck>
			{
				/// <summary>
				/// True when the hit point comes from a click on the houseboat lot, which is in
				/// world space; false when it comes from a click on the houseboat object, whose
				/// points are in the houseboat's display space. Test and Run convert in opposite
				/// directions depending on this flag.
				/// </summary>
				public bool PointIsOnHouseboatLot = false;

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Base checks run first; the click position is checked only after they pass.
					InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
					if (!IUtil.IsPass(result))
					{
						return result;
					}

					Houseboat houseboat = parameters.Target as Houseboat;
					if (houseboat == null)
					{
						return InteractionTestResult.Def_TestFailed;
					}

					// Without a click (for example autonomy) the below-deck point check is skipped
					// and the test passes.
					if (parameters.Hit.mType != GameObjectHitType.NoHit)
					{
						Vector3 hitPos = parameters.Hit.mPoint;
						// IsPointBelowDeck measures against the houseboat object's position, so
						// points on the lot are first converted into display space; a failed
						// conversion fails the test.
						if (PointIsOnHouseboatLot && !World.GetWorldToHouseboatDisplayPosition(houseboat.GetHouseboatLotId(), hitPos, out hitPos))
						{
							return InteractionTestResult.Def_TestFailed;
						}
						if (!houseboat.IsPointBelowDeck(hitPos))
						{
							return InteractionTestResult.Def_TestFailed;
						}
					}

					return InteractionTestResult.Pass;
				}

				/// <summary>
				/// Requires an attached lot, a greeting on residential lots, a basement on that
				/// lot, and that the actor is not already below deck.
				/// </summary>
				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Lot lot = target.GetHouseboatLot();
					if (lot == null)
					{
						return false;
					}

					if (lot.IsResidentialLot)
					{
						if (!actor.IsGreetedOnLot(lot))
						{
							return false;
						}
					}

					if (!target.HasBelowDeck())
					{
						return false;
					}

					if (target.SimIsBelowDeck(actor))
					{
						return false;
					}
					
					return true;
				}
			}

			[DoesntRequireTuning]
			private class LotDefinition : InteractionDefinition<Sim, Lot, GoBelowDeck>
			{
				protected override bool Test(Sim actor, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
				{
					return string.Empty;
				}

				/// <summary>
				/// Adds an entry only on a lot that is a houseboat lot with a houseboat attached;
				/// the new Definition targets the houseboat itself so Run works with the Houseboat
				/// target.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Lot target, List<InteractionObjectPair> results)
				{
					if (!target.IsHouseboatLot())
					{
						return;
					}

					Houseboat houseboat = target.GetHouseboat();
					if (houseboat == null)
					{
						return;
					}

					Definition definition = new Definition();
					definition.PointIsOnHouseboatLot = true;
					results.Add(new InteractionObjectPair(definition, houseboat));
				}
			}

			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);
				// The hit point is kept from Init because Run needs it after the parameters are
				// gone.
				mHitPos = parameters.Hit.mPoint;
			}

			/// <summary>
			/// Converts the click into a world-space point, drops it onto the level -1 floor, finds
			/// a standable spot there and routes to it, first restricted to that spot's room and,
			/// if that fails, anywhere on the lot. Success is judged by the sim's level afterwards,
			/// not by the route result.
			/// </summary>
			protected override bool Run()
			{
				Lot houseboatLot = Target.GetHouseboatLot();
				if (null == houseboatLot)
				{
					return false;
				}

				Definition interactionDefinition = InteractionDefinition as Definition;
				Vector3 startPos;
				//Convert the point out into world space (if it's not already).
				if (interactionDefinition.PointIsOnHouseboatLot)
				{
					startPos = mHitPos;
				}
				else if (!World.GetHouseboatDisplayToWorldPosition(houseboatLot.LotId, mHitPos, out startPos))
				{
					return false;
				}

				//Get the level height and project the point down to the level floor.
				startPos.y = World.GetLevelHeight(startPos.x, startPos.z, -1);

				//Get a good location near that point.
				Vector3 goodPos = startPos;
				Vector3 goodFwd = Vector3.UnitX;
				// The search is pinned to level -1 and allows platform walls and stair ends, which
				// the below-deck layout can put near the chosen point.
				if (!GlobalFunctions.FindGoodLocationNearbyOnLevel(Actor, -1, ref goodPos, ref goodFwd,
							FindGoodLocationBooleans.AllowIntersectionWithPlatformWalls	|
							FindGoodLocationBooleans.AllowOnStairTopAndBottomTiles		|
							FindGoodLocationBooleans.IgnoreRepositionCache))
				{
					return false;
				}

				LotLocation posLot = new LotLocation();
				ulong lotId = World.GetLotLocation(goodPos, ref posLot);
				// A spot that falls off the houseboat lot, or on no lot at all (id 0), cannot be
				// reached below deck, so the interaction fails before it starts.
				if (lotId == 0ul || lotId != houseboatLot.LotId)
				{
					return false;
				}

				StandardEntry();
				BeginCommodityUpdates();

				// Sometimes routes fail.  Ideally, it would be not at all.  In the interim, we will detect if they were actually successful based on
				// whether or not the Sim is on the underwater level.  If they failed, then we'll just take the most on-Lot space from the passed
				// parameters and walk towards it (which will be clamped by the target Lot).
				mOnRoomChangedListener = EventTracker.AddListener(EventTypeId.kRoomChanged, new ProcessEventDelegate(OnRoomChanged), Actor);
				Target.RegisterListener(mOnRoomChangedListener);
				Route route = Actor.CreateRoute();
				// Destinations are limited to the room containing the good position, with up to 64
				// units of search radius around it.
				route.PlanToPointRadialRange(goodPos, 0.0f, 64.0f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, lotId, new int[] { posLot.mRoom } );
				// The failure reaction is suppressed because a failed route may be retried below.
				route.DoRouteFail = false;
				// When OnRoomChanged has already marked the sim Finished, the route stopped
				// because the sim reached below deck, so no retry is made; otherwise the retry
				// drops the room restriction.
				if (!Actor.DoRoute(route) && !Actor.HasExitReason(ExitReason.Finished))
				{
					route = Actor.CreateRoute();
					route.PlanToPointRadialRange(goodPos, 0.0f, 64.0f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, lotId, null);
					Actor.DoRoute(route);
				}

				// Example: a sim that ends on level -1 of the houseboat lot counts as success even
				// if both routes reported failure.
				bool success = Target.SimIsBelowDeck(Actor);
				EndCommodityUpdates(success);
				StandardExit();

				return success;
			}

			/// <summary>
			/// Fires on every room change of the actor; once the sim is below deck it adds the
			/// Finished exit reason, which ends the current route early. The listener is kept until
			/// Cleanup removes it.
			/// </summary>
			private ListenerAction OnRoomChanged(Event e)
			{
				if (Target.SimIsBelowDeck(Actor))
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
				return ListenerAction.Keep;
			}

			public override void Cleanup()
			{
				if (mOnRoomChangedListener != null)
				{
					Target.UnregisterListener(mOnRoomChangedListener);
					EventTracker.RemoveListener(mOnRoomChangedListener);
					mOnRoomChangedListener = null;
				}
				base.Cleanup();

			}
		}

		/// <summary>
		/// Hidden crossing used by the portal: the enter form takes a sim from the deck ladder into
		/// the ocean in a swimming posture, and the exit form takes a swimming sim up the ladder
		/// onto the deck lot.
		/// </summary>
		private class EnterExitWater : Interaction<Sim, Houseboat>
		{
			public static InteractionDefinition EnterSingleton = new Definition(true);
			public static InteractionDefinition ExitSingleton = new Definition(false);

			[DoesntRequireTuning]
			private class Definition : InteractionDefinition<Sim, Houseboat, EnterExitWater>
			{
				public bool mIsEnter = false;

				private Definition()
				{
				}

				public Definition(bool isEnter)
				{
					mIsEnter = isEnter;
				}

				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return string.Empty;
				}
			}

			protected override bool Run()
			{
				Definition def = InteractionDefinition as Definition;

				// Every use freezes boat movement for kFreezeHouseboatTime minutes so the boat
				// does not route away while a sim is on the ladder.
				Target.FreezeHouseboatMovement();

				EnterStateMachine(Houseboat.kWorldBuilderDataName, "Enter", "x", "houseboat");
				if (def.mIsEnter)
				{
					//Move the Sim to the ladder.  Redundant the first time, but just in case we're retrying from animation error detection.
					HouseboatJig jig = Target.GetHouseboatJig();
					Vector3 pos, fwd;
					if (jig != null)
					{
						// The jig ladder slot is on the deck lot; placing the sim there gives the
						// SwimStart animation a fixed starting pose.
						pos = jig.GetPositionOfSlot(kSlotJigLadder);
						fwd = jig.GetForwardOfSlot(kSlotJigLadder);
						Actor.SetPosition(pos);
						Actor.SetForward(fwd);
					}

					Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSwim);

					AnimateSim("SwimStart");

					//In case the animation was badly authored or maybe over- or under-triggered the case that triggers repositioning
					//for the bottom half of this animation, reposition the Sim at the top again regardless.
					pos = Target.GetPositionOfSlot(Houseboat.kSlotLadderBottom);
					// The sim ends at the bottom ladder slot of the boat model, facing opposite to
					// the slot's forward direction, which turns them away from the hull.
					fwd = -Target.GetForwardOfSlot(Houseboat.kSlotLadderBottom);
					Actor.SetPosition(pos);
					Actor.SetForward(fwd);

					// Swimming is set up on the ocean object: posture first, then the default
					// pose, then swimming updates, then the swim walk style.
					Ocean ocean = Ocean.Singleton;
					SwimmingInPool posture = new SwimmingInPool(ocean, Actor);

					Actor.Posture = posture;
					Actor.StartDefaultPose();
					posture.StartSwimmingUpdates(false);

					Actor.RequestWalkStyle(Sim.WalkStyle.SwimInPool);

					//Remove a potential ignore so Sims don't walk over it as obstacles.
					Route route = Actor.RoutingComponent.GetCurrentRoute();
					if (route != null)
					{
						route.RemoveObjectToIgnoreForRoute(Target.ObjectId);
					}
				}
				else
				{
					// Event 101 in SwimStop snaps the sim to the ladder top without the lot
					// conversion; after the animation SnapToTop(true) moves the sim onto the deck
					// lot in world space.
					AddSynchronousOneShotScriptEventHandler(101u, new SacsEventHandler(AnimStartEvent));

					SimDescription sim = Actor.SimDescription;
					if (sim.IsMermaid)
					{
						// Mermaids lose their tail before the climb-out animation plays.
						OccultMermaid.TakeOffTailWithSpin(sim);
					}

					AnimateSim("SwimStop");

					Actor.PopPosture();
					Actor.StartDefaultPose();

					SnapToTop(true);
				}

				return true;
			}

			private void AnimStartEvent(StateMachineClient sender, IEvent evt)
			{
				SnapToTop(false);
			}

			/// <summary>
			/// Finds the top of the ladder from the bottom ladder slot by rotating the offset (0,
			/// 0.77, 1.47) by the slot's facing and adding it. When toHouseboat is true, the
			/// position and facing are converted from display space to the houseboat lot's world
			/// space, where sims standing on the deck actually are.
			/// </summary>
			private void SnapToTop(bool toHouseboat)
			{
				Vector3 pos = Target.GetPositionOfSlot(Houseboat.kSlotLadderBottom);
				Vector3 fwd = Target.GetForwardOfSlot(Houseboat.kSlotLadderBottom);
				Vector3 ladderOffset = new Vector3(0.0f, 0.77f, 1.47f);
				Quaternion fwdQuat = Quaternion.MakeFromForwardVector(fwd);
				Vector3 vecOffset = Quaternion.VRotate(fwdQuat, ladderOffset);
				pos += vecOffset;

				if (toHouseboat)
				{
					ulong lotId = Target.GetHouseboatLotId();
					Vector3 newPos;
					Vector3 newFwd;
					World.GetHouseboatDisplayToWorldPositionAndForward(lotId, pos, fwd, out newPos, out newFwd);
					pos = newPos;
					fwd = newFwd;
				}

				Actor.SetPosition(pos);
				Actor.SetForward(fwd);
			}
		}

		/// <summary>
		/// Hidden crossing that puts a sim on the deck. A sim seated in a Boat gets out onto the
		/// houseboat, together with every other occupant when the sim is the driver; any other sim
		/// is teleported to the ladder top entrance.
		/// </summary>
		private class RouteOntoHouseboat : Interaction<Sim, Houseboat>
		{
			public static InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			private class Definition : InteractionDefinition<Sim, Houseboat, RouteOntoHouseboat>
			{
				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return string.Empty;
				}
			}

			protected override bool Run()
			{
				HouseboatJig jig = Target.GetHouseboatJig();
				if (jig == null)
				{
					return false;
				}

				SittingInBoat posture = Actor.Posture as SittingInBoat;
				Boat occupiedBoat = posture == null ? null : posture.Container as Boat;

				if (occupiedBoat != null)
				{
					List<Sim> sims = new List<Sim>();
					sims.Add(Actor);
					if (occupiedBoat.Driver == Actor)
					{
						Sim[] occupants = occupiedBoat.GetOccupants();
						if (occupants != null)
						{
							foreach (Sim s in occupiedBoat.GetOccupants())
							{
								if (s != Actor)
								{
									sims.Add(s);
								}
							}
						}
					}

					occupiedBoat.GetOutEveryoneOntoHouseboat(sims.ToArray(), Target);
				}
				else
				{
					Target.PlaceSimAtEntrance(Actor);
				}

				// After the teleport the rest of the sim's current route is treated as ordinary
				// travel: water planning is off and the destination is no longer a passable or
				// portal destination.
				Route r = Actor.RoutingComponent.GetCurrentRoute();
				r.SetOption(Route.RouteOption.EnableWaterPlanning, false);
				r.SetOption2(Route.RouteOption2.DestinationPassable, false);
				r.SetOption2(Route.RouteOption2.IsSplitPortalRoute, false);
				r.SetOption2(Route.RouteOption2.DestinationRouteIsPortal, false);

				return true;
			}
		}

		/// <summary>
		/// Hidden crossing off the deck: the sim is faded, teleported into the water near the
		/// bottom ladder slot, and a one-shot route callback sets up water planning after the next
		/// segment completes.
		/// </summary>
		private class RouteOffHouseboat : Interaction<Sim, Houseboat>
		{
			public static InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			private class Definition : InteractionDefinition<Sim, Houseboat, RouteOffHouseboat>
			{
				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return string.Empty;
				}
			}

			/// <summary>
			/// Persistable holder for the sim so the route callback can be kept with the route;
			/// RouteCallback restores the suspended exit reasons, unregisters itself so it runs
			/// once, and enables water planning only for humans aged child or above.
			/// </summary>
			[Persistable]
			private class EnterBoatRouteCallbackHelper
			{
				private Sim mSim;

				private EnterBoatRouteCallbackHelper()
				{
				}
				public EnterBoatRouteCallbackHelper(Sim sim)
				{
					mSim = sim;
				}

				public void RouteCallback(Route r, RouteEvent re)
				{
					mSim.RestoreExitReasonsInterruptForMultiPortalRouteWithValidation();

					r.UnregisterCallback(new RouteCallback(RouteCallback));
					SimDescription sim = mSim.SimDescription;
					bool canSwim = sim.ChildOrAbove && sim.IsHuman;

					r.SetOption(Route.RouteOption.EnableWaterPlanning, canSwim);
				}
			}

			protected override bool Run()
			{
				Vector3 destination;
				Vector3 destinationFwd;
				Target.FindGoodPlaceToEnterBoat(out destination, out destinationFwd);

				// Interrupting exit reasons are suspended for the multi-portal route and restored
				// by EnterBoatRouteCallbackHelper after the first completed segment.
				Actor.SetExitReasonsInterruptForMultiPortalRouteWithValidation();

				// The fade-out and fade-in hide the jump from the deck to the water.
				Actor.FadeOut(true);
				Actor.SetPosition(destination);
				Actor.SetForward(destinationFwd);
				Actor.FadeIn(false);

				Route r = Actor.RoutingComponent.GetCurrentRoute();
				// Marking the destination passable lets the route finish at a point that would
				// otherwise be blocked.
				r.SetOption2(Route.RouteOption2.DestinationPassable, true);

				EnterBoatRouteCallbackHelper helper = new EnterBoatRouteCallbackHelper(Actor);
				r.RegisterCallback(new RouteCallback(helper.RouteCallback), RouteCallbackType.PostRoute, RouteCallbackConditions.SegmentComplete);
				return true;
			}
		}

		/// <summary>
		/// Cheat that lists every houseboat lot that is not a world lot and has no houseboat yet,
		/// and parents the picked lot to this houseboat; offered only while this houseboat has no
		/// lot.
		/// </summary>
		private class DEBUG_SetHouseboatLot : ImmediateInteraction<Sim, Houseboat>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<Sim, Houseboat, DEBUG_SetHouseboatLot>
			{
				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return "DEBUG: Set Houseboat Lot";
				}

				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.mHouseboatLotId == 0;
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = 1;

					headers = new List<ObjectPicker.HeaderInfo>();
					headers.Add(new ObjectPicker.HeaderInfo("Lot", "Description", 250));

					listObjs = new List<ObjectPicker.TabInfo>();
					listObjs.Add(new ObjectPicker.TabInfo(string.Empty, string.Empty, new List<ObjectPicker.RowInfo>()));

					EditTownModel model = Responder.Instance.EditTownModel as EditTownModel;

					foreach (Lot lot in LotManager.AllLots)
					{
						if (!lot.IsWorldLot && lot.IsHouseboatLot())
						{
							if (lot.GetHouseboat() == null)
							{
								List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();
								// Label falls back from lot name to address to the localized
								// commercial subtype, and finally to the lot id as hexadecimal
								// padded to 16 characters.
								string name = lot.Name ?? lot.Address ?? model.CommercialSubTypeLocalizedName(lot.CommercialLotSubType) ?? string.Format("{0,16:x}", lot.LotId);
								columns.Add(new ObjectPicker.ThumbAndTextColumn(lot.GetThumbnailKey(), name));
								listObjs[0].RowInfo.Add(new ObjectPicker.RowInfo(lot, columns));
							}
						}
					}

					if (listObjs.Count == 0)
					{
						NumSelectableRows = 0;
						listObjs = null;
						headers = null;
					}
				}
			}

			protected override bool Run()
			{
				Lot lot = GetSelectedObject() as Lot;

				if (lot == null)
				{
					return false;
				}

				Target.SetHouseboatLot(lot);
				return true;
			}
		}

		private class DEBUG_UnsetHouseboatLot : ImmediateInteraction<Sim, Houseboat>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<Sim, Houseboat, DEBUG_UnsetHouseboatLot>
			{
				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return "DEBUG: Unset Houseboat Lot";
				}

				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.mHouseboatLotId != 0;
				}
			}

			protected override bool Run()
			{
				Target.UnsetHouseboatLot();
				return true;
			}
		}

		private class DEBUG_CreateHouseboatLot : ImmediateInteraction<Sim, Houseboat>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<Sim, Houseboat, DEBUG_CreateHouseboatLot>
			{
				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return "DEBUG: Create Houseboat Lot";
				}

				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			protected override bool Run()
			{
				HouseboatInfo houseboatInfo = HouseboatUtils.GetInfo(Target.Size);

				// Creates a residential lot sized from this houseboat's info; a lot id that
				// LotManager cannot resolve makes the cheat fail without changing the houseboat.
				ulong lotId = World.CreateHouseboatLot(houseboatInfo.Width, houseboatInfo.Height, LotType.Residential, 0u);
				Lot lot = LotManager.GetLot(lotId);

				if (lot == null)
				{
					return false;
				}

				Target.SetHouseboatLot(lot);
				return true;
			}
		}

		private class DEBUG_DeleteHouseboatLot : ImmediateInteraction<Sim, Houseboat>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<Sim, Houseboat, DEBUG_DeleteHouseboatLot>
			{
				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return "DEBUG: Delete Houseboat Lot";
				}

				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			protected override bool Run()
			{
				// The lot is unparented before it is deleted; with no lot (id 0) nothing happens
				// and the cheat still succeeds.
				ulong lotId = Target.GetHouseboatLotId();

				if (lotId != 0)
				{
					Target.UnsetHouseboatLot();
					World.DeleteHouseboatLot(lotId);
				}

				return true;
			}
		}

		/// <summary>
		/// Cheat on any clicked object that routes the houseboat under the active sim to the
		/// clicked point with no driver, the same way the autopilot does.
		/// </summary>
		public class DEBUG_GoHere : ImmediateInteraction<Sim, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private GameObjectHit mHit;

			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);
				mHit = parameters.Hit;
			}

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, DEBUG_GoHere>
			{
				protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
				{
					return "Debug: Active Houseboat Go Here";
				}

				public override string[] GetPath(bool isFemale)
				{
					return Terrain.kIslandPath;
				}

				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return GetActiveHouseboat() != null;
				}
			}

			protected override bool Run()
			{
				Houseboat houseboat = GetActiveHouseboat();
				if (houseboat != null)
				{
					houseboat.RouteToRadialRange(null, mHit.mPoint);
				}
				return true;
			}
		}

		/// <summary>
		/// Cheat that lists port commercial lots holding at least one Gangway and links this
		/// houseboat to the picked lot's gangway through SetPortGangway.
		/// </summary>
		private class DEBUG_SetPortLotTo : ImmediateInteraction<Sim, Houseboat>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<Sim, Houseboat, DEBUG_SetPortLotTo>
			{
				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return "DEBUG: Set Port Lot To";
				}

				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = 1;

					headers = new List<ObjectPicker.HeaderInfo>();
					headers.Add(new ObjectPicker.HeaderInfo("Lot", "Description", 250));

					listObjs = new List<ObjectPicker.TabInfo>();
					listObjs.Add(new ObjectPicker.TabInfo(string.Empty, string.Empty, new List<ObjectPicker.RowInfo>()));

					EditTownModel model = Responder.Instance.EditTownModel as EditTownModel;

					foreach (Lot lot in LotManager.GetCommercialLots(CommercialLotSubType.kEP10_Port))
					{
						if (lot.CountObjects<Gangway>() > 0)
						{
							List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();
							string name = lot.Name ?? lot.Address ?? model.CommercialSubTypeLocalizedName(lot.CommercialLotSubType) ?? string.Format("{0,16:x}", lot.LotId);
							columns.Add(new ObjectPicker.ThumbAndTextColumn(lot.GetThumbnailKey(), name));
							listObjs[0].RowInfo.Add(new ObjectPicker.RowInfo(lot, columns));
						}
					}

					if (listObjs.Count == 0)
					{
						NumSelectableRows = 0;
						listObjs = null;
						headers = null;
					}
				}
			}

			protected override bool Run()
			{
				Lot lot = GetSelectedObject() as Lot;
				Gangway gangway = (lot == null ? null : lot.GetGangway());

				if (gangway == null)
				{
					return false;
				}

				Target.SetPortGangway(gangway);
				return true;
			}
		}

		private class DEBUG_VisualizeSlots : ImmediateInteraction<Sim, Houseboat>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<Sim, Houseboat, DEBUG_VisualizeSlots>
			{
				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return "DEBUG: Visualize Slots";
				}

				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			/// <summary>
			/// Draws a circle and a forward line at each listed slot for one second, first on the
			/// houseboat and then, when a deck jig exists, on the jig.
			/// </summary>
			protected override bool Run()
			{
				List<Slot> slots = new List<Slot>();
				slots.Add(kSlotJigContainment);
				foreach (Slot slot in slots)
				{
					Vector3 pos = Target.GetSlotPosition(slot);
					Vector3 dir = Target.GetForwardOfSlot(slot);
					DebugDraw.DrawCircleTimed(pos, 0.5f, Color.Preset.Green, 1.0f);
					DebugDraw.DrawLineTimed(pos, pos + dir, Color.Preset.Yellow, 1.0f);
				}

				// draw slots on jig if it is on the Lot
				HouseboatJig jig = Target.GetHouseboatJig();
				if (jig != null)
				{
					slots.Clear();
					slots.Add(kSlotJigLadder);
					foreach (Slot slot in slots)
					{
						Vector3 pos = jig.GetPositionOfSlot(kSlotJigContainmentLot);
						Vector3 dir = jig.GetForwardOfSlot(kSlotJigContainmentLot);
						DebugDraw.DrawCircleTimed(pos, 0.5f, Color.Preset.Green, 1.0f);
						DebugDraw.DrawLineTimed(pos, pos + dir, Color.Preset.Yellow, 1.0f);
					}
				}

				return true;
			}
		} // DEBUG_VisualizeSlots

		/// <summary>
		/// Docked is the status of a newly created houseboat; Routing is set only by DoRoute while
		/// a route runs.
		/// </summary>
		public enum Status
		{
			StationaryAtSea = 0,
			Routing = 1,
			Docked = 2,
		};

		/// <summary>
		/// AddInteractions creates one definition per Status value under a "Set Status..." submenu,
		/// and Test greys out the entry matching the current status.
		/// </summary>
		private class DEBUG_SetStatus : ImmediateInteraction<Sim, Houseboat>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Houseboat, DEBUG_SetStatus>
			{
				public Status mStatus;

				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.CurrentStatus == this.mStatus)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("Currently selected");
						return false;
					}

					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Set Status..." };
				}

				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return mStatus.ToString();
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Houseboat target, List<InteractionObjectPair> results)
				{
					foreach (Status status in Enum.GetValues(typeof(Status)))
					{
						Definition definition = new Definition();
						definition.mStatus = status;
						results.Add(new InteractionObjectPair(definition, target));
					}
				}
			}

			protected override bool Run()
			{
				Definition def = InteractionDefinition as Definition;
				Target.SetStatus(def.mStatus);
				return true;
			}
		}

		/// <summary>
		/// Cheat that moves the active sim's houseboat to the clicked point; a Docked boat becomes
		/// StationaryAtSea because it is no longer at its gangway.
		/// </summary>
		public class DEBUG_Teleport : ImmediateInteraction<Sim, IGameObject>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			private GameObjectHit mHit;

			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);
				mHit = parameters.Hit;
			}

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, DEBUG_Teleport>
			{
				protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString("Gameplay/Cheats/TeleportHouseboat:InteractionName");
				}

				public override string[] GetPath(bool isFemale)
				{
					return base.GetPath(isFemale);
				}

				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return GetActiveHouseboat() != null;
				}
			}

			protected override bool Run()
			{
				Houseboat houseboat = GetActiveHouseboat();
				if (houseboat != null)
				{
					houseboat.SetPosition(mHit.mPoint);
					if (houseboat.CurrentStatus == Houseboat.Status.Docked)
					{
						houseboat.SetStatus(Houseboat.Status.StationaryAtSea);
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Offers one entry for each ladder geometry state and greys out the one matching
		/// mLadderEnabled.
		/// </summary>
		private class DEBUG_SetGeoState : ImmediateInteraction<Sim, Houseboat>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Houseboat, DEBUG_SetGeoState>
			{
				public bool mEnable = false;

				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.mLadderEnabled == this.mEnable)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("Currently selected");
						return false;
					}

					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Set Geo State..." };
				}

				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					return mEnable ? kGeoStateLadderOn : kGeoStateLadderOff;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Houseboat target, List<InteractionObjectPair> results)
				{
					Definition definition = new Definition();
					definition.mEnable = true;
					results.Add(new InteractionObjectPair(definition, target));

					definition = new Definition();
					definition.mEnable = false;
					results.Add(new InteractionObjectPair(definition, target));
				}
			}

			protected override bool Run()
			{
				Definition def = InteractionDefinition as Definition;
				Target.SetLadder(def.mEnable);
				return true;
			}
		}

		/// <summary>
		/// Routing stress test that repeatedly teleports the actor one unit behind the start slot
		/// and routes to one unit behind the other end, between the gangway and the deck jig, until
		/// a default exit reason appears.
		/// </summary>
		private class DEBUG_GangwayTest : Interaction<Sim, Houseboat>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Houseboat, DEBUG_GangwayTest>
			{
				public bool ToHouseboat = true;

				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return (actor != null);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Debug: Routing Tests..." };
				}

				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					string str = "Gangway";
					str += ", ";
					str += ToHouseboat ? "to houseboat" : "from houseboat";
					return str;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Houseboat target, List<InteractionObjectPair> results)
				{
					Definition definition = new Definition();

					definition.ToHouseboat = false;
					results.Add(new InteractionObjectPair(definition, target));

					definition = new Definition();
					definition.ToHouseboat = true;
					results.Add(new InteractionObjectPair(definition, target));
				}
			}

			protected override bool Run()
			{
				Definition def = InteractionDefinition as Definition;
				HouseboatJig jig = Target.GetHouseboatJig();
				Gangway gangway = Target.GetPortGangway();
				if (jig == null || gangway == null)
				{
					return false;
				}

				Vector3 gangwayPos = gangway.GetPositionOfSlot(Houseboat.kSlotLadderBottom);
				Vector3 gangwayFwd = gangway.GetForwardOfSlot(Houseboat.kSlotLadderBottom);

				Vector3 jigPos = jig.GetPositionOfSlot(kSlotLadderTop);
				Vector3 jigFwd = jig.GetForwardOfSlot(kSlotLadderTop);

				Vector3 startPos, startFwd, routePos;
				if (def.ToHouseboat)
				{
					// Subtracting the forward vector puts the point one unit behind the slot along
					// its facing.
					startPos = gangwayPos - (1.0f * gangwayFwd);
					startFwd = gangwayFwd;
					routePos = jigPos - (1.0f * jigFwd);
				}
				else
				{
					startPos = jigPos - (1.0f * jigFwd);
					startFwd = jigFwd;
					routePos = gangwayPos - (1.0f * gangwayFwd);
				}

				// Route failures are cleared after each pass so only a real cancel ends the loop.
				while (!Actor.HasExitReason(ExitReason.Default))
				{
					// The dynamic footprint is off during the teleport and back on before routing,
					// so the sim's own footprint does not interfere with placing it.
					Actor.SimRoutingComponent.DisableDynamicFootprint();
					Actor.SetPosition(startPos);
					Actor.SetForward(startFwd);
					Actor.SimRoutingComponent.EnableDynamicFootprint();
					Actor.RouteToPoint(routePos);
					Actor.RemoveExitReason(ExitReason.RouteFailed);
				}

				return true;
			}
		}

		/// <summary>
		/// Routing stress test between the water three units off the bottom ladder slot and three
		/// units off the deck jig's ladder slot, switching the actor into swimming or standing
		/// posture to match the start point on each pass.
		/// </summary>
		private class DEBUG_LadderTest : Interaction<Sim, Houseboat>, ITransitionForcesGetOutIntoWater
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Houseboat, DEBUG_LadderTest>
			{
				public bool ToHouseboat = true;

				protected override bool Test(Sim actor, Houseboat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return (actor != null);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Debug: Routing Tests..." };
				}

				protected override string GetInteractionName(Sim actor, Houseboat target, InteractionObjectPair iop)
				{
					string str = "Ladder";
					str += ", ";
					str += ToHouseboat ? "to houseboat" : "from houseboat";
					return str;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Houseboat target, List<InteractionObjectPair> results)
				{
					Definition definition = new Definition();

					definition.ToHouseboat = false;
					results.Add(new InteractionObjectPair(definition, target));

					definition = new Definition();
					definition.ToHouseboat = true;
					results.Add(new InteractionObjectPair(definition, target));
				}
			}

			protected override bool Run()
			{
				Definition def = InteractionDefinition as Definition;

				while (!Actor.HasExitReason(ExitReason.Default))
				{
					Actor.SimRoutingComponent.DisableDynamicFootprint();

					Vector3 startPos, startFwd, routePos, routeFwd;
					if (def.ToHouseboat)
					{
						GetPositionOnWater(out startPos, out startFwd);
						GetPositionOnHouseboat(out routePos, out routeFwd);
						// The swimming posture is created only if the actor is not already
						// swimming, so repeated passes do not stack postures.
						PutActorInSwimmingPosture();
					}
					else
					{
						GetPositionOnHouseboat(out startPos, out startFwd);
						GetPositionOnWater(out routePos, out routeFwd);
						PutActorInStandingPosture();
					}

					Actor.SetPosition(startPos);
					Actor.SetForward(startFwd);
					Actor.SimRoutingComponent.EnableDynamicFootprint();
					Actor.RouteToPoint(routePos);
					Actor.RemoveExitReason(ExitReason.RouteFailed);
				}

				return true;
			}

			private void GetPositionOnWater(out Vector3 pos, out Vector3 fwd)
			{
				pos = Target.GetPositionOfSlot(Houseboat.kSlotLadderBottom);
				fwd = Target.GetForwardOfSlot(Houseboat.kSlotLadderBottom);
				pos = pos - (3.0f * fwd);
			}

			private void GetPositionOnHouseboat(out Vector3 pos, out Vector3 fwd)
			{
				HouseboatJig jig = Target.GetHouseboatJig();
				pos = jig.GetPositionOfSlot(kSlotJigLadder);
				fwd = jig.GetForwardOfSlot(kSlotJigLadder);
				pos = pos - (3.0f * fwd);
			}

			private void PutActorInSwimmingPosture()
			{
				if (Actor.Posture is SwimmingInPool)
				{
					return;
				}

				Ocean ocean = Ocean.Singleton;
				if (ocean != null)
				{
					SwimmingInPool posture = new SwimmingInPool(ocean, Actor);
					posture.mMermaidTailDisabled = false;
					Actor.Posture = posture;
					Actor.RequestWalkStyle(Sim.WalkStyle.SwimInPool);
					posture.StartSwimmingUpdates(false);
					ResourceKey poseKey = Actor.GetDefaultPoseResourceKey(Actor.Posture);
					// Plays the default pose for the new posture at once so the sim does not keep
					// the previous stance.
					Animation.PlayAnimation(Actor.ObjectId, 10000u, poseKey);
				}
			}

			private void PutActorInStandingPosture()
			{
				if (Actor.Posture is SwimmingInPool)
				{
					Actor.PopPosture();
					ResourceKey poseKey = Actor.GetDefaultPoseResourceKey(Actor.Posture);
					Animation.PlayAnimation(Actor.ObjectId, 10000u, poseKey);
				}
			}
		}

		private const Slot kSlotJigContainmentLot = (Slot)824351309L;
		/// <summary>
		/// 0 means no deck lot; SetHouseboatLot and UnsetHouseboatLot keep this id in step with the
		/// lot's parent link.
		/// </summary>
		private ulong mHouseboatLotId = 0;
		/// <summary>
		/// Set only while DoRoute runs; null for autopilot and cheat routes.
		/// </summary>
		private Sim mDriver = null;
		/// <summary>
		/// Non-null only while DoRoute runs; WaitForSafeToRoute waits for it to clear, and
		/// CancelAutopilot stops it.
		/// </summary>
		private Route mCurrentRoute = null;
		private Status mStatus = Status.Docked;
		/// <summary>
		/// Mirrors the current ladder geometry state so SetLadder changes the geometry only on a
		/// real change.
		/// </summary>
		private bool mLadderEnabled = false;
		/// <summary>
		/// Idle animation state machine; null while idling is stopped, which is how StartIdle
		/// avoids acquiring a second one.
		/// </summary>
		private StateMachineClient mIdleStateMachine = null;

		/// <summary>
		/// One queued autopilot job. ProcessRoute sets IsRunning around Execute so CancelAutopilot
		/// can tell whether the head of the queue is the route now moving the boat.
		/// </summary>
		[Persistable]
		private abstract class AutopilotRoute
		{
			private bool mIsRunning = false;

			protected abstract bool Execute(Houseboat houseboat);

			public bool IsRunning { get { return mIsRunning; } }

			public bool ProcessRoute(Houseboat houseboat)
			{
				mIsRunning = true;
				bool success = Execute(houseboat);
				mIsRunning = false;
				return success;
			}

			/// <summary>
			/// Defaults to true; AutopilotReturnToPort answers false, so a return to port is
			/// neither stopped nor pruned when a stop is requested.
			/// </summary>
			virtual public bool Cancellable
			{
				get
				{
					return true;
				}
			}
		}

		private class AutopilotRouteToDestination : AutopilotRoute
		{
			private Vector3 mDestination = Vector3.Invalid;

			private AutopilotRouteToDestination()
			{
			}

			public AutopilotRouteToDestination(Vector3 destination)
			{
				mDestination = destination;
			}

			protected override bool Execute(Houseboat houseboat)
			{
				// Driverless route, so WaitForSafeToRoute stops waiting only when an autopilot
				// stop is requested.
				return houseboat.RouteToRadialRange(null, mDestination);
			}
		}

		private class AutopilotReturnToPort : AutopilotRoute
		{
			protected override bool Execute(Houseboat houseboat)
			{
				return houseboat.ReturnToPort(null);
			}

			public override bool Cancellable
			{
				get
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Null when no autopilot is active; the first enqueue creates the list and starts
		/// AutopilotFunction, which sets it back to null when it finishes.
		/// </summary>
		private List<AutopilotRoute> mAutopilotRoutes = null;
		/// <summary>
		/// Set by CancelAutopilot; makes driverless waits give up and prunes cancellable jobs, and
		/// is cleared when the queue drains or the boat resets.
		/// </summary>
		private bool mAutopilotStopRequested = false;

		/// <summary>
		/// HasAutoPilotUpgrade gates AutopilotAllowed, and IsSetToFastSpeed selects the running
		/// walk style in GetBoatWalkStyle.
		/// </summary>
		public bool HasAutoPilotUpgrade = false;
		public bool HasEngineSpeedUpgrade = false;
		public bool HasFoghornUpgrade = false;
		public bool IsSetToFastSpeed = false;
		/// <summary>
		/// Event listeners registered by interactions such as GoBelowDeck, which
		/// AddListenersOnStartup adds to the EventTracker again on startup.
		/// </summary>
		private List<EventListener> mListenersToReaddOnStartup = null;

		public Status CurrentStatus
		{
			get { return mStatus; }
		}

		public Route CurrentRoute
		{
			get { return mCurrentRoute; }
		}

		/// <summary>
		/// The running job stays at index 0 until ProcessRoute returns, so this stays true for the
		/// whole of the last job.
		/// </summary>
		public bool IsAutopiloting
		{
			get { return (mAutopilotRoutes != null && mAutopilotRoutes.Count > 0); }
		}

		public int AutopilotQueueCount
		{
			get { return (mAutopilotRoutes != null ? mAutopilotRoutes.Count : 0); }
		}

		/// <summary>
		/// Requires the upgrade, no one using the boat, and no stop request still being processed.
		/// </summary>
		public bool AutopilotAllowed
		{
			get { return HasAutoPilotUpgrade && !InUse && !mAutopilotStopRequested; }
		}

		public bool IsDocked
		{
			get { return (CurrentStatus == Status.Docked); }
		}

		/// <summary>
		/// Adds the boat routing and portal components, schedules the NPC move-port check, re-adds
		/// stored listeners, exposes the below-deck and helm interactions, and starts the idle
		/// animation.
		/// </summary>
		public override void OnStartup()
		{
			AddComponent<BoatRoutingComponent>();
			AddComponent<HouseboatPortalComponent>();

			AddNpcMovePortAlarm();
			AddListenersOnStartup();

			AddInteraction(GoBelowDeck.Singleton);
			AddInteraction(Helm.HouseboatProxy.Singleton);

			StartIdle();
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(DEBUG_SetHouseboatLot.Singleton);
			debugInteractions.Add(DEBUG_UnsetHouseboatLot.Singleton);
			debugInteractions.Add(DEBUG_SetPortLotTo.Singleton);
			debugInteractions.Add(DEBUG_VisualizeSlots.Singleton);
			debugInteractions.Add(DEBUG_SetStatus.Singleton);
			debugInteractions.Add(DEBUG_CreateHouseboatLot.Singleton);
			debugInteractions.Add(DEBUG_DeleteHouseboatLot.Singleton);
			debugInteractions.Add(DEBUG_SetGeoState.Singleton);
			debugInteractions.Add(DEBUG_GangwayTest.Singleton);
			debugInteractions.Add(DEBUG_LadderTest.Singleton);
		}

		protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
		{
			buildBuyInteractions.Add(DEBUG_SetHouseboatLot.Singleton);
			buildBuyInteractions.Add(DEBUG_UnsetHouseboatLot.Singleton);
			base.AddBuildBuyInteractions(buildBuyInteractions);
		}

		private void EnableDynamicFootprint()
		{
			BoatRoutingComponent r = RoutingComponent as BoatRoutingComponent;
			if (r != null)
				r.EnableDynamicFootprint();
		}

		private void DisableDynamicFootprint()
		{

			BoatRoutingComponent r = RoutingComponent as BoatRoutingComponent;
			if (r != null)
				r.DisableDynamicFootprint();
		}

		/// <summary>
		/// A reset interrupts any route, so route state is cleared, a Routing boat becomes
		/// StationaryAtSea and the footprint is re-enabled; the autopilot queue is dropped because
		/// its one-shot function is disposed on reset. Idle is stopped before the base reset and
		/// started again after it.
		/// </summary>
		protected override void DoReset(ResetInformation resetInformation)
		{
			mDriver = null;
			mCurrentRoute = null;
			if (CurrentStatus == Status.Routing)
				SetStatus(Status.StationaryAtSea);
			EnableDynamicFootprint();

			OnAutopilotReset();

			StopIdle(true);
			base.DoReset(resetInformation);
			StartIdle();
		}

		/// <summary>
		/// Unlinks the gangway, deletes the deck lot and removes the NPC alarm before the base
		/// disposal.
		/// </summary>
		public override void Dispose()
		{
			StopIdle(true);

			UnsetPortGangway();
			DetachAndDestroyHouseboatLot();
			RemoveNpcMovePortAlarm();

			DisableDynamicFootprint();

			base.Dispose();
		}

		/// <summary>
		/// Stores the deck lot id and the gangway guid value under this object's id.
		/// </summary>
		public void SaveWorldBuilderData()
		{
			WorldBuilderData.Set<ulong>(kWorldBuilderDataName, ObjectId, "HouseboatLotId", mHouseboatLotId);
			WorldBuilderData.Set<ulong>(kWorldBuilderDataName, ObjectId, "PortGangwayId", mPortGangwayId.Value);
		}

		/// <summary>
		/// Pairs of entries: each numeric key, as a string, followed by the name it maps to when
		/// loading.
		/// </summary>
		private static readonly string[] kWorldBuilderDataKeyRemap = new string[]
		{	
			Houseboat.kHouseboatLotId.ToString(),			"HouseboatLotId",
			Houseboat.kPortGangwayId.ToString(),			"PortGangwayId"
		};

		/// <summary>
		/// The key remap must be set before the Get calls so values stored under the numeric keys
		/// are found under the names; after reading, the lot and gangway links are rebuilt.
		/// </summary>
		public void LoadWorldBuilderData()
		{
			ulong gangwayId = 0;

			WorldBuilderData.SetKeyRemap(kWorldBuilderDataKeyRemap);

			WorldBuilderData.Get<ulong>(kWorldBuilderDataName, ObjectId, "HouseboatLotId", ref mHouseboatLotId);
			WorldBuilderData.Get<ulong>(kWorldBuilderDataName, ObjectId, "PortGangwayId", ref gangwayId);

			mPortGangwayId = new ObjectGuid(gangwayId);

			PostLoadWorldBuilderDataFixup();
		}

		/// <summary>
		/// Re-parents the stored lot and re-links the stored gangway when they still exist, then
		/// corrects the Docked status from the boat's position; the footprint is re-enabled unless
		/// the boat is mid-route.
		/// </summary>
		private void PostLoadWorldBuilderDataFixup()
		{
			Lot houseboatLot = LotManager.GetLot(mHouseboatLotId);
			if (houseboatLot != null)
			{
				SetHouseboatLot(houseboatLot);
			}

			Gangway gangway = GameObject.GetObject<Gangway>(mPortGangwayId);
			if (gangway != null)
			{
				SetPortGangway(gangway);
				DockedStatusFixup();
			}

			if (mStatus != Status.Routing)
			{
				(RoutingComponent as BoatRoutingComponent).EnableDynamicFootprint();
			}
		}

		/// <summary>
		/// Marks the boat Docked when it sits on its gangway's docking slot. The squared distance
		/// must be under 0.00001, meaning the boat is within about 0.0032 units of the slot.
		/// </summary>
		private void DockedStatusFixup()
		{
			if (CurrentStatus != Status.Docked)
			{
				Gangway gangway = GetPortGangway();

				if (gangway != null)
				{
					HouseboatInfo houseboatInfo = HouseboatUtils.GetInfo(Size);
					Vector3 dockingSlotPos = gangway.GetPositionOfSlot(houseboatInfo.DockingSlot);

					if ((Position - dockingSlotPos).LengthSqr() < 0.00001f)
					{
						SetDocked();
					}
				}
			}
		}

		public Sim GetDriver()
		{
			return mDriver;
		}

		/// <summary>
		/// With a deck lot, every sim on that lot is an occupant; without one the array holds only
		/// mDriver, which can be a null element when no one is driving.
		/// </summary>
		public Sim[] GetOccupants()
		{
			Lot lot = GetHouseboatLot();

			if (lot != null)
			{
				List<Sim> occupants = new List<Sim>(lot.GetSims());
				return occupants.ToArray();
			}
			else
			{
				//Return just the driver, since they're the only thing likely to be able to "come with" the boat when going somewhere else.
				return new Sim[] { mDriver };
			}
		}

		/// <summary>
		/// Occupants ride on the deck lot, so the boat reports no passenger seats.
		/// </summary>
		public int GetMaxNumPassengers()
		{
			return 0;
		}

		/// <summary>
		/// Idle animation stops when a route starts and restarts in OnRouteFinishedAsBoat.
		/// </summary>
		public void OnRouteStarted()
		{
			StopIdle(false);
		}

		public void PostScriptAdaptorRoute()
		{
		}

		public void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
		{

		}

		public void OnRouteFinishedAsBoat()
		{
			StartIdle();
		}

		/// <summary>
		/// Example: a fast-speed boat on a normal route runs; the same boat on a slow route walks,
		/// as does any boat not set to fast speed.
		/// </summary>
		public Sim.WalkStyle GetBoatWalkStyle(bool isSlow)
		{
			if (!isSlow && IsSetToFastSpeed)
			{
				return Sim.WalkStyle.HouseboatObjectRun;
			}
			else
			{
				return Sim.WalkStyle.HouseboatObjectWalk;
			}
		}

		public Sim.WalkStyle GetRiderWalkStyle(GameObject rider, bool isSlow)
		{
			return Sim.WalkStyle.AutoSelect;
		}

		public CASAgeGenderFlags GetBoatSpecies()
		{
			return HouseboatUtils.GetInfo(Size).Species;
		}

		public BoatType GetBoatType()
		{
			return BoatType.Houseboat;
		}

		public bool IsSlaveRoute(ref List<GameObject> slaveRiders, ref bool bSlavesRoute, Route processedPath)
		{
			return false;
		}

		public Dictionary<ulong, AlarmHandle> SeasicknessAlarms
		{
			get { return mSeasicknessAlarms; }
		}

		public bool UsesTurnHelperFootprint()
		{
			return false;
		}

		/// <summary>
		/// Export the content of an CAP entry into the ResKeyTable
		/// </summary>
		/// <param name="resKeyTable"> ResKeyTable that will keep track of all the resource keys used</param>
		/// <param name="objIdTable"> ObjIdTable that will contain the temporary (= during export) objectid of this object.</param>
		/// <param name="writer"> PropertyStreamWriter that will hold content data that can directly be persisted.</param>
		/// <returns> True if success, false otherwise. </returns>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			// Export is refused in the edit-town state, so the base export only runs in other game
			// states.
			if (GameStates.IsEditTownState)
			{
				return false;
			}

			return base.ExportContent(resKeyTable, objIdTable, writer);
		}

		/// <summary>
		/// Keeps a static list of houseboat guids per route handle; returns false when the guid is
		/// already registered for that handle, so a duplicate is never added.
		/// </summary>
		public static bool RegisterHouseboatRoute(uint routeHandle, ObjectGuid houseboatGuid)
		{
			List<ObjectGuid> houseboats = null;
			if (!sRouteHouseboatMap.TryGetValue(routeHandle, out houseboats))
			{
				houseboats = new List<ObjectGuid>();
				sRouteHouseboatMap[routeHandle] = houseboats;
			}
			if (houseboats.Contains(houseboatGuid))
			{
				return false;
			}
			houseboats.Add(houseboatGuid);
			return true;
		}

		/// <summary>
		/// Removes the guid and drops the handle's entry once its list is empty, so the map holds
		/// no empty lists.
		/// </summary>
		public static void UnregisterHouseboatRoute(uint routeHandle, ObjectGuid houseboatGuid)
		{
			List<ObjectGuid> houseboats = null;
			if (sRouteHouseboatMap.TryGetValue(routeHandle, out houseboats))
			{
				houseboats.Remove(houseboatGuid);
				if (houseboats.Count == 0)
				{
					sRouteHouseboatMap.Remove(routeHandle);
				}
			}
		}

		/// <summary>
		/// Fails when a lot is already attached; if the created id does not resolve to a lot, the
		/// id is reset to 0 so the boat stays lot-less.
		/// </summary>
		public bool CreateAndAttachHouseboatLot()
		{
			if (mHouseboatLotId != 0)
			{
				return false;
			}

			HouseboatInfo houseboatInfo = HouseboatUtils.GetInfo(Size);

			mHouseboatLotId = World.CreateHouseboatLot(houseboatInfo.Width, houseboatInfo.Height, LotType.Residential, 0);

			Lot lot = LotManager.GetLot(mHouseboatLotId);
			if (lot == null)
			{
				mHouseboatLotId = 0;
				return false;
			}

			SetHouseboatLot(lot);
			return true;
		}

		/// <summary>
		/// Does nothing unless EP10 is installed; otherwise unparents the lot, deletes it in the
		/// world and clears the id.
		/// </summary>
		private void DetachAndDestroyHouseboatLot()
		{
			if (!GameUtils.IsInstalled(ProductVersion.EP10))
			{
				return;
			}

			Lot lot = GetHouseboatLot();
			if (lot != null)
			{
				lot.UnparentFromHouseboat();
			}
			World.DeleteHouseboatLot(mHouseboatLotId);
			mHouseboatLotId = 0;
		}

		public ulong GetHouseboatLotId()
		{
			return mHouseboatLotId;
		}

		/// <summary>
		/// An id of 0 returns null without asking LotManager.
		/// </summary>
		public Lot GetHouseboatLot()
		{
			if (mHouseboatLotId == 0)
			{
				return null;
			}
			Lot lot = LotManager.GetLot(mHouseboatLotId);
			return lot;
		}

		/// <summary>
		/// Unlinks the lot from the boat without deleting it, so the lot can be picked again by
		/// DEBUG_SetHouseboatLot.
		/// </summary>
		private void UnsetHouseboatLot()
		{
			Lot lot = GetHouseboatLot();
			if (lot != null)
			{
				lot.UnparentFromHouseboat();
			}
			mHouseboatLotId = 0;
		}

		/// <summary>
		/// Overwrites the stored id without unparenting a previous lot, so callers unset any
		/// earlier lot first when one exists.
		/// </summary>
		private void SetHouseboatLot(Lot lot)
		{
			mHouseboatLotId = lot.LotId;
			lot.ParentToHouseboat(this);
		}

		/// <summary>
		/// Rotates the point into the houseboat's local frame and compares it with the lot
		/// containment slot. It passes when the point is no more than 0.75 above the slot and
		/// within 0.25 + Width/2 - 1 sideways and 0.25 + Height/2 - 1 lengthwise; for example a
		/// Width of 10 allows 4.25 units either side.
		/// </summary>
		private bool IsPointBelowDeck(Vector3 worldPos)
		{
			Vector3 pos = Position;
			// The inverse of the facing rotation turns world offsets into offsets along the boat's
			// own axes.
			Quaternion q = ~Quaternion.MakeFromForwardVector(ForwardVector);
			Vector3 worldOffset = worldPos - pos;
			Vector3 localOffset = Quaternion.VRotate(q, worldOffset);
			Vector3 deckContainment = GetPositionOfSlot(kSlotLotContainment);
			Vector3 localContainment = Quaternion.VRotate(q, deckContainment - pos);

			HouseboatInfo houseboatInfo = HouseboatUtils.GetInfo(Size);

			float deltaHeight = localOffset.y - localContainment.y;
			if (deltaHeight > 0.75f)
				return false;
			float deltaWidth = localOffset.x - localContainment.x;
			if (Math.Abs(deltaWidth) > 0.25f + (0.5f * houseboatInfo.Width) - 1.0f)
				return false;
			float deltaLength = localOffset.z - localContainment.z;
			if (Math.Abs(deltaLength) > 0.25f + (0.5f * houseboatInfo.Height) - 1.0f)
				return false;
			return true;
		}

		public HouseboatJig GetHouseboatJig()
		{
			Lot houseboatLot = GetHouseboatLot();
			if (houseboatLot != null)
			{
				return houseboatLot.GetHouseboatJig();
			}
			return null;
		}

		public Gangway GetPortGangway()
		{
			if (mPortGangwayId == ObjectGuid.InvalidObjectGuid)
			{
				return null;
			}

			Gangway gangway = GameObject.GetObject<Gangway>(mPortGangwayId);
			return gangway;
		}

		/// <summary>
		/// Clears the gangway's back-link only when it still points at this houseboat, so a gangway
		/// already given to another houseboat keeps that link.
		/// </summary>
		public void UnsetPortGangway()
		{
			Gangway portGangway = GetPortGangway();
			if (portGangway != null)
			{
				if (portGangway.HouseboatId == ObjectId)
				{
					portGangway.UnsetHouseboat();
				}
			}
			mPortGangwayId = ObjectGuid.InvalidObjectGuid;
		}

		/// <summary>
		/// Unlinks any previous gangway first so no old gangway keeps pointing at this houseboat.
		/// </summary>
		public void SetPortGangway(Gangway gangway)
		{
			UnsetPortGangway();
			mPortGangwayId = gangway.ObjectId;
			gangway.SetHouseboat(this);
		}

		/// <summary>
		/// Called when the gangway goes away; only the id is cleared because there is no gangway
		/// left to unlink.
		/// </summary>
		public void OnPortGangwayDisposed()
		{
			mPortGangwayId = ObjectGuid.InvalidObjectGuid;
		}

		public Lot GetPortLot()
		{
			Gangway portGangway = GetPortGangway();
			Lot portLot = (portGangway == null ? null : portGangway.LotCurrent);
			return portLot;
		}

		/// <summary>
		/// The side effects for the new status run even when it equals the old one; only the HUD
		/// refresh depends on a change. Routing adds seasickness alarms for sims on the deck,
		/// pauses their Seasick buff and lowers the ladder; Docked and StationaryAtSea remove the
		/// alarms and unpause the buff, and only Docked raises the ladder.
		/// </summary>
		private void SetStatus(Status status)
		{
			bool changed = (mStatus != status);
			mStatus = status;
			Lot houseboatLot = null;
			switch (mStatus)
			{
				case Status.Docked:
					Seasickness.RemoveAllSeasicknessAlarms(this);
					UnPauseSeasicknessBuffs();
					SetLadder(false);
					break;
				case Status.Routing:
					houseboatLot = GetHouseboatLot();
					if (houseboatLot != null)
					{
						Seasickness.AddAllSeasicknessAlarms(this, houseboatLot.GetSims());
					}
					PauseSeasicknessBuffs();
					SetLadder(true);
					break;
				case Status.StationaryAtSea:
					Seasickness.RemoveAllSeasicknessAlarms(this);
					UnPauseSeasicknessBuffs();
					break;
				default:
					break;
			}

			if (changed)
			{
				RefreshReturnToPortButton();
			}
		}

		public void SetDocked()
		{
			SetStatus(Status.Docked);
		}

		/// <summary>
		/// Refreshes the sim info panel only when the active sim is selectable and standing on this
		/// boat's deck lot.
		/// </summary>
		public void RefreshReturnToPortButton()
		{
			Sim activeActor = Sim.ActiveActor;
			if (activeActor != null)
			{
				if (activeActor.IsSelectable)
				{
					if (activeActor.LotCurrent.LotId == this.GetHouseboatLotId())
					{
						HudModel hm = Responder.Instance.HudModel as HudModel;
						if (hm != null)
						{
							hm.RequestRefreshCurrentSimInfoSkewer();
						}
					}
				}
			}
		}

		private void UnPauseSeasicknessBuffs()
		{
			Lot houseboatLot = GetHouseboatLot();
			if (houseboatLot != null)
			{
				Sim[] sims = houseboatLot.GetSims().ToArray();
				foreach (Sim s in sims)
				{
					s.BuffManager.UnpauseBuff(BuffNames.Seasick);
				}
			}
		}

		private void PauseSeasicknessBuffs()
		{
			Lot houseboatLot = GetHouseboatLot();
			if (houseboatLot != null)
			{
				Sim[] sims = houseboatLot.GetSims().ToArray();
				foreach (Sim s in sims)
				{
					s.BuffManager.PauseBuff(BuffNames.Seasick);
				}
			}
		}

		private void SetLadder(bool enabled)
		{
			if (mLadderEnabled != enabled)
			{
				mLadderEnabled = enabled;
				SetGeometryState(enabled ? kGeoStateLadderOn : kGeoStateLadderOff);
			}
		}

		/// <summary>
		/// Returns null unless the sim is on this boat's deck lot and the jig exists; the route
		/// ignores the jig and accepts any point within 3 units of the ladder top.
		/// </summary>
		public Route CreateGetInBoatRoute(Sim sim)
		{
			if (sim.LotCurrent.LotId != GetHouseboatLotId())
			{
				return null;
			}

			HouseboatJig jig = GetHouseboatJig();
			if (jig == null)
			{
				return null;
			}

			Route r = sim.CreateRoute();
			r.AddObjectToIgnoreForRoute(jig.ObjectId);
			Vector3 containment = jig.GetPositionOfSlot(Houseboat.kSlotLadderTop);
			r.PlanToPointRadialRange(containment, 0.0f, 3.0f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, 0, null);
			return r;
		}

		/// <summary>
		/// Puts the sim near the ladder top facing away from the slot's forward; fails if there is
		/// no jig or no free spot nearby.
		/// </summary>
		public bool PlaceSimAtEntrance(Sim sim)
		{
			HouseboatJig jig = GetHouseboatJig();
			if (jig == null)
			{
				return false;
			}

			Vector3 position = jig.GetPositionOfSlot(kSlotLadderTop);
			Vector3 fwd = -jig.GetForwardOfSlot(kSlotLadderTop);

			if (!GlobalFunctions.FindGoodLocationNearby(sim, ref position, ref fwd))
			{
				return false;
			}

			sim.SetPosition(position);
			sim.SetForward(fwd);
			return true;
		}

		/// <summary>
		/// Starts from the bottom ladder slot facing outward, then uses a temporary out-of-world
		/// jig to search within 5 units of the point 3 units out for a water spot, passing 2 and
		/// 999 as the depth arguments. When the search fails the ladder slot is returned; the
		/// temporary object is destroyed in the finally block either way.
		/// </summary>
		public void FindGoodPlaceToEnterBoat(out Vector3 pos, out Vector3 fwd)
		{
			pos = GetPositionOfSlot(kSlotLadderBottom);
			fwd = -GetForwardOfSlot(kSlotLadderBottom);
			IGameObject proxy = null;
			try
			{
				proxy = GlobalFunctions.CreateObjectOutOfWorld("simPlaceInWater_jig", ProductVersion.EP10);
				if (proxy != null)
				{
					World.FindGoodLocationParams param = new World.FindGoodLocationParams(pos + (3.0f * fwd));
					param.MaximumSearchRadius = 5;
					Vector3 newPos = pos;
					Vector3 newFwd = fwd;
					if (GlobalFunctions.FindGoodLocationOnWorldAtCustomDepth(
					proxy, param, 2, 999, out newPos, out newFwd))
					{
						pos = newPos;
						fwd = newFwd;
					}
				}
			}
			finally
			{
				if (proxy != null)
				{
					proxy.Destroy();
					proxy = null;
				}
			}
		}

		/// <summary>
		/// Leaves port and waits until movement is allowed, then plans to any point within 10 units
		/// of the target with the dynamic footprint in use and backing turns allowed; the outcome
		/// comes from DoRoute.
		/// </summary>
		public bool RouteToRadialRange(Sim driver, Vector3 point)
		{
			if (!LeavePort(driver))
			{
				return false;
			}

			if (!WaitForSafeToRoute(driver))
			{
				return false;
			}

			//Use a radial range instead of LOS.
			Route route = CreateRoute();
			RadialRangeDestination range = new RadialRangeDestination();
			range.mCenterPoint = point;
			range.mfMinRadius = 0.0f;
			range.mfMaxRadius = 10.0f;
			range.mfPreferredSpacing = 0.15f;
			range.ScoreFunctionWeights[2] = 1.0f;
			route.AddDestination(range);
			route.SetOption(Route.RouteOption.IgnoreUnRoutableAreas, true);
			route.SetOption(Route.RouteOption.LosDestinationsOnly, false);
			route.SetOption(Route.RouteOption.UseDynamicFootprintDuringRoute, true);
			route.SetOption2(Route.RouteOption2.AllowBackupTurnsWhenRoutingAway, true);
			if (driver != null)
			{
				Route.SetDebugIdentifier(Proxy.ObjectId, GetBoatType() + ": " + driver.Name);
			}
			route.Plan();
			return DoRoute(driver, route);
		}

		/// <summary>
		/// Same leave-and-wait steps, then plans to an exact slot on a thin path, ignoring goal
		/// footprints and the containment preference.
		/// </summary>
		public bool RouteToSlot(Sim driver, IGameObject gameObject, Slot slot)
		{
			if (!LeavePort(driver))
			{
				return false;
			}

			if (!WaitForSafeToRoute(driver))
			{
				return false;
			}

			Route route = CreateRoute();
			route.SetOption(Route.RouteOption.IgnoreGoalFootprints, true);
			//Get rid of containment bit.
			route.SetOption(Route.RouteOption.PreferContainmentDestination, false);
			route.SetOption(Route.RouteOption.LosDestinationsOnly, false);
			route.SetOption(Route.RouteOption.UseThinPath, true);
			route.SetOption2(Route.RouteOption2.AllowBackupTurnsWhenRoutingAway, true);
			if (driver != null)
			{
				Route.SetDebugIdentifier(Proxy.ObjectId, GetBoatType() + ": " + driver.Name);
			}
			route.PlanToSlot(gameObject, slot);
			return DoRoute(driver, route);
		}

		/// <summary>
		/// Runs only a successfully planned route; for its duration the boat records the driver and
		/// route and is Routing, and the finally block returns it to StationaryAtSea even if
		/// routing throws. A failed plan or failed route plays the helm failure reaction when
		/// ShouldPlayRouteFail allows it.
		/// </summary>
		public bool DoRoute(Sim driver, Route r)
		{
			bool success = false;
			if (r.PlanResult.Succeeded())
			{
				try
				{
					mDriver = driver;
					mCurrentRoute = r;
					SetStatus(Status.Routing);
					success = DoRoute(r);
				}
				finally
				{
					mDriver = null;
					mCurrentRoute = null;
					SetStatus(Status.StationaryAtSea);
				}
			}

			if (!success)
			{
				if (ShouldPlayRouteFail(driver))
				{
					Helm.HelmPosture helm = driver.Posture as Helm.HelmPosture;
					if (helm != null)
					{
						helm.DoRouteFail();
					}
				}
			}
			return success;
		}

		/// <summary>
		/// A sim-driven route first cancels any autopilot. The loop polls every 10 ticks until no
		/// other route is running and any freeze has passed; it gives up on an autopilot stop
		/// request when driverless, or on a default exit reason for a driver.
		/// </summary>
		private bool WaitForSafeToRoute(Sim driver)
		{
			if (driver != null)
			{
				CancelAutopilot();
			}

			while (true)
			{
				if (CurrentRoute == null)
				{
					if (mSafeToMoveTime == DateAndTime.Invalid)
					{
						return true;
					}
					DateAndTime time = SimClock.CurrentTime();
					if (time > mSafeToMoveTime)
					{
						return true;
					}
				}

				if (driver == null)
				{
					if (mAutopilotStopRequested)
					{
						return false;
					}
				}
				else
				{
					if (driver.HasExitReason(ExitReason.Default))
					{
						return false;
					}
				}

				Simulator.Sleep(10);
			}
		}

		/// <summary>
		/// Example: called at 14:00, routing stays blocked until 14:15 given the 15-minute freeze.
		/// </summary>
		public void FreezeHouseboatMovement()
		{
			DateAndTime time = SimClock.CurrentTime();
			mSafeToMoveTime = SimClock.Add(time, TimeUnit.Minutes, kFreezeHouseboatTime);
		}

		/// <summary>
		/// The failure reaction plays only for a selectable driver who was not cancelled externally
		/// and is on screen enough for high-detail simulation.
		/// </summary>
		private static bool ShouldPlayRouteFail(Sim driver)
		{
			if (driver != null && !driver.HasExitReason(ExitReason.CancelExternal) && driver.Autonomy.IsSufficientlyOnScreenForHighLODSimulation && driver.IsSelectable)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Docks in two legs: route to the gangway's lead slot, enable the gangway's docking
		/// footprint, wait until safe, then back into the docking slot while ignoring the gangway.
		/// Only a completed second leg sets Docked; the footprint is always disabled in the finally
		/// block.
		/// </summary>
		public bool ReturnToPort(Sim driver)
		{
			Gangway gangway = GetPortGangway();
			if (gangway == null)
			{
				return false;
			}

			HouseboatInfo houseboatInfo = HouseboatUtils.GetInfo(Size);
			if (!RouteToSlot(driver, gangway, houseboatInfo.LeadSlot))
			{
				return false;
			}

			try
			{
				Sim[] routeFailedSims;
				// The footprint can fail because sims block it; the first blocking sim's thumbnail
				// is shown in the driver's failure reaction.
				if (!gangway.EnableDockingFootprint(true, out routeFailedSims))
				{
					if ((driver != null) && (routeFailedSims != null) && (routeFailedSims.Length > 0))
					{
						Helm.HelmPosture helm = driver.Posture as Helm.HelmPosture;
						if (helm != null)
						{
							helm.DoRouteFail(driver.GetRouteFailThumbnailKey(routeFailedSims[0]));
						}
					}

					return false;
				}

				if (!WaitForSafeToRoute(driver))
				{
					return false;
				}

				Route r = CreateRoute();
				r.AddObjectToIgnoreForRoute(gangway.ObjectId);
				r.RouteBackwards = true;
				r.SetOption(Route.RouteOption.IgnoreGoalFootprints, true);
				//Get rid of containment bit.
				r.SetOption(Route.RouteOption.PreferContainmentDestination, false);
				r.SetOption(Route.RouteOption.LosDestinationsOnly, false);
				r.SetOption(Route.RouteOption.UseThinPath, true);

				r.PlanToSlot(gangway, houseboatInfo.DockingSlot);

				if (!DoRoute(driver, r))
				{
					return false;
				}

				SetDocked();
				return true;
			}
			finally
			{
				gangway.DisableDockingFootprint();
			}
		}

		/// <summary>
		/// Has nothing to do, and returns true, when the boat is not Docked or has no gangway.
		/// Otherwise it enables the docking footprint and routes to within 10 units of the lead
		/// slot.
		/// </summary>
		public bool LeavePort(Sim driver)
		{
			if (CurrentStatus != Status.Docked)
			{
				return true;
			}

			Gangway gangway = GetPortGangway();
			if (gangway == null)
			{
				return true;
			}

			try
			{
				Sim[] routeFailedSims;
				if (!gangway.EnableDockingFootprint(true, out routeFailedSims))
				{
					if ((driver != null) && (routeFailedSims != null) && (routeFailedSims.Length > 0))
					{
						Helm.HelmPosture helm = driver.Posture as Helm.HelmPosture;
						if (helm != null)
						{
							helm.DoRouteFail(driver.GetRouteFailThumbnailKey(routeFailedSims[0]));
						}
					}

					return false;
				}

				if (!WaitForSafeToRoute(driver))
				{
					return false;
				}

				Route r = CreateRoute();
				r.AddObjectToIgnoreForRoute(gangway.ObjectId);
				HouseboatInfo houseboatInfo = HouseboatUtils.GetInfo(Size);

				RadialRangeDestination range = new RadialRangeDestination();
				range.mCenterPoint = gangway.GetPositionOfSlot(houseboatInfo.LeadSlot);
				range.mfMinRadius = 0.0f;
				range.mfMaxRadius = 10.0f;
				range.mfPreferredSpacing = 0.15f;
				range.ScoreFunctionWeights[2] = 1.0f;
				r.AddDestination(range);
				r.SetOption(Route.RouteOption.IgnoreUnRoutableAreas, true);
				r.SetOption(Route.RouteOption.LosDestinationsOnly, false);
				r.SetOption(Route.RouteOption.UseDynamicFootprintDuringRoute, true);
				r.SetOption2(Route.RouteOption2.AllowBackupTurnsWhenRoutingAway, true);
				r.Plan();
				return DoRoute(driver, r);
			}
			finally
			{
				gangway.DisableDockingFootprint();
				// DoRoute always leaves the status StationaryAtSea, so when the boat failed to
				// move off its docking slot this restores Docked.
				DockedStatusFixup();
			}
		}

		/// <summary>
		/// The first request creates the queue and starts AutopilotFunction as a one-shot disposed
		/// on reset; later requests only append to the running queue.
		/// </summary>
		private void EnqueueAutopilotRoute(AutopilotRoute route)
		{
			if (mAutopilotRoutes == null)
			{
				mAutopilotRoutes = new List<AutopilotRoute>();
				StartOneShotFunction(new Function(AutopilotFunction), GameObject.OneShotFunctionDisposeFlag.OnReset);
			}

			Lazy.Add<List<AutopilotRoute>, AutopilotRoute>(ref mAutopilotRoutes, route);
		}

		/// <summary>
		/// Runs jobs from the head of the queue one at a time and removes each after it finishes,
		/// whatever its result. After a stop request, every cancellable job still queued is
		/// removed, scanning backwards so indices stay valid; the finally block clears the queue
		/// and the stop flag so the next enqueue starts fresh.
		/// </summary>
		private void AutopilotFunction()
		{
			try
			{
				while (mAutopilotRoutes != null && mAutopilotRoutes.Count > 0)
				{
					AutopilotRoute route = mAutopilotRoutes[0];
					route.ProcessRoute(this);

					mAutopilotRoutes.RemoveAt(0);
					if (mAutopilotStopRequested)
					{
						for (int i = (mAutopilotRoutes.Count - 1); i >= 0; --i)
						{
							if (mAutopilotRoutes[i].Cancellable)
							{
								mAutopilotRoutes.RemoveAt(i);
							}
						}
					}
				}
			}
			finally
			{
				mAutopilotRoutes = null;
				mAutopilotStopRequested = false;
			}
		}

		/// <summary>
		/// Only flags the stop; the route in progress is cancelled at once only when the running
		/// head job is cancellable, so a return to port is left to finish.
		/// </summary>
		public void CancelAutopilot()
		{
			if (IsAutopiloting)
			{
				mAutopilotStopRequested = true;

				AutopilotRoute route = mAutopilotRoutes[0];
				if (route.IsRunning && route.Cancellable && (CurrentRoute != null))
				{
					CurrentRoute.Stop(StopMode.CancelRoute);
				}
			}
		}

		private void OnAutopilotReset()
		{
			mAutopilotRoutes = null;
			mAutopilotStopRequested = false;
		}

		public void RequestAutopilotToLocation(Vector3 destination)
		{
			AutopilotRoute route = new AutopilotRouteToDestination(destination);
			EnqueueAutopilotRoute(route);
		}

		public void RequestAutopilotReturnToPort()
		{
			AutopilotRoute route = new AutopilotReturnToPort();
			EnqueueAutopilotRoute(route);
		}

		/// <summary>
		/// Resolves the lot at the point and succeeds only for a houseboat lot with a houseboat
		/// attached; lot id 0 means the point is on no lot.
		/// </summary>
		public static bool IsPointOnHouseboat(Vector3 point, out Houseboat houseboat)
		{
			houseboat = null;

			LotLocation lotLoc = new LotLocation();
			ulong lotId = World.GetLotLocation(point, ref lotLoc);
			if (lotId == 0ul)
			{
				return false;
			}

			Lot lot = LotManager.GetLot(lotId);
			if (lot == null || !lot.IsHouseboatLot())
			{
				return false;
			}

			houseboat = lot.GetHouseboat();
			if (houseboat == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// True for a houseboat lot whose houseboat is away from port and still has a gangway to
		/// return to.
		/// </summary>
		public static bool IsHouseboatLotAndCanReturnToPort(Lot lot)
		{
			if (lot.IsHouseboatLot())
			{
				Houseboat houseboat = lot.GetHouseboat();
				if (houseboat != null)
				{
					if (houseboat.CurrentStatus != Status.Docked)
					{
						if (houseboat.GetPortGangway() != null)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Queues the helm's move-to-port interaction next for the sim, at non-critical NPC
		/// priority, not autonomous and cancellable by the player; fails when the sim has no
		/// preferred helm on its home lot.
		/// </summary>
		public static bool PushSimToMoveHouseboatToPort(Sim sim, Lot portLot)
		{
			Helm helm = Helm.GetPreferredHelm(sim, sim.LotHome);
			if (helm == null)
			{
				return false;
			}

			InteractionDefinition def = new Helm.MoveToPort.Definition(portLot);
			InteractionInstance interaction = def.CreateInstance(helm, sim,
				new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior),
				false, true);
			return sim.InteractionQueue.AddNextIfPossible(interaction);
		}

		public static bool PushSimToReturnHouseboatToPort(Sim sim)
		{
			Helm helm = Helm.GetPreferredHelm(sim, sim.LotHome);
			if (helm == null)
			{
				return false;
			}

			InteractionDefinition def = Helm.ReturnToPort.Singleton;
			InteractionInstance interaction = def.CreateInstance(helm, sim,
				new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior),
				false, true);
			return sim.InteractionQueue.AddNextIfPossible(interaction);
		}

		/// <summary>
		/// Schedules a never-persisted alarm at the time chosen by GetTimeToNextNpcMovePortCheck,
		/// but only when none is pending.
		/// </summary>
		private void AddNpcMovePortAlarm()
		{
			if (mNpcMoveAlarmHandle == AlarmHandle.kInvalidHandle)
			{
				float hoursUntilCheck = GetTimeToNextNpcMovePortCheck();
				mNpcMoveAlarmHandle = AddAlarm(hoursUntilCheck, TimeUnit.Hours, new AlarmTimerCallback(NpcMovePortCallback), "Npc move port alarm", AlarmType.NeverPersisted);
			}
		}

		private void RemoveNpcMovePortAlarm()
		{
			RemoveAlarm(mNpcMoveAlarmHandle);
			mNpcMoveAlarmHandle = AlarmHandle.kInvalidHandle;
		}

		/// <summary>
		/// Clears the handle and records the check time before rescheduling, so the next check is
		/// planned for the following day. Only NPC households act; a successful roll moves the boat
		/// to a random valid port, otherwise a boat StationaryAtSea is sent back to its port. A
		/// random young adult or older member standing on the deck drives.
		/// </summary>
		private void NpcMovePortCallback()
		{
			mNpcMoveAlarmHandle = AlarmHandle.kInvalidHandle;
			mLastNpcMoveCheckTime = SimClock.CurrentTime();
			AddNpcMovePortAlarm();

			Lot houseboatLot = GetHouseboatLot();
			Household household = (houseboatLot == null ? null : houseboatLot.Household);
			if (household == null || household.IsActive)
			{
				return;
			}

			bool isStationaryAtSea = (CurrentStatus == Status.StationaryAtSea);
			bool shouldMovePort = RandomUtil.RandomChance01(kNpcMovePortDailyChance);
			if (!shouldMovePort && !isStationaryAtSea)
			{
				return;
			}

			List<Sim> candidates = new List<Sim>();
			foreach (Sim sim in household.Sims)
			{
				if (sim.SimDescription.YoungAdultOrAbove && sim.LotCurrent == houseboatLot)
				{
					candidates.Add(sim);
				}
			}

			if (candidates.Count == 0)
			{
				return;
			}

			Sim driver = RandomUtil.GetRandomObjectFromList<Sim>(candidates);
			if (shouldMovePort)
			{
				Lot portLot = Helm.GetRandomValidPortForHousehold(household);
				if (portLot == null)
				{
					return;
				}
				PushSimToMoveHouseboatToPort(driver, portLot);
			}
			else if (isStationaryAtSea)
			{
				PushSimToReturnHouseboatToPort(driver);
			}
		}

		/// <summary>
		/// Picks a random hour between the earliest and latest times and adds 24 hours when no
		/// check has run yet or the last check was today, then subtracts the current hour and
		/// clamps at 0. Example: at hour 10 after a check today with a roll of 14, the next check
		/// is 14 + 24 - 10 = 28 hours away.
		/// </summary>
		private float GetTimeToNextNpcMovePortCheck()
		{
			DateAndTime now = SimClock.CurrentTime();
			float hours = RandomUtil.GetFloat(kNpcMovePortEarliestTime, kNpcMovePortLatestTime);
			bool checkTomorrow = (mLastNpcMoveCheckTime == DateAndTime.Invalid) || (now.DayOfWeek == mLastNpcMoveCheckTime.DayOfWeek);
			if (checkTomorrow)
			{
				hours += 24f;
			}
			hours -= now.Hour;
			if (hours < 0f)
			{
				hours = 0f;
			}
			return hours;
		}

		/// <summary>
		/// Stores the listener lazily so AddListenersOnStartup can add it again; it does not add
		/// the listener to the EventTracker itself.
		/// </summary>
		private void RegisterListener(EventListener listener)
		{
			Lazy.Add<List<EventListener>, EventListener>(ref mListenersToReaddOnStartup, listener);
		}

		private void UnregisterListener(EventListener listener)
		{
			Lazy.Remove<List<EventListener>, EventListener>(ref mListenersToReaddOnStartup, listener);
		}

		private void AddListenersOnStartup()
		{
			if (mListenersToReaddOnStartup != null)
			{
				foreach (EventListener listener in mListenersToReaddOnStartup)
				{
					EventTracker.AddListener(listener);
				}
			}
		}

		/// <summary>
		/// Below deck means the deck lot has a basement; no lot means no below deck.
		/// </summary>
		private bool HasBelowDeck()
		{
			Lot houseboatLot = GetHouseboatLot();
			if (houseboatLot == null)
			{
				return false;
			}
			return houseboatLot.HasBasement;
		}

		/// <summary>
		/// A sim counts as below deck when it is on this boat's lot at a negative level, such as
		/// -1.
		/// </summary>
		private bool SimIsBelowDeck(Sim sim)
		{
			if (sim.LotCurrent.LotId != GetHouseboatLotId())
			{
				return false;
			}

			if (sim.Level >= 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Acquires the idle state machine only if none is held and the object id is still valid,
		/// enters it and requests the Idle state.
		/// </summary>
		private void StartIdle()
		{
			if ((mIdleStateMachine == null) && Sims3.SimIFace.Objects.IsValid(ObjectId))
			{
				mIdleStateMachine = StateMachineClient.Acquire(ObjectId, "HouseboatIdle", AnimationPriority.kAPObjectControlLow);
				mIdleStateMachine.SetProductVersion(ProductVersion.EP10);
				mIdleStateMachine.SetActor("houseboat", this);
				mIdleStateMachine.EnterState("houseboat", "Enter");
				mIdleStateMachine.RequestState(false, "houseboat", "Idle");
			}
		}

		/// <summary>
		/// A gentle stop requests the Exit state; an immediate stop resets the machine instead.
		/// Either way it is disposed and the field cleared so StartIdle can run again.
		/// </summary>
		private void StopIdle(bool immediately)
		{
			if (mIdleStateMachine != null)
			{
				if (!immediately)
				{
					mIdleStateMachine.RequestState(true, "houseboat", "Exit");
				}
				else
				{
					mIdleStateMachine.Reset();
				}
				mIdleStateMachine.Dispose();
				mIdleStateMachine = null;
			}
		}

		/// <summary>
		/// The houseboat attached to the lot where the active sim stands, or null when there is no
		/// active sim, lot or houseboat.
		/// </summary>
		private static Houseboat GetActiveHouseboat()
		{
			Sim sim = Sim.ActiveActor;
			Lot lot = (sim == null ? null : sim.LotCurrent);
			Houseboat boat = (lot == null ? null : lot.GetHouseboat());
			return boat;
		}

		public static uint sHouseboatStackDepth = 0;
		/// <summary>
		/// Static, so route registrations are shared by all houseboats.
		/// </summary>
		private static Dictionary<uint, List<ObjectGuid>> sRouteHouseboatMap = new Dictionary<uint, List<ObjectGuid>>();
	}
}
