/*
 * Declares a persistable interaction-instance contract that reports its adventure's name as text.
 */
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IHoloAdventureInteraction : IInteractionInstance
    {
        string GetAdventureName();
    }
}
