/*
 * Interaction contract with two settable callbacks, one supplying the interaction's name and one
 * invoked on completion.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Controllers
{
    public interface ICallGeneric : IInteractionInstance
    {
        GreyedOutTooltipCallback CallbackGetInteractionName { get; set; }

        VoidEventHandler CallbackOnCompletion { get; set; }
    }
}
