/*
 * A Persistable barista bar whose one method pushes a tend-bar interaction onto a Sim at the given
 * priority and returns a bool.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBaristaBar : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool PushTendBar(Sim s, InteractionPriority priority);
	}
}
