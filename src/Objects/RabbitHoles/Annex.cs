using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The university's annex, where students attend their courses (the university's generic course is held there) and
    /// graduates are handed their diplomas.
    /// A rabbit hole the engine creates with its parameterless constructor.
    /// </summary>
    public class Annex : RabbitHole, IUniversityRabbitHole
    {
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        public Annex()
            : base(RabbitHoleType.Annex)
        {
        }

        public override RabbitHoleTuningClass RabbitHoleTuning
        {
            get { return kRabbitHoleTuning; }
        }

        public ObjectSound CreateClassSound()
        {
            return new ObjectSound(ObjectId, "rhole_sci_school_loop");
        }
    }
}
