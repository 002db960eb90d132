/*
 * Describes each seasonal holiday as a fixed set of values: its season, a warning and a starting
 * notification, a buff and its origin, an audio sting name and the event to send. Each of the four
 * subclasses only returns constants and holds no fields. HolidayManager creates the subclass that
 * matches the season and reads these values when it warns, gives buffs, removes buffs and
 * announces the holiday. It also checks for FallHoliday and WinterHoliday by type to start
 * behavior that only those holidays get.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Seasons
{
    /// <summary>
    /// Persistable because HolidayManager keeps the current holiday in a persisted field; having no
    /// fields, a saved instance carries only its concrete type.
    /// </summary>
    [PersistableAttribute]
    public abstract class Holiday
    {
        /// <summary>
        /// HolidayManager.SetHoliday picks the subclass by its own switch on the season, so each
        /// override must match the case that creates it.
        /// </summary>
        public abstract Season ValidSeason
        {
            get;
        }

        /// <summary>
        /// Shown by HolidayManager.OnShowWarningTns when the warning alarm fires, before the
        /// holiday day.
        /// </summary>
        public abstract TNSNames WarningTnsName
        {
            get;
        }

        /// <summary>
        /// Shown on the holiday day when the give-buff alarm fires, just before the buff is handed
        /// out.
        /// </summary>
        public abstract TNSNames StartingTnsName
        {
            get;
        }

        /// <summary>
        /// Added to every sim in LotManager.Actors on the holiday, and removed from them by name
        /// alone when the holiday is cleared.
        /// </summary>
        public abstract BuffNames HolidayBuffName
        {
            get;
        }

        /// <summary>
        /// Passed together with HolidayBuffName to BuffManager.AddElement; removal does not use it.
        /// </summary>
        public abstract Origin HolidayBuffOrigin
        {
            get;
        }

        /// <summary>
        /// Sound name passed to Audio.StartSound as the holiday is announced.
        /// </summary>
        public abstract string HolidayStartSting
        {
            get;
        }

        /// <summary>
        /// Sent through EventTracker after the buff has been given to all actors.
        /// </summary>
        public abstract EventTypeId HolidayStartedEvent
        {
            get;
        }
    }

    public class SummerHoliday : Holiday
    {
        public override Season ValidSeason
        {
            get { return Season.Summer; }
        }

        public override TNSNames WarningTnsName
        {
            get { return TNSNames.SummerHolidayWarning; }
        }

        public override TNSNames StartingTnsName
        {
            get { return TNSNames.SummerHolidayStarting; }
        }

        public override BuffNames HolidayBuffName
        {
            get { return BuffNames.SummerFun; }
        }

        public override Origin HolidayBuffOrigin
        {
            get { return Origin.FromSummerHoliday; }
        }

        public override string HolidayStartSting
        {
            get { return "sting_holiday_summer"; }
        }

        public override EventTypeId HolidayStartedEvent
        {
            get { return EventTypeId.kSummerHolidayStarted; }
        }
    }

    public class SpringHoliday : Holiday
    {
        public override Season ValidSeason
        {
            get { return Season.Spring; }
        }

        public override TNSNames WarningTnsName
        {
            get { return TNSNames.SpringHolidayWarning; }
        }

        public override TNSNames StartingTnsName
        {
            get { return TNSNames.SpringHolidayStarting; }
        }

        public override BuffNames HolidayBuffName
        {
            get { return BuffNames.SpringFling; }
        }

        public override Origin HolidayBuffOrigin
        {
            get { return Origin.FromSpringHoliday; }
        }

        public override string HolidayStartSting
        {
            get { return "sting_holiday_spring"; }
        }

        public override EventTypeId HolidayStartedEvent
        {
            get { return EventTypeId.kSpringHolidayStarted; }
        }
    }

    /// <summary>
    /// HolidayManager checks for this type when the buff is given, to ask careers in the active
    /// household for a holiday bonus.
    /// </summary>
    public class WinterHoliday : Holiday
    {
        public override Season ValidSeason
        {
            get { return Season.Winter; }
        }

        public override TNSNames WarningTnsName
        {
            get { return TNSNames.WinterHolidayWarning; }
        }

        public override TNSNames StartingTnsName
        {
            get { return TNSNames.WinterHolidayStarting; }
        }

        public override BuffNames HolidayBuffName
        {
            get { return BuffNames.HolidayCheer; }
        }

        public override Origin HolidayBuffOrigin
        {
            get { return Origin.FromWinterHoliday; }
        }

        public override string HolidayStartSting
        {
            get { return "sting_holiday_winter"; }
        }

        public override EventTypeId HolidayStartedEvent
        {
            get { return EventTypeId.kWinterHolidayStarted; }
        }
    }

    /// <summary>
    /// HolidayManager checks for this type when the holiday day starts, to schedule NPC
    /// trick-or-treaters.
    /// </summary>
    public class FallHoliday : Holiday
    {
        public override Season ValidSeason
        {
            get { return Season.Fall; }
        }

        public override TNSNames WarningTnsName
        {
            get { return TNSNames.FallHolidayWarning; }
        }

        public override TNSNames StartingTnsName
        {
            get { return TNSNames.FallHolidayStarting; }
        }

        public override BuffNames HolidayBuffName
        {
            get { return BuffNames.SpookyTime; }
        }

        public override Origin HolidayBuffOrigin
        {
            get { return Origin.FromFallHoliday; }
        }

        public override string HolidayStartSting
        {
            get { return "sting_holiday_fall"; }
        }

        public override EventTypeId HolidayStartedEvent
        {
            get { return EventTypeId.kFallHolidayStarted; }
        }
    }
}
