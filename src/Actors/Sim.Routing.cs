/*
 * Gives a sim its movement layer. Most routing calls pass straight to the sim's routing component,
 * while facing, cone and wander routes are built here with CreateRoute, planned and run through
 * DoRoute. Route failures are rate-limited per sim hour by a counter and a window start that
 * CheckAndUpdatePlayRouteFailFrequency rolls over, and only failures that pass this check show a
 * thought balloon and a shrug. Going home queues a GoHome interaction, sometimes after reserving a
 * car or boat, which is released if queuing fails in fail mode. Vehicle lookups search the
 * preferred vehicle, the lot and the inventory, and can mark the chosen vehicle as pending use and
 * reserve it for this sim.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Actors
{
    // How the sim gets about: routes through its SimRoutingComponent, route failures, going
    // home and the vehicles it owns or has reserved.
    public partial class Sim
    {
        /// <summary>
        /// Of these door distances, FindRoutablePointInsideNearFrontDoor reads
        /// MinDistanceFromDoorWhenGoingInside to decide how far from the front door it places the
        /// sim.
        /// </summary>
        public static float MinDistanceFromDoorWhenVisiting = 2f;
        public static float MaxDistanceFromDoorWhenVisiting = 5f;
        public static float MinDistanceFromDoorWhenGoingInside = 0.5f;
        public static float MaxDistanceFromDoorWhenGoingInside = 2f;
        public static float MinDistanceFromDoorWhenGoingIntoYard = 1f;
        public static float MaxDistanceFromDoorWhenGoingIntoYard = 4f;
        public static float MinStandBackFromDoorDistance = 1f;
        public static float MaxStandBackFromDoorDistance = 2.5f;
        public static float kPortalIntersectRadius = 0.5f;
        public static float NearlyHomeDistanceMeaningUnavailableForSocials = 10f;
        /// <summary>
        /// With the default fail frequency, the first three failures in a window play and the
        /// fourth is silent, because the count is compared with &lt;= after it has been
        /// incremented.
        /// </summary>
        public static int kMaxRouteFailsPerHour = 3;

        /// <summary>
        /// PlayRouteFailNextTimeOnly is a one-shot mode: CheckPlayRouteFailFrequency switches it to
        /// NeverPlayRouteFail the first time it is used.
        /// </summary>
        private RouteFailFrequency mPlayRouteFailFrequency = RouteFailFrequency.AlwaysPlayRouteFail;
        /// <summary>
        /// Counts failures since mRouteFailHourStart; mLastNumRouteFailsPerHour keeps the count of
        /// the previous window, and a start of -1 means no window has begun.
        /// </summary>
        private int mNumRouteFailsPerHour;
        private int mLastNumRouteFailsPerHour;
        private float mRouteFailHourStart = -1f;
        /// <summary>
        /// A one-shot flag that DisableHoverboardForNextRoute sets and
        /// ConsumeDisableHoverboardForNextRoute clears when it reads it.
        /// </summary>
        private bool mDisableHoverboardForNextRoute;
        /// <summary>
        /// Null means nothing is saved. A value means the interrupt must be restored, and it also
        /// stops a second save from overwriting the first value.
        /// </summary>
        private int? mSavedExitReasonsInterrupt;
        /// <summary>
        /// SetReservedVehicle sets this field and mReservedAnyVehicle together. GetReservedVehicle
        /// reads only mReservedAnyVehicle, so a reserved vehicle that is not an IOwnableVehicle is
        /// still reported.
        /// </summary>
        private IOwnableVehicle mReservedVehicle;
        private Vehicle mReservedAnyVehicle;
        private IOwnableVehicle mPreferredVehicle;
        /// <summary>
        /// Read through GetReservedBoat, which casts to Boat and so yields null for any other
        /// reserved type.
        /// </summary>
        private IOwnableVehicle mReservedBoat;
        private IOwnableVehicle mPreferredBoat;

        public bool IsRouting
        {
            // True only while a routing component exists and it has a current route.
            get { return mSimRoutingComponent != null && mSimRoutingComponent.GetCurrentRoute() != null; }
        }

        public new Route CreateRoute()
        {
            // Hides the base CreateRoute and returns null when the sim has no routing component.
            return mSimRoutingComponent != null ? mSimRoutingComponent.CreateRoute() : null;
        }

        public override bool DoRoute(Route r)
        {
            // Returns false instead of throwing when the component or the route is null.
            return mSimRoutingComponent != null && r != null && mSimRoutingComponent.DoRoute(r);
        }

        public bool RouteToPoint(Vector3 v)
        {
            // From here on, the forwarding methods call the component without a null check, so
            // they need mSimRoutingComponent to be set.
            return mSimRoutingComponent.RouteToPoint(v);
        }

        public bool RouteToPointRadius(Vector3 point, float radius)
        {
            return mSimRoutingComponent.RouteToPointRadius(point, radius);
        }

        public bool RouteToPointRadialRange(Vector3 point, float minRadius, float maxRadius)
        {
            return mSimRoutingComponent.RouteToPointRadialRange(point, minRadius, maxRadius);
        }

        public bool RouteToObjectRadius(IGameObject destObj, float radius)
        {
            return mSimRoutingComponent.RouteToObjectRadius(destObj, radius);
        }

        public bool RouteToObjectRadialRange(IGameObject destObj, float minRadius, float maxRadius)
        {
            return mSimRoutingComponent.RouteToObjectRadialRange(destObj, minRadius, maxRadius);
        }

        public bool RouteToObjectRadiusAndCheckInUse(IGameObject destObj, float radius)
        {
            return mSimRoutingComponent.RouteToObjectRadiusAndCheckInUse(destObj, radius);
        }

        public bool RouteToObjectRadialRangeAndCheckInUse(IGameObject destObj, float minRadius, float maxRadius)
        {
            return mSimRoutingComponent.RouteToObjectRadialRangeAndCheckInUse(destObj, minRadius, maxRadius);
        }

        public bool RouteToDynamicObjectRadius(IGameObject destObj, float radius)
        {
            // Same as the full overload, but with no callback and no route options.
            return mSimRoutingComponent.RouteToDynamicObjectRadius(destObj, radius, null);
        }

        public bool RouteToDynamicObjectRadius(IGameObject destObj, float radius, RouteCallback callback, params Route.RouteOption[] initRouteOptions)
        {
            return mSimRoutingComponent.RouteToDynamicObjectRadius(destObj, radius, callback, initRouteOptions);
        }

        public bool RouteToDynamicObjectRadius(IGameObject destObj, float minRadius, float maxRadius)
        {
            return mSimRoutingComponent.RouteToDynamicObjectRadius(destObj, minRadius, maxRadius, null);
        }

        public bool RouteToDynamicObjectRadius(IGameObject destObj, float minRadius, float maxRadius, RouteCallback callback, params Route.RouteOption[] initRouteOptions)
        {
            return mSimRoutingComponent.RouteToDynamicObjectRadius(destObj, minRadius, maxRadius, callback, initRouteOptions);
        }

        public bool RouteToDynamicObjectRadiusWithCondition(IGameObject destObj, float minRadius, float maxRadius, RouteCallback callback, RouteCallbackCondition condition, params Route.RouteOption[] initRouteOptions)
        {
            return mSimRoutingComponent.RouteToDynamicObjectRadiusWithCondition(destObj, minRadius, maxRadius, callback, condition, initRouteOptions);
        }

        public bool RouteToSlot(IGameObject destObj, Slot slotName)
        {
            return mSimRoutingComponent.RouteToSlot(destObj, slotName);
        }

        public bool RouteToSlot(IGameObject destObj, Slot slotName, bool ignorePetFacingTest)
        {
            return mSimRoutingComponent.RouteToSlot(destObj, slotName, ignorePetFacingTest);
        }

        public bool RouteToSlot(IGameObject destObj, Slot slotName, bool ignorePetFacingTest, ObjectGuid objectToIgnoreForRoute)
        {
            return mSimRoutingComponent.RouteToSlot(destObj, slotName, ignorePetFacingTest, objectToIgnoreForRoute);
        }

        public bool RouteToSlot(IGameObject destObj, Slot[] slotNames, out int chosenSlot)
        {
            return mSimRoutingComponent.RouteToSlot(destObj, slotNames, out chosenSlot);
        }

        public bool RouteToSlot(IGameObject destObj, Slot[] slotNames, Slot preferredSlot, out int chosenSlotIndex)
        {
            return mSimRoutingComponent.RouteToSlot(destObj, slotNames, preferredSlot, out chosenSlotIndex);
        }

        public bool RouteToSlot(IGameObject destObj, Slot[] slotNames, Slot preferredSlot, out int chosenSlotIndex, bool ignorePetFacingTest, ObjectGuid objectToIgnoreForRoute)
        {
            return mSimRoutingComponent.RouteToSlot(destObj, slotNames, preferredSlot, out chosenSlotIndex, ignorePetFacingTest, objectToIgnoreForRoute);
        }

        public bool RouteToSlotAndCheckInUse(IGameObject destObj, Slot slotName)
        {
            return mSimRoutingComponent.RouteToSlotAndCheckInUse(destObj, slotName);
        }

        public bool RouteToSlotList(IGameObject destObj, Slot[] slots, out int slotIndex)
        {
            return mSimRoutingComponent.RouteToSlotList(destObj, slots, out slotIndex);
        }

        public bool RouteToSlotListAndCheckInUse(IGameObject destObj, Slot[] slots, out int slotIndex)
        {
            return mSimRoutingComponent.RouteToSlotListAndCheckInUse(destObj, slots, out slotIndex);
        }

        public bool RouteToSlotListAndCheckInUse(IGameObject destObj, Slot[] slots, out Slot slot)
        {
            return mSimRoutingComponent.RouteToSlotListAndCheckInUse(destObj, slots, out slot);
        }

        public bool RouteToUnusedPart(List<PartData> parts, PartData preferredPart, out Slot slotRoutedTo, out PartData partRoutedTo)
        {
            bool reachedObject;
            // Passes false for the component's flag and discards reachedObject, so callers learn
            // only the slot and the part that were reached.
            return mSimRoutingComponent.RouteToUnusedPart(parts, preferredPart, false, out slotRoutedTo, out partRoutedTo, out reachedObject);
        }

        public bool RouteToLot(ulong lotId)
        {
            return mSimRoutingComponent.RouteToLot(lotId);
        }

        public bool RouteTurnToFace(Vector3 point)
        {
            return mSimRoutingComponent.RouteTurnToFace(point);
        }

        public bool RouteTurnToFace(Vector3 point, ulong routeOptionAddFlags, ulong routeOptionRemoveFlags)
        {
            return mSimRoutingComponent.RouteTurnToFace(point, routeOptionAddFlags, routeOptionRemoveFlags);
        }

        public Route CreateRouteTurnToFace(Vector3 point)
        {
            return mSimRoutingComponent.CreateRouteTurnToFace(point);
        }

        // Turns to face the object and then lines up with its forward direction.
        public bool RouteTurnToFaceAndBeParallel(IGameObject target)
        {
            // A missing target fails at once, without any turn.
            if (target == null)
            {
                return false;
            }
            // Facing a point one forward vector away from the sim's own position makes the sim
            // face the way the target faces. For example, a target facing +X with the sim at
            // (5,0,5) makes the sim turn toward (6,0,5).
            return RouteTurnToFace(Position + target.ForwardVector);
        }

        // Routes into a cone in front of the object, between the two distances.
        public bool RouteToCone(GameObject obj, float coneAngleDegrees, float minDistance, float maxDistance)
        {
            Route r = CreateRoute();
            // Plans to a point between the two distances from the object, inside the cone of the
            // given angle around its forward vector. The plan prefers points nearest the sim,
            // faces the sim toward the object and restricts the route to the object's current lot.
            r.PlanToPointRadialRange(obj, obj.Position, minDistance, maxDistance, obj.ForwardVector, coneAngleDegrees, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, obj.LotCurrent.LotId, null);
            return DoRoute(r);
        }

        public bool DoRouteWithFollowers(Route r, List<Sim> followers)
        {
            // Passes no fail behavior, and Vector3.Invalid as the teleport location.
            return mSimRoutingComponent.DoRouteWithFollowers(r, followers, GoHereWithSituation.OnFailBehavior.None, Vector3.Invalid);
        }

        public bool DoRouteWithFollowers(Route r, List<Sim> followers, GoHereWithSituation.OnFailBehavior failBehavior, Vector3 teleportLocation)
        {
            return mSimRoutingComponent.DoRouteWithFollowers(r, followers, failBehavior, teleportLocation);
        }

        public void RouteAway(float minDist, float maxDist)
        {
            // Each RouteAway overload fills in one more default until the last one calls the
            // component. The defaults are: no outdoor limit, inherited priority, autonomous,
            // cancellable, not hidden and no distance preference.
            RouteAway(minDist, maxDist, false);
        }

        public void RouteAway(float minDist, float maxDist, bool limitOutdoors)
        {
            // The priority comes from InheritedPriority(), so a route-away started inside an
            // interaction takes on that interaction's priority.
            RouteAway(minDist, maxDist, limitOutdoors, InheritedPriority(), true);
        }

        public void RouteAway(float minDist, float maxDist, bool isOutside, InteractionPriority priority, bool isAutonomous)
        {
            RouteAway(minDist, maxDist, isOutside, priority, isAutonomous, true, false);
        }

        public void RouteAway(float minDist, float maxDist, bool limitOutdoors, InteractionPriority priority, bool isAutonomous, bool isCancellable, bool hidden)
        {
            RouteAway(minDist, maxDist, limitOutdoors, priority, isAutonomous, isCancellable, hidden, RouteDistancePreference.NoPreference);
        }

        public void RouteAway(float minDist, float maxDist, bool limitOutdoors, InteractionPriority priority, bool isAutonomous, bool isCancellable, bool hidden, RouteDistancePreference distancePreference)
        {
            mSimRoutingComponent.RouteAway(minDist, maxDist, limitOutdoors, priority, isAutonomous, isCancellable, hidden, distancePreference);
        }

        public bool Wander(float minDistance)
        {
            // With a single distance, the maximum is twice the minimum. For example, 3 gives a
            // ring from 3 to 6.
            return Wander(minDistance, minDistance * 2f, false);
        }

        public bool Wander(float minDistance, float maxDistance)
        {
            return Wander(minDistance, maxDistance, false);
        }

        public bool Wander(float minDistance, float maxDistance, bool limitOutdoors)
        {
            return Wander(minDistance, maxDistance, limitOutdoors, RouteDistancePreference.NoPreference, false);
        }

        public bool Wander(float minDistance, float maxDistance, RouteDistancePreference preference, int[] validRooms)
        {
            return Wander(minDistance, maxDistance, preference, validRooms, false);
        }

        public bool Wander(float minDistance, float maxDistance, bool limitOutdoors, RouteDistancePreference preference, bool hidden, List<Route.RouteOption> routeOptions)
        {
            // Converts the list to an array for the params overload; a null list stays null.
            return Wander(minDistance, maxDistance, limitOutdoors, preference, hidden, routeOptions != null ? routeOptions.ToArray() : null);
        }

        public bool Wander(float minDistance, float maxDistance, RouteDistancePreference preference, int[] validRooms, bool hidden)
        {
            Route r = CreateRoute();
            // The room restriction applies only when validRooms is given and the sim is on a lot.
            if (validRooms != null && LotCurrent != null)
            {
                r.SetValidRooms(LotCurrent.LotId, validRooms);
            }
            return WanderWithRoute(r, minDistance, maxDistance);
        }

        public bool Wander(float minDistance, float maxDistance, bool limitOutdoors, RouteDistancePreference preference, bool hidden, params Route.RouteOption[] routeOptions)
        {
            Route r = CreateRoute();
            if (routeOptions != null)
            {
                foreach (Route.RouteOption option in routeOptions)
                {
                    r.SetOption(option, true);
                }
            }
            // The outdoor limit takes effect only when the sim is already outside and on a lot. It
            // restricts the route to room id 0 of the current lot.
            if (limitOutdoors && LotCurrent != null && IsOutside)
            {
                r.SetValidRooms(LotCurrent.LotId, new int[] { 0 });
            }
            return WanderWithRoute(r, minDistance, maxDistance);
        }

        // Wandering plans to a random point in a ring around where the sim stands.
        private bool WanderWithRoute(Route r, float minDistance, float maxDistance)
        {
            // An inverted range collapses to the minimum; for example, (4, 2) becomes (4, 4).
            if (maxDistance < minDistance)
            {
                maxDistance = minDistance;
            }
            Vector3 dir = RandomUtil.GetRandomDirXZ();
            // Picks a random direction in the XZ plane and a random length between the two
            // distances. For example, min 2, max 4 and a length of 3 give a point 3 units from the
            // sim. The plan then accepts any spot within 0.5 of that point.
            Vector3 point = Position + dir * RandomUtil.GetFloat(minDistance, maxDistance);
            r.PlanToPointRadius(point, 0.5f);
            return DoRoute(r);
        }

        public bool PushSims(Vector3 pos, float radius)
        {
            return mSimRoutingComponent.PushSims(pos, radius);
        }

        public bool PushSims(Vector3 pos, float radius, bool waitForPushes)
        {
            return mSimRoutingComponent.PushSims(pos, radius, waitForPushes);
        }

        public void RequestRouteInterruptAction(RouteInterruptActionCallback callback, StopMode stopMode)
        {
            mSimRoutingComponent.RequestRouteInterruptAction(callback, stopMode);
        }

        public void DisableHoverboardForNextRoute()
        {
            mDisableHoverboardForNextRoute = true;
        }

        private bool ConsumeDisableHoverboardForNextRoute()
        {
            // Reads the flag and clears it in the same step, so each DisableHoverboardForNextRoute
            // call affects only the next consume.
            bool value = mDisableHoverboardForNextRoute;
            mDisableHoverboardForNextRoute = false;
            return value;
        }

        // Routes through several portals must not stop on the way, so the route's
        // exit-reason interrupt is switched off for the crossing and restored after it.
        public void SetExitReasonsInterruptForMultiPortalRoute()
        {
            Route r = mSimRoutingComponent.GetCurrentRoute();
            // Saves only when nothing is saved yet, so repeated set calls keep the first original
            // value. It then sets the interrupt to 0, clearing every exit reason for the crossing.
            if (r != null && mSavedExitReasonsInterrupt == null)
            {
                mSavedExitReasonsInterrupt = r.ExitReasonsInterrupt;
                r.ExitReasonsInterrupt = 0;
            }
        }

        public void RestoreExitReasonsInterruptForMultiPortalRoute()
        {
            Route r = mSimRoutingComponent.GetCurrentRoute();
            if (r != null && mSavedExitReasonsInterrupt != null)
            {
                r.ExitReasonsInterrupt = mSavedExitReasonsInterrupt.Value;
            }
            // The saved value is cleared even when there is no current route, so a route that
            // ended before the restore drops the saved value.
            mSavedExitReasonsInterrupt = null;
        }

        public void SetExitReasonsInterruptForMultiPortalRouteWithValidation()
        {
            // These variants skip the call for a destroyed sim or a missing component, because the
            // plain versions call GetCurrentRoute on the component directly.
            if (!HasBeenDestroyed && mSimRoutingComponent != null)
            {
                SetExitReasonsInterruptForMultiPortalRoute();
            }
        }

        public void RestoreExitReasonsInterruptForMultiPortalRouteWithValidation()
        {
            if (!HasBeenDestroyed && mSimRoutingComponent != null)
            {
                RestoreExitReasonsInterruptForMultiPortalRoute();
            }
        }

        public RouteFailFrequency PlayRouteFailFrequency
        {
            get { return mPlayRouteFailFrequency; }
            set { mPlayRouteFailFrequency = value; }
        }

        public int NumRouteFailsPerHour
        {
            get { return mNumRouteFailsPerHour; }
            set { mNumRouteFailsPerHour = value; }
        }

        public int LastNumRouteFailsPerHour
        {
            get { return mLastNumRouteFailsPerHour; }
            set { mLastNumRouteFailsPerHour = value; }
        }

        // Route failures are counted per sim hour; past the limit they play no more balloons.
        // Counts this route failure in the current hour and says whether a failure may still play.
        public bool CheckAndUpdatePlayRouteFailFrequency()
        {
            // Uses fixed one-hour windows, not a sliding window. For example, with a start of
            // 10.0, a failure at 10.9 falls in the same window, and one at 11.0 opens a new window
            // and resets the count.
            float now = SimClock.ElapsedTime(TimeUnit.Hours);
            if (mRouteFailHourStart < 0f || now - mRouteFailHourStart >= 1f)
            {
                mRouteFailHourStart = now;
                // The count of the closing window moves to mLastNumRouteFailsPerHour before it is
                // reset.
                mLastNumRouteFailsPerHour = mNumRouteFailsPerHour;
                mNumRouteFailsPerHour = 0;
            }
            // The failure is counted before the check, so failures are counted even in
            // NeverPlayRouteFail mode.
            mNumRouteFailsPerHour++;
            return CheckPlayRouteFailFrequency();
        }

        public bool CheckPlayRouteFailFrequency()
        {
            // This check does not count anything itself; CheckAndUpdatePlayRouteFailFrequency
            // counts first and then calls it.
            switch (mPlayRouteFailFrequency)
            {
                case RouteFailFrequency.NeverPlayRouteFail:
                    return false;
                case RouteFailFrequency.PlayRouteFailNextTimeOnly:
                    mPlayRouteFailFrequency = RouteFailFrequency.NeverPlayRouteFail;
                    return true;
                default:
                    // The count includes the failure being checked, so with a limit of 3, counts 1
                    // to 3 return true and count 4 returns false.
                    return mNumRouteFailsPerHour <= kMaxRouteFailsPerHour;
            }
        }

        public void PlayRouteFailure()
        {
            PlayRouteFailure(ThumbnailKey.kInvalidThumbnailKey);
        }

        public void PlayRouteFailure(IGameObject obj)
        {
            // An object that is not a GameObject becomes null through the cast, which gives the
            // invalid key and so the generic question balloon.
            PlayRouteFailure(GetRouteFailThumbnailKey(obj as GameObject));
        }

        public void PlayRouteFailure(ThumbnailKey key)
        {
            // The balloon and the shrug play only when the check allows them, and the check also
            // counts this failure.
            if (CheckAndUpdatePlayRouteFailFrequency())
            {
                PlayRouteFailThoughtBalloon(key);
                PlayReaction(ReactionTypes.Shrug, ReactionSpeed.Immediate);
            }
        }

        public void PlayRouteFailThoughtBalloon(ThumbnailKey key)
        {
            if (mThoughtBalloonManager == null)
            {
                return;
            }
            // An invalid key shows the generic question balloon; any other key shows that object's
            // thumbnail. Either way the balloon has high priority.
            ThoughtBalloonManager.BalloonData data = key != ThumbnailKey.kInvalidThumbnailKey
                ? new ThoughtBalloonManager.BalloonData(key)
                : new ThoughtBalloonManager.BalloonData("balloon_question");
            data.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
            data.mPriority = ThoughtBalloonPriority.High;
            mThoughtBalloonManager.ShowBalloon(data);
        }

        public ThumbnailKey GetRouteFailThumbnailKey(GameObject obj)
        {
            return obj != null ? obj.GetThoughtBalloonThumbnailKey() : ThumbnailKey.kInvalidThumbnailKey;
        }

        public bool IsPointInLotSafelyRoutable(Lot lot, Vector3 point)
        {
            // The point must lie on the given lot, unless the lot is null or is the world lot. A
            // lot that passes still needs a route that reports the point as routable, and a null
            // route returns false.
            if (lot != null && !lot.IsWorldLot && LotManager.GetLotAtPoint(point) != lot)
            {
                return false;
            }
            Route r = CreateRoute();
            return r != null && r.IsPointRoutable(point);
        }

        public bool IsInSafeLocation()
        {
            return IsPointInLotSafelyRoutable(LotCurrent, Position);
        }

        // Looks for a free routable spot near the sim, falling back to the home lot's front door.
        public bool AttemptToFindSafeLocation(bool allowOutsideLot, out Vector3 position, out Vector3 forward)
        {
            // The search starts at the sim's position and asks for routable, preferably empty
            // tiles; AllowOffLot is added only when the caller permits it.
            FindGoodLocationBooleans flags = FindGoodLocationBooleans.Routable | FindGoodLocationBooleans.PreferEmptyTiles;
            if (allowOutsideLot)
            {
                flags |= FindGoodLocationBooleans.AllowOffLot;
            }
            World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(Position);
            fglParams.BooleanConstraints = flags;
            if (GlobalFunctions.FindGoodLocation(this, fglParams, out position, out forward))
            {
                return true;
            }
            Lot home = LotHome;
            // As a fallback, the sim uses a point at the home lot's front door and keeps its
            // current facing.
            if (home != null && FindRoutablePointInsideNearFrontDoor(home, out position))
            {
                forward = ForwardVector;
                return true;
            }
            // On total failure, both outs still hold the sim's current position and facing, so
            // callers always receive usable values.
            position = Position;
            forward = ForwardVector;
            return false;
        }

        // The object to head for just inside a lot: its front door.
        public bool FindRoutablePointInsideNearFrontDoor(Lot lot, out IGameObject goHere)
        {
            // A null lot or a lot without a front door returns false with goHere null.
            goHere = lot != null ? lot.FindFrontDoor() : null;
            return goHere != null;
        }

        public bool FindRoutablePointInsideNearFrontDoor(Lot lot, out Vector3 point)
        {
            point = Vector3.Invalid;
            if (lot == null)
            {
                return false;
            }
            Door door = lot.FindFrontDoor();
            if (door == null)
            {
                // A lot without a front door still succeeds, using the lot's center position.
                point = lot.GetCenterPosition();
                return true;
            }
            int roomId = door.GetRoomIdOfDoorSide(CommonDoor.tSide.Back);
            // The point starts behind the door, against its forward vector. If the back side's
            // room id is 0, the point moves to the front instead. For example, a door at (0,0,0)
            // facing (0,0,1) gives (0,0,-0.5), or (0,0,0.5) when the back side is room 0.
            point = door.Position - door.ForwardVector * MinDistanceFromDoorWhenGoingInside;
            if (roomId == 0)
            {
                point = door.Position + door.ForwardVector * MinDistanceFromDoorWhenGoingInside;
            }
            return true;
        }

        public bool MoveToRoutablePointInsideNearFrontDoor(Lot lot)
        {
            Vector3 point;
            if (!FindRoutablePointInsideNearFrontDoor(lot, out point))
            {
                return false;
            }
            // Moves the sim by setting its position directly, with no routing.
            SetPosition(point);
            return true;
        }

        public static bool MakeSimGoHome(Sim sim, bool bIsCancellable)
        {
            // The defaults are High priority, an AutoSelect walk style and no callbacks.
            return MakeSimGoHome(sim, bIsCancellable, new InteractionPriority(InteractionPriorityLevel.High));
        }

        public static bool MakeSimGoHome(Sim sim, bool bIsCancellable, InteractionPriority priority)
        {
            return MakeSimGoHome(sim, bIsCancellable, priority, WalkStyle.AutoSelect);
        }

        public static bool MakeSimGoHome(Sim sim, bool bIsCancellable, InteractionPriority priority, WalkStyle walkStyle)
        {
            return MakeSimGoHome(sim, bIsCancellable, priority, walkStyle, null, null, null);
        }

        // Queues the sim's GoHome interaction (to its home lot, or the world lot for sims
        // with no home) unless one is queued already.
        public static bool MakeSimGoHome(Sim sim, bool bIsCancellable, InteractionPriority priority, WalkStyle walkStyle, Callback onStarted, Callback onCompleted, Callback onFailed)
        {
            if (sim == null || sim.HasBeenDestroyed || sim.InteractionQueue == null)
            {
                return false;
            }
            // A GoHome already in the queue counts as success, so a second one is never added.
            if (sim.InteractionQueue.HasInteractionOfType(GoHome.Singleton))
            {
                return true;
            }
            // Sims with no home are sent to the world lot.
            Lot target = sim.LotHome ?? LotManager.GetWorldLot();
            GoHome goHome = GoHome.Singleton.CreateInstanceWithCallbacks(target, sim, priority, false, bIsCancellable, onStarted, onCompleted, onFailed) as GoHome;
            // A null instance, or one that does not cast to GoHome, returns false without queuing.
            if (goHome == null)
            {
                return false;
            }
            goHome.WalkStyle = walkStyle;
            return sim.InteractionQueue.Add(goHome);
        }

        // Going home in the given car or boat: the vehicle is reserved for the trip.
        public static bool MakeSimGoHomeInCarOrBoat(Sim sim, IOwnableVehicle vehicle, bool fail, InteractionPriority priority)
        {
            if (sim == null)
            {
                return false;
            }
            // A Boat is reserved as a boat and any other Vehicle through SetReservedVehicle; any
            // other type reserves nothing.
            if (vehicle is Boat)
            {
                sim.SetReservedBoat(vehicle);
            }
            else if (vehicle is Vehicle)
            {
                sim.SetReservedVehicle(vehicle as Vehicle);
            }
            // With fail set, the interaction is queued as not cancellable, and a queuing failure
            // clears both reservations. With fail unset, a reservation made above stays in place
            // even when queuing fails.
            bool queued = MakeSimGoHome(sim, !fail, priority);
            if (!queued && fail)
            {
                sim.SetReservedVehicle(null);
                sim.SetReservedBoat(null);
            }
            return queued;
        }

        public static void RemoveGoHomeInteractions(Sim sim, bool toadInteraction)
        {
            if (sim != null && sim.InteractionQueue != null)
            {
                sim.InteractionQueue.RemoveGoHomeInteractions(toadInteraction);
            }
        }

        public void SetToResetAndSendHome()
        {
            // Marks the sim for reset, then queues a non-cancellable, High-priority GoHome.
            SetObjectToReset();
            MakeSimGoHome(this, false);
        }

        public void SetReservedVehicle(Vehicle vehicle)
        {
            // A vehicle that is not an IOwnableVehicle leaves the ownable field null, while
            // mReservedAnyVehicle still holds it.
            mReservedVehicle = vehicle as IOwnableVehicle;
            mReservedAnyVehicle = vehicle;
        }

        public Vehicle GetReservedVehicle()
        {
            return mReservedAnyVehicle;
        }

        public void SetPreferredVehicle(IOwnableVehicle vehicle)
        {
            mPreferredVehicle = vehicle;
        }

        public IOwnableVehicle GetPreferredVehicle()
        {
            return mPreferredVehicle;
        }

        public void SetReservedBoat(IOwnableVehicle boat)
        {
            mReservedBoat = boat;
        }

        public Boat GetReservedBoat()
        {
            return mReservedBoat as Boat;
        }

        public void SetPreferredBoat(IOwnableVehicle boat)
        {
            mPreferredBoat = boat;
        }

        public IOwnableVehicle GetPreferredBoat()
        {
            return mPreferredBoat;
        }

        public bool CanDriveOrCallTaxi()
        {
            // Only human sims aged teen or above qualify.
            return IsHuman && mSimDescription.TeenOrAbove;
        }

        public bool CanDriveOrCallTaxiBoat()
        {
            return CanDriveOrCallTaxi();
        }

        public bool CanUseVehicleRightNow(IOwnableVehicle vehicle, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Checks with both ignore flags unset.
            return CanUseVehicleRightNow(vehicle, false, false);
        }

        public bool CanUseVehicleRightNow(IOwnableVehicle vehicle, bool ignoreCanDrive, bool ignorePendingUse)
        {
            // A null vehicle fails. A vehicle pending use fails unless it is the one this sim
            // reserved, so the reserving sim can still take it. All other cases defer to the
            // vehicle's own CanBeUsedBy.
            if (vehicle == null || (!ignorePendingUse && vehicle.PendingUse && GetReservedVehicle() != vehicle))
            {
                return false;
            }
            return vehicle.CanBeUsedBy(this, ignoreCanDrive);
        }

        public Vehicle GetOwnedAndUsableVehicle(Lot lot)
        {
            return GetOwnedAndUsableVehicle(lot, false, false, false, true);
        }

        // The preferred vehicle comes first; otherwise any vehicle on the lot or in the
        // household's inventories that this sim may use.
        public Vehicle GetOwnedAndUsableVehicle(Lot lot, bool setPendingUse, bool ignoreCanDrive, bool ignorePendingUse, bool allowBikes)
        {
            // Candidates are checked in order: the preferred vehicle, then lot objects, then
            // inventory. The first usable one wins, so if the preferred vehicle appears twice, the
            // second entry only repeats a check.
            List<IOwnableVehicle> candidates = new List<IOwnableVehicle>();
            if (mPreferredVehicle != null)
            {
                candidates.Add(mPreferredVehicle);
            }
            if (lot != null)
            {
                foreach (IOwnableVehicle v in lot.GetObjects<IOwnableVehicle>())
                {
                    candidates.Add(v);
                }
            }
            if (Inventory != null)
            {
                foreach (IOwnableVehicle v in Inventory.FindAll<IOwnableVehicle>(false))
                {
                    candidates.Add(v);
                }
            }
            foreach (IOwnableVehicle v in candidates)
            {
                Vehicle vehicle = v as Vehicle;
                // Skips anything that is not a Vehicle, every boat, and bicycles when allowBikes
                // is false.
                if (vehicle == null || v is Boat || (!allowBikes && vehicle is Bicycle))
                {
                    continue;
                }
                if (CanUseVehicleRightNow(v, ignoreCanDrive, ignorePendingUse))
                {
                    if (setPendingUse)
                    {
                        // Marking the vehicle pending and reserving it together lets later
                        // CanUseVehicleRightNow calls pass for this sim while they block others.
                        v.PendingUse = true;
                        SetReservedVehicle(vehicle);
                    }
                    return vehicle;
                }
            }
            return null;
        }

        public Vehicle GetVehicle(Lot lot, bool setPendingUse)
        {
            Vehicle reserved = GetReservedVehicle();
            // A reserved vehicle is returned without any usability check; otherwise the search
            // runs with bikes allowed.
            return reserved ?? GetOwnedAndUsableVehicle(lot, setPendingUse, false, false, true);
        }

        public Boat GetOwnedAndUsableBoat(Lot lot, bool setPendingUse, List<Sim> followers, ref bool needsMoreBoats)
        {
            // Seats needed are the sim plus its followers; for example, 3 followers need 4 seats.
            int seatsNeeded = 1 + (followers != null ? followers.Count : 0);
            Boat found = null;
            List<IOwnableVehicle> candidates = new List<IOwnableVehicle>();
            if (mPreferredBoat != null)
            {
                // Boats are drawn only from the preferred boat and the inventory.
                candidates.Add(mPreferredBoat);
            }
            if (Inventory != null)
            {
                candidates.AddRange(Inventory.FindAll<IOwnableVehicle>(false));
            }
            foreach (IOwnableVehicle v in candidates)
            {
                Boat boat = v as Boat;
                // The first boat that passes CanUseVehicleRightNow wins.
                if (boat != null && CanUseVehicleRightNow(v, false, false))
                {
                    found = boat;
                    break;
                }
            }
            // Compares passengers plus the driver with the seats needed. For example, 2 passengers
            // give 3 seats, so 4 needed is true. The result is false when no boat is found.
            needsMoreBoats = found != null && found.GetMaxNumPassengers() + 1 < seatsNeeded;
            if (found != null && setPendingUse)
            {
                (found as IOwnableVehicle).PendingUse = true;
                // The boat is marked pending and stored directly as the reserved boat.
                mReservedBoat = found as IOwnableVehicle;
            }
            return found;
        }

        public Boat GetBoatForGetInBoatRouteAction(Lot lot)
        {
            Boat reserved = GetReservedBoat();
            if (reserved != null)
            {
                // A boat already reserved wins; otherwise the search reserves one for this sim
                // alone.
                return reserved;
            }
            bool needsMore = false;
            return GetOwnedAndUsableBoat(lot, true, null, ref needsMore);
        }
    }
}
