/*
 * Pedestal contract that exposes the displayed Art object and a call that adds interactions to it.
 */
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.InteractionsShared
{
	public interface IArtPedestal
	{
		IGameObject Art
		{
			get;
		}
        void AddInteractionsToDisplayedObject();
	}
}
