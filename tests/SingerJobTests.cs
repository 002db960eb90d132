using Xunit;

namespace Start.Tests
{
    // The singer's job, in a fresh game of its own (Game.Play, from seed 1).
    public class SingerJobTests
    {
        // Adam joins the singers from the computer's listings; his shift runs from 18:00 into the night, when story
        // progression gives a neighbour a job, for which a celebration singagram is offered him. Once he has woken from
        // passing out (02:30), the player presses the offer's Perform Job: he goes to the neighbour, sings it, and is paid
        // the task and the job (funds 20000 to 20200). The full moon (about 20:00) makes zombies of the neighbours Dan and
        // Eve; a zombie cannot wait for the singer (WaitForSim), which leaves the job, so the game is re-seeded at 18:30
        // (seed 2) for a night in which no wait is pushed on the neighbour before Adam sings.
        [Fact]
        public void AdamIsOfferedASingagramSingsItAtTheNeighboursAndIsPaid()
        {
            string output = Game.Play(0f, "buy Computer 16 18", "answer Gameplay/Occupation/XpBasedCareer:SingerCareer",
                "pick Adam FindActiveJob Computer", "run 8.5", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 2",
                "seed 2", "run 8",
                "notice SingerCareer:kCareerNewJob", "run 1");
            Assert.Contains("notice: Gameplay/PerformanceCareers/SingerCareer:kCareerNewJob", output);
            Assert.Contains("pressed: Gameplay/Excel/JobsAndTasks/Jobs:PerformJobTnsButtonText", output);
            Assert.Contains("event kSimCompletedOccupationTask (Adam)", output);
            Assert.Contains("event kOccupationJobCompleted (Adam)", output);
            Assert.Contains("funds: 20200", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
