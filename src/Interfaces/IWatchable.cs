/*
 * Declares a watchable object that registers and unregisters watch interactions and routes a
 * watcher to it, and a separate contract for tipping.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Interfaces
{
	public interface IWatchTipInteraction
	{
		bool CanSelectableSimTip();

		void MakeSimTip();
	}

	public interface IWatchable
	{
		void RegisterWatcher(IGenericWatchInteraction watchingInteraction);

		void UnregisterWatcher(IGenericWatchInteraction watchingInteraction);

		bool RouteToWatch(Sim watcher);
	}
}
