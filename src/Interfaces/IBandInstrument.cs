/*
 * Extends IMusicalInstrument with a use test that takes the Sim and whether it acts autonomously,
 * and a factory that builds a learn interaction from a piece of SheetMusic.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Objects;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBandInstrument : IMusicalInstrument, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool CanUseSharedTest(Sim s, bool isAutonomous);

		InteractionInstance CreateLearnInstance(IActor a, InteractionPriority priority, SheetMusic music);
	}
}
