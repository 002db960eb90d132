using Xunit;

namespace Start.Tests
{
    // The player's part from the start: a second household from Create-a-Sim, a trip for more than the planner, its days by their visas,
    // items named as a whole, and an item placed from the inventory with the hand tool.
    public class PlayerPartJobTests
    {
        // Two households made in Create-a-Sim, each saved to the bin with its own id: the second one placed is the Rooks, not
        // the first made, and the first then goes onto another lot.
        [Fact]
        public void TheSecondHouseholdFromCasIsPlaced()
        {
            string output = Game.Play(0f, "mode cas", "casadd Adult Female", "casname Vera Quill", "casdone",
                "mode cas", "casadd Elder Male", "casname Ned Rook", "casdone",
                "answer 2", "mode edittown", "place Rook ForSale", "evict Moss", "place Quill Neighbours");
            Assert.Contains("placed: IsSuccesfull, Rook home on For sale", output);
            Assert.Contains("  Ned Rook (Elder Male", output);
            Assert.Contains("placed: IsSuccesfull, Quill home on Neighbours", output);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, @"  Vera Quill \(Adult Female[^\n]*\) on "));
        }

        // Beth plans three days in France for herself and Cleo: both go, each charged for (600 for six sim-days, 70 and 10
        // for an adult and a child), Adam stays; the go-home button brings both home.
        [Fact]
        public void BethAndCleoGoOnATripAndComeHome()
        {
            string output = Game.Play(0f, "answer 3 3 Beth Cleo", "answer yes", "pick Beth CallPlanVacation PhoneCell", "run 3", "gohome", "run 2");
            Assert.Contains("world France: household Hale: Beth at the base camp, Cleo at the base camp", output);
            Assert.Contains("funds: 19320", output);
            Assert.Contains("world SunsetValley: household Hale: Adam home on Home, Beth home on Home, Cleo home on Home", output);
        }

        // With no visa for China (3 days at level 0), the planner refuses Beth's seven days there for the three of them and
        // takes three: all three go, charged 2850 (300 a day each in China, and the ages' 70, 70 and 10).
        [Fact]
        public void TheTripsDaysGoUpToTheTravellersVisas()
        {
            string output = Game.Play(0f, "answer 1 7 Adam Cleo Beth", "pick Beth CallPlanVacation PhoneCell",
                "answer 1 3 Adam Cleo", "answer yes", "pick Beth CallPlanVacation PhoneCell", "run 1");
            Assert.Contains("dialog: TripPlanner (cancelled)", output);
            Assert.Contains("world China: household Hale: Adam at the base camp, Beth at the base camp, Cleo at the base camp", output);
            Assert.Contains("funds: 17150", output);
        }

        // An item is named as a whole (its name, its key's last part or a class name), not by a word inside its key: Eat, in
        // the couch's Seating, names nothing, so Beth's pick is not in the menu and Adam's cancel leaves his Sit queued.
        [Fact]
        public void AWordInsideAnItemsKeyNamesNothing()
        {
            string output = Game.Play(0, "buy BookshelfBasic 15 10", "buy Couch 14 16", "pick Adam Bookshelf_ReadSomething BookshelfBasic", "pick Adam Sit Couch",
                "pick Beth Eat Couch", "cancel Adam Eat", "cancel Adam Sit");
            Assert.Matches(@"> pick Beth Eat Couch\n(?:  (?:wish|lesson)[^\n]*\n)*  not in the menu", output);
            Assert.Matches(@"> cancel Adam Eat\n(?:  (?:wish|lesson)[^\n]*\n)*  not in the queue", output);
            Assert.Contains("cancelled: Gameplay/Objects/Seating/Couch:Sit; queue: 1", output);
        }

        // Adam places his wand from his inventory: Escape leaves it there; then the floor clicked at 20 15 is where it stands,
        // out of the inventory, where Place is no longer offered.
        [Fact]
        public void AnItemPlacedFromTheInventoryStandsInTheWorld()
        {
            string output = Game.Play(0f, "buy DefaultWand Adam", "pick Adam PutInInventory DefaultWand", "run 0.2", "pick Adam IPlaceableObject_Place DefaultWand",
                "handtool escape", "pick Adam IPlaceableObject_Place DefaultWand", "handtool 20 15", "pick Adam IPlaceableObject_Place DefaultWand");
            Assert.Contains("DefaultWand is out of the world, in the inventory", output);
            Assert.Contains("DefaultWand stands on Home at 20 15\n", output);
            Assert.Contains("not in the menu; it offers: PutInInventory, AttemptToCastSpell", output);

            // A giant ring of fire is placed the same way by Adam, who is no performer: it stands where it was put, with no error.
            output = Game.Play(0f, "buy GiantRingOfFire 20 20", "pick Adam PutInInventory GiantRingOfFire", "run 0.2",
                "pick Adam IPlaceableObject_Place GiantRingOfFire", "handtool 20 15");
            Assert.Contains("GiantRingOfFire stands on Home at 20 15\n", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
