/*
 * Keeps game time as a count of simulator ticks and converts it to and from sim days, hours and
 * minutes. DateAndTime wraps one tick count for comparing, arithmetic and formatting. SimClock
 * reads the current time as the simulator's elapsed ticks plus a start offset plus ticks skipped
 * ahead, and passes each change of the offset or the skip total on to World. Tick zero reads as
 * Sunday midnight, so weekday and hour follow from the tick count by division and remainder. Unit
 * conversions truncate to whole ticks and compute in float.
 */
using System;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
	public struct DateAndTime : IComparable<DateAndTime>
	{
		public delegate string DateAndTimeToString(long ticks);

		/// <summary>
		/// Simulator ticks, each 1.6 sim seconds, counted from Sunday midnight.
		/// </summary>
		public long Ticks;

		/// <summary>
		/// ToString calls this. DefaultConverter prints the raw tick number until SimClockUtils
		/// installs its localized formatter.
		/// </summary>
		public static DateAndTimeToString StringConverter = DefaultConverter;
		/// <summary>
		/// This is tick zero, which equals new DateAndTime(0) and so also reads as Sunday midnight.
		/// </summary>
		public static readonly DateAndTime Invalid = new DateAndTime();

		private static string DefaultConverter(long ticks)
		{
			return ticks.ToString();
		}

		public DateAndTime(long ticks)
		{
			this.Ticks = ticks;
		}

		public DateAndTime(int minutes, int seconds)
			: this(0, 0, DaysOfTheWeek.Sunday, 0, minutes, seconds)
		{
		}

		public DateAndTime(int hours, int minutes, int seconds)
			: this(0, 0, DaysOfTheWeek.Sunday, hours, minutes, seconds)
		{
		}

		public DateAndTime(DaysOfTheWeek day, int hours, int minutes, int seconds)
			: this(0, 0, day, hours, minutes, seconds)
		{
		}

		public DateAndTime(int weeks, DaysOfTheWeek day, int hours, int minutes, int seconds)
			: this(0, weeks, day, hours, minutes, seconds)
		{
		}

		/// <summary>
		/// Builds an absolute time by adding each part to SimClock.StartTicks, so the result
		/// depends on the start time in effect when it is built. Each part is converted and
		/// truncated separately: 1 minute is 37.5 ticks and becomes 37, and 1 second is 0.625 ticks
		/// and becomes 0. Example: with StartTicks 0, Monday at 08:00 gives 54000 + 18000 = 72000
		/// ticks.
		/// </summary>
		public DateAndTime(int years, int weeks, DaysOfTheWeek day, int hours, int minutes, int seconds)
		{
			this.Ticks = SimClock.StartTicks;
			this.Ticks += SimClock.ConvertToTicks(years, TimeUnit.Years);
			this.Ticks += SimClock.ConvertToTicks(weeks, TimeUnit.Weeks);
			this.Ticks += SimClock.ConvertToTicks(SimClock.DayToInt(day), TimeUnit.Days);
			this.Ticks += SimClock.ConvertToTicks(hours, TimeUnit.Hours);
			this.Ticks += SimClock.ConvertToTicks(minutes, TimeUnit.Minutes);
			this.Ticks += SimClock.ConvertToTicks(seconds, TimeUnit.Seconds);
		}

		#region IComparable<DateAndTime> Members

		public int CompareTo(DateAndTime other)
		{
			long otherTicks = other.Ticks;
			if (this.Ticks > otherTicks)
			{
				return 1;
			}
			else if (this.Ticks < otherTicks)
			{
				return -1;
			}
			else
			{
				return 0;
			}
		}

		public DaysOfTheWeek DayOfWeek
		{
			get
			{
				// Whole days since tick zero, truncated toward zero. IntToDay wraps the count with
				// % 7, so a negative day count that is not a multiple of 7 makes it throw.
				int day = (int)SimClock.ConvertFromTicks(this.Ticks, TimeUnit.Days);
				return SimClock.IntToDay(day);
			}
		}

		public float Hour
		{
			get
			{
				float hours = SimClock.ConvertFromTicks(this.Ticks, TimeUnit.Hours);
				// Fractional hour within the day: 56250 ticks is 25 hours, so this returns about
				// 1.0, which is 1:00 on Monday.
				return (hours % SimClock.kHoursInDay);
			}
		}

		public float Minute
		{
			get
			{
				float minutes = SimClock.ConvertFromTicks(this.Ticks, TimeUnit.Minutes);
				return (minutes % SimClock.kSimMinutesInSimHour);
			}
		}
		#endregion

		public override bool Equals(object obj)
		{
			// An exact type match compares Ticks through ==. Null and other types fall to
			// ValueType.Equals, which reports false for them.
			if ((obj != null) && (obj.GetType() == typeof(DateAndTime)))
			{
				return (this == (DateAndTime)obj);
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Hashes Ticks alone, in step with == and Equals.
			return this.Ticks.GetHashCode();
		}

		public static DateAndTime operator +(DateAndTime first, DateAndTime second)
		{
			// Adds the raw tick counts without removing any start offset, so adding two values
			// built with the field constructors counts StartTicks twice.
			DateAndTime ret = new DateAndTime(first.Ticks + second.Ticks);
			return ret;
		}

		public static DateAndTime operator -(DateAndTime first, DateAndTime second)
		{
			// Subtracting two absolute times cancels the start offset and leaves a length of time,
			// which is negative when second is the later one.
			DateAndTime ret = new DateAndTime(first.Ticks - second.Ticks);
			return ret;
		}

		public static bool operator <(DateAndTime a, DateAndTime b)
		{
			return a.Ticks < b.Ticks;
		}

		public static bool operator <=(DateAndTime a, DateAndTime b)
		{
			return a.Ticks <= b.Ticks;
		}

		public static bool operator >(DateAndTime a, DateAndTime b)
		{
			return a.Ticks > b.Ticks;
		}

		public static bool operator >=(DateAndTime a, DateAndTime b)
		{
			return a.Ticks >= b.Ticks;
		}

		public static bool operator ==(DateAndTime a, DateAndTime b)
		{
			return a.Ticks == b.Ticks;
		}

		public static bool operator !=(DateAndTime a, DateAndTime b)
		{
			return !(a.Ticks == b.Ticks);
		}

		public override string ToString()
		{
			return DateAndTime.StringConverter(this.Ticks);
		}
	}

	public sealed class SimClock
	{
		#region Cool Constants
		//used for conversion.
		private const float kSimSecondsPerSimulatorTick = 1.6f;
		private const float kSimMinutesPerSimulatorTick = 1f * kSimSecondsPerSimulatorTick / 60f;
		private const float kSimHoursPerSimulatorTick = kSimMinutesPerSimulatorTick / 60f;
		private const float kSimDaysPerSimulatorTick = kSimHoursPerSimulatorTick / 24f;
		private const float kSimWeeksPerSimulatorTick = kSimDaysPerSimulatorTick / 7f;
		/// <summary>
		/// A year here is 364 days, which is exactly 52 weeks.
		/// </summary>
		private const float kSimYearsPerSimulatorTick = kSimDaysPerSimulatorTick / 364f;

		public const float kSimMinutesInSimDay = 24f * 60f;
		public const float kHoursInDay = 24f;
		public const float kSimMinutesInSimHour = 60f;

		public const int kDaysInWeek = 7;

		//the conversion rate between the simulator ticks and the in game time
		private const float kSimulatorTicksPerSimSecond = 1.0f / 1.6f;
		/// <summary>
		/// Ticks per unit used by ConvertToTicks: 37.5 per minute, 2250 per hour, 54000 per day,
		/// 378000 per week and 19656000 per year.
		/// </summary>
		private const float kSimulatorTicksPerSimMinute = 60f * kSimulatorTicksPerSimSecond;
		private const float kSimulatorTicksPerSimHour = 60f * kSimulatorTicksPerSimMinute;
		private const float kSimulatorTicksPerSimDay = 24f * kSimulatorTicksPerSimHour;
		private const float kSimulatorTicksPerSimWeek = 7f * kSimulatorTicksPerSimDay;
		private const float kSimulatorTicksPerSimYear = 364f * kSimulatorTicksPerSimDay;
		#endregion

		/// <summary>
		/// Read from the simulator on every access, so CurrentTicks moves with the simulation
		/// without any update call here.
		/// </summary>
		private static long sSimTickCnt => Sims3.SimIFace.Simulator.TicksElapsed();
		private static DateAndTime sStartTime;
		/// <summary>
		/// Ticks added by skipping ahead, such as AddOneHour, AddOneDay or a travel jump. They are
		/// kept apart from the start offset and added in CurrentTicks.
		/// </summary>
		private static long sTicksAdvanced;

		#region Properties
		internal static long StartTicks
		{
			get { return sStartTime.Ticks; }
		}

		public static DateAndTime StartTime
		{
			get
			{
				return sStartTime;
			}
			set
			{
				// Writing through this setter keeps World's copy of the start in step; assigning
				// sStartTime directly would not reach World.
				sStartTime = value;
				SimIFace.World.SetStartTime(value.Ticks);
			}
		}

		public static long TicksAdvanced
		{
			get { return sTicksAdvanced; }
			set
			{
				// A += on this property reads, adds and writes back through this setter, so each
				// change also reaches World.SetAdvancedTime.
				sTicksAdvanced = value;
				SimIFace.World.SetAdvancedTime(value);
			}
		}

		public static long CurrentTicks
		{
			// Example: simulator at 2250, start 72000 (Monday 08:00) and 2250 advanced gives 76500
			// ticks, which is 34 hours, or Monday 10:00.
			get { return sSimTickCnt + sStartTime.Ticks + sTicksAdvanced; }
		}

		public static float HoursPassedOfDay
		{
			get
			{
				return (ConvertFromTicks(CurrentTicks, TimeUnit.Hours) % kHoursInDay);
			}
		}

		public static DaysOfTheWeek CurrentDayOfWeek
		{
			get
			{
				return IntToDay((int)ConvertFromTicks(CurrentTicks, TimeUnit.Days));
			}
		}

		public static DaysOfTheWeek Yesterday
		{
			get
			{
				// Adding 6 before the modulo steps back one day without a negative remainder: day
				// count 7 (Sunday) gives 13 % 7 = 6, which is Saturday.
				return IntToDay((((int)ConvertFromTicks(CurrentTime().Ticks, TimeUnit.Days) + 6) % 7));
			}
		}

		public static int Hours24
		{
			get
			{
				// The cast binds before %, so hours are truncated to a whole number first and then
				// wrapped: 34.9 hours gives 10.
				return (int)ConvertFromTicks(CurrentTicks, TimeUnit.Hours) % 24;
			}
		}

		public static int Minutes60
		{
			get
			{
				return (int)ConvertFromTicks(CurrentTicks, TimeUnit.Minutes) % 60;
			}
		}

		public static int TextChangeCounter
		{
			get
			{
				//here just to make the function easier to write for people who are updating text.  
				//when the value returned by this field changes, the text can be updated.  This deals with 
				//any text that is visible when the game is not paused.
				return (int)ConvertFromTicks(CurrentTicks, TimeUnit.Seconds);
			}
		}
		#endregion

		#region Methods

		public static void SetStartTime(DaysOfTheWeek day, float hours24)
		{
			// Days since Sunday plus the hour: Monday at 8 is 54000 + 18000 = 72000 ticks.
			long ticks = ConvertToTicks(DayToInt(day), TimeUnit.Days);
			ticks += ConvertToTicks(hours24, TimeUnit.Hours);
			// The simulator tick count and skipped time are subtracted so that CurrentTicks equals
			// the requested day and hour right now rather than at tick zero.
			StartTime = new DateAndTime(ticks - sSimTickCnt - sTicksAdvanced);
		}

		public static void AddOneHour()
		{
			// Moves the clock 2250 ticks forward through TicksAdvanced; the simulator count and
			// the start offset are left alone.
			TicksAdvanced += ConvertToTicks(1, TimeUnit.Hours);
		}

		public static void AddOneDay()
		{
			TicksAdvanced += ConvertToTicks(1, TimeUnit.Days);
		}

		/// <summary>
		/// Sunday is 0 through Saturday 6, the order used by IntToDay and by the text tables in
		/// SimClockUtils. Any other enum value throws.
		/// </summary>
		public static int DayToInt(DaysOfTheWeek day)
		{
			switch (day)
			{
				case DaysOfTheWeek.Sunday:
					return 0;
				case DaysOfTheWeek.Monday:
					return 1;
				case DaysOfTheWeek.Tuesday:
					return 2;
				case DaysOfTheWeek.Wednesday:
					return 3;
				case DaysOfTheWeek.Thursday:
					return 4;
				case DaysOfTheWeek.Friday:
					return 5;
				case DaysOfTheWeek.Saturday:
					return 6;
				default:
					throw new IndexOutOfRangeException("DayToInt: Day out of range: " + day);
			}
		}

		public static DaysOfTheWeek IntToDay(int day)
		{
			// A day count of zero or more, or any multiple of 7, maps to a day. A negative
			// remainder such as -1 reaches the default case and throws, as DayFrom can do with a
			// negative days value.
			switch (day % 7)
			{
				case 0:
					return DaysOfTheWeek.Sunday;
				case 1:
					return DaysOfTheWeek.Monday;
				case 2:
					return DaysOfTheWeek.Tuesday;
				case 3:
					return DaysOfTheWeek.Wednesday;
				case 4:
					return DaysOfTheWeek.Thursday;
				case 5:
					return DaysOfTheWeek.Friday;
				case 6:
					return DaysOfTheWeek.Saturday;
				default:
					throw new IndexOutOfRangeException("IntToDay: Day out of range: " + day);
			}
		}

		public static DaysOfTheWeek DayFrom(DaysOfTheWeek day, int days)
		{
			return IntToDay(DayToInt(day) + days);
		}

		public static DaysOfTheWeek DayBefore(DaysOfTheWeek day)
		{
			// Adds 6 rather than subtracting 1 so the sum never goes negative: Sunday gives 6,
			// which is Saturday.
			return IntToDay(DayToInt(day) + 6);
		}

		public static DaysOfTheWeek DayAfter(DaysOfTheWeek day)
		{
			return IntToDay(DayToInt(day) + 1);
		}

		public static long GetTicksToNext(DaysOfTheWeek dayToTrigger)
		{
			int dayOfWeek = SimClock.DayToInt(CurrentDayOfWeek);
			int sundayDay = SimClock.DayToInt(dayToTrigger);
			// Counts the whole days after today before the target. The +6 puts today's own weekday
			// 6 days away rather than 0, because the hour count below already runs to the end of
			// today.
			int numDaysTillSunday = ((sundayDay - dayOfWeek) + 6) % 7;

			// 24.0167 minus the hours passed reaches about a minute after midnight. Monday 10:00
			// with target Monday gives 14.0167 + 6 × 24 = 158.0167 hours, just past the start of
			// next Monday; target Tuesday gives 14.0167 hours.
			float hoursTillSunday = 24.0167f - HoursPassedOfDay;
			hoursTillSunday += (numDaysTillSunday * 24);
			return SimClock.ConvertToTicks(hoursTillSunday, TimeUnit.Hours);
		}

		public static long ConvertToTicks(float time, TimeUnit unitOfTime)
		{
			long ticks = 0;
			// The float product is cast to long, which truncates toward zero; an unlisted unit
			// leaves the result at 0. Example: 2.5 hours is 2.5 × 2250 = 5625 ticks.
			switch (unitOfTime)
			{
				case TimeUnit.Years:
					ticks = (long)(time * SimClock.kSimulatorTicksPerSimYear);
					break;
				case TimeUnit.Weeks:
					ticks = (long)(time * SimClock.kSimulatorTicksPerSimWeek);
					break;
				case TimeUnit.Days:
					ticks = (long)(time * SimClock.kSimulatorTicksPerSimDay);
					break;
				case TimeUnit.Hours:
					ticks = (long)(time * SimClock.kSimulatorTicksPerSimHour);
					break;
				case TimeUnit.Minutes:
					ticks = (long)(time * SimClock.kSimulatorTicksPerSimMinute);
					break;
				case TimeUnit.Seconds:
					ticks = (long)(time * SimClock.kSimulatorTicksPerSimSecond);
					break;
			}
			return ticks;
		}

		public static float ConvertFromTicks(long ticks, TimeUnit unitOfTime)
		{
			float time = 0;
			// A float holds integers exactly only up to 2^24 (16777216 ticks, about 310 sim days),
			// so larger tick counts are rounded before scaling. An unlisted unit returns 0.
			switch (unitOfTime)
			{
				case TimeUnit.Years:
					time = ((float)ticks) * SimClock.kSimYearsPerSimulatorTick;
					break;
				case TimeUnit.Weeks:
					time = ((float)ticks) * SimClock.kSimWeeksPerSimulatorTick;
					break;
				case TimeUnit.Days:
					time = ((float)ticks) * SimClock.kSimDaysPerSimulatorTick;
					break;
				case TimeUnit.Hours:
					time = ((float)ticks) * SimClock.kSimHoursPerSimulatorTick;
					break;
				case TimeUnit.Minutes:
					time = ((float)ticks) * SimClock.kSimMinutesPerSimulatorTick;
					break;
				case TimeUnit.Seconds:
					time = ((float)ticks) * SimClock.kSimSecondsPerSimulatorTick;
					break;
			}
			return time;
		}

		public static DateAndTime CurrentTime()
		{
			return new DateAndTime(SimClock.CurrentTicks);
		}

		public static DateAndTime Add(DateAndTime date, TimeUnit unit, float delta)
		{
			long deltaTicks = ConvertToTicks(delta, unit);
			DateAndTime newDate = new DateAndTime(date.Ticks + deltaTicks);
			return newDate;
		}

		public static DateAndTime Subtract(DateAndTime date, TimeUnit unit, float delta)
		{
			long deltaTicks = ConvertToTicks(delta, unit);
			DateAndTime newDate = new DateAndTime(date.Ticks - deltaTicks);
			return newDate;
		}

		/// <summary>
		/// The caller keeps lastTime between calls, and each call returns the minutes since the
		/// previous reading, then stores the new one. Readings count from tick zero, so a first
		/// call with lastTime 0 returns the whole clock value.
		/// </summary>
		public static float ElapsedTimeInMinutes(ref float lastTime)
		{
			float currentTime = ElapsedTime(TimeUnit.Minutes);

			float returnVal = currentTime - lastTime;
			lastTime = currentTime;
			return returnVal;
		}

		public static float ElapsedTimeHours(ref float lastTime)
		{
			float currentTime = ElapsedTime(TimeUnit.Hours);

			float returnVal = currentTime - lastTime;
			lastTime = currentTime;
			return returnVal;
		}

		public static float ElapsedTime(TimeUnit unit)
		{
			// Counts from tick zero, so it includes the start offset and any skipped time, not
			// just time since loading.
			return ConvertFromTicks(SimClock.CurrentTicks, unit);
		}

		public static int ElapsedCalendarDays()
		{
			return (int)ConvertFromTicks(SimClock.CurrentTicks, TimeUnit.Days);
		}

		public static int ElapsedCalendarWeeks()
		{
			return (int)ConvertFromTicks(SimClock.CurrentTicks, TimeUnit.Weeks);
		}

		#region Time Calculation/Comparison Functions

		public static float ElapsedTime(TimeUnit unit, DateAndTime previousDateAndTime)
		{
			return ElapsedTime(unit, previousDateAndTime, SimClock.CurrentTime());
		}

		public static float ElapsedTime(TimeUnit unit, DateAndTime firstDate, DateAndTime secondDate)
		{
			// The result is negative when secondDate is earlier than firstDate.
			return ConvertFromTicks(secondDate.Ticks - firstDate.Ticks, unit);
		}

		public static bool IsTimeBetweenTimes(float betweenHour, float startHour, float endHour)
		{
			// Both bounds are inclusive. Equal start and end take the else branch, where every
			// hour passes one test, so the result is always true. For a range that wraps past
			// midnight, start 22 and end 6 accept 23 and 3 but reject 12.
			if (startHour < endHour)
			{
				//startHour is less than endHour, means both times are after noon or both are before noon
				return (((betweenHour >= startHour) && (betweenHour <= endHour)));
			}
			else
			{
				//startHour is greater than endHour (ie one's before noon and the other's after noon
				return (((betweenHour >= startHour) || (betweenHour <= endHour)));
			}
		}

		public static bool IsTimeBetweenTimes(float startHour, float endHour)
		{
			return IsTimeBetweenTimes(SimClock.HoursPassedOfDay, startHour, endHour);
		}
		public static float HoursUntil(float targetHourOfDay)
		{
			// Adding 24 before % keeps the result between 0 and 24. At 20.0 with target 8, (8 - 20
			// + 24) % 24 = 12; a target equal to the current hour gives 0, not 24.
			return ((targetHourOfDay - SimClock.HoursPassedOfDay + SimClock.kHoursInDay) % SimClock.kHoursInDay);
		}

		public static float HoursUntil(DateAndTime startDate, float targetHourOfDay)
		{
			float hoursPassedOfDay = SimClock.ConvertFromTicks(startDate.Ticks, TimeUnit.Hours) % SimClock.kHoursInDay;
			return ((targetHourOfDay - hoursPassedOfDay + SimClock.kHoursInDay) % SimClock.kHoursInDay);
		}

		public static float HoursUntil(DateAndTime targetDateAndTime)
		{
			// Signed, so a target already in the past gives negative hours.
			return SimClock.ConvertFromTicks(targetDateAndTime.Ticks - SimClock.CurrentTime().Ticks, TimeUnit.Hours);
		}

		public static long TicksSinceHourOfDay(float targetHourOfDay)
		{
			float hoursPassedOfDay = SimClock.ConvertFromTicks(SimClock.CurrentTicks, TimeUnit.Hours) % SimClock.kHoursInDay;
			// Hours since the latest occurrence of the target hour: at 10 with target 8 this is 2
			// hours, or 4500 ticks; at 7 with target 8 it is 23 hours.
			float hoursSince = ((hoursPassedOfDay - targetHourOfDay + SimClock.kHoursInDay) % SimClock.kHoursInDay);
			return SimClock.ConvertToTicks(hoursSince, TimeUnit.Hours);
		}

		public static bool IsSameDay(DateAndTime first, DateAndTime second)
		{
			// If they're within 24 hours, and they're on the same day of the week, then they're the same day.
			long deltaTicks = Math.Abs(second.Ticks - first.Ticks);
			// Compares against 54000 ticks. Both tests are needed: Monday 23:00 and Tuesday 01:00
			// are two hours apart but differ in weekday, and two Mondays a week apart share a
			// weekday but fail the span test.
			return (deltaTicks < SimClock.kSimulatorTicksPerSimDay
					&& first.DayOfWeek == second.DayOfWeek);
		}

		#endregion

		// A common function to check if it is day or night 
		public static bool IsNightTime()
		{
			// Sunset is passed as the start and sunrise as the end. When sunset's hour is later
			// than sunrise's, the wrapping branch of IsTimeBetweenTimes covers the span across
			// midnight.
			return IsTimeBetweenTimes(CurrentTime().Hour, World.GetSunsetTime(), World.GetSunriseTime());
		}

		public static bool IsFullMoon()
		{
			// Without EP7 installed the lunar phase is never read and the result is false.
			if (GameUtils.IsInstalled(ProductVersion.EP7))
			{
				return (World.GetLunarPhase() == 0);
			}

			return false;
		}
		#endregion
	}
}
