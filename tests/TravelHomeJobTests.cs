using Xunit;

namespace Start.Tests
{
    // What a household spends away comes home with it.
    public class TravelHomeJobTests
    {
        [Fact]
        public void BethOrdersAPizzaAbroadAndTheHouseholdIsHomeWithTheFundsItCameBackWith()
        {
            // A day in China paid (20000 -> 19630); abroad Beth orders a pizza on her phone (19630 -> 19580); she goes home early
            // from the HUD and the household's funds at home are 19580, a day after it left.
            string output = Game.Play(0f, "answer 1 1", "answer yes", "pick Beth CallPlanVacation PhoneCell", "run 1.5", "answer PizzaDelivery",
                "pick Beth CallServices PhoneCell", "run 4", "gohome", "run 1", "run 1");
            Assert.Contains("event kOrderedService (Beth)", output);
            int home = output.IndexOf("world SunsetValley: household Hale");
            Assert.True(home > 0, output);
            Assert.Contains("funds: 19580", output.Substring(0, home));
            Assert.Contains("== Tuesday 09:20  funds: 19580", output.Substring(home));
            Assert.DoesNotContain("Script error", output);
        }
    }
}
