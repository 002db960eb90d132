/*
 * Pairs a cooldown specificity with a length in hours.
 */
namespace Sims3.Gameplay.Careers
{
	public struct JobCooldownDefinition
	{
		public CooldownSpecificity Specificity;

		public float Hours;

		public JobCooldownDefinition(CooldownSpecificity specificity, float hours)
		{
			Specificity = specificity;
			Hours = hours;
		}
	}
}
