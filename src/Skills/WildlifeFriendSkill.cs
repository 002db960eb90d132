/*
 * Adds trait-based gain modifiers to the WildlifeFriend skill when the skill is added.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.Skills
{
	public class WildlifeFriendSkill : Skill
	{
		public WildlifeFriendSkill(SkillNames guid)
			: base(guid)
		{
		}

		private WildlifeFriendSkill()
		{
		}

		public override void OnSkillAddition(bool suppressTNS)
		{
			// Each multiplier is turned into an additive modifier by subtracting 1, so a
			// multiplier of 1.5 adds 0.5. When both traits are present, their modifiers are added
			// together.
			if (SkillOwner.TraitManager.HasElement(TraitNames.LovesTheOutdoors))
				SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.WildlifeFriend, TraitTuning.LovesOutdoorsTraitWildlifeFriendSkillMultiplier - 1f);

			if (SkillOwner.TraitManager.HasElement(TraitNames.AnimalLover))
				SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.WildlifeFriend, TraitTuning.kAnimalLoverTraitWildlifeFriendSkillMultiplier - 1f);
		}
	}
}
