/*
 * Declares a contract that extends INotHauntable and adds CanHaunt, so each implementing object
 * decides whether it can be haunted.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IMaybeHauntable : INotHauntable, IGameObject, IScriptObject
    {
        bool CanHaunt();
    }
}
