/*
 * An object that decides, for each interaction instance it is given, whether that interaction
 * counts as taking place indoors.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICanCountAsBeingIndoors : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool IsInteractionConsideredIndoors(InteractionInstance instance);
	}
}
