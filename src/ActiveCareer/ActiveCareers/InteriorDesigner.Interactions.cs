/*
 * Defines the interior-designer interactions and helper types that take a renovation job from
 * measuring the lot to the final evaluation, plus the queue of job offers raised by life events.
 * TakeMeasurements resolves the career and renovation once, keeps the lot objects that still need
 * measuring, and chains itself as a continuation over that one shared list. It stops when the list
 * empties, measurements max out, or the sim gets an exit reason. CompleteRenovationSocial, on
 * success, pushes EvaluateRenovation onto the other sim's queue; that sim visits changed objects
 * in weighted random order, then the report is shown and the job completed if the lot is still
 * valid. InteriorDesignerEventListener turns NPC life events into RenovationCreationSpec entries
 * in a shared pending list, skipping duplicates by job and lot and pruning the list before each
 * insert. Renovation declares the private state of a running job.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public partial class InteriorDesigner : PortfolioActiveCareer
    {
        public partial class CompleteRenovation : InteractionGameObjectHit<Sim, GameObject>
        {
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, GameObject, CompleteRenovation>, IAlwaysUseAutonomousOffLotToddlerRoutingRules
            {
                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return LocalizeString(parameters.Actor, "CompleteRenovation");
                }

                /// <summary>
                /// The per-sim test always passes; the gating is in the parameters overload below.
                /// </summary>
                protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Passes the target only when it is a Sim; for any other GameObject the `as`
                    // cast gives null. The result from TestHelper is returned as is when it fails,
                    // so its tooltip or reason reaches the caller before the base test runs.
                    InteractionTestResult result = TestHelper((parameters.Actor as Sim), GetLotHit(ref parameters), parameters.Target as Sim, true, GetInteractionName(ref parameters));
                    if (!IUtil.IsPass(result))
                    {
                        return result;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }
            }
        }

        private sealed class CompleteRenovationSocial : DeliverInteraction
        {
            public Renovation Renovation;

            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, CompleteRenovationSocial>
            {
                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return LocalizeString(parameters.Actor, "CompleteRenovation");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// The item is delivered to the target sim's home lot, not the actor's.
            /// </summary>
            protected override Lot GetLotForDelivery()
            {
                return Target.LotHome;
            }

            protected override void PostAnimateSuccess()
            {
                // Without a Renovation there is nothing to evaluate, so a successful social ends
                // here with no follow-up.
                if (Renovation == null)
                    return;
                Role assignedRole = Target.SimDescription.AssignedRole;
                if (assignedRole != null)
                {
                    // Clears any role the target holds before it is given the evaluation.
                    assignedRole.RemoveSimFromRole();
                }
                // CreateInstance takes the target first, as the TakeMeasurements continuation
                // shows. So this Target becomes the evaluation's Actor, this Actor becomes its
                // Target, and the evaluation goes on this Target's own queue.
                EvaluateRenovation evaluateRenovation = EvaluateRenovation.Singleton.CreateInstance(Actor, Target, GetPriority(), Autonomous, CancellableByPlayer) as EvaluateRenovation;
                evaluateRenovation.Renovation = Renovation;
                Target.InteractionQueue.PushAsContinuation(evaluateRenovation, true);
            }
        }

        private sealed class EvaluateRenovation : DeliverInteraction
        {
            public Renovation Renovation;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Delivery fails on an invalid lot, and also when the generated report's tone is Bad.
            /// Any other tone counts as success.
            /// </summary>
            protected override bool ShouldDeliverSucceed()
            {
                if (!Renovation.IsLotInValidState())
                    return false;
                Renovation.ReportTone rt = Renovation.GenerateReport();
                return rt != Renovation.ReportTone.Bad;
            }

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, EvaluateRenovation>
            {
                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return LocalizeString(parameters.Actor, "EvaluateRenovation");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override void PostPushWait()
            {
                // Here Actor is the sim doing the evaluation and Target is the other sim. The
                // other sim is greeted onto the evaluator's home lot so it can stay there while
                // the evaluator walks around.
                Target.GreetSimOnLot(Actor.LotHome);
                List<GameObject> objects = new List<GameObject>();
                List<float> contributions = new List<float>();
                List<float> weights = new List<float>();
                // Only significantly changed items are kept. Each gets weight |score| + 1, so an
                // item scoring 0 still has weight 1, while one scoring -12 gets weight 13 and is
                // as likely to be picked as one scoring +12.
                foreach (Renovation.Action action in Renovation.ScoringActions)
                {
                    if (action.SignificantlyChanged)
                    {
                        objects.Add(action.Item);
                        contributions.Add(action.ScoreContribution);
                        weights.Add(Math.Abs(action.ScoreContribution) + 1);
                    }
                }

                DateAndTime timeStarted = SimClock.CurrentTime();
                // Items are drawn without replacement, so each is visited at most once. The loop
                // ends when none are left, when the time limit passes, or when a default exit
                // reason shows up.
                while (objects.Count > 0)
                {
                    float time = SimClock.ElapsedTime(TimeUnit.Minutes, timeStarted);
                    if (time > kMaximumSimWaitTimeInMinutes)
                        return;

                    // The three parallel lists are cut at the same index right after the draw.
                    // Keeping that keeps objects, scores and weights aligned for the next draw.
                    int index = RandomUtil.GetWeightedIndex(weights.ToArray());
                    GameObject objectSeen = objects[index];
                    float score = contributions[index];
                    weights.RemoveAt(index);
                    contributions.RemoveAt(index);
                    objects.RemoveAt(index);

                    Route route = InteractionsShared.ViewObjects.CreateRouteToObject(Actor, objectSeen, 0.5f, 2f);
                    // An item that cannot be routed to is simply skipped. It has already been
                    // taken out of the lists.
                    if (route == null)
                        continue;
                    // Turns off the standard route-fail behaviour; a failed route is handled by
                    // the exit-reason checks below.
                    route.DoRouteFail = false;
                    if (Actor.DoRoute(route))
                    {
                        ReactionTypes reaction;
                        ThoughtBalloons.ThoughtBalloonAxis axis;
                        // Negative scores get hate with a dislike balloon, and scores above 10 get
                        // love with a like balloon. Anything from 0 to 10 inclusive gets a like
                        // with a neutral balloon, so a score of exactly 10 is only a ViewLike.
                        if (score < 0)
                        {
                            reaction = ReactionTypes.ViewHate;
                            axis = ThoughtBalloons.ThoughtBalloonAxis.kDislike;
                        }
                        else if (score > 10)
                        {
                            reaction = ReactionTypes.ViewLove;
                            axis = ThoughtBalloons.ThoughtBalloonAxis.kLike;
                        }
                        else
                        {
                            reaction = ReactionTypes.ViewLike;
                            axis = ThoughtBalloons.ThoughtBalloonAxis.kNeutral;
                        }
                        Actor.LoopIdle();
                        Actor.OverlayComponent.UpdateInteractionFreeParts(AwarenessLevel.High);
                        Actor.PlayReaction(reaction, objectSeen, axis, ReactionSpeed.ImmediateWithoutOverlay);
                        Actor.LoopIdle();
                    }
                    else if (Actor.HasExitReason(ExitReason.RouteFailed))
                    {
                        // A failed route only costs that one item: the RouteFailed reason is
                        // cleared so the loop goes on to the next object.
                        Actor.RemoveExitReason(ExitReason.RouteFailed);
                    }
                    else if (Actor.HasExitReason(ExitReason.Default))
                        return;
                }
            }

            protected override void PreExit()
            {
                // Makes sure the other sim has a visit situation on the evaluator's home lot,
                // creating one only if none exists yet.
                if (VisitSituation.FindVisitSituationInvolvingGuest(Target) == null)
                {
                    VisitSituation.Create(Target, Actor.LotHome);
                }
                // The report and completion run only when the evaluator has no exit reason. A
                // cancelled or interrupted evaluation ends with neither notification.
                if (!Actor.HasExitReason())
                {
                    // Validity is checked again here, because the lot can change while the objects
                    // are being viewed. The report is shown before Complete is called.
                    if (Renovation.IsLotInValidState())
                    {
                        Renovation.ShowReportTns();
                        Renovation.Complete();
                    }
                    else
                    {
                        Renovation.ShowInvalidLotTns();
                    }
                }
            }

            protected override string GetWaitInteractionName(Sim actor, Sim target)
            {
                return LocalizeString(actor, "WatchEvaluateRenovation");
            }

            protected override bool RouteToGoodLocationForWait(Sim actor, Sim target)
            {
                // The waiting sim only moves into position while this evaluation is still queued
                // on the evaluating sim.
                if (!target.InteractionQueue.HasInteraction(this))
                    return false;
                return base.RouteToGoodLocationForWait(actor, target);
            }

            protected override bool WaitBehavior(Sim actor, Sim target)
            {
                DateAndTime timeOut = SimClock.CurrentTime();
                // Here actor is the waiting sim and target is the evaluating sim. The wait lasts
                // while this evaluation stays on the target's queue, so it ends on its own once
                // the evaluation has run and left.
                while (target.InteractionQueue.HasInteraction(this))
                {
                    actor.LoopIdle();
                    // A user cancel also pulls the evaluation off the target's queue, so
                    // cancelling the wait cancels the evaluation too. Any other default exit
                    // reason ends only the wait.
                    if (actor.WaitForExitReason(5f, ExitReason.Default))
                    {
                        if (!actor.HasExitReason(ExitReason.UserCanceled))
                            break;
                        else
                        {
                            target.InteractionQueue.RemoveInteractionByRef(this);
                            break;
                        }
                    }
                    float time = SimClock.ElapsedTime(TimeUnit.Minutes, timeOut);
                    // The wait allows twice the evaluator's own time limit before it gives up.
                    if (time > kMaximumSimWaitTimeInMinutes * 2)
                        break;
                    // Between idles, the waiting sim stays 1 to 4 units from the target and turns
                    // to face it, following it around the lot.
                    actor.RouteToDynamicObjectRadius(target, 1f, 4f);
                    actor.RouteTurnToFace(target.Position);
                }
                // Always reports success, whichever way the loop ended.
                return true;
            }
        }

        public class TakeMeasurements : InteractionGameObjectHit<Sim, GameObject>
        {
            /// <summary>
            /// Each measurement lasts a random time between these two tunables, 5 to 10 with the
            /// defaults shown.
            /// </summary>
            [Tunable]
            private static float kMinTimeForMeasurement = 5f;
            [Tunable]
            private static float kMaxTimeForMeasurement = 10f;

            private InteriorDesigner mCareer;

            private Renovation mRenovation;

            /// <summary>
            /// This list is shared by reference with every chained continuation, so a removal in
            /// one instance is seen by the next.
            /// </summary>
            private List<GameObject> mTargetObjects;

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GameObject, TakeMeasurements>
            {
                protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteriorDesigner careerHit;
                    Renovation renovationHit;
                    // Resolves the career and renovation for these parameters; a failure is
                    // returned at once, before renovationHit is used.
                    InteractionTestResult result = InteriorDesigner.Test(ref parameters, ref greyedOutTooltipCallback, out careerHit, out renovationHit);
                    if (!InteractionDefinitionUtilities.IsPass(result))
                    {
                        return result;
                    }
                    result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    // When measurements are maxed out, a passing base test, or one that already
                    // set a tooltip, gets the DoneWithMeasurements tooltip. That tooltip then
                    // makes the final return fail greyed out.
                    if ((InteractionDefinitionUtilities.IsPass(result) || greyedOutTooltipCallback != null) && renovationHit.TakeMeasurementsMaxedOut)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(parameters.Actor, "DoneWithMeasurements"));
                    }
                    // A lot or terrain target is valid if at least one object on the renovation's
                    // lot can still be measured. The loop stops at the first match, so
                    // validObjects only ever ends up 0 or 1.
                    if (parameters.Target is Lot || parameters.Target is Terrain)
                    {
                        List<GameObject> validItems = new List<GameObject>(Queries.GetObjects<GameObject>(renovationHit.Lot));
                        int validObjects = 0;
                        for (int i = 0; i < validItems.Count; i++)
                        {
                            if (renovationHit.TestTakeMeasurements(validItems[i]))
                            {
                                validObjects++;
                                break;
                            }
                        }
                        if (validObjects <= 0)
                        {
                            // With nothing to measure, the tooltip is cleared and the test fails,
                            // so this path does not show as greyed out.
                            greyedOutTooltipCallback = null;
                            return InteractionDefinitionUtilities.FromBool(false);
                        }
                    }
                    else if (!renovationHit.TestTakeMeasurements(parameters.Target))
                    {
                        greyedOutTooltipCallback = null;
                        return InteractionDefinitionUtilities.FromBool(false);
                    }
                    // A failed base result is returned only after the target checks, so those
                    // checks can replace its tooltip with a plain false.
                    if (!InteractionDefinitionUtilities.IsPass(result))
                    {
                        return result;
                    }
                    // Passes only when no tooltip was set on the way here; a set tooltip means a
                    // greyed-out failure.
                    return InteractionDefinitionUtilities.FromBool(greyedOutTooltipCallback == null);
                }
            }

            public override void ConfigureInteraction()
            {
                // Only the first instance resolves state. Chained continuations get mCareer,
                // mRenovation and the shared list set in Run before being pushed, so they skip
                // this step.
                if (mCareer == null)
                {
                    InteractionInstanceParameters parameters = GetInteractionParameters();
                    GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                    InteriorDesigner.Test(ref parameters, ref greyedOutTooltipCallback, out mCareer, out mRenovation);
                    mTargetObjects = new List<GameObject>(Queries.GetObjects<GameObject>(mRenovation.Lot));
                    // The index moves on only when an item is kept. After RemoveAt the next item
                    // slides into slot i and is tested on the next pass.
                    for (int i = 0; i < mTargetObjects.Count; )
                    {
                        if (!mRenovation.TestTakeMeasurements(mTargetObjects[i]))
                        {
                            mTargetObjects.RemoveAt(i);
                            continue;
                        }
                        i++;
                    }
                }
                base.ConfigureInteraction();
            }

            protected override bool Run()
            {
                mCareer.SetCurrentJobLocation(mRenovation.Lot);
                Actor.GreetSimOnLot(mRenovation.Lot);
                // Lot and terrain targets measure nothing themselves; they only start the chain of
                // object measurements below.
                if (!(Target is Terrain) && !(Target is Lot))
                {
                    Route route = InteractionsShared.ViewObjects.CreateRouteToObject(Actor, Target, 0f, 2f);
                    if (route != null)
                    {
                        route.DoRouteFail = false;
                        if (Actor.DoRoute(route))
                        {
                            bool shouldExitNormally = true;
                            StandardEntry();
                            EnterStateMachine("GetMeasurements", "Enter", "x");
                            AnimateSim("Loops");
                            BeginCommodityUpdates();
                            // DoTimedLoop returns false when the loop is cut short. In that case
                            // commodities end abnormally and no measurement is counted.
                            shouldExitNormally = DoTimedLoop(RandomUtil.GetFloat(kMinTimeForMeasurement, kMaxTimeForMeasurement));
                            AnimateSim("Exit");
                            EndCommodityUpdates(shouldExitNormally);
                            StandardExit();
                            if (shouldExitNormally)
                            {
                                mRenovation.TakeMeasurement();
                            }
                        }
                    }
                    // The target leaves the list even when routing or the loop failed, so it is
                    // not tried again. Reaching the maximum clears the list, which ends the chain.
                    if (mRenovation.TakeMeasurementsMaxedOut)
                    {
                        mTargetObjects.Clear();
                    }
                    else
                    {
                        mTargetObjects.Remove(Target);
                    }
                }
                // The next object is picked at random and run as a continuation that shares this
                // list. If an exit reason is present the chain stops silently, and the notice is
                // shown only when the list is empty.
                if (mTargetObjects.Count > 0 && Actor.HasNoExitReason())
                {
                    GameObject target = RandomUtil.GetRandomObjectFromList(mTargetObjects);
                    TakeMeasurements takeMeasurements = Singleton.CreateInstance(target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as TakeMeasurements;
                    takeMeasurements.mCareer = mCareer;
                    takeMeasurements.mRenovation = mRenovation;
                    takeMeasurements.mTargetObjects = mTargetObjects;
                    Actor.InteractionQueue.PushAsContinuation(takeMeasurements, true);
                }
                else if (mTargetObjects.Count == 0)
                {
                    Actor.ShowTNSIfSelectable(TNSNames.InteriorDesignerAcceptRenovation);
                }
                // The result reflects only whether the actor has an exit reason, not whether a
                // measurement was taken.
                return Actor.HasNoExitReason();
            }
        }

        private class InteriorDesignerEventListener
        {
            public ListenerAction ProcessEvent(Event e)
            {
                ulong lotId = 0uL;
                JobId jobId = JobId.Invalid;
                SimDescription primaryClient = null;
                // The client is the event's SimDescription when it has one, otherwise the event
                // actor's description.
                SimDescriptionEvent simDescriptionEvent = e as SimDescriptionEvent;
                if (simDescriptionEvent != null)
                {
                    primaryClient = simDescriptionEvent.SimDescription;
                }
                else if (e.Actor != null)
                {
                    primaryClient = (e.Actor as Sim).SimDescription;
                }
                SimDescription secondaryClient = null;
                SimDescription tertiaryClient = null;
                // Only clients with no instantiated sim or an NPC sim, a valid description and a
                // home lot can produce a job. For anyone else jobId stays invalid and nothing is
                // queued.
                if (primaryClient != null && (primaryClient.CreatedSim == null || primaryClient.CreatedSim.IsNPC) && primaryClient.IsValid && primaryClient.LotHome != null)
                {
                    lotId = primaryClient.LotHome.LotId;
                    switch (e.Id)
                    {
                        case EventTypeId.kEngaged:
                        case EventTypeId.kMarriage:
                        case EventTypeId.kStoryProgressionMovedInWithPartner:
                            jobId = JobId.NewMarriageRedesign;
                            break;
                        case EventTypeId.kGotPregnant:
                            jobId = JobId.NewBabyRedesign;
                            break;
                        // An age-up into toddler or child gets a room job, and teen through elder
                        // get AgeUpRedesign. Any other age leaves jobId invalid.
                        case EventTypeId.kSimAgeTransition:
                            switch (primaryClient.Age)
                            {
                                case CASAgeGenderFlags.Toddler:
                                    jobId = JobId.ToddlerRoomAddition;
                                    break;
                                case CASAgeGenderFlags.Child:
                                    jobId = JobId.ChildBedroomRemodel;
                                    break;
                                case CASAgeGenderFlags.Teen:
                                case CASAgeGenderFlags.YoungAdult:
                                case CASAgeGenderFlags.Adult:
                                case CASAgeGenderFlags.Elder:
                                    jobId = JobId.AgeUpRedesign;
                                    break;
                            }
                            break;
                        case EventTypeId.kMovedInTogether:
                        case EventTypeId.kHouseholdMerged:
                        case EventTypeId.kStoryProgressionMergedHouseholds:
                            jobId = JobId.NewRoommateRedesign;
                            break;
                    }
                }
                // A job already pending for the same job and lot is not queued again. The listener
                // is kept in every case.
                if (jobId != 0 && lotId != 0)
                {
                    foreach (RenovationCreationSpec item in sPendingJobData)
                    {
                        if (item.JobId == jobId && item.LotId == lotId)
                        {
                            return ListenerAction.Keep;
                        }
                    }
                    // Pruning runs before the add, so the cap below is checked against the list
                    // without the new entry.
                    PrunePendingJobData();
                    RenovationCreationSpec renovationCreationSpec = new RenovationCreationSpec(jobId, lotId);
                    if (secondaryClient != null || tertiaryClient != null)
                    {
                        renovationCreationSpec.PrimaryClient = secondaryClient;
                        renovationCreationSpec.SecondaryClient = tertiaryClient;
                    }
                    else if (primaryClient != null)
                    {
                        // A young adult or older client is the primary client themselves; a
                        // younger one is handed to SelectParentAsClient.
                        if (primaryClient.YoungAdultOrAbove)
                        {
                            renovationCreationSpec.PrimaryClient = primaryClient;
                        }
                        else
                        {
                            SelectParentAsClient(renovationCreationSpec, primaryClient);
                        }
                    }
                    sPendingJobData.Add(renovationCreationSpec);
                }
                return ListenerAction.Keep;
            }

            public static void PrunePendingJobData()
            {
                // Walks backwards so RemoveAt does not shift entries that are still to be checked.
                for (int num = sPendingJobData.Count - 1; num >= 0; num--)
                {
                    RenovationCreationSpec renovationCreationSpec = sPendingJobData[num];
                    SimDescription primaryClient = renovationCreationSpec.PrimaryClient;
                    // Entries are removed once expired, once the client's home is no longer the
                    // job's lot, or once the client has a death style and is not a ghost.
                    if (renovationCreationSpec.ValidForDays == 0f)
                    {
                        sPendingJobData.RemoveAt(num);
                    }
                    else if (primaryClient.LotHome != renovationCreationSpec.mLot)
                    {
                        sPendingJobData.RemoveAt(num);
                    }
                    else if (primaryClient.DeathStyle != 0 && !primaryClient.IsGhost)
                    {
                        sPendingJobData.RemoveAt(num);
                    }
                }
                // Drops only the oldest entry (index 0), and at most once per call, when the list
                // is over the limit.
                if (sPendingJobData.Count > kMaximumLengthOfPendingEventDrivenJobQueue)
                {
                    sPendingJobData.RemoveAt(0);
                }
            }
        }

        internal class RenovationCreationSpec : JobCreationSpec, IWeightable
        {
            public SimDescription PrimaryClient;

            public SimDescription SecondaryClient;

            private DateAndTime mExpireDate;

            private float mWeight;

            public JobId JobId => mJobId;

            /// <summary>
            /// A lot id of 0 stands for no lot in both directions: the getter returns 0 when mLot
            /// is null, and the setter clears mLot when given 0.
            /// </summary>
            public ulong LotId
            {
                get
                {
                    if (mLot != null)
                    {
                        return mLot.LotId;
                    }
                    return 0uL;
                }
                set
                {
                    mLot = ((value == 0L) ? null : LotManager.GetLot(value));
                }
            }

            public float ValidForDays
            {
                get
                {
                    // An expiry date with zero ticks means it was never set, and the spec then
                    // never expires.
                    if (mExpireDate.Ticks == 0)
                    {
                        return float.MaxValue;
                    }
                    // ElapsedTime since a future expiry is negative, so it is negated. An expiry
                    // 1.5 days ahead gives 1.5, and any expiry already passed gives 0, which
                    // pruning treats as expired.
                    float num = 0f - SimClock.ElapsedTime(TimeUnit.Days, mExpireDate);
                    if (num > 0f)
                    {
                        return num;
                    }
                    return 0f;
                }
                set
                {
                    // Sets the expiry to the given number of days from the current game time.
                    mExpireDate = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Days, value);
                }
            }

            public float Weight
            {
                get
                {
                    return mWeight;
                }
                set
                {
                    mWeight = value;
                }
            }

            public RenovationCreationSpec()
            {
            }

            public RenovationCreationSpec(InteriorDesigner occupation, JobId jobId)
                : base(occupation, jobId)
            {
            }

            public RenovationCreationSpec(InteriorDesigner occupation, JobId jobId, ulong lotId)
                : base(occupation, jobId)
            {
                LotId = lotId;
            }

            /// <summary>
            /// Uses the interior-designer occupation name rather than a career instance; the event
            /// listener builds its pending specs this way.
            /// </summary>
            public RenovationCreationSpec(JobId jobId, ulong lotId)
                : base(OccupationNames.InteriorDesigner, jobId)
            {
                LotId = lotId;
            }

            public override string ToString()
            {
                return $"PendingJob({JobId} on {LotManager.GetLot(LotId)})";
            }
        }

        public partial class Renovation : Job, Sims3.UI.InteriorDesigner.IRenovationModel
        {
            private int mInitialRoomCount;

            private List<int> mInitialPoolSizes;

            private int mBudget;

            private int mBalance;

            private int mDebitToFamilyFunds;

            private int mFee;

            private Sim mSim;

            private Sim mPrimaryClient;

            private Sim mSecondaryClient;

            private JobStaticData mJobStaticData;

            private bool mAccepted;

            private int mDiscussedRenovationCount;

            private int mTookMeasurementsCount;

            private bool mPushCompleteOnExitBuildBuy;

            /// <summary>
            /// The accepted-job notification is not persisted with the renovation.
            /// </summary>
            [Persistable(false)]
            private StyledNotification mAcceptedJobNotification;

            private VoidEventHandler mChangedEventHandler;

            private World.FamilyFundsMakeChangeEventHandler mOldFamilyFundsMakeChangeCallback;

            private World.FamilyFundsQueryAvailableEventHandler mOldFamilyFundsQueryAvailableCallback;

            public bool EnteredBuildBuy;

            private int mTickCount;

            private List<int> mPreviousPoolSizes;

            private float mReportTotalScore;

            private ReportTone mReportTone;

            private TraitNames mHighestContributingTrait;

            private float mHighestContributingTraitContribution;

            private Sim mHighestContributingTraitOwner;

            private TraitNames mBiggestPenalizingTrait;

            private float mBiggestPenalizingTraitContribution;

            private Sim mBiggestPenalizingTraitOwner;

            private bool mbSpecialDecorativeObjectsUsed;

            private bool mbSpecialHandmadeObjectsUsed;

            private bool mbSpecialPersonalizedObjectsUsed;

            private bool mbSlotsWereObstructed;

            private bool mbBrokenObjectsPlaced;

            private bool mbDirtyObjectsPlaced;

            private bool mbRoomsLeftUnfurnished;

            private int mBonusAwarded;
        }
    }
}
