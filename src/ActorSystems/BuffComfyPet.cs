/*
 * Scales the comfy buff's mood effect for lazy animals. The buff creates its own instance type,
 * whose EffectValueForSim applies the lazy-pet tuning multiplier when the Sim has either the
 * LazyPet or the LazyHorse trait. Other Sims get the base value.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffComfyPet : Buff
    {
        public class BuffInstanceComfyPet : BuffInstance
        {
            public BuffInstanceComfyPet()
            {
            }

            public BuffInstanceComfyPet(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceComfyPet(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override int EffectValueForSim(Sim actor)
            {
                float num = 1f;
                if (actor.HasTrait(TraitNames.LazyPet) || actor.HasTrait(TraitNames.LazyHorse))
                {
                    num = TraitTuning.kLazyPetTraitComfyBuffMultiplier;
                }
                // The int cast truncates toward zero for negative values as well: base -7 with a
                // multiplier of 1.5 gives -10.5, which becomes -10.
                return (int)(num * (float)base.EffectValueForSim(actor));
            }
        }

        public BuffComfyPet(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceComfyPet(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }
    }
}
