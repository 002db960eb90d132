/*
 * A posture contract that returns the IHoloDisc serving as its home base.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICarryingHoloPetPosture
	{
		IHoloDisc GetHomeBase();
	}
}
