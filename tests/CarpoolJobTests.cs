using Xunit;

namespace Start.Tests
{
    // The school bus and the carpool (Game.Play): they come for the household's student and worker, and take them
    // there and home.
    public class CarpoolJobTests
    {
        // Adam joins Culinary at the Restaurant (9:00-17:00); beds; fed Monday evening and Tuesday morning. On Tuesday the
        // school bus's and the carpool's notices come; Cleo rides the bus to school (07:31-08:31) and attends, finishes
        // at 14:00 and rides it home; Adam rides the carpool to work (by 09:31), works, is paid (17:31-18:31), and rides it
        // home; no script error. Re-seeded (seed 3) after the boot: with seed 1 on, the Mosses wed at the school's lot while
        // Cleo is in class, and the rice-throwing the wedding queues for her keeps her from the bus home. (Under seed 2, since
        // the social commodity changes are interpolated and story progression's demographic weights differ, Cleo meets Dan
        // and Eve on leaving school and walks home, not on the bus.)
        // (The take-home bus invites a rider away from home only when at most one visible interaction is queued.)
        [Fact]
        public void TheBusAndTheCarpoolTakeCleoAndAdamThereAndHome()
        {
            string output = Game.Play(0, "seed 3", "pick Adam JoinCareerCulinary Restaurant", "buy Bed 18 14", "buy Bed 22 14",
                "buy Bed 26 14", "run 11",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "buy Pemmican Beth", "pick Beth EatMorsel Pemmican",
                "buy Pemmican Cleo", "pick Cleo EatMorsel Pemmican", "run 11.5",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "buy Pemmican Beth", "pick Beth EatMorsel Pemmican",
                "buy Pemmican Cleo", "pick Cleo EatMorsel Pemmican", "run 7", "run 5");
            Assert.DoesNotContain("Script error", output);
            Assert.Contains("notice: Gameplay/Objects/Vehicles/CarpoolManager:SchoolBusComing", output);
            Assert.Contains("notice: Gameplay/Objects/Vehicles/CarpoolManager:CarpoolComing", output);
            Assert.Matches(@"event kUsedVehicle \(Cleo\)[\s\S]*Cleo Hale [^\n]*doing: [^\n]*SchoolAttend[\s\S]*event kFinishedSchool \(Cleo\)[\s\S]*event kUsedVehicle \(Cleo\)", output);
            Assert.Matches(@"event kUsedVehicle \(Adam\)[\s\S]*Adam Hale [^\n]*doing: [^\n]*WorkEndShiftStage[\s\S]*event kGotPaid \(Adam\)[\s\S]*event kUsedVehicle \(Adam\)", output);
        }

        // The same after a save and a load on Monday evening: the work-day alarms are never saved, and the load's fix-up
        // sets them again, so on Tuesday the bus and the carpool come and take Cleo to school and Adam to work. Re-seeded with
        // seed 2 after the boot (with seed 1 the Mosses may marry on the school's lot and keep Cleo out of class).
        [Fact]
        public void AfterASaveAndLoadTheBusAndTheCarpoolStillCome()
        {
            string output = Game.Play(0, "seed 2", "pick Adam JoinCareerCulinary Restaurant", "buy Bed 18 14", "buy Bed 22 14",
                "buy Bed 26 14", "run 11", "save Cedar", "load Cedar",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "buy Pemmican Beth", "pick Beth EatMorsel Pemmican",
                "buy Pemmican Cleo", "pick Cleo EatMorsel Pemmican", "run 11.5",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "buy Pemmican Beth", "pick Beth EatMorsel Pemmican",
                "buy Pemmican Cleo", "pick Cleo EatMorsel Pemmican", "run 11");
            Assert.DoesNotContain("Script error", output);
            string afterLoad = output.Substring(output.IndexOf("> load Cedar"));
            Assert.Contains("notice: Gameplay/Objects/Vehicles/CarpoolManager:SchoolBusComing", afterLoad);
            Assert.Contains("notice: Gameplay/Objects/Vehicles/CarpoolManager:CarpoolComing", afterLoad);
            Assert.Matches(@"event kUsedVehicle \(Cleo\)[\s\S]*Cleo Hale [^\n]*doing: [^\n]*SchoolAttend", afterLoad);
            Assert.Matches(@"event kUsedVehicle \(Adam\)[\s\S]*Adam Hale [^\n]*doing: [^\n]*WorkEndShiftStage[\s\S]*event kGotPaid \(Adam\)", afterLoad);
        }
    }
}
