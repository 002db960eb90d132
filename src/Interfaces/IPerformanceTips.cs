/*
 * Declares a tips-object contract that records which Sim is performing.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPerformanceTips : IGameObject, IScriptObject
    {
        void SetPerformer(Sim performer);
    }
}
