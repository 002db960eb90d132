/*
 * A cat toy contract whose one method pushes a play-with interaction between a human Sim and a
 * pet, given an interaction instance.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICatToyWallDancer : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool PushPlayWithInteraction(Sim human, Sim pet, InteractionInstance ii);
	}
}
