/*
 * Declares a danceable stereo target that pushes a dance onto an actor, starts and cancels
 * dancing, and switches the music type for a Sim. It also reports whether it is a zombie dance
 * stereo.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IZombieDanceTarget : IDanceable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void TryPushSmustleDance(Sim actor, IDanceable stereo, Gameplay.Interactions.InteractionPriority priority);

		void StartZombieDance();

		void CancelDanceInteraction(Sim actor);

		void SwitchMusic(FavoriteMusicType musicType, Sim sim);

		bool IsZombieDanceStereo();
	}
}
