/*
 * Turns on the street art skill's PreventGettingCaught flag for the opportunity's actor while this
 * ordered opportunity is active, and turns it off again in Cleanup. Clone builds a new instance
 * over the same shared data.
 */
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Opportunities
{
  public class CheckForCommissions : OrderedOpportunity
  {
    public CheckForCommissions()
    {
    }

    public CheckForCommissions(Opportunity.OpportunitySharedData sharedData) : base(sharedData)
    {
    }

    public override void OnAdded()
    {
      if(Actor.SkillManager != null)
      {
        StreetArtSkill artskill = Actor.SkillManager.GetElement(SkillNames.StreetArt) as StreetArtSkill;
        // The flag is set before base.OnAdded runs, so it is already on when the base opportunity
        // setup starts.
        artskill.PreventGettingCaught = true;
      }
      base.OnAdded ();
    }

    public override Opportunity Clone()
    {
      return new CheckForCommissions(mSharedData);
    }

    public override void Cleanup(bool bSuccess)
    {
      // Cleanup clears the flag whatever bSuccess is, so a failed opportunity does not leave it on
      // either.
      if(Actor.SkillManager != null)
      {
        StreetArtSkill artskill = Actor.SkillManager.GetElement(SkillNames.StreetArt) as StreetArtSkill;
        artskill.PreventGettingCaught = false;
      }
      base.Cleanup (bSuccess);
    }
  }
}
