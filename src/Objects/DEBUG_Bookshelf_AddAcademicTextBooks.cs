/*
 * Adds one academic textbook for every entry in the shared academic textbook table to the target
 * bookshelf, then refreshes the shelf's appearance.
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
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Objects
{
    sealed class DEBUG_Bookshelf_AddAcademicTextBooks : Interaction<Sim, Bookshelf>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : InteractionDefinition<Sim, Bookshelf, DEBUG_Bookshelf_AddAcademicTextBooks>
        {
            protected override string GetInteractionName(Sim a, Bookshelf target, InteractionObjectPair interaction)
            {
                // Fixed menu text; unlike the genre stocking interaction, this definition produces
                // a single entry.
                return "DEBUG Add Academic Text Books";
            }

            protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
        // End Nested Class

        protected override bool Run()
        {
            // Add Academic Text Books.
            foreach (AcademicTextBookData mAcademicTextBookData in BookData.AcademicTextBookDataList.Values)
            {
                // Existing items are not removed first, so running this again on the same shelf
                // tries to add another full set.
                Target.Inventory.TryToAdd(AcademicTextBook.CreateOutOfWorld(mAcademicTextBookData, null));
            }

            // Called once after all adds so the shelf's look reflects its new contents.
            Target.UpdateVisualState();

            return true;
        }
    }
}
