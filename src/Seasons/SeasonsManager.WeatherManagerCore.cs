/*
 * Holds the temperature tuning, the season-weighted value helpers and the weather manager of the
 * seasons system. The "Temperature" tab becomes per-season min and max curves over four times of
 * day that wrap past midnight, and the "FreezeMeltRate" tab becomes a curve from temperature to
 * rate. SeasonFloat and SeasonCurve blend one value per season by a set of season weights. On each
 * Update, WeatherManager trims and refills its forecast queue and starts a new event when none is
 * running. Forced weather takes precedence over queued weather. It then moves cloudiness toward a
 * target that rises ahead of queued precipitation. The one-shot forced type, duration, intensity
 * and temperature override are set by the ForceRequest methods and cleared when the next event
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using System.IO;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace.Weather;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Seasons
{
    public partial class SeasonsManager : ScriptObject
    {
        private partial class TemperatureManager
        {
            [TunableComment("World temperature below this starts extreme cold effects.")]
            [Tunable]
            protected static float kExtremeColdThreshold = 32f;
            [Tunable]
            [TunableComment("Heat wave cutoff temperature above which it shows up as a heat wave in the UI")]
            protected static float kHeatWaveCutoff = 95f;
            [TunableComment("Cold wave cutoff temperature below which it shows up as a cold wave in the UI")]
            [Tunable]
            protected static float kColdWaveCutoff = 0f;
            [Tunable]
            [TunableComment("Temperature thresholds when heat shimmer shows in the distance. First number is when it starts showing, second is when it's at max strength")]
            protected static float[] kHeatShimmerThresholds = { 80.0f, 100.0f };
            [Tunable]
            [TunableComment("Max,Min distance for heat shimmer. As temperature gets higher, heat shimmer moves closer. Don't make the min distance too close to camera as there's an ugly cutoff.")]
            protected static float[] kHeatShimmerDistances = { 1000.0f, 100.0f };
            [Tunable]
            [TunableComment("Max daily change in temperature variation. Max of 1f.")]
            protected static float kMaxVariationChange = 0.2f;
            [Tunable]
            [TunableComment("Range: positive floats. How much temperature can change per hour. Set to 0 if you want instantaneous change (not recommended).")]
            protected static float kMaximumTempuratureChangePerHour = 10;
            [TunableComment("Range: negative floats. How much heat shimmer distance can drop per hour. Set to 0 if you want instantaneous change (not recommended).")]
            [Tunable]
            protected static float kShimmerDropPerHour = -600.0f;
            [Tunable]
            [TunableComment("Range: positive floats. How much heat shimmer distance can increase per hour when it's still sunny. Set to 0 if you want instantaneous change (not recommended).")]
            protected static float kSunnyShimmerIncreasePerHour = 300.0f;
            [TunableComment("Range: positive floats. How much heat shimmer distance can increase per hour when it isn't sunny (i.e. rain). Set to 0 if you want instantaneous change (not recommended).")]
            [Tunable]
            protected static float kBadWeatherShimmerIncreasePerHour = 1200.0f;

            /// <summary>
            /// times of day when we define temperature min and max, in hours since 12AM
            /// </summary>
            protected static float[] kTimes = { 6, 12, 18, 24 };
            /// <summary>
            /// Each name here is the column prefix for the hour at the same index of kTimes.
            /// ParseTemperatureTab loops over this array and pairs its values with kTimes, so the
            /// two arrays must stay the same length.
            /// </summary>
            protected static string[] kTimeNames = { "Morning", "Noon", "Evening", "Night" };

            /// <summary>
            /// Parses the "Temperature" tab in the seasons tuning
            /// </summary>
            private static void ParseTemperatureTab(XmlDbData xmlData)
            {
                // A null table means the tab is missing. Returning at that point leaves sMinCurve
                // and sMaxCurve as they were, since they are only replaced further down.
                XmlDbTable temperatureTable = GetXmlDbTable(xmlData, "Temperature");
                if (temperatureTable == null)
                {
                    return;
                }

                // Both curves are rebuilt from scratch on every parse. A season that has no valid
                // row keeps a null entry, because the parameterless SeasonVariable constructor
                // leaves every slot at default.
                sMinCurve = new SeasonCurve();
                sMaxCurve = new SeasonCurve();
                foreach (XmlDbRow row in temperatureTable.Rows)
                {
                    List<float> minTemperatures = new List<float>();
                    List<float> maxTemperatures = new List<float>();
                    Season season;

                    // get season column
                    if (!row.TryGetEnum(kColumnSeason, out season, Season.Spring))
                    {
                        GenericParseFieldWarning("Temperature", kColumnSeason, row.GetString(kColumnSeason));
                        continue;
                    }

                    // get min and max for each time
                    for (int i = 0; i < kTimeNames.Length; i++)
                    {
                        // The column name joins the time name with kMinName; for index 1 that is
                        // "Noon" followed by kMinName.
                        string minColumnName = kTimeNames[i] + kMinName;
                        // The default of -1 marks a missing or unreadable cell. Any negative
                        // result, including a real value below zero, logs a warning but is still
                        // added as a point on the curve.
                        float minValue = row.GetFloat(minColumnName, -1.0f);
                        if (minValue < 0)
                        {
                            GenericParseFieldWarning("Temperature", minColumnName, row.GetString(minColumnName));
                        }
                        minTemperatures.Add(minValue);

                        string maxColumnName = kTimeNames[i] + kMaxName;
                        float maxValue = row.GetFloat(maxColumnName, -1.0f);
                        if (maxValue < 0)
                        {
                            GenericParseFieldWarning("Temperature", maxColumnName, row.GetString(maxColumnName));
                        }
                        maxTemperatures.Add(maxValue);
                    }

                    // If several rows name the same season, the later row overwrites the curves of
                    // the earlier one.
                    sMinCurve[season] = CreateTemperatureCurve(kTimes, minTemperatures.ToArray());
                    sMaxCurve[season] = CreateTemperatureCurve(kTimes, maxTemperatures.ToArray());
                }
            }

            /// <summary>
            /// Builds a curve that wraps around midnight by copying each end point one day over.
            /// With hours {6, 12, 18, 24}, MinX is 6 and MaxX is 24. The code adds (30, value at 6)
            /// and (0, value at 24). Hours between midnight and 6 then fall between the night and
            /// morning values instead of off the end of the data.
            /// </summary>
            private static Curve CreateTemperatureCurve(float[] hours, float[] temps)
            {
                Curve curve = new Curve(hours, temps);
                // With a single point, MinX equals MaxX and the copies would add nothing useful,
                // so the wrap is skipped.
                if (hours.Length > 1)
                {
                    float leftX = curve.MinX;
                    float rightX = curve.MaxX;
                    curve.Add(leftX + 24f, curve.Fx(leftX));
                    // rightX was read before the first Add, so the point at 30 added on the line
                    // above doesn't change which end gets copied here.
                    curve.Add(rightX - 24f, curve.Fx(rightX));
                }
                return curve;
            }

            /// <summary>
            /// Fills sFreezeMeltRateCurve with one (temperature, rate) point per row.
            /// float.MinValue serves as the "missing or unreadable" marker for both columns.
            /// </summary>
            private static void ParseFreezeMeltRateTab(XmlDbData xmlData)
            {
                XmlDbTable freezeMeltRateTable = GetXmlDbTable(xmlData, "FreezeMeltRate");
                if (freezeMeltRateTable == null)
                {
                    return;
                }

                // A fresh curve on every parse means points from an earlier parse never mix with
                // the new ones.
                sFreezeMeltRateCurve = new Curve();
                foreach (XmlDbRow row in freezeMeltRateTable.Rows)
                {
                    float temp = row.GetFloat("Temperature", float.MinValue);
                    if (temp == float.MinValue)
                    {
                        GenericParseFieldWarning("FreezeMeltRate", "Temperature", row.GetString("Temperature"));
                        // A row without a temperature is dropped; a row with a temperature but no
                        // rate is also dropped, after its own warning.
                        continue;
                    }
                    float rate = row.GetFloat("FreezeMeltRate", float.MinValue);
                    if (rate == float.MinValue)
                    {
                        GenericParseFieldWarning("FreezeMeltRate", "FreezeMeltRate", row.GetString("FreezeMeltRate"));
                    }
                    else
                    {
                        sFreezeMeltRateCurve.Add(temp, rate);
                    }
                }
            }
        }

        /// <summary>
        /// A snapshot of the clock time and of the hours since the previous update, handed
        /// unchanged down the whole weather update chain.
        /// </summary>
        private struct UpdateData
        {
            public readonly DateAndTime CurrentTime;
            public readonly float HoursElapsed;
            public UpdateData(DateAndTime now, float hoursElapsed) { CurrentTime = now; HoursElapsed = hoursElapsed; }
        }

        /// <summary>
        /// Stores one value per Season enum member in a fixed array. The int indexer reads a slot
        /// directly; the Season indexer first maps the season through GetIndexFromSeason.
        /// </summary>
        [Persistable()]
        private class SeasonVariable<T>
        {
            public SeasonVariable() { }
            /// <summary>
            /// Every slot gets the same defaultValue; when T is a reference type, all seasons share
            /// that one object.
            /// </summary>
            public SeasonVariable(T defaultValue)
            {
                for (int i = 0; i < kLength; ++i)
                {
                    mValues[i] = defaultValue;
                }
            }

            public T this[int seasonIndex]
            {
                get { return mValues[seasonIndex]; }
                set { mValues[seasonIndex] = value; }
            }

            public T this[Season season]
            {
                get
                {
                    int index = GetIndexFromSeason(season);
                    return mValues[index];
                }

                set
                {
                    int index = GetIndexFromSeason(season);
                    mValues[index] = value;
                }
            }

            /// <summary>
            /// The array size is counted from the Season enum itself, so adding an enum member
            /// grows every SeasonVariable.
            /// </summary>
            protected static readonly int kLength = Enum.GetValues(typeof(Season)).Length;
            private T[] mValues = new T[kLength];
        }

        [Persistable(false)]
        private class SeasonFloat : SeasonVariable<float>
        {
            /// <summary>
            /// Returns the weighted sum over all seasons, with weights matched by slot index. For
            /// example, 50 in slot 0 and 80 in slot 1 with weights 0.25 and 0.75 give 12.5 + 60 =
            /// 72.5. The weights are not normalised here, so weights that don't sum to 1 scale the
            /// result.
            /// </summary>
            public float GetValue(SeasonVariable<float> weights)
            {
                float value = 0.0f;
                for (int i = 0; i < kLength; ++i)
                {
                    value += this[i] * weights[i];
                }
                return value;
            }
        }

        [Persistable(false)]
        private class SeasonCurve : SeasonVariable<Curve>
        {
            /// <summary>
            /// Evaluates each season's curve at hourOfDay and sums the results by weight. Every
            /// slot must hold a curve, since each one is called.
            /// </summary>
            public float GetValue(SeasonVariable<float> weights, float hourOfDay)
            {
                float value = 0.0f;
                for (int i = 0; i < kLength; ++i)
                {
                    value += this[i].Fx(hourOfDay) * weights[i];
                }
                return value;
            }

            /// <summary>
            /// The result is the weighted sum of each season's own minimum. This can differ from
            /// the lowest point of the blended curve when the seasons' minima fall at different
            /// hours. GetMaxValue works the same way with MaxY.
            /// </summary>
            public float GetMinValue(SeasonVariable<float> weights)
            {
                float value = 0.0f;
                for (int i = 0; i < kLength; ++i)
                {
                    value += this[i].MinY * weights[i];
                }
                return value;
            }

            public float GetMaxValue(SeasonVariable<float> weights)
            {
                float value = 0.0f;
                for (int i = 0; i < kLength; ++i)
                {
                    value += this[i].MaxY * weights[i];
                }
                return value;
            }
        }

        [Persistable]
        private partial class WeatherManager
        {
            /// <summary>
            /// Tunable Rates
            /// </summary>
            [Tunable, TunableComment("Float. {Min, max} hours between randomizing cloudiness params.")]
            protected static float[] kCloudinessRandomizeInterval = new float[] { 3.0f, 5.0f };
            [TunableComment("Float. {Min, max} rate of changes per hour for cloudiness. 1 is max cloudiness, so a value of .5 will mean going from no clouds to max cloudiness will take at least 2 hours.")]
            [Tunable]
            protected static float[] kCloudinessRateOfChange = new float[] { 0.25f, 1.0f };
            [Tunable]
            [TunableComment("Float, {Min, max} hours before precipitation that clouds start gathering.")]
            protected static float[] kCloudinessPrecipitationLeadTime = new float[] { 1.0f, 3.0f };
            [TunableComment("Float, {Min, max} Less than 1. cloud cover when precipitation starts.")]
            [Tunable]
            protected static float[] kCloudinessLeadAmount = new float[] { 0.2f, 0.5f };
            [Tunable]
            [TunableComment("Float. Sims will try to react to precipitation when it starts. In the event they can't react immediately, the reaction request will timeout in this period. This is only for the initial weather start reaction - weather-specific idles will still be valid throughout the entire weather event.")]
            protected static float kPrecipitationReactionTimeout = 30f;
            [TunableComment("Range: 0-1. The accuracy of check weather prediction. If 0, the weather report will always be wrong, and at 1, it will always be right.")]
            [Tunable]
            protected static float kWeatherPredictionAccuracy = 0.9f;
            [Tunable]
            [TunableComment("Range: Positive float. A random +- modifier applied to min/max temp in check weather, to get some variation. This should not be too large.")]
            protected static float kTemperaturePredictionError = 5f;
            [TunableComment("Range: Positive float. Max amount of cloudiness the target cloudiness can be.")]
            [Tunable]
            protected static float kMaxCloudiness = 3.0f;

            /// <summary>
            /// IsRainbowVisible measures this in minutes from the last ShowRainbow.
            /// </summary>
            protected static float kRainbowDuration = 60f;

            /// <summary>
            /// Null until the first UpdateCurrentWeather; after that it holds the running event, or
            /// the last one until it is replaced.
            /// </summary>
            private WeatherEvent mCurrentEvent;
            /// <summary>
            /// (Weather)0 means nothing is forced. UpdateCurrentWeather uses any other value for
            /// the next event and then resets it.
            /// </summary>
            private Weather mForcedWeather;
            /// <summary>
            /// A value of zero or less makes UpdateCurrentWeather pick a random length from the
            /// profile.
            /// </summary>
            private float mForcedWeatherDuration;
            /// <summary>
            /// Maps each weather type to the last time UpdateLastWeatherTimeStamp was called for
            /// it. It is allocated on first use through Lazy.Set.
            /// </summary>
            private PairedListDictionary<Weather, DateAndTime> mLastWeatherTimeStamp;
            /// <summary>
            /// Weather types turned off by SetWeatherEnabled, managed through the Lazy helpers.
            /// </summary>
            private List<Weather> mDisabledWeather;

            // Cloudiness
            private float mCloudinessTarget;

            /// <summary>
            /// These three values are re-rolled together by RandomizeCloudinessIfNecessary and read
            /// by UpdateCloudiness.
            /// </summary>
            private float mCloudinessRateOfChange;
            private float mCloudinessPrecipitationLeadTime;
            private float mCloudinessLeadAmount;
            [TunableComment("Range: 0-Inf. Threshold for duration a weather event to influence the weather report. See DT#123540")]
            [Tunable]
            protected static float kDurationThresholdToInfluenceWeatherReport = 1f;
            [TunableComment("The minimum WindIntensity at which flags will change to their windy state. (None, Light, Moderate, Heavy)")]
            [Tunable]
            protected static WindIntensity kWindIntensityForWavyFlags = WindIntensity.Moderate;
            private WindIntensity mPreviousWindIntensity = WindIntensity.None;

            /// <summary>
            /// One profile per weather type. SelectNextWeather and UpdateCurrentWeather look event
            /// factories up here by type.
            /// </summary>
            private static PairedListDictionary<Weather, WeatherProfile> sProfiles = null;
            private static void AddProfile(WeatherProfile profile)
            {
                Lazy.Allocate(ref sProfiles);
                // Registering a second profile with the same Type replaces the first.
                sProfiles[profile.Type] = profile;
            }
            static WeatherManager()
            {
                // Runs once before first use of WeatherManager and registers seven profiles. These
                // are the only types SelectNextWeather can choose from and the only ones the
                // forced path can look up.
                AddProfile(SunnyEvent.sProfile);
                AddProfile(RainEvent.sProfile);
                AddProfile(SnowEvent.sProfile);
                AddProfile(FogEvent.sProfile);
                AddProfile(HailEvent.sProfile);
                AddProfile(BewitchingRainEvent.sProfile);
                AddProfile(RevivingSprinkleEvent.sProfile);
            }

            /// <summary>
            /// Gets the type of the current weather event.
            /// </summary>
            /// <returns>Weather type, or (Weather)0 if there is no weather.</returns>
            public Weather CurrentWeather
            {
                // (Weather)0 is the same "no weather" value used for mForcedWeather.
                get { return mCurrentEvent == null ? (Weather)0 : mCurrentEvent.Type; }
            }

            /// <summary>
            /// Returns the weather that will be used for the next weather event, if any.
            /// </summary>
            public Weather ForcedWeather
            {
                get { return mForcedWeather; }
            }

            public float PrecipitationIntensityValue
            {
                get
                {
                    PrecipitationEvent precipitationEvent = mCurrentEvent as PrecipitationEvent;
                    if (precipitationEvent != null)
                    {
                        // Only precipitation events report an intensity; every other event, or no
                        // event, gives -1.
                        return precipitationEvent.IntensityValue;
                    }
                    return -1f;
                }
            }

            /// <summary>
            /// Returns the last time heavy snow was occurring, for Check Weather reporting.
            /// </summary>
            public DateAndTime LastHeavySnowTime
            {
                get { return mLastHeavySnowTime; }
            }

            /// <summary>
            /// Returns the time the current weather event has begin at, for Check Weather reporting.
            /// </summary>
            public DateAndTime CurrentWeatherStartTime
            {
                get 
                {
                    if (mCurrentEvent != null)
                        return mCurrentEvent.StartTime;
                    else
                        return DateAndTime.Invalid;
                }
            }

            /// <summary>
            /// Reads the game options and disables each weather type that the configuration turns
            /// off. Weather not listed stays enabled.
            /// </summary>
            public void OnCreation()
            {
                Responder responder = Responder.Instance;
                OptionsModel optionsModel = responder.OptionsModel as OptionsModel;

                foreach (Weather weather in Enum.GetValues(typeof(Weather)))
                {
                    if (!optionsModel.IsWeatherEnabledInConfig(weather))
                    {
                        SetWeatherEnabled(weather, false);
                    }
                }
            }

            public void OnStartup()
            {}

            public void OnShutdown()
            {}

            /// <summary>
            /// Repeated calls with the same value do nothing, because of the Contains checks.
            /// Disabling the running weather only requests a stop, so the event ends through its
            /// own update. The forced-weather path in UpdateCurrentWeather does not consult this
            /// list.
            /// </summary>
            public void SetWeatherEnabled(Weather weather, bool enable)
            {
                if (enable) //Enable
                {
                    if (Lazy.Contains(mDisabledWeather, weather))
                    {
                        Lazy.Remove(ref mDisabledWeather, weather);
                    }
                }
                else //Disable
                {
                    if (!Lazy.Contains(mDisabledWeather, weather))
                    {
                        Lazy.Add(ref mDisabledWeather, weather);
                        if (CurrentWeather == weather)
                        {
                            mCurrentEvent.RequestStop();
                        }
                    }
                }
            }

            public bool IsWeatherEnabled(Weather weather)
            {
                return !(Lazy.Contains(mDisabledWeather, weather));
            }

            /// <summary>
            /// Update rain/snow/variation rates depending on the time of day and season.
            /// </summary>
            public void Update(UpdateData updateData)
            {
                // Trim weather forecast queue based on time, and flush the weather queue if this is a new day.
                TrimForecastQueue(updateData.CurrentTime);
                // The queue is trimmed and refreshed before the current weather is chosen, so
                // GetNextQueuedWeather reads an up-to-date queue.
                UpdateWeatherQueue(updateData.CurrentTime);

                // Runs before the cloudiness update, so an event started on this tick already
                // shapes the cloud target.
                UpdateCurrentWeather(updateData);

                // update clouds and wind
                UpdateCloudiness(updateData);
                UpdateWindiness(updateData);
            }

            /// <summary>
            /// Starts a new event when there is none or the current one has stopped. Forced weather
            /// is used first, then the head of the queue. It applies any pending intensity or
            /// temperature override and clears those one-shot fields. Whatever event is current
            /// then gets its Update call on every tick, including the tick it starts.
            /// </summary>
            private void UpdateCurrentWeather(UpdateData updateData)
            {
                if (mCurrentEvent == null ||
                    mCurrentEvent.Stopped == true)
                {
                    if ((short)mForcedWeather == 0)
                    {
                        // The queue supplies both the type and the duration through the out
                        // parameter.
                        mForcedWeather = GetNextQueuedWeather(updateData.CurrentTime, out mForcedWeatherDuration);
                    }

                    WeatherProfile weatherToRunProfile = sProfiles[mForcedWeather];
                    WeatherEvent weatherToRun = weatherToRunProfile.CreateEvent();
                    weatherToRun.SetWeatherManager(this);

                    // A zero or negative duration, from a forced request with no hours or from the
                    // queue, is replaced by a random length weighted by the current season.
                    if (mForcedWeatherDuration <= 0)
                    {
                        mForcedWeatherDuration = weatherToRunProfile.GetRandomLength(CurrentSeasonWeights);
                    }

                    // -1 means no intensity was requested. An intensity request for an event that
                    // doesn't implement ICanSetForcedIntensity is dropped without notice.
                    if (mNextWeatherForcedIntensity != (PrecipitationIntensity)(-1))
                    {
                        if (weatherToRun is ICanSetForcedIntensity)
                        {
                            ((ICanSetForcedIntensity)weatherToRun).SetForcedIntensity(mNextWeatherForcedIntensity);
                        }
                    }

                    // PositiveInfinity means no temperature override; like the intensity, it is
                    // applied only if the event supports it.
                    if (mNextWeatherTemperatureOverride != float.PositiveInfinity)
                    {
                        if (weatherToRun is ICanHaveTemperatureOverride)
                        {
                            ((ICanHaveTemperatureOverride)weatherToRun).SetTemperatureOverride(mNextWeatherTemperatureOverride);
                        }
                    }


                    mCurrentEvent = weatherToRun;
                    mCurrentEvent.Start(updateData.CurrentTime, mForcedWeatherDuration);

                    // All one-shot request fields are reset once the event has started, so they
                    // can't leak into the event after this one.
                    mForcedWeather = (Weather)0;
                    mForcedWeatherDuration = 0;
                    mNextWeatherForcedIntensity = (PrecipitationIntensity)(-1);
                    mNextWeatherTemperatureOverride = float.PositiveInfinity;
                }
                mCurrentEvent.Update(updateData);
            }

            private Weather SelectNextWeather(DateAndTime time, SeasonVariable<float> seasonWeights)
            {
                // Passing (Weather)0 as the prohibited type excludes no registered profile.
                return SelectNextWeather(time, seasonWeights, (Weather)0);
            }

            /// <summary>
            /// Builds one weight for every registered profile, using 0 for any type that is
            /// disabled, prohibited or not available at this time. If none qualifies, Clear is
            /// returned without checking whether Clear itself is enabled.
            /// </summary>
            private Weather SelectNextWeather(DateAndTime time, SeasonVariable<float> seasonWeights, Weather prohibitedWeather)
            {
                bool foundWeather = false;
                List<float> weights = new List<float>();
                foreach (WeatherProfile profile in WeatherManager.sProfiles.Values)
                {
                    float weight = 0.0f;
                    if (IsWeatherEnabled(profile.Type) && profile.Type != prohibitedWeather && profile.IsAvailable(time, seasonWeights))
                    {
                        weight = profile.GetWeight(seasonWeights);
                        foundWeather = true;
                    }
                    weights.Add(weight);
                }

                if (!foundWeather)
                {
                    return Weather.Clear;
                }
                else
                {
                    // The weights and the key list both come from sProfiles, so the weight at each
                    // position belongs to the key at the same position.
                    Weather type = RandomUtil.GetWeightedRandomObjectFromList(weights, new List<Weather>(WeatherManager.sProfiles.Keys));
                    return type;
                }
            }

            public void ForceRequestWeather(Weather weather)
            {
                ForceRequestWeather(weather, 0.0f);
            }

            /// <summary>
            /// Only a stop is requested, so the forced weather begins on the first update after the
            /// current event reports Stopped. Hours of 0 leave the length to the profile. The
            /// intensity is reset, but a pending temperature override is left as it is.
            /// </summary>
            public void ForceRequestWeather(Weather weather, float hours)
            {
                if (mCurrentEvent != null)
                {
                    mCurrentEvent.RequestStop();
                }

                mForcedWeather = weather;
                mForcedWeatherDuration = hours;
                mNextWeatherForcedIntensity = (PrecipitationIntensity)(-1);
            }

            public void ForceRequestRainWithIntensity(PrecipitationIntensity intensity, float hours)
            {
                ForceRequestWeather(Weather.Rain, hours);
                // Set after ForceRequestWeather because that call resets the intensity to -1.
                mNextWeatherForcedIntensity = intensity;
            }

            public void ForceRequestSnowWithIntensity(PrecipitationIntensity intensity, float hours)
            {
                ForceRequestWeather(Weather.Snow, hours);
                mNextWeatherForcedIntensity = intensity;
            }

            public void ForceRequestWeatherWithIntensityAndTemperature(Weather weather, PrecipitationIntensity intensity, float hours, float temperature)
            {
                ForceRequestWeather(weather, hours);
                mNextWeatherForcedIntensity = intensity;
                // Both overrides come after ForceRequestWeather for the same reason; they take
                // effect only if the started event supports them.
                mNextWeatherTemperatureOverride = temperature;
            }

            public void DebugSpawnInViewDistantLightning(float distance)
            {
                RainEvent rainEvent = mCurrentEvent as RainEvent;
                if (rainEvent != null)
                {
                    rainEvent.DebugSpawnInViewDistantLightning(distance);
                }
            }

            public void UpdateLastWeatherTimeStamp(Weather weatherType)
            {
                // The stamp uses the live sim clock rather than the time in UpdateData.
                Lazy.Set(ref mLastWeatherTimeStamp, weatherType, SimClock.CurrentTime());
            }

            public DateAndTime GetLastWeatherTimeStampForType(Weather weatherType)
            {
                DateAndTime time = DateAndTime.Invalid;
                // A type that was never stamped yields DateAndTime.Invalid.
                if (Lazy.TryGetValue(mLastWeatherTimeStamp, weatherType, out time))
                {
                    return time;
                }
                else
                {
                    return DateAndTime.Invalid;
                }
            }

            /// <summary>
            /// Returns true only when the running event supports overrides and reports one. The ref
            /// temperature is touched only through HasTemperatureOverride.
            /// </summary>
            public bool CurrentWeatherOverridesTemperature(ref float temperature)
            {
                if (mCurrentEvent != null)
                {
                    ICanHaveTemperatureOverride temperatureOverride = mCurrentEvent as ICanHaveTemperatureOverride;
                    if (temperatureOverride != null)
                    {
                        return temperatureOverride.HasTemperatureOverride(ref temperature);
                    }
                }
                return false;
            }

            public static float[] GetCameraShakeTuningValues()
            {
                // The order is duration first, then intensity.
                float[] values = { RainEvent.kLightningCameraShakeDuration, RainEvent.kLightningCameraShakeIntensity };
                return values;
            }

            /// <summary>
            /// Plays a one-shot rainbow effect at the given world position and records the time for
            /// IsRainbowVisible. It also asks all sims to react, using the same timeout as
            /// precipitation reactions.
            /// </summary>
            private void ShowRainbow(Vector3 worldCenter)
            {
                VisualEffect rainbow = VisualEffect.Create("ep8Rainbow");
                rainbow.SetPosAndOrient(worldCenter, Vector3.UnitX, Vector3.UnitY);
                rainbow.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                mLastRainbowTime = SimClock.CurrentTime();
                Sim.MakeAllSimsReactToRainbow(kPrecipitationReactionTimeout);

            }

            /// <summary>
            /// Has a rainbow been seen in the near past
            /// </summary>
            public bool IsRainbowVisible()
            {
                if (mLastRainbowTime == DateAndTime.Invalid)
                {
                    return false;
                }

                // With kRainbowDuration at 60, a rainbow counts as visible for one sim hour after
                // ShowRainbow.
                return SimClock.ElapsedTime(TimeUnit.Minutes, mLastRainbowTime) < kRainbowDuration;
            }


            /// <summary>
            /// Checks if sims are subject to weather and sheltering
            /// </summary>
            private static void ConsiderCancellingSimInteractions()
            {
                foreach (Lot lot in LotManager.AllLots)
                {
                    List<Sim> sims = lot.GetSims() as List<Sim>;
                    {
                        foreach (Sim sim in sims)
                        {
                            // cancel outdoor soc, FunExit, StressExit interactions if raining
                            if (sim.InWorld && sim.SimDescription.AssignedRole == null && !ServiceSituation.IsSimOnJob(sim)
                                && !sim.IsGhostOrHasGhostBuff
                                && !sim.IsDying()
                                && !IsShelteredFromPrecipitation(sim))
                            {
                                InteractionInstance currentInteraction = sim.InteractionQueue.GetCurrentInteraction();
                                if (currentInteraction != null && currentInteraction.GetPriority().Level <= InteractionPriorityLevel.Autonomous)
                                {
                                    InteractionObjectPair pair = currentInteraction.InteractionObjectPair;
                                    if (pair != null)
                                    {
                                        Tradeoff tradeoff = pair.Tradeoff;
                                        if (tradeoff != null)
                                        {
                                            // this will handle the soc, the FunExit/StressExit needs to be cancelled
                                            if (currentInteraction.IsSocialInteraction || tradeoff.HasFlags(Tradeoff.FlagField.FunExit) || tradeoff.HasFlags(Tradeoff.FlagField.StressExit))
                                            {
                                                sim.AddExitReason(ExitReason.CanceledByScript);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Update the sky cloud coverage and make it rain or snow.
            /// </summary>
            private void UpdateCloudiness(UpdateData updateData)
            {
                RandomizeCloudinessIfNecessary(updateData);

                float cloudinessTarget = 0.0f;
                if (mCurrentEvent != null)
                {
                    IProfileAffectCloudiness profile = mCurrentEvent.GetProfile() as IProfileAffectCloudiness;
                    if (profile != null)
                    {
                        float intensity = profile.GetCloudinessIntensity(mCurrentEvent);
                        cloudinessTarget = mCloudinessLeadAmount + intensity * (1f - mCloudinessLeadAmount);
                    }

                    // A stop request counts as zero hours left, so the lead-in cloud cover for the
                    // next weather applies straight away.
                    float hoursUntilNextEvent = ((!mCurrentEvent.StopRequested) ? SimClock.ElapsedTime(TimeUnit.Hours, updateData.CurrentTime, mCurrentEvent.ExpectedEndTime) : 0f);
                    if (hoursUntilNextEvent < mCloudinessPrecipitationLeadTime)
                    {
                        // Forced weather wins over the queue, matching the choice made by
                        // UpdateCurrentWeather.
                        Weather nextQueuedWeather = mForcedWeather;
                        if ((short)nextQueuedWeather == 0 && mWeatherQueue.Count > 0)
                        {
                            nextQueuedWeather = mWeatherQueue[0].mType;
                        }

                        // test if it is precipitation or not
                        if (nextQueuedWeather != 0 && sProfiles[nextQueuedWeather] is IProfileAffectCloudiness)
                        {
                            float headStartCloudiness;
                            // A negative value means the event is past its expected end, so the
                            // full lead amount is used.
                            if (hoursUntilNextEvent < 0f)
                            {
                                headStartCloudiness = mCloudinessLeadAmount;
                            }
                            else
                            {
                                // This grows linearly over the lead time. With a lead time of 2
                                // hours, 0.5 hours left and a lead amount of 0.3, it gives 0.3 ×
                                // 1.5 / 2 = 0.225.
                                headStartCloudiness = mCloudinessLeadAmount * (mCloudinessPrecipitationLeadTime - hoursUntilNextEvent) / mCloudinessPrecipitationLeadTime;
                            }

                            // The lead-in can only raise the target, never lower it below what the
                            // current event asks for.
                            if (headStartCloudiness > cloudinessTarget)
                            {
                                cloudinessTarget = headStartCloudiness;
                            }
                        }
                    }
                }

                // The rolled rate and the elapsed hours are passed along, so cloud cover follows
                // the target gradually rather than jumping.
                mCloudinessTarget = GetUpdatedValue(mCloudinessTarget, cloudinessTarget, mCloudinessRateOfChange, updateData.HoursElapsed);
                // The stored value is scaled by kMaxCloudiness and clamped. A stored 0.65 becomes
                // 1.95 with the default maximum of 3.
                float cloudiness = MathUtils.Clamp(mCloudinessTarget * kMaxCloudiness, 0.0f, kMaxCloudiness);

                Sims3.SimIFace.Weather.WeatherControl.SetCloudinessTarget(cloudiness);
            }

            /// <summary>
            /// Once mNextCloudinessRandomizeTime has passed, it re-rolls the lead time, rate of
            /// change and lead amount within their tuned ranges. It then schedules the next re-roll
            /// 3 to 5 hours later with the default interval, since the rolled value is added in
            /// TimeUnit.Hours.
            /// </summary>
            private void RandomizeCloudinessIfNecessary(UpdateData updateData)
            {
                bool shouldRandomize = mNextCloudinessRandomizeTime < updateData.CurrentTime;
                if (shouldRandomize)
                {
                    float secondsUntilNext = RandomUtil.GetFloat(kCloudinessRandomizeInterval[0], kCloudinessRandomizeInterval[1]);
                    mNextCloudinessRandomizeTime = SimClock.Add(updateData.CurrentTime, TimeUnit.Hours, secondsUntilNext);

                    mCloudinessPrecipitationLeadTime = RandomUtil.GetFloat(kCloudinessPrecipitationLeadTime[0], kCloudinessPrecipitationLeadTime[1]);
                    mCloudinessRateOfChange = RandomUtil.GetFloat(kCloudinessRateOfChange[0], kCloudinessRateOfChange[1]);
                    mCloudinessLeadAmount = RandomUtil.GetFloat(kCloudinessLeadAmount[0], kCloudinessLeadAmount[1]);
                }
            }
        }
    }
}
