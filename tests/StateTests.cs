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
            Host.Start.Play(new string[] { "type aging " + !aging, "save Hales" });
            bool typed = AgingManager.Singleton.Enabled;
            Host.Start.Play(new string[] { "type aging " + aging });

            string text = output.ToString().Replace("\r", "");
            Assert.Contains("> type aging " + !aging + "\n  returned 0\n", text);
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
}
