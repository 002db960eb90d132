/*
 * Declares a food-interaction contract that pets can watch. It carries flags for watchability,
 * scrap throwing and cooking, registers and unregisters watching pets, accepts user-directed scrap
 * requests, and returns both the list and the count of current watchers.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPetWatchableFoodInteraction
    {
        bool Watchable
        {
            get;
        }

        bool AllowsThrowScrap
        {
            get;
        }

        bool IsCooking
        {
            get;
        }

        void RegisterPetWatching(Sim pet);

        void UnregisterPetWatching(Sim pet);

        void RegisterUserDirectedThrowScrap(Sim pet);

        List<Sim> GetWatchingPets();

        int NumWatchingPets
        {
            get;
        }
    }
}
