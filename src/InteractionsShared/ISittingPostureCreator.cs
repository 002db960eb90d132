/*
 * Factory contract that builds a SittingPosture for a Sim in a container object, using a state
 * machine client and the chosen SitData part.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.InteractionsShared
{
	public interface ISittingPostureCreator
	{
		SittingPosture CreatePosture(IGameObject container, Sim sim, StateMachineClient smc, SitData sitPart);
	}
}
