/*
 * Lets callers hand a watch interaction a WatchReactions value.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	public interface IGenericWatchInteraction
	{
		void SetWatchReaction(WatchReactions reaction);
	}
}
