/*
 * Represents a readable book whose data names a recipe, and finishing it for the first time
 * teaches that recipe to the reader. OnLoad rebinds Data from the shared recipe-book table by
 * mBookId. The static factories create the object out of the world and initialize it from a
 * BookRecipeData. TestReadBook gates reading on the reader's cooking skill, and Copy and
 * FirstTimeFinished act only when Data is a BookRecipeData.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Objects
{
    public class BookRecipe : Book
	{

		public BookRecipe()
		{
		}

        public override void OnLoad()
        {
            // Set data from loaded mBookId
            BookRecipeData data;
            // Data is looked up by mBookId before base.OnLoad runs; when the id is not in the
            // table, Data keeps the value it already had.
            if (BookData.BookRecipeDataList.TryGetValue(mBookId, out data))
            {
			    Data = data;
            }
            base.OnLoad();
        }

        public static BookRecipe CreateOutOfWorld(BookRecipeData data)
        {
            BookRecipe book = GlobalFunctions.CreateObjectOutOfWorld("BookRecipe") as BookRecipe;
            book.InitBookCommon(data);
            return book;
        }

        public static ObjectGuid CreateOutOfWorldID(BookRecipeData data, ref Simulator.ObjectInitParameters initData)
        {
            IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld("BookRecipe", null, initData);
            if (obj == null)
            {
                return ObjectGuid.InvalidObjectGuid;
            }
            return obj.ObjectId;
        }

        public static void ProcessCallback(BookRecipeData data, BookRecipe book)
        {
		    book.InitBookCommon(data);
            // Initializes the book from data and then takes it out of the world, so the object is
            // configured but not placed.
            book.RemoveFromWorld();
        }

		public override IGameObject Copy(bool movingOut)
		{
			BookRecipe copy = null;
			BookRecipeData data = Data as BookRecipeData;
			if (data != null)
			{
				copy = BookRecipe.CreateOutOfWorld(data);
			}
			// Returns null when Data is not a BookRecipeData, so a book without recipe data yields
			// no copy.
			return copy;
		}

		public override void FirstTimeFinished(Sim actor)
		{
			BookRecipeData data = Data as BookRecipeData;
			if (data != null)
			{
				Recipe r;
				if (Recipe.NameToRecipeHash.TryGetValue(data.Recipe, out r) &&
					r.Learn(actor))
				{
					BookDialog(Localization.LocalizeString("Gameplay/Objects/BookRecipe:LearnedRecipeText", new object[] { actor, actor.HasTrait(TraitNames.Vegetarian) ? r.GenericVegetarianName : r.GenericName }), actor);
				}
				// Marks the book for one-shot deletion whenever recipe data is present, even when
				// the recipe name is unknown or Learn returned false.
				mOneShotDelete = true;
			}
		}

		public override bool TestReadBook(Sim Actor, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Recipe books never pass an autonomous test; only a directed read can succeed.
			if (isAutonomous)
			{
				return false;
			}
			BookRecipeData data = Data as BookRecipeData;
			if (data == null)
			{
				return false;
			}
			if (!Recipe.NameToRecipeHash.ContainsKey(data.Recipe))
			{
				return false;
			}
			Recipe r = Recipe.NameToRecipeHash[data.Recipe];
			Cooking cooking = Actor.SkillManager.GetSkill<Cooking>(SkillNames.Cooking);
			// The checks run in this order: no cooking skill, recipe already known, then skill
			// level below the recipe's requirement. Each of these failures sets its own greyed-out
			// tooltip, while missing data or an unknown recipe name fail without one.
			if (cooking != null)
			{
				if (cooking.KnownRecipes.Contains(r.Key))
				{
					greyedOutTooltipCallback = delegate
					{
						return Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookRecipe:RecipeAlreadyKnown", new object[] { Actor });
					};
					return false;
				}
				else if (cooking.SkillLevel < r.CookingSkillLevelRequired)
				{
					greyedOutTooltipCallback = delegate
					{
						return Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookRecipe:CookingSkillLow", new object[] { Actor });
					};
					return false;
				}
				return true;
			}
			else
			{
				greyedOutTooltipCallback = delegate
				{
					return Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookRecipe:NoCookingSkill", new object[] { Actor });
				};
				return false;
			}
		}
	}
}
