/*
 * Declares a water toy that builds a play interaction instance for an actor at a given priority,
 * autonomous or not, and checks whether a Sim can play.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IWaterToy : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		InteractionInstance CreatePlayInstance(Sim actor, InteractionPriority ip, bool isAutonomous);

		bool CanBePlayedOn(Sim simToPlay);
	}
}
