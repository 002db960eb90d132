/*
 * Marks a target object for a private eye case and shows the case's name on hover.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.UI;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Opportunities;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    /// <summary>
    /// Unlike OpportunityMapTag, the tag type is fixed at construction and does not follow the
    /// opportunity's state.
    /// </summary>
    public class PrivateEyeCaseMaptag : MapTag
    {
        protected PrivateEyeCaseMaptag() { }
        public PrivateEyeCaseMaptag(GameObject target, Sim owner)
            : base(target, owner)
        {
            mType = MapTagType.Opportunity_PrivateEyeCase;
        }

        public override string HoverText
        {
            get
            {
                // Only the owner's active Career-category opportunity is checked, and its name is
                // shown only when it is a private eye case; otherwise the base hover text is used.
                if ((Owner != null) && (Owner.OpportunityManager != null))
                {
                    Opportunity opp = Owner.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Career);
                    if ((opp != null) && (opp.IsPrivateEyeCase == true))
                    {
                        return opp.Name;
                    }
                }

                return base.HoverText;
            }
        }
    }
}
