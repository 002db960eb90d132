using Xunit;

namespace Start.Tests
{
    // Occults, from the start.
    public class OccultTests
    {
        // Adam eats a mermaid kelp and becomes a mermaid, which is recorded as a life event (a memory, with its notice);
        // Beth rubs a genie lamp and a genie comes out of it.
        [Fact]
        public void KelpMakesAMermaidAndALampReleasesAGenie()
        {
            string output = Game.Play(0, "buy MermadicKelp", "pick Adam EatMermadicKelp MermadicKelp", "buy GenieLamp", "pick Beth RubLamp GenieLamp", "run 2");
            Assert.Contains("event kBecameOccult (Adam)", output);
            Assert.Contains("notice: Gameplay/Memories/0c227db5:Notification", output);
            Assert.Contains("event kCleanLamp (Beth)", output);
            Assert.Matches(@"event kSimInstantiated \((.*)\)[\s\S]*event kBecameOccult \(\1\)", output);
        }

        // At 1:00 story progression turns a neighbour, as the town has too few vampires.
        [Fact]
        public void StoryProgressionTurnsANeighbourIntoAVampire()
        {
            string output = Game.Play(0, "run 18");
            Assert.Matches(@"event kBecameOccult \((Dan|Eve)\)", output);
        }

        // With no mailbox bought (the home lot holds its own, where a bite's vampire fruit is mailed), the player feeds Adam
        // and sends him to the Mosses, where he chats with Dan until they are friends. At 1:00 story progression makes Dan a
        // vampire (and Eve a werewolf) and celebrities, whom only a friend (or a sim who has impressed them) may socialize
        // with. At 6:15, before Adam's own free will asks first, he eats and the player has him ask Dan to turn him: the
        // vampire accepts and bites him; the bite counts down its two days (the player feeds Adam twice a day) and ends, and
        // Adam turns into a vampire, which his panel shows. Re-seeded with seed 39 after the boot (under seed 25, since story
        // progression's demographic weights now differ, Dan is made the werewolf and offers no ask), where Dan is the vampire;
        // Adam goes to the Mosses at 16:00. At 6:15 he eats, then asks, and the vampire bites him before 7:15 and accepts
        // before 8:15, when the player cancels what Adam is doing (a social) and feeds him; Adam turns about 07:00 on
        // Thursday, so the last run goes on to 10:15.
        [Fact]
        public void AdamBefriendsTheMossesAndAsksTheVampireToTurnHim()
        {
            string output = Game.Play(0, "seed 39", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "buy Bed", "pick Adam BedSleep Bed", "run 8",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "pick Adam VisitLot Neighbours", "run 2", "pick Adam Chat Dan", "run 12.25", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "pick Adam AskToTurn Dan", "run 2",
                "cancel Adam", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 10",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 12", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 12",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 16");
            Assert.DoesNotContain("Script error", output);
            Assert.Contains("notice: Gameplay/ActorSystems/OccultVampire:AskToTurnAcceptTNS", output);
            Assert.Matches(@"> pick Adam AskToTurn[\s\S]*moodlets:[^\n]* VampireBite[\s\S]*BuffVampireBiteUpdate2[\s\S]*event kBecameOccult \(Adam\)", output);
            Assert.Matches(@"Adam likes:[^\n]*; occult: Vampire", output);
        }
    }
}
