/*
 * Keeps one Sim's ordered queue of pending interactions and runs them one at a time. New entries
 * arrive through the Add, AddNext and PushAsContinuation families, and all of them end in
 * InsertInteraction, where a sweep across the whole queue can cancel entries that a later entry
 * outranks. ProcessOneInteraction takes the head and may first put childcare steps in front of it.
 * It then locks the head, drives posture transitions until the Sim is in place, and runs it.
 * Afterwards it dequeues it, may re-enqueue it, and puts away whatever was left in the Sim's hand.
 * The head lock, the transition field and the running stack are shared state: while the head is
 * locked, a cancel of the head only adds an exit reason, and removing index 0 throws. OnReset and
 * OnLoadFixup rebuild this state after a reset or a load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    #region InteractionQueue

    /// <summary>Represents the queue of interactions for a <see cref="T:Sims3.Gameplay.Actors.Sim" />.</summary>
    [Persistable]
    public class InteractionQueue : IDisposable
    {
        /// <summary>
        /// Time left on the head interaction, counted down by UpdateTimer in whatever unit its
        /// caller passes; at zero or below the actor gets a Finished exit reason.
        /// </summary>
        private float mCurrentInteractionTimeRemaining;
        /// <summary>
        /// The Sim that owns this queue. Only the parameterless constructor leaves it null, and
        /// OnLoadFixup checks for null before resetting it.
        /// </summary>
        private Sim mActor;
        // Maximum number of queue entries to prevent permanent queue lockup.
        private const int kAbsoluteMaximumInteractionQueueEntries = 200;

        /// <summary>The interaction queue.</summary>
        private List<InteractionInstance> mInteractionList = new List<InteractionInstance>(InteractionQueue.kUserMaxLength + 2);

        /// <summary>The stack of running interactions (most recently run are at the end).</summary>
        private Stack<InteractionInstance> mRunningInteractions = new Stack<InteractionInstance>(InteractionQueue.kUserMaxLength + 2);

        /// <summary>
        /// Gates the countdown in UpdateTimer. DeQueue clears it every time the head leaves the
        /// queue.
        /// </summary>
        private bool mInteractionTimerRunning;
        /// <summary>
        /// Set while ProcessOneInteraction holds the head in place. While it is set, AddNext
        /// inserts at index 1 instead of 0, and CancelNthInteraction and RemoveInteractionByRef
        /// turn a cancel of the head into an exit reason. RemoveInteraction throws if asked to
        /// remove index 0. DeQueue and OnReset clear it, and so do the early returns in the route
        /// loop that leave the head queued.
        /// </summary>
        private bool mIsHeadInteractionLocked;
        /// <summary>
        /// Set only between the start of the head's run and DeQueue. GetCurrentInteraction reports
        /// the head only while this is true, so a head that is still transitioning is not the
        /// current interaction.
        /// </summary>
        private bool mIsHeadInteractionActive;
        // Did interaction start, but not finish, or is it transitioning?
        private InteractionInstance mCurrentTransitionInteraction;
        /// <summary>
        /// The head interaction that a childcare step (pick-up, put-down, carry or go-home) was
        /// inserted in front of. While it is set, InsertInteractionsToHandleBabiesAndToddlers adds
        /// no more steps. RemoveInteraction clears it when any entry succeeds, when this target
        /// leaves, or when the queue empties. The failure callback of vital steps removes this
        /// target.
        /// </summary>
        private InteractionInstance mBabyOrToddlerTransitionTargetInteraction;
        // Number of times we can push an interaction before we start cleaning up the last interaction.
        private const int kMaximumNumberOfPushedInteractionsThatGetCleanedUp = 3;

        #region Constructors

        /// <summary>
        /// Leaves mActor null; OnLoadFixup allows for that before calling SetObjectToReset.
        /// </summary>
        public InteractionQueue()
        {
        }

        public InteractionQueue(Sim actor)
        {
            this.mActor = actor;
        }

        /// <summary>
        /// Finalizer path: passes true so Dispose skips GC.SuppressFinalize, which is pointless
        /// once finalization is already running.
        /// </summary>
        ~InteractionQueue()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Explicit disposal: tears down the queue the same way a reset does, then suppresses the
        /// finalizer so the teardown is not repeated later.
        /// </summary>
        public virtual void Dispose()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// bFromDtor is true only from the finalizer. OnReset stops every queued entry immediately
        /// and cleans up any transition and running instances; the loop then removes any entry
        /// still listed, one head at a time.
        /// </summary>
        private void Dispose(bool bFromDtor)
        {
            if (this.mInteractionList != null)
            {
                this.OnReset();
                while (this.mInteractionList.Count > 0)
                {
                    this.RemoveInteraction(0, false);
                }
            }

            if (!bFromDtor)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>Removes interactions that are no longer valid after loading and fixes up the rest.</summary>
        public void OnLoadFixup()
        {
            // First pass drops null entries and entries whose object pair is no longer valid after
            // loading. The index advances only when nothing was removed, so the entry that slides
            // into a removed slot still gets checked.
            int index = 0;
            while (index < this.mInteractionList.Count)
            {
                if ((this.mInteractionList[index] == null) || !this.mInteractionList[index].InteractionObjectPair.IsValidPostLoad)
                {
                    this.mInteractionList.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }

            // Popping into a second stack reverses the order, and popping back reverses it again,
            // so valid running interactions keep their order while invalid ones are dropped.
            // Example: bottom A, B, top C with B invalid pops C then A into the temporary stack,
            // and pushing back gives bottom A, top C.
            Stack<InteractionInstance> validRunning = new Stack<InteractionInstance>();
            while (this.mRunningInteractions.Count > 0)
            {
                InteractionInstance running = this.mRunningInteractions.Pop();
                if ((running != null) && running.InteractionObjectPair.IsValidPostLoad)
                {
                    validRunning.Push(running);
                }
            }

            while (validRunning.Count > 0)
            {
                this.mRunningInteractions.Push(validRunning.Pop());
            }

            // Each surviving interaction gets its own fixup. One that is both running and queued
            // is fixed only once, through the running stack. Any failed fixup marks the whole
            // actor for reset.
            bool needsReset = false;
            foreach (InteractionInstance ii in this.mRunningInteractions)
            {
                if (!ii.OnLoadFixup())
                {
                    needsReset = true;
                }
            }

            foreach (InteractionInstance ii in this.mInteractionList)
            {
                if (!this.mRunningInteractions.Contains(ii) && !ii.OnLoadFixup())
                {
                    needsReset = true;
                }
            }

            if (needsReset && (this.mActor != null))
            {
                this.mActor.SetObjectToReset();
            }
        }

        #endregion

        #region Handler - QueueChanged

        /// <summary>A delegate used to handle changes to the interaction queue.</summary>
        public delegate void QueueChangedCallback();
        /// <summary>
        /// Backing delegate for QueueChanged. Inserts, removals and PrioritizeInteraction invoke it
        /// directly; cancels go through FireQueueChanged.
        /// </summary>
        private InteractionQueue.QueueChangedCallback mQueueChanged;

        /// <summary>An event handler for when the interaction queue changes.</summary>
        public event QueueChangedCallback QueueChanged
        {
            // Synchronized accessors lock this instance while combining delegates, so concurrent
            // subscribe and unsubscribe calls cannot lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.mQueueChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.mQueueChanged -= value;
            }
        }

        /// <summary>Fire the queue change event.</summary>
        public void FireQueueChanged()
        {
            // With no subscribers the delegate is null, so the check avoids a
            // NullReferenceException.
            if (this.mQueueChanged != null)
            {
                this.mQueueChanged();
            }
        }

        /// <summary>
        /// Static entry point for priority changes; it re-runs the sweep that cancels entries
        /// outranked by a later one.
        /// </summary>
        public static void OnInteractionPriorityChanged(InteractionQueue queue)
        {
            queue.RemoveLowerPriorityInteractions();
        }
        #endregion

        #region Poperties - InteractionListEnumeration

        /// <summary>Gets an enumeration of interactions in the interaction queue.</summary>
        public IEnumerable<InteractionInstance> InteractionList
        {
            get
            {
                // Returns the live list itself. A caller that enumerates it while the queue
                // changes will get the usual List modification error.
                return this.mInteractionList;
            }
        }

        #endregion

        #region Properties - TransitionInteraction

        /// <summary>Gets the transition interaction.</summary>
        /// <value>The transition interaction.</value>
        public InteractionInstance TransitionInteraction
        {
            get
            {
                // Set for the duration of each transition run in ProcessOneInteraction and cleared
                // in that run's finally block; OnReset also clears it.
                return this.mCurrentTransitionInteraction;
            }
        }

        #endregion

        #region Properties - Count

        /// <summary>Gets the number of interactions in the queue.</summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return this.mInteractionList.Count;
            }
        }

        #endregion

        #region Properties - RunningInteraction

        /// <summary>Gets the most recently pushed running interaction.</summary>
        public InteractionInstance RunningInteraction
        {
            get
            {
                // Peek on an empty Stack throws, so an empty stack maps to null.
                if (this.mRunningInteractions.Count == 0)
                {
                    return null;
                }
                return this.mRunningInteractions.Peek();
            }
        }

        #endregion

        #region Functions - ProcessOneInteraction

        /// <summary>Process one interaction.</summary>
        /// <returns>True if processing succeed, otherwise false.</returns>
        public bool ProcessOneInteraction()
        {
            // If we're transitioning and we're trying to process another interaction, clean up the last transition that failed.
            if (this.mCurrentTransitionInteraction != null)
            {
                // Stopped immediately and not succeeded, so CleanupInteraction runs its failure
                // callback and Cleanup.
                CleanupInteraction(this.mCurrentTransitionInteraction, true, false);
            }

            this.mCurrentTransitionInteraction = null;
            // If there is a problem with the running interactions, reset all of them.
            if (this.mRunningInteractions.Count != 0)
            {
                // Running interactions left on the stack at this point are leftovers from an
                // interrupted run (a loaded save's); OnReset clears them, and also empties the
                // queue, and what the run left in the hand is put away as after any interaction.
                InteractionInstance interrupted = this.mRunningInteractions.Peek();
                OnReset();
                PutDownCarriedObjects(interrupted);
            }

            // If there are no interactions in the queue, return.
            if (this.mInteractionList.Count == 0)
            {
                return false;
            }

            // If the target is destroyed, just discard the interaction.
            if (this.mInteractionList[0].Target == null)
            {
                // DeQueue runs before the head lock is set, so removing index 0 here cannot throw.
                DeQueue(false);
                return false; // Interaction with a destroyed object is FALSE
            }

            // Runs before the lock so that a childcare step can still go in at index 0 ahead of
            // the head. The step then becomes the head that the rest of this pass works on.
            InsertInteractionsToHandleBabiesAndToddlers();

            // Tell the interaction queue not to reorder the queue.
            this.mIsHeadInteractionLocked = true;
            // If the head interaction is not locked and there are no interactions, (because more may have been added) bail
            if (this.mInteractionList.Count == 0)
            {
                return false;
            }

            Sim actor = this.mActor;
            // Read after the childcare insertion, so this may be a pick-up, put-down or go-here
            // step rather than the entry that was first when the method started.
            InteractionInstance head = this.mInteractionList[0];
            // Thought balloon for a choice made by local autonomy, skipped for the active Sim.
            // Selectable Sims show it whenever the head has a tradeoff; other Sims show it only
            // with the tuned percentage chance.
            if (head.Autonomous && this.mActor.Autonomy.IsRunningLocalAutonomy && !this.mActor.IsActiveSim)
            {
                if (this.mActor.IsSelectable || RandomUtil.GetFloat(100f) < Sim.AutonomyThoughtBalloonPercentageChance)
                {
                    if (head.InteractionObjectPair.Tradeoff != null)
                    {
                        CommodityKind physicalOrTraitMotive = actor.Motives.GetPhysicalOrTraitMotive(head.InteractionObjectPair.Tradeoff);
                        actor.ShowBalloonForMotive(ThoughtBalloonTypes.kThoughtBalloon, ThoughtBalloonPriority.Low, ThoughtBalloonDuration.Short, ThoughtBalloonCooldown.None,
                            ThoughtBalloonAxis.kNeutral, physicalOrTraitMotive, head.Target);
                    }
                }
            }

            if (this.mActor.Posture != null)
            {
                // Loop budget: numRouteAttemptsLeft starts at 4 and drops by one each pass, so up
                // to four successful transitions can be chained. A failed transition sets it back
                // to 4 before the drop. tries caps counted passes at 10. Example: fail, fail,
                // succeed, succeed leaves the attempts at 3, 3, 2, 1 and tries at 9, 8, 7, 6.
                int numRouteAttemptsLeft = 4;
                bool success = false;

                int kMaxRouteAttempts = 10;
                int tries = kMaxRouteAttempts;

                // Route-fail feedback may play once during this attempt; every return from inside
                // the loop, and the end of the loop, switches it back to always playing.
                mActor.PlayRouteFailFrequency = Sim.RouteFailFrequency.PlayRouteFailNextTimeOnly;
                // Object pairs of transitions already tried in this call. If the same pair comes
                // back, that transition is cleaned up without being run again.
                List<InteractionObjectPair> transitionSituations = new List<InteractionObjectPair>();
                while ((numRouteAttemptsLeft > 0) && (tries > 0))
                {
                    // Player-directed heads ignore earlier blocking recorded on the target and on
                    // the current posture container.
                    if (!head.Autonomous)
                    {
                        head.Target.ClearBlockTime();
                        if (mActor.Posture.Container != null)
                        {
                            mActor.Posture.Container.ClearBlockTime();
                        }
                    }

                    mActor.ClearExitReasons();

                    // A target that vetoes the transition fails the head outright. The head gets
                    // posture-failure handling, then OnValidInteractionFailed updates block time,
                    // dequeues it and puts away carried objects.
                    if (!head.Target.PreTransition(head))
                    {
                        head.PostureTransitionFailed(false);
                        OnValidInteractionFailed(head);
                        mActor.PlayRouteFailFrequency = Sim.RouteFailFrequency.AlwaysPlayRouteFail;
                        return false;
                    }

                    InteractionInstance transition = null;
                    // For IGlass targets, a Sim whose description has IsBonehilda set gets its
                    // posture preconditions cleared, so the check below picks the standing
                    // transition.
                    if (head.Target is IGlass)
                    {
                        if (mActor.SimDescription.IsBonehilda)
                        {
                            head.PosturePreconditions = null;
                        }
                    }
                    // With no preconditions the Sim only needs to stand, unless the current
                    // posture supplies its own transition for that case.
                    if (head.PosturePreconditions == null && !(mActor.Posture is IHaveCustomTransitionForNullPosturePreconditions))
                    {
                        transition = mActor.Posture.GetStandingTransition();
                    }
                    else
                    {
                        transition = mActor.Posture.GetTransition(head);
                    }

                    if (transition == null)
                    {
                        // If there's no transition, it doesn't matter how many attempts we've left.
                        numRouteAttemptsLeft = 0;
                    }
                    else
                    {
                        // True only on the loop's first pass. A failure resets the counter to 4,
                        // but the decrement at the end of the pass brings it to 3 before this
                        // check comes round again. So the head's test runs once, before any
                        // transition starts.
                        if (numRouteAttemptsLeft == 4)
                        {
                            if (!RunTest(head))
                            {
                                OnValidInteractionFailed(head);
                                mActor.PlayRouteFailFrequency = Sim.RouteFailFrequency.AlwaysPlayRouteFail;
                                return false;
                            }
                        }

                        // A pair seen before is cleaned up without running. The continue skips the
                        // tries decrement, so only numRouteAttemptsLeft limits these repeats.
                        if (transitionSituations.Contains(transition.InteractionObjectPair))
                        {
                            CleanupInteraction(transition, false, false);
                            --numRouteAttemptsLeft;
                            continue;
                        }

                        transitionSituations.Add(transition.InteractionObjectPair);

                        mActor.ClearExitReasons();

                        // Publishing the transition lets TransitionInteraction,
                        // IsInteractionRunning and PushAsContinuation see it while it runs. It
                        // also lets AddInteraction place MustRun entries of the same group right
                        // at the front.
                        this.mCurrentTransitionInteraction = transition;
                        success = false;
                        try
                        {
                            if ((head.Target != null) && (head.Target.Parent != this.mActor))
                            {
                                this.mActor.LookAtManager.SetInteractionLookAt(head.Target as GameObject, Sim.LookAtInterestingnessOfTargetWhenRunningTransition, LookAtJointFilter.HeadBones);
                            }

                            // The finally block clears synchronization data, cleans up the
                            // transition with its result and clears the field, even when the run
                            // throws.
                            success = transition.RunInteractionWithoutCleanup();
                        }
                        finally
                        {
                            this.mActor.ClearSynchronizationData();
                            CleanupInteraction(transition, false, success);
                            this.mCurrentTransitionInteraction = null;
                        }

                        // If one of the transition interactions destroyed the target of the current interaction, stop
                        if ((head.Target == null) || head.Target.HasBeenDestroyed)
                        {
                            // Unlock before returning. The head stays queued, and a locked head
                            // could not be removed later without RemoveInteraction throwing.
                            this.mIsHeadInteractionLocked = false;
                            mActor.PlayRouteFailFrequency = Sim.RouteFailFrequency.AlwaysPlayRouteFail;
                            return false;
                        }

                        // If the transition interaction succeeded but canceled the head of the queue, stop.
                        if (success && (this.GetHeadInteraction() != head))
                        {
                            this.mIsHeadInteractionLocked = false;
                            mActor.PlayRouteFailFrequency = Sim.RouteFailFrequency.AlwaysPlayRouteFail;
                            return false;
                        }

                        // A suspension request after a successful transition drops the head.
                        // RemoveInteraction skips cleanup while SuspensionRequested is set on the
                        // actor.
                        if (success && mActor.HasExitReason(ExitReason.SuspensionRequested))
                        {
                            this.DeQueue(false);
                            mActor.PlayRouteFailFrequency = Sim.RouteFailFrequency.AlwaysPlayRouteFail;
                            return false;
                        }

                        if (mActor.HasExitReason(ExitReason.CancelExternal))
                        {
                            // An external cancel sends the Sim back to standing through a hidden
                            // transition pushed to the front, unless the posture opts out. The
                            // head is then failed.
                            if (!(mActor.Posture is IDoNotGoToStandingOnTransitionFailed))
                            {
                                InteractionInstance standingTransition = mActor.Posture.GetStandingTransition();
                                if (standingTransition != null)
                                {
                                    standingTransition.Hidden = true;
                                    AddNext(standingTransition);
                                }
                            }

                            head.PostureTransitionFailed(success);
                            // No need to call CleanupInteraction with the return value of PostureTransitionFailed.
                            // It will do its own cleanup and return False.
                            OnValidInteractionFailed(head);

                            mActor.PlayRouteFailFrequency = Sim.RouteFailFrequency.AlwaysPlayRouteFail;

                            return false;
                        }

                        if (!success)
                        {
                            // A failed transition can mark its target as blocked. The attempt
                            // budget is restored so that another route can be tried.
                            if (ShouldUpdateBlockTime(transition))
                            {
                                transition.Target.UpdateBlockTime();
                            }

                            numRouteAttemptsLeft = 4;
                        }
                    }

                    --numRouteAttemptsLeft;
                    --tries;
                }

                mActor.PlayRouteFailFrequency = Sim.RouteFailFrequency.AlwaysPlayRouteFail;

                // Ensure posture is correct: affects the case where you bypass
                // the transition interaction (already standing) but there are
                // other requirements.
                if (!this.mActor.Posture.Satisfies(head.PosturePreconditions, head.Target, mActor.Posture.GetRequiredCheck()))
                {
                    // The loop can end with the Sim still not fitting the head's preconditions.
                    // success is the result of the last transition run, or false if none ran.
                    head.PostureTransitionFailed(success);
                    OnValidInteractionFailed(head);
                    return false;
                }
            }

            // The head is tested again after the transitions, which may have changed the target or
            // the Sim's state.
            if (!RunTest(head))
            {
                this.OnValidInteractionFailed(head);
                return false;
            }

            if (actor != null)
            {
                head.CallCallbackOnStart(actor);
            }

            bool success2;
            mActor.ClearExitReasons();

            // Marks the head as current for GetCurrentInteraction and IsInteractionRunning while
            // it runs; DeQueue clears it.
            this.mIsHeadInteractionActive = true;
            success2 = head.RunInteractionWithoutCleanup();

            this.mActor.ClearSynchronizationData();

            // If CheckYieldingContext(false) reports failure, the method throws ResetException
            // instead of going on to dequeue and clean up.
            if (!Simulator.CheckYieldingContext(false))
            {
                throw new ResetException();
            }

            // A cancel driven by the posture also cancels the posture itself, unless that has
            // already happened.
            if (actor.HasExitReason(ExitReason.CancelledByPosture) && !mActor.Posture.HasBeenCanceled)
            {
                mActor.Posture.CancelPosture(mActor);
            }

            // Records that the only reason the head exited was the object being in use.
            if (!head.WasInUse && actor.OnlyHasExitReason(ExitReason.ObjectInUse))
            {
                head.WasInUse = true;
            }

            if (!success2 && ShouldUpdateBlockTime(head))
            {
                head.Target.UpdateBlockTime();
            }

            // Only selectable Sims report successes to the event tracker.
            if (success2 && actor.IsSelectable)
            {
                EventTracker.SendEvent(new InteractionSuccessEvent(EventTypeId.kInteractionSuccess, actor, head.Target, head.InteractionObjectPair));
            }

            // Removes the head with its real result; that result decides whether
            // CleanupInteraction calls the completion or the failure callback.
            DeQueue(success2);

            // PrioritizeInteraction sets ShouldReenque on an interruptible head it displaces. The
            // head goes back in after the new head's group, unless it was cancelled.
            if (head.ShouldReenque)
            {
                this.ConsiderReenqueing(head);
            }

            // Runs after DeQueue, so the group check inside compares this interaction with the new
            // head.
            this.PutDownCarriedObjects(head);

            // An empty queue hands the Sim over to idle behaviour.
            if (mInteractionList.Count == 0)
            {
                mActor.QueueIdleLogic();
            }

            return success2;
        }

        /// <summary>
        /// Shared failure exit for a head that could not run. Autonomous heads may mark their
        /// target as blocked. The head is then dequeued as failed, and anything it left in hand is
        /// put away.
        /// </summary>
        void OnValidInteractionFailed(InteractionInstance i)
        {
            if (i.Autonomous && ShouldUpdateBlockTime(i))
            {
                i.Target.UpdateBlockTime();
            }

            DeQueue(false);
            PutDownCarriedObjects(i);
        }

        /// <summary>
        /// Blocking applies only to a valid, uncancelled interaction whose actor exited with a
        /// reason flagged CausesBlocking.
        /// </summary>
        bool ShouldUpdateBlockTime(InteractionInstance i)
        {
            return (i.IsTargetValid() && !i.Cancelled && i.InstanceActor.HasExitReason(ExitReason.CausesBlocking));
        }

        void PutDownCarriedObjects(InteractionInstance i)
        {
            // Q: Why the queue count check? A: The transition interactions can leave the posture in a transition state
            // and also start a second interaction.  In this case, the first interaction may put down carried objects
            // inappropriately for the head interaction of the pair.  This fixes the bug where somebody paints with
            // a phsyical tool and after the phsical tool completes reduces the fun motive, the same item is immediately picked up.
            if ((this.mInteractionList.Count == 0) || (i.GroupId != this.mInteractionList[0].GroupId))
            {
                Sim sim = mActor;

                // A posture that itself carries an object is left alone.
                if (sim.Posture.Satisfies(CommodityKind.CarryingObject, null))
                {
                    return;
                }

                string message;
                // A Sim parented to another Sim must be in a carried, riding or pet-carried
                // posture; otherwise OnError throws and this method ends.
                if (sim.Parent is Sim && (!(sim.Posture is BeingCarriedPosture)) && (!sim.IsInRidingPosture) && (!(sim.Posture is BeingCarriedPetPosture)))
                {
                    message = this.mActor.Name + ": Interaction " + i.GetType().FullName + " left a Sim being carried with no posture.";
                    OnError(sim, message);
                }

                // Leftovers are looked for in the right-hand slot; a toddler is moved to its own
                // carry slot below.
                Slot propSlot = Sim.ContainmentSlots.RightHand;

                // leftover starts as the object the engine reports in the slot. Every other child
                // in the slot that still resolves to a GameObject does one of two things. If the
                // slot reported nothing, it becomes leftover and is reattached. Otherwise it sets
                // multipleObjs.
                ObjectGuid leftover = Slots.GetContainedObject(this.mActor.ObjectId, (uint)propSlot);
                bool multipleObjs = false;

                foreach (ObjectGuid id in Slots.GetChildren(this.mActor.ObjectId, propSlot))
                {
                    if (id != leftover)
                    {
                        GameObject go = GameObject.GetObject(id);

                        if (go != null)
                        {
                            if (leftover == ObjectGuid.InvalidObjectGuid)
                            {
                                leftover = id;
                                Slots.DetachFromSlot(leftover);
                                Slots.AttachToSlot(leftover, this.mActor.ObjectId, (uint)propSlot, true);
                            }
                            else
                            {
                                multipleObjs = true;
                            }

                            // When the toddler slot is a different slot, a toddler found in the
                            // hand is moved there. If it had been chosen as leftover, that choice
                            // and the multiple-object flag are both reset.
                            if (ChildUtils.ToddlerCarrySlot != propSlot)
                            {
                                Sim child = go as Sim;
                                if ((child != null) && child.SimDescription.Toddler)
                                {
                                    go.ParentToSlot(this.mActor, ChildUtils.ToddlerCarrySlot);

                                    if (leftover == id)
                                    {
                                        multipleObjs = false;
                                        leftover = ObjectGuid.InvalidObjectGuid;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A child with no GameObject behind it is destroyed by an alarm one
                            // minute later. The alarm is registered as DeleteOnReset with the
                            // actor as owner; continue skips the toddler check for it.
                            PropDestroyer destroyer = new PropDestroyer();
                            destroyer.i = i;
                            destroyer.id = id;
                            destroyer.slot = propSlot;
                            AlarmManager.Global.AddAlarm(1f, TimeUnit.Minutes, destroyer.Callback, "Prop Destroy Callback", AlarmType.DeleteOnReset, mActor);
                            continue;
                        }
                    }
                }

                // More than one object left in the hand throws through OnError once the scan is
                // finished.
                if (multipleObjs)
                {
                    OnError(this.mActor, "Interaction " + i.GetType().FullName + " left multiple objects parented to the Sim's hand.");
                }

                // When the hand is empty, a Sim held in the toddler carry slot still counts as the
                // leftover.
                if (leftover == ObjectGuid.InvalidObjectGuid)
                {
                    Sim childInSlot = this.mActor.GetContainedObject(ChildUtils.ToddlerCarrySlot) as Sim;
                    if (childInSlot != null)
                    {
                        leftover = childInSlot.ObjectId;
                    }
                }

                if (leftover != ObjectGuid.InvalidObjectGuid)
                {
                    GameObject leftOverObj = GameObject.GetObject(leftover);
                    Sim leftOverSim = leftOverObj as Sim;
                    // An id with no GameObject is hidden, detached and destroyed directly.
                    if (leftOverObj == null)
                    {
                        World.ObjectSetHiddenFlags(leftover, uint.MaxValue);
                        Slots.DetachFromSlot(leftover);
                        Simulator.DestroyObject(leftover);
                        return;
                    }

                    if (leftOverSim != null)
                    {
                        // A human child left in hand while the parent has no carrying posture is
                        // handled in one of two ways. If the child has a being-carried posture,
                        // the parent gets a CarryingChildPosture built on the child's current
                        // state machine and loops idle. Otherwise the child is reset and OnError
                        // throws.
                        if (leftOverSim.IsHuman && (sim.CarryingChildPosture == null))
                        {
                            BeingCarriedPosture bcp = leftOverSim.Posture as BeingCarriedPosture;
                            if (bcp == null)
                            {
                                leftOverSim.SetObjectToReset();
                                OnError(sim, this.mActor.Name + ": Interaction " + i.GetType().FullName  + " left a child in the Sim's hand with no being carried posture on the child!  Resetting parent and child.");
                                return;
                            }

                            CarryingChildPosture carryingPosture = new CarryingChildPosture(sim, leftOverSim, leftOverSim.Posture.CurrentStateMachine);
                            sim.Posture = carryingPosture;
                            sim.LoopIdle();
                            return;
                        }
                    }
                    else
                    {
                        // Objects other than Sims are put away only when a carry state machine
                        // exists; which put-down is used depends on what the object supports.
                        if (mActor.CarryStateMachine != null)
                        {
                            InteractionInstance pioi = null;
                            PutDownFailed pdf = new PutDownFailed();
                            pdf.i = i;
                            pdf.obj = leftOverObj;

                            // Custom carryables supply their own put-down interaction, with pdf's
                            // callback attached.
                            if (leftOverObj is ICustomCarryable)
                            {
                                ICustomCarryable cc = leftOverObj as ICustomCarryable;
                                pioi = cc.PutDownHeldObject(sim, pdf.Callback);
                            }
                            else if ((leftOverObj.ItemComp != null) && !(leftOverObj is ISpoilable) && (leftOverObj.GetOwnerLot() != null && leftOverObj.GetOwnerLot() == mActor.LotHome || mActor.LotHome == mActor.LotCurrent))
                            {
                                // Inventory put-away applies to items with an item component that
                                // are not spoilable, and that either belong to the Sim's home lot
                                // or are handled while the Sim is on its home lot. The item is
                                // first removed by force from any inventory that still lists it.
                                if (leftOverObj.ItemComp.InventoryParent != null)
                                {
                                    leftOverObj.ItemComp.InventoryParent.RemoveByForce(leftOverObj);
                                }

                                pioi = PutInInventory.Singleton.CreateInstanceWithCallbacks(leftOverObj, mActor, mActor.InheritedPriority(),
                                    false, true, null, null, pdf.Callback);
                            }
                            else if (leftOverObj is ICarryable)
                            {
                                // Any other carryable uses the generic put-down.
                                pioi = CarrySystem.PutDownHeldObject.Singleton.CreateInstanceWithCallbacks(leftOverObj, mActor, mActor.InheritedPriority(),
                                    false, true, null, null, pdf.Callback);
                            }

                            // No put-down could be built for this object, so OnError throws.
                            if (pioi == null)
                            {
                                OnError(this.mActor, this.mActor.Name + ": Interaction " + i.GetType().FullName + " left a non-carryable object in the Sim's hand with a carry state machine: " + leftOverObj);
                                return;
                            }

                            // The put-down must run, uses ESRB priority, is hidden from the player
                            // and goes to the front. pdf keeps the instance so its callback can
                            // name it if the object stays in hand.
                            pioi.MustRun = true;
                            pioi.SetPriority(new InteractionPriority(InteractionPriorityLevel.ESRB));

                            pioi.Hidden = true;
                            pdf.ii = pioi;

                            this.AddNext(pioi);
                            return;
                        }
                        else if (!(leftOverObj is CaneProp))
                        {
                            OnError(sim, this.mActor.Name + ": Interaction " + i.GetType().FullName + " left an object in the Sim's hand with no carry state machine: " + leftOverObj);
                            return;
                        }
                    }
                }
                else
                {
                    // With nothing left in hand, any carry state machine is cleared.
                    if (this.mActor.CarryStateMachine != null)
                    {
                        this.mActor.CarryStateMachine = null;
                    }
                }
            }
        }

        /// <summary>
        /// Always throws an ApplicationException carrying msg, so every call ends the calling path.
        /// </summary>
        private static void OnError(Sim actor, string msg)
        {
            throw new ApplicationException(msg);
        }

        /// <summary>
        /// Checks that the target is valid before running the interaction's own test.
        /// </summary>
        bool RunTest(InteractionInstance i)
        {
            return i.IsTargetValid() && i.Test();
        }
        #endregion

        #region Functions - Add/Remove Running Interactions
        /// <summary>Push a running interaction.</summary>
        /// <param name="ii">The interaction to push onto the running interactions stack.</param>
        public void PushRunningInteraction(InteractionInstance ii)
        {
            // RunningInteraction, IsRunning, CancelNthInteraction and OnReset all read this stack.
            this.mRunningInteractions.Push(ii);
        }

        /// <summary>Pop a running interaction (only if it's on the head of the stack).</summary>
        /// <param name="ii">The interaction to pop off the running interactions stack.</param>
        public void PopRunningInteraction(InteractionInstance ii)
        {
            // An empty stack, or a top that is not ii, leaves the stack unchanged, so one pop can
            // never remove a different interaction.
            if (this.mRunningInteractions.Count == 0)
            {
                return;
            }

            if (ii != this.RunningInteraction)
            {
                // after a Sim does a careless load, he may have pushed a running interaction twice.
                return;
            }

            this.mRunningInteractions.Pop();
        }
        #endregion

        #region Funcs - RemoveLowerPriorityInteractions

        /// <summary>
        /// Walks from the tail toward the head, comparing each entry with the nearest kept entry
        /// behind it. An entry is cancelled when it is not MustRun, is in a different group, the
        /// two are not both part of a go-here situation, and the kept entry either has higher
        /// priority or replaces it. Example: [A low, B high, C low] keeps C, keeps B against C,
        /// then cancels A against B with HigherPriorityNext.
        /// </summary>
        private void RemoveLowerPriorityInteractions()
        {
            int count = this.mInteractionList.Count;
            if (count <= 1)
            {
                return;
            }
            // Ids are collected and cancelled after the scan, so no removal shifts the indices
            // being walked.
            List<ulong> toCancel = new List<ulong>();
            InteractionInstance entry = this.mInteractionList[count - 1];
            for (int i = count - 2; i >= 0; i--)
            {
                bool cancel = false;
                InteractionInstance nextEntry = this.mInteractionList[i];
                if (!nextEntry.MustRun && entry.GroupId != nextEntry.GroupId && (!entry.PartOfGoHereSituation || !nextEntry.PartOfGoHereSituation))
                {
                    if (entry.GetPriority().CompareTo(nextEntry.GetPriority()) > 0)
                    {
                        cancel = true;
                    }
                    else if (entry.ShouldReplace(nextEntry))
                    {
                        cancel = true;
                    }
                }
                if (cancel)
                {
                    toCancel.Add(nextEntry.Id);
                }
                else
                {
                    entry = nextEntry;
                }
            }
            foreach (ulong id in toCancel)
            {
                this.CancelInteraction(id, ExitReason.HigherPriorityNext);
            }
        }
        #endregion

        #region Funcs - Add
        /// <summary>
        /// ForceNext false, or an empty queue, appends. While a transition of the entry's group is
        /// running, the entry goes after the leading run of that group's MustRun entries. In the
        /// remaining case the locked head and leading MustRun entries decide the slot.
        /// </summary>
        bool AddInteraction(InteractionInstance entry, bool ForceNext)
        {
            if (!ForceNext || (this.mInteractionList.Count == 0))
            {
                return InsertInteraction(entry, this.mInteractionList.Count);
            }
            else if ((mCurrentTransitionInteraction != null) && (mCurrentTransitionInteraction.GroupId == entry.GroupId))
            {
                int index = 0;
                for (; index < this.mInteractionList.Count; ++index)
                {
                    InteractionInstance item = this.mInteractionList[index];
                    if (item.GroupId != entry.GroupId || !item.MustRun)
                    {
                        break;
                    }
                }
                return InsertInteraction(entry, index);
            }
            else
            {
                int index = 0;
                if (this.mIsHeadInteractionLocked)
                {
                    // A locked head stays first, so forced entries go behind it.
                    index = 1;
                }

                // A MustRun entry in the head's group joins the end of that group's leading
                // MustRun run.
                bool sameGroupId = (this.mInteractionList[0].GroupId == entry.GroupId);
                if (sameGroupId && entry.MustRun)
                {
                    for (; index < this.mInteractionList.Count; ++index)
                    {
                        InteractionInstance item = this.mInteractionList[index];
                        if (item.GroupId != entry.GroupId || !item.MustRun)
                        {
                            break;
                        }
                    }
                    return InsertInteraction(entry, index);
                }

                // Other entries skip leading MustRun entries. An entry of the head's group is
                // refused when a MustRun entry of another group is in front of it. Example: locked
                // [H g1, M g2 MustRun, X g3] with a g3 entry starts at 1, skips M and inserts at
                // 2.
                while ((index < this.mInteractionList.Count) && this.mInteractionList[index].MustRun)
                {
                    if (sameGroupId && (this.mInteractionList[index].GroupId != entry.GroupId))
                    {
                        return false;
                    }
                    ++index;
                }
                return InsertInteraction(entry, index);
            }
        }

        bool InsertInteraction(InteractionInstance entry, int index)
        {
			// Autonomous choices for selectable Sims are reported by group id before any other
			// check, so the event fires even when the insert then fails.
			if (entry.Autonomous && entry.InstanceActor.IsSelectable)
			{
				EventTracker.SendEvent(new GuidEvent<ulong>(EventTypeId.kSelectableSimAutonomousActionInsertedIntoQueue, null, entry.GroupId));
			}

            // Guard against a queue lockup caused by too many queued interactions.
            if (this.mInteractionList.Count >= InteractionQueue.kAbsoluteMaximumInteractionQueueEntries)
            {
                // Reaching the 200-entry cap resets the actor and throws instead of inserting.
                this.mActor.SetObjectToReset();
                throw new ApplicationException("Too many interaction queue entries (" + this.mInteractionList.Count + ") and trying to insert " + entry);
            }

            this.mActor.Autonomy.AssignTraitDeterminingLastDecision(entry.InteractionObjectPair);

            if (entry == null)
            {
                return false;
            }    

            // An entry that fails its test is not queued, and its failure callback runs at once.
            if (!entry.Test())
            {
                entry.CallCallbackOnFailure(entry.InstanceActor);
                return false;
            }

            this.mInteractionList.Insert(index, entry);
            // The sweep runs after the insert and may cancel the new entry itself if a later entry
            // outranks it; the method still returns true in that case.
            entry.OnAddedToQueue();

            this.RemoveLowerPriorityInteractions();
            // Each queued entry keeps a callback so that a later change to its priority re-runs
            // the sweep.
            entry.InteractionPriorityChangedCallback = new InteractionInstance.InteractionPriorityChanged(this.RemoveLowerPriorityInteractions);

            if (this.mQueueChanged != null)
            {
                this.mQueueChanged();
            }

            return true;
        }

        public void RemoveGoHomeInteractions(bool forceRemoveAll)
        {
            // Works on a copy, from tail to head, because RemoveInteractionByRef changes the list.
            // Without forceRemoveAll only player-cancellable go-home entries that are not MustRun
            // go. A locked head is not removed; it gets CanceledByScript instead.
            List<InteractionInstance> clone = new List<InteractionInstance>(mInteractionList);
            for (int i = clone.Count - 1; i >= 0; i--)
            {
                InteractionInstance interaction = clone[i];
                if (forceRemoveAll || (!interaction.MustRun && interaction.CancellableByPlayer))
                {
                    if ((interaction is GoHome) || (interaction is Sim.GoToVirtualHome))
                    {
                        this.RemoveInteractionByRef(interaction);
                    }
                }
            }
        }

        /// <summary>Add a interaction to the end of the queue.</summary>
        /// <param name="entry">The interaction.</param>
        /// <returns></returns>
        public bool Add(InteractionInstance entry)
        {
            return this.AddInteraction(entry, false);
        }

        /// <summary>Add a interaction to the start of the queue.</summary>
        /// <param name="entry">The interaction.</param>
        /// <returns></returns>
        public bool AddNext(InteractionInstance entry)
        {
            return this.AddInteraction(entry, true);
        }
        #endregion

        #region Funcs - DoesQueueContainDuplicateInteraction
        /// <summary>
        /// A duplicate is an entry with the same actor, the same target and the same definition
        /// type; instance identity and priority are not compared.
        /// </summary>
        private bool DoesQueueContainDuplicateInteraction(InteractionInstance instance)
        {
            Type newType = instance.InteractionDefinition.GetType();

            foreach (InteractionInstance item in this.mInteractionList)
            {
                if ((item.InstanceActor == instance.InstanceActor) && (item.Target == instance.Target) && (item.InteractionDefinition.GetType() == newType))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Funcs - IsPossibleToAddInteraction
        /// <summary>
        /// With two or more entries, the candidate's priority CompareTo against the entry at index
        /// 1 must return exactly 1. A queue of zero or one entry always accepts.
        /// </summary>
        private bool IsPossibleToAddInteraction(InteractionInstance instance)
        {
            if (this.mInteractionList.Count > 1)
            {
                if (instance.GetPriority().CompareTo(mInteractionList[1].GetPriority()) != 1)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Funcs - AddAfterCheckingForDuplicates
        /// <summary>Adds the interactions to the queue after check for duplicates.</summary>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        public bool AddAfterCheckingForDuplicates(InteractionInstance instance)
        {
            // A duplicate is rejected before Add, so neither its test nor the queue-insert event
            // runs.
            return ((!this.DoesQueueContainDuplicateInteraction(instance)) && (this.Add(instance)));
        }
        #endregion

        #region Funcs - AddNextIfPossible
        /// <summary>Add the interation to the queue if there's enough priority for it.</summary>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        public bool AddNextIfPossible(InteractionInstance instance)
        {
            return this.IsPossibleToAddInteraction(instance) && this.AddInteraction(instance, true);
        }
        #endregion

        #region Funcs - AddNextIfPossibleAfterCheckingForDuplicates
        /// <summary>Adds interations after checking it doesn't have higher priority than others and it doesn't already exist in the queue.</summary>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        public bool AddNextIfPossibleAfterCheckingForDuplicates(InteractionInstance instance)
        {
            // Priority, then duplicates, then the forced-front insert; any failing step stops the
            // rest.
            return ((this.IsPossibleToAddInteraction(instance)) && (!this.DoesQueueContainDuplicateInteraction(instance)) && (this.AddInteraction(instance, true)));
        }
        #endregion

        #region Funcs - AddNextOrder
        /// <summary>The order function signature.</summary>
        /// <param name="instanceA">The instance a.</param>
        /// <param name="instanceB">The instance b.</param>
        /// <returns></returns>
        public delegate bool ShouldPrecede(InteractionInstance instanceA, InteractionInstance instanceB);

        /// <summary>Add the interation in the order defined by the order function.</summary>
        /// <param name="entry">The entry.</param>
        /// <param name="orderFn">The order function.</param>
        /// <returns></returns>
        public bool AddNext(InteractionInstance entry, ShouldPrecede orderFn)
        {
            // Skips a locked head and any MustRun entries of the head's group. Then it inserts
            // before the first entry for which orderFn(entry, item) returns true; with no such
            // entry the new one goes last. Example: unlocked [A, B, C], none MustRun, with orderFn
            // true first at B, inserts at 1.
            int index = 0;
            if (this.mIsHeadInteractionLocked)
            {
                index = 1;
            }

            if (this.mInteractionList.Count > 0)
            {
                ulong groupId = this.mInteractionList[0].GroupId;

                for (; index < this.mInteractionList.Count; ++index)
                {
                    InteractionInstance item = this.mInteractionList[index];
                    if (item.MustRun && item.GroupId == groupId) continue;
                    if (orderFn(entry, item)) break;
                }
            }

            return InsertInteraction(entry, index);
        }
        #endregion

        #region Funcs - ReplaceInteraction
        public bool ReplaceInteraction(InteractionInstance entry, int index)
        {
            // Cancels the entry at index as user-cancelled, then tests the replacement and inserts
            // it at that same index.
            CancelNthInteraction(index);
            return InsertInteraction(entry, index);
        }
        #endregion

        #region Funcs - TryPushAsContinuation
        /// <summary>
        /// Try to push the interaction or attach as a continuation of the current one.
        /// </summary>
        /// <param name="trigger">The current interaction.</param>
        /// <param name="continuation">The interaction instance to add.</param>
        public bool TryPushAsContinuation(InteractionInstance trigger, InteractionInstance continuation)
        {
            // Returns AddNext's result after the instance has been marked as a continuation of
            // trigger.
            return this.PushAsContinuation(trigger, continuation, true, false);
        }

        /// <summary>
        /// Try to push the interaction or attach as a continuation of the current one.
        /// </summary>
        /// <param name="trigger">The current interaction.</param>
        /// <param name="continuationDefinition">The interaction to add as a continuation</param>
        /// <returns>True if able to add as a continuation, otherwise false.</returns>
        public bool TryPushAsContinuation(InteractionInstance trigger, InteractionDefinition continuationDefinition)
        {
            // Reports whether the created instance actually ended up in the queue. A null
            // instance, a failed test or cancellation by the sweep all give false.
            InteractionInstance ii = this.PushAsContinuation(trigger, continuationDefinition, trigger.Target, true, false);
            return this.HasInteraction(ii);
        }

        /// <summary>
        /// Try to push the interaction or attach as a continuation of the current one.
        /// </summary>
        /// <param name="trigger">The current interaction.</param>
        /// <param name="continuationDefinition">The interaction to add as a continuation</param>
        /// <param name="target">The target of the new interaction</param>
        /// <returns>True if able to add as a continuation, otherwise false.</returns>
        public bool TryPushAsContinuation(InteractionInstance trigger, InteractionDefinition continuationDefinition, IGameObject target)
        {
            InteractionInstance ii = this.PushAsContinuation(trigger, continuationDefinition, target, true, false);
            return this.HasInteraction(ii);
        }
        #endregion

        #region Funcs - PushAsContinuation
        /// <summary>
        /// Attempt to add the interaction as a continuation, otherwise push it.
        /// </summary>
        /// <param name="instance">The instance to add.</param>
        /// <param name="mustRun">True if it must run, otherwise false.</param>
        public bool PushAsContinuation(InteractionInstance instance, bool mustRun)
        {
            // No triggering interaction is passed, so SetAsContinuation links the instance only to
            // the running transition or the locked head.
            return this.PushAsContinuation(null, instance, mustRun, true);
        }

        /// <summary>
        /// Attempt to add the interaction as a continuation, otherwise push it.
        /// </summary>
        /// <param name="interactionDefinition">The interaction definition.</param>
        /// <param name="target">The target object.</param>
        /// <param name="bCancellableByPlayer">True if cancellable by player else false.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="mustRun">True if it must run, otherwise false.</param>
        /// <returns>True if able to execute, otherwise false.</returns>
        public InteractionInstance PushAsContinuation(InteractionDefinition interactionDefinition, IGameObject target, bool bCancellableByPlayer, InteractionPriority priority, bool mustRun)
        {
            return this.PushAsContinuation(interactionDefinition, target, bCancellableByPlayer, priority, mustRun, true);
        }

        /// <summary>
        /// Attempt to add the interaction as a continuation, otherwise push it.
        /// </summary>
        /// <param name="interactionDefinition">The interaction definition.</param>
        /// <param name="target">The target object.</param>
        /// <param name="bCancellableByPlayer">True if cancellable by player else false.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="mustRun">True if it must run, otherwise false.</param>
        /// <returns>True if able to execute, otherwise false.</returns>
        public InteractionInstance PushAsContinuation(InteractionDefinition interactionDefinition, IGameObject target, bool bCancellableByPlayer, InteractionPriority priority, bool mustRun,
            bool assertOnFail)
        {
            // Autonomy comes from the current head. Only with an empty queue does the priority
            // level decide, where Autonomous or lower counts as autonomous.
            InteractionInstance ii = this.GetHeadInteraction();
            bool bAutonomous = ((int)priority.Level <= (int)InteractionPriorityLevel.Autonomous);
            if (ii != null)
            {
                bAutonomous = ii.Autonomous;
            }

            // Every instance built here is flagged as a continuation. Autonomous ones also
            // autosolve immediately, and ones not cancellable by the player get Uncancellable.
            InteractionFlags flags = InteractionFlags.Continuation;
            if (bAutonomous)
            {
                flags |= InteractionFlags.Autosolve | InteractionFlags.AutoSolveImmediately;
            }

            if (!bCancellableByPlayer)
            {
                flags |= InteractionFlags.Uncancellable;
            }

            InteractionInstanceParameters param = new InteractionInstanceParameters(new InteractionObjectPair(interactionDefinition, target), this.mActor, priority, 0, flags);
            InteractionInstance i = interactionDefinition.CreateInstanceFromParameters(ref param);
            if (i != null)
            {
                // The instance is returned even if AddNext refused it; callers that need to know
                // check the queue afterwards.
                this.PushAsContinuation(null, i, mustRun, assertOnFail);
                return i;
            }

            return null;
        }

        /// <summary>
        /// Attempt to add the interaction as a continuation, otherwise push it.
        /// </summary>
        /// <param name="triggeringInteraction">The triggering interaction or null to use the head interaction.</param>
        /// <param name="instance">The instance to add.</param>
        /// <param name="mustRun">True if it must run, otherwise false.</param>
        public bool PushAsContinuation(InteractionInstance triggeringInteraction, InteractionInstance instance, bool mustRun, bool assertOnFail)
        {
            // The continuation is tied to the running transition, or to the locked head when no
            // transition runs; with neither, transInstance is null.
            InteractionInstance transInstance = this.mCurrentTransitionInteraction;
            if ((transInstance == null) && this.mIsHeadInteractionLocked)
            {
                transInstance = this.GetHeadInteraction();
            }

            instance.SetAsContinuation(triggeringInteraction, transInstance, mustRun, assertOnFail);
            // AddNext puts it at the front, behind a locked head or within the running
            // transition's group.
            return this.AddNext(instance);
        }

        /// <summary>
        /// Attempt to add the interaction as a continuation, otherwise push it.
        /// </summary>
        /// <param name="interactionDefinition">The interaction definition.</param>
        /// <param name="target">The target object.</param>
        /// <param name="mustRun">True if it must run, otherwise false.</param>
        public InteractionInstance PushAsContinuation(InteractionDefinition interactionDefinition, IGameObject target, bool mustRun)
        {
            // Player-cancellable, at the actor's inherited priority.
            return this.PushAsContinuation(interactionDefinition, target, true, this.mActor.InheritedPriority(), mustRun, true);
        }

        /// <summary>
        /// Attempt to add the interaction as a continuation, otherwise push it.
        /// </summary>
        /// <param name="triggeringInteraction">The interaction which triggered this continuation interaction.</param>
        /// <param name="interactionDefinition">The interaction definition.</param>
        /// <param name="target">The target object.</param>
        /// <param name="mustRun">True if it must run, otherwise false.</param>
        public InteractionInstance PushAsContinuation(InteractionInstance triggeringInteraction, InteractionDefinition interactionDefinition, IGameObject target, bool mustRun,
            bool assertOnFail)
        {
            // InteractionUtil builds the instance from the trigger, definition and target before
            // it is pushed.
            InteractionInstance i = InteractionUtil.CreateInstance(triggeringInteraction, interactionDefinition, target, this.mActor);
            this.PushAsContinuation(triggeringInteraction, i, mustRun, assertOnFail);
            return i;
        }

        #endregion

        #region Funcs - GetFirstFreeIndexAfter
        /// <summary>Get the first free index after the interaction.</summary>
        /// <param name="instance">The interaction.</param>
        /// <returns></returns>
        private int GetFirstFreeIndexAfter(InteractionInstance instance)
        {
            // Returns the index just past instance and any following entries of its group that are
            // not MustRun. Null gives 0, and an instance not in the list gives Count. Example: [H
            // g1, X g1, Y g2] after H gives 2.
            if (instance == null)
            {
                return 0;
            }

            ulong groupId = instance.GroupId;
            int insertIndex = 0;
            bool bPastInstance = false;

            foreach (InteractionInstance item in this.mInteractionList)
            {
                if (!bPastInstance)
                {
                    if (item == instance)
                    {
                        bPastInstance = true;
                    }
                }
                else if (item.MustRun || (item.GroupId != groupId))
                {
                    break;
                }

                ++insertIndex;
            }
            return insertIndex;
        }
        #endregion

        #region Funcs - GetInsertionPointAfter
        /// <summary>Gets the insertion point after the interaction.</summary>
        /// <param name="instance">The interaction.</param>
        /// <returns></returns>
        private int GetInsertionPointAfter(InteractionInstance instance)
        {
            // Then moves past the last Prioritized entry at or after that index, so newer
            // prioritized entries queue behind older ones. Example: starting at 1 in [H, P1
            // prioritized, Q, P2 prioritized] gives 4.
            int insertIndex = this.GetFirstFreeIndexAfter(instance);
            for (int i = insertIndex; i < this.mInteractionList.Count; ++i)
            {
                if (this.mInteractionList[i].Prioritized)
                {
                    insertIndex = i + 1;
                }
            }

            return insertIndex;
        }
        #endregion

        #region Funcs - ConsiderReenqueing
        /// <summary>
        /// Compared with the actor's Fun motive value in ConsiderReenqueing.
        /// </summary>
        [Tunable, TunableComment("Float: If the Sim is in an interaction using fun exit and their fun is >= to this value, they will not return to this interaction if interrupted")]
        private static float kFunInteractionReturnThreshold = 99f;

        /// <summary>Consider reqeneqing the interaction at the start of the queue after running important interactions.</summary>
        /// <param name="instance">The instance.</param>
        private void ConsiderReenqueing(InteractionInstance instance)
        {
            // Cancelled interactions are never re-enqueued, and neither are fun-exit interactions
            // once fun is at or above the threshold.
            if (instance.Cancelled)
            {
                return;
            }

            Tradeoff tradeoff = instance.InteractionObjectPair.Tradeoff;
            if ((tradeoff != null) && (tradeoff.FunExit) && (this.mActor.Motives.GetValue(CommodityKind.Fun) >= InteractionQueue.kFunInteractionReturnThreshold))
            {
                return;
            }
            // The index is 0 only when there is no head. Otherwise the instance is resumed and
            // inserted after the head's group and behind any prioritized entries.
            int insertIndex = this.GetInsertionPointAfter(this.GetHeadInteraction());
            if (insertIndex == 0)
            {
                return;
            }
            instance.Resume();
            this.InsertInteraction(instance, insertIndex);
        }
        #endregion

        #region Funcs - PrioritizeInteraction
        /// <summary>
        /// Compared with the minutes left in the head's timed stage in PrioritizeInteraction.
        /// </summary>
        [Tunable, TunableComment("Float: If the number of minutes remaining in the interaction is <= to this, the Sim will not exit to autosolve.")]
        private static float kMaxMinutesRemainingNotToAutosolve = 10;

        /// <summary>Moves the interaction to the front of the queue so should be the next one run.</summary>
        /// <param name="instance">The interaction.</param>
        /// <returns></returns>
        public bool PrioritizeInteraction(InteractionInstance instance)
        {
            // The reference point is the queue head while a transition runs. Otherwise it is the
            // head only once that head is active; with neither, the entry is placed relative to
            // null, from index 0.
            InteractionInstance head = null;
            if (this.TransitionInteraction != null)
            {
                head = this.GetHeadInteraction();
            }
            else
            {
                head = this.GetCurrentInteraction();
            }

            if (head == instance)
            {
                return true;
            }

            if (head != null)
            {
                // A timed stage close to its end refuses the reorder. Example: a 60-minute stage
                // that is 0.9 complete has 60 - 54 = 6 minutes left, which is within 10, so the
                // method returns false.
                TimedStage timedStage = head.ActiveStage as TimedStage;
                if (timedStage != null)
                {
                    float duration = head.ActiveStage.PortionComplete(this.mActor.CurrentInteraction);
                    float stageDuration = head.ActiveStage.TotalTime();
                    if (duration > 0 && stageDuration > 0)
                    {
                        float minutesRemaining = stageDuration - duration * stageDuration;
                        if (minutesRemaining <= kMaxMinutesRemainingNotToAutosolve)
                        {
                            return false;
                        }
                    }
                }
            }

            // Only entries already in the queue can be prioritized.
            if (!this.mInteractionList.Remove(instance))
            {
                return false;
            }

            int insertIndex = this.GetInsertionPointAfter(head);
            this.mInteractionList.Insert(insertIndex, instance);
            // The head is asked to exit. An interruptible one is flagged, so ProcessOneInteraction
            // re-enqueues it after the prioritized entry.
            if (head != null)
            {
                this.mActor.AddExitReason(ExitReason.InterruptionRequested);
                Tradeoff tradeoff = head.InteractionObjectPair.Tradeoff;
                if ((tradeoff != null) && (tradeoff.Interruptible))
                {
                    head.ShouldReenque = true;
                }
            }
            // Flagged so that later prioritized entries are placed behind this one.
            instance.Prioritized = true;
            if (this.mQueueChanged != null)
            {
                this.mQueueChanged();
            }

            return true;
        }
        #endregion

        #region Funcs - CanPlayerQueue

        /// <summary>
        /// Also sets the initial capacity of both collections, read when each queue is constructed.
        /// </summary>
        [Tunable, TunableComment("Range:  1-10  Description:  Number of visible interactions the player can enqueue.")]
        public static int kUserMaxLength = 8;

        [Tunable]
        public static bool kApplyLocalToddlerCareRulesToUserDirectedActions = false;

        public static bool sDebugShowInteractions = false;

        /// <summary>Return true if the player can queue anymore interactions.</summary>
        /// <returns></returns>
        public bool CanPlayerQueue()
        {
            // Counts visible groups rather than raw entries, so hidden steps and multi-entry
            // groups do not use up the player's limit.
            return this.GetNumVisibleInteractions() < InteractionQueue.kUserMaxLength;
        }
        #endregion

        #region Funcs - GetNumVisibleInteractions
        /// <summary> Returns the number of visible interactions in the actor's queue </summary> 
        public int GetNumVisibleInteractions()
        {
            InteractionInstance headInstance;
            return GetNumAndHeadVisibleInteraction(out headInstance);
        }

        public int GetNumAndHeadVisibleInteraction(out InteractionInstance headInstance)
        {
            headInstance = null;

            // Counts one per run of consecutive entries sharing a group id, skipping hidden ones.
            // A hidden entry still updates lastAdd. Example: groups [5 hidden, 5, 7] count 1, and
            // headInstance is the group-7 entry.
            int count = 0;
            ulong lastAdd = ulong.MaxValue;
            foreach (InteractionInstance i in this.mInteractionList)
            {
                if ((i.GroupId != lastAdd) && (!i.Hidden))
                {
                    if (headInstance == null)
                    {
                        headInstance = i;
                    }
                    count++;
                }
                lastAdd = i.GroupId;
            }
            return count;
        }
        #endregion

        #region Funcs - InsertInteractionsToHandleBabiesAndToddler

        void InsertInteractionsToHandleBabiesAndToddlers()
        {
            // A Sim in a daycare transport situation gets no childcare steps.
            DaycareTransportSituation actorDaycareSituation = DaycareSituation.GetDaycareSituationForSim(mActor) as DaycareTransportSituation;
            if (actorDaycareSituation != null)
            {
                return;
            }

            // If we're in the middle of a transition, ignore this, it'll be called again after the transition is done.
            if (this.mBabyOrToddlerTransitionTargetInteraction != null)
            {
                return;
            }

            Sim actor = mActor;
            InteractionInstance head = this.mInteractionList[0];
            Lot targetLot = head.GetTargetLot();
            LotLocation targetLoc = LotLocation.Invalid;
            World.GetLotLocation(head.GetTargetPosition(), ref targetLoc);

            int targetRoom = targetLoc.mRoom;
            int targetLevel = targetLoc.mLevel;

            // Heads aimed at the Sim itself, its posture container or an item in its own inventory
            // need no childcare step.
            if (head.Target == actor)
            {
                return;
            }

            if (head.Target == actor.Posture.Container)
            {
                return;
            }

            ItemComponent component = head.Target.ItemComp;
            if ((component != null) && (component.InventoryParent != null) && (component.InventoryParent.Owner == actor))
            {
                return;
            }

            // The same-lot rules decide first; true means they handled the head, possibly by
            // inserting a step.
            if (TryLocalToddlerCareRules(actor, head, targetLot, targetLevel, targetRoom))
            {
                return;
            }

            // Go-here-with needs no childcare handling, and neither does any teleport except the
            // teleporter kind.
            if (head is Terrain.GoHereWith)
            {
                return;
            }

            if (head is Terrain.TeleportMeHere)
            {
                if (!(head is Terrain.TeleporterTeleportMe))
                {
                    return;
                }
            }

            PreconditionOptions poTransition = head.PosturePreconditions;
            // isTransitionForMark is true when the head's posture preconditions include
            // CarryingChild.
            bool isTransitionForMark = (poTransition != null) && (poTransition.ContainsPosture(CommodityKind.CarryingChild));

            Lot actorLot = actor.LotHome;
            // The Sim counts as home when its current lot is its home lot. On lots with virtual
            // residential slots it must also be outside a public residential room.
            bool isActorAtHome = (actorLot == actor.LotCurrent);
            if (isActorAtHome && (actorLot != null) && (actorLot.HasVirtualResidentialSlots))
            {
                isActorAtHome = !actor.IsInPublicResidentialRoom;
            }

            CarryingChildPosture ccp = mActor.CarryingChildPosture;
            // The Sim is away from home, carrying a child of its own household, and the head is
            // not itself a carry step.
            if ((ccp != null) && (ccp.Child.Household == actor.Household) && !isActorAtHome && !isTransitionForMark)
            {
                if (ShouldTakeBabyOrToddlerWithUsTo(head))
                {
                    // If we're already near the target, don't do anything.
                    float distSqr = (mActor.Position - head.GetTargetPosition()).LengthSqr();
                    float distMin = .99f;
                    float distMax = 9.01f;
                    // The bounds are squared distances, so the Sim is left alone when it is
                    // between about 1 and about 3 away from the target; outside that ring it plans
                    // a route to a point 1 to 3 from the target.
                    if (distSqr < distMin || distSqr > distMax)
                    {
                        Route r = actor.CreateRoute();
                        int[] rms = new int[] { head.Target.RoomId };
                        r.PlanToPointRadialRange(head.GetTargetPosition(), 1f, 3f, RouteDistancePreference.NoPreference,
                            RouteOrientationPreference.NoPreference, targetLot.LotId, rms);
                        if (r.PlanResult.Succeeded())
                        {
                            float removeDist = (r.GetDestPoint() - mActor.Position).LengthSqr();
                            // A destination closer than 0.05 (0.0025 squared) counts as already
                            // reached, and no go-here is inserted.
                            if (removeDist >= 0.05f * 0.05f)
                            {
                                Terrain.GoHere takeWithThenGoHere = Terrain.GoHere.OtherLotWithCarriedChildSingleton.CreateInstance(
                                    Terrain.Singleton, mActor, head.GetPriority(), head.Autonomous, true) as Terrain.GoHere;
                                takeWithThenGoHere.SetDestination(r.PlanResult.mDestination, false);
                                InsertBabyOrToddlerTransition(takeWithThenGoHere);
                            }
                        }
                    }
                    return;
                }
                else if ((targetLot != actorLot) || ((actorLot.HasVirtualResidentialSlots) && (mActor.IsInPublicResidentialRoom) && (!targetLot.IsRoomPublic(targetRoom))))
                {
                    // Take the carried child home first.
                    InsertTakeBabyOrToddlerHome(actor, head);
                    return;
                }
            }
            // Autonomous heads, or all heads when player Sims are treated like NPCs, may pick up a
            // household baby or toddler to bring along. This applies to teens and older with a
            // home lot whose inherited priority is below DrivenAndPunishedPriorityNPCBehavior.
            if (head.Autonomous || CaregiverRoutingMonitor.TreatPlayerSimsLikeNPCs)
            {
                if ((actor.SimDescription.TeenOrAbove) &&
                    (actor.Household != null) && (actor.Household.LotHome != null) && ((int)(actor.InheritedPriority().Level) < (int)InteractionPriorityLevel.DrivenAndPunishedPriorityNPCBehavior))
                {
                    bool bBabies = false;
                    bool bToddlers = false;

                    // Residential targets, or no target lot, admit toddlers only. Other venues use
                    // their meta-autonomy tuning, and a venue with no tuning admits neither.
                    if ((targetLot == null) || targetLot.IsResidentialLot)
                    {
                        bToddlers = true;
                    }
                    else
                    {
                        MetaAutonomyTuning metaTuning = MetaAutonomyManager.GetTuning(head.GetTargetLot().GetMetaAutonomyVenueType());
                        if (metaTuning != null)
                        {
                            bBabies = metaTuning.BabiesCanVisit;
                            bToddlers = metaTuning.ToddlersCanVisit;
                        }
                    }

                    if (bBabies || bToddlers)
                    {
                        // The first household baby or toddler on the actor's lot decides the
                        // outcome. Enough caregivers staying, already carrying a household child,
                        // or being at home without a carry step each stop the search; otherwise
                        // that child is picked up.
                        foreach (Sim child in actor.Household.Sims)
                        {
                            // Babies at home stay there.
                            if ((child.SimDescription.Baby) && (child.LotCurrent == child.LotHome))
                            {
                                continue;
                            }

                            // Filter that we still should be caring for, decide what to do.
                            if ((child.SimDescription.Baby) && (!bBabies))
                            {
                                continue;
                            }

                            if ((child.SimDescription.Toddler) && (!bToddlers))
                            {
                                continue;
                            }

                            if ((child.SimDescription.ToddlerOrBelow) && (child.LotCurrent == actor.LotCurrent))
                            {
                                if (CaregiverRoutingMonitor.EnoughCaregiversRemain(actor.Household, actor.LotCurrent, false))
                                {
                                    break;
                                }
                                else if ((ccp != null) && (ccp.Child.Household == actor.Household))
                                {
                                    break;
                                }
                                else if (!isTransitionForMark && isActorAtHome)
                                {
                                    break;
                                }
                                else
                                {
                                    // pick up the child so we can take them with us
                                    bool bTeleport = child.LotCurrent.IsActive || (child.Posture.Container != child);
                                    // bTeleport is true on the active lot or when the child is not
                                    // its own posture container. It is passed as
                                    // cancelTargetInteractionOnFailure, so a failed pick-up then
                                    // removes the head.
                                    InsertPickUpBabyOrToddler(actor, child, bTeleport);
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // A child from another household is put down before the head.
            if ((ccp != null) && (ccp.Child.Household != actor.Household))
            {
                InsertPutDownBabyOrToddler(actor);
            }
            else
            {
                DaycareSituation daycareSituation;
                if (ccp != null)
                {
                    // A child whose daycare situation belongs to a lot other than the head's
                    // target lot is put down first.
                    daycareSituation = DaycareSituation.GetDaycareSituationForChild(ccp.Child);
                    if ((daycareSituation != null) && (daycareSituation.Lot != head.GetTargetLot()))
                    {
                        this.InsertPutDownBabyOrToddler(actor);
                        return;
                    }
                }

                // place babies at home
                if ((head.Autonomous || CaregiverRoutingMonitor.TreatPlayerSimsLikeNPCs) && (ccp != null) && (ccp.Child.SimDescription.Baby))
                {
                    // During autonomy, a Sim at home carrying a baby toward another lot puts the
                    // baby down.
                    if (isActorAtHome && (targetLot != actor.LotCurrent))
                    {
                        // Only put babies down during autonomy
                        InsertPutDownBabyOrToddler(actor);
                        return;
                    }
                }

                // With no step inserted, every baby and toddler of the household goes under
                // caregiver routing monitoring.
                if ((actor.Household != null) && (actor.Household.LotHome != null))
                {
                    foreach (Sim sim in actor.Household.Sims)
                    {
                        if (sim.SimDescription.ToddlerOrBelow)
                        {
                            CaregiverRoutingMonitor.StartMonitoring(sim);
                        }
                    }
                }
            }
        }

        bool TryLocalToddlerCareRules(Sim actor, InteractionInstance pendingInteraction, Lot destLot, int destLevel, int destRoom)
        {
            // True means these rules own the head and the caller stops; false hands the head to
            // the off-lot rules. A continuation is claimed only when it stays on the current lot.
            if (pendingInteraction.PushedAsContinuation)
            {
                return (destLot == actor.LotCurrent);
            }

            if (destLot != actor.LotCurrent)
            {
                return false;
            }

            // Children and younger, and player-directed heads unless the tunable says otherwise,
            // are claimed without any childcare step.
            if (actor.SimDescription.ChildOrBelow)
            {
                return true;
            }

            if (!kApplyLocalToddlerCareRulesToUserDirectedActions && !pendingInteraction.Autonomous)
            {
                return true;
            }

            // Any empty crib on the lot means babies need not be carried along.
            bool hasEmptyCrib = false;
            foreach (ICrib crib in Queries.GetObjects<ICrib>(actor.LotCurrent))
            {
                if (crib.IsEmpty())
                {
                    hasEmptyCrib = true;
                    break;
                }
            }

            if (hasEmptyCrib && (actor.CarryingChildPosture != null) && (actor.CarryingChildPosture.Child.SimDescription.Baby))
            {
                return true;
            }

            // A candidate must be a baby or toddler of the household, idle, and not in daycare
            // transport or a baby basket. It must be standing or held by the actor, and not a baby
            // when a crib is free. If the actor carries a child, it must be that child.
            foreach (Sim other in actor.LotCurrent.GetSims())
            {
                if (!other.SimDescription.ToddlerOrBelow)
                {
                    continue;
                }

                if (other.Household != actor.Household)
                {
                    continue;
                }

                if (other.CurrentInteraction != null)
                {
                    continue;
                }

                DaycareTransportSituation daycareSituation = DaycareSituation.GetDaycareSituationForChild(other)
                    as DaycareTransportSituation;
                if (daycareSituation != null)
                {
                    continue;
                }

                if (other.Parent is BabyBasket)
                {
                    continue;
                }

                if ((other.Posture != other.Standing) && (other.Posture.Container as Sim != actor))
                {
                    continue;
                }

                if ((hasEmptyCrib) && (other.SimDescription.Baby))
                {
                    continue;
                }

                if ((actor.CarryingChildPosture != null) && (actor.CarryingChildPosture.Child != other))
                {
                    continue;
                }

                // Indoor children in another room on the destination level are skipped.
                if ((other.RoomId != actor.RoomId) && (!other.IsOutside) && (other.Level == destLevel))
                {
                    continue;
                }

                float distanceToInteractionSqrd = (pendingInteraction.GetTargetPosition() - other.Position).LengthSqr();
                // Children already within kMaxRadius of the target, on its level, and either in
                // its room or indoors, need nothing.
                if ((distanceToInteractionSqrd < CaregiverRoutingMonitor.kMaxRadius * CaregiverRoutingMonitor.kMaxRadius) && (destLevel == other.Level) &&
                    ((destRoom == other.RoomId) || (!other.IsOutside)))
                {
                    continue;
                }

                // A head that itself needs the child the actor is already holding is claimed with
                // no new step.
                if (pendingInteraction.PosturePreconditions != null && pendingInteraction.PosturePreconditions.ContainsPosture(CommodityKind.CarryingChild)
                    && (actor.Posture.Container == other))
                {
                    return true;
                }

                // Another caregiver near the child lets the actor leave it.
                if (AnotherCaregiverIsAround(actor, other))
                {
                    continue;
                }

                // Carrying this child: the actor routes to a point between 1 and kMaxRadius - 1
                // from the target, in the destination room, and a go-here with the child is
                // inserted. A failed route, or a destination on another level, moves on to the
                // next child.
                if (actor.Posture.Container == other)
                {
                    if ((pendingInteraction.PosturePreconditions != null) && pendingInteraction.PosturePreconditions.ContainsPosture(CommodityKind.CarryingChild))
                    {
                        continue;
                    }

                    Route r4p = actor.CreateRoute();
                    r4p.PlanToPointRadialRangeFromPoint(mActor.Position, pendingInteraction.GetTargetPosition(), 1f,
                        CaregiverRoutingMonitor.kMaxRadius - 1f, RouteDistancePreference.PreferNearestToDestination,
                        RouteOrientationPreference.NoPreference, destLot.LotId, new int[] { destRoom });
                    if (!r4p.PlanResult.Succeeded())
                    {
                        continue;
                    }
                    LotLocation pointLoc = LotLocation.Invalid;
                    World.GetLotLocation(r4p.PlanResult.mDestination, ref pointLoc);
                    if (destLevel != pointLoc.mLevel)
                    {
                        continue;
                    }
                    Terrain.GoHere takeWithThenGoHere = Terrain.GoHere.OtherLotWithCarriedChildSingleton.CreateInstance(
                        Terrain.Singleton, mActor, pendingInteraction.GetPriority(), pendingInteraction.Autonomous, true) as Terrain.GoHere;
                    takeWithThenGoHere.SetDestination(r4p.PlanResult.mDestination, false);
                    InsertBabyOrToddlerTransition(takeWithThenGoHere);
                    return true;
                }

                // Not carrying: a pick-up proxy with ClearChildcareTargetInteraction as a callback
                // is inserted. Its preconditions require carrying this child as the target.
                InteractionInstance transition = PostureTransitionProxyInteraction.Singleton.CreateInstanceWithCallbacks(other, actor, pendingInteraction.GetPriority(), pendingInteraction.Autonomous,
                    true, null, ClearChildcareTargetInteraction, null) as PostureTransitionProxyInteraction;
                ChildUtils.SetPosturePrecondition(transition, CommodityKind.CarryingChild, new CommodityKind[] { CommodityKind.IsTarget });
                this.InsertBabyOrToddlerTransition(transition);
                return true;
            }
            // When no child needs care the head is still claimed.
            return true;
        }

        void ClearChildcareTargetInteraction(Sim s, float f)
        {
            mBabyOrToddlerTransitionTargetInteraction = null;
        }

        /// <summary>
        /// Looks for another teen-or-older member of the child's household on the same lot, on the
        /// same level and the same indoor or outdoor side as the child. When
        /// IsInPublicResidentialRoom is true for the actor, members whose running interaction
        /// targets another lot or a private room do not count.
        /// </summary>
        static bool AnotherCaregiverIsAround(Sim actor, Sim sim)
        {
            bool actorIsAtHome = actor.IsInPublicResidentialRoom;
            bool anotherCaregiverIsAround = false;
            Lot lotCurrent = actor.LotCurrent;
            foreach (Sim otherAdult in lotCurrent.GetSims())
            {
                if ((otherAdult != sim) && (otherAdult != actor) && (otherAdult.SimDescription.TeenOrAbove) && (otherAdult.Household == sim.Household) &&
                    (sim.IsOutside == otherAdult.IsOutside) && (otherAdult.Level == sim.Level))
                {
                    if (actorIsAtHome)
                    {
                        InteractionInstance otherAdultCurrentInteraction = otherAdult.InteractionQueue.RunningInteraction;
                        if (otherAdultCurrentInteraction != null)
                        {
                            Lot monitorLot = otherAdultCurrentInteraction.GetTargetLot();
                            if (monitorLot != lotCurrent)
                            {
                                continue;
                            }

                            LotLocation loc = LotLocation.Invalid;
                            World.GetLotLocation(otherAdultCurrentInteraction.GetTargetPosition(), ref loc);
                            if ((loc != LotLocation.Invalid) && (!monitorLot.IsRoomPublic(loc.mRoom)))
                            {
                                continue;
                            }
                        }
                    }
                    anotherCaregiverIsAround = true;
                    break;
                }
            }
            return anotherCaregiverIsAround;
        }

        bool ShouldTakeBabyOrToddlerWithUsTo(InteractionInstance interaction)
        {
            // Rabbit holes never take the child along; same-lot targets, or the off-lot toddler
            // routing rules, do.
            if (interaction.Target is RabbitHole)
            {
                return false;
            }
            if (interaction.GetTargetLot() == mActor.LotCurrent || ChildUtils.ShouldApplyAutonomousOffLotToddlerRoutingRules(mActor, interaction))
            {
                return true;
            }
            return false;
        }

        void InsertPutDownBabyOrToddler(Sim sim)
        {
            // Put-down proxy at ESRB priority; VitalChildcareTransitionFailed is attached as its
            // last callback, which removes the head it was inserted for.
            InteractionInstance transition = PostureTransitionProxyInteraction.Singleton.CreateInstanceWithCallbacks(sim.CarryingChildPosture.Child, sim,
                new InteractionPriority(InteractionPriorityLevel.ESRB), true, true, null, null, VitalChildcareTransitionFailed);
            InsertBabyOrToddlerTransition(transition);
        }

        void VitalChildcareTransitionFailed(Sim s, float f)
        {
            CancelBabyOrToddlerTransitionTargetInteraction(mBabyOrToddlerTransitionTargetInteraction);
        }

        /// <summary>
        /// Insert a new interaction to transition between childcare interactions.
        /// </summary>
        /// <param name="ii">The ii.</param>
        void InsertBabyOrToddlerTransition(InteractionInstance ii)
        {
            // Childcare steps are MustRun, take the head's priority and go in at index 0. The head
            // is remembered as the target, and the mark is dropped again if the insert fails.
            ii.MustRun = true;
            InteractionInstance transitionTarget = this.mInteractionList[0];
            this.mBabyOrToddlerTransitionTargetInteraction = transitionTarget;
            if (transitionTarget != null)
            {
                ii.SetPriority(transitionTarget.GetPriority());
            }
            bool bInserted = this.InsertInteraction(ii, 0);
            if (!bInserted)
            {
                this.mBabyOrToddlerTransitionTargetInteraction = null;
            }
        }

        void InsertPickUpBabyOrToddler(Sim sim, Sim chosenChild, bool cancelTargetInteractionOnFailure)
        {
            // With no chosen child, picks the nearest baby or toddler not held by another Sim; if
            // every one is held, it picks the nearest held one.
            if (chosenChild == null)
            {
                Sim fallbackChoice = null;
                float distanceSqr = float.MaxValue;
                float fallbackSqr = float.MaxValue;
                foreach (Sim otherSim in sim.Household.Sims)
                {
                    if (otherSim.SimDescription.ToddlerOrBelow)
                    {
                        float dist = (sim.Position - otherSim.Position).LengthSqr();
                        Sim otherContainer = otherSim.Posture.Container as Sim;
                        if ((otherContainer == null) || (otherContainer == otherSim))
                        {
                            if (dist < distanceSqr)
                            {
                                distanceSqr = dist;
                                chosenChild = otherSim;
                            }
                        }
                        else
                        {
                            if (dist < fallbackSqr)
                            {
                                fallbackSqr = dist;
                                fallbackChoice = otherSim;
                            }
                        }
                    }
                }
                if (chosenChild == null)
                {
                    chosenChild = fallbackChoice;
                }
            }

            if (chosenChild == null)
            {
                return;
            }

            InteractionInstance pickup;
            if (cancelTargetInteractionOnFailure)
            {
                pickup = PostureTransitionProxyInteraction.Singleton.CreateInstanceWithCallbacks(chosenChild,
                    sim, new InteractionPriority(InteractionPriorityLevel.ESRB), true, true, null, null, VitalChildcareTransitionFailed);
            }
            else
            {
                pickup = PostureTransitionProxyInteraction.Singleton.CreateInstance(chosenChild, sim, new InteractionPriority(InteractionPriorityLevel.ESRB),
                    true, true);
            }
            ChildUtils.SetPosturePrecondition(pickup, CommodityKind.CarryingChild, new CommodityKind[] { CommodityKind.IsTarget });
            this.InsertBabyOrToddlerTransition(pickup);
        }

        void InsertTakeBabyOrToddlerHome(Sim sim, InteractionInstance currentInteraction)
        {
            // Go-home to the home lot at NonCriticalNPCBehavior priority, inserted ahead of the
            // head.
            InteractionInstance toUse = GoHome.Singleton.CreateInstance(sim.LotHome, sim, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior),
                false, true);
            this.InsertBabyOrToddlerTransition(toUse);
        }

        /// <summary>
        /// Carries what the one-minute alarm needs to destroy a stray prop in the hand slot.
        /// </summary>
        [Persistable]
        class PropDestroyer
        {
            public InteractionInstance i;
            public ObjectGuid id;
            public Slot slot;

            public void Callback()
            {
                // Nothing is done once the interaction's actor is destroyed; otherwise the id is
                // destroyed only if it is still valid.
                if (i.InstanceActor.HasBeenDestroyed)
                {
                    return;
                }

                if (Sims3.SimIFace.Objects.IsValid(id))
                {
                    Simulator.DestroyObject(id);
                }
            }
        }

        /// <summary>
        /// State for the put-down's callback: the interaction that left the object, the object, and
        /// the put-down instance.
        /// </summary>
        class PutDownFailed
        {
            public InteractionInstance i;
            public IGameObject obj;
            public InteractionInstance ii;

            public void Callback(Sim s, float f)
            {
                // Throws only when the object is still parented to the Sim after the put-down
                // finished.
                if (obj.Parent == s)
                {
                    OnError(s, s.Name + ": Interaction " + i.GetType().FullName + " left an object in the Sim's hand: "
                        + obj + ".  Attempting to put down that object failed: " + ii);
                }
            }
        }

        internal void CancelBabyOrToddlerTransitionTargetInteraction(InteractionInstance transitionInteraction)
        {
            // Removes the interaction the current childcare step was inserted for; a locked head
            // gets an exit reason instead.
            this.RemoveInteractionByRef(mBabyOrToddlerTransitionTargetInteraction);
        }

        #endregion Childcare Stuff  ---   InsertInteractionsToHandleBabiesAndToddler

        #region Funcs - DeQueue
        /// <summary>Dequeue an interaction.</summary>
        /// <param name="succeeded">Was the interaction successfully completed?</param>
        public void DeQueue(bool succeeded)
        {
            // All head flags are cleared before removal, so index 0 can be removed without the
            // locked-head exception.
            this.mInteractionTimerRunning = false;
            this.mIsHeadInteractionActive = false;
            this.mIsHeadInteractionLocked = false;
            // The empty-since time is recorded only when this call empties a queue that had
            // entries.
            bool wasEmpty = this.mInteractionList.Count == 0;
            this.RemoveInteraction(0, succeeded);
            if (!wasEmpty && this.mInteractionList.Count == 0)
            {
                this.mActor.Autonomy.SetTimeInteractionQueueBecameEmpty();
            }
        }
        #endregion

        #region Funcs - IsInteractionCancellableByPlayer
        /// <summary>Is the interaction cancellable?</summary>
        /// <param name="id">The id of the interaction.</param>
        /// <returns></returns>
        public bool IsInteractionCancellableByPlayer(ulong id)
        {
            // Only the first entry with a matching id matters; an id that is not queued gives
            // false.
            foreach (InteractionInstance ii in this.mInteractionList)
            {
                if ((id == ii.Id) && ii.CancellableByPlayer)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Funcs - CancelInteraction
        /// <summary>Cancel an interaction by unique id.</summary>
        /// <param name="id">The unique id.</param>
        public bool CancelInteraction(ulong id)
        {
            // Player cancels also raise the kInteractionCanceled event before cancelling with
            // UserCanceled.
            EventTracker.SendEvent(EventTypeId.kInteractionCanceled);
            return this.CancelInteraction(id, ExitReason.UserCanceled);
        }

        /// <summary>Cancel an interaction by unique id.</summary>
        /// <param name="id">The unique id.</param>
        public bool CancelInteraction(ulong id, ExitReason reasonToExit)
        {
            // Cancels only the first entry with a matching id.
            int i = 0;
            foreach (InteractionInstance ii in this.mInteractionList)
            {
                if (id == ii.Id)
                {
                    this.CancelNthInteraction(i, false, reasonToExit);
                    return true;
                }
                i++;
            }
            return false;
        }

        /// <summary>
        /// Cancels the first interaction found in the Queue with the same type as the interaction to cancel.
        /// </summary>
        /// <param name="id">The interaction type</param>
        public void CancelInteractionByType(InteractionDefinition id)
        {
            // Exact type match on the definition; break stops enumeration before the removal
            // changes the list.
            Type cancelType = id.GetType();
            foreach (InteractionInstance instance in mInteractionList)
            {
                Type t = instance.InteractionDefinition.GetType();
                if (t == cancelType)
                {
                    RemoveInteractionByRef(instance);
                    break;
                }
            }
        }

        /// <summary>
        /// Cancels all interactions found in the Queue with the same type as the interaction to cancel.
        /// </summary>
        /// <param name="id"></param>
        public void CancelAllInteractionsByType(InteractionDefinition id)
        {
            Type cancelType = id.GetType();
            // Works on a copy because every match is removed.
            List<InteractionInstance> clone = new List<InteractionInstance>(mInteractionList);
            foreach (InteractionInstance instance in clone)
            {
                Type t = instance.InteractionDefinition.GetType();
                if (t == cancelType)
                {
                    RemoveInteractionByRef(instance);
                }
            }
        }

        /// <summary>Cancel an interaction.</summary>
        /// <param name="interactionInstance">The interaction to cancel.</param>
        /// <param name="succeeded">Did it succeed?.</param>
        public void CancelInteraction(InteractionInstance interactionInstance, bool succeeded)
        {
            ExitReason reasonToExit;
            if (succeeded)
            {
                reasonToExit = ExitReason.Finished;
            }
            else
            {
                reasonToExit = ExitReason.CanceledByScript;
            }

            // Succeeded maps to Finished, otherwise to CanceledByScript. An instance missing from
            // the list but on the running stack is treated as the head.
            int iIndex = this.mInteractionList.IndexOf(interactionInstance);

            // If we couldn't find the label, maybe it's running
            if ((iIndex < 0) || (iIndex >= this.mInteractionList.Count))
            {
                if (this.mRunningInteractions.Contains(interactionInstance))
                {
                    iIndex = 0;
                }
                else
                {
                    return;
                }
            }

            this.CancelNthInteraction(iIndex, succeeded, reasonToExit);
        }

        public void CancelPosture(Sim actor)
        {
            Posture posture = actor.Posture;
            if (posture != null)
            {
                posture.CancelPosture(actor);
            }
        }

        public void CancelSocializing(Sim actor)
        {
            Posture posture = actor.Posture;
            if (posture != null)
            {
                posture.CancelSocializing(actor);
            }
        }

        /// <summary>Cancel the nth interaction in the <see cref="InteractionList" />.</summary>
        /// <param name="index">The index.</param>
        public void CancelNthInteraction(int index)
        {
            // User cancel that did not succeed.
            this.CancelNthInteraction(index, false, ExitReason.UserCanceled);
        }

        /// <summary>Cancel the nth interaction in the <see cref="InteractionList" />.</summary>
        /// <param name="index">The index.</param>
        /// <param name="succeeded">if set to <c>true</c> the interaction executed.</param>
        public void CancelNthInteraction(int index, bool succeeded, ExitReason reasonToExit)
        {
            // A later index whose entry is on the running stack is redirected to the head.
            if (index > 0)
            {
                if ((this.mInteractionList.Count > index) && this.IsRunning(this.mInteractionList[index], false))
                {
                    index = 0;
                }
            }

            // Only unsucceeded cancels mark the entry cancelled and record the reason.
            if (!succeeded)
            {
                this.mInteractionList[index].Cancelled = true;
                this.mInteractionList[index].CancelledReason = reasonToExit;
            }

            this.FireQueueChanged();
            // The running or head entry is not removed while the head is locked or a transition
            // runs. It only receives the exit reason, and ProcessOneInteraction removes it once
            // the run stops.
            if (this.IsRunning(this.mInteractionList[index], true))
			{
				if (this.mIsHeadInteractionLocked || this.mCurrentTransitionInteraction != null)
				{
					this.mActor.AddExitReason(reasonToExit);
					return;
				}
			}
			this.RemoveInteraction(index, false);
        }
        #endregion

        #region Funcs - RemoveInteraction
        private void ImmediatelyStopInteraction(ulong id)
        {
            int i = 0;
            foreach (InteractionInstance ii in this.mInteractionList)
            {
                if (id == ii.Id)
                {
                    // Removes with stopImmediately and succeeded both true. CleanupInteraction
                    // then resets a running linked partner and calls the failure callback.
                    this.RemoveInteraction(i, true, true);
                    return;
                }
                i++;
            }
        }

        private void RemoveInteraction(int index, bool succeeded)
        {
            this.RemoveInteraction(index, false, succeeded);
        }
        #endregion

        #region Funcs - RemoveInteraction
        private void RemoveInteraction(int index, bool stopImmediately, bool succeeded)
        {
            // Out-of-range indices are ignored, so removing from an empty queue does nothing.
            if (index < 0 || index >= this.mInteractionList.Count)
            {
                return;
            }
            InteractionInstance i = this.mInteractionList[index];
            // Removing a locked head throws; callers must clear the lock first, as DeQueue and
            // OnReset do.
            if (this.mIsHeadInteractionLocked && index == 0)
            {
                String strPrintTemp = "Sim: " + i.InstanceActor.SimDescription.FullName + " is removing head interaction: " + i.GetInteractionName() + " while it is locked.";
                throw new ApplicationException(strPrintTemp);
            }

            i.OnRemovedFromQueue(index == 0);
            this.mInteractionList.RemoveAt(index);
            // Cleanup is skipped while SuspensionRequested is set on the actor.
            if (!i.InstanceActor.HasExitReason(ExitReason.SuspensionRequested))
            {
                CleanupInteraction(i, stopImmediately, succeeded);
            }
            // The childcare target is cleared when any entry succeeds, when the target itself
            // leaves, or when the queue empties.
            if (succeeded || mBabyOrToddlerTransitionTargetInteraction == i || mInteractionList.Count == 0)
            {
                this.mBabyOrToddlerTransitionTargetInteraction = null;
            }

            if (this.mQueueChanged != null)
            {
                this.mQueueChanged();
            }
        }

        private void CleanupInteraction(InteractionInstance i, bool stopImmediately, bool succeeded)
        {
            // An instance without an object pair gets no cleanup, callbacks or partner handling.
            if (i.InteractionObjectPair == null)
            {
                return;
            }
            InteractionInstance linkedInstance = i.LinkedInteractionInstance;
            // The link is cleared on this instance first. A partner that is running on its own
            // queue is reset when stopping immediately; otherwise it is cancelled with the same
            // succeeded flag.
            if (linkedInstance != null)
            {
                i.LinkedInteractionInstance = null;
                Sim linkedActor = linkedInstance.InstanceActor;

                if ((linkedActor != null) && !linkedActor.HasBeenDestroyed)
                {
                    if (linkedActor.InteractionQueue.IsRunning(linkedInstance, false) && stopImmediately)
                    {
                        linkedActor.SetObjectToReset();
                    }
                    else
                    {
                        linkedActor.InteractionQueue.CancelInteraction(linkedInstance, succeeded);
                    }
                }
            }
            // The completion callback runs only for a success that was not stopped immediately;
            // every other case runs the failure callback.
            if (succeeded && !stopImmediately)
            {
                i.CallCallbackOnCompletion(mActor);
            }
            else
            {
                i.CallCallbackOnFailure(mActor);
            }
            i.Cleanup();
        }

        public void RemoveInteractionByRef(InteractionInstance instance)
        {
            Sim actor = this.mActor;
            int iIndex = -1;

            // A running or head instance maps to index 0; otherwise the loop finds its position,
            // and an instance that is not queued does nothing.
            if (this.IsRunning(instance, true))
            {
                iIndex = 0;
            }
            else
            {
                int i;
                for (i = 0; (i < this.mInteractionList.Count) && (iIndex == -1); i++)
                {
                    InteractionInstance ii = this.mInteractionList[i];
                    if (ii == instance)
                    {
                        iIndex = i;
                    }
                }
            }

            if (iIndex != -1)
            {
                // A locked head is not removed. It gets CanceledByScript unless the player has
                // already cancelled it.
                if (iIndex == 0 && this.mIsHeadInteractionLocked)
                {
                    if (!actor.HasExitReason(ExitReason.UserCanceled))
                    {
                        actor.AddExitReason(ExitReason.CanceledByScript);
                    }
                }
                else
                {
                    this.RemoveInteraction(iIndex, false);
                }
            }
        }
        #endregion

        #region Funcs - PurgeInteractions
        /// <summary>Purge interactions involving an object.</summary>
        /// <param name="obj">The object to check for.</param>
        public void PurgeInteractions(GameObject obj)
        {
            if (this.mInteractionList.Count == 0)
            {
                return;
            }

            // Targets are collected first, because removal changes the list being scanned.
            List<InteractionInstance> toBePurged = new List<InteractionInstance>();

            // remove *next* of interactions referencing this object
            for (int i = 0; i < this.mInteractionList.Count; i++)
            {
                if (this.mInteractionList[i].Target == obj)
                {
                    toBePurged.Add(this.mInteractionList[i]);
                }
            }

            foreach (InteractionInstance interaction in toBePurged)
            {
                this.RemoveInteractionByRef(interaction);
            }
        }
        #endregion

        #region Funcs - RemoveAutoSolveInteractionsWhichAreNoLongerValid
        public void RemoveAutoSolveInteractionsWhichAreNoLongerValid()
        {
            List<InteractionInstance> toBeCancelled = new List<InteractionInstance>();

            // cancel important nexts
            foreach (InteractionInstance i in this.mInteractionList)
            {
                // Autosolve entries, other than the current one, whose target is on another lot
                // than the actor are cancelled as failed.
                if ((i.AutoSolve) && (i != this.GetCurrentInteraction()) && (i.Target != null) && (i.Target.LotCurrent != mActor.LotCurrent))
                {
                    toBeCancelled.Add(i);
                }
            }

            foreach (InteractionInstance ii in toBeCancelled)
            {
                this.CancelInteraction(ii, false);
            }
        }
        #endregion

        #region Funcs - OnReset
        /// <summary>Handle a reset.</summary>
        public void OnReset()
        {
            // The lock flags are cleared first because RemoveInteraction throws when removing a
            // locked head.
            this.mIsHeadInteractionLocked = false;
            this.mIsHeadInteractionActive = false;

            List<InteractionInstance> instancesToCleanup = new List<InteractionInstance>();

            if (this.mCurrentTransitionInteraction != null)
            {
                instancesToCleanup.Add(this.mCurrentTransitionInteraction);
                this.mCurrentTransitionInteraction = null;
            }

            if (this.mBabyOrToddlerTransitionTargetInteraction != null)
            {
                instancesToCleanup.Add(this.mBabyOrToddlerTransitionTargetInteraction);
                this.mBabyOrToddlerTransitionTargetInteraction = null;
            }

            while (this.mRunningInteractions.Count > 0)
            {
                instancesToCleanup.Add(this.mRunningInteractions.Pop());
            }

            // Ensure all of these instances are cleaned up, including the ones that are waiting on callbacks.
            // Sometimes the callback will push one of these instances back onto the queue, it was trying to cancel
            // before the reset, so repeat whole process a bounded amount of times
            for (int i = 0; (((i == 0) || (mInteractionList.Count > 0)) && (i < kMaximumNumberOfPushedInteractionsThatGetCleanedUp)); i++)
            {
                // Each pass works on a copy. Queued instances are stopped through removal and
                // taken off the cleanup list so they are cleaned only once; the rest are then
                // cleaned directly.
                List<InteractionInstance> clone = new List<InteractionInstance>(mInteractionList);
                foreach (InteractionInstance ii in clone)
                {
                    ImmediatelyStopInteraction(ii.Id);
                    instancesToCleanup.Remove(ii);
                }

                // Cleanup the instances not on the queue.
                foreach (InteractionInstance ii in instancesToCleanup)
                {
                    ii.Cleanup();
                }

                instancesToCleanup.Clear();
            }

            // Whatever is still listed after the bounded passes is dropped without cleanup.
            this.mInteractionList.Clear();
        }
        #endregion


        /// <summary>Determines if the queue contains a specific interaction.</summary>
        /// <param name="inst">The interaction.</param>
        /// <returns></returns>
        public bool HasInteraction(InteractionInstance inst)
        {
            return this.mInteractionList.Contains(inst);
        }


        /// <summary>Returns the current running interaction.</summary>
        /// <returns>The current running interaction.</returns>
        public InteractionInstance GetCurrentInteraction()
        {
            // Null until the head has actually started running, even if the queue is not empty.
            if ((!this.mIsHeadInteractionActive) || (this.mInteractionList.Count == 0))
            {
                return null;
            }
            return this.mInteractionList[0];
        }

        /// <summary>Determines if an interaction belongs to the current running interactions stack.</summary>
        /// <param name="ii">The interaction.</param>
        /// <param name="includeHeadInteraction">if set to <c>true</c> [include head interaction].</param>
        /// <returns></returns>
        public bool IsRunning(InteractionInstance ii, bool includeHeadInteraction)
        {
            if (ii == null)
            {
                return false;
            }

            // The running stack is checked first; the head counts only when asked.
            if (this.mRunningInteractions.Contains(ii))
            {
                return true;
            }

            if (includeHeadInteraction && (this.GetHeadInteraction() == ii))
            {
                return true;
            }

            return false;
        }

        /// <summary>Determines if an interaction definition belongs to the current running interactions stack.</summary>
        /// <param name="def">The interaction definition.</param>
        /// <param name="includeHeadInteraction">if set to <c>true</c> [include head interaction].</param>
        /// <returns></returns>
        public bool IsRunning(InteractionDefinition def, bool includeHeadInteraction)
        {
            if (def == null)
            {
                return false;
            }

            // Compares definitions by reference on the running stack, then optionally on the head.
            foreach (InteractionInstance ii in this.mRunningInteractions)
            {
                if (ii.InteractionDefinition == def)
                {
                    return true;
                }
            }

            if (includeHeadInteraction)
            {
                InteractionInstance head = this.GetHeadInteraction();

                if (head != null && head.InteractionDefinition == def)
                {
                    return true;
                }
            }

            return false;
        }

        public void CancelUserDirectedInteractions()
        {
            // Loops run from tail to head so that removing one entry does not shift those not yet
            // visited.
            for (int i = this.mInteractionList.Count - 1; i >= 0; i--)
            {
                InteractionInstance ii = this.mInteractionList[i];
                if (ii.GetInteractionParameters().UserDirected)
                {
                    CancelNthInteraction(i);
                }
            }
        }

        public void CancelAutonomousInteractions()
        {
            for (int i = mInteractionList.Count - 1; i >= 0; i--)
            {
                InteractionInstance ii = mInteractionList[i];
                if (ii.Autonomous)
                {
                    CancelNthInteraction(i);
                }
            }
        }

        public void CancelAllInteractions()
        {
            for (int i = mInteractionList.Count - 1; i >= 0; i--)
            {
                InteractionInstance ii = mInteractionList[i];
                CancelNthInteraction(i);
            }
        }


        /// <summary>
        /// Walks every Sim's queue and formats each entry inside a try/catch, so one failing
        /// ToString does not stop the walk.
        /// </summary>
        public static void LogAllInteractions()
        {
            foreach (Sim s in Queries.GetObjects<Sim>())
            {
                InteractionQueue isi = s.InteractionQueue;
                if (isi != null)
                {
                    int totalShown = 0;

                    isi.IsInteractionRunning();

                    InteractionInstance showTransitionInstsance = isi.TransitionInteraction;
                    if (showTransitionInstsance != null)
                    {
                        totalShown++;
                    }

                    foreach (InteractionInstance i in isi.mInteractionList)
                    {
                        try
                        {
                            i.ToString();
                        }
                        catch (Exception e)
                        {
                            string.Concat("*** Exception: ", e.ToString(), " ***");
                        }
                        totalShown++;
                    }
                }
            }
        }

        #region Funcs - GetHeadInteraction
        /// <summary>Returns the interaction at the head of the queue.</summary>
        /// <returns>The interaction at the head of the queue.</returns>
        public InteractionInstance GetHeadInteraction()
        {
            if (this.mInteractionList.Count == 0)
            {
                return null;
            }
            return this.mInteractionList[0];
        }
        #endregion

        #region Funcs - GetInteractionSatisfying
        /// <summary>Returns the first interaction in the queue that satisfies a commodity.</summary>
        /// <param name="commodity">The commodity to test.</param>
        public InteractionInstance GetInteractionSatisfying(CommodityKind commodity)
        {
            // Returns the first entry in queue order that satisfies the commodity, or null.
            foreach (InteractionInstance ii in this.mInteractionList)
            {
                if (ii.SatisfiesCommodity(commodity))
                {
                    return ii;
                }
            }

            return null;
        }
        #endregion

        #region Funcs - GetNextInteraction
        /// <summary>Return the next interaction in the queue.</summary>
        /// <returns></returns>
        public InteractionInstance GetNextInteraction()
        {
            // Entry at index 1, or null when fewer than two are queued.
            if (this.mInteractionList.Count > 1)
            {
                return this.mInteractionList[1];
            }

            return null;
        }
        #endregion

        /// <summary>Is the current interactions the last in our queue.</summary>
        /// <param name="ii">The current interaction.</param>
        /// <returns></returns>
        public bool QueueEmptyAfter(InteractionInstance ii)
        {
            // True when the actor has no exit reason, no transition runs and nothing is queued
            // behind the head.
            return (!this.mActor.HasExitReason()) && (this.TransitionInteraction == null) && (this.GetNextInteraction() == null);
        }

		/// <summary>Determines if the queue has an interaction definition of the specified type.</summary>
		/// <param name="id">The exact interaction definition you're looking for.</param>
		/// <returns>True if the queue has the interaction definition, false otherwise.</returns>
		public bool HasInteractionOfType(InteractionDefinition id)
        {
			// Exact type match on the definition; subclasses do not count.
			Type idType = id.GetType();
            foreach (InteractionInstance ii in this.mInteractionList)
            {
				if (ii.InteractionDefinition.GetType() == idType)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasInteractionOfType(Type type)
        {
            // Matches either the instance type or its definition type, subclasses included. The
            // running stack is checked first, and queued entries also on that stack are not
            // checked twice.
            foreach (InteractionInstance ii in this.mRunningInteractions)
            {
                if (Reflection.IsTypeAssignableFrom(type, ii.GetType()) || Reflection.IsTypeAssignableFrom(type, ii.InteractionDefinition.GetType()))
                {
                    return true;
                }
            }

            foreach (InteractionInstance ii in mInteractionList)
            {
                if (!mRunningInteractions.Contains(ii))
                {
                    if (Reflection.IsTypeAssignableFrom(type, ii.GetType()) || Reflection.IsTypeAssignableFrom(type, ii.InteractionDefinition.GetType()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>Determines if the queue has an interaction definition of the specified type AND with the specified target.</summary>
        /// <param name="id">The exact interaction definition you're looking for.</param>
        /// <returns>True if the queue has the interaction definition, false otherwise.</returns>
        public bool HasInteractionOfTypeAndTarget(InteractionDefinition id, GameObject target)
        {
            Type idtype = id.GetType();
            foreach (InteractionInstance ii in this.mInteractionList)
            {
                // Matches the exact definition type and the target; entries without an object pair
                // are skipped.
                if ((ii.InteractionDefinition.GetType() == idtype) && (ii.InteractionObjectPair != null) && (ii.InteractionObjectPair.Target == target))
                {
                    return true;
                }
            }
            return false;
        }

        #region Funcs - HasInteractionOfSocialActionKey
        public bool HasInteractionOfSocialActionKey(string key, ref InteractionInstance instance)
        {
            foreach (InteractionInstance ii in this.mInteractionList)
            {
                // Only social interactions whose definition is a SocialInteractionA.Definition are
                // compared by action key; the first match is returned through instance.
                if (ii.IsSocialInteraction)
                {
                    SocialInteractionA.Definition sid = ii.InteractionDefinition as SocialInteractionA.Definition;
                    if ((sid != null) && (sid.ActionKey == key))
                    {
                        instance = ii;
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>Determines if the queue has an interaction with higher or equal priority to the one specified.</summary>
        /// <param name="priority">The priority of the interaction.</param>
        /// <returns>True if the queue has an interaction, false otherwise.</returns>
        public bool HasInteractionOfPriorityOrAbove(InteractionPriority priority)
        {
            foreach (InteractionInstance ii in this.mInteractionList)
            {
                // Uses the priority's >= operator, so equal priority counts.
                if (ii.GetPriority() >= priority)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsInteractionQueueEmpty()
        {
            return this.mInteractionList.Count == 0;
        }

        public bool IsInteractionRunning()
        {
            // True while the head runs or a transition for it runs.
            return mIsHeadInteractionActive || (mCurrentTransitionInteraction != null);
        }

        public bool IsInteractionRunning(InteractionInstance ii)
        {
            if (TransitionInteraction == ii)
            {
                return true;
            }

            if (GetCurrentInteraction() == ii)
            {
                return true;
            }
            return false;
        }

        public bool IsHeadInteractionAutonomous()
        {
            // Falls back from the head to the running transition. A Sim being ridden by a Sim uses
            // the rider's answer, and with none of these the result is true.
            InteractionInstance head = this.GetHeadInteraction();

            if (head != null)
            {
                return head.Autonomous;
            }

            if (this.mCurrentTransitionInteraction != null)
            {
                return this.mCurrentTransitionInteraction.Autonomous;
            }

            if (this.mActor.IsInBeingRiddenPosture)
            {
                BeingRiddenPosture brp = mActor.Posture as BeingRiddenPosture;
                if (brp.Container is Sim)
                {
                    Sim owner = brp.Container as Sim;
                    return owner.InteractionQueue.IsHeadInteractionAutonomous();
                }
            }

            // default to true
            return true;

        }

        public void UpdateTimer(float timePassed)
        {
            // Counts down only while the timer flag is set and something is queued. Once the time
            // reaches zero, every further call adds Finished again.
            if (this.mInteractionTimerRunning && (this.mInteractionList.Count != 0))
            {
                this.mCurrentInteractionTimeRemaining -= timePassed;
                if (this.mCurrentInteractionTimeRemaining <= 0)
                {
                    this.mActor.AddExitReason(ExitReason.Finished);
                }
            }
        }
    }
    #endregion

}
