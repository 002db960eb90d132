/*
 * Defines the shared behaviour of boats: it keeps a boat's own idle animation running while it
 * rests in the world, moves sims into and out of seats, and declares the interactions sims use on
 * boats. Boarding goes through RouteToAndGetIn, which waits on SimIsGettingIn, seats the sim and
 * frees any mooring post. Leaving goes through the GetOut overloads, which all end in one method
 * that picks a land spot, a water spot or a houseboat entrance, then releases the sim and undoes
 * its boarding buffs and seasickness state. Sailing toward shore (RouteBoatToLandOnWayToPosition,
 * RouteBoatNearHouseboat) runs before that exit, and the nested interaction classes chain these
 * steps. Subclasses supply seats, passengers and the water-exit hook, and waterskiing pairs a
 * skier interaction with a linked driving interaction on a speedboat.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.RouteDestinations;
using Sims3.SimIFace.SACS;
using Sims3.UI;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Routing;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects.Vehicles
{
	/// <summary>
	/// Abstract: subclasses supply the seat layout through Passengers, GetPassengerSlots and
	/// GetMaxNumPassengers, whose base versions report no passengers, so
	/// HasRoomForAdditionalPassenger stays false unless a subclass overrides them.
	/// </summary>
	public abstract class Boat : Vehicle, IBoat, IHasComeAndSeeTest, ICanExistNotOnLot, INotHauntable
	{
		/// <summary>
		/// Upper bound on the wait loops in HaveSimWaitBeforeGettingIn and
		/// CancelAndWaitForInteractionToFinish; because the check is loops &gt; 30, up to 31 sleeps
		/// happen before either gives up.
		/// </summary>
		protected const int kTimeToWaitForInteractionToFinish = 30;
		/// <summary>
		/// Radius around the target that RouteBoatToLandOnWayToPosition uses when the destination
		/// is not on a separate, non-world lot.
		/// </summary>
		protected const float kRadialRangeDistanceRoutingToLand = 50f;
		/// <summary>
		/// Script event ids raised by the animation state machine; OnIdleAnim turns them into
		/// mGotSimIdleStartedEvent and mGotSimIdleFinishedEvent.
		/// </summary>
		private const uint kAnimStartEventId = 299u;
		private const uint kAnimFinishEventId = 300u;
		/// <summary>
		/// Cap on the polling loops in WaitForSimToStartIdle and WaitForSimToFinishIdle: 120 sleeps
		/// of 5 each, 600 in all, before they stop waiting for the event.
		/// </summary>
		private const int kNumLoopsToWait = 120;
		private const int kNumTicksBetweenChecks = 5;
		private const float kGetOutDistanceFromBoatSlot = 2f;
		/// <summary>
		/// Object created by GetTurnInPlaceJigForBoat unless a subclass overrides BackUpJigName.
		/// </summary>
		private const string kBackUpJigName = "BoatBackUpJigSmall";
		private static readonly string sLocalizationKey = "Gameplay/Objects/Vehicles/Boat";
		/// <summary>
		/// Read only by Startup, which passes it to Route.SetMinimumDistanceForBoatTravel, so a
		/// changed value takes effect only when Startup runs again.
		/// </summary>
		[Tunable]
		[TunableComment("Distance threshold to a sim's destination before he/she will use a boat.")]
		public static float kDistanceToDestinationSoSimWillBoat = 110f;
		[Tunable]
		[TunableComment("How close to get to the boat when routing to the boat to get in. (Radius)")]
		protected static float kBoatGetInRadius = 4f;
		[TunableComment("Distance threshold below which a sim swimming near the boat will try to get back in before the boat routes away.")]
		[Tunable]
		protected static float kBoatTryBoardDistanceThresholdOnRoute = 20f;
		[Tunable]
		[TunableComment("The waterski level at which sims can Ski in their formal wear.")]
		protected static int kWaterskiSkillLevelForFormalwear = 5;
		[Tunable]
		[TunableComment("Boat medator instance names for NPC boat generation. Number of boats must match number of weights in kWeightsForNPCBoatGeneration.")]
		public static string[] kMedatorInstancesForNPCBoatGeneration = new string[] {
			"BoatSpeedFishingBoat",
			"BoatPaddleBoat",
			"BoatWaterScooter",
			"BoatRowBoat",
			"BoatSpeedBoat",
			"BoatSailBoat"
		};
		[TunableComment("Float 0-1. Weights for each boat type in kMedatorInstancesForNPCBoatGeneration. Number of weights must match number of boats.")]
		[Tunable]
		public static float[] kWeightsForNPCBoatGeneration = new float[] {
			0.7f,
			0.1f,
			1f,
			0.1f,
			1f,
			1f
		};
		[Tunable]
		[TunableComment("Boat medator instance names for child NPC boat generation. Number of boats must match number of weights in kWeightsForChildNPCBoatGeneration.")]
		public static string[] kMedatorInstancesForChildNPCBoatGeneration = new string[] {
			"BoatPaddleBoat",
			"BoatWaterScooter",
			"BoatRowBoat"
		};
		[Tunable]
		[TunableComment("Float 0-1. Weights for each boat type in kMedatorInstancesForChildNPCBoatGeneration. Number of weights must match number of boats.")]
		public static float[] kWeightsForChildNPCBoatGeneration = new float[] {
			0.1f,
			0.3f,
			0f
		};
		/// <summary>
		/// Boats get a default CarTunables instance only so the CarTuning override has something to
		/// return.
		/// </summary>
		private static Vehicle.CarTunables kUnusedCarTuningForBoats = new Vehicle.CarTunables();
		/// <summary>
		/// Static, so it is shared by all boats; ConsiderShowingBoatMapViewTNS clears it after the
		/// first notice and nothing in this class sets it back.
		/// </summary>
		public static bool sCanShowGoBoatingTns = true;
		/// <summary>
		/// Ambient state machine for the boat's own idle animation; it is null while no idle runs,
		/// which StartBoatIdle and the debug toggle use as their test for a running idle.
		/// </summary>
		protected StateMachineClient mIdleStateMachine;
		/// <summary>
		/// Stamped when a driver is added and when a route finishes; DoReset returns it to Invalid.
		/// </summary>
		protected DateAndTime mLastRouteTimeStamp = DateAndTime.Invalid;
		/// <summary>
		/// Set by RouteBoatToLandOnWayToPosition to the first land point past the shoreline;
		/// cleared when a route starts, at the end of every single-sim GetOut, and on reset.
		/// </summary>
		protected Vector3 mForceGetOutStartPosition = Vector3.Invalid;
		/// <summary>
		/// Set while StopBoatIdle runs its exit request, so a re-entrant call during that request
		/// does nothing.
		/// </summary>
		private bool mAlreadyCalledStop;
		/// <summary>
		/// Counter changed only by SimStartedFishing and SimStoppedFishing, so each start needs a
		/// matching stop.
		/// </summary>
		protected int mNumSimsFishing;
		/// <summary>
		/// Raised by BecomeDriver while it moves sims between seats; RouteToAndGetIn waits for it
		/// to drop before seating anyone.
		/// </summary>
		public bool SimIsGettingIn;
		/// <summary>
		/// One pair of flags per boat, not per sim: OnIdleAnim sets them and the WaitForSim methods
		/// poll and then clear them.
		/// </summary>
		private bool mGotSimIdleStartedEvent;
		private bool mGotSimIdleFinishedEvent;
		/// <summary>
		/// Alarm handles keyed by a ulong, exposed through SeasicknessAlarms.
		/// </summary>
		protected Dictionary<ulong, AlarmHandle> mSeasicknessAlarms = new Dictionary<ulong, AlarmHandle>();
		private static Slot kBoatFXMooringSlot = Slot.BoatAttachmentPoint;
		/// <summary>
		/// Holds the SimDescriptionId of a driver who is now in the water, keeping the driver seat
		/// claimed; 0 means none. AddToVehicleDriver and GetSimIntoWaterskiingPosition set it back
		/// to 0, and BoardBoat and PickUpBoat test it.
		/// </summary>
		public abstract ulong DriverInTheWaterSimId
		{
			get;
			set;
		}
		public abstract PairedListDictionary<ulong, Slot> PassengersInTheWater
		{
			get;
			set;
		}
		public abstract Sim.WalkStyle GetBoatWalkStyle(bool isSlow);
		public abstract Sim.WalkStyle GetRiderWalkStyle(GameObject rider, bool isSlow);
		public abstract BoatType GetBoatType();
		/// <summary>
		/// Called after a sim has been given a SwimmingInPool posture, and by BecomeDriver for the
		/// outgoing driver, with a seat slot chosen by the caller.
		/// </summary>
		protected abstract void OnSimGetOutIntoWater(Sim a, Slot seatSlot);
		/// <summary>
		/// Builds a key under the boat prefix: the name "PickUpBoat" becomes
		/// "Gameplay/Objects/Vehicles/Boat:PickUpBoat".
		/// </summary>
		protected static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, Boat.sLocalizationKey + ":" + name, parameters);
		}
		private static string LocalizeString(Sim actor, string name, params object[] parameters)
		{
			return Localization.LocalizeString(actor.IsFemale, Boat.sLocalizationKey + ":" + name, parameters);
		}
		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return Boat.kUnusedCarTuningForBoats;
			}
		}
		public DateAndTime LastRouteTimeStamp
		{
			get
			{
				return this.mLastRouteTimeStamp;
			}
		}
		/// <summary>
		/// Base boats report null, which HasRoomForAdditionalPassenger, PlayerSimCount and
		/// HasActiveSim all treat as no passengers.
		/// </summary>
		public virtual Sim[] Passengers
		{
			get
			{
				return null;
			}
		}
		/// <summary>
		/// Null in the base class; WaterskiDriverSki.Run iterates it without a null check, so the
		/// speedboat it targets depends on an override.
		/// </summary>
		public virtual Slot[] GetPassengerSlots
		{
			get
			{
				return null;
			}
		}
		public int NumSimsFishing
		{
			get
			{
				return this.mNumSimsFishing;
			}
		}
		protected virtual string BackUpJigName
		{
			get
			{
				return Boat.kBackUpJigName;
			}
		}
		public virtual Slot FXMooringSlot
		{
			get
			{
				return Boat.kBoatFXMooringSlot;
			}
		}
		public Vector3 ForceGetOutStartPosition
		{
			get
			{
				return this.mForceGetOutStartPosition;
			}
		}
		/// <summary>
		/// Static setup that pushes the tunable boating distance threshold into the routing system;
		/// boat travel gets its minimum distance only from this call.
		/// </summary>
		public static void Startup()
		{
			Route.SetMinimumDistanceForBoatTravel(Boat.kDistanceToDestinationSoSimWillBoat);
		}
		/// <summary>
		/// BoatTaxi and WindSurfboard get none of the interactions added here; GoBoating and
		/// GoBoatingWith are also offered while the boat sits in an inventory.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();
			if (!(this is BoatTaxi) && !(this is WindSurfboard))
			{
				base.AddInteraction(Boat.GoBoating.Singleton);
				base.AddInventoryInteraction(Boat.GoBoating.Singleton);
				base.AddInteraction(Boat.ReturnToShore.Singleton);
				base.AddInteraction(Boat.BoardBoat.Singleton);
				base.AddInteraction(Boat.BoatAround.Singleton);
				base.AddInteraction(Boat.RewardReleaseTheKraken.Singleton);
				base.AddInteraction(Boat.GoBoatingWith.Singleton);
				base.AddInventoryInteraction(Boat.GoBoatingWith.Singleton);
			}
		}
		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(Boat.DEBUG_ReleaseTheKraken.Singleton);
			debugInteractions.Add(Sim.Debug_AvoidanceField.Singleton);
			debugInteractions.Add(Boat.DEBUG_ToggleBoatIdle.Singleton);
			base.AddDebugInteractions(debugInteractions);
		}
		/// <summary>
		/// Idle starts with the inventory test on, so a boat added to the world while held in an
		/// inventory stays still.
		/// </summary>
		public override void AddToWorld()
		{
			base.AddToWorld();
			this.StartBoatIdle(true);
		}
		/// <summary>
		/// Stops idle at once with a reset instead of the exit animation, before the base removal.
		/// </summary>
		public override void RemoveFromWorld()
		{
			this.StopBoatIdle(true);
			base.RemoveFromWorld();
		}
		/// <summary>
		/// Runs only when no idle is active, the object id is valid, the boat is not on a
		/// BoatTrailer and, when testForInInventory is true, not in an inventory. The machine
		/// enters EnterBoat and then requests BoatIdle without waiting for it.
		/// </summary>
		public virtual void StartBoatIdle(bool testForInInventory)
		{
			if (this.ItemComp != null && this.ItemComp.InventoryParent != null)
			{
				if (testForInInventory)
				{
					return;
				}
			}
			if (this.Parent is BoatTrailer)
			{
				return;
			}
			if (this.mIdleStateMachine == null)
			{
				if (Sims3.SimIFace.Objects.IsValid(this.ObjectId))
				{
					this.mAlreadyCalledStop = false;
					this.mIdleStateMachine = StateMachineClient.Acquire(this.ObjectId, this.GetObjectStateMachineName(), Sims3.SimIFace.AnimationPriority.Ambient, false);
					this.mIdleStateMachine.SetProductVersion(ProductVersion.EP9);
					this.mIdleStateMachine.SetActor("boat", this);
					this.mIdleStateMachine.EnterState("boat", "EnterBoat");
					this.mIdleStateMachine.RequestState(false, "boat", "BoatIdle");
				}
			}
		}
		/// <summary>
		/// With immediately false it requests the BoatExit state and blocks on it; with true it
		/// resets the machine. Either way the machine is then disposed and set to null, so the next
		/// StartBoatIdle acquires a fresh one.
		/// </summary>
		public void StopBoatIdle(bool immediately)
		{
			if (!this.mAlreadyCalledStop && this.mIdleStateMachine != null)
			{
				this.mAlreadyCalledStop = true;
				if (!immediately)
				{
					this.mIdleStateMachine.RequestState(true, "boat", "BoatExit", (DriverRequestFlags)384);
				}
				else
				{
					this.mIdleStateMachine.Reset();
				}
				this.mAlreadyCalledStop = false;
				if (this.mIdleStateMachine != null)
				{
					this.mIdleStateMachine.Dispose();
					this.mIdleStateMachine = null;
				}
			}
		}
		/// <summary>
		/// Placing a boat on a trailer stops its idle; every boat except a WindSurfboard gets back
		/// the dynamic footprint that pickup removed.
		/// </summary>
		public override void OnHandToolPlacement()
		{
			base.OnHandToolPlacement();
			if (this.Parent is BoatTrailer)
			{
				this.StopBoatIdle(true);
			}
			if (!(this is WindSurfboard))
			{
				this.EnableDynamicFootprint();
			}
		}
		public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
		{
			base.OnHandToolPickup(pickupType);
			if (!(this is WindSurfboard))
			{
				this.DisableDynamicFootprint();
			}
		}
		/// <summary>
		/// Returns the per-boat bookkeeping to its resting state before the base reset;
		/// mSeasicknessAlarms and DriverInTheWaterSimId are not touched here.
		/// </summary>
		protected override void DoReset(ResetInformation resetInformation)
		{
			if (!(this is WindSurfboard))
			{
				this.EnableDynamicFootprint();
			}
			this.StopBoatIdle(true);
			this.Driver = null;
			this.SimIsGettingIn = false;
			this.mNumSimsFishing = 0;
			this.mGotSimIdleStartedEvent = false;
			this.mGotSimIdleFinishedEvent = false;
			this.mAlreadyCalledStop = false;
			this.mForceGetOutStartPosition = Vector3.Invalid;
			this.mLastRouteTimeStamp = DateAndTime.Invalid;
			base.DoReset(resetInformation);
		}
		public override void Dispose()
		{
			this.DisableDynamicFootprint();
			base.Dispose();
		}
		public override void Destroy()
		{
			this.DisableDynamicFootprint();
			base.Destroy();
		}
		public override string ToTooltipString()
		{
			string text = base.ToTooltipString();
			return text;
		}
		/// <summary>
		/// Any route of the boat ends its idle with the exit animation and drops a pending forced
		/// get-out position; OnRouteFinishedAsBoat restarts the idle.
		/// </summary>
		public override void OnRouteStarted()
		{
			this.StopBoatIdle(false);
			this.mForceGetOutStartPosition = Vector3.Invalid;
			base.OnRouteStarted();
		}
		protected override string GetVehiclePostureNameKey()
		{
			return "Gameplay/Actors/Postures:SittingInABoat";
		}
		/// <summary>
		/// Lights stay off while the boat is parented to a MooringPost.
		/// </summary>
		protected override bool ShouldTurnHeadlightsOn()
		{
			return !(this.Parent is MooringPost) && base.ShouldTurnHeadlightsOn();
		}
		/// <summary>
		/// Lights are material swaps: Default shows them and boatLightsOff hides them.
		/// </summary>
		protected override void TurnHeadlightsOn()
		{
			base.SetMaterial("Default");
		}
		protected override void TurnHeadlightsOff()
		{
			base.SetMaterial("boatLightsOff");
		}
		/// <summary>
		/// Labels the route for debugging with the boat type and driver name, runs the shared
		/// on-board bookkeeping, clears any driver-in-the-water claim and stamps the time.
		/// </summary>
		protected override Slot AddToVehicleDriver(Sim a)
		{
			this.Driver = a;
			if (this.Driver != null)
			{
				Route.SetDebugIdentifier((Proxy as ITask).ObjectId, this.GetBoatType().ToString() + ": " + this.Driver.Name);
			}
			this.OnSimAddedToBoat(a);
			this.DriverInTheWaterSimId = 0uL;
			this.mLastRouteTimeStamp = SimClock.CurrentTime();
			return this.DriverSlot;
		}
		/// <summary>
		/// Default boarding, which does not refuse while the boat is routing.
		/// </summary>
		public override bool RouteToAndGetIn(Sim a, bool bDriver)
		{
			return this.RouteToAndGetIn(a, bDriver, false, false);
		}
		/// <summary>
		/// Returns true at once if a already sits in this boat. Otherwise the sim is faded out, and
		/// every refusal (another seating still in progress, driver seat taken, no passenger room,
		/// boat routing without isBoardBeforeRoute, or PrePutIn failing) fades it back in and
		/// returns false. On success a boat tied to a MooringPost is unparented and its spot
		/// released.
		/// </summary>
		public bool RouteToAndGetIn(Sim a, bool bDriver, bool disallowIfBoatIsRouting, bool isBoardBeforeRoute)
		{
			SittingInBoat sittingInBoat = a.Posture as SittingInBoat;
			if (sittingInBoat != null && sittingInBoat.Container == this)
			{
				return true;
			}
			if (this.PrePutIn(a))
			{
				a.FadeOut(true);
				if (!this.HaveSimWaitBeforeGettingIn(a))
				{
					a.FadeIn(false, 0f);
					return false;
				}
				if (bDriver)
				{
					if (this.Driver != null)
					{
						a.FadeIn(false, 0f);
						return false;
					}
				}
				else if (!this.HasRoomForAdditionalPassenger())
				{
					a.FadeIn(false, 0f);
					return false;
				}
				if (disallowIfBoatIsRouting)
				{
					RoutingComponent routingComponent = base.RoutingComponent;
					if (routingComponent == null || (routingComponent.IsRouting && !isBoardBeforeRoute))
					{
						a.FadeIn(false, 0f);
						return false;
					}
				}
				this.PutIn(a, bDriver);
				sittingInBoat = (a.Posture as SittingInBoat);
				// The sim is faded in only when PutIn gave it a nonzero seat slot; otherwise it
				// stays faded out.
				if (sittingInBoat != null && (uint)sittingInBoat.SeatSlot != 0u)
				{
					a.FadeIn(false);
				}
				MooringPost mooringPost = this.Parent as MooringPost;
				if (mooringPost != null)
				{
					base.UnParent();
					mooringPost.UnReserveSpot(this);
				}
				return true;
			}
			a.FadeIn(false, 0f);
			return false;
		}
		/// <summary>
		/// Uses the houseboat route when the sim stands on a nearby houseboat. Otherwise it routes
		/// to whichever of RoutePoint00 and RoutePoint01 is nearer, within kBoatGetInRadius. A
		/// walking sim gets a second plan with forced walk avoidance if the first fails; a swimming
		/// sim gets only one plan.
		/// </summary>
		public override Route CreateGetInRoute(Sim a)
		{
			Route result;
			if (this.ShouldGetInFromHouseboat(a, out result))
			{
				return result;
			}
			Vector3 firstSlotPosition = base.GetPositionOfSlot(Slot.RoutePoint00);
			Vector3 secondSlotPosition = base.GetPositionOfSlot(Slot.RoutePoint01);
			Vector3 position = a.Position;
			// Squared lengths are enough for the comparison: squared distances of 9 and 16 pick
			// RoutePoint00.
			Vector3 targetPosition = (position - firstSlotPosition).LengthSqr() < (position - secondSlotPosition).LengthSqr() ? firstSlotPosition : secondSlotPosition;
			bool isSwimming = a.Posture is SwimmingInPool;
			result = a.CreateRoute();
			result.SetOption2((Route.RouteOption2)2L, false);
			result.SetOption(Route.RouteOption.EnableForceWalkAvoidance, isSwimming);
			result.SetOption2((Route.RouteOption2)256L, !isSwimming);
			RoutePlanResult planResult = result.PlanToPointRadialRange(targetPosition, 0f, Boat.kBoatGetInRadius, RouteDistancePreference.PreferShortestRoute, RouteOrientationPreference.PreferAnyOrientation, this.LotCurrent.LotId, new int[]
			{
				base.RoomId
			});
			if (!isSwimming && !planResult.Succeeded())
			{
				result = a.CreateRoute();
				result.SetOption2((Route.RouteOption2)2L, false);
				result.SetOption(Route.RouteOption.EnableForceWalkAvoidance, true);
				planResult = result.PlanToPointRadialRange(targetPosition, 0f, Boat.kBoatGetInRadius, RouteDistancePreference.PreferShortestRoute, RouteOrientationPreference.PreferAnyOrientation, this.LotCurrent.LotId, new int[]
				{
					base.RoomId
				});
			}
			result.ExitReasonsInterrupt = 35376;
			return result;
		}
		/// <summary>
		/// True, with r set, only when the sim is on a houseboat lot whose houseboat is within
		/// reach. Reach is the houseboat's diagonal plus kBoatToHouseboatMaxRadius: Height 10 and
		/// Width 20 give sqrt(500), about 22.4, plus that radius. It is compared squared against
		/// the boat's squared distance, so no square root of the distance is needed.
		/// </summary>
		private bool ShouldGetInFromHouseboat(Sim a, out Route r)
		{
			r = null;
			Lot lotCurrent = a.LotCurrent;
			if (!lotCurrent.IsHouseboatLot())
			{
				return false;
			}
			Houseboat houseboat = lotCurrent.GetHouseboat();
			if (houseboat == null)
			{
				return false;
			}
			HouseboatInfo info = HouseboatUtils.GetInfo(houseboat.Size);
			float maxDistance = (float)System.Math.Sqrt((double)(info.Height * info.Height + info.Width * info.Width)) + Houseboat.kBoatToHouseboatMaxRadius;
			float distanceToObjectSquared = base.GetDistanceToObjectSquared(houseboat);
			if (distanceToObjectSquared > maxDistance * maxDistance)
			{
				return false;
			}
			r = houseboat.CreateGetInBoatRoute(a);
			return true;
		}
		public override void GetOut(Sim[] sims, bool bOnReset)
		{
			this.GetOut(sims, bOnReset, false);
		}
		public void GetOut(Sim[] sims, bool bOnReset, bool tryWaterFirst)
		{
			this.GetOut(sims, bOnReset, tryWaterFirst, true);
		}
		/// <summary>
		/// Shoreline positions are computed once from the first sim for the whole group, one per
		/// sim, so sims[i] uses shorelinePositions[i]. The first sim whose ObjectId is the running
		/// task is taken out of the loop and unloaded after all the others.
		/// </summary>
		public void GetOut(Sim[] sims, bool bOnReset, bool tryWaterFirst, bool fadeIn)
		{
			int count = sims.Length;
			if (count > 0)
			{
				int currentTaskIndex = -1;
				Vector3[] shorelinePositions;
				this.GetShorelinePositions(sims[0], count, out shorelinePositions);
				for (int i = 0; i < count; i++)
				{
					Sim sim = sims[i];
					if (currentTaskIndex == -1 && sim.ObjectId == Simulator.CurrentTask)
					{
						currentTaskIndex = i;
					}
					else
					{
						this.GetOut(sims[i], shorelinePositions[i], bOnReset, tryWaterFirst, null, Vector3.Invalid, fadeIn, true);
					}
				}
				if (currentTaskIndex != -1)
				{
					Sim currentSim = sims[currentTaskIndex];
					this.GetOut(currentSim, shorelinePositions[currentTaskIndex], bOnReset, tryWaterFirst, null, Vector3.Invalid, fadeIn, true);
				}
			}
		}
		/// <summary>
		/// Null or empty arrays do nothing; otherwise this works like the group GetOut, but every
		/// sim is placed at the houseboat entrance.
		/// </summary>
		public void GetOutEveryoneOntoHouseboat(Sim[] sims, Houseboat houseboat)
		{
			if (sims == null || sims.Length == 0)
			{
				return;
			}
			Vector3[] shorelinePositions;
			int count = sims.Length;
			this.GetShorelinePositions(sims[0], count, out shorelinePositions);
			this.GetOutEveryoneOntoHouseboat(sims, shorelinePositions, houseboat);
		}
		/// <summary>
		/// outVectors needs at least as many entries as sims. Every call passes fadeIn true and no
		/// mermaid-tail switch, and the running task's sim again goes last.
		/// </summary>
		protected void GetOutEveryoneOntoHouseboat(Sim[] sims, Vector3[] outVectors, Houseboat houseboat)
		{
			int count = sims.Length;
			if (count > 0)
			{
				int currentTaskIndex = -1;
				for (int i = 0; i < count; i++)
				{
					Sim sim = sims[i];
					if (currentTaskIndex == -1 && sim.ObjectId == Simulator.CurrentTask)
					{
						currentTaskIndex = i;
					}
					else
					{
						this.GetOut(sims[i], outVectors[i], false, false, houseboat, Vector3.Invalid, true, false);
					}
				}
				if (currentTaskIndex != -1)
				{
					Sim currentSim = sims[currentTaskIndex];
					this.GetOut(currentSim, outVectors[currentTaskIndex], false, false, houseboat, Vector3.Invalid, true, false);
				}
			}
		}
		/// <summary>
		/// Single-sim overloads compute one shoreline position and use land first, fade-in and the
		/// allowed tail switch.
		/// </summary>
		public override void GetOut(Sim a, bool bOnReset)
		{
			Vector3[] shorelinePositions;
			this.GetShorelinePositions(a, 1, out shorelinePositions);
			this.GetOut(a, shorelinePositions[0], bOnReset, false, null, Vector3.Invalid, true, true);
		}
		public void GetOut(Sim a, bool bOnReset, bool tryWaterFirst)
		{
			Vector3[] shorelinePositions;
			this.GetShorelinePositions(a, 1, out shorelinePositions);
			this.GetOut(a, shorelinePositions[0], bOnReset, tryWaterFirst, null, Vector3.Invalid, true, true);
		}
		public void GetOut(Sim a, Vector3 getOutVector, bool bOnReset, bool tryWaterFirst, Houseboat houseboat, Vector3 specificWaterPosition)
		{
			this.GetOut(a, getOutVector, bOnReset, tryWaterFirst, houseboat, specificWaterPosition, true, true);
		}
		public void GetOut(Sim a, Vector3 getOutVector, bool bOnReset, bool tryWaterFirst, Houseboat houseboat, Vector3 specificWaterPosition, bool fadeIn)
		{
			this.GetOut(a, getOutVector, bOnReset, tryWaterFirst, houseboat, specificWaterPosition, fadeIn, true);
		}
		/// <summary>
		/// Decides where the sim ends up: the houseboat entrance, the water, or the land point.
		/// Land is tried first unless tryWaterFirst; if land fails the water is tried, and if water
		/// was asked for and fails the land is tried. After placement the sim is unparented, added
		/// to the world, released from the boat and, unless now swimming, has its boat posture
		/// popped. The finally block undoes the boarding state whatever happened inside.
		/// </summary>
		public void GetOut(Sim a, Vector3 getOutOntoLandVector, bool bOnReset, bool tryWaterFirst, Houseboat houseboat, Vector3 specificWaterPosition, bool fadeIn, bool ifItMakesSenseSwitchToMermaidTail)
		{
			bool simReleased = false;
			bool gotOutIntoWater = false;
			bool ontoHouseboat = houseboat != null;
			// Terrain is read at the land target so an unsuitable spot can be swapped before any
			// animation runs.
			TerrainType terrainType = (TerrainType)World.GetTerrainType(getOutOntoLandVector.x, getOutOntoLandVector.z, 0);
			// For these terrain types, and only on a plain land exit (no houseboat, no water
			// request, no reset), another land spot is sought near the point or the sim; failing
			// that the sim goes into the water, and as a last resort it is reset. That reset
			// returns before the try block, so none of the cleanup in finally runs.
			if (!ontoHouseboat && !tryWaterFirst && !bOnReset && (terrainType == (TerrainType)2 || terrainType == (TerrainType)128 || terrainType == (TerrainType)8))
			{
				Vector3 outPosition;
				if (this.GetAlternativeLandPositionForSim(a, getOutOntoLandVector, out outPosition))
				{
					getOutOntoLandVector = outPosition;
				}
				else if (Boat.CanSimGetOutIntoWater(a))
				{
					tryWaterFirst = true;
				}
				else
				{
					a.SetObjectToReset();
					return;
				}
			}
			try
			{
				SittingInBoat sittingInBoat = a.Posture as SittingInBoat;
				if (a != null && sittingInBoat != null && sittingInBoat.Container == this)
				{
					// Only the sim running this task, outside a reset, is put back into its idle
					// loop afterwards.
					bool loopIdleAfter = a.ObjectId == Simulator.CurrentTask && !bOnReset;
					// The routing parent is cleared first so the sim stops following the boat
					// while it is moved.
					a.RoutingComponent.RoutingParent = null;
					a.FadeOut(!bOnReset);
					if (ontoHouseboat)
					{
						if (!bOnReset)
						{
							StateMachineClient currentStateMachine = sittingInBoat.CurrentStateMachine;
							if (currentStateMachine != null)
							{
								currentStateMachine.RequestState(true, "x", "ExitSim");
							}
						}
						Animation.StopAllAnimation(a.ObjectId);
						houseboat.PlaceSimAtEntrance(a);
					}
					else if (tryWaterFirst)
					{
						if (this.GetOutIntoWater(a, specificWaterPosition, ifItMakesSenseSwitchToMermaidTail))
						{
							gotOutIntoWater = true;
						}
						else
						{
							this.GetOutOntoLand(a, getOutOntoLandVector, bOnReset);
						}
					}
					else if (!this.GetOutOntoLand(a, getOutOntoLandVector, bOnReset))
					{
						if (this.GetOutIntoWater(a, Vector3.Invalid, ifItMakesSenseSwitchToMermaidTail))
						{
							gotOutIntoWater = true;
						}
					}
					// ReleaseSim runs here and simReleased keeps the finally block from releasing
					// the sim a second time.
					a.UnParent();
					a.AddToWorld();
					this.ReleaseSim(a, bOnReset);
					simReleased = true;
					// A sim that went into the water already has SwimmingInPool as its posture, so
					// only land and houseboat exits pop the boat posture.
					if (!gotOutIntoWater)
					{
						a.PopPosture();
					}
					if (loopIdleAfter)
					{
						a.LoopIdle();
					}
					if (PlumbBob.SelectedActor == a)
					{
						PlumbBob.SelectActor(a);
					}
					if (!bOnReset)
					{
						this.PlayGetOutFXOnActor(a);
					}
					if (fadeIn)
					{
						a.FadeIn(!bOnReset);
					}
					// Park runs for each sim that leaves onto the houseboat, with that sim as the
					// actor, and only for ownable boats.
					if (ontoHouseboat)
					{
						BoatOwnable boatOwnable = this as BoatOwnable;
						if (boatOwnable != null)
						{
							boatOwnable.Park(houseboat.GetHouseboatLot(), a);
						}
					}
				}
			}
			finally
			{
				// Cleanup for every path: a sim not released above (an exception, or a sim not
				// seated in this boat) is released here; otherwise the boat itself is released
				// when ShouldRelease allows. The Sailin buff and paused Seasick buff set up by
				// OnSimAddedToBoat are then undone, the seasickness alarm removed, held items
				// restored and the forced get-out point cleared.
				if (a != null && !simReleased)
				{
					this.ReleaseSim(a, bOnReset);
				}
				else if (this.ShouldRelease())
				{
					this.Release(!bOnReset);
				}
				a.BuffManager.RemoveElement(BuffNames.Sailin);
				a.BuffManager.UnpauseBuff(BuffNames.Seasick);
				Seasickness.RemoveSeasicknessAlarm(this, a);
				Vehicle.RestoreItemsInHand(a);
				this.mForceGetOutStartPosition = Vector3.Invalid;
			}
		}
		/// <summary>
		/// Maps each seat slot to an exit route point on the same side; the middle seats
		/// BoatAdultSeat10 and BoatChildrenSeat10 pick either side at random, and unknown slots
		/// pick any routing slot. GetOutIntoWater uses it to decide where a swimmer appears.
		/// </summary>
		public virtual Slot GetRoutingSlotForSeatSlot(Slot seatSlot)
		{
			Slot result = (Slot)0u;
			switch (seatSlot)
			{
			case Slot.BoatChildrenSeat00:
				result = Slot.RoutePoint00;
				break;
			case Slot.BoatChildrenSeat01:
				result = Slot.RoutePoint01;
				break;
			case Slot.BoatAdultSeat00:
				result = Slot.RoutePoint10;
				break;
			case Slot.BoatAdultSeat01:
				result = Slot.RoutePoint11;
				break;
			case Slot.BoatAdultSeat10:
				result = (RandomUtil.CoinFlip() ? Slot.RoutePoint10 : Slot.RoutePoint11);
				break;
			case Slot.BoatChildrenSeat10:
				result = (RandomUtil.CoinFlip() ? Slot.RoutePoint00 : Slot.RoutePoint01);
				break;
			default:
				result = RandomUtil.GetRandomObjectFromList<Slot>(this.GetRoutingSlots());
				break;
			}
			return result;
		}
		/// <summary>
		/// Acquires an animation machine on the sim with the boat as second actor, enters EnterSim
		/// and makes the boat the sim's routing parent so the sim moves with it. Returns null with
		/// no side effects when acquisition fails.
		/// </summary>
		public virtual StateMachineClient CreateStateMachineForSpecificBoat(Sim actor, Slot seatSlot, bool yield)
		{
			StateMachineClient stateMachineClient = StateMachineClient.Acquire(actor.ObjectId, this.GetObjectStateMachineName(), this.GetObjectStateMachineAnimationPriority(actor, seatSlot), yield);
			if (stateMachineClient != null)
			{
				stateMachineClient.SetActor("x", actor);
				stateMachineClient.SetActor("boat", this);
				this.SetStateMachineParameters(actor, stateMachineClient, seatSlot);
				stateMachineClient.EnterState("x", "EnterSim");
				actor.RoutingComponent.RoutingParent = this;
			}
			return stateMachineClient;
		}
		/// <summary>
		/// With yield the call blocks until the idle start event arrives or the 120-loop limit
		/// passes; without it, SimIdle is only requested.
		/// </summary>
		public virtual void GetSimIntoIdleForSpecificBoat(StateMachineClient smc, bool yield)
		{
			if (yield)
			{
				this.WaitForSimToStartIdle(smc, "SimIdle");
				return;
			}
			smc.RequestState(false, "x", "SimIdle");
		}
		/// <summary>
		/// Default water exit plays ExitSim and waits for it, then stops all animation on the sim
		/// so it can be repositioned.
		/// </summary>
		protected virtual void DoSpecificBoatStateMachineBehaviorOnGetOutIntoWater(Sim actor, Slot seatSlot, StateMachineClient smc)
		{
			smc.RequestState(true, "x", "ExitSim");
			Animation.StopAllAnimation(actor.ObjectId);
		}
		/// <summary>
		/// Creates a placement jig out of the world and searches for a water spot near
		/// specificPosition or, when that is Invalid, near a point 2 units back along the forward
		/// of the seat's routing slot. On success the sim changes into a tail (mature mermaids,
		/// when allowed) or swim outfit, plays its exit, is moved to the jig's RoutePoint00 and
		/// gets a SwimmingInPool posture on the ocean with LastBoat set. The jig is destroyed on
		/// every path, and false leaves the sim seated.
		/// </summary>
		private bool GetOutIntoWater(Sim a, Vector3 specificPosition, bool ifItMakesSenseSwitchToMermaidTail)
		{
			Vector3 jigForward;
			Vector3 jigPosition;
			JigHasFootprintOnWorldLot jig = GlobalFunctions.CreateObjectOutOfWorld("simPlaceInWater_jig", ProductVersion.EP9) as JigHasFootprintOnWorldLot;
			SittingInBoat sittingInBoat = a.Posture as SittingInBoat;
			Slot seatSlot = sittingInBoat.SeatSlot;
			Vector3 searchPosition = Vector3.Invalid;
			if (specificPosition == Vector3.Invalid)
			{
				Slot routingSlotForSeatSlot = this.GetRoutingSlotForSeatSlot(seatSlot);
				searchPosition = this.GetPositionOfSlot(routingSlotForSeatSlot) - this.GetForwardOfSlot(routingSlotForSeatSlot) * 2f;
			}
			else
			{
				searchPosition = specificPosition;
			}
			World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(searchPosition);
			if (GlobalFunctions.FindGoodLocationOnWorldAtCustomDepth(jig, fglParams, 1f, 999f, out jigPosition, out jigForward))
			{
				if (ifItMakesSenseSwitchToMermaidTail && a.SimDescription.IsMatureMermaid)
				{
					OccultMermaid.PutOnTailWithoutSpin(a);
				}
				else
				{
					a.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.GoingToSwim);
				}
				StateMachineClient currentStateMachine = sittingInBoat.CurrentStateMachine;
				if (currentStateMachine != null)
				{
					this.DoSpecificBoatStateMachineBehaviorOnGetOutIntoWater(a, seatSlot, currentStateMachine);
				}
				jig.SetPosition(jigPosition);
				a.SetPosition(jig.GetPositionOfSlot(Slot.RoutePoint00));
				jig.Destroy();
				Ocean ocean = Ocean.Singleton;
				if (ocean != null)
				{
					SwimmingInPool swimmingInPool = new SwimmingInPool(ocean, a);
					swimmingInPool.mMermaidTailDisabled = !ifItMakesSenseSwitchToMermaidTail;
					swimmingInPool.LastBoat = (this as BoatOwnable);
					a.Posture = swimmingInPool;
					a.RequestWalkStyle(Sim.WalkStyle.SwimInPool);
					swimmingInPool.StartSwimmingUpdates(false);
					ResourceKey defaultPoseResourceKey = a.GetDefaultPoseResourceKey(a.Posture);
					// Starts the default pose of the new swimming posture right away.
					Animation.PlayAnimation(a.ObjectId, 10000u, defaultPoseResourceKey);
					this.OnSimGetOutIntoWater(a, seatSlot);
					// A sim that was following a boat sub-path route replans when that action
					// finishes, as it is no longer in the boat.
					BoatFollowSubPathRouteAction boatFollowSubPathRouteAction = a.RoutingComponent.GetCurrentRouteAction() as BoatFollowSubPathRouteAction;
					if (boatFollowSubPathRouteAction != null)
					{
						boatFollowSubPathRouteAction.ReplanWhenFinished = true;
					}
					return true;
				}
			}
			jig.Destroy();
			return false;
		}
		/// <summary>
		/// On reset nothing moves and true is returned, so the caller skips the water fallback.
		/// Invalid, Zero and OutOfWorld positions count as failure. Otherwise the exit animation
		/// plays when a machine exists and the sim is placed at position.
		/// </summary>
		private bool GetOutOntoLand(Sim a, Vector3 position, bool onReset)
		{
			if (onReset)
			{
				return true;
			}
			if (position != Vector3.Invalid && position != Vector3.Zero && position != Vector3.OutOfWorld)
			{
				SittingInBoat sittingInBoat = a.Posture as SittingInBoat;
				if (sittingInBoat != null)
				{
					StateMachineClient currentStateMachine = sittingInBoat.CurrentStateMachine;
					if (currentStateMachine != null)
					{
						currentStateMachine.RequestState(true, "x", "ExitSim");
						Animation.StopAllAnimation(a.ObjectId);
					}
				}
				a.SetPosition(position);
				BoatFollowSubPathRouteAction boatFollowSubPathRouteAction = a.RoutingComponent.GetCurrentRouteAction() as BoatFollowSubPathRouteAction;
				if (boatFollowSubPathRouteAction != null)
				{
					boatFollowSubPathRouteAction.ReplanWhenFinished = true;
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Two-pass plan. The first route plans the whole trip to pos (to the lot when pos is on
		/// another non-world lot, else within 50 of pos) and is only inspected: the end of the last
		/// water path before the first non-water path is where the boat stops, and the start of
		/// that land path is where the sim gets out. The second route takes the boat only to that
		/// water end, within 10. Fails when the trip starts on land or never leaves the water.
		/// </summary>
		private bool RouteBoatToLandOnWayToPosition(Sim a, Vector3 pos)
		{
			Boat boat = a.Posture.Container as Boat;
			Route route = boat.CreateRoute();
			route.SetOption2((Route.RouteOption2)256L, true);
			route.SetOption2((Route.RouteOption2)1L, false);
			route.SetOption2((Route.RouteOption2)16L, false);
			route.SetOption2((Route.RouteOption2)4L, false);
			route.SetOption(Route.RouteOption.EnableForceWalkAvoidance, false);
			bool planned = false;
			Lot lotAtPoint = LotManager.GetLotAtPoint(pos);
			if (lotAtPoint != null && !lotAtPoint.IsWorldLot && lotAtPoint != a.LotCurrent)
			{
				RoutePlanResult routePlanResult = lotAtPoint.PlanToLot(route);
				planned = routePlanResult.Succeeded();
			}
			if (!planned)
			{
				RoutePlanResult routePlanResult = route.PlanToPointRadialRange(pos, 0f, Boat.kRadialRangeDistanceRoutingToLand, RouteDistancePreference.PreferShortestRoute, RouteOrientationPreference.PreferAnyOrientation, 0uL, null);
				if (!routePlanResult.Succeeded())
				{
					return false;
				}
			}
			Vector3 positionEnd = Vector3.Invalid;
			Vector3 positionStart = Vector3.Invalid;
			uint numPaths = route.GetNumPaths();
			// With paths water, water, land, index 2 is the first non-water path, so the end of
			// path 1 and the start of path 2 are read. If path 0 is already land the loop stops
			// with nothing set.
			for (uint pathIndex = 0u; pathIndex < numPaths; pathIndex += 1u)
			{
				PathData pathData = route.GetPathData(pathIndex);
				if (pathData.PathType != PathType.OnWater)
				{
					if (pathIndex <= 0u)
					{
						break;
					}
					route.GetPathEndPoint(pathIndex - 1u, ref positionEnd);
					route.GetPathStartPoint(pathIndex, ref positionStart);
					break;
				}
			}
			if (positionEnd == Vector3.Invalid)
			{
				return false;
			}
			route = boat.CreateRoute();
			route.SetOption2((Route.RouteOption2)16L, true);
			route.SetOption2((Route.RouteOption2)1L, true);
			route.SetOption2((Route.RouteOption2)4L, true);
			route.SetOption2((Route.RouteOption2)256L, false);
			if (!route.PlanToPointRadialRange(positionEnd, 0f, 10f, RouteDistancePreference.ExactRoute, RouteOrientationPreference.PreferAnyOrientation, 0uL, null).Succeeded())
			{
				return false;
			}
			// On arrival the land start point is stored for the get-out step, and OnRouteFinished
			// is called directly with the finished route.
			bool routed = boat.DoRoute(route);
			if (routed)
			{
				this.mForceGetOutStartPosition = positionStart;
				this.OnRouteFinished(route, true, false);
			}
			return routed;
		}
		/// <summary>
		/// Being already within kBoatToHouseboatMaxRadius of the houseboat's RoutePoint00 counts as
		/// success with no route. Otherwise the sim's route targets a ring between the houseboat
		/// minimum and maximum radii around that point, inside a cone around the reverse of the
		/// slot's forward, and the result is whatever DoRoute returns; the Plan result itself is
		/// not checked.
		/// </summary>
		private bool RouteBoatNearHouseboat(Sim a, Houseboat houseboat)
		{
			Vector3 positionOfSlot = houseboat.GetPositionOfSlot(Slot.RoutePoint00);
			if ((positionOfSlot - a.Position).LengthSqr() < Houseboat.kBoatToHouseboatMaxRadius * Houseboat.kBoatToHouseboatMaxRadius)
			{
				return true;
			}
			Route route = a.CreateRoute();
			route.SetOption(Route.RouteOption.IgnorePreferredDistance, true);
			route.SetOption(Route.RouteOption.FlipPickOrder, true);
			route.SetOption(Route.RouteOption.LimitDestination, false);
			route.SetOption(Route.RouteOption.ConserveDestination, true);
			route.SetOption((Route.RouteOption)16L, false);
			route.SetOption2((Route.RouteOption2)2L, true);
			route.SetOption2((Route.RouteOption2)16L, true);
			route.SetOption2((Route.RouteOption2)1L, true);
			route.SetOption2((Route.RouteOption2)4L, true);
			RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
			radialRangeDestination.mCenterPoint = positionOfSlot;
			radialRangeDestination.mfMinRadius = Houseboat.kBoatToHouseboatMinRadius;
			radialRangeDestination.mfMaxRadius = Houseboat.kBoatToHouseboatMaxRadius;
			radialRangeDestination.mfPreferredSpacing = 0.15f;
			radialRangeDestination.mConeVector = -houseboat.GetForwardOfSlot(Slot.RoutePoint00);
			radialRangeDestination.mfConeAngle = 5.4977875f;
			radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
			route.AddDestination(radialRangeDestination);
			route.Plan();
			return a.DoRoute(route);
		}
		/// <summary>
		/// Two searches: first around waterPosition, then around the sim. A hit counts only when
		/// its lot is known and the spot is routable for the sim, using the lot safety check on
		/// normal lots and IsPointRoutable on the world lot. If both fail, outPosition falls back
		/// to waterPosition and false is returned.
		/// </summary>
		private bool GetAlternativeLandPositionForSim(Sim a, Vector3 waterPosition, out Vector3 outPosition)
		{
			outPosition = Vector3.Invalid;
			bool found = false;
			bool searchFromSim = false;
			while (!found)
			{
				Vector3 forward;
				World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(searchFromSim ? a.Position : waterPosition);
				fglParams.BooleanConstraints = FindGoodLocationBooleans.FacingAway;
				fglParams.RequiredRoomID = 0;
				if (GlobalFunctions.FindGoodLocation(this, fglParams, out outPosition, out forward))
				{
					Lot lotAtPoint = LotManager.GetLotAtPoint(outPosition);
					if (lotAtPoint != null)
					{
						if (!lotAtPoint.IsWorldLot)
						{
							found = a.IsPointInLotSafelyRoutable(lotAtPoint, outPosition);
						}
						else
						{
							Route route = a.CreateRoute();
							found = route.IsPointRoutable(outPosition);
						}
					}
				}
				if (!found)
				{
					if (!searchFromSim)
					{
						searchFromSim = true;
						continue;
					}
					outPosition = waterPosition;
				}
				break;
			}
			return found;
		}
		/// <summary>
		/// True for an empty sequence; false as soon as a sim is not seated in a boat or sits in a
		/// different container from the first one seen.
		/// </summary>
		public static bool AreSimsUsingTheSameBoat(IEnumerable<Sim> sims)
		{
			Boat boat = null;
			foreach (Sim current in sims)
			{
				SittingInBoat sittingInBoat = current.Posture as SittingInBoat;
				if (sittingInBoat == null)
				{
					return false;
				}
				if (boat == null)
				{
					boat = (sittingInBoat.Container as Boat);
				}
				else if (boat != sittingInBoat.Container)
				{
					return false;
				}
			}
			return true;
		}
		public Sim GetDriver()
		{
			return this.Driver;
		}
		public Sim[] GetOccupants()
		{
			return this.Occupants;
		}
		public virtual int GetMaxNumPassengers()
		{
			return 0;
		}
		/// <summary>
		/// Builds the age and species flags for this boat's type; only the SpeedBoat result depends
		/// on the driver, adding Child for a child driver and Adult otherwise, including when there
		/// is no driver. Unlisted types give 0.
		/// </summary>
		public CASAgeGenderFlags GetBoatSpecies()
		{
			switch (this.GetBoatType())
			{
			case BoatType.WaterScooter:
				return (CASAgeGenderFlags)3072u;
			case BoatType.PaddleBoat:
				return (CASAgeGenderFlags)3840u;
			case BoatType.RowBoat:
				return (CASAgeGenderFlags)3584u;
			case BoatType.SailBoat:
				return (CASAgeGenderFlags)3328u;
			case BoatType.SpeedFishingBoat:
				return (CASAgeGenderFlags)17664u;
			case BoatType.SpeedBoat:
			{
				CASAgeGenderFlags speciesFlags = (CASAgeGenderFlags)17920u;
				CASAgeGenderFlags driverAge = (this.Driver != null) ? this.Driver.SimDescription.Age : CASAgeGenderFlags.Adult;
				speciesFlags |= ((driverAge == CASAgeGenderFlags.Child) ? CASAgeGenderFlags.Child : CASAgeGenderFlags.Adult);
				return speciesFlags;
			}
			}
			return (CASAgeGenderFlags)0u;
		}
		public virtual bool IsSlaveRoute(ref List<GameObject> slaveRiders, ref bool bSlavesRoute, Route processedPath)
		{
			return false;
		}
		/// <summary>
		/// Called when a route ends: updates the route time and restarts idle unless the boat is in
		/// an inventory or on a trailer.
		/// </summary>
		public virtual void OnRouteFinishedAsBoat()
		{
			this.mLastRouteTimeStamp = SimClock.CurrentTime();
			this.StartBoatIdle(true);
		}
		public Dictionary<ulong, AlarmHandle> SeasicknessAlarms
		{
			get
			{
				return this.mSeasicknessAlarms;
			}
		}
		/// <summary>
		/// PaddleBoat and unknown types return false; BoatAround adds an extra route option for the
		/// others.
		/// </summary>
		public virtual bool UsesTurnHelperFootprint()
		{
			switch (this.GetBoatType())
			{
			case BoatType.WaterScooter:
				return true;
			case BoatType.PaddleBoat:
				return false;
			case BoatType.RowBoat:
				return true;
			case BoatType.SailBoat:
				return true;
			case BoatType.SpeedFishingBoat:
				return true;
			case BoatType.SpeedBoat:
				return true;
			default:
				return false;
			}
		}
		/// <summary>
		/// Come-and-see is offered only while the boat rests on a BoatTrailer.
		/// </summary>
		public bool ShouldComeAndSeeBeAllowed()
		{
			return this.Parent is BoatTrailer;
		}
		/// <summary>
		/// The caller owns the returned jig: it is created out of the world at the boat's position
		/// and forward, fully transparent, and whoever takes it has to destroy it.
		/// </summary>
		public virtual Jig GetTurnInPlaceJigForBoat()
		{
			Jig jig = GlobalFunctions.CreateObjectOutOfWorld(this.BackUpJigName, ProductVersion.EP9) as Jig;
			jig.SetPosition(base.Position);
			jig.SetForward(base.ForwardVector);
			jig.SetOpacity(0f, 0f);
			return jig;
		}
		/// <summary>
		/// Polls SimIsGettingIn, sleeping 15 each time; after 31 sleeps with the flag still set it
		/// gives up and returns false. Returns true at once when nobody is getting in.
		/// </summary>
		public bool HaveSimWaitBeforeGettingIn(Sim s)
		{
			int loops = 0;
			while (this.SimIsGettingIn)
			{
				if (loops > Boat.kTimeToWaitForInteractionToFinish)
				{
					return false;
				}
				loops++;
				Simulator.Sleep(15u);
			}
			return true;
		}
		/// <summary>
		/// Pets, toddlers and younger, and sims holding something in the right hand cannot leave
		/// into the water; the same test decides by default who may ride as a passenger.
		/// </summary>
		public static bool CanSimGetOutIntoWater(Sim s)
		{
			return !s.IsPet && !s.SimDescription.ToddlerOrBelow && !(s.GetObjectInRightHand() != null);
		}
		public virtual bool CanSimUseBoatAsPassenger(Sim s)
		{
			return Boat.CanSimGetOutIntoWater(s);
		}
		/// <summary>
		/// Drivers must also pass the driving age rule.
		/// </summary>
		public virtual bool CanSimUseBoatAsDriver(Sim s)
		{
			return this.CanSimUseBoatAsPassenger(s) && this.ValidAgeToUse(s.SimDescription, true);
		}
		/// <summary>
		/// False whenever Passengers is null, as in the base class.
		/// </summary>
		public bool HasRoomForAdditionalPassenger()
		{
			Sim[] passengers = this.Passengers;
			return passengers != null && passengers.Length < this.GetMaxNumPassengers();
		}
		/// <summary>
		/// Marks the boat as a player object only when this is the first active-household sim
		/// aboard, a count of 1 after adding. Sailors get the Sailin buff, multi-seat boats start a
		/// seasickness alarm, and the Seasick buff is paused; GetOut's finally block reverses each
		/// of these.
		/// </summary>
		protected void OnSimAddedToBoat(Sim a)
		{
			if (a.IsInActiveHousehold && this.PlayerSimCount() == 1u)
			{
				Route.SetIsPlayerObject(base.ObjectId, true);
			}
			this.UpdateFadePriority();
			if (a.TraitManager.HasElement(TraitNames.Sailor))
			{
				a.BuffManager.AddElement(BuffNames.Sailin, Origin.FromBoating);
			}
			if (this is BoatMultipleOccupancy)
			{
				Seasickness.AddSeasicknessAlarm(this, a);
			}
			a.BuffManager.PauseBuff(BuffNames.Seasick);
		}
		/// <summary>
		/// Each of the two conditions adds 100 to the base: a base of 50 with an active-household
		/// sim aboard who is also the active actor gives 250.
		/// </summary>
		protected void UpdateFadePriority()
		{
			uint fadePriority = this.BaseFadePriority();
			if (this.PlayerSimCount() > 0u)
			{
				fadePriority += 100u;
			}
			if (this.HasActiveSim())
			{
				fadePriority += 100u;
			}
			Route.SetFadePriority(base.ObjectId, fadePriority);
		}
		/// <summary>
		/// Counts the driver and the passengers who belong to the active household.
		/// </summary>
		protected uint PlayerSimCount()
		{
			uint count = 0u;
			if (this.Driver != null && this.Driver.IsInActiveHousehold)
			{
				count += 1u;
			}
			if (this.Passengers != null)
			{
				Sim[] passengers = this.Passengers;
				for (int i = 0; i < passengers.Length; i++)
				{
					Sim sim = passengers[i];
					if (sim.IsInActiveHousehold)
					{
						count += 1u;
					}
				}
			}
			return count;
		}
		private bool HasActiveSim()
		{
			if (this.Driver != null && this.Driver == Sim.ActiveActor)
			{
				return true;
			}
			if (this.Passengers != null)
			{
				Sim[] passengers = this.Passengers;
				for (int i = 0; i < passengers.Length; i++)
				{
					Sim passenger = passengers[i];
					if (passenger == Sim.ActiveActor)
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// True only for the sim seated in this boat as its Driver.
		/// </summary>
		private bool IsSimDrivingThisBoat(Sim s)
		{
			SittingInBoat sittingInBoat = s.Posture as SittingInBoat;
			if (sittingInBoat == null || sittingInBoat.Container != this)
			{
				return false;
			}
			if (this.Driver != s)
			{
				return false;
			}
			return true;
		}
		private void EnableDynamicFootprint()
		{
			BoatRoutingComponent boatRoutingComponent = base.RoutingComponent as BoatRoutingComponent;
			if (boatRoutingComponent != null)
			{
				boatRoutingComponent.EnableDynamicFootprint();
			}
		}
		private void DisableDynamicFootprint()
		{
			BoatRoutingComponent boatRoutingComponent = base.RoutingComponent as BoatRoutingComponent;
			if (boatRoutingComponent != null)
			{
				boatRoutingComponent.DisableDynamicFootprint();
			}
		}
		/// <summary>
		/// Base boats treat every seat as the driver's.
		/// </summary>
		protected virtual Sims3.SimIFace.Enums.BoatSeat GetBoatSeatFromSlot(Slot seatSlot, int seatIndex)
		{
			return Sims3.SimIFace.Enums.BoatSeat.Driver;
		}
		/// <summary>
		/// Registers a one-shot handler for the start event before requesting the state, so an
		/// event fired at once is not missed; then polls up to 120 times, sleeping 5 each. The
		/// method returns the same way after the event or after the limit.
		/// </summary>
		public virtual void WaitForSimToStartIdle(StateMachineClient smc, string stateName)
		{
			smc.AddOneShotScriptEventHandler(Boat.kAnimStartEventId, new SacsEventHandler(this.OnIdleAnim));
			smc.RequestState(false, "x", stateName);
			int loops = 0;
			while (!this.mGotSimIdleStartedEvent && loops < Boat.kNumLoopsToWait)
			{
				Simulator.Sleep(5u);
				loops++;
			}
			this.mGotSimIdleStartedEvent = false;
		}
		/// <summary>
		/// Same pattern with the finish event; BecomeDriver uses it with the Sit state before
		/// moving a sim.
		/// </summary>
		public virtual void WaitForSimToFinishIdle(StateMachineClient smc, string stateName)
		{
			smc.AddOneShotScriptEventHandler(Boat.kAnimFinishEventId, new SacsEventHandler(this.OnIdleAnim));
			smc.RequestState(false, "x", stateName);
			int loops = 0;
			while (!this.mGotSimIdleFinishedEvent && loops < Boat.kNumLoopsToWait)
			{
				Simulator.Sleep(5u);
				loops++;
			}
			this.mGotSimIdleFinishedEvent = false;
		}
		/// <summary>
		/// Events other than the start and finish ids are ignored; the handlers are one-shot, so
		/// each wait registers its own.
		/// </summary>
		public void OnIdleAnim(StateMachineClient smc, IEvent evt)
		{
			uint eventId = evt.EventId;
			if (eventId == Boat.kAnimStartEventId)
			{
				this.mGotSimIdleStartedEvent = true;
				return;
			}
			if (eventId != Boat.kAnimFinishEventId)
			{
				return;
			}
			this.mGotSimIdleFinishedEvent = true;
		}
		/// <summary>
		/// Unloads one sim from whatever boat it sits in: the water is preferred when the sim may
		/// enter it, and an ownable boat left empty and not destroyed is parked with no lot given.
		/// </summary>
		public static void MakeSimExitAndParkBoatIfPossible(Sim actor)
		{
			SittingInBoat sittingInBoat = actor.Posture as SittingInBoat;
			if (sittingInBoat != null)
			{
				Boat boat = sittingInBoat.Container as Boat;
				if (boat != null)
				{
					boat.GetOut(actor, false, Boat.CanSimGetOutIntoWater(actor));
					if (!boat.HasAnyOccupants())
					{
						BoatOwnable boatOwnable = boat as BoatOwnable;
						if (boatOwnable != null && !boat.HasBeenDestroyed)
						{
							boatOwnable.Park(null, actor);
						}
					}
				}
			}
		}
		public static bool IsEitherSimInABoat(Sim a, Sim b)
		{
			return a.Posture is SittingInBoat || b.Posture is SittingInBoat;
		}
		public virtual void SimStartedFishing(Sim a)
		{
			this.mNumSimsFishing++;
		}
		public virtual void SimStoppedFishing(Sim a)
		{
			this.mNumSimsFishing--;
		}
		/// <summary>
		/// Seat slots on one side give Captain; the other side and unlisted slots give Passenger.
		/// GetFishingPosition turns this into a side of the boat.
		/// </summary>
		protected virtual Sims3.SimIFace.Enums.BoatSeat GetBoatSideForFishing(Slot seatSlot)
		{
			Sims3.SimIFace.Enums.BoatSeat result = Sims3.SimIFace.Enums.BoatSeat.Passenger;
			switch (seatSlot)
			{
			case Slot.BoatChildrenSeat10:
			case Slot.BoatAdultSeat00:
			case Slot.BoatChildrenSeat00:
				result = Sims3.SimIFace.Enums.BoatSeat.Captain;
				break;
			case Slot.BoatAdultSeat01:
			case Slot.BoatAdultSeat10:
			case Slot.BoatChildrenSeat01:
				result = Sims3.SimIFace.Enums.BoatSeat.Passenger;
				break;
			}
			return result;
		}
		/// <summary>
		/// Aims 4 units to one side of the boat, the side chosen by the seat, then jitters x and z
		/// by up to 0.75 each, so repeated casts land in a 1.5 by 1.5 square.
		/// </summary>
		public Vector3 GetFishingPosition(SittingInBoat sittingInBoatPosture)
		{
			Vector3 fishingPosition = Vector3.Invalid;
			bool isPort = this.GetBoatSideForFishing(sittingInBoatPosture.SeatSlot) == Sims3.SimIFace.Enums.BoatSeat.Passenger;
			fishingPosition = this.Position + (MathHelpers.RotateVectorNinetyDegrees(base.ForwardVector, isPort) * 4f);
			fishingPosition.x += RandomUtil.GetFloat(-0.75f, 0.75f);
			fishingPosition.z += RandomUtil.GetFloat(-0.75f, 0.75f);
			return fishingPosition;
		}
		/// <summary>
		/// Adds a script-cancel exit reason and polls, sleeping 30 per loop; returns false after 31
		/// sleeps with an interaction still running. A sim with no current interaction returns true
		/// at once.
		/// </summary>
		protected bool CancelAndWaitForInteractionToFinish(Sim s)
		{
			if (s.CurrentInteraction != null)
			{
				s.AddExitReason(ExitReason.CanceledByScript);
				int loops = 0;
				while (s.CurrentInteraction != null)
				{
					if (loops > Boat.kTimeToWaitForInteractionToFinish)
					{
						return false;
					}
					Simulator.Sleep(30u);
					loops++;
				}
			}
			return true;
		}
		/// <summary>
		/// Swaps seats so newDriver drives. Phase one cancels and awaits the current driver's
		/// interaction, finishes its seat animation and detaches it; if that fails the method
		/// returns with the old driver faded back in. Phase two moves the new driver from its seat
		/// to DriverSlot and restarts its idle. Phase three seats the old driver as a passenger.
		/// SimIsGettingIn is held during each phase so RouteToAndGetIn waits, and each finally
		/// fades its sim back in.
		/// </summary>
		public void BecomeDriver(Sim newDriver)
		{
			Sim driver = this.Driver;
			SittingInBoat sittingInBoat = null;
			StateMachineClient stateMachineClient = null;
			if (driver != null)
			{
				if (!this.CancelAndWaitForInteractionToFinish(driver))
				{
					return;
				}
				// Becomes false once the old driver is detached, so the finally fades it in only
				// while it is still seated.
				bool fadeInOldDriver = true;
				try
				{
					this.SimIsGettingIn = true;
					sittingInBoat = (driver.Posture as SittingInBoat);
					if (sittingInBoat != null)
					{
						stateMachineClient = sittingInBoat.CurrentStateMachine;
						if (stateMachineClient != null)
						{
							driver.FadeOut(true);
							this.WaitForSimToFinishIdle(stateMachineClient, "Sit");
							Animation.StopAllAnimation(driver.ObjectId);
							this.ReleaseSimRef(driver);
							Slots.DetachFromSlot(driver.ObjectId);
							fadeInOldDriver = false;
						}
					}
					// With no boat posture or machine for the old driver the swap is abandoned
					// here; the finally block still runs.
					if (sittingInBoat == null || stateMachineClient == null)
					{
						return;
					}
				}
				finally
				{
					if (fadeInOldDriver)
					{
						driver.FadeIn(false);
					}
					this.SimIsGettingIn = false;
				}
			}
			try
			{
				this.SimIsGettingIn = true;
				SittingInBoat newDriverPosture = newDriver.Posture as SittingInBoat;
				StateMachineClient newDriverStateMachine = null;
				if (newDriverPosture != null)
				{
					newDriverStateMachine = newDriverPosture.CurrentStateMachine;
					if (newDriverStateMachine != null)
					{
						newDriver.FadeOut(true);
						this.WaitForSimToFinishIdle(newDriverStateMachine, "Sit");
						Animation.StopAllAnimation(newDriver.ObjectId);
						if (driver != null)
						{
							// The outgoing driver goes through the water-exit hook with the seat
							// the new driver is leaving.
							this.OnSimGetOutIntoWater(driver, newDriverPosture.SeatSlot);
						}
						this.ReleaseSimRef(newDriver);
						this.Driver = newDriver;
						if (this.Driver != null)
						{
							Route.SetDebugIdentifier((Proxy as ITask).ObjectId, this.GetBoatType().ToString() + ": " + this.Driver.Name);
						}
						Slot driverSlot = this.DriverSlot;
						Slots.DetachFromSlot(newDriver.ObjectId);
						Slots.AttachToSlot(newDriver.ObjectId, base.ObjectId, (uint)driverSlot, true, false);
						newDriverPosture.SeatSlot = driverSlot;
						this.SetStateMachineParameters(newDriver, newDriverStateMachine, driverSlot);
						this.WaitForSimToStartIdle(newDriverStateMachine, "SimIdle");
						newDriver.FadeIn(true);
					}
				}
				// Stops before seating the old driver when the new driver had no boat posture or
				// machine.
				if (newDriverPosture == null || newDriverStateMachine == null)
				{
					return;
				}
			}
			finally
			{
				newDriver.FadeIn(false);
				this.SimIsGettingIn = false;
			}
			if (driver != null)
			{
				try
				{
					this.SimIsGettingIn = true;
					Slot passengerSlot = this.AddToVehiclePassenger(driver);
					Slots.AttachToSlot(driver.ObjectId, base.ObjectId, (uint)passengerSlot, true, false);
					sittingInBoat.SeatSlot = passengerSlot;
					this.SetStateMachineParameters(driver, stateMachineClient, passengerSlot);
					this.WaitForSimToStartIdle(stateMachineClient, "SimIdle");
					driver.FadeIn(true);
				}
				finally
				{
					driver.FadeIn(false);
					this.SimIsGettingIn = false;
				}
			}
		}
		/// <summary>
		/// Drops s into the water 9 units behind the boat: GetOut runs with tryWaterFirst, no land
		/// vector, no fade-in and no tail switch. If the sim did not end up swimming it is faded in
		/// and false is returned; otherwise swimming updates stop and the machine's IsWaterSkiing
		/// parameter is set.
		/// </summary>
		private bool GetSimIntoWaterskiingPosition(Sim s)
		{
			Vector3 position3d = this.Position - this.ForwardVector * 9f;
			this.GetOut(s, Vector3.Invalid, false, true, null, position3d, false, false);
			this.DriverInTheWaterSimId = 0uL;
			SwimmingInPool swimmingInPool = s.Posture as SwimmingInPool;
			if (swimmingInPool == null)
			{
				s.FadeIn(false);
				return false;
			}
			swimmingInPool.StopSwimmingUpdates(false);
			swimmingInPool.CurrentStateMachine.SetParameter("IsWaterSkiing", true);
			return true;
		}
		/// <summary>
		/// Shows the map-view explanation once; the static flag then stays false for every boat.
		/// </summary>
		public static void ConsiderShowingBoatMapViewTNS(IBoat boat)
		{
			if (Boat.sCanShowGoBoatingTns)
			{
				string text = Localization.LocalizeString("Gameplay/Objects/Vehicles/Boat:GoBoatingExplanationTNS", new object[0]);
				StyledNotification.Format styledNotification = new StyledNotification.Format(text, boat.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
				StyledNotification.Show(styledNotification);
				Boat.sCanShowGoBoatingTns = false;
			}
		}
		/// <summary>
		/// Shared test for GoBoating and GoBoatingWith. Fails in the university world, at a pool
		/// bar, for single-seat boats, while the boat routes, when its owner lot is not home to the
		/// actor, when the map view cannot be used, or for the wrong age. A sim sitting in a boat,
		/// or any sim using a boat that is neither parented nor in an inventory, must be driving
		/// this boat.
		/// </summary>
		private static bool GoBoatingSharedTest(Sim actor, Boat target)
		{
			if (GameUtils.GetCurrentWorld() == WorldName.UniversityUniversity)
			{
				return false;
			}
			Posture posture = actor.Posture;
			if (posture is IPoolBarPosture)
			{
				return false;
			}
			if (posture is SittingInBoat || (target.Parent == null && (target.ItemComp == null || target.ItemComp.InventoryParent == null)))
			{
				if (!target.IsSimDrivingThisBoat(actor))
				{
					return false;
				}
			}
			if (!(target is BoatMultipleOccupancy))
			{
				return false;
			}
			RoutingComponent routingComponent = target.RoutingComponent;
			if (routingComponent == null || routingComponent.IsRouting)
			{
				return false;
			}
			Lot ownerLot = target.mOwnerLot;
			if (ownerLot == null || !ownerLot.CanSimTreatAsHome(actor))
			{
				return false;
			}
			if (!Camera.IsSafeToGetHitFromMapView())
			{
				return false;
			}
			return target.ValidAgeToUse(actor.SimDescription, true);
		}
		/// <summary>
		/// Leaves the target boat; the IsGetOutIntoWater definition asks for a water exit, and
		/// NextInteraction, when a caller sets it, decides where the boat sails first.
		/// </summary>
		public class GetOutOfBoat : Interaction<Sim, Boat>
		{
			private sealed class Definition : InteractionDefinition<Sim, Boat, Boat.GetOutOfBoat>
			{
				public bool IsGetOutIntoWater;
				public Vector3 GetOutPosition = Vector3.Invalid;
				public Definition()
				{
				}
				public Definition(bool isGetOutIntoWater)
				{
					this.IsGetOutIntoWater = isGetOutIntoWater;
				}
				public Definition(bool isGetOutIntoWater, Vector3 pos)
				{
					this.IsGetOutIntoWater = isGetOutIntoWater;
					this.GetOutPosition = pos;
				}
				protected override bool Test(Sim actor, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					SittingInBoat sittingInBoat = actor.Posture as SittingInBoat;
					return sittingInBoat != null && sittingInBoat.Container == target;
				}
			}
			/// <summary>
			/// Game minutes the second rower waits for the row boat to stop.
			/// </summary>
			private const float kWaitForRoutingToStopTime = 30f;
			public InteractionInstance NextInteraction;
			public static readonly InteractionDefinition Singleton = new Boat.GetOutOfBoat.Definition();
			public static readonly InteractionDefinition GetOutIntoWaterSingleton = new Boat.GetOutOfBoat.Definition(true);
			private Houseboat mHouseboat;
			protected override bool Run()
			{
				SittingInBoat sittingInBoat = Actor.Posture as SittingInBoat;
				if (sittingInBoat == null)
				{
					return false;
				}
				Boat boat = sittingInBoat.Container as Boat;
				if (boat == null)
				{
					return false;
				}
				if (boat != Target)
				{
					return false;
				}
				// When the actor is the row boat's second rower, the driver's interaction is
				// cancelled, the route hard-stopped, and this waits, yielding each tick, until
				// routing ends or 30 game minutes pass.
				BoatRowBoat boatRowBoat = boat as BoatRowBoat;
				if (boatRowBoat != null)
				{
					Sim secondRower = boatRowBoat.GetSecondRower();
					if (secondRower == Actor)
					{
						RoutingComponent routingComponent = boatRowBoat.RoutingComponent;
						if (routingComponent != null && routingComponent.IsRouting)
						{
							boatRowBoat.Driver.AddExitReason(ExitReason.CanceledByScript);
							Route currentRoute = routingComponent.GetCurrentRoute();
							if (currentRoute != null)
							{
								currentRoute.Stop(StopMode.Hard);
							}
							DateAndTime timeStamp = SimClock.CurrentTime();
							while (routingComponent.IsRouting && SimClock.ElapsedTime(TimeUnit.Minutes, timeStamp) < kWaitForRoutingToStopTime)
							{
								Simulator.Sleep(0u);
							}
						}
					}
				}
				bool canGetOut = true;
				Boat.GetOutOfBoat.Definition definition = this.InteractionDefinition as Boat.GetOutOfBoat.Definition;
				bool getOutIntoWater = definition.IsGetOutIntoWater;
				if (getOutIntoWater && !Boat.CanSimGetOutIntoWater(Actor))
				{
					return false;
				}
				this.BeginCommodityUpdates();
				// With a next interaction and a land exit, the boat sails first. A passenger, or a
				// transition that forces water, goes into the water instead. Otherwise the
				// destination is the next target's position, or the shoreline near the nearest lot
				// when the next target is the actor itself or lies at the actor's spot.
				if (!getOutIntoWater && this.NextInteraction != null)
				{
					if (this.ShouldGetOutIntoWater(boat))
					{
						getOutIntoWater = true;
					}
					else
					{
						bool useNearestShore = false;
						Vector3 destination = Vector3.Invalid;
						if (this.NextInteraction.Target == Actor)
						{
							useNearestShore = true;
						}
						else
						{
							destination = this.NextInteraction.GetTargetPosition();
						}
						Vector3 position = Actor.Position;
						if (!useNearestShore && destination == position)
						{
							useNearestShore = true;
						}
						if (useNearestShore)
						{
							Lot nearestLot = LotManager.GetNearestLot(position);
							if (nearestLot != null)
							{
								destination = Ocean.Singleton.GetPositionOnShoreLine(nearestLot.Position);
							}
						}
						// An unknown destination cancels the exit: canGetOut false makes Run
						// return false without moving the sim.
						canGetOut = (destination != Vector3.OutOfWorld && destination != Vector3.Invalid);
						if (canGetOut)
						{
							// A destination on a houseboat sails the boat beside it and fills
							// mHouseboat, which later unloads onto it.
							if (Houseboat.IsPointOnHouseboat(destination, out this.mHouseboat))
							{
								canGetOut = Target.RouteBoatNearHouseboat(this.Actor, this.mHouseboat);
							}
							else
							{
								canGetOut = this.Target.RouteBoatToLandOnWayToPosition(this.Actor, destination);
							}
						}
					}
				}
				// Runs only if the actor is still seated in a boat.
				if (canGetOut && Actor.Posture is SittingInBoat)
				{
					Vector3[] shorelinePositions;
					Sim[] occupants = Target.GetOccupants();
					// Shoreline positions are sized by the occupant count, at least 1. With a
					// houseboat and several occupants, everyone is unloaded onto it, not just the
					// actor.
					int occupantCount = (occupants != null && occupants.Length > 0) ? occupants.Length : 1;
					Target.GetShorelinePositions(Actor, occupantCount, out shorelinePositions);
					if (this.mHouseboat != null)
					{
						if (occupantCount > 1)
						{
							this.Target.GetOutEveryoneOntoHouseboat(occupants, shorelinePositions, this.mHouseboat);
						}
						else
						{
							this.Target.GetOut(Actor, shorelinePositions[0], false, true, this.mHouseboat, definition.GetOutPosition);
						}
					}
					else if (getOutIntoWater)
					{
						this.Target.GetOut(Actor, shorelinePositions[0], false, true, null, definition.GetOutPosition);
					}
					else
					{
						this.Target.GetOut(Actor);
					}
				}
				this.EndCommodityUpdates(true);
				return canGetOut;
			}
			/// <summary>
			/// Water exit when the actor can swim and either the next interaction demands it or the
			/// actor is not the driver.
			/// </summary>
			private bool ShouldGetOutIntoWater(Boat boat)
			{
				return Boat.CanSimGetOutIntoWater(this.Actor) && (this.NextInteraction is ITransitionForcesGetOutIntoWater || boat.Driver != this.Actor);
			}
		}
		/// <summary>
		/// Boarding interaction; its definition flags choose a driver takeover, a driver swap after
		/// boarding, and boarding while the boat routes.
		/// </summary>
		public class BoardBoat : Interaction<Sim, Boat>
		{
			public class Definition : InteractionDefinition<Sim, Boat, Boat.BoardBoat>
			{
				public bool IsTakeOverAsDriver;
				public bool ShouldReplaceDriverAfterBoarding;
				public bool IsBoardBeforeRoute;
				public Definition()
				{
				}
				public Definition(bool isTakeOverAsDriver)
				{
					this.IsTakeOverAsDriver = isTakeOverAsDriver;
				}
				public Definition(bool isTakeOverAsDriver, bool shouldReplaceDriverAfterBoarding)
				{
					this.IsTakeOverAsDriver = isTakeOverAsDriver;
					this.ShouldReplaceDriverAfterBoarding = shouldReplaceDriverAfterBoarding;
				}
				public Definition(bool isTakeOverAsDriver, bool shouldReplaceDriverAfterBoarding, bool isBoardBeforeRoute)
				{
					this.IsTakeOverAsDriver = isTakeOverAsDriver;
					this.ShouldReplaceDriverAfterBoarding = shouldReplaceDriverAfterBoarding;
					this.IsBoardBeforeRoute = isBoardBeforeRoute;
				}
				/// <summary>
				/// Refuses a routing boat unless boarding before the route, an actor already in a
				/// boat, a trailer, and a boat whose owner lot is not the actor's home. A driver in
				/// the water who is not the actor keeps the seat claimed: on a single-seat boat
				/// only the takeover variant is offered then, and only the normal one otherwise. On
				/// larger boats takeover needs no current driver, that claim and a valid driving
				/// age; normal boarding needs room while such a claim exists.
				/// </summary>
				protected override bool Test(Sim actor, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					RoutingComponent routingComponent = target.RoutingComponent;
					if (routingComponent == null || (routingComponent.IsRouting && !this.IsBoardBeforeRoute))
					{
						return false;
					}
					SittingInBoat sittingInBoat = actor.Posture as SittingInBoat;
					if (sittingInBoat != null)
					{
						return false;
					}
					if (target.Parent is BoatTrailer)
					{
						return false;
					}
					Lot ownerLot = target.mOwnerLot;
					if (ownerLot == null || ownerLot != actor.LotHome)
					{
						return false;
					}
					bool hasDriver = target.Driver != null;
					bool hasRoom = target.HasRoomForAdditionalPassenger();
					if (hasDriver && !hasRoom)
					{
						return false;
					}
					if (!hasDriver && target.GetOwnerLot() != actor.LotHome)
					{
						return false;
					}
					bool otherDriverInWater = target.DriverInTheWaterSimId != 0uL && target.DriverInTheWaterSimId != actor.SimDescription.SimDescriptionId;
					if (target is BoatSingleOccupancy)
					{
						return this.IsTakeOverAsDriver ? otherDriverInWater : !otherDriverInWater;
					}
					if (this.IsTakeOverAsDriver)
					{
						if (hasDriver || !otherDriverInWater)
						{
							return false;
						}
						if (!target.ValidAgeToUse(actor.SimDescription, true))
						{
							return false;
						}
					}
					else if (otherDriverInWater && !hasRoom)
					{
						return false;
					}
					return true;
				}
				protected override string GetInteractionName(Sim actor, Boat target, InteractionObjectPair iop)
				{
					string resourceKey = "Gameplay/Objects/Vehicles/Boat/BoardBoat:" + (this.IsTakeOverAsDriver ? "AsDriver" : "InteractionName");
					return Localization.LocalizeString(actor.IsFemale, resourceKey, new object[0]);
				}
				/// <summary>
				/// Every menu build also adds the takeover variant; its own Test decides whether it
				/// shows.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Boat target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Boat.BoardBoat.Definition(true), iop.Target));
					base.AddInteractions(iop, actor, target, results);
				}
			}
			public static readonly InteractionDefinition Singleton = new Boat.BoardBoat.Definition();
			/// <summary>
			/// Sits as driver when the driver seat is free, else as passenger. A claim by a sim in
			/// the water is dropped, clearing that sim's reserved boat, on single-seat boats and on
			/// takeover; on larger boats without takeover it makes the actor a passenger. Age can
			/// also turn a driver into a passenger. Only the local copy of the id is cleared;
			/// AddToVehicleDriver resets the boat's DriverInTheWaterSimId once a driver is added.
			/// </summary>
			protected override bool Run()
			{
				SittingInBoat sittingInBoat = Actor.Posture as SittingInBoat;
				if (sittingInBoat != null)
				{
					return false;
				}
				Boat.BoardBoat.Definition definition = this.InteractionDefinition as Boat.BoardBoat.Definition;
				bool isTakeOverAsDriver = definition.IsTakeOverAsDriver;
				bool isBoardBeforeRoute = definition.IsBoardBeforeRoute;
				bool hasDriver = Target.Driver != null;
				bool isSingleOccupancy = Target is BoatSingleOccupancy;
				bool asDriver = !hasDriver;
				ulong driverInTheWaterSimId = Target.DriverInTheWaterSimId;
				if (isSingleOccupancy)
				{
					if (hasDriver)
					{
						return false;
					}
					if (driverInTheWaterSimId != 0uL)
					{
						Sim createdSim = SimDescription.GetCreatedSim(driverInTheWaterSimId);
						if (createdSim != null)
						{
							createdSim.SetReservedBoat(null);
						}
						driverInTheWaterSimId = 0uL;
					}
				}
				else if (!hasDriver && driverInTheWaterSimId != 0uL && driverInTheWaterSimId != Actor.SimDescription.SimDescriptionId)
				{
					if (isTakeOverAsDriver)
					{
						Sim createdSim2 = SimDescription.GetCreatedSim(driverInTheWaterSimId);
						if (createdSim2 != null)
						{
							createdSim2.SetReservedBoat(null);
						}
						driverInTheWaterSimId = 0uL;
					}
					else
					{
						asDriver = false;
					}
				}
				if (asDriver && !Target.ValidAgeToUse(Actor.SimDescription, true))
				{
					asDriver = false;
				}
				this.BeginCommodityUpdates();
				bool result = this.Target.RouteToAndGetIn(this.Actor, asDriver, true, isBoardBeforeRoute);
				this.EndCommodityUpdates(result);
				// After boarding as a passenger the actor takes the wheel through BecomeDriver;
				// WaterskiSki uses this to put a driver who skied back in charge.
				if (result && definition.ShouldReplaceDriverAfterBoarding)
				{
					Target.BecomeDriver(Actor);
				}
				return result;
			}
		}
		public sealed class BoatAround : Interaction<Sim, Boat>
		{
			private sealed class Definition : InteractionDefinition<Sim, Boat, Boat.BoatAround>
			{
				/// <summary>
				/// Only the driver, only while the boat is not routing, and only on the world lot
				/// or no lot.
				/// </summary>
				protected override bool Test(Sim actor, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!target.IsSimDrivingThisBoat(actor))
					{
						return false;
					}
					RoutingComponent routingComponent = target.RoutingComponent;
					if (routingComponent == null || routingComponent.IsRouting)
					{
						return false;
					}
					Lot lotCurrent = target.LotCurrent;
					return lotCurrent == null || lotCurrent.IsWorldLot;
				}
			}
			[Tunable]
			[TunableComment("The path length tuning for roaming (open) paths.")]
			private static GameObject.RunAroundPathLengthTuning kPathLengthTuningRoaming = new GameObject.RunAroundPathLengthTuning();
			public static readonly InteractionDefinition Singleton = new Boat.BoatAround.Definition();
			/// <summary>
			/// Plans a roaming path from the boat's own position and forward, follows it, then
			/// routes back to within 10 of the start. Success reflects only the roaming leg; the
			/// return leg's outcome is not used.
			/// </summary>
			protected override bool Run()
			{
				this.BeginCommodityUpdates();
				bool succeeded = false;
				Vector3 position = this.Target.Position;
				Route.RouteOption2 routeOption = (Route.RouteOption2)31L;
				// Boats that use a turn helper footprint get one more route flag.
				if (this.Target.UsesTurnHelperFootprint())
				{
					routeOption |= (Route.RouteOption2)512L;
				}
				Route route = this.Target.CreateRoamingBoatPath(Boat.BoatAround.kPathLengthTuningRoaming, null, 0uL, (ulong)((long)routeOption), position, this.Target.ForwardVector);
				RoutePlanResult planResult = route.PlanResult;
				if (planResult.Succeeded())
				{
					succeeded = this.Target.DoRoute(route);
					if (succeeded)
					{
						Route route2 = this.Target.CreateRoute();
						route2.SetOption2(routeOption, true);
						route2.PlanToPointRadialRange(position, 0f, 10f);
						planResult = route2.PlanResult;
						if (planResult.Succeeded())
						{
							this.Target.DoRoute(route2);
						}
					}
				}
				this.EndCommodityUpdates(succeeded);
				return succeeded;
			}
		}
		public sealed class GoBoating : Interaction<Sim, Boat>, Sim.ISelectVehicleInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim, Boat, Boat.GoBoating>
			{
				protected override bool Test(Sim actor, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return Boat.GoBoatingSharedTest(actor, target);
				}
			}
			public static readonly InteractionDefinition Singleton = new Boat.GoBoating.Definition();
			protected override bool RunFromInventory()
			{
				return this.Run();
			}
			/// <summary>
			/// Waits for the player to click in the map view; only an island hit the actor can
			/// route to starts BoatHere. The explanation notice is shown first, at most once.
			/// </summary>
			protected override bool Run()
			{
				if (!Camera.IsSafeToGetHitFromMapView())
				{
					return false;
				}
				Boat.ConsiderShowingBoatMapViewTNS(this.Target);
				this.BeginCommodityUpdates();
				bool succeeded = false;
				GameObjectHit gameObjectHit;
				if (Camera.GetHitFromMapView(this.Actor, out gameObjectHit) && gameObjectHit.mType == GameObjectHitType.Island)
				{
					Route route = this.Actor.CreateRoute();
					if (route.IsPointRoutable(gameObjectHit.mPoint))
					{
						succeeded = BoatHere.DoBoatHereRoute(this.Actor, gameObjectHit.mPoint);
					}
				}
				this.EndCommodityUpdates(succeeded);
				return succeeded;
			}
			public Vehicle SelectedVehicle
			{
				get
				{
					return this.Target;
				}
			}
			/// <summary>
			/// Needed by the vehicle selection interface; nothing happens here when the route
			/// finishes.
			/// </summary>
			public void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
			{
			}
		}
		public sealed class GoBoatingWith : Interaction<Sim, Boat>, Sim.ISelectVehicleInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim, Boat, Boat.GoBoatingWith>
			{
				protected override bool Test(Sim actor, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Needs either an existing group or at least one valid follower to take along.
					return Boat.GoBoatingSharedTest(actor, target) && (actor.IsInGroupingSituation() || Terrain.GoHereWith.GetValidFollowers(actor, (CASAGSAvailabilityFlags)134213632L, false, true, true).Count != 0);
				}
				/// <summary>
				/// In a group the picker is skipped with no rows; otherwise valid followers fill
				/// the picker with NumSelectableRows of 3.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
				{
					Sim sim = parameters.Actor as Sim;
					if (!sim.IsInGroupingSituation())
					{
						List<Sim> validFollowers = Terrain.GoHereWith.GetValidFollowers(sim, (CASAGSAvailabilityFlags)134213632L, false, true, true);
						NumSelectableRows = 3;
						PopulateSimPicker(ref parameters, out listObjs, out headers, validFollowers, false);
						return;
					}
					listObjs = null;
					headers = null;
					NumSelectableRows = 0;
				}
			}
			public static readonly InteractionDefinition Singleton = new Boat.GoBoatingWith.Definition();
			protected override bool RunFromInventory()
			{
				return this.Run();
			}
			/// <summary>
			/// Like GoBoating, but queues a BoatHereWith continuation carrying the clicked point,
			/// the picked followers and this boat; success means the push worked, not that the trip
			/// took place.
			/// </summary>
			protected override bool Run()
			{
				if (!Camera.IsSafeToGetHitFromMapView())
				{
					return false;
				}
				Boat.ConsiderShowingBoatMapViewTNS(this.Target);
				this.BeginCommodityUpdates();
				bool succeeded = false;
				GameObjectHit gameObjectHit;
				if (Camera.GetHitFromMapView(this.Actor, out gameObjectHit) && gameObjectHit.mType == GameObjectHitType.Island)
				{
					Route route = this.Actor.CreateRoute();
					if (route.IsPointRoutable(gameObjectHit.mPoint))
					{
						BoatHereWith boatHereWith = BoatHereWith.BoatHereSingleton.CreateInstance(Terrain.Singleton, this.Actor, base.GetPriority(), this.Autonomous, this.CancellableByPlayer) as BoatHereWith;
						boatHereWith.SetDestination(gameObjectHit.mPoint, Terrain.GoHere.DestinationType.OnSeaWater);
						boatHereWith.Hit = gameObjectHit;
						boatHereWith.SelectedObjects = base.SelectedObjects;
						boatHereWith.SelectedVehicle = this.SelectedVehicle;
						succeeded = this.Actor.InteractionQueue.TryPushAsContinuation(this, boatHereWith);
					}
				}
				this.EndCommodityUpdates(succeeded);
				return succeeded;
			}
			public Vehicle SelectedVehicle
			{
				get
				{
					return this.Target;
				}
			}
			public void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
			{
			}
		}
		public class GetInBoatPassenger : Interaction<Sim, Boat>
		{
			private sealed class Definition : InteractionDefinition<Sim, Boat, Boat.GetInBoatPassenger>
			{
				protected override bool Test(Sim actor, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Boat.GetInBoatPassenger.Definition();
			/// <summary>
			/// Passenger boarding with no test limits; any refusal comes from RouteToAndGetIn.
			/// </summary>
			protected override bool Run()
			{
				return this.Target.RouteToAndGetIn(this.Actor, false);
			}
		}
		public class ReturnToShore : Interaction<Sim, Boat>
		{
			private sealed class Definition : InteractionDefinition<Sim, Boat, Boat.ReturnToShore>
			{
				protected override bool Test(Sim actor, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.IsSimDrivingThisBoat(actor);
				}
			}
			public InteractionInstance NextInteraction;
			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("iq_returntoshore");
			public static readonly InteractionDefinition Singleton = new Boat.ReturnToShore.Definition();
			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(Boat.ReturnToShore.kIconNameHash, 796721156u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Small);
			}
			/// <summary>
			/// Driver only, on an ownable boat. The target lot is the boat's previous lot, or the
			/// actor's home when that is missing or has id 0. The boat sails to land on the way to
			/// the lot's nearest swimming point and, if the actor is still seated, the actor gets
			/// out normally.
			/// </summary>
			protected override bool Run()
			{
				SittingInBoat sittingInBoat = this.Actor.Posture as SittingInBoat;
				if (sittingInBoat == null)
				{
					return false;
				}
				Boat boat = sittingInBoat.Container as Boat;
				if (boat == null)
				{
					return false;
				}
				if (boat != this.Target)
				{
					return false;
				}
				BoatOwnable boatOwnable = boat as BoatOwnable;
				if (boatOwnable == null)
				{
					return false;
				}
				Lot lot = boatOwnable.PreviousLot();
				if (lot == null || lot.LotId == 0uL)
				{
					lot = this.Actor.LotHome;
					if (lot == null)
					{
						return false;
					}
				}
				Vector3 lotPositionForRoute = this.GetLotPositionForRoute(lot);
				if (lotPositionForRoute == Vector3.Invalid)
				{
					return false;
				}
				this.BeginCommodityUpdates();
				bool succeeded = this.Target.RouteBoatToLandOnWayToPosition(this.Actor, lotPositionForRoute);
				if (succeeded && this.Actor.Posture is SittingInBoat)
				{
					this.Target.GetOut(this.Actor);
				}
				this.EndCommodityUpdates(succeeded);
				return succeeded;
			}
			/// <summary>
			/// Prefers the main entrance, then the first entry point, then the lot position; the
			/// nearest swimming point to that spot is returned in result2, which starts as Invalid
			/// and is what Run checks.
			/// </summary>
			private Vector3 GetLotPositionForRoute(Lot lot)
			{
				Vector3 position = Vector3.Invalid;
				if (!World.GetLotMainEntranceLocation(lot.LotId, out position))
				{
					Vector3[] lotEntryPnts = lot.LotEntryPnts;
					if (lotEntryPnts.Length != 0)
					{
						position = lotEntryPnts[0];
					}
					else
					{
						position = lot.Position;
					}
				}
				Vector3 result = Vector3.Invalid;
				Vector3 result2 = Vector3.Invalid;
				World.GetNearestSwimmingPoint(position, ref result2, ref result);
				return result2;
			}
		}
		public class PickUpBoat : ImmediateInteraction<Sim, BoatOwnable>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, BoatOwnable, Boat.PickUpBoat>
			{
				/// <summary>
				/// Only for an unmoored boat in the world, not routing, owned by the actor's home
				/// lot, with no other sim's driver-in-water claim and without the actor aboard.
				/// Occupants and references get greyed-out tooltips instead of a silent refusal.
				/// </summary>
				protected override bool Test(Sim actor, BoatOwnable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (actor.IsPet || actor.SimDescription.ToddlerOrBelow)
					{
						return false;
					}
					RoutingComponent routingComponent = target.RoutingComponent;
					if (routingComponent == null || routingComponent.IsRouting)
					{
						return false;
					}
					if (target.Parent is MooringPost)
					{
						return false;
					}
					if (target.ItemComp != null && target.ItemComp.InventoryParent != null)
					{
						return false;
					}
					ulong driverInTheWaterSimId = target.DriverInTheWaterSimId;
					if (driverInTheWaterSimId != 0uL && driverInTheWaterSimId != actor.SimDescription.SimDescriptionId)
					{
						return false;
					}
					SittingInBoat sittingInBoat = actor.Posture as SittingInBoat;
					if (sittingInBoat != null && sittingInBoat.Container == target)
					{
						return false;
					}
					if (target.GetOwnerLot() != actor.LotHome)
					{
						return false;
					}
					if (target.HasAnyOccupants())
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Boat.LocalizeString(actor.IsFemale, "PassengersStillOnBoard", new object[0]));
						return false;
					}
					if (target.ReferenceList.Count > 0)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Ui/Tooltip:ObjectInUse", new object[0]));
						return false;
					}
					return true;
				}
				protected override string GetInteractionName(Sim actor, BoatOwnable target, InteractionObjectPair iop)
				{
					return Boat.LocalizeString(actor.IsFemale, "PickUpBoat", new object[0]);
				}
			}
			public static readonly InteractionDefinition Singleton = new Boat.PickUpBoat.Definition();
			/// <summary>
			/// Occupants and references are checked again at run time; the boat is parked on the
			/// actor's home lot.
			/// </summary>
			protected override bool Run()
			{
				if (Target.HasAnyOccupants() || Target.ReferenceList.Count > 0)
				{
					return false;
				}
				Target.Park(Actor.LotHome, Actor);
				return true;
			}
		}
		public class VomitBoat : Interaction<Sim, Boat>
		{
			private sealed class Definition : InteractionDefinition<Sim, Boat, Boat.VomitBoat>
			{
				/// <summary>
				/// Only for a sim seated in this boat, on a multi-seat boat that is not routing.
				/// </summary>
				protected override bool Test(Sim actor, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					SittingInBoat sittingInBoat = actor.Posture as SittingInBoat;
					if (sittingInBoat == null || sittingInBoat.Container != target)
					{
						return false;
					}
					RoutingComponent routingComponent = target.RoutingComponent;
					return routingComponent != null && !routingComponent.IsRouting && (target is BoatMultipleOccupancy);
				}
			}
			public static readonly InteractionDefinition Singleton = new Boat.VomitBoat.Definition();
			/// <summary>
			/// Plays Vomit and then returns to SimIdle with look-ats off. Afterwards the Seasick
			/// buff is removed and a new seasickness alarm added for the actor.
			/// </summary>
			protected override bool Run()
			{
				SittingInBoat sittingInBoat = Actor.Posture as SittingInBoat;
				if (sittingInBoat == null || sittingInBoat.Container != Target)
				{
					return false;
				}
				RoutingComponent routingComponent = Target.RoutingComponent;
				if (routingComponent == null || routingComponent.IsRouting)
				{
					return false;
				}
				StandardEntry(false);
				this.BeginCommodityUpdates();
				string driverName = "x";
				StateMachineClient currentStateMachine = sittingInBoat.CurrentStateMachine;
				Actor.LookAtManager.DisableLookAts();
				currentStateMachine.RequestState(driverName, "Vomit");
				currentStateMachine.RequestState(driverName, "SimIdle");
				this.EndCommodityUpdates(true);
				StandardExit(false, false);
				Actor.BuffManager.RemoveElement(BuffNames.Seasick);
				Seasickness.AddSeasicknessAlarm(Target, Actor);
				return true;
			}
			/// <summary>
			/// Look-ats are restored here too, which covers a run that stops after disabling them.
			/// </summary>
			public override void Cleanup()
			{
				if (!Actor.HasBeenDestroyed)
				{
					Actor.LookAtManager.EnableLookAts();
				}
				base.Cleanup();
			}
		}
		private sealed class RewardReleaseTheKraken : Interaction<Sim, Boat>
		{
			private sealed class Definition : InteractionDefinition<Sim, Boat, Boat.RewardReleaseTheKraken>
			{
				protected override string GetInteractionName(Sim a, Boat target, InteractionObjectPair interaction)
				{
					return Boat.LocalizeString(a.IsFemale, "RewardReleaseTheKraken", new object[0]);
				}
				/// <summary>
				/// Requires the FriendOfTheKraken trait and no cooldown trait. The boat needs a
				/// driver with an empty queue, must not be a taxi, must sit over water at least
				/// KrakenMinDepth deep, and must carry no occupant with the trait. Depth is sea
				/// level minus terrain height: sea level 10 over terrain at -5 gives 15.
				/// </summary>
				protected override bool Test(Sim a, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Sim driver = target.Driver;
					TraitManager traitManager = a.TraitManager;
					if (traitManager == null || !traitManager.HasElement(TraitNames.FriendOfTheKraken))
					{
						return false;
					}
					if (traitManager.HasElement(TraitNames.KrakenCooldownHiddenTrait))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Boat.LocalizeString(a.IsFemale, "KrakenCooldownTooltip", new object[0]));
						return false;
					}
					Sim[] occupants = target.GetOccupants();
					bool occupantIsKrakenFriend = false;
					if (occupants != null)
					{
						Sim[] array = occupants;
						for (int i = 0; i < array.Length; i++)
						{
							Sim sim = array[i];
							if (sim != null && sim.TraitManager.HasElement(TraitNames.FriendOfTheKraken))
							{
								occupantIsKrakenFriend = true;
								break;
							}
						}
					}
					float terrainHeight = World.GetTerrainHeight(target.Position.x, target.Position.z, false);
					float waterDepth = World.GetSeaLevel() - terrainHeight;
					if (driver == null || driver.InteractionQueue.Count != 0 || target is BoatTaxi || waterDepth < Sims3.Gameplay.Controllers.KrakenManager.KrakenMinDepth || occupantIsKrakenFriend)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Boat.LocalizeString(a.IsFemale, "InvalidBoatTooltip", new object[0]));
						return false;
					}
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Boat.RewardReleaseTheKraken.Definition();
			/// <summary>
			/// Runs the attack synchronously; only a successful attack starts the cooldown.
			/// </summary>
			protected override bool Run()
			{
				Sims3.Gameplay.Controllers.KrakenAttackParams krakenAttackParams = new Sims3.Gameplay.Controllers.KrakenAttackParams(Target);
				Sims3.Gameplay.Controllers.KrakenManager.KrakenAttackOneShot(krakenAttackParams);
				if (krakenAttackParams.AttackSucceeded)
				{
					this.PlaceInteractionOnCooldown();
				}
				return krakenAttackParams.AttackSucceeded;
			}
			/// <summary>
			/// The cooldown is a hidden trait removed by an always-persisted alarm after
			/// kKrakenReleaseCooldownHours, and Test checks for that trait.
			/// </summary>
			private void PlaceInteractionOnCooldown()
			{
				Actor.TraitManager.AddElement(TraitNames.KrakenCooldownHiddenTrait, true);
				Actor.AddAlarm(TraitTuning.kKrakenReleaseCooldownHours, TimeUnit.Hours, new AlarmTimerCallback(this.MakeInteractionAvailable), "Release The Kraken Cooldown", AlarmType.AlwaysPersisted);
			}
			private void MakeInteractionAvailable()
			{
				Actor.TraitManager.RemoveElement(TraitNames.KrakenCooldownHiddenTrait);
			}
		}
		/// <summary>
		/// Skier side of a linked pair: Run queues WaterskiDrive on the driver, synchronizes with
		/// it, and loops while the driver tows.
		/// </summary>
		public class WaterskiSki : Interaction<Sim, BoatSpeedBoat>
		{
			/// <summary>
			/// Shared definition for the skier and driver-skier variants; FormalWaterski picks the
			/// formal outfit and the menu name.
			/// </summary>
			internal class BaseInteractionDefinition<TInteraction> : InteractionDefinition<Sim, BoatSpeedBoat, TInteraction> where TInteraction : InteractionInstance, new()
			{
				protected bool mFormalWaterski;
				protected bool IsDriverSkiing;
				public bool FormalWaterski
				{
					get
					{
						return this.mFormalWaterski;
					}
				}
				public BaseInteractionDefinition()
				{
				}
				public BaseInteractionDefinition(bool formal)
				{
					this.mFormalWaterski = formal;
				}
				/// <summary>
				/// The speedboat must not be routing, moored, or on a non-world lot. A driver-skier
				/// must already be swimming; any other skier must be seated in this boat.
				/// </summary>
				protected override bool Test(Sim actor, BoatSpeedBoat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					RoutingComponent routingComponent = target.RoutingComponent;
					if (routingComponent == null || routingComponent.IsRouting)
					{
						return false;
					}
					if (target.Parent is MooringPost)
					{
						return false;
					}
					Lot lotCurrent = target.LotCurrent;
					if (lotCurrent != null && !lotCurrent.IsWorldLot)
					{
						return false;
					}
					if (this.IsDriverSkiing)
					{
						SwimmingInPool swimmingInPool = actor.Posture as SwimmingInPool;
						if (swimmingInPool == null)
						{
							return false;
						}
					}
					else
					{
						SittingInBoat sittingInBoat = actor.Posture as SittingInBoat;
						if (sittingInBoat == null)
						{
							return false;
						}
						Boat boat = sittingInBoat.Container as Boat;
						if (boat == null || boat != target)
						{
							return false;
						}
					}
					return true;
				}
				/// <summary>
				/// At waterski skill kWaterskiSkillLevelForFormalwear or higher, 5 by default, an
				/// in-style variant of the same kind, driver or passenger, is added.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, BoatSpeedBoat target, List<InteractionObjectPair> results)
				{
					base.AddInteractions(iop, actor, target, results);
					if (actor.SkillManager.GetSkillLevel(SkillNames.Waterskiing) >= Boat.kWaterskiSkillLevelForFormalwear)
					{
						InteractionObjectPair item;
						if (this is Boat.WaterskiDriverSki.DriverDefinition)
						{
							item = new InteractionObjectPair(new Boat.WaterskiDriverSki.DriverDefinition(true), target);
						}
						else
						{
							item = new InteractionObjectPair(new Boat.WaterskiSki.WaterskiDefinition(true), target);
						}
						results.Add(item);
					}
				}
				protected override string GetInteractionName(Sim actor, BoatSpeedBoat target, InteractionObjectPair iop)
				{
					string resourceKey = "Gameplay/Objects/Vehicles/BoatSpeedBoat/WaterskiSki:" + (this.mFormalWaterski ? "InStyle" : "Regular");
					return Localization.LocalizeString(actor.IsFemale, resourceKey, new object[0]);
				}
			}
			internal class WaterskiDefinition : Boat.WaterskiSki.BaseInteractionDefinition<Boat.WaterskiSki>
			{
				public WaterskiDefinition()
				{
				}
				public WaterskiDefinition(bool formal)
				{
					this.mFormalWaterski = formal;
				}
				public WaterskiDefinition(bool formal, bool isDriverSkiing)
				{
					this.mFormalWaterski = formal;
					this.IsDriverSkiing = isDriverSkiing;
				}
				/// <summary>
				/// Passenger skier: there must be a driver other than the actor.
				/// </summary>
				protected override bool Test(Sim actor, BoatSpeedBoat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Sim driver = target.Driver;
					return driver != null && driver != actor && base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}
			public static readonly InteractionDefinition Singleton = new Boat.WaterskiSki.WaterskiDefinition();
			private VisualEffect mRope;
			private bool mDisabledLookAts;
			private bool mRemovedSkis;
			/// <summary>
			/// Order matters: the driver's WaterskiDrive is queued next and linked before
			/// StartSync, and WaterSkier is set before syncing. A failed sync lets a swimming actor
			/// queue BoardBoat; a seated actor is dropped behind the boat. Then avoidance, skis,
			/// rope and the Routed sync level are set up and the actor loops until the drive ends.
			/// Afterwards skis are swapped back to everyday wear and BoardBoat is pushed.
			/// </summary>
			protected override bool Run()
			{
				if (!base.SafeToSync())
				{
					return false;
				}
				Boat.WaterskiDrive waterskiDrive = Boat.WaterskiDrive.Singleton.CreateInstance(Target, Target.Driver, GetPriority(), Autonomous, CancellableByPlayer) as Boat.WaterskiDrive;
				waterskiDrive.LinkedInteractionInstance = this;
				if (!GetSyncTarget().InteractionQueue.AddNext(waterskiDrive))
				{
					FinishLinkedInteraction(true);
					return false;
				}
				Target.WaterSkier = Actor;
				if (!StartSync(true))
				{
					FinishLinkedInteraction(true);
					if (Actor.Posture is SwimmingInPool)
					{
						InteractionInstance interactionInstance = Boat.BoardBoat.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, true);
						Actor.InteractionQueue.AddNextIfPossibleAfterCheckingForDuplicates(interactionInstance);
					}
					return false;
				}
				bool wasSwimming = Actor.Posture is SwimmingInPool;
				if (!wasSwimming && !Target.GetSimIntoWaterskiingPosition(Actor))
				{
					FinishLinkedInteraction(true);
					return false;
				}
				Route.InitPairedAvoidance(Target.ObjectId, Actor.ObjectId, Actor.SimDescription.AgeGenderSpecies);
				CreateWaterSkis();
				CreateRope();
				Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
				Actor.SkillManager.AddElement(SkillNames.Waterskiing);
				this.BeginCommodityUpdates();
				Actor.LookAtManager.DisableLookAts();
				mDisabledLookAts = true;
				bool succeeded = DoLoop(ExitReason.Default);
				Actor.LookAtManager.EnableLookAts();
				mDisabledLookAts = false;
				FinishLinkedInteraction(true);
				this.EndCommodityUpdates(succeeded);
				WaitForSyncComplete(10f);
				if (!mRemovedSkis)
				{
					Actor.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday, 0);
					mRemovedSkis = true;
				}
				// A sim that started in the water came through the driver-skier variant, so
				// boarding with ShouldReplaceDriverAfterBoarding makes it driver again.
				Boat.BoardBoat.Definition definition = new Boat.BoardBoat.Definition(false, wasSwimming);
				InteractionInstance instance = definition.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), Autonomous, false);
				Actor.InteractionQueue.PushAsContinuation(instance, true);
				return succeeded;
			}
			/// <summary>
			/// Robots, mummies, imaginary friends and visibly pregnant sims keep their clothes.
			/// Otherwise the uniform name is Waterski plus F or M plus an age letter: a young adult
			/// female gives WaterskiFA, and other ages get no age letter. The uniform is laid over
			/// everyday or, for the formal variant, formal outfit 0, and stored as a special outfit
			/// under that name, replacing any older one.
			/// </summary>
			private bool CreateWaterSkis()
			{
				bool result = false;
				SimDescription simDescription = Actor.SimDescription;
				OutfitCategories outfitCategories = OutfitCategories.Everyday;
				Boat.WaterskiSki.WaterskiDefinition waterskiDefinition = InteractionDefinition as Boat.WaterskiSki.WaterskiDefinition;
				if (simDescription.IsRobot || simDescription.IsMummy || simDescription.IsImaginaryFriend || simDescription.IsVisuallyPregnant)
				{
					return false;
				}
				if (waterskiDefinition != null && waterskiDefinition.FormalWaterski)
				{
					outfitCategories = OutfitCategories.Formal;
				}
				string text = "Waterski" + (simDescription.IsFemale ? "F" : "M");
				switch (simDescription.Age)
				{
				case CASAgeGenderFlags.Child:
					text += "C";
					break;
				case CASAgeGenderFlags.Teen:
					text += "T";
					break;
				case CASAgeGenderFlags.YoungAdult:
				case CASAgeGenderFlags.Adult:
					text += "A";
					break;
				case CASAgeGenderFlags.Elder:
					text += "E";
					break;
				}
				ResourceUtils.HashString32(text);
				SimOutfit simOutfit;
				if (OutfitUtils.TryGenerateSimOutfit(text, ProductVersion.EP9, out simOutfit))
				{
					SimOutfit outfit = simDescription.GetOutfit(outfitCategories, 0);
					if (outfit == null)
					{
						Actor.SwitchToOutfitWithoutSpin(outfitCategories);
						outfit = simDescription.GetOutfit(outfitCategories, 0);
					}
					SimOutfit uniformOutfit;
					if (outfit != null && outfit.IsValid && OutfitUtils.TryApplyUniformToOutfit(outfit, simOutfit, simDescription, "Waterski Outfit", out uniformOutfit))
					{
						simDescription.RemoveSpecialOutfit(text);
						int outfitIndex = simDescription.AddSpecialOutfit(uniformOutfit, text);
						result = Actor.SwitchToOutfitWithoutSpin((OutfitCategories)131072u, outfitIndex);
					}
				}
				return result;
			}
			/// <summary>
			/// Teens and older get the adult rope; the effect runs from the actor's right hand to
			/// the boat's waterski locator.
			/// </summary>
			private bool CreateRope()
			{
				this.mRope = VisualEffect.Create(Actor.SimDescription.TeenOrAbove ? "ep10WaterskiRopeAdult" : "ep10WaterskiRopeChild");
				this.mRope.ParentTo(Actor, Sim.FXJoints.RightHand);
				this.mRope.SetTargetObjectAndSlotOrBone(Target, Slot.LocatorWaterskiFX, false);
				return this.mRope.Start();
			}
			/// <summary>
			/// Shuts down paired avoidance, clears WaterSkier, stops the rope, restores look-ats
			/// and everyday wear, and fades the actor in; the mDisabledLookAts and mRemovedSkis
			/// flags keep these steps from repeating work Run already did.
			/// </summary>
			public override void Cleanup()
			{
				if (this.Target != null && this.Actor != null)
				{
					Route.ShutdownPairedAvoidance(this.Target.ObjectId, this.Actor.ObjectId, this.Actor.SimDescription.AgeGenderSpecies);
				}
				this.Target.WaterSkier = null;
				if (this.mRope != null)
				{
					this.mRope.Stop(VisualEffect.TransitionType.HardTransition);
					this.mRope.Dispose();
					this.mRope = null;
				}
				if (this.mDisabledLookAts)
				{
					this.Actor.LookAtManager.EnableLookAts();
					this.mDisabledLookAts = false;
				}
				if (!this.mRemovedSkis)
				{
					this.Actor.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday, 0);
					this.mRemovedSkis = true;
				}
				this.Actor.FadeIn(false);
				base.Cleanup();
			}
		}
		/// <summary>
		/// The driver jumps out to ski: a teen-or-older passenger takes the wheel and the actor
		/// carries on as a skier from the water.
		/// </summary>
		public class WaterskiDriverSki : Boat.WaterskiSki
		{
			internal class DriverDefinition : Boat.WaterskiSki.BaseInteractionDefinition<Boat.WaterskiDriverSki>
			{
				public DriverDefinition()
				{
				}
				public DriverDefinition(bool formal) : base(formal)
				{
				}
				/// <summary>
				/// Only the driver, and only with at least one teen-or-older passenger to hand the
				/// boat to.
				/// </summary>
				protected override bool Test(Sim actor, BoatSpeedBoat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Sim driver = target.Driver;
					if (driver == null || driver != actor)
					{
						return false;
					}
					bool hasTeenOrAbovePassenger = false;
					Sim[] passengers = target.Passengers;
					if (passengers != null && passengers.Length > 0)
					{
						for (int i = 0; i < passengers.Length; i++)
						{
							Sim sim = passengers[i];
							if (sim.SimDescription.TeenOrAbove)
							{
								hasTeenOrAbovePassenger = true;
								break;
							}
						}
					}
					return hasTeenOrAbovePassenger && base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback);
				}
			}
			public static readonly InteractionDefinition DriverSingleton = new Boat.WaterskiDriverSki.DriverDefinition();
			/// <summary>
			/// Picks the first passenger slot holding a teen or older, cancels that sim's
			/// interaction, drops the actor 9 units behind the boat, makes the passenger driver and
			/// then pushes a skier interaction flagged as driver-skiing. If the push fails the
			/// actor is only faded in and stays swimming; true is returned once the handover
			/// happened.
			/// </summary>
			protected override bool Run()
			{
				Sim passenger = null;
				Slot[] getPassengerSlots = base.Target.GetPassengerSlots;
				for (int i = 0; i < getPassengerSlots.Length; i++)
				{
					Slot slot = getPassengerSlots[i];
					Sim sim = Target.GetContainedObject(slot) as Sim;
					if (sim != null && sim.SimDescription.TeenOrAbove)
					{
						passenger = sim;
						break;
					}
				}
				if (passenger == null)
				{
					return false;
				}
				if (!Target.CancelAndWaitForInteractionToFinish(passenger))
				{
					return false;
				}
				if (!Target.GetSimIntoWaterskiingPosition(Actor))
				{
					return false;
				}
				Target.BecomeDriver(passenger);
				Boat.WaterskiDriverSki.DriverDefinition driverDefinition = InteractionDefinition as Boat.WaterskiDriverSki.DriverDefinition;
				Boat.WaterskiSki.WaterskiDefinition waterskiDefinition = new Boat.WaterskiSki.WaterskiDefinition(driverDefinition.FormalWaterski, true);
				if (Actor.InteractionQueue.PushAsContinuation(waterskiDefinition, Target, false) == null)
				{
					Actor.FadeIn(false);
				}
				return true;
			}
			/// <summary>
			/// Overrides the WaterskiSki cleanup with nothing, so rope, outfit and avoidance
			/// teardown is not run for this handover step.
			/// </summary>
			public override void Cleanup()
			{
			}
		}
		/// <summary>
		/// Driver side: tows the skier linked in LinkedInteractionInstance and changes the skier's
		/// walk style as the route progresses.
		/// </summary>
		public class WaterskiDrive : Interaction<Sim, BoatSpeedBoat>
		{
			public sealed class Definition : InteractionDefinition<Sim, BoatSpeedBoat, Boat.WaterskiDrive>
			{
				protected override bool Test(Sim actor, BoatSpeedBoat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			[Tunable]
			[TunableComment("The path length tuning for roaming (open) paths. (Waterskiing version)")]
			private static GameObject.RunAroundPathLengthTuning kPathLengthTuningRoamingWaterskiing = new GameObject.RunAroundPathLengthTuning();
			/// <summary>
			/// Index order matches kPossibleWaterskiingWalkStyles.
			/// </summary>
			[TunableComment("Floats. Weighting for each type of waterskiing walkstyle: terrible, terribleB, average, expert, expertB. Add skill level to experts, and subtract skill level from terribles.")]
			[Tunable]
			private static float[] kWaterskiWalkstyleWeights = new float[]
			{
				8f,
				8f,
				16f,
				-2f,
				-2f
			};
			/// <summary>
			/// Percent chance, at each style change, that a skier using the first terrible style
			/// falls.
			/// </summary>
			[Tunable]
			[TunableComment("Float. Chance 0-100.0f for a sim that chooses the terrible style to fall.")]
			private static float kChanceForTerribleStyleToFall = 10f;
			private static readonly List<Sim.WalkStyle> kPossibleWaterskiingWalkStyles = new List<Sim.WalkStyle>(new Sim.WalkStyle[]
			{
				Sim.WalkStyle.SpeedboatWaterskiTerrible,
				Sim.WalkStyle.SpeedboatWaterskiTerribleB,
				Sim.WalkStyle.SpeedboatWaterskiFast,
				Sim.WalkStyle.SpeedboatWaterskiExpert,
				Sim.WalkStyle.SpeedboatWaterskiExpertB
			});
			public static readonly InteractionDefinition Singleton = new Boat.WaterskiDrive.Definition();
			/// <summary>
			/// Left Invalid the drive roams; when set, the boat heads to within 3 of this point.
			/// </summary>
			public Vector3 Destination = Vector3.Invalid;
			/// <summary>
			/// Route distance remaining at the last walk style change; the segment callback
			/// measures progress from it.
			/// </summary>
			private float mLastWalkstyleChangeDistance;
			private Sim mWaterSkier;
			/// <summary>
			/// Returns false without a linked skier. After a successful plan it syncs with the
			/// skier, waits up to 30 for Routed sync, and tessellates the route so the segment
			/// callback fires along it. After the route, or a failed plan, the skier's style goes
			/// back to fast and the linked interaction is finished so the skier's loop ends.
			/// </summary>
			protected override bool Run()
			{
				if (this.LinkedInteractionInstance == null)
				{
					return false;
				}
				bool succeeded = false;
				Route.RouteOption2 option = (Route.RouteOption2)543L;
				Route route;
				if (this.Destination == Vector3.Invalid)
				{
					route = this.Target.CreateRoamingBoatPath(Boat.WaterskiDrive.kPathLengthTuningRoamingWaterskiing, null, 0uL, (ulong)((long)option), this.Target.Position, this.Target.ForwardVector);
				}
				else
				{
					route = this.Target.CreateRoute();
					route.SetOption(Route.RouteOption.FlipPickOrder, true);
					route.SetOption(Route.RouteOption.LimitDestination, false);
					route.SetOption(Route.RouteOption.ConserveDestination, true);
					route.SetOption2((Route.RouteOption2)2L, true);
					route.SetOption2((Route.RouteOption2)8L, true);
					route.SetOption2((Route.RouteOption2)512L, true);
					route.SetOption2((Route.RouteOption2)16L, true);
					route.SetOption2((Route.RouteOption2)1L, true);
					RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
					radialRangeDestination.mCenterPoint = this.Destination;
					radialRangeDestination.mfMinRadius = 0f;
					radialRangeDestination.mfMaxRadius = 3f;
					radialRangeDestination.mfPreferredSpacing = 0.15f;
					radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
					route.AddDestination(radialRangeDestination);
					route.Plan();
				}
				if (route.PlanResult.Succeeded())
				{
					if (!this.StartSync(false))
					{
						return false;
					}
					this.BeginCommodityUpdates();
					this.mWaterSkier = this.GetSyncTarget();
					if (!this.Actor.WaitForSynchronizationLevelWithSim(this.mWaterSkier, Sim.SyncLevel.Routed, 30f))
					{
						this.FinishLinkedInteraction(false);
						return false;
					}
					route.Tesselate(60f);
					route.RegisterCallback(new RouteCallback(this.WaterskiingRouteSegmentCompleteCallback), RouteCallbackType.RouteEvent, new RouteCallbackCondition(RouteCallbackConditions.SegmentComplete));
					this.mLastWalkstyleChangeDistance = route.GetDistanceRemaining();
					succeeded = this.Target.DoRoute(route);
				}
				this.Target.CurrentWaterSkiWalkStyle = Sim.WalkStyle.SpeedboatWaterskiFast;
				this.Actor.AddExitReason(ExitReason.Finished);
				this.FinishLinkedInteraction(false);
				this.EndCommodityUpdates(succeeded);
				this.WaitForSyncComplete();
				return succeeded;
			}
			/// <summary>
			/// A fall stops the route softly and gives the skier the TakenForARide buff. Otherwise
			/// a new style is picked when more than 100 remains and more than 60 was covered since
			/// the last change: starting at 500 remaining, the first change comes once under 440,
			/// and the mark then moves there.
			/// </summary>
			private void WaterskiingRouteSegmentCompleteCallback(Route r, RouteEvent re)
			{
				if (this.Target.CurrentWaterSkiWalkStyle == Sim.WalkStyle.SpeedboatWaterskiFall)
				{
					this.mWaterSkier.BuffManager.AddElement(BuffNames.TakenForARide, Origin.FromWaterskiFall);
					r.Stop(StopMode.Soft);
					return;
				}
				float distanceRemaining = r.GetDistanceRemaining();
				if (distanceRemaining > 100f && this.mLastWalkstyleChangeDistance - distanceRemaining > 60f)
				{
					this.mLastWalkstyleChangeDistance = distanceRemaining;
					Sim.WalkStyle nextWaterSkiWalkstyle = this.GetNextWaterSkiWalkstyle();
					this.Target.CurrentWaterSkiWalkStyle = nextWaterSkiWalkstyle;
					FollowRouteAction followRouteAction = this.Target.RoutingComponent.GetCurrentRouteAction() as FollowRouteAction;
					if (followRouteAction != null)
					{
						BoatSteeringAdaptor boatSteeringAdaptor = followRouteAction.SteeringAdaptor as BoatSteeringAdaptor;
						if (boatSteeringAdaptor != null)
						{
							boatSteeringAdaptor.ForceUpdateWalkStyle(r);
						}
					}
				}
			}
			/// <summary>
			/// A current first terrible style can turn into a fall with
			/// kChanceForTerribleStyleToFall. Else the weights are copied and shifted by skill,
			/// lowering terrible weights and raising expert ones; from a terrible or expert style
			/// only that style and fast stay possible. With skill 4 from fast, weights 8, 8, 16,
			/// -2, -2 become 4, 4, 16, 2, 2. With no skier or no skill, fast is returned.
			/// </summary>
			private Sim.WalkStyle GetNextWaterSkiWalkstyle()
			{
				Sim.WalkStyle currentWaterSkiWalkStyle = this.Target.CurrentWaterSkiWalkStyle;
				if (currentWaterSkiWalkStyle == Sim.WalkStyle.SpeedboatWaterskiTerrible && RandomUtil.RandomChance(Boat.WaterskiDrive.kChanceForTerribleStyleToFall))
				{
					return Sim.WalkStyle.SpeedboatWaterskiFall;
				}
				Sim.WalkStyle result = Sim.WalkStyle.SpeedboatWaterskiFast;
				Sim waterSkier = this.Target.WaterSkier;
				if (waterSkier != null)
				{
					Skill element = waterSkier.SkillManager.GetElement(SkillNames.Waterskiing);
					if (element != null)
					{
						float[] weights = new float[5];
						Boat.WaterskiDrive.kWaterskiWalkstyleWeights.CopyTo(weights, 0);
						int skillLevel = element.SkillLevel;
						bool wasTerrible = currentWaterSkiWalkStyle == Sim.WalkStyle.SpeedboatWaterskiTerrible;
						bool wasTerribleB = currentWaterSkiWalkStyle == Sim.WalkStyle.SpeedboatWaterskiTerribleB;
						bool wasExpert = currentWaterSkiWalkStyle == Sim.WalkStyle.SpeedboatWaterskiExpert;
						bool wasExpertB = currentWaterSkiWalkStyle == Sim.WalkStyle.SpeedboatWaterskiExpertB;
						if (wasTerrible || wasTerribleB)
						{
							weights[0] = (wasTerrible ? (weights[0] - (float)skillLevel) : 0f);
							weights[1] = (wasTerribleB ? (weights[1] - (float)skillLevel) : 0f);
							weights[3] = 0f;
							weights[4] = 0f;
						}
						else if (wasExpert || wasExpertB)
						{
							weights[0] = 0f;
							weights[1] = 0f;
							weights[3] = (wasExpert ? (weights[3] + (float)skillLevel) : 0f);
							weights[4] = (wasExpertB ? (weights[4] + (float)skillLevel) : 0f);
						}
						else
						{
							weights[0] -= (float)skillLevel;
							weights[1] -= (float)skillLevel;
							weights[3] += (float)skillLevel;
							weights[4] += (float)skillLevel;
						}
						result = Boat.WaterskiDrive.kPossibleWaterskiingWalkStyles[RandomUtil.GetWeightedIndex(weights)];
					}
				}
				return result;
			}
		}
		private sealed class DEBUG_ReleaseTheKraken : ImmediateInteraction<Sim, Boat>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Boat, Boat.DEBUG_ReleaseTheKraken>
			{
				protected override string GetInteractionName(Sim a, Boat target, InteractionObjectPair interaction)
				{
					return "Release The Kraken";
				}
				protected override bool Test(Sim a, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Boat.DEBUG_ReleaseTheKraken.Definition();
			/// <summary>
			/// Queues the attack as a one-shot simulator object, so it runs on its own task after
			/// this immediate interaction returns.
			/// </summary>
			protected override bool Run()
			{
				Sims3.Gameplay.Controllers.KrakenAttackParams parameters = new Sims3.Gameplay.Controllers.KrakenAttackParams(Target);
				Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(Sims3.Gameplay.Controllers.KrakenManager.KrakenAttackOneShot), parameters));
				return true;
			}
		}
		private sealed class DEBUG_ToggleBoatIdle : ImmediateInteraction<Sim, Boat>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Boat, Boat.DEBUG_ToggleBoatIdle>
			{
				protected override string GetInteractionName(Sim a, Boat target, InteractionObjectPair interaction)
				{
					return "Toggle Boat Idle";
				}
				protected override bool Test(Sim a, Boat target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Boat.DEBUG_ToggleBoatIdle.Definition();
			/// <summary>
			/// Turns idle on when no machine exists, otherwise off with the exit animation.
			/// </summary>
			protected override bool Run()
			{
				if (Target.mIdleStateMachine == null)
				{
					Target.StartBoatIdle(true);
				}
				else
				{
					Target.StopBoatIdle(false);
				}
				return true;
			}
		}
	}
}
