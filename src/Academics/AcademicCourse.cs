/*
 * Represents one enrolled university course as a scheduled academic job. Each day it decides
 * whether the session is an ordinary class or a test by comparing the current weekday with
 * kTestDay. When the job starts, GetInteractionDefinitionAndTargetToGoToWork hands out either the
 * attend-class or the take-test interaction for the course's rabbit hole. If the job times out
 * instead, TimeoutOccurred either resolves a substitute attendance under the TakingTheDayOff buff
 * or reports a skipped class. Academic Performance changes from tests and substitutes all pass
 * through the same course-load and term-length multipliers. The nested tone classes are shared
 * static instances built by SetupAcademicTones and reused by every class interaction, so
 * per-interaction state lives in the interaction or is keyed by it.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using StyledNotification = Sims3.UI.StyledNotification;

namespace Sims3.Gameplay.Academics
{
	public partial class AcademicCourse : AcademicJob
	{
		private const string sLocalizationKey = "Gameplay/Academics/AcademicCourse";

		#region Constructors
		public AcademicCourse() : base() { }

		public AcademicCourse(JobCreationSpec spec)
			: base(spec)
		{ }
		#endregion // Constructors

		#region Localization
		/// <summary>
		/// Looks up name under the course string table and formats parameters into the text.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Academics/AcademicCourse:" + name, parameters);
		}
		/// <summary>
		/// Gendered variant, used for text that addresses the Sim, such as the test and substitute
		/// notifications.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Academics/AcademicCourse:" + name, parameters);
		}
		#endregion // Localization

		#region Tuning
		/// <summary>
		/// IsTest compares this against SimClock.CurrentDayOfWeek, so every course session on this
		/// weekday is a test regardless of the course's own schedule.
		/// </summary>
		[Tunable]
		[TunableComment("This day of the week is always test day")]
		private static DaysOfTheWeek kTestDay = DaysOfTheWeek.Friday;

		/// <summary>
		/// The test score gets a random offset of up to this amount either way; with 0.1, a
		/// normalized score of 0.55 ends between 0.45 and 0.65.
		/// </summary>
		[Tunable]
		[TunableComment("Up to this amount will be randomly added or subtracted from test score.  Range is 0 to 1.")]
		private static float kTestScoreRandomness = 0.1f;
		
        /// <summary>
        /// InRabbitHole passes the test when the randomized score is at or above this value.
        /// </summary>
        [TunableComment("Mood and Academic Performance are averaged together into a value between 0 and 1.  If that value is higher than this, the Sim passes the test.")]
		[Tunable]
		private static float kTestPassingThreshold = 0.5f;

		/// <summary>
		/// Each tone takes the value at the position named in the tuning comment when
		/// SetupAcademicTones builds it. That value becomes the base of the Academic Performance
		/// multiplier Loop sets.
		/// </summary>
		[Tunable]
		[TunableComment("Academic Performance gains while attending class are multiplied by these numbers based on Tone.  Order is: Normal, Work Hard, Suck Up, Take It Easy, Socialize, Sleep, DoLateHomework, Cheat, Text")]
		private static float[] kCourseToneMultipliers = new float[] { 1.0f, 3.0f, 2.0f, 0.75f, 0.5f, 0.25f, 0.5f, 2.0f, 0.5f };

		/// <summary>
		/// Percent; TimeoutOccurred starts from this and adds LTR and trait terms, e.g. 50 + LTR 20
		/// × 1.0 + Good trait 10 = an 80% chance the substitute is caught.
		/// </summary>
		[TunableComment("Base chance of getting caught when you ask another Sim to take a test (or attend class) for you.  Range: 0-100 (percent)")]
		[Tunable]
		private static float kDayOffBaseGetCaughtChance = 50f;
		[Tunable]
		[TunableComment("LTR with the Sim who is attending for you gets multiplied by this number and then added to the Base Chance of getting caught")]
		private static float kDayOffGettingCaughtLTRMultiplier = 1.0f;
		/// <summary>
		/// Parallel to kDayOffTraitValues: for each listed trait the Sim has, the value at the same
		/// index is added, so the values array needs at least as many entries.
		/// </summary>
		[Tunable]
		[TunableComment("Traits that adjust your chance of getting caught when Taking The Day Off")]
		private static TraitNames[] kDayOffAdjustingTraits = new TraitNames[] { TraitNames.Good, TraitNames.Evil };
		[Tunable]
		[TunableComment("Adjustments associated with kCheatAdjustingTraits.  Can be positive or negative")]
		private static float[] kDayOffTraitValues = new float[] { 10f, -10f };

		/// <summary>
		/// Pass chance for a substitute test taker, rolled only when not caught, e.g. 50 +
		/// performance 40 × 0.5 + LTR 20 × 0.5 = 80%.
		/// </summary>
		[Tunable]
		[TunableComment("Base chance of passing the test when you ask another Sim to take a test for you.  Range: 0-100 (percent)")]
		private static float kDayOffBasePassChance = 50f;
		[TunableComment("Academic Performance of the Sim who is attending for you gets multiplied by this number and then added to the Base Chance of passing the test")]
		[Tunable]
		private static float kDayOffPassingPerformanceMultiplier = 0.5f;
		[Tunable]
		[TunableComment("LTR with the Sim who is attending for you gets multiplied by this number and then added to the Base Chance of passing the test")]
		private static float kDayOffPassingLTRMultiplier = 0.5f;

		/// <summary>
		/// AdjustAcademicPerformanceForTest scales this by course load and term length; two courses
		/// a day in a two-week term gives 120 × 1.0 × 0.5 = 60.
		/// </summary>
		[TunableComment("Range:  AcademicPerformance MotiveMin to MotiveMax  Description:  The amount of Academic Performance granted to a Sim if he passes a test.  This value is not effected by tone tunables.  It is effected by term & course load tunables.")]
		[Tunable]
		private static float kAcademicPerformanceBoostForPassingTest = 120f;

		[Tunable]
		[TunableComment("Range:  AcademicPerformance MotiveMin to MotiveMax  Description:  The amount of Academic Performance granted to a Sim if he fails a test.  This value is not effected by tone tunables.  It is effected by term  & course load tunables.")]
		private static float kAcademicPerformanceBoostForFailingTest = -120f;

		/// <summary>
		/// Indexed by NumberOfCoursesPerDay - 1, so it needs an entry for each allowed course
		/// count.
		/// </summary>
		[Tunable]
		[TunableComment("Academic Performance gains while attending class are multiplied by these numbers based on Course Load.  Order is: One Course per Day, Two Courses per Day, Three Courses per Day, Four Courses per Day")]
		public static float[] kCourseLoadMultipliersToAcademicPerformance = new float[] { 1.25f, 1.0f, 0.75f, 0.50f };

		/// <summary>
		/// Indexed by AcademicCareer.sTermLengthEx - 1.
		/// </summary>
		[Tunable]
		[TunableComment("Academic Performance gains while attending class are multiplied by these numbers based on Term Length.  Order is: One Week Term, Two Week Term")]
		public static float[] kTermLengthMultipliersToAcademicPerformance = new float[] { 1.0f, 0.5f };

		/// <summary>
		/// GiveAcademicPerformanceAsIfSimDidThisInteraction multiplies the tuned gain by this, so
		/// the default credits twice the tuned amount.
		/// </summary>
		[TunableComment("When a Sim goes to class for you, you get Academic Performance as if you were in class for this many hours.  Should be greater than 1, because decay doesn't stop like it does when you attend personally, and because you typically attend for about an hour and a half.")]
		[Tunable]
		private static float kSkippingClassMultiplier = 2f;

		/// <summary>
		/// Loop checks on every kGraduationGnomeLoops-th iteration (4th, 8th, ...), and only while
		/// the Work Hard tone is active.
		/// </summary>
		[Tunable]
		[TunableComment("Description:  Every 'x' number of loops, it will check to see if we will add a graduation gnome.")]
		private static int kGraduationGnomeLoops = 4;

		/// <summary>
		/// GetGraduationGnomeStudyModifier adds this or kNearbyStudyMultiplier to the class
		/// multiplier; the inventory and nearby bonuses do not stack.
		/// </summary>
		[Tunable]
		[TunableComment("Study increase for a graduation gnome in your inventory")]
		private static float kInventoryStudyMultiplier = .2f;

		[Tunable]
		[TunableComment("Study increase for a graduation gnome nearby")]
		private static float kNearbyStudyMultiplier = .2f;

		[Tunable]
		[TunableComment("Max distance for a gnome nearby to have an effect on the sim")]
		private static float kMaxGnomeDistance = 1f;

		/// <summary>
		/// Percent chance per gnome check in TryToAddGnomeToInventory.
		/// </summary>
		[Tunable]
		[TunableComment("Chance of a gnome appearing in the inventory after using hard study tone")]
		private static float kChanceGnomeAppearsInInventory = 50f;

		/// <summary>
		/// Passed to FunAcademicTone as the Fun commodity update rate; the negative value drains
		/// Fun while working hard, and Take It Easy's positive value raises it.
		/// </summary>
		[Tunable]
		[TunableComment("fun multiplier for Work Hard tone")]
		private static float kWorkHardToneFunMult = -2f;

		[Tunable]
		[TunableComment("fun multiplier for Take it Easy tone")]
		private static float kTakeItEasyToneFunMult = 1f;

		#endregion // Tuning

		/// <summary>
		/// Set by StartDayAtWork when the workday begins; Invalid until then.
		/// </summary>
		private DateAndTime mLastTimeAttendedClass = DateAndTime.Invalid;

		/// <summary>
		/// Written only through SetLastClass and read through IsLastClass.
		/// </summary>
		private bool mIsLastClass;

		/// <summary>
		/// Set by OnJobTimeout when the timeout fires while the Sim is still in class. The class
		/// interaction's Cleanup then cleans up the course, and InRabbitHole still counts the
		/// attendance.
		/// </summary>
		private bool mHasTimedOut = false;

		#region Properties
		public bool IsLastClass
		{
			get { return mIsLastClass; }
		}

		public DateAndTime LastTimeAttendedClass
		{
			get { return mLastTimeAttendedClass; }
		}

		public bool HasTimedOut
		{
			get { return mHasTimedOut; }
		}

		public static DaysOfTheWeek TestDay
		{
			get { return kTestDay; }
		}

		/// <summary>
		/// The text changes with the weekday because IsTest checks the current day. It is shown by
		/// the interaction definitions and the map tag hover text.
		/// </summary>
		public override string JobInteractionName
		{
			get
			{
				if (IsTest())
				{
					return LocalizeString(Occupation.IsOwnerFemale, "TakeTest", LocalizedCourseName);
				}
				return LocalizeString(Occupation.IsOwnerFemale, "AttendCourse", LocalizedCourseName);
			}
		}
		#endregion // Properties

		/// <summary>
		/// Reports success for every task without doing anything.
		/// </summary>
		protected override bool SetupTask(TaskId taskId)
		{
			return true;
		}

		protected override void CleanupTask(TaskId taskId)
		{
		}

		/// <summary>
		/// Chooses the interaction by today's weekday; the definition carries this course so its
		/// Test can match the course lot.
		/// </summary>
		public override void GetInteractionDefinitionAndTargetToGoToWork(out InteractionDefinition definition, out GameObject target)
		{
			if (IsTest())
			{
				definition = new TakeTestInRabbitHole.TakeTestDefinition(this);
			}
			else
			{
				definition = new AttendUniversityClassInRabbitHole.AttendClassDefinition(this);
			}
			target = RabbitHole;
		}

		/// <summary>
		/// Runs when the job's timeout alarm fires, or directly from ForceEnd.
		/// </summary>
		protected override void OnJobTimeout()
		{
			// A Sim already in class is not treated as absent; it is only marked timed out.
			// Selectable Sims keep attending and their interaction's Cleanup later cleans up the
			// course, while other Sims have the class cancelled and the course cleaned up now.
			if (Actor != null && Actor.InteractionQueue.HasInteractionOfType(typeof(AttendUniversityClassInRabbitHole)))
			{
				mHasTimedOut = true;
				if (!Actor.IsSelectable)
				{
					Actor.InteractionQueue.CancelAllInteractionsByType(AttendUniversityClassInRabbitHole.Singleton);
					Cleanup();
				}
			}
			else
			{
				// The Sim never showed up: report a missed job, resolve a possible substitute,
				// then clean up.
				EventTracker.SendEvent(new OccupationJobEvent(EventTypeId.kOccupationJobMissed, this));
				TimeoutOccurred();
				Cleanup();
			}
			// Clearing the handle keeps ForceEnd from removing an alarm that has already fired.
			mTimeoutAlarmHandle = AlarmHandle.kInvalidHandle;
		}

		/// <summary>
		/// Resolves an absence. With the TakingTheDayOff buff, a substitute attended using the LTR
		/// and performance recorded in the buff. There is first a caught check, then on test days a
		/// pass check, while on class days an uncaught substitute earns class performance. Without
		/// the buff, the skip is reported as an event.
		/// </summary>
		protected override void TimeoutOccurred()
		{
			if (Actor != null)
			{
				BuffTakingTheDayOff.BuffInstanceTakingTheDayOff dayOff = Actor.BuffManager.GetElement(BuffNames.TakingTheDayOff) as BuffTakingTheDayOff.BuffInstanceTakingTheDayOff;
				if (dayOff != null)
				{
					float caughtChance = kDayOffBaseGetCaughtChance + dayOff.mLTRWithAskedSim * kDayOffGettingCaughtLTRMultiplier;
					for (int i = 0; i < kDayOffAdjustingTraits.Length; i++)
					{
						if (Actor.HasTrait(kDayOffAdjustingTraits[i]))
						{
							caughtChance += kDayOffTraitValues[i];
						}
					}

					if (RandomUtil.RandomChance(caughtChance))
					{
						Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SubstituteGotCaught", Actor, LocalizedCourseName), StyledNotification.NotificationStyle.kDebugAlert);
						Actor.BuffManager.AddElement(BuffNames.CaughtCheating, Origin.FromCheating);
						// Being caught on a test day also counts as failing the test; on a class
						// day it only adds the CaughtCheating buff.
						if (IsTest())
						{
							AdjustAcademicPerformanceForTest(false);
						}
					}
					else if (IsTest())
					{
						float passChance = kDayOffBasePassChance + dayOff.mAcademicPerformanceOfAskedSim * kDayOffPassingPerformanceMultiplier + dayOff.mLTRWithAskedSim * kDayOffPassingLTRMultiplier;
						if (RandomUtil.RandomChance(passChance))
						{
							Actor.BuffManager.AddElement(BuffNames.WithFlyingColors, Origin.FromPassingTest);
							Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SubstitutePassedTest", Actor, LocalizedCourseName), StyledNotification.NotificationStyle.kAddToGameplayHistory);
							// A substitute pass gives both the test interaction's tuned gain,
							// scaled as for a skipped class, and the passing-test boost.
							GiveAcademicPerformanceAsIfSimDidThisInteraction(TakeTestInRabbitHole.Singleton.GetType());
							AdjustAcademicPerformanceForTest(true);
						}
						else
						{
							Actor.BuffManager.AddElement(BuffNames.BadTestTaker, Origin.FromFailingTest);
							Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "SubstituteFailedTest", Actor, LocalizedCourseName), StyledNotification.NotificationStyle.kDebugAlert);
							AdjustAcademicPerformanceForTest(false);
						}
					}
					else
					{
						// Class day and substitute not caught: credit the performance attending
						// would have given.
						GiveAcademicPerformanceAsIfSimDidThisInteraction(AttendUniversityClassInRabbitHole.Singleton.GetType());
					}
				}
				else
				{
					EventTracker.SendEvent(new AcademicEvent(EventTypeId.kSkippedUniversityClass, Actor, Actor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName));
				}
			}
			// Base handling runs in every case, after the academic consequences.
			base.TimeoutOccurred();
		}

		/// <summary>
		/// Stores the start time before base processing so LastTimeAttendedClass reflects this
		/// class.
		/// </summary>
		public override void StartDayAtWork()
		{
			mLastTimeAttendedClass = SimClock.CurrentTime();
			base.StartDayAtWork();
		}

		/// <summary>
		/// Returns the bonus added to the class multiplier. It is kInventoryStudyMultiplier when a
		/// gnome is in the inventory, otherwise kNearbyStudyMultiplier for the first gnome on the
		/// current lot closer than kMaxGnomeDistance, else 0.
		/// </summary>
		public static float GetGraduationGnomeStudyModifier(Sim sim)
		{
			float modifier = 0f;
			if (sim.Inventory.ContainsType(typeof(IGraduationGnome), 1))
			{
				modifier = kInventoryStudyMultiplier;
			}
			else
			{
				foreach (IGraduationGnome gnome in sim.LotCurrent.GetObjects<IGraduationGnome>())
				{
					if (sim.GetDistanceToObject(gnome) < kMaxGnomeDistance)
					{
						return kNearbyStudyMultiplier;
					}
				}
			}
			return modifier;
		}

		/// <summary>
		/// Rolls kChanceGnomeAppearsInInventory; on success it creates a gnome outside the world
		/// and moves it into the Sim's inventory. If the inventory refuses the gnome, it is
		/// destroyed so no stray object remains.
		/// </summary>
		public static void TryToAddGnomeToInventory(Sim sim)
		{
			if (RandomUtil.RandomChance(kChanceGnomeAppearsInInventory))
			{
				IGraduationGnome gnome = GlobalFunctions.CreateObjectOutOfWorld("magicGnomeGraduate", ProductVersion.EP9) as IGraduationGnome;
				if (gnome != null)
				{
					if (sim.TryAddObjectToInventory(gnome))
					{
						sim.ShowTNSIfSelectable(Localization.LocalizeString(sim.IsFemale, "Gameplay/Objects/Environment/MagicGnome:GraduationGnomeInventory", sim), StyledNotification.NotificationStyle.kAddToGameplayHistory, sim.ObjectId);
						return;
					}
					gnome.Destroy();
				}
			}
		}

		/// <summary>
		/// True for every call made during kTestDay, whatever the course.
		/// </summary>
		public bool IsTest()
		{
			return SimClock.CurrentDayOfWeek == kTestDay;
		}

		public void SetLastClass(bool isLastClass)
		{
			mIsLastClass = isLastClass;
		}

		/// <summary>
		/// Credits Academic Performance as if the Sim had run the given interaction. It finds the
		/// autonomy tuning for that interaction type on a RabbitHole, takes the first
		/// AcademicPerformance output and scales it by kSkippingClassMultiplier, course load and
		/// term length. For example, 10 × 2 × 1.25 (one course a day) × 1.0 (one-week term) = 25.
		/// Nothing happens if there is no tuning or no such output.
		/// </summary>
		private void GiveAcademicPerformanceAsIfSimDidThisInteraction(Type definitionType)
		{
			Type targetType = typeof(RabbitHole);
			InteractionTuning tuning = AutonomyTuning.GetTuning(definitionType.FullName, targetType.FullName);
			if (tuning != null)
			{
				foreach (CommodityChange change in tuning.mTradeoff.mOutputs)
				{
					if (change.Commodity == CommodityKind.AcademicPerformance)
					{
						float performance = change.Value * kSkippingClassMultiplier;
						// Expects NumberOfCoursesPerDay from 1 to 4 and sTermLengthEx from 1 to 2,
						// so the indexes stay within the tuning arrays.
						performance *= kCourseLoadMultipliersToAcademicPerformance[Actor.OccupationAsAcademicCareer.NumberOfCoursesPerDay - 1];
						performance *= kTermLengthMultipliersToAcademicPerformance[(int)AcademicCareer.sTermLengthEx - 1];
						Actor.Motives.ChangeValue(CommodityKind.AcademicPerformance, performance);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Ends the course immediately: drops the pending timeout alarm so it cannot fire later,
		/// then runs the same path as a timeout.
		/// </summary>
		public void ForceEnd()
		{
			if (mTimeoutAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.Global.RemoveAlarm(mTimeoutAlarmHandle);
			}
			OnJobTimeout();
		}

		/// <summary>
		/// Applies the fixed pass or fail amount scaled by course load and term length; a failed
		/// test with one course a day in a one-week term changes performance by -120 × 1.25 × 1.0 =
		/// -150.
		/// </summary>
		private void AdjustAcademicPerformanceForTest(bool passedTest)
		{
			float boost = 0f;
			if (passedTest)
			{
				boost = kAcademicPerformanceBoostForPassingTest;
			}
			else
			{
				boost = kAcademicPerformanceBoostForFailingTest;
			}
			boost *= kCourseLoadMultipliersToAcademicPerformance[Actor.OccupationAsAcademicCareer.NumberOfCoursesPerDay - 1];
			boost *= kTermLengthMultipliersToAcademicPerformance[(int)AcademicCareer.sTermLengthEx - 1];
			Actor.Motives.ChangeValue(CommodityKind.AcademicPerformance, boost);
		}

		#region AcademicCourseTones
        /// <summary>
        /// Default tone, used when no tone is selected; it is kept out of sClassToneList, which is
        /// the list offered as choices.
        /// </summary>
        private static AcademicCourse.AcademicCourseTone sNormalClassTone;
		/// <summary>
		/// Shared by every class interaction and filled by SetupAcademicTones.
		/// </summary>
		private static List<Tone> sClassToneList = new List<Tone>();

		/// <summary>
		/// Must run before any class interaction is configured, because ConfigureInteraction and
		/// AcademicTone use these statics; each call adds to sClassToneList rather than resetting
		/// it.
		/// </summary>
		public static void SetupAcademicTones()
		{
			sNormalClassTone = new AcademicCourseTone("NormalName", "NormalDescription", kCourseToneMultipliers[0]);
			sClassToneList.Add(new FunAcademicTone("WorkHardName", "WorkHardDescription", kCourseToneMultipliers[1], kWorkHardToneFunMult, true));
			sClassToneList.Add(new SuckUpToProfessorTone("SuckUpName", "SuckUpDescription", kCourseToneMultipliers[2]));
			sClassToneList.Add(new FunAcademicTone("TakeItEasyName", "TakeItEasyDescription", kCourseToneMultipliers[3], kTakeItEasyToneFunMult, false));
			sClassToneList.Add(new SocializeTone("SocializeName", "SocializeDescription", kCourseToneMultipliers[4]));
			sClassToneList.Add(new SleepInClassTone("SleepName", "SleepDescription", kCourseToneMultipliers[5]));
			sClassToneList.Add(new CheatTone("CheatName", "CheatDescription", kCourseToneMultipliers[7]));
			sClassToneList.Add(new TextChatTone("TextChatName", "TextChatDescription", kCourseToneMultipliers[8]));
		}

		/// <summary>
		/// Tone with two sets of localized text, one for class and one for test, chosen by the flag
		/// SetIsTest sets. It also holds the Academic Performance multiplier that Loop reads.
		/// Instances are shared across interactions, so the flag reflects the last interaction
		/// configured.
		/// </summary>
		public class AcademicCourseTone : Tone
		{
			private string mToneKeyName;

			private static readonly string kCourseToneNameBase = "EP09/Academics/CourseTone:";
			private static readonly string kTestToneNameBase = "EP09/Academics/TestTone:";

			protected AcademicCourseTone() { }
			public AcademicCourseTone(string localizedNameKey, string localizedDescriptionKey, float multiplier)
			{
				mCourseLocalizedName = Localization.LocalizeString(kCourseToneNameBase + localizedNameKey);
				mCourseLocalizedDescription = Localization.LocalizeString(kCourseToneNameBase + localizedDescriptionKey);
				mTestLocalizedName = Localization.LocalizeString(kTestToneNameBase + localizedNameKey);
				mTestLocalizedDescription = Localization.LocalizeString(kTestToneNameBase + localizedDescriptionKey);
				// The unlocalized key is kept so code can identify a tone by comparing it with
				// keys such as "WorkHardName" and build further string keys from it.
				mToneKeyName = localizedNameKey;
				mMultiplier = multiplier;
			}

			public string GetToneKeyName()
			{
				return mToneKeyName;
			}

			private string mCourseLocalizedName;
			private string mCourseLocalizedDescription;
			private string mTestLocalizedName;
			private string mTestLocalizedDescription;
			public override string Name()
			{
				if (mIsTestDay == false)
				{
					return mCourseLocalizedName;
				}
				else
				{
					return mTestLocalizedName;
				}
			}
			public override string Description()
			{
				if (mIsTestDay == false)
				{
					return mCourseLocalizedDescription;
				}
				else
				{
					return mTestLocalizedDescription;
				}
			}

			/// <summary>
			/// Class text is shown until SetIsTest switches the flag.
			/// </summary>
			private bool mIsTestDay = false;

			private float mMultiplier = 1.0f;
			public float GetMultiplier()
			{
				return mMultiplier;
			}

			public void SetIsTest(bool isTest)
			{
				mIsTestDay = isTest;
			}
		}

		/// <summary>
		/// Adds a Fun commodity update at mFunMultiplier while active, and can forbid itself while
		/// the Sim has the Stressed buff; Work Hard sets that flag and Take It Easy does not.
		/// </summary>
		public class FunAcademicTone : AcademicCourse.AcademicCourseTone
		{
			private float mFunMultiplier = 1.0f;
			private bool mDisallowIfStressedBuff;

			protected FunAcademicTone() { }
			public FunAcademicTone(string localizedNameKey, string localizedDescriptionKey, float multiplier, float funMultiplier, bool disallowOnStressedBuff)
				: base(localizedNameKey, localizedDescriptionKey, multiplier)
			{
				mFunMultiplier = funMultiplier;
				mDisallowIfStressedBuff = disallowOnStressedBuff;
			}

			/// <summary>
			/// Refuses the tone for a Stressed Sim with a localized reason; otherwise defers to the
			/// base test.
			/// </summary>
			public override bool Test(InteractionInstance ii, out StringDelegate reason)
			{
				if (mDisallowIfStressedBuff && ii.InstanceActor.BuffManager.HasElement(BuffNames.Stressed))
				{
					reason = delegate(IInteractionInstance inst)
					{
						return Localization.LocalizeString(((inst.IInstanceActor as Sims3.Gameplay.Actors.Sim).IsFemale), "Gameplay/Careers/WorkHardTone:TooStressed", (inst.IInstanceActor as Sims3.Gameplay.Actors.Sim));
					};

					return false;
				}

				return base.Test(ii, out reason);
			}

			public override void Update(Sims3.Gameplay.Interactions.InteractionInstance interactionInstance)
			{
				// Drops the tone mid-class if Stressed arrives after it was chosen; AcademicTone
				// then falls back to the normal tone.
				if (mDisallowIfStressedBuff && interactionInstance.InstanceActor.BuffManager.HasElement(BuffNames.Stressed))
				{
					interactionInstance.CurrentTone = null;
				}

				base.Update(interactionInstance);
			}

            /// <summary>
            /// The Fun update starts after base Begin and stops after base End, so it lasts only
            /// while this tone is current.
            /// </summary>
            public override void Begin(InteractionInstance interactionInstance)
            {
                base.Begin(interactionInstance);
                interactionInstance.BeginCommodityUpdate(CommodityKind.Fun, mFunMultiplier);
            }

            public override void End(InteractionInstance interactionInstance, Sims3.Gameplay.Interactions.Tone newTone)
            {
                base.End(interactionInstance, newTone);
                interactionInstance.EndCommodityUpdate(CommodityKind.Fun, true);
            }
		}

		/// <summary>
		/// Cheating tone; its Test allows it only when the interaction's course is on a test day.
		/// </summary>
		private class CheatTone : AcademicCourse.AcademicCourseTone
		{
			protected CheatTone() { }
			public CheatTone(string localizedNameKey, string localizedDescriptionKey, float multiplier)
				: base(localizedNameKey, localizedDescriptionKey, multiplier)
			{ }

			public override bool Test(InteractionInstance ii, out StringDelegate reason)
			{
				AcademicCourse.AttendUniversityClassInRabbitHole instanceParams = (ii as AcademicCourse.AttendUniversityClassInRabbitHole);
				reason = null;
				return instanceParams.Course.IsTest();
			}
		}

		/// <summary>
		/// Begin records the professor of the Sim's enrolled degree on the interaction so Loop can
		/// raise LTR with them and add the SellOut buff paused. End unpauses that buff and clears
		/// the professor.
		/// </summary>
		public class SuckUpToProfessorTone : AcademicCourse.AcademicCourseTone
		{
			/// <summary>
			/// Produces a SuckUpToBossTone when the career tone system asks this definition for its
			/// tone.
			/// </summary>
			public class Definition : CareerToneDefinition
			{
				public Definition(string name)
					: base(name)
				{ }

				protected override CareerTone CreateToneOverride()
				{
					return new SuckUpToBossTone();
				}
			}

			protected SuckUpToProfessorTone() { }
			public SuckUpToProfessorTone(string localizedNameKey, string localizedDescriptionKey, float multiplier)
				: base(localizedNameKey, localizedDescriptionKey, multiplier)
			{ }

			public override void Begin(InteractionInstance interactionInstance)
			{
				base.Begin(interactionInstance);
				// find the professor associated with the Sim's degree
				AttendUniversityClassInRabbitHole mInstance = (interactionInstance as AttendUniversityClassInRabbitHole);
				mInstance.Professor = AcademicCareer.GetProfessorForMajor(mInstance.Actor.CareerManager.DegreeManager.EnrollmentAcademicDegreeName);
			}

            public override void End(InteractionInstance interactionInstance, Sims3.Gameplay.Interactions.Tone newTone)
            {
                base.End(interactionInstance, newTone);
                AttendUniversityClassInRabbitHole mInstance = (interactionInstance as AttendUniversityClassInRabbitHole);

                Sims3.Gameplay.Actors.Sim actor = mInstance.Actor;
                if (actor != null)
                {
                    actor.BuffManager.UnpauseBuff(Sims3.Gameplay.ActorSystems.BuffNames.SellOut);
                }

                mInstance.Professor = null;
            }
		}

		/// <summary>
		/// Runs an Energy commodity update while this tone is current.
		/// </summary>
		public class SleepInClassTone : AcademicCourse.AcademicCourseTone
		{
			protected SleepInClassTone() { }
			public SleepInClassTone(string localizedNameKey, string localizedDescriptionKey, float multiplier)
				: base(localizedNameKey, localizedDescriptionKey, multiplier)
			{ }

			public override void Begin(InteractionInstance interactionInstance)
			{
				base.Begin(interactionInstance);
				interactionInstance.BeginCommodityUpdate(CommodityKind.Energy, 1f);
			}

			public override void End(InteractionInstance interactionInstance, Sims3.Gameplay.Interactions.Tone newTone)
			{
				base.End(interactionInstance, newTone);
				interactionInstance.EndCommodityUpdate(CommodityKind.Energy, true);
			}
		}

		public class TextChatTone : AcademicCourse.AcademicCourseTone
		{
			public TextChatTone()
            { }
			public TextChatTone(string localizedNameKey, string localizedDescriptionKey, float multiplier)
				: base(localizedNameKey, localizedDescriptionKey, multiplier)
			{ }

			public override void Begin(InteractionInstance interactionInstance)
			{
				base.Begin(interactionInstance);
				// Makes sure the Sim has the SocialNetworking skill before its skill commodity
				// update begins.
				interactionInstance.InstanceActor.SkillManager.AddElement(SkillNames.SocialNetworking);
				interactionInstance.BeginCommodityUpdate(CommodityKind.SkillSocialNetworking, 1.0f);
				interactionInstance.BeginCommodityUpdate(CommodityKind.Social, 1.0f);
			}

			public override void End(InteractionInstance interactionInstance, Sims3.Gameplay.Interactions.Tone newTone)
			{
				base.End(interactionInstance, newTone);
				interactionInstance.EndCommodityUpdate(CommodityKind.SkillSocialNetworking, true);
				interactionInstance.EndCommodityUpdate(CommodityKind.Social, true);
			}
		}

		/// <summary>
		/// Raises liking with fellow students over time and periodically introduces the Sim to a
		/// stranger studying the same degree. One instance serves all Sims, so per-interaction
		/// timing is kept in mLastTimes.
		/// </summary>
		public class SocializeTone : AcademicCourse.AcademicCourseTone
		{
			/// <summary>
			/// Per hour, split evenly: with 4 qualifying relationships and 30 elapsed minutes, each
			/// gains 5 / 4 × 30 / 60 = 0.625.
			/// </summary>
			[Tunable]
			[TunableComment("Amount of LTR points gained per hour in relationships with other students. Note: this value is spread across all current student relationships")]
			public static float kStudentLTRPoints = 5.0f;

			public SocializeTone()
            { }

            public SocializeTone(string localizedNameKey, string localizedDescriptionKey, float multiplier)
				: base(localizedNameKey, localizedDescriptionKey, multiplier)
			{ }

			/// <summary>
			/// Last update time per interaction, added in Begin and removed in End.
			/// </summary>
			private Dictionary<InteractionInstance, DateAndTime> mLastTimes = new Dictionary<InteractionInstance, DateAndTime>();

			public override void Begin(InteractionInstance interactionInstance)
			{
				mLastTimes[interactionInstance] = SimClock.CurrentTime();
				interactionInstance.BeginCommodityUpdate(CommodityKind.Social, 1.0f);
			}

			public override void End(InteractionInstance interactionInstance, Sims3.Gameplay.Interactions.Tone newTone)
			{
				mLastTimes.Remove(interactionInstance);
				interactionInstance.EndCommodityUpdate(CommodityKind.Social, true);
			}

			public override void Update(InteractionInstance interactionInstance)
			{
				base.Update(interactionInstance);
				DateAndTime lastTime;
				// Without a stored time, the elapsed time counts as zero for this update.
				if (!mLastTimes.TryGetValue(interactionInstance, out lastTime))
				{
					lastTime = SimClock.CurrentTime();
				}
				float mElapsed = SimClock.ConvertFromTicks((SimClock.CurrentTime() - lastTime).Ticks, TimeUnit.Minutes);
				mLastTimes[interactionInstance] = SimClock.CurrentTime();

				Sim sim = interactionInstance.InstanceActor;
                // Counts down toward the next introduction; once it reaches zero below, a
                // classmate is met and a random delay is added.
                sim.OccupationAsAcademicCareer.CoworkerMeetTime -= mElapsed;

				List<Relationship> relationshipList = new List<Relationship>();
				foreach (Relationship relation in Relationship.GetRelationships(sim.SimDescription))
				{
					Sim otherSim = relation.GetOtherSim(sim);
					// Only Sims with an academic career who are not professors count; the list is
					// rebuilt on every update.
					if (otherSim != null && otherSim.OccupationAsAcademicCareer != null && otherSim.OccupationAsAcademicCareer.IsProfessor == false)
					{
						relationshipList.Add(relation);
					}
				}

				if (relationshipList.Count > 0)
				{
					float mLTRPoints = (kStudentLTRPoints / relationshipList.Count) * (mElapsed / 60);
					foreach (Relationship relationship in relationshipList)
					{
						relationship.LTR.UpdateLiking(mLTRPoints);
					}
				}

                if (sim.OccupationAsAcademicCareer.CoworkerMeetTime <= 0.0f)
                {
                    List<SimDescription> classmateList = new List<SimDescription>();
                    foreach (ulong studentSimId in AcademicCareer.sAcademicSims)
                    {
                        SimDescription studentSimDesc = SimDescription.Find(studentSimId);
                        // Candidates are strangers from other households enrolled in the same
                        // degree.
                        if (studentSimDesc.Household != interactionInstance.InstanceActor.Household && Relationship.AreStrangers(studentSimDesc, interactionInstance.InstanceActor.SimDescription) && studentSimDesc.OccupationAsAcademicCareer != null
                             && (studentSimDesc.OccupationAsAcademicCareer.DegreeInformation != null && studentSimDesc.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName == sim.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName))
                        {
                            classmateList.Add(studentSimDesc);
                        }
                    }

                    SimDescription classmate = null;
                    if (classmateList.Count > 0)
                    {
                        classmate = RandomUtil.GetRandomObjectFromList(classmateList);
                        if (classmate != null)
                        {
                            Relationship rel = sim.GetRelationship(classmate, true);
                            rel.UpdateKnown();
                            rel.InformationAbout(classmate).CareerKnown = true;
                        }
                    }
                    // The next introduction comes after a random delay between MeetCoworkersTone's
                    // minimum and maximum minutes, added to whatever overshoot is left.
                    sim.OccupationAsAcademicCareer.CoworkerMeetTime += RandomUtil.GetFloat(MeetCoworkersTone.kMinMinutesToMeetCoworker, MeetCoworkersTone.kMaxMinutesToMeetCoworker);
                    // Zero or one candidate means no one is left to meet after this, so the Sim is
                    // told all classmates are met and the tone is dropped. With one candidate,
                    // that classmate is still met above.
                    if (classmateList.Count <= 1)
                    {
                        string key = "Gameplay/Careers/MeetCoworkersTone:MetAllClassmatesText";
                        sim.OccupationAsAcademicCareer.ShowOccupationTNS(Localization.LocalizeString(sim.IsFemale, key, new object[] { sim }));
                        interactionInstance.CurrentTone = null;
                    }
                    else if (classmate != null)
                    {
                        string param = "Gameplay/Careers/MeetCoworkersTone:MeetClassmateText";
                        sim.OccupationAsAcademicCareer.ShowOccupationTNS(Localization.LocalizeString(sim.IsFemale, param, new object[] { sim, classmate }));
                    }
                }
			}
		}
		#endregion // AcademicCourseTones

		/// <summary>
		/// Career map tag whose hover text shows the course's class or test name.
		/// </summary>
		public class AcademicCourseMapTag : ActiveCareerMapTag
		{
			protected AcademicCourseMapTag() { }
			public AcademicCourseMapTag(Sim owner, Job activeCareerJob)
				: base(owner, activeCareerJob)
			{ }

			/// <summary>
			/// Falls back to the base text when the tag's job is not a course.
			/// </summary>
			public override string HoverText
			{
				get
				{
					AcademicCourse course = mJob as AcademicCourse;
					if (course != null)
					{
						return course.JobInteractionName;
					}
					return base.HoverText;
				}
			}
		}
    }
}
