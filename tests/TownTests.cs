using Xunit;

namespace Start.Tests
{
    // The town's services, each called from the phone as a player would, in a fresh game of its own.
    public class TownTests
    {
        // The maid comes from the services window, cleans the trash pile away and is paid from the household's funds.
        [Fact]
        public void AMaidCalledFromThePhoneCleansAndIsPaid()
        {
            string output = Game.Play(0, "buy TrashPile", "answer Maid", "pick Adam CallServices PhoneCell", "run 9");
            Assert.Contains("event kOrderedService (Adam)", output);
            Assert.Contains("event kCleanedOrThrewAwayObject", output);
            Assert.Contains("funds: 19950", output);
            Assert.Contains("notice: Gameplay/Services/ServiceDone:NPC", output);
        }

        // The pizza courier drives in, leaves the pizza box on the lot and is paid.
        [Fact]
        public void APizzaOrderedFromThePhoneIsDeliveredAndPaid()
        {
            string output = Game.Play(0, "answer PizzaDelivery", "pick Adam CallServices PhoneCell", "run 3", "pick Adam PickUp PizzaBox");
            Assert.Contains("funds: 19950", output);
            Assert.Contains("notice: Gameplay/Services/ServiceDone:NPC", output);
            Assert.DoesNotContain("no target PizzaBox", output);
        }
    }
}
