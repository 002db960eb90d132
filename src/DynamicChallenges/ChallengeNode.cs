/*
 * Holds one dynamic-challenge node's progress: a name, a fractional internal count, a completion
 * count and a fulfilled flag, plus an array of subjects. The trigger event and the check,
 * feedback, start and count-text delegates are not stored here. They are read through from the
 * parent leaf circumstance, so a parent must be set first, through the constructor,
 * SetupChallengeNode or Parent. Reset clears progress, Save writes it as XML elements, and Copy
 * clones the node shallowly.
 */
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.DynamicChallenges
{
    public class ChallengeNode
    {
        #region Members
        protected string mName = "Unnamed";

        protected float mInternalCount;
        protected uint mCompletionCount;
        protected bool mFulfilled;
        protected DynamicChallengeLeafCircumstance mParent;
        protected ChallengeNodeSubject[] mNodeSubjects;

        public object MiscData;
        #endregion

        #region Construction / Destruction
        public ChallengeNode()
        {
        }

        public ChallengeNode(DynamicChallengeLeafCircumstance parent)
        {
            mParent = parent;
        }
        #endregion

        #region Poor Man's Interface for Children ;-)
        /// <summary>
        /// Reads and writes element 0 only, so mNodeSubjects must already be assigned and
        /// non-empty.
        /// </summary>
        public ChallengeNodeSubject NodeSubject
        {
            get { return mNodeSubjects[0]; }
            set { mNodeSubjects[0] = value; }
        }

        public ChallengeNodeSubject[] NodeSubjectArray
        {
            get { return mNodeSubjects; }
            set { mNodeSubjects = value; }
        }

        public int InputNumber
        {
            // Needs a parent; the parent's value is cast to int.
            get { return (int) mParent.InputNumber; }
        }

        public float InternalCount
        {
            get { return mInternalCount; }
            set { mInternalCount = value; }
        }

        public uint CompletionCount
        {
            get { return mCompletionCount; }
            set { mCompletionCount = value; }
        }

        public bool Fulfilled
        {
            get { return mFulfilled; }
            set { mFulfilled = value; }
        }

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// Like NodeSubject, this reports only the first subject's type.
        /// </summary>
        public ChallengeSubjectType NodeSubjectType
        {
            get { return mNodeSubjects[0].SubjectType; }
        }

        public EventTypeId TriggerEvent
        {
            get { return mParent.TriggerEvent; }
        }

        public ChallengeFeedbackFunctionDelegate FeedbackFunction
        {
            get { return mParent.FeedbackFunction; }
        }

        public ChallengeCheckFunctionDelegate CheckFunction
        {
            get { return mParent.CheckFunction; }
        }

        public ChallengePotentialStartCheckFunctionDelegate StartFunction
        {
            get { return mParent.StartFunction; }
        }

        public ChallengeCountTextFunctionDelegate CountTextFunction
        {
            get { return mParent.CountTextFunction; }
        }

        public DynamicChallengeLeafCircumstance Parent
        {
            get { return mParent; }
            set { mParent = value; }
        }

        #endregion
        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the original's subject array and parent.
        /// Replacing an element through NodeSubject on one node shows up in the other, while the
        /// progress fields stay independent.
        /// </summary>
        public ChallengeNode Copy()
        {
            return (ChallengeNode)MemberwiseClone();
        }

        /// <summary>
        /// After this, every property that reads through the parent throws until a parent is set
        /// again.
        /// </summary>
        public void Dispose()
        {
            mParent = null;
        }
        /// <summary>
        /// Clears progress only; the name, parent and subjects are kept.
        /// </summary>
        public void Reset()
        {
            mInternalCount = 0;
            mCompletionCount = 0;
            mFulfilled = false;
        }
        /// <summary>
        /// Writes the name and progress fields as text via ToString; the parent, subjects and
        /// MiscData are not saved.
        /// </summary>
        public void Save(CustomXmlWriter xmlWriter)
        {
            xmlWriter.WriteElementString("Name", mName);
            xmlWriter.WriteElementString("InternalCount", mInternalCount.ToString());
            xmlWriter.WriteElementString("CompletionCount", mCompletionCount.ToString());
            xmlWriter.WriteElementString("Fulfilled", mFulfilled.ToString());
        }
        public void SetupChallengeNode(DynamicChallengeLeafCircumstance parent)
        {
            mParent = parent;
        }

        /// <summary>
        /// Scans in array order and returns the first subject whose type matches. A null element
        /// ends the search, so subjects placed after a null are never found. For {A, null, B} and a
        /// request for B, the result is false and firstFound is null.
        /// </summary>
        public bool FindSubjectWithType(ChallengeSubjectType typeRequested, out ChallengeNodeSubject firstFound)
        {
            firstFound = null;

            for (int i = 0; i < mNodeSubjects.Length; i++)
            {
                if (mNodeSubjects[i] == null)
                {
                    firstFound = null;
                    break;
                }

                if (mNodeSubjects[i].mType == typeRequested)
                {
                    firstFound = mNodeSubjects[i];
                    break;
                }
            }

            return (firstFound != null);
        }
    }
}
