/*
 * Defines a buff that lowers a Sim's skill gain for the three influence skills while it is active,
 * and exposes two performance drop values through its instance. OnAddition subtracts the tunable
 * multiplier from the Nerd, Rebel and Socialite gain modifiers, and OnRemoval adds the same value
 * back to the same three skills. The two hooks must stay paired: changing one skill list without
 * the other leaves a changed modifier on the Sim after the buff ends. The tunables are static, so
 * every instance on every Sim reads the same values. BuffGeniusIQ has the same structure with Add
 * and Subtract swapped.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Seasons;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffBrainDead

    /// <summary>
    /// The BuffBrainDead class
    /// </summary>
    public class BuffBrainDead : Buff
    {
        /// <summary>
        /// In OnAddition this value goes through SubtractFromSkillGainModifier, the mirror of the
        /// call Genius IQ uses, and OnRemoval adds it back with the matching call.
        /// </summary>
        [Tunable]
        [TunableComment("Skill drop multiplier for influence to social groups.")]
        private static float kInfluenceSkillDropMultiplier = 1.15f;
        /// <summary>
        /// Tunable returned by GetPerformanceDropSimStudying; its default of 1.15 equals
        /// BuffGeniusIQ's boost value.
        /// </summary>
        [Tunable]
        [TunableComment("Performance multiplier drop to Sim in class and studying for tests")]
        private static float kPerformanceDropMultiplier = 1.15f;
        /// <summary>
        /// Teen counterpart, returned by GetPerformanceDropTeenSimStudying; its default is also
        /// 1.15.
        /// </summary>
        [Tunable]
        [TunableComment("Teen performance multiplier drop for Sim in school")]
        private static float kTeenPerformanceDropMultiplier = 1.15f;

        /// <summary>
        /// OnAddition and OnRemoval both read this one property, so the amount subtracted and the
        /// amount added back come from the same tunable; at the default, each skill has 1.15
        /// subtracted and then 1.15 added.
        /// </summary>
        public static float InfluenceSkillDropMultiplier
        {
            get
            {
                return kInfluenceSkillDropMultiplier;
            }
        }
        public static float PerformanceDropMultiplier
        {
            get
            {
                return kPerformanceDropMultiplier;
            }
        }
        public static float TeenPerformanceDropMultiplier
        {
            get
            {
                return kTeenPerformanceDropMultiplier;
            }
        }

        public BuffBrainDead(BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Creates the per-Sim instance, passing this buff's guid, effect value and timeout in Sim
        /// minutes.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceBrainDead(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// Subtracts the same amount from the Nerd, Rebel and Socialite influence skills. OnRemoval
        /// adds it back to the same three skills.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceNerd, InfluenceSkillDropMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceRebel, InfluenceSkillDropMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceSocialite, InfluenceSkillDropMultiplier);
            // The base addition runs only after all three influence modifiers have been lowered.
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceNerd, InfluenceSkillDropMultiplier);
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceRebel, InfluenceSkillDropMultiplier);
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceSocialite, InfluenceSkillDropMultiplier);
            // The base removal runs after the three modifiers are restored.
            base.OnRemoval(bm, bi);
        }

        /// <summary>
        /// Empty override: timing out triggers no follow-up buff and skips the base OnTimeout.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
        }

        /// <summary>
        /// The BuffInstanceBrainDead type
        /// </summary>
        public class BuffInstanceBrainDead : BuffInstance
        {
            public BuffInstanceBrainDead()
            {
            }

            public BuffInstanceBrainDead(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Copies the four base values into a new instance; this type holds no other
            /// per-instance state to carry over.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceBrainDead(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Adds nothing to the base disposal; the skill modifiers are restored in OnRemoval,
            /// not here.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                base.Dispose(bm);
            }

            /// <summary>
            /// Returns the static tunable, so the result is the same for every instance and every
            /// Sim; 1.15 by default.
            /// </summary>
            public float GetPerformanceDropSimStudying()
            {
                return BuffBrainDead.PerformanceDropMultiplier;
            }

            /// <summary>
            /// Teen counterpart, also read from the shared static tunable.
            /// </summary>
            public float GetPerformanceDropTeenSimStudying()
            {
                return BuffBrainDead.TeenPerformanceDropMultiplier;
            }
        }
    }

    #endregion BuffBrainDead
}
