using Xunit;

namespace Start.Tests
{
    // Socials with the neighbours beyond a chat (being turned by a vampire), from the start.
    public class DatingTests
    {
        // The player buys the lot a mailbox (the vampire fruit of a bite is mailed home) and feeds Adam; at 1:00 story
        // progression turns the Mosses into vampires and makes one of them a celebrity. At dawn Adam visits them (no
        // visit before 05:00), greets them (a celebrity he has not met offers only her greeting) and asks to be turned (or
        // is offered): bitten, he turns into a vampire hours later, which his panel shows.
        [Fact]
        public void AdamVisitsTheVampireMossesAtDawnAndIsTurned()
        {
            string output = Game.Play(0, "buy Mailbox", "run 9", "buy Pemmican Adam", "pick Adam Eat Pemmican", "run 10",
                "buy Pemmican Adam", "pick Adam Eat Pemmican", "run 2.2", "pick Adam Visit Neighbours", "run 1",
                "pick Adam Greet Dan", "pick Adam Greet Eve", "run 0.5",
                "pick Adam AskToTurn Dan", "pick Adam AskToTurn Eve", "run 7");
            Assert.Matches(@"> pick Adam Visit Neighbours[\s\S]*moodlets:[^\n]* VampireBite[\s\S]*event kBecameOccult \(Adam\)", output);
            Assert.Matches(@"Adam likes:[^\n]*; occult: Vampire", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
