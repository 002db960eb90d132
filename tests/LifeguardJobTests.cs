using Xunit;

namespace Start.Tests
{
    public class LifeguardJobTests
    {
        // Beth joins the lifeguards from the computer's listings (seed 7); the work day's beach survey shows on the town's
        // beach, where the player sends her once she leaves the family's talk (she surveys it from 12:30), and, on her
        // phone's sim finder, asks a stranger there (a new townie, sent to the beach). Within the hour the survey's event has
        // the stranger lie injured; Beth, surveying, runs to her and gives CPR, which meets the survey's task and pays her
        // its cash (funds 20000 to 20100); the stranger thanks her.
        [Fact]
        public void ALifeguardGivesCPROnTheBeachAndIsPaid()
        {
            string output = Game.Play(0f, "seed 7", "buy Computer", "answer Gameplay/Occupation/XpBasedCareer:Lifeguard",
                "pick Beth FindActiveJob Computer", "run 3.5", "pick Beth GoToOccupationJobLocation Beach", "run 1",
                "finder Beth Female Adult", "run 3");
            Assert.Contains("queued: Gameplay/Excel/JobsAndTasks/Jobs: on Beach", output);
            Assert.Contains("event kSimCompletedOccupationTask (Beth)", output);
            Assert.Contains("event kGotPaid (Beth)", output);
            Assert.Contains("funds: 20100", output);
        }
    }
}
