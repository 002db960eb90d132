using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // A sim off her lot with nothing there to do, as a player plays it (Game.Play).
    public class IdleJobTests
    {
        // Cleo, a child, backs off from a failed social onto the street at 09:21; autonomy finds nothing there, so she
        // goes home and eats from the delivered pizza box by herself: her hunger at 10:00 is above that at 09:00.
        [Fact]
        public void AChildOffTheLotGoesHome()
        {
            string output = Game.Play(0, "answer PizzaDelivery", "pick Adam CallServices PhoneCell", "run 2");
            MatchCollection hunger = Regex.Matches(output, @"Cleo Hale +hunger +([0-9.]+)");
            Assert.True(float.Parse(hunger[2].Groups[1].Value, CultureInfo.InvariantCulture) > float.Parse(hunger[1].Groups[1].Value, CultureInfo.InvariantCulture), output);
        }

        // Adam, sent to the town square, joins a conversation there; its members speak real socials rather than walking
        // up again to a sim already in it (which succeeds doing nothing): his social at 09:00 is above that at 08:00.
        [Fact]
        public void AConversationAtTheSquareSpeaksRealSocials()
        {
            string output = Game.Play("-tutorialIntro:off", 0, "pick Adam VisitCommunityLot TownSquare", "run 1");
            MatchCollection social = Regex.Matches(output, @"Adam Hale +hunger.* social +([0-9.]+)");
            Assert.True(float.Parse(social[1].Groups[1].Value, CultureInfo.InvariantCulture) > float.Parse(social[0].Groups[1].Value, CultureInfo.InvariantCulture), output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
