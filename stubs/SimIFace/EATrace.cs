// Stand-in for the engine's EATrace and LogLevel: the engine's trace log, with a threshold level per log group and a record of failed verifications.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }

    public static class EATrace
    {
        public static LogLevel DefaultLevel = LogLevel.Warning;
        public static readonly Dictionary<string, LogLevel> GroupLevels = new Dictionary<string, LogLevel>(StringComparer.OrdinalIgnoreCase);
        public static readonly List<string> Failures = new List<string>();

        public static bool ShouldLog(LogLevel level, string group)
        {
            LogLevel threshold;
            if (group == null || !GroupLevels.TryGetValue(group, out threshold))
            {
                threshold = DefaultLevel;
            }
            return level >= threshold;
        }

        public static bool Verify(bool condition, string message)
        {
            if (!condition)
            {
                Failures.Add(message);
            }
            return condition;
        }
    }
}
