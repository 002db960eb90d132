/*
 * Declares a contract that supplies a bounding vector and a turn-to-face flag for pet scratch
 * routing.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IOverridePetScratchRoutingBehavior
    {
        Vector3 BoundingVector
        {
            get;
        }

        bool ShouldTurnToFace
        {
            get;
        }
    }
}
