using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Tutorial;
using Xunit;

namespace Start.Tests
{
    // The game states as a player meets them from the start (host/): the online features started signed out, the map's
    // tags, a tutorialette lesson shown on entering live mode, a command typed at the console, and a save by name.
    [Collection("One game: Start.Tests.GameStateTests")]
    public class GameStateTests
    {
        [Fact]
        public void OnlineFeaturesMapTagsLessonsCommandsAndSave()
        {
            StringWriter output = new StringWriter();
            Host.Start.Boot(output);
            bool aging = AgingManager.Singleton.Enabled;
            // The map shows the selected adult's tags.
            PlumbBob.ForceSelectActor(Host.Start.Family.AllActors[0]);
            Host.Start.Play(new string[] { "type aging " + (aging ? "off" : "on"), "save Hales" });
            bool typed = AgingManager.Singleton.Enabled;
            Host.Start.Play(new string[] { "type aging " + aging });

            string text = output.ToString().Replace("\r", "");
            Assert.Contains("> type aging " + (aging ? "off" : "on") + "\n  returned 0\n", text);
            Assert.Equal(!aging, typed);
            Assert.Contains("  saved: True\n", text);
            Assert.NotNull(Sims3.Gameplay.Passport.Passport.Instance);
            Assert.NotNull(Sims3.Gameplay.OnlineGiftingSystem.OnlineGiftingManager.Instance);
            Assert.NotNull(Sims3.Gameplay.Telemetry.TelemetryStats.Session);
            Assert.Contains((Lessons[])System.Enum.GetValues(typeof(Lessons)), Tutorialette.HasLessonBeenTriggered);
            Assert.NotEmpty(Sims3.Gameplay.MapTags.MapTagsModel.Singleton.GetCurrentMapTags());
            Assert.True(GameStates.IsLiveState);
            Assert.Same(Host.Start.Family, Household.ActiveHousehold);
        }
    }

    // The game states' jobs, each played from the start in a game of its own.
    public class GameStateJobTests
    {
        [Fact]
        public void LiveToBuyBuildCasAndEditTownAndBack()
        {
            string output = Game.Play(0, "mode buy", "mode build", "mode live", "mode cas", "mode live", "answer 2", "mode edittown", "answer 2", "mode live").Replace("\r", "");
            // Each mode line reports the state reached; what the game shows meanwhile (wishes, notices) may come between.
            Assert.Matches("> mode buy\n(  [^\n]*\n)*?  state: buy\n> mode build\n(  [^\n]*\n)*?  state: build\n", output);
            Assert.Matches("> mode cas\n(  [^\n]*\n)*?  state: cas\n", output);
            Assert.Matches("> mode edittown\n(  [^\n]*\n)*?  state: edit town\n", output);
            Assert.Matches("> mode live\n(  [^\n]*\n)*?  state: live\n(  [^\n]*\n)*$", output);
        }

        [Fact]
        public void SavedGameLoadsWithItsFundsAndGoesOnLiving()
        {
            string output = Game.Play(0, "buy Couch", "buy PhotoBooth 20 55", "pick Adam TakePhoto PhotoBooth", "run 1", "save Hales", "run 1", "answer 2", "mode mainmenu",
                "load Hales", "pick Beth Sit Couch", "run 2").Replace("\r", "");
            Assert.Contains("funds: 19990\n", output);
            Assert.Contains("> mode mainmenu\n  state: main menu\n", output);
            string loaded = output.Substring(output.IndexOf("> load Hales"));
            // The sims come back as they were saved, not as they were left. Beth may finish the loaded social first and sit past the first hour.
            float savedHunger = Hunger(output, output.LastIndexOf("Adam Hale", output.IndexOf("> save Hales")));
            Assert.InRange(Hunger(loaded, loaded.IndexOf("Adam Hale")), savedHunger - 0.5f, savedHunger + 0.5f);
            Assert.Contains("state: live mode, household Hale, funds 19990, on Home\n", loaded);
            Assert.Contains("event kInteractionSuccess (Beth)", loaded);
            Assert.Contains("event kSimHeartbeat (Cleo)", loaded);
            // Loaded straight from live mode, the game leaves the world first and the sims live on.
            output = Game.Play(0, "buy Couch", "save Hales", "run 1", "load Hales", "pick Beth Sit Couch", "run 1");
            loaded = output.Substring(output.IndexOf("> load Hales"));
            Assert.Contains("event kInteractionSuccess (Beth)", loaded);
            Assert.Contains("event kSimHeartbeat (Cleo)", loaded);
        }

        private static float Hunger(string text, int line)
        {
            int at = text.IndexOf("hunger", line) + 6;
            return float.Parse(text.Substring(at, 7), System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void ConsoleCommandsAct()
        {
            string output = Game.Play(0, "type freeRealEstate on").Replace("\r", "");
            Assert.Contains("> type freeRealEstate on\n  returned 1\n", output);
        }

        [Fact]
        public void EnteringBuyModeShowsItsLesson()
        {
            // A lesson waits out the 15 minutes' cooldown after any other (the sims' socials show theirs every 30 minutes),
            // so the player enters buy mode every 12 minutes for an hour.
            string[] actions = new string[15];
            for (int i = 0; i < 15; i += 3)
            {
                actions[i] = "run 0.2";
                actions[i + 1] = "mode buy";
                actions[i + 2] = "mode live";
            }
            string output = Game.Play(0, actions).Replace("\r", "");
            Assert.Contains("> mode buy\n  state: buy\n  lesson shown: Gameplay/Excel/Tutorial/Tutorialettes:BuyModeTns\n", output);
        }

        [Fact]
        public void MapShowsTheHomeLotAndTheSims()
        {
            string output = Game.Play(0, "map").Replace("\r", "");
            Assert.Contains("  tag SelectedSim for Adam Hale\n  tag Home on Home", output);
            Assert.Contains("  tag Sim for Beth Hale\n", output);
        }
    }
}
