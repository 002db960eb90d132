/*
 * Fills the target bookshelf with one alchemy recipe book per entry in the shared alchemy recipe
 * table, then refreshes the shelf's appearance.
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
    sealed class DEBUG_Bookshelf_AddAlchemyRecipeBooks : Interaction<Sim, Bookshelf>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : InteractionDefinition<Sim, Bookshelf, DEBUG_Bookshelf_AddAlchemyRecipeBooks>
        {
            protected override string GetInteractionName(Sim a, Bookshelf target, InteractionObjectPair interaction)
            {
                return "DEBUG Add Alchemy Recipe Books";
            }

            protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Always available, to any sim and any bookshelf.
                return true;
            }
        }
        // End Nested Class

        protected override bool Run()
        {
            // Add Alchemy Recipe Books.
            foreach (BookAlchemyRecipeData mBookAlchemyRecipeData in BookData.BookAlchemyRecipeDataList.Values)
            {
                // Each data entry gets a freshly created book placed straight into the shelf's
                // inventory; nothing already on the shelf is removed, so repeat runs try to add
                // duplicates.
                Target.Inventory.TryToAdd(BookAlchemyRecipe.CreateOutOfWorld(mBookAlchemyRecipeData));
            }

            // Runs after the loop so the visual refresh happens once.
            Target.UpdateVisualState();

            return true;
        }
    }
}
