/*
 * Three persistence choices, with AlwaysPersisted as zero and the default.
 */
namespace Sims3.Gameplay.Utilities
{
	public enum AlarmType
	{
		AlwaysPersisted,
		DeleteOnReset,
		NeverPersisted
	}
}
