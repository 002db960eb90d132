/*
 * Shows the owner's current active opportunity in one category on the map. The tag is built with
 * no target. Each accessor re-fetches the active opportunity from the owner's OpportunityManager
 * and derives the type, position, target, hover text and icon from it, falling back to the base
 * MapTag values when none is active. A left click on a tag whose target is a Sim opens a pie menu
 * with a single opportunity interaction instead of the default click handling.
 */
using System;
using System.Collections.Generic;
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

using OppDef = Sims3.Gameplay.Opportunities.DeliverOpportunity.Definition;
using static Sims3.Gameplay.Services.TimeTraveler;

namespace Sims3.Gameplay.MapTags
{
    /// <summary>
    /// Specialized maptag for Opportunities
    /// </summary>
    public class OpportunityMapTag : MapTag, IIconOverrideMapTag, IOpportunityMapTag
    {
        #region Data Members
        /// <summary>
        /// This is the category queried on every read; it is None until the public constructor sets
        /// it.
        /// </summary>
        private OpportunityCategory mCategory = OpportunityCategory.None;
        #endregion

        #region Constructors

        protected OpportunityMapTag() { }
        /// <summary>
        /// The base target is null because Target is supplied by the active opportunity through the
        /// override below.
        /// </summary>
        public OpportunityMapTag(Sim owner, OpportunityCategory category)
            : base(null, owner)
        {
            mType = MapTagType.Opportunity;
            mCategory = category;
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Adventures take priority over private eye cases, and the disabled variants are chosen
        /// when ShouldShowMaptagDisabled is true. Private eye cases have no disabled variant. With
        /// no active opportunity, the plain Opportunity type is returned.
        /// </summary>
        public override MapTagType TagType
        {
            get
            {
                Opportunity opp = Opportunity;
                if (opp != null)
                {
                    if (opp.IsAdventure == true)
                    {
                        if (opp.ShouldShowMaptagDisabled == false)
                        {
                            return MapTagType.Opportunity_Adventure;
                        }
                        else
                        {
                            return MapTagType.Opportunity_AdventureDisabled;
                        }
                    }
                    else if (opp.IsPrivateEyeCase == true)
                    {
                        return MapTagType.Opportunity_PrivateEyeCase;
                    }
                    else if (opp.ShouldShowMaptagDisabled == false)
                    {
                        return MapTagType.Opportunity;
                    }
                    else
                    {
                        return MapTagType.Opportunity_Disabled;
                    }
                }

                return MapTagType.Opportunity;
            }
        }

        /// <summary>
        /// Looked up fresh on each access, so an accessor that reads it several times queries the
        /// manager each time. Returns null when the owner or its manager is missing.
        /// </summary>
        public Opportunity Opportunity
        {
            get
            {
                if ((Owner != null) && (Owner.OpportunityManager != null))
                {
                    return Owner.OpportunityManager.GetActiveOpportunity(mCategory);
                }

                return null;
            }
        }

        public override bool IsActive
        {
            get
            {
                if (Owner.OpportunityManager != null)
                {
                    Opportunity opp = Owner.OpportunityManager.GetActiveOpportunity(mCategory);
                    // Only opportunities whose display type is Normal make the tag active; any
                    // other display type leaves it inactive even while the opportunity runs.
                    return (opp != null) && (opp.MapTagDisplayType == Opportunity.OpportunitySharedData.MapTagOppDisplayType.Normal);
                }

                return false;
            }
        }

        public override string HoverText
        {
            get
            {
                if (Opportunity != null)
                {
                    return Opportunity.Name;
                }
                    
                return base.HoverText;
            }
        }

        public override Vector3 Position
        {
            get
            {
                if (Opportunity != null)
                {
                    // Vector3.Invalid means the opportunity supplies no position of its own, so
                    // the base position is used instead.
                    Vector3 mapTagPosition = Opportunity.GetMapTagPosition();
                    if (mapTagPosition != Vector3.Invalid)
                    {
                        return mapTagPosition;
                    }
                }

                return base.Position;
            }
        }

        public override GameObject Target
        {
            get
            {
                if (Opportunity != null)
                {
                    // The opportunity's MapTagTarget is returned as is, even when null;
                    // base.Target is used only when no opportunity is active.
                    return Opportunity.MapTagTarget;
                }

                return base.Target;
            }
        }

        public string OpportunityTarget
        {
            get
            {
                if (Opportunity != null)
                {
                    return Opportunity.TargetObject.GetLocalizedName();
                }

                return string.Empty;
            }
        }

        public bool IsOpportunityTargetSim
        {
            get
            {
                return Target is Sim;
            }
        }

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            // The custom pie menu is built only for a left click on a Sim target whose opportunity
            // names a target interaction; any other click goes to the base handler.
            if ((Target is Sim) && (eventArgs.MouseKey == MouseKeys.kMouseLeft) && (!String.IsNullOrEmpty(Opportunity.TargetInteractionName)))
            {                
                PieMenu.ClearInteractions();
                // The pie menu receives a physical hit and a list holding exactly one interaction
                // pair for the target Sim.
                GameObjectHit hitInfo = new GameObjectHit(GameObjectHitType.kHitPhysical);
                System.Collections.Generic.List<InteractionObjectPair> iopList = new List<InteractionObjectPair>();

                /*
                 * An awful hack to get the "Ask to Repair Portal" interaction on a Time Traveler Sim
                 * showing on a map tag.
                 */
                if (Opportunity.Guid == OpportunityNames.EP11_HelpingTheTimeTraveler02)
                {
                    iopList.Add(new InteractionObjectPair(new AskToRepairTimePortal.Definition(), Target));
                }
                else
                {
                    // In every other case, a deliver-opportunity interaction definition is built
                    // for the current opportunity and paired with the target.
                    iopList.Add(new InteractionObjectPair(new OppDef(Opportunity, true), Target));
                }
                PieMenu.TestAndBringUpPieMenu(Target, eventArgs, hitInfo, iopList, InteractionMenuTypes.Normal);
            }
            else
	        {
                base.ClickedOn(eventArgs);
	        }
        }
        #endregion

        #region IIconOverrideMapTag Members

        public ResourceKey IconKey
        {
            get
            {                
                // The w_generictomb PNG key replaces the default only when EP2 is installed, an
                // opportunity is active and its target is a Lot or a Shell. Otherwise
                // kInvalidResourceKey is returned.
                if (GameUtils.IsInstalled(ProductVersion.EP2))
                {
                    if (Opportunity != null)
                    {                      
                        GameObject target = Target;
                        if ((target is Lot) || (target is Shell))
                        {
                            return ResourceKey.CreatePNGKey("w_generictomb", 0);
                        }
                    }
                }

                return ResourceKey.kInvalidResourceKey;
            }
        }
        #endregion
    }
}
