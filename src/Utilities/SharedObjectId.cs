/*
 * ulong-backed id whose only named value is ulong.MaxValue, marking an invalid id.
 */
namespace Sims3.Gameplay.Utilities
{
	public enum SharedObjectId : ulong
	{
		InvalidSharedObjectId = ulong.MaxValue
	}
}
