/*
 * Defines the Basil herb by binding the HerbBasil buff to Herb's overridable HerbBuff property and
 * exposing four tunable values as read-only statics. kNauseaMultiplier is returned both by the
 * static sNauseaMultiplier getter and by the NauseaChanceMultiplier override, so one tuning value
 * drives both. The opportunity, promotion and career-gain multipliers are only stored and returned
 * here, and nothing in this class applies them.
 */
using System;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Decorations;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class Basil : Herb
    {
        [Tunable, TunableComment("Range: Float.  Description: Chance of Nausea multiplier when ingesting Basil.")]
        private static float kNauseaMultiplier = 1f;

        /// <summary>
        /// Static access to the same value the instance override returns, so callers can read it
        /// without a Basil object.
        /// </summary>
        public static float sNauseaMultiplier
        {
            get { return kNauseaMultiplier; }
        }

        [Tunable, TunableComment("Range: Float.  Description: Opportunity award multiplier while Sim has Basil moodlet.")]
        private static float kOpportunityAwardMultiplier = 1.10f;

        public static float OpportunityAwardMultiplier
        {
            get { return kOpportunityAwardMultiplier; }
        }


        [Tunable, TunableComment("Range: Float.  Description: Career promotion bonus multiplier while Sim has Basil moodlet.")]
        private static float kCareerPromotionBonusMultiplier = 1.10f;

        public static float CareerPromotionBonusMultiplier
        {
            get { return kCareerPromotionBonusMultiplier; }
        }


        [Tunable, TunableComment("Range: Float.  Description: Career gain multiplier while Sim has Basil moodlet.")]
        private static float kCareerGainMultiplier = 1.05f;

        public static float CareerGainMultiplier
        {
            get { return kCareerGainMultiplier; }
        }


        /// <summary>
        /// Public and writable, and HerbBuff reads it on every call, so reassigning it changes what
        /// every Basil instance reports.
        /// </summary>
        public static BuffNames sHerbBuff = BuffNames.HerbBasil;
        protected override BuffNames HerbBuff
        {
            get { return sHerbBuff; }
        }

        protected override float NauseaChanceMultiplier
        {
            get { return kNauseaMultiplier; }
        }
    }
}
