// Stand-in for the engine's property stream writer: an in-memory tree of keyed values, keyed children and raw data that it writes to a binary stream on Close; derived writers add their own fields through mStream.
using System;
using System.Collections.Generic;
using System.IO;

namespace Sims3.SimIFace
{
    public class PropertyStreamWriter : IPropertyStreamWriter
    {
        internal PropertyNode mNode = new PropertyNode();
        protected BinaryWriter mStream;
        private MemoryStream mRaw = new MemoryStream();
        private BinaryWriter mTarget;
        private PropertyStreamWriter mPending;
        private uint mPendingKey;

        public PropertyStreamWriter()
        {
            mStream = new BinaryWriter(mRaw);
        }

        public void Open(BinaryWriter target)
        {
            mTarget = target;
        }

        public void Close()
        {
            if (mTarget != null)
            {
                Flush();
                mNode.Save(mTarget);
                mTarget.Flush();
                mTarget = null;
            }
        }

        public int Count
        {
            get { return mNode.Values.Count + mNode.Children.Count + (mRaw.Length > 0 ? 1 : 0); }
        }

        public IPropertyStreamWriter CreateChild(uint key)
        {
            mPending = new PropertyStreamWriter();
            mPendingKey = key;
            return mPending;
        }

        public bool AdoptChild(uint key, IPropertyStreamWriter child)
        {
            mPending = child as PropertyStreamWriter;
            mPendingKey = key;
            return mPending != null;
        }

        public void CommitChild()
        {
            if (mPending != null)
            {
                mPending.Flush();
                mNode.Children[mPendingKey] = mPending.mNode;
                mPending = null;
            }
        }

        public void CancelChild(uint key)
        {
            if (mPending != null && mPendingKey == key)
            {
                mPending = null;
            }
            mNode.Children.Remove(key);
        }

        public bool WriteString(string value)
        {
            mStream.Write(value ?? string.Empty);
            return true;
        }

        public bool WriteInt32(uint key, int value) { return Put(key, value); }
        public bool WriteInt32(uint key, int[] value) { return Put(key, value); }
        public bool WriteBool(uint key, bool value) { return Put(key, value); }
        public bool WriteBool(uint key, bool[] value) { return Put(key, value); }
        public bool WriteUint32(uint key, uint value) { return Put(key, value); }
        public bool WriteUint32(uint key, uint[] value) { return Put(key, value); }
        public bool WriteString(uint key, string value) { return Put(key, value); }
        public bool WriteString(uint key, string[] value) { return Put(key, value); }
        public bool WriteFloat(uint key, float value) { return Put(key, value); }
        public bool WriteFloat(uint key, float[] value) { return Put(key, value); }
        public bool WriteUint64(uint key, ulong value) { return Put(key, value); }
        public bool WriteUint64(uint key, ulong[] value) { return Put(key, value); }
        public bool WriteByte(uint key, byte value) { return Put(key, value); }
        public bool WriteByte(uint key, byte[] value) { return Put(key, value); }
        public bool WriteInt64(uint key, long value) { return Put(key, value); }
        public bool WriteInt64(uint key, long[] value) { return Put(key, value); }
        public bool WriteInt16(uint key, short value) { return Put(key, value); }
        public bool WriteInt16(uint key, short[] value) { return Put(key, value); }
        public bool WriteUint16(uint key, ushort value) { return Put(key, value); }
        public bool WriteUint16(uint key, ushort[] value) { return Put(key, value); }

        private void Flush()
        {
            mStream.Flush();
            mNode.Raw = mRaw.ToArray();
        }

        private bool Put(uint key, object value)
        {
            mNode.Values[key] = value ?? string.Empty;
            return true;
        }
    }

    // One block of a property stream and its binary form: typed values, raw bytes, then children, each under its key.
    internal sealed class PropertyNode
    {
        private static readonly Type[] sTypes = { typeof(int), typeof(bool), typeof(uint), typeof(string), typeof(float), typeof(ulong), typeof(byte), typeof(long), typeof(short), typeof(ushort) };

        public Dictionary<uint, object> Values = new Dictionary<uint, object>();
        public Dictionary<uint, PropertyNode> Children = new Dictionary<uint, PropertyNode>();
        public byte[] Raw = new byte[0];

        public void Save(BinaryWriter w)
        {
            w.Write(Values.Count);
            foreach (KeyValuePair<uint, object> pair in Values)
            {
                w.Write(pair.Key);
                Array array = pair.Value as Array;
                Type type = array != null ? pair.Value.GetType().GetElementType() : pair.Value.GetType();
                int tag = Array.IndexOf(sTypes, type);
                w.Write((byte)(array != null ? tag + 16 : tag));
                if (array == null)
                {
                    WriteOne(w, tag, pair.Value);
                    continue;
                }
                w.Write(array.Length);
                foreach (object item in array)
                {
                    WriteOne(w, tag, item);
                }
            }
            w.Write(Raw.Length);
            w.Write(Raw);
            w.Write(Children.Count);
            foreach (KeyValuePair<uint, PropertyNode> pair in Children)
            {
                w.Write(pair.Key);
                pair.Value.Save(w);
            }
        }

        public static PropertyNode Load(BinaryReader r)
        {
            PropertyNode node = new PropertyNode();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                uint key = r.ReadUInt32();
                int tag = r.ReadByte();
                if (tag < 16)
                {
                    node.Values[key] = ReadOne(r, tag);
                    continue;
                }
                Array array = Array.CreateInstance(sTypes[tag - 16], r.ReadInt32());
                for (int j = 0; j < array.Length; j++)
                {
                    array.SetValue(ReadOne(r, tag - 16), j);
                }
                node.Values[key] = array;
            }
            node.Raw = r.ReadBytes(r.ReadInt32());
            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                uint key = r.ReadUInt32();
                node.Children[key] = Load(r);
            }
            return node;
        }

        private static void WriteOne(BinaryWriter w, int tag, object value)
        {
            switch (tag)
            {
                case 0: w.Write((int)value); break;
                case 1: w.Write((bool)value); break;
                case 2: w.Write((uint)value); break;
                case 3: w.Write((string)value ?? string.Empty); break;
                case 4: w.Write((float)value); break;
                case 5: w.Write((ulong)value); break;
                case 6: w.Write((byte)value); break;
                case 7: w.Write((long)value); break;
                case 8: w.Write((short)value); break;
                default: w.Write((ushort)value); break;
            }
        }

        private static object ReadOne(BinaryReader r, int tag)
        {
            switch (tag)
            {
                case 0: return r.ReadInt32();
                case 1: return r.ReadBoolean();
                case 2: return r.ReadUInt32();
                case 3: return r.ReadString();
                case 4: return r.ReadSingle();
                case 5: return r.ReadUInt64();
                case 6: return r.ReadByte();
                case 7: return r.ReadInt64();
                case 8: return r.ReadInt16();
                default: return r.ReadUInt16();
            }
        }
    }
}
