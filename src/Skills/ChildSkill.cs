/*
 * A child-only skill that never shows in the skills UI. It is hidden for anything but a human
 * child, and otherwise whenever the base says so. Its level-up notice is skipped when the text for
 * the new level is empty.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Skills
{
	public class ChildSkill : Skill
	{
		public ChildSkill(SkillNames guid)
			: base(guid)
		{

		}

		protected ChildSkill()
		{

		}

		public override bool IsHiddenSkill(CASAGSAvailabilityFlags ageSpecies)
		{
			return ageSpecies != CASAGSAvailabilityFlags.HumanChild || base.IsHiddenSkill(ageSpecies);
		}

		public override bool IsVisibleInUI()
		{
			return false;
		}

		#region Changes
		protected override void SkillLevelUpText()
		{
			if (SkillLevel > 1) {
				// Reaching level 2 reads entry 1. Levels 1 and below skip the check.
				string msg = mNonPersistableData.LevelUpStrings[SkillLevel - 1];
				if (string.IsNullOrEmpty(msg)) { // Skip if empty
					return;
				}
			}
			base.SkillLevelUpText();
		}
		#endregion
	}
}
