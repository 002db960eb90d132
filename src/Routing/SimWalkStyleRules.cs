/*
 * Maps a sim's walk style to locomotion choices and back again. GetAdjustedWalkStyleForRoute reads
 * the sim's requested style and the route's length. The static helpers map a style to its
 * locomotion state name, map a hash of that name back to a style, pick the riding state for a
 * mount's gait, and classify styles for strollers and car planning. Two static caches are shared
 * by every instance, and each is filled on first use: a hash-to-style table, and minimum route
 * lengths per animation spec.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Routing
{
    // Picks the walk style a sim uses on a route: a requested style stands; AutoSelect walks,
    // hurries or runs by how long the route is, with distances that depend on the sim's age.
    public class SimWalkStyleRules
    {
        [Tunable, TunableComment("Route lengths (m) above which a child walks fast, then runs")]
        public static float[] WalkStyleChildDistanceThresholds = new float[] { 8f, 20f };
        [Tunable, TunableComment("Route lengths (m) above which a teen or adult walks fast, then runs")]
        public static float[] WalkStyleAdultDistanceThresholds = new float[] { 10f, 25f };
        /// <summary>
        /// This array has one entry, so the AutoSelect count for an elder never passes 1 and an
        /// elder never runs.
        /// </summary>
        [Tunable, TunableComment("Route lengths (m) above which an elder walks fast")]
        public static float[] WalkStyleElderDistanceThresholds = new float[] { 15f };
        [Tunable, TunableComment("Route length (m) above which a pet runs")]
        public static float kPetRunDistanceThreshold = 12f;

        /// <summary>
        /// Stays null until the first GetWalkStyleForLocomotionState call builds it.
        /// </summary>
        private static Dictionary<uint, Sim.WalkStyle> sWalkStyleByStateHash;
        /// <summary>
        /// Keyed by locomotion state, age, gender and species. Entries are only ever added, never
        /// removed.
        /// </summary>
        private static Dictionary<RouteAnimationSpec, float> sMinimumPathDistanceCache = new Dictionary<RouteAnimationSpec, float>();

        private Sim mSim;

        public SimWalkStyleRules(Sim sim)
        {
            mSim = sim;
        }

        public Sim.WalkStyle GetAdjustedWalkStyleForRoute(Route r)
        {
            Sim.WalkStyle requested = mSim.SimWalkStyle;
            if (requested != Sim.WalkStyle.AutoSelect)
            {
                return requested;
            }
            // A null route counts as length 0. With the default thresholds, that gives Walk, or
            // PetWalk for a pet.
            float length = (r != null) ? r.GetRouteLength() : 0f;
            if (mSim.IsPet)
            {
                // Pets skip the age tables. The comparison is strict, so a route of exactly 12 m
                // still gives PetWalk.
                return (length > kPetRunDistanceThreshold) ? Sim.WalkStyle.PetRun : Sim.WalkStyle.PetWalk;
            }
            float[] thresholds;
            switch (mSim.SimDescription.Age)
            {
                case CASAgeGenderFlags.Child:
                    thresholds = WalkStyleChildDistanceThresholds;
                    break;
                case CASAgeGenderFlags.Elder:
                    thresholds = WalkStyleElderDistanceThresholds;
                    break;
                // Every age other than Child and Elder, teens and adults included, uses the adult
                // table.
                default:
                    thresholds = WalkStyleAdultDistanceThresholds;
                    break;
            }
            Sim.WalkStyle[] styles = new Sim.WalkStyle[] { Sim.WalkStyle.Walk, Sim.WalkStyle.FastWalk, Sim.WalkStyle.Run };
            int index = 0;
            // The index counts the thresholds the length exceeds, stopping at the first one it
            // doesn't. For an adult on 18 m, 18 > 10 gives 1, then 18 > 25 fails, so the result is
            // FastWalk. On 30 m, both pass, giving 2, which is Run.
            while (index < thresholds.Length && length > thresholds[index])
            {
                index++;
            }
            // Math.Min caps the index at Run if a tuned table has more than two entries.
            return styles[Math.Min(index, styles.Length - 1)];
        }

        public static string GetLocomotionStateForWalkStyle(Sim.WalkStyle style)
        {
            // The state name is the enum member's name, so renaming a member changes both its
            // state name and its hash.
            return style.ToString();
        }

        public static Sim.WalkStyle GetWalkStyleForLocomotionState(uint stateNameHash)
        {
            if (sWalkStyleByStateHash == null)
            {
                sWalkStyleByStateHash = new Dictionary<uint, Sim.WalkStyle>();
                foreach (Sim.WalkStyle style in Enum.GetValues(typeof(Sim.WalkStyle)))
                {
                    // Every enum value goes in under the hash of its name, the same hash that
                    // GetWalkStyleNameHash produces for a state name.
                    sWalkStyleByStateHash[ResourceUtils.HashString32(GetLocomotionStateForWalkStyle(style))] = style;
                }
            }
            Sim.WalkStyle result;
            // An unknown hash falls back to Walk rather than failing.
            return sWalkStyleByStateHash.TryGetValue(stateNameHash, out result) ? result : Sim.WalkStyle.Walk;
        }

        public static string GetRidingLocomotionState(Sim rider, Sim.WalkStyle mountWalkStyle)
        {
            // Only PetWalk and PetTrot have their own riding states; every other gait, PetRun
            // included, rides at RideHorseRun.
            switch (mountWalkStyle)
            {
                case Sim.WalkStyle.PetWalk:
                    return GetLocomotionStateForWalkStyle(Sim.WalkStyle.RideHorseWalk);
                case Sim.WalkStyle.PetTrot:
                    return GetLocomotionStateForWalkStyle(Sim.WalkStyle.RideHorseTrot);
                default:
                    return GetLocomotionStateForWalkStyle(Sim.WalkStyle.RideHorseRun);
            }
        }

        public static bool IsWalking(Sim.WalkStyle style)
        {
            switch (style)
            {
                case Sim.WalkStyle.Walk:
                case Sim.WalkStyle.FastWalk:
                case Sim.WalkStyle.ForceWalk:
                case Sim.WalkStyle.StrollerWalk:
                case Sim.WalkStyle.ElderCaneWalk:
                case Sim.WalkStyle.Pregnant:
                    return true;
                default:
                    return false;
            }
        }

        public static bool CanUseStrollerForRequestedWalkStyle(Sim.WalkStyle requested)
        {
            // AutoSelect allows a stroller as well as any walking style, so a fast walk does, but
            // a run does not.
            return requested == Sim.WalkStyle.AutoSelect || IsWalking(requested);
        }

        public static bool ShouldEnablePlanningAsCarForGoHere(Sim.WalkStyle requested)
        {
            // FastWalk is left out here even though IsWalking accepts it.
            return requested == Sim.WalkStyle.AutoSelect || requested == Sim.WalkStyle.Walk || requested == Sim.WalkStyle.Run;
        }

        public static float CalculateMinimumLengthRouteForWalkstyle(Sim.WalkStyle style, Sim sim)
        {
            SimDescription desc = sim.SimDescription;
            // The key holds no per-sim data, so sims that share age, gender and species share one
            // entry, worked out with the first such sim's ObjectId.
            RouteAnimationSpec key = new RouteAnimationSpec(GetLocomotionStateForWalkStyle(style), (uint)desc.Age, (uint)desc.Gender, (uint)desc.Species);
            float distance;
            if (!sMinimumPathDistanceCache.TryGetValue(key, out distance))
            {
                distance = Route.CalculateMinimumDistanceForLocomotionAnimSpec(sim.ObjectId, key);
                // The engine is asked only on a cache miss, so each key is computed once.
                sMinimumPathDistanceCache.Add(key, distance);
            }
            return distance;
        }
    }
}
