using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.CookingObjects
{
	/// <summary>
	/// A group serving of a finished recipe (the large bowl, Recipe.kServingBowlMedatorName, that
	/// Recipe.CreateFinishedFood makes for a group meal): carried, put down, and eaten from a serving
	/// at a time until it is empty.
	/// </summary>
	public class ServingContainerGroup : GameObject, IFoodContainer, ICarryable
	{
		[Tunable]
		[TunableComment("Servings a group meal holds")]
		public static int kServingsInGroup = 6;

		private Quality mQuality;

		private int mFoodPoints;

		private int mServingsLeft;

		public bool HasFood
		{
			get
			{
				return mServingsLeft > 0;
			}
		}

		public Quality FoodQuality
		{
			get
			{
				return mQuality;
			}
		}

		public float CarryRouteToObjectRadius
		{
			get
			{
				return 0.45f;
			}
		}

		public string CarryModelName
		{
			get
			{
				return "bowlLarge";
			}
		}

		public void CreateFinishedFoodFromRecipe(Recipe recipe, Recipe.MealQuantity quantity, Quality quality, int foodPoints, Sim preparer, bool forceVegetarian)
		{
			mQuality = quality;
			mFoodPoints = foodPoints;
			mServingsLeft = quantity == Recipe.MealQuantity.Group ? kServingsInGroup : 1;
		}

		public void PushEatInteraction(Sim sim)
		{
			PushEatHeldFoodInteraction(sim);
		}

		// The sim takes one serving and its hunger rises by the recipe's food points.
		public void PushEatHeldFoodInteraction(Sim sim)
		{
			if (IsEdible())
			{
				mServingsLeft--;
				sim.Motives.ChangeValue(CommodityKind.Hunger, mFoodPoints);
			}
		}

		public bool IsEdible()
		{
			return HasFood;
		}

		public int GetNumServingsLeft()
		{
			return mServingsLeft;
		}
	}
}
