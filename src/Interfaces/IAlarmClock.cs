/*
 * Persistable contract whose single method removes the given Sim from the clock.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
	 public interface IAlarmClock
	{
		void RemoveSim(Sim sim);
	}
}
