/*
 * Defines a stroller that a teen-or-older sim can keep in inventory and push while carrying a baby
 * or toddler, plus the stroll interactions built on it. GoOnStroll, picked from the object or
 * inventory, asks which child to take and pushes GoOnStrollSocial as a continuation. That social
 * reserves the stroller, builds a long walking route out of segments between randomly chosen lots,
 * and walks it. A per-minute alarm tracks elapsed time and distance, adds a buff and turns the
 * walk home. The Stroller object itself swaps between inventory and the world through StartOverlay
 * and StopOverlay, which drive its animation state machine and the Posture link to the carrying
 * sim.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.SACS;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems.Children;

namespace Sims3.Gameplay.Objects.Vehicles
{
 /// <summary>
 /// Ownership-related interface members mostly return fixed answers, so a stroller is found by lot
 /// and availability rather than by an owner.
 /// </summary>
 public abstract class Stroller : GameObject, IOwnableVehicle, GameObject.IDoNotDuplicateOnClone, INonPurgeableFromNPCInventory, INonMovableToInventoryWhileInUse
 {
 #region Fields
  // Fields
  public static readonly Slot kContainmentSlotBaby = Slots.Hash("Containment_baby");

  public static readonly Slot kContainmentSlotToddler = Slots.Hash("Containment_toddler");

  public static readonly Slot kRoutingSlotAdult = Slots.Hash("Route_adult");

  /// <summary>
  /// Carry posture the stroller is attached to while in the world; set only through the Posture
  /// property so use-list and inventory bookkeeping stay paired.
  /// </summary>
  private CarryingChildPosture mPosture;
  /// <summary>
  /// Records whether the Posture setter put the parent on the use list, so releasing removes only
  /// what it added.
  /// </summary>
  private bool mPostureAddedParentToUseList;
  /// <summary>
  /// Animation state machine; created on first overlay and kept until DisposeStateMachine runs with
  /// mState at None.
  /// </summary>
  private StateMachineClient mSmc;
  /// <summary>
  /// Repeating alarm that updates the Cry parameter while the state machine exists.
  /// </summary>
  private AlarmHandle mMotiveDistressAlarm;
  /// <summary>
  /// Overlay phase; DisposeStateMachine and PlaceAt check it so neither the machine nor the
  /// position is touched mid-animation.
  /// </summary>
  public AnimationState mState;
  private bool mPendingUse;
 #endregion

 #region Public Enums
  public enum AnimationState
  {
   // Fields
   StoppingOverlay = -1,
   None = 0,
   StartingOverlay = 1,
   Routing = 2
  }
 #endregion

 #region Inner Classes
  // Nested Types
  private sealed class GoOnStroll : Interaction<Sim, Stroller>
  {
   // Fields
   public static readonly InteractionDefinition Singleton = new Definition();

   // Methods
   protected override bool Run()
   {
    // Both entry points share one path because the stroller can be used from the world or from a
    // sim's inventory.
    return RunFromInventory();
   }

   protected override bool RunFromInventory()
   {
    Sim toPick;
    if (!InteractionUtil.TryGetSelectedObject(this, out toPick))
    {
     return false;
    }
    // The sim chosen in the picker becomes the target of the social stroll.
    GoOnStrollSocial strollSocial = (GoOnStrollSocial)InteractionUtil.CreateInstance(GetInteractionParameters(), GoOnStrollSocial.Singleton, toPick);
    // The stroll runs as a continuation; its Run reads Stroller, so the field is filled once the
    // push has succeeded.
    if (TryPushAsContinuation(strollSocial))
    {
     strollSocial.Stroller = Target;
     return true;
    }
    return false;
   }

   // Nested Types
   private sealed class Definition : InteractionDefinition<Sim, Stroller, GoOnStroll>
   {
    // Methods
    protected override bool Test(Sim a, Stroller target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
    {
     if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
     {
      return false;
     }
     // Greys out the interaction unless at least one baby or toddler could come along.
     return target.GetValidFollowers(a).Count > 0;
    }

    public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int numSelectableRows)
    {
     // Picker rows come from the same follower list used by Test; numSelectableRows is 1, so one
     // child is chosen.
     PopulateSimPicker(ref parameters, out listObjs, out headers, ((Stroller)parameters.Target).GetValidFollowers(parameters.Actor, out numSelectableRows), false);
    }
   }
  }

  /// <summary>
  /// Walks the actor, pushing the stroller, with the child on a multi-segment route that ends back
  /// where it started.
  /// </summary>
  public sealed class GoOnStrollSocial : SocialInteraction
  {
   // Fields
   public static readonly InteractionDefinition Singleton = new GoOnStrollSocial.Definition();
   public Stroller Stroller;

   [TunableComment("Social STC for this interaction.")]
   [Tunable]
   private static CommodityTypes kRelationshipSTC = CommodityTypes.Friendly;

   [Tunable]
   [TunableComment("STC delta per Sim hour.")]
   private static float kRelationshipDeltaSTC = 50f;

   [TunableComment("LTR delta per Sim hour.")]
   [Tunable]
   private static float kRelationshipDeltaLTR = 8f;

   [Tunable]
   [TunableComment("Commodity output kinds for toddler.")]
   private static CommodityKind[] kToddlerCommodityKinds = new CommodityKind[] { CommodityKind.Social, CommodityKind.Fun, CommodityKind.Energy };

   [TunableComment("Commodity output values (per hour) for toddler.")]
   [Tunable]
   private static float[] kToddlerCommodityDeltas = new float[] { 50f, 50f, 50f };

   [Tunable]
   private static float kMinDistanceToLookForLotToRouteTo = 0f;

   [Tunable]
   private static float kMaxDistanceToLookForLotToRouteTo = 360f;

   [Tunable]
   private static float kPreferredDistanceRoutePerSegment = 40f;

   [Tunable]
   [TunableComment("How much more likely we will choose a lot at the optimal distance over one at the farthest distance.")]
   private static float kLotChoiceRandomnessFactor = 2f;

   [Tunable]
   private static float kTimeToStrollInMinutes = 120f;

   [Tunable]
   private static float kTimeToAddBuffInMinutes = 30f;

   // Nested Types
   sealed class Definition : InteractionDefinition<Sim, Sim, GoOnStrollSocial>
   {
    // Methods
    protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
    {
     // Always passes; availability is gated by GoOnStroll's definition before this is pushed.
     return true;
    }
   }
   // Fields
   private bool mAddedToStrollerUseList;

   /// <summary>
   /// Actor position when the stroll started.
   /// </summary>
   private Vector3 mOriginalPosition;

   /// <summary>
   /// Position at the last alarm tick; Vector3.Zero means no sample yet, so the first tick adds no
   /// distance.
   /// </summary>
   private Vector3 mPreviousPosition;

   /// <summary>
   /// Straight-line distance summed across per-minute samples; Plan adds it to the planned length
   /// when deciding whether the route is long enough.
   /// </summary>
   private float mCompletedLength;

   private Route mActiveRoute;

   /// <summary>
   /// Minutes counted only while the actor is actually using the stroller.
   /// </summary>
   private float mElapsedTime;

   private bool mBuffAdded;

   private List<MotiveDelta> mToddlerMotiveDeltas;

   private bool mRelationshipUpdateActive;

   /// <summary>
   /// Set once the stroll time runs out; Plan then returns any replanned route unchanged.
   /// </summary>
   private bool mGoingHome;

   private AlarmHandle mAlarmHandle;


   // Methods
   public override void PersistPostLoad()
   {
    // The planning callback is a static event, so it is hooked again after loading while a route
    // is still active.
    base.PersistPostLoad();
    if (mActiveRoute != null)
    {
     Route.PostPlanCallback += PostPlanDelegate;
    }
   }

   protected override bool Run()
   {
    // Fails early if the carried child cannot be brought into this interaction.
    if (!ChildUtils.StartInteractionWithCarriedChild(this, "GoOnStroll"))
    {
     return false;
    }
    if (!Stroller.CanBeUsedRightNowBy(Actor))
    {
     return false;
    }

    // Reserve and dress before planning so the stroller stays claimed for the whole walk.
    StandardEntry();
    ReserveStroller();
    Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingOffLot);
    bool succeeded = false;

    mOriginalPosition = Actor.Position;
    // The per-minute alarm starts before routing so time and distance are counted from the first
    // step.
    StartAlarm();

    RequestWalkStyle(Sim.WalkStyle.StrollerWalk);
    // Marks this stroller as preferred so GetStroller returns it for this posture.
    Actor.CarryingChildPosture.PreferredStroller = Stroller;

    mActiveRoute = Plan(null);

    if (mActiveRoute != null)
    {
     // Every later replan of this route goes through PostPlanDelegate, which extends it again.
     Route.PostPlanCallback += PostPlanDelegate;

     BeginCommodityUpdates();
     BeginToddlerCommodityUpdates();
     succeeded = Actor.DoRoute(mActiveRoute);
     // The buff is added paused by the alarm after 30 minutes; unpausing here makes it take effect
     // once the walk is over.
     Target.BuffManager.UnpauseBuff(BuffNames.HadAGoodStroll);
     EndToddlerCommodityUpdates();
     EndCommodityUpdates(succeeded);
    }
    else
    {
     Actor.PlayRouteFailure();
    }

    // Cleanup also releases the reservation; the flag in UnreserveStroller keeps the second call
    // from doing anything.
    UnreserveStroller();
    StandardExit();
    return succeeded;
   }

   /// <summary>
   /// Adds one motive delta per configured kind to the child's current interaction and starts the
   /// relationship gain with the actor; kinds and deltas are paired by index.
   /// </summary>
   private void BeginToddlerCommodityUpdates()
   {
    int count = kToddlerCommodityKinds.Length;
    mToddlerMotiveDeltas = new List<MotiveDelta>(count);
    for (int i = 0; i < count; i++)
    {
     mToddlerMotiveDeltas.Add(Target.CurrentInteraction.AddMotiveDelta(kToddlerCommodityKinds[i], kToddlerCommodityDeltas[i]));
    }
    Target.SocialComponent.AddRelationshipUpdate(Actor, kRelationshipSTC, kRelationshipDeltaSTC, kRelationshipDeltaLTR);
    mRelationshipUpdateActive = true;
   }

   private void EndToddlerCommodityUpdates()
   {
    // Deltas are removed only while the child's interaction is still linked to this one, since
    // they were added to that interaction.
    if (mToddlerMotiveDeltas != null && Target.CurrentInteraction != null && Target.CurrentInteraction.LinkedInteractionInstance == this)
    {
     foreach (MotiveDelta md in mToddlerMotiveDeltas)
     {
      Target.CurrentInteraction.RemoveMotiveDelta(md);
     }
    }
    if (mRelationshipUpdateActive && Target != null && Target.SocialComponent != null)
    {
     Target.SocialComponent.RemoveRelationshipUpdate(Actor);
    }
    // Clearing state makes a second call, as from Cleanup after Run, a no-op.
    mToddlerMotiveDeltas = null;
    mRelationshipUpdateActive = false;
   }

   private void StartAlarm()
   {
    // Guarded so a second call does not stack another repeating alarm.
    if (mAlarmHandle == AlarmHandle.kInvalidHandle)
    {
     // Ticks every sim minute while the actor exists.
     mAlarmHandle = AlarmManager.Global.AddAlarmRepeating(1f, TimeUnit.Minutes, new AlarmTimerCallback(AlarmCallback), 1f, TimeUnit.Minutes, "Learn to Drive Speed Adjustment", AlarmType.DeleteOnReset, Actor);
    }
   }

   private void StopAlarm()
   {
    if (mAlarmHandle != AlarmHandle.kInvalidHandle)
    {
     AlarmManager.Global.RemoveAlarm(mAlarmHandle);
     mAlarmHandle = AlarmHandle.kInvalidHandle;
    }
   }

   private void AlarmCallback()
   {
    if (Actor.CarryingChildPosture == null || Actor.CarryingChildPosture.Stroller == null)
     return;

    // Sends the stroll event in both directions, only while out on a world lot.
    if (Actor.CarryingChildPosture != null && Actor.CarryingChildPosture.Stroller != null && Actor.LotCurrent.IsWorldLot)
    {
     EventTracker.SendEvent(EventTypeId.kWentOnStrollWithUsingStroller, Actor, Target);
     EventTracker.SendEvent(EventTypeId.kWentOnStrollWithUsingStroller, Target, Actor);
    }

    if (Actor.SimRoutingComponent.UsingStroller)
    {
     mElapsedTime += 1;
     // With the defaults, the buff is added on the 31st counted minute and the route home starts
     // on the 121st.
     if (mElapsedTime > kTimeToAddBuffInMinutes && !mBuffAdded)
     {
      mBuffAdded = true;
      Target.BuffManager.AddElementPaused(BuffNames.HadAGoodStroll, Origin.FromStroller);
     }
     if (mElapsedTime > kTimeToStrollInMinutes && !mGoingHome)
     {
      mGoingHome = true;
      // Triggers the route-home handling; with mGoingHome set, Plan returns the replanned route as
      // it is.
      Actor.RoutingComponent.OnBuildBuyExit();
     }
    }
    else if (!Stroller.CanBeUsedRightNowBy(Actor))
    {
     Actor.AddExitReason(ExitReason.CanceledByScript);
    }
    if (mPreviousPosition != Vector3.Zero)
    {
     mCompletedLength += (Actor.Position - mPreviousPosition).Length();
    }
    mPreviousPosition = Actor.Position;
   }

   /// <summary>
   /// Builds a route backwards from its end: the first segment ends at the start point, and each
   /// later segment ends where the previous one begins and is inserted at index 0, until planned
   /// plus walked length exceeds 350; a final segment then starts at the actor (or the existing
   /// route's start) with RouteHome set.
   /// </summary>
   private Route Plan(Route completeRoute)
   {
    // Returns null when the actor cannot route from where it stands, which Run treats as failure.
    if (!Actor.IsPointInLotSafelyRoutable(Actor.LotCurrent, Actor.Position))
    {
     return null;
    }
    TryIdleSleep();
    float completeRouteLength;
    Vector3 startPosition;
    Vector3 startDirection;
    Vector3 inputStartPosition = Vector3.Invalid;
    bool hasCompleteRoute = false;

    if (completeRoute != null)
    {
     hasCompleteRoute = true;
     if (mGoingHome)
     {
      // Once going home, a replanned route is not extended further.
      return completeRoute;
     }
     // When extending an existing route, its remaining length counts toward the total and its
     // start becomes the end of the next segment.
     completeRouteLength = completeRoute.GetDistanceRemaining();
     startPosition = Actor.Position;
     startDirection = Actor.ForwardVector;
     completeRoute.GetPathStartPoint(0, ref startPosition);
     completeRoute.GetPathStartDirection(0, ref startDirection);
     inputStartPosition = startPosition;
    }
    else
    {
     completeRouteLength = 0f;
     startPosition = Actor.Position;
     startDirection = Actor.ForwardVector;
    }
    Route nextRoute;
    RoutePlanResult result;
    bool isFirstSubRoute, isLongEnough;
    do
    {
     nextRoute = Actor.CreateRoute();
     isFirstSubRoute = completeRoute == null;
     // Evaluated before this pass plans, so the loop runs one more pass after the threshold is
     // crossed; that pass plans the closing segment and then exits.
     isLongEnough = mCompletedLength + completeRouteLength > 350f;
     nextRoute.SetOption(Route.RouteOption.DoLineOfSightForSelf, false);
     nextRoute.SetOption(Route.RouteOption.FindWalkablePointOnRoad, false);
     nextRoute.SetOption2(Route.RouteOption2.AccountForPolygonsAndPortals, false);
     if (isLongEnough)
     {
      nextRoute.SetOption(Route.RouteOption.RouteHome, true);
     }
     else if (isFirstSubRoute)
     {
      nextRoute.SetOption(Route.RouteOption.SetPlatformOnLink, true);
     }
     else
     {
      nextRoute.SetOption(Route.RouteOption.SetPlatformOnLink, true);
      nextRoute.SetOption(Route.RouteOption.RouteHome, true);
     }
     if (isFirstSubRoute)
     {
      // The first segment ends within 1 unit of the start point, giving a loop that finishes near
      // where the stroll began.
      RouteDestinations.RadialRangeDestination rrDest = new RouteDestinations.RadialRangeDestination();
      rrDest.mCenterPoint = startPosition;
      rrDest.mFacingPreference = RouteOrientationPreference.None;
      rrDest.mfMinRadius = 0f;
      rrDest.mfMaxRadius = 1f;
      rrDest.mfPreferredRadius = 0f;
      nextRoute.AddDestination(rrDest);
     }
     else
     {
      // Later segments must end exactly at the current chain's start so the joined paths meet.
      RouteDestinations.PointDestination pointDestination = new RouteDestinations.PointDestination();
      pointDestination.mPoint = startPosition;
      pointDestination.mFacingDirection = startDirection;
      nextRoute.AddDestination(pointDestination);
     }
     if (isLongEnough)
     {
      if (hasCompleteRoute && inputStartPosition != Vector3.Invalid)
      {
       // Closing segment starts at the original route's start when extending one, otherwise at the
       // actor.
       result = nextRoute.PlanFromPoint(inputStartPosition);
       startPosition = inputStartPosition;
      }
      else
      {
       result = nextRoute.PlanFromPoint(Actor.Position);
       startPosition = Actor.Position;
      }
     }
     else
     {
      // Middle segments start from a road point near a randomly chosen lot; startPosition is moved
      // there so the next pass ends at it.
      result = PlanFromRandomLot(nextRoute, ref startPosition);
     }
     TryIdleSleep();
     if (!result.Succeeded())
     {
      // Any failed segment abandons the whole plan.
      return null;
     }

     completeRouteLength += nextRoute.GetDistanceRemaining();
     nextRoute.GetPathStartDirection(0, ref startDirection);
     if (completeRoute == null)
     {
      completeRoute = nextRoute;
      // In a do-while, continue jumps to the loop condition, so the first segment is only stored,
      // not merged.
      continue;
     }
     // Prepending keeps the path order correct because segments are planned from the end
     // backwards.
     completeRoute.InsertRouteSubPathsAtIndex(0u, nextRoute);
     completeRoute.AddObjectsToIgnoreForRoute(nextRoute.GetObjectsToIgnoreForRoute());
     nextRoute.TransferCallbacksTo(completeRoute);
     nextRoute.ClearPaths();
    }
    while (!isLongEnough);
    return completeRoute;
   }

   /// <summary>
   /// Gives the simulator a chance to run other tasks during long planning; the actor keeps idling
   /// when this is its own task.
   /// </summary>
   private void TryIdleSleep()
   {
    if (Simulator.CheckYieldingContext(false))
    {
     if (Simulator.CurrentTask == Actor.ObjectId)
     {
      Actor.LoopIdle();
     }
     Simulator.Sleep(0);
    }
   }

   private void PostPlanDelegate(Route r, string routeType, string result)
   {
    // The event fires for every route in the game, so only this stroll's active route is extended.
    if (r != mActiveRoute)
    {
     return;
    }
    Plan(r);
   }

   /// <summary>
   /// Picks lots by weight, tries shuffled road points near each, and returns the first successful
   /// plan with destPoint set to that point; failed lots are removed together with their weight so
   /// indices stay aligned; if all fail, the last failed result, or an empty one, is returned.
   /// </summary>
   private RoutePlanResult PlanFromRandomLot(Route r, ref Vector3 destPoint)
   {
    RoutePlanResult result = new RoutePlanResult();
    List<Lot> allLots;
    List<float> weights;
    GetListOfLotsWeightedByDistanceFrom(destPoint, out allLots, out weights);
    while (allLots.Count > 0)
    {
     Lot l = RandomUtil.GetWeightedRandomObjectFromList(weights, allLots);
     Vector3[] positions;
     Quaternion[] orientations;
     if (World.FindPlacesOnRoad(Actor.Proxy, new ObjectGuid[0], l.Position, FindPlaceOnRoadOption.IsRoute, 10u, 3f, out positions, out orientations))
     {
      List<Vector3> shuffledPositions = new List<Vector3>(positions);
      RandomUtil.RandomizeListOfObjects<Vector3>(shuffledPositions);
      foreach (Vector3 pos in shuffledPositions)
      {
       result = r.PlanFromPoint(pos);
       if (result.Succeeded())
       {
        destPoint = pos;
        return result;
       }
       TryIdleSleep();
      }
     }
     int index = allLots.IndexOf(l);
     allLots.RemoveAt(index);
     weights.RemoveAt(index);
    }
    return result;
   }

   /// <summary>
   /// Weights fall off linearly from the preferred distance. With the defaults, halfDiff is
   /// max(40-0, 360-40) = 320; a lot 40 away weighs 2, one 200 away has diff 160, pct 0.5 and
   /// weight 1, and one near 360 weighs about 0.
   /// </summary>
   private static void GetListOfLotsWeightedByDistanceFrom(Vector3 referencePoint, out List<Lot> lots, out List<float> weights)
   {
    lots = new List<Lot>();
    weights = new List<float>();
    float halfDiff = Math.Max((kPreferredDistanceRoutePerSegment - kMinDistanceToLookForLotToRouteTo), (kMaxDistanceToLookForLotToRouteTo - kPreferredDistanceRoutePerSegment));
    foreach (Lot l in LotManager.AllLots)
    {
     if (l.IsWorldLot)
     {
      continue;
     }
     float distance = (l.Position - referencePoint).Length();
     // Both bounds are exclusive, and world lots are skipped, so only lots strictly between 0 and
     // 360 away are candidates.
     if (distance <= kMinDistanceToLookForLotToRouteTo || distance >= kMaxDistanceToLookForLotToRouteTo)
     {
      continue;
     }
     float weight = 1.0f;
     // A factor of 0 gives every candidate a weight of 1.
     if (kLotChoiceRandomnessFactor != 0.0f)
     {
      float diffFromPreferred = Math.Abs(distance - kPreferredDistanceRoutePerSegment);
      float pctFromPreferred = diffFromPreferred / halfDiff;
      weight = ((1.0f - pctFromPreferred) * kLotChoiceRandomnessFactor);
     }
     lots.Add(l);
     weights.Add(weight);
    }
   }

   /// <summary>
   /// Unsubscribes, releases the stroller and ends updates even when Run exits early or is
   /// interrupted.
   /// </summary>
   public override void Cleanup()
   {
    UnreserveStroller();
    if (mActiveRoute != null)
    {
     mActiveRoute = null;
     Route.PostPlanCallback -= PostPlanDelegate;
    }
    // PreferredStroller is only cleared when StandardEntry ran, since Run sets it after entry.
    if (StandardEntryCalled && Actor != null && Actor.CarryingChildPosture != null)
    {
     Actor.CarryingChildPosture.PreferredStroller = null;
    }
    EndToddlerCommodityUpdates();
    StopAlarm();
    base.Cleanup();
   }

   private void ReserveStroller()
   {
    if (Stroller != null && !mAddedToStrollerUseList)
    {
     Stroller.AddToUseList(Actor);
     mAddedToStrollerUseList = true;
    }
   }

   private void UnreserveStroller()
   {
    if (Stroller != null && mAddedToStrollerUseList)
    {
     // Removed only if still on the use list, as the Posture setter can also have removed the
     // actor.
     if (Stroller.IsActorUsingMe(Actor))
     {
      Stroller.RemoveFromUseList(Actor);
     }
     mAddedToStrollerUseList = false;
    }
   }
  }
 #endregion

 #region Properties
  /// <summary>
  /// Setting releases the old posture before taking the new one; Parent and Child read mPosture, so
  /// the release must run before mPosture changes.
  /// </summary>
  public CarryingChildPosture Posture
  {
   get
   {
    return mPosture;
   }
   private set
   {
    if (mPosture != null)
    {
     if (mPostureAddedParentToUseList)
     {
      RemoveFromUseList(Parent);
      mPostureAddedParentToUseList = false;
     }
     RemoveFromUseList(Child);
     // Leaving the posture sends the stroller back into the parent's inventory.
     Parent.Inventory.ForceAdd(this);
     mPosture.Stroller = null;
    }
    mPosture = value;
    if (mPosture != null)
    {
     mPosture.Stroller = this;
     // The parent may already be on the use list from a stroll reservation; only a membership
     // added here is recorded for removal.
     if (!ActorsUsingMe.Contains(Parent))
     {
      AddToUseList(Parent);
      mPostureAddedParentToUseList = true;
     }
     AddToUseList(Child);
     if (InInventory)
     {
      // An attached stroller is in the world, so it is taken out of whatever inventory holds it.
      ItemComp.InventoryParent.RemoveByForce(this);
     }
    }
   }
  }

  public Sim Parent
  {
   get
   {
    if (Posture == null)
    {
     return null;
    }
    return Posture.Parent;
   }
  }

  public Sim Child
  {
   get
   {
    if (Posture == null)
    {
     return null;
    }
    return Posture.Child;
   }
  }

  /// <summary>
  /// Plain flag exposed for other code; nothing in this class reads it.
  /// </summary>
  public bool PendingUse
  {
   get
   {
    return mPendingUse;
   }
   set
   {
    mPendingUse = value;
   }
  }
 #endregion

 #region Methods
  public override void OnStartup()
  {
   // Makes the stroller a sim inventory item so the interactions below can also run from
   // inventory.
   AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
   AddInteraction(GoOnStroll.Singleton);
   AddInteraction(CarOwnable.VisitLotWith.Singleton);
   AddInteraction(CarOwnable.VisitCommunityLotWith.Singleton);
   AddInteraction(PutInInventory.Singleton);
   AddInventoryInteraction(GoOnStroll.Singleton);
   AddInventoryInteraction(CarOwnable.VisitLotWith.Singleton);
   AddInventoryInteraction(CarOwnable.VisitCommunityLotWith.Singleton);
  }

  protected override void DoReset(ResetInformation resetInformation)
  {
   // Clearing Posture first runs the release logic; mState is reset before DisposeStateMachine so
   // it is not skipped.
   Posture = null;
   base.DoReset(resetInformation);
   mState = AnimationState.None;
   mPostureAddedParentToUseList = false;
   DisposeStateMachine();
  }

  public override void LotChanged(Lot previousLot, int previousLevel, int previousRoomId)
  {
   base.LotChanged(previousLot, previousLevel, previousRoomId);
   // A stroller on a residential or community lot is managed by that lot; on a world lot or with
   // no lot it goes to the global manager.
   World.MoveObjectToObjectManager(ObjectId, LotCurrent != null && !LotCurrent.IsWorldLot ? LotCurrent.LotId : World.GlobalObjectManagerId.Value);
  }

  /// <summary>
  /// Search order: the posture's attached stroller if valid, its preferred stroller, one in the
  /// sim's inventory, one on the given lot, then one on the sim's home lot; returns null if none is
  /// usable.
  /// </summary>
  public static Stroller GetStroller(Sim sim, Lot lot)
  {
   Stroller stroller;
   if (sim.CarryingChildPosture != null)
   {
    stroller = sim.CarryingChildPosture.Stroller;
    if (stroller != null && Sims3.SimIFace.Objects.IsValid(stroller.ObjectId))
    {
     return stroller;
    }
    stroller = sim.CarryingChildPosture.PreferredStroller;
    if (stroller != null && stroller.CanBeUsedRightNowBy(sim))
    {
     return stroller;
    }
   }
   stroller = sim.Inventory.Find<Stroller>();
   if (stroller != null && stroller.CanBeUsedRightNowBy(sim))
   {
    return stroller;
   }
   stroller = GetStrollerOnLot(sim, lot);
   if (stroller != null)
   {
    return stroller;
   }
   Lot lotHome = sim.LotHome ?? sim.VirtualLotHome;
   // Skips searching the same lot twice.
   if (lotHome != lot)
   {
    stroller = GetStrollerOnLot(sim, lotHome);
   }
   return stroller;
  }

  private static Stroller GetStrollerOnLot(Sim sim, Lot lot)
  {
   if (lot != null)
   {
    foreach (Stroller car in lot.GetObjects<Stroller>())
    {
     if (car.CanBeUsedRightNowBy(sim))
     {
      return car;
     }
    }
   }
   return null;
  }

  /// <summary>
  /// A sim may use a stroller when teen or older, it is free or already used by that sim, not on a
  /// hand tool, owned by the sim's home lot, and still a valid object.
  /// </summary>
  private bool CanBeUsedRightNowBy(Sim sim)
  {
   if (!CanBeUsedBy(sim, false))
   {
    return false;
   }
   if (InUse && !ActorsUsingMe.Contains(sim))
   {
    return false;
   }
   if (IsOnHandTool)
   {
    return false;
   }
   if (sim.LotHome != GetOwnerLot())
   {
    return false;
   }
   if (!Sims3.SimIFace.Objects.IsValid(ObjectId))
   {
    return false;
   }
   return true;
  }

  public List<Sim> GetValidFollowers(IActor actor)
  {
   int num;
   return GetValidFollowers(actor, out num);
  }

  /// <summary>
  /// The carried child comes first when in the actor's household; then household babies and
  /// toddlers on the actor's lot that the actor could pick up.
  /// </summary>
  public List<Sim> GetValidFollowers(IActor actor, out int numSelectableRows)
  {
   numSelectableRows = 1;
   List<Sim> valid = new List<Sim>();
   CarryingChildPosture carryingChildPosture = ((Sim)actor).CarryingChildPosture;
   if (carryingChildPosture != null && actor.Household == carryingChildPosture.Child.Household)
   {
    valid.Add(carryingChildPosture.Child);
   }
   foreach (Sim s in actor.LotCurrent.GetSims())
   {
    // Skips the carried child so it is not listed twice.
    if (carryingChildPosture != null && s == carryingChildPosture.Child)
    {
     continue;
    }
    if (actor.Household == s.Household && !s.SimDescription.ChildOrAbove)
    {
     InteractionObjectPair pairToCheck = new InteractionObjectPair(PickUpChild.Singleton, s);
     InteractionInstanceParameters testParams = new InteractionInstanceParameters(pairToCheck, actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
     if (PickUpChild.Definition.CanPickUpBabyOrToddler(ref testParams))
     {
      valid.Add(s);
     }
    }
   }
   return valid;
  }

  /// <summary>
  /// The ignoreCanDrive argument has no effect; only age decides.
  /// </summary>
  public bool CanBeUsedBy(Sim s, bool ignoreCanDrive)
  {
   return s.SimDescription.TeenOrAbove;
  }

  public void Park(Lot targetlot, Sim driver)
  {
   throw new Exception("The method or operation is not implemented.");
  }

  public Lot PreviousLot()
  {
   throw new Exception("The method or operation is not implemented.");
  }

  public bool IsPermittedForNPCUseInCurrentWorld()
  {
   return true;
  }

  public bool IsOwnershipMeaningful(Sim a)
  {
   return false;
  }

  public List<Sim> GetSimsThatGoHomeWithActor(Sim sim)
  {
   return null;
  }

  /// <summary>
  /// Keeps the stroller in the parent's inventory while pushed; the position is only set when no
  /// overlay animation is in progress.
  /// </summary>
  internal void PlaceAt(Vector3 pos, Vector3 fwd, Route r, Sim parent)
  {
   if (InInventory && !parent.Inventory.Contains(this))
   {
    ItemComp.InventoryParent.RemoveByForce(this);
   }
   if (!InInventory)
   {
    parent.Inventory.ForceAdd(this);
   }
   if (mState != AnimationState.None)
   {
    return;
   }
   SetPosition(pos);
   SetForward(fwd);
  }

  /// <summary>
  /// Order matters: Posture is set first so the use lists are filled, the state machine needs all
  /// three actors before entering states, and the stroller is added to the world before the
  /// transition animation plays.
  /// </summary>
  internal void StartOverlay(Sim parent, Sim child)
  {
   Posture = parent.CarryingChildPosture;

   mState = AnimationState.StartingOverlay;
   AcquireStateMachine();
   mSmc.SetActor("x", parent);
   mSmc.SetActor("y", child);
   mSmc.SetActor("stroller", this);
   mSmc.EnterState("x", "Carry");
   mSmc.EnterState("y", "Carry");
   AddToWorld();
   mSmc.RequestState(true, "x", "CarryToStroller");
   mSmc.RequestState(false, "x", "HoldStroller");
   mSmc.RequestState(true, "y", "StrollerIdles");
   // Toddlers are attached to a stroller bone so they follow it; babies stay in the state
   // machine's slot.
   if (child.SimDescription.Toddler)
   {
    Vector3 vector = Vector3.Zero, vector2 = Vector3.UnitY;
    Slots.AttachToBone(child.ObjectId, ObjectId, (uint)Slots.Hash("_ctnm_baby"), false, ref vector, ref vector2, 0f);
   }

   mState = AnimationState.Routing;
  }

  /// <summary>
  /// Reverses StartOverlay: plays the hand-back animation, reattaches a toddler to the parent's
  /// carry slot, removes the stroller from the world and releases the posture.
  /// </summary>
  internal void StopOverlay()
  {
   mState = AnimationState.StoppingOverlay;
   mSmc.RequestState(false, "x", "StrollerToCarry");
   mSmc.RequestState(true, "y", "StrollerToCarry", DriverRequestFlags.DefaultBlocking | DriverRequestFlags.HandleCancelEvents | DriverRequestFlags.ArbWaitOnYield);
   if (Posture.Child.SimDescription.Toddler)
   {
    Slots.AttachToSlot(Posture.Child.ObjectId, Posture.Parent.ObjectId, (uint)ChildUtils.ToddlerCarrySlot, true, false);
   }
   mSmc.RequestState(true, "x", "Carry");
   RemoveFromWorld();
   SetPosition(Vector3.OutOfWorld);
   Posture = null;
   // The state machine is disposed after 5 minutes, and only if mState is None then, so a new
   // overlay started within that time reuses it.
   AddAlarm(5f, TimeUnit.Minutes, DisposeStateMachine, "", AlarmType.DeleteOnReset);
   mState = AnimationState.None;
  }

  /// <summary>
  /// Reuses an existing machine; the distress alarm is started together with it and removed
  /// together with it.
  /// </summary>
  private void AcquireStateMachine()
  {
   if (mSmc == null)
   {
    mSmc = StateMachineClient.Acquire(ObjectId, "Stroller");
    mSmc.UseActorBridgeOrigins = false;
    mMotiveDistressAlarm = AddAlarmRepeating(1f, TimeUnit.Minutes, UpdateMotiveDistress, "Stroller Update Motive Distress", AlarmType.DeleteOnReset);
    UpdateMotiveDistress();
   }
  }

  /// <summary>
  /// Sets Cry when any permanent moodlet on the child has a negative effect value.
  /// </summary>
  private void UpdateMotiveDistress()
  {
   if (mSmc != null && Child != null && Child.BuffManager != null)
   {
    bool lAnyMoodletNegative = false;
    foreach (BuffInstance lBuff in Child.BuffManager.Buffs)
    {
     Buff lBuffMain = lBuff.mBuff;
     if (lBuffMain.PermaMoodlet)
     {
      if (lBuffMain.EffectValue < 0)
      {
       lAnyMoodletNegative = true;
       break;
      }
     }
    }
    mSmc.SetParameter("Cry", lAnyMoodletNegative);
   }
  }

  /// <summary>
  /// Does nothing while an overlay is active, so a delayed alarm cannot tear down a machine in use.
  /// </summary>
  private void DisposeStateMachine()
  {
   if (mState != AnimationState.None)
   {
    return;
   }
   if (mSmc != null)
   {
    mSmc.SetActor("x", null);
    mSmc.SetActor("y", null);
    mSmc.SetActor("stroller", null);
    mSmc.Dispose();
    mSmc = null;
   }
   if (mMotiveDistressAlarm != AlarmHandle.kInvalidHandle)
   {
    RemoveAlarm(mMotiveDistressAlarm);
    mMotiveDistressAlarm = AlarmHandle.kInvalidHandle;
   }
  }
 #endregion
 }
}
