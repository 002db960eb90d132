/*
 * Tracks one current upgrade on a game object, plus partial progress toward a goal upgrade, and
 * runs the timed attempt a Sim makes to install it. StartUpgrade decides the outcome from the
 * Sim's Handiness skill at the start and sets how long the attempt may run. StopUpgrade then calls
 * GetUpgradeResult, which measures elapsed game minutes to decide whether the work finished or was
 * cancelled, and carries leftover progress into the next attempt at the same goal. A static table
 * filled by ParseUpgradeData supplies each upgrade's display string and difficulty. The nested
 * tinkering interaction rolls weighted outcomes on each loop and can apply a random upgrade, start
 * a fire, break the object or shock the Sim.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using static Sims3.Gameplay.Objects.Alchemy.MagicWand;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;
using StyledNotification = Sims3.UI.StyledNotification;

namespace Sims3.Gameplay.ObjectComponents
{
    /// <summary>
    /// Component attached to an upgradable object; it holds at most one current upgrade at a time,
    /// and setting a new one replaces the old.
    /// </summary>
    [Version(1)]
    public class UpgradableComponent : StaticObjectComponent
    {
        /// <summary>
        /// Prefix for localization keys; ParseUpgradeData joins it with the upgrade's enum name to
        /// build each upgrade's display key.
        /// </summary>
        private const string sLocalizationKey = "Gameplay/ObjectComponents/Upgrade";

        /// <summary>
        /// Per-upgrade entry in the static table: a difficulty value and the localization key of
        /// the upgrade's display name.
        /// </summary>
        [Persistable(false)]
        private class UpgradeData
        {
            public string mLocalizationKey;
            public int mUpgradeDifficulty;

            public UpgradeData(int difficulty, string locKey)
            {
                mUpgradeDifficulty = difficulty;
                mLocalizationKey = locKey;
            }
        }

        /// <summary>
        /// Static table keyed by upgrade, filled only by ParseUpgradeData; it is not per-object
        /// state. Lookups for upgrades missing from it fall back to an empty string or zero
        /// difficulty.
        /// </summary>
        [Persistable(false)]
        static Dictionary<Upgrade, UpgradeData> sUpgradeData = new Dictionary<Upgrade, UpgradeData>();

        #region Upgrade Types

        private const uint kUpgradeableComponentKey = 101229855U;
        private const uint kCurrentUpgradeKey = 101230277U;
        /// <summary>
        /// Length in game minutes that the current attempt may run, chosen in StartUpgrade by
        /// outcome and already scaled by the remaining fraction.
        /// </summary>
        float mUpgradeTime = 0;
        /// <summary>
        /// Fraction of work still left toward mGoalUpgrade, from 0 to 1; 1 means nothing done yet.
        /// It is reset to 1 when the goal changes or an attempt finishes.
        /// </summary>
        public float mUpgradePercentageRemaining = 1f;
        /// <summary>
        /// Game time when StartUpgrade began the attempt; GetUpgradeResult measures elapsed minutes
        /// from here.
        /// </summary>
        DateAndTime mUpgradeStartTime;

        //handiness value captured at the time this interaction starts
        Handiness mHandySkill;
        /// <summary>
        /// Upgrade currently in effect; Upgrade.None means the object has no upgrade.
        /// </summary>
        private Upgrade mCurrentUpgrade;
        /// <summary>
        /// Upgrade being worked toward; it survives a cancelled attempt so that resuming keeps the
        /// partial progress.
        /// </summary>
        private Upgrade mGoalUpgrade;
        [Tunable, TunableComment("Glow on progress meter during upgrade. (None, Weak, Strong)")]
        static ProgressMeter.GlowType kUpgradeGlow = ProgressMeter.GlowType.Weak;

        /// <summary>
        /// Outcome of the latest attempt. It is set in StartUpgrade, may be changed to Cancelled by
        /// GetUpgradeResult, and is read by PlayStopUpgradeAnim.
        /// </summary>
        public UpgradeResult UpgradeResult;

        /// <summary>
        /// Upgrades this object accepts. It stays null unless a constructor supplies a list, and
        /// the tinker and debug interactions then offer nothing.
        /// </summary>
        private List<Upgrade> mPossibleUpgrades = null;

        #endregion

        #region Message Strings

        /// <summary>
        /// Prepends the upgrade localization prefix and a colon to the given name before
        /// localizing.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:"+name, parameters);
        }

        #endregion

        #region Plug-In Info Schema

        /// <summary>
        /// Keys of the static table, which means only upgrades that ParseUpgradeData accepted.
        /// </summary>
        public static IEnumerable<Upgrade> AllAvailableUpgrades
        {
            get
            {
                return sUpgradeData.Keys;
            }
        }

        public static int NumAvailableUpgrades
        {
            get
            {
                return sUpgradeData.Keys.Count;
            }
        }

        static ResourceKey sWindmillKey = GlobalFunctions.CreateProductKey("Windmill");
        static ResourceKey sSolarPanelKey1 = new ResourceKey(NameGuidMap.GetGuidByName("SolarPanel2x2_Toyota"), (uint)832458525, (uint)16777216);
        static ResourceKey sSolarPanelKey2 = new ResourceKey(NameGuidMap.GetGuidByName("SolarPanel2x2_Renault"), (uint)832458525, (uint)16777216);

        /// <summary>
        /// Reads the "Upgrades" table of the UpgradableComponent XML data and adds a row only when
        /// its product version is installed and its Upgrade column names a value other than None.
        /// Because Dictionary.Add throws on a repeated key, each upgrade may appear in only one
        /// accepted row, and a second call would throw for every entry already present.
        /// </summary>
        public static void ParseUpgradeData()
        {
            // get the xml file
                XmlDbData data = XmlDbData.ReadData("UpgradableComponent", true);
            if (data != null)
            {
                XmlDbTable table;
                ProductVersion productVersion;
                Upgrade upgradeName;
                int upgradeDifficulty;

                // Upgrades
                if (data.Tables.TryGetValue("Upgrades", out table))
                {
                    foreach (XmlDbRow row in table.Rows)
                    {
                        // if this pack is disabled, or available, skip adding this upgrade type
                        if (row.TryGetEnum<ProductVersion>("ProductVersion", out productVersion, ProductVersion.Undefined)
                            && GameUtils.IsInstalled(productVersion))
                        {
                            if (row.TryGetEnum<Upgrade>("Upgrade", out upgradeName, Upgrade.None) && upgradeName != Upgrade.None)
                            {
                                // MoreEffecient is accepted only when the windmill product can be
                                // found in the build/buy catalog; every other upgrade skips this
                                // lookup.
                                if ((upgradeName != Upgrade.MoreEffecient) || (UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Object, sWindmillKey) != null))
                                {
                                    // A row with no UpgradeDifficulty column gets a difficulty of
                                    // 0.
                                    upgradeDifficulty = row.GetInt("UpgradeDifficulty", 0);
                                    sUpgradeData.Add(upgradeName, new UpgradeData(upgradeDifficulty, sLocalizationKey + ":" + upgradeName.ToString()));
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        public override System.Type BaseType { get { return typeof(UpgradableComponent); } }

        public bool HasUpgrade
        {
            get { return ((mCurrentUpgrade != Upgrade.None) ? true : false); }
        }

        public Upgrade CurrentUpgrade
        { 
            get { return mCurrentUpgrade; }
            // Fires the change callback with the old and new values on every assignment, even when
            // the value does not change. Only the constructor that takes a callback sets one.
            set
            {
                Upgrade oldUpgrade = mCurrentUpgrade;
                mCurrentUpgrade = value;
                if (mUpgradeChanged != null)
                {
                    mUpgradeChanged(oldUpgrade, mCurrentUpgrade);
                }
            }
        }

        public List<Upgrade> PossibleUpgrades
        {
            get { return mPossibleUpgrades; }
        }

        /// <summary>
        /// Each of these flags is true only while its own upgrade is the current one, so at most
        /// one of them can be true at a time.
        /// </summary>
        public bool Unbreakable
        { 
            get { return (mCurrentUpgrade == Upgrade.Unbreakable) ? true : false; }
        }
        public bool ChangeFireColor
        {
            get { return (mCurrentUpgrade == Upgrade.ChangeFireColor) ? true : false; }
        }
        public bool AutoLight
        {
            get { return (mCurrentUpgrade == Upgrade.AutoLight) ? true : false; }
        }
        public bool ImprovedCrushing
        {
            get { return (mCurrentUpgrade == Upgrade.ImprovedCrushing) ? true : false; }
        }
        public bool Fireproof
        {
            get { return (mCurrentUpgrade == Upgrade.Fireproof) ? true : false; }
        }
        public bool ImprovedCookingQuality
        {
            get { return (mCurrentUpgrade == Upgrade.ImprovedCookingQuality) ? true : false; }
        }
        public bool FasterCooking
        {
            get { return (mCurrentUpgrade == Upgrade.FasterCooking) ? true : false; }
        }
        public bool Silent
        {
            get { return (mCurrentUpgrade == Upgrade.Silent) ? true : false; }
        }
        public bool BoostedChannelsOnTV
        {
            get { return (mCurrentUpgrade == Upgrade.BoostedChannelsOnTV) ? true : false; }
        }
        public bool Graphics
        {
            get { return (mCurrentUpgrade == Upgrade.Graphics) ? true : false; }
        }
        public bool SoupUpSpeakers
        {
            get { return (mCurrentUpgrade == Upgrade.SoupUpSpeakers) ? true : false; }
        }
        public bool WireHouseWithSpeakers
        {
            get { return (mCurrentUpgrade == Upgrade.WireHouseWithSpeakers) ? true : false; }
        }
        public bool AutoWater
        {
            get { return (mCurrentUpgrade == Upgrade.AutoWater) ? true : false; }
        }

        /// <summary>
        /// Virtual so that a subclass can report self-cleaning by other means than the current
        /// upgrade.
        /// </summary>
        public virtual bool SelfCleaning
        {
            get { return (mCurrentUpgrade == Upgrade.SelfCleaning) ? true : false; }
        }
        public bool ImprovedMemory
        {
            get { return (mCurrentUpgrade == Upgrade.ImprovedMemory) ? true : false; }
        }
        public bool PerfectTeleportation
        {
            get { return (mCurrentUpgrade == Upgrade.PerfectTeleportation) ? true : false; }
        }
        public bool FlavorEnhancement
        {
            get { return (mCurrentUpgrade == Upgrade.FlavorEnhancement) ? true : false; }
        }
        public bool ImprovedPressing
        {
            get { return (mCurrentUpgrade == Upgrade.ImprovedPressing) ? true : false; }
        }
        public bool AlwaysGoodFortune
        {
            get { return (mCurrentUpgrade == Upgrade.AlwaysGoodFortune) ? true : false; }
        }
        public bool MoreEffecient
        {
            get { return (mCurrentUpgrade == Upgrade.MoreEffecient) ? true : false; }
        }
        public bool Inkinization
        {
            get { return (mCurrentUpgrade == Upgrade.Inkinization) ? true : false; }
        }
        public bool ImprovedFireAlarm
        {
            get { return (mCurrentUpgrade == Upgrade.ImprovedFireAlarm) ? true : false; }
        }
        public bool PolymerInjection
        {
            get { return (mCurrentUpgrade == Upgrade.PolymerInjection) ? true : false; }
        }
        public bool LookGoodMirrors
        {
            get { return (mCurrentUpgrade == Upgrade.LookGoodMirrors) ? true : false; }
        }
        public bool NeverLoses
        {
            get { return (mCurrentUpgrade == Upgrade.NeverLoses) ? true : false; }
        }
        public bool AutoFillWater
        {
            get { return (mCurrentUpgrade == Upgrade.AutoFillWater) ? true : false; }
        }
        public bool ImproveSpeaker
        {
            get { return (mCurrentUpgrade == Upgrade.ImproveSpeaker) ? true : false; }
        }
        public bool SingingSynthesizer
        {
            get { return (mCurrentUpgrade == Upgrade.SingingSynthesizer) ? true : false; }
        }
        public bool InertialStabilizer
        {
            get { return (mCurrentUpgrade == Upgrade.InertialStabilizer) ? true : false; }
        }
        public bool DimensionalGate
        {
            get { return (mCurrentUpgrade == Upgrade.DimensionalGate) ? true : false; }
        }
        public bool SpaceTravel
        {
            get { return (mCurrentUpgrade == Upgrade.SpaceTravel) ? true : false; }
        }
        public bool LaserCannons
        {
            get { return (mCurrentUpgrade == Upgrade.LaserCannons) ? true : false; }
        }
        public bool Glow
        {
            get { return (mCurrentUpgrade == Upgrade.Glow) ? true : false; }
        }
        public bool CosmicBowling
        {
            get { return (mCurrentUpgrade == Upgrade.CosmicBowling) ? true : false; }
        }
        public bool BrainEnhancementLevel2
        {
            get { return (mCurrentUpgrade == Upgrade.BrainEnhancementLevel2) ? true : false; }
        }
        public bool BrainEnhancementLevel3
        {
            get { return (mCurrentUpgrade == Upgrade.BrainEnhancementLevel3) ? true : false; }
        }
        public bool AutoFillKeg
        {
            get { return (mCurrentUpgrade == Upgrade.AutoFillKeg) ? true : false; }
        }
        public bool HouseboatAutoPilot
        {
            get { return (mCurrentUpgrade == Upgrade.HouseboatAutoPilot) ? true : false; }
        }
        public bool HouseboatEngineSpeed
        {
            get { return (mCurrentUpgrade == Upgrade.HouseboatEngineSpeed) ? true : false; }
        }
        public bool HouseboatFoghorn
        {
            get { return (mCurrentUpgrade == Upgrade.HouseboatFoghorn) ? true : false; }
        }

        /// <summary>
        /// Optional callback invoked by the CurrentUpgrade setter; ImportContent writes the field
        /// directly and does not fire it.
        /// </summary>
        private UpgradeChanged mUpgradeChanged;

        public UpgradableComponent()
        {
        }

        public UpgradableComponent(GameObject o)
            : base(o)
        {
        }

        public UpgradableComponent(GameObject o, List<Upgrade> possibleUpgrades)
            : base(o)
        {
            mPossibleUpgrades = possibleUpgrades;
        }
        
        public UpgradableComponent(GameObject o, UpgradeChanged upgradeChanged, List<Upgrade> possibleUpgrades)
            : base(o)
        {
            mUpgradeChanged = upgradeChanged;
            mPossibleUpgrades = possibleUpgrades;
        }

        /// <summary>
        /// Adds the magic-wand upgrade interaction to the owning object each time the component
        /// starts up.
        /// </summary>
        public override void OnStartup()
        {
            Owner.AddInteraction(MagicallyUpgrade.Singleton);
        }

        public override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            debugInteractions.Add(DEBUG_SetUpgrade.Singleton);
        }

        /// <summary>
        /// Builds the single timed stage that StartUpgrade later starts, so it must run first. When
        /// the same goal is being resumed, the stage is shortened by the remaining fraction; for
        /// example, a 120-minute upgrade with 0.25 left gets a 30-minute stage. For a new goal it
        /// uses the full tuned time, which matches StartUpgrade resetting the remaining fraction to
        /// 1.
        /// </summary>
        public void ConfigureStages(InteractionInstance inst, Handiness.UpgradeTuning tuning, Upgrade goalUpgrade)
        {
            float upgradeTime = tuning.UpgradeTime;

            if (mGoalUpgrade == goalUpgrade)
            {
                upgradeTime *= mUpgradePercentageRemaining;
            }

            TimedStage stage = new TimedStage(inst.GetInteractionName(), upgradeTime, false, true, true);

            inst.Stages = new List<Stage>(new Stage[] { stage });
        }

        /// <summary>
        /// Decides the outcome immediately and records how long the attempt may run;
        /// GetUpgradeResult later compares real elapsed time against that length. It also captures
        /// the Sim's Handiness skill, which GetUpgradeResult, PlayStopUpgradeAnim and DoPostSuccess
        /// all use, so it must be called before them.
        /// </summary>
        public UpgradeResult StartUpgrade(Upgrade goalUpgrade, InteractionInstance inst, Handiness.UpgradeTuning tuning)
        {
            Sim sim = inst.InstanceActor;

            // Switching to a different goal throws away any partial progress made on the previous
            // one.
            if (mGoalUpgrade != goalUpgrade)
            {
                mGoalUpgrade = goalUpgrade;
                mUpgradePercentageRemaining = 1.0f;
            }

            mHandySkill = sim.SkillManager.GetElement(SkillNames.Handiness) as Handiness;

            // The shock check comes before the success roll, so a shock wins over any skill
            // result.
            if (tuning.ShouldShockInPuddle && mHandySkill.ShouldElectrocute())
            {
                UpgradeResult = UpgradeResult.Shocked;

                // Super-quick duration, since this will be failing pretty much immediately
                mUpgradeTime = 1.0f;

                // Outfit change: Singed Worker
                BuffSinged.SetupSingedOutfit(sim);
                // Waits until the Sim has changed into the singed outfit before the stages start.
                Sim.SwitchOutfitHelper helper = new Sim.SwitchOutfitHelper(sim, OutfitCategories.Singed, 0);
                helper.Start();
                helper.Wait(false);
            }
            else if (mHandySkill.IsUpgradeSuccessful(InteractionTuning.GetAvailabilitySkillLevel(inst.InteractionObjectPair.Tuning, SkillNames.Handiness)))
            {
                UpgradeResult = UpgradeResult.Success;
                mUpgradeTime = tuning.UpgradeTime;
            }
            else
            {
                // Lucky and unlucky buffs each scale the chance that a failure is a bad one; if
                // both are present, both multipliers apply.
                float badFailureChance = tuning.BadFailureChance;

                BuffManager buffMan = sim.BuffManager;
                if (buffMan.HasLuckyBuff())
                    badFailureChance *= TraitTuning.FeelingLuckyTraitUpgradeBadFailureMultiplier;
                if (buffMan.HasUnluckyBuff())
                    badFailureChance *= TraitTuning.FeelingUnluckyTraitUpgradeBadFailureMultiplier;

                if (mHandySkill.IsUpgradeFailureBad(badFailureChance))
                    UpgradeResult = UpgradeResult.BadFailure;
                else
                    UpgradeResult = UpgradeResult.Failure;

                // A failed attempt runs for the skill's failure duration, worked out from the full
                // upgrade time, rather than for the full time.
                mUpgradeTime = mHandySkill.GetUpgradeFailureTime(tuning.UpgradeTime);
            }

            // Scales the chosen length to the work left; for example, a 60-minute success with 0.5
            // remaining becomes 30 minutes.
            mUpgradeTime *= mUpgradePercentageRemaining;

            // Recorded before the stages start so that elapsed time covers the whole stage. The
            // progress meter shown below starts at the completed fraction and lasts the
            // success-length time still needed, even on attempts that will fail earlier.
            mUpgradeStartTime = SimClock.CurrentTime();
            inst.StartStages();

            // Stop the interruption on bad failures
            if (UpgradeResult != UpgradeResult.Success)
            {
                // For every non-success outcome, this alarm ends the interaction once the
                // shortened failure or shock time has passed, so the Sim stops before the full
                // stage would complete.
                mScriptObject.AddAlarm(mUpgradeTime, TimeUnit.Minutes, delegate
                    {
                        inst.InstanceActor.AddExitReason(ExitReason.CanceledByScript);
                    },
                    "Failure Upgrade Alarm", AlarmType.DeleteOnReset);
            }

            // Start the progress meter
            ProgressMeter.ShowProgressMeter(sim, 1 - mUpgradePercentageRemaining, kUpgradeGlow, tuning.UpgradeTime * mUpgradePercentageRemaining);

            return UpgradeResult;
        }

        /// <summary>
        /// Works out the result first, which may set CurrentUpgrade, and then plays the matching
        /// animation; DoPostSuccess in that animation step reads the upgrade that was just set.
        /// </summary>
        public UpgradeResult StopUpgrade(InteractionInstance inst, Handiness.UpgradeTuning tuning)
        {
            Sim sim = inst.InstanceActor;

            UpgradeResult = GetUpgradeResult(tuning, sim);

            PlayStopUpgradeAnim(inst, sim);

            return UpgradeResult;
        }
        
        /// <summary>
        /// The name elapsedSeconds holds game minutes. Skill gain is proportional to elapsed time
        /// over the full tuned time; for example, 30 of 60 minutes at a rate of 10 gives 5 points.
        /// Shocked attempts give no points.
        /// </summary>
        public UpgradeResult GetUpgradeResult(Handiness.UpgradeTuning tuning, Sim s)
        {
            float elapsedSeconds = (float)SimClock.ElapsedTime(TimeUnit.Minutes, mUpgradeStartTime);
            float skillGain = elapsedSeconds / tuning.UpgradeTime * tuning.SkillGainRate;

            switch (UpgradeResult)
            {
                case UpgradeResult.Success:
                case UpgradeResult.Failure:
                case UpgradeResult.BadFailure:
                    // The fraction of this attempt's length still unused multiplies the stored
                    // remaining fraction. For example, if mUpgradeTime is 30, 15 minutes have
                    // passed and the remaining fraction is 0.5, the factor is 0.5 and 0.25 is
                    // left. If 40 minutes have passed, the factor goes negative and is clamped to
                    // 0.
                    float percentageComplete = (this.mUpgradeTime - elapsedSeconds) / this.mUpgradeTime;
                    this.mUpgradePercentageRemaining *= percentageComplete;

                    if (this.mUpgradePercentageRemaining < 0)
                    {
                        this.mUpgradePercentageRemaining = 0;
                    }

                    // Any leftover work means the attempt was interrupted, so the rolled outcome
                    // is replaced by Cancelled and the partial progress is kept for the next
                    // attempt.
                    if (this.mUpgradePercentageRemaining != 0)
                    {
                        UpgradeResult = UpgradeResult.Cancelled;
                    }
                    break;

                case UpgradeResult.Shocked:
                    skillGain = 0;
                    break;
            }

            // Every outcome except Cancelled completes the attempt, so progress starts fresh next
            // time.
            switch (this.UpgradeResult)
            {
                case UpgradeResult.Success:
                case UpgradeResult.Failure:
                case UpgradeResult.BadFailure:
                case UpgradeResult.Shocked:
                    this.mUpgradePercentageRemaining = 1.0f;
                    break;
            }

            mHandySkill.AddPoints(skillGain);

            // Stop the progress meter
            bool success = (UpgradeResult == UpgradeResult.Success) ? true : false;
            // The meter is hidden on every path; passing true shows it as a success only when the
            // upgrade completed.
            ProgressMeter.HideProgressMeter(s, success);

            // If the upgrade was a success, set the current upgrade and remove the goal upgrade
            if (success)
            {
                // Only a success moves the goal into place, through the setter, so the change
                // callback fires. The goal is then cleared.
                CurrentUpgrade = mGoalUpgrade;
                mGoalUpgrade = Upgrade.None;
            }

            return UpgradeResult;
        }

        public void PlayStopUpgradeAnim(InteractionInstance inst, Sim s)
        {
            // Opens the shared upgrade animation state machine; each outcome requests its own
            // state, and every path ends with the Exit state.
            inst.EnterStateMachine("upgrade", "Enter", "x", "upgradeobject");

            StateMachineClient smc = inst.mCurrentStateMachine;
            switch (UpgradeResult)
            {
                case UpgradeResult.Success:
                    // The success sound plays only for a Sim the player controls.
                    if (inst.InstanceActor.IsSelectable)
                    {
                        Audio.StartObjectSound(((IScriptObject)inst.Target).ObjectId, "sting_repair_success", false);
                    }
                    smc.RequestState("x", "upgradeSuccess");
                    // Must come after GetUpgradeResult has set CurrentUpgrade, because it reports
                    // mCurrentUpgrade.
                    DoPostSuccess(inst);
                    break;
                case UpgradeResult.BadFailure:
                    smc.SetParameter("badFailureShocks", false);
                    smc.RequestState("x", "upgradeBadFailure");
                    break;
                case UpgradeResult.Failure:
                    smc.RequestState("x", "upgradeFailure");
                    // A plain failure queues a copy of this interaction to run next, so the Sim
                    // tries again; Cancelled and BadFailure queue nothing.
                    InteractionInstance clone = inst.Clone();
                    inst.InstanceActor.InteractionQueue.AddNext(clone);
                    break;

                case UpgradeResult.Shocked:
                    // Robot-sims and singed sims are already considered badly shocked
                    if (s.SimDescription.IsRobot)
                    {
                        // Robot Sims are not harmed and instead gain the Energized buff from
                        // electricity.
                        smc.SetParameter("badFailureShocks", true);
                        smc.RequestState("x", "upgradeBadFailure");
                        s.BuffManager.AddElement(BuffNames.Energized, Origin.FromElectricity);
                    }
                    else if(s.BuffManager.HasElement(BuffNames.SingedElectricity) || s.TraitManager.HasElement(TraitNames.Unlucky))
                    {
                        // A Sim that is already singed by electricity or has the Unlucky trait
                        // dies by electrocution, and no failure animation state is requested.
                        s.Kill(SimDescription.DeathType.Electrocution, inst.Target as GameObject);
                    }
                    else
                    {
                        BuffSinged.SingeViaInteraction(inst as IOutfitChangeInteraction, Origin.FromUpgradeFailure);
                        smc.SetParameter("badFailureShocks", true);
                        smc.RequestState("x", "upgradeBadFailure");
                    }
                    // Reported to the skill on every shocked path, including the fatal one.
                    mHandySkill.SimShockedByUpgrade(inst.Target as GameObject);
                    break;
            }
            smc.RequestState("x", "Exit");
        }

        /// <summary>
        /// Credits the skill with the upgrade now in place, marks the target as worth coming to
        /// see, and sends the computer-improvement event only when the owning object is a computer.
        /// </summary>
        public void DoPostSuccess(InteractionInstance inst)
        {
            mHandySkill.UpgradeSuccess(mCurrentUpgrade, Owner);
            ComeAndSeeComponent.AddComeAndSeeComponent(inst.Target as GameObject, ComeAndSeeType.Upgraded);

            if (mScriptObject as IComputer != null)
            {
                EventTracker.SendEvent(EventTypeId.kComputerImprovement, null, mScriptObject);
            }
        }

        /// <summary>
        /// Returns 100 for the current upgrade, the floored completed percentage for the goal
        /// upgrade, and 0 for any other. For example, 0.375 remaining gives floor(62.5), which is
        /// 62.
        /// </summary>
        public int PercentComplete(Upgrade upgrade)
        {
            int percentComplete = 0;

            if (upgrade == mCurrentUpgrade)
                percentComplete = 100;
            else if (upgrade == mGoalUpgrade)
                percentComplete = (int)MathUtils.Floor(100f - (this.mUpgradePercentageRemaining * 100f));

            return percentComplete;
        }

        /// <summary>
        /// Sets the goal and the remaining fraction directly, without the reset that StartUpgrade
        /// applies on a goal change, so any progress value can be restored.
        /// </summary>
        public void SetPercentageComplete(Upgrade goalUpgrade, float upgradePerenatgeRemaining)
        {
            if (goalUpgrade != mGoalUpgrade)
                mGoalUpgrade = goalUpgrade;

            this.mUpgradePercentageRemaining = upgradePerenatgeRemaining;
        }

        #region Object Export/Import

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // An object with no upgrade writes no child block at all; ImportContent then finds no
            // child and leaves its own value unchanged.
            if (mCurrentUpgrade == Upgrade.None) return true;

            IPropertyStreamWriter childWriter = writer.CreateChild(kUpgradeableComponentKey);
            // The upgrade is stored as a single byte under the component's child key.
            childWriter.WriteByte(kCurrentUpgradeKey, (byte)mCurrentUpgrade);
            writer.CommitChild();
            return true;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            IPropertyStreamReader childReader = reader.GetChild(kUpgradeableComponentKey);
            byte num;
            // A missing child or value skips the import; a value read as the default of 0 is still
            // checked like any other.
            if (childReader != null && childReader.ReadByte(kCurrentUpgradeKey, out num, (byte)0))
            {
                byte upgradeValue = num;
                // Only values that Enum.IsDefined accepts are applied. The field is written
                // directly, so the change callback does not fire on import.
                if (Enum.IsDefined(typeof(Upgrade), upgradeValue))
                {
                    mCurrentUpgrade = (Upgrade)num;
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Queue label for an upgrade. It uses the "Replace" wording when an upgrade is already in
        /// place, but always uses the zero-percent strings, unlike GetInteractionName.
        /// </summary>
        public string GetInteractionQueueName(Upgrade upgradeType)
        {
            if (mCurrentUpgrade != Upgrade.None)
            {
                return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:ReplaceZero", GetUpgradeTypeString(mCurrentUpgrade), GetUpgradeTypeString(upgradeType));
            }
            else
            {
                return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:CompletePercentZero", GetUpgradeTypeString(upgradeType));
            }
        }

        /// <summary>
        /// Menu label for an upgrade. The percentage from PercentComplete is shown only when it is
        /// non-zero, and the "Replace" wording names the current upgrade when one exists.
        /// </summary>
        public string GetInteractionName(Upgrade upgradeType)
        {
            int upgradePercent = PercentComplete(upgradeType);

            if (mCurrentUpgrade != Upgrade.None)
            {
                if (upgradePercent == 0)
                    return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:ReplaceZero", GetUpgradeTypeString(mCurrentUpgrade), GetUpgradeTypeString(upgradeType));
                else
                    return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:Replace", GetUpgradeTypeString(mCurrentUpgrade), GetUpgradeTypeString(upgradeType), upgradePercent);
            }
            else
            {
                if (upgradePercent == 0)
                    return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:CompletePercentZero", GetUpgradeTypeString(upgradeType));
                else
                    return Localization.LocalizeString("Gameplay/ObjectComponents/Upgrade:CompletePercent", GetUpgradeTypeString(upgradeType), upgradePercent);
            }
        }

        /// <summary>
        /// Localized display name from the static table, or an empty string for an upgrade the
        /// table does not hold.
        /// </summary>
        public static string GetUpgradeTypeString(Upgrade upgradeType)
        {
            UpgradeData data;
            if (sUpgradeData.TryGetValue(upgradeType, out data))
            {
                return Localization.LocalizeString(data.mLocalizationKey);
            }
            return String.Empty;
        }

        /// <summary>
        /// Difficulty from the static table, or 0 for an upgrade the table does not hold.
        /// </summary>
        public static int GetUpgradeDifficulty(Upgrade upgradeType)
        {
            UpgradeData data;
            if (sUpgradeData.TryGetValue(upgradeType, out data))
            {
                return data.mUpgradeDifficulty;
            }
            
            return 0;
        }

        /// <summary>
        /// Signature of the callback that the CurrentUpgrade setter invokes with the old and new
        /// upgrade.
        /// </summary>
        public delegate void UpgradeChanged(Upgrade oldUpgrade, Upgrade newUpgrade);

        /// <summary>
        /// Debug interaction that sets the target's current upgrade straight to the chosen value,
        /// skipping the timed attempt and skill rolls.
        /// </summary>
        private sealed class DEBUG_SetUpgrade : ImmediateInteraction<Sim, GameObject>
        {
            protected override bool Run()
            {
                Target.Upgradable.CurrentUpgrade = (InteractionDefinition as Definition).SelectedUpgrade;

                // Helms need the call to CurrentUpgrade set in the class itself, but don't need the DEBUG_SetUpgrade
                if (Target is IHelm)
                {
                    Target.Upgradable.CurrentUpgrade = Upgrade.None;
                }

                return true;
            }
            /// <summary>
            /// Only this default definition is registered; AddInteractions expands it into one
            /// entry per possible upgrade.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, DEBUG_SetUpgrade>
            {
                /// <summary>
                /// The upgrade this menu entry applies; the default definition keeps the enum
                /// default.
                /// </summary>
                public Upgrade SelectedUpgrade = default(Upgrade);
                public string[] MenuPath = null;
                public string MenuText = string.Empty;

                public Definition()
                {
                }

                /// <summary>
                /// Builds one menu entry named after the upgrade's enum value, placed under the
                /// given submenu path.
                /// </summary>
                public Definition(string path, Upgrade chosenUpgrade)
                {
                    this.MenuText = chosenUpgrade.ToString();
                    MenuPath = new string[] { path };
                    SelectedUpgrade = chosenUpgrade;
                }

                /// <summary>
                /// Returns null for the default definition, since only the per-upgrade entries have
                /// a path.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return MenuPath;
                }

                /// <summary>
                /// Adds nothing when the target has no upgradable component or no list of possible
                /// upgrades. Otherwise it adds one entry for each upgrade, including the one
                /// already in place.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
                {
                    UpgradableComponent comp = target.UpgradableComponent;
                    if (comp != null)
                    {
                        if (comp.PossibleUpgrades != null)
                        {
                            foreach (Upgrade upgrade in comp.PossibleUpgrades)
                            {
                                Definition def = new Definition("AddUpgrade...", upgrade);
                                results.Add(new InteractionObjectPair(def, target));
                            }
                        }
                    }
                }

                protected override string GetInteractionName(Sim s, GameObject target, InteractionObjectPair interaction)
                {
                    return this.MenuText;
                }

                /// <summary>
                /// Always available, with no checks.
                /// </summary>
                protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
        #region TinkerInteraction

        /// <summary>
        /// Base for tinker interactions. StartTinkering captures the Sim's Handiness skill,
        /// TinkerLoopCallback rolls an outcome on each animation loop and ends the interaction when
        /// one applies, and StopTinkering plays and applies that outcome. StartTinkering must run
        /// first, because both later steps use the captured skill.
        /// </summary>
        public abstract class TinkerBaseInteraction<TObject> : Interaction<Sim, TObject>, IOutfitChangeInteraction
            where TObject : GameObject
        {
            Handiness mHandySkill;
            /// <summary>
            /// Outcome of the latest roll. It stays Nothing unless a roll applied to this target,
            /// so StopTinkering does nothing in that case.
            /// </summary>
            TinkerResult mTinkResult = TinkerResult.Nothing;
            Sim.SwitchOutfitHelper mSwitchOutfitHelper;
            public Sim.SwitchOutfitHelper SwitchOutfitHelper
            {
                get
                {
                    return mSwitchOutfitHelper;
                }
                // Replacing the helper disposes the previous one, and assigning the same helper
                // again does nothing, so it is not disposed while still in use.
                set
                {
                    if (mSwitchOutfitHelper == value)
                        return;

                    if (mSwitchOutfitHelper != null)
                        mSwitchOutfitHelper.Dispose();

                    mSwitchOutfitHelper = value;
                }
            }
            /// <summary>
            /// Setting the helper to null disposes any outfit change still held before the base
            /// cleanup runs.
            /// </summary>
            public override void Cleanup()
            {
                SwitchOutfitHelper = null;
                base.Cleanup();
            }

            public void StartTinkering(Sim s)
            {
                mHandySkill = s.SkillManager.GetElement(SkillNames.Handiness) as Handiness;
                Tutorialette.TriggerLesson(Lessons.Tinkering, s);
            }

            public void StopTinkering()
            {
                // Always sends the tinkered event, then applies the stored outcome. Nothing, or
                // any value not listed, only plays the entered state machine.
                EnterStateMachine("upgrade", "Enter", "x", "upgradeobject");

                EventTracker.SendEvent(EventTypeId.kTinkeredWithObject, Actor);

                switch (mTinkResult)
                {
                    case TinkerResult.Fire:
                        mCurrentStateMachine.SetParameter("badFailureShocks", false);
                        mCurrentStateMachine.RequestState("x", "upgradeBadFailure");
                        // The fire is placed one forward vector in front of the target's position.
                        FireManager.AddFire(Target.Position + Target.ForwardVector);
                        break;
                    case TinkerResult.Breakage:
                        mCurrentStateMachine.SetParameter("badFailureShocks", false);
                        mCurrentStateMachine.RequestState("x", "upgradeBadFailure");
                        Target.Repairable.BreakObject();
                        break;
                    case TinkerResult.Electrocution:
                        // Same shock handling as an upgrade shock: robots are energized, Sims
                        // already singed or with the Unlucky trait die, and all others are singed.
                        if (Actor.SimDescription.IsRobot)
                        {
                            mCurrentStateMachine.SetParameter("badFailureShocks", true);
                            mCurrentStateMachine.RequestState("x", "upgradeBadFailure");
                            Actor.BuffManager.AddElement(BuffNames.Energized, Origin.FromElectricity);
                        }
                        else if(Actor.BuffManager.HasElement(BuffNames.SingedElectricity) || Actor.TraitManager.HasElement(TraitNames.Unlucky))
                        {
                           Actor.Kill(SimDescription.DeathType.Electrocution, Target);
                        }
                        else
                        {
                            mCurrentStateMachine.SetParameter("badFailureShocks", true);
                            BuffSinged.SingeViaInteraction(this, Origin.FromUpgradeFailure);
                            mCurrentStateMachine.RequestState("x", "upgradeBadFailure");
                        }
                        mHandySkill.SimShockedByUpgrade(Target);
                        break;
                    case TinkerResult.Upgrade:
                        UpgradableComponent upgradeComp = Target.Upgradable;
                        // The picked upgrade excludes the one in place; Definition.Test only
                        // offers tinkering while at least one other possible upgrade exists.
                        Upgrade upgradeToFinish = PickRandomUpgrade(upgradeComp);

                        // If tinkering lands on the upgrade being worked toward, that goal is
                        // cleared because it is now complete.
                        if (upgradeToFinish == upgradeComp.mGoalUpgrade)
                            upgradeComp.mGoalUpgrade = Upgrade.None;

                        // Assigned through the setter so that the change callback fires.
                        upgradeComp.CurrentUpgrade = upgradeToFinish;

                        mCurrentStateMachine.RequestState("x", "upgradeSuccess");
                        mHandySkill.UpgradeSuccess(upgradeComp.CurrentUpgrade, Target);
                        if (Actor.IsSelectable)
                        {
                            Audio.StartObjectSound(Target.ObjectId, "sting_repair_success", false);
                        }

                        // Show a message that this object is now better
                        string upgradeName = UpgradableComponent.GetUpgradeTypeString(upgradeToFinish);
                        // Shows a system notification, localized for the Sim's gender, naming the
                        // Sim and the new upgrade.
                        string notifText = Localization.LocalizeString(Actor.IsFemale, "Gameplay/ObjectComponents/UpgradableComponent:TinkerUpgrade", Actor, upgradeName);
                        StyledNotification.Format format = new StyledNotification.Format(notifText, Target.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                        StyledNotification.Show(format);

                        ComeAndSeeComponent.AddComeAndSeeComponent(Target, ComeAndSeeType.Upgraded);

                        if (Target as IComputer != null)
                        {
                            EventTracker.SendEvent(EventTypeId.kComputerImprovement, null, Target);
                        }
                        break;

                    case TinkerResult.Nothing:
                    default:
                        break;
                }
            }

            /// <summary>
            /// Chooses uniformly from a copy of the possible upgrades with the current one removed,
            /// so the component's own list is not changed. Returns None if nothing remains.
            /// </summary>
            private Upgrade PickRandomUpgrade(UpgradableComponent comp)
            {
                Upgrade result = Upgrade.None;
                List<Upgrade> possibleUpgrades = (new List<Upgrade>(comp.PossibleUpgrades));

                //We don't need to include our current upgrade as a random selection
                if (comp.CurrentUpgrade != Upgrade.None)
                    possibleUpgrades.Remove(comp.CurrentUpgrade);

                if (possibleUpgrades.Count > 0)
                {
                    result = RandomUtil.GetRandomObjectFromList(possibleUpgrades);
                }
                return result;
            }

            /// <summary>
            /// The order of these values matches the order of the ticket tables in
            /// RollDiceForTinkerResult, which casts a table index straight to this enum.
            /// </summary>
            public enum TinkerResult
            {
                Nothing = 0,
                Fire,
                Breakage,
                Electrocution,
                Upgrade
            }

            /// <summary>
            /// Rolls an outcome each loop. An outcome that does not suit this target is turned back
            /// into Nothing, so tinkering carries on. Any accepted outcome ends the interaction,
            /// and StopTinkering then applies it.
            /// </summary>
            public void TinkerLoopCallback(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                mTinkResult = RollDiceForTinkerResult();

                RepairableComponent thisComp = Target.Repairable;

                // Electrocution applies only to objects whose repairable type is Electrical.
                if (mTinkResult == TinkerResult.Electrocution && thisComp != null && (thisComp.ObjectRepairableType == RepairableComponent.RepairableType.Electrical))
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }
                // Fire applies only when the target has a fire type and a repairable component
                // that is neither plumbing nor miscellaneous.
                if (mTinkResult == TinkerResult.Fire && Target.GetFireType() > FireType.None && thisComp != null && thisComp.ObjectRepairableType != RepairableComponent.RepairableType.Plumbing && thisComp.ObjectRepairableType != RepairableComponent.RepairableType.Miscellaneous)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }
                // Breakage applies only when the repairable component reports that the object can
                // break.
                if (mTinkResult == TinkerResult.Breakage && thisComp != null && thisComp.CanBreak())
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                // An upgrade roll always ends the loop, since Definition.Test already ensured a
                // choice exists.
                if (mTinkResult == TinkerResult.Upgrade)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                mTinkResult = TinkerResult.Nothing;
            }

            /// <summary>
            /// Weighted ticket draw: each outcome's tickets for the current skill level are summed,
            /// and a random number is matched against running totals. For example, with tickets 5,
            /// 1, 1, 1 and 2, the totals are 5, 6, 7, 8 and 10; a draw up to 5 gives Nothing, a
            /// draw of 6 gives Fire, and a draw of 9 or 10 gives Upgrade.
            /// </summary>
            public TinkerResult RollDiceForTinkerResult()
            {
                // The ticket tables are indexed by skill level minus one, so level 1 reads the
                // first entry.
                int index = mHandySkill.SkillLevel - 1;
                int[] chanceArray = {Handiness.kTinkerNumTicketsNothing[index], 
                                     Handiness.kTinkerNumTicketsFire[index],
                                     Handiness.kTinkerNumTicketsBreakage[index],
                                     Handiness.kTinkerNumTicketsElectrocution[index], 
                                     Handiness.kTinkerNumTicketsUpgrade[index]};

                int maxOutcome = 0;
                for (int i = 0; i <= (int)TinkerResult.Upgrade; i++)
                    maxOutcome += chanceArray[i];

                int getOutcome = RandomUtil.GetInt(maxOutcome);

                int curOutcome = 0;
                for (int i = 0; i <= (int)TinkerResult.Upgrade; i++)
                {
                    curOutcome += chanceArray[i];
                    if (getOutcome <= curOutcome)
                        return (TinkerResult)i;
                }
                // Reached only when the draw exceeds every running total.
                return TinkerResult.Nothing;
            }

            protected abstract class Definition<TInteraction> : InteractionDefinition<Sim, TObject, TInteraction>
                where TInteraction : InteractionInstance, new()
            {
                /// <summary>
                /// Offers tinkering only when the target is not in use, has an upgradable component
                /// that is not broken, and has a list of possible upgrades that still holds at
                /// least one upgrade besides the current one.
                /// </summary>
                protected override bool Test(Sim a, TObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InUse)
                    {
                        return false;
                    }

                    if (target.Upgradable == null)
                    {
                        return false;
                    }

                    //If this object is broken, then we can't upgrade it
                    if (target.Repairable != null && target.Repairable.Broken)
                    {
                        return false;
                    }

                    UpgradableComponent comp = target.Upgradable;
                    if (comp.PossibleUpgrades == null)
                    {
                        return false;
                    }
                    List<Upgrade> possibleUpgrades = (new List<Upgrade>(comp.PossibleUpgrades));

                    //We don't need to include our current upgrade as a valid result from tinkering
                    if (comp.CurrentUpgrade != Upgrade.None)
                        possibleUpgrades.Remove(comp.CurrentUpgrade);

                    // If we still have possible upgrades, continue looking at the integration result
                    if (possibleUpgrades.Count > 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
        #endregion
    }
}
