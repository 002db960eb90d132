/*
 * A chess table contract that pushes a Sim to play chess with the Reaper and exposes the
 * interaction definition for that game.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IChessTable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		void PushPlayChessWithReaper(Sim s);

		InteractionDefinition GetPlayChessWithReaperDefinition();
	}
}
