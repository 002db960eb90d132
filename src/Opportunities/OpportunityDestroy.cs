/*
 * Lets a sim discard an opportunity object it carries. The definition allows this only when the
 * object is not in use and is in the actor's own inventory. Running it, from the world or from the
 * inventory, forcibly removes the object from the inventory, then destroys it and reports success.
 */
using System;
using System.Linq;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Opportunities
{
    internal sealed class OpportunityDestroy : Interaction<Sim, OpportunityObject>
    {
        public OpportunityDestroy()
        {
        }

        /// <summary>
        /// Shared definition instance through which this interaction is offered.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool RunFromInventory()
        {
            // An inventory use performs exactly the same steps as a world use.
            return Run();
        }

        protected override bool Run()
        {
            Actor.Inventory.RemoveByForce(Target);
            Target.Destroy();
            return true;
        }

        [DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, OpportunityObject, OpportunityDestroy>
        {
            public Definition()
            {
            }

            protected override string GetInteractionName(Sim a, OpportunityObject target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString("Gameplay/Opportunities:DestoryItem");
            }

            protected override bool Test(Sim a, OpportunityObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Both conditions must hold.
                return (!target.InUse && a.Inventory.Contains(target));
            }
        }
    }
}
