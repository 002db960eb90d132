using Xunit;

namespace Start.Tests
{
    // The tutorial, from the start: the intro tutorial a new game runs through the play flow, and the lessons.
    public class TutorialTests
    {
        // A new game with the intro tutorial to do: the play flow starts it as the household goes live, its first steps
        // show with the family hidden but Adam; the player quits it and the family is back. A lesson the player closes
        // (the socialization lesson the sims' chats raise) does not come back, and other lessons still show. Build mode is
        // entered at 10:45, not 10:30 (with the socials' tests the chats moved, and at 10:30 the relationships lesson shown
        // just before held the build mode lesson back by the lessons' shared cooldown).
        [Fact]
        public void TheIntroTutorialShowsItsStepsAndIsQuitAndAClosedLessonStaysClosed()
        {
            string output = Game.Play("-tutorialIntro:on", 0f, "tutorial next", "answer yes", "tutorial quit", "speed Normal",
                "run 1", "tutorial close SocializationTns", "run 1.75", "mode build", "mode live");
            Assert.Contains("tutorial step: Gameplay/Tutorial/TutorialState:Intro", output);
            Assert.Contains("intro tutorial running, family in the world: 1", output);
            Assert.Contains("tutorial step: Gameplay/Tutorial/TutorialState:CameraRotated", output);
            Assert.Contains("intro tutorial not running, family in the world: 3", output);
            string afterClose = output.Substring(output.IndexOf("lesson closed: Socialization"));
            Assert.DoesNotContain("SocializationTns", afterClose);
            Assert.Contains("lesson shown: Gameplay/Excel/Tutorial/Tutorialettes:BuildModeTns", afterClose);
        }

        // The intro tutorial's steps done as the player does them: Adam, seated on the couch with nothing queued, is stood up
        // by the HUD's posture icon (the ActionCancelled step is done), and the options menu's save does the save step
        // with no Next: the final message follows.
        [Fact]
        public void TheTutorialsCancelAndSaveStepsAreDoneByThePostureIconAndTheOptionsMenusSave()
        {
            string output = Game.Play("-tutorialIntro:on", 0f, "tutorial next", "tutorial next", "tutorial next", "tutorial next",
                "tutorial next", "tutorial next", "tutorial next", "speed Normal", "run 0.05", "promise 4993f36", "tutorial next",
                "mode buy", "tutorial next", "buy Couch 27 22", "tutorial next", "tutorial next", "tutorial next", "tutorial next",
                "mode live", "tutorial next", "tutorial next", "promise f9367cf9", "pick Adam Sit Couch", "speed Normal", "run 0.2",
                "cancel Adam", "tutorial next", "tutorial next", "save tutorial", "speed Normal", "run 0.05");
            string cancel = output.Substring(output.IndexOf("> cancel Adam"));
            cancel = cancel.Substring(0, cancel.IndexOf("> tutorial next"));
            Assert.Contains("tutorial step: Gameplay/Tutorial/TutorialState:ActionCancelled", output.Substring(0, output.IndexOf("> cancel Adam")));
            Assert.Contains("cancelled the posture: Gameplay/Actors/Postures:Sitting; now: Standing", cancel);
            Assert.Contains("tutorial step: Gameplay/Tutorial/TutorialState:MouseOverMoodlet", cancel);
            string save = output.Substring(output.IndexOf("> save tutorial"));
            Assert.Contains("saved: True", save);
            Assert.Contains("tutorial step: Gameplay/Tutorial/TutorialState:End", save);
        }

        // Traits for Cleo while the intro tutorial hides her are refused and change nothing; a Moss's, and Beth's once the
        // quit (answered yes before it) brings the family back, change.
        [Fact]
        public void ASimTheIntroTutorialHidesIsNotInTheWorld()
        {
            string output = Game.Play("-tutorialIntro:on", 0f, "traits Cleo Loner Neat", "traits Dan Grumpy Loner", "answer yes",
                "tutorial quit", "traits Beth Neat Loner", "run 0");
            Assert.Contains("no sim named Cleo in the world", output);
            Assert.Contains("trait: Grumpy", output);
            Assert.Contains("trait: Neat", output.Substring(output.IndexOf("> traits Beth")));
            Assert.Matches("Cleo likes: .*; traits: Friendly Artistic Genius;", output);
            Assert.DoesNotContain("failed:", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
