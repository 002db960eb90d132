using System;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.UI.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    [Persistable]
    public class DaycareChildManager
    {
        private const String kNoDebugDataString = "No debug string has been written yet";

        private ulong mChildSimDescId;      // The Sim Description of the child simulation managed by this info container 

        /// <summary>
        /// Kept as a plain reference; serializing it as a child object would recurse back through
        /// the daycare.
        /// </summary>
        protected Daycare mDaycare;	        // The daycare object to report back to.  Can't make it a serialized child object because it would create recursive problems

        private EventListener mEventListenerAgeUp;
        private EventListener mEventListenerDied;

        internal DateAndTime GiftFromFamilyTimestamp;

        public String PreviousDayDebugString = kNoDebugDataString;  // store debug data about each kid when they watch TV etc. for [debug viewer] reasons
        public String PreviousTransportSituationDebugString = kNoDebugDataString;   // store debug data about each kid when they arrive in taxi etc. for [debug viewer] reasons

        public ulong ChildSimDescId
        {
            get { return mChildSimDescId; }
        }

        public SimDescription ChildSimDesc
        {
            get { SimDescription result = SimDescription.Find(mChildSimDescId); return result; }
        }

        //Used by the inheriting DaycareChildManagerEp11 so a single ProChildManagerEp11
        //can work for both ProChildManager and DaycareChildManager.
        protected SimDescription GetChildSimDescription()
        {
            SimDescription result = SimDescription.Find(mChildSimDescId);
            return result;
        }

        /// <summary>
        /// Capacity only; the list starts empty and grows as scores are added.
        /// </summary>
        private List<int> mScoringRecordsHistory = new List<int>(Daycare.kNumScoringRecordsHistory);

        #region Construction/Serialization
        /// <summary>Protected type ctor for serialization</summary>
        protected DaycareChildManager()
        { }

        /// <summary>Construction after calling Daycare, e.g. when a new child registers</summary>
        /// <param name="childSimDesc">The child's simulation description</param>
        /// <param name="daycare">The (hosting) daycare object</param>
        public DaycareChildManager(SimDescription childSimDesc, Daycare daycare)
        {
            mChildSimDescId = childSimDesc.SimDescriptionId;

            mDaycare = daycare;
            // Listeners are created once here; loaded objects rely on OnLoadFixup to re-register
            // them.
            mEventListenerAgeUp = EventTracker.AddListener(EventTypeId.kSimAgeTransition, ChildAgedUp);
            mEventListenerDied = EventTracker.AddListener(EventTypeId.kSimDied, ChildDied);

            GiftFromFamilyTimestamp = DateAndTime.Invalid;

            float initialLtr;
            if (childSimDesc.Toddler)
            {
                initialLtr = Daycare.kInitialLtrToddler;
            }
            else
            {
                initialLtr = Daycare.kInitialLtrChild;
            }

            // Liking is only raised to the starting floor, never lowered; e.g. floor 20 with
            // liking 5 adds 15.
            Relationship relationship = Relationship.Get(mDaycare.OwnerDescription, childSimDesc, true);
            if (relationship.LTR.Liking < initialLtr)
            {
                relationship.LTR.UpdateLiking(initialLtr - relationship.LTR.Liking);
            }

            // childSimDesc was already dereferenced above, so this null branch cannot be reached
            // with a null argument.
            if (childSimDesc != null)
            {
                PreviousDayDebugString = "No Previous Day Data For " + childSimDesc.FullName;
            }
            else
            {
                PreviousDayDebugString = "No Previous Day Data For <Child Not Found?>";
            }
        }

        private void AddExistingListener(EventListener listener)
        {
            if (listener != null)
                EventTracker.AddListener(listener);
        }

        public void OnLoadFixup()
        {
            AddExistingListener(mEventListenerAgeUp);
            AddExistingListener(mEventListenerDied);
        }
        #endregion

        public virtual void Cleanup()
        {
            EventTracker.RemoveListener(mEventListenerAgeUp);
            EventTracker.RemoveListener(mEventListenerDied);
        }

        /// <summary>
        /// This method returns the parent SimDescription of the child, or the child SimDescription itself if no parent is found.
        /// </summary>
        /// <returns>The parent SimDesc if found, otherwise the same child SimDesc</returns>
        public SimDescription GetParentSimDesc(SimDescription childSimDesc)
        {
            // Falls back to the child itself so callers always get a description to name in
            // messages.
            SimDescription parent = Daycare.GetParentSimDesc(childSimDesc);
            if (parent != null)
                return parent;

            return childSimDesc;
        }

        public SimDescription GetParentSimDesc()
        {
            SimDescription childSimDesc = SimDescription.Find(mChildSimDescId);
            return GetParentSimDesc(childSimDesc);
        }

        /// <summary>
        /// Returns the previous day's score so we can use it to calculate gift chance.
        /// </summary>
        public int GetPreviousScore()
        {
            int count = mScoringRecordsHistory.Count;

            if (count > 0)
            {
                // The last entry is the most recent day's score; an empty history gives 0.
                return mScoringRecordsHistory[count - 1];
            }

            return 0;
        }

        #region Listening
        ListenerAction ChildAgedUp(Event e)
        {
            SimDescriptionEvent simDescEvent = e as SimDescriptionEvent;

            if (simDescEvent == null)
                return ListenerAction.Keep;

            SimDescription simDesc = simDescEvent.SimDescription;
            if (simDesc.SimDescriptionId != mChildSimDescId)
                return ListenerAction.Keep;

            // The daycare decides eligibility; the listener stays so later age changes are still
            // seen.
            mDaycare.ParentWithdrawChildIfAgedUpToIneligible(simDesc.SimDescriptionId);

            return ListenerAction.Keep;
        }

        ListenerAction ChildDied(Event e)
        {
            SimDescriptionEvent simDescEvent = e as SimDescriptionEvent;
            if (simDescEvent == null)
                return ListenerAction.Keep;

            SimDescription simDesc = simDescEvent.SimDescription;
            if (simDesc.SimDescriptionId != mChildSimDescId)
                return ListenerAction.Keep;

            // An active daycare situation for the owner means the child died on shift; that case
            // notifies and suspends the daycare.
            bool parentSuspendedDaycare = DaycareSituation.GetDaycareSituationForSim(mDaycare.OwnerSim) != null;
            if (parentSuspendedDaycare)
            {
                // Send notification message
                SimDescription parentSimDesc = GetParentSimDesc(simDesc);
                SimDescription daycareOwner = mDaycare.OwnerDescription;
                mDaycare.OwnerDescription.CreatedSim.ShowTNSAndPlayStingIfSelectable(Daycare.LocalizeDaycareString("TnsMessage_ChildDiedInYourCare", parentSimDesc, simDesc, daycareOwner), StyledNotification.NotificationStyle.kSystemMessage, parentSimDesc, mDaycare.OwnerDescription);
            }

            // Removal happens before suspension so the suspended daycare no longer lists the dead
            // child.
            mDaycare.RemoveDaycareChild(simDesc.SimDescriptionId);

            if (parentSuspendedDaycare)
            {
                mDaycare.TriggerSuspension(false);
            }

            // The child is gone, so this listener is dropped; the age-up listener is left for
            // Cleanup.
            return ListenerAction.Remove;
        }
        #endregion

        /// <summary>
        /// Updates the array of scores used to determine whether the child should be withdrawn 
        /// if enough failing scores has been recorded.
        /// </summary>
        public void UpdateScoreRecords(int nNewScore)
        {
            // Room is made before adding, so the list holds at most kNumScoringRecordsHistory
            // entries.
            while (mScoringRecordsHistory.Count >= Daycare.kNumScoringRecordsHistory)
            {
                mScoringRecordsHistory.RemoveAt(0);
            }
            mScoringRecordsHistory.Add(nNewScore);

            //Check if the child should be withdrawn
            int nCount = 0;
            foreach (int historyScore in mScoringRecordsHistory)
            {
                Rating historyRating = RatingTuning<Daycare.OverallRatingData>.GetRating(ref Daycare.sOverallRatingData, historyScore);
                //low and none ratings count towards withdraw
                if (historyRating <= Rating.Low)
                {
                    nCount++;
                }
            }

            // Bad ratings need not be consecutive; e.g. with a threshold of 3, three low days
            // anywhere in the window withdraw the child.
            if (nCount >= Daycare.kNumBadRatingsToFail)
            {
                SimDescription parentSimDesc = GetParentSimDesc();

                // Send notification message
                mDaycare.OwnerSim.ShowTNSAndPlayStingIfSelectable(Daycare.LocalizeDaycareString("TnsMessage_ParentWithdrewChildDueToBadScoreHistory", parentSimDesc, SimDescription.Find(mChildSimDescId), mDaycare.OwnerDescription), StyledNotification.NotificationStyle.kSystemMessage, parentSimDesc, mDaycare.OwnerDescription, Daycare.kStingParentWithdrewChild);	
                mDaycare.ParentWithdrawChildPoorCare(mChildSimDescId);
            }
        }
    }
}
