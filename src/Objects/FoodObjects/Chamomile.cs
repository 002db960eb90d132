/*
 * Defines the Chamomile herb by tying the HerbChamomile buff to Herb's HerbBuff override and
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
    public class Chamomile : Herb
    {
        [Tunable, TunableComment("Range: Float.  Description: Chance of Nausea multiplier when ingesting Chamomile.")]
        private static float kNauseaMultiplier = 1f;

        public static float sNauseaMultiplier
        {
            get { return kNauseaMultiplier; }
        }

        [Tunable, TunableComment("Range: Float.  Description: Influence skill rate bump while having Chamomile moodlet.")]
        private static float kInfluenceSkillRateBump = .15f;

        /// <summary>
        /// Starts at .15 and is returned unchanged, so the caller decides how it combines with the
        /// influence skill rate.
        /// </summary>
        public static float InfluenceSkillRateBump
        {
            get { return kInfluenceSkillRateBump; }
        }

        /// <summary>
        /// Public and writable; HerbBuff reads it on each call, so a reassignment also affects
        /// existing instances.
        /// </summary>
        public static BuffNames sHerbBuff = BuffNames.HerbChamomile;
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
