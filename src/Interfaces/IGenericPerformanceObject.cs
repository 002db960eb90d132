/*
 * Exposes a settable owning SimDescription, a placeability flag, a return-to-owner call, and proxy
 * interactions gathered for a given target object.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Interfaces
{
	public interface IGenericPerformanceObject
	{
		bool CurrentlyPlaceable
		{
			get;
		}

		SimDescription SimOwner
		{
			get;
			set;
		}

		void ReturnToOwner();

		System.Collections.Generic.List<InteractionObjectPair> GetAllProxyInteractions(IGameObject target);
	}
}
