/*
 * Runs boarding school for child and teen Sims. Each school's settings come from the
 * BoardingSchool XML table and go into a static dictionary keyed by school type, and every flow
 * looks its school up there. SchedulePickUp charges the fee and puts a BoardingSchoolInfo on the
 * student's SimDescription, which schedules a pickup for the next day. Once SetUpSchoolAlarm is
 * called, it stores the student's inventory and starts a daily alarm that swaps traits and grants
 * or raises skills, and the record logs those changes. Removal and graduation both end in
 * RemoveCommon, which brings the Sim back, shows a report card, clears the record and sends the
 * Sim home. Nested phone call classes let an enrolled student ring home.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using static Sims3.Gameplay.Objects.Urnstone;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.ChildAndTeenUpdates
{
    [Persistable]
    public class BoardingSchool
	{
		/// <summary>
		/// None is the first value, so a new BoardingSchoolInfo starts out as not enrolled.
		/// IsEnrolled, DidSimGraduate and the graduated fields all use None to mean no school. The
		/// data constructor parses the GUID column into this enum by name.
		/// </summary>
		public enum BoardingSchoolTypes
		{
			None,
			Prep,
			Military,
			Art,
			Hippy,
			Sports
		}

		/// <summary>
		/// RemoveCommon branches on this. Removed only shows the report card. Graduated can also
		/// offer re-enrollment to a teen or hand graduation rewards to a young adult.
		/// </summary>
		public enum RemovalReasons
		{
			Graduated,
			Removed
		}
        /// <summary>
        /// Actor is the enrolled student placing the call and Target is the Sim being rung. Each
        /// subclass's OnAnswered looks up the school by Actor's current school type and does
        /// nothing when that type has no row, for example once the student is no longer enrolled.
        /// </summary>
        public abstract class PhoneCallBoardingSchool : PhoneCall
        {
            public SimDescription Actor;

            public Sim Target;

            public override Sim TargetSim
            {
                get
                {
                    return Target;
                }
            }
            public PhoneCallBoardingSchool()
            {
            }
			public PhoneCallBoardingSchool(Sim target, SimDescription actor)
			{
				Actor = actor;
				Target = target;
			}

			public override PhoneCall.AnswerType GetAnswerType()
			{
				return PhoneCall.AnswerType.Chat;
			}
		}
        public class PhoneCallBoardingSchoolFlavor : PhoneCallBoardingSchool
        {
            public PhoneCallBoardingSchoolFlavor()
            {
            }
			public PhoneCallBoardingSchoolFlavor(Sim target, SimDescription actor)
				: base(target, actor)
			{
			}

			/// <summary>
			/// Shows a gendered notification built from the school's flavor key, with the student
			/// and the callee as tokens. It changes no money or relationship.
			/// </summary>
			protected override void OnAnswered()
			{
				BoardingSchoolData boardingSchoolData;

				if (BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(Actor.BoardingSchool.CurrentSchoolType, out boardingSchoolData))
				{
					string localizedString = Localization.LocalizeGenderString(boardingSchoolData.PhoneCallFlavorTNSKey, new object[] { Actor, TargetSim });
					TargetSim.ShowTNSAndPlayStingIfSelectable(localizedString, StyledNotification.NotificationStyle.kGameMessagePositive, Actor, null, string.Empty);
				}
			}
		}
        public class PhoneCallBoardingSchoolHomesick : PhoneCallBoardingSchool
        {
            public PhoneCallBoardingSchoolHomesick()
            {
            }
			public PhoneCallBoardingSchoolHomesick(Sim target, SimDescription actor)
				: base(target, actor)
			{
			}

			protected override void OnAnswered()
			{
				BoardingSchoolData boardingSchoolData;

				if (BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(Actor.BoardingSchool.CurrentSchoolType, out boardingSchoolData))
				{
					string yesText = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/EnrollmentConfirmation:YesText", new object[0]);
					string noText = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/EnrollmentConfirmation:NoText", new object[0]);
					string caption = Localization.LocalizeGenderString(boardingSchoolData.PhoneCallHomesickKey, new object[] { Actor, Target });
					// Yes brings the student home through Remove, with the callee as the removing
					// Sim and no second confirmation. No lowers the callee's liking in the
					// callee–student relationship by kLTRChangeHomesickDenied.
					if (TwoButtonDialog.Show(caption, yesText, noText))
					{
						BoardingSchool.Remove(Target, Actor, RemovalReasons.Removed, false);
					}
					else
					{
						Relationship relationship = Relationship.Get(Target.SimDescription, Actor, true);
						relationship.LTR.UpdateLiking((float)kLTRChangeHomesickDenied);
					}
				}
			}
		}
        public class PhoneCallBoardingSchoolNeedMoney : PhoneCallBoardingSchool
        {
            public PhoneCallBoardingSchoolNeedMoney()
            {
            }
			public PhoneCallBoardingSchoolNeedMoney(Sim target, SimDescription actor) : base(target, actor)
			{
			}

			protected override void OnAnswered()
			{
				BoardingSchoolData boardingSchoolData;

				if (BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(Actor.BoardingSchool.CurrentSchoolType, out boardingSchoolData))
				{
					// The requested sum is drawn from the row's NeedMoneyRange. It is 100 to 500
					// when that column failed to parse.
					int moneyAmount = RandomUtil.GetInt(boardingSchoolData.PhoneCallNeedMoneyMin, boardingSchoolData.PhoneCallNeedMoneyMax);
					bool paid = false;
					Relationship relationship = Relationship.Get(Target.SimDescription, Actor, true);
					string yesText = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/EnrollmentConfirmation:YesText", new object[0]);
					string noText = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/EnrollmentConfirmation:NoText", new object[0]);
					string caption = Localization.LocalizeGenderString(boardingSchoolData.PhoneCallNeedMoneyKey, new object[] { Actor, Target, moneyAmount });
					// Liking rises only when the player says yes and the household can cover the
					// sum. A yes without enough funds is handled like a refusal: asked for 300
					// with 200 in funds, nothing is paid and kLTRChangeNeedMoneyDenied (-10) is
					// applied.
					if (TwoButtonDialog.Show(caption, yesText, noText))
					{
						if (Target.FamilyFunds >= moneyAmount)
						{
							Target.ModifyFunds(-moneyAmount);
							paid = true;
							relationship.LTR.UpdateLiking((float)kLTRChangeNeedMoneyAccepted);
						}
					}
					if (!paid)
					{
						relationship.LTR.UpdateLiking((float)kLTRChangeNeedMoneyDenied);
					}
				}
			}
		}
        public class PhoneCallBoardingSchoolReward : PhoneCallBoardingSchool
        {
            public PhoneCallBoardingSchoolReward()
            {
            }
			public PhoneCallBoardingSchoolReward(Sim target, SimDescription actor)
				: base(target, actor)
			{
			}

			protected override void OnAnswered()
			{
				BoardingSchoolData boardingSchoolData;

				if (BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(Actor.BoardingSchool.CurrentSchoolType, out boardingSchoolData))
				{
					// The reward needs no answer from the player. A random sum from the reward
					// range is named in the notification and then added to the callee's household
					// funds.
					int moneyAmount = RandomUtil.GetInt(boardingSchoolData.PhoneCallRewardMin, boardingSchoolData.PhoneCallRewardMax);
					string localizedString = Localization.LocalizeGenderString(boardingSchoolData.PhoneCallRewardTNSKey, new object[] { Actor, TargetSim, moneyAmount });
					TargetSim.ShowTNSIfSelectable(localizedString, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, TargetSim.ObjectId);
					TargetSim.ModifyFunds(moneyAmount);
				}
			}
		}

        /// <summary>
        /// GetWeightToPlaceBoardingSchoolCall returns one of these two values as they are, so both
        /// entries must exist. The only test is whether the student's genealogy is among the
        /// callee's genealogy children.
        /// </summary>
        [Tunable, TunableComment("Weights to place call. Index 0: Sims with parental relationship (child calling parent). Index 1: Sims without parental relationship (child calling sibling). Positive float array.")]
		private static float[] kWeightsToPlaceCall = new float[]
		{
			70f,
			30f
		};
        /// <summary>
        /// PlaceBoardingSchoolPhoneCall reads these entries as rising cumulative thresholds on a
        /// roll from 0 to 100. With 15, 35 and 45, a roll of 10 gives a need-money call (or
        /// flavor), 30 gives homesick, 40 gives reward, and anything above 45 gives flavor. Each
        /// band is only reachable while the values stay in ascending order.
        /// </summary>
        [Tunable, TunableComment("Need Money, Homesick, Reward")]
		private static int[] kPhoneCallChances = new int[]
		{
			15,
			35,
			45
		};
        /// <summary>
        /// These three liking deltas are cast to float and passed to LTR.UpdateLiking on the
        /// relationship between the callee and the student. Negative values lower liking.
        /// </summary>
        [Tunable, TunableComment("The LTR change when a homesick call is denied.")]
		private static int kLTRChangeHomesickDenied = -10;
        [Tunable, TunableComment("The LTR change when a need money call is denied.")]
		private static int kLTRChangeNeedMoneyDenied = -10;
        [Tunable, TunableComment("The LTR change when a need money call is accepted.")]
		private static int kLTRChangeNeedMoneyAccepted = 10;
        /// <summary>
        /// One read-only row of settings per school type. Instances are not saved with the game and
        /// come only from ParseBoardingSchoolData.
        /// </summary>
        [Persistable(false)]
		public class BoardingSchoolData
		{
			/// <summary>
			/// Filled by ParseBoardingSchoolData. Every other method reads it through TryGetValue,
			/// so a school type without a row makes those flows return without acting.
			/// </summary>
			public static PairedListDictionary<BoardingSchoolTypes, BoardingSchoolData> sBoardingSchoolDataList;

			public readonly BoardingSchoolTypes SchoolType;

			/// <summary>
			/// Parsed from the same GUID column as SchoolType, so a row's GUID text is read both as
			/// a school type and as an alma mater.
			/// </summary>
			public readonly AlmaMater AlmaMaterType;

			/// <summary>
			/// Each text field holds a full localization key: the column value appended to the
			/// shared BoardingSchool prefix. The key is resolved only when a dialog or notification
			/// is shown.
			/// </summary>
			public readonly string SchoolNameKey;

			public readonly int Cost;

			/// <summary>
			/// SchoolTraits feeds the daily trait swap, GetRandomBoardingSchoolTrait and
			/// SetAlmaMaterBasedOnTraits.
			/// </summary>
			public readonly List<TraitNames> SchoolTraits;

			/// <summary>
			/// OffensiveTraits are the traits the daily update may take away. Owning one also turns
			/// a low call roll into a need-money call.
			/// </summary>
			public readonly List<TraitNames> OffensiveTraits;

			/// <summary>
			/// The Child/Teen pairs of caps are chosen by descOfStudent.Child, so any student who
			/// is not a child uses the Teen values.
			/// </summary>
			public readonly int MaxTraitsReplacedChild;

			public readonly int MaxTraitsReplacedTeen;

			public readonly List<SkillNames> LearnableSkills;

			public readonly int MaxSkillsAcquiredChild;

			public readonly int MaxSkillsAcquiredTeen;

			public readonly int MaxSkillLevelChild;

			public readonly int MaxSkillLevelTeen;

			/// <summary>
			/// Used only by UpdateAcquireOccupationParameters, for Sims whose GraduatedHigh is this
			/// school.
			/// </summary>
			public readonly List<OccupationNames> RecommendedOccupations;

			/// <summary>
			/// A career level number looked up in each branch's level dictionary of a recommended
			/// career.
			/// </summary>
			public readonly int RecommendedOccupationsStartLevel;

			public readonly CarNpcManager.NpcCars CarType;

			public readonly Origin SchoolBuffOrigin;

			public readonly string ConfirmationDialogKey;

			public readonly string ContinueEnrollmentDialogKey;

			public readonly string EnrollmentTNSKey;

			public readonly string HighSchoolGradDialogKey;

			public readonly string RemovalDialogKey;

			public readonly string PhoneCallFlavorTNSKey;

			public readonly string PhoneCallHomesickKey;

			public readonly string PhoneCallNeedMoneyKey;

			public readonly int PhoneCallNeedMoneyMin;

			public readonly int PhoneCallNeedMoneyMax;

			public readonly string PhoneCallRewardTNSKey;

			public readonly int PhoneCallRewardMin;

			public readonly int PhoneCallRewardMax;

			public readonly string TNSIconName;

			public readonly string CareerPanelIconName;

			public readonly string CareerPanelTextKey;

			public readonly string GraduationUniform;

			public readonly string GraduationSting;

			public BoardingSchoolData(XmlDbRow myRow)
			{
				// The second GetEnum argument is the fallback when the column does not parse. A
				// row with an unparsable GUID becomes an Art school with an Unknown alma mater.
				SchoolType = myRow.GetEnum<BoardingSchoolTypes>("GUID", BoardingSchoolTypes.Art);
				AlmaMaterType = myRow.GetEnum<AlmaMater>("GUID", AlmaMater.Unknown);
				SchoolNameKey = "Gameplay/Excel/BoardingSchool/BoardingSchool:" + myRow.GetString("Name");
				Cost = myRow.GetInt("Cost");
				ParserFunctions.TryParseCommaSeparatedList<TraitNames>(myRow.GetString("SchoolTraits"), out SchoolTraits, TraitNames.Ambitious);
				ParserFunctions.TryParseCommaSeparatedList<TraitNames>(myRow.GetString("OffensiveTraits"), out OffensiveTraits, TraitNames.Slob);
				MaxTraitsReplacedChild = myRow.GetInt("MaxTraitsReplacedChild");
				MaxTraitsReplacedTeen = myRow.GetInt("MaxTraitsReplacedTeen");
				ParserFunctions.TryParseCommaSeparatedList<SkillNames>(myRow.GetString("LearnableSkills"), out LearnableSkills, SkillNames.None);
				MaxSkillsAcquiredChild = myRow.GetInt("MaxSkillsLearnedChild");
				MaxSkillsAcquiredTeen = myRow.GetInt("MaxSkillsLearnedTeen");
				MaxSkillLevelChild = myRow.GetInt("MaxSkillLevelChild");
				MaxSkillLevelTeen = myRow.GetInt("MaxSkillLevelTeen");
				ParserFunctions.TryParseCommaSeparatedList<OccupationNames>(myRow.GetString("RecommendedOccupations"), out RecommendedOccupations, OccupationNames.Political);
				RecommendedOccupationsStartLevel = myRow.GetInt("RecommendedOccupationsStartLevel");
				CarType = myRow.GetEnum<CarNpcManager.NpcCars>("CarType", CarNpcManager.NpcCars.CarSedan);
				SchoolBuffOrigin = myRow.GetEnum<Origin>("BuffOrigin", Origin.None);
				ConfirmationDialogKey = "Gameplay/Excel/BoardingSchool/BoardingSchool:" + myRow.GetString("ConfirmationText");
				ContinueEnrollmentDialogKey = "Gameplay/Excel/BoardingSchool/BoardingSchool:" + myRow.GetString("ContinueEnrollmentText");
				EnrollmentTNSKey = "Gameplay/Excel/BoardingSchool/BoardingSchool:" + myRow.GetString("EnrollmentTNS");
				HighSchoolGradDialogKey = "Gameplay/Excel/BoardingSchool/BoardingSchool:" + myRow.GetString("HighSchoolGraduationText");
				RemovalDialogKey = "Gameplay/Excel/BoardingSchool/BoardingSchool:" + myRow.GetString("RemovalConfirmationText");
				PhoneCallFlavorTNSKey = "Gameplay/Excel/BoardingSchool/BoardingSchool:" + myRow.GetString("PhoneCallFlavorTNS");
				PhoneCallHomesickKey = "Gameplay/Excel/BoardingSchool/BoardingSchool:" + myRow.GetString("PhoneCallHomesickTNS");
				PhoneCallNeedMoneyKey = "Gameplay/Excel/BoardingSchool/BoardingSchool:" + myRow.GetString("PhoneCallNeedMoneyTNS");
				List<int> list;
				// The first two integers of the column become min and max, and they go straight
				// into RandomUtil.GetInt. When parsing fails, both ranges default to 100 to 500.
				if (ParserFunctions.ParseCommaSeperatedInt(myRow["NeedMoneyRange"], out list))
				{
					PhoneCallNeedMoneyMin = list[0];
					PhoneCallNeedMoneyMax = list[1];
				}
				else
				{
					PhoneCallNeedMoneyMin = 100;
					PhoneCallNeedMoneyMax = 500;
				}
				PhoneCallRewardTNSKey = "Gameplay/Excel/BoardingSchool/BoardingSchool:" + myRow.GetString("PhoneCallRewardTNS");
				if (ParserFunctions.ParseCommaSeperatedInt(myRow["RewardMoneyRange"], out list))
				{
					PhoneCallRewardMin = list[0];
					PhoneCallRewardMax = list[1];
				}
				else
				{
					PhoneCallRewardMin = 100;
					PhoneCallRewardMax = 500;
				}
				TNSIconName = myRow.GetString("TNSIconName");
				CareerPanelIconName = myRow.GetString("CareerPanelIconName");
				CareerPanelTextKey = "Gameplay/Excel/BoardingSchool/BoardingSchool:" + myRow.GetString("CareerPanelText");
				GraduationUniform = myRow.GetString("GraduationUniform");
				GraduationSting = myRow.GetString("GraduationSting");
			}

			/// <summary>
			/// Returns early, before replacing sBoardingSchoolDataList, when the data or the
			/// BoardingSchool table is missing, so any earlier dictionary stays as it was.
			/// Otherwise each call builds a fresh dictionary with one entry per row, keyed by
			/// SchoolType.
			/// </summary>
			public static void ParseBoardingSchoolData()
			{
				XmlDbData xmlDbData = XmlDbData.ReadData("BoardingSchool");
				if (xmlDbData == null)
				{
					return;
				}
				XmlDbTable xmlDbTable;
				xmlDbData.Tables.TryGetValue("BoardingSchool", out xmlDbTable);
				if (xmlDbTable == null)
				{
					return;
				}
				sBoardingSchoolDataList = new PairedListDictionary<BoardingSchoolTypes, BoardingSchoolData>();
				foreach (XmlDbRow myRow in xmlDbTable.Rows)
				{
					BoardingSchoolData boardingSchoolData = new BoardingSchoolData(myRow);
					sBoardingSchoolDataList.Add(boardingSchoolData.SchoolType, boardingSchoolData);
				}
			}
		}
		/// <summary>
		/// The per-student record stored on SimDescription.BoardingSchool and saved with the game.
		/// It holds the current school, the alarm driving the stay, the trait and skill changes for
		/// the report card, graduation results and the stored inventory.
		/// </summary>
		[Persistable]
		public class BoardingSchoolInfo
		{
			/// <summary>
			/// Used both to schedule the pickup alarm and, rounded to the nearest half hour, as the
			/// time shown in the enrollment notification.
			/// </summary>
			[Tunable, TunableComment("The hour of the day the car will come to pick up a Sim going to boarding school.  This will happen the following day at the specified time.")]
			private static float kPickupTime = 9f;

			[Tunable, TunableComment("Range: 0 to 23.  Description:  The hour of the day the daily boarding school alarm will fire.  This is when the daily chances for traits and skill will happen.")]
			private static int kDailyAlarmTriggerTime = 9;

			/// <summary>
			/// This and the next two values are percentages passed to RandomUtil.RandomChance. Each
			/// daily alarm rolls them independently, so one day can bring a trait swap, a new skill
			/// and a skill improvement together.
			/// </summary>
			[Tunable, TunableComment("Range: 0 to 100.  Description:  The daily chance the Sim will lose a 'negative' trait and have it replaced with a school specific trait.")]
			private static int kDailyChanceTraitChange = 20;

			[Tunable, TunableComment("Range: 0 to 100.  Description:  The daily chance the Sim will acquire a school specific skill.")]
			private static int kDailyChanceAcquireSkill = 25;

			[Tunable, TunableComment("Range: 0 to 100.  Description:  The daily chance the Sim will improve a random school specific skill.")]
			private static int kDailyChanceImproveSkill = 40;

			/// <summary>
			/// Holds the one-shot pickup alarm from the enrolling constructor, then the daily alarm
			/// set by SetUpSchoolAlarm. OnRemovedFromSchool removes whichever handle is stored.
			/// </summary>
			private AlarmHandle mBoardingSchoolAlarm = AlarmHandle.kInvalidHandle;

			/// <summary>
			/// Looked up through SimDescription.Find each time it is needed, and each method
			/// returns without acting when the description is not found.
			/// </summary>
			public ulong StudentID;

			public BoardingSchoolTypes CurrentSchoolType;

			private bool mHasBeenRemoved;

			/// <summary>
			/// These lists are created on first use, and null means nothing has been recorded.
			/// Their counts cap further daily changes, and OnRemovedFromSchool clears all three.
			/// </summary>
			private List<TraitNames> mTraitsLost;

			private List<TraitNames> mTraitsGained;

			private List<SkillNames> mSkillsGained;

			/// <summary>
			/// Both fields stay None until a graduation or SetGraduatedSchoolType writes them.
			/// OnRemovedFromSchool does not clear them, so they outlast the enrollment.
			/// </summary>
			protected BoardingSchoolTypes mGraduatedElementary;

			protected BoardingSchoolTypes mGraduatedHigh;

			/// <summary>
			/// Kept so Graduate can destroy the one-shot after it has run.
			/// </summary>
			private OneShotFunction mGraduationOneShot;

			public bool CanBeRemoved
			{
				get
				{
					return !mHasBeenRemoved;
				}
			}
			public bool IsEnrolled
			{
				get
				{
					return CurrentSchoolType != BoardingSchoolTypes.None;
				}
			}
			public BoardingSchoolTypes GraduatedElementary
			{
				get
				{
					return mGraduatedElementary;
				}
			}
			public BoardingSchoolTypes GraduatedHigh
			{
				get
				{
					return mGraduatedHigh;
				}
			}

			/// <summary>
			/// RemoveCommon sets this to true just before sending the returning Sim home and sets
			/// it back to false if that trip cannot start.
			/// </summary>
			public bool CanTemporarilyUseCab;

			/// <summary>
			/// The inventory taken from the Sim by RemoveInventoryItems. It is null when nothing is
			/// stored.
			/// </summary>
			private List<InventoryItem> mInventoryItems;
			private BoardingSchoolInfo()
			{
			}
			/// <summary>
			/// Records only the student ID. CurrentSchoolType stays None and no alarm is set.
			/// SetAlmaMaterBasedOnTraits uses this to hold a graduation record without an
			/// enrollment.
			/// </summary>
			public BoardingSchoolInfo(SimDescription student, BoardingSchoolTypes schoolType)
			{
				StudentID = student.SimDescriptionId;
			}
			/// <summary>
			/// With school data, this enrolls the student: it sets the school type, schedules the
			/// pickup alarm and notifies the player if the Sim is in the world. A null bsd leaves a
			/// record with only the ID.
			/// </summary>
			public BoardingSchoolInfo(SimDescription student, BoardingSchoolData bsd)
			{
				StudentID = student.SimDescriptionId;
				if (bsd != null)
				{
					CurrentSchoolType = bsd.SchoolType;
					// The alarm must fire on the following day. At 07:00, HoursUntil(9) is 2 and
					// the added 24 gives 26 hours, which skips today's 09:00. At 15:00 the 09:00
					// mark has already passed, so HoursUntil alone reaches the next morning.
					float hoursTillTripHome = (SimClock.CurrentTime().Hour < kPickupTime) ? (SimClock.HoursUntil(kPickupTime) + 24f) : SimClock.HoursUntil(kPickupTime);
					mBoardingSchoolAlarm = AlarmManager.Global.AddAlarm(hoursTillTripHome, TimeUnit.Hours, new AlarmTimerCallback(AlarmCallBackPickUp), "Boarding School Alarm: " + student.FullName, AlarmType.AlwaysPersisted, student);
					Sim createdSim = student.CreatedSim;
					if (createdSim != null)
					{
						// The message names the day after today and the pickup hour, which matches
						// the delay computed above.
						string localizedString = Localization.LocalizeGenderString(bsd.EnrollmentTNSKey, new object[]
						{
							student,
							student,
							SimClockUtils.GetDayAsText(SimClock.DayAfter(SimClock.CurrentDayOfWeek)),
							SimClockUtils.GetTextNearestHalfHour(kPickupTime)
						});
						createdSim.ShowTNSIfSelectable(localizedString, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, createdSim.ObjectId);
					}
				}
			}
			/// <summary>
			/// Each recorder creates its list lazily and appends the name. No duplicate check is
			/// made here.
			/// </summary>
			public void AddTraitGained(TraitNames trait)
			{
				if (mTraitsGained == null)
				{
					mTraitsGained = new List<TraitNames>();
				}
				mTraitsGained.Add(trait);
			}
			private void AddTraitLost(TraitNames trait)
			{
				if (mTraitsLost == null)
				{
					mTraitsLost = new List<TraitNames>();
				}
				mTraitsLost.Add(trait);
			}
			private void AddSkillLearned(SkillNames skill)
			{
				if (mSkillsGained == null)
				{
					mSkillsGained = new List<SkillNames>();
				}
				mSkillsGained.Add(skill);
			}
			/// <summary>
			/// Does nothing if the student's description is gone. Otherwise it takes the Sim's
			/// inventory into storage, starts an always-persisted alarm every day at
			/// kDailyAlarmTriggerTime, and tells the HUD that this Sim's current world changed.
			/// </summary>
			public void SetUpSchoolAlarm()
			{
				SimDescription simDescription = SimDescription.Find(StudentID);
				if (simDescription != null)
				{
					RemoveInventoryItems();
					mBoardingSchoolAlarm = AlarmManager.Global.AddAlarmDay((float)kDailyAlarmTriggerTime, DaysOfTheWeek.All, new AlarmTimerCallback(AlarmCallbackSchoolUpdates), "Boarding School Alarm: " + simDescription.FullName, AlarmType.AlwaysPersisted, simDescription);
					(Responder.Instance.HudModel as HudModel).OnSimCurrentWorldChanged(false, simDescription);
				}
			}
			/// <summary>
			/// The pickup alarm starts a BoardingSchoolPickUpSituation at the Sim's home lot. If
			/// the school type has no row or the Sim is not instantiated, nothing happens, and this
			/// method does not reschedule.
			/// </summary>
			private void AlarmCallBackPickUp()
			{
				BoardingSchoolData boardingSchoolData;

				if (BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(CurrentSchoolType, out boardingSchoolData))
				{
					SimDescription simDescription = SimDescription.Find(StudentID);
					if (simDescription != null)
					{
						Sim createdSim = simDescription.CreatedSim;
						if (createdSim != null)
						{
							BoardingSchoolPickUpSituation.Create(createdSim.LotHome, createdSim, boardingSchoolData);
						}
					}
				}
			}
			private void AlarmCallbackSchoolUpdates()
			{
				BoardingSchoolData boardingSchoolData = null;
				SimDescription descOfStudent = SimDescription.Find(StudentID);
				if (descOfStudent != null && BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(CurrentSchoolType, out boardingSchoolData))
				{
					// Collects the school's offensive traits the student actually owns. Only these
					// can be swapped away.
					List<TraitNames> ownedOffensiveTraits = new List<TraitNames>();
					using (List<TraitNames>.Enumerator enumerator = boardingSchoolData.OffensiveTraits.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							if (descOfStudent.HasTrait((ulong)enumerator.Current))
							{
								ownedOffensiveTraits.Add(enumerator.Current);
							}
						}
					}
					// A trait swap is attempted only while fewer swaps are recorded than the age
					// cap allows. With a teen cap of 2, two recorded swaps stop all later swaps.
					// With a cap of 0 there are none at all.
					int maxTraitsReplaced = descOfStudent.Child ? boardingSchoolData.MaxTraitsReplacedChild : boardingSchoolData.MaxTraitsReplacedTeen;
					if ((mTraitsGained == null || mTraitsGained.Count < maxTraitsReplaced) && RandomUtil.RandomChance(kDailyChanceTraitChange))
					{
						// Works on a copy of SchoolTraits so traits can be removed from it while
						// the original list is enumerated.
						List<TraitNames> addableTraits = new List<TraitNames>(boardingSchoolData.SchoolTraits);
						using (List<TraitNames>.Enumerator schoolTraitEnumerator = boardingSchoolData.SchoolTraits.GetEnumerator())
						{
							while (schoolTraitEnumerator.MoveNext())
							{
								TraitNames current = schoolTraitEnumerator.Current;
								if (!descOfStudent.TraitManager.CanAddTrait((ulong)current))
								{
									addableTraits.Remove(current);
								}
							}
						}
						// A swap needs both a trait the student may still gain and an offensive
						// trait to lose. Without either, the roll is spent with no change.
						if (addableTraits.Count > 0 && ownedOffensiveTraits.Count > 0)
						{
							TraitNames traitLost = RandomUtil.GetRandomObjectFromList<TraitNames>(ownedOffensiveTraits);
							// The lost trait is removed first. If the new trait then fails to add,
							// the lost one is put back and neither list records the attempt.
							descOfStudent.TraitManager.RemoveElement(traitLost);
							TraitNames traitGained = RandomUtil.GetRandomObjectFromList<TraitNames>(addableTraits);
							if (descOfStudent.TraitManager.AddElement(traitGained))
							{
								AddTraitGained(traitGained);
								AddTraitLost(traitLost);
							}
							else
							{
								descOfStudent.TraitManager.AddElement(traitLost);
							}
						}
					}
					int maxSkillsAcquired = descOfStudent.Child ? boardingSchoolData.MaxSkillsAcquiredChild : boardingSchoolData.MaxSkillsAcquiredTeen;
					// Skill acquisition is capped the same way, by the count of skills recorded in
					// mSkillsGained.
					if ((mSkillsGained == null || mSkillsGained.Count < maxSkillsAcquired) && RandomUtil.RandomChance(kDailyChanceAcquireSkill))
					{
						List<SkillNames> learnableSkills = new List<SkillNames>(boardingSchoolData.LearnableSkills);
						CASAGSAvailabilityFlags availabilityFlags = descOfStudent.GetCASAGSAvailabilityFlags();
						using (List<SkillNames>.Enumerator skillEnumerator = boardingSchoolData.LearnableSkills.GetEnumerator())
						{
							while (skillEnumerator.MoveNext())
							{
								SkillNames current = skillEnumerator.Current;
								Skill staticSkill = SkillManager.GetStaticSkill(current);
								// A candidate is dropped when the skill is not registered, the
								// student already has it, or its age/species flags share no bit
								// with the student's.
								if (staticSkill == null || descOfStudent.SkillManager.HasElement(current) || (staticSkill.AvailableAgeSpecies & availabilityFlags) == 0)
								{
									learnableSkills.Remove(current);
								}
							}
						}
						if (learnableSkills.Count > 0)
						{
							SkillNames newSkill = RandomUtil.GetRandomObjectFromList<SkillNames>(learnableSkills);
							if (descOfStudent.SkillManager.AddElement(newSkill) != null)
							{
								// Both ForceSkillLevelUp calls pass a level: 1 for a new skill
								// here, and the current level plus one at the improvement step.
								descOfStudent.SkillManager.GetSkill<Skill>(newSkill).ForceSkillLevelUp(1);
								AddSkillLearned(newSkill);
							}
						}
					}
					// Improvement considers every school skill the student owns, including ones
					// owned before enrollment, and needs no recorded count. With a max level of 5,
					// a skill at 5 is excluded and one at 4 can rise to 5.
					if (RandomUtil.RandomChance(kDailyChanceImproveSkill))
					{
						int maxSkillLevel = descOfStudent.Child ? boardingSchoolData.MaxSkillLevelChild : boardingSchoolData.MaxSkillLevelTeen;
						SkillManager skillManager = descOfStudent.SkillManager;
						List<Skill> improvableSkills = new List<Skill>();
						foreach (SkillNames current in boardingSchoolData.LearnableSkills)
						{
							if (skillManager.HasElement(current))
							{
								Skill skill = skillManager.GetSkill<Skill>(current);
								if (skill.SkillLevel < maxSkillLevel)
								{
									improvableSkills.Add(skill);
								}
							}
						}
						if (improvableSkills.Count > 0)
						{
							Skill skillToImprove = RandomUtil.GetRandomObjectFromList<Skill>(improvableSkills);
							skillToImprove.ForceSkillLevelUp(skillToImprove.SkillLevel + 1);
						}
					}
				}
			}
			/// <summary>
			/// Turns each recorded skill into a graduation object created out of the world. Only
			/// guitar, photography, piano, bass guitar and drums map to an object. Other skills, or
			/// no recorded skills, add nothing.
			/// </summary>
			public List<IGameObject> GetGraduationObjects()
			{
				List<IGameObject> list = new List<IGameObject>();
				if (mSkillsGained != null)
				{
					using (List<SkillNames>.Enumerator enumerator = mSkillsGained.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							SkillNames current = enumerator.Current;
							IGameObject gameObject = null;
							switch (current)
							{
							case SkillNames.Guitar:
								gameObject = GlobalFunctions.CreateObjectOutOfWorld("musicalInstrumentGuitar", ProductVersion.EP1);
								break;
							case SkillNames.Photography:
								gameObject = GlobalFunctions.CreateObjectOutOfWorld("CameraExpensive", ProductVersion.EP2);
								break;
							case SkillNames.Piano:
								gameObject = GlobalFunctions.CreateObjectOutOfWorld("PianoKeyboard", ProductVersion.EP6);
								break;
							case SkillNames.BassGuitar:
								gameObject = GlobalFunctions.CreateObjectOutOfWorld("bassUprightTraditional", ProductVersion.EP6);
								break;
							case SkillNames.Drums:
								gameObject = GlobalFunctions.CreateObjectOutOfWorld("drumKitBasic", ProductVersion.EP6);
								break;
							}
							if (gameObject != null)
							{
								list.Add(gameObject);
							}
						}
					}
				}
				return list;
			}
			/// <summary>
			/// Clears the enrollment: stored inventory is returned if possible, the type becomes
			/// None so IsEnrolled is false, the change lists are cleared, and the alarm is removed.
			/// The graduated fields are left as they are. Any report card must be built before this
			/// call because it clears the lists the card reads.
			/// </summary>
			public void OnRemovedFromSchool()
			{
				ReturnInventoryItems();
				CurrentSchoolType = BoardingSchoolTypes.None;
				mTraitsGained = null;
				mTraitsLost = null;
				mSkillsGained = null;
				AlarmManager.Global.RemoveAlarm(mBoardingSchoolAlarm);
				mBoardingSchoolAlarm = AlarmHandle.kInvalidHandle;
			}
			public void SetGraduatedSchoolType(BoardingSchoolTypes schoolType, bool setElementary)
			{
				if (setElementary)
				{
					mGraduatedElementary = schoolType;
					return;
				}
				mGraduatedHigh = schoolType;
			}
			/// <summary>
			/// Builds four lines joined by newlines: a summary naming the school, then traits
			/// gained, traits lost and skills learned. It returns an empty string if the student or
			/// the data is missing.
			/// </summary>
			public string ReportCard(BoardingSchoolData bsd)
			{
				SimDescription simDescription = SimDescription.Find(StudentID);
				if (simDescription == null || bsd == null)
				{
					return string.Empty;
				}
				string summary = Localization.LocalizeGenderString("Gameplay/ChildAndTeenUpdates/BoardingSchool/ReportCard:ReportCardSummary", new object[]
				{
					simDescription,
					simDescription,
					Localization.LocalizeString(bsd.SchoolNameKey, new object[0])
				});
				string traitsGainedLine = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/ReportCard:TraitsGained", new object[0]);
				if (mTraitsGained != null && mTraitsGained.Count != 0)
				{
					string gainedNames = string.Empty;
					foreach (TraitNames current in mTraitsGained)
					{
						Trait traitFromDictionary = TraitManager.GetTraitFromDictionary(current);
						// Names are joined through the localized Separator string, which takes the
						// text so far and the next name. For A, B and C the result is
						// Separator(Separator(A, B), C). An empty list shows the None string
						// instead.
						if (string.IsNullOrEmpty(gainedNames))
						{
							gainedNames = traitFromDictionary.TraitName(simDescription.IsFemale);
						}
						else
						{
							gainedNames = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/ReportCard:Separator", new object[]
							{
								gainedNames,
								traitFromDictionary.TraitName(simDescription.IsFemale)
							});
						}
					}
					traitsGainedLine += gainedNames;
				}
				else
				{
					traitsGainedLine += Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/ReportCard:None", new object[0]);
				}
				string traitsLostLine = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/ReportCard:TraitsLost", new object[0]);
				if (mTraitsLost != null && mTraitsLost.Count != 0)
				{
					string lostNames = string.Empty;
					foreach (TraitNames current in mTraitsLost)
					{
						Trait lostTrait = TraitManager.GetTraitFromDictionary(current);
						if (string.IsNullOrEmpty(lostNames))
						{
							lostNames = lostTrait.TraitName(simDescription.IsFemale);
						}
						else
						{
							lostNames = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/ReportCard:Separator", new object[]
							{
								lostNames,
								lostTrait.TraitName(simDescription.IsFemale)
							});
						}
					}
					traitsLostLine += lostNames;
				}
				else
				{
					traitsLostLine += Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/ReportCard:None", new object[0]);
				}
				string skillsLearnedLine = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/ReportCard:SkillsLearned", new object[0]);
				if (mSkillsGained != null && mSkillsGained.Count != 0)
				{
					string skillNamesText = string.Empty;
					foreach (SkillNames current in mSkillsGained)
					{
						Skill skill = simDescription.SkillManager.GetSkill<Skill>(current);
						// Recorded skills that no longer exist or sit at level 0 are skipped. If
						// every one is skipped, the line ends with its label alone rather than
						// None.
						if (skill != null && skill.SkillLevel != 0)
						{
							if (string.IsNullOrEmpty(skillNamesText))
							{
								skillNamesText = skill.Name;
							}
							else
							{
								skillNamesText = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/ReportCard:Separator", new object[]
								{
									skillNamesText,
									skill.Name
								});
							}
						}
					}
					skillsLearnedLine += skillNamesText;
				}
				else
				{
					skillsLearnedLine += Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/ReportCard:None", new object[0]);
				}
				return summary + "\n" + traitsGainedLine + "\n" + traitsLostLine + "\n" + skillsLearnedLine;
			}
			/// <summary>
			/// Defers graduation by adding a OneShotFunction to the Simulator, so Graduate runs
			/// when the simulator processes it, not during this call.
			/// </summary>
			public void GraduateSim()
			{
				mGraduationOneShot = new OneShotFunction(Graduate);
				Simulator.AddObject(mGraduationOneShot);
			}
			private void Graduate()
			{
				SimDescription simDescription = SimDescription.Find(StudentID);
				BoardingSchoolData boardingSchoolData;
				// CurrentSchoolType is read here, before RemoveCommon resets it to None through
				// OnRemovedFromSchool.
				BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(CurrentSchoolType, out boardingSchoolData);
				if (simDescription != null && boardingSchoolData != null)
				{
					if (simDescription.ChildOrBelow || simDescription.Teen)
					{
						// The student's current age decides which level the graduation counts for:
						// a teen (just aged up from child) records an elementary graduation, anyone
						// older a high-school one.
						mGraduatedElementary = CurrentSchoolType;
					}
					else
					{
						mGraduatedHigh = CurrentSchoolType;
					}
					BoardingSchool.RemoveCommon(simDescription, RemovalReasons.Graduated, boardingSchoolData);
					if (mGraduationOneShot != null)
					{
						mGraduationOneShot.Destroy();
						mGraduationOneShot = null;
					}
				}
			}
			/// <summary>
			/// Stores the instantiated Sim's inventory in a list and takes it off the Sim. When the
			/// Sim is not in the world, nothing is stored and mInventoryItems keeps its previous
			/// value.
			/// </summary>
			public void RemoveInventoryItems()
			{
				SimDescription simDescription = SimDescription.Find(StudentID);
				if (simDescription != null)
				{
					Sim createdSim = simDescription.CreatedSim;
					if (createdSim != null)
					{
						mInventoryItems = createdSim.Inventory.DestroyInventoryAndStoreInList();
					}
				}
			}
			/// <summary>
			/// Returns at once when nothing is stored. Otherwise it clears the Sim's current
			/// inventory before restoring the stored list, and it keeps the list for a later call
			/// if the Sim is not instantiated.
			/// </summary>
			public void ReturnInventoryItems()
			{
				if (mInventoryItems == null)
				{
					return;
				}
				SimDescription simDescription = SimDescription.Find(StudentID);
				if (simDescription != null)
				{
					Sim createdSim = simDescription.CreatedSim;
					if (createdSim != null)
					{
						createdSim.Inventory.DestroyItems();
						createdSim.Inventory.RestoreInventoryFromList(mInventoryItems);
						mInventoryItems = null;
					}
				}
			}
		}
        /// <summary>
        /// A Sim qualifies when it is a child or teen, not already enrolled, and without the
        /// Ensorcelled buff. This returns on the first match, and GetAvailableSims applies the same
        /// filter to build the full list.
        /// </summary>
        public static bool AreSimsAvailable(Household household)
        {
            foreach (Sim sim in household.Sims)
            {
                if ((sim.SimDescription.Child || sim.SimDescription.Teen) && !sim.SimDescription.IsEnrolledInBoardingSchool() && !sim.BuffManager.HasElement(BuffNames.Ensorcelled))
                {
                    return true;
                }
            }
            return false;
        }

        public static List<Sim> GetAvailableSims(Household household)
        {
            List<Sim> list = new List<Sim>();
            foreach (Sim sim in household.Sims)
            {
                if ((sim.SimDescription.Child || sim.SimDescription.Teen) && !sim.SimDescription.IsEnrolledInBoardingSchool() && !sim.BuffManager.HasElement(BuffNames.Ensorcelled))
                {
                    list.Add(sim);
                }
            }
            return list;
        }

        /// <summary>
        /// A Sim is removable only if enrolled and not instantiated, that is, away at school. A Sim
        /// still at home waiting for pickup does not count. GetAvailableSimsForRemoval lists the
        /// same Sims.
        /// </summary>
        public static bool CanSimsBeRemoved(Household household)
        {
            using (IEnumerator<SimDescription> enumerator = household.SimDescriptions.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SimDescription current = enumerator.Current;
                    if (current.IsEnrolledInBoardingSchool() && current.CreatedSim == null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when the ID does not resolve to a description.
        /// </summary>
        public static bool CanSimBeEnrolled(ulong simDescID)
        {
            SimDescription simDescription = SimDescription.Find(simDescID);
            return simDescription != null && !simDescription.IsEnrolledInBoardingSchool();
        }

        public static List<SimDescription> GetAvailableSimsForRemoval(Household household)
        {
            List<SimDescription> list = new List<SimDescription>();
            foreach (SimDescription current in household.SimDescriptions)
            {
                if (current.IsEnrolledInBoardingSchool() && current.CreatedSim == null)
                {
                    list.Add(current);
                }
            }
            return list;
        }

        /// <summary>
        /// Checks in order: the school type has a row, the student is not enrolled, the family can
        /// pay the cost, the enroller is not in a FreeVacationPickupSituation, and the player
        /// confirms. It returns true only when every step passes. Only the enrollment and funds
        /// failures show a notification.
        /// </summary>
        public static bool SchedulePickUp(Sim enroller, Sim student, BoardingSchoolTypes type)
        {
            BoardingSchoolData boardingSchoolData;
            if (BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(type, out boardingSchoolData))
            {
                if (student.SimDescription.IsEnrolledInBoardingSchool())
                {
                    enroller.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool:AlreadyEnrolledTNS", new object[]
                    {
                        student,
                        enroller
                    }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, student.ObjectId);
                    return false;
                }
                if (student.FamilyFunds < boardingSchoolData.Cost)
                {
                    enroller.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool:InsufficientFunds", new object[0]), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, enroller.ObjectId);
                    return false;
                }
                FreeVacationPickupSituation situationOfType = enroller.GetSituationOfType<FreeVacationPickupSituation>();
                if (situationOfType != null)
                {
                    return false;
                }
                string yesText = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/EnrollmentConfirmation:YesText", new object[0]);
                string noText = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/EnrollmentConfirmation:NoText", new object[0]);
                string caption = Localization.LocalizeGenderString(boardingSchoolData.ConfirmationDialogKey, new object[]
                {
                    student,
                    student
                });
                if (TwoButtonDialog.Show(caption, yesText, noText))
                {
                    // The cost is taken only after confirmation. Creating the BoardingSchoolInfo
                    // then schedules the pickup and shows the enrollment notice.
                    student.ModifyFunds(-boardingSchoolData.Cost);
                    student.SimDescription.BoardingSchool = new BoardingSchoolInfo(student.SimDescription, boardingSchoolData);
                    // The school job is left at once unless the student is currently in a
                    // GoToSchoolInRabbitHole interaction. Any occupation is quit either way.
                    if (student.School != null && !(student.CurrentInteraction is GoToSchoolInRabbitHole))
                    {
                        student.InteractionQueue.CancelAllInteractionsByType(GoToSchoolInRabbitHole.Singleton);
                        student.School.LeaveJob(false, Career.LeaveJobReason.kJobBecameInvalid);
                    }
                    if (student.Occupation != null)
                    {
                        student.Occupation.LeaveJob(Career.LeaveJobReason.kQuit);
                    }
                    Tutorialette.TriggerLesson(Lessons.BoardingSchool, student);
                    EnrollWishes(enroller, student, type);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Away students go through the full Remove path with no removing Sim, so no removal event
        /// is sent. Students still in the world have their record cleared and a regular school
        /// assigned, with no report card or trip home.
        /// </summary>
        public static void RemoveAllSimsFromBoardingSchool(Household household)
        {
            using (IEnumerator<SimDescription> enumerator = household.SimDescriptions.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SimDescription current = enumerator.Current;
                    if (current.IsEnrolledInBoardingSchool())
                    {
                        if (current.CreatedSim == null)
                        {
                            BoardingSchool.Remove(null, current, RemovalReasons.Removed, false);
                        }
                        else
                        {
                            current.BoardingSchool.OnRemovedFromSchool();
                            current.AssignSchool();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the student's current school type has no row, which includes a
        /// student whose type is None, or when the player declines the optional confirmation.
        /// </summary>
        public static bool Remove(Sim removingSim, SimDescription student, RemovalReasons removalReason, bool showConfirmation = false)
        {
            BoardingSchoolData boardingSchoolData = null;
            if (BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(student.BoardingSchool.CurrentSchoolType, out boardingSchoolData))
            {
                if (showConfirmation)
                {
                    string yesText = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/EnrollmentConfirmation:YesText", new object[0]);
                    string noText = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/EnrollmentConfirmation:NoText", new object[0]);
                    string caption = Localization.LocalizeGenderString(boardingSchoolData.RemovalDialogKey, new object[]
                    {
                        student,
                        student
                    });
                    if (!TwoButtonDialog.Show(caption, yesText, noText))
                    {
                        return false;
                    }
                }
                BoardingSchool.RemoveCommon(student, removalReason, boardingSchoolData);
                // After RemoveCommon, CreatedSim is the Sim it instantiated. The removal event
                // therefore needs both that Sim and a non-null removing Sim.
                Sim createdSim = student.CreatedSim;
                if (removingSim != null && createdSim != null)
                {
                    EventTracker.SendEvent(EventTypeId.kRemovedSimFromBoardingSchool, removingSim, createdSim);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The order matters. The Sim is instantiated first so graduation objects have an inventory
        /// to go into. The report card is built before OnRemovedFromSchool clears the lists it
        /// reads.
        /// </summary>
        private static void RemoveCommon(SimDescription student, RemovalReasons removalReason, BoardingSchoolData bsd)
        {
            // The student appears at the lot farthest from home and is later sent home from there.
            Lot farthestLot = LotManager.GetFarthestLot(student.LotHome);
            Sim sim = student.InstantiateOffScreen(farthestLot);
            if (student.IsGhost)
            {
                sim.RequestWalkStyle(Sim.WalkStyle.GhostWalk);
            }
            List<IGameObject> list = student.BoardingSchool.GetGraduationObjects();
            foreach (IGameObject current in list)
            {
                sim.Inventory.TryToAdd(current);
            }
            string reportCard = student.BoardingSchool.ReportCard(bsd);
            student.BoardingSchool.OnRemovedFromSchool();
            // Students who are teens or younger get a regular school again, and when AssignSchool
            // succeeds their school performance is raised by 100.
            if (student.TeenOrBelow && student.AssignSchool())
            {
                sim.School.AddPerformance(100f);
            }
            switch (removalReason)
            {
                case RemovalReasons.Removed:
                    sim.ShowTNSIfSelectable(reportCard, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
                    break;
                case RemovalReasons.Graduated:
                    {
                        // Whether the household is active is read once and decides the sting, the
                        // re-enrollment offer and the graduation dialog.
                        bool isActive = sim.Household.IsActive;
                        sim.ShowTNSIfSelectable(reportCard, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
                        if (isActive)
                        {
                            Audio.StartSound(bsd.GraduationSting);
                        }
                        // Only a teen in the active household whose family can pay the cost again
                        // is offered another term. A yes charges the cost, restores the school
                        // type and restarts the daily alarm.
                        if (isActive && student.Teen && student.FamilyFunds >= bsd.Cost)
                        {
                            string yesText = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/EnrollmentConfirmation:YesText", new object[0]);
                            string noText = Localization.LocalizeString("Gameplay/ChildAndTeenUpdates/BoardingSchool/EnrollmentConfirmation:NoText", new object[0]);
                            string caption = Localization.LocalizeGenderString(bsd.ContinueEnrollmentDialogKey, new object[]
                            {
                                student,
                                student,
                                bsd.Cost
                            });
                            if (TwoButtonDialog.Show(caption, yesText, noText))
                            {
                                student.ModifyFunds(-bsd.Cost);
                                student.BoardingSchool.CurrentSchoolType = bsd.SchoolType;
                                student.BoardingSchool.SetUpSchoolAlarm();
                                // The Sim just instantiated is destroyed, and the method returns
                                // before the trip home, because the student stays at school.
                                sim.Destroy();
                                return;
                            }
                        }
                        else if (student.YoungAdult)
                        {
                            List<IInitialMajorWish> topMajorDreamMatches = DreamsAndPromisesManager.GetTopMajorDreamMatches(student);
                            List<IInitialMajorWish> allMajorDreamMatches = DreamsAndPromisesManager.GetAllMajorDreamMatches(student);
                            if (topMajorDreamMatches.Count > 0 || allMajorDreamMatches.Count > 0)
                            {
                                student.LifetimeWish = LifetimeWishSelectionDialog.Show(student, Localization.LocalizeString("Ui/Caption/LifetimeWishSelectionDialog:InitialCaption", new object[0]), topMajorDreamMatches, allMajorDreamMatches, false);
                                sim.DreamsAndPromisesManager.TryAddLifetimeWish();
                            }
                            InteractionInstance entry = School.SwitchToGraduationOutfit.Singleton.CreateInstance(sim, sim, new InteractionPriority(InteractionPriorityLevel.High), false, false);
                            sim.InteractionQueue.Add(entry);
                            if (isActive)
                            {
                                string localizedString = Localization.LocalizeString(bsd.SchoolNameKey, new object[0]);
                                string captionText = Localization.LocalizeGenderString(bsd.HighSchoolGradDialogKey, new object[]
                                {
                                    student,
                                    student,
                                    localizedString
                                });
                                SimpleMessageDialog.Show(string.Empty, captionText, ModalDialog.PauseMode.PauseTask);
                            }
                            BoardingSchool.SetAlmaMater(student, bsd);
                            School.GiveGraduationBuffs(sim);
                            School.GiveDiploma(sim, Localization.LocalizeString(bsd.SchoolNameKey, new object[0]), School.Grade.A);
                            sim.BuffManager.AddElement(BuffNames.HonorStudent, bsd.SchoolBuffOrigin);
                            EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kCareerPerformanceChanged, sim, null, 0f));
                            EventTracker.SendEvent(EventTypeId.kAgedUpWell, sim);
                        }
                        break;
                    }
            }
            // The flag is set to true before MakeSimGoHome so the trip can use it, and it is reset
            // to false when the trip cannot be started.
            student.BoardingSchool.CanTemporarilyUseCab = true;
            if (!Sim.MakeSimGoHome(sim, false))
            {
                student.BoardingSchool.CanTemporarilyUseCab = false;
            }
        }
        /// <summary>
        /// Every household member older than teen, other than the student, gets the generic
        /// sent-to-school event plus the event for that school type. A type outside the five listed
        /// sends only the generic event.
        /// </summary>
        private static void EnrollWishes(Sim enroller, Sim student, BoardingSchoolTypes schoolType)
        {
            foreach (Sim current in enroller.Household.Sims)
            {
                if (current != student && !current.SimDescription.TeenOrBelow)
                {
                    EventTracker.SendEvent(EventTypeId.kSentSimToBoardingSchool, current, student);
                    switch (schoolType)
                    {
                        case BoardingSchoolTypes.Art:
                            EventTracker.SendEvent(EventTypeId.kSentSimToArtSchool, current, student);
                            break;
                        case BoardingSchoolTypes.Hippy:
                            EventTracker.SendEvent(EventTypeId.kSentSimToNewFreeSchool, current, student);
                            break;
                        case BoardingSchoolTypes.Military:
                            EventTracker.SendEvent(EventTypeId.kSentSimToMilitarySchool, current, student);
                            break;
                        case BoardingSchoolTypes.Prep:
                            EventTracker.SendEvent(EventTypeId.kSentSimToPrepSchool, current, student);
                            break;
                        case BoardingSchoolTypes.Sports:
                            EventTracker.SendEvent(EventTypeId.kSentSimToSportsAcademy, current, student);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// None acts as a wildcard here. With checkElementary false, asking about Military is true
        /// only if GraduatedHigh is Military, and asking about None is true if GraduatedHigh is any
        /// school. A Sim with no record returns false.
        /// </summary>
        public static bool DidSimGraduate(SimDescription simDesc, BoardingSchoolTypes schoolType, bool checkElementary)
        {
            BoardingSchoolInfo boardingSchool = simDesc.BoardingSchool;
            if (boardingSchool != null)
            {
                if (checkElementary)
                {
                    if (schoolType == BoardingSchoolTypes.None)
                    {
                        return boardingSchool.GraduatedElementary != BoardingSchoolTypes.None;
                    }
                    return boardingSchool.GraduatedElementary == schoolType;
                }
                else
                {
                    if (schoolType == BoardingSchoolTypes.None)
                    {
                        return boardingSchool.GraduatedHigh != BoardingSchoolTypes.None;
                    }
                    return boardingSchool.GraduatedHigh == schoolType;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a random school trait the Sim can still take, or null when the type has no row
        /// or none of its traits can be added.
        /// </summary>
        public static Trait GetRandomBoardingSchoolTrait(SimDescription simDesc, BoardingSchoolTypes schoolType)
        {
            Trait result = null;
            BoardingSchoolData boardingSchoolData;
            if (BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(schoolType, out boardingSchoolData))
            {
                List<TraitNames> list = new List<TraitNames>();
                using (List<TraitNames>.Enumerator enumerator = boardingSchoolData.SchoolTraits.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        TraitNames current = enumerator.Current;
                        if (simDesc.TraitManager.CanAddTrait((ulong)current))
                        {
                            list.Add(current);
                        }
                    }
                }
                if (list.Count > 0)
                {
                    result = TraitManager.GetTraitFromDictionary(RandomUtil.GetRandomObjectFromList<TraitNames>(list));
                }
            }
            return result;
        }

        /// <summary>
        /// This only applies to high-school graduates whose school recommends the career being
        /// taken. jobParams is left unchanged in every other case.
        /// </summary>
        public static void UpdateAcquireOccupationParameters(BoardingSchoolInfo bsi, ulong careerGuid, ref AcquireOccupationParameters jobParams)
        {
            BoardingSchoolData boardingSchoolData;
            if (bsi != null && bsi.GraduatedHigh != BoardingSchoolTypes.None && BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(bsi.GraduatedHigh, out boardingSchoolData))
            {
                foreach (OccupationNames current in boardingSchoolData.RecommendedOccupations)
                {
                    if (careerGuid == (ulong)current)
                    {
                        Career staticCareer = CareerManager.GetStaticCareer(current);
                        if (staticCareer != null)
                        {
                            // Checks each branch's level dictionary in turn and uses the first one
                            // that has RecommendedOccupationsStartLevel, then stops.
                            foreach (Dictionary<int, CareerLevel> levels in staticCareer.CareerLevels.Values)
                            {
                                CareerLevel jumpStartLevel;
                                if (levels.TryGetValue(boardingSchoolData.RecommendedOccupationsStartLevel, out jumpStartLevel))
                                {
                                    jobParams.JumpStartJob = true;
                                    jobParams.JumpStartLevel = jumpStartLevel;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A school is a candidate when the Sim has at least one of its traits, and the break keeps
        /// each school from being added more than once. One candidate is picked at random, set as
        /// alma mater, and recorded as a high-school graduation on a record created if needed. It
        /// returns false with nothing changed when no school matches.
        /// </summary>
        public static bool SetAlmaMaterBasedOnTraits(SimDescription simDesc)
        {
            List<BoardingSchoolData> list = new List<BoardingSchoolData>();
            foreach (BoardingSchoolData current in BoardingSchoolData.sBoardingSchoolDataList.Values)
            {
                using (List<TraitNames>.Enumerator traitEnumerator = current.SchoolTraits.GetEnumerator())
                {
                    while (traitEnumerator.MoveNext())
                    {
                        if (simDesc.HasTrait((ulong)traitEnumerator.Current))
                        {
                            list.Add(current);
                            break;
                        }
                    }
                }
            }
            if (list.Count > 0)
            {
                BoardingSchoolData chosenSchool = RandomUtil.GetRandomObjectFromList<BoardingSchoolData>(list);
                BoardingSchool.SetAlmaMater(simDesc, chosenSchool);
                if (simDesc.BoardingSchool == null)
                {
                    simDesc.BoardingSchool = new BoardingSchoolInfo(simDesc, BoardingSchoolTypes.None);
                }
                simDesc.BoardingSchool.SetGraduatedSchoolType(chosenSchool.SchoolType, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the school's alma mater and localized name onto the description and marks the
        /// graduation type as College.
        /// </summary>
        private static void SetAlmaMater(SimDescription simDesc, BoardingSchoolData bsd)
        {
            simDesc.AlmaMater = bsd.AlmaMaterType;
            simDesc.AlmaMaterName = Localization.LocalizeString(bsd.SchoolNameKey, new object[0]);
            simDesc.GraduationType = GraduationType.College;
        }

        /// <summary>
        /// True for a one-Sim household or when ProductVersion.EP8 is not installed. Otherwise it
        /// is false as soon as any member older than child is not enrolled, alive or a playable
        /// ghost, not dying, and not returning to a grave. For example, an enrolled teen living
        /// with such an adult is not removed.
        /// </summary>
        public static bool ShouldSimsBeRemovedFromBoardingSchool(Household household)
        {
            if (household.Sims.Count == 1 || !GameUtils.IsInstalled(ProductVersion.EP8))
            {
                return true;
            }
            foreach (Sim current in household.Sims)
            {
                SimDescription simDescription = current.SimDescription;
                if (!simDescription.ChildOrBelow && !simDescription.IsEnrolledInBoardingSchool() && (!simDescription.IsDead || simDescription.IsPlayableGhost) && !current.IsDying() && !(current.CurrentInteraction is ReturnToGrave))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses index 1 by default and switches to index 0 only when the student is among the
        /// callee's genealogy children.
        /// </summary>
        public static float GetWeightToPlaceBoardingSchoolCall(SimDescription callee, SimDescription student)
        {
            float result = BoardingSchool.kWeightsToPlaceCall[1];
            if (callee.Genealogy.Children.Contains(student.Genealogy))
            {
                result = BoardingSchool.kWeightsToPlaceCall[0];
            }
            return result;
        }

        public static void PlaceBoardingSchoolPhoneCall(Sim callee, SimDescription caller, float timeOutInMinutes)
        {
            BoardingSchoolData boardingSchoolData;
            if (!BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(caller.BoardingSchool.CurrentSchoolType, out boardingSchoolData))
            {
                return;
            }
            // One roll from 0 to 100 is compared with the cumulative thresholds in
            // kPhoneCallChances, lowest band first.
            float roll = (float)RandomUtil.GetInt(0, 100);
            if (roll <= (float)BoardingSchool.kPhoneCallChances[0])
            {
                // The need-money call happens only if the student owns one of the school's
                // offensive traits. Otherwise the lowest band falls back to a flavor call.
                foreach (TraitNames current in boardingSchoolData.OffensiveTraits)
                {
                    if (caller.HasTrait((ulong)current))
                    {
                        PhoneService.PlaceCall(new PhoneCallBoardingSchoolNeedMoney(callee, caller), timeOutInMinutes);
                        return;
                    }
                }
                PhoneService.PlaceCall(new PhoneCallBoardingSchoolFlavor(callee, caller), timeOutInMinutes);
                return;
            }
            if (roll <= (float)BoardingSchool.kPhoneCallChances[1])
            {
                PhoneService.PlaceCall(new PhoneCallBoardingSchoolHomesick(callee, caller), timeOutInMinutes);
                return;
            }
            if (roll <= (float)BoardingSchool.kPhoneCallChances[2])
            {
                PhoneService.PlaceCall(new PhoneCallBoardingSchoolReward(callee, caller), timeOutInMinutes);
                return;
            }
            PhoneService.PlaceCall(new PhoneCallBoardingSchoolFlavor(callee, caller), timeOutInMinutes);
        }
    }
}
