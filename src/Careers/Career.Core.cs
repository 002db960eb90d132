/*
 * Loads careers from data and runs a sim's work days. The constructor files one career row's
 * levels by branch and level number, links each level to its next ones, and builds tones and
 * events by reflection; ParseCareerData does this for each row and registers careers that have a
 * level 1. A sim's own career is a Clone of a registered one, reset to level 1. SetLevel and
 * OnSetupWorkDayAlarms tie the level's hours and days to alarms, and StartWorking, WhileWorking
 * and FinishWorking roll events, add clamped performance and pay the hours worked. PromoteIfShould
 * moves along NextLevels or back to LastLevel at the ends of the performance range.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Careers
{
    public abstract partial class Career : Occupation
    {
        /// <summary>
        /// Reason handed to LeaveJob and on to LeaveJobNow; FireSim passes kFired, and
        /// LeaveJobOnExitCheck passes kJobBecameInvalid.
        /// </summary>
        public enum LeaveJobReason
        {
            kNone,
            kQuit,
            kFired,
            kRetired,
            kGraduated,
            kTransfered,
            kOwnerBecameInactive,
            kDied,
            kJobBecameInvalid,
            kDebug
        }

        /// <summary>
        /// Read from the career row's Category column; PartTime lets teens pass CareerAgeTest and
        /// is left out of ValidRabbitHoleCareers unless part-time careers are asked for.
        /// </summary>
        public enum CareerCategory
        {
            FullTime,
            PartTime,
            School
        }

        /// <summary>
        /// Base of career events: the row-reading constructor fills the level range, branch and
        /// chance, IsAvailable checks the sim's current level against them, GetTimeUntilEvent says
        /// when in the shift the event fires, and RunEvent does the work.
        /// </summary>
        public abstract class Event
        {
            public enum DisplayTypes
            {
                None,
                TNS,
                ChoiceDialog
            }

            public CareerEventType EventType;
            public DisplayTypes DisplayType;
            public string CareerName;
            /// <summary>
            /// Returned by Likelihood unless a subclass overrides it; a row without a Chance column
            /// keeps 1.
            /// </summary>
            public float Chance = 1f;
            /// <summary>
            /// MinLevel and MaxLevel bound, inclusively, the level numbers at which the event can
            /// run; the defaults cover every level.
            /// </summary>
            public int MinLevel = 1;
            public int MaxLevel = int.MaxValue;
            /// <summary>
            /// Null or empty matches levels of every branch; any other value matches only levels
            /// whose BranchName equals it.
            /// </summary>
            public string Branch;

            protected Event()
            {
            }

            protected Event(DisplayTypes displayType)
            {
                DisplayType = displayType;
            }

            /// <summary>
            /// Missing columns fall back to the same defaults as the field initializers. The levels
            /// dictionary is not read here; it is passed so subclasses can look levels up.
            /// </summary>
            protected Event(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, DisplayTypes displayType)
            {
                DisplayType = displayType;
                row.TryGetEnum<CareerEventType>("EventType", out EventType, CareerEventType.None);
                Chance = row.GetFloat("Chance", 1f);
                MinLevel = row.GetInt("MinLevel", 1);
                MaxLevel = row.GetInt("MaxLevel", int.MaxValue);
                Branch = row.GetString("Branch");
            }

            public virtual bool IsEligible(Career c)
            {
                return true;
            }

            /// <summary>
            /// Needs a current level, an owner and the owner's sim in the world; then the current
            /// level must be among those GetAvailableLevels picks and IsEligible must agree. With
            /// MinLevel 3, MaxLevel 5 and no Branch, a sim at level 4 of any branch passes the
            /// level test.
            /// </summary>
            public bool IsAvailable(Career c)
            {
                if (c == null || c.CurLevel == null || c.OwnerDescription == null || c.OwnerDescription.CreatedSim == null)
                {
                    return false;
                }
                return GetAvailableLevels(c).Contains(c.CurLevel) && IsEligible(c);
            }

            /// <summary>
            /// Walks every branch of the career and keeps each level inside the range and matching
            /// the branch filter; the list is built anew on each call.
            /// </summary>
            protected virtual List<CareerLevel> GetAvailableLevels(Career c)
            {
                List<CareerLevel> levels = new List<CareerLevel>();
                foreach (Dictionary<int, CareerLevel> branch in c.CareerLevels.Values)
                {
                    foreach (CareerLevel level in branch.Values)
                    {
                        if (level.Level >= MinLevel && level.Level <= MaxLevel && (string.IsNullOrEmpty(Branch) || Branch == level.BranchName))
                        {
                            levels.Add(level);
                        }
                    }
                }
                return levels;
            }

            public virtual float Likelihood(Career c)
            {
                return Chance;
            }

            public virtual float GetTimeUntilEvent(Career c)
            {
                // Events happen in the middle of the shift, also for a sim who came in early; only a shift
                // begun before midnight wraps round the day.
                float hoursIntoShift = SimClock.HoursPassedOfDay - c.CurLevel.StartTime;
                // Example: start 9, length 8, now 10 gives 1 hour in, so the event is 4 - 1 = 3
                // hours away. Now 7.5 gives -1.5, within the 2 early hours, so 4 + 1.5 = 5.5. For
                // a 22:00 start checked at 2:00, -20 is below -2 and becomes 4, leaving 0.
                if (hoursIntoShift < -kNumHoursEarlyCanShowUpForWork)
                {
                    hoursIntoShift += 24f;
                }
                // A negative result means the middle of the shift has already gone by.
                return c.CurLevel.DayLength * 0.5f - hoursIntoShift;
            }

            public abstract void RunEvent(Career c);

            public virtual void OnEndOfDay(Career c)
            {
            }

            /// <summary>
            /// Takes the owner's sex for the dialog captions, so OwnerDescription must be set.
            /// </summary>
            public bool Display(string text, ObjectGuid simId, Occupation c)
            {
                return Display(text, simId, c.OwnerDescription.IsFemale, c);
            }

            /// <summary>
            /// Only ChoiceDialog depends on the player: the result is whatever the two-button
            /// dialog returns. TNS and None both return true, so the caller goes ahead.
            /// </summary>
            public bool Display(string text, ObjectGuid simId, bool isFemale, Occupation c)
            {
                switch (DisplayType)
                {
                    case DisplayTypes.TNS:
                        ShowEventTNS(text, simId, c.CareerIconColored);
                        return true;
                    case DisplayTypes.ChoiceDialog:
                        return TwoButtonDialog.Show(text, Localization.LocalizeString(isFemale, "Ui/Caption/Global:Accept"), Localization.LocalizeString(isFemale, "Ui/Caption/Global:Decline"));
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Posts a positive-style game message carrying the text and the sim's id.
            /// </summary>
            public static void ShowEventTNS(string text, ObjectGuid simId, string icon)
            {
                StyledNotification.Show(new StyledNotification.Format(text, simId, StyledNotification.NotificationStyle.kGameMessagePositive));
            }
        }

        /// <summary>
        /// Events rolled for a work day; CareerEventList and SureShotEvent hold this type, and
        /// ParseEvents keeps only instances of it.
        /// </summary>
        public abstract class EventDaily : Event
        {
            protected EventDaily()
            {
            }

            protected EventDaily(DisplayTypes displayType)
                : base(displayType)
            {
            }

            protected EventDaily(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, DisplayTypes displayType)
                : base(row, careerLevels, displayType)
            {
            }
        }

        public abstract class EventEndOfDay : EventDaily
        {
            protected EventEndOfDay()
            {
            }

            protected EventEndOfDay(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, DisplayTypes displayType)
                : base(row, careerLevels, displayType)
            {
            }

            /// <summary>
            /// Fires 0.1 of an hour, six minutes, before the regular work day ends, instead of in
            /// the middle of the shift.
            /// </summary>
            public override float GetTimeUntilEvent(Career c)
            {
                return c.HoursUntilEndOfRegularWorkDay() - 0.1f;
            }
        }

        /// <summary>
        /// Gives the opportunity named in the row's Opportunity column; its display type is None,
        /// so it shows nothing of its own.
        /// </summary>
        public class EventOpportunity : EventDaily
        {
            public OpportunityNames Opportunity;

            protected EventOpportunity()
            {
            }

            /// <summary>
            /// This public constructor has the (row, levels, string) signature that ParseEvents
            /// looks up, so rows naming this class can be built.
            /// </summary>
            public EventOpportunity(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, DisplayTypes.None)
            {
                row.TryGetEnum<OpportunityNames>("Opportunity", out Opportunity, default(OpportunityNames));
            }

            /// <summary>
            /// Eligible only when the sim has an opportunity manager and does not already hold this
            /// opportunity, so the same one is not handed out twice.
            /// </summary>
            public override bool IsEligible(Career c)
            {
                Sim sim = c.OwnerDescription.CreatedSim;
                return sim.OpportunityManager != null && !sim.OpportunityManager.HasOpportunity(Opportunity);
            }

            /// <summary>
            /// Adds the opportunity at once through the sim's opportunity manager, whose presence
            /// IsEligible has checked.
            /// </summary>
            public override void RunEvent(Career c)
            {
                c.OwnerDescription.CreatedSim.OpportunityManager.AddOpportunityNow(Opportunity, true, false);
            }
        }

        /// <summary>
        /// Offers a move to another career through a choice dialog; subclasses name the target
        /// career and branch and may change the level number carried over.
        /// </summary>
        public abstract class EventTransferToDifferentCareer : EventDaily
        {
            protected EventTransferToDifferentCareer()
            {
            }

            /// <summary>
            /// Protected, so a subclass needs its own public constructor with this signature:
            /// Type.GetConstructor with only argument types finds public constructors, and
            /// ParseEvents skips rows it cannot build.
            /// </summary>
            protected EventTransferToDifferentCareer(XmlDbRow row, Dictionary<string, Dictionary<int, CareerLevel>> careerLevels, string careerName)
                : base(row, careerLevels, DisplayTypes.ChoiceDialog)
            {
            }

            protected abstract Occupation NewCareer { get; }

            protected abstract string BranchName { get; }

            /// <summary>
            /// Keeps the current level number by default, so a sim at level 4 moves to level 4 of
            /// the target branch.
            /// </summary>
            protected virtual int GetNewCareerLevel(Career oldCareer)
            {
                return oldCareer.CurLevel.Level;
            }

            /// <summary>
            /// The target must be a Career and must differ from the sim's own, compared by Guid.
            /// </summary>
            public override bool IsEligible(Career c)
            {
                Career career = NewCareer as Career;
                return career != null && career.Guid != c.Guid;
            }

            /// <summary>
            /// Looks the level up in the target career's BranchName branch; when that branch or
            /// level number is not there, nothing happens.
            /// </summary>
            protected void DoTransfer(Career c, int level)
            {
                Career career = NewCareer as Career;
                if (career == null)
                {
                    return;
                }
                Dictionary<int, CareerLevel> levels;
                CareerLevel newLevel;
                if (career.CareerLevels.TryGetValue(BranchName, out levels) && levels.TryGetValue(level, out newLevel))
                {
                    DoTransfer(c, newLevel);
                }
            }

            /// <summary>
            /// Hands the new level's branch name and level number to the owner's current
            /// occupation, which carries out the transfer.
            /// </summary>
            protected void DoTransfer(Career c, CareerLevel newLevel)
            {
                SimDescription owner = c.OwnerDescription;
                owner.Occupation.DoTransferOfOccupation(owner, newLevel.BranchName, newLevel.Level);
            }
        }

        /// <summary>
        /// Also sets the early edge of the window in IsAllowedToWorkThisTime, and how far before
        /// the start GetTimeUntilEvent still counts as today's shift.
        /// </summary>
        [Tunable, TunableComment("Hours before the start of work that a sim may show up.")]
        public static float kNumHoursEarlyCanShowUpForWork = 2f;
        /// <summary>
        /// CarpoolPickUpTimeToWork subtracts this from the start time.
        /// </summary>
        [Tunable, TunableComment("Hours before the start of work that the carpool arrives.")]
        public static float kHoursBeforeStartCarpoolArrives = 1f;
        [Tunable, TunableComment("Min days between two successful demands for a raise.")]
        public static int kDemandRaiseMinDaysBetweenSuccess = 3;
        [Tunable, TunableComment("Chance that an over-emotional sim cries when promoted.")]
        public static float kOverEmotionalSimChanceToCryOnPromotion = 0.5f;
        [Tunable, TunableComment("Stress per hour a workaholic feels while missing work.")]
        public static float WorkaholicTraitMissingWorkStressPerHour = -10f;
        [Tunable, TunableComment("Whether a sim who starts a level today waits until tomorrow to work.")]
        public static bool kWaitOneDayBeforeStartingJob = true;
        [Tunable, TunableComment("Percent of the highest level reached that a sim keeps when rehired.")]
        public static float PercentLevelRehired = 0.5f;
        /// <summary>
        /// GiveRaise divides this by 100 and adds the result to the pay fraction.
        /// </summary>
        [Tunable, TunableComment("Raise, in percent of pay, per raise.")]
        public static float kRaisePercent = 10f;
        /// <summary>
        /// Also taken off once when a demand for a raise fails, and once when the check an hour
        /// into the shift finds the sim absent.
        /// </summary>
        [Tunable, TunableComment("Performance lost per hour of missed work.")]
        public static float kPerformanceLostPerHourMissed = 5f;
        /// <summary>
        /// CheckForHolidayBonus pays this many hours at the current hourly pay, raises included.
        /// </summary>
        [Tunable, TunableComment("Bonus pay, in hours of pay, on a holiday.")]
        public static float kHolidayBonusHours = 4f;

        /// <summary>
        /// AddPerformance clamps to this range; PerformanceGrade and DemandRaise scale performance
        /// across it, and PromoteIfShould acts at either end.
        /// </summary>
        public const float kMaxPerformance = 100f;
        public const float kMinPerformance = -100f;

        private static readonly Dictionary<string, List<EventDaily>> sCareerEvents = new Dictionary<string, List<EventDaily>>();
        private static readonly Dictionary<string, EventDaily> sSureShotEvents = new Dictionary<string, EventDaily>();

        /// <summary>
        /// The career's row name: it names the level and event tables, the localization keys and
        /// the icon names.
        /// </summary>
        public string mName;
        public string Topic;
        public ProductVersion SupportedProductVersion = ProductVersion.BaseGame;
        public CareerCategory mCategory = CareerCategory.FullTime;
        /// <summary>
        /// Branch name, then level number, to the level. Filled by the constructor; Clone does not
        /// replace it, so clones share it with the registered career.
        /// </summary>
        public Dictionary<string, Dictionary<int, CareerLevel>> CareerLevels = new Dictionary<string, Dictionary<int, CareerLevel>>();
        public List<CareerLocation> Locations = new List<CareerLocation>();
        /// <summary>
        /// Events from rows not marked SureShot; a row marked SureShot replaces SureShotEvent
        /// instead, so the last such row is kept.
        /// </summary>
        public List<EventDaily> CareerEventList = new List<EventDaily>();
        public EventDaily SureShotEvent;
        /// <summary>
        /// Made on the first StartWorking and dropped by Clone.
        /// </summary>
        public CareerEventManager CareerEventManager;
        /// <summary>
        /// Built from the row's Tones list; Clone gives each copy new instances.
        /// </summary>
        public List<CareerTone> Tones = new List<CareerTone>();
        public CareerTone LastTone;
        public string WorkInteractionIcon;
        public float FunPerHourWhileWorking;
        public float OvertimeHours = 2f;
        /// <summary>
        /// Makes the next PromoteIfShould promote whatever the performance; that call clears it.
        /// </summary>
        public bool ShouldPromote;
        /// <summary>
        /// Per-hour performance that WhileWorking starts from before adding the level's metrics.
        /// </summary>
        public float PerformanceBonusPerHour;
        public int TotalCashEarned;
        public bool RolledForStolenObject;

        protected CareerLevel mCurLevel;
        protected CareerLocation mCareerLoc;
        protected float mPerformance;
        /// <summary>
        /// Fraction added to 1 to multiply base pay: 0.1 pays 10% above the level's rate. Raises
        /// add to it; UpdateCareerBonusesForDegree lifts it back to 0 if negative.
        /// </summary>
        protected float mPayPerHourExtra;
        public DateAndTime LastTimeDemandedRaise;
        /// <summary>
        /// Property keys under which ExportContent writes and ImportContent reads level, branch,
        /// performance and pay fraction; both sides must use the same keys.
        /// </summary>
        private const uint kKeyLevel = 0x1C4A0E01;
        private const uint kKeyBranch = 0x1C4A0E02;
        private const uint kKeyPerformance = 0x1C4A0E03;
        private const uint kKeyPayExtra = 0x1C4A0E04;
        protected int mTotalMoneyEarned;
        protected bool mSkippedDayOfWork;
        /// <summary>
        /// Set by StartWorking; FinishWorking measures the paid hours from it.
        /// </summary>
        protected DateAndTime mWhenStartedWorking;
        protected AlarmHandle mHungerSolverHandle = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// The single pending check an hour into the shift; SetUpSkippingWorkAlarm removes the old
        /// one before adding a new one.
        /// </summary>
        protected AlarmHandle mSkippingWorkAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Recent travel times to work, at most five, averaged by AverageTimeToReachWork.
        /// </summary>
        protected List<float> mHistoryOfTimeToReachWork = new List<float>();
        /// <summary>
        /// Set by SetLevel when the new level number beats the highest so far, and read by
        /// GivePromotionRewardObjectsIfShould.
        /// </summary>
        private bool mReachedNewHighestLevel;

        protected Career()
        {
        }

        /// <summary>
        /// Reads the career row, then the level and event tables named after this career. Levels
        /// are filed and linked before events are parsed, because event constructors are handed the
        /// filled level dictionary.
        /// </summary>
        public Career(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
        {
            mName = myRow.GetString("Career");
            // mCareerGuid is the inherited id, with Undefined as the fallback.
            myRow.TryGetEnum<OccupationNames>("Guid", out mCareerGuid, OccupationNames.Undefined);
            Topic = myRow.GetString("Topic");
            WorkInteractionIcon = myRow.GetString("WorkIcon");
            FunPerHourWhileWorking = myRow.GetFloat("FunPerHour", 0f);
            OvertimeHours = myRow.GetFloat("OvertimeHours", OvertimeHours);
            myRow.TryGetEnum<ProductVersion>("ProductVersion", out SupportedProductVersion, ProductVersion.BaseGame);
            myRow.TryGetEnum<CareerCategory>("Category", out mCategory, CareerCategory.FullTime);
            // Tone names are comma-separated; a name that yields no CareerTone is skipped.
            foreach (string toneName in myRow.GetStringList("Tones", ','))
            {
                // A name is tried first as a type in the careers namespace, then as a type nested
                // in this career's runtime class.
                Type toneType = Type.GetType("Sims3.Gameplay.Careers." + toneName) ?? GetType().GetNestedType(toneName);
                // The true argument lets a nonpublic parameterless constructor be used; a type
                // that is not a CareerTone gives null.
                CareerTone tone = toneType == null ? null : Activator.CreateInstance(toneType, true) as CareerTone;
                if (tone != null)
                {
                    Tones.Add(tone);
                }
            }
            if (levelTable != null)
            {
                foreach (XmlDbRow row in levelTable.Rows)
                {
                    CareerLevel level = new CareerLevel(row, mName, SupportedProductVersion);
                    Dictionary<int, CareerLevel> branch;
                    if (!CareerLevels.TryGetValue(level.BranchName, out branch))
                    {
                        branch = new Dictionary<int, CareerLevel>();
                        CareerLevels.Add(level.BranchName, branch);
                    }
                    // Assigned by indexer, so a repeated branch and level pair replaces the
                    // earlier row instead of throwing.
                    branch[level.Level] = level;
                }
                // Linking runs after all rows are filed, since a level's next level may come from
                // a later row or another branch.
                LinkLevels();
            }
            if (eventDataTable != null)
            {
                ParseEvents(eventDataTable);
            }
        }

        /// <summary>
        /// Fills NextLevels and LastLevel. Inside a branch, level n links to n + 1. A branch with
        /// no source that has no n + 1 takes the n + 1 levels of other branches naming it as
        /// BranchSource. Example: Base 1 to 5 and branches A and B at 6 to 10 with source Base:
        /// Base 5 gets A 6 and B 6 as next levels, each getting Base 5 as LastLevel, and the tops
        /// of A and B get none, so they are final.
        /// </summary>
        private void LinkLevels()
        {
            foreach (Dictionary<int, CareerLevel> branch in CareerLevels.Values)
            {
                foreach (CareerLevel level in branch.Values)
                {
                    CareerLevel next;
                    if (branch.TryGetValue(level.Level + 1, out next))
                    {
                        level.NextLevels.Add(next);
                        next.LastLevel = level;
                    }
                    else if (!string.IsNullOrEmpty(level.BranchSource))
                    {
                        // A level of a branch that has a source and no next level in its own
                        // branch is left without next levels.
                        continue;
                    }
                    else
                    {
                        foreach (Dictionary<int, CareerLevel> other in CareerLevels.Values)
                        {
                            // The other != branch check keeps a branch from linking to itself.
                            if (other != branch && other.TryGetValue(level.Level + 1, out next) && next.BranchSource == level.BranchName)
                            {
                                level.NextLevels.Add(next);
                                next.LastLevel = level;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each row's Class must have a public constructor taking a row, the level dictionary and a
        /// string, and must yield an EventDaily; a row failing any step is skipped without error.
        /// </summary>
        private void ParseEvents(XmlDbTable table)
        {
            foreach (XmlDbRow row in table.Rows)
            {
                Type type = row.GetClassType("Class");
                if (type == null)
                {
                    continue;
                }
                ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(XmlDbRow), typeof(Dictionary<string, Dictionary<int, CareerLevel>>), typeof(string) });
                if (ctor == null)
                {
                    continue;
                }
                EventDaily careerEvent = ctor.Invoke(new object[] { row, CareerLevels, mName }) as EventDaily;
                if (careerEvent == null)
                {
                    continue;
                }
                // Set for every event here, whatever its constructor did with the name.
                careerEvent.CareerName = mName;
                if (row.GetBool("SureShot"))
                {
                    SureShotEvent = careerEvent;
                }
                else
                {
                    CareerEventList.Add(careerEvent);
                }
                // Typed events also go into CareerEventManager.sAllEvents by type; a later event
                // of the same type, from any career, replaces the earlier entry.
                if (careerEvent.EventType != CareerEventType.None)
                {
                    CareerEventManager.sAllEvents[careerEvent.EventType] = careerEvent;
                }
            }
        }

        /// <summary>
        /// For each Careers row whose Type is a Career subclass, finds the tables named after the
        /// career (levels in careerData, events in eventData, either may be missing) and builds the
        /// career through its (row, table, table) constructor. Only careers with a level 1 in some
        /// branch are registered as static careers.
        /// </summary>
        public static void ParseCareerData(XmlDbData careerData, XmlDbData eventData)
        {
            if (careerData == null || careerData.Tables == null)
            {
                return;
            }
            XmlDbTable careers;
            if (!careerData.Tables.TryGetValue("Careers", out careers))
            {
                return;
            }
            foreach (XmlDbRow row in careers.Rows)
            {
                Type type = row.GetClassType("Type");
                if (type == null || !typeof(Career).IsAssignableFrom(type))
                {
                    continue;
                }
                string name = row.GetString("Career");
                XmlDbTable levels, events = null;
                careerData.Tables.TryGetValue(name, out levels);
                if (eventData != null && eventData.Tables != null)
                {
                    eventData.Tables.TryGetValue(name, out events);
                }
                ConstructorInfo ctor = type.GetConstructor(new Type[] { typeof(XmlDbRow), typeof(XmlDbTable), typeof(XmlDbTable) });
                Career career = ctor == null ? null : ctor.Invoke(new object[] { row, levels, events }) as Career;
                if (career != null && career.Level1 != null)
                {
                    CareerManager.AddStaticOccupation(career);
                }
            }
        }

        public string Name
        {
            get { return mName; }
        }

        public CareerLevel CurLevel
        {
            get { return mCurLevel; }
        }

        /// <summary>
        /// Level 1 of the first branch found to have one, or null; ParseCareerData registers a
        /// career only when this is not null.
        /// </summary>
        public CareerLevel Level1
        {
            get
            {
                foreach (Dictionary<int, CareerLevel> branch in CareerLevels.Values)
                {
                    CareerLevel level;
                    if (branch.TryGetValue(1, out level))
                    {
                        return level;
                    }
                }
                return null;
            }
        }

        public bool IsPartTime
        {
            get { return Category == CareerCategory.PartTime; }
        }

        public override CareerCategory Category
        {
            get { return mCategory; }
        }

        public override string CurLevelBranchName
        {
            get { return mCurLevel != null ? mCurLevel.BranchName : null; }
        }

        public override CareerLocation CareerLoc
        {
            get { return mCareerLoc; }
            set { mCareerLoc = value; }
        }

        public float HourSpecialWorkTimeEnds
        {
            get { return mHourSpecialWorkTimeEnds; }
        }

        public virtual bool IsCelebrity
        {
            get { return false; }
        }

        /// <summary>
        /// Subclasses can change which interaction CreateWorkInteractionInstance builds.
        /// </summary>
        protected virtual InteractionDefinition WorkInteractionDefinition
        {
            get { return WorkInRabbitHole.Singleton; }
        }

        /// <summary>
        /// A downtown world reads the level's downtown pay; with no level the pay is 0.
        /// </summary>
        public override float PayPerHourBase
        {
            get { return mCurLevel != null ? (GameUtils.IsDowntownWorld() ? mCurLevel.DowntownPayPerHourBase : mCurLevel.PayPerHourBase) : 0f; }
        }

        /// <summary>
        /// -1 stands for no level; in a downtown world the level's downtown start is used, and
        /// DayLength follows the same rule.
        /// </summary>
        public override float StartTime
        {
            get { return mCurLevel == null ? -1f : (GameUtils.IsDowntownWorld() ? mCurLevel.DowntownStartTime : mCurLevel.StartTime); }
        }

        public override float DayLength
        {
            get { return mCurLevel == null ? -1f : (GameUtils.IsDowntownWorld() ? mCurLevel.DowntownDayLength : mCurLevel.DayLength); }
        }

        /// <summary>
        /// Wraps past midnight: a 22:00 start with an 8-hour day gives 30 % 24 = 6.
        /// </summary>
        public override float FinishTime
        {
            get { return mCurLevel == null ? -1f : (StartTime + DayLength) % 24f; }
        }

        public override float NumHoursEarlyCanShowUpForWork
        {
            get { return kNumHoursEarlyCanShowUpForWork; }
        }

        public override float AverageTimeToReachWork
        {
            get
            {
                // With no recorded trips the base value is used as it is.
                if (mHistoryOfTimeToReachWork.Count == 0)
                {
                    return base.AverageTimeToReachWork;
                }
                // Example: trips of 1 and 2 hours average 1.5, which is used when it exceeds the
                // base value.
                float total = 0f;
                foreach (float hours in mHistoryOfTimeToReachWork)
                {
                    total += hours;
                }
                // Never less than the base lead: a sim pushed only the average time ahead arrives after the start about
                // every other day, and the work interaction turns away a sim that comes after the start.
                return Math.Max(base.AverageTimeToReachWork, total / mHistoryOfTimeToReachWork.Count);
            }
        }

        #region Occupation members
        /// <summary>
        /// No Job object is made for a career.
        /// </summary>
        protected override Job CreateJob(JobCreationSpec spec)
        {
            return null;
        }

        /// <summary>
        /// Changes from outside go through AddPerformance and are clamped to -100..100.
        /// </summary>
        public override void UpdatePerformanceOrExperience(float value)
        {
            AddPerformance(value);
        }

        /// <summary>
        /// Largest level number in any branch; 0 when the career has no levels.
        /// </summary>
        public override int HighestLevel
        {
            get
            {
                int highest = 0;
                foreach (Dictionary<int, CareerLevel> branch in CareerLevels.Values)
                {
                    foreach (int level in branch.Keys)
                    {
                        highest = Math.Max(highest, level);
                    }
                }
                return highest;
            }
        }

        public override string DreamsAndPromisesIcon
        {
            get { return CareerIcon; }
        }

        public override string SpeechBalloonImage
        {
            get { return CareerIcon; }
        }

        /// <summary>
        /// True at a level with no next levels, such as the top of a branch; false with no level.
        /// </summary>
        public override bool IsFinalLevel
        {
            get { return mCurLevel != null && mCurLevel.NextLevels.Count == 0; }
        }

        /// <summary>
        /// MemberwiseClone copies every field, so reference fields stay shared unless replaced.
        /// Locations, coworkers and travel history get new lists, the level goes back to level 1
        /// with performance 0 and a new start time, and the event manager is dropped; CareerLevels,
        /// CareerEventList and SureShotEvent stay shared with the source.
        /// </summary>
        public override Occupation Clone()
        {
            Career clone = (Career)MemberwiseClone();
            clone.Locations = new List<CareerLocation>();
            clone.Coworkers = new List<SimDescription>();
            clone.mHistoryOfTimeToReachWork = new List<float>();
            clone.mCurLevel = Level1;
            clone.mWhenCurLevelStarted = SimClock.CurrentTime();
            clone.mPerformance = 0f;
            clone.CareerEventManager = null;
            // Each sim's career has tones of its own: a tone keeps its career and its motive deltas.
            clone.Tones = new List<CareerTone>();
            foreach (CareerTone tone in Tones)
            {
                clone.Tones.Add((CareerTone)Activator.CreateInstance(tone.GetType(), true));
            }
            return clone;
        }

        /// <summary>
        /// Starts from a Clone, then moves to the first level numbered startingLevel found in any
        /// branch; if none has that number, the clone stays at level 1.
        /// </summary>
        public Career CloneCareerAtNewStartingLevel(int startingLevel)
        {
            Career clone = (Career)Clone();
            foreach (Dictionary<int, CareerLevel> branch in CareerLevels.Values)
            {
                CareerLevel level;
                if (branch.TryGetValue(startingLevel, out level))
                {
                    clone.mCurLevel = level;
                    break;
                }
            }
            return clone;
        }

        public override string GetLocalizedCareerName(bool bIsFemale)
        {
            return LocalizeCareerName(bIsFemale, "CareerName");
        }

        /// <summary>
        /// Keys take the form Gameplay/Excel/Careers/ plus the row name, a colon and the key, so
        /// CareerName and CareerOffer entries must exist under that name.
        /// </summary>
        private string LocalizeCareerName(bool isFemale, string key)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Excel/Careers/" + mName + ":" + key);
        }

        public override string GetTnsMessageForLearningInfoAboutSim(SimDescription simLearningInformation)
        {
            return LocalizeCareerString(simLearningInformation.IsFemale, "LearnedCareer", OwnerDescription, CurLevelJobTitle);
        }

        public override DaysOfTheWeek DaysOfWeekToWork
        {
            get { return mCurLevel != null ? mCurLevel.DaysToWork : DaysOfTheWeek.None; }
        }

        /// <summary>
        /// Shows no hiring dialog; it only reports the localized career name and lets the hire go
        /// on.
        /// </summary>
        public override bool TryDisplayingGetHiredUi(CareerLocation location, ref AcquireOccupationParameters parameters, out string newJobName)
        {
            newJobName = GetLocalizedCareerName(OwnerDescription != null && OwnerDescription.IsFemale);
            return true;
        }

        public override DaysOfTheWeek PensionPayDays
        {
            get { return DaysOfTheWeek.All; }
        }

        public override string CareerOfferInfo
        {
            get { return LocalizeCareerName(OwnerDescription != null && OwnerDescription.IsFemale, "CareerOffer"); }
        }

        /// <summary>
        /// Falls back to the row name when there is no level 1 or no owner.
        /// </summary>
        public override string CareerEntryTitle
        {
            get
            {
                CareerLevel level = Level1;
                return level != null && OwnerDescription != null ? level.GetLocalizedName(OwnerDescription) : mName;
            }
        }

        /// <summary>
        /// The offer quotes level 1's base pay, not its downtown rate.
        /// </summary>
        public override float CareerOfferPayPerHour
        {
            get
            {
                CareerLevel level = Level1;
                return level != null ? level.PayPerHourBase : 0f;
            }
        }

        public override string CareerOfferWorkHours
        {
            get
            {
                CareerLevel level = Level1;
                // Level 1's hours as start and finish text; empty when there is no level 1.
                return level == null ? string.Empty : SimClockUtils.GetText(level.StartTime) + " - " + SimClockUtils.GetText(level.FinishTime());
            }
        }

        public override string CareerOfferWorkDays
        {
            get
            {
                CareerLevel level = Level1;
                return level == null ? string.Empty : ParserFunctions.ParseDaysFlagFieldToString(level.DaysToWork);
            }
        }

        public override bool ShowRockStarUI
        {
            get { return false; }
        }

        public override string CareerName
        {
            get { return GetLocalizedCareerName(OwnerDescription != null && OwnerDescription.IsFemale); }
        }

        /// <summary>
        /// Icon names come from the row name; the coloured one adds _c and is the one Event.Display
        /// passes on.
        /// </summary>
        public override string CareerIcon
        {
            get { return "hud_careers_i_" + mName; }
        }

        public override string CareerIconColored
        {
            get { return "hud_careers_i_" + mName + "_c"; }
        }

        public override int CareerLevel
        {
            get { return mCurLevel != null ? mCurLevel.Level : 0; }
        }

        public override string CurLevelJobTitle
        {
            get { return mCurLevel != null && OwnerDescription != null ? mCurLevel.GetLocalizedName(OwnerDescription) : string.Empty; }
        }

        public override string CarpoolTime
        {
            get { return HasCarpool ? SimClockUtils.GetText(CarpoolPickUpTimeToWork) : null; }
        }

        // The carpool of the level's row (its CarpoolType): it picks the worker up an hour before the start, drops him at
        // the start and takes him home at the day's end, between his home and the workplace's lot.
        public override bool HasCarpool
        {
            get { return mCurLevel != null && mCurLevel.HasCarpool; }
        }

        /// <summary>
        /// With no level the base occupation's value is used; the other carpool times below follow
        /// the same rule.
        /// </summary>
        public override CarNpcManager.NpcCars CarpoolType
        {
            get { return mCurLevel != null ? mCurLevel.CarpoolType : base.CarpoolType; }
        }

        public override float CarpoolPickUpTimeToWork
        {
            // By default 1 hour before the start, so 8 for a 9:00 start.
            get { return mCurLevel != null ? StartTime - kHoursBeforeStartCarpoolArrives : base.CarpoolPickUpTimeToWork; }
        }

        public override float CarpoolPickUpTimeDropAtWork
        {
            get { return mCurLevel != null ? StartTime : base.CarpoolPickUpTimeDropAtWork; }
        }

        /// <summary>
        /// Start plus day length: 17 for a 9:00 start and an 8-hour day.
        /// </summary>
        public override float CarpoolPickUpTimeToHome
        {
            get { return mCurLevel != null ? StartTime + DayLength : base.CarpoolPickUpTimeToHome; }
        }

        /// <summary>
        /// The lot of the rabbit hole owning the current location, or null without a location or
        /// owner.
        /// </summary>
        public override Lot CarpoolLotEndLocation
        {
            get { return mCareerLoc != null && mCareerLoc.Owner != null ? mCareerLoc.Owner.RabbitHoleProxy.LotCurrent : null; }
        }

        public override bool AllowScheduleCarpool()
        {
            return true;
        }

        protected override bool AllowToTakeHome()
        {
            return true;
        }

        protected override OnArrivedDelegate GetWorkDelegate()
        {
            return new OnArrivedDelegate(StartWork);
        }

        // The carpool's rider goes in to work, as School.StartSchool sends the bus's.
        private static bool StartWork(Sim sim, Lot lot, bool bFromOnEntered)
        {
            Career career = sim.OccupationAsCareer;
            // No work interaction can be made without a career, a sim in the world or a career
            // location.
            InteractionInstance work = career != null ? career.CreateWorkInteractionInstance() : null;
            if (work == null)
            {
                return false;
            }
            // True when a work interaction is already queued, so a second is not added; otherwise
            // the result of queuing it next.
            return sim.InteractionQueue.HasInteractionOfType(work.InteractionDefinition) || sim.InteractionQueue.AddNext(work);
        }

        public override void OnOwnerBecameSelectable()
        {
            base.OnOwnerBecameSelectable();
            // No carpool is scheduled on vacation, or in the future world when the career is not
            // available there.
            if (!GameUtils.IsOnVacation() && !(GameUtils.IsFutureWorld() && !AvailableInFutureWorld))
            {
                ScheduleCarpool(false);
            }
        }

        public override string StartTimeText
        {
            get { return mCurLevel != null ? SimClockUtils.GetText(StartTime) : null; }
        }

        public override string FinishTimeText
        {
            get { return mCurLevel != null ? SimClockUtils.GetText(FinishTime) : null; }
        }

        public override string DaysToWork
        {
            get { return ParserFunctions.ParseDaysFlagFieldToString(DaysOfWeekToWork); }
        }

        public override string DaysToHighlight
        {
            get { return string.Empty; }
        }

        public override string DaysToWorkTootlipHeader
        {
            get { return null; }
        }

        public override string DaysToWorkTooltip
        {
            get { return null; }
        }

        public override string PerformanceGrade
        {
            get
            {
                string[] grades = { "F", "D", "C", "B", "A" };
                // Maps -100..100 onto five grades: performance 0 gives (0 + 100) / 200 * 5 = 2.5,
                // truncated to 2, so C; 100 gives 5, clamped to 4, so A; -100 gives 0, so F.
                int index = (int)((mPerformance - kMinPerformance) / (kMaxPerformance - kMinPerformance) * grades.Length);
                return grades[Math.Max(0, Math.Min(grades.Length - 1, index))];
            }
        }

        /// <summary>
        /// Each call returns a new empty list.
        /// </summary>
        public override List<PerfFactor> PerfFactors
        {
            get { return new List<PerfFactor>(); }
        }

        public override int PensionAmount()
        {
            return mCurLevel != null ? mCurLevel.PensionPay : 0;
        }

        /// <summary>
        /// Base pay times 1 plus the raise fraction: 20 an hour with 0.1 extra pays 22.
        /// </summary>
        public override float PayPerHourOrStipend
        {
            get { return PayPerHourBase * (1f + mPayPerHourExtra); }
        }

        public override string CurLevelDescription
        {
            // The localization key is the level's mName with Desc appended.
            get { return mCurLevel != null ? Localization.LocalizeString(OwnerDescription != null && OwnerDescription.IsFemale, mCurLevel.mName + "Desc") : string.Empty; }
        }

        public override float Performance
        {
            get { return mPerformance; }
        }

        public override bool IsActive
        {
            get { return false; }
        }

        public override bool IsPerformance
        {
            get { return false; }
        }

        public override bool IsSkillBased
        {
            get { return false; }
        }

        public override int TotalCareerMoneyEarned()
        {
            return mTotalMoneyEarned;
        }

        public override int MoneyTargetToNextCareerLevel()
        {
            return 0;
        }

        public override List<string> ResponsibilitiesLocalizationKeys
        {
            get { return new List<string>(); }
        }

        public override List<string> ResponsibilitiesLocalizationShortKeys
        {
            get { return new List<string>(); }
        }

        public override List<string> ResponsibilitiesIcons
        {
            get { return new List<string>(); }
        }

        public override bool IsOvermax
        {
            get { return false; }
        }

        public override int OvermaxLevel
        {
            get { return 0; }
        }

        /// <summary>
        /// With one next level that one is taken; where branches split, one of the next levels is
        /// picked at random. SetLevel runs before OnPromoteDemote, which depends on the new-highest
        /// flag SetLevel leaves, and the three events are sent last.
        /// </summary>
        public override void PromoteSim()
        {
            // Nothing happens with no level or at a final level.
            if (mCurLevel == null || mCurLevel.NextLevels.Count == 0)
            {
                return;
            }
            CareerLevel next = mCurLevel.NextLevels.Count == 1 ? mCurLevel.NextLevels[0] : RandomUtil.GetRandomObjectFromList(mCurLevel.NextLevels);
            CareerLevel old = mCurLevel;
            SetLevel(next);
            OnPromoteDemote(old, next);
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kEventCareerPromotion, this));
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kEventCareerPromoteOrDemote, this));
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kCareerDataChanged, this));
        }

        /// <summary>
        /// Moves to LastLevel; a level without one, such as level 1, is left as it is.
        /// </summary>
        public override void DemoteSim()
        {
            if (mCurLevel == null || mCurLevel.LastLevel == null)
            {
                return;
            }
            CareerLevel old = mCurLevel;
            SetLevel(mCurLevel.LastLevel);
            OnPromoteDemote(old, mCurLevel);
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kCareerDemotion, this));
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kEventCareerPromoteOrDemote, this));
            EventTracker.SendEvent(new CareerEvent(EventTypeId.kCareerDataChanged, this));
        }

        public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
        {
            base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
            // Base setup runs first, then AssignOccupation gets this career and it joins the
            // chosen location before the level is entered.
            AssignOccupation(this);
            TransferBetweenCareerLocations(location, false);
            // The sim enters its first level as it enters each later one, so a career's own SetLevel
            // (its lot listener, beeper, topics, metric alarms) runs from the hire; SetLevel sets the
            // work-day alarms.
            SetLevel(mCurLevel);
        }

        public override bool OnLoadFixup(bool isQuitCareer)
        {
            // A failed base fixup stops here with false.
            if (!base.OnLoadFixup(isQuitCareer))
            {
                return false;
            }
            if (!isQuitCareer)
            {
                // A rabbit hole makes its career locations anew; the career joins its workplace's again.
                CareerLocation location;
                // The location is looked up again by career Guid among the workplace owner's
                // current locations.
                if (mCareerLoc != null && mCareerLoc.Owner != null && mCareerLoc.Owner.CareerLocations.TryGetValue((ulong)Guid, out location))
                {
                    TransferBetweenCareerLocations(location, false);
                }
                // Work-day alarms are added as NeverPersisted, so they have to be set again after
                // a load.
                SetupWorkDayAlarms();
            }
            return true;
        }

        public override void JumpStartJob(AcquireOccupationParameters jobParameters)
        {
            // Only moves the level when the parameters carry a jump-start level; AskForJob sets
            // one only for levels above 1.
            if (jobParameters.JumpStartLevel != null)
            {
                SetLevel(jobParameters.JumpStartLevel);
            }
        }

        public override void LeaveJob(bool showTNS, LeaveJobReason reason)
        {
            // Base handling runs first, then LeaveJobNow drops the sim from its workplace.
            base.LeaveJob(showTNS, reason);
            LeaveJobNow(reason);
        }

        protected override void LeaveJobNow(LeaveJobReason reason)
        {
            // Removes the owner from the location's workers and forgets the location, so a later
            // transfer starts from none.
            base.LeaveJobNow(reason);
            if (mCareerLoc != null)
            {
                mCareerLoc.Workers.Remove(OwnerDescription);
                mCareerLoc = null;
            }
        }

        public override void FireSim(bool FromDemandRaise)
        {
            // The callers show their own notice of the firing, so the quit notice is not shown.
            LeaveJob(false, LeaveJobReason.kFired);
        }
        #endregion

        #region Levels and performance
        /// <summary>
        /// Every level change resets performance to 0 and the level start time. The new-highest
        /// flag is true only when the level number beats the highest so far: a sim demoted from 5
        /// to 4 and promoted back to 5 gets false. Alarms are redone last because they read the new
        /// level's hours and days.
        /// </summary>
        protected virtual void SetLevel(CareerLevel level)
        {
            mCurLevel = level;
            mPerformance = 0f;
            mWhenCurLevelStarted = SimClock.CurrentTime();
            mReachedNewHighestLevel = level != null && level.Level > mHighestLevelAchievedVal;
            if (mReachedNewHighestLevel)
            {
                mHighestLevelAchievedVal = level.Level;
            }
            SetupWorkDayAlarms();
        }

        protected virtual void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
        {
            // Reward objects come only when the level number rose; coworkers and boss are
            // refreshed either way.
            if (oldLevel != null && newLevel != null && newLevel.Level > oldLevel.Level)
            {
                GivePromotionRewardObjectsIfShould(newLevel);
            }
            SetCoworkersAndBoss();
        }

        public virtual void GivePromotionRewardObjectsIfShould(CareerLevel newLevel)
        {
            // Rewards only on reaching a new highest level, as flagged by SetLevel.
            if (newLevel != null && mReachedNewHighestLevel)
            {
                GivePromotionRewardObjects(newLevel);
            }
        }

        protected virtual void GivePromotionRewardObjects(CareerLevel newLevel)
        {
            if (newLevel == null || string.IsNullOrEmpty(newLevel.PromotionRewardData))
            {
                return;
            }
            // PromotionRewardData is a comma-separated list of object names; each is trimmed and
            // made in turn.
            foreach (string reward in newLevel.PromotionRewardData.Split(','))
            {
                CreateRewardObject(newLevel, reward.Trim());
            }
        }

        /// <summary>
        /// The object is made outside the world and put in the sim's inventory; if the inventory
        /// refuses it, the object is destroyed and null returned. Without the sim in the world
        /// nothing is made.
        /// </summary>
        protected GameObject CreateRewardObject(CareerLevel newLevel, string rewardObjectName)
        {
            Sim sim = OwnerDescription.CreatedSim;
            if (sim == null || string.IsNullOrEmpty(rewardObjectName))
            {
                return null;
            }
            GameObject reward = GlobalFunctions.CreateObjectOutOfWorld(rewardObjectName, SupportedProductVersion, null, GetInitParamsForRewardObj(newLevel, rewardObjectName)) as GameObject;
            if (reward != null && !sim.Inventory.TryToAdd(reward))
            {
                reward.Destroy();
                return null;
            }
            return reward;
        }

        /// <summary>
        /// Subclasses can supply init parameters for a reward object; the default gives none.
        /// </summary>
        protected virtual Simulator.ObjectInitParameters GetInitParamsForRewardObj(CareerLevel newLevel, string rewardObjectName)
        {
            return null;
        }

        /// <summary>
        /// Clears the boss when the current level has none, and makes sure a coworker list exists.
        /// </summary>
        protected virtual void SetCoworkersAndBoss()
        {
            if (mCurLevel != null && !mCurLevel.HasBoss)
            {
                Boss = null;
            }
            if (Coworkers == null)
            {
                Coworkers = new List<SimDescription>();
            }
        }

        public void AddPerformance(float amount)
        {
            // Clamps the sum: 95 plus 10 gives 100, so gain past the top is lost.
            mPerformance = Math.Max(kMinPerformance, Math.Min(kMaxPerformance, mPerformance + amount));
        }

        public void ResetPerformance()
        {
            mPerformance = 0f;
        }

        /// <summary>
        /// The promote branch is tested first, so a sim at -100 with ShouldPromote set is promoted,
        /// not demoted. AddPerformance caps at 100, so &gt;= only matches the cap itself.
        /// </summary>
        public void PromoteIfShould()
        {
            if (ShouldPromote || mPerformance >= kMaxPerformance)
            {
                ShouldPromote = false;
                PromoteSim();
            }
            else if (mPerformance <= kMinPerformance)
            {
                DemoteSim();
            }
        }

        public virtual void GiveRaise(bool fromDemand)
        {
            // kRaisePercent 10 becomes a factor of 0.1; the notice shows the hourly increase
            // rounded up.
            ShowRaiseTNS(fromDemand, IncrementPayPerHourExtra(kRaisePercent / 100f));
        }

        public void GiveRaiseFromProtestReward(float raisePercent)
        {
            // The argument is added as a fraction as it stands: 0.05 raises pay by 5%.
            ShowRaiseTNS(false, IncrementPayPerHourExtra(raisePercent));
        }

        /// <summary>
        /// Adds to the pay fraction and returns the hourly increase rounded up: base 25 and factor
        /// 0.1 give 2.5, returned as 3.
        /// </summary>
        public int IncrementPayPerHourExtra(float factor)
        {
            mPayPerHourExtra += factor;
            return (int)Math.Ceiling(PayPerHourBase * factor);
        }

        public void ShowRaiseTNS(bool fromDemand, int amount)
        {
            Sim sim = OwnerDescription.CreatedSim;
            // Only a selectable sim in the world gets the notice.
            if (sim != null && sim.IsSelectable)
            {
                StyledNotification.Show(new StyledNotification.Format(LocalizeCareerString(sim.IsFemale, fromDemand ? "DemandRaiseSuccess" : "GotRaise", sim, amount), sim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive));
            }
        }

        /// <summary>
        /// Records the time, then succeeds with a chance equal to performance scaled onto 0..1: 50
        /// gives 150 / 200 = 0.75, and -100 gives 0. A failure costs kPerformanceLostPerHourMissed,
        /// 5 by default.
        /// </summary>
        public void DemandRaise()
        {
            LastTimeDemandedRaise = SimClock.CurrentTime();
            float chance = (mPerformance - kMinPerformance) / (kMaxPerformance - kMinPerformance);
            if (RandomUtil.RandomChance01(chance))
            {
                GiveRaise(true);
            }
            else
            {
                AddPerformance(-kPerformanceLostPerHourMissed);
            }
        }

        public void UpdateCareerBonusesForDegree()
        {
            // Only lifts a negative pay fraction back to 0; a positive one is kept.
            mPayPerHourExtra = Math.Max(0, mPayPerHourExtra);
        }

        public void CheckForHolidayBonus()
        {
            if (OwnerDescription != null && mCurLevel != null)
            {
                // Example: 22 an hour with the default 4 bonus hours pays 88.
                PayOwnerSim((int)(PayPerHourOrStipend * kHolidayBonusHours), GotPaidEvent.PayType.kCareerBonus);
            }
        }

        public void DebugSetAgeWhenJobFirstStarted(CASAgeGenderFlags age)
        {
            mAgeWhenJobFirstStarted = age;
        }

        public virtual bool CareerAgeTest(SimDescription sim)
        {
            // Teens pass only for part-time careers; children, pets and null fail.
            return sim != null && (sim.TeenOrAbove && (!sim.Teen || IsPartTime)) && !sim.IsPet;
        }
        #endregion

        #region Work day
        /// <summary>
        /// Marks the sim at work, records the start for pay, clears the skipped-day flag, and rolls
        /// one event per start; the event manager is made once and then kept.
        /// </summary>
        public virtual void StartWorking()
        {
            mIsAtWork = true;
            mWhenStartedWorking = SimClock.CurrentTime();
            mSkippedDayOfWork = false;
            if (CareerEventManager == null)
            {
                CareerEventManager = new CareerEventManager(this);
            }
            CareerEventManager.RollForEvent();
        }

        public virtual void WhileWorking()
        {
            // Called once per work loop pass, every Sim.kWaitForExitReasonDefaultTime minutes: each
            // metric of the level adds its score (-2 to 2) per hour, beside the tones' bonus.
            float perHour = PerformanceBonusPerHour;
            if (mCurLevel != null)
            {
                foreach (PerfMetric metric in mCurLevel.Metrics)
                {
                    perHour += metric.CalcMetric(this);
                }
            }
            // Scales the hourly total to one pass: an hourly total of 6 over a 10-minute pass adds
            // 1.
            AddPerformance(perHour * Sim.kWaitForExitReasonDefaultTime / 60f);
        }

        public override void FinishWorking()
        {
            // The hours worked are paid at the level's pay, up to the length of the work day.
            if (mIsAtWork)
            {
                // Example: 9.5 hours since StartWorking with an 8-hour day pays 8 hours, 176 at 22
                // an hour; the cast drops any fraction.
                float hours = Math.Min(SimClock.ElapsedTime(TimeUnit.Hours, mWhenStartedWorking), DayLength);
                int pay = (int)(PayPerHourOrStipend * hours);
                // Nothing is paid or counted when the pay is zero or less.
                if (pay > 0)
                {
                    mTotalMoneyEarned += pay;
                    PayOwnerSim(pay, GotPaidEvent.PayType.kCareerNormalPay);
                }
            }
            // Cleared even when the sim was not at work, so a later call pays nothing.
            mIsAtWork = false;
        }

        public virtual bool IsMissingWork()
        {
            // ShouldBeAtWork comes from the base occupation; a sim marked at work by StartWorking
            // is never missing work.
            return !mIsAtWork && ShouldBeAtWork();
        }

        public bool IsRegularWorkTime()
        {
            return IsWorkHour(SimClock.CurrentTime());
        }

        /// <summary>
        /// The window opens kNumHoursEarlyCanShowUpForWork before the start and closes at the end,
        /// both taken mod 24: start 9 with 8 hours gives 7 to 17, and start 1 gives (1 - 2 + 24) %
        /// 24 = 23 to 9.
        /// </summary>
        public bool IsAllowedToWorkThisTime(float startTime, float dayLength)
        {
            float now = SimClock.HoursPassedOfDay;
            float early = (startTime - kNumHoursEarlyCanShowUpForWork + 24f) % 24f;
            return SimClock.IsTimeBetweenTimes(now, early, (startTime + dayLength) % 24f);
        }

        /// <summary>
        /// Sleeps 30 between checks until work is allowed, the sim's current interaction is gone,
        /// or the sim has an exit reason; the result says whether the sim may work now.
        /// </summary>
        public bool WaitForWork(Sim actor, RabbitHole rabbitHole)
        {
            while (!IsAllowedToWork() && actor.CurrentInteraction != null && !actor.HasExitReason())
            {
                Simulator.Sleep(30);
            }
            return IsAllowedToWork();
        }

        public void LeaveJobOnExitCheck()
        {
            // A career that has lost its level is left without any notice.
            if (mCurLevel == null)
            {
                LeaveJob(false, LeaveJobReason.kJobBecameInvalid);
            }
        }

        /// <summary>
        /// Keeps only the last five times: a sixth entry pushes out the oldest.
        /// </summary>
        public void UpdateHistoryOfTimeTakeToReachWork(float timeElapsed)
        {
            mHistoryOfTimeToReachWork.Add(timeElapsed);
            if (mHistoryOfTimeToReachWork.Count > 5)
            {
                mHistoryOfTimeToReachWork.RemoveAt(0);
            }
        }

        /// <summary>
        /// The old start, end and two-hours-before alarms are removed first so repeated calls do
        /// not stack them; with no level none are added back. Start alarms run on the work days,
        /// end alarms on the days worked out below.
        /// </summary>
        protected override void OnSetupWorkDayAlarms(bool removeJobCreationAlarms)
        {
            AlarmManager alarms = AlarmManager.Global;
            alarms.RemoveAlarm(mRegularWorkDayStartHandle);
            alarms.RemoveAlarm(mRegularWorkDayEndHandle);
            alarms.RemoveAlarm(mRegularWorkDayTwoHoursBeforeStartHandle);
            if (mCurLevel == null)
            {
                return;
            }
            ScheduleCarpool(false);
            DaysOfTheWeek days = DaysOfWeekToWork;
            mRegularWorkDayStartHandle = alarms.AddAlarmDay(StartTime, days, RegularWorkDayStartAlarmHandler, "Career: Work day start", AlarmType.NeverPersisted, OwnerDescription);
            SetupTwoHourBeforeStartHandle();
            // A shift that crosses midnight ends on the day after each work day.
            DaysOfTheWeek endDays = days;
            // Example: a 22:00 start with 8 hours finishes at 6, not after 22, so a Monday shift's
            // end alarm falls on Tuesday. A 24-hour day finishes at its own start and is shifted
            // too.
            if (FinishTime <= StartTime)
            {
                List<DaysOfTheWeek> daysAfter = new List<DaysOfTheWeek>();
                foreach (DaysOfTheWeek day in ParserFunctions.ParseDayFlagFieldToDayList(days))
                {
                    daysAfter.Add(SimClock.DayAfter(day));
                }
                endDays = ParserFunctions.ParseListOfDaysToFlagEnum(daysAfter);
            }
            mRegularWorkDayEndHandle = alarms.AddAlarmDay(FinishTime, endDays, RegularWorkDayEndAlarmHandler, "Career: Work day end", AlarmType.NeverPersisted, OwnerDescription);
        }

        protected override void RegularWorkDayStartAlarmHandler()
        {
            base.RegularWorkDayStartAlarmHandler();
            // After the base handling, arms the check an hour into the shift.
            SetUpSkippingWorkAlarm();
        }

        protected override void RegularWorkDayGoToWorkHandle()
        {
            Sim sim = OwnerDescription.CreatedSim;
            InteractionInstance work = CreateWorkInteractionInstance();
            // Queues the work interaction unless one of its type is already queued.
            if (work != null && !sim.InteractionQueue.HasInteractionOfType(work.InteractionDefinition))
            {
                sim.InteractionQueue.Add(work);
            }
        }

        protected virtual void RegularWorkDayHourAfterStartAlarmHandler()
        {
            // An hour into the shift a sim still not at work is marked as having skipped the day
            // and loses kPerformanceLostPerHourMissed once.
            if (IsMissingWork())
            {
                mSkippedDayOfWork = true;
                AddPerformance(-kPerformanceLostPerHourMissed);
            }
        }

        protected void SetUpSkippingWorkAlarm()
        {
            // Needs the sim in the world; the earlier alarm is removed so only one check is
            // pending, and the new one is DeleteOnReset.
            Sim sim = OwnerDescription.CreatedSim;
            if (sim != null)
            {
                sim.RemoveAlarm(mSkippingWorkAlarm);
                mSkippingWorkAlarm = sim.AddAlarm(1f, TimeUnit.Hours, new AlarmTimerCallback(RegularWorkDayHourAfterStartAlarmHandler), "Skipping work", AlarmType.DeleteOnReset);
            }
        }

        /// <summary>
        /// Each tone is pointed at this career before ShouldAddTone is asked, since tones are
        /// per-career instances; only tones that accept are offered to the interaction.
        /// </summary>
        public void SetTones(InteractionInstance interaction)
        {
            List<Tone> tones = new List<Tone>();
            foreach (CareerTone tone in Tones)
            {
                tone.Career = this;
                if (tone.ShouldAddTone(this))
                {
                    tones.Add(tone);
                }
            }
            interaction.SetAvailableTones(tones);
        }

        /// <summary>
        /// Built at high priority against the location's owner; null without a sim in the world or
        /// a location.
        /// </summary>
        public InteractionInstance CreateWorkInteractionInstance()
        {
            Sim sim = OwnerDescription.CreatedSim;
            if (sim == null || CareerLoc == null)
            {
                return null;
            }
            return WorkInteractionDefinition.CreateInstance(CareerLoc.Owner, sim, new InteractionPriority(InteractionPriorityLevel.High), false, true);
        }

        public bool TransferBetweenCareerLocations(CareerLocation location, bool showUserInterface)
        {
            // Refuses a null location, one of another career, or the one already held, returning
            // false with nothing changed.
            if (location == null || location.Career == null || location.Career.Guid != Guid || location == mCareerLoc)
            {
                return false;
            }
            if (mCareerLoc != null)
            {
                // The owner leaves the old location's workers and joins the new one's, without
                // being added twice.
                mCareerLoc.Workers.Remove(OwnerDescription);
            }
            mCareerLoc = location;
            if (!location.Workers.Contains(OwnerDescription))
            {
                location.Workers.Add(OwnerDescription);
            }
            SetCoworkersAndBoss();
            return true;
        }

        /// <summary>
        /// Writes base data, then level number and branch only when a level is set, then
        /// performance and pay fraction, then subclass data through the protected overload.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            base.ExportContent(resKeyTable, objIdTable, writer);
            if (mCurLevel != null)
            {
                writer.WriteInt32(kKeyLevel, mCurLevel.Level);
                writer.WriteString(kKeyBranch, mCurLevel.BranchName);
            }
            writer.WriteFloat(kKeyPerformance, mPerformance);
            writer.WriteFloat(kKeyPayExtra, mPayPerHourExtra);
            return ExportContent(writer);
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            base.ImportContent(resKeyTable, objIdTable, reader);
            int level;
            string branch;
            Dictionary<int, CareerLevel> levels;
            CareerLevel careerLevel;
            // Missing level and branch keys read as 1 and Base; if that pair is not among
            // CareerLevels, the current level stays as it was.
            if (reader.ReadInt32(kKeyLevel, out level, 1) && reader.ReadString(kKeyBranch, out branch, "Base")
                && CareerLevels.TryGetValue(branch, out levels) && levels.TryGetValue(level, out careerLevel))
            {
                mCurLevel = careerLevel;
            }
            // Performance and pay fraction default to 0 when absent.
            reader.ReadFloat(kKeyPerformance, out mPerformance, 0f);
            reader.ReadFloat(kKeyPayExtra, out mPayPerHourExtra, 0f);
            return ImportContent(reader);
        }

        /// <summary>
        /// Hooks for subclass data; the defaults store and read nothing and report success.
        /// </summary>
        protected virtual bool ExportContent(IPropertyStreamWriter writer)
        {
            return true;
        }

        protected virtual bool ImportContent(IPropertyStreamReader reader)
        {
            return true;
        }

        public virtual Car GetCareerCar()
        {
            return null;
        }
        #endregion

        #region Reports and autographs
        public virtual bool CanWriteReport()
        {
            return false;
        }

        public virtual bool UpdateReport()
        {
            return false;
        }

        public virtual float GetCurrentReportCompletion()
        {
            return 0f;
        }

        public virtual SimDescription GetCurrentReportSubject()
        {
            return null;
        }

        public virtual void SetReportSubject(SimDescription subject)
        {
        }

        public virtual List<SimDescription> ValidPositiveReportSubjects()
        {
            return new List<SimDescription>();
        }

        public virtual List<SimDescription> ValidNegativeReportSubjects()
        {
            return new List<SimDescription>();
        }

        /// <summary>
        /// By default only celebrity careers sign, whatever the autograph type.
        /// </summary>
        public virtual bool CanGiveAutograph(AutographType autographType)
        {
            return IsCelebrity;
        }

        public static bool SignAutographCareerTest(Sim actor, AutographType type)
        {
            // False for a sim without a career.
            Career career = actor.OccupationAsCareer;
            return career != null && career.CanGiveAutograph(type);
        }
        #endregion

        #region Static helpers
        public static string LocalizeCareerString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Careers/Career:" + name, parameters);
        }

        public static CareerLocation FindClosestCareerLocation(Sim sim, ulong careerGuid)
        {
            // Casts the number to OccupationNames and runs the same search.
            return FindClosestCareerLocation(sim, (OccupationNames)careerGuid);
        }

        /// <summary>
        /// Searches the static career's locations that have an owner, by squared distance to the
        /// sim. With no sim every distance is 0, and since only a smaller distance replaces the
        /// best, the first such location is kept. Null if the career is unknown or no location has
        /// an owner.
        /// </summary>
        public static CareerLocation FindClosestCareerLocation(Sim sim, OccupationNames careerGuid)
        {
            Career career = CareerManager.GetStaticCareer(careerGuid);
            if (career == null)
            {
                return null;
            }
            CareerLocation best = null;
            float bestDistance = float.MaxValue;
            foreach (CareerLocation location in career.Locations)
            {
                if (location.Owner == null)
                {
                    continue;
                }
                float distance = sim == null ? 0f : (location.Owner.Position - sim.Position).LengthSqr();
                if (distance < bestDistance)
                {
                    best = location;
                    bestDistance = distance;
                }
            }
            return best;
        }

        public static List<Career> ValidRabbitHoleCareers(bool includePartTime)
        {
            List<Career> careers = new List<Career>();
            foreach (Career career in CareerManager.CareerList)
            {
                // Keeps careers with at least one location whose product is installed; part-time
                // ones only when asked for.
                if (career.Locations.Count > 0 && (includePartTime || !career.IsPartTime) && GameUtils.IsInstalled(career.SupportedProductVersion))
                {
                    careers.Add(career);
                }
            }
            return careers;
        }

        /// <summary>
        /// A level above 1 makes the request a jump start to that level, while null or level 1
        /// starts at the bottom. The result is the sim's career manager's answer.
        /// </summary>
        public static bool AskForJob(SimDescription sim, CareerLocation location, bool showUI, CareerLevel level, bool forceAutomaticChange, bool characterImport)
        {
            if (sim == null || location == null || location.Career == null)
            {
                return false;
            }
            AcquireOccupationParameters parameters = new AcquireOccupationParameters(location, showUI, false);
            parameters.ForceAutomaticChange = forceAutomaticChange;
            parameters.CharacterImportRequest = characterImport;
            if (level != null && level.Level > 1)
            {
                parameters.JumpStartJob = true;
                parameters.JumpStartLevel = level;
            }
            return sim.CareerManager.AcquireOccupation(parameters);
        }

        public static void ShowUploadResumeTns(Sim actor)
        {
            StyledNotification.Show(new StyledNotification.Format(LocalizeCareerString(actor.IsFemale, "UploadResume", actor), actor.ObjectId, StyledNotification.NotificationStyle.kSimTalking));
        }

        /// <summary>
        /// Searches every career's levels for a name equal to the title or ending in a colon and
        /// the title. The first match decides: if it has no uniform for that age and gender the
        /// result is null, even when a later level would have one.
        /// </summary>
        public static SimOutfit GetOutfitForTitle(string title, CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            foreach (Career career in CareerManager.CareerList)
            {
                foreach (Dictionary<int, CareerLevel> branch in career.CareerLevels.Values)
                {
                    foreach (CareerLevel level in branch.Values)
                    {
                        if (level.mName == title || level.mName.EndsWith(":" + title))
                        {
                            ResourceKey key = level.GetCareerUniformKey(age, gender);
                            return key == ResourceKey.kInvalidResourceKey ? null : new SimOutfit(key);
                        }
                    }
                }
            }
            return null;
        }

        public static SimOutfit GetRandomCareerOutfit(SimDescription sim)
        {
            return GetRandomCareerOutfit(1, int.MaxValue, sim, null);
        }

        /// <summary>
        /// Collects uniform keys of levels within the inclusive range, over all careers or only
        /// those listed when the list is non-empty, and picks one at random; null when none are
        /// found. The one-argument overload covers every level of every career.
        /// </summary>
        public static SimOutfit GetRandomCareerOutfit(int minLevel, int maxLevel, SimDescription sim, List<OccupationNames> careers)
        {
            List<ResourceKey> keys = new List<ResourceKey>();
            foreach (Career career in CareerManager.CareerList)
            {
                if (careers != null && careers.Count > 0 && !careers.Contains(career.Guid))
                {
                    continue;
                }
                foreach (Dictionary<int, CareerLevel> branch in career.CareerLevels.Values)
                {
                    foreach (CareerLevel level in branch.Values)
                    {
                        if (level.Level < minLevel || level.Level > maxLevel)
                        {
                            continue;
                        }
                        ResourceKey key = level.GetCareerUniformKey(sim.Age, sim.Gender);
                        if (key != ResourceKey.kInvalidResourceKey)
                        {
                            keys.Add(key);
                        }
                    }
                }
            }
            return keys.Count == 0 ? null : new SimOutfit(RandomUtil.GetRandomObjectFromList(keys));
        }
        #endregion
    }
}
