/*
 * Defines the Peppermint herb, which only binds the HerbPeppermint buff and a tunable nausea
 * multiplier starting at 0.5, shared by sNauseaMultiplier and the NauseaChanceMultiplier override.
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
    public class Peppermint : Herb
    {
        [Tunable, TunableComment("Range: Float.  Description: Chance of Nausea multiplier when ingesting Peppermint.")]
        private static float kNauseaMultiplier = 0.5f;

        public static float sNauseaMultiplier
        {
            get { return kNauseaMultiplier; }
        }


        /// <summary>
        /// Public and writable, and it is read on each HerbBuff call.
        /// </summary>
        public static BuffNames sHerbBuff = BuffNames.HerbPeppermint;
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
