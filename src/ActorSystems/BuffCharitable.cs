/*
 * Shows a halo visual effect on a Sim's hat joint while the buff is active, and plays a sting
 * sound only when the buff is newly added. CreateBuffInstance builds the instance type that holds
 * the effect handle. OnAddition creates, parents and starts the effect on that instance. OnRemoval
 * disposes the instance, which stops the effect, before the base removal runs.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffCharitable : Buff
    {
        public class BuffInstanceCharitable : BuffInstance
        {
            /// <summary>
            /// Handle to the running halo; assigned in OnAddition and cleared in Dispose.
            /// </summary>
            public VisualEffect HaloEffect;

            public BuffInstanceCharitable()
            {
            }

            public BuffInstanceCharitable(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // The copy carries buff, guid, effect value and timeout but not HaloEffect, so a
                // clone starts with no effect.
                return new BuffInstanceCharitable(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void Dispose(BuffManager bm)
            {
                // With the null check, Dispose can run again, or before any halo exists, without
                // calling Stop on nothing.
                if (HaloEffect != null)
                {
                    HaloEffect.Stop();
                    HaloEffect = null;
                }
                base.Dispose(bm);
            }
        }

        public BuffCharitable(BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceCharitable(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // The as-cast expects the instance type produced by CreateBuffInstance.
            BuffInstanceCharitable buffInstanceCharitable = bi as BuffInstanceCharitable;
            buffInstanceCharitable.HaloEffect = VisualEffect.Create("halo");
            buffInstanceCharitable.HaloEffect.ParentTo(bm.Actor, Sim.FXJoints.HatGrip);
            buffInstanceCharitable.HaloEffect.Start();
            // When the buff is restored after travel, the halo comes back but the sting does not
            // replay.
            if (!travelReaddition)
            {
                Audio.StartObjectSound(bm.Actor.ObjectId, "sting_life_great", false);
            }
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceCharitable buffInstanceCharitable = bi as BuffInstanceCharitable;
            buffInstanceCharitable.Dispose(bm);
            base.OnRemoval(bm, bi);
        }
    }
}
