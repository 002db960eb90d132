/*
 * Exposes the SurfaceHeight that an implementer reports for a generic swipe.
 */
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
	public interface ICarryableUseGenericSwipe
	{
		SurfaceHeight SwipeHeight
		{
			get;
		}
	}
}
