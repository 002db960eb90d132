/*
 * Pairs a challenge subject type with the ulong, string and enum-name arrays that go with it. The
 * constructor stores the given array references, and the properties return them without copying.
 */
using System;

namespace Sims3.Gameplay.DynamicChallenges
{
    public class SubjectValuePair
    {
        private ChallengeSubjectType mSubjectType = ChallengeSubjectType.Actor;
        private UInt64[] mUlongValues;
        private string[] mStringValues;
        private string[] mEnumNames;

        // Properties
        public ChallengeSubjectType SubjectType
        {
            get { return mSubjectType; }
        }

        public UInt64[] UlongValues
        {
            get { return mUlongValues; }
        }

        public string[] StringValues
        {
            get { return mStringValues; }
        }

        public string[] EnumNames
        {
            get { return mEnumNames; }
        }

        // Constructors
        public SubjectValuePair(ChallengeSubjectType subjectType, UInt64[] ulongValues, 
            string[] keyValues, string[] enumNames)
        {
            mSubjectType = subjectType;
            mUlongValues = ulongValues;
            // The keyValues argument is what StringValues returns.
            mStringValues = keyValues;
            mEnumNames = enumNames;
        }
    }
}
