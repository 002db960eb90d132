using Xunit;

namespace Start.Tests
{
    // A sim moved aside by a conversation, as a player plays it (Game.Play).
    public class StrandedJobTests
    {
        // In seed 21's course Cleo leaves a conversation and backs off the home lot onto the street at 09:00 (RouteAway);
        // out of the conversation she is out of its group, so she goes home and is socializing there by 12:00.
        [Fact]
        public void ASimMovedAsideGoesHome()
        {
            string output = Game.Play(0, "seed 21", "run 4");
            Assert.Contains("doing: RouteAway", output);
            Assert.Matches(@"Cleo Hale [^\n]*doing: Gameplay/Excel/Socializing", output.Substring(output.IndexOf("Monday 12:00")));
        }
    }
}
