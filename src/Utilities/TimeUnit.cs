/*
 * Six time units, ordered from Seconds (0) to Years (5).
 */
namespace Sims3.Gameplay.Utilities
{
	public enum TimeUnit
	{
		Seconds,
		Minutes,
		Hours,
		Days,
		Weeks,
		Years
	}
}
