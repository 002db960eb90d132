/*
 * Declares a contract that plays an acquisition behaviour for an acting Sim.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPlaySpecialAcquisitionBehavior
    {
        void PlayAcquisitionBehavior(Sim actor);
    }
}
