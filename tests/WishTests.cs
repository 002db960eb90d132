using Xunit;

namespace Start.Tests
{
    // Wishes and opportunities, from the start.
    public class WishTests
    {
        // Adam is offered the wish to sit on a couch; the player buys one at his feet (clear of the lot's mailbox), promises
        // the wish and has him sit: the wish is fulfilled, gives him lifetime happiness and pays its reward (Rewards.xml: $100).
        [Fact]
        public void PromisedWishFulfilledGivesLifetimeHappinessAndItsReward()
        {
            string output = Game.Play(0, "buy Couch Adam", "promise f9367cf9", "pick Adam Sit Couch", "run 1");
            Assert.Contains("wish promised (Adam): Gameplay/Dreams/f9367cf9", output);
            Assert.Contains("wish fulfilled (Adam): Gameplay/Dreams/f9367cf9", output);
            Assert.Matches("Adam Hale .* happiness [1-9]", output);
            Assert.Contains("Monday 09:00  funds: 20100", output);
        }

        // Each adult's first opportunity call comes at a random hour of the day (4:00 to 22:00, the next day when less than
        // half an hour off), drawn at boot; through the game entry (tutorial intro off) Beth's comes first, at 9:00-10:00: she
        // answers, the offer is shown and the player accepts it (read a new book within a day); she reads one from a bought
        // bookshelf within that day: the opportunity is completed and pays $500.
        [Fact]
        public void OpportunityOfferedByACallIsAcceptedAndCompleted()
        {
            string output = Game.Play("-tutorialIntro:off", 0, "answer yes", "run 2", "buy BookshelfBasic",
                "pick Beth Bookshelf_ReadSomething BookshelfBasic", "run 2");
            Assert.Contains("event kOpportunityTracked (Beth)", output);
            Assert.Contains("dialog: OpportunityDialog (accepted)", output);
            Assert.Contains("event kOpportunityCompleted (Beth)", output);
            Assert.Contains("notice: Gameplay/Excel/Opportunities/Names:LogicSkill_NewLogicBook_Completion", output);
            Assert.Contains("funds: 20500", output);
        }
    }
}
