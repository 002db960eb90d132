using Xunit;

namespace Start.Tests
{
    // The werewolf story progression makes, in a fresh game of its own (Game.Play, from seed 1).
    public class WerewolfJobTests
    {
        // In the first night story progression makes a neighbour a werewolf and the full moon changes him: his wolf
        // outfit is built from the one he wears and the wolf uniform, and keeps his age, so Adam is still offered the
        // greeting for a grown-up neighbour afterwards, here the celebrities' (with the uniform's blank age, he was
        // offered nothing).
        [Fact]
        public void TheWerewolfKeepsHisAgeInTheFullMoonsChange()
        {
            string output = Game.Play(0, "run 18.5", "pick Adam GreetCelebrity Dan", "pick Adam GreetCelebrity Eve");
            Assert.Matches(@"event kTransformation \((?:Dan|Eve)\)", output);
            Assert.Contains("GreetCelebrity on Dan", output);
            Assert.Contains("GreetCelebrity on Eve", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
