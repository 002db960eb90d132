using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The mausoleum, where its part-time workers work.
    /// A rabbit hole the engine creates with its parameterless constructor; at start-up it
    /// offers a career location for each career it hosts.
    /// </summary>
    public class Mausoleum : RabbitHole, IMausoleum
    {
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        public Mausoleum()
            : base(RabbitHoleType.Mausoleum)
        {
        }

        public override RabbitHoleTuningClass RabbitHoleTuning
        {
            get { return kRabbitHoleTuning; }
        }

        public override void OnStartupRabbitHole()
        {
            AddCareerLocations(OccupationNames.PTMausoleum);
        }
    }
}
