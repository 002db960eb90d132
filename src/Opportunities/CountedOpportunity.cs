/*
 * Localizes an opportunity's progress text and hint with the current count, total count, target
 * name and the opportunity itself as arguments. CurrentCount reads the first listener if it
 * counts, and otherwise the completion listener. TotalCount uses, in order, a positive shared
 * total, then that listener, then the event list.
 */
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Opportunities
{
	public class CountedOpportunity : OrderedOpportunity
	{
		public CountedOpportunity()
            : base() { }

		public CountedOpportunity(OpportunitySharedData data)
            : base(data) { }

		/// <summary>
		/// The clone shares the same mSharedData rather than a fresh one.
		/// </summary>
		public override Opportunity Clone()
		{
			return new CountedOpportunity(mSharedData);
		}

		public override string ProgressText
		{
			get
			{
				// Once the turn-in condition holds, the turn-in text replaces the count display.
				if (ShouldChangeProgressText())
				{
					return TurnInText;
				}
				// An empty entry for this localization index returns an empty string instead of
				// being localized.
				if (string.Empty != mSharedData.mProgressText[mLocalizationIndex])
				{
					return Localization.LocalizeString(
						Actor.IsFemale,
						mSharedData.mProgressText[mLocalizationIndex],
						new object[] { CurrentCount, TotalCount, GetTargetName(), this });
				}
				return string.Empty;
			}
		}

		public override string Hint
		{
			get 
			{
				if (string.Empty != mSharedData.mHint[mLocalizationIndex])
				{
					return Localization.LocalizeString(
						Actor.IsFemale,
						mSharedData.mHint[mLocalizationIndex],
						new object[] { CurrentCount, TotalCount, GetTargetName(), this });
				}
				return string.Empty;
			}		
		}

		public virtual int CurrentCount
		{
			get
			{
				// Only the first listener is checked. Otherwise a completion listener of the
				// interaction type supplies the count, and anything else gives 0.
				if (mListenerList.Count > 0)
				{
					EventListener inListener = (EventListener)mListenerList[0];
					if (inListener is CountListener)
					{
						CountListener inCounterListener = inListener as CountListener;
						return inCounterListener.Count;
					}
				}

				OpportunityInteractionCompleteListener inOppInteractionListener = (mCompletionListener as OpportunityInteractionCompleteListener);
				if (inOppInteractionListener != null)
				{
					return inOppInteractionListener.CurrentNum;
				}

				return 0;
			}
		}

		public virtual int TotalCount
		{
			get
			{
				// A positive shared total wins and is truncated, so 5.7 becomes 5.
				if (mSharedData.mCountOrTotal > 0f)
				{
					return (int)mSharedData.mCountOrTotal;
				}
				if (mListenerList.Count > 0)
				{
					EventListener inListener = (EventListener)mListenerList[0];
					if (inListener is CountListener)
					{
						CountListener inCounterListener = inListener as CountListener;
						return inCounterListener.Total;
					}
				}
                if (EventListCount > 0)
                {
                    // The first entry of a counting, totaling or elapsed-time type wins, with
                    // mGuid holding its total. A got-buff entry whose data parses as an integer
                    // returns that number. Unparsable data moves on to the next entry, and 0 is
                    // returned if none match.
                    foreach (OpportunitySharedData.EventInfo inInfo in EventList)
                    {
                        if (inInfo.mListenerType == OpportunitySharedData.ListenerType.CountListener
                            || inInfo.mListenerType == OpportunitySharedData.ListenerType.CountListenerDistinct
                            || inInfo.mListenerType == OpportunitySharedData.ListenerType.TotaledListener
                            || inInfo.mListenerType == OpportunitySharedData.ListenerType.TotaledListenerOneShot
                            || inInfo.mListenerType == OpportunitySharedData.ListenerType.ElapsedTimeListener)
                            return (int)inInfo.mGuid;
                        else if (inInfo.mEventId == EventTypeId.kGotBuff && !string.IsNullOrEmpty(inInfo.mData))
                        {
                            // special case: buff as count.
                            int buffCount = 0;
                            bool success = int.TryParse(inInfo.mData, out buffCount);
                            if (success)
                                return buffCount;
                        }
                    }
                }

				return 0;
			}
		}
	}
}
