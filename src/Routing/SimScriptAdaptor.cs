/*
 * Prepares a Sim for a route and cleans up afterwards. Before the Sim starts following a route, it
 * settles a pending bridge transition and flags an exit reason when a toddler heads away from
 * nearby adults. It also blocks the tutorial Sim from leaving home, may stage a toddler fall
 * partway along a walk, starts caregiver monitoring, changes clothes for the destination and
 * starts a teen curfew watch. Init caches the Sim that the later methods use, so it must run
 * first. PostRoute stops any curfew alarm started before the route. Two nested persistable helpers
 * keep fall and curfew state alive through route callbacks and a repeating alarm.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System;

namespace Sims3.Gameplay.Routing
{
    public class SimScriptAdaptor : ScriptAdaptor
    {
        [Tunable]
        [TunableComment("Range:  Tiles.  Description:  Distance at which Sims should stop existing overlays.")]
        static float kDistanceToStopOverlay = 1f;

        [Tunable]
        [TunableComment("Range:  Tiles.  Description:  Minimum distance at which Sims will start overlays.")]
        static float kDistanceToTriggerOverlay = 3f;

        [Tunable]
        [TunableComment("Range: [0, Inf]. Description: Maximum time to wait in minutes before aborting a route lead in.")]
        static float kMaxMinutesToWaitForRouteLeadIn = 2f;

        /// <summary>
        /// Upper bound, in simulator ticks, on how long OnAboutToStartFollowingRoute spins waiting
        /// for the bridge script event before it carries on routing anyway.
        /// </summary>
        const int kMaxTicksToWait = 30;

        /// <summary>
        /// Set by Init; null when the routing object is not a Sim.
        /// </summary>
        Sim mRoutingSim;
        /// <summary>
        /// Set by BridgeEventHandler and cleared just before each bridge request, so the wait loop
        /// only ends on an event from the current request.
        /// </summary>
        bool mBridgeEventSent = false;

        /// <summary>
        /// Not persisted because it only matters while the bridge wait loop is running.
        /// </summary>
        [Persistable(false)]
        long mTicksInitial = 0;

        /// <summary>
        /// Registered as a route callback for one walk. RouteCallback rolls the cry chance when the
        /// toddler enters the chosen segment and queues an interrupt. RouteInterruptActionCallback
        /// then idles, pauses, and returns false after starting to cry or true without crying.
        /// </summary>
        [Persistable]
        class ToddlerWalkFallHelper
        {
            /// <summary>
            /// Distance before the end of the route at which the fall segment is picked.
            /// </summary>
            public float Distance;
            /// <summary>
            /// Decided once in RouteCallback and read later by the interrupt callback, so a single
            /// roll covers the whole fall.
            /// </summary>
            public bool Cry = false;

            public void RouteCallback(Route r, RouteEvent re)
            {
                Cry = RandomUtil.RandomChance(Sim.ToddlerWalkFallCryChance);
                Sim Child = r.Follower.Target as Sim;

                // The fall itself is acted out in the interrupt callback, which runs after the
                // current segment rather than inside this route event.
                Child.SimRoutingComponent.RequestRouteInterruptAction(new RouteInterruptActionCallback(RouteInterruptActionCallback), StopMode.StopAfterSegmentMirrored);
            }

            public bool RouteInterruptActionCallback(Sim Child, Route interruptedPath)
            {
                Child.LoopIdle();
                // The pause is ToddlerWalkFallCryConsiderTime plus Gaussian noise of the same
                // spread, converted from minutes to ticks. A negative sum is clamped to zero
                // before the uint cast.
                Simulator.Sleep((uint)SimClock.ConvertToTicks(Math.Max(0f, Sim.ToddlerWalkFallCryConsiderTime + RandomUtil.RandomFloatGaussianDistribution(0f, Sim.ToddlerWalkFallCryConsiderTime)), TimeUnit.Minutes));

                // Crying takes ToddlerWalkFallCryMinutes and is tagged with the Fell reason.
                if (Cry)
                {
                    TimedCry.StartCrying(Child, "CryAfterWalkFall", Sim.ToddlerWalkFallCryMinutes, IdleManager.CryingReasons.Fell);
                    return false;
                }
                return true;
            }
        }

        public static float DistanceToStopOverlay
        {
            get
            {
                return kDistanceToStopOverlay;
            }
        }

        public static float DistanceToTriggerOverlay
        {
            get
            {
                return kDistanceToTriggerOverlay;
            }
        }

        public static float MaxMinutesToWaitForRouteLeadIn
        {
            get
            {
                return kMaxMinutesToWaitForRouteLeadIn;
            }
        }

        /// <summary>
        /// Frees the Sim's exit routing slot before the base adaptor is initialised; non-Sim
        /// routing objects skip that step.
        /// </summary>
        public override void Init(FollowRouteAction routeAction, GameObject routingObject, Route r)
        {
            mRoutingSim = routingObject as Sim;
            
            if (mRoutingSim != null)
            {
                mRoutingSim.SimRoutingComponent.FreeExitRoutingSlot();
            }

            base.Init(routeAction, routingObject, r);
        }

        /// <summary>
        /// Base cleanup runs first, and the slot-locking step follows only when the route ended in
        /// success.
        /// </summary>
        public override void Kill(FollowRouteAction.KillType killType)
        {
            base.Kill(killType);

            if (killType == FollowRouteAction.KillType.Success)
            {
                HandleRouteSlotLocking(mRouteAction.PathAdaptor.Route);
            }            
        }

        public void HandleRouteSlotLocking(Route r)
        {
        }

        public override Sim GetAssociatedSim(FollowRouteAction routeAction)
        {
            return mRoutingSim;
        }

        /// <summary>
        /// One-shot handler for script event 110 on the bridge state machine; it only raises the
        /// flag that ends the wait loop.
        /// </summary>
        void BridgeEventHandler(StateMachineClient sender, IEvent evt)
        {
            mBridgeEventSent = true;
        }

        /// <summary>
        /// Returns false only for the tutorial Sim leaving home; every other check records an exit
        /// reason or registers callbacks and still returns true.
        /// </summary>
        protected override bool OnAboutToStartFollowingRoute(Route r)
        {
            BridgeOrigin bridgeOrigin = mRoutingSim.BridgeOrigin;
            if (bridgeOrigin != null)
            {
                // The bridge origin is consumed here, so a later route does not replay the same
                // transition.
                mRoutingSim.BridgeOrigin = null;

                SACS.DriverRequestFlags flags = SACS.DriverRequestFlags.SuppressStandingCheck;

                // Human toddlers and Sims not in the standing posture send the request with true
                // and do not wait. Standing Sims send it with SuppressStandingCheck and wait for
                // the event.
                bool noPosture = (mRoutingSim.IsHuman && mRoutingSim.SimDescription.ToddlerOrBelow) || (!(mRoutingSim.Posture is Sim.StandingPosture));

                if (noPosture)
                {
                    bridgeOrigin.MakeRequest(true);
                }
                else
                {
                    mBridgeEventSent = false;

                    bridgeOrigin.StateMachineClient.AddOneShotScriptEventHandler(110u, new SacsEventHandler(BridgeEventHandler));

                    bridgeOrigin.MakeRequest(false, flags);

                    mTicksInitial = Simulator.TicksElapsed();

                    // Ends as soon as the event arrives or once 30 ticks have passed, yielding to
                    // the simulator each pass. For example, a wait starting at tick 1000 gives up
                    // by tick 1030.
                    while (!mBridgeEventSent && Simulator.TicksElapsed() - mTicksInitial < kMaxTicksToWait)
                    {
                        Simulator.Sleep(0);
                    }
                }
            }

            mRoutingSim.OverlayComponent.UpdateInteractionFreeParts(AwarenessLevel.UninterruptableView, (AnimationPriority)10000);

            Vector3 p;
            Lot lot = null;            
            // there are some successful routes out of Sims where we coould
            // not find a destination point, so out lot ptr is NULL
            if (r.GetDestPoint(out p))
            {
                lot = LotManager.GetLotAtPoint(p);
            }

            DaycareSituation ds = DaycareSituation.GetDaycareSituationForChild(mRoutingSim);

            // A toddler outside daycare heading to a lot that is neither its current nor its home
            // lot needs a household member who is a teen or older near the destination. A null lot
            // also differs from both, so the check still runs against p.
            if (mRoutingSim.SimDescription.ToddlerOrBelow && ds == null && lot != mRoutingSim.LotCurrent && lot != mRoutingSim.LotHome)
            {
                bool flag = false;

                foreach (Sim member in mRoutingSim.Household.Sims)
                {
                    if (member.SimDescription.TeenOrAbove)
                    {
                        // Compares squared lengths to avoid a square root. If kMaxRadius were 10,
                        // a member 8 tiles away gives 64 < 100 and counts as nearby.
                        if ((member.Position - p).LengthSqr() < CaregiverRoutingMonitor.kMaxRadius * CaregiverRoutingMonitor.kMaxRadius)
                        {
                            flag = true;
                            break;
                        }
                    }
                }

                if (!flag)
                {
                    mRoutingSim.AddExitReason(ExitReason.CanceledByScript);
                }
            }

            // The tutorial Sim may not route off its home lot unless the tutorial is being exited.
            if(mRoutingSim == IntroTutorial.TutorialSim)
            {
                if (lot != mRoutingSim.LotHome && !IntroTutorial.AreYouExitingTutorial())
                {
                    mRoutingSim.AddExitReason(ExitReason.UserCanceled);
                    return false;
                }
            }

            if (mRoutingSim.SimDescription.Toddler)
            {
                if (mRouteAction.mWalkStyle == Sim.WalkStyle.Walk && ChildUtils.ToddlerCanWalk(mRoutingSim))
                {
                    // Only single-path routes get the posture fix, plus a once-only callback that
                    // runs ChildUtils.EndRouteSittingCallback when the route ends.
                    if (r.GetNumPaths() == 1)
                    {
                        if (!mRoutingSim.Posture.Satisfies(CommodityKind.WalkingToddler, mRoutingSim))
                        {
                            ChildUtils.FixToddlerPosture(mRoutingSim, CommodityKind.WalkingToddler, mRoutingSim);
                            r.RegisterCallback(new RouteCallback(ChildUtils.EndRouteSittingCallback), RouteCallbackType.TriggerOnce, RouteCallbackConditions.Ended);
                        }
                    }

                    // Only the first path is checked for walk type and length.
                    PathData pd = mRouteAction.RouteToBeFollowed.GetPathData(0);
                    float length = mRouteAction.RouteToBeFollowed.GetPathLength(0);

                    if (pd.PathType == PathType.Walk && length > Sim.ToddlerWalkFallMinRouteLength)
                    {
                        if (RandomUtil.RandomChance(Sim.ToddlerWalkFallChance))
                        {
                            mRouteAction.mWalkStyle = Sim.WalkStyle.WalkFall;

                            ToddlerWalkFallHelper t = new ToddlerWalkFallHelper();
                            // Mean of length minus ToddlerWalkFallMinDistanceToEnd, with that
                            // minimum as the spread. For length 20 and a minimum of 2, the mean is
                            // 18 before the end, about 2 along the walk.
                            t.Distance = RandomUtil.RandomFloatGaussianDistribution(length - Sim.ToddlerWalkFallMinDistanceToEnd, Sim.ToddlerWalkFallMinDistanceToEnd);

                            uint segmentNumberFromEnd = r.GetSegmentAtDistanceBeforeEnd(t.Distance, true);

                            // The helper's callback fires when the toddler enters the segment
                            // found for that distance.
                            r.RegisterCallback(new RouteCallback(t.RouteCallback), RouteCallbackType.OnEvent, RouteCallbackConditions.EnteringSegment(segmentNumberFromEnd));
                        }
                    }
                }
            }

            if (mRoutingSim.SimDescription.TeenOrAbove)
            {
                // Only Sims with a home lot and an inherited priority below Tutorial start
                // caregiver monitoring.
                if (mRoutingSim.Household != null && mRoutingSim.Household.LotHome != null && mRoutingSim.InheritedPriority().Level < Sims3.Gameplay.Interactions.InteractionPriorityLevel.Tutorial)
                {
                    foreach (Sim member in mRoutingSim.Household.Sims)
                    {
                        // Monitoring starts once if any toddler or younger household member is on
                        // the same lot.
                        if (member.SimDescription.ToddlerOrBelow && member.LotCurrent == mRoutingSim.LotCurrent)
                        {
                            CaregiverRoutingMonitor.StartMonitoring(mRoutingSim);
                            break;
                        }
                    }
                }
            }

            CheckForClothingChangesBeforeRouting(mRoutingSim, p);

            // sneak out special case
            if (lot != mRoutingSim.LotCurrent && !mRoutingSim.LotCurrent.IsWorldLot && mRoutingSim.SimDescription.Teen &&
                mRoutingSim.LotCurrent.IsResidentialLot && Sim.TeenCurfewIsInEffect)
            {
                // The alarm keeps running until the teen reaches a world or community lot or
                // PostRoute stops it.
                mTeenCurfewHelper = new TeenCurfewSneakOutHelper();
                mTeenCurfewHelper.Start(mRoutingSim);
            }

            return true;
        }

        /// <summary>
        /// A repeating alarm first fires after one minute and then every minute. Once the Sim
        /// stands on a world or community lot, it sends kSnuckOutAfterCurfew and removes itself, so
        /// the event is sent once per helper.
        /// </summary>
        [Persistable]
        private class TeenCurfewSneakOutHelper
        {
            Sim mSim;
            AlarmHandle mHandle;

            public void Start(Sim sim)
            {
                mSim = sim;
                mHandle = sim.AddAlarmRepeating(1f, TimeUnit.Minutes, Callback, 1f, TimeUnit.Minutes, "Teen is sneaking out", AlarmType.DeleteOnReset);
            }

            public void Stop()
            {
                // Resetting the handle to kInvalidHandle makes a second Stop, such as the one from
                // PostRoute after arrival, do nothing.
                if (mHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mHandle);
                    mHandle = AlarmHandle.kInvalidHandle;
                }
            }

            public void Callback()
            {
                if (mSim.LotCurrent.IsWorldLot || mSim.LotCurrent.IsCommunityLot)
                {
                    EventTracker.SendEvent(EventTypeId.kSnuckOutAfterCurfew, mSim);
                    Stop();
                }
            }
        }

        TeenCurfewSneakOutHelper mTeenCurfewHelper;

        /// <summary>
        /// Pets and Sims swimming in a pool keep their outfit, and so do toddlers and younger.
        /// Going off a non-world lot takes priority over the room checks. A naked Sim on the world
        /// lot switches to everyday and then still goes through the room checks.
        /// </summary>
        public static void CheckForClothingChangesBeforeRouting(Sim mRoutingSim, Vector3 destination)
        {
            if (mRoutingSim.IsPet)
            {
                return;
            }

            if (mRoutingSim.Posture is SwimmingInPool)
            {
                return;
            }

            Lot lotDest = LotManager.GetLotAtPoint(destination);
            if (mRoutingSim.SimDescription.ChildOrAbove)
            {
                // Stays Invalid unless GetLotLocation fills it, and the room checks below return
                // early in that case.
                LotLocation location = LotLocation.Invalid;
                World.GetLotLocation(destination, ref location);
                if (mRoutingSim.LotCurrent.IsHouseboatLot())
                {
                    Houseboat houseboat = mRoutingSim.LotCurrent.GetHouseboat();
                    Route route = mRoutingSim.RoutingComponent.GetCurrentRoute();
                    // A houseboat that is not docked, on a route planning for the parent boundary
                    // without TomorrowCounterForward, keeps the current outfit.
                    if (houseboat != null && houseboat.CurrentStatus != Houseboat.Status.Docked && route != null && route.GetOption(Route.RouteOption.PlanForParentBoundary) && !route.GetOption2(Route.RouteOption2.TomorrowCounterForward))
                    {
                        return;
                    }
                }
                if (mRoutingSim.LotCurrent.IsWorldLot)
                {
                    OutfitCategories currentOutfitCategory = mRoutingSim.CurrentOutfitCategory;
                    if (currentOutfitCategory == OutfitCategories.Naked)
                    {
                        mRoutingSim.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
                    }
                }
                if (lotDest != mRoutingSim.LotCurrent && !mRoutingSim.LotCurrent.IsWorldLot)
                {
                    mRoutingSim.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingOffLot);
                }
                else if (mRoutingSim.RoomId != 0 || mRoutingSim.Level != 0)
                {
                    if (location == LotLocation.Invalid)
                    {
                        return;
                    }
                    if ((location.mRoom == 0 && location.mLevel == 0) || lotDest.IsRoomPublic(location.mRoom))
                    {
                        mRoutingSim.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingOutside);
                    }
                    else if (location.mRoom != mRoutingSim.RoomId)
                    {
                        if (World.IsPositionOutside(destination))
                        {
                            mRoutingSim.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToOutsideRoom);
                        }
                        else
                        {
                            mRoutingSim.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.LeavingRoom);
                        }
                    }
                }
            }
        }

        private string LogSuffix()
        {
            return LogSuffix(mRoutingSim);
        }
        /// <summary>
        /// Builds the Sim's name followed by its current interaction, falling back to the queue's
        /// transition interaction when there is none.
        /// </summary>
        private static string LogSuffix(Sim mRoutingSim)
        {
            return mRoutingSim.Name + " running " + (mRoutingSim.CurrentInteraction ?? mRoutingSim.InteractionQueue.TransitionInteraction);
        }

        /// <summary>
        /// Tells the camera follow that this Sim's route ended and stops any curfew alarm still
        /// running from the route's start.
        /// </summary>
        public override void PostRoute(FollowRouteAction.KillType killType)
        {
            Camera.sCameraFollow.RequestRouteEndedDelegate(mRoutingSim);
            if (mTeenCurfewHelper != null)
            {
                mTeenCurfewHelper.Stop();
            }
        }
    }
}
