using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The science lab, where the science career works.
    /// A rabbit hole the engine creates with its parameterless constructor; at start-up it
    /// offers a career location for each career it hosts.
    /// </summary>
    public class ScienceLab : RabbitHole, IScienceLab
    {
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        public ScienceLab()
            : base(RabbitHoleType.ScienceLab)
        {
        }

        public override RabbitHoleTuningClass RabbitHoleTuning
        {
            get { return kRabbitHoleTuning; }
        }

        public override void OnStartupRabbitHole()
        {
            AddCareerLocations(OccupationNames.Science);
        }
    }
}
