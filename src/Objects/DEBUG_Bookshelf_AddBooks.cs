/*
 * Puts every general book and every skill book defined in the shared book tables onto the target
 * bookshelf in one immediate action, then refreshes how the shelf looks.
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
    /// <summary>
    /// An immediate interaction with an actorless definition, unlike the academic, alchemy and
    /// recipe variants, which use the plain Interaction base.
    /// </summary>
    sealed class DEBUG_Bookshelf_AddBooks : ImmediateInteraction<Sim, Bookshelf>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : ActorlessInteractionDefinition<Sim, Bookshelf, DEBUG_Bookshelf_AddBooks>
        {
            protected override string GetInteractionName(Sim a, Bookshelf target, InteractionObjectPair interaction)
            {
                return "DEBUG Add Books";
            }

            protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
        // End Nested Class

        protected override bool Run()
        {
            // Add General books.
            foreach (BookGeneralData mBookGeneralData in BookData.BookGeneralDataList.Values)
            {
                Target.Inventory.TryToAdd(BookGeneral.CreateOutOfWorld(mBookGeneralData));
            }

            // Add Skill books.
            foreach (BookSkillData mBookSkillData in BookData.BookSkillDataList.Values)
            {
                // Skill books follow the general books into the same inventory; the shelf is not
                // emptied beforehand, so earlier contents stay.
                Target.Inventory.TryToAdd(BookSkill.CreateOutOfWorld(mBookSkillData));
            }

            // One refresh covers both loops.
            Target.UpdateVisualState();

            return true;
        }
    }
}
