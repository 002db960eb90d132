/*
 * Debug interaction that asks for an OpportunityNames value as text and adds that opportunity to
 * the target sim through DEBUG_AddOpportunity.DebugAddOpportunity.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Opportunities
{
    internal sealed class DEBUG_AddOpportunityByName : ImmediateInteraction<Sim, Sim>
    {
        #region Overrides

        /// <summary>
        /// Empty input does nothing, an unparsable name shows an error dialog, and a valid name
        /// with no static opportunity ends silently. The method always returns true.
        /// </summary>
        protected override bool Run()
        {
            // The prompt is prefilled with the last name entered, so fixing a typo needs only an
            // edit.
            string opName = StringInputDialog.Show("Add Opportunity", "Name of the opportunity, from OpportunityNames", DEBUG_AddOpportunityByName.Definition.sLastOppName);
            if (!string.IsNullOrEmpty(opName))
            {
                DEBUG_AddOpportunityByName.Definition.sLastOppName = opName;
                OpportunityNames op;
                if (ParserFunctions.TryParseEnum(opName, out op, OpportunityNames.Undefined))
                {
                    Opportunity opportunity = OpportunityManager.GetStaticOpportunity(op);
                    if (opportunity != null)
                    {
                        // Acts on Target rather than Actor, matching Test's check of the target's
                        // manager; history is cleared first, as in the menu version.
                        Target.OpportunityManager.ClearOpportunityHistory();
                        DEBUG_AddOpportunity.DebugAddOpportunity(Target, opportunity, true);
                    }
                }
                else
                {
                    SimpleMessageDialog.Show("", "Invalid OpportunityName: " + opName);
                }
            }
            return true;
        }

        #endregion

        public static readonly InteractionDefinition Singleton = new Definition();

        #region Definition

        [DoesntRequireTuning]
        private sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, DEBUG_AddOpportunityByName>
        {
            /// <summary>
            /// Static, so the last entered name is shared by every instance and kept between uses.
            /// </summary>
            public static string sLastOppName = "";

            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return "Add Opportunity By Name";
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[1] { "Opportunities..." };
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return target.OpportunityManager != null;
            }

        }
        #endregion
    }
}
