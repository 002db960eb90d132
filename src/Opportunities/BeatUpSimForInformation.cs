using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Opportunities
{
    /// <summary>
    /// Interaction a private eye runs to get information by starting a fight. The information is
    /// delivered only if the actor wins the fight.
    /// </summary>
    internal sealed class BeatUpSimForInformation : DeliverOpportunityBase
    {
        // "Gameplay/Opportunities/BeatUpSimForInformation"
        private const string sLocalizationKey = "Gameplay/Opportunities/BeatUpSimForInformation";

        #region Static Methods

        // Static function for localizing strings
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(BeatUpSimForInformation.sLocalizationKey + ":" + name, parameters);
        }
        #endregion


        #region Overrides

        /// <summary>
        /// The fight decides success, so the base delivery always counts as succeeded and real
        /// success is checked in OnFightCompleteCallback.
        /// </summary>
        protected override bool ShouldDeliverSucceed()
        {
            // anything you don't do will give you a passing grade.
            return true;
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        // Reference the social intereaction we are currently running so we can check results
        SocialInteractionA mSocialIntA;
        
        /// <summary>
        /// Runs when the pushed fight ends. mSocialIntA is null if the pushed instance was not a
        /// SocialInteractionA, and then the fight is treated as lost.
        /// </summary>
        private void OnFightCompleteCallback(Sim actor, float f)
        {
            if (mSocialIntA != null && mSocialIntA.ActorWinsFight)
            {
                EventTracker.SendEvent(new GuidEvent<OpportunityNames>(EventTypeId.kDeliveredToSim, Actor, Target, this.op.Guid));

                // If we aren't targeting a specific object (IE this is a miss type situation), show a TNS to the player for
                // The TargetInteractionConversationKeys
                if (op.TargetInteractionIgnoreTarget && op.TargetObject != Target && op.SocialTextKeys != null && op.SocialTextKeys.Count > 0)
                {
                    string hintSocialText = "Gameplay/Excel/Opportunities/OpportunitiesSetup:" + RandomUtil.GetRandomObjectFromList(op.SocialTextKeys);
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString(hintSocialText), StyledNotification.NotificationStyle.kGameMessagePositive, Target.ObjectId);
                    // Returning here skips nothing else at present, because the fail message sits
                    // only in the else branch.
                    return;
                }
            }
            else
            {
                Actor.ShowTNSIfSelectable(TNSNames.PrivateEyeBeatUpForInfoFail, Actor, Target, null, Actor.IsFemale, Actor.IsFemale);
            }
        }

        protected override void PostAnimateSuccess()
        {
            // push a fight on the target and take relationship into account when determining if they give us the info

            // the fight action
            SocialInteractionA.Definition fightDef = new SocialInteractionA.Definition("Fight Beat Up For Info", null, null, false);
            // Target and actor are swapped here on purpose, so the fight runs with this
            // interaction's Actor as its actor against Target.
            InteractionInstance fightInstance = fightDef.CreateInstanceWithCallbacks(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer, null, OnFightCompleteCallback, null);
            mSocialIntA = fightInstance as SocialInteractionA;

            // Pushed as a continuation so the fight follows directly on this interaction without
            // the player queueing it.
            Actor.InteractionQueue.PushAsContinuation(fightInstance, true);
        }

        #endregion

        public override Opportunity GetOppportunity()
        {
            BeatUpSimForInformation.Definition def = this.InteractionDefinition as BeatUpSimForInformation.Definition;
            if (def != null)
            {
                return def.Opportunity;
            }

            return null;
        }


        #region Definition

        public sealed class Definition : InteractionDefinition<Sim, Sim, BeatUpSimForInformation>, IOverridesVisualType
        {
            public Opportunity Opportunity;

            private bool mRunPartialTest;

            public Definition()
            {
            }


            public Definition(Opportunity op, bool runPartialTest)
            {
                Opportunity = op;
                mRunPartialTest = runPartialTest;
            }


            public InteractionVisualTypes GetVisualType
            {
                get
                {
                    return InteractionVisualTypes.Opportunity;
                }
            }

            /// <summary>
            /// The two sims must both be teen or younger, or both be young adult or older. A parent
            /// or step-parent of the actor can never be fought.
            /// </summary>
            private bool IsFightAllowed(Sim a, Sim target)
            {
                if (!a.SimDescription.TeenOrBelow || !target.SimDescription.TeenOrBelow)
                {
                    if (!(a.SimDescription.YoungAdultOrAbove && target.SimDescription.YoungAdultOrAbove))
                    {
                        return false;
                    }
                }

                if(target.Genealogy.IsParentOrStepParent(a.Genealogy))
                {
                    return false;
                }

                return true;
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // use these back up methods if the person doesn't have PrivateEye in their occupation.. they should though ...
                // Check if the actor is a private eye
                if ((a.Occupation is PrivateEye) || a.TraitManager.HasElement(TraitNames.PrivateEye))
                {
                    // The private eye must be allowed to the fight... not good.. can be evil.
                    // target must be young adult or young adult (to prevent child murder) (private eye must be older then target due to UI bug with swords).
                    if (!a.HasTrait(TraitNames.Good) && Opportunity != null && Opportunity.TargetInteractionLikingToAccept > -100.0f && IsFightAllowed(a, target))
                    {
                        if (mRunPartialTest)
                        {
                            return DeliverOpportunityPartialTest(a, target, Opportunity, ref greyedOutTooltipCallback);
                        }

                        return DeliverOpportunityFullTest(a, target, Opportunity, ref greyedOutTooltipCallback);                        
                    }
                }

                return false;
            }
            

            protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
            {
                return BeatUpSimForInformation.LocalizeString("BeatUpSimForInformation");
            }

            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
            {
                if (!actor.IsActiveSim || actor.OpportunityManager == null)
                {
                    return;
                }

                foreach (Opportunity op in actor.OpportunityManager.List)
                {
                    if (op.TargetObject != target && op.TargetObject != null && !op.TargetInteractionIgnoreTarget)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(op.TargetInteractionName))
                    {
                        continue;
                    }

                    // Unlike bribing, the private eye check is left to Test, so this adds one
                    // entry per matching opportunity.
                    results.Add(new InteractionObjectPair(new Definition(op, false), target));
                }                

            }

        }
        #endregion
    }
}
