/*
 * Lets a private-eye sim pay another sim money toward delivering one of its opportunities, with
 * one menu choice per tunable bribe amount. AddInteractions builds a Definition for each matching
 * opportunity and amount. Test gates each one on the private-eye occupation or trait, the
 * opportunity's liking threshold and the family's funds. The DeliverOpportunityBase overrides
 * decide acceptance by turning the bribe into liking for the social test, and the two
 * post-animation hooks play the bribe animation and charge the money whether the target accepts or
 * refuses. Each Definition carries its own amount, which the instance methods read back by casting
 * InteractionDefinition.
 */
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
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Opportunities
{
    internal sealed class BribeSimForInformation : DeliverOpportunityBase
    {
        #region Static Methods

        // Static function for localizing strings
        private static string LocalizeString( string name, params object[] parameters )
        {
            return Localization.LocalizeString( BribeSimForInformation.sLocalizationKey + ":" + name, parameters );
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Turns the bribe into a liking value and lets SocialTest.TestOpportunityDeliver decide.
        /// Example: a 50 bribe from a charismatic sim with Logic 4 gives (50 + 5) × 0.95 × 0.5 =
        /// 26.125.
        /// </summary>
        protected override bool ShouldDeliverSucceed()
        {
            // Stays 0 if the running definition is not a bribe Definition, so only the charisma
            // bonus, if any, counts.
            float relationChange = 0;
            BribeSimForInformation.Definition bribeDef = this.InteractionDefinition as BribeSimForInformation.Definition;
            if (bribeDef != null)
            {
                relationChange = bribeDef.mBribeAmount;
            }

            // The trait and the buff give the same flat bonus, added once even when the sim has
            // both. It is added in money units before the logic multiplier, so it gets scaled too.
            if (Actor.HasTrait(TraitNames.Charismatic) || Actor.BuffManager.HasElement(BuffNames.CheeryCherry))
            {
                relationChange += BribeSimForInformation.kCharismaticBonusToBribe;
            }

            // Only needed for the ref parameter; any tooltip written into it is ignored here.
            GreyedOutTooltipCallback cb = null;
            // Clamping to 0..10 keeps the index inside kLogicSkillMultiplier's 11 entries, one per
            // skill level.
            int logicLevel = MathUtils.Clamp(Actor.SkillManager.GetSkillLevel(SkillNames.Logic), 0, 10);
            // Logic scales the bribe from 0.6 at level 0 to 1.25 at level 10, then the conversion
            // factor turns money into liking. For example, a Logic 10 sim offering 20 gets 20 ×
            // 1.25 × 0.5 = 12.5.
            relationChange *= BribeSimForInformation.kLogicSkillMultiplier[logicLevel] * BribeSimForInformation.kMoneyToLikingConversionFactor;
            // No money changes hands here; funds are only charged in the post-animation hooks.
            return SocialTest.TestOpportunityDeliver(Actor, Target, null, false, ref cb, relationChange);
        }

        /// <summary>
        /// Runs on acceptance: animates, charges the bribe, optionally shows a hint, then reports
        /// the delivery.
        /// </summary>
        protected override void PostAnimateSuccess()
        {
            this.AnimateBribe( "friendly" );

            // Subtract the bribe money from the family funds
            BribeSimForInformation.Definition bribeDef = this.InteractionDefinition as BribeSimForInformation.Definition;
            // Funds drop by the amount truncated to an int, so a tuned 12.5 bribe would cost 12. A
            // non-bribe definition charges nothing.
            if (bribeDef != null)
            {
                // And subtract the bribe amount
                Actor.ModifyFunds(-(int)bribeDef.mBribeAmount);
            }
            
            // If we aren't targeting a specific object (IE this is a miss type situation), show a TNS to the player for
            // The TargetInteractionConversationKeys
            if( op.TargetInteractionIgnoreTarget && op.TargetObject != Target && op.SocialTextKeys != null && op.SocialTextKeys.Count > 0 )
            {
                // One key is picked at random from SocialTextKeys on each delivery, so repeated
                // bribes can show different hints.
                string hintSocialText = "Gameplay/Excel/Opportunities/OpportunitiesSetup:" + RandomUtil.GetRandomObjectFromList( op.SocialTextKeys );
                Actor.ShowTNSIfSelectable( Localization.LocalizeString( hintSocialText ), 
                    StyledNotification.NotificationStyle.kGameMessagePositive, Target.ObjectId );
            }

            // Sent only on the success path, after the hint, and carries the opportunity's Guid.
            EventTracker.SendEvent(new GuidEvent<OpportunityNames>(EventTypeId.kDeliveredToSim, Actor, Target, this.op.Guid));
        }

        /// <summary>
        /// On refusal the full bribe is still taken, and the notification reports the same
        /// truncated amount that was charged.
        /// </summary>
        protected override void PostAnimateFail()
        {
            this.AnimateBribe( "boring" );

            // If we failed, still subtract the cost
            BribeSimForInformation.Definition bribeDef = this.InteractionDefinition as BribeSimForInformation.Definition;
            if (bribeDef != null)
            {
                Actor.ModifyFunds(-(int)bribeDef.mBribeAmount);
                Actor.ShowTNSIfSelectable( TNSNames.BribeFailTNSNotEnoughMoney, Actor, Target, null, Actor.IsFemale, Actor.IsFemale, (int)bribeDef.mBribeAmount );   
            }
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Used by both outcomes. Both sims join the social_bribe state machine and play talk, then
        /// the actor ends in "friendly" on success or "boring" on failure.
        /// </summary>
        private void AnimateBribe(string finalState)
        {
            this.EnterStateMachine( "social_bribe", "enter", "y", "x" );
            this.AnimateJoinSims("talk");
            this.AnimateSim(finalState);
        }
        #endregion

        /// <summary>
        /// The parameterless Definition used by Singleton holds no opportunity, so the result is
        /// null there as well as for a foreign definition.
        /// </summary>
        public override Opportunity GetOppportunity()
        {
            BribeSimForInformation.Definition def = this.InteractionDefinition as BribeSimForInformation.Definition;
            if(def != null)
            {
                return def.Opportunity;
            }

            return null;
        }

        /// <summary>
        /// Indexed by Logic skill level 0 through 10; ShouldDeliverSucceed clamps the level to this
        /// range.
        /// </summary>
        [TunableComment( "Multiplier per logic skill for converting money to Liking" )]
        [Tunable]
        private static float[] kLogicSkillMultiplier = { 0.6f, 0.7f, 0.8f, 0.9f, 0.95f, 1.0f, 1.05f, 1.1f, 1.15f, 1.2f, 1.25f };

        /// <summary>
        /// Applied after the logic multiplier, so at multiplier 1.0 each unit of money is worth
        /// half a unit of liking.
        /// </summary>
        [TunableComment( "conversion factor for converting money to Liking" )]
        [Tunable]
        private static float kMoneyToLikingConversionFactor = 0.5f;

        /// <summary>
        /// AddInteractions offers one bribe choice per entry, so each added entry adds a menu item
        /// for every qualifying opportunity.
        /// </summary>
        [TunableComment( "Available bribe amounts" )]
        [Tunable]
        private static float[] kBribeAmounts = new float[] { 10.0f, 20.0f, 50.0f, 150.0f };

        /// <summary>
        /// Frugal sims have every amount scaled, e.g. 10, 20, 50, 150 become 5, 10, 25, 75. The
        /// scaled value is also what gets charged.
        /// </summary>
        [TunableComment("Multiplier for how much money frugal sims offer in their bribes")]
        [Tunable]
        private static float kFrugalBribeAmountMultiplier = 0.5f;

        /// <summary>
        /// Counts toward liking only, in money units before the logic and conversion multipliers;
        /// it is never charged.
        /// </summary>
        [TunableComment( "Charismatic sim bonus amount to bribe (added on to the money amount)" )]
        [Tunable]
        private static float kCharismaticBonusToBribe = 5.0f;

        // "Gameplay/Opportunities/BribeSimForInformation"
        private const string sLocalizationKey = "Gameplay/Opportunities/BribeSimForInformation";

        /// <summary>
        /// Holds no opportunity and the default amount of 10.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();             

        #region Definition

        public sealed class Definition : InteractionDefinition<Sim,Sim, BribeSimForInformation>, IOverridesVisualType
        {
            /// <summary>
            /// The money both offered and charged. The default of 10 applies only to the
            /// parameterless constructor, since AddInteractions always passes an amount.
            /// </summary>
            public float mBribeAmount = 10.0f;
            public Opportunity Opportunity;

            private bool mRunPartialTest;

            public Definition() 
            {                        
            }

            /// <summary>
            /// runPartialTest picks the partial delivery test in Test; every entry built by
            /// AddInteractions passes false.
            /// </summary>
            public Definition( Opportunity op, bool runPartialTest, float bribeAmount )
            {
                Opportunity = op;
                mRunPartialTest = runPartialTest;
                mBribeAmount = bribeAmount;
            }

            public InteractionVisualTypes GetVisualType
            {
                get
                {
                    return InteractionVisualTypes.Opportunity;
                }
            }

            /// <summary>
            /// Either delivery test runs only for a private eye, by occupation or trait, while the
            /// accept threshold is above -100 and family funds strictly exceed the bribe. For
            /// example, a family with exactly 50 cannot offer 50.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Check if the actor is a private eye
                if ((a.Occupation is PrivateEye) || a.TraitManager.HasElement(TraitNames.PrivateEye))
                {
                    // also if the target sim will accept liking AND the actor has enough funds...
                    if (Opportunity.TargetInteractionLikingToAccept > -100.0f && a.FamilyFunds > this.mBribeAmount) // liking of -100 or less is terrible bad
                    {
                        if (mRunPartialTest)
                        {
                            return DeliverOpportunityPartialTest(a, target, Opportunity, ref greyedOutTooltipCallback);
                        }

                        return DeliverOpportunityFullTest( a, target, Opportunity, ref greyedOutTooltipCallback );                        
                    }
                }

                return false;
            }

            /// <summary>
            /// For an active sim, takes each of its opportunities aimed at this target, at no
            /// target, or ignoring its target, that has a target interaction name, and adds one
            /// entry per bribe amount.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
            {
                if (!actor.IsActiveSim || actor.OpportunityManager == null)
                {
                    return;
                }

                foreach (Opportunity op in actor.OpportunityManager.List)
                {
                    // Skips opportunities bound to another object unless they ignore their target.
                    if (op.TargetObject != target && op.TargetObject != null && !op.TargetInteractionIgnoreTarget)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(op.TargetInteractionName))
                    {
                        continue;
                    }                                        

                    // defer most testing to test(...) above
                    if ((actor.Occupation is PrivateEye) || actor.TraitManager.HasElement(TraitNames.PrivateEye))
                    {
                        // Repeats Test's -100 threshold so opportunities that could never pass get
                        // no entries.
                        if (op.TargetInteractionLikingToAccept > -100.0f) // liking of -100 or less is terrible bad
                        {
                            // With the default tuning this adds four entries, each a separate
                            // Definition holding its own amount.
                            foreach(float bribeAmount in BribeSimForInformation.kBribeAmounts)
                            {
                                if( actor.HasTrait(TraitNames.Frugal) )
                                {
                                    results.Add(new InteractionObjectPair(new BribeSimForInformation.Definition(op, false, bribeAmount*BribeSimForInformation.kFrugalBribeAmountMultiplier), target));
                                }                                
                                else
                                {
                                    results.Add(new InteractionObjectPair(new BribeSimForInformation.Definition(op, false, bribeAmount), target));
                                }
                            }
                        }
                    }
                }
            }
            

            /// <summary>
            /// The amount is cast to int for display, matching the truncated value
            /// PostAnimateSuccess and PostAnimateFail charge.
            /// </summary>
            protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
            {
                return BribeSimForInformation.LocalizeString("BribeSim", (int)this.mBribeAmount); // have to fill the amount into this..
            }
           
            /// <summary>
            /// Puts every bribe amount under the same single submenu entry.
            /// </summary>
            public override string[] GetPath(bool isFemale)
            {
                return new string[] { LocalizeString( "BribeSimPath" ) };
            }
        }
        #endregion
    }
}
