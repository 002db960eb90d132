/*
 * Gives a game object a source of treasure and creates the treasure objects when asked. There are
 * three kinds of source: a regular row key, a one-time row key, and an adventure source, which is
 * either a list of pre-made objects or a row key. Row keys are looked up in a static table of
 * TreasureInfo rows that ParseData fills from the "Treasures" XML data. A resolved row's
 * PickTreasure makes a weighted pick of a treasure type, calls the matching Pick method to create
 * objects out of the world, and produces a localized reward name. PickTreasureFromTreasureInfo
 * then gives each object a LootComponent and, when a sim is given, can play a sound and notice and
 * move the objects into that sim's inventory. The keys persist through ExportContent/ImportContent
 * and through world-builder data, and a per-visit counter is reset each time travel completes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using System.Runtime.CompilerServices;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.ObjectComponents
{
	/// <summary>
	/// Each owning GameObject holds its own instance with its own keys and per-visit counter. The
	/// treasure table, the relic factory cache and the tunables are static and shared by every
	/// instance, so ParseData must have run before any instance can resolve a key.
	/// </summary>
	public class TreasureComponent : StaticObjectComponent
	{
        /// <summary>
        /// Prefix for this component's own strings; LocalizeString joins it to a name with a colon,
        /// so "NoTreasureSet" becomes "Gameplay/ObjectComponents/TreasureComponent:NoTreasureSet".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/ObjectComponents/TreasureComponent";
        /// <summary>
        /// ExportContent writes and ImportContent reads a child stream under this key; the four
        /// keys that follow name the string entries inside that child.
        /// </summary>
        private const uint kTreasureComponentKey = 143203368u;
        private const uint kOneTimeTreasureInfoKey = 143203432u;
        private const uint kRegularTreasureInfoKey = 143203433u;
        private const uint kAdventureTreasureInfoKey = 144530573u;
        private const uint kAdventureKey = 143203434u;
        
        /// <summary>
        /// Component name under which world-builder attributes are stored, read back and
        /// enumerated; ParseData also uses it as the name of the XML table holding the treasure
        /// rows.
        /// </summary>
        private const string kWorldBuilderDataName = "TreasureComponent";
        /// <summary>
        /// Pairs each numeric property key, written as text, with the attribute name that Get and
        /// Set use. LoadWorldBuilderData hands this to SetKeyRemap before reading, so data stored
        /// under either form can be found. Entries must stay in key/name order.
        /// </summary>
        private static readonly string[] kWorldBuilderDataKeyRemap = new string[]
        {
            kRegularTreasureInfoKey.ToString(), "RegularTreasureInfoKey",
            kOneTimeTreasureInfoKey.ToString(), "OneTimeTreasureInfoKey",
            kAdventureKey.ToString(), "AdventureKey"
        };

        /// <summary>
        /// Pre-made objects stored by PlaceAdventureTreasure(List). GetAdventureTreasureInternal
        /// hands the list out once and then sets this field to null.
        /// </summary>
        private List<IGameObject> mSpecialTreasure = null;
        /// <summary>
        /// Row key for a single adventure draw. GetAdventureTreasureInternal clears it after
        /// reading it, whether or not the row resolved. Unlike the other keys, it is not part of
        /// world-builder data.
        /// </summary>
        private string mAdventureTreasureInfoKey = null;
        /// <summary>
        /// Row key that takes priority over the regular key. It is cleared only after it resolves
        /// to a row and a draw is made from it.
        /// </summary>
        private string mOneTimeTreasureInfoKey = null;
        /// <summary>
        /// Row key used for repeated draws. No draw ever clears it, so an object with this key set
        /// yields treasure from the same row every time it is asked.
        /// </summary>
        private string mRegularTreasureInfoKey = null;
        /// <summary>
        /// Persisted and exposed through AdventureKey, but no draw in this class reads it. It
        /// starts as empty rather than null, which matches the empty default used when importing
        /// and when saving world-builder data.
        /// </summary>
        private string mAdventureKey = string.Empty;
        /// <summary>
        /// Counts standard draws that resolved to a row. GetStandardTreasureInternal increments it,
        /// and ResetTreasure zeroes it when travel completes. Adventure draws do not change it.
        /// </summary>
        private int mNumberOfTreasuresObtainedThisVisit = 0;

#region Treasure Min, Max, Multiplier

        /// <summary>
        /// PlayTreasureCollectionBehavior compares the summed value of a draw against this with a
        /// strict greater-than, so a total equal to the threshold does not count as high value.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Simoleans.  Description:  Number of simoleans a treasure must be worth to get the high value treasure acquisition behavior.")] 
        public static int kHighestValueThreshold = 100;
        /// <summary>
        /// Checked only after the high threshold fails, also with a strict greater-than. With both
        /// defaults at 100, a total of 100 or less plays the low behavior.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Simoleans.  Description:  Number of simoleans a treasure must be worth to get the medium value treasure acquisition behavior.")] 
        public static int kMediumValueThreshold = 100;
        /// <summary>
        /// Sound names passed to Audio.StartObjectSound on the acquiring sim, one for each value
        /// tier.
        /// </summary>
        private const string kHighValueTreasureSoundName = "sting_treasure_hi";
        private const string kMediumValueTreasureSoundName = "sting_treasure_med";
        private const string kLowValueTreasureSoundName = "sting_treasure_low";

#endregion Treasure Min, Max, Multiplier

        // static stuff

        private static Dictionary<string,TreasureInfo> sTreasureData = new Dictionary<string,TreasureInfo>();
        /// <summary>
        /// Filled lazily by GetRelicFactory. It stays null for as long as the factory type cannot
        /// be resolved.
        /// </summary>
        private static IRelicFactory sRelicFactory = null;

        /// <summary>
        /// Passed to RandomChance01 in PickSeed. When that roll succeeds, the row's average seed
        /// quality is replaced with a random one.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Percent.  Description:  Chance of getting a different seed quality than the one specified by the spreadsheet.")]
        public static float kRandomSeedQualityChance = 0.1f;
        

        private TreasureComponent() { }
		
		public TreasureComponent(GameObject o) : base(o) { }

        /// <summary>
        /// Creates the component with its regular row key already set. The key is not checked
        /// against the treasure table here.
        /// </summary>
        public TreasureComponent(GameObject o, string regularTreasureInfoKey)
            : base(o) 
        { 
            mRegularTreasureInfoKey = regularTreasureInfoKey;
        }


        /// <summary>
        /// Signature of the listeners for OnTresureInfoSetEvent; it takes no arguments, so a
        /// listener must read the new keys from the component itself.
        /// </summary>
        [PersistableAttribute(false)]
        public delegate void OnTreasureInfoSet();

        /// <summary>
        /// Raised by SendTreasureSetEvent after the set-treasure interaction writes either key.
        /// Writes made through other paths, such as SetDefaultIfNotSet or ImportContent, do not
        /// raise it.
        /// </summary>
        public event OnTreasureInfoSet OnTresureInfoSetEvent;

		/// <summary>
		/// Subscribes to the travel-complete event, which resets the per-visit counter, and to the
		/// world-builder save event, so these two handlers live as long as the component. Dispose
		/// removes them again.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();
            GameStates.TravelComplete += OnTravelToWorld;
            WorldBuilderData.SaveWorldBuilderData += SaveWorldBuilderData;
		}

		/// <summary>
		/// Unsubscribes the handlers added in OnStartup. The travel handler is removed only while
		/// the game is not shutting down; the world-builder save handler is removed in every case.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (!GameStates.IsGameShuttingDown)
			{
                GameStates.TravelComplete -= OnTravelToWorld;
			}
            WorldBuilderData.SaveWorldBuilderData -= SaveWorldBuilderData;
        }

		/// <summary>
		/// Writes all four keys into one child stream; null keys are passed to WriteString as they
		/// are. The adventure objects in mSpecialTreasure and the per-visit counter are not
		/// written.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			IPropertyStreamWriter component = writer.CreateChild(kTreasureComponentKey);
            component.WriteString(kOneTimeTreasureInfoKey, mOneTimeTreasureInfoKey);
            component.WriteString(kRegularTreasureInfoKey, mRegularTreasureInfoKey);
            component.WriteString(kAdventureTreasureInfoKey, mAdventureTreasureInfoKey);
            component.WriteString(kAdventureKey, mAdventureKey);
            writer.CommitChild();
			return true;
		}
		/// <summary>
		/// When no child exists, the keys keep their current values and the method still reports
		/// success. When the child exists, the three row keys default to null and the adventure key
		/// to empty for any entry that is missing.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			IPropertyStreamReader component = reader.GetChild(kTreasureComponentKey);
			if (component == null)
			{
				return true;
			}
            component.ReadString(kOneTimeTreasureInfoKey, out mOneTimeTreasureInfoKey, null);
            component.ReadString(kRegularTreasureInfoKey, out mRegularTreasureInfoKey, null);
            component.ReadString(kAdventureTreasureInfoKey, out mAdventureTreasureInfoKey, null);
            component.ReadString(kAdventureKey, out mAdventureKey, string.Empty);
			return true;
		}

        /// <summary>
        /// Stores the regular and one-time keys and the adventure key as named attributes for the
        /// owner's object id; the last argument is the default value for each entry. The adventure
        /// row key is not stored.
        /// </summary>
        private void SaveWorldBuilderData()
        {
            WorldBuilderData.Set(kWorldBuilderDataName, Owner.ObjectId, "RegularTreasureInfoKey", mRegularTreasureInfoKey, null);
            WorldBuilderData.Set(kWorldBuilderDataName, Owner.ObjectId, "OneTimeTreasureInfoKey", mOneTimeTreasureInfoKey, null);
            WorldBuilderData.Set(kWorldBuilderDataName, Owner.ObjectId, "AdventureKey", mAdventureKey, string.Empty);
        }

        /// <summary>
        /// Installs the key remap first so that the three Get calls can find attributes stored
        /// under numeric keys. Each Get writes directly into the field by ref.
        /// </summary>
        private void LoadWorldBuilderData()
        {
            WorldBuilderData.SetKeyRemap(kWorldBuilderDataKeyRemap);
            WorldBuilderData.Get(kWorldBuilderDataName, Owner.ObjectId, "RegularTreasureInfoKey", ref mRegularTreasureInfoKey);
            WorldBuilderData.Get(kWorldBuilderDataName, Owner.ObjectId, "OneTimeTreasureInfoKey", ref mOneTimeTreasureInfoKey);
            WorldBuilderData.Get(kWorldBuilderDataName, Owner.ObjectId, "AdventureKey", ref mAdventureKey);
        }

        /// <summary>
        /// Walks every object id that has treasure attributes. Ids whose object no longer exists,
        /// or whose object has no TreasureComponent, are skipped.
        /// </summary>
        public static void LoadAllWorldBuilderData()
        {
            foreach (ObjectGuid objId in WorldBuilderData.GetAllAttributes(kWorldBuilderDataName).Keys)
            {
                GameObject go = objId.ObjectFromId<GameObject>();
                if (go != null && go.TreasureComponent != null)
                    go.TreasureComponent.LoadWorldBuilderData();
            }
        }

		/// <summary>
		/// Builds a full key from sLocalizationKey plus a colon and the name, then localizes it for
		/// the given gender.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}
		/// <summary>
		/// Same lookup as the gender-aware overload, with isFemale fixed to false.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return LocalizeString(false, name, parameters);
		}
        public override System.Type BaseType
        {
            get { return typeof(TreasureComponent); }
        }

        public string AdventureKey
        {
            get { return mAdventureKey; }
            set { mAdventureKey = value; }
        }

        /// <summary>
        /// True only for keys that survived parsing and validation in ParseData; a key is matched
        /// by its exact text.
        /// </summary>
        public static bool IsValidTreasureRow(string treasureType)
        {
            return sTreasureData.ContainsKey(treasureType);
        }

        /// <summary>
        /// Looks the factory type up by its assembly-qualified name and calls its parameterless
        /// constructor, caching the result in sRelicFactory.
        /// </summary>
        public static IRelicFactory GetRelicFactory()
        {
            // We'll have to invoke reflection to create the relic factory on objects in game pack 1.
            if (sRelicFactory == null)
            {
                Type type = Type.GetType("Sims3.Gameplay.Objects.Spawners.RelicFactory,Sims3GameplayObjects");
                // If the type or its parameterless constructor cannot be found, or the instance is
                // not an IRelicFactory, sRelicFactory stays null. The lookup is then tried again
                // on the next call, and this call returns null.
                if (type != null)
                {
                    ConstructorInfo constructorInfo = type.GetConstructor(new Type[] { });
                    if (constructorInfo != null)
                    {
                        sRelicFactory = (constructorInfo.Invoke(null) as IRelicFactory);
                    }
                }
            }

            return sRelicFactory;
        }

        /// <summary>
        /// A null or empty key returns an empty list with an empty name. An unknown key also
        /// returns an empty list with an empty name.
        /// </summary>
        public static List<IGameObject> GetTreasureForAdventures(Sim actor, string treasureKey, int mutltiplier, out string localizedRewardName, bool addToSimInventory)
        {
            List<IGameObject> treasures = new List<IGameObject>();
            localizedRewardName = string.Empty;

            // No collection behavior is played on this path. addToSimInventory and the multiplier
            // are passed straight through to the row's draw.
            if (!String.IsNullOrEmpty(treasureKey))
            {
                TreasureInfo treasureInfo = GetTreasureInfo(treasureKey, null);
                if (treasureInfo != null)
                    treasures = PickTreasureFromTreasureInfo(treasureInfo, actor, false, addToSimInventory, mutltiplier, out localizedRewardName);
            }

            return treasures;
        }

        /// <summary>
        /// Chooses one acquisition behavior for the whole group of objects. An empty list does
        /// nothing.
        /// </summary>
        public static void PlayTreasureCollectionBehavior(List<IGameObject> treasures, Sim actor)
        {
            if (treasures.Count == 0)
                return;

            // Only the first object is tested. If it plays its own acquisition behavior, the
            // value-based sound and notice are skipped for the whole list.
            IPlaySpecialAcquisitionBehavior specialReward = treasures[0] as IPlaySpecialAcquisitionBehavior;
            if (specialReward != null)
            {
                specialReward.PlayAcquisitionBehavior(actor);
            }
            else
            {
                // Sums Value across all objects. For example, 60 + 50 = 110 is greater than 100,
                // so the high branch runs; a total of exactly 100 falls through to the low branch
                // with the default tunings.
                int totalValue = 0;
                foreach (IGameObject treasure in treasures)
                    totalValue += treasure.Value;

                if (totalValue > kHighestValueThreshold)
                {
                    PlayHighValueTreasureCollectionBehavior(treasures, actor);
                }
                else if (totalValue > kMediumValueThreshold)
                {
                    PlayMediumValueTreasureCollectionBehavior(treasures, actor);
                }
                else
                {
                    PlayLowValueTreasureCollectionBehavior(treasures, actor);
                }
            }
        }

        /// <summary>
        /// Builds a tab-delimited row for each object with a TreasureComponent. Objects whose
        /// regular or one-time key is non-empty but missing from the treasure table are collected
        /// into the problem lists.
        /// </summary>
        public static void LogAllTreasureComponents()
        {
            List<GameObject> problemObjects = new List<GameObject>();
            List<string> problemKeys = new List<string>();

            // Copies the query result into a list before iterating it.
            List<GameObject> objs = new List<GameObject>(Queries.GetObjects<GameObject>());
            foreach (GameObject obj in objs)
            {
                TreasureComponent tc = obj.TreasureComponent;
                if(tc != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(obj.GetTabDelimitedObjectLocationInformation());
                    sb.Append("\t" + tc.mRegularTreasureInfoKey);
                    sb.Append("\t" + tc.mOneTimeTreasureInfoKey);

                    if(obj is ITreasureChest)
                        sb.Append("\t" + (obj as ITreasureChest).GetTabDelimitedTreasureChestInfo());

                    // problemObjects and problemKeys are filled in pairs so that index i of one
                    // matches index i of the other. An object with two bad keys is added twice,
                    // once for each key.
                    if(!string.IsNullOrEmpty(tc.mRegularTreasureInfoKey) && !IsValidTreasureRow(tc.mRegularTreasureInfoKey))
                    {
                        problemObjects.Add(obj);
                        problemKeys.Add(tc.mRegularTreasureInfoKey);
                    }
                    if(!string.IsNullOrEmpty(tc.mOneTimeTreasureInfoKey) && !IsValidTreasureRow(tc.mOneTimeTreasureInfoKey))
                    {
                        problemObjects.Add(obj);
                        problemKeys.Add(tc.mOneTimeTreasureInfoKey);
                    }
                }
            }

            if (problemObjects.Count > 0)
            {
                // Builds a line of location data and the bad key for each problem pair.
                for (int i = 0; i < problemObjects.Count; i++)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(problemObjects[i].GetTabDelimitedObjectLocationInformation());
                    sb.Append("\tBad key: " + problemKeys[i]);
                }
            }
        }

        /// <summary>
        /// Adds the set-treasure interaction for Build/Buy. The tomb status interaction is added
        /// only if it is not already in the shared list, so it never appears twice.
        /// </summary>
        public override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            buildBuyInteractions.Add(SetTreasureInfo.Singleton);
            if (!buildBuyInteractions.Contains(ShowTombObjectStatus.Singleton))
            {
                buildBuyInteractions.Add(ShowTombObjectStatus.Singleton);
            }
            base.AddBuildBuyInteractions(buildBuyInteractions);
        }

        public override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
        }

        /// <summary>
        /// Members are parsed by name from the "TreasureTypes" cell, and PickTreasure dispatches on
        /// them. None has no case in that switch, so a draw that lands on it returns an empty list
        /// with an empty name.
        /// </summary>
        private enum TreasureType
        {
            None,
            Gem,
            SmeltedMetal,
            Seed,
            CollectibleRelic,
            TrashRelic,
            MagicGnome,
            Trash,
            Money,
            AncientCoins,
            Nectar,
            Keystone,
            Fragment,
            DriedFood,
            NamedCollectibleRelic,
            MysteriousFragment1,
            MysteriousFragment2,
            MysteriousFragment3,
            MysteriousFragment4
        }

        /// <summary>
        /// PickDriedFood maps each member to an object name: Low to "DriedFoodLow", Medium to
        /// "DriedFoodMid" and High to "DriedFoodHigh".
        /// </summary>
        private enum DriedFoodType
        {
            Low,
            Medium,
            High,
        }

        /// <summary>
        /// PickFragment maps each member to the object it creates and to plural and single reward
        /// keys. Some object names differ from their reward keys.
        /// </summary>
        private enum FragmentType
        {
            SarcophagusOfTheKings,
            DiveWell,
            PushableStatue,
            EgyptianSarcophagus,
            PlainSarcophagus,
        }

        /// <summary>
        /// One parsed row of the treasure spreadsheet. Each pool of candidates (gems, metals,
        /// seeds, and so on) is a list paired with a list of ticket weights, and Validate requires
        /// the two lists of each pair to be the same length.
        /// </summary>
        [PersistableAttribute(false)]
        private class TreasureInfo
        {
            private string mStringId;
            private int mMinValue;
            private int mMaxValue;
            /// <summary>
            /// Years range used by GetAge for relics and nectar. It is passed to RandomUtil.GetInt
            /// as the row gives it.
            /// </summary>
            private int mMinYearsOld;
            private int mMaxYearsOld;
            /// <summary>
            /// Overwritten by the constructor. ParseData falls back to CurrentWorld when the cell
            /// does not parse, and only PickMagicGnome resolves CurrentWorld to a concrete culture.
            /// </summary>
            private RelicCultureType mCulture = RelicCultureType.InvalidWorld;
            private List<TreasureType> mTreasureTypes;
            private List<int> mTreasureTypeWeights;
            /// <summary>
            /// Passed to RandomChance01 at the start of each draw; a success returns nothing.
            /// </summary>
            private float mProbabilityOfBeingEmpty;
            private List<RockGemMetal> mGemTypes;
            private List<int> mGemTypeWeights;
            private List<CollectableRelicType> mCollectibleRelics;
            private List<int> mCollectibleRelicWeights;
            private List<RockGemMetal> mSmeltedMetalTypes;
            private List<int> mSmeltedMetalTypeWeights;
            private List<PlantRarity> mSeedRarities;
            private List<int> mSeedRarityWeights;
            private Quality mAverageSeedQuality = Quality.Neutral;
            private List<string> mKeystones;
            private List<int> mKeystoneWeights;
            private List<PileTuningSizes> mAncientCoinPileSizes;
            private List<int> mAncientCoinPileWeights;
            private List<DriedFoodType> mDriedFoodTypes;
            private List<int> mDriedFoodTypeWeights;
            /// <summary>
            /// Number of dried foods per unit of the multiplier. Validate rejects rows that offer
            /// DriedFood with a count of zero or less.
            /// </summary>
            private int mNumberOfDriedFoods;
            private List<CollectableRelicGuid> mNamedCollectibleRelics;
            private List<int> mNamedCollectibleRelicWeights;
            /// <summary>
            /// Bottles per unit of the multiplier. Validate rejects rows that offer Nectar with
            /// zero or fewer bottles.
            /// </summary>
            private int mNumNectarBottles;
            private List<FragmentType> mFragmentTypes;
            private List<int> mFragmentTypeWeights;

            /// <summary>
            /// Stores the lists that ParseData built without copying or checking them. Callers must
            /// run Validate before the row is used, because the Pick methods index the paired lists
            /// in step.
            /// </summary>
            public TreasureInfo(string stringId, int minValue, int maxValue, int minYearsOld, int maxYearsOld, RelicCultureType culture, List<TreasureType> treasureTypes, 
                List<int> treasureTypesTickets, float probabilityOfBeingEmpty, List<RockGemMetal> gemTypes, List<int> gemTypeTickets, List<CollectableRelicType> collectibleRelics, 
                List<int> collectibleRelicTickets, List<RockGemMetal> smeltedMetalTypes, List<int> smeltedMetalTypeTickets, List<PlantRarity> seedRarities, List<int> seedRarityTickets, 
                Quality averageSeedQuality, List<string> keystones, List<int> keystoneTickets, List<PileTuningSizes> ancientCoinPileSizes, List<int> ancientCoinPileWeights, 
                List<DriedFoodType> driedFoodTypes, List<int> driedFoodTypeWeights, int numberOfDriedFoods, List<CollectableRelicGuid> namedCollectibleRelics, 
                List<int> namedCollectibleRelicWeights, int numNectarBottles, List<FragmentType> fragmentTypes, List<int> fragmentTypeWeights)
            {
                mStringId = stringId;
                mMinValue = minValue;
                mMaxValue = maxValue;
                mMinYearsOld = minYearsOld;
                mMaxYearsOld = maxYearsOld;
                mCulture = culture;

                mTreasureTypes = treasureTypes; 
                mTreasureTypeWeights = treasureTypesTickets; 

                mProbabilityOfBeingEmpty = probabilityOfBeingEmpty; 

                mGemTypes = gemTypes; 
                mGemTypeWeights = gemTypeTickets; 

                mCollectibleRelics = collectibleRelics; 
                mCollectibleRelicWeights = collectibleRelicTickets; 

                mSmeltedMetalTypes = smeltedMetalTypes;
                mSmeltedMetalTypeWeights = smeltedMetalTypeTickets;  

                mSeedRarities = seedRarities; 
                mSeedRarityWeights = seedRarityTickets;
                mAverageSeedQuality = averageSeedQuality;

                mKeystones = keystones;
                mKeystoneWeights = keystoneTickets;

                mAncientCoinPileSizes = ancientCoinPileSizes;
                mAncientCoinPileWeights = ancientCoinPileWeights;

                mDriedFoodTypes = driedFoodTypes;
                mDriedFoodTypeWeights = driedFoodTypeWeights;
                mNumberOfDriedFoods = numberOfDriedFoods;

                mNamedCollectibleRelics = namedCollectibleRelics;
                mNamedCollectibleRelicWeights = namedCollectibleRelicWeights;

                mNumNectarBottles = numNectarBottles;

                mFragmentTypes = fragmentTypes;
                mFragmentTypeWeights = fragmentTypeWeights;
            }

            /// <summary>
            /// Checks every condition and combines them instead of returning at the first failure.
            /// A row fails if it offers no types, if an offered type that needs a pool has an empty
            /// pool, if any pool and its weights differ in length, or if a keystone name is
            /// unknown.
            /// </summary>
            public bool Validate()
            {
                bool valid = true;

                if(mTreasureTypes.Count == 0)
                    valid = false;
                // Types with no case here, such as Money, Trash, TrashRelic, MagicGnome and the
                // mysterious fragments, need no pool and so are not checked.
                foreach (TreasureType treasureType in mTreasureTypes)
                {
                    switch (treasureType)
                    {
                        case TreasureType.Gem:
                            if (mGemTypes.Count == 0)
                                valid = false;
                            break;
                        case TreasureType.SmeltedMetal:
                            if (mSmeltedMetalTypes.Count == 0)
                                valid = false;
                            break;
                        case TreasureType.Seed:
                            if (mSeedRarities.Count == 0)
                                valid = false;
                            break;
                        case TreasureType.CollectibleRelic:
                            if (mCollectibleRelics.Count == 0)
                                valid = false;
                            break;
                        case TreasureType.AncientCoins:
                            if (mAncientCoinPileSizes.Count == 0)
                                valid = false;
                            break;
                        case TreasureType.Keystone:
                            if (mKeystones.Count == 0)
                                valid = false;
                            break;
                        case TreasureType.DriedFood:
                            if (mDriedFoodTypes.Count == 0)
                                valid = false;
                            else if (mNumberOfDriedFoods <= 0)
                                valid = false;
                            break;
                        case TreasureType.NamedCollectibleRelic:
                            if (mNamedCollectibleRelics.Count == 0)
                                valid = false;
                            break;
                        case TreasureType.Nectar:
                            if (mNumNectarBottles <= 0)
                                valid = false;
                            break;
                        case TreasureType.Fragment:
                            if (mFragmentTypes.Count == 0)
                                valid = false;
                            break;
                    }
                }

                // These length checks cover every pool, including pools for types the row does not
                // offer, so a stray weight cell in an unused column still fails the row.
                if(mTreasureTypes.Count != mTreasureTypeWeights.Count)
                    valid = false;

                if(mGemTypes.Count != mGemTypeWeights.Count)
                    valid = false;

                if(mSmeltedMetalTypes.Count != mSmeltedMetalTypeWeights.Count)
                    valid = false;

                if(mCollectibleRelics.Count != mCollectibleRelicWeights.Count)
                    valid = false;

                if(mSeedRarities.Count != mSeedRarityWeights.Count)
                    valid = false;

                if(mKeystones.Count != mKeystoneWeights.Count)
                    valid = false;

                if(mAncientCoinPileSizes.Count != mAncientCoinPileWeights.Count)
                    valid = false;

                if(mDriedFoodTypes.Count != mDriedFoodTypeWeights.Count)
                    valid = false;

                if(mNamedCollectibleRelics.Count != mNamedCollectibleRelicWeights.Count)
                    valid = false;

                if(mFragmentTypes.Count != mFragmentTypeWeights.Count)
                    valid = false;

                // Each keystone entry must be a name or type that KeystoneMaker accepts; otherwise
                // KeystoneMaker.Make could be handed a string it cannot use.
                foreach (string keystoneType in mKeystones)
                {
                    if (!KeystoneMaker.IsValidKeystoneNameOrType(keystoneType))
                        valid = false;
                }

                return valid;
            }

            /// <summary>
            /// Localizes the row's StringID under the spreadsheet's treasure string table. The
            /// set-treasure picker and GetStatusText build the same key by hand.
            /// </summary>
            public string GetLocalizedName()
            {
                return Localization.LocalizeString("Gameplay/Excel/Treasures/TreasureComponent:" + mStringId);
            }
            
            /// <summary>
            /// Draws a value from a Gaussian over the row's range and truncates it to an int. For a
            /// sim with the relic-hunter trait, the value is scaled by the trait multiplier and
            /// rounded up: with a multiplier of 1.5, 41 becomes ceil(61.5) = 62.
            /// </summary>
            private int GetValue(Sim sim)
            {
                int value = (int)RandomUtil.RandomFloatGaussianDistribution(mMinValue, mMaxValue);
                if(sim != null && sim.HasTrait(TraitNames.LearnedRelicHunter))
                {
                    value = (int)Math.Ceiling(value * TraitTuning.LearnedRelicHunterTreasureValueMultiplier);
                }
                return value;
            }

            /// <summary>
            /// Draws a uniform random age over the row's range, then applies the same trait scaling
            /// and rounding up as GetValue.
            /// </summary>
            private int GetAge(Sim actor)
            {
                int age = RandomUtil.GetInt(mMinYearsOld, mMaxYearsOld);
                if(actor != null && actor.HasTrait(TraitNames.LearnedRelicHunter))
                {
                    age = (int)Math.Ceiling(age * TraitTuning.LearnedRelicHunterTreasureValueMultiplier);
                }
                return age;
            }

            /// <summary>
            /// Picks one gem type, makes one gem and cuts it randomly, then adds copies with the
            /// same cut until the list holds the multiplier's count. A multiplier of 3 gives three
            /// identically cut gems.
            /// </summary>
            private List<IGameObject> PickGem(Sim actor, int multiplier, out string locKey)
            {
                int whichIndex;
                // Works on a copy so that the trait boost does not change the row's stored weights
                // for later draws.
                List<int> tickets = new List<int>(mGemTypeWeights);

                List<RockGemMetal> valuableGems;

                if(actor != null && actor.HasTrait(TraitNames.LearnedRelicHunter))
                {
                    valuableGems = new List<RockGemMetal>(TraitTuning.LearnedRelicHunterValuableGems);
                    for (int i = 0; i < mGemTypes.Count; ++i)
                    {
                        if (valuableGems.Contains(mGemTypes[i]))
                        {
                            // Gems on the trait's valuable list get more tickets: with a
                            // multiplier of 1.5, 3 tickets become ceil(4.5) = 5, which raises
                            // their share of the draw.
                            tickets[i] = (int)Math.Ceiling(tickets[i] * TraitTuning.LearnedRelicHunterTreasureValueMultiplier);
                        }
                    }
                }

                RockGemMetal gemType = RandomUtil.GetWeightedRandomObjectFromList(tickets, mGemTypes, out whichIndex);
                IGameObject gem = RockGemMetalBase.Make(gemType, false);
                if (gem is IGem)
                {
                    (gem as IGem).CutGemWithRandomCut(actor);
                }

                List<IGameObject> uncutGems = new List<IGameObject>();
                uncutGems.Add(gem);

                // The loop stops early if a made object is not a gem. With a multiplier of 0 or 1
                // it does not run, so the result is a single gem.
                while (uncutGems.Count < multiplier)
                {
                    IGameObject obj = RockGemMetalBase.Make(gemType, false);
                    IGem uncut = obj as IGem;
                    if (uncut == null)
                        break;
                    uncut.CutGemWithSameCut(gem as IGem);
                    uncutGems.Add(uncut);
                }

                // More than one object selects the plural reward key and exactly one selects the
                // single key; the other Pick methods use the same rule.
                if (uncutGems.Count > 1)
                {
                    locKey = "Gem";
                }
                else
                {
                    locKey = "GemSingle";
                }

                return uncutGems;
            }

            /// <summary>
            /// Picks one metal type and smelts one piece. The number of pieces is the drawn value
            /// divided by one piece's value, times the multiplier, with at least the one piece
            /// already made.
            /// </summary>
            private List<IGameObject> PickMetal(Sim actor, int multiplier, out string locKey)
            {
                List<IGameObject> pickedMetals = new List<IGameObject>();

                int whichIndex;
                List<int> tickets = new List<int>(mSmeltedMetalTypeWeights);

                List<RockGemMetal> valuableMetals;
                if(actor != null && actor.HasTrait(TraitNames.LearnedRelicHunter))
                {
                    valuableMetals = new List<RockGemMetal>(TraitTuning.LearnedRelicHunterValuableMetals);
                    for (int i = 0; i < mSmeltedMetalTypes.Count; ++i)
                    {
                        if (valuableMetals.Contains(mSmeltedMetalTypes[i]))
                        {
                            tickets[i] = (int)Math.Ceiling(tickets[i] * TraitTuning.LearnedRelicHunterTreasureValueMultiplier);
                        }
                    }
                }

                RockGemMetal metalType = RandomUtil.GetWeightedRandomObjectFromList(tickets, mSmeltedMetalTypes, out whichIndex);

                IGameObject metalObject = RockGemMetalBase.Make(metalType, false);
                if (metalObject is IMetal)
                {
                    (metalObject as IMetal).SmeltMetal(null);
                }

                pickedMetals.Add(metalObject);

                int metalValue = GetValue(actor);
                // Integer division. For a value of 250 and a piece worth 40, 250 / 40 = 6, and
                // times a multiplier of 2 that gives 12, so the loop adds 11 pieces to the first.
                // A value below one piece's worth gives 0, and only the first piece is returned.
                int numToCreate = metalValue / metalObject.Value;
                numToCreate *= multiplier;
                if (numToCreate > 1)
                {
                    for (int i = 1; i < numToCreate; i++)
                    {
                        metalObject = RockGemMetalBase.Make(metalType, false);
                        if (metalObject is IMetal)
                        {
                            (metalObject as IMetal).SmeltMetal(null);
                        }
                        pickedMetals.Add(metalObject);
                    }
                }

                if (pickedMetals.Count > 1)
                {
                    locKey = "SmeltedMetal";
                }
                else
                {
                    locKey = "SmeltedMetalSingle";
                }

                return pickedMetals;
            }

            /// <summary>
            /// Picks one rarity, decides on a single quality, and creates as many plantables as the
            /// multiplier asks for, all with that rarity and quality.
            /// </summary>
            private List<IGameObject> PickSeed(Sim actor, int multiplier, out string locKey)
            {
                int whichIndex;
                List<int> tickets = new List<int>(mSeedRarityWeights);

                List<PlantRarity> valuableRarities;
                if(actor != null && actor.HasTrait(TraitNames.LearnedRelicHunter))
                {
                    valuableRarities = new List<PlantRarity>(TraitTuning.LearnedRelicHunterValuableRarities);
                    for (int i = 0; i < mSeedRarities.Count; ++i)
                    {
                        if (valuableRarities.Contains(mSeedRarities[i]))
                        {
                            tickets[i] = (int)Math.Ceiling(tickets[i] * TraitTuning.LearnedRelicHunterTreasureValueMultiplier);
                        }
                    }
                }

                PlantRarity seedRarity = RandomUtil.GetWeightedRandomObjectFromList(tickets, mSeedRarities, out whichIndex);
                // Common seeds are created undiscovered; every other rarity is created fully
                // disclosed.
                PlayerDisclosure discType = seedRarity == PlantRarity.Common ? PlayerDisclosure.Undiscovered : PlayerDisclosure.Whole;

                Quality quality = mAverageSeedQuality;
                // When the chance succeeds, the quality is a random integer from GetInt(1, 11)
                // cast to Quality, in place of the row's average quality.
                if (RandomUtil.RandomChance01(kRandomSeedQualityChance))
                    quality = (Quality)RandomUtil.GetInt(1, 11);

                List<IGameObject> createdPlants = new List<IGameObject>();
                for (int i = 0; i < multiplier; i++)
                {
                    createdPlants.Add(PlantHelper.CreateRandomPlantable(seedRarity, quality, true, false, discType));
                }

                if (createdPlants.Count > 1)
                {
                    locKey = "Seed";
                }
                else
                {
                    locKey = "SeedSingle";
                }

                return createdPlants;
            }

            /// <summary>
            /// Creates magic gnomes, choosing the variant by the row's culture. Cultures other than
            /// the three named ones take the regular or evil gnome.
            /// </summary>
            private List<IGameObject> PickMagicGnome(Sim sim, int multiplier, out string locKey)
            {
                RelicCultureType culture = mCulture;

                List<IGameObject> createdTrash = new List<IGameObject>();

                // A row set to CurrentWorld asks the relic factory for the current world's culture
                // before the switch, so the gnome matches the world the sim is in.
                if (culture == RelicCultureType.CurrentWorld)
                    culture = GetRelicFactory().GetCultureForCurrentWorld();

                IGameObject gnome = null;
                string magicGnomeName;
                ProductVersion version = ProductVersion.EP1;
                switch (culture)
                {
                    case RelicCultureType.China:
                        magicGnomeName = "MagicGnomeChina";
                        break;
                    case RelicCultureType.Egypt:
                        magicGnomeName = "MagicGnomeEgypt";
                        break;
                    case RelicCultureType.France:
                        magicGnomeName = "MagicGnomeFrance";
                        break;
                    // For the default case, the sim decides between the evil and the regular
                    // gnome, and each variant comes with its own product version.
                    default:
                        if(EvilMagicGnomeUtil.ShouldSimGetEvilGnomeInsteadOfRegular(sim))
                        {
                            magicGnomeName = "MagicGnomeEvil";
                            version = ProductVersion.EP7;
                        }
                        else
                        {
                            magicGnomeName = "MagicGnome";
                            version = ProductVersion.BaseGame;
                        }
                        break;
                }
                
                // Gnomes that fail to be created are skipped, so the list can hold fewer than the
                // multiplier's count, or none.
                for (int i = 0; i < multiplier; ++i)
                {
                    gnome = GlobalFunctions.CreateObjectOutOfWorld(magicGnomeName, version);
                    if (gnome != null)
                        createdTrash.Add(gnome);
                }

                if (createdTrash.Count > 1)
                {
                    locKey = "MagicGnome";
                }
                else
                {
                    locKey = "MagicGnomeSingle";
                }

                return createdTrash;
            }

            /// <summary>
            /// Creates one outdoor trash pile per unit of the multiplier. This is the only type
            /// that ignores the sim.
            /// </summary>
            private List<IGameObject> PickTrashFromTreasureInfo(int multiplier, out string locKey)
            {
                List<IGameObject> trashPiles = new List<IGameObject>();
                for (int i = 0; i < multiplier; ++i)
                {
                    trashPiles.Add(GlobalFunctions.CreateObjectOutOfWorld("TrashPileOutdoor", null, new TrashPileInitParameters(true)));
                }

                if (trashPiles.Count > 1)
                {
                    locKey = "Trash";
                }
                else
                {
                    locKey = "TrashSingle";
                }

                return trashPiles;
            }

            /// <summary>
            /// Picks one pile size and creates that many piles, all of that size. The reward name
            /// carries the coin count summed over the piles, not a localization key.
            /// </summary>
            private List<IGameObject> PickAncientCoinPile(Sim actor, int multiplier, out string localizedRewardName)
            {
                int whichIndex;
                List<int> tickets = new List<int>(mAncientCoinPileWeights);

                List<PileTuningSizes> valuableSizes;
                if(actor != null && actor.HasTrait(TraitNames.LearnedRelicHunter))
                {
                    valuableSizes = new List<PileTuningSizes>(TraitTuning.LearnedRelicHunterValuableCoinPileSizes);
                    for (int i = 0; i < mAncientCoinPileSizes.Count; ++i)
                    {
                        if (valuableSizes.Contains(mAncientCoinPileSizes[i]))
                        {
                            tickets[i] = (int)Math.Ceiling(tickets[i] * TraitTuning.LearnedRelicHunterTreasureValueMultiplier);
                        }
                    }
                }

                List<IGameObject> coins = new List<IGameObject>();
                // One weighted pick serves every pile, so a multiplier of 2 gives two piles of the
                // same size.
                PileTuningSizes size = RandomUtil.GetWeightedRandomObjectFromList(tickets, mAncientCoinPileSizes, out whichIndex);
                int totalNumCoins = 0;
                for (int i = 0; i < multiplier; ++i)
                {
                    IGameObject pile = GlobalFunctions.CreateObjectOutOfWorld("AncientCoinPile");

                    IAncientCoinPile coinPile = pile as IAncientCoinPile;
                    if (coinPile != null)
                    {
                        // The size is applied before CoinCount is read, so the count reflects the
                        // chosen size. Objects that are not coin piles are still returned but add
                        // no coins.
                        coinPile.CurrentTuningSize = size;
                        totalNumCoins += coinPile.CoinCount;
                    }

                    coins.Add(pile);
                }

                // With no coins counted, the reward name stays empty, and PickTreasure leaves it
                // that way.
                if(totalNumCoins > 0)
                    localizedRewardName = RewardsManager.LocalizeString("AncientCoins", totalNumCoins);
                else
                    localizedRewardName = string.Empty;

                return coins;
            }

            /// <summary>
            /// Picks one keystone name or type and makes one keystone per unit of the multiplier,
            /// every one of the same kind.
            /// </summary>
            private List<IGameObject> PickKeystone(Sim actor, int multiplier, out string locKey)
            {
                int whichIndex;
                List<int> tickets = new List<int>(mKeystoneWeights);

                List<string> valuableKeystones;
                if(actor != null && actor.HasTrait(TraitNames.LearnedRelicHunter))
                {
                    valuableKeystones = new List<string>(TraitTuning.LearnedRelicHunterValuableKeystones);
                    for (int i = 0; i < mKeystones.Count; ++i)
                    {
                        if (valuableKeystones.Contains(mKeystones[i]))
                        {
                            tickets[i] = (int)Math.Ceiling(tickets[i] * TraitTuning.LearnedRelicHunterTreasureValueMultiplier);
                        }
                    }
                }

                string keystoneType = RandomUtil.GetWeightedRandomObjectFromList(tickets, mKeystones, out whichIndex);
    
                List<IGameObject> keystones = new List<IGameObject>();
                for (int i = 0; i < multiplier; ++i)
                {
                    IGameObject keystone = KeystoneMaker.Make(keystoneType);
                    keystones.Add(keystone);
                }

                if (keystones.Count > 1)
                {
                    locKey = "Keystone";
                }
                else
                {
                    locKey = "KeystoneSingle";
                }

                return keystones;
            }

            /// <summary>
            /// Draws one value and reuses the same init parameters for every bag, so all bags share
            /// it. The reward name is localized here with the sum of each bag's Cost.
            /// </summary>
            private List<IGameObject> PickMoneyBag(Sim sim, int multiplier, out string localizedRewardName)
            {
                int value = GetValue(sim);
                HarvestMoneyBagInitParameters parameters = new HarvestMoneyBagInitParameters(value, false);

                List<IGameObject> bags = new List<IGameObject>();
                int totalValue = 0;
                for (int i = 0; i < multiplier; i++)
                {
                    IGameObject moneybag = GlobalFunctions.CreateObjectOutOfWorld("HarvestMoneyBag", null, parameters);
                    bags.Add(moneybag);
                    totalValue += moneybag.Cost;
                }

                if (bags.Count > 1)
                    localizedRewardName = RewardsManager.LocalizeString("MoneyBag", totalValue);
                else
                    localizedRewardName = RewardsManager.LocalizeString("MoneyBagSingle", totalValue);

                return bags;
            }

            /// <summary>
            /// Creates the row's bottle count times the multiplier: 3 bottles with a multiplier of
            /// 2 give 6. Each bottle gets its own drawn age and value through its init parameters.
            /// </summary>
            private List<IGameObject> PickNectar(Sim sim, int multiplier, out string locKey)
            {
                List<IGameObject> createdTrash = new List<IGameObject>();

                int bottleAmount = mNumNectarBottles * multiplier;

                for (int i = 0; i < bottleAmount; ++i)
                {
                    int age = GetAge(sim);
                    int value = GetValue(sim);

                    createdTrash.Add(GlobalFunctions.CreateObjectOutOfWorld("NectarBottle", null, new NectarBottleTreasureComponentObjectInitParams(age, value)));
                }

                if (createdTrash.Count > 1)
                {
                    locKey = "Nectar";
                }
                else
                {
                    locKey = "NectarSingle";
                }

                return createdTrash;
            }

            /// <summary>
            /// Picks one fragment type without any trait boost and creates one fragment object per
            /// unit of the multiplier.
            /// </summary>
            private List<IGameObject> PickFragment(int multiplier, out string locKey)
            {
                List<IGameObject> createdFragments = new List<IGameObject>();

                int whichIndex;
                FragmentType fragmentType = RandomUtil.GetWeightedRandomObjectFromList(mFragmentTypeWeights, mFragmentTypes, out whichIndex);

                string fragmentName = null;
                string pluralLocKey = null;
                string singleLocKey = null;
                // A type without a case leaves the name and keys null. No objects are created, and
                // locKey ends up null, which PickTreasure treats as no reward name.
                switch (fragmentType)
                {
                    case FragmentType.SarcophagusOfTheKings:
                        fragmentName = "SarcophagusOfTheKingsFragment";
                        pluralLocKey = "SarcophagusOfTheKingsFragment";
                        singleLocKey = "SarcophagusOfTheKingsFragmentSingle";
                        break;
                    case FragmentType.DiveWell:
                        fragmentName = "DiveWellFragment";
                        pluralLocKey = "DiveWellFragment";
                        singleLocKey = "DiveWellFragmentSingle";
                        break;
                    case FragmentType.PushableStatue:
                        fragmentName = "PushableStatueFragment";
                        pluralLocKey = "PushableStatueFragment";
                        singleLocKey = "PushableStatueFragmentSingle";
                        break;
                    case FragmentType.EgyptianSarcophagus:
                        fragmentName = "SarcophagusCairoFragment";
                        pluralLocKey = "EgyptianSarcophagusFragment";
                        singleLocKey = "EgyptianSarcophagusFragmentSingle";
                        break;
                    case FragmentType.PlainSarcophagus:
                        fragmentName = "SarcophagusPlainFragment";
                        pluralLocKey = "PlainSarcophagusFragment";
                        singleLocKey = "PlainSarcophagusFragmentSingle";
                        break;
                }

                if (!string.IsNullOrEmpty(fragmentName))
                {
                    for (int i = 0; i < multiplier; ++i)
                    {
                        createdFragments.Add(GlobalFunctions.CreateObjectOutOfWorld(fragmentName));
                    }
                }

                if (createdFragments.Count > 1)
                {
                    locKey = pluralLocKey;
                }
                else
                {
                    locKey = singleLocKey;
                }

                return createdFragments;
            }

            /// <summary>
            /// Boosts valuable collections for the trait, zeroes collections that have no relics
            /// for the row's culture, then picks one collection and creates relics that share a
            /// single drawn age.
            /// </summary>
            private List<IGameObject> PickCollectibleRelic(Sim actor, int multiplier, out string locKey)
            {
                int whichIndex;
                List<int> tickets = new List<int>(mCollectibleRelicWeights);

                List<CollectableRelicType> valuableRelics;
                if(actor != null && actor.HasTrait(TraitNames.LearnedRelicHunter))
                {
                    valuableRelics = new List<CollectableRelicType>(TraitTuning.LearnedRelicHunterValuableCollectableRelics);
                    for (int i = 0; i < mCollectibleRelics.Count; ++i)
                    {
                        if (valuableRelics.Contains(mCollectibleRelics[i]))
                        {
                            tickets[i] = (int)Math.Ceiling(tickets[i] * TraitTuning.LearnedRelicHunterTreasureValueMultiplier);
                        }
                    }
                }

                IRelicFactory factory = GetRelicFactory();
                RelicCultureType culture = mCulture;

                // A collection with no relics for the row's culture gets zero tickets, so it
                // cannot be picked. The culture is passed as stored, without resolving
                // CurrentWorld.
                for(int i=0;i<mCollectibleRelics.Count;++i)
                {
                    if (!factory.CollectionHasRelicsForCulture(mCollectibleRelics[i], culture))
                        tickets[i] = 0;
                }

                CollectableRelicType collectable = RandomUtil.GetWeightedRandomObjectFromList(tickets, mCollectibleRelics, out whichIndex);

                int age = GetAge(actor);

                List<IGameObject> createdTrash = new List<IGameObject>();
                for (int i = 0; i < multiplier; ++i)
                {
                    // A sim flagged as a historical hoarder gets the bonus applied to each relic.
                    // Relics the factory fails to create are left out of the list.
                    IGameObject createdObject = factory.CreateCollectableRelic(collectable, culture, age);
                    if (createdObject != null && actor != null && actor.SimDescription.RelicStats.IsHistoricalHoarder)
                    {
                        ((IRelic)createdObject).ApplyHistoricalHoarderBonus();
                    }
                    if (createdObject != null)
                        createdTrash.Add(createdObject);
                }

                if (createdTrash.Count > 1)
                {
                    locKey = "CollectibleRelic";
                }
                else
                {
                    locKey = "CollectibleRelicSingle";
                }

                return createdTrash;
            }

            /// <summary>
            /// Draws one value and one age and asks the factory for as many trash relics as the
            /// multiplier gives, all with those same numbers.
            /// </summary>
            private List<IGameObject> PickTrashRelic(Sim sim, int multiplier, out string locKey)
            {
                RelicCultureType culture = mCulture;
                int value = GetValue(sim);
                int age = GetAge(sim);

                IRelicFactory factory = GetRelicFactory();
                List<IGameObject> createdTrash = new List<IGameObject>();

                for (int i = 0; i < multiplier; ++i)
                {
                    IGameObject createdObject = factory.CreateTrashRelic(culture, value, age);
                    if (createdObject != null && sim != null && sim.SimDescription.RelicStats.IsHistoricalHoarder)
                    {
                        ((IRelic)createdObject).ApplyHistoricalHoarderBonus();
                    }
                    if (createdObject != null)
                        createdTrash.Add(createdObject);
                }

                if (createdTrash.Count > 1)
                {
                    locKey = "TrashRelic";
                }
                else
                {
                    locKey = "TrashRelicSingle";
                }

                return createdTrash;
            }

            /// <summary>
            /// Picks one dried-food kind and creates the row's food count times the multiplier,
            /// skipping any food that fails to be created.
            /// </summary>
            private List<IGameObject> PickDriedFood(Sim sim, int multiplier, out string locKey)
            {
                int whichIndex;
                List<int> tickets = new List<int>(mDriedFoodTypeWeights);
                
                // High entries get the trait multiplier on their tickets on every call, whether or
                // not a sim is given or has the trait.
                for(int i=0;i<tickets.Count;++i)
                {
                    if(mDriedFoodTypes[i] == DriedFoodType.High)
                        tickets[i] = (int)Math.Ceiling(tickets[i] * TraitTuning.LearnedRelicHunterTreasureValueMultiplier);
                }

                DriedFoodType foodType = RandomUtil.GetWeightedRandomObjectFromList(tickets, mDriedFoodTypes, out whichIndex);
                string foodName = null;

                switch (foodType)
                {
                    case DriedFoodType.High:
                        foodName = "DriedFoodHigh";
                        break;
                    case DriedFoodType.Medium:
                        foodName = "DriedFoodMid";
                        break;
                    case DriedFoodType.Low:
                        foodName = "DriedFoodLow";
                        break;
                }

                List<IGameObject> createdFoods = new List<IGameObject>();
                // With 2 foods per row and a multiplier of 3, the loop creates 6 foods of the one
                // chosen kind.
                for (int i = 0; i < (mNumberOfDriedFoods*multiplier); ++i)
                {
                    IGameObject food = GlobalFunctions.CreateObjectOutOfWorld(foodName);
                    if (food != null)
                        createdFoods.Add(food);
                }

                if (createdFoods.Count > 1)
                {
                    locKey = "DriedFood";
                }
                else
                {
                    locKey = "DriedFoodSingle";
                }

                return createdFoods;
            }

            /// <summary>
            /// Works like PickCollectibleRelic, but over specific named relics: valuable ones are
            /// boosted for the trait, relics not of the row's culture are zeroed, and all copies
            /// share one drawn age.
            /// </summary>
            private List<IGameObject> PickNamedCollectibleRelic(Sim actor, int multipier, out string locKey)
            {
                List<int> tickets = new List<int>(mNamedCollectibleRelicWeights);
                
                List<CollectableRelicGuid> valueableNamedCollectables;
                if(actor != null && actor.HasTrait(TraitNames.LearnedRelicHunter))
                {
                    valueableNamedCollectables = new List<CollectableRelicGuid>(TraitTuning.LearnedRelicHunterValuableNamedCollectableRelics);
                    for (int i = 0; i < mNamedCollectibleRelics.Count; ++i)
                    {
                        if (valueableNamedCollectables.Contains(mNamedCollectibleRelics[i]))
                        {
                            tickets[i] = (int)Math.Ceiling(tickets[i] * TraitTuning.LearnedRelicHunterTreasureValueMultiplier);
                        }
                    }
                }

                IRelicFactory factory = GetRelicFactory();
                RelicCultureType culture = mCulture;
                // A named relic that is not of the row's culture gets zero tickets, so only relics
                // of that culture remain eligible.
                for (int i = 0; i < mNamedCollectibleRelics.Count; ++i)
                {
                    if (!factory.IsCollectableRelicOfCulture(mNamedCollectibleRelics[i], culture))
                        tickets[i] = 0;
                }

                int whichIndex;
                CollectableRelicGuid tomeType = RandomUtil.GetWeightedRandomObjectFromList(tickets, mNamedCollectibleRelics, out whichIndex);

                int age = GetAge(actor);

                List<IGameObject> createdTrash = new List<IGameObject>();
                for (int i = 0; i < multipier; ++i)
                {
                    IGameObject createdObject = factory.CreateCollectableRelic(tomeType, culture, age);
                    if (createdObject != null && actor != null && actor.SimDescription.RelicStats.IsHistoricalHoarder)
                    {
                        ((IRelic)createdObject).ApplyHistoricalHoarderBonus();
                    }

                    if (createdObject != null)
                        createdTrash.Add(createdObject);
                }

                if (createdTrash.Count > 1)
                {
                    locKey = "NamedCollectibleRelic";
                }
                else
                {
                    locKey = "NamedCollectibleRelicSingle";
                }

                return createdTrash;
            }

            /// <summary>
            /// Creates exactly one key fragment that matches the drawn type; the multiplier is not
            /// passed in, so it has no effect here.
            /// </summary>
            private List<IGameObject> PickMysteriousFragment(Sim sim, TreasureType treasureType, out string locKey)
            {
                List<IGameObject> createdFragments = new List<IGameObject>();

                switch (treasureType)
                {
                    case TreasureType.MysteriousFragment1:
                        createdFragments.Add(GlobalFunctions.CreateObjectOutOfWorld("mysteriousKeyFragment1", ProductVersion.EP9, null, null));
                        break;
                    case TreasureType.MysteriousFragment2:
                        createdFragments.Add(GlobalFunctions.CreateObjectOutOfWorld("mysteriousKeyFragment2", ProductVersion.EP9, null, null));
                        break;
                    case TreasureType.MysteriousFragment3:
                        createdFragments.Add(GlobalFunctions.CreateObjectOutOfWorld("mysteriousKeyFragment3", ProductVersion.EP9, null, null));
                        break;
                    case TreasureType.MysteriousFragment4:
                        createdFragments.Add(GlobalFunctions.CreateObjectOutOfWorld("mysteriousKeyFragment4", ProductVersion.EP9, null, null));
                        break;
                }

                // The reward key is the enum member's name, for example "MysteriousFragment2".
                locKey = treasureType.ToString();
                
                return createdFragments;
            }

            /// <summary>
            /// A single draw from this row. It either returns nothing, or picks one treasure type
            /// and hands off to that type's Pick method, which creates the objects and names them.
            /// </summary>
            public List<IGameObject> PickTreasure(Sim sim, int multiplier, out string localizedRewardName)
            {
                localizedRewardName = string.Empty;

                // Both a successful empty roll and a multiplier of zero or less return an empty
                // list with an empty name before anything is created.
                if (RandomUtil.RandomChance01(mProbabilityOfBeingEmpty) || multiplier <= 0)
                {
                    return new List<IGameObject>();
                }       

                string treasureString = null;
                
                int whichIndex;
                // The weights and the types are parallel lists, so Validate's matching lengths are
                // needed here.
                TreasureType treasureType = RandomUtil.GetWeightedRandomObjectFromList(mTreasureTypeWeights, mTreasureTypes, out whichIndex);
                
                List<IGameObject> treasure = new List<IGameObject>();

                switch (treasureType)
                {
                    case TreasureType.Gem:
                        treasure = PickGem(sim, multiplier, out treasureString);
                        break;

                    case TreasureType.SmeltedMetal:
                        treasure = PickMetal(sim, multiplier, out treasureString);
                        break;

                    case TreasureType.Seed:
                        treasure = PickSeed(sim, multiplier, out treasureString);
                        break;

                    case TreasureType.CollectibleRelic:
                        treasure = PickCollectibleRelic(sim, multiplier, out treasureString);
                        break;

                    case TreasureType.TrashRelic:
                        treasure = PickTrashRelic(sim, multiplier, out treasureString);
                        break;

                    case TreasureType.MagicGnome:
                        treasure = PickMagicGnome(sim, multiplier, out treasureString);
                        break;

                    case TreasureType.Trash:
                        treasure = PickTrashFromTreasureInfo(multiplier, out treasureString);
                        break;

                    // Money and coins write the finished reward name directly and leave
                    // treasureString null, so the localization step below does not overwrite it.
                    case TreasureType.Money:
                        treasure = PickMoneyBag(sim, multiplier, out localizedRewardName);
                        break;
                    case TreasureType.AncientCoins:
                        treasure = PickAncientCoinPile(sim, multiplier, out localizedRewardName);
                        break;
                    case TreasureType.Nectar:
                        treasure = PickNectar(sim, multiplier, out treasureString);
                        break;
                    case TreasureType.Keystone:
                        treasure = PickKeystone(sim, multiplier, out treasureString);
                        break;
                    case TreasureType.Fragment:
                        treasure = PickFragment(multiplier, out treasureString);
                        break;
                    case TreasureType.DriedFood:
                        treasure = PickDriedFood(sim, multiplier, out treasureString);
                        break;
                    case TreasureType.NamedCollectibleRelic:
                        treasure = PickNamedCollectibleRelic(sim, multiplier, out treasureString);
                        break;
                    case TreasureType.MysteriousFragment1:
                    case TreasureType.MysteriousFragment2:
                    case TreasureType.MysteriousFragment3:
                    case TreasureType.MysteriousFragment4:
                        treasure = PickMysteriousFragment(sim, treasureType, out treasureString);
                        break;
                }

                // Other types are named by their reward key, the object count and the first
                // object's name. For example, three gems use "Gem" with a count of 3.
                if (treasureString != null && treasure.Count > 0)
                {
                    localizedRewardName = RewardsManager.LocalizeString(treasureString, treasure.Count, treasure[0].GetLocalizedName());
                }


                return treasure;
            }
        }

        // -----------------
        // treasure component managing

        public static void ParseData()
        {
            // Reads the "Treasures" data and takes the table named by kWorldBuilderDataName.
            XmlDbData data = XmlDbData.ReadData("Treasures");

            XmlDbTable table = null;
            data.Tables.TryGetValue(kWorldBuilderDataName, out table);
            
            // Clearing first means a second call replaces the whole table instead of merging into
            // it.
            sTreasureData.Clear();

            foreach (XmlDbRow row in table.Rows)
            {
                string stringId = row["StringID"];
                int minValue = ParserFunctions.ParseInt(row["ValueMin"], 0);
                int maxValue = ParserFunctions.ParseInt(row["ValueMax"], 0);

                int minYearsOld = ParserFunctions.ParseInt(row["MinYearsOld"], 0);
                int maxYearsOld = ParserFunctions.ParseInt(row["MaxYearsOld"], 0);
                
                RelicCultureType culture;
                // A culture cell that does not parse falls back to CurrentWorld, which
                // PickMagicGnome later resolves to the current world.
                ParserFunctions.TryParseEnum<RelicCultureType>(row["Culture"], out culture, RelicCultureType.CurrentWorld);
                
                List<TreasureType> treasureTypes;
                bool success = ParserFunctions.TryParseCommaSeparatedList<TreasureType>(row["TreasureTypes"], out treasureTypes, TreasureType.Money);
                // Each list cell follows the same rule: an empty cell is accepted, while a
                // non-empty cell that fails to parse skips the whole row.
                if(row["TreasureTypes"] != "" && !success)
                {
                    continue;
                }

                List<int> treasureTypeTickets;
                success = ParserFunctions.ParseCommaSeperatedInt(row["TreasureTypeWeights"], out treasureTypeTickets);
                if(row["TreasureTypeWeights"] != "" && !success)
                {
                    continue;
                }

                // Plain numeric cells use ParseInt or ParseFloat with a default of 0, so a bad or
                // empty value becomes 0 instead of skipping the row.
                float probabilityOfBeingEmpty = ParserFunctions.ParseFloat(row["EmptyProbability"], 0f); 


                List<RockGemMetal> gemTypes;
                success = ParserFunctions.TryParseCommaSeparatedList<RockGemMetal>(row["Gems"], out gemTypes, RockGemMetal.Aqua);
                if (row["Gems"] != "" && !success)
                {
                    continue;
                }

                List<int> gemTypeTickets;
                success = ParserFunctions.ParseCommaSeperatedInt(row["GemWeights"], out gemTypeTickets);
                if (row["GemWeights"] != "" && !success)
                {
                    continue;
                }


                List<CollectableRelicType> collectibleRelics;
                success = ParserFunctions.TryParseCommaSeparatedList<CollectableRelicType>(row["CollectibleRelics"], out collectibleRelics, CollectableRelicType.ChineseVases);
                if (row["CollectibleRelics"] != "" && !success)
                {
                    continue;
                }

                List<int> collectibleRelicTickets;
                success = ParserFunctions.ParseCommaSeperatedInt(row["CollectibleRelicWeights"], out collectibleRelicTickets);
                if (row["CollectibleRelicWeights"] != "" && !success)
                {
                    continue;
                }


                List<RockGemMetal> smeltedMetalTypes = new List<RockGemMetal>();
                success = ParserFunctions.TryParseCommaSeparatedList<RockGemMetal>(row["SmeltedMetals"], out smeltedMetalTypes, RockGemMetal.Iron);
                if (row["SmeltedMetals"] != "" && !success)
                {
                    continue;
                }

                List<int> smeltedMetalTypeTickets;
                success = ParserFunctions.ParseCommaSeperatedInt(row["SmeltedMetalWeights"], out smeltedMetalTypeTickets);
                if (row["SmeltedMetalWeights"] != "" && !success)
                {
                    continue;
                }


                List<PlantRarity> seedRarities;
                success = ParserFunctions.TryParseCommaSeparatedList<PlantRarity>(row["SeedRarities"], out seedRarities, PlantRarity.Common);
                if (row["SeedRarities"] != "" && !success)
                {
                    continue;
                }

                List<int> seedRarityTickets;
                success = ParserFunctions.ParseCommaSeperatedInt(row["SeedRarityWeights"], out seedRarityTickets);
                if (row["SeedRarityWeights"] != "" && !success)
                {
                    continue;
                }


                Quality averageSeedQuality;
                success = ParserFunctions.TryParseEnum(row["AverageSeedQuality"], out averageSeedQuality, Quality.Neutral);
                if (row["AverageSeedQuality"] != "" && !success)
                {
                    continue;
                }


                string[] keystones;
                success = ParserFunctions.ParseCommaSeparatedString(row["Keystones"], out keystones);
                if (row["Keystones"] != "" && !success)
                {
                    continue;
                }
                // A null array from the parser becomes an empty list, so Validate and PickKeystone
                // can count and index it.
                List<string> keystoneList = (keystones == null) ? new List<string>() : new List<string>(keystones);

                List<int> keystoneTickets;
                success = ParserFunctions.ParseCommaSeperatedInt(row["KeystoneWeights"], out keystoneTickets);
                if (row["KeystoneWeights"] != "" && !success)
                {
                    continue;
                }

                List<PileTuningSizes> coinPileSizes;
                success = ParserFunctions.TryParseCommaSeparatedList(row["AncientCoinPileSizes"], out coinPileSizes, PileTuningSizes.kSmallSize);
                if (row["AncientCoinPileSizes"] != "" && !success)
                {
                    continue;
                }

                List<int> coinPileWights;
                success = ParserFunctions.ParseCommaSeperatedInt(row["AncientCoinPileWeights"], out coinPileWights);
                if (row["AncientCoinPileWeights"] != "" && !success)
                {
                    continue;
                }


                List<DriedFoodType> driedFoodTypes;
                success = ParserFunctions.TryParseCommaSeparatedList(row["DriedFoodTypes"], out driedFoodTypes, DriedFoodType.Low);
                if (row["DriedFoodTypes"] != "" && !success)
                {
                    continue;
                }

                List<int> driedFoodTypeWeights;
                success = ParserFunctions.ParseCommaSeperatedInt(row["DriedFoodWeights"], out driedFoodTypeWeights);
                if (row["DriedFoodWeights"] != "" && !success)
                {
                    continue;
                }

                int numberOfDriedFoods = ParserFunctions.ParseInt(row["NumberOfDriedFoods"], 0);


                List<CollectableRelicGuid> namedCollectibleRelics;
                success = ParserFunctions.TryParseCommaSeparatedList(row["NamedCollectibleRelics"], out namedCollectibleRelics, CollectableRelicGuid.InvalidGuid);
                if (row["NamedCollectibleRelics"] != "" && !success)
                {
                    continue;
                }

                List<int> namedCollectibleRelicWeights;
                success = ParserFunctions.ParseCommaSeperatedInt(row["NamedCollectibleRelicWeights"], out namedCollectibleRelicWeights);
                if (row["NamedCollectibleRelicWeights"] != "" && !success)
                {
                    continue;
                }


                int numNectarBottles = ParserFunctions.ParseInt(row["NumberOfNectarBottles"], 0);


                List<FragmentType> fragmentTypes;
                success = ParserFunctions.TryParseCommaSeparatedList(row["FragmentTypes"], out fragmentTypes, FragmentType.PlainSarcophagus);
                if (row["FragmentTypes"] != "" && !success)
                {
                    continue;
                }

                List<int> fragmentTypeWeights;
                success = ParserFunctions.ParseCommaSeperatedInt(row["FragmentTypeWeights"], out fragmentTypeWeights);
                if (row["FragmentTypeWeights"] != "" && !success)
                {
                    continue;
                }

                TreasureInfo info = new TreasureInfo(stringId, minValue, maxValue, minYearsOld, maxYearsOld, culture, treasureTypes, treasureTypeTickets, probabilityOfBeingEmpty, 
                    gemTypes, gemTypeTickets, collectibleRelics, collectibleRelicTickets, smeltedMetalTypes, smeltedMetalTypeTickets, seedRarities, seedRarityTickets, 
                    averageSeedQuality, keystoneList, keystoneTickets, coinPileSizes, coinPileWights, driedFoodTypes, driedFoodTypeWeights, numberOfDriedFoods, 
                    namedCollectibleRelics, namedCollectibleRelicWeights, numNectarBottles, fragmentTypes, fragmentTypeWeights);


                // When two rows share a StringID, the first valid one is kept. Rows that fail
                // Validate are dropped without notice, and their keys then fail
                // IsValidTreasureRow.
                if(sTreasureData.ContainsKey(stringId) || !info.Validate())
                    continue;

                sTreasureData.Add(stringId, info);                
            }
        }
        /// <summary>
        /// Empties the shared table, so every key fails to resolve until ParseData runs again.
        /// </summary>
        public static void Shutdown()
		{
            sTreasureData.Clear();
		}




        /// <summary>
        /// Returns the parsed row for the key, or null when the key is not in the table. The
        /// gameObject argument is used only when the key is missing.
        /// </summary>
        private static TreasureInfo GetTreasureInfo(string treasureInfoKey, GameObject gameObject)
        {
            if (!sTreasureData.ContainsKey(treasureInfoKey))
            {
                if(gameObject != null)
                {
                    gameObject.GetObjectLocationInformation();
                }
                return null;
            }

            return sTreasureData[treasureInfoKey];
        }

        /// <summary>
        /// Plays the high-value sound on the sim and shows a positive notice that names the sim and
        /// the first object. Only the first object is named, however many were found.
        /// </summary>
        private static void PlayHighValueTreasureCollectionBehavior(List<IGameObject> treasures, Sim actor)
        {
            Audio.StartObjectSound(actor.ObjectId, kHighValueTreasureSoundName, false);
            actor.ShowTNSIfSelectable(LocalizeString(actor.IsFemale, "HighestTreasure", new object[] { actor, treasures[0].GetLocalizedName(), }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, actor.ObjectId);
        }

        /// <summary>
        /// Same as the high-value tier, but with the medium sound and the "MediumTreasure" string.
        /// </summary>
        private static void PlayMediumValueTreasureCollectionBehavior(List<IGameObject> treasures, Sim actor)
        {
            Audio.StartObjectSound(actor.ObjectId, kMediumValueTreasureSoundName, false);
            actor.ShowTNSIfSelectable(LocalizeString(actor.IsFemale, "MediumTreasure", new object[] { actor, treasures[0].GetLocalizedName(), }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, actor.ObjectId);
        }

        /// <summary>
        /// Same as the other tiers, but with the low sound and the "LowTreasure" string.
        /// </summary>
        private static void PlayLowValueTreasureCollectionBehavior(List<IGameObject> treasures, Sim actor)
        {
            Audio.StartObjectSound(actor.ObjectId, kLowValueTreasureSoundName, false);
            actor.ShowTNSIfSelectable(LocalizeString(actor.IsFemale, "LowTreasure", new object[] { actor, treasures[0].GetLocalizedName(), }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, actor.ObjectId);
        }

        /// <summary>
        /// Moves each object to the sim. Objects that control their own acquisition handle it
        /// themselves; the rest go into the inventory.
        /// </summary>
        private static void GiveTreasuresToSimInternal(List<IGameObject> treasures, Sim actor)
        {
            foreach (IGameObject treasure in treasures)
            {
                IControlHowSimsAcquireMe control = treasure as IControlHowSimsAcquireMe;
                if (control != null)
                {
                    // The object handles acquisition itself, so the inventory and the collected
                    // notification are skipped for it.
                    control.GetAcquiredBySim(actor);
                    continue;
                }

                bool addToInven = actor.Inventory.TryToAdd(treasure);
                if (addToInven)
                {
                    ITreasureSpawnableObject treasureSpawnable = treasure as ITreasureSpawnableObject;
                    // The notification is sent only on a successful add and only while the object
                    // is not yet marked as collected, so it is sent at most once.
                    if (treasureSpawnable != null && !treasureSpawnable.HasBeenCollected)
                    {
                        treasureSpawnable.OnTreasureCollected(actor, false);
                    }
                }
                else
                {
                    // An object the inventory rejects is destroyed instead of being left out of
                    // the world with no owner.
                    treasure.Destroy();
                }
            }
        }

        /// <summary>
        /// Overload for callers that do not need the reward name; it discards that name.
        /// </summary>
        private List<IGameObject> PickTreasureFromTreasureInfo(TreasureInfo treasureInfo, Sim actor, bool playCollectionBehavior, bool bAddToSimInventory, int multiplier)
        {
            string junkString;
            return PickTreasureFromTreasureInfo(treasureInfo, actor, playCollectionBehavior, bAddToSimInventory, multiplier, out junkString);
        }

        /// <summary>
        /// Runs one draw from the row, gives each result a LootComponent, and then, only when a sim
        /// is given, plays the behavior and adds the objects to the inventory as the flags ask.
        /// </summary>
        private static List<IGameObject> PickTreasureFromTreasureInfo(TreasureInfo treasureInfo, Sim actor, bool playCollectionBehavior, bool bAddToSimInventory, int multiplier, out string localizedRewardName)
        {
            List<IGameObject> pickedTreasures = treasureInfo.PickTreasure(actor, multiplier, out localizedRewardName);

            // Each result is cast to GameObject to attach the component, so every Pick method must
            // return GameObjects.
            foreach (IGameObject pickedTreasure in pickedTreasures)
                ((GameObject)pickedTreasure).AddComponent<LootComponent>();

            if (actor != null)
            {
                if (playCollectionBehavior)
                {
                    PlayTreasureCollectionBehavior(pickedTreasures, actor);
                }
                if (bAddToSimInventory)
                {
                    GiveTreasuresToSimInternal(pickedTreasures, actor);
                }
            }
            return pickedTreasures;
        }
        /// <summary>
        /// Resolves the one-time key first, then the regular key, and draws once from whichever
        /// resolves first; if neither resolves, it returns an empty list.
        /// </summary>
        private List<IGameObject> GetStandardTreasureInternal(Sim actor, bool playCollectionBehavior, bool bAddToSimInventory)
        {
            // If we have set a one-time treasure info key, prefer that over the regular treasure info key.
            if (!string.IsNullOrEmpty(mOneTimeTreasureInfoKey))
            {
                TreasureInfo treasureInfo = GetTreasureInfo(mOneTimeTreasureInfoKey, this.Owner);
                if (treasureInfo != null)
                {
                    List<IGameObject> temp = PickTreasureFromTreasureInfo(treasureInfo, actor, playCollectionBehavior, bAddToSimInventory, 1);
                    // The one-time key is consumed only after a draw, so an unknown one-time key
                    // stays set and the regular key is used instead.
                    mOneTimeTreasureInfoKey = null;
                    ++mNumberOfTreasuresObtainedThisVisit;
                    return temp;
                }
            }

            // The regular key is never cleared here, so each call draws again from the same row.
            if (!string.IsNullOrEmpty(mRegularTreasureInfoKey))
            {
                TreasureInfo treasureInfo = GetTreasureInfo(mRegularTreasureInfoKey, this.Owner);
                if (treasureInfo != null)
                {
                    // The counter rises for every resolved draw, including draws that come back
                    // empty.
                    ++mNumberOfTreasuresObtainedThisVisit;
                    return PickTreasureFromTreasureInfo(treasureInfo, actor, playCollectionBehavior, bAddToSimInventory, 1);
                }
            }

            List<IGameObject> createdNothing = new List<IGameObject>();
            return createdNothing;
        }
        /// <summary>
        /// Hands out the stored object list if there is one. Otherwise it draws once from the
        /// adventure key. Both sources are used up after one call.
        /// </summary>
        private List<IGameObject> GetAdventureTreasureInternal(Sim actor, bool playCollectionBehavior, bool bAddToSimInventory)
        {
            if (mSpecialTreasure != null && mSpecialTreasure.Count > 0)
            {
                // This will only return on the first pickup
                List<IGameObject> loop = mSpecialTreasure;
                // Nulling the field before the behavior runs means a reentrant call cannot return
                // the same objects twice.
                mSpecialTreasure = null;

                if (actor != null)
                {
                    if (playCollectionBehavior)
                    {
                        PlayTreasureCollectionBehavior(loop, actor);
                    }
                    if (bAddToSimInventory)
                    {
                        GiveTreasuresToSimInternal(loop, actor);
                    }
                }

                return loop;
            }
            else
            {
                // The branch below returns as soon as a key is present, so the final empty list is
                // returned only when neither source is set.
                List<IGameObject> pickedTreasure = new List<IGameObject>();
                if (!string.IsNullOrEmpty(mAdventureTreasureInfoKey))
                {
                    TreasureInfo treasureInfo = GetTreasureInfo(mAdventureTreasureInfoKey, this.Owner);
                    // An unknown adventure key gives no treasure, and the key is still cleared.
                    if (treasureInfo != null)
                        pickedTreasure = PickTreasureFromTreasureInfo(treasureInfo, actor, playCollectionBehavior, bAddToSimInventory, 1);
                    mAdventureTreasureInfoKey = null;
                    return pickedTreasure;
                }
            }

            List<IGameObject> createdNothing = new List<IGameObject>();
            return createdNothing;
        }


        /// <summary>
        /// Copies the event to nothing and checks it for null before raising it, so the call is
        /// skipped when no one has subscribed.
        /// </summary>
        private void SendTreasureSetEvent()
        {
            if (OnTresureInfoSetEvent != null)
                OnTresureInfoSetEvent();
        }

        /// <summary>
        /// True while either a non-empty object list or a non-empty adventure key is pending. An
        /// empty list that was placed counts as no treasure.
        /// </summary>
        public bool HasAdventureTreasure()
        {
            return ((mSpecialTreasure != null && mSpecialTreasure.Count > 0) || !String.IsNullOrEmpty(mAdventureTreasureInfoKey));
        }

        /// <summary>
        /// True when either standard key is non-empty. The key does not have to exist in the
        /// treasure table.
        /// </summary>
        public bool HasStandardTreasure()
        {
            return (!string.IsNullOrEmpty(mRegularTreasureInfoKey) || !string.IsNullOrEmpty(mOneTimeTreasureInfoKey));
        }

        /// <summary>
        /// Sets the regular key only when it is null or empty and reports whether it was set. The
        /// given string is not validated.
        /// </summary>
        public bool SetDefaultIfNotSet(string treasureString)
        {
            if (string.IsNullOrEmpty(mRegularTreasureInfoKey))
            {
                mRegularTreasureInfoKey = treasureString;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Refuses when adventure treasure is already pending. Otherwise it accepts the list only
        /// if every object is non-null and not yet in the world.
        /// </summary>
        public bool PlaceAdventureTreasure(List<IGameObject> treasures)
        {
            if (HasAdventureTreasure())
                return false;

            foreach (IGameObject treasure in treasures)
            {
                // One bad entry rejects the whole list, and nothing is stored.
                if (treasure == null || treasure.InWorld)
                    return false;
            }

            // Stores a copy, so later changes to the caller's list do not affect what is handed
            // out.
            mSpecialTreasure = new List<IGameObject>(treasures);
            return true;
        }

        /// <summary>
        /// Refuses when adventure treasure is already pending. Otherwise it stores the key as
        /// given; an unknown key later yields nothing, and a null or empty key leaves nothing
        /// pending.
        /// </summary>
        public bool PlaceAdventureTreasure(string treasureInfoKey)
        {
            if(HasAdventureTreasure())
                return false;

            mAdventureTreasureInfoKey = treasureInfoKey;
            return true;
        }

        public List<IGameObject> GetStandardTreasure()
        {
            return GetStandardTreasure(null);
        }

        /// <summary>
        /// Draws without playing the behavior and without adding to the inventory, so the caller
        /// owns the returned objects, which are out of the world.
        /// </summary>
        public List<IGameObject> GetStandardTreasure(Sim sim)
        {
            return GetStandardTreasureInternal(sim, false, false);
        }

        public List<IGameObject> GetAdventureTreasure()
        {
            return GetAdventureTreasure(null);
        }

        /// <summary>
        /// Same contract as GetStandardTreasure(Sim), but for the adventure source, which is used
        /// up by the call.
        /// </summary>
        public List<IGameObject> GetAdventureTreasure(Sim sim)
        {
            return GetAdventureTreasureInternal(sim, false, false);
        }

        /// <summary>
        /// Draws standard treasure straight into the sim's inventory and discards the returned
        /// list. A null sim returns before anything is drawn.
        /// </summary>
        public void GetTreasuresForSim(Sim actor, bool playCollectionBehavior)
        {
            if (actor == null)
                return;

            GetStandardTreasureInternal(actor, playCollectionBehavior, (actor != null));
        }

        /// <summary>
        /// Gives objects the caller already has to the sim, with the same behavior and inventory
        /// steps as a draw. A null sim does nothing.
        /// </summary>
        public void GiveTreasuresToSim(List<IGameObject> treasures, Sim actor, bool playCollectionBehavior)
        {
            if (actor == null)
                return;

            if (playCollectionBehavior)
            {
                PlayTreasureCollectionBehavior(treasures, actor);
            }

            GiveTreasuresToSimInternal(treasures, actor);
        }

        /// <summary>
        /// Number of resolved standard draws since the last completed travel.
        /// </summary>
        public int NumberOfTreasuresGivenThisVisit
        {
            get
            {
                return mNumberOfTreasuresObtainedThisVisit;
            }
        }

        public void ResetTreasure()
        {
            mNumberOfTreasuresObtainedThisVisit = 0;
        }

        /// <summary>
        /// Drops pending adventure treasure; the standard keys are left as they are. The list is
        /// emptied in place, so HasAdventureTreasure turns false.
        /// </summary>
        public void ClearTreasure()
        {
            if (mSpecialTreasure != null)
            {
                mSpecialTreasure.Clear();
            }

            mAdventureTreasureInfoKey = null;
        }

        /// <summary>
        /// Handler for the travel-complete event subscribed in OnStartup. It starts a fresh
        /// per-visit count.
        /// </summary>
        private void OnTravelToWorld()
        {
            ResetTreasure();
        }

        /// <summary>
        /// Builds the Build/Buy status text: the one-time row first, then the regular row,
        /// separated by a blank line, or "NoTreasureSet" when neither key is set.
        /// </summary>
        public string GetStatusText()
        {
            string adventureTreasureInfo = "";
            string standardTreasureInfo = "";

            // This flag tests the one-time key, not the adventure key.
            bool hasAdventureTreasureInfo = !string.IsNullOrEmpty(mOneTimeTreasureInfoKey);
            bool hasRegularTreasureInfo = !string.IsNullOrEmpty(mRegularTreasureInfoKey);

            if (!hasAdventureTreasureInfo && !hasRegularTreasureInfo)
                return LocalizeString("NoTreasureSet");

            // Keys are localized without checking the table, so a key whose row was dropped still
            // gets a lookup under the treasure string table.
            if(hasAdventureTreasureInfo)
                adventureTreasureInfo = Localization.LocalizeString("Gameplay/Excel/Treasures/TreasureComponent:" + mOneTimeTreasureInfoKey);
            if(hasRegularTreasureInfo)
                standardTreasureInfo = Localization.LocalizeString("Gameplay/Excel/Treasures/TreasureComponent:" + mRegularTreasureInfoKey);

            string statusText = "";
            if (hasAdventureTreasureInfo)
                statusText = LocalizeString("OneTimeTreasure", adventureTreasureInfo);
            if(hasRegularTreasureInfo)
            {
                if(hasAdventureTreasureInfo)
                    statusText += "\n\n";
                statusText += LocalizeString("RegularTreasure", standardTreasureInfo);
            }

            return statusText;
        }

        /// <summary>
        /// Build/Buy interaction that lets a user pick a treasure row from the parsed table and
        /// assign it as the target's regular or one-time key.
        /// </summary>
        private sealed class SetTreasureInfo : ImmediateInteraction<Sim, GameObject>
		{
            /// <summary>
            /// Prefix for this interaction's own strings; the picker header is built from it.
            /// </summary>
            private const string sLocalizationKey = "Gameplay/ObjectComponents/TreasureComponent/SetTreasureInfo";

            public static readonly InteractionDefinition Singleton = new Definition();

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/ObjectComponents/TreasureComponent/SetTreasureInfo:" + name, parameters);
            }
            
            protected override bool Run()
            {
                // The picker rows carry the row keys as their objects, so the selection cast to
                // string is the chosen key. A selection that is not a string stores null, which
                // clears that key.
                string key = GetSelectedObject() as string;
                
                // The flag on the definition instance that built this interaction decides which of
                // the two keys is written.
                if ((InteractionDefinition as Definition).IsOneTimeTreasureInfo)
                {
                    Target.TreasureComponent.mOneTimeTreasureInfoKey = key;
                }
                else
                {
                    Target.TreasureComponent.mRegularTreasureInfoKey = key;
                }

                // The event is raised after the field is written, so listeners see the new key.
                Target.TreasureComponent.SendTreasureSetEvent();

                return true;
            }
            
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, SetTreasureInfo>
            {
                /// <summary>
                /// False on the shared Singleton, which edits the regular key. AddInteractions
                /// creates a second instance with this set to true for the one-time key.
                /// </summary>
                public bool IsOneTimeTreasureInfo = false;
                
                /// <summary>
                /// Always offered, even when the target holds no keys.
                /// </summary>
                protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;                   
                }

                /// <summary>
                /// The menu label shows the currently assigned row's localized name, or an empty
                /// string when the matching key is empty.
                /// </summary>
                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    string infoString = "";

                    if (IsOneTimeTreasureInfo)
                    {
                        if (!String.IsNullOrEmpty(target.TreasureComponent.mOneTimeTreasureInfoKey))
                        {
                            infoString = Localization.LocalizeString("Gameplay/Excel/Treasures/TreasureComponent:" + target.TreasureComponent.mOneTimeTreasureInfoKey);
                        }
                        return LocalizeString("OneTimeInteractionName", infoString);
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(target.TreasureComponent.mRegularTreasureInfoKey))
                        {
                            infoString = Localization.LocalizeString("Gameplay/Excel/Treasures/TreasureComponent:" + target.TreasureComponent.mRegularTreasureInfoKey);
                        }
                        return LocalizeString("RegularInteractionName", infoString);

                    }
                }

                /// <summary>
                /// Both variants sit under one menu folder named from the component's localization.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { TreasureComponent.LocalizeString("TreasureComponentPathName") }; 
                }

                /// <summary>
                /// Lists every parsed row with one row selectable. Each picker row's object is the
                /// row key, and its one text column is the row's localized name.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;

                    headers = new List<ObjectPicker.HeaderInfo>();
                    listObjs = new List<ObjectPicker.TabInfo>();

                    List<ObjectPicker.RowInfo> rowInfo = new List<ObjectPicker.RowInfo>();
                    // The rows follow the table's enumeration order and include only rows that
                    // passed parsing and validation.
                    foreach (KeyValuePair<string,TreasureInfo> pair in sTreasureData)
                    {
                        List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();
                        columns.Add(new ObjectPicker.TextColumn(pair.Value.GetLocalizedName()));
                        ObjectPicker.RowInfo row = new ObjectPicker.RowInfo(pair.Key, columns);
                        rowInfo.Add(row);
                    }
                    headers.Add(new ObjectPicker.HeaderInfo(sLocalizationKey + ":RowName", sLocalizationKey + ":RowName", 500));
                    ObjectPicker.TabInfo item = new ObjectPicker.TabInfo("Treasure rows", "Treasure rows", rowInfo);
                    item.MinRowHeight = 32;
                    listObjs.Add(item);
                }

                /// <summary>
                /// Adds the one-time variant here, then lets the base add the pair it was given, so
                /// the menu shows both the one-time and the regular entry.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
                {
                    Definition instance = new Definition();
                    instance.IsOneTimeTreasureInfo = true;
                    InteractionObjectPair interaction = new InteractionObjectPair(instance, target);
                    results.Add(interaction);

                    base.AddInteractions(iop, actor, target, results);
                }
            }
        }


        /// <summary>
        /// Carries the age and value that PickNectar draws for each bottle into that bottle's
        /// creation.
        /// </summary>
        public class NectarBottleTreasureComponentObjectInitParams : Simulator.ObjectInitParameters
        {
            public int Age;
            public int Value;

            /// <summary>
            /// Protected parameterless constructor; Age and Value stay at zero unless set
            /// afterwards.
            /// </summary>
            protected NectarBottleTreasureComponentObjectInitParams()
            {
            }
            public NectarBottleTreasureComponentObjectInitParams(int age, int value)
            {
                this.Age = age;
                this.Value = value;
            }
            /// <summary>
            /// Also forwards the placement arguments to the base init parameters, and stores the
            /// same two treasure values.
            /// </summary>
            public NectarBottleTreasureComponentObjectInitParams(ulong createGroupId, Vector3 createAtPostion, int level, Vector3 createFacing, HiddenFlags hiddenFlags, int age, int value)
                : base(createGroupId, createAtPostion, level, createFacing, hiddenFlags)
            {
                this.Age = age;
                this.Value = value;
            }
        }


    }


}
