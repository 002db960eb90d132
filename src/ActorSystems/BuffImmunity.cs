/*
 * Defines the Immunity buff and its instance type, which holds nothing beyond the base buff
 * instance. CreateBuffInstance builds that instance from the buff's GUID, effect value and
 * timeout, and ShouldAdd leaves the decision to the base rule. The pestilence buffs grant Immunity
 * when they end, and BuffSickAndTired.ShouldAdd refuses its own buff while Immunity is present.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffImmunity : Buff
    {
        public class BuffInstanceImmunity : BuffInstance
        {
            public BuffInstanceImmunity()
            { }

            public BuffInstanceImmunity(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // Clone passes back only the four constructor values, which is all this instance
                // type stores.
                return new BuffInstanceImmunity(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }

        public BuffImmunity(Buff.BuffData info)
            : base(info)
        { }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceImmunity(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
    }
}
