/*
 * Gives a sim two particle effects at the pelvis while this transformation buff is active, and
 * removes them when it ends. Applying it first removes the GlowyOnTheOutside buff, and that buff
 * removes this one in turn, so the two push each other off the sim. CreateBuffInstance builds the
 * instance. The instance's ApplyEffects and RemoveEffects set up and tear down the effect handles,
 * then call the transformation base for the rest.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFeelingBlueish : BuffTransformation
    {
        public BuffFeelingBlueish(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceFeelingBlueish(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        #region Buff
        /// <summary>
        /// Per-sim state for the buff. The two effect handles belong to the instance and are null
        /// whenever no effect is running.
        /// </summary>
        public class BuffInstanceFeelingBlueish : BuffTransformation.BuffTransformationInstance
        {
            public VisualEffect mGlowyEffect;
            public VisualEffect mSparkleEffect;
            public BuffInstanceFeelingBlueish()
            {
            }

            public BuffInstanceFeelingBlueish(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // Only the construction arguments are copied, so a clone starts with no effect
                // handles.
                return new BuffInstanceFeelingBlueish(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            protected override void ApplyEffects(Sim actor, BuffInstance bi)
            {
                // The handles are read from and written to the instance passed in as bi, not from
                // this.
                var blueishBi = bi as BuffInstanceFeelingBlueish;

                // Removing the opposing buff first keeps the sim from holding both buffs at once.
                if (actor.BuffManager.HasElement(BuffNames.GlowyOnTheOutside))
                {
                    actor.BuffManager.RemoveElement(BuffNames.GlowyOnTheOutside);
                }

                // An existing handle is disposed before a new one is created, so a repeated apply
                // does not leave an older effect attached to the sim.
                if (blueishBi.mGlowyEffect != null)
                {
                    blueishBi.mGlowyEffect.Dispose();
                }

                blueishBi.mGlowyEffect = VisualEffect.Create("ep7BuffJellyBeanGlowNeg_main");
                blueishBi.mGlowyEffect.ParentTo(actor, Sim.FXJoints.Pelvis);
                blueishBi.mGlowyEffect.Start();

                if (blueishBi.mSparkleEffect != null)
                {
                    blueishBi.mSparkleEffect.Dispose();
                }

                blueishBi.mSparkleEffect = VisualEffect.Create("ep7BuffJellyBeanNeg_main");
                blueishBi.mSparkleEffect.ParentTo(actor, Sim.FXJoints.Pelvis);
                blueishBi.mSparkleEffect.Start();

                // The base call runs after both effects are started and parented.
                base.ApplyEffects(actor, bi);
            }

            public override void RemoveEffects(Sim actor, BuffInstance bi)
            {
                var blueishBi = bi as BuffInstanceFeelingBlueish;
                // Each handle is set to null after disposal, so a later apply or remove finds
                // nothing stale to dispose again.
                if (blueishBi.mGlowyEffect != null)
                {
                    blueishBi.mGlowyEffect.Dispose();
                    blueishBi.mGlowyEffect = null;
                }

                if (blueishBi.mSparkleEffect != null)
                {
                    blueishBi.mSparkleEffect.Dispose();
                    blueishBi.mSparkleEffect = null;
                }
                base.RemoveEffects(actor, bi);
            }

        }
        #endregion
    }
}
