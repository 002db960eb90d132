using Xunit;

namespace Start.Tests
{
    // Saving and loading from the start (host/): the game comes back whole after a load and plays on, saves again
    // under a typed name, loads again, and a name never saved is refused at the main menu.
    public class SaveLoadTests
    {
        [Fact]
        public void LoadedGamePlaysOnSavesAndLoadsAgain()
        {
            string output = Game.Play(0, "buy PhotoBooth 26 16", "buy KissingBooth 30 24 450", "buy Mannequin 26 20 210", "pick Adam zzz Mannequin",
                "pick Cleo Silly PhotoBooth", "run 1", "save Hales", "answer 2", "mode mainmenu", "load Hales", "pick Adam zzz Mannequin",
                "pick Cleo Silly PhotoBooth", "run 2", "pick Adam Regular PhotoBooth", "run 2", "answer Later", "save", "answer 2", "mode mainmenu",
                "load Later", "load Nowhere").Replace("\r", "");
            // After the load each sim has two hours for the booth: a sim held in a conversation, or waiting while another
            // uses the booth, may start it late in the first hour and still be in it when the hour ends.
            // The sims' dictionaries, the health manager's dirty objects and the seasons come back with the game: no script error.
            Assert.DoesNotContain("Script error", output);
            Assert.DoesNotContain("failed:", output);
            string loaded = output.Substring(output.IndexOf("> load Hales"));
            Assert.Contains("event kTakenPhotoInPhotoBooth (Cleo)", loaded);
            Assert.Contains("event kTakenPhotoInPhotoBooth (Adam)", loaded);
            // The pie menu is the one of the fresh game.
            Assert.Equal(Menu(output), Menu(loaded));
            // With no name typed, the prompt takes the typed answer; that save loads.
            Assert.Contains("> save\n  saved: True\n", loaded);
            Assert.Matches("> load Later\n  loading: True\n(  [^\n]*\n)*?  state: live mode, household Hale", loaded);
            Assert.Matches("> load Nowhere\n(  [^\n]*\n)*?  loading: False\n  no save named Nowhere: still at the main menu\n", loaded);
        }

        // A name typed with the extension in capitals is saved and loaded under that one name.
        [Fact]
        public void ASaveNamedWithItsExtensionInCapitalsLoads()
        {
            string output = Game.Play(0, "save Town.SIMS3", "load Town.SIMS3").Replace("\r", "");
            Assert.Matches("> load Town.SIMS3\n  loading: True\n", output);
        }

        // Saved and loaded at 09:00, before the neighbours' welcome wagon sets out: its start alarm comes back with what it
        // calls, and Dan and Eve still walk over and ring.
        [Fact]
        public void TheWelcomeWagonComesAfterALoad()
        {
            string output = Game.Play("-tutorialIntro:off", 0, "run 1", "save Dew", "load Dew", "run 6");
            string loaded = output.Substring(output.IndexOf("> load Dew"));
            Assert.Contains("notice: Gameplay/Core/Lot:WelcomeWagonTNS", loaded);
            Assert.DoesNotContain("Script error", output);
        }

        // Saved at 08:00 while Dan and Eve walk together as a group (seed 8141: their kGroupingWithSim shows in the report after
        // the load): the load's spare copy of their situation, made only to read its unsaved fields, hears no post-load, so
        // the load reaches live mode and the clock goes on from the save.
        [Fact]
        public void ASaveWithAGroupOutLoads()
        {
            string output = Game.Play("-tutorialIntro:off", 0, "seed 8141", "speed Fast", "pick Adam JoinCareerBusiness BusinessAndJournalism",
                "run 0.5", "save Birch", "load Birch", "run 0.5").Replace("\r", "");
            Assert.DoesNotContain("Script error", output);
            Assert.Matches("> load Birch\n  loading: True\n(  [^\n]*\n)*?  state: live mode, household Hale[\\s\\S]*== Monday 08:30", output);
            Assert.Contains("event kGroupingWithSim (Dan)", output);
        }

        // Cleo insults Adam, which gives her the Charisma skill; saved and loaded, the player has her chat with Beth, and within the hour
        // she makes a friend of her (NewFriend, Beth 5.3 -> 20.3) and her skill checks its lifetime opportunities (Celebrity's against her
        // own known sims). Straight to live mode Cleo and Beth are not yet friends at boot (through the game entry she has been a friend of
        // both); with seed 2 they are not befriended before the save (with seed 1 they are); re-seeded with seed 2 after the load.
        [Fact]
        public void AfterALoadASkillsLifetimeOpportunityIsCheckedAgainstItsOwner()
        {
            string output = Game.Play(0, "seed 2", "pick Cleo Insult Adam", "run 1", "save Rude", "load Rude", "seed 2",
                "pick Cleo Chat Beth", "run 1");
            int loaded = output.IndexOf("> load Rude");
            Assert.Contains("event kInsulting (Cleo)", output.Substring(0, loaded));
            Assert.Matches("Cleo likes:[^\n]*NewFriend", output.Substring(loaded));
            Assert.DoesNotContain("Script error", output);
        }

        private static string Menu(string text)
        {
            int offers = text.IndexOf("  not in the menu; it offers:", text.IndexOf("> pick Adam zzz Mannequin"));
            return text.Substring(offers, text.IndexOf('\n', offers) - offers);
        }
    }
}
