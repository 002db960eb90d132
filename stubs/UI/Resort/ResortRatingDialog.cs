// Stand-in for the engine UI's resort rating panel; the gameplay fills its rating lines.
using Sims3.SimIFace;

namespace Sims3.UI.Resort
{
    public static class ResortRatingDialog
    {
        public class RatingData
        {
            public readonly string Name;
            public readonly ThumbnailKey Thumbnail;
            public readonly float Score;

            public RatingData(string name, ThumbnailKey thumbnail, float score)
            {
                Name = name;
                Thumbnail = thumbnail;
                Score = score;
            }
        }
    }
}
