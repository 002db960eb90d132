/*
 * Declares a callback that receives the new parent object when the object is parented.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IParentedToObjectListener : IGameObject, IScriptObject
    {
        void OnParentedToGameObject(IGameObject newParent);
    }
}
