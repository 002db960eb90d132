// Stand-in for the engine's persistence attributes: mark what the engine's save system writes and reads back.
using System;

namespace Sims3.SimIFace
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class PersistableAttribute : Attribute
    {
        private bool mPersistable;

        public PersistableAttribute()
            : this(true)
        {
        }

        public PersistableAttribute(bool persistable)
        {
            mPersistable = persistable;
        }

        public bool Persistable
        {
            get { return mPersistable; }
        }

        public Type FormatterType { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class PersistableStaticAttribute : Attribute
    {
        private bool mPersistable;

        public PersistableStaticAttribute()
            : this(true)
        {
        }

        public PersistableStaticAttribute(bool persistable)
        {
            mPersistable = persistable;
        }

        public bool Persistable
        {
            get { return mPersistable; }
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class LoadFieldAttribute : Attribute
    {
        private string mName;

        public LoadFieldAttribute(string name)
        {
            mName = name;
        }

        public string Name
        {
            get { return mName; }
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class TaskSaveSafeAttribute : Attribute
    {
        private bool mSafe;

        public TaskSaveSafeAttribute(bool safe)
        {
            mSafe = safe;
        }

        public bool Safe
        {
            get { return mSafe; }
        }
    }
}
