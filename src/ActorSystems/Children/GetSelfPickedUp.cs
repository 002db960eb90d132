/*
 * A hidden interaction run by a baby or toddler that chooses a teen-or-older Sim on the current
 * lot to carry it and queues the pick-up on that Sim. Carriers are ranked by a score, with lower
 * being better: household, babysitting and Bonehilda bonuses, plus liking, offset by distance. An
 * idle Sim is preferred over a busy one. If SetCarrierInteractionParameters was called first,
 * candidates must also be able to run the stored interaction, and that interaction is queued on
 * the carrier. Otherwise the child's own head interaction is handed to the proxy for later
 * re-queuing. Either way the child ends with a suspension request.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActorSystems.Children
{
	public class GetSelfPickedUp : Interaction<Sim, Sim>
	{
        private sealed class Definition : InteractionDefinition<Sim, Sim, GetSelfPickedUp>, IOverridesAgeTests, IAllowedOnClosedVenues
        {
            #region InteractionDefinition members
            protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
            {
                // Fixed debug-style text. Hidden is set in ConfigureInteraction, so the name is
                // not meant for the pie menu.
                return "GetSelfPickedUp (Hidden)";
            }

            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Always available. All the filtering happens in Run when a carrier is chosen.
                return true;
            }
            #endregion

            #region IOverridesAgeTests members
            public SpecialCaseAgeTests GetSpecialCaseAgeTests()
            {
                return SpecialCaseAgeTests.None;
            }
            #endregion
        }

        /// <summary>
        /// Only meaningful once mbSetCarrierInstanceParams is true. The struct is copied in, so
        /// later changes by the caller do not reach it.
        /// </summary>
        private InteractionInstanceParameters mCarrierInteractionParams;

        private bool mbSetCarrierInstanceParams;

        /// <summary>
        /// Must be called before Run for the stored interaction to be used. It switches both the
        /// carrier filtering and the queuing path.
        /// </summary>
        public void SetCarrierInteractionParameters(ref InteractionInstanceParameters carrierInteractionParams)
        {
            mCarrierInteractionParams = carrierInteractionParams;
            mbSetCarrierInstanceParams = true;
        }

        public override void ConfigureInteraction()
        {
            base.ConfigureInteraction();

            base.Hidden = true;
        }

        #region Interaction overrides

        protected override bool Run()
        {
            // Keyed by score and iterated in ascending order, so the lowest score wins. Two
            // candidates with the same score collide, and the later one overwrites the earlier.
            SortedList<int, Sim> carriers = new SortedList<int, Sim>();

            //
            // Figure out which Sim to push this interaction to
            //
            foreach (Sim candidateCarrier in Actor.LotCurrent.GetSims())
            {
                bool valid = candidateCarrier.SimDescription.TeenOrAbove;

                // Forbid carriers that cannot run the initiating interaction.
                if(valid && mbSetCarrierInstanceParams)
                {
                    // Copies the stored parameters with the candidate put in place of the original
                    // Sim, so the eligibility test runs from this candidate's point of view.
                    InteractionInstanceParameters localParams = new InteractionInstanceParameters(
                        this.mCarrierInteractionParams.InteractionObjectPair, candidateCarrier,
                        this.mCarrierInteractionParams.Priority, this.mCarrierInteractionParams.Autonomous,
                        this.mCarrierInteractionParams.CancellableByPlayer, this.mCarrierInteractionParams.Hit,
                        this.mCarrierInteractionParams.SelectedObjects);


                    // I don't check all posture preconditions since if the carrier is walking away or
                    // has something in their hands they may not meet preconditions but later will.
                    valid = PickUpChild.Definition.CanPickUpBabyOrToddlerObjectInteraction(this.Actor, ref localParams);
                }

                if (valid)
                {
                    // We just want to sort by preferences
                    int sortKey = 0;

                    // Household members have huge preference
                    if (candidateCarrier.Household == this.Actor.Household)
                    {
                        sortKey -= 10;
                    }

                    // Active babysitters have major preference (pay them back for being responsible).
                    if(candidateCarrier.IsPerformingAnyServiceOfType(ServiceType.ChildCareServices))
                    {
                        sortKey -= 10;
                    }

                    // Prioritize Bonehilda
                    if(candidateCarrier.SimDescription.IsBonehilda)
                    {
                        sortKey -= 10;
                    }

                    // Prioritize nearby people that the child likes
                    sortKey -= (int)this.Actor.GetRelationship(candidateCarrier, true).LTR.Liking;
                    sortKey += (int)(candidateCarrier.Position - this.Actor.Position).Length();

                    carriers[sortKey] = candidateCarrier;
                }
            }


            // Prefer a carrier that isn't busy.
            Sim carrier = null;
            foreach (Sim candidateCarrier in carriers.Values)
            {
                // A null CurrentInteraction counts as not busy. The first such Sim in score order
                // is taken.
                if (candidateCarrier.CurrentInteraction == null)
                {
                    carrier = candidateCarrier;
                    break;
                }
            }

            // If all of them are busy, use the first item
            if (carrier == null)
            {
                // Falls back to the lowest-scoring candidate. If the list is empty, carrier stays
                // null and Run fails below.
                foreach (Sim candidateCarrier in carriers.Values)
                {
                    carrier = candidateCarrier;
                    break;
                }
            }

            if (carrier == null)
                return false;


            // Give us a hook to push this interaction onto the carrier. It'll expire if they continue.
            InteractionInstance toPush = Actor.InteractionQueue.GetHeadInteraction();
            if (toPush == null)
                return false;

            PostureTransitionProxyInteraction myCarrierInteraction;
            if (!mbSetCarrierInstanceParams)
            {
                myCarrierInteraction = PostureTransitionProxyInteraction.Singleton.CreateInstance(Actor, carrier,
                toPush.GetPriority(), toPush.Autonomous, toPush.CancellableByPlayer) as PostureTransitionProxyInteraction;
                // Only in this branch does the proxy carry the child's interaction. In the other
                // branch it carries nothing, and the stored interaction is queued separately
                // below.
                myCarrierInteraction.InteractionToPushOnTarget = toPush;
            }
            else
            {
                myCarrierInteraction = PostureTransitionProxyInteraction.Singleton.CreateInstance(Actor, carrier,
                mCarrierInteractionParams.Priority, mCarrierInteractionParams.Autonomous,
                mCarrierInteractionParams.CancellableByPlayer) as PostureTransitionProxyInteraction;
            }

            // Gives the proxy a CarryingChild posture precondition qualified with IsTarget, so the
            // carrier has to be carrying the target before the proxy can run.
            ChildUtils.SetPosturePrecondition(myCarrierInteraction, CommodityKind.CarryingChild, new CommodityKind[] { CommodityKind.IsTarget } );

            // If queuing fails, Run returns before the suspension request, so the child's queue is
            // not put on hold.
            bool added = carrier.InteractionQueue.Add(myCarrierInteraction);
            if (!added)
                return false;

            if(mbSetCarrierInstanceParams)
            {
                // Give us a hook to push this interaction onto the carrier. It'll expire if they continue.
                InteractionInstanceParameters localParams = new InteractionInstanceParameters(
                    this.mCarrierInteractionParams.InteractionObjectPair, carrier,
                    this.mCarrierInteractionParams.Priority, this.mCarrierInteractionParams.Autonomous,
                    this.mCarrierInteractionParams.CancellableByPlayer, this.mCarrierInteractionParams.Hit,
                    this.mCarrierInteractionParams.SelectedObjects);

                // Created from the stored definition with the chosen carrier in place. A null
                // instance is skipped, and the proxy alone still counts as success.
                InteractionInstance instance = this.mCarrierInteractionParams.InteractionDefinition.CreateInstanceFromParameters(ref localParams);
                if (instance != null)
                {
                    instance.Hidden = true;
                    instance.MustRun = true;
                    // Sharing the proxy's GroupId, and being queued after it, links this hidden
                    // must-run instance to the proxy on the carrier's queue.
                    instance.GroupId = myCarrierInteraction.GroupId;
                    added = carrier.InteractionQueue.Add(instance);
                    if (!added)
                        return false;
                }
            }

            // Exit this interaction with a suspension
            Actor.AddExitReason(ExitReason.SuspensionRequested);

            // Runs commodity updates once directly. Run never calls Begin/EndCommodityUpdates.
            this.DoCommodityUpdates();

            return true;
        }
        #endregion

        #region Constructors
        public GetSelfPickedUp()
        {
        }
        #endregion

        public static readonly InteractionDefinition Singleton = new Definition();
    }
}
