/*
 * Declares a contract that lets an object choose which object a hand tool clones, and produce the
 * clone.
 */
using Sims3.Gameplay.Objects.Electronics;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IOverrideHandToolCloneObject : IGameObject, IScriptObject
    {
        IGameObject HandToolGetObjectForClone();

        IGameObject HandToolCloneObject();
    }
}
