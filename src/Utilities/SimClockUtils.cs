/*
 * Ties the clock to loading and saving, and turns tick values into localized text. Startup zeroes
 * the skipped time and subscribes to World's load events. The first event creates the single
 * SimClockUtils object, which installs GetTimeAsText as DateAndTime's string converter and caches
 * the 12-hour option; it then sets the tunable start time unless an override is active and
 * attaches the object to the global object group. Write stores CurrentTicks, and Read rebuilds
 * StartTime from it and shifts alarms to match. A save loaded during travel then moves the clock
 * forward.
 */
using System;

using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.UI;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Common = Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Seasons;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Utilities
{
	public class SimClockUtils : IPersistable
	{
		/// <summary>
		/// OverrideStartTime sets this flag. While it is true, ResetStartTime and Read leave the
		/// start time alone, and no code in this class sets it back to false.
		/// </summary>
		private static bool sOverrideStartTime = false;

		/// <summary>
		/// Cached option value, which TwelveHourClockSetting returns only once the singleton
		/// exists.
		/// </summary>
		private static bool sTwelveHourClock = true;

		/// <summary>
		/// Localization key names indexed in SimClock.DayToInt order, with Sunday at 0; the Abbr
		/// and Character tables use the same order.
		/// </summary>
		private static string[] DaysOfWeek =
		{
		  "Sunday",
		  "Monday",
		  "Tuesday",
		  "Wednesday",
		  "Thursday",
		  "Friday",
		  "Saturday",
		};

		private static string[] DaysOfWeekAbbr =
		{
		  "SundayAbbr",
		  "MondayAbbr",
		  "TuesdayAbbr",
		  "WednesdayAbbr",
		  "ThursdayAbbr",
		  "FridayAbbr",
		  "SaturdayAbbr",
		};

		private static string[] DaysOfWeekCharacter =
		{
		  "SundayCharacter",
		  "MondayCharacter",
		  "TuesdayCharacter",
		  "WednesdayCharacter",
		  "ThursdayCharacter",
		  "FridayCharacter",
		  "SaturdayCharacter",
		};

		private static SimClockUtils sSingleton;

		const string sLocalizationKey = "Gameplay/Utilities/SimClock";

		/// <summary>
		/// Hour used for a new game's start, for a vacation arrival, and as the hour added after
		/// reaching the start day in a university world.
		/// </summary>
		[Tunable]
		private static float kInitialTimeOfDay = 8;

		/// <summary>
		/// Weekday used by ResetStartTime and as the target day for a university arrival.
		/// </summary>
		[Tunable]
		private static DaysOfTheWeek kInitialDay = DaysOfTheWeek.Monday;

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// The constructor assigns sSingleton itself, so MakeSimClock can drop the result of new.
		/// Replacing DateAndTime.StringConverter makes every later DateAndTime.ToString give
		/// localized day-and-time text.
		/// </summary>
		private SimClockUtils()
		{
			DateAndTime.StringConverter = GetTimeAsText;

			sSingleton = this;
			uint value = 0;
			OptionsModel.GetOptionSetting("TwelveHourClock", out value);
			sTwelveHourClock = (value != 0);
		}

		public void Read(FastStreamReader reader, IPersistReader persistReader)
		{
			// The value is read whether or not it is used, so the reader always moves past it.
			long buffer = reader.ReadInt64();
			if (!sOverrideStartTime)
			{
				// Subtracting the simulator's current count makes CurrentTicks equal the saved
				// value while TicksAdvanced is zero, as Startup leaves it. For example, a saved
				// value of 100000 with the simulator at 500 gives a start of 99500, and
				// FixLoadAlarms gets the same delta.
				long delta = buffer - Simulator.TicksElapsed();

				DateAndTime start = new DateAndTime(delta);
				SimClock.StartTime = start;

				AlarmManager.FixLoadAlarms(delta);
			}
		}

		public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
		{
			// CurrentTicks includes skipped time, so on load the whole saved value, skips
			// included, goes into the start offset.
			writer.Write(SimClock.CurrentTicks);
		}

		public static void Startup()
		{
			// Goes through the property setter, so World's advanced time is zeroed as well.
			SimClock.TicksAdvanced = 0;
			World.OnFinishedLoadingWorldFileEventHandler += OnFinishedLoadingWorldFileEventHandler;
			World.OnFinishedLoadingSaveGameEventHandler += OnFinishedLoadingSaveGameEventHandler;
		}

		public static void Shutdown()
		{
			// Detaching before clearing sSingleton lets the next load event build and attach a new
			// object.
			if (sSingleton != null)
			{
				IScriptObjectGroup group = LoadSaveManager.GetGlobalObjectGroup();
				if (group != null)
				{
					group.DetachObject(sSingleton);
				}
				sSingleton = null;
			}

			World.OnFinishedLoadingWorldFileEventHandler -= OnFinishedLoadingWorldFileEventHandler;

			World.OnFinishedLoadingSaveGameEventHandler -= OnFinishedLoadingSaveGameEventHandler;
		}

		private static void MakeSimClock()
		{
			// ResetStartTime must run after the constructor, and AttachObject relies on the
			// sSingleton that the constructor assigned.
			if (sSingleton == null)
			{
				new SimClockUtils();
				ResetStartTime();
				LoadSaveManager.GetGlobalObjectGroup().AttachObject(sSingleton);
			}
		}

		private static void OnFinishedLoadingWorldFileEventHandler(object sender, EventArgs e)
		{
			// A world-file load gets the tunable start time (Monday at 8 by default) unless an
			// override is active; an existing object is reused.
			Gameflow.sGameLoadedFromWorldFile = true;
			if (sSingleton == null)
			{
				MakeSimClock();
			}
			else
			{
				ResetStartTime();
			}
		}

		private static void OnFinishedLoadingSaveGameEventHandler(object sender, World.OnFinishedLoadingSaveGameEventArgs e)
		{
			if (e.warnings > 0)
			{
				Gameflow.sShowObjectReplacedWarning = true;
			}

			Gameflow.sGameLoadedFromWorldFile = false;
			if (sSingleton == null)
			{
				MakeSimClock();
			}

			// Only one adjustment runs: vacation is checked first, then a university world, then a
			// return home with a nonzero trip day.
			if (GameStates.IsTravelling)
			{
				if (GameUtils.IsOnVacation())
				{
					// Advances to the next kInitialTimeOfDay: at 20:00 with a start hour of 8 that
					// is 12 hours, or 27000 ticks; at exactly 8:00 it is 0.
					float hours = SimClock.HoursUntil(kInitialTimeOfDay);
					long kInitialTicks = SimClock.ConvertToTicks(hours, TimeUnit.Hours);

					SimClock.TicksAdvanced += kInitialTicks;

					// Alarms are shifted by CurrentTicks, which already includes the jump, as in
					// the other travel branch.
					AlarmManager.FixLoadAlarms(SimClock.CurrentTicks);
				}
				else if (GameUtils.IsUniversityWorld())
				{
					// reset all the time 'till Monday
					long ticksToNextMonday = SimClock.GetTicksToNext(kInitialDay);
					// GetTicksToNext reaches about a minute past the start of the next
					// kInitialDay, a full week ahead when today is that day. The added hours then
					// bring the clock to the start hour, about 08:01 on Monday by default.
					ticksToNextMonday += SimClock.ConvertToTicks(kInitialTimeOfDay, TimeUnit.Hours);

					// The jump in days is passed to the seasons adjustment below, so seasons move
					// by the same span as the clock.
					float ticksToNextMondayInDays = SimClock.ConvertFromTicks(ticksToNextMonday, TimeUnit.Days);

					SimClock.TicksAdvanced += ticksToNextMonday;

					// We need to update the alarms, because the ticks have been loaded, and
					// the alarms have been loaded relative to a previous ticktime.
					AlarmManager.FixLoadAlarms(SimClock.CurrentTicks);

					SeasonsManager.AdjustSeasonTimeValues(ticksToNextMondayInDays);

					if (HolidayManager.Instance != null)
					{
						HolidayManager.Instance.ClearCurrentHoliday();
					}
				}
				else if (GameStates.CurrentDayOfTrip > 0)
				{
					// Home again: the home world's save holds the time the household left, and
					// the clock moves on by the days spent away.
					int daysAway = GameStates.CurrentDayOfTrip;
					// Whole trip days as ticks: 3 days is 162000 ticks.
					SimClock.TicksAdvanced += SimClock.ConvertToTicks(daysAway, TimeUnit.Days);
					AlarmManager.FixLoadAlarms(SimClock.CurrentTicks);
					SeasonsManager.AdjustSeasonTimeValues(daysAway);
				}
			}
		}

		public static void OverrideStartTime(DaysOfTheWeek day, float hours24)
		{
			// Set before SetStartTime so that a later ResetStartTime or saved-game Read does not
			// replace this time.
			sOverrideStartTime = true;
			SetStartTime(day, hours24);
		}

		public static void SetStartTime(DaysOfTheWeek day, float hours24)
		{
			SimClock.SetStartTime(day, hours24);
		}

		public static void ResetStartTime()
		{
			if (sOverrideStartTime == false)
			{
				SetStartTime(kInitialDay, kInitialTimeOfDay);
			}
		}

		public static bool TwelveHourClockSetting
		{
			get
			{
				// Eager com callers (ie, creating Arugments on a separate thread) try to call
				// this way too early, so we have to use the options apis, which function just fine
				// at any time.
				if (sSingleton != null)
				{
					return sTwelveHourClock;
				}
				else
				{
					uint value = 0;
					OptionsModel.GetOptionSetting("TwelveHourClock", out value);
					return value != 0;
				}
			}

			set
			{
				// Only the cached value changes and the HUD is told; the stored option is not
				// written here. The HUD is notified only when the value actually differs.
				if (sTwelveHourClock != value)
				{
					sTwelveHourClock = value;

					HudModel hudModel = Responder.Instance.HudModel as HudModel;
					if (hudModel != null)
					{
						hudModel.OnTwelveHourClockSettingChanged();
					}
				}
			}
		}

		public static string GetTextDayOfWeek()
		{
			int dayOfWeek = (int)SimClock.ConvertFromTicks(SimClock.CurrentTicks, TimeUnit.Days);
			// Whole days from tick zero, wrapped with % 7 to index the table.
			return LocalizeString(DaysOfWeek[dayOfWeek % 7]);
		}

		public static string GetDayAsText(DaysOfTheWeek day)
		{
			return LocalizeString(DaysOfWeek[SimClock.DayToInt(day)]);
		}

		public static string GetDayAsTextAbrev(DaysOfTheWeek day)
		{
			return LocalizeString(DaysOfWeekAbbr[SimClock.DayToInt(day)]);
		}

		public static string GetDayAsTextCharacter(DaysOfTheWeek day)
		{
			return LocalizeString(DaysOfWeekCharacter[SimClock.DayToInt(day)]);
		}

		public static string GetTextDayOfWeekAbrev()
		{
			return GetTextDayOfWeekAbrev(SimClock.CurrentTicks);
		}

		public static string GetTextDayOfWeekAbrev(long ticks)
		{
			// The uint cast and % 7 pick the abbreviation: 72000 ticks is about 1.33 days, giving
			// index 1, which is Monday.
			uint dayOfWeek = (uint)SimClock.ConvertFromTicks(ticks, TimeUnit.Days);
			return LocalizeString(DaysOfWeekAbbr[dayOfWeek % 7]);
		}

		public static string GetTimeAsText(long ticks)
		{
			// The constructor installs this as DateAndTime's converter. It fills the localized
			// pattern with the abbreviated weekday and the clock time.
			return LocalizeString("DateAndTimeAsString", GetTextDayOfWeekAbrev(ticks), GetText(SimClock.ConvertFromTicks(ticks, TimeUnit.Hours)));
		}

		public static string GetDisplayText()
		{
			return GetText();
		}

		public static string GetText()
		{
			// Uses the truncated whole hour and minute of the current time.
			return GetText(SimClock.Hours24, SimClock.Minutes60);
		}

		public static string GetText(int hours, int minutes)
		{
			// Formats in 12- or 24-hour style according to TwelveHourClockSetting.
			return EAText.GetTimeString(hours, minutes, -1, TwelveHourClockSetting);
		}

		public static string GetTextRelative(float minutes, bool shortVersion)
		{
			// Rounds up within the largest unit reached: 90 minutes gives 2 hours, 1440 gives 1
			// day and 0.2 gives 1 minute. Singular keys are used only for a count of 1 in the long
			// form; the short form always uses the Short key.
			if (minutes >= (int)SimClock.kSimMinutesInSimDay)
			{
				int days = (int)Math.Ceiling(minutes / SimClock.kSimMinutesInSimDay);
				if (days == 1 && !shortVersion)
				{
					return LocalizeString("RelativeDaysSingular", days);
				}
				return LocalizeString("RelativeDays" + (shortVersion ? "Short" : ""), days);
			}
			if (minutes >= SimClock.kSimMinutesInSimHour)
			{
				int hours = (int)Math.Ceiling(minutes / SimClock.kSimMinutesInSimHour);
				if (hours == 1 && !shortVersion)
				{
					return LocalizeString("RelativeHoursSingular", hours);
				}
				return LocalizeString("RelativeHours" + (shortVersion ? "Short" : ""), hours);
			}
			else
			{
				int minutesCeiling = (int)Math.Ceiling(minutes);
				if (minutesCeiling == 1 && !shortVersion)
				{
					return LocalizeString("RelativeMinutesSingular", minutesCeiling);
				}
				return LocalizeString("RelativeMinutes" + (shortVersion ? "Short" : ""), minutesCeiling);
			}
		}

		public static string GetTextRelativeExact(TimeUnit mostSignificantTimeUnit, float minutes, bool shortVersion)
		{
			string text = "";

			// Floors each part and joins the parts with spaces, wrapping lower units only when a
			// larger unit is allowed; comparisons use TimeUnit's numeric order. With Days and 1500
			// minutes: 1 day, 25 % 24 = 1 hour, 1500 % 60 = 0 minutes. The minutes part is always
			// appended, even when it is 0.
			if (mostSignificantTimeUnit >= TimeUnit.Days && minutes >= (int)SimClock.kSimMinutesInSimDay)
			{
				int days = (int)Math.Floor(minutes / SimClock.kSimMinutesInSimDay);

				if (days == 1 && !shortVersion)
				{
					text += LocalizeString("RelativeDaysSingular", days);
				}
				else
				{
					text += LocalizeString("RelativeDays" + (shortVersion ? "Short" : ""), days);
				}
			}

			if (mostSignificantTimeUnit >= TimeUnit.Hours && minutes >= SimClock.kSimMinutesInSimHour)
			{
				if (text != "")
				{
					text += " ";
				}

				int hours = (int)Math.Floor(minutes / SimClock.kSimMinutesInSimHour);
				// With Hours as the top unit no wrap applies, so 1500 minutes gives 25 hours and 0
				// minutes.
				if (mostSignificantTimeUnit > TimeUnit.Hours)
				{
					hours = hours % (int)SimClock.kHoursInDay;
				}

				if (hours == 1 && !shortVersion)
				{
					text += LocalizeString("RelativeHoursSingular", hours);
				}
				else
				{
					text += LocalizeString("RelativeHours" + (shortVersion ? "Short" : ""), hours);
				}
			}

			if (text != "")
			{
				text += " ";
			}

			int minutesFloor = (int)Math.Floor(minutes);
			if (mostSignificantTimeUnit > TimeUnit.Minutes)
			{
				minutesFloor = minutesFloor % (int)SimClock.kSimMinutesInSimHour;
			}


			if (minutesFloor == 1 && !shortVersion)
			{
				text += LocalizeString("RelativeMinutesSingular", minutesFloor);
			}
			else
			{
				text += LocalizeString("RelativeMinutes" + (shortVersion ? "Short" : ""), minutesFloor);
			}

			return text;
		}

		public static string GetText(float hours)
		{
			// 13.75 hours gives hour 13 and 0.75 × 60 = 45 minutes; fractions of a minute are
			// dropped.
			float num = (hours % SimClock.kHoursInDay);
			int hours24 = (int)num;
			int minutes = (int)((num - hours24) * SimClock.kSimMinutesInSimHour);
			return GetText(hours24, minutes);
		}

		public static string GetTextNearestHalfHour(float hours)
		{
			float num = (hours % SimClock.kHoursInDay);
			int hours24 = (int)num;
			int minutes = (int)((num - hours24) * SimClock.kSimMinutesInSimHour);

			// Minutes from 1 to 30 round up to 30, and 31 to 59 to the next hour, so 13.2 gives
			// 13:30 and 13.75 gives 14:00. An exact hour is kept.
			if (minutes > 0 && minutes <= 30)
			{
				minutes = 30;
			}
			else if (minutes != 0)
			{
				hours24++;
				minutes = 0;
			}

			// Rolls 24 over to 0, as 23.9 hours does.
			if (hours24 == 24)
			{
				hours24 = 0;
			}

			return GetText(hours24, minutes);
		}

		public static void SleepForNSimMinutes(float n)
		{
			// Minutes are truncated to whole ticks, so one sim minute sleeps 37 ticks and anything
			// under 1.6 sim seconds sleeps 0.
			uint ticks = (uint)SimClock.ConvertToTicks(n, TimeUnit.Minutes);
			Simulator.Sleep(ticks);
		}
	}
}
