/*
 * Implements the shared behaviour of controllable lights: on/off state, brightness, colour,
 * black-light mode, and automatic switching as Sims come, go, sleep or wake. Whether a light is on
 * lives in the engine dimmer, which IsLightOn reads and which this class writes only from
 * SwitchLightInternal; that method scales the dimmer by Intensity and refreshes the black-light
 * room marker. Nested interaction classes expand one registered Singleton into concrete menu
 * entries in AddInteractions, one per scope, colour or intensity. Their Run methods dispatch to
 * helpers that loop over the lot's lights. Settings persist through world-builder data and content
 * export/import, which share the same numeric property keys. Tomb components observe SwitchLight
 * through triggers and drive the light back through the Behavior callbacks.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Queries = Sims3.Gameplay.Queries;
namespace Sims3.Gameplay.Abstracts
{
	public abstract class LightGameObject : GameObject, IUserControlledLight, ILight, IHasWorldBuilderData, ICanHasTombObjectComponent, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Flips black-light mode on this light, its room or the whole lot. As an immediate
		/// interaction, Run executes at once, with no routing or animation.
		/// </summary>
		protected class ToggleBlackLight : ImmediateInteraction<Sim, LightGameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, LightGameObject, ToggleBlackLight>
			{
				/// <summary>
				/// Label shown for the entry; GetInteractionName returns it unchanged.
				/// </summary>
				public string MenuText = string.Empty;

				/// <summary>
				/// Submenu path. The three-argument constructor makes it one level deep, and the
				/// text-only constructor leaves it empty so the entry sits at the top of the menu.
				/// </summary>
				public string[] MenuPath;

				/// <summary>
				/// Scope the entry acts on. The text-only constructor never sets it, so it keeps
				/// ThisLight, the enum's first value.
				/// </summary>
				public LightsToChange TargetLights;

				public Definition()
				{
				}

				public Definition(string text, string path, LightsToChange target)
				{
					MenuText = text;
					MenuPath = new string[1] { path };
					TargetLights = target;
				}

				public Definition(string text)
				{
					MenuText = text;
					MenuPath = new string[0];
				}

				public override string[] GetPath(bool isFemale)
				{
					return MenuPath;
				}

				/// <summary>
				/// Adds either one top-level toggle or a submenu of scope entries, depending on the
				/// light's mode and whether it stands outside.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, LightGameObject target, List<InteractionObjectPair> results)
				{
					if (!target.IsBlackLightModeEnabled)
					{
						return;
					}
					// A normal light that stands outside gets a single entry acting on itself
					// only, because TargetLights keeps its ThisLight default. SetBlackLights with
					// the house scope skips outside lights anyway.
					if (!target.IsBlackLight && target.IsOutside)
					{
						results.Add(new InteractionObjectPair(new Definition(LocalizeString("ToggleBlackLight", new object[0])), iop.Target));
						return;
					}
					// The submenu label reflects the target's current mode, so all scope entries
					// share one label: "Untoggle" for a black light and "Toggle" otherwise.
					string path = LocalizeString(target.IsBlackLight ? "UntoggleBlackLight" : "ToggleBlackLight", new object[0]);
					results.Add(new InteractionObjectPair(new Definition(LocalizeString("ThisLight", new object[0]), path, LightsToChange.ThisLight), iop.Target));
					results.Add(new InteractionObjectPair(new Definition(LocalizeString("ThisHouse", new object[0]), path, LightsToChange.ThisHouse), iop.Target));
					// The room scope is listed only when the current lot's id is not
					// ulong.MaxValue. The same check gates the room entries of TurnOn, TurnOff and
					// SetColor.
					if (target.LotCurrent.LotId != ulong.MaxValue)
					{
						results.Add(new InteractionObjectPair(new Definition(LocalizeString("ThisRoom", new object[0]), path, LightsToChange.ThisRoom), iop.Target));
					}
				}

				protected override string GetInteractionName(Sim a, LightGameObject target, InteractionObjectPair interaction)
				{
					return MenuText;
				}

				/// <summary>
				/// Same visibility gate as the other light interactions. It also fails when a
				/// subclass turns IsBlackLightModeEnabled off, so those lights never offer the
				/// toggle.
				/// </summary>
				protected override bool Test(Sim a, LightGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!target.IsBlackLightModeEnabled)
					{
						return false;
					}
					if (TombRoomManager.IsObjectInATombOrHiddenRoom(target) || target.InteractionsDisabled || target.LotCurrent.IsRoomInPublicList(target.RoomId))
					{
						return false;
					}
					return true;
				}
			}

			/// <summary>
			/// Registered instance with no text or path. AddInteractions expands it into the
			/// concrete Definition objects the player actually picks from.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// The cast recovers the picked entry, which carries the chosen scope.
				Definition definition = InteractionDefinition as Definition;
				// Every light in scope gets the opposite of the target's current mode rather than
				// flipping individually. A room holding one black light and one normal light,
				// toggled from the normal one, ends with both as black lights.
				Target.SetBlackLights(!Target.IsBlackLight, definition.TargetLights);
				return true;
			}
		}

		/// <summary>
		/// Turns lights on for the chosen scope and marks each one user controlled. Automatic
		/// switching then leaves those lights alone until AutoLights clears the flag.
		/// </summary>
		public class TurnOn : ImmediateInteraction<Sim, IUserControlledLight>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IUserControlledLight, TurnOn>
			{
				/// <summary>
				/// Label shown for the entry; GetInteractionName returns it unchanged.
				/// </summary>
				public string MenuText = string.Empty;

				public string[] MenuPath;

				/// <summary>
				/// Scope read by Run to choose between one light, the room or the whole lot.
				/// </summary>
				public LightsToChange TargetLights;

				public Definition()
				{
				}

				public Definition(string text, string path, LightsToChange target)
				{
					MenuText = text;
					MenuPath = new string[1] { path };
					TargetLights = target;
				}

				public override string[] GetPath(bool isFemale)
				{
					return MenuPath;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IUserControlledLight target, List<InteractionObjectPair> results)
				{
					// Uses the virtual LightLocalizeString so that implementers of
					// IUserControlledLight can supply their own strings. The submenu label differs
					// for black lights.
					string path = target.LightLocalizeString(target.IsBlackLight ? "TurnOnBlackLight" : "TurnOn", new object[0]);
					results.Add(new InteractionObjectPair(new Definition(target.LightLocalizeString("ThisLight", new object[0]), path, LightsToChange.ThisLight), iop.Target));
					results.Add(new InteractionObjectPair(new Definition(target.LightLocalizeString("ThisHouse", new object[0]), path, LightsToChange.ThisHouse), iop.Target));
					if (target.LotCurrent.LotId != ulong.MaxValue)
					{
						results.Add(new InteractionObjectPair(new Definition(target.LightLocalizeString("ThisRoom", new object[0]), path, LightsToChange.ThisRoom), iop.Target));
					}
				}

				protected override string GetInteractionName(Sim a, IUserControlledLight target, InteractionObjectPair interaction)
				{
					return MenuText;
				}

				/// <summary>
				/// Besides the usual gate, the entry is hidden once the light is already on, which
				/// IsLightOn judges from the dimmer.
				/// </summary>
				protected override bool Test(Sim a, IUserControlledLight target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (TombRoomManager.IsObjectInATombOrHiddenRoom(target) || target.InteractionsDisabled || target.LotCurrent.IsRoomInPublicList(target.RoomId))
					{
						return false;
					}
					return !target.IsLightOn();
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// The chained ifs mean a scope outside the three known values does nothing, and Run
			/// still returns true.
			/// </summary>
			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				if (definition.TargetLights == LightsToChange.ThisLight)
				{
					// Passing true as the second argument sets UserControlled. This is what keeps
					// AutoLightsOn and AutoLightsOff from switching the light afterwards.
					Target.SwitchLight(true, true);
				}
				else if (definition.TargetLights == LightsToChange.ThisRoom)
				{
					Target.SwitchLightsInRoom(true, true);
				}
				else if (definition.TargetLights == LightsToChange.ThisHouse)
				{
					Target.SwitchLightsInHouse(true, true);
				}
				return true;
			}
		}

		/// <summary>
		/// Mirror of TurnOn. It switches lights off for the chosen scope and also marks them user
		/// controlled, so automatic switching will not turn them back on.
		/// </summary>
		public class TurnOff : ImmediateInteraction<Sim, IUserControlledLight>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IUserControlledLight, TurnOff>
			{
				public string MenuText = string.Empty;

				public string[] MenuPath;

				public LightsToChange TargetLights;

				public Definition()
				{
				}

				public Definition(string text, string path, LightsToChange target)
				{
					MenuText = text;
					MenuPath = new string[1] { path };
					TargetLights = target;
				}

				public override string[] GetPath(bool isFemale)
				{
					return MenuPath;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IUserControlledLight target, List<InteractionObjectPair> results)
				{
					string path = target.LightLocalizeString(target.IsBlackLight ? "TurnOffBlackLight" : "TurnOff", new object[0]);
					results.Add(new InteractionObjectPair(new Definition(target.LightLocalizeString("ThisLight", new object[0]), path, LightsToChange.ThisLight), iop.Target));
					results.Add(new InteractionObjectPair(new Definition(target.LightLocalizeString("ThisHouse", new object[0]), path, LightsToChange.ThisHouse), iop.Target));
					if (target.LotCurrent.LotId != ulong.MaxValue)
					{
						results.Add(new InteractionObjectPair(new Definition(target.LightLocalizeString("ThisRoom", new object[0]), path, LightsToChange.ThisRoom), iop.Target));
					}
				}

				protected override string GetInteractionName(Sim a, IUserControlledLight target, InteractionObjectPair interaction)
				{
					return MenuText;
				}

				/// <summary>
				/// Offered only while the target is lit, the opposite of TurnOn's test.
				/// </summary>
				protected override bool Test(Sim a, IUserControlledLight target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (TombRoomManager.IsObjectInATombOrHiddenRoom(target) || target.InteractionsDisabled || target.LotCurrent.IsRoomInPublicList(target.RoomId))
					{
						return false;
					}
					return target.IsLightOn();
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				if (definition.TargetLights == LightsToChange.ThisLight)
				{
					Target.SwitchLight(false, true);
				}
				else if (definition.TargetLights == LightsToChange.ThisRoom)
				{
					Target.SwitchLightsInRoom(false, true);
				}
				else if (definition.TargetLights == LightsToChange.ThisHouse)
				{
					Target.SwitchLightsInHouse(false, true);
				}
				return true;
			}
		}

		/// <summary>
		/// Autonomous action for Frugal or environmentally conscious Sims. Late at night, when
		/// alone in a lit room, the Sim walks toward a door of that room and switches the room's
		/// lights off.
		/// </summary>
		private sealed class FrugalTurnOff : Interaction<Sim, LightGameObject>
		{
			private sealed class Definition : InteractionDefinition<Sim, LightGameObject, FrugalTurnOff>
			{
				protected override bool Test(Sim a, LightGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (TombRoomManager.IsObjectInATombOrHiddenRoom(target) || target.InteractionsDisabled || target.LotCurrent.IsRoomInPublicList(target.RoomId))
					{
						return false;
					}
					// All three conditions must hold: one of the traits, the light on, and the
					// current hour inside the kLightsOffStart to kLightsOffEnd window.
					if (a.TraitManager.HasAnyElement(TraitNames.Frugal, TraitNames.EnvironmentallyConscious) && target.IsLightOn() && SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, kLightsOffStart, kLightsOffEnd))
					{
						// The room is looked up on the actor's lot, using the target's room id.
						// Any other Sim in that list makes the test fail; an empty list or one
						// holding only the actor passes.
						List<Sim> objectsInRoom = a.LotCurrent.GetObjectsInRoom<Sim>(target.RoomId);
						foreach (Sim item in objectsInRoom)
						{
							if (item != a)
							{
								return false;
							}
						}
						return true;
					}
					return false;
				}
			}

			/// <summary>
			/// With the defaults of 21 and 5, the start is later than the end, so the window runs
			/// from 9 PM across midnight to 5 AM.
			/// </summary>
			[Tunable]
			[TunableComment("Range:  Hour of day.  Description:  Starting hour at which Frugal Sims want to turn off lights if there's nobody else in the room.")]
			private static float kLightsOffStart = 21f;

			[Tunable]
			[TunableComment("Range:  Hour of day.  Description:  Ending hour at which Frugal Sims want to turn off lights if there's nobody else in the room.")]
			private static float kLightsOffEnd = 5f;

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// A light with no enclosing door cannot be used, and the interaction fails before
				// any routing.
				List<Door> doorsEnclosingObject = Door.GetDoorsEnclosingObject(Target);
				if (doorsEnclosingObject.Count == 0)
				{
					return false;
				}
				// Only the first door returned is used as the walk-to point.
				Door door = doorsEnclosingObject[0];
				Route route = Actor.CreateRoute();
				// Plans a spot 1 to 5 units from the door, preferring the point nearest the Sim.
				// The route is restricted to the target's room on the target's lot, so the Sim
				// switches off from inside the room.
				route.PlanToPointRadialRange(door.Position, 1f, 5f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, Target.LotCurrent.LotId, new int[1] { Target.RoomId });
				if (!Actor.DoRoute(route))
				{
					return false;
				}
				// Entry, commodity updates and the state machine are started in this order and
				// closed in reverse below. The AnimateSim steps run against the "TurnOff" machine
				// entered here.
				StandardEntry();
				BeginCommodityUpdates();
				EnterStateMachine("TurnOff", "Enter", "x");
				// Shows a high-priority, medium-length money balloon with the dislike axis while
				// the Sim turns the lights off.
				ThoughtBalloonManager.BalloonData balloonData = ThoughtBalloonManager.GetBalloonData("Money", Actor);
				balloonData.mPriority = ThoughtBalloonPriority.High;
				balloonData.Duration = ThoughtBalloonDuration.Medium;
				balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
				Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
				AnimateSim("TurnOffLight");
				// Acts on the whole room, filtered by the target's black-light mode. Passing false
				// leaves the lights eligible for AutoLightsOn to switch back on later.
				Target.SwitchLightsInRoom(false, false);
				AnimateSim("Exit");
				EndCommodityUpdates(true);
				StandardExit();
				return true;
			}
		}

		/// <summary>
		/// Hands lights back to automatic control by clearing UserControlled for the chosen scope.
		/// The lights' current on/off state is not changed.
		/// </summary>
		public sealed class AutoLights : ImmediateInteraction<Sim, IUserControlledLight>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IUserControlledLight, AutoLights>
			{
				public string MenuText = string.Empty;

				public string[] MenuPath;

				public LightsToChange TargetLights;

				public Definition()
				{
				}

				public Definition(string text, string path, LightsToChange target)
				{
					MenuText = text;
					MenuPath = new string[1] { path };
					TargetLights = target;
				}

				public override string[] GetPath(bool isFemale)
				{
					return MenuPath;
				}

				/// <summary>
				/// Unlike TurnOn and TurnOff, this lists the room scope without checking the lot
				/// id. The three entries appear in light, room, house order.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IUserControlledLight target, List<InteractionObjectPair> results)
				{
					string path = target.LightLocalizeString(target.IsBlackLight ? "AutoBlackLights" : "AutoLights", new object[0]);
					results.Add(new InteractionObjectPair(new Definition(target.LightLocalizeString("ThisLight", new object[0]), path, LightsToChange.ThisLight), iop.Target));
					results.Add(new InteractionObjectPair(new Definition(target.LightLocalizeString("ThisRoom", new object[0]), path, LightsToChange.ThisRoom), iop.Target));
					results.Add(new InteractionObjectPair(new Definition(target.LightLocalizeString("ThisHouse", new object[0]), path, LightsToChange.ThisHouse), iop.Target));
				}

				protected override string GetInteractionName(Sim a, IUserControlledLight target, InteractionObjectPair interaction)
				{
					return MenuText;
				}

				protected override bool Test(Sim a, IUserControlledLight target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (TombRoomManager.IsObjectInATombOrHiddenRoom(target) || target.InteractionsDisabled || target.LotCurrent.IsRoomInPublicList(target.RoomId))
					{
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				// SetAutoLights interprets the scope itself.
				Target.SetAutoLights(definition.TargetLights);
				return true;
			}
		}

		/// <summary>
		/// Sets brightness for one light, its room or the lot, choosing from the LightIntensity
		/// presets or a typed custom value.
		/// </summary>
		protected class SetIntensity : ImmediateInteraction<Sim, LightGameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, LightGameObject, SetIntensity>
			{
				public string MenuText = string.Empty;

				public string[] MenuPath;

				public LightsToChange TargetLights;

				/// <summary>
				/// Defaults to Normal for the registered Singleton. Each generated entry overrides
				/// it.
				/// </summary>
				public LightIntensity TargetIntensity = LightIntensity.Normal;

				public Definition()
				{
				}

				public Definition(string text, string tier1, string tier2, LightsToChange target, LightIntensity intensity)
				{
					MenuText = text;
					// Two-level path: the "SetIntensity" heading, then the intensity name, with
					// the scope as the leaf label.
					MenuPath = new string[2] { tier1, tier2 };
					TargetLights = target;
					TargetIntensity = intensity;
				}

				public override string[] GetPath(bool isFemale)
				{
					return MenuPath;
				}

				/// <summary>
				/// Produces three entries per LightIntensity value, in the enum's order. With four
				/// values that makes 12 entries, for example "SetIntensity" &gt; "Dim" &gt;
				/// "ThisRoom".
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, LightGameObject target, List<InteractionObjectPair> results)
				{
					string tier = LocalizeString("SetIntensity", new object[0]);
					string thisLight = LocalizeString("ThisLight", new object[0]);
					string thisRoom = LocalizeString("ThisRoom", new object[0]);
					string thisHouse = LocalizeString("ThisHouse", new object[0]);
					string tier2;
					LightIntensity[] array = (LightIntensity[])Enum.GetValues(typeof(LightIntensity));
					foreach (LightIntensity intensity in array)
					{
						// Each enum value's name is used directly as its localization key.
						tier2 = LocalizeString(intensity.ToString(), new object[0]);
						results.Add(new InteractionObjectPair(new Definition(thisLight, tier, tier2, LightsToChange.ThisLight, intensity), iop.Target));
						results.Add(new InteractionObjectPair(new Definition(thisRoom, tier, tier2, LightsToChange.ThisRoom, intensity), iop.Target));
						results.Add(new InteractionObjectPair(new Definition(thisHouse, tier, tier2, LightsToChange.ThisHouse, intensity), iop.Target));
					}
				}

				protected override string GetInteractionName(Sim a, LightGameObject target, InteractionObjectPair interaction)
				{
					return MenuText;
				}

				protected override bool Test(Sim a, LightGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// The tomb, disabled and public-room checks apply only in live mode. In
					// build/buy the entry passes even for lights that live mode would hide.
					if ((TombRoomManager.IsObjectInATombOrHiddenRoom(target) || target.InteractionsDisabled || target.LotCurrent.IsRoomInPublicList(target.RoomId)) && GameStates.IsLiveState)
					{
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				// For the custom choice, a dialog prefilled with the current custom value asks for
				// a float, and kIntensityNormal is passed to ParseFloat alongside the text. The
				// result is stored on the target before any light in scope is updated.
				if (definition.TargetIntensity == LightIntensity.CustomIntensity)
				{
					Target.mCustomIntensity = ParserFunctions.ParseFloat(StringInputDialog.Show(LocalizeString("SettingCustomIntensity", new object[0]), LocalizeString("CustomIntensityDialog", kIntensityMaxCustomValue.ToString()), Target.mCustomIntensity.ToString(), StringInputDialog.Validation.FloatOnly), kIntensityNormal);
					// Clamped to the range 0 to kIntensityMaxCustomValue. With the default maximum
					// of 5, typing 7.5 stores 5 and typing -1 stores 0. A value of 0 later sets
					// the dimmer to 0, so IsLightOn then reports the light as off.
					if (Target.mCustomIntensity < 0f)
					{
						Target.mCustomIntensity = 0f;
					}
					else if (Target.mCustomIntensity > kIntensityMaxCustomValue)
					{
						Target.mCustomIntensity = kIntensityMaxCustomValue;
					}
				}
				// The room and house helpers copy the target's mCustomIntensity to the other
				// lights before applying it.
				if (definition.TargetLights == LightsToChange.ThisLight)
				{
					Target.SetLightIntensity(definition.TargetIntensity);
				}
				else if (definition.TargetLights == LightsToChange.ThisRoom)
				{
					Target.SetIntensityRoom(definition.TargetIntensity);
				}
				else if (definition.TargetLights == LightsToChange.ThisHouse)
				{
					Target.SetIntensityHouse(definition.TargetIntensity);
				}
				return true;
			}
		}

		/// <summary>
		/// Sets a preset or custom colour on any ILight, for one light, its room or the lot. It is
		/// also used through HotTubSingleton and HalfPipeSingleton.
		/// </summary>
		public class SetColor : ImmediateInteraction<Sim, ILight>
		{
			[DoesntRequireTuning]
			public class Definition : ActorlessInteractionDefinition<Sim, ILight, SetColor>
			{
				public string MenuText = string.Empty;

				public string[] MenuPath;

				public LightsToChange TargetLights;

				public LightColor TargetColor;

				public Definition()
				{
				}

				/// <summary>
				/// Menu layout for lights that can update others: path is the "SetColor" heading
				/// plus the colour name, and the label is the scope.
				/// </summary>
				public Definition(string text, string tier1, string tier2, LightsToChange target, LightColor color)
				{
					MenuText = text;
					MenuPath = new string[2] { tier1, tier2 };
					TargetLights = target;
					TargetColor = color;
				}

				/// <summary>
				/// Menu layout for lights limited to themselves: tier1 becomes a one-level path,
				/// tier2 (the colour name) becomes the label, and the scope is fixed at ThisLight.
				/// </summary>
				public Definition(string tier1, string tier2, LightColor color)
				{
					MenuText = tier2;
					MenuPath = new string[1] { tier1 };
					TargetLights = LightsToChange.ThisLight;
					TargetColor = color;
				}

				/// <summary>
				/// Used only for the single black-light entry. It has no path, and TargetColor
				/// keeps its zero value, White.
				/// </summary>
				public Definition(string text)
				{
					MenuText = text;
					MenuPath = new string[0];
				}

				public override string[] GetPath(bool isFemale)
				{
					return MenuPath;
				}

				/// <summary>
				/// Black lights get one top-level entry, which Test then greys out with a tooltip.
				/// Other lights get one entry per selectable colour.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ILight target, List<InteractionObjectPair> results)
				{
					if (target.IsBlackLight)
					{
						results.Add(new InteractionObjectPair(new Definition(LocalizeString("SetColor", new object[0])), iop.Target));
						return;
					}
					// Default and Randomize are skipped, which leaves 12 of the 14 LightColor
					// values in the menu, CustomColor included.
					LightColor[] array = (LightColor[])Enum.GetValues(typeof(LightColor));
					foreach (LightColor lightColor in array)
					{
						if (lightColor != LightColor.Default && lightColor != LightColor.Randomize)
						{
							string tier = LocalizeString(lightColor.ToString(), new object[0]);
							string tier2 = string.Empty;
							// Elevators use the "SetLightColor" heading; every other target uses
							// "SetColor".
							tier2 = ((!(target is IElevatorObject)) ? LocalizeString("SetColor", new object[0]) : LocalizeString("SetLightColor", new object[0]));
							// Always true for LightGameObject. Other ILight implementers can
							// report false and get one self-only entry per colour instead of three
							// scoped ones.
							if (target.ICanUpdateOtherLights)
							{
								results.Add(new InteractionObjectPair(new Definition(LocalizeString("ThisLight", new object[0]), tier2, tier, LightsToChange.ThisLight, lightColor), iop.Target));
								results.Add(new InteractionObjectPair(new Definition(LocalizeString("ThisHouse", new object[0]), tier2, tier, LightsToChange.ThisHouse, lightColor), iop.Target));
								if (target.LotCurrent.LotId != ulong.MaxValue)
								{
									results.Add(new InteractionObjectPair(new Definition(LocalizeString("ThisRoom", new object[0]), tier2, tier, LightsToChange.ThisRoom, lightColor), iop.Target));
								}
							}
							else
							{
								results.Add(new InteractionObjectPair(new Definition(tier2, tier, lightColor), iop.Target));
							}
						}
					}
				}

				protected override string GetInteractionName(Sim a, ILight target, InteractionObjectPair interaction)
				{
					return MenuText;
				}

				/// <summary>
				/// Checks run in order: the live-mode-only visibility gate, elevators in public
				/// residential rooms while in live mode, broken repairables, and finally black
				/// lights, which also receive a greyed-out tooltip.
				/// </summary>
				protected override bool Test(Sim a, ILight target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if ((TombRoomManager.IsObjectInATombOrHiddenRoom(target) || target.InteractionsDisabled || target.LotCurrent.IsRoomInPublicList(target.RoomId)) && GameStates.IsLiveState)
					{
						return false;
					}
					if (target is IElevatorObject && target.IsInPublicResidentialRoom && GameStates.IsLiveState)
					{
						return false;
					}
					RepairableComponent repairable = target.Repairable;
					if (repairable != null && repairable.Broken)
					{
						return false;
					}
					if (target.IsBlackLight)
					{
						greyedOutTooltipCallback = delegate
						{
							return LocalizeString("BlackLightSetColorGreyedOutTooltip", new object[0]);
						};
						return false;
					}
					return true;
				}
			}

			[DoesntRequireTuning]
			public class HotTubDefinition : Definition
			{
				protected override bool Test(Sim a, ILight target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			[DoesntRequireTuning]
			public class HalfPipeDefinition : Definition
			{
				public HalfPipeDefinition()
				{
				}

				public HalfPipeDefinition(string tier1, string tier2, LightColor color)
					: base(tier1, tier2, color)
				{
				}

				protected override bool Test(Sim a, ILight target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Targets that are not GameObjects are rejected because the dimmer lookup
					// needs their engine proxy.
					GameObject gameObject = target as GameObject;
					if (gameObject == null)
					{
						return false;
					}
					// A dimmer of exactly 0 means the light is off, so no colour entries are
					// offered. Otherwise the normal SetColor checks follow.
					if (World.LightGetDimmer(gameObject.Proxy.ObjectId) == 0f)
					{
						return false;
					}
					return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
				}

				/// <summary>
				/// Creates HalfPipeDefinition entries rather than base ones, so each generated
				/// entry keeps this Test. Each entry uses the path "SetColor" with the colour name
				/// as its label, scoped to this light.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ILight target, List<InteractionObjectPair> results)
				{
					LightColor[] array = (LightColor[])Enum.GetValues(typeof(LightColor));
					foreach (LightColor lightColor in array)
					{
						if (lightColor != LightColor.Default && lightColor != LightColor.Randomize)
						{
							string tier = LocalizeString(lightColor.ToString(), new object[0]);
							string tier2 = LocalizeString("SetColor", new object[0]);
							results.Add(new InteractionObjectPair(new HalfPipeDefinition(tier2, tier, lightColor), iop.Target));
						}
					}
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public static readonly InteractionDefinition HotTubSingleton = new HotTubDefinition();

			public static readonly InteractionDefinition HalfPipeSingleton = new HalfPipeDefinition();

			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				// For CustomColor, the target's stored 0-to-1 channels are shown as 0-to-255
				// values in a dialog. The edited result is written back to the target before the
				// colour is applied.
				if (definition.TargetColor == LightColor.CustomColor)
				{
					Vector3 colorVec = new Vector3(Target.CustomColorRed, Target.CustomColorGreen, Target.CustomColorBlue);
					GetCustomColorVec(ref colorVec);
					Target.CustomColorRed = colorVec.x;
					Target.CustomColorGreen = colorVec.y;
					Target.CustomColorBlue = colorVec.z;
				}
				// The room and house helpers copy these channels from Target to every other
				// non-black light they recolour.
				switch (definition.TargetLights)
				{
				case LightsToChange.ThisLight:
					SetColorLight(Target, definition.TargetColor);
					break;
				case LightsToChange.ThisRoom:
					SetColorRoom(Target, definition.TargetColor);
					break;
				case LightsToChange.ThisHouse:
					SetColorHouse(Target, definition.TargetColor);
					break;
				}
				return true;
			}
		}

		/// <summary>
		/// Chooses the globule colour of an IGlobuleLight from the GlobuleColor list, with a typed
		/// RGB triple for CustomColor.
		/// </summary>
		public class SetGobuleColor : ImmediateInteraction<Sim, IGlobuleLight>
		{
			[DoesntRequireTuning]
			public class Definition : ActorlessInteractionDefinition<Sim, IGlobuleLight, SetGobuleColor>
			{
				public string MenuText = string.Empty;

				public string[] MenuPath;

				public GlobuleColor TargetColor;

				public Definition()
				{
				}

				public Definition(string text, string[] path, GlobuleColor color)
				{
					MenuText = text;
					MenuPath = path;
					TargetColor = color;
				}

				public override string[] GetPath(bool isFemale)
				{
					return MenuPath;
				}

				protected override string GetInteractionName(Sim a, IGlobuleLight target, InteractionObjectPair interaction)
				{
					return MenuText;
				}

				/// <summary>
				/// Lists one entry per GlobuleColor value under the "SetGobuleColor" heading: ten
				/// entries, including Random and CustomColor.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGlobuleLight target, List<InteractionObjectPair> results)
				{
					string tier = LocalizeString("SetGobuleColor", new object[0]);
					GlobuleColor[] array = (GlobuleColor[])Enum.GetValues(typeof(GlobuleColor));
					string tier2;
					foreach (GlobuleColor globuleColor in array)
					{
						tier2 = LocalizeString(globuleColor.ToString(), new object[0]);
						results.Add(new InteractionObjectPair(new Definition(tier2, new string[1] { tier }, globuleColor), iop.Target));
					}
				}

				protected override bool Test(Sim a, IGlobuleLight target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if ((TombRoomManager.IsObjectInATombOrHiddenRoom(target) || target.InteractionsDisabled || target.LotCurrent.IsRoomInPublicList(target.RoomId)) && GameStates.IsLiveState)
					{
						return false;
					}
					RepairableComponent repairable = target.Repairable;
					if (repairable != null && repairable.Broken)
					{
						return false;
					}
					// The current colour is greyed out with an explanatory tooltip. CustomColor
					// stays selectable so the player can re-enter the triple.
					if (TargetColor == target.CurrentGlobuleColor && TargetColor != GlobuleColor.CustomColor)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("SetGobuleColorCurrentOption", new object[0]));
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Definition definition = InteractionDefinition as Definition;
				if (definition.TargetColor == GlobuleColor.CustomColor)
				{
					List<int> result;
					// The dialog is prefilled with the current integer channels joined by commas,
					// for example "255,128,0".
					if (ParserFunctions.ParseCommaSeperatedInt(StringInputDialog.Show(LocalizeString("SettingCustomColor", new object[0]), LocalizeString("CustomColorDialog", new object[0]), Target.CustomGlobuleColorRed + "," + Target.CustomGlobuleColorGreen + "," + Target.CustomGlobuleColorBlue, true, false), out result))
					{
						// Fewer than three numbers aborts the interaction with no change. Numbers
						// beyond the third are ignored.
						if (result.Count < 3)
						{
							return false;
						}
						// Each channel is clamped to 0..255, so "300,-5,40" stores 255, 0 and 40.
						for (int i = 0; i < 3; i++)
						{
							if (result[i] < 0)
							{
								result[i] = 0;
							}
							else if (result[i] > 255)
							{
								result[i] = 255;
							}
						}
						Target.CustomGlobuleColorRed = result[0];
						Target.CustomGlobuleColorGreen = result[1];
						Target.CustomGlobuleColorBlue = result[2];
					}
				}
				// Runs even when the text fails to parse, in which case the previously stored
				// custom channels are used.
				Target.UpdateGlobuleColor(definition.TargetColor);
				return true;
			}
		}

		/// <summary>
		/// Build/buy on/off switch. Its label follows the current state, and it does not mark the
		/// light as user controlled.
		/// </summary>
		public class ToggleOnOff : ImmediateInteraction<IActor, LightGameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<IActor, LightGameObject, ToggleOnOff>
			{
				protected override string GetInteractionName(IActor a, LightGameObject target, InteractionObjectPair interaction)
				{
					string name = target.IsLightOn() ? "BuildBuyTurnOff" : "BuildBuyTurnOn";
					return LocalizeString(name, new object[0]);
				}

				protected override bool Test(IActor a, LightGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// Passing false leaves UserControlled as it was, so automatic switching keeps its
				// current say over this light.
				Target.SwitchLight(!Target.IsLightOn(), false);
				return true;
			}
		}

		public enum GlobuleColor
		{
			White,
			Yellow,
			Red,
			Pink,
			Aqua,
			Green,
			Black,
			Purple,
			Random,
			CustomColor
		}

		/// <summary>
		/// Backed by a byte because ExportContent writes the colour as one byte. Default is the
		/// last value (13), and it means no colour has been chosen.
		/// </summary>
		public enum LightColor : byte
		{
			White,
			Red,
			Green,
			Blue,
			Magenta,
			Yellow,
			Orange,
			Cyan,
			Purple,
			CustomColor,
			Flame,
			Randomize,
			Pink,
			Default
		}

		/// <summary>
		/// Enum order sets the order of the SetIntensity submenu. CustomIntensity reads
		/// mCustomIntensity instead of a tunable.
		/// </summary>
		public enum LightIntensity
		{
			Dim,
			Normal,
			Bright,
			CustomIntensity
		}

		/// <summary>
		/// Scope shared by every scoped interaction and helper. ThisLight is the zero value, so an
		/// unset scope means this light only.
		/// </summary>
		public enum LightsToChange
		{
			ThisLight,
			ThisRoom,
			ThisHouse
		}

		/// <summary>
		/// Dimmer values for the presets. SwitchLightInternal writes them to the engine when the
		/// light is on, multiplied for outdoor lights in the chalet_hermance world.
		/// </summary>
		[TunableComment("The light dimmer value for Dim.")]
		[Tunable]
		private static float kIntensityDim = 0.6f;

		[Tunable]
		[TunableComment("The light dimmer value for Normal.")]
		private static float kIntensityNormal = 1f;

		[Tunable]
		[TunableComment("The light dimmer value for Bright.")]
		private static float kIntensityBright = 2f;

		/// <summary>
		/// Applied only to lights that are outside while the current world is chalet_hermance. With
		/// the default of 2, a Normal light there gets a dimmer of 2.
		/// </summary>
		[Tunable]
		[TunableComment("Intensity multiplier for outdoor lights in France.")]
		public static float kIntensityMultiplierFrance = 2f;

		/// <summary>
		/// Upper clamp for the typed custom intensity. The lower clamp is 0.
		/// </summary>
		[Tunable]
		[TunableComment("The max value for intensity when setting a custom value.")]
		private static float kIntensityMaxCustomValue = 5f;

		private const string sLocalizationKey = "Gameplay/Abstracts/LightGameObject";

		/// <summary>
		/// True once a player has switched this light through TurnOn or TurnOff. While set,
		/// AutoLightsOn and AutoLightsOff skip the light, and SetAutoLights clears it.
		/// </summary>
		public bool UserControlled;

		/// <summary>
		/// Dimmer value applied when the light turns on. It is set by SetLightIntensity, and
		/// persisted by export and world-builder data.
		/// </summary>
		public float Intensity = kIntensityNormal;

		public const string kWorldBuilderDataName = "LightGameObject";

		/// <summary>
		/// Default means no colour has been picked. SetBlackLightInternal treats it as White when
		/// restoring a former black light.
		/// </summary>
		private LightColor mColor = LightColor.Default;

		/// <summary>
		/// Custom colour channels in the 0-to-1 range that the engine colour call takes.
		/// GetCustomColorVec converts them to and from 0-to-255 for the dialog.
		/// </summary>
		private float mCustomColorRed = 1f;

		private float mCustomColorGreen = 1f;

		private float mCustomColorBlue = 1f;

		/// <summary>
		/// Typed custom intensity. It starts at 0 and is used by SetLightIntensity only for the
		/// CustomIntensity choice.
		/// </summary>
		private float mCustomIntensity;

		/// <summary>
		/// Whether the light is in black-light mode. It is set last in SetBlackLightInternal, after
		/// the engine colour has been changed.
		/// </summary>
		private bool mIsBlackLight;

		/// <summary>
		/// Whether the black-light room marker should be shown. It survives deletion by the hand
		/// tool, so OnHandToolPlacement can restore the marker.
		/// </summary>
		private bool mIsBlackLightEffectOn;

		/// <summary>
		/// Whether the room marker seed is currently set in the engine. Each teardown path clears
		/// the seed only when this is true.
		/// </summary>
		private bool mIsBlackLightMarkerActive;

		/// <summary>
		/// Property keys for content export and import. The same numbers appear as literals in
		/// ExportContent, ImportContent and kWorldBuilderDataKeyRemap.
		/// </summary>
		private const uint kLightIntensity = 2846374174u;

		private const uint kLightState = 2846374176u;

		private const uint kLightUserControlled = 2846374177u;

		private const uint kLightColor = 2846374175u;

		private const uint kCustomColorRed = 148227052u;

		private const uint kCustomColorGreen = 148227059u;

		private const uint kCustomColorBlue = 148227065u;

		private const uint kCustomIntensity = 148227072u;

		/// <summary>
		/// Six definitions merged into the actor's menu by GetAllInteractionsForActor, unless a
		/// subclass turns UseLightGameObjectInteractions off.
		/// </summary>
		private static InteractionDefinition[] mStaticInteractionDefs = new InteractionDefinition[6] { TurnOn.Singleton, TurnOff.Singleton, AutoLights.Singleton, SetIntensity.Singleton, SetColor.Singleton, ToggleBlackLight.Singleton };

		/// <summary>
		/// Seven pairs, each a numeric property key as text followed by the readable name used by
		/// SaveWorldBuilderData and LoadWorldBuilderData. Both methods install it before touching
		/// the data.
		/// </summary>
		private static readonly string[] kWorldBuilderDataKeyRemap = new string[14]
		{
			2846374176u.ToString(), "On", 2846374175u.ToString(), "Color", 2846374174u.ToString(), "Intensity", 148227052u.ToString(), "CustomColorRed", 148227059u.ToString(), "CustomColorGreen", 148227065u.ToString(),
			"CustomColorBlue", 148227072u.ToString(), "CustomIntensity"
		};

		/// <summary>
		/// Stores the choice only. SetColorLight both sets this and pushes the colour to the
		/// engine.
		/// </summary>
		public LightColor Color
		{
			get
			{
				return mColor;
			}
			set
			{
				mColor = value;
			}
		}

		public float CustomColorRed
		{
			get
			{
				return mCustomColorRed;
			}
			set
			{
				mCustomColorRed = value;
			}
		}

		public float CustomColorGreen
		{
			get
			{
				return mCustomColorGreen;
			}
			set
			{
				mCustomColorGreen = value;
			}
		}

		public float CustomColorBlue
		{
			get
			{
				return mCustomColorBlue;
			}
			set
			{
				mCustomColorBlue = value;
			}
		}

		/// <summary>
		/// Makes SetColor offer the room and house scopes for these lights.
		/// </summary>
		public bool ICanUpdateOtherLights => true;

		/// <summary>
		/// Subclasses returning false drop the six static interactions and the custom
		/// HasAnyInteraction logic, falling back to GameObject behaviour.
		/// </summary>
		protected virtual bool UseLightGameObjectInteractions => true;

		/// <summary>
		/// Subclasses returning false hide ToggleBlackLight completely, both from AddInteractions
		/// and from Test.
		/// </summary>
		protected virtual bool IsBlackLightModeEnabled => true;

		public bool IsBlackLight => mIsBlackLight;

		/// <summary>
		/// Virtual variant used by the IUserControlledLight interactions. The static LocalizeString
		/// below uses the same key prefix.
		/// </summary>
		public virtual string LightLocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Abstracts/LightGameObject:" + name, parameters);
		}

		public static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Abstracts/LightGameObject:" + name, parameters);
		}

		public bool CurrentlyBeingControlled()
		{
			return UserControlled;
		}

		/// <summary>
		/// Turns on lights in the Sim's current room when the Sim arrives. Pets do not trigger it,
		/// and on community lots it runs only for open venues.
		/// </summary>
		public static void AutoLightsOn(Sim sim)
		{
			if (sim.IsPet)
			{
				return;
			}
			Lot lotCurrent = sim.LotCurrent;
			if (lotCurrent.IsCommunityLot && !lotCurrent.IsOpenVenue())
			{
				return;
			}
			int roomId = sim.RoomId;
			IUserControlledLight[] objects = Queries.GetObjects<IUserControlledLight>(lotCurrent);
			IUserControlledLight[] array = objects;
			foreach (IUserControlledLight userControlledLight in array)
			{
				// Skips lights a player has taken over, lights in tomb or hidden rooms, and lights
				// whose room is in the lot's public list. The rest are switched on without being
				// marked user controlled.
				if (userControlledLight.RoomId == roomId && !userControlledLight.CurrentlyBeingControlled() && !TombRoomManager.IsObjectInATombOrHiddenRoom(userControlledLight) && !userControlledLight.LotCurrent.IsRoomInPublicList(userControlledLight.RoomId))
				{
					userControlledLight.SwitchLight(true, false);
				}
			}
		}

		public static void AutoLightsOff(Sim sim)
		{
			AutoLightsOff(sim, sim.LotCurrent, sim.RoomId);
		}

		/// <summary>
		/// Decides which lights to switch off after a Sim leaves roomId or goes to sleep. On a
		/// community lot with bartending hours it does nothing during those open hours.
		/// </summary>
		public static void AutoLightsOff(Sim sim, Lot lot, int roomId)
		{
			if (sim.IsPet)
			{
				return;
			}
			if (lot.IsCommunityLot)
			{
				float openHour = 0f;
				float closeHour = 0f;
				if (Bartending.TryGetHoursOfOperation(lot, ref openHour, ref closeHour) && SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, openHour, closeHour))
				{
					return;
				}
			}
			// Three facts drive the outcome: whether every Sim on the lot sleeps, whether anyone
			// awake is in roomId, and whether a sleeper is in roomId.
			bool allSleeping = true;
			bool nobodyAwakeInRoom = true;
			bool sleeperInRoom = false;
			List<Sim> sims = lot.GetSims();
			// The loop stops at the first awake Sim found in the room, because the method then
			// returns without change.
			foreach (Sim item in sims)
			{
				if (!item.IsSleeping)
				{
					allSleeping = false;
					if (item.RoomId != roomId)
					{
						continue;
					}
					nobodyAwakeInRoom = false;
					break;
				}
				if (item.RoomId == roomId)
				{
					sleeperInRoom = true;
				}
			}
			// Someone awake in the room keeps every light as it is.
			if (!nobodyAwakeInRoom)
			{
				return;
			}
			IUserControlledLight[] objects = lot.GetObjects<IUserControlledLight>();
			IUserControlledLight[] array = objects;
			foreach (IUserControlledLight userControlledLight in array)
			{
				// If all Sims sleep, every eligible light on the lot goes off; a lot with no Sims
				// counts as all sleeping. Otherwise only the room's lights go off, and only when a
				// sleeper is in it. Example: one Sim awake in the kitchen and one asleep in the
				// bedroom, with roomId the bedroom, turns off just the bedroom lights.
				if (allSleeping || (sleeperInRoom && userControlledLight.RoomId == roomId))
				{
					if (!userControlledLight.CurrentlyBeingControlled() && !TombRoomManager.IsObjectInATombOrHiddenRoom(userControlledLight) && !userControlledLight.LotCurrent.IsRoomInPublicList(userControlledLight.RoomId))
					{
						userControlledLight.SwitchLight(false, false);
					}
				}
			}
		}

		/// <summary>
		/// New lights start switched on, with the trigger fired but not marked user controlled.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();
			SwitchLight(true, false);
		}

		/// <summary>
		/// Re-applies the engine's current on/off state through SwitchLightInternal, so Intensity,
		/// the outdoor multiplier and the black-light marker match after load.
		/// </summary>
		public override void OnStartup()
		{
			AddInteraction(FrugalTurnOff.Singleton);
			SwitchLightInternal(IsLightOn());
			AddInteraction(Sim.FreakOutAtObject.Singleton);
		}

		protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
		{
			buildBuyInteractions.Add(ToggleOnOff.Singleton);
			buildBuyInteractions.Add(SetColor.Singleton);
			buildBuyInteractions.Add(SetIntensity.Singleton);
			buildBuyInteractions.Add(ToggleBlackLight.Singleton);
			base.AddBuildBuyInteractions(buildBuyInteractions);
		}

		/// <summary>
		/// BuildInteractions combines the base list with the six static definitions, each of which
		/// expands through its own AddInteractions.
		/// </summary>
		public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
		{
			if (UseLightGameObjectInteractions)
			{
				return BuildInteractions(s, base.GetAllInteractionsForActor(s), mStaticInteractionDefs);
			}
			return base.GetAllInteractionsForActor(s);
		}

		/// <summary>
		/// Disabled lights and lights in public rooms report no interactions. Outside live mode, or
		/// outside tomb and hidden rooms, they report some. Only a light in a tomb or hidden room
		/// during live mode is left to the base check.
		/// </summary>
		public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
		{
			if (UseLightGameObjectInteractions)
			{
				if (InteractionsDisabled || LotCurrent.IsRoomInPublicList(RoomId))
				{
					return false;
				}
				if (!GameStates.IsLiveState || !TombRoomManager.IsObjectInATombOrHiddenRoom(this))
				{
					return true;
				}
			}
			return base.HasAnyInteraction(actor, ref parameters);
		}

		/// <summary>
		/// Registers the on and off triggers that SwitchLight fires, plus behaviours that let tomb
		/// logic switch the light or set one of nine preset colours.
		/// </summary>
		public virtual void OnAddTombObjectComponent(ITombObjectComponent tombObjectComponent)
		{
			tombObjectComponent.RegisterTrigger(Trigger.LightTurnOff);
			tombObjectComponent.RegisterTrigger(Trigger.LightTurnOn);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.LightTurnOn, BehaviorTurnOn);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.LightTurnOff, BehaviorTurnOff);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.LightSetColorBlue, BehaviorSetColorBlue);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.LightSetColorCyan, BehaviorSetColorCyan);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.LightSetColorGreen, BehaviorSetColorGreen);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.LightSetColorMagenta, BehaviorSetColorMagenta);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.LightSetColorOrange, BehaviorSetColorOrange);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.LightSetColorPurple, BehaviorSetColorPurple);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.LightSetColorRed, BehaviorSetColorRed);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.LightSetColorWhite, BehaviorSetColorWhite);
			tombObjectComponent.RegisterBehavior(ActivatedBehavior.LightSetColorYellow, BehaviorSetColorYellow);
		}

		/// <summary>
		/// Each behaviour acts and returns true only if the state actually changes; a light already
		/// off returns false.
		/// </summary>
		private bool BehaviorTurnOff(Sim sim)
		{
			if (IsLightOn())
			{
				SwitchLight(false, false);
				return true;
			}
			return false;
		}

		private bool BehaviorTurnOn(Sim sim)
		{
			if (!IsLightOn())
			{
				SwitchLight(true, false);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The colour behaviours compare against the stored Color, so a light whose colour was
		/// never set (Default) changes on any of them.
		/// </summary>
		private bool BehaviorSetColorBlue(Sim sim)
		{
			if (Color != LightColor.Blue)
			{
				SetColorLight(this, LightColor.Blue);
				return true;
			}
			return false;
		}

		private bool BehaviorSetColorCyan(Sim sim)
		{
			if (Color != LightColor.Cyan)
			{
				SetColorLight(this, LightColor.Cyan);
				return true;
			}
			return false;
		}

		private bool BehaviorSetColorGreen(Sim sim)
		{
			if (Color != LightColor.Green)
			{
				SetColorLight(this, LightColor.Green);
				return true;
			}
			return false;
		}

		private bool BehaviorSetColorMagenta(Sim sim)
		{
			if (Color != LightColor.Magenta)
			{
				SetColorLight(this, LightColor.Magenta);
				return true;
			}
			return false;
		}

		private bool BehaviorSetColorOrange(Sim sim)
		{
			if (Color != LightColor.Orange)
			{
				SetColorLight(this, LightColor.Orange);
				return true;
			}
			return false;
		}

		private bool BehaviorSetColorPurple(Sim sim)
		{
			if (Color != LightColor.Purple)
			{
				SetColorLight(this, LightColor.Purple);
				return true;
			}
			return false;
		}

		private bool BehaviorSetColorRed(Sim sim)
		{
			if (Color != LightColor.Red)
			{
				SetColorLight(this, LightColor.Red);
				return true;
			}
			return false;
		}

		private bool BehaviorSetColorWhite(Sim sim)
		{
			if (Color != LightColor.White)
			{
				SetColorLight(this, LightColor.White);
				return true;
			}
			return false;
		}

		private bool BehaviorSetColorYellow(Sim sim)
		{
			if (Color != LightColor.Yellow)
			{
				SetColorLight(this, LightColor.Yellow);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each Set passes a comparison value alongside the current one: true for On,
		/// LightColor.Default for Color, and 1 for each float.
		/// </summary>
		public virtual void SaveWorldBuilderData()
		{
			WorldBuilderData.SetKeyRemap(kWorldBuilderDataKeyRemap);
			WorldBuilderData.Set("LightGameObject", ObjectId, "On", IsLightOn(), true);
			WorldBuilderData.Set("LightGameObject", ObjectId, "Color", mColor, LightColor.Default);
			WorldBuilderData.Set("LightGameObject", ObjectId, "Intensity", Intensity, 1f);
			WorldBuilderData.Set("LightGameObject", ObjectId, "CustomColorRed", mCustomColorRed, 1f);
			WorldBuilderData.Set("LightGameObject", ObjectId, "CustomColorGreen", mCustomColorGreen, 1f);
			WorldBuilderData.Set("LightGameObject", ObjectId, "CustomColorBlue", mCustomColorBlue, 1f);
			WorldBuilderData.Set("LightGameObject", ObjectId, "CustomIntensity", mCustomIntensity, 1f);
		}

		/// <summary>
		/// turnOn starts true before Get is called. The loaded state is applied last, so the dimmer
		/// uses the Intensity just read.
		/// </summary>
		public virtual void LoadWorldBuilderData()
		{
			bool turnOn = true;
			WorldBuilderData.SetKeyRemap(kWorldBuilderDataKeyRemap);
			WorldBuilderData.Get("LightGameObject", ObjectId, "On", ref turnOn);
			WorldBuilderData.Get("LightGameObject", ObjectId, "Color", ref mColor);
			WorldBuilderData.Get("LightGameObject", ObjectId, "Intensity", ref Intensity);
			WorldBuilderData.Get("LightGameObject", ObjectId, "CustomColorRed", ref mCustomColorRed);
			WorldBuilderData.Get("LightGameObject", ObjectId, "CustomColorGreen", ref mCustomColorGreen);
			WorldBuilderData.Get("LightGameObject", ObjectId, "CustomColorBlue", ref mCustomColorBlue);
			WorldBuilderData.Get("LightGameObject", ObjectId, "CustomIntensity", ref mCustomIntensity);
			SwitchLightInternal(turnOn);
		}

		/// <summary>
		/// Writes after the base data, using the numeric keys listed as constants above. The on
		/// state is taken from the engine dimmer, and the colour is written as one byte.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			writer.WriteFloat(2846374174u, Intensity);
			writer.WriteBool(2846374176u, IsLightOn());
			writer.WriteBool(2846374177u, UserControlled);
			writer.WriteByte(2846374175u, (byte)mColor);
			writer.WriteFloat(148227052u, mCustomColorRed);
			writer.WriteFloat(148227059u, mCustomColorGreen);
			writer.WriteFloat(148227065u, mCustomColorBlue);
			writer.WriteFloat(148227072u, mCustomIntensity);
			return result;
		}

		/// <summary>
		/// Defaults on read: intensity 1, on, not user controlled, and custom channels and
		/// intensity of 1. The on state is applied before the colour is read.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			reader.ReadFloat(2846374174u, out Intensity, 1f);
			bool lightOn;
			reader.ReadBool(2846374176u, out lightOn, true);
			reader.ReadBool(2846374177u, out UserControlled, false);
			reader.ReadFloat(148227052u, out mCustomColorRed, 1f);
			reader.ReadFloat(148227059u, out mCustomColorGreen, 1f);
			reader.ReadFloat(148227065u, out mCustomColorBlue, 1f);
			reader.ReadFloat(148227072u, out mCustomIntensity, 1f);
			SwitchLightInternal(lightOn);
			byte colorValue;
			// byte.MaxValue is the default when no colour was written. That value, 254, and any
			// byte not defined in LightColor all map to Default.
			reader.ReadByte(2846374175u, out colorValue, byte.MaxValue);
			if (colorValue == byte.MaxValue || colorValue == 254 || !Enum.IsDefined(typeof(LightColor), colorValue))
			{
				mColor = LightColor.Default;
			}
			else
			{
				mColor = (LightColor)colorValue;
			}
			// Only a chosen colour is pushed to the engine. Default leaves the engine colour
			// untouched.
			if (mColor != LightColor.Default)
			{
				SetColorLight(this, mColor);
			}
			return result;
		}

		public override bool EmitsLight => IsLightOn();

		/// <summary>
		/// Re-applies the current state after a room change so the outdoor multiplier and the
		/// black-light marker follow the new room.
		/// </summary>
		protected override void RoomChanged(int roomId, int previousRoomId, Lot previousLot)
		{
			base.RoomChanged(roomId, previousRoomId, previousLot);
			SwitchLightInternal(IsLightOn());
		}

		/// <summary>
		/// Dispose, Destroy, OnHandToolDeleted and RemoveFromWorld each clear a set marker while
		/// the object id is still valid. mIsBlackLightEffectOn is kept so placement can bring the
		/// marker back.
		/// </summary>
		public override void Dispose()
		{
			if (mIsBlackLightMarkerActive && Sims3.SimIFace.Objects.IsValid(ObjectId))
			{
				World.ClearRoomMarkerSeed(Proxy.ObjectId, RoomMarkerTypes.Black);
				mIsBlackLightMarkerActive = false;
			}
			base.Dispose();
		}

		public override void Destroy()
		{
			if (mIsBlackLightMarkerActive && Sims3.SimIFace.Objects.IsValid(ObjectId))
			{
				World.ClearRoomMarkerSeed(Proxy.ObjectId, RoomMarkerTypes.Black);
				mIsBlackLightMarkerActive = false;
			}
			base.Destroy();
		}

		/// <summary>
		/// Restores the marker when the effect should be on but the seed was cleared, for example
		/// after the light was picked up by the hand tool.
		/// </summary>
		public override void OnHandToolPlacement()
		{
			if (mIsBlackLightEffectOn && !mIsBlackLightMarkerActive && Sims3.SimIFace.Objects.IsValid(ObjectId))
			{
				World.SetRoomMarkerSeed(Proxy.ObjectId, RoomMarkerTypes.Black);
				mIsBlackLightMarkerActive = true;
			}
			base.OnHandToolPlacement();
		}

		public override void OnHandToolDeleted()
		{
			if (mIsBlackLightMarkerActive && Sims3.SimIFace.Objects.IsValid(ObjectId))
			{
				World.ClearRoomMarkerSeed(Proxy.ObjectId, RoomMarkerTypes.Black);
				mIsBlackLightMarkerActive = false;
			}
			base.OnHandToolDeleted();
		}

		public override void RemoveFromWorld()
		{
			if (mIsBlackLightMarkerActive && Sims3.SimIFace.Objects.IsValid(ObjectId))
			{
				World.ClearRoomMarkerSeed(Proxy.ObjectId, RoomMarkerTypes.Black);
				mIsBlackLightMarkerActive = false;
			}
			base.RemoveFromWorld();
		}

		/// <summary>
		/// On means a dimmer above 0. A light whose Intensity is 0 therefore reads as off even
		/// right after being switched on.
		/// </summary>
		public virtual bool IsLightOn()
		{
			return World.LightGetDimmer(Proxy.ObjectId) > 0f;
		}

		/// <summary>
		/// Fixed colour pushed to the engine while in black-light mode. It does not change mColor,
		/// so the previous colour can be restored.
		/// </summary>
		public virtual void SetLightBlack()
		{
			World.LightSetColor(Proxy.ObjectId, 0.655f, 0f, 1f);
		}

		public virtual void SetLightGreen()
		{
			World.LightSetColor(Proxy.ObjectId, 0f, 1f, 0f);
		}

		/// <summary>
		/// Applies the state, optionally marks the light user controlled, and then fires the
		/// matching tomb trigger with the selected actor. The trigger fires even when the state did
		/// not change.
		/// </summary>
		public virtual void SwitchLight(bool turnOn, bool setUserControlled)
		{
			SwitchLightInternal(turnOn);
			if (setUserControlled)
			{
				UserControlled = true;
			}
			if (turnOn)
			{
				base.TombObjectComponent.ActivateTrigger(Trigger.LightTurnOn, PlumbBob.SelectedActor);
			}
			else
			{
				base.TombObjectComponent.ActivateTrigger(Trigger.LightTurnOff, PlumbBob.SelectedActor);
			}
		}

		/// <summary>
		/// The single writer of the dimmer in this class. It does nothing for lights with
		/// interactions disabled, which leaves their dimmer and marker as they were.
		/// </summary>
		private void SwitchLightInternal(bool turnOn)
		{
			if (InteractionsDisabled)
			{
				return;
			}
			bool isOutdoorInFrance = GameUtils.GetCurrentWorld() == WorldName.chalet_hermance && IsOutside;
			if (turnOn)
			{
				World.LightSetDimmer(Proxy.ObjectId, isOutdoorInFrance ? (Intensity * kIntensityMultiplierFrance) : Intensity);
			}
			else
			{
				World.LightSetDimmer(Proxy.ObjectId, 0f);
			}
			// The black-light marker is shown only while a black light is lit; turning it off
			// clears the marker.
			SetBlackLightEffect(turnOn && IsBlackLight);
		}

		/// <summary>
		/// Switches lights in this light's room that share its black-light mode, so black lights
		/// and normal lights in one room are switched separately.
		/// </summary>
		public void SwitchLightsInRoom(bool turnOn, bool setUserControlled)
		{
			int roomId = RoomId;
			LightGameObject[] objects = LotCurrent.GetObjects<LightGameObject>();
			LightGameObject[] array = objects;
			foreach (LightGameObject lightGameObject in array)
			{
				if (lightGameObject.RoomId == roomId && lightGameObject.IsBlackLight == IsBlackLight)
				{
					lightGameObject.SwitchLight(turnOn, setUserControlled);
				}
			}
		}

		/// <summary>
		/// On the world lot, all lights on world lots across the game are affected. Elsewhere,
		/// lights on this lot with a non-negative room id are affected. Both cases keep the same
		/// black-light filter.
		/// </summary>
		public void SwitchLightsInHouse(bool turnOn, bool setUserControlled)
		{
			if (LotCurrent.IsWorldLot)
			{
				LightGameObject[] objects = Queries.GetObjects<LightGameObject>();
				LightGameObject[] array = objects;
				foreach (LightGameObject lightGameObject in array)
				{
					if (lightGameObject.LotCurrent.IsWorldLot && lightGameObject.IsBlackLight == IsBlackLight)
					{
						lightGameObject.SwitchLight(turnOn, setUserControlled);
					}
				}
			}
			else
			{
				LightGameObject[] objects2 = LotCurrent.GetObjects<LightGameObject>();
				LightGameObject[] array2 = objects2;
				foreach (LightGameObject lightGameObject2 in array2)
				{
					if (lightGameObject2.RoomId >= 0 && lightGameObject2.IsBlackLight == IsBlackLight)
					{
						lightGameObject2.SwitchLight(turnOn, setUserControlled);
					}
				}
			}
		}

		/// <summary>
		/// ThisLight clears only this light's flag. The room and house scopes clear the flag of
		/// lights on the lot that share this light's black-light mode.
		/// </summary>
		public void SetAutoLights(LightsToChange lightsToSet)
		{
			if (lightsToSet == LightsToChange.ThisLight)
			{
				UserControlled = false;
				return;
			}
			LightGameObject[] objects = LotCurrent.GetObjects<LightGameObject>();
			foreach (LightGameObject lightGameObject in objects)
			{
				if (IsBlackLight != lightGameObject.IsBlackLight)
				{
					continue;
				}
				if (lightsToSet == LightsToChange.ThisRoom)
				{
					if (RoomId == lightGameObject.RoomId)
					{
						lightGameObject.UserControlled = false;
					}
				}
				else if (lightsToSet == LightsToChange.ThisHouse && RoomId >= 0)
				{
					lightGameObject.UserControlled = false;
				}
			}
		}

		/// <summary>
		/// Stores the dimmer value for the preset. The engine is updated only if the light is
		/// currently lit, and a light that is off picks up the new value when it next turns on.
		/// </summary>
		public void SetLightIntensity(LightIntensity intensity)
		{
			switch (intensity)
			{
			case LightIntensity.Normal:
				Intensity = kIntensityNormal;
				break;
			case LightIntensity.Bright:
				Intensity = kIntensityBright;
				break;
			case LightIntensity.Dim:
				Intensity = kIntensityDim;
				break;
			case LightIntensity.CustomIntensity:
				Intensity = mCustomIntensity;
				break;
			}
			if (IsLightOn())
			{
				SwitchLightInternal(true);
			}
		}

		/// <summary>
		/// Unlike switching, intensity is applied to every light in the room regardless of
		/// black-light mode.
		/// </summary>
		public void SetIntensityRoom(LightIntensity intensity)
		{
			int roomId = RoomId;
			LightGameObject[] objects = LotCurrent.GetObjects<LightGameObject>();
			LightGameObject[] array = objects;
			foreach (LightGameObject lightGameObject in array)
			{
				if (lightGameObject.RoomId == roomId)
				{
					// The caller's custom value is copied before SetLightIntensity reads
					// mCustomIntensity; the caller's mCustomIntensity already holds the newly
					// entered value wherever the caller sits in the lot list.
					if (intensity == LightIntensity.CustomIntensity && this != lightGameObject)
					{
						lightGameObject.mCustomIntensity = mCustomIntensity;
					}
					lightGameObject.SetLightIntensity(intensity);
				}
			}
		}

		/// <summary>
		/// Affects every light on this lot with a non-negative room id, copying the caller's custom
		/// value to the others first.
		/// </summary>
		public void SetIntensityHouse(LightIntensity intensity)
		{
			LightGameObject[] objects = LotCurrent.GetObjects<LightGameObject>();
			LightGameObject[] array = objects;
			foreach (LightGameObject lightGameObject in array)
			{
				if (lightGameObject.RoomId >= 0)
				{
					if (intensity == LightIntensity.CustomIntensity && this != lightGameObject)
					{
						lightGameObject.mCustomIntensity = mCustomIntensity;
					}
					lightGameObject.SetLightIntensity(intensity);
				}
			}
		}

		/// <summary>
		/// Sets Color and then the engine colour. CustomColor uses the light's own stored channels;
		/// presets use GetColorVec, which yields (-1,-1,-1) for Default and (0,0,0) for Randomize.
		/// </summary>
		public static void SetColorLight(ILight light, LightColor color)
		{
			light.Color = color;
			if (color == LightColor.CustomColor)
			{
				World.LightSetColor(light.ObjectId, light.CustomColorRed, light.CustomColorGreen, light.CustomColorBlue);
				return;
			}
			Vector3 colorVec = GetColorVec(color);
			World.LightSetColor(light.ObjectId, colorVec.x, colorVec.y, colorVec.z);
		}

		/// <summary>
		/// Converts the 0-to-1 channels to whole 0-to-255 values for the dialog: 0.5 gives
		/// floor(127.5) = 127. On accepted input, each channel is clamped and divided by 255, so
		/// 127 comes back as about 0.498.
		/// </summary>
		public static void GetCustomColorVec(ref Vector3 colorVec)
		{
			int red = (int)Math.Floor(colorVec.x * 255f);
			int green = (int)Math.Floor(colorVec.y * 255f);
			int blue = (int)Math.Floor(colorVec.z * 255f);
			List<int> result;
			if (ParserFunctions.ParseCommaSeperatedInt(StringInputDialog.Show(LocalizeString("SettingCustomColor", new object[0]), LocalizeString("CustomColorDialog", new object[0]), red + "," + green + "," + blue), out result))
			{
				// Fewer than three numbers, or text that fails to parse, leaves colorVec exactly
				// as it was passed in.
				if (result.Count < 3)
				{
					return;
				}
				for (int i = 0; i < 3; i++)
				{
					result[i] = MathUtils.Clamp(result[i], 0, 255);
				}
				colorVec.x = (float)result[0] / 255f;
				colorVec.y = (float)result[1] / 255f;
				colorVec.z = (float)result[2] / 255f;
			}
		}

		public static Vector3 GetColorVec(LightColor color)
		{
			switch (color)
			{
			case LightColor.White:
				return new Vector3(1f, 1f, 1f);
			case LightColor.Blue:
				return new Vector3(0f, 0f, 1f);
			case LightColor.Green:
				return new Vector3(0f, 1f, 0f);
			case LightColor.Red:
				return new Vector3(1f, 0f, 0f);
			case LightColor.Magenta:
				return new Vector3(1f, 0f, 1f);
			case LightColor.Yellow:
				return new Vector3(1f, 1f, 0f);
			case LightColor.Orange:
				return new Vector3(1f, 0.647f, 0f);
			case LightColor.Cyan:
				return new Vector3(0f, 1f, 1f);
			case LightColor.Purple:
				return new Vector3(0.541f, 0.169f, 0.886f);
			case LightColor.Pink:
				return new Vector3(1f, 0.75f, 0.79f);
			case LightColor.Flame:
				return new Vector3(1f, 0.812f, 0.565f);
			case LightColor.Randomize:
				return new Vector3(0f, 0f, 0f);
			default:
				return new Vector3(-1f, -1f, -1f);
			}
		}

		/// <summary>
		/// Recolours non-black lights in the source light's room. For CustomColor it copies the
		/// source's channels to each other light first, since SetColorLight reads each light's own
		/// channels.
		/// </summary>
		public static void SetColorRoom(ILight obj, LightColor color)
		{
			LightGameObject[] objects = obj.LotCurrent.GetObjects<LightGameObject>();
			int roomId = obj.RoomId;
			LightGameObject[] array = objects;
			foreach (LightGameObject lightGameObject in array)
			{
				if (lightGameObject.RoomId == roomId && !lightGameObject.IsBlackLight)
				{
					if (color == LightColor.CustomColor && obj != lightGameObject)
					{
						lightGameObject.mCustomColorRed = obj.CustomColorRed;
						lightGameObject.mCustomColorGreen = obj.CustomColorGreen;
						lightGameObject.mCustomColorBlue = obj.CustomColorBlue;
					}
					SetColorLight(lightGameObject, color);
				}
			}
		}

		/// <summary>
		/// Same world-lot and lot split as SwitchLightsInHouse, but black lights are skipped so
		/// their black colour is not overwritten.
		/// </summary>
		public static void SetColorHouse(ILight obj, LightColor color)
		{
			if (obj.LotCurrent.IsWorldLot)
			{
				LightGameObject[] objects = Queries.GetObjects<LightGameObject>();
				LightGameObject[] array = objects;
				foreach (LightGameObject lightGameObject in array)
				{
					if (lightGameObject.LotCurrent.IsWorldLot && !lightGameObject.IsBlackLight)
					{
						if (color == LightColor.CustomColor && obj != lightGameObject)
						{
							lightGameObject.mCustomColorRed = obj.CustomColorRed;
							lightGameObject.mCustomColorGreen = obj.CustomColorGreen;
							lightGameObject.mCustomColorBlue = obj.CustomColorBlue;
						}
						SetColorLight(lightGameObject, color);
					}
				}
			}
			else
			{
				LightGameObject[] objects2 = obj.LotCurrent.GetObjects<LightGameObject>();
				LightGameObject[] array2 = objects2;
				foreach (LightGameObject lightGameObject2 in array2)
				{
					if (lightGameObject2.RoomId >= 0 && !lightGameObject2.IsBlackLight)
					{
						if (color == LightColor.CustomColor && obj != lightGameObject2)
						{
							lightGameObject2.mCustomColorRed = obj.CustomColorRed;
							lightGameObject2.mCustomColorGreen = obj.CustomColorGreen;
							lightGameObject2.mCustomColorBlue = obj.CustomColorBlue;
						}
						SetColorLight(lightGameObject2, color);
					}
				}
			}
		}

		/// <summary>
		/// The house scope requires this light's room id to be non-negative and skips outdoor
		/// lights. The room scope matches on room id alone.
		/// </summary>
		public void SetBlackLights(bool setAsBlackLight, LightsToChange lightsToSet)
		{
			if (lightsToSet == LightsToChange.ThisLight)
			{
				SetBlackLightInternal(setAsBlackLight);
				return;
			}
			LightGameObject[] objects = LotCurrent.GetObjects<LightGameObject>();
			foreach (LightGameObject lightGameObject in objects)
			{
				if ((lightsToSet == LightsToChange.ThisRoom && RoomId == lightGameObject.RoomId) || (lightsToSet == LightsToChange.ThisHouse && RoomId >= 0 && !lightGameObject.IsOutside))
				{
					lightGameObject.SetBlackLightInternal(setAsBlackLight);
				}
			}
		}

		/// <summary>
		/// Does nothing if the light is already in the requested mode. Turning black-light mode off
		/// restores mColor, or White when no colour was chosen.
		/// </summary>
		private void SetBlackLightInternal(bool setAsBlackLight)
		{
			if (IsBlackLight == setAsBlackLight)
			{
				return;
			}
			if (setAsBlackLight)
			{
				SetLightBlack();
			}
			else
			{
				SetColorLight(this, (Color == LightColor.Default) ? LightColor.White : mColor);
			}
			// The room marker is set only if the light is currently lit; otherwise
			// SwitchLightInternal adds it when the light turns on.
			SetBlackLightEffect(setAsBlackLight && IsLightOn());
			mIsBlackLight = setAsBlackLight;
		}

		/// <summary>
		/// Returns before touching either flag when the proxy is not a valid object, so the flags
		/// still describe the last applied state.
		/// </summary>
		private void SetBlackLightEffect(bool setAsBlackLight)
		{
			if (!Sims3.SimIFace.Objects.IsValid(Proxy.ObjectId))
			{
				return;
			}
			if (setAsBlackLight)
			{
				World.SetRoomMarkerSeed(Proxy.ObjectId, RoomMarkerTypes.Black);
				mIsBlackLightMarkerActive = true;
				mIsBlackLightEffectOn = true;
			}
			else
			{
				World.ClearRoomMarkerSeed(Proxy.ObjectId, RoomMarkerTypes.Black);
				mIsBlackLightMarkerActive = false;
				mIsBlackLightEffectOn = false;
			}
		}

		/// <summary>
		/// Search lights are queried by interface on the given lot and switched through their own
		/// TurnOn and TurnOff, separately from the dimmer logic above.
		/// </summary>
		public static void TurnOnAllSearchLights(Lot lot)
		{
			IEnumerable<ISearchLight> objects = lot.GetObjects<ISearchLight>();
			foreach (ISearchLight item in objects)
			{
				item.TurnOn();
			}
		}

		public static void TurnOffAllSearchLights(Lot lot)
		{
			IEnumerable<ISearchLight> objects = lot.GetObjects<ISearchLight>();
			foreach (ISearchLight item in objects)
			{
				item.TurnOff();
			}
		}
	}
}
