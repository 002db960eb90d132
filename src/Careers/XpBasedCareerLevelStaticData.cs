/*
 * Extends the per-level job settings with an XP goal, weekly stipend, localization keys and
 * rewards for one XP-based career level. All of these are fixed by the internal constructor, which
 * forwards the job settings to the base class.
 */
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Careers
{
	public class XpBasedCareerLevelStaticData : OccupationLevelStaticData
	{
		public readonly int GoalXp;

		public readonly int WeeklyStipend;

		public readonly string TitleLocalizationKey;

		public readonly string DescriptionLocalizationKey;

		public readonly XpBasedCareerReward[] Rewards;

		public readonly string RewardLocalizationKey;

		/// <summary>
		/// At this level no days are worked; subclasses can override it to give a schedule.
		/// </summary>
		public virtual DaysOfTheWeek DaysOfWeekToWork
		{
			get
			{
				return DaysOfTheWeek.None;
			}
		}

		/// <summary>
		/// Returns the title key itself, not localized text.
		/// </summary>
		public string LevelTitle
		{
			get
			{
				return TitleLocalizationKey;
			}
		}

		internal XpBasedCareerLevelStaticData(int goalXp, int weeklyStipend, string title, string description, XpBasedCareerReward[] rewards, string rewardTnsText, JobId[] randomCustomerJobIds, int[] randomCustomerJobIdWeights, int[] randomJobCounts, int[] randomJobCountWeights, float randomJobCooldownTime, float randomJobSpawnDurationFromStartTime, float randomJobSpawnDurationCap)
			: base(randomCustomerJobIds, randomCustomerJobIdWeights, randomJobCounts, randomJobCountWeights, randomJobCooldownTime, randomJobSpawnDurationFromStartTime, randomJobSpawnDurationCap)
		{
			GoalXp = goalXp;
			WeeklyStipend = weeklyStipend;
			TitleLocalizationKey = title;
			DescriptionLocalizationKey = description;
			Rewards = rewards;
			RewardLocalizationKey = rewardTnsText;
		}
	}
}
