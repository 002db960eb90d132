/*
 * Simulates weather for the seasons system. It keeps a week of future weather built from season
 * weights and per-weather tuning profiles, and keeps a per-day forecast that may differ from what
 * will really happen. It also runs the lifecycle of the current weather event and sets wind and
 * flag poles from it. UpdateWeatherQueue adds entries back to back, and for each one it feeds
 * AddCheckWeatherQueue. GetNextQueuedWeather pops the head of the queue, so the queue has to be
 * refilled after it is drained. Precipitation events plan their own intensity changes, ramp down
 * before their expected end and support a slow stop.
 */
namespace Sims3.Gameplay.Seasons
{
	using System.Diagnostics;
	using System;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.EventSystem;
	using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace;
	using Sims3.SimIFace.Enums;
	using Sims3.SimIFace.Weather;
	using Sims3.UI;
	using System.Collections.Generic;

	public partial class SeasonsManager
	{
		private partial class WeatherManager
		{
			/// <summary>
			/// Takes wind from the debug override if it is set, and otherwise from the current
			/// precipitation event. Any other event, or no event, gives zero strength and None.
			/// Flag poles are touched only when the intensity differs from the one recorded on the
			/// previous call.
			/// </summary>
			private void UpdateWindiness(UpdateData updateData)
			{
				float windStrength = 0f;
				WindIntensity wi = WindIntensity.None;

				// Each override intensity maps to a fixed strength. A value not listed in the
				// switch leaves the strength at 0.
				if (Debug_HasFlags(SeasonsDebugFlag.WindIntensityOverride))
				{
					wi = DebugWindIntensity;
					switch (DebugWindIntensity)
					{
						case WindIntensity.None:
							windStrength = 0f;
							break;

						case WindIntensity.Light:
							windStrength = 0.25f;
							break;

						case WindIntensity.Moderate:
							windStrength = 0.5f;
							break;

						case WindIntensity.Heavy:
							windStrength = 1f;
							break;
					}
				}
				else
				{
					// Take wind strength and intensity from the current precipitation weather, if any.
					PrecipitationEvent pe = mCurrentEvent as PrecipitationEvent;
					if (pe != null)
					{
						// GetStrength is the intensity value divided by 2.8, so 1.4 gives 0.5. The
						// cast on the next line maps by underlying number, so the values of
						// WindIntensity and PrecipitationIntensity must line up.
						windStrength = pe.GetStrength();
						// Wind follows the precipitation: light rain brings light wind, and so on.
						wi = (WindIntensity)pe.GetIntensity();
					}
				}

				// We don't want to set the wavy flags on EVERY update, only when the wind intensity changes.
				if (wi != mPreviousWindIntensity)
				{
					// UpdateFlagState scans every flag pole in the world, so it runs only on a
					// change. The previous intensity must be stored afterwards so that the next
					// call compares against it.
					UpdateFlagState(wi);
					mPreviousWindIntensity = wi;
				}

				// Slam windStrength and windIntensity to whatever is indicated by the weather. We don't try to compute a weighted average or anything.
				SeasonsManager.SetWind(windStrength, wi);
			}

			private static void UpdateFlagState(WindIntensity wi)
			{
				// Update flag state based on windIntensity:
				IFlagPole[] flagPoles = Sims3.Gameplay.Queries.GetObjects<IFlagPole>();
				if (flagPoles != null && flagPoles.Length > 0)
				{
					// Compares by enum order, so every intensity at or above
					// kWindIntensityForWavyFlags makes flags wave, and every intensity below it
					// makes them still.
					bool state = (wi >= kWindIntensityForWavyFlags);
					foreach (IFlagPole pole in flagPoles)
					{
						pole.SetWavy(state);
					}
				}
			}

			/// <summary>
			/// Removes and returns the head entry, with its duration set to the hours from now
			/// until its end. An empty queue returns Clear with zero duration and removes nothing.
			/// </summary>
			private Weather GetNextQueuedWeather(DateAndTime now, out float duration)
			{
				if (mWeatherQueue.Count == 0)
				{
					duration = 0f;
					return Weather.Clear;
				}

				FutureWeather fw = mWeatherQueue[0];
				mWeatherQueue.RemoveAt(0);

				// For example, if now is 14:00 and the entry ends at 20:00, the duration is 6
				// hours.
				duration = SimClock.ElapsedTime(TimeUnit.Hours, now, fw.mEndTime);
				return fw.mType;
			}

			/// <summary>
			/// Clears both queues together so the forecast matches the new weather, then rebuilds a
			/// week ahead of the current clock.
			/// </summary>
			public void ResetWeatherQueue()
			{
				mWeatherQueue.Clear();
				mForecastQueue.Clear();
				UpdateWeatherQueue(SimClock.CurrentTime());
			}

			/// <summary>
			/// First drops stale entries from the head. Then it appends entries end to start until
			/// the start time passes one week from now. Every appended entry also adds its span to
			/// the forecast.
			/// </summary>
			private void UpdateWeatherQueue(DateAndTime now)
			{
				// Remove any entries that will end too early.
				float elapsed;
				while (mWeatherQueue.Count > 0)
				{
					// An entry that ends in 1.5 hours but needs at least 2 hours is removed. The
					// loop stops at the first entry with enough time left, so later entries are
					// not checked.
					elapsed = SimClock.ElapsedTime(TimeUnit.Hours, now, mWeatherQueue[0].mEndTime);
					if (elapsed >= mWeatherQueue[0].mMinDuration)
					{
						break;
					}

					mWeatherQueue.RemoveAt(0);
				}

				// If empty, start at the current time, and if not empty, start at the queued end time.
				DateAndTime time;
				if (mWeatherQueue.Count == 0)
				{
					time = now;
				}
				else
				{
					int count = mWeatherQueue.Count;
					// Appending from the last end time keeps the entries contiguous, with no gaps.
					time = mWeatherQueue[count - 1].mEndTime;
				}

				DateAndTime nowPlusOneWeek = SimClock.Add(now, TimeUnit.Days, 7f);

				// Only the start time is compared, so the last entry may end past the one-week
				// mark.
				while (time <= nowPlusOneWeek)
				{
					FutureWeather fw = new FutureWeather();

					SeasonVariable<float> weights;
					// If the season weights are unavailable, the queue stays shorter than a week.
					// The next call resumes from the last end time.
					if (!sInstance.mProgressManager.GetSeasonWeightsAtTime(time, out weights))
					{
						return;
					}

					// Only the very first entry this manager generates is forced to Clear. The
					// flag is then cleared.
					if (mFirstWeatherOfGame)
					{
						fw.mType = Weather.Clear;
						mFirstWeatherOfGame = false;
					}
					else
					{
						fw.mType = SelectNextWeather(time, weights);
					}

					// sProfiles needs a profile for every weather type that SelectNextWeather can
					// return.
					WeatherProfile profile = sProfiles[fw.mType];
					float randomLength = profile.GetRandomLength(weights);

					fw.mEndTime = SimClock.Add(time, TimeUnit.Hours, randomLength);
					// The minimum length stored here is what the trimming loop at the top checks
					// against.
					fw.mMinDuration = profile.GetMinLength(weights);

					mWeatherQueue.Add(fw);

					Weather reportedWeather;
					// With chance kWeatherPredictionAccuracy the report is truthful, except that
					// entries shorter than kDurationThresholdToInfluenceWeatherReport are reported
					// as Clear. Otherwise a separate pick is made, with the real type passed in as
					// an extra argument.
					if (RandomUtil.RandomChance01(kWeatherPredictionAccuracy))
					{
						// We always report on weather that's duration is above a particular threshold.
						// The idea is that short rain or snow shouldn't influence the daily forecast.
						reportedWeather = (randomLength >= kDurationThresholdToInfluenceWeatherReport ? fw.mType : Weather.Clear);
					}
					else
					{
						reportedWeather = SelectNextWeather(time, weights, fw.mType);
					}

					// If it's a precipitation event, calculate the reported intensity too.
					PrecipitationIntensity reportedIntensity = (PrecipitationIntensity)(-1);
					// A cast of -1 means no intensity. For precipitation, the reported intensity
					// is drawn on its own from the profile's weights, independent of the intensity
					// the event will actually roll when it starts.
					PrecipitationEvent.PrecipitationProfile precipitationProfile = sProfiles[reportedWeather] as PrecipitationEvent.PrecipitationProfile;
					if (precipitationProfile != null)
					{
						float[] intensityWeights = precipitationProfile.GetIntensityWeights(weights);
						reportedIntensity = (PrecipitationIntensity)RandomUtil.GetWeightedIndex(intensityWeights);
					}

					AddCheckWeatherQueue(time, fw.mEndTime, reportedWeather, reportedIntensity);
					time = fw.mEndTime;
				}
			}

			/// <summary>
			/// Counts whole days from tick zero and truncates, so 2.75 days gives day 2.
			/// </summary>
			private int ConvertTimeToDay(DateAndTime time)
			{
				int day = (int)SimClock.ConvertFromTicks(time.Ticks, TimeUnit.Days);
				return day;
			}

			/// <summary>
			/// Adds one forecast entry per day the span touches. If a day was already reported, the
			/// last forecast entry is changed only while it is Clear, so non-clear weather replaces
			/// clear weather, and the first non-clear report for a day is the one kept. For
			/// example, a span from day 1.8 to day 3.2 with day 1 already reported may update that
			/// day 1 entry, then appends days 2 and 3.
			/// </summary>
			private void AddCheckWeatherQueue(DateAndTime startTime, DateAndTime endTime, Weather reportedWeather, PrecipitationIntensity reportedIntensity)
			{
				int previousReportedDay = -1;
				if (mForecastQueue.Count > 0)
				{
					previousReportedDay = mForecastQueue[mForecastQueue.Count - 1].mDay;
				}

				DateAndTime currentTime = SimClock.CurrentTime();
				int currentDay = ConvertTimeToDay(currentTime);
				int firstDay = ConvertTimeToDay(startTime);
				int lastDay = ConvertTimeToDay(endTime);
				for (int day = firstDay; day <= lastDay; day++)
				{
					// If we already reported this day, don't add it again. Instead, check if we should override the existing weather report.
					if (day <= previousReportedDay)
					{
						int lastIndex = mForecastQueue.Count - 1;
						// Only override the existing report if it is clear weather.
						if (mForecastQueue[lastIndex].mWeather == Weather.Clear)
						{
							mForecastQueue[lastIndex].mWeather = reportedWeather;
							mForecastQueue[lastIndex].mIntensity = reportedIntensity;
						}
					}
					else
					{
						ForecastInfo info = new ForecastInfo();
						info.mDay = day;
						info.mWeather = reportedWeather;
						info.mIntensity = reportedIntensity;

						SeasonVariable<float> weights;
						// Today and past days are sampled at the current time, and future days at
						// midday (day + 0.5). The success result of GetSeasonWeightsAtTime is
						// ignored here.
						DateAndTime currentTimeIfTaking = (day <= currentDay ? currentTime : new DateAndTime(SimClock.ConvertToTicks(day + 0.5f, TimeUnit.Days)));
						sInstance.mProgressManager.GetSeasonWeightsAtTime(currentTimeIfTaking, out weights);

						sInstance.mTemperatureManager.GetMinMaxTemperature(currentTimeIfTaking, weights, out info.mMinTemp, out info.mMaxTemp);
						// Noise of up to plus or minus kTemperaturePredictionError is added to
						// each bound only when the range is wider than twice the error plus 5.
						// Since each bound moves by at most the error, minimum and maximum stay at
						// least 5 apart and in order. For example, an error of 3 needs a range
						// above 11.
						if ((info.mMaxTemp - info.mMinTemp) > (2 * kTemperaturePredictionError + 5f))
						{
							info.mMinTemp += RandomUtil.GetFloat(-kTemperaturePredictionError, +kTemperaturePredictionError);
							info.mMaxTemp += RandomUtil.GetFloat(-kTemperaturePredictionError, +kTemperaturePredictionError);
						}

						mForecastQueue.Add(info);
					}
				}
			}

			/// <summary>
			/// Drops days before today. It stops at the first entry that is not older, so it relies
			/// on the entries being in day order.
			/// </summary>
			private void TrimForecastQueue(DateAndTime currentTime)
			{
				int currentTimeDay = ConvertTimeToDay(currentTime);
				while (mForecastQueue.Count > 0 && mForecastQueue[0].mDay < currentTimeDay)
				{
					mForecastQueue.RemoveAt(0);
				}
			}

			/// <summary>
			/// Builds one dialog row per forecast entry. The first row is today only if
			/// TrimForecastQueue has already removed past days. Every call sends kCheckedWeather,
			/// and calls from the TV also send kCheckedWeatherOnTv.
			/// </summary>
			public void ShowWeatherForecast(Sim actor, CheckWeatherSource source)
			{
				// Fill the structured data from the data we generated during buffering of future weather.
				List<CheckWeatherDialog.CheckWeatherDayInfo> list = new List<CheckWeatherDialog.CheckWeatherDayInfo>();
				foreach (ForecastInfo info in mForecastQueue)
				{
					// If this is the first day, and we are NOT using a newspaper, we will use the hour bars from the current weather to indicate
					// the state of the current weather.
					WeatherEvent currEvent = null;
					bool appendAvailableTime = false;
					// list.Count is zero only for the first row, so at most one row gets the
					// current event.
					if ((source != CheckWeatherSource.Newspaper) && (list.Count == 0))
					{
						currEvent = mCurrentEvent;
						appendAvailableTime = true;
					}
					list.Add(info.GetCheckWeatherDayInfo(currEvent, appendAvailableTime));
				}

				CheckWeatherDialog.Show(list);
				EventTracker.SendEvent(EventTypeId.kCheckedWeather, actor);

				if (source == CheckWeatherSource.Tv)
				{
					EventTracker.SendEvent(EventTypeId.kCheckedWeatherOnTv, actor);
				}
			}

			/// <summary>
			/// Each registered profile reads its own tab. A profile whose tab or rows fail keeps
			/// whatever values it had before.
			/// </summary>
			public static void ParseSpreadsheet(XmlDbData xmlData)
			{
				foreach (WeatherProfile profile in sProfiles.Values)
				{
					profile.LoadTuning(xmlData);
				}
			}

			/// <summary>
			/// A cast of -1 means no forced intensity for the next weather.
			/// </summary>
			private PrecipitationIntensity mNextWeatherForcedIntensity = (PrecipitationIntensity)(-1);
			private DateAndTime mLastHeavySnowTime = DateAndTime.Invalid;
			/// <summary>
			/// Future weather, ordered by time and contiguous. The head is the entry that
			/// GetNextQueuedWeather hands out next.
			/// </summary>
			private List<FutureWeather> mWeatherQueue = new List<FutureWeather>();
			/// <summary>
			/// PositiveInfinity means no temperature override is pending, the same marker that
			/// HasTemperatureOverride checks.
			/// </summary>
			private float mNextWeatherTemperatureOverride = float.PositiveInfinity;
			private DateAndTime mNextCloudinessRandomizeTime = DateAndTime.Invalid;
			private bool mFirstWeatherOfGame = true;
			private DateAndTime mLastRainbowTime = DateAndTime.Invalid;

			/// <summary>
			/// One entry per day, in increasing day order. AddCheckWeatherQueue appends to it and
			/// TrimForecastQueue removes from its front.
			/// </summary>
			private List<ForecastInfo> mForecastQueue = new List<ForecastInfo>();

			/// <summary>
			/// Tuning for one weather type, read from a tab named after the type followed by
			/// "Tuning", with one row per season. Each value is a SeasonFloat, resolved through the
			/// current season weights at the time it is read.
			/// </summary>
			private abstract class WeatherProfile
			{
				protected const string kColumnSeason = "Season";

				public abstract Weather Type { get; }

				public abstract WeatherEvent CreateEvent();

				private string GetSpreadsheetTabName()
				{
					string tabName = Type.ToString() + "Tuning";
					return tabName;
				}

				/// <summary>
				/// Available only when the target temperature lies within the tuned minimum and
				/// maximum, both ends included.
				/// </summary>
				public bool IsAvailable(DateAndTime time, SeasonVariable<float> weights)
				{
					float targetTemperature = sInstance.mTemperatureManager.GetTargetTemperature(time, weights);
					float minTemperature = mMinTemp.GetValue(weights);
					float maxTemperature = mMaxTemp.GetValue(weights);
					if ((targetTemperature < minTemperature) || (targetTemperature > maxTemperature))
					{
						return false;
					}
					return true;
				}

				public float GetWeight(SeasonVariable<float> weights)
				{
					float weight = mWeight.GetValue(weights);
					return weight;
				}

				public float GetMinLength(SeasonVariable<float> weights)
				{
					float minLength = mMinLength.GetValue(weights);
					return minLength;
				}

				/// <summary>
				/// Uniform between the blended minimum and maximum, so values of 2 and 6 give
				/// between 2 and 6 hours.
				/// </summary>
				public float GetRandomLength(SeasonVariable<float> weights)
				{
					float minLength = mMinLength.GetValue(weights);
					float maxLength = mMaxLength.GetValue(weights);
					float randomLength = RandomUtil.GetFloat(minLength, maxLength);
					return randomLength;
				}

				private const string kWeight = "Weight";
				private SeasonFloat mWeight;
				private const string kMinLength = "MinLength";
				private SeasonFloat mMinLength;
				private const string kMaxLength = "MaxLength";
				private SeasonFloat mMaxLength;
				private const string kMinTemp = "MinTemp";
				private SeasonFloat mMinTemp;
				private const string kMaxTemp = "MaxTemp";
				private SeasonFloat mMaxTemp;

				protected Array GetSeasonEnums()
				{
					return Enum.GetValues(typeof(Season));
				}

				/// <summary>
				/// Keys each row by its Season column, and a later duplicate row for the same
				/// season replaces an earlier one. A single row that cannot be parsed warns and
				/// returns null, so LoadTuning skips the whole tab.
				/// </summary>
				protected PairedListDictionary<Season, XmlDbRow> GetSeasonRowMap(XmlDbTable xmlTable, string seasonColumnName)
				{
					PairedListDictionary<Season, XmlDbRow> map = new PairedListDictionary<Season, XmlDbRow>();
					foreach (XmlDbRow row in xmlTable.Rows)
					{
						Season season;
						if (!row.TryGetEnum(seasonColumnName, out season, (Season)1))
						{
							GenericParseFieldWarning(GetSpreadsheetTabName(), kColumnSeason, row.GetString(seasonColumnName));
							return null;
						}
						map[season] = row;
					}
					return map;
				}

				/// <summary>
				/// A missing or invalid cell is read as float.MinValue. It raises a warning and
				/// that value is kept in the result.
				/// </summary>
				protected SeasonFloat GetSeasonFloatFromMap(PairedListDictionary<Season, XmlDbRow> seasonRowMap, string columnName)
				{
					SeasonFloat seasonFloat = new SeasonFloat();
					foreach (Season season in GetSeasonEnums())
					{
						XmlDbRow row = seasonRowMap[season];
						seasonFloat[season] = row.GetFloat(columnName, float.MinValue);
						if (seasonFloat[season] == float.MinValue)
						{
							GenericParseFieldWarning(GetSpreadsheetTabName(), columnName, row.GetString(columnName));
						}
					}
					return seasonFloat;
				}

				/// <summary>
				/// Turns each season's comma-separated list into an array indexed by position, and
				/// fills shorter, empty or failed lists with defaultValue. For example, spring
				/// "1,2" and winter "3,4,5" with default 0 give three entries, and entry 2 holds
				/// spring 0 and winter 5. If every season fails, the array is empty.
				/// </summary>
				protected SeasonFloat[] GetSeasonFloatArrayFromMap(PairedListDictionary<Season, XmlDbRow> seasonRowMap, string columnName, float defaultValue)
				{
					// Read all the comma-separated values from the file
					Dictionary<Season, List<float>> valuePerSeason = new Dictionary<Season, List<float>>();
					int maxValues = 0;
					foreach (Season season in GetSeasonEnums())
					{
						XmlDbRow row = seasonRowMap[season];
						string valueList = row.GetString(columnName);

						// If the column is empty, warn the designers and continue with the default values
						if (string.IsNullOrEmpty(valueList))
						{
							GenericParseFieldWarning(GetSpreadsheetTabName(), columnName, row.GetString(columnName));
						}
						else
						{
							List<float> values;
							if (!ParserFunctions.ParseCommaSeperatedFloat(valueList, out values))
							{
								GenericParseFieldWarning(GetSpreadsheetTabName(), columnName, row.GetString(columnName));
							}
							else
							{
								valuePerSeason[season] = values;
								maxValues = Math.Max(maxValues, values.Count);
							}
						}
					}

					// Distribute the comma-separated values to the seasons.
					// Note that we do not know the number of comma-separated values upfront. For example, maybe
					// spring has only 3 entries, while winter has 5 entries.
					SeasonFloat[] valueArray = new SeasonFloat[maxValues];
					for (int i = 0; i < maxValues; i++)
					{
						SeasonFloat seasonFloat = new SeasonFloat();
						foreach (Season season in GetSeasonEnums())
						{
							List<float> valuesOfCurrentSeason;
							if (valuePerSeason.TryGetValue(season, out valuesOfCurrentSeason) && i < valuesOfCurrentSeason.Count)
							{
								seasonFloat[season] = valuesOfCurrentSeason[i];
							}
							else
							{
								// Use the default value for the current index. This is useful for example during spring and fall, 
								// where the season is much shorter than the other seasons, and we set the default weight to zero.
								seasonFloat[season] = defaultValue;
							}
						}
						valueArray[i] = seasonFloat;
					}
					return valueArray;
				}

				/// <summary>
				/// The table lookup, then the row map, then the columns. A null at either step
				/// aborts before any field is assigned.
				/// </summary>
				public void LoadTuning(XmlDbData xmlData)
				{
					string tabName = GetSpreadsheetTabName();
					XmlDbTable xmlTable = GetXmlDbTable(xmlData, tabName);
					if (xmlTable == null)
					{
						return;
					}
					PairedListDictionary<Season, XmlDbRow> seasonRowMap = GetSeasonRowMap(xmlTable, kColumnSeason);
					if (seasonRowMap == null)
					{
						return;
					}
					LoadTabColumns(seasonRowMap);
				}

				/// <summary>
				/// Virtual so that derived profiles can read extra columns from the same season row
				/// map.
				/// </summary>
				protected virtual void LoadTabColumns(PairedListDictionary<Season, XmlDbRow> seasonRowMap)
				{
					mWeight = GetSeasonFloatFromMap(seasonRowMap, kWeight);
					mMinLength = GetSeasonFloatFromMap(seasonRowMap, kMinLength);
					mMaxLength = GetSeasonFloatFromMap(seasonRowMap, kMaxLength);
					mMinTemp = GetSeasonFloatFromMap(seasonRowMap, kMinTemp);
					mMaxTemp = GetSeasonFloatFromMap(seasonRowMap, kMaxTemp);
				}

				/// <summary>
				/// Because of the Conditional attribute, calls to this method are left out unless
				/// EA_TRACE_ENABLED is defined.
				/// </summary>
				[Conditional("EA_TRACE_ENABLED")]
				protected virtual void ValidateSpreadsheetTuning()
				{
					foreach (Season season in GetSeasonEnums())
					{
					}
				}
			}

			/// <summary>
			/// Lifecycle of one weather occurrence. SetWeatherManager must come before Stop, which
			/// reports to the manager. Start fixes the expected end, calls OnStart and raises
			/// kWeatherStarted. Update drives OnUpdate until Stop, which calls OnStop, stamps the
			/// time on the manager and raises kWeatherStopped.
			/// </summary>
			[Persistable]
			private abstract class WeatherEvent
			{
				public abstract Weather Type { get; }

				protected WeatherManager Manager
				{
					get
					{
						return mManager;
					}
				}

				public bool Stopped
				{
					get
					{
						return mStopped;
					}
				}

				public bool StopRequested
				{
					get
					{
						return mStopRequested;
					}
				}

				public DateAndTime StartTime
				{
					get
					{
						return mStartTime;
					}
				}

				public DateAndTime ExpectedEndTime
				{
					get
					{
						return mExpectedEndTime;
					}
				}

				public void SetWeatherManager(WeatherManager wm)
				{
					mManager = wm;
				}

				public WeatherProfile GetProfile()
				{
					return sProfiles[Type];
				}

				public void Start(DateAndTime startTime, float hours)
				{
					mStartTime = startTime;
					mExpectedEndTime = SimClock.Add(startTime, TimeUnit.Hours, hours);
					mStopped = false;
					mStopRequested = false;

					OnStart();

					EventTracker.SendEvent(new Sims3.Gameplay.EventSystem.WeatherEvent(EventTypeId.kWeatherStarted, Type));
				}

				public void RequestStop()
				{
					mStopRequested = true;
				}

				protected void Stop()
				{
					mStopped = true;
					OnStop();
					mManager.UpdateLastWeatherTimeStamp(Type);

					EventTracker.SendEvent(new Sims3.Gameplay.EventSystem.WeatherEvent(EventTypeId.kWeatherStopped, Type));
				}

				/// <summary>
				/// Past the expected end, the event stops at once unless a slow-stop event has been
				/// asked to stop, in which case it keeps updating so it can fade out. A requested
				/// stop on an event that needs no slow stop ends it immediately.
				/// </summary>
				public void Update(UpdateData updateData)
				{
					// First check if the weather already stopped.
					if (Stopped)
					{
						return;
					}

					// Check if the weather event default duration expired.
					if ((updateData.CurrentTime >= mExpectedEndTime) && !(StopRequested && WeatherRequiresSlowStop))
					{
						Stop();
						return;
					}

					// If a slow stop was not requested, we can stop.
					if (StopRequested && !WeatherRequiresSlowStop)
					{
						Stop();
						return;
					}

					// Update with the appropriate fidelity.
					OnUpdate(updateData);
				}

				protected float GetElapsedTimeSinceEventStart(TimeUnit unit, DateAndTime time)
				{
					float elapsedTime = SimClock.ElapsedTime(unit, StartTime, time);
					return elapsedTime;
				}

				protected float GetExpectedDuration(TimeUnit unit)
				{
					float elapsedTime = SimClock.ElapsedTime(unit, StartTime, ExpectedEndTime);
					return elapsedTime;
				}

				protected virtual void OnStart()
				{
				}

				protected virtual void OnStop()
				{
				}

				protected virtual void OnUpdate(UpdateData updateData)
				{
				}

				protected virtual bool WeatherRequiresSlowStop
				{
					get
					{
						return false;
					}
				}

				private DateAndTime mStartTime = DateAndTime.Invalid;
				private DateAndTime mExpectedEndTime = DateAndTime.Invalid;
				private bool mStopped = false;
				private bool mStopRequested = false;
				private WeatherManager mManager;
			}

			private abstract partial class PrecipitationEvent : WeatherEvent, ICanSetForcedIntensity, ICanHaveTemperatureOverride
			{
				/// <summary>
				/// The wave is 0.5 + 0.3 * sin(hours elapsed), so it swings between 0.2 and 0.8 and
				/// repeats every 2π hours. It is added to the numeric target intensity, so target 2
				/// at hour 0 gives 2.5.
				/// </summary>
				private const float kIntensityBaseOffset = 0.5f;
				private const float kIntensityAmplitude = 0.3f;
				private const float kIntensityPeriod = 1f;

				protected abstract PrecipitationType PrecipitationType { get; }

				public float IntensityValue
				{
					get
					{
						return mIntensityValue;
					}
				}

				public void SetForcedIntensity(PrecipitationIntensity intensity)
				{
					mForcedIntensity = intensity;
				}

				public float GetStrength()
				{
					float strength = mIntensityValue / 2.8f;
					return strength;
				}

				public PrecipitationIntensity GetIntensity()
				{
					// Truncates toward zero, then clamps to the range from None to High, so 2.6
					// gives 2.
					int value = (int)mIntensityValue;
					value = MathUtils.Clamp(value, (int)PrecipitationIntensity.None, (int)PrecipitationIntensity.High);
					PrecipitationIntensity intensity = (PrecipitationIntensity)value;
					return intensity;
				}

				protected PrecipitationProfile GetPrecipitationProfile()
				{
					return GetProfile() as PrecipitationProfile;
				}

				/// <summary>
				/// Starts the visuals at zero. A forced intensity uses the fastest rate, plans no
				/// changes, and starts the ramp-down target divided by rate hours before the end,
				/// so target 2 at rate 1 starts it 2 hours early.
				/// </summary>
				protected override void OnStart()
				{
					WeatherControl.SetPrecipitation(PrecipitationType, 0f, PrecipitationIntensity.None);

					if (mForcedIntensity != (PrecipitationIntensity) (-1))
					{
						mTargetIntensity = mForcedIntensity;
						mTransitionRate = GetMaxTransitionRate();
						mRampDownTime = SimClock.Subtract(ExpectedEndTime, TimeUnit.Hours, (int)mTargetIntensity / mTransitionRate);
					}
					else
					{
						PrecipitationProfile profile = GetPrecipitationProfile();
						// The number of changes is a weighted random index. Each change time is
						// uniform between MinIntensityDuration and the duration minus
						// MinIntensityDuration.
						int changes = RandomUtil.GetWeightedIndex(profile.IntensityChangeWeights);
						float durationHours = GetExpectedDuration(TimeUnit.Hours);
						List<float> changeTimes = new List<float>();
						for (int i = 0; i < changes; i++)
						{
							float rnd = RandomUtil.GetFloat(profile.MinIntensityDuration, durationHours - profile.MinIntensityDuration);
							changeTimes.Add(rnd);
						}
						changeTimes.Sort();

						// Walks backwards from the end and drops any change that falls closer than
						// MinIntensityDuration to the next kept change, or to the end. With
						// duration 10, minimum 2 and changes at 3, 4 and 9, the change at 9 is
						// dropped (1 hour to the end), 4 is kept, and 3 is dropped (1 hour to 4).
						float offsetTime = durationHours;
						for (int i = changeTimes.Count - 1; i >= 0; i--)
						{
							if ((offsetTime - changeTimes[i]) < profile.MinIntensityDuration)
							{
								changeTimes.RemoveAt(i);
							}
							else
							{
								offsetTime = changeTimes[i];
							}
						}

						mIntensityChangeTimes = new Queue<DateAndTime>();
						foreach (float hours in changeTimes)
						{
							float h = (float)hours;
							DateAndTime t = SimClock.Add(StartTime, TimeUnit.Hours, h);
							mIntensityChangeTimes.Enqueue(t);
						}

						mTargetIntensity = GetRandomIntensity();
						mTransitionRate = GetRandomTransitionRate();
						// The ramp-down starts one random transition time before the expected end.
						mRampDownTime = SimClock.Subtract(ExpectedEndTime, TimeUnit.Hours, GetRandomTransitionTime());
					}
				}

				protected override void OnStop()
				{
					WeatherControl.ClearPrecipitation();
					WeatherControl.SetFogStrength(0f, 0f);
				}

				/// <summary>
				/// Checks in priority order: a slow stop, then the ramp-down time, then the next
				/// planned change. Each branch sets its target only once. The ramp-down rate brings
				/// the current value to zero at the expected end, so a value of 1.5 with 3 hours
				/// left gives 0.5 per hour.
				/// </summary>
				protected override void OnUpdate(UpdateData updateData)
				{
					// Check if we were requested to do a slow stop.
					if (StopRequested)
					{
						if (!mIsSlowStopping)
						{
							mIsRampingDown = true;
							mIsSlowStopping = true;
							mTargetIntensity = PrecipitationIntensity.None;
							mTransitionRate = GetMaxTransitionRate();
						}
					}
					else if (updateData.CurrentTime >= mRampDownTime)
					{
						if (!mIsRampingDown)
						{
							mIsRampingDown = true;
							mTargetIntensity = PrecipitationIntensity.None;
							float elapsedTime = SimClock.ElapsedTime(TimeUnit.Hours, mRampDownTime, ExpectedEndTime);
							mTransitionRate = mIntensityValue / elapsedTime;
						}
					}
					else if ((mIntensityChangeTimes != null) && (mIntensityChangeTimes.Count > 0) && (updateData.CurrentTime >= mIntensityChangeTimes.Peek()))
					{
						mTargetIntensity = GetRandomIntensity();
						mTransitionRate = GetRandomTransitionRate();
						mIntensityChangeTimes.Dequeue();
					}

					float targetIntensity = GetTargetIntensityValue(updateData);
					mIntensityValue = GetUpdatedValue(mIntensityValue, targetIntensity, mTransitionRate, updateData.HoursElapsed);
					float strength = GetStrength();
					WeatherControl.SetPrecipitation(PrecipitationType, strength, GetIntensity());
					WeatherControl.SetFogStrength(strength, 0f);

					// In case we're stopping, and when we're supposed to be finished anyways (the intensity is zero), we can finally call Stop().
					if (StopRequested && (mIntensityValue <= 0f))
					{
						Stop();
					}
				}

				protected override bool WeatherRequiresSlowStop
				{
					get
					{
						return true;
					}
				}

				/// <summary>
				/// For example, a transition time of 4 hours gives a rate of 0.5 per hour. A time
				/// of zero or less gives a rate of 0.
				/// </summary>
				private float GetRandomTransitionRate()
				{
					float transitionTime = GetRandomTransitionTime();
					if (transitionTime <= 0f)
					{
						return 0f;
					}
					return 2f / transitionTime;
				}

				private float GetRandomTransitionTime()
				{
					PrecipitationProfile profile = GetPrecipitationProfile();
					float transitionTime = RandomUtil.GetFloat(profile.MinTransitionTime, profile.MaxTransitionTime);
					return transitionTime;
				}

				/// <summary>
				/// Uses the minimum transition time, which gives the fastest allowed rate.
				/// </summary>
				private float GetMaxTransitionRate()
				{
					PrecipitationProfile profile = GetPrecipitationProfile();
					if (profile.MinTransitionTime <= 0f)
					{
						return 0f;
					}
					return 2f / profile.MinTransitionTime;
				}

				private float GetTargetIntensityValue(UpdateData updateData)
				{
					// While ramping down, the target is a flat 0 with no wave added.
					if (mIsRampingDown)
					{
						return 0f;
					}

					float elapsedTime = GetElapsedTimeSinceEventStart(TimeUnit.Hours, updateData.CurrentTime);
					float wave = kIntensityBaseOffset + kIntensityAmplitude * (float)Math.Sin(kIntensityPeriod * elapsedTime);
					float targetValue = (int)mTargetIntensity + wave;
					return targetValue;
				}

				private PrecipitationIntensity GetRandomIntensity()
				{
					PrecipitationProfile profile = GetPrecipitationProfile();
					PrecipitationIntensity intensity = (PrecipitationIntensity)RandomUtil.GetWeightedIndex(profile.IntensityWeights);
					return intensity;
				}

				/// <summary>
				/// The continuous intensity, from which both GetStrength and GetIntensity are
				/// derived.
				/// </summary>
				private float mIntensityValue = 0f;
				private PrecipitationIntensity mTargetIntensity = PrecipitationIntensity.None;
				private float mTransitionRate = 0f;
				/// <summary>
				/// Stays null when the intensity is forced, so the planned-change branch in
				/// OnUpdate is skipped.
				/// </summary>
				private Queue<DateAndTime> mIntensityChangeTimes = null;
				/// <summary>
				/// Once set, this flag is never cleared in this code, so the event keeps heading to
				/// zero until it stops.
				/// </summary>
				private bool mIsRampingDown = false;
				private bool mIsSlowStopping = false;

				public void SetTemperatureOverride(float temperatureOverride)
				{
					mTemperatureOverride = temperatureOverride;
				}

				/// <summary>
				/// Writes to the ref argument only when an override is present. PositiveInfinity
				/// means none, and in that case the caller's value is left unchanged.
				/// </summary>
				public bool HasTemperatureOverride(ref float temperatureOverride)
				{
					if (mTemperatureOverride != float.PositiveInfinity)
					{
						temperatureOverride = mTemperatureOverride;
						return true;
					}
					return false;
				}
			}
		}
	}
}
