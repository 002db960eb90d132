/*
 * Sets a sim's zombie flag while this transformation buff is present and clears it when the buff
 * is removed. The flag is changed before the base addition or removal runs. Apart from that, the
 * buff and its instance rely entirely on the transformation base.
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
    public class BuffZombie : BuffTransformation
    {
        public BuffZombie(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceZombie(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // The flag is set before the base addition runs.
            bm.Actor.SimDescription.IsZombie = true;

            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // The flag is cleared unconditionally, even if a PermaZombie buff on the same sim also
            // set it.
            bm.Actor.SimDescription.IsZombie = false;

            base.OnRemoval(bm, bi);
        }

        #region Buff
        public class BuffInstanceZombie : BuffTransformation.BuffTransformationInstance
        {
            public BuffInstanceZombie()
            {
            }

            public BuffInstanceZombie(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                // Only the construction arguments are copied, because this instance has no state
                // of its own.
                return new BuffInstanceZombie(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }
        #endregion
    }
}
