/*
 * Implements the Medical career on top of Career. It adds a journal-reading performance metric,
 * two career tones, a self-dosing experimental drug interaction and a follow-up exam social, and
 * it runs several timed side systems through alarms and event listeners. SetLevel decides whether
 * the Sim holds a beeper and a medical journal, and it registers a lot-change listener that can
 * schedule emergencies on community lots. At the end of each workday a beeper page may be
 * scheduled; a page sets mIsSpecialWorkTime and later mPunishForMissingWork, which HoursUntilWork
 * and ShouldBeAtWork read, and the end of a page may chain another. Follow-ups and experimental
 * drugs are rate-limited by stored timestamps, and ExportContent writes only the journal count.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Careers
{
	/// <summary>
	/// The journal, the beeper, the emergency alarm and the lot listener are held by this career
	/// instance, and LeaveJobNow releases all four.
	/// </summary>
	public class Medical : Career
	{
		#region Nested Classes
		/// <summary>
		/// Performance metric that scores the owner by the number of medical journals finished.
		/// </summary>
		public class MetricMedicalJournals : PerfMetric
		{
            public MetricMedicalJournals(XmlDbRow row, int metricNumber) : base(row, metricNumber) { }

            protected override float FindMetricValue(Career career)
            {
                if (career is Medical)
                {
                    // The count is reset to 0 by SetLevel on every level change and after a raise
                    // at the top level, so it measures journals read at the current level only.
                    return (career as Medical).mNumMedicalJournalsRead;
                }
                
                // A career that is not Medical scores 0 on this metric.
                return 0f;
            }

            public override string MetricTitle(Career career) { return Localization.LocalizeString("Gameplay/Careers/Metrics:TitleMedicalJournals"); }
            public override string MetricDescription(Career career) { return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionMedicalJournals"); }
		}
		/// <summary>
		/// Tone for napping at work. It is offered only while the owner has a Sleepy, Tired or
		/// Exhausted buff, and while it is on it adds an Energy gain of kEnergyPerSimHour per hour
		/// to the work interaction.
		/// </summary>
		public class SleepInReadyRoomTone : CareerTone
		{
			public class Definition : CareerToneDefinition
			{
                public Definition(string toneName) : base(toneName) 
				{
				}

				protected override CareerTone CreateToneOverride() { return new SleepInReadyRoomTone(); }
			}

            [Tunable, TunableComment("Range: 0 to 100.0f.  Description:  This tunable value is the amount of energy the Sim will gain per hour while using the 'sleep in ready room' tone.")]
            private static float kEnergyPerSimHour = 20f;

            /// <summary>
            /// Handle of the delta added in BeginCareerTone, kept so EndCareerTone removes exactly
            /// that delta and no other.
            /// </summary>
            private MotiveDelta energyDelta;

			public override bool Test(InteractionInstance inst, out StringDelegate reason)
			{
				reason = null;

                // With no instantiated Sim there are no buffs to check, so the tone reports itself
                // unavailable.
                if (Career.OwnerDescription.CreatedSim != null)
                {
                    if (Career.OwnerDescription.CreatedSim.BuffManager.HasElement(BuffNames.Sleepy) 
                    || Career.OwnerDescription.CreatedSim.BuffManager.HasElement(BuffNames.Tired) 
                    || Career.OwnerDescription.CreatedSim.BuffManager.HasElement(BuffNames.Exhausted))
                    {
                        return true;
                    }
                }

                return false;
			}

			protected override void BeginCareerTone(InteractionInstance interactionInstance)
			{
                energyDelta = interactionInstance.AddMotiveDelta(CommodityKind.Energy, kEnergyPerSimHour);
            }

			public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
			{
			}

			protected override void EndCareerTone(InteractionInstance interactionInstance)
			{
                interactionInstance.RemoveMotiveDelta(energyDelta);
			}
		}

		/// <summary>
		/// Tone offered from career level 10 up. While it is on, the career's own Fun delta is
		/// disabled and replaced by a fixed Fun gain per hour.
		/// </summary>
		public class PlayGolfTone : CareerTone
		{
			public class Definition : CareerToneDefinition
			{
                public Definition(string toneName) : base(toneName) 
				{
				}

				protected override CareerTone CreateToneOverride() { return new PlayGolfTone(); }
			}

            [Tunable, TunableComment("Fun per hour while a Sim has this tone on.  The value completely replaces the delta from the career.")]
            private static float kPlayGolfDestressPerHour = 30f;

            private MotiveDelta PlayGolfDestressDelta;

			public override bool ShouldAddTone(Career career) 
			{
				// Example: level 9 returns false and level 10 returns true.
				return (career.CurLevel.Level >= 10);
			}

			public override bool Test(InteractionInstance inst, out StringDelegate reason)
			{
				reason = null;

				// Once ShouldAddTone has offered the tone, no further condition applies.
				return true;
			}

			protected override void BeginCareerTone(InteractionInstance interactionInstance)
			{
				// set the fun delta to zero first, so that the career delta gets removed.
				interactionInstance.DisableMotiveDelta(CommodityKind.Fun);
				// The handle is stored so EndCareerTone can remove this exact delta.
				PlayGolfDestressDelta = interactionInstance.AddMotiveDelta(CommodityKind.Fun, kPlayGolfDestressPerHour);
			}

			public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
			{
			}

			protected override void EndCareerTone(InteractionInstance interactionInstance)
			{
				// The steps undo BeginCareerTone in reverse order: the golf delta goes first, then
				// the Fun delta that was disabled there is turned back on.
				interactionInstance.RemoveMotiveDelta(PlayGolfDestressDelta);
				interactionInstance.EnableMotiveDelta(CommodityKind.Fun);
			}
		}


		#region Give Experimental Drugs
		/// <summary>
		/// Interaction in which the doctor takes an experimental drug. It plays the take-drugs
		/// animation and then applies one weighted random drug result, with the Sim as both giver
		/// and target.
		/// </summary>
		public class GiveExperimentalDrugsToSelf : Interaction<Sim, Sim>
		{
			private sealed class Definition : SoloSimInteractionDefinition<GiveExperimentalDrugsToSelf>
			{
				/// <summary>
				/// An occupation other than Medical, or a level below
				/// kLevelExperimentalDrugsAvailable, hides the interaction: it returns false with
				/// no tooltip. A Sim at that level whose cooldown is still running sees it greyed
				/// out with the "CantDoAgainYet" text.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Medical career = a.Occupation as Medical;
					if (career != null)
					{
						// kLevelExperimentalDrugsAvailable (5 by default) is stricter than
						// kMinLevelForExperimentalDrugs (1) inside CanGiveExperimentalDrugs, so
						// this check is the one that gates on level here.
						if (career.Level >= kLevelExperimentalDrugsAvailable)
						{
							bool result = career.CanGiveExperimentalDrugs();
							if (!result)
							{
								greyedOutTooltipCallback = GiveExperimentalDrugsToSelf.CreateTooltipCallback(LocalizeString("CantDoAgainYet"));
							}

							return result;
						}
					}
					return false;
				}
			}

			private const string sLocalizationKey = "Gameplay/Careers/Medical/GiveExperimentalDrugsToSelf";
			public static readonly ISoloInteractionDefinition Singleton = new GiveExperimentalDrugsToSelf.Definition();

			/// <summary>
			/// Keys are built as sLocalizationKey + ":" + name. For example, "CantDoAgainYet"
			/// becomes ".../GiveExperimentalDrugsToSelf:CantDoAgainYet".
			/// </summary>
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}

			protected override bool Run()
			{
				StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("MedicalTakeDrugs", "Enter", "x");

                // The drug result is applied only after the "Exit" animation step, so effects such
                // as passing out or catching fire start once the animation has played.
                AnimateSim("Exit");

				Medical medicalCareer = Actor.Occupation as Medical;
				if (medicalCareer != null) 
				{
					// The relationship change this call returns is not used, because giver and
					// target are the same Sim here.
					medicalCareer.ChooseAndDoRandomExperimentalDrugResult(Actor, Actor);
				}

                EndCommodityUpdates(true);
				StandardExit();

				return true;
			}
		}
		#endregion


		#region Follow Up Exam
		/// <summary>
		/// Social in which the doctor examines another Sim with a chest-examiner prop. The prop is
		/// created once the social's state machine exists and is destroyed in Cleanup.
		/// </summary>
		public class GiveFollowUpExamInteraction : SocialInteractionA
		{
			public static InteractionDefinition Singleton = new Definition("Give Follow Up Exam");

			/// <summary>
			/// The definition of our interaction.
			/// 
			/// Just copies the basic implementation
			/// </summary>
			public class Definition : SocialInteractionA.Definition
			{
				public Definition()
				{
				}

				public Definition(string text)
					: base(text, new string[] { }, null, false)
				{
				}

				#region Overrides
				/// <summary>
				/// This override makes the shared SocialInteractionA definition produce this
				/// subclass, whose state-machine hooks add the prop.
				/// </summary>
				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					SocialInteractionA i = new GiveFollowUpExamInteraction();
					i.Init(ref parameters);
					return i;
				}

				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
                    // A ghost doctor can never start the exam, whatever the other checks would
                    // return.
                    if (actor.SimDescription.IsGhost)
                    {
                        return false;
                    }

					// Both Sims' postures must allow normal socials, the actor must not still need
					// a greeting from the target, and the base social test must pass.
					return actor.Posture.AllowsNormalSocials()
						&& target.Posture.AllowsNormalSocials()
						&& !actor.NeedsToBeGreeted(target)
						&& base.Test(actor, target, isAutonomous, ref greyedOutTooltipCallback)
						;
				}
				#endregion
			}

			#region Overrides
			public override void ConfigureInteraction()
			{
				base.ConfigureInteraction();

				// The callback runs after the state machine has been obtained. That is the point
				// where the prop can be bound as an actor and the script event handler attached.
				PostGetStateMachineCallback = StateMachineEventListenerSetup;
			}

			void StateMachineEventListenerSetup(SocialInteractionA ii)
			{
				// One-shot handler: the first script event 113 switches the prop to its "Failure"
				// material, and later events of that id are ignored.
				ii.mCurrentStateMachine.AddOneShotScriptEventHandler(113, ChangeScannerState);

				// If the prop can't be created, the animation runs without that actor and
				// ChangeScannerState does nothing.
				mExaminer = GlobalFunctions.CreateObjectOutOfWorld("doctorChestExaminer", ProductVersion.EP3);
				if (mExaminer != null)
				{
					ii.mCurrentStateMachine.SetActor("doctorchestexaminer", mExaminer);
				}
			}

			private void ChangeScannerState(StateMachineClient sender, IEvent evt)
			{
				if (mExaminer != null)
				{
					mExaminer.SetMaterial("Failure");
				}
			}

			public override void Cleanup()
			{
				base.Cleanup();

				// The prop belongs to this interaction, so it is destroyed here however the social
				// ended. Nulling the field makes a second Cleanup do nothing.
				if (mExaminer != null)
				{
					mExaminer.Destroy();
					mExaminer = null;
				}
			}

			IGameObject mExaminer = null;
			#endregion
		}
		#endregion
		#endregion Nested Classes


		#region Static Data
		/// <summary>
		/// Prefix for update notification keys. Start keys use the separate RabbitholeJob prefix
		/// set up in ParseRabbitholeJobTnsInfo.
		/// </summary>
		private const string kExcelTnsKey = "Gameplay/Excel/Medical/RabbitholeTNS:";
		/// <summary>
		/// Filled from the "RabbitholeJob" table and keyed by each row's RabbitHoleToString value.
		/// It is never cleared.
		/// </summary>
		public static Dictionary<string, RabbitholeTnsInfo> sRabbitholeJobTnsInfo = new Dictionary<string, RabbitholeTnsInfo>();
		/// <summary>
		/// Reads the "Medical" XML data and passes it on for rabbit-hole notification parsing.
		/// </summary>
		public static void ParseStaticData()
		{
			XmlDbData db = XmlDbData.ReadData("Medical");
			if (db != null)
			{
				IDictionary<string, XmlDbTable> tables = db.Tables;
			}
			ParseRabbitholeJobTnsInfo(db);
		}

		private static void ParseRabbitholeJobTnsInfo(XmlDbData db)
		{
			XmlDbTable rabbitholeJobTable = null;
			if (db.Tables.TryGetValue("RabbitholeJob", out rabbitholeJobTable))
			{
				string startTnsLocKey = "Gameplay/Excel/Medical/RabbitholeJob:";
				foreach (XmlDbRow row in rabbitholeJobTable.Rows)
				{
					// Dictionary.Add throws on a duplicate key, so RabbitHoleToString values must
					// be unique. Because the dictionary is never cleared, parsing a second time
					// would also throw on the first row.
					sRabbitholeJobTnsInfo.Add(row["RabbitHoleToString"], GetRabbithHoleTnsInfo(row, startTnsLocKey));
				}
			}
		}

		/// <summary>
		/// Example: a row with StartTns "A", UpdateTnsKey "B" and NumUpdateTns 3 yields the start
		/// key "Gameplay/Excel/Medical/RabbitholeJob:A", the update prefix
		/// "Gameplay/Excel/Medical/RabbitholeTNS:B" and a count of 3.
		/// </summary>
		private static RabbitholeTnsInfo GetRabbithHoleTnsInfo(XmlDbRow row, string startTnsLocKey)
		{
			string startTnsKey = startTnsLocKey + row["StartTns"];
			string updateTnsKeyPrefix = kExcelTnsKey + row["UpdateTnsKey"];
			int updateTnsCount = row.GetInt("NumUpdateTns");
			return new RabbitholeTnsInfo(startTnsKey, updateTnsKeyPrefix, updateTnsCount);
		}

		[Tunable, TunableComment("This is the chance that at the end of the day a Sim will have a beeper go off before the next workday.  The square route of this is the chance that the Sim will even receive a beeper, and then again the chance that the beeper will go off.")]
		private static float kChanceOfBeeperGoingOff = 0.5f;

		[Tunable, TunableComment("Range:  Sim hours.  Description:  Maximum number of hours before work where the beeper event will still be valid.  Ex:  If this is tuned to 5, we ignore beeper events that fire when it's less than 5 hours to the normal working hours.")]
		private static float kHoursBeforeWorkForValidBeeperEvent = 5f;

		[Tunable, TunableComment("This is the chance the beeper goes off a second time after the first, and each time after that")]
		private static float kChanceOfBeeperGoingOffAgain = 0.5f;

		[Tunable, TunableComment("The career level the Sim starts getting beeper events")]
		private static int kLevelGetBeeper = 4;
		/// <summary>
		/// Instance accessors that expose the static beeper tunables to callers holding the career.
		/// </summary>
		public float ChanceOfBeeperGoingOff
		{
			get
			{
				return kChanceOfBeeperGoingOff;
			}
		}
		public float ChanceOfBeeperGoingOffAgain
		{
			get
			{
				return kChanceOfBeeperGoingOffAgain;
			}
		}
		public int LevelGetBeeper
		{
			get
			{
				return kLevelGetBeeper;
			}
		}

		[Tunable, TunableComment("The career level the Sim stops getting beeper events again")]
		private static int kLevelLoseBeeper = 11;
		public int LevelLoseBeeper
		{
			get
			{
				return kLevelLoseBeeper;
			}
		}

		[Tunable, TunableComment("How long the Sim needs to work when beeped to go to work")]
		private static float kBeeperDuration = 3f;
		public float BeeperDuration
		{
			get
			{
				return kBeeperDuration;
			}
		}

        [Tunable, TunableComment("Range: Positive integer.  Description:  Career level at which a Sim in the Medical career can 'Give Medical Advice'")]
        private static int kLevelToGiveMedicalAdvice = 4;
        public static int LevelToGiveMedicalAdvice
        {
            get
            {
                return kLevelToGiveMedicalAdvice;
            }
        }

        [Tunable, TunableComment("Range: Positive floats.  Description:  How much this advice contributes to the final mood contribution of the pregnant target Sim.")]
        private static float kMoodEffectOfMedicalAdvice = 5;
        public static float MoodEffectOfMedicalAdvice
        {
            get
            {
                return kMoodEffectOfMedicalAdvice;
            }
        }

        /// <summary>
        /// GetValueOfMedicalAdvice checks these tiers from the highest down. Each tier is reachable
        /// only while the level thresholds keep rising, 4 &lt; 5 &lt; 7 &lt; 9 by default.
        /// </summary>
        [Tunable, TunableComment("Range: Positive integer.  Description:  Career level at which a Sim in the Medical career can 'Give Good Medical Advice'")]
        private static int kLevelToGiveGoodMedicalAdvice = 5;
        [Tunable, TunableComment("Range: Positive floats.  Description:  How much this advice contributes to the final mood contribution of the pregnant target Sim.")]
        private static float kMoodEffectOfGoodMedicalAdvice = 8;

        [Tunable, TunableComment("Range: Positive integer.  Description:  Career level at which a Sim in the Medical career can 'Give Great Medical Advice'")]
        private static int kLevelToGiveGreatMedicalAdvice = 7;
        [Tunable, TunableComment("Range: Positive floats.  Description:  How much this advice contributes to the final mood contribution of the pregnant target Sim.")]
        private static float kMoodEffectOfGreatMedicalAdvice = 12;

        [Tunable, TunableComment("Range: Positive integer.  Description:  Career level at which a Sim in the Medical career can 'Give Amazing Medical Advice'")]
        private static int kLevelToGiveAmazingMedicalAdvice = 9;
        [Tunable, TunableComment("Range: Positive floats.  Description:  How much this advice contributes to the final mood contribution of the pregnant target Sim.")]
        private static float kMoodEffectOfAmazingMedicalAdvice = 18;

        [Tunable, TunableComment("Range: Positive integer.  Description:  Career level at which a Sim in the Medical career can 'Determine Gender of Baby' on a Pregnant Sim. If you change this value, make sure to also change the 'Determine Gender of Baby' Opportunity if needed.")]
        private static int kLevelToDetermineGenderOfBaby = 3;
        public static int LevelToDetermineGenderOfBaby
        {
            get
            {
                return kLevelToDetermineGenderOfBaby;
            }
        }

        /// <summary>
        /// Rolled in OnNewLot each time the owner enters a community lot.
        /// </summary>
        [Tunable, TunableComment("This is the chance that when entering a community lot that there will be a medical emergency")]
        private static float kChanceOfMedicalEmergency = 0.5f;

        [Tunable, TunableComment("Minumum time (in hours) before medical emergency occurs")]
        private static float kMinimumDelayBeforeMedicalEmergency = 0f;

        [Tunable, TunableComment("Maximum time (in hours)  before medical emergency occurs")]
        private static float kMaximumDelayBeforeMedicalEmergency = 2f;

        /// <summary>
        /// With the default of 0, SetupListener registers the lot listener at every level.
        /// </summary>
        [Tunable, TunableComment("Career level at which medical emergencies will start occuring")]
        public static int kMinimumCareerLevelForEmergency = 0;

        [Tunable, TunableComment("Career level at which followups by phone become available")]
        public static int kMinLevelForFollowupByPhone = 1;

        [Tunable, TunableComment("Career level at which followups in person become available")]
        public static int kMinLevelForFollowupInPerson = 1;

        /// <summary>
        /// One cooldown shared by phone and in-person follow-ups, measured from mLastFollowupTime.
        /// </summary>
        [Tunable, TunableComment("hours between followups")]
        public static float kMinHoursBetweenFollowups = 20f; 

        [Tunable, TunableComment("performance boost for phone followup")]
        public static float kPerformanceForPhoneFollowup = 10f;

        [Tunable, TunableComment("performance boost for house call")]
        public static float kPerformanceForInPersonFollowup = 20f;

        [Tunable, TunableComment("chance of being ok during housecall")]
        public static float kFollowUpOkChance = 0.2f;

        [Tunable, TunableComment("Career level at which can give/try experimental drugs")]
        public static int kMinLevelForExperimentalDrugs = 1;

        /// <summary>
        /// Used by CanGiveExperimentalDrugs as the cooldown, in hours, between experimental drug
        /// doses.
        /// </summary>
        [Tunable, TunableComment("hours between followups")]
        public static float kMinHoursBetweenExperimentalDrugs = 44f;

        /// <summary>
        /// Indices 0–6 map to the switch cases in ChooseAndDoRandomExperimentalDrugResult. The
        /// array must have at least three entries, because index 2 is written for self-dosing. With
        /// the default weights of 1, each result has a 1/7 chance, or 1/6 when self-dosing, since
        /// the hug is then zeroed.
        /// </summary>
        [Tunable, TunableComment("Weights of various results for giving experimental drugs- restore, cheers, love, shrug, barf, passout, flame")]
        private static float[] kWeightOfExperimentalEffects = { 1f, 1f, 1f, 1f, 1f, 1f, 1f };

        [Tunable, TunableComment("Level that using and giving experimental drugs is available")]
        public static int kLevelExperimentalDrugsAvailable = 5;
        
        /// <summary>
        /// These five values are what ChooseAndDoRandomExperimentalDrugResult returns for the
        /// restore, cheer, throw-up, knock-out and fire results. The hug and shrug results return
        /// 0.
        /// </summary>
        [Tunable, TunableComment("Relationship change from experimental drugs result fulfill motives")]
        private static float kFulfillMotivesRelationshipChange = 20f;

        [Tunable, TunableComment("Relationship change from experimental drugs result fulfill motives")]
        private static float kCheerRelationshipChange = 5f;

        [Tunable, TunableComment("Relationship change from experimental drugs result fulfill motives")]
        private static float kThrowupRelationshipChange = -10f;

        [Tunable, TunableComment("Relationship change from experimental drugs result fulfill motives")]
        private static float kKnockOutRelationshipChange = -15f;

        [Tunable, TunableComment("Relationship change from experimental drugs result fulfill motives")]
        private static float kOnFireRelationshipChange = -20f;

        /// <summary>
        /// The payment is drawn with RandomUtil.GetInt between this value and
        /// kMaxMoneyReceivedForExperimentalDrugs.
        /// </summary>
        [Tunable, TunableComment("Min money awarded for testing experimental drugs")]
        public static int kMinMoneyReceivedForExperimentalDrugs = 50;

        [Tunable, TunableComment("Max money awarded for testing experimental drugs")]
        public static int kMaxMoneyReceivedForExperimentalDrugs = 150;

        [Tunable, TunableComment("Career Performance from giving experimental drugs")]
        public static float kCareerPerformanceExperimentalDrugs = 20f;

        /// <summary>
        /// Passed as the duration of the KnockedOut buff.
        /// </summary>
        [Tunable, TunableComment("Time to pass out from taking experimental drugs")]
        private static float kExperimentalTimeToPassOut = 10f;
		#endregion


		#region Member variables
        /// <summary>
        /// Property-stream key under which the journal count is saved and loaded.
        /// </summary>
        private const uint kHashMedicalJournalsRead = 0x876983EA;
        /// <summary>
        /// Pending emergency alarm on the owner Sim. kInvalidHandle means none is scheduled.
        /// </summary>
        private AlarmHandle mMedicalEmergencyAlarm = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Set one hour into a beeper page and cleared when the page ends. While it is set,
		/// HoursUntilWork is 0 and ShouldBeAtWork is true.
		/// </summary>
		private bool mPunishForMissingWork = false;
        private int mNumMedicalJournalsRead = 0;
		/// <summary>
		/// The exact bonus added in StartWorking, kept so FinishWorking can subtract the same
		/// amount.
		/// </summary>
		private float mPerformanceModifier = 0f;
        private MedicalJournal mJournal;
		private MedicalBeeper mBeeper;
        private EventListener mNewLotListener;
        /// <summary>
        /// A Ticks value of 0 means no follow-up has been done yet, and CanPerformFollowUp then
        /// skips the cooldown.
        /// </summary>
        private DateAndTime mLastFollowupTime;
        /// <summary>
        /// Checked the same way by CanGiveExperimentalDrugs; a Ticks value of 0 means no dose has
        /// been given yet.
        /// </summary>
        private DateAndTime mLastExperimentalTime;
        /// <summary>
        /// Lot of the current house call. InitiateHouseCall reuses it, IsValidTarget limits
        /// follow-up targets to its residents, and PerformedFollowUp clears it.
        /// </summary>
        internal Lot mHouseCallLot;
        /// <summary>
        /// Follow-up target cached by GetSimToFollowUp until PerformedFollowUp clears it.
        /// </summary>
        private Sim mHouseCallSim;
		#endregion Member variables


		#region Properties
		/// <summary>
		/// Having the Science skill at any level raises the base pay by the
		/// ScienceSkill.BonusCareerSalary fraction, and the result is floored to a whole number.
		/// Example: with a base of 35 and a bonus of 0.1, 35 × 1.1 = 38.5, floored to 38.
		/// </summary>
		public override float PayPerHourBase
		{
			get
			{
				float multiplier = 1f;

				if (OwnerDescription.SkillManager.HasElement(SkillNames.Science) == true)
				{
					multiplier += ScienceSkill.BonusCareerSalary;
				}

				return (float)Math.Floor(base.PayPerHourBase * multiplier);
			}
		}
		#endregion
       

		#region Methods
        public Medical() 
        { }
		public Medical(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            :
			base(myRow, levelTable, eventDataTable)
		{
		}

		protected override Job CreateJob( JobCreationSpec spec )
		{
			return new MedicalJob(spec);
		}

		public override void AddUnforgettableActiveTopics()
		{
			ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Career Doctor");
		}

		/// <summary>
		/// The journal is handled in three cases: create one if the level tracks journals and none
		/// exists; destroy it if the level no longer tracks them; otherwise put it back in the
		/// inventory if needed and update it to the current level.
		/// </summary>
		public override void StartWorking()
		{
            if (mJournal == null && CurLevel.HasMetricType(typeof(MetricMedicalJournals)))
            {
                CreateMedicalJournal();
            }
            else if (mJournal != null && !CurLevel.HasMetricType(typeof(MetricMedicalJournals)))
            {
                DestroyMedicalJournal(true);
            }
			else if (mJournal != null)
			{
				// check that the sim still has the journal in their inventory
				if ((OwnerDescription.CreatedSim != null) && 
					!OwnerDescription.CreatedSim.Inventory.Contains(mJournal))
				{
					MoveJournalToInventory();
				}

				// update the journal for the Sim's new level
				if (mJournal != null)
				{
					mJournal.UpdateMedicalJournal(OwnerDescription.CareerManager.Occupation.Level);
				}
			}

			// Reset first, so that a Sim without Science has nothing subtracted in FinishWorking.
			mPerformanceModifier = 0f;
			ScienceSkill skill = OwnerDescription.SkillManager.GetElement(SkillNames.Science) as ScienceSkill;
			if (skill != null)
			{
				mPerformanceModifier = ScienceSkill.BonusCareerPerformance;

                // The amount is stored in mPerformanceModifier so FinishWorking removes exactly
                // what was added, even if the skill bonus changes during the shift.
                PerformanceBonusPerHour += mPerformanceModifier;
			}

			base.StartWorking();
		}

        public override void FinishWorking()
        {
            PerformanceBonusPerHour -= mPerformanceModifier;

            base.FinishWorking();
        }

        private void CreateMedicalJournal()
        {
            // The current level is the index into BookData.MedicalJournalDataList. A null entry
            // means no journal is created for that level.
            MedicalJournalData data = BookData.MedicalJournalDataList[OwnerDescription.CareerManager.Occupation.Level];

            if (data != null)
            {
                mJournal = MedicalJournal.CreateOutOfWorld(data, OwnerDescription);
                // Persisted daily alarm at hour 0 that clears mUpdatedToday. The delegate reads
                // the field when it fires, so it acts on whatever journal the career holds at that
                // time. The handle is stored on the journal so DestroyMedicalJournal can remove
                // it.
                mJournal.mJournalUpdate = mJournal.AddAlarmDay(0f, DaysOfTheWeek.Any, delegate
                {
                    if(mJournal != null)
                        mJournal.mUpdatedToday = false;
                }, "Reset Medical Journal Update", AlarmType.AlwaysPersisted);

                if (mJournal != null)
                {
                    SendMedicalJournalToInventory();
                }
            }
        }

        private void SendMedicalJournalToInventory()
        {
            // With no instantiated Sim the add step is skipped. The journal is still taken out of
            // the world and is then held only by mJournal.
            if (OwnerDescription.CreatedSim != null && !OwnerDescription.CreatedSim.Inventory.TryToAdd(mJournal))
            {
                // inventory is full, destroy the journal
                DestroyMedicalJournal(false);
                return;
            }

            mJournal.RemoveFromWorld();
        }

        private void MoveJournalToInventory()
        {
            // If the inventory refuses the journal, it is destroyed and recreated once.
            // CreateMedicalJournal's own placement destroys it again without retrying, so this
            // can't loop, but mJournal may end up null.
            if (OwnerDescription.CreatedSim != null && !OwnerDescription.CreatedSim.Inventory.TryToAdd(mJournal))
            {
                DestroyMedicalJournal(false);

                // inventory is full, try again
                CreateMedicalJournal();
                return;
            }

            mJournal.RemoveFromWorld();
        }

        public void FinishedMedicalJournal()
        {
            // Feeds MetricMedicalJournals. The count is saved by ExportContent.
            mNumMedicalJournalsRead++;
        }

        private void DestroyMedicalJournal(bool showPoofFx)
        {
            // The alarm is removed before Destroy so the daily reset stops firing. With no journal
            // held, this does nothing.
            if (mJournal != null)
            {
                mJournal.RemoveAlarm(mJournal.mJournalUpdate);
                mJournal.Destroy();
                mJournal = null;				
            }
        }

		protected override void RegularWorkDayEndAlarmHandler()
		{
			base.RegularWorkDayEndAlarmHandler();

            // Two rolls each use sqrt(kChanceOfBeeperGoingOff): one here and one in
            // PossiblyAddBeeperEvent. Example: 0.5 gives about 0.707 per roll, or 0.5 for both
            // together. The on-call notice depends only on this first roll.
            float chance = (float)Math.Sqrt(kChanceOfBeeperGoingOff);
            if ((mBeeper != null) && (RandomUtil.RandomChance01(chance)) && (HasVacationOrLeave == false))
            {
                PossiblyAddBeeperEvent(chance);

                if ( ShouldShowNotification() )
                {
                    ShowOccupationTNS(Localization.LocalizeString(OwnerDescription.IsFemale, "Gameplay/Careers/Medical:OnCallText", OwnerDescription.CreatedSim));
                }
            }
		}

		protected override void LeaveJobNow(LeaveJobReason reason)
		{
			// The base leave runs first; then the beeper, journal, emergency alarm and lot
			// listener are all released.
			base.LeaveJobNow(reason);

			if (mBeeper != null)
			{
				mBeeper.Destroy();
				mBeeper = null;
			}

			if (mJournal != null)
			{
                DestroyMedicalJournal(true);
			}

            RemoveLotAlarm();
            RemoveLotListeners();
        }

        public override void GiveRaise(bool fromDemand)
        {
            base.GiveRaise(fromDemand);

            // At the top level NextLevels is empty, so the journal count restarts after a raise
            // there.
            if (CurLevel.NextLevels.Count == 0)
            {
                // last story progression, reset read journals
                mNumMedicalJournalsRead = 0;
            }
        }

        protected override void SetLevel(CareerLevel level)
		{
			base.SetLevel(level);

			// The beeper is held only for levels from kLevelGetBeeper up to, but not including,
			// kLevelLoseBeeper, which is 4 through 10 by default. A promotion from 3 to 4 creates
			// it, and a move from 10 to 11 destroys it.
			if ((CurLevel.Level >= kLevelGetBeeper) &&
				(CurLevel.Level < kLevelLoseBeeper) &&
				(mBeeper == null))
			{
                mBeeper = GlobalFunctions.CreateObjectOutOfWorld("MedicalBeeper") as MedicalBeeper;
                // If the inventory refuses the beeper, it is destroyed, so mBeeper stays null and
                // no page can be scheduled. With no instantiated Sim it is kept only by the field.
                if (mBeeper != null && OwnerDescription.CreatedSim != null && !OwnerDescription.CreatedSim.Inventory.TryToAdd(mBeeper))
                {
                    mBeeper.Destroy();
                    mBeeper = null;
                }
            }
			else if( mBeeper != null )
            {
				if ((CurLevel.Level < kLevelGetBeeper) ||
					(CurLevel.Level >= kLevelLoseBeeper) )
				{
					mBeeper.Destroy();
					mBeeper = null;
				}
			}

            if (OwnerDescription.CreatedSim != null)
            {
                ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Career Doctor");
            }

            // A level that doesn't use the journal metric loses its journal right away;
            // StartWorking creates one when the level needs it.
            if(!level.HasMetricType(typeof(MetricMedicalJournals)))
            {
                DestroyMedicalJournal(true);
            }
            // Reset on every level set, including demotions.
            mNumMedicalJournalsRead = 0;

            SetupListener(level.Level);
		}

		public override float HoursUntilWork
		{
			get
			{
				// A page in its punishment phase takes priority and reports work as due now. An
				// active page otherwise reports 1 hour, so the "more than
				// kHoursBeforeWorkForValidBeeperEvent hours" checks (1 − 5 = −4) reject new pages
				// while one is running.
				if (mPunishForMissingWork)
				{
					return 0f;
				}
				if (mIsSpecialWorkTime)
				{
					return 1f;
				}

				return base.HoursUntilWork;
			}
		}

		public override bool ShouldBeAtWork()
		{
			// Forcing true here makes the base career treat the Sim as due at work while the
			// punishment flag is set.
			if (mPunishForMissingWork)
			{
				return true;
			}

			return base.ShouldBeAtWork();
		}

        public override bool OnLoadFixup(bool isQuitCareer)
        {
            bool ret = base.OnLoadFixup(isQuitCareer);

            // Nulling the field lets SetupListener register a fresh listener, since it adds one
            // only when the field is null.
            if (mNewLotListener != null)
            {
                // Remove stale listener
                mNewLotListener = null;
            }
            SetupListener(Level);

            return ret;
        }

        public override bool IsAtWork
        {
            get
            {
                // A Sim acting as vaccinator in a vaccination session counts as at work. The
                // setter just forwards to the base.
                if (OwnerSim != null)
                {
                    VaccinationSessionSituation session = VaccinationSessionSituation.GetVaccinationSessionSituation(OwnerSim);
                    if (session != null && OwnerSim == session.Vaccinator) return true;
                }

                return base.IsAtWork;
            }
            set
            {
                base.IsAtWork = value;
            }
        }

        protected override void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
        {
            base.OnPromoteDemote(oldLevel, newLevel);

            // Sent on every promotion or demotion that ends at level 10 or higher, so it can fire
            // more than once.
            if (newLevel.Level >= 10)
            {
                EventTracker.SendEvent(EventTypeId.kScientificSpecialist, OwnerSim);
            }
        }

        protected void SetupListener(int level)
        {
            // Emergencies need EP3 installed. Below kMinimumCareerLevelForEmergency both the
            // listener and any pending alarm are torn down. With no instantiated Sim nothing is
            // registered; ImportContent and OnLoadFixup call this again.
            if (GameUtils.IsInstalled(ProductVersion.EP3))
            {
                if (level >= kMinimumCareerLevelForEmergency)
                {
                    if (mNewLotListener == null && OwnerDescription.CreatedSim != null)
                    {
                        mNewLotListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot,
                            new ProcessEventDelegate(OnNewLot), OwnerDescription.CreatedSim);
                    }
                }
                else
                {
                    RemoveLotListeners();
                    RemoveLotAlarm();
                }
            }
        }

        protected void RemoveLotListeners()
        {
            if (mNewLotListener != null)
            {
                EventTracker.RemoveListener(mNewLotListener);
                mNewLotListener = null;
            }
        }

        protected void RemoveLotAlarm()
        {
            if (mMedicalEmergencyAlarm != AlarmHandle.kInvalidHandle)
            {
                // The alarm was added on the owner Sim, so it is removed from that same Sim.
                OwnerDescription.CreatedSim.RemoveAlarm(mMedicalEmergencyAlarm);
                mMedicalEmergencyAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        private ListenerAction OnNewLot(Sims3.Gameplay.EventSystem.Event e)
        {
            Sim sim = e.Actor as Sim;
            Lot lot = e.TargetObject as Lot;

            // The listener fires for moves of the owner Sim, and only a selectable owner counts.
            if (lot != null
            && sim != null
            && sim.IsSelectable
            && sim == OwnerDescription.CreatedSim)
            {
                // Any lot change cancels a pending emergency, so an emergency fires only while the
                // Sim is still on the lot where it was scheduled.
                RemoveLotAlarm();

                if (lot.IsCommunityLot &&
                   RandomUtil.RandomChance01(kChanceOfMedicalEmergency))
                {
                    // Example with default tuning: entering a park passes the 0.5 roll, and the
                    // alarm is set for a random time between 0 and 2 hours later.
                    float delayTime = RandomUtil.GetFloat(kMinimumDelayBeforeMedicalEmergency, kMaximumDelayBeforeMedicalEmergency);
                    mMedicalEmergencyAlarm = sim.AddAlarm(delayTime, TimeUnit.Hours, OnTriggerEmergency,
                        "Medical Career: Trigger Medical Emergency", AlarmType.AlwaysPersisted);
                }
            }

            // Keep leaves the listener registered for later lot changes.
            return ListenerAction.Keep;
        }

        private void OnTriggerEmergency()
        {
            Sim sim = OwnerDescription.CreatedSim;
            // Nothing happens if the owner is no longer selectable or is running a vaccination
            // session.
            if (sim.IsSelectable && VaccinationSessionSituation.GetVaccinationSessionSituation(sim) == null)
            {
                InteractionInstance currentInteraction = sim.InteractionQueue.GetCurrentInteraction();
                Lot lot = sim.LotCurrent;

                if (currentInteraction != null)
                {
                    // A Sim inside a rabbit hole, or busy with an interaction aimed at another
                    // lot, gets no emergency; the alarm is spent either way.
                    if (currentInteraction is RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>)
                    {
                        // Sim's in a rabbit hole - don't do anything
                        return;
                    }
                    else if (currentInteraction.GetTargetLot() != lot)
                    {
                        // Off the lot - don't do anything
                        return;
                    }
                }

                // Victims are Sims on the lot that are not selectable and are teens or older. With
                // none, nothing happens.
                List<Sim> victims = lot.GetSims(VictimTest);
                if (victims.Count > 0) 
                {
                    // Pick a random sim on the lot
                    Sim victim = RandomUtil.GetRandomObjectFromList(victims);
                    
                    // Make the doctor go to them.
                    MedicalEmergencySituation.Create(lot, victim);
                }
            }
        }

        private bool VictimTest(Sim s)
        {
            return !s.IsSelectable && s.SimDescription.TeenOrAbove;
        }

        public float GetValueOfMedicalAdvice()
        {
            // Example: level 6 fails the tests for 9 and 7 and passes the one for 5, so it returns
            // 8. Level 3 passes no tier and returns 0.
            if (CurLevel.Level >= kLevelToGiveAmazingMedicalAdvice)
            {
                return kMoodEffectOfAmazingMedicalAdvice;
            }
            else if (CurLevel.Level >= kLevelToGiveGreatMedicalAdvice)
            {
                return kMoodEffectOfGreatMedicalAdvice;
            }
            else if (CurLevel.Level >= kLevelToGiveGoodMedicalAdvice)
            {
                return kMoodEffectOfGoodMedicalAdvice;
            }
            else if (CurLevel.Level >= kLevelToGiveMedicalAdvice)
            {
                return kMoodEffectOfMedicalAdvice;
            }

            return 0f;
        }

        public bool CanPerformFollowUp(bool phone)
        {
            // Example: a follow-up done 25 hours ago passes the 20-hour cooldown, and one done 10
            // hours ago does not. A Ticks value of 0 means none has been done yet.
            if (SimClock.ElapsedTime(TimeUnit.Hours, mLastFollowupTime) >= kMinHoursBetweenFollowups || mLastFollowupTime.Ticks == 0)
            {
                if (phone)
                {
                    return Level >= kMinLevelForFollowupByPhone;
                }
                else
                {
                    return Level >= kMinLevelForFollowupInPerson;
                }
            }

            return false;
        }

        public void PerformedFollowUp(bool phone)
        {
            // The target and lot are cleared so the next follow-up picks a new Sim.
            mLastFollowupTime = SimClock.CurrentTime();
            mHouseCallLot = null;
            mHouseCallSim = null;

            // A phone follow-up adds 10 performance by default. An in-person one adds 20 and also
            // completes the HouseCall task.
            if (phone)
            {
                UpdatePerformanceOrExperience(kPerformanceForPhoneFollowup);
            }
            else
            {
                UpdatePerformanceOrExperience(kPerformanceForInPersonFollowup);
                Occupation.SimCompletedTask(OwnerDescription.CreatedSim, TaskId.HouseCall, null);
            }

            OwnerDescription.CreatedSim.CareerManager.UpdatePerformanceUI(OwnerDescription.CreatedSim.CareerManager.Occupation);
        }

        /// <summary>
        /// Tries the stored lot first and falls back to any lot. The job starts now, and its lot is
        /// remembered for GetSimToFollowUp.
        /// </summary>
        public bool InitiateHouseCall()
        {
            JobCreationSpec spec;

            if (mHouseCallLot == null || !TryCreateJobCreationSpec(JobId.HouseCall, mHouseCallLot, out spec))
            {
                if (!TryCreateJobCreationSpec(JobId.HouseCall, out spec))
                {
                    return false;
                }
            }

            spec.mStartTime = SimClock.CurrentTime();
            mHouseCallLot = spec.mLot;

            return TryCreateJobForCustomer(spec, GetCurrentLevelStaticData());
        }

        public Sim GetSimToFollowUp()
        {
            // The cached target is returned until PerformedFollowUp clears it, so repeated calls
            // agree.
            if (mHouseCallSim != null)
            {
                return mHouseCallSim;
            }

            List<Sim> sims = new List<Sim>();

            if (mHouseCallLot != null)
            {
                sims = mHouseCallLot.GetSims(IsValidTarget);                
            }

            // If the lot has no valid Sims present, every Sim in the world is scanned with the
            // same test. When a lot is set, this still finds only its residents, including those
            // away from home.
            if (sims.Count == 0)
            {
                Sim[] simList = Queries.GetObjects<Sim>();
                
                foreach (Sim sim in simList)
                {
                    if (IsValidTarget(sim))
                    {
                        sims.Add(sim);
                    }
                }

                if (sims.Count == 0)
                {
                    return null;
                }
            }

            int number = RandomUtil.GetInt(sims.Count - 1);
            mHouseCallSim = sims[number];
            return mHouseCallSim;
        }

        /// <summary>
        /// Valid targets are NPCs that are teens or older, are not doing a service, have no active
        /// role, live on mHouseCallLot when one is set, and are not at school or skipping it.
        /// </summary>
        private bool IsValidTarget(Sim sim)
        {
            if (!sim.IsNPC)
            {
                return false;
            }

            if (!sim.SimDescription.TeenOrAbove)
            {
                return false;
            }

            if (sim.IsPerformingAService || sim.SimDescription.HasActiveRole)
            {
                return false;
            }

            if (sim.LotHome != mHouseCallLot && mHouseCallLot != null)
            {
                return false;
            }

            if (sim.School != null)
            {
                if (sim.School.IsAtWork || sim.School.MissingWork)
                {
                    return false;
                }
            }
            return true;
        }

        public bool CanGiveExperimentalDrugs()
        {
            // Passes when the cooldown has run out and the level is at least
            // kMinLevelForExperimentalDrugs. If no dose has ever been given (Ticks 0), it passes
            // without the level check.
            if ((SimClock.ElapsedTime(TimeUnit.Hours, mLastExperimentalTime) >= kMinHoursBetweenExperimentalDrugs &&
                Level >= kMinLevelForExperimentalDrugs) ||
                mLastExperimentalTime.Ticks == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rewards come first: career performance, the cooldown timestamp, and money paid to the
        /// actor. Then one weighted result is applied to the target, and the returned value is the
        /// relationship change for the caller to apply.
        /// </summary>
        public float ChooseAndDoRandomExperimentalDrugResult(Sim actor, Sim target)
        {
            AddPerformance(kCareerPerformanceExperimentalDrugs);

            mLastExperimentalTime = SimClock.CurrentTime();

            int money = RandomUtil.GetInt(kMinMoneyReceivedForExperimentalDrugs, kMaxMoneyReceivedForExperimentalDrugs);
            actor.ShowTNSIfSelectable(TNSNames.MoneyRewardForExperimentalDrugs, actor, target, null, target.IsFemale, target.IsFemale, money);
            actor.ModifyFunds(money);

            List<float> effectsAllowed = new List<float>(kWeightOfExperimentalEffects);

			if (actor == target)
			{
				// A Sim dosing themselves can't get the hug result.
				effectsAllowed[2] = 0;
			}

            // With default weights and a second Sim as target, each of the seven cases has a 1/7
            // chance.
            int i = RandomUtil.GetWeightedIndex(effectsAllowed.ToArray());

            switch (i)
            {                
                case 0:
                    target.Motives.SetMax(CommodityKind.Hunger);
                    target.Motives.SetMax(CommodityKind.Energy);

                    target.PlayReaction(ReactionTypes.RubTummy, new InteractionPriority(InteractionPriorityLevel.High), actor, ReactionSpeed.AfterInteraction);

                    actor.ShowTNSIfSelectable(TNSNames.TargetTalkingExperimentalDrugsFillMotives, target, actor, null, target.IsFemale, target.IsFemale);
                    
                    return kFulfillMotivesRelationshipChange;

                case 1:
                    target.PlayReaction(ReactionTypes.Cheer, new InteractionPriority(InteractionPriorityLevel.High), actor, ReactionSpeed.AfterInteraction);

                    actor.ShowTNSIfSelectable(TNSNames.TargetTalkingExperimentalDrugsCheer, target, actor, null, target.IsFemale, target.IsFemale);

                    return kCheerRelationshipChange;

                case 2:
					// The hug result sets liking to 100 and forces the target to hug the actor: a
					// family hug when that social test passes, otherwise a friendly one.
					Relationship relationship = Relationship.Get(actor, target, true);
					if (relationship != null)
					{
						relationship.LTR.SetLiking(100);
					}

					bool result = false;

					GreyedOutTooltipCallback greyedOutTooltipCallback = null;
					if (SocialTest.TestFamilyHug(actor, target, null, true, ref greyedOutTooltipCallback))
					{
						result = Sim.ForceSocial(target, actor, "Family Hug", InteractionPriorityLevel.High, true);
					}
					else
					{
						result = Sim.ForceSocial(target, actor, "Friendly Hug", InteractionPriorityLevel.High, true); 
					}

					// Only a hug that was actually started clears SoCold and removes the Haunted
					// ghost from both Sims.
					if (result)
					{
						target.BuffManager.RemoveElement(BuffNames.SoCold);
						actor.BuffManager.RemoveElement(BuffNames.SoCold);

						BuffHaunted.BuffInstanceHaunted buffInstanceHaunted = target.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
						if (buffInstanceHaunted != null)
						{
							buffInstanceHaunted.DeSpawnGhost();
						}

						buffInstanceHaunted = actor.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
						if (buffInstanceHaunted != null)
						{
							buffInstanceHaunted.DeSpawnGhost();
						}
					}
                    actor.ShowTNSIfSelectable(TNSNames.TargetTalkingExperimentalDrugsHug, target, actor, null, target.IsFemale, target.IsFemale);

                    return 0f;

                case 3:
                    target.PlayReaction(ReactionTypes.Shrug, new InteractionPriority(InteractionPriorityLevel.High), actor, ReactionSpeed.AfterInteraction);

                    actor.ShowTNSIfSelectable(TNSNames.TargetTalkingExperimentalDrugsShrug, target, actor, null, target.IsFemale, target.IsFemale);

                    return 0f;

                case 4:
                    // The target is made to relieve nausea with the best action on its current
                    // lot, at high priority and not cancellable by the player. With no such
                    // action, it throws up outside.
                    InteractionInstance interactionInstance = target.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.RelieveNausea, target.LotCurrent, AutonomySearchType.AnyAutonomous);
                    if (interactionInstance != null)
                    {
                        interactionInstance.CancellableByPlayer = false;
                        interactionInstance.SetPriority(InteractionPriorityLevel.High);
                        target.InteractionQueue.AddNext(interactionInstance);
                    }
                    else
                    {
                        target.InteractionQueue.AddNext(BuffNauseous.ThrowUpOutside.Singleton.CreateInstance(target, target, new InteractionPriority(InteractionPriorityLevel.High), false, false));
                    }
                    target.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromSocialization);

                    actor.ShowTNSIfSelectable(TNSNames.TargetTalkingExperimentalDrugsBarfs, target, actor, null, target.IsFemale, target.IsFemale);

                    return kThrowupRelationshipChange;

                case 5:
                    // The drug's knockout uses kExperimentalTimeToPassOut as its duration, and its
                    // description is switched to the experiment-specific text.
                    target.BuffManager.AddElement(BuffNames.KnockedOut, kExperimentalTimeToPassOut, Origin.FromExperimentalDrugs);
                    BuffInstance buff = target.BuffManager.GetElement(BuffNames.KnockedOut);
                    if (buff != null)
                    {
                        buff.mDescription = "Gameplay/Excel/buffs/BuffList:KnockedOutByExperiment"; 
                    }
                    actor.ShowTNSIfSelectable(TNSNames.TargetTalkingExperimentalDrugsKnockedOut, target, actor, null, target.IsFemale, target.IsFemale);

                    return kKnockOutRelationshipChange;

                case 6:
                    target.BuffManager.AddElement(BuffNames.OnFire, Origin.FromFire);

                    actor.ShowTNSIfSelectable(TNSNames.TargetTalkingExperimentalFire, target, actor, null, target.IsFemale, target.IsFemale);

                    return kOnFireRelationshipChange;

                default:
                    target.PlayReaction(ReactionTypes.Shrug, new InteractionPriority(InteractionPriorityLevel.High), actor, ReactionSpeed.AfterInteraction);

                    actor.ShowTNSIfSelectable(TNSNames.TargetTalkingExperimentalDrugsShrug, target, actor, null, target.IsFemale, target.IsFemale);

                    return 0f;
            }
        }

        private bool PossiblyAddBeeperEvent(float chance)
        {
            // Example: 14 hours until work gives 14 − 5 = 9, so the page is set for a random time
            // up to 9 hours from now and fires at least 5 hours before the shift. Fewer than 5
            // hours left means no page.
            float timePositiveToBeBeeped = HoursUntilWork - kHoursBeforeWorkForValidBeeperEvent;

            if (OwnerDescription.CreatedSim != null && !HasVacationOrLeave && timePositiveToBeBeeped >= 0 && 
                RandomUtil.RandomChance01(chance) == true)
            {
                float timeToBeeps = RandomUtil.GetFloat(timePositiveToBeBeeped);
                OwnerDescription.CreatedSim.AddAlarm(timeToBeeps, TimeUnit.Hours, BeeperEventHandler, "Medical Career Beeper event", AlarmType.AlwaysPersisted);
                return true;
            }

            return false;
        }

        private void BeeperEventHandler()
        {
			// don't beep for anything if the sim is on vacation or on leave
			if (HasVacationOrLeave)
			{
				return;
			}

			// Stale pages are ignored: the Sim must still have this career and a beeper, be more
			// than kHoursBeforeWorkForValidBeeperEvent hours from work, and not already be at
			// work.
			if (OwnerDescription != null && OwnerDescription.CreatedSim != null && OwnerDescription.CareerManager.Occupation == this && mBeeper != null &&
				(HoursUntilWork - kHoursBeforeWorkForValidBeeperEvent > 0) && !IsAtWork)
			{
		        // After one hour the punishment flag is set; after kBeeperDuration hours the page
		        // ends.
		        OwnerDescription.CreatedSim.AddAlarm(1, TimeUnit.Hours, HourAfterBeeperEventHandler, "Medical Career Beeper event hour after start", AlarmType.AlwaysPersisted);

				OwnerDescription.CreatedSim.AddAlarm(kBeeperDuration, TimeUnit.Hours, EndOfBeeperEventHandler, "Medical Career Beeper event END", AlarmType.AlwaysPersisted);

				// Example: a page at 22.5 with a duration of 3 gives (22.5 + 3 + 24) % 24 = 1.5.
				// The 24 and the modulo keep the value within one day.
				mHourSpecialWorkTimeEnds = (SimClock.HoursPassedOfDay + kBeeperDuration + 24) % 24;
		        mIsSpecialWorkTime = true;
		
				if ( ShouldShowNotification() )
				{
					ShowOccupationTNS(Localization.LocalizeString(OwnerDescription.IsFemale, "Gameplay/Careers/Medical:HospitalEmergencyText", OwnerDescription.CreatedSim));
				}

                // The Sim is queued to work at the career location right away at user-directed
                // priority.
                OwnerDescription.CreatedSim.InteractionQueue.AddNext(WorkInRabbitHole.Singleton.CreateInstance(CareerLoc.Owner, OwnerDescription.CreatedSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
			}
        }

		private void HourAfterBeeperEventHandler()
		{
            // From this point HoursUntilWork reports 0 and ShouldBeAtWork reports true until the
            // page ends.
            mPunishForMissingWork = true;
		}

        private void EndOfBeeperEventHandler()
        {
			mIsSpecialWorkTime = false;
            mPunishForMissingWork = false;

            // Another page can follow each time one ends, with its own chance. Each page can chain
            // into the next, so the number of pages in a night depends only on the rolls and on
            // time left before work, which the flags cleared above no longer hide.
            PossiblyAddBeeperEvent(kChanceOfBeeperGoingOffAgain);

			// If the Sim is no longer allowed to work once the page is over, a CanceledByScript
			// exit reason is added to the Sim.
			if (!IsAllowedToWork())
			{
                OwnerDescription.CreatedSim.AddExitReason(ExitReason.CanceledByScript);
			}
        }

		protected override bool ExportContent(IPropertyStreamWriter writer)
		{
            // Only the journal count is written to this stream.
            writer.WriteInt32(kHashMedicalJournalsRead, mNumMedicalJournalsRead);
			return true;
		}

		protected override bool ImportContent(IPropertyStreamReader reader)
		{
            // Defaults to 0 when the key is missing. The lot listener is then registered again for
            // the loaded level.
            reader.ReadInt32(kHashMedicalJournalsRead, out mNumMedicalJournalsRead, 0);

            SetupListener(Level);
			return true;
		}
		#endregion
	}
}
