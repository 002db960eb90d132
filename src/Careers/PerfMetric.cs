using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Careers
{
    // One measure of how well a Sim is doing at the current career level (a skill, the mood, the
    // relationship with the boss, meetings held, ...). A career level row names up to
    // kMaxMetrics metrics in the columns "Metric1", "Metric2", ...: each column holds the class
    // name of a PerfMetric subclass, and the column "Args" plus the same number holds that
    // metric's argument (e.g. the skill of MetricSkillX).
    //
    // The raw value a subclass measures (FindMetricValue) is turned into a score from kMinScore
    // (very bad) to kMaxScore (very good) by four ascending thresholds, read from the column
    // "Thresholds" plus the number as a comma separated list. A negative score means the Sim
    // is falling short on this measure; zero or more means it meets it.
    public abstract class PerfMetric
    {
        public const int kMaxMetrics = 6;
        public const int kMinScore = -2;
        public const int kMaxScore = 2;

        // Used when a row gives no (or unusable) thresholds: nothing scores below -1 once the
        // value reaches 0, and a value of 3 or more is very good.
        private static readonly float[] kDefaultThresholds = new float[] { 0f, 1f, 2f, 3f };

        private readonly int mMetricNumber;
        private readonly string mArgs;
        private readonly float[] mThresholds;

        protected PerfMetric(XmlDbRow row, int metricNumber)
        {
            mMetricNumber = metricNumber;
            mArgs = (row != null && row.Exists("Args" + metricNumber)) ? row.GetString("Args" + metricNumber) : string.Empty;
            mThresholds = ParseThresholds(row, metricNumber);
        }

        // Position of this metric in its level's row (1 for "Metric1").
        public int MetricNumber
        {
            get { return mMetricNumber; }
        }

        // The raw "Args" column of this metric.
        public string Args
        {
            get { return mArgs; }
        }

        // The four ascending boundaries between the five scores.
        public float[] Thresholds
        {
            get { return (float[])mThresholds.Clone(); }
        }

        // The measured value for the career's owner, before scoring.
        protected abstract float FindMetricValue(Career career);

        public abstract string MetricTitle(Career career);

        public abstract string MetricDescription(Career career);

        // The raw measured value (0 when there is no career).
        public float GetMetricValue(Career career)
        {
            if (career == null)
            {
                return 0f;
            }
            return FindMetricValue(career);
        }

        // The score of the owner on this measure, from kMinScore to kMaxScore: each threshold the
        // value reaches raises it by one, starting from kMinScore.
        public int CalcMetric(Career career)
        {
            return ScoreFor(GetMetricValue(career));
        }

        public int ScoreFor(float value)
        {
            int score = kMinScore;
            for (int i = 0; i < mThresholds.Length; i++)
            {
                if (value >= mThresholds[i])
                {
                    score++;
                }
            }
            return Math.Min(kMaxScore, score);
        }

        // Builds the metrics a career level row names. Columns that are empty, name no known
        // PerfMetric class, or whose class cannot be built from (row, number) are skipped.
        public static List<PerfMetric> CreateMetrics(XmlDbRow row)
        {
            List<PerfMetric> metrics = new List<PerfMetric>();
            if (row == null)
            {
                return metrics;
            }
            for (int number = 1; number <= kMaxMetrics; number++)
            {
                string column = "Metric" + number;
                if (!row.Exists(column))
                {
                    continue;
                }
                Type type = FindMetricType(row.GetString(column));
                if (type == null)
                {
                    continue;
                }
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                                                           new Type[] { typeof(XmlDbRow), typeof(int) }, null);
                if (ctor == null)
                {
                    continue;
                }
                PerfMetric metric = ctor.Invoke(new object[] { row, number }) as PerfMetric;
                if (metric != null)
                {
                    metrics.Add(metric);
                }
            }
            return metrics;
        }

        private static Dictionary<string, Type> sMetricTypesByName;

        // A metric class by its full name (as Type.GetType takes it) or, failing that, by its
        // short name or its name within the career class that declares it ("Music.MetricX").
        public static Type FindMetricType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            typeName = typeName.Replace(" ", string.Empty);
            if (typeName.Length == 0)
            {
                return null;
            }
            Type type = Type.GetType(typeName);
            if (type != null)
            {
                return typeof(PerfMetric).IsAssignableFrom(type) && !type.IsAbstract ? type : null;
            }
            if (sMetricTypesByName == null)
            {
                Dictionary<string, Type> byName = new Dictionary<string, Type>(StringComparer.Ordinal);
                foreach (Type candidate in typeof(PerfMetric).Assembly.GetTypes())
                {
                    if (candidate.IsAbstract || !candidate.IsSubclassOf(typeof(PerfMetric)))
                    {
                        continue;
                    }
                    byName[candidate.FullName.Replace('+', '.')] = candidate;
                    if (candidate.DeclaringType != null)
                    {
                        byName[candidate.DeclaringType.Name + "." + candidate.Name] = candidate;
                    }
                    if (!byName.ContainsKey(candidate.Name))
                    {
                        byName[candidate.Name] = candidate;
                    }
                }
                sMetricTypesByName = byName;
            }
            Type found;
            return sMetricTypesByName.TryGetValue(typeName, out found) ? found : null;
        }

        private static float[] ParseThresholds(XmlDbRow row, int metricNumber)
        {
            string column = "Thresholds" + metricNumber;
            if (row == null || !row.Exists(column))
            {
                return (float[])kDefaultThresholds.Clone();
            }
            List<string> parts = row.GetStringList(column, ',', true);
            if (parts == null || parts.Count != kDefaultThresholds.Length)
            {
                return (float[])kDefaultThresholds.Clone();
            }
            float[] thresholds = new float[parts.Count];
            for (int i = 0; i < parts.Count; i++)
            {
                if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out thresholds[i]))
                {
                    return (float[])kDefaultThresholds.Clone();
                }
                if (i > 0 && thresholds[i] < thresholds[i - 1])
                {
                    return (float[])kDefaultThresholds.Clone();
                }
            }
            return thresholds;
        }
    }
}
