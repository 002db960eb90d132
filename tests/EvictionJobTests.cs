using System.Text.RegularExpressions;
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

        // A household in the bin is out of the town: the Quills made in Create-a-Sim and the evicted Mosses wait there through
        // the first night's story progression with no job, baby or sim in the world, and are placed afterwards, the Mosses
        // with their three sims.
        [Fact]
        public void HouseholdsInTheBinAreLeftAloneUntilPlaced()
        {
            string output = Game.Play(0f, "mode cas", "casadd Adult Female", "casname Vera Quill", "casadd Adult Male", "casname Ned Quill",
                "casdone", "answer 2", "mode edittown", "evict Moss", "answer 2", "mode live", "run 18",
                "answer 2", "mode edittown", "place Moss ForSale", "place Quill Neighbours", "answer 2", "mode live", "run 1");
            string inBin = output.Substring(0, output.IndexOf("> place Moss"));
            Assert.DoesNotMatch(@"event (kEventCareerHired|kSimInstantiated) \((Dan|Eve|Finn|Vera|Ned)\)", inBin);
            Assert.DoesNotContain("kNewBaby", inBin);
            Assert.Contains("placed: IsSuccesfull, Moss home on For sale", output);
            Assert.Contains("placed: IsSuccesfull, Quill home on Neighbours", output);
            Assert.Equal(5, Regex.Matches(output, @"event kMovedIntoLot \(").Count);
            Assert.DoesNotContain("Exception", output);
        }
    }
}
