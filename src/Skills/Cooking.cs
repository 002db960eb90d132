/*
 * Implements a sim's cooking skill. It tracks which recipes the sim knows, how often each recipe
 * was cooked, how many meals were made in total and the best-scoring meal, and turns these into
 * skill points, failure chances, predicted meal qualities and journal text. InitSkill, OnLoadFixup
 * and AddRecipe put recipe keys into KnownRecipes, and SimMadeRecipe updates the counters after
 * each meal. ParseSkillData fills static tables once: food points per recipe level and quality
 * thresholds. All instances share these tables, and GetQualityFromFoodPoints and the recipes tab
 * read them. Nested stat and opportunity classes keep a reference to the skill and read or write
 * its fields live, while ExportContent and ImportContent save the state, with the per-recipe
 * counts in a child stream of their own layout.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects;
namespace Sims3.Gameplay.Skills
{
	public class Cooking : Skill
	{
		private const string sLocalizationKey = "Gameplay/Skills/Cooking";
		/// <summary>
		/// Keys of the recipes the sim knows. AddRecipe checks for duplicates but InitSkill does
		/// not, and the list is saved as a string array.
		/// </summary>
		public List<string> KnownRecipes;
		/// <summary>
		/// Number of times each recipe key was cooked. It feeds the practice bonus and the
		/// journal's most-prepared stat, and InitSkill and every import recreate it.
		/// </summary>
		private Dictionary<string, int> mTimesCookedEachRecipe;
		private int mRecipesPrepared;
		/// <summary>
		/// One text parameter per skill level, read by ParseSkillData and carried through save and
		/// travel.
		/// </summary>
		private string[] mLevelParameters;
		/// <summary>
		/// GetSkillHash returns this same value as a literal. Each other hash constant likewise
		/// equals a literal key used in ExportContent and ImportContent, so a constant and its
		/// literal must change together.
		/// </summary>
		private const uint kHashCookingSkill = 4144961330u;
		private const uint kHashKnownRecipes = 4021861199u;
		private const uint kHashTimesCookedEachRecipe = 1363429163u;
		private const uint kHashLevelParameters = 2877628173u;
		private const uint kHashRecipesPrepared = 3489308297u;
		/// <summary>
		/// Base food points of a recipe, indexed by the recipe's required cooking level from 0 to
		/// 10 and filled from the Level_N_Points columns.
		/// </summary>
		public static int[] RecipeLevelFoodPoints = new int[11];
		private int mBestFoodPoints;
		private const uint kHashBestFoodPoints = 1234040066u;
		/// <summary>
		/// Maps each food-point threshold to a quality. GetQualityFromFoodPoints searches it for
		/// the smallest threshold above a score.
		/// </summary>
		public static Dictionary<int, Quality> FoodPointsToMealQualityMap = new Dictionary<int, Quality>();
		/// <summary>
		/// Buff strength per quality; it defaults to 0 when the skill data has no Buff_ column for
		/// that quality.
		/// </summary>
		public static Dictionary<Quality, int> MealQualityToBuffStrengthMap = new Dictionary<Quality, int>();
		/// <summary>
		/// Largest quality threshold seen while parsing; it starts at 0 and only grows.
		/// </summary>
		public static int MaxMeaningfulFoodPoints = 0;
		[Tunable]
		[TunableComment("The number of times a sim makes a recipe (while he has cooking skill) is tracked.  When the recipe is completed, it gets bonus food points equal to this bonus value * the number of times he's prepared the meal.  It's essentially an \"experience\" in the specific recipe.")]
		private static float kFoodPointBonusPerTimesCooked = 5f;
		public static float FoodPointBonusPerTimesCooked
		{
			get
			{
				return Cooking.kFoodPointBonusPerTimesCooked;
			}
		}
		/// <summary>
		/// Settings for one meal-buff tier; three static instances hold the good, great and amazing
		/// tiers.
		/// </summary>
		public class MealBuffTuning
		{
			[TunableComment("Strength of mood value to get this buff name")]
			public int kBuffThreshold = 20;
			[TunableComment("Duration of this buff")]
			public float kBuffDuration = 200f;
			[TunableComment("Localization key for buff name")]
			public string kBuffNameKey = "Gameplay/Excel/buffs/BuffList:GoodMeal";
			[TunableComment("Localization key for buff description")]
			public string kBuffDescriptionKey = "Gameplay/Excel/buffs/BuffList:GoodMealDescription";
		}
		[Tunable]
		private static Cooking.MealBuffTuning kGoodMealBuffTuning = new Cooking.MealBuffTuning();
		[Tunable]
		private static Cooking.MealBuffTuning kGreatMealBuffTuning = new Cooking.MealBuffTuning();
		[Tunable]
		private static Cooking.MealBuffTuning kAmazingMealBuffTuning = new Cooking.MealBuffTuning();
		public static Cooking.MealBuffTuning GoodMealBuffTuning
		{
			get
			{
				return Cooking.kGoodMealBuffTuning;
			}
		}
		public static Cooking.MealBuffTuning GreatMealBuffTuning
		{
			get
			{
				return Cooking.kGreatMealBuffTuning;
			}
		}
		public static Cooking.MealBuffTuning AmazingMealBuffTuning
		{
			get
			{
				return Cooking.kAmazingMealBuffTuning;
			}
		}
		/// <summary>
		/// One entry per skill level from 0 to 10, indexed directly by SkillLevel in
		/// CalculateChanceOfFailure.
		/// </summary>
		[Tunable]
		[TunableComment("The base chance of failure (from [0,100])for every cooking skill level. This will be modulated by the level of the recipe the sim is making.")]
		private static float[] kBaseChanceOfFailurePerSkillLevel = new float[]
		{
			33f,
			25f,
			20f,
			20f,
			18f,
			15f,
			12f,
			8f,
			6f,
			4f,
			2f
		};
		[Tunable]
		[TunableComment("Failure chance is calculated by: [baseFailureChance] - [levelDifference] * kSkillLevelDifferenceChanceMultiplier, where levelDifference is the difference in level of the sim's skill level and the level of the recipe.")]
		private static float kSkillLevelDifferenceChanceMultiplier = 1.1f;
		[Tunable]
		private static int kRecipesMadeForStarChef = 50;
		[Tunable]
		private static int kRecipesMadeForWorldClassChef = 100;
		/// <summary>
		/// New-flags of the three lifetime opportunities; the nested opportunity classes read and
		/// set them, and they are saved with the skill.
		/// </summary>
		private bool mStarChefIsNew = true;
		private bool mWorldClassChefIsNew = true;
		[Tunable]
		[TunableComment("Number of recipes needed for the Menu Maven achievement. Should be = to number of learnable recipes in base game.")]
		private static int kRecipesLearnedForMenuMaven = 28;
		private bool mMenuMavenIsNew = true;
		private const uint kHashStarChefIsNew = 1429840701u;
		private const uint kHashWorldClassChefIsNew = 3323510537u;
		private const uint kHashMenuMavenIsNew = 3851050081u;
		private const uint kHashBestRecipe = 1888567193u;
		/// <summary>
		/// Recipe that earned the most food points so far; it is saved by key and looked up again
		/// on import.
		/// </summary>
		private Recipe mBestRecipe;
		/// <summary>
		/// These journal lists are not saved; CreateSkillJournalInfo rebuilds them, and they stay
		/// null until it runs.
		/// </summary>
		[Persistable(false)]
		private List<ITrackedStat> mTrackedStats;
		[Persistable(false)]
		private List<ILifetimeOpportunity> mLifetimeOpportunities;
		/// <summary>
		/// Prefixes the cooking table, so "RecipesTabName" is looked up as
		/// "Gameplay/Skills/Cooking:RecipesTabName".
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Skills/Cooking:" + name, parameters);
		}
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Skills/Cooking:" + name, parameters);
		}
		public Cooking(SkillNames guid) : base(guid)
		{
		}
		private Cooking()
		{
		}
		/// <summary>
		/// KnownRecipes is cleared first because InitSkill appends the auto-learned keys without
		/// checking for ones already present.
		/// </summary>
		public override void ResetStats()
		{
			base.ResetStats();
			this.KnownRecipes.Clear();
			this.InitSkill();
		}
		public override void InitSkill()
		{
			base.InitSkill();
			// Runs before the recipe loop, so the level that loop compares against already
			// includes any boost from the child cooking skill.
			base.DoSkillBoostFromPreviousSkill(SkillNames.ChildCooking);
			foreach (Recipe current in Recipe.Recipes)
			{
				// Only recipes flagged to be learned on reaching their level are added here, and
				// they go straight into the list, so no learn events fire.
				if (current.CookingSkillLevelRequired <= this.SkillLevel && current.LearnWhenReachCorrectLevel)
				{
					this.KnownRecipes.Add(current.Key);
				}
			}
			// Replaces any earlier counts, so a reset also drops every practice bonus.
			this.mTimesCookedEachRecipe = new Dictionary<string, int>();
		}
		public override void OnSkillAddition(bool suppressTNS)
		{
			int num = 0;
			// When a carried-over boost applies, the cooking message is shown and suppressTNS is
			// set, so the base class shows no second notification.
			if (!suppressTNS && base.SkillBoostFromPreviousSkill(SkillNames.ChildCooking, out num))
			{
				string text = Cooking.LocalizeString(this.SkillOwner.IsFemale, "CookingSkillBoostMessage", new object[]
				{
					this.SkillOwner,
					this.SkillLevel
				});
				base.ShowTNSWindow(text);
				suppressTNS = true;
			}
			base.OnSkillAddition(suppressTNS);
		}
		public override Skill Clone(SimDescription owner)
		{
			Cooking cooking = base.Clone(owner) as Cooking;
			// Gives the copy its own empty recipe list.
			cooking.KnownRecipes = new List<string>();
			return cooking;
		}
		public override bool OnLoadFixup()
		{
			base.OnLoadFixup();
			foreach (Recipe current in Recipe.Recipes)
			{
				// Drops every recipe above the current level, however it was learned, then fills
				// gaps among auto-learned ones through AddRecipe, which also fires the learn
				// events.
				if (current.CookingSkillLevelRequired > this.SkillLevel)
				{
					this.KnownRecipes.Remove(current.Key);
				}
				else
				{
					if (current.LearnWhenReachCorrectLevel && !this.KnownRecipes.Contains(current.Key))
					{
						this.AddRecipe(current);
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Returns book data for the first recipe, in Recipe.Recipes order, that is not a snack,
		/// that the sim's level allows, that the sim does not know and that has a book entry.
		/// Returns null when no recipe qualifies.
		/// </summary>
		public BookRecipeData GetNextRecipeBook()
		{
			BookRecipeData result = null;
			foreach (Recipe current in Recipe.Recipes)
			{
				if (!current.IsSnack && current.CookingSkillLevelRequired <= this.SkillLevel)
				{
					if (!this.KnownRecipes.Contains(current.Key))
					{
						// TryGetValue sets result to null on a miss, so the check below skips
						// recipes that have no book.
						BookData.BookRecipeDataList.TryGetValue(current.Key, out result);
						if (result != null)
						{
							return result;
						}
					}
				}
			}
			return null;
		}
		public override void SkillLeveledUp()
		{
			base.SkillLeveledUp();
			foreach (Recipe current in Recipe.Recipes)
			{
				// The == test means each level-up teaches only recipes of exactly the new level;
				// InitSkill and OnLoadFixup cover the lower levels.
				if (current.LearnWhenReachCorrectLevel && current.CookingSkillLevelRequired == this.SkillLevel)
				{
					current.Learn(this.SkillOwner.CreatedSim, this);
				}
			}
		}
		protected override void SkillLevelUpText()
		{
			// LevelUpStrings is zero-based, so level 1 reads entry 0.
			string text = LevelUpStrings[this.SkillLevel - 1];
			if (text != null && text != string.Empty)
			{
				// A vegetarian sim gets the "_Vegetarian" variant of the key only when that
				// localized string exists.
				if (base.mSkillOwner.TraitManager.HasElement(TraitNames.Vegetarian) && Localization.HasLocalizationString(text + "_Vegetarian"))
				{
					text += "_Vegetarian";
				}
				string text2 = Localization.LocalizeString(base.mSkillOwner.IsFemale, "Gameplay/Skills/Skill:SkillLevelIncreasedDialogText", new object[]
				{
					base.mSkillOwner,
					this.Name,
					this.SkillLevel
				});
				// Combines the generic level-up line and the cooking-specific text in one
				// notification. Without cooking text the base class message is shown instead.
				base.ShowTNSWindow(text2 + "\n\n" + Localization.LocalizeString(base.mSkillOwner.IsFemale, text, new object[]
				{
					base.mSkillOwner
				}));
				return;
			}
			base.SkillLevelUpText();
		}
		public bool AddRecipe(Recipe recipeToLearn)
		{
			IngredientData ingredient = IngredientData.NameToDataMap["Tofu"];
			// The tofu event fires on every call, even for a recipe already known; the learned
			// event below fires only when the key is new.
			if (recipeToLearn.Ingredients.ContainsKey(ingredient))
			{
				EventTracker.SendEvent(new LearnRecipeEvent(EventTypeId.kLearnTofuRecipe, this.mSkillOwner.CreatedSim, recipeToLearn));
			}
			if (!this.KnownRecipes.Contains(recipeToLearn.Key))
			{
				this.KnownRecipes.Add(recipeToLearn.Key);
				this.TestForNewLifetimeOpp();
				EventTracker.SendEvent(new LearnRecipeEvent(EventTypeId.kLearnedRecipe, this.mSkillOwner.CreatedSim, recipeToLearn));
				// True only when the recipe was newly added.
				return true;
			}
			return false;
		}
		public void SimMadeRecipe(Recipe recipe, int pointsEarned, Quality quality, float skillMultiplier)
		{
			// The comparison is strictly greater, so on a tie the earlier recipe stays the best.
			if (pointsEarned > this.mBestFoodPoints)
			{
				this.mBestFoodPoints = pointsEarned;
				this.mBestRecipe = recipe;
			}
			// mTimesCookedEachRecipe must already exist; InitSkill and ImportTimesCookedEachRecipe
			// create it.
			if (!this.mTimesCookedEachRecipe.ContainsKey(recipe.Key))
			{
				this.mTimesCookedEachRecipe.Add(recipe.Key, 0);
			}
			int num = this.mTimesCookedEachRecipe[recipe.Key];
			num++;
			this.mTimesCookedEachRecipe[recipe.Key] = num;
			this.mRecipesPrepared++;
			// Skill gained is the recipe's chunk, scaled by the NaturalCook modifier when the sim
			// has that trait and then by skillMultiplier. A chunk of 10 with multiplier 2 and no
			// trait gives 20 points.
			float num2 = recipe.SkillChunk;
			if (this.SkillOwner.TraitManager.HasElement(TraitNames.NaturalCook))
			{
				num2 *= TraitTuning.NaturalCookTraitSkillPointModifier;
			}
			num2 *= skillMultiplier;
			this.AddPoints(num2);
			this.TestForNewLifetimeOpp();
		}
		public float GetFoodPointsFromRecipePractice(Recipe r)
		{
			int num;
			// A recipe never cooked leaves num at 0 and earns no bonus. One cooked 3 times at the
			// default bonus of 5 earns 15 points.
			this.mTimesCookedEachRecipe.TryGetValue(r.Key, out num);
			return (float)num * Cooking.FoodPointBonusPerTimesCooked;
		}
		/// <summary>
		/// Takes the base chance for the sim's level and subtracts the multiplier for each level
		/// the sim is above the recipe, never going below 0. With the default tunables, level 5
		/// (base 15) on a level-2 recipe gives 15 − 3 × 1.1 = 11.7. A recipe above the sim's level
		/// makes the difference negative and raises the chance.
		/// </summary>
		public float CalculateChanceOfFailure(Recipe recipe)
		{
			float num = Cooking.kBaseChanceOfFailurePerSkillLevel[this.SkillLevel];
			int num2 = this.SkillLevel - recipe.CookingSkillLevelRequired;
			float num3 = num - (float)num2 * Cooking.kSkillLevelDifferenceChanceMultiplier;
			return Math.Max(0f, num3);
		}
		/// <summary>
		/// Picks the quality of the smallest threshold strictly above points. With thresholds 30→A
		/// and 60→B, a score of 10 gives A, 45 gives B, and 60 or more matches neither and returns
		/// Perfect. Ambrosia is always Perfect.
		/// </summary>
		public static Quality GetQualityFromFoodPoints(Recipe recipe, int points)
		{
			Quality result = Quality.Perfect;
			if (recipe.Key != "Ambrosia")
			{
				int num = int.MaxValue;
				foreach (int current in Cooking.FoodPointsToMealQualityMap.Keys)
				{
					if (points < current && current < num)
					{
						num = current;
						result = Cooking.FoodPointsToMealQualityMap[current];
					}
				}
			}
			return result;
		}
		public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
		{
			// Outside the future world two loops start; in it only classSound1 is set and
			// classSound2 is left as it was passed in.
			if (!GameUtils.IsFutureWorld())
			{
				classSound1 = new ObjectSound(targetGuid, "rhole_school_artclass_loop");
				classSound1.StartLoop();
				classSound2 = new ObjectSound(targetGuid, "rhole_school_cook_class_oneshot");
				classSound2.StartLoop();
				return;
			}
			classSound1 = new ObjectSound(targetGuid, "rhole_school_cook_class_oneshot ");
			classSound1.StartLoop();
		}
		public int GetNumberRecipesMade()
		{
			return this.mRecipesPrepared;
		}
		public override bool ParseSkillData(XmlDbTable skillData)
		{
			// Returns false on an empty table and leaves the static tables untouched; only the
			// first row is read.
			if (skillData.Rows.Count <= 0)
			{
				return false;
			}
			XmlDbRow xmlDbRow = skillData.Rows[0];
			int num;
			// Reads Level_0_Points through Level_10_Points, one column per slot of the 11-entry
			// array.
			for (num = 0; num < Cooking.RecipeLevelFoodPoints.Length; num++)
			{
				Cooking.RecipeLevelFoodPoints[num] = xmlDbRow.GetInt("Level_" + num.ToString() + "_Points");
			}
			// Starts at 1, so the quality with value 0 gets no threshold, and ends at Perfect: the
			// loop index is used as the enum value, and Any and the alias Terrible are no qualities
			// of their own.
			for (int i = 1; i <= (int)Quality.Perfect; i++)
			{
				// The static maps are filled with Add, so thresholds must differ between
				// qualities, and this parse can run only once per session before Add meets keys
				// that are already present.
				int num2 = xmlDbRow.GetInt("PointsToGet_" + ((Quality)i).ToString());
				Cooking.MaxMeaningfulFoodPoints = Math.Max(Cooking.MaxMeaningfulFoodPoints, num2);
				Cooking.FoodPointsToMealQualityMap.Add(num2, (Quality)i);
				Cooking.MealQualityToBuffStrengthMap.Add((Quality)i, xmlDbRow.GetInt("Buff_" + ((Quality)i).ToString(), 0));
			}
			// Level text columns are one-based, Level1Text_Parameter up to the maximum level, and
			// each is stored at index level − 1.
			this.mLevelParameters = new string[this.MaxSkillLevel];
			for (int j = 0; j < this.MaxSkillLevel; j++)
			{
				this.mLevelParameters[j] = xmlDbRow.GetString("Level" + (j + 1) + "Text_Parameter");
			}
			return true;
		}
		/// <summary>
		/// The opportunity checks compare live counters to tunable thresholds with &gt;=. The
		/// defaults are 50 meals, 100 meals and 28 known recipes.
		/// </summary>
		public bool IsStarChef()
		{
			return this.mRecipesPrepared >= Cooking.kRecipesMadeForStarChef;
		}
		public bool IsWorldClassChef()
		{
			return this.mRecipesPrepared >= Cooking.kRecipesMadeForWorldClassChef;
		}
		public bool IsMenuMaven()
		{
			return this.KnownRecipes.Count >= Cooking.kRecipesLearnedForMenuMaven;
		}
		public override List<ITrackedStat> TrackedStats
		{
			get
			{
				return this.mTrackedStats;
			}
		}
		public override List<ILifetimeOpportunity> LifetimeOpportunities
		{
			get
			{
				return this.mLifetimeOpportunities;
			}
		}
		public override List<TabInfo> SecondaryTabs
		{
			get
			{
				// Builds one row per known key that still maps to a recipe and skips keys with no
				// recipe.
				List<RowInfo> list = new List<RowInfo>();
				foreach (string current in this.KnownRecipes)
				{
					Recipe recipe;
					Recipe.NameToRecipeHash.TryGetValue(current, out recipe);
					if (recipe != null)
					{
						List<ColumnInfo> list2 = new List<ColumnInfo>();
						list2.Add(new TextColumn(recipe.CookingSkillLevelRequired.ToString()));
						list2[0].SortValue = recipe.CookingSkillLevelRequired;
						ThumbnailKey thumbnailKey = recipe.GetThumbnailKey(ThumbnailSize.Large);
						string text = recipe.GenericName;
						if (this.SkillOwner != null && this.SkillOwner.TraitManager.HasElement(TraitNames.Vegetarian))
						{
							text = recipe.GenericVegetarianName;
						}
						list2.Add(new ThumbAndTextColumn(thumbnailKey, text));
						// The quality column predicts a result from the base points of the
						// recipe's level plus the practice bonus, for example level points plus 3
						// × 5 after three cookings.
						int num = Cooking.RecipeLevelFoodPoints[recipe.CookingSkillLevelRequired];
						num += (int)this.GetFoodPointsFromRecipePractice(recipe);
						Quality qualityFromFoodPoints = Cooking.GetQualityFromFoodPoints(recipe, num);
						list2.Add(new TextColumn(QualityHelper.GetQualityLocalizedString(qualityFromFoodPoints)));
						list2[2].SortValue = (int)qualityFromFoodPoints;
						// Ingredients are expanded by quantity into three slots, so a recipe's
						// quantities must sum to at most three. Fewer leaves the trailing slots
						// null.
						ThumbnailKey[] ingredientThumbs = new ThumbnailKey[3];
						string[] ingredientNames = new string[3];
						int num2 = 0;
						foreach (KeyValuePair<IngredientData, int> current2 in recipe.Ingredients)
						{
							for (int i = 0; i < current2.Value; i++)
							{
								ingredientThumbs[num2] = current2.Key.GetThumbnailKey();
								ingredientNames[num2] = current2.Key.Name;
								num2++;
							}
						}
						list2.Add(new ThreeThumbColumn(ingredientThumbs, ingredientNames));
						list.Add(new RowInfo(null, list2));
					}
				}
				return new List<TabInfo>
				{
					new TabInfo("coupon", LocalizeString("RecipesTabName", new object[0]), list)
				};
			}
		}
		/// <summary>
		/// Four headers in the same order as the columns each row gets in SecondaryTabs: level,
		/// recipe, quality and ingredients.
		/// </summary>
		public override List<HeaderInfo> HeaderInfo(int page)
		{
			return new List<HeaderInfo>
			{
				new HeaderInfo("Gameplay/Skills/Cooking:LevelName", "Gameplay/Skills/Cooking:LevelTooltip", 70),
				new HeaderInfo("Gameplay/Skills/Cooking:RecipeName", "Gameplay/Skills/Cooking:RecipeTooltip", 200),
				new HeaderInfo("Gameplay/Skills/Cooking:QualityName", "Gameplay/Skills/Cooking:QualityTooltip", 115),
				new HeaderInfo("Gameplay/Skills/Cooking:IngrediantsName", "Gameplay/Skills/Cooking:IngrediantsTooltip", 102)
			};
		}
		/// <summary>
		/// Must run before TrackedStats or LifetimeOpportunities is read, since both return these
		/// unsaved lists.
		/// </summary>
		public override void CreateSkillJournalInfo()
		{
			this.mTrackedStats = new List<ITrackedStat>();
			this.mTrackedStats.Add(new Cooking.FavoriteMeal(this));
			this.mTrackedStats.Add(new Cooking.MealMostPrepared(this));
			this.mTrackedStats.Add(new Cooking.HighestQualityMeal(this));
			this.mTrackedStats.Add(new Cooking.RecipesPrepared(this));
			this.mTrackedStats.Add(new Cooking.RecipesKnown(this));
			this.mLifetimeOpportunities = new List<ILifetimeOpportunity>();
			this.mLifetimeOpportunities.Add(new Cooking.StarChef(this));
			this.mLifetimeOpportunities.Add(new Cooking.WorldClassChef(this));
			this.mLifetimeOpportunities.Add(new Cooking.MenuMaven(this));
		}
		public override uint GetSkillHash()
		{
			return 4144961330u;
		}
		/// <summary>
		/// Each value is stored under a fixed key that ImportContent reads back. The best recipe is
		/// written, by key, only when one exists.
		/// </summary>
		public override bool ExportContent(IPropertyStreamWriter writer)
		{
			base.ExportContent(writer);
			this.ExportKnownRecepes(writer);
			this.ExportTimesCookedEachRecipe(writer);
			writer.WriteString(2877628173u, this.mLevelParameters);
			writer.WriteInt32(3489308297u, this.mRecipesPrepared);
			writer.WriteInt32(1234040066u, this.mBestFoodPoints);
			writer.WriteBool(1429840701u, this.mStarChefIsNew);
			writer.WriteBool(3323510537u, this.mWorldClassChefIsNew);
			writer.WriteBool(3851050081u, this.mMenuMavenIsNew);
			if (this.mBestRecipe != null)
			{
                writer.WriteString(1888567193u, this.mBestRecipe.Key);
			}
			return true;
		}
		public override bool ImportContent(IPropertyStreamReader reader)
		{
			base.ImportContent(reader);
			this.ImportKnownRecepes(reader);
			this.ImportTimesCookedEachRecipe(reader);
			reader.ReadString(2877628173u, out this.mLevelParameters);
			// Missing values default to 0 for the counters and to true for the new-flags.
			reader.ReadInt32(3489308297u, out this.mRecipesPrepared, 0);
			reader.ReadInt32(1234040066u, out this.mBestFoodPoints, 0);
			reader.ReadBool(1429840701u, out this.mStarChefIsNew, true);
			reader.ReadBool(3323510537u, out this.mWorldClassChefIsNew, true);
			reader.ReadBool(3851050081u, out this.mMenuMavenIsNew, true);
			string key;
			reader.ReadString(1888567193u, out key, string.Empty);
			// A key that matches no current recipe leaves mBestRecipe null.
			Recipe.NameToRecipeHash.TryGetValue(key, out this.mBestRecipe);
			return true;
		}
		private bool ExportTimesCookedEachRecipe(IPropertyStreamWriter writer)
		{
			// A null dictionary writes no child; the import side still produces a fresh empty
			// dictionary.
			if (this.mTimesCookedEachRecipe == null)
			{
				return true;
			}
			Cooking.CookingPropertyStreamWriter cookingPropertyStreamWriter = new Cooking.CookingPropertyStreamWriter();
			// The child must be adopted before Export writes into it and committed afterwards.
			writer.AdoptChild(1363429163u, cookingPropertyStreamWriter);
			bool num = cookingPropertyStreamWriter.Export(this.mTimesCookedEachRecipe);
			writer.CommitChild();
			return num;
		}
		/// <summary>
		/// Assigns the other skill's collections by reference, so afterwards both objects use the
		/// same KnownRecipes list and count dictionary.
		/// </summary>
		public override void MergeTravelData(Skill skill)
		{
			base.MergeTravelData(skill);
			Cooking cooking = skill as Cooking;
			this.KnownRecipes = cooking.KnownRecipes;
			this.mTimesCookedEachRecipe = cooking.mTimesCookedEachRecipe;
			this.mLevelParameters = cooking.mLevelParameters;
			this.mRecipesPrepared = cooking.mRecipesPrepared;
			this.mBestFoodPoints = cooking.mBestFoodPoints;
			this.mStarChefIsNew = cooking.mStarChefIsNew;
			this.mWorldClassChefIsNew = cooking.mWorldClassChefIsNew;
			this.mMenuMavenIsNew = cooking.mMenuMavenIsNew;
			this.mBestRecipe = cooking.mBestRecipe;
		}
		private bool ImportTimesCookedEachRecipe(IPropertyStreamReader reader)
		{
			// Import creates a new dictionary even when no child data is present, so the field is
			// non-null after this call.
			Cooking.CookingPropertyStreamReader cookingPropertyStreamReader = new Cooking.CookingPropertyStreamReader();
			reader.AdoptChild(1363429163u, cookingPropertyStreamReader);
			return cookingPropertyStreamReader.Import(out this.mTimesCookedEachRecipe);
		}
		private bool ExportKnownRecepes(IPropertyStreamWriter writer)
		{
			if (this.KnownRecipes == null)
			{
				return true;
			}
			// Copies the list into an array for the stream's string-array write.
			string[] array = new string[this.KnownRecipes.Count];
			int num = 0;
			foreach (string current in this.KnownRecipes)
			{
				array[num] = this.KnownRecipes[num];
				num++;
			}
			return writer.WriteString(4021861199u, array);
		}
		private bool ImportKnownRecepes(IPropertyStreamReader reader)
		{
			// Keys read from the stream are appended to the list and do not replace entries
			// already in it.
			if (this.KnownRecipes == null)
			{
				this.KnownRecipes = new List<string>();
			}
			string[] array;
			reader.ReadString(4021861199u, out array);
			string[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				string item = array2[i];
				this.KnownRecipes.Add(item);
			}
			return true;
		}
		/// <summary>
		/// Journal stat showing the owner's favorite food; it reads no cooking data.
		/// </summary>
		private class FavoriteMeal : ITrackedStat
		{
			private Cooking mSkill;
			public FavoriteMeal(Cooking skill)
			{
				this.mSkill = skill;
			}
			public string Description
			{
				get
				{
					return Cooking.LocalizeString("FavoriteMeal", new object[]
					{
						CASCharacter.GetFavoriteFood(this.mSkill.mSkillOwner.FavoriteFood)
					});
				}
			}
		}
		private class MealMostPrepared : ITrackedStat
		{
			private Cooking mSkill;
			public MealMostPrepared(Cooking skill)
			{
				this.mSkill = skill;
			}
			public string Description
			{
				get
				{
					string text = "";
					int num = 0;
					if (this.mSkill.mTimesCookedEachRecipe == null)
					{
						return Cooking.LocalizeString("MealMostPrepared", new object[]
						{
							Cooking.LocalizeString("NonePrepared", new object[0])
						});
					}
					// Keeps the first entry with the highest count in dictionary order, and a
					// count must exceed 0 to win.
					foreach (KeyValuePair<string, int> current in this.mSkill.mTimesCookedEachRecipe)
					{
						if (current.Value > num)
						{
							text = current.Key;
							num = current.Value;
						}
					}
					Recipe recipe;
					// Falls back to the NonePrepared text whenever this lookup finds no recipe.
					Recipe.NameToRecipeHash.TryGetValue(text, out recipe);
					if (recipe != null)
					{
						return Cooking.LocalizeString("MealMostPrepared", new object[]
						{
							recipe.GenericName
						});
					}
					return Cooking.LocalizeString("MealMostPrepared", new object[]
					{
						Cooking.LocalizeString("NonePrepared", new object[0])
					});
				}
			}
		}
		private class HighestQualityMeal : ITrackedStat
		{
			private Cooking mSkill;
			public HighestQualityMeal(Cooking skill)
			{
				this.mSkill = skill;
			}
			public string Description
			{
				get
				{
					// Null until a meal has been made or a saved best recipe was found on import.
					if (this.mSkill.mBestRecipe == null)
					{
						return Cooking.LocalizeString("HighestQualityMeal", new object[]
						{
							Cooking.LocalizeString("NonePrepared", new object[0])
						});
					}
					return Cooking.LocalizeString("HighestQualityMeal", new object[]
					{
						this.mSkill.mBestRecipe.GenericName
					});
				}
			}
		}
		private class RecipesPrepared : ITrackedStat
		{
			private Cooking mSkill;
			public RecipesPrepared(Cooking skill)
			{
				this.mSkill = skill;
			}
			public string Description
			{
				get
				{
					return Cooking.LocalizeString("RecipesPrepared", new object[]
					{
						this.mSkill.mRecipesPrepared
					});
				}
			}
		}
		private class RecipesKnown : ITrackedStat
		{
			private Cooking mSkill;
			public RecipesKnown(Cooking skill)
			{
				this.mSkill = skill;
			}
			public string Description
			{
				get
				{
					// Percent of learnable recipes known, counting only keys that still map to
					// recipes. The ratio is rounded to two decimals before scaling, so 14 of 28
					// gives 0.5, shown as 50.
					double num = 0.0;
					if (this.mSkill.KnownRecipes != null)
					{
						int num2 = 0;
						foreach (string current in this.mSkill.KnownRecipes)
						{
							if (Recipe.NameToRecipeHash.ContainsKey(current))
							{
								num2++;
							}
						}
						num = (double)num2 / (double)Recipe.NumLearnableRecipes;
						num = Math.Round(num, 2) * 100.0;
					}
					return Cooking.LocalizeString("RecipesKnown", new object[]
					{
						num
					});
				}
			}
		}
		/// <summary>
		/// Opportunity whose completion is computed live from the meal count. IsNew reads and
		/// writes the skill's saved flag, so a change persists with the skill.
		/// </summary>
		private class StarChef : ILifetimeOpportunity
		{
			private Cooking mSkill;
			public StarChef(Cooking skill)
			{
				this.mSkill = skill;
			}
			public string Title
			{
				get
				{
					return Cooking.LocalizeString("StarChefTitle", new object[0]);
				}
			}
			public string RewardDescription
			{
				get
				{
					return Cooking.LocalizeString("StarChefDescription", new object[]
					{
						Cooking.kRecipesMadeForStarChef
					});
				}
			}
			public string AchievedDescription
			{
				get
				{
					return Cooking.LocalizeString("StarChefAchieved", new object[]
					{
						this.mSkill.mSkillOwner
					});
				}
			}
			public bool Completed
			{
				get
				{
					return this.mSkill.IsStarChef();
				}
			}
			public bool IsNew
			{
				get
				{
					return this.mSkill.mStarChefIsNew;
				}
				set
				{
					this.mSkill.mStarChefIsNew = value;
				}
			}
		}
		/// <summary>
		/// Follows the StarChef pattern with the higher meal threshold.
		/// </summary>
		private class WorldClassChef : ILifetimeOpportunity
		{
			private Cooking mSkill;
			public WorldClassChef(Cooking skill)
			{
				this.mSkill = skill;
			}
			public string Title
			{
				get
				{
					return Cooking.LocalizeString("WorldClassChefTitle", new object[0]);
				}
			}
			public string RewardDescription
			{
				get
				{
					return Cooking.LocalizeString("WorldClassChefDescription", new object[]
					{
						Cooking.kRecipesMadeForWorldClassChef
					});
				}
			}
			public string AchievedDescription
			{
				get
				{
					return Cooking.LocalizeString("WorldClassChefAchieved", new object[]
					{
						this.mSkill.mSkillOwner
					});
				}
			}
			public bool Completed
			{
				get
				{
					return this.mSkill.IsWorldClassChef();
				}
			}
			public bool IsNew
			{
				get
				{
					return this.mSkill.mWorldClassChefIsNew;
				}
				set
				{
					this.mSkill.mWorldClassChefIsNew = value;
				}
			}
		}
		/// <summary>
		/// Follows the same pattern, but completion counts every key in KnownRecipes, unlike
		/// RecipesKnown, which skips keys with no recipe.
		/// </summary>
		private class MenuMaven : ILifetimeOpportunity
		{
			private Cooking mSkill;
			public MenuMaven(Cooking skill)
			{
				this.mSkill = skill;
			}
			public string Title
			{
				get
				{
					return Cooking.LocalizeString("MenuMavenTitle", new object[0]);
				}
			}
			public string RewardDescription
			{
				get
				{
					return Cooking.LocalizeString("MenuMavenDescription", new object[]
					{
						Cooking.kRecipesLearnedForMenuMaven
					});
				}
			}
			public string AchievedDescription
			{
				get
				{
					return Cooking.LocalizeString("MenuMavenAchieved", new object[]
					{
						this.mSkill.mSkillOwner,
						Cooking.kRecipesLearnedForMenuMaven
					});
				}
			}
			public bool Completed
			{
				get
				{
					return this.mSkill.IsMenuMaven();
				}
			}
			public bool IsNew
			{
				get
				{
					return this.mSkill.mMenuMavenIsNew;
				}
				set
				{
					this.mSkill.mMenuMavenIsNew = value;
				}
			}
		}
		/// <summary>
		/// Writes a leading 0, then the entry count, then each key and its count in turn;
		/// CookingPropertyStreamReader expects exactly this layout.
		/// </summary>
		private class CookingPropertyStreamWriter : PropertyStreamWriter
		{
			public bool Export(Dictionary<string, int> data)
			{
				if (data == null)
				{
					return true;
				}
				int value = 0;
				this.mStream.Write(value);
				int count = data.Count;
				this.mStream.Write(count);
				foreach (KeyValuePair<string, int> current in data)
				{
					this.mStream.Write(current.Key);
					this.mStream.Write(current.Value);
				}
				return true;
			}
		}
		private class CookingPropertyStreamReader : PropertyStreamReader
		{
			/// <summary>
			/// Returns false with an empty dictionary when no child stream was adopted or the
			/// leading value is positive. Repeated keys overwrite one another through the indexer.
			/// </summary>
			public bool Import(out Dictionary<string, int> data)
			{
				data = new Dictionary<string, int>();
				if (this.mStream == null)
				{
					return false;
				}
				int num = this.mStream.ReadInt32();
				if (num > 0)
				{
					return false;
				}
				int num2 = this.mStream.ReadInt32();
				for (int i = 0; i < num2; i++)
				{
					string key = this.mStream.ReadString();
					data[key] = this.mStream.ReadInt32();
				}
				return true;
			}
		}
	}
}
