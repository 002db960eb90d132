/*
 * A crib contract that is also a read-to-sleep object. It reports whether it is empty, builds a
 * put-in-crib interaction for a Sim, and gives a well-rested score.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICrib : IReadToSleepObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool IsEmpty();

		InteractionInstance PutInCrib(Sim actor);

		int WellRestedScore
		{
			get;
		}
	}
}
