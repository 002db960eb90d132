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
        // the app makes her on the road off the lot and sends her to visit. His next search prints only the sim it finds,
        // not her again.
        [Fact]
        public void TheSimFinderFindsASimByWhatItIsGiven()
        {
            string output = Game.Play(0f, "buy Mailbox 11 11", "finder Adam Female Adult Virgo", "finder Adam Male Elder Leo");
            Assert.Contains("dialog: SimFinderApp", output);
            Assert.Single(Regex.Matches(output, "found .* \\(a new townie\\): Adult Female Virgo"));
            Assert.Contains("notice: UI/Caption/SimFinderApp:SimFound", output);
        }

        // Beth, on the town square, has the sim finder look for an athletic adult man born under Leo: the app makes him off
        // the square and sends him there, where he meets her; the elder woman it makes for Adam at home visits him.
        [Fact]
        public void TheSimFinderSendsAStrangerToTheTownSquare()
        {
            string output = Game.Play("-tutorialIntro:off", 0f, "seed 12282", "run 0.1", "pick Beth VisitCommunityLot TownSquare",
                "run 1.2", "finder Beth Male Adult Leo Athletic", "finder Adam Female Elder Aries", "run 1.5");
            Assert.Matches(@"> finder Beth .*\n  found \S+ \S+ \(a new townie\): Adult Male Leo.*\n  notice: UI/Caption/SimFinderApp:SimFound", output);
            Assert.Matches(@"> finder Adam .*\n  found \S+ \S+ \(a new townie\): Elder Female Aries.*\n  notice: UI/Caption/SimFinderApp:SimFound", output);
            Assert.Matches(@"> run 1\.5[\s\S]*event kVisitLot \(Gameplay/SimNames/FemaleName:Name0\)", output);
            Assert.Matches(@"> run 1\.5[\s\S]*event kMetSim \(Gameplay/SimNames/MaleName:Name0\)[\s\S]*event kMetSim \(Beth\)", output);
            Assert.DoesNotContain("Script error", output);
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

        // The panel sells only the rewards with a price: the robots' chips and the university's marker, rewards at no points
        // that the code gives, are not for sale.
        [Fact]
        public void TheRewardsPanelSellsNoChipOrMarker()
        {
            string output = Game.Play(0f, "reward Beth RoboNannyChip", "reward Adam SentienceChip", "reward Cleo RecentlyGotUniversityOpportunity");
            Assert.Contains("no reward RoboNannyChip", output);
            Assert.Contains("no reward SentienceChip", output);
            Assert.Contains("no reward RecentlyGotUniversityOpportunity", output);
        }
    }
}
