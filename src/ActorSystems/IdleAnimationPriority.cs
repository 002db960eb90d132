/*
 * Distress priorities run 0 to 2, with Lowest and Highest aliasing DistressLow and DistressHigh;
 * NonDistress takes the next value, 3.
 */
namespace Sims3.Gameplay.ActorSystems
{
	public enum IdleAnimationPriority
	{
		Undefined = -1,
		LowestDistressPriority = 0,
		DistressLow = 0,
		DistressMedium = 1,
		DistressHigh = 2,
		HighestDistressPriority = 2,
		NonDistress
	}
}
