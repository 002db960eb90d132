/*
 * Tracks a Sim's fishing skill: per-fish-type records of count caught, heaviest weight and known
 * bait, plus running totals for catches, distinct types, money earned, priciest sale and heaviest
 * fish overall. CaughtFish, LearnedAbout, FishSold and MoneyEarned update this state during play.
 * The nested journal stats, the two lifetime opportunities, the collection rows and the secondary
 * tab read it back through a reference to the owning skill. The per-type dictionary is created
 * lazily and may be null, so most readers check for that first. ExportContent and ImportContent
 * store the totals under hashed keys and pass the dictionary to a child stream handled by the
 * nested stream classes, whose field order must match.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Skill subclass holding one Sim's fishing records; each nested stat and opportunity class
    /// keeps a reference back to an instance and reads its fields live.
    /// </summary>
    public class Fishing : Skill
    {
        /// <summary>
        /// Prefix for the skill's own strings; LocalizeString joins it to a name with a colon, e.g.
        /// "Gameplay/Skills/Fishing:FishCaught".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Skills/Fishing";
        /// <summary>
        /// Prefix for collection record strings, chosen when LocalizeString is called with
        /// isRecordString set to true.
        /// </summary>
        private const string sRecordLocalizationKey = "Gameplay/Skills/Fishing/Fish";

		/// <summary>
		/// Static and settable through NumberOfFishTypes; the FishTypesCaught stat divides by it to
		/// get a percentage.
		/// </summary>
		static double sNumberOfFishTypes = Enum.GetValues(typeof(FishType)).Length - 3; // We don't want FishType.None, FishType.Junk, FishType.NUM for the collection count.

        #region Tunables
        /// <summary>
        /// Total catches at or above which IsFisherman, and so the Fisherman opportunity, counts as
        /// completed.
        /// </summary>
        [Tunable]
        static private int kNumberOfFishForCommercialFisherman = 150;

        /// <summary>
        /// Compared against mUniqueFishCaught by IsIchtyologist, and also shown in the
        /// Ichthyologist reward and achieved text.
        /// </summary>
        [Tunable, TunableComment("Range:  0 - 100  Description:  Number of Unique fish caught for sim to be Icthyologist")]
        static private int kUniqueFishesForIcthyologist = 20;
        #endregion

        #region skill guids
        /// <summary>
        /// Keys for the values ExportContent writes and ImportContent reads; each stored value
        /// needs its own key, and both methods must use the same one.
        /// </summary>
        private const uint kHashFishingSkill = 0xC90A7638;
        private const uint kHashNumberFishCaught = 0x95F31A64;
        private const uint kHashMoneyMadeFromFishing = 0x9884240A;
        private const uint kHashMostExpensiveFishSold = 0xEA07F623;
        private const uint kHashHeaviestFish = 0xA6894B7C;

        /// <summary>
        /// Key of the child stream that holds the per-fish dictionary.
        /// </summary>
        private const uint kHashFishCaught = 0x511DD5F7;
        private const uint kHashIchthyologistIsNew = 0x07413F55;
        private const uint kHashFishermanIsNew = 0x869D4A28;

        private const uint kHashMostExpensiveSold = 0x869D4A29;
        private const uint kHashHeaviestType = 0x98EC18B6;
        private const uint kHashUniqueFishCaught = 0x07F49C1B;
        #endregion
        #region Member Variables
        /// <summary>
        /// Static, so shared by all instances; ParseSkillData sizes it to MaxSkillLevel + 1 and
        /// indexes it by skill level.
        /// </summary>
        public static float[] FishSkillPointCaps;

        /// <summary>
        /// This is a running count of the number of fish caught.
        /// </summary>
        int mNumberFishCaught;
        /// <summary>
        /// This is a running count of the money made from fishing.
        /// </summary>
        int mMoneyMadeFromFishing;
        /// <summary>
        /// This is a running count of the most expensive fish sold.
        /// </summary>
        int mMostExpensiveFishSold;
        /// <summary>
        /// How many unique fish has this Sim caught.
        /// </summary>
        int mUniqueFishCaught;
        /// <summary>
        /// This is a running count of the heaviest fish caught.
        /// </summary>
        float mHeaviestFish;
        /// <summary>
        /// String key of the fish type behind mMostExpensiveFishSold; it is localized only when the
        /// journal stat is shown.
        /// </summary>
        string mMostExpensiveFishSoldName = "";
        /// <summary>
        /// String key of the type behind mHeaviestFish; an empty value makes the HeaviestFish stat
        /// show the none-caught text.
        /// </summary>
        string mHeaviestTypeName = "";

        /// <summary>
        /// Per-type records keyed by fish type. Null until first needed; CaughtFish and
        /// LearnedAbout create it, and Clone and ImportFishCaught replace it. An entry with
        /// mNumberCaught of zero means the type was learned about but not yet caught.
        /// </summary>
        public Dictionary<FishType, FishInfo> mFishingInfo = null;

        /// <summary>
        /// Bit flags; HasFishedInSaltWater and HasFishedInFreshWater each test one bit.
        /// </summary>
        public WaterTypes TypesOfWaterFishedIn = WaterTypes.None;

        public BaitInfo mBaitInfo = null;

        /// <summary>
        /// Built by CreateSkillJournalInfo and marked not persistable, so it is rebuilt rather than
        /// loaded.
        /// </summary>
        [Persistable(false)]
        List<ITrackedStat> mTrackedStats = null;

        [Persistable(false)]
        List<ILifetimeOpportunity> mLifetimeOpportunities = null;

        /// <summary>
        /// Backing store for the IsNew property of each lifetime opportunity; written by
        /// ExportContent and read back with true as the default.
        /// </summary>
        bool mIchthyologistIsNew = true;
        bool mFishermanIsNew = true;
        #endregion

        #region Persistence helper classes
        /// <summary>
        /// Records a bait's key and quality.
        /// </summary>
        [Persistable]
        #region BaitInfo
        public class BaitInfo
        {
            /// <summary>
            /// Private, so code outside this class can only build one from a bait.
            /// </summary>
            private BaitInfo()
            {
            }

            /// <summary>
            /// Copies the key and quality out of the bait, so the record does not keep the bait
            /// object itself.
            /// </summary>
            public BaitInfo(IFishBait bait)
            	{
                    Key = bait.Key;
                    Quality = bait.GetQuality();
            }

            public string Key;
            public Quality Quality;
        }
        #endregion
        [Persistable]
        #region FishInfo
        public class FishInfo
        {
            public int mNumberCaught;
            public float mHeaviestWeight;
            public bool mKnowsBait;
        }
        #endregion
        #endregion

        #region Tracked Stats
        #region FishCaught
        /// <summary>
        /// Journal line with the total catch count.
        /// </summary>
        class FishCaught : ITrackedStat
        {
            Fishing mSkill = null;
            public FishCaught(Fishing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("FishCaught", new object[] { (int)mSkill.mNumberFishCaught });
                }
            }
        }
        #endregion
        #region FishTypesCaught
        /// <summary>
        /// Journal line giving the share of fish types caught as a whole percent.
        /// </summary>
        class FishTypesCaught : ITrackedStat
        {
            Fishing mSkill = null;
            public FishTypesCaught(Fishing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    // Stays 0 when the dictionary is null, so the line then reads as zero percent.
                    double percent = 0;
                    if (mSkill.mFishingInfo != null)
                    {
                        int number = 0;
                        foreach (KeyValuePair<FishType, FishInfo> entry in mSkill.mFishingInfo)
                        {
                            // Counts only types with at least one catch that also have entries in
                            // Fish.sFishData; types only learned about are skipped.
                            if (entry.Value.mNumberCaught > 0)
                            {
                                if (Fish.sFishData.ContainsKey(entry.Key))
                                {
                                    number++;
                                }
                            }
                        }
                        // number is an int but NumberOfFishTypes is a double, so this is floating
                        // division. Example: 12 types caught over 40 fish types gives 0.3, and
                        // rounding to two places and multiplying by 100 gives 30.
                        percent = number / NumberOfFishTypes;
                        percent = Math.Round(percent, 2) * 100;
                    }
                    return LocalizeString("FishTypesCaught", new object[] { percent });
                }
            }
        }
        #endregion
        #region HeaviestFish
        /// <summary>
        /// Journal line naming the heaviest fish's type and weight.
        /// </summary>
        class HeaviestFish : ITrackedStat
        {
            Fishing mSkill = null;
            public HeaviestFish(Fishing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    // The type name is set only when a heaviest fish is recorded, so an empty name
                    // means nothing has been caught yet.
                    if (mSkill.mHeaviestTypeName.Length != 0)
                    {
                        // Localizes the stored string key into the fish's display name.
                        string name = Localization.LocalizeString(mSkill.mHeaviestTypeName, new object[] { "" });

                        return LocalizeString("HeaviestFish",
                            new object[] { LocalizeString("HeaviestFishValue",
                            new object[] { name, mSkill.mHeaviestFish }) });
                    }
                    else
                    {
                        return LocalizeString("HeaviestFish",
                            new object[] { LocalizeString("NoneCaught", new object[] { }) });
                    }
                }
            }
        }
        #endregion
        #region ExpensiveFish
        /// <summary>
        /// Journal line with the best single sale price and the type sold.
        /// </summary>
        class ExpensiveFish : ITrackedStat
        {
            Fishing mSkill = null;
            public ExpensiveFish(Fishing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    // A zero best price means nothing has been sold, because the field only rises
                    // when a sale beats it.
                    if (mSkill.mMostExpensiveFishSold == 0)
                    {
                        // Didn't sell anything yet so don't bother 
                        return LocalizeString("ExpensiveFish",
                            new object[] { LocalizeString("NoneSold", new object[] { }) });
                    }
                    else
                    {
                        string name = Localization.LocalizeString(mSkill.mMostExpensiveFishSoldName, new object[] { "" });

                        return LocalizeString("ExpensiveFish",
                            new object[] { LocalizeString("ExpensiveFishValue", 
                            new object[] { name, mSkill.mMostExpensiveFishSold }) });
                    }
                }
            }
        }
        #endregion
        #region MoneyMade
        /// <summary>
        /// Journal line with the running total fed by both FishSold and MoneyEarned.
        /// </summary>
        class MoneyMade : ITrackedStat
        {
            Fishing mSkill = null;
            public MoneyMade(Fishing skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("MoneyMade",
                        new object[] { (int)mSkill.mMoneyMadeFromFishing });
                }
            }
        }
        #endregion
        #endregion

        #region Lifetime Opps
        #region Ichthyologist
        /// <summary>
        /// Opportunity completed once the distinct-types count reaches
        /// kUniqueFishesForIcthyologist.
        /// </summary>
        class Ichthyologist : ILifetimeOpportunity
        {
            Fishing mSkill = null;
            public Ichthyologist(Fishing skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("IchthyologistTitle", new object[] { });
                }
            }
            public string RewardDescription
            {
                get
                {
                    return LocalizeString("IchthyologistDescription", new object[] { kUniqueFishesForIcthyologist });
                }
            }
            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("IchthyologistAchieved",
                            new object[] { mSkill.mSkillOwner, (int)kUniqueFishesForIcthyologist });
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsIchtyologist();
                }
            }
            /// <summary>
            /// Reads and writes the skill's field, so the flag lives in the skill and is saved with
            /// it.
            /// </summary>
            public bool IsNew
            {
                get
                {
                    return mSkill.mIchthyologistIsNew;
                }
                set
                {
                    mSkill.mIchthyologistIsNew = value;
                }
            }
        }
        #endregion
        #region Fisherman
        /// <summary>
        /// Opportunity completed once total catches reach kNumberOfFishForCommercialFisherman.
        /// </summary>
        class Fisherman : ILifetimeOpportunity
        {
            Fishing mSkill = null;
            public Fisherman(Fishing skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("FishermanTitle", new object[] { });
                }
            }
            public string RewardDescription
            {
                get
                {
                    return LocalizeString("FishermanDescription", new object[] { kNumberOfFishForCommercialFisherman });
                }
            }
            public string AchievedDescription

            {
                get
                {
                    return LocalizeString("FishermanAchieved",
                            new object[] { mSkill.mSkillOwner });
                }
            }
            public bool Completed
            {
                get
                {
                    return mSkill.IsFisherman();
                }
            }
            public bool IsNew
            {
                get
                {
                    return mSkill.mFishermanIsNew;
                }
                set
                {
                    mSkill.mFishermanIsNew = value;
                }
            }
        }
        #endregion
        #endregion

        #region Events
        /// <summary>
        /// Event sent with kLearnedBait, carrying the fish type whose bait was learned.
        /// </summary>
        public class LearnBaitEvent : Event
        {
            /// <summary>
            /// The parameterless constructor is protected; code outside the class hierarchy must
            /// use the one that takes a fish type.
            /// </summary>
            protected LearnBaitEvent() { }

            public LearnBaitEvent(EventTypeId id, Sim s, FishType fish)
                : base(id, s, null)
            {
                mFish = fish;
            }

            /// <summary>
            /// Stays None when the event is built through the protected constructor.
            /// </summary>
            FishType mFish = FishType.None;
            public FishType Fish
            {
                get
                {
                    return mFish;
                }
            }
        }
        #endregion

        #region PropertyStreamReader and Writer classes
        /// <summary>
        /// Writes the per-fish dictionary into a child stream: a flags int (0 here), the entry
        /// count, then for each entry the type as a long, the count, the heaviest weight and the
        /// bait flag. FishingPropertyStreamReader reads in the same order, so both must change
        /// together.
        /// </summary>
        class FishingPropertyStreamWriter : PropertyStreamWriter
        {
            public bool Export(Dictionary<FishType, FishInfo> data)
            {
                // Writes nothing for a null dictionary; ExportFishCaught already skips that case
                // before calling.
                if (data == null)
                {
                    return true;
                }

                int flags = 0;
                mStream.Write(flags);
                int Count = data.Count;
                mStream.Write(Count);
                foreach (KeyValuePair<FishType, FishInfo> entry in data)
                {
                    // Written as a long; Import reads an Int64 and casts it back to FishType.
                    mStream.Write((long)entry.Key);
                    mStream.Write(entry.Value.mNumberCaught);
                    mStream.Write(entry.Value.mHeaviestWeight);
                    mStream.Write(entry.Value.mKnowsBait);
                }
                return true;
            }
        }
        /// <summary>
        /// Reads the layout written by FishingPropertyStreamWriter.
        /// </summary>
        class FishingPropertyStreamReader : PropertyStreamReader
        {
            public bool Import(out Dictionary<FishType, FishInfo> data)
            {
                // Assigned before any check, so the out value is an empty dictionary rather than
                // null even when Import returns false.
                data = new Dictionary<FishType, FishInfo>();
                if (mStream == null)
                {
                    return false;
                }

                int flags = mStream.ReadInt32();
                // Any positive flags value stops the read and leaves the dictionary empty; the
                // writer emits 0, which passes.
                if (flags > 0)
                {
                    return false;
                }

                int numberToRead = mStream.ReadInt32();
                for (int index = 0; index < numberToRead; index++)
                {
                    long type = mStream.ReadInt64();
                    FishInfo info = new FishInfo();
                    info.mNumberCaught = mStream.ReadInt32();
                    info.mHeaviestWeight = mStream.ReadSingle();
                    info.mKnowsBait = mStream.ReadBoolean();
                    // Uses indexer assignment, so a repeated key keeps the last record read
                    // instead of throwing.
                    data[(FishType)type] = info;
                }
                return true;
            }
        }
        #endregion
		#region Localization
        /// <summary>
        /// Prefixes the name with the skill key; e.g. "FishTabName" becomes
        /// "Gameplay/Skills/Fishing:FishTabName".
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// With isRecordString true it uses the Fish sub-key; otherwise it behaves like the plain
        /// overload.
        /// </summary>
        static string LocalizeString(string name, bool isRecordString, params object[] parameters)
        {
            if (isRecordString)
            {
                return Localization.LocalizeString(sRecordLocalizationKey + ":" + name, parameters);
            }
            return LocalizeString(name, parameters);
        }

        /// <summary>
        /// Gendered variant; passes isFemale to the localizer so the text can match the Sim.
        /// </summary>
        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }
		#endregion

		private Fishing()
		{
            

        }


        public Fishing(SkillNames guid)
            :base(guid)
        {

        }

        /// <summary>
        /// Fills the static per-level caps from the skill's data table. Rows without a Level
        /// default to MaxSkillLevel + 1 and are skipped, as are higher levels. Levels with no row
        /// stay 0, and a row without SkillPointCaps gives 100. Returns false when there is no
        /// table, leaving the array zero-filled.
        /// </summary>
        public override bool ParseSkillData(XmlDbTable skillData)
        {
            FishSkillPointCaps = new float[(MaxSkillLevel + 1)];
            if (skillData != null)
            {
                foreach (XmlDbRow row in skillData.Rows)
                {
                    int level = row.GetInt("Level", MaxSkillLevel + 1);
                    if (level <= MaxSkillLevel)
                    {
                        FishSkillPointCaps[(int)level] = row.GetFloat("SkillPointCaps", 100f);
                    }
                }
                return true;
            }
            return false;
        }

        public override Skill Clone(SimDescription owner)
        {
            // Replaces whatever per-fish dictionary the base clone carries with a new empty one,
            // so the clone starts with no fish records and shares none with the source.
            Fishing clone = base.Clone(owner) as Fishing;
            clone.mFishingInfo = new Dictionary<FishType, FishInfo>();
            return clone;
        }

        public bool HasFishedInSaltWater
        {
            get
            {
                // A nonzero result means the Ocean bit is set in the flags.
                return (TypesOfWaterFishedIn & WaterTypes.Ocean) > 0;
            }
        }

        public bool HasFishedInFreshWater
        {
            get
            {
                return (TypesOfWaterFishedIn & WaterTypes.FreshWater) > 0;
            }
        }

        /// <summary>
        /// Static and settable, so a change affects the caught-types percentage for every Sim.
        /// </summary>
        public static double NumberOfFishTypes
        {
            get
            {
                return sNumberOfFishTypes;
            }
            set
            {
                sNumberOfFishTypes = value;
            }
        }

        /// <summary>
        /// True for any entry, including entries created by LearnedAbout with no catch.
        /// </summary>
        public bool KnowsAbout(FishType type)
        {
            if (mFishingInfo == null)
            {
                return false;
            }
            return mFishingInfo.ContainsKey(type);
        }

        /// <summary>
        /// Finds a fish whose preferred bait this Sim knows and that the given bait matches. An
        /// exact key match returns at once. Otherwise a bait that is a subtype of the preferred
        /// bait counts, and the fish with the smallest depth gap wins. Returns false, with type
        /// None and data null, when nothing matches.
        /// </summary>
        public bool BaitForFishKnown(IFishBait bait, out FishType type, out FishData data)
        {
            type = FishType.None;
            if (mFishingInfo == null)
            {
                data = null;
                return false;
            }

            int minDepth = int.MaxValue;
            FishData tempData = null;
            foreach (KeyValuePair<FishType, FishInfo> entry in mFishingInfo)
            {
                if (entry.Value.mKnowsBait)
                {
                    // On an exact match, data is left holding this fish's entry, which the caller
                    // receives.
                    if (Fish.sFishData.TryGetValue(entry.Key, out data) == true)
                    {
                        if (bait.Key == data.PrefferedBait)
                        {
                            type = entry.Key;
                            return true;
                        }
                        else if (ItemTypes.IsOfType(bait.Key, data.PrefferedBait) == true)
                        {
                            // Number of levels between the bait and the preferred bait in the item
                            // type tree. Example: a bait at depth 4 under a preferred bait at
                            // depth 2 gives 2, and a later fish whose preferred bait sits at depth
                            // 3 gives 1 and replaces it.
                            int depth = ItemTypes.GetNodeDepth(bait.Key) - ItemTypes.GetNodeDepth(data.PrefferedBait);
                            // Strict comparison, so among equal gaps the first fish in dictionary
                            // order is kept.
                            if (depth < minDepth)
                            {
                                minDepth = depth;
                                type = entry.Key;
                                tempData = data;
                            }
                        }
                    }
                }
            }

            data = tempData;
            return data != null;
        }

        /// <summary>
        /// Builds one collection row for every fish in Fish.sFishData, caught or not, with name,
        /// rarity, count, thumbnail, version and two extra record strings. mFishingInfo must be
        /// non-null here, because it is read without a check.
        /// </summary>
        public List<CollectionRowInfo> GetFishCollectionInfo()
        {
            List<CollectionRowInfo> info = new List<CollectionRowInfo>();
            foreach (FishType type in Fish.sFishData.Keys)
            {
                int caught = 0;
                string extra = string.Empty;
                string extra2 = string.Empty;
                if (mFishingInfo.ContainsKey(type))
                {
                    caught = mFishingInfo[type].mNumberCaught;
                    // Heaviest-weight line; types only learned about show their stored weight of
                    // 0.
                    extra = LocalizeString("Record01", true, new object[] { mFishingInfo[type].mHeaviestWeight });
                    IngredientData baitData;
                    // The bait line appears only when the bait is known and its name maps to
                    // ingredient data; otherwise extra2 stays empty.
                    if (mFishingInfo[type].mKnowsBait)
                    {
                        if (IngredientData.NameToDataMap.TryGetValue(Fish.sFishData[type].PrefferedBait, out baitData))
                        {
                            extra2 = LocalizeString("Record02", true, new object[] { baitData.Name });
                        }
                    }
                }
                else
                {
                    // Types with no record still show a weight line of 0.
                    extra = LocalizeString("Record01", true, new object[] { 0 });
                }
                info.Add(new CollectionRowInfo(Localization.LocalizeString(Fish.sFishData[type].StringKeyName, new object[] { }),
						Localization.LocalizeString(Fish.sFishData[type].Rarity, new object[] { }),
					caught,
					Fish.sFishData[type].IngredientData.GetThumbnailKey(ThumbnailSize.Medium),
					Fish.sFishData[type].Version,
					extra,
					extra2));
            }

            return info;
        }

        /// <summary>
        /// Records one catch: adds skill points, bumps the total, updates the per-type record and
        /// the overall heaviest fish, may mark the bait as known, and checks lifetime
        /// opportunities. Returns the message for a new type or a new weight record, or null when
        /// the catch sets no record.
        /// </summary>
        public string CaughtFish(FishType type, float weight, float skillGained, IFishBait baitUsed)
        {
            string newRecordString = null;
            AddPoints(skillGained);
            mNumberFishCaught++;

            // Once an Angler Sim's total reaches the tip threshold, the tip call is made on this
            // catch and on every later one.
            if (mSkillOwner.TraitManager.HasElement(TraitNames.Angler) &&
                mNumberFishCaught >= TraitTipsManager.kFishCountToShowAnglerTraitTip)
            {
                TraitTipsManager.ShowTraitTip(344525470744996256ul, mSkillOwner.CreatedSim);
            }

            // Created lazily for Sims whose dictionary was never set.
            if (mFishingInfo == null)
            {
                mFishingInfo = new Dictionary<FishType, FishInfo>();
            }
            FishInfo info;
            if (mFishingInfo.TryGetValue(type, out info) == false)
            {
                info = new FishInfo();
                newRecordString = FirstTimeCaught(type, weight, baitUsed, info);
            }
            else if (info.mNumberCaught == 0)
            {
                // An entry with zero catches was made by LearnedAbout; it is treated as a first
                // catch, and FirstTimeCaught finds the key already present and does not add it
                // again.
                newRecordString = FirstTimeCaught(type, weight, baitUsed, info);
            }
            else
            {
                // Repeat catch: a message is produced only when the weight beats this type's
                // record.
                info.mNumberCaught++;
                if (info.mHeaviestWeight < weight)
                {
                    info.mHeaviestWeight = weight;
                    FishData data;
                    Fish.sFishData.TryGetValue(type, out data);
                    // Example: with a type record of 3.0 and an overall record of 5.0, a 4.0 catch
                    // updates only the type record and gives newFishRecord, while a 6.0 catch
                    // updates both and gives newRecord.
                    if (mHeaviestFish < weight)
                    {
                        mHeaviestFish = weight;
                        mHeaviestTypeName = data.StringKeyName;
                        newRecordString = LocalizeString(mSkillOwner.IsFemale, "newRecord", new object[] { mSkillOwner });
                    }
                    else
                    {
                        newRecordString = LocalizeString(mSkillOwner.IsFemale, "newFishRecord",
                            new object[] { mSkillOwner, data.IngredientData.Name });
                    }
                }
            }

            // Runs for every catch, new or repeat, after one of the branches above has set info.
            if (baitUsed != null)
            {
                FishData d;
                Fish.sFishData.TryGetValue(type, out d);
                if (FishingData.DoesFishEatBait(type, d, baitUsed.Key) == true)
                {
                    // Unlike LearnedAbout, this sends the kLearnedBait event on every catch with
                    // an eaten bait, even when the bait was already known.
                    info.mKnowsBait = true;
                    EventTracker.SendEvent(new LearnBaitEvent(EventTypeId.kLearnedBait, SkillOwner.CreatedSim, type));
                }
            }
            // Called last, after every counter has been updated for this catch.
            TestForNewLifetimeOpp();

            return newRecordString;
        }

        /// <summary>
        /// Starts a type's record at one catch with this weight, sends the first-catch event, adds
        /// the entry if missing, raises the overall heaviest fish when beaten and counts one more
        /// distinct type. Always returns the newBreed message, even when the catch is also the
        /// overall heaviest.
        /// </summary>
        string FirstTimeCaught(FishType type, float weight, IFishBait baitUsed, FishInfo info)
        {
            info.mNumberCaught = 1;
            info.mHeaviestWeight = weight;

            // send the event so objectives about catching the first fish can listen for this.
            EventTracker.SendEvent(new GuidEvent<FishType>(EventTypeId.kCaughtFishTypeForFirstTime, SkillOwner.CreatedSim, type));

            // The entry already exists when LearnedAbout created it with zero catches.
            if (!mFishingInfo.ContainsKey(type))
            {
                mFishingInfo.Add(type, info);
            }

            if (mHeaviestFish < weight)
            {
                mHeaviestFish = weight;
                FishData data;
                Fish.sFishData.TryGetValue(type, out data);
                mHeaviestTypeName = data.StringKeyName;
            }

            // Incremented only here, so it counts first catches per type; IsIchtyologist compares
            // against it.
            mUniqueFishCaught++;

            return LocalizeString(mSkillOwner.IsFemale, "newBreed", new object[] { mSkillOwner });
        }

        /// <summary>
        /// Marks a type's bait as known without a catch, creating an entry with zero catches if
        /// needed. Returns true and sends kLearnedBait only when the bait was not already known; a
        /// repeat call returns false.
        /// </summary>
        public bool LearnedAbout(FishType type)
        {
            if (mFishingInfo == null)
            {
                mFishingInfo = new Dictionary<FishType, FishInfo>();
            }
            FishInfo info;
            if (mFishingInfo.TryGetValue(type, out info) == false)
            {
                info = new FishInfo();
                info.mNumberCaught = 0;
                info.mHeaviestWeight = 0;
                mFishingInfo.Add(type, info);
            }
            if (info.mKnowsBait == false)
            {
                info.mKnowsBait = true;
                EventTracker.SendEvent(new LearnBaitEvent(EventTypeId.kLearnedBait, SkillOwner.CreatedSim, type));

                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the sale to money made and keeps the highest single price; a tie keeps the earlier
        /// type's name.
        /// </summary>
        public void FishSold(FishType type, int value)
        {
            mMoneyMadeFromFishing += value;
            if (value > mMostExpensiveFishSold)
            {
                mMostExpensiveFishSold = value;
                FishData data;
                Fish.sFishData.TryGetValue(type, out data);
                mMostExpensiveFishSoldName = data.StringKeyName;
            }

        }

        /// <summary>
        /// Adds to the same total as FishSold, so both sources appear in the MoneyMade line.
        /// </summary>
        public override void MoneyEarned(int money)
        {
            mMoneyMadeFromFishing += money;
        }

        

        /// <summary>
        /// Returns the first-catch counter, not a count of dictionary entries.
        /// </summary>
        public int GetNumberOfTypesCaught()
        {
            return mUniqueFishCaught;
        }

        public int GetNumberCaught()
        {
            return mNumberFishCaught;
        }

        /// <summary>
        /// Returns zero for unknown types and for types only learned about.
        /// </summary>
        public int GetNumberCaught(FishType type)
        {
            FishInfo info;
            if (mFishingInfo != null && mFishingInfo.TryGetValue(type, out info))
            {
                return info.mNumberCaught;
            }

            return 0;
        }

        public float GetHeaviestCaught(FishType type)
        {
            FishInfo info;
            if (mFishingInfo != null && mFishingInfo.TryGetValue(type, out info))
            {
                return info.mHeaviestWeight;
            }

            return 0;
        }

        public bool KnowsBaitForFish(FishType type)
        {
            FishInfo info;
            if (mFishingInfo != null && mFishingInfo.TryGetValue(type, out info))
            {
                return info.mKnowsBait;
            }

            return false;
        }

        /// <summary>
        /// Backs Ichthyologist.Completed.
        /// </summary>
        public bool IsIchtyologist()
        {
            return (mUniqueFishCaught >= kUniqueFishesForIcthyologist);
        }

        public bool IsFisherman()
        {
            // Backs Fisherman.Completed.
            return (mNumberFishCaught >= kNumberOfFishForCommercialFisherman);
        }

        #region ISkillLifetimeOpportunity Members
        /// <summary>
        /// Null until CreateSkillJournalInfo has run.
        /// </summary>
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
        #endregion

        #region Secondary tabs
        /// <summary>
        /// Builds one tab with a row for each dictionary entry that has fish data: level, fish,
        /// water type and bait columns, each with a tooltip of catch count and heaviest weight. The
        /// columns are cast back by index 0 to 3, so the add order must match, and it follows the
        /// header order in HeaderInfo.
        /// </summary>
        public override List<ObjectPicker.TabInfo> SecondaryTabs
        {
            get
            {
                List<ObjectPicker.RowInfo> fish = new List<ObjectPicker.RowInfo>();
                if (mFishingInfo != null)
                {
                    foreach (KeyValuePair<FishType, FishInfo> fishInfo in mFishingInfo)
                    {
                        FishData data;
                        Fish.sFishData.TryGetValue(fishInfo.Key, out data);

                        if (data != null)
                        {
                            List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();

                            string sLevelAndBaitTooltip = LocalizeString("FishCaught", 
                                new object[] { fishInfo.Value.mNumberCaught }) + "\n" + Localization.LocalizeString(
                                "Gameplay/Objects/Fishing:BiggestWeight",
                                new object[] { fishInfo.Value.mHeaviestWeight });

                            columns.Add(new ObjectPicker.TextColumn(data.Level.ToString()));
                            ((ObjectPicker.TextColumn)columns[0]).SortValue = data.Level;
                            ((ObjectPicker.TextColumn)columns[0]).TooltipText = sLevelAndBaitTooltip;
                            columns.Add(new ObjectPicker.ThumbAndTextColumn(data.IngredientData.GetThumbnailKey(), data.IngredientData.Name));
                            ((ObjectPicker.ThumbAndTextColumn)columns[1]).TooltipText = sLevelAndBaitTooltip;

                            string sTemp = "";
                            // Pool, pond and fresh water read as fresh; ocean reads as salt; the
                            // three mixed values read as both. Any other value leaves sTemp empty,
                            // which localizes the bare prefix key.
                            switch (data.LocationFound)
                            {
                                case WaterTypes.Pool:
                                case WaterTypes.Pond:
                                case WaterTypes.FreshWater:
                                        sTemp = "FreshWater"; break;
                                case WaterTypes.Ocean:
                                        sTemp = "SaltWater"; break;
                                case WaterTypes.All:
                                case WaterTypes.OceanPool:
                                case WaterTypes.OceanPond:
                                        sTemp = "BothWater"; break;
                            }

                            columns.Add(new ObjectPicker.TextColumn(LocalizeString(sTemp)));
                            ((ObjectPicker.TextColumn)columns[2]).TooltipText = sLevelAndBaitTooltip;

                            // A known bait with no ingredient data adds no fourth column for that
                            // row.
                            if (fishInfo.Value.mKnowsBait)
                            {
                                IngredientData baitData;
                                if (IngredientData.NameToDataMap.TryGetValue(data.PrefferedBait, out baitData))
                                {
                                    columns.Add(new ObjectPicker.ThumbAndTextColumn(baitData.GetThumbnailKey(), baitData.Name));
                                    ((ObjectPicker.ThumbAndTextColumn)columns[3]).TooltipText = sLevelAndBaitTooltip;
                                }
                            }
                            else
                            {
                                // An unknown bait gets a text-only column with an empty thumbnail
                                // key.
                                columns.Add(new ObjectPicker.ThumbAndTextColumn("", Localization.LocalizeString("Gameplay/Objects/Fishing:UnknownBait", new object[] { })));
                                ((ObjectPicker.ThumbAndTextColumn)columns[3]).TooltipText = sLevelAndBaitTooltip;
                            }

                            fish.Add(new ObjectPicker.RowInfo(null, columns));
                        }
                    }
                }

                List<ObjectPicker.TabInfo> tabs = new List<ObjectPicker.TabInfo>();
                // A single tab; its fish list is empty when nothing is recorded.
                tabs.Add(new ObjectPicker.TabInfo("coupon", LocalizeString("FishTabName"), fish));
                return tabs;
            }
        }

        /// <summary>
        /// Headers for the four columns built in SecondaryTabs, in the same order with their
        /// widths; the page argument is not used.
        /// </summary>
        public override List<ObjectPicker.HeaderInfo> HeaderInfo(int page)
        {            
            List<ObjectPicker.HeaderInfo> coupon = new List<ObjectPicker.HeaderInfo>();
            coupon.Add(new ObjectPicker.HeaderInfo("Gameplay/Skills/Fishing:LevelName",
                "Gameplay/Skills/Fishing:LevelTooltip", 70));
            coupon.Add(new ObjectPicker.HeaderInfo("Gameplay/Skills/Fishing:FishName",
                "Gameplay/Skills/Fishing:FishTooltip", 160));
            coupon.Add(new ObjectPicker.HeaderInfo("Gameplay/Skills/Fishing:WaterTypeName",
                "Gameplay/Skills/Fishing:WaterTypeTooltip", 130));
            coupon.Add(new ObjectPicker.HeaderInfo("Gameplay/Skills/Fishing:BaitName",
                "Gameplay/Skills/Fishing:BaitTooltip", 130));
            return coupon;
        }
        #endregion
        /// <summary>
        /// Creates the journal stats and the two opportunities, each bound to this instance. They
        /// read the live fields, so later catches show up without a rebuild.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new FishCaught(this));
            mTrackedStats.Add(new FishTypesCaught(this));
            mTrackedStats.Add(new HeaviestFish(this));
            mTrackedStats.Add(new ExpensiveFish(this));
            mTrackedStats.Add(new MoneyMade(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new Ichthyologist(this));
            mLifetimeOpportunities.Add(new Fisherman(this));
        }

        

        
        public override uint GetSkillHash()
        {
            return kHashFishingSkill;
        }

        /// <summary>
        /// Writes the base skill data, then each total under its own key, with the per-fish
        /// dictionary as a child stream.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);
            writer.WriteInt32(kHashNumberFishCaught, mNumberFishCaught);
            writer.WriteInt32(kHashMoneyMadeFromFishing, mMoneyMadeFromFishing);
            writer.WriteInt32(kHashMostExpensiveFishSold, mMostExpensiveFishSold);
            writer.WriteFloat(kHashHeaviestFish, mHeaviestFish);
            ExportFishCaught(writer);
            writer.WriteBool(kHashIchthyologistIsNew, mIchthyologistIsNew);
            writer.WriteBool(kHashFishermanIsNew, mFishermanIsNew);
            writer.WriteString(kHashMostExpensiveSold, mMostExpensiveFishSoldName);
            writer.WriteString(kHashHeaviestType, mHeaviestTypeName);
            writer.WriteInt32(kHashUniqueFishCaught, mUniqueFishCaught);

            return true;
        }

        /// <summary>
        /// Reads each value back by key, with a default for any key the stream lacks. The results
        /// of the individual reads are ignored, and the method always returns true.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);
            reader.ReadInt32(kHashNumberFishCaught, out mNumberFishCaught, 0);
            reader.ReadInt32(kHashMoneyMadeFromFishing, out mMoneyMadeFromFishing, 0);
            reader.ReadInt32(kHashMostExpensiveFishSold, out mMostExpensiveFishSold, 0);
            reader.ReadFloat(kHashHeaviestFish, out mHeaviestFish, 0);
            // Replaces mFishingInfo with whatever the child stream yields.
            ImportFishCaught(reader);
            reader.ReadBool(kHashIchthyologistIsNew, out mIchthyologistIsNew, true);
            reader.ReadBool(kHashFishermanIsNew, out mFishermanIsNew, true);
            reader.ReadString(kHashMostExpensiveSold, out mMostExpensiveFishSoldName, "");
            reader.ReadString(kHashHeaviestType, out mHeaviestTypeName, "");
            reader.ReadInt32(kHashUniqueFishCaught, out mUniqueFishCaught, 0);
            return true;
        }

        // When a Sim travels, this gets called as a Sim is
        // reset.  We can trap all of the special traveling
        // Sim things here.
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            // Expects skill to be a Fishing; the cast result is used without a check.
            Fishing newSkill = skill as Fishing;
            mNumberFishCaught = newSkill.mNumberFishCaught;
            mMoneyMadeFromFishing = newSkill.mMoneyMadeFromFishing;
            mMostExpensiveFishSold = newSkill.mMostExpensiveFishSold;
            mHeaviestFish = newSkill.mHeaviestFish;
            // Assigned by reference, so both skill objects share one per-fish dictionary
            // afterwards.
            mFishingInfo = newSkill.mFishingInfo;
            mIchthyologistIsNew = newSkill.mIchthyologistIsNew;
            mFishermanIsNew = newSkill.mFishermanIsNew;
            mMostExpensiveFishSoldName = newSkill.mMostExpensiveFishSoldName;
            mHeaviestTypeName = newSkill.mHeaviestTypeName;
            mUniqueFishCaught = newSkill.mUniqueFishCaught;
        }


        /// <summary>
        /// Writes no child stream when there is no dictionary; otherwise it adopts a child under
        /// kHashFishCaught, fills it and commits it.
        /// </summary>
        bool ExportFishCaught(IPropertyStreamWriter writer)
        {
            if (mFishingInfo == null)
            {
                return true;
            }
            FishingPropertyStreamWriter str = new FishingPropertyStreamWriter();
            writer.AdoptChild(kHashFishCaught, str);
            bool result = str.Export(mFishingInfo);
            writer.CommitChild();
            return result;
        }

        /// <summary>
        /// Reads the child stream back into mFishingInfo; once Import runs, mFishingInfo is
        /// non-null even if the import fails.
        /// </summary>
        bool ImportFishCaught(IPropertyStreamReader reader)
        {
            FishingPropertyStreamReader str = new FishingPropertyStreamReader();
            reader.AdoptChild(kHashFishCaught, str);
            return str.Import(out mFishingInfo);
        }
    }
}
