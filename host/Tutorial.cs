// The tutorial's buttons: the intro tutorial's bubble (its Next and quit buttons) and a lesson's notice (closed by the player).
using System;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Host
{
    public static partial class Start
    {
        // tutorial next: the bubble's Next button; tutorial quit: its quit button, which asks first (the player's next answer,
        // yes to end it); tutorial close LESSON: the player closes the lesson's notice, which the tutorial model then clears.
        private static void Tutorial(string button, string lesson)
        {
            switch (button.ToLowerInvariant())
            {
                case "next":
                    TutorialBubbleDialog.PressNext();
                    break;
                case "quit":
                    Responder.Instance.TutorialModel.QuitTutorial();
                    break;
                case "close":
                    Lessons closed;
                    if (lesson == null || !Enum.TryParse(lesson.EndsWith("Tns") ? lesson.Substring(0, lesson.Length - 3) : lesson, true, out closed))
                    {
                        Say("  no lesson " + lesson);
                        return;
                    }
                    Responder.Instance.TutorialModel.ClearTutorial((int)closed);
                    Say("  lesson closed: " + closed);
                    return;
                default:
                    Say("  no tutorial button " + button);
                    return;
            }
            Simulator.RunTicks(2);
            Say("  intro tutorial " + (Responder.Instance.TutorialModel.IsTutorialRunning() ? "running" : "not running") + ", family in the world: " + Family.AllActors.Count);
        }
    }
}
