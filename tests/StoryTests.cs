using Xunit;

namespace Start.Tests
{
    // Story progression: the town moves on by itself at night, from the start.
    public class StoryTests
    {
        // The player leaves the town alone for its first two nights (story progression acts at 1:00): once the Mosses have their
        // jobs (the first night, after 1:00), it gives the neighbours a child, one added to the household or a baby on the way
        // (the world's sims have their gender preference, so the pair can be chosen as parents); which of the two comes differs
        // from run to run. Re-seeded with seed 7 after the boot, where Eve has a baby on the way the first night, after 02:00
        // (under seed 2, since conversations speak real socials, the Mosses have neither in the two nights).
        [Fact]
        public void StoryProgressionGivesTheNeighboursABaby()
        {
            string output = Game.Play(0, "seed 7", "run 44");
            Assert.Matches(@"event kGotPregnant \(Eve\)|event kGotChildAndAgeTransition \(Eve\)", output);
        }

        // The town's news keeps being told: Beth takes a job (a rumour about her), then she and Adam starve by Tuesday 10:00
        // (seed 10033 after the boot, Beth first); each death is told to the household (SimDied:Starve). Without the gossip
        // table, the rumour of Beth's death threw (KeyNotFound) in the death listener, which was then dropped, and Adam's death
        // went untold.
        [Fact]
        public void BothDeathsAreToldAfterARumourAboutTheFirst()
        {
            string output = Game.Play(0, "seed 10033", "pick Beth JoinCareerBusiness BusinessAndJournalism", "pick Beth VisitCommunityLot TownSquare",
                "pick Cleo VisitCommunityLot TownSquare", "run 30");
            Assert.Matches(@"event kSimDied \(Beth\)[\s\S]*event kSimDied \(Adam\)", output);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(output, "notice: Gameplay/Notifications/SimDied:Starve").Count);
        }
    }
}
