using Xunit;

namespace Start.Tests
{
    // Occults, from the start.
    public class OccultTests
    {
        // Adam eats a mermaid kelp and becomes a mermaid, which is recorded as a life event (a memory, with its notice);
        // Beth rubs a genie lamp and a genie comes out of it.
        [Fact]
        public void KelpMakesAMermaidAndALampReleasesAGenie()
        {
            string output = Game.Play(0, "buy MermadicKelp", "pick Adam Eat MermadicKelp", "buy GenieLamp", "pick Beth Rub GenieLamp", "run 2");
            Assert.Contains("event kBecameOccult (Adam)", output);
            Assert.Contains("notice: Gameplay/Memories/0c227db5:Notification", output);
            Assert.Contains("event kCleanLamp (Beth)", output);
            Assert.Matches(@"event kSimInstantiated \((.*)\)[\s\S]*event kBecameOccult \(\1\)", output);
        }

        // At 1:00 story progression turns a neighbour, as the town has too few vampires.
        [Fact]
        public void StoryProgressionTurnsANeighbourIntoAVampire()
        {
            string output = Game.Play(0, "run 18");
            Assert.Matches(@"event kBecameOccult \((Dan|Eve)\)", output);
        }
    }
}
