/*
 * Declares a contract without the Persistable attribute that returns a dream theme key string.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    public interface INonPersistableDreamData
    {
        string GetDreamThemeKey();
    }
}
