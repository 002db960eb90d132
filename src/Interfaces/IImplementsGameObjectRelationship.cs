/*
 * Declares a contract for objects that create a new GameObjectRelationship for a given
 * SimDescription on request.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IImplementsGameObjectRelationship : IGameObject, IScriptObject
    {
        GameObjectRelationship GetNewRelationship(SimDescription simDesc);
    }
}
