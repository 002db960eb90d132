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

        // Tired after a day at home, Adam and Beth go to China in the evening and come home from the HUD: back where their home
        // world left them, the two drive home from the farthest lot with their needs set anew (the return home sequence, a
        // home-world alarm), and at home they eat the pemmican bought there.
        [Fact]
        public void HomeFromATripTheFamilyLivesAtHome()
        {
            string output = Game.Play(0f, "buy Bed 20 14", "buy Bed 24 14", "buy Bed 28 14", "run 10", "answer 1 3 Beth", "answer yes",
                "pick Adam CallPlanVacation PhoneCell", "run 2", "gohome", "run 1", "buy Pemmican", "buy Pemmican", "buy Pemmican", "run 2");
            int home = output.IndexOf("world SunsetValley: household Hale: Adam home on Home, Beth home on Home, Cleo home on Home");
            Assert.True(home > 0, output);
            Assert.Contains("GoHome", output.Substring(home));
            string hours = output.Substring(output.LastIndexOf("> run 2"));
            Assert.Matches(@"(Adam|Beth) likes:[^\n]*moodlets:[^\n]*CarbedUp", hours);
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
            // Adam alone in China, home; once his WentToLocation (four hours) is over, France with Beth: both are there.
            string output = Game.Play(0f, "answer 1 3", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 3", "gohome", "run 5",
                "answer 3 3 Beth", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 3", "run 1");
            Assert.Contains("world SunsetValley: household Hale: Adam home on Home, Beth home on Home, Cleo home on Home", output);
            Assert.Contains("world France: household Hale: Adam at the base camp, Beth at the base camp", output);
            Assert.DoesNotContain("Script error", output);
        }

        // Adam leaves for China early on Tuesday and comes home from the HUD on Wednesday before dawn: that morning the school
        // bus comes for Cleo and she attends school (the home world's alarms, the bus's among them, go on at home). Picked at
        // 02:00, the trip waits for Adam to come to from passing out, exhausted: he drives off near 03:00, so the HUD's
        // go-home is pressed two hours on, once he is at the base camp; home at 04:17, Cleo is at school by 08:17.
        [Fact]
        public void HomeFromATripTheSchoolBusTakesCleoToSchoolTheNextMorning()
        {
            string output = Game.Play(0f, "run 18", "answer 1 3", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 2", "gohome", "run 6");
            int home = output.IndexOf("world SunsetValley: household Hale: Adam home on Home, Beth home on Home, Cleo home on Home");
            Assert.True(home > 0, output);
            Assert.Contains("notice: Gameplay/Objects/Vehicles/CarpoolManager:SchoolBusComing", output.Substring(home));
            Assert.Matches(@"Cleo Hale [^\n]*doing: [^\n]*SchoolAttend", output.Substring(home));
            Assert.DoesNotContain("Script error", output);
        }

        // Two visits to the future: the first, an hour, must leave no day alarm in the future's save; the second, from Monday 09:58
        // there to past its midnight, counts its own day 2 alone, so home the clock has moved on two days, Tuesday to Thursday.
        [Fact]
        public void ASecondVisitToTheSameWorldCountsItsDaysFromItsOwnArrival()
        {
            string output = Game.Play(0f, "buy TimePortal 14 14", "answer yes", "pick Adam TravelToFuture TimePortal", "run 1", "pick Adam TravelHome TimePortal",
                "run 1", "answer yes", "pick Adam TravelToFuture TimePortal", "run 16", "pick Adam TravelHome TimePortal", "run 1");
            int home = output.LastIndexOf("world SunsetValley: household Hale");
            Assert.True(home > output.LastIndexOf("world FutureWorld"), output);
            Assert.StartsWith("== Thursday", output.Substring(output.IndexOf('\n', home) + 1));
            Assert.DoesNotContain("Script error", output);
        }

        // Home from a day in China, Adam has WentToLocation, and while it lasts the planner refuses him a new trip.
        [Fact]
        public void HomeFromATripAdamRecoversAndCannotPlanAnother()
        {
            string output = Game.Play(0f, "answer 1 3", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 3", "gohome", "run 1",
                "answer 1 1", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 1");
            int home = output.IndexOf("world SunsetValley: household Hale");
            Assert.True(home > 0, output);
            Assert.Matches(@"Adam likes:[^\n]*moodlets:[^\n]*WentToLocation", output.Substring(home));
            Assert.Contains("refused: Gameplay/Objects/Electronics/Phone:CallPlanVacation (Gameplay/Visa/TravelUtil:RecoveringFromVacation)", output);
            Assert.Equal(1, Regex.Matches(output, "world China").Count);
        }

        // Adam takes Cleo to China for a day and they come home from the HUD: the child has WentToLocation as he has.
        [Fact]
        public void HomeFromATripTheChildHasWentToLocationToo()
        {
            string output = Game.Play(0f, "answer 1 1 Cleo", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 3", "gohome", "run 1");
            Assert.Contains("world China: household Hale: Adam at the base camp, Cleo at the base camp", output);
            int home = output.IndexOf("world SunsetValley: household Hale");
            Assert.True(home > 0, output);
            Assert.Matches(@"Cleo likes:[^\n]*moodlets:[^\n]*WentToLocation", output.Substring(home));
        }
    }
}
