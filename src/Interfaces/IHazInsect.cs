/*
 * Declares a persistable game-object contract whose only member reports which InsectType the
 * object holds.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IHazInsect : IGameObject, IScriptObject
    {
        InsectType InsectType
        {
            get;
        }
    }
}
