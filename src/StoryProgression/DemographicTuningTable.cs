/*
 * Loads story progression tuning from an XML resource, preferring a world-specific table and
 * falling back to the shared one. The "Actions" worksheet fills ActionTuning by action name and
 * CategoryTuning with one delay range per category. Every other worksheet becomes one
 * DemographicTuning, keyed by the worksheet name. Each demographic row supplies a utility, either
 * an x value or a min/max pair, and optional increase and decrease action names. Utilities are
 * normalized so the highest becomes 1 before the curve is built.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.StoryProgression
{
    public class DemographicTuningTable
    {
        private const string kActionWorksheet = "Actions";

        private const string kUtilityKey = "Utility";
        private const string kImportanceKey = "Importance";
        private const string kIncreaseKey = "Increase";
        private const string kDecreaseKey = "Decrease";

        private const string kNameKey = "Name";
        private const string kMultiplierKey = "Multiplier";
        private const string kCategoryKey = "Category";
        private const string kDelayMinKey = "Delay_Min";
        private const string kDelayMaxKey = "Delay_Max";

        private const string kBaseTuning = "Demographics";

        /// <summary>
        /// Holds the minimum and maximum delay for one category; ParseActions ensures Max is never
        /// below Min.
        /// </summary>
        public struct DelayTuning
        {
            public readonly float Min;
            public readonly float Max;

            public DelayTuning(float min, float max)
            {
                Min = min;
                Max = max;
            }
        }

        public Dictionary<string, DemographicTuning> TuningData = new Dictionary<string, DemographicTuning>();
        public Dictionary<string, ActionTuning> ActionTuning = new Dictionary<string, ActionTuning>();
        
        // Key = action category
        public Dictionary<int, DelayTuning> CategoryTuning = new Dictionary<int, DelayTuning>();

        public DemographicTuningTable()
        {
            // The world-specific table name is the base name followed by the current world's name.
            string tuningName = kBaseTuning + GameUtils.GetCurrentWorld();

            if (!World.ResourceExists(ResourceKey.CreateXMLKey(tuningName, 0u)))
            {
                tuningName = kBaseTuning;
            }

            XmlDbData data = Utilities.XmlDbData.ReadData(tuningName);
            if (data != null)
            {
                foreach (KeyValuePair<string, XmlDbTable> worksheet in data.Tables)
                {
                    string worksheetName = worksheet.Key;
                    if (worksheetName == kActionWorksheet)
                    {
                        ParseActions(worksheet.Value);
                    }
                    else
                    {
                        // The columns that remain after removing the utility, importance, increase
                        // and decrease columns are the axis columns.
                        List<string> headers = new List<string>(worksheet.Value.DefaultRow.ColumnNames);

                        List<XmlDbRow> rows = worksheet.Value.Rows;

                        headers.Remove(kUtilityKey);
                        headers.Remove(kImportanceKey);
                        headers.Remove(kIncreaseKey);
                        headers.Remove(kDecreaseKey);

                        string xAxis = null;
                        string yAxis = null;
                        int pointCount;
                        Vector2[] buckets = null;

                        // With one axis column, each row gives one curve point.
                        if (headers.Count == 1)
                        {
                            xAxis = headers[0];
                            pointCount = rows.Count;
                        }
                        else if (headers.Count == 2)
                        {
                            // With two axis columns the worksheet is in bucket mode: each row is a
                            // min/max range that gives two points and one bucket.
                            xAxis = headers[0];
                            yAxis = headers[1];

                            // If the column names suggest the order is reversed, the two are
                            // swapped so xAxis reads the min column and yAxis reads the max
                            // column.
                            if (xAxis.Contains("_Max") || yAxis.Contains("_Min"))
                            {
                                yAxis = headers[0];
                                xAxis = headers[1];
                            }

                            pointCount = rows.Count * 2;
                            buckets = new Vector2[rows.Count];
                        }
                        else
                        {
                            // Worksheets with zero axis columns or more than two are ignored.
                            continue;
                        }

                        Vector2[] points = new Vector2[pointCount];
                        List<string> increases = new List<string>();
                        List<string> decreases = new List<string>();
                        int i = 0;
                        float highestUtility = 0;
                        bool getImportance = true;
                        float importance = 0;
                        int skipped = 0;
                        foreach (XmlDbRow row in rows)
                        {
                            // Importance is read from the first row only, even if that row is
                            // later skipped for a negative utility.
                            if (getImportance)
                            {
                                importance = (float)row.GetFloat(kImportanceKey);
                                getImportance = false;
                            }
                    
                            string increase = row.GetString(kIncreaseKey);
                            // Action names are collected from every row, including rows skipped
                            // for negative utility.
                            if (increase != null && increase != "")
                                increases.Add(increase);

                            string decrease = row.GetString(kDecreaseKey);
                            if (decrease != null && decrease != "")
                                decreases.Add(decrease);

                            float yVal = (float)row.GetFloat(kUtilityKey);
                            // Negative utility marks a row to skip; skipped counts the points
                            // that row would have written.
                            if (yVal < 0)
                            {
                                skipped += (buckets != null) ? 2 : 1;
                                continue;
                            }

                            // The bias is added to the x or min value, and below to the max value
                            // for buckets.
                            float xVal = (float)row.GetFloat(xAxis) + Demographics.kDemographicValueBias;

                            // i counts only the points actually written, so kept rows stay packed
                            // at the front of points.
                            points[i].x = xVal;
                            points[i].y = yVal;

                            if (yVal > highestUtility)
                                highestUtility = yVal;

                            if (buckets != null)
                            {
                                // Trace for the second kept row in bucket mode: i is 2, the min
                                // point goes to points[2], i becomes 3, bucket 3/2 = 1 gets the
                                // min and max values, points[3] gets the max point, and i ends at
                                // 4.
                                i += 1;
                                buckets[i / 2].x = xVal;
                                xVal = (float)row.GetFloat(yAxis) + Demographics.kDemographicValueBias;
                                buckets[i / 2].y = xVal;
                                points[i].x = xVal;
                                points[i].y = yVal;
                            }

                            i += 1;
                        }

                        // The length equals the number of points written; for example, 3 rows in
                        // bucket mode with one skipped gives 6 - 2 = 4.
                        Vector2[] normalized = new Vector2[pointCount - skipped];
                        // When no utility is positive, the array keeps its default points.
                        if (highestUtility > 0)
                        {
                            // Normalize the points
                            float inverse = 1 / (float)highestUtility;
                            for (i = 0; i < points.Length - skipped; i++)
                            {
                                // For example, utilities 2 and 4 become 0.5 and 1.
                                normalized[i] = new Vector2(points[i].x, points[i].y * (float)inverse);
                            }
                        }

                        DemographicTuning tuning = new DemographicTuning(worksheetName, normalized, importance, buckets, increases, decreases);
                        // The worksheet name serves as both the dictionary key and the tuning's
                        // own key.
                        TuningData[worksheetName] = tuning;
                    }
                }
            }
        }

        private void ParseActions(XmlDbTable actionData)
        {
            foreach (XmlDbRow row in actionData.Rows)
            {
                string key = row.GetString(kNameKey);
                float multiplier = row.GetFloat(kMultiplierKey);
                int category = row.GetInt(kCategoryKey);
                
                float minDelay = row.GetFloat(kDelayMinKey);
                float maxDelay = row.GetFloat(kDelayMaxKey);

                // Only the first row of a category with a non-negative minimum delay sets that
                // category's range; later rows in the same category leave it unchanged.
                if (!CategoryTuning.ContainsKey(category) && minDelay >= 0)
                {
                    // We have to fill this out or else we'll do the sorting for every single action
                    if (maxDelay < minDelay)
                        maxDelay = minDelay;

                    // For example, a minimum of 5 and a maximum of 2 is stored as 5 to 5.
                    CategoryTuning[category] = new DelayTuning(minDelay, maxDelay);
                }

                // Rows with the same name overwrite each other, so the last one wins.
                this.ActionTuning[key] = new ActionTuning(key, multiplier, category);
            }
        }
    }
}
