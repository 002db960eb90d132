/*
 * Reports a career performance metric equal to the owner Sim's level in one skill and names that
 * skill in localized title and description text.
 */
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Careers
{
	public class MetricSkillX : PerfMetric
	{
		public MetricSkillX(XmlDbRow row, int metricNumber) : base(row, metricNumber)
		{
			// With metricNumber 2, the skill name is read from the column Args2.
			this.SkillGuid = SkillManager.sSkillEnumValues.ParseEnumValue(row.GetString("Args" + metricNumber));
		}

		protected override float FindMetricValue(Career career)
		{
			Skill element = career.OwnerDescription.SkillManager.GetElement(this.SkillGuid);
			// A Sim who has never gained the skill has no element, so this counts as level 0
			// rather than failing.
			return (element != null) ? element.SkillLevel : 0f;
		}

		public override string MetricTitle(Career career)
		{
			string name = SkillManager.GetStaticSkill(this.SkillGuid).Name;
			return Localization.LocalizeString("Gameplay/Careers/Metrics:TitleSkillX", new object[]
			{
				name
			});
		}

		public override string MetricDescription(Career career)
		{
			string name = SkillManager.GetStaticSkill(this.SkillGuid).Name;
			return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionSkillX", new object[]
			{
				name
			});
		}

		public SkillNames SkillGuid;
	}
}
