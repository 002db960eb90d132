/*
 * Immutable description of one challenge circumstance building block. The constructor copies every
 * setting into private fields once, and read-only properties expose them afterwards, so no member
 * changes an instance after it is built. The count, check and feedback functions are held as names
 * rather than delegates, alongside the trigger event, the input subject kind, whether a number is
 * accepted, the required product and the social and third-party flags.
 */
using System;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;

namespace Sims3.Gameplay.DynamicChallenges
{
    public sealed class CircumstancePrimitive
    {
        public string DisplayName
        {
            get { return mDisplayName; }
        }

        public string Category
        {
            get { return mCategory; }
        }

        public string CountFunctionName
        {
            get { return mCountFunctionName; }
        }

        public string CheckFunctionName
        {
            get { return mCheckFunctionName; }
        }

        public string FeedbackFunctionName
        {
            get { return mFeedbackFunctionName; }
        }

        /// <summary>
        /// Kind of subject a primitive's input refers to; stored in mSubjectType and read through
        /// SubjectType.
        /// </summary>
        public enum mInputSubjectType { None, Career, Fish, Harvestable, Meal, Object, ObjectCategory, Plantable, Skill, Sim,
            PhotoSubject , Pet };

        string mDisplayName;
        string mCountFunctionName;
        string mCheckFunctionName;
        string mFeedbackFunctionName;
        EventTypeId mTriggerEvent;
        bool mSatisfiableByThirdParty;
        bool mIsSocialPrimitive;
        mInputSubjectType mSubjectType;

        uint mId;
        bool mAcceptsNumber;
        ProductVersion mProductRequired;
        string mCategory;

        public uint Id
        {
            get { return mId; }
        }

        public EventTypeId TriggerEvent
        {
            get { return mTriggerEvent; }
        }

        public bool AcceptsNumber
        {
            get { return mAcceptsNumber; }
        }

        public bool IsSatisfiableByThirdParty
        {
            get { return mSatisfiableByThirdParty; }
        }

        public bool IsSocialPrimitive
        {
            get { return mIsSocialPrimitive; }
        }

        public ProductVersion ProductRequired
        {
            get { return mProductRequired; }
        }

        public mInputSubjectType SubjectType
        {
            get { return mSubjectType; }
        }

        /// <summary>
        /// Parameter order differs from the property order: checkName, then feedbackName, then
        /// countName, and isSocial comes before isThirdParty, so swapping positional arguments
        /// silently mislabels the functions or flags.
        /// </summary>
        public CircumstancePrimitive(uint id, string name, string category, string checkName, string feedbackName, string countName,
            EventTypeId eventId, bool acceptsNumber, bool isSocial, bool isThirdParty, ProductVersion requiredProducts, 
            mInputSubjectType inputType)
        {
            mId = id;

            mDisplayName = name;
            mCategory = category;
            mAcceptsNumber = acceptsNumber;
            mProductRequired = requiredProducts;

            mSubjectType = inputType;

            mCheckFunctionName = checkName;
            mFeedbackFunctionName = feedbackName;
            mCountFunctionName = countName;

            mIsSocialPrimitive = isSocial;
            mSatisfiableByThirdParty = isThirdParty;
            mTriggerEvent = eventId;
        }
    }
}
