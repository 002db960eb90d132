/*
 * Defines the Licorice herb, whose nausea multiplier starts at 2, and exposes it together with a
 * hunger decay multiplier as read-only statics. kNauseaMultiplier feeds both sNauseaMultiplier and
 * the NauseaChanceMultiplier override.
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
    public class Licorice : Herb
    {
        [Tunable, TunableComment("Range: Float.  Description: Chance of Nausea multiplier when ingesting Licorice.")]
        private static float kNauseaMultiplier = 2f;

        public static float sNauseaMultiplier
        {
            get { return kNauseaMultiplier; }
        }

        [Tunable, TunableComment("Range: Float.  Description: Hunger decay multiplier while having Licorice moodlet.")]
        private static float kHungerDecayMultiplier = 0.7f;

        /// <summary>
        /// Starts at 0.7, below 1, and is returned raw, so any use of it is left to the caller.
        /// </summary>
        public static float HungerDecayMultiplier
        {
            get { return kHungerDecayMultiplier; }
        }

        /// <summary>
        /// Public and writable; HerbBuff reads it on each call, so a reassignment also affects
        /// existing instances.
        /// </summary>
        public static BuffNames sHerbBuff = BuffNames.HerbLicorice;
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
