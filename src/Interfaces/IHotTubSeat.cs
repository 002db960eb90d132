/*
 * Declares a hot-tub seat contract for pushing a relax interaction and moving drinks over from a
 * previous seat.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IHotTubSeat
    {
        void PushRelaxInteraction(bool isAutonomous, bool isCancellableByPlayer);

        void TransferDrinksIfNeeded(IHotTubSeat oldSeat);
    }
}
