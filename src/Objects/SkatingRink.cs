/*
 * Models a skating rink that sims queue for, enter, skate laps around, spin on and leave, together
 * with the interactions that drive it. The rink builds its lane geometry from tuning: four corner
 * points, an outside lane made of rounded-corner arcs and an optional elliptical inside lane, each
 * stored as four vertex lists indexed by Corner. Skaters wait in an entrance queue, are registered
 * in mSkaters with a lane, skate routes built from those lists, and leave through exit queues
 * whose head may go first. The Skate interaction is a state machine: Run approaches, enters,
 * waits, loops in DoSkate and then exits, while a travelling callback changes state mid-route for
 * spins, stumbles and exits. The smaller interactions set requests on a running Skate or change
 * its walk style, and ChangeDirection rebuilds everything through Reset.
 */
using System;
using Sims3.Gameplay.Core;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Pools;

namespace Sims3.Gameplay.Objects
{
	/// <summary>
	/// Abstract base: subclasses supply tuning, spin slots, walk styles and the ice or roller flag,
	/// while geometry, queues and skater bookkeeping live here.
	/// </summary>
	public abstract class SkatingRink : GameObject, ISkatableObject, ICustomComeAndSeeRadius, INotHauntable
	{
		#region Enums & Tuning
		/// <summary>
		/// Per-rink geometry and capacity values, read through the abstract Tuning property so each
		/// subclass can supply its own instance.
		/// </summary>
		public class RinkTuning
		{
			[TunableComment("[float] The height of the rink.")]
			public float kHeight = 8f;
			[TunableComment("[float] The width of the rink.")]
			public float kWidth = 12f;

			[TunableComment("[int] The number of divisions for watch points along the shorter sides of the rink.")]
			public int kWatchDivisionsShortSide = 2;
			[TunableComment("[int] The number of divisions for watch points along the longer sides of the rink.")]
			public int kWatchDivisionsLongSide = 3;
			[TunableComment("[float] The min and max radius to route to the watch points.")]
			public float[] kWatchRadius = new float[] { .5f, 2f };

			/// <summary>
			/// Each rink corner is pulled this far inward on both axes to give the outside lane's
			/// corner points; the arc centres then sit a further kOutsideRouteRadius inward.
			/// </summary>
			[TunableComment("DO NOT TOUCH! THIS HAS BEEN CALCULATED TO BE AWESOME. ANY CHANGES WILL MAKE THIS NO LONGER AWESOME [float] The number of units the outside route is offset from the edge of the rink.")]
			public float kOutsideRouteOffset = 2f;
			[TunableComment("DO NOT TOUCH! THIS HAS BEEN CALCULATED TO BE AWESOME. ANY CHANGES WILL MAKE THIS NO LONGER AWESOME [float] The radius of the corners of the outside route.")]
			public float kOutsideRouteRadius = 4f;
			/// <summary>
			/// Arc steps per outside corner; each corner list ends up with this value plus 2 points
			/// (5 by default), and GetExitRouteVerts reads indexes up to 3 of each list.
			/// </summary>
			[TunableComment("DO NOT TOUCH! THIS HAS BEEN CALCULATED TO BE AWESOME. ANY CHANGES WILL MAKE THIS NO LONGER AWESOME [int] The number of slices in the corners of the outside route.")]
			public int kOutsideRouteSlices = 3;
			[TunableComment("[int] The maximum number of skaters allowed on the outside route.")]
			public int kMaxSkatersOutsideRoute = 5;

			/// <summary>
			/// When false, MaxSkatersInsideLane is 0, the inside lane is never built,
			/// IsLaneFull(Inside) reports full and spin routes run on the outside lane.
			/// </summary>
			[TunableComment("[bool] Should this rink have an inside lane? Should be FALSE for the small rinks. If set to FALSE, the other inside route tunables don't matter.")]
			public bool kHasInsideRoute = true;
			[TunableComment("DO NOT TOUCH! THIS HAS BEEN CALCULATED TO BE AWESOME. ANY CHANGES WILL MAKE THIS NO LONGER AWESOME [float] The number of units the inside route is offset from the edge of the rink.")]
			public float kInsideRouteOffset = 4f;
			/// <summary>
			/// The inside ellipse gets twice this many points, which are dealt to the corner lists
			/// in runs of a quarter of that total.
			/// </summary>
			[TunableComment("DO NOT TOUCH! THIS HAS BEEN CALCULATED TO BE AWESOME. ANY CHANGES WILL MAKE THIS NO LONGER AWESOME [int] The number of slices in the entire inside route. For best results this should be evenly divisible by 4 (i.e. 4, 8, 12, 16, etc.)")]
			public int kInsideRouteSlices = 8;
			[TunableComment("[int] The maximum number of skaters allowed on the inside route.")]
			public int kMaxSkatersInsideRoute = 3;

			[TunableComment("[float] The minimum radius sims should use when running the Come And See interaction")]
			public float kMinComeAndSeeRadius = 2f;
			[TunableComment("[float] The maximum radius sims should use when running the Come And See interaction")]
			public float kMaxComeAndSeeRadius = 4f;
		}

		/// <summary>
		/// Granted in ExitRink only to selectable sims leaving on a festival lot.
		/// </summary>
		[Tunable, 
		 TunableComment("Range: 1 - Inf  Description: Number of festival tickets a selectable sim gets for skating.")]
		 protected static int kNumFestivalTicketsForSkating = 3;

		/// <summary>
		/// Invalid marks a registered sim that has not started lapping yet; DoSkate moves it to
		/// Outside.
		/// </summary>
		public enum Lane
		{
			Invalid = -1,
			Outside,
			Inside
		}

		/// <summary>
		/// The values double as indexes into mCornerVectors and the lane vertex arrays, so NW is 0,
		/// NE 1, SE 2 and SW 3.
		/// </summary>
		public enum Corner
		{
			Invalid = -1,
			NW,
			NE,
			SE,
			SW
		}
		#endregion
		#region Fields & Localization
		/// <summary>
		/// Prefix prepended to every localized string key used by the rink and its interactions.
		/// </summary>
		private static readonly string sLocalizationKey = "Gameplay/Objects/Environment/SkatingRink:";

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + name, parameters);
		}
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}

		/// <summary>
		/// Ten routing slots offered to watching sims; RouteToBestWatchPosition lets the routing
		/// system choose among them.
		/// </summary>
		private static Slot[] sWatchSlots = new Slot[]
		{
			Slot.RoutingSlot_8,
			Slot.RoutingSlot_9,
			Slot.RoutingSlot_10,
			Slot.RoutingSlot_11,
			Slot.RoutingSlot_12,
			Slot.RoutingSlot_13,
			Slot.RoutingSlot_14,
			Slot.RoutingSlot_15,
			Slot.RoutingSlot_16,
			Slot.RoutingSlot_17,
		};

		/// <summary>
		/// Icon hashes picked by Skate.GetIconKey: roller when the target is missing or not an ice
		/// rink, ice otherwise.
		/// </summary>
		public static readonly ulong kIceSkateIconNameHash = ResourceUtils.HashString64("iq_iceskate");
		public static readonly ulong kRollerSkateIconNameHash = ResourceUtils.HashString64("iq_rollerskate");
		#endregion
		protected abstract RinkTuning Tuning { get; }
		
		/// <summary>
		/// Direction of travel; it changes only through ChangeDirection, which then rebuilds the
		/// lanes with Reset.
		/// </summary>
		private bool mIsClockwise = true;

		/// <summary>
		/// Guards CreateSkatingRink against rebuilding; cleared by ClearSkatingRink.
		/// </summary>
		private bool mHasLanes;
		/// <summary>
		/// Ids of timed debug drawings; null means nothing is drawn, which the DEBUG interactions
		/// test.
		/// </summary>
		private List<ulong> mDrawObjects;
		/// <summary>
		/// Lane points as four lists indexed by Corner; null until built and again after
		/// ClearSkatingRink.
		/// </summary>
		private List<Vector3>[] mInnerRouteVerts;
		private List<Vector3>[] mOuterRouteVerts;

		/// <summary>
		/// The four rink corners indexed by Corner, read by lane building, GetCornerForSim and
		/// GetSpinRouteVerts.
		/// </summary>
		private Vector3[] mCornerVectors;

		/// <summary>
		/// Sim description id to lane for each registered skater; created on first registration and
		/// set to null by ClearSkatingRink, so readers check for null.
		/// </summary>
		private Dictionary<ulong, Lane> mSkaters;

		#region Constructors
		public SkatingRink()
		{
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Lanes are built when the lot becomes current; CreateSkatingRink ignores repeat calls
		/// once lanes exist.
		/// </summary>
		public override void InternalOnSetLotCurrent(Lot lot)
		{
			base.InternalOnSetLotCurrent(lot);
			CreateSkatingRink();
		}

		/// <summary>
		/// Only the queues are created here; the geometry comes from InternalOnSetLotCurrent or a
		/// reset.
		/// </summary>
		public override void OnStartup()
		{
			AddInteraction(Skate.Singleton);
			AddInteraction(Spin.Singleton);
			AddInteraction(SpinWith.Singleton);
			AddInteraction(SkateBackward.Singleton);
			AddInteraction(WatchSkaters.Singleton);
			AddInteraction(ChangeDirection.Singleton);
			AddInteraction(AskToJoinRink.Singleton);
			InitEntrancesAndExits();
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(DEBUG_DrawSkateRink.Singleton);
			debugInteractions.Add(DEBUG_UndrawSkateRink.Singleton);
			base.AddDebugInteractions(debugInteractions);
		}

		/// <summary>
		/// Unregisters any skaters and removes debug drawings before the base teardown.
		/// </summary>
		public override void Dispose()
		{
			ClearSkatingRink();
			base.Dispose();
		}

		/// <summary>
		/// Moving the rink leaves the old lanes and queues at the old position, so both are rebuilt
		/// here.
		/// </summary>
		public override void OnHandToolPlacement()
		{
			base.OnHandToolPlacement();
			Reset();
		}

		protected override void DoReset(ResetInformation resetInformation)
		{
			Reset();
			base.DoReset(resetInformation);
		}

		/// <summary>
		/// Returns 0 once the registered count reaches MaxSkatersTotal (8 with default tuning: 5
		/// outside plus 3 inside), so autonomy stops choosing a full rink; queued sims are not
		/// counted here.
		/// </summary>
		public override float GetInUseAutonomyMultiplier(Sim actor)
		{
			if (mSkaters != null && mSkaters.Count >= MaxSkatersTotal)
			{
				return 0f;
			}

			return 1f;
		}
		#endregion

		#region Methods & Accessors
		public int MaxSkatersOutsideLane
		{
			get
			{
				return Tuning.kMaxSkatersOutsideRoute;
			}
		}

		/// <summary>
		/// Zero on a rink without an inside route, so MaxSkatersTotal then equals the outside
		/// capacity.
		/// </summary>
		public int MaxSkatersInsideLane
		{
			get
			{
				if (Tuning.kHasInsideRoute == false)
				{
					return 0;
				}
				else
				{
					return Tuning.kMaxSkatersInsideRoute;
				}
			}
		}

		public int MaxSkatersTotal
		{
			get
			{
				return MaxSkatersOutsideLane + MaxSkatersInsideLane;
			}
		}

		/// <summary>
		/// Sign applied to every rotation step when lanes are built: 1 for clockwise, -1 for
		/// counter-clockwise.
		/// </summary>
		public int RotationModifier
		{
			get
			{
				return mIsClockwise ? 1 : -1;
			}
		}

		/// <summary>
		/// The live skater map, which may be null; the interactions iterate it directly.
		/// </summary>
		public Dictionary<ulong, Lane> Skaters
		{
			get
			{
				return mSkaters;
			}
		}

		/// <summary>
		/// Always true here; ApproachRink, PutOnSkatesAndEnterRink and ExitRink change outfits only
		/// when it holds.
		/// </summary>
		public bool AnimateGetIntoAndOutOfSkates
		{
			get
			{
				return true;
			}
		}

		public string SingleSpinJigName
		{
			get
			{
				return kSingleSpinJig;
			}
		}

		public string CoupleSpinJigName
		{
			get
			{
				return kCoupleSpinJig;
			}
		}

		public float MinComeAndSeeRadius
		{
			get
			{
				return Tuning.kMinComeAndSeeRadius;
			}
		}

		public float MaxComeAndSeeRadius
		{
			get
			{
				return Tuning.kMaxComeAndSeeRadius;
			}
		}

		/// <summary>
		/// Returns the rink itself; Skate.Definition.GetInteractionForJoin aims the joiner's Skate
		/// at this result.
		/// </summary>
		public ISkatableObject GetSkatableObjectForAskToJoin(Sim simJoining)
		{
			return this;
		}

		// To be overridden:
		// ============================================
		private const string kSingleSpinJig = "skatingSpinSingle_jig";
		/// <summary>
		/// Object names passed to CreateObjectOutOfWorld for the single and couples spin jigs.
		/// </summary>
		private const string kCoupleSpinJig = "skatingSpinCouple_jig";

		//// The spin slots in CCW order
		protected abstract Slot[] SpinSlots { get; }

		// Walk Styles
		public abstract Sim.WalkStyle SlowSkate { get; }
		/// <summary>
		/// The two post-stumble styles are requested at random on a stumble and removed on the next
		/// travelling callback.
		/// </summary>
		public abstract Sim.WalkStyle SlowSkatePostStumble { get; }
		public abstract Sim.WalkStyle SlowSkatePostStumble2 { get; }
		public abstract Sim.WalkStyle FastSkate { get; }
		public abstract Sim.WalkStyle BackwardSkate { get; }

		// Methods
		public abstract bool IsIceRink { get; }
		// ============================================


		[Persistable]
		private abstract class RinkEntranceExit
		{
			/// <summary>
			/// OutsideSlot is where sims stand off the ice; InsideSlot is the point on the ice they
			/// route to or from.
			/// </summary>
			public Slot OutsideSlot;
			public Slot InsideSlot;

			public RinkEntranceExit()
			{

			}

			public RinkEntranceExit(Slot outsideSlot, Slot insideSlot)
			{
				OutsideSlot = outsideSlot;
				InsideSlot = insideSlot;
			}
		}

		private class RinkEntrance : RinkEntranceExit
		{
			/// <summary>
			/// Entrance queue that sims wait in before stepping onto the ice.
			/// </summary>
			public SimQueueBehindSlot SimQueue;

			public RinkEntrance()
			{
			}

			public RinkEntrance(Slot outsideSlot, Slot insideSlot, int maxQueueSize)
				: base(outsideSlot, insideSlot)
			{
				// Waits behind OutsideSlot and holds at most maxQueueSize sims; the remaining
				// numbers are passed to SimQueueBehindSlot as given.
				SimQueue = new SimQueueBehindSlot(Sims3.Gameplay.ActorSystems.SimQueue.WaitLocation.HangAroundNearObject, maxQueueSize,
					OutsideSlot, .5f, 1.5f, 2f, 0.7853982f, 0.7853982f, 2f, 2f);
			}
		}

		private class RinkExit : RinkEntranceExit
		{
			/// <summary>
			/// Sim description ids in the order skaters asked to leave; null until JoinExitQueue
			/// allocates it and set back to null when FinishedWaitingAtExit empties it.
			/// </summary>
			public Queue<ulong> SimQueue;

			public RinkExit()
			{
			}

			public RinkExit(Slot outsideSlot, Slot insideSlot)
				: base(outsideSlot, insideSlot)
			{
			}
		}

		/// <summary>
		/// Two of each, indexed 0 and 1 by the Skate interaction's mEntranceUsed and mExitUsed.
		/// </summary>
		private RinkEntrance[] mEntrances;
		private RinkExit[] mExits;

		/// <summary>
		/// Creates two entrances (slots 0/1 and 4/5) and two exits (slots 2/3 and 6/7) only when
		/// they are missing; Reset nulls both arrays first so fresh queues are built. Each entrance
		/// queue is sized to MaxSkatersTotal.
		/// </summary>
		private void InitEntrancesAndExits()
		{
			if (mEntrances == null)
			{
				mEntrances = new RinkEntrance[2];
				mEntrances[0] = new RinkEntrance(Slot.RoutingSlot_0, Slot.RoutingSlot_1, MaxSkatersTotal);
				mEntrances[1] = new RinkEntrance(Slot.RoutingSlot_4, Slot.RoutingSlot_5, MaxSkatersTotal);
			}

			if (mExits == null)
			{
				mExits = new RinkExit[2];
				mExits[0] = new RinkExit(Slot.RoutingSlot_2, Slot.RoutingSlot_3);
				mExits[1] = new RinkExit(Slot.RoutingSlot_6, Slot.RoutingSlot_7);
			}
		}

		private int SimsWaitingForEntrance(int entrance)
		{
			return mEntrances[entrance].SimQueue.MemberCount();
		}

		/// <summary>
		/// First step of entering: picks and waits in an entrance queue, then routes to that
		/// entrance's outside slot. entranceUsed is set even when this fails, so Skate.Cleanup can
		/// still leave the queue.
		/// </summary>
		public bool RouteUpToSkatingLocation(Sim sim, Skate interaction, out int entranceUsed)
		{
			if (FindBestEntranceAndWait(sim, interaction, out entranceUsed) == false)
			{
				return false;
			}

			if (sim.RouteToSlot(this, mEntrances[entranceUsed].OutsideSlot) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Routes from the outside slot onto the ice to the entrance's inside slot as a plain point
		/// destination. The rink's own object is ignored so its footprint does not block the path,
		/// and the Skate argument is not read.
		/// </summary>
		public bool RouteInsideSkatingLocation(Sim sim, Skate unused, int entranceUsed)
		{
			Route route = sim.CreateRoute();
			RouteDestinations.PointDestination dest = new RouteDestinations.PointDestination();
			dest.mPoint = GetSlotPosition(mEntrances[entranceUsed].InsideSlot);
			route.AddObjectToIgnoreForRoute(ObjectId);
			route.AddDestination(dest);
			route.Plan();

			if (sim.DoRoute(route) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same point-route pattern as entering, from the ice to the exit's outside slot; the
		/// result of DoRoute is returned.
		/// </summary>
		public bool RouteOutOfSkatingLocation(Sim sim, int exitUsed)
		{
			Route route = sim.CreateRoute();
			RouteDestinations.PointDestination dest = new RouteDestinations.PointDestination();
			dest.mPoint = GetSlotPosition(mExits[exitUsed].OutsideSlot);
			route.AddObjectToIgnoreForRoute(ObjectId);
			route.AddDestination(dest);
			route.Plan();

			return sim.DoRoute(route);
		}

		/// <summary>
		/// Chooses the entrance with the shorter queue, breaking ties by squared distance from the
		/// sim to each outside slot, and then waits there. Example: queues of 1 and 1 with the sim
		/// 9 squared units from entrance 0 and 16 from entrance 1 give entrance 0. With default
		/// tuning the attempt is refused outright once 8 sims are waiting across both entrances.
		/// </summary>
		private bool FindBestEntranceAndWait(Sim s, InteractionInstance interaction, out int entranceUsed)
		{
			entranceUsed = -1;
			int simsWaitingAtEntrance0 = SimsWaitingForEntrance(0);
			int simsWaitingAtEntrance1 = SimsWaitingForEntrance(1);

			if (simsWaitingAtEntrance0 + simsWaitingAtEntrance1 >= MaxSkatersTotal)
			{
				return false;
			}

			if (simsWaitingAtEntrance0 < simsWaitingAtEntrance1)
			{
				entranceUsed = 0;
			}
			else if (simsWaitingAtEntrance1 < simsWaitingAtEntrance0)
			{
				entranceUsed = 1;
			}
			else
			{
				Vector3 simPos = s.Position;
				float distToEntrance0, distToEntrance1;

				Vector3 temp = simPos - GetPositionOfSlot(mEntrances[0].OutsideSlot);
				distToEntrance0 = temp.LengthSqr();

				distToEntrance1 = (simPos - GetPositionOfSlot(mEntrances[1].OutsideSlot)).LengthSqr();

				entranceUsed = (distToEntrance0 < distToEntrance1) ? 0 : 1;
			}

			// Waits in turn, ordered by proximity, with a limit value of 60; false means the sim
			// never got its turn, and entranceUsed keeps the chosen index.
			return mEntrances[entranceUsed].SimQueue.WaitForTurn(interaction, SimQueue.WaitBehavior.OrderByProximity,
				ExitReason.Default, 60f);
		}

		/// <summary>
		/// Removes the sim from its entrance queue; -1 means no entrance was picked. Called when
		/// skating starts and again from Cleanup.
		/// </summary>
		public void FinishedWaitingAtEntrance(int entrance, Sim s)
		{
			if (entrance != -1)
			{
				mEntrances[entrance].SimQueue.RemoveFromQueue(s);
			}
		}

		private int SimsWaitingForExit(int exit)
		{
			if (mExits[exit].SimQueue != null)
			{
				return mExits[exit].SimQueue.Count;
			}

			return 0;
		}

		/// <summary>
		/// Puts the sim at the back of one exit queue and writes the choice into exitUsed. A null
		/// sim, or a sim that already holds an exit, is refused, so repeated exit requests keep the
		/// first place. Exit 0 wins ties: counts 2 and 2 give exit 0, and counts 3 and 1 give exit
		/// 1.
		/// </summary>
		public bool JoinExitQueue(Sim s, ref int exitUsed)
		{
			if (s == null)
			{
				return false;
			}

			if (exitUsed != -1)
			{
				return false;
			}
			int simsWaitingAtExit0 = SimsWaitingForExit(0);
			int simsWaitingAtExit1 = SimsWaitingForExit(1);
			exitUsed = 0;
			if (simsWaitingAtExit1 < simsWaitingAtExit0)
			{
				exitUsed = 1;
			}
			// Exit queues start null, so the chosen one is created on first use.
			Lazy.Allocate(ref mExits[exitUsed].SimQueue);
			mExits[exitUsed].SimQueue.Enqueue(s.SimDescription.SimDescriptionId);
			return true;
		}

		/// <summary>
		/// Does nothing for exit -1, a null queue or a sim not in the queue, so ExitRink and
		/// Cleanup can both call it.
		/// </summary>
		public void FinishedWaitingAtExit(int exit, Sim s, Skate interaction)
		{
			if (exit != -1 && mExits[exit].SimQueue != null)
			{
				SimDescription simDescription = s.SimDescription;
				if (mExits[exit].SimQueue.Contains(simDescription.SimDescriptionId))
				{
					// Only this sim's entry is removed, wherever it sits in the queue. The queue is
					// set back to null when it empties, and SimsWaitingForExit
					// and CanSimExitNow read null as empty.
					List<ulong> remaining = new List<ulong>(mExits[exit].SimQueue);
					remaining.Remove(simDescription.SimDescriptionId);
					mExits[exit].SimQueue = new Queue<ulong>(remaining);
					if (mExits[exit].SimQueue.Count == 0)
					{
						mExits[exit].SimQueue = null;
					}
				}
			}
		}

		/// <summary>
		/// A sim may leave only when it is at the head of its exit queue; a null queue answers
		/// false.
		/// </summary>
		public bool CanSimExitNow(int exit, Sim s)
		{
			if (mExits[exit].SimQueue == null)
			{
				return false;
			}

			return (mExits[exit].SimQueue.Peek() == s.SimDescription.SimDescriptionId);
		}

		/// <summary>
		/// The routing system picks one of the ten watch slots; the distance output is discarded.
		/// </summary>
		public bool RouteToBestWatchPosition(Sim sim)
		{
			int distanceRequired;
			return sim.RouteToSlotList(this, sWatchSlots, out distanceRequired);
		}

		/// <summary>
		/// Builds the lane geometry once, and mHasLanes blocks rebuilds until ClearSkatingRink
		/// resets it. A rink whose floor position is still the zero vector is skipped, and a later
		/// call from InternalOnSetLotCurrent or Reset builds it. Bounds must come first because
		/// both lanes read mCornerVectors.
		/// </summary>
		private void CreateSkatingRink()
		{
			if (mHasLanes == true)
			{
				return;
			}

			if (PositionOnFloor == Vector3.Zero)
			{
				return;
			}

			CreateRinkBounds();

			CreateOutsideLane();
			if (Tuning.kHasInsideRoute)
			{
				CreateInsideLane();
			}

			mHasLanes = true;
		}

		private void CreateRinkBounds()
		{
			CreateRinkBounds(Tuning.kWidth, Tuning.kHeight, Position, ForwardVector, ref mCornerVectors);
		}

		/// <summary>
		/// Derives the four corners from the centre: width runs along the forward vector and height
		/// along forward × up. With width 12 and height 8, each corner sits 6 units along forward
		/// and 4 across; the N corners lie on the +forward side and the E corners on the +cross
		/// side.
		/// </summary>
		public static void CreateRinkBounds(float width, float height, Vector3 position, Vector3 forward, ref Vector3[] cornerVectors)
		{
			float widthHalf = width * .5f;
			float heightHalf = height * .5f;

			Vector3 widthVec = forward * widthHalf;
			Vector3 heightVec = Vector3.CrossProduct(forward, Vector3.UnitY) * heightHalf;

			// Always replaces the array, so stale corners never survive a rebuild.
			cornerVectors = new Vector3[4];
			cornerVectors[(int)Corner.NE] = position + widthVec + heightVec;
			cornerVectors[(int)Corner.NW] = position + widthVec - heightVec;
			cornerVectors[(int)Corner.SE] = position - widthVec + heightVec;
			cornerVectors[(int)Corner.SW] = position - widthVec - heightVec;
		}

		private void CreateOutsideLane()
		{
			CalculateOutsideSkateLane(ForwardVector, Tuning.kOutsideRouteOffset, Tuning.kOutsideRouteSlices, 
				Tuning.kOutsideRouteRadius, RotationModifier, mIsClockwise, mCornerVectors, ref mOuterRouteVerts);
		}

		/// <summary>
		/// Builds the outside lane as four rounded corners. Each rink corner is pulled inward by
		/// outsideRouteOffset on both axes (2 by default), then CreateOutsideLaneCorner pivots
		/// around a centre a further radius inward. Existing corner lists are appended to rather
		/// than replaced, so the rink nulls mOuterRouteVerts before any rebuild.
		/// </summary>
		public static void CalculateOutsideSkateLane(Vector3 forwardVector, float outsideRouteOffset, int outsideRouteSlices, 
			float outsideRouteRadius, int rotationModifier, bool isClockWise, Vector3[] cornerVectors, ref List<Vector3>[] outerRouteVerts)
		{
			Vector3 forward = forwardVector;
			Vector3 parallelOffset = forward * outsideRouteOffset;
			Vector3 crossOffset = Vector3.CrossProduct(forward, Vector3.UnitY) * outsideRouteOffset;

			// The signs follow CreateRinkBounds: N corners move against forward and E corners
			// against the cross vector, so each offset point lies inside the rink.
			Vector3 topLeftCorner = cornerVectors[(int)Corner.NW] - parallelOffset + crossOffset;
			Vector3 topRightCorner = cornerVectors[(int)Corner.NE] - parallelOffset - crossOffset;
			Vector3 bottomLeftCorner = cornerVectors[(int)Corner.SW] + parallelOffset + crossOffset;
			Vector3 bottomRightCorner = cornerVectors[(int)Corner.SE] + parallelOffset - crossOffset;

			// One step more than the tuned slice count. With kOutsideRouteSlices 3 there are 4
			// steps, and 90 / 4 is integer division, giving 22 degrees per step, signed by
			// rotationModifier.
			int slices = outsideRouteSlices + 1;
			float degree2Radians = MathUtils.Degree2Radian(90 / slices) * rotationModifier;

			Vector3 northSouthVector = forward * outsideRouteRadius; // Going north is positive X axis...
			Vector3 eastWestVector = Vector3.CrossProduct(forward, Vector3.UnitY) * outsideRouteRadius;

			// Corners are built in Corner order; each call fills the list at its own corner's
			// index.
			CreateOutsideLaneCorner(Corner.NW, forward, topLeftCorner, northSouthVector, eastWestVector, slices, degree2Radians, isClockWise, ref outerRouteVerts);
			CreateOutsideLaneCorner(Corner.NE, forward, topRightCorner, northSouthVector, eastWestVector, slices, degree2Radians, isClockWise, ref outerRouteVerts);
			CreateOutsideLaneCorner(Corner.SE, forward, bottomRightCorner, northSouthVector, eastWestVector, slices, degree2Radians, isClockWise, ref outerRouteVerts);
			CreateOutsideLaneCorner(Corner.SW, forward, bottomLeftCorner, northSouthVector, eastWestVector, slices, degree2Radians, isClockWise, ref outerRouteVerts);
		}

		/// <summary>
		/// Fills one corner's vertex list. The first entry is finishVec, where the arc meets a
		/// straight side, followed by one point per rotation step about the arc centre startVec.
		/// Clockwise and counter-clockwise start from opposite straight sides, so the arc runs in
		/// the skating direction. With defaults each list holds 5 points that sweep 4 × 22 = 88
		/// degrees.
		/// </summary>
		private static void CreateOutsideLaneCorner(Corner corner, Vector3 forward, Vector3 cornerVec, Vector3 northSouthVector, Vector3 eastWestVector, int slices, float rotation, bool isClockWise,
			ref List<Vector3>[] outerRouteVerts)
		{
			Vector3 startVec = Vector3.Empty;
			Vector3 finishVec = Vector3.Empty;

			switch (corner)
			{
				case Corner.NW:
					startVec = cornerVec - northSouthVector + eastWestVector;
					finishVec = isClockWise ? startVec - eastWestVector : startVec + northSouthVector;
					break;
				case Corner.NE:
					startVec = cornerVec - northSouthVector - eastWestVector;
					finishVec = isClockWise ? startVec + northSouthVector : startVec + eastWestVector;
					break;
				case Corner.SE:
					startVec = cornerVec + northSouthVector - eastWestVector;
					finishVec = isClockWise ? startVec + eastWestVector : startVec - northSouthVector;
					break;
				case Corner.SW:
					startVec = cornerVec + northSouthVector + eastWestVector;
					finishVec = isClockWise ? startVec - northSouthVector : startVec - eastWestVector;
					break;
			}

			int cornerIndex = (int)corner;
			if (outerRouteVerts == null)
			{
				outerRouteVerts = new List<Vector3>[4];
			}
			if (outerRouteVerts[cornerIndex] == null)
			{
				outerRouteVerts[cornerIndex] = new List<Vector3>();
			}

			// Radius vector from the arc centre to the first point; each pass rotates it by one
			// step, so point i + 1 in the list sits i + 1 steps around from finishVec.
			Vector3 startpos = finishVec - startVec;
			outerRouteVerts[cornerIndex].Add(finishVec); // snap to the nearest corner

			// Every step uses the same angle, so its sine and cosine are computed once.
			double rotationSine = Math.Sin(rotation);
			double rotationCosine = Math.Cos(rotation);

			for (int i = 0; i < slices; i++)
			{
				startpos = Rotate(startpos, rotationSine, rotationCosine);
				
				Vector3 curr = startVec + startpos;

				outerRouteVerts[cornerIndex].Add(curr);
			}
		}

		private void CreateInsideLane()
		{
			CalculateInsideSkateLane(ForwardVector, PositionOnFloor, Tuning.kInsideRouteOffset, Tuning.kInsideRouteSlices, RotationModifier,
				mCornerVectors, ref mInnerRouteVerts);
		}

		/// <summary>
		/// Builds the inside lane as an ellipse around the rink's floor position, turned to the
		/// rink's facing. Half the side lengths of the offset rectangle give the two radii, and the
		/// points are dealt to the four corner lists in runs. Every corner list is replaced, so
		/// this can rebuild over an existing array.
		/// </summary>
		public static void CalculateInsideSkateLane(Vector3 forward, Vector3 position, float insideRouteOffset, int insideRouteSlices, int rotationModifier,
			Vector3[] cornerVectors, ref List<Vector3>[] innerRouteVerts)
		{
			Vector3 parallelOffset = forward * insideRouteOffset;
			Vector3 crossOffset = Vector3.CrossProduct(forward, Vector3.UnitY) * insideRouteOffset;

			Vector3 topLeftCorner = cornerVectors[(int)Corner.NW] - parallelOffset + crossOffset;
			Vector3 topRightCorner = cornerVectors[(int)Corner.NE] - parallelOffset - crossOffset;
			Vector3 bottomLeftCorner = cornerVectors[(int)Corner.SW] + parallelOffset + crossOffset;
			Vector3 bottomRightCorner = cornerVectors[(int)Corner.SE] + parallelOffset - crossOffset;

			Vector3 baseVec = topLeftCorner - bottomLeftCorner;
			// Example: width 12 with offset 4 leaves 12 - 2 × 4 = 4 units along forward, so
			// widthRadius is 2.
			float widthRadius = baseVec.Length() * .5f;
			float heightRadius = (topLeftCorner - topRightCorner).Length() * .5f;
			// With kInsideRouteSlices 8 this gives 16 points; midSliceToSwitch is a quarter of
			// that, 4, the run length each corner list receives.
			int allSlices = insideRouteSlices * 2;
			int midSliceToSwitch = (int)(allSlices * .25f);

			int counterToSwitch = 0;
			Corner cornerToSwitch = Corner.NE;

			// 360 / 16 is integer division, giving 22 degrees between points; point i is placed at
			// 22 × (i + 1) degrees, signed by rotationModifier.
			float degreePerSliceSplit = 360 / allSlices;
			// Angle of the rink's forward vector against world +X in the ground plane, taken from
			// two dot products; each ellipse point is turned by it so the ellipse lines up with
			// the rink.
			double radiansOfOffset = Math.Atan2(Vector3.UnitY * Vector3.CrossProduct(forward, Vector3.UnitX), forward * Vector3.UnitX);

			// Possible rotations
			double cosOfRotation = Math.Cos(radiansOfOffset);
			double sinOfRotation = Math.Sin(radiansOfOffset);

			if (innerRouteVerts == null)
			{
				innerRouteVerts = new List<Vector3>[4];
			}
			for (int i = 0; i < 4; i++)
			{
				innerRouteVerts[i] = new List<Vector3>();
			}

			for (int i = 0; i < allSlices; i++)
			{
				Vector3 newVert = new Vector3();
				newVert.y = position.y;
				float setDegree = (degreePerSliceSplit * (i + 1));
				setDegree = MathUtils.Degree2Radian(setDegree * rotationModifier);

				double cosAnglePerIteration = Math.Cos(setDegree);
				double sinAnglePerIteration = Math.Sin(setDegree);

				// The point (widthRadius cos t, heightRadius sin t) is rotated by radiansOfOffset
				// and moved to the rink centre; y stays at floor height.
				newVert.x = (float)(position.x + widthRadius * cosAnglePerIteration * cosOfRotation - heightRadius * sinAnglePerIteration * sinOfRotation);
				newVert.z = (float)(position.z + widthRadius * cosAnglePerIteration * sinOfRotation + heightRadius * sinAnglePerIteration * cosOfRotation);

				// Points go to NE first, then SE, SW and, after the wrap, NW, 4 points each by
				// default.
				innerRouteVerts[(int)cornerToSwitch].Add(newVert);
				counterToSwitch++;
				if (counterToSwitch >= midSliceToSwitch)
				{
					cornerToSwitch = (Corner)(((int)cornerToSwitch + 1) % 4); // Wrap back around.
					counterToSwitch = 0;
				}
			}
		}

		/// <summary>
		/// Drops both lane arrays, unregisters every sim using the rink, clears the skater map and
		/// the debug drawings, and clears mHasLanes so CreateSkatingRink can build again.
		/// </summary>
		private void ClearSkatingRink()
		{
			mInnerRouteVerts = null;

			mOuterRouteVerts = null;

			// Copied first because UnregisterSkater removes each sim from the use list, which
			// would change ActorsUsingMe during the loop.
			List<Sim> allSimsUsingMe = new List<Sim>(ActorsUsingMe);
			foreach (Sim sim in allSimsUsingMe)
			{
				UnregisterSkater(sim);
			}
			mSkaters = null;

			UndrawRink(ref mDrawObjects);

			mHasLanes = false;
		}

		private static Vector3 Rotate(Vector3 vec, float degrees)
		{
			//Convert the angle to a unit vector.
			double sin = Math.Sin(degrees);
			double cos = Math.Cos(degrees);
			return Rotate(vec, sin, cos);
		}

		/// <summary>
		/// Turns a vector about the vertical axis in the x–z plane and leaves y unchanged; both
		/// lane builders use this sine/cosine form.
		/// </summary>
		private static Vector3 Rotate(Vector3 vec, double sin, double cos)
		{

			Vector3 rotatedVec = vec;

			//Multiply by the rotation matrix.
			float x = vec.x;
			float z = vec.z;

			// For angle a: x' = x cos a - z sin a and z' = x sin a + z cos a. Example: (1, 0)
			// turned by 90 degrees becomes (0, 1).
			rotatedVec.x = (float)(x * cos - z * sin);
			rotatedVec.z = (float)(x * sin + z * cos);

			return rotatedVec;

		}

		/// <summary>
		/// Debug view. Draws the inner and outer lane loops, the rink centre, the two exits' inside
		/// slots with lines from the outer lane to them, and the spin slot positions in black. The
		/// outer lane and the exits must already exist.
		/// </summary>
		private void DrawRink()
		{
			if (mInnerRouteVerts != null)
			{
				DrawVertexList(mInnerRouteVerts, ref mDrawObjects);
			}

			if (mOuterRouteVerts != null)
			{
				DrawVertexList(mOuterRouteVerts, ref mDrawObjects);
			}

			DrawVert(PositionOnFloor, Color.White, ref mDrawObjects);

			Vector3 entrancePos = GetPositionOfSlot(mExits[0].InsideSlot);
			Vector3 exitPos = GetPositionOfSlot(mExits[1].InsideSlot);
			// Last point of a corner list when clockwise, its second point otherwise; the
			// connecting lines start from this lane point.
			int entranceIndex = mIsClockwise ? mOuterRouteVerts[(int)Corner.NW].Count - 1 : 1;
			DrawVert(entrancePos, Color.White, ref mDrawObjects);
			DrawVert(exitPos, Color.White, ref mDrawObjects);
			DrawLine(mOuterRouteVerts[mIsClockwise ? (int)Corner.NE : (int)Corner.SE][entranceIndex], entrancePos, Color.White, ref mDrawObjects);
			DrawLine(mOuterRouteVerts[mIsClockwise ? (int)Corner.SW : (int)Corner.NW][entranceIndex], exitPos, Color.White, ref mDrawObjects);

			foreach (Vector3 vec in GetSpinSlotPositions())
			{
				DrawVert(vec, Color.Black, ref mDrawObjects);
			}
		}

		/// <summary>
		/// Removes every timed drawing recorded in the list, then nulls the list; the DEBUG
		/// interactions use null as the "not drawn" flag.
		/// </summary>
		public static void UndrawRink(ref List<ulong> drawObjects)
		{
			if (drawObjects != null)
			{
				foreach (ulong id in drawObjects)
				{
					DebugDraw.RemoveTimedDebugDraw(id);
				}
				drawObjects.Clear();
				drawObjects = null;
			}
		}

		/// <summary>
		/// Draws each point and a line to the next, joining the last point back to the first so the
		/// list shows as a closed loop.
		/// </summary>
		public static void DrawVertexList(List<Vector3> vertList, Color color, ref List<ulong> drawObjects)
		{
			int count = 0;
			foreach (Vector3 vert in vertList)
			{
				DrawVert(vert, color, ref drawObjects);
				Vector3 connectingVert;
				if (count >= vertList.Count - 1)
				{
					connectingVert = vertList[0];
				}
				else
				{
					connectingVert = vertList[count + 1];
				}

				DrawLine(vert, connectingVert, color, ref drawObjects);

				count++;
			}
		}

		/// <summary>
		/// Colours the four corner lists red, blue, yellow and green in Corner order and rings each
		/// list's first point in black; on the outside lane that is where the arc meets the
		/// straight side.
		/// </summary>
		public static void DrawVertexList(List<Vector3>[] vertList, ref List<ulong> drawObjects)
		{
			Color color = Color.White;
			for (int i = 0; i < 4; i++)
			{
				switch (i)
				{
					case 0:
						color = Color.Preset.Red;
						break;
					case 1:
						color = Color.Preset.Blue;
						break;
					case 2:
						color = Color.Yellow;
						break;
					case 3:
						color = Color.Preset.Green;
						break;
				}
				DrawVertexList(vertList[i], color, ref drawObjects);

				//Draw which one is the corner vert.
				DrawCircle(vertList[i][0], 0.5f, Color.Black, ref drawObjects);
			}
		}

		public static void DrawVert(Vector3 center, Color color, ref List<ulong> drawObjects)
		{
			DrawCircle(center, .25f, color, ref drawObjects);
		}

		/// <summary>
		/// Lifts the circle 0.25 above the point and gives it a float.MaxValue lifetime, so it
		/// stays until UndrawRink removes it by id.
		/// </summary>
		public static void DrawCircle(Vector3 center, float radius, Color color, ref List<ulong> drawObjects)
		{
			Vector3 centerCopy = center;
			centerCopy.y += .25f; // to make it above the floor mesh.

			Lazy.Add(ref drawObjects, DebugDraw.DrawCircleTimed(centerCopy, radius, color, float.MaxValue));
		}

		/// <summary>
		/// Adds straight to drawObjects, which relies on a circle drawn earlier having created the
		/// list through Lazy.Add; DrawVertexList draws each point before its line.
		/// </summary>
		public static void DrawLine(Vector3 point1, Vector3 point2, Color color, ref List<ulong> drawObjects)
		{
			Vector3 parallelCopy1 = point1;
			Vector3 parallelCopy2 = point2;
			parallelCopy1.y += .25f;// to make it above the floor mesh.
			parallelCopy2.y += .25f;// to make it above the floor mesh.

			drawObjects.Add(DebugDraw.DrawLineTimed(parallelCopy1, parallelCopy2, color, float.MaxValue));
		}
		/// <summary>
		/// Rebuilds from scratch. Registered skaters are dropped, new lanes follow the current
		/// mIsClockwise, and both entrance and exit queues are replaced, so anyone waiting loses
		/// their place. Called by hand-tool placement, DoReset and ChangeDirection.
		/// </summary>
		private void Reset()
		{
			ClearSkatingRink();
			CreateSkatingRink();

			// Reset Queues to lanes
			mEntrances = null;
			mExits = null;
			InitEntrancesAndExits();
		}

		/// <summary>
		/// One world position per spin slot in SpinSlots order; CanPlaceSpinJig tries them in this
		/// order.
		/// </summary>
		public Vector3[] GetSpinSlotPositions()
		{
			Vector3[] spinSlotPositions = new Vector3[SpinSlots.Length];
			for (int i = 0; i < SpinSlots.Length; i++)
			{
				spinSlotPositions[i] = GetPositionOfSlot(SpinSlots[i]);
			}

			return spinSlotPositions;
		}

		/// <summary>
		/// Adds the sim with lane Invalid, and DoSkate sets Outside later. It switches routing to
		/// skating behaviour: no pausing for others, a 1.5× avoidance field with smoothing,
		/// obstruction handling off and curved 180-degree turns on. A sim already registered is
		/// refused and left unchanged.
		/// </summary>
		public bool RegisterSkater(Sim s)
		{
			ulong simId = s.SimDescription.SimDescriptionId;
			if (mSkaters == null || mSkaters.ContainsKey(simId) == false)
			{
				// Creates the map on first registration.
				Lazy.Set(ref mSkaters, simId, Lane.Invalid);
				SimRoutingComponent component = s.SimRoutingComponent;
				component.AllowPausingToLetOtherSimsPass = false;
				component.SetAvoidanceFieldRangeScale(1.5f);
				component.SetAvoidanceFieldSmoothing(.5f);
				component.SetShouldHandleObstructionsEncountered(false);
				component.SetSteeringOption(Route.SteeringOptions.OnSim__Curve180Degrees, true);

				s.LookAtManager.DisableLookAts();

				AddToUseList(s);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Undoes RegisterSkater's routing and look-at changes and drops the sim from the map and
		/// the use list. It acts only on sims in the use list, so the second call (ExitRink, then
		/// Cleanup) does nothing.
		/// </summary>
		public void UnregisterSkater(Sim s)
		{
			if (IsActorUsingMe(s))
			{
				ulong simId = s.SimDescription.SimDescriptionId;

				Lazy.RemoveKey(ref mSkaters, simId);
				SimRoutingComponent component = s.SimRoutingComponent;
				component.AllowPausingToLetOtherSimsPass = true;
				component.SetAvoidanceFieldRangeScale(1f);
				component.SetAvoidanceFieldSmoothing(0f);
				component.SetShouldHandleObstructionsEncountered(true);
				component.SetSteeringOption(Route.SteeringOptions.OnSim__Curve180Degrees, false);
				s.LookAtManager.EnableLookAts();
				RemoveFromUseList(s);
			}
		}

		/// <summary>
		/// True for a sim on the ice or waiting in any entrance or exit queue; the Skate test
		/// rejects such a sim, and watching is refused for it too.
		/// </summary>
		public bool IsRinkOccupiedBySim(Sim sim)
		{
			if (IsActorUsingMe(sim))
			{
				return true;
			}

			for (int i = 0; i < 2; i++)
			{
				// if a sim is in either queue
				List<Sim> simsInQueue = mEntrances[i].SimQueue.SimsInQueue;
				if (simsInQueue != null && simsInQueue.Contains(sim))
				{
					return true;
				}

				if (mExits[i].SimQueue != null && mExits[i].SimQueue.Contains(sim.SimDescription.SimDescriptionId))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Nearest of the four rink corners to the sim by squared distance, with ties keeping the
		/// lower index. Returns Invalid when nobody is registered or the sim is not instantiated.
		/// </summary>
		public Corner GetCornerForSim(ulong simId)
		{
			if (mSkaters == null || mSkaters.Count == 0)
			{
				return Corner.Invalid;
			}

			Sim s = SimDescription.GetCreatedSim(simId);

			if (s == null)
			{
				return Corner.Invalid;
			}

			Vector3 simPos = s.Position;

			float closestDistance;
			Corner closestCorner;

			Vector3 tempVector = mCornerVectors[0] - simPos;
			closestDistance = tempVector.LengthSqr();
			closestCorner = Corner.NW;

			for (int i = 1; i < 4; i++)
			{
				float currDist = (mCornerVectors[i] - simPos).LengthSqr();

				if (currDist < closestDistance)
				{
					closestDistance = currDist;
					closestCorner = (Corner)i;
				}
			}

			return closestCorner;
		}

		/// <summary>
		/// Inside counts as full on a rink without an inside route. Any other value, Invalid
		/// included, gets capacity 0 and therefore reads as full.
		/// </summary>
		public bool IsLaneFull(Lane lane)
		{
			int capacity = 0;
			switch (lane)
			{
				case Lane.Inside:
					if (Tuning.kHasInsideRoute == false)
					{
						return true;
					}
					capacity = Tuning.kMaxSkatersInsideRoute;
					break;
				case Lane.Outside:
					capacity = Tuning.kMaxSkatersOutsideRoute;
					break;
			}

			return GetNumberOfSimInLane(lane) >= capacity;
		}

		private int GetNumberOfSimInLane(Lane lane)
		{
			if (mSkaters == null)
			{
				return 0;
			}

			int count = 0;
			foreach (KeyValuePair<ulong, Lane> kvp in mSkaters)
			{
				if (kvp.Value == lane)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Registered skaters, plus sims waiting at entrances that are not yet registered, minus
		/// sims queued to exit. Example: 4 registered, 2 unregistered waiting and 1 in an exit
		/// queue give 4 + 2 - 1 = 5. Waiting entrants are added only while the skater map exists.
		/// </summary>
		public int GetTotalNumberOfSkaters()
		{
			int count = (mSkaters == null) ? 0 : mSkaters.Count;
			for (int i = 0; i < 2; i++)
			{
				// if a sim is in either queue
				List<Sim> simsInQueue = mEntrances[i].SimQueue.SimsInQueue;
				if (simsInQueue != null)
				{
					foreach (Sim sim in simsInQueue)
					{
						if (mSkaters != null && mSkaters.ContainsKey(sim.SimDescription.SimDescriptionId) == false)
						{
							count++;
						}
					}
				}

				if (mExits[i].SimQueue != null)
				{
					count -= mExits[i].SimQueue.Count;
				}
			}

			return count;
		}

		public bool HasRoomForAnotherSkaterToJoin()
		{
			return (GetTotalNumberOfSkaters() < MaxSkatersTotal);
		}

		public IEnumerable<Sim> GetSimsForAskToJoinList(Sim actor)
		{
			return actor.LotCurrent.GetSims();
		}

		/// <summary>
		/// True at once when nothing references or uses the rink. Otherwise it counts registered
		/// skaters plus queued sims that are not registered, and is true only when that count is
		/// zero. ChangeDirection requires this before rebuilding.
		/// </summary>
		private bool IsCompletelyEmpty()
		{
			if (ReferenceList.Count == 0 && InUse == false)
			{
				return true;
			}

			int count = (mSkaters == null) ? 0 : mSkaters.Count;
			for (int i = 0; i < 2; i++)
			{
				// if a sim is in either queue
				List<Sim> simsInQueue = mEntrances[i].SimQueue.SimsInQueue;
				if (simsInQueue != null)
				{
					foreach (Sim sim in simsInQueue)
					{
						if (mSkaters != null && mSkaters.ContainsKey(sim.SimDescription.SimDescriptionId) == false)
						{
							count++;
						}
					}
				}
			}

			for (int i = 0; i < 2; i++)
			{
				if (mExits[i].SimQueue != null)
				{
					foreach (ulong id in mExits[i].SimQueue)
					{
						if (mSkaters != null && mSkaters.ContainsKey(id) == false)
						{
							count++;
						}
					}
				}
			}

			return (count == 0);
		}

		/// <summary>
		/// Assigns a lane to a registered skater. Invalid, an unknown sim or an unchanged lane
		/// return false, so true means the lane really changed.
		/// </summary>
		public bool SetLaneForSkater(ulong simId, Lane lane)
		{
			if (lane == Lane.Invalid || mSkaters == null || mSkaters.ContainsKey(simId) == false)
			{
				return false;
			}

			if (mSkaters[simId] == lane)
			{
				return false;
			}

			mSkaters[simId] = lane;

			return true;
		}

		/// <summary>
		/// Joins a lane's four corner lists into one closed loop for CreateIceSkatingPath. The
		/// inside lane's angles already carry the direction sign, so only the counter-clockwise
		/// outside lane reverses the corner order to SW, SE, NE, NW. Returns null for Inside on a
		/// rink without an inside route.
		/// </summary>
		public List<Vector3> GetAllRouteVerts(Lane lane)
		{
			List<Vector3>[] chosenLaneVectorList = null;

			switch (lane)
			{
				case Lane.Inside:
					if (Tuning.kHasInsideRoute == false)
					{
						return null;
					}
					chosenLaneVectorList = mInnerRouteVerts;
					break;
				case Lane.Outside:
					chosenLaneVectorList = mOuterRouteVerts;
					break;
			}

			List<Vector3> allVerts = new List<Vector3>();
			if (lane == Lane.Inside || mIsClockwise)
			{
				for (int i = 0; i < 4; i++)
				{
					allVerts.AddRange(chosenLaneVectorList[i]);
				}
			}
			else
			{
				// Counter Clockwise - Run the group backwards.
				for (int i = 3; i >= 0; i--)
				{
					allVerts.AddRange(chosenLaneVectorList[i]);
				}
			}

			return allVerts;
		}

		/// <summary>
		/// Route around the outside lane to an exit's inside slot, starting at SE for exit 0 and NW
		/// for exit 1. Clockwise adds four whole corner lists going up in index. Counter-clockwise
		/// example for exit 0: SE[2], SE[3], then all of NE, NW and SW, then SE[0] and SE[1].
		/// </summary>
		public List<Vector3> GetExitRouteVerts(Sim sim, int exitIndex)
		{
			int cornerIndex = 0;
			switch (exitIndex)
			{
				case 0:
					cornerIndex = (int)Corner.SE;
					break;
				case 1:
					cornerIndex = (int)Corner.NW;
					break;
			}

			List<Vector3> allVerts = new List<Vector3>();
			if (mIsClockwise)
			{
				for (int i = 0; i < 4; i++)
				{
					allVerts.AddRange(mOuterRouteVerts[cornerIndex]);
					cornerIndex = (cornerIndex + 1) % 4;
				}
			}
			else
			{
				// Skip the finish position.
				for (int i = 2; i < 4; i++)
				{
					allVerts.Add(mOuterRouteVerts[cornerIndex][i]);
				}

				// Adding 3 mod 4 steps back one corner: SE (2) goes to NE (1), and NW (0) goes to
				// SW (3).
				cornerIndex = (cornerIndex + 3) % 4;

				for (int i = 0; i < 3; i++)
				{
					allVerts.AddRange(mOuterRouteVerts[cornerIndex]);
					cornerIndex = (cornerIndex + 3) % 4;
				}

				for (int i = 0; i < 2; i++)
				{
					allVerts.Add(mOuterRouteVerts[cornerIndex][i]);
				}
			}

			// The route ends at the exit's inside slot; RouteOutOfSkatingLocation continues from
			// there to the outside slot.
			allVerts.Add(GetPositionOfSlot(mExits[exitIndex].InsideSlot));

			return allVerts;
		}

		/// <summary>
		/// Builds a route that laps a lane and ends at a spin target. It uses the inside lane when
		/// the rink has one, otherwise the outside lane, starting at the corner nearest the spin
		/// slot and skipping ignoreCorner; equally near corners are picked at random. cornerUsed
		/// lets the couples partner skip that corner, so the two routes start at different corners.
		/// </summary>
		public List<Vector3> GetSpinRouteVerts(Vector3 spinSlotPos, bool isSingleSpin,
			bool isMaster, CouplesSpinJig spinJig, Corner ignoreCorner, out Corner cornerUsed)
		{
			bool crossTypeIsInside = false;
			List<Vector3>[] chosenLaneVectorList = mOuterRouteVerts;
			if (Tuning.kHasInsideRoute)
			{
				chosenLaneVectorList = mInnerRouteVerts;
				crossTypeIsInside = true;
			}

			List<int> cornerList = new List<int>();
			float nearestCornerDist = float.MaxValue;
			for (int i = 0; i < mCornerVectors.Length; i++)
			{
				if ((int)ignoreCorner != i)
				{
					Vector3 vec = mCornerVectors[i];
					Vector3 slotVec = vec - spinSlotPos;
					float currDist = slotVec.LengthSqr();
					if (currDist < nearestCornerDist)
					{
						nearestCornerDist = currDist;

						cornerList.Clear();
						cornerList.Add(i);
					}
					else if (currDist == nearestCornerDist)
					{
						cornerList.Add(i);
					}
				}
			}

			int nearestCorner = cornerList[0];
			if (cornerList.Count > 1)
			{
				nearestCorner = RandomUtil.GetRandomObjectFromList<int>(cornerList);
			}

			cornerUsed = (Corner)(nearestCorner);

			List<Vector3> allVerts = new List<Vector3>();
			// Same ordering rule as GetAllRouteVerts, rotated to start at the chosen corner.
			// Counter-clockwise on the outside lane with NE (1) nearest, the order is NW, SW, SE,
			// then NE.
			if (crossTypeIsInside || mIsClockwise)
			{
				for (int i = 0; i < 4; i++)
				{
					int index = (i + nearestCorner) % 4;
					allVerts.AddRange(chosenLaneVectorList[index]);
				}
			}
			else
			{
				// Counter Clockwise - Run the routey backwards.
				for (int i = 3; i >= 0; i--)
				{
					int index = (i + nearestCorner) % 4;
					allVerts.AddRange(chosenLaneVectorList[index]);
				}
			}

			Vector3 finishDestination = spinSlotPos;
			// A single spin ends at the spin slot; a couples spin ends at the jig's master or
			// slave slot for this sim's role.
			if (isSingleSpin == false)
			{
				finishDestination = spinJig.GetPositionOfSlot(isMaster == true ? CouplesSpinJig.MasterSlot : CouplesSpinJig.SlaveSlot);
			}

			allVerts.Add(finishDestination);
			return allVerts;
		}

		/// <summary>
		/// Invalid for a sim not in the skater map.
		/// </summary>
		public Lane GetLaneForSkater(ulong simId)
		{
			Lane lane;
			if (Lazy.TryGetValue(mSkaters, simId, out lane))
			{
				return lane;
			}

			return Lane.Invalid;
		}

		/// <summary>
		/// Ids of sims in the lane that are currently running Skate; sims that are not instantiated
		/// or are doing something else are left out. Null rather than empty when nobody matches.
		/// </summary>
		public List<ulong> GetSimsAssignedToLane(Lane lane)
		{
			List<ulong> sims = null;
			foreach (KeyValuePair<ulong, Lane> kvp in mSkaters)
			{
				if (kvp.Value == lane)
				{
					Sim s = SimDescription.GetCreatedSim(kvp.Key);
					if (s != null)
					{
						Skate skateInteraction = s.CurrentInteraction as Skate;
						if (skateInteraction != null)
						{
							Lazy.Add(ref sims, kvp.Key);
						}
					}
				}
			}

			return sims;
		}
		#endregion

		/// <summary>
		/// Subclass hook; the base rink adds no extra condition.
		/// </summary>
		public bool CustomCanSkateOnRinkTest(ref GreyedOutTooltipCallback callback)
		{
			return true;
		}

		/// <summary>
		/// Watching needs at least one skater, and the watcher must not be on the rink or queued
		/// there; the instantiated skaters then go through the imaginary-friend socialising check.
		/// </summary>
		public static bool SharedCanWatchSkatersTest(Sim sim, ISkatableObject skatingLocation)
		{
			if (skatingLocation.GetTotalNumberOfSkaters() <= 0 || skatingLocation.IsRinkOccupiedBySim(sim))
			{
				return false;
			}

			List<Sim> skatersList = new List<Sim>();
			foreach (KeyValuePair<ulong, Lane> kvp in skatingLocation.Skaters)
			{
				Sim s = SimDescription.GetCreatedSim(kvp.Key);
				if (s != null)
				{
					skatersList.Add(s);
				}
			}

			return OccultImaginaryFriend.CanSimSocializeWithListOfSims(sim, skatersList);
		}

		/// <summary>
		/// Occult types are ignored for descriptions with IsEP11Bot set, while ghosts count either
		/// way; spin and pond-terrain interactions use this to exclude sims.
		/// </summary>
		public static bool SimHasAnyOccultOrIsGhost(Sim s)
		{
			if ((s.SimDescription.IsEP11Bot == false && s.SimDescription.OccultManager.HasAnyOccultType()) || s.IsGhostOrHasGhostBuff)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Shared by both backward toggles. A sim already skating backwards passes, so it can
		/// switch forward; otherwise it must be in plain Skating with at least
		/// kSkillRequiredForSkatingBackward skill, and too little skill greys the option with a
		/// tooltip. Occult skaters never get it.
		/// </summary>
		private static bool SharedSkateBackwardInteractionTest(Sim actor, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Skate skate = actor.CurrentInteraction as Skate;
			if (skate == null)
			{
				return false;
			}

			// Occult Sims should always try to skate the same way.
			if (skate.IsOccultSkater)
			{
				return false;
			}

			if (skate.IsSkatingBackwards())
			{
				return true;
			}

			if (skate.CanSkateBackwards())
			{
				if (skate.HasSkillEnoughToSkateBackward() == false)
				{
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("NotEnoughSkillToSkateBackward"));
					return false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Ask-to-join rule: the target must not be performing a service, not already skating, and
		/// be a child or older. Relationship.Get is called with false, and a null result rejects
		/// the target.
		/// </summary>
		private static bool IsSimValidToSkateWithActor(Sim actor, Sim target)
		{
			if (target.IsPerformingAService)
			{
				return false;
			}

			if (target.CurrentInteraction is Skate)
			{
				return false;
			}

			Relationship relationshipData = Relationship.Get(actor, target, false);
			if (relationshipData == null)
			{
				return false;
			}

			return (target.SimDescription.ChildOrAbove == true);
		}
		#region Skate Interaction
		/// <summary>
		/// Runs one sim's whole visit to a rink, holding its state where the rink and other sims'
		/// Skate instances can read and change it. mSkateState moves Approaching, Entering,
		/// Waiting, Skating, then through the spin states back to Skating, and finally TryingToExit
		/// and Exiting. Requests set a Trying state that the travelling callback acts on mid-route,
		/// while the DoSkate loop acts when a route ends.
		/// </summary>
		public sealed class Skate : Interaction<Sim, ISkatableObject>, IInteractionHasDebugTooltipInfo, IInteractionDoesntAllowReactions, 
			IOverlayMinorUniformOnSimCurrentOutfit, IPersistPostLoad
		{
			/// <summary>
			/// Signature bound by name through reflection in ExitRink to grant festival tickets.
			/// </summary>
			public delegate bool FestivalTicketDelegate(Sim sim, int numTickets);

			/// <summary>
			/// Invalid is the state before Run, and Cleanup skips all rink teardown while in it.
			/// </summary>
			private enum SkateState : byte
			{
				Invalid,
				Approaching,
				Entering,
				Waiting,
				Skating,
				TryingToSpin,
				Spinning,
				TryingToCouplesSpin,
				RoutingToCouplesSpin,
				WaitingToCouplesSpin,
				CouplesSpinning,
				DoneCouplesSpinning,
				TryingToExit,
				Exiting,
			}

			public const string kSkatingOutfitName = "SkatingOutfit";

			[Tunable,
			 TunableComment("[int] The minimum skating skill required to skate like a pro (skate fast, do spins in the middle, etc). 0 - 10")]
			private static int kSkillRequiredForFastSkating = 6;
			[Tunable,
			 TunableComment("[int] The minimum skating skill required to skate backwards. 0 - 10")]
			private static int kSkillRequiredForSkatingBackward = 4;
			[Tunable,
			 TunableComment("[int] The minimum skating skill required to perform spins in this order: Novice, Normal, Skilled, Expert. 0 - 10")]
			private static int[] kSkillRequiredForSpin = new int[] { 6, 7, 9, 10 };

			[Tunable,
			 TunableComment("[float] The amount of skill increase per route update. 0.0+")]
			private static float kSkillIncreasePerRouteUpdate = 200f;
			[Tunable,
			 TunableComment("[float] The amount of skill increase while spinning. 0.0+")]
			private static float kSkillIncreaseWhileSpinning = 200f;

			[Tunable,
			 TunableComment("[float] The amount of fun motive to gain while skating. 0.0+")]
			private static float kFunMotivePerRouteUpdate = 100f;
			[Tunable,
			 TunableComment("[float] This is the interval (roughly in sim seconds) that the sim's motives will update while skating. This is also the interval at which we will roll the dice to see if slow skaters should stumble. 0.0+")]
			private static float kIntervalToUpdateSkaterMotives = 2f;

			/// <summary>
			/// Index 0 is the chance at skill 0 and index 1 the chance at one level below
			/// kSkillRequiredForFastSkating; SkatingRouteCallback interpolates between them.
			/// </summary>
			[Tunable,
			 TunableComment("[float] The min and max chance a noob skater will stumble.  We will roll the dice every kIntervalToUpdateSkatersMotives and see if we should stumble. 0.0 - 1.0")]
			private static float[] kChanceToStumble = new float[] { .4f, .05f };
			/// <summary>
			/// After the waiting loop has run this long, the sim starts skating even if the corner
			/// ahead is occupied.
			/// </summary>
			[Tunable,
			 TunableComment("[float] The maximum amount of time, in sim minutes, a sim should wait for an openning to start skating before just barging in like a jerk. 0.0+")]
			private static float kMaxTimeToWaitForOpenning = 10f;

			/// Spin
			[Tunable,
			 TunableComment("[float] The amount of time, in sim mintues, a sim should spin before being done. 0.0+")]
			private static float kTimeToSingleSpin = 4f;
			[Tunable,
			 TunableComment("[float] The amount of time, in sim mintues, sims should couple spin before being done. 0.0+")]
			private static float kTimeToCouplesSpin = 4f;

			[Tunable,
			 TunableComment("[float] The maximum amount of time, in sim mintues, a sim should wait for the couples spin partner before giving up. 0.0+")]
			private static float kMaxWaitTimeForCouplesSpin = 10f;
			[Tunable,
			 TunableComment("[float] The chance to fall down while doing a couples spin. 0.0 - 1.0")]
			private static float kChanceForCouplesSpinToFall = .2f;

			[Tunable,
			 TunableComment("[float] The amount of fun motive to gain while spinning. 0.0+")]
			private static float kFunMotiveWhileSpinning = .5f;
			[Tunable,
			 TunableComment("[float] The amount of social motive to gain per route update. 0.0+")]
			private static float kSocialMotivePerRouteUpdate = .5f;
			[Tunable,
			 TunableComment("[float] The amount of social motive to gain while spinning. 0.0+")]
			private static float kSocialMotiveWhileSpinning = .5f;
			[Tunable,
			 TunableComment("[float] The amount of relationship to gain while spinning with another sim. 0.0+")]
			private static float kRelationshipGainWhileSpinningWith = .5f;

			/// <summary>
			/// An autonomous skater draws a length from this range when skating starts and is sent
			/// out once it has passed.
			/// </summary>
			[Tunable,
			 TunableComment("[float] The min/max amount of time, in sim minutes, a sim will skate autonomously. 0.0 - 1.0")]
			private static float[] kMinMaxTimeToSkateAutonomously = new float[] { 60f, 120f };
			/// <summary>
			/// Autonomous spin and backward-skate choices are made when the minutes summed between
			/// callbacks reach this value.
			/// </summary>
			[Tunable,
			 TunableComment("[float] The amount of time, in sim minutes, between checking if sims should autonomously spin/spin with/skate backward. 0.0+")]
			private static float kTimeToCheckForAutonomousSpinningAndBackwardSkating = 10f;
			[Tunable,
			 TunableComment("[float] The chance of a sim autonomously spinning. 0.0 - 1.0")]
			private static float kAutonomousChanceToSpin = .3f;
			[Tunable,
			 TunableComment("[float] The chance of a sim autonomously spinning with someone. 0.0 - 1.0")]
			private static float kAutonomousChanceToSpinWith = .2f;
			[Tunable,
			 TunableComment("[float] The chance of a sim autonomously skating backwards. 0.0 - 1.0")]
			private static float kAutonomousChanceToSkateBackwards = .2f;
			[Tunable,
			 TunableComment("[float] The time, in sim minutes, to autonomously skate backward before going back to forwards. 0.0+")]
			private static float kTimeToAutonomouslySkateBackward = 5f;

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Indexes into the rink's entrances and exits; -1 until one is picked, and the rink
			/// methods read -1 as "not queued".
			/// </summary>
			private int mEntranceUsed = -1;
			private int mExitUsed = -1;

			/// <summary>
			/// Set in DoSkate; the methods that read SkillLevel without a null check run only after
			/// that.
			/// </summary>
			private Skill mSkatingSkill;

			/// <summary>
			/// True while a post-stumble walk style is active; the next callback removes it.
			/// </summary>
			private bool mHasStumbled;

			/// <summary>
			/// True for the partner that places the couples jig and routes to its master slot.
			/// </summary>
			private bool mIsSpinWithMaster = true;

			private SkateState mSkateState;
			/// <summary>
			/// Invisible placement objects that mark the spin spot; created by the placement checks
			/// and destroyed after the spin, on exit or in Cleanup.
			/// </summary>
			private JigHasFootprintOnWorldLot mSingleSpinJig;
			private CouplesSpinJig mCouplesSpinJig;
			private Sim mSpinWithPartner;

			/// <summary>
			/// Start of the autonomous time limit, and the time of the previous callback for the
			/// interval sum.
			/// </summary>
			private DateAndTime mStartedSkatingTime = DateAndTime.Invalid;
			private DateAndTime mTimeOfLastCallback = DateAndTime.Invalid;

			private float mTimeToSkateAutonomously;
			/// <summary>
			/// Minutes summed across callbacks since the last autonomous check or backward-skate
			/// switch.
			/// </summary>
			private float mDeltaTimeForRoutingCallback;

			public GameObjectHit PondTerrainHit;

			/// <summary>
			/// Outfit to return to after skating; mPreviousOutfitCategory stays None unless a skate
			/// outfit was made, which OutfitOverlayed reports.
			/// </summary>
			private int mPreviousOutfitIndex = -1;
			private int mSkateOutfitIndex = -1;
			private OutfitCategories mPreviousOutfitCategory = OutfitCategories.None;

			/// <summary>
			/// Whether the solo spin, backward and spin-with interactions are on the actor;
			/// PersistPostLoad re-adds them when set.
			/// </summary>
			private bool mAddedExtraInteractions;
			/// <summary>
			/// True while the skate outfit is worn, so Cleanup switches back if the interaction
			/// ends before ExitRink does.
			/// </summary>
			private bool mPutOnSkateOutfit;
			private bool mIsOccultSkater;
			private bool mShouldChangeOutfit = true;

			/// <summary>
			/// Ask-to-join sends the joining sim a Skate aimed at the object returned by
			/// GetSkatableObjectForAskToJoin, once IsSimValidToSkateWithActor approves the target.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, ISkatableObject, Skate>, Sim.IAskToJoinCustomIOP, Sim.IAskToJoinCustomTest
			{
				protected override bool Test(Sim a, ISkatableObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return SharedCanSkateOnObjectTest(a, target, true, ref greyedOutTooltipCallback);
				}

				protected override string GetInteractionName(Sim actor, ISkatableObject target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "Skate");
				}

				public InteractionObjectPair GetInteractionForJoin(IActor actor, Sim target, InteractionObjectPair interactionToJoin, bool isAskToJoin)
				{
					ISkatableObject skateLocation = interactionToJoin.Target as ISkatableObject;
					if (skateLocation != null)
					{
						skateLocation = skateLocation.GetSkatableObjectForAskToJoin(target);
						return new InteractionObjectPair(Skate.Singleton, skateLocation);
					}

					return null;
				}

				public bool AskToJoinTest(Sim actor, Sim target, InteractionObjectPair interaction, bool isAskToJoin)
				{
					return IsSimValidToSkateWithActor(actor, target);
				}
			}

			/// <summary>
			/// False only before the sim reaches the rink, in Invalid and Approaching; true from
			/// Entering on.
			/// </summary>
			public bool IsHandlingExitReason
			{
				get
				{
					switch(mSkateState)
					{
						case SkateState.Invalid:
						case SkateState.Approaching:
							return false;
					}

					return true;
				}
			}

			public bool IsSkating
			{
				get
				{
					return (mSkateState == SkateState.Skating);
				}
			}

			public bool IsExiting
			{
				get
				{
					return (mSkateState == SkateState.TryingToExit || mSkateState == SkateState.Exiting);
				}
			}

			/// <summary>
			/// Covers every step of single and couples spins, the Trying and Done states included.
			/// </summary>
			public bool IsSpinning
			{
				get
				{
					switch(mSkateState)
					{
						case SkateState.TryingToSpin:
						case SkateState.Spinning:
						case SkateState.TryingToCouplesSpin:
						case SkateState.RoutingToCouplesSpin:
						case SkateState.WaitingToCouplesSpin:
						case SkateState.CouplesSpinning:
						case SkateState.DoneCouplesSpinning:
							return true;
					}

					return false;
				}
			}

			public bool IsOccultSkater
			{
				get
				{
					return mIsOccultSkater;
				}
			}

			public bool ShouldChangeOutfit
			{
				get
				{
					return mShouldChangeOutfit;
				}
			}

			#region Methods
			/// <summary>
			/// Builds the outfit key from an age prefix, a gender letter (skipped for children) and
			/// the rink type. Example: an adult female on an ice rink gives "afShoesIceSkates", and
			/// a child on a roller rink gives "cuShoesRollerSkates". Ages not listed get no prefix.
			/// </summary>
			private static string CreateSkateOutfitName(Sim sim, bool isIceRink)
			{
				string appendage = "";

				switch(sim.SimDescription.Age)
				{
					case CASAgeGenderFlags.YoungAdult:
					case CASAgeGenderFlags.Adult:
						appendage += "a";
						break;
					case CASAgeGenderFlags.Child:
						appendage += "cu";
						break;
					case CASAgeGenderFlags.Teen:
						appendage += "t";
						break;
					case CASAgeGenderFlags.Elder:
						appendage += "e";
						break;
				}

				if (sim.SimDescription.Child == false)
				{
					appendage += (sim.IsFemale ? "f" : "m");
				}

				appendage += "Shoes";
				appendage += (isIceRink ? "Ice" : "Roller");
				appendage += "Skates";

				return appendage;
			}

			/// <summary>
			/// Reuses the special outfit already stored under the skating key. Otherwise it
			/// generates the skate piece, overlays it on the current outfit and stores the result
			/// as a special outfit. Returns false and leaves skateOutfitIndex unchanged when
			/// generation or the overlay fails.
			/// </summary>
			public static bool CreateSkateOutfit(Sim sim, bool isIceRink, ref int skateOutfitIndex)
			{
				// Special outfits are stored under the hash of kSkatingOutfitName; Cleanup removes
				// the same key.
				uint keyHash = ResourceUtils.HashString32(kSkatingOutfitName);
				int skateOutfitSlotIndex = sim.SimDescription.GetSpecialOutfitIndexFromKey(keyHash);
				if (skateOutfitSlotIndex != -1)
				{
					skateOutfitIndex = skateOutfitSlotIndex;
					return true;
				}

				SimOutfit skateOutfit;
				string skateOutfitName = CreateSkateOutfitName(sim, isIceRink);
				if (OutfitUtils.TryGenerateSimOutfit(skateOutfitName, ProductVersion.EP8, out skateOutfit))
				{
					SimOutfit originalOutfit = sim.CurrentOutfit;
					SimDescription simDescription = sim.SimDescription;
					SimOutfit resultingOutfit;
					if (OutfitUtils.TryApplyUniformToOutfit(originalOutfit, skateOutfit, simDescription, "Skating Outfit", out resultingOutfit))
					{
						skateOutfitIndex = simDescription.AddSpecialOutfit(resultingOutfit, kSkatingOutfitName);
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Plays the SkatesOff to SkatesOn transition, and the one-shot handler on script event
			/// 0 swaps the outfit during it. The actor, the handlers and the state machine are
			/// released afterwards.
			/// </summary>
			public static void AnimatePutOnSkates(Sim sim, bool isIceRink, SacsEventHandler putOnSkatesEventHandler)
			{
				StateMachineClient smc = StateMachineClient.Acquire(sim, "PutOnTakeOffSkates");
				smc.SetActor("x", sim);
				smc.SetParameter("IceRink", isIceRink);

				smc.EnterState("x", "SkatesOff");
				smc.AddOneShotScriptEventHandler(0u, putOnSkatesEventHandler);
				smc.RequestState("x", "SkatesOn");

				smc.RemoveActor(sim);
				smc.RemoveAllEventHandlers();
				smc.Dispose();
				smc = null;
			}

			/// <summary>
			/// The reverse transition, SkatesOn to SkatesOff, with the same event-0 handler
			/// pattern.
			/// </summary>
			public static void AnimateTakeOffSkates(Sim sim, bool isIceRink, SacsEventHandler takeOffSkatesEventHandler)
			{
				StateMachineClient smc = StateMachineClient.Acquire(sim, "PutOnTakeOffSkates");
				smc.SetActor("x", sim);
				smc.SetParameter("IceRink", isIceRink);

				smc.EnterState("x", "SkatesOn");
				smc.AddOneShotScriptEventHandler(0u, takeOffSkatesEventHandler);
				smc.RequestState("x", "SkatesOff");

				smc.RemoveActor(sim);
				smc.RemoveAllEventHandlers();
				smc.Dispose();
				smc = null;
			}

			/// <summary>
			/// Shared entry test. doTargetTests false skips the rink checks (custom test, already
			/// present, room left) and leaves only the RobotForm check, which greys the option with
			/// a tooltip.
			/// </summary>
			public static bool SharedCanSkateOnObjectTest(Sim a, ISkatableObject target, bool doTargetTests, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if(doTargetTests && target.CustomCanSkateOnRinkTest(ref greyedOutTooltipCallback) == false)
				{
					return false;
				}

				if(doTargetTests && target.IsRinkOccupiedBySim(a))
				{
					return false;
				}

				if(a.BuffManager != null && a.BuffManager.HasElement(BuffNames.RobotForm))
				{
					greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/ActorSystems/BuffRobotMode:NotInRobotForm", new object[]{a}));
					return false;
				}

				if(doTargetTests && target.HasRoomForAnotherSkaterToJoin() == false)
				{
					greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a.IsFemale, "TooManySkaters"));
					return false;
				}

				return true;
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(Target == null || Target.IsIceRink == false ? kRollerSkateIconNameHash : kIceSkateIconNameHash, 0x2F7D0004u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8)), ThumbnailSize.Medium);
			}

			/// <summary>
			/// Each phase returning false stops the interaction, and Cleanup then undoes whatever
			/// had been set up.
			/// </summary>
			protected override bool Run()
			{
				// Worked out once at the start; together they decide outfit, walk style and which
				// features the sim gets for the rest of the visit.
				mIsOccultSkater = CalculateIfActorIsOccultSkater();
				mShouldChangeOutfit = CalculateIfActorShouldChangeOutfit();

				// Approach lot.
				if(ApproachRink() == false)
				{
					return false;
				}

				if(PutOnSkatesAndEnterRink() == false)
				{
					return false;
				}

				if(WaitForSpot() == false)
				{
					return false;
				}

				// Start skating :)
				// Sim loops and skates the route to do the spins on the way around.
				// Sim can exit at any time now unless it's spinnning, in which he must finish his spin. 
				// TryingToExit - Sim can still spin if prompted (like a jerk) && after finishes spin, the sim goes back into TryingToExit.
				if(DoSkate() == false)
				{
					return false;
				}


				// Leave lot.
				ExitRink();

				return true;
			}

			/// <summary>
			/// Teardown for every way the interaction can end once Run has started.
			/// UnregisterSkater and FinishedWaitingAtExit do nothing if ExitRink already ran them.
			/// The outfit is switched back before the special outfit is removed.
			/// </summary>
			public override void Cleanup()
			{
				if (mSkateState != SkateState.Invalid)
				{
					if (Target != null)
					{
						Target.FinishedWaitingAtEntrance(mEntranceUsed, Actor);
						Target.UnregisterSkater(Actor);
						Target.FinishedWaitingAtExit(mExitUsed, Actor, this);
					}

					if(mAddedExtraInteractions)
					{
						RemoveExtraInteractions();
					}

					Actor.OnExitReasonsAdded -= RouteExitReasonsAddedCallback;
					Actor.RoutingComponent.RemoveTravellingEventCallback(SkatingRouteCallback);

					Actor.LookAtManager.EnableLookAts();

					if(mPutOnSkateOutfit)
					{
						TakeOffSkatesEvent(null, null);
					}

					if (mSkateOutfitIndex != -1)
					{
						Actor.SimDescription.RemoveSpecialOutfit(kSkatingOutfitName);
						mSkateOutfitIndex = -1;
					}

					DestroySingleSpinJig();

					DestroyCouplesSpinJig();
				}
				

				base.Cleanup();
			}

			private bool CalculateIfActorIsOccultSkater()
			{
				return CalculateIfActorIsOccultSkater(Actor);
			}

			/// <summary>
			/// A sim skates as occult (running, no skates, no spins) when it is one of the listed
			/// types, a vampire without any of the tired or too-much-sun buffs, a werewolf with the
			/// Werewolf buff, an imaginary friend in its special outfit, or a ghost.
			/// </summary>
			public static bool CalculateIfActorIsOccultSkater(Sim sim)
			{
				SimDescription simDescription = sim.SimDescription;
				if(simDescription.IsFrankenstein || simDescription.IsGenie || simDescription.IsMummy || simDescription.IsFairy || simDescription.IsZombie)
				{
					return true;
				}

				BuffManager buffManager = sim.BuffManager;
				if(simDescription.IsVampire)
				{
					if(buffManager.HasAnyElement(BuffNames.Exhausted, BuffNames.Sleepy, BuffNames.Tired, BuffNames.TooMuchSun) == false)
					{
						return true;
					}
				}

				if(simDescription.IsWerewolf && buffManager.HasElement(BuffNames.Werewolf))
				{
					return true;
				}

				OccultImaginaryFriend occult;
				if(OccultImaginaryFriend.TryGetOccultFromSim(sim, out occult) && occult.IsWearingSpecialOutfit)
				{
					return true;
				}

				if(sim.IsGhostOrHasGhostBuff)
				{
					return true;
				}

				return false;
			}

			/// <summary>
			/// Occult skaters, descriptions with IsEP11Bot set and sims with the RobotForm buff
			/// keep their current outfit.
			/// </summary>
			private bool CalculateIfActorShouldChangeOutfit()
			{
				if(mIsOccultSkater)
				{
					return false;
				}

				SimDescription simDescription = Actor.SimDescription;
				if(simDescription.IsEP11Bot || (Actor.BuffManager != null && Actor.BuffManager.HasElement(BuffNames.RobotForm)))
				{
					return false;
				}

				return true;
			}

			public string GetDebugTooltipInfo()
			{
				// Lane comes from the rink's map and reads Invalid while the sim is waiting or
				// leaving.
				string s = string.Format("Skate State: {0}\nLane: {1}", mSkateState.ToString(), Target.GetLaneForSkater(Actor.SimDescription.SimDescriptionId).ToString());
				switch(mSkateState)
				{
					case SkateState.TryingToCouplesSpin:
					case SkateState.RoutingToCouplesSpin:
					case SkateState.WaitingToCouplesSpin:
					case SkateState.CouplesSpinning:
						s += string.Format("\nSpinWith: {0}", (mIsSpinWithMaster ? "Master" : "Slave"));
						break;
				}

				if (mSkatingSkill != null)
				{
					s += string.Format("\nSkate Level: {0}", mSkatingSkill.SkillLevel);
				}

				return s;
			}

			/// <summary>
			/// Solo spin and backward skating are added as solo interactions and spin-with as a
			/// sim-to-sim interaction; RemoveExtraInteractions removes each with the matching call.
			/// </summary>
			private void AddExtraInteractions()
			{
				Actor.AddSoloInteraction(SoloSpin.Singleton);
				Actor.AddInteraction(SpinWithSimToSim.Singleton);
				Actor.AddSoloInteraction(SoloSkateBackward.Singleton);
				mAddedExtraInteractions = true;
			}

			private void RemoveExtraInteractions()
			{
				Actor.RemoveSoloInteraction(SoloSpin.Singleton);
				Actor.RemoveSoloInteraction(SoloSkateBackward.Singleton);
				Actor.RemoveInteractionByType(SpinWithSimToSim.Singleton);
				mAddedExtraInteractions = false;
			}

			/// <summary>
			/// True when no skater in the lane is nearest to the given corner; each skater's corner
			/// is looked up from its current position.
			/// </summary>
			private bool IsLaneEmptyInCorner(Lane lane, Corner corner)
			{
				if (Target.Skaters == null || Target.Skaters.Count == 0)
				{
					return true;
				}

				foreach (KeyValuePair<ulong, Lane> kvp in Target.Skaters)
				{
					if (kvp.Value == lane)
					{
						if (Target.GetCornerForSim(kvp.Key) == corner)
						{
							return false;
						}
					}
				}

				return true;
			}

			private void DestroyCouplesSpinJig()
			{
				if (mCouplesSpinJig != null)
				{
					mCouplesSpinJig.Destroy();
					mCouplesSpinJig = null;
				}
			}

			private void DestroySingleSpinJig()
			{
				if (mSingleSpinJig != null)
				{
					mSingleSpinJig.Destroy();
					mSingleSpinJig = null;
				}
			}
			#endregion

			#region Overridden Methods
			/// <summary>
			/// Prepares the skate outfit before routing, recording the outfit to return to only if
			/// that succeeded, then queues at an entrance and routes up to it. mEntranceUsed is
			/// stored even on failure so Cleanup can leave the queue.
			/// </summary>
			private bool ApproachRink()
			{
				mSkateState = SkateState.Approaching;

				if(mIsOccultSkater == false && mShouldChangeOutfit && Target.AnimateGetIntoAndOutOfSkates)
				{
					int skateOutfitIndex = mSkateOutfitIndex;
					if(CreateSkateOutfit(Actor, Target.IsIceRink, ref skateOutfitIndex))
					{
						mPreviousOutfitCategory = Actor.CurrentOutfitCategory;
						mPreviousOutfitIndex = Actor.CurrentOutfitIndex;
						mSkateOutfitIndex = skateOutfitIndex;
					}
				}

				int entranceUsed;
				bool success = Target.RouteUpToSkatingLocation(Actor, this, out entranceUsed);
				mEntranceUsed = entranceUsed;
				return success;
			}

			private void PutOnSkates()
			{
				AnimatePutOnSkates(Actor, Target.IsIceRink, PutOnSkatesEvent);
			}

			private void TakeOffSkates()
			{
				AnimateTakeOffSkates(Actor, Target.IsIceRink, TakeOffSkatesEvent);
			}

			/// <summary>
			/// Script-event handler that switches to the special skate outfit and marks it as worn.
			/// </summary>
			private void PutOnSkatesEvent(StateMachineClient sender, IEvent evt)
			{
				Actor.SwitchToOutfitWithoutSpin(OutfitCategories.Special, mSkateOutfitIndex);
				mPutOnSkateOutfit = true;
			}

			/// <summary>
			/// Switches back to the recorded outfit; Cleanup also calls it directly with null
			/// arguments.
			/// </summary>
			private void TakeOffSkatesEvent(StateMachineClient sender, IEvent evt)
			{
				Actor.SwitchToOutfitWithoutSpin(mPreviousOutfitCategory, mPreviousOutfitIndex);
				mPutOnSkateOutfit = false;
			}

			/// <summary>
			/// Registration comes before stepping onto the ice, so the sim already has skating
			/// avoidance and counts as a skater (lane Invalid) while it enters. A full outside lane
			/// sends one random outside skater inward to make room.
			/// </summary>
			private bool PutOnSkatesAndEnterRink()
			{
				mSkateState = SkateState.Entering;

				if (Target.RegisterSkater(Actor) == false)
				{
					return false;
				}

				if(Target.RouteInsideSkatingLocation(Actor, this, mEntranceUsed) == false)
				{
					return false;
				}

				if(mIsOccultSkater == false && mShouldChangeOutfit && Target.AnimateGetIntoAndOutOfSkates)
				{
					PutOnSkates();
				}
				
				// If outer lane is full, push a random skater into the inside lane
				if (Target.IsLaneFull(Lane.Outside))
				{
					PushRandomSimIntoInsideLane();
				}

				return true;
			}

			private bool WaitForSpot()
			{
				mSkateState = SkateState.Waiting;

				// Looks at the corner just before the sim's nearest corner in Corner order, (c +
				// 3) % 4: NE gives NW, and NW gives SW. With no outside skater there, the sim
				// starts at once.
				Corner corner = Target.GetCornerForSim(Actor.SimDescription.SimDescriptionId);
				corner = (Corner)(((int)corner + 3) % 4);
				if(IsLaneEmptyInCorner(Lane.Outside, corner))
				{
					return true;
				}

				if(mIsOccultSkater)
				{
					Actor.LoopIdle();
				}
				else
				{
					StartSkateIdle();
				}

				// Idles until WaitingToSkate adds Finished, on timeout or when that corner clears;
				// Finished is then removed so it does not end the interaction.
				bool success = DoLoop(ExitReason.Default, WaitingToSkate, null);

				Actor.RemoveExitReason(ExitReason.Finished);

				if(mIsOccultSkater == false)
				{
					StopSkateIdle();
				}

				return success;
			}

			/// <summary>
			/// Main skating phase. Setup picks the walk style by skill (Run for occult skaters),
			/// puts the sim in the outside lane, starts timers and leaves the entrance queue. The
			/// loop repeats full-lap routes, hands off to the spin routines when a route ends in a
			/// spin state, and stops at Exiting or any non-routing state. Callbacks are removed in
			/// finally, and true is returned even when a lap fails to plan.
			/// </summary>
			private bool DoSkate()
			{
				SkillManager skillManager = Actor.SkillManager;
				mSkatingSkill = skillManager.AddElement(SkillNames.Skating);

				// IsFastSkater reads mSkatingSkill, which the line above sets.
				Sim.WalkStyle walkStyle = IsFastSkater() ? Target.FastSkate : Target.SlowSkate;
				
				if(mIsOccultSkater)
				{
					walkStyle = Sim.WalkStyle.Run;
				}

				RequestWalkStyle(walkStyle);
				HandleSkatingEvent();

				// Moves the skater from Invalid to Outside; PushRandomSimIntoInsideLane may
				// reassign it later.
				Target.SetLaneForSkater(Actor.SimDescription.SimDescriptionId, Lane.Outside);

				mStartedSkatingTime = mTimeOfLastCallback = SimClock.CurrentTime();
				// A value between kMinMaxTimeToSkateAutonomously[0] and [1], 60 and 120 minutes by
				// default.
				mTimeToSkateAutonomously = RandomUtil.GetFloat(kMinMaxTimeToSkateAutonomously[0], kMinMaxTimeToSkateAutonomously[1]);

				// The sim stays in its entrance queue through entering and waiting and leaves it
				// only now that skating starts.
				Target.FinishedWaitingAtEntrance(mEntranceUsed, Actor);

				Actor.LookAtManager.DisableLookAts();

				mSkateState = SkateState.Skating;

				try
				{
					// New exit reasons become TryingToExit through RouteExitReasonsAddedCallback,
					// and SkatingRouteCallback runs every kIntervalToUpdateSkaterMotives while the
					// sim travels.
					Actor.OnExitReasonsAdded += RouteExitReasonsAddedCallback;
					Actor.RoutingComponent.AddTravellingEventCallback(SkatingRouteCallback, kIntervalToUpdateSkaterMotives);

					AddExtraInteractions();

					bool success = true;
					while (success)
					{
						switch (mSkateState)
						{
							case SkateState.Skating:
							case SkateState.TryingToSpin:
							case SkateState.TryingToCouplesSpin:
							case SkateState.TryingToExit:
								bool tryExitSubstitute = false;
								// Pending exit reasons are cleared before the next lap; the
								// exit-reason callback has already turned them into TryingToExit.
								if (Actor.HasExitReason())
								{
									Actor.RemoveExitReason(Actor.ExitReason);
								}

								// In TryingToExit the loop first tries the exit route itself; a
								// sim not yet at the head of its exit queue keeps lapping instead.
								if (mSkateState == SkateState.TryingToExit)
								{
									tryExitSubstitute = TryHandleTryingToExit(false);
								}

								if (tryExitSubstitute == false)
								{
									// A fresh full lap in the skater's current lane, so a lane
									// change made meanwhile takes effect here at the latest.
									Route route = Actor.CreateIceSkatingPath(Target.GetAllRouteVerts(Target.GetLaneForSkater(Actor.SimDescription.SimDescriptionId)), Target, true);
									if (route.PlanResult.Succeeded())
									{
										Actor.DoRoute(route);
									}
									else
									{
										success = false;
									}
								}
								break;
							// Reached once the substituted route to the spin slot has finished.
							case SkateState.Spinning:
								DoSpin();
								break;
							case SkateState.RoutingToCouplesSpin:
								DoCouplesSpin();
								break;
							// Exiting ends the loop so Run goes on to ExitRink.
							case SkateState.Approaching:
							case SkateState.Exiting:
								success = false;
								break;
							default:
								success = false;
								break;
						}
					}
				}
				finally
				{
					Actor.RoutingComponent.RemoveTravellingEventCallback(SkatingRouteCallback);
					Actor.OnExitReasonsAdded -= RouteExitReasonsAddedCallback;

					Actor.LookAtManager.EnableLookAts();
				}

				return true;
			}

			/// <summary>
			/// Drops every skating walk style this interaction may have requested, takes off the
			/// skates and walks out through the exit slot, releasing the rink whatever the route
			/// result. Selectable sims on a festival lot then get kNumFestivalTicketsForSkating
			/// tickets through a delegate bound by name.
			/// </summary>
			private void ExitRink()
			{
				// Start walking
				if(mIsOccultSkater)
				{
					UnrequestWalkStyle(Sim.WalkStyle.Run);
				}
				else
				{
					UnrequestWalkStyle(Target.BackwardSkate);
					UnrequestWalkStyle(Target.SlowSkatePostStumble);
					UnrequestWalkStyle(Target.SlowSkatePostStumble2);
					UnrequestWalkStyle(Target.SlowSkate);
					UnrequestWalkStyle(Target.FastSkate);
				}

				if(mIsOccultSkater == false && mShouldChangeOutfit && Target.AnimateGetIntoAndOutOfSkates)
				{
					TakeOffSkates();
				}

				RequestWalkStyle(Sim.WalkStyle.Walk);

				if(Target.RouteOutOfSkatingLocation(Actor, mExitUsed))
				{
					Target.UnregisterSkater(Actor);
					Target.FinishedWaitingAtExit(mExitUsed, Actor, this);
				}
				else
				{
					Target.UnregisterSkater(Actor);
					Target.FinishedWaitingAtExit(mExitUsed, Actor, this);
				}

				if(Actor.IsSelectable == true && Actor.LotCurrent.GetMetaAutonomyType == Lot.MetaAutonomyType.FestivalLot)
				{
					Type type = Type.GetType("Sims3.Gameplay.Objects.Miscellaneous.FestivalTicket,Sims3GameplayObjects");
					string name = "GrantFestivalTickets";
					// With throwOnBindFailure false, CreateDelegate returns null instead of
					// throwing when the method cannot be bound, and then no tickets are granted.
					FestivalTicketDelegate f = Delegate.CreateDelegate(typeof(FestivalTicketDelegate), type, name, false, false) as FestivalTicketDelegate;
					if(f != null)
					{
						f(Actor, kNumFestivalTicketsForSkating);
					}
				}
				Actor.Wander(2, 5, false, RouteDistancePreference.ISeeYou, false);
			}
			#endregion
			#region Helper Methods
			/// <summary>
			/// Reads mSkatingSkill, so it is valid only after DoSkate sets it; with default tuning
			/// level 6 or higher skates fast.
			/// </summary>
			private bool IsFastSkater()
			{
				return (mSkatingSkill.SkillLevel >= kSkillRequiredForFastSkating);
			}

			public bool HasSkillEnoughToSkateBackward()
			{
				return (mSkatingSkill != null && mSkatingSkill.SkillLevel >= kSkillRequiredForSkatingBackward);
			}

			public bool CanSkateBackwards()
			{
				return (mSkateState == SkateState.Skating);
			}

			public bool IsSkatingBackwards()
			{
				return (Actor.CurrentWalkStyle == Target.BackwardSkate);
			}

			/// <summary>
			/// Skill check through the sim's skill manager that needs no running Skate; a sim
			/// without a skill manager is never fast.
			/// </summary>
			public static bool IsFastSkater(Sim sim)
			{
				if (sim.SkillManager != null)
				{
					int skatingLevel = sim.SkillManager.GetSkillLevel(SkillNames.Skating);
					return (skatingLevel >= kSkillRequiredForFastSkating);
				}

				return false;
			}

			/// <summary>
			/// Moves one random outside skater that is running Skate into the inside lane, unless
			/// that lane is full (always so without an inside route). A sim already skating has its
			/// path swapped at once for the inside lap.
			/// </summary>
			private bool PushRandomSimIntoInsideLane()
			{
				if (Target.IsLaneFull(Lane.Inside))
				{
					return false;
				}

				List<ulong> possibleSimsToSkateBackward = Target.GetSimsAssignedToLane(Lane.Outside);
				ulong simDescId = RandomUtil.GetRandomObjectFromList(possibleSimsToSkateBackward);
				Sim s = SimDescription.GetCreatedSim(simDescId);
				if (s == null)
				{
					return false;
				}

				Target.SetLaneForSkater(s.SimDescription.SimDescriptionId, Lane.Inside);
				Skate skate = s.CurrentInteraction as Skate;

				if (skate.IsSkating)
				{
					List<Vector3> allVerts = Target.GetAllRouteVerts(Lane.Inside);

					Route route = s.CreateIceSkatingPath(allVerts, Target, true);
					
					s.RoutingComponent.SubstitutePathsFromRoute(route);
				}

				return true;
			}

			/// <summary>
			/// Returns to plain Skating after a spin or an abort, but never overrides an exit in
			/// progress.
			/// </summary>
			private void TryToContinueSkating()
			{
				switch(mSkateState)
				{
					case SkateState.TryingToExit:
					case SkateState.Exiting:
						break;
					default:
						mSkateState = SkateState.Skating;
						break;	
				}
			}

			/// <summary>
			/// OnWalkStyleChange makes the current route action pick up the new style without
			/// replanning.
			/// </summary>
			public void TrySkatingBackward()
			{
				if (CanSkateBackwards())
				{
					RequestWalkStyle(Target.BackwardSkate);
					Actor.RoutingComponent.GetCurrentRouteAction().OnWalkStyleChange();
				}
			}

			public void StopSkatingBackward()
			{
				Sim.WalkStyle style = Target.BackwardSkate;
				if (Actor.CurrentWalkStyle == style)
				{
					UnrequestWalkStyle(style);
					Actor.RoutingComponent.GetCurrentRouteAction().OnWalkStyleChange();
				}
			}

			/// <summary>
			/// Only the sim at the head of its exit queue goes on. It drops any spin jigs and the
			/// post-stumble or backward style, sets Exiting and routes around the outside lane to
			/// the exit. substitutePath true swaps the path of the route already running (from the
			/// callback); false runs a new route from DoSkate and returns false if planning fails.
			/// </summary>
			private bool TryHandleTryingToExit(bool substitutePath)
			{
				bool canSimExitNow = Target.CanSimExitNow(mExitUsed, Actor);
				if (canSimExitNow)
				{
					Sim.WalkStyle tempWalkStyle = Actor.CurrentWalkStyle;

					DestroyCouplesSpinJig();
					DestroySingleSpinJig();

					if (tempWalkStyle == Target.SlowSkatePostStumble || tempWalkStyle == Target.SlowSkatePostStumble2 || tempWalkStyle == Target.BackwardSkate)
					{
						UnrequestWalkStyle(tempWalkStyle);
						Actor.RoutingComponent.GetCurrentRouteAction().OnWalkStyleChange();
					}

					// Set before routing, so the callback's Exiting case returns at once and the
					// DoSkate loop ends after this route.
					mSkateState = SkateState.Exiting;

					Route substitute = Actor.CreateIceSkatingPath(Target.GetExitRouteVerts(Actor, mExitUsed), Target, false);
					if (substitutePath)
					{
						Actor.RoutingComponent.SubstitutePathsFromRoute(substitute);
					}
					else
					{
						if (substitute.PlanResult.Succeeded())
						{
							Actor.DoRoute(substitute);
						}
						else
						{
							return false;
						}
					}

					return true;
				}

				return false;
			}

			private void StartSkateIdle()
			{
				EnterStateMachine("SkatingIdle", "Enter", "x");
				AnimateSim("Idle");
			}

			private void StopSkateIdle()
			{
				AnimateSim("Exit");
			}

			/// <summary>
			/// A single spin needs plain Skating, a non-occult skater, skill of at least
			/// kSkillRequiredForSpin[0] (6 by default) and a free spin slot; low skill greys the
			/// option with a tooltip. The slot test creates and destroys a jig.
			/// </summary>
			public bool CanSingleSpin(ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if(mSkateState != SkateState.Skating)
				{
					return false;
				}

				if(mIsOccultSkater)
				{
					return false;
				}

				if (HasSkillEnoughToSpin() == false)
				{
					greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(Actor.IsFemale, "SkillTooLowToSpin"));
					return false;
				}

				Vector3 spinPosUsed;
				return CanPlaceSingleSpinJig(false, out spinPosUsed);
			}

			/// <summary>
			/// testJig false skips the slot test; SpinWithSimToSim uses that for the target, so
			/// only the actor's side checks a slot.
			/// </summary>
			public bool CanCouplesSpin(bool testJig)
			{
				if (mSkateState != SkateState.Skating)
				{
					return false;
				}

				if (testJig)
				{
					Vector3 spinPosUsed;
					return CanPlaceCouplesSpinJig(false, out spinPosUsed);
				}

				return true;
			}

			/// <summary>
			/// Only records the request; the next travelling callback places the jig and reroutes.
			/// </summary>
			public void RequestSpin()
			{
				mSkateState = SkateState.TryingToSpin;
			}

			/// <summary>
			/// Both partners get a request, the initiator as master, and the master places the jig
			/// on its next callback.
			/// </summary>
			public void RequestCouplesSpin(Sim otherSim, bool isMaster)
			{
				mSpinWithPartner = otherSim;
				mIsSpinWithMaster = isMaster;
				mSkateState = SkateState.TryingToCouplesSpin;
			}

			private bool HasSkillEnoughToSpin()
			{
				return (mSkatingSkill.SkillLevel >= kSkillRequiredForSpin[0]);
			}

			/// <summary>
			/// Creates the jig out of the world and keeps it in mSingleSpinJig before testing the
			/// spin slots.
			/// </summary>
			private bool CanPlaceSingleSpinJig(bool placeJig, out Vector3 spinSlotPosUsed)
			{
				mSingleSpinJig = GlobalFunctions.CreateObjectOutOfWorld(Target.SingleSpinJigName, ProductVersion.EP8) as JigHasFootprintOnWorldLot;
				return CanPlaceSpinJig(mSingleSpinJig, placeJig, out spinSlotPosUsed);
			}

			private bool CanPlaceCouplesSpinJig(bool placeJig, out Vector3 spinSlotPosUsed)
			{
				mCouplesSpinJig = GlobalFunctions.CreateObjectOutOfWorld(Target.CoupleSpinJigName, ProductVersion.EP8) as CouplesSpinJig;
				return CanPlaceSpinJig(mCouplesSpinJig, placeJig, out spinSlotPosUsed);
			}

			/// <summary>
			/// Tries each spin slot in order, testing the jig facing +X while ignoring the rink's
			/// own footprint, and the first free slot wins. With placeJig the jig is made invisible
			/// and added there; otherwise it is destroyed. When no slot fits, the jig is destroyed
			/// and spinSlotPosUsed is Vector3.Invalid.
			/// </summary>
			private bool CanPlaceSpinJig(Jig jig, bool placeJig, out Vector3 spinSlotPosUsed)
			{
				spinSlotPosUsed = Vector3.Invalid;
				Vector3[] spinSlotLoc = Target.GetSpinSlotPositions();
				foreach (Vector3 pos in spinSlotLoc)
				{
					Vector3 forward = Vector3.UnitX;
					Quaternion rotation = Quaternion.MakeFromForwardVector(forward);
					ObjectPlacementError[] errors = new ObjectPlacementError[3];
					uint numErrors = 0;
					// Up to 3 placement errors are collected, but only the pass or fail result is
					// used.
					if (World.TestObjectPlacement(jig.ObjectId, TestObjectPlacementBooleans.None, new ObjectGuid[]
						{
							Target.ObjectId,
						}, pos, rotation, 3, ref numErrors, ref errors))
					{
						if (placeJig)
						{
							jig.SetPosition(pos);
							jig.SetForward(forward);
							jig.SetOpacity(0f, 0f);
							jig.AddToWorld();
						}
						else
						{
							jig.Destroy();
							jig = null;
						}

						spinSlotPosUsed = pos;
						return true;
					}
				}

				jig.Destroy();
				jig = null;
				spinSlotPosUsed = Vector3.Invalid;

				return false;
			}

			/// <summary>
			/// Places the jig, switches to Spinning and substitutes a path that laps the lane and
			/// ends at the spin slot, ignoring the jig's footprint. If no slot is free the state
			/// stays TryingToSpin, and the next callback tries again.
			/// </summary>
			private void InitiateSingleSpin()
			{
				Vector3 spinSlotPosUsed = Vector3.Invalid;
				if (CanPlaceSingleSpinJig(true, out spinSlotPosUsed) == false)
				{
					return;
				}

				mSkateState = SkateState.Spinning;

				Corner cornerUsed;
				Route substitute = Actor.CreateIceSkatingPath(Target.GetSpinRouteVerts(spinSlotPosUsed, true, false, null, Corner.Invalid, out cornerUsed), Target, false);
				substitute.AddObjectToIgnoreForRoute(this.mSingleSpinJig.ObjectId);
				Actor.RoutingComponent.SubstitutePathsFromRoute(substitute);
			}

			/// <summary>
			/// True when the partner is running Skate and is in one of the given states; no states,
			/// no partner or a partner not skating gives false.
			/// </summary>
			private bool IsSpinWithPartnerSkateState(params SkateState[] states)
			{
				if (states == null || states.Length == 0)
				{
					return false;
				}

				if (mSpinWithPartner == null)
				{
					return false;
				}

				Skate skateInteraction = mSpinWithPartner.CurrentInteraction as Skate;
				if (skateInteraction == null)
				{
					return false;
				}

				SkateState partnerState = skateInteraction.mSkateState;
				foreach (SkateState state in states)
				{
					if (state == partnerState)
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Both partners must still be in TryingToCouplesSpin, or both are reset. Only the
			/// master places the jig, plans its own route and tells the partner through
			/// CouplesJigIsPlaced, passing the corner it used; the partner stays in
			/// TryingToCouplesSpin until then.
			/// </summary>
			private void InitiateCouplesSpin()
			{	
				if (IsSpinWithPartnerSkateState(SkateState.TryingToCouplesSpin) == false)
				{
					CouplesSpinAborted();
					return;
				}

				if (mIsSpinWithMaster)
				{
					Vector3 spinSlotPosUsed;
					if (CanPlaceCouplesSpinJig(true, out spinSlotPosUsed) == false)
					{
						CouplesSpinAborted();
						return;
					}

					Corner cornerUsed;
					Route substitute = Actor.CreateIceSkatingPath(Target.GetSpinRouteVerts(spinSlotPosUsed, false, true, mCouplesSpinJig, Corner.Invalid, out cornerUsed), Target, false);
					substitute.AddObjectToIgnoreForRoute(mCouplesSpinJig.ObjectId);
					Actor.RoutingComponent.SubstitutePathsFromRoute(substitute);

					// IsSpinWithPartnerSkateState above has confirmed the partner is running
					// Skate.
					Skate skateInteraction = mSpinWithPartner.CurrentInteraction as Skate;
					skateInteraction.CouplesJigIsPlaced(mCouplesSpinJig, spinSlotPosUsed, cornerUsed);
					mSkateState = SkateState.RoutingToCouplesSpin;
				}
			}

			/// <summary>
			/// Called on the partner's Skate by the master: shares the jig, routes this sim round
			/// the lane to the slave slot while skipping the master's start corner, and moves to
			/// RoutingToCouplesSpin.
			/// </summary>
			private void CouplesJigIsPlaced(CouplesSpinJig jig, Vector3 slotPosUsed, Corner cornerToIgnore)
			{
				mCouplesSpinJig = jig;

				Corner cornerUsed;
				Route substitute = Actor.CreateIceSkatingPath(Target.GetSpinRouteVerts(slotPosUsed, false, false, mCouplesSpinJig, cornerToIgnore, out cornerUsed), Target, false);
				substitute.AddObjectToIgnoreForRoute(mCouplesSpinJig.ObjectId);
				Actor.RoutingComponent.SubstitutePathsFromRoute(substitute);
				mSkateState = SkateState.RoutingToCouplesSpin;
			}

			/// <summary>
			/// Resets both sides: clears the pairing, returns each to Skating unless exiting, and
			/// destroys this side's jig reference.
			/// </summary>
			private void CouplesSpinAborted()
			{
				mIsSpinWithMaster = false;
				if (mSpinWithPartner != null)
				{
					Skate skateInteraction = mSpinWithPartner.CurrentInteraction as Skate;
					if (skateInteraction != null)
					{
						skateInteraction.TryToContinueSkating();
						skateInteraction.mSpinWithPartner = null;
						skateInteraction.mIsSpinWithMaster = false;
					}

					mSpinWithPartner = null;
				}

				TryToContinueSkating();

				DestroyCouplesSpinJig();
			}

			/// <summary>
			/// Maps skill to the spin animation level, using kSkillRequiredForSpin as lower bounds.
			/// With 6, 7, 9 and 10: skill 8 gives Normal, 9 gives Skilled and 6 gives Novice.
			/// </summary>
			private SkillLevel GetSkillLevelForSimSpin()
			{
				int skateSkill = mSkatingSkill.SkillLevel;
				if (skateSkill >= kSkillRequiredForSpin[3])
				{
					return SkillLevel.Expert;
				}
				else if (skateSkill >= kSkillRequiredForSpin[2])
				{
					return SkillLevel.Skilled;
				}
				else if (skateSkill >= kSkillRequiredForSpin[1])
				{
					return SkillLevel.Normal;
				}
				else
				{
					return SkillLevel.Novice;
				}
			}

			/// <summary>
			/// Plays the spin loop until SingleSpinCallback adds Finished, removes that reason so
			/// skating goes on, then destroys the jig and returns to Skating.
			/// </summary>
			private void DoSpin()
			{
				EnterStateMachine("Spin", "enter", "x");
				SetParameter("rollerSkates", Target.IsIceRink == false);
				SetParameter("skill", GetSkillLevelForSimSpin());
				EventTracker.SendEvent(EventTypeId.kSkateSpin, Actor);
				AnimateSim("loop");

				DoLoop(ExitReason.Default, SingleSpinCallback, null);

				Actor.RemoveExitReason(ExitReason.Finished);
				AnimateSim("exit");

				mSingleSpinJig.Destroy();
				mSingleSpinJig = null;

				TryToContinueSkating();
			}

			/// <summary>
			/// Runs when a sim's route to the jig ends, and the partner must still be in a couples
			/// state. Each side steps to its jig slot and idles until the other is waiting. The
			/// master plays the joint animation with the partner as actor y, marks
			/// DoneCouplesSpinning and waits for the partner to match. An exit asked for mid-spin
			/// is kept and restored afterwards.
			/// </summary>
			private void DoCouplesSpin()
			{
				if (IsSpinWithPartnerSkateState(SkateState.TryingToCouplesSpin, SkateState.RoutingToCouplesSpin, SkateState.WaitingToCouplesSpin) == false)
				{
					CouplesSpinAborted();
					return;
				}

				bool changedToExiting = false;
				if (mIsSpinWithMaster)
				{
					Route route = Actor.CreateRoute();
					route.AddObjectToIgnoreForRoute(mCouplesSpinJig.ObjectId);
					route.AddObjectToIgnoreForRoute(Target.ObjectId);
					if (mSpinWithPartner != null)
					{
						route.AddObjectToIgnoreForRoute(mSpinWithPartner.ObjectId);
					}

					// If routing to the slot fails, the sim idles where it is and the spin still
					// goes ahead once both are waiting.
					RoutePlanResult result = route.PlanToSlot(mCouplesSpinJig, CouplesSpinJig.MasterSlot);
					if (result.Succeeded())
					{
						Actor.DoRoute(route);
					}

					mSkateState = SkateState.WaitingToCouplesSpin;

					StartSkateIdle();
					if (WaitForCouplesSpinState(SkateState.WaitingToCouplesSpin) == false)
					{
						StopSkateIdle();
						CouplesSpinAborted();
						return;
					}

					StopSkateIdle();

					mSkateState = SkateState.CouplesSpinning;
					EnterStateMachine("SpinWith", "enter", "x");
					SetActorAndEnter("y", mSpinWithPartner, "enter");
					SetParameter("rollerSkates", Target.IsIceRink == false);
					EventTracker.SendEvent(EventTypeId.kSkateSpin, Actor, mSpinWithPartner);
					EventTracker.SendEvent(EventTypeId.kSkateSpin, mSpinWithPartner, Actor);

					AnimateJoinSims("init");
					AnimateJoinSims("loop");
					DoLoop(ExitReason.Default, CouplesSpinCallback, mCurrentStateMachine);

					Actor.RemoveExitReason(ExitReason.Finished);
					AnimateJoinSims("done");
					AnimateJoinSims("exit");

					// The exit callbacks can set TryingToExit during the spin loop; it is saved
					// before DoneCouplesSpinning overwrites it.
					changedToExiting = (mSkateState == SkateState.TryingToExit);
					mSkateState = SkateState.DoneCouplesSpinning;
					// Waits for the slave to reach Done as well before the shared jig is
					// destroyed.
					WaitForCouplesSpinState(SkateState.DoneCouplesSpinning);

					DestroyCouplesSpinJig();
					mSpinWithPartner = null;
					mIsSpinWithMaster = false;
				}
				else
				{
					Route route = Actor.CreateRoute();
					route.AddObjectToIgnoreForRoute(mCouplesSpinJig.ObjectId);
					route.AddObjectToIgnoreForRoute(Target.ObjectId);
					if (mSpinWithPartner != null)
					{
						route.AddObjectToIgnoreForRoute(mSpinWithPartner.ObjectId);
					}

					RoutePlanResult result = route.PlanToSlot(mCouplesSpinJig, CouplesSpinJig.SlaveSlot);
					if (result.Succeeded())
					{
						Actor.DoRoute(route);
					}

					mSkateState = SkateState.WaitingToCouplesSpin;

					StartSkateIdle();
					if (WaitForCouplesSpinState(SkateState.WaitingToCouplesSpin) == false)
					{
						StopSkateIdle();
						CouplesSpinAborted();
						return;
					}

					StopSkateIdle();

					mSkateState = SkateState.CouplesSpinning;

					// The slave is animated by the master's joint state machine, so here it only
					// waits for the master to finish.
					WaitForCouplesSpinState(SkateState.DoneCouplesSpinning);

					changedToExiting = (mSkateState == SkateState.TryingToExit);
					mSkateState = SkateState.DoneCouplesSpinning;
					// The wait reports false as soon as the master is Skating or Exiting, so this
					// returns once the master moves on or the time limit passes; the result is not
					// used.
					WaitForCouplesSpinState(SkateState.Skating);

					DestroyCouplesSpinJig();
					mSpinWithPartner = null;
				}

				if (changedToExiting == true)
				{
					mSkateState = SkateState.TryingToExit;
				}

				TryToContinueSkating();
			}

			/// <summary>
			/// Polls the partner's state each simulator tick until it equals state. It gives up
			/// when the partner is gone or not skating, when the partner is Skating or Exiting,
			/// when the partner is TryingToExit while this sim is in neither CouplesSpinning nor
			/// TryingToExit, or after kMaxWaitTimeForCouplesSpin minutes.
			/// </summary>
			private bool WaitForCouplesSpinState(SkateState state)
			{
				DateAndTime initialTime = SimClock.CurrentTime();
				while (true)
				{
					if (mSpinWithPartner == null)
					{
						return false;
					}

					Skate skateInteraction = mSpinWithPartner.CurrentInteraction as Skate;
					if (skateInteraction == null)
					{
						return false;
					}

					SkateState currSpinState = mSkateState;
					switch (skateInteraction.mSkateState)
					{
						case SkateState.TryingToExit:
							if (currSpinState == SkateState.CouplesSpinning)
							{
								break;
							}

							if (currSpinState == SkateState.TryingToExit)
							{
								break;
							}

							return false;
						case SkateState.Skating:
						case SkateState.Exiting:
							return false;
					}

					if (skateInteraction.mSkateState == state)
					{
						return true;
					}

					if (SimClock.ElapsedTime(TimeUnit.Minutes, initialTime) >= kMaxWaitTimeForCouplesSpin)
					{
						return false;
					}

					// Sleep(0) yields to other simulator tasks so the partner's interaction can
					// advance.
					Simulator.Sleep(0u);
				}
			}

			/// <summary>
			/// Social gain needs at least one other registered skater.
			/// </summary>
			private void UpdateSkillAndMotivesDuringSpin()
			{
				mSkatingSkill.AddPoints(kSkillIncreaseWhileSpinning);

				Motives motives = Actor.Motives;
				if (motives != null)
				{
					motives.ChangeValue(CommodityKind.Fun, kFunMotiveWhileSpinning);
					if (Target.Skaters != null && Target.Skaters.Count > 1)
					{
						motives.ChangeValue(CommodityKind.Social, kSocialMotiveWhileSpinning);
					}
				}
			}

			/// <summary>
			/// Runs every kIntervalToUpdateSkaterMotives while the skater travels. It turns a
			/// cancel into an exit request, acts on pending spin and exit states, handles stumbling
			/// and the switch to fast skating, grants skill and motives, and for autonomous skaters
			/// ends the session or picks spins and backward skating. Walk style changes are
			/// collected and applied once at the end.
			/// </summary>
			private void SkatingRouteCallback(RouteEvent re, Sim.WalkStyle walkStyle)
			{
				bool walkStyleChange = false;
				// A cancelled interaction becomes an exit request, joining an exit queue only if
				// none was joined yet.
				if (mSkateState == SkateState.Skating && Actor.CurrentInteraction.Cancelled)
				{
					if (mExitUsed == -1)
					{
						SetTryingToExit(ExitReason.Canceled);
					}
					else
					{
						mSkateState = SkateState.TryingToExit;
					}
				}


				switch (mSkateState)
				{
					case SkateState.Exiting:
						return;
					case SkateState.TryingToExit:
						TryHandleTryingToExit(true);
						return;
					case SkateState.TryingToSpin:
						{
							if (walkStyle == Target.BackwardSkate)
							{
								UnrequestWalkStyle(walkStyle);
								walkStyleChange = true;
							}

							InitiateSingleSpin();

							break;
						}
					case SkateState.TryingToCouplesSpin:
						{
							if (walkStyle == Target.BackwardSkate)
							{
								UnrequestWalkStyle(walkStyle);
								walkStyleChange = true;
							}

							InitiateCouplesSpin();
						}
						break;
					// Aborts when the partner is gone, not skating, or has no jig.
					case SkateState.RoutingToCouplesSpin:
					case SkateState.WaitingToCouplesSpin:
						{
							if (mSpinWithPartner == null)
							{
								CouplesSpinAborted();
							}
							else
							{
								Skate skateInteraction = mSpinWithPartner.CurrentInteraction as Skate;
								if (skateInteraction == null || skateInteraction.mCouplesSpinJig == null)
								{
									CouplesSpinAborted();
								}
							}
						}
						break;
				}

				if(mIsOccultSkater == false)
				{
					if(mHasStumbled)
					{
						if(walkStyle == Target.SlowSkatePostStumble || walkStyle == Target.SlowSkatePostStumble2)
						{
							UnrequestWalkStyle(walkStyle);
							walkStyleChange = true;
							mHasStumbled = false;
						}
					}
					else if(IsSpinning == false && mHasStumbled == false && walkStyle == Target.SlowSkate)
					{
						// The stumble chance moves between kChanceToStumble's two values over
						// skill levels 0 to kSkillRequiredForFastSkating - 1 and is clamped to
						// 0..1; with defaults, level 0 stumbles with chance 0.4 per callback and
						// level 5 with 0.05. A stumble lasts until the next callback.
						float chanceToStumble = MathHelpers.LinearInterpolate(0, kSkillRequiredForFastSkating - 1, kChanceToStumble[0], kChanceToStumble[1], mSkatingSkill.SkillLevel);
						if(RandomUtil.RandomChance01(MathUtils.Clamp(chanceToStumble, 0, 1)))
						{
							RequestWalkStyle(RandomUtil.CoinFlip() ? Target.SlowSkatePostStumble : Target.SlowSkatePostStumble2);
							walkStyleChange = true;
							mHasStumbled = true;
						}
					}

					// Every callback adds skill for non-occult skaters, whatever the walk style.
					mSkatingSkill.AddPoints(kSkillIncreasePerRouteUpdate);

					// Once skill reaches the fast threshold mid-session, every slow style is
					// dropped in favour of FastSkate.
					if (IsFastSkater())
					{
						if (walkStyle == Target.SlowSkate || walkStyle == Target.SlowSkatePostStumble || walkStyle == Target.SlowSkatePostStumble2)
						{
							UnrequestWalkStyle(Target.SlowSkatePostStumble2);
							UnrequestWalkStyle(Target.SlowSkatePostStumble);
							UnrequestWalkStyle(Target.SlowSkate);
							mHasStumbled = false;
							RequestWalkStyle(Target.FastSkate);
							walkStyleChange = true;
						}
					}
				}

				Motives motives = Actor.Motives;
				if (motives != null)
				{
					if (Target.Skaters != null && Target.Skaters.Count > 1)
					{
						motives.ChangeValue(CommodityKind.Social, kSocialMotivePerRouteUpdate);
					}
					motives.ChangeValue(CommodityKind.Fun, kFunMotivePerRouteUpdate);

					// MoodFailure goes through the exit-reason callback and becomes an exit
					// request.
					if (motives.StressExitCheck())
					{
						Actor.AddExitReason(ExitReason.MoodFailure);
					}
				}

				// Autonomous behaviour for non-occult skaters that are not spinning or leaving;
				// after mTimeToSkateAutonomously minutes the sim is told to leave with
				// CanceledByScript.
				if (mIsOccultSkater == false && Autonomous && IsSpinning == false && IsExiting == false)
				{
					if (SimClock.ElapsedTime(TimeUnit.Minutes, mStartedSkatingTime) >= mTimeToSkateAutonomously)
					{
						Actor.AddExitReason(ExitReason.CanceledByScript);
						return;
					}

					mDeltaTimeForRoutingCallback += SimClock.ElapsedTime(TimeUnit.Minutes, mTimeOfLastCallback);
					mTimeOfLastCallback = SimClock.CurrentTime();

					// Backward skating lasts kTimeToAutonomouslySkateBackward minutes (5 by
					// default), then the sim skates forward again.
					if (walkStyle == Target.BackwardSkate)
					{
						if (mDeltaTimeForRoutingCallback >= kTimeToAutonomouslySkateBackward)
						{
							mDeltaTimeForRoutingCallback = 0;
							UnrequestWalkStyle(walkStyle);
							walkStyleChange = true;
						}
					}
					else
					{
						// Every kTimeToCheckForAutonomousSpinningAndBackwardSkating minutes at
						// most one action starts, tried in order: backward skating (0.2), a solo
						// spin (0.3), then a couples spin (0.2) with a random skater who is
						// skating, not occult and not paired.
						if (mDeltaTimeForRoutingCallback >= kTimeToCheckForAutonomousSpinningAndBackwardSkating)
						{
							mDeltaTimeForRoutingCallback = 0;

							if (mSkateState == SkateState.Skating)
							{
								if (HasSkillEnoughToSkateBackward() && RandomUtil.RandomChance01(kAutonomousChanceToSkateBackwards))
								{
									RequestWalkStyle(Target.BackwardSkate);
									walkStyleChange = true;
								}
								else if (HasSkillEnoughToSpin() && RandomUtil.RandomChance01(kAutonomousChanceToSpin))
								{
									RequestSpin();
								}
								else if (Target.Skaters.Count > 1 && RandomUtil.RandomChance01(kAutonomousChanceToSpinWith))
								{
									Vector3 spinUsed;
									// This test creates and destroys a jig; InitiateCouplesSpin
									// places the real one later.
									if (CanPlaceCouplesSpinJig(false, out spinUsed))
									{
										List<Sim> validSims = null;
										foreach (KeyValuePair<ulong, Lane> kvp in Target.Skaters)
										{
											Sim s = SimDescription.GetCreatedSim(kvp.Key);
											if (s != null && s != Actor)
											{
												Skate skateInteraction = s.CurrentInteraction as Skate;
												if (skateInteraction != null && skateInteraction.mIsOccultSkater == false && skateInteraction.mSkateState == SkateState.Skating && skateInteraction.mSpinWithPartner == null)
												{
													Lazy.Add(ref validSims, s);
												}
											}
										}

										// The chosen skater becomes the slave; its Skate is read
										// directly because the filter required one.
										if (validSims != null)
										{
											Sim sim = RandomUtil.GetRandomObjectFromList(validSims);
											RequestCouplesSpin(sim, true);
											((sim.CurrentInteraction as Skate)).RequestCouplesSpin(Actor, false);
										}
									}
								}
							}
						}
					}
				}

				if(walkStyleChange)
				{
					Actor.RoutingComponent.GetCurrentRouteAction().OnWalkStyleChange();
				}
			}

			/// <summary>
			/// Waiting-loop tick: stops waiting after kMaxTimeToWaitForOpenning minutes and
			/// otherwise re-checks the corner ahead; in both cases Finished ends only the wait
			/// loop.
			/// </summary>
			private void WaitingToSkate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime >= kMaxTimeToWaitForOpenning)
				{
					Actor.AddExitReason(ExitReason.Finished);
					return;
				}

				Corner corner = Target.GetCornerForSim(Actor.SimDescription.SimDescriptionId);
				corner = (Corner)(((int)corner + 3) % 4);
				if (IsLaneEmptyInCorner(Lane.Outside, corner))
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			/// <summary>
			/// Finished, MidRoutePushRequested and Replan come from normal routing and are ignored.
			/// Any other new reason becomes one exit request, and later ones are ignored while
			/// already TryingToExit.
			/// </summary>
			private void RouteExitReasonsAddedCallback(ExitReason exitReasonsAdded)
			{
				switch(exitReasonsAdded)
				{
					case ExitReason.Finished:
					case ExitReason.MidRoutePushRequested:
					case ExitReason.Replan:
						return;
				}

				if(mSkateState != SkateState.TryingToExit)
				{
					SetTryingToExit(exitReasonsAdded);
				}
			}

			/// <summary>
			/// Ends the spin after kTimeToSingleSpin minutes, or at once when an exit has been
			/// requested.
			/// </summary>
			private void SingleSpinCallback(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (mSkateState == SkateState.TryingToExit || loopData.mLifeTime >= kTimeToSingleSpin)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				UpdateSkillAndMotivesDuringSpin();
			}

			/// <summary>
			/// Each tick until kTimeToCouplesSpin minutes may play a fall (chance 0.2 by default),
			/// grants spin skill and motives, and raises the pair's liking.
			/// </summary>
			private void CouplesSpinCallback(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime >= kTimeToCouplesSpin)
				{
					Actor.AddExitReason(ExitReason.Finished);
					return;
				}

				if (RandomUtil.RandomChance01(kChanceForCouplesSpinToFall))
				{
					AnimateJoinSims("fallDown");
				}

				UpdateSkillAndMotivesDuringSpin();

				// Relationship.Get is called with true here.
				Relationship r = Relationship.Get(Actor, mSpinWithPartner, true);
				if (r != null)
				{
					r.LTR.UpdateLiking(kRelationshipGainWhileSpinningWith);
				}
			}

			/// <summary>
			/// Sends the rink-type event for the actor, plus one pair event each way with every
			/// other instantiated registered skater.
			/// </summary>
			private void HandleSkatingEvent()
			{
				EventTypeId skateType = Target.IsIceRink ? EventTypeId.kSkatingOnIce : EventTypeId.kSkateRolling;
				EventTracker.SendEvent(skateType, Actor);

				if (Target.Skaters != null)
				{
					foreach (KeyValuePair<ulong, Lane> kvp in Target.Skaters)
					{
						SimDescription simDescription = SimDescription.Find(kvp.Key);
						if (simDescription != null)
						{
							Sim sim = simDescription.CreatedSim;
							if (sim != null && sim != Actor)
							{
								EventTracker.SendEvent(skateType, Actor, sim);
								EventTracker.SendEvent(skateType, sim, Actor);
							}
						}
					}
				}
			}

			/// <summary>
			/// Moves to TryingToExit, removes the extra interactions and clears the exit reason so
			/// the skating route is not cut off.
			/// </summary>
			private void SetTryingToExit(ExitReason exitReason)
			{
				mSkateState = SkateState.TryingToExit;
				// Does nothing if an exit was already chosen, keeping the first place in the
				// queue.
				Target.JoinExitQueue(Actor, ref mExitUsed);

				if(mAddedExtraInteractions)
				{
					RemoveExtraInteractions();
				}

				Actor.RemoveExitReason(exitReason);
			}
			#endregion
			#region IOverlayMinorUniformOnSimCurrentOutfit
			/// <summary>
			/// Reports an overlay only when a skate outfit was created and the previous outfit
			/// recorded.
			/// </summary>
			public bool OutfitOverlayed()
			{
				return (mPreviousOutfitCategory != OutfitCategories.None);
			}

			public OutfitCategories OriginalOutfitCategory
			{
				get
				{
					return mPreviousOutfitCategory;
				}
			}
			#endregion
			#region IPersistPostLoad
			/// <summary>
			/// The extra interactions live on the actor and are re-added after a load when they had
			/// been added.
			/// </summary>
			public void PersistPostLoad()
			{
				if (mAddedExtraInteractions)
				{
					AddExtraInteractions();
				}
			}
			#endregion
		}
		#endregion

		#region SharedRinkPondTerrainImmediateInteractionDefinition
		/// <summary>
		/// Base definition for immediate interactions offered on a rink or on frozen pond terrain.
		/// It resolves the skatable object, returns Gen_BadTerrainType when there is none, runs the
		/// subclass's SkatableObjectTest and then the base test, whose typed Test rejects occult
		/// and ghost sims.
		/// </summary>
		public class SharedRinkPondTerrainImmediateInteractionDefinition<TInteraction> : ImmediateInteractionDefinition<Sim, GameObject, TInteraction>
			where TInteraction : ImmediateInteractionGameObjectHit<Sim, GameObject>, new()
		{
			protected virtual bool SkatableObjectTest(Sim a, ISkatableObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}

			protected ISkatableObject GetSkateLocationFromParameters(InteractionInstanceParameters parameters)
			{
				ISkatableObject skateLocation = parameters.Target as ISkatableObject;
				if (skateLocation == null)
				{
					GameObjectHit hit = parameters.Hit;
					// A terrain hit counts only while ponds are frozen and the hit pond holds the
					// actor's current skating area.
					if (hit.mType == GameObjectHitType.Terrain && PondManager.ArePondsFrozen())
					{
						ISkatableObject skatingArea = null;
						IPond currentPond = PondManager.GetPondAtPoint(hit.mPoint);
						if (currentPond != null && currentPond.ContainsSimsCurrentSkatingArea(parameters.Actor as Sim, out skatingArea))
						{
							skateLocation = skatingArea;
						}
					}
				}

				return skateLocation;
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				ISkatableObject target = GetSkateLocationFromParameters(parameters);
				if (target == null)
				{
					return InteractionTestResult.Gen_BadTerrainType;
				}

				if (SkatableObjectTest(parameters.Actor as Sim, target, parameters.Autonomous, ref greyedOutTooltipCallback) == false)
				{
					return InteractionTestResult.Def_TestFailed;
				}

				return base.Test(ref parameters, ref greyedOutTooltipCallback);
			}

			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return SimHasAnyOccultOrIsGhost(a) == false;
			}

		}
		#endregion
		#region AskToJoinRink
		/// <summary>
		/// Queues a Skate for a sim picked from the pie-menu list, aimed at the rink or pond
		/// skating area that was clicked.
		/// </summary>
		public sealed class AskToJoinRink : ImmediateInteractionGameObjectHit<Sim, GameObject>
		{
			public new static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// The sim chosen in the picker is the one that will skate; the actor only asks.
				Sim selectable = GetSelectedObject() as Sim;
				if(selectable == null)
				{
					return false;
				}

				Vector3 position = Hit.mPoint;

				// Obtain skating target
				ISkatableObject skateLocation = Target as ISkatableObject;
				// Terrain fallbacks in order: a pond skating area at the hit point, then the
				// pond's skatable terrain for the actor.
				if (skateLocation == null)
				{
					skateLocation = SkatableTerrain.GetPondSkatingAreaAtPoint(position);
				}

				if(skateLocation == null)
				{
					IPond pond = PondManager.GetPondAtPoint(position);
					if (pond != null)
					{
						skateLocation = pond.GetSkatableTerrainForActor(Actor, position, false);
					}

					if (skateLocation == null)
					{
						return false;
					}
				}

				// Request skate.
				InteractionInstance skateInstance = Skate.Singleton.CreateInstance(skateLocation, selectable, GetPriority(), Autonomous, CancellableByPlayer);
				if (skateInstance == null)
				{
					return false;
				}

				// Checking for duplicates keeps the picked sim from queuing the same Skate twice.
				return selectable.InteractionQueue.AddAfterCheckingForDuplicates(skateInstance);
			}

			private sealed class Definition : SharedRinkPondTerrainImmediateInteractionDefinition<AskToJoinRink>
			{
				/// <summary>
				/// Offered only to a sim skating on this same target, while room remains and at
				/// least one sim passes IsSimValidToSkateWithActor.
				/// </summary>
				protected override bool SkatableObjectTest(Sim a, ISkatableObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Skate skateInteraction = a.CurrentInteraction as Skate;
					if (skateInteraction == null || skateInteraction.Target != target)
					{
						return false;
					}

					if (target.HasRoomForAnotherSkaterToJoin() == false)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "TooManySkaters"));
						return false;
					}

					return DoesSimExistThatCanJoin(a, target);
				}

				protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "AskToJoinRink");
				}

				/// <summary>
				/// One sim can be chosen from those passing the join rule.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					ISkatableObject skateLocation = GetSkateLocationFromParameters(parameters);
					List<Sim> simsThatCanJoin = GetSimsThatCanJoin((parameters.Actor as Sim), skateLocation);

					NumSelectableRows = 1;
					PopulateSimPicker(ref parameters, out listObjs, out headers, simsThatCanJoin, false);
				}

				/// <summary>
				/// Both helpers walk GetSimsForAskToJoinList, which for a rink is every sim on the
				/// actor's current lot.
				/// </summary>
				private static bool DoesSimExistThatCanJoin(Sim s, ISkatableObject rink)
				{
					foreach (Sim sim in rink.GetSimsForAskToJoinList(s))
					{
						if (IsSimValidToSkateWithActor(s, sim))
						{
							return true;
						}
					}

					return false;
				}

				private static List<Sim> GetSimsThatCanJoin(Sim s, ISkatableObject rink)
				{
					List<Sim> list = null;
					foreach (Sim sim in rink.GetSimsForAskToJoinList(s))
					{
						if (IsSimValidToSkateWithActor(s, sim))
						{
							Lazy.Add(ref list, sim);
						}
					}

					return list;
				}
			}
		}
		#endregion
		#region SkateBackward
		/// <summary>
		/// Toggle offered on the rink or pond that switches a skater using this target between
		/// backward and forward.
		/// </summary>
		public sealed class SkateBackward : ImmediateInteractionGameObjectHit<Sim, GameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : SharedRinkPondTerrainImmediateInteractionDefinition<SkateBackward>
			{
				/// <summary>
				/// The label names the direction the toggle will switch to; a sim that is not
				/// skating gets the base name.
				/// </summary>
				protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
				{
					Skate skateInteraction = actor.CurrentInteraction as Skate;
					if (skateInteraction == null)
					{
						return base.GetInteractionName(actor, target, iop);
					}
					else if (skateInteraction.IsSkatingBackwards())
					{
						return LocalizeString("SkateForward");
					}
					else
					{
						return LocalizeString("SkateBackward");
					}
				}

				protected override bool SkatableObjectTest(Sim a, ISkatableObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if(target.IsActorUsingMe(a) == false)
					{
						return false;
					}

					return SharedSkateBackwardInteractionTest(a, ref greyedOutTooltipCallback);
				}
			}

			public new static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Skate skateInteraction = Actor.CurrentInteraction as Skate;
				if (skateInteraction == null)
				{
					return false;
				}

				if (skateInteraction.IsSkatingBackwards())
				{
					skateInteraction.StopSkatingBackward();
				}
				else
				{
					skateInteraction.TrySkatingBackward();
				}

				return true;
			}
		}

		/// <summary>
		/// The same toggle offered on the skater itself.
		/// </summary>
		private sealed class SoloSkateBackward : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : SoloSimInteractionDefinition<SoloSkateBackward>
			{
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					Skate skateInteraction = actor.CurrentInteraction as Skate;
					if (skateInteraction == null)
					{
						return base.GetInteractionName(actor, target, iop);
					}
					else if (skateInteraction.IsSkatingBackwards())
					{
						return LocalizeString("SkateForward");
					}
					else
					{
						return LocalizeString("SkateBackward");
					}
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a != target)
					{
						return false;
					}

					return SharedSkateBackwardInteractionTest(a, ref greyedOutTooltipCallback);
				}
			}

			public new static readonly ISoloInteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Skate skateInteraction = Actor.CurrentInteraction as Skate;
				if (skateInteraction == null)
				{
					return false;
				}

				if (skateInteraction.IsSkatingBackwards())
				{
					skateInteraction.StopSkatingBackward();
				}
				else
				{
					skateInteraction.TrySkatingBackward();
				}

				return true;
			}
		}
		#endregion
		#region Spin
		/// <summary>
		/// Sets TryingToSpin on the actor's Skate; the travelling callback places the jig and
		/// routes to it.
		/// </summary>
		public sealed class Spin : ImmediateInteractionGameObjectHit<Sim, GameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : SharedRinkPondTerrainImmediateInteractionDefinition<Spin>
			{
				protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
				{
					return LocalizeString("Spin");
				}

				/// <summary>
				/// Requires the actor to be on this rink and CanSingleSpin to pass, a free spin
				/// slot included.
				/// </summary>
				protected override bool SkatableObjectTest(Sim a, ISkatableObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.IsActorUsingMe(a))
					{
						Skate skateInteraction = a.CurrentInteraction as Skate;
						return (skateInteraction != null && skateInteraction.CanSingleSpin(ref greyedOutTooltipCallback));
					}

					return false;
				}
			}

			public new static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// The definition test has already required a running Skate.
			/// </summary>
			protected override bool Run()
			{
				Skate skateInteraction = Actor.CurrentInteraction as Skate;
				skateInteraction.RequestSpin();
				return true;
			}
		}

		private sealed class SoloSpin : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : SoloSimInteractionDefinition<SoloSpin>
			{
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return LocalizeString("Spin");
				}

				/// <summary>
				/// Offered only on the sim itself, and never to occult or ghost sims.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a != target)
					{
						return false;
					}

					if(SimHasAnyOccultOrIsGhost(a))
					{
						return false;
					}

					Skate skateInteraction = a.CurrentInteraction as Skate;
					return (skateInteraction != null && skateInteraction.CanSingleSpin(ref greyedOutTooltipCallback));
				}
			}

			public new static readonly ISoloInteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Skate skateInteraction = Actor.CurrentInteraction as Skate;
				skateInteraction.RequestSpin();
				return true;
			}
		}
		#endregion		
		#region Spin With
		/// <summary>
		/// Pairs the actor, as master, with a skater chosen in the picker.
		/// </summary>
		public sealed class SpinWith : ImmediateInteractionGameObjectHit<Sim, GameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : SharedRinkPondTerrainImmediateInteractionDefinition<SpinWith>
			{
				protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
				{
					return LocalizeString("SpinWith") + Localization.Ellipsis;
				}

				/// <summary>
				/// Needs the actor in plain Skating on this target, not occult, with at least one
				/// other skater and a free spin slot; a lone skater sees a tooltip.
				/// </summary>
				protected override bool SkatableObjectTest(Sim a, ISkatableObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.IsActorUsingMe(a))
					{
						Skate skateInteraction = a.CurrentInteraction as Skate;
						if (skateInteraction == null || target.Skaters == null || target.Skaters.Count == 0)
						{
							return false;
						}

						if (skateInteraction.IsOccultSkater)
						{
							return false;
						}

						if (skateInteraction.IsSkating == false)
						{
							return false;
						}

						if(target.Skaters.Count == 1)
						{
							greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NeedSimToSpinWith"));
							return false;
						}

						return skateInteraction.CanCouplesSpin(true);
					}

					return false;
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					Sim a = parameters.Actor as Sim;

					NumSelectableRows = 1;
					ISkatableObject skateLocation = GetSkateLocationFromParameters(parameters);
					PopulateSimPicker(ref parameters, out listObjs, out headers, GetValidSimsToSpinWith(a, skateLocation), false);
				}

				/// <summary>
				/// Skaters that are instantiated, in plain Skating and neither occult nor ghosts;
				/// null when fewer than two skaters are registered.
				/// </summary>
				private List<Sim> GetValidSimsToSpinWith(Sim actor, ISkatableObject skateLocation)
				{
					List<Sim> validSims = null;

					if (skateLocation.Skaters == null || skateLocation.Skaters.Count < 2)
					{
						return null;
					}

					foreach (KeyValuePair<ulong, Lane> kvp in skateLocation.Skaters)
					{
						Sim s = SimDescription.GetCreatedSim(kvp.Key);
						if (s != null)
						{
							Skate skateInteraction = s.CurrentInteraction as Skate;
							if (skateInteraction != null && skateInteraction.IsSkating == true && SimHasAnyOccultOrIsGhost(s) == false)
							{
								Lazy.Add(ref validSims, s);
							}
						}
					}

					return validSims;
				}
			}

			public new static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Both sims get a request at once: the actor as master, the chosen skater as slave.
			/// </summary>
			protected override bool Run()
			{
				Skate actorSkateInteraction = Actor.CurrentInteraction as Skate;
				Sim otherSim = GetSelectedObject() as Sim;
				Skate otherSimSkateInteration = otherSim.CurrentInteraction as Skate;
				if (otherSimSkateInteration == null)
				{
					return false;
				}

				actorSkateInteraction.RequestCouplesSpin(otherSim, true);
				otherSimSkateInteration.RequestCouplesSpin(Actor, false);

				return true;
			}
		}

		/// <summary>
		/// Social version: both sims must be running Skate on the same target, and only the actor's
		/// side tests for a free spin slot.
		/// </summary>
		private sealed class SpinWithSimToSim : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, SpinWithSimToSim>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString("SpinWithSimToSim", new object[] { target });
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a == target)
					{
						return false;
					}

					if(SimHasAnyOccultOrIsGhost(a) || SimHasAnyOccultOrIsGhost(target))
					{
						return false;
					}

					Skate actorSkateInteraction = a.CurrentInteraction as Skate;
					Skate targetSkateInteraction = target.CurrentInteraction as Skate;
					if (actorSkateInteraction == null || targetSkateInteraction == null)
					{
						return false;
					}

					if (actorSkateInteraction.Target == targetSkateInteraction.Target)
					{
						if (actorSkateInteraction.CanCouplesSpin(true) && targetSkateInteraction.CanCouplesSpin(false))
						{
							return true;
						}
					}

					return false;
				}
			}

			public new static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Skate actorSkateInteraction = Actor.CurrentInteraction as Skate;
				Skate targetSkateInteraction = Target.CurrentInteraction as Skate;
				if (targetSkateInteraction == null)
				{
					return false;
				}

				actorSkateInteraction.RequestCouplesSpin(Target, true);
				targetSkateInteraction.RequestCouplesSpin(Actor, false);

				return true;
			}
		}
		#endregion
		#region Watch Skaters

		
		/// <summary>
		/// Routes to a watch slot, faces the rink and watches until the time limit passes or no
		/// skaters remain. Humans react, group-talk and show speech balloons, while other actors
		/// loop a watch animation and show thought balloons.
		/// </summary>
		public sealed class WatchSkaters : Interaction<Sim, ISkatableObject>
		{
			[Tunable]
			[TunableComment("The various reactions we should randomize between.")]
			private static ReactionTypes[] kReactionsToUse = new ReactionTypes[]
			{
				ReactionTypes.Giggle,
				ReactionTypes.LaughAt,
				ReactionTypes.PointLaugh,
				ReactionTypes.Cheer,
				ReactionTypes.Excited
			};

			[Tunable, TunableComment("The maximum amount of time, in sim minutes, to watch the skaters.")]
			private static float kMaxTimeToWatch = 20f;

			[Tunable, TunableComment("Frequency of displaying thought balloons during group talk in sim minutes.")]
			private static float kTimeBetweenThoughtBalloons = 5f;
			[Tunable, TunableComment("The time, in sim minutes, between each reaction.")]
			private static float kTimeBetweenReactions = 4f;
			[Tunable, TunableComment("The amount of time, in sim minutes, to spend watching one skater before watching a new one.")]
			private static float kTimeToFocusOnASim = 5f;

			[Tunable, TunableComment("The chance of a sim's thought balloon being the sim they are watching during group talk. 0.0 - 1.0")]
			private static float kChanceToShowSimInThoughtBalloon = .25f;

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// The skater featured in balloons; the three timers add elapsed minutes and reset to 0
			/// when their event fires.
			/// </summary>
			private Sim mSimOfInterest;
			private float mTimeUntilNextBalloon;
			private float mTimeUntilNextReaction;
			private float mTimeUntilNextSimOfInterest;

			private sealed class Definition : InteractionDefinition<Sim, ISkatableObject, WatchSkaters>
			{
				protected override bool Test(Sim a, ISkatableObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return SharedCanWatchSkatersTest(a, target);
				}

				protected override string GetInteractionName(Sim actor, ISkatableObject target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "WatchSkatersInteractionName");
				}
			}

			protected override bool Run()
			{
				if (Target.RouteToBestWatchPosition(Actor) == false)
				{
					return false;
				}

				if (Actor.RouteTurnToFace(Target.Position) == false)
				{
					return false;
				}
				Actor.RegisterGroupTalk();
				StandardEntry(false);

				BeginCommodityUpdates();

				// May be null when no skater has a lane yet; balloons then use the generic data.
				mSimOfInterest = GetRandomSkater(Target.Skaters);

				bool success = true;

				// Sims
				if (Actor.IsHuman)
				{
					// Only watch for so long
					success = DoLoop(ExitReason.Default, ManLoopDelegate, null);
				}
				// NPC Fox/Wolf
				else
				{
					EnterStateMachine("WatchNPCAnimal", "Enter", "x");
					AnimateSim("Watch");

					// Only watch for so long
					success = DoLoop(ExitReason.Default, BeastLoopDelegate, null);

					AnimateSim("Exit");
				}

				Actor.UnregisterGroupTalk();
				EndCommodityUpdates(success);
				StandardExit(false);
				return success;
			}

			/// <summary>
			/// Non-human loop: every kTimeBetweenThoughtBalloons minutes a new skater is picked
			/// and, with chance kChanceToShowSimInThoughtBalloon, shown by thumbnail.
			/// </summary>
			private void BeastLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime >= kMaxTimeToWatch || Target.GetTotalNumberOfSkaters() == 0)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				mTimeUntilNextBalloon += loopData.mDeltaTime;

				if(mTimeUntilNextBalloon >= kTimeBetweenThoughtBalloons)
				{
					mTimeUntilNextBalloon = 0;
					mSimOfInterest = GetRandomSkater(Target.Skaters);
					ThoughtBalloonManager.BalloonData data;
					if(mSimOfInterest != null && RandomUtil.RandomChance01(kChanceToShowSimInThoughtBalloon))
					{
						data = new ThoughtBalloonManager.BalloonData(mSimOfInterest.SimDescription.GetThumbnailKey(ThumbnailSize.Medium, 0));
					}
					else
					{
						data = ThoughtBalloonManager.GetBalloonData("WatchSkaters", Actor);
					}
					data.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
					Actor.ThoughtBalloonManager.ShowBalloon(data);
				}
			}

			/// <summary>
			/// Human loop with the same stop rule as the non-human one: the time limit or no
			/// skaters left.
			/// </summary>
			public void ManLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				if (loopData.mLifeTime >= kMaxTimeToWatch || Target.GetTotalNumberOfSkaters() == 0)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}

				float deltaTime = loopData.mDeltaTime;
				mTimeUntilNextBalloon += deltaTime;
				mTimeUntilNextReaction += deltaTime;
				mTimeUntilNextSimOfInterest += deltaTime;

				// A new focus is chosen every kTimeToFocusOnASim minutes, or sooner once the
				// current one has left the rink.
				if (mTimeUntilNextSimOfInterest >= kTimeToFocusOnASim || Target.IsActorUsingMe(mSimOfInterest) == false)
				{
					mTimeUntilNextSimOfInterest = 0;
					mSimOfInterest = GetRandomSkater(Target.Skaters);
				}

				// A due reaction takes the tick; otherwise the sim group-talks, showing a speech
				// balloon every kTimeBetweenThoughtBalloons minutes, or idles when it cannot.
				if (mTimeUntilNextReaction >= kTimeBetweenReactions)
				{
					mTimeUntilNextReaction = 0;
					ReactionTypes reaction = RandomUtil.GetRandomObjectFromList(kReactionsToUse);
					Actor.PlayReaction(reaction, ReactionSpeed.ImmediateWithoutOverlay);
				}
				else
				{
					if (Actor.CanGroupTalk)
					{
						if (mTimeUntilNextBalloon >= kTimeBetweenThoughtBalloons)
						{
							mTimeUntilNextBalloon = 0;
							ThoughtBalloonManager.BalloonData data;
							if (mSimOfInterest != null && RandomUtil.RandomChance01(kChanceToShowSimInThoughtBalloon))
							{
								data = new ThoughtBalloonManager.BalloonData(mSimOfInterest.SimDescription.GetThumbnailKey(ThumbnailSize.Medium, 0));
							}
							else
							{
								data = ThoughtBalloonManager.GetBalloonData("WatchSkaters", Actor);
							}
							data.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
							Actor.ThoughtBalloonManager.ShowBalloon(data);
						}

						Actor.TryGroupTalk();
					}
					else
					{
						Actor.LoopIdle();
					}
				}
			}

			/// <summary>
			/// A random skater that already has a lane, so sims still waiting with Invalid are
			/// skipped; returns the instantiated sim or null.
			/// </summary>
			private Sim GetRandomSkater(Dictionary<ulong, Lane> skaterDictionary)
			{
				if (skaterDictionary == null)
				{
					return null;
				}

				List<ulong> skaters = null;
				foreach (KeyValuePair<ulong, Lane> kvp in skaterDictionary)
				{
					if(kvp.Value != Lane.Invalid)
					{
						Lazy.Add(ref skaters, kvp.Key);
					}
				}

				if (skaters == null || skaters.Count <= 0)
				{
					return null;
				}

				ulong rndSkater = RandomUtil.GetRandomObjectFromList(skaters);
				SimDescription descr = SimDescription.Find(rndSkater);
				if (descr == null)
				{
					return null;
				}

				return descr.CreatedSim;
			}
		}
		#endregion
		#region Change Clockwise / Counterclockwise Interaction

		/// <summary>
		/// Reverses the skating direction and rebuilds the lanes and queues through Reset.
		/// </summary>
		private sealed class ChangeDirection : ImmediateInteraction<Sim, SkatingRink>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, SkatingRink, ChangeDirection>
			{
				/// <summary>
				/// Offered only with no fire on the lot, an actor that is neither a pet nor a
				/// toddler or younger, and a completely empty rink; an occupied rink greys it with
				/// a tooltip.
				/// </summary>
				protected override bool Test(Sim a, SkatingRink target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.LotCurrent.IsFireOnLot())
					{
						return false;
					}

					if (a.IsPet || a.SimDescription.ToddlerOrBelow)
					{
						return false;
					}

					if (target.IsCompletelyEmpty() == false)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("MustBeEmpty"));
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim actor, SkatingRink target, InteractionObjectPair iop)
				{
					// Names the direction the rink will change to.
					return LocalizeString("ChangeDirection", new object[] { LocalizeString(target.mIsClockwise ? "Counterclockwise" : "Clockwise") });
				}
			}

			public new static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Flipped first so that Reset builds the lanes in the new direction.
			/// </summary>
			protected override bool Run()
			{
				Target.mIsClockwise = !Target.mIsClockwise;
				Target.Reset();

				return true;
			}
		}
		#endregion
		#region DEBUG_DrawSkateRink

		private sealed class DEBUG_DrawSkateRink : ImmediateInteraction<Sim, SkatingRink>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, SkatingRink, DEBUG_DrawSkateRink>
			{
				/// <summary>
				/// Offered only while nothing is drawn.
				/// </summary>
				protected override bool Test(Sim a, SkatingRink target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return (target.mDrawObjects == null);
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return "DEBUG_DrawSkateRink";
				}
			}

			public new static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Target.DrawRink();
				return true;
			}
		}

		private sealed class DEBUG_UndrawSkateRink : ImmediateInteraction<Sim, SkatingRink>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, SkatingRink, DEBUG_UndrawSkateRink>
			{
				protected override bool Test(Sim a, SkatingRink target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return (target.mDrawObjects != null);
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return "DEBUG_UndrawSkateRink";
				}
			}

			public new static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// Passed by ref so UndrawRink can null the field, which makes the draw option
				// available again.
				SkatingRink.UndrawRink(ref Target.mDrawObjects);
				return true;
			}
		}
		#endregion
	}
}
