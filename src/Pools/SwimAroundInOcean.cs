/*
 * Takes a Sim into the ocean and has it swim to a random nearby point. Test offers it to a Sim
 * already swimming in the ocean, or to a Sim on a beach lot. For the beach case, the nearest
 * swimming point must lie within kMaxDistanceBeachFromOcean and must not be fake salt water while
 * ponds are not liquid. Run first routes a Sim not yet in the ocean to the nearest swimming point,
 * remembering the lot it left. It then picks a point within kDistanceSwimAround and routes there.
 * Run switches on the steering option that ignores the water surface, and Cleanup switches it off.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.ThoughtBalloons;
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
namespace Sims3.Gameplay.Pools
{
    internal sealed class SwimAroundInOcean : Interaction<Sim, Sim>
    {
        /// <summary>
        /// Search radius passed to World.FindNearbyPointToSwimTo when Run picks the next swim
        /// target.
        /// </summary>
        [Tunable, TunableComment("Range: positive floats. distance sims will swim around around ocean. Something large like 10 is good.")]
        static float kDistanceSwimAround = 10f;

        [Tunable, TunableComment("Range: positive floats. Depth of water sims will use when swimming around around ocean - keep this low, around 2.")]
        public static float kSwimAroundDepth = 2f;

        /// <summary>
        /// Measured from the beach lot's position, not the Sim's, to the nearest swimming point.
        /// </summary>
        [Tunable, TunableComment("Range: positive floats - in meters. When a sim is at the beach, the ocean must be at least this close to the beach lot for the sim to consider autonomously swimming in it.")]
        static float kMaxDistanceBeachFromOcean = 500f;      

        public static readonly ISoloInteractionDefinition Singleton = new Definition();

        private sealed class Definition : SoloSimInteractionDefinition<SwimAroundInOcean>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Without an ocean, the interaction is never offered; GetIconKey also reads
                // Ocean.Singleton.
                if (Ocean.Singleton == null)
                {
                    return false;
                }

                if (a != target)
                {
                    return false;
                }

                // A swimming Sim passes only if it is in the ocean, so Sims in pools never see
                // this. The beach checks below apply only to Sims who are not swimming.
                SwimmingInPool pool = a.Posture as SwimmingInPool;
                if (pool != null)
                {
                    return pool.ContainerIsOcean;
                }
                else
                {
                    // test to see if the beachlot is close enough to an ocean object and then player can consider swimming there
                    if (a.LotCurrent == null)
                        return false;

                    if (a.LotCurrent.CommercialLotSubType != CommercialLotSubType.kEP3_Beach)
                        return false;

                    Vector3 nearestSwimPos = Vector3.Zero;
                    Vector3 outPos = Vector3.Zero;
                    // Only the third argument is used afterwards.
                    if (!World.GetNearestSwimmingPoint(a.LotCurrent.Position, ref outPos, ref nearestSwimPos))
                    {
                        return false;
                    }

                    if ((nearestSwimPos - a.LotCurrent.Position).Length() > kMaxDistanceBeachFromOcean)
                    {
                        return false;
                    }

                    // if the sim is going to play in saltwater AND saltwater ponds are off
                    if (World.GetTerrainType(nearestSwimPos) == TerrainType.FakeSaltWater && !PondManager.ArePondsLiquid())
                    {
                        return false;
                    }

                    return true;
                }
            }
        }

        protected override bool Run()
        {
            // check if Sim was already swimming in the ocean before this interaction was pushed
            SwimmingInPool pool = Actor.Posture as SwimmingInPool;
            // Stays null for a Sim already in the ocean, so LotIdToReturnTo is left untouched for
            // that Sim.
            Lot oldLot = null;
            if (pool == null || !pool.ContainerIsOcean)
            {
                // sim is not swimming in the ocean yet - need to pathplan to ocean first
                oldLot = Actor.LotCurrent;
                Vector3 nearestSwimPos = Vector3.Zero;
                Vector3 outPos = Vector3.Zero;
                // This search starts from the Sim's position, while Test measured from the lot
                // position.
                if (!World.GetNearestSwimmingPoint(Actor.Position, ref outPos, ref nearestSwimPos))
                {
                    return false;
                }

                Route route = Actor.CreateRoute();
                route.SetOption(Route.RouteOption.CanSwim, true);
                route.SetOption(Route.RouteOption.DisableCarpoolRoute, true);
                route.SetOption2(Route.RouteOption2.DesireSLPA2, false);
                RoutePlanResult result = route.PlanToPoint(nearestSwimPos);

                if (!result.Succeeded())
                {
                    return false;
                }

                // Left on after routing; Cleanup turns it off, which also covers the early returns
                // below.
                Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.IgnoreWaterSurface, true);
                if (!Actor.DoRoute(route))
                {
                    return false;
                }
            }

            // we have finished swimming to the ocean from the beach, now we start swimming around in it
            Vector3 nearPointValid = this.Actor.Position;
            // FindNearbyPointToSwimTo writes the chosen point into nearPointValid, starting from
            // where the Sim now is.
            Vector3 nearPointToCheckValid = this.Actor.Position;
         
            // pick a random nearby swimming point
            if (!World.FindNearbyPointToSwimTo(nearPointToCheckValid, SwimAroundInOcean.kDistanceSwimAround, kSwimAroundDepth, ref nearPointValid))
            {
                return false;
            }
            
            // Every earlier failure returns before this, so commodity updates are never left
            // started.
            BeginCommodityUpdates();

            // Unlike the swim-out route, this route avoids steep slopes, disallows elevators and
            // enables the SLPA and self walk-by on wander options.
            Route route1 = Actor.CreateRoute();
            route1.SetOption(Route.RouteOption.CanSwim, true);
            route1.SetOption(Route.RouteOption.DisableCarpoolRoute, true);
            route1.SetOption(Route.RouteOption.AvoidSteepSlopes, true);
            route1.SetOption(Route.RouteOption.AllowElevators, false);
            route1.SetOption(Route.RouteOption.DesireSLPA, true);
            route1.SetOption2(Route.RouteOption2.DesireSLPA2, false);
            route1.SetOption2(Route.RouteOption2.SelfWalkbyWhenWander, true);
            RoutePlanResult result1 = route1.PlanToPoint(nearPointValid);

            bool succeeded = false;
            if (result1.Succeeded())
            {
                Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.IgnoreWaterSurface, true);
                succeeded = Actor.DoRoute(route1);
            }
            // check if Sim is still swimming in the ocean
            pool = Actor.Posture as SwimmingInPool;
            if (pool == null || !pool.ContainerIsOcean)
            {
                // route ended up in a different place and maybe even on land, this routing operation shouldn't really end up leaving a sim anywhere other than ocean
                succeeded = false;
            }

            // Only a Sim that swam out from land during this run records the lot it left, and only
            // if it still has a swimming posture.
            if (pool != null && oldLot != null)
            {
                pool.LotIdToReturnTo = oldLot.LotId;
            }
            
            EndCommodityUpdates(succeeded);

            return succeeded;
        }

        public override void Cleanup()
        {
            // Undoes the steering option set in Run, on every exit path.
            Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.IgnoreWaterSurface, false);
            base.Cleanup();
        }

        public override ThumbnailKey GetIconKey()
        {
            return Ocean.Singleton.GetThumbnailKey();
        }
    }
}
