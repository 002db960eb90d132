/*
 * Defines the Greenleaf herb by tying the HerbGreenleaf buff to Herb's HerbBuff override and
 * publishing two tunable values as read-only statics. kNauseaMultiplier feeds both
 * sNauseaMultiplier and the NauseaChanceMultiplier override.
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
    public class Greenleaf : Herb
    {
        [Tunable, TunableComment("Range: Float.  Description: Chance of Nausea multiplier when ingesting Greenleaf.")]
        private static float kNauseaMultiplier = 1f;

        public static float sNauseaMultiplier
        {
            get { return kNauseaMultiplier; }
        }

        [Tunable, TunableComment("Range: Float.  Description: Weight loss bump while having Greenleaf moodlet.")]
        private static float kWeightlossRateBump = 0.2f;

        /// <summary>
        /// Starts at 0.2 and is returned unchanged, so the caller decides how it combines with the
        /// weight-loss rate.
        /// </summary>
        public static float WeightlossRateBump
        {
            get { return kWeightlossRateBump; }
        }

        /// <summary>
        /// Public and writable; HerbBuff reads it on each call, so a reassignment also affects
        /// existing instances.
        /// </summary>
        public static BuffNames sHerbBuff = BuffNames.HerbGreenleaf;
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
