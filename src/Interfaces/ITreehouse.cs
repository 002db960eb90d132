/*
 * Declares a treehouse that counts free sleeping spots, supplies its sleep interaction definition,
 * reports adult use, and pairs IsRestricted with AddAllowedSim for per-Sim access.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ITreehouse : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		int NumberOfAvailableSleepingSpots();

		InteractionDefinition GetSleepSingleton();

		bool IsInUseByAdults();

		bool IsRestricted(Sim actor);

		void AddAllowedSim(Sim actor);
	}
}
