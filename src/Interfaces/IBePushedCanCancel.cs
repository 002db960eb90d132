/*
 * Lets an implementer return a BePushedCanCancelResult for a given pushing Sim.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using System.Runtime.CompilerServices;

	public interface IBePushedCanCancel
	{
		BePushedCanCancelResult CanBePushedCancel(Sim pusher);
	}
}
