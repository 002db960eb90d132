// Stand-in for the engine's Color: a packed 32-bit ARGB colour with its channels, presets and stream helpers.
using System;

namespace Sims3.SimIFace
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public enum Preset : uint
        {
            None = 0u,
            Black = 0xFF000000u,
            White = 0xFFFFFFFFu,
            Red = 0xFFFF0000u,
            Green = 0xFF00FF00u,
            Blue = 0xFF0000FFu,
            Yellow = 0xFFFFFF00u,
            Magenta = 0xFFFF00FFu,
            Cyan = 0xFF00FFFFu,
            Orange = 0xFFFFA500u,
            Pink = 0xFFFFC0CBu,
            Purple = 0xFF800080u,
            Brown = 0xFFA52A2Au,
            LightGreen = 0xFF90EE90u,
            LightBlue = 0xFFADD8E6u
        }

        public static readonly Color Unknown = new Color(0u);
        public static readonly Color Undefined = new Color(0u);
        public static readonly Color White = new Color(0xFFFFFFFFu);
        public static readonly Color Black = new Color(0xFF000000u);
        public static readonly Color Yellow = new Color(0xFFFFFF00u);
        public static readonly Color Plum = new Color(0xFFDDA0DDu);
        public static readonly Color SandyBrown = new Color(0xFFF4A460u);

        private uint mARGB;

        public Color(uint argb)
        {
            mARGB = argb;
        }

        public Color(int red, int green, int blue)
            : this(red, green, blue, 255)
        {
        }

        public Color(int red, int green, int blue, int alpha)
        {
            mARGB = ((uint)Clamp(alpha) << 24) | ((uint)Clamp(red) << 16) | ((uint)Clamp(green) << 8) | (uint)Clamp(blue);
        }

        public Color(float red, float green, float blue)
            : this((int)Math.Round(red * 255f), (int)Math.Round(green * 255f), (int)Math.Round(blue * 255f), 255)
        {
        }

        public uint ARGB
        {
            get { return mARGB; }
            set { mARGB = value; }
        }

        public byte Alpha
        {
            get { return (byte)(mARGB >> 24); }
            set { mARGB = (mARGB & 0x00FFFFFFu) | ((uint)value << 24); }
        }

        public byte Red
        {
            get { return (byte)(mARGB >> 16); }
            set { mARGB = (mARGB & 0xFF00FFFFu) | ((uint)value << 16); }
        }

        public byte Green
        {
            get { return (byte)(mARGB >> 8); }
            set { mARGB = (mARGB & 0xFFFF00FFu) | ((uint)value << 8); }
        }

        public byte Blue
        {
            get { return (byte)mARGB; }
            set { mARGB = (mARGB & 0xFFFFFF00u) | value; }
        }

        // Perceived luminance of an RGB colour given as a vector of 0..1 channels.
        public static float CalculatePerceivedLuminence(Vector3 rgb)
        {
            return 0.299f * rgb.x + 0.587f * rgb.y + 0.114f * rgb.z;
        }

        public static bool ExportColorArray(IPropertyStreamWriter writer, Color[] colors, uint key)
        {
            if (colors == null)
            {
                return false;
            }
            uint[] values = new uint[colors.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                values[i] = colors[i].mARGB;
            }
            return writer.WriteUint32(key, values);
        }

        public static bool ImportColorArray(IPropertyStreamReader reader, out Color[] colors, uint key)
        {
            uint[] values;
            if (!reader.ReadUint32(key, out values) || values == null)
            {
                colors = null;
                return false;
            }
            colors = new Color[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                colors[i] = new Color(values[i]);
            }
            return true;
        }

        public static implicit operator Color(Preset preset)
        {
            return new Color((uint)preset);
        }

        public static implicit operator Color(uint argb)
        {
            return new Color(argb);
        }

        public static Color operator +(Color a, Color b)
        {
            return new Color(a.Red + b.Red, a.Green + b.Green, a.Blue + b.Blue, a.Alpha + b.Alpha);
        }

        public static Color operator *(Color a, float s)
        {
            return new Color((int)(a.Red * s), (int)(a.Green * s), (int)(a.Blue * s), a.Alpha);
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.mARGB == b.mARGB;
        }

        public static bool operator !=(Color a, Color b)
        {
            return a.mARGB != b.mARGB;
        }

        public bool Equals(Color other)
        {
            return mARGB == other.mARGB;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && ((Color)obj).mARGB == mARGB;
        }

        public override int GetHashCode()
        {
            return (int)mARGB;
        }

        public override string ToString()
        {
            return mARGB.ToString("X8");
        }

        private static int Clamp(int value)
        {
            return value < 0 ? 0 : (value > 255 ? 255 : value);
        }
    }
}
