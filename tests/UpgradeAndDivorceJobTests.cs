using Xunit;

namespace Start.Tests
{
    // Faults in what the pie menu offers (an upgrade, Divorce), played as a player plays them (Game.Play).
    public class UpgradeAndDivorceJobTests
    {
        // Beth (Handy) is refused the fire alarm's upgrade at Handiness 0 (its tuning's threshold), reads the Handiness book, then
        // upgrades the alarm: no script error, the upgrade is offered no more, and her next pick (the first book row) runs.
        [Fact]
        public void AHandySimUpgradesTheFireAlarm()
        {
            string output = Game.Play(0, "buy FireStationAlarm 16 24", "buy BookshelfBasic 20 22", "pick Beth UpgradeFireAlarm FireStationAlarm",
                "answer Handiness1", "pick Beth Bookshelf_Read BookshelfBasic", "run 3", "pick Beth UpgradeFireAlarm FireStationAlarm", "run 2",
                "pick Beth UpgradeFireAlarm FireStationAlarm", "answer 1", "pick Beth Bookshelf_Read BookshelfBasic", "run 1");
            Assert.DoesNotContain("Script error", output);
            Assert.Contains("UpgradeFireAlarm+Definition (Tuning_SkillTooLow)", output);
            Assert.Contains("event kUpgradedObject (Beth)", output);
            Assert.Contains("UpgradeFireAlarm+Definition (Def_TestFailed)", output);
            Assert.Matches(@"picked: Gameplay/Excel/Books/BookSkill:Cooking1\n  queued[\s\S]*Beth skills: [^\n]*Cooking", output);
        }

        // Divorce is not in the menu of Adam and Beth unmarried; once they are married it is, and it ends the marriage.
        [Fact]
        public void DivorceIsOfferedOnlyBetweenSpouses()
        {
            string output = Game.Play(0, "pick Adam Divorce Beth", "traits Adam Inappropriate", "pick Adam Flirt Beth", "pick Adam Flirt Beth", "run 0.2",
                "pick Adam FirstKiss Beth", "run 0.2", "pick Adam ProposeGoingSteady Beth", "run 0.2", "pick Adam ProposeMarriage Beth",
                "run 0.15", "pick Adam HavePrivateWedding Beth", "run 2.2", "pick Adam Divorce Beth", "run 1");
            Assert.Matches(@"> pick Adam Divorce Beth\n  not in the menu", output);
            Assert.Contains("event kMarriage (Beth)", output);
            Assert.Matches(@"> pick Adam Divorce Beth\n(?:  wish[^\n]*\n)*  queued[\s\S]*event kBreakUp \(Adam\)", output);
        }
    }
}
