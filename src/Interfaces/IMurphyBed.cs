/*
 * Declares a Murphy-bed contract whose only member reports whether the bed is open.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IMurphyBed : IGameObject, IScriptObject
    {
        bool IsOpen
        {
            get;
        }
    }
}
