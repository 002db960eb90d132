/*
 * Declares a posture that exposes the swim location containing it.
 */
using Sims3.Gameplay.Pools;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IWaterPosture
	{
		ISwimLocation ContainerPool
		{
			get;
		}
	}
}
