// Stand-in for the engine's RenameAttribute: marks a persisted field with the name it had in older saves; Version is the
// persistence version of the data being loaded (the current one when nothing older is loading).
using System;

namespace Sims3.SimIFace
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class RenameAttribute : Attribute
    {
        public const int kCurrentVersion = 1;

        public static int Version = kCurrentVersion;

        private readonly string mOldName;

        public RenameAttribute(string oldName)
        {
            mOldName = oldName;
        }

        public string OldName
        {
            get { return mOldName; }
        }
    }
}
