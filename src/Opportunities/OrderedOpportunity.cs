using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Opportunities
{
    /// <summary>
    /// Opportunity whose listeners must complete in list order; completing a later one before an
    /// earlier one fails the whole opportunity.
    /// </summary>
    public class OrderedOpportunity : Opportunity
    {
        /// <summary>
        /// Set once a listener is found completed after an incomplete one; IsFailed reads it and
        /// nothing here clears it.
        /// </summary>
        protected bool mbEventDoneOutOfOrder = false;

        public OrderedOpportunity() : base()
        { }

        public OrderedOpportunity(OpportunitySharedData sharedData)
            : base(sharedData)
        { }

        public override Opportunity Clone()
        {
            return new OrderedOpportunity(mSharedData);
        }

		/// <summary>
		/// Returns true only when every listener is complete in order and the completion listener,
		/// if any, is also complete.
		/// </summary>
		public override bool IsComplete()
        {
            bool bCheckFailed = false;

            // The action listeners must be completed in the order they were added to the list.
            foreach (EventListener listener in mListenerList)
            {
                if (!listener.IsCompleted)
                {
                    bCheckFailed = true;
                }
                else if (bCheckFailed)
                {
                    // Records the out-of-order completion so IsFailed reports failure, not just
                    // "not complete yet".
                    mbEventDoneOutOfOrder = true;
                    return false;
                }
            }

            // If any of the events failed the order check then check to see
            // if we are done. If not done then we obviously aren't successful
            // so return false.  If there is no check failure then the opportunity
            // isn't failed then check if complete would be the same thing as IsSucceeded.
            if (bCheckFailed)
            {
                return false;
            }

            // Our base class doesn't have a check for order so we need to make sure the check listener is complete
            if ((mCompletionListener != null) && (!mCompletionListener.IsCompleted))
            {
                return false;
            }

            return true;
        }

        public override bool IsFailed()
        {
            // Fails on the base class's own conditions or on an out-of-order completion recorded
            // by IsComplete.
            return (base.IsFailed() || mbEventDoneOutOfOrder);
        }
    }
}
