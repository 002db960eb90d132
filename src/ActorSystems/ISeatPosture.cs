/*
 * A posture bound to a settable Seat, with a call that ensures the seat posture.
 */
using Sims3.Gameplay.Objects.Seating;

namespace Sims3.Gameplay.ActorSystems
{
	public interface ISeatPosture
	{
		void EnsureSeatPosture();
		Seat Seat
		{
			get;
			set;
		}
	}
}
