/*
 * Exposes a read-only ProductVersion that an implementer reports for carrying.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public interface ICarryableHasProductVersion
	{
		ProductVersion CarryProductVersion
		{
			get;
		}
	}
}
