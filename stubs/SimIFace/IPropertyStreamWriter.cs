// Stand-in for the engine's IPropertyStreamWriter: writes keyed values and keyed child blocks of an object's export data.
namespace Sims3.SimIFace
{
    public interface IPropertyStreamWriter
    {
        int Count { get; }

        IPropertyStreamWriter CreateChild(uint key);

        bool AdoptChild(uint key, IPropertyStreamWriter child);

        void CommitChild();

        void CancelChild(uint key);

        bool WriteInt32(uint key, int value);
        bool WriteInt32(uint key, int[] value);

        bool WriteBool(uint key, bool value);
        bool WriteBool(uint key, bool[] value);

        bool WriteUint32(uint key, uint value);
        bool WriteUint32(uint key, uint[] value);

        bool WriteString(uint key, string value);
        bool WriteString(uint key, string[] value);

        bool WriteFloat(uint key, float value);
        bool WriteFloat(uint key, float[] value);

        bool WriteUint64(uint key, ulong value);
        bool WriteUint64(uint key, ulong[] value);

        bool WriteByte(uint key, byte value);
        bool WriteByte(uint key, byte[] value);

        bool WriteInt64(uint key, long value);
        bool WriteInt64(uint key, long[] value);

        bool WriteInt16(uint key, short value);
        bool WriteInt16(uint key, short[] value);

        bool WriteUint16(uint key, ushort value);
        bool WriteUint16(uint key, ushort[] value);
    }
}
