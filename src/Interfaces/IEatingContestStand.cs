/*
 * Declares a persisted game object that reports whether it has room for a given number of Sims and
 * can push participation onto Sims.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IEatingContestStand : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool HasRoomForSpecifiedNumberOfSims(int numSims);

		/// <summary>
		/// Also receives the social interaction that is doing the push.
		/// </summary>
		void PushParticipateOnSims(Sim actor, Sim target, InteractionInstance pushingSocial);
	}
}
