// Stand-in for the engine UI's compositor helpers: colour conversion and reading/writing design presets of complates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI
{
    public static class CompositorUtil
    {
        public static class ColorShifter
        {
            public static Vector3 HsvToColor(Vector3 hsv)
            {
                float h = (hsv.x - (float)Math.Floor(hsv.x)) * 6f;
                float s = hsv.y;
                float v = hsv.z;
                int sector = (int)h;
                float f = h - sector;
                float p = v * (1f - s);
                float q = v * (1f - s * f);
                float t = v * (1f - s * (1f - f));
                switch (sector)
                {
                    case 0: return new Vector3(v, t, p);
                    case 1: return new Vector3(q, v, p);
                    case 2: return new Vector3(p, v, t);
                    case 3: return new Vector3(p, q, v);
                    case 4: return new Vector3(t, p, v);
                    default: return new Vector3(v, p, q);
                }
            }
        }

        public static Vector3 ColorToVector3(Color color)
        {
            return new Vector3(color.Red / 255f, color.Green / 255f, color.Blue / 255f);
        }

        public static KeyValuePair<string, Dictionary<string, Complate>> GetPresetEntry(string preset, uint index, bool processAll)
        {
            Dictionary<string, Complate> lookup = new Dictionary<string, Complate>();
            string top = Complate.ProcessPreset(preset, lookup);
            if (processAll)
            {
                foreach (Complate complate in lookup.Values)
                {
                    complate.Process();
                }
            }
            return new KeyValuePair<string, Dictionary<string, Complate>>(top, lookup);
        }

        public static string GetPresetString(KeyValuePair<string, Dictionary<string, Complate>> preset)
        {
            Complate top;
            if (preset.Value == null || preset.Key == null || !preset.Value.TryGetValue(preset.Key, out top))
            {
                return string.Empty;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<preset />");
            top.AddToPreset(doc, preset.Value);
            return doc.OuterXml;
        }

        public static readonly Dictionary<ResourceKey, string> PartPresets = new Dictionary<ResourceKey, string>();

        public static KeyValuePair<string, Dictionary<string, Complate>> GetPatternsFromCASPart(CASPart part)
        {
            string preset;
            if (!PartPresets.TryGetValue(part.Key, out preset))
            {
                preset = CASUtils.PartDataGetMedatorPreset(part.Key);
            }
            return GetPresetEntry(preset, 0u, false);
        }

        public static int GetNumPatternsInPart(KeyValuePair<string, Dictionary<string, Complate>> preset)
        {
            Complate top;
            if (preset.Value == null || preset.Key == null || !preset.Value.TryGetValue(preset.Key, out top))
            {
                return 0;
            }
            int count = 0;
            foreach (Complate.Variable variable in top.Variables)
            {
                if (variable.Type == Complate.Variable.Types.Pattern)
                {
                    count++;
                }
            }
            return count;
        }

        public static void SetPatternColor(Complate pattern, int colorIndex, Vector3 color)
        {
            int index = 0;
            foreach (Complate.Variable variable in pattern.Variables)
            {
                if (variable.Type == Complate.Variable.Types.Color)
                {
                    if (index == colorIndex)
                    {
                        variable.Value = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},1", color.x, color.y, color.z);
                        return;
                    }
                    index++;
                }
            }
        }
    }
}
