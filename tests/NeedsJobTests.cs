using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // The sims' needs fall as the game time runs, after the game stood paused (Game.Play).
    public class NeedsJobTests
    {
        private static float LastHunger(string output, string sim)
        {
            MatchCollection hunger = Regex.Matches(output, sim + @" Hale +hunger +([0-9.]+)");
            return float.Parse(hunger[hunger.Count - 1].Groups[1].Value, CultureInfo.InvariantCulture);
        }

        // A paused start, an hour run while paused, then two at normal speed: every sim of the household gets its
        // heartbeat, and Cleo's needs fall from those she had at the pause.
        [Fact]
        public void EverySimsNeedsFallAfterAPausedStart()
        {
            string output = Game.Play(0, "speed Pause", "run 1", "speed Normal", "run 2");
            string paused = output.Substring(0, output.IndexOf("> speed Normal"));
            string played = output.Substring(output.IndexOf("> speed Normal"));
            foreach (string sim in new string[] { "Adam", "Beth", "Cleo" })
            {
                Assert.Contains("event kSimHeartbeat (" + sim + ")", played);
            }
            Assert.True(LastHunger(played, "Cleo") < LastHunger(paused, "Cleo"), output);
        }

        // The intro tutorial hides Beth and Cleo with their needs full and frozen; once the player quits it, the needs of
        // both fall again.
        [Fact]
        public void TheHiddenSimsNeedsFallAfterTheIntroTutorial()
        {
            string output = Game.Play("-tutorialIntro:on", 0f, "answer yes", "tutorial quit", "speed Normal", "run 2");
            Assert.True(LastHunger(output, "Beth") < 100f, output);
            Assert.True(LastHunger(output, "Cleo") < 100f, output);
        }

        // With no bed Adam is exhausted by 04:00: talking with the family through the night, he passes out where he
        // stands before 06:00, asleep, and his hour over he gets up again before 06:45 (reports every quarter of an hour
        // from 06:00 to 07:15). He eats pemmican at the start: since the boot's first draws moved he starts with more
        // energy, and unfed he starved (05:15) before his exhaustion made him pass out.
        [Fact]
        public void TheExhaustedAdamPassesOutAndGetsUpAgain()
        {
            string output = Game.Play(0, "buy Pemmican", "pick Adam EatMorsel Pemmican", "run 22", "run 0.25", "run 0.25",
                "run 0.25", "run 0.25", "run 0.25", "run 0.25");
            string[] doing = Regex.Matches(output, @"Adam Hale .*doing: (.*)").Select(m => m.Groups[1].Value).ToArray();
            int passedOut = System.Array.FindIndex(doing, d => d.Contains("BuffExhausted/PassOut"));
            Assert.Contains("event kSimPassedOut (Adam)", output);
            Assert.True(passedOut >= 0 && doing.Skip(passedOut).Any(d => !d.Contains("PassOut")), output);
        }
    }
}
