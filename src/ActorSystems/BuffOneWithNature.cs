/*
 * Adding the one-with-nature buff removes AfraidOfTheDark, which BuffAfraidOfTheDark.ShouldAdd
 * also refuses while this buff is held. Sims who love the outdoors are shown a trait tip.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffOneWithNature : Buff
    {
        public BuffOneWithNature(Buff.BuffData info)
            : base(info)
        { }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.AfraidOfTheDark);
            if (bm.Actor.HasTrait(TraitNames.LovesTheOutdoors))
            {
                TraitTipsManager.ShowTraitTip(344525470744996512UL, bm.Actor, TraitTipsManager.TraitTipCounterIndex.LovesTheOutdoors, TraitTipsManager.kLovesTheOutdoorsCountOfOneWithNatureBuff);
            }
        }
    }
}
