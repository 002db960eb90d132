/*
 * Defines the base for small captive animals that Sims can catch, carry, keep in an enclosure,
 * play with, release, and that age and die. The nested interactions drive what Sims do. Capture
 * moves a wild or escaped pet into the actor's inventory. Carry puts it into a
 * MinorPetCarryPosture, and PutInInventory, PutInTerrarium, SetFree and PlayWith work from that
 * posture. SetFree and PlayWith queue Carry themselves when the Sim is not yet carrying. Simulate
 * runs on the pet's own script thread and wakes every BehaviorAlarmCallbackFrequency sim minutes.
 * On each wake it runs DeathUpdate once per 24 sim hours and dispatches to escaped, inventory,
 * terrarium or wild behaviour. mBehaviorSMCState is a handshake between that loop and Carry, which
 * requests a stop and waits for Stopped. Species data comes from the static sData table; Data is
 * null for an unknown species, and OnLoad queues such objects for deletion.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class MinorPet : GameObject, GameObject.IDoNotDuplicateOnClone, ICatPrey, IPetCarryable, IBaseCarryable, IHasRouteRadius, ICarryPutAwayFromSeated, IHasWorldBuilderData, INotHauntable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        /// <summary>
        /// Name component that gives the pet a random default name from a localized list chosen by
        /// pet type. Custom naming is allowed only while the pet is alive, captured and not
        /// escaped.
        /// </summary>
        private class MinorPetNameComponent : NameComponent
        {
            [Tunable]
            [TunableComment("The number of names entered in the localization DB per minor pet type.  Each type must have the same number of names.  More can be added in the MinorPetNames sheet of MinorPets.xls.")]
            private static int kNumNamesPerPetType = 10;

            public MinorPetNameComponent()
            {
            }

            public MinorPetNameComponent(GameObject o)
                : base(o)
            {
            }

            /// <summary>
            /// Neither this overload nor the one below stores its extra argument; each passes only
            /// the owner to the base constructor.
            /// </summary>
            public MinorPetNameComponent(GameObject o, bool isBuildBuyNameOnly)
                : base(o)
            {
            }

            public MinorPetNameComponent(GameObject o, string randomNameGenerator)
                : base(o)
            {
            }

            /// <summary>
            /// Builds a string-table key from a per-type prefix plus a random index. For a Lizard
            /// that draws 3, the key is "...MinorPetNames:Lizard3". Pet types with no case here
            /// (for example Parrot) leave the prefix empty and get an empty default name. A
            /// non-MinorPet owner also gets an empty name.
            /// </summary>
            protected override string GetDefaultName()
            {
                MinorPet minorPet = Owner as MinorPet;
                if (minorPet == null)
                {
                    return string.Empty;
                }
                string localizedNames = string.Empty;
                switch (minorPet.Data.MinorPetType)
                {
                    case MinorPetTypes.SmallBird:
                        localizedNames = "Gameplay/Excel/MinorPets/MinorPetNames:BirdSmall";
                        break;
                    case MinorPetTypes.LargeBird:
                        localizedNames = "Gameplay/Excel/MinorPets/MinorPetNames:LargeBird";
                        break;
                    case MinorPetTypes.Lizard:
                        localizedNames = "Gameplay/Excel/MinorPets/MinorPetNames:Lizard";
                        break;
                    case MinorPetTypes.Rodent:
                        localizedNames = "Gameplay/Excel/MinorPets/MinorPetNames:Rodent";
                        break;
                    case MinorPetTypes.Snake:
                        localizedNames = "Gameplay/Excel/MinorPets/MinorPetNames:Snake";
                        break;
                    case MinorPetTypes.Turtle:
                        localizedNames = "Gameplay/Excel/MinorPets/MinorPetNames:Turtle";
                        break;
                }
                if (string.IsNullOrEmpty(localizedNames))
                {
                    return string.Empty;
                }
                // The index comes from RandomUtil.GetInt(1, kNumNamesPerPetType), so every listed
                // type needs that many entries in the string table.
                localizedNames += RandomUtil.GetInt(1, MinorPet.MinorPetNameComponent.kNumNamesPerPetType);
                return Localization.LocalizeString(localizedNames, new object[0]);
            }

            /// <summary>
            /// Renaming is offered only for a living pet that is captured and currently held
            /// somewhere: in an inventory, in a terrarium, or parented to something.
            /// </summary>
            protected override bool CustomNameTest()
            {
                MinorPet minorPet = Owner as MinorPet;
                if (minorPet == null)
                {
                    return false;
                }
                if (minorPet.IsDead)
                {
                    return false;
                }
                return minorPet.Captured && !minorPet.Escaped;
            }
        }

        /// <summary>
        /// Sim routes to a wild or escaped pet and tries to catch it. On success the pet goes into
        /// the actor's inventory. On failure, or when the inventory refuses it, the pet is
        /// destroyed in Cleanup.
        /// </summary>
        protected sealed class Capture : Interaction<Sim, MinorPet>
        {
            private sealed class Definition : InteractionDefinition<Sim, MinorPet, Capture>
            {
                /// <summary>
                /// An unconscious pet (as reported by its CatHuntingComponent) cannot be captured.
                /// Otherwise the interaction is offered for uncaptured pets and for captured pets
                /// that have escaped, which is the recapture case.
                /// </summary>
                protected override bool Test(Sim a, MinorPet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsUnconscious)
                    {
                        return false;
                    }
                    else
                    {
                        return !target.Captured || target.Escaped;
                    }
                }

                /// <summary>
                /// Escaped pets show a recapture label that includes the pet's localized name; all
                /// other pets keep the default label.
                /// </summary>
                protected override string GetInteractionName(Sim actor, MinorPet target, InteractionObjectPair iop)
                {
                    if (target.Escaped)
                    {
                        return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/MinorPets/Recapture:InteractionName", new object[]
                        {
                            target.GetLocalizedName()
                        });
                    }
                    else
                    {
                        return base.GetInteractionName(actor, target, iop);
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new Capture.Definition();
            /// <summary>
            /// Set on every path where the pet should not survive this interaction: a failed catch,
            /// or an inventory that would not accept it. Cleanup acts on it even if Run was
            /// interrupted after it was set.
            /// </summary>
            private bool mDestroyPet;

            protected override bool Run()
            {
                // CaptureRouteRange holds [minimum, maximum] distance from the pet; routing fails
                // and the interaction ends if the Sim cannot get within it or the pet is in use.
                if (!Actor.RouteToObjectRadialRangeAndCheckInUse(Target, Target.MinorPetTuning.CaptureRouteRange[0], Target.MinorPetTuning.CaptureRouteRange[1]))
                {
                    return false;
                }
                // Escaped depends on where the pet is, so it must be read now; once TryToAdd puts
                // the pet in the inventory it would read false.
                bool wasEscaped = Target.Escaped;
                base.StandardEntry();
                //Set up the Sim's state machine, and enter the first state.
                base.EnterStateMachine("MinorPetCapture", "Enter", "x");
                base.SetActor("pet", Target);
                base.SetParameter("petType", Target.Data.MinorPetType);
                //Begin commodity decay.
                base.BeginCommodityUpdates();
                // A recapture always succeeds. A first catch succeeds with probability
                // Data.CatchChance; for example, 0.4 gives a 40% chance. The same flag becomes the
                // commodity-success value and the return value.
                bool setExitReason = wasEscaped || RandomUtil.RandomChance01(Target.Data.CatchChance);
                if (setExitReason)
                {
                    // The pet fades and its background state machine is stopped before the catch
                    // animation, so its own behaviour animation does not play alongside.
                    Target.FadeOut();
                    Target.StopBehaviorSMC();
                    base.AnimateSim("Capture");
                    // On success the pet is now in the actor's inventory. If the add fails, the
                    // caught pet is flagged for destruction instead.
                    if (Actor.Inventory.TryToAdd(Target))
                    {
                        string notification;
                        if (wasEscaped)
                        {
                            notification = Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/MinorPets/Recapture:TNS", new object[]
                            {
                                Actor,
                                Target.GetLocalizedName()
                            });
                        }
                        else
                        {
                            // Captured is set only on a first catch, because an escaped pet is
                            // already captured. The capture notification uses species, type and
                            // rarity strings built from Data.
                            Target.Captured = true;
                            string localizedPetType = MinorPet.GetLocalizedPetType(Target.Data.MinorPetType);
                            string localizedPetRarity = MinorPet.GetLocalizedPetRarity(Target.Data.Rarity);
                            notification = Localization.LocalizeGenderString("Gameplay/Objects/MinorPets:CaptureTNS", new object[]
                            {
                                Actor,
                                Actor,
                                Target.LocalizedSpeciesName,
                                localizedPetType,
                                localizedPetRarity
                            });
                        }
                        Actor.ShowTNSIfSelectable(notification, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                        // Raises the minor-pet caught event for the actor, then a kArkBuilder
                        // event for every Sim in the actor's household.
                        EventTracker.SendEvent(new MinorPetEvent(EventTypeId.kCaughtMinorPet, Actor, Target, Target.Data.MinorPetType));
                        foreach (Sim actor in Actor.Household.Sims)
                        {
                            EventTracker.SendEvent(new Event(EventTypeId.kArkBuilder, actor, Target));
                        }
                        // Pets implementing IBird trigger the bird lesson; every other pet
                        // triggers the general minor-pet lesson.
                        if (Target is IBird)
                        {
                            Tutorialette.TriggerLesson(Lessons.Birds, null);
                        }
                        else
                        {
                            Tutorialette.TriggerLesson(Lessons.MinorPets, null);
                        }
                    }
                    else
                    {
                        this.mDestroyPet = true;
                    }
                }
                else
                {
                    // Failed catch: the pet fades and will be destroyed in Cleanup. A coin flip
                    // picks the harsher fail animation, and that branch also gives the actor the
                    // Bitten buff.
                    Target.FadeOut();
                    this.mDestroyPet = true;
                    bool flag = RandomUtil.CoinFlip();
                    base.AnimateSim(flag ? "CaptureFailBad" : "CaptureFail");
                    if (flag)
                    {
                        Actor.BuffManager.AddElement(BuffNames.Bitten, Origin.FromUncapturedMinorPet);
                    }
                }
                base.AnimateSim("Exit");
                base.EndCommodityUpdates(setExitReason);
                base.StandardExit();
                return setExitReason;
            }

            /// <summary>
            /// Destroys the pet when mDestroyPet was set, then lets the base class finish. This
            /// also runs when Run stops early.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mDestroyPet)
                {
                    Target.Destroy();
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Sim stands near an uncaptured pet and watches it for a random number of minutes, showing
        /// the pet's thumbnail in thought balloons.
        /// </summary>
        private sealed class Watch : Interaction<Sim, MinorPet>
        {
            private sealed class Definition : InteractionDefinition<Sim, MinorPet, Watch>
            {
                protected override bool Test(Sim a, MinorPet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsUnconscious)
                    {
                        return false;
                    }
                    // Only wild, uncaptured pets can be watched; unconscious ones are excluded as
                    // in Capture.
                    return !target.Captured;
                }
            }

            public static readonly InteractionDefinition Singleton = new Watch.Definition();
            /// <summary>
            /// Both tunables below are [minimum, maximum] pairs fed to routing and
            /// RandomUtil.GetInt.
            /// </summary>
            [Tunable]
            [TunableComment("The distance range the Sim will use when routing to the terrarium.")]
            public static float[] kRouteLength =
            {
                0.5f,
                2f
            };
            [Tunable]
            [TunableComment("The range of time a Sim will watch a pet.")]
            public static int[] kWatchLength =
            {
                5,
                15
            };
            /// <summary>
            /// Watch duration in minutes, compared against the loop's mLifeTime in LoopDel.
            /// </summary>
            private int mWatchLength;

            protected override bool Run()
            {
                if (!base.Actor.RouteToObjectRadialRange(base.Target, kRouteLength[0], kRouteLength[1]))
                {
                    return false;
                }
                // With the defaults the Sim watches for somewhere between 5 and 15 minutes.
                mWatchLength = RandomUtil.GetInt(kWatchLength[0], (kWatchLength[1]));
                base.StandardEntry(false);
                base.EnterStateMachine("MinorPetWatch", "Enter", "x");
                base.BeginCommodityUpdates();
                // The head look-at set here is undone in Cleanup; that is why Cleanup checks
                // StandardEntryCalled.
                base.Actor.LookAtManager.SetInteractionLookAt(base.Target, 200, LookAtJointFilter.Head);
                base.AnimateSim("Watch");
                EventTracker.SendEvent(new MinorPetEvent(EventTypeId.kWatchMinorPet, Actor, Target, Target.Data.MinorPetType));
                // DoLoop calls LoopDel about once per sim minute until some exit reason is set.
                // Its result decides commodity success and the return value.
                bool flag = base.DoLoop(ExitReason.Default, new Interaction<Sim, MinorPet>.InsideLoopFunction(LoopDel), null, 1f);
                base.EndCommodityUpdates(flag);
                base.AnimateSim("Exit");
                base.StandardExit(false);
                return flag;
            }

            /// <summary>
            /// The look-at exists only if StandardEntry ran. An early routing failure skips both,
            /// so nothing is cleared in that case.
            /// </summary>
            public override void Cleanup()
            {
                if (base.StandardEntryCalled)
                {
                    base.Actor.LookAtManager.ClearInteractionLookAt();
                }
                base.Cleanup();
            }

            private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                // Ends the watch once the chosen length is reached, or as soon as anything else
                // starts using the pet, such as another Sim capturing it.
                if (loopData.mLifeTime >= this.mWatchLength || base.Target.InUse)
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                    return;
                }
                // A new balloon is queued only when none is showing, so one balloon plays at a
                // time instead of one per loop step.
                if (base.Actor.ThoughtBalloonManager.CurrentBalloon == null)
                {
                    ThoughtBalloonManager.BalloonData value = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey())
                    {
                        BalloonType = ThoughtBalloonTypes.kThoughtBalloon,
                        Duration = ThoughtBalloonDuration.Short,
                        mPriority = ThoughtBalloonPriority.Medium
                    };
                    base.Actor.ThoughtBalloonManager.ShowBalloon(value);
                }
            }
        }

        /// <summary>
        /// Picks up a captured pet from the actor's inventory or from its terrarium and puts the
        /// actor into MinorPetCarryPosture. PutInInventory, PutInTerrarium, SetFree and PlayWith
        /// use the state machine that posture holds.
        /// </summary>
        public sealed class Carry : Interaction<Sim, MinorPet>
        {
            private sealed class Definition : InteractionDefinition<Sim, MinorPet, Carry>
            {
                /// <summary>
                /// A captured pet can be carried if it is in the actor's own inventory, or if its
                /// owner lot is the actor's home lot. Uncaptured pets never pass.
                /// </summary>
                protected override bool Test(Sim a, MinorPet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Captured)
                    {
                        if (a.Inventory.Contains(target))
                        {
                            return true;
                        }
                        else if (target.mOwnerLot == a.LotHome)
                        {
                            return true;
                        }
                    }
                    return false;
                }

                /// <summary>
                /// Autonomy may start Carry only as a continuation; that is how PlayWith and
                /// SetFree chain it. A Sim with the Neat trait is greyed out with the dirty tooltip
                /// while the pet's terrarium is visibly dirty. SetFree and PlayWith repeat this
                /// Neat check.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!parameters.Continuation && parameters.EffectivelyAutonomous)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (result == InteractionTestResult.Pass && parameters.Actor.TraitManager.HasElement(TraitNames.Neat))
                    {
                        MinorPet pet = parameters.Target as MinorPet;
                        if (pet != null)
                        {
                            IMinorPetTerrarium terrarium = pet.CurrentTerrarium;
                            if (terrarium != null && terrarium.Cleanable.VisuallyDirty)
                            {
                                greyedOutTooltipCallback = new GreyedOutTooltipCallback(CleanableComponent.GreyedOutObjectDirtyText);
                                return InteractionTestResult.Special_Tooltip_Dirty;
                            }
                        }
                    }
                    return result;
                }

                protected override string GetInteractionName(Sim actor, MinorPet target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/MinorPets/Carry:Interaction", new object[]
                    {
                        target.GetLocalizedName()
                    });
                }
            }

            public static readonly InteractionDefinition Singleton = new Carry.Definition();
            /// <summary>
            /// Terrarium the pet was taken from. It is null when starting from inventory, where
            /// only the inventory branches use it.
            /// </summary>
            private IMinorPetTerrarium mTerrarium;
            private bool mIsBird;
            /// <summary>
            /// Records that the bird cage behaviour was suspended, so Cleanup resumes it only in
            /// that case.
            /// </summary>
            private bool mSuspendCageBehaviorCalled;

            /// <summary>
            /// World path: the pet must be sitting in a terrarium, and the actor must route to it;
            /// otherwise Carry fails before any animation.
            /// </summary>
            protected override bool Run()
            {
                this.mTerrarium = Target.CurrentTerrarium;
                if (this.mTerrarium == null || !this.mTerrarium.RouteToTerrarium(Actor, true, false, true))
                {
                    return false;
                }
                return this.RunCommon(false);
            }

            /// <summary>
            /// Inventory path skips terrarium routing entirely and goes straight to the shared
            /// pickup logic.
            /// </summary>
            protected override bool RunFromInventory()
            {
                return this.RunCommon(true);
            }

            /// <summary>
            /// Birds (small or large) branch to RunBird. Other pets stop their behaviour, are
            /// lifted from inventory or terrarium, and end in the carry posture.
            /// </summary>
            private bool RunCommon(bool fromInventory)
            {
                this.mIsBird = (Target.Data.MinorPetType == MinorPetTypes.SmallBird || Target.Data.MinorPetType == MinorPetTypes.LargeBird);
                if (this.mIsBird)
                {
                    return this.RunBird();
                }
                base.StandardEntry();
                // Handshake with Simulate: Carry sets StopRequested. The pet's thread then calls
                // StopBehaviorSMC and sets Stopped. Each loop pass sleeps one tick and wakes the
                // pet's script so it need not finish its minute-long sleep. Cleanup sets the state
                // back to Active.
                if (!fromInventory)
                {
                    // if the background SMC is running, we have to stop it synchronously
                    // also a loop idle is required to stop the background SMC
                    Target.mBehaviorSMCState = BehaviorSMCStates.StopRequested;
                    Actor.LoopIdle();
                    do
                    {
                        Simulator.Sleep(1u);
                        Simulator.Wake(Target.ObjectId, false);
                    }
                    while (Target.mBehaviorSMCState != BehaviorSMCStates.Stopped);
                }
                // Subclasses can override CarryStateMachineName and StateMachineActorName to use
                // different carry animations and actor slots.
                base.EnterStateMachine(Target.CarryStateMachineName, "Enter", "x");
                base.SetActor(Target.StateMachineActorName, Target);
                MinorPetTypes minorPetType = Target.Data.MinorPetType;
                if (minorPetType != MinorPetTypes.SmallBird && minorPetType != MinorPetTypes.LargeBird)
                {
                    base.SetParameter("petType", minorPetType);
                }
                // Inventory pickup: the pet is force-removed from the inventory that owns it, then
                // added to the world and slotted into the right hand while fully hidden. It is
                // shown and faded in only after the PickUpInventory animation.
                if (Target.InInventory)
                {
                    ((Target.ItemComp.InventoryParent).Owner).Inventory.RemoveByForce(Target);
                    // ~HiddenFlags.None sets every hidden flag, so the pet stays invisible between
                    // AddToWorld and the hand slot.
                    Target.SetHiddenFlags(~HiddenFlags.None);
                    Target.AddToWorld();
                    Target.ParentToSlot(Actor, Sim.ContainmentSlots.RightHand);
                    base.AnimateSim("PickUpInventory");
                    Target.SetHiddenFlags(HiddenFlags.None);
                    Target.FadeIn();
                }
                else
                {
                    base.SetActor("terrarium", this.mTerrarium);
                    // Bird species pass cage and door parameters to the animation. Everything else
                    // fades out while the lid opens and fades back in once in the hand.
                    switch (Target.SpeciesType)
                    {
                        case PetSpeciesType.Bird:
                            base.SetParameter("isCage", this.mTerrarium.AllowedPetType == MinorPetTypes.Parrot);
                            base.SetParameter("doorIsOpen", this.mTerrarium.DoorIsOpen);
                            break;
                        default:
                            Target.FadeOut(true);
                            break;
                    }
                    // The terrarium is opened for the pickup. Non-birds close it again straight
                    // after; bird enclosures are left as the animation set them.
                    this.mTerrarium.SetGeoStateOpen();
                    Target.ParentToSlot(Actor, Sim.ContainmentSlots.RightHand);
                    base.AnimateSim("PickUpTerrarium");
                    if (Target.SpeciesType != PetSpeciesType.Bird)
                    {
                        this.mTerrarium.SetGeoStateClosed();
                        Target.FadeIn();
                    }
                }
                base.AnimateSim("Carry");
                // From here the posture owns mCurrentStateMachine. Follow-up interactions read it
                // back through Actor.Posture.CurrentStateMachine.
                base.Actor.Posture = new MinorPetCarryPosture(Actor, Target, mCurrentStateMachine);
                base.StandardExit(false, false);
                // If the player cancelled during the pickup, PutInInventory is queued so the Sim
                // does not stay in the carry posture.
                if (base.Actor.HasExitReason(ExitReason.UserCanceled))
                {
                    base.Actor.InteractionQueue.PushAsContinuation(PutInInventory.Singleton, Target, false);
                }
                // Carrying restarts the extended lifespan countdown. A pet handled often enough
                // keeps getting new extended days; UpdateLifespan spends them only while it is in
                // a terrarium.
                Target.ResetExtendedLifespan();
                return true;
            }

            /// <summary>
            /// Birds have their own cage behaviour, so this path suspends it and polls every 10
            /// ticks until the bird reports suspended. It gives up if the actor gets any exit
            /// reason or the bird dies. Each animation state is then requested on both the "x" and
            /// "bird" actors explicitly.
            /// </summary>
            private bool RunBird()
            {
                IBird bird = Target as IBird;
                if (bird == null)
                {
                    return false;
                }
                bird.SuspendCageBehavior();
                this.mSuspendCageBehaviorCalled = true;
                base.Actor.LoopIdle();
                while (!bird.IsSuspended)
                {
                    Simulator.Sleep(10u);
                    if (base.Actor.HasExitReason() || Target.IsDead)
                    {
                        return false;
                    }
                }
                base.StandardEntry();
                base.EnterStateMachine(Target.CarryStateMachineName, "Enter", "x");
                base.SetActorAndEnter("bird", Target, "Enter");
                ILargeBird largeBird = bird as ILargeBird;
                if (largeBird != null)
                {
                    // Large birds get a persistent speech handler on two script events, so it
                    // keeps firing for as long as this carry state machine is used, including
                    // under the posture.
                    mCurrentStateMachine.AddPersistentScriptEventHandler(1008u, new SacsEventHandler(largeBird.SpeechEventHandler));
                    mCurrentStateMachine.AddPersistentScriptEventHandler(1013u, new SacsEventHandler(largeBird.SpeechEventHandler));
                }
                // Same hidden add-to-world sequence as the non-bird path. The pet is not
                // hand-slotted here; the PickUpInventory states requested on both actors handle
                // placement.
                if (Target.InInventory)
                {
                    ((Target.ItemComp.InventoryParent).Owner).Inventory.RemoveByForce(Target);
                    Target.SetHiddenFlags(~HiddenFlags.None);
                    Target.AddToWorld();
                    mCurrentStateMachine.RequestState(false, "x", "PickUpInventory");
                    mCurrentStateMachine.RequestState(true, "bird", "PickUpInventory");
                    Target.SetHiddenFlags(HiddenFlags.None);
                    Target.FadeIn();
                }
                else
                {
                    base.SetActor("terrarium", this.mTerrarium);
                    // Bird trees are not cages, so isCage is false for them; isOpen passes the
                    // enclosure's current door state.
                    base.SetParameter("isCage", !(this.mTerrarium is IBirdTree));
                    base.SetParameter("isOpen", this.mTerrarium.DoorIsOpen);
                    mCurrentStateMachine.RequestState(false, "x", "PickUpTerrarium");
                    mCurrentStateMachine.RequestState(true, "bird", "PickUpTerrarium");
                    this.mTerrarium.SetGeoStateOpen();
                }
                // The final Carry state is requested on all actors (null), leaving the Sim and
                // bird in the carry loop the posture takes over.
                mCurrentStateMachine.RequestState(true, null, "Carry");
                if (largeBird != null)
                {
                    base.Actor.SimDescription.BoostGameObjectRelationship(largeBird, 0f);
                }
                base.Actor.Posture = new MinorPetCarryPosture(Actor, Target, mCurrentStateMachine);
                base.StandardExit(false, false);
                if (base.Actor.HasExitReason(ExitReason.UserCanceled))
                {
                    base.Actor.InteractionQueue.PushAsContinuation(PutInInventory.Singleton, Target, false);
                }
                Target.ResetExtendedLifespan();
                return true;
            }

            /// <summary>
            /// Resumes the bird's cage behaviour only if this interaction suspended it. Once
            /// StandardEntry has run, it also sets the behaviour handshake back to Active so
            /// Simulate can restart the background state machine.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mIsBird && this.mSuspendCageBehaviorCalled)
                {
                    (Target as IBird).UnsuspendCageBehavior(false);
                }
                if (base.StandardEntryCalled)
                {
                    Target.mBehaviorSMCState = BehaviorSMCStates.Active;
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Puts a carried pet away into the actor's inventory and leaves the carry posture. It
        /// plays in the posture's state machine rather than creating a new one.
        /// </summary>
        public sealed class PutInInventory : Interaction<Sim, MinorPet>
        {
            private sealed class Definition : InteractionDefinition<Sim, MinorPet, PutInInventory>
            {
                protected override bool Test(Sim a, MinorPet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Available only while the pet is parented to this actor, which is how the
                    // carry posture holds it.
                    return target.Parent == a;
                }

                protected override string GetInteractionName(Sim actor, MinorPet target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/MinorPets/PutInInventory:InteractionName", new object[]
                    {
                        target.GetLocalizedName()
                    });
                }
            }

            public static readonly InteractionDefinition Singleton = new PutInInventory.Definition();

            /// <summary>
            /// Order matters: the put-away animation plays while the pet is still in hand. The pet
            /// is then unparented and added to the inventory, and the exit state plays before the
            /// posture is popped.
            /// </summary>
            protected override bool Run()
            {
                base.StandardEntry(false);
                //Grab a reference to the Sim's state machine.
                base.mCurrentStateMachine = base.Actor.Posture.CurrentStateMachine;
                base.AnimateSim("PutInInventory");
                Target.UnParent();
                Actor.Inventory.TryToAdd(Target);
                base.AnimateSim("Exit");
                base.Actor.PopPosture();
                base.StandardExit();
                return true;
            }
        }

        /// <summary>
        /// Carries the pet to a free, compatible terrarium on the home lot, places it in the pet
        /// slot, and restarts its enclosure behaviour.
        /// </summary>
        public sealed class PutInTerrarium : Interaction<Sim, MinorPet>
        {
            private sealed class Definition : InteractionDefinition<Sim, MinorPet, PutInTerrarium>
            {
                /// <summary>
                /// Only on the actor's home lot, and only when FindValidTerrarium finds an empty
                /// terrarium that accepts this pet type.
                /// </summary>
                protected override bool Test(Sim a, MinorPet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.LotCurrent != a.LotHome)
                    {
                        return false;
                    }
                    return !(target.FindValidTerrarium(a) == null);
                }

                protected override string GetInteractionName(Sim actor, MinorPet target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Interfaces/ICatPrey/PetPutInInventory:InteractionName", new object[0]);
                }
            }

            public static readonly InteractionDefinition Singleton = new PutInTerrarium.Definition();
            /// <summary>
            /// A caller can preset the destination before Run; when left null, Run searches for one
            /// the same way the Test does.
            /// </summary>
            public IMinorPetTerrarium TargetTerrarium;

            protected override bool Run()
            {
                if (TargetTerrarium == null)
                {
                    TargetTerrarium = Target.FindValidTerrarium(Actor);
                }
                // Fails without animating if no terrarium is found or the actor cannot route to
                // it.
                if (TargetTerrarium == null || !TargetTerrarium.RouteToTerrarium(Actor, true, false, false))
                {
                    return false;
                }
                bool isBird = Target.SpeciesType == PetSpeciesType.Bird;
                // Claims the terrarium for the actor. Cleanup releases the claim whether or not
                // Run finished.
                TargetTerrarium.AddToUseList(Actor);
                base.StandardEntry(false);
                //Grab a reference to the Sim's state machine.
                base.mCurrentStateMachine = base.Actor.Posture.CurrentStateMachine;
                base.SetActor("terrarium", TargetTerrarium);
                // Any overlay animation on the Sim is stopped before the put-in animation uses the
                // carry posture's state machine.
                Actor.OverlayComponent.StopAllOverlays();
                // Birds animate into a cage or tree using the door state. Other pets are faded out
                // while the lid is open and reappear after being slotted inside.
                if (isBird)
                {
                    base.SetParameter("isCage", !(TargetTerrarium is IBirdTree));
                    base.SetParameter("isOpen", TargetTerrarium.DoorIsOpen);
                }
                else
                {
                    TargetTerrarium.SetGeoStateOpen();
                    Target.FadeOut();
                }
                AnimateSim("PutInTerrarium");
                Target.UnParent();
                // The pet is moved from the Sim's hand into the terrarium's containment slot,
                // which makes Parent an IMinorPetTerrarium so InTerrarium and CurrentTerrarium see
                // it.
                Target.ParentToSlot(TargetTerrarium, TargetTerrarium.PetContainmentSlot, 0f, false);
                if (!isBird)
                {
                    Target.FadeIn();
                }
                AnimateSim("Exit");
                TargetTerrarium.SetGeoStateClosed();
                Actor.PopPosture();
                base.StandardExit();
                // Restarts the pet's behaviour: birds resume cage behaviour, and other pets start
                // their behaviour state machine. StartBehaviorSMC does nothing unless the
                // handshake state is Active.
                if (isBird)
                {
                    (Target as IBird).UnsuspendCageBehavior(true);
                }
                else
                {
                    Target.StartBehaviorSMC(false);
                }
                return true;
            }

            protected override bool RunFromInventory()
            {
                return Run();
            }

            /// <summary>
            /// Releases the terrarium claim and closes the door if it was left open. This covers
            /// interactions that stop partway through the animation.
            /// </summary>
            public override void Cleanup()
            {
                if (TargetTerrarium != null)
                {
                    if (TargetTerrarium.ActorsUsingMe.Contains(Actor))
                    {
                        TargetTerrarium.RemoveFromUseList(Actor);
                    }
                    if(TargetTerrarium.DoorIsOpen)
                    {
                        TargetTerrarium.SetGeoStateClosed();
                    }
                }
                base.Cleanup();
            }

            /// <summary>
            /// Accepts any change to the target's inventory, which these interactions cause
            /// themselves when they take the pet out of, or put it into, an inventory.
            /// </summary>
            protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
            {
                return true;
            }
        }

        /// <summary>
        /// Releases a captured pet: the Sim walks to a placement jig, plays the release animation
        /// and the pet is destroyed afterwards. Birds also raise a set-free event.
        /// </summary>
        public sealed class SetFree : Interaction<Sim, MinorPet>
        {
            [Tunable]
            [TunableComment("Reactions a Sim might play when setting their minor pet free.")]
            private static ReactionTypes[] kSetFreeReactions =
            {
                ReactionTypes.Cry,
                ReactionTypes.PumpFist,
                ReactionTypes.Salute,
                ReactionTypes.Wave
            };

            /// <summary>
            /// Matches the static jig factory found by reflection in CreateAndPlaceJig: it takes
            /// the Sim and a flag and returns the placed jig.
            /// </summary>
            public delegate GameObject TerrariumJigDelegate(Sim sim, bool forceFindGoodLocation);

            private sealed class Definition : InteractionDefinition<Sim, MinorPet, SetFree>
            {
                /// <summary>
                /// Blocked when another Sim is holding the pet, when the pet is dead, or when a
                /// large bird is flying. Otherwise it needs a captured, non-escaped pet.
                /// </summary>
                protected override bool Test(Sim a, MinorPet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Parent is Sim && target.Parent != a)
                    {
                        return false;
                    }
                    if (target.IsDead)
                    {
                        return false;
                    }
                    ILargeBird bird = target as ILargeBird;
                    if (bird != null && bird.IsFlying)
                    {
                        return false;
                    }
                    return target.Captured && !target.Escaped;
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (result == InteractionTestResult.Pass && parameters.Actor.TraitManager.HasElement(TraitNames.Neat))
                    {
                        MinorPet pet = parameters.Target as MinorPet;
                        if (pet != null)
                        {
                            IMinorPetTerrarium terrarium = pet.CurrentTerrarium;
                            if (terrarium != null && terrarium.Cleanable.VisuallyDirty)
                            {
                                greyedOutTooltipCallback = new GreyedOutTooltipCallback(CleanableComponent.GreyedOutObjectDirtyText);
                                return InteractionTestResult.Special_Tooltip_Dirty;
                            }
                        }
                    }
                    return result;
                }

                protected override string GetInteractionName(Sim actor, MinorPet target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/MinorPets/SetFree:InteractionName", new object[]
                    {
                        target.GetLocalizedName()
                    });
                }
            }

            public static readonly InteractionDefinition Singleton = new SetFree.Definition();
            private GameObject mJig;
            private bool mDestroyPet;
            private bool mHasBeenPushed;

            /// <summary>
            /// Runs in two passes. If the Sim is not yet carrying, it queues itself and then a
            /// Carry continuation, so Carry runs first and this instance runs again in the carry
            /// posture. mHasBeenPushed stops the loop: if the second pass still finds no carry
            /// posture, the interaction cancels itself.
            /// </summary>
            protected override bool Run()
            {
                if (!(base.Actor.Posture is MinorPetCarryPosture))
                {
                    if (mHasBeenPushed)
                    {
                        Actor.AddExitReason(ExitReason.CanceledByScript);
                        return false;
                    }
                    InteractionInstance interactionFromCarryPosture = Carry.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                    Actor.InteractionQueue.PushAsContinuation(this, false);
                    Actor.InteractionQueue.PushAsContinuation(interactionFromCarryPosture, false);
                    mHasBeenPushed = true;
                    return true;
                }
                base.StandardEntry(false);
                // Without a jig there is no release spot, so the interaction ends in the carry
                // posture without animating.
                this.mJig = this.CreateAndPlaceJig();
                if (this.mJig == null)
                {
                    return false;
                }
                Route route = Actor.CreateRoute();
                bool flag = false;
                // Routes to the jig only if the Sim is not already on it. The jig's own object is
                // ignored so it does not block the route.
                if (this.mJig.Position != Actor.Position)
                {
                    route.AddObjectToIgnoreForRoute(this.mJig.ObjectId);
                    route.PlanToPointFromPoint(Actor.Position, this.mJig.Position);
                    flag = !Actor.DoRoute(route);
                }
                // A failed route or a user cancel puts the pet back into the inventory instead of
                // releasing it.
                if (flag || Actor.HasExitReason(ExitReason.UserCanceled))
                {
                    Actor.InteractionQueue.PushAsContinuation(PutInInventory.Singleton, Target, false);
                    base.StandardExit(false, false);
                    return false;
                }
                mCurrentStateMachine = Actor.Posture.CurrentStateMachine;
                // Two animation events drive the pet: one fades it out over two seconds, the other
                // unparents it and places it at the Sim's position and facing.
                base.AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.EventCallbackFadeOut));
                base.AddOneShotScriptEventHandler(102u, new SacsEventHandler(this.EventCallbackUnparent));
                // Set before the release animation, so Cleanup destroys the pet even if the
                // animation is interrupted after this point.
                this.mDestroyPet = true;
                base.AnimateSim("SetFree");
                base.AnimateSim("Exit");
                base.Actor.PopPosture();
                base.StandardExit();
                // Only small and large birds send the set-free event; other types send nothing
                // here.
                switch (Target.Data.MinorPetType)
                {
                    case MinorPetTypes.SmallBird:
                    case MinorPetTypes.LargeBird:
                        EventTracker.SendEvent(EventTypeId.kSetBirdFree, Actor, Target);
                        break;
                }
                // Ends with one reaction picked at random from kSetFreeReactions.
                Actor.PlayReaction(SetFree.kSetFreeReactions[RandomUtil.GetInt(SetFree.kSetFreeReactions.Length - 1)], ReactionSpeed.NowOrLater);
                return true;
            }

            /// <summary>
            /// Looks up a static method by assembly-qualified type name and method name. It binds
            /// without throwing on a bind failure, so a missing method leaves the delegate null and
            /// this returns null.
            /// </summary>
            private GameObject CreateAndPlaceJig()
            {
                Type type = Type.GetType("Sims3.Gameplay.Objects.Insect.Terrarium,Sims3GameplayObjects");
                string name = "CreateAndPlaceJigForRelease";
                SetFree.TerrariumJigDelegate terrariumJigDelegate = Delegate.CreateDelegate(typeof(SetFree.TerrariumJigDelegate), type, name, false, false) as SetFree.TerrariumJigDelegate;
                if (terrariumJigDelegate != null)
                {
                    mJig = terrariumJigDelegate(Actor, true);
                }
                return mJig;
            }

            private void EventCallbackUnparent(StateMachineClient sender, IEvent evt)
            {
                Target.UnParent();
                Target.SetPosition(Actor.Position);
                Target.SetForward(Actor.ForwardVector);
            }

            private void EventCallbackFadeOut(StateMachineClient sender, IEvent evt)
            {
                Target.FadeOut(false, false, 2f);
            }

            protected override bool RunFromInventory()
            {
                return Run();
            }

            protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
            {
                return true;
            }

            /// <summary>
            /// Always removes the jig. The pet is destroyed only when the release animation was
            /// reached.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mJig != null)
                {
                    this.mJig.Destroy();
                    this.mJig = null;
                }
                if (this.mDestroyPet)
                {
                    DestroyObject(Target);
                }
                base.Cleanup();
            }
        }

        /// <summary>
        /// Sim plays with a carried pet for a random number of minutes. A hungry or tired pet may
        /// bite. Large birds gain relationship each loop step. Autonomous runs put the pet away
        /// afterwards.
        /// </summary>
        public sealed class PlayWith : Interaction<Sim, MinorPet>
        {
            private sealed class Definition : InteractionDefinition<Sim, MinorPet, PlayWith>
            {
                protected override bool Test(Sim a, MinorPet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.Parent is Sim && target.Parent != a)
                    {
                        return false;
                    }
                    // Pets sitting in a terrarium can only be played with on the actor's home lot.
                    if (target.InTerrarium && target.LotCurrent != a.LotHome)
                    {
                        return false;
                    }

                    if (target.IsDead)
                    {
                        return false;
                    }
                    ILargeBird bird = target as ILargeBird;
                    if (bird != null && bird.IsFlying)
                    {
                        return false;
                    }
                    return target.Captured && !target.Escaped && !target.IsDead;
                }

                public override Sims3.Gameplay.Interactions.InteractionTestResult Test(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (result == InteractionTestResult.Pass && parameters.Actor.TraitManager.HasElement(TraitNames.Neat))
                    {
                        MinorPet pet = parameters.Target as MinorPet;
                        if (pet != null)
                        {
                            IMinorPetTerrarium terrarium = pet.CurrentTerrarium;
                            if (terrarium != null && terrarium.Cleanable.VisuallyDirty)
                            {
                                greyedOutTooltipCallback = new GreyedOutTooltipCallback(CleanableComponent.GreyedOutObjectDirtyText);
                                return InteractionTestResult.Special_Tooltip_Dirty;
                            }
                        }
                    }
                    return result;
                }

                protected override string GetInteractionName(Sim actor, MinorPet target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/MinorPetTerrarium/PlayWith:InteractionName", new object[]
                    {
                        target.GetLocalizedName()
                    });
                }
            }

            public static readonly InteractionDefinition Singleton = new PlayWith.Definition();
            /// <summary>
            /// With the defaults, a pet at or below 25 hunger or energy bites with a 25% chance on
            /// each loop step, ending the play early.
            /// </summary>
            [Tunable]
            [TunableComment("Range: 0 - 100.  If the pet's hunger or energy drops below this value, they may bite the Sim.")]
            public static int kBiteLowMotiveThreshold = 25;
            [Tunable]
            [TunableComment("Range: 0 - 1. The percent chance the Sim will get bit if the pet's hunger or energy are below kBiteLowMotiveThreshold's value.")]
            public static float kBiteChance = 0.25f;
            [Tunable]
            [TunableComment("The Sim will play with the pet a random number of minutes between these two values.  Fun exit conditions may cause the interaction to end earlier.")]
            public static int[] kPlayWithDurationRange =
            {
                10,
                20
            };
            [Tunable]
            [TunableComment("The amount of LTR gained with a large bird per cycle of the Play With animation. 0.0+")]
            public static float kLtrGainedForPlayWithLargeBird = 0.25f;
            /// <summary>
            /// Set by LoopDel when a bite roll succeeds; it picks the bitten exit animation and the
            /// Bitten buff.
            /// </summary>
            private bool mBitten;
            /// <summary>
            /// Play length in minutes, compared against the loop lifetime.
            /// </summary>
            private int mDuration;
            private bool mHasBeenPushed;
            private ILargeBird mBird;
            /// <summary>
            /// Set by RunFromInventory so an autonomous run knows to return the pet to the
            /// inventory rather than a terrarium.
            /// </summary>
            private bool mFromInventory;

            /// <summary>
            /// Uses the same two-pass pattern as SetFree: queue self and Carry if not yet carrying,
            /// cancel if the second pass still is not.
            /// </summary>
            protected override bool Run()
            {
                if (!(base.Actor.Posture is MinorPetCarryPosture))
                {
                    if (mHasBeenPushed)
                    {
                        Actor.AddExitReason(ExitReason.CanceledByScript);
                        return false;
                    }
                    InteractionInstance interactionFromCarryPosture = Carry.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                    Actor.InteractionQueue.PushAsContinuation(this, false);
                    Actor.InteractionQueue.PushAsContinuation(interactionFromCarryPosture, false);
                    mHasBeenPushed = true;
                    return true;
                }
                this.mBird = Target as ILargeBird;
                base.StandardEntry(false);
                base.mCurrentStateMachine = base.Actor.Posture.CurrentStateMachine;
                // Default range gives between 10 and 20 minutes of play.
                this.mDuration = RandomUtil.GetInt(PlayWith.kPlayWithDurationRange[0], PlayWith.kPlayWithDurationRange[1]);
                base.BeginCommodityUpdates();
                base.Actor.LookAtManager.DisableLookAts();
                base.AnimateSim("PlayWith");
                EventTracker.SendEvent(new MinorPetEvent(EventTypeId.kPlayWithMinorPet, Actor, Target, Target.Data.MinorPetType));
                // DoLoop runs LoopDel on the carry posture's state machine until an exit reason is
                // set; the result feeds commodity success and the return value.
                bool flag = base.DoLoop(ExitReason.Default, new Interaction<Sim, MinorPet>.InsideLoopFunction(LoopDel), this.mCurrentStateMachine);
                base.EndCommodityUpdates(flag);
                // The bitten parameter selects the exit variant back into the Carry state; the
                // buff is applied after the animation.
                base.SetParameter("bitten", this.mBitten);
                base.AnimateSim("Carry");
                if (this.mBitten)
                {
                    base.Actor.BuffManager.AddElement(BuffNames.Bitten, Origin.FromUncapturedMinorPet);
                }
                base.Actor.LookAtManager.EnableLookAts();
                // Autonomous runs clean up after themselves. A pet that came from inventory is put
                // back and the posture popped. Otherwise PutInTerrarium is queued with
                // PutInInventory supplied as a callback. User-directed runs leave the Sim carrying
                // the pet.
                if (base.Autonomous)
                {
                    if (this.mFromInventory)
                    {
                        base.AnimateSim("PutInInventory");
                        Target.UnParent();
                        Actor.Inventory.TryToAdd(Target);
                        base.AnimateSim("Exit");
                        base.Actor.PopPosture();
                        base.StandardExit();
                    }
                    else
                    {
                        InteractionInstance interaction = PutInTerrarium.Singleton.CreateInstanceWithCallbacks(Target, base.Actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer, null, null, new Callback(this.PutInInventory));
                        base.Actor.InteractionQueue.PushAsContinuation(interaction, false);
                        base.StandardExit(false, false);
                    }
                }
                else
                {
                    base.StandardExit(false, false);
                }
                return flag;
            }

            protected override bool RunFromInventory()
            {
                this.mFromInventory = true;
                return this.Run();
            }

            protected override bool TargetInventoryChangeIsValid(Inventory newInventory)
            {
                return true;
            }

            /// <summary>
            /// Each step ends the loop once mDuration minutes have passed. Otherwise a pet at or
            /// below kBiteLowMotiveThreshold on energy or hunger rolls kBiteChance to bite. For
            /// example, energy 20 with threshold 25 gives a 25% roll each step.
            /// </summary>
            private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime >= this.mDuration)
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                    return;
                }
                if (Target.Energy <= PlayWith.kBiteLowMotiveThreshold || Target.Hunger <= PlayWith.kBiteLowMotiveThreshold)
                {
                    if (RandomUtil.RandomChance01(PlayWith.kBiteChance))
                    {
                        this.mBitten = true;
                        base.Actor.AddExitReason(ExitReason.Finished);
                    }
                }
                // Large birds gain kLtrGainedForPlayWithLargeBird relationship per step, including
                // the step where a bite ends the loop.
                if (mBird != null)
                {
                    Actor.SimDescription.BoostGameObjectRelationship(mBird, kLtrGainedForPlayWithLargeBird);
                }
            }

            /// <summary>
            /// Callback that puts the pet into the Sim's inventory from the carry posture and then
            /// pops the posture.
            /// </summary>
            private void PutInInventory(Sim sim, float x)
            {
                Target.PutPetInInventory(base.Actor, base.Actor.Posture.CurrentStateMachine);
                base.Actor.PopPosture();
            }
        }

        /// <summary>
        /// Debug terrain action that creates one menu entry per known species and spawns that
        /// species at the clicked point.
        /// </summary>
        public class Debug_CreateMinorPet : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            public static readonly InteractionDefinition Singleton = new Debug_CreateMinorPet.Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, Debug_CreateMinorPet>
            {
                private string[] mMenuPath;
                private string mName;
                public MinorPetSpecies mSpawnType;

                /// <summary>
                /// The parameterless definition backs Singleton. It has no path, name or species of
                /// its own and acts only as the source for AddInteractions.
                /// </summary>
                public Definition()
                { }

                private Definition(MinorPetSpecies spawnType, string[] path, string name)
                {
                    mMenuPath = path;
                    mName = name;
                    mSpawnType = spawnType;
                }

                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
                {
                    return mName;
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Builds one definition per sData species. Each is filed under Create, then the
                /// minor-pet category, then its localized pet type, and labelled with the species'
                /// localized name.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
                {

                    string category = Localization.LocalizeString("Gameplay/Objects/MinorPets:MinorPet", new object[0]);
                    foreach (MinorPetSpecies species in MinorPet.sData.Keys)
                    {
                        MinorPetData data = MinorPet.sData[species];
                        string subCategory = MinorPet.GetLocalizedPetType(data.MinorPetType);
                        string[] path = new string[]
                        {
                        Terrain.kCreateName,
                        category + Localization.Ellipsis,
                        subCategory + Localization.Ellipsis,
                        };
                        string name = Localization.LocalizeString(data.Name, new object[0]);

                        Definition creationDef = new Definition(species, path, name);
                        results.Add(new InteractionObjectPair(creationDef, target));
                    }
                }

                public override string[] GetPath(bool isFemale)
                {
                    return this.mMenuPath;
                }
            }

            /// <summary>
            /// Spawns an uncaptured pet with its behaviour started, places it at the terrain hit
            /// point and adds it to the world; Make creates it outside the world.
            /// </summary>
            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                IGameObject pet = MinorPet.Make(definition.mSpawnType, false, true);
                pet.SetPosition(Hit.mPoint);
                pet.AddToWorld();
                return true;
            }
        }

        /// <summary>
        /// Debug shortcut that captures without routing or animation: behaviour stops, the pet is
        /// marked captured and added to the actor's inventory.
        /// </summary>
        private sealed class DebugForceCapture : ImmediateInteraction<Sim, MinorPet>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, MinorPet, MinorPet.DebugForceCapture>
            {
                protected override string GetInteractionName(Sim a, MinorPet target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeGenderString("Gameplay/Objects/MinorPets:ForceCapture", new object[]
                    {
                        a,
                        a
                    });
                }

                protected override bool Test(Sim a, MinorPet target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.Captured;
                }
            }

            public static readonly InteractionDefinition Singleton = new DebugForceCapture.Definition();

            /// <summary>
            /// Captured is set even if TryToAdd then refuses the pet.
            /// </summary>
            protected override bool Run()
            {
                Target.StopBehaviorSMC();
                Target.Captured = true;
                Actor.Inventory.TryToAdd(Target);
                return true;
            }
        }

        /// <summary>
        /// Handshake between the Simulate loop and interactions. In Active, Simulate runs
        /// behaviour. Carry sets StopRequested, and Simulate answers by stopping the state machine
        /// and setting Stopped. In Stopped, Simulate only sleeps until something sets Active again.
        /// </summary>
        private enum BehaviorSMCStates
        {
            Active,
            StopRequested,
            Stopped
        }

        /// <summary>
        /// Behaviour state inside a terrarium. Transition marks a state-machine request in flight,
        /// and new decisions are made only from Idle.
        /// </summary>
        private enum PetStates
        {
            Idle,
            Transition,
            Moving,
            Sleeping
        }

        /// <summary>
        /// Per-subclass tuning returned by MinorPetTuning. Every two-element array is a [minimum,
        /// maximum] range fed to RandomUtil.
        /// </summary>
        public class Tuning
        {
            [TunableComment("The distance range used when routing to the pet to capture it.")]
            public float[] CaptureRouteRange = new float[]
            {
                0.5f,
                1f
            };
            [TunableComment("How many Sim minutes between alarm callbacks.  This should be kept relatively low so the animation states can be checked frequently.")]
            public int BehaviorAlarmCallbackFrequency = 5;
            [TunableComment("The hunger a pet will lose with each alarm callback.  Hunger's range is 0 - 100.")]
            public float[] BehaviorAlarmCallbackHungerRange = new float[]
            {
                0.5f,
                2f
            };
            [TunableComment("The energy a pet will lose with each alarm callback.  Energy's range is 0 - 100.")]
            public float[] BehaviorAlarmCallbackEnergyLossRange = new float[]
            {
                2.5f,
                5f
            };
            [TunableComment("The energy a pet will gain while sleeping with each alarm callback.")]
            public float[] BehaviorAlarmCallbackEnergyGainRange = new float[]
            {
                5f,
                10f
            };
            [TunableComment("If the pet is idle, the chance per alarm callback will enter the 'approach glass' state.  This is a relatively short animation that has the pet approach and return to the idle position.  This should be higher for pets that should appear more active.")]
            public float BehaviorAlarmCallbackChanceToApproachGlass = 0.65f;
            [TunableComment("If the pet is idle, the chance per alarm callback will enter the 'move around' state.  This should be higher for pets that should appear more active.")]
            public float BehaviorAlarmCallbackChanceToMoveAround = 0.25f;
            [TunableComment("If the pet is moving around, the chance per alarm callback they will return to idling.  If BehaviorAlarmCallbackMoveAroundTimeLimit has been met, they will ignore this chance.")]
            public float BehaviorAlarmCallbackChanceToReturnToIdle = 0.25f;
            [TunableComment("The max amount of time the pet can be in the 'move around' state.  This should be >= BehaviorAlarmCallbackFrequency and will also be ignored if pet becomes hungry or sleep.")]
            public int BehaviorAlarmCallbackMoveAroundTimeLimit = 10;
            [TunableComment("If the pet has remained in a Sim's inventory for this many minutes, there is a chance the pet will 'run away' with each alarm callback.")]
            public int InInventoryRunawayTime = 120;
            /// <summary>
            /// Used with RandomChance as a whole-number percentage, unlike the 0–1 chances above
            /// that use RandomChance01.
            /// </summary>
            [TunableComment("The percent chance the pet will run away.")]
            public int InInventoryRunawayChance = 50;
            [TunableComment("The base lifetime for the pet type.  Aside from starvation, the pet be guaranteed to live a random number of days within this range.")]
            public int[] BaseLifetimeRange =
            {
                2,
                10
            };
            [TunableComment("After the pet's base lifetime has passed, the pet will live a random number of days within this range.  If the pet is carried or played with, this range will reset allowing the pet to live eternally.")]
            public int[] ExtendedLifetimeRange =
            {
                1,
                3
            };
            [TunableComment("If sim has the animal expert trait, add life span to caged animal")]
            public int[] AnimalExpertLifetimeRange =
            {
                1,
                3
            };
            [TunableComment("The number of days the pet can live without food.")]
            public int StarvationThreshold = 2;
            [TunableComment("The extra number of days the pet can live without food, if sim has the animal expert trait")]
            public int StarvationExtraDayForAnimalExpert = 2;
            [TunableComment("Minimum number of minutes a pet will stay in the same position before attempting to move.")]
            public int EscapeTimeBeforeMovement = 10;
            [TunableComment("The chance a pet will move to a different room.")]
            public float EscapeChangeRoomChance = 0.5f;
            [TunableComment("Number of hours a pet can be escaped before we destroy them.  A value of -1 will let them wander about forever.")]
            public int EscapeTimeBeforeDestruction = -1;
        }

        [Tunable]
        [TunableComment("Range 0.0 - 1.0.  The chance a foreign insect spawner will attempt to spawn a minor pet instead of the normally spawned objects.")]
        public static float kChanceForeignInsectSpawnerSpawnsPet = 0.5f;
        [Tunable]
        [TunableComment("Range 0.0 - 1.0.  The chance a foreign rock/gem/metal spawner will attempt to spawn a minor pet instead of the normally spawned objects.")]
        public static float kChanceForeignRGMSpawnerSpawnsPet = 0.5f;
        [Tunable]
        [TunableComment("Range 0.0 - 1.0.  The chance a foreign seed spawner will attempt to spawn a minor pet instead of the normally spawned objects.")]
        public static float kChanceForeignSeedSpawnerSpawnsPet = 0.5f;
        [Tunable]
        [TunableComment("Once a pet is dead, this is the number of Sim hours it will be kept around before being destroyed.  Once destroyed, the 'Mourn' interaction will no longer be available.")]
        public static int kNumHoursAllowedDead = 48;
        [Tunable]
        [TunableComment("Number of wild pets at which we will cap the production from spawners in shipped EP5 world. 4 values. { Low, Mid, Max, Uber }.")]
        public static int[] kMinorPetsAllowedInWildEP5World = { 10, 25, 35, 40 };
        [Tunable]
        [TunableComment("Number of wild pets at which we will cap the production from spawners in non EP5 world. 4 values. { Low, Mid, Max, Uber }.")]
        public static int[] kMinorPetsAllowedInWildNonEP5Worlds = { 10, 15, 15, 20 };

        /// <summary>
        /// Property keys under which ExportContent writes, and ImportContent reads, each persisted
        /// field.
        /// </summary>
        private const uint kSpecies = 205952217u;
        private const uint kCaptured = 205952227u;
        private const uint kBaseLifespan = 205952235u;
        private const uint kExtendedLifespan = 205952239u;
        private const uint kAnimalExpertLifeSpan = 205952243u;
        private const uint kDaysHungry = 205952246u;
        private const string kWorldBuilderDataName = "MinorPet";
        /// <summary>
        /// Species table filled elsewhere. Every lookup here goes through it, and a species missing
        /// from it makes Data null.
        /// </summary>
        public static Dictionary<MinorPetSpecies, MinorPetData> sData = new Dictionary<MinorPetSpecies, MinorPetData>();
        /// <summary>
        /// Pairs of numeric key text followed by its named key, handed to
        /// WorldBuilderData.SetKeyRemap before the world-builder fields are read.
        /// </summary>
        private static readonly string[] kWorldBuilderDataKeyRemap =
        {
            205952227u.ToString(),
            "Captured",
            205952217u.ToString(),
            "Species",
            205952235u.ToString(),
            "BaseLifespan"
        };
        /// <summary>
        /// Background behaviour state machine. It is null whenever stopped, which StartBehaviorSMC
        /// relies on to decide whether to acquire a new one.
        /// </summary>
        public StateMachineClient BehaviorSMC;
        /// <summary>
        /// Last terrarium the pet lived in. BehaviorInTerrarium refreshes it each active tick;
        /// FindValidTerrarium and StopBehaviorSMC read it after the pet has left.
        /// </summary>
        public IMinorPetTerrarium MyTerrarium;
        private bool mCaptured;
        private MinorPetSpecies mSpecies;
        private bool mIsSleeping;
        /// <summary>
        /// The three lifespan counters are whole days, each reduced by at most one per DeathUpdate
        /// through UpdateLifespan.
        /// </summary>
        private int mBaseLifespan;
        private int mExtendedLifespan;
        private int mDaysHungry;
        /// <summary>
        /// Start of the current inventory stay. BehaviorInInventory measures the runaway time from
        /// it.
        /// </summary>
        public DateAndTime TimeAddedToInventory = DateAndTime.Invalid;
        /// <summary>
        /// Invalid means alive; IsDead and DeathUpdate test for that value.
        /// </summary>
        protected DateAndTime mTimeOfDeath = DateAndTime.Invalid;
        private MinorPet.PetStates mCurrentState;
        /// <summary>
        /// Set while a terrarium decision is in progress so a later tick does not start another.
        /// The reset paths clear it.
        /// </summary>
        private bool mBehaviorCallbackInProgress;
        private MinorPet.BehaviorSMCStates mBehaviorSMCState;
        /// <summary>
        /// Energy and hunger share a 0–100 scale and start at a random integer value; in the code
        /// shown, low values mean tired or hungry.
        /// </summary>
        private float mEnergy = RandomUtil.GetInt(100);
        private float mHunger = RandomUtil.GetInt(100);

        // once we get the animal expert's life span, we mark it to avoid repetitive checking
        // the default value is reversed for this purpose and cannot be used in-game
        private int mAnimalExpertLifeSpan = int.MinValue;

        /// <summary>
        /// Start of the current MoveAround, used for BehaviorAlarmCallbackMoveAroundTimeLimit.
        /// </summary>
        private DateAndTime mTimeMovingAround = DateAndTime.Invalid;
        /// <summary>
        /// mTimeEscaped and mLastEscapeMovement are set together when a pet runs away from an
        /// inventory and drive BehaviorEscaped's timers.
        /// </summary>
        private DateAndTime mTimeEscaped = DateAndTime.Invalid;
        private DateAndTime mLastEscapeMovement = DateAndTime.Invalid;

        public abstract MinorPet.Tuning MinorPetTuning
        {
            get;
        }

        public abstract PetSpeciesType SpeciesType
        {
            get;
        }

        public MinorPetSpecies Species
        {
            get
            {
                return this.mSpecies;
            }
        }

        /// <summary>
        /// Looks the species up on each call and returns null for an unknown species; many members
        /// use it without a null check.
        /// </summary>
        public MinorPetData Data
        {
            get
            {
                MinorPetData result = null;
                MinorPet.sData.TryGetValue(this.mSpecies, out result);
                return result;
            }
        }

        /// <summary>
        /// A pet counts as captured if this class marked it or a cat's hunting component has caught
        /// it. Setting it also updates the component so the two agree.
        /// </summary>
        public bool Captured
        {
            get
            {
                return this.mCaptured || (CatHuntingComponent != null && CatHuntingComponent.HasBeenCaught);
            }
            set
            {
                this.mCaptured = value;
                if (CatHuntingComponent != null)
                {
                    CatHuntingComponent.HasBeenCaught = this.mCaptured;
                }
            }
        }

        /// <summary>
        /// Captured but held nowhere: not in an inventory, not in a terrarium, not parented. A
        /// captured lizard set loose on the floor qualifies; small and large birds never do.
        /// </summary>
        public bool Escaped
        {
            get
            {
                return Captured && !InInventory && !InTerrarium && Parent == null && this.Data.MinorPetType != MinorPetTypes.SmallBird && this.Data.MinorPetType != MinorPetTypes.LargeBird;
            }
        }

        public string LocalizedSpeciesName
        {
            get
            {
                return Localization.LocalizeString(this.Data.Name, new object[0]);
            }
        }

        public abstract string BehaviorStateMachineName
        {
            get;
        }

        public float Energy
        {
            get
            {
                return this.mEnergy;
            }
        }

        public float Hunger
        {
            get
            {
                return this.mHunger;
            }
        }

        /// <summary>
        /// Follows the current parent, so it becomes null the moment the pet leaves its terrarium,
        /// unlike MyTerrarium.
        /// </summary>
        public IMinorPetTerrarium CurrentTerrarium
        {
            get
            {
                return Parent as IMinorPetTerrarium;
            }
        }

        public bool InTerrarium
        {
            get
            {
                return Parent is IMinorPetTerrarium;
            }
        }

        public bool IsDead
        {
            get
            {
                return mTimeOfDeath != DateAndTime.Invalid;
            }
        }

        public bool IsSleeping
        {
            get
            {
                return this.mIsSleeping;
            }
        }

        public virtual string StateMachineActorName
        {
            get
            {
                return "pet";
            }
        }

        public virtual string CarryStateMachineName
        {
            get
            {
                return "MinorPetCarry";
            }
        }

        public virtual Slot PetCarrySlot
        {
            get
            {
                return Sim.ContainmentSlots.RightHand;
            }
        }

        public virtual string BehaviorStateMachineTerrariumActor
        {
            get
            {
                return string.Empty;
            }
        }

        public bool IsIdle
        {
            get
            {
                return this.mCurrentState == PetStates.Idle;
            }
        }

        public bool IsUnconscious
        {
            get
            {
                return CatHuntingComponent != null && CatHuntingComponent.IsUnconscious;
            }
        }

        /// <summary>
        /// Reads the init parameters that Make passes when creating the object. Without them, or
        /// for a species missing from sData, the base lifespan stays 0.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            MinorPetData.MinorPetInitParameters minorPetInitParameters = Simulator.GetObjectInitParameters(ObjectId) as MinorPetData.MinorPetInitParameters;
            if (minorPetInitParameters == null)
            {
                return;
            }
            this.mSpecies = minorPetInitParameters.Species;
            if (!sData.ContainsKey(this.mSpecies))
            {
                return;
            }
            this.mBaseLifespan = RandomUtil.GetInt(MinorPetTuning.BaseLifetimeRange[0], (MinorPetTuning.BaseLifetimeRange[1]));
        }

        /// <summary>
        /// Objects whose species is not in sData are queued for removal after the world loads
        /// instead of being left with null Data.
        /// </summary>
        public override void OnLoad()
        {
            // check if a minor pet contains a valid species; if not, just delete it
            if (!sData.ContainsKey(this.mSpecies))
            {
                RegisterForDeletePostWorldLoad(this);
            }
        }

        /// <summary>
        /// Adds a name component and an item component that accepts Sims and terrariums as holders.
        /// CanAddToInventory then filters further. The cat hunting component is added only when the
        /// species has prey data, which affects Captured and IsUnconscious. SetFree and PlayWith
        /// are offered both in the world and from inventory.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<MinorPetNameComponent>(new object[0]);
            AddComponent<MinorPetItemComponent>(new List<Type>(new Type[]
            {
                typeof(Sim),
                typeof(IMinorPetTerrarium)
            }));
            this.ItemComp.CanAddToInventoryDelegate = new ItemComponent.CanAddToInventoryCallback(this.CanAddToInventory);
            if (this.Data != null && this.Data.PreyData != null)
            {
                AddComponent<CatHuntingComponent>(this.Data.PreyData);
            }
            AddInteraction(Capture.Singleton);
            AddInteraction(Watch.Singleton);
            AddInteraction(SetFree.Singleton);
            AddInteraction(PlayWith.Singleton);
            AddInventoryInteraction(Carry.Singleton);
            AddInventoryInteraction(PutInTerrarium.Singleton);
            AddInventoryInteraction(SetFree.Singleton);
            AddInventoryInteraction(PlayWith.Singleton);
            Sims3.SimIFace.Objects.EnableDropShadow(ObjectId, false);
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DebugForceCapture.Singleton);
        }

        /// <summary>
        /// Dead pets and pets of unknown species are worth nothing; otherwise the value comes from
        /// species data.
        /// </summary>
        public override int Cost
        {
            get
            {
                if (Data == null || IsDead)
                {
                    return 0;
                }
                return Data.Value;
            }
        }

        /// <summary>
        /// Pets in a shared family inventory get a fixed tooltip. Captured pets get the full pet
        /// tooltip, and wild ones show only their species text.
        /// </summary>
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            if (InInventory && ItemComp.InventoryParent.Owner is SharedFamilyInventory)
            {
                return new SimpleTextTooltip(Localization.LocalizeString("Gameplay/Abstracts/MinorPet/Tooltip:FamilyInventoryTooltip", new object[0]));
            }
            if (Captured)
            {
                return new MinorPetTooltip(GetThumbnailKey(), this);
            }
            return new SimpleTextTooltip(GetLocalizedSpecies(true));
        }

        public override float GetEnvironmentScore(Sim mSim)
        {
            if (Data != null)
            {
                return Data.EnvironmentScore;
            }
            return 0f;
        }

        public override bool CanBeLookedAt
        {
            get
            {
                return true;
            }
        }

        public override int GetLookAtInterestingness(Sim watcher)
        {
            if (Data == null)
            {
                return 0;
            }
            return Data.LookAtInterest;
        }

        /// <summary>
        /// Pets can be picked up by hand in inventory, or in build/buy-like modes when dead or in a
        /// terrarium. Otherwise only while unconscious from a cat hunt.
        /// </summary>
        public override bool HandToolAllowUserPickup()
        {
            if (InInventory)
            {
                return true;
            }
            if (GameStates.IsBuildBuyLikeState && (IsDead || InTerrarium))
            {
                return true;
            }
            CatHuntingComponent catHuntingComponent = CatHuntingComponent;
            return catHuntingComponent != null && catHuntingComponent.IsUnconscious;
        }

        public override void AppreciateDepreciateDailyUpdate()
        {
        }

        /// <summary>
        /// Escaped pets are left behind when the household packs to move.
        /// </summary>
        public override bool PackForMovingOverride()
        {
            return !Escaped;
        }

        /// <summary>
        /// A pet disposed of while in a terrarium switches off that terrarium's mourning
        /// broadcaster first.
        /// </summary>
        public override void Dispose()
        {
            if (CurrentTerrarium != null)
            {
                CurrentTerrarium.TurnOffMournBroadcaster();
            }
            base.Dispose();
        }

        /// <summary>
        /// A captured, conscious pet can be dropped only onto something that parents it, such as a
        /// terrarium slot; other pets use the base rule.
        /// </summary>
        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            if (Captured && !IsUnconscious)
            {
                return Parent != null;
            }
            return base.HandToolAllowPlacement(ref errorStr);
        }

        public override bool StacksWith(IGameObject other)
        {
            return false;
        }

        /// <summary>
        /// Stops the behaviour state machine before the base reset; the reset also ends the
        /// Simulate loop through ResetException.
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            this.StopBehaviorSMC();
            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Runs Simulate as its own script thread, which is what lets it loop forever with
        /// sim-minute sleeps.
        /// </summary>
        public override ScriptExecuteType GetScriptExecuteType()
        {
            return ScriptExecuteType.Threaded;
        }

        /// <summary>
        /// Wakes every BehaviorAlarmCallbackFrequency minutes. While Active it runs DeathUpdate
        /// once 24 sim hours have passed since the last check, with the first check a full day
        /// after start, then runs behaviour. A StopRequested is answered on this thread; in Stopped
        /// it only sleeps. A reset ends the loop quietly.
        /// </summary>
        public override void Simulate()
        {
            try
            {
                DateAndTime lastDeathCheckTime = SimClock.CurrentTime();
                while (true)
                {
                    switch (mBehaviorSMCState)
                    {
                        case BehaviorSMCStates.Active:
                            if (SimClock.ElapsedTime(TimeUnit.Hours, lastDeathCheckTime) >= 24f)
                            {
                                DeathUpdate();
                                lastDeathCheckTime = SimClock.CurrentTime();
                            }
                            SimulateBehavior();
                            break;
                        case BehaviorSMCStates.StopRequested:
                            StopBehaviorSMC();
                            mBehaviorSMCState = BehaviorSMCStates.Stopped;
                            break;
                    }
                    SimClockUtils.SleepForNSimMinutes((float)MinorPetTuning.BehaviorAlarmCallbackFrequency);
                }
            }
            catch (ResetException)
            {
            }
        }

        /// <summary>
        /// Dead pets refuse export. Live ones append species, capture flag and all lifespan and
        /// hunger counters after the base content.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            if (IsDead)
            {
                return false;
            }
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            writer.WriteUint64(kSpecies, (ulong)mSpecies);
            writer.WriteBool(kCaptured, Captured);
            writer.WriteInt32(kBaseLifespan, mBaseLifespan);
            writer.WriteInt32(kExtendedLifespan, mExtendedLifespan);
            writer.WriteInt32(kAnimalExpertLifeSpan, mAnimalExpertLifeSpan);
            writer.WriteInt32(kDaysHungry, mDaysHungry);
            return result;
        }

        /// <summary>
        /// Rejects data whose species is zero, not a defined MinorPetSpecies, or missing from
        /// sData. Missing fields default to base lifespan 1, extended 0, animal expert not yet set
        /// (int.MinValue) and 0 hungry days. Any pending behaviour decision is cleared.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);
            ulong num;
            reader.ReadUint64(kSpecies, out num, 0uL);
            if (num == 0uL || !Enum.IsDefined(typeof(MinorPetSpecies), num))
            {
                return false;
            }
            mSpecies = (MinorPetSpecies)num;
            if (Data == null)
            {
                return false;
            }
            bool value;
            reader.ReadBool(kCaptured, out value, false);
            Captured = value;
            reader.ReadInt32(kBaseLifespan, out mBaseLifespan, 1);
            reader.ReadInt32(kExtendedLifespan, out mExtendedLifespan, 0);
            reader.ReadInt32(kAnimalExpertLifeSpan, out mAnimalExpertLifeSpan, int.MinValue);
            reader.ReadInt32(kDaysHungry, out mDaysHungry, 0);
            this.mBehaviorCallbackInProgress = false;
            return result;
        }

        /// <summary>
        /// Only capture state, species and base lifespan are kept in world-builder data; other
        /// counters start fresh.
        /// </summary>
        public void SaveWorldBuilderData()
        {
            ObjectGuid objectId = ObjectId;
            WorldBuilderData.Set<bool>(kWorldBuilderDataName, objectId, "Captured", mCaptured, false);
            WorldBuilderData.Set<MinorPetSpecies>(kWorldBuilderDataName, objectId, "Species", mSpecies, MinorPetSpecies.Undefined);
            WorldBuilderData.Set<int>(kWorldBuilderDataName, objectId, "BaseLifespan", mBaseLifespan, 0);
        }

        /// <summary>
        /// The key remap is installed before reading, so data stored under the numeric keys is
        /// found by the named keys.
        /// </summary>
        public void LoadWorldBuilderData()
        {
            ObjectGuid objectId = ObjectId;
            WorldBuilderData.SetKeyRemap(kWorldBuilderDataKeyRemap);
            WorldBuilderData.Get<bool>(kWorldBuilderDataName, objectId, "Captured", ref mCaptured);
            WorldBuilderData.Get<MinorPetSpecies>(kWorldBuilderDataName, objectId, "Species", ref mSpecies);
            WorldBuilderData.Get<int>(kWorldBuilderDataName, objectId, "BaseLifespan", ref mBaseLifespan);
        }

        public string CarryModelName
        {
            get
            {
                return "prey";
            }
        }

        public float CarryRouteToObjectRadius
        {
            get
            {
                return 0.7f;
            }
        }

        /// <summary>
        /// Helper for subclasses to pick a model by cat-hunting state. Carried pets stop behaviour
        /// and use the carry model. Inventory pets use the species model, except in a pet Sim's
        /// inventory, where they use the world model. Pets in the world use the world model.
        /// </summary>
        protected void UpdateVisualState(CatHuntingComponent.CatHuntingModelState currentState, string worldModelName, string petCarryModelName)
        {
            switch (currentState)
            {
                case CatHuntingComponent.CatHuntingModelState.Carried:
                    this.StopBehaviorSMC();
                    this.SetModel(petCarryModelName, ProductVersion.EP5);
                    return;
                case CatHuntingComponent.CatHuntingModelState.InInventory:
                    if (ItemComp.InventoryParent == null)
                    {
                        SetModel(Data.ModelName, ProductVersion.EP5);
                        return;
                    }
                    Sim sim = ItemComp.InventoryParent.Owner as Sim;
                    if (sim != null && sim.IsPet)
                    {
                        SetModel(worldModelName, ProductVersion.EP5);
                        return;
                    }
                    SetModel(Data.ModelName, ProductVersion.EP5);
                    return;
                case CatHuntingComponent.CatHuntingModelState.InWorld:
                    SetModel(worldModelName, ProductVersion.EP5);
                    return;
                default:
                    return;
            }
        }

        public abstract void UpdateVisualState(CatHuntingComponent.CatHuntingModelState currentState);

        /// <summary>
        /// The key ends in the enum name, so MinorPetTypes.Snake looks up "...MinorPets:Snake".
        /// </summary>
        public static string GetLocalizedPetType(MinorPetTypes petType)
        {
            return Localization.LocalizeString("Gameplay/Objects/MinorPets:" + petType, new object[0]);
        }

        public static string GetLocalizedPetRarity(MinorPetRarity petRarity)
        {
            return Localization.LocalizeString("Gameplay/Objects/MinorPets/Rarity:" + petRarity, new object[0]);
        }

        /// <summary>
        /// Creates the pet outside the world with a random material from the species data, and
        /// optionally marks it captured and starts its behaviour. The caller must position it and
        /// add it to the world. Unknown species return null.
        /// </summary>
        public static IGameObject Make(MinorPetSpecies species, bool setCaptured, bool startBehavior)
        {
            MinorPetData data;
            if (!MinorPet.sData.TryGetValue(species, out data))
            {
                return null;
            }
            MinorPetData.MinorPetInitParameters initParameters = new MinorPetData.MinorPetInitParameters(species);
            MinorPet minorPet = GlobalFunctions.CreateObjectOutOfWorld(data.MedatorName, data.CodeVersion, null, initParameters) as MinorPet;
            if (data.MaterialStates != null)
            {
                // Material index is drawn from 0 to Length - 1.
                minorPet.SetMaterial(data.MaterialStates[RandomUtil.GetInt(0, data.MaterialStates.Length - 1)]);
            }
            if (setCaptured)
            {
                minorPet.Captured = true;
            }
            if (startBehavior)
            {
                minorPet.StartBehaviorSMC(false);
            }
            return minorPet;
        }

        /// <summary>
        /// Refuses when the EP5 product is not installed or in CastleWorld. Otherwise it counts
        /// uncaptured pets and stops at the cap. On a dual-CPU machine the cap is
        /// kMinorPetsAllowedInWildNonEP5Worlds[1] = 15, so finding the 15th wild pet returns false.
        /// </summary>
        public static bool CanSpawnMoreMinorPetsInWorld()
        {
            if (!GameUtils.IsInstalled(ProductVersion.EP5))
            {
                return false;
            }
            if (GameUtils.GetCurrentWorld() == WorldName.CastleWorld)
            {
                return false;
            }
            int currentCount = 0;
            int maxCount = MinorPet.GetCapBasedOnDeviceConfiguration(MinorPet.kMinorPetsAllowedInWildNonEP5Worlds);
            foreach (MinorPet pet in Sims3.Gameplay.Queries.GetObjects<MinorPet>())
            {
                if (!pet.Captured)
                {
                    currentCount++;
                    if (currentCount >= maxCount)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Maps processor level to an index into a four-entry array: single 0, dual 1, triple 2,
        /// and any other level 3.
        /// </summary>
        public static int GetCapBasedOnDeviceConfiguration(int[] tunable)
        {
            switch(DeviceConfig.GetProcessorLevel())
            {
                case DeviceConfig.ProcessorLevel.SingleCPU:
                    return tunable[0];
                case DeviceConfig.ProcessorLevel.DualCPU:
                    return tunable[1];
                case DeviceConfig.ProcessorLevel.TripleCPU:
                    return tunable[2];
                default:
                    return tunable[3];
            }
        }

        /// <summary>
        /// Marks the pet dead without KillPet's fade, terrarium callbacks or notification;
        /// DeathUpdate then destroys it after kNumHoursAllowedDead hours.
        /// </summary>
        public void SetTimeOfDeath()
        {
            mTimeOfDeath = SimClock.CurrentTime();
        }

        /// <summary>
        /// Either of two idle events from the terrarium behaviour animation puts the pet back to
        /// Idle so the next tick can choose a new action.
        /// </summary>
        private void SetIdleAnimationEvent(StateMachineClient smc, IEvent evt)
        {
            if (evt.EventId == 103 || evt.EventId == 104)
            {
                mCurrentState = PetStates.Idle;
            }
        }

        public void StopBehaviorSMC()
        {
            StopBehaviorSMC(false);
        }

        /// <summary>
        /// With yield, the pet is asked to play its Exit state. Without it, all animation stops at
        /// once, and a bird cage that is not a tree also stops its door state machine. The state
        /// machine is then disposed and cleared. With no state machine present, the call only
        /// resets the in-progress flag and Idle state.
        /// </summary>
        public void StopBehaviorSMC(bool yield)
        {
            if (BehaviorSMC != null)
            {
                if (yield)
                {
                    BehaviorSMC.RequestState(true, "pet", "Exit");
                }
                else
                {
                    AnimationUtil.StopAllAnimation(this);
                    if (this.MyTerrarium is IBirdCage && !(this.MyTerrarium is IBirdTree))
                    {
                        (MyTerrarium as IBirdCage).StopDoorStateMachine();
                    } 
                }
                BehaviorSMC.Dispose();
                BehaviorSMC = null;
            }
            mBehaviorCallbackInProgress = false;
            mCurrentState = PetStates.Idle;
        }

        /// <summary>
        /// Does nothing when the pet is unconscious, dead, held by a Sim, neither in the world nor
        /// in an inventory, or in use. Escaped is checked first because an escaped pet matches none
        /// of the later branches. Inventory behaviour applies only to Sim-owned inventories; other
        /// holders fall through to the later checks.
        /// </summary>
        private void SimulateBehavior()
        {
            if (IsUnconscious || IsDead || Parent is Sim || !InWorld && !InInventory || ActorsUsingMe.Count > 0)
            {
                return;
            }
            if (Escaped)
            {
                BehaviorEscaped();
            }
            else if (InInventory && ItemComp.InventoryParent.Owner as Sim != null)
            {
                BehaviorInInventory();
            }
            else if (InTerrarium)
            {
                BehaviorInTerrarium();
            }
            else
            {
                BehaviorInWild();
            }
        }

        /// <summary>
        /// Returns the species name, or the species combined with the custom name when one is set
        /// and requested.
        /// </summary>
        public string GetLocalizedSpecies(bool includeName)
        {
            string text = LocalizedSpeciesName;
            if (includeName && !string.IsNullOrEmpty(NameComponent.Name))
            {
                text = Localization.LocalizeString("Gameplay/Abstracts/MinorPet:SpeciesWithName", new object[]
                {
                    text,
                    NameComponent.Name
                });
            }
            return text;
        }

        /// <summary>
        /// A terrarium accepts the pet only when empty and allowing its type. A Sim always accepts
        /// it, and every other inventory owner refuses.
        /// </summary>
        public bool CanAddToInventory(Inventory inventory)
        {
            if (inventory.Owner is IMinorPetTerrarium)
            {
                IMinorPetTerrarium terrarium = inventory.Owner as IMinorPetTerrarium;
                return terrarium.Pet == null && terrarium.AllowsPetType(Data.MinorPetType);
            }
            else if (inventory.Owner is Sim)
            {
                return true;
            }
            return false;
        }

        public void SetBehaviorSMCStateStopped()
        {
            mBehaviorSMCState = BehaviorSMCStates.Stopped;
        }

        public void SetBehaviorSMCStateActive()
        {
            mBehaviorSMCState = BehaviorSMCStates.Active;
        }

        /// <summary>
        /// Spends one day per call in order: animal-expert days, then base days, then extended
        /// days, the last only while in a terrarium. Returning false means the pet dies. Example in
        /// a terrarium with expert 1, base 3, extended 2: days 1–6 pass and day 7 returns false.
        /// Outside a terrarium, age never kills once base days run out.
        /// </summary>
        private bool UpdateLifespan()
        {
            CheckUpdateAnimalExpertLifespan();
            if (mAnimalExpertLifeSpan > 0)
            {
                mAnimalExpertLifeSpan--;
                return true;
            }
            if (mBaseLifespan > 0)
            {
                mBaseLifespan--;
                return true;
            }
            if (InTerrarium)
            {
                if (mExtendedLifespan > 0)
                {
                    mExtendedLifespan--;
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Draws a fresh extended lifespan from ExtendedLifetimeRange; with the default 1–3, each
        /// carry grants between one and three more terrarium days.
        /// </summary>
        private void ResetExtendedLifespan()
        {
            mExtendedLifespan = RandomUtil.GetInt(MinorPetTuning.ExtendedLifetimeRange[0], (MinorPetTuning.ExtendedLifetimeRange[1]));
        }

        /// <summary>
        /// Grants animal-expert days only once: while the counter still holds int.MinValue, either
        /// the owning Sim or the terrarium lot's household must have the AnimalExpert trait. After
        /// that the counter is never recomputed, even when it reaches 0.
        /// </summary>
        private void CheckUpdateAnimalExpertLifespan()
        {
            if (mAnimalExpertLifeSpan == int.MinValue)
            {
                if (InInventory)
                {
                    Sim sim = ItemComp.InventoryParent.Owner as Sim;
                    if (sim != null && sim.TraitManager.HasElement(TraitNames.AnimalExpert))
                    {
                        SetAnimalExpertExtendLifespan();
                    }
                }
                else if (IsInAnimalExpertTerrarium())
                {
                    SetAnimalExpertExtendLifespan();
                }
            }
        }

        /// <summary>
        /// True only for a pet in a terrarium on a lot whose household includes an animal expert.
        /// </summary>
        private bool IsInAnimalExpertTerrarium()
        {
            if (InTerrarium && CurrentTerrarium != null && CurrentTerrarium.LotCurrent != null)
            {
                Household terriariumHousehold = CurrentTerrarium.LotCurrent.Household;
                if (terriariumHousehold != null && terriariumHousehold.HasAnimalExpert())
                {
                    return true;
                }
            }
            return false;
        }

        private void SetAnimalExpertExtendLifespan()
        {
            mAnimalExpertLifeSpan = RandomUtil.GetInt(MinorPetTuning.AnimalExpertLifetimeRange[0], (MinorPetTuning.AnimalExpertLifetimeRange[1]));
        }

        /// <summary>
        /// Prefers the remembered terrarium if it is empty, not destroyed and on the Sim's home
        /// lot; otherwise it forgets it and finds the closest terrarium passing
        /// VerifyTerrariumForPet.
        /// </summary>
        private IMinorPetTerrarium FindValidTerrarium(Sim sim)
        {
            if (this.MyTerrarium != null)
            {
                if (this.MyTerrarium.Pet == null && !MyTerrarium.HasBeenDestroyed && MyTerrarium.LotCurrent == sim.LotHome)
                {
                    return MyTerrarium;
                }
                this.MyTerrarium = null;
            }
            return GlobalFunctions.GetClosestObject<IMinorPetTerrarium>(sim, true, true, null, new GlobalFunctions.FindObjectValidityTest(this.VerifyTerrariumForPet));
        }

        /// <summary>
        /// A terrarium qualifies only if it is empty and allows this pet's type; the score is left
        /// untouched.
        /// </summary>
        private bool VerifyTerrariumForPet(IGameObject terrariumToCheck, ref float score)
        {
            IMinorPetTerrarium terrarium = terrariumToCheck as IMinorPetTerrarium;
            if (terrarium == null || terrarium.Pet != null || !terrarium.AllowsPetType(this.Data.MinorPetType))
            {
                return false;
            }
            return true;
        }

        public void SetToIdle()
        {
            this.mCurrentState = PetStates.Idle;
        }

        /// <summary>
        /// Birds return at once. routingSomewhere is true while the pet is in use or being routed
        /// to, such as during a recapture, and blocks both removal and movement.
        /// </summary>
        public void BehaviorEscaped()
        {
            if (this.Data.MinorPetType == MinorPetTypes.SmallBird || this.Data.MinorPetType == MinorPetTypes.LargeBird)
            {
                // birds cannot escape
                return;
            }
            bool routingSomewhere = UseCount > 0 || (RoutingReferenceList != null && RoutingReferenceList.Count > 0);
            // Removal happens only when EscapeTimeBeforeDestruction is not -1 and that many hours
            // have passed since the escape.
            if (!routingSomewhere && MinorPetTuning.EscapeTimeBeforeDestruction != -1 && SimClock.ElapsedTime(TimeUnit.Hours, mTimeEscaped) >= MinorPetTuning.EscapeTimeBeforeDestruction)
            {
                FadeOut(false, true);
            }
            else
            {
                // Every EscapeTimeBeforeMovement minutes the pet hops. With EscapeChangeRoomChance
                // it searches near a random lot position; otherwise near itself, limited to the
                // same room.
                if (!routingSomewhere 
                    && SimClock.ElapsedTime(TimeUnit.Minutes, mLastEscapeMovement) >= (float) MinorPetTuning.EscapeTimeBeforeMovement)
                {
                    bool changeRooms = RandomUtil.RandomChance01(MinorPetTuning.EscapeChangeRoomChance);
                    Vector3 searchPosition = changeRooms ? LotCurrent.GetRandomPosition(true, IsOutside) : Position;
                    World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(searchPosition, FindGoodLocationBooleans.RouteTargetRequired | FindGoodLocationBooleans.UseDebugRequirementsToSet); 
                    if (!changeRooms)
                    {
                        fglParams.BooleanConstraints = fglParams.BooleanConstraints | FindGoodLocationBooleans.InSameRoomAspirationRequired;
                    }
                    FadeOut(true);
                    // mLastEscapeMovement is updated only on a successful placement, so a failed
                    // search is retried on the next tick.
                    if (GlobalFunctions.PlaceAtGoodLocation(this, fglParams, false))
                    {
                        mLastEscapeMovement = SimClock.CurrentTime();
                    }
                    FadeIn();
                }
            }
        }

        /// <summary>
        /// Base starvation days plus the animal-expert bonus when the current lot's household has
        /// one; with the defaults that is 2, or 4 with an expert.
        /// </summary>
        private int GetStarvingThresHold()
        {
            int starvingThresHold = MinorPetTuning.StarvationThreshold;
            if (LotCurrent != null && LotCurrent.Household != null && LotCurrent.Household.HasAnimalExpert())
            {
                starvingThresHold += MinorPetTuning.StarvationExtraDayForAnimalExpert;
            }
            return starvingThresHold;
        }

        /// <summary>
        /// Drives the put-away through the given posture state machine, then releases the Sim's use
        /// of the pet; the caller pops the posture.
        /// </summary>
        public void PutPetInInventory(Sim sim, StateMachineClient postureSMC)
        {
            postureSMC.RequestState("x", "PutInInventory");
            UnParent();
            sim.Inventory.TryToAdd(this);
            postureSMC.RequestState("x", "Exit");
            RemoveFromUseList(sim);
        }

        /// <summary>
        /// Terrarium behaviour runs on the active lot, outdoors, or on the active household's home
        /// lot.
        /// </summary>
        public bool DoesLotSupportTerrariumBehavior()
        {
            if (LotCurrent.IsActive || IsOutside || Household.ActiveHousehold != null && LotCurrent == Household.ActiveHousehold.LotHome)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts only while the handshake state is Active and no state machine exists. Terrarium
        /// pets also get their terrarium actor, when the subclass names one, and the two one-shot
        /// idle handlers. After the entry request, the state is set to Idle.
        /// </summary>
        public virtual void StartBehaviorSMC(bool yield)
        {
            if (this.mBehaviorSMCState != BehaviorSMCStates.Active)
            {
                return;
            }
            if (this.BehaviorSMC == null)
            {
                this.BehaviorSMC = StateMachineClient.Acquire(this.ObjectId, this.BehaviorStateMachineName, AnimationPriority.kAPUse, yield);
                this.BehaviorSMC.SetActor("pet", this);
                if (this.InTerrarium && !string.IsNullOrEmpty(this.BehaviorStateMachineTerrariumActor))
                {
                    this.BehaviorSMC.SetActor(this.BehaviorStateMachineTerrariumActor, this.CurrentTerrarium);
                }
                this.BehaviorSMC.EnterState("pet", "Enter");
                string stateName;
                if (this.InTerrarium)
                {
                    stateName = "TerrariumBehavior";
                    this.BehaviorSMC.AddOneShotScriptEventHandler(103u, new SacsEventHandler(this.SetIdleAnimationEvent));
                    this.BehaviorSMC.AddOneShotScriptEventHandler(104u, new SacsEventHandler(this.SetIdleAnimationEvent));
                    this.mCurrentState = PetStates.Transition;
                }
                else
                {
                    stateName = "WildBehavior";
                }
                this.BehaviorSMC.RequestState(yield, "pet", stateName);
                this.mCurrentState = PetStates.Idle;
            }
        }

        /// <summary>
        /// Pet-owned inventories are skipped. After InInventoryRunawayTime minutes, each tick rolls
        /// InInventoryRunawayChance; with the defaults that is 50% per wake-up once two hours have
        /// passed.
        /// </summary>
        public virtual void BehaviorInInventory()
        {
            Sim inventoryOwner = ItemComp.InventoryParent.Owner as Sim;
            if (inventoryOwner.IsPet)
            {
                return;
            }
            if (SimClock.ElapsedTime(TimeUnit.Minutes, this.TimeAddedToInventory) >= this.MinorPetTuning.InInventoryRunawayTime && RandomUtil.RandomChance(this.MinorPetTuning.InInventoryRunawayChance))
            {
                if (inventoryOwner != null)
                {
                    string petName = this.NameComponent.Name;
                    if (string.IsNullOrEmpty(petName))
                    {
                        petName = this.GetLocalizedName();
                    }
                    string notification = Localization.LocalizeGenderString("Gameplay/Abstracts/MinorPet/Capture:EscapedInventoryTNS", new object[]
                    {
                        inventoryOwner,
                        inventoryOwner,
                        petName
                    });
                    inventoryOwner.ShowTNSIfSelectable(notification, StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, inventoryOwner.ObjectId);
                }
                // A non-bird on its owner's home lot escapes into the owner's room, invisible at
                // first, then fades in with behaviour running and its escape timers set. In every
                // other case, including a failed placement, the pet is destroyed.
                if (inventoryOwner.LotCurrent == inventoryOwner.LotHome && Data.MinorPetType != MinorPetTypes.SmallBird && Data.MinorPetType != MinorPetTypes.LargeBird)
                {
                    inventoryOwner.Inventory.RemoveByForce(this);
                    World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(inventoryOwner.PositionOnFloor, FindGoodLocationBooleans.RouteTargetRequired | FindGoodLocationBooleans.UseDebugRequirementsToSet | FindGoodLocationBooleans.InSameRoomAspirationRequired);
                    if (GlobalFunctions.PlaceAtGoodLocation(this, fglParams, false))
                    {
                        this.SetOpacity(0f, 0f);
                        this.AddToWorld();
                        this.StartBehaviorSMC(true);
                        this.FadeIn();
                        mTimeEscaped = SimClock.CurrentTime();
                        mLastEscapeMovement = mTimeEscaped;
                        return;
                    }
                }
                this.Destroy();
            }
        }

        /// <summary>
        /// On an unsupported lot the behaviour state machine is stopped with yield and nothing else
        /// happens. Otherwise hunger drains every tick and energy drains unless the pet is asleep,
        /// before the in-progress guard is checked.
        /// </summary>
        public virtual void BehaviorInTerrarium()
        {
            if (!DoesLotSupportTerrariumBehavior())
            {
                if (this.BehaviorSMC != null)
                {
                    StopBehaviorSMC(yield: true);
                }
                this.mBehaviorCallbackInProgress = false;
                return;
            }
            // Default hunger loss is 0.5–2 per tick. At 5-minute ticks a full pet reaches 0 after
            // between 50 and 200 ticks.
            this.ChangeHunger(-RandomUtil.GetFloat(this.MinorPetTuning.BehaviorAlarmCallbackHungerRange[0], this.MinorPetTuning.BehaviorAlarmCallbackHungerRange[1]));
            if (this.mCurrentState != PetStates.Sleeping)
            {
                // Energy is not clamped here; the sleep branch resets it to 0 once it reaches or
                // passes zero.
                this.mEnergy -= RandomUtil.GetFloat(this.MinorPetTuning.BehaviorAlarmCallbackEnergyLossRange[0], this.MinorPetTuning.BehaviorAlarmCallbackEnergyLossRange[1]);
            }
            if (this.mBehaviorCallbackInProgress)
            {
                return;
            }
            this.mBehaviorCallbackInProgress = true;
            this.StartBehaviorSMC(yield: true);
            // Refreshes the remembered terrarium every active tick so FindValidTerrarium can reuse
            // it after the pet is carried out.
            this.MyTerrarium = this.CurrentTerrarium;
            if (this.mCurrentState == PetStates.Moving)
            {
                // A moving pet returns to idle when the subclass asks, on the return-to-idle roll,
                // or once MoveAround has lasted BehaviorAlarmCallbackMoveAroundTimeLimit minutes.
                if (ShouldReturnToIdle() || RandomUtil.RandomChance01(this.MinorPetTuning.BehaviorAlarmCallbackChanceToReturnToIdle) || SimClock.ElapsedTime(TimeUnit.Minutes, this.mTimeMovingAround) >= (float)this.MinorPetTuning.BehaviorAlarmCallbackMoveAroundTimeLimit)
                {
                    this.mCurrentState = PetStates.Transition;
                    this.BehaviorSMC.RequestState("pet", "TerrariumBehavior");
                    this.mCurrentState = PetStates.Idle;
                    this.mTimeMovingAround = DateAndTime.Invalid;
                }
                this.mBehaviorCallbackInProgress = false;
            }
            else if (this.mCurrentState == PetStates.Sleeping)
            {
                // A sleeping pet regains 5–10 energy per tick by default and wakes once energy
                // reaches 100, which is then capped.
                this.mEnergy += RandomUtil.GetFloat(this.MinorPetTuning.BehaviorAlarmCallbackEnergyGainRange[0], this.MinorPetTuning.BehaviorAlarmCallbackEnergyGainRange[1]);
                if (this.mEnergy >= 100f)
                {
                    this.mEnergy = 100f;
                    this.mCurrentState = PetStates.Transition;
                    this.BehaviorSMC.RequestState("pet", "TerrariumBehavior");
                    this.mCurrentState = PetStates.Idle;
                }
                this.mBehaviorCallbackInProgress = false;
            }
            else if (this.mCurrentState == PetStates.Idle && this.mEnergy <= 0f)
            {
                // An idle pet with no energy left goes to sleep; energy then refills only in the
                // sleeping branch.
                this.mEnergy = 0f;
                this.mCurrentState = PetStates.Transition;
                this.BehaviorSMC.RequestState("pet", "Sleep");
                this.mCurrentState = PetStates.Sleeping;
                this.mBehaviorCallbackInProgress = false;
            }
            else if (this.mCurrentState == PetStates.Idle && this.mHunger <= 0f && this.CurrentTerrarium.NumFoodServings > 0)
            {
                // An idle pet with zero hunger eats only when the terrarium has servings. Eating
                // restores full hunger, clears the hungry-day count and uses one serving.
                this.mCurrentState = PetStates.Transition;
                this.BehaviorSMC.RequestState("pet", "Eat");
                this.mHunger = 100f;
                this.mDaysHungry = 0;
                this.CurrentTerrarium.UpdateFoodState(-1);
                this.BehaviorSMC.RequestState("pet", "TerrariumBehavior");
                this.mCurrentState = PetStates.Idle;
                this.mBehaviorCallbackInProgress = false;
            }
            else if (this.mCurrentState == PetStates.Idle)
            {
                // The move roll comes first; the approach roll runs only when it fails. With
                // defaults 0.25 and 0.65, about 0.75 × 0.65 ≈ 49% of idle ticks approach the
                // glass. Birds never approach the glass.
                if (RandomUtil.RandomChance01(this.MinorPetTuning.BehaviorAlarmCallbackChanceToMoveAround))
                {
                    this.mTimeMovingAround = SimClock.CurrentTime();
                    this.mCurrentState = PetStates.Transition;
                    this.BehaviorSMC.RequestState("pet", "MoveAround");
                    this.mCurrentState = PetStates.Moving;
                    this.mBehaviorCallbackInProgress = false;
                }
                else if (RandomUtil.RandomChance01(this.MinorPetTuning.BehaviorAlarmCallbackChanceToApproachGlass) && this.Data.MinorPetType != MinorPetTypes.SmallBird && this.Data.MinorPetType != MinorPetTypes.LargeBird)
                {
                    this.mCurrentState = PetStates.Transition;
                    this.BehaviorSMC.RequestState("pet", "ApproachGlass");
                    this.BehaviorSMC.RequestState("pet", "TerrariumBehavior");
                    this.mCurrentState = PetStates.Idle;
                    this.mBehaviorCallbackInProgress = false;
                }
                else
                {
                    this.mBehaviorCallbackInProgress = false;
                }
            }
            else
            {
                this.mBehaviorCallbackInProgress = false;
            }
        }

        public virtual void BehaviorInWild()
        {
            this.StartBehaviorSMC(yield: true);
        }

        /// <summary>
        /// Keeps energy within 0–100; for example 95 plus 10 gives 100.
        /// </summary>
        public virtual void ChangeEnergy(int delta)
        {
            mEnergy = MathUtils.Clamp(mEnergy + delta, 0f, 100f);
        }

        /// <summary>
        /// Keeps hunger within 0–100, so the 0.5–2 drain per tick stops at 0, which DeathUpdate
        /// treats as hungry.
        /// </summary>
        public virtual void ChangeHunger(float delta)
        {
            mHunger = MathUtils.Clamp(mHunger + delta, 0f, 100f);
        }

        /// <summary>
        /// Dead pets are destroyed once kNumHoursAllowedDead hours have passed since death. Living
        /// pets age and starve only on the active household's home lot while that lot is active.
        /// </summary>
        public virtual void DeathUpdate()
        {
            if (IsDead)
            {
                if (SimClock.ElapsedTime(TimeUnit.Hours, mTimeOfDeath) >= kNumHoursAllowedDead)
                {
                    Destroy();
                }
            }
            else
            {
                if (Household.ActiveHousehold == null || LotCurrent != Household.ActiveHousehold.LotHome || !LotCurrent.IsActive)
                {
                    return;
                }
                if (!UpdateLifespan())
                {
                    KillPet();
                    return;
                }
                // A hungry day is counted only when hunger is exactly 0 and the terrarium has no
                // food. With a threshold of 2, the second such day kills the pet.
                if (mHunger == 0 && CurrentTerrarium != null && CurrentTerrarium.NumFoodServings <= 0)
                {
                    mDaysHungry++;
                    if (mDaysHungry >= GetStarvingThresHold())
                    {
                        KillPet();
                    }
                }
            }
        }

        /// <summary>
        /// Setting the time of death is what makes IsDead true. The pet then fades, stops
        /// behaviour, tells its terrarium and starts the mourning broadcaster, and a death
        /// notification shows via the selected Sim, with a no-name variant when no custom name is
        /// set.
        /// </summary>
        public virtual void KillPet()
        {
            mTimeOfDeath = SimClock.CurrentTime();
            FadeOut();
            StopBehaviorSMC();
            if (CurrentTerrarium != null)
            {
                CurrentTerrarium.OnPetDeath();
            }
            CurrentTerrarium.TurnOnMournBroadcaster();
            string textKey = string.IsNullOrEmpty(NameComponent.Name) ? "Gameplay/Objects/MinorPetTerrarium:DeathTNSNoName" : "Gameplay/Objects/MinorPetTerrarium:DeathTNS";
            PlumbBob.SelectedActor.ShowTNSAndPlayStingIfSelectable(Localization.LocalizeString(textKey, new object[]
            {
                GetLocalizedSpecies(false),
                GetLocalizedName()
            }), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, ObjectId, "sting_minor_pet_death");
        }

        /// <summary>
        /// Hook for subclasses to end MoveAround early; the base never does.
        /// </summary>
        protected virtual bool ShouldReturnToIdle()
        {
            return false;
        }

        /// <summary>
        /// Maps pet type to the collection helper search type: small, large birds and parrots share
        /// the bird search, and unlisted types get kNone.
        /// </summary>
        public SpawnerBase.CollectionHelperSearchType GetCollectionHelperType()
        {
            switch (Data.MinorPetType)
            {
                case MinorPetTypes.SmallBird:
                case MinorPetTypes.LargeBird:
                case MinorPetTypes.Parrot:
                    return SpawnerBase.CollectionHelperSearchType.kBirds;
                case MinorPetTypes.Lizard:
                    return SpawnerBase.CollectionHelperSearchType.kLizards;
                case MinorPetTypes.Rodent:
                    return SpawnerBase.CollectionHelperSearchType.kRodents;
                case MinorPetTypes.Snake:
                    return SpawnerBase.CollectionHelperSearchType.kSnakes;
                case MinorPetTypes.Turtle:
                    return SpawnerBase.CollectionHelperSearchType.kTurtles;
                default:
                    return SpawnerBase.CollectionHelperSearchType.kNone;
            }
        }
    }
}
