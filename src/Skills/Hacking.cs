/*
 * Implements the hacking skill: when it is added to a Sim, the AbsentMinded and Genius traits
 * adjust that Sim's gain modifier for this skill, and a fixed hash identifies the skill.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.Skills
{
    public class Hacking : Skill
    {
        const uint kHashHackingSkill = 0x6381D1AD;

        public Hacking(SkillNames guid)
            : base(guid)
        {
        }

        private Hacking()
            : base()
        {
        }

        public override void OnSkillAddition(bool suppressTNS)
        {
            if (SkillOwner.TraitManager.HasElement(TraitNames.AbsentMinded))
            {
                // Subtracts the shortfall below 1; with a multiplier of 0.8 the modifier drops by
                // 0.2.
                SkillOwner.SkillManager.SubtractFromSkillGainModifier(SkillNames.Hacking,
                    (1f - TraitTuning.AbsentMindedTraitSimSkillMultiplier));
            }

            if (SkillOwner.TraitManager.HasElement(TraitNames.Genius))
            {
                // Adds the excess above 1; a multiplier of 1.5 raises it by 0.5.
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Hacking,
                    (TraitTuning.GeniusTraitSimSkillMultiplier - 1f));
            }

            // Called after both trait adjustments, so base addition runs with the modifiers
            // already set.
            base.OnSkillAddition(suppressTNS);
        }

        public override uint GetSkillHash()
        {
            return kHashHackingSkill;
        }
    }
}
