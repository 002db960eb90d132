/*
 * While the buff is on, the Sim's skill manager holds a protest-reward skill modifier equal to
 * ImprovedProtestSituation.kSkillIncreasePctRewardFromCause. Removal sets it back to 0.0.
 */
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffIncreasedUnderstanding : Buff
    {
        public BuffIncreasedUnderstanding(Buff.BuffData info)
            : base(info)
        {
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Without EP9 neither the modifier nor the base addition is applied, though OnRemoval
            // still sets the modifier to zero.
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                bm.Actor.SkillManager.SetSkillModifierFromProtestReward(ImprovedProtestSituation.kSkillIncreasePctRewardFromCause);
                base.OnAddition(bm, bi, travelReaddition);
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.SkillManager.SetSkillModifierFromProtestReward(0.0f);
            base.OnRemoval(bm, bi);
        }
    }
}
