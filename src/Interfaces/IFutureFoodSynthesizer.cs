/*
 * Pushes a wait-tables interaction on a Sim at a given priority and returns a bool.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFutureFoodSynthesizer
	{
		bool PushWaitTables(Sim s, InteractionPriority priority);
	}
}
