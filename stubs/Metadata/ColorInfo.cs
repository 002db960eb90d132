// Stand-in for the engine's colour info: the colours (and per-fabric colours) of a hair or pattern preset. Its data is a run of
// 32-bit ARGB colours; presets give it through the colour variables of their complates.
using System;
using System.Collections.Generic;
using System.Globalization;
using Sims3.SimIFace;

namespace Sims3.Metadata
{
    public class ColorInfo
    {
        public enum PreferredUse
        {
            None,
            Hair
        }

        public enum eUsageSubCategory
        {
            None,
            Dog_Pedigree
        }

        public class FabricInfo
        {
            public string Name;
            public Color[] Colors = new Color[0];
            public float[] HSVBases = new float[0];
        }

        private static readonly Dictionary<ResourceKey, ColorInfo> sRegistered = new Dictionary<ResourceKey, ColorInfo>();

        public ResourceKey Key;
        public Color[] Colors = new Color[0];
        public FabricInfo[] Fabrics = new FabricInfo[0];
        public PreferredUse Usage;
        public eUsageSubCategory UsageSubCategory;

        public ColorInfo()
        {
        }

        public ColorInfo(ResourceKey key, byte[] data)
        {
            Key = key;
            if (data != null)
            {
                Colors = new Color[data.Length / 4];
                for (int i = 0; i < Colors.Length; i++)
                {
                    Colors[i] = new Color(BitConverter.ToUInt32(data, i * 4));
                }
            }
        }

        public static void Register(ColorInfo info)
        {
            sRegistered[info.Key] = info;
        }

        public static ColorInfo FromResourceKey(ResourceKey key)
        {
            ColorInfo info;
            return sRegistered.TryGetValue(key, out info) ? info : new ColorInfo(key, null);
        }

        public static ColorInfo ExtractColorInfo(Dictionary<string, Complate> lookup)
        {
            ColorInfo info = new ColorInfo();
            List<FabricInfo> fabrics = new List<FabricInfo>();
            List<Color> allColors = new List<Color>();
            foreach (KeyValuePair<string, Complate> pair in lookup)
            {
                List<Color> colors = new List<Color>();
                List<float> hsvBases = new List<float>();
                foreach (Complate.Variable variable in pair.Value.Variables)
                {
                    if (variable.Type == Complate.Variable.Types.Color)
                    {
                        colors.Add(ParseColor(variable.Value));
                    }
                    else if (variable.Type == Complate.Variable.Types.Float && variable.Name.StartsWith("HSVBase", StringComparison.OrdinalIgnoreCase))
                    {
                        float value;
                        if (float.TryParse(variable.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            hsvBases.Add(value);
                        }
                    }
                }
                if (colors.Count > 0)
                {
                    FabricInfo fabric = new FabricInfo();
                    fabric.Name = pair.Key;
                    fabric.Colors = colors.ToArray();
                    fabric.HSVBases = hsvBases.ToArray();
                    fabrics.Add(fabric);
                    allColors.AddRange(colors);
                }
            }
            info.Fabrics = fabrics.ToArray();
            info.Colors = allColors.ToArray();
            return info;
        }

        public static Complate ApplyColorInfo(Dictionary<string, Complate> lookup, ColorInfo info)
        {
            Complate top = null;
            foreach (KeyValuePair<string, Complate> pair in lookup)
            {
                if (top == null || CountPatterns(pair.Value) > CountPatterns(top))
                {
                    top = pair.Value;
                }
                if (info == null)
                {
                    continue;
                }
                foreach (FabricInfo fabric in info.Fabrics)
                {
                    if (fabric.Name != pair.Key)
                    {
                        continue;
                    }
                    int index = 0;
                    foreach (Complate.Variable variable in pair.Value.Variables)
                    {
                        if (variable.Type == Complate.Variable.Types.Color && index < fabric.Colors.Length)
                        {
                            variable.Value = FormatColor(fabric.Colors[index++]);
                        }
                    }
                }
            }
            return top;
        }

        private static int CountPatterns(Complate complate)
        {
            int count = 0;
            foreach (Complate.Variable variable in complate.Variables)
            {
                if (variable.Type == Complate.Variable.Types.Pattern)
                {
                    count++;
                }
            }
            return count;
        }

        private static Color ParseColor(string text)
        {
            string[] parts = (text ?? string.Empty).Split(',');
            float[] channels = new float[] { 0f, 0f, 0f, 1f };
            for (int i = 0; i < parts.Length && i < 4; i++)
            {
                float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out channels[i]);
            }
            return new Color((int)(channels[0] * 255f), (int)(channels[1] * 255f), (int)(channels[2] * 255f), (int)(channels[3] * 255f));
        }

        private static string FormatColor(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", color.Red / 255f, color.Green / 255f, color.Blue / 255f, color.Alpha / 255f);
        }
    }
}
