using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The bookstore, where the bookstore clerks work.
    /// A rabbit hole the engine creates with its parameterless constructor; at start-up it
    /// offers a career location for each career it hosts.
    /// </summary>
    public class Bookstore : RabbitHole, IBookstore
    {
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        public Bookstore()
            : base(RabbitHoleType.Bookstore)
        {
        }

        public override RabbitHoleTuningClass RabbitHoleTuning
        {
            get { return kRabbitHoleTuning; }
        }

        public override void OnStartupRabbitHole()
        {
            AddCareerLocations(OccupationNames.PTBookstoreClerk);
        }
    }
}
