/*
 * Runs the school side of a child's or teen's day as a Career. It grades daily performance as a
 * letter, builds up detention, handles homework and an honor-roll streak, and can pair classmates
 * for after-school visits, field trips and graduation. Alarms drive the day in this order: the
 * two-hour-early handler, the start handler, then StartWorking, WhileWorking and FinishWorking,
 * then the end handler. Static fields hold state that spans several students. The sFieldTrip*
 * fields link FinishWorking's permission dialog to the start alarm and BeginFieldTrip.
 * sGraduatingSims links GraduateSim, the two graduation alarm callbacks and the ceremony
 * interactions until ApplyGraduation removes each entry. Nested tone classes change performance
 * and detention while a student is in class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using static Sims3.Gameplay.StoryProgression.Demographics;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Rewards;
using TraitTuning = Sims3.Gameplay.TuningValues.TraitTuning;

namespace Sims3.Gameplay.Careers
{
   public abstract class School : Career
   {
      private const string sLocalizationKey = "Gameplay/Careers/School";

      /// <summary>
      /// Property key under which ExportContent writes and ImportContent reads
      /// mConsecutiveDaysWithA. If it changes, values written under the old key are no longer found
      /// and import falls back to 0.
      /// </summary>
      private const uint kHashDaysWithA = 3649716401u;

      /// <summary>
      /// Drawn at random between DetentionMinChance and DetentionMaxChance the first time
      /// UpdateDetention sees it at 0. FinishWorking sets it back to 0, so each school day draws a
      /// new threshold.
      /// </summary>
      public float DetentionThreshold;
      /// <summary>
      /// Adds up the day's tone changes and cheated-homework penalties in UpdateDetention. Reaching
      /// DetentionThreshold gives detention. FinishWorking resets it to 0.
      /// </summary>
      public float DetentionCounter;
      /// <summary>
      /// UpdateDetention moves this from NoDetention to HasDetention. The tone classes below test
      /// for InDetention: the detention tones are offered only then, and the sleep and
      /// late-homework tones are refused then.
      /// </summary>
      public DetentionStatus CurentDetentionStatus;
      /// <summary>
      /// Count of school days in a row ending with an A. FinishWorking raises it on an A and zeroes
      /// it otherwise. It drives the honor-roll buff and notice, and valedictorian selection, and
      /// it is the only School field written by ExportContent.
      /// </summary>
      private int mConsecutiveDaysWithA;
      /// <summary>
      /// Created on first need by AddHomeworkToStudent. FinishWorking resets its progress and cheat
      /// flag each day. LeaveJobNow marks it as old and fully complete.
      /// </summary>
      public Homework OwnersHomework;
      /// <summary>
      /// Makes sure the failing warning in RegularWorkDayEndAlarmHandler is shown at most once per
      /// School instance. No shown code clears it.
      /// </summary>
      private bool mReceivedFailingWarning;
      /// <summary>
      /// Same once-only guard as above, for the honor roll notice.
      /// </summary>
      private bool mReceivedHonorRollTNS;

      /// <summary>
      /// Set in pairs across two students by FriendsAfterSchool. When this student brings a
      /// classmate home, the classmate is stored here, and this Sim is stored in the classmate's
      /// SimToVisit. StartWorking clears it each day.
      /// </summary>
      public Sim SimToBringOver;
      /// <summary>
      /// The other half of the pairing above. When non-null, PickUpYoungsters leaves this student
      /// off the regular ride home, and SimsGoingToVisit puts this Sim on the one-shot bus.
      /// </summary>
      public Sim SimToVisit;

      /// <summary>
      /// Limits FriendsAfterSchool to one roll per school day, even if PickUpYoungsters calls it
      /// several times. StartWorking clears it.
      /// </summary>
      private bool mCheckedForVisitingToday;

      public List<AfterschoolActivity> AfterschoolActivities;
      public bool HasCompletedTeenAfterschoolActivityRecital;
      public List<AfterschoolActivityType> CompletedAfterschoolActivityRecitals;
      /// <summary>
      /// When true, FinishWorking keeps the day's homework progress instead of zeroing it, then
      /// clears the flag so the exemption lasts one day only.
      /// </summary>
      public bool DidHomeworkInStudyClubToday;

      protected const string kSchoolBusInteractionName = "Gameplay/Objects/Vehicles/CarpoolManager:SchoolInteractionName";

      /// <summary>
      /// Probability from 0 to 1, passed to RandomChance01 at the end of FinishWorking. With 0.1,
      /// about one in ten end-of-day checks that pass every other gate shows the permission dialog.
      /// </summary>
      [TunableAttribute, TunableComment("Chance of a field trip")]
      public static float kFieldTripChance = .1f;
      /// <summary>
      /// Compared with the days since the household's last child request, using a strict
      /// greater-than. With 2, a request exactly 2 days later is still refused, and one at 2.1 days
      /// is allowed.
      /// </summary>
      [TunableComment("Minimum days between field trip requests"), TunableAttribute]
      public static float kMinDaysBetweenChildFieldTripRequests = 2f;
      /// <summary>
      /// Teen counterpart of the gap above, read from the household's separate
      /// LastTeenFieldTripRequestDate, so child and teen requests are throttled independently.
      /// </summary>
      [TunableAttribute, TunableComment("Minimum days between field trip requests")]
      public static float kMinDaysBetweenTeenFieldTripRequests = 4f;
      /// <summary>
      /// Minutes after the school start alarm before BeginFieldTrip runs and drops students who are
      /// neither at school nor on the way.
      /// </summary>
      [TunableAttribute, TunableComment("delay (in Minutes) for field trip to start after school starts (Note:  Triggers adult to begin trip to school if not educator)")]
      public static float kFieldTripDelayMinutes = 30f;

      /// <summary>
      /// Handle for the pending BeginFieldTrip alarm, or kInvalidHandle when none is pending. The
      /// start handler schedules it only while it is invalid, so a shared trip gets one alarm no
      /// matter how many students' start alarms fire.
      /// </summary>
      private static AlarmHandle sFieldTripAlarm = AlarmHandle.kInvalidHandle;

      [PersistableStatic]
      private static AlarmHandle sEnrollInUnivAlarm = AlarmHandle.kInvalidHandle;

      [PersistableStatic]
      static List<SimDescription> sFieldTripSimDescription = null;
      [PersistableStatic]
      static RabbitHole sFieldTripRabbitHole = null;
      [PersistableStatic]
      static School sFieldTripSchool = null;
      [PersistableStatic]
      static CASAgeGenderFlags sAge = CASAgeGenderFlags.None;
      [PersistableStatic]
      static bool sHasAskedPermissionForFieldTrip = false;

      /// <summary>
      /// Elapsed-minutes stamp. StartWorking sets it, and UpdateDetention passes it by reference to
      /// SimClock.ElapsedTimeInMinutes, so the cheated-homework penalty grows with the minutes
      /// since the last check.
      /// </summary>
      private float mLastCheatedHomeworkCheck = 0;

      [TunableComment("Range: positive decimal values less than 24.  Description: hour of day message about graduation should be shown to the player.")]
      [TunableAttribute]
      private static float kHourToShowGraduationMessage = 6.5f;
      [TunableAttribute, TunableComment("Range: positive decimal values less than 24.  Description: hour of day graduation will be forced.")]
      private static float kHourToHoldGraduation = 14.5f;
      [TunableAttribute, TunableComment("Range: positive decimal values less than 24.  Description: Length (in minutes) of Graduation Ceremony.")]
      private static float kGraduationLength = 120;
      [TunableAttribute, TunableComment("Range: Description: Time to wait for other graduates to show in minutes.")]
      private static float kGraduationWaitLength = 60;

	  [TunableComment("Range: positive float Description: Amount of time in hours before sims wake up in the morning, in which heavy snow occured, for it is considered a snow day.")]
	  [TunableAttribute]
      private static float kSnowDayTimeWindow = 12;

      [TunableAttribute, TunableComment("delay (in Minutes) after which Enroll to University lesson is triggered")]
      public static float kEnrollUnivTutorialDelayMinutes = 30f;

      [PersistableStatic]
      private static Dictionary<SimDescription, GraduationInformation> sGraduatingSims = null;

      /// <summary>
      /// Spin animation and its product version, used by every path here that switches a Sim into
      /// the graduation uniform.
      /// </summary>
      private const string kGraduationSpinAnimation = "a_graduation_changeClothes_x";
      private const ProductVersion kGraduationSpinProductVersion = ProductVersion.EP4;

      /// <summary>
      /// Sting for a batch that includes a selectable valedictorian. kGraduateSting is used when
      /// only ordinary selectable graduates are present.
      /// </summary>
      private const string kValedictorianSting = "sting_graduation_grand";
      private const string kGraduateSting = "sting_graduation_generic";

      /// <summary>
      /// Outfit names chosen by GraduationUniform from gender and Elder status. The Party set
      /// further down is used instead when the Sim has a party-type trait.
      /// </summary>
      private const string kMaleElderGraduationUniform = "emBodyEP4Graduation";
      private const string kMaleGraduationUniform = "amBodyEP4Graduation";
      private const string kFemaleElderGraduationUniform = "efBodyEP4Graduation";
      private const string kFemaleGraduationUniform = "afBodyEP4Graduation";

      private const string kPartyMaleElderGraduationUniform = "emBodyEP4GraduationParty";
      private const string kPartyMaleGraduationUniform = "amBodyEP4GraduationParty";
      private const string kPartyFemaleElderGraduationUniform = "efBodyEP4GraduationParty";
      private const string kPartyFemaleGraduationUniform = "afBodyEP4GraduationParty";

      [PersistableAttribute]
      private class GraduationInformation
      {
         public bool IsValedictorian = false;
         public GraduationReward Reward = GraduationReward.None;
         /// <summary>
         /// Starts at CreatedWaitingForCallback. IsSimGraduating reports false until
         /// CalculateValedictorianAndRewards moves every entry to None, so the ceremony
         /// interactions stay unavailable before the morning notice.
         /// </summary>
         public GraduationState State = GraduationState.CreatedWaitingForCallback;
      }

      /// <summary>
      /// Recomputed by the two-hour-early alarm on each school day. While true, ShouldBeAtWork
      /// returns false, GetChildrenForBus returns nobody, and the hours-until-work text reports a
      /// snow day.
      /// </summary>
      public bool IsSnowDay = false;

      /// <summary>
      /// Each concrete school supplies its own thresholds and chances. Every grading, detention and
      /// after-school roll here reads through this property.
      /// </summary>
      public abstract School.Tuning SchoolTuning
      {
         get;
      }

      public class Tuning
      {
         [TunableComment("Performance level where grade level 'D' starts.  Any value >= this and < GradeThresholdC will result in a 'D'.")]
         public float GradeThresholdD;

         /// <summary>
         /// Lower bound of the random detention threshold. It must stay above zero because
         /// UpdateDetention treats a threshold of 0 as "not yet drawn" and would draw again.
         /// </summary>
         [TunableComment("Minimum chance the Sim will get detention.  Must be greater than zero.")]
         public float DetentionMinChance = 5;
         [TunableComment("If the Sim's DetentionChance reaches this level, they will get detention.")]
         public float DetentionMaxChance = 90;
         /// <summary>
         /// SleepInClassTone and WorkOnLateHomeworkTone pass their values from this group to
         /// UpdateDetention on each OnTimePassed call. Negative values such as this one lower the
         /// counter.
         /// </summary>
         [TunableComment("The change to DetentionChance while a Sim is in Work Hard tone per Sim minute.")]
         public float DetentionChangeWorkHard = -1f;
         [TunableComment("The change to DetentionChance while a Sim is in Slack Off tone per Sim minute.")]
         public float DetentionChangeSlackOff = 0.25f;
         [TunableComment("The change to DetentionChance while a Sim is in Sleep In Class tone per Sim minute.")]
         public float DetentionChangeSleepInClass = 1f;
         [TunableComment("The change to DetentionChance while a Sim is in Work On Homework tone per Sim minute.")]
         public float DetentionChangeWorkOnHomework = 0.5f;
         [TunableComment("The change to DetentionChance while a Sim is in Talk To Friends tone per Sim minute.")]
         public float DetentionChangeTalkToFriends = 0.25f;
         [TunableComment("The change to DetentionChance while a Sim is in Meet New Friends tone per Sim minute.")]
         public float DetentionChangeMeetFriends = 0.25f;
         /// <summary>
         /// Multiplied in UpdateDetention by the minutes since mLastCheatedHomeworkCheck. Only
         /// WhileWorking asks for it, and only while OwnersHomework.Cheated is set.
         /// </summary>
         [TunableComment("The change to DetentionChance if a Sim cheated on their homework per Sim minute.")]
         public float DetentionChangeCheatedHomework = 1.5f;
         [TunableComment("The number of hours detention will last.")]
         public float DetentionLengthInHours = 2f;

         /// <summary>
         /// With the defaults, ConvertValueToLetterGrade maps 70 to A, 55 to B, 20 to C, −59.9 to D
         /// and −60 to F.
         /// </summary>
         [TunableComment("Performance level where grade level 'A' starts.  Any value >= this will result in an 'A'.")]
         public float GradeThresholdA = 70;
         [TunableComment("Performance level where grade level 'B' starts.  Any value >= this and < GradeThresholdA will result in a 'B'.")]
         public float GradeThresholdB = 50;
         [TunableComment("Performance level where grade level 'C' starts.  Any value >= this and < GradeThresholdB will result in a 'C'.")]
         public float GradeThresholdC = 20;
         /// <summary>
         /// The bound is inclusive: performance equal to this value is an F. FinishWorking then
         /// adds the Failing buff and the end alarm may show the failing warning.
         /// </summary>
         [TunableComment("Performance level where grade level 'F' starts.  Any value <= this will result in an 'F'.")]
         public float GradeThresholdF = -60;

         /// <summary>
         /// Counted with mConsecutiveDaysWithA. With 3, the HonorStudent buff is added on the third
         /// A day in a row and on every further A day until the streak breaks.
         /// </summary>
         [TunableComment("Number of consecutive days a Sim must have an 'A' to get the Honor Roll buff.")]
         public int DaysWithAForHonorRoll = 3;

         /// <summary>
         /// FriendsAfterSchool draws one number from 0 to 100. With defaults 30 and 30, a draw up
         /// to 30 brings someone home, above 30 up to 60 offers a visit, and anything higher does
         /// nothing.
         /// </summary>
         [TunableComment("Percent chance a Sim will try to bring a classmate home after school.")]
         public float BringSomeoneHomeChance = 30;
         /// <summary>
         /// Within the bring-home branch, the chance to pick from friends. When no friend is at
         /// school, a random classmate is chosen anyway.
         /// </summary>
         [TunableComment("If a Sim is trying to bring someone over, the percent chance they'll try to bring a friend.")]
         public float BringSomeoneHomeFriendChance = 75;
         [TunableComment("Percent chance a Sim will be offered to visit a friend's house after school.")]
         public float VisitSomeonesHouseChance = 30;
         [TunableComment("If a Sim is going over to someone's hosue, the percent chance they'll try to be a friend.")]
         public float VisitSomeonesHouseFriendChance = 75;

         /// <summary>
         /// Added through UpdateLiking only while the pair are still Strangers. Acquaintances or
         /// better keep their existing liking, though both cases get the HasMet bit.
         /// </summary>
         [TunableComment("Amount of LTR to initialize a relationship to when either a classmate of status stranger comes home with you after school or vice versa.")]
         public float kInitialLTRForSimAfterSchool = 10;
      }

      private static string LocalizeString(string name, params object[] parameters)
      {
         // Prefixes the School table name to the key. The gendered overload below does the same
         // for text that changes with the subject's gender.
         return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Careers/School:" + name, parameters);
      }

      private static string LocalizeString(bool isFemale, string name, params object[] parameters) {
          return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, "Gameplay/Careers/School:" + name, parameters);
      }

      public int ConsecutiveDaysWithA
      {
         get { return mConsecutiveDaysWithA; }
      }

      /// <summary>
      /// True only when the Sim has the Germy buff, today is a day off, the clock is before
      /// FinishTime, and the day is not Saturday or Sunday. A sick Saturday never counts.
      /// </summary>
      public bool IsHavingSickDay
      {
         get
         {
            if (OwnerSim.BuffManager.HasElement(BuffNames.Germy) && IsDayOff && (SimClock.Hours24 < this.FinishTime) && (SimClock.CurrentDayOfWeek != DaysOfTheWeek.Saturday) && (SimClock.CurrentDayOfWeek != DaysOfTheWeek.Sunday))
            {
               return true;
            }
            return false;
         }
      }

      /// <summary>
      /// Clears the field trip statics and drops the graduation table. Alarms already scheduled are
      /// left alone, so their callbacks must cope with a null sGraduatingSims.
      /// </summary>
      public static void ResetStatics()
      {
         ResetFieldTripStatics();
         sGraduatingSims = null;
      }

      /// <summary>
      /// Puts the field trip state back to "nothing arranged" but does not touch sFieldTripAlarm.
      /// Callers that cancel a trip remove the alarm themselves first.
      /// </summary>
      public static void ResetFieldTripStatics()
      {
         if (sFieldTripSimDescription != null)
         {
            sFieldTripSimDescription.Clear();
            sFieldTripSimDescription = null;
         }
         sFieldTripRabbitHole = null;
         sFieldTripSchool = null;
         sHasAskedPermissionForFieldTrip = false;
         sAge = CASAgeGenderFlags.None;
      }

      public School()
      {
      }

      /// <summary>
      /// Passes the career's XML row and level and event tables straight to the Career base.
      /// </summary>
      public School(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
         : base(myRow, levelTable, eventDataTable)
      {
      }

      protected override string GetAtWorkText()
      {
         // A spawned Sim inside a field trip situation shows the field trip text instead of the
         // ordinary at-school text.
         if ((OwnerDescription.CreatedSim != null) && (FieldTripSituation.GetFieldTripSituation(OwnerDescription.CreatedSim) != null))
         {
            return LocalizeCareerString(OwnerDescription.IsFemale, "FieldTripText");
         }

         return LocalizeCareerString(OwnerDescription.IsFemale, "AtSchoolText");
      }

      /// <summary>
      /// Chooses the status text in priority order. A snow day wins until the end of the
      /// after-school window. Then, on an activity day during that window with no field trip, the
      /// text depends on whether the Sim stands on a school's lot. Otherwise the base career text
      /// is used.
      /// </summary>
      public override string GetHoursUntilWorkString()
      {
         Sim sim = OwnerDescription.CreatedSim;
         if (sim != null)
         {
            float finishTime = this.FinishTime;
            // With FinishTime 15 and an activity length of 2, the snow-day text shows for any hour
            // before 17 on a snow day, including the morning.
            if ((IsSnowDay) && SimClock.HoursPassedOfDay <  (finishTime + AfterschoolActivity.kAfterschoolActivityLength) )
            {
               return
                   LocalizeCareerString(OwnerDescription.IsFemale, "IsSnowDay");
            } 
            bool During = SimClock.IsTimeBetweenTimes(finishTime, (finishTime + AfterschoolActivity.kAfterschoolActivityLength));

            // The after-school branch applies only when an activity is scheduled for today's
            // weekday. Sims without one fall through to the base text.
            if (AfterschoolActivity.HasAfterschoolActivityOnDays(sim, SimClock.CurrentDayOfWeek))
            {
               if (During && !mHadFieldTripToday)
               {
                  // Finds every school rabbit hole and compares its proxy's lot with the Sim's
                  // current lot. Being on any school lot during the window counts as attending,
                  // and being elsewhere counts as missing the activity.
                  ISchoolRabbitHole[] schoolRabbitHoles = Queries.GetObjects<ISchoolRabbitHole>();
                  bool isAWeReject = false;
                  if (schoolRabbitHoles.Length > 0)
                  {
                     Lot simLot = sim.LotCurrent;
                     foreach (ISchoolRabbitHole rabbitHole in schoolRabbitHoles)
                     {
                        RabbitHole rh = rabbitHole as RabbitHole;
                        if (rh.RabbitHoleProxy.LotCurrent == simLot)
                        {
                           isAWeReject = true;
                           break;
                        }
                     }
                  }
                  if (isAWeReject)
                  {
                     return LocalizeCareerString(OwnerDescription.IsFemale, "AtSchoolText");
                  } else
                  {
                     return LocalizeCareerString(OwnerDescription.IsFemale, "MissingAfterschoolActivity");
                  }
               } 
            }
         }
         return base.GetHoursUntilWorkString();
      }

      protected override string GetGoingToWorkText()
      {
         return LocalizeCareerString(OwnerDescription.IsFemale, "GoingToSchool");
      }

      protected override string GetMissingWorkText()
      {
         return LocalizeCareerString(OwnerDescription.IsFemale, "MissingSchoolText");
      }

      public override string PerformanceGrade
      {
         // The grade's enum name becomes the key suffix, so renaming a Grade member breaks this
         // lookup and the diploma text in ApplyGraduation.
         get { return Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/HUD/School:Grade" + CurrentGrade().ToString()); }
      }

      /// <summary>
      /// Runs two hours before the school start. It clears the field trip flags, decides whether
      /// tomorrow's session is a holiday or snow day, and either announces the bus or schedules a
      /// push to walk or drive to school.
      /// </summary>
      protected override void RegularWorkDayTwoHourBeforeStartAlarmHandler()
      {
         Sim sim = OwnerDescription.CreatedSim;
         if (sim != null)
         {
            // Field trip flags last only one school day and are cleared here before the new day is
            // checked.
            mWasOnFieldTrip = false;
            mHadFieldTripToday = false;
            DateAndTime currentTime = SimClock.CurrentTime();
            // Probes slightly past the start time (2.1 hours from an alarm that fires 2 hours
            // early) so that the IsWorkHour check falls inside the day's school hours. With an
            // 8:00 start, the probe is about 8:06.
            currentTime.Ticks += SimClock.ConvertToTicks(2.10f, TimeUnit.Hours);
            if (IsWorkHour(currentTime) == true)
            {
               HolidayManager holidayManager = HolidayManager.Instance;
               // Checked against the probed time, so a holiday falling on the school hours, not on
               // the current moment, is what counts.
               bool isHoliday = (holidayManager != null) && holidayManager.IsThisDayAHoliday(currentTime);

               IsSnowDay = false;
               if (SeasonsManager.Enabled == true && !isHoliday)
               {
                  DateAndTime snowTime = SeasonsManager.LastHeavySnowTime;
                  // A snow day needs a valid last heavy-snow time, a current snow level of at
                  // least Deep, and that snow inside kSnowDayTimeWindow hours. Holidays skip this
                  // check, so IsSnowDay stays false on them.
                  if (snowTime != DateAndTime.Invalid && (int)SeasonsManager.CurrentSnowLevel >= (int)SnowLevel.Deep && ((SimClock.ElapsedTime(TimeUnit.Hours, snowTime) < kSnowDayTimeWindow)))
                  {
                     IsSnowDay = true;
                  }
               }

               if (isHoliday)
               {
                  // A holiday becomes one day of paid time off, so the student misses no school
                  // and no bus or alarm is set up.
                  TakePaidTimeOff(1);
               }
               else if (PickUpCarpool != null)
               {
                   if (IsSnowDay)
                   {
                       sim.ShowTNSAndPlayStingIfSelectable("sting_snow_day", TNSNames.SnowDaySchoolTNS, sim, sim, null, null, sim.IsFemale, sim.IsFemale);
                       EventTracker.SendEvent(EventTypeId.kSnowDay, sim);
                   } else
                   {
                       // The arrival time shown is StartTime minus one hour, cut to whole hours by
                       // the int cast: a start of 8 shows 7:00.
                       PickUpCarpool.TryShowTNS(sim, Localization.LocalizeString("Gameplay/Objects/Vehicles/CarpoolManager:SchoolBusComing", sim), Localization.LocalizeString("Ui/Tooltip/Hud/School:SchoolBusArrives", SimClockUtils.GetText((int)(StartTime - 1f), 0)));

                   }
               }
               else
               {
                  currentTime = SimClock.CurrentTime();
                  // Hours until the start, wrapped into 0–24. A start of 8 at hour 6 gives 2, and
                  // a start of 1 at hour 23 gives (1 − 23 + 24) % 24 = 2. Subtracting the travel
                  // time gives the alarm delay, clamped to 0 so it fires at once if the Sim is
                  // already late.
                  float deltaHours = StartTime - currentTime.Hour;
                  deltaHours = (deltaHours + 24.0f) % 24.0f;
                  float alarmTime = deltaHours - AverageTimeToReachWork;
                  if (alarmTime < 0)
                  {
                     alarmTime = 0;
                  }

                  mRegularWorkDayGoToWorkHandle = AlarmManager.Global.AddAlarm(alarmTime, TimeUnit.Hours, RegularWorkDayGoToWorkHandle, "Career: time to push go to work", AlarmType.AlwaysPersisted, OwnerDescription);
               }

               // Handle certain tutorial call-backs before tutorial is shown.
               Tutorialette.TriggerLesson(Lessons.School, sim);
            }

         }
      }

      protected override void RegularWorkDayStartAlarmHandler()
      {
         // A student not at school when the bell rings is provisionally marked as skipping. The
         // end handler sends kSkippedWork only if this is still set and the day was a required
         // one.
         mSkippedDayOfWork = !IsAtWork;

         bool shouldIncludeInFieldTrip = false;

         Sim sim = OwnerDescription.CreatedSim;

         UpdateDaysOff();

         SetUpSkippingWorkAlarm();

         // A Sim with no school is taken off any pending field trip. If that empties the list, the
         // alarm is removed and the statics reset. shouldIncludeInFieldTrip is set only on this
         // branch, and its only effect is to make the method return right below.
         if (sim != null && sim.CareerManager.School == null )
         {
            if (sFieldTripSimDescription != null)
            {
               if (sFieldTripSimDescription.Contains(sim.SimDescription))
               {
                  sFieldTripSimDescription.Remove(sim.SimDescription);
               }

               if (sFieldTripSimDescription.Count == 0)
               {
                  if (sFieldTripAlarm != AlarmHandle.kInvalidHandle)
                  {
                     AlarmManager.Global.RemoveAlarm(sFieldTripAlarm);
                     sFieldTripAlarm = AlarmHandle.kInvalidHandle;
                  }
                  ResetFieldTripStatics();
               }
            }

            shouldIncludeInFieldTrip = true;
         }

         if (sim == null || shouldIncludeInFieldTrip)
         {
            return;
         }

         // The first student whose start alarm fires while a trip list exists schedules
         // BeginFieldTrip. Later students see a valid handle and add nothing. The DeleteOnReset
         // alarm type drops it on reset.
         if (sFieldTripSimDescription != null && sFieldTripSimDescription.Count > 0 && sFieldTripAlarm == AlarmHandle.kInvalidHandle)
         {
            sFieldTripAlarm = AlarmManager.Global.AddAlarm(kFieldTripDelayMinutes, TimeUnit.Minutes, BeginFieldTrip, "Field Trip Alarm", AlarmType.DeleteOnReset, null);
         }

         // Re-arms the once-per-day kleptomaniac roll in FinishWorking.
         RolledForStolenObject = false;
      }

      protected override void RegularWorkDayEndAlarmHandler()
      {
         Sim sim = OwnerDescription.CreatedSim;
         if (sim == null || sim.CareerManager.School == null)
         {
            return;
         }
         if (ShouldHaveWorkedToday() && mSkippedDayOfWork)
         {
            EventTracker.SendEvent(EventTypeId.kSkippedWork, OwnerDescription.CreatedSim);
         }

         // Only a selectable Sim at or below the F threshold who has never been warned gets this.
         // Each spawned parent also gets a "Worry About Grades" topic. The else-if means at most
         // one of the failing and honor-roll notices appears per call.
         if (!mReceivedFailingWarning && this.Performance <= SchoolTuning.GradeThresholdF && sim.IsSelectable)
         {
            foreach (Genealogy parent in this.OwnerDescription.Genealogy.Parents)
            {
               if (parent.SimDescription.CreatedSim != null)
               {
                  ActiveTopic.AddToSim(parent.SimDescription.CreatedSim, "Worry About Grades", this.OwnerDescription);
               }
            }
            ShowOccupationTNS(LocalizeString(sim.IsFemale, "FailingWarning", OwnerDescription));
            mReceivedFailingWarning = true;
         }
         else if (!mReceivedHonorRollTNS && mConsecutiveDaysWithA >= SchoolTuning.DaysWithAForHonorRoll && sim.IsSelectable)
         {
            ShowOccupationTNS(LocalizeString(sim.IsFemale, "HonorRollTns", OwnerDescription));
            mReceivedHonorRollTNS = true;
         }

         // End-of-day reset of the day's flags before the next day's countdown text is computed.
         // mSkippedDayOfWork is set back to true here, and the next start handler sets it again
         // from IsAtWork.
         mTookDayOff = false;
         SetHoursUntilWork();

         mSkippedDayOfWork = true;

         mWasOnFieldTrip = false;

         // Clears career events at the end of each school day, so none carries over into the next.
         this.CareerEventManager.ClearEventManagerAtEndOfDay();
      }

      /// <summary>
      /// Sets up a school day before the base Career starts it. It lifts yesterday's Failing buff,
      /// clears the visit pairing and daily roll guard, stamps the cheated-homework clock, and adds
      /// the Schmoozer bonus. The bonus is also recorded in mSchmoozerPerformance so FinishWorking
      /// subtracts exactly what was added.
      /// </summary>
      public override void StartWorking()
      {
         Sim sim = OwnerDescription.CreatedSim;
         if (sim != null && sim.BuffManager.HasElement(BuffNames.Failing))
         {
            sim.BuffManager.RemoveElement(BuffNames.Failing);
         }

         SimToBringOver = null;
         SimToVisit = null;
         mCheckedForVisitingToday = false;
         mLastCheatedHomeworkCheck = SimClock.ElapsedTime(TimeUnit.Minutes);

         if (sim.HasTrait(TraitNames.Schmoozer))
         {
            this.PerformanceBonusPerHour += TraitTuning.SchmoozerPerformanceBonusAtSchool;
            mSchmoozerPerformance = TraitTuning.SchmoozerPerformanceBonusAtSchool;
         }
         else
         {
            mSchmoozerPerformance = 0;
         }

         // Static, so any student starting school re-enables the next field trip prompt for every
         // household.
         sHasAskedPermissionForFieldTrip = false;

         base.StartWorking();
      }

      /// <summary>
      /// Called repeatedly during class. An A-level performance gives each spawned parent a
      /// "Praiseworthy" topic each time. UpdateDetention with zero change and cheated homework
      /// enabled adds only the cheating penalty. The Fun motive is then updated from its current
      /// value.
      /// </summary>
      public override void WhileWorking()
      {
         if (Performance >= SchoolTuning.GradeThresholdA)
         {
            foreach(Genealogy parent in  OwnerDescription.Genealogy.Parents)
            {
               if ( parent.SimDescription != null && parent.SimDescription.CreatedSim != null)
               {
                  ActiveTopic.AddToSim(parent.SimDescription.CreatedSim, "Praiseworthy", OwnerDescription);
               }
            }
         }
         UpdateDetention(0, true);
         {
				Sim sim = OwnerDescription.CreatedSim;
				if (sim != null)
				{
					Motive motive = sim.Motives.GetMotive(CommodityKind.Fun);
					if (motive != null)
					{
						float value = motive.Value;
						motive.UpdateFun(sim, ref value, 0f, 1f, 1f);
					}
				}
			}
      }

      /// <summary>
      /// Bonus added by StartWorking for the Schmoozer trait, or 0. FinishWorking subtracts it, so
      /// it must not change between the two calls.
      /// </summary>
      private float mSchmoozerPerformance;

      /// <summary>
      /// Set by AttendedFieldTrip, which makes ShouldBeAtWork false for the rest of the day. The
      /// two-hour-early and end alarms clear it.
      /// </summary>
      private bool mWasOnFieldTrip;
      /// <summary>
      /// Set by HadFieldTrip, which stops GetHoursUntilWorkString from reporting a missed
      /// after-school activity. Only the two-hour-early alarm clears it.
      /// </summary>
      private bool mHadFieldTripToday;

      /// <summary>
      /// Makes sure the student has homework. The first call creates one out of the world, owned by
      /// this student, and puts it in inventory. Later calls put it back only if it is out of
      /// inventory and unused. When bLeaveIfOnHomeLot is true, a copy lying on the home lot is left
      /// there.
      /// </summary>
      public void AddHomeworkToStudent(bool bLeaveIfOnHomeLot)
      {
         Sim sim = OwnerDescription.CreatedSim;

         if ((OwnersHomework == null) && !GameStates.IsGameShuttingDown)
         {
            OwnersHomework = GlobalFunctions.CreateObjectOutOfWorld("Homework") as Homework;
            OwnersHomework.OwningSimDescription = OwnerDescription;
            sim.Inventory.TryToAdd(OwnersHomework);
         }

         if ((!sim.Inventory.Contains(OwnersHomework) && (OwnersHomework.UseCount == 0)))
         {
            // FinishWorking passes true, so homework a student left at home stays on the home lot
            // instead of being pulled back into inventory.
            if ((OwnersHomework.LotCurrent != sim.LotHome || !bLeaveIfOnHomeLot))
            {
               sim.Inventory.TryToAdd(OwnersHomework);
            }
         }
      }
      
      /// <summary>
      /// Closes a school day. It hands out homework, resets detention and homework state, updates
      /// the A streak and its buffs, rolls kleptomania, undoes the Schmoozer bonus, then may ask
      /// the player's permission for a field trip to run at the next school start.
      /// </summary>
      public override void FinishWorking()
      {
         Sim sim = OwnerDescription.CreatedSim;
         if (sim == null)
         {
            return;
         }

         // Runs before OwnersHomework is used below, so the homework object exists by then unless
         // the game is shutting down.
         AddHomeworkToStudent(true);

         sim.RemoveAlarm(mHungerSolverHandle);

         DetentionThreshold = 0;
         DetentionCounter = 0;
         CurentDetentionStatus = DetentionStatus.NoDetention;

         // A study-club homework session today keeps the progress; otherwise progress starts again
         // at 0 for the next day. The cheat flag is cleared in both cases.
         if (DidHomeworkInStudyClubToday)
         {
            DidHomeworkInStudyClubToday = false;
         }
         else
         {
            OwnersHomework.PercentComplete = 0;
         }
         OwnersHomework.Cheated = false;

         IsAtWork = false;

         // An A extends the streak and, from DaysWithAForHonorRoll days on, adds HonorStudent.
         // Anything else starts a complaint topic, resets the streak, and at or below the F
         // threshold adds Failing, which the next StartWorking removes.
         if (this.Performance >= SchoolTuning.GradeThresholdA)
         {
            mConsecutiveDaysWithA++;
            if (mConsecutiveDaysWithA >= SchoolTuning.DaysWithAForHonorRoll)
            {
               sim.BuffManager.AddElement(BuffNames.HonorStudent, Origin.FromGoodGrades);
            }
         }
         else
         {
            ActiveTopic.AddToSim(sim, "Complain About School");
            mConsecutiveDaysWithA = 0;
            if (this.Performance <= SchoolTuning.GradeThresholdF)
            {
               sim.BuffManager.AddElement(BuffNames.Failing, Origin.FromBadGrades);
            }
         }

         // The kleptomaniac roll happens at most once per day. The start handler re-arms it by
         // clearing RolledForStolenObject.
         if ((!RolledForStolenObject) && (sim.HasTrait(TraitNames.Kleptomaniac)))
         {
            if (RandomUtil.RandomChance01(Sims3.Gameplay.TuningValues.TraitTuning.KleptomaniacTraitChanceToStealObject))
            {
               Sims3.Gameplay.ActorSystems.TraitFunctions.TraitKleptomaniacStealItemFromSchool(sim);
            }
            RolledForStolenObject = true;
         }

         PerformanceBonusPerHour -= mSchmoozerPerformance;

         EventTracker.SendEvent(EventTypeId.kFinishedSchool, sim);

         bool isChild = OwnerDescription.Child;
         Household household = sim.Household;
         // Child and teen requests use separate household dates and gaps. A date with zero ticks
         // means the household has never been asked, which counts as due.
         DateAndTime lastFieldTripDate = isChild ? household.LastChildFieldTripRequestDate : household.LastTeenFieldTripRequestDate;
         float minDaysBetweenFieldTripRequests = isChild ? kMinDaysBetweenChildFieldTripRequests : kMinDaysBetweenTeenFieldTripRequests;
         bool isTimeForFieldTrip = SimClock.ElapsedTime(TimeUnit.Days, lastFieldTripDate) > minDaysBetweenFieldTripRequests || (lastFieldTripDate.Ticks == 0L);
         // A holiday tomorrow blocks the prompt, as does a Friday, because the trip would run at
         // the next school start.
         bool isTomorrowAHoliday = HolidayManager.Instance != null && HolidayManager.Instance.IsThisDayAHoliday(SimClock.Add(SimClock.CurrentTime(), TimeUnit.Days, 1f));

         // Every gate must pass before the random roll is compared with kFieldTripChance: no
         // prompt yet today, modal dialogs allowed, live mode, a yielding context, a selectable
         // Sim, EP4 installed, and no running field trip for this Sim.
         if (!sHasAskedPermissionForFieldTrip && !isTomorrowAHoliday && UIUtils.IsOkayToStartModalDialog() && GameStates.IsLiveState && Simulator.CheckYieldingContext(false) && sim.IsSelectable && GameUtils.IsInstalled(ProductVersion.EP4) &&
             SimClock.CurrentDayOfWeek != DaysOfTheWeek.Friday && RandomUtil.RandomChance01(kFieldTripChance) && FieldTripSituation.GetFieldTripSituation(sim) == null)
         {
            if (isTimeForFieldTrip)
            {
               // Both the time spent in the current life stage and the stage's length are
               // converted to Sim days. The prompt needs more than one whole day left, rounded up.
               // With a 15-day stage, 13.2 days used gives Ceiling(1.8) = 2 and asks; 14.3 days
               // gives 1 and does not.
               float totalAgingTimeInDays = this.OwnerDescription.AgingYearsSinceLastAgeTransition;
               totalAgingTimeInDays = AgingManager.Singleton.AgingYearsToSimDays(totalAgingTimeInDays);
               float currentAgingStageLengthInDays = AgingManager.Singleton.GetCurrentAgingStageLength(OwnerDescription);
               currentAgingStageLengthInDays = AgingManager.Singleton.AgingYearsToSimDays(currentAgingStageLengthInDays);
               if (Math.Ceiling(currentAgingStageLengthInDays - totalAgingTimeInDays) > 1)
               {
                  // The flag and the household request date are set before any rabbit hole is
                  // found, so a failed search still counts as this period's request.
                  sHasAskedPermissionForFieldTrip = true;

                  if (isChild)
                  {
                     sim.Household.LastChildFieldTripRequestDate = SimClock.CurrentTime();
                  }
                  else
                  {
                     sim.Household.LastTeenFieldTripRequestDate = SimClock.CurrentTime();
                  }

                  // Find a rabbit hole 
                  List<IFieldTrippable> fieldTrips = new List<IFieldTrippable>(Queries.GetObjects<IFieldTrippable>());
                  if (fieldTrips.Count > 0)
                  {
                     // Pick a random rabbit hole in the list
                     
                     RabbitHole rabbitHole = RandomUtil.GetRandomObjectFromList(fieldTrips) as RabbitHole;
                     if (rabbitHole != null)
                     {
                        SimDescription simDesc = sim.SimDescription;

                        // sAge comes from the asking student. The trip goes ahead only for Child
                        // or Teen, the two ages handled in the permission prompts below.
                        sAge = simDesc.Age;
                        if (sAge != CASAgeGenderFlags.Child && sAge != CASAgeGenderFlags.Teen)
                        {
                           return;
                        }
                        // Gathers every household member of exactly the asker's age, including the
                        // asker, with duplicates skipped. Members without a school are filtered
                        // out later by the start handler or BeginFieldTrip.
                        foreach (SimDescription household_member_desc in simDesc.Household.SimDescriptions)
                        {
                           if (household_member_desc.Age == sAge)
                           {
                              if (sFieldTripSimDescription == null)
                              {
                                 sFieldTripSimDescription = new List<SimDescription>();
                              }
                              if (!sFieldTripSimDescription.Contains(household_member_desc))
                              {
                                 sFieldTripSimDescription.Add(household_member_desc);
                              }
                           }
                        }
                        if (sFieldTripSimDescription == null || sFieldTripSimDescription.Count == 0)
                        {
                            sFieldTripSimDescription = null;
                           return;
                        }

                        // These prompts are generic and have an "or" statement in them, so it doesn't matter who we use to localize them.
                        string text = string.Empty;
                        // One student uses the single prompt. Several use the children or teens
                        // wording according to sAge.
                        if (sFieldTripSimDescription.Count == 1)
                        {
                           text = "FieldTripPermissionDialogPrompt";
                        }
                        else if (sFieldTripSimDescription.Count > 1 && sAge == CASAgeGenderFlags.Child)
                        {
                           text = "FieldTripPermissionChildrenDialogPrompt";
                        }
                        else if (sFieldTripSimDescription.Count > 1 && sAge == CASAgeGenderFlags.Teen)
                        {
                           text = "FieldTripPermissionTeensDialogPrompt";
                        }
                        // Accepting stores the destination and this school, leaving the list
                        // pending for the next start alarm. Declining discards the list and age,
                        // but sHasAskedPermissionForFieldTrip stays set until the next
                        // StartWorking.
                        if (AcceptCancelDialog.Show(LocalizeString(sFieldTripSimDescription[0].IsFemale, text, sim, rabbitHole.CatalogName)))
                        {
                           sFieldTripRabbitHole = rabbitHole;
                           sFieldTripSchool = this;
                        }
                        else
                        {
                          sFieldTripSimDescription.Clear();
                          sFieldTripSimDescription = null;
                          sAge = CASAgeGenderFlags.None;
                        }
                     }
                  }
               }
            }
         }
      }

      public override bool AssignOccupation(Occupation occupation)
      {
         CareerManager manager = OwnerDescription.CareerManager;
         // The occupation is cast to School before being passed to CareerManager.AssignSchool, so
         // anything that is not a School is passed as null.
         return manager.AssignSchool(occupation as School);
      }

      /// <summary>
      /// Detaches the student from school. Homework is marked as old, tagged with this school's
      /// Guid and set to 100 percent. The student is taken off any pending field trip, cancelling
      /// it if the list empties. The school is kept as GraduatedSchool when the reason is
      /// graduation.
      /// </summary>
      protected override void LeaveJobNow(Career.LeaveJobReason reason)
      {
         if (OwnersHomework != null)
         {
            OwnersHomework.IsOld = true;
            OwnersHomework.OldSchoolGuid = Guid;
            OwnersHomework.PercentComplete = 100f;
         }

         if (sFieldTripSimDescription != null)
         {
            if (sFieldTripSimDescription.Count > 0 && sFieldTripSimDescription.Remove(OwnerDescription))
            {
               if (sFieldTripSimDescription.Count == 0)
               {
                  if (sFieldTripAlarm != AlarmHandle.kInvalidHandle)
                  {
                     AlarmManager.Global.RemoveAlarm(sFieldTripAlarm);
                     sFieldTripAlarm = AlarmHandle.kInvalidHandle;
                  }
                  ResetFieldTripStatics();
               }
            }
         }

         // CareerLoc is saved and put back around the base call, so it is still set afterwards.
         // ApplyGraduation needs it to read the school's catalog name through GraduatedSchool.
         CareerLocation careerLoc = base.CareerLoc;
         base.LeaveJobNow(reason);
         base.CareerLoc = careerLoc;

         if (reason == Career.LeaveJobReason.kGraduated)
         {
            // ApplyGraduation and CalculateValedictorianAndRewards read this for the final grade,
            // A streak and alma mater name. ApplyGraduation clears it when it finishes.
            OwnerDescription.CareerManager.GraduatedSchool = OwnerDescription.CareerManager.School;
         }

         OwnerDescription.CareerManager.School = null;
      }

      /// <summary>
      /// Classmates are the other workers at this school location who share the owner's age. The
      /// link is kept in both directions, so each new classmate also gains the owner. No boss is
      /// assigned.
      /// </summary>
      protected override void SetCoworkersAndBoss()
      {
         foreach (SimDescription worker in CareerLoc.Workers)
         {
            if (worker != OwnerDescription && worker.Age == OwnerDescription.Age)
            {
               if (!Coworkers.Contains(worker))
               {
                  Coworkers.Add(worker);
               }

               // Make sure the other student has us as a coworker, too.
               if (worker.CareerManager != null && worker.CareerManager.School != null && !worker.CareerManager.School.Coworkers.Contains(OwnerDescription))
               {
                  worker.CareerManager.School.Coworkers.Add(OwnerDescription);
               }
            }
         }
      }

      protected override InteractionDefinition WorkInteractionDefinition
      {
         get { return GoToSchoolInRabbitHole.Singleton; }
      }

      public override bool ShouldBeAtWork()
      {
          // Field trip attendance and snow days both excuse the student from the base career's
          // attendance check.
          if (mWasOnFieldTrip || IsSnowDay)
         {
            return false;
         }
         return base.ShouldBeAtWork();
      }

      protected override string GetCarpoolInteractionKey()
      {
         return kSchoolBusInteractionName;
      }

      protected override OnArrivedDelegate GetWorkDelegate()
      {
         return new OnArrivedDelegate(StartSchool);
      }

      protected override RiderListDelegate GetRiderDelegate()
      {
         return new RiderListDelegate(this.GetChildrenForBus);
      }

      protected override OnArrivedDelegate GetOnArrivedDelegate()
      {
         return new OnArrivedDelegate(this.SendChildHome);
      }

      /// <summary>
      /// Carpool arrival callback. It queues the school work interaction next, unless one is
      /// already queued, and reports success. A Sim with no school returns false.
      /// </summary>
      private static bool StartSchool(Sim sim, Lot lot, bool bFromOnEntered)
      {
         if (sim.School == null)
         {
            return false;
         }
         InteractionInstance e = sim.School.CreateWorkInteractionInstance();
         return (sim.InteractionQueue.HasInteractionOfType(e.InteractionDefinition) || sim.InteractionQueue.AddNext(e));
      }

      /// <summary>
      /// Drop-off callback. A Sim arriving at its own home lot is handled by SendSimHome. Anywhere
      /// else, a must-run, user-directed GoToLot onto that lot is queued next, unless one is
      /// already queued.
      /// </summary>
      public bool SendChildHome(Sim sim, Lot lot, bool bFromOnEntered)
      {
         if (sim.LotHome == lot)
         {
            return SendSimHome(sim, lot, bFromOnEntered);
         }

         if (!sim.InteractionQueue.HasInteractionOfType(GoToLot.Singleton))
         {
            InteractionInstance e = GoToLot.Singleton.CreateInstance(lot, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
            e.MustRun = true;
            return sim.InteractionQueue.AddNext(e);
         }
         return true;
      }

      /// <summary>
      /// Riders for the school bus. It takes every child or teen in the active household who has a
      /// school, stands on the start lot (unless bCheckCurrentLot is false) and is allowed to work.
      /// On a snow day the list is empty.
      /// </summary>
      public List<Sim> GetChildrenForBus(Lot startLot, Lot destLot, bool bCheckCurrentLot)
      {
         List<Sim> result = new List<Sim>();

         if (!IsSnowDay && Sim.ActiveActor != null && Sim.ActiveActor.Household != null)
         {
            foreach (Sim s in Sim.ActiveActor.Household.Sims)
            {
               // Check to see if student and see if they are near the bus stop
               if (s.School != null && (s.SimDescription.Child || s.SimDescription.Teen) && (s.LotCurrent == startLot || bCheckCurrentLot == false))
               {
                  if (s.School.IsAllowedToWork() == true)
                  {
                     result.Add(s);
                  }
               }
            }
         }

         return result;
      }

      /// <summary>
      /// Builds the list of Sims of one age to ride home. Those already paired to visit a friend
      /// are skipped. Owners of a non-boat vehicle are sent to drive home instead. Students with an
      /// after-school activity today are left off. The rest roll FriendsAfterSchool, and a
      /// classmate picked to come home rides along.
      /// </summary>
      protected List<Sim> PickUpYoungsters(Lot startLot, Lot destLot, bool bCheckCurrentLot, CASAgeGenderFlags age)
      {
         List<Sim> resultList = new List<Sim>();

         if (Sim.ActiveActor != null && Sim.ActiveActor.Household != null)
         {
            foreach (Sim sim in Sim.ActiveActor.Household.Sims)
            {
               School school = sim.School;
               if (sim.SimDescription.Age == age)
               {
                  if (sim.LotCurrent == startLot || bCheckCurrentLot == false)
                  {
                     // A Sim with no school, or with a school but no visit arranged, is handled
                     // here. A student due to visit someone is left to the one-shot carpool set up
                     // in FriendsAfterSchool.
                     if (school == null || school.SimToVisit == null)
                     {
                        IOwnableVehicle firstVehicle = (sim.Inventory.Find<IOwnableVehicle>(delegate(IGameObject vehicle, object data)
                        {
                           return !(vehicle is BoatOwnable);
                        }));

                        if (firstVehicle == null)
                        {
                           if (school == null)
                           {
                              resultList.Add(sim);
                           }
                           else if (!AfterschoolActivity.HasAfterschoolActivityOnDays(sim, SimClock.CurrentDayOfWeek))
                           {
                              // Called only on non-activity days, so the after-school roll happens
                              // just when the student would otherwise ride straight home.
                              school.FriendsAfterSchool();
                              if (school.SimToVisit == null)
                              {
                                 resultList.Add(sim);
                                 if (school.SimToBringOver != null)
                                 {
                                    resultList.Add(school.SimToBringOver);
                                 }
                              }
                           }
                        }
                        else if (!sim.InteractionQueue.HasInteractionOfType(GoHome.Singleton))
                        {
                           sim.InteractionQueue.AddAfterCheckingForDuplicates(CarOwnable.GoHome.Singleton.CreateInstance(firstVehicle, sim, sim.InheritedPriority(), false, true));
                        }
                     }
                  }
               }
            }
         }

         return resultList;
      }

      /// <summary>
      /// Checked from the top down, so the first threshold reached wins. D covers everything above
      /// GradeThresholdF and below GradeThresholdC. F is everything at or below GradeThresholdF.
      /// </summary>
      public Grade ConvertValueToLetterGrade(float value)
      {
         if (value >= SchoolTuning.GradeThresholdA)
         {
            return Grade.A;
         }
         else if (value >= SchoolTuning.GradeThresholdB)
         {
            return Grade.B;
         }
         else if (value >= SchoolTuning.GradeThresholdC)
         {
            return Grade.C;
         }
         else if (value > SchoolTuning.GradeThresholdF)
         {
            return Grade.D;
         }
         else
         {
            return Grade.F;
         }
      }

      public Grade CurrentGrade()
      {
         return ConvertValueToLetterGrade(Performance);
      }

      /// <summary>
      /// Adds change to the counter while no detention is pending, plus the cheated-homework
      /// penalty when applyCheatedHomework is true. It gives detention once the counter reaches the
      /// day's threshold. With a threshold of 40, a counter of 39.5 and the sleep tone's 1.0, the
      /// counter becomes 40.5: detention, a TNS and a "Child Cheated on X" topic.
      /// </summary>
      public void UpdateDetention(float change, bool applyCheatedHomework)
      {
         if (DetentionThreshold == 0)
         {
            DetentionThreshold = RandomUtil.GetFloat(SchoolTuning.DetentionMinChance, SchoolTuning.DetentionMaxChance);
         }

         // After HasDetention or InDetention the counter freezes, so the notice and topic fire
         // once per day.
         if (CurentDetentionStatus == DetentionStatus.NoDetention)
         {
            DetentionCounter += change;
            if (OwnersHomework != null && OwnersHomework.Cheated)
            {
               if (applyCheatedHomework)
               {
                  DetentionCounter += (SchoolTuning.DetentionChangeCheatedHomework * SimClock.ElapsedTimeInMinutes(ref mLastCheatedHomeworkCheck));
               }
            }

            if (DetentionCounter >= DetentionThreshold)
            {
               ShowOccupationTNS(LocalizeString(OwnerDescription.CreatedSim.IsFemale, "ReceivedDetention", OwnerDescription.CreatedSim));
               CurentDetentionStatus = DetentionStatus.HasDetention;
               ActiveTopic.AddToSim(OwnerDescription.CreatedSim, "Child Cheated on X");
            }
         }
      }

      /// <summary>
      /// Takes the owner out of each classmate's School.Coworkers list. The owner's own list is
      /// left unchanged, and the loop walks a copy of it.
      /// </summary>
      public override void RemoveOwnerFromCoworkers()
      {
         List<SimDescription> tempList = new List<SimDescription>(Coworkers);
         foreach (SimDescription worker in tempList)
         {
            if (worker.CareerManager != null && worker.CareerManager.School != null && worker.CareerManager.School.Coworkers.Contains(OwnerDescription))
            {
               worker.CareerManager.School.Coworkers.Remove(OwnerDescription);
            }
         }
      }

      /// <summary>
      /// Rolls once per school day for an after-school pairing with a classmate. The classmate must
      /// be spawned, live on a different home lot, be unpaired, and be on the same current lot. The
      /// student must not be grounded or already paired. The result either brings the classmate
      /// home or, after the player accepts, sends the student to the classmate's house by one-shot
      /// bus.
      /// </summary>
      public void FriendsAfterSchool()
      {
         Sim sim = OwnerDescription.CreatedSim;

         if (SimToBringOver == null && SimToVisit == null && !mCheckedForVisitingToday && !sim.BuffManager.HasElement(BuffNames.Grounded))
         {
            // The roll is spent even when no classmate qualifies, so later calls that day do
            // nothing.
            mCheckedForVisitingToday = true;

            List<Sim> peopleAtSchool = new List<Sim>();
            List<Sim> friendsAtSchool = new List<Sim>();
            foreach (SimDescription worker in Coworkers)
            {
               Sim coworker = worker.CreatedSim;
               if (coworker != null)
               {
                  // Same home lot excludes housemates. The same-lot test keeps the choice to
                  // classmates actually present, which matters when classmates are spread over
                  // several school lots.
                  if (sim.LotHome != coworker.LotHome && 
                      coworker.School.SimToBringOver == null && 
                      coworker.School.SimToVisit == null && 
                      (sim.LotCurrent == coworker.LotCurrent)) // add same lot condition for Boarding School
                  {
                     peopleAtSchool.Add(coworker);
                     Relationship relationship = Relationship.Get(sim, coworker, false);
                     if (relationship != null)
                     {
                        if (relationship.AreFriends())
                        {
                           friendsAtSchool.Add(coworker);
                        }
                     }
                  }
               }
            }

            if (peopleAtSchool.Count == 0)
            {
               return;
            }

            // A single draw splits into the two bands. With defaults 30/30, a draw of 45 skips
            // bringing and falls into the visit band up to 60.
            float chance = RandomUtil.GetFloat(100);
            if (chance <= SchoolTuning.BringSomeoneHomeChance)
            {
               // Bring a friend home
               if (RandomUtil.RandomChance(SchoolTuning.BringSomeoneHomeFriendChance) && friendsAtSchool.Count > 0)
               {
                  SimToBringOver = RandomUtil.GetRandomObjectFromList(friendsAtSchool);
               }
               else
               {
                  SimToBringOver = RandomUtil.GetRandomObjectFromList(peopleAtSchool);
               }

               if (SimToBringOver != null)
               {
                  {
                     // The pairing is written on both sides: this student's SimToBringOver, and
                     // the classmate's SimToVisit pointing back. That keeps the classmate out of
                     // PickUpYoungsters' regular riders and adds them to this student's.
                     SimToBringOver.School.SimToVisit = sim;
                     if (sim.IsSelectable)
                     {
                        string text = Localization.LocalizeString(SimToBringOver.IsFemale, "Gameplay/Careers/School:" + "FriendComesHomeWithSim", SimToBringOver, sim);
                        StyledNotification.Format format = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, SimToBringOver.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                        StyledNotification.Show(format);
                     }

                     // Creates the relationship if needed. Strangers get the tuned liking boost,
                     // and every pair gets the HasMet bit and a last-talked time of now.
                     Relationship r = sim.GetRelationship(SimToBringOver, true);
                     if (r != null)
                     {
                        if (r.LTR.CurrentLTR == LongTermRelationshipTypes.Stranger)
                        {
                           r.LTR.UpdateLiking(SchoolTuning.kInitialLTRForSimAfterSchool);
                        }
                        r.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.HasMet);
                        r.WhenLastTalked = SimClock.CurrentTime();
                     }
                  }
               }
            }
            else if (chance <= SchoolTuning.BringSomeoneHomeChance + SchoolTuning.VisitSomeonesHouseChance)
            {
               // Ask to visit a friend's house
               List<Sim> peopleWhoCanBeVisited = new List<Sim>();
               List<Sim> friendsWhoCanBeVisited = new List<Sim>();

               // Make sure there are people to visit
               foreach (Sim peopleAtSchoolSim in peopleAtSchool)
               {
                  // Only classmates with a home lot can be visited. If none qualify, the visit is
                  // dropped without asking.
                  if (peopleAtSchoolSim.LotHome != null)
                  {
                     peopleWhoCanBeVisited.Add(peopleAtSchoolSim);
                  }
               }

               foreach (Sim sim2 in friendsAtSchool)
               {
                  if (sim2.LotHome != null)
                  {
                     friendsWhoCanBeVisited.Add(sim2);
                  }
               }

               if (peopleWhoCanBeVisited.Count == 0)
               {
                  return;
               }

               Sim simToVisit;
               if (RandomUtil.RandomChance(SchoolTuning.VisitSomeonesHouseFriendChance) && friendsWhoCanBeVisited.Count > 0)
               {
                  simToVisit = RandomUtil.GetRandomObjectFromList(friendsWhoCanBeVisited);
               }
               else
               {
                  simToVisit = RandomUtil.GetRandomObjectFromList(peopleWhoCanBeVisited);
               }

               // Greets the student on the chosen classmate's home lot before the dialog is shown.
               sim.GreetSimOnLot(simToVisit.LotHome);


               {
                  if (AcceptCancelDialog.Show(Localization.LocalizeString(sim.IsFemale, "Gameplay/Careers/School:" + "VisitFriendsHouse", sim, simToVisit)))
                  {
                     // Visiting reverses the pairing: this student's SimToVisit is the host, and
                     // the host's SimToBringOver is this student.
                     SimToVisit = simToVisit;
                     SimToVisit.School.SimToBringOver = sim;

                     Relationship r = sim.GetRelationship(SimToVisit, true);
                     if (r != null)
                     {
                        if (r.LTR.CurrentLTR == LongTermRelationshipTypes.Stranger)
                        {
                           r.LTR.UpdateLiking(SchoolTuning.kInitialLTRForSimAfterSchool);
                        }
                        r.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.HasMet);
                     }

                     CarpoolManager.CarpoolTuning carpoolTuning = new CarpoolManager.CarpoolTuning();

                     // Pickup is at the end of the school day, and drop-off a further
                     // kHoursBeforeStartCarpoolArrives later. With StartTime 8 and DayLength 7,
                     // pickup is 15. The bus runs from the current lot to the host's home, using
                     // SimsGoingToVisit for riders and SendChildHome on arrival.
                     carpoolTuning.TimeOfPickUp = StartTime + DayLength;
                     carpoolTuning.TimeOfDropOff = StartTime + DayLength + kHoursBeforeStartCarpoolArrives;

                     CarpoolManager.CarpoolData.CreateOneShotCarpool(CarNpcManager.NpcCars.CarBusSchool, SimsGoingToVisit, carpoolTuning, sim.LotCurrent, SimToVisit.LotHome, SendChildHome, kGoToFriendsHouseInteractionName);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Rider list for the visit bus: the host and this student. The lot parameters are ignored.
      /// </summary>
      public List<Sim> SimsGoingToVisit(Lot startLot, Lot destLot, bool bCheckCurrentLot)
      {
         return new List<Sim>()
         {
            OwnerDescription.CreatedSim.School.SimToVisit,
            OwnerDescription.CreatedSim
         };
      }

#region Field Trip
      /// <summary>
      /// Alarm callback that launches the agreed trip. It drops every listed student who has no
      /// spawned Sim, has no school, or is neither at school nor heading there; the last group gets
      /// a FieldTripSkipped TNS. It creates the situation from whoever remains, then clears all
      /// trip statics.
      /// </summary>
      private static void BeginFieldTrip()
      {
         sFieldTripAlarm = AlarmHandle.kInvalidHandle;

         // Removals are gathered first and applied after the loop, because removing from the list
         // while enumerating it would break the enumeration.
         List<SimDescription> simsToRemove = new List<SimDescription>();
         foreach (SimDescription desc in sFieldTripSimDescription)
         {
            Sim sim = desc.CreatedSim;
            if (sim == null || sim.CareerManager.School == null)   
            {
               simsToRemove.Add(desc);
            }
            else {
               School simSchool = sim.School;
               if (!simSchool.IsAtWork && !simSchool.IsSimGoingToWork()) 
               {
                  sim.ShowTNSIfSelectable(TNSNames.FieldTripSkipped, sim, null, sim);
                  simsToRemove.Add(desc);
               }
            }

           
         }
         foreach(SimDescription tempDesc in simsToRemove)
         {
            sFieldTripSimDescription.Remove(tempDesc);
         }

         FieldTripSituation.Create(sFieldTripSimDescription, sAge, sFieldTripSchool, sFieldTripRabbitHole);
         ResetFieldTripStatics();

      }

      public void AttendedFieldTrip()
      {
         mWasOnFieldTrip = true;
      }

      public void HadFieldTrip()
      {
         mHadFieldTripToday = true;
      }
#endregion

      #region Graduation

      public static bool HasGraduated(SimDescription simDesc)
      {
         // Decided only by the GraduationType stored on the description.
         return GraduationTypeUtils.IsTypeGraduated(simDesc.GraduationType);
      }

      /// <summary>
      /// Puts a Sim on today's graduation. Boarding-school students and boarding-school graduates
      /// are ignored. The first call of the day creates the table and schedules the morning notice;
      /// later calls join it. A description may be added only once while its entry is pending,
      /// because Dictionary.Add throws on a repeat key.
      /// </summary>
      public static void GraduateSim(SimDescription simDesc)
      {
         if (simDesc == null || simDesc.IsEnrolledInBoardingSchool() || Sims3.Gameplay.ChildAndTeenUpdates.BoardingSchool.DidSimGraduate(simDesc, Sims3.Gameplay.ChildAndTeenUpdates.BoardingSchool.BoardingSchoolTypes.None, false))
         {
            return;
         }

         if (sGraduatingSims == null)
         {
            sGraduatingSims = new Dictionary<SimDescription, GraduationInformation>();
            float alarmTime = kHourToShowGraduationMessage - SimClock.HoursPassedOfDay;
            AlarmManager.Global.AddAlarm(alarmTime, TimeUnit.Hours, ShowGraduationMessageCallback, "Tell player that graduation is today", AlarmType.AlwaysPersisted, null);
         }
         sGraduatingSims.Add(simDesc, new GraduationInformation());

         // Sims who are graduating should be off of work during the ceremony
         foreach (SimDescription sim in simDesc.Household.SimDescriptions)
         {
            // Household members who already have vacation or leave are not given a further day
            // off. Everyone else with an occupation or school gets one paid day.
            Occupation retailCareer = sim.Occupation;
            if (retailCareer != null)
            {
               if (!retailCareer.HasVacationOrLeave)
               {
                  retailCareer.TakePaidTimeOff(1);
               }
            }

            if (sim.CareerManager != null)
            {
               School school = sim.CareerManager.School;
               if (school != null && !school.HasVacationOrLeave)
               {
                  school.TakePaidTimeOff(1);
               }
            }
         }
      }

      public static bool IsSimGraduating(SimDescription simDesc)
      {
         GraduationInformation graduationInformation;
         // Entries still in CreatedWaitingForCallback count as not graduating, so the ceremony
         // interactions cannot start before CalculateValedictorianAndRewards runs.
         if (sGraduatingSims != null && sGraduatingSims.TryGetValue(simDesc, out graduationInformation) && graduationInformation.State != GraduationState.CreatedWaitingForCallback)
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Graduates everyone whose ceremony has started, then plays one shared sting instead of one
      /// per Sim. It is the valedictorian sting if a selectable valedictorian graduated, otherwise
      /// the generic sting if any selectable Sim graduated, and only when EP4 is installed.
      /// </summary>
      private static void ApplyAllGraduations(AlmaMater almaMater)
      {
         if (sGraduatingSims != null)
         {
            bool valedictorianCreated = false;
            // Iterates a copy, because ApplyGraduation removes each graduate's entry from
            // sGraduatingSims and may set the table to null.
            Dictionary<SimDescription, GraduationInformation> graduatingSimsCopy = new Dictionary<SimDescription, GraduationInformation>(sGraduatingSims);
            bool playedFirstSting = false;
            foreach (KeyValuePair<SimDescription, GraduationInformation> graduation in graduatingSimsCopy)
            {
               if (graduation.Value.State == GraduationState.CeremonyStarted)
               {
                  SimDescription graduator = graduation.Key;
                  bool valedictorian = ApplyGraduation(graduator, almaMater, false);
                  if (graduator.CreatedSim != null && graduator.CreatedSim.IsSelectable)
                  {
                     playedFirstSting = true;
                     if (valedictorian)
                     {
                        valedictorianCreated = true;
                     }
                  }
               }
            }
            if (GameUtils.IsInstalled(ProductVersion.EP4))
            {
               if (valedictorianCreated)
               {
                  Audio.StartSound(kValedictorianSting);
               }
               else if (playedFirstSting)
               {
                  Audio.StartSound(kGraduateSting);
               }
            }
         }
      }

      private static bool ApplyGraduation(SimDescription simDesc, AlmaMater almaMater)
      {
         // Graduates one Sim with its own sting. ApplyAllGraduations uses the three-argument form
         // with the sting off, to play a single shared one.
         return ApplyGraduation(simDesc, almaMater, true);
      }

      /// <summary>
      /// Valedictorians get their buff and a fulfilled BeingValedictorian dream; others get
      /// IGraduated. Spawned siblings get ProudSibling. Spawned parents and their spouses get
      /// ProudParent. Spawned grandparents, found through both, get ProudGrandparent once each.
      /// </summary>
      public static void GiveGraduationBuffs(Sim sim)
      {
         if (sim.SimDescription.GraduationType == GraduationType.Valedictorian)
         {
            sim.BuffManager.AddElement(BuffNames.Valedictorian, Origin.FromGraduatingFirstInClass);
            SleepDreamManager dreamManager = SleepDreamManager.GetSleepDreamManagerForSim(sim);
            if ( dreamManager != null)
            {
               dreamManager.TryForDreamComeTrue(SleepDreamManager.DreamType.BeingValedictorian);
            }
         }
         else
         {
            sim.BuffManager.AddElement(BuffNames.IGraduated, Origin.FromGraduation);
         }

         foreach (IGenealogy sibling in sim.SimDescription.Genealogy.ISiblings)
         {
            SimDescription siblingDescription = sibling.IMiniSimDescription as SimDescription;
            if (siblingDescription != null && siblingDescription.CreatedSim != null)
            {
               siblingDescription.CreatedSim.BuffManager.AddElement(BuffNames.ProudSibling, Origin.FromGraduation);
            }
         }

         List<Sim> grandParents = new List<Sim>();
         foreach (Genealogy parent in sim.SimDescription.Genealogy.Parents)
         {
            SimDescription parentDescription = parent.SimDescription;
            if (parentDescription != null)
            {
               Sim parentSim = parentDescription.CreatedSim;
               if (parentSim != null)
               {
                  parentSim.BuffManager.AddElement(BuffNames.ProudParent, Origin.FromGraduation);
               }
            }
            GrandParentFinderHelper(parent, grandParents);

            Genealogy spouse = parent.Spouse;
            // A parent's spouse who is not already a listed parent is also treated as a parent for
            // the buff, and their own parents join the grandparent search.
            if (spouse != null && !sim.SimDescription.Genealogy.Parents.Contains(spouse))
            {
               parentDescription = spouse.SimDescription;
               if (parentDescription != null)
               {
                  Sim parentSim = parentDescription.CreatedSim;
                  if (parentSim != null)
                  {
                     parentSim.BuffManager.AddElement(BuffNames.ProudParent, Origin.FromGraduation);
                  }
               }
               GrandParentFinderHelper(spouse, grandParents);
            }
         }
         foreach (Sim grandParentSim in grandParents)
         {
            grandParentSim.BuffManager.AddElement(BuffNames.ProudGrandparent, Origin.FromGraduation);
         }
      }

      /// <summary>
      /// Adds the spawned parents of parentGeneology, and each one's spouse who is not already
      /// among those parents, to grandParents. Entries already present are skipped, so no
      /// grandparent gets the buff twice.
      /// </summary>
      private static void GrandParentFinderHelper(Genealogy parentGeneology, List<Sim> grandParents)
      {
         foreach (Genealogy grandParent in parentGeneology.Parents)
         {
            SimDescription grandParentDescription = grandParent.SimDescription;
            if (grandParentDescription != null)
            {
               Sim grandParentSim = grandParentDescription.CreatedSim;
               if (grandParentSim != null && !grandParents.Contains(grandParentSim))
               {
                  grandParents.Add(grandParentSim);
               }
            }

            Genealogy spouse = grandParent.Spouse;
            if (spouse != null && !grandParent.Parents.Contains(spouse))
            {
               grandParentDescription = spouse.SimDescription;
               if (grandParentDescription != null)
               {
                  Sim grandParentSim = grandParentDescription.CreatedSim;
                  if (grandParentSim != null && !grandParents.Contains(grandParentSim))
                  {
                     grandParents.Add(grandParentSim);
                  }
               }
            }
         }
      }

      public static void GiveDiploma(Sim sim, string schoolName, Grade grade)
      {
         DiplomaInitParameters parameters = new DiplomaInitParameters(schoolName, grade, sim);
         // The diploma is built out of the world and must fit in inventory. If it does not, it is
         // destroyed rather than left out of the world.
         IGameObject diploma = GlobalFunctions.CreateObject("sculptureWallDiploma", ProductVersion.EP4, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, parameters);
         if (diploma != null && !sim.TryAddObjectToInventory(diploma))
         {
            diploma.Destroy();
            diploma = null;
         }
      }

      public static void GiveGraduationReward(Sim sim, string schoolName, GraduationReward reward)
      {
         GraduationRewardInitParameters parameters = new GraduationRewardInitParameters(schoolName, reward, sim);
         IGameObject ribbon = GlobalFunctions.CreateObject("sculptureWallRibbonAward", ProductVersion.EP4, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, parameters);
         if (ribbon != null && !sim.TryAddObjectToInventory(ribbon))
         {
            ribbon.Destroy();
            ribbon = null;
         }
      }

      /// <summary>
      /// Finalizes one graduate, who must have an entry in sGraduatingSims. It records graduation
      /// type and alma mater. With EP4 it gives ribbons, a diploma, buffs, a TNS and a
      /// GraduationEvent. It schedules the enrollment lesson for selectable Sims, then removes the
      /// entry and the GraduatedSchool link. Returns whether the Sim was valedictorian.
      /// </summary>
      private static bool ApplyGraduation(SimDescription simDesc, AlmaMater almaMater, bool doSting)
      {
         GraduationInformation graduationInformation = sGraduatingSims[simDesc];
         simDesc.GraduationType = (graduationInformation.IsValedictorian ? GraduationType.Valedictorian : GraduationType.Graduated);
         simDesc.AlmaMater = almaMater;

         string valedictorianString = string.Empty;
         string sting = kGraduateSting;

         // The default name is localized from the AlmaMater enum name. It is replaced by the
         // school building's catalog name when the graduated school still has a location owner.
         simDesc.AlmaMaterName = Localization.LocalizeString("Gameplay/Careers/School:" + almaMater.ToString());
         School school = simDesc.CareerManager.GraduatedSchool;
         if (school != null && school.CareerLoc != null && school.CareerLoc.Owner != null)
         {
            simDesc.AlmaMaterName = school.CareerLoc.Owner.CatalogName;
         }

         if (GameUtils.IsInstalled(ProductVersion.EP4))
         {
            Sim sim = simDesc.CreatedSim;
            if (simDesc.GraduationType == GraduationType.Valedictorian)
            {
               sting = kValedictorianSting;
               valedictorianString += LocalizeString(simDesc.IsFemale, "ValedictorianString");

               if (sim != null)
               {
                  // A valedictorian gets a ribbon with reward None, on top of any trait reward
                  // ribbon given below.
                  GiveGraduationReward(sim, simDesc.AlmaMaterName, GraduationReward.None);
               }
            }

            // The sting is chosen before this test, so turning it off here keeps the text and
            // ribbons but silences the TNS.
            if(!doSting)
            {
               sting = string.Empty;
            }

            if (graduationInformation.Reward != GraduationReward.None)
            {
               string rewardString = LocalizeString(simDesc.IsFemale, graduationInformation.Reward.ToString());
               valedictorianString += LocalizeString(simDesc.IsFemale, "RewardString", rewardString);

               if (sim != null)
               {
                  GiveGraduationReward(sim, simDesc.AlmaMaterName, graduationInformation.Reward);
               }
            }

            valedictorianString += LocalizeString(simDesc.IsFemale, "RandomInspirational");

            if (sim != null)
            {
               // C is the grade used when no GraduatedSchool is recorded. Otherwise the school's
               // current grade is printed and put on the diploma.
               Grade finalGrade = Grade.C;
               if (school != null)
               {
                  finalGrade = school.CurrentGrade();
               }

               string finalGradeString = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Careers/School:Grade" + finalGrade.ToString());
               sim.ShowTNSAndPlayStingIfSelectable(sting, TNSNames.GraduationInfo, null, sim, null, null, simDesc.IsFemale, false, sim, simDesc.AlmaMaterName, finalGradeString, valedictorianString);

               GiveDiploma(sim, simDesc.AlmaMaterName, finalGrade);
               GiveGraduationBuffs(sim);

               EventTracker.SendEvent(new GraduationEvent(sim, finalGrade, simDesc.GraduationType == GraduationType.Valedictorian));
            }
         }

         // A newer graduation cancels any earlier pending lesson alarm, so the lesson fires once,
         // kEnrollUnivTutorialDelayMinutes after the most recent selectable graduate.
         if (simDesc.CreatedSim != null && simDesc.CreatedSim.IsSelectable)
         {
            if (sEnrollInUnivAlarm != AlarmHandle.kInvalidHandle)
            {
               AlarmManager.Global.RemoveAlarm(sEnrollInUnivAlarm);
               sEnrollInUnivAlarm = AlarmHandle.kInvalidHandle;
            }
            sEnrollInUnivAlarm = AlarmManager.Global.AddAlarm(kEnrollUnivTutorialDelayMinutes, TimeUnit.Minutes, TriggerUniversityTutorial, "Enroll In University Tutorial", AlarmType.AlwaysPersisted, null);
         }

         sGraduatingSims.Remove(simDesc);
         // The school link is cleared only after the grade and name have been read above. The
         // table is set back to null once its last entry is gone.
         simDesc.CareerManager.GraduatedSchool = null;
         if (sGraduatingSims.Count == 0)
         {
            sGraduatingSims = null;
         }

         return simDesc.GraduationType == GraduationType.Valedictorian;
      }

      /// <summary>
      /// Rewards are enumerated in CalculateValedictorianAndRewards by unboxing Enum.GetValues
      /// items as uint, which works only while the underlying type stays uint. Each name is also a
      /// localization key in ApplyGraduation.
      /// </summary>
      public enum GraduationReward : uint
      {
         None = 0,
         Arrested,
         MotiveFail,
         TakeOver,
         LifetimeWish,
         OffendOthers,
         BurnDown,
         SportsStar,
         Artistic,
         Novelist,
         SaveTheWorld,
         Hacker,
         NeverLeaveHome,
         Mediocre,
         BigFamily,
         Popular,
         Millionaire,
         ClassClown,
         Electrocuted,
         GetMarried,
         RockStar,
      };

      /// <summary>
      /// Sets every graduate's state to None, picks at most one valedictorian, then gives out trait
      /// rewards. The state change is what makes IsSimGraduating true.
      /// </summary>
      private static void CalculateValedictorianAndRewards()
      {
         List<SimDescription> highestGrades = new List<SimDescription>();
         // Starting at 2 means a candidate needs at least 3 counted days to become valedictorian.
         // The count is the A streak plus the dream modifier.
         int highestDays = 2; // Lowest number to have Honors status is 3

         List<SimDescription> graduatingSims = new List<SimDescription>(sGraduatingSims.Keys);
         foreach (SimDescription gradSim in graduatingSims)
         {
            sGraduatingSims[gradSim].State = GraduationState.None;
            School school = gradSim.CareerManager.GraduatedSchool;
            if (school != null && school.CurrentGrade() == Grade.A)
            {
               // Only graduates whose school still shows an A compete. With streaks 4 and 3, the
               // 4-day student leads alone. A later tie at 4 joins the candidate list, or replaces
               // it when the newcomer is selectable and the current leader is not.
               int numDays = school.mConsecutiveDaysWithA + SleepDreamManager.GetValedictorianModifierForSim(gradSim.CreatedSim);

               if (numDays > highestDays)
               {
                  highestDays = numDays;
                  highestGrades.Clear();
                  highestGrades.Add(gradSim);
               }
               else if (highestGrades.Count > 0 && numDays == highestDays)
               {
                  // Selectable Sims take precedence over non-selectable ones with the same count;
                  // among equals the valedictorian is picked at random from highestGrades.

                  SimDescription proposedValedictorian = highestGrades[0];
                  bool simDescSelectable = (gradSim.CreatedSim != null && gradSim.CreatedSim.IsSelectable);
                  bool proposedValedictorianSelectable = (proposedValedictorian.CreatedSim != null && proposedValedictorian.CreatedSim.IsSelectable);

                  if (simDescSelectable == proposedValedictorianSelectable)
                  {
                     highestGrades.Add(gradSim);
                  }
                  else if (simDescSelectable)
                  {
                     highestGrades.Clear();
                     highestGrades.Add(gradSim);
                  }
               }
            }
         }
         if (highestGrades.Count > 0)
         {
            // Ties are settled by a random pick from the remaining top candidates.
            sGraduatingSims[RandomUtil.GetRandomObjectFromList(highestGrades)].IsValedictorian = true;
         }

         List<GraduationReward> possibleRewards = new List<GraduationReward>();
         foreach (uint grad in Enum.GetValues(typeof(GraduationReward)))
         {
            GraduationReward reward = (GraduationReward)grad;
            if (reward != GraduationReward.None)
            {
               possibleRewards.Add(reward);
            }
         }

         List<SimDescription> potentialRecipients = new List<SimDescription>(sGraduatingSims.Keys);
         // Each pass draws an unused reward, finds graduates without a reward whose traits match,
         // prefers selectable ones, and gives it to one at random. Each reward is used at most
         // once and each graduate gets at most one. The loop ends when rewards or recipients run
         // out.
         while (possibleRewards.Count > 0 && potentialRecipients.Count > 0)
         {
            GraduationReward currentReward = RandomUtil.GetRandomObjectFromList(possibleRewards);

            List<SimDescription> bestFit = new List<SimDescription>();
            foreach (SimDescription gradSim in potentialRecipients)
            {
               bool qualifies = false;
               switch (currentReward)
               {
                  case GraduationReward.Arrested:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Kleptomaniac });
                     break;
                  case GraduationReward.MotiveFail:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Loser });
                     break;
                  case GraduationReward.TakeOver:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Genius, TraitNames.Evil });
                     break;
                  case GraduationReward.LifetimeWish:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Workaholic, TraitNames.Ambitious });
                     break;
                  case GraduationReward.OffendOthers:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Insane, TraitNames.Inappropriate });
                     break;
                  case GraduationReward.BurnDown:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Clumsy, TraitNames.Unlucky, TraitNames.Pyromaniac });
                     break;
                  case GraduationReward.SportsStar:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Athletic });
                     break;
                  case GraduationReward.Artistic:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Artistic });
                     break;
                  case GraduationReward.Novelist:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.BookWorm });
                     break;
                  case GraduationReward.SaveTheWorld:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Brave, TraitNames.Daredevil });
                     break;
                  case GraduationReward.Hacker:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.ComputerWhiz });
                     break;
                  case GraduationReward.NeverLeaveHome:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.CouchPotato, TraitNames.Loner });
                     break;
                  case GraduationReward.Mediocre:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.EasilyImpressed });
                     break;
                  case GraduationReward.BigFamily:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.FamilyOriented });
                     break;
                  case GraduationReward.Popular:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Charismatic, TraitNames.GreatKisser, TraitNames.Flirty, TraitNames.Friendly });
                     break;
                  case GraduationReward.Millionaire:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Frugal, TraitNames.Snob, TraitNames.Diva });
                     break;
                  case GraduationReward.ClassClown:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.GoodSenseOfHumor });
                     break;
                  case GraduationReward.Electrocuted:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Handy });
                     break;
                  case GraduationReward.GetMarried:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.HopelessRomantic });
                     break;
                  case GraduationReward.RockStar:
                     qualifies = gradSim.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.Virtuoso });
                     break;
               }
               if (qualifies)
               {
                  if (bestFit.Count == 0)
                  {
                     bestFit.Add(gradSim);
                  }
                  else
                  {
                     // Make sure selectable Sims always get rewards before non-selectable Sims do.

                     SimDescription proposedValedictorian = bestFit[0];
                     bool simDescSelectable = (gradSim.CreatedSim != null && gradSim.CreatedSim.IsSelectable);
                     bool proposedValedictorianSelectable = (proposedValedictorian.CreatedSim != null && proposedValedictorian.CreatedSim.IsSelectable);

                     if (simDescSelectable == proposedValedictorianSelectable)
                     {
                        bestFit.Add(gradSim);
                     }
                     else if (simDescSelectable)
                     {
                        bestFit.Clear();
                        bestFit.Add(gradSim);
                     }

                  }
               }
            }
            if (bestFit.Count > 0)
            {
               SimDescription winner = RandomUtil.GetRandomObjectFromList(bestFit);
               sGraduatingSims[winner].Reward = currentReward;
               potentialRecipients.Remove(winner);
            }
            possibleRewards.Remove(currentReward);
         }
      }

      /// <summary>
      /// Order of a graduate's states: CreatedWaitingForCallback until the morning callback, None
      /// once rewards are computed, EnRoute when a ceremony is queued, Waiting inside City Hall,
      /// CeremonyStarted once its ceremony stage begins.
      /// </summary>
      public enum GraduationState
      {
         CreatedWaitingForCallback = -1,
         None = 0,
         EnRoute,
         Waiting,
         CeremonyStarted
      };

      public enum DetentionStatus
      {
         NoDetention = 0,
         HasDetention,
         InDetention
      };

      public enum Grade
      {
         /// <summary>
         /// None is -1 so A through F keep 0 to 4. Their names form the Grade localization keys.
         /// </summary>
         None = -1,
         A = 0,
         B,
         C,
         D,
         F
      };

      /// <summary>
      /// Morning alarm. Without any school rabbit hole, every graduate gets NoSchool and the table
      /// is dropped. Otherwise the first selectable graduate found gets the warning TNS, the
      /// forced-start alarm is scheduled and rewards are computed, then the method returns. So
      /// several selectable graduates still produce one alarm and one TNS.
      /// </summary>
      private static void ShowGraduationMessageCallback()
      {
         if (sGraduatingSims != null)
         {
            List<SimDescription> graduatingSimsCopy = new List<SimDescription>(sGraduatingSims.Keys);

            ISchoolRabbitHole[] rabbitHoles = Queries.GetObjects<ISchoolRabbitHole>();
            if (rabbitHoles.Length == 0)
            {
               foreach (SimDescription graduator in graduatingSimsCopy)
               {
                  graduator.GraduationType = GraduationType.NoSchool;
               }
               sGraduatingSims = null;
               return;
            }

            foreach (SimDescription simDesc in graduatingSimsCopy)
            {               
               Sim sim = simDesc.CreatedSim;
               if (sim != null && sim.IsSelectable)
               {
                  sim.ShowTNSIfSelectable(TNSNames.GraduationWarning, null, sim, sim);

                  float alarmTime = kHourToHoldGraduation - SimClock.HoursPassedOfDay;
                  AlarmManager.Global.AddAlarm(alarmTime, TimeUnit.Hours, StartGraduationCallback, "Force graduation", AlarmType.AlwaysPersisted, null);

                  CalculateValedictorianAndRewards();
                  return;
               }
            }

            // If we get here, no playable sims are graduating.
            foreach (SimDescription graduator in graduatingSimsCopy)
            {
               graduator.GraduationType = GraduationType.Graduated;
               if (graduator.CreatedSim != null)
               {
                  graduator.CreatedSim.SetDefaultGraduatedStateIfNeccessary();
               }
            }
            sGraduatingSims = null;
         }
      }

      /// <summary>
      /// Forced start. If any graduate is selectable, every graduate still in state None gets a
      /// ceremony: at the first City Hall if one exists, otherwise in place. With no selectable
      /// graduate, all are marked Graduated and removed.
      /// </summary>
      private static void StartGraduationCallback()
      {
         if (sGraduatingSims != null)
         {
            // If there's one playable sim, they all get ceremonies.
            bool getCeremonies = false;
            List<SimDescription> graduatingSimsCopy = new List<SimDescription>(sGraduatingSims.Keys);
            foreach (SimDescription graduator in graduatingSimsCopy)
            {
               Sim sim = graduator.CreatedSim;
               if (sim != null && sim.IsSelectable)
               {
                  getCeremonies = true;
                  break;
               }
            }
             
            foreach (SimDescription simDesc in graduatingSimsCopy)
            {
               GraduationInformation graduationInformation = sGraduatingSims[simDesc];
               // Entries already past None are skipped, because a graduate who set off on their
               // own is already en route, waiting or in the ceremony.
               if (graduationInformation != null && graduationInformation.State != GraduationState.None)
               {
                  continue;
               }

               if (getCeremonies)
               {
                  InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Aging);

                  List<ICityHall> cityHalls = new List<ICityHall>(Queries.GetObjects<ICityHall>());
                  if (cityHalls.Count > 0)
                  {
                     RabbitHole ceremonyLocation = cityHalls[0] as RabbitHole;

                     if (ceremonyLocation != null)
                     {
                        Sim graduator = simDesc.CreatedSim;
                        if (graduator == null)
                        {
                           graduator = simDesc.Instantiate(ceremonyLocation.LotCurrent); // Create them in a lot so we can set their outfit (which they need before they go to graduation)
                        }

                        // The state is set to EnRoute before queuing, so waiting graduates and
                        // guests see the newcomer as still on the way.
                        sGraduatingSims[simDesc].State = GraduationState.EnRoute;

                        GraduateInCityHall gradEventIntCity = GraduateInCityHall.Singleton.CreateInstance(ceremonyLocation, graduator, priority, true, true) as GraduateInCityHall;                        
                        gradEventIntCity.MustRun = true;
                        graduator.InteractionQueue.Add(gradEventIntCity);
                     }
                  }
                  else
                  {
                     Sim graduator = simDesc.CreatedSim;
                     if (graduator == null)
                     {
                        // Send them off with their valedictorian status, but otherwise be done with them.
                        simDesc.GraduationType = (graduationInformation.IsValedictorian ? GraduationType.Valedictorian : GraduationType.Graduated);
                        sGraduatingSims.Remove(simDesc);
                     }
                     else
                     {
                        GraduateInPlace gradEventInPlace = GraduateInPlace.Singleton.CreateInstance(graduator, graduator, priority, true, false) as GraduateInPlace;
                        graduator.InteractionQueue.Add(gradEventInPlace);
                     }
                  }
               }
               else
               {
                  simDesc.GraduationType = GraduationType.Graduated;
                  Sim sim = simDesc.CreatedSim;
                  if (sim != null)
                  {
                     sim.SetDefaultGraduatedStateIfNeccessary();
                  }

                  sGraduatingSims.Remove(simDesc);
               }

            }
            if (sGraduatingSims.Count == 0)
            {
               sGraduatingSims = null;
            }
         }
      }

      /// <summary>
      /// Returns a temporary outfit key for the graduation uniform, or kInvalidResourceKey when the
      /// Sim is not spawned. Boarding-school graduates get their school's uniform with an af or am
      /// prefix. Others get the party set if they have PartyAnimal, GoodSenseOfHumor or Childish,
      /// otherwise the standard set, with the Elder variant for elders.
      /// </summary>
      public static ResourceKey GraduationUniform(SimDescription simDesc)
      {
         Sim sim = simDesc.CreatedSim;
         if (sim != null)
         {
            ResourceKey outfitKey = ResourceKey.kInvalidResourceKey;
            string outfitName = string.Empty;
            if (Sims3.Gameplay.ChildAndTeenUpdates.BoardingSchool.DidSimGraduate(simDesc, Sims3.Gameplay.ChildAndTeenUpdates.BoardingSchool.BoardingSchoolTypes.None, false))
            {
               Sims3.Gameplay.ChildAndTeenUpdates.BoardingSchool.BoardingSchoolData data;
               Sims3.Gameplay.ChildAndTeenUpdates.BoardingSchool.BoardingSchoolData.sBoardingSchoolDataList.TryGetValue(simDesc.BoardingSchool.GraduatedHigh, out data);
               if (simDesc.IsFemale)
               {
                  outfitName = "af" + data.GraduationUniform;
               }
               else
               {
                  outfitName = "am" + data.GraduationUniform;
               }
               outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(outfitName, ProductVersion.EP4);
            }
            else
            {
               if (simDesc.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.PartyAnimal, TraitNames.GoodSenseOfHumor, TraitNames.Childish }))
               {
                  if (simDesc.IsMale)
                  {
                     outfitName = simDesc.Elder ? kPartyMaleElderGraduationUniform : kPartyMaleGraduationUniform;
                  }
                  else
                  {
                     outfitName = simDesc.Elder ? kPartyFemaleElderGraduationUniform : kPartyFemaleGraduationUniform;
                  }
               }
               else if (simDesc.IsMale)
               {
                  outfitName = simDesc.Elder ? kMaleElderGraduationUniform : kMaleGraduationUniform;
               }
               else
               {
                  outfitName = simDesc.Elder ? kFemaleElderGraduationUniform : kFemaleGraduationUniform;
               }
               outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(outfitName, ProductVersion.EP4);
            }

            if (outfitKey != ResourceKey.kInvalidResourceKey)
            {
               return Sim.CreateAndAddTempOutfit(sim, outfitKey);
            }
         }
         return ResourceKey.kInvalidResourceKey;
      }

      public static void TriggerUniversityTutorial()
      {
         // Clears the stored handle after the lesson fires, so ApplyGraduation does not try to
         // remove an alarm that has already run.
         Tutorialette.TriggerLesson(Lessons.EnrollmentToUniversity, null);
         if (sEnrollInUnivAlarm != AlarmHandle.kInvalidHandle)
         {
            AlarmManager.Global.RemoveAlarm(sEnrollInUnivAlarm);
            sEnrollInUnivAlarm = AlarmHandle.kInvalidHandle;
         }
      }

      protected override bool ExportContent(IPropertyStreamWriter writer)
      {
         writer.WriteInt32(kHashDaysWithA, mConsecutiveDaysWithA);
         return true;
      }

      protected override bool ImportContent(IPropertyStreamReader reader)
      {
         // A stream without the key leaves the streak at 0.
         reader.ReadInt32(kHashDaysWithA, out mConsecutiveDaysWithA, 0);
         return true;
      }

      public void ClearAllAfterschoolActivities()
      {
         AfterschoolActivities = null;
         HasCompletedTeenAfterschoolActivityRecital = false;
         CompletedAfterschoolActivityRecitals = null;
      }

      /// <summary>
      /// Runs only when EP4 is not installed. It then clears the after-school activities and
      /// recital records of every SimDescription that has a school holding any activities.
      /// </summary>
      public static void RemoveAllAfterschoolActivitiesInWorld()
      {
         if (!GameUtils.IsInstalled(ProductVersion.EP4))
         {
            foreach (SimDescription simDesc in Household.EverySimDescription())
            {
               CareerManager manager = simDesc.CareerManager;
               if (manager != null)
               {
                  School school = manager.School;
                  if (school != null && school.AfterschoolActivities != null)
                  {
                     school.ClearAllAfterschoolActivities();
                  }
               }
            }
         }
      }

      #region Graduate In City Hall
      /// <summary>
      /// A graduate's City Hall trip and ceremony. A graduate with no leader gathers the household:
      /// housemates on the same lot follow, other graduates get their own ceremony queued, and
      /// non-graduates attend. After routing, it waits for graduates still on the way, holds the
      /// ceremony stage, and graduates everyone whose ceremony has started.
      /// </summary>
      public class GraduateInCityHall : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>, ISyncViaGroupId, Pools.ICannotStartInPool
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         /// <summary>
         /// The graduate whose route this instance follows. While it is set,
         /// RouteNearEntranceAndIntoBuilding waits, and GetTargetLot reports the Sim's current lot.
         /// </summary>
         private Sim mLeader;
         private bool mWasFollower;
         /// <summary>
         /// Set by the leader during its group route, so that if this queued instance is cleaned
         /// up, Cleanup queues a copy instead of giving up on the ceremony.
         /// </summary>
         private bool mReaddOnClean;
         /// <summary>
         /// Original priority, captured in Init. A re-added copy runs at priority -1 until it
         /// resumes as a follower and gets this value back.
         /// </summary>
         private float mOldPriority;
         /// <summary>
         /// Graduates on the same lot whose queued GraduateInCityHall the leader marks before
         /// routing and unmarks after. Cleanup unmarks them too if the leader ends early.
         /// </summary>
         private List<Sim> mOtherPossibleFollowingGraduates;

         public override void Init(ref InteractionInstanceParameters parameters)
         {
            mOldPriority = parameters.Priority.Value;
            base.Init(ref parameters);
         }

         public override void ConfigureInteraction()
         {
            base.ConfigureInteraction();

            // The wait stage lasts kGraduationWaitLength minutes and the ceremony stage
            // kGraduationLength minutes. InRabbitHole switches to the second by index, so the
            // order matters.
            TimedStage waitStage = new TimedStage(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Abstracts/RabbitHole/GraduateInCityHall:Waiting"), kGraduationWaitLength, false, false, false);
            TimedStage ceremonyStage = new TimedStage(GetInteractionName(), kGraduationLength, true, false, true);
            Stages = new List<Stage>(new Stage[] { waitStage, ceremonyStage });
            ActiveStage = waitStage;
         }

         public override Lot GetTargetLot()
         {
            if (mLeader != null)
            {
               return Actor.LotCurrent;
            }
            return base.GetTargetLot();
         }

         /// <summary>
         /// Sets EnRoute. A graduate already in uniform waits for its leader to finish, then routes
         /// alone if it was a follower. Otherwise it clears fire-related buffs, possibly gathers
         /// the household, changes into uniform and routes with followers. Returns false when the
         /// Sim gets an exit reason.
         /// </summary>
         protected override bool RouteNearEntranceAndIntoBuilding(bool canUseCar, Route.RouteMetaType routeMetaType)
         {
            sGraduatingSims[Actor.SimDescription].State = GraduationState.EnRoute;

            // Being in the graduation outfit means this instance is a re-added follower copy. It
            // blocks until the leader clears mLeader, and returns false if an exit reason arrives
            // while waiting.
            if (Actor.CurrentOutfit.Key == Actor.GraduationOutfitKey)
            {
               while (mLeader != null)
               {
                  if (Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, ExitReason.Default))
                  {
                     return false;
                  }
               }

               if (mWasFollower)
               {
                  mPriority.Value = mOldPriority;
                  return base.RouteNearEntranceAndIntoBuilding(canUseCar, routeMetaType);
               }
            }
            else if (Autonomous)
            {
               Actor.ShowTNSIfSelectable(TNSNames.PushedToAttendGraduationTNS, Actor, null, Actor);
            }

            // Burning or singed states are removed before the ceremony.
            Actor.BuffManager.RemoveElement(BuffNames.OnFire);
            Actor.BuffManager.RemoveElement(BuffNames.Singed);
            Actor.BuffManager.RemoveElement(BuffNames.SingedElectricity);

            List<Sim> followers = new List<Sim>();
            mOtherPossibleFollowingGraduates = new List<Sim>();
            // Only a leader from an ordinary household organizes others. Followers and special
            // households skip straight to the uniform change.
            if (mLeader == null && !Actor.Household.IsSpecialHousehold)
            {
               foreach (Sim member in Actor.Household.Sims)
               {
                  if (member == Actor)
                  {
                     continue;
                  }

                  if (member.LotCurrent == Actor.LotCurrent)
                  {
                     followers.Add(member);
                     if (IsSimGraduating(member.SimDescription))
                     {
                        mOtherPossibleFollowingGraduates.Add(member);
                        // Another graduate on the same lot gets its own ceremony queued next,
                        // unless it already has a city-hall or in-place graduation.
                        if (!member.InteractionQueue.HasInteractionOfType(Singleton) && !member.InteractionQueue.HasInteractionOfType(GraduateInPlace.Singleton))
                        {
                           GraduateInCityHall graduate = Singleton.CreateInstance(Target, member, GetPriority(), false, true) as GraduateInCityHall;
                           graduate.MustRun = true;
                           member.InteractionQueue.AddNext(graduate);
                        }
                     }
                     else if (member.SimDescription.ToddlerOrAbove)
                     {
                        member.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.Force, OutfitCategories.Formal, GetPriority());
                     }
                  }
                  else if (IsSimGraduating(member.SimDescription))
                  {
                     if (!member.InteractionQueue.HasInteractionOfType(Singleton) && !member.InteractionQueue.HasInteractionOfType(GraduateInPlace.Singleton))
                     {
                        InteractionInstance graduate = Singleton.CreateInstance(Target, member, GetPriority(), false, true);
                        graduate.MustRun = true;
                        member.InteractionQueue.Add(graduate);
                     }
                  }
                  else
                  {
                     InteractionInstance attend = AttendGraduation.Singleton.CreateInstance(Target, member, GetPriority(), false, true);
                     member.InteractionQueue.Add(attend);
                  }
               }
            }

            // Each graduate changes into uniform with the spin animation. The key is stored in
            // GraduationOutfitKey so later checks can tell the uniform is on.
            if (Actor.CurrentOutfit.Key != Actor.GraduationOutfitKey)
            {
               ResourceKey outfitKey = GraduationUniform(Actor.SimDescription);
               if (outfitKey != ResourceKey.kInvalidResourceKey)
               {
                  Actor.GraduationOutfitKey = outfitKey;
                  Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(Actor, outfitKey);
                  helper.OverrideProductVersion = kGraduationSpinProductVersion;
                  helper.OverrideAnimation = kGraduationSpinAnimation;
                  Actor.SwitchToOutfitWithSpin(helper);
               }
            }

            AddCarryingPosturePrecondition(this);

            if (!Actor.HasExitReason() && mLeader == null)
            {
               // Marks each other graduate's queued ceremony as a follower of this Actor that
               // should be re-added, for the length of the group route, then unmarks it once
               // RouteOutside returns.
               foreach (Sim graduate in mOtherPossibleFollowingGraduates)
               {
                  foreach (InteractionInstance instance in graduate.InteractionQueue.InteractionList)
                  {
                     GraduateInCityHall follower = instance as GraduateInCityHall;
                     if (follower != null)
                     {
                        follower.mReaddOnClean = true;
                        follower.mLeader = Actor;
                        follower.mWasFollower = true;
                        break;
                     }
                  }
               }

               Target.RouteOutside(Actor, followers);
               Lot.ValidateFollowers(followers);

               foreach (Sim graduate in mOtherPossibleFollowingGraduates)
               {
                  foreach (InteractionInstance instance in graduate.InteractionQueue.InteractionList)
                  {
                     GraduateInCityHall follower = instance as GraduateInCityHall;
                     if (follower != null)
                     {
                        follower.mReaddOnClean = false;
                        follower.mLeader = null;
                        break;
                     }
                  }
               }

               // Non-graduating followers who arrived with the leader are now sent to watch,
               // before the leader enters the building.
               if (!Actor.HasExitReason())
               {
                  foreach (Sim follower in followers)
                  {
                     if (!IsSimGraduating(follower.SimDescription))
                     {
                        InteractionInstance attend = AttendGraduation.Singleton.CreateInstance(Target, follower, GetPriority(), false, true);
                        follower.InteractionQueue.Add(attend);
                     }
                  }
                  return base.RouteNearEntranceAndIntoBuilding(canUseCar, routeMetaType);
               }
            }
            return false;
         }

         /// <summary>
         /// Marks this graduate as Waiting. If others are still en route and no ceremony has begun,
         /// it loops in the wait stage until WaitingLoopDel sees nobody en route. It then enters
         /// the ceremony stage, sets CeremonyStarted and loops. Finally it graduates every graduate
         /// whose ceremony started, this one included.
         /// </summary>
         protected override bool InRabbitHole()
         {
            GraduationInformation graduationInformation = sGraduatingSims[Actor.SimDescription];
            graduationInformation.State = GraduationState.Waiting;
            ActiveStage.Start();

            BeginCommodityUpdates();

            bool anyGraduatesEnRoute = false;
            // Any started ceremony overrides the en-route flag and ends the scan, so a late
            // arrival joins a ceremony already running instead of holding it up.
            foreach (GraduationInformation graduation in sGraduatingSims.Values)
            {
               if (graduation.State == GraduationState.EnRoute)
               {
                  anyGraduatesEnRoute = true;
               }
               if (graduation.State == GraduationState.CeremonyStarted)
               {
                  anyGraduatesEnRoute = false;
                  break;
               }
            }

            bool exitStatus = true;
            if (anyGraduatesEnRoute)
            {
               exitStatus = DoLoop(ExitReason.Default, new InsideLoopFunction(WaitingLoopDel), null);
            }
            if (exitStatus)
            {
               if (!anyGraduatesEnRoute || Actor.HasExitReason(ExitReason.StageComplete))
               {
                  Actor.RemoveExitReason(ExitReason.StageComplete);
                  ActiveStage = GetStages()[1];
                  ActiveStage.Start();

                  // The check runs before this graduate's own state becomes CeremonyStarted, so
                  // only the first graduate to reach the ceremony starts the City Hall effects.
                  if (!CeremonyInProgress())
                  {
                     (Target as ICityHall).StartGraduationSFX();
                  }
                  graduationInformation.State = GraduationState.CeremonyStarted;
                  exitStatus = DoLoop(ExitReason.Default);
               }
            }
            EndCommodityUpdates(exitStatus);

            ApplyAllGraduations(AlmaMater.Normal);
            return exitStatus;
         }

         /// <summary>
         /// Runs when the interaction ends. A leader unmarks its followers. A Sim still graduating
         /// is either re-queued as a low-priority follower copy (when marked, and not cancelled by
         /// the user) or reset to None, with attendees cancelled if no household member still has a
         /// ceremony queued. An autonomous Sim in that case falls back to graduating in place. A
         /// Sim who has graduated tosses the diploma when EP4 is installed.
         /// </summary>
         public override void Cleanup()
         {
            if (Actor.SimDescription.CreatedSim != null)
            {
               if (mOtherPossibleFollowingGraduates != null && mLeader == null)
               {
                  foreach (Sim graduate in mOtherPossibleFollowingGraduates)
                  {
                     foreach (InteractionInstance instance in graduate.InteractionQueue.InteractionList)
                     {
                        GraduateInCityHall follower = instance as GraduateInCityHall;
                        if (follower != null)
                        {
                           follower.mReaddOnClean = false;
                           follower.mLeader = null;
                           break;
                        }
                     }
                  }
               }

               if (IsSimGraduating(Actor.SimDescription))
               {
                  if (mReaddOnClean && CancelledReason != ExitReason.UserCanceled)
                  {
                     // The copy keeps leader, follower and re-add flags and runs at priority -1.
                     // Its original priority is saved so RouteNearEntranceAndIntoBuilding can
                     // restore it.
                     GraduateInCityHall readded = Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as GraduateInCityHall;
                     readded.mLeader = mLeader;
                     readded.mWasFollower = mWasFollower;
                     readded.mReaddOnClean = mReaddOnClean;
                     readded.mOldPriority = readded.mPriority.Value;
                     readded.mPriority.Value = -1f;
                     AddCarryingPosturePrecondition(readded);
                     Actor.InteractionQueue.Add(readded);
                     base.Cleanup();
                     return;
                  }

                  // None makes the graduate eligible again for StartGraduationCallback's scan and
                  // for IsSimGraduating, without any ceremony credit.
                  sGraduatingSims[Actor.SimDescription].State = GraduationState.None;

                  bool otherGraduateQueued = false;
                  if (Actor.Household != null)
                  {
                     foreach (Sim member in Actor.Household.Sims)
                     {
                        if (member != Actor && member.InteractionQueue.HasInteractionOfType(InteractionDefinition))
                        {
                           otherGraduateQueued = true;
                           break;
                        }
                     }

                     if (!otherGraduateQueued)
                     {
                        foreach (Sim member in Actor.Household.Sims)
                        {
                           if (member != Actor)
                           {
                              member.InteractionQueue.CancelAllInteractionsByType(AttendGraduation.Singleton);
                           }
                        }
                     }
                  }

                  if (Autonomous)
                  {
                     InteractionInstance graduateInPlace = GraduateInPlace.Singleton.CreateInstance(Actor, Actor, GetPriority(), true, false);
                     graduateInPlace.MustRun = true;
                     Actor.InteractionQueue.Add(graduateInPlace);
                  }
               }
               else if (GameUtils.IsInstalled(ProductVersion.EP4))
               {
                  InteractionInstance tossDiploma = TossDiploma.Singleton.CreateInstance(Actor, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                  Actor.InteractionQueue.PushAsContinuation(tossDiploma, Autonomous);
               }
            }

            // City Hall effects stop only once no graduate is still in CeremonyStarted.
            if (!CeremonyInProgress())
            {
               (Target as ICityHall).EndGraduationSFX();
            }
            base.Cleanup();
         }

         private bool CeremonyInProgress()
         {
            if (sGraduatingSims != null)
            {
               foreach (GraduationInformation graduation in sGraduatingSims.Values)
               {
                  if (graduation.State == GraduationState.CeremonyStarted)
                  {
                     return true;
                  }
               }
            }
            return false;
         }

         /// <summary>
         /// Runs on each wait-stage tick. Once no graduate is en route, or any ceremony has
         /// started, it adds StageComplete so InRabbitHole moves on to the ceremony.
         /// </summary>
         private void WaitingLoopDel(StateMachineClient smc, LoopData loopData)
         {
            bool anyGraduatesEnRoute = false;
            foreach (GraduationInformation graduation in sGraduatingSims.Values)
            {
               if (graduation.State == GraduationState.EnRoute)
               {
                  anyGraduatesEnRoute = true;
               }
               if (graduation.State == GraduationState.CeremonyStarted)
               {
                  anyGraduatesEnRoute = false;
                  break;
               }
            }
            if (!anyGraduatesEnRoute)
            {
               Actor.AddExitReason(ExitReason.StageComplete);
            }
         }

         /// <summary>
         /// Allows the Sim to attend either standing or carrying a child.
         /// </summary>
         private void AddCarryingPosturePrecondition(InteractionInstance ii)
         {
            PosturePreconditionOptionsData options = new PosturePreconditionOptionsData();
            PosturePreconditionSetData posture = new PosturePreconditionSetData(CommodityKind.Standing, 1f);
            options.AddOption(posture);
            posture = new PosturePreconditionSetData(CommodityKind.CarryingChild, 0f);
            options.AddOption(posture);
            ii.PosturePreconditions = new PreconditionOptions(options);
         }

         private sealed class Definition : InteractionDefinition<Sim, RabbitHole, GraduateInCityHall>
         {
            /// <summary>
            /// Offered only to graduating Sims. A Sim whose queue already holds this definition
            /// passes, so the queued instance itself is not refused.
            /// </summary>
            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               if (!IsSimGraduating(a.SimDescription))
               {
                  return false;
               }
               foreach (InteractionInstance interaction in a.InteractionQueue.InteractionList)
               {
                  if (interaction.InteractionDefinition == this)
                  {
                     return true;
                  }
               }
               return !a.InteractionQueue.HasInteractionOfType(this);
            }
         }
      }
      #endregion

      /// <summary>
      /// Graduation without City Hall. It puts on the uniform if needed, finalizes the graduation
      /// with its own sting, and queues the diploma toss as a continuation when EP4 is installed.
      /// </summary>
      public class GraduateInPlace : Interaction<Sim, IGameObject>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         #region Localization
         private const string sLocalizationKey = "Gameplay/Careers/School/GraduateInPlace";
         private static string LocalizeString(string name, params object[] parameters)
         {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
         }
         #endregion

         protected override bool Run()
         {
            if (Actor.CurrentOutfit.Key != Actor.GraduationOutfitKey)
            {
               ResourceKey outfitKey = GraduationUniform(Actor.SimDescription);
               if (outfitKey != ResourceKey.kInvalidResourceKey)
               {
                  Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(Actor, outfitKey);
                  Actor.GraduationOutfitKey = outfitKey;
                  helper.OverrideProductVersion = kGraduationSpinProductVersion;
                  helper.OverrideAnimation = kGraduationSpinAnimation;
                  Actor.SwitchToOutfitWithSpin(helper);
               }            
            }
            
            ApplyGraduation(Actor.SimDescription, AlmaMater.Normal);

            if (GameUtils.IsInstalled(ProductVersion.EP4))
            {
               InteractionInstance tossDiploma = TossDiploma.Singleton.CreateInstance(Actor, Actor, GetPriority(), Autonomous, CancellableByPlayer);               
               Actor.InteractionQueue.PushAsContinuation(tossDiploma, true);
            }
            
            return true;
         }

         [DoesntRequireTuning]
         private sealed class Definition : InteractionDefinition<Sim, IGameObject, GraduateInPlace>
         {
            protected override string GetInteractionName(Sim a, IGameObject target, Autonomy.InteractionObjectPair interaction)
            {
               return GraduateInPlace.LocalizeString("InteractionName");
            }
            
            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {           
               return true;
            }
         }
      }

      /// <summary>
      /// Lets a Sim queued to graduate in place switch to City Hall. It cancels the in-place
      /// graduation, marks the Sim EnRoute and queues GraduateInCityHall. The test requires EP4, a
      /// graduating Sim, an in-place graduation queued and no City Hall one.
      /// </summary>
      public class PushGraduateInCityHall : ImmediateInteraction<Sim, RabbitHole>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         protected override bool Run()
         {
            Actor.InteractionQueue.CancelAllInteractionsByType(School.GraduateInPlace.Singleton);

            sGraduatingSims[Actor.SimDescription].State = School.GraduationState.EnRoute;
            GraduateInCityHall switchEventToCity = School.GraduateInCityHall.Singleton.CreateInstance(Target, Actor, GetPriority(), true, true) as GraduateInCityHall;
            Actor.InteractionQueue.Add(switchEventToCity);

            return true;
         }

         [DoesntRequireTuning]
         private sealed class Definition : InteractionDefinition<Sim, RabbitHole, PushGraduateInCityHall>
         {
            protected override string GetInteractionName(Sim a, RabbitHole target, Autonomy.InteractionObjectPair interaction)
            {
               return Localization.LocalizeString("Gameplay/Abstracts/RabbitHole/GraduateInCityHall:InteractionName");
            }

            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               if (GameUtils.IsInstalled(ProductVersion.EP4))
               {
                  if (IsSimGraduating(a.SimDescription))
                  {
                     if (a.InteractionQueue.HasInteractionOfType(GraduateInPlace.Singleton))
                     {
                        if (!a.InteractionQueue.HasInteractionOfType(GraduateInCityHall.Singleton))
                        {
                           return true;
                        }
                     }
                  }
               }
               return false;
            }
         }
      }

      #region Sleep In Class Tone
      /// <summary>
      /// Offered only while the Sim is Sleepy, Tired or Exhausted and not in detention. While
      /// active it adds energy at kEnergyPerSimHour and lowers the performance rate by
      /// kPerformanceModifier. Each OnTimePassed call adds DetentionChangeSleepInClass to the
      /// counter.
      /// </summary>
      public class SleepInClassTone : CareerTone
      {
         [TunableComment("Range: 0 to 100.0f.  Description:  This tunable value is the amount of energy the Sim will gain per hour while using the 'sleep in ready room' tone.")]
         [TunableAttribute]
         private static float kEnergyPerSimHour = 20;

         private MotiveDelta energyDelta;

         [TunableAttribute]
         private static float kPerformanceModifier = -5;

         public class Definition : CareerToneDefinition
         {

            public Definition(string toneName) : base(toneName) { }

            protected override CareerTone CreateToneOverride()
            {
               return new SleepInClassTone();
            }
         }

         public override bool Test(InteractionInstance inst, out StringDelegate reason)
         {
            reason = null;
            School school = Career as School;
            if (school.CurentDetentionStatus == DetentionStatus.InDetention)
            {
               return false;
            }
            if (Career.OwnerDescription.CreatedSim != null)
            {
               if (Career.OwnerDescription.CreatedSim.BuffManager.HasElement(BuffNames.Sleepy) ||
                   Career.OwnerDescription.CreatedSim.BuffManager.HasElement(BuffNames.Tired) ||
                   Career.OwnerDescription.CreatedSim.BuffManager.HasElement(BuffNames.Exhausted))
               {
                  return true;
               }
            }
            return false;
         }

         protected override void BeginCareerTone(InteractionInstance interactionInstance)
         {
            energyDelta = interactionInstance.AddMotiveDelta(CommodityKind.Energy, kEnergyPerSimHour);
            // EndCareerTone subtracts the same modifier, so Begin and End must stay paired and the
            // tunable must not change while the tone is active.
            Career.PerformanceBonusPerHour += kPerformanceModifier;
         }

         public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
         {
            School school = Career as School;
            school.UpdateDetention(school.SchoolTuning.DetentionChangeSleepInClass, false);
         }

         protected override void EndCareerTone(InteractionInstance interactionInstance)
         {
            interactionInstance.RemoveMotiveDelta(energyDelta);
            Career.PerformanceBonusPerHour -= kPerformanceModifier;
         }

		 public SleepInClassTone() {}
      }
    #endregion
      #region Work on Late Homework Tone
      /// <summary>
      /// Offered when homework exists and is unfinished and the Sim is not in detention. It works
      /// on the homework during class, adds the homework detention change each tick, and blocks the
      /// do_homework dream while active.
      /// </summary>
      public class WorkOnLateHomeworkTone : CareerTone
      {
         [TunableAttribute]
         private static float kPerformanceModifier = 0;

         public class Definition : CareerToneDefinition
         {

            public Definition(string toneName) : base(toneName) { }

            protected override CareerTone CreateToneOverride()
            {
               return new WorkOnLateHomeworkTone();
            }
         }

         public override bool Test(InteractionInstance inst, out StringDelegate reason)
         {
            reason = null;
            School school = Career as School;
            if (school.CurentDetentionStatus == DetentionStatus.InDetention)
            {
               return false;
            }
            return (school.OwnersHomework != null && !school.OwnersHomework.IsComplete());
         }

         protected override void BeginCareerTone(InteractionInstance interactionInstance)
         {
            Career.PerformanceBonusPerHour += kPerformanceModifier;
            interactionInstance.AddExcludedDream(DreamNames.do_homework);
         }

         public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
         {
            School school = Career as School;
            school.UpdateDetention(school.SchoolTuning.DetentionChangeWorkOnHomework, false);
            // Progress uses the homework's own completion rate for this Sim. Once complete, it
            // sends kDidHomework and clears the current tone, which ends this tone.
            float workRate = school.OwnersHomework.GetCompletionRate(school.OwnerDescription.CreatedSim, false, false);
            school.OwnersHomework.UpdateProgress(null, workRate, deltaTime);
            if (school.OwnersHomework != null)
            {
               if (school.OwnersHomework.IsComplete())
               {
                  EventTracker.SendEvent(EventTypeId.kDidHomework, school.OwnerDescription.CreatedSim, school.OwnersHomework);
                  interactionInstance.CurrentTone = null;
               }
            }
         }

         protected override void EndCareerTone(InteractionInstance interactionInstance)
         {
            Career.PerformanceBonusPerHour -= kPerformanceModifier;
            interactionInstance.RemoveExcludedDream(DreamNames.do_homework);
         }

		 public WorkOnLateHomeworkTone() {}
      }
      #endregion
      #region Detetnion Tone
      /// <summary>
      /// The three detention tones share one rule: they are offered only in InDetention. Their
      /// performance modifiers default to 0, and their OnTimePassed does nothing.
      /// </summary>
      public class DetentionTone1 : CareerTone
      {
         public class Definition : CareerToneDefinition
         {
            public Definition(string toneName) : base(toneName) { }

            protected override CareerTone CreateToneOverride()
            {
               return new DetentionTone1();
            }
         }

         [TunableAttribute]
         private static float kPerformanceModifier = 0;

         public override bool Test(InteractionInstance inst, out StringDelegate reason)
         {
            reason = null;
            School school = Career as School;
            return (school.CurentDetentionStatus == DetentionStatus.InDetention);
         }

         protected override void BeginCareerTone(InteractionInstance interactionInstance)
         {
            Career.PerformanceBonusPerHour += kPerformanceModifier;
         }

         public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
         {
         }

         protected override void EndCareerTone(InteractionInstance interactionInstance)
         {
            Career.PerformanceBonusPerHour -= kPerformanceModifier;
         }

		 public DetentionTone1() {}
      }

      public class DetentionTone2 : CareerTone
      {
         public class Definition : CareerToneDefinition
         {
            public Definition(string toneName) : base(toneName) { }

            protected override CareerTone CreateToneOverride()
            {
               return new DetentionTone2();
            }
         }

         [TunableAttribute]
         private static float kPerformanceModifier = 0;

         public override bool Test(InteractionInstance inst, out StringDelegate reason)
         {
            reason = null;
            School school = Career as School;
            return (school.CurentDetentionStatus == DetentionStatus.InDetention);
         }

         protected override void BeginCareerTone(InteractionInstance interactionInstance)
         {
            Career.PerformanceBonusPerHour += kPerformanceModifier;
         }

         public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
         {
         }

         protected override void EndCareerTone(InteractionInstance interactionInstance)
         {
            Career.PerformanceBonusPerHour -= kPerformanceModifier;
         }

		 public DetentionTone2() {}
      }

      public class DetentionTone3 : CareerTone
      {
         public class Definition : CareerToneDefinition
         {
            public Definition(string toneName) : base(toneName) { }

            protected override CareerTone CreateToneOverride()
            {
               return new DetentionTone3();
            }
         }
         [TunableAttribute]
         private static float kPerformanceModifier = 0;

         public override bool Test(InteractionInstance inst, out StringDelegate reason)
         {
            reason = null;
            School school = Career as School;
            return (school.CurentDetentionStatus == DetentionStatus.InDetention);
         }

         protected override void BeginCareerTone(InteractionInstance interactionInstance)
         {
            Career.PerformanceBonusPerHour += kPerformanceModifier;
         }

         public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
         {
         }

         protected override void EndCareerTone(InteractionInstance interactionInstance)
         {
            Career.PerformanceBonusPerHour -= kPerformanceModifier;
         }

		 public DetentionTone3() {}
      }
      #endregion
      #region Metric

      /// <summary>
      /// Homework performance metric: the homework's PercentComplete, or a fixed 50 when the
      /// student has no homework object.
      /// </summary>
      public class MetricHomework : PerfMetric
      {
         public MetricHomework(XmlDbRow row, int metricNumber)
            : base(row, metricNumber)
         {
         }

         protected override float FindMetricValue(Career career)
         {
            if (career is School && (career as School).OwnersHomework != null)
            {
               return (career as School).OwnersHomework.PercentComplete;
            }
            else if ((career as School).OwnersHomework == null)
            {
               return 50f; // better performance than completing all homework, since they didn't even need to do homework!
            }
            return 0f;
         }

         public override string MetricTitle(Career career)
         {
            return Localization.LocalizeString("Gameplay/Careers/Metrics:TitleHomework");
         }

         public override string MetricDescription(Career career)
         {
            return Localization.LocalizeString("Gameplay/Careers/Metrics:DescriptionHomework");
         }
      }
      #endregion

      #region Attend Graduation
      /// <summary>
      /// A non-graduating guest. It changes into formal wear, waits in the wait stage for graduates
      /// still on the way, then watches while any ceremony is running. It always returns true.
      /// </summary>
      public class AttendGraduation : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         /// <summary>
         /// Set when a graduate is seen in Waiting, either at entry or during the loop. The first
         /// sighting in the loop restarts the wait timer once, so guests wait the full
         /// kGraduationWaitLength after the first arrival.
         /// </summary>
         bool mGraduateArrived = false;

         public override void ConfigureInteraction()
         {
            base.ConfigureInteraction();

            TimedStage waitStage = new TimedStage(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Abstracts/RabbitHole/AttendGraduation:Waiting"), kGraduationWaitLength, false, false, false);
            TimedStage watchStage = new TimedStage(GetInteractionName(), kGraduationLength, true, false, true);
            Stages = new List<Interactions.Stage>(new Stage[] { waitStage, watchStage });
            ActiveStage = waitStage;
         }


         protected override bool RouteNearEntranceAndIntoBuilding(bool canUseCar, Route.RouteMetaType routeMetaType)
         {
            Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Formal);
            return base.RouteNearEntranceAndIntoBuilding(canUseCar, routeMetaType);
         }

         protected override bool InRabbitHole()
         {
            ActiveStage.Start();

            // Returns false at once if the graduation table is already gone.
            if (sGraduatingSims == null)
            {
               return false;
            }

            BeginCommodityUpdates();

            bool anyGraduatesEnRoute = false;
            foreach (GraduationInformation graduation in sGraduatingSims.Values)
            {
               if (graduation.State == GraduationState.EnRoute)
               {
                  anyGraduatesEnRoute = true;
               }
               if (graduation.State == GraduationState.Waiting)
               {
                  mGraduateArrived = true;
               }
               if (graduation.State == GraduationState.CeremonyStarted)
               {
                  anyGraduatesEnRoute = false;
                  break;
               }
            }

            bool exitStatus = true;
            if (anyGraduatesEnRoute == true)
            {
               exitStatus = DoLoop(Sims3.Gameplay.Actors.ExitReason.Default, new InsideLoopFunction(WaitingLoopDel), null);
            }
            if (exitStatus)
            {
               if (!anyGraduatesEnRoute || Actor.HasExitReason(ExitReason.StageComplete))
               {
                  // The watch stage runs only while the table still has entries.
                  if (sGraduatingSims != null && sGraduatingSims.Count > 0)
			      {
                     Actor.RemoveExitReason(ExitReason.StageComplete);
                     ActiveStage = GetStages()[1];
                     ActiveStage.Start();
				     exitStatus = DoLoop(Sims3.Gameplay.Actors.ExitReason.Default, new InsideLoopFunction(WatchingLoopDel), null);
			      }
               }
            }
            EndCommodityUpdates(exitStatus);

            return true;
         }

         private void WaitingLoopDel(StateMachineClient smc, LoopData loopData)
         {
            // The table may have emptied during the wait; then nobody is en route.
            if (sGraduatingSims == null)
            {
               Actor.AddExitReason(ExitReason.StageComplete);
               return;
            }
            bool anyGraduatesEnRoute = false;
            foreach (GraduationInformation graduation in sGraduatingSims.Values)
            {
               if (graduation.State == GraduationState.EnRoute)
               {
                  anyGraduatesEnRoute = true;
               }
               if (graduation.State == GraduationState.Waiting && !mGraduateArrived)
               {
                  TimedStage waitStage = ActiveStage as TimedStage;
                  waitStage.ResetCompletionTime(School.kGraduationWaitLength);
                  mGraduateArrived = true;
               }
               if (graduation.State == GraduationState.CeremonyStarted)
               {
                  anyGraduatesEnRoute = false;
                  break;
               }
            }
            if (!anyGraduatesEnRoute)
            {
               Actor.AddExitReason(ExitReason.StageComplete);
            }
         }

         /// <summary>
         /// Ends the watch stage once no graduate is still in CeremonyStarted, which happens as
         /// ApplyAllGraduations removes their entries.
         /// </summary>
         private void WatchingLoopDel(StateMachineClient smc, LoopData loopData)
         {
            bool ceremonyStarted = false;
            if (sGraduatingSims != null)
            {
               foreach (GraduationInformation graduation in sGraduatingSims.Values)
               {
                  if (graduation.State == GraduationState.CeremonyStarted)
                  {
                     ceremonyStarted = true;
                     break;
                  }
               }
            }

            if (!ceremonyStarted)
            {
               Actor.AddExitReason(ExitReason.StageComplete);
            }
         }

         private sealed class Definition : InteractionDefinition<Sim, RabbitHole, AttendGraduation>
         {
            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               // Refused for graduating Sims. Otherwise it allows the instance already queued, but
               // not a second one.
               if (IsSimGraduating(a.SimDescription))
               {
                  return false;
               }
               foreach (InteractionInstance interaction in a.InteractionQueue.InteractionList)
               {
                  if (interaction.InteractionDefinition == this)
                  {
                     return true;
                  }
               }
               if (a.InteractionQueue.HasInteractionOfType(this))
               {
                  return false;
               }
               return true;
            }
         }
      }
      #endregion
      #region SwitchToGraduationOutfit
      /// <summary>
      /// Puts on the graduation uniform with the spin animation and stores its key, for use from
      /// the "Outfits..." menu path. If no uniform key can be built, it does nothing and still
      /// succeeds.
      /// </summary>
      public class SwitchToGraduationOutfit : Interaction<Sim, IGameObject>
      {
         public static readonly InteractionDefinition Singleton = new Definition();

         protected override bool Run()
         {
            ResourceKey outfitKey = GraduationUniform(Actor.SimDescription);
            if (outfitKey != ResourceKey.kInvalidResourceKey)
            {
               Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(Actor, outfitKey);
               Actor.GraduationOutfitKey = outfitKey;
               helper.OverrideProductVersion = kGraduationSpinProductVersion;
               helper.OverrideAnimation = kGraduationSpinAnimation;
               Actor.SwitchToOutfitWithSpin(helper);
            }
            return true;
         }

         [DoesntRequireTuning]
         private sealed class Definition : InteractionDefinition<Sim, IGameObject, SwitchToGraduationOutfit>
         {
            protected override string GetInteractionName(Sim a, IGameObject target, Autonomy.InteractionObjectPair interaction)
            {
               return "Switch To Outfit";
            }

            public override string[] GetPath(bool isFemale)
            {
               return new string[] { "Outfits..." };
            }

            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               return true;
            }
         }
      }
      #endregion
      #region Toss Diploma

      public class TossDiploma : Interaction<Sim, Sim>
      {

         public static readonly ISoloInteractionDefinition Singleton = new Definition();

         #region Interaction Methods

         /// <summary>
         /// Plays the TossDiploma state machine from Enter to Exit around commodity updates. It
         /// returns false without animating if the Sim already has a default exit reason.
         /// </summary>
         protected override bool Run()
         {
            this.StandardEntry(false);
            this.EnterStateMachine("TossDiploma", "Enter", "x");

            if (base.Actor.HasExitReason(ExitReason.Default))
            {
               this.StandardExit(false, false);

               return false;
            }

            this.BeginCommodityUpdates();

            this.AnimateSim("Exit");

            this.EndCommodityUpdates(true);

            this.StandardExit(false, false);

            return true;
         }

         #endregion


         private sealed class Definition : SoloSimInteractionDefinition<Sims3.Gameplay.Careers.School.TossDiploma>
         {


            #region InteractionDefinition Methods

            protected override bool Test(Sim actor,
                                         Sim target,
                                         bool isAutonomous,
                                         ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
               // Available only while the Sim is wearing the outfit recorded as its graduation
               // uniform and EP4 is installed.
               return (actor.GraduationOutfitKey == actor.CurrentOutfit.Key) && Sims3.SimIFace.GameUtils.IsInstalled(ProductVersion.EP4);
            }
            #endregion
         }
      }
      #endregion
      #endregion
   }
}
