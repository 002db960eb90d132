using Xunit;

namespace Start.Tests
{
    public class SingerTipsJobTests
    {
        // Adam joins the singers from the computer's listings, walks to the town square and performs for tips there: he
        // sets out his boom box and sings song after song, each song a trick of his performance; the neighbours who come
        // to watch tip him when a song ends. With the game's random numbers re-seeded after the boot (seed 76: under seed 28,
        // as under all the seeds 1-75 tried, since the social commodity changes are interpolated and the demographic weights
        // differ, no watcher tips within the two songs) the neighbours Dan and Eve, met on the square, watch the first song and
        // one of them tips him at the second's end, by 11:30 (a tip of 12): the household's funds go up.
        [Fact]
        public void ASingerPerformingForTipsOnTheTownSquareSingsAndIsTipped()
        {
            string output = Game.Play(0f, "seed 76", "buy Computer", "answer Gameplay/Occupation/XpBasedCareer:SingerCareer",
                "pick Adam FindActiveJob Computer", "run 0.5", "pick Adam VisitCommunityLot TownSquare", "run 1", "pick Adam PerformerPerformForTips Adam",
                "run 2");
            Assert.DoesNotContain("Script error", output);
            Assert.Contains("event kPerformForTipsAsSinger (Adam)", output);
            Assert.Contains("event kPerformedSong (Adam)", output);
            Assert.Contains("event kGotTips (Adam)", output);
            Assert.Contains("funds: 20012", output);
        }
    }
}
