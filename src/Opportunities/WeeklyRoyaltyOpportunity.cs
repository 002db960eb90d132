/*
 * A totaled opportunity that, once added, reports the actor's current weekly writing royalty total
 * to the event tracker as a kGotWeeklyRoyaltyRate incremental event.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Opportunities
{
  public class WeeklyRoyaltyOpportunity : TotaledOpportunity
  {

    public WeeklyRoyaltyOpportunity()
    {
    }

    public WeeklyRoyaltyOpportunity(Opportunity.OpportunitySharedData sharedData) : base(sharedData)
    {
    }

    public override Opportunity Clone()
    {
      return new WeeklyRoyaltyOpportunity(mSharedData);
    }

    public override void OnAdded()
    {
      // The event is sent only after base.OnAdded has run; an actor without the Writing skill
      // sends nothing.
      base.OnAdded();
      Writing w = Actor.SkillManager.GetElement(SkillNames.Writing) as Writing;
      if (w != null)
      {
        EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kGotWeeklyRoyaltyRate, Actor, null, w.WeeklyRoyaltyTotal));
      }
    }
  }
}
