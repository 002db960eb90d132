using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Objects.Misc
{
    /// <summary>
    /// The tip jar a performer sets out beside the spot it performs for tips on
    /// (PerformanceCareer.PerformerPerformForTips): watchers walk up to it to tip the performer.
    /// </summary>
    public class PerformanceTipJar : GameObject, IPerformanceTips
    {
        private Sim mPerformer;

        public void SetPerformer(Sim performer)
        {
            mPerformer = performer;
        }
    }
}
