/*
 * Runs the criminal career. While the sim works, it adds a per-hour performance bonus for the Evil
 * or Rebellious trait and removes it at the end of the shift. It keeps an aura around the sim only
 * while the sim holds Evil branch level 10. It accrues side-job hours on the career object so the
 * DoASideJob tone can pay randomized cash bonuses. Other parts of the file give a limo from a
 * tunable level, turn trait-name promotion data into hidden traits, and arrest the sim through a
 * daily event. The aura is not persisted and is rebuilt on startup.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Controllers;
using Sims3.UI;

namespace Sims3.Gameplay.Careers
{
	/// <summary>
	/// Career subclass whose overrides wrap the base behaviour with aura, trait-bonus and reward
	/// handling.
	/// </summary>
	public class Criminal : Career
	{
		#region Tuning

		// Req: The level the criminal must reach before he gets a limo to go work with
		[Tunable]
		private static int kLevelForLimo = 7;

		#endregion

		[Tunable, TunableComment("Interaction score penalty for wanting to run away from sim that has the aura of evil- to reduce sims autonomously interacting then running away.")]
		public static float kInteractionScorePenalty = -50;

		/// <summary>
		/// Holds the exact amount added to PerformanceBonusPerHour in StartWorking, so
		/// FinishWorking can subtract the same amount; it stays 0 when the sim has neither trait.
		/// </summary>
		private float mPerformanceModifier;

		[TunableComment("Description:  The parameters used for the Aura of Evil")]
		[Tunable]
		public static AuraParams kAuraOfEvilParams = new AuraParams();

		/// <summary>
		/// Not saved, so after a load the aura exists only if OnStartup recreates it.
		/// </summary>
		[Persistable(false)]
		private SimpleAura mAuraOfEvil = null;

		#region WrenchSweatshop
		/// <summary>
		/// Running total of hours spent in the side-job tone; AddTimeSpentDoingSideJobs only ever
		/// increases it.
		/// </summary>
		private float mTotalTimeSpentDoingSideJobs = 0;

		/// <summary>
		/// Value of the running total when the last bonus was paid; the next bonus is due once the
		/// total passes this plus the current job length.
		/// </summary>
		private float mWhenSideJobBonusLastGiven = 0;

		/// <summary>
		/// Randomized length in hours of the current side job; a value below 0.5 is treated as not
		/// yet chosen.
		/// </summary>
		private float mTotalTimeToCompleteCurrentSideJob = 0;

		#endregion

		public Criminal()
		{
		}
		public Criminal(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
			: base(myRow, levelTable, eventDataTable)
		{
		}

		//----------------------------
		//  Derived Property Functions
		//----------------------------
		#region Properties

		public bool HasAuraOfEvil
		{
			// True only between a successful TryCreateAuraOfEvil and the next
			// TryDestroyAuraOfEvil.
			get { return (mAuraOfEvil != null); }
		}

		#endregion

		//-----------------------------
		//  Overrides from Career
		//-----------------------------
		#region Overrides

		public override void OnStartup()
		{
			base.OnStartup();
			// The aura is not persisted, so it is rebuilt here when the level loaded at startup is
			// Evil 10.
			TryCreateAuraOfEvil();
		}

		public override void OnDispose()
		{
			// Dispose the aura while this career still exists, before base teardown.
			TryDestroyAuraOfEvil();
			base.OnDispose();
		}

		protected override void SetLevel(CareerLevel level)
		{
			base.SetLevel(level);
			// Runs after the level change, so the check sees the new level; it only creates the
			// aura and never removes one.
			TryCreateAuraOfEvil();
		}

		public override void StartWorking()
		{
			// Reset each shift so a sim who lost the trait gets no stale bonus. Evil is checked
			// first, so a sim with both traits gets only the Evil bonus.
			mPerformanceModifier = 0;
			if (base.OwnerDescription.TraitManager.HasElement(TraitNames.Evil))
			{
				mPerformanceModifier = TraitTuning.EvilTraitSimPerformanceBonus;
				base.PerformanceBonusPerHour += mPerformanceModifier;
			}
			else if (base.OwnerDescription.TraitManager.HasElement(TraitNames.Rebellious))
			{
				mPerformanceModifier = TraitTuning.RebelliousSimPerformanceBonus;
				base.PerformanceBonusPerHour += mPerformanceModifier;
			}
			base.StartWorking();
		}

		public override void FinishWorking()
		{
			// Removes exactly what StartWorking added; this is 0 if no trait applied.
			base.PerformanceBonusPerHour -= mPerformanceModifier;
			base.FinishWorking();
		}

		protected override void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
		{
			base.OnPromoteDemote(oldLevel, newLevel);

			// Leaving Evil level 10 in either direction, for example a demotion to Evil 9, removes
			// the aura; SetLevel handles reaching that level.
			if ((oldLevel.Level == 10) && (oldLevel.BranchName == "Evil"))
			{
				TryDestroyAuraOfEvil();
			}
		}

		protected override void LeaveJobNow(LeaveJobReason reason)
		{
			base.LeaveJobNow(reason);
			TryDestroyAuraOfEvil();
		}

		protected override void GivePromotionRewardObjects(CareerLevel newLevel)
		{
			// A level with no reward data gives nothing, not even a base reward object.
			if (string.IsNullOrEmpty(newLevel.PromotionRewardData))
			{
				return;
			}

			string traitNameString = newLevel.PromotionRewardData;
			TraitNames traitName = TraitNames.Unknown;
			// If the data parses as a trait name, the reward is a hidden trait; any other text
			// falls through to the base object reward.
			if (ParserFunctions.TryParseEnum(traitNameString, out traitName, TraitNames.Unknown))
			{
				base.OwnerDescription.TraitManager.AddHiddenElement(traitName);
			}
			else
			{
				base.GivePromotionRewardObjects(newLevel);
			}
		}

		protected override Sims3.SimIFace.Simulator.ObjectInitParameters GetInitParamsForRewardObj(CareerLevel newLevel, string rewardObjectName)
		{
			// The Thief level 10 reward object gets init params that carry the owner's
			// description; all other rewards use the base params.
			if ((newLevel.BranchName == "Thief") && (newLevel.Level == 10))
			{
				return new TheFoxInitParams(base.OwnerDescription);
			}
			else
			{
				return base.GetInitParamsForRewardObj(newLevel, rewardObjectName);
			}
		}

		#endregion

		#region WrenchSweatshop

		public float TotalTimeSpentDoingSideJobs
		{
			get { return mTotalTimeSpentDoingSideJobs; }
		}

		public float WhenSideJobBonusLastGiven
		{
			get { return mWhenSideJobBonusLastGiven; }
			set { mWhenSideJobBonusLastGiven = value; }
		}

		public float TotalTimeToCompleteCurrentSideJob
		{
			get { return mTotalTimeToCompleteCurrentSideJob; }
			set { mTotalTimeToCompleteCurrentSideJob = value; }
		}

		public float AddTimeSpentDoingSideJobs(float timeToAdd)
		{
			// Zero or negative amounts are ignored, so the total never decreases.
			if (timeToAdd > 0)
			{
				mTotalTimeSpentDoingSideJobs += timeToAdd;
			}

			return mTotalTimeSpentDoingSideJobs;
		}
		#endregion

		#region CarLimo

		public override Car GetCareerCar()
		{
			// With kLevelForLimo at 7, levels 7 and up get a new limo and lower levels, or no
			// level, get null.
			if ((CurLevel != null) && (CurLevel.Level >= kLevelForLimo))
			{
				Car limo = GlobalFunctions.CreateObjectOutOfWorld("CarLimo") as Car;
				// Marks the limo to be destroyed when released, so each call's car does not remain
				// in the world.
				limo.DestroyOnRelease = true;
				return limo;
			}

			return null;
		}

		#endregion

		#region TheCriminalCareer

		#region Tones

		#region PracticeIllicitActivities

		/// <summary>
		/// Career tone that trains the Athletic skill while it is active.
		/// </summary>
		public class PracticeIllicitActivities : CareerTone
		{
			#region Statics

			[Tunable]
			[TunableComment("The rate of skill gain (per minute) that the sim gains cooking still when using the Practice Cooking Tone. Should be > 0.")]
			private static float kSkillGainRate = 1f;

			#endregion

			public class Definition : CareerToneDefinition
			{
				public Definition(string toneName) : base (toneName)
				{
				}

				protected override CareerTone CreateToneOverride()
				{
					return new PracticeIllicitActivities();
				}
			}

			public override bool Test(InteractionInstance inst, out StringDelegate reason)
			{
				reason = null;

				// A fatigued sim cannot pick this tone.
				if (inst.InstanceActor.BuffManager.HasElement(BuffNames.Fatigued))
				{
					return false;
				}

				// Offered only when a metric on the current level is a skill metric for Athletic
				// and that skill is player-visible.
				foreach (PerfMetric metric in Career.CurLevel.Metrics)
				{
					if (metric is MetricSkillX)
					{
						SkillNames skillName = (metric as MetricSkillX).SkillGuid;
						if (Career.OwnerDescription.SkillManager.IsPlayerVisible(skillName))
						{
							if (skillName == SkillNames.Athletic)
							{
								return true;
							}
						}
					}
				}

				return false;
			}

			protected override void BeginCareerTone(InteractionInstance interactionInstance)
			{
				// Starts skill gain at the same rate that EndCareerTone later stops.
				Career.OwnerDescription.SkillManager.StartSkillGain(SkillNames.Athletic, kSkillGainRate);
			}

			public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
			{
			}

			protected override void EndCareerTone(InteractionInstance interactionInstance)
			{
				Career.OwnerDescription.SkillManager.StopSkillGain(SkillNames.Athletic, kSkillGainRate);
			}
		}

		#endregion

		#region DoSideJob

		/// <summary>
		/// Career tone that counts time at work as side-job hours on the Criminal career and pays
		/// cash whenever a side job completes.
		/// </summary>
		public class DoASideJob : CareerTone
		{
			#region Statics

			[Tunable, TunableComment("How long in sim hours the sim has to spend doing side jobs to get a cash bonus. Will happen every kNumHoursDoingSideJobsToGetBonus hours.")]
			private static float kNumHoursDoingSideJobsToGetBonus = 10;

			[Tunable, TunableComment("Percent variance in time to complete a side job, ranges from 0 to 1, a value of .2 means duration can be +/- 20%")]
			private static float kSideJobDurationVariance = .25f;

			[Tunable, TunableComment("The base number of simoleons a Sim gets for doing a side job (at level 1)")]
			private static int kBaseSideJobsBonusAmount = 80;

			[Tunable, TunableComment("The amount of extra simoleons a Sim gets for each level above level 1 of criminal career for doing a side job")]
			private static int kSideJobBonusAmountExtraPerCareerLevel = 80;

			[Tunable, TunableComment("Percent variance in the bonus amount for a side job, ranges from 0 to 1, a value of .2 means bonus can be +/- 20%")]
			private static float kSideJobBonusAmountVariance = .25f;

			#endregion

			#region localization

			private const string sLocalizationKey = "Gameplay/Careers/Criminal/DoASideJob";

			/// <summary>
			/// Prefixes entry names with this tone's localization key before looking them up.
			/// </summary>
			private static string LocalizeString(bool bIsFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString(bIsFemale, sLocalizationKey + ":" + name, parameters);
			}

			#endregion

			public class Definition : CareerToneDefinition
			{
				public Definition(string toneName) : base (toneName)
				{
				}

				protected override CareerTone CreateToneOverride()
				{
					return new DoASideJob();
				}
			}

			/// <summary>
			/// Set in BeginCareerTone; OnTimePassed depends on it being set first.
			/// </summary>
			private Criminal mCriminalCareer;

			public override bool Test(InteractionInstance inst, out StringDelegate reason)
			{
				reason = null;
				// Always available, with no reason given.
				return true;
			}

			protected override void BeginCareerTone(InteractionInstance interactionInstance)
			{
				mCriminalCareer = Career as Criminal;

				// Picks a length only when none is set: 10 × (1 ± 0.25) gives 7.5 to 12.5 hours. A
				// job in progress keeps its length across tone restarts.
				if (mCriminalCareer.TotalTimeToCompleteCurrentSideJob < .5f)
				{
					mCriminalCareer.TotalTimeToCompleteCurrentSideJob = kNumHoursDoingSideJobsToGetBonus * (1 + RandomUtil.GetFloat(-kSideJobDurationVariance, kSideJobDurationVariance));
				}
			}

			public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
			{
				// Divides the elapsed time by 60 so it adds to an hours total.
				mCriminalCareer.AddTimeSpentDoingSideJobs(deltaTime / 60f);

				// Example: last paid at 20 hours with a current job length of 9, the bonus fires
				// once the total reaches 29.
				if (mCriminalCareer.TotalTimeSpentDoingSideJobs >= (mCriminalCareer.WhenSideJobBonusLastGiven + mCriminalCareer.TotalTimeToCompleteCurrentSideJob))
				{
					// Records where this payout happened and rolls a fresh length, so the next job
					// is measured from this point.
					mCriminalCareer.WhenSideJobBonusLastGiven = mCriminalCareer.TotalTimeSpentDoingSideJobs;
					mCriminalCareer.TotalTimeToCompleteCurrentSideJob = kNumHoursDoingSideJobsToGetBonus * (1 + RandomUtil.GetFloat(-kSideJobDurationVariance, kSideJobDurationVariance));

					// Cash is paid only when the sim has a household to receive it; the timer
					// still advances either way.
					if (Career.OwnerDescription != null && Career.OwnerDescription.Household != null)
					{
						// Base extra cash level. Career level one is 80 bucks. Add kSideJobBonusAmountExtraPerCareerLevel for each level afterwards
						int bonusCash = kBaseSideJobsBonusAmount + kSideJobBonusAmountExtraPerCareerLevel * (mCriminalCareer.CurLevel.Level - 1);
						// Add a little randomness
						bonusCash = (int)(bonusCash * (1 + RandomUtil.GetFloat(-kSideJobBonusAmountVariance, kSideJobBonusAmountVariance)));
						// Rounds down to a multiple of 5. Example at level 4: 80 + 80 × 3 = 320,
						// scaled by ±25% to a value such as 347, which becomes 345.
						bonusCash = bonusCash - (bonusCash % 5);
						Career.OwnerDescription.ModifyFunds(bonusCash);

						// Tells the player about the payout, passing the sim and the amount into
						// the localized text.
						Career.ShowOccupationTNS(LocalizeString(Career.OwnerDescription.IsFemale, "SideJobBonusText", Career.OwnerDescription, bonusCash));
					}
				}
			}
		}

		#endregion

		#region GetArrested
		/// <summary>
		/// Daily career event that can start an arrest situation.
		/// </summary>
		public class GetArrested : EventDaily
		{
			private GetArrested()
			{
			}
			public GetArrested(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
				: base(row, careerLevels, Event.DisplayTypes.None)
			{
			}

			public override void RunEvent(Career c)
			{
				Sim sim = c.OwnerDescription.CreatedSim;
				RabbitHole rh = (c.CareerLoc.Owner as RabbitHole);

				// Arrests the sim only if it is instantiated and currently inside the career's
				// rabbit hole.
				if ((sim != null) && (rh.ActorsUsingMe.Contains(sim)))
				{
					SimArrestSituation.Create(rh.LotCurrent, sim, rh);
				}
			}
		}
		#endregion
		#endregion

		#region Sim Proximity Functionality

		public void TryCreateAuraOfEvil()
		{
			// Requires an instantiated sim and current level Evil 10; otherwise it leaves the aura
			// field unchanged.
			if ((base.OwnerDescription.CreatedSim != null) && (CurLevel != null) && (CurLevel.BranchName == "Evil") && (CurLevel.Level == 10))
			{
				mAuraOfEvil = new SimpleAura(base.OwnerDescription.CreatedSim, kAuraOfEvilParams, "evilAura");
			}
		}

		/// <summary>
		/// Nulls the field after disposal, so HasAuraOfEvil becomes false and repeat calls do
		/// nothing.
		/// </summary>
		private void TryDestroyAuraOfEvil()
		{
			if (mAuraOfEvil != null)
			{
				mAuraOfEvil.Dispose();
				mAuraOfEvil = null;
			}
		}

		#endregion

		#endregion

		//-----------------------------
		//  Initialization & Persistence
		//-----------------------------
		#region Initialization & Persistence

		protected override bool ExportContent(IPropertyStreamWriter writer)
		{
			// Writes no criminal-specific fields and reports success.
			return true;
		}

		//We intentionally don't want to import any extra data, which will default to 0
		protected override bool ImportContent(IPropertyStreamReader reader)
		{
			return true;
		}

		#endregion



		#region TheFox
		/// <summary>
		/// Carries the thief's description to the Thief level 10 reward object created with these
		/// params.
		/// </summary>
		public class TheFoxInitParams : Sims3.SimIFace.Simulator.ObjectInitParameters
		{
			public SimDescription Thief;

			/// <summary>
			/// Leaves Thief null; the public constructor is the one that sets it.
			/// </summary>
			protected TheFoxInitParams()
			{
			}

			public TheFoxInitParams(SimDescription sim)
			{
				Thief = sim;
			}
		}
		#endregion
	}
}
