/*
 * Maps a numeric value to a Rating and its tuned data by testing per-rating minimum thresholds
 * from the best rating downward. It also keeps a table-loaded colour for each Rating and builds
 * localized rating text. InitRatingTextColor fills the dictionary that GetRatingColor reads, so it
 * must run first.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class RatingTuning<TData>
        where TData : new()
    {
        public readonly Rating eRating;
        public readonly float fRatingMinValue;
        public readonly TData tRatingData;

        public RatingTuning(Rating rating, float ratingMinValue, TData ratingData)
        {
            eRating = rating;
            fRatingMinValue = ratingMinValue;
            tRatingData = ratingData;
        }

        /// <summary>
        /// Walks every integer from Rating.Best down to Rating.Bad and returns the first present
        /// entry whose minimum the value reaches. Example: with Best at minimum 80 and a lower
        /// rating at 50, a value of 65 skips Best and returns the lower one. Null means the value
        /// is below every listed minimum.
        /// </summary>
        static RatingTuning<TData> GetTuning(ref Dictionary<Rating, RatingTuning<TData>> ratingTuningDict, float fValue)
        {
            for (int i = (int)Rating.Best; i >= (int)Rating.Bad; --i)
            {
                RatingTuning<TData> tuning = null;

                ratingTuningDict.TryGetValue((Rating)i, out tuning);

                if (tuning != null && fValue >= tuning.fRatingMinValue)
                {
                    return tuning;
                }
            }

            return null;

        }

        public static TData GetData(ref Dictionary<Rating, RatingTuning<TData>> ratingTuningDict, float fValue)
        {
            RatingTuning<TData> tuning = GetTuning(ref ratingTuningDict, fValue);

            if (tuning != null)
                return tuning.tRatingData;

            // No matching threshold yields a default-constructed TData, which is why TData
            // requires new().
            return new TData();
        }

        public static Rating GetRating(ref Dictionary<Rating, RatingTuning<TData>> ratingTuningDict, float fValue)
        {
            RatingTuning<TData> tuning = GetTuning(ref ratingTuningDict, fValue);

            if (tuning != null)
                return tuning.eRating;

            // Values below every threshold report Neutral.
            return Rating.Neutral;
        }
    }

    public class RatingTuningUtil
    {
        static Dictionary<Rating, Sims3.SimIFace.Color> sRatingToColorDict = null;

        public static void InitRatingTextColor(XmlDbTable table)
        {
            if (table != null)
            {
                sRatingToColorDict = new Dictionary<Rating, Sims3.SimIFace.Color>();

                foreach (XmlDbRow row in table.Rows)
                {
                    Rating jobRating;
                    // Rows whose Rating cannot be parsed default to Neutral; Dictionary.Add throws
                    // if two rows end up with the same Rating.
                    row.TryGetEnum<Rating>("Rating", out jobRating, Rating.Neutral);

                    int r = row.GetInt("Red");
                    int g = row.GetInt("Green");
                    int b = row.GetInt("Blue");

                    sRatingToColorDict.Add(jobRating, new Sims3.SimIFace.Color(r, g, b));
                }
            }
        }

        public static Sims3.SimIFace.Color GetRatingColor(Rating rating)
        {
            Sims3.SimIFace.Color ratingColor = new SimIFace.Color(0, 0, 0);

            if (sRatingToColorDict.TryGetValue(rating, out ratingColor))
            {
                return ratingColor;
            }

            // Ratings with no loaded colour come back black.
            return new SimIFace.Color(0,0,0);
        }

        public static string GetRatingLocalizedString(Rating rating, bool isFemale)
        {
            return Daycare.LocalizeDaycareString(isFemale, "RatingText_" + rating.ToString());
        }

    }

}
