// Stand-in for the engine's DeviceConfig: the player's option settings and properties (kept in memory, saved on request), the machine's processor level worked out from its processor count, and the screen resolution.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public struct Resolution
    {
        public uint mWidth;
        public uint mHeight;
    }

    public static class DeviceConfig
    {
        public enum ProcessorLevel
        {
            Low = 0,
            SingleCPU = 0,
            Minimum = 0,
            Level_1 = 0,
            Medium = 1,
            Med = 1,
            DualCPU = 1,
            Intermediate = 1,
            Level_2 = 1,
            High = 2,
            TripleCPU = 2,
            Maximum = 2,
            Level_3 = 2,
            Ultra = 3,
            AboveMaximum = 3,
            Max = 4
        }

        private static readonly Dictionary<string, uint> sOptions = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, uint> sSavedOptions = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, uint> sDefaults = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> sProperties = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static Resolution sResolution = new Resolution { mWidth = 1280u, mHeight = 720u };

        public static bool GetOption(string name, out uint value)
        {
            if (sOptions.TryGetValue(name, out value))
            {
                return true;
            }
            return GetOptionDefault(name, out value);
        }

        public static bool GetOptionDefault(string name, out uint value)
        {
            return sDefaults.TryGetValue(name, out value);
        }

        public static bool SetOption(string name, uint value)
        {
            sOptions[name] = value;
            return true;
        }

        public static void SaveOptions()
        {
            foreach (KeyValuePair<string, uint> pair in sOptions)
            {
                sSavedOptions[pair.Key] = pair.Value;
            }
        }

        // Applying falls back to the last saved settings for options changed since.
        public static void ApplyOptions()
        {
            foreach (KeyValuePair<string, uint> pair in sSavedOptions)
            {
                sOptions[pair.Key] = pair.Value;
            }
        }

        public static int GetProperty(string name, int defaultValue)
        {
            int value;
            return sProperties.TryGetValue(name, out value) ? value : defaultValue;
        }

        public static void SetProperty(string name, int value)
        {
            sProperties[name] = value;
        }

        public static ProcessorLevel GetProcessorLevel()
        {
            int count = System.Environment.ProcessorCount;
            if (count <= 1)
            {
                return ProcessorLevel.Low;
            }
            if (count == 2)
            {
                return ProcessorLevel.Medium;
            }
            if (count <= 4)
            {
                return ProcessorLevel.High;
            }
            return count <= 8 ? ProcessorLevel.Ultra : ProcessorLevel.Max;
        }

        public static bool IsMac()
        {
            return OperatingSystem.IsMacOS();
        }

        public static Resolution GetCurrentResolution(out bool widescreen)
        {
            widescreen = sResolution.mWidth * 10u >= sResolution.mHeight * 16u;
            return sResolution;
        }

        // There is no graphics card to reject: the stand-in draws nothing.
        public static bool IsCardSupported()
        {
            return true;
        }

        public static bool IsCardRecognized()
        {
            return true;
        }
    }
}
