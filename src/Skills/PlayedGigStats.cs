/*
 * A value pair that holds a count of gigs played and their total pay.
 */
namespace Sims3.Gameplay.Skills
{
	public struct PlayedGigStats
	{
		public int NumPlayed;

		public int TotalPaid;

		public PlayedGigStats(int numPlayed, int totalPaid)
		{
			NumPlayed = numPlayed;
			TotalPaid = totalPaid;
		}
	}
}
