/*
 * Places an opportunity marker on a given lot. It stores only the opportunity's name and looks up
 * the shared static opportunity each time its hover text or icon is read. Both therefore reflect
 * that lookup at display time, not a snapshot taken at construction.
 */
using System;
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
    /// Specialized maptag for a location opportunity
    /// </summary>
    public class LocationOpportunityMapTag : MapTag, IIconOverrideMapTag
    {
        /// <summary>
        /// Leaves mType and mOpportunity at their defaults.
        /// </summary>
        protected LocationOpportunityMapTag() { }
        public LocationOpportunityMapTag(Sim owner, OpportunityNames op, Lot lot)            
            : base(lot, owner)
        {
            mType = MapTagType.Opportunity;
            mOpportunity = op;
        }

        public override string HoverText
        {
            get
            {
                Opportunity opp = OpportunityManager.GetStaticOpportunity(mOpportunity);
                // An unknown name yields empty hover text instead of a null reference.
                if (opp == null)
                {
                    return String.Empty;
                }
                else
                {
                    return opp.Name;
                }
            }
        }

        OpportunityNames mOpportunity;
        #region IIconOverrideMapTag Members

        public ResourceKey IconKey
        {
            get
            {
                Opportunity opp = OpportunityManager.GetStaticOpportunity(mOpportunity);
                // Falls back to the default key when no static opportunity is found for the stored
                // name.
                if (opp == null)
                {
                    return default(ResourceKey);
                }
                else
                {
                    return opp.SharedData.mIconKey;
                }                
            }
        }

        #endregion
    }
}
