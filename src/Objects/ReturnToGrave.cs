/*
 * Extends the Urnstone partial class with two interactions and shared static data. ReturnToGrave
 * sends a ghost Sim back to the urnstone whose dead Sim has the same full name. Its Run fades the
 * ghost out and removes it from the world, and its Cleanup destroys the ghost while mbDestroyGhost
 * is set. RunFromInventory first puts a carried urnstone back into the world, settles household
 * situations, then calls Run. KillSim sets the death style, disables autonomy, requests the
 * reaper, can play an animation chosen by indexing DeathAnimns with the death type, and loops
 * until a higher-priority interaction comes next; its Cleanup revives the Sim if CancelDeath is
 * still set.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Objects
{
    public abstract partial class Urnstone : GameObject, IGraveyardObject, IUrnstone, GameObject.IDoNotDuplicateOnClone, ObjectComponents.ICanHasTombObjectComponent, WorldBuilderUtil.IHasWorldBuilderData, Actors.Sim.GiveGift.IGiveGiftCustomTest, INonPurgeableFromNPCInventory
    {
        /// <summary>
        /// Interaction a ghost Sim runs on its own urnstone; its Cleanup destroys the ghost once
        /// the return has gone ahead.
        /// </summary>
        public sealed class ReturnToGrave : Interaction<Sim, Urnstone>, IUsableDuringFire
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Taken from the actor in Init, so Run and DestroyGhost can still reach the household
            /// after the ghost has been removed or destroyed.
            /// </summary>
            Household mHousehold;
            /// <summary>
            /// mLot and mbIsActive are saved in Run before the ghost leaves; DestroyGhost reads
            /// them to decide whether the lot must be cleared for move-out.
            /// </summary>
            Lot mLot;
            bool mbIsActive;
            /// <summary>
            /// Cleanup destroys the ghost only while this is true. Run sets it, and
            /// RunFromInventory clears it on every early return, so a declined or failed return
            /// leaves the ghost alive.
            /// </summary>
            bool mbDestroyGhost;

            sealed class Definition : InteractionDefinition<Sim, Urnstone, Urnstone.ReturnToGrave>, IUsableDuringFire, IIgnoreIsAllowedInRoomCheck
            {
                protected override bool Test(Sim a, Urnstone target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // In travel-based worlds only autonomous use can get past this check.
                    if (!isAutonomous && GameUtils.IsAnyTravelBasedWorld())
                    {
                        return false;
                    }

                    // A Sim the player cannot select may still be directed here, but only when it
                    // carries this urnstone in its inventory.
                    if (!a.IsSelectable && !isAutonomous && !a.Inventory.Contains(target))
                    {
                        return false;
                    }

                    // Pets and Sims of child age or below are blocked while the child-abuse social
                    // worker is on their home lot or has been requested there; with no home lot or
                    // no worker instance the check is skipped.
                    if (a.IsPet || a.SimDescription.ChildOrBelow)
                    {
                        Lot lotHome = a.LotHome;
                        SocialWorkerChildAbuse socialWorker = SocialWorkerChildAbuse.Instance;
                        if ((lotHome != null) && (socialWorker != null))
                        {
                            if (socialWorker.IsAnySimActiveOnLot(lotHome) || socialWorker.IsServiceRequested(lotHome))
                            {
                                return false;
                            }
                        }
                    }

                    // A null DeadSimsDescription fails the test. Matching is by full-name string,
                    // so any ghost whose full name equals the dead Sim's passes.
                    return a.SimDescription.IsGhost && (target.DeadSimsDescription != null) && (a.SimDescription.FullName == target.DeadSimsDescription.FullName);
                }
            }

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                // Stored before base.Init runs, while the actor's household is still its own.
                mHousehold = parameters.Actor.Household;
                base.Init(ref parameters);
            }

            protected override bool Run()
            {
                mLot = mHousehold.LotHome;
                mbIsActive = mHousehold.IsActive;
                // Set here as well so that reaching Run directly, not only through
                // RunFromInventory, still lets Cleanup destroy the ghost.
                mbDestroyGhost = true;

                // Selection moves to another Sim before the controlled ghost disappears, and the
                // open user tool is closed first.
                if (Actor.IsActiveSim)
                {
                    Sims3.SimIFace.UserToolUtils.OnClose();
                    LotManager.SelectNextSim();
                }

                // A playable ghost is made unselectable; in an active household its inventory goes
                // to a family member, and a daycare day it owns is ended as incomplete.
                if (Actor.SimDescription.IsPlayableGhost)
                {
                    Actor.SimDescription.IsNeverSelectable = true;
                    if (Actor.Household.IsActive)
                    {
                        Actor.MoveInventoryItemsToAFamilyMember();
                    }

                    ActiveCareer.ActiveCareers.Daycare daycareActiveCareer = ActiveCareer.ActiveCareers.Daycare.GetDaycareActiveCareer();
                    if ((daycareActiveCareer != null) && (daycareActiveCareer.OwnerSim == Actor))
                    {
                        daycareActiveCareer.ImmediateEndDaycareDayIncomplete();
                    }
                }

                GroupingSituation.RemoveSimFromGroupSituation(Actor, GroupingSituation.LeavingReasons.CleanUp);

                // The effect is fetched before the death effect is switched off and started after
                // the fade begins; the sleep of 180 lets both play out before RemoveFromWorld.
                SimIFace.VisualEffect visualEffect = Target.GetSimToGhostEffect(Actor, Target.Position);
                Target.GhostTurnDeathEffectOff(SimIFace.VisualEffect.TransitionType.SoftTransition);
                Actor.FadeOut();
                visualEffect.Start();
                Simulator.Sleep(180);
                Actor.RemoveFromWorld();
                // GhostCleanup then CreateAlarmRequiredIdle run only after the ghost is out of the
                // world.
                Target.GhostCleanup(Actor, true);
                Target.CreateAlarmRequiredIdle();

                // The saved household is used because the actor is gone; with no members left in
                // an active household the player is told no ghosts remain.
                if (mHousehold.NumMembers == 0 && mbIsActive)
                {
                    SimpleMessageDialog.Show(Localization.LocalizeString("Gameplay/Objects/Urnstone:NoMoreGhostsTitle", new object[0]), Localization.LocalizeString("Gameplay/Objects/Urnstone:NoMoreGhosts", new object[0]), ModalDialog.PauseMode.Automatic);
                }

                Target.mHasBeenAppeased = false;
                return true;
            }

            /// <summary>
            /// Runs when the ghost carries its urnstone. Steps are: optional confirmation, removal
            /// from inventory, placement near the ghost; a failure at any step clears
            /// mbDestroyGhost and returns false.
            /// </summary>
            protected override bool RunFromInventory()
            {
                mbDestroyGhost = true;
                // The dialog appears only when the player can cancel; choosing No leaves
                // everything unchanged.
                if (CancellableByPlayer && !TwoButtonDialog.Show(Urnstone.LocalizeString(Actor.IsFemale, "ReturnPlayableGhost", new object[]
				{
					Actor
				}), Urnstone.LocalizeString("ReturnPlayableGhostYes", new object[0]), Urnstone.LocalizeString("ReturnPlayableGhostNo", new object[0])))
                {
                    mbDestroyGhost = false;
                    return false;
                }
                // If removal fails the urnstone stays in the inventory and nothing else is
                // touched.
                if (!Actor.Inventory.TryToRemove(Target))
                {
                    mbDestroyGhost = false;
                    return false;
                }
                // At this point the urnstone is already out of the inventory, so if no spot is
                // found it is destroyed instead of being left nowhere, and the check for abandoned
                // children still runs.
                if (!GlobalFunctions.PlaceAtGoodLocation(Target, new World.FindGoodLocationParams(Actor.Position), false))
                {
                    DestroyObject(Target);
                    Urnstone.CheckForAbandonedChildren(Actor.SimDescription, mHousehold, true);
                    mbDestroyGhost = false;
                    return false;
                }
                // The object is added to the scene before AddToWorld, then faded in and its visual
                // states refreshed.
                World.AddObjectToScene(Target.ObjectId);
                Target.AddToWorld();
                Target.FadeIn();
                Target.UpdateVisualStates();

                // Household-level situations are settled before the ghost leaves: boarding-school
                // Sims are brought home when the helper says so, and parents who left town are
                // brought back.
                Household household = Actor.Household;
                if (ChildAndTeenUpdates.BoardingSchool.ShouldSimsBeRemovedFromBoardingSchool(household))
                {
                    ChildAndTeenUpdates.BoardingSchool.RemoveAllSimsFromBoardingSchool(household);
                }

                ParentsLeavingTownSituation situation = ParentsLeavingTownSituation.FindParentsGoneSituationForHousehold(household);
                if (situation != null)
                {
                    situation.BringParentsBack();
                }

                // Run after placement succeeds, with the saved household passed in.
                Urnstone.CheckForAbandonedChildren(Actor.SimDescription, mHousehold, true);

                // Run does the fade and removal and leaves mbDestroyGhost true, so Cleanup
                // destroys the ghost afterwards.
                return Run();
            }

            /// <summary>
            /// DestroyGhost is called before base.Cleanup, while the interaction's state is still
            /// in place.
            /// </summary>
            public override void Cleanup()
            {
                if (mbDestroyGhost)
                {
                    DestroyGhost();
                }
                base.Cleanup();
            }

            /// <summary>
            /// Every path that returns with mbDestroyGhost true has gone through Run, so mLot and
            /// mbIsActive are set here. When the household is empty and was active, its lot is
            /// cleared for move-out and the game returns to play flow.
            /// </summary>
            void DestroyGhost()
            {
                if (Actor != null)
                {
                    Actor.InteractionQueue.CancelAllInteractions();
                    Actor.Destroy();
                }

                if (mHousehold.NumMembers == 0 && mbIsActive)
                {
                    Moving.MovingSituation.CleanUpLotForMoveOut(mLot);
                    GameStates.TransitionToPlayFlow();
                }
            }
        }

        /// <summary>
        /// Death of a Sim. Run ends by clearing CancelDeath; any early return or interruption
        /// leaves it set, and Cleanup then undoes the death changes.
        /// </summary>
        public class KillSim : Interaction<Sim, Sim>
        {
           /// <summary>
           /// Filled in by the ash pile callback, which runs during the animation.
           /// </summary>
           AshPile mAshPile;
           /// <summary>
           /// Records that Run increased the autonomy-disabled count, so Cleanup decreases it
           /// exactly once, and only if Run got that far.
           /// </summary>
           bool mAutonomyDisabled;
           /// <summary>
           /// Built only for non-human Sims; Cleanup destroys it and sets it to null.
           /// </summary>
           public Core.SocialJig SocialJig = null;
           /// <summary>
           /// Cleared at the end of Run, or by the reaper as he takes the soul, so any other early exit
           /// or interruption brings the Sim back to life.
           /// </summary>
           public bool CancelDeath = true;
           /// <summary>
           /// When false no state machine is acquired and no callbacks are registered, but the Sim
           /// still dies and waits for the reaper.
           /// </summary>
           public bool PlayDeathAnimation = true;
           /// <summary>
           /// Requested style on entry; Run replaces it with the style SetDeathStyle returns, which
           /// then picks the animation and callbacks.
           /// </summary>
           public SimDescription.DeathType simDeathType = SimDescription.DeathType.None;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// The test always passes, so callers decide when a Sim dies.
            /// </summary>
            [Autonomy.DoesntRequireTuning]
            sealed class Definition : InteractionDefinition<Sim, Sim, Urnstone.KillSim>, Controllers.IUsableWhileOnFire, IUsableDuringFire, IScubaDivingInteractionDefinition
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim/ReapSoul:InteractionName", new object[0]);
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // A scuba drowning needs the ScubaDiving posture; otherwise Run returns false and
                // Cleanup restores the Sim.
                if ((simDeathType == SimDescription.DeathType.ScubaDrown) && !(Actor.Posture is ScubaDiving))
                {
                    return false;
                }

                SimDescription simDescription = Actor.SimDescription;

                // Before dying, a diving mermaid ends the dive and goes to the nearest lot, with
                // GoHome used when there is none; a mermaid swimming in a pool routes to its edge.
                if (simDescription.IsMermaid)
                {
                    ScubaDiving scubaDivingPosture = Actor.Posture as ScubaDiving;
                    if (scubaDivingPosture != null)
                    {
                        EndScubaDive.Singleton.CreateInstance(Actor, Actor, GetPriority(), Autonomous, false).RunInteraction();

                        Lot nearestLot = LotManager.GetNearestLot(Actor.Position);
                        if (nearestLot != null)
                        {
                            GoToLot goToLot = GoToLot.Singleton.CreateInstance(nearestLot, Actor, GetPriority(), Autonomous, false) as GoToLot;
                            goToLot.RunInteraction();
                        }
                        else
                        {
                            GoHome goHome = GoHome.Singleton.CreateInstance(nearestLot, Actor, GetPriority(), Autonomous, false) as GoHome;
                            goHome.RunInteraction();
                        }
                    }
                    else
                    {
                        SwimmingInPool swimmingInPoolPosture = Actor.Posture as SwimmingInPool;
                        if (swimmingInPoolPosture != null)
                        {
                            ISwimLocation containerPool = swimmingInPoolPosture.ContainerPool;
                            if (containerPool != null)
                            {
                                containerPool.RouteToEdge(Actor);
                            }
                        }
                    }
                }

                simDeathType = simDescription.SetDeathStyle(simDeathType, Actor.IsSelectable);
                if (Actor.IsSelectable)
                {
                    EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kSelectableSimDied, simDescription));
                }
                if (Actor == PlumbBob.SelectedActor)
                {
                    Gameplay.Tutorial.IntroTutorial.ForceExitTutorial();
                }
                // Game speed is reset to normal when the death is on the selected Sim's home lot
                // or in its household.
                if ((Actor.LotCurrent == PlumbBob.SelectedActor.LotHome) || (Actor.Household == PlumbBob.SelectedActor.Household))
                {
                    Gameflow.SetGameSpeed(Sims3.SimIFace.Gameflow.GameSpeed.Normal, Gameflow.SetGameSpeedContext.Gameplay);
                }
                // Autonomy is disabled and the Sim made unselectable; Cleanup reverses both only
                // when mAutonomyDisabled is set.
                Actor.Autonomy.IncrementAutonomyDisabled();
                mAutonomyDisabled = true;
                simDescription.IsNeverSelectable = true;
                if (Actor.IsActiveSim)
                {
                    UserToolUtils.OnClose();
                    LotManager.SelectNextSim();
                }
                simDescription.ShowSocialsOnSim = false;
                TraitFunctions.SearchForUnrelatedEvilSimToTriggerLaugh(this.Actor);
                // The buffs are copied to a new list because RemoveElement changes the manager's
                // list while it is being walked.
                List<BuffInstance> list = new List<BuffInstance>(this.Actor.BuffManager.List);
                foreach (BuffInstance buffInstance in list)
                {
                    this.Actor.BuffManager.RemoveElement(buffInstance.Guid);
                }
                // A meteor death fades the Sim out at once, with zero fade time.
                if (simDeathType == SimDescription.DeathType.Meteor)
                {
                    this.Actor.FadeOut(false, false, 0f);
                }
                // The reaper is requested for the current lot unless the firefighter emergency
                // delays him.
                if (!FirefighterEmergencySituation.DelayReaper(this.Actor))
                {
                    GrimReaper.Instance.MakeServiceRequest(this.Actor.LotCurrent, true, ObjectGuid.InvalidObjectGuid);
                }
                // The death reaction broadcaster is created only when no fire is on the lot.
                if (!this.Actor.LotCurrent.IsFireOnLot())
                {
                    Urnstone.CreateDeathReactionBroadcaster(this.Actor);
                }
                // Added here, then removed both at the end of Run and in Cleanup, so it is gone
                // however the interaction ends.
                this.Actor.AddInteraction(Sim.DeathReaction.Singleton);

                if (Actor.IsHuman)
                {
                    StateMachineClient stateMachineClient = null;
                    if (PlayDeathAnimation)
                    {
                        // The Sim is bound to actor "x" and enters "Enter". One-shot callbacks are
                        // keyed by script event id: Burn uses 100 and MummyCurse or Thirst use 101
                        // for the ash pile, OldAge uses 101 to turn to a ghost, and Drown uses 100
                        // to fade out.
                        stateMachineClient = StateMachineClient.Acquire(Actor, "DeathTypes");
                        stateMachineClient.SetActor("x", Actor);
                        stateMachineClient.EnterState("x", "Enter");
                        if ((simDeathType == SimDescription.DeathType.Burn) || (simDeathType == SimDescription.DeathType.MummyCurse) || (simDeathType == SimDescription.DeathType.Thirst))
                        {
                            uint eventId = (simDeathType == SimDescription.DeathType.Burn) ? (uint)100 : 101;
                            stateMachineClient.AddOneShotScriptEventHandler((uint)eventId, new SacsEventHandler(EventCallbackCreateAshPile));
                        }
                        else if (simDeathType == SimDescription.DeathType.OldAge)
                        {
                            stateMachineClient.AddOneShotScriptEventHandler((uint)101, new SacsEventHandler(EventCallbackTurnToGhost));
                        }
                        else if (simDeathType == SimDescription.DeathType.Drown)
                        {
                            stateMachineClient.AddOneShotScriptEventHandler(100U, new SacsEventHandler(EventCallbackFadeOutSim));
                        }
                    }
                    // Camera and wall cutaway focus on the Sim only when the death event should be
                    // shown; thirst deaths also get their own sound.
                    if (GrimReaperSituation.ShouldDoDeathEvent(Actor))
                    {
                        Camera.FocusOnSim(Actor, Urnstone.kCameraZoomOnDeathLerp, Urnstone.kCameraPitchOnDeathLerp);
                        Sims3.SimIFace.World.SetWallCutawayFocusPos(Actor.Position);

                        if (simDeathType == SimDescription.DeathType.Thirst)
                        {
                            Audio.StartObjectSound(Actor.ObjectId, "sting_vampire_death", false);
                        }
                    }

                    EventTracker.SendEvent(new Sims3.Gameplay.DreamsAndPromises.DnPSubjectDestroyedEvent(null, Actor.SimDescription, false));

                    ScubaDiving posture = Actor.Posture as ScubaDiving;
                    // stateMachineClient is non-null exactly when PlayDeathAnimation is true. The
                    // state name is the DeathAnimns entry at the integer value of simDeathType,
                    // then "Exit" is requested.
                    if (PlayDeathAnimation)
                    {
                        if (posture != null)
                        {
                            posture.StopBubbleEffects();
                        }
                        stateMachineClient.RequestState("x", DeathAnimns[(int)simDeathType]);
                        stateMachineClient.RequestState("x", "Exit");
                    }
                    if (posture != null)
                    {
                        Actor.AddInteraction(GrimReaperSituation.ReapSoul.Singleton);
                    }
                    else
                    {
                        Actor.AddInteraction(GrimReaperSituation.ReapSoul.Singleton);
                    }
                }
                else
                {
                    // Non-human branch: a two-person jig is set up between a human adult and the
                    // target's species and age, placed behind the Sim using the reversed forward
                    // vector and an offset of -num, and the Sim routes to jig slot B before the
                    // pet reaper interaction is added.
                    Sims3.SimIFace.Audio.StartObjectSound(this.Actor.ObjectId, "sting_pet_death", false);
                    SocialJig = Sims3.Gameplay.Core.SocialJigTwoPerson.CreateJigForTwoPersonSocial(CASAgeGenderFlags.Human, CASAgeGenderFlags.Adult, this.Target.SimDescription.Species, this.Target.SimDescription.Age, 0f);
                    Slot slotForActor = SocialJig.GetSlotForActor(this.Actor, false);
                    // num is the distance from the Sim's jig slot to slot SimA, and sets how far
                    // back the jig is placed.
                    float num = (SocialJig.GetPositionOfSlot(slotForActor) - SocialJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimA)).Length();
                    Sims3.SimIFace.Vector3 forward = -this.Actor.ForwardVector;
                    Sims3.SimIFace.Vector3 vector = this.Actor.Position;
                    vector = Sims3.SimIFace.World.SnapToFloor(vector);
                    SocialJig.RegisterParticipants(null, this.Actor);
                    if (!GlobalFunctions.FindGoodLocationNearby(SocialJig, ref vector, ref forward, -num, GlobalFunctions.FindGoodLocationStrategies.All, FindGoodLocationBooleans.CheckAgainstSectorBoundaries | FindGoodLocationBooleans.FindClosestInRoom | FindGoodLocationBooleans.UseRouteGoals))
                    {
                        // If no good location is found, the snapped position offset by num is
                        // used.
                        vector = Sims3.SimIFace.World.SnapToFloor(this.Actor.Position) - num;
                    }
                    SocialJig.SetPosition(vector);
                    SocialJig.SetForward(forward);
                    // Zero opacity keeps the jig invisible while it is in the world.
                    SocialJig.SetOpacity(0f, 0f);
                    SocialJig.AddToWorld();
                    Actor.DoRoute(SocialJig.RouteToJigB(Actor));
                    EventTracker.SendEvent(new Sims3.Gameplay.DreamsAndPromises.DnPSubjectDestroyedEvent(null, this.Actor.SimDescription, false));
                    this.Actor.AddInteraction(GrimReaperSituation.ReapPetSoul.PetSingleton);
                    this.Actor.LoopIdle();
                }
                // Loops until a higher-priority interaction is next; after that the death counts
                // as done, so CancelDeath is cleared and Cleanup does not revive the Sim.
                this.DoLoop(ExitReason.HigherPriorityNext);
                this.Actor.RemoveInteractionByType(Sim.DeathReaction.Singleton);
                this.CancelDeath = false;
                return true;
            }

            /// <summary>
            /// With CancelDeath still set, the Sim is revived: for non-EP11 bots aging is
            /// re-enabled (an old-age death resets and extends the aging stage by 0), the death
            /// style becomes None, autonomy and selectability come back if Run disabled them,
            /// socials show again and ghost state 0 is applied. The jig is destroyed either way.
            /// </summary>
            public override void Cleanup()
            {
                this.Actor.RemoveInteractionByType(Sim.DeathReaction.Singleton);
                if (this.CancelDeath)
                {
                    SimDescription simDescription = this.Actor.SimDescription;

                    if (!simDescription.IsEP11Bot)
                    {
                        simDescription.AgingEnabled = true;
                        if (simDescription.DeathStyle == SimDescription.DeathType.OldAge)
                        {
                            simDescription.AgingState.ResetAndExtendAgingStage(0f);
                        }
                    }
                    simDescription.SetDeathStyle(SimDescription.DeathType.None, false);
                    if (mAutonomyDisabled)
                    {
                        mAutonomyDisabled = false;
                        this.Actor.Autonomy.DecrementAutonomyDisabled();
                        simDescription.IsNeverSelectable = false;
                    }
                    simDescription.ShowSocialsOnSim = true;
                    Sims3.SimIFace.World.ObjectSetGhostState(this.Actor.ObjectId, 0u, (uint)simDescription.AgeGenderSpecies);
                }

                if (this.SocialJig != null)
                {
                    this.SocialJig.Destroy();
                    this.SocialJig = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// The pile is created out of the world and gets the mummy material for mummies or
            /// mummy-curse deaths; it is placed at the Sim, labelled with the Sim's name, and its
            /// tile is burned. Mummy-curse and thirst deaths fade over 1.2, others over the global
            /// object fade time.
            /// </summary>
            void EventCallbackCreateAshPile(StateMachineClient sender, IEvent evt)
            {
                mAshPile = GlobalFunctions.CreateObjectOutOfWorld("AshPile") as AshPile;
                if (Actor.SimDescription.IsMummy || Actor.SimDescription.DeathStyle == SimDescription.DeathType.MummyCurse)
                {
                    mAshPile.SetMaterial("mummy");
                }
                mAshPile.AddToWorld();
                mAshPile.SetPosition(Actor.Position);
                mAshPile.SetTooltipText(Actor.SimDescription.FirstName + " " + Actor.SimDescription.LastName);

                LotLocation loc = LotLocation.Invalid;
                World.GetLotLocation(mAshPile.Position, ref loc);
                FireManager.BurnTile(mAshPile.LotCurrent.LotId, loc);

                SimDescription.DeathType deathStyle = Actor.SimDescription.DeathStyle;
                bool flag = deathStyle == SimDescription.DeathType.MummyCurse || deathStyle == SimDescription.DeathType.Thirst;
                float fadeOutTime = (!flag) ? GameObject.kGlobalObjectFadeTime : 1.2f;
                Actor.FadeOut(false, false, fadeOutTime);
            }

            void EventCallbackHideSim(StateMachineClient sender, IEvent evt)
            {
                // Casting -1 sets every bit of HiddenFlags.
                Actor.SetHiddenFlags(unchecked((HiddenFlags)(-1)));
            }

            /// <summary>
            /// The ghost state comes from the death style's integer value; EP11 bots get a fixed
            /// state value instead.
            /// </summary>
            void EventCallbackTurnToGhost(StateMachineClient sender, IEvent evt)
            {
                if (!Actor.SimDescription.IsEP11Bot)
                {
                    uint deathstyle = (uint)Actor.SimDescription.DeathStyle;
                    World.ObjectSetGhostState(this.Actor.ObjectId, deathstyle, (uint)Actor.SimDescription.AgeGenderSpecies);
                }
                else
                {
                    World.ObjectSetGhostState(this.Actor.ObjectId, 23u, (uint)Actor.SimDescription.AgeGenderSpecies);
                }
            }

            void EventCallbackFadeOutSim(StateMachineClient sender, IEvent evt)
            {
                Actor.FadeOut();
            }
        }

        public sealed partial class ResurrectSim : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Defaults to false.
            /// </summary>
            public bool ResetAge = false;
        }

        /// <summary>
        /// "Sims3.Gameplay.Objects" without "Sims3." is "Gameplay.Objects"; dots become slashes and
        /// "/Urnstone" is added, giving "Gameplay/Objects/Urnstone", the prefix of the message keys
        /// used in ReturnToGrave.Run.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects".Substring("Sims3.".Length).Replace('.', '/') + "/Urnstone";

        /// <summary>
        /// KillSim.Run indexes this with (int)simDeathType to pick the DeathTypes state, so the 27
        /// entries must stay in the enum's order; "HumanStatue" appears at two positions and leads
        /// to the same state.
        /// </summary>
        public static string[] DeathAnimns = new string[] 
        { 
            "None",
            "OldAge",
            "Drowning",
            "Starvation",
            "Electrocution",
            "Fire",
            "MummyCurse",
            "Meteor",
            "Thirst",
            "PetOldAgeGood",
            "PetOldAgeBad",
            "HumanStatue",
            "WateryGrave",
            "HumanStatue",
            "HauntingCurse",
            "Transmuted",
            "JellyBeanDeath",
            "Freeze",
            "BluntForceTrauma",
            "Ranting",
            "Shark",
            "ScubaDrown",
            "MermaidDehydrate",
            "Robot",
            "Causality",
			"Jetpack",
			"FutureUrnstoneHologram"
        };
        [Tunable, TunableComment("The number of hours before a dead Sim can turn into a ghost and between minimum between ghost spawns.")]
        private static float kNumHoursBeforeSpawn = 24f;
        [TunableComment("The earliest hour of night that the ghost will try to spawn.  The minute is based from their time of death.")]
        [Tunable]
        private static int kGhostSpawnStartHour = 23;
        [Tunable, TunableComment("The number of hours the ghost can spawn past the start hour.  This provides a little variance")]
        private static int kGhostSpawnHourVariant = 4;
        [TunableComment("The chance a ghost will spawn at kGhostSpawnHour once its required idle time has passed.")]
        [Tunable]
        private static float kSpawnChance = 50f;
		/// <summary>
		/// Added to kSpawnChance, so with both at 50 a full-moon spawn chance is 100.
		/// </summary>
		[Tunable, TunableComment("Increased chanced a ghost will spawn at kGhostSpawnHour once its required idle time has passed. Added to kSpawnChance. Range (0 - 100)")]
        private static float kIncreasedFullMoonGhostSpawnChance = 50f;
        [TunableComment("The number of hours the ghost will haunt before returning to their grave.")]
        [Tunable]
        private static float kGhostSpawnDuration = 5f;
        [Tunable, TunableComment("The number of hours ghosts created for the burial ground scenario will hang around.")]
        private static float kGhostBurialGroundDurationHours = 24f;
        [TunableComment("The max number of ghosts allowed in the world at once.")]
        [Tunable]
        private static int kGhostMaxGhostsInWorld = 15;
        [TunableComment("Once this many hours pass from the time of death, Sim's will no longer autonomously mourn the particular urnstone.")]
        [Tunable]
        private static float kMournAutonomousTimeLimit = 24f;
        [TunableComment("The broadcaster that causes other Sims to react to a death.")]
        [Tunable]
        private static ReactionBroadcasterParams kDeathReactionBroadcasterParams = new ReactionBroadcasterParams();
        /// <summary>
        /// Used with kCameraPitchOnDeathLerp by KillSim.Run when the camera moves to a dying Sim.
        /// </summary>
        [Tunable, TunableComment("Zoom when the camera lerps to the dead sim. Positive float. Initial GPE Default: 7f.")]
        private static float kCameraZoomOnDeathLerp = 7f;
        [TunableComment("Pitch when the camera lerps to the dead sim. Positive float. Range: (-90, 90). Initial GPE Default: -30f.")]
        [Tunable]
        private static float kCameraPitchOnDeathLerp = -30f;
        /// <summary>
        /// kMournMinDistance and kMournMaxDistance bound a range, so the minimum should not be
        /// larger than the maximum.
        /// </summary>
        [TunableComment("The closest a Sim can route to the tombstone when mourning."), Tunable]
        private static float kMournMinDistance = 1f;
        [Tunable, TunableComment("The farthest distance a Sim can be to the tombstone when mourning.")]
        private static float kMournMaxDistance = 3f;
        [TunableComment("The liking threshold for mourning a friend's death (who isn't in your household)")]
        [Tunable]
        private static float kMinLikingAddMourning = 20f;
        /// <summary>
        /// With the wealthy threshold at 20000 and the poor one at 5000, a lifetime happiness of
        /// 12000 meets only the poor threshold.
        /// </summary>
        [Tunable, TunableComment("If the Sim's lifetime happiness at death is >= this they will have a 'wealthy' tombstone.")]
        private static float kLifetimeHappinessWealthyTombstone = 20000f;
        [Tunable, TunableComment("If the Sim's lifetime happiness at death is >= this they will have a 'poor' tombstone.")]
        private static float kLifetimeHappinessPoorTombstone = 5000f;
        [TunableComment("Reaction broadcaster parameters for when a loved one visits the dead sim's tombstone with the Heart Broken buff.")]
        [Tunable]
        private static ReactionBroadcasterParams kHeartBrokenParams = new ReactionBroadcasterParams();
        [TunableComment("The minimum LTR 'Liking' value to be allowed to pick up an urnstone if it isn't already player moveable."), Tunable]
        private static float kPickUpMinLTR = 50f;
        [TunableComment("Y Position above ground that the holographic Sim will appear for future gravestones (float) - QRS"), Tunable]
        private static float kHologramYPosition = 2f;
        [TunableComment("Rotation speed: Degrees to add every tick (float)- QRS"), Tunable]
        private static float kHologramSpinFactor = 2f;

        /// <summary>
        /// These three styles match the last three names in DeathAnimns.
        /// </summary>
        [TunableComment("Death Styles that will use the future urnstone."), Tunable]
        private static SimDescription.DeathType[] kFutureDeathType = new SimDescription.DeathType[] { SimDescription.DeathType.Causality, SimDescription.DeathType.FutureUrnstoneHologram, SimDescription.DeathType.Jetpack };

        /// <summary>
        /// Entries are laid out in pairs: a number written as decimal text, followed by a readable
        /// key name.
        /// </summary>
        private static readonly string[] kWorldBuilderDataKeyRemap = new string[]
		{
			147443372u.ToString(),
			"AlwaysTombstoneInTombRoom",
			147443380u.ToString(),
			"PlaqueOverride"
		};
    }
}
