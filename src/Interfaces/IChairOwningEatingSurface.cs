/*
 * An eating surface that checks for a relative or a friend of a given Sim sitting at it, and
 * whether no one is there.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IChairOwningEatingSurface : IChairOwningSurface
	{
		bool HasRelativeSittingAtSurface(Sim sim);

		bool HasFriendSittingAtSurface(Sim sim);

		bool HasNoOne();
	}
}
