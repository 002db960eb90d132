using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.Weather;

namespace Sims3.Gameplay.Seasons
{
	public partial class SeasonsManager : ScriptObject
	{
		private partial class TerrainCoverManager
		{
			#region Tunable Members
			/// <summary>
			/// Indexed by (int)PrecipitationIntensity, so the three entries must stay in light,
			/// moderate, heavy order. A zero entry disables accumulation for that intensity rather
			/// than dividing by zero. Example: 2 hours of moderate snow adds 100 * 2 / 12, about
			/// 16.7 snow.
			/// </summary>
			[Tunable]			
			[TunableComment("Float. Under {light, moderate, heavy} snow fall, time in hours it takes to go from no snow on ground to max snow level.")]
			private static float[] kSnowAccumulationTime = { 24f, 12f, 6f };

			[Tunable]			
			[TunableComment("Float. Under {light, moderate, heavy} snow fall, time in hours it takes for the ground to fully frost over. Snow won't start accumulating on the ground until its fully frosted, though under typical conditions the world should already have some frost (due to the cold temperature), so it won't take this full time.")]
			private static float[] kFrostAccumulationTimeWhenSnowing = { 2f, 1f, .5f };

			[Tunable]
			[TunableComment("Float. Under {light, moderate, heavy} rain fall, time in hours it takes to go from no water on ground to wetness.")]
			private static float[] kRainAccumulationTime = { 24f, 12f, 6f };

			/// <summary>
			/// The melt step uses -200 rather than 100, so frost and snow clear in half the listed
			/// time. Example: heavy rain (3 hours) removes 200 * 1 / 3, about 66.7 per hour.
			/// </summary>
			[Tunable]
			[TunableComment("Float. Under {light, moderate, heavy} rain fall, time in hours it takes to go from full snow to fully melted. This is because shaders don't support terrain being both wet and frosted/snowy at the same time, so making rain melt frost/snow bypasses the issue.")]
			private static float[] kRainMeltingSnowAndFrostTime = { 12f, 6f, 3f };

			[Tunable]
			[TunableComment("Float. Under {light, moderate, heavy} rain snow, time in hours it takes to go from full wet ground to dry. Shaders do not support showing wet and frost/snow at the same time, so this bypasses the issue.")]
			private static float[] kSnowDryingWetGroundTime = { 2f, 1f, .5f };

			[Tunable]
			[TunableComment("Float. When it's not raining, how long it takes fully wet terrain to dry.")]
			private static float kRainDryTime = 4f;

			/// <summary>
			/// Element [2] also scales the weather controller's snow value. Snow at or above 50
			/// renders as full cover, so raising it thins the visible snow at every level.
			/// </summary>
			[Tunable]
			[TunableComment("Float array [3]. Snow level values above which snow is considered Low, Medium, or High. Ex: mSnowLevel above kSnowLevelCutOffs[0] means snow Level is Low, above kSnowLevelCutOffs[1] means snow level is Medium, above kSnowLevelCutOffs[2] means snow level is High")]
			private static float[] kSnowLevelCutOffs = { 15f, 35f, 50f };

			[Tunable]
			[TunableComment("Float. Ground wetness level above which sims start showing rain footstep effects when they walk.")]
			private static float kWetLevelToShowRainFootprints = 10f;

			[Tunable]
			[TunableComment("Float. Ground wetness level above which vehicles start showing rain tire effects.")]
			private static float kWetLevelToShowVehicleEffects = 10f;

			[Tunable]
			[TunableComment("Float. For each meter a vehicle uses the road, it contributes this much to road track depth (which maxes out a 100).")]
			private static float kSnowTrackDepthPerMeter = 0.1f;

			[Tunable]
			[TunableComment("Float 0-100. When a pond's frozen level is above this number, the pond is considered fully frozen and allows sims to walk across it.")]
			private static float kPondFreezeLevelFullyFrozen = 95f;

			[Tunable]
			[TunableComment("Float 0-100. When a pond's frozen level falls below this number, the pond is considered trying to melt and will start to kick sims off of it.")]
			private static float kPondFreezeLevelTryingToMelt = 78f;

			[Tunable]
			[TunableComment("Float 0-100. Below this number, the pond is considered liquid and all the old pond interactions (fish here, drink from pond, etc) will turn back on")]
			private static float kPondFreezeLevelLiquid = 25f;

			[Tunable]
			[TunableComment("Float 0-100. Above this number, outdoor puddles will not be allowed so they don't interfere with rain puddles.")]
			private static float kDisallowOutdoorPuddleWetThreshold = 25f;

			[Tunable]
			[TunableComment("Float array [3]. Snow level values above which snow footprints will use regular snow or deep snow. Ex: mSnowLevel above kSnowLevelCutOffs[0] means use regular snow footprints, above kSnowLevelCutOffs[1] means use deep snow footprints")]
			private static float[] kSnowFootprintCutoffs = { 1f, 35f };
			#endregion Tunable Members

			/// <summary>
			/// Debug_SetSnowLevel forces frost together with snow, because snow with no frost would
			/// not be drawn. It then raises the same change event as a normal update.
			/// </summary>
			public void Debug_SetSnowLevel(SnowLevel level)
			{
				SnowLevel oldSnowLevel = CurrentSnowLevel;

				// If we're doing force testing, set our frost level too, otherwise we won't see any snow
				if (level != SnowLevel.None)
				{
 					mFrostLevel = 100;
				}
				else
				{
					mFrostLevel = 0;
				}

				mSnowLevelValue = ConvertSnowLevelEnumToValue(level);

				SnowLevel newSnowLevel = CurrentSnowLevel;

				SendSnowLevelChangedEvent(oldSnowLevel, newSnowLevel);
			}

			private void UpdateFrost(UpdateData updateData)
			{
				// If there is any snow at all, 100% frost forced and no other updates to frost are required.
				if (mSnowLevelValue > 0)
				{
					// Snow that is at least half rendered holds frost at 100. Below half cover
					// during a melt, frost fades linearly with the snow. Example: 0.25 gives 100 *
					// 0.25 / 0.5 = 50 frost.
					float amountSnowMelted = GetWeatherControllerSnowValue();
					if (mIsSnowMelting && amountSnowMelted < 0.5f)
					{
						// While the last of the snow melts, the frost goes away with it.
						mFrostLevel = 100 * (amountSnowMelted / 0.5f);  // amountSnowMelted / 0.5f gives the fraction of snow cover left below half cover, multiplied by 100 to represent a 0 - 100 value.
					}
					else
					{
						mFrostLevel = 100;
					}
					// Returning here skips the wet, snowfall, rain and temperature steps, so frost
					// cannot change any other way while snow lies.
					return;
				}

				// If the ground is wet, it's not possible for the world to have frost.
				if (mWetLevel > 0)
				{
					mFrostLevel = 0;
					return;
				}

				PrecipitationIntensity snowIntensity;

				// Frost accumulates while it's snowing on the ground.
				if (SeasonsManager.IsSnowing(out snowIntensity))
				{
					float snowAmount = kFrostAccumulationTimeWhenSnowing[(int)snowIntensity];
					if (snowAmount > 0)
					{
						float frostToAccumulate = 100f * updateData.HoursElapsed / snowAmount;
						mFrostLevel = mFrostLevel + frostToAccumulate;
					}
				}

				PrecipitationIntensity rainIntensity;

				// Frost melts off the ground faster when it's raining
				if (IsEffectivelyRaining(out rainIntensity))
				{
					float snowLevel = kRainMeltingSnowAndFrostTime[(int)rainIntensity];
					if (snowLevel > 0)
					{
						// The -200 factor matches the snow melt in UpdateSnow. Example: 1 hour of
						// moderate rain (6 hours) removes about 33.3 frost.
						float frostToMelt = -200f * updateData.HoursElapsed / snowLevel;
						mFrostLevel = mFrostLevel + frostToMelt;
					}
				}

				// Frost melts or builds up according to the current temperature.
				float freezeRate = sInstance.mTemperatureManager.GetCurrentFreezeMeltRate();
				// A negative freeze/melt rate means freezing, so subtracting it adds frost.
				float newFrostLevel = mFrostLevel - freezeRate * updateData.HoursElapsed;

				// Freezing alone never pushes frost past kMaximumTerrainFrost
				if (newFrostLevel > mFrostLevel && newFrostLevel > kMaximumTerrainFrost)
				{
					// Temperature alone may raise frost only up to kMaximumTerrainFrost. Level
					// already above that cap, for example from snowfall, is left as it is rather
					// than pulled down.
					if (mFrostLevel < kMaximumTerrainFrost)
					{
						// In the case where the terrain is frosting over at night, we should
						// still apply the maximum frost level.
						mFrostLevel = kMaximumTerrainFrost;
					}
				}
				else
				{
					mFrostLevel = newFrostLevel;
				}
				mFrostLevel = MathUtils.Clamp(mFrostLevel, 0, 100);
			}

			/// <summary>
			/// This must run after UpdateFrost. Any frost or snow forces wetness to 0, because
			/// shaders cannot draw both at once.
			/// </summary>
			private void UpdateWet(UpdateData updateData)
			{
				bool oldWetConditions = IsRoadWet;

				// The latest weather effects says the ground can't be both frosted (including snow) and wet, so we have to turn off wet if there's frost
				if (mFrostLevel > 0 || mSnowLevelValue > 0)
				{
					mWetLevel = 0;
				}
				// No frost - OK to do wet ground computations
				else
				{
					PrecipitationIntensity intensity;

					// Wet level accumulates while raining
					if (IsEffectivelyRaining(out intensity))
					{
						float rainAmount = kRainAccumulationTime[(int)intensity];
						if (rainAmount > 0)
						{
							float wetnessToAccumulate = 100f * updateData.HoursElapsed / rainAmount;
							mWetLevel += wetnessToAccumulate;
						}
					}
					// Snow dries the world out faster than just more days in the sun
					else if (SeasonsManager.IsSnowing(out intensity))
					{
						float snowDryingTime = kSnowDryingWetGroundTime[(int)intensity];
						if (snowDryingTime > 0)
						{
							float wetnessDry = 100f * updateData.HoursElapsed / snowDryingTime;
							mWetLevel -= wetnessDry;
						}
					}
					// Wet level decreases when not raining
					else if (mWetLevel > 0)
					{
						float wetnessToDry = 100f * updateData.HoursElapsed / kRainDryTime;
						mWetLevel -= wetnessToDry;
					}

					mWetLevel = MathUtils.Clamp(mWetLevel, 0, 100);
				}

				// The event is sent only when IsRoadWet flips, not on every change in wetness.
				bool newWetConditions = IsRoadWet;
				// If the status of the road changes, announce an event so vehicle systems can update tires to show rain tracks
				if (oldWetConditions != newWetConditions)
				{
					EventTracker.SendEvent(EventTypeId.kRoadWetnessChanged);
				}
			}

			/// <summary>
			/// Snow requires dry ground. It starts only once frost reaches 100, and after that
			/// keeps growing from existing snow. Each new unit of snow covers one unit of track
			/// depth.
			/// </summary>
			private void UpdateSnow(UpdateData updateData)
			{
				SnowLevel oldSnowLevel = CurrentSnowLevel;

				float oldSnowAmount = GetWeatherControllerSnowValue();

				// Snow doesn't accumulate on the ground if it rained recently
				if (mWetLevel > 0)
				{
					mSnowLevelValue = 0;
				}
				else
				{
					// Snow accumulates when snowing any more if there's already snow, or if it's snowing and the ground is completely frosted over
					if (mSnowLevelValue > 0 || mFrostLevel >= 100)
					{
						PrecipitationIntensity intensity;
						if (SeasonsManager.IsSnowing(out intensity))
						{
							float snowAmount = kSnowAccumulationTime[(int)intensity];
							if (snowAmount > 0)
							{
								float snowToAccumulate = 100f * updateData.HoursElapsed / snowAmount;
								mSnowLevelValue += snowToAccumulate;
								// Fresh snow covers existing tracks, so the track depth drops by the same amount the snow increased by.
								mSnowTrackDepth -= snowToAccumulate;
							}
						}
					}


					// Snow melts off the ground faster when it's raining.  Shaders don't support both snow and rain footprints right now, so this shortcut was necessary.
					PrecipitationIntensity rainIntensity;
					if (IsEffectivelyRaining(out rainIntensity))
					{
						float snowLevel = kRainMeltingSnowAndFrostTime[(int)rainIntensity];
						if (snowLevel > 0)
						{
							float snowToMelt = -200f * updateData.HoursElapsed / snowLevel;
							mSnowLevelValue = mSnowLevelValue + snowToMelt;
						}
					}

					// The sun melts off the snow, breaking it down over time.  This might cause the ground to no longer be frosty, which in turn would disallow snow accumulation.
					float freezeRate = sInstance.mTemperatureManager.GetCurrentFreezeMeltRate();
					// Only a positive (melting) rate removes snow. A freezing rate adds no snow
					// without snowfall.
					if (freezeRate > 0)
					{
						mSnowLevelValue = mSnowLevelValue - freezeRate * updateData.HoursElapsed;
					}

					// Pending track depth from vehicles is applied once per update and then reset.
					// In the future world, tracks are always cleared.
					if (!GameUtils.IsFutureWorld())
					{
						mSnowTrackDepth = mSnowTrackDepth + mPendingSnowTrackDepthChange;
					}
					else
					{
						mSnowTrackDepth = 0;
					}
					mPendingSnowTrackDepthChange = 0;

					// Make sure we don't go out of bounds; track depth can be no deeper than the snow covering the ground.
					mSnowLevelValue = MathUtils.Clamp(mSnowLevelValue, 0, 100);
					// Snow is clamped before the track depth, so that the track upper bound uses
					// the clamped snow level.
					mSnowTrackDepth = MathUtils.Clamp(mSnowTrackDepth, 0, mSnowLevelValue);
				}

				SnowLevel newSnowLevel = CurrentSnowLevel;
				SendSnowLevelChangedEvent(oldSnowLevel, newSnowLevel);

				float newSnowAmount = GetWeatherControllerSnowValue();
 				// Melting latches on after the rendered snow drops from above half cover. It stays
 				// on until the snow is completely gone, even if snow starts to build up again.
 				mIsSnowMelting = (mSnowLevelValue > 0 && (mIsSnowMelting || (oldSnowAmount > .5f && newSnowAmount < oldSnowAmount)));
			}

			private void SendSnowLevelChangedEvent(SnowLevel previousSnowLevel, SnowLevel currentSnowLevel)
			{
				if (previousSnowLevel != currentSnowLevel)
				{
					SnowLevelChangeEvent snowEvent = new SnowLevelChangeEvent(currentSnowLevel);
					EventTracker.SendEvent(snowEvent);
				}
			}

			public void Debug_ForceSetPondFreezeLevel(float freezeLevel)
			{
				mPondFreezeLevel = freezeLevel;
			}

			/// <summary>
			/// The pond states form a hysteresis loop. Freezing goes Liquid (above 25), then
			/// FreezingMelting, then FrozenSolid (at 95 or more). Melting goes FrozenSolid, then
			/// TryingToMelt (level pinned at 78), then FreezingMelting, then Liquid (below 25).
			/// </summary>
			private void UpdatePondFreezing(UpdateData updateData)
			{
				float freezeRate = sInstance.mTemperatureManager.GetCurrentFreezeMeltRate();

				// Don't advance melting ponds if they can't melt
				if (mPondState == PondState.TryingToMelt && freezeRate > 0 && !PondManager.AllPondsClear())
				{
					return;
				}

				mPondFreezeLevel -= (freezeRate * updateData.HoursElapsed);
				mPondFreezeLevel = MathUtils.Clamp(mPondFreezeLevel, 0, 100);

				// If we're frozen or melting, adjust pond state.
				if (freezeRate > 0)
				{
					switch (mPondState)
					{
						case PondState.FreezingMelting:
							if (mPondFreezeLevel < kPondFreezeLevelLiquid)
							{
								mPondState = PondState.Liquid;

								// OK to perform pond callbacks now that pond is fully liquid
								FishingSpot.UpdateAllFishingSpots();
							}
							break;
						case PondState.FrozenSolid:
							// The level is pinned at the threshold, so that the next melting
							// update starts from the same value each time.
							if (mPondFreezeLevel <= kPondFreezeLevelTryingToMelt)
							{
								// Don't let it go down any more so that we have consistent behavior when the temperature is getting warmer.
								mPondFreezeLevel = kPondFreezeLevelTryingToMelt;
								mPondState = PondState.TryingToMelt;
								PondManager.OnPondStateChanged();
							}
							break;
						case PondState.TryingToMelt:
							PondManager.FinalizePondChangingToMeltingState();
							mPondState = PondState.FreezingMelting;
							break;
					}
				}
				else if (freezeRate < 0)
				{
					switch (mPondState)
					{
						// If the temperature turns to freezing before the ponds clear, the pond
						// goes straight back to FrozenSolid.
						case PondState.TryingToMelt:
							mPondState = PondState.FrozenSolid;
							break;
						case PondState.Liquid:
							if (mPondFreezeLevel > kPondFreezeLevelLiquid)
							{
								mPondState = PondState.FreezingMelting;

								PondManager.OnPondStateChanged();
								FishingSpot.UpdateAllFishingSpots();
							}
							break;
						case PondState.FreezingMelting:
							if (mPondFreezeLevel >= kPondFreezeLevelFullyFrozen)
							{
								mPondState = PondState.FrozenSolid;
							}
							break;
					}
				}
			}

			private void UpdateRegularPuddles(UpdateData updateData)
			{
				// Remove exterior puddles if the outdoor puddles level is too high
				if (DisallowOutdoorPuddles)
				{
					// DateAndTime.Invalid marks that no removal has run yet, so the first update
					// always removes puddles. After that, removal repeats at most once per game
					// hour.
					if (mLastRemovePuddleTime == DateAndTime.Invalid || SimClock.ElapsedTime(TimeUnit.Hours, mLastRemovePuddleTime, updateData.CurrentTime) > 1f)
					{
						// No need to run this every update, once an hour is enough
						PuddleManager.RemoveAllPuddlesNotShelteredFromPrecipitation();

						mLastRemovePuddleTime = updateData.CurrentTime;
					}
				}
			}
			#region Utility
			private float GetSnowThickness()
			{
				// This returns 0 until the snow cover reaches half. It then rises linearly to 1 at
				// full cover. Example: 0.75 gives 0.5.
				return Math.Max(2 * GetWeatherControllerSnowValue() - 1, 0);
			}

			/// <summary>
			/// Returns a value 0-1 where 1 is the maximum amount of snow for the current world, and 0 is no snow at all.
			/// </summary>
			private float GetWeatherControllerSnowValue()
			{
				float snowValue = MathUtils.Clamp(mSnowLevelValue / kSnowLevelCutOffs[2], 0, 1);
				return snowValue;
			}

			private void UpdateWeatherController()
			{
				// Game levels run from 0 to 100. The weather controller takes fractions from 0 to
				// 1.
				WeatherControl.SetTerrainCoverAmounts(mFrostLevel / 100, GetWeatherControllerSnowValue(), mIsSnowMelting, mSnowTrackDepth / 100, mWetLevel / 100, mPondFreezeLevel / 100);

				WeatherTerrainType oldWeatherTerrain = mCurrentWeatherTerrain;

				mCurrentWeatherTerrain = ConvertSnowLevelValueToWeatherTerrainType(mSnowLevelValue, mFrostLevel);

				// Accelerate showing rain footprints 
				if (mCurrentWeatherTerrain == WeatherTerrainType.Normal && mWetLevel > kWetLevelToShowRainFootprints)
				{
					mCurrentWeatherTerrain = WeatherTerrainType.Rainy;
				}

				if (oldWeatherTerrain != mCurrentWeatherTerrain)
				{
					EventTracker.SendEvent(new WeatherTerrainTypeChangedEvent(mCurrentWeatherTerrain));
				}

				WeatherControl.SetWeatherTerrain(mCurrentWeatherTerrain);
			}
			#endregion Utility
		}

		private enum Validity : short
		{
			Undetermined = 0,
			Valid = 1,
			Invalid = 2,
		}
	}
}
