/*
 * Picks the walk style a boat uses on a route. It adds the distance left on the first path to the
 * lengths of any boat paths that directly follow it. Motor boats and rafts switch to the slow
 * style when that total is no longer than the minimum distance the normal locomotion animation
 * needs, and the caller's flag is then set. Minimum distances are computed once per animation spec
 * and kept in a static cache, which the first call to GetAdjustedWalkStyleForRoute creates.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Routing
{
	public static class BoatWalkStyleRules
	{
		/// <summary>
		/// Cache of minimum distances, keyed by animation spec. Entries are never removed, so the
		/// engine computes each spec at most once while the static field lives.
		/// </summary>
		private static Dictionary<RouteAnimationSpec, float> sMinimumPathDistanceCache;

		public static Sim.WalkStyle GetAdjustedWalkStyleForRoute(Route r, IBoat boat, ref bool forcedSlowWalkStyle)
		{
			if (sMinimumPathDistanceCache == null)
			{
				sMinimumPathDistanceCache = new Dictionary<RouteAnimationSpec, float>();
			}
			if (!r.PlanResult.Succeeded())
			{
				// A failed plan with no paths, or with an empty first path, counts as distance
				// zero. Zero is always at or below the minimum, so motor boats and rafts get the
				// slow style. A failed plan whose first path has positive length falls through and
				// is measured like a successful one.
				if (r.GetNumPaths() == 0 || r.GetPathLength(0u) <= 0f)
				{
					return PostProcessWalkStyle(0f, boat, ref forcedSlowWalkStyle);
				}
			}
			_ = boat.Position;
			Vector3 pToPos = r.PlanResult.mDestination;
			float remainingLength = r.GetPathDistanceRemaining(0u);
			r.GetPathEndPoint(0u, ref pToPos);
			uint numPaths = r.GetNumPaths();
			// Walks forward from path 1 and stops at the first path that is not a boat path.
			// Example: 4 left on path 0, then Boat 3, then a walk path: 4 + 3 = 7.
			if (numPaths > 1)
			{
				uint num = 1u;
				r.GetPathData(0u);
				do
				{
					PathData pathData = r.GetPathData(num);
					PathType type = r.GetPathData(num).PathType;
					if (pathData.PathType != PathType.Boat)
					{
						break;
					}
					remainingLength += r.GetPathLength(num);
					r.GetPathEndPoint(num, ref pToPos);
					num++;
				}
				while (num < numPaths);
			}
			return PostProcessWalkStyle(remainingLength, boat, ref forcedSlowWalkStyle);
		}

		private static Sim.WalkStyle PostProcessWalkStyle(float distance, IBoat boat, ref bool forcedSlowWalkStyle)
		{
			float num = 0f;
			BoatType boatType = boat.GetBoatType();
			Sim.WalkStyle walkStyle = boat.GetBoatWalkStyle(false);
			// Other boat types keep the normal style whatever the distance.
			if (boatType == BoatType.MotorBoat || boatType == BoatType.Raft)
			{
				num = CalculateMinimumLengthRouteForWalkstyle(walkStyle, boat);
				// The comparison is inclusive, so a route exactly as long as the minimum is also
				// forced slow. The flag is only ever set to true here, never cleared.
				if (distance <= num)
				{
					walkStyle = boat.GetBoatWalkStyle(true);
					forcedSlowWalkStyle = true;
				}
			}
			return walkStyle;
		}

		public static float CalculateMinimumLengthRouteForWalkstyle(Sim.WalkStyle style, IBoat routingBoat)
		{
			string locomotionStateForWalkStyle = SimWalkStyleRules.GetLocomotionStateForWalkStyle(style);
			CASAgeGenderFlags cASAgeGenderFlags = routingBoat.GetBoatSpecies();
			// The key pairs the locomotion state with two masked slices of the boat's species
			// flags.
			RouteAnimationSpec key = new RouteAnimationSpec(locomotionStateForWalkStyle, (uint)cASAgeGenderFlags & 0x7Fu, 0u, (uint)cASAgeGenderFlags & 0xCF00u);
			if (!sMinimumPathDistanceCache.TryGetValue(key, out var value))
			{
				value = Route.CalculateMinimumDistanceForLocomotionAnimSpec(routingBoat.ObjectId, key);
				sMinimumPathDistanceCache.Add(key, value);
			}
			return value;
		}
	}
}
