/*
 * Declares a wedding arch that supplies its route interaction, seats an audience in seats facing
 * the ring receiver, and shows petals.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IWeddingArch : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// The bool chooses whether the route targets slot zero.
		/// </summary>
		InteractionDefinition GetRouteToWeddingArchDefinition(bool routingSlotZero);

		void PushAudienceToSitInFacingSeats(List<Sim> audience, Sim ringReceiver);

		void ShowPetals();
	}
}
