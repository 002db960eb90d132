/*
 * Lets a Sim lie on a temporary beach towel as a posture, with the interactions that create the
 * towel, enter it and leave it. EnterBeachTowel spawns a towel out of world, places it near the
 * clicked point or the Sim, routes the Sim onto it, then builds a BeachTowelPosture on the same
 * animation state machine and idles it. While the posture lasts, its PostureSwitcher raises
 * OnSwitchPosture, which SwitchPosture answers by queueing a hidden ToggleIdlePose; state-entered
 * handlers keep mIsOnBack in step with the pose actually playing. ExitBeachTowel plays the exit
 * animation and pops the posture, and OnExitPosture then stops the switcher and destroys the
 * towel, so each towel lives only as long as one posture. AutonomousEnterBeachTowel is a
 * self-targeted entry point that queues EnterBeachTowel at the Sim's own position on beach lots.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using static Sims3.SimIFace.Simulator;

namespace Sims3.Gameplay.Objects.Island
{
    /// <summary>
    /// Posture of one Sim on one towel; the towel and Sim are kept as a guid and a description ID
    /// and resolved lazily, so the posture can be rebuilt from persisted fields alone.
    /// </summary>
    public class BeachTowelPosture : Posture
    {
        /// <summary>
        /// Static, so every towel posture hands this same tuning object to its PostureSwitcher.
        /// </summary>
        [Tunable, TunableComment("Pets will switch between the sitting and "
            + "laydown on surface postures based on these tunable values.")]
        private static PostureSwitcherTuning kPostureSwitcherTuning =
            new PostureSwitcherTuning();

        /// <summary>
        /// Requested by Idle and ToggleIdlePose for the back pose; entering it sets mIsOnBack
        /// through OnBackStateEntered.
        /// </summary>
        public static readonly string kJazzStateOnBack = "Idle On Back";

        /// <summary>
        /// Requested for the front pose. Entering it does not clear mIsOnBack, because the front
        /// handler listens to kJazzStateBridgeOrigin instead.
        /// </summary>
        public static readonly string kJazzStateOnFront = "Idle On Front";

        /// <summary>
        /// The state whose entry clears mIsOnBack. The same name is the bridge origin state in Idle
        /// and the state EnterBeachTowel.Run animates into before the posture exists.
        /// </summary>
        public static readonly string kJazzStateBridgeOrigin = "On Front";

        /// <summary>
        /// Persisted handle to the towel; the Towel property resolves it into mTowel when the
        /// non-persisted cache is empty.
        /// </summary>
        private ObjectGuid mTowelGuid = ObjectGuid.InvalidObjectGuid;

        /// <summary>
        /// Persisted key that the ContainedSim property looks up with SimDescription.Find.
        /// </summary>
        private ulong mContainedSimID;

        /// <summary>
        /// Set when the posture is constructed; minutes since this time gate the standing
        /// transition and the autonomy multiplier against BeachTowel.kStayInTowlPostureTime.
        /// </summary>
        private DateAndTime mStartPostureTimeStamp = DateAndTime.Invalid;

        /// <summary>
        /// Cache only, not persisted; Towel refills it on demand.
        /// </summary>
        [Persistable(false)]
        private BeachTowel mTowel;

        /// <summary>
        /// Cache only, not persisted; ContainedSim refills it on demand.
        /// </summary>
        [Persistable(false)]
        private Sim mContainedSim;

        /// <summary>
        /// Set to null by OnReset and OnExitPosture after it is stopped and unhooked, so every use
        /// checks for null first.
        /// </summary>
        private PostureSwitcher mPostureSwitcher;

        /// <summary>
        /// Changed only by the state-entered handlers, so it reflects the last state reached, not
        /// the last one requested.
        /// </summary>
        private bool mIsOnBack;

        /// <summary>
        /// Set once the pose is toggled by something other than the switcher; nothing here clears
        /// it, so Idle stops resetting the monitor for the rest of the posture.
        /// </summary>
        private bool mPostureSwitchDisabled;

        public bool IsOnBack => mIsOnBack;

        /// <summary>
        /// Leaves the guid invalid and the timestamp Invalid, with no switcher and no state
        /// handlers registered.
        /// </summary>
        private BeachTowelPosture()
        {
        }

        public BeachTowelPosture(BeachTowel towel, Sim containedSim,
            StateMachineClient smc)
            : base(smc)
        {
            mTowelGuid = towel.ObjectId;
            mContainedSimID = containedSim.SimDescription.SimDescriptionId;
            mStartPostureTimeStamp = SimClock.CurrentTime();
            // Handlers are added to the state machine the entry interaction is already running, so
            // later pose changes on it update mIsOnBack.
            smc.AddPersistentStateEnteredEventHandler
                (kJazzStateOnBack, OnBackStateEntered);
            smc.AddPersistentStateEnteredEventHandler
                (kJazzStateBridgeOrigin, OnFrontStateEntered);
            // ContainedSim resolves through mContainedSimID, so the ID must be assigned above
            // before the switcher is built here.
            mPostureSwitcher = new PostureSwitcher
                (ContainedSim, this, kPostureSwitcherTuning);
            mPostureSwitcher.OnSwitchPosture += SwitchPosture;
        }

        /// <summary>
        /// Left empty, so the posture itself offers no interactions.
        /// </summary>
        protected override void PopulateInteractions()
        {
        }

        /// <summary>
        /// Resolved through Towel on each call, so it can be null if the towel cannot be found.
        /// </summary>
        public override IGameObject Container => Towel;

        /// <summary>
        /// Uses the gendered localized name when the Sim resolves, and the ungendered one
        /// otherwise.
        /// </summary>
        public override string Name
        {
            get
            {
                if (ContainedSim != null)
                {
                    return BeachTowel.LocalizeString
                        (ContainedSim.IsFemale, "RelaxPostureName");
                }
                return BeachTowel.LocalizeString("RelaxPostureName");
            }
        }

        /// <summary>
        /// Returning false keeps the base posture idle logic from running; Idle below drives the
        /// idle states.
        /// </summary>
        public override bool PerformIdleLogic => false;

        /// <summary>
        /// Scores 1 for the BeachTowelPosture commodity, and 1 for IsTarget only when the target is
        /// this towel. For example, IsTarget with some other chair scores 0, as does any other
        /// commodity.
        /// </summary>
        public override float Satisfaction(CommodityKind condition,
            IGameObject target)
        {
            switch (condition)
            {
                case CommodityKind.BeachTowelPosture:
                    return 1f;
                case CommodityKind.IsTarget:
                    if (target == Container)
                    {
                        return 1f;
                    }
                    break;
            }
            return 0f;
        }

        /// <summary>
        /// Keeps the Sim on the towel during the minimum stay unless the player has queued
        /// something. For example, if the stay were 30 minutes and 10 had passed with only
        /// autonomous work queued, this returns null; with a user-directed interaction queued, it
        /// returns an exit.
        /// </summary>
        public override InteractionInstance GetStandingTransition()
        {
            // The sub-priority is the smallest float, so any interaction at UserDirected level or
            // above counts.
            if (SimClock.ElapsedTime(TimeUnit.Minutes,
                    mStartPostureTimeStamp) < BeachTowel.kStayInTowlPostureTime
                && !ContainedSim.InteractionQueue.
                    HasInteractionOfPriorityOrAbove(new InteractionPriority
                        (InteractionPriorityLevel.UserDirected,
                            -3.4028235E+38f)))
            {
                return null;
            }
            return ExitBeachTowel.Singleton.CreateInstance
                (Container, ContainedSim,
                ContainedSim.InheritedPriority(), false, false);
        }

        /// <summary>
        /// Cancelling always exits, with no minimum-stay check.
        /// </summary>
        public override InteractionInstance GetCancelTransition()
        {
            return ExitBeachTowel.Singleton.CreateInstance
                (Container, ContainedSim,
                ContainedSim.InheritedPriority(), false, false);
        }

        public override ScriptPosture GetSacsPostureParameter()
        {
            return ScriptPosture.BeachTowel;
        }

        public override void Shoo(bool yield, List<Sim> shooedSims)
        {
        }

        /// <summary>
        /// After base.Idle, re-requests the pose stored in mIsOnBack and returns a bridge origin on
        /// the posture's own state machine. It falls back to the Sim's bridge origin, or null, when
        /// the towel cannot be resolved.
        /// </summary>
        public override BridgeOrigin Idle()
        {
            base.Idle();
            if (Container is GameObject)
            {
                if (mPostureSwitcher != null && !mPostureSwitchDisabled)
                {
                    // Restarts the switcher's wait each idle, unless a manual toggle has turned
                    // switching off.
                    mPostureSwitcher.ResetMonitor();
                }
                CurrentStateMachine.RequestState("x",
                    IsOnBack ? kJazzStateOnBack : kJazzStateOnFront);
                return new BridgeOrigin(CurrentStateMachine, "x", "On Front");
            }
            if (ContainedSim != null)
            {
                return ContainedSim.BridgeOrigin;
            }
            return null;
        }

        /// <summary>
        /// Tears down the switcher the same way OnExitPosture does, but leaves the towel in place.
        /// The towel is only flagged for reset, and only if this Sim is still using it. Returning
        /// null leaves the Sim without a replacement posture.
        /// </summary>
        public override Posture OnReset(IGameObject objectBeingReset)
        {
            if (mPostureSwitcher != null)
            {
                mPostureSwitcher.StopMonitoring();
                mPostureSwitcher.OnSwitchPosture -= SwitchPosture;
                mPostureSwitcher = null;
            }
            if (Container != null && Container.IsActorUsingMe(ContainedSim))
            {
                Container.SetObjectToReset();
            }
            return null;
        }

        /// <summary>
        /// Unhooks the switcher before anything else, so SwitchPosture cannot queue a toggle during
        /// exit. Then the towel is destroyed, since it exists only for this posture.
        /// </summary>
        public override void OnExitPosture()
        {
            if (mPostureSwitcher != null)
            {
                mPostureSwitcher.StopMonitoring();
                mPostureSwitcher.OnSwitchPosture -= SwitchPosture;
                mPostureSwitcher = null;
            }
            if (Container != null)
            {
                Container.Destroy();
                // Clears the cache so Towel does not hand back the destroyed object; a later
                // lookup goes through mTowelGuid.
                mTowel = null;
            }
            base.OnExitPosture();
        }

        /// <summary>
        /// All posture interactions share the state machine started by EnterBeachTowel, ignoring
        /// the supplied delegate.
        /// </summary>
        public override StateMachineClient GetPostureStateMachine
            (PostureInteractions interaction,
            GetStateMachineDelegate GetInteractionStateMachine)
        {
            return CurrentStateMachine;
        }

        /// <summary>
        /// Reaction overlays, normal socials and routing are all refused while lying on the towel.
        /// </summary>
        public override bool AllowsReactionOverlay()
        {
            return false;
        }

        public override bool AllowsNormalSocials()
        {
            return false;
        }

        public override bool AllowsRouting()
        {
            return false;
        }

        /// <summary>
        /// During the minimum stay, autonomy only scores interactions whose precondition options
        /// ask for the BeachTowelPosture commodity (multiplier 1). Everything else scores 0,
        /// including calls with null options. After the stay, the base multiplier applies.
        /// </summary>
        public override float GetAutonomyScoreMultiplierForInteraction(
            Sim actor, IGameObject target, PosturePreconditionOptionsData options)
        {
            if (SimClock.ElapsedTime(TimeUnit.Minutes, mStartPostureTimeStamp)
                < BeachTowel.kStayInTowlPostureTime)
            {
                if (options != null)
                {
                    foreach (PosturePreconditionSetData current in options.Options)
                    {
                        if (current.Commodity
                            == CommodityKind.BeachTowelPosture)
                        {
                            return 1f;
                        }
                    }
                }
                return 0f;
            }
            return base.GetAutonomyScoreMultiplierForInteraction
                (actor, target, options);
        }

        /// <summary>
        /// Called by the switcher. It queues a hidden, autonomous-priority toggle as the Sim's next
        /// interaction if the queue allows it.
        /// </summary>
        private void SwitchPosture()
        {
            InteractionPriority priority = new InteractionPriority
                (InteractionPriorityLevel.Autonomous);
            var toggle = (BeachTowel.ToggleIdlePose.Singleton.CreateInstance
                (Container, ContainedSim, priority, false, false)
                as BeachTowel.ToggleIdlePose);
            // Marks the toggle as switcher-driven, so ToggleIdlePose below does not disable
            // switching.
            toggle.PushedByPostureSwitcher = true;
            toggle.Hidden = true;
            ContainedSim.InteractionQueue.AddNextIfPossible(toggle);
        }

        public void OnFrontStateEntered(StateMachineClient smc, IEvent evt)
        {
            mIsOnBack = false;
        }

        public void OnBackStateEntered(StateMachineClient smc, IEvent evt)
        {
            mIsOnBack = true;
        }

        /// <summary>
        /// Requests the state opposite to mIsOnBack; the flag itself flips only when the handler
        /// sees the new state entered. Any toggle not pushed by the switcher turns automatic
        /// switching off for the rest of the posture.
        /// </summary>
        public void ToggleIdlePose(bool pushedByPostureSwitcher)
        {
            if (!pushedByPostureSwitcher)
            {
                mPostureSwitchDisabled = true;
                // Called without a null check, so this path relies on the switcher not yet having
                // been torn down by OnReset or OnExitPosture.
                mPostureSwitcher.StopMonitoring();
            }
            CurrentStateMachine.RequestState("x",
                IsOnBack ? kJazzStateOnFront : kJazzStateOnBack);
        }

        /// <summary>
        /// Returns the cached towel, else looks it up by guid and caches it. When the live lookup
        /// fails, the pre-init object is returned without caching, so the next call tries the live
        /// lookup again.
        /// </summary>
        private BeachTowel Towel
        {
            get
            {
                if (mTowel != null)
                {
                    return mTowel;
                }
                mTowel = GameObject.GetObject(mTowelGuid) as BeachTowel;
                if (mTowel == null)
                {
                    return GameObject.GetObjectPreInit(mTowelGuid)
                        as BeachTowel;
                }
                return mTowel;
            }
        }

        /// <summary>
        /// Caches the Sim created from the stored description. Returns null when the description is
        /// missing or no Sim is instantiated; mContainedSim stays null then, so the next call looks
        /// again.
        /// </summary>
        private Sim ContainedSim
        {
            get
            {
                if (mContainedSim != null)
                {
                    return mContainedSim;
                }
                SimDescription simDescription = SimDescription.Find
                    (mContainedSimID);
                if (simDescription != null)
                {
                    mContainedSim = simDescription.CreatedSim;
                }
                return mContainedSim;
            }
        }

        /// <summary>
        /// Terrain interaction that spawns a towel, routes to it and starts BeachTowelPosture.
        /// </summary>
        public class EnterBeachTowel :
            InteractionGameObjectHit<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton =
                new EnterBeachTowel.Definition();

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey
                    ("iq_RelaxBeachTowel", ResourceUtils.
                    ProductVersionToGroupId(ProductVersion.EP10)),
                    ThumbnailSize.Medium);
            }

            /// <summary>
            /// Order matters: the Sim is already on the towel slot before the animation starts. The
            /// posture is built after the Enter animation reaches "On Front".
            /// </summary>
            protected override bool Run()
            {
                // Null covers a failed creation, placement or route; CreateAndRouteToTowel has
                // already destroyed or faded the towel.
                BeachTowel beachTowel = CreateAndRouteToTowel();
                if (beachTowel == null)
                {
                    return false;
                }
                // Only Sims not already in swimwear change outfit.
                if (Actor.CurrentOutfitCategory != OutfitCategories.Swimwear)
                {
                    Actor.SwitchToOutfitWithSpin
                        (Sim.ClothesChangeReason.GoingToSwim,
                        OutfitCategories.Swimwear);
                }
                // The towel is bound as the "Towel" actor before animating, so the Enter animation
                // can reference it.
                EnterStateMachine("BeachTowel", "Enter", "x");
                SetActor("Towel", beachTowel);
                BeginCommodityUpdates();
                AnimateSim("On Front");
                // The state handlers are registered only now, after "On Front" was entered, so
                // mIsOnBack stays at its default false, which matches the front pose.
                BeachTowelPosture posture = new BeachTowelPosture
                    (beachTowel, Actor, mCurrentStateMachine);
                Actor.Posture = posture;
                // Idle requests the front idle state, because mIsOnBack is false.
                Actor.Posture.Idle();
                beachTowel.mContainedSimID = Actor.SimDescription.
                    SimDescriptionId;
                if (ShouldPutUpUmbrella())
                {
                    beachTowel.PutUpUmbrella();
                }
                if (ShouldTurnOnStereo())
                {
                    beachTowel.ShowStereo();
                }
                // Passing true ends the commodity updates as a success.
                EndCommodityUpdates(true);
                return true;
            }

            /// <summary>
            /// Vampires always put the umbrella up. Selectable Sims roll the autonomous chance only
            /// when acting autonomously, and never when player-directed. Non-selectable Sims roll
            /// the NPC chance.
            /// </summary>
            private bool ShouldPutUpUmbrella()
            {
                if (Actor.SimDescription.IsVampire)
                {
                    return true;
                }
                if (Actor.IsSelectable)
                {
                    if (Autonomous)
                    {
                        return RandomUtil.RandomChance
                            (BeachTowel.kChanceAutonomousPutUpUmbrella);
                    }
                }
                else
                {
                    return RandomUtil.RandomChance
                        (BeachTowel.kChanceNPCPutUpUmbrella);
                }
                return false;
            }

            /// <summary>
            /// Same decision as the umbrella without the vampire rule: the autonomous chance for
            /// selectable autonomous Sims, the NPC chance for others, and false for player-directed
            /// selectable Sims.
            /// </summary>
            private bool ShouldTurnOnStereo()
            {
                if (Actor.IsSelectable)
                {
                    if (Autonomous)
                    {
                        return RandomUtil.RandomChance
                            (BeachTowel.kChanceAutonomousTurningOnRadio);
                    }
                }
                else
                {
                    return RandomUtil.RandomChance
                        (BeachTowel.kChanceNPCTurningOnRadio);
                }
                return false;
            }

            /// <summary>
            /// Returns a towel in the world with the Sim routed onto it, or null.
            /// </summary>
            private BeachTowel CreateAndRouteToTowel()
            {
                BeachTowel beachTowel = null;
                // Lifeguards at or above Lifeguard.kCustomLevelForTowel get the lifeguard towel
                // class; everyone else gets the default towel.
                if (Actor.Occupation != null
                    && Actor.Occupation.mCareerGuid == OccupationNames.
                        Lifeguard
                    && Actor.Occupation.Level >= Lifeguard.
                        kCustomLevelForTowel)
                {
                    beachTowel = GlobalFunctions.CreateObjectOutOfWorld
                        ("BeachTowel", ProductVersion.EP10,
                        "Sims3.Gameplay.Objects.Island.BeachTowelLifeguard",
                        null)
                        as BeachTowel;
                }
                else
                {
                    beachTowel = GlobalFunctions.CreateObjectOutOfWorld
                        ("BeachTowel", ProductVersion.EP10) as BeachTowel;
                }
                if (beachTowel != null)
                {
                    Vector3 point = Actor.Position;
                    Vector3 forward = Actor.ForwardVector;
                    // Player-directed entry starts the search from the clicked point; autonomous
                    // entry starts from where the Sim stands.
                    if (!Autonomous)
                    {
                        point = Hit.mPoint;
                    }
                    FindGoodLocationBooleans findGoodLocationBooleans =
                        FindGoodLocationBooleans.CheckRoutingFailures;
                    // Autonomous searches are also held to the Sim's zone; both kinds check
                    // routing failures.
                    if (Autonomous)
                    {
                        findGoodLocationBooleans |=
                            FindGoodLocationBooleans.RestrictToZone;
                    }
                    GlobalFunctions.FindGoodLocationStrategies
                        findGoodLocationStrategies =
                        (GlobalFunctions.FindGoodLocationStrategies.SameLot
                        | GlobalFunctions.FindGoodLocationStrategies.Outdoors);
                    // May move point and forward to a spot that fits the towel on the same lot
                    // outdoors; both are written back through ref.
                    if (GlobalFunctions.FindGoodLocationNearby(beachTowel,
                            ref point, ref forward, 0f,
                            findGoodLocationStrategies,
                            findGoodLocationBooleans))
                    {
                        beachTowel.SetPosition(point);
                        beachTowel.SetForward(forward);
                        beachTowel.AddToWorld();
                        // Added fully transparent, so the towel stays invisible unless the route
                        // below succeeds and fades it in.
                        beachTowel.SetOpacity(0f, 0f);
                        // Children route to a different slot on the towel than other Sims.
                        Slot slot = (Actor.SimDescription.Child
                            ? Slot.RoutingSlotC
                            : Slot.RoutingSlotA);
                        if (Actor.RouteToSlot(beachTowel, slot, true,
                                beachTowel.ObjectId))
                        {
                            beachTowel.FadeIn(true);
                            return beachTowel;
                        }
                        // On a failed route, the towel is faded out and null is returned.
                        beachTowel.FadeOut(true, true);
                    }
                    else
                    {
                        // Only player-directed attempts explain the failed placement with a
                        // notification.
                        if (!Autonomous)
                        {
                            Actor.ShowTNSIfSelectable
                                (TNSNames.CantPlaceBeachTowel, Actor,
                                beachTowel, Actor);
                        }
                        beachTowel.Destroy();
                    }
                }
                return null;
            }

            public class Definition :
                InteractionDefinition<Sim, GameObject, EnterBeachTowel>,
                IRequiresCheckinTerrainInteraction
            {
                /// <summary>
                /// Rejects Sim targets, except a Sim targeting itself autonomously. Also rejects
                /// the towel the Sim is already lying on.
                /// </summary>
                protected override bool Test(Sim a, GameObject target,
                    bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target is Sim
                        && (a != target || isAutonomous == false))
                    {
                        return false;
                    }
                    BeachTowelPosture posture = a.Posture
                        as BeachTowelPosture;
                    if (posture != null && posture.Container == target)
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Autonomous runs pass after the base test. Player-directed runs must also pass
                /// the shared go-here tests and click a point suited to a towel.
                /// </summary>
                public override InteractionTestResult Test
                    (ref InteractionInstanceParameters parameters,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test
                        (ref parameters, ref greyedOutTooltipCallback);
                    if (!IUtil.IsPass(result))
                    {
                        return result;
                    }
                    if (!parameters.Autonomous)
                    {
                        if (Sims3.Gameplay.Core.Terrain.GoHere.
                            SharedGoHereTests(ref parameters) == false)
                        {
                            return InteractionTestResult.GenericFail;
                        }
                        GameObjectHitType type = parameters.Hit.mType;
                        // These hit types are refused outright; any other hit goes through the
                        // point checks below.
                        switch (type)
                        {
                            case GameObjectHitType.Nothing:
                            case GameObjectHitType.PartComposite:
                            case GameObjectHitType.Ground:
                            case GameObjectHitType.NoGoZone:
                            case GameObjectHitType.Water:
                            case GameObjectHitType.Ocean:
                            case GameObjectHitType.Bridge:
                            {
                                return InteractionTestResult.Gen_BadTerrainType;
                            }
                            default:
                            {
                                Lot lotAtPoint = LotManager.GetLotAtPoint
                                    (parameters.Hit.mPoint);
                                // Points on a world lot are refused.
                                if (lotAtPoint != null && lotAtPoint.IsWorldLot)
                                {
                                    return InteractionTestResult.GenericFail;
                                }
                                // Slopes fail with a tooltip explaining why.
                                if (GlobalFunctions.IsPointOnHill
                                    (parameters.Hit.mPoint))
                                {
                                    greyedOutTooltipCallback =
                                        InteractionInstance.
                                        CreateTooltipCallback
                                        (BeachTowel.LocalizeString
                                        (parameters.Actor.IsFemale, "NotOnSlope",
                                        parameters.Actor));
                                    return InteractionTestResult.GenericFail;
                                }
                                // The clicked point must be routable for this actor.
                                Route route = parameters.Actor.
                                    CreateRoute();
                                if (!route.IsPointRoutable
                                        (parameters.Hit.mPoint))
                                {
                                    return InteractionTestResult.
                                        Gen_BadTerrainType;
                                }
                                LotLocation lotLocation = LotLocation.Invalid;
                                ulong lotLocationAtFloor = World.
                                    GetLotLocationAtFloor
                                        (parameters.Hit.mPoint, ref
                                        lotLocation);
                                // Pool tiles are refused.
                                if (World.HasPool(lotLocationAtFloor,
                                        lotLocation))
                                {
                                    return InteractionTestResult.
                                        Gen_BadTerrainType;
                                }
                                // A nonzero interior room ID means the point is indoors, which is
                                // refused.
                                if (World.GetRoomId(lotLocationAtFloor,
                                        lotLocation, eRoomDefinition.
                                        Interior) != 0)
                                {
                                    return InteractionTestResult.
                                        Gen_BadTerrainType;
                                }
                                break;
                            }
                        }
                    }
                    return InteractionTestResult.Pass;
                }

                protected override string GetInteractionName(Sim actor,
                    GameObject target, InteractionObjectPair iop)
                {
                    return BeachTowel.LocalizeString
                        (actor.IsFemale, "EnterTowel");
                }
            }
        }

        /// <summary>
        /// Plays the exit animation and pops BeachTowelPosture; the towel itself is destroyed by
        /// OnExitPosture.
        /// </summary>
        public sealed class ExitBeachTowel : Interaction<Sim, GameObject>
        {
            public static readonly InteractionDefinition Singleton =
                new ExitBeachTowel.Definition();

            /// <summary>
            /// Reports success only if popping actually changed the Sim's posture.
            /// </summary>
            protected override bool Run()
            {
                BeachTowelPosture beachTowelPosture = Actor.Posture
                    as BeachTowelPosture;
                // Umbrella and stereo are put away only when the towel still resolves.
                BeachTowel towel = beachTowelPosture.Container as BeachTowel;
                if (towel != null)
                {
                    towel.PutAwayUmbrella();
                    towel.HideStereo(false);
                }
                Actor.OverlayComponent.StopAllOverlays();
                // "Exit" is played on the posture's own state machine, the one the entry started.
                mCurrentStateMachine = beachTowelPosture.CurrentStateMachine;
                AnimateSim("Exit");
                Actor.PopPosture();
                return Actor.Posture != beachTowelPosture;
            }

            private sealed class Definition :
                InteractionDefinition<Sim, GameObject, ExitBeachTowel>
            {
                /// <summary>
                /// Offered only for the towel the Sim is currently lying on.
                /// </summary>
                protected override bool Test(Sim a, GameObject target,
                    bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    BeachTowelPosture posture = a.Posture
                        as BeachTowelPosture;
                    return posture != null && posture.Container == target;
                }

                protected override string GetInteractionName(Sim actor,
                    GameObject target, InteractionObjectPair iop)
                {
                    return BeachTowel.LocalizeString
                        (actor.IsFemale, "ExitTowel");
                }
            }
        }

        /// <summary>
        /// Self-targeted autonomous entry point that forwards to EnterBeachTowel at the Sim's own
        /// position.
        /// </summary>
        public class AutonomousEnterBeachTowel :
            ImmediateInteraction<Sim, Sim>
        {
            public static ISoloInteractionDefinition Singleton =
                new AutonomousEnterBeachTowel.Definition();

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey
                    ("iq_RelaxBeachTowel",
                        ResourceUtils.ProductVersionToGroupId
                        (ProductVersion.EP10)),
                        ThumbnailSize.Medium);
            }

            /// <summary>
            /// Creates EnterBeachTowel against the terrain with a terrain hit at the Sim's
            /// position, keeping this interaction's priority and flags. It is pushed as a
            /// continuation.
            /// </summary>
            protected override bool Run()
            {
                BeachTowelPosture.EnterBeachTowel enterBeachTowel =
                    (BeachTowelPosture.EnterBeachTowel)BeachTowelPosture.
                    EnterBeachTowel.Singleton.CreateInstance
                    (Terrain.Singleton, Actor, GetPriority(),
                        Autonomous,
                        CancellableByPlayer);
                enterBeachTowel.Hit = new GameObjectHit
                    (GameObjectHitType.Terrain);
                enterBeachTowel.Hit.mPoint = Actor.Position;
                return Actor.InteractionQueue.PushAsContinuation
                    (enterBeachTowel, false);
            }

            private class Definition : SoloSimInteractionDefinition
                <AutonomousEnterBeachTowel>
            {
                /// <summary>
                /// Fails if the current posture already satisfies BeachTowelPosture. On beach
                /// resort lots there must be a resort manager, and Sims who are not checked in pass
                /// only if selectable on a controllable lot. Other lots must be beach venues. In
                /// all cases the lot must hold fewer towels than kNumBeachTowelsToDisallowAutonomy.
                /// </summary>
                protected override bool Test(Sim a, Sim target,
                    bool isAutonomous, ref GreyedOutTooltipCallback
                    greyedOutTooltipCallback)
                {
                    if (a.Posture.Satisfies
                        (CommodityKind.BeachTowelPosture, null))
                    {
                        return false;
                    }
                    Lot lotCurrent = a.LotCurrent;
                    if (lotCurrent.CommercialLotSubType
                        == CommercialLotSubType.kEP10_Beach)
                    {
                        ResortManager resortManager = lotCurrent.ResortManager;
                        if (resortManager == null)
                        {
                            return false;
                        }
                        if (!resortManager.IsCheckedIn(a)
                            && (!a.IsSelectable
                                || lotCurrent.IsControllable == false))
                        {
                            return false;
                        }
                    }
                    else if
                        (lotCurrent.GetMetaAutonomyType != Lot.MetaAutonomyType.
                        BeachVenue)
                    {
                        return false;
                    }
                    // For example, with a limit of 5, a lot holding 4 towels passes and one
                    // holding 5 fails.
                    return (long)Queries.CountObjects<BeachTowel>(a.LotCurrent)
                        < BeachTowel.kNumBeachTowelsToDisallowAutonomy;
                }

                protected override string GetInteractionName(Sim actor,
                    Sim target, InteractionObjectPair iop)
                {
                    return BeachTowel.LocalizeString
                        (actor.IsFemale, "EnterTowel");
                }
            }
        }
    }
}
