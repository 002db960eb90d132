using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The restaurant, where the culinary career works.
    /// A rabbit hole the engine creates with its parameterless constructor; at start-up it
    /// offers a career location for each career it hosts.
    /// </summary>
    public class Restaurant : RabbitHole
    {
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        public Restaurant()
            : base(RabbitHoleType.Restaurant)
        {
        }

        public override RabbitHoleTuningClass RabbitHoleTuning
        {
            get { return kRabbitHoleTuning; }
        }

        public override void OnStartupRabbitHole()
        {
            AddCareerLocations(OccupationNames.Culinary);
        }
    }
}
