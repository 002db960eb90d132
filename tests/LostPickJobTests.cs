using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // A player's pick queued behind a running social, as a player plays it (Game.Play).
    public class LostPickJobTests
    {
        // At 17:00 Adam is in a social with Beth (she hugs him); the player has him eat the mummy snack bought at his feet
        // (which only a mummy eats of its own accord, so no one else takes it): the pick queues behind the social (queue: 2),
        // the social yields to it and Adam eats the snack within the hour. (At 19:54, since the social commodity changes are
        // interpolated and story progression's demographic weights differ, Adam is in no social: Beth reveals her prank to
        // Cleo, and the pick is queue: 1.)
        [Fact]
        public void APickBehindASocialRunsWithinTheHour()
        {
            string output = Game.Play(0, "run 9", "buy MummySnacks Adam", "pick Adam EatMorsel MummySnacks", "run 1");
            Assert.Matches(@"queued: \S*EatMorsel\S* on MummySnacks; queue: 2[\s\S]*event kAteMummySnack \(Adam\)", output);
        }
    }
}
