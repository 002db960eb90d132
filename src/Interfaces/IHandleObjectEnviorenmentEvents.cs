/*
 * Persisted contract that sends an event for a Sim when the implementer judges one is needed.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IHandleObjectEnviorenmentEvents
	{
		void SendEventIfNeeded(Sim sim);
	}
}
