// Stand-in for the engine's tuning attributes: mark the fields, classes and assemblies whose values the engine's tuning XML sets.
using System;

namespace Sims3.SimIFace
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class TunableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class TunableCommentAttribute : Attribute
    {
        private string mComment;

        public TunableCommentAttribute(string comment)
        {
            mComment = comment;
        }

        public string Comment
        {
            get { return mComment; }
        }
    }

    // Marks a member whose value each instance keeps in its own tuning, rather than the class's.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class InstanceTunableAttribute : Attribute
    {
    }
}
