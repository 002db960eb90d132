using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The day spa, where the spa's receptionists and specialists work.
    /// A rabbit hole the engine creates with its parameterless constructor; at start-up it
    /// offers a career location for each career it hosts.
    /// </summary>
    public class DaySpa : RabbitHole
    {
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        public DaySpa()
            : base(RabbitHoleType.DaySpa)
        {
        }

        public override RabbitHoleTuningClass RabbitHoleTuning
        {
            get { return kRabbitHoleTuning; }
        }

        public override void OnStartupRabbitHole()
        {
            AddCareerLocations(OccupationNames.PTDaySpaReceptionist, OccupationNames.PTDaySpaSpecialist);
        }
    }
}
