// Stand-in for the engine's property stream reader: reads a property stream tree back from a binary stream or a parent block; derived readers read their own fields through mStream.
// An array not in the stream reads as an empty one.
using System;
using System.IO;

namespace Sims3.SimIFace
{
    public class PropertyStreamReader : IPropertyStreamReader
    {
        internal PropertyNode mNode;
        protected BinaryReader mStream;

        public PropertyStreamReader()
        {
        }

        internal PropertyStreamReader(PropertyNode node)
        {
            Attach(node);
        }

        public void Open(BinaryReader source)
        {
            Attach(PropertyNode.Load(source));
        }

        public void Close()
        {
            mNode = null;
            mStream = null;
        }

        public IPropertyStreamReader GetChild(uint key)
        {
            PropertyNode child;
            if (mNode != null && mNode.Children.TryGetValue(key, out child))
            {
                return new PropertyStreamReader(child);
            }
            return null;
        }

        public bool AdoptChild(uint key, IPropertyStreamReader child)
        {
            PropertyStreamReader reader = child as PropertyStreamReader;
            PropertyNode node;
            if (reader == null || mNode == null || !mNode.Children.TryGetValue(key, out node))
            {
                return false;
            }
            reader.Attach(node);
            return true;
        }

        public bool ReadString(out string value)
        {
            if (mStream == null || mStream.BaseStream.Position >= mStream.BaseStream.Length)
            {
                value = null;
                return false;
            }
            value = mStream.ReadString();
            return true;
        }

        public bool ReadInt32(uint key, out int value) { return Get(key, out value, default(int)); }
        public bool ReadInt32(uint key, out int value, int defaultValue) { return Get(key, out value, defaultValue); }
        public bool ReadInt32(uint key, out int[] value, bool asArray = true) { return Get(key, out value, new int[0]); }
        public bool ReadBool(uint key, out bool value) { return Get(key, out value, default(bool)); }
        public bool ReadBool(uint key, out bool value, bool defaultValue) { return Get(key, out value, defaultValue); }
        public bool ReadBool(uint key, out bool[] value, bool asArray = true) { return Get(key, out value, new bool[0]); }
        public bool ReadUint32(uint key, out uint value) { return Get(key, out value, default(uint)); }
        public bool ReadUint32(uint key, out uint value, uint defaultValue) { return Get(key, out value, defaultValue); }
        public bool ReadUint32(uint key, out uint[] value, bool asArray = true) { return Get(key, out value, new uint[0]); }
        public bool ReadString(uint key, out string value) { return Get(key, out value, default(string)); }
        public bool ReadString(uint key, out string value, string defaultValue) { return Get(key, out value, defaultValue); }
        public bool ReadString(uint key, out string[] value, bool asArray = true) { return Get(key, out value, new string[0]); }
        public bool ReadFloat(uint key, out float value) { return Get(key, out value, default(float)); }
        public bool ReadFloat(uint key, out float value, float defaultValue) { return Get(key, out value, defaultValue); }
        public bool ReadFloat(uint key, out float[] value, bool asArray = true) { return Get(key, out value, new float[0]); }
        public bool ReadUint64(uint key, out ulong value) { return Get(key, out value, default(ulong)); }
        public bool ReadUint64(uint key, out ulong value, ulong defaultValue) { return Get(key, out value, defaultValue); }
        public bool ReadUint64(uint key, out ulong[] value, bool asArray = true) { return Get(key, out value, new ulong[0]); }
        public bool ReadByte(uint key, out byte value) { return Get(key, out value, default(byte)); }
        public bool ReadByte(uint key, out byte value, byte defaultValue) { return Get(key, out value, defaultValue); }
        public bool ReadByte(uint key, out byte[] value, bool asArray = true) { return Get(key, out value, new byte[0]); }
        public bool ReadInt64(uint key, out long value) { return Get(key, out value, default(long)); }
        public bool ReadInt64(uint key, out long value, long defaultValue) { return Get(key, out value, defaultValue); }
        public bool ReadInt64(uint key, out long[] value, bool asArray = true) { return Get(key, out value, new long[0]); }
        public bool ReadInt16(uint key, out short value) { return Get(key, out value, default(short)); }
        public bool ReadInt16(uint key, out short value, short defaultValue) { return Get(key, out value, defaultValue); }
        public bool ReadInt16(uint key, out short[] value, bool asArray = true) { return Get(key, out value, new short[0]); }
        public bool ReadUint16(uint key, out ushort value) { return Get(key, out value, default(ushort)); }
        public bool ReadUint16(uint key, out ushort value, ushort defaultValue) { return Get(key, out value, defaultValue); }
        public bool ReadUint16(uint key, out ushort[] value, bool asArray = true) { return Get(key, out value, new ushort[0]); }

        private void Attach(PropertyNode node)
        {
            mNode = node;
            mStream = new BinaryReader(new MemoryStream(node.Raw ?? new byte[0]));
        }

        private bool Get<T>(uint key, out T value, T defaultValue)
        {
            object stored;
            if (mNode != null && mNode.Values.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = defaultValue;
            return false;
        }
    }
}
