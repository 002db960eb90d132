/*
 * Declares a prepared-food contract that exposes its creation time as a float and a key string.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPreparedFood
    {
        float TimeOfCreation
        {
            get;
        }

        string Key
        {
            get;
        }
    }
}
