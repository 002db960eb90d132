// Stand-in for the engine UI's tutorialette (short lesson) box; only its lesson data is used by the gameplay.
using System.Collections.Generic;

namespace Sims3.UI
{
    public static class TutorialetteDialog
    {
        public class TutorialettePage
        {
            public readonly string mText;
            public readonly string mImage;

            public TutorialettePage(string text, string image)
            {
                mText = text;
                mImage = image;
            }
        }

        public class TutorialetteData
        {
            public readonly string mName;
            public readonly List<TutorialettePage> mPages;
            public readonly int mLessonId;
            public readonly ulong mProductVersion;

            public TutorialetteData(string name, List<TutorialettePage> pages, int lessonId, ulong productVersion)
            {
                mName = name;
                mPages = pages;
                mLessonId = lessonId;
                mProductVersion = productVersion;
            }
        }
    }
}
