/*
 * Defines the Energized By Moonlight buff, which the buff system may add only to Sims carrying the
 * hidden fairy trait. Its nested instance type holds four static tunable mood modifiers, one per
 * moon phase, and exposes them through plain getters. CreateBuffInstance returns that nested type,
 * so code holding the instance can cast to it and read the modifiers. Addition and removal add
 * nothing to the base behavior and only pass the call through.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffEnergizedByMoonlight : Sims3.Gameplay.ActorSystems.Buff
    {
        // -- fairy specific code for energized by moonlight
        public class BuffInstanceEnergizedByMoonlight : BuffInstance
        {
            [Tunable]
            [TunableComment("Range: Positive floats.  Description:  Mood tuning Modfifier for Crescent Moon")]
            private static int kMoodTuningModfifierForCrescentMoon = 5;
            [Tunable]
            [TunableComment("Range: Positive floats.  Description:  Mood tuning Modfifier for Quarter Moon")]
            private static int kMoodTuningModfifierForQuarterMoon = 10;
            [Tunable]
            [TunableComment("Range: Positive floats.  Description:  Mood tuning Modfifier for Gibbous Moon")]
            private static int kMoodTuningModfifierForGibbousMoon = 20;
            [Tunable]
            [TunableComment("Range: Positive floats.  Description:  Mood tuning Modfifier for Full Moon")]
            private static int kMoodTuningModfifierForFullMoon = 40;

            public BuffInstanceEnergizedByMoonlight() : base () {}
            public BuffInstanceEnergizedByMoonlight(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount) {}

            /// <summary>
            /// Each getter returns its tunable as it stands, with no scaling by phase or effect
            /// value, so with the defaults crescent gives 5, quarter 10, gibbous 20 and full 40.
            /// </summary>
            public int GetCrescentMoonModifier()
            {
                return kMoodTuningModfifierForCrescentMoon;
            }
            public int GetQuarterMoonModifier()
            {
                return kMoodTuningModfifierForQuarterMoon;
            }
            public int GetGibbousMoonModifier()
            {
                return kMoodTuningModfifierForGibbousMoon;
            }
            public int GetFullMoonModifier()
            {
                return kMoodTuningModfifierForFullMoon;
            }

            /// <summary>
            /// Copies only the four values the base constructor takes; the moon modifiers are
            /// shared static tunables, so a clone reads the same numbers as the instance it came
            /// from.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceEnergizedByMoonlight(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }

        public BuffEnergizedByMoonlight(Buff.BuffData info) : base(info) {}

        /// <summary>
        /// Gate run before the buff is added: a Sim without the hidden fairy trait is refused at
        /// once, and only fairies go on to the base mood-axis test, whose answer is returned
        /// unchanged.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!bm.Actor.TraitManager.HasElement(TraitNames.FairyHiddenTrait))
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            base.OnRemoval(bm, bi);
        }

        /// <summary>
        /// Returns the nested subclass rather than a plain BuffInstance, which is what makes the
        /// moon-phase getters reachable on the stored instance.
        /// </summary>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceEnergizedByMoonlight(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
    }
}
