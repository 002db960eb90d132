/*
 * Twelve patterns, four each of dots, stars and stripes, returned by IImaginaryDoll.GetPattern.
 */
namespace Sims3.Gameplay.ActorSystems
{
	public enum ImaginaryFriendPattern
	{
		Dots1,
		Dots2,
		Dots3,
		Dots4,
		Stars1,
		Stars2,
		Stars3,
		Stars4,
		Stripes1,
		Stripes2,
		Stripes3,
		Stripes4
	}
}
