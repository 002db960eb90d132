/*
 * Persisted contract with one call that disables the toggle pathing footprint.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IHasFutureWorldTogglePathFootprint
	{
		void DisableTogglePathingFootprint();
	}
}
