/*
 * Event raised with the fixed id kCookedMeal. Its target is the dish produced, and it records the
 * recipe and the quality used.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Objects.FoodObjects;
    using System.Text;

    public class CookedMealEvent : Event
    {
        public Recipe RecipeUsed;
        public Quality Quality;

        protected CookedMealEvent()
        {
        }

        public CookedMealEvent(IActor actor, IDish targetDish, Quality quality, Recipe recipe)
            : base(EventTypeId.kCookedMeal, actor, targetDish)
        {
            this.Quality = quality;
            this.RecipeUsed = recipe;
        }

        /// <summary>
        /// After the base details, appends one tab-separated line with the recipe's generic name
        /// and the quality. A null builder adds nothing.
        /// </summary>
        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);
                builder.AppendLine(string.Format("Recipe: {0}\tQuality: {1}", this.RecipeUsed.GenericName, this.Quality.ToString()));
            }
        }

    }
}
