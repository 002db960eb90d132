namespace Sims3.Gameplay.Interactions
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Academics;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using static Sims3.Gameplay.Core.Terrain;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.ChildAndTeenUpdates;
    using Sims3.Gameplay.Skills;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.TuningValues;
    using Sims3.Gameplay.Tutorial;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.UI;
    using Sims3.UI.CAS;
    using Sims3.UI.Hud;
    using Sims3.UI.Resort;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Base class of all interaction classes.
    /// </summary>
    /// <remarks>
    /// <para>
    /// An interaction allows a player or NPC to do something (flirt, talk,
    /// use a computer, etc.) with another object or NPC in the environment.
    /// </para>
    /// 
    /// <para>
    /// Interactions are typically stored in a Sim's interaction queue. They are
    /// pushed on when the player wants the Sim to do something and popped off
    /// when the Sim is completed their task (or can no longer do it). Autonomous
    /// Sims also make use of their interaction queues to keep their lives going.
    /// </para>
    /// 
    /// <para>
    /// Interactions may also have priorities, allowing new interactions to bump
    /// the currently running interaction &amp; to take their place.
    /// </para>
    /// 
    /// <para>
    /// One may create new interactions by inheriting from this base class.
    /// Most interactions should override the Run() method in order to specify
    /// tasks for the interaction to accomplish. Others will want to override
    /// the StandardEntry() and StandardExit().
    /// </para>
    /// </remarks>
    [Persistable]
    public abstract class InteractionInstance : Sims3.UI.Hud.IInteractionInstance
    {
        #region Diagnostics
        [Conditional("EA_DEBUG"), Conditional("EA_DEBUGRELEASE")]
        public void LogDebugInfo()
        {
            if (mInitStackTrace != null)
            {
            }
            if (mAddedStackTrace != null)
            {
            }
        }
        #endregion

        #region Attributes
        public DateAndTime InteractionStartedAt = new DateAndTime(0L);
        private List<MotiveDelta> mMotiveDeltas = new List<MotiveDelta>();
        private List<CommodityKind> mActiveCommodityUpdates = new List<CommodityKind>();
        private List<CommodityKind> mAllCommodityUpdates = new List<CommodityKind>();
        private List<CommodityChange> mActiveCommodityChanges = new List<CommodityChange>();
        public Inventory mTargetInventoryWhenCreated; // no need to persist this
        private Vector3 mSavedTargetPosition = Vector3.Invalid;
        private List<VisualEffect> mVfxs;
        private StackTrace mInitStackTrace;
        private StackTrace mAddedStackTrace;
        public bool WasAskedToJoin;
        public PreconditionOptions PosturePreconditions;
        #endregion
        #region Constructors
        public InteractionInstance()
        {
            Id = 0;
            InteractionObjectPair = null;
            InstanceActor = null;
            mAvailableTones = null;
            Prioritized = false;
        }
        #endregion
        #region Interface
        public virtual void Init(ref InteractionInstanceParameters parameters)
        {
            mAutonomySearchType = parameters.AutonomySearchType;
            mFlags = parameters.Flags;
            // Ids come from a persisted static counter, so they stay increasing across save and
            // load and never restart at 1 for a loaded game.
            Id = sNextId++;
            // A fresh instance is its own group; SetAsContinuation later joins it to another
            // group.
            GroupId = Id;
            InteractionObjectPair = parameters.InteractionObjectPair;
            InstanceActor = parameters.Actor as Sim;
            mPriority = parameters.Priority;
            Prioritized = false;
            mTargetInventoryWhenCreated = null;
            IGameObject target = parameters.Target;

            if (target != null)
            {
                ItemComponent itemComp = target.ItemComp;
                if (itemComp != null)
                {
                    mTargetInventoryWhenCreated = itemComp.InventoryParent;
                }
            }

            // The tuning's preconditions are copied into a new options object, so this instance's
            // settings are its own.
            if ((InteractionObjectPair.Tuning != null) && (InteractionObjectPair.Tuning.PosturePreconditions != null))
            {
                PosturePreconditions = new PreconditionOptions(InteractionObjectPair.Tuning.PosturePreconditions);
            }

            SelectedObjects = parameters.SelectedObjects;
            // Skips the first frames so the trace starts at the caller that created the
            // interaction; used only by debug logging.
            mInitStackTrace = new StackTrace(4, true);
        }

        public virtual bool OnLoadFixup()
        {
            if(InteractionObjectPair != null) {
                return InteractionObjectPair.OnLoadFixup();
            }
            else {
                return true;
            }
        }

        protected void StartInteraction()
        {
            InteractionStartedAt = SimClock.CurrentTime();

            // A definition may replace the default start behaviour; otherwise the shared utility
            // is used.
            IOverrideStartInteractionBehavior instance = this.InteractionDefinition as IOverrideStartInteractionBehavior;

            if (instance != null)
            {
                instance.StartInteraction(InstanceActor, Target);
            }
            else
            {
                InteractionDefinitionUtilities.StartInteraction(InstanceActor, Target);
            }

            // A non-selectable Sim that was asked to join runs below player-directed level at
            // autonomous priority, so it can be bumped like any autonomous action.
            if((WasAskedToJoin && !(InstanceActor.IsSelectable)) && (GetPriority().Level < InteractionPriorityLevel.UserDirected)) {
                SetPriority(InteractionPriorityLevel.Autonomous);
            }
        }

        public virtual void Resume()
        {
            // Resetting the state and the start, stop and cancel flags lets a resumed interaction
            // run StandardEntry and its callbacks again; RunInteractionWithoutCleanup refuses to
            // run while StandardEntryCalled is true.
            mInteractionState = InteractionState.None;

            mbOnStartCalled = Cancelled = mbOnStopCalled = false;

            if (Target != null)
            {
                ItemComponent itemComp = Target.ItemComp;

                if (itemComp != null)
                {
                    // The target's inventory is re-read at resume time, so IsTargetValid judges
                    // later moves from this point, not from creation.
                    mTargetInventoryWhenCreated = itemComp.InventoryParent;
                }
            }
        }

        protected void ValidatePostconditions(bool exitedNormally)
        {
        }

        /// <summary>
        /// Does all the boilerplate that should be done before a normal entry that
        /// we would assume that the actor is not in LOT.  This includes things
        /// like making sure the actor is in program mode, checking remaining time
        /// if it's autonomously set to a destiation, etc.
        /// </summary>
        public void StandardEntry()
        {
            StandardEntry(true);
        }

        /// <summary>
        /// Does all the boilerplate that should be done before a normal entry 
        /// that we would assume that the actor is not in LOT.  This includes 
        /// things like making sure the actor is in program mode, checking 
        /// remaining time if it's autonomously set to a destiation, etc.
        /// </summary>
        public void StandardEntry(bool addToUseList)
        {
            mInteractionState = InteractionState.StandardEntry;
            if (addToUseList)
            {
                // StandardEntry assumes a non-null Target and actor; StandardExit checks for a
                // null Target because the interaction may have been detached from it.
                Target.AddToUseList(InstanceActor);
            }

            Sim actor = InstanceActor;
            LookAtTuning tuning = Target.LookAtTuning;
            if ((tuning != null) && (tuning.DefaultInteractionLookAtThreshold >= 0))
            {
                actor.LookAtManager.SetInteractionLookAtThreshold(tuning.DefaultInteractionLookAtThreshold);
            }
        }

        /// <summary>
        /// Does all the boilerplate that should be done before a normal exit
        /// that leaves the actor in LOT.
        /// </summary>
        public void StandardExit()
        {
            StandardExit(true);
        }

        /// <summary>
        /// Does all the boilerplate exiting that should be done when an actor
        /// exits the interaction normally (without being cancelled or bumped)
        /// when we're either leaving them in LOT or teleporting them outside
        /// the LOT.
        /// </summary>
        public void StandardExit(bool removeFromUseList)
        {
            StandardExit(removeFromUseList, true);
        }

        /// <summary>
        /// Does all the boilerplate exiting that should be done when an actor
        /// exits the interaction normally (without being cancelled or bumped)
        /// when we're either leaving them in LOT or teleporting them outside
        /// the LOT.
        /// </summary>
        public void StandardExit(bool removeFromUseList, bool validateUseList)
        {
            mInteractionState = InteractionState.StandardExit;

            // The tone is ended before the use list is cleared, so its End still runs while the
            // actor is using the target.
            DeactivateTone();

            if (removeFromUseList)
            {
                Sim actor = InstanceActor;
                if (Target != null)
                {
                    Target.RemoveFromUseList(actor);
                }
            }

            // The state is set to the exit state first, then changed to the no-validate variant;
            // both count as StandardExitCalled.
            if (!validateUseList)
            {
                mInteractionState = InteractionState.StandardExitDoNotValidateUseList;
            }

            LookAtTuning tuning = (Target != null) ? Target.LookAtTuning : null;
            if ((tuning != null) && (tuning.DefaultInteractionLookAtThreshold >= 0))
            {
                Sim actor = InstanceActor;
                actor.LookAtManager.ClearInteractionLookAt();
            }
        }

        /// <summary>
        /// Declaration order matters: StandardEntryCalled and StandardExitCalled compare these
        /// values with &gt;=, so new states must be placed to keep that ordering meaningful.
        /// </summary>
        private enum InteractionState
        {
            None,
            StandardEntry,
            StandardExit,
            StandardExitDoNotValidateUseList,
        }

        /// <summary>
        /// Do things that should be done when an interaction is completely done,
        /// regardless of how it exited.
        /// </summary>
        public virtual void Cleanup()
        {
            Sim actor = this.InstanceActor;

            RemoveFromLine();
            if (actor != null)
            {
                ProgressMeter.CleanupProgressMeter(actor, this);
            }
            // If it was still active someone exited it abnormally.
            EndCommodityUpdates(false);

            // If I am still in control of the things I froze, cleanup.
            if (actor != null && actor.LookAtManager != null && !(this is IImmediateInteraction))
            {
                // The look-at is cleared only when this interaction is still at the head, so it
                // does not undo a look-at set by whatever runs next.
                if (actor.InteractionQueue.GetHeadInteraction() == this)
                {
                    actor.LookAtManager.ClearInteractionLookAt();
                }
            }

            // Any interaction that got as far as StandardEntry may spread contagion from a dirty
            // target; this dereferences InstanceActor without a null check.
            if (StandardEntryCalled)
            {
                HealthManager healthManager = InstanceActor.SimDescription.HealthManager;
                if (healthManager != null)
                {
                    healthManager.PossibleDirtyObjectContagion(Target);
                }
            }

            // An interaction that entered but never exited, and still holds the target, is exited
            // here so object state resets before the use list is cleared.
            if ((mInteractionState == InteractionState.StandardEntry) &&
                (Target != null) && Target.IsActorUsingMe(InstanceActor)
               )
            {
                StandardExit(); // reset object state if needed before clearing in use
            }

            if (mAdditionalObjcectsToClearInUse != null)
            {
                foreach (IGameObject obj in mAdditionalObjcectsToClearInUse)
                {
                    // Only objects this actor still uses are released, so objects already released
                    // are skipped.
                    if (obj.IsActorUsingMe(actor))
                    {
                        obj.RemoveFromUseList(actor);
                    }
                }
            }

            CleanupWalkStyleRequests();

            // Effects are disposed here unless the game is shutting down; then the list is left
            // alone.
            if (!GameStates.IsGameShuttingDown)
            {
                if (mVfxs != null)
                {
                    foreach (VisualEffect effect in mVfxs)
                    {
                        effect.Dispose();
                    }
                    mVfxs = null;
                }
            }
        }

        public void SetPosturePrecondition(CommodityKind posture, params CommodityKind[] conditions)
        {
            Sims3.Gameplay.ActorSystems.Children.ChildUtils.SetPosturePrecondition(this, posture, conditions);
        }

        /// <summary>
        /// This function is used to destroy an object while cleaning up the
        /// reference lists of objects.
        /// </summary>
        /// <param name="obj"></param>
        public void DestroyObject(IGameObject obj)
        {
            // Destroying the target first detaches from it and saves its position, so later
            // GetTargetPosition calls still have an answer.
            if (obj == Target)
            {
                DetachFromTarget();
            }
            else if ((mInstanceActor != null) && (mInstanceActor != (object)obj) && 
                (obj.IsActorUsingMe(InstanceActor)))
            {
                obj.RemoveFromUseList(InstanceActor);
            }

            obj.Destroy();
        }

        /// <summary>
        /// Clean the object out of the Target's queue in case it is still in it.
        /// </summary>
        protected void RemoveFromLine()
        {
            // The actor leaves the target's line only if not yet using the target; once using it,
            // it is no longer waiting in line.
            if ((Target != null) && (Target.SimLine != null) && !Target.IsActorUsingMe(InstanceActor))
            {
                Target.SimLine.RemoveFromQueue(InstanceActor);
            }
        }

        public bool StandardEntryCalled
        {
            get
            {
                // The states are ordered None < StandardEntry < StandardExit <
                // StandardExitDoNotValidateUseList, so this is true from entry onward, including
                // after exit; reordering the enum would change both StandardEntryCalled and
                // StandardExitCalled.
                return mInteractionState >= InteractionState.StandardEntry;
            }
        }

        public bool StandardExitCalled
        {
            get
            {
                // True for both exit states, so an exit that skipped use-list validation still
                // counts as having exited.
                return mInteractionState >= InteractionState.StandardExit;
            }
        }

        public bool PushedAsContinuation
        {
            get
            {
                // Init sets GroupId to Id, and SetAsContinuation overwrites GroupId with the
                // running interaction's group, so the two differ only for an instance made a
                // continuation.
                return mId != mGroupId;
            }
        }

        /// <summary>
        /// Checks if the timeline later on wants to cancel the interaction.
        /// This allows the interaction to immediately respond to a cancel instead
        /// of waiting until the next timeline yield to check to see if they are
        /// going to be cancelled later on.
        /// </summary>
        /// <returns>true if it was cancelled by an external source</returns>
        public virtual bool CheckForCancelAndCleanup()
        {
            bool result = false;
            // Check to see if we've been cancelled
            if (InstanceActor.HasExitReason(ExitReason.CancelExternal))
            {
                // Being cancelled from outside releases the target at once rather than at the next
                // timeline yield.
                CleanupAfterExitReason();
                result = true;
            }
            return result;
        }

        protected virtual void CleanupAfterExitReason()
        {
            if ((Target != null) && Target.IsActorUsingMe(InstanceActor))
            {
                StandardExit();
            }
        }

        public bool AutoSolve
        {
            get
            {
                return mAutonomySearchType == AutonomySearchType.BuffAutoSolve;
            }
        }

        public virtual bool IsRejected
        {
            get
            {
                return false;
            }
        }

        private List<DreamsAndPromises.DreamNames> mExcludedDreams;

        public List<DreamsAndPromises.DreamNames> ExcludedDreams
        {
            get
            {
                // Built lazily on first read, so subclasses fill it through AddExcludedDreams just
                // once per instance.
                if (mExcludedDreams == null)
                {
                    mExcludedDreams = new List<DreamsAndPromises.DreamNames>();
                    AddExcludedDreams(mExcludedDreams);
                }
                return mExcludedDreams;
            }
        }

        protected virtual void AddExcludedDreams(ICollection<DreamsAndPromises.DreamNames> excludedDreams)
        {
        }

        /// <summary>
        /// Prevent this interaction from being favored when constraining autonomous dreams
        /// </summary>
        /// <param name="excludedDream"></param>
        public void AddExcludedDream(DreamsAndPromises.DreamNames excludedDream)
        {
            // Keeps the list free of duplicates.
            if (!ExcludedDreams.Contains(excludedDream))
            {
                ExcludedDreams.Add(excludedDream);
            }
        }

        /// <summary>
        /// Remove the flag on the interaction that disallows it from being used in
        /// autonomous dreams
        /// </summary>
        /// <param name="excludedDream"></param>
        public void RemoveExcludedDream(DreamsAndPromises.DreamNames excludedDream)
        {
            ExcludedDreams.Remove(excludedDream);
        }

        /// <summary>
        /// Checks to see if this interaction's priority is considerably higher
        /// then another's
        /// </summary>
        /// <param name="otherScore">The other interaction's score, put in as
        /// a float</param>
        /// <returns>True if the other score considerably higher</returns>
        public bool ScoreIsConsiderablyHigher(float otherScore)
        {
            // Example: with a ratio of 1.5 and another score of 10, this priority must be above
            // 15.
            return (this.mPriority.Value > 
                (otherScore * Sims3.Gameplay.Autonomy.Autonomy.MinInterruptabilityRatio)); 
        }

        /// <summary>
        /// Used mostly for debugging purposes, returns a string of important
        /// information about the interaction
        /// </summary>
        /// <returns>The object's pair and score information</returns>
        public override string ToString()
        {
            return (InteractionObjectPair.ToString() + "(" + mPriority.Value + ")"); 
        }

        /// <summary>
        /// Clone will clone the current interaction and return a new copy of the
        /// interaction instance that's new.
        /// </summary>
        /// <returns>
        /// A cloned interaction
        /// </returns>
        public InteractionInstance Clone()
        {
            InteractionInstanceParameters parameters = GetInteractionParameters();

            return InteractionDefinition.CreateInstanceFromParameters(ref parameters);
        }

        /// <summary>
        /// This function determines if there is an interaction running that affects
        /// the desired satiable motive in a way desirable.
        /// </summary>
        /// <param name="satiableMotive"> The motive that we would like to go up</param>
        /// <returns>
        /// True if another interaction is filling up the motive
        /// </returns>
        public bool IsInteractionProvidingSatiableMotive(CommodityKind satiableMotive)
        {
            Sim actor = InstanceActor;
            Motive motive = actor.Motives.GetMotive(satiableMotive);
            if (motive == null)
            {
                return false;
            }

            // Determine if the motive is at a soft ceiling, or is not motivated to be
            //  filled.
            float motiveValue = motive.Value;
            float testValue = motiveValue;
            // For temperature, a positive value is mirrored to negative before the ceiling test,
            // so the test checks how far it is from neutral in either direction.
            if ((satiableMotive == CommodityKind.Temperature) && (motiveValue > 0))
            {
                testValue = -motiveValue;
            }
            // A motive at its maximum, or tuned as insatiable, is never counted as being filled.
            if ((testValue == motive.Tuning.Max) || (motive.Tuning.Insatiable))
            {
                return false;
            }

            // Determine if the interactions is motivated to be filled.
            bool isProvidingSatiableMotive = false;
            foreach (CommodityChange commodityChange in mActiveCommodityChanges)
            {
                if (commodityChange.Commodity == satiableMotive)
                {
                    if (satiableMotive == CommodityKind.Temperature)
                    {
                        // For temperature, moving toward zero is filling: a warm Sim needs a
                        // negative change and a cold Sim a positive one.
                        if (motiveValue > 0)
                        {
                            isProvidingSatiableMotive = commodityChange.Value < 0;
                        }
                        else
                        {
                            isProvidingSatiableMotive = commodityChange.Value > 0;
                        }
                    }
                    else
                    {
                        isProvidingSatiableMotive = commodityChange.Value > 0;
                    }
                    // Only the first active change for this commodity is looked at.
                    break;
                }
            }
            return isProvidingSatiableMotive;
        }

        /// <summary>
        /// This function determines if the current interaction is providing
        /// a benefit. The current implementation looks to see if a skill is being
        /// gained in the interaction or a satiable motive is increasing.
        /// </summary>
        /// <returns>
        /// True if the interaction is staying around to provide a benefit.
        /// </returns>
        public bool IsInteractionProvidingBenefit()
        {
            Sim actor = InstanceActor;
            if (actor != null)
            {
                // Any shape change counts as a benefit before the commodity checks.
                if (actor.HasShapeDelta()) return true;
                foreach (CommodityChange commodityChange in mActiveCommodityChanges)
                {
                    if (CommodityTest.IsSkill(commodityChange.Commodity))
                    {
                        SkillNames skillName;
                        if (SkillManager.SkillCommodityMap.TryGetValue(commodityChange.Commodity,
                            out skillName))
                        {
                            Skill skill = actor.SkillManager.GetElement(skillName);
                            // Hidden skills, maxed skills and skills with no gain rate give no
                            // benefit.
                            if ((skill != null) && (!skill.IsHiddenSkill()) && (skill.SkillLevel < skill.MaxSkillLevel)
                                && (skill.SkillGainRate > 0.0f))
                            {
                                return true;
                            }
                        }
                    }
                    else if (CommodityTest.IsMotive(commodityChange.Commodity) && !CommodityTest.IsTrait(commodityChange.Commodity))
                    {
                        Motive motive = actor.Motives.GetMotive(commodityChange.Commodity);
                        if (motive != null)
                        {
                            if ((motive != null) && (commodityChange.Value > 0) &&
                                (!motive.Tuning.Insatiable) && (motive.Value < motive.Tuning.Max))
                            {
                                return true;
                            }
                        }
                    }
                }
                Book bookTarget = Target as Book;
                // Keep reading until the book has been read
                if ((bookTarget != null) && (!Book.HasBeenRead(actor, bookTarget.Data.ID)))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Determines whether or not the interaction should consider exiting
        /// early due to the owner's fun. While this property is set to true by default,
        /// we would probably want to override this for looping interactions like
        /// reading or watching TV.
        /// </summary>
        /// <returns>
        /// True if the fun exit system should check to see if it's appropriate
        /// for the owner to leave in the middle of this interaction
        /// </returns>
        public virtual bool DoFunExit()
        {
            Tradeoff tradeoff = InteractionObjectPair.Tuning.mTradeoff;
            return tradeoff.FunExit;
        }

        /// <summary>
        /// Determines whether or not the interaction should consider exiting
        /// early due to the owner's mood going too low. While this property is set to 
        /// true by default, we would probably want to override this for looping 
        /// interactions like reading or watching TV.
        /// </summary>
        /// <returns>
        /// True if the mood exit system should check to see if it's appropriate
        /// for the owner to leave in the middle of this interaction
        /// </returns>
        public virtual bool DoStressExit()
        {
            Tradeoff tradeoff = InteractionObjectPair.Tuning.mTradeoff;
            return tradeoff.StressExit && InstanceActor.Motives.StressExitCheck();
        }
        #endregion

        #region Helper properties
        private bool mCancelled;
        public bool Cancelled
        {
            get
            {
                return mCancelled;
            }
            set
            {
                mCancelled = value;
            }
        }

        public ExitReason CancelledReason;

        public Sim InstanceActor
        {
            get
            {
                return (mInstanceActor as Sim);
            }

            set
            {
                mInstanceActor = value;
            }
        }

        public object IInstanceActor
        {
            get
            {
                return mInstanceActor;
            }

            set
            {
                InstanceActor = value as Sim;
            }
        }

        private object mInstanceActor;

        /// <summary>
        /// A unique identitifer for this interaction instance, but may not be
        /// the same as its group Id.
        /// </summary>
        public ulong Id
        {
            get
            {
                return mId;
            }

            set
            {
                mId = value;
            }
        }

        private ulong mId;

        /// <summary>
        /// A unique identifier for the interaction instance's group. Certain
        /// cleanup code that's executed when an interaction is removed from
        /// the queue shouldn't be executed when an interaction is removed from
        /// the queue due to a continuation being pushed on
        /// </summary>
        public ulong GroupId
        {
            get
            {
                return mGroupId;
            }

            set
            {
                mGroupId = value;
            }
        }

        private ulong mGroupId;

        /// <summary>
        /// Makes it so interaction can't be canceled while routing.
        /// </summary>
        public bool MustRun
        {
            get
            {
                return mMustRun;
            }

            set
            {
                // Only a change fires anything; the priority callback runs only when MustRun is
                // turned off.
                if (mMustRun != value)
                {
                    mMustRun = value;
                    if(!mMustRun)
                    {
                        OnPriorityChanged();
                    }
                }
            }
        }

        public bool mMustRun;
        public InteractionPriorityChanged InteractionPriorityChangedCallback;

        public bool Autonomous
        {
            get
            {
                return HasFlags(InteractionFlags.Autonomous);
            }
        }

        /// <summary>
        /// This function determines if the interaction is effectively autonomous.
        /// A lot of interactions call SetAutonomous(), rather than setting the autonomous
        /// flag in an interaction instance parameter, that this code cannot easily
        /// tell whether a interaction has effectively been run autonomously. This will
        /// give the call new information about the true nature of this interaction.
        /// </summary>
        public bool EffectivelyAutonomous
        {
            get
            {
                // Read from the rebuilt parameters, so flags set by SetAutonomous also count, not
                // just the Autonomous flag.
                InteractionInstanceParameters p = GetInteractionParameters();
                return p.EffectivelyAutonomous;
            }
        }

        public bool CancellableByPlayer
        {
            get
            {
                return !HasFlags(InteractionFlags.Uncancellable);
            }

            set
            {
                SetFlags(InteractionFlags.Uncancellable, !value);
            }
        }

        public bool WasInventoryStackOfObjectsPicked
        {
            get
            {
                return HasFlags(InteractionFlags.InventoryStack);
            }

            private set
            {
                SetFlags(InteractionFlags.InventoryStack, value);
            }
        }

        public void SetAutonomous()
        {
            SetFlags(InteractionFlags.ForceAutonomous, true);
        }

        public bool PartOfGoHereSituation
        {
            get
            {
                return HasFlags(InteractionFlags.PartOfGoHereWithSituation);
            }

            set
            {
                SetFlags(InteractionFlags.PartOfGoHereWithSituation, value);
            }
        }

        private bool HasFlags(InteractionFlags test)
        {
            // True only when every bit in test is set.
            return ((mFlags & test) == test);
        }

        private void AddFlags(InteractionFlags add)
        {
            mFlags |= add;
        }

        private void RemoveFlags(InteractionFlags remove)
        {
            mFlags &= ~remove;
        }

        /// <summary>
        /// set/reset the flags specified depending on the boolean value.
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="add"></param>
        private void SetFlags(InteractionFlags flags, bool add)
        {
            if (add)
            {
                mFlags |= flags;
            }
            else
            {
                mFlags &= ~flags;
            }
        }

        private void SetFlags(InteractionFlags mask, InteractionFlags values)
        {
            // Only bits inside the mask change. Example: mask 0110 with values 1010 on flags 0001
            // gives 0001 | 0010 = 0011.
            mFlags &= ~mask; // clear the flags specified in the mask
            values &= mask; // unset any bits in the value not specified in the mask
            mFlags |= values; // combine with the values...
        }
        #endregion

        #region Persistence
        /// <summary>
        /// Loads a previous value of the "Autonomous" flag.  This must still
        /// be available even though the flag is no longer loaded/saved the
        /// same way for all existing objects that may have versions persisted.
        /// </summary>
        /// <param name="value"></param>
        [LoadField("Autonomous")]
        private void LoadFieldAutonomous(bool value)
        {
            // An old saved Autonomous value sets or clears both autonomy flags together.
            SetFlags(InteractionFlags.Autonomous | InteractionFlags.ForceAutonomous, value);
        }

        /// <summary>
        /// Loads a previous value of the "CancellableByPlayer" flag.  This must
        /// still be available even though the flag is no longer loaded/saved the
        /// same way for all existing objects that may have versions persisted.
        /// </summary>
        /// <param name="value"></param>
        [LoadField("CancellableByPlayer")]
        private void LoadFieldCancellableByPlayer(bool value)
        {
            // Goes through the property so the saved value ends up stored as the inverse
            // Uncancellable flag.
            CancellableByPlayer = value;
        }

        [LoadField("WasInventoryStackOfObjectsPicked")]
        private void LoadFieldWasInventoryStackOfObjectsPicked(bool value)
        {
            WasInventoryStackOfObjectsPicked = value;
        }
        #endregion

        #region Selections
        /// <summary>
        /// Always returns either a valid selected object, or null.
        /// </summary>
        /// <returns>A selected object.</returns>
        public object GetSelectedObject()
        {
            // Destroyed game objects are removed before reading, so a destroyed object is never
            // returned.
            PruneSelectedObjects();
            if ((mSelectedObjects != null) && mSelectedObjects.Count > 0)
            {
                return mSelectedObjects[0];
            }

            return null;
        }

        public List<object> SelectedObjects
        {
            get
            {
                PruneSelectedObjects();
                return mSelectedObjects;
            }

            set
            {
                mSelectedObjects = value;
            }
        }

        public List<Sim> GetSelectedObjectsAsSims()
        {
            // Checks the raw field, then reads through the property, which prunes destroyed
            // objects first; the list may hold non-GameObject items, and the loop casts each item.
            if (mSelectedObjects == null)
            {
                return null;
            }

            List<Sim> sims = null;
            foreach (GameObject obj in this.SelectedObjects)
            {
                if (obj is Sim)
                {
                    // The result list is made only on the first match, so no Sims gives null
                    // rather than an empty list.
                    Lazy.Add<List<Sim>, Sim>(ref sims, obj as Sim);
                }
            }
            return sims;
        }

        public List<SimDescription> GetSelectedObjectsAsSimDescriptions()
        {
            if (SelectedObjects == null)
            {
                return null;
            }

            List<SimDescription> results = null;
            foreach (GameObject obj in SelectedObjects)
            {
                if (obj is Sim)
                {
                    Lazy.Add<List<SimDescription>, SimDescription>(ref results, (obj as Sim).SimDescription);
                }
            }
            return results;
        }

        private void PruneSelectedObjects()
        {
            if (mSelectedObjects != null)
            {
                // Walks backward so RemoveAt does not shift items still to be checked.
                for (int i = mSelectedObjects.Count - 1; i >= 0; i--)
                {
                    GameObject obj = mSelectedObjects[i] as GameObject;
                    if (obj != null && obj.HasBeenDestroyed)
                    {
                        mSelectedObjects.RemoveAt(i);
                    }
                }
            }
        }

        private List<object> mSelectedObjects;
        #endregion

        #region Target Access

        public IGameObject Target
        {
            get
            {
                return InteractionObjectPair.Target;
            }
        }

        public InteractionDefinition InteractionDefinition
        {
            get
            {
                if (InteractionObjectPair != null)
                {
                    return InteractionObjectPair.InteractionDefinition;
                }

                return null;
            }
        }

        public bool SatisfiesCommodity(CommodityKind commodity)
        {
            Tradeoff tradeoff = InteractionObjectPair.Tradeoff;
            return ((tradeoff != null) && tradeoff.SatisfiesCommodity(commodity));
        }

        public virtual InteractionInstance LinkedInteractionInstance
        {
            get
            {
                return mLinkedInteractionInstance;
            }

            set
            {
                // Setting a link also points the partner back at this instance; clearing it clears
                // the partner's back-link too.
                if (value != null)
                {
                    value.mLinkedInteractionInstance = this;
                }
                else if (mLinkedInteractionInstance != null)
                {
                    mLinkedInteractionInstance.mLinkedInteractionInstance = null;
                }

                // Linking to a new partner does not clear the old partner's back-link; clear the
                // link first to drop it.
                mLinkedInteractionInstance = value;
            }
        }

        private InteractionInstance mLinkedInteractionInstance;
        #endregion

        #region Priority access

        public virtual List<MotiveDelta> MotiveDeltas
        {
            get
            {
                return mMotiveDeltas;
            }
        }

        /// <summary>
        /// For if the interaction has motive deltas to apply. Motive deltas are
        /// processed during the interaction's UpdateLoop()
        /// </summary>
        public bool HasMotiveDelta
        {
            get
            {
                return (mMotiveDeltas.Count > 0);
            }
        }

        /// <summary>
        /// A function to determine how long the current interaction has been running,
        /// in real-time hours. This is useful for determining whether it's appropriate
        /// to think about a fun exit. In many cases we want to wait awhile before
        /// considering a fun exit.
        /// </summary>
        public bool HasInteractionBeenRunningLongEnoughToConsiderFunExit
        {
            get
            {
                // Elapsed time since StartInteraction set InteractionStartedAt; before that it
                // counts from time zero.
                float hoursInteractionRunning = SimClock.ElapsedTime(TimeUnit.Hours, InteractionStartedAt);
                return (hoursInteractionRunning >
                    Sims3.Gameplay.Autonomy.Autonomy.InteractionTimeBeforeConsideringFunExit);
            }
        }

        protected void OnPriorityChanged()
        {
            if (InteractionPriorityChangedCallback != null)
            {
                InteractionPriorityChangedCallback();
            }
        }

        protected InteractionPriority mPriority = new InteractionPriority();


        /// <summary>
        /// Get or set the current priority instance from an interaction.
        /// </summary>
        /// <note> in order to trigger callback which is supposed to happen,
        /// we need to set new priorities with the methods provided! </note>
        public InteractionPriority GetPriority()
        {
            return mPriority;
        }

        public void SetPriority(InteractionPriorityLevel priorityLevel)
        {
            // A new priority object is made rather than changing the old one, so anyone holding
            // the previous one keeps its values.
            mPriority = new InteractionPriority(priorityLevel);
            OnPriorityChanged();
        }

        public void SetPriority(InteractionPriorityLevel level, float value)
        {
            mPriority = new InteractionPriority(level, value);
            OnPriorityChanged();
        }

        public void SetPriority(InteractionPriority priority)
        {
            SetPriority(priority.Level, priority.Value);
        }


        public void LowerPriority()
        {
            // Changes the value in place without creating a new priority, then fires the callback;
            // the level stays the same.
            mPriority.Value--;
            OnPriorityChanged();
        }

        public void RaisePriority()
        {
            mPriority.Value++;
            OnPriorityChanged();
        }

        /// <summary>
        /// Removes the interaction from the target, allowing the interaction to still 
        /// run until it is cancelled.  The interaction must delete any additional
        /// objects in its run function.  If you do use this method you MUST override
        /// GetTargetPosition
        /// </summary>
        public virtual void DetachFromTarget()
        {
            if (Target != null)
            {
                // The position is saved before the target is cleared, because GetTargetPosition
                // falls back to it afterwards.
                mSavedTargetPosition = GetTargetPosition();
                if (Target.IsActorUsingMe(InstanceActor))
                {
                    Target.RemoveFromUseList(InstanceActor);
                }

                // Immediate interactions skip reference-list removal, matching how they never add
                // themselves to the running stack.
                if (!(this is IImmediateInteraction))
                {
                    Target.RemoveFromReferenceList(InstanceActor);
                    Target.RemoveFromRoutingReferenceList(InstanceActor);
                }
                // The pair is cloned before its target is cleared, so other holders of the
                // original pair keep their target.
                InteractionObjectPair = (InteractionObjectPair) InteractionObjectPair.Clone();
                InteractionObjectPair.ClearTarget();
            }
        }
        #endregion

        #region Tones

        private List<Tone> mAvailableTones;
        private Tone mCurrentTone;
        private bool mToneActive;
        private bool mUpdateCaption;
        private bool mForceUpdateQueue;

        public bool UpdateCaption
        {
            get
            {
                return mUpdateCaption;
            }

            set
            {
                mUpdateCaption = value;
            }
        }

        public ITone CurrentITone
        {
            get
            {
                return mCurrentTone;
            }

            set
            {
                // A UI-set tone does not force a queue refresh, while the CurrentTone setter alone
                // sets the flag first; clearing it afterwards cancels that.
                this.CurrentTone = value as Tone;
                mForceUpdateQueue = false;
            }
        }

        public Tone CurrentTone
        {
            get
            {
                return mCurrentTone;
            }

            set
            {
                if (mCurrentTone != value)
                {
                    mForceUpdateQueue = true;
                    // A tone outside the available list, or null, clears the current tone rather
                    // than being ignored.
                    if ((value != null) && (mAvailableTones != null) && mAvailableTones.Contains(value))
                    {
                        SetCurrentTone(value);
                    }
                    else
                    {
                        SetCurrentTone(null);
                    }
                }
            }
        }

        public List<InteractionToneDisplay> AvailableTonesForDisplay()
        {
            List<InteractionToneDisplay> listOfDisplayTones = new List<InteractionToneDisplay>();

            // If none returns none.
            if (mAvailableTones == null)
            {
                // Null means the interaction offers no tones; an empty result is also returned as
                // null below, so callers check for only one case.
                return null;
            }

            // Get their captions.
            foreach (Tone tone in mAvailableTones)
            {
                StringDelegate reason;
                bool valid = tone.Test(this, out reason);

                // Show the tone if it is available or has a reason to be greyed out.
                if (valid || (reason != null))
                {
                    listOfDisplayTones.Add(new InteractionToneDisplay(tone, reason, valid));

                    // The tones tutorial fires for every tone shown, but not for these two
                    // interaction kinds.
                    if (!(this is Sims3.Gameplay.Core.Terrain.GoHere || this is Sims3.Gameplay.ActiveCareer.ActiveCareers.ILifeguardInteraction))
                    {
                        Tutorialette.TriggerLesson(Lessons.Tones, InstanceActor);
                    }
                }
            }

            if (listOfDisplayTones.Count == 0)
            {
                listOfDisplayTones = null;
            }

            return listOfDisplayTones;
        }

        public void SetAvailableTones(IEnumerable<Tone> newTones)
        {
            // If none we are done.
            if (newTones == null)
            {
                // The current tone must be cleared while mAvailableTones is still set, because
                // SetCurrentTone reads that list when a tone is active.
                SetCurrentTone(null);
                mAvailableTones = null;
                return;
            }

            // Check if the tone has been removed or changed.  If it was we need
            // to clear it.
            if (mCurrentTone != null)
            {
                bool found = false;

                foreach (Tone tone in newTones)
                {
                    if (mCurrentTone == tone)
                    {
                        found = true;
                        break;
                    }
                }

                // A current tone missing from the new set is ended before the list is replaced, so
                // no tone outside the available list stays current.
                if (!found)
                {
                    SetCurrentTone(null);
                }
            }

            // Store all the new tones.
            if (mAvailableTones == null)
            {
                mAvailableTones = new List<Tone>();
            }
            else
            {
                mAvailableTones.Clear();
            }

            mAvailableTones.AddRange(newTones);
        }

        private void SetCurrentTone(Tone tone)
        {
            // While a tone is active, a switch ends the old tone's effect and begins the new one;
            // while inactive, only the selection callbacks run and Begin is left for ActivateTone.
            if (mToneActive)
            {
                mToneActive = false;
                if (mCurrentTone != null)
                {
                    mCurrentTone.OnSelectionEnd(this);
                    // The incoming tone is passed to End so the old tone knows what replaces it;
                    // SetToneStatus passes null instead.
                    mCurrentTone.End(this, tone);
                }

                // mAvailableTones is dereferenced here, so a tone must not be active while the
                // available list is null; SetAvailableTones(null) clears the current tone before
                // dropping the list.
                if (!mAvailableTones.Contains(tone))
                {
                    tone = null;
                }

                // With the tone active, reselecting the same tone still runs End and then Begin,
                // unlike the inactive branch, which does nothing when the tone is unchanged.
                mCurrentTone = tone;

                mToneActive = true;
                if (tone != null)
                {
                    mCurrentTone.OnSelectionBegin(this);
                    tone.Begin(this);
                }
            }
            else if (mCurrentTone != tone)
            {
                if (mCurrentTone != null)
                {
                    mCurrentTone.OnSelectionEnd(this);
                }

                mCurrentTone = tone;

                if (mCurrentTone != null)
                {
                    mCurrentTone.OnSelectionBegin(this);
                }
            }
        }

        protected void ActivateTone()
        {
            SetToneStatus(true);
        }

        protected void DeactivateTone()
        {
            SetToneStatus(false);
        }

        private void SetToneStatus(bool active)
        {
            // Repeated activate or deactivate calls do nothing, so Begin and End are never called
            // twice in a row for the same tone.
            if (mToneActive != active)
            {
                if (mCurrentTone != null)
                {
                    if (active)
                    {
                        mCurrentTone.Begin(this);
                    }
                    else
                    {
                        mCurrentTone.End(this, null);
                    }
                }

                mToneActive = active;
            }
        }

        /// <summary>
        /// The update loop is mostly used for executing tones
        /// </summary>
        public void UpdateLoop()
        {
            bool needUpdate = false;
            
            // Update the current tone.
            if((mCurrentTone != null) && mToneActive) {
                mCurrentTone.Update(this);
            }

            // A finished stage only requests an exit; the interaction itself must watch for the
            // StageComplete exit reason.
            if((ActiveStage != null) && (ActiveStage.IsComplete(this))) {
                InstanceActor.AddExitReason(ExitReason.StageComplete);
                needUpdate = true;
            }

            if(InteractionObjectPair.Tuning != null) {

                // FunExit. This is only used for looping interactions.
                if (DoFunExit())
                {
                    // The name reads backwards: this is true when the interaction is NOT currently
                    // raising Fun; that value picks the good or bad fun exit.
                    bool isInteractionProvidingFunBool =
                        !IsInteractionProvidingSatiableMotive(CommodityKind.Fun);
                    if (InstanceActor.Motives.FunExitCheck(this, isInteractionProvidingFunBool, Autonomous))
                    {
                        // Figure out which exit reason we should use:
                        ExitReason exitReason = isInteractionProvidingFunBool
                            ? ExitReason.FunExitGood : ExitReason.FunExitBad;
                        InstanceActor.AddExitReason(exitReason);
                        // Returning skips the stress and timeout checks and the queue refresh for
                        // this tick.
                        return;
                    }
                    else if (!IsInteractionProvidingBenefit())
                    {
                        // I am still running, but it's not providing me a benefit.  
                        if (Autonomous || mPriority.Level <= InteractionPriorityLevel.Autonomous)
                        {
                            // If this is an autonmous interaction or it was started autonomously, then
                            // just stop it from running.
                            if (HasInteractionBeenRunningLongEnoughToConsiderFunExit)
                            {
                                InstanceActor.AddExitReason(ExitReason.Finished);
                                return;
                            }
                        }
                        else if (mPriority.Level == InteractionPriorityLevel.UserDirected
                            && mPriority.Value != float.MinValue)
                        {
                            // This is basically just an effect to move the autonomy to do
                            // something better than these guys on the queue
                            mPriority.Value = float.MinValue;
                        }
                    }
                }                

                // StressExit. This is only used for looping interactions.
                if (DoStressExit())
                {
                    InstanceActor.AddExitReason(ExitReason.MoodFailure);
                }

                // Autonomous interactions with fun or stress exits are capped by a time limit,
                // except while local autonomy is running.
                if ((Autonomous || mPriority.Level <= InteractionPriorityLevel.Autonomous) &&
                    !InstanceActor.Autonomy.IsRunningLocalAutonomy) 
                {
                    Tradeoff tradeoff = InteractionObjectPair.Tuning.mTradeoff;                
                    if (tradeoff.FunExit || tradeoff.StressExit)
                    {
                        // When we are running random autonomous interactions, just run them for a 
                        // few hours and move on.  Using fun check and stress check isn't accurate for
                        // all interactions, so we don't want to use it for more random interactions.
                        if (SimClock.ElapsedTime(TimeUnit.Hours, InteractionStartedAt) > 
                            Sims3.Gameplay.Autonomy.Autonomy.TimeoutForFunOrStressInteractions)
                        {
                            InstanceActor.AddExitReason(ExitReason.Finished);
                        }
                    }
                }
            }

            // The queue is refreshed only when a stage completed or a tone was changed through
            // CurrentTone, and the flag is reset so the refresh fires once.
            if(needUpdate || mForceUpdateQueue) {
                InstanceActor.InteractionQueue.FireQueueChanged();
                mForceUpdateQueue = false;
            }

            OccultImaginaryFriend.InteractionUpdateLoop(this);
        }


        protected delegate void ActiveStageChangedCallback(Stage oldStage, Stage newStage);

        public void StartStages()
        {
            if (mStages != null)
            {
                foreach (Stage stage in mStages)
                {
                    if (stage != null)
                    {
                        // Timed stages are only started when they are the active stage
                        if (stage is TimedStage && stage != ActiveStage) {
                            continue;
                        }
                        stage.Start();
                    }
                }
            }
        }

        public List<IStage> IStages
        {
            get
            {
                if (mStages != null)
                {
                    List<IStage> iStages = new List<IStage>();
                    foreach (Stage stage in mStages)
                    {
                        iStages.Add(stage);
                    }
                    return iStages;
                }
                return null;
            }
        }

        /// <summary>
        /// Property setter for stages.
        /// </summary>
        public List<Stage> Stages
        {
            set
            {
                SetStages(value);
            }
        }

        /// <summary>
        /// This can be called to set what stages the interaction has.  This
        /// will call the progress meter helper to make sure that the UI
        /// is updated.  This also needs to be called if the ActiveStage
        /// property is going to be changed to a new stage.
        /// </summary>
        /// <param name="stages">ICollection of stages for this interaction</param>
        public void SetStages(ICollection<Stage> stages)
        {
            if (stages == null)
            {
                mStages = null;
                mActiveStage = null;
                return;
            }

            if (mStages != null)
            {
                // The list is reused, so a caller that passed mStages itself would find it emptied
                // before AddRange.
                mStages.Clear();
            }
            else
            {
                mStages = new List<Stage>();
            }

            mStages.AddRange(stages);

            // The active stage is kept when it is still in the new set; otherwise the first stage
            // becomes active, or none for an empty set.
            if ((mActiveStage == null) || (!mStages.Contains(mActiveStage)))
            {
                mActiveStage = (mStages.Count == 0) ? null : mStages[0];
            }
        }

        public IList<Stage> GetStages()
        {
            return mStages;
        }

        protected List<Stage> mStages;

        public IStage ActiveIStage
        {
            get
            {
                return mActiveStage;
            }

            set
            {
                this.ActiveStage = value as Stage;
            }
        }

        /// <summary>
        /// Gets or sets the currently active stage for this interaction
        /// </summary>
        public Stage ActiveStage
        {
            get
            {
                return mActiveStage;
            }
            set
            {
                // A stage outside the current list is ignored; null always clears the active
                // stage. The callback sees the old and the new stage before the switch.
                if ((value != mActiveStage) && ((value == null) || ((mStages != null) && mStages.Contains(value))))
                {
                    if (mActiveStageChangedCallback != null)
                    {
                        mActiveStageChangedCallback(mActiveStage, value);
                    }
                    mActiveStage = value;

                    // A timed stage set before StandardEntry is not started here; StartStages
                    // covers that case.
                    if (mActiveStage is TimedStage && StandardEntryCalled)
                    {
                        mActiveStage.Start();
                    }
                }
            }
        }

        private Stage mActiveStage;
        protected ActiveStageChangedCallback mActiveStageChangedCallback;

        #endregion

        #region Commodity Updates

        private Dictionary<SkillNames, float> mSkillMultipliers;

        /// <summary>
        /// Begins and immediately ends all commodity updates as succeeded.
        /// </summary>
        public void DoCommodityUpdates()
        {
            // Both steps run at once, so ImmediateDelta outputs apply straight away and continuous
            // gains start and stop with no time between.
            BeginCommodityUpdates();
            EndCommodityUpdates(true);
        }

        /// <summary>
        /// Determines if this interactions tradeoff has a commodity update.
        /// </summary>
        public bool HasCommodityUpdate(CommodityKind k)
        {
            // Checks the tuned outputs, not the running ones, so the answer does not depend on
            // whether Begin was called.
            InteractionTuning tuning = InteractionObjectPair.Tuning;

            if ((tuning != null) && (tuning.mTradeoff != null))
            {
                foreach (CommodityChange c in tuning.mTradeoff.mOutputs)
                {
                    if (c.Commodity == k) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Begins all commodity updates that are appropriate at the time of
        /// the call. This is typically at Startup() for besteffort interactions.
        /// For WorkForWalls type interactions follow with an EndCommodityUpdates()
        /// call before exit the Run() function.
        /// </summary>
        public void BeginCommodityUpdatesAccountingForAcademicPerformance(List<AcademicDegreeNames> namesNeeded)
        {
            InteractionTuning tuning = InteractionObjectPair.Tuning;

            // Add updates to any tradeoffs
            if ((tuning != null) && (tuning.mTradeoff != null))
            {
                bool allowPraiseAutonomous = tuning.mTradeoff.AllowPraiseAutonomousReinforcement;
                bool allowScoldAutonomous = tuning.mTradeoff.AllowScoldAutonomousReinforcement;
                foreach (CommodityChange commodity in tuning.mTradeoff.mOutputs)
                {
                    // Academic performance is skipped only for a Sim with a defined degree that is
                    // not in namesNeeded; Sims without a degree still get it.
                    bool pauOverride = (commodity.Commodity == CommodityKind.AcademicPerformance) &&
                        (InstanceActor.OccupationAsAcademicCareer != null) &&
                        (InstanceActor.OccupationAsAcademicCareer.DegreeInformation != null) &&
                        (InstanceActor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName != AcademicDegreeNames.Undefined) &&
                        (!namesNeeded.Contains(InstanceActor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName));

                    // Academic performance only counts toward the degrees that need it.
                    if (!pauOverride)
                    {
                        BeginCommodityUpdate(commodity, 1, allowPraiseAutonomous, allowScoldAutonomous);
                    }
                }
            }

            // Every Begin-all variant also activates the tone, which the single-commodity Begin
            // does not.
            ActivateTone();
        }

        public void BeginCommodityUpdates()
        {
            InteractionTuning tuning = InteractionObjectPair.Tuning;

            // Add updates to any tradeoffs
            if ((tuning != null) && (tuning.mTradeoff != null))
            {
                bool allowPraiseAutonomous = tuning.mTradeoff.AllowPraiseAutonomousReinforcement;
                bool allowScoldAutonomous = tuning.mTradeoff.AllowScoldAutonomousReinforcement;
                foreach (CommodityChange commodity in tuning.mTradeoff.mOutputs)
                {
                    BeginCommodityUpdate(commodity, 1, allowPraiseAutonomous, allowScoldAutonomous);
                }
            }

            ActivateTone();
        }

        public void BeginCommodityUpdates(float multiplier)
        {
            InteractionTuning tuning = InteractionObjectPair.Tuning;

            // Add updates to any tradeoffs
            if ((tuning != null) && (tuning.mTradeoff != null))
            {
                bool allowPraiseAutonomous = tuning.mTradeoff.AllowPraiseAutonomousReinforcement;
                bool allowScoldAutonomous = tuning.mTradeoff.AllowScoldAutonomousReinforcement;
                foreach (CommodityChange commodity in tuning.mTradeoff.mOutputs)
                {
                    BeginCommodityUpdate(commodity, multiplier, allowPraiseAutonomous, allowScoldAutonomous);
                }
            }

            ActivateTone();
        }

        /// <summary>
        /// Allows routines to begin exactly one commodity update.
        /// </summary>
        /// <param name="k">Commodity to begin</param>
        /// <param name="multiplier">Multiplier to use to update the commodity</param>
        /// <remarks>
        /// NOTE: this method can lead to very vulnerable updates. Is another 
        /// variable that some other function can (now or in the future) end
        /// without knowing about the other functions that this routine would
        /// read from. Use with caution.
        /// </remarks>
        public void BeginCommodityUpdate(CommodityKind k, float multiplier)
        {
            InteractionTuning tuning = InteractionObjectPair.Tuning;

            // Add updates to any tradeoffs
            if ((tuning != null) && (tuning.mTradeoff != null))
            {
                bool allowPraiseAutonomous = tuning.mTradeoff.AllowPraiseAutonomousReinforcement;
                bool allowScoldAutonomous = tuning.mTradeoff.AllowScoldAutonomousReinforcement;
                foreach (CommodityChange commodity in tuning.mTradeoff.mOutputs)
                {
                    if (commodity.Commodity == k)
                    {
                        BeginCommodityUpdate(commodity, multiplier, allowPraiseAutonomous, allowScoldAutonomous);
                        // Only the first tuned output of this kind is begun.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the update value for a commodity change for an interaction. This
        /// does not take into account mutiplier modifications for skill gain rates
        /// like the BeginSkillUpdate does, so it should not be used for setting
        /// the rate of skill gain.
        /// </summary>
        /// <param name="k">The commodity to get the update for</param>
        /// <returns></returns>
        public float GetCommodityUpdate(CommodityKind k)
        {
            return this.GetCommodityUpdate(k, false);
        }

        /// <summary>
        /// Gets the update value for a commodity change for an interaction. This
        /// does not take into account mutiplier modifications for skill gain rates
        /// like the BeginSkillUpdate does, so it should not be used for setting
        /// the rate of skill gain.
        /// </summary>
        /// <param name="k">The commodity to get the update for</param>
        /// <returns></returns>
        public float GetCommodityUpdate(CommodityKind k, bool advertisedValue)
        {
            // Running changes win over tuning; the advertised value is the constant part,
            // otherwise the full value.
            foreach (CommodityChange c in mActiveCommodityChanges)
            {
                if (c.Commodity == k)
                {
                    if (advertisedValue)
                    {
                        return c.ConstantChange;
                    }
                    return c.Value;
                }
            }

            InteractionTuning tuning = InteractionObjectPair.Tuning;

            if (tuning != null && tuning.mTradeoff != null)
            {
                foreach (CommodityChange c in tuning.mTradeoff.mOutputs)
                {
                    if (c.Commodity == k)
                    {
                        if (advertisedValue)
                        {
                            return c.ConstantChange;
                        }
                        return c.Value;
                    }
                }
            }

            // Zero is also returned for a commodity the interaction does not output at all.
            return 0;
        }

        /// <summary>
        /// Allows routines to perform ends and begins for exactly one
        /// commodity update. Useful in cases where things occur dynamically and
        /// variables the Begin() observes may change underneath it.
        /// </summary>
        /// <param name="k">Commodity to end and begin with the supplied multiplier</param>
        /// <param name="multiplier">Multiplier to use to update the commodity</param>
        /// <remarks>
        /// NOTE: this method can lead to very vulnerable updates. Is another 
        /// variable that some other function can (now or in the future) end
        /// without knowing about the other functions that this routine would
        /// read from. The begin portions will also read slightly differently
        /// differently then the initial portion, but within the context of new
        /// vulnerability. Use with caution.
        /// </remarks>
        public void ModifyCommodityUpdate(CommodityKind k, float multiplier)
        {
            // The end must come before the list removal, because EndCommodityUpdate(CommodityKind)
            // looks the change up in mActiveCommodityChanges.
            EndCommodityUpdate(k, false);
            foreach (CommodityChange c in mActiveCommodityChanges)
            {
                if (c.Commodity == k)
                {
                    // Removing inside the foreach is followed straight away by break, so the
                    // enumerator is not advanced after the list has changed.
                    mActiveCommodityChanges.Remove(c);
                    break;
                }
            }

            // The restart reads the tuning again rather than the removed clone, so any
            // per-instance state held on the old clone is lost.
            BeginCommodityUpdate(k, multiplier);
        }

        /// <summary>
        /// Ends all commodity updates according to the current success status.
        /// </summary>
        /// <param name="succeeded">True if the updates succeeded, false otherwise</param>
        public void EndCommodityUpdates(bool succeeded)
        {
            // EndCommodityUpdate does not remove the entry from mActiveCommodityChanges, so
            // iterating here is not disturbed; the changes stay listed and a repeated call is a
            // no-op because the kind is no longer in mActiveCommodityUpdates.
            foreach (CommodityChange c in mActiveCommodityChanges)
            {
                EndCommodityUpdate(c, succeeded);
            }
        }

        /// <summary>
        /// End exactly one commodity update that's already been started.
        /// </summary>
        /// <param name="k">Commodity to end</param>
        /// <param name="succeeded">Whether or not the action succeeded</param>
        public void EndCommodityUpdate(CommodityKind k, bool succeeded)
        {
            // Every stored change of this kind is offered, but only the first reaches the end
            // logic, because EndCommodityUpdate(CommodityChange) returns early once the kind is no
            // longer active.
            foreach (CommodityChange c in mActiveCommodityChanges)
            {
                if (c.Commodity == k)
                {
                    EndCommodityUpdate(c, succeeded);
                }
            }
        }

        /// <summary>
        /// This function begins a commodity update using a CommodityChange instance,
        /// which indicates the details of the commodity update.
        /// </summary>
        /// <param name="c">The commodity change instance to use to determine details
        /// of what has changed in the world in this update</param>
        /// <param name="multiplier">The multiplier to affect various effects by</param>
        public void BeginCommodityUpdate(CommodityChange c, float multiplier)
        {
            BeginCommodityUpdate(c, multiplier, false, false);
        }

        /// <summary>
        /// This function begins a commodity update using a CommodityChange instance,
        /// which indicates the details of the commodity update.
        /// </summary>
        /// <param name="c">The commodity change instance to use to determine details
        /// of what has changed in the world in this update</param>
        /// <param name="multiplier">The multiplier to affect various effects by</param>
        public void BeginCommodityUpdate(CommodityChange c, float multiplier,
            bool allowPraiseAutonomous, bool allowScoldAutonomous)
        {
            // Don't allow a commodity update to be started twice.  They can be started and stopped
            // multiple times, but we don't allow Begins to be called multiple times.
            if (!mActiveCommodityUpdates.Contains(c.Commodity))
            {
                // Each Begin stores its own clone, so multipliers written into it by
                // BeginMotiveUpdate or BeginSkillUpdate never touch the shared tuning object.
                CommodityChange change = c.Clone() as CommodityChange;
                mActiveCommodityChanges.Add(change);
                mActiveCommodityUpdates.Add(change.Commodity);
                // This list is only appended to, never cleared, so a commodity begun and ended
                // several times appears several times; it answers "was this ever begun".
                mAllCommodityUpdates.Add(change.Commodity);

                // For skills
                if (CommodityTest.IsSkill(change.Commodity))
                {
                    BeginSkillUpdate(change, multiplier);
                }
                // For motives (includes traits)
                else if (CommodityTest.IsMotive(change.Commodity))
                {
                    BeginMotiveUpdate(change, multiplier);
                }

                // Feed autonomy data to the pet training subsystem.
                if (change.CommodityIsMeantForReinforcement &&
                    CommodityTest.IsTrait(change.Commodity))
                {
                    PetReinforcementManager.AddReinforceEvent(InstanceActor,
                        change.Commodity, change.mActualValue, GetInteractionName(),
                        allowPraiseAutonomous, allowScoldAutonomous);
                }
            }
        }

        /// <summary>
        /// Used to perform a motive commodity update. Continuous updates add a
        /// motive delta that is removed again when the update ends.
        /// </summary>
        /// <param name="c">Details about how this motive update should happen</param>
        /// <param name="multiplier">Multiplier to scale the updates by</param>
        private void BeginMotiveUpdate(CommodityChange c, float multiplier)
        {
            // A First-type motive output becomes a per-hour motive delta that lasts until
            // EndMotiveUpdate removes all deltas of that motive.
            if (c.mUpdateType == OutputUpdateType.First)
            {
                // DontDecreaseBelowZero turns off the delta while the motive is below zero, and
                // DontIncreaseAboveZero turns it off above zero; any other setting leaves both
                // sides on.
                bool updateNegative = (c.mUpdateAboveAndBelowZero != UpdateAboveAndBelowZeroType.DontDecreaseBelowZero);
                bool updatePositive = (c.mUpdateAboveAndBelowZero != UpdateAboveAndBelowZeroType.DontIncreaseAboveZero);
                // Set up a delta on the motive that we then reverse out again
                c.mMultiplier = multiplier;
                // Example: an output of 2 with multiplier 1.5 adds a delta of 3 per hour.
                AddMotiveDelta(c.Commodity, (c.mActualValue * multiplier),
                    updateNegative, updatePositive);
            }
            else
            {
                // Other update types only record the multiplier here; ImmediateDelta applies
                // c.Value at the end, and that value is not scaled by the multiplier in this code.
                c.mMultiplier = multiplier;
            }
        }

        /// <summary>
        /// Used to perform a skill commodity update. Continuous updates start a
        /// skill gain that is stopped again when the update ends.
        /// </summary>
        /// <param name="c">Details about how this skill update should happen</param>
        /// <param name="multiplier">Multiplier to scale the updates by</param>
        private void BeginSkillUpdate(CommodityChange c, float multiplier)
        {
            SkillNames skillName;
            if (SkillManager.SkillCommodityMap.TryGetValue(c.Commodity, out skillName))
            {
                CreateSkillMultipliersIfNecessary();
                // The multiplier is kept per skill so EndSkillUpdate can stop exactly the gain
                // rate that was started.
                if (!mSkillMultipliers.ContainsKey(skillName))
                {
                    mSkillMultipliers.Add(skillName, multiplier);
                }
                else
                {
                    mSkillMultipliers[skillName] = multiplier;
                }

                // A zero-value or ImmediateDelta skill output starts no continuous gain; the
                // multiplier stays stored so the end step can use it for an ImmediateDelta award.
                if ((c.mActualValue == 0) || (c.mUpdateType == OutputUpdateType.ImmediateDelta))
                {
                    // We have to add the skill if it doesn't already exist.
                    if (SkillManager.GetStaticSkill(skillName) is InfluenceSkill)
                    {
                        // Robots need the matching trait chip to gain the Influence skill

                        Boolean skillGainAllowed = true;
                        // A robot gains this skill only when it holds the required trait chip;
                        // other Sims always have the skill added.
                        if (InstanceActor.IsEP11Bot == true)
                        {
                            skillGainAllowed = InstanceActor.SimDescription.TraitChipManager.HasElement(7);
                        }
                        if (skillGainAllowed == true)
                        {
                            InstanceActor.SkillManager.AddElement(skillName);
                        }
                    }
                    return;
                }
                c.mMultiplier = multiplier;

                // The Influence skill is added if needed by the method below.
                if (SkillManager.GetStaticSkill(skillName) is InfluenceSkill)
                {
                    // Gain rates are divided by 60, which suggests a per-hour output turned into a
                    // per-minute rate; example: value 3 with multiplier 2 gives 0.1.
                    InstanceActor.SkillManager.StartGainAndAddSkillIfNeeded(skillName, c.mActualValue * multiplier / 60);
                    return;
                }

                // EndSkillUpdate stops the gain with the same value-times-multiplier-over-60
                // formula, so the stored multiplier must not change between start and stop unless
                // AlterSkillUpdateMultiplier restarts the gain.
                InstanceActor.SkillManager.StartSkillGain(skillName, c.mActualValue * multiplier / 60);
            }
        }

        /// <summary>
        /// Checks to see if we missed an end of a commodity change.  Typically call this
        /// when State Machine exits with the "exit" state.  This isn't useful if you are
        /// intentionally breaking state machines up.  Make sure to end all your dynamic
        /// commodity updates before calling this.  This should be a health check to make
        /// sure all commodity updates are ended.
        /// </summary>
        private void ValidateCommodityUpdates(bool exitedNormally)
        {
            InteractionTuning interactionTuning = InteractionObjectPair.Tuning;

            // Only do the test if the interaction exited normally
            if (exitedNormally && (interactionTuning != null) && (interactionTuning.mTradeoff != null))
            {
                // A continuation in the same group may still be running the updates,
                // so only check when the group is no longer at the head of the queue.
                InteractionInstance activeInteraction = InstanceActor.InteractionQueue.GetHeadInteraction();
                // A continuation shares GroupId with the interaction that spawned it, so a head
                // interaction in the same group means the updates may still be carried by that
                // continuation.
                bool isInteractionGroupStillRunning = ((activeInteraction != null) && activeInteraction.GroupId == this.GroupId);
                // A suspended interaction is expected to resume later, so unended updates are not
                // treated as missed.
                bool isExitReasonSuspension = InstanceActor.HasExitReason(ExitReason.SuspensionRequested);

                if (!isInteractionGroupStillRunning && !isExitReasonSuspension)
                {
                    string name;
                    foreach (CommodityChange commodity in interactionTuning.mTradeoff.mOutputs)
                    {
                        // Commodities with a zero magnitude have no effect either way.
                        if (commodity.mActualValue != 0 && (!mAllCommodityUpdates.Contains(commodity.Commodity)))
                        {
                            name = GetInteractionName();
                            if (String.IsNullOrEmpty(name))
                            {
                                name = ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends a source commodity update using the exact same set of details and success
        /// value as used in the Begin.
        /// </summary>
        /// <param name="c">The commodity change instance to use to determine details
        /// of what has changed in the world in this update</param>
        /// <param name="succeeded">True if the commodity change succeeded, false if failed</param>
        public void EndCommodityUpdate(CommodityChange c, bool succeeded)
        {
            CommodityKind commodity = c.Commodity;

            // Ending a commodity that was never begun, or was already ended, does nothing, so
            // Cleanup can call EndCommodityUpdates(false) after a normal end with no double
            // effect.
            if (mActiveCommodityUpdates.Contains(commodity))
            {
                // Remove the commodity from the active updates list.  This will allow
                // the commodity to be started again later on.
                mActiveCommodityUpdates.Remove(commodity);

                // For skills
                if (CommodityTest.IsSkill(commodity))
                {
                    EndSkillUpdate(c, succeeded);
                }
                // For motives (includes traits)
                else if (CommodityTest.IsMotive(commodity))
                {
                    EndMotiveUpdate(c, succeeded);
                }

                // Feed autonomy data to the pet training subsystem.
                if (c.CommodityIsMeantForReinforcement && CommodityTest.IsTrait(commodity))
                {
                    PetReinforcementManager.StartReinforceEvent(InstanceActor, Autonomous, commodity);
                }

                // Temperature notifies the health manager only on success; the sign of the change
                // tells it whether warming or cooling took place.
                if (commodity == CommodityKind.Temperature)
                {
                    if (succeeded)
                    {
                        HealthManager healthManager = InstanceActor.SimDescription.HealthManager;
                        if (healthManager != null)
                        {
                            healthManager.TemperatureChange(c.Value > 0);
                        }
                    }
                }
            }
        }

        private void EndMotiveUpdate(CommodityChange c, bool succeeded)
        {
            switch (c.mUpdateType)
            {
                case OutputUpdateType.ImmediateValue:

                    // Immediate Value have nothing to do at the end.  They are applied at the start.
                    break;
                case OutputUpdateType.ImmediateDelta:
                    if (succeeded || c.mUpdateEvenOnFailure)
                    {
                        InstanceActor.Motives.ChangeValue(c.Commodity, c.Value, c.mUpdateAboveAndBelowZero);
                    }
                    break;
                case OutputUpdateType.First:
                    // Removes every delta for this motive, including ones added directly through
                    // AddMotiveDelta, not only the one this update created.
                    RemoveMotiveDelta(c.Commodity);
                    break;
            }
        }

        private void EndSkillUpdate(CommodityChange c, bool succeeded)
        {
            SkillNames skillName;
            if (SkillManager.SkillCommodityMap.TryGetValue(c.Commodity, out skillName))
            {
                CreateSkillMultipliersIfNecessary();
                // With no stored multiplier the end is skipped, so a skill whose Begin found no
                // SkillCommodityMap entry never reaches StopSkillGain.
                if (mSkillMultipliers.ContainsKey(skillName))
                {
                    switch (c.mUpdateType)
                    {
                        case OutputUpdateType.ImmediateValue:

                            // Immediate Value have nothing to do at the end.  They are applied at the start.
                            break;
                        case OutputUpdateType.ImmediateDelta:
                            if (succeeded || c.mUpdateEvenOnFailure)
                            {
                                // An ImmediateDelta award is value times the stored multiplier;
                                // example: value 50 with multiplier 0.5 adds 25 points.
                                InstanceActor.SkillManager.AddSkillPoints(skillName, c.mActualValue * mSkillMultipliers[skillName]);
                            }
                            break;
                        case OutputUpdateType.First:
                            // Must match the rate passed to StartSkillGain, or the skill manager
                            // is left with a leftover gain rate.
                            InstanceActor.SkillManager.StopSkillGain(skillName, c.mActualValue * mSkillMultipliers[skillName] / 60);
                            break;
                    }

                    // Now get rid of the multiplier
                    mSkillMultipliers.Remove(skillName);
                }
            }
        }

        public void AlterSkillUpdateMultiplier(CommodityKind k, float multiplier)
        {
            SkillNames skillName;
            if (SkillManager.SkillCommodityMap.TryGetValue(k, out skillName))
            {
                // Get the original change here
                bool skillsUpdated = false;

                InteractionTuning interactionTuning = InteractionObjectPair.Tuning;
                float actualValue = 400f;
                foreach (CommodityChange c in mActiveCommodityChanges)
                {
                    if (c.Commodity == k)
                    {
                        actualValue = c.mActualValue;
                        if (c.mUpdateType == OutputUpdateType.First)
                        {
                            skillsUpdated = true;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                CreateSkillMultipliersIfNecessary();
                float oldMultiplier = multiplier;
                {
                    // See if we already have a multiplier
                    float newMultiplier;
                    // When no multiplier is stored, no Begin is in progress for this skill, and
                    // nothing changes.
                    if (mSkillMultipliers.ContainsKey(skillName))
                    {
                        oldMultiplier = mSkillMultipliers[skillName];

                        // The multiplier is added to, not replaced; example: a stored 1 with an
                        // argument of 0.5 becomes 1.5.
                        mSkillMultipliers[skillName] += multiplier;
                        // The old rate is stopped before the new one is started, so the gain is
                        // not counted twice; rates that are zero or below were never started and
                        // are skipped.
                        if (skillsUpdated && oldMultiplier > 0)
                        {
                            InstanceActor.SkillManager.StopSkillGain(skillName, actualValue * oldMultiplier / 60);
                        }

                        newMultiplier = mSkillMultipliers[skillName];
                        if (skillsUpdated && newMultiplier > 0)
                        {
                            InstanceActor.SkillManager.StartSkillGain(skillName, actualValue * newMultiplier / 60);
                        }
                    }
                }
            }
        }

        private void CreateSkillMultipliersIfNecessary()
        {
            if (mSkillMultipliers == null)
            {
                mSkillMultipliers = new Dictionary<SkillNames, float>();
            }
        }

        /// <summary>
        /// This function is provided as old functionality which should no longer be
        /// used.  Instead try to always use Begin &amp; End commodity upates, or DynamicBegin
        /// and DynamicEnd commodity updates.
        /// </summary>
        /// <param name="motive">The motive that needs the delta modification</param>
        /// <param name="isPositive">Indicates the effect of the delta movement</param>
        public void AddMotiveArrow(CommodityKind motive, bool isPositive = true)
        {
            if (isPositive)
            {
                // Shorthand for a fixed delta of plus or minus 0.02 per hour.
                AddMotiveDelta(motive, .02f);
            }
            else
            {
                AddMotiveDelta(motive, -.02f);
            }
        }

        /// <summary>
        /// This function adds a motive delta for the supplied motive.  A motive
        /// delta allows an interaction to modify the motives by the supplied
        /// value over the course of it's UpdateLoop() calls.  This should NOT
        /// be used for things like skill gains, relationship gains and such.
        /// Instead it should only be used for things that need to change at
        /// a dynamic rate, and that constant rate should be per hour.
        /// </summary>
        /// <param name="motive">The Motive to change</param>
        /// <param name="decay">How much they should degrade per hour</param>
        public MotiveDelta AddMotiveDelta(CommodityKind motive, float decay)
        {
            return AddMotiveDelta(motive, decay, true, true);
        }

        /// <summary>
        /// This function adds a motive delta for the supplied motive.  A motive
        /// delta allows an interaction to modify the motives by the supplied
        /// value over the course of it's UpdateLoop() calls.  This should NOT
        /// be used for things like skill gains, relationship gains and such.
        /// Instead it should only be used for things that need to change at
        /// a dynamic rate, and that constant rate should be per hour.
        /// </summary>
        /// <param name="motive">The Motive to change</param>
        /// <param name="decay">How much they should degrade per hour</param>
        /// <param name="enabledBelowZero">True motive should be affected while below zero, false otherwise</param>
        /// <param name="enabledAboveZero">True motive should be affected while above zero, false otherwise</param>
        public MotiveDelta AddMotiveDelta(CommodityKind motive, float decay,
            bool enabledBelowZero, bool enabledAboveZero)
        {
            // Trait, age and buff scaling applies only to positive deltas; zero and negative
            // deltas are stored exactly as passed.
            if (decay > 0f)
            {
                Sim actor = this.Target as Sim;
                Sim instanceActor = InstanceActor;

                switch (motive)
                {
                    case CommodityKind.Hunger:
                    case CommodityKind.Hygiene:
                        // Nothing to adjust for these motives.
                        break;
                    case CommodityKind.Fun:
                        // We speed up fun depletion for children.
                        if (instanceActor.Autonomy.Actor.SimDescription.Age == CASAgeGenderFlags.Child)
                        {
                            decay *= Sim.ChildFunMotiveMultiplier;
                        }

                        // for sugar rush
                        if (instanceActor.BuffManager.HasElement(BuffNames.SugarRush))
                        {
                            decay *= BuffSugarRush.kFunMultiplier;
                        }

                        // for lycanthropy
                        if (instanceActor.Motives.SimIsAWereWolf())
                        {
                            decay *= TraitTuning.LycanthropyWerewolfSlowingFunMotives;
                        }

                        // Playful pets like to keep their owner's fun high
                        if (actor != null)
                        {
                            TraitManager traitManager = instanceActor.TraitManager;
                            if (actor.HasTrait(TraitNames.PlayfulPet) ||
                                traitManager.HasElement(TraitNames.PlayfulPet))
                            {
                                decay *= TraitTuning.PlayfulPetFunMultiplier;
                            }

                            if (actor.IsHuman && traitManager.HasElement(TraitNames.ShyPet))
                            {
                                Sim favoriteSim = Relationship.GetBFFOrSimWithHighestLikingForPet(instanceActor);
                                if (favoriteSim == actor)
                                {
                                    decay *= TraitTuning.ShyPetFunMultiplier;
                                }
                            }
                        }
                        break;
                    case CommodityKind.Social:
                        // Shy pets keep their owners social level dropping more slowly.
                        if (actor != null)
                        {
                            if (actor.IsHuman && instanceActor.HasTrait(TraitNames.ShyPet))
                            {
                                Sim favoriteSim = Relationship.GetBFFOrSimWithHighestLikingForPet(instanceActor);
                                if (favoriteSim == actor)
                                {
                                    decay *= TraitTuning.ShyPetSocialMultiplier;
                                }
                            }
                        }

                        // A human raised by wolves gets a fixed social update when with a pet

                        if (actor != null)
                        {
                            if (actor.IsPet && this.InstanceActor.IsHuman && this.InstanceActor.HasTrait(TraitNames.RaisedbyWolves))
                            {
                                // This replaces the decay rather than scaling it, so it overrides
                                // the shy-pet factor applied just above.
                                decay = TraitTuning.kRaisedbyWolvesSocialUpdate;
                            }
                        }
                        
                        break;
                    case CommodityKind.Bladder:
                        // for lycanthropy
                        if (instanceActor.Motives.SimIsAWereWolf())
                        {
                            decay *= TraitTuning.LycanthropyWerewolfSlowingBladderMotives;
                        }
                        break;
                    case CommodityKind.Energy:
                        // for lycanthropy
                        if (instanceActor.Motives.SimIsAWereWolf())
                        {
                            decay *= TraitTuning.LycanthropyWerewolfSlowingEnergyMotives;
                        }
                        break;
                    case CommodityKind.Temperature:
                        if (instanceActor.IsGhostOrHasGhostBuff)
                        {
                            // Ghosts get no temperature delta at all, though one with value 0 is
                            // still added to the list.
                            decay = 0;
                        }
                        else if (instanceActor.SimDescription.IsVampire && decay > 0)
                        {
                            decay *= SimTemperature.kVampireHeatGainMultiplier;
                        }
                        break;
                }
            }

            // Every call adds a new delta even if one already exists for the motive, so deltas for
            // one motive stack until RemoveMotiveDelta(CommodityKind) clears all of them.
            MotiveDelta delta = new MotiveDelta(motive, decay, enabledBelowZero,
                enabledAboveZero);
            mMotiveDeltas.Add(delta);
            return delta;
        }

        /// <summary>
        /// This function removes a specific motive delta from the interaction.
        /// </summary>
        /// <param name="delta">The delta to remove</param>
        public void RemoveMotiveDelta(MotiveDelta delta)
        {
            mMotiveDeltas.Remove(delta);
        }

        /// <summary>
        /// This function removes all of the motive deltas for the supplied motive
        /// from this interaction.
        /// </summary>
        /// <param name="motive">The motive (type) that should have any of it's deltas removed</param>
        public void RemoveMotiveDelta(CommodityKind motive)
        {
            // Matches are gathered first and removed afterwards because a List cannot be changed
            // while a foreach walks it.
            List<MotiveDelta> deltasToRemove = new List<MotiveDelta>();

            foreach (MotiveDelta delta in mMotiveDeltas)
            {
                if (delta.Motive == motive)
                {
                    deltasToRemove.Add(delta);
                }
            }

            foreach (MotiveDelta deltaToRemove in deltasToRemove)
            {
                mMotiveDeltas.Remove(deltaToRemove);
            }
        }

        /// <summary>
        /// Turns on a motive delta. This can be used to dynamically turn on a motive delta
        /// at a specific location in an interaction.
        /// </summary>
        /// <param name="delta">Motive delta to enable</param>
        public void EnableMotiveDelta(MotiveDelta delta)
        {
            delta.Enabled = true;
        }

        /// <summary>
        /// Turns on a motive delta. This can be used to dynamically turn on a motive delta
        /// at a specific location in an interaction.
        /// </summary>
        /// <param name="motive">Motive whose deltas are enabled</param>
        public void EnableMotiveDelta(CommodityKind motive)
        {
            foreach (MotiveDelta delta in mMotiveDeltas)
            {
                if (delta.Motive == motive)
                {
                    EnableMotiveDelta(delta);
                }
            }
        }

        /// <summary>
        /// Turns off a motive delta. This can be used to dynamically turn off a motive
        /// delta at a specific location in an interaction.
        /// </summary>
        /// <param name="delta">Motive delta to disable</param>
        public void DisableMotiveDelta(MotiveDelta delta)
        {
            delta.Enabled = false;
        }

        /// <summary>
        /// Turns off a motive delta. This can be used to dynamically turn off a motive
        /// delta at a specific location in an interaction.
        /// </summary>
        /// <param name="motive">Motive whose deltas are disabled</param>
        public void DisableMotiveDelta(CommodityKind motive)
        {
            foreach (MotiveDelta delta in mMotiveDeltas)
            {
                if (delta.Motive == motive)
                {
                    DisableMotiveDelta(delta);
                }
            }
        }

        /// <summary>
        /// This function allows the CommodityChange to be changed.  This changes it
        /// permanently.  This will, however, work on in-progress delta changes.
        /// </summary>
        public void SetMotiveMultiplier(MotiveDelta delta, float multiplier)
        {
            delta.Multiplier = multiplier;
        }

        /// <summary>
        /// This function allows the CommodityChange to be changed.  This changes it
        /// permanently.  This will, however, work on in-progress delta changes.
        /// </summary>
        public void SetMotiveMultiplier(CommodityKind motive, float multiplier)
        {
            foreach (MotiveDelta delta in mMotiveDeltas)
            {
                if (delta.Motive == motive)
                {
                    SetMotiveMultiplier(delta, multiplier);
                }
            }
        }

        /// <summary>
        /// This function allows the CommodityChanged to be altered, rather than replaced.
        /// This will adjust the CommodityChange accordingly.
        /// </summary>
        public void AlterMotiveMultiplier(CommodityKind motive, float multiplier)
        {
            foreach (MotiveDelta delta in mMotiveDeltas)
            {
                if (delta.Motive == motive)
                {
                    // Adds to the current multiplier; example: 1 plus 0.25 gives 1.25.
                    SetMotiveMultiplier(delta, delta.Multiplier + multiplier);
                }
            }
        }

        /// <summary>
        /// The queue will manage updates related to various queues.  Before
        /// an interaction is added to a Sims queue we may make some changes
        /// related to the motive deltas, for example we need to make sure
        /// the sim gets references for any Objects or Sims that might affect
        /// decay rates.
        /// </summary>
        internal void OnAddedToQueue()
        {
            IGameObject target = InteractionObjectPair.Target;

            if (target != null)
            {
                target.AddToReferenceList(InstanceActor);
                // Remembers whether someone else was using the target when this was queued.
                if (target.InUse == true)
                {
                    // Track objects that were in use when added to the queue.
                    WasInUse = true;
                }
            }

            // Skips one frame so the trace starts at the queue code that added this; used only by
            // debug logging.
            mAddedStackTrace = new StackTrace(1, true);
        }

        /// <summary>
        /// The queue will manage updates related to various queues, for example
        /// we need to make sure the look-at is cleared and we remove references
        /// for any Objects or Sims that might affect decay rates.
        /// </summary>
        internal void OnRemovedFromQueue(bool isHeadInteraction)
        {
            Sims3.Gameplay.Gameflow.NotifyOfInteractionRemoval(this);

            // If this was the top of queue interaction, make sure the lookat 
            // manager is cleared.
            if (isHeadInteraction)
            {
                Sim actor = this.InstanceActor;
                if (actor != null && actor.LookAtManager != null)
                {
                    actor.LookAtManager.ClearInteractionLookAt();
                    if (actor.HasGroupTalk)
                    {
                        actor.UnregisterGroupTalk();
                    }
                }
            }

            // The pair can be missing for a bare instance, so it is checked before the reference
            // list is touched.
            if (InteractionObjectPair != null)
            {
                IGameObject target = InteractionObjectPair.Target;
                if (target != null)
                {
                    target.RemoveFromReferenceList(InstanceActor);
                }
            }
        }
        #endregion Commodity Updates

        #region Execution
        /// <summary>
        /// This function is responsible for running an interaction. An interaction
        /// that's run will be removed from the sim's interaction queue.
        /// </summary>
        public bool RunInteraction()
        {
            try
            {
                // Cleanup runs whether the run returns, fails or throws.
                return RunInteractionWithoutCleanup();
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// This function is responsible for running an interaction. The caller is
        /// responsible for removing the interaction from the sim's interaction queue.
        /// </summary>
        public bool RunInteractionWithoutCleanup()
        {
            // Need to prevent running this twice
            if (StandardEntryCalled)
            {
                return false;
            }

            StartInteraction();

            bool validatePostconditions = true;

            bool pushedOnStack = false;
            bool isImmediate = false;
            bool isActorless = (InteractionDefinition is IActorlessDefinition);

            try
            {
                // Objects on the actor's home lot without an owner lot get the home lot as owner.
                if (Target.GetOwnerLot() == null && InstanceActor != null && Target.LotCurrent == InstanceActor.LotHome)
                {
                    Target.SetOwnerLot(InstanceActor.LotHome);
                }

                // MustRun is cleared as the interaction starts, so from here it can be cancelled
                // again; clearing also fires the priority callback.
                MustRun = false;
                isImmediate = (this is IImmediateInteraction);
                // Immediate interactions are not pushed on the running stack, and so are not
                // popped in finally.
                if (!isImmediate)
                {
                    InstanceActor.InteractionQueue.PushRunningInteraction(this);
                    pushedOnStack = true;
                }

                if (!isActorless)
                {
                    // "Startup" interaction - anything that must be done prior to running,
                    // such as punishments or imaginary friend reactions.
                    Punishment.PunishmentPreRun(InstanceActor, this);
                    OccultImaginaryFriend.StartReactionsIfNecessary(InstanceActor, this);
                }

                // Switch the direct path through because of object use cases...
                if ((InstanceActor != null && InstanceActor.Inventory != null) &&
                    (InstanceActor.Inventory.Contains(Target)))
                {
                    // Using an item from inventory drops any cane, umbrella, backpack or jetpack
                    // posture, unless the item is that very prop or the interaction is allowed to
                    // route from inventory.
                    if (!(this is IRouteFromInventoryOrSelfWithoutCarrying) && !(this is IImmediateInteraction))
                    {
                        if (!(Target is Cane))
                        {
                            InstanceActor.PopCanePostureIfNecessary();
                        }
                        if(!(Target is Umbrella))
                        {
                            Umbrella.PopUmbrellaPostureIfNecessary(InstanceActor, false);
                        }

						if (!(Target is Backpack))
						{
							InstanceActor.PopBackpackPostureIfNecessary();
						}

						if (!(this is IJetpackInteraction))
						{
							InstanceActor.PopJetpackPostureIfNecessary();
						}
                    }
                    validatePostconditions = RunFromInventory();
                }
                else
                {
                    validatePostconditions = Run();
                }
            }
            catch (Exception e)
            {
                // Context is added to the exception only when missing, so an inner handler's
                // values are kept; the exception is always rethrown.
                if (InstanceActor != null && !e.Data.Contains("Actor"))
                {
                    e.Data.Add("Actor", InstanceActor.ObjectId.Value);
                }

                if (Target != null && !e.Data.Contains("Target"))
                {
                    e.Data.Add("Target", Target.ObjectId.Value);
                }

                if (!e.Data.Contains("Interaction"))
                {
                    e.Data.Add("Interaction", GetType().FullName);
                }

                // If the failure hit during a transition while the actor still used the target,
                // the target is flagged to reset.
                if ((Target != null) && (InstanceActor != null) && (InstanceActor.InteractionQueue != null) &&
                    (InstanceActor.InteractionQueue.TransitionInteraction == this)
                    && (Target.IsActorUsingMe(InstanceActor))
                   )
                {
                    Target.SetObjectToReset();
                }

                throw;
            }
            finally
            {
                // The pop must match the push, so it depends on the flag set after a successful
                // push.
                if (pushedOnStack)
                {
                    InstanceActor.InteractionQueue.PopRunningInteraction(this);
                }

                if (!isActorless)
                {
                    Punishment.PunishmentPostRun(InstanceActor);
                    OccultImaginaryFriend.StopReactionsIfNecessary(InstanceActor);
                }

                // Relationships are removed for this character type whenever it takes part as
                // actor or target.
                if ((InstanceActor != null) && InstanceActor.SimDescription.IsBonehilda) {
                    //destroy any relationships to this unwanted guest
                    Relationship.RemoveSimDescriptionRelationships(InstanceActor.SimDescription);
                }

                Sim targetSim = Target as Sim;
                if ((targetSim != null) && targetSim.SimDescription.IsBonehilda) {
                    Relationship.RemoveSimDescriptionRelationships(targetSim.SimDescription);
                }
            }

            // if the interaction is resort-management related, refresh resort expense dialogs.
            if (this.InteractionDefinition is IResortManagementInteraction 
                || this.InteractionDefinition is IResortManagementStaffingInteraction
                || this.InteractionDefinition is IResortManagementCrewInteraction
                )
            {
                ResortExpenseDialog.RefreshGrid();
            }

            if (InstanceActor != null) {
                if ((InstanceActor.ExitReason & ExitReason.RouteFailed) == ExitReason.None) {
                    EventTracker.SendEvent(EventTypeId.kUsedObect, InstanceActor, Target);
                }
            }

            // [after execution because some subclasses might still need
            // their stage data at this point]
            try
            {
                // Runs after the finally above because subclasses may still need their stage data
                // here.
                ValidatePostconditions(validatePostconditions);
            }
            catch (Exception e)
            {
                if (InstanceActor != null && !e.Data.Contains("Actor"))
                {
                    e.Data.Add("Actor", InstanceActor.ObjectId.Value);
                }

                if (Target != null && !e.Data.Contains("Target"))
                {
                    e.Data.Add("Target", Target.ObjectId.Value);
                }

                if (!e.Data.Contains("Interaction"))
                {
                    e.Data.Add("Interaction", GetType().FullName);
                }

                throw;
            }

            // The run result decides queue handling: true removes the interaction, false leaves it
            // queued.
            return validatePostconditions;
        }

        /// <summary>
        /// Write a log entry to the log file.
        /// </summary>
        /// <param name="message">Message to be written out</param>
        [Conditional("EA_LOG_ENABLED")]
        private static void LogInteraction(InteractionInstance i, IActor actor, string message,
            InteractionLogSource source)
        {
        }

        /// <summary>
        /// Write a log entry to the log file.
        /// </summary>
        /// <param name="message">Message to be written out</param>
        [Conditional("EA_LOG_ENABLED")]
        public static void LogInteraction(IActor actor, string message,
            InteractionLogSource source)
        {
            if ((actor == null) || (!actor.InteractionQueue.IsInteractionRunning()))
            {
                return;
            }

            InteractionInstance interaction = actor.InteractionQueue.GetCurrentInteraction();

            if (interaction == null)
            {
                interaction = actor.InteractionQueue.TransitionInteraction;
            }
        }

        /// <summary>
        /// Write a log header to the opened file.
        /// </summary>
        public static void LogInteractionHeader()
        {
        }

        /// <summary>
        /// Write a log entry to the log file.
        /// </summary>
        /// <param name="message">Message to be written out</param>
        [Conditional("EA_LOG_ENABLED")]
        public static void LogInteraction(InteractionInstance i, IActor actor, string message,
            bool attachAutonomyInfo, InteractionLogSource source)
        {
        }

        public enum InteractionLogSource
        {
            Interaction,
            Routing
        }

        public void AddObjectToClearInUseList(IGameObject obj)
        {
            if (mAdditionalObjcectsToClearInUse == null)
            {
                mAdditionalObjcectsToClearInUse = new List<IGameObject>();
            }

            if (!mAdditionalObjcectsToClearInUse.Contains(obj))
            {
                mAdditionalObjcectsToClearInUse.Add(obj);
            }
        }

        private List<IGameObject> mAdditionalObjcectsToClearInUse = null;

        /// <summary>
        /// Indicates if this interaction should replace another interaction
        /// instance.  Returning true will cause the supplied interaction
        /// to be removed from the queue when this interaction is added.
        /// </summary>
        /// <param name="interaction">Another interaction that may or may not
        /// be on the queue.</param>
        /// <returns>True if this interaction should replace the supplied
        /// interaction, false otherwise.</returns>
        public virtual bool ShouldReplace(InteractionInstance interaction)
        {
            // By default we should return false so this does not replace other interactions.
            return false;
        }

        /// <summary>
        /// Gets the target object's position even if the interaction is already entered.  The default implementation
        /// only returns Target.Position, if Target == null it just returns the saved target position.
        /// </summary>
        /// <returns>The position of our target</returns>
        public virtual Vector3 GetTargetPosition()
        {
            if (Target == null)
            {
                return mSavedTargetPosition;
            }

            IGameObject target = Target;

            if ((target != null) && target.InInventory)
            {
                ItemComponent item = target.ItemComp;

                if (item != null)
                {
                    // An item in an inventory reports the position of the inventory's owner.
                    target = item.InventoryParent.Owner;
                }
            }
            return target.Position;
        }

        /// <summary>
        /// This allows an interaction to specify that it's target is currently
        /// located in a specific lot.  By default it simple returns the Target.LotCurrent.
        /// </summary>
        /// <returns>The lot that contains our target</returns>
        public virtual Lot GetTargetLot()
        {
            if (Target == null)
            {
                // A detached interaction finds its lot from the saved position.
                return LotManager.GetLotAtPoint(mSavedTargetPosition);
            }

            IGameObject target = Target;

            if ((target != null) && target.InInventory)
            {
                ItemComponent item = target.ItemComp;

                if (item != null)
                {
                    target = item.InventoryParent.Owner;
                }
            }

            if (target != null)
            {
                if (target.LotCurrent != null)
                {
                    return target.LotCurrent;
                }
                else if (InstanceActor != null)
                {
                    // A target with no current lot falls back to the actor's lot.
                    return InstanceActor.LotCurrent;
                }
            }

            return null;
        }

        public virtual void ConfigureInteraction()
        {
        }

        public virtual void PostureTransitionFailed(bool transitionExitResult)
        {
        }

        #endregion

        #region Manditory Test (not used in autonomous interactions)
        /// <summary>
        /// Tests if an interaction is valid and doable, NOT WITH SKIPPED TESTS.
        /// </summary>
        public virtual bool Test()
        {
            InteractionInstanceParameters parameters = GetInteractionParameters();
            GreyedOutTooltipCallback reasonAsRef = null;
            InteractionTestResult result = InteractionDefinition.Test(ref parameters, ref reasonAsRef);

            if (IUtil.IsPass(result))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Target Validation
        /// <summary>
        /// Sim minutes the pre-sync loop in StartSync waits for the partner to start the linked
        /// interaction.
        /// </summary>
        [Tunable]
        [TunableComment("The Number Of Minutes a Sim will wait for another sim to begin the interaction that we are linked to.")]
        private static int kNumMinToWaitOnPreSync = 15;

        /// <summary>
        /// Validates that the target still exists and is where it was when the
        /// interaction was created.
        /// </summary>
        public bool IsTargetValid()
        {
            Inventory oldInventory = null;
            IGameObject target = InteractionObjectPair.Target;

            if ((target == null) || target.HasBeenDestroyed)
            {
                return false;
            }

            // Objects that may hold an invalid id skip this check.
            if (!(target is ICanHaveInvalidObjectId) && !Sims3.SimIFace.Objects.IsValid(target.ObjectId))
            {
                return false;
            }

            ItemComponent item = target.ItemComp;
            if (item != null)
            {
                oldInventory = item.InventoryParent;
            }

            // This target type stays valid whatever inventory it is in.
            if (target is IHoloComputer)
            {
                return true;
            }

            // Valid when the target is in the same inventory as when created or resumed, or when a
            // subclass accepts the move.
            if ((mTargetInventoryWhenCreated == oldInventory) || TargetInventoryChangeIsValid(oldInventory))
            {
                return true;
            }

            return false;
        }

        protected virtual bool TargetInventoryChangeIsValid(Inventory newInventory)
        {
            return false;
        }
        #endregion

        /// <summary>
        /// This function returns the current interaction instance parameters for an
        /// actively running interaction.  Specifically it can be helpful when an
        /// interaction needs to clone itself to push it onto a different interaction
        /// instance queue.  That can happen when using routine transitions, or when
        /// a Sim gets interrupted.  Normally the interaction parameters are
        /// a parameters in the interaction constructor, but they may not be valid
        /// once an Interaction Instance has started.
        /// </summary>
        /// <returns>The InteractionInstanceParameters structure for
        /// running interactions.</returns>
        public virtual InteractionInstanceParameters GetInteractionParameters()
        {
            return new InteractionInstanceParameters(InteractionObjectPair, InstanceActor, GetPriority(),
                mAutonomySearchType, mFlags);
        }

        /// <summary>
        /// This method creates a fake hit that probably represents where the middle of the
        /// floor would be under the supplied position.  It attempts to decide if it would
        /// be dirt or grass.  If more heights are supplied we'll be able to enhance this
        /// method later.  Don't place a whole lot of faith in this method, or use it to
        /// do really accurate checks, but it should be a good estimate of the type of
        /// area that we are interacting with.
        /// </summary>
        /// <param name="position">The position to simulate the hit at</param>
        /// <returns>A fake GameObjectHit</returns>
        public static GameObjectHit CreateFakeGameObjectHit(Vector3 position)
        {
            GameObjectHit hit = new GameObjectHit();
            hit.mPoint = position;

            // Unknown terrain kinds map to grass.
            TerrainType type = (TerrainType)World.GetTerrainType(position.x, position.z, 0);
            switch (type)
            {
                case TerrainType.Dirt:
                case TerrainType.Pool_Dirt:
                    hit.mType = GameObjectHitType.FloorDirt;
                    break;
                case TerrainType.Mud:
                case TerrainType.Dock:
                    hit.mType = GameObjectHitType.FloorMud;
                    break;
                case TerrainType.Gravel:
                    hit.mType = GameObjectHitType.FloorGravel;
                    break;
                case TerrainType.Pool_Deep:
                    hit.mType = GameObjectHitType.PoolDeepest;
                    break;
                default:
                    hit.mType = GameObjectHitType.FloorGrass;
                    break;
            }

            return hit;
        }

        /// <summary>
        /// Returns a name the interaction for making the final decision.
        /// </summary>
        /// <returns></returns>
        public virtual string GetInteractionName()
        {
            return String.Empty;
        }

        protected virtual bool Run()
        {
            // Return true to remove this interaction from the queue.
            // Return false to leave this interaction in the queue.
            return true;
        }

        protected virtual bool RunFromInventory()
        {
            // Return true to remove this interaction from the queue.
            // Return false to leave this interaction in the queue.
            return true;
        }

        /// <summary>
        /// Returns a localized name of the interaction for display in the UI.
        /// </summary>
        /// <returns></returns>
        public string GetInteractionNameForUI()
        {
            return GetInteractionName();
        }

        public void CallCallbackOnStart(Sim actor)
        {
            // The start callbacks run at most once until Resume resets the flag.
            if (!mbOnStartCalled)
            {
                mbOnStartCalled = true;
                if (actor != null)
                {
                    InteractionObjectPair.CallbackOnStart(actor);
                    actor.Autonomy.SituationComponent.OnInteractionStarted(this);
                }
            }
        }

        public void CallCallbackOnCompletion(Sim actor)
        {
            // Completion and failure share one flag, so only the first of them runs.
            if (!mbOnStopCalled)
            {
                mbOnStopCalled = true;

                if (actor != null)
                {
                    InteractionObjectPair.CallbackOnCompletion(actor);
                    actor.Autonomy.SituationComponent.OnInteractionFinished(this);
                    actor.OnInteractionEnded(true);
                }
            }
        }

        public void CallCallbackOnFailure(Sim actor)
        {
            if (!mbOnStopCalled)
            {
                mbOnStopCalled = true;

                if (actor != null)
                {
                    InteractionObjectPair.CallbackOnFailure(actor);
                    actor.OnInteractionEnded(false);
                }
            }
        }

        private bool mbOnStartCalled = false;
        private bool mbOnStopCalled = false;

        /// <summary>
        /// Values outside the enum are allowed by the unchecked cast; this one is the default
        /// priority used by EnterStateMachine.
        /// </summary>
        private const AnimationPriority kDefaultStateMachinePriority = unchecked((AnimationPriority)(-2));

        public void AcquireStateMachine(string stateMachineName, AnimationPriority priority)
        {
            mCurrentStateMachine = StateMachineClient.Acquire(InstanceActor, stateMachineName, priority);
        }

        public void AcquireStateMachine(string stateMachineName)
        {
            mCurrentStateMachine = StateMachineClient.Acquire(InstanceActor, stateMachineName);
        }

        public void EnterStateMachine(string stateMachineName, string entryState, string actorName,
            string targetName)
        {
            EnterStateMachine(stateMachineName, entryState, actorName, targetName, kDefaultStateMachinePriority);
        }

        public void EnterStateMachine(string stateMachineName, string entryState, string actorName,
            string targetName, AnimationPriority priority)
        {
            AcquireStateMachine(stateMachineName, priority);

            // The target is cast as the second actor with the same entry state.
            mCurrentStateMachine.SetActor(actorName, InstanceActor);
            mCurrentStateMachine.SetActor(targetName, Target);

            mCurrentStateMachine.EnterState(actorName, entryState);
            mCurrentStateMachine.EnterState(targetName, entryState);
        }

        public void EnterStateMachine(string stateMachineName, string entryState, string actorName)
        {
            mCurrentStateMachine = StateMachineClient.Acquire(InstanceActor, stateMachineName,
                kDefaultStateMachinePriority);
            mCurrentStateMachine.SetActor(actorName, InstanceActor);
            mCurrentStateMachine.EnterState(actorName, entryState);
        }

        public void EnterStateMachine(string stateMachineName, string entryState, string[] actorNames)
        {
            if (actorNames.Length > 1)
            {
                EnterStateMachine(stateMachineName, entryState, actorNames[0], actorNames[1]);
            }
            else
            {
                EnterStateMachine(stateMachineName, entryState, actorNames[0]);
            }
        }

        public void UseAutoParameter(TraitNames trait)
        {
            mCurrentStateMachine.AddInterest<TraitNames>(trait);
        }

        public void UseAutoParameter(BuffNames buff)
        {
            mCurrentStateMachine.AddInterest<BuffNames>(buff);
        }

        public void UseAutoParameter(MoodFlavor mood)
        {
            mCurrentStateMachine.AddInterest<MoodFlavor>(mood);
        }

        public void UseAutoParameters(params TraitNames[] traits)
        {
            mCurrentStateMachine.AddInterests<TraitNames>(traits);
        }

        public void UseAutoParameters(params BuffNames[] buffs)
        {
            mCurrentStateMachine.AddInterests<BuffNames>(buffs);
        }

        public void UseAutoParameters(params MoodFlavor[] moods)
        {
            mCurrentStateMachine.AddInterests<MoodFlavor>(moods);
        }

        public void SetActor(string actorName, IHasScriptProxy actor)
        {
            mCurrentStateMachine.SetActor(actorName, actor);
        }

        public void SetActorAndEnter(string actorName, IHasScriptProxy actor, string entryState)
        {
            mCurrentStateMachine.SetActor(actorName, actor);
            mCurrentStateMachine.EnterState(actorName, entryState);
        }

        public void EnterState(string actorName, string stateName)
        {
            mCurrentStateMachine.EnterState(actorName, stateName);
        }

        public void EnterSim(string stateName)
        {
            mCurrentStateMachine.EnterState("x", stateName);
        }

        public void RemoveActor(string actorName)
        {
            mCurrentStateMachine.RemoveActor(actorName);
        }

        public void RemoveActor(IHasScriptProxy actor)
        {
            mCurrentStateMachine.RemoveActor(actor);
        }

        private VisualEffect CreateEffect(string effectName)
        {
            if (mVfxs == null)
            {
                mVfxs = new List<VisualEffect>();
            }

            VisualEffect effect = VisualEffect.Create(effectName);
            mVfxs.Add(effect);
            return effect;
        }

        public void SetEffectActor(string actorName, string effectName)
        {
            mCurrentStateMachine.SetEffectActor(actorName, CreateEffect(effectName));
        }

        public void SetEffectActor(string actorName, VisualEffect effect)
        {
            mCurrentStateMachine.SetEffectActor(actorName, effect);
        }

        public void SetParameter(string paramName, bool paramValue)
        {
            mCurrentStateMachine.SetParameter(paramName, paramValue);
        }

        public void SetParameter(string paramName, string paramValue, ProductVersion productVersion)
        {
            mCurrentStateMachine.SetParameter(paramName, paramValue, productVersion);
        }

        public void SetParameter(string paramName, string paramValue)
        {
            mCurrentStateMachine.SetParameter(paramName, paramValue);
        }

        public void SetParameter(string paramName, object paramValue)
        {
            mCurrentStateMachine.SetParameter(paramName, paramValue);
        }

        public void AddOneShotScriptEventHandler(uint xEventId,
            SacsEventHandler sacsEventHandler)
        {
            mCurrentStateMachine.AddOneShotScriptEventHandler(xEventId, sacsEventHandler);
        }

        public void AddSynchronousOneShotScriptEventHandler(uint xEventId,
            SacsEventHandler sacsEventHandler)
        {
            mCurrentStateMachine.AddSynchronousOneShotScriptEventHandler(xEventId, sacsEventHandler);
        }

        public void AddPersistentScriptEventHandler(uint xEventId,
            SacsEventHandler sacsEventHandler)
        {
            mCurrentStateMachine.AddPersistentScriptEventHandler(xEventId, sacsEventHandler);
        }

        public void AddPersistentSynchronousScriptEventHandler(uint xEventId,
            SacsEventHandler sacsEventHandler)
        {
            mCurrentStateMachine.AddPersistentSynchronousScriptEventHandler(xEventId, sacsEventHandler);
        }

        public void Animate(string actorName, string state)
        {
            mCurrentStateMachine.RequestState(actorName, state);
        }

        public void AnimateNoYield(string actorName, string state)
        {
            mCurrentStateMachine.RequestState(false, actorName, state);
        }

        public void AnimateSim(string state)
        {
            mCurrentStateMachine.RequestState("x", state);
        }

        public void AnimateSimNoYield(string state)
        {
            mCurrentStateMachine.RequestState(false, "x", state);
        }

        public void AnimateJoinSims(string state)
        {
            // The first request does not yield and the second does, so both Sims are requested
            // before the wait starts.
            mCurrentStateMachine.RequestState(false, "x", state);
            mCurrentStateMachine.RequestState(true, "y", state);
        }

        #region Synchronization

        /// <summary>
        /// The Number Of Minutes a Sim will waits for the target Sim to be in the desiredSynchLevel during
        /// the run function of a linked interaction</summary>
        [Tunable, TunableComment("The Number Of Minutes a Sim will waits for the target Sim to be in the desiredSynchLevel during the run function of a linked interaction.")]
        private static int kNumMinToWaitOnSyncStart = 30;

        /// <summary>
        ///  The Number Of Minutes a Sim will wait on the Wait for sync complete which is called before exiting the Run Function
        ///  when it is a linked interaction .  
        ///  This needs to be at least as long as the longest sequence of 
        ///  animations they might have to wait on, like the WooHoo sequence which isn't interruptible.</summary>
        [Tunable, TunableComment("The Number Of Minutes a Sim will wait on the Wait for sync complete which is called before exiting the Run Function when it is a linked interaction .  This needs to be at least as long as the longest sequence of animations they might have to wait on, like the WooHoo sequence which isn't interruptible.")]
        private static int kNumMinToWaitOnSync = 15;

        /// <summary>
        /// In some cases we want the sim to return right away rather than wait for the target to wait
        /// If there isn't already a running interaction that is linked to this then we want to wait.
        /// This function allows us to override that so we know that we are in sync but we don't care
        /// which interaction the target may be doing.
        /// </summary>
        /// <returns>true if it is safe to Sync properly. </returns>
        public bool SafeToSync()
        {
            InteractionInstance targetInteraction = GetTargetCurrentInteraction();

            // No partner interaction running, or a partner already running ours, allows the sync.
            if((targetInteraction == null) || (targetInteraction.LinkedInteractionInstance == this))
            {
                // the target is already doing an interaction linked to us proceed with the 
                // sync.
                return true;
            }

            // see if the interaction is already in the other sims queue
            foreach(InteractionInstance i in InstanceActor.InteractionQueue.InteractionList)
            {
                // If our own queue holds something linked to the partner's running interaction,
                // that sync must finish first.
                if(i.LinkedInteractionInstance == targetInteraction)
                {
                    // we are trying to sync with another interaction on our queue, we have to wait for that sync
                    // to be done before we can begin this one
                    return false;
                }
            }

            return true;
        }

        private InteractionInstance GetTargetCurrentInteraction()
        {
            IActor targetActor = GetSyncTarget();
            if(targetActor == null)
            {
                return null;
            }
            InteractionInstance targetInteraction = targetActor.InteractionQueue.RunningInteraction;
            return targetInteraction;
        }

        public virtual Sim GetSyncTarget()
        {
            if(LinkedInteractionInstance == null)
            {
                return null;
            }
            return LinkedInteractionInstance.InstanceActor;
        }

        /// <summary>
        /// This function starts the sync process with the linked interaction instance's Sim.  It will
        /// first make sure that the linked interaction is running. 
        /// </summary>
        /// <returns>Returns false if the sim could not sync with the first try, true if we sync'd properly</returns>
        public bool StartSync(bool shouldBeMaster)
        {
            return StartSync(shouldBeMaster, false, null, 0f, true);
        }

        public bool StartSync(bool shouldBeMaster, bool ignoreExitReasons)
        {
            return StartSync(shouldBeMaster, ignoreExitReasons, null, 0f, true);
        }

        public bool StartSync(bool shouldBeMaster, bool ignoreExitReasons, SyncLoopCallbackFunction loopCallback, float notifySimMinutes)
        {
            return StartSync(shouldBeMaster, ignoreExitReasons, loopCallback, notifySimMinutes, true);
        }

        public bool StartSync(bool shouldBeMaster, bool ignoreExitReasons, SyncLoopCallbackFunction loopCallback, float notifySimMinutes, bool performSocializeWithTest)
        {
            // If this function returns false the sync linked should exit immediately because
            // we wouldn't be in sync anyhow.
            if (!SafeToSync())
                return false;

            Sim targetSim = GetSyncTarget();
            if(targetSim == null)
            {
                return false;
            }

            // Set up what kind of exit reasons we'll ignore
            ExitReason ignoredExitReasons = (ignoreExitReasons == false) ? ExitReason.Count : ExitReason.None;

            // Save out how long we've been waiting
            DateAndTime syncWaitStarting = SimClock.CurrentTime();
            DateAndTime loopCallbackCalled = syncWaitStarting;

            // Wait for the target Sim to start the interaction that is linked to us
            while ((SimClock.ElapsedTime(TimeUnit.Minutes, syncWaitStarting) < kNumMinToWaitOnPreSync) && 
                (GetTargetCurrentInteraction() == null || GetTargetCurrentInteraction().LinkedInteractionInstance != this))
            {
                // If we have an exit reason we should leave more quickly
                if (InstanceActor.HasExitReason(ignoredExitReasons))
                {
                    return false;
                }

                // Verify that the interaction will be run soon
                bool syncedtargetInteractionFound = false;
                // The partner's linked interaction must be running or queued; if it is neither,
                // the wait fails at once.
                if (targetSim.InteractionQueue.IsRunning(this.LinkedInteractionInstance, true))
                {
                    syncedtargetInteractionFound = true;
                }
                else
                {
                    foreach (InteractionInstance i in targetSim.InteractionQueue.InteractionList)
                    {
                        if (i.LinkedInteractionInstance == this)
                        {
                            syncedtargetInteractionFound = true;
                            break;
                        }
                    }
                }

                // If the target's current interaction prevents socializing with us, give up.
                IPreventSocialization preventSocializationInteraction = targetSim.InteractionQueue.GetHeadInteraction()
                    as IPreventSocialization;
                // A partner busy with something that blocks socializing with us ends the wait.
                if ((preventSocializationInteraction != null) &&
                    (!preventSocializationInteraction.SocializationAllowed(InstanceActor, targetSim)))
                {
                    return false;
                }

                else if (syncedtargetInteractionFound == false)
                {
                    // Fail, can't find an interaction linked to us on the target queue
                    return false;
                }

                // If we have a loop callback, we have to check to see how long it's been since we last called it.  Call it now, if we are cleared to do that.
                if (loopCallback != null)
                {
                    // The callback runs at most once per notifySimMinutes; false from it aborts
                    // the sync, true restarts its timer.
                    if (SimClock.ElapsedTime(TimeUnit.Minutes, loopCallbackCalled) >= notifySimMinutes)
                    {
                        if (loopCallback())
                            loopCallbackCalled = SimClock.CurrentTime();
                        else
                            return false;
                    }
                }

                // Need to let the simulator update
                Simulator.Sleep(0);
            }

            // Time to set up the synchronization
            InstanceActor.SynchronizationRole = shouldBeMaster ? Sim.SyncRole.Leader : Sim.SyncRole.FollowerOnly;
            InstanceActor.SynchronizationTarget = targetSim;
            InstanceActor.SynchronizationLevel = Sim.SyncLevel.Started;
            return InstanceActor.WaitForSynchronizationLevelWithSim(targetSim, Sim.SyncLevel.Started, ignoreExitReasons ? ExitReason.None : ExitReason.Count, kNumMinToWaitOnSyncStart, loopCallback, notifySimMinutes, performSocializeWithTest);
        }

        public void PostLoop()
        {
            CopyExitReasonToLinkedInteraction();
        }

        public void FinishLinkedInteraction()
        {
            InstanceActor.AddExitReason(ExitReason.Finished);
            CopyExitReasonToLinkedInteraction();
        }

        public void FinishLinkedInteraction(bool isMaster)
        {
            // Only the master marks itself finished; the follower copies the exit reason and then
            // waits for the master.
            if (isMaster == true)
            {
                InstanceActor.AddExitReason(ExitReason.Finished);
            }
            
            CopyExitReasonToLinkedInteraction();
            if (isMaster == false)
            {
                WaitForMasterInteractionToFinish();
            }
        }

        public void CopyExitReasonToLinkedInteraction()
        {
            CopyExitReasonToLinkedInteraction(InstanceActor, LinkedInteractionInstance);
        }

        public void CopyExitReasonToLinkedInteraction(Sim actor, InteractionInstance instance)
        {
            if (instance != null)
            {
                // It's a lot easier to cancel the other interaction, than push a new exit reason on it.
                // The reason is that the other interaction may have already exited and we would need alot
                // more code to check for that, stop the routing etc...instead we simply can cancel it.
                ExitReason exitReason = actor.ExitReason;

                // Interaction transition system checks for these in the EndInteraction method.
                if ((exitReason & ExitReason.CancelledByPosture) != ExitReason.None)
                {
                    // Posture cancellation is changed to script cancellation, because the
                    // transition system treats the posture flag specially.
                    exitReason &= ~ExitReason.CancelledByPosture;
                    exitReason |= ExitReason.CanceledByScript;
                }

                Sim actor2 = instance.InstanceActor;

                // A running partner gets the exit reason; a queued one is cancelled; one not on
                // the queue is marked cancelled for its next loop.
                if (actor2.InteractionQueue.IsRunning(instance, true))
                {
                    actor2.AddExitReason(exitReason);
                }
                else if (actor2.InteractionQueue.HasInteraction(instance))
                {
                    // The running interaction isn't the one we are concerned about, but
                    //  the other interaction is somewhere on the queue.  Cancel it.
                    actor2.InteractionQueue.CancelInteraction(instance, false);
                }
                else
                {
                    // The other interaction is not on the queue; cancel it on its next loop.
                    instance.Cancelled = true;
                }
            }
        }

        public bool WaitForMasterInteractionToFinish()
        {
            Sim targetSim = GetSyncTarget();
            if (targetSim != null)
            {
                // Waits until this actor is finished or the partner's linked interaction stops
                // running, then copies this actor's exit reason across.
                while (!InstanceActor.HasExitReason(ExitReason.Finished) &&
                    targetSim.InteractionQueue.IsRunning(this.LinkedInteractionInstance, true))
                {
                    Simulator.Sleep(0);
                }
                PostLoop();
            }

            return (InstanceActor.HasExitReason(ExitReason.Finished));
        }

        public bool WaitForSyncComplete()
        {
            return WaitForSyncComplete(kNumMinToWaitOnSync);
        }        
        
        public bool WaitForSyncComplete(float waitTime)
        {
            if (LinkedInteractionInstance != null)
            {
                Sim actor = InstanceActor;
                Sim target = GetSyncTarget();

                // Our level is set before waiting, so the partner can see we have reached
                // Completed.
                actor.SynchronizationLevel = Sim.SyncLevel.Completed;
                bool completed = actor.WaitForSynchronizationLevelWithSim(target, Sim.SyncLevel.Completed, ExitReason.None, waitTime);
                Simulator.Sleep(0);

                return completed;
            }

            // Without a link there is nothing to sync with, and the result is false.
            return false;
        }

        public void ReplaceWalkStyle(Sim.WalkStyle walkStyle)
        {
            ReplaceWalkStyle(this.InstanceActor, walkStyle);
        }

        public void RequestWalkStyle(Sim.WalkStyle walkStyle)
        {
            RequestWalkStyle(this.InstanceActor, walkStyle);
        }

        public void ClearRequestedWalkStyles()
        {
            ClearRequestedWalkStyles(this.InstanceActor);
        }

        public void UnrequestWalkStyle(Sim.WalkStyle walkStyle)
        {
            UnrequestWalkStyle(this.InstanceActor, walkStyle);
        }

        private void CleanupWalkStyleRequests()
        {
            if (mWalkStyleRequestHelper != null)
            {
                mWalkStyleRequestHelper.Clear();
            }
        }

        protected void ReplaceWalkStyle(Sim sim, Sim.WalkStyle walkStyle)
        {
            // The helper is made on first use; Cleanup clears its requests when the interaction
            // ends.
            if (mWalkStyleRequestHelper == null)
            {
                mWalkStyleRequestHelper = new SimRoutingComponent.WalkStyleRequestHelper();
            }

            mWalkStyleRequestHelper.ReplaceAllRequests(sim, walkStyle);
        }

        protected void RequestWalkStyle(Sim sim, Sim.WalkStyle walkStyle)
        {
            if (mWalkStyleRequestHelper == null)
            {
                mWalkStyleRequestHelper = new SimRoutingComponent.WalkStyleRequestHelper();
            }

            mWalkStyleRequestHelper.Request(sim, walkStyle);
        }

        protected void ClearRequestedWalkStyles(Sim sim)
        {
            if (mWalkStyleRequestHelper != null)
            {
                mWalkStyleRequestHelper.UnrequestAll(sim);
            }
        }

        protected void UnrequestWalkStyle(Sim sim, Sim.WalkStyle walkStyle)
        {
            if (mWalkStyleRequestHelper != null)
            {
                mWalkStyleRequestHelper.Unrequest(sim, walkStyle);
            }
        }

        public StateMachineClient mCurrentStateMachine;

        [PersistableStatic]
        private static ulong sNextId = 1;

        private InteractionState mInteractionState = InteractionState.None;

        private AutonomySearchType mAutonomySearchType;

        private InteractionFlags mFlags;

        private SimRoutingComponent.WalkStyleRequestHelper mWalkStyleRequestHelper;

        public InteractionObjectPair InteractionObjectPair;

        public bool Prioritized;

        public bool ShouldReenque;

        public bool WasInUse;

        private bool mHidden;

        /// <summary>
        /// Whether the interaction is hidden in the queue.
        /// </summary>
        /// <returns></returns>
        public bool Hidden
        {
            get
            {
                return mHidden;
            }

            set
            {
                // The flag changes before the queue-changed event fires, and only when the value
                // really changes.
                if (mHidden != value)
                {
                    mHidden = value;
                    Sim actor = InstanceActor;
                    if (actor != null)
                    {
                        actor.InteractionQueue.FireQueueChanged();
                    }
                }
            }
        }

        public void RemoveInteractionByRef()
        {
            InstanceActor.InteractionQueue.RemoveInteractionByRef(this);
        }
        #endregion

        #region HUD support
        /// <summary>
        /// Gets the icon key for an interaction.
        /// </summary>
        public virtual ThumbnailKey GetIconKey()
        {
            if (Target != null)
            {
                ThumbnailKey tempKey = Target.GetThumbnailKey();
                // The key is a copy, so setting the size does not change the target's own key.
                tempKey.mSize = ThumbnailSize.Large;

                return tempKey;
            }

            return new ThumbnailKey();
        }

        public virtual bool IsWorkingInCareerInteraction
        {
            get 
            {
                return false; 
            }
        }

        public bool IsSocialInteraction
        {
            get
            {
                return (this is SocialInteraction);
            }
        }

        public virtual string DefaultToneText
        {
            get
            {
                return Localization.LocalizeString("Ui/Caption/HUD/InteractionQueue/Tones:AutomaticName");
            }
        }

        public virtual string DefaultToneDescription
        {
            get
            {
                return Localization.LocalizeString("Ui/Caption/HUD/InteractionQueue/Tones:AutomaticDescription");
            }
        }

        /// <summary>
        /// Interface for finer grained controls on the caption view
        /// </summary>
        public ObjectGuid InstanceActorGuid 
        { 
            get 
            { 
                return InstanceActor.ObjectId; 
            } 
        }

        public ISimDescription TargetActorSimDescription
        {
            get
            {
                Sim target = Target as Sim;

                if (target != null)
                {
                    return target.SimDescription;
                }
                else
                {
                    return null;
                }
            }
        }



        /// <summary>
        /// Utility function for creating a greyed-out tooltip callback
        /// which returns the passed-in localized string.  It uses an
        /// anonymous method to allow us to create a closure around the
        /// localized string.
        /// </summary>
        /// <param name="localizedString">Localized string</param>
        /// <returns>Greyed-Out Tooltip callback</returns>
        public static GreyedOutTooltipCallback CreateTooltipCallback(string localizedString)
        {
            // The closure captures the string, so each callback returns the text it was made with.
            return delegate() { return localizedString; };
        }

        #endregion

        #region New Pushes

        /// <summary>
        /// Tries to push this interaction onto the interaction queue after the
        /// running interaction as a "continuation"; this trigger the running
        /// interaction instance's cleanup code when that interaction instance
        /// is removed from the queue.
        /// </summary>
        /// <returns>True if succeeded</returns>
        public bool TryPushAsContinuation(InteractionInstance continuation)
        {
            return InstanceActor.InteractionQueue.TryPushAsContinuation(this, continuation);
        }

        /// <summary>
        /// Tries to push a new interaction instance with the supplied
        /// interaction definition as a "continuation" onto the stack. This
        /// continuation uses the same target interaction as the continuation's
        /// target.
        /// </summary>
        /// <param name="continuationDefinition">InteractionDefinition to push
        /// onto this interaction's stack.</param>
        /// <returns>True if succeeded</returns>
        public bool TryPushAsContinuation(InteractionDefinition continuationDefinition)
        {
            return InstanceActor.InteractionQueue.TryPushAsContinuation(this, continuationDefinition);
        }

        /// <summary>
        /// Tries to push a new interaction instance with the supplied
        /// interaction definition as a "continuation" onto the stack.
        /// </summary>
        /// <param name="continuationDefinition">InteractionDefinition to push
        /// onto the stack.</param>
        /// <param name="target">The target for this interaction continuation.</param>
        /// <returns>True if succeeded</returns>
        public bool TryPushAsContinuation(InteractionDefinition continuationDefinition, IGameObject target)
        {
            return InstanceActor.InteractionQueue.TryPushAsContinuation(this, continuationDefinition, target);
        }

        /// <summary>
        /// Sets this interaction instance as a continuation of another
        /// running interaction instance, but doesn't attempt to push the
        /// interaction.
        /// </summary>
        /// <param name="runningInteraction">Currently running interaction</param>
        /// <param name="mustRun">true if the interaction must run</param>
        public void SetAsContinuation(InteractionInstance runningInteraction, bool mustRun)
        {
            SetAsContinuation(null, runningInteraction, mustRun, true);
        }

        /// <summary>
        /// Sets this interaction instance as a continuation of another
        /// running interaction instance, but doesn't attempt to push the
        /// interaction.
        /// </summary>
        /// <param name="runningInteraction">Currently running interaction</param>
        /// <param name="mustRun">true if the interaction must run</param>
        /// <param name="assertOnFail">If test criteria not met, assert.</param>
        public void SetAsContinuation(InteractionInstance triggeringInteraction, InteractionInstance runningInteraction, bool mustRun, bool assertOnFail)
        {
            if (triggeringInteraction == null)
            {
                // With no separate trigger, flags are inherited from the running interaction.
                triggeringInteraction = runningInteraction;
            }

            if (runningInteraction != null)
            {
                // A continuation joins the running interaction's group, which
                // ValidateCommodityUpdates and PushedAsContinuation depend on.
                GroupId = runningInteraction.GroupId;

                // propagate autonomy status
                SetFlags(InteractionFlags.Autonomous, triggeringInteraction.Autonomous);

                // copy the flags that continuations inherit from the triggering interaction
                SetFlags(InteractionFlags.ContinuationInheritedMask, triggeringInteraction.mFlags);
                SetFlags(InteractionFlags.MustCompleteBeforeRepush, true);

            }

            MustRun = mustRun;
            if (MustRun && InstanceActor != null)
            {
                InstanceActor.Autonomy.UpdateCacheIfNeeded(Target);
                // A must-run continuation is raised to the top priority during a birth or a fire
                // emergency.
                if (InstanceActor.Autonomy.BabyIsComing || InstanceActor.Autonomy.IsOnFire || InstanceActor.Autonomy.IsFireOnLot)
                {
                    SetPriority(InteractionPriorityLevel.MaxDeath);
                }
            }
        }

        #endregion

        #region Nested types
        public delegate void InsideLoopFunction(StateMachineClient smc, LoopData loopData);

        public delegate void InteractionPriorityChanged();

        public struct LoopData
        {
            public float mLifeTime;
            public float mDeltaTime;
        }
        #endregion
    }
}
