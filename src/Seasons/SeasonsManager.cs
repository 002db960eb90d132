using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Tutorial;
using Sims3.UI.Hud;
using System.Collections.Generic;
using Environment = Sims3.SimIFace.Environment;
using WeatherControl = Sims3.SimIFace.Weather.WeatherControl;
using WeatherSettings = Sims3.SimIFace.Weather.WeatherSettings;

namespace Sims3.Gameplay.Seasons
{
	[Persistable]
    public partial class SeasonsManager : ScriptObject
    {
		///<summary>
		/// The localization key for all of the strings for this controller.
		///</summary>
		private const string kLocalizationKey = "Gameplay/Seasons";

		///<summary>
		/// The sleep count passed to the simulator between updates.
		///</summary>
		private const uint kSimulatorSleepCount = 0;

		///<summary>
		/// The default number of days each season lasts (each season will last exactly the same number of days,
		/// from a default installation)
		///</summary>
		private const int kDefaultDaysPerSeason = 7;

		///<summary>
		/// The number of times to check if the world is frozen or should melt in one Sim hour
		///</summary>
		private const float kWorldFreezingOrMeltingCheckFrequency = 1f;

		///<summary>
		/// The number of days in the future we will predict weather, for the weather forecast UI
		///</summary>
		private const int kWeatherPredictionDays = 7;

		///<summary>
		/// The current state of the debug flags
		///</summary>
		private SeasonsDebugFlag mDebugFlags;

		///<summary>
		/// The temperature to use if the temperature debug flag is on
		///</summary>
		private float mDebugTemperature;

		///<summary>
		/// mLastUpdateTime
		///</summary>
		DateAndTime mLastUpdateTime = DateAndTime.Invalid;

		///<summary>
		/// mStartupCalled
		///</summary>
		[Persistable(false)]
		bool mStartupCalled = false;

		///<summary>
		/// mProgressManager 
		///</summary>
		ProgressManager mProgressManager;

		///<summary>
		/// mTemperatureManager
		///</summary>
		TemperatureManager mTemperatureManager;

		///<summary>
		/// mWeatherManager
		///</summary>
		WeatherManager mWeatherManager;

		///<summary>
		/// mTerrainCoverManager
		///</summary>
		TerrainCoverManager mTerrainCoverManager;

		///<summary>
		/// mTreeManager
		///</summary>
		TreeManager mTreeManager;

		#region Overall Management
	        ///<summary>
	        /// Whether or not Seasons is enabled.
	        ///</summary>
	        public static bool Enabled
	        {
                // Reading Enabled may create and start the manager as a side effect.
                get { LazyAllocateManager(); return sInstance != null;  }
	        }

	        /// <summary>
	        /// Reads the instance without creating it.
	        /// </summary>
	        public static bool DEBUG_EnabledNoInstantiate
	        {
                get { return sInstance != null; }
	        }

			/// <summary>
			/// Maps seasons to indices 0 to 3 as Summer, Fall, Winter, Spring; any other value
			/// gives -1.
			/// </summary>
			public static int GetIndexFromSeason(Season season)
	        {
				switch (season) {
					case Season.Summer:
						return 0;
					case Season.Fall:
						return 1;
					case Season.Winter:
						return 2;
					case Season.Spring:
						return 3;
					default:
						return -1;
				}
	        }

			public static Season GetSeasonFromIndex(int index)
	        {
				// Out-of-range indices fall back to Summer. Otherwise the index is turned into a
				// single-bit flag: index 2 gives 1<<2 = 4. This matches GetIndexFromSeason only if
				// the Season values are those bit flags in that order.
				if (index < 0 || index > 3) {
					return Season.Summer;
				}
				return (Season)(1<<index);
	        }
	        ///<summary>
	        /// Localizes the name of a season.
	        ///</summary>
	        ///<param name="s">The season.</param>
	        ///<returns>A string containing the localized name of the season</returns>
	        public static string LocalizeSeason(Season s)
	        {
	          return Localization.LocalizeString("Gameplay/Seasons/Season:" + s.ToString());
	        }

	        ///<summary>
	        /// Localizes the name of a weather state.
	        ///</summary>
	        ///<param name="w">The weather state.</param>
	        ///<returns>A string containing the localized name of the weather state</returns>
	        public static string LocalizeWeather(Weather w)
	        {
	          return Localization.LocalizeString("Gameplay/Seasons/Weather:" + w.ToString());
	        }

	        ///<summary>
	        /// Localizes the name of a precipitation intensity.
	        ///</summary>
	        ///<param name="i">The precipitation intensity.</param>
	        ///<returns>A string containing the localized name of the intensity.</returns>
	        public static string LocalizeIntensity(PrecipitationIntensity i)
	        {
	          return Localization.LocalizeString("Gameplay/Seasons/Intensity:" + i.ToString());
	        }

	        ///<summary>
	        /// Localizes the name of a wind intensity.
	        ///</summary>
	        ///<param name="i">The wind intensity.</param>
	        ///<returns>A string containing the localized name of the intensity.</returns>
	        public static string LocalizeWindIntensity(WindIntensity i)
	        {
	          return Localization.LocalizeString("Gameplay/Seasons/WindIntensity:" + i.ToString());
	        }

	        ///<summary>
	        /// Localizes the name of a snow level.
	        ///</summary>
	        ///<param name="s">The snow level.</param>
	        ///<returns>A string containing the localized name of the snow level.</returns>
	        public static string LocalizeSnowLevel(SnowLevel s)
	        {
	          return Localization.LocalizeString("Gameplay/Seasons/SnowLevel:" + s.ToString());
	        }

	        ///<summary>
	        /// Localizes an interaction string, name and arguments.
	        ///</summary>
	        ///<param name="interaction">The interaction.</param>
	        ///<param name="name">The name.</param>
	        ///<param name="parameters">Any arguments for the string.</param>
	        ///<returns>A string containing the localized string.</returns>
	        public static string LocalizeInteraction(string interaction, string name, params object[] parameters)
	        {
	          return Localization.LocalizeString("Gameplay/Seasons/" + interaction + ":" + name, parameters);
	        }

		///<summary>
		/// Called when entering BuildBuy.
		///</summary>
		///<param name="lot">The lot currently being edited.</param>
		public static void OnEnterBuildBuy(Lot lot)
		{
			// These handlers use sInstance without a null check, so they require Seasons to be
			// running.
			SeasonsManager.sInstance.SuspendWeatherEffects();

			if (lot != null)
			{
				List<Sim> objInstanceList = new List<Sim>(lot.GetObjects<Sim>());
				foreach (Sim sim in objInstanceList)
				{
					// Effects on each Sim on the lot are removed while in BuildBuy; on exit, deep
					// snow effects are replayed only where DeepSnowEffectManager says they should
					// be playing now.
					World.ObjectDetachAutoDestroyEffects(sim.ObjectId, true);

			            if (sim.DeepSnowEffectManager != null)
			            {
			                sim.DeepSnowEffectManager.StopAllDeepSnowEffects(true);
			            }
				}
			}
		}

		///<summary>
		/// Called when exiting BuildBuy.
		///</summary>
		///<param name="lot">The lot currently being edited.</param>
		public static void OnExitBuildBuy(Lot lot)
		{
			SeasonsManager.sInstance.RestoreWeatherEffects();

			if (lot != null)
			{
				List<Sim> actors = lot.GetAllActors();
				foreach (Sim sim in actors)
				{
			                // The exit path goes through GetAllActors, while the entry path uses
			                // GetObjects<Sim>, so the two sets of Sims are not always the same.
			                if (DeepSnowEffectManager.ShouldPlayDeepSnowEffectsNow(sim))
			                {
			                    sim.DeepSnowEffectManager.PlayDeepSnowEffect(false, true);
			                }
				}
			}
		}

		///<summary>
		/// Called when entering Edit Town.
		///</summary>
		public static void OnEnterEditTown()
		{
			SeasonsManager.sInstance.SuspendWeatherEffects();
		}

		///<summary>
		/// Called when exiting Edit Town.
		///</summary>
		public static void OnExitEditTown()
		{
			SeasonsManager.sInstance.RestoreWeatherEffects();
		}
		#endregion

		#region Temperature Management
		///<summary>
		/// Gets the current season.
		///</summary>
		public static Season CurrentSeason
		{
			get
			{
				return sInstance.mProgressManager.CurrentSeason;
			}
		}

		///<summary>
		/// Gets the last season
		///</summary>
		public static Season PreviousSeason
		{
			get
			{
				return sInstance.mProgressManager.PreviousSeason;
			}
		}

		///<summary>
		/// Gets the next season
		///</summary>
		public static Season NextSeason
		{
			get
			{
				return sInstance.mProgressManager.NextSeason;
			}
		}

		///<summary>
		/// Gets the last time the season changed
		///</summary>
		public static DateAndTime StartTime
		{
			get
			{
				return sInstance.mProgressManager.StartTime;
			}
		}

		///<summary>
		/// Gets the number of whole or fractional days that have elapsed since the start of the current season
		///</summary>
		public static float DaysElapsed
		{
			get
			{
				return sInstance.mProgressManager.DaysElapsed;
			}
		}

		///<summary>
		/// Gets the number of whole or fractional days until the end of the season.
		///</summary>
		public static float ExpectedDaysUntilEndOfSeason
		{
			get
			{
				return sInstance.mProgressManager.ExpectedDaysUntilEndOfSeason;
			}
		}

		///<summary>
		/// Gets the time at which the current season is expected to end.
		///</summary>
		public static DateAndTime ExpectedEndTime
		{
			get
			{
				return sInstance.mProgressManager.ExpectedEndTime;
			}
		}

		///<summary>
		/// Gets the current temperature.
		///</summary>
		public static float Temperature
		{
			get
			{
				return sInstance.mTemperatureManager.Temperature;
			}
		}
            
		///<summary>
		/// Gets the user selected temperature.
		///</summary>
		public static float UserSelectedTemperature
		{
			get
			{
				return sInstance.mTemperatureManager.UserSelectedTemperature;
			}
		}

		///<summary>
		/// Gets a localized string of the current temperature value.
		///</summary>
		public static string LocalizedTemperature
		{
			get
			{
				return sInstance.mTemperatureManager.LocalizedTemperature;
			}
		}

		///<summary>
		/// Indicates whether temperature is extreme cold.
		///</summary>
		///<returns>A value indicating whether the temperature is considered extreme cold.</returns>
		public static bool IsExtremeCold()
		{
			return sInstance.mTemperatureManager.IsExtremeCold();
		}

		///<summary>
		/// Gets the correct temperature wave type to use for UI visuals.
		///</summary>
		///<returns>An object of type SimDisplay.WaveTypes</returns>
		public static SimDisplay.WaveTypes GetTemperatureWaveType() {
			return sInstance.mTemperatureManager.GetTemperatureWaveType();
		}
		#endregion

		#region Weather Management
		///<summary>
		/// Gets the current weather state.
		///</summary>
		public static Weather CurrentWeather
		{
			get
			{
				return sInstance.mWeatherManager.CurrentWeather;
			}
		}

		///<summary>
		/// Gets the current forced weather state.
		///</summary>
		public static Weather ForcedWeather
		{
			get
			{
				return sInstance.mWeatherManager.ForcedWeather;
			}
		}

		///<summary>
		/// Gets the last time of heavy snow.
		///</summary>
		public static DateAndTime LastHeavySnowTime
		{
			get
			{
				return sInstance.mWeatherManager.LastHeavySnowTime;
			}
		}

		///<summary>
		/// Gets the time at which the current weather pattern started.
		///</summary>
		public static DateAndTime CurrentWeatherStartTime
		{
			get
			{
				return sInstance.mWeatherManager.CurrentWeatherStartTime;
			}
		}

		///<summary>
		/// Forces the weather to change immediately.
		///</summary>
		///<param name="weather">The weather state to change to.</param>
		public static void ForceRequestWeather(Weather weather)
		{
			sInstance.mWeatherManager.ForceRequestWeather(weather);
		}

		///<summary>
		/// Forces the weather. If necessary, the change will take place over the provided amount of time.
		///</summary>
		///<param name="weather">The weather state to change to.</param>
		///<param name="hours">The number of SimHours until the weather change is complete.</param>
		public static void ForceRequestWeather(Weather weather, float hours)
		{
			sInstance.mWeatherManager.ForceRequestWeather(weather, hours);
		}

		///<summary>
		/// Forces weather to rain at a certain intensity
		///</summary>
		///<param name="intensity">The intensity at which to rain.</param>
		///<param name="hours">The number of SimHours until the rain begins.</param>
		public static void ForceRequestRainWithIntensity(PrecipitationIntensity intensity, float hours)
		{
			sInstance.mWeatherManager.ForceRequestRainWithIntensity(intensity, hours);
		}

		///<summary>
		/// Forces weather to snow at a certain intensity
		///</summary>
		///<param name="intensity">The intensity at which to snow.</param>
		///<param name="hours">The number of SimHours until the snow begins.</param>
		public static void ForceRequestSnowWithIntensity(PrecipitationIntensity intensity, float hours)
		{
			sInstance.mWeatherManager.ForceRequestSnowWithIntensity(intensity, hours);
		}

		///<summary>
		/// Forces weather with a certain intensity and temperature.
		///</summary>
		///<param name="weather">The weather state to change to.</param>
		///<param name="intensity">The intensity of the precipitation, if applicable.</param>
		///<param name="hours">The number of SimHours until the change begins.</param>
		///<param name="temperature">The average temperature over the next several Sim days.</param>
		public static void ForceRequestWeatherWithIntensityAndTemperature(Weather weather,
			PrecipitationIntensity intensity, float hours, float temperature)
		{
			sInstance.mWeatherManager.ForceRequestWeatherWithIntensityAndTemperature(weather, intensity, hours, temperature);
		}

		///<summary>
		/// Determines whether a Sim should run due to weather conditions.
		///</summary>
		///<param name="sim">The Sim who may need to run.</param>
		///<returns>A value indicating whether the Sim should try to find shelter.</returns>
		public static bool SimShouldRunDueToWeather(Sim sim)
		{
			Weather currentWeather = sInstance.mWeatherManager.CurrentWeather;
			switch (currentWeather)
			{
			case Weather.Thunderstorm:
			case Weather.Rain:
			case Weather.Snow:
			{
				// Only sims with the "Loves the Heat" trait will run when a thunderstorm starts.
				if ((currentWeather == Weather.Thunderstorm) && !sim.HasTrait(TraitNames.LovesTheHeat))
					return false;

				// Ghosts and non-outside Sims do not care about the weather.
				bool bIsGhost = sim.IsGhostOrHasGhostBuff;
				if (bIsGhost || (!sim.IsOutside))
					return false;

				// If the seasons Sim treated as indoors flag is set, no need to run for shelter.
				if (SimTemperature.OutsideSimIsConsideredInside(sim))
					return false;

				// If the Sim is already in a location that protects from the elements, no need
				// to move.
				IProtectFromTheWeather protectWeatherPosture = SimTemperature.GetAnyPostureThatProtectsFromWeather(sim);
				if ((protectWeatherPosture != null) && (protectWeatherPosture.CanProtectFromTheWeather()))
					return false;

				// If the Sim is sheltered from precipitation, she doesn't need to move.
				if (SeasonsManager.IsShelteredFromPrecipitation(sim))
					return false;

				// The weather is bad where the Sim is, and she doesn't have a safe posture, so
				// try to move.
				return true;
			}
			}

			// Any weather other than thunderstorm, rain or snow never makes a Sim run.
			return false;
		}

		///<summary>
		/// Gets whether it is currently raining and, if so, the intensity.
		///</summary>
		///<param name="intensity">The intensity of rain, if results in it is raining.</param>
		///<returns>A value indicating whehter it is raining.</returns>
		public static bool IsRaining(out PrecipitationIntensity intensity)
		{
			return sInstance.mWeatherManager.IsRaining(out intensity);
		}

		///<summary>
		/// Gets whether it is currently snowing and, if so, the intensity.
		///</summary>
		///<param name="intensity">The intensity of the snow, if results in it is snowing.</param>
		///<returns>A value indicating whehter it is snowing.</returns>
		public static bool IsSnowing(out PrecipitationIntensity intensity)
		{
			return sInstance.mWeatherManager.IsSnowing(out intensity);
		}

		///<summary>
		/// Shows the weather forecast.
		///</summary>
		///<param name="actor">The actor running the interaction.</param>
		///<param name="source">The source of this check-weather request.</param>
		public static void ShowWeatherForcast(Sim actor, CheckWeatherSource source)
		{
			sInstance.mWeatherManager.ShowWeatherForecast(actor, source);
		}

		///<summary>
		/// Gets the time stamp indicating the last time we had this variety of weather. Sets
		/// our default time stamp so that the start of the game is treated as the initial
		/// last time we'd had this weather.
		///</summary>
		///<param name="weatherType">The weather state to get a timestamp for.</param>
		public static DateAndTime GetLastWeatherTimeStampForType(Weather weatherType)
		{
			return sInstance.mWeatherManager.GetLastWeatherTimeStampForType(weatherType);
		}

		///<summary>
		/// Whether or not weather is enabled
		///</summary>
		///<param name="weatherType">Weather type as enum</param>
		///<param name="enabled">Whether to enable or disable</param>
		public static void SetWeatherEnabled(Weather weatherType, bool enabled)
		{
			sInstance.mWeatherManager.SetWeatherEnabled(weatherType, enabled);
		}

		///<summary>
		/// Determines whether or not specific weather is enabled
		///</summary>
		///<param name="weatherType">Weather type as enum</param>
		///<returns>Whether it's enabled or not</returns>
		public static bool IsWeatherEnabled(Weather weatherType)
		{
			return sInstance.mWeatherManager.IsWeatherEnabled(weatherType);
		}

		///<summary>
		/// Resets all weather
		///</summary>
		public static void ResetWeatherQueue()
		{
			sInstance.mWeatherManager.ResetWeatherQueue();
		}

		///<summary>
		/// Indicates whether seasons weather management determines the game world should render a rainbow.
		///</summary>
		///<returns>A value indicating whether a rainbow should exist.</returns>
		public static bool ThereIsAPrettyPrettyRainbowInTheSky()
		{
			return ((CurrentWeather == Weather.Rainbow) || (sInstance.mWeatherManager.IsRainbowVisible()));
		}

		///<summary>
		/// Determines whether an object can be struck by lightning. Sims can be included as Objects.
		///</summary>
		///<param name="obj">The object to check.</param>
		///<returns>A value indicating whether lightning can strike the specified object.</returns>
		public static bool CanObjectBeStruckByLightning(
			GameObject obj)
		{

			// Lightning cannot strike an object that is inside, or that cannot be struck by
			// lightning, or an object attached to an actor, or an object on a wall, or an
			// object not in the world, or that is sheltered from weather.
			if ((!obj.IsOutside)
				|| (obj.InUse)
				|| (obj is ICantBeStruckByLightning)
				|| (obj is Sim)
				|| (obj.IsOnWall)
				|| (!obj.InWorld)
				|| (SeasonsManager.IsShelteredFromPrecipitation(obj)))
			{
				return false;
			}

			return true;
		}

		///<summary>
		/// Determines whether a Sim can be struck by lightning.
		///</summary>
		///<param name="s">The Sim to check.</param>
		///<returns>A value indicating whether lightning can strike the specified Sim.</returns>
		public static bool CanSimBeStruckByLightning(
			Sim s)
		{

			// Lightning cannot strike an non-human, non-killable, riding, not outside, or
			// otherwise sheltered sim.
			if ((!s.IsHuman)
				|| (!s.CanBeKilled())
				|| (s.IsInRidingPosture)
				|| (!s.IsOutside)
				|| (SeasonsManager.IsShelteredFromPrecipitation(s)))
			{
				return false;
			}

			return true;
		}
		#endregion

		#region Season and Period Management

		public static void ForceRequestSeason(Season season)
		{
			sInstance.mProgressManager.ForceStartSeason(season, SimClock.CurrentTime());
		}

		public static void SetSeasonEnabled(Season season, bool enabled)
		{
			// Before the progress manager exists, season settings are read from and written to the
			// device options. Once it exists, they go to the manager, and the device options are
			// left as they are.
			if (sInstance == null || sInstance.mProgressManager == null)
			{
				string name = null;
				switch(season)
				{
					case Season.Summer:
						name = "SummerEnabled";
						break;
					case Season.Fall:
						name = "FallEnabled";
						break;
					case Season.Winter:
						name = "WinterEnabled";
						break;
					case Season.Spring:
						name = "SpringEnabled";
						break;
				}
				// The flag is stored as 1 or 0. A season that matches no case leaves the name
				// null.
				DeviceConfig.SetOption(name, (uint)(enabled ? 1 : 0));
			}
			else
			{
				sInstance.mProgressManager.SetSeasonEnabled(season, enabled);
			}
		}

		public static bool GetSeasonEnabled(Season season)
		{
			return GetSeasonEnabled(season, false);
		}

		public static bool GetSeasonEnabled(Season season, bool forceFromSettings)
		{
			// With forceFromSettings set, the stored option is read even while the manager is
			// live. Only a stored value of exactly 1 counts as enabled.
			if (sInstance == null || sInstance.mProgressManager == null || forceFromSettings)
			{
				string name = null;
				switch(season)
				{
					case Season.Summer:
						name = "SummerEnabled";
						break;
					case Season.Fall:
						name = "FallEnabled";
						break;
					case Season.Winter:
						name = "WinterEnabled";
						break;
					case Season.Spring:
						name = "SpringEnabled";
						break;
				}
				uint value = 0;
				DeviceConfig.GetOption(name, out value);
				return value == 1;
			}
			else
			{
				return sInstance.mProgressManager.IsSeasonEnabled(season);
			}
		}

		public static void SetSeasonLength(Season season, uint length)
		{
			if (sInstance == null || sInstance.mProgressManager == null)
			{
				string name = null;
				switch(season)
				{
					case Season.Summer:
						name = "SummerLength";
						break;
					case Season.Fall:
						name = "FallLength";
						break;
					case Season.Winter:
						name = "WinterLength";
						break;
					case Season.Spring:
						name = "SpringLength";
						break;
				}
				DeviceConfig.SetOption(name, length);
			}
			else
			{
				// Lengths are kept as uint in the options but passed to the manager as int, so
				// values above int.MaxValue wrap to negative numbers.
				sInstance.mProgressManager.SetSeasonLength(season, (int)length);
			}
		}

		public static uint GetSeasonLength(Season season)
		{
			return GetSeasonLength(season, false, false);
		}

		public static uint GetSeasonLength(Season season, bool fromDefault, bool forceFromSettings)
		{
			// fromDefault reads the option's default value instead of the value currently stored.
			if (sInstance == null || sInstance.mProgressManager == null || fromDefault || forceFromSettings)
			{
				string name = null;
				switch(season)
				{
					case Season.Summer:
						name = "SummerLength";
						break;
					case Season.Fall:
						name = "FallLength";
						break;
					case Season.Winter:
						name = "WinterLength";
						break;
					case Season.Spring:
						name = "SpringLength";
						break;
				}
				uint value;
				if (fromDefault)
				{
					DeviceConfig.GetOptionDefault(name, out value);
				}
				else
				{
					DeviceConfig.GetOption(name, out value);
				}
				return value;
			}
			else
			{
				return (uint)sInstance.mProgressManager.GetSeasonLength(season);
			}
		}

		public static uint GetSeasonLengthDefault(Season season)
		{
			return GetSeasonLength(season, true, false);
		}

		/// <summary>
		/// Without a manager, the year is the sum of the enabled season lengths from the options:
		/// with all four seasons on at 7 days each, that is 28. With none enabled, it is 0.
		/// </summary>
		public static uint GetYearLength()
		{
			if (sInstance == null || sInstance.mProgressManager == null)
			{
				uint length = 0;
				foreach (Season s in Enum.GetValues(typeof(Season)))
				{
					if (GetSeasonEnabled(s))
					{
						length += GetSeasonLength(s);
					}
				}
				return length;
			}
			else
			{
				return (uint)sInstance.mProgressManager.GetYearLength();
			}
		}

		/// <summary>
		/// Picks the first enabled season in Summer, Fall, Winter, Spring order, falling back to
		/// Summer when none is enabled.
		/// </summary>
		private static Season GetStartingSeason()
		{
			Season[] array = { Season.Summer, Season.Fall, Season.Winter, Season.Spring };
			foreach (Season s in array)
			{
				if (GetSeasonEnabled(s))
					return s;
			}
			return Season.Summer;
		}

		public static Season GetNextEnabledSeason(Season season)
		{
			return sInstance.mProgressManager.GetNextEnabledSeason(season);
		}

		private static SeasonVariable<float> CurrentSeasonWeights
		{
			get
			{
				return sInstance.mProgressManager.SeasonWeights;
			}
		}
		#endregion


		#region Terrain Cover Management
		///<summary>
		/// Gets the current snow level.
		///</summary>
		///<remarks>
		/// This property only exists for UI. The user can select a snowlevel in lieu
		/// of a temperature. The userSelectedTemperature takes this into account.
		///</remarks>
		public static SnowLevel CurrentSnowLevel
		{
			get
			{
				return sInstance.mTerrainCoverManager.CurrentSnowLevel;
			}
		}

		///<summary>
		/// Gets the current pond state.
		///</summary>
		public static PondState CurrentPondState
		{
			get
			{
				return sInstance.mTerrainCoverManager.CurrentPondState;
			}
		}

		///<summary>
		/// Gets the current pond freeze level.
		///</summary>
		public static float PondFreezeLevel
		{
			get
			{
				return sInstance.mTerrainCoverManager.PondFreezeLevel;
			}
		}

		///<summary>
		/// Gets the current frost level, or 0.0 if it isn't frosty.
		///</summary>
		public static float FrostLevel
		{
			get
			{
				return sInstance.mTerrainCoverManager.FrostLevel;
			}
		}

		///<summary>
		/// Gets the weather terrain type based on the current
		/// weather.
		///</summary>
		public static WeatherTerrainType CurrentWeatherTerrainType
		{
			get
			{
				return sInstance.mTerrainCoverManager.CurrentWeatherTerrainType;
			}
		}

		///<summary>
		/// Gets a value indicating whether or not the road is wet.
		///</summary>
		public static bool IsRoadWet
		{
			get
			{
				return sInstance.mTerrainCoverManager.IsRoadWet;
			}
		}

		///<summary>
		/// Gets a value indicating whether or not outdoor puddles are disallowed.
		///</summary>
		public static bool DisallowOutdoorPuddles
		{
			get
			{
				return sInstance.mTerrainCoverManager.DisallowOutdoorPuddles;
			}
		}

		///<summary>
		/// Called when a vehicle route has finished. Will record distance traveled on
		/// appropriate surface type, and affect distance traveled on wet roads.
		///</summary>
		///<param name="distance">The distance traveled in meters.</param>
		public static void OnVehicleRouteFinished(float distance)
		{
			sInstance.mTerrainCoverManager.OnVehicleRouteFinished(distance);
		}
		#endregion

		/// <summary>
		/// Determines whether an object is sheltered from precipitation.
		/// </summary>
		/// <param name="obj">The object to check.</param>
		/// <returns>A value indicating whether the position is sheltered.</returns>
		public static bool IsShelteredFromPrecipitation(IGameObject obj)
		{
			return SeasonsManager.IsShelteredFromPrecipitation(obj.Position);
		}

		/// <summary>
		/// Checks whether a position would be sheltered from precipitation for a supplied interaction. Returns true
		/// if the Position supplied is covered with a roof or floor, or if the 
		/// IGameObject performing the interaction implements ICanCountAsBeingIndoors and indicates the
		/// InteractionInstance counts as being indoors.
		/// </summary>
		/// <param name="obj">The IGameObject doing the interaction.</param>
		/// <param name="ii">The InteractionInstance being performed</param>
		/// <returns>True if the supplied Position is sheltered.</returns>
		public static bool IsShelteredFromPrecipitation(IGameObject obj, InteractionInstance ii)
		{
			// An object may declare the current interaction as indoors; that answer wins over the
			// roof check.
			ICanCountAsBeingIndoors canBeIndoors = obj as ICanCountAsBeingIndoors;
			if (canBeIndoors != null && canBeIndoors.IsInteractionConsideredIndoors(ii))
			{
				return true;
			}

			return IsShelteredFromPrecipitation(obj.Position);
		}

		/// <summary>
		/// Determines whether a position is sheltered from precipitation.
		/// </summary>
		/// <param name="lotId">The lot Id.</param>
		/// <param name="lotLoc">The location on the lot.</param>
		/// <returns>A value indicating whether the position is sheltered.</returns>
		public static bool IsShelteredFromPrecipitation(ulong lotId, LotLocation lotLoc)
		{
			Vector3 position = new Vector3();
			World.GetWorldPosition(lotId, lotLoc, ref position);

			return IsShelteredFromPrecipitation(position);
		}

		/// <summary>
		/// Determines whether a position is sheltered from precipitation.
		/// </summary>
		/// <param name="pos">The position.</param>
		/// <returns>A value indicating whether the position is sheltered.</returns>
		public static bool IsShelteredFromPrecipitation(Vector3 pos)
		{
			// On a diving lot, a point below sea level counts as sheltered, since it is
			// underwater.
			Lot lotAtPoint = LotManager.GetLotAtPoint(pos);
			if ((lotAtPoint != null) && (lotAtPoint.IsDivingLot))
			{
				if (pos.y < World.GetSeaLevel())
					return true;
			}

			// Otherwise shelter means any roof or floor above the point, on any level.
			if (World.HasAnyRoofOrFloorAbovePos(pos))
			{
				return true;
			}

			return false;
		}

		#region Tree Management

		///<summary>
		/// Gets the amount of color variation in the leaves, from 0.0 to 1.0.
		///</summary>
		public static float TreeAutumnColorAmount
		{
			get
			{
				return sInstance.mTreeManager.TreeAutumnColorAmount;
			}
		}

		///<summary>
		/// Gets the amount of leaves on the trees, from 0.0 to 1.0.
		///</summary>
		public static float TreeLeavesCoverage
		{
			get
			{
				return sInstance.mTreeManager.TreeLeavesCoverage;
			}
		}
		#endregion

		#region Debug_Flags

		///<summary>
		/// Determines whether a specified set of dbug flags are active
		///</summary>
		///<param name="test">The set of flags to check.</param>
		///<returns>True if the flags are currently active.</returns>
		public static bool Debug_HasFlags(SeasonsDebugFlag test)
		{
			// True only when every flag in test is set. An empty test always returns true.
			return test == (sInstance.mDebugFlags & test);
		}

		///<summary>
		/// Sets the flags in <paramref name="add"/> to true.
		///</summary>
		///<param name="add">The set of flags to set to true.</param>
		public static void Debug_AddFlags(SeasonsDebugFlag add)
		{
			sInstance.mDebugFlags = sInstance.mDebugFlags | add;
		}

		///<summary>
		/// Sets the flags in <paramref name="remove"/> to false.
		///</summary>
		///<param name="remove">The set of flags to set to false.</param>
		public static void Debug_RemoveFlags(SeasonsDebugFlag remove)
		{
			sInstance.mDebugFlags &= ~remove;
		}

		///<summary>
		/// Sets the flags in <paramref name="flags"/> to true or false.
		///</summary>
		///<param name="flags">The set of flags to set.</param>
		///<param name="add">Value indicating whether to add or remove the flags.</param>
		public static void Debug_SetFlags(SeasonsDebugFlag flags, bool add)
		{
			if (add)
			{
				Debug_AddFlags(flags);
			}
			else
			{
				Debug_RemoveFlags(flags);
			}
		}

		///<summary>
		/// Toggles the flags in <paramref name="flags"/> to the opposite state.
		///</summary>
		///<param name="flags">The set of flags to toggle.</param>
		public static void Debug_ToggleFlags(SeasonsDebugFlag flags)
		{
			sInstance.mDebugFlags ^= flags;
		}

		public static void Debug_SetTemperatureOverride(float temp)
		{
			sInstance.mDebugTemperature = temp;
		}
		#endregion

		#region Debug_TerrainManagement
		///<summary>
		/// Debug method to force the pond freeze level.
		///</summary>
		///<param name="pondFreezeLevel">The new pond freeze level.</param>
		public static void Debug_SetPondFreezeLevel(float pondFreezeLevel)
		{
			sInstance.mTerrainCoverManager.Debug_ForceSetPondFreezeLevel(pondFreezeLevel);
		}

		///<summary>
		/// Debug method to force the snow level.
		///</summary>
		///<param name="level">The new snow level.</param>
		public static void Debug_SetSnowLevel(SnowLevel level)
		{
			sInstance.mTerrainCoverManager.Debug_SetSnowLevel(level);
		}

		///<summary>
		/// Debug setting for wind.
		///</summary>
		public static WindIntensity DebugWindIntensity { get { return sInstance.mDebugWindIntensity; }
														 set { sInstance.mDebugWindIntensity = value; } }
		#endregion

		#region for SeasonsDebugDisplay

		///<summary>
		/// Gets the current weather precipitation intensity.
		///</summary>
		public static float PrecipitationIntensityValue
		{
			get
			{
				return sInstance.mWeatherManager.PrecipitationIntensityValue;
			}
		}

		///<summary>
		/// Adds a lightning strike, in view, at specified distance from camera.
		///</summary>
		///<param name="distance">The distance from the camera.</param> 
		public static void Debug_SpawnInViewDistantLightning(float distance)
		{
			sInstance.mWeatherManager.DebugSpawnInViewDistantLightning(distance);
		}

		#endregion

		/// <summary>
		/// Builds or revives the sub-managers. It runs once per instance: the guard flag is not
		/// persisted, so a loaded instance runs it again after load and fills in only the managers
		/// that are still null.
		/// </summary>
		private void OnStartup()
		{
			if (mStartupCalled)
			{
				return;
			}

			mStartupCalled = true;

			// Sends the stored weather settings straight away, so a loaded world shows its saved
			// weather before the first Simulate pass.
			RestoreWeatherEffects();

			// A new instance has no timestamp yet; the current time is used so the first update's
			// elapsed span is close to zero rather than measured from an invalid time.
			if (mLastUpdateTime == DateAndTime.Invalid)
			{
				mLastUpdateTime = SimClock.CurrentTime();
			}

			// Progress, Temperature, and Weather are the base managers.
			if (mProgressManager == null)
			{
				Season start = GetStartingSeason();
				mProgressManager = new ProgressManager();
				mProgressManager.OnCreation(start, mLastUpdateTime);
			}

			if (mTemperatureManager == null)
			{
				mTemperatureManager = new TemperatureManager(mLastUpdateTime);
			}

			if (mWeatherManager == null)
			{
				mWeatherManager = new WeatherManager();
				mWeatherManager.OnCreation();
			}
			// OnStartup runs on both new and loaded weather managers; OnCreation runs only when
			// the manager is new.
			mWeatherManager.OnStartup();

			if (mTerrainCoverManager == null)
			{
				mTerrainCoverManager = new TerrainCoverManager();
			}
			mTerrainCoverManager.OnStartup();

			// Trees
			if (mTreeManager == null)
			{
				mTreeManager = new TreeManager();
			}

			// The tutorial alarm is never persisted, so every startup with a global alarm manager
			// schedules it again.
			AlarmManager alarmManager = AlarmManager.Global;
			if (alarmManager != null)
			{
				AlarmManager.Global.AddAlarm(kHoursUntilTutorial,
					TimeUnit.Hours, DoTutorial, "Season options tutorial alarm",
					AlarmType.NeverPersisted, null);
			}

			// A "season" command-line switch forces that season at startup. It applies only when
			// the text parses as a Season and differs from the current one.
			string seasonString = CommandLine.FindSwitch("season");
			Season seasonEnum;
			if (!String.IsNullOrEmpty(seasonString) &&
				ParserFunctions.TryParseEnum<Season>(seasonString, out seasonEnum, Season.Summer))
			{
				if (CurrentSeason != seasonEnum)
				{
					mProgressManager.ForceStartSeason(seasonEnum, mLastUpdateTime);
				}
			}

			// The instance is handed to the simulator, which calls Init and then Simulate.
			Simulator.AddObject(sInstance);
		}

		private void OnShutdown()
		{
			SuspendWeatherEffects();

			mTreeManager = null;

			// The terrain cover and weather managers get a shutdown call before being released;
			// the other managers are simply dropped.
			mTerrainCoverManager.OnShutdown();
			mTerrainCoverManager = null;

			mWeatherManager.OnShutdown();
			mWeatherManager = null;

			mTemperatureManager = null;

			mProgressManager = null;
		}

		///<summary>
		/// Pauses special Weather-based effects, e.g., when the player enters
		/// build/buy, by sending the default weather settings.
		///</summary>
		private void SuspendWeatherEffects()
		{
			WeatherControl.Settings = WeatherSettings.DefaultSettings;
			WeatherControl.SendSettings();
		}

		///<summary>
		/// Restores weather-based effects when we return to normal game play
		/// from paused state.
		///</summary>
		private void RestoreWeatherEffects()
		{
			WeatherControl.Settings = mWeatherSettings;
			WeatherControl.SendSettings();
		}

		#region Sim scripting methods
		/// <summary>
		/// -1 lies outside the WindIntensity values and serves as the "no override" setting.
		/// </summary>
		WindIntensity mDebugWindIntensity = (WindIntensity)(-1);
		WeatherSettings mWeatherSettings = WeatherSettings.DefaultSettings;

		public override ScriptExecuteType Init(bool postLoad)
		{
			base.Init(postLoad);

			return ScriptExecuteType.Periodic;
		}

		/// <summary>
		/// Periodic driver: each pass advances every sub-manager by the Sim hours since
		/// mLastUpdateTime, then pushes the resulting weather settings to the engine. The loop ends
		/// only by the edit-in-game return or a ResetException.
		/// </summary>
		public override void Simulate()
		{
			try
			{
				while (true)
				{
					// In edit-in-game mode the script sleeps for the longest possible count and
					// returns, so no seasonal update ever runs in that mode.
					if (Environment.HasEditInGameModeSwitch)
					{
						Simulator.Sleep(uint.MaxValue);
						return;
					}

					DateAndTime now = SimClock.CurrentTime();
					float hoursElapsed = SimClock.ElapsedTime(TimeUnit.Hours, mLastUpdateTime, now);

					// A negative span means the clock moved backwards; updating with it would run
					// the managers' rate-limited changes in reverse, so only the timestamp is
					// reset and nothing is advanced on this pass.
					if (hoursElapsed < 0)
					{
						// we've jumped back in time, so reset the clock to "now".
						mLastUpdateTime = now;
					}
					else
					{
						UpdateData updateData = new UpdateData(now, hoursElapsed);

						// Order matters: progress first so the season is current, then
						// temperature, then weather, which the terrain cover and trees follow.
						// Each manager sees the same now and hoursElapsed.
						mProgressManager.Update(updateData);
						mTemperatureManager.Update(updateData);
						mWeatherManager.Update(updateData);
						mTerrainCoverManager.Update(updateData);
						mTreeManager.Update(updateData);

						// Settings go out after all managers have written into
						// WeatherControl.Settings, so the engine receives one consistent frame.
						WeatherControl.SendSettings();

						// This copy is what RestoreWeatherEffects sends back after BuildBuy or
						// Edit Town swap in the defaults.
						mWeatherSettings = WeatherControl.Settings;

						// The timestamp moves only after a full update, so the next pass measures
						// from here. A pass with zero elapsed hours still runs every manager.
						mLastUpdateTime = now;
						Simulator.Sleep(kSimulatorSleepCount);
					}
				}
			}
			catch (ResetException) { }
		}
		#endregion

		///<summary>
		/// Called when loading or re-parsing data.
		///</summary>
		public static void ParseData()
		{
			ParseSpreadsheet();
		}

		///<summary>
		/// Called before a world starts up.
		///</summary>
		public static void PreWorldStartup()
		{
			sSeasonsValidForWorld = Validity.Undetermined;
		}

		///<summary>
		/// Determines whether Seasons is valid for the world that's about to start.
		///</summary>
		///<returns>True if it's valid.</returns>
		private static bool SeasonsValidForWorld()
		{
			// The result is worked out once per world and kept until PreWorldStartup resets it or
			// Shutdown marks it invalid.
			if (sSeasonsValidForWorld == Validity.Undetermined)
			{
				bool hasSeasons = GameUtils.IsInstalled(ProductVersion.EP8);
				bool isOnVacation = GameUtils.IsOnVacation();
				bool isInGameMode = Environment.HasEditInGameModeSwitch;
				// Seasons is off when the expansion is missing, during vacation and in
				// edit-in-game mode.
				if ((!hasSeasons) || isOnVacation || isInGameMode)
				{
					sSeasonsValidForWorld = Validity.Invalid;
				}
				else
				{
					sSeasonsValidForWorld = Validity.Valid;
				}
			}

			return sSeasonsValidForWorld == Validity.Valid;
		}

		///<summary>
		/// Called when a world is shut down.
		///</summary>
		public static void Shutdown()
		{
			// Marking the world invalid first stops a later Enabled call from building a new
			// instance during teardown.
			sSeasonsValidForWorld = Validity.Invalid;

			if(sInstance != null)
			{
				// OnShutdown swaps in the default weather settings before the managers are
				// dropped, so the engine does not keep seasonal effects after the instance is
				// gone.
				sInstance.OnShutdown();
	            		
				sInstance.Destroy();
				sInstance = null;
			}
		}

		///<summary>
		/// Attempts to allocate the Season Manager if
		/// it's needed.
		///</summary>
		private static void LazyAllocateManager()
		{
			if (SeasonsValidForWorld() && (sInstance == null))
			{
				if (GameStates.IsWorldShuttingDown || GameStates.IsInMainMenuState)
					return;
			
				sInstance = new SeasonsManager();
				sInstance.OnStartup();
			}
		}

		///<summary>
		/// Called after a world is started.
		///</summary>
		public static void PostWorldStartup()
		{
			// If an instance already exists, for example one loaded from a save,
			// LazyAllocateManager leaves it alone. OnStartup is called either way and returns
			// early when it has already run, so a fresh instance is not set up twice.
			if (SeasonsValidForWorld())
			{
			  // If we have already been allocated (possibly due to a save game),
			  // we need to make sure to call OnStartup() because it will restore
			  // anything from the save game.
			  LazyAllocateManager();
			  sInstance.OnStartup();
			}
			else
			{
				// When Seasons does not apply to this world, any existing instance is torn down.
				Shutdown();
			}
		}

        /// <summary>
        /// Moves the season timing by numDays and clears the queued weather, so forecasts built
        /// against the old timing are discarded. It does nothing when no instance exists.
        /// </summary>
        public static void AdjustSeasonTimeValues(float numDays)
        {
            if (sInstance != null)
            {
                if (sInstance.mProgressManager != null)
                {
                    sInstance.mProgressManager.AdjustSeasonTimeValues(numDays);
                }
                if (sInstance.mWeatherManager != null)
                {
                    sInstance.mWeatherManager.ResetWeatherQueue();
                }
            }
        }

		///<summary>
		/// Gets an updated value where the change does not exceed the specified
		/// maximum rate of change.
		///</summary>
		///<param name="currentValue">The current value.</param>
		///<param name="targetValue">The desired target value.</param>
		///<param name="maxRateOfChange">The maximum rate of change.</param>
		///<param name="timeElapsed">The time over which to make the change, in the
		/// same units in which the max rate of change is expressed.</param>
		///<returns>The new value.</returns>
		private static float GetUpdatedValue(float currentValue, float targetValue,
			float maxRateOfChange, float timeElapsed)
		{
			// If the current == target, no change is required.
			// If maxRateOfChange == 0, despite what the prev clause says, we
			//     can't [reasonably] change.
			if ((currentValue == targetValue) || (maxRateOfChange == 0))
				return targetValue;

			// Determine the max amount of change [in the direction of the target]
			// that we're allowed to make in the time specified.
			float maxChange = System.Math.Abs(maxRateOfChange) * timeElapsed;

			// Calc the diff between the current value and the target.
			float valueDiff = targetValue - currentValue;

			float answer;
			if (valueDiff > maxChange)
			{
				// The target is more than we're allowed to change, we'll
				// trend in that direction.
				answer = currentValue + maxChange;
			}
			else if (valueDiff < -maxChange)
			{
				// The target is more than we're allowed to change [in the neg
				// direction], so trend that direction.
				answer = currentValue - maxChange;
			}
			else
			{
				// The target is reachable, so go to it.
				answer = targetValue;
			}
	        
			return answer;
		}

		///<summary>
		/// Starts a tutorial on options and display of the seasons.
		///</summary>
		private void DoTutorial()
		{
			Tutorialette.TriggerLesson(Lessons.SeasonOptions, PlumbBob.SelectedActor);
		}

		#region Tuning Value Getters
		public static float[] GetCameraShakeTuningValues()
		{
			return WeatherManager.GetCameraShakeTuningValues();
		}
		#endregion

		///<summary>
		/// Gets the xml data for the specified spreadsheet.
		///</summary>
		///<param name="spreadsheetName">Name of the spreadsheet.</param>
		///<returns>The MXML data.</returns>
		private static XmlDbData GetXmlDbData(string spreadsheetName)
		{
			XmlDbData xmlData = XmlDbData.ReadData(spreadsheetName);
			// A missing spreadsheet or one without tables gives null, and ParseSpreadsheet then
			// skips all tuning parsing.
			if ((xmlData == null) || (xmlData.Tables == null))
			{
				return null;
			}
			return xmlData;
		}

		private static XmlDbTable GetXmlDbTable(XmlDbData xmlData, string tableName)
		{
			XmlDbTable table;
			// Returns null when the table name is absent, so callers must check for it.
			if (!xmlData.Tables.TryGetValue(tableName, out table))
			{
				return null;
			}
			return table;
		}

		private static void GenericParseFieldWarning(string table, string column, string badValue)
		{
		}

		private static void ParseSpreadsheet()
		{
			XmlDbData xmlData = GetXmlDbData("Seasons");
			if (xmlData == null) return;

			// The temperature tuning is parsed before the weather tuning, from the same
			// spreadsheet.
			TemperatureManager.ParseSpreadsheet(xmlData);
			WeatherManager.ParseSpreadsheet(xmlData);
		}

	}
}
