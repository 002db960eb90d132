/*
 * Puts a book away as a standalone interaction; ReadBook queues it when a posture change fails
 * while the book is out of inventory, or when putting the book into inventory fails.
 */
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
    internal sealed class PutBookDown : Interaction<Sim, Book>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            // Reports success whatever PutBookAway does.
            Target.PutBookAway(Actor, true);
            
            return true;
        }
		
        private sealed class Definition : InteractionDefinition<Sim, Book, PutBookDown>
        {
            protected override bool Test(Sim a, Book target, bool isAutonomous,
			                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // No conditions, so the interaction is never greyed out.
                return true;
            }
        }
    }
}
