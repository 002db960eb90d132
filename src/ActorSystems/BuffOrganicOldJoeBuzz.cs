/*
 * Defines a caffeine buzz buff for teens and older that clears sleep-deficit and other buzz buffs
 * when added and adds BuzzCrashed on timeout. Its own instance type carries a shared bladder decay
 * multiplier, which GetBladderMultiplier returns to callers that hold the instance. OnRemoval adds
 * nothing to the base removal.
 */
using System;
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
    #region BuffOrganicOldJoeBuzz

    /// <summary>
    /// The BuffOrganicOldJoeBuzz class
    /// </summary>
    public class BuffOrganicOldJoeBuzz : Buff
    {
        public BuffOrganicOldJoeBuzz(BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Creates the instance type that carries the bladder multiplier.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceOrganicOldJoeBuzz(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Child or younger Sims are refused before the base rules are consulted.
            if (bm.Actor.SimDescription.ChildOrBelow)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Uses the same clearing list as the other organic buzzes, minus this buff's own name;
            // the base addition runs last.
            bm.RemoveElement(BuffNames.Sleepy);
            bm.RemoveElement(BuffNames.Tired);
            bm.RemoveElement(BuffNames.Exhausted);
            bm.RemoveElement(BuffNames.BuzzCrashed);
            bm.RemoveElement(BuffNames.Buzzed);
            bm.RemoveElement(BuffNames.OrganicKonaLiftBuzz);
            bm.RemoveElement(BuffNames.OrganicCatCreationBuzz);
            bm.RemoveElement(BuffNames.OrganicSlappucinoBuzz);
            bm.RemoveElement(BuffNames.OrganicMidnightMudBuzz);
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            base.OnRemoval(bm, bi);
        }

        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            // Whatever the reason, a timeout adds the crash buff; the base OnTimeout is not
            // called.
            bm.AddElement(BuffNames.BuzzCrashed, Origin.FromCaffeineWithdrawal);
        }

        /// <summary>
        /// The BuffInstanceOrganicOldJoeBuzz type
        /// </summary>
        public class BuffInstanceOrganicOldJoeBuzz : BuffInstance
        {
            /// <summary>
            /// Static, so every instance returns the same value; the range allows anything from 0
            /// upward, and at the default of 0.5 a decay rate multiplied by it comes out at half.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0.0 - Inf  Description:  Multiplier on rate of bladder decay for Old Joe buzz buff")]
            public static float kOldJoeBuffBladderDecayMultiplier = 0.5f;

            public float mBladderDecay = 0f;
            public BuffInstanceOrganicOldJoeBuzz()
            {
            }

            public BuffInstanceOrganicOldJoeBuzz(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Copies the four base values; the copy's mBladderDecay starts at zero.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceOrganicOldJoeBuzz(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void Dispose(BuffManager bm)
            {
                base.Dispose(bm);
            }

            /// <summary>
            /// Returns the static tunable, not a per-instance value.
            /// </summary>
            public float GetBladderMultiplier()
            {
                return kOldJoeBuffBladderDecayMultiplier;
            }
        }
    }

    #endregion BuffOrganicOldJoeBuzz
}
