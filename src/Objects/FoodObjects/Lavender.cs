/*
 * Defines the Lavender herb, whose nausea multiplier starts at 0.5, and exposes it together with a
 * sleeping energy multiplier as read-only statics. kNauseaMultiplier feeds both sNauseaMultiplier
 * and the NauseaChanceMultiplier override.
 */
using System;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class Lavender : Herb
    {
        [Tunable, TunableComment("Range: Float.  Description: Chance of Nausea multiplier when ingesting Lavender.")]
        private static float kNauseaMultiplier = 0.5f;

        public static float sNauseaMultiplier
        {
            get { return kNauseaMultiplier; }
        }


        [Tunable, TunableComment("Range: Float.  Description: Energy regeneration multiplier while sleeping when Sim has Lavender moodlet.")]
        private static float kEnergyRateWhileSleepingMultiplier = 1.10f;

        /// <summary>
        /// Starts at 1.10 and is returned raw; this class never applies it.
        /// </summary>
        public static float EnergyRateWhileSleepingMultiplier
        {
            get { return kEnergyRateWhileSleepingMultiplier; }
        }


        /// <summary>
        /// Public and writable, and it is read on each HerbBuff call.
        /// </summary>
        public static BuffNames sHerbBuff = BuffNames.HerbLavender;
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
