/*
 * An alchemy recipe book whose data record names the alchemy recipe a Sim learns the first time
 * they finish reading it. There are two ways to create a book out of world. CreateOutOfWorld makes
 * the object and binds its data at once through InitBookCommon. CreateOutOfWorldID only makes the
 * object, and ProcessCallback later binds the data and takes the book out of the world. On load,
 * the data is found again in BookData by mBookId. TestReadBook gates reading on the Sim's
 * spellcraft skill and on whether they already know the recipe.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
	public class BookAlchemyRecipe : Book
	{
		/// <summary>
		/// Object name that every creation path in this class passes to CreateObjectOutOfWorld.
		/// </summary>
		const string kAlchemyRecipeBookMedatorName = "BookRecipe";

		public override void OnLoad()
		{
			BookAlchemyRecipeData value;
			// Data is restored from the alchemy list before base.OnLoad runs. If no entry matches
			// mBookId, Data keeps whatever value it already had.
			if (BookData.BookAlchemyRecipeDataList.TryGetValue(mBookId, out value))
			{
				Data = value;
			}
			base.OnLoad();
		}

		public static BookAlchemyRecipe CreateOutOfWorld(BookAlchemyRecipeData data)
		{
			BookAlchemyRecipe bookPotionRecipe = GlobalFunctions.CreateObjectOutOfWorld(kAlchemyRecipeBookMedatorName, ProductVersion.BaseGame, "Sims3.Gameplay.Objects.BookAlchemyRecipe") as BookAlchemyRecipe;
			// Binding the data here means the returned book is ready to use without a later
			// ProcessCallback.
			bookPotionRecipe.InitBookCommon(data);

			return bookPotionRecipe;
		}

		/// <summary>
		/// Makes only the object, using initData, and returns its id, or InvalidObjectGuid if
		/// creation gave null. The book's data is not set here.
		/// </summary>
		public static ObjectGuid CreateOutOfWorldID(BookAlchemyRecipeData data, ref Simulator.ObjectInitParameters initData)
		{
			IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld(kAlchemyRecipeBookMedatorName, ProductVersion.BaseGame, "Sims3.Gameplay.Objects.BookAlchemyRecipe", initData);
			if (gameObject == null)
			{
				return ObjectGuid.InvalidObjectGuid;
			}
			return gameObject.ObjectId;
		}

		public static BookAlchemyRecipe CreateOutOfWorld(BookObjectInitParameters bookInitParameters)
		{
			// The as cast yields null when the parameters carry another kind of book data, and
			// that null is passed straight on.
			BookAlchemyRecipeData data = bookInitParameters.Data as BookAlchemyRecipeData;

			return CreateOutOfWorld(data);
		}

		public static void ProcessCallback(BookAlchemyRecipeData data, BookAlchemyRecipe book)
		{
			// Binds data to a book already made through CreateOutOfWorldID, then removes it from
			// the world so it exists only out of world.
			book.InitBookCommon(data);
			book.RemoveFromWorld();
		}

		/// <summary>
		/// Builds a new book from the same data record rather than duplicating this object; returns
		/// null when Data is not alchemy recipe data.
		/// </summary>
		public override IGameObject Copy(bool movingOut)
		{
			BookAlchemyRecipe BookPotionRecipe = null;
			BookAlchemyRecipeData bookData = base.Data as BookAlchemyRecipeData;
			if (bookData != null)
			{
				BookPotionRecipe = CreateOutOfWorld(bookData);
			}
			return BookPotionRecipe;
		}

		public override void FirstTimeFinished(Sim actor)
		{
			BookAlchemyRecipeData bookAlchemyRecipeData = Data as BookAlchemyRecipeData;

			if (bookAlchemyRecipeData != null)
			{
				SpellcraftSkill spellcraftSkill = actor.SkillManager.GetElement(SkillNames.Spellcraft) as SpellcraftSkill;
				AlchemyRecipe recipe = AlchemyRecipe.GetAlchemyRecipe(bookAlchemyRecipeData.AlchemyRecipeKey);

				if ((spellcraftSkill != null) && (recipe != null))
				{
					// The learned dialog appears only when LearnARecipe reports success.
					bool recipePushSuccess = spellcraftSkill.LearnARecipe(recipe);

					if (recipePushSuccess)
					{
						BookDialog(Localization.LocalizeString("Gameplay/Objects/BookAlchemyRecipe:LearnedAlchemyRecipeText", new object[] { actor, recipe.Name }), actor);
					}
				}

				// Set whenever the data is alchemy recipe data, even if the skill or recipe was
				// missing or learning failed.
				mOneShotDelete = true;
			}
		}

		/// <summary>
		/// Checks run in order. Autonomous use fails with no tooltip, and so does missing data. A
		/// known recipe, then a level below the requirement, each give their own tooltip. For
		/// example, spellcraft level 3 against a required level 5 gives SpellcraftSkillLow.
		/// </summary>
		public override bool TestReadBook(Sim Actor, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (isAutonomous)
			{
				return false;
			}
			BookAlchemyRecipeData recipeBookData = Data as BookAlchemyRecipeData;
			if (recipeBookData == null)
			{
				return false;
			}
			AlchemyRecipe recipeToLearn = AlchemyRecipe.GetAlchemyRecipe(recipeBookData.AlchemyRecipeKey);
			SpellcraftSkill actorSpellcraftSkill = Actor.SkillManager.GetSkill<SpellcraftSkill>(SkillNames.Spellcraft);

			if ((actorSpellcraftSkill != null) && (recipeToLearn != null))
			{
				if (actorSpellcraftSkill.IsRecipeKnown(recipeToLearn))
				{
					greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookAlchemyRecipe:RecipeAlreadyKnown", new object[] { Actor }));
					return false;
				}
				if (actorSpellcraftSkill.SkillLevel < recipeToLearn.SpellcraftSkillLevelRequired)
				{
					greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookAlchemyRecipe:SpellcraftSkillLow", new object[] { Actor }));
					return false;
				}

				return true;
			}

			// Reached when either the skill or the recipe lookup is null, so an unknown recipe key
			// also shows the no-skill tooltip.
			greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Sims3.Gameplay.Utilities.Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookAlchemyRecipe:NoSpellcraftSkill", new object[] { Actor }));
			return false;
		}
	}
}
