/*
 * Declares a planter-bowl contract that exposes the Sim who owns it.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPlanterBowl : IGameObject, IScriptObject
    {
        Sim Owner
        {
            get;
        }
    }
}
