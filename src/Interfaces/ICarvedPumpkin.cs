/*
 * A carved pumpkin contract that tries to push a continue-carving interaction for a Sim, given the
 * original carve interaction, and returns a bool.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICarvedPumpkin : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool TryPushContinueCarving(Sim sim, InteractionInstance originalCarveInteraction);
	}
}
