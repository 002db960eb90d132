/*
 * Models a game developer career. It tracks arcade play, adds two work tones that train skills,
 * limits who may join through nerd influence, and runs a convention cooldown. The performance
 * metric reads hours of games played from the owner's Arcade Machine skill. Each tone starts a
 * skill gain when it begins and stops that gain with the same skill and rate when it ends.
 * OnConventionCompleted sets a cooldown flag that an alarm clears some days later. Until a
 * convention completes, the hosting flag stops the Sim from counting as missing work. A static
 * helper gives a whole household an electronics discount once any member reaches a high enough
 * level.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Careers
{
    public class GameDeveloperCareer : Career
	{
        #region Performance Metrics
        /// <summary>
        /// Performance metric whose value is the owner's total hours of arcade games played. It
        /// falls back to 0 when the Sim has no skill manager or has not acquired the Arcade Machine
        /// skill.
        /// </summary>
        public class MetricGameHoursPlayed : PerfMetric
        {
            public MetricGameHoursPlayed(XmlDbRow row, int metricNumber) : base(row, metricNumber)
            {
            }

            /// <summary>
            /// Both null checks matter. A Sim who has never played has no Arcade Machine skill
            /// object, so returning 0 keeps the metric at its floor instead of throwing.
            /// </summary>
            protected override float FindMetricValue(Career career)
            {
                SkillManager sm = career.OwnerDescription.SkillManager;

                if (sm != null)
                {
                    ArcadeMachineSkill skill = sm.GetSkill<ArcadeMachineSkill>(SkillNames.ArcadeMachine);

                    if (skill != null)
                    {
                        return skill.HoursOfGamesPlayed;
                    }
                }

                return 0;
            }

            /// <summary>
            /// Title and description are looked up by fixed keys and chosen by gender from the
            /// owner's IsFemale flag.
            /// </summary>
            public override string MetricTitle(Career career)
            {
                return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:TitleGameHoursPlayed", new object[] { });
            }

            public override string MetricDescription(Career career)
            {
                return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:DescriptionGameHoursPlayed", new object[] { });
            }
        }
        #endregion

        #region Job-related CareerTones
        /// <summary>
        /// Tone representing time an employee spends researching a game concept.
        /// </summary>
        /// <remarks>Used by <see cref="WorkResearch"/> task.</remarks>
        public class WorkResearch : CareerTone
		{
            /// <summary>
            /// The same rate is passed to both StartGainWithoutSkillMeter and StopSkillGain, so the
            /// gain that is stopped matches the one that was started.
            /// </summary>
            [Tunable, TunableComment("Arcade Machine skill gain rate per Sim minute while in the Work Research tone.")]
			private static float kArcadeSkillGainRate = 0.2f;

	        /// <summary>
	        /// Left empty because skill progress comes from the gain started in BeginCareerTone,
	        /// not from per-tick work here.
	        /// </summary>
	        public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
	        {
	        }

	        protected override void BeginCareerTone(InteractionInstance interactionInstance)
	        {
				// The gain runs without a visible skill meter for as long as the tone is active,
				// and EndCareerTone must run to stop it.
				Career.OwnerDescription.SkillManager.StartGainWithoutSkillMeter(SkillNames.ArcadeMachine, kArcadeSkillGainRate, true);
	        }

	        protected override void EndCareerTone(InteractionInstance interactionInstance)
	        {
				Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.ArcadeMachine, kArcadeSkillGainRate);
	        }

            /// <summary>
            /// Tone definition for the work research task tone.
            /// </summary>
            public class Definition : CareerToneDefinition
            {
                public Definition(string toneName) : base(toneName)
                {
                }

                protected override CareerTone CreateToneOverride()
                {
                    return new WorkResearch();
                }
            }
		}

		/// <summary>
		/// Work tone offered only after the Sim leaves the Base branch. It trains Logic on the
		/// Engineer branch and Painting on any other branch.
		/// </summary>
		public class OnTheJobTraining : CareerTone
        {
			// Engineer branch: 2 * Logic per CM minuted
			// Artist branch: 2 * Paintingper CM minuted
            [Tunable, TunableComment("Skill (Painting or Logic) gain rate per Sim minute while in the On The Job Training tone.")]
			private static float kSkillGainRate = 2f;

            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
            }

            /// <summary>
            /// The branch name is compared as an exact string, so any branch other than "Engineer"
            /// trains Painting.
            /// </summary>
            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                if(Career.CurLevel.BranchName == "Engineer")
				    Career.OwnerDescription.SkillManager.StartGainWithoutSkillMeter(SkillNames.Logic, kSkillGainRate, true);
                else
                    Career.OwnerDescription.SkillManager.StartGainWithoutSkillMeter(SkillNames.Painting, kSkillGainRate, true);
            }

            /// <summary>
            /// Repeats the branch test from BeginCareerTone so the skill and rate being stopped
            /// pair with the ones that were started.
            /// </summary>
            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                if (Career.CurLevel.BranchName == "Engineer")
                    Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.Logic, kSkillGainRate);
                else
                    Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.Painting, kSkillGainRate);
            }

            /// <summary>
            /// Hides the tone only at the Base branch; every other branch name gets it.
            /// </summary>
            public override bool ShouldAddTone(Career career)
            {
                if (career.CurLevel.BranchName == "Base")
                    return false;

                return true;
            }

            /// <summary>
            /// Tone definition for the on the job training tone.
            /// </summary>
            public class Definition : CareerToneDefinition
            {
                public Definition(string toneName) : base(toneName)
                {
                }

                protected override CareerTone CreateToneOverride()
                {
                    return new OnTheJobTraining();
                }
            }
        }
        #endregion

        /// <summary>
        /// The unlock level required (of InfluenceSkillNerd) to accept this career
        /// </summary>
        [Tunable, TunableComment("Unlock level of the InfluenceSkillNerd required to join this career. Int Range 0-5")]
		private static uint kNerdUnlockLevelRequiredToJoin = 5;

        /// <summary>
        /// Tunable level to allow working from home interaction
        /// </summary>
        [Tunable, TunableComment("Tunable level to allow working from home interaction")]
        public static int kMinLevelToWorkFromHome = 5;

        /// <summary>
        /// The level required to get a discount on electronics in BuildBuy
        /// </summary>
        [Tunable, TunableComment("Required level in the Game Dev career to get a discount on electronics in BuildBuy")]
        private static int kLevelRequiredForElectronicsDiscount = 7;

        /// <summary>
        /// The amount of discount applied to Electronic prices when Levelrequired is at or above this value
        /// </summary>
        [Tunable, TunableComment("Discount factor applied to Electronics prices when Sim is at or above kLevelRequiredForElectronicsDiscount. Range: 0 (no discount) to 1 (free).")]
        private static float kElectronicsDiscountFactor = 0.4f;

        /// <summary>
        /// Read by OnConventionCompleted when it schedules the alarm that ends the cooldown. With
        /// the default of 2, a Sim who finishes a convention can host again two Sim days later.
        /// </summary>
        [Tunable, TunableComment("Description:  The number of days that must pass after starting a game developer convention before that sim can host another game develop convention.")]
        private static int kGameConventionCooldownInDays = 2;

        /// <summary>
        /// The default of 1080 Sim minutes equals 18 Sim hours.
        /// </summary>
        [TunableComment("Description:  The duration of a game convention, in sim minutes")]
        [Tunable]
        private static float kGameConventionDuration = 1080f;

        public static int GameConventionCooldownInDays
        {
            get { return kGameConventionCooldownInDays; }
        }

        public static float GameConventionDuration
        {
            get { return kGameConventionDuration; }
        }

        public static int[] GameConventionPayouts
        {
            get { return kGameConventionPayouts; }
        }

        /// <summary>
        /// Four outcome grades, ordered from worst to best.
        /// </summary>
        public enum GameEventQuality : byte
        {
            Terrible,
            Passible,
            Good,
            Great
        }

        /// <summary>
        /// Holds four amounts, one for each GameEventQuality value, and each amount doubles the one
        /// before it.
        /// </summary>
        [Tunable, TunableComment(" Description:  The number of simoleons rewarded for each possible outcome of a game developer convention. ")]
        private static int[] kGameConventionPayouts = { 2000, 4000, 8000, 16000 };

        /// <summary>
        /// Set to true when a convention completes, and cleared only by the
        /// CompleteGameConventionCooldown alarm.
        /// </summary>
        private bool mGameConventionOnCooldown = false;

        /// <summary>
        /// Set by callers through IsHostingConvention. While it is true, IsMissingWork reports no
        /// missed work. OnConventionCompleted clears it after sending the hold-convention event.
        /// </summary>
        private bool mIsHostingConvention = false;

        public bool GameConventionOnCooldown
        {
            get { return mGameConventionOnCooldown; }
        }

        public bool IsHostingConvention
        {
            get { return mIsHostingConvention; }
            set { mIsHostingConvention = value; }
        }

        /// <summary>
        /// Called when the convention ends so that the cooldown alarm can be set.
        /// </summary>
        public void OnConventionCompleted(GameEventQuality quality, int payout)
        {
           
            // The flag is raised before the alarm is added, so the cooldown applies from the
            // moment the convention ends. The alarm fires after kGameConventionCooldownInDays Sim
            // days and runs CompleteGameConventionCooldown.
            mGameConventionOnCooldown = true;
            OwnerSim.AddAlarm(kGameConventionCooldownInDays, TimeUnit.Days, new AlarmTimerCallback(CompleteGameConventionCooldown), "CompleteGameConventionCooldown", AlarmType.AlwaysPersisted);
            // Every completed convention counts as attended, but only the host also gets the
            // hold-convention event. Clearing IsHostingConvention afterwards lets IsMissingWork
            // fall back to its normal check.
            EventTracker.SendEvent(EventTypeId.kGameDevAttendVideoGameConvention, OwnerSim);
            if (IsHostingConvention)
            {
                EventTracker.SendEvent(EventTypeId.kGameDevHoldConvention, OwnerSim);
                IsHostingConvention = false;
            }
        }

        /// <summary>
        /// Alarm callback that only resets the flag, so the owner may host again.
        /// </summary>
        private void CompleteGameConventionCooldown()
        {
            mGameConventionOnCooldown = false;
        }

        /// <summary>
        /// Required for Reflection.
        /// </summary>
        public GameDeveloperCareer()
        { }

        /// <summary>
        /// Custom version of the Career constructor.
        /// </summary>
        public GameDeveloperCareer(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {
        }

        /// <summary>
        /// Adds no career-specific fields to the stream and reports success; ImportContent mirrors
        /// this by reading nothing.
        /// </summary>
        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            return true;
        }

        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            return true;
        }

        /// <summary>
        /// A Sim who is away hosting a convention never counts as missing work; otherwise the base
        /// career rule decides.
        /// </summary>
        public override bool IsMissingWork()
        {
            if (mIsHostingConvention)
                return false;

            return base.IsMissingWork();
        }
        #region Career Overrides

        public override bool CanWorkFromHome
        {
            get
            {
                // The comparison is inclusive: with the default of 5, levels 5 and above may work
                // from home and level 4 may not.
                if (this.Level >= kMinLevelToWorkFromHome)
                {
                    return true;
                }
                return false;
            }
        }

	    protected override void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
        {
            base.OnPromoteDemote(oldLevel, newLevel);
            // The laptop is granted only on a promotion that lands exactly on
            // kMinLevelToWorkFromHome. With the default of 5, going from 4 to 5 grants it, but
            // going from 5 to 6 or being demoted from 6 to 5 does not.
            if (newLevel.Level == kMinLevelToWorkFromHome && oldLevel.Level < newLevel.Level && OwnerSim != null )
            {
                // The laptop is created outside the world and then placed in the owner's
                // inventory.
                IGameObject laptop = GlobalFunctions.CreateObjectOutOfWorld("ComputerLaptop", ProductVersion.BaseGame,
                    "Sims3.Gameplay.Objects.Electronics.ComputerLaptop", null);
                OwnerSim.Inventory.TryToAdd(laptop);
            }
        }

        /// <summary>
        /// Refuses teens and younger, and adults whose nerd influence unlock level is below
        /// kNerdUnlockLevelRequiredToJoin, and sets a tooltip explaining why. A Sim that cannot be
        /// found, or has no skill manager, skips these checks and goes straight to the base career
        /// rules.
        /// </summary>
        public override bool CanAcceptCareer (ObjectGuid simGuid, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Sim hopeful = GameObject.GetObject<Sim>(simGuid);
            if (hopeful != null)
            {
                if (hopeful.SimDescription.TeenOrBelow) // teens can't be here
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Career.LocalizeCareerString(hopeful.IsFemale,"TooYoungForCareer"));
                    return false;
                }
                else if (hopeful.SkillManager != null)
                {
                    // check for gamer unlock level
                    InfluenceSkillNerd skill = hopeful.SkillManager.GetSkill<InfluenceSkillNerd>(SkillNames.InfluenceNerd);
                    // A missing skill is refused just like a low unlock level. With the default of
                    // 5, a Sim at unlock level 4 is refused and one at level 5 passes on to the
                    // base check.
                    if (skill == null || skill.CurrentUnlockLevel < kNerdUnlockLevelRequiredToJoin)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Career.LocalizeCareerString(hopeful.IsFemale, "UnavailableNerdUnlock"));
                        return false;
                    }
                }
            }

            return base.CanAcceptCareer(simGuid, ref greyedOutTooltipCallback);
        }

        #endregion Career Overrides

        #region Static Methods
        /// <summary>
        /// Get the portion of the sales tax on Electronics which should be discounted (payed by the career not the sim)
        /// </summary>
        public static float GetElectronicsDiscount(Sim sim, Lot lot)
        {
            // The discount applies only when the lot is the Sim's home lot. The first household
            // member found in this career at or above kLevelRequiredForElectronicsDiscount returns
            // the full factor. With the defaults, a level 7 housemate yields 0.4 and a level 6
            // housemate yields 0.
            if (sim.LotHome == lot && sim.Household!=null)
            {
                foreach (Sim houseMate in sim.Household.Sims)
                {
                    GameDeveloperCareer careerGameDev = houseMate.Occupation as GameDeveloperCareer;
                    if (careerGameDev != null && careerGameDev.Level >= kLevelRequiredForElectronicsDiscount)
                    {
                        return kElectronicsDiscountFactor;
                    }
                }

            }
            // Also returned for a Sim away from home, a Sim without a household, or a household
            // with no qualifying member.
            return 0f;
        }
        #endregion Static Methods

    }
}
