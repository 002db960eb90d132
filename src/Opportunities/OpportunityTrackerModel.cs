/*
 * Presents the active Sim's opportunities to the UI as OpportunityData records and turns a click
 * on one into a queued interaction. Each slot index n is looked up first among the Sim's live
 * opportunities. If nothing is there, the Sim's opportunity history supplies the entry for the
 * category numbered n, built from the exported info plus the static opportunity definition. The
 * lazily created singleton holds the OpportunitiesChanged subscribers. Startup registers a
 * selected-Sim listener that fires that event, and Shutdown removes the listeners and drops the
 * singleton. TriggerInteraction chooses among phone turn-in, delivery to a target Sim, phone
 * invite and rabbit hole turn-in in much the order FillOpportunityData uses for its action text.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Services;
using System.Runtime.CompilerServices;
using Sims3.SimIFace.Enums;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Opportunities
{
    public class OpportunityTrackerModel : IOpportunityTrackerModel
    {
        /// <summary>
        /// Holds the handles returned by EventTracker in Startup, so Shutdown can remove each one.
        /// </summary>
        private static List<EventListener> sEventListeners = new List<EventListener>();

        /// <summary>
        /// Created on first read of Singleton and reset to null by Shutdown. While it is null,
        /// FireOpportunitiesChanged calls nobody.
        /// </summary>
        private static OpportunityTrackerModel gSingleton = null;

        public static OpportunityTrackerModel Singleton
        {
            get
            {
                if (gSingleton == null)
                {
                    gSingleton = new OpportunityTrackerModel();
                }
                return gSingleton;
            }
        }

        public static void Startup()
        {
            // Switching the selected Sim makes UI subscribers refresh, because the shown list
            // always belongs to Sim.ActiveActor.
            sEventListeners.Add(EventTracker.AddListener(EventTypeId.kEventSimSelected, OnSelectedSimChanged));
        }

        public static void Shutdown()
        {
            foreach (EventListener sEventListener in sEventListeners)
            {
                EventTracker.RemoveListener(sEventListener);
            }
            // Dropping the singleton also drops every subscriber held in mOpportunitiesChanged.
            // The next Singleton read creates an instance with none.
            sEventListeners.Clear();
            gSingleton = null;
        }

        private static ListenerAction OnSelectedSimChanged(Event e)
        {
            FireOpportunitiesChanged();
            // Keep leaves the listener registered for later selection changes.
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Copies a live opportunity into the UI record and picks the action text shown for it. The
        /// target Sim is the target SimDescription's CreatedSim when a description exists, or else
        /// a TargetObject that is a Sim. mInteractionText stays null when no case applies.
        /// </summary>
        private void FillOpportunityData(Opportunity activeOpp, ref OpportunityData opportunity)
        {
            opportunity.mName = activeOpp.Name;
            opportunity.mDescription = activeOpp.Description;
            opportunity.mProgressText = new List<string>();
            opportunity.mProgressText.Add(activeOpp.ProgressText);
            opportunity.mGuid = (ulong)activeOpp.Guid;
            opportunity.mHint = activeOpp.Hint;
            opportunity.mIsRepeatable = activeOpp.RepeatLevel == Repeatability.Always;
            opportunity.mThumbnail = activeOpp.IconImage;
            opportunity.mDeadline = activeOpp.DeadlineString;
            opportunity.mInteractionText = null;
            opportunity.mIsAdventure = activeOpp.IsAdventure;

            Sim target = null;
            SimDescription staticTarget = activeOpp.TargetSimDescription;
            if (staticTarget != null)
            {
                target = staticTarget.CreatedSim;
            }
            else if (activeOpp.TargetObject is Sim)
            {
                target = activeOpp.TargetObject as Sim;
            }

            // Phone turn-in is checked first, so it wins over direct delivery even when the target
            // Sim is in the world.
            IPhone p = activeOpp.Actor.Inventory.Find<IPhone>();
            if ((p != null) && (activeOpp.TargetSimDescription != null) && activeOpp.OpportunityQualifiesForPhoneTurnIn())
            {
                InteractionDefinition id = p.GetCallTurnInOpportunityFromRelationPanelDefinition(activeOpp.TargetSimDescription, activeOpp);
                InteractionInstanceParameters param = new InteractionInstanceParameters(new InteractionObjectPair(id, p), activeOpp.Actor, new InteractionPriority(), false, true);
                opportunity.mInteractionText = id.GetInteractionName(ref param);
            }
            else if (target != null)
            {
                GreyedOutTooltipCallback tooltip = null;
                // Delivery text is shown only when the partial delivery test passes for the actor,
                // target and opportunity.
                if (DeliverOpportunityBase.DeliverOpportunityPartialTest(activeOpp.Actor, target, activeOpp, ref tooltip))
                {
                    opportunity.mInteractionText = activeOpp.TargetInteractionName;
                }
            }
            else if ((activeOpp.TargetSimDescription != null) && (p != null))
            {
                // Reached when a target SimDescription exists but no Sim target was resolved, and
                // the actor carries a phone. The text offers calling the target over.
                InteractionDefinition id = p.GetCallInviteOverOpportunityFromRelationPanelDefinition(activeOpp.TargetSimDescription, false);
                InteractionInstanceParameters param = new InteractionInstanceParameters(new InteractionObjectPair(id, p), activeOpp.Actor, new InteractionPriority(), false, true);
                opportunity.mInteractionText = id.GetInteractionName(ref param);
            }

            // Checked after the Sim cases. When the turn-in test passes, it overwrites any text
            // set above. The RabbitHoleWithUserChosenPet target type is left out.
            RabbitHole rh = activeOpp.TargetObject as RabbitHole;
            if ((rh != null) && (activeOpp.TargetType != OpportunityTargetTypes.RabbitHoleWithUserChosenPet))
            {
                GreyedOutTooltipCallback tooltip = null;
                if (RabbitHole.TurnInAtRabbitHole.Definition.StaticTestForTurnInAtRabbitHole(activeOpp.Actor, rh, ref tooltip, activeOpp))
                {
                    opportunity.mInteractionText = activeOpp.TargetInteractionName;
                }
            }
        }

        /// <summary>
        /// Builds the "where to go" hint for a history-only opportunity. For example,
        /// TargetWorldRequired Any gives ReturnHome. UndefinedWorld with WorldStartedIn equal to
        /// the active Sim's home world also gives ReturnHome. A specific required world names that
        /// world. Otherwise the world the opportunity started in is named. The result is empty
        /// without a HUD model or active Sim, or when the chosen world is UndefinedWorld.
        /// </summary>
        private string GetProgressHintString(Opportunity staticOpp, OpportunityHistory.OpportunityExportInfo info)
        {
            HudModel model = Responder.Instance.HudModel as HudModel;
            if ((model != null) && (Sim.ActiveActor != null) && (Sim.ActiveActor.SimDescription != null))
            {
                WorldName wanted = Sim.ActiveActor.SimDescription.HomeWorld;

                if ((staticOpp.TargetWorldRequired == WorldName.Any) || ((staticOpp.TargetWorldRequired == WorldName.UndefinedWorld) && (info.WorldStartedIn == Sim.ActiveActor.SimDescription.HomeWorld)))
                {
                    return OpportunityManager.LocalizeString("ReturnHome");
                }
                else if (staticOpp.TargetWorldRequired != WorldName.UndefinedWorld)
                {
                    wanted = staticOpp.TargetWorldRequired;
                }
                else
                {
                    wanted = info.WorldStartedIn;
                }

                if (wanted != WorldName.UndefinedWorld)
                {
                    return OpportunityManager.LocalizeString("ReturnToWorld", new string[] { model.LocationName(wanted) });
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the record for an opportunity known only from history. Name, description, guid
        /// and deadline come from the exported info, while repeatability, icon and adventure flag
        /// come from the static definition. The location hint serves as both progress text and
        /// hint, and no interaction text is offered.
        /// </summary>
        private void FillOpportunityData(OpportunityHistory.OpportunityExportInfo info, Opportunity staticOpp, ref OpportunityData opportunity)
        {
            string hint = GetProgressHintString(staticOpp, info);
            opportunity.mName = info.LocalizedName;
            opportunity.mDescription = info.LocalizedDescription;
            opportunity.mProgressText = new List<string>();
            opportunity.mProgressText.Add(hint);
            opportunity.mGuid = (ulong)info.Guid;
            opportunity.mHint = hint;
            opportunity.mIsRepeatable = staticOpp.RepeatLevel == Repeatability.Always;
            opportunity.mThumbnail = staticOpp.IconImage;
            opportunity.mDeadline = info.LocalizedDeadline;
            opportunity.mInteractionText = null;
            opportunity.mIsAdventure = staticOpp.IsAdventure;
        }

        /// <summary>
        /// Counts only the active Sim's live opportunities, not the history entries that
        /// GetOpportunityForSim can also return.
        /// </summary>
        public int OpportunityCount
        {
            get
            {
                if ((Sim.ActiveActor != null) && (Sim.ActiveActor.OpportunityManager != null))
                {
                    return Sim.ActiveActor.OpportunityManager.List.Count;
                }
                return 0;
            }
        }

        public bool GetOpportunity(int n, ref OpportunityData opportunity)
        {
            Sim sim = Sim.ActiveActor;
            return GetOpportunityForSim(sim, n, ref opportunity);
        }

        public bool GetOpportunity(SimInfo info, int n, ref OpportunityData opportunity)
        {
            // A guid that does not resolve to a Sim gives null, and the lookup then returns false.
            Sim sim = GameObject.GetObject(info.mGuid) as Sim;
            return GetOpportunityForSim(sim, n, ref opportunity);
        }

        /// <summary>
        /// Probes slot indexes 0 through 8 with a scratch record and stops at the first hit. The
        /// filled data is discarded.
        /// </summary>
        public bool HasAnyOpportunity()
        {
            OpportunityData data = new OpportunityData();
            for (int i = 0; i < 9; i++)
            {
                if (GetOpportunity(i, ref data))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The same n serves as the manager's element key and, cast, as the OpportunityCategory for
        /// the history lookup. The record is written only when the result is true, so a false
        /// result leaves the caller's data as it was.
        /// </summary>
        private bool GetOpportunityForSim(Sim sim, int n, ref OpportunityData opportunity)
        {
            bool result = false;
            if ((sim != null) && (sim.OpportunityManager != null))
            {
                Opportunity activeOpp = sim.OpportunityManager.GetElement((ulong)n);
                if (activeOpp != null)
                {
                    FillOpportunityData(activeOpp, ref opportunity);
                    result = true;
                }
                else if ((sim.SimDescription != null) && (sim.SimDescription.OpportunityHistory != null))
                {
                    OpportunityHistory.OpportunityExportInfo info = sim.SimDescription.OpportunityHistory.GetCurrentOpportunity((OpportunityCategory)n);
                    if (info != null)
                    {
                        Opportunity staticOpp = OpportunityManager.GetStaticOpportunity(info.Guid);
                        if (staticOpp != null)
                        {
                            // A history entry is shown only when the Sim is away from where it
                            // should be. Required Any qualifies when the current world is not the
                            // home world. A specific required world qualifies when it differs from
                            // the current one. Any entry qualifies when it started in another
                            // world. For example, an entry with UndefinedWorld that started in the
                            // current world is hidden.
                            if ((staticOpp.TargetWorldRequired == WorldName.Any && GameUtils.GetCurrentWorld() != sim.SimDescription.HomeWorld) || ((staticOpp.TargetWorldRequired != WorldName.UndefinedWorld && staticOpp.TargetWorldRequired != GameUtils.GetCurrentWorld()) || info.WorldStartedIn != GameUtils.GetCurrentWorld()))
                            {
                                FillOpportunityData(info, staticOpp, ref opportunity);
                                result = true;
                            }
                        }
                    }
                }
            }
            return result;
        }

        public bool CancelOpportunity(ulong oppGuid)
        {
            // Overload that reports the cancellation as not made by the player.
            return this.CancelOpportunity(oppGuid, false);
        }

        public bool CancelOpportunity(ulong oppGuid, bool canceledByPlayer)
        {
            Sim sim = Sim.ActiveActor;
            if (sim != null)
            {
                // Acts on the active Sim only. The cast turns the UI's ulong back into the
                // OpportunityNames value that FillOpportunityData widened.
                OpportunityNames guid = (OpportunityNames)oppGuid;
                return sim.OpportunityManager.CancelOpportunity(guid, canceledByPlayer);
            }
            return false;
        }

        /// <summary>
        /// Queues the action for the active Sim's opportunity in slot n. Returns
        /// Queue_CantPlayerQueue when the queue refuses player input, and Queue_FailedToPush when
        /// the chosen interaction cannot be added. It returns NoError otherwise, including when
        /// slot n is empty or no case applies.
        /// </summary>
        public PushInteractionErrorCode TriggerInteraction(int n)
        {
            Sim sim = Sim.ActiveActor;
            if ((sim != null) && (sim.OpportunityManager != null))
            {
                if (sim.InteractionQueue.CanPlayerQueue())
                {
                    Opportunity activeOpp = sim.OpportunityManager.GetElement((ulong)n);
                    if (activeOpp != null)
                    {
                        // Captured before the recovery step below, which may set TargetObject.
                        bool hasTargetObject = activeOpp.TargetObject != null;
                        SimDescription simDescription = activeOpp.TargetSimDescription;
                        EventListener completionListener = activeOpp.CompletionListener;

                        // recover the target object if needed
                        if ((!hasTargetObject) && (simDescription != null) && (completionListener != null))
                        {
                            // When the target SimDescription has an instantiated Sim, that Sim is
                            // rebound as the target, the target-deleted listener is added again,
                            // and the completion listener is re-registered. Subscribers are then
                            // told the list changed.
                            Sim recoveredTarget = simDescription.CreatedSim;
                            if (recoveredTarget != null)
                            {
                                activeOpp.TargetObject = recoveredTarget;
                                completionListener.SetTargetObject(recoveredTarget);
                                activeOpp.AddTargetDeletedListener();
                                EventTracker.AddListener(completionListener);
                                FireOpportunitiesChanged();
                            }
                        }

                        // handle the rest
                        Sim s = (simDescription != null) ? simDescription.CreatedSim : activeOpp.TargetObject as Sim;
                        // The cases run in order: phone turn-in, delivery to s, phone invite, and
                        // rabbit hole. s is the SimDescription's CreatedSim when a description
                        // exists, else a TargetObject that is a Sim.
                        IPhone p = sim.Inventory.Find<IPhone>();
                        if ((p != null) && (simDescription != null) && activeOpp.OpportunityQualifiesForPhoneTurnIn())
                        {
                            InteractionDefinition id = p.GetCallTurnInOpportunityFromRelationPanelDefinition(simDescription, activeOpp);
                            InteractionInstance ii = id.CreateInstance(p, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                            if (sim.InteractionQueue.AddAfterCheckingForDuplicates(ii))
                            {
                                return PushInteractionErrorCode.NoError;
                            }
                            return PushInteractionErrorCode.Queue_FailedToPush;
                        }
                        else if (s != null)
                        {
                            InteractionInstance ii = null;
                            // This one opportunity uses the time-portal repair interaction on the
                            // target Sim instead of the generic delivery.
                            if (activeOpp.Guid == OpportunityNames.EP11_HelpingTheTimeTraveler02)
                            {
                                ii = TimeTraveler.AskToRepairTimePortal.Singleton.CreateInstance(s, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                            }
                            else
                            {
                                DeliverOpportunity.Definition id = new DeliverOpportunity.Definition(activeOpp, true);
                                ii = id.CreateInstance(s, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                            }
                            if (sim.InteractionQueue.AddAfterCheckingForDuplicates(ii))
                            {
                                return PushInteractionErrorCode.NoError;
                            }
                            return PushInteractionErrorCode.Queue_FailedToPush;
                        }
                        else if ((simDescription != null) && (p != null))
                        {
                            InteractionDefinition id0 = p.GetCallInviteOverOpportunityFromRelationPanelDefinition(simDescription, false);
                            InteractionInstance ii0 = id0.CreateInstance(p, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);

                            if (sim.InteractionQueue.AddAfterCheckingForDuplicates(ii0))
                            {
                                return PushInteractionErrorCode.NoError;
                            }
                            else
                            {
                                // If the invite cannot be queued directly, GoHome is queued with
                                // PushHelper's callback, which then puts the invite next in the
                                // queue.
                                PushHelper pc = new PushHelper(ii0);
                                InteractionInstance ii1 = GoHome.Singleton.CreateInstanceWithCallbacks(sim.LotHome, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true, null, new Callback(pc.Callback), null);

                                // Plain Add is used here, without the duplicate check the other
                                // cases apply.
                                if (sim.InteractionQueue.Add(ii1))
                                {
                                    return PushInteractionErrorCode.NoError;
                                }
                            }
                            return PushInteractionErrorCode.Queue_FailedToPush;
                        }
                        else if (hasTargetObject && (activeOpp.TargetObject is RabbitHole))
                        {
                            // The turn-in carries the opportunity's interaction name, length and
                            // start and end times.
                            RabbitHole.TurnInAtRabbitHole.Definition id = new RabbitHole.TurnInAtRabbitHole.Definition(sim, activeOpp, activeOpp.TargetInteractionName, activeOpp.TargetInteractionLength, activeOpp.TargetInteractionStartTime, activeOpp.TargetInteractionEndTime);
                            InteractionInstance ii = id.CreateInstance(activeOpp.TargetObject, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                            if (sim.InteractionQueue.AddAfterCheckingForDuplicates(ii))
                            {
                                return PushInteractionErrorCode.NoError;
                            }
                            return PushInteractionErrorCode.Queue_FailedToPush;
                        }
                    }
                }
                else
                {
                    return PushInteractionErrorCode.Queue_CantPlayerQueue;
                }
            }
            return PushInteractionErrorCode.NoError;
        }

        /// <summary>
        /// Holds an interaction until a callback fires, then queues it with AddNext on the Sim the
        /// callback receives. It is marked persistable; the private parameterless constructor
        /// leaves ii null.
        /// </summary>
        [PersistableAttribute]
        private class PushHelper
        {
            private InteractionInstance ii;

            private PushHelper()
            { }

            public PushHelper(InteractionInstance ii)
            {
                this.ii = ii;
            }

            public void Callback(Sim s, float x)
            {
                s.InteractionQueue.AddNext(ii);
            }
        }

        public static void FireOpportunitiesChanged()
        {
            // Static so the event listener can call it. It does nothing until Singleton has been
            // read after startup or after Shutdown.
            if (gSingleton != null)
            {
                if (gSingleton.mOpportunitiesChanged != null)
                {
                    gSingleton.mOpportunitiesChanged();
                }
            }
        }
        /// <summary>
        /// Multicast delegate behind OpportunitiesChanged; null when nobody is subscribed.
        /// </summary>
        private OpportunitiesChangedCallback mOpportunitiesChanged;

        public event OpportunitiesChangedCallback OpportunitiesChanged
        {
            // The add and remove accessors are synchronized because Delegate.Combine and
            // Delegate.Remove create a new delegate that replaces mOpportunitiesChanged.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                mOpportunitiesChanged = (OpportunitiesChangedCallback)Delegate.Combine(mOpportunitiesChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                mOpportunitiesChanged = (OpportunitiesChangedCallback)Delegate.Remove(mOpportunitiesChanged, value);
            }
        }
    }
}
