using Xunit;

namespace Start.Tests
{
    // The active careers beside the firefighter, and the university student's laptop, each job in a fresh game of its own
    // (Game.Play, from seed 1).
    public class ActiveCareerJobTests
    {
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

        // Adam, enrolled and moved into the dorm, walks to the town square and eats there (the dorm has no food), then
        // studies for an hour on a laptop: the study is his (kStudied), not the writing of a novel.
        [Fact]
        public void AStudentStudiesOnHisLaptop()
        {
            string output = Game.Play(0f, "answer ok", "answer Science", "answer yes", "pick Adam EnrollInUniversity PhoneCell", "run 16",
                "pick Adam VisitCommunityLot TownSquare", "run 1", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 1",
                "buy ComputerLaptop Adam", "pick Adam Study ComputerLaptop", "run 2");
            Assert.Contains("queued: Gameplay/Objects/Electronics/Computer:Study on ComputerLaptop", output);
            Assert.Contains("event kStudied (Adam)", output);
            Assert.DoesNotContain("event kStartedWritingNovel (Adam)", output);
        }
    }
}
