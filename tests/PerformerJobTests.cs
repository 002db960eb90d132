using System.Text.RegularExpressions;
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

        // A turntable bought on the Hales' lot; re-seeded after the boot (seed 3: with seed 1, now that conversations speak
        // real socials, and with seed 6 since the boot's first draws moved, the coin flip makes a male DJ), at 09:00 Adam
        // hires the DJ on the phone: she comes at 10:00, plays her sets on it until her show is over, is paid (funds 20000
        // to 19950 by 12:00) and drives off.
        [Fact]
        public void ADjHiredOnThePhonePlaysTheTurntableIsPaidAndLeaves()
        {
            string output = Game.Play(0, "seed 3", "buy DjTurntable", "run 1", "answer DJ", "answer cancel",
                "pick Adam CallServices PhoneCell", "run 3");
            Assert.Contains("placed DjTurntable on Home", output);
            Assert.Contains("services: picked Ui/Caption/Services/Service:DJ", output);
            Assert.Contains("event kUsedObect (Gameplay/SimNames/FemaleName:Name0)", output);
            Assert.Contains("notice: Gameplay/Services/ServiceDone:NPC", output);
            Assert.Equal(2, Regex.Matches(output, @"event kUsedVehicle \(Gameplay/SimNames/FemaleName:Name0\)").Count);
            Assert.Contains("funds: 19950", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
