/*
 * Short-backed criteria kinds: Undefined is 0, the default, followed by Skill, Occupation and
 * Wealth.
 */
using Sims3.Gameplay.CelebritySystem;

namespace Sims3.Gameplay.CelebritySystem
{
	public enum MetricImpressCelebrity : short
	{
		Undefined,
		Skill,
		Occupation,
		Wealth
	}
}
