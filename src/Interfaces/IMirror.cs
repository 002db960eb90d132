/*
 * Declares a mirror contract with a face-the-mirror flag and routing for an interaction instance
 * that reports success as a bool.
 */
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IMirror : INotHauntable, IGameObject, IScriptObject
    {
        bool FaceMirror
        {
            get;
        }

        bool Route(InteractionInstance instance);
    }
}
