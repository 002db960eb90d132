using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // The computer a player buys, each job in a fresh game of its own (Game.Play, from seed 1).
    public class ComputerTests
    {
        private static int[] Funds(string output)
        {
            MatchCollection matches = Regex.Matches(output, @"== \w+ \d\d:\d\d  funds: (\d+)");
            int[] funds = new int[matches.Count];
            for (int i = 0; i < matches.Count; i++)
            {
                funds[i] = int.Parse(matches[i].Groups[1].Value);
            }
            return funds;
        }

        // Adam writes a novel on a bought computer and learns Writing (the skill's notice), gaining a level within two hours.
        [Fact]
        public void WritingOnTheComputerTeachesWriting()
        {
            string output = Game.Play(0f, "buy Computer", "pick Adam WriteNovel Computer", "run 2", "run 0.1");
            Assert.Contains("event kStartedWritingNovel (Adam)", output);
            Assert.Contains("notice: Gameplay/Excel/Skills/SkillList:WritingDescription", output);
            Assert.Contains("event kSkillLevelUp (Adam)", output);
        }

        // Adam buys ten shares of the one stock known at the start (the price is what the funds lose), then sells them
        // all, and the funds get the shares' price back.
        [Fact]
        public void StocksBoughtAndSoldOnTheComputerMoveTheFunds()
        {
            string output = Game.Play(0f, "buy Computer", "answer 10", "pick Adam BuyStocks Computer", "run 0.3",
                "pick Adam SellAllStocks Computer", "run 0.3", "run 0.1");
            Assert.Contains("StocksManager:TradedStocksDialogText", output);
            Assert.Matches("StocksManager:Sold(Profit|Loss)DialogText", output);
            int[] funds = Funds(output);
            Assert.Equal(3, funds.Length);
            Assert.True(funds[1] < funds[0]);
            Assert.True(funds[2] > funds[1]);
        }

        // Beth looks at the job listings on the computer and joins the first career the career selection offers.
        [Fact]
        public void AJobFromTheComputersListingsIsJoined()
        {
            string output = Game.Play(0f, "buy Computer", "answer 1", "pick Beth FindJob Computer", "run 0.5", "run 0.1");
            Assert.Contains("dialog: CareerSelection (accepted)", output);
            Assert.Contains("event kEventCareerHired (Beth)", output);
            Assert.Matches(@"Beth works: \w+ level 1", output);
        }

        // The newspaper's job listings, as the computer's: Beth joins the first career offered.
        [Fact]
        public void AJobFromTheNewspapersListingsIsJoined()
        {
            string output = Game.Play(0f, "buy Newspaper 12 12", "answer 1", "pick Beth FindJob Newspaper", "run 0.5", "run 0.1");
            Assert.Contains("dialog: CareerSelection (accepted)", output);
            Assert.Contains("event kEventCareerHired (Beth)", output);
        }

        // With the fire station's alarm in place, the computer's active career listings offer the firefighter, and Beth
        // joins from the career selection.
        [Fact]
        public void AnActiveCareerFromTheComputersListingsIsJoined()
        {
            string output = Game.Play(0f, "buy Computer", "buy FireStationAlarm 100 60", "answer 1", "pick Beth FindActiveJob Computer", "run 0.5", "run 0.1");
            Assert.Contains("dialog: CareerSelection (accepted)", output);
            Assert.Contains("event kEventCareerHired (Beth)", output);
            Assert.Contains("notice: Gameplay/Excel/ActiveCareers/ActiveCareers:Firefighter_Description", output);
        }

        // A bought time portal shows on the map; Adam goes through it (the warning accepted) and the household arrives
        // in the future world, at its base camp.
        [Fact]
        public void TheTimePortalTakesTheHouseholdToTheFuture()
        {
            string output = Game.Play(0f, "buy TimePortal 14 14", "map", "answer yes", "pick Adam TravelToFuture TimePortal", "run 1");
            Assert.Contains("tag TimePortal for TimePortal", output);
            Assert.Contains("world FutureWorld: household Hale: Adam at the base camp", output);
        }
    }
}
