/*
 * Declares a tip-performance contract with performing state, performer level, per-tipper tip
 * handling and a performance-finished event.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Interfaces
{
    public interface IPerformForTipsInteraction
    {
        bool Performing
        {
            get;
        }

        int PerformerLevel
        {
            get;
        }

        bool GiveTip(Sim tipper);

        event PerformanceFinished PerformanceFinishedEvent;
    }
}
