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
        // The options of a fresh install, as the gameplay that reads them takes them when never set: aging on
        // (AgingManager.kAgingEnabledByDefault) with each human life stage its tuned length in aging years at the default
        // 2 sim days per aging year (AgingInterval 0); story progression, occults, pets, horses and celebrities on; the
        // intro tutorial not completed and tutorialettes on (IntroTutorial, Tutorialettes); the lunar cycle of
        // LunarCycleManager's default; every memory kept (MemoriesMode.All, stored one higher); weather on
        // (OptionsModel.IsWeatherEnabledInConfig); every season on, 7 days long (SeasonsManager.ProgressManager).
        private static readonly Dictionary<string, uint> sDefaults = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase)
        {
            { "EnableAging", 1u }, { "AgingStageLengthBaby", 6u }, { "AgingStageLengthToddler", 14u }, { "AgingStageLengthChild", 28u },
            { "AgingStageLengthTeen", 28u }, { "AgingStageLengthYoungAdult", 28u }, { "AgingStageLengthAdult", 70u }, { "AgingStageLengthElder", 40u },
            { "EnableStoryProgression", 1u }, { "EnableVampires", 1u }, { "EnableWerewolves", 1u }, { "EnableFairies", 1u }, { "EnableWitches", 1u },
            { "EnablePets", 1u }, { "EnableHorses", 1u }, { "EnableCelebrities", 1u }, { "EnableIntroTutorial", 1u }, { "EnableTutorial", 1u },
            { "LunarCycleLength", 2u }, { "EnableMemories", 3u }, { "FogEnabled", 1u }, { "RainEnabled", 1u }, { "SnowEnabled", 1u }, { "HailEnabled", 1u },
            { "SummerEnabled", 1u }, { "FallEnabled", 1u }, { "WinterEnabled", 1u }, { "SpringEnabled", 1u },
            { "SummerLength", 7u }, { "FallLength", 7u }, { "WinterLength", 7u }, { "SpringLength", 7u }
        };
        private static readonly Dictionary<string, int> sProperties = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static Resolution sResolution = new Resolution { mWidth = 1280u, mHeight = 720u };

        // No name names no option.
        public static bool GetOption(string name, out uint value)
        {
            value = 0u;
            if (name != null && sOptions.TryGetValue(name, out value))
            {
                return true;
            }
            return GetOptionDefault(name, out value);
        }

        public static bool GetOptionDefault(string name, out uint value)
        {
            value = 0u;
            return name != null && sDefaults.TryGetValue(name, out value);
        }

        public static bool SetOption(string name, uint value)
        {
            if (name == null)
            {
                return false;
            }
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
