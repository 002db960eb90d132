/*
 * Gives vampire sims the Sparkly buff and its two sparkle effects. ShouldAdd accepts the buff only
 * for an actor whose description marks it as a vampire, and it does not consult the base rule.
 * OnAddition removes HeatingUp and TooMuchSun from a vampire and starts the effects through the
 * instance's BeginVFX. OnRemoval stops them with EndVFX before the base removal runs, so the
 * instance holds both effects for the life of the buff.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSparkly : Buff
    {
        public class BuffInstanceSparkly : BuffInstance
        {
            public VisualEffect mSparkleEffectOne = null;
            public VisualEffect mSparkleEffectTwo = null;

            public BuffInstanceSparkly()
            { }

            public BuffInstanceSparkly(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceSparkly(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Both effects use the same effect name, one on the upper spine and one on the pelvis.
            /// Any existing effect is disposed before it is replaced, so a repeated call still
            /// leaves the instance holding two effects.
            /// </summary>
            public void BeginVFX(Sim actor)
            {
                if(mSparkleEffectOne != null)
                {
                    mSparkleEffectOne.Dispose();
                }
                mSparkleEffectOne = VisualEffect.Create("ep7BuffSparkly_main");
                mSparkleEffectOne.ParentTo(actor, Sim.FXJoints.Spine2);
                mSparkleEffectOne.Start();

                if(mSparkleEffectTwo != null)
                {
                    mSparkleEffectTwo.Dispose();
                }
                mSparkleEffectTwo = VisualEffect.Create("ep7BuffSparkly_main");
                mSparkleEffectTwo.ParentTo(actor, Sim.FXJoints.Pelvis);
                mSparkleEffectTwo.Start();
            }

            /// <summary>
            /// Stops and disposes each effect that exists and nulls its field, so a second call
            /// does nothing.
            /// </summary>
            public void EndVFX()
            {
                if(mSparkleEffectOne != null)
                {
                    mSparkleEffectOne.Stop();
                    mSparkleEffectOne.Dispose();
                    mSparkleEffectOne = null;
                }

                if(mSparkleEffectTwo != null)
                {
                    mSparkleEffectTwo.Stop();
                    mSparkleEffectTwo.Dispose();
                    mSparkleEffectTwo = null;
                }
            }
        }

        public BuffSparkly(Buff.BuffData info)
            : base(info)
        { }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceSparkly(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Each link is null-checked in order, so a missing actor or description yields false
            // rather than an exception.
            return ((bm.Actor != null) && 
                    (bm.Actor.SimDescription != null) && 
                    (bm.Actor.SimDescription.IsVampire));
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceSparkly bist = bi as BuffInstanceSparkly;
            // Sparkly takes the place of the HeatingUp and TooMuchSun buffs for vampires.
            if(bm.Actor.SimDescription.IsVampire)
            {
                bm.Actor.BuffManager.RemoveElement(BuffNames.HeatingUp);
                bm.Actor.BuffManager.RemoveElement(BuffNames.TooMuchSun);
            }
            bist.BeginVFX(bm.Actor);
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceSparkly bist = bi as BuffInstanceSparkly;
            bist.EndVFX();
            base.OnRemoval(bm, bi);
        }
    }
}
