/*
 * Holds per-plant gardening data read from XML tables into a static dictionary keyed by plant
 * name, and answers lookups for height, model, skill and icons. CreatePlantDefinitionTable parses
 * the base "Plants" data, then the store table, then subscribes so later store installs re-parse
 * the store table. Parsing keeps only PlantList rows whose product version is installed and
 * updates the gardening unique-plant count. For base data only, it also registers plantable
 * non-ingredients and fills a second dictionary of model data keyed by medator name. Instance
 * getters reach that second dictionary through their own MedatorName and return defaults when no
 * entry exists.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects.Gardening
{
    /// <summary>
    /// Defines all vegetables and flowers in the game by specifying the identifying name and other properties
    /// that distinguish them from each other.
    /// </summary>
    [Persistable]
    public class PlantDefinition
    {
		public const PlantRarity MaxPlantRarity = PlantRarity.Special;
		/// <summary>
		/// The parser fills three water-bonus entries (dry, neutral, wet soil) and two growth
		/// thresholds (average-to-good, good-to-great), matching these counts.
		/// </summary>
		public const int GrowthPerformanceRegionCount = 3;
		public const int GrowthPerformanceThresholdCount = 2;

		public const string kGardeningJazzGraphName = "plantMedium";
		/// <summary>
		/// Geometry state passed with every model-based thumbnail built in GetThumbnailIcon.
		/// </summary>
		private const uint kIconGeometryState = 0xB9A8F885;

		/// <summary>
		/// One entry per MedatorInstanceList row: growth height, model name, a product-specific
		/// resource key, and the product version that key was built for.
		/// </summary>
		private struct MedatorData
		{
			public PlantHeight PlantHeight;
			public string ModelName;
			public ResourceKey key;
			public ProductVersion dataVersion;
		}

        /// <summary>
        /// Keyed by PlantName. Base-table rows use Add without checking, so a duplicate name in
        /// base data throws. Store rows skip names already present.
        /// </summary>
        public static Dictionary<string, PlantDefinition> mDictionary = new Dictionary<string, PlantDefinition>();
		private static Dictionary<string, MedatorData> mMedatorDataDictionary = new Dictionary<string, MedatorData>();

		public readonly string PlantName;
		public readonly string LocalizationKeyPlantName;
		public readonly string LocalizationKeySeedName;
		public readonly string LocalizationPlantDescription;
		public readonly PlantRarity Rarity;
		public readonly bool LimitedAvailability;
		public readonly OpportunityNames OpportunityPrerequisite;
		/// <summary>
		/// int.MinValue marks a value left blank in data. GetSkillRequirement and
		/// GetSkillDifficulty then fall back to per-rarity tables.
		/// </summary>
		public readonly int SkillRequirement;
		public readonly int SkillDifficulty;
		public readonly float SkillPointsPlant;
		public readonly float SkillPointsHarvest;
		public readonly float WaterDecay;
		public readonly float WeedProblem;
		public readonly float HarvestStateDurationMin;
		public readonly float HarvestStateDurationMax;
		public readonly int NumLifetimeHarvestables;
		public readonly int NumHarvestablesMin;
		public readonly int NumHarvestablesMax;
		/// <summary>
		/// The constructor replaces these sized arrays with the ones it is given. Only the
		/// parameterless constructor keeps the zero-filled arrays of length 2 and 3.
		/// </summary>
		public readonly float[] PerformanceThresholds = new float[GrowthPerformanceThresholdCount];
		public readonly float[] PerformanceBonusFromWater = new float[GrowthPerformanceRegionCount];

		/// <summary>
		/// Used as the lookup key into the medator dictionary by all four Get... methods below.
		/// </summary>
		public string MedatorName;
		public string VFXName;
		public ProductVersion codeVersion;
		public string Name
		{
			get
			{
				// Localized on each read, so the text follows the current language rather than a
				// stored copy.
				return Localization.LocalizeString(LocalizationKeyPlantName);
			}
		}
		public string SeedName
		{
			get
			{
				return Localization.LocalizeString(LocalizationKeySeedName);
			}
		}
		public string PlantDescription
		{
			get
			{
				return Localization.LocalizeString(LocalizationPlantDescription);
			}
		}

		/// <summary>
		/// Leaves every readonly field at its default, apart from the two fixed-size performance
		/// arrays.
		/// </summary>
		public PlantDefinition()
		{
		}

		public PlantDefinition(string name, string localizationKeyPlantName, string localizationKeySeedName, string localizationPlantDescription, PlantRarity rarity, bool limitedAvailability, OpportunityNames opportunityPrerequisite, int skillRequirement, int skillDifficulty, float skillPointsPlant, float skillPointsHarvest, float[] performanceThresholds, float[] performanceBonusFromWater, float waterDecay, float weedProblem, float harvestStateDurationMin, float harvestStateDurationMax, int numLifetimeHarvestables, int numHarvestablesMin, int numHarvestablesMax, string medatorName, string vfxName, ProductVersion version)
		{
			PlantName = name;
			LocalizationKeyPlantName = localizationKeyPlantName;
			LocalizationKeySeedName = localizationKeySeedName;
			LocalizationPlantDescription = localizationPlantDescription;

			Rarity = rarity;
			LimitedAvailability = limitedAvailability;
			OpportunityPrerequisite = opportunityPrerequisite;
			SkillRequirement = skillRequirement;
			SkillDifficulty = skillDifficulty;
			SkillPointsPlant = skillPointsPlant;
			SkillPointsHarvest = skillPointsHarvest;
			PerformanceThresholds = performanceThresholds;
			PerformanceBonusFromWater = performanceBonusFromWater;
			WaterDecay = waterDecay;
			WeedProblem = weedProblem;
			HarvestStateDurationMin = harvestStateDurationMin;
			HarvestStateDurationMax = harvestStateDurationMax;
			NumLifetimeHarvestables = numLifetimeHarvestables;
			NumHarvestablesMin = numHarvestablesMin;
			NumHarvestablesMax = numHarvestablesMax;

			this.MedatorName = medatorName;
			this.VFXName = vfxName;
			this.codeVersion = version;
		}

        public static void CreatePlantDefinitionTable()
        {
            // The base table must load first, so that store rows can be checked against names
            // already present.
            XmlDbData data = XmlDbData.ReadData("Plants");
            ParsePlantDefinitionData(data, false);
            ParseStoreResources();
            // Each hot install re-runs ParseStoreResources. Names already loaded are skipped, so
            // only newly added plants are registered.
            UIManager.NewHotInstallStorePlantsData += new UIManager.NewHotInstallStorePlantsDataCallback(LoadNewlyAddedPlantRecord);
        }

        /// <summary>
        /// The installed keys are ignored; the whole store table is simply re-read.
        /// </summary>
        public static void LoadNewlyAddedPlantRecord(ResourceKey[] keys)
        {
            ParseStoreResources();
        }

        private static void ParseStoreResources()
        {
            // The key is built from the hashed name "Plants_store" and the store group. When no
            // such resource exists, ReadData yields null and nothing is parsed.
            ResourceKey key = new ResourceKey(ResourceUtils.HashString64("Plants_store"), 0xE5105068, ResourceUtils.kStoreGroupId);
            XmlDbData dbData1 = XmlDbData.ReadData(key, true);
            if (dbData1 == null)
            {
                return;
            }
            ParsePlantDefinitionData(dbData1, true);
        }

        /// <summary>
        /// Parses the given data exactly like the base table: no store filtering, and the extra
        /// tables are read too.
        /// </summary>
        public static void TestParsePlantDefinitionsData(XmlDbData data)
        {
            ParsePlantDefinitionData(data, false);
        }
        private static void ParsePlantDefinitionData(XmlDbData data, bool isStore)
        {
            // Null data leaves both dictionaries and the unique-plant count untouched.
            if (data == null)
            {
                return;
            }
            XmlDbTable plantListTable = null;
            data.Tables.TryGetValue("PlantList", out plantListTable);
            if (plantListTable != null)
            {
                foreach (XmlDbRow row in plantListTable.Rows)
                {
                    ProductVersion version;
                    // The install and store-localization checks apply only when CodeVersion
                    // parses. A row whose version does not parse is still loaded.
                    if (ParserFunctions.TryParseEnum(row["CodeVersion"], out version, ProductVersion.Undefined))
                    {
                        if (!GameUtils.IsInstalled(version))
                        {
                            continue;
                        }
                        if (isStore)
                        {
                            // Store rows are dropped when their PlantName has no string under the
                            // PlantList localization table, for example when the matching strings
                            // are not installed.
                            string src = row["PlantName"];
                            string name = "Gameplay/Excel/Plants/PlantList:" + src;
                            if (!Localization.HasLocalizationString(name))
                            {
                                continue;
                            }
                        }
                    }

                    PlantRarity rarity;
                    // Missing or unparsable values fall back to Common rarity and an Undefined
                    // opportunity.
                    ParserFunctions.TryParseEnum(row["Rarity"], out rarity, PlantRarity.Common, true);
					OpportunityNames opportunityPrerequisite;
                    ParserFunctions.TryParseEnum(row["OpportunityPrerequisite"], out opportunityPrerequisite, OpportunityNames.Undefined, true);
                    float[] performanceBonusFromWater;
                    // Index 0 is dry, 1 is neutral and 2 is wet soil, matching
                    // GrowthPerformanceRegionCount.
                    performanceBonusFromWater = new[] {
                        ParserFunctions.ParseFloat(row["PerfBonusDrySoil"], 0.0f),
                        ParserFunctions.ParseFloat(row["PerfBonusNeutralSoil"], 0.0f),
                        ParserFunctions.ParseFloat(row["PerfBonusWetSoil"], 0.0f),
                    };
                    float[] performanceThresholds;
                    performanceThresholds = new[] {
                        ParserFunctions.ParseFloat(row["PerfThresholdAvgToGood"], 0.0f),
                        ParserFunctions.ParseFloat(row["PerfThresholdGoodToGreat"],0.0f),
                    };

                    // Localization keys get the PlantList table prefix. Blank skill values parse
                    // to int.MinValue, which triggers the rarity fallback later. Other numeric
                    // fields default to 0.
                    PlantDefinition item = new PlantDefinition(row["PlantName"],
                                 "Gameplay/Excel/Plants/PlantList:" + row["LocalizationKeyPlantName"],
                                 "Gameplay/Excel/Plants/PlantList:" + row["LocalizationKeySeedName"],
                                 "Gameplay/Excel/Plants/PlantList:" + row["LocalizationKeyDescription"],
                                 rarity,
                                 ParserFunctions.ParseBool(row["LimitedAvailability"]),
                                 opportunityPrerequisite,
                                 ParserFunctions.ParseInt(row["SkillRequirement"], int.MinValue),
                                 ParserFunctions.ParseInt(row["SkillDifficulty"], int.MinValue),
                                 ParserFunctions.ParseFloat(row["SkillPointsPlant"], 0.0f),
                                 ParserFunctions.ParseFloat(row["SkillPointsHarvest"], 0.0f),
                                 performanceThresholds,
                                 performanceBonusFromWater,
                                 ParserFunctions.ParseFloat(row["WaterDecay"], 0.0f),
                                 ParserFunctions.ParseFloat(row["WeedProblem"], 0.0f),
                                 ParserFunctions.ParseFloat(row["HarvestStateDurationMin"], 0.0f),
                                 ParserFunctions.ParseFloat(row["HarvestStateDurationMax"], 0.0f),
                                 ParserFunctions.ParseInt(row["NumLifetimeHarvestables"], 0),
                                 ParserFunctions.ParseInt(row["NumHarvestablesMin"], 0),
                                 ParserFunctions.ParseInt(row["NumHarvestablesMax"], 0),
                                 row["MedatorName"],
                                 row["VFXName"],
                                 version);

                    // Add throws on a duplicate plant name, so a re-read store table skips
                    // names already loaded.
                    if (isStore && mDictionary.ContainsKey(item.PlantName))
                    {
                        continue;
                    }
                    mDictionary.Add(item.PlantName, item);
                }
            }
            // Counts every plant loaded so far, including store plants. For example, 40 base rows
            // plus 3 new store rows set the count to 43.
            Sims3.Gameplay.Skills.Gardening.sUniquePlants = mDictionary.Count;
            // Store data carries only plant rows. The non-ingredient and medator tables are read
            // from base data alone.
            if (isStore)
            {
                return;
            }
            // TryGetValue resets the variable to null when a table is missing, so the previous
            // table is never read twice.
            data.Tables.TryGetValue("PlantableNonIngredients", out plantListTable);
            if (plantListTable != null)
            {
                foreach (XmlDbRow row in plantListTable.Rows)
                {
                    string key = row["Key"];
                    string plantableObjMedatorName = row["PlantableObjMedatorName"];
                    string rowKey = "Gameplay/Excel/Plants/PlantableNonIngredients:" + row["LocalizationKey"];
                    string plantNameKey = row["PlantNameKey"];
                    string modelName = row.GetString("ModelName");
                    bool isEdible = row.GetBool("IsEdible");
                    PlantDefinition plantDefinition = GetPlantDefinition(plantNameKey);
                    // A non-ingredient is registered only if its plant was loaded and that plant's
                    // product is installed.
                    if ((plantDefinition == null) || !GameUtils.IsInstalled(plantDefinition.codeVersion))
                    {
                        continue;
                    }
                    PlantableNonIngredientData item = new PlantableNonIngredientData(key, plantableObjMedatorName, rowKey, plantNameKey, modelName, isEdible);
                    PlantableNonIngredientData.AddNewPlantableNonIngredient(item);
                }
            }
            data.Tables.TryGetValue("MedatorInstanceList", out plantListTable);
            if (plantListTable != null)
            {
                foreach (XmlDbRow row in plantListTable.Rows)
                {
                    MedatorData value = new MedatorData();
                    ParserFunctions.TryParseEnum(row["PlantHeight"], out value.PlantHeight, PlantHeight.Medium, true);
                    value.ModelName = row.GetString("ModelName");
                    string medatorName = row["MedatorName"];
                    // Rows without a medator name are skipped and so never reach the dictionary.
                    if (!string.IsNullOrEmpty(medatorName))
                    {
                        ProductVersion version2 = ProductVersion.BaseGame;
                        // A missing or unparsable ProductVersion uses the base game for both the
                        // resource key and the stored data version.
                        ParserFunctions.TryParseEnum(row["ProductVersion"], out version2, ProductVersion.BaseGame);
                        value.key = GlobalFunctions.CreateProductKey(medatorName, version2);
                        value.dataVersion = version2;
                        // Add throws if the same medator name appears twice in this table.
                        mMedatorDataDictionary.Add(medatorName, value);
                    }
                }
            }
        }

        public static PlantDefinition GetPlantDefinition(string name)
        {
            // Returns null for an unknown name, which callers such as the non-ingredient loop
            // check for.
            if (mDictionary.ContainsKey(name))
            {
                return mDictionary[name];
            }
            return null;
        }

        public bool GetPlantHeight(out PlantHeight height)
        {
            // Each Get... method follows one pattern: it sets a default first, so the out value is
            // usable even when it returns false. Here the default is Medium height.
            height = PlantHeight.Medium;
            MedatorData data;
            if (mMedatorDataDictionary.TryGetValue(this.MedatorName, out data))
            {
                height = data.PlantHeight;
                return true;
            }
            return false;
        }

        public bool GetModelName(out string modelName)
        {
            // The model name defaults to an empty string. GetThumbnailIcon treats an empty result
            // the same as a missing entry.
            modelName = "";
            MedatorData data;
            if (mMedatorDataDictionary.TryGetValue(this.MedatorName, out data))
            {
                modelName = data.ModelName;
                return true;
            }
            return false;
        }

        public bool GetModelKey(out ResourceKey modelKey)
        {
            // With no medator entry the key is kInvalidResourceKey.
            modelKey = ResourceKey.kInvalidResourceKey;
            MedatorData data;
            if (mMedatorDataDictionary.TryGetValue(this.MedatorName, out data))
            {
                modelKey = data.key;
                return true;
            }
            return false;
        }

		public bool GetDataVersion(out ProductVersion version)
		{
			// With no medator entry the version reported is the base game.
			version = ProductVersion.BaseGame;
			MedatorData data;
			if(mMedatorDataDictionary.TryGetValue(this.MedatorName, out data))
			{
				version = data.dataVersion;
				return true;
			}
			return false;
		}

        public int GetSkillRequirement()
        {
            // For example, when the data left SkillRequirement blank, the value comes from
            // Plant.RaritySkillRequirements at index (int)Rarity.
            if (SkillRequirement != int.MinValue)
            {
                return SkillRequirement;
            }
            return Plant.RaritySkillRequirements[(int)this.Rarity];
        }

        public int GetSkillDifficulty()
        {
            if (SkillDifficulty != int.MinValue)
            {
                return SkillDifficulty;
            }
            // Same fallback as GetSkillRequirement, using the difficulty table indexed by rarity.
            return Plant.RaritySkillDifficulties[(int)this.Rarity];
        }

        public ThumbnailKey GetThumbnailIcon()
        {
            string   dummy          = null;
          ResourceKey key            ;
            // Plants with no medator entry, or with an empty model name, use the generic "seed"
            // model as their icon.
            if (!GetModelName(out dummy) || string.IsNullOrEmpty(dummy))
            {
              key = UIUtils.GetModelResourceKey("seed");
                return new ThumbnailKey(key, ThumbnailSize.Medium);
            }
        
            uint animationNameHash = 0;
            // Only the Money Tree passes a non-zero animation hash for its icon. Every other plant
            // passes 0.
            if (PlantName == "Money Tree")
            {
                animationNameHash = 0x211A4C63;
            }
            ProductVersion version=ProductVersion.BaseGame;
            // A medator entry is known to exist here, since GetModelName succeeded, so the version
            // is the one parsed for that row.
            GetDataVersion(out version);
            return new ThumbnailKey(UIUtils.GetModelResourceKey(dummy, version), ThumbnailSize.Medium, kIconGeometryState, animationNameHash);
        }

        /// <summary>
        /// Builds one collection row per loaded plant, in dictionary enumeration order. Each row
        /// carries the rarity's enum name as text, the plant's icon, its code version, and 0 and
        /// empty strings for the remaining columns.
        /// </summary>
        public static List<CollectionRowInfo> GetFloraInfo()
        {
            List<CollectionRowInfo> rows = new List<CollectionRowInfo>();
            foreach (string key in mDictionary.Keys)
            {
                rows.Add(new CollectionRowInfo(Localization.LocalizeString(mDictionary[key].Name), mDictionary[key].Rarity.ToString(), 0, mDictionary[key].GetThumbnailIcon(),mDictionary[key].codeVersion, string.Empty, string.Empty));
            }
            return rows;
        }
    }
}
