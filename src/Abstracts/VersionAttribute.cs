/*
 * Declares an attribute that can be put once on a class and stores one integer version number in a
 * public field.
 */
using System;

namespace Sims3.Gameplay.Abstracts
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class VersionAttribute : Attribute
    {
        public int mVersionNumber;
        public VersionAttribute(int versionNumber)
        {
            mVersionNumber = versionNumber;
        }
    }
}
