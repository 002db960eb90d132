using Xunit;

namespace Start.Tests
{
    // Edit town's eviction to the bin, from the start.
    public class EvictionJobTests
    {
        // The Mosses (20000, their house worth 10000) go to the bin and are paid their home's worth; placed onto the lot
        // for sale (worth nothing), they keep 30000.
        [Fact]
        public void AnEvictedHouseholdIsPaidItsHomesWorth()
        {
            string output = Game.Play(0f, "answer 2", "mode edittown", "evict Moss", "place Moss ForSale");
            Assert.Contains("placed: IsSuccesfull, Moss home on For sale, funds 30000", output);
        }
    }
}
