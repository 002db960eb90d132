using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Opportunities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects.Environment;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Cold buff that plays an animation, then adds icicle and frost effects and may grant hidden
    /// fire immunity.
    /// </summary>
    public class BuffSoCold : Buff
    {
        /// <summary>
        /// Buff Instance For Get So Cold 
        /// </summary>
        public class BuffInstanceSoCold : BuffInstance
        {
            /// <summary>
            /// Vfx For Dripping Icicles For Nose
            /// </summary>
            public VisualEffect mIciclesNoseVfx = null;
            /// <summary>
            /// Vfx For Dripping Icicles For Left Ear
            /// </summary>
            public VisualEffect mIciclesLeftEarVfx = null;
            /// <summary>
            /// Vfx For Dripping Icicles For Right Ear
            /// </summary>
            public VisualEffect mIciclesRightEarVfx = null;
            /// <summary>
            /// Frosting Sim With Snow
            /// </summary>
            public VisualEffect mFrostyVfx = null;
            /// <summary>
            /// The Flag To Indicate Sim Added Fire Resistant Trait
            /// </summary>
            public bool mAddedImmunityToFire = false;

            /// <summary>
            /// Default Ctor
            /// </summary>
            public BuffInstanceSoCold()
            {
            }

            /// <summary>
            /// Ctor With All Necessary Parameters
            /// </summary>
            public BuffInstanceSoCold(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// Clone Instance
            /// </summary>
            /// <returns></returns>
            public override BuffInstance Clone()
            {
                // The clone does not copy the effect handles or the immunity flag, so only the
                // original instance can undo them.
                return new BuffInstanceSoCold(mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
            }

            /// <summary>
            /// Dispose Elements And Set Null
            /// </summary>
            /// <param name="bm"></param>
            public override void Dispose(BuffManager bm)
            {
                // Each effect is stopped, disposed and cleared, so a second Dispose does nothing.
                if (mIciclesNoseVfx != null)
                {
                    mIciclesNoseVfx.Stop();
                    mIciclesNoseVfx.Dispose();
                    mIciclesNoseVfx = null;
                }
                if (mIciclesLeftEarVfx != null)
                {
                    mIciclesLeftEarVfx.Stop();
                    mIciclesLeftEarVfx.Dispose();
                    mIciclesLeftEarVfx = null;
                }
                if (mIciclesRightEarVfx != null)
                {
                    mIciclesRightEarVfx.Stop();
                    mIciclesRightEarVfx.Dispose();
                    mIciclesRightEarVfx = null;
                }
                if (mFrostyVfx != null)
                {
                    mFrostyVfx.Stop();
                    mFrostyVfx.Dispose();
                    mFrostyVfx = null;
                }

                base.Dispose(bm);
            }
        }

        /// <summary>
        /// Ctor To Initialize Buff
        /// </summary>
        /// <param name="info"></param>
        public BuffSoCold(Buff.BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Create Buff Instance
        /// </summary>
        /// <returns></returns>
        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceSoCold(this, this.mBuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

        /// <summary>
        /// Occurs When Buff Is Added
        /// </summary>
        /// <param name="bm"></param>
        /// <param name="bi"></param>
        /// <param name="travelReaddition"></param>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Play Visual Effects
            Buff.PlayBuffApplicationAnimation pi = this.CreateAnimationInteraction(bm, bi, "a_buff_soCold_x",
                true, ProductVersion.EP7);

            // Effects and immunity are applied only after the animation finishes, through the
            // callback, not at addition time.
            pi.PostAnimationCallback += new PlayBuffApplicationAnimation.AnimInteractionCallback(PostAnimationHandleVfx);
            // The animation is inserted as the next interaction, ahead of anything else already
            // queued.
            bm.Actor.InteractionQueue.AddNext(pi);
        }

        /// <summary>
        /// Occurs When Buff Is Removed
        /// </summary>
        /// <param name="bm"></param>
        /// <param name="bi"></param>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceSoCold instance = bi as BuffInstanceSoCold;
            if (instance != null)
            {
                // Fire immunity is removed only if this buff added it, so immunity the Sim already
                // had is kept.
                if (instance.mAddedImmunityToFire)
                {
                    bm.Actor.TraitManager.RemoveElement(TraitNames.ImmuneToFire);
                }
            }

            // Disposing here stops and releases the effects created by the animation callback.
            bi.Dispose(bm);
        }

        /// <summary>
        /// Play Visual Effects As Frosting Sim
        /// </summary>
        /// <param name="bm"></param>
        /// <param name="bi"></param>
        private void PostAnimationHandleVfx(BuffManager bm, BuffInstance bi)
        {
            // Does nothing if the instance is not a BuffInstanceSoCold.
            if (null != (bi as BuffInstanceSoCold))
            {
                // Add Immunity To Fire And Flag As Added
                if (!bm.Actor.TraitManager.HasElement(TraitNames.ImmuneToFire))
                {
                    // Added hidden, and flagged so that removal takes away only the immunity this
                    // buff granted.
                    bm.Actor.TraitManager.AddHiddenElement(TraitNames.ImmuneToFire);
                    ((BuffInstanceSoCold)bi).mAddedImmunityToFire = true;
                }

                (bi as BuffInstanceSoCold).mIciclesNoseVfx = VisualEffect.Create("ep7BuffSoColdNose_main");
                (bi as BuffInstanceSoCold).mIciclesLeftEarVfx = VisualEffect.Create("ep7BuffSoColdEarL_main");
                (bi as BuffInstanceSoCold).mIciclesRightEarVfx = VisualEffect.Create("ep7BuffSoColdEarR_main");
                (bi as BuffInstanceSoCold).mFrostyVfx = VisualEffect.Create("ep7BuffSoCold_main");

                // Each effect is attached and started only if it was created; a failed create
                // leaves that one null.
                if ((bi as BuffInstanceSoCold).mIciclesNoseVfx != null)
                {
                    (bi as BuffInstanceSoCold).mIciclesNoseVfx.ParentTo(bm.Actor, Sim.FXJoints.NoseTip);
                    (bi as BuffInstanceSoCold).mIciclesNoseVfx.Start();
                }

                if ((bi as BuffInstanceSoCold).mIciclesLeftEarVfx != null)
                {
                    (bi as BuffInstanceSoCold).mIciclesLeftEarVfx.ParentTo(bm.Actor, Sim.ContainmentSlots.LeftEarring);
                    (bi as BuffInstanceSoCold).mIciclesLeftEarVfx.Start();
                }

                if ((bi as BuffInstanceSoCold).mIciclesRightEarVfx != null)
                {
                    (bi as BuffInstanceSoCold).mIciclesRightEarVfx.ParentTo(bm.Actor, Sim.ContainmentSlots.RightEarring);
                    (bi as BuffInstanceSoCold).mIciclesRightEarVfx.Start();
                }

                if ((bi as BuffInstanceSoCold).mFrostyVfx != null)
                {
                    (bi as BuffInstanceSoCold).mFrostyVfx.ParentTo(bm.Actor, Sim.FXJoints.Spine0);
                    (bi as BuffInstanceSoCold).mFrostyVfx.Start();
                }
            }
        }
    }
}
