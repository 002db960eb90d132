/*
 * While the buff is on, the skill gain modifier of each of the three influence skills goes up by
 * Chamomile.InfluenceSkillRateBump. Removal takes the same amount off each one. OnAddition and
 * OnRemoval must name the same skills one for one, or a modifier would be left behind after the
 * buff ends.
 */
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHerbChamomile : Buff
    {
        public BuffHerbChamomile(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sims3.Gameplay.Actors.Sim actor = bm.Actor;

            // All three skills get the same bump, and each call here has a matching subtraction in
            // OnRemoval.
            actor.SkillManager.AddToSkillGainModifier(SkillNames.InfluenceNerd, Chamomile.InfluenceSkillRateBump);
            actor.SkillManager.AddToSkillGainModifier(SkillNames.InfluenceRebel, Chamomile.InfluenceSkillRateBump);
            actor.SkillManager.AddToSkillGainModifier(SkillNames.InfluenceSocialite, Chamomile.InfluenceSkillRateBump);
        }

        /// <summary>
        /// Mirrors OnAddition skill by skill, subtracting the same constant from each influence
        /// skill.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sims3.Gameplay.Actors.Sim actor = bm.Actor;

            actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.InfluenceNerd, Chamomile.InfluenceSkillRateBump);
            actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.InfluenceRebel, Chamomile.InfluenceSkillRateBump);
            actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.InfluenceSocialite, Chamomile.InfluenceSkillRateBump);
        }
    }
}
