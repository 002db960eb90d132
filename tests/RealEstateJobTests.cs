using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // Real estate and the time portal's tag, as a player plays them (Game.Play).
    public class RealEstateJobTests
    {
        // Adam buys the lot for sale (its cost is 0) and Beth the fire station (its row's base cost, 5000): the funds go
        // down to 15000, and the real estate panel lists both, selling the fire station for its value with one left.
        [Fact]
        public void TheLotForSaleAndTheFireStationAreBought()
        {
            string output = Game.Play(0f, "run 0.1", "pick Adam PurchaseVenue ForSale", "pick Beth PurchaseVenue FireStation", "run 2", "sell FireStation");
            Assert.DoesNotContain("refused", output);
            Assert.Contains("funds: 15000", output);
            Assert.Contains("sold Firestation for 5000, funds 20000, properties left 1", output);
        }

        // Back from the future, Adam's map holds the home portal's tag alone, not the future portal's beside it.
        [Fact]
        public void OnePortalTagAfterTheReturn()
        {
            string output = Game.Play(0f, "buy TimePortal 14 14", "answer yes", "pick Adam TravelToFuture TimePortal", "run 1", "pick Adam TravelHome TimePortal", "run 2", "map");
            Assert.Contains("world SunsetValley: household Hale: Adam home on Home", output);
            Assert.Single(Regex.Matches(output.Substring(output.LastIndexOf("> map")), "tag TimePortal"));
        }
    }
}
