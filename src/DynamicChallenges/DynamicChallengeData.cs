/*
 * Describes a dynamic challenge: DynamicChallengeData holds its rewards, dates, scope, platform,
 * themes and text keys, and points at success and failure trees made of CircumstanceData nodes.
 * ConstructFromLogicString builds such a tree by recursively splitting a parenthesized logic
 * string into an operation with left and right subtrees. Each bare numeric ID becomes a leaf by
 * copying the matching node out of a caller-supplied dictionary. Interior nodes carry only an
 * Operation and their children, while leaves carry the condition's fields and SubjectValuePair
 * array. DynamicChallengeData's constructor does not build the trees; CircumstanceRoot,
 * FailureRoot and LogicString are assigned through their setters.
 */
using System;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using System.Text.RegularExpressions;


namespace Sims3.Gameplay.DynamicChallenges
{
    public class CircumstanceData
    {
        /// <summary>
        /// Nothing in the parsing code sets this. Interior nodes created during parsing keep null,
        /// while leaves take the source node's owner through CopyValuesFrom.
        /// </summary>
        private DynamicChallengeData mOwner;
        
        /// <summary>
        /// Children of an interior node in a parsed tree. Both stay null on leaves because
        /// CopyValuesFrom does not copy them.
        /// </summary>
        private CircumstanceData mLeft;

        private CircumstanceData mRight;

        /// <summary>
        /// Set from the id argument and copied by CopyValuesFrom; interior nodes built from a logic
        /// string keep 0.
        /// </summary>
        private UInt32 mCircumstanceId = 0;
      
        /// <summary>
        /// Receives the constructors' primitiveId argument.
        /// </summary>
        private UInt32 mCompletionConditionId = 0;
      
        private DynamicChallengeInternalTreeCircumstance.OperationType mOperation;

        private UInt32 mSpecialTargetId = 0;

        private bool mIsFailureCondition = false;

        private Int32 mInputNumber = 0;

        /// <summary>
        /// Has no setter, so only the constructors and CopyValuesFrom assign it; nodes from the
        /// parameterless constructor report 0.
        /// </summary>
        private Int32 mNecessaryCompletions;

        private string mStartFunctionName = null;
      
        /// <summary>
        /// The first full constructor wraps its single subject in a one-element array, and the
        /// second stores the caller's array reference as given.
        /// </summary>
        private SubjectValuePair[] mSubjects = null;

        private string mDisplayName = null;

        private bool mCallCheckFunctionOnTarget = false;

        private string mCountFunctionName = null;

        private string mCheckFunctionName = null;

        private string mFeedbackFunctionName = null;

        private string mSocialName = null;

        private global::Sims3.Gameplay.EventSystem.EventTypeId mTriggerEvent;

        private bool mSatisfiableByThirdParty = false;

        private bool mIsSocialPrimitive = false;

        public DynamicChallengeData Owner
        {
            get { return mOwner; }
            set { mOwner = value; }
        }

        public CircumstanceData Left
        {
            get { return mLeft; }
            set { mLeft=value; }
        }

        public CircumstanceData Right
        {
            get { return mRight; }
            set { mRight = value; }
        }

        public UInt32 CircumstanceId
        {
            get { return mCircumstanceId; }
            set { mCircumstanceId = value; }
        }
              
        public UInt32 CompletionConditionId
        {
            get { return mCompletionConditionId; }
            set { mCompletionConditionId = value; }
        }

        public bool IsFailureCondition
        {
            get { return mIsFailureCondition; }
            set { mIsFailureCondition = value; }
        }

        public Int32 InputNumber
        {
            get { return mInputNumber; }
            set { mInputNumber = value; }
        }

        public Int32 NecessaryCompletions
        {
            get { return mNecessaryCompletions; }
        }

        public UInt32 SpecialTargetId
        {
            get { return mSpecialTargetId; }
            set { mSpecialTargetId = value; }
        }

        public string StartFunctionName
        {
            get { return mStartFunctionName; }
            set { mStartFunctionName = value; }
        }

        public DynamicChallengeInternalTreeCircumstance.OperationType Operation
        {
            get { return mOperation; }
            set { mOperation = value; }
        }

        public string DisplayName
        {
            get { return mDisplayName; }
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

        public global::Sims3.Gameplay.EventSystem.EventTypeId TriggerEvent
        {
            get { return mTriggerEvent; }
        }

        public bool IsSatisfiableByThirdParty
        {
            get { return mSatisfiableByThirdParty; }
        }

        public bool IsSocialPrimitive
        {
            get { return mIsSocialPrimitive; }
        }

        public string SocialName
        {
            get { return mSocialName; }
        }

        public bool CallCheckFunctionOnTarget
        {
            get { return mCallCheckFunctionOnTarget; }
        }

        public SubjectValuePair[] ChallengeSubjects
        {
            get { return mSubjects; }
        }

        // Constructor
        public CircumstanceData()
        { }

        public CircumstanceData(
            UInt32 id, 
            bool isFailure,
            UInt32 primitiveId, 
            Int32 inputNumber,
            Int32 necessaryCompletions,
            UInt32 targetId, 
            bool callCheckFunctionOnTarget,
            string startFunctionName,
            string checkFunctionName, 
            string countFunctionName, 
            string feedbackFunctionName,
            bool isSocial,
            string socialName,
            bool satisfiableByThirdParty,
            global::Sims3.Gameplay.EventSystem.EventTypeId triggerName,
            ChallengeSubjectType subjectType,
            string displayName, 
            string[] stringValues, 
            string[] enumNames,
            UInt64[] enumValues)
		{

		mCircumstanceId = id;
		mIsFailureCondition = isFailure;
		mCompletionConditionId = primitiveId;
		mInputNumber = inputNumber;
		mNecessaryCompletions = necessaryCompletions;
		mSpecialTargetId = targetId;
		mStartFunctionName = startFunctionName;
		mCountFunctionName = countFunctionName;
		mCheckFunctionName = checkFunctionName;
		mFeedbackFunctionName = feedbackFunctionName;
		mIsSocialPrimitive = isSocial;
		mCallCheckFunctionOnTarget = callCheckFunctionOnTarget;
		mSatisfiableByThirdParty = satisfiableByThirdParty;
		mTriggerEvent = triggerName;
		// The pair's constructor takes ulong values before string values, so enumValues fills
		// UlongValues, stringValues fills StringValues and enumNames fills EnumNames.
		mSubjects = new SubjectValuePair[1] { new SubjectValuePair(subjectType, enumValues, stringValues, enumNames) };
		mDisplayName = displayName;
		mSocialName = socialName;
		}

        /// <summary>
        /// Makes the same field assignments as the constructor above but takes a ready-made subject
        /// array. It stores the reference, so later changes to that array show through
        /// ChallengeSubjects.
        /// </summary>
        public CircumstanceData(
            UInt32 id,
            bool isFailure,
            UInt32 primitiveId, 
            Int32 inputNumber,
            Int32 necessaryCompletions,
            UInt32 targetId,
            bool callCheckFunctionOnTarget,
            string startFunctionName,
            string checkFunctionName, 
            string countFunctionName,
            string feedbackFunctionName,
            bool isSocial,
            string socialName,
            bool satisfiableByThirdParty,
            global::Sims3.Gameplay.EventSystem.EventTypeId triggerName,
            string displayName, 
            SubjectValuePair[] subjects)
        {
            mCircumstanceId = id;
            mIsFailureCondition = isFailure;
            mCompletionConditionId = primitiveId;
            mInputNumber = inputNumber;
            mNecessaryCompletions = necessaryCompletions;
            mSpecialTargetId = targetId;
            mStartFunctionName = startFunctionName;
            mCountFunctionName = countFunctionName;
            mCheckFunctionName = checkFunctionName;
            mFeedbackFunctionName = feedbackFunctionName;
            mIsSocialPrimitive = isSocial;
            mCallCheckFunctionOnTarget = callCheckFunctionOnTarget;
            mSatisfiableByThirdParty = satisfiableByThirdParty;
            mTriggerEvent = triggerName;
            mSubjects = subjects;
            mDisplayName = displayName;
            mSocialName= socialName;
        }

        /// <summary>
        /// Copies every data field, Owner and Operation included, but not Left or Right, so the
        /// node keeps whatever children it already had. mSubjects is an array reference, so both
        /// nodes then share one subject array. A null source throws NullReferenceException on the
        /// first read.
        /// </summary>
        public void CopyValuesFrom(CircumstanceData source)
        {
            mCircumstanceId = source.mCircumstanceId;
            mCompletionConditionId = source.mCompletionConditionId;
            mIsFailureCondition = source.mIsFailureCondition;
            mOperation = source.mOperation;
            mOwner = source.mOwner;
            mInputNumber = source.mInputNumber;
            mNecessaryCompletions = source.mNecessaryCompletions;
            mSpecialTargetId = source.mSpecialTargetId;
            mCallCheckFunctionOnTarget = source.mCallCheckFunctionOnTarget;
            mStartFunctionName = source.mStartFunctionName;
            mSatisfiableByThirdParty = source.mSatisfiableByThirdParty;
            mIsSocialPrimitive = source.mIsSocialPrimitive;
            mTriggerEvent = source.mTriggerEvent;
            mCheckFunctionName = source.mCheckFunctionName;
            mCountFunctionName = source.mCountFunctionName;
            mFeedbackFunctionName = source.mFeedbackFunctionName;
            mDisplayName = source.mDisplayName;
            mSubjects = source.mSubjects;
            mSocialName = source.mSocialName;
        }

        /// <summary>
        /// Returns null for a null or empty string; otherwise it creates a root node and fills it
        /// recursively from the string.
        /// </summary>
        public static CircumstanceData ConstructFromLogicString(string logicString, Dictionary<UInt32, CircumstanceData> sourceNodes)
        {
            CircumstanceData nodeData = null;
            if (!string.IsNullOrEmpty(logicString))
            {
                nodeData = new CircumstanceData();
                nodeData.ConstructFromLogicStringHelper(logicString, sourceNodes);
            }
            return nodeData;
        }

        /// <summary>
        /// Fills this node from one logic string. A string not starting with '(' must be a bare
        /// unsigned number and becomes a leaf copy. Otherwise it is read as (left op right), where
        /// each side is a number or a parenthesized group. Example: "((1And2)Or3)" gives Operation
        /// Or, a left subtree from "(1And2)" and a right leaf copied from node 3; "(1And2)" then
        /// gives And over leaves 1 and 2.
        /// </summary>
        private void ConstructFromLogicStringHelper(string logicString, Dictionary<UInt32, CircumstanceData> sourceNodes)
        {
            string leftString;
            string rightString;
            string operationString;
            UInt32 circumstanceId;

            if (!logicString.StartsWith("("))
            {
                // this is just a single condition with its ID
                circumstanceId = UInt32.Parse(logicString);
                // The ID parse just above throws FormatException for non-digits and
                // OverflowException above UInt32.MaxValue. An ID that is not a key of sourceNodes
                // throws KeyNotFoundException here.
                CopyValuesFrom(sourceNodes[circumstanceId]);
            }
            else
            {
                // remove the outer parentheses
                Regex opRegex = new Regex(@"^[AndOrThenP]*");
                // Drops the first and last characters as the outer parentheses, e.g. "(1And2)"
                // becomes "1And2".
                string parsableString = logicString.Substring(1, logicString.Length - 2);

                // split into left and right
                if (parsableString.StartsWith("("))
                {
                    // Scans from index 1 for the ')' that matches the '(' at index 0, counting
                    // nesting. The loop increments i once more after the count reaches 0, so i
                    // ends one past the closing parenthesis and equals the group's length. In
                    // "(1And2)Or3" the ')' is at index 6 and i ends at 7.
                    int subParenCount = 1;
                    int i;
                    for (i = 1; i < parsableString.Length && subParenCount > 0; ++(i))
                    {
                        if (parsableString[i] == '(')
                        {
                            ++subParenCount;
                        }
                        else if (parsableString[i] == ')')
                        {
                            --subParenCount;
                        }
                    }

                    leftString = parsableString.Substring(0, i);
                }
                else
                {
                    // A leading numeric ID runs up to the first non-digit, e.g. "12" from
                    // "12Then(3And4)".
                    Regex idRegex = new Regex(@"^[0-9]*");
                    leftString = idRegex.Match(parsableString).Value;
                }
                // Cuts the left operand off the front; what remains starts with the operation
                // name, followed by the right operand.
                parsableString = parsableString.Substring(leftString.Length, parsableString.Length - leftString.Length);
                // The matched text is passed to Enum.Parse below, which throws ArgumentException
                // unless it names an OperationType member, including when nothing matched.
                operationString = opRegex.Match(parsableString).Value;
                rightString = parsableString.Substring(operationString.Length, parsableString.Length - operationString.Length);

                // construct this node's information
                Operation = (DynamicChallengeInternalTreeCircumstance.OperationType)Enum.Parse(typeof(DynamicChallengeInternalTreeCircumstance.OperationType), operationString);

                // build left and right branches
                Left = new CircumstanceData();
                // Each side gets its own fresh node, so leaves are copies rather than the
                // dictionary's instances; only their subject arrays stay shared.
                Left.ConstructFromLogicStringHelper(leftString, sourceNodes);
                Right = new CircumstanceData();
                Right.ConstructFromLogicStringHelper(rightString, sourceNodes);
            }
            return;
        }
    }

    public class DynamicChallengeData
	{
		private CircumstanceData mCircumstanceRoot = null;
		private CircumstanceData mFailureRoot = null;
		private ProductVersion mRequiredProduct = ProductVersion.BaseGame;
		private bool mExpires = false;
		/// <summary>
		/// The three dates default to the moment the instance is created, but the constructor
		/// overwrites all of them.
		/// </summary>
		private DateTime mStartDateTime = DateTime.Now;
		private DateTime mNonNewDateTime = DateTime.Now;
		private DateTime mEndDateTime = DateTime.Now;

		private DynamicChallenge.DynamicChallengeScope mChallengeScope = DynamicChallenge.DynamicChallengeScope.CAS;
		private DynamicChallenge.DynamicChallengePlatform mPlatform = DynamicChallenge.DynamicChallengePlatform.Server;
		private DynamicChallenge.DynamicChallengeMedalType mMedalType = DynamicChallenge.DynamicChallengeMedalType.None;

		private UInt16 mCrossroadsPointsReward = 0;

		private string mUnlockCodeReward = "";

		private string mDescKey = "";

		private string mNameKey = "";

		/// <summary>
		/// Defaults to a one-element array holding an empty string; the constructor replaces it
		/// with a copy of themeKeys.
		/// </summary>
		private string[] mThemes = { "" };

		private string mSetName = "";

		private Guid mChallengeGuid;

		private string mLogicString;

        public CircumstanceData CircumstanceRoot
        {
            get { return mCircumstanceRoot; }
            set { mCircumstanceRoot = value; }
        }

        public CircumstanceData FailureRoot
        {
            get { return mFailureRoot; }
            set { mFailureRoot = value; }
        }

        public ProductVersion RequiredProducts
        {
            get { return mRequiredProduct; }
            set { mRequiredProduct = value; }
        }

        public DateTime StartDateTime
        {
			set { mStartDateTime = value; }
			get { return mStartDateTime; }
		}

		/// <summary>
		/// Read-only, like SetName and ChallengeGuid; only the constructor sets these three.
		/// </summary>
		public bool Expires
		{
			get { return mExpires; }
		}

		public DateTime NonNewDateTime
		{
			set { mNonNewDateTime = value; }
			get { return mNonNewDateTime; }
		}

		public DateTime EndDateTime
		{
			set { mEndDateTime = value; }
			get { return mEndDateTime; }
		}

		public DynamicChallenge.DynamicChallengeMedalType MedalType
		{
			get { return mMedalType; }
			set { mMedalType = value; }
		}

		public DynamicChallenge.DynamicChallengePlatform Platforms
		{
			get { return mPlatform; }
			set { mPlatform = value; }
		}

		public DynamicChallenge.DynamicChallengeScope ChallengeScope
		{
			get { return mChallengeScope; }
			set { mChallengeScope = value; }
		}

		public UInt16 CrossroadsPointsReward
		{
			set { mCrossroadsPointsReward = value; }
			get { return mCrossroadsPointsReward; }
		}

		public string UnlockCodeReward
		{
			set { mUnlockCodeReward = value; }
			get { return mUnlockCodeReward; }
		}

		public string NameKey
		{
			get { return mNameKey; }
			set { mNameKey = value; }
		}

		public string DescriptionKey
		{
			get { return mDescKey; }
			set { mDescKey = value; }
		}

		public string[] ThemeKeys
		{
			get { return mThemes; }
			set { mThemes = value; }
		}

		public string LogicString
		{
			get { return mLogicString; }
			set { mLogicString = value; }
		}

		public string SetName
		{
			get { return mSetName; }
		}

		public Guid ChallengeGuid
		{
			get { return mChallengeGuid; }
		}

		protected string mDebugName = string.Empty;
		public string DebugName
		{
			get { return mDebugName; }
			set { mDebugName = value; }
		}

		/// <summary>
		/// Does not set CircumstanceRoot, FailureRoot, LogicString or DebugName, so those stay
		/// null, null, null and empty until assigned.
		/// </summary>
		public DynamicChallengeData(
			string nameKey,
			string descKey,
			List<string> themeKeys,
			string guidString,
			string unlockCode,			
			UInt16 rewardPoints, 
			DynamicChallenge.DynamicChallengeMedalType medal,
			DynamicChallenge.DynamicChallengeScope scope,
			DynamicChallenge.DynamicChallengePlatform platform,
			ProductVersion products,			
			bool expires,
			DateTime startTime,
			DateTime nonNewTime,
			DateTime endTime,
			string setName
			)
		{
			mNameKey = nameKey;

			mDescKey = descKey;
			// ToArray copies the list, so later changes to themeKeys do not reach ThemeKeys; a
			// null list throws NullReferenceException.
			mThemes = themeKeys.ToArray();
			// The Guid string constructor throws FormatException for text it cannot parse and
			// ArgumentNullException for null.
			mChallengeGuid = new Guid(guidString);
			mUnlockCodeReward = unlockCode;
			mCrossroadsPointsReward = rewardPoints;
			mChallengeScope = scope;
			mPlatform = platform;

			mRequiredProduct = products;

			mStartDateTime = startTime;
			mNonNewDateTime = nonNewTime;
			mExpires = expires;
			mEndDateTime = endTime;

			mSetName = setName;

			mMedalType = medal;
		}
    }
}
