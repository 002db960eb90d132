/*
 * Defines the Bumbleleaf herb by tying the HerbBumbleleaf buff to Herb's HerbBuff override and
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
    public class Bumbleleaf : Herb
    {
        [Tunable, TunableComment("Range: Float.  Description: Chance of Nausea multiplier when ingesting Bumbleleaf.")]
        private static float kNauseaMultiplier = 1f;

        public static float sNauseaMultiplier
        {
            get { return kNauseaMultiplier; }
        }

        [Tunable, TunableComment("Range: Float.  Description: Length of time (minutes) a Sim can survive being on Fire while having Bumbleleaf moodlet.")]
        private static float kOnFireTimeout = 120f;

        /// <summary>
        /// Returns the raw value in minutes, starting at 120, with no conversion, so any caller
        /// must treat it as minutes.
        /// </summary>
        public static float OnFireTimeout
        {
            get { return kOnFireTimeout; }
        }

        /// <summary>
        /// Public and writable; HerbBuff reads it on each call, so a reassignment also affects
        /// existing instances.
        /// </summary>
        public static BuffNames sHerbBuff = BuffNames.HerbBumbleleaf;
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
