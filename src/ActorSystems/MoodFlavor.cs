/*
 * Thirteen mood flavors, numbered from zero, so Fair is the default.
 */
namespace Sims3.Gameplay.ActorSystems
{
	public enum MoodFlavor
	{
		Fair,
		Sad,
		Depressed,
		Tense,
		Stressed,
		Uncomfortable,
		Miserable,
		Angry,
		Furious,
		Happy,
		VeryHappy,
		Elated,
		Fulfilled
	}
}
