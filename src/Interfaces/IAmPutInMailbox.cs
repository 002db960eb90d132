/*
 * Persistable contract for mailbox items, with callbacks for entering, removal by a Sim and
 * transfer completion, plus a check for moving to the visible list.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
	 public interface IAmPutInMailbox : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void OnEnteringMailbox();

		void OnRemovalFromMailbox(Sim actor);

		void OnTransferComplete(Sim actor);

		bool CanTransferToVisibleList();
	}
}
