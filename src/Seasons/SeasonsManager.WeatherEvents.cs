/*
 * Drives the seasonal visuals that change gradually over sim time. The ramping weather events
 * (fog, hail, magical rain, flower sprinkle) each work out at start when to begin fading out, then
 * on every update move their intensity toward a target and push it to WeatherControl, stopping
 * only once a requested stop has faded them to zero. ForecastInfo turns one stored forecast day
 * into the check-weather dialog's text, temperatures and icon, and on the current day it swaps in
 * the live weather. TreeManager maps season progress to a looping leaf track position that only
 * moves forward, derives the colour and leaf sliders from it, and drops or decays ground leaves on
 * randomized per-lot and world timers. TerrainCoverManager.Update runs its wet, snow, frost, pond
 * and puddle steps in a fixed order each tick.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Telemetry;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.Weather;
using Sims3.UI;
using Sims3.UI.Store;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Seasons;

public partial class SeasonsManager : ScriptObject
{
	private partial class WeatherManager
	{
		/// <summary>
		/// Intensity rises toward HighestIntensity, then falls back to 0 from TransitionTime hours
		/// before ExpectedEndTime, or as soon as a stop is requested, whichever comes first.
		/// </summary>
		private abstract class RampingWeatherEvent : WeatherEvent
		{
			/// <summary>
			/// Latches once set and is never cleared here, so a fading event never climbs back up.
			/// </summary>
			private bool mIsRampingDown;

			/// <summary>
			/// Stays Invalid until OnStart computes it, so ExpectedEndTime must already be set when
			/// the event starts.
			/// </summary>
			private DateAndTime mRampDownTime = DateAndTime.Invalid;

			private float mIntensityValue;

			protected abstract float HighestIntensity { get; }

			protected abstract float TransitionTime { get; }

			protected float IntensityValue => mIntensityValue;

			protected override bool WeatherRequiresSlowStop => true;

			protected abstract void UpdateWeatherIntensity(float intensity);

			protected override void OnStart()
			{
				// Example: an ExpectedEndTime of 18:00 with a TransitionTime of 0.5 gives 17:30,
				// so a full-strength event reaches zero at about its end time.
				mRampDownTime = SimClock.Subtract(ExpectedEndTime, TimeUnit.Hours, TransitionTime);
				base.OnStart();
			}

			protected override void OnUpdate(UpdateData updateData)
			{
				// Either a stop request or passing the ramp-down time switches the target to zero.
				if (StopRequested || updateData.CurrentTime >= mRampDownTime)
				{
					if (!mIsRampingDown)
					{
						mIsRampingDown = true;
					}
				}
				// Target intensity: 0 while fading out, the peak otherwise.
				float from = (mIsRampingDown ? 0f : HighestIntensity);
				// Change per sim hour, passed with the elapsed hours so a full swing takes
				// TransitionTime hours; for example a peak of 1 over 0.25 hours gives 4 per hour.
				float rate = HighestIntensity / TransitionTime;
				mIntensityValue = SeasonsManager.GetUpdatedValue(mIntensityValue, from, rate, updateData.HoursElapsed);
				UpdateWeatherIntensity(mIntensityValue);
				// Passing the ramp-down time alone never ends the event; only a requested stop
				// that has faded to zero calls Stop, which fits WeatherRequiresSlowStop.
				if (StopRequested && mIntensityValue <= 0f)
				{
					Stop();
				}
			}
		}

		private class FogEvent : RampingWeatherEvent, ICanSetForcedIntensity, ICanHaveTemperatureOverride
		{
			public class Profile : WeatherProfile
			{
				public override Weather Type => Weather.Fog;

				public override WeatherEvent CreateEvent()
				{
					return new FogEvent();
				}
			}

			[Tunable]
			[TunableComment("Positive float arrays (length 4). fog strength based on intensity. index 0 = Intensity None (default), index 1 = Light, Index 2 = Medium, Index 3 = Heavy")]
			private static float[] kFogStrengthToIntensityMapping = new float[4] { 1f, 2f, 3f, 4f };

			[Tunable]
			[TunableComment("Range: positive floats in sim hours. The amount of time it takes to go from no fog to thick fog. Also amount of time it takes to go from thick fog to no fog")]
			private static float kFogEventTransitionTime = 0.5f;

			private float mPeakFogStrength;

			/// <summary>
			/// One below None marks "no forced intensity"; OnStart adds 1, so this sentinel selects
			/// index 0 of the strength table.
			/// </summary>
			private PrecipitationIntensity mForcedIntensity = PrecipitationIntensity.None - 1;

			/// <summary>
			/// Positive infinity means no override is set; HasTemperatureOverride reports false for
			/// it.
			/// </summary>
			private float mTemperatureOverride = float.PositiveInfinity;

			public static Profile sProfile = new Profile();

			public override Weather Type => Weather.Fog;

			protected override float HighestIntensity => mPeakFogStrength;

			protected override float TransitionTime => kFogEventTransitionTime;

			protected override void OnStart()
			{
				// Index is forced intensity plus one, so the default sentinel reads entry 0 and,
				// per the tunable comment, Light, Medium and Heavy read entries 1 to 3.
				int num = (int)(mForcedIntensity + 1);
				// The peak must be fixed before updates begin, because OnUpdate reads it through
				// HighestIntensity as both target and rate.
				mPeakFogStrength = kFogStrengthToIntensityMapping[num];
				base.OnStart();
			}

			protected override void OnStop()
			{
				base.OnStop();
				// Fog is reset after the base stop so nothing is left over once the event ends.
				WeatherControl.SetFogStrength(0f, 0f);
			}

			public void SetForcedIntensity(PrecipitationIntensity intensity)
			{
				mForcedIntensity = intensity;
			}

			public void SetTemperatureOverride(float temperatureOverride)
			{
				mTemperatureOverride = temperatureOverride;
			}

			public bool HasTemperatureOverride(ref float temperatureOverride)
			{
				if (mTemperatureOverride != float.PositiveInfinity)
				{
					temperatureOverride = mTemperatureOverride;
					return true;
				}
				return false;
			}

			protected override void UpdateWeatherIntensity(float intensity)
			{
				WeatherControl.SetFogStrength(intensity, intensity);
			}
		}

		private class HailEvent : RampingWeatherEvent
		{
			public class Profile : WeatherProfile, IProfileAffectCloudiness
			{
				public override Weather Type => Weather.Hailing;

				public override WeatherEvent CreateEvent()
				{
					return new HailEvent();
				}

				/// <summary>
				/// Cloudiness follows the hail ramp, clamped to [0,1]; any other event type
				/// contributes 0.
				/// </summary>
				public float GetCloudinessIntensity(WeatherEvent we)
				{
					if (we is HailEvent hailEvent)
					{
						return MathUtils.Clamp(hailEvent.IntensityValue, 0f, 1f);
					}
					return 0f;
				}
			}

			[Tunable]
			[TunableComment("Range: positive floats in sim hours. The amount of time it takes to go from no hail to fully hailing and vice versa")]
			private static float kTransitionTime = 0.5f;

			public static Profile sProfile = new Profile();

			public override Weather Type => Weather.Hailing;

			protected override float HighestIntensity => 1f;

			protected override float TransitionTime => kTransitionTime;

			protected override void UpdateWeatherIntensity(float intensity)
			{
				// The continuous value ramps while the intensity enum stays fixed at Medium.
				WeatherControl.SetPrecipitation(PrecipitationType.Hail, intensity, PrecipitationIntensity.Medium);
				WeatherControl.SetFogStrength(intensity, 0f);
			}

			protected override void OnStart()
			{
				// Runs before the base start, so interactions are considered before any hail
				// shows.
				ConsiderCancellingSimInteractions();
				base.OnStart();
			}

			protected override void OnStop()
			{
				// Precipitation and fog are cleared before the base stop runs.
				WeatherControl.ClearPrecipitation();
				WeatherControl.SetFogStrength(0f, 0f);
				base.OnStop();
			}
		}

		private class BewitchingRainEvent : RampingWeatherEvent
		{
			public class Profile : WeatherProfile
			{
				public override Weather Type => Weather.BewitchingRain;

				public override WeatherEvent CreateEvent()
				{
					return new BewitchingRainEvent();
				}
			}

			[Tunable]
			[TunableComment("Range: positive floats in sim hours. The amount of time it takes to go from no rain to fully raining. Also amount of time it takes to go from fully raining fog to no rain")]
			private static float kTransitionTime = 0.25f;

			public static Profile sProfile = new Profile();

			public override Weather Type => Weather.BewitchingRain;

			protected override void OnStart()
			{
				base.OnStart();
				// Starts at zero strength so the magical precipitation type is in place before the
				// first ramp update.
				WeatherControl.SetPrecipitation(PrecipitationType.Magical, 0f, PrecipitationIntensity.None);
			}

			protected override void OnStop()
			{
				WeatherControl.ClearPrecipitation();
				WeatherControl.SetFogStrength(0f, 0f);
				base.OnStop();
			}

			protected override float HighestIntensity => 1f;

			protected override float TransitionTime => kTransitionTime;

			protected override void UpdateWeatherIntensity(float intensity)
			{
				WeatherControl.SetPrecipitation(PrecipitationType.Magical, intensity, PrecipitationIntensity.None);
				WeatherControl.SetFogStrength(intensity, intensity);
			}
		}

		private class RevivingSprinkleEvent : RampingWeatherEvent
		{
			public class Profile : WeatherProfile
			{
				public override Weather Type => Weather.RevivingSprinkle;

				public override WeatherEvent CreateEvent()
				{
					return new RevivingSprinkleEvent();
				}
			}

			[Tunable]
			[TunableComment("Range: positive floats in sim hours. The amount of time it takes to go from no rain to fully raining. Also amount of time it takes to go from fully raining to no raining")]
			private static float kTransitionTime = 0.25f;

			public static Profile sProfile = new Profile();

			public override Weather Type => Weather.RevivingSprinkle;

			protected override void OnStart()
			{
				base.OnStart();
				WeatherControl.SetPrecipitation(PrecipitationType.Flowers, 0f, PrecipitationIntensity.None);
				// Every plant in the world is notified once, at the start of the event.
				Plant[] objects = Queries.GetObjects<Plant>();
				foreach (Plant plant in objects)
				{
					plant.OnRevivingRain();
				}
			}

			protected override void OnStop()
			{
				WeatherControl.ClearPrecipitation();
				// The rainbow is placed at the centre of the terrain extents, on the ground height
				// sampled at that point.
				Rect terrainExtents = World.GetTerrainExtents();
				Vector2 vector = terrainExtents.Center();
				float terrainHeight = World.GetTerrainHeight(vector.x, vector.y);
				Vector3 position = new Vector3(vector.x, terrainHeight, vector.y);
				Manager.ShowRainbow(position);
				base.OnStop();
			}

			protected override float HighestIntensity => 1f;

			protected override float TransitionTime => kTransitionTime;

			protected override void UpdateWeatherIntensity(float intensity)
			{
				WeatherControl.SetPrecipitation(PrecipitationType.Flowers, intensity, PrecipitationIntensity.None);
			}
		}

		[Persistable]
		private class ForecastInfo
		{
			/// <summary>
			/// Prefix joined with enum names to build description keys.
			/// </summary>
			private static readonly string kCheckWeatherLocalizationKey = "Gameplay/Weather/CheckWeather:";

			/// <summary>
			/// Day number, turned into ticks to get the weekday abbreviation.
			/// </summary>
			public int mDay;

			public Weather mWeather;

			public PrecipitationIntensity mIntensity;

			public float mMinTemp;

			public float mMaxTemp;

			// On the current day the weather that is actually happening replaces the forecast.
			private static void ApplySpecialCases(bool isCurrentDay, WeatherEvent weatherOverride, ref Weather weather, ref PrecipitationIntensity intensity)
			{
				if (!isCurrentDay || weatherOverride == null)
				{
					return;
				}
				weather = weatherOverride.Type;
				// Raining sets intensity and skips the snow check; otherwise snowing sets it; with
				// neither, intensity falls back to None.
				if (!SeasonsManager.IsRaining(out intensity) && !SeasonsManager.IsSnowing(out intensity))
				{
					intensity = PrecipitationIntensity.None;
				}
			}

			public CheckWeatherDialog.CheckWeatherDayInfo GetCheckWeatherDayInfo(WeatherEvent weatherOverride, bool isCurrentDay)
			{
				CheckWeatherDialog.CheckWeatherDayInfo result = default(CheckWeatherDialog.CheckWeatherDayInfo);
				DateAndTime dateAndTime = new DateAndTime(SimClock.ConvertToTicks(mDay, TimeUnit.Days));
				if (isCurrentDay)
				{
					result.LocalizedDayName = Localization.LocalizeString("Gameplay/Seasons/DebugChangeWeather:CurrentWeather");
				}
				else
				{
					result.LocalizedDayName = SimClockUtils.GetTextDayOfWeekAbrev(dateAndTime.Ticks);
				}
				// Stored temperatures are shown as they are unless the Celsius option is on; the
				// int casts truncate, so 71.9 shows as 71.
				if (Responder.Instance.OptionsModel.IsCelcius)
				{
					result.LowTemp = (int)TemperatureManager.TempAsCelcius(mMinTemp);
					result.HighTemp = (int)TemperatureManager.TempAsCelcius(mMaxTemp);
				}
				else
				{
					result.LowTemp = (int)mMinTemp;
					result.HighTemp = (int)mMaxTemp;
				}
				Weather weather = mWeather;
				PrecipitationIntensity intensity = mIntensity;
				ApplySpecialCases(isCurrentDay, weatherOverride, ref weather, ref intensity);
				// A weather value not in the switch keeps empty text and image keys.
				string text = string.Empty;
				string key = string.Empty;
				ProductVersion productVersion = ProductVersion.BaseGame;
				switch (weather)
				{
				case Weather.Cloudy:
					text = kCheckWeatherLocalizationKey + weather.ToString() + "Description";
					key = "clouds_light";
					productVersion = ProductVersion.EP8;
					break;
				case Weather.Fog:
					text = "Gameplay/Seasons/Weather:Fog";
					key = "fog";
					productVersion = ProductVersion.EP8;
					break;
				case Weather.Rain:
				case Weather.Snow:
					// Rain and snow keys include the intensity: the description puts the intensity
					// name before the weather name, and the image key joins the weather and
					// intensity names with an underscore.
					text = kCheckWeatherLocalizationKey + intensity.ToString() + weather.ToString() + "Description";
					key = weather.ToString() + "_" + intensity.ToString();
					productVersion = ProductVersion.EP8;
					break;
				case Weather.Hailing:
					text = kCheckWeatherLocalizationKey + weather.ToString() + "Description";
					key = "hail";
					productVersion = ProductVersion.EP8;
					break;
				case Weather.BewitchingRain:
					text = "Gameplay/Objects/Environment/WeatherStone:BewitchingRain";
					key = "rain_bewitching";
					productVersion = ProductVersion.EP8;
					break;
				case Weather.RevivingSprinkle:
					text = "Gameplay/Objects/Environment/WeatherStone:RevivingSprinkle";
					key = "rain_flowers";
					productVersion = ProductVersion.EP8;
					break;
				}
				result.LocalizedWeatherDescription = Localization.LocalizeString(text);
				// Every listed case uses the EP8 group; the base game group remains only for
				// weather outside the switch.
				result.ImageKey = ResourceKey.CreatePNGKey(key, ResourceUtils.ProductVersionToGroupId(productVersion));
				return result;
			}
		}

		private struct FutureWeather
		{
			public Weather mType;

			public DateAndTime mEndTime;

			public float mMinDuration;
		}

		[Persistable]
		public interface ICanHaveTemperatureOverride
		{
			void SetTemperatureOverride(float temperatureOverride);

			bool HasTemperatureOverride(ref float temperatureOverride);
		}

		[Persistable]
		public interface ICanSetForcedIntensity
		{
			void SetForcedIntensity(PrecipitationIntensity intensity);
		}

		[Persistable]
		private interface IProfileAffectCloudiness
		{
			float GetCloudinessIntensity(WeatherEvent we);
		}
	}

	/// <summary>
	/// The cycle position runs over [0,1): 0 is summer green with full leaves, 0.5 is bare winter,
	/// and 0.5 to 1 is spring regrowth wrapping back to 0.
	/// </summary>
	[Persistable]
	private class TreeManager
	{
		[Persistable]
		private class Cycle
		{
			private float mPosition;

			public void SetPosition(float position)
			{
				mPosition = position;
			}

			public void UpdateFastLoop(float timeDelta)
			{
				// Debug loop ignores seasons; with the default 4 hours a full cycle advances 0.25
				// per hour and wraps at 1.
				float num = timeDelta / kMinHoursForFullCycle;
				mPosition = (mPosition + num) % 1f;
			}

			public void Update(float holdPosition, float guidePosition, float timeDelta)
			{
				// Sitting on the hold position freezes the cycle, which keeps summer at 0 and
				// winter at 0.5.
				if (MathUtils.IsSimilar(mPosition, holdPosition))
				{
					return;
				}
				// Distance is measured forward around the loop, so going from 0.9 to 0.1 gives
				// 0.2, not -0.8.
				float distanceBetweenPoints = GetDistanceBetweenPoints(mPosition, guidePosition);
				float num = timeDelta / kMinHoursForFullCycle;
				// Snaps when within one step, otherwise advances; with 0.5 hours elapsed and the
				// default 4 hours the step is 0.125. Moving only forward sends summer to winter
				// through fall at 0.25 a step.
				if (distanceBetweenPoints <= num)
				{
					mPosition = guidePosition;
				}
				else
				{
					mPosition = (mPosition + num) % 1f;
				}
			}

			public float GetPosition()
			{
				return mPosition;
			}

			private static float GetDistanceBetweenPoints(float current, float target)
			{
				float num = target - current;
				if (num < 0f)
				{
					num += 1f;
				}
				return num;
			}
		}

		private Cycle mCycle = new Cycle();

		private float mColorSlider;

		private float mLeavesSlider;

		private bool mIsRegrowingLeaves;

		[Tunable]
		[TunableComment("At what % way through Fall leaves turn completely brown.")]
		private static float kFallColorChangeEndTime = 0.5f;

		[Tunable]
		[TunableComment("At what % way through Fall leaves start falling.")]
		private static float kFallLeavesStartTime = 0.1f;

		[Tunable]
		[TunableComment("At what % way through Fall leaves completely fallen.")]
		private static float kFallLeavesEndTime = 0.9f;

		[Tunable]
		[TunableComment("At what % way through Spring leaves completely regrow.")]
		private static float kSpringLeavesRegrowTime = 0.5f;

		[Tunable]
		[TunableComment("Minimum time for trees to go through a complete cycle of losing leaves and regrowing. So if Fall is disabled and we go straight from Summer to Winter, leaves will drop in half this time.")]
		private static float kMinHoursForFullCycle = 4f;

		[Tunable]
		[TunableComment("[Min,max] hours between leaves gathering on the ground. The time is chosen per lot in this range.")]
		private static float[] kHoursLeavesGatherOnGround = new float[2] { 2f, 3f };

		[Tunable]
		[TunableComment("[Min,max] of how much leaves gather on the ground each time. 1 is max coverage.")]
		private static float[] kLeavesGatherAmount = new float[2] { 0.05f, 0.1f };

		[Tunable]
		[TunableComment("[Min,max] of how much leaves are removed from ground outside of Fall. 1 is max coverage.")]
		private static float[] kLeavesLossAmount = new float[2] { 0.3f, 0.4f };

		private DateAndTime mNextWorldLeavesUpdateTime = DateAndTime.Invalid;

		private float mWorldLeavesAmount;

		public float TreeAutumnColorAmount => mColorSlider;

		public float TreeLeavesCoverage => 1f - mLeavesSlider;

		private bool IsLeavesFalling
		{
			get
			{
				if (!mIsRegrowingLeaves && mLeavesSlider < 1f)
				{
					return CurrentSeason == Season.Fall;
				}
				return false;
			}
		}

		public void Update(UpdateData updateData)
		{
			if (Debug_HasFlags(SeasonsDebugFlag.TreeCycleFastLoop))
			{
				mCycle.UpdateFastLoop(updateData.HoursElapsed);
			}
			else
			{
				GetTrackPosition(CurrentSeason, sInstance.mProgressManager.CurrentSeasonProgress, out var holdPosition, out var guidePosition);
				mCycle.Update(holdPosition, guidePosition, updateData.HoursElapsed);
			}
			UpdateSliders(mCycle.GetPosition());
			DropLeaves(updateData.CurrentTime);
		}

		private void UpdateSliders(float trackPosition)
		{
			if (trackPosition < 0.5f)
			{
				mIsRegrowingLeaves = false;
				float fallEnd = Math.Max(kFallLeavesEndTime, kFallColorChangeEndTime);
				// The fall half is scaled so the later fall end time lands at 0.5. With the
				// defaults fallEnd is 0.9, colorEnd is about 0.278, leavesStart about 0.056 and
				// leavesEnd 0.5.
				float colorEnd = 0.5f * kFallColorChangeEndTime / fallEnd;
				if (trackPosition < colorEnd)
				{
					mColorSlider = trackPosition / colorEnd;
				}
				else
				{
					mColorSlider = 1f;
				}
				float leavesStart = 0.5f * kFallLeavesStartTime / fallEnd;
				float leavesEnd = 0.5f * kFallLeavesEndTime / fallEnd;
				if (trackPosition < leavesStart)
				{
					mLeavesSlider = 0f;
				}
				else if (trackPosition >= leavesEnd)
				{
					mLeavesSlider = 1f;
				}
				else
				{
					mLeavesSlider = (trackPosition - leavesStart) / (leavesEnd - leavesStart);
				}
			}
			else
			{
				mIsRegrowingLeaves = true;
				mColorSlider = 0f;
				// Spring half: leaves come back linearly, e.g. position 0.75 gives a slider of
				// 0.5, reaching 0 at 1, and autumn colour is reset.
				mLeavesSlider = (1f - trackPosition) / 0.5f;
			}
			// The last argument is true only on the fall half of the track.
			WeatherControl.SetTreeLeafCover(mColorSlider, mLeavesSlider, !mIsRegrowingLeaves);
		}

		private static void GetTrackPosition(Season season, float progress, out float holdPosition, out float guidePosition)
		{
			switch (season)
			{
			case Season.Summer:
				holdPosition = 0f;
				guidePosition = 0f;
				break;
			case Season.Fall:
			{
				float num = Math.Max(kFallLeavesEndTime, kFallColorChangeEndTime);
				// Fall follows progress up to fallEnd and then holds at 0.5; progress 0.45 with
				// fallEnd 0.9 gives 0.25.
				holdPosition = ((progress < num) ? (0.5f * progress / num) : 0.5f);
				guidePosition = holdPosition;
				break;
			}
			case Season.Winter:
				holdPosition = 0.5f;
				guidePosition = 0.5f;
				break;
			case Season.Spring:
				holdPosition = 0f;
				// Spring holds at 0 but guides from 0.5 toward 1 over the first
				// kSpringLeavesRegrowTime of the season; progress 0.25 with 0.5 gives 0.75. Since
				// the cycle only moves forward, it wraps to 0 and stops there.
				guidePosition = ((progress < kSpringLeavesRegrowTime) ? (0.5f + 0.5f * (progress / kSpringLeavesRegrowTime)) : 0f);
				break;
			default:
				holdPosition = 0f;
				guidePosition = 0f;
				break;
			}
		}

		private void DropLeaves(DateAndTime now)
		{
			// Read once so every lot and the world use the same falling state this tick.
			bool isLeavesFalling = IsLeavesFalling;
			foreach (Lot allLot in LotManager.AllLots)
			{
				if (!(allLot.NextLeavesUpdateTime < now))
				{
					continue;
				}
				// Leaves change only when the timer is valid and overdue by less than the maximum
				// interval. With the default maximum of 3 hours, a timer 2.5 hours late applies a
				// change, while one 5 hours late or Invalid is only rescheduled.
				if (allLot.NextLeavesUpdateTime != DateAndTime.Invalid && SimClock.ElapsedTime(TimeUnit.Hours, allLot.NextLeavesUpdateTime, now) < kHoursLeavesGatherOnGround[1])
				{
					if (isLeavesFalling)
					{
						float leaves = RandomUtil.GetFloat(kLeavesGatherAmount[0], kLeavesGatherAmount[1]);
						World.DropLeavesFromTrees(allLot.LotId, leaves);
					}
					else
					{
						float leaves2 = RandomUtil.GetFloat(kLeavesLossAmount[0], kLeavesLossAmount[1]);
						World.DecayLeaves(allLot.LotId, leaves2);
					}
				}
				// Rescheduled from now, not from the old due time: 2 to 3 hours with the defaults.
				float f = RandomUtil.GetFloat(kHoursLeavesGatherOnGround[0], kHoursLeavesGatherOnGround[1]);
				allLot.NextLeavesUpdateTime = SimClock.Add(now, TimeUnit.Hours, f);
			}
			if (!(mNextWorldLeavesUpdateTime < now))
			{
				return;
			}
			// The world-wide amount follows the same timing rules as the lots and stays clamped to
			// [0,1].
			if (mNextWorldLeavesUpdateTime != DateAndTime.Invalid && SimClock.ElapsedTime(TimeUnit.Hours, mNextWorldLeavesUpdateTime, now) < kHoursLeavesGatherOnGround[1])
			{
				if (isLeavesFalling)
				{
					float num = RandomUtil.GetFloat(kLeavesGatherAmount[0], kLeavesGatherAmount[1]);
					mWorldLeavesAmount += num;
				}
				else
				{
					float num2 = RandomUtil.GetFloat(kLeavesLossAmount[0], kLeavesLossAmount[1]);
					mWorldLeavesAmount -= num2;
				}
				mWorldLeavesAmount = MathUtils.Clamp(mWorldLeavesAmount, 0f, 1f);
				WeatherControl.SetWorldLeavesAmount(mWorldLeavesAmount);
			}
			float f2 = RandomUtil.GetFloat(kHoursLeavesGatherOnGround[0], kHoursLeavesGatherOnGround[1]);
			mNextWorldLeavesUpdateTime = SimClock.Add(now, TimeUnit.Hours, f2);
		}
	}

	[Persistable]
	private partial class TerrainCoverManager
	{
		private const float kMaxFrostLevel = 100f;

		private const float kMaxSnowLevel = 100f;

		private const float kMaxWetLevel = 100f;

		private const float kMaxPondFreezeLevel = 100f;

		private float mWetLevel;

		private float mSnowLevelValue;

		private float mSnowTrackDepth;

		private float mFrostLevel;

		private bool mIsSnowMelting;

		private float mPondFreezeLevel;

		private PondState mPondState;

		/// <summary>
		/// Invalid until a puddle removal time is recorded.
		/// </summary>
		private DateAndTime mLastRemovePuddleTime = DateAndTime.Invalid;

		/// <summary>
		/// Track depth from vehicle routes builds up here until it is applied to mSnowTrackDepth.
		/// </summary>
		private float mPendingSnowTrackDepthChange;

		private WeatherTerrainType mCurrentWeatherTerrain;

		/// <summary>
		/// Frost above this counts as snow terrain even with no snow on the ground.
		/// </summary>
		private readonly float kMaximumTerrainFrost = 50f;

		public SnowLevel CurrentSnowLevel => ConvertSnowLevelValueToEnum(mSnowLevelValue);

		public bool IsRoadWet => mWetLevel > kWetLevelToShowVehicleEffects;

		public PondState CurrentPondState => mPondState;

		public float PondFreezeLevel => mPondFreezeLevel;

		public float FrostLevel => mFrostLevel;

		public WeatherTerrainType CurrentWeatherTerrainType => mCurrentWeatherTerrain;

		public bool DisallowOutdoorPuddles
		{
			get
			{
				// Outdoor puddles are blocked when the wet level passes its threshold or when snow
				// thickness exceeds 0.01.
				if (!(mWetLevel > kDisallowOutdoorPuddleWetThreshold))
				{
					return GetSnowThickness() > 0.01f;
				}
				return true;
			}
		}

		public void OnStartup()
		{
		}

		public void OnShutdown()
		{
		}

		public void OnVehicleRouteFinished(float distance)
		{
			// Longer routes add proportionally more depth.
			mPendingSnowTrackDepthChange += distance * kSnowTrackDepthPerMeter;
		}

		private SnowLevel ConvertSnowLevelValueToEnum(float snowLevel)
		{
			// Cutoffs are checked from highest to lowest with strict comparison, so a value equal
			// to a cutoff falls into the lower level.
			if (snowLevel > kSnowLevelCutOffs[2])
			{
				return SnowLevel.Deep;
			}
			if (snowLevel > kSnowLevelCutOffs[1])
			{
				return SnowLevel.Medium;
			}
			if (snowLevel > kSnowLevelCutOffs[0])
			{
				return SnowLevel.Low;
			}
			return SnowLevel.None;
		}

		private WeatherTerrainType ConvertSnowLevelValueToWeatherTerrainType(float snowLevel, float frostLevel)
		{
			// Snow cutoffs win first; frost alone can only yield RegularSnow.
			if (snowLevel > kSnowFootprintCutoffs[1])
			{
				return WeatherTerrainType.DeepSnow;
			}
			if (snowLevel > kSnowFootprintCutoffs[0])
			{
				return WeatherTerrainType.RegularSnow;
			}
			if (frostLevel > kMaximumTerrainFrost)
			{
				return WeatherTerrainType.RegularSnow;
			}
			return WeatherTerrainType.Normal;
		}

		private float ConvertSnowLevelEnumToValue(SnowLevel level)
		{
			// Middle levels map to the midpoint between their bounding cutoffs, so with ascending
			// cutoffs converting back gives the same level; Deep maps to the maximum of 100.
			return level switch
			{
				SnowLevel.Deep => 100f, 
				SnowLevel.Medium => (kSnowLevelCutOffs[1] + kSnowLevelCutOffs[2]) * 0.5f, 
				SnowLevel.Low => (kSnowLevelCutOffs[0] + kSnowLevelCutOffs[1]) * 0.5f, 
				SnowLevel.None => 0f, 
				_ => 0f, 
			};
		}

		public void Update(UpdateData updateData)
		{
			// The weather controller is updated last, after every level for this tick has been
			// refreshed.
			UpdateWet(updateData);
			UpdateSnow(updateData);
			UpdateFrost(updateData);
			UpdatePondFreezing(updateData);
			UpdateRegularPuddles(updateData);
			UpdateWeatherController();
		}
	}
}
