using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // The pool and fishing, from the start in a fresh game of their own.
    public class PoolAndFishingTests
    {
        // Adam clicks the ground where a bought fishing spot stands in the pond: Fish is queued from the terrain's pie menu,
        // he walks to the shore, fishes the spot and catches a minnow within two hours.
        [Fact]
        public void AdamFishesASpotInThePondAndCatchesAFish()
        {
            string output = Game.Play(0, "buy FishingSpawner1 37 12", "ground Adam Fish FishingSpawner1", "run 2");
            Assert.Contains("queued: Gameplay/Objects/Fishing:Fish on FishingSpawner1; queue: 1", output);
            Assert.Contains("event kWentFishing (Adam)", output);
            Assert.Contains("event kCaughtFish (Adam)", output);
            Assert.DoesNotContain("Script error", output);
        }

        // Cleo is sent to swim in a bought pool: she walks to its lane and goes in through the pool (its portal), the get-in's
        // dive telling she is in the water.
        [Fact]
        public void CleoGetsIntoABoughtPoolAndSwims()
        {
            string output = Game.Play(0, "buy Pool 24 12", "pick Cleo SwimInPool Pool", "run 0.1", "run 1");
            Assert.Contains("queued: Gameplay/Pools:", output);
            Assert.Contains("doing: Gameplay/Pools:", output);
            Assert.Contains("event kFellInPool (Cleo)", output);
            Assert.DoesNotContain("Script error", output);
        }

        // With no bed, Cleo is exhausted by 04:30 (her energy below -80, before she passes out); sent to swim, she goes in
        // exhausted and starts drowning, and is out of the water, the drowning over, before it can kill her.
        [Fact]
        public void CleoGoesIntoThePoolExhaustedAndStartsDrowning()
        {
            // The panel is read every 1.2 minutes from 04:42: she is in the water, drowning, for a few minutes only.
            List<string> actions = new List<string> { "buy Pool 24 12", "run 20.5", "pick Cleo SwimInPool Pool", "run 0.2" };
            for (int i = 0; i < 10; i++)
            {
                actions.Add("run 0.02");
            }
            string output = Game.Play(0, actions.ToArray());
            Assert.Contains("event kFellInPool (Cleo)", output);
            string[] moodlets = Regex.Matches(output, @"Cleo likes: .*moodlets: (.*)").Select(m => m.Groups[1].Value).ToArray();
            Assert.Contains(moodlets, m => m.Contains("Exhausted") && m.Contains("Drowning"));
            Assert.DoesNotContain("Drowning", moodlets[moodlets.Length - 1]);
            Assert.DoesNotContain("kSimDied (Cleo)", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
