// Stand-in for the engine's RouteAnimationSpec: the locomotion state a route is animated with, per age, gender, species.
using System;

namespace Sims3.SimIFace
{
    public struct RouteAnimationSpec : IEquatable<RouteAnimationSpec>
    {
        public string mLocomotionState;
        public uint mAge;
        public uint mGender;
        public uint mSpecies;
        public uint mStyleNameHash;

        public RouteAnimationSpec(string locomotionState)
            : this(locomotionState, 0u, 0u, 0u)
        {
        }

        public RouteAnimationSpec(string locomotionState, uint age, uint gender, uint species)
        {
            mLocomotionState = locomotionState;
            mAge = age;
            mGender = gender;
            mSpecies = species;
            mStyleNameHash = locomotionState != null ? ResourceUtils.HashString32(locomotionState) : 0u;
        }

        public bool Equals(RouteAnimationSpec other)
        {
            return mLocomotionState == other.mLocomotionState && mAge == other.mAge && mGender == other.mGender && mSpecies == other.mSpecies;
        }

        public override bool Equals(object obj)
        {
            return obj is RouteAnimationSpec && Equals((RouteAnimationSpec)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(mLocomotionState, mAge, mGender, mSpecies);
        }
    }
}
