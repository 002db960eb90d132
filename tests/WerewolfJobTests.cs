using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // The werewolf story progression makes, in a fresh game of its own (Game.Play, from seed 1).
    public class WerewolfJobTests
    {
        // In the first night story progression makes a neighbour a werewolf and the full moon changes him: his wolf
        // outfit is built from the one he wears and the wolf uniform, and keeps his age, so Adam is still offered the
        // greeting for a grown-up neighbour afterwards, here the celebrities' (with the uniform's blank age, he was
        // offered nothing). Re-seeded with seed 2 after the boot, where both neighbours are celebrities when Adam greets them
        // (under seed 1 Eve, now the werewolf, is offered the ordinary greetings, not the celebrities').
        [Fact]
        public void TheWerewolfKeepsHisAgeInTheFullMoonsChange()
        {
            string output = Game.Play(0, "seed 2", "run 18.5", "pick Adam GreetCelebrity Dan", "pick Adam GreetCelebrity Eve");
            Assert.Matches(@"event kTransformation \((?:Dan|Eve)\)", output);
            Assert.Contains("GreetCelebrity on Dan", output);
            Assert.Contains("GreetCelebrity on Eve", output);
            Assert.DoesNotContain("Script error", output);
        }

        // Changed by the full moon, the werewolf stays a wolf through the night: the change's clip turns him and the clip
        // back is never played, so he changes once (with the event back fired by every clip, he was human again at once
        // and the full moon changed him three or four times an hour). Re-seeded with seed 4 after the boot, where Dan is
        // the one werewolf (under seed 1 story progression now makes Eve the werewolf).
        [Fact]
        public void TheFullMoonsWerewolfChangesOnceAndStaysAWolf()
        {
            string output = Game.Play(0, "seed 4", "run 21");
            MatchCollection changes = Regex.Matches(output, @"event kTransformation \(.*");
            Assert.Single(changes);
            Assert.Equal("event kTransformation (Dan)", changes[0].Value.TrimEnd());
            Assert.DoesNotContain("Script error", output);
        }
    }
}
