/*
 * Tracks a Sim's nectar-making history as a skill. It keeps counters for bottles made, glasses
 * drunk, sales, fruit used and grape squishing, plus a distinct list of served Sim IDs, the set of
 * distinct fruit mixes made and a short list of the most valuable nectars. Gameplay calls such as
 * MadeXBottles, UsedFruits, SquishGrapes and NectarTypeMade update these fields and then run the
 * lifetime-opportunity check, whose four opportunities compare against the tunables. The nested
 * stat and opportunity classes hold a back reference to the skill and format its live values for
 * the skill journal. ExportContent and ImportContent save and load every field under fixed hash
 * keys, with the top-nectar list passing through NectarBottleInfoWriter and
 * NectarBottleInfoReader, which must agree on field order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Sims3;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Pools;
using Sims3.Metadata;

using Vector3 = Sims3.SimIFace.Vector3;

using Sims3.Gameplay.Tutorial;
using Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Skills
{
    public class NectarSkill : Skill
    {
        #region Tunables
        [Tunable, TunableComment("Number of bottles made into nectar to get nectar master")]
        public static int kBottlesMadeForNectarMaster = 200;
        [Tunable, TunableComment("Number of grapes used required to become a Vine Vizard")]
        public static int kGrapesUsedForVineVizard = 400;
        [Tunable, TunableComment("Extra bottles per batch made by a nectar master")]
        public static int kExtraBottlesNectarMaster = 3;
        [Tunable, TunableComment("Number of batches of fruit to squish before you get flavorful feet")]
        public static int kBatchesSquishedForFlavorfulFeet = 20;
        [Tunable, TunableComment("Number of different mixes required to be a mix master")]
        public static int kMixesForMixMaster = 30;
        [Tunable, TunableComment("value multiplier for being squished by someone with flavorful feet")]
        public static float kFlavorfulFeetValueMultiplier = 1.4f;
        /// <summary>
        /// IsVineVizard sums the owner's Gardening harvest counts for every name here; a grape
        /// variety missing from this array does not count toward that total.
        /// </summary>
        [Tunable, TunableComment("Array of plant names that count as grapes for the amount harvested for vine vizard")]
        public static string[] kGrapeTypeNames = new string[] {"Grape Vine", "Grape Vine Char", "Grape Vine Mer", 
            "Grape Vine Blanc", "Grape Vine Blue", "Grape Vine Cab", "Grape Vine Pin" };

        /// <summary>
        /// Cap applied in NectarTypeMade: after sorting, entries past this index are removed, so
        /// with 3 only the three highest base values remain.
        /// </summary>
        [Tunable, TunableComment("Number of nectars to keep information on")]
        public static int kNumberMostValuableNectarsStored = 3;
        #endregion

        #region Skill Specific Datastructures
        /// <summary>
        /// Saved record of one nectar type. The fruit hash identifies it, and NectarTypeMade keeps
        /// only the highest base value seen for that hash.
        /// </summary>
        [Persistable]
        public class NectarBottleInfo : IComparable
        {
            public UInt32 mFruitHash;
            public String mBottleName;
            /// <summary>
            /// Maps an ingredient key to its count; the keys are looked up in
            /// IngredientData.NameToDataMap when the journal tab is built.
            /// </summary>
            public Dictionary<String, int> mIngredientList;
            public int mBaseValue;

            /// <summary>
            /// Parameterless constructor used by NectarBottleInfoReader, which fills the fields
            /// afterward.
            /// </summary>
            public NectarBottleInfo()
            {
            }

            /// <summary>
            /// Stores the dictionary reference as given, so later changes to that dictionary show
            /// up in this record.
            /// </summary>
            public NectarBottleInfo(UInt32 hash, String name, Dictionary<String, int> ingredients, int value)
            {
                this.mFruitHash = hash;
                this.mBottleName = name;
                this.mIngredientList = ingredients;
                this.mBaseValue = value;
            }

            /// <summary>
            /// Compares the other value against this one, which reverses the natural order so
            /// List.Sort puts the highest base value first: with values 10 and 30, the 30 entry
            /// sorts ahead. An argument that is not a NectarBottleInfo compares as equal.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is NectarBottleInfo)
                {
                    return (obj as NectarBottleInfo).mBaseValue.CompareTo(mBaseValue);
                }
                return 0;
            }
        }


        #endregion

        #region Instance Varibles
        /// <summary>
        /// Running totals updated by the gameplay methods below; each is saved under its own hash
        /// key and copied over in MergeTravelData.
        /// </summary>
        public int mNumberOfBottlesNectarMade = 0;
        public int mNumberGlassesNectarDrank = 0;
        public int mMoneyMadeSellingNectar = 0;
        public int mLargestAmountSingleBottle = 0;
        public int mNumberFruitsUsedNectar = 0;
        public int mTimesSquishedGrapes = 0;
        /// <summary>
        /// Counts only ingredients that were fresh and of item type Grape when passed to
        /// UsedFruits; this is one half of the Vine Vizard test.
        /// </summary>
        public int mFreshGrapesUsedInNectar = 0;

        /// <summary>
        /// Most valuable distinct nectars, kept sorted by descending base value and capped at
        /// kNumberMostValuableNectarsStored.
        /// </summary>
        public List<NectarBottleInfo> mTopNectarsMade = new List<NectarBottleInfo>();
        /// <summary>
        /// Distinct IDs of Sims who drank a bottle this Sim made; its count is the served-Sims
        /// stat.
        /// </summary>
        private List<ulong> mSimIDsServed = new List<ulong>();
        /// <summary>
        /// Distinct fruit hashes of nectars made; its count drives both the MixesMade stat and the
        /// Mix Master check.
        /// </summary>
        private List<uint> mHashesMade = new List<uint>();

        /// <summary>
        /// Not saved; stays null until CreateSkillJournalInfo builds it, so TrackedStats returns
        /// null before then.
        /// </summary>
        [Persistable(false)]
        private List<ITrackedStat> mTrackedStats = null;

        [Persistable(false)]
        private List<ILifetimeOpportunity> mLifetimeOpportunities = null;

        /// <summary>
        /// Read and written through the IsNew property of the matching lifetime opportunity. These
        /// flags are saved and default to true when absent from a save.
        /// </summary>
        private bool mNectarMasterIsNew = true;
        private bool mFlavorfulFeetIsNew = true;
        private bool mVineVizardIsNew = true;
        private bool mMixMasterIsNew = true;

        #endregion

        #region Localization Strings
        /// <summary>
        /// LocalizeString joins this prefix to each key with a colon, giving keys such as
        /// Gameplay/Skills/Nectar:TabName.
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Skills/Nectar";
        #endregion

        #region Hash Definitions
        /// <summary>
        /// Property-stream keys for ExportContent and ImportContent. A value saved under one key is
        /// found only when loading with that same key; otherwise the import default is used.
        /// </summary>
        private const uint kHashNectarSkill = 0x086C1570;
        private const uint kHashNumberOfBottlesNectarMade = 0x0874038E;
        public const uint kHashNumberGlassesNectarDrank = 0x087403C8;
        public const uint kHashMoneyMadeSellingNectar = 0x087403DF;
        public const uint kHashLargestAmountSingleBottle = 0x087403E3;
        public const uint kHashNumberFruitsUsedNectar = 0x087403E7;
        public const uint kHashTimesSquishedGrapes = 0x087403EB;
        public const uint kHashFreshGrapesUsedInNectar = 0x087403EF;
        public const uint kHashTopNectarsMade = 0x087403F4;
        private const uint kHashSimIDsServed = 0x087403FB;
        private const uint kHashMixesMade = 0x08ACB006;
        private const uint kHashNectarMasterIsNew = 0x087403FF;
        private const uint kHashFlavorfulFeetIsNew = 0x08740402;
        private const uint kHashVineVizardIsNew = 0x08740408;
        private const uint kHashMixMasterIsNew = 0x08ACAFDB;
        #endregion

        #region Skill Properties
        /// <summary>
        /// Number of distinct Sims served, since SimServed ignores repeat IDs.
        /// </summary>
        public int NumberOfSimsServedNectar
        {
            get
            {
                return mSimIDsServed.Count;
            }
        }
        #endregion

        #region Constructors
        public NectarSkill(SkillNames guid)
            : base(guid)
        {
        }
        /// <summary>
        /// Parameterless constructor with no setup of its own; the field initializers still create
        /// the empty lists.
        /// </summary>
        private NectarSkill()
        {
        }
        #endregion

        #region Skill Overrides
        public override void OnSkillAddition(bool suppressTNS)
        {
            base.OnSkillAddition(suppressTNS);
            // Starts the nectar-making tutorial lesson for the owner's created Sim once the base
            // addition has run.
            Tutorialette.TriggerLesson(Lessons.NectarMaking, SkillOwner.CreatedSim);
        }
        public override bool OwnerCanAcquireSkill()
        {
            bool returnVal = base.OwnerCanAcquireSkill();
            // Adds an age rule on top of the base conditions, so owners younger than teen cannot
            // acquire the skill.
            returnVal = returnVal && SkillOwner.TeenOrAbove;
            return returnVal;
        }

        public override Skill Clone(CAS.SimDescription owner)
        {
            NectarSkill newSkill = base.Clone(owner) as NectarSkill;

            //This has to be cloned here, as what would normally happen we would be adding stuff to the grandderived list
            //We don't want that to happen as the parent test should still be ok
            newSkill.mTopNectarsMade = new List<NectarBottleInfo>();

            // The served-Sims and mix lists also start empty, so the clone neither shares these
            // lists with the source nor inherits its history.
            newSkill.mSimIDsServed = new List<ulong>();
            newSkill.mHashesMade = new List<uint>();
            
            return newSkill;
        }

        public override List<ITrackedStat> TrackedStats
        {
            get
            {
                return mTrackedStats;
            }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get
            {
                return mLifetimeOpportunities;
            }
        }

        /// <summary>
        /// Builds one row per stored top nectar. Each row has three columns, in the same order as
        /// the headers from HeaderInfo: name, ingredient summary and base value. All three cells
        /// share one tooltip.
        /// </summary>
        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                List<RowInfo> rowData = new List<RowInfo>();

                foreach (NectarBottleInfo nectarSlot in mTopNectarsMade)
                {
                    List<ColumnInfo> RowData = new List<ColumnInfo>();
                    string tooltipText = LocalizeString("Tooltip", nectarSlot.mBottleName, nectarSlot.mBaseValue);
                    
                    RowData.Add(new TextColumn(nectarSlot.mBottleName));
                    RowData[0].TooltipText = tooltipText;

                    // Joins ingredients as display name and count, separated by commas: two
                    // ingredients with counts 2 and 3 yield a text like "Name: 2, Name: 3", in
                    // dictionary enumeration order.
                    string ingredientList = "";
                    foreach (KeyValuePair<string, int> ingredient in nectarSlot.mIngredientList)
                    {
                        if (ingredientList != "")
                            ingredientList += ", ";
                        ingredientList += IngredientData.NameToDataMap[ingredient.Key].Name + ": " + ingredient.Value;
                    }
                    RowData.Add(new TextColumn(ingredientList));
                    RowData[1].TooltipText = tooltipText;

                    RowData.Add(new MoneyColumn(nectarSlot.mBaseValue));
                    RowData[2].TooltipText = tooltipText;
                    rowData.Add(new RowInfo(null, RowData));
                }

                List<TabInfo> titleColumn = new List<TabInfo>();
                // Everything goes into a single tab, and each of its rows is at least 50 high.
                TabInfo tab = new TabInfo("", LocalizeString("TabName"), rowData);
                tab.MinRowHeight = 50;
                titleColumn.Add(tab);

                return titleColumn;
            }
        }

        /// <summary>
        /// Ignores page and returns the same three headers each time. The first two set widths of
        /// 125 and 275, and the value column uses the constructor's default.
        /// </summary>
        public override List<HeaderInfo> HeaderInfo(int page)
        {
            List<HeaderInfo> headers = new List<HeaderInfo>(new HeaderInfo[] {
                new HeaderInfo("Gameplay/Skills/Nectar:NectarBottleName", "Gameplay/Skills/Nectar:NectarBottleToolTip", 125),
                new HeaderInfo("Gameplay/Skills/Nectar:Ingredients", "Gameplay/Skills/Nectar:IngredientsToolTip", 275),
                new HeaderInfo("Gameplay/Skills/Nectar:Value", "Gameplay/Skills/Nectar:ValueTooltip"),
            });
            return headers;
        }

        /// <summary>
        /// Each stat and opportunity object keeps a reference to this skill, so building them once
        /// is enough for them to report later counter changes.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>(new ITrackedStat[] {
                new NumberOfBottlesNectarMade(this),
                new NumberOfGlassesNectarDrank(this),
                new MoneyMadeSellingNectar(this),
                new LargestAmountSingleBottle(this),
                new NumberFruitsUsedNectar(this),
                new NumberSimsServed(this),
                new TimesSquishedGrapes(this),
                new MixesMade(this),
            });

            mLifetimeOpportunities = new List<ILifetimeOpportunity>(new ILifetimeOpportunity[] {
                new NectarMaster(this),
                new FlavorfulFeet(this),
                new VineVizard(this),
                new MixMaster(this)
            });
        }
        #endregion

        #region Skill TrackedStat Classes
        /// <summary>
        /// Journal line object: it holds the skill and formats its counter each time Description is
        /// read, so the text shows the current value.
        /// </summary>
        private class TimesSquishedGrapes : ITrackedStat
        {
            NectarSkill mSkill;
            public TimesSquishedGrapes(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("TimesSquishedGrapes", mSkill.mTimesSquishedGrapes); }
            }
        }

        private class NumberOfBottlesNectarMade : ITrackedStat
        {
            NectarSkill mSkill;
            public NumberOfBottlesNectarMade(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("NumberOfBottlesNectarMade", mSkill.mNumberOfBottlesNectarMade); }
            }
        }

        private class NumberOfGlassesNectarDrank : ITrackedStat
        {
            NectarSkill mSkill;
            public NumberOfGlassesNectarDrank(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("NumberOfGlassesNectarDrank", mSkill.mNumberGlassesNectarDrank); }
            }
        }

        private class MoneyMadeSellingNectar : ITrackedStat
        {
            NectarSkill mSkill;
            public MoneyMadeSellingNectar(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("MoneyMadeSellingNectar", mSkill.mMoneyMadeSellingNectar); }
            }
        }

        private class LargestAmountSingleBottle : ITrackedStat
        {
            NectarSkill mSkill;
            public LargestAmountSingleBottle(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("LargestAmountSingleBottle", mSkill.mLargestAmountSingleBottle); }
            }
        }

        private class NumberFruitsUsedNectar : ITrackedStat
        {
            NectarSkill mSkill;
            public NumberFruitsUsedNectar(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("NumberFruitsUsedNectar", mSkill.mNumberFruitsUsedNectar); }
            }
        }

        private class NumberSimsServed : ITrackedStat
        {
            NectarSkill mSkill;
            public NumberSimsServed(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                // Uses the distinct-ID count rather than a stored counter.
                get { return LocalizeString("NumberSimsServed", mSkill.NumberOfSimsServedNectar); }
            }
        }

        private class MixesMade : ITrackedStat
        {
            NectarSkill mSkill;
            public MixesMade(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                // Mixes are counted as the distinct fruit hashes recorded by NectarTypeMade.
                get { return LocalizeString("MixesMade", mSkill.mHashesMade.Count); }
            }
        }
        #endregion

        #region Skill LifetimeOpp Classes
        /// <summary>
        /// Lifetime opportunity: Completed defers to the matching Is check, and IsNew reads and
        /// writes a flag on the skill, so the seen state is saved along with the skill.
        /// </summary>
        private class NectarMaster : ILifetimeOpportunity
        {
            NectarSkill mSkill;
            public NectarMaster(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString("NectarMasterTitle"); }
            }

            public string RewardDescription
            {
                get { return LocalizeString("NectarMasterDescription", kBottlesMadeForNectarMaster); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString("NectarMasterAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsNectarMaster(); }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mNectarMasterIsNew;
                }
                set
                {
                    mSkill.mNectarMasterIsNew = value;
                }
            }
        }

        private class FlavorfulFeet : ILifetimeOpportunity
        {
            NectarSkill mSkill;
            public FlavorfulFeet(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString("FlavorfulFeetTitle"); }
            }

            public string RewardDescription
            {
                get { return LocalizeString("FlavorfulFeetDescription", kBatchesSquishedForFlavorfulFeet); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString("FlavorfulFeetAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsFlavorfulFeet(); }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mFlavorfulFeetIsNew;
                }
                set
                {
                    mSkill.mFlavorfulFeetIsNew = value;
                }
            }
        }

        private class VineVizard : ILifetimeOpportunity
        {
            NectarSkill mSkill;
            public VineVizard(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString("VineVizardTitle"); }
            }

            public string RewardDescription
            {
                get { return LocalizeString("VineVizardDescription", kGrapesUsedForVineVizard); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString("VineVizardAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsVineVizard(); }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mVineVizardIsNew;
                }
                set
                {
                    mSkill.mVineVizardIsNew = value;
                }
            }
        }

        private class MixMaster : ILifetimeOpportunity
        {
            NectarSkill mSkill;
            public MixMaster(NectarSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString("MixMaster"); }
            }

            public string RewardDescription
            {
                get { return LocalizeString("MixMasterDescription", kMixesForMixMaster); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString("MixMasterAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsMixMaster(); }
            }

            public bool IsNew
            {
                get { return mSkill.mMixMasterIsNew; }
                set { mSkill.mMixMasterIsNew = value; }
            }
        }
        #endregion

        #region Skill Specific Functions

        /// <summary>
        /// Prefixes the key with sLocalizationKey and a colon, and passes the format parameters
        /// through unchanged.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        public bool IsFlavorfulFeet()
        {
            // Reached once the squish count hits the tunable: with the default of 20, the
            // twentieth SquishGrapes call completes it.
            return mTimesSquishedGrapes >= kBatchesSquishedForFlavorfulFeet;
        }

        public bool IsNectarMaster()
        {
            return mNumberOfBottlesNectarMade >= kBottlesMadeForNectarMaster;
        }

        /// <summary>
        /// Needs two conditions together: at least kGrapesUsedForVineVizard fresh grapes used in
        /// nectar, and at least as many harvests summed over kGrapeTypeNames in the Gardening
        /// skill. With the default 400, 450 fresh grapes and harvests of 300 and 120 across two
        /// grape types pass. Without a Gardening skill the harvest total stays 0 and the check
        /// fails.
        /// </summary>
        public bool IsVineVizard()
        {
            Gardening garden = SkillOwner.SkillManager.GetSkill<Gardening>(SkillNames.Gardening);
            int numTimesHarvested = 0;
            if (garden != null)
            {
                foreach (string plantName in kGrapeTypeNames)
                {
                    numTimesHarvested += garden.NumTimesHarvested(plantName);
                }
            }
            return ((mFreshGrapesUsedInNectar >= kGrapesUsedForVineVizard) && (numTimesHarvested >= kGrapesUsedForVineVizard));
        }

        public bool IsMixMaster()
        {
            return (mHashesMade.Count >= kMixesForMixMaster);
        }

        /// <summary>
        /// Records a newly made nectar type. An entry with the same fruit hash keeps the larger
        /// base value and takes the new bottle name but keeps its old ingredient list; otherwise
        /// the new record is added. The list is then sorted in descending order and trimmed: stored
        /// values 50, 40 and 30 plus a new 45 sort to 50, 45, 40, 30, and the 30 is dropped at the
        /// default cap of 3.
        /// </summary>
        public void NectarTypeMade(NectarBottleInfo nectarInfo)
        {
            bool replacedNectar = false;
            foreach (NectarBottleInfo nectarEntry in mTopNectarsMade)
            {
                if (nectarInfo.mFruitHash == nectarEntry.mFruitHash)
                {
                    nectarEntry.mBaseValue = Math.Max(nectarInfo.mBaseValue, nectarEntry.mBaseValue);
                    nectarEntry.mBottleName = nectarInfo.mBottleName;
                    replacedNectar = true;
                }
            }
            if (!replacedNectar)
                mTopNectarsMade.Add(nectarInfo);
            mTopNectarsMade.Sort();
            // With three or fewer entries nothing is removed.
            if (mTopNectarsMade.Count > kNumberMostValuableNectarsStored)
            {
                mTopNectarsMade.RemoveRange(kNumberMostValuableNectarsStored, mTopNectarsMade.Count - kNumberMostValuableNectarsStored);
            }
            // The hash is recorded even when the nectar did not reach the top list, so Mix Master
            // counts every distinct fruit hash made.
            if (!mHashesMade.Contains(nectarInfo.mFruitHash))
            {
                mHashesMade.Add(nectarInfo.mFruitHash);
            }
            TestForNewLifetimeOpp();
        }

        public void MadeXBottles(int numBottles)
        {
            mNumberOfBottlesNectarMade += numBottles;
            // The opportunity check runs after the counter changes, so a threshold reached by this
            // call is picked up right away.
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Adds every ingredient to the fruit total but only fresh grape-type ones to the Vine
        /// Vizard count: five ingredients including two fresh grapes and one stale grape add 5 and
        /// 2.
        /// </summary>
        public void UsedFruits(List<Ingredient> fruitsUsed)
        {
            mNumberFruitsUsedNectar += fruitsUsed.Count;
            foreach (Ingredient ingredient in fruitsUsed)
            {
                if (ingredient.IsFresh && ItemTypes.IsOfType(ingredient.Key, "Grape"))
                    mFreshGrapesUsedInNectar++;
            }
            TestForNewLifetimeOpp();
        }

        public void SquishGrapes()
        {
            mTimesSquishedGrapes++;
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Counts the glass for the drinker. If the bottle has a creator who has this skill, that
        /// creator is credited with the drinker's Sim ID, so drinking one's own bottle credits
        /// oneself. Unlike the other updaters, this method runs no opportunity check.
        /// </summary>
        public void DrinkNectar(INectarBottle bottleDrank)
        {
            mNumberGlassesNectarDrank++;
            if (bottleDrank != null && bottleDrank.Creator != null)
            {
                NectarSkill skill = bottleDrank.Creator.SkillManager.GetSkill<NectarSkill>(SkillNames.Nectar);

                if (skill != null)
                {
                    skill.SimServed(SkillOwner.SimDescriptionId);
                }
            }
        }

        /// <summary>
        /// Adds the amount to the sales total and raises the single-bottle record when it is
        /// exceeded: sales of 20, 35 and 10 give a total of 65 and a largest of 35.
        /// </summary>
        public void SellNectarBottle(int amount)
        {
            mMoneyMadeSellingNectar += amount;
            if (mLargestAmountSingleBottle < amount)
                mLargestAmountSingleBottle = amount;
        }

        /// <summary>
        /// Keeps IDs unique with a linear Contains check, so serving the same Sim again does not
        /// raise the count.
        /// </summary>
        public void SimServed(ulong simID)
        {
            if (!mSimIDsServed.Contains(simID))
                mSimIDsServed.Add(simID);
        }
        #endregion

        #region Serialization
        public override uint GetSkillHash()
        {
            return kHashNectarSkill;
        }

        /// <summary>
        /// Writes the base data first, then each counter and flag under its hash key, then the two
        /// ID arrays, and last the top-nectar list as a child stream. When that list is null, no
        /// child is written.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);

            writer.WriteInt32(kHashNumberOfBottlesNectarMade, mNumberOfBottlesNectarMade);
            writer.WriteInt32(kHashNumberGlassesNectarDrank, mNumberGlassesNectarDrank);
            writer.WriteInt32(kHashMoneyMadeSellingNectar, mMoneyMadeSellingNectar);
            writer.WriteInt32(kHashLargestAmountSingleBottle, mLargestAmountSingleBottle);
            writer.WriteInt32(kHashNumberFruitsUsedNectar, mNumberFruitsUsedNectar);
            writer.WriteInt32(kHashTimesSquishedGrapes, mTimesSquishedGrapes);
            writer.WriteInt32(kHashFreshGrapesUsedInNectar, mFreshGrapesUsedInNectar);

            writer.WriteBool(kHashNectarMasterIsNew, mNectarMasterIsNew);
            writer.WriteBool(kHashFlavorfulFeetIsNew, mFlavorfulFeetIsNew);
            writer.WriteBool(kHashVineVizardIsNew, mVineVizardIsNew);
            writer.WriteBool(kHashMixMasterIsNew, mMixMasterIsNew);

            writer.WriteUint64(kHashSimIDsServed, mSimIDsServed.ToArray());
            writer.WriteUint32(kHashMixesMade, mHashesMade.ToArray());

            if (mTopNectarsMade != null)
            {
                NectarBottleInfoWriter nectarWriter = new NectarBottleInfoWriter();
                // The child writer is adopted before Export writes to it and committed after.
                writer.AdoptChild(kHashTopNectarsMade, nectarWriter);
                nectarWriter.Export(mTopNectarsMade);
                writer.CommitChild();
            }

            return true;
        }

        /// <summary>
        /// Reads back what ExportContent wrote. A missing key falls back to 0 for counters and true
        /// for the new-flags, and an absent or empty array becomes a fresh empty list.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);

            reader.ReadInt32(kHashNumberOfBottlesNectarMade, out mNumberOfBottlesNectarMade, 0);
            reader.ReadInt32(kHashNumberGlassesNectarDrank, out mNumberGlassesNectarDrank, 0);
            reader.ReadInt32(kHashMoneyMadeSellingNectar, out mMoneyMadeSellingNectar, 0);
            reader.ReadInt32(kHashLargestAmountSingleBottle, out mLargestAmountSingleBottle, 0);
            reader.ReadInt32(kHashNumberFruitsUsedNectar, out mNumberFruitsUsedNectar, 0);
            reader.ReadInt32(kHashTimesSquishedGrapes, out mTimesSquishedGrapes, 0);
            reader.ReadInt32(kHashFreshGrapesUsedInNectar, out mFreshGrapesUsedInNectar, 0);

            reader.ReadBool(kHashNectarMasterIsNew, out mNectarMasterIsNew, true);
            reader.ReadBool(kHashFlavorfulFeetIsNew, out mFlavorfulFeetIsNew, true);
            reader.ReadBool(kHashVineVizardIsNew, out mVineVizardIsNew, true);
            reader.ReadBool(kHashMixMasterIsNew, out mMixMasterIsNew, true);

            ulong[] simsServed;
            reader.ReadUint64(kHashSimIDsServed, out simsServed);
            if (simsServed != null && simsServed.Length > 0)
                mSimIDsServed = new List<ulong>(simsServed);
            else
                mSimIDsServed = new List<ulong>();
            uint[] mixesMade;
            reader.ReadUint32(kHashMixesMade, out mixesMade);
            if (mixesMade != null && mixesMade.Length > 0)
                mHashesMade = new List<uint>(mixesMade);
            else
                mHashesMade = new List<uint>();

            NectarBottleInfoReader nectarReader = new NectarBottleInfoReader();
            reader.AdoptChild(kHashTopNectarsMade, nectarReader);
            // Replaces mTopNectarsMade entirely; the reader yields an empty list when it has no
            // stream.
            nectarReader.Import(out mTopNectarsMade);
            return true;
        }

        /// <summary>
        /// Overwrites every field with the values from the traveling copy. The three lists are
        /// assigned by reference, so afterward both skill objects hold the same list instances.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            NectarSkill skillData = skill as NectarSkill;
            
            mNumberOfBottlesNectarMade = skillData.mNumberOfBottlesNectarMade;
            mNumberGlassesNectarDrank = skillData.mNumberGlassesNectarDrank;
            mMoneyMadeSellingNectar = skillData.mMoneyMadeSellingNectar;
            mLargestAmountSingleBottle = skillData.mLargestAmountSingleBottle;
            mNumberFruitsUsedNectar = skillData.mNumberFruitsUsedNectar;
            mTimesSquishedGrapes = skillData.mTimesSquishedGrapes;
            mFreshGrapesUsedInNectar = skillData.mFreshGrapesUsedInNectar;
            
            mNectarMasterIsNew = skillData.mNectarMasterIsNew;
            mFlavorfulFeetIsNew = skillData.mFlavorfulFeetIsNew;
            mVineVizardIsNew = skillData.mVineVizardIsNew;
            mMixMasterIsNew = skillData.mMixMasterIsNew;
            
            mSimIDsServed = skillData.mSimIDsServed;
            mHashesMade = skillData.mHashesMade;
            mTopNectarsMade = skillData.mTopNectarsMade;
        }
        #endregion
    }

    /// <summary>
    /// Serializes top-nectar records in the layout NectarBottleInfoReader reads: name string, fruit
    /// hash, base value, ingredient count, then key and count pairs.
    /// </summary>
    internal class NectarBottleInfoWriter : PropertyStreamWriter
    {
        public bool Export(NectarSkill.NectarBottleInfo data)
        {
            WriteString(data.mBottleName);

            mStream.Write(data.mFruitHash);
            mStream.Write(data.mBaseValue);
            // When the ingredient list is null, neither a count nor any pairs are written.
            if (data.mIngredientList != null)
            {
                int dictSize = data.mIngredientList.Count;
                mStream.Write(dictSize);
                foreach (KeyValuePair<String, int> ingredient in data.mIngredientList)
                {
                    mStream.Write(ingredient.Key);
                    mStream.Write(ingredient.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the entry count first so the reader knows how many records follow.
        /// </summary>
        public bool Export(List<NectarSkill.NectarBottleInfo> data)
        {
            int size = data.Count;
            mStream.Write(size);
            foreach (NectarSkill.NectarBottleInfo entry in data)
            {
                Export(entry);
            }
            return true;
        }
    }

    internal class NectarBottleInfoReader : PropertyStreamReader
    {
        /// <summary>
        /// Reads one record, and returns false with data null when there is no stream or the name
        /// cannot be read. The ingredient dictionary is always created; it stays empty when the
        /// stored count is zero or negative.
        /// </summary>
        public bool Import(out NectarSkill.NectarBottleInfo data)
        {
            data = null;

            if (mStream == null)
                return false;

            data = new NectarSkill.NectarBottleInfo();

            if (!ReadString(out data.mBottleName))
            {
                data = null;
                return false;
            }

            data.mFruitHash = mStream.ReadUInt32();
            data.mBaseValue = mStream.ReadInt32();
            int dictSize = mStream.ReadInt32();
            data.mIngredientList = new Dictionary<String, int>();
            for (int i = 0; i < dictSize; i++)
            {
                String name = mStream.ReadString();
                data.mIngredientList.Add(name, mStream.ReadInt32());
            }
            return true;
        }

        /// <summary>
        /// Always returns a list, which is empty when there is no stream. Reading stops at the
        /// first record that fails and keeps the records already read; the method still returns
        /// true in that case.
        /// </summary>
        public bool Import(out List<NectarSkill.NectarBottleInfo> data)
        {
            data = new List<NectarSkill.NectarBottleInfo>();
            if (mStream == null)
                return false;

            int size = mStream.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                NectarSkill.NectarBottleInfo nectarInfo;
                if (!Import(out nectarInfo))
                    break;
                data.Add(nectarInfo);
            }
            return true;
        }
    }
}
