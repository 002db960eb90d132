/*
 * Declares a horse-jump contract that flags cavaletti jumps and decides whether a given Sim may
 * pass between a source and a destination room, answering with a PortalRestriction.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IHorseJump : IGameObject, IScriptObject, IExportableContent
    {
        bool IsCavaletti
        {
            get;
        }

        PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor);
    }
}
