/*
 * Adds an opportunity interaction that brings one sim to another. When the target is on a
 * non-world lot, Run sends the actor to that lot. Otherwise it routes the actor to within a set
 * radius of the target. The definition fails its test when both sims already share a non-world
 * lot, or when the actor cannot socialize with the target.
 */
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
    public class GoToSim : Interaction<Sim, Sim>
    {
        public GoToSim() : base()
        {
        }

        protected override bool Run()
        {
            if (!Target.LotCurrent.IsWorldLot)
            {
                // Move to the other person's lot first.
                InteractionInstance interaction = GoToLot.Singleton.CreateInstance(Target.LotCurrent, Actor, Actor.InheritedPriority(), false, true);
                // Returns the lot trip's result, so the actor does not also route to the target
                // during this run.
                return interaction.RunInteraction();
            }

            // Reached only on the world lot, where the actor routes to a radius around the target
            // as it moves.
            return Actor.RouteToDynamicObjectRadius(Target, OpportunityManager.kGoToRouteRadius, null);
        }

        [DoesntRequireTuning]
        public sealed class Definition : InteractionDefinition<Sim, Sim, GoToSim>
        {
            private Opportunity mOpportunity;

            private Definition()
            {
            }

            public Definition(Opportunity op)
            {
                mOpportunity = op;
            }

            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString(target.IsFemale, "Gameplay/Opportunities/OpportunityManager:GoToSim", target);
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // A shared non-world lot fails the test, so the choice is not offered once the
                // actor has arrived there; the null check covers an actor on no lot.
                if ((a.LotCurrent != null) && (!a.LotCurrent.IsWorldLot) && (a.LotCurrent == target.LotCurrent))
                {
                    return false;
                }

                if (!InteractionDefinitionUtilities.IsPass(SocialInteractionA.Definition.CanSocializeWith(null, a, target, false, ref greyedOutTooltipCallback)))
                {
                    // Keeps any tooltip the social check already set and only falls back to the
                    // unavailable message.
                    if (greyedOutTooltipCallback == null)
                    {
                        greyedOutTooltipCallback = () => Localization.LocalizeString(target.IsFemale, "Gameplay/Opportunities/OpportunityManager:SimUnavailable", target);
                    }
                    return false;
                }

                return true;
            }
        }
    }
}
