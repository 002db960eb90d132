/*
 * Implements a bot arena career with two branches, mechanic and game warden, whose perks unlock by
 * level and whose scout payout is computed from a servo bot's chips, quality and mood. Tunable
 * fields set the unlock levels and payout tables. The static constructor turns the parallel chip
 * arrays into a lookup. Promotion and demotion unlock a holo pet sprite and announce the current
 * branch. Unlock checks pair the branch name with the current level. Nested classes supply
 * performance metrics read from the bot building skill and two career tones that run skill gain
 * while active.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.Careers
{
    /// <summary>
    /// Career class for the Bot Arena career implementation
    /// </summary>
    public class BotArenaCareer : Career
    {
		[Tunable, TunableComment("Range (Inclusive) 0 - 10: Description: Level the bot arena career unlocks a new holo pet object.")]
		private static uint kNewHoloPetUnlock = 5;
		[Tunable, TunableComment("Range (Inclusive) 0 - 10: Description: Level the bot arena career unlocks the professional tune up interaction.")]
		private static uint kProTuneUpUnlock = 6;
		[Tunable, TunableComment("Range (Inclusive) 0 - 10: Description: Level the bot arena career unlocks the oversee competition interaction.")]
		private static uint kOverseeCompetitionUnlock = 10;
		[Tunable, TunableComment("Range (Inclusive) 0 - 10: Description: Level the bot arena career unlocks the promote upcoming competition interaction.")]
		private static uint kPromoteCompetitionUnlock = 6;
		[Tunable, TunableComment("Range (Inclusive) 0 - 10: Description: Level the bot arena career unlocks the scout robot tribute interaction.")]
		private static uint kScoutRobotTributeUnlock = 10;
		[Tunable, TunableComment("Range 0+: Description: Multiplier award for each chip trait slot the bot has when triggering a successful result on the scout robot tribute array.")]
		private static int kScoutRobotTributeChipSlotAward = 10;
		/// <summary>
		/// CalculateScoutRobotTributeAward indexes this array by the robot's quality level, so it
		/// needs an entry for every level that can occur; by default entry n is worth n simoleans.
		/// </summary>
		[Tunable, TunableComment("Description: Array of 11 values for each bot level that will add simoleans when triggering a successful result on the scout robot tribute array.")]
		private static int[] kScoutRobotTributeBotLevelValues = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
		/// <summary>
		/// Indexed by the integer value of the bot's current mood axis, and only when that value
		/// lies between zero and Fulfilled.
		/// </summary>
		[Tunable, TunableComment("MoodAxis: {None, Happy, Stressed, Uncomfortable, Angry, Fulfilled} Description: Array of six values for each mood axis that will add simoleans when triggering a successful result on the scout robot tribute array.")]
		private static int[] kScoutRobotTributeMoodAxisValues = new int[] { 0, 5, 10, 15, 20, 25 };
		[Tunable, TunableComment("Description: Array of trait chip names that will add simolean value when triggering a successful result on the scout robot tribute array. Must match kScoutRobotTributeChipValues in length")]
		private static TraitChipName[] kScoutRobotTributeChips = new TraitChipName[] {	TraitChipName.ArtisticAlgorithms,
		                                                                                    TraitChipName.Sentience,
		                                                                                    TraitChipName.Professional,
		                                                                                    TraitChipName.SolarPowered,
		                                                                                    TraitChipName.MoodAdjuster,
		                                                                                    TraitChipName.Efficient,
		                                                                                    TraitChipName.HoloProjector};
		[Tunable, TunableComment("Description: Array of values for each trait chip named that will add simoleans when triggering a successful result on the scout robot tribute array. Must match kScoutRobotTributeChips in length.")]
		private static int[] kScoutRobotTributeChipValues = new int[] { 10, 10, 12, 12, 15, 15, 20 };

		/// <summary>
		/// Chip-to-value lookup filled once by the static constructor and read by
		/// CalculateScoutRobotTributeAward; chips not in it add nothing.
		/// </summary>
		private static Dictionary<TraitChipName, int> mTraitChipValues = new Dictionary<TraitChipName, int>();

        public BotArenaCareer()
        {
        }

        public BotArenaCareer( Sims3.Gameplay.Utilities.XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable) : base(myRow, levelTable, eventDataTable)
        {
        }

		/// <summary>
		/// Runs once before first use of the class, after the tunable arrays have their initial
		/// values.
		/// </summary>
		static BotArenaCareer()
		{
			// If the two arrays differ in length, nothing is added and the lookup stays empty, so
			// chip bonuses are zero. A chip listed twice would make Add throw during type
			// initialization.
			if (kScoutRobotTributeChips.Length == kScoutRobotTributeChipValues.Length)
			{
				for (int i = 0; i < kScoutRobotTributeChips.Length; i++)
				{
					mTraitChipValues.Add(kScoutRobotTributeChips[i], kScoutRobotTributeChipValues[i]);
				}
			}
		}

        /// <summary>
        /// Nothing of its own is written, so the career keeps no extra saved state.
        /// </summary>
        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            return true;
        }

        /// <summary>
        /// Reads nothing and reports success, which matches ExportContent writing nothing.
        /// </summary>
        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            return true;
        }

        #region Career Management

        public override bool CanWorkFromHome
        {
            get
            {
                // Forces the Sim to go to work rather than work from home.
                return false;
            }
        }
        /// <summary>
        /// Test to ensure that the Sim is allowed to take on a given career
        /// </summary>
        public override bool CanAcceptCareer(ObjectGuid simGuid, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Sim Sim = GameObject.GetObject<Sim>(simGuid);
            // Teens and younger are refused with a tooltip. If the Sim object cannot be found, the
            // age check is skipped and the base class decides.
            if ((Sim != null) && (Sim.SimDescription.TeenOrBelow))
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Career.LocalizeCareerString(Sim.IsFemale, "TooYoungForCareer", new object[0]));
                return false;
            }

            return base.CanAcceptCareer(simGuid, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Do any behavioral changes needed to the Sim when promoting or demoting
        /// </summary>
        protected override void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
        {
            // The base call runs first, so CurLevel already holds the new level when the checks
            // below read it.
            base.OnPromoteDemote(oldLevel, newLevel);

            // Runs on every promotion or demotion at or above the unlock level, so the sprite
            // unlock repeats. A demotion below that level does not take it away.
            if (((CurLevel.Level >= kNewHoloPetUnlock) && (OwnerSim != null)))
            {
                // AddElement is used here rather than a lookup, so the Future skill gets added if
                // the Sim lacks it.
                FutureSkill skill = OwnerSim.SkillManager.AddElement(SkillNames.Future) as FutureSkill;

                skill.UnlockSprite(HoloPetType.PetM);
            }

			if (OwnerSim != null)
			{
				// The branch event is sent on each level change, not only on the first entry into
				// the branch. A level on neither branch sends nothing.
				if (IsMechanicBranch())
				{
					EventTracker.SendEvent(EventTypeId.kJoinMechanicBranch, OwnerSim);
				}
				else if (IsGameWardenBranch())
				{

					EventTracker.SendEvent(EventTypeId.kJoinGameWardenBranch, OwnerSim);
				}
			}
        }
        #endregion

		#region Public Methods

		/// <summary>
		/// All four unlock checks need both the right branch and a level at or above their tunable.
		/// For example, with the defaults a level 6 mechanic has pro tune-up but not oversee
		/// competition, which needs level 10.
		/// </summary>
		public bool ProTuneUpUnlocked()
		{
			if (IsMechanicBranch() && CurLevel.Level >= kProTuneUpUnlock)
			{
				return true;
			}
			return false;
		}

		public bool OverseeCompetitionUnlocked()
		{
			if (IsMechanicBranch() && CurLevel.Level >= kOverseeCompetitionUnlock)
			{
				return true;
			}
			return false;
		}

		public bool PromoteCompetitionUnlocked()
		{
			if (IsGameWardenBranch() && CurLevel.Level >= kPromoteCompetitionUnlock)
			{
				return true;
			}
			return false;
		}

		public bool ScoutRobotCompetitionUnlocked()
		{
			if (IsGameWardenBranch() && CurLevel.Level >= kScoutRobotTributeUnlock)
			{
				return true;
			}
			return false;
		}

        public bool IsMechanicBranch()
        {
            // Compares the branch name exactly; TinkerWithSpareParts.ShouldAddTone uses the same
            // literal and must stay in step with it.
            if (CurLevelBranchName == "BotArenaMechanic")
            {
                return true;
            }
            return false;
        }

        public bool IsGameWardenBranch()
        {
            // The game warden literal is also repeated in PracticeCatchPhrases.ShouldAddTone.
            if (CurLevelBranchName == "BotArenaGameWarden")
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// The award is the sum of four parts: values of known chips, a table value for the bot's
		/// quality level, a fixed amount per chip array entry, and a table value for the current
		/// mood axis.
		/// </summary>
		public int CalculateScoutRobotTributeAward(Sim servoBot)
		{
			int award = 0;
			TraitChip[] traitChips = servoBot.SimDescription.TraitChipManager.GetAllTraitChips();
			foreach(TraitChip chip in traitChips)
			{
				// Empty slots come back as null entries and are skipped here. Chips missing from
				// the lookup add zero.
				if ((chip != null) && mTraitChipValues.ContainsKey(chip.TraitChipName))
				{
					award += mTraitChipValues[chip.TraitChipName];
				}
			}
			int botLevel = 0;

			// A Sim without robot data keeps level zero, which adds the first table entry.
			CASRobotData robotData = servoBot.SimDescription.SupernaturalData as CASRobotData;
			if (robotData != null)
			{
				if ( (botLevel >= 0) && (botLevel <= 10))
				{
					botLevel = robotData.BotQualityLevel;
				}
			}
			award += kScoutRobotTributeBotLevelValues[botLevel];
			// This counts the length of the chip array, null entries included, so empty slots
			// still earn the slot award.
			award += (servoBot.SimDescription.TraitChipManager.GetAllTraitChips().Length) * kScoutRobotTributeChipSlotAward;
			// Mood axes outside zero to Fulfilled add nothing. Worked example with defaults:
			// Sentience and HoloProjector chips give 10 + 20 = 30. Quality level 4 adds 4. A chip
			// array of length 3 adds 3 × 10 = 30. A mood axis with value 1 adds 5. The total is
			// 69.
			if ((servoBot.MoodManager.GetMoodAxis >= 0) && (servoBot.MoodManager.GetMoodAxis <= MoodAxis.Fulfilled))
			{
				award += kScoutRobotTributeMoodAxisValues[((int)servoBot.MoodManager.GetMoodAxis)];
			}
			return award;
		}

		#endregion

		#region InnerClasses

		/// <summary>
        /// Bot arena performance metric class. Calculates the number of supertune ups.
        /// </summary>
        public class MetricSuperTuneUps : PerfMetric
        {
            public MetricSuperTuneUps(XmlDbRow row, int metricNumber)
                : base(row, metricNumber)
            {
            }

            /// <summary>
            /// Reads the super tune-up counter kept by the bot building skill. It returns zero when
            /// the Sim has no skill manager or has never gained that skill.
            /// </summary>
            protected override float FindMetricValue(Career career)
            {
                SkillManager skillManager = career.OwnerDescription.SkillManager;
                if (skillManager != null)
                {
                    BotBuildingSkill skill = skillManager.GetSkill<BotBuildingSkill>(SkillNames.BotBuilding);
                    if (skill != null)
                    {
                        return skill.NumberSuperTuneUps;
                    }
                }
                return 0f;
            }

            public override string MetricTitle(Career career)
            {
                // The owner's gender picks the localized form of the title.
                return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:BotArenaSuperTuneUpTitle", new object[0x0]);
            }

            public override string MetricDescription(Career career)
            {
                return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:BotArenaSuperTuneUpDesc", new object[0x0]);
            }
        }

        /// <summary>
        /// Bot arena performance metric class. Calculates the number of competitions the Sim has promoted.
        /// </summary>
        public class MetricCompetitionsPromoted : PerfMetric
        {
            public MetricCompetitionsPromoted(XmlDbRow row, int metricNumber)
                : base(row, metricNumber)
            {
            }

            /// <summary>
            /// Reads the promoted-competition counter from the bot building skill, not from the
            /// career itself, and falls back to zero the same way as MetricSuperTuneUps.
            /// </summary>
            protected override float FindMetricValue(Career career)
            {
                SkillManager skillManager = career.OwnerDescription.SkillManager;
                if (skillManager != null)
                {
                    BotBuildingSkill skill = skillManager.GetSkill<BotBuildingSkill>(SkillNames.BotBuilding);
                    if (skill != null)
                    {
                        return skill.NumberPromotedCompetition;
                    }
                }
                return 0f;
            }

            public override string MetricTitle(Career career)
            {
                return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:BotArenaPromotedCompetitionTitle", new object[0x0]);
            }

            public override string MetricDescription(Career career)
            {
                return Localization.LocalizeString(career.OwnerDescription.IsFemale, "Gameplay/Careers/Metrics:BotArenaPromotedCompetitionDesc", new object[0x0]);
            }
        }

        /// <summary>
        /// Career tone that provides bot building skill progress.
        /// </summary>
        public class TinkerWithSpareParts : CareerTone
        {
            /// <summary>
            /// Passed to both the start and the stop call, so StopSkillGain receives the same rate
            /// that StartGainWithoutSkillMeter began with.
            /// </summary>
            [TunableComment("Range 0 + : Description: Bot building skill gain rate per Sim minute while in the Tinker With Spare Parts career tone."), Tunable]
            private static float kBotBuildingSkillGainRate = 0.2f;

            #region Overrides

            /// <summary>
            /// Left empty because skill gain is driven by the skill manager between BeginCareerTone
            /// and EndCareerTone.
            /// </summary>
            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
            }

            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                // Starts Bot Building gain with no skill meter shown. EndCareerTone must run to
                // stop it.
                Career.OwnerDescription.SkillManager.StartGainWithoutSkillMeter(SkillNames.BotBuilding, kBotBuildingSkillGainRate, true);
            }

            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.BotBuilding, kBotBuildingSkillGainRate);
            }

            public override bool ShouldAddTone(Career career)
            {
                // Offers this tone only on the mechanic branch.
                return (career.CurLevelBranchName == "BotArenaMechanic");
            }

            #endregion   
   
            #region Definition

            public class Definition : CareerToneDefinition
            {
                public Definition(string toneName)
                    : base(toneName)
                {

                }

                /// <summary>
                /// Each call creates a fresh tone instance for the career's work session.
                /// </summary>
                protected override CareerTone CreateToneOverride()
                {
                    return new BotArenaCareer.TinkerWithSpareParts();
                }
            }

            #endregion
        }

        /// <summary>
        /// Career tone that provides charisma skill progress.
        /// </summary>
        public class PracticeCatchPhrases : CareerTone
        {
            /// <summary>
            /// Shared by the start and stop calls, so the rate removed matches the rate added.
            /// </summary>
            [TunableComment("Range 0 + : Description: Charisma building skill gain rate per Sim minute while in the Practice Catch Phrases career tone."), Tunable]
            private static float kCharismaSkillGainRate = 0.2f;

            #region Overrides

            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
            }

            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                // Starts Charisma gain with no meter shown for as long as the tone lasts.
                Career.OwnerDescription.SkillManager.StartGainWithoutSkillMeter(SkillNames.Charisma, kCharismaSkillGainRate, true);
            }

            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.Charisma, kCharismaSkillGainRate);
            }

            public override bool ShouldAddTone(Career career)
            {
                // Offers this tone only on the game warden branch.
                return (career.CurLevelBranchName == "BotArenaGameWarden");
            }

            #endregion   
   
            #region Definition

            public class Definition : CareerToneDefinition
            {
                public Definition(string toneName)
                    : base(toneName)
                {

                }

                /// <summary>
                /// Returns a new PracticeCatchPhrases each time the definition is asked for a tone.
                /// </summary>
                protected override CareerTone CreateToneOverride()
                {
                    return new BotArenaCareer.PracticeCatchPhrases();
                }
            }

            #endregion
        }

		#endregion
	}
}
