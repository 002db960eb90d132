/*
 * A bathtub contract whose one method pushes a bath interaction involving a human Sim and a pet
 * Sim, given an existing interaction instance.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBathtub : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool PushBathInteraction(Sim human, Sim pet, InteractionInstance ii);
	}
}
