/*
 * Gates the feeling-unlucky buff and clears FeelingLucky when it lands, mirroring the lucky buff.
 * ShouldAdd needs an unlucky source before consulting the base rules. OnAddition removes the
 * opposite buff after the base addition and counts a trait tip for Unlucky Sims.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFeelingUnlucky : Buff
    {
        #region Construction
        public BuffFeelingUnlucky(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        #region Update Functions
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Refuses only when all three sources are absent: no Unlucky trait, not Heckled, and
            // no interaction implementing IAllowUnluckyBuff. For example, a heckled Sim without
            // the trait still reaches the base check.
            if ((bm.Actor.HasTrait(TraitNames.Unlucky) == false) &&
                (bm.Actor.Heckled == false) &&
                ((bm.Actor.CurrentInteraction is IAllowUnluckyBuff) == false))
            {
                return false;
            }
            
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);

            // Remove opposing buff, if it exists.
            bm.RemoveElement(BuffNames.FeelingLucky);

            if (bm.Actor.HasTrait(TraitNames.Unlucky) == true)
            {
                // Increment the 'trait used' counter for the Unlucky trait.  Display the trait tip if we should.
                TraitTipsManager.ShowTraitTip(344525470744996608ul, bm.Actor, 
                    TraitTipsManager.TraitTipCounterIndex.Unlucky, TraitTipsManager.kUnluckyCountOfFeelingUnluckyBuffsAdded);
            }
        }
        #endregion
    }
}
