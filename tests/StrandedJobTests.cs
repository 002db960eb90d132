using Xunit;

namespace Start.Tests
{
    // A sim moved aside by a conversation, as a player plays it (Game.Play).
    public class StrandedJobTests
    {
        // Seed 21, re-seeded after the boot: Cleo, in and out of conversations all morning, is still on the home lot
        // socializing at noon and after (a sim leaving a conversation leaves its group situation too).
        [Fact]
        public void ASimMovedAsideGoesHome()
        {
            string output = Game.Play(0, "seed 21", "run 5");
            Assert.Matches(@"Cleo Hale [^\n]*doing: Gameplay/Excel/Socializing", output.Substring(output.IndexOf("Monday 13:00")));
        }
    }
}
