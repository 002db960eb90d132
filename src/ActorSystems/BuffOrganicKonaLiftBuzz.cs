/*
 * Caffeine buzz buff for Sims older than child. On addition it clears tiredness buffs and the
 * other coffee buzz buffs, then starts two blur visual effects on the Sim's spine through its own
 * instance type. Removal, timeout and disposal each stop and release those effects. A timeout also
 * adds Buzz Crashed with a caffeine-withdrawal origin.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffOrganicKonaLiftBuzz : Buff
    {
        /// <summary>
        /// Holds both effect handles so whichever of removal, timeout or disposal comes first can
        /// stop them.
        /// </summary>
        public class BuffInstanceOrganicKonaLiftBuzz : BuffInstance
        {
            public VisualEffect mSubtleBlurVfx1;
            public VisualEffect mSubtleBlurVfx2;

            public BuffInstanceOrganicKonaLiftBuzz()
            {
            }

            public BuffInstanceOrganicKonaLiftBuzz(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // The clone starts with no effects of its own, since only buff, guid, effect value
                // and timeout are passed on.
                return new BuffInstanceOrganicKonaLiftBuzz(this.mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Releases the effects whenever the instance is disposed, before the base disposal
            /// runs.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                EndVFX();
                base.Dispose(bm);
            }

            /// <summary>
            /// Creates the same named effect twice, parented to Spine0 and Spine2. It is expected
            /// once per addition, with EndVFX as the call that stops and clears both handles.
            /// </summary>
            public void BeginVFX(Sim actor)
            {
                mSubtleBlurVfx1 = VisualEffect.Create("ep9BuffCoffeeBlur_main");
                mSubtleBlurVfx1.ParentTo(actor, Sim.FXJoints.Spine0);
                mSubtleBlurVfx1.Start();
                mSubtleBlurVfx2 = VisualEffect.Create("ep9BuffCoffeeBlur_main");
                mSubtleBlurVfx2.ParentTo(actor, Sim.FXJoints.Spine2);
                mSubtleBlurVfx2.Start();
            }

            /// <summary>
            /// Each handle is checked and then nulled, so later calls from removal, timeout or
            /// disposal find nothing left to stop.
            /// </summary>
            public void EndVFX()
            {
                if (mSubtleBlurVfx1 != null)
                {
                    mSubtleBlurVfx1.Stop();
                    mSubtleBlurVfx1.Dispose();
                    mSubtleBlurVfx1 = null;
                }
                if (mSubtleBlurVfx2 != null)
                {
                    mSubtleBlurVfx2.Stop();
                    mSubtleBlurVfx2.Dispose();
                    mSubtleBlurVfx2 = null;
                }
            }
        }

        public BuffOrganicKonaLiftBuzz(Buff.BuffData info)
            : base(info)
        {
        }
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceOrganicKonaLiftBuzz(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Children and younger are refused, and teens and older get the base decision.
            if (bm.Actor.SimDescription.ChildOrBelow)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }


        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Clears the tiredness buffs and the other caffeine buzz states, including Buzz
            // Crashed, before this buzz starts.
            bm.RemoveElement(BuffNames.Sleepy);
            bm.RemoveElement(BuffNames.Tired);
            bm.RemoveElement(BuffNames.Exhausted);
            bm.RemoveElement(BuffNames.BuzzCrashed);
            bm.RemoveElement(BuffNames.Buzzed);
            bm.RemoveElement(BuffNames.OrganicOldJoeBuzz);
            bm.RemoveElement(BuffNames.OrganicCatCreationBuzz);
            bm.RemoveElement(BuffNames.OrganicSlappucinoBuzz);
            bm.RemoveElement(BuffNames.OrganicMidnightMudBuzz);
            BuffInstanceOrganicKonaLiftBuzz binokb = bi as BuffInstanceOrganicKonaLiftBuzz;
            // The as-cast gives null for an instance of another type, and then no effects are
            // started.
            if (binokb != null)
            {
                binokb.BeginVFX(bm.Actor);
            }
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceOrganicKonaLiftBuzz binokb = bi as BuffInstanceOrganicKonaLiftBuzz;
            if (binokb != null)
            {
                binokb.EndVFX();
            }
            base.OnRemoval(bm, bi);
        }

        /// <summary>
        /// Effects end before Buzz Crashed is added, so the crash follows the buzz without the blur
        /// still showing.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            BuffInstanceOrganicKonaLiftBuzz binokb = bi as BuffInstanceOrganicKonaLiftBuzz;
            if (binokb != null)
            {
                binokb.EndVFX();
            }
            bm.AddElement(BuffNames.BuzzCrashed, Origin.FromCaffeineWithdrawal);
        }
    }
}
