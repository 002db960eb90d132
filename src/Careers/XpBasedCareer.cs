/*
 * Tracks a career that advances by earned experience rather than by work shifts. It keeps three
 * pieces of state: the current XP, the level, and an overmax counter for levels earned beyond the
 * top. Gains enter through UpdateXp, which scales the amount and then calls LevelUp for as long as
 * the stored XP covers the current goal. LevelUp raises either the level or the overmax counter
 * and hands off to OnLevelUp, which builds the promotion notice, grants rewards, sends events and
 * refreshes the UI. The three values are written to and read from property streams, and they are
 * reduced when a Sim rejoins a career they quit.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Hud;
using Sims3.Gameplay.Utilities;
using PerfFactor = Sims3.UI.Hud.PerfFactor;
using Audio = Sims3.SimIFace.Audio;
using TraitTuning = Sims3.Gameplay.TuningValues.TraitTuning;
using Localization = Sims3.Gameplay.Utilities.Localization;

namespace Sims3.Gameplay.Careers
{
	public abstract class XpBasedCareer : Occupation
	{
		[Tunable]
		[TunableComment("Basic multiplier applied to the final level XP requirement to arrive at the base overmax XP requirement.")]
		public static float kOvermaxXpRequiredToLevelUpInitialMultiplier = 1.5f;
		[Tunable]
		[TunableComment("Additional multiplier per additional overmax level to apply to the overmax XP requirement.")]
		public static float kOvermaxXpRequiredToLevelUpAdditionalLevelMultiplier = 1.5f;
		[TunableComment("Job Completion XP Gain Scale: This uses the values in Job_XP_Low_End and Job_XP_High_End to determine how many stars to show above a Sim's head after job completion.")]
		[Tunable]
		public static float[] kJobCompletionXPGainScale = new float[] { 0.2f, 0.4f, 0.6f, 0.8f };
		[Tunable]
		[TunableComment("If true, bonuses to XP gain from skill level will apply even if the XP gain itself is from gaining skill points.")]
		public static bool kApplyXpBonusFromSkillLevelToXpEarnedFromSkillGain = false;
		[Tunable]
		[TunableComment("If true, when losing XP, the Sim's loss will be increased by the same factor applied to gains.")]
		public static bool kApplyXpBonusToXpLoss = false;

		[Tunable]
		[TunableComment("The percent of your old level that you get rehired at if you quit then join an XP Based Career again (rounded up in code).")]
		private static float kPercentLevelRehired = 0.5f;

		[Tunable]
		[TunableComment("If the sim has Jobtastic as its buff list, multiply all xp gains by this amount.")]
		private static float kJobtasticMultiple = 2.0f;

		private const string sLocalizationKey = "Gameplay/Occupation/XpBasedCareer";

		/// <summary>
		/// Property-stream keys that ExportContent and ImportContent use to store the level, the XP
		/// and the overmax counter.
		/// </summary>
		private const uint kKeyLevel = 0x097AB22A;

		private const uint kKeyXp = 0x097AB22B;

		private const uint kKeyOvermaxLevel = 0x097AB22C;

		/// <summary>
		/// XP earned toward the next level. UpdateXp keeps it at zero or above and subtracts each
		/// goal it spends.
		/// </summary>
		protected float mXp;

		protected int mLevel = 1;

		/// <summary>
		/// A value of -1 means the top level has not been reached. OnLevelUp sets it to 0 on
		/// arriving at the top level, and each later LevelUp at the top adds one to it.
		/// </summary>
		protected int mOvermaxLevel = -1;

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Occupation/XpBasedCareer:" + name, parameters);
		}

		public float Experience
		{
			get { return mXp; }
		}

		/// <summary>
		/// Reads the level count from the career's static data and returns 0 when that data is
		/// missing.
		/// </summary>
		public override int HighestLevel
		{
			get
            {
                XpBasedCareerStaticData staticData = GetOccupationStaticDataForXpBasedCareer();
				if (staticData == null)
				{
					return 0;
				}
				return staticData.HighestLevel;
            }
		}

        public XpBasedCareer()
		{
		}
		/// <summary>
		/// Only this constructor sets the career id and marks the occupation valid. The
		/// parameterless one leaves both untouched.
		/// </summary>
		public XpBasedCareer(OccupationNames guid)
		{
			mCareerGuid = guid;
			mbIsValid = true;
		}
		public void UpdateXp(float xp)
		{
			UpdateXp(xp, false);
		}
		/// <summary>
		/// Builds the final XP change in stages and then converts it into levels. The object
		/// multiplier applies only to gains. The Jobtastic and basil multipliers apply to any
		/// nonzero change. The career-specific and trait/skill modifiers apply to losses only when
		/// kApplyXpBonusToXpLoss is set. For example, with mXp 80, a current goal of 100 and a net
		/// gain of 250, the loop spends 100 and reaches level 2; if level 2 needs 200, it spends
		/// that too and reaches level 3 with 30 XP left.
		/// </summary>
		private void UpdateXp(float xp, bool fromSkillGain)
		{
			if (xp > 0f)
			{
				xp = xp*SetObjectPerformanceOrXpMultiplier;
			}
            Sim sim = OwnerDescription.CreatedSim;
            if (sim != null)
            {
                if (sim.BuffManager.HasElement(BuffNames.Jobtastic))
                {
                    xp = xp*kJobtasticMultiple;
                }
                if (sim.BuffManager.HasElement(BuffNames.HerbBasil))
                {
                    xp = xp*Basil.CareerGainMultiplier;
                }
            }
            if (xp >= 0f || kApplyXpBonusToXpLoss)
			{
				ApplyCareerSpecificModifiersToXp(ref xp, fromSkillGain);
				ApplyXpBasedCareerModifiers(ref xp, fromSkillGain);
			}
			mXp += xp;
			// A loss that takes XP to zero or below clamps it at zero and returns early, so no
			// level or UI update follows.
			if (mXp <= 0f)
			{
				mXp = 0f;
				return;
			}
			float goalXpForCurrentLevel = this.GetCurrentLevelGoalXp();
			bool promoted = false;
            // Each pass subtracts the current goal and levels up, so one large gain can climb
            // several levels; the goal is re-read after every level because overmax goals grow. A
            // goal of zero or below (no level data) ends the loop at once, since mXp stays at or
            // above zero.
            while (goalXpForCurrentLevel > 0f && mXp >= goalXpForCurrentLevel)
			{
				mXp = Math.Max(0f, mXp - goalXpForCurrentLevel);
				this.LevelUp();
				goalXpForCurrentLevel = this.GetCurrentLevelGoalXp();
				promoted = true;
			}
			// After a promotion the whole career panel is refreshed; otherwise only the
			// performance meter is updated.
			CareerManager careerManager = OwnerDescription.CareerManager;
			if (careerManager != null)
			{
				if (promoted)
				{
					careerManager.UpdateCareerUI();
					return;
				}
				careerManager.UpdatePerformanceUI(this);
			}
		}

		public override void UpdatePerformanceOrExperience(float value)
		{
			UpdateXp(value, false);
		}

		/// <summary>
		/// Ignores targets at or below the current level and caps the target at HighestLevel, so
		/// the loop never reaches the overmax branch of LevelUp. XP is cleared first. Each step
		/// runs OnLevelUp, so every intermediate level produces its own notice, rewards and events.
		/// </summary>
		public void ForcePromoteToLevel(int newLevel)
		{
			if (newLevel <= Level)
				return;
			if (newLevel > HighestLevel)
				newLevel = HighestLevel;

			mXp = 0;
			while (Level < newLevel)
				LevelUp();
			
			CareerManager manager = OwnerDescription.CareerManager;
			if (manager != null)
				manager.UpdateCareerUI();
		}

		/// <summary>
		/// Returns null when no static data exists for the requested level; otherwise it returns
		/// the localized title.
		/// </summary>
		public string LevelJobTitle(int level)
		{
			XpBasedCareerLevelStaticData levelData = this.GetLevelStaticDataForXpBasedCareer(level);
			if (levelData == null)
			{
				return null;
			}
			return Localization.LocalizeString(OwnerDescription.IsFemale, levelData.LevelTitle, new object[0]);
		}

		/// <summary>
		/// Passes the skill gain to every skill contribution entry in the career data. Only entries
		/// that name this skill and that the Sim has actually learned turn the points into XP.
		/// </summary>
		public virtual void UpdateXpForSkill(SkillNames skill, float skillPoints)
		{
			ActiveCareerStaticData occupationData = GetOccupationStaticDataForActiveCareer();
            if (occupationData == null)
            {
                return;
            }
            if (occupationData.SkillContributions != null)
            {
                foreach (SkillContribution conversion in occupationData.SkillContributions)
                {
                    GainXpFromSkillGain(conversion, skill, skillPoints);
                }
            }
		}

		/// <summary>
		/// SkillPointToXp holds one conversion rate per career level and is read at Level - 1. At
		/// level 3, for example, the array needs at least three entries and entry [2] is used, so
		/// 10 skill points at rate 0.5 give 5 XP. The gain is flagged as coming from a skill, so
		/// UpdateXp skips the skill-level bonus unless
		/// kApplyXpBonusFromSkillLevelToXpEarnedFromSkillGain is set.
		/// </summary>
		private void GainXpFromSkillGain(SkillContribution conversion, SkillNames skillName, float skillPoints)
		{
			if (conversion.SkillName == SkillNames.None || conversion.SkillName != skillName || conversion.SkillPointToXp == null || conversion.SkillPointToXp.Length < Level)
			{
				return;
			}
			SkillManager skillManager = OwnerDescription.SkillManager;
			if (skillManager == null || !skillManager.HasElement(skillName))
			{
				return;
			}
			float conversionMultiple = conversion.SkillPointToXp[Level - 1];
			float xp = skillPoints*conversionMultiple;
			UpdateXp(xp, true);
		}
		/// <summary>
		/// At the top level the level stays fixed and the overmax counter rises instead. Below the
		/// top, the level rises. Either way, OnLevelUp runs afterward.
		/// </summary>
		private void LevelUp()
		{
			int highestLevel = HighestLevel;
			if (mLevel == highestLevel)
			{
				mOvermaxLevel++;
				if (IsActive)
					EventTracker.SendEvent(EventTypeId.kActiveCareerGetBetterAtMaxLevel, OwnerSim);
			}
			else
			{
				mLevel++;
			}
			OnLevelUp();
		}
		/// <summary>
		/// Returns -1 when no level data exists; callers treat any goal of zero or below as "cannot
		/// level". In overmax, the base goal is multiplied once by the initial multiplier and once
		/// more for each overmax level. With a base goal of 1000 and both multipliers at 1.5,
		/// overmax 0 needs 1500, overmax 1 needs 2250 and overmax 2 needs 3375.
		/// </summary>
		protected float GetCurrentLevelGoalXp()
		{
			XpBasedCareerLevelStaticData levelData = GetCurrentLevelStaticDataForXpBasedCareer();
            if (levelData == null)
            {
                return -1f;
            }
			float levelStandardXpGoal = levelData.GoalXp;

			if (mOvermaxLevel >= 0)
			{
				levelStandardXpGoal *= kOvermaxXpRequiredToLevelUpInitialMultiplier;
				for (int i = 1; i <= mOvermaxLevel; i++)
				{
					levelStandardXpGoal *= kOvermaxXpRequiredToLevelUpAdditionalLevelMultiplier;
				}
			}

			return levelStandardXpGoal;
		}
		private void UpdateHighestLevelAchieved()
		{
			if (mLevel > mHighestLevelAchievedVal)
			{
				mHighestLevelAchievedVal = mLevel;
			}
		}
		/// <summary>
		/// The ambitious-trait multiplier always applies. The skill multiplier starts at 1 and adds
		/// each contributing skill's bonus for its current level; levels below zero are skipped.
		/// The sum is then capped. For example, contributions of 0.2 and 0.3 make 1.5, and a cap
		/// setting of 0.25 limits that to 1.25.
		/// </summary>
		private void ApplyXpBasedCareerModifiers(ref float xp, bool fromSkillGain)
		{
			if (OwnerDescription.HasTrait(TraitNames.AmbitiousCareerTrait))
			{
				xp = xp*TraitTuning.EntrepreneurialMindXPMultiplier;
			}

			if (!fromSkillGain || kApplyXpBonusFromSkillLevelToXpEarnedFromSkillGain)
			{
				float skillMultiplier = 1.0f;
				XpBasedCareerStaticData occupationData = GetOccupationStaticDataForXpBasedCareer();
                if (occupationData != null && occupationData.SkillContributions != null)
                {
                    int skillLevel = 0;
                    foreach (SkillContribution skillContribution in occupationData.SkillContributions)
                    {
                        skillLevel = OwnerDescription.SkillManager.GetSkillLevel(skillContribution.SkillName);
                        if (skillLevel >= 0)
                        {
                            skillMultiplier += skillContribution.XpMultiplierContribution[skillLevel];
                        }
                    }
                }
				// The cap applies only when the career static data exists.
				if (occupationData != null && skillMultiplier > 1.0f + occupationData.XpGainMultiplierFromSkillContributionMax)
				{
					skillMultiplier = 1.0f + occupationData.XpGainMultiplierFromSkillContributionMax;
				}
				xp = xp*skillMultiplier;
			}
		}
		/// <summary>
		/// Rounds up half of the old level by default, so level 5 becomes 3 and level 1 stays 1.
		/// The result is never allowed below 1. XP is cleared. The overmax counter is reset only
		/// when the new level is within HighestLevel.
		/// </summary>
		private void SetLevelForRejoining()
		{
			mLevel = (int)Math.Ceiling(kPercentLevelRehired*mLevel);
			if (mLevel < 1)
			{
				mLevel = 1;
			}
			mXp = 0f;
			if (mLevel <= HighestLevel)
			{
				mOvermaxLevel = -1;
			}
		}

		/// <summary>
		/// Hook that lets derived careers change an XP amount before the shared trait and skill
		/// modifiers run. It is called from UpdateXp.
		/// </summary>
		protected virtual void ApplyCareerSpecificModifiersToXp(ref float xp, bool fromSkillGain)
		{
		}

		/// <summary>
		/// Normal levels produce the full notice and rewards and record the highest level reached.
		/// Reaching the top level here is what switches the overmax counter from -1 to 0, so later
		/// LevelUp calls count overmax levels. Promotion events are sent only above level 1, so the
		/// first call when joining a career sends none.
		/// </summary>
		protected virtual void OnLevelUp()
		{
			if (mOvermaxLevel < 0)
			{
				GenerateRewardsAndLevelUpTNS();
				UpdateHighestLevelAchieved();
				if (Level == this.HighestLevel)
				{
					mOvermaxLevel = 0;
				}
			}
			// GenerateRewardsAndLevelUpTNS plays the sting for normal levels in live mode, so only
			// overmax level-ups play it here.
			else if (GameStates.IsLiveState)
			{
				PlayLevelUpSting();
			}
			if (Level > 1)
			{
				OnLevelProgression();
				EventTracker.SendEvent(new CareerEvent(EventTypeId.kEventCareerPromotion, this));
				EventTracker.SendEvent(new CareerEvent(EventTypeId.kEventCareerPromoteOrDemote, this));
				EventTracker.SendEvent(new CareerEvent(EventTypeId.kCareerDataChanged, this));
			}
			// The UI refresh and the advance-level event run for every level change, including
			// joining at level 1 and overmax levels.
			CareerManager manager = OwnerDescription.CareerManager;
			if (manager != null)
				manager.UpdateCareerUI();

			EventTracker.SendEvent(EventTypeId.kActiveCareerAdvanceLevel, OwnerSim);
		}
		/// <summary>
		/// A single promotion step. Unlike UpdateXp, it leaves the stored XP unchanged.
		/// </summary>
		public override void PromoteSim()
		{
			LevelUp();
		}

		/// <summary>
		/// Bots are refused outright; every other Sim goes through the base class checks.
		/// </summary>
		public override bool CanAcceptCareer(ObjectGuid simGuid, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sim sim = GameObject.GetObject<Sim>(simGuid);
			if (((sim != null) && (sim.SimDescription != null)) && sim.SimDescription.IsEP11Bot)
			{
				return false;
			}
			return base.CanAcceptCareer(simGuid, ref greyedOutTooltipCallback);
		}

		protected virtual bool AppendLevelDescriptionInTns
		{
			get
			{
				return true;
			}
		}
		public virtual void UpdateCareerAttributes()
		{
		}

		protected virtual string GetOccupationJoiningTnsTextPrefix()
		{
			return null;
		}
		/// <summary>
		/// Puts the notice together in order: the joining prefix at level 1 or the promotion line
		/// above it, then the level description, the reward text, the reward items, and a stipend
		/// line. The stipend line uses the wording without times when neither time is available or
		/// the career has open hours. The notice is shown only when some text was produced. The
		/// sting plays in live mode even when no notice is shown.
		/// </summary>
		protected void GenerateRewardsAndLevelUpTNS()
		{
			XpBasedCareerLevelStaticData levelData = GetCurrentLevelStaticDataForXpBasedCareer();
            if (levelData == null)
            {
                return;
            }
			StringBuilder textForLevelupTNS = new StringBuilder();
            if (mLevel == 1)
            {
                string result = GetOccupationJoiningTnsTextPrefix();
                if (!String.IsNullOrEmpty(result))
                {
                    textForLevelupTNS.Append(result);
                }
            }
            else if (mLevel > 1)
            {
                textForLevelupTNS.Append(Localization.LocalizeString(OwnerDescription.IsFemale, "Gameplay/Excel/ActiveCareers/CareerLevels:PromotionTextBaseNew", new object[] { OwnerDescription, CurLevelJobTitle }));
            }
            if (AppendLevelDescriptionInTns)
            {
                AppendTextForTns(ref textForLevelupTNS, Localization.LocalizeString(OwnerDescription.IsFemale, levelData.DescriptionLocalizationKey, new object[] { OwnerDescription, CurLevelJobTitle }));
            }
            string rewardDescriptionLocalizationKey = levelData.RewardLocalizationKey;
			if (!String.IsNullOrEmpty(rewardDescriptionLocalizationKey))
			{
				AppendTextForTns(ref textForLevelupTNS, Localization.LocalizeString(OwnerDescription.IsFemale, rewardDescriptionLocalizationKey, new object[]
				{
					OwnerDescription,
					CurLevelJobTitle
				}));
			}
			XpBasedCareerReward[] rewards = levelData.Rewards;
			textForLevelupTNS = CareerRewards(textForLevelupTNS, rewards);
			if (PayPerHourOrStipend > 0f)
			{
				string stringTuningKey = "StipendUpdate";
				if ((StartTimeText == null && FinishTimeText == null) || HasOpenHours)
				{
					stringTuningKey = "StipendUpdateNoTimes";
				}
				AppendTextForTns(ref textForLevelupTNS, LocalizeString(OwnerDescription.IsFemale, stringTuningKey, new object[]
				{
					OwnerDescription,
					PayPerHourOrStipend,
					StartTimeText,
					FinishTimeText
				}));
			}
            if (!String.IsNullOrEmpty(textForLevelupTNS.ToString()))
            {
                ShowOccupationTNS(textForLevelupTNS.ToString(), false);
            }
            if (GameStates.IsLiveState)
			{
				PlayLevelUpSting();
			}
        }
        /// <summary>
        /// Grants rewards without building a notice. Because the builder passed along is null,
        /// object rewards are still created and stored, but hidden-trait and cash rewards are
        /// skipped, since both require a builder.
        /// </summary>
        protected void CareerRewards(XpBasedCareerReward[] rewards)
        {
            CareerRewards(null, rewards);
        }
        /// <summary>
        /// Handles each reward in turn and returns the same builder with reward lines added. The
        /// builder may be null.
        /// </summary>
        private StringBuilder CareerRewards(StringBuilder levelupText, XpBasedCareerReward[] rewards)
        {
            if (rewards != null)
            {
                foreach (XpBasedCareerReward reward in rewards)
                {
                    string value = reward.Value;
                    switch (reward.Token)
                    {
                        case XpBasedCareerRewardType.Object:
                        case XpBasedCareerRewardType.SimObject:
                            // An object reward's value has the form "name" or
                            // "name/ProductVersion". When the second part is missing or does not
                            // parse, the base game is used.
                            string[] assemblyInfo = value.Split(new char[] { '/' });

                            ProductVersion dependentProductOption = ProductVersion.BaseGame;
                            if (assemblyInfo.Length > 1)
                            {
                                ParserFunctions.TryParseEnum(assemblyInfo[1], out dependentProductOption, ProductVersion.BaseGame);
                            }

                            GameObject rewardObject = null;
                            string rewardKey = null;
                            try
                            {
                                rewardObject = GlobalFunctions.CreateObjectOutOfWorld(assemblyInfo[0], dependentProductOption) as GameObject;
                                if (!(rewardObject is FailureObject))
                                {
                                    if (OwnerDescription.CreatedSim != null)
                                    {
                                        AdditionalCareerObjectSetup(rewardObject);
                                        // The Sim's own inventory is tried only for live-draggable
                                        // objects or SimObject rewards. If that fails, or was not
                                        // attempted, the household's shared inventory is tried
                                        // next.
                                        if (World.IsLiveDraggingEnabled(rewardObject.ObjectId) || (reward.Token == XpBasedCareerRewardType.SimObject))
                                        {
                                            if (OwnerDescription.CreatedSim.Inventory.TryToAdd(rewardObject))
                                            {
                                                rewardKey = "ObjectReward";
                                            }
                                        }
                                    }
                                    if ((rewardKey == null) && (OwnerDescription.Household != null) 
                                        && OwnerDescription.Household.SharedFamilyInventory != null
                                        && OwnerDescription.Household.SharedFamilyInventory.Inventory.TryToAdd(rewardObject))
                                    {
                                        rewardKey = "ObjectRewardFamilyInventory";
                                    }
                                }
                                if ((rewardKey != null)  && (levelupText != null))
                                {
                                    AppendTextForTns(ref levelupText, LocalizeString(this.OwnerDescription.IsFemale, rewardKey, new object[]
			                        {
				                        OwnerDescription.FullName,
				                        rewardObject
			                        }));
                                }
                            }
                            finally
                            {
                                // Any object that could not be placed in an inventory is
                                // destroyed, whether it was a failure object, was rejected by both
                                // inventories, or an exception was thrown. This keeps stray
                                // objects from being left out of the world.
                                if ((rewardKey == null) && (rewardObject != null))
                                {
                                    rewardObject.Destroy();
                                }
                            }                            
                            break;
                        case XpBasedCareerRewardType.HiddenTrait:
                            TraitNames traitName;
                            if ((levelupText != null) && ParserFunctions.TryParseEnum(value, out traitName, TraitNames.Unknown))
                            {
                                OwnerDescription.TraitManager.AddHiddenElement(traitName);
                            }                            
                            break;
                        case XpBasedCareerRewardType.Cash:
                            // The cash amount is parsed from the value with 0 as the fallback, and
                            // it is paid only while an active household exists.
                            if ((levelupText != null) && (Household.ActiveHousehold != null))
                            {
                                int payment = ParserFunctions.ParseInt(value, 0);
                                this.PayOwnerSim(payment, GotPaidEvent.PayType.kCareerBonus);
                                AppendTextForTns(ref levelupText, LocalizeString(this.OwnerDescription.IsFemale, "CashReward", new object[]
			                        {
				                        CurLevelJobTitle,
				                        payment
			                        }));
                            }                            
                            break;
                    }
                }
            }
            return levelupText;
        }

        /// <summary>
        /// Hook that lets derived careers prepare an object reward before it is placed in an
        /// inventory. It runs only when the Sim is instantiated.
        /// </summary>
        protected virtual void AdditionalCareerObjectSetup(GameObject rewardObject)
        {
        }

		/// <summary>
		/// Separates each new paragraph from earlier text with a blank line. A null builder or
		/// empty text leaves the builder unchanged.
		/// </summary>
		private void AppendTextForTns(ref StringBuilder stringBuilder, string text)
		{
			if (stringBuilder == null || string.IsNullOrEmpty(text))
			{
				return;
			}
			if (stringBuilder.Length > 0)
			{
				stringBuilder.AppendLine();
				stringBuilder.AppendLine();
			}
			stringBuilder.Append(text);
		}
		/// <summary>
		/// Plays only for a selectable Sim. The top-level check comes first, so both reaching the
		/// top level and every overmax level play the max sting; level 1, as when joining, plays
		/// the new-profession sting.
		/// </summary>
		private void PlayLevelUpSting()
		{
			Sim sim = OwnerSim;
			if (sim == null || !sim.IsSelectable)
			{
				return;
			}
			if (Level == HighestLevel)
			{
				Audio.StartSound("sting_career_max");
				return;
			}
			if (Level == 1)
			{
				Audio.StartSound("sting_new_profession");
				return;
			}
			Audio.StartSound("sting_career_level_up");
		}
		/// <summary>
		/// Unless the career is being loaded as a quit career, it is dropped while on vacation, and
		/// also in the future world when the career is not available there.
		/// </summary>
		public override bool OnLoadFixup(bool isQuitCareer)
		{
			if (!base.OnLoadFixup(isQuitCareer))
			{
				return false;
			}
			if (!isQuitCareer)
			{
				if (GameUtils.IsOnVacation() || (GameUtils.IsFutureWorld() && !AvailableInFutureWorld))
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Calls OnLevelUp without changing the level, so the level 1 joining notice, rewards,
		/// sting and UI refresh are produced when the job starts.
		/// </summary>
		public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
		{
			base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
			AssignOccupation(this);
            UpdateCareerAttributes();
            OnLevelUp();
		}
		public override bool TryDisplayingGetHiredUi(CareerLocation location, ref AcquireOccupationParameters parameters, out string newCareerName)
		{
			newCareerName = CareerName;
			return true;
		}
		/// <summary>
		/// Experience-based careers create no Job object.
		/// </summary>
		protected override Job CreateJob(JobCreationSpec spec)
		{
			return null;
		}
		public override string GetLocalizedCareerName(bool bIsFemale)
		{
			return LocalizeString(bIsFemale, mCareerGuid.ToString(), new object[0]);
		}
		public override int TotalCareerMoneyEarned()
		{
			return 0;
		}
		public override int MoneyTargetToNextCareerLevel()
		{
			return 0;
		}
		/// <summary>
		/// The copy, not this instance, gets the reduced rejoin level with its XP cleared.
		/// </summary>
		public override Occupation CloneCareerAtNewStartingLevel()
		{
			XpBasedCareer clone = Clone() as XpBasedCareer;
			clone.SetLevelForRejoining();
			return clone;
		}
		public override bool OnRejoiningQuitCareer()
		{
			if (base.OnRejoiningQuitCareer())
			{
				SetLevelForRejoining();
				return true;
			}
			return false;
		}
			
		public override string GetTnsMessageForLearningInfoAboutSim(SimDescription simLearningInformation)
		{
			return (LocalizeString(OwnerDescription.IsFemale, "LearnedCareer", new object[] {
				simLearningInformation, OwnerDescription, CareerName
		}));

		}

		/// <summary>
		/// The base data must be written first; if it fails, the career fields are not written.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			if (!base.ExportContent(resKeyTable, objIdTable, writer))
			{
				return false;
			}
			writer.WriteInt32(kKeyLevel, mLevel);
			writer.WriteFloat(kKeyXp, mXp);
			writer.WriteInt32(kKeyOvermaxLevel, mOvermaxLevel);
			return true;
		}

		/// <summary>
		/// Each read passes the current field value as the default for its key.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			if (!base.ImportContent(resKeyTable, objIdTable, reader))
			{
				return false;
			}
			reader.ReadInt32(kKeyLevel, out mLevel, mLevel);
			reader.ReadFloat(kKeyXp, out mXp, mXp);
			reader.ReadInt32(kKeyOvermaxLevel, out mOvermaxLevel, mOvermaxLevel);
			return true;
		}

		#region Properties
		public override string CareerOfferInfo
		{
			get
			{
				return null;
			}
		}
		public override string CareerEntryTitle
		{
			get
			{
				return null;
			}
		}
		public override float CareerOfferPayPerHour
		{
			get
			{
				return 0;
			}
		}
		public override string CareerOfferWorkHours
		{
			get
			{
				return null;
			}
		}
		public override string CareerOfferWorkDays
		{
			get
			{
				return null;
			}
		}
		public override bool ShowRockStarUI
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Uses the male form of the name when there is no owner description.
		/// </summary>
		public override string CareerName
		{
			get
			{
				bool bIsFemale = false;
				if (OwnerDescription != null)
				{
					bIsFemale = OwnerDescription.IsFemale;
				}
				return GetLocalizedCareerName(bIsFemale);
			}
		}
	
		public override string CareerIconColored
		{
			get
			{
				return DreamsAndPromisesIcon;
			}
		}
		public override string CareerIcon
		{
			get
			{
				return DreamsAndPromisesIcon;
			}
		}
		public override int CareerLevel
		{
			get
			{
				return mLevel;
			}
		}
		public override string CurLevelJobTitle
		{
			get
			{
				XpBasedCareerLevelStaticData levelData = GetCurrentLevelStaticDataForXpBasedCareer();
				if (levelData == null)
				{
					return null;
				}
				return Localization.LocalizeString(OwnerDescription.IsFemale, levelData.LevelTitle, new object[0]);
			}
		}
		public override string CarpoolTime
		{
			get
			{
				return null;
			}
		}
		public override string StartTimeText
		{
			get
			{
				ActiveCareerLevelStaticData activeCareerLevelStaticData = GetCurrentLevelStaticDataForActiveCareer();
				if (activeCareerLevelStaticData != null)
				{
                    if (GameUtils.IsDowntownWorld())
                    {
						return SimClockUtils.GetText(activeCareerLevelStaticData.DowntownStartTime);
					}
					return SimClockUtils.GetText(activeCareerLevelStaticData.StartTime);
				}
				return null;
			}
		}
		/// <summary>
		/// The finish time is the start time plus the day length, wrapped to a 24-hour clock. For
		/// example, a start at 20 with a length of 8 gives 28, which wraps to 4.
		/// </summary>
		public override string FinishTimeText
		{
			get
			{
				ActiveCareerLevelStaticData activeCareerLevelStaticData = GetCurrentLevelStaticDataForActiveCareer();
				if (activeCareerLevelStaticData != null)
				{
					float finishTime;
                    if (GameUtils.IsDowntownWorld())
                    {
						finishTime = activeCareerLevelStaticData.DowntownStartTime + activeCareerLevelStaticData.DowntownDayLength;
					}
					else
					{
						finishTime = activeCareerLevelStaticData.StartTime + activeCareerLevelStaticData.DayLength;
					}
					finishTime %= 24f;
					return SimClockUtils.GetText(finishTime);
				}
				return null;
			}
		}
		public override string DaysToWork
		{
			get
			{
                XpBasedCareerLevelStaticData activeCareerLevelStaticData = GetCurrentLevelStaticDataForXpBasedCareer();
                if (activeCareerLevelStaticData == null)
                {
                    return string.Empty;
                }
				return ParserFunctions.ParseDaysFlagFieldToString(activeCareerLevelStaticData.DaysOfWeekToWork);
			}
		}
		public override string DaysToHighlight
		{
			get
			{
				return string.Empty;
			}
		}
		public override string DaysToWorkTootlipHeader
		{
			get
			{
				return null;
			}
		}
		public override string DaysToWorkTooltip
		{
			get
			{
				return null;
			}
		}
		public override string GetHoursTillWork
		{
			get
			{
				return null;
			}
		}
		public override bool UseGotoWorkButton
		{
			get
			{
				return false;
			}
		}
		public override string PerformanceGrade
		{
			get
			{
				return null;
			}
		}
		public override List<PerfFactor> PerfFactors
		{
			get
			{
				return null;
			}
		}
		/// <summary>
		/// Reports progress as a fraction of the current goal; for example, 750 XP toward a goal of
		/// 1500 gives 0.5. It returns 0 when there is no goal.
		/// </summary>
		public override float Performance
		{
			get
			{
				float goalXp = GetCurrentLevelGoalXp();
				if (goalXp <= 0)
				{
					return 0;
				}
			
				return Experience/goalXp;
			}
		}
		/// <summary>
		/// Clamps the requested fraction to 0..1 and passes the difference between that share of
		/// the goal and the current XP to UpdateXp as a gain or loss. A value of 1 can therefore
		/// trigger a level-up.
		/// </summary>
		public override void OnCheatPerformance(float f)
		{
            float goalXp = GetCurrentLevelGoalXp();
            if (goalXp <= 0)
            {
                return;
            }
                        
            f = MathUtils.Clamp(f, 0f, 1f);
            float newXp = goalXp*f;
            UpdateXp(newXp - mXp);
        }

        public override bool IsActive
		{
			get
			{
				return true;
			}
		}
		public override bool IsPerformance
		{
			get
			{
				return false;
			}
		}
		public override bool IsSkillBased
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// True from the moment the top level is reached, because OnLevelUp sets the counter to 0
		/// there.
		/// </summary>
		public override bool IsOvermax
		{
			get
			{
				return mOvermaxLevel >= 0;
			}
		}
		public override int OvermaxLevel
		{
			get
			{
				return mOvermaxLevel;
			}
		}
		/// <summary>
		/// Without static data, this and the next two properties return a new empty list rather
		/// than null.
		/// </summary>
		public override List<string> ResponsibilitiesLocalizationKeys
		{
			get
			{
				XpBasedCareerStaticData staticData = GetOccupationStaticDataForXpBasedCareer();
				if (staticData != null)
				{
					return staticData.CareerResponsibilityLocalizationKeys;
				}
				return new List<string>();
			}
		}
		public override List<string> ResponsibilitiesLocalizationShortKeys
		{
			get
			{
				XpBasedCareerStaticData staticData = GetOccupationStaticDataForXpBasedCareer();
				if (staticData != null)
				{
					return staticData.CareerResponsibilityShortLocalizationKeys;
				}
				return new List<string>();
			}
		}
		public override List<string> ResponsibilitiesIcons
		{
			get
			{
				XpBasedCareerStaticData staticData = GetOccupationStaticDataForXpBasedCareer();
				if (staticData != null)
				{
					return staticData.CareerResponsibilityIcons;
				}
				return new List<string>();
			}
		}
		/// <summary>
		/// Returns the level's weekly stipend, scaled when the owner has the cash booster trait and
		/// truncated to a whole number. For example, a stipend of 500 with a multiplier of 1.5
		/// gives 750. It returns 0 when there is no level data.
		/// </summary>
		public override float PayPerHourOrStipend
		{
			get
			{
				XpBasedCareerLevelStaticData levelData = GetCurrentLevelStaticDataForXpBasedCareer();
                if (levelData != null)
                {
                    int weeklyStipend = levelData.WeeklyStipend;

                    bool hasCashTrait = OwnerDescription != null &&
                        OwnerDescription.TraitManager.HasElement(TraitNames.CareerCashBooster);

                    if (hasCashTrait)
                    {
                        weeklyStipend = (int)(weeklyStipend*TraitTuning.CareerBoosterCashMultiplier);
                    }

                    return weeklyStipend;
                }
                return 0f;
			}
		}
		public override string CurLevelDescription
		{
			get
			{
				XpBasedCareerLevelStaticData levelData = GetCurrentLevelStaticDataForXpBasedCareer();
				if (levelData == null)
				{
					return null;
				}
				return levelData.DescriptionLocalizationKey;
			}
		}
		public override string DreamsAndPromisesIcon
		{
			get
			{
				XpBasedCareerStaticData staticData = GetOccupationStaticDataForXpBasedCareer();
				if (staticData != null)
				{
					return staticData.DreamsAndPromisesIcon;
				}
				return null;
			}
		}
		public override string SpeechBalloonImage
		{
			get
			{
				XpBasedCareerStaticData staticData = GetOccupationStaticDataForXpBasedCareer();
				if (staticData != null)
				{
					return staticData.SpeechBalloonIcon;
				}
				return null;
			}
		}
		/// <summary>
		/// Compares against mLevel only, so it stays true throughout overmax levels, and it is
		/// false when there is no static data.
		/// </summary>
		public override bool IsFinalLevel
		{
			get
			{
                XpBasedCareerStaticData staticData = GetOccupationStaticDataForXpBasedCareer();
				return (staticData != null) && (staticData.HighestLevel == mLevel);
			}
		}
		public override DaysOfTheWeek DaysOfWeekToWork
		{
			get
			{
				XpBasedCareerLevelStaticData levelData = GetCurrentLevelStaticDataForXpBasedCareer();
                if (levelData == null)
                {
                    return DaysOfTheWeek.None;
                }
				return levelData.DaysOfWeekToWork;
			}
		}
		public override bool HasEmployer
		{
			get
			{
				return false;
			}
		}
		#endregion
	}
}
