/*
 * Adds one recipe book for each entry in the shared recipe book table to the target bookshelf and
 * then refreshes the shelf's visual state.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects
{
    sealed class DEBUG_Bookshelf_AddRecipeBooks : Interaction<Sim, Bookshelf>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : InteractionDefinition<Sim, Bookshelf, DEBUG_Bookshelf_AddRecipeBooks>
        {
            protected override string GetInteractionName(Sim a, Bookshelf target, InteractionObjectPair interaction)
            {
                return "DEBUG Add Recipe Books";
            }

            protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // No condition: the entry shows for any sim on any bookshelf.
                return true;
            }
        }
        // End Nested Class

        protected override bool Run()
        {
            // Add recipe books.
            foreach (BookRecipeData mBookRecipeData in BookData.BookRecipeDataList.Values)
            {
                // Each entry is turned into a new book and offered to the shelf inventory;
                // existing items stay, so another run tries to add the whole set again.
                Target.Inventory.TryToAdd(BookRecipe.CreateOutOfWorld(mBookRecipeData));
            }

            Target.UpdateVisualState();

            return true;
        }
    }
}
