/*
 * Implements the fairy occult state for a sim. It adds and removes the hidden trait, the
 * FairyMagic skill, the AuraPower motive, the moonlight buffs, alarms and a moonrise listener, and
 * draws wing effects chosen by age, wing type and wing color. OnAddition stores the owning sim and
 * runs SetupInstantiatedSim, which ends in GrantWings. The wing, hovering-fairy and true-form
 * methods share the mWings, mVfxHoveringFairies, mVfxTrueFairyForm and mTrueFairyForm handles, so
 * each call disposes or reuses what the previous one left. Nested interaction classes call these
 * methods to swap a fairy's human model for its true-form prop and to change its wings or auras.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using CommodityTypes = Sims3.Gameplay.Socializing.CommodityTypes;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.UI.ObjectPicker;
using BuffNames = Sims3.Gameplay.ActorSystems.BuffNames;
using SimDescription = Sims3.Gameplay.CAS.SimDescription;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Per-sim occult object. Its state is the owning sim, the live visual effects, the true-form
	/// prop, several alarms and a listener; the static wing tables are shared by every instance.
	/// </summary>
	public class OccultFairy : OccultBaseClass
	{
		/// <summary>
		/// Picks the row of the wing tables: Static, Slow and Fast map to rows 0, 1 and 2 of each
		/// three-row table. MaxSpeed is only a bound, and GetWingFXName replaces any value at or
		/// above it with Fast.
		/// </summary>
		public enum WingVelocity
		{
			Static,
			Slow,
			Fast,
			MaxSpeed
		}

		/// <summary>
		/// Localization key for the aura submenu label returned by ProjectAura and StopAura from
		/// GetPath.
		/// </summary>
		private static readonly string sSocializationAuraPath;

		/// <summary>
		/// Localization key for the wings submenu label used by PickNewWings and SetWingColor.
		/// </summary>
		private static readonly string sSocializationWingPath;

		/// <summary>
		/// Prefix for every string this class localizes. The outer LocalizeString adds ":" and the
		/// nested classes add "/Wing:", "/ProjectAura:" or "/StopAura:" before the entry name.
		/// </summary>
		private static readonly string sLocalizationKey;

		/// <summary>
		/// None of the tunables declared here has a field initializer; the static constructor sets
		/// their default values.
		/// </summary>
		[Tunable]
		[TunableComment("Description:  Traits that will make the Request for gift a demand.")]
		public static TraitNames[] kTraitsToDemandAGift;

		[TunableComment("Description:  Weights for what kind of gift is bestowed by the fairy when it is a request. FlightFelicty, GoldenToad, InnerBeauty")]
		[Tunable]
		public static float[] kRequestGiftWeights;

		[TunableComment("Description:  Weights for what kind of gift is bestowed by the fairy when it is a demand. InnerBeauty, GoldenToad")]
		[Tunable]
		public static float[] kDemandGiftWeights;

		[TunableComment("Range 0.0 - 1.0 Description:  Chance that a gift will be bestowed when it is demanded.")]
		[Tunable]
		public static float kChanceThatADemandWillBeBestowed;

		/// <summary>
		/// Timeout passed to Actor.WaitForExitReason by the frolic, bite and pester interactions; 3
		/// by default. The wait ends sooner if an animation event adds ExitReason.Finished.
		/// </summary>
		[TunableComment("Time in Sim minutes to hold for the visibility animation callback - DO NOT TUNE UNLESS YOU ARE AN ANIMATOR")]
		[Tunable]
		public static float kExitAnimationHoldTime;

		/// <summary>
		/// Period of the repeating alarm set by AddHoveringFairies; 30 by default. On each tick
		/// HoveringFairiesAlarm hard-stops the effect and starts it again.
		/// </summary>
		[Tunable]
		[TunableComment("Time in Sim minutes for hovering fairies to reappear")]
		public static float kHoveringFairiesInterval;

		/// <summary>
		/// Period, in minutes, of the repeating tutorial alarm set by SetupSimHandlers. The alarm
		/// repeats until FairyAbilitiesTutorialCallback sees that the lesson has been triggered; 20
		/// by default.
		/// </summary>
		[TunableComment("Range: 20-XXX. Description: Time that should pass before the Fairy Abilities tutorial should fire after a Fairy Sim is created in CAS.")]
		[Tunable]
		public static int kFairyAbilitiesTutorialDelay;

		/// <summary>
		/// The three aura thresholds are passed to ProjectAura definitions in
		/// ProjectAura.Definition.AddInteractions. Defaults are 3 for Creative, 4 for the Mind aura
		/// and 5 for Soothe, and each Test compares them with the actor's FairyMagic level.
		/// </summary>
		[TunableComment("Minimum level of fairy skill required for Creative Aura")]
		[Tunable]
		public static int kFairySkillLevelRequiredCreative;

		[TunableComment("Minimum level of fairy skill required for Body and Mind Aura")]
		[Tunable]
		public static int kFairySkillLevelRequiredBodyMind;

		[TunableComment("Minimum level of fairy skill required for Soothing Aura")]
		[Tunable]
		public static int kFairySkillLevelRequiredSoothing;

		[Tunable]
		[TunableComment("Range: float; Description:  The number of skill points a fairy earns per hour while projecting auras.")]
		public static float kFairySkillGainRateFromAuras;

		/// <summary>
		/// Read by AdjustAuraPowerMultiplier. Its default of 0 makes interactions run by a sim with
		/// the FairyQueen trait update AuraPower by a factor of 0, so those interactions drain no
		/// power.
		/// </summary>
		[Tunable]
		[TunableComment("Range: 0 - XX; Description:  The relative amount of fairy power a King/Queen of the Fae will use for skills compared to a normal fairy.  1.0 is the same as normal fairies, 0.0 drains no power.")]
		public static float kFairyPowerDrainScalerForQueen;

		/// <summary>
		/// Each of the twelve row arrays below holds six effect names, one per wing type.
		/// GetWingFXName indexes a row by (int)WingType, so the wing type values in use must fall
		/// between 0 and 5.
		/// </summary>
		private static string[] sStaticWings;

		private static string[] sSlowWings;

		private static string[] sFastWings;

		private static string[] sChildStaticWings;

		private static string[] sChildSlowWings;

		private static string[] sChildFastWings;

		private static string[] sStaticDarkWings;

		private static string[] sSlowDarkWings;

		private static string[] sFastDarkWings;

		private static string[] sChildDarkStaticWings;

		private static string[] sChildDarkSlowWings;

		private static string[] sChildDarkFastWings;

		/// <summary>
		/// Adult wing table with normal color: rows indexed by WingVelocity, columns by wing type.
		/// The child table serves children and toddlers, and the two dark tables are used when the
		/// wing color is in the subtractive range.
		/// </summary>
		private static string[][] mWingFX;

		private static string[][] mChildWingFX;

		private static string[][] mDarkWingFX;

		private static string[][] mChildDarkWingFX;

		/// <summary>
		/// Baby-only effects. GrantWings attaches them to the Head joint instead of Spine2 and does
		/// not use wing type or velocity.
		/// </summary>
		private static string mBabyFx;

		private static string mDarkBabyFx;

		/// <summary>
		/// Sim the effects and buffs are applied to. OnAddition and FixUpOccult set it from
		/// SimDescription.CreatedSim, so it stays null while the sim is not instantiated.
		/// RemoveMoonlightBuffs, GrantWings(string, Slot), the hovering-fairy methods and the
		/// true-form methods dereference it without a check, so they need it set.
		/// </summary>
		private Sim mOwningSim;

		/// <summary>
		/// Current wing effect, or null. StopWingEffect stops, disposes and clears it, and each
		/// GrantWings overload calls StopWingEffect before creating a replacement, so at most one
		/// wing effect is referenced at a time.
		/// </summary>
		private VisualEffect mWings;

		/// <summary>
		/// Flight effect that plays while the human model is hidden. AttachTrueFairyFormToAnimation
		/// creates it together with mTrueFairyForm, and CleanupFairyTrueFormFx disposes both.
		/// </summary>
		private VisualEffect mVfxTrueFairyForm;

		/// <summary>
		/// Extra effect shown only for sims with the FairyQueen trait. It is restarted by
		/// mHoveringFairiesAlarm and removed by RemoveHoveringFairies.
		/// </summary>
		private VisualEffect mVfxHoveringFairies;

		/// <summary>
		/// Prop object the flight effect is parented to during true-form animations. While this
		/// field and mVfxTrueFairyForm are both non-null, AttachTrueFairyFormToAnimation reuses
		/// them instead of creating new ones.
		/// </summary>
		private IGameObject mTrueFairyForm;

		private int mSimsTricked;

		private int mObjectsBoobyTrapped;

		private int mGiftsBestowed;

		private int mBloomingsPerformed;

		/// <summary>
		/// AlarmHandle.kInvalidHandle marks "no alarm scheduled". RemoveHoveringFairies and
		/// FairyAbilitiesTutorialCallback reset their handles to it after removing the alarm.
		/// </summary>
		private AlarmHandle mHoveringFairiesAlarm = AlarmHandle.kInvalidHandle;

		private AlarmHandle mDayTimeAlarm = AlarmHandle.kInvalidHandle;

		private AlarmHandle mFairyTutorialAlarm = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Moonrise listener added in SetupSimHandlers and removed in OnRemoval when it is
		/// non-null.
		/// </summary>
		private EventListener mEventLunarCycleEvent;

		public int SimsTricked
		{
			get
			{
				return mSimsTricked;
			}
			set
			{
				mSimsTricked = value;
			}
		}

		public int ObjectsBoobyTrapped
		{
			get
			{
				return mObjectsBoobyTrapped;
			}
			set
			{
				mObjectsBoobyTrapped = value;
			}
		}

		public int GiftsBestowed
		{
			get
			{
				return mGiftsBestowed;
			}
			set
			{
				mGiftsBestowed = value;
			}
		}

		public int BloomingsPerformed
		{
			get
			{
				return mBloomingsPerformed;
			}
			set
			{
				mBloomingsPerformed = value;
			}
		}

		/// <summary>
		/// Exposes the same prop that AttachTrueFairyFormToAnimation creates. The setter only
		/// replaces the reference; the object is destroyed only when CleanupFairyTrueFormFx runs
		/// while the field still holds it.
		/// </summary>
		public IGameObject FairyTrueForm
		{
			get
			{
				return mTrueFairyForm;
			}
			set
			{
				mTrueFairyForm = value;
			}
		}

		/// <summary>
		/// Builds the key as prefix, colon and name. For example, "PlayTrick" becomes
		/// "Gameplay/ActorSystems/OccultFairy:PlayTrick", and the parameters are passed on for
		/// substitution.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Gendered variant of LocalizeString. The trick menu uses it so the label matches the
		/// actor's sex.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Allows the fairy occult only when ProductVersion.EP7 is installed, the description has
		/// an OccultManager, and the sim is either already a fairy or has no occult type at all. A
		/// sim with any other occult type gets false here, without reaching the base check.
		/// </summary>
		public override bool CanAdd(SimDescription simDes, bool fromRestore)
		{
			if (GameUtils.IsInstalled(ProductVersion.EP7) && simDes.OccultManager != null && (simDes.OccultManager.HasOccultType(OccultTypes.Fairy) || simDes.OccultManager.CurrentOccultTypes == OccultTypes.None))
			{
				return base.CanAdd(simDes, fromRestore);
			}
			return false;
		}

		/// <summary>
		/// Does nothing unless EP7 is installed and simDes is non-null. The hidden trait and the
		/// FairyMagic skill are added only when missing, so running it again adds no duplicates.
		/// Instance setup runs only when the sim already exists in the world; otherwise mOwningSim
		/// stays null until FixUpOccult or a later addition sets it.
		/// </summary>
		public override void OnAddition(SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore)
		{
			if (GameUtils.IsInstalled(ProductVersion.EP7) && simDes != null)
			{
				mOwningSim = simDes.CreatedSim;
				if (!simDes.TraitManager.HasElement(TraitNames.FairyHiddenTrait))
				{
					simDes.TraitManager.AddHiddenElement(TraitNames.FairyHiddenTrait);
				}
				Skill skill = simDes.SkillManager.GetElement(SkillNames.FairyMagic);
				if (skill == null)
				{
					skill = simDes.SkillManager.AddElement(SkillNames.FairyMagic);
				}
				if (mOwningSim != null)
				{
					SetupInstantiatedSim(mOwningSim);
				}
			}
		}

		/// <summary>
		/// Prepares an instantiated sim: adds the fairy conversation topic and the abilities
		/// lesson, applies the moonlight buff at night, then creates the AuraPower motive and fills
		/// it. It ends with GrantWings, which works on mOwningSim and not on owningSim, so the
		/// wings follow that field.
		/// </summary>
		public override void SetupInstantiatedSim(Sim owningSim)
		{
			base.SetupInstantiatedSim(owningSim);
			ActiveTopic.AddToSim(owningSim, "Fairy Topic");
			Tutorialette.TriggerLesson(Lessons.FairyAbilities, owningSim);
			// Only at night does the sim get a moonlight buff here. Each branch removes the
			// opposite buff first, so the sim never holds both StarvingForMoonlight and
			// EnergizedByMoonlight.
			if (SimClock.IsNightTime())
			{
				if (World.GetLunarPhase() == 4)
				{
					owningSim.BuffManager.RemoveElement(BuffNames.EnergizedByMoonlight);
					owningSim.BuffManager.AddElement(BuffNames.StarvingForMoonlight, Origin.FromFairy);
				}
				else
				{
					owningSim.BuffManager.RemoveElement(BuffNames.StarvingForMoonlight);
					owningSim.BuffManager.AddElement(BuffNames.EnergizedByMoonlight, Origin.FromFairy);
				}
			}
			// Motive tunings are refreshed before AuraPower is created so the motive gets fairy
			// tuning. Setting it to GetMax right after creation means a new fairy starts with full
			// aura power.
			owningSim.UpdateMotiveTunings();
			owningSim.Motives.CreateMotive(CommodityKind.AuraPower);
			owningSim.Motives.SetValue(CommodityKind.AuraPower, owningSim.Motives.GetMax(CommodityKind.AuraPower));
			GrantWings();
		}

		/// <summary>
		/// Registers the per-sim handlers, but only when mOwningSim is set. All of these alarms use
		/// AlarmType.NeverPersisted, so they must be recreated on every setup rather than restored
		/// from a save.
		/// </summary>
		public override void SetupSimHandlers()
		{
			base.SetupSimHandlers();
			if (mOwningSim != null)
			{
				// Fires at the 5f time-of-day mark on every day of the week and removes both
				// moonlight buffs, so buffs given at night or at moonrise do not last into the
				// day.
				mDayTimeAlarm = mOwningSim.AddAlarmDay(5f, DaysOfTheWeek.All, RemoveMoonlightBuffs, "Daytime remove moonlight buffs", AlarmType.NeverPersisted);
				// The tutorial alarm is scheduled only when none exists yet, the owner is the
				// active sim and the lesson has not been triggered. This keeps repeat setups from
				// stacking alarms.
				if (mFairyTutorialAlarm == AlarmHandle.kInvalidHandle && mOwningSim.IsActiveSim && !Tutorialette.HasLessonBeenTriggered(Lessons.FairyAbilities))
				{
					mFairyTutorialAlarm = mOwningSim.AddAlarmRepeating(kFairyAbilitiesTutorialDelay, TimeUnit.Minutes, FairyAbilitiesTutorialCallback, "FairyAbilitiesTutorialAlarm", AlarmType.NeverPersisted);
				}
				// OnMoonRiseEvent returns Keep on every path, so this listener stays registered
				// until OnRemoval removes it.
				mEventLunarCycleEvent = EventTracker.AddListener(EventTypeId.kMoonRise, OnMoonRiseEvent);
			}
		}

		/// <summary>
		/// Reverses what the occult added: the hidden trait, the topic, the motive, the daytime
		/// alarm, the moonlight and aura buffs, the idle pose, the wings and the listener. The
		/// per-sim steps run only when a created sim exists; the trait, wing and listener steps run
		/// in any case.
		/// </summary>
		public override void OnRemoval(SimDescription simDes)
		{
			simDes.TraitManager.RemoveElement(TraitNames.FairyHiddenTrait);
			Sim createdSim = simDes.CreatedSim;
			if (createdSim != null)
			{
				ActiveTopic.RemoveTopicFromSim(createdSim, "Fairy Topic");
				createdSim.Motives.RemoveMotive(CommodityKind.AuraPower);
				createdSim.RemoveAlarm(mDayTimeAlarm);
				if (createdSim.BuffManager != null)
				{
					createdSim.BuffManager.RemoveElement(BuffNames.EnergizedByMoonlight);
					createdSim.BuffManager.RemoveElement(BuffNames.StarvingForMoonlight);
					createdSim.BuffManager.RemoveElement(BuffNames.FairyAuraFailure);
					createdSim.BuffManager.RemoveElement(BuffNames.FairyAuraDrain);
					createdSim.BuffManager.RemoveElement(BuffNames.FairyAuraCritical);
					createdSim.BuffManager.RemoveElement(BuffNames.FairyAuraProjectingSoothe);
					createdSim.BuffManager.RemoveElement(BuffNames.FairyAuraProjectingCreative);
					createdSim.BuffManager.RemoveElement(BuffNames.FairyAuraProjectingMind);
				}
				// Only a standing posture gets its default idle animation restored; sims in any
				// other posture keep the current one.
				if (createdSim.Standing is Sim.StandingPosture standingPosture)
				{
					standingPosture.SetDefaultIdleAnim();
				}
			}
			// StopWingEffect checks the FairyQueen trait on mOwningSim, which still points to the
			// sim here, so a queen's hovering fairies are removed as well.
			StopWingEffect();
			if (mEventLunarCycleEvent != null)
			{
				EventTracker.RemoveListener(mEventLunarCycleEvent);
			}
		}

		/// <summary>
		/// Rebinds the occult to the sim's current instance and restores its visuals: it recolors
		/// and restarts the existing wings or grants new ones, and recolors any true-form effect.
		/// It then re-adds the first projecting aura buff it finds, checking Soothe, then Creative,
		/// then the Mind aura, with the same buff id and origin.
		/// </summary>
		public override void FixUpOccult(SimDescription simDescription)
		{
			mOwningSim = simDescription.CreatedSim;
			// The color is read once and used for both the wings and the true-form effect, so both
			// show the same, possibly inverted, color.
			Vector3 wingFxColor = GetWingFxColor();
			if (mWings == null)
			{
				GrantWings();
			}
			else
			{
				mWings.SetEffectColorScale(wingFxColor);
				mWings.Start();
			}
			if (mVfxTrueFairyForm != null)
			{
				mVfxTrueFairyForm.SetEffectColorScale(wingFxColor);
			}
			if (mOwningSim != null)
			{
				// At most one aura is re-added. If a sim had both Soothe and Creative, only Soothe
				// is removed and re-added here.
				BuffFairyAuraProjecting.BuffAuraInstanceBase buffAuraInstanceBase = mOwningSim.BuffManager.GetElement(BuffNames.FairyAuraProjectingSoothe) as BuffFairyAuraProjecting.BuffAuraInstanceBase;
				if (buffAuraInstanceBase == null)
				{
					buffAuraInstanceBase = mOwningSim.BuffManager.GetElement(BuffNames.FairyAuraProjectingCreative) as BuffFairyAuraProjecting.BuffAuraInstanceBase;
				}
				if (buffAuraInstanceBase == null)
				{
					buffAuraInstanceBase = mOwningSim.BuffManager.GetElement(BuffNames.FairyAuraProjectingMind) as BuffFairyAuraProjecting.BuffAuraInstanceBase;
				}
				if (buffAuraInstanceBase != null)
				{
					// The old instance stays in buffAuraInstanceBase after RemoveElement, so its
					// timing fields can still be read once the new instance exists.
					BuffNames buffGuid = (BuffNames)buffAuraInstanceBase.BuffGuid;
					Origin buffOrigin = buffAuraInstanceBase.BuffOrigin;
					mOwningSim.BuffManager.RemoveElement(buffGuid);
					mOwningSim.BuffManager.AddElement(buffGuid, buffOrigin);
					// The re-added aura buff gets its timeout state copied back, so its timing
					// continues after being re-added.
					if (mOwningSim.BuffManager.GetElement(buffGuid) is BuffFairyAuraProjecting.BuffAuraInstanceBase buffAuraInstanceBase2)
					{
						buffAuraInstanceBase2.mTimeoutCount = buffAuraInstanceBase.mTimeoutCount;
						buffAuraInstanceBase2.mTimeoutPaused = buffAuraInstanceBase.mTimeoutPaused;
						buffAuraInstanceBase2.mStartTime = buffAuraInstanceBase.mStartTime;
					}
				}
			}
		}

		/// <summary>
		/// Only the AuraPower motive is created; the scorer argument is not used.
		/// </summary>
		public override void CreateMotives(Sim sim, InteractionScorer scorer)
		{
			sim.Motives.CreateMotive(CommodityKind.AuraPower);
		}

		/// <summary>
		/// OnFadeOut and OnFadeIn form a pair: fading out disposes the wing effect, and fading in
		/// builds a fresh one through GrantWings.
		/// </summary>
		public void OnFadeOut()
		{
			StopWingEffect();
		}

		public void OnFadeIn()
		{
			GrantWings();
		}

		/// <summary>
		/// Callback of the daily alarm. It needs mOwningSim to be set, which SetupSimHandlers
		/// ensures by scheduling the alarm only in that case.
		/// </summary>
		public void RemoveMoonlightBuffs()
		{
			mOwningSim.BuffManager.RemoveElement(BuffNames.EnergizedByMoonlight);
			mOwningSim.BuffManager.RemoveElement(BuffNames.StarvingForMoonlight);
		}

		public override OccultTypes ClassOccultType => OccultTypes.Fairy;

		/// <summary>
		/// Fills the UI info with this occult type, the EP7 product version, and a flag to show the
		/// gender icon.
		/// </summary>
		public override void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info)
		{
			info.OccultType = ClassOccultType;
			info.OccultProductVersion = ProductVersion.EP7;
			info.ShowGenderIcon = true;
		}

		/// <summary>
		/// Runs on every tick of the repeating tutorial alarm and asks for the lesson on the
		/// selected sim. Once the lesson counts as triggered it removes the alarm and resets the
		/// handle, so later ticks stop.
		/// </summary>
		private void FairyAbilitiesTutorialCallback()
		{
			Tutorialette.TriggerLesson(Lessons.FairyAbilities, PlumbBob.SelectedActor);
			if (Tutorialette.HasLessonBeenTriggered(Lessons.FairyAbilities))
			{
				PlumbBob.SelectedActor.RemoveAlarm(mFairyTutorialAlarm);
				mFairyTutorialAlarm = AlarmHandle.kInvalidHandle;
			}
		}

		/// <summary>
		/// Applies the moonlight buff at moonrise. A LunarCycleEvent carrying kNewMoon gives
		/// StarvingForMoonlight; any other event, including one that is not a LunarCycleEvent,
		/// gives EnergizedByMoonlight. If the energized buff is present, its mood is then shifted
		/// by a modifier chosen from World.GetLunarPhase().
		/// </summary>
		private ListenerAction OnMoonRiseEvent(Event e)
		{
			// Keeps the listener even when there is no owner yet, so the sim gets the buff at a
			// later moonrise once mOwningSim is set.
			if (mOwningSim == null)
			{
				return ListenerAction.Keep;
			}
			if (e is LunarCycleEvent lunarCycleEvent && lunarCycleEvent.mLunarPhase == LunarCycleManager.LunarPhase.kNewMoon)
			{
				mOwningSim.BuffManager.RemoveElement(BuffNames.EnergizedByMoonlight);
				mOwningSim.BuffManager.AddElement(BuffNames.StarvingForMoonlight, Origin.FromFairy);
			}
			else
			{
				mOwningSim.BuffManager.RemoveElement(BuffNames.StarvingForMoonlight);
				mOwningSim.BuffManager.AddElement(BuffNames.EnergizedByMoonlight, Origin.FromFairy);
			}
			if (mOwningSim.BuffManager.GetElement(BuffNames.EnergizedByMoonlight) is BuffEnergizedByMoonlight.BuffInstanceEnergizedByMoonlight buffInstanceEnergizedByMoonlight)
			{
				// The phase tests cover values 0, 1, 2, 3, 5, 6 and 7. Phase 4, or any value
				// outside 0 to 7, matches none of them, so delta stays 0 and ChangeMoodValue
				// changes the mood by nothing.
				int delta = 0;
				if (World.GetLunarPhase() == 7 || World.GetLunarPhase() == 1)
				{
					delta = buffInstanceEnergizedByMoonlight.GetCrescentMoonModifier();
				}
				else if (World.GetLunarPhase() == 2 || World.GetLunarPhase() == 6)
				{
					delta = buffInstanceEnergizedByMoonlight.GetQuarterMoonModifier();
				}
				else if (World.GetLunarPhase() == 5 || World.GetLunarPhase() == 3)
				{
					delta = buffInstanceEnergizedByMoonlight.GetGibbousMoonModifier();
				}
				else if (World.GetLunarPhase() == 0)
				{
					delta = buffInstanceEnergizedByMoonlight.GetFullMoonModifier();
				}
				mOwningSim.BuffManager.ChangeMoodValue(BuffNames.EnergizedByMoonlight, delta);
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Stops, disposes and clears the wing effect, and removes hovering fairies for queens. A
		/// second call finds mWings null and the hovering state already cleared, so it changes
		/// nothing more.
		/// </summary>
		public void StopWingEffect()
		{
			if (mWings != null)
			{
				mWings.Stop();
				mWings.Dispose();
				mWings = null;
			}
			if (mOwningSim != null && mOwningSim.TraitManager.HasElement(TraitNames.FairyQueen))
			{
				RemoveHoveringFairies();
			}
		}

		/// <summary>
		/// Returns the wing effect name for the sim's age, velocity, wing type and color range, or
		/// "" when there is no fairy data. An out-of-range wing type is written back into the fairy
		/// data as Type6, so the correction is kept and not just applied to this lookup. A null sim
		/// uses the adult tables.
		/// </summary>
		public string GetWingFXName(Sim sim, bool useSubtractiveFx)
		{
			CASFairyData fairyData = FairyData;
			if (fairyData != null)
			{
				// DetermineWingSpeed returns Slow, so the clamp below leaves it unchanged and
				// every lookup uses row 1, the non-static, non-fast names.
				WingVelocity wingVelocity = DetermineWingSpeed(sim);
				if (wingVelocity >= WingVelocity.MaxSpeed || wingVelocity < WingVelocity.Static)
				{
					wingVelocity = WingVelocity.Fast;
				}
				if (fairyData.WingType >= WingTypes.MaxWingFx || fairyData.WingType < WingTypes.Type1)
				{
					fairyData.WingType = WingTypes.Type6;
				}
				// Children and toddlers share the small tables. Babies never get here, because
				// GrantWings routes them to the baby effects first.
				if (sim != null && (sim.SimDescription.Child || sim.SimDescription.Toddler))
				{
					if (useSubtractiveFx)
					{
						return mChildDarkWingFX[(int)wingVelocity][(int)fairyData.WingType];
					}
					return mChildWingFX[(int)wingVelocity][(int)fairyData.WingType];
				}
				if (useSubtractiveFx)
				{
					return mDarkWingFX[(int)wingVelocity][(int)fairyData.WingType];
				}
				return mWingFX[(int)wingVelocity][(int)fairyData.WingType];
			}
			return "";
		}

		/// <summary>
		/// Ignores the sim and returns Slow.
		/// </summary>
		private static WingVelocity DetermineWingSpeed(Sim sim)
		{
			WingVelocity result = WingVelocity.Slow;
			return result;
		}

		/// <summary>
		/// Null when there is no owning sim or description, or when SupernaturalData is not a
		/// CASFairyData. Every wing method treats that null as "no wing data".
		/// </summary>
		public CASFairyData FairyData
		{
			get
			{
				CASFairyData result = null;
				if (mOwningSim != null && mOwningSim.SimDescription != null)
				{
					result = (mOwningSim.SimDescription.SupernaturalData as CASFairyData);
				}
				return result;
			}
		}

		/// <summary>
		/// The getter falls back to WingTypes.None and the setter does nothing without fairy data.
		/// Setting it does not redraw anything; the caller must run GrantWings, as PickNewWings
		/// does.
		/// </summary>
		public WingTypes WingType
		{
			get
			{
				CASFairyData fairyData = FairyData;
				return fairyData != null ? fairyData.WingType : WingTypes.None;
			}
			set
			{
				CASFairyData fairyData = FairyData;
				if (fairyData != null)
				{
					fairyData.WingType = value;
				}
			}
		}

		/// <summary>
		/// The getter falls back to the zero vector and the setter does nothing without fairy data.
		/// Like WingType, a change is seen only after GrantWings.
		/// </summary>
		public Vector3 WingColor
		{
			get
			{
				CASFairyData fairyData = FairyData;
				return fairyData != null ? fairyData.WingColor : Vector3.Zero;
			}
			set
			{
				CASFairyData fairyData = FairyData;
				if (fairyData != null)
				{
					fairyData.WingColor = value;
				}
			}
		}

		/// <summary>
		/// Returns the stored wing color, or white (1,1,1) without fairy data. When
		/// CASLogic.IsSubtractiveRange reports the color as subtractive, each channel is inverted:
		/// (0.2, 0.3, 0.1) becomes (0.8, 0.7, 0.9). The inverted color is then applied to the dark
		/// effect names, which are chosen by the same range test.
		/// </summary>
		public Vector3 GetWingFxColor()
		{
			Vector3 white = new Vector3(1f, 1f, 1f);
			CASFairyData fairyData = FairyData;
			if (fairyData != null)
			{
				white.x = fairyData.WingColor.x;
				white.y = fairyData.WingColor.y;
				white.z = fairyData.WingColor.z;
				if (CASLogic.IsSubtractiveRange(white))
				{
					white.x = 1f - white.x;
					white.y = 1f - white.y;
					white.z = 1f - white.z;
				}
			}
			return white;
		}

		/// <summary>
		/// Tests the raw stored color, or the zero vector without fairy data. It decides whether
		/// GrantWings and AttachTrueFairyFormToAnimation pick the dark ("Drk") effects.
		/// </summary>
		public bool IsColorInSubtractiveRange()
		{
			Vector3 color = Vector3.Zero;
			CASFairyData fairyData = FairyData;
			if (fairyData != null)
			{
				color = fairyData.WingColor;
			}
			return CASLogic.IsSubtractiveRange(color);
		}

		/// <summary>
		/// Chooses the wing effect for the owner's age. Babies get the baby effect on the Head
		/// joint. Toddlers and older with supernatural data get the table-based name on Spine2.
		/// Anyone else only has their wings stopped. Without an owning sim it does nothing.
		/// </summary>
		public void GrantWings()
		{
			if (mOwningSim != null)
			{
				bool flag = IsColorInSubtractiveRange();
				if (mOwningSim.SimDescription.Baby)
				{
					if (flag)
					{
						GrantWings(mDarkBabyFx, Sim.FXJoints.Head);
					}
					else
					{
						GrantWings(mBabyFx, Sim.FXJoints.Head);
					}
				}
				else if (mOwningSim.SimDescription.ToddlerOrAbove && mOwningSim.SimDescription.SupernaturalData != null)
				{
					string wingFXName = GetWingFXName(mOwningSim, flag);
					GrantWings(wingFXName);
				}
				else
				{
					StopWingEffect();
				}
			}
		}

		/// <summary>
		/// Default attachment point for toddler and older wings.
		/// </summary>
		protected void GrantWings(string wingsFx)
		{
			GrantWings(wingsFx, Sim.FXJoints.Spine2);
		}

		/// <summary>
		/// Stops any existing wings before creating new ones, so the old effect is disposed and not
		/// leaked. The color is set before parenting and starting. When VisualEffect.Create returns
		/// null, for example for an empty name, the sim has no wings, but a queen still gets
		/// hovering fairies.
		/// </summary>
		protected void GrantWings(string wingsFx, Slot fxSlot)
		{
			StopWingEffect();
			mWings = VisualEffect.Create(wingsFx);
			if (mWings != null)
			{
				Vector3 wingFxColor = GetWingFxColor();
				mWings.SetEffectColorScale(wingFxColor);
				mWings.ParentTo(mOwningSim, fxSlot);
				mWings.Start();
			}
			if (mOwningSim.TraitManager.HasElement(TraitNames.FairyQueen))
			{
				AddHoveringFairies();
			}
		}

		/// <summary>
		/// Replaces any current hovering-fairy effect with a new one on the pelvis and starts it.
		/// It also schedules an AlwaysPersisted repeating alarm and stores its handle, so
		/// RemoveHoveringFairies can cancel it.
		/// </summary>
		public void AddHoveringFairies()
		{
			if (mVfxHoveringFairies != null)
			{
				mVfxHoveringFairies.Dispose();
			}
			mVfxHoveringFairies = VisualEffect.Create("ep7FairyFlightKing_main");
			mVfxHoveringFairies.ParentTo(mOwningSim, Sim.FXJoints.Pelvis);
			mVfxHoveringFairies.Start();
			mHoveringFairiesAlarm = mOwningSim.AddAlarmRepeating(kHoveringFairiesInterval, TimeUnit.Minutes, HoveringFairiesAlarm, "Hovering fairies alarm", AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// Alarm callback. It restarts the effect with a hard stop only while the effect exists and
		/// the owner is still a fairy.
		/// </summary>
		protected void HoveringFairiesAlarm()
		{
			if (mVfxHoveringFairies != null && mOwningSim.SimDescription.IsFairy)
			{
				mVfxHoveringFairies.Stop(VisualEffect.TransitionType.HardTransition);
				mVfxHoveringFairies.Start();
			}
		}

		/// <summary>
		/// Disposes the hovering effect and cancels its alarm. Each part is guarded, so a call with
		/// nothing active does nothing.
		/// </summary>
		public void RemoveHoveringFairies()
		{
			if (mVfxHoveringFairies != null)
			{
				mVfxHoveringFairies.Dispose();
				mVfxHoveringFairies = null;
			}
			if (mHoveringFairiesAlarm != AlarmHandle.kInvalidHandle)
			{
				mOwningSim.RemoveAlarm(mHoveringFairiesAlarm);
				mHoveringFairiesAlarm = AlarmHandle.kInvalidHandle;
			}
		}

		/// <summary>
		/// Uses the default state-machine actor names. The frolic interaction passes its own names
		/// so two fairies can share one graph.
		/// </summary>
		public void AttachTrueFairyFormToAnimation(StateMachineClient smc)
		{
			AttachTrueFairyFormToAnimation(smc, "fairyTrueForm", "fairyTrueFormFX");
		}

		/// <summary>
		/// Binds the true-form prop and its effect to the given state machine. If both already
		/// exist, they are only restarted and recolored, and smc is not given them again. Otherwise
		/// a dark or normal flight effect and a new prop at the owner's position, level and facing
		/// are created, colored, marked never-hide, and registered with smc under the two actor
		/// names.
		/// </summary>
		public void AttachTrueFairyFormToAnimation(StateMachineClient smc, string jazzPropActor, string jazzEffectActor)
		{
			Vector3 wingFxColor = GetWingFxColor();
			if (mVfxTrueFairyForm != null && mTrueFairyForm != null)
			{
				mVfxTrueFairyForm.Start();
				mVfxTrueFairyForm.SetEffectColorScale(wingFxColor);
			}
			else
			{
				if (IsColorInSubtractiveRange())
				{
					mVfxTrueFairyForm = VisualEffect.Create("ep7FairyFlightDrk_main");
				}
				else
				{
					mVfxTrueFairyForm = VisualEffect.Create("ep7FairyFlight_main");
				}
				mTrueFairyForm = GlobalFunctions.CreateObject("accessoryFairyTrueForm", ProductVersion.EP7, mOwningSim.Position, mOwningSim.Level, mOwningSim.ForwardVector);
				mVfxTrueFairyForm.SetEffectColorScale(wingFxColor);
				mVfxTrueFairyForm.SetNeverHide(true);
				// The effect is parented to a fixed slot of the prop object, so it moves with the
				// prop that the animation drives.
				mVfxTrueFairyForm.ParentTo(mTrueFairyForm, (Slot)831137836u);
				smc.SetEffectActor(jazzEffectActor, mVfxTrueFairyForm);
				smc.SetActor(jazzPropActor, mTrueFairyForm);
			}
		}

		/// <summary>
		/// Hides the human model and shows the flight effect. The dynamic footprint is disabled
		/// while the model is hidden. The wings are hard-stopped but kept, so
		/// ShowHumanAndHideTrueForm can restart them. The active sim's plumb bob is hidden too.
		/// </summary>
		public void HideHumanAndShowTrueForm()
		{
			SimRoutingComponent simRoutingComponent = mOwningSim.SimRoutingComponent;
			if (simRoutingComponent != null)
			{
				simRoutingComponent.DisableDynamicFootprint();
			}
			mOwningSim.SetHiddenFlags(HiddenFlags.Model);
			if (mWings != null)
			{
				mWings.Stop(VisualEffect.TransitionType.HardTransition);
			}
			if (mOwningSim.TraitManager.HasElement(TraitNames.FairyQueen))
			{
				RemoveHoveringFairies();
			}
			if (mOwningSim.IsActiveSim)
			{
				PlumbBob.HidePlumbBob();
			}
			if (mVfxTrueFairyForm != null)
			{
				mVfxTrueFairyForm.Start();
			}
		}

		/// <summary>
		/// Reverses HideHumanAndShowTrueForm: it restores footprint, model, wings, queen fairies
		/// and plumb bob, then stops the flight effect. The final cleanup disposes the effect and
		/// destroys the prop, so the next AttachTrueFairyFormToAnimation builds them fresh.
		/// </summary>
		public void ShowHumanAndHideTrueForm()
		{
			SimRoutingComponent simRoutingComponent = mOwningSim.SimRoutingComponent;
			if (simRoutingComponent != null)
			{
				simRoutingComponent.EnableDynamicFootprint();
			}
			mOwningSim.SetHiddenFlags(HiddenFlags.Nothing);
			// The wings are restarted when they exist as the human form is shown again.
			if (mWings != null)
			{
				mWings.Start();
			}
			if (mOwningSim.TraitManager.HasElement(TraitNames.FairyQueen))
			{
				AddHoveringFairies();
			}
			if (mOwningSim.IsActiveSim)
			{
				PlumbBob.ShowPlumbBob();
			}
			if (mVfxTrueFairyForm != null)
			{
				mVfxTrueFairyForm.Stop();
			}
			CleanupFairyTrueFormFx();
		}

		/// <summary>
		/// Stops the flight effect at once without disposing it or touching the prop, so it can be
		/// started again.
		/// </summary>
		public void HideFairyTrueFormHardStop()
		{
			if (mVfxTrueFairyForm != null)
			{
				mVfxTrueFairyForm.Stop(VisualEffect.TransitionType.HardTransition);
			}
		}

		/// <summary>
		/// Disposes the flight effect and destroys the prop, then clears both fields. Later calls
		/// find nulls and do nothing.
		/// </summary>
		public void CleanupFairyTrueFormFx()
		{
			if (mVfxTrueFairyForm != null)
			{
				mVfxTrueFairyForm.Stop();
				mVfxTrueFairyForm.Dispose();
				mVfxTrueFairyForm = null;
			}
			if (mTrueFairyForm != null)
			{
				mTrueFairyForm.Destroy();
				mTrueFairyForm = null;
			}
		}

		/// <summary>
		/// Scales how fast interaction i changes AuraPower. A queen uses
		/// kFairyPowerDrainScalerForQueen, 0 by default, meaning no drain; every other sim uses 1.
		/// </summary>
		public static void AdjustAuraPowerMultiplier(Sim actor, InteractionInstance i)
		{
			if (actor.TraitManager.HasElement(TraitNames.FairyQueen))
			{
				i.ModifyCommodityUpdate(CommodityKind.AuraPower, kFairyPowerDrainScalerForQueen);
			}
			else
			{
				i.ModifyCommodityUpdate(CommodityKind.AuraPower, 1f);
			}
		}

		/// <summary>
		/// Rebuilding the wings after an age change lets GrantWings pick the baby, child or adult
		/// effect again.
		/// </summary>
		public void OnAgeUp()
		{
			GrantWings();
		}

		/// <summary>
		/// Convenience overload that keeps the ghost, fairy and pregnancy checks on.
		/// </summary>
		public static bool CanBecomeFairy(SimDescription simDes, bool forImmediateChange)
		{
			return CanBecomeFairy(simDes, forImmediateChange, ignoreFairyCheck: false);
		}

		/// <summary>
		/// Rejects mummies, genies, robots, imaginary friends, witches, werewolves and vampires in
		/// every case. ignoreFairyCheck lifts only the ghost, existing-fairy and pregnancy checks.
		/// forImmediateChange also rejects teens and younger. For example, a pregnant adult gets
		/// true with ignoreFairyCheck set, and a teen gets false whenever forImmediateChange is
		/// set.
		/// </summary>
		public static bool CanBecomeFairy(SimDescription simDes, bool forImmediateChange, bool ignoreFairyCheck)
		{
			if ((simDes.IsGhost && !ignoreFairyCheck) || simDes.IsMummy || simDes.IsGenie || simDes.IsRobot || simDes.IsImaginaryFriend || simDes.IsWitch || simDes.IsWerewolf || simDes.IsVampire || (simDes.IsFairy && !ignoreFairyCheck) || (simDes.IsPregnant && !ignoreFairyCheck))
			{
				return false;
			}
			if (forImmediateChange && simDes.TeenOrBelow)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sets the tunable defaults and builds the wing tables. The row arrays must be created
		/// before the jagged tables, because each table stores the row references; building a table
		/// first would store nulls.
		/// </summary>
		static OccultFairy()
		{
			sSocializationAuraPath = "Gameplay/Excel/SocializingActiveTopics/ActiveTopic:Aura";
			sSocializationWingPath = "Gameplay/Excel/SocializingActiveTopics/ActiveTopic:Wings";
			sLocalizationKey = "Gameplay/ActorSystems/OccultFairy";
			kTraitsToDemandAGift = new TraitNames[10]
			{
				TraitNames.Ambitious,
				TraitNames.Childish,
				TraitNames.Daredevil,
				TraitNames.Evil,
				TraitNames.Grumpy,
				TraitNames.Inappropriate,
				TraitNames.Insane,
				TraitNames.Loser,
				TraitNames.MeanSpirited,
				TraitNames.Snob
			};
			kRequestGiftWeights = new float[3]
			{
				100f,
				50f,
				10f
			};
			kDemandGiftWeights = new float[2]
			{
				100f,
				10f
			};
			kChanceThatADemandWillBeBestowed = 0.5f;
			kExitAnimationHoldTime = 3f;
			kHoveringFairiesInterval = 30f;
			kFairyAbilitiesTutorialDelay = 20;
			kFairySkillLevelRequiredCreative = 3;
			kFairySkillLevelRequiredBodyMind = 4;
			kFairySkillLevelRequiredSoothing = 5;
			kFairySkillGainRateFromAuras = 600f;
			kFairyPowerDrainScalerForQueen = 0f;
			sStaticWings = new string[6]
			{
				"ep7SimFairyWings1Static_main",
				"ep7SimFairyWings2Static_main",
				"ep7SimFairyWings3Static_main",
				"ep7SimFairyWings4Static_main",
				"ep7SimFairyWings5Static_main",
				"ep7SimFairyWings6Static_main"
			};
			sSlowWings = new string[6]
			{
				"ep7SimFairyWings1_main",
				"ep7SimFairyWings2_main",
				"ep7SimFairyWings3_main",
				"ep7SimFairyWings4_main",
				"ep7SimFairyWings5_main",
				"ep7SimFairyWings6_main"
			};
			sFastWings = new string[6]
			{
				"ep7SimFairyWings1Fast_main",
				"ep7SimFairyWings2Fast_main",
				"ep7SimFairyWings3Fast_main",
				"ep7SimFairyWings4Fast_main",
				"ep7SimFairyWings5Fast_main",
				"ep7SimFairyWings6Fast_main"
			};
			sChildStaticWings = new string[6]
			{
				"ep7SmSimFairyWings1Static_main",
				"ep7SmSimFairyWings2Static_main",
				"ep7SmSimFairyWings3Static_main",
				"ep7SmSimFairyWings4Static_main",
				"ep7SmSimFairyWings5Static_main",
				"ep7SmSimFairyWings6Static_main"
			};
			sChildSlowWings = new string[6]
			{
				"ep7SmSimFairyWings1_main",
				"ep7SmSimFairyWings2_main",
				"ep7SmSimFairyWings3_main",
				"ep7SmSimFairyWings4_main",
				"ep7SmSimFairyWings5_main",
				"ep7SmSimFairyWings6_main"
			};
			sChildFastWings = new string[6]
			{
				"ep7SmSimFairyWings1Fast_main",
				"ep7SmSimFairyWings2Fast_main",
				"ep7SmSimFairyWings3Fast_main",
				"ep7SmSimFairyWings4Fast_main",
				"ep7SmSimFairyWings5Fast_main",
				"ep7SmSimFairyWings6Fast_main"
			};
			sStaticDarkWings = new string[6]
			{
				"ep7DrkSimFairyWings1Static_main",
				"ep7DrkSimFairyWings2Static_main",
				"ep7DrkSimFairyWings3Static_main",
				"ep7DrkSimFairyWings4Static_main",
				"ep7DrkSimFairyWings5Static_main",
				"ep7DrkSimFairyWings6Static_main"
			};
			sSlowDarkWings = new string[6]
			{
				"ep7DrkSimFairyWings1_main",
				"ep7DrkSimFairyWings2_main",
				"ep7DrkSimFairyWings3_main",
				"ep7DrkSimFairyWings4_main",
				"ep7DrkSimFairyWings5_main",
				"ep7DrkSimFairyWings6_main"
			};
			sFastDarkWings = new string[6]
			{
				"ep7DrkSimFairyWings1Fast_main",
				"ep7DrkSimFairyWings2Fast_main",
				"ep7DrkSimFairyWings3Fast_main",
				"ep7DrkSimFairyWings4Fast_main",
				"ep7DrkSimFairyWings5Fast_main",
				"ep7DrkSimFairyWings6Fast_main"
			};
			sChildDarkStaticWings = new string[6]
			{
				"ep7DrkSmSimFairyWings1Static_main",
				"ep7DrkSmSimFairyWings2Static_main",
				"ep7DrkSmSimFairyWings3Static_main",
				"ep7DrkSmSimFairyWings4Static_main",
				"ep7DrkSmSimFairyWings5Static_main",
				"ep7DrkSmSimFairyWings6Static_main"
			};
			sChildDarkSlowWings = new string[6]
			{
				"ep7DrkSmSimFairyWings1_main",
				"ep7DrkSmSimFairyWings2_main",
				"ep7DrkSmSimFairyWings3_main",
				"ep7DrkSmSimFairyWings4_main",
				"ep7DrkSmSimFairyWings5_main",
				"ep7DrkSmSimFairyWings6_main"
			};
			sChildDarkFastWings = new string[6]
			{
				"ep7DrkSmSimFairyWings1Fast_main",
				"ep7DrkSmSimFairyWings2Fast_main",
				"ep7DrkSmSimFairyWings3Fast_main",
				"ep7DrkSmSimFairyWings4Fast_main",
				"ep7DrkSmSimFairyWings5Fast_main",
				"ep7DrkSmSimFairyWings6Fast_main"
			};
			mWingFX = new string[3][]
			{
				sStaticWings,
				sSlowWings,
				sFastWings
			};
			mChildWingFX = new string[3][]
			{
				sChildStaticWings,
				sChildSlowWings,
				sChildFastWings
			};
			mDarkWingFX = new string[3][]
			{
				sStaticDarkWings,
				sSlowDarkWings,
				sFastDarkWings
			};
			mChildDarkWingFX = new string[3][]
			{
				sChildDarkStaticWings,
				sChildDarkSlowWings,
				sChildDarkFastWings
			};
			mBabyFx = "ep7FairyBaby_main";
			mDarkBabyFx = "ep7DrkFairyBaby_main";
		}

		/// <summary>
		/// Social interaction A that turns one menu entry into three gift choices. Only the menu
		/// building and availability tests are defined here.
		/// </summary>
		public sealed class BestowFairyGift : SocialInteractionA
		{
			private sealed class Definition : SocialInteractionA.Definition
			{
				/// <summary>
				/// Gift this definition offers. The parameterless constructor leaves it at None,
				/// which passes every per-gift skill check in Test.
				/// </summary>
				private FairyBestowType mGiftType = FairyBestowType.None;

				public Definition()
				{
				}

				public Definition(string text, string[] path, FairyBestowType gift)
					: base(text, path, (ActiveTopic)null, false)
				{
					mGiftType = gift;
				}

				/// <summary>
				/// Flight of Felicity goes at the top level (empty path), while Golden Toad and
				/// Inner Beauty go under the "PlayTrick…" submenu. Each entry is a new Definition
				/// carrying its gift type.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					string[] path = new string[1]
					{
						OccultFairy.LocalizeString("PlayTrick") + Sims3.Gameplay.Utilities.Localization.Ellipsis
					};
					results.Add(new InteractionObjectPair(new Definition("Fairy Bestow Flight of Felicity", new string[0], FairyBestowType.FlightFelicity), iop.Target));
					results.Add(new InteractionObjectPair(new Definition("Fairy Bestow Golden Toad", path, FairyBestowType.GoldenToads), iop.Target));
					results.Add(new InteractionObjectPair(new Definition("Fairy Bestow Inner Beauty", path, FairyBestowType.InnerBeauty), iop.Target));
				}

				/// <summary>
				/// Checks run in order and stop at the first failure. Only two failures set a
				/// tooltip: a target already tricked, for gifts other than Flight of Felicity, and
				/// a werewolf target for the same gifts. A werewolf blocks Flight of Felicity too,
				/// just without a tooltip.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
					{
						return false;
					}
					if (mGiftType == FairyBestowType.InnerBeauty && target.TraitManager != null && target.TraitManager.HasElement(TraitNames.BotFan))
					{
						return false;
					}
					if (!a.SimDescription.IsFairy)
					{
						return false;
					}
					if (a == target)
					{
						return false;
					}
					if (target.OccultManager != null && target.OccultManager.DisallowClothesChange())
					{
						return false;
					}
					if (a.BuffManager.HasElement(BuffNames.FairyAuraFailure))
					{
						return false;
					}
					// The skill thresholds are shared with FairySocialPlayTrick. With the defaults
					// of 5, 7 and 7, a level 6 fairy can offer Flight of Felicity but neither of
					// the other two gifts.
					int skillLevel = a.SkillManager.GetSkillLevel(SkillNames.FairyMagic);
					if (mGiftType == FairyBestowType.FlightFelicity && skillLevel < FairySocialPlayTrick.kRequiredleLevelForFlightOfFelicity)
					{
						return false;
					}
					if (mGiftType == FairyBestowType.GoldenToads && skillLevel < FairySocialPlayTrick.kRequiredleLevelForGoldenToad)
					{
						return false;
					}
					if (mGiftType == FairyBestowType.InnerBeauty && skillLevel < FairySocialPlayTrick.kRequiredleLevelForInnerBeauty)
					{
						return false;
					}
					if (!a.Posture.AllowsNormalSocials())
					{
						return false;
					}
					if (!target.Posture.AllowsNormalSocials())
					{
						return false;
					}
					if (a.NeedsToBeGreeted(target))
					{
						return false;
					}
					// A nonzero DeathStyle excludes the target unless it is a playable ghost. The
					// same test appears in each fairy social below.
					if (!target.CanBeSocializedWith || (target.SimDescription.DeathStyle != 0 && !target.SimDescription.IsPlayableGhost))
					{
						return false;
					}
					if (mGiftType != FairyBestowType.FlightFelicity && target.BuffManager.HasElement(BuffNames.TrickedByAFairy))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(OccultFairy.LocalizeString("AlreadyTrickedByFairy", target.SimDescription.FullName));
						return false;
					}
					if (target != null && target.BuffManager != null && target.BuffManager.HasElement(BuffNames.Werewolf))
					{
						if (mGiftType != FairyBestowType.FlightFelicity)
						{
							greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(a.IsFemale, "Gameplay/ActorSystems/OccultWerewolf:DontMessWithTheWolf", target));
						}
						return false;
					}
					return true;
				}
			}

			/// <summary>
			/// None is used only by the Singleton template, before AddInteractions expands it into
			/// typed entries.
			/// </summary>
			public enum FairyBestowType
			{
				FlightFelicity,
				GoldenToads,
				InnerBeauty,
				None
			}

			/// <summary>
			/// Template registered with the game; its "None" gift never shows as a choice itself,
			/// only its expanded entries do.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Definition("Bestow Fairy Gift", new string[0], FairyBestowType.None);
		}

		/// <summary>
		/// Social where the fairy tries one of four tricks. The trick can succeed or backfire, and
		/// the target can accept or reject it. The two rolls are independent and together decide
		/// the animations, buffs, motives and relationship change.
		/// </summary>
		public class FairySocialPlayTrick : SocialInteraction
		{
			public class Definition : SocialInteractionDefinition<FairySocialPlayTrick>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
			{
				/// <summary>
				/// Copied into each instance by CreateInstance, because the instance, not the
				/// definition, runs the trick.
				/// </summary>
				protected FairyTrickType mFairyTrickType;

				public Definition()
				{
				}

				public Definition(FairyTrickType trickType)
				{
					mFairyTrickType = trickType;
				}

				/// <summary>
				/// Excludes the Grim Reaper, robots and mascots, and checks the skill level for
				/// this trick type, fairy status, self-targeting, aura failure, zombie state and a
				/// target already tricked (with a tooltip). It also checks that the target can be
				/// socialized with, the ages, and the postures. Skivvies is also refused for
				/// child-or-younger targets and targets with the BotFan trait.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.SimDescription.Service is GrimReaper || (target.OccultManager != null && target.CurrentOccultType == OccultTypes.Robot))
					{
						return false;
					}
					if (target.SimDescription.Service is UniversityMascot)
					{
						return false;
					}
					// kTrickAvailableLevel has one entry per trick type, indexed by the enum
					// value. Its default is all zeros, so any fairy level passes this check for
					// every trick.
					if (actor.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < kTrickAvailableLevel[(int)mFairyTrickType])
					{
						return false;
					}
					if (!actor.OccultManager.HasOccultType(OccultTypes.Fairy))
					{
						return false;
					}
					if (actor == target)
					{
						return false;
					}
					if (actor.BuffManager.HasElement(BuffNames.FairyAuraFailure))
					{
						return false;
					}
					if (actor.SimDescription.IsZombie)
					{
						return false;
					}
					if (target.BuffManager.HasElement(BuffNames.TrickedByAFairy))
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("AlreadyTrickedByFairy", target.SimDescription.FullName));
						return false;
					}
					if (!target.CanBeSocializedWith || (target.SimDescription.DeathStyle != 0 && !target.SimDescription.IsPlayableGhost))
					{
						return false;
					}
					if (actor.SimDescription.ToddlerOrBelow || target.SimDescription.ToddlerOrBelow)
					{
						return false;
					}
					TraitManager traitManager = target.TraitManager;
					bool flag = false;
					if (traitManager != null && traitManager.HasElement(TraitNames.BotFan))
					{
						flag = true;
					}
					if (mFairyTrickType == FairyTrickType.Skivvies && (target.SimDescription.ChildOrBelow || flag))
					{
						return false;
					}
					if (!actor.Posture.AllowsNormalSocials())
					{
						return false;
					}
					if (!target.Posture.AllowsNormalSocials())
					{
						return false;
					}
					return true;
				}

				/// <summary>
				/// Picks the jazz graph name for the trick. A trick type outside the four listed
				/// cases would leave mJazzGraphName null, and Run would then enter a graph with a
				/// null name.
				/// </summary>
				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					FairySocialPlayTrick fairySocialPlayTrick = base.CreateInstance(ref parameters) as FairySocialPlayTrick;
					fairySocialPlayTrick.mFairyTrickType = mFairyTrickType;
					switch (mFairyTrickType)
					{
					case FairyTrickType.ChatteringTeeth:
						fairySocialPlayTrick.mJazzGraphName = "FairyTrickChatteringTeeth";
						break;
					case FairyTrickType.Skivvies:
						fairySocialPlayTrick.mJazzGraphName = "FairyTrickSkivvies";
						break;
					case FairyTrickType.HotHead:
						fairySocialPlayTrick.mJazzGraphName = "FairyTrickHotHead";
						break;
					case FairyTrickType.TummyTwister:
						fairySocialPlayTrick.mJazzGraphName = "FairyTrickTummyTwister";
						break;
					}
					return fairySocialPlayTrick;
				}

				/// <summary>
				/// Offers the four tricks as separate entries, each with its own Definition, so
				/// Test filters them one by one.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Definition(FairyTrickType.ChatteringTeeth), target));
					results.Add(new InteractionObjectPair(new Definition(FairyTrickType.Skivvies), target));
					results.Add(new InteractionObjectPair(new Definition(FairyTrickType.HotHead), target));
					results.Add(new InteractionObjectPair(new Definition(FairyTrickType.TummyTwister), target));
				}

				/// <summary>
				/// Puts all tricks under the shared "PlayTrick…" submenu.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[1]
					{
						LocalizeString("PlayTrick") + Sims3.Gameplay.Utilities.Localization.Ellipsis
					};
				}

				/// <summary>
				/// The enum member name is the localization entry, for example "HotHead", gendered
				/// by the actor.
				/// </summary>
				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					Sim sim = parameters.Actor as Sim;
					return LocalizeString(sim.IsFemale, mFairyTrickType.ToString());
				}

				public InteractionVisualTypes GetVisualType => InteractionVisualTypes.Trait;

				public ResourceKey GetPathIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}

				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}

			public enum FairyTrickType
			{
				ChatteringTeeth,
				Skivvies,
				HotHead,
				TummyTwister
			}

			protected FairyTrickType mFairyTrickType;

			/// <summary>
			/// Set once in CreateInstance and used as the graph name in Run's EnterStateMachine.
			/// </summary>
			protected string mJazzGraphName;

			/// <summary>
			/// Result of the success roll in Run. True sends the trick's effects, the skivvies
			/// outfit change and the TrickedByAFairy buff to the target; false makes the trick
			/// backfire on the actor.
			/// </summary>
			protected bool mSuccessfulTrick;

			/// <summary>
			/// Set only when a HotHead trick rolls the full-body smoke chance. It then adds Singed
			/// to whichever sim receives the effects.
			/// </summary>
			protected bool mSimIsSinged;

			/// <summary>
			/// The next eight tunables feed IsFairySocialAccepted; see the worked example there.
			/// </summary>
			[Tunable]
			[TunableComment("Range [float]:  0.0 - 100.0  Description:  The base chance that the target will 'accept' the social.")]
			private static float kBaseChanceToAcceptSocial = 50f;

			[TunableComment("Range [float]:  0.0 - 100.0  Description:  The minimal chance that the target will 'accept' the social.  Traits will not take the chance to accept below this value.")]
			[Tunable]
			private static float kLowestPossibleChanceToAcceptSocial = 25f;

			[TunableComment("Range [float]:  0.0 - 100.0  Description:  The maximum chance that the target will 'accept' the social.  Traits will not take teh chance to accept above this value.")]
			[Tunable]
			private static float kHighestPossibleChanceToAcceptSocial = 75f;

			[Tunable]
			[TunableComment("Type: TraitNames  Description:  An array of traits on the Actor [Fairy], that increase the chance of target 'accepting' the social")]
			private static TraitNames[] kActorTraitsThatEncourageAcceptanceOfSocial = new TraitNames[0];

			[TunableComment("Range [float]:  0.0 - 100.0  Description:  The amount by which Actor traits increase the chance that the target will 'accept' the social.")]
			[Tunable]
			private static float kActorChanceModifierForTraitsThatEncourageAcceptance = 5f;

			[Tunable]
			[TunableComment("Type: TraitNames  Description:  An array of traits on the Actor [Fairy], that decrease the chance of target 'accepting' the social")]
			private static TraitNames[] kActorTraitsThatDiscourageAcceptanceOfSocial = new TraitNames[0];

			[TunableComment("Range [float]:  0.0 - 100.0  Description:  The amount by which Actor traits decrease the chance that the target will 'accept' the social.")]
			[Tunable]
			private static float kActorChanceModifierForTraitsThatDiscourageAcceptance = 5f;

			[Tunable]
			[TunableComment("Type: TraitNames  Description:  An array of traits on the Target [Sim Fairy is trying to socialize with], that increase the chance of target 'accepting' the social")]
			private static TraitNames[] kTargetTraitsThatEncourageAcceptanceOfSocial = new TraitNames[5]
			{
				TraitNames.Evil,
				TraitNames.GoodSenseOfHumor,
				TraitNames.Insane,
				TraitNames.PartyAnimal,
				TraitNames.Slob
			};

			[Tunable]
			[TunableComment("Range [float]:  0.0 - 100.0  Description:  The amount by which Target traits increase the chance that the target will 'accept' the social.")]
			private static float kTargetChanceModifierForTraitsThatEncourageAcceptance = 5f;

			[TunableComment("Type: TraitNames  Description:  An array of traits on the Target [Sim Fairy is trying to socialize with], that decrease the chance of target 'accepting' the social")]
			[Tunable]
			private static TraitNames[] kTargetTraitsThatDiscourageAcceptanceOfSocial = new TraitNames[8]
			{
				TraitNames.Grumpy,
				TraitNames.Loser,
				TraitNames.MeanSpirited,
				TraitNames.Neurotic,
				TraitNames.NoSenseOfHumor,
				TraitNames.OverEmotional,
				TraitNames.Perfectionist,
				TraitNames.Snob
			};

			[Tunable]
			[TunableComment("Range [float]:  0.0 - 100.0  Description:  The amount by which Target traits that decrease the chance that the target will 'accept' the social.")]
			private static float kTargetChanceModifierForTraitsThatDiscourageAcceptance = 5f;

			/// <summary>
			/// Used with both signs: the target gains this much Fun on acceptance and loses it on
			/// rejection.
			/// </summary>
			[TunableComment("Range: Positive integers. Description:   Target Fun motive award/penalty for accept/reject respectively.")]
			[Tunable]
			private static int kTargetFunChangeAmount = 50;

			[Tunable]
			[TunableComment("Range: Positive integers. Description:   Actor Fun motive award for doing a fairy trick.")]
			private static int kFairyActorFunChangeAmount = 50;

			/// <summary>
			/// Used with both signs: the liking change is +5 on acceptance and -5 on rejection by
			/// default.
			/// </summary>
			[TunableComment("LTR increase/decrease for accept/reject of the play trick social.")]
			[Tunable]
			private static float kPlayTrickLTRIncrease = 5f;

			[TunableComment("Positive float.  The Social gain for both the actor and the target if social is accepted.")]
			[Tunable]
			private static float kPlayTrickSocialDelta = 5f;

			[TunableComment("Range [float]:  0.0 - 100.0  Description:  The chance that the target will target will get an embarrassed moodlet when skivvies is performed.")]
			[Tunable]
			private static float kChanceForEmbarrassedSkivvies = 40f;

			[TunableComment("Type: TraitNames  Description:  An array of traits on the Target, that guarantee embarrassed moodlet with Skivvies trick.")]
			[Tunable]
			private static TraitNames[] kTargetTraitsForEmbarrassedSkivvies = new TraitNames[8]
			{
				TraitNames.Coward,
				TraitNames.Diva,
				TraitNames.Neurotic,
				TraitNames.NeverNude,
				TraitNames.Perfectionist,
				TraitNames.Shy,
				TraitNames.Snob,
				TraitNames.Unlucky
			};

			[Tunable]
			[TunableComment("Range [float]:  0.0 - 100.0  Description:  The chance that the target will get a nauseous moodlet when tummy twister is performed.")]
			private static float kChanceForNauseousTummy = 40f;

			[TunableComment("Range [float]:  0.0 - 100.0  Description:  The chance that the target will emit smoke from entire body when hot head is performed.")]
			[Tunable]
			private static float kChanceForHotHeadFullBodySmoke = 30f;

			[Tunable]
			[TunableComment("Range [float]:  0.0 - 100.0  Description:  The chance that the trick will succeed as planned.")]
			private static float kChanceForSuccess = 30f;

			/// <summary>
			/// Eleven entries for skill levels 0 to 10, added to kChanceForSuccess. A level 7 fairy
			/// has a 30 + 7 = 37 percent chance of success.
			/// </summary>
			[Tunable]
			[TunableComment("Range [float]:  0.0 - 100.0  Description:  Additional Chance for success based on fairy skill in addition to kChanceForSuccess")]
			public static float[] kChanceForSuccessFairySkill = new float[11]
			{
				0f,
				1f,
				2f,
				3f,
				4f,
				5f,
				6f,
				7f,
				8f,
				9f,
				10f
			};

			/// <summary>
			/// Four entries, one per FairyTrickType in enum order.
			/// </summary>
			[Tunable]
			[TunableComment("Minimum level requirement for each fairy tricks in the enum list: ChatteringTeeth, Skivvies, HotHead, TummyTwister")]
			public static int[] kTrickAvailableLevel = new int[4];

			/// <summary>
			/// The three gift thresholds are read by BestowFairyGift.Definition.Test and not by the
			/// trick itself.
			/// </summary>
			[TunableComment("Minimum level requirement for Flight of Felicity")]
			[Tunable]
			public static int kRequiredleLevelForFlightOfFelicity = 5;

			[TunableComment("Minimum level requirement for Golden Toad")]
			[Tunable]
			public static int kRequiredleLevelForGoldenToad = 7;

			[Tunable]
			[TunableComment("Minimum level requirement for Inner Beauty")]
			public static int kRequiredleLevelForInnerBeauty = 7;

			/// <summary>
			/// The template's trick type is the enum default, ChatteringTeeth; its AddInteractions
			/// replaces it with four typed entries.
			/// </summary>
			public static readonly Definition Singleton = new Definition();

			/// <summary>
			/// These properties just return the static tunables; the trick logic reads the values
			/// through them.
			/// </summary>
			public float BaseChanceToAcceptSocial => kBaseChanceToAcceptSocial;

			public float LowestPossibleChanceToAcceptSocial => kLowestPossibleChanceToAcceptSocial;

			public float HighestPossibleChanceToAcceptSocial => kHighestPossibleChanceToAcceptSocial;

			public TraitNames[] ActorTraitsThatEncourageAcceptanceOfSocial => kActorTraitsThatEncourageAcceptanceOfSocial;

			public float ActorChanceModifierForTraitsThatEncourageAcceptance => kActorChanceModifierForTraitsThatEncourageAcceptance;

			public TraitNames[] ActorTraitsThatDiscourageAcceptanceOfSocial => kActorTraitsThatDiscourageAcceptanceOfSocial;

			public float ActorChanceModifierForTraitsThatDiscourageAcceptance => kActorChanceModifierForTraitsThatDiscourageAcceptance;

			public TraitNames[] TargetTraitsThatEncourageAcceptanceOfSocial => kTargetTraitsThatEncourageAcceptanceOfSocial;

			public float TargetChanceModifierForTraitsThatEncourageAcceptance => kTargetChanceModifierForTraitsThatEncourageAcceptance;

			public TraitNames[] TargetTraitsThatDiscourageAcceptanceOfSocial => kTargetTraitsThatDiscourageAcceptanceOfSocial;

			public float TargetChanceModifierForTraitsThatDiscourageAcceptance => kTargetChanceModifierForTraitsThatDiscourageAcceptance;

			public int TargetFunChangeAmount => kTargetFunChangeAmount;

			public int FairyActorFunChangeAmount => kFairyActorFunChangeAmount;

			public float PlayTrickLTRIncrease => kPlayTrickLTRIncrease;

			public float PlayTrickSocialDelta => kPlayTrickSocialDelta;

			public float ChanceForEmbarrassedSkivvies => kChanceForEmbarrassedSkivvies;

			public TraitNames[] TargetTraitsForEmbarrassedSkivvies => kTargetTraitsForEmbarrassedSkivvies;

			public float ChanceForNauseousTummy => kChanceForNauseousTummy;

			public float ChanceForHotHeadFullBodySmoke => kChanceForHotHeadFullBodySmoke;

			/// <summary>
			/// Applies the trick's mood effects to one sim, which is the target after a success and
			/// the actor after a backfire. HotHead always adds TooSpicy, plus Singed when flagged.
			/// Skivvies adds Embarrassed on its chance roll or when the sim has any listed trait.
			/// TummyTwister always adds Awkward and may add Nauseous. ChatteringTeeth adds nothing
			/// here.
			/// </summary>
			protected void DoTrickSpecificEffects(Sim effectedSim)
			{
				switch (mFairyTrickType)
				{
				case FairyTrickType.HotHead:
					effectedSim.BuffManager.AddElement(BuffNames.TooSpicy, Origin.FromFairy);
					if (mSimIsSinged)
					{
						effectedSim.BuffManager.AddElement(BuffNames.Singed, Origin.FromFairy);
					}
					break;
				case FairyTrickType.Skivvies:
				{
					// The trait list is checked only after the roll fails, so any one listed trait
					// makes the moodlet certain.
					bool flag = RandomUtil.RandomChance(ChanceForEmbarrassedSkivvies);
					if (!flag)
					{
						TraitNames[] targetTraitsForEmbarrassedSkivvies = TargetTraitsForEmbarrassedSkivvies;
						foreach (TraitNames traitName in targetTraitsForEmbarrassedSkivvies)
						{
							if (effectedSim.TraitManager.HasElement(traitName))
							{
								flag = true;
							}
						}
					}
					if (flag)
					{
						effectedSim.BuffManager.AddElement(BuffNames.Embarrassed, Origin.FromFairy);
					}
					break;
				}
				case FairyTrickType.TummyTwister:
					effectedSim.BuffManager.AddElement(BuffNames.Awkward, Origin.FromFairy);
					if (RandomUtil.RandomChance(ChanceForNauseousTummy))
					{
						effectedSim.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromFairy);
					}
					break;
				}
			}

			/// <summary>
			/// Starts from the base chance and adds or subtracts a fixed amount for each listed
			/// trait found on the actor or the target, then clamps and rolls. A target with Evil,
			/// Insane and Grumpy gets 50 + 5 + 5 - 5 = 55. A target with six discouraging traits
			/// gets 50 - 30 = 20, which is clamped to 25.
			/// </summary>
			protected bool IsFairySocialAccepted()
			{
				float num = BaseChanceToAcceptSocial;
				TraitNames[] actorTraitsThatEncourageAcceptanceOfSocial = ActorTraitsThatEncourageAcceptanceOfSocial;
				foreach (TraitNames traitName in actorTraitsThatEncourageAcceptanceOfSocial)
				{
					if (Actor.TraitManager.HasElement(traitName))
					{
						num += ActorChanceModifierForTraitsThatEncourageAcceptance;
					}
				}
				actorTraitsThatEncourageAcceptanceOfSocial = ActorTraitsThatDiscourageAcceptanceOfSocial;
				foreach (TraitNames traitName2 in actorTraitsThatEncourageAcceptanceOfSocial)
				{
					if (Actor.TraitManager.HasElement(traitName2))
					{
						num -= ActorChanceModifierForTraitsThatDiscourageAcceptance;
					}
				}
				actorTraitsThatEncourageAcceptanceOfSocial = TargetTraitsThatEncourageAcceptanceOfSocial;
				foreach (TraitNames traitName3 in actorTraitsThatEncourageAcceptanceOfSocial)
				{
					if (Target.TraitManager.HasElement(traitName3))
					{
						num += TargetChanceModifierForTraitsThatEncourageAcceptance;
					}
				}
				actorTraitsThatEncourageAcceptanceOfSocial = TargetTraitsThatDiscourageAcceptanceOfSocial;
				foreach (TraitNames traitName4 in actorTraitsThatEncourageAcceptanceOfSocial)
				{
					if (Target.TraitManager.HasElement(traitName4))
					{
						num -= TargetChanceModifierForTraitsThatDiscourageAcceptance;
					}
				}
				// The maximum is applied before the minimum, so if the tuned bounds ever cross,
				// the lower bound wins.
				num = Math.Min(num, HighestPossibleChanceToAcceptSocial);
				num = Math.Max(num, LowestPossibleChanceToAcceptSocial);
				return RandomUtil.RandomChance(num);
			}

			/// <summary>
			/// Handler for script event 101 during the trick animation. After a success it puts the
			/// target in sleepwear; after a backfire, the actor. A sim already in sleepwear is left
			/// alone. It is registered for every trick type but runs only if the graph raises event
			/// 101.
			/// </summary>
			private void ChangeIntoSkivvies(StateMachineClient sender, IEvent evt)
			{
				if (mSuccessfulTrick)
				{
					if (Target.CurrentOutfitCategory != OutfitCategories.Sleepwear)
					{
						Target.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Sleepwear);
					}
				}
				else if (Actor.CurrentOutfitCategory != OutfitCategories.Sleepwear)
				{
					Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Sleepwear);
				}
			}

			/// <summary>
			/// Runs the trick in a fixed order: start the social, set the aura drain, enter the
			/// graph, roll success, play the performance state, roll acceptance, apply the effects,
			/// then play the accept or reject state and settle motives, relationship, feedback and
			/// events. The return value is the acceptance result, not the trick's success.
			/// </summary>
			protected override bool Run()
			{
				// The two-person jig is created before BeginSocialInteraction; Cleanup destroys it
				// even when this run ends early.
				SocialJig = (GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson);
				if (!BeginSocialInteraction(new SocialInteractionB.Definition(null, GetInteractionName(), false)))
				{
					return false;
				}
				// Called after BeginSocialInteraction, so the AuraPower update rate is scaled only
				// once the interaction has started.
				AdjustAuraPowerMultiplier(Actor, this);
				StandardEntry();
				BeginCommodityUpdates();
				EnterStateMachine(mJazzGraphName, "Enter", "x", "y");
				AddOneShotScriptEventHandler(101u, ChangeIntoSkivvies);
				// The success roll happens before any state is animated, so ChangeIntoSkivvies
				// sees the final mSuccessfulTrick whenever the graph raises event 101.
				float num = kChanceForSuccess;
				int skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.FairyMagic);
				// Only levels 0 to 10 have a bonus; any other level keeps the bare 30 percent.
				if (skillLevel >= 0 && skillLevel <= 10)
				{
					num += kChanceForSuccessFairySkill[skillLevel];
				}
				if (RandomUtil.RandomChance(num))
				{
					mSuccessfulTrick = true;
				}
				// State names for the three animation steps. Success plays PerformTrick, SteamEars
				// or SteamBody. A backfire plays the "BlowBack" versions, and the accept and
				// reject states switch to their BlowBack forms too. For HotHead the smoke roll
				// picks the body or ears variant in both outcomes.
				string text = "Accept";
				string text2 = "Reject";
				string text3 = "";
				if (mFairyTrickType == FairyTrickType.HotHead)
				{
					if (RandomUtil.RandomChance(ChanceForHotHeadFullBodySmoke))
					{
						if (mSuccessfulTrick)
						{
							text3 = "SteamBody";
						}
						else
						{
							text3 = "BlowBack_SteamBody";
							text = "BlowBack_Accept";
							text2 = "BlowBack_Reject";
						}
						// The Singed flag is set on the smoke roll whether or not the trick
						// succeeded, so a backfiring hot head singes the actor.
						mSimIsSinged = true;
					}
					else if (mSuccessfulTrick)
					{
						text3 = "SteamEars";
					}
					else
					{
						text3 = "BlowBack_SteamEars";
						text = "BlowBack_Accept";
						text2 = "BlowBack_Reject";
					}
				}
				else if (mSuccessfulTrick)
				{
					text3 = "PerformTrick";
				}
				else
				{
					text3 = "BlowBack";
					text = "BlowBack_Accept";
					text2 = "BlowBack_Reject";
				}
				AnimateJoinSims(text3);
				bool num2 = IsFairySocialAccepted();
				if (mSuccessfulTrick)
				{
					DoTrickSpecificEffects(Target);
				}
				else
				{
					DoTrickSpecificEffects(Actor);
				}
				// One value carries the result: +5 liking on acceptance, flipped to -5 on
				// rejection. Its sign also tells SetSocialFeedback whether the outcome was
				// positive.
				float num3 = PlayTrickLTRIncrease;
				if (num2)
				{
					AnimateJoinSims(text);
					Target.Motives.ChangeValue(CommodityKind.Fun, TargetFunChangeAmount);
					Actor.Motives.ChangeValue(CommodityKind.Social, PlayTrickSocialDelta);
					Target.Motives.ChangeValue(CommodityKind.Social, PlayTrickSocialDelta);
				}
				else
				{
					num3 *= -1f;
					AnimateJoinSims(text2);
					Target.Motives.ChangeValue(CommodityKind.Fun, -TargetFunChangeAmount);
					// TrickedByAFairy is added only when the target rejects a trick that
					// succeeded. That buff then greys out further tricks and most gifts on this
					// target.
					if (mSuccessfulTrick)
					{
						Target.BuffManager.AddElement(BuffNames.TrickedByAFairy, Origin.FromFairy);
					}
				}
				// The relationship type is read before and after the liking change, so the
				// feedback can report a change of relationship level.
				Relationship relationship = Relationship.Get(Actor, Target, true);
				LongTermRelationshipTypes cachedLTR = relationship.CurrentLTR;
				relationship.LTR.UpdateLiking(num3);
				LongTermRelationshipTypes newLTR = relationship.CurrentLTR;
				SocialInteractionA.HeadlineType headlineType = SocialInteractionA.HeadlineType.SimToSim;
				// Headline type: BotToBot when both sims are EP11 bots, SimToBot when only one is,
				// SimToSim otherwise.
				if (Actor.IsEP11Bot && Target.IsEP11Bot)
				{
					headlineType = SocialInteractionA.HeadlineType.BotToBot;
				}
				else if (Actor.IsEP11Bot || Target.IsEP11Bot)
				{
					headlineType = SocialInteractionA.HeadlineType.SimToBot;
				}
				SocialComponent.SetSocialFeedback(CommodityTypes.Friendly, Actor, num3 > 0f, 0, cachedLTR, newLTR, headlineType);
				SocialComponent.SetSocialFeedback(CommodityTypes.Friendly, Target, num3 > 0f, 0, cachedLTR, newLTR, headlineType);
				// The actor gains Fun whatever the outcome.
				Actor.Motives.ChangeValue(CommodityKind.Fun, FairyActorFunChangeAmount);
				if (mSuccessfulTrick)
				{
					EventTracker.SendEvent(EventTypeId.kPrankedASim, (IActor)Actor, (IGameObject)Target);
					EventTracker.SendEvent(EventTypeId.kTrickedByFairy, (IActor)Target);
					EventTracker.SendEvent(EventTypeId.kFairyTrickedSim, (IActor)Actor);
				}
				// Commodity updates end with the trick's success flag, while Run returns
				// acceptance; the two can differ, for example a backfire the target accepts.
				EndCommodityUpdates(mSuccessfulTrick);
				StandardExit();
				return num2;
			}

			/// <summary>
			/// Removes the state machine's event handlers and destroys the jig before the base
			/// cleanup, so ChangeIntoSkivvies cannot fire after the interaction ends.
			/// </summary>
			public override void Cleanup()
			{
				if (mCurrentStateMachine != null)
				{
					mCurrentStateMachine.RemoveAllEventHandlers();
				}
				if (SocialJig != null)
				{
					SocialJig.Destroy();
					SocialJig = null;
				}
				base.Cleanup();
			}
		}

		/// <summary>
		/// Two-fairy social. Both sims switch to true form and frolic until a time limit passes or
		/// a motive ends it, and the actor's changes in Fun, Social and AuraPower are mirrored onto
		/// the target.
		/// </summary>
		public class FairySocialFrolic : SocialInteraction
		{
			public class Definition : SocialInteractionDefinition<FairySocialFrolic>, IOverridesVisualType, IHasTraitIcon
			{
				/// <summary>
				/// Menu path given at construction. The Singleton's is null, so its GetPath returns
				/// null; only the entries built in AddInteractions carry a path.
				/// </summary>
				private string[] mFairyPath;

				public Definition()
				{
				}

				public Definition(string[] path)
				{
					mFairyPath = path;
				}

				/// <summary>
				/// Both sims must be fairies older than toddlers, and the actor must not be a
				/// zombie. The target must be socializable and alive or a playable ghost, and both
				/// postures must allow normal socials.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!actor.SimDescription.IsFairy || !target.SimDescription.IsFairy)
					{
						return false;
					}
					if (actor == target)
					{
						return false;
					}
					if (actor.SimDescription.IsZombie)
					{
						return false;
					}
					if (!target.CanBeSocializedWith || (target.SimDescription.DeathStyle != 0 && !target.SimDescription.IsPlayableGhost))
					{
						return false;
					}
					if (actor.SimDescription.ToddlerOrBelow || target.SimDescription.ToddlerOrBelow)
					{
						return false;
					}
					if (!actor.Posture.AllowsNormalSocials())
					{
						return false;
					}
					if (!target.Posture.AllowsNormalSocials())
					{
						return false;
					}
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return mFairyPath;
				}

				/// <summary>
				/// Offers the frolic twice: under the Friendly category, and under "Special &gt;
				/// Fairy…".
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Definition(new string[1]
					{
						Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/Socializing/CommodityDefinition:Friendly")
					}), target));
					results.Add(new InteractionObjectPair(new Definition(new string[2]
					{
						Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Socializing:Special"),
						Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/traits/TraitList:Fairy") + Sims3.Gameplay.Utilities.Localization.Ellipsis
					}), target));
				}

				public InteractionVisualTypes GetVisualType => InteractionVisualTypes.Trait;

				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}

			/// <summary>
			/// Hard end time, set in Run to a random 118 to 122 minutes after the loop starts.
			/// </summary>
			private long endingTicks;

			/// <summary>
			/// Minimum run time, 30 minutes by default. FrolicLoop never ends the frolic before
			/// this, even when a motive is full or critical.
			/// </summary>
			private long sustainedTicks;

			private OccultFairy fairyActor;

			private OccultFairy fairyTarget;

			/// <summary>
			/// Actor's motive values at the last sync point, keyed by motive. FrolicLoop compares
			/// the actor's current values against them to get the change to copy to the target.
			/// </summary>
			protected Dictionary<CommodityKind, float> mMotivesToSync = new Dictionary<CommodityKind, float>();

			[Tunable]
			[TunableComment("Description:  Sustained frolic time in sim mins. This is the time the interaction will last if it is entered and the motives are already satisfied.")]
			private static float kSustainedFrolicTime = 30f;

			[TunableComment("Description:  Minimum frolic time in sim mins. This is for the average time if no motives cause the interaction to cancel.")]
			[Tunable]
			private static float kMinFrolicTime = 118f;

			[Tunable]
			[TunableComment("Description:  Maximum frolic time in sim mins. This is for the average time if no motives cause the interaction to cancel.")]
			private static float kMaxFrolicTime = 122f;

			[TunableComment("Positive number that will be added to LTR for the social being accepted")]
			[Tunable]
			protected static float kLTRIncreaseOnSuccess = 5f;

			[Tunable]
			[TunableComment("Negative number that will be subtracted to LTR for the social being rejected")]
			protected static float kLTRDecreaseOnFailure = -5f;

			/// <summary>
			/// kCriticalMotiveTypes and kCriticalMotiveValues are read in pairs by index; Run
			/// refuses to start if their lengths differ.
			/// </summary>
			[Tunable]
			[TunableComment("Description:  Motive types that can be considered critical to end the social. Must match up to kCriticalMotiveValues")]
			public static CommodityKind[] kCriticalMotiveTypes = new CommodityKind[2]
			{
				CommodityKind.Hunger,
				CommodityKind.Bladder
			};

			[TunableComment("Description:  Motive values that can be considered critical to end the social. Must match up to kCriticalMotiveTypes")]
			[Tunable]
			public static float[] kCriticalMotiveValues = new float[2]
			{
				-80f,
				-80f
			};

			[Tunable]
			[TunableComment("Description:  Motive values that need to be synced with the target and the actor")]
			private static CommodityKind[] kMotivesToSync = new CommodityKind[3]
			{
				CommodityKind.Fun,
				CommodityKind.Social,
				CommodityKind.AuraPower
			};

			public static readonly Definition Singleton = new Definition();

			/// <summary>
			/// Handler for both animation events. Event 101 hides both humans behind their true
			/// forms. Event 102 restores them and adds ExitReason.Finished to the actor, which ends
			/// the WaitForExitReason in Run early. Both fairy fields are set before these handlers
			/// are registered.
			/// </summary>
			private void OnFrolicActor(StateMachineClient smc, IEvent evt)
			{
				if (evt.EventId == 101)
				{
					fairyActor.HideHumanAndShowTrueForm();
					fairyTarget.HideHumanAndShowTrueForm();
				}
				else if (evt.EventId == 102)
				{
					fairyActor.ShowHumanAndHideTrueForm();
					fairyTarget.ShowHumanAndHideTrueForm();
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			/// <summary>
			/// Called on every loop tick. It ends the frolic only when the 30-minute minimum has
			/// passed and an end condition holds: the hard end time has passed, either sim's Fun or
			/// Social is at its tuned maximum, or either sim's Hunger or Bladder is at or below its
			/// critical value. It then copies the actor's motive changes to the target.
			/// </summary>
			public void FrolicLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				bool flag = false;
				if (SimClock.CurrentTicks > sustainedTicks)
				{
					flag = true;
				}
				bool flag2 = false;
				if (SimClock.CurrentTicks > endingTicks)
				{
					flag2 = true;
				}
				if (!flag2)
				{
					MotiveTuning motiveTuning = Actor.GetMotiveTuning(CommodityKind.Fun);
					MotiveTuning motiveTuning2 = Target.GetMotiveTuning(CommodityKind.Fun);
					// A missing tuning counts as a maximum of 0, so any Fun value of 0 or more
					// counts as full for that sim. The Social check below uses the same rule.
					float num = motiveTuning?.Max ?? 0f;
					float num2 = motiveTuning2?.Max ?? 0f;
					flag2 = (Actor.Motives.GetValue(CommodityKind.Fun) >= num || Target.Motives.GetValue(CommodityKind.Fun) >= num2);
				}
				if (!flag2)
				{
					MotiveTuning motiveTuning3 = Actor.GetMotiveTuning(CommodityKind.Social);
					MotiveTuning motiveTuning4 = Target.GetMotiveTuning(CommodityKind.Social);
					float num3 = motiveTuning3?.Max ?? 0f;
					float num4 = motiveTuning4?.Max ?? 0f;
					flag2 = (Actor.Motives.GetValue(CommodityKind.Social) >= num3 || Target.Motives.GetValue(CommodityKind.Social) >= num4);
				}
				if (!flag2)
				{
					int num5 = 0;
					foreach (CommodityKind commodityKind in kCriticalMotiveTypes)
					{
						// With the defaults, Hunger or Bladder at -80 or lower on either sim ends
						// the frolic, once the minimum time has passed.
						flag2 = (Actor.Motives.GetValue(kCriticalMotiveTypes[num5]) <= kCriticalMotiveValues[num5] || Target.Motives.GetValue(kCriticalMotiveTypes[num5]) <= kCriticalMotiveValues[num5]);
						if (flag2)
						{
							break;
						}
						num5++;
					}
				}
				// Both sims get ExitReason.Finished, so each stops its side of the loop. For
				// example, Fun maxed out at minute 40 ends the frolic, but at minute 20 it does
				// not.
				if (flag2 && flag)
				{
					Actor.AddExitReason(ExitReason.Finished);
					Target.AddExitReason(ExitReason.Finished);
				}
				if (mMotivesToSync.Count <= 0)
				{
					return;
				}
				// Adds the actor's change since the last tick to the target, then starts a new
				// snapshot. If the actor's Fun went from 20 to 23, the target gains 3. The
				// target's own changes are never copied back to the actor.
				Dictionary<CommodityKind, float> dictionary = new Dictionary<CommodityKind, float>();
				foreach (CommodityKind key in mMotivesToSync.Keys)
				{
					float value = Actor.Motives.GetValue(key) - mMotivesToSync[key];
					Target.Motives.ChangeValue(key, value);
					dictionary.Add(key, Actor.Motives.GetValue(key));
				}
				mMotivesToSync.Clear();
				mMotivesToSync = dictionary;
				dictionary = null;
			}

			/// <summary>
			/// Checks that sync is possible, the critical-motive arrays line up, and both sims have
			/// an OccultFairy, then snapshots the actor's motives. On rejection it plays Reject and
			/// lowers liking. Otherwise it attaches both true forms, frolics in a loop, plays
			/// ExitFrolic and raises liking. Either way it waits for Finished, applies the liking
			/// and feedback, and closes the social.
			/// </summary>
			protected override bool Run()
			{
				if (!SafeToSync())
				{
					return false;
				}
				if (kCriticalMotiveTypes.Length != kCriticalMotiveValues.Length)
				{
					return false;
				}
				if (Actor.SimDescription.OccultManager == null || Target.SimDescription.OccultManager == null)
				{
					return false;
				}
				if (!(Actor.SimDescription.OccultManager.GetOccultType(OccultTypes.Fairy) is OccultFairy) || !(Target.SimDescription.OccultManager.GetOccultType(OccultTypes.Fairy) is OccultFairy))
				{
					return false;
				}
				// The snapshot is taken before the animation starts, so the first FrolicLoop tick
				// also copies motive changes from the entry animations.
				foreach (CommodityKind commodityKind in kMotivesToSync)
				{
					mMotivesToSync.Add(commodityKind, Actor.Motives.GetValue(commodityKind));
				}
				// The relationship level is captured before any change, so the feedback can
				// compare old and new.
				LongTermRelationshipTypes longTermRelationship = Relationship.GetLongTermRelationship(Actor, Target);
				Relationship relationship = Relationship.Get(Actor, Target, true);
				CommodityTypes type = CommodityTypes.Boring;
				float x = 0f;
				bool flag = false;
				SocialJig = (GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson);
				ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData("ep7_balloon_fairywings");
				data.mPriority = ThoughtBalloonPriority.High;
				Actor.ThoughtBalloonManager.ShowBalloon(data);
				if (!BeginSocialInteraction(new SocialInteractionB.Definition(null, GetInteractionName(), false)))
				{
					return false;
				}
				StartSocial("Fairy Frolic");
				StandardEntry();
				BeginCommodityUpdates();
				EnterStateMachine("fairyfrolic", "Enter", "x", "y");
				if (Rejected)
				{
					AnimateJoinSims("Reject");
					x = kLTRDecreaseOnFailure;
				}
				else
				{
					fairyActor = (Actor.SimDescription.OccultManager.GetOccultType(OccultTypes.Fairy) as OccultFairy);
					// Separate x and y actor names give each fairy its own prop and effect slots
					// in the shared "fairyfrolic" graph.
					fairyActor.AttachTrueFairyFormToAnimation(mCurrentStateMachine, "fairyTrueFormx", "fairyTrueFormFXx");
					fairyTarget = (Target.SimDescription.OccultManager.GetOccultType(OccultTypes.Fairy) as OccultFairy);
					fairyTarget.AttachTrueFairyFormToAnimation(mCurrentStateMachine, "fairyTrueFormy", "fairyTrueFormFXy");
					AddOneShotScriptEventHandler(101u, OnFrolicActor);
					AddOneShotScriptEventHandler(102u, OnFrolicActor);
					// Both sims are started in the Frolic state without yielding, so they begin
					// together before the loop takes over.
					AnimateNoYield("x", "Frolic");
					AnimateNoYield("y", "Frolic");
					endingTicks = SimClock.CurrentTicks + SimClock.ConvertToTicks(RandomUtil.GetFloat(kMinFrolicTime, kMaxFrolicTime), TimeUnit.Minutes);
					sustainedTicks = SimClock.CurrentTicks + SimClock.ConvertToTicks(kSustainedFrolicTime, TimeUnit.Minutes);
					DoLoop(ExitReason.Default, FrolicLoop, mCurrentStateMachine);
					AnimateJoinSims("ExitFrolic");
					x = kLTRIncreaseOnSuccess;
					type = CommodityTypes.Friendly;
					flag = true;
				}
				// Waits up to kExitAnimationHoldTime for event 102 to mark Finished, so the human
				// forms are back before the relationship results are shown.
				Actor.WaitForExitReason(kExitAnimationHoldTime, ExitReason.Finished);
				if (relationship != null)
				{
					relationship.LTR.UpdateLiking(x);
					LongTermRelationshipTypes newLtr = relationship.CurrentLTR;
					SocialComponent.SetSocialFeedback(type, Actor, flag, 0, longTermRelationship, newLtr);
					SocialComponent.SetSocialFeedback(type, Target, flag, 0, longTermRelationship, newLtr);
				}
				FinishSocial("Fairy Frolic");
				EndCommodityUpdates(flag);
				StandardExit();
				WaitForSyncComplete();
				return flag;
			}

			/// <summary>
			/// Disposes whichever true forms were created. Both fields stay null after a rejection,
			/// so nothing is done then.
			/// </summary>
			public void CleanupFairyForms()
			{
				if (fairyActor != null)
				{
					fairyActor.CleanupFairyTrueFormFx();
				}
				if (fairyTarget != null)
				{
					fairyTarget.CleanupFairyTrueFormFx();
				}
			}

			/// <summary>
			/// Clears ExitReason.Finished so it cannot end the actor's next interaction. It
			/// restores the plumb bob, opacity and conversation state even if Run ended early, then
			/// destroys the true forms and drops the motive snapshot.
			/// </summary>
			public override void Cleanup()
			{
				Actor.RemoveExitReason(ExitReason.Finished);
				if (Actor.IsActiveSim || Target.IsActiveSim)
				{
					PlumbBob.ShowPlumbBob();
				}
				if (SocialJig != null)
				{
					SocialJig.Destroy();
					SocialJig = null;
				}
				CleanupFairyForms();
				Actor.SetOpacity(1f);
				Target.SetOpacity(1f);
				Actor.SocialComponent.LeaveConversation();
				Target.SocialComponent.LeaveConversation();
				fairyActor = null;
				fairyTarget = null;
				mMotivesToSync.Clear();
				mMotivesToSync = null;
				base.Cleanup();
			}
		}

		/// <summary>
		/// A fairy shows off in front of a vampire, child age excluded. It runs the same
		/// hide-and-show true-form sequence as the frolic, but for the actor only.
		/// </summary>
		public class FairyDemonstrateBiteStrength : SocialInteraction
		{
			public class Definition : SocialInteractionDefinition<FairyDemonstrateBiteStrength>, IOverridesVisualType, IHasTraitIcon
			{
				private string[] mFairyPath;

				public Definition()
				{
				}

				public Definition(string[] path)
				{
					mFairyPath = path;
				}

				/// <summary>
				/// The actor must be a fairy and the target a vampire older than a child, not the
				/// actor, and socializable. Both postures must allow normal socials.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!actor.SimDescription.IsFairy || !target.SimDescription.IsVampire)
					{
						return false;
					}
					if (target.SimDescription.ChildOrBelow)
					{
						return false;
					}
					if (actor == target)
					{
						return false;
					}
					if (!target.CanBeSocializedWith || (target.SimDescription.DeathStyle != 0 && !target.SimDescription.IsPlayableGhost))
					{
						return false;
					}
					if (!actor.Posture.AllowsNormalSocials())
					{
						return false;
					}
					if (!target.Posture.AllowsNormalSocials())
					{
						return false;
					}
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return mFairyPath;
				}

				/// <summary>
				/// Offered under "Special &gt; Fairy…" and under the Insulting category.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Definition(new string[2]
					{
						Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Socializing:Special"),
						Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/traits/TraitList:Fairy") + Sims3.Gameplay.Utilities.Localization.Ellipsis
					}), target));
					results.Add(new InteractionObjectPair(new Definition(new string[1]
					{
						Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/Socializing/CommodityDefinition:Insulting")
					}), target));
				}

				public InteractionVisualTypes GetVisualType => InteractionVisualTypes.Trait;

				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}

			private OccultFairy fairyActor;

			[TunableComment("Negative number that will be subtracted to LTR for the social being rejected")]
			[Tunable]
			protected static float kLTRDecreaseOnFailure = -5f;

			[TunableComment("Positive number that will be added to fun for the social being accepted")]
			[Tunable]
			protected static float kFunIncreaseOnSuccess = 25f;

			public static readonly Definition Singleton = new Definition();

			/// <summary>
			/// Event 101 hides the actor behind its true form. Event 102 brings the human back and
			/// marks ExitReason.Finished, so the hold in Run can end early.
			/// </summary>
			private void OnDemonstrateBiteActor(StateMachineClient smc, IEvent evt)
			{
				if (evt.EventId == 101)
				{
					fairyActor.HideHumanAndShowTrueForm();
				}
				else if (evt.EventId == 102)
				{
					fairyActor.ShowHumanAndHideTrueForm();
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			/// <summary>
			/// Unlike the frolic, this attaches the true form before branching on Rejected, so the
			/// transformation plays in both outcomes. Rejection only lowers liking; acceptance only
			/// adds Fun to the actor. The target's side of the social is labeled with the localized
			/// "WatchDemonstration" action.
			/// </summary>
			protected override bool Run()
			{
				if (!SafeToSync())
				{
					return false;
				}
				if (Actor.SimDescription.OccultManager == null)
				{
					return false;
				}
				if (!(Actor.SimDescription.OccultManager.GetOccultType(OccultTypes.Fairy) is OccultFairy))
				{
					return false;
				}
				Relationship relationship = Relationship.Get(Actor, Target, true);
				bool flag = false;
				SocialJig = (GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson);
				ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData("ep3_balloon_fangs");
				// A coin flip picks one of two thought balloons; both are shown at high priority.
				if (RandomUtil.CoinFlip())
				{
					data = new ThoughtBalloonManager.BalloonData("ep7_balloon_biting");
				}
				data.mPriority = ThoughtBalloonPriority.High;
				Actor.ThoughtBalloonManager.ShowBalloon(data);
				if (!BeginSocialInteraction(new SocialInteractionB.Definition(null, Sims3.Gameplay.Utilities.Localization.LocalizeString(Target.IsFemale, "Gameplay/Excel/Socializing/Action:WatchDemonstration"), false)))
				{
					return false;
				}
				StartSocial("Fairy Demonstrate Bite Strength");
				StandardEntry();
				BeginCommodityUpdates();
				EnterStateMachine("fairybitestrength", "Enter", "x", "y");
				fairyActor = (Actor.SimDescription.OccultManager.GetOccultType(OccultTypes.Fairy) as OccultFairy);
				fairyActor.AttachTrueFairyFormToAnimation(mCurrentStateMachine, "fairyTrueForm", "fairyTrueFormFX");
				AddOneShotScriptEventHandler(101u, OnDemonstrateBiteActor);
				AddOneShotScriptEventHandler(102u, OnDemonstrateBiteActor);
				if (Rejected)
				{
					AnimateJoinSims("Reject");
					if (relationship != null)
					{
						relationship.LTR.UpdateLiking(kLTRDecreaseOnFailure);
					}
				}
				else
				{
					AnimateJoinSims("Accept");
					Actor.Motives.ChangeValue(CommodityKind.Fun, kFunIncreaseOnSuccess);
					flag = true;
				}
				// Waits up to kExitAnimationHoldTime for event 102 before the relationship UI is
				// refreshed.
				Actor.WaitForExitReason(kExitAnimationHoldTime, ExitReason.Finished);
				if (relationship != null)
				{
					relationship.UpdateSocializingUI();
				}
				FinishSocial("Fairy Demonstrate Bite Strength");
				FinishLinkedInteraction();
				EndCommodityUpdates(flag);
				WaitForSyncComplete();
				StandardExit();
				return flag;
			}

			/// <summary>
			/// Clears Finished, restores the plumb bob and opacity, destroys the jig, and disposes
			/// the true form if one was attached.
			/// </summary>
			public override void Cleanup()
			{
				Actor.RemoveExitReason(ExitReason.Finished);
				if (Actor.IsActiveSim)
				{
					PlumbBob.ShowPlumbBob();
				}
				if (SocialJig != null)
				{
					SocialJig.Destroy();
					SocialJig = null;
				}
				if (fairyActor != null)
				{
					fairyActor.CleanupFairyTrueFormFx();
				}
				Actor.SetOpacity(1f);
				fairyActor = null;
				base.Cleanup();
			}
		}

		/// <summary>
		/// A fairy pesters any socializable sim older than a toddler. It uses the true-form
		/// sequence and changes liking by ±5 depending on whether the target rejects.
		/// </summary>
		public class FairyPester : SocialInteraction
		{
			public class Definition : SocialInteractionDefinition<FairyPester>, IOverridesVisualType, IHasTraitIcon
			{
				private string[] mFairyPath;

				public Definition()
				{
				}

				public Definition(string[] path)
				{
					mFairyPath = path;
				}

				/// <summary>
				/// Only the actor needs to be a fairy. The target may be any sim older than a
				/// toddler that can be socialized with.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool autonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!actor.SimDescription.IsFairy)
					{
						return false;
					}
					if (target.SimDescription.ToddlerOrBelow)
					{
						return false;
					}
					if (actor == target)
					{
						return false;
					}
					if (actor.SimDescription.IsZombie)
					{
						return false;
					}
					if (!target.CanBeSocializedWith || (target.SimDescription.DeathStyle != 0 && !target.SimDescription.IsPlayableGhost))
					{
						return false;
					}
					if (!actor.Posture.AllowsNormalSocials())
					{
						return false;
					}
					if (!target.Posture.AllowsNormalSocials())
					{
						return false;
					}
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return mFairyPath;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Definition(new string[1]
					{
						Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/Socializing/CommodityDefinition:Friendly")
					}), target));
					results.Add(new InteractionObjectPair(new Definition(new string[2]
					{
						Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Socializing:Special"),
						Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/traits/TraitList:Fairy") + Sims3.Gameplay.Utilities.Localization.Ellipsis
					}), target));
				}

				public InteractionVisualTypes GetVisualType => InteractionVisualTypes.Trait;

				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}

			private OccultFairy fairyActor;

			[TunableComment("Negative number that will be subtracted to LTR for the social being rejected")]
			[Tunable]
			protected static float kLTRDecreaseOnFailure = -5f;

			[Tunable]
			[TunableComment("Positive number that will be added to LTR for the social being accepted")]
			protected static float kLTRIncreaseOnSuccess = 5f;

			public static readonly Definition Singleton = new Definition();

			/// <summary>
			/// HideActor handles event 101 and ShowActor handles event 102. ShowActor clears
			/// fairyActor after restoring the human form, so Cleanup restores it again only when
			/// event 102 never arrived.
			/// </summary>
			private void HideActor(StateMachineClient smc, IEvent evt)
			{
				fairyActor.HideHumanAndShowTrueForm();
			}

			private void ShowActor(StateMachineClient smc, IEvent evt)
			{
				fairyActor.ShowHumanAndHideTrueForm();
				fairyActor = null;
				Actor.AddExitReason(ExitReason.Finished);
			}

			/// <summary>
			/// Starts the social first and only then checks for an OccultFairy, returning false if
			/// there is none. After the accept or reject animation and the liking change, it waits
			/// for Finished, refreshes the UI and sends feedback. The feedback uses the SimToBot
			/// headline when the target is an EP11 bot.
			/// </summary>
			protected override bool Run()
			{
				bool flag = false;
				SocialJig = (GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson);
				if (!BeginSocialInteraction(new SocialInteractionB.Definition(null, GetInteractionName(), false)))
				{
					return false;
				}
				if (Actor.SimDescription.OccultManager == null)
				{
					return false;
				}
				fairyActor = (Actor.SimDescription.OccultManager.GetOccultType(OccultTypes.Fairy) as OccultFairy);
				if (fairyActor == null)
				{
					return false;
				}
				StartSocial("Fairy Pester");
				StandardEntry();
				BeginCommodityUpdates();
				EnterStateMachine("FairyPester", "Enter", "x", "y");
				fairyActor.AttachTrueFairyFormToAnimation(mCurrentStateMachine, "fairyTrueForm", "fairyTrueFormFX");
				AddOneShotScriptEventHandler(101u, HideActor);
				AddOneShotScriptEventHandler(102u, ShowActor);
				LongTermRelationshipTypes longTermRelationship = Relationship.GetLongTermRelationship(Actor, Target);
				Relationship relationship = Relationship.Get(Actor, Target, true);
				CommodityTypes type;
				if (Rejected)
				{
					AnimateJoinSims("Reject");
					if (relationship != null)
					{
						relationship.LTR.UpdateLiking(kLTRDecreaseOnFailure);
					}
					type = CommodityTypes.Boring;
				}
				else
				{
					AnimateJoinSims("Accept");
					if (relationship != null)
					{
						relationship.LTR.UpdateLiking(kLTRIncreaseOnSuccess);
					}
					type = CommodityTypes.Friendly;
					flag = true;
				}
				Actor.WaitForExitReason(kExitAnimationHoldTime, ExitReason.Finished);
				if (relationship != null)
				{
					relationship.UpdateSocializingUI();
					SocialInteractionA.HeadlineType headlineType = SocialInteractionA.HeadlineType.SimToSim;
					if (Target.IsEP11Bot)
					{
						headlineType = SocialInteractionA.HeadlineType.SimToBot;
					}
					LongTermRelationshipTypes currentLTR = relationship.CurrentLTR;
					SocialComponent.SetSocialFeedback(type, Actor, flag, 0, longTermRelationship, currentLTR, headlineType);
					SocialComponent.SetSocialFeedback(type, Target, flag, 0, longTermRelationship, currentLTR, headlineType);
				}
				FinishSocial("Fairy Pester");
				EndCommodityUpdates(flag);
				StandardExit();
				return flag;
			}

			/// <summary>
			/// If the interaction stopped before event 102, fairyActor is still set, so the human
			/// form is restored here and the sim is not left hidden.
			/// </summary>
			public override void Cleanup()
			{
				Actor.RemoveExitReason(ExitReason.Finished);
				if (Actor.IsActiveSim)
				{
					PlumbBob.ShowPlumbBob();
				}
				if (SocialJig != null)
				{
					SocialJig.Destroy();
					SocialJig = null;
				}
				if (fairyActor != null)
				{
					fairyActor.ShowHumanAndHideTrueForm();
				}
				fairyActor = null;
				base.Cleanup();
			}
		}

		/// <summary>
		/// A sim with the FairyQueen trait picks up to four fairy friends, and each is queued to be
		/// teleported beside the queen.
		/// </summary>
		public sealed class SummonFairies : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, SummonFairies>, IOverridesVisualType, IHasTraitIcon
			{
				/// <summary>
				/// Offered only to a user-directed queen fairy targeting herself and not swimming.
				/// If no friend qualifies, the entry shows greyed out with a tooltip.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.Posture is SwimmingInPool)
					{
						return false;
					}
					if (a != target)
					{
						return false;
					}
					if (a.TraitManager.HasElement(TraitNames.FairyQueen) && a.SimDescription.IsFairy)
					{
						if (GetSims(a).Count <= 0)
						{
							greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("FairyHasNoFairyFriends", a));
							return false;
						}
						if (a == target && !isAutonomous)
						{
							return true;
						}
					}
					return false;
				}

				/// <summary>
				/// Limits the picker to kNumberOfSummonableFairies selections from the list GetSims
				/// builds.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = kNumberOfSummonableFairies;
					PopulateSimPicker(ref parameters, out listObjs, out headers, GetSims(parameters.Actor as Sim), false);
				}

				/// <summary>
				/// Collects sims from the actor's relationships that are instantiated teen-or-older
				/// fairies without the HeartOfGold or FrozenSolid buffs. Each must also be idle or
				/// running an interaction the player can cancel. The list follows the order of the
				/// relationships.
				/// </summary>
				public List<Sim> GetSims(Sim actor)
				{
					List<Sim> list = new List<Sim>();
					foreach (Relationship relationship in actor.SocialComponent.Relationships)
					{
						SimDescription otherSimDescription = relationship.GetOtherSimDescription(actor.SimDescription);
						if (otherSimDescription.IsFairy && otherSimDescription.CreatedSim != null && !otherSimDescription.CreatedSim.BuffManager.HasAnyElement(BuffNames.HeartOfGold, BuffNames.FrozenSolid) && otherSimDescription.TeenOrAbove && (otherSimDescription.CreatedSim.CurrentInteraction == null || otherSimDescription.CreatedSim.CurrentInteraction.CancellableByPlayer))
						{
							list.Add(otherSimDescription.CreatedSim);
						}
					}
					return list;
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return base.GetInteractionName(actor, target, iop) + Sims3.Gameplay.Utilities.Localization.Ellipsis;
				}

				public InteractionVisualTypes GetVisualType => InteractionVisualTypes.Trait;

				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}

			[Tunable]
			[TunableComment("Number of selectable sims that the Fairy King/Queen can summon at one time.")]
			private static int kNumberOfSummonableFairies = 4;

			public static readonly InteractionDefinition Singleton;

			/// <summary>
			/// Plays the call-over animation, then pushes BeenSummoned to the front of each picked
			/// sim's queue at RequiredNPCBehavior priority, with the summoned sim as actor and the
			/// queen as target. Entries that are not sims are skipped.
			/// </summary>
			protected override bool Run()
			{
				StandardEntry();
				Actor.PlaySoloAnimation("a_soc_callOver_x");
				for (int i = 0; i < SelectedObjects.Count; i++)
				{
					Sim sim = SelectedObjects[i] as Sim;
					if (sim != null)
					{
						InteractionInstance interactionInstance = BeenSummoned.Singleton.CreateInstance(Actor, sim, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, false);
						sim.InteractionQueue.AddNext(interactionInstance);
					}
				}
				StandardExit();
				return true;
			}

			public override void Cleanup()
			{
				base.Cleanup();
			}

			static SummonFairies()
			{
				Singleton = new Definition();
			}
		}

		/// <summary>
		/// Run by a summoned fairy. It finds a spot near the queen and teleports there.
		/// </summary>
		public sealed class BeenSummoned : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, BeenSummoned>
			{
				/// <summary>
				/// The actor and target must both be fairies, the target must have the FairyQueen
				/// trait, and the target must be in the world.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!a.SimDescription.IsFairy || !target.SimDescription.IsFairy || !target.TraitManager.HasElement(TraitNames.FairyQueen))
					{
						return false;
					}
					if (!target.InWorld)
					{
						return false;
					}
					return true;
				}
			}

			private SocialJigOnePerson mJig;

			public static readonly InteractionDefinition Singleton;

			/// <summary>
			/// Places an invisible one-person jig near the queen, in the same room or anywhere, and
			/// returns false if no spot is found. The actor faces the jig's SimA slot. If the queen
			/// is greeted on her lot, the actor is too. All the actor's interactions are cancelled
			/// before it is teleported to the slot.
			/// </summary>
			protected override bool Run()
			{
				mJig = new SocialJigOnePerson();
				StandardEntry();
				if (Target != null)
				{
					mJig = (GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson", ProductVersion.BaseGame) as SocialJigOnePerson);
					mJig.SetOpacity(0f);
					Vector3 position = Target.Position;
					Vector3 forwardVector = Target.ForwardVector;
					GlobalFunctions.FindGoodLocationStrategies findGoodLocationStrategies = GlobalFunctions.FindGoodLocationStrategies.SameRoom | GlobalFunctions.FindGoodLocationStrategies.Anywhere;
					FindGoodLocationBooleans findGoodLocationBooleans = (FindGoodLocationBooleans)2359760;
					if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forwardVector, 0f, findGoodLocationStrategies, findGoodLocationBooleans))
					{
						return false;
					}
					mJig.SetPosition(position);
					mJig.SetForward(forwardVector);
					mJig.AddToWorld();
					Vector3 positionOfSlot = mJig.GetPositionOfSlot(SocialJigOnePerson.RoutingSlots.SimA);
					Vector3 forwardOfSlot = mJig.GetForwardOfSlot(SocialJigOnePerson.RoutingSlots.SimA);
					Actor.SetForward(forwardOfSlot);
					if (Target.IsGreetedOnLot(Target.LotCurrent))
					{
						Actor.GreetSimOnLot(Target.LotCurrent);
					}
					Actor.InteractionQueue.CancelAllInteractions();
					Terrain.Teleport(Actor, positionOfSlot);
				}
				StandardExit();
				return true;
			}

			/// <summary>
			/// Destroys the jig if one exists, whether or not Run placed it.
			/// </summary>
			public override void Cleanup()
			{
				if (mJig != null)
				{
					mJig.Destroy();
					mJig = null;
				}
				base.Cleanup();
			}

			static BeenSummoned()
			{
				Singleton = new Definition();
			}
		}

		/// <summary>
		/// Lets a fairy pick a new wing type from a list, store it, and redraw the wings.
		/// </summary>
		public sealed class PickNewWings : ImmediateInteraction<Sim, Sim>
		{
			private sealed class Definition : SoloSimInteractionDefinition<PickNewWings>, IOverridesVisualType, IHasTraitIcon
			{
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!actor.SimDescription.IsFairy)
					{
						return false;
					}
					if (actor != target)
					{
						return false;
					}
					if (actor.Posture is SwimmingInPool)
					{
						return false;
					}
					return true;
				}

				/// <summary>
				/// Adds one row per wing type from Type1 up to, but not including, MaxWingFx. The
				/// label entry is "FairyWings" followed by the type's integer value plus one. Only
				/// one row may be selected.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = 1;
					headers = new List<HeaderInfo>();
					listObjs = new List<TabInfo>();
					headers.Add(new HeaderInfo(sLocalizationKey + "/Wing:Wing", sLocalizationKey + "/Wing:PickAWingType", 230));
					List<RowInfo> list = new List<RowInfo>();
					for (WingTypes wingTypes = WingTypes.Type1; wingTypes < WingTypes.MaxWingFx; wingTypes++)
					{
						List<ColumnInfo> list2 = new List<ColumnInfo>();
						list2.Add(new TextColumn(LocalizeString($"FairyWings{(int)(wingTypes + 1)}")));
						RowInfo item = new RowInfo(wingTypes, list2);
						list.Add(item);
					}
					TabInfo tabInfo = new TabInfo("Wings", LocalizeString("wings"), list);
					tabInfo.MinRowHeight = 6u;
					listObjs.Add(tabInfo);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[1]
					{
						Sims3.Gameplay.Utilities.Localization.LocalizeString(sSocializationWingPath)
					};
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair interaction)
				{
					return base.GetInteractionName(actor, target, interaction) + Sims3.Gameplay.Utilities.Localization.Ellipsis;
				}

				public InteractionVisualTypes GetVisualType => InteractionVisualTypes.Trait;

				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}

			/// <summary>
			/// Looks strings up under the "/Wing:" section of the class key.
			/// </summary>
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + "/Wing:" + name, parameters);
			}

			/// <summary>
			/// Writes the first selected row's wing type into the fairy data and redraws the wings.
			/// Nothing changes without an OccultFairy or fairy data, yet Run still returns true.
			/// </summary>
			protected override bool Run()
			{
				if (Actor.OccultManager.GetOccultType(OccultTypes.Fairy) is OccultFairy occultFairy)
				{
					CASFairyData fairyData = occultFairy.FairyData;
					if (fairyData != null)
					{
						fairyData.WingType = (WingTypes)SelectedObjects[0];
						occultFairy.GrantWings();
					}
				}
				return true;
			}

			public static readonly SoloSimInteractionDefinition<PickNewWings> Singleton;

			static PickNewWings()
			{
				Singleton = new Definition();
			}
		}

		/// <summary>
		/// Lets a sim with the FairyQueen trait set the wing color from a menu of light colors. The
		/// new color is stored in the fairy data and the wings are redrawn.
		/// </summary>
		public class SetWingColor : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			public class Definition : SoloSimInteractionDefinition<SetWingColor>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
			{
				/// <summary>
				/// MenuText is the entry's label and MenuPath puts it under "Wings &gt; SetColor…".
				/// </summary>
				public string MenuText = string.Empty;

				public string[] MenuPath;

				public LightGameObject.LightColor TargetColor;

				public Definition()
				{
				}

				public Definition(string tier1, string tier2, LightGameObject.LightColor color)
				{
					MenuText = tier2;
					MenuPath = new string[2]
					{
						Sims3.Gameplay.Utilities.Localization.LocalizeString(sSocializationWingPath),
						tier1 + Sims3.Gameplay.Utilities.Localization.Ellipsis
					};
					TargetColor = color;
				}

				public override string[] GetPath(bool isFemale)
				{
					return MenuPath;
				}

				/// <summary>
				/// Adds one entry per LightColor value except Default, Randomize, Flame and Purple,
				/// labeled with the localized name of the value. One more entry, labeled with the
				/// localized "Black" name, uses a cast color value.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					foreach (LightGameObject.LightColor value in Enum.GetValues(typeof(LightGameObject.LightColor)))
					{
						if (value == LightGameObject.LightColor.Default || value == LightGameObject.LightColor.Randomize || value == LightGameObject.LightColor.Flame || value == LightGameObject.LightColor.Purple)
						{
							continue;
						}
						string text = LocalizeColor(value.ToString());
						string interactionName = LocalizeString("SetColor");
						results.Add(new InteractionObjectPair(new Definition(interactionName, text, value), iop.Target));
					}
					results.Add(new InteractionObjectPair(new Definition(LocalizeString("SetColor"), LocalizeColor("Black"), (LightGameObject.LightColor)13), iop.Target));
				}

				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return MenuText;
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					SetWingColor setWingColor = base.CreateInstance(ref parameters) as SetWingColor;
					if (setWingColor != null)
					{
						setWingColor.mTargetColor = TargetColor;
					}
					return setWingColor;
				}

				/// <summary>
				/// Needs a user-directed fairy with the FairyQueen trait, targeting herself and not
				/// swimming.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!actor.SimDescription.IsFairy)
					{
						return false;
					}
					if (!actor.HasTrait(TraitNames.FairyQueen))
					{
						return false;
					}
					if (isAutonomous)
					{
						return false;
					}
					if (actor != target)
					{
						return false;
					}
					if (actor.Posture is SwimmingInPool)
					{
						return false;
					}
					return true;
				}

				public InteractionVisualTypes GetVisualType => InteractionVisualTypes.Trait;

				public ResourceKey GetPathIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}

				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}

			/// <summary>
			/// Key for the color names, which are shared with light objects.
			/// </summary>
			private static readonly string sColorLocalizationKey;

			public static readonly SoloSimInteractionDefinition<SetWingColor> Singleton;

			private LightGameObject.LightColor mTargetColor;

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + "/Wing:" + name, parameters);
			}

			private static string LocalizeColor(string name, params object[] parameters)
			{
				return Sims3.Gameplay.Utilities.Localization.LocalizeString(sColorLocalizationKey + ":" + name, parameters);
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Small);
			}

			/// <summary>
			/// CustomColor starts from the current wing color and lets GetCustomColorVec change it
			/// in place. Default resets the color to the zero vector, and any other value takes its
			/// preset vector. GrantWings runs whenever an OccultFairy exists, so the wings are
			/// redrawn in the new color or in the unchanged one.
			/// </summary>
			protected override bool Run()
			{
				if (Actor.SimDescription.SupernaturalData == null || Actor.SimDescription.OccultManager == null)
				{
					return false;
				}
				if (Actor.SimDescription.OccultManager.GetOccultType(OccultTypes.Fairy) is OccultFairy occultFairy)
				{
					CASFairyData fairyData = occultFairy.FairyData;
					if (fairyData != null)
					{
						if (mTargetColor == LightGameObject.LightColor.CustomColor)
						{
							Vector3 color = fairyData.WingColor;
							LightGameObject.GetCustomColorVec(ref color);
							fairyData.WingColor = color;
						}
						else if (mTargetColor == LightGameObject.LightColor.Default)
						{
							fairyData.WingColor = new Vector3(0f, 0f, 0f);
						}
						else
						{
							fairyData.WingColor = LightGameObject.GetColorVec(mTargetColor);
						}
					}
					occultFairy.GrantWings();
				}
				return true;
			}

			static SetWingColor()
			{
				sColorLocalizationKey = "Gameplay/Abstracts/LightGameObject";
				Singleton = new Definition();
			}
		}

		/// <summary>
		/// Starts a chosen fairy aura by playing the aura animation and adding the aura's
		/// projecting buff.
		/// </summary>
		public class ProjectAura : Interaction<Sim, Sim>
		{
			private sealed class Definition : SoloSimInteractionDefinition<ProjectAura>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
			{
				private BuffNames mBuff;

				private int mLevelRequired;

				public Definition()
				{
				}

				public Definition(BuffNames buff, int level)
				{
					mBuff = buff;
					mLevelRequired = level;
				}

				/// <summary>
				/// Needs a user-directed fairy targeting itself, with enough FairyMagic skill, no
				/// FairyAuraFailure buff, and not swimming. The Singleton's required level is 0.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!actor.SimDescription.IsFairy)
					{
						return false;
					}
					if (actor.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < mLevelRequired)
					{
						return false;
					}
					if (actor != target)
					{
						return false;
					}
					if (isAutonomous)
					{
						return false;
					}
					if (actor.BuffManager.HasElement(BuffNames.FairyAuraFailure))
					{
						return false;
					}
					if (actor.Posture is SwimmingInPool)
					{
						return false;
					}
					return true;
				}

				/// <summary>
				/// Copies the chosen buff into the instance, because Run works from the instance's
				/// field.
				/// </summary>
				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					ProjectAura projectAura = base.CreateInstance(ref parameters) as ProjectAura;
					projectAura.mBuff = mBuff;
					return projectAura;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[1]
					{
						Sims3.Gameplay.Utilities.Localization.LocalizeString(sSocializationAuraPath)
					};
				}

				/// <summary>
				/// Label for the buff; any buff other than the three auras falls back to the
				/// Creative label.
				/// </summary>
				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return mBuff switch
					{
						BuffNames.FairyAuraProjectingMind => LocalizeString("Mind"), 
						BuffNames.FairyAuraProjectingSoothe => LocalizeString("Soothe"), 
						BuffNames.FairyAuraProjectingCreative => LocalizeString("Creative"), 
						_ => LocalizeString("Creative"), 
					};
				}

				/// <summary>
				/// Asks StopAura which aura is active and leaves that one out, so a sim projecting
				/// the Mind aura is offered only Creative and Soothe. With no aura active, all
				/// three are offered.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					StopAura.Definition definition = StopAura.Singleton as StopAura.Definition;
					BuffNames buffToRemove = BuffNames.Undefined;
					if (definition != null)
					{
						buffToRemove = definition.BuffToRemove(actor);
					}
					if (buffToRemove != BuffNames.FairyAuraProjectingCreative)
					{
						results.Add(new InteractionObjectPair(new Definition(BuffNames.FairyAuraProjectingCreative, kFairySkillLevelRequiredCreative), actor));
					}
					if (buffToRemove != BuffNames.FairyAuraProjectingMind)
					{
						results.Add(new InteractionObjectPair(new Definition(BuffNames.FairyAuraProjectingMind, kFairySkillLevelRequiredBodyMind), actor));
					}
					if (buffToRemove != BuffNames.FairyAuraProjectingSoothe)
					{
						results.Add(new InteractionObjectPair(new Definition(BuffNames.FairyAuraProjectingSoothe, kFairySkillLevelRequiredSoothing), actor));
					}
				}

				public InteractionVisualTypes GetVisualType => InteractionVisualTypes.Trait;

				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}

				public ResourceKey GetPathIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}

			private BuffNames mBuff;

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + "/ProjectAura:" + name, parameters);
			}

			/// <summary>
			/// Sends kAnyFairyAura plus the event for the specific aura, then returns whether the
			/// buff was added. Success depends on BuffManager.AddElement, not on the animation.
			/// </summary>
			protected override bool Run()
			{
				EnterStateMachine("Aura", "Enter", "x");
				AnimateSim("Aura");
				switch (mBuff)
				{
				case BuffNames.FairyAuraProjectingMind:
					EventTracker.SendEvent(EventTypeId.kAnyFairyAura, Actor);
					EventTracker.SendEvent(EventTypeId.kBodyAndMindFairyAura, Actor);
					break;
				case BuffNames.FairyAuraProjectingSoothe:
					EventTracker.SendEvent(EventTypeId.kAnyFairyAura, Actor);
					EventTracker.SendEvent(EventTypeId.kSoothingFairyAura, Actor);
					break;
				case BuffNames.FairyAuraProjectingCreative:
					EventTracker.SendEvent(EventTypeId.kAnyFairyAura, Actor);
					EventTracker.SendEvent(EventTypeId.kCreativeFairyAura, Actor);
					break;
				}
				return Actor.BuffManager.AddElement(mBuff, Origin.None);
			}

			public static readonly SoloSimInteractionDefinition<ProjectAura> Singleton;

			static ProjectAura()
			{
				Singleton = new Definition();
			}
		}

		/// <summary>
		/// Removes the fairy's current projecting aura buff.
		/// </summary>
		public class StopAura : Interaction<Sim, Sim>
		{
			public sealed class Definition : SoloSimInteractionDefinition<StopAura>, IOverridesVisualType, IHasTraitIcon
			{
				/// <summary>
				/// Shown only while BuffToRemove finds an aura, so a fairy with no aura never sees
				/// it.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!actor.SimDescription.IsFairy)
					{
						return false;
					}
					if (actor != target)
					{
						return false;
					}
					if (BuffToRemove(actor) == BuffNames.Undefined)
					{
						return false;
					}
					if (actor.Posture is SwimmingInPool)
					{
						return false;
					}
					return true;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[1]
					{
						Sims3.Gameplay.Utilities.Localization.LocalizeString(sSocializationAuraPath)
					};
				}

				/// <summary>
				/// Names the entry after the aura BuffToRemove reports, falling back to the
				/// Creative label.
				/// </summary>
				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					Sim actor = parameters.Actor as Sim;
					BuffNames buffNames = BuffToRemove(actor);
					return buffNames switch
					{
						BuffNames.FairyAuraProjectingMind => LocalizeString("Mind"), 
						BuffNames.FairyAuraProjectingSoothe => LocalizeString("Soothe"), 
						BuffNames.FairyAuraProjectingCreative => LocalizeString("Creative"), 
						_ => LocalizeString("Creative"), 
					};
				}

				/// <summary>
				/// Reports one aura buff, checked in the order Creative, Mind, Soothe. It returns
				/// Undefined for a non-Sim actor, a missing buff manager, or no aura. If several
				/// auras were present, each run would report only the first.
				/// </summary>
				public BuffNames BuffToRemove(IActor actor)
				{
					if (!(actor is Sim sim))
					{
						return BuffNames.Undefined;
					}
					BuffManager buffManager = sim.BuffManager;
					if (buffManager == null)
					{
						return BuffNames.Undefined;
					}
					if (buffManager.HasElement(BuffNames.FairyAuraProjectingCreative))
					{
						return BuffNames.FairyAuraProjectingCreative;
					}
					if (buffManager.HasElement(BuffNames.FairyAuraProjectingMind))
					{
						return BuffNames.FairyAuraProjectingMind;
					}
					if (buffManager.HasElement(BuffNames.FairyAuraProjectingSoothe))
					{
						return BuffNames.FairyAuraProjectingSoothe;
					}
					return BuffNames.Undefined;
				}

				public InteractionVisualTypes GetVisualType => InteractionVisualTypes.Trait;

				public ResourceKey GetTraitIcon(Sim actor, GameObject target)
				{
					return ResourceKey.CreatePNGKey("trait_Fairy_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
				}
			}

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Sims3.Gameplay.Utilities.Localization.LocalizeString(sLocalizationKey + "/StopAura:" + name, parameters);
			}

			/// <summary>
			/// Reads the aura to remove through the Singleton cast to Definition and removes it. It
			/// returns true whenever that cast works, whatever RemoveElement did.
			/// </summary>
			protected override bool Run()
			{
				if (Singleton is Definition definition)
				{
					BuffNames buff = definition.BuffToRemove(Actor);
					Actor.BuffManager.RemoveElement(buff);
					return true;
				}
				return false;
			}

			public static readonly SoloSimInteractionDefinition<StopAura> Singleton;

			/// <summary>
			/// The Singleton is created here, so Run's cast of it to Definition succeeds.
			/// </summary>
			static StopAura()
			{
				Singleton = new Definition();
			}
		}
	}
}
