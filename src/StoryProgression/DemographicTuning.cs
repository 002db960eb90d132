/*
 * Holds two read-only tuning records for story progression. ActionTuning keeps an action key's
 * multiplier and category. DemographicTuning wraps a normalized curve of desired utility over a
 * demographic value, together with an importance scale, optional value buckets, and the lists of
 * actions that raise or lower that value. The Evaluate overloads turn a single value or a curve
 * difference into a score scaled by mScale.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.UI;
using Sims3.UI;

namespace Sims3.Gameplay.StoryProgression
{
    public class ActionTuning
    {
        public readonly float Multiplier;
        public readonly int Category;

        private readonly string mKey;

        public ActionTuning(string key, float multiplier, int category)
        {
            mKey = key;
            Multiplier = multiplier;
            Category = category;
        }

        public override string ToString()
        {
            return mKey;
        }
    }

    public class DemographicTuning
    {
        public readonly Vector2[] Buckets;
        public readonly List<string> IncreaseActions;
        public readonly List<string> DecreaseActions;

        private readonly string mKey;
        public readonly DesireCurve mDataCurve;
        public readonly float mScale;
        
        private readonly float mArea;

        public DemographicTuning(string key, Vector2[] data, float scale, Vector2[] buckets, 
            List<string> increaseActions, List<string> decreaseActions)
        {
            mKey = key;
            mDataCurve = new DesireCurve(data);
            mScale = scale;
            // The area under the data curve is cached so the curve-distance Evaluate can normalize
            // by it.
            mArea = mDataCurve.RegionUnder();
            Buckets = buckets;
            IncreaseActions = increaseActions;
            DecreaseActions = decreaseActions;
        }

        /// <summary>
        /// Evaluate the utility for a specific value [-bias,1bias]
        /// </summary>
        public float Evaluate(float value)
        {
            // A curve height of 1 gives 0; for example, height 0.25 with scale 2 gives 2 * 0.75 =
            // 1.5.
            return mScale * (1 - mDataCurve.GetYFromX(value));
        }

        public float Slope(float value)
        {
            return mScale * mDataCurve.SlopeAt(value);
        }

        public float Evaluate(DesireCurve otherCurve, float otherScale, out DesireCurve delta)
        {
            // Scales this curve by its inverse area; a zero area yields scale 0 instead of a
            // division by zero.
            float scale = (mArea != 0) ? 1.0f/mArea : 0.0f;
            delta = mDataCurve.Distance(otherCurve, scale, otherScale);

            // Utility is the square root of the integral of the squared difference, so 0.04 gives
            // 0.2 before mScale is applied.
            float utility = (float)Math.Sqrt(delta.RegionUnderHeightSquared());
            return utility * mScale;
        }
        
        public float Evaluate(DesireCurve curError)
        {
            float utility = (float)Math.Sqrt(curError.RegionUnderHeightSquared());
            return utility * mScale;
        }

        public float SampleHistogram()
        {
            if (Buckets == null)
            {
                return 0;
            }

            Vector2[] data = mDataCurve.Points;
            if (data.Length > 0)
            {
                // In bucket mode each bucket adds a min point and a max point with the same
                // height, so each even-indexed point supplies one bucket's weight.
                float[] weights = new float[data.Length / 2];
                for (int i = 0; i < data.Length / 2; i++)
                {
                    weights[i] = data[i * 2].y;
                }

                int bucket = RandomUtil.GetWeightedIndex(weights);
                // Returns the minimum value of the chosen bucket.
                return Buckets[bucket].x;
            }

            return 0;
        }

        public float GetBucketWeight(int bucket)
        {
            // Returns the inverse of the bucket's curve height; for example, height 0.5 gives 2.
            return 1 / mDataCurve.Points[bucket * 2].y;
        }
    }
}
