/*
 * Interface exposing one settable BridgeOrigin value from the Actors namespace.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Interfaces
{
    public interface IHasBridgeOrigin
    {
        BridgeOrigin BridgeOrigin { get; set; }
    }
}
