using Xunit;

namespace Start.Tests
{
    // Create-a-Sim from the start: the player's CAS actions through the CAS logic.
    public class CasTests
    {
        // In CAS the player makes a man and a woman, names them and picks their traits; Done saves the household, which
        // is kept with both sims, their ages, names and traits, and the game goes back to live mode.
        [Fact]
        public void CasMakesAHouseholdOfTwoWithNamesAndTraits()
        {
            string output = Game.Play(0f, "mode cas", "casadd Adult Male", "casname Jon Reed", "castraits Loner Neat Genius",
                "casadd Adult Female", "casname Ann Reed", "castraits Friendly Athletic Clumsy", "casdone");
            Assert.Contains("cas: sim 2 of the household, Adult Female", output);
            Assert.Contains("cas done: state live", output);
            Assert.Contains("Jon Reed (Adult Male: Loner Neat Genius): household Reed", output);
            Assert.Contains("Ann Reed (Adult Female: Friendly Athletic Clumsy): household Reed", output);
        }
    }
}
