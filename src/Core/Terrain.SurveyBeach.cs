/*
 * Holds terrain-targeted interactions for five activities: building or joining an igloo, starting
 * igloo building autonomously, ending a scuba dive, a lifeguard surveying the beach, and playing
 * in the ocean. The igloo and scuba classes mostly test the click point and choose which
 * interaction or target to run, then hand off to another interaction as a continuation.
 * SurveyBeach routes the lifeguard to the job lot and walks to random points on it. It checks for
 * a sim to save after each walk and queues Rescue or GiveCPR when one is found. Its mRoute field
 * is shared through ILifeguardInteraction, so a route set from outside during a walk is run next.
 * PlayInOcean places a social jig in the sea, routes into the water and loops an animation until a
 * time limit.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.RouteDestinations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
namespace Sims3.Gameplay.Core
{
    public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        public partial class MakeIgloo : InteractionGameObjectHit<Sim, GameObject>
        {
            /// <summary>
            /// Besides the tests, it implements the ask-to-join hooks, so a second sim can be sent
            /// to work on the same igloo another sim is building.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, GameObject, MakeIgloo>, Sim.IAskToJoinCustomIOP, Sim.IAskToJoinCustomTest
            {
                /// <summary>
                /// Terrain targets always pass. An igloo target is refused when it is complete or
                /// melted, when the actor already uses it, or when three or more sims use it. For
                /// example, with two builders the count is 2, below 3, so a third may join; a
                /// fourth is then refused.
                /// </summary>
                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    IIgloo igloo = target as IIgloo;
                    if (igloo != null && (igloo.IsComplete || igloo.IsMelted || (target as GameObject).ActorsUsingMe.Contains(a) || (target as GameObject).ActorsUsingMe.Count >= 3))
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Judges the clicked point itself, so it runs before the object test above. Any
                /// point that is not outside fails with Common_DisallowedInRoom, whatever was hit.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (World.IsPositionOutside(parameters.Hit.mPoint))
                    {
                        GameObjectHitType mType = parameters.Hit.mType;
                        // Object hits are rejected here unless the object is an igloo, so the
                        // Object case in the switch below only ever sees igloos.
                        if (mType == GameObjectHitType.Object && !(parameters.Target is IIgloo))
                        {
                            return InteractionTestResult.GenericBlocked;
                        }
                        // Terrain-like hits fall to the default branch, which checks the point
                        // itself. Walls, water, roofs and fences are refused outright. Invalid
                        // hits and igloo objects skip the point checks, because the igloo already
                        // exists.
                        switch (mType)
                        {
                            default:
                                {
                                    // This route is only used to ask whether the point is
                                    // reachable; it is never planned or run.
                                    Route route = ((Sim)parameters.Actor).CreateRoute();
                                    if (!route.IsPointRoutable(parameters.Hit.mPoint))
                                    {
                                        return InteractionTestResult.Gen_BadTerrainType;
                                    }
                                    LotLocation mLevel = LotLocation.Invalid;
                                    // The floor level comes back through mLevel, so the pool check
                                    // is made on the floor that was hit and not only at ground
                                    // level.
                                    ulong lotLocationAtFloor = World.GetLotLocationAtFloor(parameters.Hit.mPoint, ref mLevel);
                                    if (World.HasPool(lotLocationAtFloor, mLevel))
                                    {
                                        return InteractionTestResult.Gen_BadTerrainType;
                                    }
                                    Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                                    // On residential lots the actor must have been greeted there;
                                    // otherwise building fails with Tuning_LotAvailability.
                                    if (lotAtPoint.IsResidentialLot && !((Sim)parameters.Actor).IsGreetedOnLot(lotAtPoint))
                                    {
                                        return InteractionTestResult.Tuning_LotAvailability;
                                    }
                                    break;
                                }
                            case GameObjectHitType.WallSide:
                            case GameObjectHitType.WallTop:
                            case GameObjectHitType.WaterPool:
                            case GameObjectHitType.WaterPond:
                            case GameObjectHitType.WaterSea:
                            case GameObjectHitType.Roof:
                            case GameObjectHitType.Fence:
                                return InteractionTestResult.Gen_BadTerrainType;
                            case GameObjectHitType.Invalid:
                            case GameObjectHitType.Object:
                                break;
                        }
                        // Only after the hit-specific checks pass does the base definition get its
                        // say.
                        return base.Test(ref parameters, ref greyedOutTooltipCallback);
                    }
                    return InteractionTestResult.Common_DisallowedInRoom;
                }

                /// <summary>
                /// The label depends on the target. A terrain click starts a new igloo. An igloo
                /// with sims using it offers help. An igloo nobody is using offers to resume.
                /// </summary>
                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    string str = "Gameplay/Objects/Beds:MakeIglooInteractionName";
                    IIgloo igloo = target as IIgloo;
                    if (igloo != null)
                    {
                        if ((igloo as GameObject).ActorsUsingMe.Count > 0)
                        {
                            str = "Gameplay/Objects/Beds:MakeIglooHelpInteractionName";
                        }
                        else
                        {
                            str = "Gameplay/Objects/Beds:MakeIglooResumeInteractionName";
                        }
                    }
                    return Localization.LocalizeString(actor.IsFemale, str);
                }

                /// <summary>
                /// The sim already building is the actor when this is an ask-to-join request, and
                /// the target otherwise. The returned pair points MakeIgloo at that sim's igloo, so
                /// the joiner works on the same object. It relies on AskToJoinTest having confirmed
                /// that the sim's current interaction is a MakeIgloo with an igloo set.
                /// </summary>
                public InteractionObjectPair GetInteractionForJoin(IActor actor, Sim target, InteractionObjectPair interactionToJoin, bool isAskToJoin)
                {
                    Sim obj = isAskToJoin ? ((Sim)actor) : target;
                    MakeIgloo makeIgloo = (obj.CurrentInteraction as MakeIgloo);
                    IIgloo mIgloo = makeIgloo.mIgloo;
                    return new InteractionObjectPair(MakeIgloo.Singleton, mIgloo as IGameObject);
                }

                /// <summary>
                /// Picks the sim the same way as GetInteractionForJoin. It is true only while that
                /// sim is running MakeIgloo and mIgloo is set, which guards the casts in
                /// GetInteractionForJoin.
                /// </summary>
                public bool AskToJoinTest(Sim actor, Sim target, InteractionObjectPair interaction, bool isAskToJoin)
                {
                    Sim sim = isAskToJoin ? actor : target;
                    MakeIgloo makeIgloo = (sim.CurrentInteraction as MakeIgloo);
                    return makeIgloo != null && makeIgloo.mIgloo != null;
                }
            }
        }

        /// <summary>
        /// A solo interaction that autonomy can choose without any click point; it turns into a
        /// MakeIgloo at the sim's own position.
        /// </summary>
        public class AutonomousMakeIgloo : ImmediateInteraction<Sim, Sim>
        {
            private class Definition : SoloSimInteractionDefinition<AutonomousMakeIgloo>
            {
                /// <summary>
                /// Offered only while the actor's current lot has fewer igloos than
                /// MakeIgloo.kNumIgloosToDisallowAutonomy. If that constant were 2, a lot with one
                /// igloo would allow it and a lot with two would not.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return Queries.CountObjects<IIgloo>(a.LotCurrent) < MakeIgloo.kNumIgloosToDisallowAutonomy;
                }
            }

            public static ISoloInteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // MakeIgloo targets the terrain singleton and is given a made-up Terrain hit at
                // the actor's position, so it sees the same data as a player click on that spot.
                // Priority, autonomy and cancellability carry over from this interaction.
                MakeIgloo makeIgloo = MakeIgloo.Singleton.CreateInstance(Terrain.Singleton, base.Actor, GetPriority(), Autonomous, base.CancellableByPlayer) as MakeIgloo;
                makeIgloo.Hit = new GameObjectHit(GameObjectHitType.Terrain);
                makeIgloo.Hit.mPoint = base.Actor.Position;
                return base.Actor.InteractionQueue.PushAsContinuation(makeIgloo, false);
            }
        }

        /// <summary>
        /// Gives the player a terrain click target that ends a dive, by handing off to the Scuba
        /// EndScubaDive interaction.
        /// </summary>
        public class EndScubaDiveProxy : InteractionGameObjectHit<Sim, GameObject>
        {
            private sealed class Definition : InteractionDefinition<Sim, GameObject, EndScubaDiveProxy>, IScubaDivingInteractionDefinition
            {
                /// <summary>
                /// Passes only for terrain hits that resolve to a lot flagged IsDivingLot. A
                /// missing lot, any other hit type, or a lot that is not a diving lot all fail with
                /// Def_TestFailed.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (parameters.Hit.mType == GameObjectHitType.Terrain)
                    {
                        LotLocation mLevel = LotLocation.Invalid;
                        ulong lotLocation = World.GetLotLocation(parameters.Hit.mPoint, ref mLevel);
                        Lot lot = LotManager.GetLot(lotLocation);
                        if (lot != null && lot.IsDivingLot)
                        {
                            return base.Test(ref parameters, ref greyedOutTooltipCallback);
                        }
                    }
                    return InteractionTestResult.Def_TestFailed;
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only a sim whose current posture is ScubaDiving sees this option.
                    return a.Posture is ScubaDiving;
                }

                protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Actors/Sim/EndScubaDive:InteractionName");
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // EndScubaDive targets the actor itself. The result of TryPushAsContinuation
                // becomes the result of Run, so a failed push reports failure.
                InteractionInstance continuation = Sims3.Gameplay.Scuba.EndScubaDive.Singleton.CreateInstance(base.Actor, base.Actor, GetPriority(), Autonomous, base.CancellableByPlayer);
                return base.Actor.InteractionQueue.TryPushAsContinuation(this, continuation);
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_return_to_surface", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)), ThumbnailSize.Medium);
            }
        }

        /// <summary>
        /// Keeps an on-duty lifeguard at work. It routes them to their job lot, walks them between
        /// random spots there and repeatedly checks the job for a sim who needs saving.
        /// </summary>
        public sealed class SurveyBeach : TerrainInteraction, ITakeSimToWorkLocation, Sims3.Gameplay.ActiveCareer.ActiveCareers.ILifeguardInteraction
        {
            private sealed class Definition : InteractionDefinition<Sim, Terrain, SurveyBeach>
            {
                /// <summary>
                /// Requires a Lifeguard occupation with a current job. A terrain click must land on
                /// that job's lot. An Invalid hit, which carries no click point, passes without a
                /// lot check. Every other case fails with Def_TestFailed.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Sim sim = parameters.Actor as Sim;
                    Occupation occupation = sim.Occupation;
                    if (occupation != null && occupation is Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard && occupation.CurrentJob != null)
                    {
                        if (parameters.Hit.mType == GameObjectHitType.Terrain)
                        {
                            LotLocation mLevel = LotLocation.Invalid;
                            ulong lotLocation = World.GetLotLocation(parameters.Hit.mPoint, ref mLevel);
                            Lot lot = LotManager.GetLot(lotLocation);
                            if (lot != null && occupation.CurrentJob.Lot == lot)
                            {
                                return base.Test(ref parameters, ref greyedOutTooltipCallback);
                            }
                        }
                        else if (parameters.Hit.mType == GameObjectHitType.Invalid)
                        {
                            return base.Test(ref parameters, ref greyedOutTooltipCallback);
                        }
                    }
                    return InteractionTestResult.Def_TestFailed;
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Always true, because every condition lives in the parameter-based test
                    // above.
                    return true;
                }
            }

            /// <summary>
            /// The job lot, captured when Run starts; SurveyLot draws its random walking points
            /// from it.
            /// </summary>
            private Lot mLot;

            /// <summary>
            /// Set while look-ats are disabled, so that Cleanup can re-enable them if the
            /// interaction ends before Run reaches its own re-enable.
            /// </summary>
            private bool mLookatsDisabled;

            /// <summary>
            /// Both the route loops in this class and the ILifeguardInteraction.CurrentRoute
            /// property read and write this field. A loop empties it before each DoRoute, so a
            /// route stored here during a walk is run as the next leg.
            /// </summary>
            public Route mRoute;

            /// <summary>
            /// Read and written only through ILifeguardInteraction.CurrentWalkStyle.
            /// </summary>
            public Sim.WalkStyle mCurrentWalkstyle;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// A 64-bit hash of the icon name, computed once and used as the instance part of the
            /// icon's resource key.
            /// </summary>
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_lifeguard_survey_beach");

            public void SetTakingSimToWork()
            {
            }

            /// <summary>
            /// Reports true for every instance; SetTakingSimToWork above keeps no state.
            /// </summary>
            public bool IsTakingSimToWork()
            {
                return true;
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)), ThumbnailSize.Small);
            }

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                Sim actor = parameters.Actor as Sim;
                // One tone per walk style (walk, run and lifeguard run) lets the player choose how
                // the lifeguard moves. The tones are set before base.Init runs.
                Tone[] tones = new Tone[3]
                {
				    new Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.GoHereLifeguardTone(actor, Sim.WalkStyle.Walk),
				    new Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.GoHereLifeguardTone(actor, Sim.WalkStyle.Run),
				    new Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.GoHereLifeguardTone(actor, Sim.WalkStyle.LifeguardRun)
                };
                SetAvailableTones(tones);
                base.Init(ref parameters);
            }

            protected override bool Run()
            {
                // Without a job lot there is nowhere to survey, so Run fails before StandardEntry
                // and before any outfit change.
                if (base.Actor.Occupation == null || base.Actor.Occupation.CurrentJob == null || base.Actor.Occupation.CurrentJob.Lot == null)
                {
                    return false;
                }
                mLot = base.Actor.Occupation.CurrentJob.Lot;
                base.Actor.Occupation.EnsureSimHasOccupationOutfit();
                // A standing sim changes into the work outfit at once with a spin. In any other
                // posture, the category is only stored for use when the sim routes off the lot.
                if (base.Actor.Posture == base.Actor.Standing)
                {
                    base.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork);
                }
                else
                {
                    OutfitCategories toCategory;
                    base.Actor.GetOutfitForClothingChange(Sim.ClothesChangeReason.GoingToWork, out toCategory);
                    base.Actor.OutfitCategoryToUseForRoutingOffLot = toCategory;
                }
                // The trip to the job lot is skipped when the sim is already on it.
                if (base.Actor.LotCurrent != mLot)
                {
                    mRoute = base.Actor.CreateRoute();
                    mRoute.SetOption(Route.RouteOption.DebugOffLotToLotIndoorPreferred, true);
                    mRoute.SetRouteMetaType(Route.RouteMetaType.EnteringLot);
                    // The route plans to the lot first. If that fails, each Shell on the lot is
                    // tried in turn, stopping at the first route that plans. If none succeeds,
                    // mRoute keeps the last failed attempt and the loop below still tries it.
                    mLot.PlanToLotEx(mRoute);
                    if (!mRoute.PlanResult.Succeeded())
                    {
                        foreach (Shell @object in mLot.GetObjects<Shell>())
                        {
                            mRoute = @object.GetRouteToShell(base.Actor);
                            if (mRoute.PlanResult.Succeeded())
                            {
                                break;
                            }
                        }
                    }
                    // The tone is active during the trip, so the chosen walk style applies to it.
                    ActivateTone();
                    bool flag = false;
                    // The loop clears mRoute before each DoRoute, so any route set through
                    // CurrentRoute during the walk becomes the next leg. The flag holds the result
                    // of the last leg only.
                    while (mRoute != null)
                    {
                        Route route = mRoute;
                        mRoute = null;
                        flag = base.Actor.DoRoute(route);
                    }
                    // A failed final leg ends Run here, before StandardEntry, so no survey
                    // animation or commodity updates start.
                    if (!flag)
                    {
                        return false;
                    }
                    DeactivateTone();
                }
                StandardEntry();
                BeginCommodityUpdates();
                Vector3 destination = Destination;
                int num = 0;
                base.Actor.LookAtManager.DisableLookAts();
                mLookatsDisabled = true;
                // Up to three tries to reach a first spot. A clicked Destination is tried first;
                // otherwise a random ocean-type position on the job lot is drawn.
                for (; num < 3; num++)
                {
                    if (destination == Vector3.Invalid)
                    {
                        destination = mLot.GetRandomPosition(false, true, TerrainType.Ocean, new sbyte[1]);
                    }
                    Vector3 forwardVector = base.Actor.ForwardVector;
                    FindGoodLocationBooleans flags = FindGoodLocationBooleans.IgnoreAdmittance | FindGoodLocationBooleans.InPlacementMode;
                    // FindGoodLocationNearby adjusts destination and forwardVector in place. It
                    // ignores admittance and searches in placement mode, with a zero radius
                    // argument.
                    GlobalFunctions.FindGoodLocationNearby(base.Actor, ref destination, ref forwardVector, 0f, GlobalFunctions.FindGoodLocationStrategies.All, flags);
                    mRoute = base.Actor.RoutingComponent.CreateRoute();
                    mRoute.ClearDestinationList();
                    PointDestination pointDestination = new PointDestination();
                    pointDestination.mPoint = destination;
                    pointDestination.mFacingDirection = forwardVector;
                    mRoute.AddDestination(pointDestination);
                    // On the first route that plans, the sim walks there under the tone and the
                    // tries stop. On failure the point is reset to Invalid, so the next try draws
                    // a random point even if the first was a clicked one. After three failures the
                    // survey still starts where the sim stands.
                    if (mRoute.Plan().Succeeded())
                    {
                        ActivateTone();
                        while (mRoute != null)
                        {
                            Route route2 = mRoute;
                            mRoute = null;
                            base.Actor.DoRoute(route2);
                        }
                        DeactivateTone();
                        break;
                    }
                    destination = Vector3.Invalid;
                }
                // A RescueCheck runs once before the loop, so a sim already in trouble is handled
                // without waiting for a walk.
                EnterStateMachine("LifeguardSurveyBeach", "enter", "x");
                AnimateSim("routing");
                RescueCheck(mCurrentStateMachine);
                // succeeded starts true only if RescueCheck already added Finished. The loop runs
                // only when the actor has no exit reason matching ExitReason.Default, and its
                // result then replaces succeeded.
                bool succeeded = base.Actor.HasExitReason(ExitReason.Finished);
                if (!base.Actor.HasExitReason(ExitReason.Default))
                {
                    succeeded = DoLoop(ExitReason.Default, SurveyLot, mCurrentStateMachine);
                }
                AnimateSim("exit");
                // Look-ats are restored and the flag is cleared together, so Cleanup does not
                // enable them a second time.
                base.Actor.LookAtManager.EnableLookAts();
                mLookatsDisabled = false;
                EndCommodityUpdates(succeeded);
                StandardExit();
                return succeeded;
            }

            /// <summary>
            /// One pass of the survey loop: try up to three random spots on the job lot, walk to
            /// the first one that plans, then run RescueCheck. A pass with no reachable spot leaves
            /// the sim in place but still checks.
            /// </summary>
            public void SurveyLot(StateMachineClient smc, LoopData ld)
            {
                Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard lifeguard = base.Actor.Occupation as Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard;
                // Finished is added and this call returns at once. The loop ends after it
                // returns.
                if (lifeguard == null || lifeguard.CurrentJob == null)
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                    return;
                }
                // This mirrors the retry in Run, but every try draws a fresh random point, because
                // there is no clicked destination here.
                for (int i = 0; i < 3; i++)
                {
                    Vector3 forwardVector = base.Actor.ForwardVector;
                    Vector3 destination = mLot.GetRandomPosition(false, true, TerrainType.Ocean, new sbyte[1]);
                    FindGoodLocationBooleans flags = FindGoodLocationBooleans.IgnoreAdmittance | FindGoodLocationBooleans.InPlacementMode;
                    GlobalFunctions.FindGoodLocationNearby(base.Actor, ref destination, ref forwardVector, 0f, GlobalFunctions.FindGoodLocationStrategies.All, flags);
                    mRoute = base.Actor.RoutingComponent.CreateRoute();
                    mRoute.ClearDestinationList();
                    PointDestination pointDestination = new PointDestination();
                    pointDestination.mPoint = destination;
                    pointDestination.mFacingDirection = forwardVector;
                    mRoute.AddDestination(pointDestination);
                    if (mRoute.Plan().Succeeded())
                    {
                        ActivateTone();
                        while (mRoute != null)
                        {
                            Route route = mRoute;
                            mRoute = null;
                            base.Actor.DoRoute(route);
                        }
                        DeactivateTone();
                        break;
                    }
                }
                RescueCheck(smc);
            }

            /// <summary>
            /// Switches the animation to "survey" and then asks the BeachSurvey job for a sim to
            /// save. Every path that returns early or finds a sim moves the animation back to
            /// "routing".
            /// </summary>
            public void RescueCheck(StateMachineClient smc)
            {
                smc.RequestState("x", "survey");
                Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.BeachSurvey beachSurvey = base.Actor.Occupation.CurrentJob as Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.BeachSurvey;
                ulong simToRescueId = 0uL;
                // When the job is not a BeachSurvey, no sim can be found, so Finished stops the
                // survey loop.
                if (beachSurvey == null)
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                    smc.RequestState("x", "routing");
                    return;
                }
                // With no sim to save, the animation returns to routing and the loop goes on to
                // the next pass.
                if (!beachSurvey.GetSimToRescue(ref simToRescueId))
                {
                    smc.RequestState("x", "routing");
                    return;
                }
                // If the id resolves to no created sim, nothing more is requested: no state change
                // and no exit reason, so the loop continues.
                Sim createdSim = SimDescription.GetCreatedSim(simToRescueId);
                if (createdSim != null)
                {
                    // The reaction depends on what the found sim is doing. PanicAttack gets
                    // Rescue, FakeInjury gets GiveCPR, and any other interaction gets no
                    // continuation. Both continuations target the found sim.
                    smc.RequestState("x", "spot");
                    if (createdSim.CurrentInteraction is Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.PanicAttack)
                    {
                        Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.Rescue rescue = Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.Rescue.Singleton.CreateInstance(createdSim, base.Actor, GetPriority(), Autonomous, base.CancellableByPlayer) as Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.Rescue;
                        base.Actor.InteractionQueue.PushAsContinuation(rescue, false);
                    }
                    else if (createdSim.CurrentInteraction is Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.FakeInjury)
                    {
                        Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.GiveCPR continuation = Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.GiveCPR.Singleton.CreateInstance(createdSim, base.Actor, GetPriority(), Autonomous, base.CancellableByPlayer) as Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.GiveCPR;
                        base.Actor.InteractionQueue.PushAsContinuation(continuation, false);
                    }
                    smc.RequestState("x", "routing");
                    // Finished ends the survey loop, so Run exits and any queued Rescue or GiveCPR
                    // continuation runs next.
                    base.Actor.AddExitReason(ExitReason.Finished);
                }
            }

            public override void Cleanup()
            {
                // LifeguardRunRouteCallback is removed from the routing component's travelling
                // events, and look-ats are restored if Run exited while they were still disabled.
                base.Actor.RoutingComponent.RemoveTravellingEventCallback(LifeguardRunRouteCallback);
                if (mLookatsDisabled)
                {
                    base.Actor.LookAtManager.EnableLookAts();
                }
                base.Cleanup();
            }

            public void LifeguardRunRouteCallback(RouteEvent re, Sim.WalkStyle walkStyle)
            {
                // Both parameters are ignored; every call plays the lifeguard run reactions for
                // the actor.
                Sims3.Gameplay.ActiveCareer.ActiveCareers.Lifeguard.PlayLifeguardRunReactions(base.Actor);
            }

            /// <summary>
            /// An explicit interface property over mRoute. Setting it while one of the route loops
            /// is walking queues that route as the next leg.
            /// </summary>
            Route Sims3.Gameplay.ActiveCareer.ActiveCareers.ILifeguardInteraction.CurrentRoute
            {
                get
                {
                    return mRoute;
                }
                set
                {
                    mRoute = value;
                }
            }

            /// <summary>
            /// An explicit interface property over mCurrentWalkstyle, so lifeguard code can read
            /// and change it through ILifeguardInteraction.
            /// </summary>
            Sim.WalkStyle Sims3.Gameplay.ActiveCareer.ActiveCareers.ILifeguardInteraction.CurrentWalkStyle
            {
                get
                {
                    return mCurrentWalkstyle;
                }
                set
                {
                    mCurrentWalkstyle = value;
                }
            }
        }

        public partial class PlayInOcean : TerrainInteraction, ITransitionForcesGetOutIntoWater
        {
            private const FindGoodLocationBooleans kFglFlags = FindGoodLocationBooleans.InPlacementMode;

            private const GlobalFunctions.FindGoodLocationStrategies kFglStrategies = GlobalFunctions.FindGoodLocationStrategies.All;

            /// <summary>
            /// The two-person jig placed in the ocean. It marks where the sim plays, and Cleanup
            /// destroys it whether or not Run succeeds.
            /// </summary>
            public SocialJigTwoPerson mJig;

            /// <summary>
            /// Set through SetDestination. Run uses it instead of the clicked Destination when the
            /// definition's mAutonomyCall is true.
            /// </summary>
            private Vector3 mDestination;

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                // The clicked point is stored before base.Init, as the destination for
                // player-directed calls.
                Destination = parameters.Hit.mPoint;
                base.Init(ref parameters);
            }

            protected override bool Run()
            {
                // A sim carrying a child is first given a PutDownChild at CriticalNPCBehavior
                // priority as the next interaction. If that cannot be queued, Run fails.
                if (base.Actor.Posture is CarryingChildPosture carryingChildPosture && carryingChildPosture.Child.SimDescription != null)
                {
                    InteractionInstance interactionInstance = PutDownChild.Singleton.CreateInstance(carryingChildPosture.Child, base.Actor, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), isAutonomous: false, cancellableByPlayer: true);
                    if (!base.Actor.InteractionQueue.AddNext(interactionInstance))
                    {
                        return false;
                    }
                }
                // If the actor is still carrying a child with a description here, Run returns
                // false rather than entering the water.
                if (base.Actor.Posture is CarryingChildPosture && (base.Actor.Posture as CarryingChildPosture).Child.SimDescription != null)
                {
                    return false;
                }
                Definition definition = InteractionDefinition as Definition;
                Vector3 vector = default(Vector3);
                // Autonomous calls use the point given through SetDestination; player calls use
                // the clicked Destination.
                vector = ((!definition.mAutonomyCall) ? Destination : mDestination);
                mJig = TryPlaceJig(vector, new ObjectGuid[1]
                {
                base.Actor.ObjectId
                });
                // With no jig, only player-directed calls show the notice. Both kinds of call play
                // the route-failure reaction and fail.
                if (mJig == null)
                {
                    if (!definition.mAutonomyCall)
                    {
                        base.Actor.ShowTNSIfSelectable(TNSNames.CouldNotPlaceJigInOcean, base.Actor, base.Actor, base.Actor);
                    }
                    base.Actor.PlayRouteFailure();
                    return false;
                }
                // The sim first routes to the point as if to a sea fishing spot. A failure returns
                // false, and the jig is removed later in Cleanup.
                if (!FishHere.RouteToFishingLocation(vector, base.Actor, GameObjectHitType.WaterSea, 0uL))
                {
                    return false;
                }
                // A second route, into the water to the jig, must also plan. Otherwise the same
                // notice and failure reaction as above apply.
                Route succeededPlanRouteToOcean = GetSucceededPlanRouteToOcean(base.Actor, mJig, true);
                if (succeededPlanRouteToOcean == null)
                {
                    if (!definition.mAutonomyCall)
                    {
                        base.Actor.ShowTNSIfSelectable(TNSNames.CouldNotPlaceJigInOcean, base.Actor, base.Actor, base.Actor);
                    }
                    base.Actor.PlayRouteFailure();
                    return false;
                }
                // The swim outfit goes on before the walk. Placement-mode steering set here stays
                // on until Cleanup turns it off.
                base.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSwim);
                base.Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.PlacementMode, true);
                if (!base.Actor.DoRoute(succeededPlanRouteToOcean))
                {
                    return false;
                }
                if (base.Actor.IsSimBot)
                {
                    // A SimBot is given a short-out interaction after reaching the water, and Run
                    // fails without playing.
                    OccultFrankenstein.PushFrankensteinShortOut(base.Actor);
                    return false;
                }
                StandardEntry(false);
                // The old JoinOcean is removed before the new one is added, so the actor offers it
                // only once; Cleanup removes it again.
                base.Actor.RemoveInteractionByType(typeof(JoinOcean.Definition));
                base.Actor.AddInteraction(JoinOcean.Singleton);
                BeginCommodityUpdates();
                if (base.Actor.SimDescription.IsPlantSim)
                {
                    // Plant sims gain hygiene at kPlayInOceanPlantSimWaterGain for the whole
                    // session; the delta is removed after the loop.
                    AddMotiveDelta(CommodityKind.Hygiene, kPlayInOceanPlantSimWaterGain);
                }
                EnterStateMachine("playinocean", "Enter", "x");
                AnimateSim("PlaySolo");
                // The result of DoLoop is ignored. However the loop ends, the kPlayInOcean event
                // is sent, commodities end as succeeded and Run returns true.
                DoLoop(ExitReason.Default, PlaySoloDelegate, mCurrentStateMachine);
                Sims3.Gameplay.EventSystem.EventTracker.SendEvent(Sims3.Gameplay.EventSystem.EventTypeId.kPlayInOcean, base.Actor);
                AnimateSim("Exit");
                EndCommodityUpdates(succeeded: true);
                RemoveMotiveDelta(CommodityKind.Hygiene);
                StandardExit(false, false);
                return true;
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_play_in_ocean", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)), ThumbnailSize.Medium);
            }

            private void PlaySoloDelegate(StateMachineClient smc, LoopData loopData)
            {
                // Once the loop's lifetime reaches kPlayInOceanLoopLength, Finished ends the loop.
                // If the constant were 30, a lifetime of 29 keeps playing and 30 stops.
                if (loopData.mLifeTime >= kPlayInOceanLoopLength)
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// The only way to set mDestination, the point used when the definition marks the call
            /// as autonomous.
            /// </summary>
            public void SetDestination(Vector3 destination)
            {
                mDestination = destination;
            }

            public override void Cleanup()
            {
                // Runs after every exit from Run, early or not. It undoes placement steering and
                // the JoinOcean offer, then destroys the jig if one was placed.
                base.Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.PlacementMode, false);
                base.Actor.RemoveInteractionByType(typeof(JoinOcean.Definition));
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                base.Cleanup();
            }
        }
    }
}
