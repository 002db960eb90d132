/*
 * Scales the comfy buff's mood effect for Sims with the CouchPotato trait. The buff creates its
 * own instance type, whose EffectValueForSim multiplies the base value by a tuning multiplier for
 * those Sims and leaves other Sims unchanged.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffComfy : Buff
    {
        public class BuffInstanceComfy : BuffInstance
        {
            public BuffInstanceComfy()
            {
            }

            public BuffInstanceComfy(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceComfy(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override int EffectValueForSim(Sim actor)
            {
                float num = 1f;
                if (actor.TraitManager.HasElement(TraitNames.CouchPotato))
                {
                    num = TraitTuning.CouchPotatoTraitComfyBuffMultiplier;
                }
                // The int cast truncates toward zero: base 10 with a multiplier of 1.5 gives 15,
                // and base 10 with 1.25 gives 12.
                return (int)(num * (float)base.EffectValueForSim(actor));
            }
        }

        public BuffComfy(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceComfy(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }
    }
}
