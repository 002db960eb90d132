/*
 * An object with a GetAcquiredBySim hook that takes the acquiring Sim.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IControlHowSimsAcquireMe
	{
		void GetAcquiredBySim(Sim actor);
	}
}
