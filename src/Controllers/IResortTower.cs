/*
 * Persistable tower contract with a float maximum occupancy and three interaction definitions:
 * enter, exit, and exit that skips the wait.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Controllers
{
    [Persistable]
    public interface IResortTower : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        float MaxOccupancy { get; }

        InteractionDefinition GetEnterTowerDefinition();

        InteractionDefinition GetExitTowerDefinition();
                
        InteractionDefinition GetExitTowerSkipWaitDefinition();
    }
}
