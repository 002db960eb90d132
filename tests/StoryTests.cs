using Xunit;

namespace Start.Tests
{
    // Story progression: the town moves on by itself at night, from the start.
    public class StoryTests
    {
        // The player leaves the town alone for three nights (story progression acts at 1:00): once the Mosses have their
        // jobs, it gives the neighbours' couple a baby (the world's sims have their gender preference, so the pair can be
        // chosen as parents); seen on the first or second night, the third is margin.
        [Fact]
        public void StoryProgressionGivesTheNeighboursABaby()
        {
            string output = Game.Play(0, "run 66");
            Assert.Contains("event kGotPregnant (Eve)", output);
        }
    }
}
