/*
 * Gates the feeling-lucky buff behind a set of luck sources and clears the opposite buff once it
 * is added. ShouldAdd runs the base rules first and then needs at least one source. OnAddition
 * adds the buff, removes FeelingUnlucky, and counts a trait tip for Lucky Sims.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFeelingLucky : Buff
    {
        #region Construction
        public BuffFeelingLucky(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        #region Update Functions
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (base.ShouldAdd(bm, axisEffected, moodValue) == false)
            {
                return false;
            }

            // Any one source is enough: the Lucky trait, an interaction implementing
            // IAllowLuckyBuff, an active LuckyLime buff, or riding a mount that is a Sim with
            // LuckyMountPet. The mount is cast twice, and the null test guards the second cast.
            return (bm.Actor.HasTrait(TraitNames.Lucky) ||
                (bm.Actor.CurrentInteraction is IAllowLuckyBuff) ||
                (bm.Actor.BuffManager.HasElement(BuffNames.LuckyLime)) ||
                (bm.Actor.IsInRidingPosture == true &&
                (bm.Actor.RidingPosture.Container as Sim) != null &&
                ((bm.Actor.RidingPosture.Container as Sim).TraitManager.HasElement(TraitNames.LuckyMountPet) == true)));
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);

            // Remove opposing buff, if it exists.
            bm.RemoveElement(BuffNames.FeelingUnlucky);

            if (bm.Actor.HasTrait(TraitNames.Lucky) == true)
            {
                // Increment the 'trait used' counter for the Lucky trait.  Display the trait tip if we should.
                TraitTipsManager.ShowTraitTip(344525470744996528ul, bm.Actor, 
                    TraitTipsManager.TraitTipCounterIndex.Lucky, TraitTipsManager.kLuckyCountOfFeelingLuckyBuffsAdded);
            }
        }
        #endregion
    }
}
