/*
 * Five mood axes, plus None, which holds the default value zero.
 */
namespace Sims3.Gameplay.ActorSystems
{
	public enum MoodAxis
	{
		None,
		Happy,
		Stressed,
		Uncomfortable,
		Angry,
		Fulfilled
	}
}
