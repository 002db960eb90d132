/*
 * Persisted contract with one call that grants its unlock objects.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IHasUnlockObjects
	{
		void GrantUnlockObjects();
	}
}
