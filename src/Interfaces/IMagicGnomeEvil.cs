/*
 * Declares an evil-gnome contract whose single method ends its scary behaviour.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IMagicGnomeEvil : IGameObject, IScriptObject
    {
        void StopBeingScary();
    }
}
