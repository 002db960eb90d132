/*
 * Debug menu interactions nested in Terrain that run immediately when the terrain is clicked. They
 * add or load test challenges, send a passport show event, draw pond bounds on a lot, fill the
 * town with households, and force season, weather, temperature and wind-intensity overrides
 * through SeasonsManager. Most classes pair a Run with a private Definition reached through a
 * static Singleton; the Definition's Test decides availability, and its name and path place the
 * entry in the menu. The seasons definitions store their chosen value in a field, and
 * AddInteractions clones one definition per value so a single Singleton expands into a submenu
 * whose Run reads that value back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Sims3;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.DynamicChallenges;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Seasons;

namespace Sims3.Gameplay.Core
{
	public partial class Terrain : GameObject, ICanHaveInvalidObjectId
	{
		public partial class DEBUG_RemoveDebugChallenges : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			/// <summary>
			/// Menu definition for removing the test challenge, with a fixed, unlocalized label.
			/// </summary>
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.DEBUG_RemoveDebugChallenges>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "DEBUG: Remove test Challenge";
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}

				/// <summary>
				/// Accepts every actor, target and autonomy setting, so availability rests only on
				/// what the base class checks.
				/// </summary>
				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		public class DEBUG_AddDebugChallenges : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			/// <summary>
			/// Asks the shared challenge manager to add its test challenge, then finishes at once.
			/// </summary>
			protected override bool Run()
			{
				DynamicChallengeManager.Instance.AddTestChallenge();
				return true;
			}

			/// <summary>
			/// The nested Definition type is private, so this field is the only way outside code
			/// can reach this interaction's definition.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_AddDebugChallenges.Definition();

			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.DEBUG_AddDebugChallenges>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "DEBUG: Add test Challenge";
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}

				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		public class DEBUG_SimulateNewChallengesLoaded : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			protected override bool Run()
			{
				// Has the challenge manager run its newly-downloaded-challenges load path, with no
				// download involved.
				DynamicChallengeManager.Instance.LoadNewlyDownloadedChallenges();
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_SimulateNewChallengesLoaded.Definition();

			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.DEBUG_SimulateNewChallengesLoaded>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "DEBUG: Simulate New Challenge Load";
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}

				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		public class DEBUG_PromptForPassportShowMemory : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			protected override bool Run()
			{
				// Falls back to the selected Sim when no Sim is hosted through Passport.
				Sim sim = (Passport.Passport.Instance.GetHostedSim() == null) ? PlumbBob.SelectedActor : Passport.Passport.Instance.GetHostedSim();
				// The selected Sim is always the event's actor, so with no hosted Sim the actor
				// and target are the same Sim.
				EventTracker.SendEvent(EventTypeId.kPassportShowStarted, PlumbBob.SelectedActor, sim);
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_PromptForPassportShowMemory.Definition();

			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.DEBUG_PromptForPassportShowMemory>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "Debug: Prompt for passport show memory";
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}

				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		public class DEBUG_ShowPondInfo : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			protected override bool Run()
			{
				// Finds the lot under the click; outside any lot nothing is drawn or shown, and
				// the interaction still returns true.
				Lot lotAtPoint = LotManager.GetLotAtPoint(Hit.mPoint);
				if (lotAtPoint != null)
				{
					// Starts empty and is replaced through the ref argument; a false return from
					// GetAllPondIds leads to the "no ponds" message.
					uint[] array = new uint[0];
					if (World.GetAllPondIds(lotAtPoint.LotId, ref array))
					{
						foreach (uint pondId in array)
						{
							// Filled through the ref argument; a pond whose info lookup fails is
							// skipped without any drawing or message.
							PondInfo pondInfo = default(PondInfo);
							if (World.GetPondInfo(pondId, lotAtPoint.LotId, ref pondInfo))
							{
								// These four timed lines outline the pond's bounds in red, from
								// corner 0 to 1, 2, 3 and back to 0, each with a duration of 5.
								DebugDraw.DrawLineTimed(pondInfo.mBoundCorner0, pondInfo.mBoundCorner1, Color.Preset.Red, 5f);
								DebugDraw.DrawLineTimed(pondInfo.mBoundCorner1, pondInfo.mBoundCorner2, Color.Preset.Red, 5f);
								DebugDraw.DrawLineTimed(pondInfo.mBoundCorner2, pondInfo.mBoundCorner3, Color.Preset.Red, 5f);
								DebugDraw.DrawLineTimed(pondInfo.mBoundCorner3, pondInfo.mBoundCorner0, Color.Preset.Red, 5f);
							}
						}
						// The pond at the clicked point is shown in the message.
						uint pondAtPoint = World.GetPondAtPoint(lotAtPoint.LotId, Hit.mPoint);
						// With three pond ids found and pond 7 under the click, the text gives the
						// count 3 and the id 7.
						string text = "Lot has " + array.Length + " ponds.  Pont at point is " + pondAtPoint;
						SimpleMessageDialog.Show("Show Pond Info Test", text);
					}
					else
					{
						string text2 = "Lot has no ponds";
						SimpleMessageDialog.Show("Show Pond Info Test", text2);
					}
				}
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_ShowPondInfo.Definition();

			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.DEBUG_ShowPondInfo>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "Debug: Show Pond Info";
				}

				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}

				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Tops up the town with generated families, moves some of them into empty homes, then
		/// reports population counts.
		/// </summary>
		private sealed class DEBUG_PopulateWorldWithSims : ImmediateInteractionGameObjectHit<Sim, Terrain>
		{
			/// <summary>
			/// Target number of townie descriptions; whole families are added, so the final count
			/// can pass it.
			/// </summary>
			private const int kTownieMax = 20;

			/// <summary>
			/// Target number of Sims living in the world; the move-in loop can pass it by part of a
			/// family.
			/// </summary>
			private const int kLivingInWorldMax = 50;

			/// <summary>
			/// Compares y before x, so sorting puts lots with more doors first; for example, a lot
			/// with 4 doors sorts ahead of one with 2.
			/// </summary>
			private int LotCompare(Lot x, Lot y)
			{
				int length = y.GetObjects<Door>().Length;
				int length2 = x.GetObjects<Door>().Length;
				return length.CompareTo(length2);
			}

			protected override bool Run()
			{
				try
				{
					List<SimDescription> list = Household.AllTownieSimDescriptions();
					int num = list.Count;
					// The count is not re-read inside the loop. It grows by each new family's
					// size: 17 townies plus a family of 4 gives 21 and ends the loop.
					while(num < kTownieMax)
					{
						SimUtils.HouseholdCreationSpec householdCreationSpec = SimUtils.HouseholdCreationSpec.MakeTypicalFamily();
						Household household = householdCreationSpec.Instantiate();
						num += household.NumActorMembersCountingPregnancy;
					}
					List<Lot> list2 = new List<Lot>();
					// The untyped enumerator over LotManager.AllLots is why each element is cast
					// to Lot.
					IEnumerator enumerator = LotManager.AllLots.GetEnumerator();
					while(enumerator.MoveNext())
					{
						Lot lot = (Lot)enumerator.Current;
						// Only unoccupied residential lots that are not the world lot can receive
						// a family.
						if(!lot.IsWorldLot && lot.IsResidentialLot && lot.Household == null)
						{
							list2.Add(lot);
						}
					}
					list2.Sort(new Comparison<Lot>(this.LotCompare));
					List<SimDescription> list3 = Household.AllSimsLivingInWorld();
					int num2 = list3.Count;
					// Stops when the target is reached or no candidate lot is left, so a town with
					// few empty homes can end below 50.
					while(num2 < kLivingInWorldMax && list2.Count > 0)
					{
						SimUtils.HouseholdCreationSpec householdCreationSpec2 = SimUtils.HouseholdCreationSpec.MakeTypicalFamily();
						Household household2 = householdCreationSpec2.Instantiate();
						// Index 0 is the candidate with the most doors; it is removed after use so
						// no lot gets two families.
						Lot lot2 = list2[0];
						lot2.MoveIn(household2);
						list2.Remove(lot2);
						num2 += household2.NumActorMembersCountingPregnancy;
						// Sims are placed on the lot only after MoveIn, since each description is
						// instantiated on that lot.
						foreach(SimDescription simDescription in household2.SimDescriptions)
						{
							simDescription.Instantiate(lot2);
						}
					}
					// Counts are taken fresh after creation, so the report includes every
					// household added above.
					int num3 = Household.AllTownieSimDescriptions().Count;
					int num4 = Household.AllSimsLivingInWorld().Count;
					int numActorMembersCountingPregnancy = Household.NpcHousehold.NumActorMembersCountingPregnancy;
					// Total descriptions add townies, Sims living in the world and members of the
					// service NPC household; instantiated Sims are counted separately.
					int num5 = num3 + num4 + numActorMembersCountingPregnancy;
					StringBuilder stringBuilder = new StringBuilder("World Sim Population Stats\n");
					stringBuilder.AppendFormat("\nTotal SimDescriptions: {0}", num5);
					stringBuilder.AppendFormat("\nTotal Instantiated Sims: {0}", LotManager.Actors.Count);
					stringBuilder.AppendFormat("\nTownies: {0}", num3);
					stringBuilder.AppendFormat("\nLiving With Home In World: {0}", num4);
					stringBuilder.AppendFormat("\nService NPC SimDescriptions: {0}", numActorMembersCountingPregnancy);
					StyledNotification.Show(new StyledNotification.Format(stringBuilder.ToString(), StyledNotification.NotificationStyle.kDebugAlert));
				}
				catch(Exception ex)
				{
					// Any exception ends population early; households created before it stay in
					// place, and a notice is shown only while a notification manager exists.
					if(NotificationManager.Instance != null)
					{
						string text = "Aborting DEBUG_PopulateWorldWithSims since some sim creation threw an exception\n" + ex.ToString();
						StyledNotification.Show(new StyledNotification.Format(text, StyledNotification.NotificationStyle.kDebugAlert));
					}
				}
				// Returns true whether population finished or was aborted.
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_PopulateWorldWithSims.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, Terrain.DEBUG_PopulateWorldWithSims>
			{
				/// <summary>
				/// No condition is checked here, so the entry is offered to any Sim on any terrain
				/// target.
				/// </summary>
				protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					// Fixed label, not localized like the seasons entries.
					return "PopulateWorldWithSims";
				}
			}
		}

		private class DEBUG_ChangeSeason : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			protected override bool Run()
			{
				// The definition here is the per-season clone the player picked, not the
				// Singleton, so its mSeason names the target season.
				Terrain.DEBUG_ChangeSeason.Definition definition = base.InteractionDefinition as Terrain.DEBUG_ChangeSeason.Definition;
				SeasonsManager.ForceRequestSeason(definition.mSeason);
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_ChangeSeason.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, Terrain.DEBUG_ChangeSeason>
			{
				/// <summary>
				/// Spring applies only to the Singleton; AddInteractions sets the season on every
				/// clone it creates.
				/// </summary>
				public Season mSeason = Season.Spring;

				protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Without Seasons the entry fails its test and no tooltip is set.
					if(!SeasonsManager.Enabled)
					{
						return false;
					}
					if(this.mSeason == SeasonsManager.CurrentSeason)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(SeasonsManager.LocalizeInteraction("DebugChangeSeason", "CurrentSeason", new object[0]));
						return false;
					}
					// A disabled season gets an explanatory tooltip, but the test still passes, so
					// the season can still be forced.
					if(!SeasonsManager.GetSeasonEnabled(this.mSeason))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(SeasonsManager.LocalizeInteraction("DebugChangeSeason", "DisabledSeason", new object[0]));
					}
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					// Places every season entry under the Seasons cheat folder and a Change Season
					// submenu, where each entry shows its localized season name.
					return new string[]
					{
						Cheats.LocalizeString("SeasonsPath", new object[0]),
						SeasonsManager.LocalizeInteraction("DebugChangeSeason", "ChangeSeason", new object[0])
					};
				}

				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return SeasonsManager.LocalizeSeason(this.mSeason);
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
				{
					// Adds one clone for each Season enum value, all paired with the same target,
					// so the menu lists every season.
					foreach(object obj in Enum.GetValues(typeof(Season)))
					{
						Season season = (Season) obj;
						Terrain.DEBUG_ChangeSeason.Definition definition = new Terrain.DEBUG_ChangeSeason.Definition();
						definition.mSeason = season;
						results.Add(new InteractionObjectPair(definition, target));
					}
				}
			}
		}

		private class DEBUG_ChangeWeather : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			protected override bool Run()
			{
				Terrain.DEBUG_ChangeWeather.Definition definition = base.InteractionDefinition as Terrain.DEBUG_ChangeWeather.Definition;
				// Rain and snow are requested with the stored intensity and a second argument of
				// 0f; every other weather goes through the plain weather request.
				if(definition.mWeather == Weather.Rain)
				{
					SeasonsManager.ForceRequestRainWithIntensity(definition.mIntensity, 0f);
				}
				else if(definition.mWeather == Weather.Snow)
				{
					SeasonsManager.ForceRequestSnowWithIntensity(definition.mIntensity, 0f);
				}
				else
				{
					SeasonsManager.ForceRequestWeather(definition.mWeather);
				}
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_ChangeWeather.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, Terrain.DEBUG_ChangeWeather>
			{
				public Weather mWeather;

				/// <summary>
				/// AddInteractions sets this for every rain and snow entry; other weathers keep -1,
				/// and Run does not read it for them.
				/// </summary>
				public PrecipitationIntensity mIntensity = (PrecipitationIntensity)(-1);

				protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if(!SeasonsManager.Enabled)
					{
						return false;
					}
					// The weather already in effect is greyed out with a tooltip.
					if(this.mWeather == SeasonsManager.CurrentWeather)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(SeasonsManager.LocalizeInteraction("DebugChangeWeather", "CurrentWeather", new object[0]));
						return false;
					}
					// A weather already forced is greyed out too, with its own tooltip.
					if(this.mWeather == SeasonsManager.ForcedWeather)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(SeasonsManager.LocalizeInteraction("DebugChangeWeather", "TransitioningToWeather", new object[0]));
						return false;
					}
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					// Rain and snow get an extra submenu level, for example Seasons > Change
					// Weather To > Rain…, and the entries inside it are named by intensity.
					if(this.mWeather == Weather.Rain || this.mWeather == Weather.Snow)
					{
						return new string[]
						{
							Cheats.LocalizeString("SeasonsPath", new object[0]),
							SeasonsManager.LocalizeInteraction("DebugChangeWeather", "ChangeWeatherTo", new object[0]),
							SeasonsManager.LocalizeWeather(this.mWeather) + Localization.Ellipsis
						};
					}
					return new string[]
					{
						Cheats.LocalizeString("SeasonsPath", new object[0]),
						SeasonsManager.LocalizeInteraction("DebugChangeWeather", "ChangeWeatherTo", new object[0])
					};
				}

				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					// Matches GetPath: precipitation entries show the intensity, because the
					// weather name is already in the submenu above them.
					if(this.mWeather == Weather.Rain || this.mWeather == Weather.Snow)
					{
						return SeasonsManager.LocalizeIntensity(this.mIntensity);
					}
					return SeasonsManager.LocalizeWeather(this.mWeather);
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
				{
					// Only the player-facing weather types are offered; rain and snow each expand
					// into one entry per intensity value.
					foreach(object obj in SeasonsManager.sPlayerFacingWeatherTypes)
					{
						Weather weather = (Weather) obj;
						if(weather == Weather.Rain || weather == Weather.Snow)
						{
							foreach(object obj2 in Enum.GetValues(typeof(PrecipitationIntensity)))
							{
								PrecipitationIntensity precipitationIntensity = (PrecipitationIntensity) obj2;
								Terrain.DEBUG_ChangeWeather.Definition definition = new Terrain.DEBUG_ChangeWeather.Definition();
								definition.mWeather = weather;
								definition.mIntensity = precipitationIntensity;
								results.Add(new InteractionObjectPair(definition, target));
							}
						}
						else
						{
							Terrain.DEBUG_ChangeWeather.Definition definition2 = new Terrain.DEBUG_ChangeWeather.Definition();
							definition2.mWeather = weather;
							results.Add(new InteractionObjectPair(definition2, target));
						}
					}
				}
			}
		}

		private class DEBUG_SetTemperature : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			protected override bool Run()
			{
				// The prompt is prefilled with the current temperature truncated to a whole
				// number, so 72.6 shows as 72.
				string text = StringInputDialog.Show(SeasonsManager.LocalizeInteraction("DebugSetTemperature", "SetTemperature", new object[0]), SeasonsManager.LocalizeInteraction("DebugSetTemperature", "SetTemperatureDialogText", new object[0]), ((int)SeasonsManager.Temperature).ToString(), true);
				// A cancelled or empty entry leaves the temperature untouched.
				if(string.IsNullOrEmpty(text))
				{
					return true;
				}
				float temperature;
				// Text that does not parse as a float is ignored, with no error shown.
				if(!float.TryParse(text, out temperature))
				{
					return true;
				}
				// The override flag is set before the value, so the value takes effect under the
				// flag that Unset later clears.
				SeasonsManager.Debug_AddFlags(SeasonsDebugFlag.TemperatureOverride);
				SeasonsManager.Debug_SetTemperatureOverride(temperature);
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_SetTemperature.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, Terrain.DEBUG_SetTemperature>
			{
				protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Offered only while Seasons is enabled; no tooltip is given.
					return SeasonsManager.Enabled;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Cheats.LocalizeString("SeasonsPath", new object[0])
					};
				}

				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return SeasonsManager.LocalizeInteraction("DebugSetTemperature", "SetTemperature", new object[0]);
				}
			}
		}

		private class DEBUG_UnsetTemperature : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			protected override bool Run()
			{
				// Clears only the override flag; the stored override value is not reset here.
				SeasonsManager.Debug_RemoveFlags(SeasonsDebugFlag.TemperatureOverride);
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_UnsetTemperature.Definition();

			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, Terrain.DEBUG_UnsetTemperature>
			{
				protected override bool Test(Sim actor, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if(!SeasonsManager.Enabled)
					{
						return false;
					}
					// Offered only while a temperature override is active, so it pairs with Set
					// Temperature.
					return SeasonsManager.Debug_HasFlags(SeasonsDebugFlag.TemperatureOverride);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Cheats.LocalizeString("SeasonsPath", new object[0])
					};
				}

				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return SeasonsManager.LocalizeInteraction("DebugUnsetTemperature", "UnsetTemperature", new object[0]);
				}
			}
		}

		private partial class DEBUG_ChangeWindIntensity : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			protected override bool Run()
			{
				// Reads the chosen definition's fields; the intensity is written even when
				// mOverride turns the override flag off.
				Terrain.DEBUG_ChangeWindIntensity.Definition definition = base.InteractionDefinition as Terrain.DEBUG_ChangeWindIntensity.Definition;
				SeasonsManager.Debug_SetFlags(SeasonsDebugFlag.WindIntensityOverride, definition.mOverride);
				SeasonsManager.DebugWindIntensity = definition.mWindIntensity;
				return true;
			}

			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_ChangeWindIntensity.Definition();

			[DoesntRequireTuning]
			private sealed partial class Definition : ActorlessInteractionDefinition<Sim, IGameObject, Terrain.DEBUG_ChangeWindIntensity>
			{
				/// <summary>
				/// True sets the wind-intensity override flag when Run executes, and false clears
				/// it.
				/// </summary>
				public bool mOverride;
			}
		}
	}
}
