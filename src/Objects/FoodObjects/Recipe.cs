/*
 * Loads recipe definitions from the base recipe master table, and then from the store table, into
 * static lists and a key-to-recipe map. It also prices, consumes and turns recipes into finished
 * food. Each recipe keeps its table data in a block that is not saved, so after a game load
 * OnLoadFixup must copy that block by reference from the registered recipe with the same Key. The
 * instance methods use that data to answer several questions: whether a lot has the right
 * appliances, whether a sim can learn the recipe, and what the missing ingredients cost with the
 * fridge markup. UseUpIngredientsFrom removes the found ingredients from inventories and charges
 * for the rest, and CreateFinishedFood builds the plate, bowl or snack object and hands the recipe
 * to it. LoadRecipeData has to run before any lookup or fixup, and Shutdown empties every
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	[Persistable]
	public class Recipe : IRecipe
	{
		#region Enums

		/// <summary>
		/// Derived only from the container and the Key in GetDessertType; any value other than
		/// Undefined puts the recipe into BakeSaleRecipes at load.
		/// </summary>
		public enum DessertType
		{
			Undefined,
			Chocolate,
			Vanilla,
			Other
		}

		/// <summary>
		/// Single and Group pick the container in CreateFinishedFood; DoNotCheck matches neither
		/// branch there, so a non-snack recipe asked for DoNotCheck yields no object.
		/// </summary>
		public enum MealQuantity
		{
			DoNotCheck,

			// Food on plate
			Single,

			// Food in a bowl.
			Group
		}

		/// <summary>
		/// DoesLotHaveRightTech returns only Pass, Fail_NeedCounter, Fail_NeedCookingTech and
		/// Fail_CannotMakeGrillSingleServing; the other values are not produced in this class.
		/// </summary>
		public enum CanMakeFoodTestResult
		{
			Pass,
			Fail_NeedIngredients,
			Fail_NeedIngredientsForMany,
			Fail_NeedCounter,
			Fail_NeedCookingTech,
			Fail_CannotMakeGrillSingleServing,
			Fail_NotEnoughMoney,
			Fail_Other
		}

		public enum MealRepetition
		{
			MakeOne,
			MakeMany
		}

		public enum MealDestination
		{
			SurfaceOrEat,

			Inventory,

			SurfaceOnly,

			SurfaceAndCallToMeal
		}

		/// <summary>
		/// The explicit numbers map to the switch in IsAvailableFor; DO_NOT_CHECK (-1) passes every
		/// recipe, and any value outside this list is rejected there.
		/// </summary>
		public enum MealTime
		{
			DO_NOT_CHECK = -1,
			Breakfast = 0,
			Brunch = 1,
			Lunch = 2,
			Dinner = 3
		}

		#endregion

		#region Definitions

		/// <summary>
		/// Holds every value read from one table row. Copies restored from a save share the
		/// registered recipe's instance by reference through OnLoadFixup, so writing to a field
		/// here changes every copy of that recipe.
		/// </summary>
		[PersistableAttribute(false)]
		private class NonPersistableData
		{
			public string mSpecificName;
			public string mRecipeClass;
			public string mGenericVegetarianName;
			public string mSpecificVegetarianName;
			public string mObjectToCreateInFridge;
			public string mSingleServingContainer;
			public string mGroupServingContainer;
			public bool mCanMakeSingleServing;
			public bool mCanMakeGroupServing;
			public int mCookingSkillLevelRequired;
			public bool mLearnWhenReachCorrectLevel;
			public bool mLearnable;
			public FavoriteFoodType mFavorite;
			public float mSkillChunk;
			public bool mCanBurn;
			public bool mCanSpoil;
			public bool mAdultOnly;
			public RecipeMakeTestDelegate mMakeTestDelegate;
			public Dictionary<IngredientData, int> mIngredients;
			public IngredientData mIngredient1;
			public List<IngredientData> mIngredientsAll;
			public Dictionary<Slot, string> mFoodTrayArrangement;
			public List<CuttingBoardPrepStep> mCuttingBoardPrepSteps;
			public CookingProcessData mCookingProcessData;
			public RecipeModelAndMaterialSet mModelsAndMaterials;
			public bool mIsVegetarian;
			public bool mHasVegetarianAlternative;
			public bool mAllowFoodProcessor;
			// These values are set to false if a recipe
			// should not be on this meal.
			public bool mAvailableForBreakfast;
			public bool mAvailableForBrunch;
			public bool mAvailableForLunch;
			public bool mAvailableForDinner;
			//
			public bool mIsDessert;
			public bool mIsPetFood;
			public bool mIsHarvestable;
			public string mHarvestableName;
			public int mNumberPetFoodCreated;
			public bool mIsSnack;
			public bool mCanBuyAllIngredientsFromStore;
			public string mUtensil;
			public string mVFXNameFull;
			public string mVFXNameHalf;
			public int mRegisterCost;
			public int mVenueCost;
			public Sims3.SimIFace.WorldName mRequiredWorld;
			public ProductVersion mCodeVersion;
			public ProductVersion mModelCodeVersion;
			public float mStoreVersion;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Geometry and material state values passed to ThumbnailKey by GetThumbnailKey(size,
		/// bIsBurnt); the burnt constant replaces the normal material state when bIsBurnt is true.
		/// </summary>
		public const uint kRecipeThumbGeoState = 900885707;
		public const uint kRecipeThumbMaterialState = 782826392;
		public const uint kRecipeThumbMaterialStateBurnt = 3280370738;

		/// <summary>
		/// Matches the three Ingredient_1 to Ingredient_3 columns the constructor reads.
		/// </summary>
		public const int kMaxNumberIngredientsForRecipe = 3;

		/// <summary>
		/// Value of the Recipe_Key column; it is the lookup key in NameToRecipeHash, and
		/// OnLoadFixup uses it to find the shared data again.
		/// </summary>
		public string Key;

		/// <summary>
		/// One of these two is chosen as the group container by checking whether Container_Type
		/// contains "Plate".
		/// </summary>
		public const string kServingBowlMedatorName = "BowlLarge";
		public const string kServingPlateMedatorName = "PlateServing";

		/// <summary>
		/// Holds an unlocalized string key with the RecipeMasterList prefix; GenericName localizes
		/// it on every read.
		/// </summary>
		private string mGenericName = string.Empty;

		#region Ambrosia

		/// <summary>
		/// These three skill levels are only exposed through the read-only properties below.
		/// </summary>
		[Tunable]
		[TunableComment("The cooking skill level required to make Ambrosia.")]
		private static int kCookingSkillForAmbrosia = 10;

		[TunableComment("The gardening skill level required to make Ambrosia.")]
		[Tunable]
		private static int kGardeningSkillForAmbrosia = 10;

		[TunableComment("The fishing skill level required to make Ambrosia.")]
		[Tunable]
		private static int kFishingSkillForAmbrosia = 10;

		/// <summary>
		/// The cooking skill level required to make Ambrosia.
		/// </summary>
		public static int CookingSkillForAmbrosia
		{
			get { return kCookingSkillForAmbrosia; }
		}

		/// <summary>
		/// The gardening skill level required to make Ambrosia.
		/// </summary>
		public static int GardeningSkillForAmbrosia
		{
			get { return kGardeningSkillForAmbrosia; }
		}

		/// <summary>
		/// The fishing skill level required to make Ambrosia.
		/// </summary>
		public static int FishingSkillForAmbrosia
		{
			get { return kFishingSkillForAmbrosia; }
		}

		/// <summary>
		/// Exposed unchanged through AmbrosiaAgingRewindPercentage; nothing here clamps it to the 0
		/// to 1 range its comment asks for.
		/// </summary>
		[Tunable]
		[TunableComment("The percentage of the sim's current aging state the sim will win back after their age state is reset. Should be between 0 and 1.")]
		private static float kAmbrosiaAgingRewindPercentage = 0.1F;

		/// <summary>
		/// The percentage of the sim's current aging state the sim will win back after their age state is reset. Should be between 0 and 1.
		/// </summary>
		public static float AmbrosiaAgingRewindPercentage
		{
			get { return kAmbrosiaAgingRewindPercentage; }
		}

		[TunableComment("The scoring multiplier for Ambrosia for ghosts.")]
		[Tunable]
		private static float kAmbrosiaGhostEatScore = 2.5F;

		/// <summary>
		/// The scoring multiplier for Ambrosia for ghosts.
		/// </summary>
		public static float AmbrosiaGhostEatScore
		{
			get { return kAmbrosiaGhostEatScore; }
		}

		[TunableComment("The scoring multiplier for non-Ambrosia foods for ghosts.")]
		[Tunable]
		private static float kNonAmbrosiaGhostEatScore = 0.5F;

		/// <summary>
		/// The scoring multiplier for non-Ambrosia foods for ghosts.
		/// </summary>
		public static float NonAmbrosiaGhostEatScore
		{
			get { return kNonAmbrosiaGhostEatScore; }
		}

		#endregion

		#endregion

		#region Fridge Restocking Kit

		/// <summary>
		/// Applied in CalculateCost as a percentage of the summed ingredient price and rounded up.
		/// </summary>
		[Tunable]
		[TunableComment("This is the markup items are if you buy them through the fridge restocking interface rather than at the store.")]
		public static int kFridgeRestockingPriceMarkupPercentage = 50;

		/// <summary>
		/// Quality given to each ingredient that UseUpIngredientsForOneServing creates for
		/// ingredients it has to buy.
		/// </summary>
		[Tunable]
		[TunableComment("Quality to assign to created ingredients bought through the Fridge.")]
		public static Quality kFridgeQualityOfIngredientsPurchased = Quality.Neutral;

		#endregion

		/// <summary>
		/// Falls back to the specific name key when the row has no Generic_Recipe_Name, so this is
		/// never the raw column text.
		/// </summary>
		public string GenericName
		{
			get { return Localization.LocalizeString(mGenericName); }
		}

		public string NameForVFX
		{
			get { return this.Key; }
		}

		/// <summary>
		/// Returns the prefixed string key, not localized text.
		/// </summary>
		public string SpecificNameKey
		{
			get { return mNonPersistableData.mSpecificName; }
		}

		public string RecipeClassName
		{
			get { return mNonPersistableData.mRecipeClass; }
		}

		public string SpecificVegetarianNameKey
		{
			get { return mNonPersistableData.mSpecificVegetarianName; }
		}

		public string GenericVegetarianName
		{
			get { return Localization.LocalizeString(mNonPersistableData.mGenericVegetarianName); }
		}

		public string ObjectToCreateInFridge
		{
			get { return mNonPersistableData.mObjectToCreateInFridge; }
		}

		public string SingleServingContainer
		{
			get { return mNonPersistableData.mSingleServingContainer; }
		}

		// This ought to be PlateServing or BowlLarge.
		public string GroupServingContainer
		{
			get { return mNonPersistableData.mGroupServingContainer; }
		}

		public bool CanMakeSingleServing
		{
			get { return mNonPersistableData.mCanMakeSingleServing; }
		}

		public bool CanMakeGroupServing
		{
			get { return mNonPersistableData.mCanMakeGroupServing; }
		}

		public int CookingSkillLevelRequired
		{
			get { return mNonPersistableData.mCookingSkillLevelRequired; }
		}

		public bool LearnWhenReachCorrectLevel
		{
			get { return mNonPersistableData.mLearnWhenReachCorrectLevel; }
		}

		public bool Learnable
		{
			get { return mNonPersistableData.mLearnable; }
		}

		public FavoriteFoodType Favorite
		{
			get { return mNonPersistableData.mFavorite; }
		}

		public float SkillChunk
		{
			get { return mNonPersistableData.mSkillChunk; }
		}

		// Unique ingredients and their counts.
		public Dictionary<IngredientData, int> Ingredients
		{
			get { return mNonPersistableData.mIngredients; }
		}

		/// <summary>
		/// Null when Ingredient_1 is empty or names no known ingredient.
		/// </summary>
		public IngredientData Ingredient1
		{
			get { return mNonPersistableData.mIngredient1; }
		}

		/// <summary>
		/// One entry per ingredient occurrence in column order, so a repeated ingredient appears
		/// more than once; Ingredients holds the same data collapsed into counts.
		/// </summary>
		public List<IngredientData> IngredientsAll
		{
			get { return mNonPersistableData.mIngredientsAll; }
		}
		
		public Dictionary<Slot, string> FoodTrayArrangement
		{
			get { return mNonPersistableData.mFoodTrayArrangement; }
		}

		public List<CuttingBoardPrepStep> CuttingBoardPrepSteps
		{
			get { return mNonPersistableData.mCuttingBoardPrepSteps; }
		}

		public CookingProcessData CookingProcessData
		{
			get { return mNonPersistableData.mCookingProcessData; }
		}

		public RecipeModelAndMaterialSet ModelsAndMaterials
		{
			get { return mNonPersistableData.mModelsAndMaterials; }
		}

		public bool IsVegetarian
		{
			get { return mNonPersistableData.mIsVegetarian; }
		}

		public bool HasVegetarianAlternative
		{
			get { return mNonPersistableData.mHasVegetarianAlternative; }
		}

		public bool AllowFoodProcessor
		{
			get { return mNonPersistableData.mAllowFoodProcessor; }
		}

		/// <summary>
		/// Excluded from persistence; it stays null on instances that were not built from a table
		/// row until OnLoadFixup assigns it.
		/// </summary>
		[PersistableAttribute(false)]
		private NonPersistableData mNonPersistableData;

		public bool AvailableForBreakfast
		{
			get { return mNonPersistableData.mAvailableForBreakfast; }
		}

		public bool AvailableForBrunch
		{
			get { return mNonPersistableData.mAvailableForBrunch; }
		}

		public bool AvailableForLunch
		{
			get { return mNonPersistableData.mAvailableForLunch; }
		}

		public bool AvailableForDinner
		{
			get { return mNonPersistableData.mAvailableForDinner; }
		}

		public bool IsDessert
		{
			get { return mNonPersistableData.mIsDessert; }
		}

		public bool IsPetFood
		{
			get { return mNonPersistableData.mIsPetFood; }
		}
		
		public bool IsHarvestable
		{
			get { return mNonPersistableData.mIsHarvestable; }
		}
		
		public int NumberPetFoodCreated
		{
			get { return mNonPersistableData.mNumberPetFoodCreated; }
		}

		public string HarvestableName
		{
			get { return mNonPersistableData.mHarvestableName; }
		}
		
		public bool IsSnack
		{
			get { return mNonPersistableData.mIsSnack; }
		}

		/// <summary>
		/// Starts true in the constructor and is cleared by InitIngredient for any concrete
		/// ingredient that cannot be bought.
		/// </summary>
		public bool CanBuyAllIngredientsFromStore
		{
			get
			{
				return mNonPersistableData.mCanBuyAllIngredientsFromStore;
			}
		}

		public string Utensil
		{
			get { return mNonPersistableData.mUtensil; }
		}

		public string VFXNameFull
		{
			get { return mNonPersistableData.mVFXNameFull; }
		}

		public string VFXNameHalf
		{
			get { return mNonPersistableData.mVFXNameHalf; }
		}

		public bool CanBurn
		{
			get { return mNonPersistableData.mCanBurn; }
		}

		public bool CanSpoil
		{
			get { return mNonPersistableData.mCanSpoil; }
		}

		public bool AdultOnly
		{
			get { return mNonPersistableData.mAdultOnly; }
		}

		public RecipeMakeTestDelegate MakeTestDelegate
		{
			get { return mNonPersistableData.mMakeTestDelegate; }
		}

		// This is True iff the recipe is vegetarian
		// or has a vegetarian alternative.
		public bool IsValidForVegetarianDreamsAndPromises
		{
			get { return (IsVegetarian || HasVegetarianAlternative); }
		}

		public int RegisterValue
		{
			get { return mNonPersistableData.mRegisterCost; }
		}

		public int VenueValue
		{
			get { return mNonPersistableData.mVenueCost; }
		}

		/// <summary>
		/// (WorldName)(-1) when the RequiredWorld column is missing or cannot be parsed.
		/// </summary>
		public WorldName RequiredWorld
		{
			get { return mNonPersistableData.mRequiredWorld; }
		}

		/// <summary>
		/// Falls back to ModelCodeVersion when the CodeVersion column does not parse to a defined
		/// version.
		/// </summary>
		public ProductVersion CodeVersion
		{
			get
			{
				return mNonPersistableData.mCodeVersion;
			}
		}

		public ProductVersion ModelCodeVersion
		{
			get
			{
				return mNonPersistableData.mModelCodeVersion;
			}
		}

		/// <summary>
		/// Parsed from the Version column, with 1.0 when that column cannot be parsed.
		/// </summary>
		public float StoreVersion
		{
			get
			{
				return mNonPersistableData.mStoreVersion;
			}
		}

		#region Constructors

		// Constructor for Recipe - used to load in data tables.
		private Recipe(XmlDbRow row)
		{
			// The collections and the model set must exist before InitIngredient and
			// LoadCookingProcess run further down.
			mNonPersistableData = new NonPersistableData();
			mNonPersistableData.mIngredients = new Dictionary<IngredientData, int>();
			mNonPersistableData.mIngredientsAll = new List<IngredientData>();
			mNonPersistableData.mModelsAndMaterials = new RecipeModelAndMaterialSet();
			mNonPersistableData.mCanBuyAllIngredientsFromStore = true;

			// Key is assigned first because the favorite parse just below reads it.
			Key = row.GetString("Recipe_Key");

			// Only the column's presence is checked; the Key itself is parsed as a
			// FavoriteFoodType. If the column is empty, mFavorite keeps the enum's default value.
			if(row.GetIsNonEmpty("Can_Be_Favorite"))
			{
				ParserFunctions.TryParseEnum<FavoriteFoodType>(Key, out mNonPersistableData.mFavorite, FavoriteFoodType.None);
			}
			
			// Once the data has been read in, we should prepend the localized XML string to make it into a full
			// string key that can be looked up.
			// This was done this way, since we cannot change the data table rows in memory.
			mNonPersistableData.mSpecificName = row.GetString("Recipe_Name");
			// The table stores bare names, so the RecipeMasterList prefix is added to form a full
			// localization key.
			mNonPersistableData.mSpecificName = "Gameplay/Excel/RecipeMasterList/Data:" + mNonPersistableData.mSpecificName;
			mNonPersistableData.mRecipeClass = row.GetString("Recipe_Class");
			// The column names a public static method on RecipeMakeTest. If no such method exists,
			// the delegate stays null and CanMake treats the recipe as makeable.
			string testName = row.GetString("Recipe_MakeTest_Function");
			if(!String.IsNullOrEmpty(testName))
			{
				Type t = typeof(RecipeMakeTest);
				
				if(t != null)
				{
					// Only public static methods are found; CreateDelegate requires the method's
					// signature to match RecipeMakeTestDelegate.
					MethodInfo m = t.GetMethod(testName, BindingFlags.Static | BindingFlags.Public);
					if(m != null)
						mNonPersistableData.mMakeTestDelegate = (RecipeMakeTestDelegate)Delegate.CreateDelegate(typeof(RecipeMakeTestDelegate), m);
				}
			}
			else
			{
				mNonPersistableData.mMakeTestDelegate = null;
			}
			// Non-persisted data.
			mNonPersistableData.mIsVegetarian = row.GetIsNonEmpty("Is_Vegetarian");
			// A vegetarian alternative is implied simply by the Generic_Vegetarian_Name column
			// being non-empty.
			mNonPersistableData.mHasVegetarianAlternative = row.GetIsNonEmpty("Generic_Vegetarian_Name");
			mNonPersistableData.mGenericVegetarianName = row.GetString("Generic_Vegetarian_Name");
			mNonPersistableData.mAllowFoodProcessor = row.GetIsNonEmpty("Allows_Food_Processor");
			mNonPersistableData.mCanBurn = row.GetIsNonEmpty("Can_Burn");
			mNonPersistableData.mCanSpoil = row.GetIsNonEmpty("Can_Spoil");
			mNonPersistableData.mAdultOnly = row.GetIsNonEmpty("AdultOnly");
			mNonPersistableData.mCookingSkillLevelRequired = row.GetInt("Level");
			mNonPersistableData.mLearnWhenReachCorrectLevel = row.GetIsNonEmpty("Auto_Learn");
			// The count rises here for every row that is built, before AddNewRecipe decides
			// whether to register the recipe.
			mNonPersistableData.mLearnable = row.GetBool("Learnable");
			if(mNonPersistableData.mLearnable)
				NumLearnableRecipes++;
			mNonPersistableData.mObjectToCreateInFridge = row.GetString("Create_In_Fridge");
			mNonPersistableData.mSkillChunk = row.GetFloat("Skill_Chunk");
			// This is the name of the object to create for serving in a plate or bowl.
			string containerType = row.GetString("Container_Type");
			// The single serving uses the table's container name as given, while the group
			// container is derived from it.
			mNonPersistableData.mSingleServingContainer = containerType;
			// For example, "PlateChild" contains "Plate" and so gives PlateServing; any name
			// without "Plate" gives BowlLarge.
			mNonPersistableData.mGroupServingContainer = containerType.Contains("Plate") ? kServingPlateMedatorName : kServingBowlMedatorName;
			mNonPersistableData.mCanMakeSingleServing = row.GetIsNonEmpty("Can_Make_Single");
			mNonPersistableData.mCanMakeGroupServing = row.GetIsNonEmpty("Can_Make_Group");

			mNonPersistableData.mModelsAndMaterials.SingleServingFull = row.GetString("Single_Full");
			mNonPersistableData.mModelsAndMaterials.SingleServingFullBurnt = row.GetString("Single_Full_Burnt");
			mNonPersistableData.mModelsAndMaterials.SingleServingHalf = row.GetString("Single_Half");
			mNonPersistableData.mModelsAndMaterials.SingleServingHalfBurnt = row.GetString("Single_Half_Burnt");
			mNonPersistableData.mModelsAndMaterials.SingleServingEmpty = row.GetString("Single_Empty");
			mNonPersistableData.mModelsAndMaterials.SingleServingEmptyBurnt = row.GetString("Single_Empty_Burnt");

			mNonPersistableData.mModelsAndMaterials.GroupServingFull = row.GetString("Group_Full");
			mNonPersistableData.mModelsAndMaterials.GroupServingFullBurnt = row.GetString("Group_Full_Burnt");
			mNonPersistableData.mModelsAndMaterials.GroupServingHalf = row.GetString("Group_Half");
			mNonPersistableData.mModelsAndMaterials.GroupServingHalfBurnt = row.GetString("Group_Half_Burnt");
			mNonPersistableData.mModelsAndMaterials.GroupServingEmpty = row.GetString("Group_Empty");
			mNonPersistableData.mModelsAndMaterials.GroupServingEmptyBurnt = row.GetString("Group_Empty_Burnt");

			mNonPersistableData.mUtensil = row.GetString("Utensil");
			mNonPersistableData.mVFXNameFull = row.GetString("VFXName_Full");
			mNonPersistableData.mVFXNameHalf = row.GetString("VFXName_Half");
			mNonPersistableData.mAvailableForBreakfast = row.GetIsNonEmpty("Breakfast");
			mNonPersistableData.mAvailableForBrunch = row.GetIsNonEmpty("Brunch");
			mNonPersistableData.mAvailableForLunch = row.GetIsNonEmpty("Lunch");
			mNonPersistableData.mAvailableForDinner = row.GetIsNonEmpty("Dinner");
			mNonPersistableData.mIsDessert = row.GetIsNonEmpty("Dessert");
			mNonPersistableData.mIsPetFood = row.GetIsNonEmpty("PetFood");
			mNonPersistableData.mIsHarvestable = row.GetIsNonEmpty("Is_Harvestable");
			mNonPersistableData.mNumberPetFoodCreated = row.GetInt("Number_PetFood_Created");
			mNonPersistableData.mHarvestableName = row.GetString("Harvestable_Name");
			mNonPersistableData.mIsSnack = row.GetIsNonEmpty("Snack");

			// Only the first result is kept; the other two calls are made for their side effects
			// on Ingredients, IngredientsAll and the store-buyable flag.
			mNonPersistableData.mIngredient1 = InitIngredient(row.GetString("Ingredient_1"));
			InitIngredient(row.GetString("Ingredient_2"));
			InitIngredient(row.GetString("Ingredient_3"));

			// Without a generic name the recipe uses its specific name key, so GenericName and
			// ToString still localize.
			if(row.GetIsNonEmpty("Generic_Recipe_Name"))
			{
				mGenericName = row.GetString("Generic_Recipe_Name");
				mGenericName = "Gameplay/Excel/RecipeMasterList/Data:" + mGenericName;
			}
			else mGenericName = mNonPersistableData.mSpecificName;
			// Read as a raw column above. If it is empty, it inherits the already prefixed generic
			// name; otherwise it gets the prefix here.
			if(mNonPersistableData.mGenericVegetarianName == string.Empty)
				mNonPersistableData.mGenericVegetarianName = mGenericName;
			else mNonPersistableData.mGenericVegetarianName = "Gameplay/Excel/RecipeMasterList/Data:" + mNonPersistableData.mGenericVegetarianName;
			// The specific vegetarian name falls back to the generic vegetarian name, which may in
			// turn be the generic recipe name.
			if(row.GetIsNonEmpty("Specific_Vegetarian_Name"))
			{
				mNonPersistableData.mSpecificVegetarianName = row.GetString("Specific_Vegetarian_Name");
				mNonPersistableData.mSpecificVegetarianName = "Gameplay/Excel/RecipeMasterList/Data:" + mNonPersistableData.mSpecificVegetarianName;
			}
			else mNonPersistableData.mSpecificVegetarianName = mNonPersistableData.mGenericVegetarianName;

			mNonPersistableData.mRegisterCost = row.GetInt("RegisterCost");
			mNonPersistableData.mVenueCost = row.GetInt("VenueCost");

			// This default means "no required world" when the column cannot be parsed.
			WorldName requiredWorld = (WorldName)(-1);
			ParserFunctions.TryParseEnum<WorldName>(row["RequiredWorld"], out requiredWorld, (WorldName)(-1));
			mNonPersistableData.mRequiredWorld = requiredWorld;

			// The same local is reused for CodeVersion below, so ModelCodeVersion must be stored
			// first.
			ProductVersion version = 0;
			ParserFunctions.TryParseEnum(row["ModelCodeVersion"], out version, ProductVersion.Undefined);
			mNonPersistableData.mModelCodeVersion = version;

			// For example, a row with ModelCodeVersion set and CodeVersion blank ends with both
			// properties holding the model's version.
			ParserFunctions.TryParseEnum(row["CodeVersion"], out version, ProductVersion.Undefined);
			if (version == ProductVersion.Undefined)
			{
				mNonPersistableData.mCodeVersion = mNonPersistableData.mModelCodeVersion;
			}
			else
			{
				mNonPersistableData.mCodeVersion = version;
			}

			// The preceding fields must be filled before this point: LoadThisRecipesData reads
			// mRecipeClass and IsSnack, and LoadCookingProcess reads the model set.
			mNonPersistableData.mStoreVersion = ParserFunctions.ParseFloat(row["Version"], 1.0f);

			// These need to load AFTER the ingredients are loaded.
			XmlDbData thisRecipesData = LoadThisRecipesData();
			// Null only if even the shared default spreadsheet could not be read; then the tray,
			// prep steps and cooking process stay null.
			if(thisRecipesData != null)
			{
				// Snacks get no tray arrangement or cutting board steps, and both stay null for
				// them.
				if(!IsSnack)
				{
					mNonPersistableData.mFoodTrayArrangement = LoadFoodTrayArrangement(thisRecipesData);
					mNonPersistableData.mCuttingBoardPrepSteps = LoadCuttingBoardPrepSteps(thisRecipesData);
				}

				mNonPersistableData.mCookingProcessData = LoadCookingProcess(thisRecipesData, this.ModelsAndMaterials);
			}
		}

		private Recipe() { }

		/// <summary>
		/// Adds one occurrence of the named ingredient to the recipe's totals and returns its data.
		/// Ingredient2 and Ingredient3 rely on this side effect even though their results are
		/// discarded.
		/// </summary>
		private IngredientData InitIngredient(string ingredient)
		{
			// An empty column means "no ingredient in this slot".
			if(ingredient == string.Empty)
				return null;
			IngredientData data = null;
			// Names not found in IngredientData.NameToDataMap are skipped silently and return
			// null, so they add nothing to the counts.
			if(IngredientData.NameToDataMap.TryGetValue(ingredient, out data))
			{
				if(!this.Ingredients.ContainsKey(data))
					this.Ingredients.Add(data, 0);
				this.Ingredients[data] = this.Ingredients[data] + 1;
				// Abstract ingredients do not clear the flag, because CalculateCost prices them
				// through the cheapest concrete ingredient of their type.
				if(!data.CanBuyFromStore && !data.IsAbstract)
					mNonPersistableData.mCanBuyAllIngredientsFromStore = false;
				mNonPersistableData.mIngredientsAll.Add(data);
			}
			return data;
		}

		#endregion

		#region Load

		/// <summary>
		/// Builds a recipe from one row and registers it. Rows for uninstalled packs are skipped,
		/// and so are store rows that lack localization or repeat a Key.
		/// </summary>
		private static void AddNewRecipe(XmlDbRow row, bool isStore)
		{
			ProductVersion productVersion;
			// We need to check up to two columns due to the recent data change in the xml table. ModelCodeVersion will be deprecated over time 
			// and then sometime down the line removed.
			if (!row.TryGetEnum("CodeVersion", out productVersion, ProductVersion.BaseGame) && !row.TryGetEnum("ModelCodeVersion", out productVersion, ProductVersion.BaseGame))
			{
				// Reached only when neither version column parses; such a row is skipped entirely.
				return;
			}

			// Current game pack not installed.  Do not add to the game.
			if (!GameUtils.IsInstalled(productVersion))
			{
				// Skipping here keeps recipes from packs that are not installed out of every
				// registry list.
				return;
			}

			// If the recipe is a Store Recipe and the name has not generated translatStrings, do not add the recipe yet
			if (isStore)
			{
				// Store rows are only added once their localized name exists. A later hot-install
				// pass re-reads the store table, so such a row gets another chance then.
				string recipeName = row.GetString("Recipe_Name");
				recipeName = "Gameplay/Excel/RecipeMasterList/Data:" + recipeName;
				if (!Localization.HasLocalizationString(recipeName))
				{
					// No string table entries for this recipe.
					return;
				}
			}

			// The recipe is built before the duplicate check, so a duplicate row still does the
			// full construction and spreadsheet reads.
			Recipe r = new Recipe(row);

			// Do not add recipes that are already in there. ( 0 version recipes can be in twice, from store and game)
			if (!NameToRecipeHash.ContainsKey(r.Key))
			{
				// A snack is never an intro recipe. A non-snack counts as intro only at skill
				// level 0 and when it is learnable.
				Recipes.Add(r);
				if (r.IsSnack)
				{
					Snacks.Add(r);
				}
				else if(r.CookingSkillLevelRequired == 0 && r.Learnable)
				{
					IntroRecipes.Add(r);
				}

				// Bake sale membership is independent of the snack branch; it needs a PlateChild
				// container and excludes the one key "Wedding Cake".
				if (r.GetDessertType() != DessertType.Undefined && r.Key != "Wedding Cake")
				{
					BakeSaleRecipes.Add(r);
				}

				// The first row with a given Key wins, so base-game rows take precedence over
				// store rows loaded later.
				NameToRecipeHash.Add(r.Key, r);
			}
		}

		/// <summary>
		/// Loads the base master list before the store list, so base rows claim their keys first.
		/// It then subscribes so that later store installs re-run the store load.
		/// </summary>
		public static void LoadRecipeData()
		{
			LoadRecipeData(XmlDbData.ReadData("RecipeMasterList"), false);

			LoadStoreResources();
			// Register for hot install objects
			UIManager.NewHotInstallStoreRecipeMasterListData += LoadNewlyAddedRecipeRecord;//this is called automatically by the UIManager
		}

		/// <summary>
		/// The keys are ignored; the whole store table is re-read, and rows already registered are
		/// skipped by the Key check in AddNewRecipe.
		/// </summary>
		public static void LoadNewlyAddedRecipeRecord(ResourceKey[] keys)
		{
			LoadStoreResources();
		}

		private static void LoadStoreResources()
		{
			// Key for the store copy of the master list, built from the hashed name, a fixed type
			// id and the store group.
			ResourceKey key = new ResourceKey(ResourceUtils.HashString64("RecipeMasterList_store"), 0xE5105067, ResourceUtils.kStoreGroupId);

			XmlDbData storeData = XmlDbData.ReadData(key, true);

			if(storeData != null)
			{
				LoadRecipeData(storeData, true);
			}
		}

		/// <summary>
		/// Returns quietly on missing data or a missing "Data" table, leaving the registries as
		/// they were.
		/// </summary>
		public static void LoadRecipeData(XmlDbData masterListData, bool isStore)
		{
			if (masterListData == null || masterListData.Tables == null)
				return;

			/* If the XML data was somehow corrupted */
			if(!masterListData.Tables.ContainsKey("Data"))
			{
				return;
			}


			// Each row is handled independently, so one skipped row does not stop the rest.
			XmlDbTable dataTable = masterListData.Tables["Data"];

			foreach (XmlDbRow row in dataTable.Rows)
			{
				AddNewRecipe(row, isStore);
			}
		}

		/// <summary>
		/// The recipe lists, the name lookup and the learnable count are cleared here.
		/// </summary>
		public static void Shutdown()
		{
			Recipes.Clear();
			Snacks.Clear();
			IntroRecipes.Clear();
			BakeSaleRecipes.Clear();
			NameToRecipeHash.Clear();
			NumLearnableRecipes = 0;
		}

		/// <summary>
		/// Returns the recipe's own spreadsheet named by Recipe_Class. If that is blank or
		/// unreadable, it returns a shared default spreadsheet, one for snacks and one for other
		/// food.
		/// </summary>
		private XmlDbData LoadThisRecipesData()
		{
			string recipeClass = this.mNonPersistableData.mRecipeClass;
			XmlDbData recipeSpreadsheet = null;
			if(!String.IsNullOrEmpty(recipeClass))
				recipeSpreadsheet = XmlDbData.ReadData(recipeClass);
			// A spreadsheet that loads without tables is treated the same as one that failed to
			// load.
			if(recipeSpreadsheet == null || recipeSpreadsheet.Tables == null)
			{
				if(this.IsSnack)
				{
					// Each default is read once and cached in a static field, so all recipes that
					// fall back share the same XmlDbData instance.
					if(mDefaultSnackSpreadsheet == null)
						mDefaultSnackSpreadsheet = XmlDbData.ReadData("SnackDefault");
					recipeSpreadsheet = mDefaultSnackSpreadsheet;
				}
				else
				{
					if(mDefaultRecipeSpreadsheet == null)
						mDefaultRecipeSpreadsheet = XmlDbData.ReadData("FoodDefault");
					recipeSpreadsheet = mDefaultRecipeSpreadsheet;
				}
			}

			return recipeSpreadsheet;
		}

		private static XmlDbData mDefaultRecipeSpreadsheet = null;
		private static XmlDbData mDefaultSnackSpreadsheet = null;

		/// <summary>
		/// Column names read from the first row of the FoodTray table; their hashed forms become
		/// the slot keys.
		/// </summary>
		public static readonly string[] kFoodTraySlotNames = new string[] {
			"Slot_0", "Slot_1", "Slot_2", "Slot_3",
			"Slot_4", "Slot_5", "Slot_6", "Slot_7",
			"Slot_8", "Slot_9", "Slot_10"
		};
		/// <summary>
		/// Returns null when the spreadsheet has no FoodTray table. Otherwise it maps each slot
		/// that has a non-empty cell in row 0 to that cell's text.
		/// </summary>
		private Dictionary<Slot, string> LoadFoodTrayArrangement(XmlDbData recipeSpreadsheet)
		{
			Dictionary<Slot, string> arrangement = null;
			if(!recipeSpreadsheet.Tables.ContainsKey("FoodTray"))
				return null;
			arrangement = new Dictionary<Slot, string>();
			XmlDbTable foodTrayTable = recipeSpreadsheet.Tables["FoodTray"];
			// Only the first row is used; any further rows are ignored.
			XmlDbRow row = foodTrayTable.Rows[0];
			foreach(string slotName in kFoodTraySlotNames)
			{
				// Empty cells are skipped, so the arrangement can hold fewer entries than there
				// are slot names.
				string recipeName = row.GetString(slotName);
				if(recipeName != string.Empty)
					arrangement.Add(Slots.Hash(slotName), recipeName);
			}

			return arrangement;
		}

		/// <summary>
		/// Every registered recipe, in load order. Snacks, IntroRecipes and BakeSaleRecipes are
		/// subsets of it, filled in AddNewRecipe.
		/// </summary>
		public static List<Recipe> Recipes = new List<Recipe>();

		/// <summary>
		/// CreateFinishedFood tests membership here to decide whether to build the fridge snack
		/// object instead of a plate or bowl.
		/// </summary>
		public static List<Recipe> Snacks = new List<Recipe>();
		public static List<Recipe> IntroRecipes = new List<Recipe>();
		public static List<Recipe> BakeSaleRecipes = new List<Recipe>();

		/// <summary>
		/// Converts the name in the data table to a recipe, e.g. Hot Cocoa => Recipe object with specified name.
		/// </summary>
		public static Dictionary<string, Recipe> NameToRecipeHash = new Dictionary<string, Recipe>();

		/// <summary>
		/// Incremented by the constructor for each learnable row and reset to 0 by Shutdown.
		/// </summary>
		public static int NumLearnableRecipes = 0;

		/// <summary>
		/// Reads prep steps in row order and stops at the first empty step, so rows after a blank
		/// one are never read. The method returns null when there is no CuttingBoard table.
		/// </summary>
		private List<CuttingBoardPrepStep> LoadCuttingBoardPrepSteps(XmlDbData recipeSpreadsheet)
		{
			List<CuttingBoardPrepStep> list = null;
			if(!recipeSpreadsheet.Tables.ContainsKey("CuttingBoard"))
				return null;
			list = new List<CuttingBoardPrepStep>();
			XmlDbTable cuttingBoardTable = recipeSpreadsheet.Tables["CuttingBoard"];
			foreach(XmlDbRow row in cuttingBoardTable.Rows)
			{
				CuttingBoardPrepStep prepStep = new CuttingBoardPrepStep(row);
				if(prepStep.IsEmptyStep())
					break;
				list.Add(prepStep);
			}

			return list;
		}

		/// <summary>
		/// Returns null when the spreadsheet lacks a CookingProcess table; DoesLotHaveRightTech
		/// then reads CookingProcessData, so it expects a non-null value.
		/// </summary>
		private CookingProcessData LoadCookingProcess(XmlDbData recipeSpreadsheet, RecipeModelAndMaterialSet modelsAndMaterials)
		{
			if(!recipeSpreadsheet.Tables.ContainsKey("CookingProcess"))
				return null;
			return new CookingProcessData(recipeSpreadsheet.Tables["CookingProcess"], modelsAndMaterials);
		}

		// On game start up, the Recipe objects are re-created and since we aren't persisting the un-persistable
		// data, this fills in the gaps. (Because the static recipe objects don't persist mNonPersistableData.
		// So anything that contains a reference to a recipe .. (e.g. food .. need this fix up.)
		public bool OnLoadFixup()
		{
			// Requires LoadRecipeData to have filled NameToRecipeHash first; otherwise every
			// lookup fails.
			if(NameToRecipeHash.TryGetValue(this.Key, out Recipe fixedUpData))
			{
				// Shares the same instance rather than copying it, so this recipe reads whatever
				// the registered recipe holds.
				this.mNonPersistableData = fixedUpData.mNonPersistableData;
				return true;
			}

			// The data is left unchanged here, so a recipe whose Key was not registered (for
			// example, from an uninstalled pack) keeps a null block.
			return false;
		}

		#endregion

		#region Random Recipes

		public static Recipe RandomRecipeOfSkillLevelRange(int skillLevelMin, int skillLevelMax)
		{
			return RandomRecipeOfSkillLevelRange(skillLevelMin, skillLevelMax, null);
		}

		/// <summary>
		/// Picks a random learnable recipe whose required level lies in the inclusive range. When a
		/// sim is given, it skips recipes that the sim's Cooking skill already knows.
		/// </summary>
		public static Recipe RandomRecipeOfSkillLevelRange(int skillLevelMin, int skillLevelMax, Sim sim)
		{
			// An inverted range returns null straight away instead of searching.
			if(skillLevelMin > skillLevelMax)
				return null;
			// A null sim, or a sim without the Cooking skill, leaves cookingSkill null, so no
			// known-recipe filtering happens.
			Cooking cookingSkill = (sim == null ? null : sim.SkillManager.GetElement(SkillNames.Cooking) as Cooking);
			List<Recipe> feasibleRecipes = new List<Recipe>();
			foreach(Recipe recipe in Recipes)
				if(recipe.CookingSkillLevelRequired >= skillLevelMin
				   && recipe.CookingSkillLevelRequired <= skillLevelMax
				   && recipe.Learnable)
				{
					// For example, with range 2 to 4 and a sim who knows one level-3 recipe, that
					// recipe is excluded but other level 2 to 4 learnable recipes remain.
					if(cookingSkill == null
					   || (cookingSkill != null && !cookingSkill.KnownRecipes.Contains(recipe.Key)))
						feasibleRecipes.Add(recipe);
				}

			// Null when nothing qualifies, so callers must handle a null recipe.
			if(feasibleRecipes.Count > 0)
				return RandomUtil.GetRandomObjectFromList(feasibleRecipes);
			else
				return null;
		}

		#region Learning and Knowing

		public bool Learn(Sim learner)
		{
			return Learn(learner, learner.SkillManager.GetSkill<Cooking>(SkillNames.Cooking));
		}

		/// <summary>
		/// Returns false for snacks, for unlearnable recipes, for a missing skill or for a level
		/// below the requirement. Otherwise it returns whatever Cooking.AddRecipe reports.
		/// </summary>
		public bool Learn(Sim learner, Cooking cookingSkill)
		{
			if(IsSnack || !Learnable)
				return false;

			if(cookingSkill == null || cookingSkill.SkillLevel < this.CookingSkillLevelRequired)
				return false;

			return cookingSkill.AddRecipe(this);
		}

		/// <summary>
		/// Only sims with the NaturalCook trait and a Cooking skill can learn this way; the chance
		/// falls as the recipe's level rises.
		/// </summary>
		public void LearnFromEating(Sim learner)
		{
			if(learner.TraitManager.HasElement(TraitNames.NaturalCook))
			{
				Cooking skill = learner.SkillManager.GetSkill<Cooking>(SkillNames.Cooking);
				// The chance is 1 minus the tuning value times the required level; for example, a
				// tuning value of 0.1 at level 3 gives 0.7, and at level 10 it gives 0.
				if(skill != null)
					if(RandomUtil.RandomChance01
					   (1.0f - TraitTuning.NaturalCookTraitChanceToLearnRecipe * this.CookingSkillLevelRequired))
						Learn(learner, skill);
			}
		}

		#endregion

		#region Availability.

		public bool IsAvailableFor(MealTime mealTime)
		{
			// Snacks, desserts and pet food ignore meal-time restrictions entirely.
			if(IsSnack || IsDessert || IsPetFood)
				return true;

			switch(mealTime)
			{
				case MealTime.DO_NOT_CHECK:
					return true;

				case MealTime.Breakfast:
					return AvailableForBreakfast;

				case MealTime.Brunch:
					return AvailableForBrunch;

				case MealTime.Lunch:
					return AvailableForLunch;

				case MealTime.Dinner:
					return AvailableForDinner;

				// Any MealTime value outside the five listed cases is rejected.
				default:
					return false;
			}
		}

		// This takes a flag to say if it is a group serving and
		// the grill can make group but NOT single servings.
		public CanMakeFoodTestResult DoesLotHaveRightTech
		(bool lotHasCounter, bool lotHasStove, bool lotHasMicrowave, bool lotHasGrill, MealQuantity quantity)
		{
			// The counter check runs first, so a lot missing a needed counter fails with
			// Fail_NeedCounter even if it has every appliance.
			if(this.CookingProcessData.UsesACounter && !lotHasCounter)
			{
				return CanMakeFoodTestResult.Fail_NeedCounter;
			}

			// Recipes that need no microwave, stove or grill skip this block and pass. When the
			// recipe lists several appliances, any one present is enough.
			if(this.CookingProcessData.UsesAMicrowave || this.CookingProcessData.UsesAStove || this.CookingProcessData.UsesAGrill)
			{
				bool techPass = false;
				if(this.CookingProcessData.UsesAMicrowave)
				{
					if(lotHasMicrowave)
					{
						techPass = true;
					}
				}

				if(this.CookingProcessData.UsesAStove)
				{
					if(lotHasStove)
					{
						techPass = true;
					}
				}

				// The grill is checked after the microwave and stove, so techPass may already be
				// true when a single serving reaches here.
				if(this.CookingProcessData.UsesAGrill)
				{
					if(lotHasGrill)
					{
						// For example, a recipe needing a stove or a grill, on a lot with only a
						// grill, passes for Group but returns Fail_CannotMakeGrillSingleServing
						// for Single. With a stove also present, Single passes.
						if(quantity != MealQuantity.Single)
						{
							// Grill can always make group servings.
							techPass = true;
						}
						else if(!techPass)
						{
							// Grill can only make single servings if nothing else works.
							return CanMakeFoodTestResult.Fail_CannotMakeGrillSingleServing;
						}
					}
				}

				// Reached when none of the required appliances is present, or when only a grill is
				// present and the quantity is not Single.
				if(techPass)
				{
					return CanMakeFoodTestResult.Pass;
				}
				else
				{
					return CanMakeFoodTestResult.Fail_NeedCookingTech;
				}
			}

			return CanMakeFoodTestResult.Pass;
		}

		#endregion

		#region Cost Calculations

		/// <summary>
		/// Removes the first item in the list that data accepts as itself or a child of itself, and
		/// records it in returnList when that list is not null.
		/// </summary>
		private bool RemoveIngredientFromList(List<Ingredient> list, IngredientData data, ref List<Ingredient> returnList)
		{
			foreach(Ingredient ingredient in list)
				if(data.IsIngredientMeOrAChildOfMe(ingredient, null))
				{
					// Returning right after Remove avoids continuing the foreach over a list that
					// was just modified, which would throw.
					list.Remove(ingredient);
					returnList?.Add(ingredient);
					return true;
				}
			return false;
		}

		/// <summary>
		/// Treats a shared fridge as empty when its household's home lot has no fridge object.
		/// Otherwise it defers to the inventory's own list.
		/// </summary>
		public static List<Ingredient> GetCookableIngredients(Inventory inventory)
		{
			if(inventory.Owner is SharedFridgeInventory fridgeInventory)
				if(fridgeInventory.OwnerHousehold != null && fridgeInventory.OwnerHousehold.LotHome != null
				   && fridgeInventory.OwnerHousehold.LotHome.CountObjects<IFridge>() == 0)
					return new List<Ingredient>();

			return inventory.GetCookableIngredients();
		}

		/// <summary>
		/// Returns 0 for sims that are not selectable or that have no household fridge inventory.
		/// Otherwise it prices the recipe against the sim's and the fridge's cookable ingredients.
		/// </summary>
		public int CalculateCost(Sim sim)
		{
			if(!sim.IsSelectable)
				return 0;

			if(sim.Household == null || sim.Household.SharedFridgeInventory == null ||
			   sim.Household.SharedFridgeInventory.Inventory == null)
				return 0;

			Inventory simInventory = sim.Inventory;
			Inventory fridgeInventory = sim.Household.SharedFridgeInventory.Inventory;

			return CalculateCost(GetCookableIngredients(simInventory),
				GetCookableIngredients(fridgeInventory));
		}

		public int CalculateCost(List<Ingredient> simIngredients, List<Ingredient> lotIngredients)
		{
			List<Ingredient> toRemoveFromSim = null, toRemoveFromFridge = null;
			List<IngredientData> remainingIngredients;
			return CalculateCost
			(simIngredients, lotIngredients, ref toRemoveFromSim, ref toRemoveFromFridge, out remainingIngredients);
		}

		/// <summary>
		/// Matches the recipe's ingredients against the sim's items first and then the lot's, and
		/// returns the store price of whatever is missing, marked up. It returns int.MinValue when
		/// a missing concrete ingredient cannot be bought.
		/// </summary>
		public int CalculateCost(List<Ingredient> simIngredients, List<Ingredient> lotIngredients,
		                         ref List<Ingredient> toRemoveFromSim, ref List<Ingredient> toRemoveFromFridge,
		                         out List<IngredientData> remainingIngredients)

		{
			// A null list gives cost 0 with remainingIngredients set to null, so callers reading
			// the remaining list must allow for that.
			if(simIngredients == null || lotIngredients == null)
			{
				remainingIngredients = null;
				return 0;
			}

			remainingIngredients = BuildIngredientList
				(simIngredients, lotIngredients, ref toRemoveFromSim, ref toRemoveFromFridge);

			int cost = 0;

			// The loop covers only ingredients left after matching; an empty remainder gives 0.
			foreach(IngredientData data in remainingIngredients)
			{
				if(!data.IsAbstract)
				{
					// If this ingredient cannot be bought, we're done.
					// No combination of ingredients will work.
					if(!data.CanBuyFromStore)
						return int.MinValue;
					cost += data.Price;
				}
				else
				{
					// An abstract ingredient costs the cheapest concrete ingredient of its type;
					// if there is none, it adds nothing to the cost.
					IngredientData cheapestOfType = IngredientData.GetCheapestIngredientOfAbstractType(data.Key, false);
					if(cheapestOfType != null)
						cost += cheapestOfType.Price;
				}
			}

			// Mark up the price a bit.
			return cost + (int)Math.Ceiling((double)(cost * kFridgeRestockingPriceMarkupPercentage / 100.0f));
		}

		/// <summary>
		/// Works on copies, so the caller's lists are unchanged; each found item is consumed once
		/// and goes to toRemoveFromSim or toRemoveFromFridge when those lists are not null. For
		/// example, a recipe needing Egg, Egg and Cheese, with one egg on the sim and one in the
		/// fridge, returns [Cheese].
		/// </summary>
		List<IngredientData> BuildIngredientList(List<Ingredient> simIngredients, List<Ingredient> lotIngredients, ref List<Ingredient> toRemoveFromSim, ref List<Ingredient> toRemoveFromFridge)
		{
			List<Ingredient> simIngs = new List<Ingredient>(simIngredients);
			List<Ingredient> lotIngs = new List<Ingredient>(lotIngredients);
			List<IngredientData> recipeIngredients = new List<IngredientData>(this.IngredientsAll);

			// The sim's items are tried before the lot's for each recipe ingredient, so the sim's
			// inventory is used up first.
			for(int i = 0; i < recipeIngredients.Count; ++i)
			{
				IngredientData ingredientData = recipeIngredients[i];
				if(RemoveIngredientFromList(simIngs, ingredientData, ref toRemoveFromSim)
				   || RemoveIngredientFromList(lotIngs, ingredientData, ref toRemoveFromFridge))
				{
					// Decrementing i after RemoveAt keeps the next element, which shifted into
					// slot i, from being skipped.
					recipeIngredients.RemoveAt(i);
					--i;
				}
			}

			return recipeIngredients;
		}
		#endregion

		/// <summary>
		/// A recipe without a make-test method can be made by any cook.
		/// </summary>
		public bool CanMake(Sim cook)
		{
			return (MakeTestDelegate == null) || MakeTestDelegate(cook);
		}

		#region Using Ingredients

		/// <summary>
		/// The loop count is fixed at 1, so one serving's ingredients are used whatever the
		/// quantity.
		/// </summary>
		public bool UseUpIngredientsFrom(Sim sim, ref List<Ingredient> chosenIngredients, MealQuantity quantity)
		{
			// Used only as the loop bound below; quantity does not change it.
			int numExtraServings = 1;

			for(int i = 0; i < numExtraServings; ++i)
				if(!UseUpIngredientsForOneServing(sim, ref chosenIngredients))
					return false;

			return true;
		}

		/// <summary>
		/// Removes matched ingredients from the sim and the fridge, creates the missing ones and
		/// charges for them. The caller's chosenIngredients must be non-null because ingredients
		/// are appended to it.
		/// </summary>
		bool UseUpIngredientsForOneServing(Sim sim, ref List<Ingredient> chosenIngredients)
		{
			if(sim.Household == null || sim.Household.SharedFridgeInventory == null)
				return false;

			Inventory fridgeInventory = sim.Household.SharedFridgeInventory.Inventory;
			Inventory simInventory = sim.Inventory;

			List<Ingredient> toRemoveFromFridge = new List<Ingredient>();
			List<Ingredient> toRemoveFromSim = new List<Ingredient>();
			List<IngredientData> remainingIngredients;

			// Fresh lists are passed in, so CalculateCost fills them with the exact items to take
			// out.
			int cost = CalculateCost
				(GetCookableIngredients(simInventory), GetCookableIngredients(fridgeInventory),
				 ref toRemoveFromSim, ref toRemoveFromFridge, out remainingIngredients);
			// The sentinel means a missing ingredient cannot be bought; returning here happens
			// before anything has been removed.
			if(cost == int.MinValue)
				return false;

			// Removal happens only after pricing succeeds, so a failed check leaves both
			// inventories untouched.
			foreach(Ingredient i in toRemoveFromSim)
				simInventory.RemoveByForce(i);
			foreach(Ingredient i in toRemoveFromFridge)
				fridgeInventory.RemoveByForce(i);

			// Sim items come before fridge items in the list handed back.
			chosenIngredients.AddRange(toRemoveFromSim);
			chosenIngredients.AddRange(toRemoveFromFridge);

			// At cost 0 nothing is bought and no one is charged.
			if(cost > 0)
			{
				foreach(IngredientData ingredientType in remainingIngredients)
				{
					IngredientData ingredientTypeToBuy = ingredientType;
					// Passing true here differs from the pricing call in CalculateCost, which
					// passes false.
					if(ingredientType.IsAbstract)
						ingredientTypeToBuy = IngredientData.GetCheapestIngredientOfAbstractType(ingredientType.Key, true);
					Ingredient ingredientToAdd = Ingredient.Create(ingredientTypeToBuy, kFridgeQualityOfIngredientsPurchased, false, false, PlayerDisclosure.Exposed);
					if(ingredientToAdd != null)
						chosenIngredients.Add(ingredientToAdd);
				}

				if(sim.Service is Butler) // if it's a butler, charge the household rather than the sim.
				{
					Household houseToCharge = sim.Household;
					// The current lot's household is charged in place of the butler's own when
					// that lot has one.
					if(sim.LotCurrent.Household != null)
						houseToCharge = sim.LotCurrent.Household;

					// The recipe is still made when funds are short; the cost is added to unpaid
					// bills and a notification is shown.
					if(cost > houseToCharge.FamilyFunds)
					{
						houseToCharge.UnpaidBills += cost;
						sim.ShowTNSIfSelectable
						(Localization.LocalizeString
							("Gameplay/Objects/CookingObjects/Food:NotEnoughMoneyUnpaidBills", sim, cost),
						 StyledNotification.NotificationStyle.kDebugAlert, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
					}
					else
					{
						houseToCharge.ModifyFamilyFunds(-cost);
						Tutorialette.TriggerLesson(Lessons.Groceries, sim);
					}
				}
				else if(cost > sim.FamilyFunds)
				{
					sim.UnpaidBills += cost;
					sim.ShowTNSIfSelectable
					(Localization.LocalizeString
						("Gameplay/Objects/CookingObjects/Food:NotEnoughMoneyUnpaidBills", sim, cost),
					 StyledNotification.NotificationStyle.kDebugAlert, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
				}
				else
				{
					sim.ModifyFunds(-cost);
					Tutorialette.TriggerLesson(Lessons.Groceries, sim);
				}
			}

			return true;
		}

		#endregion

		#region Creating Food

		/// <summary>
		/// Draws from Snacks after leaving out the keys "Juice" and "IceCream".
		/// </summary>
		public static IFoodContainer CreateRandomSnackAndPutInInventory(Sim sim)
		{
			List<Recipe> rnpcSnacks = new List<Recipe>();
			foreach(Recipe snack in Recipe.Snacks)
				if(snack.Key != "Juice" && snack.Key != "IceCream")
					rnpcSnacks.Add(snack);

			return CreateRandomFoodAndPutInInventory(sim, rnpcSnacks);
		}

		/// <summary>
		/// Filters by required level and group-serving support only, not by the skill's
		/// known-recipe list. defaultCookingSkill stands in for the level when the sim has no
		/// Cooking skill.
		/// </summary>
		public static List<Recipe> GetListOfKnownGroupMeals(Sim sim, int defaultCookingSkill)
		{
			Cooking cookingSkill = sim.SkillManager.GetSkill<Cooking>(SkillNames.Cooking);
			int cookingSkillLevel = defaultCookingSkill;
			// For example, a sim with Cooking level 4 gets every group-capable recipe up to level
			// 4.
			if(cookingSkill != null)
				cookingSkillLevel = cookingSkill.SkillLevel;

			List<Recipe> recipes = new List<Recipe>();

			foreach(Recipe recipe in Recipes)
				if(recipe.CanMakeGroupServing &&
				   recipe.CookingSkillLevelRequired <= cookingSkillLevel)
					recipes.Add(recipe);

			return recipes;
		}

		public static IFoodContainer CreateRandomGroupMealAndPutInInventory(Sim sim)
		{
			// A sim without the Cooking skill is treated as level 1.
			List<Recipe> recipes = GetListOfKnownGroupMeals(sim, 1);

			return CreateRandomFoodAndPutInInventory(sim, recipes, true);
		}

		/// <summary>
		/// Sims with the Cooking skill get a random known recipe; sims without it get a random
		/// snack.
		/// </summary>
		public static IFoodContainer CreateRandomFoodAndPutInInventory(Sim sim)
		{
			Cooking cookingSkill = sim.SkillManager.GetSkill<Cooking>(SkillNames.Cooking);
			if(cookingSkill != null)
			{
				List<Recipe> recipes = new List<Recipe>();
				foreach(Recipe r in Recipe.Recipes)
					if(cookingSkill.KnownRecipes.Contains(r.Key))
						recipes.Add(r);
				return CreateRandomFoodAndPutInInventory(sim, recipes);
			}
			else return CreateRandomFoodAndPutInInventory(sim, Snacks);
		}

		public static IFoodContainer CreateRandomFoodAndPutInInventory(Sim sim, List<Recipe> recipes)
		{
			return CreateRandomFoodAndPutInInventory(sim, recipes, false);
		}

		/// <summary>
		/// Creates the finished food out of the world at Neutral quality, with no preparer; it
		/// returns null when no recipe is picked.
		/// </summary>
		public static IFoodContainer CreateRandomFood(Sim sim, List<Recipe> recipes, bool bGroupMeal)
		{
			Recipe recipe = RandomUtil.GetRandomObjectFromList(recipes);
			if(recipe != null)
			{
				// A group request falls back to a single serving for recipes that cannot make a
				// group serving.
				bool makeFinalGroupMeal = bGroupMeal && recipe.CanMakeGroupServing;

				return recipe.CreateFinishedFood
				(makeFinalGroupMeal ? MealQuantity.Group : MealQuantity.Single, Quality.Neutral);
			}
			return null;
		}

		/// <summary>
		/// Creates the food and tries to place it in the sim's inventory; the food is returned
		/// whether or not TryToAdd succeeds.
		/// </summary>
		public static IFoodContainer CreateRandomFoodAndPutInInventory(Sim sim, List<Recipe> recipes, bool bGroupMeal)
		{
			IFoodContainer food = CreateRandomFood(sim, recipes, bGroupMeal);
			if(food != null)
			{
				sim.Inventory.TryToAdd(food);
			}
			return food;
		}

		#region Create the object from its spec

		public IFoodContainer CreateFinishedFood(MealQuantity quantity, Quality quality)
		{
			return CreateFinishedFood(quantity, quality, null);
		}

		public IFoodContainer CreateFinishedFood(MealQuantity quantity, Quality quality, bool forceVegetarian)
		{
			return CreateFinishedFood(quantity, quality, null, forceVegetarian);
		}
		
		/// <summary>
		/// Food points come from the recipe's level, with a floor of 5; for example, a table entry
		/// of 3 gives 5.
		/// </summary>
		public IFoodContainer CreateFinishedFood(MealQuantity quantity, Quality quality, Sim preparer)
		{
			// CookingSkillLevelRequired is used as an index into RecipeLevelFoodPoints, so it must
			// be within that array's bounds.
			return CreateFinishedFood
				(quantity, quality, preparer,
				 Math.Max(5, Cooking.RecipeLevelFoodPoints[CookingSkillLevelRequired]), false);
		}

		public IFoodContainer CreateFinishedFood(MealQuantity quantity, Quality quality, Sim preparer, bool forceVegetarian)
		{
			return CreateFinishedFood
				(quantity, quality, preparer,
				 Math.Max(5, Cooking.RecipeLevelFoodPoints[CookingSkillLevelRequired]), forceVegetarian);
		}

		public IFoodContainer CreateFinishedFood(MealQuantity quantity, Quality quality, Sim preparer, int foodPoints)
		{
			return CreateFinishedFood(quantity, quality, preparer, foodPoints, false);
		}

		/// <summary>
		/// Picks the container object from snack membership, quantity and container name. It
		/// creates it out of the world and then lets the container fill itself from this recipe.
		/// </summary>
		public IFoodContainer CreateFinishedFood(MealQuantity quantity, Quality quality, Sim preparer, int foodPoints, bool forceVegetarian)
		{
			IFoodContainer luckyWinner = null;

			// Snacks ignore quantity and build ObjectToCreateInFridge instead of a plate or bowl.
			if(!Recipe.Snacks.Contains(this))
			{
				if(quantity == MealQuantity.Single)
				{
					luckyWinner =
						GlobalFunctions.CreateObject
							(this.SingleServingContainer, Vector3.OutOfWorld, 0, Vector3.UnitZ) as IFoodContainer;
				}
				else if(quantity == MealQuantity.Group && this.SingleServingContainer == "PlateChild")
				{
					// PlateChild recipes keep their own model for a group serving but are created
					// with the PlateServing class.
					luckyWinner = GlobalFunctions.CreateObject
						(this.SingleServingContainer, Vector3.OutOfWorld, 0, Vector3.UnitZ,
						 "Sims3.Gameplay.Objects.CookingObjects.PlateServing", null) as IFoodContainer;
				}
				else if(quantity == MealQuantity.Group)
				{
					// Only this branch applies the preparer's absolving action; the PlateChild
					// group branch above does not.
					luckyWinner =
						GlobalFunctions.CreateObject
							(this.GroupServingContainer, Vector3.OutOfWorld, 0, Vector3.UnitZ) as IFoodContainer;

					// Skipped when no preparer is given, as in the random-food helpers.
					if(preparer != null)
						Punishment.ApplyAbsolvingActionToSim
							(preparer, Punishment.AbsolvingActionType.CookingGroupServingOfFood);
				}
			}
			else
			{
				// The model code version is passed so the snack object is found in the pack that
				// supplies its model.
				luckyWinner = GlobalFunctions.CreateObject
					(ObjectToCreateInFridge, this.ModelCodeVersion, Vector3.OutOfWorld, 0, Vector3.UnitZ) as IFoodContainer;
			}

			if(luckyWinner != null)
			{
				// Skipped when the object could not be created or is not an IFoodContainer, in
				// which case null is returned.
				luckyWinner.CreateFinishedFoodFromRecipe(this, quantity, quality, foodPoints, preparer, forceVegetarian);
			}

			return luckyWinner;
		}

		/// <summary>
		/// This is a super-cheap way to make a food on a silver-colored platter.
		/// It may not handle generic-recipe-food-on-specific-plate (if there is such a food)
		///     or trash cast or specific-recipe-food-on-plate-too-big (Turkey)
		/// </summary>
		public IFoodContainer CreateFinishedFoodOnSilverPlatterEP10(MealQuantity quantity, Quality quality, Sim preparer, int foodPoints, bool forceVegetarian)
		{
			IFoodContainer luckyWinner = null;

			if(!Recipe.Snacks.Contains(this))
			{
				// Every non-snack recipe gets the same platter object, whatever the quantity.
				luckyWinner = GlobalFunctions.CreateObjectOutOfWorld("platterServingSilver", ProductVersion.EP10) as IFoodContainer;
			}
			else
			{ // porting from the actual creator, makes as a snack if it is
				luckyWinner = GlobalFunctions.CreateObject
					(ObjectToCreateInFridge, this.ModelCodeVersion, Vector3.OutOfWorld, 0, Vector3.UnitZ) as IFoodContainer;
			}

			if(luckyWinner != null)
			{
				luckyWinner.CreateFinishedFoodFromRecipe(this, quantity, quality, foodPoints, preparer, forceVegetarian);
			}

			return luckyWinner;
		}

		#endregion

		/// <summary>
		/// Only recipes whose single container is "PlateChild" count as desserts here. Key
		/// substrings then choose the type, with "Chocolate" checked before "Vanilla".
		/// </summary>
		public DessertType GetDessertType()
		{
			DessertType type = DessertType.Undefined;

			// Every other container yields Undefined, which keeps the recipe out of
			// BakeSaleRecipes.
			if(this.SingleServingContainer == "PlateChild")
			{
				// For example, a key containing both words is classed as Chocolate.
				if(this.Key.Contains("Chocolate"))
					type = DessertType.Chocolate;
				else if(this.Key.Contains("Vanilla"))
					type = DessertType.Vanilla;
				else type = DessertType.Other;
			}

			return type;
		}

		// Diagnostics use ToString() to get names,
		// so this should really just be the full name.
		public override string ToString()
		{
			// Returns localized text, so it changes with the game's language.
			return GenericName;
		}

		#region Thumbnails

		// Always the single full thumbnails:
		public ThumbnailKey GetThumbnailKey(ThumbnailSize size)
		{
			return GetThumbnailKey(size, false);
		}

		// Always the single full thumbnails:
		public ThumbnailKey GetThumbnailKey(ThumbnailSize size, bool bIsBurnt)
		{
			ProductVersion version;
			String geomKey, materialKey, matState;
			// The single full serving model string is split into geometry, material, material
			// state and product version; only the geometry and version are used here.
			ParserFunctions.ParseModelGeoStateMaterialNames
				(ModelsAndMaterials.SingleServingFull, out geomKey, out materialKey, out matState, out version);
			// Fixed geometry and material states are used, switched to the burnt material state
			// when requested, rather than the parsed state.
			return new ThumbnailKey
				(UIUtils.GetModelResourceKey(geomKey, version), size, kRecipeThumbGeoState,
				 bIsBurnt ? kRecipeThumbMaterialStateBurnt : kRecipeThumbMaterialState);
		}

		// Always the single full thumbnails:
		public ThumbnailKey GetThumbnailKey()
		{
			ThumbnailSize size = ThumbnailSize.Medium;
			ProductVersion version;
			String geomKey, materialKey, matState;
			ParserFunctions.ParseModelGeoStateMaterialNames
				(ModelsAndMaterials.SingleServingFull, out geomKey, out materialKey, out matState, out version);
			// Unlike the overloads above, this one uses the parsed material state, hashed, and
			// uses 0 when the model string has none.
			return new ThumbnailKey
				(UIUtils.GetModelResourceKey(geomKey, version), size, kRecipeThumbGeoState,
				 matState == null ? 0 : ResourceUtils.HashString32(matState));
		}

		#endregion

		#endregion

		#endregion
	}
}
