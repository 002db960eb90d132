/*
 * Models a carryable inventory item that a sim can pull out and hold as a posture, shielding them
 * from rain and capping their temperature, with optional unbreakable and glow upgrades. OnStartup
 * registers interactions that start or stop holding it, toggle its lights, change the glow color,
 * tinker with it or upgrade it; the tinker and upgrade interactions first route the sim to a
 * hidden jig that holds the object, and tear the jig down in Cleanup. The nested HoldingUmbrella
 * posture puts the object in the sim's hands and drives the "Umbrella" state machine, whose script
 * events fade the object in and start or stop the glow. It also runs a repeating alarm for drip
 * effects, and OnExitPosture undoes all of it. Route actions and static helpers decide when a
 * routing sim pulls an umbrella out or puts it away. A persisted static map from sim description
 * id to the last umbrella held steers that choice; StartUp prunes it and ShutDown clears it.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Seasons;
using Sims3.SimIFace.BuildBuy;
using System.ComponentModel;

namespace Sims3.Gameplay.Objects
{
	/// <summary>
	/// Implements the weather-protection interface through CanProtectFromTheWeather,
	/// CanProtectFromTemperature and GetSimTemperatureChange, and is marked so it is neither purged
	/// from NPC inventories nor moved to an inventory while in use.
	/// </summary>
	public class Umbrella : GameObject, IProtectFromTheWeather, INonPurgeableFromNPCInventory, INonMovableToInventoryWhileInUse
	{
		public Umbrella()
		{
		}

		/// <summary>
		/// Prefixes every key with sLocalizationKey, so the name "ChangeColorRed" is looked up as
		/// "Gameplay/Objects/Umbrella:ChangeColorRed", with the gendered form chosen by isFemale.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
		}

		/// <summary>
		/// ChangeColor, LightsOnOff and StopUsingUmbrella are added both as inventory and as world
		/// interactions, so they can be offered whether the object sits in an inventory or is out
		/// in the world.
		/// </summary>
		public override void OnStartup()
		{
			AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
			AddFlags(FlagField.DoesNotStack);
			AddInteraction(PutInInventory.Singleton);
			AddInventoryInteraction(StartUsingUmbrella.Singleton);
			AddInventoryInteraction(StopUsingUmbrella.Singleton);
			AddInventoryInteraction(ChangeColor.Singleton);
			AddInventoryInteraction(LightsOnOff.Singleton);

			// Only these two upgrades are handed to the UpgradableComponent, so they are the only
			// ones the upgrade and tinker interactions can work toward.
			List<Upgrade> upgrades = new List<Upgrade>();
			upgrades.Add(Upgrade.Unbreakable);
			upgrades.Add(Upgrade.Glow);
			AddComponent<UpgradableComponent>(new object[] { upgrades });
			AddInteraction(UpgradePreventBreakage.Singleton);
			AddInteraction(UpgradeGlow.Singleton);
			AddInteraction(Tinker.Singleton);
			// The breakable component must exist before SetToGroundPose runs below, because that
			// method reads Repairable.Broken to pick the geometry state.
			AddComponent<UmbrellaBreakable>(new object[] { RepairableComponent.RepairableType.Miscellaneous, RepairableTuning });
			AddInteraction(ChangeColor.Singleton);
			AddInteraction(LightsOnOff.Singleton);
			AddInteraction(StopUsingUmbrella.Singleton);

			SetToGroundPose();
		}

		/// <summary>
		/// When the EP8 product is installed, drops map entries for sims who are not in the active
		/// household. The keys are first copied to tempList because removing entries while
		/// enumerating the dictionary's own Keys would break the enumeration. Without the product,
		/// the map is discarded outright.
		/// </summary>
		public static void StartUp()
		{
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				if (mSimToUmbrellaMapping != null)
				{
					Household activeHousehold = Household.ActiveHousehold;
					List<ulong> tempList = new List<ulong>(mSimToUmbrellaMapping.Keys);
					foreach (ulong simDescriptionId in tempList)
					{
						if (activeHousehold.FindSim(simDescriptionId) == null)
						{
							mSimToUmbrellaMapping.Remove(simDescriptionId);
						}
					}
				}
			}
			else
			{
				mSimToUmbrellaMapping = null;
			}
		}

		/// <summary>
		/// Clears the persisted map so nothing carries over after shutdown.
		/// </summary>
		public static void ShutDown()
		{
			mSimToUmbrellaMapping = null;
		}

		/// <summary>
		/// The value names are used as text: StartGlowVfx builds "ep8UmbrellaGlow" + name and
		/// ChangeColor builds "ChangeColor" + name, so renaming a value changes which effect and
		/// string are used. Colors are also saved as their integer value, so reordering changes how
		/// saved objects load.
		/// </summary>
		public enum UmbrellaGlowColor
		{
			Red,
			Blue,
			Green,
			Yellow,
			Magenta,
			Purple,
			Pink,
			Orange,
			White
		}

		/// <summary>
		/// Key prefix used by LocalizeString for every string in this type.
		/// </summary>
		private static readonly string sLocalizationKey = "Gameplay/Objects/Umbrella:";

		/// <summary>
		/// Property keys under which ExportContent writes the glow color and light state and
		/// ImportContent reads them back.
		/// </summary>
		private const uint kHashCurrentGlowColor = 0xD4736BFF;
		private const uint kHashLightsOn = 0x0779A222;

		/// <summary>
		/// kEffectSlot carries both the glow and drip effects; the two jig slots are where the
		/// object is parented during an upgrade and where the sim routes to.
		/// </summary>
		private const Slot kEffectSlot = (Slot)0x318A282C;
		private const Slot kUpgradeJigSlot = (Slot)0xA820F8A6;
		private const Slot kUpgradeJigRouteSlot = (Slot)0x31229A4C;

		/// <summary>
		/// Saved with the game; maps a SimDescriptionId to the ObjectGuid of the umbrella that sim
		/// last started holding. It starts null and is filled through the Lazy helpers in
		/// SetLastActiveUmbrellaForSim.
		/// </summary>
		[PersistableStatic]
		private static PairedListDictionary<ulong, ObjectGuid> mSimToUmbrellaMapping = null;

		#region Tunable
		[Tunable]
		[TunableComment("Tuning for glow upgrade on umbrellas/parasols")]
		private static Handiness.UpgradeTuning kUpgradeGlowTuning = new Handiness.UpgradeTuning();

		[TunableComment("Tuning for breakage for umbrellas/parasols")]
		[Tunable]
		public static RepairableComponent.Tuning kRepairableTuning = new RepairableComponent.Tuning();

		/// <summary>
		/// ChanceUseUmbrellaBasedOnWeatherAndTraits rolls kChanceSpecialTraitsNotUseUmbrella for
		/// any sim with one of these traits, and on a hit vetoes use even in rain.
		/// </summary>
		[Tunable]
		[TunableComment("Range: list of traits that have a chance of not using the object")]
		private static TraitNames[] kTraitsLessLikelyToUseUmbrella = new TraitNames[] { TraitNames.AbsentMinded, TraitNames.Daredevil };

		[TunableComment("Range: 1-100. Chance that someone with a special trait (listed in tuning above) will NOT use an umbrella.")]
		[Tunable]
		private static float kChanceSpecialTraitsNotUseUmbrella = 50f;

		/// <summary>
		/// Only consulted on a sunny daytime, for a sim who is not a vampire; it is compared
		/// against SeasonsManager.Temperature.
		/// </summary>
		[Tunable]
		[TunableComment("Range: positive floats. If temperature is above this number, sim will want to use umbrella.")]
		private static float kTemperatureThresholdToUseUmbrella = 100f;

		[Tunable]
		[TunableComment("Range: 1-100. If it's not raining, and temp isn't too high, females still have this chance to use an umbrella.")]
		private static float kChanceFemaleUseUmbrellaEvenIfTempNotHigh = 10f;

		/// <summary>
		/// GetSimTemperatureChange turns any rise into a fall once the sim's temperature is above
		/// this value.
		/// </summary>
		[TunableComment("Range: positive floats. Holding an umbrella outside makes sim temperature not rise above this cap.")]
		[Tunable]
		private static float kTemperatureCapWhenUsingUmbrella = 35f;

		/// <summary>
		/// Both chances are rolled in PossiblyCreateUmbrellaForNpc; the second one only runs after
		/// the first succeeds.
		/// </summary>
		[TunableComment("Range: positive floats 0-100. On Npc created, if ep8 installed, this is the chance the Npc will be given an umbrella.")]
		[Tunable]
		private static float kChanceNpcInventorySeedWithUmbrella = 10f;

		[TunableComment("Range: positive floats 1-00. If we decide to give an NPC an umbrella from kChanceNpcInventorySeedWithUmbrella, this is the chance they'll get the parasol instead.")]
		[Tunable]
		private static float kChanceGetParasolInsteadOfUmbrella = 50f;

		/// <summary>
		/// Applied in the HoldingUmbrella constructor; OnExitPosture resets the scale to 1.
		/// </summary>
		[Tunable]
		[TunableComment("Range: positive floats > 1. When holding an umbrella, a sim's normal avoidance field size is multiplied by this factor.")]
		private static float kAvoidanceIncreaseScaleWithUmbrella = 2.5f;

		/// <summary>
		/// Period, in sim minutes, of the repeating alarm that calls StartStopUmbrellaFxIfNeeded
		/// while the object is held.
		/// </summary>
		[Tunable]
		[TunableComment("Range: positive floats > 1. Every this many sim minutes, an umbrella being held will check for rain and start/stop effects if necessary.")]
		private static float kUmbrellaCheckForRainEffectFrequency = 15f;
		#endregion

		public RepairableComponent.Tuning RepairableTuning
		{
			get
			{
				return kRepairableTuning;
			}
		}

		/// <summary>
		/// Subclasses that return true switch interaction and posture names, pick the parasol drip
		/// effect, and are preferred on sunny days in GetOrCreateAnyUmbrellaForSim.
		/// </summary>
		protected virtual bool IsParasol
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// mGlowOnEffect is non-null only while a glow effect exists, and mIsBeingHeld is set and
		/// cleared by HoldingUmbrella and DoReset. Both the color and the light flag persist while
		/// the object is not held, so the glow state is restored the next time it is pulled out.
		/// </summary>
		private UmbrellaGlowColor mCurrentGlowColor = UmbrellaGlowColor.Blue;
		private bool mLightsOn;
		private VisualEffect mGlowOnEffect;
		private bool mIsBeingHeld;

		public bool BeingHeld
		{
			get { return mIsBeingHeld; }
		}

		/// <summary>
		/// SetColor only stores the value. The lights are toggled only when the saved flag differs
		/// from the current one, because ToggleLightsOnOff flips rather than sets. The ground pose
		/// is applied only if the base import succeeded.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool importedContent = base.ImportContent(resKeyTable, objIdTable, reader);

			int hCurrentGlowColor = 0;
			if (reader.ReadInt32(kHashCurrentGlowColor, out hCurrentGlowColor, 0))
			{
				SetColor((UmbrellaGlowColor)hCurrentGlowColor);
			}

			bool lightsOn = false;
			if (reader.ReadBool(kHashLightsOn, out lightsOn, false))
			{
				if (lightsOn != mLightsOn)
				{
					ToggleLightsOnOff();
				}
			}

			if (importedContent)
			{
				SetToGroundPose();
			}

			return importedContent;
		}

		/// <summary>
		/// Writes the color as its enum integer, which ImportContent casts back; the result comes
		/// from the base export only.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool exportedContent = base.ExportContent(resKeyTable, objIdTable, writer);

			writer.WriteInt32(kHashCurrentGlowColor, (int)mCurrentGlowColor);
			writer.WriteBool(kHashLightsOn, mLightsOn);

			return exportedContent;
		}

		/// <summary>
		/// An existing effect is reused, so color only matters when no effect exists yet. Red, for
		/// example, creates "ep8UmbrellaGlowRed". To change the color of a running glow, a caller
		/// must call StopGlowVfx first.
		/// </summary>
		private void StartGlowVfx(UmbrellaGlowColor color)
		{
			if (mGlowOnEffect == null)
			{
				string effectName = "ep8UmbrellaGlow" + color.ToString();
				mGlowOnEffect = VisualEffect.Create(effectName);
				mGlowOnEffect.ParentTo(this, kEffectSlot);
			}

			mGlowOnEffect.Start();
		}

		/// <summary>
		/// Does nothing when no effect exists. Otherwise it stops, disposes and forgets the effect,
		/// and plays the close sound only if playSound is set.
		/// </summary>
		private void StopGlowVfx(bool softTransition, bool playSound)
		{
			if (mGlowOnEffect != null)
			{
				mGlowOnEffect.Stop(softTransition ? VisualEffect.TransitionType.SoftTransition : VisualEffect.TransitionType.HardTransition);
				mGlowOnEffect.Dispose();
				mGlowOnEffect = null;

				if (playSound)
				{
					Audio.StartObjectSound(ObjectId, "umbrella_glow_close", false);
				}
			}
		}

		/// <summary>
		/// Used by StopHoldingUmbrella to decide whether to hook the close-sound script event.
		/// </summary>
		private bool HasGlowEffect()
		{
			return (mGlowOnEffect != null);
		}

		private void PlayGlowCloseSound()
		{
			Audio.StartObjectSound(ObjectId, "umbrella_glow_close", false);
		}

		public void SetColor(UmbrellaGlowColor color)
		{
			mCurrentGlowColor = color;
		}

		/// <summary>
		/// Only flips the flag and returns the new state; the callers start or stop the visual
		/// effect themselves.
		/// </summary>
		public bool ToggleLightsOnOff()
		{
			mLightsOn = !mLightsOn;
			return mLightsOn;
		}

		/// <summary>
		/// Builds the hidden jig at the object's position and facing, and tests its placement while
		/// ignoring this object and the sim. If the test fails, it destroys the jig and has the sim
		/// react to the first reported blocking object. If it succeeds, it adds the jig with zero
		/// opacity, parents this object into the jig, and routes the sim to the jig's route slot.
		/// When the route fails or the object became in use, the jig is still returned through
		/// upgradeJig, so the caller's Cleanup removes it through OnFinishedUpgrading.
		/// </summary>
		private bool RouteToUpgradeJig(Sim sim, out Jig upgradeJig)
		{
			upgradeJig = GlobalFunctions.CreateObjectOutOfWorld("umbrellaUpgrade_jig", ProductVersion.EP8) as Jig;
			if (upgradeJig == null)
			{
				return false;
			}

			Vector3 pos = Position;
			Vector3 vector = ForwardVector;

			Quaternion facing = Quaternion.MakeFromForwardVector(vector);
			uint numErrors = 0;
			// At most three placement problems are collected; numErrors says how many entries of
			// outErrors were filled.
			int kNumProblems = 3;
			ObjectPlacementError[] outErrors = new ObjectPlacementError[kNumProblems];

			if (!World.TestObjectPlacement(upgradeJig.ObjectId, TestObjectPlacementBooleans.SkipSelectable, new ObjectGuid[]
			{
				this.ObjectId,
				sim.ObjectId
			}, pos, facing, (uint)kNumProblems, ref numErrors, ref outErrors))
			{
				upgradeJig.Destroy();
				upgradeJig = null;

				// A nonzero mData is read as the id of the blocking object; the loop stops at the
				// first one that still resolves to a live object.
				for (int i = 0; i < numErrors; i++)
				{
					if (outErrors[i].mData != 0uL)
					{
						ulong objId = outErrors[i].mData;
						ObjectGuid og = new ObjectGuid(objId);
						IGameObject conflict = og.ObjectFromId<IGameObject>();
						if (conflict != null)
						{
							sim.PlayRouteFailure(conflict);
							break;
						}
					}
				}

				return false;
			}

			upgradeJig.SetPosition(pos);
			upgradeJig.SetForward(vector);
			upgradeJig.SetOpacity(0, 0);
			upgradeJig.AddToWorld();

			// Parenting keeps the object at the jig slot during the animation; OnFinishedUpgrading
			// puts it back at that slot's position and forward.
			this.ParentToSlot(upgradeJig, kUpgradeJigSlot);

			Route route = sim.CreateRoute();
			route.AddObjectToIgnoreForRoute(this.ObjectId);
			route.AddObjectToIgnoreForRoute(upgradeJig.ObjectId);
			route.PlanToSlot(upgradeJig, kUpgradeJigRouteSlot);

			if (!sim.DoRoute(route)) return false;

			// Checked after the route because another sim may have started using the object while
			// this sim was walking.
			if (InUse) return false;

			return true;
		}

		/// <summary>
		/// Takes the field by ref so the caller's reference is cleared; a second call does nothing.
		/// The object is unparented to the jig slot's transform before the jig is destroyed, so it
		/// stays where it was shown.
		/// </summary>
		private void OnFinishedUpgrading(ref Jig upgradeJig)
		{
			if (upgradeJig != null)
			{
				this.UnParent(upgradeJig.GetPositionOfSlot(kUpgradeJigSlot), upgradeJig.GetForwardOfSlot(kUpgradeJigSlot));
				upgradeJig.Destroy();
				upgradeJig = null;
			}
		}

		/// <summary>
		/// Stops and releases a glow effect still attached to the object before the base disposal.
		/// </summary>
		public override void Dispose()
		{
			if (mGlowOnEffect != null)
			{
				mGlowOnEffect.Stop();
				mGlowOnEffect.Dispose();
				mGlowOnEffect = null;
			}
			base.Dispose();
		}

		#region Interactions

		/// <summary>
		/// Any holding posture is popped first, so a sim already holding another umbrella switches
		/// to this one. The umbrella is then recorded as the last active one, which
		/// GetOrCreateAnyUmbrellaForSim prefers when a route pulls one out.
		/// </summary>
		public sealed class StartUsingUmbrella : Interaction<Sim, Umbrella>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool RunFromInventory()
			{
				StandardEntry(false);

				Umbrella.PopUmbrellaPostureIfNecessary(Actor, false);
				Umbrella.HoldingUmbrella.StartHoldingUmbrella(Actor, Target);
				Umbrella.SetLastActiveUmbrellaForSim(Actor, Target);

				StandardExit(false, false);
				return true;
			}

			private sealed class Definition : InteractionDefinition<Sim, Umbrella, StartUsingUmbrella>
			{
				protected override bool Test(Sim a, Umbrella target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Hidden while the actor already holds this umbrella, and greyed out with a
					// tooltip when the actor is indoors.
					if (a.Posture.Satisfies(CommodityKind.HoldingUmbrella, target))
					{
						return false;
					}
					if (!a.IsOutside)
					{
						greyedOutTooltipCallback = CreateTooltipCallback(Umbrella.LocalizeString(a.IsFemale, "CannotUseWhileIndoors", new object[0]));
						return false;
					}
					return true;
				}

				protected override string GetInteractionName(Sim actor, Umbrella target, InteractionObjectPair iop)
				{
					return Umbrella.LocalizeString(actor.IsFemale, (target.IsParasol ? "StartUsingParasol" : "StartUsingUmbrella"), new object[0]);
				}
			}
		}

		public sealed class StopUsingUmbrella : Interaction<Sim, Umbrella>
		{
			/// <summary>
			/// Reports success as whether the actor's posture afterwards satisfies Standing for the
			/// actor.
			/// </summary>
			private bool StopHoldingUmbrella()
			{
				Umbrella.PopUmbrellaPostureIfNecessary(Actor, false);
				return Actor.Posture.Satisfies(CommodityKind.Standing, Actor);
			}

			protected override bool Run()
			{
				return StopHoldingUmbrella();
			}

			protected override bool RunFromInventory()
			{
				return StopHoldingUmbrella();
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, Umbrella, StopUsingUmbrella>
			{
				protected override bool Test(Sim a, Umbrella target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Offered only while the actor's posture is holding this particular umbrella.
					return a.Posture.Satisfies(CommodityKind.HoldingUmbrella, target);
				}

				protected override string GetInteractionName(Sim actor, Umbrella target, InteractionObjectPair iop)
				{
					return Umbrella.LocalizeString(actor.IsFemale, (target.IsParasol ? "StopUsingParasol" : "StopUsingUmbrella"), new object[0]);
				}
			}
		}

		private class UpgradePreventBreakage : RepairableComponent.UpgradeUnbreakable<Umbrella>
		{
			private Jig mUpgradeJig;

			public static readonly InteractionDefinition Singleton = new Definition();

			public override string GetInteractionName()
			{
				return Target.Upgradable.GetInteractionQueueName(Upgrade.Unbreakable);
			}

			/// <summary>
			/// The jig is routed to before checking Unbreakable; an early false still leaves the
			/// jig to Cleanup. StopUpgrade returning BadFailure breaks the object on top of the
			/// failed upgrade.
			/// </summary>
			protected override bool Run()
			{
				if (!Target.RouteToUpgradeJig(Actor, out mUpgradeJig)) return false;

				UpgradableComponent upgradable = Target.Upgradable;
				if (upgradable.Unbreakable)
				{
					return false;
				}
				StandardEntry();
				EnterStateMachine("Umbrella", "Enter", "x", "umbrella");
				AnimateSim("UpgradeUnbreakable");
				upgradable.StartUpgrade(Upgrade.Unbreakable, this, UpgradeTuning);
				BeginCommodityUpdates();
				// Loops until the interaction ends; succeeded feeds both the commodity updates and
				// the return value.
				bool succeeded = DoLoop(ExitReason.Default);
				EndCommodityUpdates(succeeded);
				AnimateSim("Exit");
				UpgradeResult result = upgradable.StopUpgrade(this, UpgradeTuning);
				if (result == UpgradeResult.BadFailure)
				{
					Target.Repairable.BreakObject(Actor, true);
				}
				StandardExit();
				return succeeded;
			}

			/// <summary>
			/// Cleanup runs after Run in every outcome, so the jig is removed even when routing or
			/// the upgrade failed.
			/// </summary>
			public override void Cleanup()
			{
				Target.OnFinishedUpgrading(ref mUpgradeJig);
				base.Cleanup();
			}

			private sealed class Definition : Definition<UpgradePreventBreakage>
			{
				protected override bool Test(Sim a, Umbrella target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Not offered while someone is holding the umbrella; otherwise the base
					// unbreakable-upgrade test decides.
					if (target.BeingHeld)
					{
						return false;
					}
					return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
				}

				protected override string GetInteractionName(Sim a, Umbrella target, InteractionObjectPair interaction)
				{
					return target.Upgradable.GetInteractionName(Upgrade.Unbreakable);
				}
			}
		}

		private sealed class UpgradeGlow : Interaction<Sim, Umbrella>
		{
			private Jig mUpgradeJig;

			public static readonly InteractionDefinition Singleton = new Definition();

			public override string GetInteractionName()
			{
				return Target.Upgradable.GetInteractionQueueName(Upgrade.Glow);
			}

			/// <summary>
			/// Sets up the upgrade progress stages from kUpgradeGlowTuning before the interaction
			/// runs.
			/// </summary>
			public override void ConfigureInteraction()
			{
				Target.Upgradable.ConfigureStages(this, kUpgradeGlowTuning, Upgrade.Glow);
			}

			/// <summary>
			/// Follows the same route, animate, loop and stop sequence as UpgradePreventBreakage,
			/// but for the Glow upgrade and with kUpgradeGlowTuning.
			/// </summary>
			protected override bool Run()
			{
				if (!Target.RouteToUpgradeJig(Actor, out mUpgradeJig)) return false;

				UpgradableComponent upgradable = Target.UpgradableComponent;
				if (upgradable.Glow)
				{
					return false;
				}

				StandardEntry();
				EnterStateMachine("Umbrella", "Enter", "x", "umbrella");
				AnimateSim("UpgradeGlow");
				upgradable.StartUpgrade(Upgrade.Glow, this, kUpgradeGlowTuning);

				BeginCommodityUpdates();
				bool succeeded = DoLoop(ExitReason.Default);
				AnimateSim("Exit");
				EndCommodityUpdates(succeeded);

				UpgradeResult result = upgradable.StopUpgrade(this, kUpgradeGlowTuning);
				if (result == UpgradeResult.BadFailure)
				{
					Target.Repairable.BreakObject(Actor, true);
				}

				StandardExit();

				return succeeded;
			}

			public override void Cleanup()
			{
				Target.OnFinishedUpgrading(ref mUpgradeJig);
				base.Cleanup();
			}

			private sealed class Definition : InteractionDefinition<Sim, Umbrella, UpgradeGlow>
			{
				protected override bool Test(Sim a, Umbrella target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Offered only when the umbrella is not held, not broken and not already
					// glowing.
					if (target.BeingHeld)
					{
						return false;
					}

					if (target.Repairable.Broken)
					{
						return false;
					}

					if (target.UpgradableComponent.Glow)
					{
						return false;
					}

					return true;
				}

				protected override string GetInteractionName(Sim a, Umbrella target, InteractionObjectPair interaction)
				{
					return target.Upgradable.GetInteractionName(Upgrade.Glow);
				}
			}
		}

		/// <summary>
		/// A single entry expands into one menu choice per color through AddInteractions; each
		/// choice carries its own Definition with GlowColor set.
		/// </summary>
		private sealed class ChangeColor : ImmediateInteraction<Sim, Umbrella>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private bool RunChangeColor()
			{
				// Reads the chosen color from the definition instance that spawned this
				// interaction; any other definition type leaves the color unchanged and fails.
				Definition definition = InteractionDefinition as Definition;
				if (definition == null) return false;

				Target.SetColor(definition.GlowColor);

				// The effect is restarted only while the actor holds this umbrella with the lights
				// on. It must be stopped first because StartGlowVfx reuses an existing effect and
				// would keep the old color.
				if (Actor.Posture.Satisfies(CommodityKind.HoldingUmbrella, Target))
				{
					if (Target.mLightsOn)
					{
						Target.StopGlowVfx(false, false);
						Target.StartGlowVfx(Target.mCurrentGlowColor);
					}
				}
				return true;
			}

			protected override bool Run()
			{
				return RunChangeColor();
			}

			protected override bool RunFromInventory()
			{
				return RunChangeColor();
			}

			private sealed class Definition : ImmediateInteractionDefinition<Sim, Umbrella, ChangeColor>
			{
				public UmbrellaGlowColor GlowColor;

				public Definition()
				{
				}

				private Definition(UmbrellaGlowColor glowColor)
				{
					GlowColor = glowColor;
				}

				/// <summary>
				/// If the object is in some inventory, it must be the actor's. The glow upgrade is
				/// required, and the current color is greyed out with a tooltip.
				/// </summary>
				protected override bool Test(Sim a, Umbrella target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.InInventory)
					{
						if (!a.Inventory.Contains(target))
						{
							return false;
						}
					}

					if (!target.UpgradableComponent.Glow)
					{
						return false;
					}

					if (target.mCurrentGlowColor == GlowColor)
					{
						greyedOutTooltipCallback = Interaction<Sim, Umbrella>.CreateTooltipCallback(Umbrella.LocalizeString(a.IsFemale, "CannotChangeToCurrentColor", new object[0]));
						return false;
					}

					return true;
				}

				/// <summary>
				/// Puts every color choice under one localized "ChangeColor" submenu.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Umbrella.LocalizeString(isFemale, "ChangeColor", new object[0]) };
				}

				protected override string GetInteractionName(Sim actor, Umbrella target, InteractionObjectPair iop)
				{
					return Umbrella.LocalizeString(actor.IsFemale, "ChangeColor" + GlowColor.ToString(), new object[0]);
				}

				/// <summary>
				/// Adds one pair per enum value, nine in all; the one matching the current color is
				/// then greyed out by Test.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Umbrella target, List<InteractionObjectPair> results)
				{
					foreach (UmbrellaGlowColor glowColor in Enum.GetValues(typeof(UmbrellaGlowColor)))
					{
						results.Add(new InteractionObjectPair(new Definition(glowColor), target));
					}
				}
			}
		}

		private sealed class LightsOnOff : ImmediateInteraction<Sim, Umbrella>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// The flag always flips, but the effect is started or stopped only while the actor
			/// holds this umbrella. When it is not held, the new state is picked up by script event
			/// 103 the next time it is pulled out. Turning off uses a soft transition and plays the
			/// close sound.
			/// </summary>
			private bool ToggleLights()
			{
				if (Target.ToggleLightsOnOff())
				{
					if (Actor.Posture.Satisfies(CommodityKind.HoldingUmbrella, Target))
					{
						Target.StartGlowVfx(Target.mCurrentGlowColor);
					}
				}
				else
				{
					if (Actor.Posture.Satisfies(CommodityKind.HoldingUmbrella, Target))
					{
						Target.StopGlowVfx(true, true);
					}
				}
				return true;
			}

			protected override bool Run()
			{
				return ToggleLights();
			}

			protected override bool RunFromInventory()
			{
				return ToggleLights();
			}

			private sealed class Definition : ImmediateInteractionDefinition<Sim, Umbrella, LightsOnOff>
			{
				protected override bool Test(Sim a, Umbrella target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.InInventory)
					{
						if (!a.Inventory.Contains(target))
						{
							return false;
						}
					}

					// Requires the glow upgrade, and when the object is in an inventory that
					// inventory must be the actor's.
					return target.UpgradableComponent.Glow;
				}

				protected override string GetInteractionName(Sim actor, Umbrella target, InteractionObjectPair iop)
				{
					// The label shows the action that will happen, so lights that are on offer
					// "LightsOff".
					if (target.mLightsOn)
					{
						return LocalizeString(actor.IsFemale, "LightsOff", new object[0]);
					}
					else
					{
						return LocalizeString(actor.IsFemale, "LightsOn", new object[0]);
					}
				}
			}
		}

		private sealed class Tinker : UpgradableComponent.TinkerBaseInteraction<Umbrella>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private Jig mUpgradeJig;

			/// <summary>
			/// Routes to the jig and then loops, calling TinkerLoopCallback every
			/// Handiness.kMinutesPerTinkerDiceRoll minutes until the interaction ends.
			/// </summary>
			protected override bool Run()
			{
				if (!Target.RouteToUpgradeJig(Actor, out mUpgradeJig)) return false;

				UpgradableComponent upgradable = Target.Upgradable;
				StandardEntry();
				EnterStateMachine("Umbrella", "enter", "x", "umbrella");
				AnimateSim("Tinker");
				StartTinkering(Actor);
				BeginCommodityUpdates();
				bool succeeded = DoLoop(ExitReason.Default, new InsideLoopFunction(TinkerLoopCallback), mCurrentStateMachine, (float)Handiness.kMinutesPerTinkerDiceRoll);
				EndCommodityUpdates(succeeded);
				AnimateSim("Exit");
				StopTinkering();
				StandardExit();
				return succeeded;
			}

			public override void Cleanup()
			{
				Target.OnFinishedUpgrading(ref mUpgradeJig);
				base.Cleanup();
			}

			private sealed class Definition : UpgradableComponent.TinkerBaseInteraction<Umbrella>.Definition<Tinker>
			{
				protected override string GetInteractionName(Sim actor, Umbrella target, InteractionObjectPair iop)
				{
					return Umbrella.LocalizeString(actor.IsFemale, "TinkerInteractionName", new object[0]);
				}
			}
		}
		#endregion Interactions

		#region Holding Umbrella Posture
		///================================================================================
		/// Holding Umbrella Posture Class
		///================================================================================
		public class HoldingUmbrella : Posture, IHaveCustomTransitionForNullPosturePreconditions, IDoNotGoToStandingOnTransitionFailed
		{
			/// <summary>
			/// Posture state for one sim holding one umbrella; mDripEffect exists only while drips
			/// play, and mStartFxIfNeededAlarm is invalid once removed.
			/// </summary>
			private Umbrella mUmbrella;
			private Sim mActor;

			private VisualEffect mDripEffect;
			private AlarmHandle mStartFxIfNeededAlarm;

			/// <summary>
			/// Set on the first StopHoldingUmbrella call (or by OnReset) and never cleared, so
			/// later stop requests do nothing and ShouldPutAwayUmbrella skips a posture already
			/// leaving.
			/// </summary>
			private bool mHasExitBeenCalled = false;
			public bool IsExitingWhileRouting
			{
				get
				{
					return mHasExitBeenCalled;
				}
			}

			public bool AlreadyHasEffect
			{
				get
				{
					return (mDripEffect != null);
				}
			}

			private HoldingUmbrella()
			{
			}

			/// <summary>
			/// Marks the object as used and held, hides its drop shadow, and hooks one-shot
			/// handlers for script events 102 and 103 before StartHoldingUmbrella requests the
			/// HoldUmbrella state. It also widens the sim's avoidance field, starts the drip-check
			/// alarm (deleted on reset) and clears any thought balloon.
			/// </summary>
			private HoldingUmbrella(Sim sim, Umbrella umbrella, StateMachineClient smc)
				: base(smc)
			{
				mUmbrella = umbrella;
				mActor = sim;
				mUmbrella.AddToUseList(mActor);
				mUmbrella.mIsBeingHeld = true;
				Sims3.SimIFace.Objects.EnableDropShadow(mUmbrella.ObjectId, false);

				smc.AddOneShotScriptEventHandler(102u, FadeInFadeOutUmbrella);
				smc.AddOneShotScriptEventHandler(103u, StartStopGlowEffect);

				// Removing before adding keeps the handler subscribed exactly once, even if a
				// previous posture for this sim left it attached.
				mActor.SimRoutingComponent.OnRouteActionsFinished -= OnSimRouteActionsFinished;
				mActor.SimRoutingComponent.OnRouteActionsFinished += OnSimRouteActionsFinished;

				mActor.SimRoutingComponent.SetAvoidanceFieldRangeScale(kAvoidanceIncreaseScaleWithUmbrella);
				mActor.SimRoutingComponent.SetAvoidanceFieldSmoothing(0f);
				mActor.SimRoutingComponent.SetAvoidanceFieldUseAdvancedAvoidance(true);

				mStartFxIfNeededAlarm = mActor.AddAlarmRepeating(kUmbrellaCheckForRainEffectFrequency, TimeUnit.Minutes, StartStopUmbrellaFxIfNeeded, "Start/Stop Umbrella Fx if needed", AlarmType.DeleteOnReset);
				mActor.ThoughtBalloonManager.KillBalloon(mActor.ThoughtBalloonManager.CurrentBalloon);
			}

			/// <summary>
			/// Runs when a route's actions finish and may put the umbrella away. That needs the sim
			/// still in a holding posture with no exit reason, and either a head interaction that
			/// is neither GoHere nor social, or a head or transition interaction marked to pop the
			/// posture. The umbrella is then put away if the head has no posture preconditions, if
			/// either interaction is marked, or if the preconditions check neither CarryingObject
			/// nor HoldingUmbrella.
			/// </summary>
			public void OnSimRouteActionsFinished(GameObject routingObject, bool routeSuccess)
			{
				InteractionInstance interactionInstance = mActor.InteractionQueue.GetHeadInteraction();
				InteractionInstance transitioningInteractionInstance = mActor.InteractionQueue.TransitionInteraction;
				bool holdingUmbrellaPosture = mActor.Posture.Satisfies(CommodityKind.HoldingUmbrella, null);
				if (holdingUmbrellaPosture)
				{
					HoldingUmbrella preUmbrellaPosture = SearchForHoldingUmbrellaPosture(mActor);
					bool headInteractionIsGoHere = interactionInstance is Terrain.GoHere;
					bool headInteractionIsSocial = interactionInstance is Socializing.SocialInteraction;

					bool headSaysPopCane = interactionInstance is IPopCaneAndUmbrellaPostureOnInteractionRouteEnd; 
					bool transitionSaysPopCane = transitioningInteractionInstance is IPopCaneAndUmbrellaPostureOnInteractionRouteEnd;
					if ((preUmbrellaPosture != null && interactionInstance != null &&
						!headInteractionIsGoHere && !headInteractionIsSocial) || headSaysPopCane || transitionSaysPopCane)
					{
						if (!mActor.HasExitReason())
						{
							if (interactionInstance.PosturePreconditions == null)
							{
								preUmbrellaPosture.StopHoldingUmbrella();
							}
							else
							{
								if ((headSaysPopCane || transitionSaysPopCane || (!interactionInstance.PosturePreconditions.ContainsCheck(CommodityKind.CarryingObject)) && (!interactionInstance.PosturePreconditions.ContainsCheck(CommodityKind.HoldingUmbrella))))
								{
									preUmbrellaPosture.StopHoldingUmbrella();
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Event 104, hooked only by the routing exit, defers popping the posture to a one-shot
			/// function on the object; any other event, here 102, fades in the object that
			/// StartHoldingUmbrella left at zero opacity.
			/// </summary>
			private void FadeInFadeOutUmbrella(StateMachineClient smc, IEvent evt)
			{
				if (evt.EventId == 104u)
				{
					mUmbrella.StartOneShotFunction(SetToPreviousPostureAndReparentPlumbob, GameObject.OneShotFunctionDisposeFlag.OnReset);
				}
				else
				{
					mUmbrella.FadeIn();
				}
			}

			/// <summary>
			/// 103 starts the glow only with the upgrade and lights on, 105 stops it softly without
			/// sound, and 1005 plays the close sound on its own. These handlers are one-shot, so
			/// StopHoldingUmbrella hooks 105 and 1005 again before exiting.
			/// </summary>
			private void StartStopGlowEffect(StateMachineClient smc, IEvent evt)
			{
				switch (evt.EventId)
				{
					case 103:
						if (mUmbrella.UpgradableComponent.Glow && mUmbrella.mLightsOn)
						{
							mUmbrella.StartGlowVfx(mUmbrella.mCurrentGlowColor);
						}
						break;
					case 105:
						mUmbrella.StopGlowVfx(true, false);
						break;
					case 1005:
						{
							mUmbrella.PlayGlowCloseSound();
							break;
						}
					default:
						break;
				}
			}

			/// <summary>
			/// Alarm callback: drips play only when seasons are enabled, it is raining and the sim
			/// is not sheltered; any other case stops them.
			/// </summary>
			private void StartStopUmbrellaFxIfNeeded()
			{
				if (SeasonsManager.Enabled && SeasonsManager.CurrentWeather == Weather.Rain && !SeasonsManager.IsShelteredFromPrecipitation(mActor))
				{
					StartDripFx();
				}
				else
				{
					StopDripFx();
				}
			}

			/// <summary>
			/// Created once per posture; a broken umbrella appends "broken", so a broken
			/// non-parasol uses "ep8umbrelladripsbroken".
			/// </summary>
			public void StartDripFx()
			{
				if (mDripEffect == null)
				{
					string path = (mUmbrella.IsParasol) ? "ep8ParasolDrips" : "ep8umbrelladrips";

					if (mUmbrella.Repairable.Broken)
					{
						path += "broken";
					}

					mDripEffect = VisualEffect.Create(path);
					mDripEffect.ParentTo(mUmbrella, kEffectSlot);
					mDripEffect.Start();
				}
			}

			public void StopDripFx()
			{
				if (mDripEffect != null)
				{
					mDripEffect.Stop();
					mDripEffect.Dispose();
					mDripEffect = null;
				}
			}

			/// <summary>
			/// Player sims update breakage first, so the geometry state reflects a fresh break. The
			/// object is placed at the sim and unhidden but fully transparent until event 102 fades
			/// it in. The posture is constructed, and its handlers registered, before HoldUmbrella
			/// is requested. Clearing UseUmbrellaNextChancePossible consumes the forced-use flag,
			/// and the result confirms that the sim now holds this umbrella.
			/// </summary>
			public static bool StartHoldingUmbrella(Sim sim, Umbrella umbrella)
			{
				if (!sim.IsNPC)
				{
					umbrella.Repairable.UpdateBreakage(sim);
				}
				umbrella.SetGeometryState(umbrella.Repairable.Broken ? "Broken" : "Normal");
				umbrella.SetPosition(sim.Position);
				umbrella.SetForward(sim.ForwardVector);
				umbrella.AddToWorld();
				umbrella.SetHiddenFlags(HiddenFlags.None);
				umbrella.SetOpacity(0f, 0f);
				StateMachineClient smc = StateMachineClient.Acquire(sim, "Umbrella");
				smc.SetActor("x", sim);
				smc.SetActor("umbrella", umbrella);
				smc.EnterState("x", "Enter");
				sim.Posture = new HoldingUmbrella(sim, umbrella, smc);
				if (!sim.IsNPC)
				{
					Sims3.Gameplay.Core.PlumbBob.Reparent();
				}
				smc.RequestState("x", "HoldUmbrella");
				sim.UseUmbrellaNextChancePossible = false;
				sim.SimRoutingComponent.ForceUpdateDynamicFootprint();

				return sim.Posture.Satisfies(CommodityKind.HoldingUmbrella, umbrella);
			}

			public void StopHoldingUmbrella()
			{
				StopHoldingUmbrella(overlay: false);
			}

			public void StopHoldingUmbrella(bool overlay)
			{
				StopHoldingUmbrella(overlay, false);
			}

			/// <summary>
			/// If this posture is current it is popped normally. If other postures sit on top of
			/// it, the chain is walked, OnExitPosture is run directly, and this posture is unlinked
			/// from beneath them. Either way the plumb bob (player sims) and the dynamic footprint
			/// are refreshed.
			/// </summary>
			private void SetToPreviousPostureAndReparentPlumbob()
			{
				Posture posture = mActor.Posture;
				if (posture == this)
				{
					mActor.PopPosture();
				}
				else
				{
					while (posture.PreviousPosture != null)
					{
						if (posture.PreviousPosture == this)
						{
							OnExitPosture();
							posture.PreviousPosture = posture.PreviousPosture.PreviousPosture;
							break;
						}
						posture = posture.PreviousPosture;
					}
				}
				if (!mActor.IsNPC)
				{
					Sims3.Gameplay.Core.PlumbBob.Reparent();
				}
				if (mActor.SimRoutingComponent != null)
				{
					mActor.SimRoutingComponent.ForceUpdateDynamicFootprint();
				}
			}

			/// <summary>
			/// Only the first call acts. exitImmediately requests ExitImmediately and pops at once.
			/// overlay requests ExitWhileRouting and leaves the pop to event 104, so the sim can
			/// keep walking. Otherwise Exit is requested and the posture is popped straight after.
			/// </summary>
			public void StopHoldingUmbrella(bool overlay, bool exitImmediately)
			{
				if (mHasExitBeenCalled) return;

				mHasExitBeenCalled = true;

				StopDripFx();

				CurrentStateMachine.AddOneShotScriptEventHandler(105u, StartStopGlowEffect);

				// The close-sound event is hooked only when a glow effect is actually showing.
				if (mUmbrella.HasGlowEffect())
				{
					CurrentStateMachine.AddOneShotScriptEventHandler(1005u, StartStopGlowEffect);
				}
				if (exitImmediately)
				{
					CurrentStateMachine.RequestState(false, "x", "ExitImmediately");
					SetToPreviousPostureAndReparentPlumbob();
				}
				else
				{
					if (overlay)
					{
						CurrentStateMachine.AddOneShotScriptEventHandler(104u, FadeInFadeOutUmbrella);
						CurrentStateMachine.RequestState(false, "x", "ExitWhileRouting");
					}
					else
					{
						CurrentStateMachine.RequestState("x", "Exit");
						SetToPreviousPostureAndReparentPlumbob();
					}
				}
			}

			/// <summary>
			/// If exit was never started and the caller can yield, the normal animated stop runs
			/// first. The rest then undoes everything the constructor and StartHoldingUmbrella set
			/// up: alarm, drips, shadow, use list, glow, state machine, parenting, world placement,
			/// route handler and avoidance settings.
			/// </summary>
			public override void OnExitPosture()
			{
				if (Simulator.CheckYieldingContext(false) && !mHasExitBeenCalled)
				{
					StopHoldingUmbrella(false);
				}

				if (mStartFxIfNeededAlarm != AlarmHandle.kInvalidHandle)
				{
					mActor.RemoveAlarm(mStartFxIfNeededAlarm);
					mStartFxIfNeededAlarm = AlarmHandle.kInvalidHandle;
				}
				StopDripFx();
				Sims3.SimIFace.Objects.EnableDropShadow(mUmbrella.ObjectId, true);

				if (mUmbrella.IsActorUsingMe(mActor))
				{
					mUmbrella.RemoveFromUseList(mActor);
				}

				mUmbrella.StopGlowVfx(false, false);

				if (CurrentStateMachine != null)
				{
					CurrentStateMachine.RemoveAllEventHandlers();
					CurrentStateMachine.Dispose();
					CurrentStateMachine = null;
				}

				mUmbrella.UnParent();
				mUmbrella.ResetBindPoseWithRotation();

				mUmbrella.RemoveFromWorld();
				mUmbrella.SetPosition(Sims3.SimIFace.Vector3.OutOfWorld);
				// Cleared before SetToGroundPose, which skips any object still marked as held.
				mUmbrella.mIsBeingHeld = false;
				mUmbrella.SetToGroundPose();

				if (mActor.SimRoutingComponent != null)
				{
					mActor.SimRoutingComponent.OnRouteActionsFinished -= OnSimRouteActionsFinished;
					mActor.SimRoutingComponent.SetAvoidanceFieldRangeScale(1f);
					mActor.SimRoutingComponent.SetAvoidanceFieldSmoothing(0f);
					mActor.SimRoutingComponent.SetAvoidanceFieldUseAdvancedAvoidance(false);
				}

				if (mActor.ThoughtBalloonManager != null)
				{
					mActor.ThoughtBalloonManager.KillBalloon(mActor.ThoughtBalloonManager.CurrentBalloon);
				}

				base.OnExitPosture();
			}

			/// <summary>
			/// For interactions targeting the sim itself that do not require this posture, the
			/// transition is StopUsingUmbrella, unless the interaction is marked to route from
			/// inventory or self without carrying. A null precondition set for any other target
			/// needs no transition.
			/// </summary>
			public override InteractionInstance GetTransition(InteractionInstance interaction)
			{
				if (interaction.Target == mActor && !(interaction is IRouteFromInventoryOrSelfWithoutCarrying))
				{
					if (interaction.PosturePreconditions == null || !interaction.PosturePreconditions.ContainsPosture(CommodityKind.HoldingUmbrella))
					{
						return GetStandingTransition();
					}
				}

				if (interaction.PosturePreconditions == null)
				{
					return null;
				}

				return FindTransitionInteraction(interaction, CommodityKind.None);
			}

			protected override void PopulateInteractions()
			{
			}

			public override IGameObject Container
			{
				get { return mUmbrella; }
			}

			public override string Name
			{
				get { return Umbrella.LocalizeString(mActor.IsFemale, mUmbrella.IsParasol ? "HoldingParasolPosture" : "HoldingUmbrellaPosture", new object[0]); }
			}

			public override bool PerformIdleLogic
			{
				get
				{
					return true;
				}
			}

			public override bool Implicit
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Counts as Standing and TargetInInventory for any target, as IsTarget only for this
			/// umbrella, and as HoldingUmbrella or CarryingObject for a null target or this
			/// umbrella. Callers pass null to ask whether any umbrella is held.
			/// </summary>
			public override float Satisfaction(CommodityKind condition, IGameObject target)
			{
				switch (condition)
				{
					case CommodityKind.Standing:
						return 1f;
					case CommodityKind.TargetInInventory:
						return 1f;
					case CommodityKind.IsTarget:
						if (target == mUmbrella)
						{
							return 1f;
						}
						break;
					case CommodityKind.HoldingUmbrella:
						if (target == null || target == mUmbrella)
						{
							return 1f;
						}
						break;
					case CommodityKind.CarryingObject:
						if (target == null || target == mUmbrella)
						{
							return 1f;
						}
						break;
				}

				return 0f;
			}

			/// <summary>
			/// Runs the base idle, then uses the sim's standing idle for the actual animation.
			/// </summary>
			public override BridgeOrigin Idle()
			{
				base.Idle();
				return mActor.Standing.Idle();
			}

			/// <summary>
			/// Leaving this posture toward standing is done by a StopUsingUmbrella interaction at
			/// the actor's inherited priority.
			/// </summary>
			public override InteractionInstance GetStandingTransition()
			{
				return Umbrella.StopUsingUmbrella.Singleton.CreateInstance(mUmbrella, mActor, mActor.InheritedPriority(), true, false);
			}

			/// <summary>
			/// A query with no options and no required check is always satisfied; anything else
			/// goes to the base rule.
			/// </summary>
			public override bool Satisfies(PreconditionOptions options, IGameObject target, CommodityKind requiredCheck)
			{
				if (options == null && requiredCheck == CommodityKind.None)
				{
					return true;
				}
				return base.Satisfies(options, target, requiredCheck);
			}

			public override ScriptPosture GetSacsPostureParameter()
			{
				return ScriptPosture.None;
			}

			public override void Shoo(bool yield, List<Sim> shooedSims)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			/// <summary>
			/// Marks exit as begun so no later stop request replays the exit, and returns null so
			/// no posture is kept after the reset.
			/// </summary>
			public override Posture OnReset(IGameObject objectBeingReset)
			{
				if (!mHasExitBeenCalled)
				{
					mHasExitBeenCalled = true;
				}

				return null;
			}

			/// <summary>
			/// Reaction overlays are refused, while socials and routing stay allowed; the pull-out
			/// and put-away route actions rely on routing in this posture.
			/// </summary>
			public override bool AllowsReactionOverlay()
			{
				return false;
			}

			public override bool AllowsNormalSocials()
			{
				return true;
			}

			public override bool AllowsRouting()
			{
				return true;
			}

			/// <summary>
			/// Both overrides make the system call ParentHeadlineFx and ParentPlumbBob below
			/// instead of using the default slots.
			/// </summary>
			public override bool OverrideFxSlots
			{
				get
				{
					return true;
				}
			}

			public override bool OverridePlumbBob
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Raises headline effects by 0.5 on the y axis relative to their usual slot on the
			/// sim.
			/// </summary>
			public override void ParentHeadlineFx(VisualEffect effect, Slot normalSlot)
			{
				SimIFace.Vector3 offset = new SimIFace.Vector3(0f, 0.5f, 0f);
				effect.ParentTo(mActor, normalSlot, ref offset);
			}

			/// <summary>
			/// Adds 0.5 on y to the given offset, so an offset of (0, 0.3, 0) becomes (0, 0.8, 0),
			/// and reports whether the attach succeeded.
			/// </summary>
			public override bool ParentPlumbBob(Sims3.Gameplay.Core.PlumbBob plumbBob, Slot originalSlot, SimIFace.Vector3 originalOffset)
			{
				SimIFace.Vector3 heightOffset = new SimIFace.Vector3(0f, 0.5f, 0f);
				SimIFace.Vector3 plumbBobHeightOffset = originalOffset + heightOffset;

				TransformParentingReturnCode code = Slots.AttachToSlot(plumbBob.ObjectId, mActor.ObjectId, (uint)originalSlot, false, ref plumbBobHeightOffset, ref plumbBobHeightOffset, 0f);
				return Slots.IsSuccess(code);
			}
		} // End of HoldingUmbrella
		#endregion

		/// <summary>
		/// The held flag is cleared after the base reset so that SetToGroundPose, which skips held
		/// objects, restores the ground geometry.
		/// </summary>
		protected override void DoReset(ResetInformation resetInformation)
		{
			base.DoReset(resetInformation);
			mIsBeingHeld = false;
			SetToGroundPose();
		}

		/// <summary>
		/// Leaves held objects alone; otherwise it picks "BrokenGround" only when a repairable
		/// component exists and is broken, else "NormalGround".
		/// </summary>
		private void SetToGroundPose()
		{
			if (!BeingHeld)
			{
				if (Repairable != null && Repairable.Broken)
				{
					SetGeometryState("BrokenGround");
				}
				else
				{
					SetGeometryState("NormalGround");
				}
			}
		}

		#region Holding Umbrella Posture ( Actions )
		/// <summary>
		/// Route action that pulls out an umbrella when the sim is not already holding one.
		/// </summary>
		public class PullOutUmbrellaRouteAction : FollowRouteAction
		{
			private readonly Sim mRoutingSim;
			private readonly Route mOriginalRoute;

			public override GameObject RoutingObject
			{
				get { return mRoutingSim; }
			}

			private PullOutUmbrellaRouteAction()
			{ }

			public PullOutUmbrellaRouteAction(Sim routingSim, Route r)
			{
				mRoutingSim = routingSim;
				mOriginalRoute = r;
			}

			/// <summary>
			/// An exit reason in the route's interrupt mask ends the route as cancelled. If no
			/// holding posture exists, the umbrella from GetOrCreateAnyUmbrellaForSim, if any, is
			/// taken out and the walk continues. The finally block re-allows pushing on every path,
			/// including the early termination.
			/// </summary>
			public override ActionResult PerformAction()
			{
				try
				{
					if (mRoutingSim.HasExitReason((ExitReason)mOriginalRoute.ExitReasonsInterrupt))
					{
						AddFailureExplanation(FailureExplanation.CancelledByScript);
						return ActionResult.Terminate;
					}

					Umbrella umbrella;
					HoldingUmbrella holdingUmbrella = SearchForHoldingUmbrellaPosture(mRoutingSim);
					if (holdingUmbrella == null)
					{
						umbrella = GetOrCreateAnyUmbrellaForSim(mRoutingSim);
						if (umbrella != null)
						{
							HoldingUmbrella.StartHoldingUmbrella(mRoutingSim, umbrella);
						}
					}
					mRoutingSim.SimRoutingComponent.ClearPush();

					return ActionResult.ContinueAndFollowPath;
				}
				finally
				{
					mRoutingSim.SimRoutingComponent.DisallowBeingPushed = false;
				}
			}

			public override FollowRouteAction Clone()
			{
				return new PullOutUmbrellaRouteAction(mRoutingSim, mRoute);
			}
		}

		/// <summary>
		/// Route action that stops the holding posture mid-route and lets the route continue; the
		/// route passed to the constructor is not kept.
		/// </summary>
		public class PutAwayUmbrellaRouteAction : RouteAction
		{
			private readonly Sim mRoutingSim = null;

			public override GameObject RoutingObject
			{
				get { return mRoutingSim; }
			}

			private PutAwayUmbrellaRouteAction()
			{ }

			public PutAwayUmbrellaRouteAction(Sim routingSim, Route r)
			{
				mRoutingSim = routingSim;
			}

			/// <summary>
			/// Within a yielding context, the sim idles first when running on its own task, then
			/// stops holding directly. Otherwise the stop is scheduled as a one-shot task on the
			/// umbrella. Pushing is re-allowed on every path.
			/// </summary>
			public override ActionResult PerformAction()
			{
				try
				{
					Umbrella umbrella = null;
					HoldingUmbrella holdingUmbrella = SearchForHoldingUmbrellaPosture(mRoutingSim);
					if (holdingUmbrella != null && holdingUmbrella.Container != null)
					{
						umbrella = holdingUmbrella.Container as Umbrella;
						if (Simulator.CheckYieldingContext(false))
						{
							if (Simulator.CurrentTask == mRoutingSim.ObjectId)
							{
								mRoutingSim.LoopIdle();
							}
							holdingUmbrella.StopHoldingUmbrella();
						}
						else
						{
							umbrella.StartOneShotFunctionTask(holdingUmbrella.StopHoldingUmbrella, GameObject.OneShotFunctionDisposeFlag.OnReset);
						}
					}
					return ActionResult.ContinueAndFollowPath;
				}
				finally
				{
					mRoutingSim.SimRoutingComponent.DisallowBeingPushed = false;
				}
			}
		}
		#endregion Holding Umbrella Posture ( Actions )

		#region Normal Posture Helpers
		/// <summary>
		/// Protection needs a repairable component that is not broken.
		/// </summary>
		public bool CanProtectFromTheWeather()
		{
			if (Repairable == null) return false;

			return !Repairable.Broken;
		}

		public bool CanProtectFromTemperature()
		{
			if (Repairable == null) return false;
			return !Repairable.Broken;
		}

		/// <summary>
		/// While unbroken, a requested rise above the cap is replaced by the outdoor cooling rate.
		/// With the default cap of 35, current 40 and desired +2 returns
		/// -kTemperatureChangeRateOutdoors, while current 30 with +2, or any fall, is returned
		/// unchanged.
		/// </summary>
		public float GetSimTemperatureChange(Sim sim, float currentTemperature, float desiredChange)
		{
			if (!Repairable.Broken && desiredChange > 0f && currentTemperature > kTemperatureCapWhenUsingUmbrella)
			{
				return -SimTemperature.kTemperatureChangeRateOutdoors;
			}
			return desiredChange;
		}

		/// <summary>
		/// Toddlers and younger never qualify; otherwise at least one Umbrella-typed item must be
		/// in the inventory.
		/// </summary>
		public static bool HasAnyUmbrellaForUse(Sim sim)
		{
			if (sim.SimDescription.ToddlerOrBelow)
			{
				return false;
			}
			return sim.Inventory.ContainsType(typeof(Umbrella), 1);
		}

		/// <summary>
		/// Reading the tunings as percentages, the defaults of 10 and 50 give about one NPC in ten
		/// an item, half of them a parasol; a failed creation adds nothing.
		/// </summary>
		public static void PossiblyCreateUmbrellaForNpc(Sim sim)
		{
			if (sim.IsNPC && RandomUtil.RandomChance(kChanceNpcInventorySeedWithUmbrella))
			{
				Umbrella umbrella = GlobalFunctions.CreateObjectOutOfWorld((RandomUtil.RandomChance(kChanceGetParasolInsteadOfUmbrella) ? "Parasol" : "Umbrella"), ProductVersion.EP8) as Umbrella;
				if (umbrella != null)
				{
					sim.TryAddObjectToInventory(umbrella);
				}
			}
		}

		/// <summary>
		/// Gets an umbrella from sim's inventory, preferring to get the last one they were using. If that's gone, it will intelligenlty pick parasol or umbrella depending on season/time.
		/// </summary>
		/// <param name="sim"></param>
		/// <returns></returns>
		public static Umbrella GetOrCreateAnyUmbrellaForSim(Sim sim)
		{
			// Nothing is created here: the result is the last active umbrella if it is still in
			// the inventory, otherwise a random pick, or null when the inventory has none.
			Umbrella umbrella = GetLastActiveUmbrellaForSim(sim);
			if (umbrella == null)
			{
				bool sunny = false;
				if (SeasonsManager.Enabled)
				{
					Weather currentSeasonalWeather = SeasonsManager.CurrentWeather;
					if (currentSeasonalWeather == Weather.Sunny && !SimClock.IsNightTime())
					{
						sunny = true;
					}
				}
				List<Umbrella> umbrellas = sim.Inventory.FindAll<Umbrella>(true);
				int count = umbrellas.Count;
				if (count >= 1)
				{
					// Weight 1 marks items that suit the weather: parasols on a sunny day,
					// umbrellas otherwise. On a sunny day with [Umbrella, Parasol] the weights are
					// [0, 1], so the parasol is chosen. If nothing matches, all weights are 0 and
					// a uniform pick from the full list is used instead.
					List<float> weightList = new List<float>(count);
					bool shouldPickFromFullList = true;
					foreach (Umbrella iterUmbrella in umbrellas)
					{
						if (iterUmbrella.IsParasol != sunny)
						{
							weightList.Add(0);
						}
						else
						{
							weightList.Add(1);
							shouldPickFromFullList = false;
						}
					}
					if (shouldPickFromFullList)
					{
						umbrella = RandomUtil.GetRandomObjectFromList(umbrellas);
					}
					else
					{
						umbrella = RandomUtil.GetWeightedRandomObjectFromList(weightList, umbrellas);
					}
				}
			}

			return umbrella;
		}

		/// <summary>
		/// Returns InvalidObjectGuid when the sim has no entry in the map.
		/// </summary>
		private static ObjectGuid GetLastActiveUmbrellaIdForSim(Sim sim)
		{
			ObjectGuid ret;
			if (Lazy.TryGetValue<PairedListDictionary<ulong, ObjectGuid>, ulong, ObjectGuid>(mSimToUmbrellaMapping, sim.SimDescription.SimDescriptionId, out ret))
			{
				return ret;
			}
			return ObjectGuid.InvalidObjectGuid;
		}

		/// <summary>
		/// The remembered id counts only if it still names a live Umbrella in this sim's inventory;
		/// one that was sold or moved elsewhere yields null.
		/// </summary>
		private static Umbrella GetLastActiveUmbrellaForSim(Sim sim)
		{
			ObjectGuid umbrellaId = GetLastActiveUmbrellaIdForSim(sim);
			if (umbrellaId.IsValid && Sims3.SimIFace.Objects.IsValid(umbrellaId))
			{
				Umbrella umbrella = umbrellaId.ObjectFromId<Umbrella>();
				if (umbrella != null)
				{
					if (sim.Inventory.Contains(umbrella))
					{
						return umbrella;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A null umbrella removes the sim's entry. The map field is passed by ref so the Lazy
		/// helpers can assign it.
		/// </summary>
		public static void SetLastActiveUmbrellaForSim(Sim sim, Umbrella umbrella)
		{
			if (umbrella == null)
			{
				Lazy.RemoveKey<PairedListDictionary<ulong, ObjectGuid>, ulong, ObjectGuid>(ref mSimToUmbrellaMapping, sim.SimDescription.SimDescriptionId);
			}
			else
			{
				Lazy.Set<PairedListDictionary<ulong, ObjectGuid>, ulong, ObjectGuid>(ref mSimToUmbrellaMapping, sim.SimDescription.SimDescriptionId, umbrella.ObjectId);
			}
		}

		/// <summary>
		/// Checks for movement on slippery surfaces, etc. Wading lets our walk style stay the same (it's not slippery, we'll get our umbrella out just as we wade into the water at the beach).
		/// </summary>
		/// <param name="walkStyle"></param>
		/// <returns></returns>
		private static bool IsAdjustedWalkStyleValidForUmbrella(Sim.WalkStyle walkStyle)
		{
			// Walk styles on fire, swimming, skating and cautious pond walking rule out an
			// umbrella; wading and every other style allow it.
			switch (walkStyle)
			{
				case Sim.WalkStyle.OnFire:
				case Sim.WalkStyle.SwimInPool:
				case Sim.WalkStyle.IceSkate:
				case Sim.WalkStyle.IceSkateSlow:
				case Sim.WalkStyle.IceSkateSlowPostStumble:
				case Sim.WalkStyle.IceSkateSlowPostStumble2:
				case Sim.WalkStyle.IceSkateBackward:
				case Sim.WalkStyle.RollerSkate:
				case Sim.WalkStyle.RollerSkateSlow:
				case Sim.WalkStyle.RollerSkateSlowPostStumble:
				case Sim.WalkStyle.RollerSkateSlowPostStumble2:
				case Sim.WalkStyle.RollerSkateBackward:
				case Sim.WalkStyle.CautiousWalkPond:
				case Sim.WalkStyle.CautiousWalkPondPostStumble:
					return false;
				case Sim.WalkStyle.Wade:
				default:
					return true;
			}
		}

		/// <summary>
		/// Applies only to a non-pet older than a toddler whose holding posture is not already
		/// exiting. Indoors always puts it away. Outdoors, only the LocalIndoors,
		/// LocalIndoorsRouteOffLot and RouteToVehicle path types keep it, unless the walk style
		/// rules it out. For example, an outdoor LocalIndoors path while ice skating returns true,
		/// and one while wading returns false.
		/// </summary>
		public static bool ShouldPutAwayUmbrella(Sim sim, PathType pathType, Sim.WalkStyle walkStyle)
		{
			if (sim.IsPet || sim.SimDescription.ToddlerOrBelow)
			{
				return false;
			}
			if (sim.Posture.Satisfies(CommodityKind.HoldingUmbrella, null))
			{
				HoldingUmbrella holdingUmbrellaPosture = SearchForHoldingUmbrellaPosture(sim);
				if (holdingUmbrellaPosture != null && !holdingUmbrellaPosture.IsExitingWhileRouting)
				{
					if (!sim.IsOutside)
					{
						return true;
					}
					switch (pathType)
					{
						case PathType.LocalIndoors:
						case PathType.LocalIndoorsRouteOffLot:
						case PathType.RouteToVehicle:
							if (!IsAdjustedWalkStyleValidForUmbrella(walkStyle))
							{
								return true;
							}
							break;
						default:
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Each early return is a veto. A sim passing them all starts using one when forced by
		/// UseUmbrellaNextChancePossible or when the weather and trait roll succeeds.
		/// </summary>
		public static bool ShouldStartUsingUmbrella(Sim sim, Sim.WalkStyle walkStyle)
		{
			SimDescription simDescription = sim.SimDescription;
			if (sim.IsPet || simDescription.ToddlerOrBelow)
			{
				return false;
			}
			if (sim.Posture.Satisfies(CommodityKind.HoldingUmbrella, null))
			{
				return false;
			}
			if (!sim.Posture.Satisfies(CommodityKind.Standing, sim))
			{
				return false;
			}
			if (!sim.IsOutside)
			{
				return false;
			}
			if (sim.IsGhostOrHasGhostBuff)
			{
				return false;
			}
			if (simDescription.IsMermaid)
			{
				return false;
			}
			if (!IsAdjustedWalkStyleValidForUmbrella(walkStyle))
			{
				return false;
			}
			if (!HasAnyUmbrellaForUse(sim))
			{
				return false;
			}
			IInteractionPreventsRoutingWithUmbrellaSometimes interactionPreventsUmbrella = sim.CurrentInteraction as IInteractionPreventsRoutingWithUmbrellaSometimes;
			if (interactionPreventsUmbrella != null && !interactionPreventsUmbrella.CanStartUsingUmbrella())
			{
				return false;
			}
			if (World.IsPosInsideGreenhouse(sim.Position))
			{
				return false;
			}
			return sim.UseUmbrellaNextChancePossible || ChanceUseUmbrellaBasedOnWeatherAndTraits(sim);
		}

		/// <summary>
		/// With seasons off, it never chooses to. On a sunny day, vampires always do; other sims
		/// need the temperature above the threshold or, for females, a lucky roll, and then only
		/// when a Parasol is in the inventory. Rain and snow choose it for non-mermaids, and any
		/// other weather does not. A listed trait then vetoes the result half the time at the
		/// default tuning.
		/// </summary>
		private static bool ChanceUseUmbrellaBasedOnWeatherAndTraits(Sim sim)
		{
			if (!SeasonsManager.Enabled)
			{
				return false;
			}
			SimDescription simDescription = sim.SimDescription;

			bool isVampire = simDescription.IsVampire;
			bool useUmbrella = false;
			Weather currentWeather = SeasonsManager.CurrentWeather;
			switch (currentWeather)
			{
				case Weather.Sunny:
					if (!SimClock.IsNightTime())
					{
						if (isVampire)
						{
							useUmbrella = true;
						}
						else
						{
							if (SeasonsManager.Temperature > kTemperatureThresholdToUseUmbrella ||
								(sim.IsFemale && RandomUtil.RandomChance(kChanceFemaleUseUmbrellaEvenIfTempNotHigh)))
							{
								useUmbrella = sim.Inventory.ContainsType(typeof(Parasol), 1);
							}
						}
					}
					break;
				case Weather.Rain:
				case Weather.Snow:
					useUmbrella = !simDescription.IsMermaid;
					break;
			}
			if (sim.TraitManager.HasAnyElement(kTraitsLessLikelyToUseUmbrella))
			{
				if (RandomUtil.RandomChance(kChanceSpecialTraitsNotUseUmbrella))
				{
					useUmbrella = false;
				}
			}

			return useUmbrella;
		}

		/// <summary>
		/// Walks from the current posture down through PreviousPosture and returns the first
		/// holding posture, since carrying or other postures may sit on top of it; returns null if
		/// none is found.
		/// </summary>
		public static HoldingUmbrella SearchForHoldingUmbrellaPosture(Sim sim)
		{
			Posture posture = sim.Posture;
			HoldingUmbrella umbrellaPosture = null;
			while (posture != null)
			{
				umbrellaPosture = posture as HoldingUmbrella;
				if (umbrellaPosture != null)
				{
					break;
				}
				posture = posture.PreviousPosture;
			}
			return umbrellaPosture;
		}

		/// <summary>
		/// Pets and toddlers are skipped; otherwise the first holding posture found is stopped,
		/// using the routing exit when overlay is set.
		/// </summary>
		public static void PopUmbrellaPostureIfNecessary(Sim sim, bool overlay)
		{
			if (sim.IsPet || sim.SimDescription.ToddlerOrBelow)
			{
				return;
			}
			HoldingUmbrella holdingUmbrellaPosture = SearchForHoldingUmbrellaPosture(sim);
			if (holdingUmbrellaPosture != null)
			{
				holdingUmbrellaPosture.StopHoldingUmbrella(overlay);
			}
		}

		/// <summary>
		/// Pet pairs keep their distance. If either sim holds an umbrella: two humans get 1.25 when
		/// both hold and 1 otherwise; a horse actor, or else a horse target, gets 1.25 as a child
		/// and 1.8 otherwise; other pairings keep the original. The larger of the adjusted and
		/// original values is returned, so an original of 1.5 stays 1.5.
		/// </summary>
		public static float IncreaseSocialDistanceIfHoldingUmbrellas(Sim actor, Sim target, float originalSocialDistance)
		{
			if (actor.IsPet && target.IsPet)
			{
				return originalSocialDistance;
			}
			bool isActorUsingAnUmbrella = actor.Posture.Satisfies(CommodityKind.HoldingUmbrella, null);
			bool isTargetUsingAnUmbrella = target.Posture.Satisfies(CommodityKind.HoldingUmbrella, null);
			float umbrellaAdjustedSocialDistance = originalSocialDistance;

			if (isActorUsingAnUmbrella || isTargetUsingAnUmbrella)
			{
				bool actorIsChild = actor.SimDescription.Child;
				bool targetIsChild = target.SimDescription.Child;

				if (actor.IsHuman && target.IsHuman)
				{
					bool bothHoldingUmbrellas = isActorUsingAnUmbrella && isTargetUsingAnUmbrella;
					umbrellaAdjustedSocialDistance = (bothHoldingUmbrellas ? 1.25f : 1F);
				}
				else if (actor.IsHorse)
				{
					umbrellaAdjustedSocialDistance = (actorIsChild ? 1.25f : 1.8f);
				}
				else if (target.IsHorse)
				{
					umbrellaAdjustedSocialDistance = (targetIsChild ? 1.25f : 1.8f);
				}
			}

			//need to make sure this doesn't now allow a sim to stand closer than they did before (i.e. toddlers)
			if (umbrellaAdjustedSocialDistance > originalSocialDistance)
			{
				return umbrellaAdjustedSocialDistance;
			}
			else
			{
				return originalSocialDistance;
			}
		}
		#endregion Normal Posture Helpers
	}
}
