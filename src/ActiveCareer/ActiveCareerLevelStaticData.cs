using Sims3.Gameplay.Skills;
using Sims3.Metadata;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.ActiveCareer
{
    /// <summary>
    /// Provides the data needed for a career level.
    /// </summary>
    public class ActiveCareerLevelStaticData : XpBasedCareerLevelStaticData
    {
        /// <summary>
        /// Read-only after construction; all values come from the career's data tables.
        /// </summary>
        public readonly float TaskCashMultipler = 0f;

        /// <summary>
        /// Minimum experience points that can be awarded for a Job
        /// </summary>
        public readonly int JobExperienceLowEnd = 0;

        /// <summary>
        /// Maximum experience points that can be awarded for a Job
        /// </summary>
        public readonly int JobExperienceHighEnd = 0;

        /// <summary>
        /// Experience points awarded for fulfilling every other task in this level
        /// </summary>
        public readonly int DailyPerfectJobBonusExperience = 0;

        /// <summary>
        /// Is the sim required to be in their work location for the tasks.
        /// </summary>
        public readonly bool RequiredInOffice = false;

        /// <summary>
        /// Days that the Sim works to be at work on.
        /// </summary>
        public readonly DaysOfTheWeek DaysToWork;

        /// <summary>
        /// What time the Sim wants to start getting ready for work
        /// </summary>
        public readonly float WakeupTime;

        /// <summary>
        /// When the Sim should be at work
        /// </summary>
        public readonly float StartTime;

        /// <summary>
        /// How long the Sim is at work.
        /// </summary>
        public readonly float DayLength;

        /// <summary>
        /// What time the Sim wants to start getting ready for work
        /// </summary>
        public readonly float DowntownWakeupTime;

        /// <summary>
        /// When the Sim should be at work
        /// </summary>
        public readonly float DowntownStartTime;

        /// <summary>
        /// How long the Sim is at work.
        /// </summary>
        public readonly float DowntownDayLength;

        /// <summary>
        /// Uniform name for this level; empty when not given.
        /// </summary>
        public readonly string Uniform = string.Empty;

        public readonly JobNotificationType NewJobTnsBehavior = JobNotificationType.ShowNewJobTns;

        /// <summary>
        /// Base takes goal experience, stipend, title, rewards and the random job spawn tables;
        /// this class keeps the experience range, schedule and uniform.
        /// </summary>
        public ActiveCareerLevelStaticData(string titleLocalizationKey, string levelDescription, int weeklyStipend, float taskCashMultiplier, int jobExperienceLowEnd, int jobExperienceHighEnd, int dailyPerfectJobExperience, int goalExperience, bool bRequiredInOffice, DaysOfTheWeek daysToWork, XpBasedCareerReward[] rewards, string rewardTnsText, float wakeupTime, float startTime, float dayLength, float downtownWakeupTime, float downtownStartTime, float downtownDayLength, string uniform, JobId[] randomCustomerJobIds, int[] randomCustomerJobIdWeights, int[] randomJobCounts, int[] randomJobCountWeights, float randomJobCooldownTime, float randomJobSpawnDurationFromStartTime, float randomJobSpawnDurationCap, JobNotificationType newJobTnsBehavior)
            : base(goalExperience, weeklyStipend, titleLocalizationKey, levelDescription, rewards, rewardTnsText, randomCustomerJobIds, randomCustomerJobIdWeights, randomJobCounts, randomJobCountWeights, randomJobCooldownTime, randomJobSpawnDurationFromStartTime, randomJobSpawnDurationCap)
        {
            this.TaskCashMultipler = taskCashMultiplier;
            this.JobExperienceLowEnd = jobExperienceLowEnd;
            this.JobExperienceHighEnd = jobExperienceHighEnd;
            this.DailyPerfectJobBonusExperience = dailyPerfectJobExperience;
            this.RequiredInOffice = bRequiredInOffice;
            this.DaysToWork = daysToWork;

            // The downtown times are kept apart so a level can use a different schedule when
            // working downtown.
            this.WakeupTime = wakeupTime;
            this.StartTime = startTime;
            this.DayLength = dayLength;
            this.DowntownWakeupTime = downtownWakeupTime;
            this.DowntownStartTime = downtownStartTime;
            this.DowntownDayLength = downtownDayLength;

            this.Uniform = uniform;
            this.NewJobTnsBehavior = newJobTnsBehavior;
        }

        /// <summary>
        /// The days of the week this career level works, as given in its data.
        /// </summary>
        public override DaysOfTheWeek DaysOfWeekToWork
        {
            get { return DaysToWork; }
        }
    }
}
