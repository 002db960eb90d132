/*
 * Implements the handiness skill: counts repairs, electrocutions and upgrades, rolls the chances
 * of shocks and failed upgrades, and feeds the skill journal. The counters live on the skill
 * object. Small nested stat and opportunity objects read them live, so the journal text and the
 * completion checks stay current without being saved themselves. CreateSkillJournalInfo builds
 * those nested objects and the upgrade dictionary. It must run before ObjectRepaired,
 * ShouldElectrocute or IsUpgradeSuccessful, which index the opportunity list by position (0
 * Electrician, 1 Plumber, 2 Tinkerer). ExportContent and ImportContent persist the counters under
 * fixed property hashes, and MergeTravelData adopts another instance's counters.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using NotificationStyle = Sims3.UI.StyledNotification.NotificationStyle;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Controllers;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Skill subclass whose random rolls are scaled by SkillLevel. Its three lifetime opportunities
    /// act as immunities: electrical shocks stop after Electrician, and upgrade failures stop after
    /// Tinkerer.
    /// </summary>
    public class Handiness : Skill
    {     
        //Tunable values
        #region Tunable Values
        //Formula for building your skill:
        // Initial chance to fail : A
        // chance to fail at level(L) = B - (B-A)/Sameh * (L - LevelUpgradeComplexity)
        [Tunable]
        [TunableComment("The chance of failing an upgrade at skill level equivalent to the Upgrade complexity plus the SamehFactor")]
        private static float UpgradeChanceFailMin = 20f;

        /// <summary>
        /// Used as the starting point of the failure line in IsUpgradeSuccessful, where SkillLevel
        /// equals the upgrade complexity.
        /// </summary>
        [TunableComment("The chance of failing an upgrade at the initial level when it can be done (the level of upgrade complexity).  Chance from 0 to 100")]
        [Tunable]
        private static float UpgradeChanceFailMax = 80;

        /// <summary>
        /// Divisor of the failure slope in IsUpgradeSuccessful. A value of zero or below skips the
        /// slope and leaves the chance at UpgradeChanceFailMin.
        /// </summary>
        [TunableComment("The number of levels above the level at which a sim can first upgrade the object at which the Sim would reach minimum chance of failure")]
        [Tunable]
        private static float SamehFactor = 7;

        /// <summary>
        /// Lower bound of the random percentage picked in GetUpgradeFailureTime.
        /// </summary>
        [Tunable]
        [TunableComment("The minimum percentage of the upgrade time that must pass before the failure occurs if there is going to be a failure")]
        private static float UpgradePercentFailTimeMin = 20;

        [TunableComment("The maximum percentage of the upgrade time that can pass before the failure occurs if there is going to be a failure")]
        [Tunable]
        private static float UpgradePercentFailTimeMax = 80;


        
        /// <summary>
        /// Exposed through MaxSkillBuildDiscount. No code in this class applies the discount.
        /// </summary>
        [Tunable]
        [TunableComment("If a sim in the household has the max handiness skill level this is the percent discount they will get.  Range: 0-1")]
        private static float kMaxSkillBuildDiscount = .5f;

        public float MaxSkillBuildDiscount
        {
            get
            {
                return kMaxSkillBuildDiscount;
            }
        }

        #endregion

        #region Lifetime Opportunity Consts
        /// <summary>
        /// Electrician completes when mElectricalObjectsRepaired reaches this count (&gt;=).
        /// </summary>
        [Tunable]
        static int kElectricalObjectsForLifetimeOpp = 50;
        /// <summary>
        /// Plumber completes when mPlumbingObjectsRepaired reaches this count.
        /// </summary>
        [Tunable]
        static int kPlumbingObjectsForLifetimeOpp = 50;
        /// <summary>
        /// Tinkerer completes when the number of distinct upgrade kinds in mUpgradesCompleted
        /// reaches this count.
        /// </summary>
        [Tunable]
        static int kUniqueUpgradesForLifetimeOpp = 10;
        #endregion
        #region LogicVars

        /// <summary>
        /// Prefix for every key built by LocalizeString and HeaderInfo, joined to the entry name
        /// with a colon.
        /// </summary>
        const string sLocalizationKey = "Gameplay/Skills/Handiness";
        static double sNumberOfUpgradeTypes = System.Enum.GetValues(typeof(Upgrade)).Length - 1; //Don't include Unknown in total number of possible upgrades --> SoupUp is the highest numbered, Unknown is the lowest

        /// <summary>
        /// Raised by electrocution checks that return true, by SimShockedByUpgrade and by
        /// FakeElectrocutions.
        /// </summary>
        int mTimesElectrocuted = 0;
        /// <summary>
        /// Counts every repair of any type, including types other than electrical or plumbing.
        /// </summary>
        int mNumberObjectsRepaired = 0;
        int mNumberObjectsUpgraded = 0;
        int mElectricalObjectsRepaired = 0;
        int mPlumbingObjectsRepaired = 0;
        /// <summary>
        /// Maps each upgrade kind to how many times it succeeded. Its Count is the unique-upgrade
        /// total. It stays null until CreateSkillJournalInfo or ImportUpgradesCompleted creates it.
        /// </summary>
        Dictionary<Upgrade, uint> mUpgradesCompleted = null;

        /// <summary>
        /// Backing stores for the IsNew flags of the three lifetime opportunities. They are saved
        /// and default to true on load.
        /// </summary>
        bool mElectricianIsNew = true;
        bool mPlumberIsNew = true;
        bool mTinkererIsNew = true;

        /// <summary>
        /// Not saved. Rebuilt by CreateSkillJournalInfo, because each entry only wraps this skill
        /// and reads its fields.
        /// </summary>
        [Persistable(false)]
        List<ITrackedStat> mTrackedStats;
        /// <summary>
        /// Not saved, and order matters: ObjectRepaired, ShouldElectrocute and IsUpgradeSuccessful
        /// read entries 0, 1 and 2 directly.
        /// </summary>
        [Persistable(false)]
        List<ILifetimeOpportunity> mLifetimeOpportunities;
        #endregion

        #region Hashes
        /// <summary>
        /// Property keys for ExportContent and ImportContent. Changing any value means previously
        /// saved data is no longer found and loads with the defaults instead.
        /// </summary>
        const UInt32 kHashHandinessSkill = 0x5BC762D1;
        const UInt32 kHashTimesElectrocuted = 0x4EE38A3A;
        const UInt32 kHashNumberObjectsRepaired = 0x0EA78A52;
        const UInt32 kHashNumberObjectsUpgraded = 0xA5C4F40E;
        const UInt32 kHashElectricalObjectsRepaired = 0xA3520925;
        const UInt32 kHashPlumbingObjectsRepaired = 0x3649B11B;
        const UInt32 kHashUpgradesCompleted = 0xCF34138D;
        const UInt32 kHashUpgradesCompletedCount = 0x0BD9B972;
        const UInt32 kHashElectricianIsNew = 0xA527A2A6;
        const UInt32 kHashPlumberIsNew = 0x0464B854;
        const UInt32 kHashTinkererIsNew = 0x708523B1;
        #endregion

        public int NumberObjectsUpgraded
        {
            get
            {
                return mNumberObjectsUpgraded;
            }
        }

        #region Skill Building and Initialization

        public Handiness(SkillNames guid)
            : base(guid)
        {
        }

        private Handiness()
        {
        }

        /// <summary>
        /// Applies the boost carried over from the Blocks skill before base initialization runs.
        /// </summary>
        public override void InitSkill()
        {            
            DoSkillBoostFromPreviousSkill(SkillNames.Blocks);       
            base.InitSkill();
        }

        /// <summary>
        /// Repair time for this sim's current level. The value comes from InterpolateSkillValue
        /// over minTime and maxTime, weighed by complexity.
        /// </summary>
        public float GetRepairTime(float minTime, float maxTime, int complexity)
        {
            return GetRepairTime(minTime, maxTime, complexity, SkillLevel);
        }

        /// <summary>
        /// Same calculation with skill level 0, giving the time for a sim that has no handiness.
        /// </summary>
        public static float GetNoHandySkillRepairTime(float minTime, float maxTime, int complexity)
        {
            return GetRepairTime(minTime, maxTime, complexity, 0);
        }

        static float GetRepairTime(float minTime, float maxTime, int complexity, int skillLevel)
        {

            return InterpolateSkillValue(minTime, maxTime, complexity, skillLevel);
        }

        #endregion

        #region Repairing Stuff

        /// <summary>
        /// Returns true when the matching lifetime opportunity was already complete before this
        /// repair. The check happens before the counter rises, so the repair that reaches the
        /// threshold still returns false. For example, with 49 electrical repairs it returns false
        /// and the count becomes 50; the next electrical repair returns true. Types other than
        /// electrical or plumbing return false and only raise the total.
        /// </summary>
        public bool ObjectRepaired(GameObject obj, RepairableComponent.RepairableType type)
        {
            bool doNoop = false;
            switch (type)
            {
                case RepairableComponent.RepairableType.Electrical:
                    if (mLifetimeOpportunities[0].Completed)
                    {
                        doNoop = true;
                    }
                    ++mElectricalObjectsRepaired;
                    break;
                case RepairableComponent.RepairableType.Plumbing:
                    if (mLifetimeOpportunities[1].Completed)
                    {
                        doNoop = true;
                    }
                    ++mPlumbingObjectsRepaired;
                    break;
            }
            // Runs after the per-type counter has changed, so a threshold crossed by this repair
            // is already visible.
            TestForNewLifetimeOpp();

            ++mNumberObjectsRepaired;

            return doNoop;
        }

        public int GetNumberObjectsRepaired()
        {
            return mNumberObjectsRepaired;
        }
        #endregion

        #region Electrocution

        #region Shock buff
        /// <summary>
        /// Check with no repair roll. It can only return true when the sim already has the singed
        /// buff or stands in a puddle.
        /// </summary>
        public bool ShouldElectrocute()
        {
            return ShouldElectrocute(0f, 0f, 0, false);
        }


        /// <summary>
        /// Repair check: the same conditions, plus a skill-scaled random roll.
        /// </summary>
        public bool ShouldElectrocute(float minChance, float maxChance, int complexity)
        {
            return ShouldElectrocute(minChance, maxChance, complexity, true);
        }

        bool ShouldElectrocute(float minChance, float maxChance, int complexity, bool isRepair)
        {
            // No instantiated sim, or a pregnant owner, is never shocked, and no count is
            // recorded.
            if (SkillOwner.CreatedSim == null || SkillOwner.IsPregnant)
            {
                return false;
            }

            // Completing Electrician (entry 0) makes the sim immune to every path below.
            if (mLifetimeOpportunities[0].Completed)
            {
                return false;
            }

            // Each true path increments mTimesElectrocuted before returning, so the journal stat
            // counts every positive check.
            if (SkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.SingedElectricity))
            {
                ++mTimesElectrocuted;
                return true;
            }
            else if (IsStandingInPuddle())
            {
                ++mTimesElectrocuted;
                return true;
            }
            else if (isRepair)
            {
                BuffManager buffsManager = SkillOwner.CreatedSim.BuffManager;
                // When both buffs are present, the unlucky multiplier replaces the lucky one
                // rather than combining with it. IsUpgradeSuccessful, by contrast, multiplies by
                // both.
                float multiplier = 1f;
                if (buffsManager.HasLuckyBuff())
                {
                    multiplier = TraitTuning.FeelingLuckyTraitShockMultiplier;
                }
                if (buffsManager.HasUnluckyBuff())
                {
                    multiplier = TraitTuning.FeelingUnluckyTraitShockMultiplier;
                }
                // Passes maxChance for skill level 0 and minChance for a level equal to
                // complexity, then rolls against the sim's SkillLevel. Both chances are scaled by
                // the buff multiplier first.
                bool shock = RandomUtil.InterpolatedChance(0, complexity, maxChance * multiplier, minChance * multiplier, SkillLevel);
                if (shock)
                {
                    ++mTimesElectrocuted;
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Finds the lot and tile under the sim's floor position and asks the world whether a
        /// puddle is there. It is false when the sim is not instantiated.
        /// </summary>
        public bool IsStandingInPuddle()
        {
            if (SkillOwner.CreatedSim != null)
            {
                LotLocation lotLoc = LotLocation.Invalid;
                ulong lotID = World.GetLotLocation(SkillOwner.CreatedSim.PositionOnFloor, ref lotLoc);
                if (World.HasPuddle(lotID, lotLoc))
                {
                    return true;
                }                
            }
            return false;
        }

        /// <summary>
        /// The counter rises even when no sim is instantiated. The fire manager is only told about
        /// the shock when a sim exists.
        /// </summary>
        public void SimShockedByUpgrade(GameObject gameObject)
        {           
            ++mTimesElectrocuted;
            Sim sim = SkillOwner.CreatedSim;
            if (sim != null)
            {
                FireManager.SimShockedBy(sim, gameObject);
            }                     
        }

        /// <summary>
        /// Adds to the electrocution count without any shock taking place. Negative values lower
        /// it.
        /// </summary>
        public void FakeElectrocutions(int numberOfElectrocutions)
        {
            mTimesElectrocuted += numberOfElectrocutions;
        }


        #endregion

        public int GetNumberTimesElectrocuted()
        {
            return mTimesElectrocuted;
        }
        #endregion

        #region SkillLevel and New Commodity TNS
        /// <summary>
        /// After base level-up handling, shows the max-level notification only if the sim is
        /// instantiated and the maximum level has been reached.
        /// </summary>
        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();
            // Show reached max level TNS
            Sim sim = SkillOwner.CreatedSim;
            if (sim != null)
            {
                if (ReachedMaxLevel())
                {
                    string reachedMaxLevelText = Localization.LocalizeString("Gameplay/Skills/Handiness:ReachedMaxLevelText", new object[]
					{
						mSkillOwner, base.Name
					});
                    sim.ShowTNSIfSelectable(reachedMaxLevelText, NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
                }
            }
        }
        #endregion SkillLevel and NewCommodity

        #region OnSkillAdjustment
        /// <summary>
        /// Trait modifiers are adjusted as offsets from 1. For example, a multiplier of 0.75
        /// subtracts 0.25 for AbsentMinded, and a Handy multiplier of 1.5 adds 0.5.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            // Check if we have a trait for building this skill faster/slower
            if (SkillOwner.TraitManager.HasElement(TraitNames.AbsentMinded))
            {
                SkillOwner.SkillManager.SubtractFromSkillGainModifier(SkillNames.Handiness, 1f - TraitTuning.AbsentMindedTraitSimSkillMultiplier);
            }
            if (SkillOwner.TraitManager.HasElement(TraitNames.Handy))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Handiness, TraitTuning.HandyTraitSimHandinessSkillMultiplier - 1f);
            }
            int previousSkillLevel = 0;
            // When a Blocks boost applies and notifications are allowed, this shows its own boost
            // message and then suppresses the generic one from the base class, so only one
            // appears.
            if (!suppressTNS && SkillBoostFromPreviousSkill(SkillNames.Blocks, out previousSkillLevel))
            {
                string msg = LocalizeString("SkillLearnedBoostFromBlocksText", new object[] {
						SkillOwner.CreatedSim, 
						SkillLevel
					});
                ShowTNSWindow(msg);
                suppressTNS = true;
            }
            base.OnSkillAddition(suppressTNS);
        }
        #endregion

        #region Upgrade Over-ride

        //Over-ride Skill Clone so the clone gets its own upgrade dictionary
        public override Skill Clone(SimDescription owner)
        {
            // The clone is given a new empty upgrade dictionary, so it holds no reference to this
            // skill's dictionary.
            Handiness handiness = base.Clone(owner) as Handiness;
            handiness.mUpgradesCompleted = new Dictionary<Upgrade,uint>();
            return handiness;
        }

        /// <summary>
        /// Returns true outright when Tinkerer (entry 2) is complete or the owner has the Handy
        /// trait. Otherwise it computes a failure percentage from the linear formula, scales it by
        /// luck buffs, and rolls for success. It reads the owner's instantiated sim for buffs.
        /// </summary>
        public bool IsUpgradeSuccessful(int complexity)
        {            
            float additionalSkillRequiredToBeSafe = SamehFactor;
            // Used only when SamehFactor is zero or below; otherwise the slope replaces it.
            float failChance = UpgradeChanceFailMin;
            if (mLifetimeOpportunities[2].Completed)
            {
                return true;
            }
            else
            {
                if (mSkillOwner.TraitManager.HasElement(TraitNames.Handy))
                {
                    return true;
                }
                if (additionalSkillRequiredToBeSafe > 0)
                {
                    // With the defaults (80, 20, 7): at SkillLevel 5 and complexity 3, the chance
                    // is 80 - 60/7*2 ≈ 62.86. At level = complexity + 7 it is exactly 20. Higher
                    // levels keep lowering it below 20, and at complexity + 10 it is about -5.71.
                    // Levels below complexity push it above 80.
                    failChance = UpgradeChanceFailMax - (UpgradeChanceFailMax - UpgradeChanceFailMin) / additionalSkillRequiredToBeSafe * (SkillLevel - complexity);
                }
                BuffManager buffsManager = mSkillOwner.CreatedSim.BuffManager;
                if (buffsManager.HasLuckyBuff())
                {
                    // Both multipliers apply in turn when both buffs are present.
                    failChance *= TraitTuning.FeelingLuckyTraitUpgradeFailureMultiplier;
                }
                if (buffsManager.HasUnluckyBuff())
                {
                    failChance *= TraitTuning.FeelingUnluckyTraitUpgradeFailureMultiplier;
                }
            }

            // Converts the failure percentage to a success percentage. For example, 62.86 becomes
            // a 37.14 chance. A negative failure chance gives a value over 100.
            return RandomUtil.RandomChance(100 - failChance);
        }

        /// <summary>
        /// Picks a uniform percentage between UpgradePercentFailTimeMin and
        /// UpgradePercentFailTimeMax. For example, a 15-minute upgrade at 50% fails after 7.5
        /// minutes.
        /// </summary>
        public float GetUpgradeFailureTime(float baseUpgradeTime)
        {
            float pctFailTime = RandomUtil.GetFloat(UpgradePercentFailTimeMin, UpgradePercentFailTimeMax);
            return (baseUpgradeTime * (pctFailTime / 100f));
        }

        /// <summary>
        /// Rolls the given percentage (0 to 100) to decide whether a failure is a bad one.
        /// </summary>
        public bool IsUpgradeFailureBad(float chance)
        {
            return RandomUtil.RandomChance(chance);
        }

        /// <summary>
        /// Records a successful upgrade. The first success of a kind stores a count of 1, sends the
        /// unique-upgrade event and rechecks opportunities, since only a new kind can move
        /// Tinkerer. Repeats only raise the stored count.
        /// </summary>
        public void UpgradeSuccess(Upgrade upgradeDone, GameObject upgradedObject)
        {
            ++mNumberObjectsUpgraded;
            uint count;
            if (!mUpgradesCompleted.TryGetValue(upgradeDone, out count))
            {
                mUpgradesCompleted.Add(upgradeDone, 1);
                EventTracker.SendEvent(EventTypeId.kUniqueUpgrade, SkillOwner.CreatedSim); //Keeping track for Opportunity
                TestForNewLifetimeOpp();

            }
            else
            {
                mUpgradesCompleted[upgradeDone] = count + 1;
            }

            //FireEvent for Opp
            if (upgradedObject != null)
            {
                Sim sim = SkillOwner.CreatedSim;
                EventTracker.SendEvent(new UpgradeObjectEvent(sim, upgradedObject, upgradeDone));
                // Speaker soup-ups send an extra event type in addition to the general upgrade
                // event.
                if (upgradeDone == Upgrade.SoupUpSpeakers)
                {
                    EventTracker.SendEvent(EventTypeId.kSoupedUpSpeakers, sim, upgradedObject);
                }
            }
        }

        /// <summary>
        /// Distinct upgrade kinds done. This is the value Tinkerer compares against its threshold.
        /// </summary>
        public int GetNumberUniqueUpgrades()
        {
            return mUpgradesCompleted.Count;
        }

        public int GetNumberTotalUpgrades()
        {
            return mNumberObjectsUpgraded;
        }
        #endregion

        #region Trackable Stats - warning: don't change, but feel free to append your own (but make sure to resave static xml)

        public override List<ITrackedStat> TrackedStats
        {
            get { return mTrackedStats; }
        }

        /// <summary>
        /// Each stat class holds this skill and formats one live field into a localized line
        /// whenever Description is read.
        /// </summary>
        class TimesElectrocuted : ITrackedStat
        {
            Handiness mSkill;
            public TimesElectrocuted(Handiness skill)
            {
                mSkill = skill;
            }
            public string Description
            {
                get
                {
                    return LocalizeString("TimesElectrocuted", new object[] {mSkill.mTimesElectrocuted});
                }
            }
        }

        class ObjectsRepaired : ITrackedStat
        {
            Handiness mSkill;
            public ObjectsRepaired(Handiness skill)
            {
                mSkill = skill;
            }
            public string Description
            {
                get
                {
                    return LocalizeString("ObjectsRepaired", new object[] { mSkill.mNumberObjectsRepaired });
                }
            }
        }

        class ObjectsUpgraded : ITrackedStat
        {
            Handiness mSkill;
            public ObjectsUpgraded(Handiness skill)
            {
                mSkill = skill;
            }
            public string Description
            {
                get
                {
                    return LocalizeString("ObjectsUpgraded", new object[] { mSkill.mNumberObjectsUpgraded });
                }
            }
        }

        class ElectriclaRepairs : ITrackedStat
        {
            Handiness mSkill;
            public ElectriclaRepairs(Handiness skill)
            {
                mSkill = skill;
            }
            public string Description
            {
                get
                {
                    return LocalizeString("ElectricalRepairs", new object[] { mSkill.mElectricalObjectsRepaired });
                }
            }
        }

        class PlumbingRepairs : ITrackedStat
        {
            Handiness mSkill;
            public PlumbingRepairs(Handiness skill)
            {
                mSkill = skill;
            }
            public string Description
            {
                get
                {
                    return LocalizeString("PlumbingRepairs", new object[] { mSkill.mPlumbingObjectsRepaired });
                }
            }
        }

        /// <summary>
        /// Reports the number of distinct upgrade kinds, not the total number of upgrades.
        /// </summary>
        class UniqueUpgrades : ITrackedStat
        {
            Handiness mSkill;
            public UniqueUpgrades(Handiness skill)
            {
                mSkill = skill;
            }
            public string Description
            {
                get
                {
                    return LocalizeString("UniqueUpgrades", new object[] { mSkill.mUpgradesCompleted.Count });
                }
            }
        }

        /// <summary>
        /// Shows what share of the currently available upgrade kinds this sim has completed. Only
        /// kinds listed in AllAvailableUpgrades count, so completed kinds outside that list add
        /// nothing.
        /// </summary>
        class UpgradePercentage : ITrackedStat
        {
            Handiness mSkill;
            public UpgradePercentage(Handiness skill)
            {
                mSkill = skill;
            }
            public string Description
            {
                get
                {
                    double beenDonePct = 0f;
                    // With no dictionary, no completed upgrades, or no available upgrades, the
                    // description shows 0.
                    if (mSkill.mUpgradesCompleted != null && mSkill.mUpgradesCompleted.Count > 0)
                    {
                        int numAvail = UpgradableComponent.NumAvailableUpgrades;
                        if (numAvail > 0)
                        {
                            int numComplete = 0;
                            foreach (Upgrade u in UpgradableComponent.AllAvailableUpgrades)
                            {
                                if (mSkill.mUpgradesCompleted.ContainsKey(u))
                                {
                                    ++numComplete;
                                }
                            }
                            beenDonePct = (double)numComplete / (double)numAvail;
                            // Rounds to two decimals before scaling. For example, 3 of 7 gives
                            // 0.4286, which rounds to 0.43 and is shown as 43.
                            beenDonePct = (Math.Round(beenDonePct, 2)) * 100;
                        }
                    }
                    return LocalizeString("UpgradePercentage", new object[] { beenDonePct });
                }
            }
        }

        #endregion

        #region Lifetime Opportunties
        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get { return mLifetimeOpportunities; }
        }

        /// <summary>
        /// Entry 0 of mLifetimeOpportunities. Completion is derived from the counter each time it
        /// is read, not stored.
        /// </summary>
        private class Electrician : ILifetimeOpportunity
        {
            Handiness mSkill;
            public Electrician(Handiness skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("ElectricianTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString("ElectricianDescription", kElectricalObjectsForLifetimeOpp);
                }
            }

            public string AchievedDescription
            {
               get
               {
                   return LocalizeString("ElectricianAchieved", mSkill.mSkillOwner);
               }
            }

            public bool Completed
            {
                get
                {
                    // Uses >=, so it stays complete once the threshold is passed.
                    return mSkill.mElectricalObjectsRepaired >= kElectricalObjectsForLifetimeOpp;
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mElectricianIsNew;
                }
                set
                {
                    mSkill.mElectricianIsNew = value;
                }
            }
        }

        /// <summary>
        /// Entry 1 of mLifetimeOpportunities, driven by mPlumbingObjectsRepaired.
        /// </summary>
        private class Plumber : ILifetimeOpportunity
        {
            Handiness mSkill;
            public Plumber(Handiness skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("PlumberTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString("PlumberDescription", kPlumbingObjectsForLifetimeOpp);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("PlumberAchieved", mSkill.mSkillOwner);
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.mPlumbingObjectsRepaired >= kPlumbingObjectsForLifetimeOpp;
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mPlumberIsNew;
                }
                set
                {
                    mSkill.mPlumberIsNew = value;
                }
            }
        }

        /// <summary>
        /// Entry 2 of mLifetimeOpportunities. It counts distinct upgrade kinds in
        /// mUpgradesCompleted, so repeating an upgrade never advances it.
        /// </summary>
        private class Tinkerer : ILifetimeOpportunity
        {
            Handiness mSkill;
            public Tinkerer(Handiness skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("TinkererTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString("TinkererDescription", kUniqueUpgradesForLifetimeOpp);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("TinkererAchieved", mSkill.mSkillOwner);
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.mUpgradesCompleted.Count >= kUniqueUpgradesForLifetimeOpp;
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mTinkererIsNew;
                }
                set
                {
                    mSkill.mTinkererIsNew = value;
                }
            }
        }
        #endregion

        #region Skill Gain
        /// <summary>
        /// Tinker tables: one entry per skill level from 1 to 10. Fire, Breakage and Electrocution
        /// tickets apply only to objects that can catch fire, break or are electric.
        /// </summary>
        [Tunable]
        [TunableComment("Number of sim minutes between checks for a tinker result")]
        public static int kMinutesPerTinkerDiceRoll = 30;

        [TunableComment("Number of tickets the Nothing Tinker result has for each handiness skill level, 1-10")]
        [Tunable]
        public static int[] kTinkerNumTicketsNothing = new int[] { 85, 85, 85, 85, 85, 85, 85, 85, 85, 85 };
        [Tunable]
        [TunableComment("Number of tickets the Fire Tinker result has for each handiness skill level if the object can catch on fire")]
        public static int[] kTinkerNumTicketsFire = new int[] { 2, 2, 2, 2, 2, 2, 2, 2, 2, 2 };
        [TunableComment("Number of tickets the Breakage Tinker result has for each handiness skill level, if the object is breakable")]
        [Tunable]
        public static int[] kTinkerNumTicketsBreakage = new int[] { 5, 5, 5, 5, 5, 5, 5, 5, 5, 5 };
        [TunableComment("Number of tickets the Electrocution  Tinker result has for each handiness skill level, if the object is electric")]
        [Tunable]
        public static int[] kTinkerNumTicketsElectrocution = new int[] { 4, 4, 4, 4, 4, 4, 4, 4, 4, 4 };
        /// <summary>
        /// Only the Upgrade tickets grow with level. When every result applies, Upgrade holds 13 of
        /// 109 tickets at level 1 and 202 of 298 at level 10.
        /// </summary>
        [Tunable]
        [TunableComment("Number of tickets the Upgrade Tinker result has for each handiness skill level")]
        public static int[] kTinkerNumTicketsUpgrade = new int[] { 13, 18, 27, 40, 57, 78, 103, 132, 165, 202 };
        #endregion

        /// <summary>
        /// Per-object upgrade settings. The field values are only defaults for each instance.
        /// </summary>
        public class UpgradeTuning
        {
            [TunableComment("Set to True if the object should shock the Sim if sim is standing in a puddle during upgrade.  False otherwise")]
            public bool ShouldShockInPuddle = false;

            [TunableComment("The amount of time it takes to do the upgrade in minutes")]
            public float UpgradeTime = 15;

            /// <summary>
            /// Multiplied by the upgrade's progress, from 0 to 1, to give skill points. For
            /// example, half progress at the default rate gives 2.5 points.
            /// </summary>
            [TunableComment("Skill points gained when for one upgrade.  We figure out your progress from 0-1 and multiply by this to give you skill points.")]
            public float SkillGainRate = 5;

            [TunableComment("Range: 0 to 100 float, The chance IF a regular failure occurs, that it is a bad failure")]
            public float BadFailureChance = 20f;
        }

        #region Tabbed picker support
        /// <summary>
        /// Builds one journal row per completed upgrade kind. Each row has three columns (name,
        /// upgradeable objects, difficulty icons) that share one tooltip.
        /// </summary>
        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                List<RowInfo> rows = new List<RowInfo>();
                ulong groupId = ResourceUtils.HashString64("w_handiness_32");
                foreach (KeyValuePair<Upgrade, uint> pair in mUpgradesCompleted)
                {
                    // Skipped, so the row count can be one less than the unique-upgrade count.
                    if (pair.Key == Upgrade.MoreEffecient)
                    {
                        continue; //Not landlord upgrade - shouldn't put this here
                    }

                    List<ColumnInfo> columns = new List<ColumnInfo>();
                    string upgradeKeyName = pair.Key.ToString();
                    // Tooltip keys are built from the enum name, so every shown upgrade kind needs
                    // matching Tooltip and UpgradeableObjects localization entries.
                    string finalTooltip = LocalizeString("Tooltip"+upgradeKeyName) + "\n" + LocalizeString("NumberSuccessfullyCompleted", (int)pair.Value);
                    columns.Add(new TextColumn(UpgradableComponent.GetUpgradeTypeString(pair.Key)));
                    columns[0].TooltipText = finalTooltip;
                    
                    columns.Add(new TextColumn(LocalizeString("UpgradeableObjects"+upgradeKeyName)));
                    columns[1].TooltipText = finalTooltip;

                    // The difficulty value picks how many of the five images are shown, from the
                    // handiness icon group hashed just above.
                    columns.Add(new FiveImageColumn(groupId, UpgradableComponent.GetUpgradeDifficulty(pair.Key)));
                    columns[2].TooltipText = finalTooltip;

                    rows.Add(new RowInfo(null, columns));
                }
                return new List<TabInfo>(new TabInfo[] { new TabInfo("coupon", LocalizeString("TabName"), rows) });
            }
        }

        /// <summary>
        /// Column headers for the tab, in the same order as the row columns. The first two have
        /// fixed widths of 125 and 275; the third uses the default width.
        /// </summary>
        public override List<HeaderInfo> HeaderInfo(int page)
        {
            return new List<HeaderInfo>(new HeaderInfo[] { new HeaderInfo(sLocalizationKey + ":UpgradeName", sLocalizationKey + ":UpgradeTooltip", 125), new HeaderInfo(sLocalizationKey + ":ObjectsName", sLocalizationKey + ":ObjectsToolTip", 275), new HeaderInfo(sLocalizationKey + ":RatingName", sLocalizationKey + ":RatingTooltip") });
        }
        #endregion

        #region CreateSkillJournalInfo
        /// <summary>
        /// Must run before the repair, shock and upgrade checks. It keeps any existing upgrade
        /// dictionary and rebuilds the unsaved stat and opportunity lists; the opportunity order
        /// fixes their indices.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            if (mUpgradesCompleted == null)
            {
                mUpgradesCompleted = new Dictionary<Upgrade, UInt32>();
            }

            // Journal stats appear in this insertion order.
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new ObjectsRepaired(this));
            mTrackedStats.Add(new ElectriclaRepairs(this));
            mTrackedStats.Add(new PlumbingRepairs(this));
            mTrackedStats.Add(new ObjectsUpgraded(this));
            mTrackedStats.Add(new UniqueUpgrades(this));
            mTrackedStats.Add(new UpgradePercentage(this));
            mTrackedStats.Add(new TimesElectrocuted(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new Electrician(this));
            mLifetimeOpportunities.Add(new Plumber(this));
            mLifetimeOpportunities.Add(new Tinkerer(this));
        }
        #endregion

        #region Persistable

        public override uint GetSkillHash()
        {
            return kHashHandinessSkill;
        }

        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            // Writes the base skill data first, then this skill's counters, the upgrade arrays and
            // the opportunity flags, each under its own hash.
            base.ExportContent(writer);
            writer.WriteInt32(kHashTimesElectrocuted, mTimesElectrocuted);
            writer.WriteInt32(kHashNumberObjectsRepaired, mNumberObjectsRepaired);
            writer.WriteInt32(kHashNumberObjectsUpgraded, mNumberObjectsUpgraded);          
            writer.WriteInt32(kHashElectricalObjectsRepaired, mElectricalObjectsRepaired);
            writer.WriteInt32(kHashPlumbingObjectsRepaired, mPlumbingObjectsRepaired);
            ExportUpgradesCompleted(writer);
            writer.WriteBool(kHashElectricianIsNew, mElectricianIsNew);
            writer.WriteBool(kHashPlumberIsNew, mPlumberIsNew);
            writer.WriteBool(kHashTinkererIsNew, mTinkererIsNew);

            return true;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            // Missing keys fall back to the passed defaults: 0 for counters and true for the IsNew
            // flags.
            base.ImportContent(reader);
            reader.ReadInt32(kHashTimesElectrocuted, out mTimesElectrocuted, 0);
            reader.ReadInt32(kHashNumberObjectsRepaired, out mNumberObjectsRepaired, 0);
            reader.ReadInt32(kHashNumberObjectsUpgraded, out mNumberObjectsUpgraded, 0);
            reader.ReadInt32(kHashElectricalObjectsRepaired, out mElectricalObjectsRepaired, 0);
            reader.ReadInt32(kHashPlumbingObjectsRepaired, out mPlumbingObjectsRepaired, 0);
            // Merges into the existing dictionary rather than replacing it, so entries already
            // present keep their counts.
            ImportUpgradesCompleted(reader);
            reader.ReadBool(kHashElectricianIsNew, out mElectricianIsNew, true);
            reader.ReadBool(kHashPlumberIsNew, out mPlumberIsNew, true);
            reader.ReadBool(kHashTinkererIsNew, out mTinkererIsNew, true);

            return true;
        }

        /// <summary>
        /// Writes the dictionary as two parallel arrays, keys and counts, where index i of each
        /// describes the same upgrade. Nothing is written when the dictionary is null.
        /// </summary>
        private bool ExportUpgradesCompleted(IPropertyStreamWriter writer)
        {
            if (mUpgradesCompleted == null)
            {
                return true;
            }
            ushort[] upgradeTypes = new ushort[mUpgradesCompleted.Count];
            uint[] quantityUpgradesCompleted = new uint[mUpgradesCompleted.Count];
            int i = 0;
            foreach (KeyValuePair<Upgrade, UInt32> upgradePair in mUpgradesCompleted)
            {
                // Keys are stored as their numeric value after a byte conversion.
                // ImportUpgradesCompleted reads them back through the same byte conversion, so
                // both sides must change together.
                upgradeTypes[i] = (byte)upgradePair.Key;
                quantityUpgradesCompleted[i] = upgradePair.Value;
                ++i;
            }

            writer.WriteUint16(kHashUpgradesCompleted, upgradeTypes);
            writer.WriteUint32(kHashUpgradesCompletedCount, quantityUpgradesCompleted);

            return true;            
        }

        /// <summary>
        /// Rebuilds the dictionary from the two parallel arrays. Entries with a count of zero are
        /// skipped, and if a kind repeats, the first entry wins.
        /// </summary>
        private bool ImportUpgradesCompleted(IPropertyStreamReader reader)
        {
            if (mUpgradesCompleted == null)
            {
                mUpgradesCompleted = new Dictionary<Upgrade, uint>();
            }

            ushort[] upgradeTypes;
            reader.ReadUint16(kHashUpgradesCompleted, out upgradeTypes);

            uint[] quantities;
            reader.ReadUint32(kHashUpgradesCompletedCount, out quantities);

            for (int i = 0; i < upgradeTypes.Length; ++i)
            {
                UInt32 number = quantities[i];
                Upgrade upgradeType = (Upgrade)(byte)upgradeTypes[i];
                if (number != 0 && mUpgradesCompleted.ContainsKey(upgradeType) == false)
                {
                    mUpgradesCompleted.Add(upgradeType, number);
                }
            }

            return true;
        }

        /// <summary>
        /// Takes every counter and flag from the other instance. The upgrade dictionary is shared
        /// by reference afterwards, so later upgrades recorded through either instance show up in
        /// both.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);

            Handiness handiness = skill as Handiness;
            mTimesElectrocuted = handiness.mTimesElectrocuted;
            mNumberObjectsRepaired = handiness.mNumberObjectsRepaired;
            mNumberObjectsUpgraded = handiness.mNumberObjectsUpgraded;
            mElectricalObjectsRepaired = handiness.mElectricalObjectsRepaired;
            mPlumbingObjectsRepaired = handiness.mPlumbingObjectsRepaired;
            mUpgradesCompleted = handiness.mUpgradesCompleted;
            mElectricianIsNew = handiness.mElectricianIsNew;
            mPlumberIsNew = handiness.mPlumberIsNew;
            mTinkererIsNew = handiness.mTinkererIsNew;
        }

        #endregion

        #region Localization
        /// <summary>
        /// Builds the full key as sLocalizationKey, a colon and the name. The nested journal
        /// classes use this to format their text.
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        #endregion
    }
}
