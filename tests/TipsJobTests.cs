using Xunit;

namespace Start.Tests
{
    public class TipsJobTests
    {
        // Adam joins the magicians from the computer's listings, walks to the town square and performs for tips there; the
        // neighbours, at home with nothing to do, come to the square while he is there, watch him, and tip him: the
        // household's funds go up. Each watcher tips at a level-1 performer's chance of one in a hundred a check (every five
        // minutes); with the game's random numbers re-seeded after the boot (seed 11: under seed 42, since the social
        // commodity changes are interpolated and the demographic weights differ, Dan and Eve come and go without meeting
        // Adam and no tip lands within the hour) the neighbours Dan and Eve come to watch (they meet Adam) and one of them
        // tips within the first hour (a tip of 13).
        [Fact]
        public void AMagicianPerformingForTipsOnTheTownSquareIsWatchedAndTipped()
        {
            string output = Game.Play(0f, "seed 11", "buy Computer", "answer Gameplay/Occupation/XpBasedCareer:MagicianCareer",
                "pick Adam FindActiveJob Computer", "run 0.5", "pick Adam VisitCommunityLot TownSquare", "run 1", "pick Adam PerformerPerformForTips Adam",
                "run 1");
            Assert.Contains("event kPerformForTipsAsMagician (Adam)", output);
            Assert.Contains("event kGotTips (Adam)", output);
            Assert.Contains("funds: 20013", output);
        }
    }
}
