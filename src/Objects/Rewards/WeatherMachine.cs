/*
 * Lets a Sim force a chosen weather for a set number of hours, using a placeable reward object
 * that can also be carried in a Sim's inventory. The machine holds up to five charges. Each use
 * removes one through an animation event, and a persisted alarm adds one back every
 * kTimeBetweenChargeUps hours until the machine is full. The CreateWeather interaction offers one
 * pie-menu entry per player-facing weather type, or a single greyed entry while the machine is on
 * cooldown. It then routes the Sim to the machine and plays the animation. Finally it either
 * changes the weather or, when the machine was used empty, may fail and push a lightning strike on
 * the Sim.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.Objects.Rewards
{
	class WeatherMachine : GameObject
	{
		#region Tunables

		/// <summary>
		/// This chance is only rolled when the machine has no charges left; with one or more
		/// charges a use always succeeds.
		/// </summary>
		[Tunable, TunableComment("Range: 0.0 - 100.0f  Description: Chance for the weather machine to fail when sim attempts to use it with no charges left.")]
		static float kChanceToFail = 50.0f;

		[Tunable, TunableComment("Range: 0.0 - Inf  Description: Length of chosen weather in sim hours. After this, the weather system takes back over as normal.")]
		static float kWeatherLength = 3.0f;

		[Tunable, TunableComment("Range: 0.0 - Inf  Description: Time in sim hours between uses. Should be longer than kWeatherLength.")]
		static float kTimeBetweenUses = 4.0f;

		[Tunable, TunableComment("Range: 0.0 - Inf  Description: Time in sim hours between charge ups.")]
		static float kTimeBetweenChargeUps = 12.0f;

		/// <summary>
		/// Index 0 is the lower bound and index 1 the upper bound passed to RandomUtil.GetFloat in
		/// ChangeWeather; the snow array below follows the same layout.
		/// </summary>
		[Tunable, TunableComment("[Min,Max] Temperature override for rain. A random temp will be picked from these numbers.")]
		static int[] kCreateStormMinMaxRainTemp = new int[] { 60, 80 };

		[Tunable, TunableComment("[Min,Max] Temperature override for snow. A random temp will be picked from these numbers.")]
		static int[] kCreateStormMinMaxSnowTemp = new int[] { 0, 30 };

		#endregion

		#region Fields

		/// <summary>
		/// Starts full. ChargeUp stops at sMaxCharges and ChangeCharges never goes below zero, so
		/// the count stays within 0 to 5, matching the cases in SetChargeIndicator.
		/// </summary>
		private int mChargesLeft = sMaxCharges;

		/// <summary>
		/// Set at the end of each CreateWeather run, whether it succeeded or failed; IsOnCooldown
		/// measures elapsed hours from it.
		/// </summary>
		private DateAndTime mLastUsed = DateAndTime.Invalid;

		private static readonly string sLocalizationKey = "Gameplay/Objects/Rewards/WeatherMachine:";

		private const int sMaxCharges = 5;

		/// <summary>
		/// Handle of the pending charge-up alarm, or kInvalidHandle when none is scheduled; it is
		/// replaced after every use and cleared on reset.
		/// </summary>
		private AlarmHandle mChargeAlarm = AlarmHandle.kInvalidHandle;

		#endregion

		#region Methods

		private static string LocalizeString(Sim actor, string name, params object[] parameters)
		{
			return Localization.LocalizeString(actor.IsFemale, sLocalizationKey + name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}

		/// <summary>
		/// True while fewer than kTimeBetweenUses hours have passed since the last use; with the
		/// default of 4, a machine used at 10:00 stays on cooldown until 14:00.
		/// </summary>
		public bool IsOnCooldown()
		{
			return SimClock.ElapsedTime(TimeUnit.Hours, mLastUsed) < kTimeBetweenUses;
		}

		#endregion

		#region Overrides

		public override void OnStartup()
		{
			base.OnStartup();
			AddInteraction(CreateWeather.Singleton);
			// Registering ItemComponent with the Sim inventory type lets the machine be carried in
			// a Sim's inventory.
			AddComponent<ItemComponent>(new List<Type>(ItemComponent.SimInventoryItem));
			// Brings the visible charge display in line with mChargesLeft as the object starts up.
			SetChargeIndicator();
		}

		/// <summary>
		/// A reset refills all charges and cancels any pending charge-up alarm, since a full
		/// machine has nothing left to recharge.
		/// </summary>
		protected override void DoReset(ResetInformation resetInformation)
		{
			base.DoReset(resetInformation);
			mChargesLeft = sMaxCharges;
			SetChargeIndicator();

			if (mChargeAlarm != AlarmHandle.kInvalidHandle)
			{
				RemoveAlarm(mChargeAlarm);
				mChargeAlarm = AlarmHandle.kInvalidHandle;
			}
		}

		public override bool HandToolAllowPlacement(ref string errorStr)
		{
			// Placement is refused in one world type; in every other world the base class decides.
			if (GameUtils.GetCurrentWorldType() == (WorldType)1)
			{
				return false;
			}
			return base.HandToolAllowPlacement(ref errorStr);
		}

		public override bool PackForMovingOverride()
		{
			return true; // Pack it up, pack it in
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Alarm callback that adds one charge, refreshes the display, and schedules itself again
		/// only while still below full, so the chain stops at five. For example, at 2 charges with
		/// the default 12 hours, the machine reaches 5 after 36 hours and then schedules nothing
		/// more.
		/// </summary>
		private void ChargeUp()
		{
			if (mChargesLeft < sMaxCharges)
			{
				mChargesLeft++;
			}
			SetChargeIndicator();

			if (mChargesLeft < sMaxCharges)
			{
				mChargeAlarm = AddAlarm(WeatherMachine.kTimeBetweenChargeUps, TimeUnit.Hours, ChargeUp, "Weather Machine Charge Alarm", AlarmType.AlwaysPersisted);
			}
		}

		/// <summary>
		/// Maps each count from 0 to 5 to a geometry state of the model; any other value leaves the
		/// current state unchanged.
		/// </summary>
		private void SetChargeIndicator()
		{
			switch (mChargesLeft)
			{
				case 0:
					SetGeometryState("zero");
					break;
				case 1:
					SetGeometryState("one");
					break;
				case 2:
					SetGeometryState("two");
					break;
				case 3:
					SetGeometryState("three");
					break;
				case 4:
					SetGeometryState("four");
					break;
				case 5:
					SetGeometryState("five");
					break;
			}
		}

		#endregion

		#region Interaction

		sealed class CreateWeather : Interaction<Sim, WeatherMachine>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			public Weather ChosenWeather;

			/// <summary>
			/// Copies the weather from the Definition instance that the chosen pie-menu entry was
			/// built with, so Run and ChangeWeather know which weather to force.
			/// </summary>
			public override void ConfigureInteraction()
			{
				Definition definition = this.InteractionDefinition as Definition;
				ChosenWeather = definition.ChosenWeather;
			}

			protected override bool Run()
			{
				// The inner pathing footprint is turned off so the Sim can route into the slot,
				// then turned on again afterwards. Cleanup also enables it, which covers the early
				// return when routing fails.
				Target.DisableFootprint("ftp_placementPathing_innerShape");
				if (Actor.RouteToSlot(Target, (Slot)0x31229a4c) == false) return false;
				Target.EnableFootprint("ftp_placementPathing_innerShape");

				StandardEntry();
				BeginCommodityUpdates();

				EnterStateMachine("WeatherMachine", "Enter", "x");
				SetActor("weatherMachine", Target);

				// Spending a charge is tied to animation event 100, so the count drops only when
				// the animation reaches that point.
				AddOneShotScriptEventHandler(100, ChangeCharges);
				// Failure is decided before the animation runs, from the count as it stands now. A
				// machine at 1 charge still succeeds and ChangeCharges then takes it to 0; only
				// the next use at 0 charges rolls kChanceToFail.
				bool isTotalFail = Target.mChargesLeft == 0 && RandomUtil.RandomChance(WeatherMachine.kChanceToFail);
				string exitState = isTotalFail ? "FailExit" : "SuccessExit";
				AnimateSim(exitState);

				EndCommodityUpdates(true);
				StandardExit();

				Target.mLastUsed = SimClock.CurrentTime();

				// Every use replaces any pending charge-up alarm with a new one, so the recharge
				// clock restarts from this moment.
				Target.RemoveAlarm(Target.mChargeAlarm);
				Target.mChargeAlarm = Target.AddAlarm(WeatherMachine.kTimeBetweenChargeUps, TimeUnit.Hours, Target.ChargeUp, "Weather Machine Charge Alarm",AlarmType.AlwaysPersisted);

				if (isTotalFail)
				{
					// Send sim to a decent distance to get zapped
					ExitReason exitReasonBackup = Actor.ExitReason;
					// The Sim's current exit reasons are cleared for the wander and put back
					// before the lightning push, so they do not cut the wander short.
					Actor.RemoveExitReason(exitReasonBackup);
					Actor.Wander(0.5f, 1.5f, false, (RouteDistancePreference)4, false);
					Actor.AddExitReason(exitReasonBackup);
					Actor.PushGetStruckByLightning();
				}
				else
				{
					// The usage event is sent on every success, in addition to the
					// weather-specific event that ChangeWeather sends.
					EventTracker.SendEvent(EventTypeId.kUsedWeatherMachine, Actor);
					ChangeWeather();
				}

				return true;
			}

			public override void Cleanup()
			{
				base.Cleanup();
				Target.EnableFootprint("ftp_placementPathing_innerShape");
			}

			/// <summary>
			/// Forces the chosen weather for kWeatherLength hours and sends the matching creation
			/// event. Rain and snow are forced at heavy intensity with a temperature drawn from
			/// their tunable ranges; with the defaults, rain gets a value between 60 and 80. A
			/// weather type with no case here changes nothing and sends no event.
			/// </summary>
			private void ChangeWeather()
			{
				switch (ChosenWeather)
				{
					case Weather.Sunny:
						SeasonsManager.ForceRequestWeather(Weather.Sunny, kWeatherLength);
						EventTracker.SendEvent(EventTypeId.kCreatedWeatherSunny, Actor);
						break;
					case Weather.Foggy:
						SeasonsManager.ForceRequestWeather(Weather.Foggy, kWeatherLength);
						EventTracker.SendEvent(EventTypeId.kCreatedWeatherFog, Actor);
						break;
					case Weather.Hail:
						SeasonsManager.ForceRequestWeather(Weather.Hail, kWeatherLength);
						EventTracker.SendEvent(EventTypeId.kCreatedWeatherHail, Actor);
						break;
					case Weather.Rain:
						float rainTemp = RandomUtil.GetFloat(kCreateStormMinMaxRainTemp[0], kCreateStormMinMaxRainTemp[1]);
						SeasonsManager.ForceRequestWeatherWithIntensityAndTemperature(Weather.Rain, PrecipitationIntensity.Heavy, kWeatherLength, rainTemp);
						EventTracker.SendEvent(EventTypeId.kCreatedWeatherRain, Actor);
						break;
					case Weather.Snow:
						float snowTemp = RandomUtil.GetFloat(kCreateStormMinMaxSnowTemp[0], kCreateStormMinMaxSnowTemp[1]);
						SeasonsManager.ForceRequestWeatherWithIntensityAndTemperature(Weather.Snow, PrecipitationIntensity.Heavy, kWeatherLength, snowTemp);
						EventTracker.SendEvent(EventTypeId.kCreatedWeatherSnow, Actor);
						break;
				}
			}

			/// <summary>
			/// Runs on the animation event; at zero charges it does nothing, so the count never
			/// goes negative.
			/// </summary>
			private void ChangeCharges(StateMachineClient smc, IEvent evt)
			{
				if (Target.mChargesLeft > 0)
				{
					Target.mChargesLeft--;
					Target.SetChargeIndicator();
				}
			}

			/// <summary>
			/// Each instance stands for one pie-menu entry. The parameterless constructor serves
			/// only for the registered Singleton, from which AddInteractions builds the real
			/// entries.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, WeatherMachine, CreateWeather>
			{
				public Weather ChosenWeather;

				/// <summary>
				/// Marks the placeholder entry shown during cooldown; it is named by the generic
				/// ChangeWeather string and always fails Test.
				/// </summary>
				bool mIsTotalFail;

				public Definition()
				{ }

				public Definition(Weather chosenWeather, bool isTotalFail)
				{ //Used to create instances for the pie menu display
					ChosenWeather = chosenWeather;
					mIsTotalFail = isTotalFail;
				}

				public override string[] GetPath(bool isFemale)
				{
					// The placeholder gets no submenu path, so it appears directly on the menu,
					// while the weather entries are grouped under the ChangeWeather submenu.
					if (mIsTotalFail) return new string[0];
					return new string[] { LocalizeString(isFemale, "ChangeWeather") };
				}

				protected override string GetInteractionName(Sim actor, WeatherMachine target, InteractionObjectPair iop)
				{
					if (mIsTotalFail)
					{
						return LocalizeString(actor, "ChangeWeather");
					}
					else
					{
						// Weather entries are localized by their enum member name, so each
						// player-facing weather needs a string under that key.
						return LocalizeString(actor, ChosenWeather.ToString());
					}
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, WeatherMachine target, List<InteractionObjectPair> results)
				{
					if (target.IsOnCooldown())
					{ // Can't use it yet. Add a dummy instance to the pie menu to convey that.
						// The placeholder carries weather value 0, which is never acted on because
						// the entry cannot pass Test.
						results.Add(new InteractionObjectPair(new Definition((Weather)0, true), iop.Target));
					}
					else
					{ // Power it up. Create an instance of the interaction for each possible weather.
						foreach (Weather w in SeasonsManager.sPlayerFacingWeatherTypes)
						{
							results.Add(new InteractionObjectPair(new Definition(w, false), iop.Target));
						}
					}					
				}

				/// <summary>
				/// Greys out the cooldown placeholder with a wait tooltip, and greys out any entry
				/// for the weather already active, such as Rain while it is raining.
				/// </summary>
				protected override bool Test(Sim a, WeatherMachine target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (mIsTotalFail)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a, "WaitForCooldown"));						
						return false;
					}

					if (ChosenWeather == SeasonsManager.CurrentWeather)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a, "IsAlreadyThisWeather"));						
						return false;
					}

					return true;
				}
			}
		}
		#endregion
	}
}
