/*
 * Defines the food value sets (cooking steps and targets, ingredient names), a recipe test
 * delegate, and interfaces for objects that hold finished food, prepare food, act as a fridge or
 * spoil. The interfaces only declare members; each implementing object decides how food is
 * created, eaten, chilled or spoiled. IFridge exposes a float spoilage multiplier, and ISpoilable
 * takes float fridge multipliers when its spoilage time is updated.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	/// <summary>
	/// Steps 0 to 11 name individual actions. Done at 12 and None at 13 come after every real step,
	/// so any value below 12 is a real step.
	/// </summary>
	public enum CookingStep : int
	{
		PrepOnCuttingBoard = 0,
		PutInFryingPan = 1,
		PutInPot = 2,
		PutInFoodTray = 3,
		StirInBowl = 4,
		PutOnPlateServing = 5,
		PutInBakingTray = 6,
		CookOnStove = 7,
		CookOnStoveWithChanceOfOven = 8,
		CookInOven = 9,
		CookOnGrill = 10,
		Microwave = 11,
		Done = 12,
		None = 13,
	}

	/// <summary>
	/// Values start at 0 and run without gaps to 3, so they can index a four-entry table.
	/// </summary>
	public enum CookingTarget : int
	{
		kFridgeType = 0,
		kMicrowaveType = 1,
		kStoveType = 2,
		kGrillType = 3,
	}

	[Persistable()]
	public interface IFoodContainer : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The caller supplies the whole meal description in one call: recipe, quantity, Quality,
		/// food points, the preparing sim and a flag that forces a vegetarian result.
		/// </summary>
		void CreateFinishedFoodFromRecipe(Recipe recipe, Recipe.MealQuantity quantity, Quality quality, int foodPoints, Sim preparer, bool forceVegetarian);

		// Properties
		bool HasFood { get; }

		Quality FoodQuality { get; }

		// Methods
		void PushEatInteraction(Sim sim);
		void PushEatHeldFoodInteraction(Sim sim);
		bool IsEdible();
		int GetNumServingsLeft();
	}

	[Persistable()]
	public interface IFoodPrepObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		InteractionInstance CreatePrepareFoodInteraction(Sim sim, string recipeKey, bool bAutonomous, Recipe.MealQuantity quantity, Recipe.MealDestination destination);
		/// <summary>
		/// This overload adds simToCookFor alongside the cooking sim. The first overload takes only
		/// the cooking sim.
		/// </summary>
		InteractionInstance CreatePrepareFoodInteraction(Sim sim, Sim simToCookFor, string recipeKey, bool bAutonomous, Recipe.MealQuantity quantity, Recipe.MealDestination destination);
	}

	public interface IFridge : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{

		// Properties
		float SpoilageMultiplier { get; }


		// Methods
		void StartFridgeFrontStinkVFX();
		void StopFridgeFrontStinkVFX();
		InteractionDefinition GetRandomSnackInteractionDefinition();
		InteractionDefinition GetCookRecipeInteraction(Sims3.SimIFace.CAS.FavoriteFoodType food);
		/// <summary>
		/// GetCookRecipeInteraction takes only a favorite food type. This method instead takes the
		/// lot, the chef, the target sim and an autonomy flag, so the returned definition may
		/// depend on each of them.
		/// </summary>
		InteractionDefinition GetCookRandomRecipeInteraction(Sims3.Gameplay.Core.Lot lotToCookOn, Sim chef, Sim simToCookFor, bool isAutonomous);
	}

	[Persistable()]
	public interface ISpoilable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{

		// Properties
		bool IsSpoiled { get; }


		// Methods

		void StartSpoiledVFX();
		void StopSpoiledVFX();
		/// <summary>
		/// UpdateSpoilageTime takes whether the item is in a fridge and that fridge's multiplier.
		/// UpdateSpoilageTimeFromFridge takes the old and new multipliers, so a change of
		/// multiplier can be passed to an item as a before-and-after pair.
		/// </summary>
		void UpdateSpoilageTime(bool bInFridge, float fridgeMultiplier);
		void UpdateSpoilageTimeFromFridge(float previousSpoilageMultiplier, float newSpoilageMultiplier);
		void ForceSpoil();
		void Unspoil();
	}

	/// <summary>
	/// Values run from 0 to 91 with no gaps, 92 names in all, so the enum can index an array of 92
	/// entries. A new name must take 92 to keep that true.
	/// </summary>
	public enum IngredientName : int
	{
		Cereal = 0,
		BreadAndJam = 1,
		MicrowaveMeal = 2,
		CannedSoup = 3,
		IceCream = 4,
		Juice = 5,
		TestPetFood1 = 6,
		TestPetFood2 = 7,
		MacAndCheese = 8,
		AutumnSalad = 9,
		BellagianWaffles = 10,
		PeanutButterAndJelly = 11,
		Pancakes = 12,
		Ratatouille = 13,
		HotDog = 14,
		TofuDog = 15,
		GrilledCheese = 16,
		GoopyCarbonara = 17,
		FishAndChips = 18,
		VegetarianFishAndChips = 19,
		Cookies = 20,
		Spaghetti = 21,
		SpaghettiWithVeggiSauce = 22,
		RollSushi = 23,
		VeggiRolls = 24,
		FruitParfait = 25,
		Cheesesteak = 26,
		CheeseTofuSteak = 27,
		StewSurprise = 28,
		Hamburger = 29,
		Veggieburger = 30,
		Cobbler = 31,
		KeyLimePie = 32,
		EggsMachiavellian = 33,
		TriTipSteak = 34,
		TriTipTofuSteak = 35,
		GrilledSalmon = 36,
		VegetarianGrilledSalmon = 37,
		FrenchToast = 38,
		DimSum = 39,
		StuffedTurkey = 40,
		StuffedTursoykey = 41,
		BakedAngelFoodCake = 42,
		LobsterThermador = 43,
		VegetarianLobesterThermador = 44,
		Cake_Slice = 45,
		Wedding_Cake_Slice = 46,
		Ambrosia = 47,
		Muffin = 48,
		MuffinVanilla = 49,
		MuffinBlueberry = 50,
		Pie = 51,
		Cake = 52,
		Wedding_Cake = 53,
		CakeChocolate = 54,
		CakeVanilla = 55,
		CookieChocolate = 56,
		CookieSugar = 57,
		CupcakeChocolate = 58,
		CupcakeVanilla = 59,
		BrownieChocolate = 60,
		BrownieCaramel = 61,
		Crepe = 62,
		EggRolls = 63,
		Falafel = 64,
		FrogsLegs = 65,
		VegetarianFrogsLegs = 66,
		Shawarma = 67,
		VegetarianShawarma = 68,
		StirFry = 69,
		CheesePlate = 70,
		Bouillabaisse = 71,
		VegetarianBouillabaisse = 72,
		VampireFood = 73,
		VampireJuice = 74,
		HotWings = 75,
		Nachos = 76,
		OlivePlatter = 77,
		OnionRings = 78,
		ShrimpCocktail = 79,
		Burrito = 80,
		Taco = 81,
		BloodFruitChowder = 82,
		ClamChowder = 83,
		IceCreamCone = 84,
		RainbowPop = 85,
		FreezerBunnyPop = 86,
		FudgePop = 87,
		MushroomOmelette = 88,
		PorciniRisotto = 89,
		PotatoAndTruffleTorte = 90,
		Kelp = 91,
	}

	/// <summary>
	/// Takes the sim to test and returns the result of the test as a bool.
	/// </summary>
	public delegate bool RecipeMakeTestDelegate(Sim s);
}
