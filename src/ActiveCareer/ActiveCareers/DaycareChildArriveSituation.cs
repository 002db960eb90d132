/*
 * Models a child walking alone to the daycare owner's home lot. Creating it runs Init, which
 * enters a RouteIn state that queues a visit-and-wait-for-greeting interaction on the child. What
 * happens next depends on which override is called. A greeting hands the child to the lot's
 * workday situation and exits. A storm-off or a failure notifies the owner, counts a missed
 * appointment and sends a valid child home. A retry restarts RouteIn while the child's description
 * still validates. While the situation applies, actors are offered an empty interaction list.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.UI;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class DaycareChildArriveSituation : DaycareChildTransportSituation
    {
        /// <summary>
        /// Construction and Init are paired here, because the constructor alone leaves the
        /// situation with no state; callers should use this factory to get a running situation.
        /// </summary>
        public static DaycareChildArriveSituation CreateSituation(Daycare daycare, SimDescription childSimDesc)
        {
            DaycareChildArriveSituation daycareChildArriveSituation = new DaycareChildArriveSituation(daycare, childSimDesc);
            daycareChildArriveSituation.Init();
            return daycareChildArriveSituation;
        }

        protected DaycareChildArriveSituation()
        {
        }

        protected DaycareChildArriveSituation(Daycare daycare, SimDescription childSimDesc) : base(daycare, childSimDesc)
        {
        }

        protected override void Init()
        {
            base.Init();
            // Base setup runs before the first state is entered, since RouteIn reads ChildSim and
            // Daycare from this instance in its own Init.
            SetState(new RouteIn(this));
        }

        /// <summary>
        /// Marks the child as invited onto the owner's home lot. If the lot has a workday
        /// situation, the child moves from this situation into it; otherwise the child stays here
        /// and only a log entry records it. Autonomy then picks the child's next action, and the
        /// situation exits in both cases.
        /// </summary>
        public override void OnGreeted()
        {
            Sim childSim = ChildSim;
            VisitSituation.OnInvitedIn(childSim);
            childSim.SocialComponent.SetInvitedOver(Daycare.OwnerDescription.LotHome);
            DaycareWorkdaySituation daycareWorkdaySituationForLot = DaycareWorkdaySituation.GetDaycareWorkdaySituationForLot(Daycare.OwnerDescription.LotHome);
            if (daycareWorkdaySituationForLot != null)
            {
                // The child is removed here first, so that afterwards only the workday situation
                // tracks it.
                RemovePerson(childSim);
                daycareWorkdaySituationForLot.AddPerson(childSim);
                AddDebugEventLogEntry("child arrive situation on greeted (added child to workday situation)");
            }
            else
            {
                AddDebugEventLogEntry("child arrive situation on greeted (workday situation was null, child not added)");
            }
            // The action is pushed as a continuation so the child keeps acting after Exit. When
            // autonomy finds nothing, no action is queued.
            InteractionInstance interactionInstance = childSim.Autonomy.FindBestAction();
            if (interactionInstance != null)
            {
                childSim.InteractionQueue.PushAsContinuation(interactionInstance, true);
            }
            Exit();
        }

        /// <summary>
        /// Runs when the child was not greeted in time. The notification names the parent, found
        /// through the daycare's child manager for this child's description id. The appointment
        /// counts as missed, and the child goes home without ever joining the workday situation.
        /// </summary>
        public override void OnStormOff()
        {
            SimDescription childSimDesc = ChildSim.SimDescription;
            SimDescription parentSimDesc = Daycare.GetChildManager(childSimDesc.SimDescriptionId).GetParentSimDesc();
            Daycare.OwnerSim.ShowTNSAndPlayStingIfSelectable(Daycare.LocalizeDaycareString("TnsMessage_AfterschoolChildStormedOffDueToNotBeingGreetedAtDoorInTime",
                parentSimDesc,
                childSimDesc,
                Daycare.OwnerDescription), StyledNotification.NotificationStyle.kSimTalking, childSimDesc, Daycare.OwnerDescription, string.Empty);
            Daycare.OnMissedAppointment();
            AddDebugEventLogEntry("child arrive situation on storm off (child not added to workday situation)");
            Sim.MakeSimGoHome(ChildSim, false);
            Exit();
        }

        /// <summary>
        /// Restarts with a fresh RouteIn only while the stored child description id still
        /// validates; otherwise the situation logs the problem and exits.
        /// </summary>
        protected override void Retry()
        {
            if (SimDescription.ValidateSim(mChildSimDescId))
            {
                SetState(new RouteIn(this));
                return;
            }
            AddDebugEventLogEntry("invalid child sim");
            Exit();
        }

        /// <summary>
        /// Uses the message for a lot the child cannot route to. The notification, the missed
        /// appointment and the trip home happen only for a valid child, but Exit runs in either
        /// case.
        /// </summary>
        protected override void Fail()
        {
            if (SimDescription.ValidateSim(mChildSimDescId))
            {
                DaycareChildManager childManager = Daycare.GetChildManager(mChildSimDescId);
                SimDescription parentSimDesc = childManager.GetParentSimDesc();
                Daycare.OwnerSim.ShowTNSAndPlayStingIfSelectable(Daycare.LocalizeDaycareString("TnsMessage_AfterschoolChildStormedOffDueToNonRoutingAccessibleLot",
                    parentSimDesc,
                    ChildSimDesc,
                    Daycare.OwnerDescription), StyledNotification.NotificationStyle.kSimTalking, ChildSimDesc, Daycare.OwnerDescription, string.Empty);
                Daycare.OnMissedAppointment();
                Sim.MakeSimGoHome(ChildSim, false);
            }
            Exit();
        }

        public override bool OverrideActorInteractions
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// With OverrideActorInteractions returning true, this empty list leaves actors with
        /// nothing to choose while the situation applies.
        /// </summary>
        public override List<InteractionObjectPair> GetAllInteractionsForActor(Sim actor, Sim target)
        {
            return new List<InteractionObjectPair>();
        }

        private class RouteIn : ChildSituation<DaycareChildArriveSituation>
        {
            public RouteIn()
            {
            }

            public RouteIn(DaycareChildArriveSituation parent) : base(parent)
            {
            }

            /// <summary>
            /// Queues the visit interaction toward the owner's home lot. Its success callback only
            /// logs, and its failure goes to OnStateFailed; moving past this state comes through
            /// the parent's overrides, not through that success callback.
            /// </summary>
            public override void Init(DaycareChildArriveSituation parent)
            {
                base.Init(parent);
                Sim childSim = Parent.ChildSim;
                childSim.InteractionQueue.Add(DaycareTransportSituation.
                    VisitLotAndWaitForDaycareGreeting.VisitLotAndWaitForDaycareGreetingSingleton.CreateInstanceWithCallbacks(Parent.Daycare.OwnerSim.LotHome, childSim, 
                    Daycare.kDaycareInteractionPriority, false, false, null, 
                    new Callback(Parent.LogInteractionCompleted), new Callback(Parent.OnStateFailed)));
            }
        }
    }
}
