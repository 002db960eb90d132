/*
 * Plans a route that brings a sim to a spot in a ring around a target, facing it, so a photo can
 * be taken with line of sight. Candidate spacing comes from the ring's area and a cone angle. If
 * the planned spot is not grounded, the route is limited to the target's room and planned again.
 * Radian constants for common angles are exposed alongside.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Situations;
using Sims3.UI;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.Skills
{

    public static class PhotographableUtil
    {
        /// <summary>
        /// Turns a single radius into a ring from 90% to 110% of it; a radius of 2 gives 1.8 to
        /// 2.2.
        /// </summary>
        public static Route GetRouteForTakePhoto(Sim actor, GameObject target, float radius, float coneAngle)
        {
            return GetRouteForTakePhoto(actor, target, radius * 0.9f, radius * 1.1f, coneAngle);
        }

        public static Route GetRouteForTakePhoto(Sim actor, GameObject target, float minRadius, float maxRadius, float coneAngle)
        {
            float sim_neck = actor.GetPositionOfSlot(Sim.ContainmentSlots.Glasses).y - actor.PositionOnFloor.y;
            BoundingBox target_bb = target.BoundingBox;
            float targetHeight = Math.Abs(target_bb.max.y - target_bb.min.y) - sim_neck;
            float gVerticalOffset = targetHeight / 2f;
            Route route = actor.CreateRoute();
            Sims3.SimIFace.RouteDestinations.RadialRangeDestination radialDest = new Sims3.SimIFace.RouteDestinations.RadialRangeDestination();
            radialDest.mTargetObject = target;
            radialDest.mCenterPoint = target.Position;
            radialDest.mfMinRadius = minRadius;
            radialDest.mfMaxRadius = maxRadius;
            radialDest.mFacingPreference = RouteOrientationPreference.Center;
            radialDest.ScoreFunctionWeights[6] = 100f;
            float kConstantTestConeAngle = coneAngle;
            // This is the difference of the squared radii, which is proportional to the ring's
            // area.
            float radiBandSize = radialDest.mfMaxRadius * radialDest.mfMaxRadius - radialDest.mfMinRadius * radialDest.mfMinRadius;
            float kSqrToSearchForCandidates = kConstantTestConeAngle * radiBandSize;
            // Worked example: radii of 1.8 and 2.2 with a cone angle of 1 give 4.84 - 3.24 = 1.6,
            // then 1.6 / 100 = 0.016, and the square root gives a spacing of about 0.126.
            float candidateSpacing = (float)Math.Sqrt((kSqrToSearchForCandidates / 100f));
            radialDest.mfPreferredSpacing = candidateSpacing;
            radialDest.mfRayCastVerticalOffset = 1.6f;
            route.AddDestination(radialDest);
            route.SetOption(Route.RouteOption.ExecuteEdgeScripts, true);
            route.SetOption(Route.RouteOption.DoLineOfSightTest, true);
            route.SetOption(Route.RouteOption.UseLineOfSight, true);
            RoutePlanResult result = route.Plan();
            // When the planned destination is not on grounded terrain, the route is restricted to
            // the target's lot and room and planned again. The route itself is returned, not the
            // plan result.
            if (World.GetTerrainType(result.mDestination) == TerrainType.NOT_GROUNDED)
            {
                route.SetValidRooms(target.LotCurrent.LotId, new int[] { target.RoomId });
                result = route.Plan();
            }
            return route;
        }
        /// <summary>
        /// These are 2π, 3π/2, π and π/2 in radians.
        /// </summary>
        public static float Angle360 = 6.2831855f;
        public static float Angle270 = 4.712389f;
        public static float Angle180 = 3.1415927f;
        public static float Angle90 = 1.5707964f;
    }
}
