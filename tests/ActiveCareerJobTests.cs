using Xunit;

namespace Start.Tests
{
    // The active careers beside the firefighter, and the university student's laptop, each job in a fresh game of its own
    // (Game.Play, from seed 1).
    public class ActiveCareerJobTests
    {
        // Adam joins the performance artists from the computer's listings, walks to the town square and, from his own menu,
        // performs for tips there: he sets up on the square and does his tricks one after another (each earns him career
        // experience, the way to the levels of the balancing ball and the ring of fire).
        [Fact]
        public void APerformanceArtistPerformsForTipsOnTheTownSquare()
        {
            string output = Game.Play(0f, "buy Computer", "answer Gameplay/Occupation/XpBasedCareer:PerformanceArtistCareer",
                "pick Adam FindActiveJob Computer", "run 0.5", "pick Adam VisitCommunityLot TownSquare", "run 1", "pick Adam PerformerPerformForTips Adam", "run 1.5");
            Assert.Contains("queued: PerformerPerformForTips on Adam", output);
            Assert.Contains("event kPerformForTipsAsPerformanceArtist (Adam)", output);
            Assert.Contains("event kPerformedTrick (Adam)", output);
            Assert.DoesNotContain("Script error", output);
        }

        // A styling station is placed in the town's salon; Adam joins the stylists from the salon's lot menu (the offer is
        // accepted) and starts at the career's first level.
        [Fact]
        public void AdamJoinsTheStylistsAtTheSalon()
        {
            string output = Game.Play(0f, "buy StylingStation 16 96", "answer yes", "pick Adam JoinStylistActiveCareer Salon", "run 1.5");
            Assert.Contains("placed StylingStation on Salon", output);
            Assert.Contains("dialog: CareerSelection (accepted)", output);
            Assert.Contains("event kCareerNewJob (Adam)", output);
            Assert.Contains("CareerLevels:Stylist1_Description", output);
        }

        // Adam joins the stylists at the salon, goes home by himself, and the player has him and his family eat, each
        // from his own inventory, at 17:00 and 06:00 (the lot has no fridge), and sends him to a bed bought for the
        // night (else, exhausted, he passes out through Tuesday morning); on Tuesday the player sends him back to the
        // salon, where a stranger the sim finder found visits and Adam greets her (they never met), so she may be his
        // client: the player sends him to the salon's job and to the styling station, where he colours her hair in the
        // stylist's CAS; the job is done, paid, and he is promoted. Re-seeded with seed 2 after the boot, where the
        // stranger comes by 07:00 and Adam greets her at 08:00 (under seed 1, since the social commodity changes are
        // interpolated and story progression's demographic weights differ, she comes only after 13:00, so at 08:00 she
        // is not in reach).
        [Fact]
        public void AdamGivesHisClientAMakeoverAtTheStylingStation()
        {
            string client = "Gameplay/SimNames/FemaleName:Name0";
            string output = Game.Play(0f, "seed 2", "buy Mailbox 11 11", "buy StylingStation 16 96", "answer yes", "pick Adam JoinStylistActiveCareer Salon",
                "run 9", "buy Pemmican Adam", "buy Pemmican Beth", "buy Pemmican Cleo", "pick Adam EatMorsel Pemmican",
                "pick Beth EatMorsel Pemmican", "pick Cleo EatMorsel Pemmican", "buy Bed 20 14", "pick Adam BedSleep Bed", "run 13",
                "buy Pemmican Adam", "buy Pemmican Beth", "buy Pemmican Cleo", "pick Adam EatMorsel Pemmican", "pick Beth EatMorsel Pemmican",
                "pick Cleo EatMorsel Pemmican", "pick Adam VisitCommunityLot Salon", "run 1",
                "finder Adam Female Adult Virgo", "run 1.5", "pick Adam GreetFriendly " + client, "pick Adam Chat " + client, "run 4",
                "pick Adam GoToOccupationJobLocation+Definition Salon", "run 0.3", "pick Adam GiveMakeover StylingStation", "run 1",
                "cashaircolor", "casdone", "run 1");
            Assert.Contains("cas: hair colour changed", output);
            Assert.Contains("event kGaveMakeover (Adam)", output);
            Assert.Contains("event kOccupationJobCompleted (Adam)", output);
            Assert.Contains("event kEarnedMoneyFromMakeover (Adam)", output);
        }

        // Adam, enrolled and moved into the dorm, walks to the town square and eats there (the dorm has no food), then
        // studies for an hour on a laptop: the study is his (kStudied), not the writing of a novel.
        [Fact]
        public void AStudentStudiesOnHisLaptop()
        {
            string output = Game.Play(0f, "answer ok", "answer Science", "answer yes", "pick Adam CallEnrollInUniversity PhoneCell", "run 16",
                "pick Adam VisitCommunityLot TownSquare", "run 1", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 1",
                "buy ComputerLaptop Adam", "pick Adam Study ComputerLaptop", "run 2");
            Assert.Contains("queued: Gameplay/Objects/Electronics/Computer:Study on ComputerLaptop", output);
            Assert.Contains("event kStudied (Adam)", output);
            Assert.DoesNotContain("event kStartedWritingNovel (Adam)", output);
        }
    }
}
