using Xunit;

namespace Start.Tests
{
    // The performers on the phone, as a player hires one (Game.Play).
    public class PerformerJobTests
    {
        // At 09:00 Adam opens the phone's services and answers Magician: the list offers the magician, who comes to the
        // Hales' lot, does his tricks and is paid when the show is done (funds 20000 to 19950).
        [Fact]
        public void AMagicianHiredOnThePhoneComesPerformsAndIsPaid()
        {
            string output = Game.Play(0, "run 1", "answer Magician", "answer cancel", "pick Adam CallServices PhoneCell",
                "run 3");
            Assert.Contains("services: picked Ui/Caption/Services/Service:Magician", output);
            Assert.Contains("event kOrderedService (Adam)", output);
            Assert.Contains("event kPerformedTrick", output);
            Assert.Contains("notice: Gameplay/Services/ServiceDone:NPC", output);
            Assert.Contains("funds: 19950", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
