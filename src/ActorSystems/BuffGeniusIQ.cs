/*
 * Defines a buff that raises a Sim's skill gain for the three influence skills while it lasts, and
 * exposes two study performance boosts through its instance. OnAddition adds the influence
 * multiplier to the Nerd, Rebel and Socialite gain modifiers, and OnRemoval subtracts the same
 * value from the same three, so the two skill lists must be changed together. All three tunables
 * are static and shared by every instance. BuffBrainDead uses the same structure in the other
 * direction.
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
    #region BuffGeniusIQ

    /// <summary>
    /// The BuffGeniusIQ class
    /// </summary>
    public class BuffGeniusIQ : Buff
    {
        /// <summary>
        /// Amount added to each influence skill's gain modifier in OnAddition and subtracted in
        /// OnRemoval; its default of 1.15 equals BuffBrainDead's drop.
        /// </summary>
        [Tunable]
        [TunableComment("Skill gain multiplier for influence to social groups.")]
        private static float kInfluenceSkillGainMultiplier = 1.15f;
        /// <summary>
        /// Returned by GetPerformanceBoostSimStudying.
        /// </summary>
        [Tunable]
        [TunableComment("Performance multiplier boost to Sim in class and studying for tests")]
        private static float kPerformanceGainMultiplier = 1.15f;
        /// <summary>
        /// Returned by GetPerformanceBoostTeenSimStudying for the teen case.
        /// </summary>
        [Tunable]
        [TunableComment("Teen performance multiplier for Sim in school")]
        private static float kTeenPerformanceGainMultiplier = 1.15f;

        /// <summary>
        /// Both hooks read this one property, so a Sim that gains and then loses the buff has 1.15
        /// added and then 1.15 subtracted on each of the three skills at the default value.
        /// </summary>
        public static float InfluenceSkillGainMultiplier
        {
            get
            {
                return kInfluenceSkillGainMultiplier;
            }
        }
        public static float PerformanceGainMultiplier
        {
            get
            {
                return kPerformanceGainMultiplier;
            }
        }
        public static float TeenPerformanceGainMultiplier
        {
            get
            {
                return kTeenPerformanceGainMultiplier;
            }
        }

        public BuffGeniusIQ(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            // Creates the instance type that carries the two performance getters.
            return new BuffInstanceGeniusIQ(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Nerd, Rebel and Socialite each get the same amount; the base addition runs only
            // after all three.
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceNerd, InfluenceSkillGainMultiplier);
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceRebel, InfluenceSkillGainMultiplier);
            bm.Actor.SkillManager.AddToSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceSocialite, InfluenceSkillGainMultiplier);
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Must list exactly the three skills used in OnAddition.
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceNerd, InfluenceSkillGainMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceRebel, InfluenceSkillGainMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(Sims3.Gameplay.Skills.SkillNames.InfluenceSocialite, InfluenceSkillGainMultiplier);
            base.OnRemoval(bm, bi);
        }

        /// <summary>
        /// Empty override: a timeout has no follow-up, and the base OnTimeout is not called.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
        }

        /// <summary>
        /// The BuffInstanceGeniusIQ type
        /// </summary>
        public class BuffInstanceGeniusIQ : BuffInstance
        {
            public BuffInstanceGeniusIQ()
            {
            }

            public BuffInstanceGeniusIQ(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // New instance with the four base values; nothing else is held per instance.
                return new BuffInstanceGeniusIQ(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void Dispose(BuffManager bm)
            {
                base.Dispose(bm);
            }

            /// <summary>
            /// Returns the shared tunable no matter which Sim holds the instance.
            /// </summary>
            public float GetPerformanceBoostSimStudying()
            {
                return BuffGeniusIQ.PerformanceGainMultiplier;
            }

            /// <summary>
            /// Teen counterpart, also read from a shared tunable.
            /// </summary>
            public float GetPerformanceBoostTeenSimStudying()
            {
                return BuffGeniusIQ.TeenPerformanceGainMultiplier;
            }
        }
    }

    #endregion BuffGeniusIQ
}
