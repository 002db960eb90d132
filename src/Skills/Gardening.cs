/*
 * Records a Sim's gardening history and shows it in the skill journal: plantings, harvests per
 * plant with the best quality reached, perfect harvests, money earned and the largest money bag.
 * Planted and Harvested update the counters and the per-plant dictionary mHarvestCounts. The
 * nested tracked-stat and lifetime-opportunity classes keep a reference to the skill and read
 * those fields whenever the journal asks for text, so CreateSkillJournalInfo must run before
 * TrackedStats or LifetimeOpportunities return lists. ParseSkillData fills static per-level tables
 * that every instance shares. ExportContent and ImportContent save and load the counters under
 * fixed hash keys, and MergeTravelData takes them over from another instance.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI.Controller;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace.RouteDestinations;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.TuningValues;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Skills
{
	public class Gardening : Skill
	{
		/// <summary>
		/// Prefix for every journal string; the LocalizeString overloads append ":name" or
		/// "/collection:name" to it.
		/// </summary>
		private const string sLocalizationKey = "Gameplay/Skills/Gardening";

        [Persistable]
        public class PlantInfo
        {
            public int HarvestablesCount;
            public int MostExpensive;
            public Quality BestQuality = Quality.Any;
        }

        public int NumberBloomed
        {
            get
            {
                return mNumberBloomed;
            }
            set
            {
                mNumberBloomed = value;
            }
        }

        /// <summary>
        /// Threshold that IsMasterPlanter compares against the number of distinct names in
        /// mPlantsPlanted; the MasterPlanter reward text also shows it.
        /// </summary>
        public const int sTotalBaseGamePlants = 19;

        /// <summary>
        /// Property keys for ExportContent and ImportContent. Saved data is read back by these
        /// exact values, so changing one makes the stored field load as its default. GetSkillHash
        /// returns the first key.
        /// </summary>
        private const uint kHashGardeningSkill = 2550943741u;
        private const uint kHashNumberPlanted = 3385588054u;
        private const uint kHashNumberThingsHarvested = 2103180087u;
        private const uint kHashNumberPerfectHarvestables = 1251552691u;
        private const uint kHashMoneyMadeFromGardening = 3971022165u;
        private const uint kHashUnknownSeedsPlanted = 1206927755u;
        private const uint kHashHarvestCounts = 2244190016u;
        private const uint kHashMoneyBagCount = 2661003928u;
        private const uint kHashMoneyBagLargestValue = 2945472436u;
        private const uint kHashBotanicalBossIsNew = 2011437709u;
        private const uint kHashMasterFarmerIsNew = 1064227328u;
        private const uint kHashBestQualityHarvested = 130263470u;
        private const uint kHashPlantsPlanted = 3168316193u;

        /// <summary>
        /// Denominator of the unique-plants percentage that UniquePlantsPlanted computes.
        /// </summary>
        public static int sUniquePlants;

        /// <summary>
        /// IsBotanicalBoss compares mNumberPerfectHarvestables against this value, and the
        /// BotanicalBoss reward text shows it.
        /// </summary>
        [Tunable]
        static int kNumberPerfectHarvestablesForBotanicalBoss = 100;
        /// <summary>
        /// IsMasterFarmer compares the total harvest count against this value, and the MasterFarmer
        /// reward text shows it.
        /// </summary>
        [Tunable]
        static int kNumberHarvestablesForMasterFarmer = 1000;

		public Gardening(SkillNames guid)
			: base(guid)
		{
		}

        /// <summary>
        /// Each tracked-stat class keeps the owning skill and formats one of its fields each time
        /// Description is read, so the journal text follows the current counts without any refresh
        /// step.
        /// </summary>
        private class NumberPlanted : ITrackedStat
        {
            private Gardening mSkill;
            public NumberPlanted(Gardening skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("NumberPlanted", mSkill.mNumberPlanted);
                }
            }
        }

        private class UniquePlantsPlanted : ITrackedStat
        {
            private Gardening mSkill;
            public UniquePlantsPlanted(Gardening skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    // The ratio stays 0 when nothing has been planted yet (null list), so the stat
                    // reads 0 rather than failing.
                    double ratio = 0.0;
                    if (mSkill.mPlantsPlanted != null)
                    {
                        // Count only known plants - count up how many unique plants we planted, not just unique strings
                        int count = 0;
                        foreach (string planted in mSkill.mPlantsPlanted)
                        {
                            if (PlantDefinition.mDictionary.ContainsKey(planted))
                            {
                                count++;
                            }
                        }

                        // Only names that still resolve in PlantDefinition.mDictionary are
                        // counted. For example, 5 known names with sUniquePlants at 19 gives 5/19
                        // ≈ 0.263, which rounds to 0.26, and times 100 shows about 26.
                        ratio = (double)count / (double)Gardening.sUniquePlants;
                        ratio = Math.Round(ratio, 2) * 100;
                    }
                    return LocalizeString("UniquePlantsPlanted", ratio);
                }
            }
        }

        private class ItemsHarvested : ITrackedStat
        {
            private Gardening mSkill;
            public ItemsHarvested(Gardening skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("ItemsHarvested", mSkill.mNumberThingsHarvested);
                }
            }
        }

        private class PerfectsHarvested : ITrackedStat
        {
            private Gardening mSkill;
            public PerfectsHarvested(Gardening skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("PerfectsHarvested", mSkill.mNumberPerfectHarvestables);
                }
            }
        }

        private class UnknownSeeds : ITrackedStat
        {
            private Gardening mSkill;
            public UnknownSeeds(Gardening skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("UnknownSeeds", mSkill.mUnknownSeedsPlanted);
                }
            }
        }

        private class BestHarvestable : ITrackedStat
        {
            private Gardening mSkill;
            public BestHarvestable(Gardening skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    // Quality.Any is the starting value of mBestQualityHarvested, so it means no
                    // harvest has raised the record yet.
                    if (mSkill.mBestQualityHarvested == Quality.Any)
                    {
                        return LocalizeString("BestHarvestable", LocalizeString("NoneHarvested"));
                    }

                    return LocalizeString("BestHarvestable", QualityHelper.GetQualityLocalizedString(mSkill.mBestQualityHarvested));
                }
            }
        }

        private class MoneyMade : ITrackedStat
        {
            private Gardening mSkill;
            public MoneyMade(Gardening skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("MoneyMade", mSkill.mMoneyMadeFromGardening);
                }
            }
        }

        private class MoneyBagLargestValue : ITrackedStat
        {
            private Gardening mSkill;
            public MoneyBagLargestValue(Gardening skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("MoneyBagLargestValue", mSkill.mMoneyBagLargestValue);
                }
            }
        }

        /// <summary>
        /// Each lifetime-opportunity class asks the skill for Completed on every read and stores
        /// its IsNew flag on the skill, so the flag survives when the journal rebuilds these
        /// wrappers.
        /// </summary>
        private class MasterPlanter : ILifetimeOpportunity
        {
            private Gardening mSkill;
            public MasterPlanter(Gardening skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("MasterPlanterTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString("MasterPlanterDescription", sTotalBaseGamePlants);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    // The owning Sim description is passed as the format argument of the achieved
                    // text.
                    return LocalizeString("MasterPlanterAchieved", mSkill.mSkillOwner);
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsMasterPlanter();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mMasterPlanterIsNew;
                }
                set
                {
                    mSkill.mMasterPlanterIsNew = value;
                }
            }
        }

        private class BotanicalBoss : ILifetimeOpportunity
        {
            private Gardening mSkill;
            public BotanicalBoss(Gardening skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("BotanicalBossTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString("BotanicalBossDescription", kNumberPerfectHarvestablesForBotanicalBoss);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("BotanicalBossAchieved", mSkill.mSkillOwner);
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsBotanicalBoss();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mBotanicalBossIsNew;
                }
                set
                {
                    mSkill.mBotanicalBossIsNew = value;
                }
            }
        }

        private class MasterFarmer : ILifetimeOpportunity
        {
            private Gardening mSkill;
            public MasterFarmer(Gardening skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("MasterFarmerTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString("MasterFarmerDescription", kNumberHarvestablesForMasterFarmer);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("MasterFarmerAchieved", mSkill.mSkillOwner);
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsMasterFarmer();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mMasterFarmerIsNew;
                }
                set
                {
                    mSkill.mMasterFarmerIsNew = value;
                }
            }
        }

        /// <summary>
        /// Debug menu interaction under "Skills..." that puts each object from
        /// PlantHelper.DEBUG_CreateAllSeeds into the target Sim's inventory. Its test passes in
        /// every case, and Run returns true whether or not each TryToAdd succeeded.
        /// </summary>
        public sealed class DEBUG_GetAllSeeds : ImmediateInteraction<Sim, Sim>
        {
            [DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, DEBUG_GetAllSeeds>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Get All Seeds";
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Skills..." };
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();  

            protected override bool Run()
            {
                List<IGameObject> finalObjectsToAdd = PlantHelper.DEBUG_CreateAllSeeds();

                foreach(IGameObject obj in finalObjectsToAdd)
                {
                    Target.Inventory.TryToAdd(obj);
                }

                return true;
            }
        }

		#region Skill Overrides

        /// <summary>
        /// A Green Thumb Sim gets the part of the trait multiplier above 1 added to its gardening
        /// gain modifier; for example, a tuning of 1.5 adds 0.5.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            // Give the Green Thumb trait a sim boost.
            if (SkillOwner.TraitManager.HasElement(TraitNames.GreenThumb))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Gardening, TraitTuning.GardeningTraitSimSkillMultiplier - 1);
            }

            base.OnSkillAddition(suppressTNS);
        }

		/// <summary>
		/// After base setup, progress from the ChildGardening and Scouting skills is carried into
		/// this skill.
		/// </summary>
		public override void InitSkill()
		{
			base.InitSkill();

			// skill continuity from sub-skills to skills
			this.DoSkillBoostFromPreviousSkill(SkillNames.ChildGardening);
            this.DoSkillBoostFromPreviousSkill(SkillNames.Scouting);
		}


		// Number of random Seeds (of Common rarity) that Sims receive when first acquiring the Gardening skill.
		[Tunable, TunableComment("Number of random Seeds (of Common rarity) that Sims receive when first acquiring the Gardening skill.")]
		static int kNumSeedsOnAcquireGardeningSkill = 3;


		/// <summary>
		/// Builds keys such as "Gameplay/Skills/Gardening:NumberPlanted" and passes the parameters
		/// on for formatting.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(Gardening.sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Same as above with a collection segment, e.g. "Gameplay/Skills/Gardening/Foo:Bar".
		/// </summary>
		private static string LocalizeString(string collectionType, string name, params object[] parameters)
		{
			return Localization.LocalizeString(Gardening.sLocalizationKey + "/" + collectionType + ":" + name, parameters);
		}

		/*
		 * Called when skill level gains 1 level.
		 */
		public override void SkillLeveledUp()
		{
			// Only reaching level 1 grants starter seeds, and only to a Sim that is instantiated
			// and selectable. A Sim that is not in the world at that moment gets no seeds.
			if (SkillLevel == 1)
			{
				// create common seeds and add them to the Sim's inventory
				Sim ourSim = this.SkillOwner.CreatedSim;
				if (ourSim != null && ourSim.IsSelectable == true)
				{
					// The call asks for kNumSeedsOnAcquireGardeningSkill common seeds of neutral
					// quality whose type the player can see. If an inventory add fails, that seed
					// is skipped without a retry.
					List<IGameObject> seedsToGive = PlantHelper.CreateRandomPlantables(
						PlantRarity.Common,
						Quality.Neutral, 
						true, 
						false,
						PlayerDisclosure.Exposed, 
						kNumSeedsOnAcquireGardeningSkill);
					Inventory ourSimsInventory = ourSim.Inventory;
					foreach (IGameObject seedObject in seedsToGive)
					{
						ourSimsInventory.TryToAdd(seedObject);
					}
				}
			}

			// Send an event to the event tracker.
			EventTracker.SendEvent(EventTypeId.kGreenGardens, this.SkillOwner.CreatedSim);

			// Generate a message.
			base.SkillLeveledUp();
		}

        /// <summary>
        /// Starts at the no-harvest value, so the first harvest of any real quality replaces it.
        /// </summary>
        private Quality mBestQualityHarvested = Quality.Any;
        /// <summary>
        /// The IsNew flags start true so each opportunity shows as new until the journal clears it.
        /// </summary>
        private bool mMasterPlanterIsNew = true;
        private bool mBotanicalBossIsNew = true;
        private bool mMasterFarmerIsNew = true;
        private Gardening() 
        {
        }

        /// <summary>
        /// Both sounds are created on the target object and start looping at once. They are handed
        /// back by ref so the caller can stop them later.
        /// </summary>
        public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
        {
            //set up ambience sound
            classSound1 = new ObjectSound(targetGuid, "rhole_sci_school_loop");
            classSound1.StartLoop();

            //setup 1-shot oneshot
            classSound2 = new ObjectSound(targetGuid, "rhole_sci_school_oneshot");
            classSound2.StartLoop();
        }

        /// <summary>
        /// Whatever base.Clone carries over, the clone gets its own empty per-plant dictionary and
        /// planted-name list, so it holds no references to this instance's collections.
        /// </summary>
        public override Skill Clone(CAS.SimDescription owner)
        {
            Gardening gardeningClone = base.Clone(owner) as Gardening;

            gardeningClone.mHarvestCounts = new Dictionary<string, PlantInfo>();
            gardeningClone.mPlantsPlanted = new List<string>();

            return gardeningClone;
        }

        public override bool ParseSkillData(XmlDbTable skillData)
        {
            // The tables are static and hold MaxSkillLevel + 1 slots (levels 0 through
            // MaxSkillLevel). They are replaced before the null check, so a null table leaves them
            // all zero and the method returns false.
            WaterSkillPoints = new float[MaxSkillLevel + 1];
            WeedSkillPoints = new float[MaxSkillLevel + 1];
            FertilizeSkillPoints = new float[MaxSkillLevel + 1];
            QualityMultiplier = new float[4, MaxSkillLevel + 1];

            if (skillData != null)
            {
                int level = 0;
                foreach (XmlDbRow row in skillData.Rows)
                {
                    // Load values for the level.
                    level = row.GetInt("Level", MaxSkillLevel + 1);
                    if (level <= MaxSkillLevel)
                    {
                        // Try to load the values.
                        WaterSkillPoints[level] = row.GetFloat("WaterSkillPoints", 0);
                        WeedSkillPoints[level] = row.GetFloat("WeedSkillPoints", 0);
                        FertilizeSkillPoints[level] = row.GetFloat("FertilizeSkillPoints", 0);
                        // The first index of QualityMultiplier is rarity (0 common, 1 uncommon, 2
                        // rare, 3 special). A missing column defaults to 1, but a level with no
                        // row at all stays 0.
                        QualityMultiplier[0, level] = row.GetFloat("QualityMultiplierCommon", 1);
                        QualityMultiplier[1, level] = row.GetFloat("QualityMultiplierUncommon", 1);
                        QualityMultiplier[2, level] = row.GetFloat("QualityMultiplierRare", 1);
                        QualityMultiplier[3, level] = row.GetFloat("QualityMultiplierSpecial", 1);
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Records one harvested item. A plant's first harvest creates its entry with count 1 and
        /// that quality; later harvests add 1 and raise the best quality if this one is higher. The
        /// overall counters are updated before TestForNewLifetimeOpp, so the test sees the new
        /// totals. For example, the 100th perfect harvest makes IsBotanicalBoss true within the
        /// same call.
        /// </summary>
        public void Harvested(Quality quality, PlantDefinition def)
        {
            // The dictionary is created on first use, so it can be null on a fresh or cloned
            // skill.
            if (mHarvestCounts == null)
            {
                mHarvestCounts = new Dictionary<string, PlantInfo>();
            }

            PlantInfo value;
            if (!mHarvestCounts.TryGetValue(def.PlantName, out value))
            {
                value = new PlantInfo();
                value.HarvestablesCount = 1;
                value.BestQuality = quality;
                mHarvestCounts.Add(def.PlantName, value);
            }
            else
            {
                value.HarvestablesCount++;
                // PlantInfo's a class, so we don't need to update the dictionary.
                if (quality > value.BestQuality)
                {
                    value.BestQuality = quality;
                }
            }

            if (quality > mBestQualityHarvested)
            {
                mBestQualityHarvested = quality;
            }

            if (quality == Quality.Perfect)
            {
                mNumberPerfectHarvestables++;
            }
            mNumberThingsHarvested++;
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// A money bag counts as a normal harvest with Quality.Any. Its cash value is tracked
        /// separately, as a single highest value for the whole skill.
        /// </summary>
        public void MoneyBagHarvested(int value, PlantDefinition def)
        {
            Harvested(Quality.Any, def);

            if (value > mMoneyBagLargestValue)
            {
                mMoneyBagLargestValue = value;
            }
        }

        /// <summary>
        /// Adds to the same running total that MoneyEarned adds to.
        /// </summary>
        public void HarvestableSold(int value)
        {
            mMoneyMadeFromGardening += value;
        }

        /// <summary>
        /// Every planting raises mNumberPlanted, but mPlantsPlanted keeps each plant name only
        /// once. A concealed seed counts as unknown and gets no chart entry. A known seed gets an
        /// empty PlantInfo, so HasPlanted becomes true while HasHarvested is unaffected.
        /// </summary>
        public void Planted(Plant plant)
        {
            mNumberPlanted++;

            PlantableComponent plantable = plant.Seed.Plantable;
            string plantName = plantable.PlantDef.PlantName;
            if (mPlantsPlanted == null)
            {
                mPlantsPlanted = new List<string>();
            }
            // The name is added even when the seed is concealed, so concealed plantings also count
            // toward IsMasterPlanter.
            if (!mPlantsPlanted.Contains(plantName))
            {
                mPlantsPlanted.Add(plantName);
            }

            // If we don't know what it is, it isn't on the chart yet.
            if (plantable.PlayerKnowledgeOfPlantableType == PlayerDisclosure.Concealed)
            {
                mUnknownSeedsPlanted++;
            }
            else
            {
                // It's no longer a secret.  If we don't already know this secret, it's a new plant species to this sim.
                if (mHarvestCounts == null)
                {
                    mHarvestCounts = new Dictionary<string, PlantInfo>();
                }
                if (!mHarvestCounts.ContainsKey(plantName))
                {
                    mHarvestCounts.Add(plantName, new PlantInfo());
                }
            }

            // Make our plant have a booster if the current planter for it has some kind of plant booster tuned.
            // This allows the booster to be reapplied if you reload a plantable that was already planted.
            if (IsBotanicalBoss())
            {
                plant.PlantedByBotanicalBoss();
            }
            if (IsMasterPlanter())
            {
                plant.PlantedByMasterPlanter = true;
            }
        }

        /// <summary>
        /// Money reported through the base Skill path goes into the same total as HarvestableSold.
        /// </summary>
        public override void MoneyEarned(int money)
        {
            mMoneyMadeFromGardening += money;
        }

        /// <summary>
        /// Counts distinct stored names, whether or not they resolve to a PlantDefinition; for
        /// example, 19 distinct names gives true.
        /// </summary>
        public bool IsMasterPlanter()
        {
            if (mPlantsPlanted == null)
            {
                return false;
            }
            return (mPlantsPlanted.Count >= sTotalBaseGamePlants);
        }

        public bool IsBotanicalBoss()
        {
            return (mNumberPerfectHarvestables >= kNumberPerfectHarvestablesForBotanicalBoss);
        }

        public bool IsMasterFarmer()
        {
            return (mNumberThingsHarvested >= kNumberHarvestablesForMasterFarmer);
        }

        /// <summary>
        /// Reads the chart dictionary, not mPlantsPlanted, so a concealed-seed planting does not
        /// count until a harvest or a known planting adds the entry.
        /// </summary>
        public bool HasPlanted(string plantName)
        {
            return mHarvestCounts != null && mHarvestCounts.ContainsKey(plantName);
        }

        /// <summary>
        /// Entries can exist with a zero count after planting, so this looks for at least one entry
        /// with a count above 0 instead of testing whether the dictionary is empty.
        /// </summary>
        public bool HasHarvested()
        {
            if (mHarvestCounts != null)
            {
                foreach (PlantInfo value in mHarvestCounts.Values)
                {
                    if (value.HarvestablesCount > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Simulates the result of plannting a particular plant.  It will return false if you've already
        /// cheated and it's already in there.
        /// </summary>
        /// <param name="plantName"></param>
        /// <returns></returns>
        public bool DEBUG_SetHasPlanted(string plantName)
        {
            if (mHarvestCounts == null)
            {
                mHarvestCounts = new Dictionary<string, PlantInfo>();
            }
            if (mHarvestCounts.ContainsKey(plantName))
            {
                return false;
            }
            mHarvestCounts.Add(plantName, new PlantInfo());
            return true;
        }

        /// <summary>
        /// Null until CreateSkillJournalInfo has run.
        /// </summary>
        public override List<ITrackedStat> TrackedStats
        {
            get { return mTrackedStats; }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get { return mLifetimeOpportunities; }
        }

        /// <summary>
        /// Not saved; CreateSkillJournalInfo rebuilds these wrappers, and they read their values
        /// from the saved fields.
        /// </summary>
        [Persistable(false)]
        List<ITrackedStat> mTrackedStats;

        [Persistable(false)]
        List<ILifetimeOpportunity> mLifetimeOpportunities;

        /// <summary>
        /// Builds one journal row per chart entry whose name resolves to a PlantDefinition; names
        /// that do not resolve are skipped. The three columns match the three headers from
        /// HeaderInfo.
        /// </summary>
        public override List<ObjectPicker.TabInfo> SecondaryTabs
        {
            get
            {
                List<ObjectPicker.RowInfo> list = new List<ObjectPicker.RowInfo>();

                if (mHarvestCounts != null)
                {
                    foreach (KeyValuePair<string, PlantInfo> entry in mHarvestCounts)
                    {
                        PlantDefinition def = PlantDefinition.GetPlantDefinition(entry.Key);
                        if (def != null)
                        {
                            List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();

                            // Name
                            columns.Add(new ObjectPicker.ThumbAndTextColumn(def.GetThumbnailIcon(), def.Name));
                            columns[0].TooltipText = def.PlantDescription;

                            // Harvestables
                            PlantInfo item = entry.Value;
                            ObjectPicker.TextColumn countColumn = new ObjectPicker.TextColumn(item.HarvestablesCount.ToString());
                            // The numeric SortValue makes the column sort by number, not by text,
                            // where "10" would sort before "9".
                            countColumn.SortValue = item.HarvestablesCount;
                            columns.Add(countColumn);
                            columns[1].TooltipText = def.PlantDescription;

                            // Quality or money value.
                            string rating = "";
                            int ratingValue = 0;
                            // The Money Tree row compares the plant name and shows the largest
                            // money-bag value instead of a quality. That value is tracked once for
                            // the whole skill, not per plant.
                            if (def.PlantName == "Money Tree")
                            {
                                rating = EAText.GetMoneyString(mMoneyBagLargestValue);
                                ratingValue = mMoneyBagLargestValue;
                            }
                            else
                            {
                                // Plants that are charted but not harvested yet show the "none
                                // harvested" text, and their sort key is the integer value of
                                // Quality.Any.
                                if (item.BestQuality == Quality.Any)
                                {
                                    rating = LocalizeString("NoneHarvested");
                                }
                                else
                                {
                                    rating = QualityHelper.GetQualityLocalizedString(item.BestQuality);
                                }
                                ratingValue = (int)item.BestQuality;
                            }

                            ObjectPicker.TextColumn ratingColumn = new ObjectPicker.TextColumn(rating);
                            ratingColumn.SortValue = ratingValue;
                            columns.Add(ratingColumn);
                            columns[2].TooltipText = def.PlantDescription;

                            list.Add(new ObjectPicker.RowInfo(null, columns));
                        }
                    }
                }

                // All rows go into a single tab.
                return new List<ObjectPicker.TabInfo>(new ObjectPicker.TabInfo[] { new ObjectPicker.TabInfo("coupon", LocalizeString("PlantsTabName"), list) });
            }
        }

        /// <summary>
        /// The page argument is not used; the same three headers come back for every page, and the
        /// plant-name column is 200 wide.
        /// </summary>
        public override List<ObjectPicker.HeaderInfo> HeaderInfo(int page)
        {
            return new List<ObjectPicker.HeaderInfo>(new ObjectPicker.HeaderInfo[] {
				new ObjectPicker.HeaderInfo("Gameplay/Skills/Gardening:PlantName", "Gameplay/Skills/Gardening:PlantTooltip", 200),
				new ObjectPicker.HeaderInfo("Gameplay/Skills/Gardening:NumberName", "Gameplay/Skills/Gardening:NumberTooltip"),
				new ObjectPicker.HeaderInfo("Gameplay/Skills/Gardening:QualityName", "Gameplay/Skills/Gardening:QualityTooltip")
			});
        }

        /// <summary>
        /// Each call replaces both lists with new wrappers around this instance.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new NumberPlanted(this));
            mTrackedStats.Add(new UniquePlantsPlanted(this));
            mTrackedStats.Add(new ItemsHarvested(this));
            mTrackedStats.Add(new PerfectsHarvested(this));
            mTrackedStats.Add(new UnknownSeeds(this));
            mTrackedStats.Add(new BestHarvestable(this));
            mTrackedStats.Add(new MoneyMade(this));
            mTrackedStats.Add(new MoneyBagLargestValue(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new MasterPlanter(this));
            mLifetimeOpportunities.Add(new BotanicalBoss(this));
            mLifetimeOpportunities.Add(new MasterFarmer(this));
        }

        /// <summary>
        /// Per-level tables shared by all Gardening instances and indexed by skill level. They stay
        /// null until ParseSkillData runs.
        /// </summary>
        public static float[] WaterSkillPoints;
        public static float[] WeedSkillPoints;
        public static float[] FertilizeSkillPoints;

        /// <summary>
        /// Indexed as [rarity 0–3, skill level]; see ParseSkillData.
        /// </summary>
        public static float[,] QualityMultiplier;

        private int mNumberBloomed;
        private int mNumberPlanted;
        private int mNumberThingsHarvested;
        private int mNumberPerfectHarvestables;
        private int mMoneyMadeFromGardening;
        private int mUnknownSeedsPlanted;
        /// <summary>
        /// Created on first use by Harvested, Planted or DEBUG_SetHasPlanted, or replaced on
        /// import.
        /// </summary>
        private Dictionary<string, PlantInfo> mHarvestCounts;
        private int mMoneyBagLargestValue;
        /// <summary>
        /// Distinct plant names, in the order they were first planted.
        /// </summary>
        private List<string> mPlantsPlanted;

        /// <summary>
        /// Returns 0 for a name with no entry and for a skill with no chart yet.
        /// </summary>
        public int NumTimesHarvested(string ingName)
        {
            if (mHarvestCounts != null && mHarvestCounts.ContainsKey(ingName))
            {
                return mHarvestCounts[ingName].HarvestablesCount;
            }

            return 0;
        }

        /// <summary>
        /// Convenience overload for callers that do not need the created objects.
        /// </summary>
        public static bool AddHarvestablesToSimInventory(Sim sim, string key, int number)
        {
            List<IGameObject> foo = null;
            return AddHarvestablesToSimInventory(sim, key, number, ref foo);
        }

        /// <summary>
        /// Creates number objects for key: an ingredient when key is in
        /// IngredientData.NameToDataMap, otherwise a plantable non-ingredient. The whole batch goes
        /// into the inventory as one stack.
        /// </summary>
        public static bool AddHarvestablesToSimInventory(Sim sim, string key, int number, ref List<IGameObject> ingredientStack)
        {
            // On a null sim the method returns before replacing ingredientStack, so the caller's
            // list is left as it was.
            if (sim == null)
            {
                return false;
            }

            // The caller's list is always replaced here, not appended to.
            ingredientStack = new List<IGameObject>();
            for (int i = 0; i < number; i++)
            {
                // is it an ingredient?
                IGameObject plant = null;
                IngredientData data = null;
                if (IngredientData.NameToDataMap.TryGetValue(key, out data))
                {
                    plant = Ingredient.Create(data);
                }
                else // must be a non ingredient type.
                {
                    PlantableNonIngredientData seedData = PlantableNonIngredientData.GetSeedDataForName(key);
                    plant = PlantableNonIngredient.Create(seedData);
                }
                
                ingredientStack.Add(plant);
            }

            // A number of 0 or less creates nothing and returns false without touching the
            // inventory.
            if(ingredientStack.Count > 0 && sim.Inventory.TryToAddStack(ingredientStack))
                return true;
            else
                return false;
        }

        public int GetNumberPlanted()
        {
            return mNumberPlanted;
        }

        public int GetNumberHarvested()
        {
            return mNumberThingsHarvested;
        }

        public override uint GetSkillHash()
        {
            return kHashGardeningSkill;
        }

        /// <summary>
        /// Writes the base data first, then each field under its own key. The harvest chart goes
        /// through a child writer only when it exists, and CommitChild runs after Export so a
        /// failure inside the child shows up at the end. The base result is not checked, and the
        /// method returns true.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);

            writer.WriteInt32(kHashNumberPlanted, mNumberPlanted);
            writer.WriteInt32(kHashNumberThingsHarvested, mNumberThingsHarvested);
            writer.WriteInt32(kHashNumberPerfectHarvestables, mNumberPerfectHarvestables);
            writer.WriteInt32(kHashMoneyMadeFromGardening, mMoneyMadeFromGardening);
            writer.WriteInt32(kHashUnknownSeedsPlanted, mUnknownSeedsPlanted);
            writer.WriteInt32(kHashBestQualityHarvested, (int)mBestQualityHarvested);
            writer.WriteInt32(kHashMoneyBagLargestValue, mMoneyBagLargestValue);
            writer.WriteBool(kHashBotanicalBossIsNew, mBotanicalBossIsNew);
            writer.WriteBool(kHashMasterFarmerIsNew, mMasterFarmerIsNew);
            writer.WriteString(kHashPlantsPlanted, mPlantsPlanted.ToArray());

            if (mHarvestCounts != null)
            {
                HarvestCountsPropertyStreamWriter childWriter = new HarvestCountsPropertyStreamWriter();
                writer.AdoptChild(kHashHarvestCounts, childWriter);
                childWriter.Export(mHarvestCounts);
                // this will force it to fail at the very end if any child serializations failed.
                writer.CommitChild();
            }

            return true;
        }

        /// <summary>
        /// Keys that are missing load their defaults: 0 for counters and true for the IsNew flags.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);

            reader.ReadInt32(kHashNumberPlanted, out mNumberPlanted, 0);
            reader.ReadInt32(kHashNumberThingsHarvested, out mNumberThingsHarvested, 0);
            reader.ReadInt32(kHashNumberPerfectHarvestables, out mNumberPerfectHarvestables, 0);
            reader.ReadInt32(kHashMoneyMadeFromGardening, out mMoneyMadeFromGardening, 0);
            reader.ReadInt32(kHashUnknownSeedsPlanted, out mUnknownSeedsPlanted, 0);
            int bestQuality;
            reader.ReadInt32(kHashBestQualityHarvested, out bestQuality, 0);
            mBestQualityHarvested = (Quality)bestQuality;
            reader.ReadInt32(kHashMoneyBagLargestValue, out mMoneyBagLargestValue, 0);
            reader.ReadBool(kHashBotanicalBossIsNew, out mBotanicalBossIsNew, true);
            reader.ReadBool(kHashMasterFarmerIsNew, out mMasterFarmerIsNew, true);

            string[] plantsPlanted;
            reader.ReadString(kHashPlantsPlanted, out plantsPlanted);
            // A missing or empty saved array still leaves a non-null list, so Planted and
            // IsMasterPlanter find a list.
            if (plantsPlanted != null && plantsPlanted.Length > 0)
            {
                mPlantsPlanted = new List<string>(plantsPlanted);
            }
            else
            {
                mPlantsPlanted = new List<string>();
            }

            // The child reader is attached whether or not a chart was saved, and Import sets
            // mHarvestCounts through its out parameter.
            HarvestCountsPropertyStreamReader childReader = new HarvestCountsPropertyStreamReader();
            reader.AdoptChild(kHashHarvestCounts, childReader);
            childReader.Import(out mHarvestCounts);

            return true;
        }
        /// <summary>
        /// Counters are copied by value. The planted list and the harvest dictionary are assigned
        /// by reference, so after the merge both skills share the same collections.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            // Copy simple properties from base class
            base.MergeTravelData(skill);

            // Copy our unique properties to the new object.
            Gardening gardeningSkill = skill as Gardening;
            mNumberPlanted = gardeningSkill.mNumberPlanted;
            mNumberThingsHarvested = gardeningSkill.mNumberThingsHarvested;
            mNumberPerfectHarvestables = gardeningSkill.mNumberPerfectHarvestables;
            mMoneyMadeFromGardening = gardeningSkill.mMoneyMadeFromGardening;
            mUnknownSeedsPlanted = gardeningSkill.mUnknownSeedsPlanted;
            mBestQualityHarvested = gardeningSkill.mBestQualityHarvested;
            mMoneyBagLargestValue = gardeningSkill.mMoneyBagLargestValue;
            mBotanicalBossIsNew = gardeningSkill.mBotanicalBossIsNew;
            mMasterFarmerIsNew = gardeningSkill.mMasterFarmerIsNew;
            mPlantsPlanted = gardeningSkill.mPlantsPlanted;
            mHarvestCounts = gardeningSkill.mHarvestCounts;
        }
		#endregion
	}
}
