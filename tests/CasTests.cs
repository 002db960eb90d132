using Xunit;

namespace Start.Tests
{
    // Create-a-Sim from the start: the player's CAS actions through the CAS logic.
    public class CasTests
    {
        // In CAS the player makes a man and a woman, names them and picks their traits; Done saves the household to the
        // bin, the game goes back to live mode, and in edit town the household moves from the bin onto a lot, where both
        // sims appear with their names and traits.
        [Fact]
        public void CasMakesAHouseholdOfTwoWithNamesAndTraitsThatMovesIn()
        {
            string output = Game.Play(0f, "mode cas", "casadd Adult Male", "casname Jon Reed", "castraits Loner Neat Genius",
                "casadd Adult Female", "casname Ann Reed", "castraits Friendly Athletic Clumsy", "casdone",
                "answer 2", "mode edittown", "place Reed ForSale");
            Assert.Contains("cas: sim 2 of the household, Adult Female", output);
            Assert.Contains("cas done: state live", output);
            Assert.Contains("placed: IsSuccesfull, Reed home on For sale", output);
            Assert.Contains("Jon Reed (Adult Male: Loner Neat Genius) on For sale", output);
            Assert.Contains("Ann Reed (Adult Female: Friendly Athletic Clumsy) on For sale", output);
        }
    }
}
