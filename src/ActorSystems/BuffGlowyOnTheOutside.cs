/*
 * Mirrors the FeelingBlueish buff: while active it attaches a glow effect and a sparkle effect to
 * the sim's pelvis. Applying it removes FeelingBlueish, so only one of the pair stays on a sim.
 * Unlike that buff, this instance keeps its handles in its own fields rather than in the instance
 * passed as bi. ApplyEffects builds the effects and RemoveEffects disposes them, each before
 * calling the transformation base.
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
    public class BuffGlowyOnTheOutside : BuffTransformation
    {
        public BuffGlowyOnTheOutside(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceGlowyOnTheOutside(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        #region Buff
        /// <summary>
        /// Holds the two running effect handles for one sim. A null field means that effect is not
        /// running.
        /// </summary>
        public class BuffInstanceGlowyOnTheOutside : BuffTransformation.BuffTransformationInstance
        {
            public VisualEffect mGlowyEffect;
            public VisualEffect mSparkleEffect;

            public BuffInstanceGlowyOnTheOutside()
            {
            }

            public BuffInstanceGlowyOnTheOutside(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // Copies only the construction arguments. The effect handles stay with the
                // original instance.
                return new BuffInstanceGlowyOnTheOutside(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            protected override void ApplyEffects(Sim actor, BuffInstance bi)
            {
                // Clearing FeelingBlueish first means that buff's own teardown runs before these
                // effects start.
                if (actor.BuffManager.HasElement(BuffNames.FeelingBlueish))
                {
                    actor.BuffManager.RemoveElement(BuffNames.FeelingBlueish);
                }

                // An old handle is disposed before it is replaced, so applying the buff twice does
                // not stack a second glow.
                if (mGlowyEffect != null)
                {
                    mGlowyEffect.Dispose();
                }

                mGlowyEffect = VisualEffect.Create("ep7BuffJellyBeanGlow_main");
                mGlowyEffect.ParentTo(actor, Sim.FXJoints.Pelvis);
                mGlowyEffect.Start();

                if (mSparkleEffect != null)
                {
                    mSparkleEffect.Dispose();
                }

                mSparkleEffect = VisualEffect.Create("ep7BuffJellyBeanPos_main");
                mSparkleEffect.ParentTo(actor, Sim.FXJoints.Pelvis);
                mSparkleEffect.Start();

                base.ApplyEffects(actor, bi);
            }

            public override void RemoveEffects(Sim actor, BuffInstance bi)
            {
                // Disposing and then nulling each handle lets RemoveEffects run again without
                // disposing the same effect twice.
                if (mGlowyEffect != null)
                {
                    mGlowyEffect.Dispose();
                    mGlowyEffect = null;
                }

                if (mSparkleEffect != null)
                {
                    mSparkleEffect.Dispose();
                    mSparkleEffect = null;
                }

                base.RemoveEffects(actor, bi);
            }

        }
        #endregion
    }
}
