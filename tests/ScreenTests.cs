using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // The player's screens beyond the HUD, from the start: real estate, the sim finder, edit town's bin, lifetime rewards.
    public class ScreenTests
    {
        // Beth buys a share of the bookstore (5000); the real estate panel sells it back for its value.
        [Fact]
        public void TheRealEstatePanelSellsAShare()
        {
            string output = Game.Play(0f, "run 0.05", "pick Beth InvestInRabbithole Bookstore", "run 1.5", "sell Bookstore", "sell Bookstore");
            Assert.Contains("sold Bookstore for 5000, funds 20000, properties left 0", output);
            Assert.Contains("the household owns no Bookstore", output);
        }

        // The sim finder on Adam's phone looks for an adult woman born under Virgo; none of the town's strangers is one, so
        // the app makes her and sends her to visit (she comes in by the mailbox).
        [Fact]
        public void TheSimFinderFindsASimByWhatItIsGiven()
        {
            string output = Game.Play(0f, "buy Mailbox 11 11", "finder Adam Female Adult Virgo");
            Assert.Contains("dialog: SimFinderApp", output);
            Assert.Matches("found .* \\(a new townie\\): Adult Female Virgo", output);
            Assert.Contains("notice: UI/Caption/SimFinderApp:SimFound", output);
        }

        // In edit town the Mosses go to the bin, paid their house's 10000, and back onto it, which costs its 10000; sent to
        // the bin again, they move back in free once free real estate is on.
        [Fact]
        public void EditTownMovesAHouseholdFromTheBinOntoALotItBuys()
        {
            string output = Game.Play(0f, "answer 2", "mode edittown", "evict Moss", "place Moss Neighbours", "evict Moss",
                "type freeRealEstate on", "place Moss Neighbours");
            Assert.Contains("Moss to the bin: no home", output);
            Assert.Contains("placed: IsSuccesfull, Moss home on Neighbours, funds 20000", output);
            Assert.Contains("placed: IsSuccesfull, Moss home on Neighbours, funds 30000", output);
        }

        // Adam can't afford a reward until a fulfilled wish (sitting on the couch bought at his feet) gives him 500 points; he buys
        // Steel Bladder with them.
        [Fact]
        public void ALifetimeRewardIsBoughtWithTheSimsPoints()
        {
            string output = Game.Play(0f, "reward Adam SteelBladder", "buy Couch Adam", "promise f9367cf9", "pick Adam Sit Couch", "run 1",
                "reward Adam SteelBladder", "reward Adam Loner");
            Assert.Contains("too few points: 0 of 500", output);
            Assert.Contains("reward SteelBladder bought for 500, points left 0; rewards: 1", output);
            Assert.Contains("no reward Loner", output);
        }
    }
}
