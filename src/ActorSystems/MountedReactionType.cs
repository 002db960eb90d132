/*
 * Five mounted reactions numbered 0 to 4; None is -1, so the default zero is Annoyed.
 */
namespace Sims3.Gameplay.ActorSystems
{
	public enum MountedReactionType
	{
		None = -1,
		Annoyed,
		Boo,
		Cheer,
		Disgusted,
		Surprised
	}
}
