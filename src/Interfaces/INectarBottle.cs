/*
 * Declares a nectar-bottle contract that exposes the SimDescription of its creator.
 */
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface INectarBottle
    {
        SimDescription Creator
        {
            get;
        }
    }
}
