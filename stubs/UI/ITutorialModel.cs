// Stand-in for the engine UI's tutorial model: the lesson pop-ups and what the player answered.
using System;

namespace Sims3.UI
{
    public delegate void PageUpdatedCallback(string lessonName, int currentPage, int numberOfPages);

    public interface ITutorialModel
    {
        bool IsDoTutorial { get; }
        bool IsTutorialRunning();
        void ClearTutorial(int tutorial);
        void QuitTutorial();

        event EventHandler LessonYes;
        event EventHandler LessonClosed;
        event EventHandler LessonNever;
        event PageUpdatedCallback PageUpdated;
    }
}
