/*
 * Declares a junk-pile contract that pairs detonation with a check of whether detonation is
 * possible.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IJunkPile
    {
        void Detonate();

        bool CanDetonate();
    }
}
