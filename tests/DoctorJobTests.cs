using Xunit;

namespace Start.Tests
{
    // The doctor's jobs, in a fresh game (Game.Play, from seed 1).
    public class DoctorJobTests
    {
        // Adam joins the doctors, is fed and put to bed; Tuesday at work the day's job comes, which the game's random
        // numbers (seed 9 that morning) make a free clinic on the town square. The player cancels the work and
        // takes the job: Adam goes there, the session starts as he comes within its broadcaster, patients come and are
        // diagnosed, and the session ends with its notice and his performance.
        [Fact]
        public void AdamHoldsAFreeClinicToItsEnd()
        {
            string output = Game.Play("-tutorialIntro:off", 0f, "pick Adam JoinCareerMedical Hospital", "run 9",
                "buy Pemmican Adam", "buy Pemmican Beth", "buy Pemmican Cleo", "pick Adam EatMorsel Pemmican",
                "pick Beth EatMorsel Pemmican", "pick Cleo EatMorsel Pemmican", "buy Bed 20 14", "pick Adam BedSleep Bed", "run 13",
                "seed 9", "buy Pemmican Adam", "buy Pemmican Beth", "buy Pemmican Cleo", "pick Adam EatMorsel Pemmican",
                "pick Beth EatMorsel Pemmican", "pick Cleo EatMorsel Pemmican", "run 5", "run 4", "cancel Adam", "run 0.3",
                "pick Adam GoToOccupationJobLocation+Definition TownSquare", "run 4");
            Assert.Matches(@"FreeClinicSessionSituation/RouteEveryoneToLot:Tns1GetToLocation[\s\S]*Tns2VaccinationSessionStarting[\s\S]*FreeClinicSessionSituation:TnsVaccinationSessionOver", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
