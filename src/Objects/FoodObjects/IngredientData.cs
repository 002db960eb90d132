/*
 * Builds and holds a static catalog of ingredient definitions. The definitions come from the
 * "Ingredients" spreadsheet, a store resource and a fish constructor. Each spreadsheet row is
 * version-checked, skipped if its key is already registered, and otherwise constructed into an
 * instance. Each instance registers itself in NameToDataMap and IngredientDataList, and in
 * NativeIngredients when it names a required world. ItemTypes keeps the parent/child hierarchy
 * that the type tests and cheapest-ingredient search query. Shutdown clears all of this shared
 * static state, including the mushroom counter, so a later load starts from empty collections.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class IngredientData
	{
		public const string kIngredientTypeVegetable = "Vegetable";
		public const string kIngredientTypeFruit = "Fruit";
		public const string kIngredientTypeMeat = "Meat";

        // Mushroom population requirements
        private static int sTotalNumberMushrooms = 0;

		/// <summary>
		/// Unique per instance, because AddToMap inserts it into NameToDataMap with Dictionary.Add.
		/// </summary>
		public readonly string Key = string.Empty;
		/// <summary>
		/// For spreadsheet rows this holds the prefixed localization key that Name resolves. The
		/// fish constructor stores the given name unchanged.
		/// </summary>
		public readonly string mName = string.Empty;
		/// <summary>
		/// The raw Ingredient_Name without the localization prefix. The fish constructor leaves it
		/// empty.
		/// </summary>
		public readonly string mStringKey = string.Empty;
        public readonly int Depth = 0;
        public readonly string UiTab;
		public readonly bool IsAbstract = false;
		public readonly string PlantName;
		public readonly string MedatorName;
		public readonly string ModelName;
		public readonly string ThumbnailModelName;
		public readonly float FertilizerValue = 0;
		public readonly int FertilizerDays = 0;
		public readonly float DrinkQualityMin = 0;
		public readonly float DrinkQualityMax = 0;
		public readonly int NectarValue = 0; 
		public readonly float AncientNectarWeightValue = 0;
		public readonly int Price = 0;
		public readonly bool CanBuyFromStore = false;
        public ItemTestFunction IsIngredientMeOrAChildOfMeDelegate = null;
		public readonly bool CanBuyFromNectarRegister = false;
		/// <summary>
		/// A value of -1 means the ingredient has no required world, as
		/// IsSeedCreationPermittedInCurrentWorld checks.
		/// </summary>
		public readonly WorldName mRequiredWorld = (WorldName)(-1);
		public readonly CASAGSAvailabilityFlags PetSpeciesThatCanEatOffGround = CASAGSAvailabilityFlags.None;
		public readonly CASAGSAvailabilityFlags PetSpeciesThatCanEatOffPlant = CASAGSAvailabilityFlags.None;
        public readonly bool IsMushrooms = false;
        public readonly bool SpawnAtNightOnly = false;
        public readonly string SpawnInLunarCycle;

        // Edibility characteristics
        public readonly bool IsEdible = false;
        public readonly bool WerewolfEdibleRaw = false;
        public readonly BuffNames PostIngestionBuff;
        public readonly Origin PostIngestionBuffOrigin;

        public readonly ProductVersion RequiredCodeVersion = (ProductVersion)(uint)0;
        public readonly ProductVersion RequiredDataVersion = (ProductVersion)(uint)0;

        public readonly float StoreVersion;

		/// <summary>
		/// The ingredient list (singleton).
		/// </summary>
		public static List<IngredientData> IngredientDataList = new List<IngredientData>();

        // Dictionary to map name to ingredient
        public static Dictionary<string, IngredientData> NameToDataMap = new Dictionary<string, IngredientData>();

        /// <summary>
        /// Only filled by the spreadsheet constructor, for non-abstract rows whose RequiredWorld
        /// parses. Fish data is never listed here.
        /// </summary>
        public static Dictionary<WorldName, List<IngredientData>> NativeIngredients = new Dictionary<WorldName, List<IngredientData>>();

        public static int TotalNumberMushrooms
        {
            get { return sTotalNumberMushrooms; }
        }

		public string Name {
			get {
				return Localization.LocalizeString(mName);
			}
		}

		private IngredientData(XmlDbRow row)
			: this(row, false) {}

		/// <summary>
		/// When isStore is true and the name has no localization string, construction stops after
		/// the name and data version are set. The object is then never added to any map or list,
		/// and the caller discards it.
		/// </summary>
		private IngredientData(XmlDbRow row, bool isStore)
		{
            mName = row.GetString("Ingredient_Name");
			mStringKey = mName;
			// The prefix is applied after mStringKey copies the raw name, so only mName carries
			// it.
			mName = "Gameplay/Excel/Ingredients/Data:" + mName;

			ProductVersion version;
			if (ParserFunctions.TryParseEnum<ProductVersion>(row["DataVersion"], out version, (ProductVersion)0u)) {
				RequiredDataVersion = version;
			}

			// If adding a new ingredient via the new store geometry, then check that Localization contains a valid version of the key
			if (isStore && !Localization.HasLocalizationString(mName)) {
				return;
			}

            Key = row.GetString("Ingredient_Key");
			IsAbstract = row.GetIsNonEmpty("Abstract");
            Price = row.GetInt("Price", 0);
            CanBuyFromStore = row.GetBool("CanBuyFromStore");
            CanBuyFromNectarRegister = row.GetBool("CanBeSoldInNectarRegister");
            MedatorName = row.GetString("Medator_Name");
            ModelName = row.GetString("Model_Name");
            ThumbnailModelName = row.GetString("Thumbnail_Model_Name");

			// Registers Key under the row's Parent in ItemTypes and keeps the returned value.
			// IsOfType lookups elsewhere depend on this registration.
			Depth = ItemTypes.InsertItem(Key, row.GetString("Parent"));
			UiTab = row.GetString("UiTab");
			PlantName = row.GetString("Plant_Name");
			// The default arguments here are float.MinValue and -1, not zero.
			FertilizerValue = row.GetFloat("Fertilizer_Value", float.MinValue);
			FertilizerDays = row.GetInt("Fertilizer_Days", -1);
			DrinkQualityMin = row.GetFloat("DrinkQuality_Min");
			DrinkQualityMax = row.GetFloat("DrinkQuality_Max");

			NectarValue = row.GetInt("Nectar_Value", 0);
			AncientNectarWeightValue = row.GetFloat("AncientNectarWeight", 0);

			// Both columns are comma-separated lists of age/species names, parsed into flags
			// further down.
			List<string> petSpeciesCanEatOffGround = row.GetStringList("PetSpeciesThatCanEatOffGround", ',');
			List<string> petSpeciesCanEatOffPlant = row.GetStringList("PetSpeciesThatCanEatOffPlant", ',');

            IsMushrooms = row.GetBool("IsMushrooms");
            if (IsMushrooms)
            {
                // Each mushroom row adds one to the shared static counter, so the count includes
                // store rows as well.
                IncrementTotalNumberMushrooms();
            }

            SpawnAtNightOnly = row.GetBool("SpawnAtNightOnly");
            SpawnInLunarCycle = row.GetString("SpawnInLunarCycle");

            // Edibility characteristics
            IsEdible = row.GetBool("IsEdible");
            WerewolfEdibleRaw = row.GetBool("WerewolfEdibleRaw");

            ParserFunctions.TryParseEnum<Sims3.Gameplay.ActorSystems.BuffNames>(row.GetString("PostIngestionBuff"), out PostIngestionBuff, Sims3.Gameplay.ActorSystems.BuffNames.Undefined);
            ParserFunctions.TryParseEnum<Sims3.Gameplay.ActorSystems.Origin>(row.GetString("PostIngestionBuffOrigin"), out PostIngestionBuffOrigin, Sims3.Gameplay.ActorSystems.Origin.None);

			foreach (string anAgePack in petSpeciesCanEatOffGround) {
				// An "AllAvailable" entry replaces any flags gathered so far with a fixed mask and
				// stops the scan. Any other entry is OR-ed into the flags.
				if (anAgePack == "AllAvailable") {
					PetSpeciesThatCanEatOffGround = (CASAGSAvailabilityFlags)33550336L;
					break;
				} else {
					PetSpeciesThatCanEatOffGround |= ParserFunctions.ParseAllowableAgeSpecies(anAgePack);
				}
			}

			foreach (string anAgePack in petSpeciesCanEatOffPlant) {
				if (anAgePack == "AllAvailable") {
					PetSpeciesThatCanEatOffPlant = (CASAGSAvailabilityFlags)33320960L;
					break;
				} else {
					PetSpeciesThatCanEatOffPlant |= ParserFunctions.ParseAllowableAgeSpecies(anAgePack);
				}
			}

			WorldName requiredWorld;
			// Abstract rows never get a required world, so they never enter NativeIngredients.
			if (!IsAbstract && ParserFunctions.TryParseEnum<WorldName>(row["RequiredWorld"], out requiredWorld, (WorldName)(-1), true)) {
				mRequiredWorld = requiredWorld;
			}

			if (ParserFunctions.TryParseEnum<ProductVersion>(row["CodeVersion"], out version, (ProductVersion)0u)) {
				RequiredCodeVersion = version;
			}

			// If not listed in spreadsheet, assume it's version is the intial release data
			StoreVersion = ParserFunctions.ParseFloat(row["Version"], 1.0f);

			// Registration happens only after every field is set, so map readers never see a
			// partly built object.
			AddToMap();

			if (mRequiredWorld != (WorldName)(-1)) {
				List<IngredientData> list;
				if (!NativeIngredients.TryGetValue(mRequiredWorld, out list)) {
					list = new List<IngredientData>();
					NativeIngredients.Add(mRequiredWorld, list);
				}
				list.Add(this);
			}
		}

		/// <summary>
		/// Fish items get the fixed UiTab "Fish", which also serves as their ItemTypes parent.
		/// CanBuyFromStore is false only when price is -1. This path does no duplicate-key check,
		/// touches neither NativeIngredients nor the mushroom count, and fixes StoreVersion at 1.
		/// </summary>
		public IngredientData(string key, string name, string modelName, float fertValue, int fertDays, int price, 
			WorldName requiredWorldName, ProductVersion version, ProductVersion dataVersion)
		{
			// FISH OBJECTS
			Key = key;
			mName = name;
			IsAbstract = false;
			UiTab = "Fish";
			Depth = ItemTypes.InsertItem(key, UiTab);
			ModelName = modelName;
			ThumbnailModelName = "";
			FertilizerValue = fertValue;
			FertilizerDays = fertDays;
			Price = price;
			CanBuyFromStore = price != -1;
			mRequiredWorld = requiredWorldName;
			RequiredCodeVersion = version;
			RequiredDataVersion = dataVersion;
			StoreVersion = 1f;

			AddToMap();
		}

        /// <summary>
        /// NameToDataMap.Add throws on a duplicate key before the list is touched, so a duplicate
        /// never reaches IngredientDataList.
        /// </summary>
        private void AddToMap()
        {
			NameToDataMap.Add(Key, this);
			// Binds IsIngredientMeOrAChildOfMe to this instance so callers can pass it as an
			// ItemTestFunction.
			IsIngredientMeOrAChildOfMeDelegate = new ItemTestFunction(IsIngredientMeOrAChildOfMe);
			IngredientDataList.Add(this);
		}
		/// <summary>
		/// The first row loaded for a key wins. Main spreadsheet rows are loaded before store rows,
		/// so store rows with an existing key are ignored.
		/// </summary>
		private static void AddNewIngredient(XmlDbRow row, bool isStore)
		{
			if (NameToDataMap.ContainsKey(row.GetString("Ingredient_Key"))) {
				return;
			}
			new IngredientData(row, isStore);
		}


        public void IncrementTotalNumberMushrooms()
        {
            sTotalNumberMushrooms++;
        }

		/// <summary>
		/// Handler for the UI hot-install event. It re-reads the store resource and then asks the
		/// grocery to reload its own ingredient data. Rows already registered are skipped by
		/// AddNewIngredient.
		/// </summary>
		public static void LoadNewlyAddedIngredientRecord(ResourceKey[] keys)
		{		   
			LoadStoreResources();

			InvokeGroceryStoreLoadData();
		}

		static void LoadStoreResources()
		{
			// The key is built from the hashed resource name, a fixed type id and the store group
			// id.
			ResourceKey key = new ResourceKey(ResourceUtils.HashString64("Ingredients_store"), 0xE5E8B3E6, ResourceUtils.kStoreGroupId);

			XmlDbData data = XmlDbData.ReadData(key, true);
			if (data != null) {
				LoadIngredientData(data, true);
			}
		}

		static void InvokeGroceryStoreLoadData()
		{
			// The grocery type is found by reflection from its assembly-qualified name.
			Type type = Type.GetType("Sims3.Gameplay.Objects.RabbitHoles.Grocery,Sims3GameplayObjects");
			string methodName = "LoadIngredientData";

			// throwOnBindFailure is false, so a missing static parameterless LoadIngredientData
			// gives null and the call is skipped.
			IngredientDelegate method = Delegate.CreateDelegate(typeof(IngredientDelegate), type, methodName, false, false) as IngredientDelegate;
			if (method != null) {
				method();
			}
		}

		/// <summary>
		/// Entry point for a normal load: the main spreadsheet first, then the store resource, then
		/// a subscription to later hot installs.
		/// </summary>
		public static void LoadIngredientData()
        {
            XmlDbData data = XmlDbData.ReadData("Ingredients");
            LoadIngredientData(data, false);

			// We must always load the ingredient store data in order to collate a complete TotalMushrooms number
			LoadStoreResources();

			// Each call adds another subscription to the event, and Shutdown does not remove it.
			UIManager.NewHotInstallStoreIngredientsData += LoadNewlyAddedIngredientRecord;
        }

        /// <summary>
        /// Returns without change when the data, its tables or the "Data" table are missing.
        /// </summary>
        public static void LoadIngredientData(XmlDbData spreadsheet, bool isStore)
        {
			if (spreadsheet == null) {
                return;
            }

			if (spreadsheet.Tables == null) {
				return;
			}

			if (!spreadsheet.Tables.ContainsKey("Data")) {
				return;
			}
			XmlDbTable table = spreadsheet.Tables["Data"];
            foreach (XmlDbRow row in table.Rows) {
				ProductVersion codeVersion;
				// A row is added only when both CodeVersion and DataVersion parse and both are
				// installed. Otherwise it is skipped silently.
				if (ParserFunctions.TryParseEnum<ProductVersion>(row["CodeVersion"], out codeVersion, (ProductVersion)0u)) {
					ProductVersion dataVersion;
					if (ParserFunctions.TryParseEnum<ProductVersion>(row["DataVersion"], out dataVersion, (ProductVersion)0u)) {
						if (GameUtils.IsInstalled(codeVersion) && GameUtils.IsInstalled(dataVersion)) {
							AddNewIngredient(row, isStore);
						}
					}
				}
			}
		}

		public static void Shutdown()
		{
			IngredientDataList.Clear();
			NameToDataMap.Clear();
			NativeIngredients.Clear();
			sTotalNumberMushrooms = 0;
			// The ItemTypes table is cleared as well, because every constructor inserts into it. A
			// reload would otherwise meet stale hierarchy entries.
			ItemTypes.ClearTable();
		}

        /// <summary>
        /// Example: buyable, non-abstract matches priced 5, 3 and 3 give price 3. The non-random
        /// path returns the first 3 found, because the comparison is strict. The random path picks
        /// among both 3s. With no match the non-random path returns null.
        /// </summary>
        public static IngredientData GetCheapestIngredientOfAbstractType(string type, bool bRandom)
        {
            int price = Int32.MaxValue;
            IngredientData cheapestIngredient = null;

			foreach (IngredientData ingredient in IngredientDataList) {
				if (!ingredient.IsAbstract && ingredient.CanBuyFromStore && ItemTypes.IsOfType(ingredient.Key, type)) {
                    if (ingredient.Price < price) {
                        price = ingredient.Price;
                        cheapestIngredient = ingredient;
                    }
                }
            }

            if (!bRandom)
            {
                return cheapestIngredient;
            }
            else
            {
                // We've got the cheapest price.  Now will return a random ingredient with that cost
                List<IngredientData> ingredientList = new List<IngredientData>();
                foreach (IngredientData ingredient in IngredientDataList)
                {
                    // The second pass repeats the same filter, so only ingredients tied at the
                    // lowest price are candidates.
                    if (ingredient.Price == price && (!ingredient.IsAbstract) && ingredient.CanBuyFromStore && ItemTypes.IsOfType(ingredient.Key, type))
                    {
                        ingredientList.Add(ingredient);
                    }
                }

                return RandomUtil.GetRandomObjectFromList(ingredientList);
            }
        }

		/// <summary>
		/// The -1 sentinel allows every world. Otherwise only the world equal to mRequiredWorld is
		/// allowed.
		/// </summary>
		public bool IsSeedCreationPermittedInCurrentWorld()
		{
			if (mRequiredWorld == (WorldName)(-1)) {
				return true;
			} else {
				return (GameUtils.GetCurrentWorld() == mRequiredWorld);
			}
		}

		/// <summary>
		/// customData is ignored. A candidate matches when it is an Ingredient with data whose key
		/// equals this key, or whose key ItemTypes places under this key.
		/// </summary>
		public bool IsIngredientMeOrAChildOfMe(IGameObject candidateObject, object customData)
		{
			Ingredient ingredient = candidateObject as Ingredient;
			if (ingredient == null) {
				return false;
			}

			IngredientData candidateData = ingredient.Data;
			if (candidateData == null) {
				return false;
			}

			if (candidateData.Key == Key) {
				return true;
			}

			if (ItemTypes.IsOfType(candidateData.Key, Key)) {
				return true;
			}

			return false;
		}

		public bool IsIngredientMeOrAChildOfMe_IgnoreSpecificIngredientsFromRecipe(IGameObject candidateObject, object customData)
		{
			// The candidate is cast directly, so it must be an Ingredient, and customData must be
			// a List<IngredientData> of keys to exclude.
			IngredientData candidateData = ((Ingredient)candidateObject).Data;
			List<IngredientData> conflictedIngredientList = (List<IngredientData>)customData;

			// A null candidate data or a null exclusion list rejects the candidate outright.
			if (candidateData == null || (conflictedIngredientList == null)) {
				return false;
			}

			// Any excluded ingredient with the candidate's key rejects it before the type test.
			foreach (IngredientData ingredientData in conflictedIngredientList) {
				if (ingredientData.Key == candidateData.Key) {
					return false;
				}
			}

			return ItemTypes.IsOfType(candidateData.Key, Key);
		}

		/// <summary>
		/// Returns the list of seed data objects with a certain rarity, collated to include data from the Fun Store IngredientData list too
		/// </summary>
		/// <param name="rarityType">Rarity type to search for</param>
		/// <returns>List of seed data objects with desired rarity</returns>
		public static List<IngredientData> GetSeeds(PlantRarity rarityType)
		{
			// Only entries with a plant name whose definition exists, has the requested rarity, is
			// not limited and is allowed in the current world are kept.
			List<IngredientData> list = new List<IngredientData>();

            // Build list from spreadsheet and store data
            foreach (IngredientData data in IngredientDataList)
            {
				if (!string.IsNullOrEmpty(data.PlantName))
				{
					PlantDefinition def = PlantDefinition.GetPlantDefinition(data.PlantName);

					if (def != null && def.Rarity == rarityType && !def.LimitedAvailability
						&& data.IsSeedCreationPermittedInCurrentWorld())
					{
						list.Add(data);
					}
				}
			}

			return list;
		}

		public static List<IngredientData> GetSeeds()
		{
			// Applies the same filter as the rarity overload, minus the rarity check.
			List<IngredientData> list = new List<IngredientData>();

			// Build list from spreadsheet and store data
			foreach (IngredientData data in IngredientDataList) {
				if (!string.IsNullOrEmpty(data.PlantName)) {
					PlantDefinition definition = PlantDefinition.GetPlantDefinition(data.PlantName);

					if (definition != null
						&& !definition.LimitedAvailability
						&& data.IsSeedCreationPermittedInCurrentWorld()) {
						list.Add(data);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Returns the list of ALL seed data objects, collated to include data from the Fun Store IngredientData list too
		/// </summary>
		public static List<IngredientData> GetAllSeedsUnlimited()
		{
			// Unlike GetSeeds, this keeps limited-availability plants and ignores the current
			// world.
			List<IngredientData> list = new List<IngredientData>();

            // Build list from spreadsheet and store data
            foreach (IngredientData data in IngredientDataList)
            {
				if (!string.IsNullOrEmpty(data.PlantName))
				{
					PlantDefinition definition = PlantDefinition.GetPlantDefinition(data.PlantName);

					if (definition != null)
					{
						list.Add(data);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Returns a list of seed data objects, filtered by version, collated to include data from the Fun Store IngredientData list too
		/// </summary>
		public static List<IngredientData> GetSeeds(ProductVersion productVersion)
		{
			List<IngredientData> list = new List<IngredientData>();

            // Build list from spreadsheet and store data
            foreach (IngredientData data in GetSeeds())
            {
				bool keep = GameUtils.IsInstalled(data.RequiredDataVersion);
				// A productVersion of 0 keeps every installed seed. Otherwise a seed is kept only
				// if its data version shares a bit with productVersion.
				keep &= ((productVersion == 0) || ((data.RequiredDataVersion & productVersion) != 0));
				if (keep) {
					list.Add(data);
				}
			}

			return list;
		}

		/// <summary>
		/// Groups this world's native ingredients by the rarity of their plant definitions. An
		/// unknown world returns an empty dictionary.
		/// </summary>
		public static Dictionary<PlantRarity, List<IngredientData>> GetIngredientsForWorld(WorldName world)
		{
			Dictionary<PlantRarity, List<IngredientData>> dict = new Dictionary<PlantRarity,List<IngredientData>>();

			List<IngredientData> list;
            if (NativeIngredients.TryGetValue(world, out list))
            {
                foreach (IngredientData data in list)
                {
					PlantDefinition definition = PlantDefinition.GetPlantDefinition(data.PlantName);

                    List<IngredientData> list2;
                    if (!dict.TryGetValue(definition.Rarity, out list2))
                    {
                        list2 = new List<IngredientData>();
                        dict.Add(definition.Rarity, list2);
                    }

                    list2.Add(data);
                }
            }

			return dict;
		}

		public ThumbnailKey GetThumbnailKey()
		{
			return GetThumbnailKey(ThumbnailSize.Medium);
		}

		public ThumbnailKey GetThumbnailKey(ThumbnailSize size)
		{
            // Uses the thumbnail model when one is set, and falls back to the regular model.
            string name = !string.IsNullOrEmpty(ThumbnailModelName) ? ThumbnailModelName : ModelName;

			string meshName;
			string stateName;
			string materialName;

			ParserFunctions.ParseModelGeoStateMaterialNames(name, out meshName, out stateName, out materialName);

			// A missing state or material name gives a hash of 0 instead of a hashed value.
			uint overrideGeoStateNameHash = (stateName != null) ? ResourceUtils.HashString32(stateName) : 0;
			uint overrideMaterialNameHash = (materialName != null) ? ResourceUtils.HashString32(materialName) : 0;

			// The data version is passed along with the mesh name when the model resource key is
			// built.
			ResourceKey resourceKey = UIUtils.GetModelResourceKey(meshName, RequiredDataVersion);

			return new ThumbnailKey(resourceKey, size, overrideGeoStateNameHash, overrideMaterialNameHash);
        }

		public bool CanBeEatenOffGroundBySim(CASAGSAvailabilityFlags species)
		{
			// Subset test: true only if every requested flag is in the allowed mask. For example,
			// asking for two species where the mask holds one gives false. An empty request gives
			// true.
			return ((species & PetSpeciesThatCanEatOffGround) == species);
		}

		public bool CanBeEatenOffPlantBySim(CASAGSAvailabilityFlags species)
		{
			return ((species & PetSpeciesThatCanEatOffPlant) == species);
		}

		/// <summary>
		/// The signature that InvokeGroceryStoreLoadData binds the grocery's static loader to.
		/// </summary>
		public delegate void IngredientDelegate();
	}
}
