/*
 * An immutable two-value struct with member-wise equality, a hash built from both members, and
 * "(First,Second)" text.
 */
using System;

namespace Sims3.Gameplay.Utilities
{
    public struct Pair<TypeA, TypeB>
        : IEquatable<Pair<TypeA, TypeB>>
    {
        public readonly TypeA First;
        public readonly TypeB Second;

        public Pair(TypeA a, TypeB b)
        {
            First = a;
            Second = b;
        }

        #region IEquatable<Pair<TypeA,TypeB>> Members

        public override bool Equals(object obj)
        {
            if (obj is Pair<TypeA, TypeB>)
            {
                Pair<TypeA, TypeB> p = (Pair<TypeA, TypeB>)obj;
                return p.First.Equals(First) && p.Second.Equals(Second);
            }
            return false;
        }

        public bool Equals(Pair<TypeA, TypeB> other)
        {
            return other.First.Equals(First) && other.Second.Equals(Second);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            if (First != null)
                hash ^= First.GetHashCode();
            if (Second != null)
            {
                int hashCode = Second.GetHashCode();
                // Rotating Second's hash by 16 bits means swapped pairs with equal member hashes
                // need not collide; e.g. 0x00010002 and 0x00010002 give 0x00010002 ^ 0x00020001 =
                // 0x00030003. A null member adds 0.
                hash ^= (hashCode >> 16) | (hashCode << 16);
            }
            return hash;
        }

        public override string ToString()
        {
            return string.Format("({0},{1})", First, Second);
        }

        #endregion
    }
}
