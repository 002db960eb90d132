using Xunit;

namespace Start.Tests
{
    // A trait's item on another sim, as a player picks it (Game.Play).
    public class ShooJobTests
    {
        // Adam, who dislikes children, is offered the shoo on Cleo, a child: he turns to her and asks her
        // to leave, and she routes away out of the room (seed 2: with seed 1's draws she is in a chat with Beth and stays).
        [Fact]
        public void AdamWhoDislikesChildrenShoosCleoAway()
        {
            string output = Game.Play(0, "traits Adam DislikesChildren", "seed 2", "pick Adam DislikesChildrenTraitShoo Cleo",
                "run 0.05", "run 0.05", "run 0.05");
            Assert.Contains("queued: DislikesChildrenTraitShoo on Cleo", output);
            Assert.Matches(@"Adam Hale .*doing: TurnToFaceAndAskToLeave", output);
            Assert.Matches(@"Cleo Hale .*doing: RouteAway", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
