using Xunit;

namespace Start.Tests
{
    // Active careers from the start, each job in a fresh game of its own (Game.Play, from seed 1).
    public class ActiveCareerTests
    {
        // The fire station's alarm is placed; Adam joins the firefighters from the fire station's lot menu (the offer is accepted); before
        // two hours without instructions send him home, the player has him maintain the station's alarm (Handiness comes at its
        // hourly rate, short of a level), so he is at the station when
        // the work day's emergency, a rescue at the town hall, sets the alarm off and shows on the map: the player sends him to it on
        // the town square; he goes in, comes out with the job done, paid and promoted. The hours leave room for his (random) traits
        // to delay him on the way.
        [Fact]
        public void AdamJoinsTheFirefightersAndAnswersARescue()
        {
            string output = Game.Play(0f, "buy FireStationAlarm 94 54", "pick Adam JoinFirefighterActiveCareer FireStation", "answer yes", "run 1.9",
                "pick Adam MaintainObject FireStationAlarm", "run 1.9", "pick Adam GoToOccupationJobLocation TownSquare", "run 5");
            Assert.Contains("event kCareerNewJob (Adam)", output);
            Assert.Contains("event kMaintainedObject (Adam)", output);
            Assert.DoesNotContain("Adam skills: Handiness", output);
            Assert.Contains("event kEnteredRabbithole (Adam)", output);
            Assert.Contains("event kOccupationJobCompleted (Adam)", output);
            Assert.Contains("event kExitedRabbithole (Adam)", output);
            Assert.Contains("event kGotPaid (Adam)", output);
            Assert.Contains("CareerLevels:Firefighter2_Description", output);
        }

        // Adam joins the ghost hunters from the computer's listings; the work day's job, an investigation at the town hall,
        // shows at the town square, where the player sends him: he goes in, comes out with the job done, paid.
        [Fact]
        public void AdamJoinsTheGhostHuntersAndInvestigatesAHaunting()
        {
            string output = Game.Play(0f, "buy Computer", "answer Gameplay/Occupation/XpBasedCareer:GhostHunter", "pick Adam FindActiveJob Computer",
                "run 5", "pick Adam GoToOccupationJobLocation+Definition TownSquare", "run 3");
            Assert.Contains("event kEventCareerHired (Adam)", output);
            Assert.Contains("event kEnteredRabbithole (Adam)", output);
            Assert.Contains("event kOccupationJobCompleted (Adam)", output);
            Assert.Contains("event kGotPaid (Adam)", output);
        }
    }
}
