using Xunit;

namespace Start.Tests
{
    // The player's clicks as the start takes them: the HUD's queue, selection, targets, Create-a-Sim's traits, buy mode and
    // dialogs, each in a fresh game of its own.
    public class ClickTests
    {
        // Adam is sent to read and then to sit; the sit is cancelled in the queue, then the reading while it runs; a neighbour
        // can't be selected.
        [Fact]
        public void AQueuedAndARunningInteractionAreCancelledAndANeighbourIsNotSelected()
        {
            string output = Game.Play(0, "buy BookshelfBasic 15 10", "buy Couch 14 16", "pick Adam Bookshelf_ReadSomething BookshelfBasic", "pick Adam Sit Couch",
                "cancel Adam Sit", "run 0.25", "cancel Adam", "pick Eve zzz Beth");
            Assert.Contains("cancelled: Gameplay/Objects/Seating/Couch:Sit; queue: 1", output);
            Assert.Contains("cancelled (running): Gameplay/Objects/ReadBook:Read; queue: 0", output);
            Assert.Contains("not selectable: Eve is not of the active household", output);
        }

        // End Date on Adam's own menu with no date is refused with its test's result (the menu's song template no longer stops
        // the lookup).
        [Fact]
        public void EndDateOnASimsOwnMenuWithNoDateIsRefusedWithItsReason()
        {
            string output = Game.Play(0, "pick Adam DisbandGroup");
            Assert.Contains("refused: Sims3.Gameplay.Situations.GroupingSituation+DisbandGroup+Definition (Def_TestFailed)", output);
        }

        // A wrong trait name is refused beside a good one; buy mode refuses what the funds don't cover; an object in Adam's
        // inventory is not there for Beth to click.
        [Fact]
        public void AWrongTraitAnUnaffordableBuyAndAnObjectOutOfTheWorldAreRefused()
        {
            string output = Game.Play(0, "traits Adam CouchPotato Flierty", "buy Couch 20 16 30000", "buy AlchemyPotion 12 12",
                "pick Adam PutInInventory AlchemyPotion", "run 0.5", "pick Beth Drink AlchemyPotion");
            Assert.Contains("trait refused: Flierty", output);
            Assert.Contains("trait: CouchPotato", output);
            Assert.Contains("refused: costs 30000, funds 20000", output);
            Assert.Contains("no target AlchemyPotion", output);
        }

        // The enrollment dialog cancelled (both its buttons end it the same way) is printed as the player chose.
        [Fact]
        public void ACancelledEnrollmentIsPrintedCancelled()
        {
            string output = Game.Play(0, "answer ok", "answer cancel", "pick Beth CallEnrollInUniversity PhoneCell", "run 0.5");
            Assert.Contains("dialog: Enrollment (cancelled)", output);
            Assert.DoesNotContain("kEnrolledInUniversity", output);
        }

        // The services window cancelled once closes; the pizza ordered in the next one comes and is paid.
        [Fact]
        public void ACancelledServicesWindowLeavesTheNextOrder()
        {
            string output = Game.Play(0, "answer cancel", "pick Adam CallServices PhoneCell", "answer PizzaDelivery", "pick Adam CallServices PhoneCell", "run 3");
            Assert.Contains("event kOrderedService (Adam)", output);
            Assert.Contains("notice: Gameplay/Services/ServiceDone:NPC", output);
        }

        // A leaf pile cleaned up, a trash can knocked over by the household's adopted dog (knocking a can over spills trash only
        // for a pet) and its spilt trash thrown away, hacky sack played by two sims: the trash piles and the two-sim jig the code
        // creates by resource names resolve to the classes it expects.
        [Fact]
        public void TheTrashPilesAndTheHackySackJigTheCodeCreatesByNameResolve()
        {
            string output = Game.Play(0, "run 2", "answer 1", "answer Rex", "pick Adam CallAdoptPet PhoneCell", "run 2",
                "buy LeafPile 18 14", "buy TrashcanOutside 20 16", "cancel Adam", "pick Adam CleanUp LeafPile", "buy TrashcanOutside 12 12", "pick Rex KnockOverPet TrashcanOutside", "seed 2", "run 1",
                "pick Beth DisposeTrash TrashPile", "run 1", "buy HackySackObject 14 14", "answer 1", "pick Adam PlayHackyWith HackySackObject", "run 1");
            // Adam's bag goes in a can of his own: a can the dog is knocking over is in use, and then the bag is put down.
            Assert.Contains("event kCleanedObject (Adam)", output);
            // The dog's spilt trash is a trash pile in the world, that Beth is sent to throw away unless another sim is at it first
            // (now she is: queued under the definition's name, Gameplay/Abstracts/ScriptObject/DisposeTrash:InteractionName).
            Assert.Contains("event kDigThroughGarbage (Rex)", output);
            Assert.Matches("queued: \\S*DisposeTrash\\S* on TrashPile|refused: [^\n]*TrashPile\\+DisposeTrash", output);
            // Beth plays with Adam: in his game (PlayWith) or in the two-sim jig's own interaction (PlayHacky).
            Assert.Matches("Beth Hale [^\n]*doing: Gameplay/(Objects/HobbiesSkills/HackySack:PlayWith|Abstracts/ScriptObject/PlayHacky)", output);
            Assert.DoesNotContain("Script error", output);
        }

        // Beth joins the police and Adam skates: Beth's map shows her workplace under its work tag (not twice), the
        // household's sims and no inactive tag; the report gives Adam's skating skill as the skill journal shows it.
        [Fact]
        public void TheMapShowsOnlyActiveTagsAndTheReportShowsSkills()
        {
            string output = Game.Play(0, "buy SkatingRinkIceSmall", "pick Adam Skate SkatingRinkIceSmall", "pick Beth JoinCareerLawEnforcement PoliceStation", "run 1", "map");
            Assert.Matches("Adam skills: Skating [1-9]\\d*/10", output);
            Assert.Contains("tag Workplace for PoliceStation", output);
            Assert.DoesNotContain("tag Location for PoliceStation", output);
            Assert.Contains("tag Sim for Adam Hale", output);
            Assert.Contains("tag Sim for Cleo Hale", output);
            Assert.DoesNotContain("tag Opportunity", output);
        }
    }
}
