using Xunit;

namespace Start.Tests
{
    // Story progression: the town moves on by itself at night, from the start.
    public class StoryTests
    {
        // The player leaves the town alone for two nights: once the Mosses have their jobs, story progression gives the
        // neighbours' couple a baby (the world's sims have their gender preference, so the pair can be chosen as parents).
        [Fact]
        public void StoryProgressionGivesTheNeighboursABaby()
        {
            string output = Game.Play(0, "run 42");
            Assert.Contains("event kGotPregnant (Eve)", output);
        }
    }
}
