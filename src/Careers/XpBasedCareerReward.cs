/*
 * Pairs a reward type token with its string value, both set by the constructor.
 */
namespace Sims3.Gameplay.Careers
{
	public struct XpBasedCareerReward
	{
		internal XpBasedCareerRewardType Token;

		internal string Value;

		internal XpBasedCareerReward(XpBasedCareerRewardType token, string value)
		{
			Token = token;
			Value = value;
		}
	}
}
