/*
 * Declares a star-map object contract that is refreshed for an acting Sim.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IMapToTheStars : IGameObject, IScriptObject
    {
        void Refresh(Sim actor);
    }
}
