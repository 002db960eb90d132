/*
 * An ordered opportunity whose progress text reports a running total against a target.
 * CurrentTotal and Total are read from the first TotaledListener among the opportunity's event
 * listeners. A positive count-or-total in the shared data replaces the listener's target. Clone
 * returns a new instance over the same shared data.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.InteractionsShared;

namespace Sims3.Gameplay.Opportunities
{
  public class TotaledOpportunity : OrderedOpportunity
  {

    public virtual float CurrentTotal
    {
      get
      {
        // Only the first TotaledListener in mListenerList is used; with none, the current total is
        // 0.
        foreach (EventListener item in mListenerList)
        {
          TotaledListener tmpListener = item as TotaledListener;
          if (tmpListener != null)
          {
            return tmpListener.CurrentTotal;
          }
        }
        return 0;
      }
    }

    public virtual float Total
    {
      get
      {
        // A positive mCountOrTotal wins over the listener. Zero or a negative value defers to it,
        // e.g. 0 in the shared data with a listener target of 5 gives 5.
        if (mSharedData.mCountOrTotal > 0f)
        {
          return mSharedData.mCountOrTotal;
        }
        else
        {
          foreach (EventListener item in mListenerList)
          {
            TotaledListener tmpListener = item as TotaledListener;
            if (tmpListener != null)
            {
              return tmpListener.Total;
            }
          }
          return 0;
        }
      }
    }

    public override string ProgressText
    {
      get
      {
        // Once ShouldChangeProgressText holds, the turn-in text replaces the progress text.
        // Otherwise an empty entry gives empty text, and a non-empty one is localized by the
        // actor's gender with the current total, target, target name and the opportunity as
        // parameters.
        if (ShouldChangeProgressText())
        {
          return TurnInText;
        }
        else
        {
          if (mSharedData.mProgressText[mLocalizationIndex] != string.Empty)
          {
            return Localization.LocalizeString(Actor.IsFemale, mSharedData.mProgressText[mLocalizationIndex], new object[]{CurrentTotal, Total, GetTargetName(), this});
          }
          else
          {
            return string.Empty;
          }
        }
      }
    }

    public TotaledOpportunity()
    {
    }

    public TotaledOpportunity(Opportunity.OpportunitySharedData data) : base(data)
    {
    }

    public override Opportunity Clone()
    {
      return new TotaledOpportunity(mSharedData);
    }
  }
}
