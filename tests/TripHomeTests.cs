using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // The way home from a trip: the household is home again, with what it carried.
    public class TripHomeTests
    {
        [Fact]
        public void AOneDayTripEndsAtMidnightWithAdamHomeAndHisPhone()
        {
            // A day in China: at midnight the trip's day is spent, the household travels home and Adam orders a pizza on his phone there.
            string output = Game.Play(0f, "answer 1 1", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 16", "answer PizzaDelivery", "pick Adam CallServices PhoneCell", "run 1");
            Assert.Contains("world China: household Hale: Adam at the base camp", output);
            Assert.Contains("world SunsetValley: household Hale: Adam home on Home, Beth home on Home, Cleo home on Home", output);
            Assert.Contains("event kReturnedFromVacation (Adam)", output);
            // Home again, he likes his family as he did when he left (the home world's relationships are not the trip's).
            Assert.Contains("Adam likes: Beth", output.Substring(output.IndexOf("world SunsetValley: household Hale")));
            Assert.Contains("event kOrderedService (Adam)", output);
            Assert.DoesNotContain("Script error", output);
        }

        [Fact]
        public void AdamCutsAThreeDayTripShortFromTheHud()
        {
            // Home again, his visa panel holds the one day he spent in China.
            string output = Game.Play(0f, "answer 1 3", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 3", "gohome", "run 1", "visa Adam");
            Assert.Contains("going home: the household on day 1", output);
            Assert.Contains("world SunsetValley: household Hale: Adam home on Home, Beth home on Home, Cleo home on Home", output);
            Assert.Contains("visa China: level 0, points 0, days 1", output);
            Assert.DoesNotContain("Script error", output);
        }

        // Tired after a day at home, Adam and Beth go to China in the evening and come home from the HUD: the next evening
        // at home the three of them, back where their home world left them, eat the pemmican bought there, sleep in their
        // beds and chat within the hour, and none of them takes himself home again.
        [Fact]
        public void HomeFromATripTheFamilyLivesAtHome()
        {
            string output = Game.Play(0f, "buy Bed 20 14", "buy Bed 24 14", "buy Bed 28 14", "run 10", "answer 1 3 Beth", "answer yes",
                "pick Adam CallPlanVacation PhoneCell", "run 2", "gohome", "run 1", "buy Pemmican", "buy Pemmican", "buy Pemmican", "run 1");
            int home = output.IndexOf("world SunsetValley: household Hale: Adam home on Home, Beth home on Home, Cleo home on Home");
            Assert.True(home > 0, output);
            string hour = output.Substring(output.LastIndexOf("> run 1"));
            Assert.Equal(3, Regex.Matches(hour.Substring(hour.LastIndexOf("== ")), @"moodlets:[^\n]*CarbedUp").Count);
            Assert.Contains("event kSimFellAsleep", hour);
            Assert.Contains("event kSocialInteraction", hour);
            Assert.DoesNotContain("GoHome", output.Substring(home));
            Assert.DoesNotContain("Script error", output);
        }

        [Fact]
        public void TheHouseholdComesBackFromTheFutureThroughThePortal()
        {
            string output = Game.Play(0f, "buy TimePortal 14 14", "answer yes", "pick Adam TravelToFuture TimePortal", "run 1", "pick Adam TravelHome TimePortal", "run 2");
            Assert.Contains("world FutureWorld: household Hale: Adam at the base camp", output);
            Assert.Contains("world SunsetValley: household Hale: Adam home on Home, Beth home on Home, Cleo home on Home", output);
            Assert.Contains("event kReturnedFromVacation (Adam)", output);
            Assert.DoesNotContain("Script error", output);
        }

        [Fact]
        public void ASecondTripGoesToAnotherPlaceWithAnotherTraveller()
        {
            // Adam alone in China, home; then France with Beth: both are there.
            string output = Game.Play(0f, "answer 1 3", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 3", "gohome", "run 1",
                "answer 3 3 Beth", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 3", "run 1");
            Assert.Contains("world SunsetValley: household Hale: Adam home on Home, Beth home on Home, Cleo home on Home", output);
            Assert.Contains("world France: household Hale: Adam at the base camp, Beth at the base camp", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
