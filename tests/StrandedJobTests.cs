using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // A sim moved aside by a conversation, as a player plays it (Game.Play).
    public class StrandedJobTests
    {
        // Seed 12, re-seeded after the boot: a sim moved aside off the lot by a failed social kept its role in the group
        // conversation's situation, which rules out going home, and stood idle there, its needs still; a sim leaving a
        // conversation leaves its group situation too, so Adam's bladder runs down between the 09:00 and 11:00 reports.
        [Fact]
        public void ASimMovedAsideGoesHome()
        {
            string output = Game.Play(0, "seed 12", "run 3");
            Assert.NotEqual(AdamsBladder(output, "Monday 09:00"), AdamsBladder(output, "Monday 11:00"));
        }

        private static string AdamsBladder(string output, string report)
        {
            return Regex.Match(output.Substring(output.IndexOf(report)), @"Adam Hale +hunger +\S+ +energy +\S+ +bladder +(\S+)").Groups[1].Value;
        }
    }
}
