// Stand-in for the engine's ObjectGuid: the id by which the engine knows a script object.
using System;

namespace Sims3.SimIFace
{
    [Serializable]
    public struct ObjectGuid : IEquatable<ObjectGuid>
    {
        public static readonly ObjectGuid InvalidObjectGuid = new ObjectGuid(0uL);

        public ulong mValue;

        public ObjectGuid(ulong value)
        {
            mValue = value;
        }

        public ulong Value
        {
            get { return mValue; }
        }

        public bool IsValid
        {
            get { return mValue != 0uL; }
        }

        public T ObjectFromId<T>() where T : class
        {
            IScriptProxy proxy = ScriptProxy.Find(this);
            return proxy != null ? proxy.Target as T : null;
        }

        public bool Equals(ObjectGuid other)
        {
            return mValue == other.mValue;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectGuid && ((ObjectGuid)obj).mValue == mValue;
        }

        public override int GetHashCode()
        {
            return mValue.GetHashCode();
        }

        public override string ToString()
        {
            return mValue.ToString("X16");
        }

        public string ToString(string format)
        {
            return mValue.ToString(format);
        }

        public static bool operator ==(ObjectGuid a, ObjectGuid b)
        {
            return a.mValue == b.mValue;
        }

        public static bool operator !=(ObjectGuid a, ObjectGuid b)
        {
            return a.mValue != b.mValue;
        }
    }
}
