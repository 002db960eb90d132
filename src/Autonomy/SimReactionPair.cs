/*
 * Fixed pairing of a sim with the reaction broadcaster it should answer; AutonomyManager queues
 * these and later makes the sim respond.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Autonomy
{
    public class SimReactionPair
    {
        public readonly Sim Sim;
        public readonly ReactionBroadcaster Reaction;

        public SimReactionPair( Sim sim, ReactionBroadcaster reaction )
        {
            this.Sim = sim;
            this.Reaction = reaction;
        }
    }
}
