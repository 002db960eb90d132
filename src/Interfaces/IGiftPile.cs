/*
 * Declares a persisted gift pile with a read-only remaining count, a count setter that can skip
 * the visual update, an opening call for a Sim and an add-gift definition.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IGiftPile : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		int NumGiftsLeft
		{
			get;
		}

		void SetPresentCount(int count, bool updateVisualState);

		void StartOpeningGifts(Sim sim);

		InteractionDefinition AddGiftDefinition
		{
			get;
		}
	}
}
