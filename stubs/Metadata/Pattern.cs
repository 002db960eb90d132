// Stand-in for the engine's pattern metadata helpers: colour conversions between RGB and HSV, all components in 0..1.
using System;
using Sims3.SimIFace;

namespace Sims3.Metadata
{
    public static class Pattern
    {
        public static Vector3 ColorToHsv(Vector3 rgb)
        {
            float max = Math.Max(rgb.x, Math.Max(rgb.y, rgb.z));
            float min = Math.Min(rgb.x, Math.Min(rgb.y, rgb.z));
            float delta = max - min;
            float h = 0f;
            if (delta > 0f)
            {
                if (max == rgb.x)
                {
                    h = (rgb.y - rgb.z) / delta;
                }
                else if (max == rgb.y)
                {
                    h = 2f + (rgb.z - rgb.x) / delta;
                }
                else
                {
                    h = 4f + (rgb.x - rgb.y) / delta;
                }
                h /= 6f;
                if (h < 0f)
                {
                    h += 1f;
                }
            }
            return new Vector3(h, max > 0f ? delta / max : 0f, max);
        }

        public static Vector3 HsvToColor(Vector3 hsv)
        {
            float h = (hsv.x - (float)Math.Floor(hsv.x)) * 6f;
            float s = hsv.y;
            float v = hsv.z;
            int sector = (int)h % 6;
            float f = h - (int)h;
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
}
