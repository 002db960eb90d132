/*
 * Supplies the Vector3 position reported as the freak-out position.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	public interface IHasCustomFreakOutPosition
	{
		Vector3 GetFreakOutPosition();
	}
}
