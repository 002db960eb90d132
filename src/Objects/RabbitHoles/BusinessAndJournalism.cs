using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The office tower, where the business and journalism careers work.
    /// A rabbit hole the engine creates with its parameterless constructor; at start-up it
    /// offers a career location for each career it hosts.
    /// </summary>
    public class BusinessAndJournalism : RabbitHole, IBusinessRabbitHole
    {
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        public BusinessAndJournalism()
            : base(RabbitHoleType.BusinessAndJournalism)
        {
        }

        public override RabbitHoleTuningClass RabbitHoleTuning
        {
            get { return kRabbitHoleTuning; }
        }

        public override void OnStartupRabbitHole()
        {
            AddCareerLocations(OccupationNames.Business, OccupationNames.Journalism);
        }
    }
}
