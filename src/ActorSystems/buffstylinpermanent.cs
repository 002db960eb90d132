/*
 * Makes the permanent stylin' buff replace the ordinary Stylin buff: any existing Stylin is
 * removed on addition and new ones are blocked while this buff lasts.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffStylinPermanent : Buff
    {
        public BuffStylinPermanent(BuffData info)
           : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);
            // Removes a Stylin already present when this buff arrives; ShouldBlock only stops ones
            // added afterwards, so together they keep both from being active at once.
            if (bm.HasElement(BuffNames.Stylin))
            {
                bm.RemoveElement(BuffNames.Stylin);
            }
        }

        public override bool ShouldBlock(Buff b)
        {
            if (b.BuffGuid == BuffNames.Stylin)
            {
                return true;
            }
            return base.ShouldBlock(b);
        }
    }
}
