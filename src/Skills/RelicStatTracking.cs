/*
 * Keeps one sim's relic statistics: trash and collectable finds per culture, best value, oldest
 * analyzed age, analysis count, sale earnings, dig sites, and a journal of the distinct
 * collectable relics found in each collection. Game callbacks update these counters, and
 * RelicCollected passes a single find to every sim in the owner's household, so each member's
 * journal records it while only the owner gets notifications. The nested UI classes either read
 * the fields live or copy them into journal page objects, and two lifetime achievements are
 * derived from the counters. A static helper lowers a collectable relic's draw weight the more
 * household members already own it. ExportContent and ImportContent write and read the same fields
 * under fixed keys, with the collection map stored as nested child streams.
 */
namespace Sims3.Gameplay.Skills
{
    using System;
    using System.Collections.Generic;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Tutorial;
    using Sims3.Gameplay.Utilities;
    using Sims3.Gameplay.UI;
    using static Sims3.UI.Hud.AdventureJournalDialog;
    using Sims3.Gameplay.Services;
    using Sims3.Metadata;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CustomContent;
    using Sims3.UI;
    using Sims3.UI.Hud;

    [Persistable]
    public class RelicStatTracking : StatTracker, IExportableContent
    {
        #region Relic Stat Tracking UI

        public class AdventureJournalRelicPageInfoClass : StatTrackerUIPage, IAdventureJournalRelicPageInfo
        {
            /// <summary>
            /// Hands the owner's RelicStats tracker to the base page, so this page shows whatever
            /// that tracker placed in its stat and opportunity lists during InitForUI.
            /// </summary>
            public AdventureJournalRelicPageInfoClass(Sim s) : base(s.SimDescription.RelicStats)
            {
            }
        }

        public class AdventureJournalRelicInfo : IAdventureJournalRelicInfo
        {
            /// <summary>
            /// Each field holds a value copied when the journal page is built, so relics found
            /// while the page is open do not appear until the page is created again.
            /// </summary>
            ThumbnailKey mThumbKey = ThumbnailKey.kInvalidThumbnailKey;            
            string mName;
            int mNumFound;
            int mOldestFound;
            string mCultureNameLocKey;
            int mHighestValue;
            /// <summary>
            /// Receives one collectable relic's journal numbers together with the name, culture key
            /// and thumbnail looked up from the relic factory.
            /// </summary>
            public AdventureJournalRelicInfo(string name, int numFound, 
                int oldest, string cultureNameLocKey, int highestValue,
                ThumbnailKey thumbKey)
            {
                mName = name;
                mNumFound = numFound;
                mOldestFound = oldest;
                mCultureNameLocKey = cultureNameLocKey;
                mHighestValue = highestValue;
                mThumbKey = thumbKey;
            }

            public ThumbnailKey Thumb
            {
                get { return mThumbKey; }
            }

            public string Name
            {
                get { return mName; }
            }

            public int QuantityFound
            {
                get { return mNumFound; }
            }

            public string Age
            {
                get 
                {
                    // int.MinValue is the value used when no age has been recorded for this relic,
                    // and it is shown as unknown instead of as a number.
                    if (mOldestFound == int.MinValue)
                    {
                        return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:OldestFoundUnknown");
                    }
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:OldestFound", mOldestFound);
                }
            }

            public string LocationFound
            {
                get 
                {
                    // The culture key is localized first, and the result is then inserted into the
                    // location sentence.
                    string cultureName = Localization.LocalizeString(mCultureNameLocKey);
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic:ViewTNSCulture", cultureName);
                }
            }

            public string Price
            {
                get { return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:MostValuableFound",
                    mHighestValue); }
            }
        }

        /// <summary>
        /// Describes one collection type for the journal: its localized title, how many relics the
        /// collection holds in total, and one info entry for each distinct relic this sim has found
        /// in it.
        /// </summary>
        private class AdventureJournalRelicCollection : IAdventureJournalRelicCollection
        {
            string mCollectionTypeLocKey;
            int mTotalNumRelics;
            List<IAdventureJournalRelicInfo> mRelics = new List<IAdventureJournalRelicInfo>();
        

            /// <summary>
            /// For each journal entry, asks the relic factory for the relic's name, culture key and
            /// thumbnail, then pairs those with the counts stored in the journal entry.
            /// </summary>
            public AdventureJournalRelicCollection(
                CollectableRelicType collectionType, 
                Dictionary<CollectableRelicGuid, CollectableRelicJournalData> relicGuidMap)
            {
                string relicName;
                string cultureLocKey;
                ThumbnailKey thumbKey = ThumbnailKey.kInvalidThumbnailKey;
                IRelicFactory rFactory = TreasureComponent.GetRelicFactory();

                mCollectionTypeLocKey = rFactory.GetLocKeyForCollectionType(collectionType);
                // This total comes from the factory and does not depend on the sim, so the page
                // can show progress such as 3 found out of 5.
                mTotalNumRelics = rFactory.GetNumberOfRelicsInCollection(collectionType);

                // Entries are listed in the dictionary's enumeration order, and the collection
                // holds only relics that have already been found.
                foreach (CollectableRelicJournalData data in relicGuidMap.Values)
                {
                    rFactory.GetJournalDataForCollectableRelic(data.Guid, out relicName, out cultureLocKey, out thumbKey);
                    AdventureJournalRelicInfo info =
                        new AdventureJournalRelicInfo(relicName, data.NumFound, data.OldestAge, cultureLocKey, data.HighestValue, thumbKey);
                    mRelics.Add(info);
                }
            }

            public string Name
            {
                get { return Localization.LocalizeString(mCollectionTypeLocKey); }
            }

            public int TotalRelicCount
            {
                get { return mTotalNumRelics; }
            }

            public List<IAdventureJournalRelicInfo> Relics
            {
                get { return mRelics; }
            }
        }

        /// <summary>
        /// Builds the collectable relic journal page. The summary stats read the tracker live,
        /// while the collection list is created once in the constructor from the tracker's map.
        /// </summary>
        public class AdventureJournalRelicCollectionPageInfoClass : IAdventureJournalRelicCollectionPageInfo
        {
            List<IAdventureTrackedStat> mStats;
            List<IAdventureJournalRelicCollection> mCollections;

            public AdventureJournalRelicCollectionPageInfoClass(Sim s)
            {
                RelicStatTracking s_Stats = s.SimDescription.RelicStats;
              
                mStats = new List<IAdventureTrackedStat>();
                // Only collectable-side stats go on this page. The trash-side stats are added to
                // the base page in InitForUI.
                mStats.Add(new NumCollectableRelicsFoundPerCultureStat(s_Stats, RelicCultureType.China));
                mStats.Add(new NumCollectableRelicsFoundPerCultureStat(s_Stats, RelicCultureType.Egypt));
                mStats.Add(new NumCollectableRelicsFoundPerCultureStat(s_Stats, RelicCultureType.France));                
                mStats.Add(new MostValuableCollectableRelicStat(s_Stats));
                mStats.Add(new AgeOfOldestCollectableRelicStat(s_Stats));
                mStats.Add(new NumCollectableRelicsAnalyzedStat(s_Stats));
                mStats.Add(new MoneyEarnedSellingCollectableRelicsStat(s_Stats));
                mStats.Add(new NumDiscoveredCollectionsStat(s_Stats));
                mStats.Add(new NumCompletedCollectionsStat(s_Stats));

                mCollections = new List<IAdventureJournalRelicCollection>();

                // This is the same dictionary the tracker mutates, not a copy. It is only
                // enumerated here, and no entries are added or removed.
                Dictionary<CollectableRelicType, Dictionary<CollectableRelicGuid, CollectableRelicJournalData>> map = 
                    s_Stats.mRelicTypeToRelicGuidMap;
                Dictionary<CollectableRelicGuid, CollectableRelicJournalData> relicMap = null;

                // Adds one collection object for each collection type the sim has discovered,
                // meaning each type with at least one relic found, so collections with no finds
                // are left out.
                foreach (CollectableRelicType key in map.Keys)
                {
                    relicMap = map[key];
                    mCollections.Add(new AdventureJournalRelicCollection(key, relicMap));
                }
            }

            public string InfoText
            {
                get { return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:CollectableRelicJournalPageDesc"); }
            }

            public List<IAdventureTrackedStat> Stats
            {
                get { return mStats; }
            }

            public List<IAdventureJournalRelicCollection> Collections
            {
                get { return mCollections; }
            }
        }

        /// <summary>
        /// Base class for one journal line. Each subclass keeps a reference to the tracker and
        /// formats one of its fields every time Value is read, so the values are never cached.
        /// </summary>
        public abstract class BaseRelicAdventureJournalTrackedStat : IAdventureTrackedStat
        {
            protected RelicStatTracking mStats;

            public BaseRelicAdventureJournalTrackedStat(RelicStatTracking stats)
            {
                mStats = stats;
            }

            public abstract string Description
            {
                get;
            }

            public abstract string Value
            {
                get;
            }
        }

        // STATS
        public class NumDigSitesExcavatedStat : BaseRelicAdventureJournalTrackedStat
        {
            public NumDigSitesExcavatedStat(RelicStatTracking stats) : base(stats)
            {
            }

            public override string Description
            {
                get { return LocalizeString("NumSitesExcavated"); }
            }

            public override string Value
            {
                // Formats the count through the shared NumberAsString entry so that it uses
                // localized number formatting.
                get { return LocalizeNumber(mStats.mNumDigSitesExcavated); }
            }
        }

        public class NumCollectableRelicsFoundPerCultureStat : BaseRelicAdventureJournalTrackedStat
        {
            string mLocKey;
            RelicCultureType mCultureType;

            public NumCollectableRelicsFoundPerCultureStat(RelicStatTracking stats, RelicCultureType cultureType) : base(stats)
            {
                mCultureType = cultureType;
                // Cultures outside the three handled ones map to an empty key, which gives the
                // bare NumFoundForCulture string id.
                mLocKey = GetLocKeyForCulture(cultureType);
            }

            public override string Description
            {
                get { return LocalizeString("NumFoundForCulture" + mLocKey); }
            }

            public override string Value
            {
                // Indexes the per-culture array by the enum's integer value. The array has three
                // slots, so this depends on the culture values being 0 to 2.
                get { return LocalizeNumber(mStats.mNumCollectableRelicsFoundPerCulture[(int)mCultureType] ); }
            }
        }

        public class NumTrashRelicsFoundPerCultureStat : BaseRelicAdventureJournalTrackedStat
        {
            string mLocKey;
            RelicCultureType mCultureType;

            public NumTrashRelicsFoundPerCultureStat(RelicStatTracking stats, RelicCultureType cultureType) : base(stats)
            {
                mCultureType = cultureType;
                mLocKey = GetLocKeyForCulture(cultureType);
            }

            public override string Description
            {
                get { return LocalizeString("NumFoundForCulture" + mLocKey); }
            }

            public override string Value
            {
                // Reads the trash counterpart of the collectable array, with the same three-slot
                // indexing rule.
                get { return LocalizeNumber(mStats.mNumTrashRelicsFoundPerCulture[(int)mCultureType]); }
            }
        }

        public class MostValuableTrashRelicStat : BaseRelicAdventureJournalTrackedStat
        {
            public MostValuableTrashRelicStat(RelicStatTracking stats) : base(stats)
            {
            }

            public override string Description
            {
                get { return LocalizeString("MostValuableRelic"); }
            }

            public override string Value
            {
                // Shows the highest Value seen on any trash relic, whether or not it was analyzed,
                // because UpdateOverallRelicStats compares the value on every call.
                get { return LocalizeMoney(mStats.mMostValuableTrashRelic); }
            }
        }

        public class MostValuableCollectableRelicStat : BaseRelicAdventureJournalTrackedStat
        {
            public MostValuableCollectableRelicStat(RelicStatTracking stats) : base(stats)
            {
            }

            public override string Description
            {
                get { return LocalizeString("MostValuableRelic"); }
            }

            public override string Value
            {
                get { return LocalizeMoney(mStats.mMostValuableCollectableRelic); }
            }
        }

        public class AgeOfOldestTrashRelicStat : BaseRelicAdventureJournalTrackedStat
        {
            public AgeOfOldestTrashRelicStat(RelicStatTracking stats) : base(stats)
            {
            }

            public override string Description
            {
                get { return LocalizeString("AgeOfOldestRelic"); }
            }

            public override string Value
            {
                get 
                {
                    // int.MinValue is the starting value and the import default, and it stays in
                    // place until an analyzed trash relic is seen, so it is shown as unknown.
                    if (mStats.mAgeOfOldestTrashRelic == int.MinValue)
                    {
                        return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:Unknown");
                    }
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic:YearsOld", mStats.mAgeOfOldestTrashRelic);               
                }
            }
        }

        public class AgeOfOldestCollectableRelicStat : BaseRelicAdventureJournalTrackedStat
        {
            public AgeOfOldestCollectableRelicStat(RelicStatTracking stats) : base(stats)
            {
            }

            public override string Description
            {
                get { return LocalizeString("AgeOfOldestRelic"); }
            }

            public override string Value
            {
                get 
                {
                    // Same unknown handling as the trash version. The age changes only after a
                    // collectable relic that has already been analyzed passes through
                    // UpdateOverallRelicStats.
                    if (mStats.mAgeOfOldestCollectableRelic == int.MinValue)
                    {
                        return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:Unknown");
                    }
                    return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic:YearsOld", mStats.mAgeOfOldestCollectableRelic);
                
                }
            }
        }
        
        public class NumTrashRelicsAnalyzedStat : BaseRelicAdventureJournalTrackedStat
        {
            public NumTrashRelicsAnalyzedStat(RelicStatTracking stats) : base(stats)
            {
            }

            public override string Description
            {
                get { return LocalizeString("NumRelicsAnalyzed"); }
            }

            public override string Value
            {
                // Counts calls to RelicAnalyzed that received a trash relic.
                get { return LocalizeNumber(mStats.mNumTrashRelicsAnalyzed); }
            }
        }

        public class NumCollectableRelicsAnalyzedStat : BaseRelicAdventureJournalTrackedStat
        {
            public NumCollectableRelicsAnalyzedStat(RelicStatTracking stats) : base(stats)
            {
            }

            public override string Description
            {
                get { return LocalizeString("NumRelicsAnalyzed"); }
            }

            public override string Value
            {
                // Counts calls to RelicAnalyzed that received a collectable relic.
                get { return LocalizeNumber(mStats.mNumCollectableRelicsAnalyzed); }
            }
        }
        
        public class MoneyEarnedSellingTrashRelicsStat : BaseRelicAdventureJournalTrackedStat
        {
            public MoneyEarnedSellingTrashRelicsStat(RelicStatTracking stats) : base(stats)
            {
            }

            public override string Description
            {
                get { return LocalizeString("MoneyEarnedSellingRelics"); }
            }

            public override string Value
            {
                // The running sum of Value for trash relics passed to RelicSold.
                get { return LocalizeMoney(mStats.mMoneyEarnedSellingTrashRelics); }
            }
        }

        public class MoneyEarnedSellingCollectableRelicsStat : BaseRelicAdventureJournalTrackedStat
        {
            public MoneyEarnedSellingCollectableRelicsStat(RelicStatTracking stats) : base(stats)
            {
            }

            public override string Description
            {
                get { return LocalizeString("MoneyEarnedSellingRelics"); }
            }

            public override string Value
            {
                // The running sum of Value for collectable relics passed to RelicSold.
                get { return LocalizeMoney(mStats.mMoneyEarnedSellingCollectableRelics); }
            }
        }

        public class NumDiscoveredCollectionsStat : BaseRelicAdventureJournalTrackedStat
        {
            public NumDiscoveredCollectionsStat(RelicStatTracking stats) : base(stats)
            {
            }

            public override string Description
            {
                get { return LocalizeString("NumDiscoveredCollections"); }
            }

            public override string Value
            {
                get 
                {
                    // The denominator is the factory's count of all collections. For example, 2
                    // discovered out of 8 existing is passed as the two arguments of
                    // CollectionsFraction.
                    IRelicFactory factory = TreasureComponent.GetRelicFactory();
                    int totalNumCollections = factory.GetTotalNumberOfCollections();
                    return LocalizeString("CollectionsFraction", mStats.mNumCollectionsDiscovered, totalNumCollections);
                }
            }
        }

        public class NumCompletedCollectionsStat : BaseRelicAdventureJournalTrackedStat
        {
            public NumCompletedCollectionsStat(RelicStatTracking stats) : base(stats)
            {
            }

            public override string Description
            {
                get { return LocalizeString("NumCompletedCollections"); }
            }

            public override string Value
            {
                get 
                {
                    // Uses the same denominator as the discovered stat, but the numerator is the
                    // stored completion counter, which RegisterCollectableFound increases.
                    IRelicFactory factory = TreasureComponent.GetRelicFactory();
                    int totalNumCollections = factory.GetTotalNumberOfCollections();
                    return LocalizeString("CollectionsFraction", mStats.mNumberCollectionsCompleted, totalNumCollections);
                }
            }
        }

        // ACHIEVEMENTS
        public class HistoricalHoarderAchievementUI : ILifetimeOpportunity
        {
            /// <summary>
            /// Achievement view for Historical Hoarder. Completion is recalculated from the
            /// tracker's per-culture counts each time it is read.
            /// </summary>
            protected RelicStatTracking mStats;

            public HistoricalHoarderAchievementUI(RelicStatTracking stats)
            {
                mStats = stats;
            }

            public string Title
            {
                get { return LocalizeString("HistoricalHoarderTitle"); }
            }

            public bool Completed
            {
                get { return mStats.IsHistoricalHoarder; }
            }

            public string RewardDescription
            {
                // The tunable fraction is multiplied by 100 for display, so the default 0.5 is
                // shown as 50 alongside the required relic count of 20.
                get { return LocalizeString("HistoricalHoarderReward", kNumRelicsForHoarder, (kHistoricalHoarderValueIncreasePercent * 100.0f)); }
            }

            public string AchievedDescription
            {
                get { return mStats.GetHistoricalHoarderAchievedLocString(); }
            }

            /// <summary>
            /// The setter writes back into the tracker, so clearing the new flag from the UI is
            /// saved by ExportContent.
            /// </summary>
            public bool IsNew
            {
                get { return mStats.mHistoricalHoarderIsNew; }
                set { mStats.mHistoricalHoarderIsNew = value; }
            }
        }

        public class RelicCollectionConnoisseurAchievementUI : ILifetimeOpportunity
        {
            protected RelicStatTracking mStats;

            public RelicCollectionConnoisseurAchievementUI(RelicStatTracking stats)
            {
                mStats = stats;
            }

            public string Title
            {
                get { return LocalizeString("RelicCollectionConnoisseurTitle"); }
            }

            public bool Completed
            {
                // Becomes true once the completion counter reaches the tunable threshold. It reads
                // the stored counter and does not scan the collection map.
                get { return mStats.IsCollectionConnoisseur; }
            }

            public string RewardDescription
            {
                // As with the hoarder reward, the mood fraction is scaled by 100, and the tunable
                // 0.5 is shown as 50.
                get { return LocalizeString("RelicCollectionConnoisseurReward", kNumCompleteCollectionsForConnoisseur, (kCollectionConnoisseurMoodPercentIncrease * 100.0f)); }
            }

            public string AchievedDescription
            {
                get { return mStats.GetCollectionConnoisseurAchievedLocString(); }
            }

            public bool IsNew
            {
                get { return mStats.mRelicCollectionConnoisseurIsNew; }
                // Stored on the tracker for the same reason as the hoarder flag: the seen state
                // should survive save and export.
                set { mStats.mRelicCollectionConnoisseurIsNew = value; }
            }
        }
        #endregion
        
        #region Relic Stat Tracking
        public RelicStatTracking()
        {

        }


        /// <summary>
        /// Passes the description to the base tracker. The methods below read the owner's sim,
        /// household and gender from that base.
        /// </summary>
        public RelicStatTracking(SimDescription s) : base(s)
        {
        }
        #endregion

        #region virtuals of IStats
        /// <summary>
        /// Base setup runs first, then the trash-side stats and both achievements are appended to
        /// the inherited lists. Without the base call, these lists might not be ready.
        /// </summary>
        public override void InitForUI()
        {
            base.InitForUI();
            mStats.Add(new NumDigSitesExcavatedStat(this));

            // Add trash relic num found stat
            mStats.Add(new NumTrashRelicsFoundPerCultureStat(this, RelicCultureType.China));
            mStats.Add(new NumTrashRelicsFoundPerCultureStat(this, RelicCultureType.Egypt));
            mStats.Add(new NumTrashRelicsFoundPerCultureStat(this, RelicCultureType.France));
            
            mStats.Add(new MostValuableTrashRelicStat(this));
            mStats.Add(new AgeOfOldestTrashRelicStat(this));
            mStats.Add(new NumTrashRelicsAnalyzedStat(this));
            mStats.Add(new MoneyEarnedSellingTrashRelicsStat(this));
            
            // The order of these two additions decides the order the achievements appear in the UI
            // list.
            mLifetimeOppportunities.Add(new HistoricalHoarderAchievementUI(this));
            mLifetimeOppportunities.Add(new RelicCollectionConnoisseurAchievementUI(this));            
        }

        #endregion

        #region Collection stats tracking functions

        /// <summary>
        /// Records one collectable find in the journal map. It creates the collection entry and
        /// relic entry when either is missing, and it counts a collection as completed when the
        /// number of distinct relics reaches the factory's total.
        /// </summary>
        private void RegisterCollectableFound(ICollectableRelic r, bool bShowTNS)
        {
            CollectableRelicType relicType = r.RelicCollectionType;
            CollectableRelicGuid relicGuid = r.RelicGuid;
            Dictionary<CollectableRelicGuid, CollectableRelicJournalData> map = null;
            // The first relic of a new collection type creates that type's inner map, which also
            // increases mNumCollectionsDiscovered by one.
            if (mRelicTypeToRelicGuidMap.TryGetValue(relicType, out map) == false)
            {
                map = new Dictionary<CollectableRelicGuid, CollectableRelicJournalData>();
                mRelicTypeToRelicGuidMap.Add(relicType, map);
                // We added a new type, see if we should show a TNS notification that a new collection was discovered
                if(bShowTNS)
                {
                    NotifyCollectionDiscovered(relicType);
                }
            }

            CollectableRelicJournalData tmp = null;
            // Only a relic not found before gets a new entry, so finding a duplicate never changes
            // map.Count and cannot trigger completion again.
            if (map.TryGetValue(relicGuid, out tmp) == false)
            {
                // Add a new entry...
                tmp = new CollectableRelicJournalData(relicGuid);
                map.Add(relicGuid, tmp);

                IRelicFactory rFactory = TreasureComponent.GetRelicFactory();
                int numRelicInCollection = rFactory.GetNumberOfRelicsInCollection(relicType);
                // Completion is checked only at the moment a new entry is added. For example, in a
                // collection of 5, adding the fifth distinct relic makes Count 5 and raises the
                // counter once.
                if (map.Count == numRelicInCollection)
                {
                    mNumberCollectionsCompleted++;
                    if (bShowTNS)
                    {
                        NotifyCollectionCompleted(relicType);
                    }
                }
            }

            // Runs after the completion counter has been updated, so the check sees this find's
            // effect on the connoisseur threshold.
            TestForNewLifetimeOpp();
            // Both new and existing entries record the find here, so found counts for repeated
            // relics still increase.
            tmp.RegisterRelicFound(r);
        }

        /// <summary>
        /// Refreshes the journal entry of a relic that was already registered. If its type or id is
        /// not in the map, nothing happens and no entry is created.
        /// </summary>
        private void UpdateCollectableStats(ICollectableRelic r)
        {
            CollectableRelicType relicType = r.RelicCollectionType;
            CollectableRelicGuid relicGuid = r.RelicGuid;
            Dictionary<CollectableRelicGuid, CollectableRelicJournalData> map = null;
            if (mRelicTypeToRelicGuidMap.TryGetValue(relicType, out map) == true)
            {                
                CollectableRelicJournalData tmp = null;
                if (map.TryGetValue(relicGuid, out tmp) == true)
                {
                    tmp.UpdateStats(r);
                }
            }
        }

        /// <summary>
        /// The outer key is the collection type and the inner key is the relic id. A type key is
        /// added only together with its first relic, so inner maps created during play are never
        /// empty.
        /// </summary>
        public Dictionary<CollectableRelicType, Dictionary<CollectableRelicGuid, CollectableRelicJournalData>> mRelicTypeToRelicGuidMap = 
            new Dictionary<CollectableRelicType, Dictionary<CollectableRelicGuid, CollectableRelicJournalData>>();
        #endregion

        #region Overall Relic stats tracking functions

        /// <summary>
        /// Gives the suffix used to build per-culture string ids. Any other culture value returns
        /// an empty string.
        /// </summary>
        public static string GetLocKeyForCulture(RelicCultureType cultureType)
        {
            switch (cultureType)
            {
                case RelicCultureType.Egypt:
                    return "Egypt";
                case RelicCultureType.China:
                    return "China";
                case RelicCultureType.France:
                    return "France";
            }

            return string.Empty;
        }

        /// <summary>
        /// Only the owner's instantiated sim can be told. If the description has no created sim,
        /// the notification is skipped without an error.
        /// </summary>
        public void NotifyCollectionDiscovered(CollectableRelicType collectionType)
        {
            Sim s = mOwner.CreatedSim;
            if (s != null)
            {
                IRelicFactory rFactory = TreasureComponent.GetRelicFactory();
                string locKeyForCollectionType = rFactory.GetLocKeyForCollectionType(collectionType);
                string locName = Localization.LocalizeString(locKeyForCollectionType);
                int numRelicsInCollection = rFactory.GetNumberOfRelicsInCollection(collectionType);
                // Uses the owner's gender to choose the localized variant and passes the
                // collection's name and size to the message.
                string notification = Localization.LocalizeString(mOwner.IsFemale, "Gameplay/Objects/Spawners/Relic/RelicStats:NewCollectionDiscovered",
                    mOwner, locName, numRelicsInCollection);
                s.ShowTNSAndPlayStingIfSelectable(notification, StyledNotification.NotificationStyle.kSimTalking,
                    ObjectGuid.InvalidObjectGuid, s.ObjectId, ("sting_relic_discover"));
            }
        }

        /// <summary>
        /// Same guard as the discovery notice. It is called only from RegisterCollectableFound,
        /// when the collection becomes complete and notifications are enabled.
        /// </summary>
        public void NotifyCollectionCompleted(CollectableRelicType collectionType)
        {
            Sim s = mOwner.CreatedSim;
            if (s != null)
            {
                IRelicFactory rFactory = TreasureComponent.GetRelicFactory();
                string locKeyForCollectionType = rFactory.GetLocKeyForCollectionType(collectionType);
                string locName = Localization.LocalizeString(locKeyForCollectionType);
                // This message takes only the owner and the collection name, not a count.
                string notification = Localization.LocalizeString(mOwner.IsFemale,
                    "Gameplay/Objects/Spawners/Relic/RelicStats:CollectionCompleted", mOwner, locName);
                s.ShowTNSAndPlayStingIfSelectable(notification, StyledNotification.NotificationStyle.kSimTalking,
                    ObjectGuid.InvalidObjectGuid, s.ObjectId, ("sting_relic_discover_last"));
            }
        }

        /// <summary>
        /// Returns the number of distinct relics found in the collection, not the total number of
        /// finds. An undiscovered type returns 0.
        /// </summary>
        public int GetNumFoundInCollection(CollectableRelicType collectionType)
        {
            Dictionary<CollectableRelicGuid, CollectableRelicJournalData> map;
            if(mRelicTypeToRelicGuidMap.TryGetValue(collectionType, out map) == true)
            {
                return map.Count;
            }
            return 0;
        }

        /// <summary>
        /// Returns one weight per id, in the same order as relicGuids. It is based on the active
        /// household, or on the travel household when there is no active one.
        /// </summary>
        public static List<float> GetCollectableRelicWeights(List<CollectableRelicGuid> relicGuids, CollectableRelicType collectionType)
        {
            Household h = (Household.ActiveHousehold != null) ? Household.ActiveHousehold : GameStates.TravelHousehold;
            List<float> ret = new List<float>();
            for (int i = 0; i < relicGuids.Count; i++)
            {
                CollectableRelicGuid g = relicGuids[i];

                // While the static cache exists, the first weight calculated for an id is reused
                // for later calls, even if the collection type or household has changed since.
                // When the cache is null, every weight is recalculated.
                if (sCollectableRelicWeightCache != null)
                {
                    if (!sCollectableRelicWeightCache.ContainsKey(g))
                        sCollectableRelicWeightCache.Add(g, GetWeightForCollectableRelic(g, collectionType, h));
                    ret.Add(sCollectableRelicWeightCache[g]);
                }
                else
                    ret.Add(GetWeightForCollectableRelic(g, collectionType, h));
            }

            return ret;
        }

        /// <summary>
        /// Starts at the maximum ticket count and takes off an equal share for each household sim
        /// who already has the relic. With max 100, min 1 and 3 sims, the share is 33, so two
        /// owners give 34 and all three give the minimum of 1.
        /// </summary>
        private static float GetWeightForCollectableRelic(CollectableRelicGuid relicGuid, CollectableRelicType collectionType, Household h)
        {
            float ret = kMaxNumCollectableRelicTickets;
            // With no household there is nobody to compare against, so the relic keeps its full
            // weight.
            if (h == null) return ret;
            // With an empty household, this float division gives infinity instead of throwing, but
            // the loop below does not run, so the maximum is still returned.
            float tmp = (float)(kMaxNumCollectableRelicTickets - kMinNumCollectableRelicTickets) / (float)h.Sims.Count;
            foreach (Sim s in h.Sims)
            {
                Dictionary<CollectableRelicGuid, CollectableRelicJournalData> guidToData;
                if (s.SimDescription.RelicStats.mRelicTypeToRelicGuidMap.TryGetValue(collectionType, out guidToData) == true)
                {
                    if (guidToData.ContainsKey(relicGuid))
                    {
                        ret -= tmp;
                    }
                }
            }
            return ret;
        }

        #endregion

        #region For exporting or importing content
        /// <summary>
        /// Writes every scalar counter under its own fixed key, then the two per-culture arrays,
        /// then the collection map as a child stream, and finally calls the base export. Import
        /// must read the same keys for values to round-trip.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteInt32(kExportGuidNumSitesExcavated, mNumDigSitesExcavated);

            // Trash
            writer.WriteInt32(kExportGuidMostValuableTrashRelic, mMostValuableTrashRelic);
            writer.WriteInt32(kExportGuidOldestTrashRelic, mAgeOfOldestTrashRelic);
            writer.WriteInt32(kExportGuidNumTrashRelicsAnalyzed, mNumTrashRelicsAnalyzed);
            writer.WriteInt32(kExportGuidMoneyEarnedSellingTrashRelics, mMoneyEarnedSellingTrashRelics);

            // Collectables
            writer.WriteInt32(kExportGuidMostValuableCollectableRelic, mMostValuableCollectableRelic);
            writer.WriteInt32(kExportGuidOldestCollectableRelic, mAgeOfOldestCollectableRelic);
            writer.WriteInt32(kExportGuidNumCollectableRelicsAnalyzed, mNumCollectableRelicsAnalyzed);
            writer.WriteInt32(kExportGuidMoneyEarnedSellingCollectableRelics, mMoneyEarnedSellingCollectableRelics);

            // Achievements
            writer.WriteInt32(kExportGuidNumberCollectionsCompleted, mNumberCollectionsCompleted);
            writer.WriteBool(kExportGuidHistoricalHoarderIsNew, mHistoricalHoarderIsNew);
            writer.WriteBool(kExportGuidRelicCollectionConnoisseurIsNew, mRelicCollectionConnoisseurIsNew);

            // Relics found data
            writer.WriteInt32(kExportGuidNumTrashRelicsFoundPerCulture, mNumTrashRelicsFoundPerCulture);
            writer.WriteInt32(kExportGuidNumCollectableRelicsFoundPerCulture, mNumCollectableRelicsFoundPerCulture);
            // The child stream must be committed after the map is written into it and before any
            // further writes to the parent.
            ExportRelicCollectionTypeMap(writer.CreateChild(kExportGuidRellicCollectionMap));
            writer.CommitChild();

            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        // For loading a sim from game
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // Each read has a default. Counters default to 0, ages default to the int.MinValue
            // unknown value, and new-flags default to false, so a stream missing a key still
            // leaves consistent stats.
            reader.ReadInt32(kExportGuidNumSitesExcavated, out mNumDigSitesExcavated, 0);

            // Trash
            reader.ReadInt32(kExportGuidMostValuableTrashRelic, out mMostValuableTrashRelic, 0);
            reader.ReadInt32(kExportGuidOldestTrashRelic, out mAgeOfOldestTrashRelic, int.MinValue);
            reader.ReadInt32(kExportGuidNumTrashRelicsAnalyzed, out mNumTrashRelicsAnalyzed, 0);
            reader.ReadInt32(kExportGuidMoneyEarnedSellingTrashRelics, out mMoneyEarnedSellingTrashRelics, 0);

            // Collectables
            reader.ReadInt32(kExportGuidMostValuableCollectableRelic, out mMostValuableCollectableRelic, 0);
            reader.ReadInt32(kExportGuidOldestCollectableRelic, out mAgeOfOldestCollectableRelic, int.MinValue);
            reader.ReadInt32(kExportGuidNumCollectableRelicsAnalyzed, out mNumCollectableRelicsAnalyzed, 0);
            reader.ReadInt32(kExportGuidMoneyEarnedSellingCollectableRelics, out mMoneyEarnedSellingCollectableRelics, 0);

            // Achievements
            reader.ReadInt32(kExportGuidNumberCollectionsCompleted, out mNumberCollectionsCompleted, 0);
            reader.ReadBool(kExportGuidHistoricalHoarderIsNew, out mHistoricalHoarderIsNew, false);
            reader.ReadBool(kExportGuidRelicCollectionConnoisseurIsNew, out mRelicCollectionConnoisseurIsNew, false);

            // Relics found data
            reader.ReadInt32(kExportGuidNumTrashRelicsFoundPerCulture, out mNumTrashRelicsFoundPerCulture);
            reader.ReadInt32(kExportGuidNumCollectableRelicsFoundPerCulture, out mNumCollectableRelicsFoundPerCulture);
            // Rebuilds the journal map from the child stream and replaces whatever map was there
            // before.
            ImportRelicCollectionTypeMap(reader.GetChild(kExportGuidRellicCollectionMap));

            return base.ImportContent(resKeyTable, objIdTable, reader);
        }

        /// <summary>
        /// Layout: key 0 holds the entry count, then each entry uses an odd key for its type id and
        /// the next even key for a child stream. With two types, the keys are 1 and 3 for types and
        /// 2 and 4 for children.
        /// </summary>
        private void ExportRelicCollectionTypeMap(IPropertyStreamWriter writer)
        {
            uint key = 0;
            writer.WriteInt32(key++, mRelicTypeToRelicGuidMap.Count);

            uint childKeyEvenKeys = 1;
            foreach (KeyValuePair<CollectableRelicType, Dictionary<CollectableRelicGuid, CollectableRelicJournalData>> kvp in mRelicTypeToRelicGuidMap)
            {
                writer.WriteUint32(childKeyEvenKeys++, (uint)kvp.Key);                
                // The child for each type is written using the same count-then-odd-even-pairs
                // layout by ExportGuidToJornalData.
                ExportGuidToJornalData(writer.CreateChild(childKeyEvenKeys++), kvp.Value);
                writer.CommitChild();
            }
        }

        /// <summary>
        /// Uses the same layout as the outer map. Each relic id goes under an odd key, and its
        /// journal data is written into a child under the following even key.
        /// </summary>
        private void ExportGuidToJornalData(IPropertyStreamWriter writer, Dictionary<CollectableRelicGuid, CollectableRelicJournalData> map)
        {
            uint key = 0;
            writer.WriteInt32(key++, map.Count);
            uint childKeyEvenKeys = 1;

            foreach (KeyValuePair<CollectableRelicGuid, CollectableRelicJournalData> kvp in map)
            {
                writer.WriteUint32(childKeyEvenKeys++, (uint)kvp.Key);                
                kvp.Value.ExportContent(writer.CreateChild(childKeyEvenKeys++));
                writer.CommitChild();
            }
        }

        /// <summary>
        /// Reads the pairs from the last one back to the first. For a count of 2, it reads the
        /// child at 4 and the type at 3, then the child at 2 and the type at 1, which matches the
        /// export order.
        /// </summary>
        private void ImportRelicCollectionTypeMap(IPropertyStreamReader reader)
        {
            uint key = 0;
            int numEntries;
            reader.ReadInt32(key++, out numEntries, 0);
            // Doubling the count gives the highest key used, since each entry takes two keys after
            // key 0.
            numEntries *= 2;
            mRelicTypeToRelicGuidMap = new Dictionary<CollectableRelicType, Dictionary<CollectableRelicGuid, CollectableRelicJournalData>>();

            while (numEntries > 0)
            {
                Dictionary<CollectableRelicGuid, CollectableRelicJournalData> subMap =
                    ImportGuidToJornalData(reader.GetChild((uint)(numEntries--)));
                
                uint guidAsUint;
                // This post-decrement leaves numEntries at the even child key of the previous
                // pair, and the loop stops once key 1 has been read.
                reader.ReadUint32((uint)(numEntries--), out guidAsUint, 0);
                
                // Assigns by index rather than with Add, so if a type appears twice the later one
                // read replaces the earlier one instead of throwing.
                mRelicTypeToRelicGuidMap[(CollectableRelicType)guidAsUint] = subMap;
            }
        }

        private Dictionary<CollectableRelicGuid, CollectableRelicJournalData> ImportGuidToJornalData(IPropertyStreamReader reader)
        {
            uint key = 0;
            int numEntries;
            // A missing count reads as 0, which skips the loop and returns an empty map.
            reader.ReadInt32(key++, out numEntries, 0);
            numEntries *= 2;
            
            Dictionary<CollectableRelicGuid, CollectableRelicJournalData> ret = 
                new Dictionary<CollectableRelicGuid, CollectableRelicJournalData>();
            
            while (numEntries > 0)
            {
                CollectableRelicJournalData data = new CollectableRelicJournalData();
                // A new journal entry is filled from its child stream before being stored under
                // the id read from the odd key just below it.
                data.ImportContent(reader.GetChild((uint)(numEntries--)));

                uint guidAsUint;
                reader.ReadUint32((uint)(numEntries--), out guidAsUint, 0);
                
                ret[(CollectableRelicGuid)guidAsUint] = data;
            }

            return ret;
        }
        #endregion

        #region Relic Stat Tracking Callbacks
        public void IncrementDigSitesExcavated()
        {
            mNumDigSitesExcavated++;
        }

        /// <summary>
        /// Updates one sim's tracker for a find. It increases the per-culture count for the relic's
        /// kind and registers collectables in the journal. If the sim is instantiated, it sends the
        /// acquired event and a tutorial lesson. It always updates the best value and age.
        /// </summary>
        private void RelicCollectedInternal(IRelic relic, bool bShowTNS)
        {
            ICollectableRelic c = relic as ICollectableRelic;
            if (c != null)
            {
                // The culture value is used directly as an index into the three-slot array.
                mNumCollectableRelicsFoundPerCulture[(int)relic.CultureType]++;

                // Register the the relicguid was found
                RegisterCollectableFound(c, bShowTNS);
            }
            else
            {
                mNumTrashRelicsFoundPerCulture[(int)relic.CultureType]++;
            }

            Sim s = mOwner.CreatedSim;
            if (s != null)
            {
                EventTracker.SendEvent(EventTypeId.kAcquiredRelic, s, relic);
                if (c != null)
                {
                    Tutorialette.TriggerLesson(Lessons.TombCollectableRelic, mOwner.CreatedSim);
                }
                else
                {
                    Tutorialette.TriggerLesson(Lessons.TombTrashRelic, mOwner.CreatedSim);
                }
            }

            // Runs for both kinds after the counts are updated, which may also trigger the
            // lifetime-opportunity check.
            UpdateOverallRelicStats(relic);
        }

        /// <summary>
        /// Adds the same relic to every instantiated household member's own tracker. Only the
        /// member whose description is this tracker's owner gets the discovery and completion
        /// notifications.
        /// </summary>
        public void RelicCollected(IRelic relic)
        {
            //only show TNS for the owner
            foreach (Sim s in mOwner.Household.Sims)
            {
                if (s.SimDescription == mOwner)
                {
                    s.SimDescription.RelicStats.RelicCollectedInternal(relic, true);
                }
                else
                {
                    s.SimDescription.RelicStats.RelicCollectedInternal(relic, false);
                }
            }

            // Sent once per collection with no sim actor, after every household member has been
            // updated.
            EventTracker.SendEvent(EventTypeId.kCollectedRelic, null, relic);
        }

        /// <summary>
        /// Counts the analysis for the relic's kind. For a collectable, it also refreshes its
        /// journal entry, then updates the overall best value and oldest age. Without this step, an
        /// analyzed relic's age would not be recorded.
        /// </summary>
        public void RelicAnalyzed(IRelic relic)
        {
            ICollectableRelic c = relic as ICollectableRelic;
            if (c != null)
            {
                mNumCollectableRelicsAnalyzed++;
                UpdateCollectableStats(relic as ICollectableRelic);
            }
            else
            {
                mNumTrashRelicsAnalyzed++;
            }
            UpdateOverallRelicStats(relic);
        }

        /// <summary>
        /// Only adds to the earnings totals. It does not change the best value, the ages or the
        /// journal.
        /// </summary>
        public void RelicSold(IRelic relic)
        {
            ICollectableRelic c = relic as ICollectableRelic;
            if (c != null)
            {
                mMoneyEarnedSellingCollectableRelics += relic.Value;
            }
            else
            {
                mMoneyEarnedSellingTrashRelics += relic.Value;
            }
        }

        /// <summary>
        /// Keeps the maximum value and maximum age for each kind. The value is compared on every
        /// call, but the age only when the relic has been analyzed, so unanalyzed relics cannot
        /// replace the unknown age.
        /// </summary>
        private void UpdateOverallRelicStats(IRelic r)
        {
            ICollectableRelic c = r as ICollectableRelic;
            if (c != null)
            {
                // Values start at 0, so a relic worth 0 or less never replaces the stored maximum.
                if (mMostValuableCollectableRelic < r.Value)
                {
                    mMostValuableCollectableRelic = r.Value;
                }
                if (r.HasBeenAnalyzed && mAgeOfOldestCollectableRelic < r.Age)
                {
                    mAgeOfOldestCollectableRelic = r.Age;
                }
            }
            else
            {
                if (mMostValuableTrashRelic < r.Value)
                {
                    mMostValuableTrashRelic = r.Value;
                }
                if (r.HasBeenAnalyzed && mAgeOfOldestTrashRelic < r.Age)
                {
                    mAgeOfOldestTrashRelic = r.Age;
                }
            }
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// The number of collections with at least one find, counted from the map's type keys and
        /// never stored separately.
        /// </summary>
        int mNumCollectionsDiscovered
        {
            get
            {
                return mRelicTypeToRelicGuidMap.Count;
            }
        }

        /// <summary>
        /// Adds up the three per-culture slots. For example, 4, 2 and 7 give 13.
        /// </summary>
        public int NumCollectableRelicsFound
        {
            get
            {
                int total = 0;
                for (int i = 0; i < mNumCollectableRelicsFoundPerCulture.Length; i++)
                {
                    total += mNumCollectableRelicsFoundPerCulture[i];
                }
                return total;
            }
        }

        public int NumTrashRelicsFound
        {
            get
            {
                int total = 0;
                for (int i = 0; i < mNumTrashRelicsFoundPerCulture.Length; i++)
                {
                    total += mNumTrashRelicsFoundPerCulture[i];
                }
                return total;
            }
        }

        #endregion

        #region Stat Trackign Helper Functions
        /// <summary>
        /// Adds the relic stats table prefix to a short id, so callers pass names like
        /// MostValuableRelic.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Objects/Spawners/Relic/RelicStats:" + name, parameters);
        }

        public static string LocalizeNumber(int num)
        {
            return LocalizeString("NumberAsString", num);
        }

        public static string LocalizeMoney(int num)
        {
            return LocalizeString("NumberToMoney", num);
        }

        /// <summary>
        /// True only when every culture's combined collectable and trash count reaches the
        /// threshold. With a threshold of 20, counts of 20, 25 and 19 fail because of the last
        /// culture.
        /// </summary>
        public bool IsHistoricalHoarder
        {
            get
            {
                bool b = true;
                for (int i = 0; i < mNumCollectableRelicsFoundPerCulture.Length; i++)
                {
                    // Both arrays are indexed with the same culture value, and the loop length
                    // comes from the collectable array, so both must stay the same length.
                    if ((mNumCollectableRelicsFoundPerCulture[i] + mNumTrashRelicsFoundPerCulture[i]) < kNumRelicsForHoarder)
                    {
                        b = false;
                        break;
                    }
                }
                return b;
            }
        }

        public string GetHistoricalHoarderAchievedLocString()
        {
            // Displays the bonus percent scaled to a whole number, so 0.5 appears as 50.
            return LocalizeString("HistoricalHoarderDesc", mOwner, kHistoricalHoarderValueIncreasePercent * 100.0f);
        }

        public bool IsCollectionConnoisseur
        {
            get
            {
                // Uses a greater-than-or-equal comparison, so the achievement stays complete if
                // the counter later rises past the threshold.
                if (mNumberCollectionsCompleted >= kNumCompleteCollectionsForConnoisseur)
                {
                    return true;
                }
                return false;
            }
        }

        public string GetCollectionConnoisseurAchievedLocString()
        {
            return LocalizeString("RelicCollectionConnoisseurDesc", mOwner, kCollectionConnoisseurMoodPercentIncrease * 100.0f);
        }
        #endregion

        #region Stat Tracking Data

        private const string sLocalizationKey = "Gameplay/Objects/Spawners/Relic/RelicStats";

        /// <summary>
        /// Increased by IncrementDigSitesExcavated and only shown on the base journal page.
        /// </summary>
        int mNumDigSitesExcavated = 0;

        // Details Read off trash relics
        int mMostValuableTrashRelic = 0; // Stores the value of the most valuable found relic
        int mAgeOfOldestTrashRelic = int.MinValue; // Stores the age of the oldest trash relic analyzed
        int mNumTrashRelicsAnalyzed = 0; // Stores the number of relics analyzed
        int mMoneyEarnedSellingTrashRelics = 0; // Stores the amount of money Earned
        
        // Details Read off collectables
        int mMostValuableCollectableRelic = 0; // Stores the value of the most valuable found relic
        int mAgeOfOldestCollectableRelic = int.MinValue; // Stores the age of the oldest relic analyzed
        int mNumCollectableRelicsAnalyzed = 0; // Stores the number of relics analyzed
        int mMoneyEarnedSellingCollectableRelics = 0; // Stores the amount of money Earned

        /// <summary>
        /// Increased only when RegisterCollectableFound fills the final slot of a collection, and
        /// it is saved separately instead of being recalculated from the map.
        /// </summary>
        int mNumberCollectionsCompleted = 0; // A counter

        [TunableComment("Number of relics found from each culture to become to get Historical Hoarder achievement")]
        [Tunable]
        public static int kNumRelicsForHoarder = 20;
        /// <summary>
        /// Starts true on a new tracker. The UI clears it through IsNew, and export saves the
        /// cleared value.
        /// </summary>
        bool mHistoricalHoarderIsNew = true;
        
        [Tunable]
        [TunableComment("Number of relic collections completed to get Relic Collection Connoisseur achievement")]
        static int kNumCompleteCollectionsForConnoisseur = 6;
        bool mRelicCollectionConnoisseurIsNew = true;

        [TunableComment("Range:  0.0 - 1.0  Description: Percent increase applied to discovered relic value when you have historical hoarder achievement")]
        [Tunable]
        public static float kHistoricalHoarderValueIncreasePercent = 0.5f;
        [Tunable]
        [TunableComment("Range:  0.0 - 1.0  Description:  Percent increase in mood gained by wondrous Collection Buff if you have CollectionConnoisseur achievement")]
        public static float kCollectionConnoisseurMoodPercentIncrease = 0.5f;

        /// <summary>
        /// Three slots, one for each culture value used as an index. Import reads these arrays back
        /// under their own keys.
        /// </summary>
        int[] mNumCollectableRelicsFoundPerCulture = new int[3];
        int[] mNumTrashRelicsFoundPerCulture = new int[3];

        [Tunable]
        [TunableComment("Number of tickets a specific collectable relic should have when no sims in the household have found that relic")]
        public static int kMaxNumCollectableRelicTickets = 100;
        [TunableComment("Number of tickets a specific collectable relic should have when All sims in the household have found that relic")]
        [Tunable]
        public static int kMinNumCollectableRelicTickets = 1;

        /// <summary>
        /// Static and excluded from persistence, so cached weights last only as long as this static
        /// field is set and are never saved. When it is null, caching is turned off.
        /// </summary>
        [Persistable(false)]
        public static Dictionary<CollectableRelicGuid, float> sCollectableRelicWeightCache = null;
        #endregion

        #region ExportGuids

        /// <summary>
        /// Fixed stream keys shared by ExportContent and ImportContent. Changing any key means
        /// earlier exported data would no longer be read for that field.
        /// </summary>
        const uint kExportGuidNumSitesExcavated = 0x08A119CF;

        const uint kExportGuidMostValuableTrashRelic = 0x08A119D3;
        const uint kExportGuidOldestTrashRelic = 0x08A119DC;
        const uint kExportGuidNumTrashRelicsAnalyzed = 0x08A119E4;
        const uint kExportGuidMoneyEarnedSellingTrashRelics = 0x08A119EF;

        const uint kExportGuidMostValuableCollectableRelic = 0x08A119D7;
        const uint kExportGuidOldestCollectableRelic = 0x08A119E1;
        const uint kExportGuidNumCollectableRelicsAnalyzed = 0x08A119EA;
        const uint kExportGuidMoneyEarnedSellingCollectableRelics = 0x08A119F3;

        const uint kExportGuidNumberCollectionsCompleted = 0x08A119F8;
        const uint kExportGuidHistoricalHoarderIsNew = 0x08A11A08;
        const uint kExportGuidRelicCollectionConnoisseurIsNew = 0x08A11A10;

        const uint kExportGuidNumTrashRelicsFoundPerCulture = 0x08A120EB;
        const uint kExportGuidNumCollectableRelicsFoundPerCulture = 0x08A120D8;
        const uint kExportGuidRellicCollectionMap = 0x08A13ADC;
        #endregion
    }
}
