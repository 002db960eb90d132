using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The school: children and teens go to school here, and teachers work here.
    /// A rabbit hole the engine creates with its parameterless constructor; at start-up it
    /// offers a career location for each career it hosts.
    /// </summary>
    public class School : RabbitHole, ISchoolRabbitHole
    {
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        private bool mHasAfterschoolActivityToday;

        public School()
            : base(RabbitHoleType.School)
        {
        }

        public override RabbitHoleTuningClass RabbitHoleTuning
        {
            get { return kRabbitHoleTuning; }
        }

        public bool HasAfterschoolActivityToday
        {
            get { return mHasAfterschoolActivityToday; }
            set { mHasAfterschoolActivityToday = value; }
        }

        public override void OnStartupRabbitHole()
        {
            AddCareerLocations(OccupationNames.SchoolElementary, OccupationNames.SchoolHigh, OccupationNames.Education);
        }
    }
}
