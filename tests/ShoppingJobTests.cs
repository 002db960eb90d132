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
                "pick Beth ShopInRabbitHole Grocery", "run 1", "shop buy Gameplay/Excel/Books/BookGeneral:Drama1", "shop buy Gameplay/Excel/Books/BookGeneral:Drama1 1000", "shop leave", "run 1",
                "shop leave", "run 1");
            Assert.Contains("queued: ShopInRabbitHole on Bookstore", output);
            Assert.Contains("queued: ShopInRabbitHole on Grocery", output);
            Assert.Contains("bought 1 Gameplay/Excel/Books/BookGeneral:Drama1 at 30, funds 19970; Adam's inventory holds 1", output);
            Assert.Contains("event kBoughtObjectAtRabbithole (Adam)", output);
            Assert.Contains("refused: costs 30000, funds 19970", output);
            Assert.Contains("left the shopping screen, state: LiveModeState", output);
            Assert.Contains("== Monday 09:40", output);
        }

        // Beth drives to the store she picks on the map (Go Shopping, answered Grocery) and buys three apples, then
        // sells one back.
        [Fact]
        public void BethGoesShoppingByCarAtTheGroceryTheMapPickerNames()
        {
            string output = Game.Play(0f, "seed 1313", "buy CarSedan", "answer Grocery", "pick Beth GoShopping CarSedan", "run 2",
                "shop buy Gameplay/Excel/Ingredients/Data:Apple 3", "shop sell Ingredient", "shop leave", "run 0.5");
            Assert.Contains("dialog: MapTagPicker (accepted)", output);
            Assert.Contains("bought 3 Gameplay/Excel/Ingredients/Data:Apple at 8, funds 19976; Beth's inventory holds 3", output);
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

        // The bookstore sells the books of the book data: Beth lists the general books by title and the skill books, buys
        // one of each (funds 20000 to 19970 to 19895, their prices), then reads both from her inventory: the general book to
        // its end, the skill book teaching her Handiness.
        [Fact]
        public void BethBuysAndReadsABookOfTheBookstoresStock()
        {
            string output = Game.Play(0f, "seed 3301", "pick Beth ShopInRabbitHole Bookstore", "run 1", "shop",
                "shop buy Gameplay/Excel/Books/BookGeneral:Drama1", "shop buy Gameplay/Excel/Books/BookSkill:Handiness1", "shop leave",
                "pick Beth ReadBookChooser BookGeneral", "pick Beth ReadBookChooser BookSkill", "run 2");
            Assert.Contains("Books: Gameplay/Excel/Books/BookGeneral:Drama1 at 30", output);
            Assert.Contains("SkillBooks: Gameplay/Excel/Books/BookSkill:Handiness1 at 75", output);
            Assert.Contains("bought 1 Gameplay/Excel/Books/BookGeneral:Drama1 at 30, funds 19970; Beth's inventory holds 1", output);
            Assert.Contains("bought 1 Gameplay/Excel/Books/BookSkill:Handiness1 at 75, funds 19895; Beth's inventory holds 1", output);
            Assert.Contains("event kFinishedBook (Beth)", output);
            Assert.Contains("Beth skills: Handiness 3/10", output);
            Assert.DoesNotContain("Script error", output);
        }

        // The grocery sells the ingredients their data lets a store sell, each on its data's tab: Adam buys two apples,
        // sells one back and leaves; Eat, queued behind his shopping, runs once he is out, and his hunger rises as he eats.
        [Fact]
        public void AdamBuysApplesAtTheGroceryAndEatsOne()
        {
            string output = Game.Play(0f, "seed 3302", "pick Adam ShopInRabbitHole Grocery", "run 2", "shop",
                "shop buy Gameplay/Excel/Ingredients/Data:Apple 2", "shop sell Ingredient", "shop leave", "pick Adam Eat Ingredient",
                "run 0.2", "run 0.1", "run 0.1");
            Assert.Contains("Fruit: Gameplay/Excel/Ingredients/Data:Apple at 8", output);
            Assert.Contains("Vegetable: Gameplay/Excel/Ingredients/Data:Lettuce at 8", output);
            Assert.Contains("Vegetable: Gameplay/Excel/Ingredients/Data:Tomato at 8", output);
            Assert.Contains("bought 2 Gameplay/Excel/Ingredients/Data:Apple at 8, funds 19984; Adam's inventory holds 2", output);
            Assert.Contains("sold Ingredient for 6, funds 19990", output);
            Assert.Contains("queued: Gameplay/Objects/FoodObjects/Eat:Eat on Ingredient", output);
            System.Text.RegularExpressions.Match eating = System.Text.RegularExpressions.Regex.Match(output,
                @"Adam Hale +hunger +([\d.]+)[^\n]*doing: Gameplay/Objects/FoodObjects/Eat:Eat\n[\s\S]*?Adam Hale +hunger +([\d.]+)");
            Assert.True(eating.Success, "no report of Adam eating");
            Assert.True(double.Parse(eating.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture)
                > double.Parse(eating.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture));
            Assert.Contains("event kEatIngredient (Adam)", output);
        }
    }
}
