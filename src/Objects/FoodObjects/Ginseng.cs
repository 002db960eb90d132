/*
 * Ginseng herb: gives Herb its buff, a doubled nausea chance and a quartered buff duration. The
 * static getters feed Herb's static constructor when it builds the "Ginseng" map entry. The
 * overrides feed a HerbData built from a Ginseng object. Both read the same tunables.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class Ginseng : Herb
    {
        /// <summary>
        /// Herb's static constructor reads this, so the map entry keeps whatever value the tunable
        /// held at that moment.
        /// </summary>
        public static float sNauseaMultiplier
        {
            get
            {
                return kNauseaMultiplier;
            }
        }

        public static float sBuffMultiplier
        {
            get
            {
                return kBuffDurationMultiplier;
            }
        }

        [Tunable]
        [TunableComment("Range: Float.  Description: Chance of Nausea multiplier when ingesting Ginseng.")]
        private static float kNauseaMultiplier = 2f;

        /// <summary>
        /// Example: eaten raw with a quality multiplier of 1, the buff lasts 8 × 1 × 0.25 × 60 =
        /// 120 minutes.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float.  Description: Multiplier applied to Ginseng Buff duration.")]
        private static float kBuffDurationMultiplier = .25f;

        public static BuffNames sHerbBuff = BuffNames.HerbGinseng;

        protected override BuffNames HerbBuff
        {
            get
            {
                return sHerbBuff;
            }
        }

        protected override float NauseaChanceMultiplier
        {
            get
            {
                return kNauseaMultiplier;
            }
        }

        protected override float BuffDurationMultiplier
        {
            get
            {
                return kBuffDurationMultiplier;
            }
        }
    }
}
