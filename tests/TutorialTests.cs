using Xunit;

namespace Start.Tests
{
    // The tutorial, from the start: the intro tutorial a new game runs through the play flow, and the lessons.
    public class TutorialTests
    {
        // A new game with the intro tutorial to do: the play flow starts it as the household goes live, its first steps
        // show with the family hidden but Adam; the player quits it and the family is back. A lesson the player closes
        // (the socialization lesson the sims' chats raise) does not come back, and other lessons still show.
        [Fact]
        public void TheIntroTutorialShowsItsStepsAndIsQuitAndAClosedLessonStaysClosed()
        {
            string output = Game.Play("-tutorialIntro:on", 0f, "tutorial next", "answer yes", "tutorial quit", "speed Normal",
                "run 1", "tutorial close SocializationTns", "run 1.5", "mode build", "mode live");
            Assert.Contains("tutorial step: Gameplay/Tutorial/TutorialState:Intro", output);
            Assert.Contains("intro tutorial running, family in the world: 1", output);
            Assert.Contains("tutorial step: Gameplay/Tutorial/TutorialState:CameraRotated", output);
            Assert.Contains("intro tutorial not running, family in the world: 3", output);
            string afterClose = output.Substring(output.IndexOf("lesson closed: Socialization"));
            Assert.DoesNotContain("SocializationTns", afterClose);
            Assert.Contains("lesson shown: Gameplay/Excel/Tutorial/Tutorialettes:BuildModeTns", afterClose);
        }
    }
}
