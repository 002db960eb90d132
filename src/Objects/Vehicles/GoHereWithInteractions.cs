/*
 * Coordinates group movement in which a leader Sim walks a route and other Sims gather around a
 * shared meeting point, all tied together by a GoHereWithSituation. The leader interaction
 * collects owner, followers, route, meetup callback, fail behavior and teleport point through
 * setters, builds the situation from them, and then loops until the situation stops. In that loop
 * it routes whenever the situation arms a callback through StartRoute, and otherwise runs other
 * queued interactions. Follower interactions share one base loop: they wait for the situation to
 * start, then route to the meeting point that SetMeetingPoint last stored and report each result
 * through the supplied callback. Followers pause in proportion to their order value before routing
 * and again before releasing.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects.Vehicles;

/// <summary>
/// Leader side of the group move; it owns the situation it creates and exits it either at the end
/// of Run or in Cleanup.
/// </summary>
public class LeaderGoHereWith : TerrainInteraction, ISyncViaGroupId
{
    /// <summary>
    /// Test always passes, so every check on who may lead is left to the code that queues this
    /// interaction; each instance it creates is flagged as part of a go-here situation.
    /// </summary>
    public class Definition : InteractionDefinition<Sim, Terrain, LeaderGoHereWith>
    {
        protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return true;
        }

        protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
        {
            InteractionInstance result = base.CreateInstance(ref parameters);
            result.PartOfGoHereSituation = true;
            return result;
        }
    }

    /// <summary>
    /// Same as Definition, but it also reports no special-case age tests.
    /// </summary>
    public class MovingDefinition : Definition, IOverridesAgeTests
    {
        public SpecialCaseAgeTests GetSpecialCaseAgeTests()
        {
            return SpecialCaseAgeTests.None;
        }
    }

    private Sim mOwner;

    private Route mRouteToFollow;

    private List<Sim> mFollowers;

    private GoHereWithSituation.AtMeetupPointCallback mMeetupPointCallback;

    /// <summary>
    /// Starts as Vector3.Invalid and is handed to the situation unchanged unless
    /// TeleportDestination is set before CreateSituation.
    /// </summary>
    private Vector3 mTeleportDestination = Vector3.Invalid;

    private GoHereWithSituation mSituation;

    public bool Exiting;

    public InteractionInstance NextInteraction;

    public static readonly InteractionDefinition Singleton = new Definition();

    public static readonly InteractionDefinition MovingSingleton = new MovingDefinition();

    /// <summary>
    /// Armed by StartRoute and consumed by the next pass of the Run loop, so each call to
    /// StartRoute produces at most one route attempt.
    /// </summary>
    private GoHereWithSituation.RouteCompleteDelegate mRoutingCallback;

    private GoHereWithSituation.OnFailBehavior mOnFailBehavior;

    public static readonly ExitReason kLeaderCanceledExitReason = ExitReason.CanceledByScript;

    private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_goheregroup");

    public override ThumbnailKey GetIconKey()
    {
        return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Small);
    }

    public GoHereWithSituation Situation => mSituation;

    public GoHereWithSituation.OnFailBehavior OnFailBehavior
    {
        get
        {
            return mOnFailBehavior;
        }
        set
        {
            mOnFailBehavior = value;
        }
    }

    public Vector3 TeleportDestination
    {
        get
        {
            return mTeleportDestination;
        }
        set
        {
            mTeleportDestination = value;
        }
    }

    /// <summary>
    /// Copies the list, so later changes to the caller's list do not reach this interaction or the
    /// situation built from it.
    /// </summary>
    public void SetFollowers(List<Sim> followers)
    {
        mFollowers = new List<Sim>(followers);
    }

    public void SetOwner(Sim owner)
    {
        mOwner = owner;
    }

    public void SetRouteToFollow(Route routeToFollow)
    {
        mRouteToFollow = routeToFollow;
    }

    public void SetMeetupPointCallback(GoHereWithSituation.AtMeetupPointCallback callback)
    {
        mMeetupPointCallback = callback;
    }

    /// <summary>
    /// Reads the owner, followers, route, callback, fail behavior and teleport point as they stand
    /// at this moment, so every setter must run before this call; later setter calls do not reach
    /// an existing situation.
    /// </summary>
    public void CreateSituation()
    {
        mSituation = new GoHereWithSituation(mOwner, Actor, mFollowers, mRouteToFollow, mMeetupPointCallback, mOnFailBehavior, mTeleportDestination);
        mSituation.LeaderInteraction = this;
    }

    /// <summary>
    /// Runs until the situation stops running or Exiting is set; the result is the situation's
    /// Success value read just before it exits.
    /// </summary>
    protected override bool Run()
    {
        // A caller may build the situation early with CreateSituation; otherwise it is built here
        // from whatever the setters stored.
        if (mSituation == null)
        {
            CreateSituation();
        }
        mSituation.Begin();
        _ = Actor.IsHorse;
        while (mSituation.IsRunning && !Exiting)
        {
            // When the leader gets a default exit reason, it is marked failed and removed as a
            // participant, and Run returns false without calling Exit; Cleanup then exits the
            // still-set situation.
            if (Actor.HasExitReason(ExitReason.Default))
            {
                Exiting = true;
                mSituation.AddToFailedSimList(Actor);
                mSituation.NotifyParticipantDeleted(Actor);
                return false;
            }
            if (mRoutingCallback != null)
            {
                // The callback is cleared before routing, so a StartRoute issued while this route
                // runs arms a fresh attempt instead of being lost or repeated.
                GoHereWithSituation.RouteCompleteDelegate routingCallback = mRoutingCallback;
                mRoutingCallback = null;
                ReplaceWalkStyle(mSituation.GetWalkStyleForActor(Actor));
                // The leader follows the situation's RouteToFollow, not mRouteToFollow, and the
                // callback is told whether the route succeeded before any failure handling.
                bool routed = Actor.DoRoute(mSituation.RouteToFollow);
                Actor.LoopIdle();
                routingCallback(Actor, routed);
                if (!routed)
                {
                    // A failed route adds RouteFailed, and continue skips interaction handling for
                    // this pass.
                    Actor.AddExitReason(ExitReason.RouteFailed);
                    continue;
                }
            }
            // Takes turns between fetching and running: one pass peeks at the queue after
            // yielding, and the next pass runs what it kept, so routing checks happen between the
            // two.
            if (NextInteraction == null)
            {
                Simulator.Sleep(0u);
                NextInteraction = Actor.InteractionQueue.GetNextInteraction();
                // An interaction from the same group is always kept; an outside one is dropped
                // only when the situation asks for it.
                if (NextInteraction != null && NextInteraction.GroupId != GroupId && mSituation.ShouldNullNextInteraction(Actor, NextInteraction))
                {
                    NextInteraction = null;
                }
            }
            else
            {
                InteractionInstance nextInteraction = NextInteraction;
                NextInteraction = null;
                // The field is cleared before the interaction runs, so anything stored into
                // NextInteraction during that run is handled on a later pass.
                GoHereWithSituation.RunInteraction(nextInteraction, Actor);
            }
        }
        bool success = mSituation.Success;
        mSituation.Exit();
        // Clearing the field after Exit keeps Cleanup from exiting the same situation a second
        // time.
        mSituation = null;
        return success;
    }

    /// <summary>
    /// Exits the situation when Run left it set, for example after an early return or a cancel.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();
        if (mSituation != null)
        {
            mSituation.Exit();
            mSituation = null;
        }
    }

    internal void StartRoute(GoHereWithSituation.RouteCompleteDelegate callback)
    {
        mRoutingCallback = callback;
    }
}
/// <summary>
/// Shared follower loop; subclasses supply only the situation through Parent, and each instance
/// waits for a callback from SetMeetingPoint before it routes.
/// </summary>
public abstract class GoHereWithHoldingInteraction : TerrainInteraction, ISyncViaGroupId, ITransitionForcesGetOutIntoWater
{
    public bool Exiting;

    public InteractionInstance NextInteraction;

    protected GoHereWithSituation.RouteCompleteDelegate mRoutingCallback;

    /// <summary>
    /// Vector3.Invalid marks "no point"; Run resets it to Invalid once it has taken a point, so
    /// every meeting point is used at most once.
    /// </summary>
    protected Vector3 mMeetingPoint;

    protected Vector3 mMeetUpCone;

    protected bool mSnapToSidewalk;

    protected bool mbUseRadius;

    /// <summary>
    /// Scales both random pauses in Run: with order 0 the follower leaves at once, and with order 2
    /// it waits twice as long as with order 1.
    /// </summary>
    protected float mOrder;

    protected bool mUseHoverTrain;

    protected ObjectGuid mMeetupHoverStationId;

    protected abstract GoHereWithSituation Parent { get; }

    public override void Init(ref InteractionInstanceParameters parameters)
    {
        base.Init(ref parameters);
        // The follower's Destination is taken from the leader's target position, so Parent must
        // already have a LeaderInteraction when Init runs.
        Destination = Parent.LeaderInteraction.GetTargetPosition();
    }

    /// <summary>
    /// Returns the original point unchanged unless the point lies on the other side of a nearby
    /// road from the actor and a road spot mirrored to the actor's side is found close enough to
    /// the road.
    /// </summary>
    protected Vector3 SnapToSidewalk(Vector3 originalPoint)
    {
        Vector3 result = originalPoint;
        Vector3 roadPoint = Vector3.Empty;
        Quaternion rotation = Quaternion.Identity;
        if (!World.FindPlaceOnRoad(Actor.Proxy, originalPoint, 0u, ref roadPoint, ref rotation))
        {
            return result;
        }
        Matrix44 matrix = rotation.ToMatrix();
        Vector3 side = matrix.at.V3;
        // Turns the road's forward axis a quarter turn in the XZ plane, from (x, z) to (z, -x),
        // giving a sideways axis across the road.
        side.Set(side.z, side.y, 0f - side.x);
        Vector3 toRoad = roadPoint - originalPoint;
        Vector3 actorToRoad = roadPoint - Actor.Position;
        // The sign of each dot product with the sideways axis shows which side of the road the
        // actor and the point lie on; both equal to zero count as the same side.
        bool actorSide = actorToRoad.x * side.x + actorToRoad.z * side.z >= 0f;
        bool pointSide = toRoad.x * side.x + toRoad.z * side.z >= 0f;
        Vector3 oppositePoint = Vector3.Empty;
        if (actorSide != pointSide)
        {
            // Mirrors the meeting point through the road point to the actor's side. toRoad runs
            // from the original point to the road, so a point 3 m short of the road ends up 3 m
            // past it (6 m from the original point along the same line).
            oppositePoint = roadPoint + toRoad;
            if (!World.FindPlaceOnRoad(Actor.Proxy, oppositePoint, 4u, ref oppositePoint, ref rotation))
            {
                return result;
            }
            toRoad = roadPoint - oppositePoint;
            // The mirrored spot is accepted only if it lies within Vehicle.kPrePutInDistance of
            // the first road point; the comparison uses squared lengths, so no square root is
            // taken.
            if (toRoad.LengthSqr() < Vehicle.kPrePutInDistance * Vehicle.kPrePutInDistance)
            {
                result = oppositePoint;
            }
        }
        return result;
    }

    /// <summary>
    /// Adds one radial destination around the meeting point, limited to a cone of the given angle,
    /// and returns the preferred spacing that was set on it.
    /// </summary>
    protected float AddRouteDest(Route r, ref Vector3 coneDir, ref Vector3 meetingPoint, float spacing, float angle)
    {
        int extraFollowers = 0;
        // Counts the leader plus followers beyond kLargeNumberOfFollowers; for example, a group
        // two over that count gives extraFollowers 2, and the maximum radius grows by two radius
        // increments.
        if (Parent.Followers.Count + 1 > GoHereWithSituation.kLargeNumberOfFollowers)
        {
            extraFollowers = Parent.Followers.Count + 1 - GoHereWithSituation.kLargeNumberOfFollowers;
        }
        bool boatWillBeUsed = Parent.BoatWillBeUsed;
        RouteDestinations.RadialRangeDestination destination = new RouteDestinations.RadialRangeDestination();
        destination.mCenterPoint = meetingPoint;
        destination.mConeVector = coneDir;
        destination.mfConeAngle = MathUtils.Degree2Radian(angle);
        destination.mfMinRadius = GoHereWithSituation.MinFollowerRadius;
        float maxRadius = GoHereWithSituation.MaxFollowerRadius + (float)extraFollowers * GoHereWithSituation.kMaxFollowerRadiusIncreasePerFollowerOverLarge;
        if (boatWillBeUsed)
        {
            // With a boat, the ring is 1.5 times wider, which matches the 2.25 factor on the
            // squared radius that Run uses to skip routing near the meeting point.
            maxRadius *= 1.5f;
        }
        destination.mfMaxRadius = maxRadius;
        destination.mfPreferredSpacing = spacing;
        destination.mFacingPreference = RouteOrientationPreference.Backwards;
        if (!boatWillBeUsed)
        {
            // The random weight grows with each extra follower but is capped at 1, and the weight
            // on index 2 gets whatever remains, so the two weights always add up to 1.
            float randomWeight = Math.Min(1f, GoHereWithSituation.kFollowerRandomWeighting + GoHereWithSituation.kRandomnessIncreasePerFollowerOverLarge * (float)extraFollowers);
            destination.ScoreFunctionWeights[2u] = 1f - randomWeight;
            destination.ScoreFunctionWeights[0u] = 0f;
            destination.ScoreFunctionWeights[6u] = randomWeight;
        }
        r.AddDestination(destination);
        return destination.mfPreferredSpacing;
    }

    /// <summary>
    /// Sends the route to the station's enter end slot and ignores the station's enter footprint;
    /// nothing is added when the id does not resolve to an IHoverTrainStation.
    /// </summary>
    protected void AddRouteDestForHoverTrainFollowers(Route r, ObjectGuid hoverStationId, uint ageGenderSpecies, ref Vector3 meetingPoint)
    {
        IHoverTrainStation hoverTrainStation = GameObject.GetObject(hoverStationId) as IHoverTrainStation;
        if (hoverTrainStation == null)
        {
            return;
        }
        SlotArrayDestination slotArrayDestination = new SlotArrayDestination();
        slotArrayDestination.mTargetObject = hoverTrainStation;
        slotArrayDestination.mAgeGenderSpecies = ageGenderSpecies;
        slotArrayDestination.mbOffsetForPortalsByAGS = false;
        slotArrayDestination.mSlotTargets = new SlotArrayDestination.SlotTarget[1];
        slotArrayDestination.mSlotTargets[0] = new SlotArrayDestination.SlotTarget();
        slotArrayDestination.mSlotTargets[0].mSlot = hoverTrainStation.RouteEnterEndSlot;
        r.AddDestination(slotArrayDestination);
        if (hoverTrainStation.RoutingSlotEnterFootprint != null)
        {
            r.AddObjectToIgnoreForRoute(hoverTrainStation.RoutingSlotEnterFootprint.ObjectId);
        }
    }

    public override string GetInteractionName()
    {
        // FollowerInteractionName is a delegate on the situation, invoked when it is set.
        if (Parent != null && Parent.FollowerInteractionName != null)
        {
            return Parent.FollowerInteractionName();
        }
        return base.GetInteractionName();
    }

    protected override bool Run()
    {
        // Sets this interaction's priority to -1 and then announces the change through
        // OnPriorityChanged.
        mPriority.Value = -1f;
        OnPriorityChanged();
        GoHereWithSituation parent = Parent;
        if (parent == null)
        {
            return false;
        }
        DateAndTime startTime = SimClock.CurrentTime();
        // A follower waits for the situation to start for at most MintuesToStart sim minutes; a
        // timeout or an exit reason marks it failed and ends the interaction.
        while (!parent.HasStarted && !Exiting)
        {
            if (Actor.HasExitReason(Parent.FollowerExitReasons))
            {
                parent.AddToFailedSimList(Actor);
                parent.NotifyParticipantDeleted(Actor);
                return false;
            }
            Simulator.Sleep(0u);
            if (SimClock.ElapsedTime(TimeUnit.Minutes, startTime) >= GoHereWithSituation.MintuesToStart)
            {
                parent.AddToFailedSimList(Actor);
                parent.NotifyParticipantDeleted(Actor);
                return false;
            }
        }
        GroupingSituation groupingSituation = Actor.GetSituationOfType<GroupingSituation>();
        bool isHorse = Actor.IsHorse;
        while (parent.IsRunning && !Exiting)
        {
            Sim leader = parent.Leader;
            if (Actor.HasExitReason(Parent.FollowerExitReasons))
            {
                // When the follower is grouped with the leader, its cancellation also cancels the
                // leader through CancelExternal.
                if (groupingSituation != null && leader != null && groupingSituation.IsSimInGroup(leader))
                {
                    leader.AddExitReason(ExitReason.CancelExternal);
                }
                Exiting = true;
                parent.AddToFailedSimList(Actor);
                parent.NotifyParticipantDeleted(Actor);
                return false;
            }
            if (mRoutingCallback != null)
            {
                GoHereWithSituation.RouteCompleteDelegate routingCallback = mRoutingCallback;
                mRoutingCallback = null;
                // An invalid meeting point is reported as a failed route at once, without any
                // pause or routing.
                if (mMeetingPoint == Vector3.Invalid)
                {
                    routingCallback(Actor, false);
                }
                else
                {
                    DateAndTime pauseStart = SimClock.CurrentTime();
                    float pauseSeconds = RandomUtil.GetFloat(GoHereWithSituation.kSecondsToPauseBeforeRoutingMin, GoHereWithSituation.kSecondsToPauseBeforeRoutingMax);
                    pauseSeconds *= mOrder;
                    while (SimClock.ElapsedTime(TimeUnit.Seconds, pauseStart) < pauseSeconds)
                    {
                        Simulator.Sleep(0u);
                    }
                    Vector3 meetingPoint = mMeetingPoint;
                    Vector3 coneDir = mMeetUpCone;
                    coneDir.Set(0f - coneDir.x, coneDir.y, 0f - coneDir.z);
                    bool snapToSidewalk = mSnapToSidewalk;
                    // The point, cone and snap flag are copied into locals and the field is
                    // cleared first, so a SetMeetingPoint call during the attempt stores a new
                    // point for a later pass.
                    mMeetingPoint = Vector3.Invalid;
                    bool routed = false;
                    int attempts = 0;
                    LotLocation lot = default(LotLocation);
                    // The valid room comes from the meeting point before it is snapped to a
                    // sidewalk, so the route stays limited to that room.
                    ulong lotLocation = World.GetLotLocation(meetingPoint, ref lot);
                    int[] validRooms = new int[1] { lot.mRoom };
                    float spacing = 0.3f;
                    if (snapToSidewalk)
                    {
                        meetingPoint = SnapToSidewalk(meetingPoint);
                    }
                    // Tries up to NumberOfTimesToRoute times, and gives up early if the situation
                    // stops, Exiting is set or a default exit reason appears.
                    while (!routed && attempts < GoHereWithSituation.NumberOfTimesToRoute && parent.IsRunning && !Exiting && !Actor.HasExitReason(ExitReason.Default))
                    {
                        attempts++;
                        if (!mbUseRadius)
                        {
                            routed = Actor.RouteToPoint(meetingPoint);
                        }
                        else
                        {
                            bool needsRoute = true;
                            if (parent.BoatWillBeUsed)
                            {
                                // Equals (1.5 × MaxFollowerRadius)², so a follower already inside
                                // the widened boat ring counts as arrived without routing.
                                float boatRadiusSqr = GoHereWithSituation.MaxFollowerRadius * GoHereWithSituation.MaxFollowerRadius * 2.25f;
                                if ((Actor.Position - meetingPoint).LengthSqr() < boatRadiusSqr)
                                {
                                    needsRoute = false;
                                    routed = true;
                                }
                            }
                            if (needsRoute)
                            {
                                Route route = Actor.CreateRoute();
                                // Follower-route mode is used unless the actor is a horse or
                                // sidewalk snapping is on.
                                route.SetOption(Route.RouteOption.IsFollowerRoute, !isHorse && !snapToSidewalk);
                                if (parent.HasFlag(GoHereWithSituation.GoHereWithSituationFlags.HorseUseHorseLane))
                                {
                                    route.SetOption(Route.RouteOption.HorseIsOnLot, false);
                                }
                                route.SetValidRooms(lotLocation, validRooms);
                                Vector3 coneVector = coneDir;
                                bool largeGroup = parent.Followers.Count + 1 >= GoHereWithSituation.kLargeNumberOfFollowers;
                                // A follower inside a hover train station waits while the leader
                                // is still routing and inside a rabbit hole, then leaves the
                                // station before its own route is planned.
                                if (Actor.RabbitHoleCurrent != null && Actor.RabbitHoleCurrent is IHoverTrainStation)
                                {
                                    while (leader.IsRouting && leader.RabbitHoleCurrent != null)
                                    {
                                        Simulator.Sleep(0u);
                                    }
                                    RabbitHole rabbitHoleCurrent = Actor.RabbitHoleCurrent;
                                    Parent.StandingOutsideRabbitHole = false;
                                    rabbitHoleCurrent.ExitRabbitHoleAndRouteAway(Actor);
                                }
                                // Boat groups, large groups and horses get one full circle around
                                // the point unless sidewalk snapping is on; everyone else gets two
                                // arcs on opposite sides.
                                if ((parent.BoatWillBeUsed || largeGroup || Actor.IsHorse) && !snapToSidewalk)
                                {
                                    spacing = AddRouteDest(route, ref coneVector, ref meetingPoint, spacing, 360f);
                                }
                                else
                                {
                                    // Turns the cone a quarter turn for one side arc, and the next
                                    // step reverses it for the other; for example, a cone of (0,
                                    // 0, 1) becomes (1, 0, 0) and then (-1, 0, 0).
                                    coneVector.Set(coneVector.z, coneVector.y, 0f - coneVector.x);
                                    AddRouteDest(route, ref coneVector, ref meetingPoint, spacing, GoHereWithSituation.kFollowerArcDegs);
                                    coneVector.Set(0f - coneVector.x, coneVector.y, 0f - coneVector.z);
                                    spacing = AddRouteDest(route, ref coneVector, ref meetingPoint, spacing, GoHereWithSituation.kFollowerArcDegs);
                                }
                                route.SetOption(Route.RouteOption.DoLineOfSight, true);
                                route.SetOption(Route.RouteOption.BlockDestIfGoalLotDoesntMatch, true);
                                route.SetOption(Route.RouteOption.PadDestinationByMotive, true);
                                // When the leader's head interaction is SwimHereWith, the room
                                // limit set above is cleared and the route may extend outside the
                                // lot and use passages.
                                if (leader != null && leader.InteractionQueue.GetHeadInteraction() is SwimHereWith)
                                {
                                    route.SetValidRooms(0uL, null);
                                    route.SetOption(Route.RouteOption.RouteExtendsOutsideLot, true);
                                    route.SetOption2(Route.RouteOption2.GoingOutdoors, false);
                                    route.SetOption(Route.RouteOption.PassageAndExit, true);
                                    route.SetOption(Route.RouteOption.PadDestinationByMotive, true);
                                }
                                route.DoRouteFail = false;
                                // The route is planned before walk styles are chosen, because the
                                // adjusted walk style is computed from the planned route.
                                route.Plan();
                                if (parent.mWalkStyleOverride == default(Sim.WalkStyle))
                                {
                                    if (parent.Leader != null && Actor != parent.Leader)
                                    {
                                        Sim.WalkStyle leaderWalkStyle = parent.Leader.SimWalkStyle;
                                        SimWalkStyleRules simWalkStyleRules = new SimWalkStyleRules(Actor);
                                        Sim.WalkStyle adjustedWalkStyleForRoute = simWalkStyleRules.GetAdjustedWalkStyleForRoute(route);
                                        // The follower adopts the leader's walk style only when
                                        // both styles are below Walk in enum order and the
                                        // leader's is lower than the follower's own.
                                        if (adjustedWalkStyleForRoute < Sim.WalkStyle.Walk && leaderWalkStyle < Sim.WalkStyle.Walk && leaderWalkStyle < adjustedWalkStyleForRoute)
                                        {
                                            RequestWalkStyle(leaderWalkStyle);
                                        }
                                    }
                                }
                                else
                                {
                                    RequestWalkStyle(parent.GetWalkStyleForActor(Actor));
                                }
                                routed = Actor.DoRoute(route);
                            }
                            // Walk-style requests are cleared after every attempt, so a style
                            // requested for one attempt does not carry over to the next.
                            ClearRequestedWalkStyles();
                            if (!routed)
                            {
                                // RouteFailed is removed so that a failed attempt does not end the
                                // interaction through the exit checks while retries remain.
                                Actor.RemoveExitReason(ExitReason.RouteFailed);
                                Vector3 offset = Actor.Position - meetingPoint;
                                int extraFollowers = 0;
                                if (Parent.Followers.Count + 1 > GoHereWithSituation.kLargeNumberOfFollowers)
                                {
                                    extraFollowers = Parent.Followers.Count + 1 - GoHereWithSituation.kLargeNumberOfFollowers;
                                }
                                // A follower already within the (possibly widened) follower radius
                                // counts as arrived even though its route failed.
                                if (offset.Length() <= GoHereWithSituation.MaxFollowerRadius + (float)extraFollowers * GoHereWithSituation.kMaxFollowerRadiusIncreasePerFollowerOverLarge)
                                {
                                    routed = true;
                                }
                                else
                                {
                                    // Picks a random horizontal direction, each component of size
                                    // 0.01 to 1 with a random sign, and shifts the point by 1.5 ×
                                    // spacing along it; with the starting spacing of 0.3, that is
                                    // 0.45 m.
                                    Vector3 jitter = default(Vector3);
                                    jitter.y = 0f;
                                    jitter.x = RandomUtil.GetFloat(0.01f, 1f);
                                    jitter.z = RandomUtil.GetFloat(0.01f, 1f);
                                    if (RandomUtil.CoinFlip())
                                    {
                                        jitter.x = 0f - jitter.x;
                                    }
                                    if (RandomUtil.CoinFlip())
                                    {
                                        jitter.z = 0f - jitter.z;
                                    }
                                    jitter.Normalize();
                                    meetingPoint += jitter * (1.5f * spacing);
                                }
                            }
                        }
                        Actor.LoopIdle();
                        if (routed)
                        {
                            break;
                        }
                    }
                    // The callback gets the final result after all attempts; a failure adds
                    // RouteFailed and skips interaction handling for this pass.
                    routingCallback(Actor, routed);
                    if (!routed)
                    {
                        Actor.AddExitReason(ExitReason.RouteFailed);
                        continue;
                    }
                }
            }
            if (NextInteraction == null)
            {
                Actor.LoopIdle();
                Simulator.Sleep(0u);
                NextInteraction = Actor.InteractionQueue.GetNextInteraction();
                // An interaction is kept when it is from the same group or the situation does not
                // ask to drop it, except that other go-here leader or follower interactions are
                // always dropped.
                if (NextInteraction == null || NextInteraction.GroupId == GroupId || !parent.ShouldNullNextInteraction(Actor, NextInteraction))
                {
                    if (NextInteraction is LeaderGoHereWith || NextInteraction is GoHereWithHoldingInteraction)
                    {
                        NextInteraction = null;
                    }
                    continue;
                }
                NextInteraction = null;
            }
            else
            {
                InteractionInstance nextInteraction = NextInteraction;
                NextInteraction = null;
                GoHereWithSituation.RunInteraction(nextInteraction, Actor);
            }
        }
        // Followers are released one after another, with the random pause scaled by mOrder as
        // before routing.
        DateAndTime releaseStart = SimClock.CurrentTime();
        float releaseSeconds = RandomUtil.GetFloat(GoHereWithSituation.kSecondsToPauseBeforeReleasingMin, GoHereWithSituation.kSecondsToPauseBeforeReleasingMax);
        releaseSeconds *= mOrder;
        while (SimClock.ElapsedTime(TimeUnit.Seconds, releaseStart) < releaseSeconds)
        {
            Simulator.Sleep(0u);
        }
        // Only NPC followers of a successful move are pushed to get off a horse.
        if (parent.Success && Actor.IsNPC)
        {
            PushActorToDismountHorse();
        }
        return parent.Success;
    }

    /// <summary>
    /// Storing a non-null callback arms one routing attempt on the next pass of Run; the hover
    /// train values are only stored here.
    /// </summary>
    internal void SetMeetingPoint(Vector3 meetUpPoint, Vector3 meetUpCone, bool useRadius, bool snapToSidewalk, float order, bool useHoverTrain, ObjectGuid hoverStationId, GoHereWithSituation.RouteCompleteDelegate callback)
    {
        mSnapToSidewalk = snapToSidewalk;
        mMeetUpCone = meetUpCone;
        mMeetingPoint = meetUpPoint;
        mRoutingCallback = callback;
        mbUseRadius = useRadius;
        mOrder = order;
        mUseHoverTrain = useHoverTrain;
        mMeetupHoverStationId = hoverStationId;
    }

    /// <summary>
    /// A mounted actor ties up at the nearest hitching post with a free part on its current lot, or
    /// just dismounts when there is none; the interaction is pushed as a continuation at forced
    /// priority.
    /// </summary>
    private void PushActorToDismountHorse()
    {
        if (!Actor.IsInRidingPosture)
        {
            return;
        }
        IHitchingPost freeHitchingPost = GetFreeHitchingPost();
        InteractionDefinition interactionDefinition;
        IGameObject target;
        if (freeHitchingPost == null)
        {
            interactionDefinition = Sim.Dismount.Singleton;
            target = Actor.Posture.Container;
        }
        else
        {
            interactionDefinition = freeHitchingPost.GetTieUpMountedDefinition();
            target = freeHitchingPost;
        }
        Actor.InteractionQueue.PushAsContinuation(interactionDefinition.CreateInstance(target, Actor, Actor.ForcePushPriority(), Autonomous, CancellableByPlayer), true);
    }

    private IHitchingPost GetFreeHitchingPost()
    {
        List<IHitchingPost> list = new List<IHitchingPost>();
        foreach (IHitchingPost post in Actor.LotCurrent.GetObjects<IHitchingPost>())
        {
            if (post.PartComponent.HasEmptyParts())
            {
                list.Add(post);
            }
        }
        if (list.Count == 0)
        {
            return null;
        }
        // Sorted by squared distance to the actor, nearest first; posts at equal distance compare
        // as equal.
        list.Sort(SortByDistanceToActor);
        return list[0];
    }

    private int SortByDistanceToActor(IHitchingPost post1, IHitchingPost post2)
    {
        Vector3 position = Actor.Position;
        float distance1 = (post1.Position - position).LengthSqr();
        float distance2 = (post2.Position - position).LengthSqr();
        if (distance1 < distance2)
        {
            return -1;
        }
        if (distance1 > distance2)
        {
            return 1;
        }
        return 0;
    }
}
/// <summary>
/// Plain follower; its situation comes from the Definition instance that created it.
/// </summary>
public class FollowerMeetUpAtPoint : GoHereWithHoldingInteraction
{
    public class Definition : InteractionDefinition<Sim, Terrain, FollowerMeetUpAtPoint>, IOverridesAgeTests
    {
        public GoHereWithSituation ParentSituation;

        private Definition()
        {
        }

        public Definition(GoHereWithSituation parent)
        {
            ParentSituation = parent;
        }

        public SpecialCaseAgeTests GetSpecialCaseAgeTests()
        {
            return SpecialCaseAgeTests.None;
        }

        protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return true;
        }
    }

    /// <summary>
    /// The cast assumes the instance came from this Definition, and fails for any other definition
    /// type.
    /// </summary>
    protected override GoHereWithSituation Parent => ((Definition)InteractionDefinition).ParentSituation;

    private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_gohere");

    public override ThumbnailKey GetIconKey()
    {
        return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Small);
    }

    /// <summary>
    /// Falls back in this order: the Destination from Init, the stored meeting point, the
    /// destination of the situation's route, and then the base lot.
    /// </summary>
    public override Lot GetTargetLot()
    {
        if (Destination != Vector3.Origin)
        {
            return base.GetTargetLot();
        }
        if (mMeetingPoint != Vector3.Invalid)
        {
            return LotManager.GetLotAtPoint(mMeetingPoint);
        }
        if (Parent != null)
        {
            Route routeToFollow = Parent.RouteToFollow;
            if (routeToFollow != null)
            {
                return LotManager.GetLotAtPoint(routeToFollow.GetDestPoint());
            }
        }
        return base.GetTargetLot();
    }
}
/// <summary>
/// Follower variant that, once running, records itself on the situation as OwnerInteraction and
/// then runs the shared follower loop.
/// </summary>
public class SlaveLeaderGoHereWith : GoHereWithHoldingInteraction
{
    [DoesntRequireTuning]
    public class Definition : InteractionDefinition<Sim, Terrain, SlaveLeaderGoHereWith>
    {
        public GoHereWithSituation ParentSituation;

        private Definition()
        {
        }

        public Definition(GoHereWithSituation parent)
        {
            ParentSituation = parent;
        }

        protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
        {
            InteractionInstance result = base.CreateInstance(ref parameters);
            result.PartOfGoHereSituation = true;
            return result;
        }

        protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return true;
        }

        protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
        {
            // The name is a fixed string and is not localized.
            return "Go Here With Owner";
        }
    }

    protected override GoHereWithSituation Parent => ((Definition)InteractionDefinition).ParentSituation;

    protected override bool Run()
    {
        GoHereWithSituation parent = Parent;
        if (parent == null)
        {
            return false;
        }
        // Registered before the loop starts, so the situation can reach this interaction during
        // the whole run.
        parent.OwnerInteraction = this;
        return base.Run();
    }
}
