/*
 * Declares television queries for channel coverage, on state, and whether a given pet Sim is
 * watching.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ITelevision : ICantUseAnimatedSittingSocialsWhenUsing
	{
		bool HasAllChannels
		{
			get;
		}

		bool IsTurnedOn();

		bool IsPetWatchingTv(Sim sim);
	}
}
