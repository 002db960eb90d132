using Xunit;

namespace Start.Tests
{
    // The jobs of the active careers that had none, each in a fresh game of its own (Game.Play, from seed 1).
    public class DesignerPrivateEyeDoctorJobTests
    {
        // Beth joins the interior designers from the computer's listings (the game's random numbers: seed 9); the work day's job, a redecoration of the
        // neighbours' home, shows on their lot, where the player opens the offer, accepts it and begins the renovation
        // (no client is in her way): buy mode opens on their lot (13:32), the couch she
        // buys there is paid from the job's budget (600 of 1000, the household's funds untouched) and meets the job's task, which pays her its cash (funds 20000 to 20100). Two hours
        // later (15:32), awake from the nap she took after buy mode and in a talk there, the player takes her out of it
        // and she hands the renovation over: Dan takes her in, walks the lot and judges it, and finds no toilet or shower.
        // (Under seed 4, since the social commodity changes are interpolated and story progression's demographic
        // weights differ, the hand-over she begins at 15:04 ends with no judgement of the lot.)
        [Fact]
        public void BethRedecoratesTheNeighboursHomeAndIsPaidForItsTask()
        {
            string output = Game.Play(0f, "buy Computer", "answer Gameplay/Occupation/XpBasedCareer:InteriorDesigner",
                "seed 9", "pick Beth FindActiveJob Computer", "run 4.5", "answer yes", "pick Beth ShowOpportunityDialog Neighbours", "run 1.5",
                "buy Couch 60 20 600", "mode live", "run 2", "cancel Beth", "pick Beth CompleteRenovation Neighbours", "run 2.5");
            Assert.Contains("dialog: OpportunityDialog (accepted)", output);
            Assert.Contains("placed Couch on Neighbours, funds 20100", output);
            Assert.Contains("event kSimCompletedOccupationTask (Beth)", output);
            Assert.Contains("notice: Gameplay/Excel/InteriorDesigner/Strings:InvalidLotConditionTns", output);
        }

        // Adam joins the private eyes from the computer's listings; the private eye's phone call, which the game's random
        // numbers (seed 3) set for the same day (with the family talking, it is answered by 19:30), offers him a
        // case (the missing car), which he accepts; the case picks the salon's lot (a random draw), where his stakeout
        // (picked at 19:30) deters the crime and solves it after midnight: the case pays its 500 (funds 20000 to 20500).
        // (Under seed 6, since the social commodity changes are interpolated and story progression's demographic
        // weights differ, the case he accepts is not on the salon's lot: the stakeout there fails.)
        [Fact]
        public void AdamTakesACaseByPhoneAndIsPaidWhenHisStakeoutSolvesIt()
        {
            string output = Game.Play(0f, "buy Computer", "answer Gameplay/Occupation/XpBasedCareer:PrivateEye",
                "seed 3", "pick Adam FindActiveJob Computer", "run 0.5", "answer yes", "run 11", "pick Adam Stakeout Salon", "run 6.5");
            Assert.Contains("dialog: OpportunityDialog (accepted)", output);
            Assert.Contains("event kSolvedCase (Adam)", output);
            Assert.Contains("notice: Gameplay/Excel/Opportunities/Names:EP2_Case_MissingCar1_Completion", output);
            Assert.Contains("funds: 20500", output);
        }

        // Adam joins the doctors at the hospital (the hire enters his first level, which sets up the career's lot listener);
        // at 14:30 the player sends him to the town square, where at 14:54 he has the
        // sim finder bring a stranger (a new townie); the emergency the game's random numbers (seed 12) roll there starts
        // right after with Dan as its victim, and the player, after its notice, picks Give Medical Attention on him (offered
        // on the community lot, its tuning's lot): Adam treats him and the emergency ends in success. Re-seeded with seed 10
        // after the boot, where Adam is idle at 14:30 (under seed 1, since the social commodity changes are interpolated and
        // story progression's demographic weights differ, he is in a talk then and, cancelled, is not offered the visit).
        [Fact]
        public void ADoctorGivesMedicalAttentionInAnEmergency()
        {
            string output = Game.Play("-tutorialIntro:off", 0f, "seed 10", "pick Adam JoinCareerMedical Hospital", "run 6.5",
                "cancel Adam", "seed 12", "pick Adam VisitNamedLot TownSquare", "run 0.4", "finder Adam Female Adult Virgo", "run 0.03",
                "pick Adam SituationSocial+Definition Dan", "run 1.1");
            Assert.Matches(@"MedicalEmergencySituation:MedicalEmergencyStartTNS[\s\S]*Notifications:GiveMedicalAttentionSuccess", output);
            Assert.Contains("event kDoctorHelpedSimInMedicalEmergency (Adam)", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
