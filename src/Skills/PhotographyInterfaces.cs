/*
 * Declares three persistable game-object interfaces for photography. A camera exposes its
 * CameraTuning, a take-photo interaction definition, and a settable default style and size. A
 * photograph exposes its size, subject and job id, plus a bool query that takes a ulong sim id. A
 * photographable object returns an int interestingness for an acting Sim and supplies the route
 * for taking its photo.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Skills
{
    [Persistable]
    public interface ICamera : INonPurgeableFromNPCInventory, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        CameraTuning CameraTuning { get; }
        Interactions.InteractionDefinition TakePhotoSingleton { get; }
        PaintingStyle DefaultStyle { get; set; }
        PhotographSize DefaultSize { get; set; }
    }

    [Persistable]
    public interface IPhotograph : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        PhotographSize Size { get; }
        string Subject { get; }
        bool IsPhotoOfSim( ulong simId );
        JobId JobId { get; }
    };

    [Persistable]
    public interface IPhotographable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        int GetLookAtInterestingness( Sim actor );
        SimIFace.Route GetRouteForTakePhoto( Sim actor );
    };
}
