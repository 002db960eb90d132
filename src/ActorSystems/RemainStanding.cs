using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.SimIFace;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.ActorSystems
{
    // This interaction is for internal use only. It is the responsibility of the implementer
    // of a CommodityUpdate in the AnimatePosture posture to provide a tuned version of this
    // interaction.
    internal sealed class RemainStanding : Interaction<Sim, GameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        
        protected override bool Run()
        {
            // Only the tuned version supplied with a CommodityUpdate is meant to run; this copy
            // just provides the hidden test.
            throw new NotImplementedException("RemainStanding should never actually be run.  See the comment in RemainStanding.");
        }

        private sealed class Definition : InteractionDefinition<Sim, GameObject, RemainStanding>
        {
            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
            {
                // Hidden, so this name is not expected to reach the player.
                return "Remain Standing (Hidden)";
            }

            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // A null target means the standing check asks only about the posture itself, with
                // no object involved.
                return a.Posture.Satisfies(CommodityKind.Standing, null);
            }
        }
    }
}
