// Stand-in for the engine's IPropertyStreamReader: reads back keyed values and keyed child blocks of an object's export data.
namespace Sims3.SimIFace
{
    // The array readers take a trailing flag so that a call with `out var` picks the single-value reader.
    public interface IPropertyStreamReader
    {
        IPropertyStreamReader GetChild(uint key);

        bool AdoptChild(uint key, IPropertyStreamReader child);

        bool ReadInt32(uint key, out int value);
        bool ReadInt32(uint key, out int value, int defaultValue);
        bool ReadInt32(uint key, out int[] value, bool asArray = true);

        bool ReadBool(uint key, out bool value);
        bool ReadBool(uint key, out bool value, bool defaultValue);
        bool ReadBool(uint key, out bool[] value, bool asArray = true);

        bool ReadUint32(uint key, out uint value);
        bool ReadUint32(uint key, out uint value, uint defaultValue);
        bool ReadUint32(uint key, out uint[] value, bool asArray = true);

        bool ReadString(uint key, out string value);
        bool ReadString(uint key, out string value, string defaultValue);
        bool ReadString(uint key, out string[] value, bool asArray = true);

        bool ReadFloat(uint key, out float value);
        bool ReadFloat(uint key, out float value, float defaultValue);
        bool ReadFloat(uint key, out float[] value, bool asArray = true);

        bool ReadUint64(uint key, out ulong value);
        bool ReadUint64(uint key, out ulong value, ulong defaultValue);
        bool ReadUint64(uint key, out ulong[] value, bool asArray = true);

        bool ReadByte(uint key, out byte value);
        bool ReadByte(uint key, out byte value, byte defaultValue);
        bool ReadByte(uint key, out byte[] value, bool asArray = true);

        bool ReadInt64(uint key, out long value);
        bool ReadInt64(uint key, out long value, long defaultValue);
        bool ReadInt64(uint key, out long[] value, bool asArray = true);

        bool ReadInt16(uint key, out short value);
        bool ReadInt16(uint key, out short value, short defaultValue);
        bool ReadInt16(uint key, out short[] value, bool asArray = true);

        bool ReadUint16(uint key, out ushort value);
        bool ReadUint16(uint key, out ushort value, ushort defaultValue);
        bool ReadUint16(uint key, out ushort[] value, bool asArray = true);
    }
}
