/*
 * Makes a sim-inventory item that a sim toggles on or off for riding, plus the posture the sim is
 * in while riding it. The board's use flags hold the rider's choice, and RestoreUseAfterRouting
 * masks them in the read-only getters. While riding, the posture takes the board out of the
 * inventory into the world, drives an animation state machine and its effect, and starts Future
 * skill gain and a Fun boost. When the sim's route actions finish, the posture is popped. On exit,
 * a roll based on skill picks the exit animation, and cleanup puts the board back in the inventory
 * with the flag still on.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.Tutorial;

namespace Sims3.Gameplay.Objects
{
    public class Hoverboard : GameObject, IPlaceableObject, IHasRouteRadius, INonPurgeableFromNPCInventory, IFutureObject, IVGnomeObject, IProtectFromTheWeather
    {
        #region Constants        
        public enum HoverboardSkillLevel { Low, Medium, High }

        /// <summary>
        /// Prefix for every key built by LocalizeString, which appends a colon and the entry name.
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay/Objects/EP11/Hoverboard";

        /// <summary>
        /// Read by RidingHoverboardPosture.Implicit, which reports its negation.
        /// </summary>
        public static bool kDebug = true;

        #region Tunable
        /// <summary>
        /// Returned by CarryRouteToObjectRadius.
        /// </summary>
        [TunableComment("Distance away from the hoverboard that the sim will route to in order to pick it up.")]
        [Tunable]
        private static float kRouteRadiusToPickUp = 0.5f;

        [TunableComment("Minimum distance (squared) of a route that a sim can use a hoverboard.")]
        [Tunable]
        public static float kMinimumDistanceToUseHoverboard = 25f;

        [TunableComment("Comma-Separated List of Hoverboard Medator Instance Names that will be used when giving random hoverboards")]
        [Tunable]
        public static string[] kHoverboardMedatorInstanceNames = new string[1] { "hoverboard" };

        /// <summary>
        /// Indexed directly by Future skill level in OnExitPosture, with an unskilled sim read as
        /// level 0, so the array must keep one entry for each level from 0 to 10.
        /// </summary>
        [TunableComment("Chance of falling at the end of the route, from level 0 to level 10 of Future skill.  Percent (0-100)")]
        [Tunable]
        public static float[] kFallChance = new float[11] { 60, 50, 40, 30, 20, 20, 10, 5, 0, 0, 0 };

        /// <summary>
        /// Uses the same indexing as kFallChance, and is rolled only when the fall roll did not
        /// pick a fall.
        /// </summary>
        [Tunable]
        [TunableComment("Chance of doing a trick at the end of the route, from level 0 to level 10 of Future skill.  Percent (0-100)")]
        public static float[] kTrickChance = new float[11] { 0, 0, 5, 10, 15, 20, 25, 30, 35, 40, 50 };

        /// <summary>
        /// Added on top of the level's fall chance. At level 0 a clumsy sim gets 60 + 30 = 90.
        /// </summary>
        [Tunable]
        [TunableComment("This is added to kFallChance if the Sim has the Clumsy trait. Percent (0-100)")]
        public static float kAdditionalFallChanceIfClumsy = 30;

        /// <summary>
        /// Divided by 60 before it is passed as the gain rate, so the default 100 becomes about
        /// 1.67.
        /// </summary>
        [TunableComment("For every Sim hour a Sim spends on a hoverboard, they will gain this many Future Skill points")]
        [Tunable]
        public static float kFutureSkillGainPerHour = 100;

        [TunableComment("Every time the Sim gets on a hoverboard, their Fun motive will increase by this amount")]
        [Tunable]
        public static float kFunGainPerRide = 5f;

        /// <summary>
        /// Thresholds read by GetSkillLevel. Only entries 1 and 2 are compared, and they must rise
        /// for the poor, novice and expert bands to make sense.
        /// </summary>
        [Tunable]
        [TunableComment("Future Skill Levels needed for Low, Medium, High Skill - determines profiency / speed of using the hoverboard - QRT")]
        public static int[] kFutureSkillLevelsNeeded = new int[3] { 0, 4, 7 };
        #endregion
        #endregion

        #region Fields
        private bool mPlaced = true;
        private bool mBeingPlaced = false;

        /// <summary>
        /// The rider's "use always" choice. The getters hide it while mRestoreUseAfterRouting is
        /// set.
        /// </summary>
        private bool mUsingHoverboardAlways = false;
        private bool mUsingHoverboardOnLot = false;
        /// <summary>
        /// When true, this masks both use flags in UsingHoverboardAlways, UsingHoverboardOnLot and
        /// UsingHoverboard, but not in UsingHoverboardWhenPossible.
        /// </summary>
        private bool mRestoreUseAfterRouting = false;
        #endregion

        #region Entry Points and Methods
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        public Hoverboard() { }

        public override void OnCreation()
        {
            // Boards start in their resting geometry state. The posture switches this to "inUse"
            // and back.
            SetGeometryState("onSurface");
            base.OnCreation();
        }

        public override void OnStartup()
        {
            // The board is a non-stacking sim-inventory item whose only inventory interaction is
            // the UseHoverboard toggle.
            AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
            AddFlags(FlagField.DoesNotStack);
            AddInteraction(PutInInventory.Singleton);
            AddInventoryInteraction(UseHoverboard.Singleton);

            // Putting the board into an inventory clears the use-always flag. Taking it out also
            // clears the flag and then fades the board in.
            ItemComp.OnAddToInventoryEvent += StopUsingHoverboard;
            ItemComp.OnRemoveFromInventoryEvent += OnRemoveFromInventory;
        }

        private void StopUsingHoverboard(IGameObject objAdded, Inventory inventory)
        {
            UsingHoverboardAlways = false;
        }

        private void OnRemoveFromInventory(IGameObject objRemoved, Inventory inventory)
        {
            StopUsingHoverboard(objRemoved, inventory);
            FadeIn();
        }

        public override void Dispose()
        {
            // Detaches the inventory handlers attached in OnStartup before base disposal.
            ItemComp.OnAddToInventoryEvent -= StopUsingHoverboard;
            ItemComp.OnRemoveFromInventoryEvent -= OnRemoveFromInventory;
            base.Dispose();
        }
        #endregion
        #region Skills / Trick Methods
        /// <summary>
        /// Toggles whether the sim rides this board, run from the sim's inventory.
        /// </summary>
        private sealed class UseHoverboard : Interaction<Sim, Hoverboard>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Hoverboard, UseHoverboard>
            {
                protected override string GetInteractionName(Sim a, Hoverboard target, InteractionObjectPair interaction)
                {
                    // The label follows the raw use-always flag, so it stays "Stop" even while
                    // RestoreUseAfterRouting masks the flag.
                    if (target.UsingHoverboardWhenPossible)
                    {
                        return LocalizeString(a.IsFemale, "StopUsingHoverboard");
                    }
                    else
                    {
                        return LocalizeString(a.IsFemale, "StartUsingHoverboard");
                    }
                }

                protected override bool Test(Sim a, Hoverboard target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Toddlers and younger, and pets, cannot toggle the board. Every other sim
                    // passes.
                    if (a.SimDescription.ToddlerOrBelow)
                    {
                        return false;
                    }

                    if (a.IsPet)
                    {
                        return false;
                    }

                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool RunFromInventory()
            {
                Tutorialette.TriggerLesson(Lessons.FutureTravel, Actor);

                // Turning use on first clears the flag on every hoverboard in the actor's
                // inventory and stops any active jetpacks, so this board ends up the only one in
                // use.
                if (Target.UsingHoverboardWhenPossible)
                {
                    Target.UsingHoverboardAlways = false;
                }
                else
                {
                    StopUsingAnyActiveHoverboards(Actor);
                    Jetpack.StopUsingAnyActiveJetpacks(Actor);
                    Target.UsingHoverboardAlways = true;
                }

                // Clearing the mask makes the new choice show at once in the masked getters.
                Target.RestoreUseAfterRouting = false;

                return true;
            }
        }
        #endregion

        #region Posture
        /// <summary>
        /// Posture a sim holds while riding the board. It owns the board's world presence, the
        /// state machine, the effect and the Future skill gain until CleanUpPosture or OnSimDestroy
        /// releases them.
        /// </summary>
        public class RidingHoverboardPosture : Posture, IDisposable, IHaveCustomTransitionForNullPosturePreconditions
        {
            private RidingHoverboardPosture() { }

            private Sim mActor;
            private Hoverboard mHoverboard;

            private bool mIsExiting = false;

            private VisualEffect mHoverboardFX = null;

            private DateAndTime startTime;

            #region Methods
            /// <summary>
            /// The order matters. The board leaves the inventory before it is added to the world,
            /// and the flag is set after the removal because the board's removal handler clears it.
            /// </summary>
            public RidingHoverboardPosture(Sim actor, Hoverboard hoverboard, StateMachineClient smc)
                : base(smc)
            {
                mActor = actor;
                mHoverboard = hoverboard;

                mActor.Inventory.TryToRemove(mHoverboard);
                mHoverboard.UsingHoverboardAlways = true;
                mHoverboard.AddToWorld();
                mHoverboard.AddToUseList(mActor);

                // Removing before adding keeps a single subscription if the handler was already
                // attached.
                mActor.SimRoutingComponent.OnRouteActionsFinished -= OnSimRouteActionsFinished;
                mActor.SimRoutingComponent.OnRouteActionsFinished += OnSimRouteActionsFinished;

                // Start time feeds the hours-ridden event sent during cleanup.
                startTime = SimClock.CurrentTime();

                mHoverboard.SetGeometryState("inUse");

                // Actors are bound before EnterState, since the "Enter" state plays on both of
                // them.
                smc.SetActor("x", mActor);
                smc.SetActor("Hoverboard", mHoverboard);

                smc.EnterState("x", "Enter");

                // The state machine's one-shot script events start and stop the board effect
                // during the animation.
                smc.AddSynchronousOneShotScriptEventHandler(201u, StartFX);
                smc.AddSynchronousOneShotScriptEventHandler(202u, StopFX);

                // The Future skill element is ensured before gain starts. If the sim is already
                // gaining another visible skill that is not maxed, Future gains without showing
                // its meter.
                mActor.SkillManager.AddElement(SkillNames.Future);
                if (mActor.SkillManager.IsGainingAnyVisibleNonMaxedSkill())
                {
                    mActor.SkillManager.StartGainWithoutSkillMeter(SkillNames.Future, 
                        (kFutureSkillGainPerHour / 60f), false);
                }
                else
                {
                    mActor.SkillManager.StartSkillGain(SkillNames.Future, (kFutureSkillGainPerHour / 60f));
                }

                mActor.Motives.ChangeValue(CommodityKind.Fun, kFunGainPerRide);
            }

            /// <summary>
            /// Creates the effect only once per posture. Outside the future world, or in world
            /// states other than Dystopia and Utopia, the default effect name is kept.
            /// </summary>
            private void StartFX(StateMachineClient smc, IEvent evt)
            {
                if (mHoverboardFX == null)
                {
                    string skateboardFXName = "ep11HoverBoard_main";
                    CauseEffectService causeEffectService = CauseEffectService.GetInstance();
                    if (causeEffectService != null && GameUtils.IsFutureWorld())
                    {
                        CauseEffectWorldState currentCauseEffectWorldState = causeEffectService.GetCurrentCauseEffectWorldState();
                        switch (currentCauseEffectWorldState)
                        {
                            case CauseEffectWorldState.Dystopia:
                                skateboardFXName = "ep11HoverBoardDystopia_main";
                                break;
                            case CauseEffectWorldState.Utopia:
                                skateboardFXName = "ep11HoverBoardRainbow_main";
                                break;
                        }
                    }

                    mHoverboardFX = VisualEffect.Create(skateboardFXName);
                    mHoverboardFX.ParentTo(mHoverboard, 831137836u);
                    mHoverboardFX.Start();
                }
            }

            /// <summary>
            /// Safe to call repeatedly. CleanUpPosture calls it with null arguments.
            /// </summary>
            private void StopFX(StateMachineClient smc, IEvent evt)
            {
                if (mHoverboardFX != null)
                {
                    mHoverboardFX.Stop();
                    mHoverboardFX.Dispose();
                    mHoverboardFX = null;
                }
            }

            /// <summary>
            /// Any end of route, successful or not, ends the ride, but only while the sim's posture
            /// is still a riding posture.
            /// </summary>
            public void OnSimRouteActionsFinished(GameObject routingObject, bool routeSuccess)
            {
                if (mActor.Posture is RidingHoverboardPosture)
                {
                    mActor.PopPosture();
                }
            }

            public bool IsExiting
            {
                get { return mIsExiting; }
            }

            public override bool PerformIdleLogic
            {
                get
                {
                    return false;
                }
            }

            public override bool AllowsReactionOverlay()
            {
                return false;
            }

            public override bool AllowsNormalSocials()
            {
                return true;
            }

            public override bool AllowsRouting()
            {
                return true;
            }

            public override IGameObject Container
            {
                get
                {
                    return mHoverboard;
                }
            }

            public override string Name
            {
                get
                {
                    return Localization.LocalizeString(mActor.IsFemale, "Gameplay/Actors/Postures:RidingHoverboard");
                }
            }

            /// <summary>
            /// A sim carrying a holo pet can mount. Otherwise the base rules decide.
            /// </summary>
            public override bool Compatible(Posture currentPosture)
            {
                if (currentPosture.Satisfies(CommodityKind.CarryingHoloPet, null))
                {
                    return true;
                }

                return base.Compatible(currentPosture);
            }

            public override bool Implicit
            {
                get { return (!kDebug); }
            }

            protected override void PopulateInteractions()
            {
            }

            /// <summary>
            /// Satisfies only TargetInInventory, and PreferIfCurrentPosture while the sim is
            /// already riding. Every other commodity scores 0.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                switch (condition)
                {
                    case CommodityKind.TargetInInventory:
                        return 1f;

                    case CommodityKind.PreferIfCurrentPosture:
                        if (mActor.Posture is RidingHoverboardPosture)
                        {
                            return 1f;
                        }
                        return 0f;
                }

                return 0f;
            }

            public override bool Satisfies(PreconditionOptions options, IGameObject target, CommodityKind requiredCheck)
            {
                // A check with no options and no required commodity counts as met, so plain
                // routing does not force a dismount.
                if ((options == null) && (requiredCheck == CommodityKind.None))
                {
                    return true;
                }

                return base.Satisfies(options, target, requiredCheck);
            }

            public override InteractionInstance GetTransition(
                InteractionInstance interaction
                )
            {
                // Interactions aimed at the sim itself, other than route-from-inventory ones, use
                // the standing transition, which here is null.
                if (interaction.Target == mActor)
                {
                    if (!(interaction is IRouteFromInventoryOrSelfWithoutCarrying))
                    {
                        return this.GetStandingTransition();
                    }
                }
                // With no posture preconditions, no transition is needed.
                if (interaction.PosturePreconditions == null)
                {
                    return null;
                }
                return FindTransitionInteraction(interaction, CommodityKind.None);
            }

            public override InteractionInstance GetStandingTransition()
            {
                return null;
            }

            public override ScriptPosture GetSacsPostureParameter()
            {
                return ScriptPosture.Hoverboard;
            }

            /// <summary>
            /// Reset releases everything through CleanUpPosture and returns no posture.
            /// </summary>
            public override Posture OnReset(IGameObject objectBeingReset)
            {
                CleanUpPosture();
                return null;
            }

            /// <summary>
            /// The mIsExiting guard keeps the exit roll and cleanup to one run, however many times
            /// the posture exits.
            /// </summary>
            public override void OnExitPosture()
            {
                if (!mIsExiting)
                {
                    mIsExiting = true;

                    if (CurrentStateMachine != null)
                    {
                        int fbSkillLevel = mActor.SkillManager.GetSkillLevel(SkillNames.Future);
                        // A sim without the Future skill reports -1, which is read as level 0 so
                        // that it can index the chance arrays.
                        if (fbSkillLevel == -1)
                        {
                            fbSkillLevel = 0; // level 0
                        }

                        float fallChance = kFallChance[fbSkillLevel];
                        float trickChance = kTrickChance[fbSkillLevel];

                        if (mActor.TraitManager.HasElement(TraitNames.Clumsy))
                        {
                            fallChance += kAdditionalFallChanceIfClumsy;
                        }

                        // Fall is checked first, and a pregnant sim never falls but still gets the
                        // trick roll. For example, a level 3 clumsy sim has a 60 fall chance, then
                        // 10 for a trick, and otherwise does a normal exit.
                        if (RandomUtil.RandomChance(fallChance) && !mActor.SimDescription.IsPregnant)
                        {
                            CurrentStateMachine.RequestState(true, "x", "Exit Fail");
                        }
                        else if (RandomUtil.RandomChance(trickChance))
                        {
                            CurrentStateMachine.RequestState(true, "x", "Exit Trick");
                        }
                        else
                        {
                            CurrentStateMachine.RequestState(true, "x", "Exit Normal");
                        }
                    }

                    CleanUpPosture();
                }
            }

            public override void Shoo(bool yield, List<Sim> shooedSims)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            /// <summary>
            /// Undoes the constructor. It stops the effect, frees the board, returns it to the
            /// inventory, disposes the state machine, stops skill gain, sends the ride events and
            /// drops the hoverboard walk styles.
            /// </summary>
            private void CleanUpPosture()
            {
                StopFX(null, null);

                if (mHoverboard.IsActorUsingMe(mActor))
                {
                    mHoverboard.RemoveFromUseList(mActor);
                }

                mHoverboard.SetGeometryState("onSurface");
                mHoverboard.UnParent();
                mHoverboard.RemoveFromWorld();

                // Adding to the inventory raises the board's add handler, which clears the use
                // flag, so the flag is set again afterwards and the choice survives the ride.
                if (!mActor.Inventory.Contains(mHoverboard))
                {
                    mActor.Inventory.TryToAdd(mHoverboard);
                    mHoverboard.UsingHoverboardAlways = true;
                }

                if (CurrentStateMachine != null)
                {
                    CurrentStateMachine.RemoveAllEventHandlers();
                    CurrentStateMachine.Dispose();
                    CurrentStateMachine = null;
                }

                if (mActor.SimRoutingComponent != null)
                {
                    mActor.SimRoutingComponent.OnRouteActionsFinished -= OnSimRouteActionsFinished;
                }

                EventTracker.SendEvent(EventTypeId.kRideHoverboard, mActor);

                mActor.SkillManager.StopSkillGain(SkillNames.Future);

                // Elapsed hours since the ride began, for example 0.5 after thirty sim minutes,
                // reported as an incremental ride-hours event.
                float lengthOfTimeInHours = SimClock.ElapsedTime(TimeUnit.Hours, startTime);

                EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kRodeHoverboardHours, mActor, mHoverboard,
                    lengthOfTimeInHours));

                // Both walk styles are released because either the steady or the wobbly one may
                // have been requested.
                mActor.UnrequestWalkStyle(Sim.WalkStyle.RideHoverboard);
                mActor.UnrequestWalkStyle(Sim.WalkStyle.RideHoverboard_Wobbly);
            }

            public override string ToString()
            {
                return "Riding Hoverboard Posture";
            }
            #endregion

            #region Destructor / Disposable pattern
            /// <summary>
            /// The finalizer and Dispose both end in OnSimDestroy. Only the Dispose path suppresses
            /// finalization.
            /// </summary>
            ~RidingHoverboardPosture()
            {
                Dispose(true);
            }

            public void Dispose()
            {
                Dispose(false);
            }

            private void Dispose(bool fromDtor)
            {
                OnSimDestroy();
                if (fromDtor == false)
                {
                    GC.SuppressFinalize(this);
                }
            }

            public override void OnSimDisposed()
            {
                OnSimDestroy();
                base.OnSimDisposed();
            }

            /// <summary>
            /// A teardown that stops the effect with a hard transition and releases the state
            /// machine and route handler, without returning the board to the inventory.
            /// </summary>
            public override void OnSimDestroy()
            {
                if (mHoverboardFX != null)
                {
                    mHoverboardFX.Stop(VisualEffect.TransitionType.HardTransition);
                    mHoverboardFX.Dispose();
                    mHoverboardFX = null;
                }

                if (CurrentStateMachine != null)
                {
                    CurrentStateMachine.RemoveAllEventHandlers();
                    CurrentStateMachine.Dispose();
                    CurrentStateMachine = null;
                }

                if (mActor.SimRoutingComponent != null)
                {
                    mActor.SimRoutingComponent.OnRouteActionsFinished -= OnSimRouteActionsFinished;
                }

                base.OnSimDestroy();
            }
            #endregion
        }
        #endregion

        #region Hoverboard Functions
        /// <summary>
        /// The getter is masked by RestoreUseAfterRouting, but the setter writes the raw field.
        /// </summary>
        public bool UsingHoverboardAlways
        {
            get 
            {
                return (mUsingHoverboardAlways && !mRestoreUseAfterRouting);
            }
            set
            {
                mUsingHoverboardAlways = value;
            }
        }

        public bool UsingHoverboardOnLot
        {
            get
            {
                return (mUsingHoverboardOnLot && !mRestoreUseAfterRouting);
            }
            set
            {
                mUsingHoverboardOnLot = value;                
            }
        }

        /// <summary>
        /// True if either choice is on, unless RestoreUseAfterRouting masks both.
        /// </summary>
        public bool UsingHoverboard
        {
            get 
            {
                return ((mUsingHoverboardAlways || mUsingHoverboardOnLot) && !mRestoreUseAfterRouting);
            }
        }

        /// <summary>
        /// The raw use-always flag, which ignores the RestoreUseAfterRouting mask.
        /// </summary>
        public bool UsingHoverboardWhenPossible
        {
            get
            {
                return mUsingHoverboardAlways;
            }
        }

        public bool RestoreUseAfterRouting
        {
            get
            {
                return mRestoreUseAfterRouting;
            }
            set
            {
                mRestoreUseAfterRouting = value;
            }
        }

        /// <summary>
        /// Maps Future skill onto three bands using kFutureSkillLevelsNeeded. With the defaults,
        /// levels below 4 and an unskilled -1 are poor, 4 to 6 are novice, and 7 or above is
        /// expert. For example, level 5 is novice.
        /// </summary>
        public static SkillLevel GetSkillLevel(Sim actor)
        {
            int fbSkillLevel = actor.SkillManager.GetSkillLevel(SkillNames.Future);

            if (fbSkillLevel < kFutureSkillLevelsNeeded[1])
            {
                return SkillLevel.poor;
            }
            else if (fbSkillLevel < kFutureSkillLevelsNeeded[2])
            {
                return SkillLevel.novice;
            }
            else
            {
                return SkillLevel.expert;
            }
        }

        /// <summary>
        /// Clears only the use-always flag of each hoverboard in the inventory, and leaves the
        /// on-lot flag as it is.
        /// </summary>
        public static void StopUsingAnyActiveHoverboards(Sim sim)
        {
            List<Hoverboard> hoverboardList = sim.Inventory.FindAll<Hoverboard>(false);

            foreach (Hoverboard hoverboard in hoverboardList)
            {
                hoverboard.UsingHoverboardAlways = false;
            }
        }
        #endregion
        #region IPlaceableObject
        /// <summary>
        /// Placement properties: it cannot be stowed in the world, but it can go in an inventory
        /// and onto other residential lots.
        /// </summary>
        public bool CanBeStowedInWorld
        {
            get { return false; }
        }

        public bool BeingPlaced
        {
            get
            {
                return mBeingPlaced;
            }
            set
            {
                mBeingPlaced = value;
            }
        }

        public bool Placed
        {
            get
            {
                return mPlaced;
            }
            set
            {
                mPlaced = value;
            }
        }

        public bool CanBePutInInventory
        {
            get { return true; }
        }

        public bool CanBePlacedOnOtherResidentialLots
        {
            get { return true; }
        }

        public void PostPlacedBehavior(Actors.Sim actor)
        {
        }
        #endregion
        #region IHasRouteRadius
        /// <summary>
        /// Pickup routes target the tunable kRouteRadiusToPickUp.
        /// </summary>
        public float CarryRouteToObjectRadius
        {
            get { return kRouteRadiusToPickUp; }
        }
        #endregion
        #region CanProtectFromTheWeather
        /// <summary>
        /// The board counts as weather protection but not temperature protection.
        /// </summary>
        public bool CanProtectFromTheWeather()
        {
            return true;
        }
        #endregion
        #region CanProtectFromTemperature
        public bool CanProtectFromTemperature()
        {
            return false;
        }

        /// <summary>
        /// Passes the requested temperature change through unchanged.
        /// </summary>
        public float GetSimTemperatureChange(Sim sim, float currentTemperature, float desiredChange)
        {
            return desiredChange;
        }
        #endregion
    }
}
