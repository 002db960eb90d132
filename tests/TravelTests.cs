using Xunit;

namespace Start.Tests
{
    // A household's trips: what the sims carry goes with them.
    public class TravelTests
    {
        [Fact]
        public void AdamTakesHisPhoneOnATripAbroad()
        {
            // The planner's first destination for a day; the world changes, and on arrival the inventory stored when he left
            // is made anew: his phone is in it and he calls the services on it abroad.
            string output = Game.Play(0f, "answer 1 1", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 2", "pick Adam CallServices PhoneCell");
            Assert.Contains("world China: household Hale: Adam at the base camp", output);
            Assert.Contains("queued: Gameplay/Objects/Electronics/Phone:CallServices on PhoneCell", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
