/*
 * Declares a teleporting object that moves an actor to a destination point, with paired calls that
 * switch the actor's clothing and switch it back.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ITeleporter : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void SwitchToNakedClothing(Sim actor);

		void SwitchBackToPreviousClothing(Sim actor);

		void TeleportMeToDestination(Sim actor, Vector3 destination);
	}
}
