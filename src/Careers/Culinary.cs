/*
 * Runs a culinary career: tunable discount settings, a work tone that trains the cooking skill,
 * and an end-of-day event that gives the Sim a finished dish. The tone starts skill gain when it
 * begins and stops it when it ends. At each end of day, the event scores every eligible recipe by
 * how close its required cooking level is to the Sim's level. It then draws one recipe at random
 * by those scores and cooks it at a random quality, sized for the Sim's household. The dish goes
 * into the Sim's inventory and a notification is shown.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Careers
{
    public class Culinary : Career
    {
        private const string sLocalizationKey = "Gameplay/Careers/Culinary";
        private static string LocalizeString(string name, params object[] parameters)
        {
            // The key prefix and the entry name are joined with a colon to form the full
            // localization key.
            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Careers/Culinary:" + name, parameters);
        }

        public Culinary()
        {
        }

        public Culinary(Sims3.Gameplay.Utilities.XmlDbRow myRow, Sims3.Gameplay.Utilities.XmlDbTable levelTable, Sims3.Gameplay.Utilities.XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {
        }

        /// <summary>
        /// Nothing is written, so this career stores no extra state of its own.
        /// </summary>
        protected override bool ExportContent(Sims3.SimIFace.IPropertyStreamWriter writer)
        {
            return true;
        }

        /// <summary>
        /// Nothing is read, which matches the export writing nothing.
        /// </summary>
        protected override bool ImportContent(Sims3.SimIFace.IPropertyStreamReader reader)
        {
            return true;
        }

        /// <summary>
        /// Tunable defaults here can be overridden by the game's tuning data.
        /// </summary>
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Level at which you get a discount at your restaurant.")]
        public static int kLevelToGetDiscountAtWork = 7;
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Level at which you get a discount at all restaurants.")]
        public static int kLevelToGetDiscountAtAllRestaurants = 10;
        [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Discount for Sous Chefs and Chefs de Cuisine.")]
        public static float kChefDiscount = 0.50f;

        public class PracticeCookingTone : CareerTone
        {
            [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("The rate of skill gain (per minute) that " +
                 "the sim gains cooking still when using the Practice Cooking Tone. " +
                 "Should be > 0.")]
            private static float kSkillGainRate = 1.0f;

            /// <summary>
            /// The tone is offered only while the cooking skill is visible to the player, and no
            /// failure reason is ever given.
            /// </summary>
            public override bool Test(Sims3.Gameplay.Interactions.InteractionInstance inst, out Sims3.UI.Hud.StringDelegate reason)
            {
                reason = null;
                return Career.OwnerDescription.SkillManager.IsPlayerVisible(Sims3.Gameplay.Skills.SkillNames.Cooking);
            }

            /// <summary>
            /// Skill gain runs at kSkillGainRate from here until EndCareerTone stops it, so the two
            /// calls must stay paired.
            /// </summary>
            protected override void BeginCareerTone(InteractionInstance interactionInstance)
            {
                base.Career.OwnerDescription.SkillManager.StartSkillGain(Sims3.Gameplay.Skills.SkillNames.Cooking, kSkillGainRate);
            }

            /// <summary>
            /// Does nothing each tick, because gain is handled entirely by the start and stop
            /// calls.
            /// </summary>
            public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
            {
            }

            protected override void EndCareerTone(InteractionInstance interactionInstance)
            {
                base.Career.OwnerDescription.SkillManager.StopSkillGain(Sims3.Gameplay.Skills.SkillNames.Cooking);
            }

            public class Definition : CareerToneDefinition
            {
                public Definition(string toneName)
                    : base(toneName)
                {
                }

                /// <summary>
                /// Lets the tone definition build a new PracticeCookingTone instance each time one
                /// is needed.
                /// </summary>
                protected override CareerTone CreateToneOverride()
                {
                    return new Sims3.Gameplay.Careers.Culinary.PracticeCookingTone();
                }
            }
        }
        private class EventGetFood : Career.EventEndOfDay
        {
            private const string sLocalizationKey = "Gameplay/Careers/Culinary/EventGetFood";
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, "Gameplay/Careers/Culinary/EventGetFood:" + name, parameters);
            }

            public EventGetFood(XmlDbRow row, Dictionary<string, System.Collections.Generic.Dictionary<int, CareerLevel>> careerLevels,
                string careerName)
                : base(row, careerLevels, Career.Event.DisplayTypes.TNS)
            {
            }

            private EventGetFood() { }

            /// <summary>
            /// The weight is max(0, 1 + kLevelSimilarityWeightMax - |skill - required|). For a Sim
            /// at skill 4 and a recipe needing 7, that is 1 + 10 - 3 = 8. A recipe 12 levels away
            /// gives 1 + 10 - 12 = -1, which is clamped to 0.
            /// </summary>
            private float CalculateRecipeWeight(Sims3.Gameplay.Objects.FoodObjects.Recipe recipe, int simSkillLevel)
            {
                float weight = 1.0f;

                float levelDelta = System.Math.Abs(simSkillLevel - recipe.CookingSkillLevelRequired);
                return System.Math.Max(0, weight + (kLevelSimilarityWeightMax - levelDelta));
            }

            [Sims3.SimIFace.Tunable, Sims3.SimIFace.TunableComment("Max extra weight a recipe will get if it is close to the sim's " +
                 "cooking skill level.")]
            private static float kLevelSimilarityWeightMax = 10.0f;

            /// <summary>
            /// Determine <see cref="Recipe.MealQuantity"/> based on Sim's household.
            /// </summary>
            /// <param name="sim">The Sim, whose household will be examined.</param>
            /// <returns>Group for a household of two or more Sims, otherwise Single.</returns>
            private Sims3.Gameplay.Objects.FoodObjects.Recipe.MealQuantity GetFoodServingSize(Sim sim)
            {
                // A Sim with no household is treated as eating alone.
                if (sim.Household == null)
                {
                    return Recipe.MealQuantity.Single;
                }

                // A household of one also gets a single serving.
                if (sim.Household.Sims.Count < 2)
                {
                    return Recipe.MealQuantity.Single;
                }

                return Recipe.MealQuantity.Group;
            }

            public override void RunEvent(Career c)
            {
                List<WeightedRecipe> recipesWeighted = new List<WeightedRecipe>();
                Cooking cooking = c.OwnerDescription.SkillManager.GetSkill<Cooking>(
                    Sims3.Gameplay.Skills.SkillNames.Cooking);

                // A Sim who has not yet got the cooking skill is scored as level 0.
                int cookingLevel = (cooking != null) ? cooking.SkillLevel : 0;
                foreach (Recipe recipe in Recipe.Recipes)
                {
                    // Ambrosia, recipes that cannot be learned, snacks and pet food are never
                    // handed out by this event.
                    if (recipe.Key == "Ambrosia")
                        continue;
                    if (!recipe.Learnable)
                        continue;
                    if (recipe.IsSnack)
                        continue;
                    if (recipe.IsPetFood)
                        continue;
                    recipesWeighted.Add(new WeightedRecipe(recipe, CalculateRecipeWeight(recipe,
                        cookingLevel)));
                }

                WeightedRecipe[] recipeChoices = recipesWeighted.ToArray();

                // Picks one entry with odds proportional to its weight; the cast is needed because
                // the helper returns the generic weighted type.
                WeightedRecipe winningRecipe = (WeightedRecipe)RandomUtil.GetWeightedRandomObjectFromList(recipeChoices);

                Sims3.Gameplay.Objects.FoodObjects.Recipe winner = winningRecipe.Recipe;

                // Quality is chosen at random between Nice and Perfect.
                int quality = RandomUtil.GetInt((int)Quality.Nice, (int)Quality.Perfect);

                // The dish is created before the inventory check below.
                Sims3.Gameplay.Objects.FoodObjects.IFoodContainer food = winner.CreateFinishedFood(
                    GetFoodServingSize(c.OwnerDescription.CreatedSim), (Quality)quality);

                // With no inventory, the event ends here with no item added and no notification
                // shown.
                if (c.OwnerDescription.CreatedSim.Inventory == null)
                    return;

                c.OwnerDescription.CreatedSim.Inventory.TryToAdd(food);
                // The message uses the gendered localized "GotFood" text, names the recipe, and is
                // tied to the Sim's object.
                Display(LocalizeString(c.OwnerDescription.IsFemale, "GotFood",
                    new object[] { winner.GenericName }), c.OwnerDescription.CreatedSim.ObjectId, c);
            }

            /// <summary>
            /// Pairs a recipe with its precomputed weight so the weighted random helper can choose
            /// among recipes.
            /// </summary>
            internal class WeightedRecipe : IWeightable
            {
                private Sims3.Gameplay.Objects.FoodObjects.Recipe mRecipe;
                private float mWeight;

                public WeightedRecipe(Sims3.Gameplay.Objects.FoodObjects.Recipe recipe, float weight)
                {
                    mRecipe = recipe;
                    mWeight = weight;
                }

                public float Weight { get { return mWeight; } }

                public Sims3.Gameplay.Objects.FoodObjects.Recipe Recipe
                {
                    get
                    {
                        return mRecipe;
                    }
                }
            }
        }
    }
}
