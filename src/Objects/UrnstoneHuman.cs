/*
 * Defines the human urnstone type. It supplies the tunable broadcaster settings that make Sims
 * react to its ghost.
 */
namespace Sims3.Gameplay.Objects
{
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Passport;
    using Sims3.SimIFace;

    public class UrnstoneHuman : Urnstone
    {
        [TunableComment("Broadcaster that causes Sims to react to ghosts."), Tunable]
        private static ReactionBroadcasterParams kReactToGhostBroadcasterParams = new ReactionBroadcasterParams();

        public UrnstoneHuman()
        {
        }

        /// <summary>
        /// Returns the tunable static settings object instead of building new parameters.
        /// </summary>
        protected override Sims3.Gameplay.Autonomy.ReactionBroadcasterParams ReactToGhostBroadcastParams
        {
            get { return kReactToGhostBroadcasterParams; }
        }
    }
}
