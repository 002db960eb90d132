/*
 * Declares AlarmTimerCallback, a delegate with no parameters and no return value.
 */
namespace Sims3.Gameplay.Utilities
{
	public delegate void AlarmTimerCallback();
}
