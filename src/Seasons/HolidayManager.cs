/*
 * Keeps one persisted singleton that schedules one holiday per season. PostWorldInit creates or
 * reuses the instance and registers listeners for season transitions and season length changes.
 * Both listeners call SetUpHolidayManager, which clears any old holiday, derives the holiday date
 * from the season's expected end, picks the matching Holiday and sets a warning alarm and a start
 * alarm. At the holiday's midnight the start alarm schedules the buff and announcement for later
 * that day and a done alarm just before the next midnight, which clears everything again.
 * mStartDateTimeOfHoliday set to Invalid means no holiday is scheduled.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Seasons
{
    [PersistableAttribute]
    public class HolidayManager
    {
        /// <summary>
        /// Private, so the only instance is the one PostWorldInit creates or the one loaded with
        /// the save.
        /// </summary>
        private HolidayManager()
        {
        }

        private bool IsHolidayToday
        {
            get { return SimClock.IsSameDay(this.mStartDateTimeOfHoliday, SimClock.CurrentTime()); }
        }

        /// <summary>
        /// Holds at most one entry: the holiday's day-of-week index plus one, mapped to
        /// SeasonsManager.CurrentSeason, when the elapsed days from now to the holiday date lie
        /// strictly between -1 and 7.
        /// </summary>
        public Dictionary<int, Season> ThisWeeksHolidays
        {
            get
            {
                Dictionary<int, Season> dictionary = new Dictionary<int, Season>();
                DateAndTime mStartDateTimeOfHoliday = this.mStartDateTimeOfHoliday;
                if ((SeasonsManager.Enabled && (mStartDateTimeOfHoliday != DateAndTime.Invalid)))
                {
                    float days = SimClock.ElapsedTime(TimeUnit.Days, SimClock.CurrentTime(), mStartDateTimeOfHoliday);
                    if (((days < 7f)
                        && (days > -1)))
                    {
                        dictionary.Add((SimClock.DayToInt(mStartDateTimeOfHoliday.DayOfWeek) + 1), SeasonsManager.CurrentSeason);
                    }
                }
                return dictionary;
            }
        }

        /// <summary>
        /// The four season checks read mCurrentSeason, which is set only when a holiday date is
        /// found, and they also need today to be the holiday date.
        /// </summary>
        public bool IsWinterHoliday
        {
            get { return (this.IsHolidayToday && (this.mCurrentSeason == Season.Winter)); }
        }

        public bool IsSpringHoliday
        {
            get { return (this.IsHolidayToday && (this.mCurrentSeason == Season.Spring)); }
        }

        public bool IsSummerHoliday
        {
            get { return (this.IsHolidayToday && (this.mCurrentSeason == Season.Summer)); }
        }

        public bool IsFallHoliday
        {
            get { return (this.IsHolidayToday && (this.mCurrentSeason == Season.Fall)); }
        }

        /// <summary>
        /// Null before PostWorldInit, after PostWorldShutdown, and when PostWorldInit finds the EP9
        /// check false.
        /// </summary>
        public static HolidayManager Instance
        {
            get { return HolidayManager.sInstance; }
        }

        public static void PostWorldInit()
        {
            // Without the expansion, a loaded instance has its alarms removed and is dropped, so
            // nothing holiday-related runs.
            if (!GameUtils.IsInstalled(ProductVersion.EP9))
            {
                if (HolidayManager.sInstance != null)
                {
                    HolidayManager.sInstance.ClearAllAlarms();
                    HolidayManager.sInstance = null;
                }
                return;
            }

            // Not applicable to travel-based worlds
            if (GameUtils.IsAnyTravelBasedWorld())
            {
                // Returns before any listeners are registered, so a travel-based world schedules
                // no holidays.
                return;
            }

            // Create singleton if we haven't already
            if (HolidayManager.sInstance == null)
            {
                // The instance may come back from the save; its stored listener objects are then
                // re-added rather than rebuilt, and the date is computed fresh only when none is
                // stored, so the persisted schedule and alarms are kept.
                HolidayManager.sInstance = new HolidayManager();
            }

            // Check if we have a listener currently for SeasonStart
            if (HolidayManager.sInstance.mSeasonStartedListener == null)
            {
                // We don't so add one
                HolidayManager.sInstance.mSeasonStartedListener = EventTracker.AddListener(EventTypeId.kSeasonTransition, new ProcessEventDelegate(HolidayManager.sInstance.OnSeasonStarted));
            }
            else
            {
                // We do so add it back
                EventTracker.AddListener(HolidayManager.sInstance.mSeasonStartedListener);
            }

            // Check if we have a listener currently for SeasonLength change
            if (HolidayManager.sInstance.mCurrentSeasonLengthChanged == null)
            {
                // We don't so add one
                HolidayManager.sInstance.mCurrentSeasonLengthChanged = EventTracker.AddListener(EventTypeId.kCurrentSeasonLengthChanged, new ProcessEventDelegate(HolidayManager.sInstance.OnSeasonLengthChanged));
            }
            else
            {
                // We do so add it back
                EventTracker.AddListener(HolidayManager.sInstance.mCurrentSeasonLengthChanged);
            }

            // Check if we need to setup the first time for a new zone or save
            if (HolidayManager.sInstance.mStartDateTimeOfHoliday == DateAndTime.Invalid)
            {
                // use our current season to define our holiday manager settings
                HolidayManager.sInstance.SetUpHolidayManager(SeasonsManager.CurrentSeason);
            }
        }

        public static void PostWorldShutdown()
        {
            if (HolidayManager.sInstance != null)
            {
                HolidayManager.sInstance.ClearAllAlarms();
                HolidayManager.sInstance = null;
            }
        }

        /// <summary>
        /// Needs a current Holiday object as well as a date match, so it is false after
        /// ClearCurrentHoliday.
        /// </summary>
        public bool IsThisDayAHoliday(DateAndTime day)
        {
            return (this.mCurrentHoliday != null
            		&& SimClock.IsSameDay(day, this.mStartDateTimeOfHoliday));
        }

        /// <summary>
        /// Returns -1 when seasons are disabled, when no date is stored, or when the date lies
        /// before the start of today. Otherwise it returns the number of whole days, with the int
        /// cast dropping any fraction.
        /// </summary>
        public int HowManyDaysUntilAHoliday()
        {
        	// -1 indicates no holiday
            if (!SeasonsManager.Enabled || this.mStartDateTimeOfHoliday == DateAndTime.Invalid)
                return -1;

            // Count from the start of the current day
            DateAndTime now = SimClock.Subtract(SimClock.CurrentTime(), TimeUnit.Hours, SimClock.CurrentTime().Hour);

            long deltaInTicks = this.mStartDateTimeOfHoliday.Ticks - now.Ticks;
            float days = SimClock.ConvertFromTicks(deltaInTicks, TimeUnit.Days);
            if (days < 0)
            {
                return -1;
            }

            return (int)days;
        }

        /// <summary>
        /// Gives one sim the buff at any hour of the holiday day, not just after the give-buff
        /// alarm. Each guard returns quietly.
        /// </summary>
        public static void AddBuffIfNecessary(Sim s)
        {
            if (HolidayManager.sInstance == null)
            {
                return;
            }
            if (s == null)
            {
                return;
            }
            BuffManager buffManager = s.BuffManager;
            if (buffManager == null)
            {
                return;
            }
            if (HolidayManager.sInstance.IsThisDayAHoliday(SimClock.CurrentTime()))
            {
                buffManager.AddElement(HolidayManager.sInstance.mCurrentHoliday.HolidayBuffName, HolidayManager.sInstance.mCurrentHoliday.HolidayBuffOrigin);
            }
        }

        /// <summary>
        /// Clearing first removes the old holiday's buffs and alarms before a new one is set. A
        /// disabled season, or a date that is already past, leaves the manager with no holiday.
        /// </summary>
        private void SetUpHolidayManager(Season currentSeason)
        {
            // each time a new season begins we need to re-evaluate our holiday related stuff and setup a new holiday if need be
            this.ClearCurrentHoliday();

            if (!SeasonsManager.GetSeasonEnabled(currentSeason))
            {
                return;
            }

            // Uses SeasonsManager.CurrentSeason for the length, not the currentSeason argument.
            this.CalculateDateTimeOfHoliday();

            if (this.mStartDateTimeOfHoliday != DateAndTime.Invalid)
            {
                // Must be set before SetHoliday, whose switch reads it.
                this.mCurrentSeason = currentSeason;

                this.SetHoliday();
                this.StartAlarms();
            }
        }

        /// <summary>
        /// Example: the season is expected to end at 14:00 on some day. Its midnight becomes
        /// seasonEndedOnDay; with a length of 9 the holiday is the midnight two days earlier, and
        /// with a length of 5 it is that same midnight.
        /// </summary>
        private void CalculateDateTimeOfHoliday()
        {
            // If the season lasts a week or more, the holiday is 2 days before the season ends
            // Otherwise it is on the day the season ends
            DateAndTime now = SeasonsManager.ExpectedEndTime;
            DateAndTime seasonEndedOnDay = SimClock.Subtract(now, TimeUnit.Hours, now.Hour);
            uint seasonLength = SeasonsManager.GetSeasonLength(SeasonsManager.CurrentSeason);
            if (seasonLength >= 7)
                this.mStartDateTimeOfHoliday = SimClock.Subtract(seasonEndedOnDay, TimeUnit.Days, 2);
            else
                this.mStartDateTimeOfHoliday = seasonEndedOnDay;

            // A holiday midnight that has already passed, including today's, becomes Invalid, so a
            // holiday that has already begun is never scheduled anew.
            if (this.mStartDateTimeOfHoliday.Ticks < SimClock.CurrentTicks)
            {
                this.mStartDateTimeOfHoliday = DateAndTime.Invalid;
            }
        }

        /// <summary>
        /// Example: the holiday midnight is 82 hours away and the tunable is 1, so the start alarm
        /// is set for 82 hours and the warning for 82 − 24 = 58 hours.
        /// </summary>
        private void StartAlarms()
        {
            DateAndTime now = SimClock.CurrentTime();

            long delta = (this.mStartDateTimeOfHoliday - now).Ticks;
            this.mHolidayProgressAlarm = AlarmManager.Global.AddAlarm(SimClock.ConvertFromTicks(delta, TimeUnit.Hours), TimeUnit.Hours,
                new AlarmTimerCallback(this.OnHolidayStarted), "HolidayStartedAlarm", AlarmType.AlwaysPersisted, null);

            // Start a warning alarm
            long warningDelta = delta - SimClock.ConvertToTicks(kDaysBeforeHolidayToShowWarningTNS, TimeUnit.Days);
            this.mShowWarningAlarm = AlarmManager.Global.AddAlarm(SimClock.ConvertFromTicks(warningDelta, TimeUnit.Hours), TimeUnit.Hours,
                new AlarmTimerCallback(this.OnShowWarningTns), "ShowWarningTns", AlarmType.AlwaysPersisted, null);
        }

        /// <summary>
        /// Any season not listed leaves mCurrentHoliday null, since ClearCurrentHoliday already
        /// cleared it.
        /// </summary>
        private void SetHoliday()
        {
            // Determine which holiday we are going to have based on current season
            switch (this.mCurrentSeason)
            {
                case Season.Summer:
                    this.mCurrentHoliday = new SummerHoliday();
                    break;
                case Season.Winter:
                    this.mCurrentHoliday = new WinterHoliday();
                    break;
                case Season.Fall:
                    this.mCurrentHoliday = new FallHoliday();
                    break;
                case Season.Spring:
                    this.mCurrentHoliday = new SpringHoliday();
                    break;
            }
        }

        /// <summary>
        /// Removes the buff from each sim in LotManager.Actors only, then invalidates the date and
        /// removes all three alarms.
        /// </summary>
        public void ClearCurrentHoliday()
        {
            // Remove all buffs associated with the current holiday if we had one
            if (this.mCurrentHoliday != null)
            {
                List<Sim> actors = LotManager.Actors;
                foreach (Sim actor in actors)
                {
                    actor.BuffManager.RemoveElement(this.mCurrentHoliday.HolidayBuffName);
                }

                this.mCurrentHoliday = null;
            }
            this.mStartDateTimeOfHoliday = DateAndTime.Invalid;

            this.ClearAllAlarms();
        }

        /// <summary>
        /// The handles are not reset here, so they keep their old values until new alarms replace
        /// them.
        /// </summary>
        private void ClearAllAlarms()
        {
            AlarmManager.Global.RemoveAlarm(this.mHolidayProgressAlarm);
            AlarmManager.Global.RemoveAlarm(this.mGiveBuffAlarm);
            AlarmManager.Global.RemoveAlarm(this.mShowWarningAlarm);
        }

        /// <summary>
        /// Events that are not a SeasonTransitionEvent are ignored; Keep leaves the listener
        /// registered.
        /// </summary>
        private ListenerAction OnSeasonStarted(Event e)
        {
            SeasonTransitionEvent seasonEvent = e as SeasonTransitionEvent;

            if (seasonEvent != null)
            {
                this.SetUpHolidayManager(seasonEvent.CurrentSeason);
            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// This callback is used when a CurrentSeasonLengthChanged is detected
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private ListenerAction OnSeasonLengthChanged(Event e)
        {
            // Recomputing clears a holiday that is already under way, buffs included. Because of
            // the past-date check, that holiday is not restored.
            if (GameStates.IsInWorld())
            {
                this.SetUpHolidayManager(SeasonsManager.CurrentSeason);
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// A holiday has started, set up the buff to be given and end the holiday at the end of the day
        /// </summary>
        private void OnHolidayStarted()
        {
            // Runs at the holiday midnight, so these delays are hours into that day: with the
            // default of 5, the buff comes at 05:00.
            this.mGiveBuffAlarm = AlarmManager.Global.AddAlarm(HolidayManager.kTimeOfDayToShowStartHoliday, TimeUnit.Hours,
                new AlarmTimerCallback(this.OnGiveHolidayBuff), "OnShowHolidayStartInfo", AlarmType.AlwaysPersisted, null);

            // End just before midnight
            this.mHolidayProgressAlarm = AlarmManager.Global.AddAlarm(23.9999f, TimeUnit.Hours,
                new AlarmTimerCallback(this.OnHolidayDone), "OnHolidayDone", AlarmType.AlwaysPersisted, null);

            // Schedule our npc trick or treat alarm
            if (this.mCurrentHoliday is FallHoliday && TrickOrTreatSituation.NPCTrickOrTreatAlarm == AlarmHandle.kInvalidHandle)
            {
                // Set only when no NPC trick-or-treat alarm is pending, for today's day of the
                // week.
                TrickOrTreatSituation.NPCTrickOrTreatAlarm = AlarmManager.Global.AddAlarmDay(TrickOrTreatSituation.kNPCTrickOrTreatStartTime, SimClock.CurrentDayOfWeek, new AlarmTimerCallback(TrickOrTreatSituation.SendNPCTrickOrTreaters), "NPC Trick Or Treat Alarm", AlarmType.AlwaysPersisted, null);
            }

            NpcSeasonalPartyManager.OnHolidayDayStarted();
        }


        /// <summary>
        /// Announces the holiday with its notification and sound, buffs all current actors, alerts
        /// careers for the winter holiday, and sends the started event last.
        /// </summary>
        private void OnGiveHolidayBuff()
        {
            Holiday activeHoliday = this.mCurrentHoliday;
            NotificationSystem.Show(activeHoliday.StartingTnsName);
            Audio.StartSound(activeHoliday.HolidayStartSting);

            List<Sim> actors = LotManager.Actors;
            foreach (Sim actor in actors)
            {
                actor.BuffManager.AddElement(activeHoliday.HolidayBuffName, activeHoliday.HolidayBuffOrigin);
            }

            // Alert Careers that this is a winter holiday
            if (activeHoliday is WinterHoliday && Household.ActiveHousehold != null)
            {
                foreach (Sim s in Household.ActiveHousehold.Sims)
                {
                    Career c = s.Occupation as Career;
                    if (c != null)
                        c.CheckForHolidayBonus();
                }
            }

            EventTracker.SendEvent(activeHoliday.HolidayStartedEvent);
        }

        /// <summary>
        /// Clearing also removes the buff from current actors, which ends the holiday.
        /// </summary>
        private void OnHolidayDone()
        {
            this.ClearCurrentHoliday();
        }

        private void OnShowWarningTns()
        {
            Holiday activeHoliday = this.mCurrentHoliday;
            NotificationSystem.Show(activeHoliday.WarningTnsName);
        }

        /// <summary>
        /// Subtracted from the start alarm's delay in whole days to set the warning alarm.
        /// </summary>
        [TunableComment("The number of days before the holiday starts to show a warning TNS. 0+")]
        [Tunable]
        static int kDaysBeforeHolidayToShowWarningTNS = 1;

        /// <summary>
        /// A delay in hours after the holiday-start alarm fires at midnight, not a clock time set
        /// directly.
        /// </summary>
        [TunableComment("The time of day to start the holiday. 0.0 - 23.0f  0.0 being midnight (the very very start of the day)")]
        [Tunable]
        static float kTimeOfDayToShowStartHoliday = 5f;

        // Spring
        [Tunable]
        [TunableComment("The bonus added to two sims liking when performing a romantic social during the spring holiday.")]
        public static float kSpringHolidaySocialLikingBonus = 10.0f;

        [TunableComment("The bonus added to two sims mood when performing a romantic social during the spring holiday.")]
        [Tunable]
        public static float kSpringHolidaySocialMoodBonus = 10.0f;

        // Winter
        [Tunable]
        [TunableComment("The bonus added to two sims liking when performing any social during the winter holiday.")]
        public static float kWinterHolidaySocialLikingBonus = 10.0f;

        [TunableComment("The bonus added to two sims mood when performing any social during the winter holiday.")]
        [Tunable]
        public static float kWinterHolidaySocialMoodBonus = 10.0f;

        [Tunable]
        [TunableComment("Range: Float > 0. Description: Autonomy multiplier for friendly socials during the winter holiday.")]
        public static float kWinterHolidayAdvMultiplier = 5.0f;

        [Tunable]
        [TunableComment("Range: Float > 0. Description: Autonomy multiplier for romantic socials during the spring holiday.")]
        public static float kSpringHolidayAdvMultiplier = 5.0f;

        // Feeling Festive
        [TunableComment("Range: Float > 0. Description: Autonomy multiplier for friendly socials if sim has Feeling Festive Buff.")]
        [Tunable]
        public static float kFeelingFestiveAdvMultiplier = 5.0f;

        [TunableComment("Positive float.  The small LTR Liking bonus given to Sims with Feeling Festive buff.")]
        [Tunable]
        public static float kFeelingFestiveSocialLikingBonus = 10;

        [TunableComment("Positive int.  The small Mood bonus given to Sims with Feeling Festive buff.")]
        [Tunable]
        public static int kFeelingFestiveSocialMoodBonus = 10;

        /// <summary>
        /// Both listener objects are kept so PostWorldInit can re-add them on a later load instead
        /// of adding duplicates.
        /// </summary>
        private EventListener mSeasonStartedListener;
        private EventListener mCurrentSeasonLengthChanged;                // We need to make sure we correctly recalculate our holiday stuff if the season length changes in the middle of the season
        /// <summary>
        /// Invalid when no holiday is scheduled; otherwise the midnight at which the holiday day
        /// begins.
        /// </summary>
        private DateAndTime mStartDateTimeOfHoliday = DateAndTime.Invalid;
        /// <summary>
        /// Holds the start alarm first and, once that fires, the done alarm.
        /// </summary>
        private AlarmHandle mHolidayProgressAlarm = AlarmHandle.kInvalidHandle;
        private AlarmHandle mGiveBuffAlarm = AlarmHandle.kInvalidHandle;
        private AlarmHandle mShowWarningAlarm = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Not reset by ClearCurrentHoliday, so it can still hold an earlier season, while the date
        /// check keeps the season tests false.
        /// </summary>
        private Season mCurrentSeason;
        private Holiday mCurrentHoliday;
        /// <summary>
        /// Saved with the game, so PostWorldInit can find it already set and reuse it.
        /// </summary>
        [PersistableStatic]
        private static HolidayManager sInstance;
    }
}
