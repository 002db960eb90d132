/*
 * Runs a Sim's university term as an occupation. Enrolment acquires the career, picks or reuses a
 * degree, hands out inventory items and builds a fixed schedule of course specs. Each day, the
 * alarm two hours before the first course calls CreateCoursesForToday. That method sets one spawn
 * alarm per course running that day, and each alarm creates a rabbit-hole or situation job shortly
 * before the course starts. Academic performance is a motive that is turned into a percentage and
 * a letter grade, and it is committed to the degree when the term ends. Persisted static tables
 * link students of one degree to each other and to one professor per degree, and RefreshProfessors
 * refills those professor entries.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Controller.HUD;

namespace Sims3.Gameplay.Academics
{
    [Persistable]
    public class AcademicCareer : ActiveCareer.ActiveCareer
    {
        // Static functions
        private static string LocalizeString(string name, params object[] parameters)
        {
            // Prefixes the name with this class's localization key and a colon, so
            // "AttendingCourse" is looked up as
            // "Gameplay/Academics/AcademicCareer:AttendingCourse".
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Same key building as the overload above, but passes the Sim's sex so gendered string
        /// variants can be picked.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        // statics
        #region University events

        public enum TermLength : uint
        {
            /// <summary>
            /// Zero means no term has been chosen. EnrollInAcademicCareer casts the dialog's
            /// integer straight into this enum, and DaysUntilFinals returns -1 for this value and
            /// for any length other than one or two weeks.
            /// </summary>
            kInvalid = 0,
            kOneWeek = 1,
            kTwoWeeks = 2,
            kThreeWeeks = 3,
            kFourWeeks = 4,
            /// <summary>
            /// Sits one past the last real length (four weeks) and is not used as a length in this
            /// class.
            /// </summary>
            kMax
        }

        /// <summary>
        /// A single term length shared by every student. EnrollInAcademicCareer writes it,
        /// ClearStatics resets it to kInvalid, and it is cast to uint when credits are computed at
        /// term end.
        /// </summary>
        [PersistableStatic(true)]
        public static TermLength sTermLengthEx = TermLength.kInvalid;

        /// <summary>
        /// Exposes the per-instance random meet-coworker delay that is drawn when the career object
        /// is constructed.
        /// </summary>
        public float CoworkerMeetTime
        {
            get
            {
                return mCoworkerMeetTime;
            }
            set
            {
                mCoworkerMeetTime = value;
            }
        }

        /// <summary>
        /// Property wrapper around the persisted static, so callers outside the class set the term
        /// length for all students at once.
        /// </summary>
        public static TermLength GlobalTermLength
        {
            get { return sTermLengthEx; }
            set { sTermLengthEx = value; }
        }

        #endregion

        // Constants
        private static int kMinNumClassMates = 2;

        /// <summary>
        /// These two limits are returned unchanged by MinCoworkers and MaxCoworkers, which bounds
        /// the number of classmates the base career works with.
        /// </summary>
        private static int kMaxNumClassMates = 4;

        /// <summary>
        /// Hour slots that the default and generic courses are drawn from without repeats. Their
        /// count also caps ChooseRandomCoursesPerDay, gives the alarm-list capacity and sets the
        /// course load given to generated professors (four with these values).
        /// </summary>
        [Tunable]
        [TunableComment("The start time in Sim Hours for the courses throughout the day.")]
        private static float[] kCourseStartTimes = new float[] { 9.0f /* 9AM */, 12.0f /* 12PM */, 15.0f /* 3PM */, 18.0f /* 6PM */ };

        /// <summary>
        /// ScheduleCourseAlarm fires the spawn alarm this many hours before the course start, so
        /// the job and its map tag exist ahead of class. The delay is clamped to zero when the
        /// course is closer than this.
        /// </summary>
        [TunableComment("How many hours before the course start do we show the map tag.")]
        [Tunable]
        private static float kHoursBeforeCourseStartToDisplayMapTag = 1.0f;

        /// <summary>
        /// UpdateUI does nothing unless more than this many sim minutes have passed since its last
        /// run.
        /// </summary>
        [TunableComment("Minimum time in sim minutes between UI updates")]
        [Tunable]
        private static float kUIUpdateMinInterval = 5.0f;

        /// <summary>
        /// Public tunable for the extra-credit rejection penalty. Nothing in this class reads it.
        /// </summary>
        [TunableComment("Amount of academic performance a sim will lose when being rejected after asking a professor for extra credit")]
        [Tunable]
        public static float kAskForExtraCreditRejectAcademicPerformanceLoss = 5.0f;

        /// <summary>
        /// Lower bound, and the next field the upper bound, of GetRandomGradeAsPercentage. With 70
        /// and 100 a random grade falls anywhere in that band.
        /// </summary>
        [TunableComment("Float 0-100. Minimum random grade as a percentage. Typically used for NPCs during story progression")]
        [Tunable]
        public static float kRandomGradeAsPercentageMin = 70f;

        [TunableComment("Float 0-100. Maximum random grade as a percentage. Typically used for NPCs during story progression")]
        [Tunable]
        public static float kRandomGradeAsPercentageMax = 100f;

        /// <summary>
        /// CreateCoursesForToday schedules the starting-soon notification this many hours before
        /// the earliest course in the schedule.
        /// </summary>
        [Tunable]
        [TunableComment("How many hours before the first course of the day to display the 'classes starting soon' TNS.")]
        private static float kHoursBeforeFirstCourseToDisplayTNS = 1.5f;

        // Localization Keys
        private const string sLocalizationKey = "Gameplay/Academics/AcademicCareer";

        /// <summary>
        /// Career level at which IsProfessor becomes true and OnLevelUp registers the Sim as the
        /// professor for its degree.
        /// </summary>
        public const int kProfessorLevel = 2;

        /// <summary>
        /// Format key for a full course name. It receives three parts: a primary name, a secondary
        /// name and a year-level name.
        /// </summary>
        private const string kCourseNameKey = "CourseNameKey";

        private const string kLectureNameKey = "LectureNameKey";

        private const string kLabNameKey = "LabNameKey";

        /// <summary>
        /// Primary and secondary name pairs, one per rabbit-hole course job id handled in
        /// GenerateCourseName.
        /// </summary>
        private const string kGeneralCoursePrimaryNameKey = "GeneralCoursePrimaryNameKey";

        private const string kGeneralCourseSecondaryNameKey = "GeneralCourseSecondaryNameKey";

        private const string kAnnexCoursePrimaryNameKey = "AnnexCoursePrimaryNameKey";

        private const string kAnnexCourseSecondaryNameKey = "AnnexCourseSecondaryNameKey";

        private const string kArtsCoursePrimaryNameKey = "ArtsCoursePrimaryNameKey";

        private const string kArtsCourseSecondaryNameKey = "ArtsCourseSecondaryNameKey";

        private const string kBusinessCoursePrimaryNameKey = "BusinessCoursePrimaryNameKey";

        private const string kBusinessCourseSecondaryNameKey = "BusinessCourseSecondaryNameKey";

        private const string kScienceCoursePrimaryNameKey = "ScienceCoursePrimaryNameKey";

        private const string kScienceCourseSecondaryNameKey = "ScienceCourseSecondaryNameKey";

        /// <summary>
        /// Year-level names chosen from degree progress against the kMaxCompletedToBe thresholds
        /// below.
        /// </summary>
        private const string kFreshmanCourseLevelKey = "FreshmanCourseLevelKey";

        private const string kSophomoreCourseLevelKey = "SophomoreCourseLevelKey";

        private const string kJuniorCourseLevelKey = "JuniorCourseLevelKey";

        private const string kSeniorCourseLevelKey = "SeniorCourseLevelKey";

        /// <summary>
        /// This key and the next are the status texts GetHoursUntilWorkString returns while the Sim
        /// is in class or is missing a course.
        /// </summary>
        private const string kAttendingCourse = "AttendingCourse";

        private const string kSkippingCourse = "SkippingCourse";

        /// <summary>
        /// One entry of the term schedule: the job spec (job id, rabbit hole, lot and start time),
        /// the hour the course begins, its display name, and whether attendance comes from a
        /// situation. Course specs with a rabbit hole also watch that building for disposal.
        /// </summary>
        [Persistable]
        public class CourseCreationSpec
        {
            /// <summary>
            /// Leaves mOwner null, so if the disposal delegate ever fires on such an instance it
            /// only detaches itself and invalidates nothing.
            /// </summary>
            protected CourseCreationSpec()
            {
            }

            public CourseCreationSpec(AcademicCareer owner)
            {
                mOwner = owner;
            }

            /// <summary>
            /// The old listener must be removed first, or destroying the previous building would
            /// still drop this course. The lot is taken from the new rabbit hole's proxy before a
            /// listener is attached to the new rabbit hole. Both the job spec and newRabbitHole
            /// must be non-null.
            /// </summary>
            public void ChangeRabbitHoleTo(RabbitHole newRabbitHole)
            {
                if (mRabbitHoleDisposed != null)
                {
                    EventTracker.RemoveListener(mRabbitHoleDisposed);
                    mRabbitHoleDisposed = null;
                }

                mJobCreationSpec.mRabbitHole = newRabbitHole;
                mJobCreationSpec.mLot = newRabbitHole.RabbitHoleProxy.LotCurrent;
                SetRabbitHoleDisposedEventListener();
            }

            /// <summary>
            /// Adds a listener only when a rabbit hole is set. CreateCoursesSchedule calls this for
            /// the default and generic courses but not for the lecture or lab.
            /// </summary>
            public void SetRabbitHoleDisposedEventListener()
            {
                if (mJobCreationSpec != null && mJobCreationSpec.mRabbitHole != null)
                {
                    mRabbitHoleDisposed = EventTracker.AddListener(EventTypeId.kEventObjectDisposed, RabbitHoleDisposedDelegate, null, mJobCreationSpec.mRabbitHole);
                }
            }

            /// <summary>
            /// Invalidates the course only while its owner is still the Sim's current occupation
            /// and the spec is still in that owner's schedule, so a spec left over from an earlier
            /// career does nothing. Returning Remove makes the listener fire at most once.
            /// </summary>
            private ListenerAction RabbitHoleDisposedDelegate(Event e)
            {
                if (mOwner != null && mOwner.OwnerDescription != null && mOwner.OwnerDescription.Occupation == mOwner && mOwner.mCourseSchedule != null && mOwner.mCourseSchedule.Contains(this))
                {
                    mOwner.CourseInvalidated(this);
                }

                mRabbitHoleDisposed = null;
                return ListenerAction.Remove;
            }

            /// <summary>
            /// Back reference used by the disposal delegate. It is null for specs built with the
            /// protected constructor.
            /// </summary>
            private AcademicCareer mOwner;

            /// <summary>
            /// Filled through the out parameter of GenerateCourseJobCreationSpec.
            /// ScheduleCourseAlarm overwrites its mStartTime every day, and SpawnCourse fills in
            /// the destination and customer types.
            /// </summary>
            public JobCreationSpec mJobCreationSpec;

            /// <summary>
            /// Hour of day, between 0 and 24. It comes from a kCourseStartTimes slot for regular
            /// courses and from the job's JobStartTime for the lecture and lab.
            /// </summary>
            public float mCourseStartTime;

            public string mCourseLocalizedName;

            /// <summary>
            /// True only for the lecture and lab. While such a course is running, MissingWork
            /// counts any AcademicSituationBase on the Sim as attendance.
            /// </summary>
            public bool mIsSituationBased;

            /// <summary>
            /// Null whenever no disposal listener is registered.
            /// </summary>
            private EventListener mRabbitHoleDisposed;
        }

        /// <summary>
        /// Starts at the grade for 50%, so the first throttled UpdateUI sends a kHaveGrade event
        /// only if the real grade differs from that.
        /// </summary>
        private AcademicsUtility.AcademicGrade mLastGrade = AcademicsUtility.CalculateGrade(50.0f);

        /// <summary>
        /// Description ids of every enrolled student. It is saved with the game, created on first
        /// use by SetUpStudent, set to null by RemoveStudent when it empties, and cleared by
        /// ClearStatics.
        /// </summary>
        [PersistableStatic]
        public static List<ulong> sAcademicSims = null;

        /// <summary>
        /// One professor description id per degree. GetProfessorForMajor, SetNewProfessor and
        /// RefreshProfessors each create the dictionary if it is null.
        /// </summary>
        [PersistableStatic]
        private static Dictionary<AcademicDegreeNames, ulong> sProfessors;

        /// <summary>
        /// Handle of the RefreshProfessors day alarm. It is not saved with the game.
        /// </summary>
        private static AlarmHandle sRefreshProfessorsAlarm = AlarmHandle.kInvalidHandle;

        public AcademicCourse.AcademicCourseTone LastAcademicTone
        {
            get
            {
                return mLastAcademicTone;
            }
            set
            {
                mLastAcademicTone = value;
            }
        }

        public AcademicDegree DegreeInformation
        {
            get
            {
                return mDegree;
            }
        }

        /// <summary>
        /// Cached the first time a non-null value is found. While the lookup returns null the cache
        /// stays empty, and every later read tries again.
        /// </summary>
        public XpBasedCareerLevelStaticData LevelStaticData
        {
            get
            {
                // Sometimes we are asked about the level static data before the degree info has been set (i.e. Career Panel refresh during gameload)
                // In those cases return null and we should get called again when a more appropriate time comes
                if (mLevelStaticData == null)
                {
                    mLevelStaticData = GetCurrentLevelStaticDataForXpBasedCareer();
                }

                return mLevelStaticData;
            }
        }

        private AcademicCourse.AcademicCourseTone mLastAcademicTone;

        private AcademicDegree mDegree;

        /// <summary>
        /// After CreateCoursesSchedule this list is sorted by start hour, which StartTime,
        /// GetNextCourse and CreateCoursesForToday depend on by reading index 0 or iterating in
        /// order.
        /// </summary>
        private List<CourseCreationSpec> mCourseSchedule;

        /// <summary>
        /// Defaults to three. Initialize replaces it only with a positive value, CourseInvalidated
        /// lowers it, and it is the course count passed into term credit calculations.
        /// </summary>
        private uint mNumberOfCoursesPerDay = 3;

        /// <summary>
        /// Spawn alarms for the current day. They are removed in LeaveJobNow, and the list is
        /// cleared (without removing alarms) each time CreateCoursesForToday runs.
        /// </summary>
        private List<AlarmHandle> mCourseAlarms;

        /// <summary>
        /// Sim-minute timestamp of the last UpdateUI run that got past the throttle.
        /// </summary>
        private float mLastUIUpdate;

        /// <summary>
        /// Drawn once per career instance from the meet-coworkers tone's minute range.
        /// </summary>
        private float mCoworkerMeetTime = RandomUtil.GetFloat(MeetCoworkersTone.kMinMinutesToMeetCoworker, MeetCoworkersTone.kMaxMinutesToMeetCoworker);

        /// <summary>
        /// Handle for the starting-soon notification. It is kInvalidHandle when nothing is
        /// scheduled.
        /// </summary>
        private AlarmHandle mFirstClassWarningAlarm = AlarmHandle.kInvalidHandle;

        private XpBasedCareerLevelStaticData mLevelStaticData;

        /// <summary>
        /// Becomes true the first time today's courses are created. Until then MissingWork reports
        /// false.
        /// </summary>
        private bool mHasTermStarted;

        public override bool IsAcademicCareer
        {
            get
            {
                return true;
            }
        }

        public uint NumberOfCoursesPerDay
        {
            get
            {
                return mNumberOfCoursesPerDay;
            }
        }

        public bool IsProfessor
        {
            get
            {
                // Compares the exact level, so any level other than kProfessorLevel counts as a
                // student.
                return Level == kProfessorLevel;
            }
        }

        /// <summary>
        /// A queued attend or test interaction counts as present. With no term started, or no
        /// unfinished course today, nothing is missed.
        /// </summary>
        public override bool MissingWork
        {
            get
            {
                if (OwnerSim != null)
                {
                    if (OwnerSim.InteractionQueue.HasInteractionOfType(AcademicCourse.AttendUniversityClassInRabbitHole.Singleton) || OwnerSim.InteractionQueue.HasInteractionOfType(AcademicCourse.TakeTestInRabbitHole.Singleton))
                    {
                        return false;
                    }
                }

                // GetNextCourse returns the earliest course today whose window has not ended. If
                // the current hour is inside that course's window the Sim is missing it, for
                // example from 9 up to 11 for a course at 9 with two available hours.
                CourseCreationSpec course = GetNextCourse();
                if (course == null || !mHasTermStarted)
                {
                    return false;
                }

                bool toReturn = SimClock.IsTimeBetweenTimes(SimClock.CurrentTime().Hour, course.mCourseStartTime, course.mCourseStartTime + course.mJobCreationSpec.JobStaticData.HoursAvailable);
                // For a lecture or lab, being inside any academic situation counts as attendance.
                if (toReturn && course.mIsSituationBased)
                {
                    if (OwnerSim.GetSituationOfType<AcademicSituationBase>() != null)
                    {
                        return false;
                    }
                }

                return toReturn;
            }
        }

        public override bool CanSocializeAtWork
        {
            get
            {
                // Socializing at work is allowed only while the Sim is both at work and inside an
                // academic situation.
                if (IsAtWork && OwnerSim != null && OwnerSim.GetSituationOfType<AcademicSituationBase>() != null)
                {
                    return true;
                }

                return false;
            }
        }

        public AcademicCareer()
        {
        }

        public AcademicCareer(OccupationNames guid) : base(guid)
        {
        }

        public override bool IsEligibleForUnpaidTimeOff
        {
            get
            {
                return false;
            }
        }

        public override bool HasCarpool
        {
            get
            {
                return false;
            }
        }

        public override float StartTime
        {
            get
            {
                // The sorted schedule makes index 0 the earliest course. Without a schedule the
                // base career's start time is used.
                if (mCourseSchedule != null && mCourseSchedule.Count > 0)
                {
                    return mCourseSchedule[0].mCourseStartTime;
                }

                return base.StartTime;
            }
        }

        /// <summary>
        /// The career has no fixed location: it reads null and the setter ignores the value,
        /// because each course carries its own lot in its job spec.
        /// </summary>
        public override CareerLocation CareerLoc
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public override bool IsWorkDay
        {
            get
            {
                return base.IsWorkDay;
            }
        }

        public override int MinCoworkers
        {
            get
            {
                return kMinNumClassMates;
            }
        }

        public override int MaxCoworkers
        {
            get
            {
                return kMaxNumClassMates;
            }
        }

        public override string PerformanceGrade
        {
            get
            {
                // Turns the motive-based percentage into a letter grade and then into its display
                // string.
                return AcademicsUtility.GetGradeString(GetGradeAsLetter());
            }
        }

        public override float Performance
        {
            get
            {
                // Performance is the raw AcademicPerformance motive value, or 0 when the Sim is
                // not instantiated or has no motives. GetGradeAsPercentage rescales it.
                if (OwnerSim != null && OwnerSim.Motives != null)
                {
                    return OwnerSim.Motives.GetValue(CommodityKind.AcademicPerformance);
                }

                return 0f;
            }
        }

        public override bool UseGotoWorkButton
        {
            get
            {
                return true;
            }
        }

        public override float PayPerHourOrStipend
        {
            get
            {
                return 0f;
            }
        }

        public override string StartTimeText
        {
            get
            {
                // Returns an empty string, so no start-time text is shown from this property.
                return "";
            }
        }

        public override string DaysWithTests
        {
            get
            {
                return "F";
            }
        }

        // Overrides for the CareerGoodies.Occupation Panel
        public override string CareerIcon
        {
            get
            {
                if (DegreeInformation != null)
                {
                    return DegreeInformation.DegreeIcon;
                }

                return base.CareerIcon;
            }
        }

        public override string CurLevelJobTitle
        {
            get
            {
                if (DegreeInformation != null)
                {
                    return DegreeInformation.DegreeName;
                }

                return "";
            }
        }

        public override string CurLevelDescription
        {
            get
            {
                if (DegreeInformation != null)
                {
                    return DegreeInformation.AcademicDegreeStaticData.DegreeDescKey;
                }

                return "";
            }
        }

        /// <summary>
        /// One-week term: days left until AcademicCourse.TestDay this week. Two-week term: the same
        /// difference plus 7 while the trip is on day 7 or earlier. For example, a test three days
        /// away in the first week gives 10. Every other term length gives -1.
        /// </summary>
        public override int DaysUntilFinals
        {
            get
            {
                int daysUntilFinals;
                switch (AcademicCareer.sTermLengthEx)
                {
                    case AcademicCareer.TermLength.kOneWeek:
                        {
                            daysUntilFinals = SimClock.DayToInt(AcademicCourse.TestDay) - SimClock.DayToInt(SimClock.CurrentDayOfWeek);
                            break;
                        }

                    case AcademicCareer.TermLength.kTwoWeeks:
                        {
                            daysUntilFinals = SimClock.DayToInt(AcademicCourse.TestDay) - SimClock.DayToInt(SimClock.CurrentDayOfWeek) + (GameStates.CurrentDayOfTrip > 7 ? 0 : 7);
                            break;
                        }

                    default:
                        {
                            daysUntilFinals = -1;
                            break;
                        }
                }

                return daysUntilFinals;
            }
        }

        public override bool IsMotiveUnlocked
        {
            get
            {
                // The motive counts as unlocked only while it exists and has decay. SpawnCourse
                // restores decay, and RemoveJob calls FreezeDecay on it. OwnerSim and its motives
                // must be non-null here.
                Motive motive = OwnerSim.Motives.GetMotive(CommodityKind.AcademicPerformance);

                return motive != null && motive.HasDecay;
            }
        }

        protected override bool AppendLevelDescriptionInTns
        {
            get
            {
                return false;
            }
        }

        // Overrides
        public override bool OnLoadFixup(bool isQuitCareer)
        {
            // If the sim doesn't have motives created yet... add them!
            if (OwnerSim != null)
            {
                // A loaded Sim without the performance motive is re-run through
                // OnAcquireOccupation, which also repeats the base acquisition and adds the
                // university topic again.
                if (OwnerSim.Motives.GetMotive(CommodityKind.AcademicPerformance) == null)
                {
                    this.OnAcquireOccupation(OwnerSim);
                }
            }

            return base.OnLoadFixup(isQuitCareer);
        }

        public override Occupation Clone()
        {
            return base.Clone();
        }

        public override void RepairLocation()
        {
            base.RepairLocation();
        }

        /// <summary>
        /// Creates the two academic motives the grade and study systems read, and adds the
        /// university conversation topic.
        /// </summary>
        public override void OnAcquireOccupation(Sim sim)
        {
            base.OnAcquireOccupation(sim);

            sim.Motives.CreateMotive(CommodityKind.AcademicPerformance);
            sim.Motives.FreezeDecay(CommodityKind.AcademicPerformance, false);
            sim.Motives.CreateMotive(CommodityKind.UniversityStudy);
            ActiveTopic.AddToSim(OwnerSim, "During University");
        }

        /// <summary>
        /// Cleanup runs before the base call so that Level and mDegree still hold their values.
        /// IsProfessor decides whether the degree's professor entry is removed, and RemoveStudent
        /// needs the degree guid to find classmates.
        /// </summary>
        protected override void LeaveJobNow(Career.LeaveJobReason reason)
        {
            if (OwnerSim != null)
            {
                OwnerSim.Motives.RemoveMotive(CommodityKind.AcademicPerformance);
                OwnerSim.Motives.RemoveMotive(CommodityKind.UniversityStudy);
                Sims3.Gameplay.Socializing.ActiveTopic.RemoveTopicFromSim(OwnerSim, "University Professor");
            }

            // Removes today's pending spawn alarms so no course is spawned for a Sim that has
            // left.
            if (mCourseAlarms != null)
            {
                foreach (AlarmHandle alarm in mCourseAlarms)
                {
                    AlarmManager.Global.RemoveAlarm(alarm);
                }

                mCourseAlarms.Clear();
                mCourseAlarms = null;
            }

            if (IsProfessor)
            {
                RemoveProfessor();
            }

            RemoveStudent();

            base.LeaveJobNow(reason);
        }

        /// <summary>
        /// Must run after Initialize because it reads mDegree. A Sim already in sAcademicSims is
        /// skipped entirely, so calling it twice does not duplicate links.
        /// </summary>
        private void SetUpStudent()
        {
            // Create the static list if it doesn't exist (only created on first use)
            if (sAcademicSims == null)
            {
                sAcademicSims = new List<ulong>();
            }

            // Add ourselves into the student list
            // full initialization only occurs upon first addition to the set
            if (!sAcademicSims.Contains(OwnerDescription.SimDescriptionId))
            {
                // Set up student to student relationships (everyone is one "degree" away from everyone else)
                foreach (ulong simId in sAcademicSims)
                {
                    SimDescription otherStudentSim = SimDescription.Find(simId);
                    if (otherStudentSim != null)
                    {
                        AcademicCareer otherStudentCareer = otherStudentSim.Occupation as AcademicCareer;
                        if (otherStudentCareer != null && otherStudentCareer.mDegree.DegreeGuid == this.mDegree.DegreeGuid)
                        {
                            if (otherStudentCareer.Coworkers == null)
                            {
                                otherStudentCareer.Coworkers = new List<SimDescription>();
                            }

                            if (!otherStudentCareer.Coworkers.Contains(OwnerDescription))
                            {
                                otherStudentCareer.Coworkers.Add(OwnerDescription);
                            }

                            if (Coworkers == null)
                            {
                                Coworkers = new List<SimDescription>();
                            }

                            if (!Coworkers.Contains(otherStudentSim))
                            {
                                Coworkers.Add(otherStudentSim);
                            }
                        }
                    }
                }

                // Added after the loop so the Sim is never linked to itself.
                sAcademicSims.Add(OwnerDescription.SimDescriptionId);

                // Having the professor info is a special case that will not initialize anything. We just want to process setting up student-professor relationships before additional signup.
                SimDescription professor = GetProfessorForMajor(this.mDegree.AcademicDegreeName);
                // Null when no living professor is registered for the degree. Then no professor
                // relationship is made now; SetNewProfessor links students once a professor is
                // set.
                if (professor != null)
                {
                    if (this.OwnerDescription != professor)
                    {
                        // Creates the relationship if needed, makes the two acquaintances and
                        // marks each one's career as known to the other.
                        Relationship profRel = Relationship.Get(OwnerDescription, professor, true);
                        profRel.MakeAcquaintances();
                        profRel.InformationAbout(professor).CareerKnown = true;
                        profRel.InformationAbout(OwnerDescription).CareerKnown = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reverses SetUpStudent: removes this Sim from the Coworkers of each same-degree student,
        /// then removes its own id. Nothing happens if there is no degree or no student list.
        /// </summary>
        private void RemoveStudent()
        {
            if ((sAcademicSims != null) && (mDegree != null))
            {
                foreach (ulong simId in sAcademicSims)
                {
                    SimDescription otherStudentSim = SimDescription.Find(simId);
                    // The list holds this student too, whose own Coworkers SetUpStudent made only
                    // when another student of the degree was there: the others are those to leave.
                    if (otherStudentSim != null && otherStudentSim != OwnerDescription)
                    {
                        AcademicCareer otherStudentCareer = otherStudentSim.Occupation as AcademicCareer;
                        if ((otherStudentCareer != null) && (otherStudentCareer.mDegree != null) && (otherStudentCareer.mDegree.DegreeGuid == this.mDegree.DegreeGuid))
                        {
                            otherStudentCareer.Coworkers.Remove(this.OwnerDescription);
                        }
                    }
                }

                // Setting the list to null once it is empty lets SetUpStudent start a fresh one
                // for the next enrolment.
                sAcademicSims.Remove(OwnerDescription.SimDescriptionId);
                if (sAcademicSims.Count == 0)
                {
                    sAcademicSims = null;
                }
            }
        }

        /// <summary>
        /// Drops this degree's entry whatever Sim it names. RefreshProfessors fills the gap on its
        /// next run.
        /// </summary>
        private void RemoveProfessor()
        {
            // Remove the professor from the professor list
            if (DegreeInformation != null)
            {
                sProfessors.Remove(DegreeInformation.AcademicDegreeName);
            }
        }

        /// <summary>
        /// Rebuilds the two-hours-before alarm each time the work-day alarms are set, after
        /// removing any existing one, so only one pending alarm leads to CreateCoursesForToday.
        /// </summary>
        protected override void OnSetupWorkDayAlarms(bool removeJobCreationAlarms)
        {
            base.OnSetupWorkDayAlarms(removeJobCreationAlarms);
            SetHoursUntilWork();

            // Remove the old alarm if it exists. Don't try to create a new one if the new start time is already in the past.
            if (mRegularWorkDayTwoHoursBeforeStartHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mRegularWorkDayTwoHoursBeforeStartHandle);
            }

            SetupTwoHourBeforeStartHandle();
        }

        /// <summary>
        /// Clears the asked-to-attend buff from the previous day, then builds today's spawn alarms.
        /// This is where a course day begins.
        /// </summary>
        protected override void RegularWorkDayTwoHourBeforeStartAlarmHandler()
        {
            base.RegularWorkDayTwoHourBeforeStartAlarmHandler();

            if (OwnerSim != null)
            {
                OwnerSim.BuffManager.RemoveElement(BuffNames.AskedSimToAttendClass);
            }

            CreateCoursesForToday();
        }

        /// <summary>
        /// Left empty so the base career does not send the Sim to work. Course spawn alarms drive
        /// attendance instead.
        /// </summary>
        protected override void RegularWorkDayGoToWorkHandle()
        {
        }

        /// <summary>
        /// Empty for the same reason: the course jobs, not the base work-start handler, begin the
        /// school day.
        /// </summary>
        protected override void RegularWorkDayStartAlarmHandler()
        {
        }

        protected override void RegularWorkDayEndAlarmHandler()
        {
            // Important for base to go first (does the autotrigger etc).
            base.RegularWorkDayEndAlarmHandler();
        }

        public override InteractionDefinition GetInteractionToTakeSimToJobLocation(Job job)
        {
            // Every job location is reached through the academics course interaction, whatever the
            // job.
            return GoToOccupationJobLocation.AcademicsCourseSingleton;
        }

        public override bool ShowFailureToGoToWorkTns(InteractionInstance interaction)
        {
            // We never send actors to work if the interaction isn't null, so we don't display tns.
            return (interaction == null);
        }

        public override bool CanRetire()
        {
            // Leaving only happens through LeaveJob calls, such as at term end, on dropout or
            // during re-enrolment.
            return false;
        }

        public override bool CanQuit()
        {
            return false;
        }

        public override void OnOwnerBecameUnselectable()
        {
            base.OnOwnerBecameUnselectable();
            // Re-running SetupWorkDayAlarms reschedules the day's alarms through
            // OnSetupWorkDayAlarms now that the owner is no longer selectable.
            SetupWorkDayAlarms();
        }

        protected override void OnLevelUp()
        {
            base.OnLevelUp();

            // Only reaching exactly the professor level triggers this. The Sim is registered for
            // its degree and then links with the degree's enrolled students.
            if (CareerLevel == kProfessorLevel)
            {
                SetNewProfessor(OwnerDescription);

                if (OwnerSim != null)
                {
                    ActiveTopic.AddToSim(OwnerSim, "University Professor");
                }

                RabbitHole possibleRabbitHoleSubstitute = null;

                // Builds a pool from every rabbit hole of every type the default course allows,
                // then picks one at random. For example, two types with three buildings each give
                // a pool of six.
                JobStaticData defaultCourse = Occupation.GetJobStaticData(Guid, mDegree.AcademicDegreeStaticData.DefaultCourse);
                RabbitHoleType[] rabbitHoleTypes = defaultCourse.RabbitHoleTypes;

                // pick a random rabbitHole from the list of options.
                if (rabbitHoleTypes.Length > 0)
                {
                    List<RabbitHole> possibleRabbitHolesLocal = new List<RabbitHole>();
                    foreach (RabbitHoleType rabbitHoleType in rabbitHoleTypes)
                    {
                        List<RabbitHole> possibleRabbitHoles = RabbitHole.GetRabbitHolesOfType((RabbitHoleType)rabbitHoleType);
                        if (possibleRabbitHoles != null && possibleRabbitHoles.Count > 0)
                        {
                            possibleRabbitHolesLocal.AddRange(possibleRabbitHoles);
                        }
                    }

                    if (possibleRabbitHolesLocal != null && possibleRabbitHolesLocal.Count > 0)
                    {
                        possibleRabbitHoleSubstitute = RandomUtil.GetRandomObjectFromList<RabbitHole>(possibleRabbitHolesLocal);
                    }
                }

                // change our courses over from simple courses to professor quality courses
                if (possibleRabbitHoleSubstitute != null)
                {
                    foreach (CourseCreationSpec item in mCourseSchedule)
                    {
                        if (item.mJobCreationSpec.mJobId == JobId.AcademicsGenericRabbitHoleCourse)
                        {
                            item.ChangeRabbitHoleTo(possibleRabbitHoleSubstitute);
                        }
                    }
                }
            }
        }

        public override bool HasTermStarted
        {
            get
            {
                return mHasTermStarted;
            }
        }

        public override string AcademicResponsibilitiesTooltip
        {
            get
            {
                if (DegreeInformation != null)
                {
                    return DegreeInformation.AcademicDegreeStaticData.DegreeResponsibilitiesTooltip;
                }

                return base.AcademicResponsibilitiesTooltip;
            }
        }

        public override string GetCurLevelCoworkerTitle(SimDescription coworker)
        {
            // Every coworker gets the same student title, whatever their level.
            return Localization.LocalizeString("Gameplay/Excel/ActiveCareers/CareerLevels:AcademicStudent");
        }

        public string GetBecameAStudentTnsText()
        {
            // Returns null when there is no level static data. EnrollHouseholdInAcademicCareer
            // skips the notification in that case.
            XpBasedCareerLevelStaticData staticData = GetCurrentLevelStaticDataForXpBasedCareer();
            if (staticData != null)
            {
                return Localization.LocalizeString(this.OwnerDescription.IsFemale, staticData.DescriptionLocalizationKey, this.OwnerDescription, this.CurLevelJobTitle);
            }

            return null;
        }

        public override bool IsActiveCareerAvailable()
        {
            // The career is offered only while the current world is a university world.
            if (GameUtils.IsUniversityWorld())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Order of answers: in class gives the attending text; missing the current course gives
        /// the skipping text; a course later today gives an hours countdown; otherwise the
        /// following days are searched.
        /// </summary>
        public override string GetHoursUntilWorkString()
        {
            // Special Handling. Show text for being at school
            if (OwnerSim != null)
            {
                if (OwnerSim.InteractionQueue.HasInteractionOfType(AcademicCourse.AttendUniversityClassInRabbitHole.Singleton) || OwnerSim.InteractionQueue.HasInteractionOfType(AcademicCourse.TakeTestInRabbitHole.Singleton) || OwnerSim.GetSituationOfType<AcademicSituationBase>() != null)
                {
                    return LocalizeString(OwnerSim.IsFemale, kAttendingCourse);
                }
            }

            CourseCreationSpec nextCourse = GetNextCourse();
            if (nextCourse != null)
            {
                if (MissingWork)
                {
                    return LocalizeString(OwnerSim.IsFemale, kSkippingCourse, nextCourse.mCourseLocalizedName);
                }
                else
                {
                    // For example, at 7.5 with a course at 9 the gap is 1.5, which Ceiling turns
                    // into "2 hours". A gap of zero or less, meaning the course has already begun,
                    // falls through to the day search.
                    float totalUntilWork = nextCourse.mCourseStartTime - SimClock.CurrentTime().Hour;
                    int hour = (int)System.Math.Ceiling(totalUntilWork % 24);
                    string time1 = string.Empty; // the first element in a timestring.
                    if (hour > 0)
                    {
                        time1 = Localization.LocalizeString("Localization:HourText", hour);
                        return Localization.LocalizeString("Ui/Caption/Hud/CareerPanel:StartsIn", time1);
                    }
                }
            }

            // Checks up to six days ahead, passing 0 hours so each day's first course is found.
            DaysOfTheWeek day = SimClock.DayAfter(SimClock.CurrentDayOfWeek);
            int numberOfDaysToSkip = 1;
            while (numberOfDaysToSkip < 7)
            {
                nextCourse = GetNextCourse(day, 0.0f);
                if (nextCourse != null)
                {
                    // The gap is measured from the current hour. A course tomorrow at 9 seen at 22
                    // gives -13; one day is taken off and 24 added, giving "11 hours". The same
                    // course two days ahead at 15, seen at 10, gives "2 days 5 hours".
                    float totalUntilWork = nextCourse.mCourseStartTime - SimClock.CurrentTime().Hour;
                    int hours = (int)System.Math.Ceiling(totalUntilWork);
                    if (hours < 0)
                    {
                        numberOfDaysToSkip--;
                        hours += 24;
                    }

                    string time = string.Empty;
                    if (numberOfDaysToSkip > 0)
                    {
                        time = time + Localization.LocalizeString("Localization:DayText", numberOfDaysToSkip) + " ";
                    }

                    if (hours > 0)
                    {
                        time += Localization.LocalizeString("Localization:HourText", hours);
                    }

                    return Localization.LocalizeString("Ui/Caption/Hud/CareerPanel:StartsIn", time);
                }

                numberOfDaysToSkip++;
                day = SimClock.DayAfter(day);
            }

            // Returns an empty string when no course runs in the next six days.
            return "";
        }

        // Create the class spots each day - the jobs created should be at University World
        protected override Job CreateJob(JobCreationSpec spec)
        {
            // Lab job ids become AcademicsLab jobs and lecture ids become AcademicsLecture jobs.
            // All other ids, including every rabbit-hole course, become AcademicCourse.
            switch (spec.mJobId)
            {
                case JobId.AcademicsLabBusiness:
                case JobId.AcademicsLabTechnology:
                case JobId.AcademicsLabScience:
                case JobId.AcademicsLabFineArts:
                case JobId.AcademicsLabCommunications:
                case JobId.AcademicsLabPhysEd:
                    return new AcademicsLab(spec);
                case JobId.AcademicsLectureBusiness:
                case JobId.AcademicsLectureTechnology:
                case JobId.AcademicsLectureScience:
                case JobId.AcademicsLectureFineArts:
                case JobId.AcademicsLectureCommunications:
                case JobId.AcademicsLecturePhysEd:
                    return new AcademicsLecture(spec);
                default:
                    return new AcademicCourse(spec);
            }
        }

        /// <summary>
        /// Left empty so the base performance path does nothing. Performance changes only through
        /// the AcademicPerformance motive, for example in UpdateXpForSkill.
        /// </summary>
        public override void UpdatePerformanceOrExperience(float value)
        {
        }

        public override void UpdateCareer(float hoursPassed)
        {
            // Every career update also asks for a UI refresh, which UpdateUI throttles.
            base.UpdateCareer(hoursPassed);

            // Update the career goodies UI
            UpdateUI();
        }

        /// <summary>
        /// Skills the degree weights move performance by points times multiplier. For example, 10
        /// skill points at a multiplier of 0.5 add 5. Skills with a zero multiplier are ignored.
        /// OwnerSim must be instantiated.
        /// </summary>
        public override void UpdateXpForSkill(SkillNames skill, float skillPoints)
        {
            if (mDegree != null)
            {
                float multipler = mDegree.AcademicDegreeStaticData.GetSkillMultiplier(skill);

                // Skill mattered to this career. increase performance
                if (multipler != 0.0f)
                {
                    Motive performance = OwnerSim.Motives.GetMotive(CommodityKind.AcademicPerformance);
                    if (performance != null)
                    {
                        performance.SetValue(OwnerSim, (performance.Value + (skillPoints * multipler)), 1f);
                    }
                }
            }
        }

        public override string GetTextForFailureToGoToWork()
        {
            return Localization.LocalizeString("Ui/Caption/HUD/AcademicCareer:NoClassNow");
        }
          
        public override bool RemoveJob(Job job, bool bCleanup)
        {
            // On test day, once no unfinished course is left, the performance motive's decay is
            // passed to FreezeDecay before the job is removed.
            if ((GetNextCourse() == null) && SimClock.CurrentDayOfWeek == AcademicCourse.TestDay && OwnerSim != null)
            {
                Motive motive = OwnerSim.Motives.GetMotive(CommodityKind.AcademicPerformance);
                if (motive != null)
                {
                    motive.FreezeDecay(false);
                }
            }

            return base.RemoveJob(job, bCleanup);
        }

        // ---------------- STATIC FUNCTIONS --------------------

        // Utility enroll
        public static bool EnrollSimInAcademicCareer(SimDescription actor, AcademicDegreeNames degreeName, uint coursesPerDay)
        {
            // Acquires the career with forced automatic change. On success it reuses or adds the
            // degree, resets the first-class and first-lecture buff flags, then calls Initialize
            // before SetUpStudent, because SetUpStudent needs mDegree. Returns false only when the
            // occupation cannot be acquired.
            AcquireOccupationParameters aop = new AcquireOccupationParameters(OccupationNames.AcademicCareer, false, true);
            aop.ForceAutomaticChange = true;
            if (actor.AcquireOccupation(aop))
            {
                AcademicCareer career = actor.CareerManager.Occupation as AcademicCareer;

                AcademicDegree degree = actor.CareerManager.DegreeManager.GetElement(degreeName);
                if (degree == null)
                {
                    degree = actor.CareerManager.DegreeManager.AddNewDegree(degreeName);
                }

                // Reset this so these buffs can be applied at some point in the future after being enrolled.
                actor.CareerManager.DegreeManager.HasTriggeredFirstClassBuff = false;
                actor.CareerManager.DegreeManager.HasTriggeredFirstLectureBuff = false;

                career.Initialize(degree, coursesPerDay);
                career.SetUpStudent();

                return true;
            }

            return false;
        }

        // User enrolling process.
        public static bool EnrollInAcademicCareer(Sim actor, out List<SimDescription> others, out int tuitionCost)
        {
            // Output defaults for every early return: no enrolling Sims and zero tuition.
            others = null;
            tuitionCost = 0;

            if (IntroTutorial.IsRunning && !IntroTutorial.AreYouExitingTutorial())
            {
                return false;
            }

            if (actor.DegreeManager != null)
            {
                // The SUAT prompt is informational only and does not stop the enrolment.
                if (actor.DegreeManager.ShouldDisplaySUATMessage(actor.SimDescription))
                {
                    SimpleMessageDialog.Show(Localization.LocalizeString(@"Gameplay/Objects/Electronics/Phone:HaveYouTakenSUAT"), Localization.LocalizeString(@"Gameplay/Objects/Electronics/Phone:SUATBenefits"), ModalDialog.PauseMode.PauseSimulator);
                }
            }

            if (!UIUtils.IsOkayToStartModalDialog())
            {
                return false;
            }

            // Only the active household can enrol here, and not while a move is in progress.
            if (actor.Household == Household.ActiveHousehold && !Sims3.Gameplay.Moving.MovingSituation.MovingInProgress)
            {
                int termLength = 0; // 0 is the invalid value.
                int totalTuitionCost = 0;

                // The dialog returns one entry per enrolling Sim, plus the chosen term length and
                // total tuition through out parameters. A null or empty result means nothing was
                // chosen and the method returns false.
                List<Sims3.UI.Hud.IEnrollmentData> degrees = Sims3.UI.View.EnrollmentDialog.Show(actor.SimDescription, out termLength, out totalTuitionCost);

                if (degrees != null && degrees.Count > 0)
                {
                    TravelUtil.PlayerMadeTravelRequest = true;

                    foreach (Sims3.UI.Hud.IEnrollmentData degree in degrees)
                    {
                        SimDescription newStudent = degree.EnrollingSimDesc as SimDescription;
                        if (newStudent != null && newStudent.CareerManager != null && newStudent.CareerManager.DegreeManager != null)
                        {

                            if (others == null)
                            {
                                others = new List<SimDescription>();
                            }

                            others.Add(newStudent);
                            // Stores each Sim's choice in its degree manager.
                            // EnrollHouseholdInAcademicCareer later reads it back as the degree
                            // and course load.
                            newStudent.CareerManager.DegreeManager.SetEnrollmentData(degree);

                            Sims3.Gameplay.EventSystem.EventTracker.SendEvent(new AcademicEvent(EventTypeId.kEnrolledInUniversity, newStudent.CreatedSim, (AcademicDegreeNames)degree.AcademicDegreeName));
                        }
                    }

                    // actual tuitionCost; we need to use the negative value in most of the code below
                    tuitionCost = -totalTuitionCost;
                    // Set once for everyone, so all students share the term length picked in this
                    // dialog.
                    AcademicCareer.GlobalTermLength = (TermLength)termLength;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enrols every member that has a degree manager and is not an NPC roommate, using the
        /// enrolment data stored earlier. The enrolment notification is shown only once, for the
        /// first Sim enrolled.
        /// </summary>
        public static void EnrollHouseholdInAcademicCareer(Household household)
        {
            bool tnsEnrolledSims = false;

            foreach (SimDescription sim in household.AllSimDescriptions)
            {
                bool isHouseAllowed = sim.CareerManager != null && sim.CareerManager.DegreeManager != null;

                // NPC roommates are not enrolled with the household
                isHouseAllowed &= !Household.RoommateManager.IsNPCRoommate(sim);

                if (isHouseAllowed)
                {
                    // We are creating careers that may be whack, so we need to remove the current one before adding the new one.
                    if (sim.Occupation != null)
                    {
                        // An existing occupation is left first so the new academic career replaces
                        // it cleanly.
                        sim.Occupation.LeaveJob(false, Career.LeaveJobReason.kJobBecameInvalid);
                    }

                    EnrollSimInAcademicCareer(sim, sim.CareerManager.DegreeManager.EnrollmentAcademicDegreeName, sim.CareerManager.DegreeManager.EnrollmentCouseLoad);

                    if (!tnsEnrolledSims)
                    {
                        string newStudentTns = sim.OccupationAsAcademicCareer.GetBecameAStudentTnsText();

                        if (!string.IsNullOrEmpty(newStudentTns))
                        {
                            sim.Occupation.ShowOccupationTNS(newStudentTns);
                        }

                        tnsEnrolledSims = true;
                    }
                }
            }
        }

        public static uint ChooseRandomCoursesPerDay()
        {
            // Picks a course load from 1 up to the number of start-time slots, within the bounds
            // RandomUtil.GetInt applies.
            uint val = Convert.ToUInt32(RandomUtil.GetInt(1, kCourseStartTimes.Length));

            return val;
        }

        public static float GetRandomGradeAsPercentage()
        {
            // Draws a grade between the tunable minimum and maximum percentages.
            float gradeAsPercentage = RandomUtil.GetFloat(kRandomGradeAsPercentageMin, kRandomGradeAsPercentageMax);
            return gradeAsPercentage;
        }

        protected void Initialize(AcademicDegree degree, uint coursesPerDay)
        {
            // A null degree makes the method pick one by weighted random choice and add it. That
            // path goes through OwnerSim, so the Sim must be instantiated.
            if (degree != null)
            {
                mDegree = degree;
            }
            else
            {
                // degreeGuid in not specified. Use weighted selection to randomly assign one
                AcademicDegreeNames chosenDegree = AcademicDegreeManager.ChooseWeightRandomSuitableDegree(OwnerDescription);
                mDegree = OwnerSim.CareerManager.DegreeManager.AddNewDegree(chosenDegree);
            }

            // A course load of zero keeps the current value (three by default).
            if (coursesPerDay > 0)
            {
                mNumberOfCoursesPerDay = coursesPerDay;
            }

            AutoPushPerformJob = true;
            GiveEnrollmentObjects();
            // The schedule is built last because its course names read mDegree and its job specs
            // need the degree's default course, lecture and lab.
            CreateCoursesSchedule();
        }

        private bool GiveEnrollmentObjects()
        {
            // Returns false without an instantiated Sim, without a degree, or when
            // ProductVersion.EP9 content is not installed. Otherwise it returns true even if some
            // items could not be placed.
            if (OwnerSim == null || mDegree == null)
            {
                return false;
            }

            if (!GameUtils.IsInstalled(ProductVersion.EP9))
            {
                return false;
            }

            if (OwnerSim.Inventory == null)
            {
                OwnerSim.AddComponent<InventoryComponent>();
            }

            // Only Sims that are not selectable get a laptop, and only when they have no computer.
            if (!OwnerSim.IsSelectable && !OwnerSim.Inventory.ContainsType(typeof(IComputer), 1))
            {
                OwnerSim.TryAddObjectToInventory("ComputerLaptop");
            }

            // Every call tries to add a textbook for the degree. A book that does not fit in the
            // inventory is disposed so it is not left outside the world.
            AcademicTextBook book = AcademicTextBook.CreateOutOfWorld(mDegree.AcademicDegreeName, OwnerDescription);
            if (book != null && !OwnerSim.TryAddObjectToInventory(book))
            {
                book.Dispose();
            }

            if (OwnerSim.Inventory.Find<Backpack>() == null && Backpack.IsAllowedToUseBackpack(OwnerSim))
            {
                Backpack backpack = Backpack.CreateRandomBackpack();
                if (!OwnerSim.TryAddObjectToInventory(backpack))
                {
                    backpack.Dispose();
                }
            }

            // Each degree gets at most one themed item, added only if the inventory lacks that
            // type. Degrees not listed get none.
            switch (mDegree.AcademicDegreeName)
            {
                case AcademicDegreeNames.Arts:
                    if (!OwnerSim.Inventory.ContainsType(typeof(ISketchBook), 1))
                    {
                        OwnerSim.TryAddObjectToInventory("sketchBook", ProductVersion.EP9);
                    }
                    break;
                case AcademicDegreeNames.Science:
                case AcademicDegreeNames.Engineering:
                    if (!OwnerSim.Inventory.ContainsType(typeof(IAnatomySkeleton), 1))
                    {
                        OwnerSim.TryAddObjectToInventory("anatomySkeleton", ProductVersion.EP9);
                    }
                    break;
                case AcademicDegreeNames.Business:
                    if (OwnerSim.Inventory.Find<AcademicBusinessPlanner>() == null)
                    {
                        AcademicBusinessPlanner item = GlobalFunctions.CreateObjectOutOfWorld("businessPlanner", ProductVersion.EP9) as AcademicBusinessPlanner;
                        if (item != null && !OwnerSim.TryAddObjectToInventory(item))
                        {
                            item.Dispose();
                        }
                    }
                    break;
                case AcademicDegreeNames.Communications:
                    if (!OwnerSim.Inventory.ContainsType(typeof(IMobileRadioStation), 1))
                    {
                        GameObject radio = GlobalFunctions.CreateObjectOutOfWorld("mobileRadioStation", ProductVersion.EP9) as GameObject;
                        if (radio != null && !OwnerSim.TryAddObjectToInventory(radio))
                        {
                            radio.Dispose();
                        }
                    }
                    break;
                case AcademicDegreeNames.Psychology:
                    if (!OwnerSim.Inventory.ContainsType(typeof(IBrainEnhancingMachine), 1))
                    {
                        GameObject machine = GlobalFunctions.CreateObjectOutOfWorld("BrainEnhancingMachineCollege", ProductVersion.EP9) as GameObject;
                        if (machine != null && !OwnerSim.TryAddObjectToInventory(machine))
                        {
                            machine.Dispose();
                        }
                    }
                    break;
                default:
                    break;
            }

            return true;
        }

        // Professor will rotate every 3 days
        public static void SetupProfessorAlarm()
        {
            // Runs only in a university world. Any existing alarm is removed first, so at most one
            // RefreshProfessors alarm is registered at a time.
            if (GameUtils.IsUniversityWorld())
            {
                if (sRefreshProfessorsAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(sRefreshProfessorsAlarm);
                    sRefreshProfessorsAlarm = AlarmHandle.kInvalidHandle;
                }

                // A day alarm on every day of the week. Being NeverPersisted, it is not saved and
                // is gone after a load until this method runs again.
                sRefreshProfessorsAlarm = AlarmManager.Global.AddAlarmDay(3, DaysOfTheWeek.All, RefreshProfessors, "Refresh Professors", AlarmType.NeverPersisted, null);
            }
        }

        /// <summary>
        /// Removes the refresh alarm if one is registered and marks the handle invalid.
        /// </summary>
        public static void ClearProfessorAlarm()
        {
            if (sRefreshProfessorsAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(sRefreshProfessorsAlarm);
                sRefreshProfessorsAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Resets the three persisted statics. The refresh alarm handle is cleared separately by
        /// ClearProfessorAlarm.
        /// </summary>
        public static void ClearStatics()
        {
            AcademicCareer.sTermLengthEx = TermLength.kInvalid;
            sAcademicSims = null;
            sProfessors = null;
        }

        /// <summary>
        /// Builds the term schedule. The default course takes a random slot, and load minus one
        /// generic courses take further slots without repeats. The lecture and lab use their own
        /// static start times and take no slot. For a load of 3 this could give the default course
        /// at 12 and generics at 9 and 18, plus the lecture and lab: five specs.
        /// </summary>
        protected void CreateCoursesSchedule()
        {
            mCourseSchedule = new List<CourseCreationSpec>();

            // these are the available slots, we'll remove a slot when used so a sim does not have two classes at the same time.
            List<float> startTimes = new List<float>();
            foreach (float startTime in kCourseStartTimes)
            {
                float startTimeFloat = Convert.ToSingle(startTime);
                startTimes.Add(startTimeFloat);
            }

            // DefaultCourse is a degree specific course that requires a different job menu
            CourseCreationSpec spec = new CourseCreationSpec(this);
            if (GenerateCourseJobCreationSpec(mDegree.AcademicDegreeStaticData.DefaultCourse, out spec.mJobCreationSpec) == true)
            {
                float startTime = RandomUtil.GetRandomObjectFromList<float>(startTimes);

                // Set these to the vars used in the JobCreationSpec
                spec.mCourseStartTime = startTime;
                // Removing the slot is what keeps two regular courses from sharing an hour.
                startTimes.Remove(spec.mCourseStartTime);

                // Set the localized class name
                spec.mCourseLocalizedName = GenerateCourseName(spec);
                spec.SetRabbitHoleDisposedEventListener();

                mCourseSchedule.Add(spec);
            }

            // Counts down from the load to 2, so it runs load minus one times and not at all for a
            // load of 1.
            for (uint i = mNumberOfCoursesPerDay; i > 1; i--)
            {
                CourseCreationSpec regularCourseSpec = new CourseCreationSpec(this);
                if (GenerateCourseJobCreationSpec(JobId.AcademicsGenericRabbitHoleCourse, out regularCourseSpec.mJobCreationSpec) == true)
                {
                    float startTime = RandomUtil.GetRandomObjectFromList<float>(startTimes);

                    // Set these to the vars used in the JobCreationSpec
                    regularCourseSpec.mCourseStartTime = startTime;
                    startTimes.Remove(startTime);

                    // Set the localized class name
                    regularCourseSpec.mCourseLocalizedName = GenerateCourseName(regularCourseSpec);
                    regularCourseSpec.SetRabbitHoleDisposedEventListener();

                    mCourseSchedule.Add(regularCourseSpec);
                }
            }

            CourseCreationSpec lectureSpec = new CourseCreationSpec(this);
            // The lecture and lab get no disposal listener, so destroying their buildings never
            // calls CourseInvalidated.
            if (GenerateCourseJobCreationSpec(mDegree.AcademicDegreeStaticData.DefaultLecture, out lectureSpec.mJobCreationSpec) == true)
            {
                // Set these to the vars used in the JobCreationSpec
                lectureSpec.mCourseStartTime = lectureSpec.mJobCreationSpec.JobStaticData.JobStartTime;

                // Set the localized class name
                lectureSpec.mCourseLocalizedName = GenerateLectureName();
                lectureSpec.mIsSituationBased = true;

                mCourseSchedule.Add(lectureSpec);
            }

            CourseCreationSpec labSpec = new CourseCreationSpec(this);
            if (GenerateCourseJobCreationSpec(mDegree.AcademicDegreeStaticData.DefaultLab, out labSpec.mJobCreationSpec) == true)
            {
                // Set these to the vars used in the JobCreationSpec
                labSpec.mCourseStartTime = labSpec.mJobCreationSpec.JobStaticData.JobStartTime;

                // Set the localized class name
                labSpec.mCourseLocalizedName = GenerateLabName();
                labSpec.mIsSituationBased = true;

                mCourseSchedule.Add(labSpec);
            }

            // Sort the classes by time, this makes arrive/leave happen inbetween classes only
            mCourseSchedule.Sort(CompareClasses);
        }

        /// <summary>
        /// Removes a course whose building was destroyed and lowers the course load. When the load
        /// reaches zero for a selectable Sim, the Sim is dropped out and sent home. For example,
        /// with a load of 3, losing three course buildings triggers the dropout.
        /// </summary>
        public void CourseInvalidated(CourseCreationSpec courseSpec)
        {
            if (mCourseSchedule.Contains(courseSpec))
            {
                mCourseSchedule.Remove(courseSpec);
                --mNumberOfCoursesPerDay;
            }

            if (OwnerSim != null)
            {
                // Show the Tns
                OwnerSim.ShowTNSIfSelectable(TNSNames.CourseLocationDestroyed, courseSpec.mJobCreationSpec.mRabbitHole, OwnerSim, courseSpec.mJobCreationSpec.mRabbitHole.GetLocalizedName());

                // We don't have any more to send, so we should boot the Sim.
                if (mNumberOfCoursesPerDay == 0 && OwnerSim.IsSelectable)
                {
                    List<Sim> actors = new List<Sim>();
                    actors.Add(OwnerSim);

                    OwnerSim.ShowTNSIfSelectable(TNSNames.ForcedToLeaveUniversity, OwnerSim, OwnerSim, OwnerSim);

                    // Drop the Sim
                    AcademicDegreeManager.DropOut(OwnerSim);

                    // .. the pack their bags and head home
                    TravelUtil.TriggerTravelHomeFromUniversity(actors, null);
                }
            }
        }

        /// <summary>
        /// Orders by start hour, ascending. Equal hours compare as 0, and List.Sort does not keep
        /// their order.
        /// </summary>
        private static int CompareClasses(CourseCreationSpec left, CourseCreationSpec right)
        {
            if (left.mCourseStartTime < right.mCourseStartTime)
            {
                return -1;
            }
            else if (left.mCourseStartTime == right.mCourseStartTime)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        protected bool GenerateCourseJobCreationSpec(JobId jobId, out JobCreationSpec jobCreationSpec)
        {
            // Without static data for the job id, the spec is null and false is returned. Callers
            // then skip the course.
            JobStaticData jobStaticData = Occupation.GetJobStaticData(Guid, jobId);
            if (jobStaticData == null)
            {
                jobCreationSpec = null;
                return false;
            }

            jobCreationSpec = null;
            return InitializeBaseJobCreationSpec(ref jobCreationSpec, jobId, jobStaticData, false);
        }

        protected void CreateCoursesForToday()
        {
            // Removes yesterday's jobs before any of today's are created.
            RemoveAllJobs();

            if (mCourseAlarms == null)
            {
                mCourseAlarms = new List<AlarmHandle>(kCourseStartTimes.Length);
            }
            else
            {
                mCourseAlarms.Clear();
            }

            bool hasClassToday = false;
            for (int i = 0; i < mCourseSchedule.Count; i++)
            {
                // Only courses whose DaysAvailable include today get a spawn alarm, and
                // hasClassToday records whether any did.
                if ((mCourseSchedule[i].mJobCreationSpec.JobStaticData.DaysAvailable & SimClock.CurrentDayOfWeek) == SimClock.CurrentDayOfWeek)
                {
                    mCourseAlarms.Add(ScheduleCourseAlarm(mCourseSchedule[i]));
                    hasClassToday = true;
                }
            }

            UpdateMapTagManager();

            // Set even on days without classes, so MissingWork works from the first day alarm on.
            mHasTermStarted = true;

            // Setup Alarms for up the first course in the future
            if (OwnerSim != null && OwnerSim.IsSelectable)
            {
                // Uses the earliest course in the whole schedule, whatever its days. For example,
                // a first course at 12 gives a warning at 10.5. Any earlier warning alarm is
                // replaced.
                float startTimeMocked = SimClock.HoursUntil(mCourseSchedule[0].mCourseStartTime - kHoursBeforeFirstCourseToDisplayTNS);
                if (startTimeMocked <= 0)
                {
                    startTimeMocked = 0;
                }

                if (mFirstClassWarningAlarm != AlarmHandle.kInvalidHandle)
                {
                    OwnerSim.RemoveAlarm(mFirstClassWarningAlarm);
                    mFirstClassWarningAlarm = AlarmHandle.kInvalidHandle;
                }

                if (hasClassToday)
                {
                    mFirstClassWarningAlarm = OwnerSim.AddAlarm(startTimeMocked, TimeUnit.Hours, ShowCoursesStartingSoonTNS, "Courses Starting Soon Alarm", AlarmType.AlwaysPersisted);
                }
            }
        }

        /// <summary>
        /// Clears its own handle before showing the notice, which includes DaysUntilFinals.
        /// </summary>
        private void ShowCoursesStartingSoonTNS()
        {
            if (OwnerSim != null && OwnerSim.IsSelectable)
            {
                if (mFirstClassWarningAlarm != AlarmHandle.kInvalidHandle)
                {
                    OwnerSim.RemoveAlarm(mFirstClassWarningAlarm);
                    mFirstClassWarningAlarm = AlarmHandle.kInvalidHandle;
                }

                OwnerSim.ShowTNSIfSelectable(TNSNames.FirstCourseStartingSoon, OwnerSim, null, OwnerSim, DaysUntilFinals);
            }
        }

        private AlarmHandle ScheduleCourseAlarm(CourseCreationSpec courseSpec)
        {
            // Stores the absolute start time of the course's next occurrence in the job spec, then
            // sets the alarm kHoursBeforeCourseStartToDisplayMapTag earlier. At 7.0 for a course
            // at 9 the alarm fires at 8.0. At 8.5 the delay would be negative and is clamped so
            // the alarm fires at once.
            long ticksUntil = SimClock.ConvertToTicks(SimClock.HoursUntil(courseSpec.mCourseStartTime), TimeUnit.Hours);
            courseSpec.mJobCreationSpec.mStartTime = new DateAndTime(SimClock.CurrentTicks + ticksUntil);
            float startTime = SimClock.ElapsedTime(TimeUnit.Hours, SimClock.CurrentTime(), courseSpec.mJobCreationSpec.mStartTime) - kHoursBeforeCourseStartToDisplayMapTag;
            if (startTime < 0)
            {
                startTime = 0;
            }

            SpawnUniversityClassHelper helper = new SpawnUniversityClassHelper(this, courseSpec);
            // The alarm is always persisted and calls a persistable helper rather than a plain
            // method reference, so a pending spawn can be restored with a save.
            AlarmHandle handle = AlarmManager.Global.AddAlarm(startTime, TimeUnit.Hours, helper.SpawnCourse, "Academic Career: Spawn Course", AlarmType.AlwaysPersisted, OwnerDescription);
            return handle;
        }

        /// <summary>
        /// Holds the career and course spec for one spawn alarm. Its parameterless constructor
        /// leaves both null, and SpawnCourse then does nothing.
        /// </summary>
        [Persistable]
        internal class SpawnUniversityClassHelper
        {
            private AcademicCareer mOwner;

            private CourseCreationSpec mSpec;

            private SpawnUniversityClassHelper()
            { }

            internal SpawnUniversityClassHelper(AcademicCareer owner, CourseCreationSpec spec)
            {
                mOwner = owner;
                mSpec = spec;
            }

            internal void SpawnCourse()
            {
                // Spawns only while the career's Sim is instantiated.
                if (mOwner != null && mOwner.OwnerSim != null)
                {
                    mOwner.SpawnCourse(mSpec);
                }
            }
        }

        /// <summary>
        /// Returns false for a null spec, for an instantiated Sim without the performance motive,
        /// or for a created job that is not an AcademicJob. In every other case it returns true,
        /// even when there is no lot or job creation fails.
        /// </summary>
        public bool SpawnCourse(CourseCreationSpec courseSpec)
        {
            if (courseSpec == null)
            {
                return false;
            }

            if (OwnerSim != null)
            {
                Motive motive = OwnerSim.Motives.GetMotive(CommodityKind.AcademicPerformance);
                if (motive != null)
                {
                    // Restores performance decay when the course spawns. RemoveJob calls
                    // FreezeDecay on the motive once test day's courses are over.
                    motive.RestoreDecay();
                }
                else
                {
                    return false;
                }
            }

            Job currentJob = null;
            AcademicJob justCreatedJob = null;

            OccupationLevelStaticData levelData = GetLevelStaticData(Level);

            currentJob = null;
            courseSpec.mJobCreationSpec.mJobDestinationType = courseSpec.mJobCreationSpec.JobStaticData.DestinationType;
            courseSpec.mJobCreationSpec.mCustomerType = JobCustomerType.Random;
            if (courseSpec.mJobCreationSpec.mLot != null && TryCreateJob(courseSpec.mJobCreationSpec, levelData, out currentJob))
            {
                justCreatedJob = currentJob as AcademicJob;
                if (justCreatedJob == null)
                {
                    return false;
                }

                // Show the mapTag ...
                if (justCreatedJob.Occupation.IsOwnerSelectable())
                {
                    justCreatedJob.MakeMapTagForRandomJobVisible();
                }
                else
                {
                    // ... or have the npc start doing it
                    justCreatedJob.ActivateJobForNPC();
                }

                //create class name
                justCreatedJob.LocalizedCourseName = courseSpec.mCourseLocalizedName;
            }

            return true;
        }

        // Take the course details and create a name.
        private string GenerateCourseName(CourseCreationSpec course)
        {
            // Unknown job ids leave both names null and only write a debug line, so the name is
            // formatted with missing parts.
            string primaryName = null;
            string secondaryName = null;
            string levelName = null;

            switch (course.mJobCreationSpec.mJobId)
            {
                case JobId.AcademicsGenericRabbitHoleCourse:
                    primaryName = LocalizeString(OwnerDescription.IsFemale, kGeneralCoursePrimaryNameKey);
                    secondaryName = LocalizeString(OwnerDescription.IsFemale, kGeneralCourseSecondaryNameKey);
                    break;
                case JobId.AcademicsAnnexRabbitHoleCourse:
                    primaryName = LocalizeString(OwnerDescription.IsFemale, kAnnexCoursePrimaryNameKey);
                    secondaryName = LocalizeString(OwnerDescription.IsFemale, kAnnexCourseSecondaryNameKey);
                    break;
                case JobId.AcademicsCollegeOfArtsRabbitHoleCourse:
                    primaryName = LocalizeString(OwnerDescription.IsFemale, kArtsCoursePrimaryNameKey);
                    secondaryName = LocalizeString(OwnerDescription.IsFemale, kArtsCourseSecondaryNameKey);
                    break;
                case JobId.AcademicsCollegeOfBusinessRabbitHoleCourse:
                    primaryName = LocalizeString(OwnerDescription.IsFemale, kBusinessCoursePrimaryNameKey);
                    secondaryName = LocalizeString(OwnerDescription.IsFemale, kBusinessCourseSecondaryNameKey);
                    break;
                case JobId.AcademicsCollegeOfScienceRabbitHoleCourse:
                    primaryName = LocalizeString(OwnerDescription.IsFemale, kScienceCoursePrimaryNameKey);
                    secondaryName = LocalizeString(OwnerDescription.IsFemale, kScienceCourseSecondaryNameKey);
                    break;
                default:
                    System.Diagnostics.Debug.WriteLine(string.Format("Unknown JobId type {0} passed to GenerateCourseName.  Please verify this is a valid type in the spreadsheet and/or add localization.", course.mJobCreationSpec.mJobId));
                    break;
            }

            // Progress is compared as a fraction. Up to 0.25 is freshman, up to 0.5 sophomore, up
            // to 0.75 junior, and above that senior, so 0.6 gives the junior level name.
            float progress = this.mDegree.Progress;
            if (progress <= kMaxCompletedToBeAFreshman)
            {
                levelName = LocalizeString(kFreshmanCourseLevelKey);
            }
            else if (progress <= kMaxCompletedToBeASophomore)
            {
                levelName = LocalizeString(kSophomoreCourseLevelKey);
            }
            else if (progress <= kMaxCompletedToBeAJunior)
            {
                levelName = LocalizeString(kJuniorCourseLevelKey);
            }
            else
            {
                levelName = LocalizeString(kSeniorCourseLevelKey);
            }

            return LocalizeString(OwnerDescription.IsFemale, kCourseNameKey, primaryName, secondaryName, levelName);
        }

        private string GenerateLectureName()
        {
            // The lecture and lab names both format the degree name into their key.
            return LocalizeString(OwnerDescription.IsFemale, kLectureNameKey, mDegree.DegreeName);
        }

        private string GenerateLabName()
        {
            return LocalizeString(OwnerDescription.IsFemale, kLabNameKey, mDegree.DegreeName);
        }

        // ------------------ Grade Handling -----------------------

        private const float kMaxCompletedToBeAFreshman = 0.25f;

        /// <summary>
        /// Upper progress bound for the sophomore level name. The junior bound follows, and
        /// anything above it is senior.
        /// </summary>
        private const float kMaxCompletedToBeASophomore = 0.5f;

        private const float kMaxCompletedToBeAJunior = 0.75f;

        public void UpdateUI()
        {
            // Slow down how much we update the UI
            float curTimeInMinutes = SimClock.ElapsedTime(TimeUnit.Minutes);
            // With a last update at minute 100 and an interval of 5, the next run happens only
            // after minute 105.
            if (curTimeInMinutes > mLastUIUpdate + kUIUpdateMinInterval)
            {
                // Based on last grade fire off an event if it has changed
                AcademicsUtility.AcademicGrade curGrade = GetGradeAsLetter();
                // Sends the kHaveGrade event only when the letter grade changes.
                if (curGrade != mLastGrade)
                {
                    mLastGrade = curGrade;
                    EventTracker.SendEvent(new AcademicEvent(EventTypeId.kHaveGrade, OwnerSim, curGrade));
                }

                mLastUIUpdate = curTimeInMinutes;
                CareerManager careerManager = OwnerDescription.CareerManager;
                if (careerManager != null)
                {
                    careerManager.UpdatePerformanceUI(this);
                }
            }
        }

        public bool IsLastDayOfSchool()
        {
            // Always returns false.
            return false;
        }

        public float GetGradeAsPercentage()
        {
            float gradeAsPercentage = 0.0f;
            MotiveTuning tuning = MotiveTuning.GetTuning(CommodityKind.AcademicPerformance);
            if (tuning != null)
            {
                float min = tuning.Min;
                float max = tuning.Max;
                // Scales performance linearly over the motive's tuned range. For example, with a
                // range of -100 to 100, a value of 40 gives 140 / 200 * 100 = 70. Without tuning
                // the result is 0.
                gradeAsPercentage = (Performance - min) / (max - min) * 100.0f;
            }
            return gradeAsPercentage;
        }

        public AcademicsUtility.AcademicGrade GetGradeAsLetter()
        {
            return AcademicsUtility.CalculateGrade(GetGradeAsPercentage());
        }

        private CourseCreationSpec GetNextCourse()
        {
            // Looks up the next course for today at the current hour.
            return GetNextCourse(SimClock.CurrentDayOfWeek, SimClock.HoursPassedOfDay);
        }

        private CourseCreationSpec GetNextCourse(DaysOfTheWeek day, float hoursPassedInDay)
        {
            if (mCourseSchedule != null && mCourseSchedule.Count > 0)
            {
                foreach (CourseCreationSpec course in mCourseSchedule)
                {
                    // Since the schedule is sorted, the first match is the earliest course on that
                    // day whose end (start plus HoursAvailable) is after the given hour. With
                    // courses at 9 (two hours) and 15, asking at 12 returns the one at 15. Passing
                    // 0 returns the day's first course.
                    if (((day & course.mJobCreationSpec.JobStaticData.DaysAvailable) != DaysOfTheWeek.None) &&
                        (hoursPassedInDay < course.mCourseStartTime + course.mJobCreationSpec.JobStaticData.HoursAvailable))
                    {
                        return course;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// False without a schedule. True throughout the day before test day. On test day itself,
        /// true while any course still starts later that day.
        /// </summary>
        public bool IsTestComingUp()
        {
            if (mCourseSchedule == null)
            {
                return false;
            }

            // Special case. Return true on night before final.
            if (SimClock.CurrentDayOfWeek == SimClock.DayBefore(AcademicCourse.TestDay))
            {
                return true;
            }
            else
            {
                // Find which class
                foreach (CourseCreationSpec item in mCourseSchedule)
                {
                    // Test needs to be in the future.
                    float hoursUntilCourse = SimClock.HoursUntil(item.mCourseStartTime);

                    // Test needs to be during the rest of the day.
                    float restofDay = 24.0f - SimClock.HoursPassedOfDay;

                    if (SimClock.CurrentDayOfWeek == AcademicCourse.TestDay && hoursUntilCourse > 0 && hoursUntilCourse < restofDay)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// UI ordering: first by the first class day's numeric flag value, then by start hour.
        /// </summary>
        private static int CompareClasses(UIAcademicCourseInfo left, UIAcademicCourseInfo right)
        {
            if (left.FirstDay < right.FirstDay)
            {
                return -1;
            }
            else if (left.FirstDay == right.FirstDay)
            {
                if (left.StartTimeFloat < right.StartTimeFloat)
                {
                    return -1;
                }
                else if (left.StartTimeFloat == right.StartTimeFloat)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 1;
            }
        }

        public List<UIAcademicCourseInfo> GetClassSchedule()
        {
            List<UIAcademicCourseInfo> classSchedule = new List<UIAcademicCourseInfo>();

            // Location comes from the rabbit hole when there is one and falls back to the lot. The
            // lecture and lab may only have a lot.
            foreach (CourseCreationSpec course in mCourseSchedule)
            {
                UIAcademicCourseInfo info = new UIAcademicCourseInfo();

                info.CourseName = course.mCourseLocalizedName;
                
                if (course.mJobCreationSpec.mRabbitHole != null)
                {
                    info.LocationName = course.mJobCreationSpec.mRabbitHole.GetLocalizedName();
                    info.LocationIcon = course.mJobCreationSpec.mRabbitHole.GetThumbnailKey();
                }
                else if (course.mJobCreationSpec.mLot != null)
                {
                    info.LocationName = course.mJobCreationSpec.mLot.Name;
                    info.LocationIcon = course.mJobCreationSpec.mLot.GetThumbnailKey();
                }

                info.StartTimeFloat = course.mCourseStartTime;
                info.StartTime = SimClockUtils.GetText(course.mCourseStartTime);
                info.EndTime = SimClockUtils.GetText(course.mCourseStartTime + course.mJobCreationSpec.JobStaticData.HoursAvailable);

                string dayList = "";
                DaysOfTheWeek currDay = DaysOfTheWeek.Sunday;
                // Walks the seven days starting from Sunday. Matching days are joined with
                // newlines, and the first match is recorded as FirstDay for sorting.
                for (int d = 1; d <= 7; d++)
                {
                    if ((currDay & course.mJobCreationSpec.JobStaticData.DaysAvailable) != DaysOfTheWeek.None)
                    {
                        if (dayList.Length > 0)
                        {
                            dayList += '\n';
                        }
                        else
                        {
                            info.FirstDay = (int)currDay;
                        }

                        dayList += SimClockUtils.GetDayAsText(currDay);
                    }

                    currDay = SimClock.DayAfter(currDay);
                }

                info.DaysWithClass = dayList;

                classSchedule.Add(info);
            }

            classSchedule.Sort(CompareClasses);

            return classSchedule;
        }

        public static SimDescription GetProfessorForMajor(AcademicDegreeNames major)
        {
            if (sProfessors == null)
            {
                sProfessors = new Dictionary<AcademicDegreeNames, ulong>();
            }

            ulong profSimId;
            // A missing degree leaves the id at 0. Only a description that is found, valid and
            // alive is returned, otherwise null.
            sProfessors.TryGetValue(major, out profSimId);
            SimDescription sim = SimDescription.Find(profSimId);
            if (sim != null && sim.IsValidDescription && !sim.IsDead)
            {
                return sim;
            }
            else
            {
                return null;
            }
        }

        private static void SetNewProfessor(SimDescription newProfessor)
        {
            if (sProfessors == null)
            {
                sProfessors = new Dictionary<AcademicDegreeNames, ulong>();
            }

            ulong oldProfessorId;
            // The degree comes from the new professor's own career, so the Sim must already hold
            // an AcademicCareer with a degree.
            AcademicDegreeNames degreeName = newProfessor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName;
            sProfessors.TryGetValue(degreeName, out oldProfessorId);
            // Removing before adding replaces any earlier professor, so each degree keeps exactly
            // one entry.
            sProfessors.Remove(degreeName);
            sProfessors.Add(degreeName, newProfessor.SimDescriptionId);

            // Oldprofessor will be removed from coworkers in RemoveProfessor
            foreach (ulong simId in sAcademicSims)
            {
                SimDescription otherStudentSim = SimDescription.Find(simId);
                if (otherStudentSim != null && otherStudentSim != newProfessor && otherStudentSim.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName == degreeName)
                {
                    Relationship profRel = Relationship.Get(otherStudentSim, newProfessor, true);
                    profRel.MakeAcquaintances();
                    profRel.InformationAbout(newProfessor).CareerKnown = true;
                    profRel.InformationAbout(otherStudentSim).CareerKnown = true;
                }
            }
        }

        /// <summary>
        /// Goes through degree values 1 through 6. A degree whose registered professor is found,
        /// valid and alive is skipped. Other degrees try, in order, current professors of that
        /// degree from ordinary households, then unemployed adults and elders, then a new
        /// story-progression household.
        /// </summary>
        public static void RefreshProfessors()
        {
            if (sProfessors == null)
            {
                sProfessors = new Dictionary<AcademicDegreeNames, ulong>();
            }

            for (int degreeNameCounter = 1; degreeNameCounter < 7; ++degreeNameCounter)
            {
                AcademicDegreeNames degreeName = (AcademicDegreeNames)degreeNameCounter;

                ulong currProfessorId;
                sProfessors.TryGetValue(degreeName, out currProfessorId);
                SimDescription currProfessor = SimDescription.Find(currProfessorId);

                // A Professor is already assigned and alive.
                if (currProfessor != null && currProfessor.IsValidDescription && !currProfessor.IsDead)
                {
                    continue;
                }
                else
                {
                    // Find a sim who already is a professor of this degree.
                    List<SimDescription> validProfessors = new List<SimDescription>();
                    foreach (Household currHousehold in Household.sHouseholdList)
                    {
                        // Special households, the active household and travel households never
                        // supply professors.
                        if (!currHousehold.IsSpecialHousehold && currHousehold != Household.ActiveHousehold && !currHousehold.IsTravelHousehold)
                        {
                            foreach (SimDescription sim in currHousehold.SimDescriptions)
                            {
                                if (sim != null)
                                {
                                    AcademicCareer academicCareer = sim.OccupationAsAcademicCareer;
                                    if (academicCareer != null && academicCareer.IsProfessor && academicCareer.DegreeInformation != null && academicCareer.DegreeInformation.AcademicDegreeName == degreeName)
                                    {
                                        validProfessors.Add(sim);
                                    }
                                }
                            }
                        }
                    }

                    // We didn't find a suitable replacement, so now we need to force unemployed sims with no careers into one
                    if (validProfessors.Count == 0)
                    {
                        foreach (Household currHousehold in Household.sHouseholdList)
                        {
                            if (!currHousehold.IsSpecialHousehold && currHousehold != Household.ActiveHousehold && !currHousehold.IsTravelHousehold)
                            {
                                foreach (SimDescription sim in currHousehold.SimDescriptions)
                                {
                                    if (sim.Adult || sim.Elder)
                                    {
                                        if (sim.CareerManager.Occupation == null)
                                        {
                                            validProfessors.Add(sim);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Ok... desperate times call for desperate measures! Create new prospective professors!
                    if (validProfessors.Count == 0)
                    {
                        CreateHousehold teacherGeneration = StoryProgressionService.CreateAction(new StoryProgressionService.StoryActionCreationParams("Create Household")) as CreateHousehold;
                        if (teacherGeneration != null)
                        {
                            Household teacherFaculty;
                            if (teacherGeneration.IsValid())
                            {
                                foreach (SimUtils.SimCreationSpec spec in teacherGeneration.NewHousehold.Sims)
                                {
                                    // Generated young adults are made adults before the household
                                    // is created. Afterwards every member that is young adult or
                                    // older is a candidate.
                                    if ((spec.Age & CASAgeGenderFlags.YoungAdult) != CASAgeGenderFlags.None)
                                    {
                                        spec.Age = CASAgeGenderFlags.Adult;
                                    }
                                }

                                teacherGeneration.Execute();

                                teacherFaculty = Household.Find(teacherGeneration.HouseholdId);
                                if (teacherFaculty != null)
                                {
                                    foreach (SimDescription sim in teacherFaculty.SimDescriptions)
                                    {
                                        if (sim.YoungAdultOrAbove)
                                        {
                                            validProfessors.Add(sim);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Now take a random proffesor from the group and hire them
                    if (validProfessors.Count > 0)
                    {
                        // A random candidate leaves any job and is re-enrolled with one course per
                        // start slot. The promotion follows only if enrolment succeeded.
                        SimDescription newProfessor = RandomUtil.GetRandomObjectFromList<SimDescription>(validProfessors);
                        if (newProfessor.Occupation != null)
                        {
                            newProfessor.Occupation.LeaveJob(false, Career.LeaveJobReason.kTransfered);
                        }

                        bool enrolled = EnrollSimInAcademicCareer(newProfessor, degreeName, Convert.ToUInt32(kCourseStartTimes.Length));
                        if (enrolled)
                        {
                            // Set this professor as a valid professor after the Occupation swap - Otherwise this person may be picked again as a Professor for remaining degrees.
                            newProfessor.Occupation.PromoteSim();
                        }
                    }
                }
            }
        }

        public void OnTermCompleted()
        {
            // Ends the term using the grade the motive gives right now.
            float gradeAsPercentage = GetGradeAsPercentage();
            OnTermCompleted(gradeAsPercentage);
        }

        public void OnTermCompleted(float gradeAsPercentage)
        {
            // Commits credits for the course load, grade and shared term length to the degree. The
            // returned flag means the Sim graduates.
            bool hasGraduated = OwnerDescription.CareerManager.DegreeManager.CommitAcademicProgressToDegree(OwnerDescription, DegreeInformation.AcademicDegreeName, (int)mNumberOfCoursesPerDay, gradeAsPercentage, (uint)AcademicCareer.sTermLengthEx);

            if (hasGraduated)
            {
                // graduate sim!
                CollegeGraduation.GraduateSim(this.OwnerDescription, mDegree);
            }

            Sims3.Gameplay.Socializing.ActiveTopic.RemoveTopicFromSim(OwnerSim, "During University");

            // Leaving the job runs LeaveJobNow, which removes the motives, alarms and student
            // entries. It runs after the commit because the commit reads mNumberOfCoursesPerDay
            // and DegreeInformation from this career.
            LeaveJob(false, Career.LeaveJobReason.kNone);
        }

        /// <summary>
        /// Projects progress without changing anything: credits are computed from the grade, course
        /// load and term length, then passed to the degree's projection.
        /// </summary>
        public float AnticipatedDegreeProgressAfterCompletingTerm(float gradeAsPercentage)
        {
            int calculatedCreditsAddedForCompletingTerm = AcademicDegreeManager.CalculateCreditsEarnedThisTerm(gradeAsPercentage, mNumberOfCoursesPerDay, (uint)AcademicCareer.sTermLengthEx);
            return mDegree.AnticipatedDegreeProgressAfterCompletingTerm(calculatedCreditsAddedForCompletingTerm);
        }
    }
}
