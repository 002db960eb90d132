/*
 * Tracks which season is active and how far it has run, and turns that into blending weights and
 * outdoor temperature. ProgressManager holds the previous, current and next season with a start
 * and expected end time. Each Update either switches to the next enabled season once the end time
 * is reached or adds to progress, then recomputes weights that drive sunrise and sunset offsets.
 * TemperatureManager reads those weights to pick a target between per-season min and max curves
 * and moves the live temperature toward it. It fires freeze/thaw, heat/cold wave, shimmer and
 * freeze-melt events when thresholds are crossed, and caches random daily variation ahead so
 * forecasts and later actual values agree.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.Weather;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Seasons
{
	public partial class SeasonsManager : ScriptObject
	{
		/// <summary>
		/// Until OnCreation or ForceStartSeason runs, the start and expected end times stay Invalid
		/// and all three seasons read Summer.
		/// </summary>
		[Persistable]
		private class ProgressManager
		{
			Season mPreviousSeason = Season.Summer;

			Season mCurrentSeason = Season.Summer;

			Season mNextSeason = Season.Summer;

			/// <summary>
			/// Nonzero for at most three seasons (previous, current, next) and summing to 1;
			/// replaced wholesale by UpdateWeights.
			/// </summary>
			SeasonVariable<float> mSeasonWeights = new SeasonVariable<float>();

			/// <summary>
			/// True once inside the last half-transition window; while set, SetSeasonEnabled and
			/// SetSeasonLength leave the end time alone.
			/// </summary>
			bool mIsEnding = false;

			DateAndTime mStartTime = DateAndTime.Invalid;
			
			DateAndTime mExpectedEndTime = DateAndTime.Invalid;

			/// <summary>
			/// Fraction of the current season elapsed, built by adding hours each tick and reset to
			/// 0 on every switch.
			/// </summary>
			float mProgress;

			SeasonVariable<bool> mSeasonEnabled = new SeasonVariable<bool>( true );

			SeasonVariable<int> mDaysPerSeason = new SeasonVariable<int>( 7 );

			public ProgressManager()
			{
			}

			public void OnCreation(Season initialSeason, DateAndTime startTime)
			{
				// Enable flags and lengths are loaded for every Season value first, because
				// ForceStartSeason needs both GetSeasonLength and GetNextEnabledSeason.
				foreach (Season season in Enum.GetValues(typeof(Season)) )
				{
					mSeasonEnabled[season] = GetSeasonEnabled( season, true );
					mDaysPerSeason[season] = (int)SeasonsManager.GetSeasonLength( season, false, true );
				}
				ForceStartSeason( initialSeason, startTime );
			}

			public Season PreviousSeason
			{
				get { return mPreviousSeason; }
			}

			public Season CurrentSeason
			{
				get { return mCurrentSeason; }
			}

			public Season NextSeason
			{
				get { return mNextSeason; }
			}

			public SeasonVariable<float> SeasonWeights
			{
				get { return mSeasonWeights; }
			}

			public DateAndTime StartTime
			{
				get { return mStartTime; }
			}

			public DateAndTime ExpectedEndTime
			{
				get { return mExpectedEndTime; }
			}

			public float DaysElapsed
			{
				get
				{
					// Net offset is start hour minus kSeasonChangeHour, wrapped into [-1, 23):
					// with a change hour of 8, a start at 8:00 adds 0, a start at 6:00 wraps -1 to
					// 23 and then subtracts 1, adding 22/24 day.
					float hourOffset = mStartTime.Hour + 1f - kSeasonChangeHour;
					if ( hourOffset < 0f )
					{
						hourOffset += 24f;
					}
					hourOffset -= 1f;
					return SimClock.ElapsedTime( TimeUnit.Days, mStartTime ) + hourOffset / 24f;
				}
			}

			public float ExpectedDaysUntilEndOfSeason
			{
				get { return SimClock.ElapsedTime( TimeUnit.Days, SimClock.CurrentTime(), mExpectedEndTime ); }
			}

			public float CurrentSeasonProgress
			{
				get { return mProgress; }
			}

			public void Update(UpdateData updateData)
			{
				// The new season starts at the old expected end rather than the current time, so
				// time overshot by a coarse tick still counts toward the new season; progress is
				// not advanced on that tick.
				if ( updateData.CurrentTime >= mExpectedEndTime )
				{
					GoToNextSeason( mExpectedEndTime );
				}
				else
				{
					UpdateProgress( updateData.HoursElapsed );
				}
				// Weights are refreshed on both branches so a switch is reflected immediately.
				UpdateWeights( updateData.CurrentTime );

				WeatherControl.SetCurrentSeason( CurrentSeason );

				// Sunrise and sunset offsets are blended by season weight: at fall 0.75 and winter
				// 0.25, sunrise offset is 0.5*0.75 + 1.0*0.25 = 0.625 hours.
				float[] result = new float[2];
				for ( int i = 0; i < result.Length; ++i )
				{
					result[i] = kSummerSunriseAndSunsetOffsets[i] * mSeasonWeights[Season.Summer];
					result[i] += kFallSunriseAndSunsetOffsets[i] * mSeasonWeights[Season.Fall];
					result[i] += kWinterSunriseAndSunsetOffsets[i] * mSeasonWeights[Season.Winter];
					result[i] += kSpringSunriseAndSunsetOffsets[i] * mSeasonWeights[Season.Spring];
				}
				WeatherControl.SetSunriseAndSunsetTimeOffsets( result[0], result[1] );
			}

			public void ForceStartSeason(Season season, DateAndTime startTime)
			{
				// Placing the wanted season in next lets GoToNextSeason promote it, so the old
				// current season becomes previous.
				mNextSeason = season;

				GoToNextSeason( startTime );
				UpdateWeights( startTime );

				// The weather queue reset is skipped when either the manager instance or its
				// weather manager is null.
				if ( sInstance != null && sInstance.mWeatherManager != null )
				{
					sInstance.mWeatherManager.ResetWeatherQueue();
				}
			}

			public void AdjustSeasonTimeValues(float numDays)
			{
				// numDays may be negative; the result is snapped to the change hour, so small
				// shifts can vanish: an 8:00 end plus 0.2 days is 12:48, and the snap moves it
				// back to 8:00.
				DateAndTime timeAfterAdjustment = SimClock.Add( mExpectedEndTime, TimeUnit.Days, numDays );
				mExpectedEndTime = ClampTimeToHour( timeAfterAdjustment, kSeasonChangeHour );
			}

			private void GoToNextSeason(DateAndTime startTime)
			{
				mProgress = 0f;
				// Previous must take current before current is overwritten by next.
				mPreviousSeason = mCurrentSeason;
				mCurrentSeason = mNextSeason;
				// The following season is picked from the enable flags at the moment of switching.
				mNextSeason = GetNextEnabledSeason( mCurrentSeason );
				mStartTime = startTime;
				int seasonLength = GetSeasonLength( mCurrentSeason );
				mExpectedEndTime = GetEndTimeForSeason( mStartTime, seasonLength );

				// One transition event is sent, then kSeasonStarted for each sim in the active
				// household; with no active household only the transition event goes out.
				EventTracker.SendEvent( new SeasonTransitionEvent( mCurrentSeason, mPreviousSeason ) );
				if ( Household.ActiveHousehold != null )
				{
					foreach ( Sim sim in Household.ActiveHousehold.Sims )
					{
						EventTracker.SendEvent( EventTypeId.kSeasonStarted, sim );
					}
				}
			}

			private void UpdateProgress(float hoursElapsed)
			{
				// The rate uses the current length each tick, so a mid-season length change alters
				// future speed without changing the accumulated fraction.
				int seasonLength = GetSeasonLength( mCurrentSeason );
				float hoursInSeason = 24 * seasonLength;
				mProgress += hoursElapsed / hoursInSeason;
			}

			private static void GetWeights(
				DateAndTime now,
				DateAndTime start,
				DateAndTime end,
				Season prevSeason,
				Season currSeason,
				Season nextSeason,
				out SeasonVariable<float> seasonWeights,
				out bool seasonIsEnding
				)
			{
				// Half the transition lies on each side of a boundary; the default 2 days gives 1
				// day before and 1 day after.
				float transitionDurationDays = kDaysForSeasonTransition / 2f;

				float daysRemaining = SimClock.ElapsedTime( TimeUnit.Days, now, end );
				float daysElapsed = SimClock.ElapsedTime( TimeUnit.Days, start, now );
				float prevWeight;
				float currWeight;
				float nextWeight;
				// The ending window is tested first, so if a season is shorter than the transition
				// the blend toward the next season wins.
				if ( daysRemaining < transitionDurationDays )
				{
					// Example with 1 transition day: 0.5 days left gives next 0.5*0.5/1 = 0.25 and
					// current 0.75; at the boundary next reaches 0.5, matching the previous weight
					// of 0.5 that starts the new season, so the blend is continuous.
					nextWeight = 0.5f * (transitionDurationDays - daysRemaining) / transitionDurationDays;
					currWeight = 1f - nextWeight;
					prevWeight = 0f;
					seasonIsEnding = true;
				}
				else if ( daysElapsed < transitionDurationDays )
				{
					prevWeight = 0.5f * (transitionDurationDays - daysElapsed) / transitionDurationDays;
					currWeight = 1f - prevWeight;
					nextWeight = 0f;
					seasonIsEnding = false;
				}
				else
				{
					prevWeight = 0f;
					currWeight = 1f;
					nextWeight = 0f;
					seasonIsEnding = false;
				}

				// Weights are added rather than assigned, so when previous, current and next are
				// the same season (only one enabled) all three add into that entry and still total
				// 1.
				seasonWeights = new SeasonVariable<float>( 0f );
				seasonWeights[prevSeason] += prevWeight;
				seasonWeights[currSeason] += currWeight;
				seasonWeights[nextSeason] += nextWeight;
			}

			private void UpdateWeights(DateAndTime now)
			{
				// Writes straight into the weight and ending fields through the out parameters.
				GetWeights( now, StartTime, ExpectedEndTime, PreviousSeason, CurrentSeason, NextSeason, out mSeasonWeights, out mIsEnding );
			}

			public void SetSeasonEnabled(Season season, bool enabled)
			{
				mSeasonEnabled[season] = enabled;
				// Next is recomputed at once so a season disabled while it is next gets skipped.
				mNextSeason = GetNextEnabledSeason( mCurrentSeason );

				// Disabling the current season before it is ending reschedules its end about half
				// a transition from now, snapped to the change hour, with that half-transition as
				// a guaranteed minimum.
				if ( !enabled && season == mCurrentSeason && mIsEnding == false )
				{
					float daysToWait = 0.5f * kDaysForSeasonTransition;
					mExpectedEndTime = GetEndTimeForSeason( SimClock.CurrentTime(), daysToWait, daysToWait );
					EventTracker.SendEvent( EventTypeId.kCurrentSeasonLengthChanged );
				}
			}

			public bool IsSeasonEnabled(Season season)
			{
				return mSeasonEnabled[season];
			}

			public void SetSeasonLength(Season season, int length)
			{
				mDaysPerSeason[season] = length;

				if ( season == CurrentSeason && mIsEnding == false )
				{
					float transitionDays = 0.5f * kDaysForSeasonTransition;
					// With defaults this is max(1, 1) = 1 day.
					float guaranteedMinimumDays = Math.Max( (float)kGuaranteedMinDaysAfterSeasonLengthChange, transitionDays );
					// The unused fraction carries over: length 10 at progress 0.4 leaves 6 days
					// from now; at progress 0.95 the 0.5 days is raised to the 1-day minimum.
					float days = Math.Max( ((float) length * (1f - mProgress)), guaranteedMinimumDays );
					mExpectedEndTime = GetEndTimeForSeason( SimClock.CurrentTime(), days, guaranteedMinimumDays );
					EventTracker.SendEvent( EventTypeId.kCurrentSeasonLengthChanged );
				}
			}

			public int GetSeasonLength(Season season)
			{
				return mDaysPerSeason[season];
			}

			public int GetYearLength()
			{
				int totalDays = 0;
				// Disabled seasons add nothing to the year.
				foreach ( Season season in Enum.GetValues(typeof(Season)) )
				{
					if ( mSeasonEnabled[season] )
					{
						totalDays += mDaysPerSeason[season];
					}
				}
				return totalDays;
			}

			private DateAndTime ClampTimeToHour(DateAndTime time, float hour)
			{
				// Moves to the nearest occurrence of the hour within 12 hours either way: 14:00
				// goes back to 8:00 the same day, while 23:00 gives -15, wrapped to +9, landing at
				// 8:00 next morning.
				float diff = hour - time.Hour;
				if ( diff > 12f )
				{
					diff -= 24f;
				}
				else if ( diff < -12 )
				{
					diff += 24f;
				}

				DateAndTime result = SimClock.Add( time, TimeUnit.Hours, diff );
				return result;
			}

			private DateAndTime GetEndTimeForSeason(DateAndTime now, float remainingDays)
			{
				return GetEndTimeForSeason( now, remainingDays, 0f );
			}

			private DateAndTime GetEndTimeForSeason(DateAndTime now, float remainingDays, float guaranteedMinimumDays)
			{
				// Adds the days, snaps to the change hour, then adds whole days if the snap left
				// less than the guaranteed minimum, keeping the result on the change hour.
				DateAndTime result = SimClock.Add( now, TimeUnit.Days, remainingDays );
				result = ClampTimeToHour( result, kSeasonChangeHour );

				float days = SimClock.ElapsedTime( TimeUnit.Days, now, result );
				// Example: from 20:00 with 0.5 days, 8:00 next day is only 0.5 days away; ceil(1 -
				// 0.5) = 1 pushes it to 8:00 the day after.
				float remainingGuaranteedDays = (float)Math.Ceiling( guaranteedMinimumDays - days );
				if ( remainingGuaranteedDays > 0f )
				{
					result = SimClock.Add( result, TimeUnit.Days, remainingGuaranteedDays );
				}

				return result;
			}

			public Season GetNextEnabledSeason(Season season)
			{
				// Walks the natural order starting after the given season and stops when it comes
				// back around to it.
				for ( Season next = GetNextNaturalSeason( season ); next != season; next = GetNextNaturalSeason( next ) )
				{
					if ( IsSeasonEnabled( next ) == true )
					{
						return next;
					}
				}

				// If no other season is enabled the season repeats itself; if none at all are
				// enabled the natural successor is returned.
				if ( IsSeasonEnabled( season ) == true )
				{
					return season;
				}
				else
				{
					return GetNextNaturalSeason( season );
				}
			}

			private Season GetNextNaturalSeason(Season season)
			{
				switch ( season )
				{
					case Season.Spring:
						return Season.Summer;
					case Season.Summer:
						return Season.Fall;
					case Season.Fall:
						return Season.Winter;
					case Season.Winter:
						return Season.Spring;
					default:
						// Any value outside the four named seasons maps to Summer.
						return Season.Summer;
				}
			}

			/// <summary>
			/// Projects future season boundaries on local copies without changing stored state;
			/// times in the past are treated as now, and the result is always true.
			/// </summary>
			public bool GetSeasonWeightsAtTime(DateAndTime time, out SeasonVariable<float> seasonWeights)
			{
				DateAndTime now = SimClock.CurrentTime();
				if ( time < now )
				{
					time = now;
				}

				Season prevSeason = this.PreviousSeason;
				Season currSeason = this.CurrentSeason;
				Season nextSeason = this.NextSeason;
				DateAndTime startTime = this.StartTime;
				DateAndTime endTime = this.ExpectedEndTime;
				// Steps season by season using today's enable flags and lengths and the same
				// snapped end-time rule, until the window containing the requested time is
				// reached.
				while ( time > endTime )
				{
					prevSeason = currSeason;
					currSeason = nextSeason;
					nextSeason = GetNextEnabledSeason( currSeason );
					startTime = endTime;
					endTime = GetEndTimeForSeason( startTime, this.GetSeasonLength( currSeason ) );
				}

				bool seasonIsEnding;
				GetWeights( time, startTime, endTime, prevSeason, currSeason, nextSeason, out seasonWeights, out seasonIsEnding );
				return true;
			}
		}

		[Persistable]
		private partial class TemperatureManager
		{
			/// <summary>
			/// Leaves every field at its declared default.
			/// </summary>
			private TemperatureManager()
			{
			}

			public TemperatureManager(DateAndTime initialStartTime)
			{
				// The starting variation is random; the first temperature is set straight to its
				// target with no gradual approach.
				mVariationWeight = RandomUtil.GetFloat( 1f );
				mLastVariationUpdateDay = SimClock.ElapsedCalendarDays();

				mTemperature = GetTargetTemperature( initialStartTime, CurrentSeasonWeights );
			}

			/// <summary>
			/// Temperatures are held in Fahrenheit; Celsius is (F - 32) * 5/9, so 50 becomes 10.
			/// </summary>
			private const float kCelciusModifier = 5f / 9f;

			private const float kFahrenheitSubtraction = 32f;

			private const string kCelciusLocString = "Ui/Tooltip/HUD/SimDisplay:CelciusTemp";

			private const string kFahrenheitLocString = "Ui/Tooltip/HUD/SimDisplay:FarenheitTemp";

			public float Temperature
			{
				get { return mTemperature; }
			}

			public float UserSelectedTemperature
			{
				get { return GetUserSelectedTemperature( mTemperature ); }
			}

			public string LocalizedTemperature
			{
				get
				{
					if ( Responder.Instance.OptionsModel.IsCelcius )
					{
						// Adding 0.5 before the integer cast rounds to nearest for non-negative
						// values.
						return Localization.LocalizeString( TemperatureManager.kCelciusLocString, (int)(TempAsCelcius( mTemperature ) + 0.5f) );
					}
					else
					{
						return Localization.LocalizeString( TemperatureManager.kFahrenheitLocString, (int)(mTemperature + 0.5f) );
					}
				}
			}

			public void Update(UpdateData updateData)
			{
				// The previous temperature is kept so each threshold handler can detect a
				// crossing; variation is updated first so the target uses the current day's
				// weight.
				float prevTemp = mTemperature;
				UpdateVariation( updateData );
				UpdateTemperature( updateData );
				CheckForFreezeMeltEvent( updateData );
				UpdateExtremeCold( prevTemp, mTemperature );
				UpdateHeatWave( prevTemp, mTemperature );
				UpdateHeatShimmer( prevTemp, mTemperature, updateData );
			}

			private float GetUserSelectedTemperature(float temp)
			{
				if ( Responder.Instance.OptionsModel.IsCelcius )
				{
					return TempAsCelcius( temp );
				}
				else
				{
					return temp;
				}
			}

			public static float TempAsCelcius(float temp)
			{
				return kCelciusModifier * (temp - kFahrenheitSubtraction);
			}

			private void UpdateTemperature(UpdateData updateData)
			{
				// The debug override and then a temperature-setting weather both replace the
				// gradual approach entirely.
				if ( SeasonsManager.Debug_HasFlags( SeasonsDebugFlag.TemperatureOverride ) )
				{
					mTemperature = sInstance.mDebugTemperature;
					return;
				}

				float tempIfOverridden = 0f;
				if ( sInstance.mWeatherManager != null && sInstance.mWeatherManager.CurrentWeatherOverridesTemperature( ref tempIfOverridden ) )
				{
					mTemperature = tempIfOverridden;
					return;
				}

				// The target comes from the live season weights; GetUpdatedValue receives the
				// per-hour change cap and the hours elapsed.
				float target = GetTargetTemperature( updateData.CurrentTime, SeasonsManager.CurrentSeasonWeights );
				float result = GetUpdatedValue( mTemperature, target, kMaximumTempuratureChangePerHour, updateData.HoursElapsed );
				mTemperature = result;
			}

			private void UpdateExtremeCold(float prevTemp, float currTemp)
			{
				bool prevTempIsCold = IsExtremeCold( prevTemp );
				bool currTempIsCold = IsExtremeCold( currTemp );

				// Only crossings act: OnFreeze once when dropping below the threshold, OnThaw once
				// when rising back; staying on one side does nothing.
				if ( currTempIsCold )
				{
					if ( prevTempIsCold == false )
					{
						IReactToExtremeCold[] freezables = Queries.GetObjects<IReactToExtremeCold>();
						foreach ( IReactToExtremeCold freezable in freezables )
						{
							freezable.OnFreeze();
						}
					}
				}
				else
				{
					if ( prevTempIsCold )
					{
						IReactToExtremeCold[] freezables = Queries.GetObjects<IReactToExtremeCold>();
						foreach ( IReactToExtremeCold freezable in freezables )
						{
							freezable.OnThaw();
						}
					}
				}
			}

			private bool IsExtremeCold(float temp)
			{
				return temp < kExtremeColdThreshold;
			}

			public bool IsExtremeCold()
			{
				return IsExtremeCold( mTemperature );
			}

			private void UpdateHeatShimmer(float prevTemp, float currTemp, UpdateData updateData)
			{
				float heatShimmerIncreasePerHour = kSunnyShimmerIncreasePerHour;
				// The default target sits just past the first shimmer distance, which the final
				// call sends as -1, turning shimmer off.
				float desiredDistance = kHeatShimmerDistances[0] + 1f;
				// Too cold or non-clear weather heads toward off; non-clear weather also switches
				// to the bad-weather rate.
				if ( currTemp < kHeatShimmerThresholds[0] || CurrentWeather != Weather.Clear )
				{
					if ( CurrentWeather != Weather.Clear )
					{
						heatShimmerIncreasePerHour = kBadWeatherShimmerIncreasePerHour;
					}
				}
				else
				{
					// Between the two thresholds the distance is interpolated from temperature; a
					// target smaller than the current distance uses the drop rate.
					desiredDistance = MathHelpers.LinearInterpolate( kHeatShimmerThresholds[0], kHeatShimmerThresholds[1], kHeatShimmerDistances[0], kHeatShimmerDistances[1], currTemp );

					if ( desiredDistance < mLastShimmerDistance )
					{
						heatShimmerIncreasePerHour = kShimmerDropPerHour;
					}
				}

				// A zero rate or the float.MinValue first-run sentinel snaps straight to the
				// target.
				if ( heatShimmerIncreasePerHour == 0f || mLastShimmerDistance == float.MinValue )
				{
					mLastShimmerDistance = desiredDistance;
				}
				else
				{
					float amountToMove = heatShimmerIncreasePerHour * updateData.HoursElapsed;
					// A step larger than the remaining gap lands exactly on the target instead of
					// overshooting.
					if ( Math.Abs( amountToMove ) > Math.Abs( mLastShimmerDistance - desiredDistance ) )
					{
						mLastShimmerDistance = desiredDistance;
					}
					else
					{
						mLastShimmerDistance += amountToMove;
					}
				}

				WeatherControl.SetHeatShimmer( mLastShimmerDistance > kHeatShimmerDistances[0] ? -1f : mLastShimmerDistance );
			}

			private void UpdateHeatWave(float prevTemp, float currTemp)
			{
				// The HUD is told only on crossings: entering the hot or cold band, or returning
				// from either into the normal band, which sends None.
				if ( currTemp > kHeatWaveCutoff )
				{
					if ( prevTemp <= kHeatWaveCutoff )
					{
						HudModel hudModel = Responder.Instance.HudModel as HudModel;
						hudModel.OnTemperatureWaveChanged( SimDisplay.WaveTypes.HeatWave );
					}
				}
				else if ( currTemp < kColdWaveCutoff )
				{
					if ( prevTemp >= kColdWaveCutoff )
					{
						HudModel hudModel = Responder.Instance.HudModel as HudModel;
						hudModel.OnTemperatureWaveChanged( SimDisplay.WaveTypes.ColdWave );
					}
				}
				else
				{
					if ( (prevTemp < kColdWaveCutoff) || (prevTemp > kHeatWaveCutoff) )
					{
						HudModel hudModel = Responder.Instance.HudModel as HudModel;
						hudModel.OnTemperatureWaveChanged( SimDisplay.WaveTypes.None );
					}
				}
			}

			public SimDisplay.WaveTypes GetTemperatureWaveType()
			{
				if ( mTemperature < kColdWaveCutoff )
				{
					return SimDisplay.WaveTypes.ColdWave;
				}
				else if ( mTemperature > kHeatWaveCutoff )
				{
					return SimDisplay.WaveTypes.HeatWave;
				}
				else
				{
					return SimDisplay.WaveTypes.None;
				}
			}

			private void CheckForFreezeMeltEvent(UpdateData updateData)
			{
				// Hours accumulate until at least one has passed; the event then carries the
				// current rate times the whole span, e.g. rate 0.2 over 1.5 hours gives 0.3, and
				// nothing is sent for a zero change.
				mHoursSinceFreezeMeltCheck += updateData.HoursElapsed;
				if (mHoursSinceFreezeMeltCheck < 1f) return;

				float freezeMeltRate = GetCurrentFreezeMeltRate();
				float deltaBucketLevel = freezeMeltRate * mHoursSinceFreezeMeltCheck;
				if ( deltaBucketLevel != 0f )
				{
					EventTracker.SendEvent( new WorldFreezingOrMeltingEvent( deltaBucketLevel ) );
				}
				mHoursSinceFreezeMeltCheck = 0f;
			}

			private float GetFreezeMeltRate(float temperature)
			{
				float freezeMeltRate = sFreezeMeltRateCurve.Fx( temperature );
				return freezeMeltRate;
			}

			public float GetCurrentFreezeMeltRate()
			{
				float freezeMeltRate = GetFreezeMeltRate( mTemperature );
				return freezeMeltRate;
			}

			private void UpdateVariation(UpdateData updateData)
			{
				// Day index is taken from absolute ticks so several days can pass in one tick.
				int newDay = (int)SimClock.ConvertFromTicks( updateData.CurrentTime.Ticks, TimeUnit.Days );
				int daysElapsed = newDay - mLastVariationUpdateDay;
				if ( daysElapsed > 0 )
				{
					// Cached forecasts covering the gap are consumed: with 2 days elapsed and
					// cache [a, b, c], the weight becomes b and c remains, so actual values match
					// what forecasts showed.
					if ( daysElapsed <= Lazy.Count( mFutureVariations ) )
					{
						mVariationWeight = mFutureVariations[daysElapsed - 1];
						mFutureVariations.RemoveRange( 0, daysElapsed );
						Lazy.Deallocate<List<float>, float>( ref mFutureVariations );
					}
					else
					{
						// A cache shorter than the gap supplies its last value, and the remaining
						// days are random-walked from there.
						if ( mFutureVariations != null )
						{
							mVariationWeight = mFutureVariations[mFutureVariations.Count - 1];
							daysElapsed -= mFutureVariations.Count;
							mFutureVariations = null;
						}
						for ( int i = 0; i < daysElapsed; ++i )
						{
							mVariationWeight = GetRandomNextVariationWeight( mVariationWeight );
						}
					}
				}
				mLastVariationUpdateDay = newDay;
			}

			private float GetVariationWeight(DateAndTime time)
			{
				int day = (int)SimClock.ConvertFromTicks( time.Ticks, TimeUnit.Days );
				// Today or earlier returns the current weight; a later day maps to index day -
				// last - 1 in the cache.
				if ( day <= mLastVariationUpdateDay )
				{
					return mVariationWeight;
				}

				int index = day - mLastVariationUpdateDay - 1;
				if ( Lazy.Count( mFutureVariations ) <= index )
				{
					// Missing entries continue the walk from the last cached value, or the current
					// weight when there is no cache.
					float last = (mFutureVariations == null) ? mVariationWeight : mFutureVariations[mFutureVariations.Count - 1];
					Lazy.Allocate( ref mFutureVariations );
					while ( mFutureVariations.Count <= index )
					{
						last = GetRandomNextVariationWeight( last );
						mFutureVariations.Add( last );
					}
				}

				return mFutureVariations[index];
			}

			private float GetRandomNextVariationWeight(float lastVariation)
			{
				// The next step is drawn within plus or minus kMaxVariationChange, shifted to stay
				// inside [0, 1] while keeping its width: from 0.9 with change 0.2, high 1.1
				// becomes 1 and low 0.7 becomes 0.6.
				float high = lastVariation + kMaxVariationChange;
				float low = lastVariation - kMaxVariationChange;
				if ( high > 1f )
				{
					low = Math.Max( 0f, low - (high - 1f) );
					high = 1f;
				}
				else if ( low < 0f )
				{
					high = Math.Min( 1f, high - low );
					low = 0f;
				}
				float result = RandomUtil.GetFloat( low, high );
				return result;
			}

			public float GetTargetTemperature(DateAndTime time, SeasonVariable<float> seasonWeights)
			{
				float hour = time.Hour;
				float min = sMinCurve.GetValue( seasonWeights, hour );
				float max = sMaxCurve.GetValue( seasonWeights, hour );
				float weight = GetVariationWeight( time );
				// Variation 0 gives the blended minimum for that hour, 1 the maximum.
				float result = min + weight * (max - min);
				return result;
			}

			public void GetMinMaxTemperature(DateAndTime time, SeasonVariable<float> weights, out float min, out float max)
			{
				min = float.MaxValue;
				max = float.MinValue;

				float weight = GetVariationWeight( time );

				// Samples the 24 whole hours with a single day's variation; the blend is the same
				// as the target formula rewritten.
				for ( int i = 0; i < 24; ++i )
				{
					float potentialMin = sMinCurve.GetValue( weights, i );
					float potentialMax = sMaxCurve.GetValue( weights, i );
					float potential = (1f - weight) * potentialMin + weight * potentialMax;

					if ( potential < min )
					{
						min = potential;
					}

					if ( potential > max )
					{
						max = potential;
					}
				}
			}

			/// <summary>
			/// Fills the static curves that every TemperatureManager instance reads.
			/// </summary>
			public static void ParseSpreadsheet(XmlDbData xmlData)
			{
				ParseTemperatureTab( xmlData );
				ParseFreezeMeltRateTab( xmlData );
			}

			private const string kTemperatureTable = "Temperature";

			private const string kColumnSeason = "Season";

			private const string kMinName = "Min";

			private const string kMaxName = "Max";

			private const string kFreezeMeltRateTable = "FreezeMeltRate";

			private const string kColumnTemperature = "Temperature";

			private const string kColumnFreezeMeltRate = "FreezeMeltRate";

			private float mTemperature;

			private float mHoursSinceFreezeMeltCheck;

			private float mVariationWeight = 0.5f;

			private float mLastShimmerDistance = float.MinValue;

			private List<float> mFutureVariations;

			private int mLastVariationUpdateDay;

			private static SeasonCurve sMinCurve;

			private static SeasonCurve sMaxCurve;

			private static Utilities.Curve sFreezeMeltRateCurve;
		}

		/// <summary>
		/// Weather types offered to the player.
		/// </summary>
		public static readonly Weather[] sPlayerFacingWeatherTypes = new Weather[]
	{
		Weather.Clear,
		Weather.Rain,
		Weather.Snow,
		Weather.Hail,
		Weather.Thunderstorm
	};

		[Tunable]
		[TunableComment( "Minimum length of enabled season" )]
		public static int kMinSeasonDays = 2;

		[Tunable]
		[TunableComment( "Maximum length of enabled season" )]
		public static int kMaxSeasonDays = 14;

		[Tunable]
		[TunableComment( "Minimum time a season will have upon user changing season length, to give time for gameplay to take care of end-of-season effects" )]
		public static int kGuaranteedMinDaysAfterSeasonLengthChange = 1;

		[Tunable]
		[TunableComment( "Hour of day seasons will switch on" )]
		public static float kSeasonChangeHour = 8f;

		[Tunable]
		[TunableComment( "How many days it takes to transition from one season to another" )]
		private static float kDaysForSeasonTransition = 2f;

		[Tunable]
		[TunableComment( "Hours after startup to show options tutorial" )]
		public static int kHoursUntilTutorial = 2;

		// Seasonal sun start/end time offsets.
		[Tunable]
		[TunableComment( "Summer Sunrise/Sunset hour time offsets." )]
		public static float[] kSummerSunriseAndSunsetOffsets = new float[2] { +0.0f, -0.0f };
		[Tunable]
		[TunableComment( "Fall Sunrise/Sunset hour time offsets." )]
		public static float[] kFallSunriseAndSunsetOffsets = new float[2] { +0.5f, -0.5f };
		[Tunable]
		[TunableComment( "Winter Sunrise/Sunset hour time offsets." )]
		public static float[] kWinterSunriseAndSunsetOffsets = new float[2] { +1.0f, -1.0f };
		[Tunable]
		[TunableComment( "Spring Sunrise/Sunset hour time offsets." )]
		public static float[] kSpringSunriseAndSunsetOffsets = new float[2] { +0.5f, -0.5f };

		[Tunable]
		[TunableComment( "Range: positive floats in sim minutes. Number of minutes between each weather/sim temperature logging." )]
		public static float kSeasonsLoggingFrequency = 30f;

		// Weather/Temperature Autonomy Tunables:
		[Tunable]
		[TunableComment( "Range: 0.0f-Inf. Description: Multiplier applied to all object interaction autonomy scores when it's raining or hailing and the object is outside and not sheltered from precipitation." )]
		public static float kRainHailObjectAutonomyScoringMultiplier = 0.1f;


		/// <summary>
		/// Shared instance read by both nested managers for weather and debug settings.
		/// </summary>
		[PersistableStatic]
		private static SeasonsManager sInstance = null;

		/// <summary>
		/// Starts Invalid.
		/// </summary>
		private static Validity sSeasonsValidForWorld = Validity.Invalid;
	}
}
