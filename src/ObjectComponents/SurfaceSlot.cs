/*
 * Describes one place on a surface where an item can be put: its containment slot, surface-type
 * flags, height, put-down rule, optional chair slots and a way for a Sim to reach it. The abstract
 * base holds the shared data. Subclasses differ in routing: planning to fixed routing slots,
 * planning to a ring around the containment point, or going to an attached chair first. Each
 * RouteToSurfaceSlot overload passes down to the four-argument form, with forceRoute false and
 * playRouteFail true by default. If the surface has a SimLine, the Sim waits its turn before
 * routing. It fails when it has no interaction to wait under or the wait does not succeed.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.ObjectComponents
{
    /// <summary>
    /// A Surface Slot object holds all the information pertinent
    /// to a containment slot on a surface, and the routing slots
    /// required to get the Sim there.  It also contains enums
    /// that specify height of the surface (for use with Carry
    /// Interactions) and the type of surface (for use with
    /// other assorted things). 
    /// 
    /// Basic SurfaceSlot contains no data concerning the routing elements of
    /// a surface slot.  Some derivatives also contain information for something
    /// referred to as radial routing, which allows a Sim to route to them
    /// from 360 degrees when allowed.
    /// 
    /// </summary>
    [Persistable]
    public abstract class SurfaceSlot
    {
        /// <summary>
        /// Wait limit passed to SimLine.WaitForTurn by both routing subclasses before a Sim heads
        /// to a surface that has a line.
        /// </summary>
        [TunableComment("Range: Positive floats.  Description: Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
        [Tunable]
        protected static float kDefaultSurfaceWaitTime = 15f;

        /// <summary>
        /// Bit flags; IsOfSurfaceType matches when any bit is shared.
        /// </summary>
        public SurfaceType TypeOfSurface = SurfaceType.Normal;
        public SurfaceHeight Height;

        /// <summary>
        /// Slot on the surface object that holds the placed item. SurfacePair looks slots up and
        /// tests occupancy by this value.
        /// </summary>
        public Slot ContainmentSlot;
        /// <summary>
        /// May be null; every caller shown checks for null before iterating.
        /// </summary>
        public Slot[] ChairSlots;

        /// <summary>
        /// The shown code tests it only for NoPut and PreferOtherSlotsOnSurface.
        /// </summary>
        protected CarrySystemPutDownRule mPutDownType;

        protected SurfaceSlot()
        {
        }

        public SurfaceSlot(Slot containmentSlot, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlots)
        {
            TypeOfSurface = surfaceType;

            ContainmentSlot = containmentSlot;
            Height = sHeight;
            ChairSlots = chairSlots;
            mPutDownType = putDownType;
        }

        #region Accessors & Query Methods

        public CarrySystemPutDownRule PutDownType { get { return mPutDownType; } }

        /// <summary>
        /// Example: a query whose flags share no bit with TypeOfSurface returns false, and a query
        /// combining several flags matches a slot that has any one of them.
        /// </summary>
        public bool IsOfSurfaceType(SurfaceType sType)
        {
            return ((TypeOfSurface & sType) != 0);
        }

        public bool IsPutDownForbidden()
        {
            return (mPutDownType == CarrySystemPutDownRule.NoPut);
        }

        /// <summary>
        /// Plans a route without moving the Sim.
        /// </summary>
        public abstract bool CanRouteToSurfaceSlot(Sim a, ISurface surface);
        public abstract bool RouteToSurfaceSlot(Sim a, ISurface surface);
        public abstract bool RouteToSurfaceSlot(Sim a, ISurface surface, bool forceRoute);
        public abstract bool RouteToSurfaceSlot(Sim a, ISurface surface, bool forceRoute, bool playRouteFail);

        #endregion
    }

    /// <summary>
    /// The basic implementation of a SurfaceSlot that has routing
    /// slots contained on it.
    /// </summary>
    public class SurfaceSlotWithRoutingSlots : SurfaceSlot
    {
        /// <summary>
        /// All are passed together to PlanToSlot; the single-slot constructor wraps its slot in a
        /// one-element array.
        /// </summary>
        public Slot[] RoutingSlots;
        /// <summary>
        /// SurfacePair uses this to keep Sims that are not children off these slots and to prefer
        /// them for children.
        /// </summary>
        public bool IsChildOnlySlot;

        #region Constructors

        protected SurfaceSlotWithRoutingSlots()
        { }

        public SurfaceSlotWithRoutingSlots(Slot containmentSlot, Slot[] routingSlots, SurfaceType surfaceType, SurfaceHeight sHeight, CarrySystemPutDownRule putDownType, Slot[] chairSlots, bool isChildOnlySlot)
            : base(containmentSlot, surfaceType, sHeight, putDownType, chairSlots)
        {
            RoutingSlots = routingSlots;
            IsChildOnlySlot = isChildOnlySlot;
        }

        public SurfaceSlotWithRoutingSlots(Slot containmentSlot,
            Slot routingSlot,
            SurfaceType surfaceType,
            SurfaceHeight sHeight,
            CarrySystemPutDownRule putDownType,
            Slot[] chairSlots,
            bool isChildOnlySlot
            )
            : this(containmentSlot, new Slot[] { routingSlot }, 
            surfaceType, sHeight, putDownType, chairSlots, isChildOnlySlot)
        { }

        #endregion

        public override bool RouteToSurfaceSlot(Sim a, ISurface surface)
        {
            return RouteToSurfaceSlot(a, surface, false);
        }

        public override bool RouteToSurfaceSlot(Sim a, ISurface surface, bool forceRoute)
        {
            return RouteToSurfaceSlot(a, surface, forceRoute, true);
        }

        /// <summary>
        /// Plans the same route that RouteToSurfaceSlot uses, but never queues or moves the Sim.
        /// </summary>
        public override bool CanRouteToSurfaceSlot(Sim a, ISurface surface)
        {
            Route route;
            return CreateRouteToSurfaceSlot(a, surface, out route).Succeeded();
        }

        /// <summary>
        /// Other Sims, of any age, are not ignored, so they can block the plan; object stairways
        /// may be used.
        /// </summary>
        private RoutePlanResult CreateRouteToSurfaceSlot(Sim a, ISurface surface, out Route route)
        {
            route = a.CreateRoute();
            route.SetOption(Route.RouteOption.IgnoreSims, false);
            route.SetOption(Route.RouteOption.IgnoreSimsRegardlessOfAges, false);
            route.SetOption(Route.RouteOption.ObjectStairwayRouting, true);
            return route.PlanToSlot(surface, RoutingSlots);
        }

        public override bool RouteToSurfaceSlot(Sim a, ISurface surface, bool forceRoute, bool playRouteFail)
        {
            // The Sim waits under its current interaction, or else the queue's transition
            // interaction. With neither, it returns false. The wait may cut ahead of
            // lower-priority Sims and is bounded by kDefaultSurfaceWaitTime.
            if (surface.SimLine != null)
            {
                InteractionInstance waitHere = a.CurrentInteraction;
                if (waitHere == null)
                {
                    waitHere = a.InteractionQueue.TransitionInteraction;
                }

                if (waitHere == null)
                {
                    return false;
                }

                if (!surface.SimLine.WaitForTurn(waitHere, surface, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, kDefaultSurfaceWaitTime))
                {
                    return false;
                }
            }

            Route route;
            // DoRouteFail is set from playRouteFail, and the result of DoRoute is what the caller
            // receives.
            CreateRouteToSurfaceSlot(a, surface, out route);
            route.DoRouteFail = playRouteFail;
            if (forceRoute)
            {
                // With no interrupt exit reasons, those reasons cannot cut the route short.
                route.ExitReasonsInterrupt = 0;
            }
            return a.DoRoute(route);
        }
    }

    /// <summary>
    /// A SurfaceSlot that uses a radial routing format as opposed to
    /// routing slots being placed on the surface itself.
    /// </summary>
    public class SurfaceSlotWithRadialRouting : SurfaceSlot
    {
        /// <summary>
        /// Example: with RadialRouteDistance 0.5, the goal ring spans 0.5 to 0.6.
        /// </summary>
        [TunableComment("This amount is added to the value of RadialRouteDistance to create the max distance of the radial range.")]
        [Tunable]
        private static float kSurfaceSlotRadialRoutingBuffer = 0.1f;

        /// <summary>
        /// Distance from the containment point at which the Sim should stand; set only by the
        /// constructor.
        /// </summary>
        private float RadialRouteDistance;
        /// <summary>
        /// Width of the allowed arc in degrees around the slot's forward direction. The short
        /// constructors use 360, and a negative value flips the arc to the opposite side.
        /// </summary>
        private float RouteAngleInDegrees;

        #region Constructors

        protected SurfaceSlotWithRadialRouting()
        { }

        public SurfaceSlotWithRadialRouting(Slot containmentSlot,
            float radialRouteDistance,
            float routeAngleInDegrees,
            SurfaceType surfaceType,
            SurfaceHeight sHeight,
            CarrySystemPutDownRule putDownType,
            Slot[] chairSlots
            )
            : base(containmentSlot, surfaceType, sHeight, putDownType, chairSlots)
        {
            this.RadialRouteDistance = radialRouteDistance;
            this.RouteAngleInDegrees = routeAngleInDegrees;
        }

        public SurfaceSlotWithRadialRouting(Slot containmentSlot,
            float radialRouteDistance,
            SurfaceType surfaceType,
            SurfaceHeight sHeight,
            CarrySystemPutDownRule putDownType,
            Slot[] chairSlots
            )
            : this(containmentSlot, radialRouteDistance, 360, surfaceType, sHeight, putDownType, chairSlots)
        { }

        #endregion

        public override bool RouteToSurfaceSlot(Sim a, ISurface surface)
        {
            return RouteToSurfaceSlot(a, surface, false);
        }

        public override bool RouteToSurfaceSlot(Sim a, ISurface surface, bool forceRoute)
        {
            return RouteToSurfaceSlot(a, surface, forceRoute, true);
        }

        public override bool CanRouteToSurfaceSlot(Sim a, ISurface surface)
        {
            Route route;
            return CreateRouteToSurfaceSlot(a, surface, out route).Succeeded();
        }

        private RoutePlanResult CreateRouteToSurfaceSlot(Sim a, ISurface surface, out Route route)
        {
            //Retrieve the containment transform for the item
            ObjectGuid id = surface.ObjectId;
            // The containment position is moved to the surface's floor height so the routing goal
            // sits on the floor.
            Vector3 contain = Slots.GetPositionOfSlot(id, (uint)ContainmentSlot);
            contain.y = surface.PositionOnFloor.y;
            Vector3 vector = Slots.GetForwardOfSlot(id, ContainmentSlot);

            route = a.CreateRoute();
            // This variant ignores other Sims when planning.
            route.SetOption(Route.RouteOption.IgnoreSims, true);

            float actualRouteAngle = RouteAngleInDegrees;
            // Example: -90 becomes a 90-degree arc centred on the slot's backward direction.
            if (actualRouteAngle < 0f)
            {
                actualRouteAngle = -actualRouteAngle;
                vector = -vector;
            }

            // Goal is a point within the ring around the containment point and inside the arc,
            // preferring the longer distances and facing the object. It is limited to the
            // surface's lot and its room.
            return route.PlanToPointRadialRange(surface,
                contain,
                RadialRouteDistance,
                RadialRouteDistance + kSurfaceSlotRadialRoutingBuffer,
                vector,
                actualRouteAngle,
                RouteDistancePreference.PreferLongestRouteDistances,
                RouteOrientationPreference.TowardsObject,
                surface.LotCurrent.LotId,
                new int[] { surface.RoomId }
            );
        }

        public override bool RouteToSurfaceSlot(Sim a, ISurface surface, bool forceRoute, bool playRouteFail)
        {
            // A null surface returns false before any line or route work.
            if (surface == null)
            {
                return false;
            }

            if (surface.SimLine != null)
            {
                InteractionInstance waitHere = a.CurrentInteraction;
                if (waitHere == null)
                {
                    waitHere = a.InteractionQueue.TransitionInteraction;
                }

                if (waitHere == null)
                {
                    return false;
                }

                if (!surface.SimLine.WaitForTurn(waitHere, surface, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, kDefaultSurfaceWaitTime))
                {
                    return false;
                }
            }

            Route route;
            // A failed plan ends here without calling DoRoute; the failure animation plays only if
            // playRouteFail is set.
            if (!CreateRouteToSurfaceSlot(a, surface, out route).Succeeded())
            {
                if (playRouteFail)
                {
                    a.PlayRouteFailure();
                }
                return false;
            }

            if (forceRoute)
            {
                route.ExitReasonsInterrupt = 0;
            }
            route.DoRouteFail = playRouteFail;
            return a.DoRoute(route);
        }
    }

    /// <summary>
    /// A SurfaceSlotWithRadialRouting that has Chairs attached tho it (as Additions).
    /// These Chairs must actually have a slot defined in the SurfaceSlot definition,
    /// but are not connected to the SurfaceSlot during routing.
    /// 
    /// this adjusts the route to require that Sims use a preferred chair to sit prior
    /// to routing to the SurfaceSlotWithRadialRouting.
    /// </summary>
    public class SurfaceSlotWithChairRouting : SurfaceSlotWithRadialRouting
    {
        #region Constructors

        protected SurfaceSlotWithChairRouting()
        { }

        public SurfaceSlotWithChairRouting(Slot containmentSlot,
            float radialRouteDistance,
            float routeAngleInDegrees,
            SurfaceType surfaceType,
            SurfaceHeight sHeight,
            CarrySystemPutDownRule putDownType,
            Slot[] chairSlots
            )
            : base(containmentSlot, radialRouteDistance, routeAngleInDegrees, surfaceType, sHeight, putDownType, chairSlots)
        {
        }

        public SurfaceSlotWithChairRouting(Slot containmentSlot,
            float radialRouteDistance,
            SurfaceType surfaceType,
            SurfaceHeight sHeight,
            CarrySystemPutDownRule putDownType,
            Slot[] chairSlots
            )
            : this(containmentSlot, radialRouteDistance, 360, surfaceType, sHeight, putDownType, chairSlots)
        { }

        #endregion

        /// <summary>
        /// Scans ChairSlots in order, and the first slot holding a sittable decides the result. The
        /// Sim routes to sit there through RouteToForSitting, and that result is returned even when
        /// false. forceRoute, playRouteFail and the SimLine wait are not used on that path. Only
        /// when no chair is found does the radial route in the base class run.
        /// </summary>
        public override bool RouteToSurfaceSlot(Sim a, ISurface surface, bool forceRoute, bool playRouteFail)
        {
            if (surface == null)
            {
                return false;
            }

            if (ChairSlots != null)
            {
                foreach (Slot s in ChairSlots)
                {
                    IGameObject possibleChair = surface.GetContainedObject(s);
                    if (possibleChair != null)
                    {
                        ISittable isitable = possibleChair as ISittable;
                        if (isitable != null)
                        {
                            SitData sitData;
                            Slot sitSlot;
                            object extraData;
                            return isitable.RouteToForSitting(a, 0, false, out sitData, out sitSlot, out extraData);
                        }
                    }
                }
            }
            return base.RouteToSurfaceSlot(a, surface, forceRoute, playRouteFail);
        }
    }
}
