/*
 * Invalid is zero, then eight compass points clockwise from North (1) to Northwest (8).
 */
namespace Sims3.Gameplay.Utilities
{
	public enum Directions
	{
		Invalid,
		North,
		Northeast,
		East,
		Southeast,
		South,
		Southwest,
		West,
		Northwest
	}
}
