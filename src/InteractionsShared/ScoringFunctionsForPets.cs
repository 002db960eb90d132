/*
 * Turns a target pet's motive levels into multipliers that autonomy uses to score interactions
 * aimed at pets. The hunger, energy, social and hygiene functions pass through
 * ConvertValueToMultiplier. It hands the work to the baby and toddler converter, using a
 * per-motive maximum from GetMaxMotiveDesire, then raises the result to a tunable floor. The
 * horse-stall function uses ConvertValueToMultiplierInverse instead, which is a plain ratio of the
 * motive to its tuned maximum. GetMaxMotiveDesire looks in the static sMaxMotiveDesires table
 * first and reads the pet's motive tuning on a miss.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.InteractionsShared
{
    /// <summary>
    /// These scoring functions are mainly for pets. 
    /// </summary>
    public static class ScoringFunctionsForPets
    {
        /// <summary>
        /// Each of these minimums is the lowest value its scoring function returns, and it is also
        /// the value returned when the target is not a valid pet.
        /// </summary>
        [Tunable, TunableComment("Minimum multiplier returned by the scoring function for pet Energy. Range: float less than 1.0. This is so sims will still consider doing certain interactions to pets even if the pet has decently high energy")]
        private static float kMinEnergyMultiplier = 0.25f;

        [Tunable, TunableComment("Minimum multiplier returned by the scoring function for pet Hygiene. Range: float less than 1.0. This is so sims will still consider doing certain interactions to pets even if the pet has decently high hygiene")]
        private static float kMinHygieneMultiplier = 0.5f;

        [Tunable, TunableComment("Minimum multiplier returned by the scoring function for pet Hunger. Best to leave it below 1.0. This is so sims will still consider doing certain interactions to pets even if the pet is full. Try keeping this low, otherwise pets might repeatedly reject feeding them treats")]
        private static float kMinHungerMultiplier = 0.2f;

        [Tunable, TunableComment("Minimum multiplier returned by the scoring function for pet Social. Best to leave it below 1.0. This is so sims will still consider doing certain interactions to pets even if the pet has full social")]
        private static float kMinSocialMultiplier = 0.8f;

        /// <summary>
        /// Returns the top Y value of the motive's tuning curve for this pet, unless the table
        /// already holds a value for the motive. TryGetValue sets val to 0 on a miss, so the
        /// initializer never survives, and a pet with no tuning for the motive gets 0.
        /// </summary>
        private static float GetMaxMotiveDesire(Sim pet, CommodityKind motive)
        {
            float val = ScoringFunctionsForBabiesAndToddlers.HungerIntensity;
            
            // Get the cached result from our lookup table
            if (!sMaxMotiveDesires.TryGetValue(motive, out val))
            {
                // We don't have a cached value..

                // If the sim has the motive, we need to get it's tuning now to figure out the Max range..
                MotiveTuning tuning = pet.GetMotiveTuning(motive);
                if (tuning != null)
                {
                    val = tuning.Curve.MaxY;
                }
            }

            return val;
        }

        /// <summary>
        /// Only a lower clamp is applied. With a minimum of 0.2, a raw value of 0.05 returns 0.2,
        /// while 0.7 is returned unchanged.
        /// </summary>
        public static float ConvertValueToMultiplier(Sim sim, CommodityKind motive, float minValue)
        {
            float value = ScoringFunctionsForBabiesAndToddlers.ConvertValueToMultiplier(sim, motive, GetMaxMotiveDesire(sim, motive));
            
            if (value < minValue)
            {
                return minValue;
            }
            else
            {
                return value;
            }
        }

        [ScoringFunction]
        public static float AutonomousLetHorseOutOfBoxStallScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
        {
            // A target that is not a horse returns 1, which leaves the score unchanged.
            Sim target = interactionObjectPair.Target as Sim;

            if (target != null && target.IsHorse)
            {
                return ConvertValueToMultiplierInverse(target, CommodityKind.Energy);
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns 0 for a sleeping Sim, 1 when the motive is at its maximum, and otherwise value /
        /// Tuning.Max with negatives raised to 0. For example, 50 out of 100 gives 0.5. The sleep
        /// check comes first, so a sleeping horse at full energy still returns 0. A missing motive
        /// also gives 0.
        /// </summary>
        public static float ConvertValueToMultiplierInverse(Sim sim, CommodityKind motive)
        {
            if ( sim.IsSleeping )
            {
                return 0;
            }

            if ( sim.Motives.IsMax(motive) )
            {
                return 1;
            }

            float value = 0;
            Motive m = sim.Motives.GetMotive(motive);
            if (m != null)
            {
                value = m.Value / m.Tuning.Max;
                if (value < 0f)
                {
                    value = 0f;
                }
            }

            return value;
        }

        [ScoringFunction]
        public static float PetHungerScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
        {
            Sim target = interactionObjectPair.Target as Sim;

            if (target != null)
            {
                float mult = ConvertValueToMultiplier(target, CommodityKind.Hunger, kMinHungerMultiplier);
                return mult;
            }
            else
            {
                return kMinHungerMultiplier;
            }
        }

        [ScoringFunction]
        public static float PetEnergyScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
        {
            Sim target = interactionObjectPair.Target as Sim;

            if (target != null && target.IsHorse)
            {
                float mult = ConvertValueToMultiplier(target, CommodityKind.Energy, kMinEnergyMultiplier);
                return mult;
            }
            else
            {
                return kMinEnergyMultiplier;
            }
        }

        [ScoringFunction]
        public static float PetHygieneScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
        {
            Sim target = interactionObjectPair.Target as Sim;

            if (target != null && target.SimDescription.TeenOrAbove)
            {
                float mult = ConvertValueToMultiplier(target, CommodityKind.Hygiene, kMinHygieneMultiplier);
                return mult;
            }
            else
            {
                return kMinHygieneMultiplier;
            }
        }

        [ScoringFunction]
        public static float PetSocialScoringFunction(Sim Actor, InteractionObjectPair interactionObjectPair)
        {
            Sim target = interactionObjectPair.Target as Sim;

            if (target != null)
            {
                return ConvertValueToMultiplier(target, CommodityKind.Social, kMinSocialMultiplier);
            }
            else
            {
                return kMinSocialMultiplier;
            }
        }

        /// <summary>
        /// Keyed only by motive, so a stored maximum applies to every pet, and the static table is
        /// shared by every call in the process.
        /// </summary>
        private static Dictionary<CommodityKind,float> sMaxMotiveDesires = new Dictionary<CommodityKind,float>();
    }
}
