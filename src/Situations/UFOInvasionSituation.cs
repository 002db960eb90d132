using System;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Situations
{
    /// <summary>
    /// Handles the invasion of a lot by an alien ship.
    /// </summary>
    public class UFOInvasionSituation : RootSituation
    {
        /// <summary>
        /// Updates the panic state of the sim
        /// once they've left the UFO invasion situation.
        /// </summary>
        public class PanicAboutUFO : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Represents the current state that a panicking sim is in.
            /// </summary>
            public enum PanicState
            {
                /// <summary>
                /// The sim is just running around, in a blind panic
                /// </summary>
                RunAround,

                /// <summary>
                /// The sim have been hit by a fire beam
                /// </summary>
                HitByFireBeam,

                /// <summary>
                /// The sim have been hit by a de-clothing beam
                /// Doesn't seem to touch them but the have new clothes
                /// </summary>
                HitByClothingBeam,

                /// <summary>
                /// The sim is done with their UFO panic attack
                /// </summary>
                Done,
                BurnNaked = HitByClothingBeam,
                BurnClothed = HitByFireBeam
            }

            /// <summary>
            /// Attachment point on the UFO model that both beam effects are parented to, so the
            /// beam starts from the ship rather than the Sim.
            /// </summary>
            private const Slot kBeamSlot = (Slot)0x318A282E;

            public static readonly ISoloInteractionDefinition Singleton = new Definition();
            public UFOInvasionSituation InvasionSituation;

            public CarUFO UFO;
            public PanicState CurrentPanicState;

            private bool mHasSwitchedToSinged;
            private bool mHasSwitchedToUnderwear;

            /// <summary>
            /// Registers the Sim as a participant for the length of the loop; Cleanup unregisters
            /// it on every exit path, including the early return below.
            /// </summary>
            protected override bool Run()
            {
                // Check if the sim is still on the invaded lot, and bail out if they're not 
                if (Actor.LotCurrent != UFO.LotCurrent)
                {
                    // Sims that have already left the invaded lot never register and never panic.
                    return false;
                }

                InvasionSituation.RegisterParticipant(Actor);

                StandardEntry();
                BeginCommodityUpdates();
                // Runs until some path adds ExitReason.Finished: the Done state, the route
                // callback, or a situation exit noticed after a route.
                bool succeeded = DoLoop(ExitReason.Default, LoopCallback, null);
                EndCommodityUpdates(succeeded);

                OutfitCategories category = Actor.CurrentOutfitCategory;
                // A singed or sleepwear Sim is sent home straight away in that outfit; every
                // other Sim is not sent home here and stays where it is.
                if (category == OutfitCategories.Singed || category == OutfitCategories.Sleepwear)
                {
                    // Send the sim home with a hurry
                    Sim.MakeSimGoHome(Actor, false);
                }

                StandardExit();
                return succeeded;
            }

            public override void Cleanup()
            {
                InvasionSituation.UnRegisterParticipant(Actor);
                base.Cleanup();
            }

            private void LoopCallback(StateMachineClient smc, LoopData loopData)
            {
                // The state is checked again on every tick so an ended invasion stops the loop
                // even while the Sim is in a beam state.
                UpdatePanicState();

                switch (CurrentPanicState)
                {
                    default:
                        break;

                    case PanicState.RunAround:
                        DoRunAround();
                        break;

                    case PanicState.HitByFireBeam:
                        {
                            // The beam state is reset to RunAround at once, so a single hit
                            // produces only one reaction; the zap methods also reset it
                            // themselves.
                            GetZappedByFire();

                            // Get back to running awayn from the UFO
                            CurrentPanicState = PanicState.RunAround;
                        }
                        break;

                    case PanicState.HitByClothingBeam:
                        {
                            GetZappedByClothingBeam();

                            // Get back to running awayn from the UFO
                            CurrentPanicState = PanicState.RunAround;
                        }
                        break;

                    case PanicState.Done:
                        Actor.AddExitReason(ExitReason.Finished);
                        break;
                }
            }

            /// <summary>
            /// determines our state and what we should do next
            /// </summary>
            private void UpdatePanicState()
            {
                // If the sims is no longer in the invasion situation we're done
                if (InvasionSituation.SituationExited || InvasionSituation.Child is GoHome)
                {
                    CurrentPanicState = PanicState.Done;
                    return;
                }
            }

            /// <summary>
            /// Default state, run around in panic
            /// </summary>
            private void DoRunAround()
            {
                try
                {
                    // Paired with the unrequest in the finally block so the panicked walk style
                    // never outlives a single run-around pass.
                    RequestWalkStyle(Sim.WalkStyle.OnFire);

                    // Notify us if the route stops, so we can decline to make another one if the situation has ended.
                    Actor.RoutingComponent.AddTravellingEventCallback(PanicRouteCallback, 2f);

                    // The start and end points are Vector3.Invalid, so the path is an aimless roam
                    // of the tuned length from where the Sim stands.
                    Route r = Actor.CreateRoamingPath(CarUFO.kInvadeLotPanicPathLengthTuning, null, 0, 0, Actor.PositionOnFloor, Vector3.Invalid, Actor.ForwardVector, Vector3.Invalid);
                    if (r.PlanResult.Succeeded())
                        Actor.DoRoute(r);


                    // Checked again after the route because the situation may have ended while the
                    // Sim was walking.
                    UpdatePanicState();

                    if (CurrentPanicState == PanicState.Done)
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                    // If we're still running away
                    else if (Actor.HasNoExitReason())
                    {
                        // Should only happen if the route failed
                        Actor.PlaySoloAnimation("a_idle_panic_ufoInvasion_x", ProductVersion.EP8);
                    }
                    else
                    {
                        // Our route was interrupted for an aftermath beam; remove that exit reason so we can continue running after the XOffs anim
                        Actor.RemoveExitReason(ExitReason.InterruptionRequested);
                    }
                }
                finally
                {
                    UnrequestWalkStyle(Sim.WalkStyle.OnFire);

                    // Remove the callback we added, which also holds a reference to the UFOInvasionSituation instance.
                    Actor.RoutingComponent.RemoveTravellingEventCallback(PanicRouteCallback);
                }
            }

            private void PanicRouteCallback(RouteEvent re, Sim.WalkStyle walkStyle)
            {
                // Same end condition as UpdatePanicState; it also adds the exit reason because it
                // runs mid-route, when the loop callback cannot act.
                if (InvasionSituation.SituationExited || InvasionSituation.Child is GoHome)
                {
                    CurrentPanicState = PanicState.Done;
                    Actor.AddExitReason(ExitReason.Finished);
                }
                else if (CurrentPanicState == PanicState.HitByClothingBeam || CurrentPanicState == PanicState.HitByFireBeam)
                {
                    // Interrupt the route so the beam reaction can play
                    Actor.AddExitReason(ExitReason.InterruptionRequested);
                }
            }

            /// <summary>
            /// Sim has been hit by the beam of flame, they're going to turn into a
            /// burnt toast.
            /// </summary>
            private void GetZappedByFire()
            {
                // The flag makes the effect and the Singed buff apply once per interaction, even
                // if the fire state is set again.
                if (!mHasSwitchedToSinged)
                {
                    mHasSwitchedToSinged = true;

                    // play the zap animation
                    VisualEffect beam = VisualEffect.Create("ep8UfoLaser");
                    beam.ParentTo(UFO, kBeamSlot);
                    Vector3 impact = Actor.Position;
                    // The beam aims at the terrain under the Sim rather than its body position, so
                    // the target stays on the ground on any floor height.
                    impact.y = World.GetTerrainHeight(impact.x, impact.z);
                    beam.SetAttractorLocation(impact, 1f);
                    beam.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);

                    // the actual zapping logic
                    Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromUFOInvasion);

                    Actor.LoopIdle();
                }

                CurrentPanicState = PanicState.RunAround;
            }

            /// <summary>
            /// We've been zapped by the clothing beam; take our clothes off!  Ooo naughty!
            /// </summary>
            private void GetZappedByClothingBeam()
            {
                // Once per interaction, the same as the fire beam.
                if (!mHasSwitchedToUnderwear)
                {
                    mHasSwitchedToUnderwear = true;
                    // play the zap animation
                    VisualEffect beam = VisualEffect.Create("ep8UfoLaserDeclothe");
                    beam.ParentTo(UFO, kBeamSlot);
                    Vector3 impact = Actor.Position;
                    impact.y = World.GetTerrainHeight(impact.x, impact.z);
                    beam.SetAttractorLocation(impact, 1f);
                    beam.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);

                    // The outfit changes only if neither occult rules nor buffs forbid it; the
                    // effect and idle still play either way.
                    if (!Actor.OccultManager.DisallowClothesChange() && !Actor.BuffManager.DisallowClothesChange(OutfitCategories.Sleepwear))
                    {
                        Actor.SwitchToOutfitWithoutSpin(OutfitCategories.Sleepwear);
                    }

                    Actor.LoopIdle();
                }

                CurrentPanicState = PanicState.RunAround;
            }

            private sealed class Definition : SoloSimInteractionDefinition<PanicAboutUFO>
            {
                /// <summary>
                /// Always allowed; the situation picks who receives this interaction.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Checks out the ufo when some sims enter the invaded lot.
        /// </summary>
        private sealed class CheckOutUFO : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Minimum distance from the UFO for the off-screen road spawn point used when pulling
            /// a Sim toward the lot.
            /// </summary>
            private const float kMinDistFromUFOWhenBringingSimAround = 50f;

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            public UFOInvasionSituation InvasionSituation;
            public CarUFO UFO;

            protected override bool Run()
            {
                Lot invadedLot = InvasionSituation.Lot;

                // Route to the invaded lot if the sim isn't on it already
                if (Actor.LotCurrent != invadedLot)
                {
                    // Only bring the sim over from off screen if they aren't visible
                    if (!World.IsObjectOnScreen(Actor))
                    {
                        // First, bring the sim onto the screen
                        Vector3[] points;
                        Quaternion[] facings;
                        if (!World.FindPlaceOnRoadOffScreen(Actor.Proxy, UFO.Position, FindPlaceOnRoadOption.PathSpawner, kMinDistFromUFOWhenBringingSimAround, out points, out facings))
                        {
                            return false;
                        }

                        // Faces the Sim along the spawn point's facing by rotating the unit X axis
                        // by that quaternion.
                        Terrain.Teleport(Actor, points[0], Quaternion.VRotate(facings[0], new Vector3(1.0f, 0.0f, 0.0f)));
                    }

                    // Now find an approach point on the lot to walk to
                    Vector3 pos = invadedLot.GetRandomPosition(false, true);

                    // GetRandomPosition can return Invalid; in that case the Sim falls back to a
                    // general route to the lot.
                    if (pos == Vector3.Invalid)
                    {
                        // If we didn't find an approach location, route to the lot in general.
                        if (!Actor.RouteToLot(invadedLot.LotId))
                            return false;
                    }
                    else
                    {
                        // Any point within 3 m of the random position is accepted, which makes
                        // routing more likely to succeed.
                        if (!Actor.RouteToPointRadialRange(pos, 0f, 3f))
                            return false;
                    }
                }

                // Face towards the UFO
                Actor.RouteTurnToFace(UFO.Position);

                // The invasion may have ended during the walk; the Sim then goes home without
                // registering, so there is nothing to unregister beyond the Cleanup call.
                if (InvasionSituation.SituationExited || InvasionSituation.Child is GoHome)
                {
                    Sim.MakeSimGoHome(Actor, true);
                    return true;
                }

                InvasionSituation.RegisterParticipant(Actor);

                // Loop over the loop cycle several times or until invasion ends
                StandardEntry();
                EnterStateMachine("carUFO", "Enter Look At UFO", "x");

                // Picks one of two looping looks at random, so a group of watchers is not in sync.
                AnimateSim(RandomUtil.CoinFlip() ? "Loop Look At UFO" : "Loop Look At UFO2");

                BeginCommodityUpdates();
                // Loops until the callback adds Finished, either because the invasion ended or
                // because the Sim moved on to panic.
                bool succeeded = DoLoop(ExitReason.Default, LoopCallback, mCurrentStateMachine);
                EndCommodityUpdates(succeeded);

                AnimateSim("Exit Look At UFO");

                StandardExit();

                return succeeded;
            }

            public override void Cleanup()
            {
                InvasionSituation.UnRegisterParticipant(Actor);
                base.Cleanup();
            }

            /// <summary>
            /// Called during the loop of looking at the ufo.
            /// </summary>
            private void LoopCallback(StateMachineClient smc, LoopData loopData)
            {
                if (InvasionSituation.SituationExited || InvasionSituation.Child is GoHome)
                {
                    Sim.MakeSimGoHome(Actor, true);
                    Actor.AddExitReason(ExitReason.Finished);
                }
                else if (InvasionSituation.Child is Invade)
                {
                    // Start running like heck
                    PanicAboutUFO interaction = PanicAboutUFO.Singleton.CreateInstance(Actor, Actor,
                        GetPriority(), Autonomous, CancellableByPlayer) as PanicAboutUFO;
                    interaction.InvasionSituation = this.InvasionSituation;
                    interaction.UFO = this.UFO;
                    // Ensure next interaction will run by forcing the continuation push
                    Actor.InteractionQueue.TryPushAsContinuation(this, interaction);

                    Actor.AddExitReason(ExitReason.Finished);
                }
                // In all other cases, such as if the ufo situation is still in the GotoLot state, continue loop
            }

            private sealed class Definition : SoloSimInteractionDefinition<CheckOutUFO>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        #region ChildSituations
        private class GotoLot : ChildSituation<UFOInvasionSituation>
        {
            protected GotoLot() { }
            public GotoLot(UFOInvasionSituation parent) : base(parent) { }

            /// <summary>
            /// Flies the UFO to the invaded lot; success starts the pre-invasion hover and failure
            /// ends the whole situation without a GoHome pass.
            /// </summary>
            public override void Init(UFOInvasionSituation parent)
            {
                CarUFO.GotoInvasionLot.Definition gotoLotDef = new CarUFO.GotoInvasionLot.Definition(parent);

                ForceSituationSpecificInteraction(parent.mUFO, parent.mInvader, gotoLotDef, null,
                    OnCompletion,
                    OnFailure,
                    new InteractionPriority(InteractionPriorityLevel.High));
            }

            private void OnCompletion(Sim actor, float x)
            {
                Parent.SetState(new PreInvasionBehavior(Parent));
            }

            private void OnFailure(Sim actor, float x)
            {
                Exit();
            }
        }

        private class PreInvasionBehavior : ChildSituation<UFOInvasionSituation>
        {
            protected PreInvasionBehavior() { }
            public PreInvasionBehavior(UFOInvasionSituation parent) : base(parent) { }

            public override void Init(UFOInvasionSituation parent)
            {
                // Stored on the parent so GoHome, CleanUp and OnReset can stop it whichever path
                // ends the invasion.
                parent.mInvasionSound = new Sound("cue_ufo_invade_lp");
                parent.mInvasionSound.StartLoop();

                // Start a broadcaster to watch for nearby sims suprised
                parent.mInvadeBroadcaster = new ReactionBroadcaster(parent.mUFO, CarUFO.kPreInvadeLotBroadcastParams,
                    EnterBroadcastRegion, null);

                CarUFO.WanderAroundInvasionLot.Definition invadeDef = new CarUFO.WanderAroundInvasionLot.Definition(parent);

                // The wander interaction's completion decides the next state: Invade if it
                // finishes, GoHome if it fails.
                ForceSituationSpecificInteraction(parent.mUFO, parent.mInvader, invadeDef, null,
                    OnCompletion,
                    OnFailure,
                    new InteractionPriority(InteractionPriorityLevel.High));
            }

            private void OnCompletion(Sim actor, float x)
            {
                // The broadcaster is disposed before the state changes because Invade stores its
                // own broadcaster in the same field.
                Parent.StopAndDisposeBroadcaster();
                Parent.SetState(new Invade(Parent));
            }

            private void OnFailure(Sim actor, float x)
            {
                Parent.StopAndDisposeBroadcaster();
                Parent.SetState(new GoHome(Parent));
            }

            private void EnterBroadcastRegion(Sim s, ReactionBroadcaster rb)
            {
                // Already got a sufficient number to invade
                if (Parent.mParticipants.Count >= CarUFO.kInvadeLotMaxNumSims)
                    return;

                // Invader doesn't count
                if (s == Parent.mInvader)
                    return;

                // Don't bother sims that are busy anyway
                if (s.IsPerformingAService)
                    return;

                // No toddlers or below
                CAS.SimDescription sd = s.SimDescription;
                if (sd.ToddlerOrBelow || sd.IsImaginaryFriend)
                {
                    return;
                }

                // Cancel other interactions
                s.InteractionQueue.CancelAllInteractions();

                // Interact to investigate the ufo
                InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High);
                CheckOutUFO interaction = CheckOutUFO.Singleton.CreateInstance(s, s,
                    priority, true, true) as CheckOutUFO;
                interaction.InvasionSituation = Parent;
                interaction.UFO = Parent.mUFO;
                s.InteractionQueue.Add(interaction);
            }
        }

        private class Invade : ChildSituation<UFOInvasionSituation>
        {
            protected Invade() { }
            public Invade(UFOInvasionSituation parent) : base(parent) { }

            public override void Init(UFOInvasionSituation parent)
            {
                // Start a broadcaster to watch for nearby sims
                parent.mInvadeBroadcaster = new ReactionBroadcaster(parent.mUFO, CarUFO.kInvadeLotBroadcastParams,
                    EnterBroadcastRegion, null);

                CarUFO.WreakHavokOnInvasionLot.Definition invadeDef = new CarUFO.WreakHavokOnInvasionLot.Definition(parent);

                ForceSituationSpecificInteraction(parent.mUFO, parent.mInvader, invadeDef, null,
                    OnCompletion,
                    OnFailure,
                    new InteractionPriority(InteractionPriorityLevel.High));
            }

            private void OnCompletion(Sim actor, float x)
            {
                // Increment the invader stat on the invader
                actor.BuffManager.AddElement(BuffNames.Invader, Origin.FromUFOInvasion);
                EventTracker.SendEvent(EventTypeId.kInvadeCommunityLotUFO, actor);

                Parent.StopAndDisposeBroadcaster();
                Parent.SetState(new GoHome(Parent));
            }

            private void OnFailure(Sim actor, float x)
            {
                Parent.StopAndDisposeBroadcaster();
                Parent.SetState(new GoHome(Parent));
            }

            /// <summary>
            /// Unlike the pre-invasion step, the participant count is not capped here; any
            /// qualifying Sim on the lot reacts.
            /// </summary>
            private void EnterBroadcastRegion(Sim s, ReactionBroadcaster rb)
            {
                // If the sim is already running away, don't cancel
                // their panic state by starting up a new obsession
                if (s.CurrentInteraction != null)
                {
                    // Sims already in PanicAboutUFO are skipped so their panic and beam state are
                    // not reset by a new interaction.
                    if (s.CurrentInteraction is PanicAboutUFO)
                    {
                        return;
                    }
                }

                // Invader doesn't count
                if (s == Parent.mInvader)
                    return;

                // Don't bother sims that are busy anyway
                if (s.IsPerformingAService)
                    return;

                // Only Sims on the lot
                if (s.LotCurrent != rb.BroadcastingObject.LotCurrent)
                    return;

                // If the sim is already participating, keep on keeppin' on
                if (Parent.mParticipants.Contains(s))
                    return;

                CAS.SimDescription sd = s.SimDescription;
                if (sd.IsImaginaryFriend)
                {
                    return;
                }
                // Humans
                if (s.IsHuman)
                {
                    // Children and older Sims flee; younger humans only cry for the tuned time and
                    // are never registered.
                    if (sd.ChildOrAbove)
                    {
                        // Cancel other interactions
                        s.InteractionQueue.CancelAllInteractions();

                        // Goto panic now
                        InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High);
                        PanicAboutUFO interaction = PanicAboutUFO.Singleton.CreateInstance(s, s,
                            priority, true, true) as PanicAboutUFO;
                        interaction.InvasionSituation = Parent;
                        interaction.UFO = Parent.mUFO;
                        s.InteractionQueue.Add(interaction);
                    }
                    else
                    {
                        // Someone act scared, they get scared too
                        TimedCry.StartCrying(s, "CryFromAlienInvasion", CarUFO.kCryingFromInvasionDuration, IdleManager.CryingReasons.Scared);
                    }
                }
                else // Pets
                {
                    // Someone is acting scared, they get scared too
                    PetStartleBehavior.StartlePet(s, StartleType.UFO, Origin.FromUFOInvasion, Parent.mUFO, true, PetStartleReactionType.BothPanicAndWake);
                }
            }
        }

        private class GoHome : ChildSituation<UFOInvasionSituation>
        {
            protected GoHome() { }
            public GoHome(UFOInvasionSituation parent) : base(parent) { }

            public override void Init(UFOInvasionSituation parent)
            {
                // Invasion sound no longer needed
                if (parent.mInvasionSound != null)
                {
                    parent.mInvasionSound.Stop();
                }

                CarUFO.ReturnHome.Definition returnDef = new CarUFO.ReturnHome.Definition(parent);

                ForceSituationSpecificInteraction(parent.mUFO, parent.mInvader, returnDef, null,
                    OnCompletion,
                    OnFailure,
                    new InteractionPriority(InteractionPriorityLevel.High));
            }

            /// <summary>
            /// Whether the ship gets home or fails to, the situation ends.
            /// </summary>
            private void OnCompletion(Sim actor, float x)
            {
                Exit();
            }

            private void OnFailure(Sim actor, float x)
            {
                Exit();
            }
        }
        #endregion

        public int NumParticipants
        {
            get
            {
                // The null check covers the serialization constructor path, where the list may not
                // have been filled in.
                return (mParticipants != null) ? mParticipants.Count : 0;
            }
        }

        private List<Sim> mParticipants = new List<Sim>();
        private Sim mInvader;
        private CarUFO mUFO;
        private ReactionBroadcaster mInvadeBroadcaster = null;
        private Sound mInvasionSound = null;

        public bool FromInventory;

        /// <summary>
        /// For serialization
        /// </summary>
        private UFOInvasionSituation()
        { }

        private UFOInvasionSituation(Lot lot, Sim invader, CarUFO ufo, bool fromInventory)
            : base(lot)
        {
            mInvader = invader;
            mUFO = ufo;
            FromInventory = fromInventory;

            // Start off going to the lot
            SetState(new GotoLot(this));
        }

        protected override void OnParticipantDeleted(Sim participant)
        {
            // Keeps a deleted Sim out of the list so reset or cleanup never touches it.
            UnRegisterParticipant(participant);
        }

        public override void OnReset(Sim s)
        {
            // The plumb bob is shown again for an active invader, as the last step of an invasion
            // that involved the player's Sim.
            if (mInvader != null && mInvader.IsActiveSim)
            {
                PlumbBob.ShowPlumbBob();
            }

            StopAndDisposeBroadcaster();
            StopAndDisposeSound();

            // Unregister everyone first
            foreach (Sim participant in mParticipants)
            {
                participant.RemoveRole(this);
            }
            mParticipants.Clear();

            // The jig and state machine are cleared so the UFO can be used for a new invasion.
            if (mUFO != null)
            {
                mUFO.CleanupInvasionJig();
                mUFO.CleanupInteractionStateMachine();
            }

            base.OnReset(s);
        }

        /// <summary>
        /// Does the same teardown as OnReset; a change to one should be made to the other.
        /// </summary>
        protected override void CleanUp()
        {
            if (mInvader != null && mInvader.IsActiveSim)
            {
                PlumbBob.ShowPlumbBob();
            }

            StopAndDisposeBroadcaster();
            StopAndDisposeSound();

            // Unregister everyone first
            foreach (Sim participant in mParticipants)
            {
                participant.RemoveRole(this);
            }
            mParticipants.Clear();

            if (mUFO != null)
            {
                mUFO.CleanupInvasionJig();
                mUFO.CleanupInteractionStateMachine();
            }

            base.CleanUp();
        }

        public static UFOInvasionSituation Create(Lot lot, Sim invader, CarUFO ufo, bool fromInventory)
        {
            UFOInvasionSituation situation = new UFOInvasionSituation(lot, invader, ufo, fromInventory);
            return situation;
        }

        /// <summary>
        /// A linear scan of every situation; a caller can use it to keep to one invasion at a time.
        /// </summary>
        public static bool DoesUFOInvasionSituationExist()
        {
            if (Situation.sAllSituations != null)
            {
                foreach (Situation sit in Situation.sAllSituations)
                {
                    if (sit is UFOInvasionSituation)
                        return true;
                }
            }
            return false;
        }

        private void StopAndDisposeBroadcaster()
        {
            if (mInvadeBroadcaster != null)
            {
                mInvadeBroadcaster.Dispose();
                mInvadeBroadcaster = null;
            }
        }

        private void StopAndDisposeSound()
        {
            if (mInvasionSound != null)
            {
                mInvasionSound.Stop();
                mInvasionSound.Dispose();
                mInvasionSound = null;
            }
        }

        /// <summary>
        /// Role and list are kept in step; UnRegisterParticipant undoes both. A second register of
        /// the same Sim adds it to the list twice.
        /// </summary>
        private void RegisterParticipant(Sim s)
        {
            s.AssignRole(this);
            mParticipants.Add(s);
        }

        private void UnRegisterParticipant(Sim s)
        {
            mParticipants.Remove(s);
            s.RemoveRole(this);
        }
    }
}
