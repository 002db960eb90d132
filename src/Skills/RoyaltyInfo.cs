/*
 * Holds one book's title, its royalty amount and how many times that royalty has been paid.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
	[Persistable]
	public class RoyaltyInfo
	{
		public string BookTitle;

		public int RoyaltyAmount;

		public int TimesPaid;

		public RoyaltyInfo()
		{
		}

		public RoyaltyInfo(string title, int amount)
		{
			BookTitle = title;
			RoyaltyAmount = amount;
			// A new entry starts with no payments counted.
			TimesPaid = 0;
		}
	}
}
