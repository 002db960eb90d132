/*
 * Defines the cozy-fire buff. Its instance multiplies the mood effect for Pyromaniac Sims.
 * ShouldAdd refuses the buff for mummies and for Sims that already have Warmed. BuffWarmed removes
 * this buff when Warmed is added, so the two do not stack.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffCozyFire : Buff
    {
        public class BuffInstanceCozyFire : BuffInstance
        {
            public BuffInstanceCozyFire()
            {
            }

            public BuffInstanceCozyFire(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override int EffectValueForSim(Sim actor)
            {
                if (actor.HasTrait(TraitNames.Pyromaniac))
                {
                    // The scaled value is truncated: base 4 with a multiplier of 2.5 gives 10.
                    return (int)((float)base.EffectValueForSim(actor) * TraitTuning.PyromaniacTraitCozyFireMoodMultiplier);
                }
                return base.EffectValueForSim(actor);
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceCozyFire(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }
        
        [Tunable, TunableComment("Range:  Mood value.  Description:  Mood value of buff when acquired from a flame fruit.")]
        public static int kFlameFruitMoodEffect = 5;

        public BuffCozyFire(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceCozyFire(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // The mummy check runs only after the base checks have passed.
            if (!base.ShouldAdd(bm, axisEffected, moodValue) || bm.Actor.SimDescription.IsMummy)
            {
                return false;
            }
            // Warmed wins: while it is present, this buff is refused outright.
            return !bm.HasElement(BuffNames.Warmed);
        }
    }
}
