/*
 * Five idle chance kinds: standing, seated, and ones keyed to mood, buff or trait.
 */
namespace Sims3.Gameplay.ActorSystems
{
	public enum IdleChanceType
	{
		Standing,
		Mood,
		Buff,
		Trait,
		Seated
	}
}
