using Xunit;

namespace Start.Tests
{
    // The doctor's jobs, in a fresh game (Game.Play, from seed 1).
    public class DoctorJobTests
    {
        // Adam joins the doctors, is fed and put to bed; Tuesday at work the day's job comes, which the game's random
        // numbers (seed 8 that morning) make a free clinic on the town square. The player cancels the work and takes
        // the job: Adam goes there, the session starts as he comes within its broadcaster, patients come and are
        // diagnosed, and the session ends with its notice and his performance. (Under seed 3, since the social
        // commodity changes are interpolated and story progression's demographic weights differ, the day's job comes
        // before 11:00 and is no free clinic on the town square.)
        [Fact]
        public void AdamHoldsAFreeClinicToItsEnd()
        {
            string output = Game.Play("-tutorialIntro:off", 0f, "pick Adam JoinCareerMedical Hospital", "run 9",
                "buy Pemmican Adam", "buy Pemmican Beth", "buy Pemmican Cleo", "pick Adam EatMorsel Pemmican",
                "pick Beth EatMorsel Pemmican", "pick Cleo EatMorsel Pemmican", "buy Bed 20 14", "pick Adam BedSleep Bed", "run 13",
                "seed 8", "buy Pemmican Adam", "buy Pemmican Beth", "buy Pemmican Cleo", "pick Adam EatMorsel Pemmican",
                "pick Beth EatMorsel Pemmican", "pick Cleo EatMorsel Pemmican", "run 5", "run 4", "cancel Adam", "run 0.3",
                "pick Adam GoToOccupationJobLocation+Definition TownSquare", "run 4");
            Assert.Matches(@"FreeClinicSessionSituation/RouteEveryoneToLot:Tns1GetToLocation[\s\S]*Tns2VaccinationSessionStarting[\s\S]*FreeClinicSessionSituation:TnsVaccinationSessionOver", output);
            Assert.DoesNotContain("Script error", output);
        }

        // Beth joins the doctors (careers/t11_j7_docjob_c's course, seed 6243 after seed 1); Tuesday at 09:00 the
        // game's random numbers (seed 5 then) make the day's job a house call, which the player takes from its notice
        // (11:00): the job's lot is the neighbours', the patient Dan Moss walks to its mailbox and is ready by 11:30,
        // and Beth's follow-up exam on him (asked at 12:15) ends it, with its notice, the task completed and her
        // performance (1.0 -> 21.0). (Under seed 4, since the social commodity changes are interpolated and story
        // progression's demographic weights differ, the day's job is a free clinic; under seed 5 an exam asked at
        // 13:00, as before, is dropped and the job is not done.)
        [Fact]
        public void BethsHouseCallEndsWithTheFollowUpExam()
        {
            string output = Game.Play("-tutorialIntro:off", 0f, "seed 6243", "pick Cleo JoinCareerMilitary MilitaryBase",
                "pick Beth JoinCareerMedical Hospital", "pick Adam JoinCareerJournalism BusinessAndJournalism", "run 10",
                "buy Pemmican Adam", "buy Pemmican Beth", "buy Pemmican Cleo", "pick Adam EatMorsel Pemmican",
                "pick Beth EatMorsel Pemmican", "pick Cleo EatMorsel Pemmican", "buy Bed 18 22", "pick Beth BedSleep Bed", "run 12",
                "buy Pemmican Adam", "buy Pemmican Beth", "buy Pemmican Cleo", "pick Adam EatMorsel Pemmican",
                "pick Beth EatMorsel Pemmican", "pick Cleo EatMorsel Pemmican", "run 3", "seed 5", "run 1", "run 1",
                "notice NewActiveCareerJob", "run 0.5", "run 0.5", "notice NewActiveCareerJob", "run 0.25",
                "pick Beth GiveFollowUpExamInteraction+Definition Dan", "run 2");
            Assert.Matches(@"Notifications:ReadyForFollowUpExam[\s\S]*Notifications:FollowUpExam(Ok|Ill)", output);
            Assert.Contains("kSimCompletedOccupationTask (Beth)", output);
            Assert.Contains("Beth works: Medical level 1, performance 21.0", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
