/*
 * Laundry object that also exposes its appliance tuning read-only, a type nested in
 * LaundryManager; it is persistable like its ILaundryObject base.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Controllers
{
    [Persistable]
    public interface ILaundryAppliance : ILaundryObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        LaundryManager.LaundryApplianceTuning LaundryApplianceTuning { get; }
    }
}
