using Xunit;

namespace Start.Tests
{
    public class ShoppingJobTests
    {
        // The bookstore's and the grocery's menus offer Shop (the theatre's does not); Adam, at the bookstore first, has
        // the shopping screen: he buys a book (funds 20000 to 19970, its price; the book in his inventory), a cart beyond
        // the funds is refused, and he leaves the screen; the clock goes on until Beth, at the grocery, has hers (the screen
        // holds the clock), and once she leaves it too, on to 09:40.
        [Fact]
        public void AdamBuysABookAtTheBookstoreWithinHisFunds()
        {
            string output = Game.Play(0f, "seed 1398", "pick Cleo ShopInRabbitHole Theatre", "pick Adam ShopInRabbitHole Bookstore",
                "pick Beth ShopInRabbitHole Grocery", "run 1", "shop buy BookGeneral", "shop buy BookGeneral 1000", "shop leave", "run 1",
                "shop leave", "run 1");
            Assert.Contains("queued: ShopInRabbitHole on Bookstore", output);
            Assert.Contains("queued: ShopInRabbitHole on Grocery", output);
            Assert.Contains("bought 1 BookGeneral at 30, funds 19970; Adam's inventory holds 1", output);
            Assert.Contains("event kBoughtObjectAtRabbithole (Adam)", output);
            Assert.Contains("refused: costs 30000, funds 19970", output);
            Assert.Contains("left the shopping screen, state: LiveModeState", output);
            Assert.Contains("== Monday 09:40", output);
        }

        // Beth drives to the store she picks on the map (Go Shopping, answered Grocery) and buys three ingredients, then
        // sells one back.
        [Fact]
        public void BethGoesShoppingByCarAtTheGroceryTheMapPickerNames()
        {
            string output = Game.Play(0f, "seed 1313", "buy CarSedan", "answer Grocery", "pick Beth GoShopping CarSedan", "run 2",
                "shop buy Ingredient 3", "shop sell Ingredient", "shop leave", "run 0.5");
            Assert.Contains("dialog: MapTagPicker (accepted)", output);
            Assert.Contains("bought 3 Ingredient at 8, funds 19976; Beth's inventory holds 3", output);
            Assert.Contains("event kBoughtObjectAtRabbithole (Beth)", output);
            Assert.Contains("sold Ingredient for 6, funds 19982", output);
        }

        // In two days a store rolls its daily sale and tells of it; the intro tutorial's quit brings its store sale.
        [Fact]
        public void AStoreTellsOfItsSaleAndTheTutorialsQuitBringsAStoreSale()
        {
            string output = Game.Play(0f, "seed 1397", "run 50");
            Assert.Contains("notice: Gameplay/Abstracts/ShoppingRabbitHole:SaleStartsDialogText", output);
            string tutorial = Game.Play("-tutorialIntro:on", 0f, "seed 1314", "answer yes", "tutorial quit", "speed Normal", "run 1");
            Assert.Contains("notice: Gameplay/Excel/Tutorial/PostTutorialEvents:StoreSale", tutorial);
        }
    }
}
