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
    }
}
