/*
 * Sends a Sim into a rabbit hole building and, in a text-adventure variant, runs a chain of timed
 * stages built from table data while the Sim is inside. Run reads the actor's posture to record
 * whether it starts standing, riding or leading a horse. It then asks any group to confirm
 * leaving, runs the BeforeRouting hook, routes in and calls the abstract InRabbitHole. On the way
 * out it reconciles posture and releases the horse link. mInitialSimState and mCurrentSimState are
 * shared state: AssignHorseAndPosture and RemoveHorseFromInteraction change the current state
 * while the Sim is inside, and AdjustPosture compares the two at exit to mount, dismount, start
 * leading or remove the horse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class RabbitHole : GameObject, IMetaObject, IHasGuid<RabbitHoleType>, IGenerateCarTraffic, ISupportMapTags
    {
        /// <summary>
        /// Generic over the acting Sim and the rabbit hole target. Derived classes supply
        /// InRabbitHole and may override the Before/After hooks, which Run calls in a fixed order.
        /// </summary>
        public abstract class RabbitHoleInteraction<TActor, TRabbitHole>
            : Interaction<TActor, TRabbitHole> , RabbitHole.IRabbitHoleFollowers, IOverrideGetSlaveInteractionName, Sim.IHasCustomDismountLocation
        where TActor : Sim
        where TRabbitHole : RabbitHole
        {
            #region RabbitHoleFollowers
            /// <summary>
            /// Created lazily by AddFollower and null until the first follower is added;
            /// SimFollowers and HasFollowers both treat null as no followers.
            /// </summary>
            private List<Sim> mSimFollowers;

            /// <summary>
            /// Returns null rather than an empty list when no follower was ever added. Otherwise it
            /// returns the live list itself, pruned of destroyed Sims.
            /// </summary>
            public System.Collections.Generic.List<Sim> SimFollowers
            {
                get
                {
                    if (this.mSimFollowers == null)
                    {
                        return null;
                    }
                    // The index only advances when nothing was removed, so the element that shifts
                    // into slot i is also checked. With [A, destroyed B, C], B is removed at i=1
                    // and C is then tested at i=1.
                    for (int i = 0; i < this.mSimFollowers.Count; )
                    {
                        if (this.mSimFollowers[i].HasBeenDestroyed)
                        {
                            this.mSimFollowers.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                    return this.mSimFollowers;
                }
            }
            /// <summary>
            /// Ignores destroyed Sims and Sims already present, so each live Sim appears at most
            /// once.
            /// </summary>
            public void AddFollower(Sim s)
            {
                if (!(s.HasBeenDestroyed))
                {
                    if (this.mSimFollowers == null)
                    {
                        this.mSimFollowers = new List<Sim>();
                    }
                    if (!this.mSimFollowers.Contains(s))
                    {
                        this.mSimFollowers.Add(s);
                    }
                }
            }

            /// <summary>
            /// Reads the raw count and does not prune destroyed Sims the way SimFollowers does.
            /// </summary>
            public bool HasFollowers()
            {
                if (this.mSimFollowers == null)
                {
                    return false;
                }
                return this.mSimFollowers.Count > 0;
            }
            #endregion
            #region InitialSimState
            /// <summary>
            /// The initial state is set once in Run from the actor's posture, and the current state
            /// starts equal to it. AdjustPosture, Cleanup and the end of Run decide what to do with
            /// the horse by comparing the two.
            /// </summary>
            private RabbitHole.SimRabbitHoleState mInitialSimState;
            private RabbitHole.SimRabbitHoleState mCurrentSimState;
            #endregion
            #region Horse
            /// <summary>
            /// Set in Run from the riding or leading posture's container, or later by
            /// AssignHorseAndPosture.
            /// </summary>
            public Sim Horse;
            /// <summary>
            /// Set by RemoveHorseFromInteraction. When true, AdjustPosture disposes the horse's
            /// SimDescription after removing the horse.
            /// </summary>
            private bool mDisposeHorseDescription;
            #endregion
            /// <summary>
            /// Called by Run between StandardEntry and StandardExit. Its result, ANDed with
            /// AfterExitingRabbitHole, becomes Run's return value.
            /// </summary>
            protected abstract bool InRabbitHole();
            public override void Cleanup()
            {
                // Only the case where a horse came in but none goes out clears the reference; if
                // both states are mounted, or both are standing, Horse is kept.
                if (this.mInitialSimState != RabbitHole.SimRabbitHoleState.Standing && this.mCurrentSimState == RabbitHole.SimRabbitHoleState.Standing)
                {
                    // No computer accessibles inside the rabbithole so we clean up the reference to our horse. To clean up the rest of the horse
                    // we are expecting the leading/riding to be removed, so the horse will be removed by autonomy.
                    this.Horse = null;
                }
                base.Cleanup();
            }

            protected override bool Run()
            {
                // If we are riding or leading - start off with that.
                Posture posture = this.Actor.Posture;
                // The posture type decides the initial state, and for riding or leading the
                // posture's container becomes Horse. A container that is not a Sim leaves Horse
                // null.
                if (posture is RidingPosture)
                {
                    this.Horse = posture.Container as Sim;
                    this.mInitialSimState = SimRabbitHoleState.Riding;
                    this.mCurrentSimState = this.mInitialSimState;
                }
                else if (posture is LeadingHorsePosture)
                {
                    this.Horse = posture.Container as Sim;
                    this.mInitialSimState = SimRabbitHoleState.Leading;
                    this.mCurrentSimState = this.mInitialSimState;
                }
                else
                {
                    this.mInitialSimState = SimRabbitHoleState.Standing;
                    this.mCurrentSimState = this.mInitialSimState;
                }
                GroupingSituation situationOfType = this.Actor.GetSituationOfType<GroupingSituation>();
                // Interactions implementing IGroupAllowedRabbitholeInteraction skip this check.
                // Otherwise a Sim in a grouping situation that does not confirm leaving ends Run
                // with false before any routing.
                if (situationOfType != null && !(this is IGroupAllowedRabbitholeInteraction))
                {
                    if (!situationOfType.ConfirmLeaveGroup((Sim)this.Actor))
                    {
                        return false;
                    }
                }
                bool flag = true;
                // The initial true is replaced by the hook's result. Only a standing Sim then
                // waits for a carpool, and only when BeforeRouting passed.
                flag = this.BeforeRouting((Sim)this.Actor);
                if (flag && this.mInitialSimState == SimRabbitHoleState.Standing)
                {
                    flag = CarpoolManager.WaitForCarpool(this.Actor);
                }
                // Riders need the mounted sync with the horse running, and leaders need the linked
                // leading interaction, before routing; either failing ends Run with false.
                if (this.mInitialSimState == SimRabbitHoleState.Riding && !this.StartMountedSync())
                {
                    return false;
                }
                if (this.mInitialSimState == SimRabbitHoleState.Leading && !LeadingHorsePosture.StartLeadingInteractionWithHorse((Sim)this.Actor, this))
                {
                    return false;
                }
                // Only a standing Sim may use a car; riders and leaders route without one. Routing
                // is skipped when any earlier hook returned false.
                bool flag2 = (flag && this.RouteNearEntranceAndIntoBuilding(mInitialSimState == SimRabbitHoleState.Standing, Route.RouteMetaType.BuildingAndPortalsOnly));
                if (flag2)
                {
                    // The order inside the building is entry, the derived InRabbitHole, exit, the
                    // pre-exit hook, posture reconciliation, leaving, then the post-exit hook.
                    // AdjustPosture runs before ExitRabbitHoleAndRouteAway, which receives Horse
                    // and mCurrentSimState, so the Sim leaves with the posture it ended up in.
                    this.StandardEntry(false);
                    bool ret = InRabbitHole();
                    this.StandardExit(false, false);
                    this.BeforeExitRabbitHoleAndRouteAway((Sim)this.Actor);
                    AdjustPosture();
                    ExitRabbitHoleAndRouteAway();
                    // A false from AfterExitingRabbitHole fails Run even when InRabbitHole
                    // succeeded.
                    ret &= AfterExitingRabbitHole();
                    // Teardown uses the current state, not the initial one, because the Sim may
                    // have mounted, dismounted or started leading while inside.
                    if (this.mCurrentSimState == SimRabbitHoleState.Riding)
                    {
                        this.StopMountedSync();
                    }
                    else if (this.mCurrentSimState == SimRabbitHoleState.Leading)
                    {
                        LeadingHorsePosture.FinishInteractionWithLeadingHorse(this);
                    }
                    return ret;
                }
                // Reached only when routing failed or was skipped. For the school interaction, a
                // Sim with the Germy buff is given one day of paid time off and shown the sick-day
                // notice.
                if(this is GoToSchoolInRabbitHole)
                {
                    if(this.Actor.BuffManager.HasElement(BuffNames.Germy))
                    {
                        this.Actor.School.TakePaidTimeOff(1);
                        this.Actor.ShowTNSIfSelectable(TNSNames.SickDayTNS);
                    }
                }
                return false;
            }
            /// <summary>
            /// Overridable leaving step. The default hands the target the actor, the horse and the
            /// current state.
            /// </summary>
            protected virtual void ExitRabbitHoleAndRouteAway()
            {
                this.Target.ExitRabbitHoleAndRouteAway((Sim)this.Actor, this.Horse, this.mCurrentSimState);
            }
            /// <summary>
            /// Called while the Sim is inside to switch it to riding or leading. The horse is added
            /// to the target's use list only when Horse was null before the call.
            /// </summary>
            public void AssignHorseAndPosture(Sim horse, RabbitHole.SimRabbitHoleState newState)
            {
                this.mCurrentSimState = newState;
                if (this.Horse == null)
                {
                    Target.AddToUseList(horse);
                }
                this.Horse = horse;
            }
            /// <summary>
            /// Marks the Sim as leaving on foot and drops the horse from the target's use list.
            /// Horse itself stays set so AdjustPosture can still reach the horse to remove it.
            /// </summary>
            public void RemoveHorseFromInteraction(bool disposeHorseDescription)
            {
                this.mDisposeHorseDescription = disposeHorseDescription;
                this.mCurrentSimState = RabbitHole.SimRabbitHoleState.Standing;
                this.Target.RemoveFromUseList(this.Horse);
            }
            /// <summary>
            /// Reconciles the posture at exit from the pair of states. Leading to standing ends the
            /// lead and queues the horse to destroy itself. Riding to standing dismounts and
            /// destroys the horse. Standing to riding or leading mounts or starts leading. Riding
            /// to leading dismounts, then leads. Any other change, such as leading to riding, does
            /// nothing.
            /// </summary>
            private void AdjustPosture()
            {
                // Same state on both sides: only a leader needs work. Its leading posture is
                // rebuilt under a new in-rabbit-hole posture, with createLinkedInteraction false
                // because the linked interaction from Run is still in place.
                if (this.mCurrentSimState == this.mInitialSimState)
                {
                    if (this.mCurrentSimState == RabbitHole.SimRabbitHoleState.Leading)
                    {
                        InRabbitHolePosture inRabbitHolePosture = this.Actor.Posture as InRabbitHolePosture;
                        // Each branch returns without change when the actor is not in an
                        // InRabbitHolePosture.
                        if (inRabbitHolePosture == null)
                        {
                            return;
                        }
                        this.Actor.PopPosture();
                        this.SetToLeadingPosture(false);
                    }
                    return;
                }
                if (this.mCurrentSimState == RabbitHole.SimRabbitHoleState.Standing)
                {
                    if (this.mInitialSimState == RabbitHole.SimRabbitHoleState.Leading)
                    {
                        // Ends the leading link and waits for sync before the horse is cancelled
                        // and its posture is popped.
                        LeadingHorsePosture.FinishInteractionWithLeadingHorse(this);
                        this.FinishLinkedInteraction();
                        this.WaitForSyncComplete();
                        this.Horse.AddExitReason(ExitReason.CanceledByScript);
                        this.Horse.PopPosture();
                        SimDescription simDescription = this.Horse.SimDescription;
                        // The SimDescription is read before the horse is queued to destroy itself
                        // at MaxDeath priority, so it can still be disposed when requested.
                        this.Horse.InteractionQueue.AddNext(Sim.DestroyMyselfAndSleep.Singleton.CreateInstance(this.Horse, this.Horse, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false));
                        if (this.mDisposeHorseDescription)
                        {
                            simDescription.Dispose(true);
                        }
                        return;
                    }
                    // Unlike the leading case, the horse is destroyed directly. If dismounting
                    // fails, nothing else happens.
                    if (this.mInitialSimState == RabbitHole.SimRabbitHoleState.Riding)
                    {
                        if (!this.RemoveRidingPosture())
                        {
                            return;
                        }
                        SimDescription simDescription2 = this.Horse.SimDescription;
                        this.Horse.Destroy();
                        if (this.mDisposeHorseDescription)
                        {
                            simDescription2.Dispose(true);
                        }
                        // RemoveRidingPosture popped the in-rabbit-hole posture, so a fresh one is
                        // set so the actor still counts as inside.
                        this.Actor.Posture = new InRabbitHolePosture((Sim)this.Actor, this.Target.RabbitHoleProxy);
                        return;
                    }
                }
                else if (this.mInitialSimState == RabbitHole.SimRabbitHoleState.Standing)
                {
                    // Standing to riding: pop the in-rabbit-hole posture, then SetToRidingPosture
                    // mounts and sets a new one.
                    if (this.mCurrentSimState == RabbitHole.SimRabbitHoleState.Riding)
                    {
                        InRabbitHolePosture inRabbitHolePosture = this.Actor.Posture as InRabbitHolePosture;
                        if (inRabbitHolePosture == null)
                        {
                            return;
                        }
                        this.Actor.PopPosture();
                        this.SetToRidingPosture();
                        return;
                    }
                    else if (this.mCurrentSimState == RabbitHole.SimRabbitHoleState.Leading)
                    {
                        // Standing to leading: the lead is started with a new linked interaction,
                        // because none existed at entry.
                        InRabbitHolePosture inRabbitHolePosture = this.Actor.Posture as InRabbitHolePosture;
                        if (inRabbitHolePosture == null)
                        {
                            return;
                        }
                        this.Actor.PopPosture();
                        this.SetToLeadingPosture(true);
                    }
                    return;
                }
                else if (this.mInitialSimState == RabbitHole.SimRabbitHoleState.Riding && this.mCurrentSimState == RabbitHole.SimRabbitHoleState.Leading)
                {
                    // Riding to leading: dismount first, then start leading with a new linked
                    // interaction.
                    if (!this.RemoveRidingPosture())
                    {
                        return;
                    }
                    this.SetToLeadingPosture(true);
                }
            }

            private bool RemoveLeadingPosture()
            {
                InRabbitHolePosture inRabbitHolePosture = this.Actor.Posture as InRabbitHolePosture;
                if (inRabbitHolePosture == null)
                {
                    return false;
                }
                this.Actor.PopPosture();
                LeadingHorsePosture.FinishInteractionWithLeadingHorse(this);
                LeadingHorsePosture.ReleaseHorseFromLeadingPosture((Sim)this.Actor, this.Horse, false);
                return true;
            }

            /// <summary>
            /// Mounts the horse, starts the mounted sync, then sets an in-rabbit-hole posture over
            /// the riding one, which GetSyncTarget relies on to find the horse.
            /// </summary>
            private void SetToRidingPosture()
            {
                RidingPosture.AnimateAndStartRiding((Sim) this.Actor, this.Horse, false, false);
                this.StartMountedSync();
                this.Actor.Posture = new InRabbitHolePosture((Sim)this.Actor, this.Target.RabbitHoleProxy);
            }

            /// <summary>
            /// Pops the in-rabbit-hole posture, stops the mounted sync, dismounts, places the actor
            /// at the horse's position, idles and yields one simulator tick. Returns false without
            /// changes when the actor is not in an InRabbitHolePosture.
            /// </summary>
            private bool RemoveRidingPosture()
            {
                InRabbitHolePosture inRabbitHolePosture = this.Actor.Posture as InRabbitHolePosture;
                if (inRabbitHolePosture == null)
                {
                    return false;
                }
                this.Actor.PopPosture();
                this.StopMountedSync();
                RidingPosture.PostDismount((Sim)this.Actor, (Sim)this.Horse);
                this.Actor.UnParent();
                this.Actor.SetPosition(this.Horse.Position);
                this.Actor.LoopIdle();
                Simulator.Sleep(1u);
                return true;
            }

            /// <summary>
            /// createLinkedInteraction is false when leading already held at entry and true when
            /// leading begins inside the building.
            /// </summary>
            private void SetToLeadingPosture(bool createLinkedInteraction)
            {
                LeadingHorsePosture.StartLeadingPosture((Sim)this.Actor, this.Horse, false);
                if (createLinkedInteraction)
                {
                    LeadingHorsePosture.StartLeadingInteractionWithHorse((Sim)this.Actor, this);
                }
                this.Actor.Posture = new InRabbitHolePosture((Sim)this.Actor, this.Target.RabbitHoleProxy);
            }
            /// <summary>
            /// Aims at the rabbit hole proxy's position, or Vector3.OutOfWorld when the cast target
            /// is null.
            /// </summary>
            public override Vector3 GetTargetPosition()
            {
                RabbitHole rabbitHole = (RabbitHole)this.Target;
                if (rabbitHole != null)
                {
                    return rabbitHole.RabbitHoleProxy.Position;
                }
                return Vector3.OutOfWorld;
            }
            /// <summary>
            /// Hook run before routing. Returning false skips routing and fails Run.
            /// </summary>
            protected virtual bool BeforeRouting(Sim actor)
            {
                return true;
            }
            /// <summary>
            /// Passed as a callback to the target's route-and-enter call.
            /// </summary>
            protected virtual bool BeforeEnteringRabbitHole()
            {
                return true;
            }
            /// <summary>
            /// The default routes and enters through the target, passing BeforeEnteringRabbitHole
            /// along as the callback.
            /// </summary>
            protected virtual bool RouteNearEntranceAndIntoBuilding(bool canUseCar, Route.RouteMetaType routeMetaType)
            {
                return Target.RouteNearEntranceAndEnterRabbitHole((Sim)(object)Actor, this, BeforeEnteringRabbitHole, canUseCar, routeMetaType, true);
            }
            /// <summary>
            /// The default handles a fake sick day spent at the workplace. When the actor's
            /// occupation has a fake sick day and its career location belongs to this building, the
            /// Sim is caught. It is fired when the sick-call count times the modifier reaches the
            /// cap; otherwise it is flagged as punished and gets a performance change.
            /// </summary>
            protected virtual void BeforeExitRabbitHoleAndRouteAway(Sim actor)
            {
                Occupation occupation = this.Actor.Occupation;
                if (occupation != null && occupation.IsFakeSickDay && occupation.CareerLoc.Owner == this.Target)
                {
                    // For example, with a modifier of 2 and a cap of 5, three sick calls give 6 >=
                    // 5 and the Sim is fired, while two give 4 and the Sim is only caught.
                    bool fired = occupation.TimesCalledInSick * Occupation.kFakeSickDayCaughtChanceNumSickDaysMod >= Occupation.kFakeSickDayCaughtChanceNumSickDaysModCap;
                    string tnsKey = fired ? "Gameplay/Careers/FakeSickDay:FiredInRabbitHoleTNS" : "Gameplay/Careers/FakeSickDay:CaughtInRabbitHoleTNS";
                    if (fired)
                    {
                        occupation.LeaveJob(Career.LeaveJobReason.kFired);
                    }
                    else
                    {
                        occupation.HasReceivedFakeSickDayPunishment = true;
                        occupation.UpdatePerformanceOrExperience(Occupation.kFakeSickDayCaughtPerfChange);
                    }
                    // The notice points at the building in a system style by default, and switches
                    // to the boss's Sim with a negative style when the boss is instantiated.
                    ObjectGuid guid = Target.ObjectId;
                    Sims3.UI.StyledNotification.NotificationStyle tnsStyle = Sims3.UI.StyledNotification.NotificationStyle.kSystemMessage;
                    if (occupation.Boss != null && occupation.Boss.CreatedSim != null)
                    {
                        guid = occupation.Boss.CreatedSim.ObjectId;
                        tnsStyle = Sims3.UI.StyledNotification.NotificationStyle.kGameMessageNegative;
                    }
                    Actor.ShowTNSAndPlayStingIfSelectable(Localization.LocalizeString(Actor.IsFemale, tnsKey, new object[] { Actor, occupation.TimesCalledInSick }), tnsStyle, 
                        guid, Actor.ObjectId, "sting_get_cought_faking_sick");
                }
            }
            /// <summary>
            /// Hook after leaving. Returning false makes Run return false.
            /// </summary>
            protected virtual bool AfterExitingRabbitHole()
            {
                return true;
            }
            /// <summary>
            /// Defaults to false; derived interactions may override it.
            /// </summary>
            public virtual bool CanWooHooDuringInteraction
            {
                get
                {
                    return false;
                }
            }
            /// <summary>
            /// Links this interaction with the horse. A GiveFreeRein head interaction is linked to
            /// this directly; otherwise a MountedSlaveInteraction is queued next on the horse. Sync
            /// is then checked and started. Finally a HorsebackRiding state machine is acquired,
            /// actor x and horse y enter Enter Mounted, and Mounted is requested.
            /// </summary>
            protected bool StartMountedSync()
            {
                // The actor's bridge origin is saved before it is cleared; for a non-human actor
                // the horse's origin is used instead. The saved origin's request is made before
                // the state machine is acquired.
                BridgeOrigin bridgeOrigin = Actor.BridgeOrigin;
                Sim syncTarget = GetSyncTarget();
                if (Actor.IsHuman || syncTarget != null)
                {
                    InteractionInstance interactionInstance = syncTarget.InteractionQueue.GetHeadInteraction();
                    if (interactionInstance is Sim.GiveFreeRein)
                    {
                        interactionInstance.LinkedInteractionInstance = this;
                    }
                    else
                    {
                        InteractionInstance interactionInstance2 = Sim.MountedSlaveInteraction.Singleton.CreateInstance(Actor, syncTarget, GetPriority(), Autonomous, CancellableByPlayer);
                        interactionInstance2.LinkedInteractionInstance = this;
                        if (!syncTarget.InteractionQueue.AddNext(interactionInstance2))
                        {
                            return false;
                        }
                    }
                    if (!SafeToSync())
                    {
                        return false;
                    }
                    if (!StartSync(true))
                    {
                        return false;
                    }
                }
                if (Actor.IsHuman)
                {
                    mCurrentStateMachine = Actor.Posture.CurrentStateMachine;
                    Actor.BridgeOrigin = null;
                }
                else if (syncTarget != null)
                {
                    mCurrentStateMachine = syncTarget.Posture.CurrentStateMachine;
                    bridgeOrigin = syncTarget.BridgeOrigin;
                    syncTarget.BridgeOrigin = null;
                }
                else
                {
                    // With no sync target, the actor plays alone and no y actor is set.
                    syncTarget = Actor;
                }
                if (bridgeOrigin != null)
                {
                    bridgeOrigin.MakeRequest();
                }
                mCurrentStateMachine = StateMachineClient.Acquire(Actor, "HorsebackRiding", AnimationPriority.kAPMinus2);
                mCurrentStateMachine.SetActor("x", Actor);
                mCurrentStateMachine.EnterState("x", "Enter Mounted");
                if (syncTarget != Actor)
                {
                    mCurrentStateMachine.SetActor("y", syncTarget);
                    mCurrentStateMachine.EnterState("y", "Enter Mounted");
                }
                mCurrentStateMachine.RequestState("x", "Mounted");
                return true;
            }
            /// <summary>
            /// Ends the linked horse interaction, copies this interaction's exit reason to it, then
            /// waits for sync completion and returns that result.
            /// </summary>
            protected bool StopMountedSync()
            {
                FinishLinkedInteraction(true);
                CopyExitReasonToLinkedInteraction();
                return WaitForSyncComplete();
            }
            /// <summary>
            /// Inside the building the in-rabbit-hole posture sits over the riding posture, so the
            /// horse is read from the previous posture. While riding outside, it is the current
            /// posture's container. Otherwise the base rule applies.
            /// </summary>
            public override Sim GetSyncTarget()
            {
                if (Actor.Posture is InRabbitHolePosture && this.Actor.Posture.PreviousPosture is RidingPosture)
                {
                    return Actor.Posture.PreviousPosture.Container as Sim;
                }
                if (Actor.Posture is RidingPosture)
                {
                    return Actor.Posture.Container as Sim;
                }
                return base.GetSyncTarget();
            }
            /// <summary>
            /// Builds the name for the horse's linked interaction. The name constant in this
            /// interaction's key is replaced with the mounted-slave suffix, and the result is
            /// localized by the horse's gender with the actor and horse as arguments.
            /// </summary>
            public virtual string GetSlaveInteractionName()
            {
                Type mTargetType = InteractionDefinitionUtilities.GetTargetType(InteractionDefinition);
                string interactionLocalizationKey = InteractionDefinitionUtilities.GetInteractionLocalizationKey(mTargetType, InteractionObjectPair);
                interactionLocalizationKey = interactionLocalizationKey.Replace(InteractionDefinitionUtilities.kInteractionNameConstant, ":MountedSlaveInteractionName");
                Sim horse = this.GetSyncTarget();
                return Localization.LocalizeString(horse.IsFemale, interactionLocalizationKey, new object[]
			{
				this.Actor,
				horse
			});
            }

            /// <summary>
            /// The dismount point is the proxy's routing slot nearest the horse, with a fixed
            /// distance of 2. objFootprintToIgnore is left unchanged.
            /// </summary>
            public Vector3 GetDismountLocation(Sim rider, Sim horse, out float distanceAway, ref GameObject objFootprintToIgnore)
            {
                distanceAway = 2f;
                Slot nearestRoutingSlot = this.Target.RabbitHoleProxy.GetNearestRoutingSlot(horse.Position);
                return this.Target.RabbitHoleProxy.GetPositionOfSlot(nearestRoutingSlot);
            }
        }

        public abstract partial class RabbitHoleTextAdventureBase<TActor, TRabbitHole> : RabbitHoleInteraction<TActor, TRabbitHole>
            where TActor : Sim
            where TRabbitHole : RabbitHole
        {
            public partial class RabbitHoleTextAdventureStage : TimedStage
            {
                /// <summary>
                /// The protected constructor here leaves these fields unset.
                /// </summary>
                protected Sim mActor;
                protected InteractionInstance mParentInteraction;

                /// <summary>
                /// An index into mStages, not a row ID; -1 means the adventure ends after this
                /// stage. Rows skipped for an empty or unknown TASType are not counted, which
                /// shifts later indexes down.
                /// </summary>
                protected int mNextStateIndex = -1;
                public int NextStateIndex
                {
                    get { return this.mNextStateIndex; }
                    set { this.mNextStateIndex = value; }
                }

                protected RabbitHoleTextAdventureStage()
                {
                }
            }

            /// <summary>
            /// Localization Path
            /// </summary>
            public const string kLocPath = "Gameplay/Excel/RabbitHoleTextAdventure/";

            /// <summary>
            /// Given a text adventure stage type, create the matching stage from the row data
            /// </summary>
            public virtual Stage ParseTASType(string tasType, XmlDbRow rowData, string locPath)
            {
                Stage stage = null;

                // Unknown type names match no case and return null, which GenerateAdventureTree
                // skips.
                switch (tasType)
                {
                    case "ChoiceStage":
                        stage = CreateRabbitHoleTextAdventureChoiceStage(rowData, locPath);

                        break;
                    case "RandomNextStage":
                        stage = CreateRHTARandomNextStage(rowData, locPath);

                        break;
                    case "RelationshipWithRandomSimOfOccultStage":
                        stage = CreateRTHARelationshipWithRandomSimOfOccultStage(rowData, locPath);
                        break;
                    case "RewardStage":
                        stage = CreateRabbitHoleTextAdventureRewardStage(rowData, locPath);

                        break;
                    case "SkillTestStage":
                        stage = CreateRabbitHoleTextAdventureSkillTestStage(rowData, locPath);

                        break;
                    case "TnsStage":
                        stage = CreateRabbitHoleTextAdventureTnsStage(rowData, locPath);

                        break;
                }
                return stage;
            }
            /// <summary>
            /// Given an adventure sheet, parse it and generate our stage list.
            /// </summary>
            public virtual void GenerateAdventureTree(string adventureSheet)
            {
                // Picks the sheet named adventureSheet from the shared table data. The key prefix
                // is kLocPath, the sheet name and a colon, so sheet Foo gives
                // "Gameplay/Excel/RabbitHoleTextAdventure/Foo:".
                XmlDbData rabbitHoleTextAdventure = XmlDbData.ReadData("RabbitHoleTextAdventure");
                XmlDbTable table = null;
                rabbitHoleTextAdventure.Tables.TryGetValue(adventureSheet, out table);

                string locPath = kLocPath + adventureSheet + ":";

                // create our stage collection
                mStages = new List<Stage>();

                // Each stage is appended in row order, so its position in mStages is the index
                // that NextTASId and similar parameters must refer to.
                foreach (XmlDbRow row in table.Rows)
                {
                    string TASType = row.GetString("TASType");
                    if (String.IsNullOrEmpty(TASType))
                        continue;

                    Stage myStage = ParseTASType(TASType, row, locPath);

                    // parse
                    if (myStage != null)
                    {
                        this.mStages.Add(myStage); // add our stage..
                    }
                }
            }



            public virtual RabbitHoleTextAdventureTnsStage CreateRabbitHoleTextAdventureTnsStage(XmlDbRow rowData, string locPath)
            {
                // Duration is a random value between MinDuration and MaxDuration, which default to
                // 1 and 15.
                float duration = RandomUtil.GetFloat(rowData.GetFloat("MinDuration", 1), rowData.GetFloat("MaxDuration", 15));
                int nextStageID = rowData.GetInt("NextTASId", -1);

                string TNSNameRaw = rowData.GetString("Parameter1");
                TNSNames myTNS = TNSNames.None;
                object myName;
                // Parameter1 is tried as a TNSNames value, ignoring case. A match other than None
                // builds the stage from the enum; anything else is used as a localization key
                // under locPath.
                bool worked = ParserFunctions.TryParseEnumType(typeof(TNSNames), TNSNameRaw, out myName, true);

                if (worked)
                    myTNS = (TNSNames)myName;

                if (worked && myTNS != TNSNames.None)
                    return new RabbitHoleTextAdventureTnsStage(this, Actor, duration, nextStageID, myTNS);
                else
                {
                    string text = locPath + TNSNameRaw;
                    return new RabbitHoleTextAdventureTnsStage(this, Actor, duration, nextStageID, text);
                }
            }

            public virtual RabbitHoleTextAdventureChoiceStage CreateRabbitHoleTextAdventureChoiceStage(XmlDbRow rowData, string locPath)
            {
                float duration = RandomUtil.GetFloat(rowData.GetFloat("MinDuration", 1), rowData.GetFloat("MaxDuration", 15));

                // Reads three localization keys (Parameter1, 2, 4) and two next-stage indexes
                // (Parameter3, 5, defaulting to -1). Next stages come from these parameters
                // instead of NextTASId.
                string locKey1 = locPath + rowData.GetString("Parameter1");
                string locKey2 = locPath + rowData.GetString("Parameter2");
                int nextStateID1 = rowData.GetInt("Parameter3", -1);

                string locKey3 = locPath + rowData.GetString("Parameter4");
                int nextStateID2 = rowData.GetInt("Parameter5", -1);

                return new RabbitHoleTextAdventureChoiceStage(
                    this, Actor, duration, locKey1, locKey2, nextStateID1, locKey3, nextStateID2);
            }

            public virtual RabbitHoleTextAdventureSkillTestStage
                CreateRabbitHoleTextAdventureSkillTestStage(XmlDbRow rowData, string locPath)
            {
                float duration = RandomUtil.GetFloat(rowData.GetFloat("MinDuration", 1), rowData.GetFloat("MaxDuration", 15));

                // Parameter1 names the skill, Parameter2 and 3 the chance bounds (default -1),
                // Parameter4 the next index and Parameter5 the test length (default 100). The
                // constructor takes them in the order minChance, testLength, maxChance.
                SkillNames mySkill = rowData.GetEnum<SkillNames>("Parameter1", SkillNames.None);

                int minChance = rowData.GetInt("Parameter2", -1);

                int maxChance = rowData.GetInt("Parameter3", -1);

                int nextStateID = rowData.GetInt("Parameter4", -1);
                float testLength = rowData.GetFloat("Parameter5", 100);

                return new RabbitHoleTextAdventureSkillTestStage(this, Actor, duration, mySkill, minChance, testLength, maxChance, nextStateID);
            }

            public virtual RabbitHoleTextAdventureRewardStage CreateRabbitHoleTextAdventureRewardStage(XmlDbRow rowData, string locPath)
            {
                float duration = RandomUtil.GetFloat(rowData.GetFloat("MinDuration", 1), rowData.GetFloat("MaxDuration", 15));

                int nextStateID = rowData.GetInt("NextTASId", -1);

                Origin myOrigin = rowData.GetEnum<Origin>("Parameter1", Origin.None);

                ArrayList rewards = new ArrayList();

                RewardInfo info;
                string rewardKey;
                // Parameter2 through Parameter6 are each tried as a reward. Ones that fail to
                // parse are skipped, so the list holds zero to five rewards.
                for (int i = 2; i <= 6; i++)
                {
                    rewardKey = rowData.GetString("Parameter" + i.ToString());
                    bool worked = RewardsManager.TryParseReward(rewardKey, out info);
                    if (worked)
                        rewards.Add(info);
                }

                return new RabbitHoleTextAdventureRewardStage(this, Actor, duration, nextStateID, rewards, myOrigin);
            }

            public virtual RTHARelationshipWithRandomSimOfOccultStage CreateRTHARelationshipWithRandomSimOfOccultStage(XmlDbRow rowData, string locPath)
            {
                float minDuration = RandomUtil.GetFloat(rowData.GetFloat("MinDuration", 1));
                float maxDuration = rowData.GetFloat("MaxDuration", 15);
                float time = RandomUtil.GetFloat(minDuration, maxDuration);

                int nextStateID = rowData.GetInt("NextTASId", -1);

                OccultTypes occultFlags = OccultTypes.None;
                List<OccultTypes> occultTypeList = null ;
                // The comma-separated occult types in Parameter1 are ORed into one flag value, so
                // two types give both bits set. A failed parse leaves None.
                bool worked = ParserFunctions.TryParseCommaSeparatedList<OccultTypes>(rowData["Parameter1"], out occultTypeList, OccultTypes.None);

                if( worked && occultTypeList != null ) 
                    foreach (OccultTypes occultType in occultTypeList)
                        occultFlags |= occultType;

                // Parameter2 is a float defaulting to 0, and Parameter3 is a localization key
                // under locPath.
                float inComing = rowData.GetFloat("Parameter2", 0);

                string myLocKey = locPath + rowData.GetString("Parameter3");

                return new RabbitHoleTextAdventureBase<TActor, TRabbitHole>.RTHARelationshipWithRandomSimOfOccultStage(this, Actor, time, nextStateID, occultFlags, inComing, myLocKey);
            }

            public virtual RabbitHoleTextAdventureBase<TActor, TRabbitHole>.RHTARandomNextStage CreateRHTARandomNextStage(XmlDbRow rowData, string locPath)
            {
                float minDuration = RandomUtil.GetFloat(rowData.GetFloat("MinDuration", 1));
                float maxDuration = rowData.GetFloat("MaxDuration", 15);
                float time = RandomUtil.GetFloat(minDuration, maxDuration);

                int nextStateID = rowData.GetInt("NextTASId", -1);

                List<int> commaSeperatedInt = new List<int>(); //container for our int utility function
                // Parameter1 and Parameter2 are parsed as comma-separated lists of ints and floats
                // and handed to the stage as parsed.
                ParserFunctions.ParseCommaSeperatedInt(rowData["Parameter1"] , out commaSeperatedInt);

                List<float> commaSeperatedFloat = new List<float>();
                ParserFunctions.ParseCommaSeperatedFloat(rowData["Parameter2"], out commaSeperatedFloat);

                return new RabbitHoleTextAdventureBase<TActor, TRabbitHole>.RHTARandomNextStage(this, Actor, time, nextStateID, commaSeperatedInt, commaSeperatedFloat);
            }

            #region Abstract RabbitHoleInteraction methods
            /// <summary>
            /// Walks the stages from mStages[0], making each the active stage and looping until it
            /// completes or is cancelled. A cancel reason ends the walk with false. A completed
            /// stage has StageComplete cleared, so the next stage's loop does not stop at once, and
            /// then follows its NextStateIndex; -1 ends the walk with true.
            /// </summary>
            protected override bool InRabbitHole()
            {
                BeginCommodityUpdates();

                bool completed = true;
                Stage mCurrentStage = mStages[0];

                while (mCurrentStage != null)
                {
                    this.ActiveStage = mCurrentStage;
                    this.ActiveStage.Start();

                    completed = DoLoop(ExitReason.HigherPriorityNext | ExitReason.UserCanceled | ExitReason.CanceledByScript | ExitReason.CancelledByPosture | ExitReason.StageComplete);
                    // Exit reasons are checked even when the loop returned true, so a cancel that
                    // arrives together with StageComplete still aborts.
                    if (Actor.HasExitReason(ExitReason.HigherPriorityNext | ExitReason.UserCanceled | ExitReason.CanceledByScript | ExitReason.CancelledByPosture))
                    {
                        //we had a higher priority interaction, or the user canceled the one we are in, or something else cancelled us scripturally
                        completed = false;
                        break;
                    }

                    if (completed)
                    {
                        //advance to next stage and clear the stage complete exit reason.
                        Actor.RemoveExitReason(ExitReason.StageComplete);
                        RabbitHoleTextAdventureStage adventureStage = this.ActiveStage as RabbitHoleTextAdventureStage;
                        // The next index is used directly into mStages.
                        int nextStageIndex = adventureStage.NextStateIndex;
                        if(nextStageIndex != -1)
                            mCurrentStage = mStages[nextStageIndex];
                        else
                            mCurrentStage = null;
                    }
                    else
                    {
                        mCurrentStage = null;
                    }

                }


                // Commodity updates, begun at entry, end with the final completion flag.
                EndCommodityUpdates(completed);

                return completed;
            }


            #endregion
        }
    }
}
