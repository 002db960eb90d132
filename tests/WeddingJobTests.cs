using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // A wedding's guests after the ceremony, as a player plays it (Game.Play).
    public class WeddingJobTests
    {
        // The player picks Divorce first (refused to the unmarried), then Adam and Beth have a private wedding at
        // home; Cleo, their guest, throws rice after the ceremony and is stopped with the applause: an hour on she is no
        // longer throwing it.
        [Fact]
        public void TheGuestStopsThrowingRice()
        {
            string output = Game.Play(0, "traits Adam Inappropriate Flirty GreatKisser", "pick Adam Divorce Beth", "pick Adam Flirt Beth",
                "pick Adam Flirt Beth", "run 0.2", "pick Adam FirstKiss Beth", "run 0.2", "pick Adam ProposeGoingSteady Beth", "run 0.2",
                "pick Adam ProposeMarriage Beth", "run 0.15", "pick Adam HavePrivateWedding Beth", "run 2.2", "run 1");
            Assert.Contains("event kMarriage (Beth)", output);
            Assert.Matches(@"Cleo Hale[^\n]*doing: ThrowRice", output);
            MatchCollection cleo = Regex.Matches(output, @"Cleo Hale[^\n]*");
            Assert.DoesNotContain("ThrowRice", cleo[cleo.Count - 1].Value);
        }
    }
}
