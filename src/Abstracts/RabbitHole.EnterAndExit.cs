/*
 * Moves sims into and out of a rabbit hole building through its proxy's entry and exit slots,
 * along with carried children, followers, and horses that are led or ridden. Entering runs in two
 * stages: RouteNearEntranceAndEnterRabbitHole plans and walks the group to an entry slot, then
 * AnimateEnterRabbitHole queues for that slot, routes onto it, plays the door and walk animations
 * and hides the sim in InRabbitHolePosture. Exiting reverses this: AnimateExitRabbitHole reserves
 * an exit slot, places and fades in the sim and any horse, and restores postures and footprints;
 * the ExitRabbitHoleAndRouteAway methods then route away from that slot. All coordination goes
 * through shared state on RabbitHoleProxy: active entry routes, reserved entry and exit slots,
 * per-slot waiting queues, the use list and the time the last sim left. Helpers also build the
 * cached generic state machine and compute field trip fun, school performance and notification
 * timing.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using ObjectGuid = Sims3.SimIFace.ObjectGuid;
using Route = Sims3.SimIFace.Route;
using Sims3.UI.Controller;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class RabbitHole : GameObject, IMetaObject, IHasGuid<RabbitHoleType>, IGenerateCarTraffic, ISupportMapTags
    {
        // Exposed methods
        public bool RouteNearEntranceAndEnterRabbitHole(Sim a, RabbitHole.IRabbitHoleFollowers inst, BeforeEnteringRabbitHoleDelegate beforeEntering, bool canUseCar, Route.RouteMetaType routeMetaType, bool playRouteFailure)
        {
            // Entering needs both entry and exit slots on the proxy; if either list is empty the
            // sim never routes and the call reports failure.
            if (RabbitHoleProxy.EnterSlots.Count == 0 || RabbitHoleProxy.ExitSlots.Count == 0)
            {
                return false;
            }

            // A riding sim can only use the mounted slot lists, so both of those must be non-empty
            // as well.
            if (a.IsInRidingPosture)
            {
                if (RabbitHoleProxy.MountedEnterSlots.Count == 0 || RabbitHoleProxy.MountedExitSlots.Count == 0)
                {
                    return false;
                }
            }
            // Collects carried children, first the actor's own and then those carried by
            // followers, so they join the follower group and travel with it.
            List<Sim> list = new List<Sim>();
            CarryingChildPosture carryingChildPosture = a.Posture as CarryingChildPosture;
            if (carryingChildPosture != null)
            {
                list.Add(carryingChildPosture.Child);
            }
            
            if (inst != null)
            {
                if (inst.SimFollowers != null)
                {
                    foreach (Sim current in inst.SimFollowers)
                    {
                        carryingChildPosture = (current.Posture as CarryingChildPosture);
                        if (carryingChildPosture != null)
                        {
                            list.Add(carryingChildPosture.Child);
                        }
                    }
                    foreach (Sim current2 in list)
                    {
                        inst.AddFollower(current2);
                    }
                }
                else if (list.Count > 0)
                {
                    // With no follower list, only the actor's own carried child can be in the
                    // list, so at most that one child is added.
                    inst.AddFollower(list[0]);
                }
            }
            // flag records that the group route to the first entry slot has been tried, so it runs
            // at most once across all attempts.
            bool flag = false;
            {
                Route route = null;
                {
                    Sim sim = null;
                    // When riding, the route belongs to the mount (the actor's parent) and is
                    // marked safe to execute from a task other than the mount's own.
                    if (a.IsInRidingPosture)
                    {
                        if (a.Parent is Sim)
                        {
                            sim = (a.Parent as Sim);
                        }
                        route = sim.CreateRoute();
                        route.ExecutionFromNonSimTaskIsSafe = true;
                    }
                    else
                    {
                        route = a.CreateRoute();
                    }
                    {
                        bool flag2 = false;
                        {
                            // Up to kRouteAttemptsToEnterRabbitHole plan-and-walk attempts; flag2
                            // becomes true once the actor reaches the chosen entry slot.
                            int num = kRouteAttemptsToEnterRabbitHole;
                            {
                                Slot slot = 0u;
                                while (num > 0 && !flag2)
                                {
                                    num--;
                                    try
                                    {
                                        // The route is registered in ActiveEntryRoutes for the
                                        // duration of each attempt; the finally block removes it
                                        // again even when the attempt returns early or throws.
                                        RabbitHoleProxy.ActiveEntryRoutes.Add(route);
                                        if (playRouteFailure)
                                        {
                                            // With playRouteFailure set, the failure animation is
                                            // allowed only on the last attempt. For example, with
                                            // 3 attempts num becomes 2, 1, then 0, so only the
                                            // third attempt can show it.
                                            route.DoRouteFail = (num == 0);
                                        }
                                        
                                        route.SetOption( Route.RouteOption.AllowAutonomousCarUse, canUseCar);
                                        // Subway and hover train planning are switched off when
                                        // this rabbit hole is itself a subway or a hover train
                                        // station.
                                        if (mGuid == RabbitHoleType.Subway)
                                        {
                                            route.SetOption(Route.RouteOption.EnableSubwayPlanning, false);
                                        }
                                        if (mGuid == RabbitHoleType.HoverTrainStation)
                                        {
                                            route.SetOption2(Route.RouteOption2.EnableHoverTrainPlanning, false);
                                        }

                                        route.SetRouteMetaType(routeMetaType);
                                        // Footprints of every entry slot, standing and mounted,
                                        // are ignored by the planner so they do not block the
                                        // route onto those slots.
                                        foreach (Slot current3 in RabbitHoleProxy.EnterSlots)
                                        {
                                            route.AddObjectToIgnoreForRoute(RabbitHoleProxy.SlotToSlotInfo[current3].Footprint.ObjectId);
                                        }
                                        foreach (Slot current4 in RabbitHoleProxy.MountedEnterSlots)
                                        {
                                            route.AddObjectToIgnoreForRoute(RabbitHoleProxy.SlotToSlotInfo[current4].Footprint.ObjectId);
                                        }
                                        // Plans to whichever slot of the matching list (mounted or
                                        // standing) the planner can reach; the chosen slot comes
                                        // back in the plan result.
                                        route.PlanToSlot(RabbitHoleProxy, ((a.IsInRidingPosture ? RabbitHoleProxy.MountedEnterSlots : RabbitHoleProxy.EnterSlots).ToArray()));
                                        if (!route.PlanResult.Succeeded())
                                        {
                                            // When planning fails, the route is still run with the
                                            // caller's failure setting and its result is returned
                                            // at once, skipping any remaining attempts.
                                            route.DoRouteFail = playRouteFailure;
                                            if (a.IsInRidingPosture)
                                            {
                                                return sim.DoRoute(route);
                                            }
                                            return a.DoRoute(route);
                                        }
                                        else
                                        {
                                            // Remembered so that the enter animation and the slot
                                            // reservation later use the same slot.
                                            slot = (Slot)route.PlanResult.mDestSlotNameHash;
                                            List<Sim> list2 = (inst == null) ? null : inst.SimFollowers;
                                            // Group case: there is more than one follower, or a
                                            // single follower who is not carried by the actor. The
                                            // group is routed once to the first standing entry
                                            // slot. A single carried follower, or no follower at
                                            // all, goes straight to the planned slot.
                                            if (!flag && list2 != null && (list2.Count > 1 || (list2.Count == 1 && list2[0].Posture.Container != a)))
                                            {
                                                flag = true;
                                                if (RouteOutside(a, list2, RabbitHoleProxy.EnterSlots[0], false, true, true, false))
                                                {
                                                    flag = true;
                                                    flag2 = true;
                                                }
                                            }
                                            else
                                            {
                                                flag2 = RouteOutside(a, list2, slot, false, true, false, false);
                                            }
                                        }
                                        // After a failed attempt with attempts left, the tutorial
                                        // sim and a sim with the Default exit reason give up.
                                        // Others clear the RouteFailed reason left by the attempt,
                                        // idle, and sleep before retrying.
                                        if (!flag2 && num > 0)
                                        {
                                            if (IntroTutorial.TutorialSim == a)
                                            {
                                                break;
                                            }
                                            a.RemoveExitReason(ExitReason.RouteFailed);
                                            if (a.HasExitReason(ExitReason.Default))
                                            {
                                                break;
                                            }
                                            a.LoopIdle();
                                            // The pause is a random number of sim minutes between
                                            // the min and max tuning values, converted to ticks
                                            // for Simulator.Sleep.
                                            float @float = RandomUtil.GetFloat(kMinSimMinutesToSleepOnFailedRouteAttempt, kMaxSimMinutesToSleepOnFailedRouteAttempt);
                                            Simulator.Sleep((uint)SimClock.ConvertToTicks(@float, TimeUnit.Minutes));
                                        }
                                    }
                                    finally
                                    {
                                        RabbitHoleProxy.ActiveEntryRoutes.Remove(route);
                                    }
                                }
                                route = null;
                                // Success and failure counts skip attempts ended by user
                                // cancellation or by a higher-priority interaction.
                                if ((a.ExitReason & ExitReason.HigherPriorityNext) == 0 && (a.ExitReason & ExitReason.UserCanceled) == 0)
                                {
                                    if (flag2)
                                    {
                                        NumSuccess++;
                                    }
                                    else
                                    {
                                        NumFail++;
                                    }
                                }
                                if (flag2)
                                {
                                    // After arrival, the caller's beforeEntering check can still
                                    // veto entry; the group then routes away from a random entry
                                    // slot and the call returns false.
                                    if (beforeEntering != null && !beforeEntering())
                                    {
                                        List<Sim> simFollowers = null;
                                        if (inst != null)
                                        {
                                            simFollowers = inst.SimFollowers;
                                        }
                                        RouteOutside(a, simFollowers, RandomUtil.GetRandomObjectFromList((a.IsInRidingPosture ? RabbitHoleProxy.MountedEnterSlots : RabbitHoleProxy.EnterSlots)), false, false, true, true);
                                        return false;
                                    }
                                    // A sim leading a horse lets go of it, and both enter through
                                    // the same slot in turn. This path returns flag2 (true)
                                    // without checking the two enter results.
                                    LeadingHorsePosture leadingHorsePosture = a.Posture as LeadingHorsePosture;
                                    if (leadingHorsePosture != null)
                                    {
                                        Sim sim2 = leadingHorsePosture.Container as Sim;
                                        LeadingHorsePosture.ReleaseHorseFromLeadingPosture(a, sim2, false);
                                        this.AnimateEnterRabbitHole(a, slot, true, routeMetaType);
                                        this.AnimateEnterRabbitHole(sim2, slot, true, routeMetaType);
                                    }
                                    else
                                    {
                                        // With doRoute true, AnimateEnterRabbitHole also waits for
                                        // and routes onto the exact slot before hiding the sim.
                                        return this.AnimateEnterRabbitHole(a, slot, true, routeMetaType);
                                    }
                                }

                                // False here means every attempt failed or a break ended the loop.
                                return flag2;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exits without the NPC exit-spacing wait on a slot chosen by GetExitSlot, then routes the
        /// sim away from that slot with no followers.
        /// </summary>
        public void ExitRabbitHoleAndRouteAwaySkipWait(Sim a)
        {
            Slot slot = AnimateExitRabbitHole(a, 0u, null, SimRabbitHoleState.Standing, true);
            RouteOutside(a, null, slot, true, false, true, true);
        }

        public void ExitRabbitHoleAndRouteAway(Sim a)
        {
            Slot slot = AnimateExitRabbitHole(a);
            RouteOutside(a, null, slot, true, false, true, true);
        }

        public void ExitRabbitHoleAndRouteAway(Sim a, Sim horse, SimRabbitHoleState state)
        {
            Slot slot;
            // Standing uses the plain exit; Leading and Riding pass the horse, so a mounted exit
            // slot is chosen and both animals are placed.
            if (state == SimRabbitHoleState.Standing)
            {
                slot = AnimateExitRabbitHole(a);
            }
            else
            {
                slot = AnimateExitRabbitHole(a, horse, state);
            }
            RouteOutside(a, null, slot, true, false, true, true);
        }
        
        // Protected animation functionality, used for starting to enter rabbit hole, and exiting.
        protected bool AnimateEnterRabbitHole(Sim a, Slot slotToUse, bool doRoute, Route.RouteMetaType routeMetaType)
        {
            // The slot's Number selects which door animates open and closed.
            int slotNumber = RabbitHoleProxy.SlotToSlotInfo[slotToUse].Number;
            Sim simWeAreLeading = null;
            SimRabbitHoleState simRabbitHoleState = SimRabbitHoleState.Standing;
            Posture posture = a.Posture;
            // Only a riding posture changes the state. The actor's container is then the mount,
            // which does the routing and is hidden afterwards.
            if (posture is RidingPosture)
            {
                simWeAreLeading = (posture.Container as Sim);
                simRabbitHoleState = SimRabbitHoleState.Riding;
            }

            // With doRoute false, queueing and routing are skipped and the sim goes straight to
            // the use list and animations.
            if (doRoute)
            {
                Route parent = null;
                if (simRabbitHoleState == SimRabbitHoleState.Riding)
                {
                    parent = simWeAreLeading.CreateRoute();
                    parent.ExecutionFromNonSimTaskIsSafe = true;
                }
                else
                {
                    parent = a.CreateRoute();
                    // A horse routing on its own also has its route marked safe to execute outside
                    // its own task.
                    if (a.IsHorse)
                    {
                        parent.ExecutionFromNonSimTaskIsSafe = true;
                    }
                }
                bool flag = false;
                RabbitHoleProxy.ActiveEntryRoutes.Add(parent);
               
                parent.SetRouteMetaType(routeMetaType);
                foreach (Slot current in RabbitHoleProxy.EnterSlots)
                {
                    parent.AddObjectToIgnoreForRoute(RabbitHoleProxy.SlotToSlotInfo[current].Footprint.ObjectId);
                }
                foreach (Slot current2 in RabbitHoleProxy.MountedEnterSlots)
                {
                    parent.AddObjectToIgnoreForRoute(RabbitHoleProxy.SlotToSlotInfo[current2].Footprint.ObjectId);
                }
                {
                    {
                        int num;
                        ObjectGuid key;
                        try
                        {
                            num = kRouteAttemptsToEnterRabbitHole;
                            // Each attempt first waits in the slot's queue until this sim holds
                            // the reservation, then plans to that exact slot; the failure
                            // animation is allowed only on the last attempt.
                            while (num > 0 && !flag)
                            {
                                WaitForEnterSlot(slotToUse, a);
                                num--;
                                parent.PlanToSlot(RabbitHoleProxy, slotToUse);
                                parent.DoRouteFail = (num == 0);
                                if (a.IsInRidingPosture)
                                {
                                    flag = simWeAreLeading.DoRoute(parent);
                                }
                                else
                                {
                                    flag = a.DoRoute(parent);
                                }

                                if (!flag && num > 0)
                                {
                                    if (a.IsInRidingPosture)
                                    {
                                        simWeAreLeading.RemoveExitReason(ExitReason.RouteFailed);
                                        if (simWeAreLeading.HasExitReason(ExitReason.Default))
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        a.RemoveExitReason(ExitReason.RouteFailed);
                                        if (a.HasExitReason(ExitReason.Default))
                                        {
                                            break;
                                        }
                                    }
                                    // Before a retry, the reservation is given up and passed to
                                    // the nearest other waiter, so repeated failed routes do not
                                    // hold the slot. WaitForEnterSlot queues this sim again on the
                                    // next pass.
                                    RabbitHoleProxy.ReservedEnterSlots.Remove(slotToUse);
                                    RabbitHoleProxy.ReservedEnterSlotsPerPerson.Remove(slotToUse);
                                    RabbitHoleProxy.WaitingToEnterSims[slotToUse].Remove(a.ObjectId);
                                    GetNextSim(slotToUse, a);
                                }
                            }
                        }
                        finally
                        {
                            // Runs on success, failure or exception. It drops the route and the
                            // sim's queue entry; if the sim still holds the per-person
                            // reservation, it frees the slot and hands it to the nearest waiter.
                            RabbitHoleProxy.ActiveEntryRoutes.Remove(parent);
                            if (RabbitHoleProxy.WaitingToEnterSims.ContainsKey(slotToUse))
                            {
                                RabbitHoleProxy.WaitingToEnterSims[slotToUse].Remove(a.ObjectId);
                            }
                            if (RabbitHoleProxy.ReservedEnterSlotsPerPerson.TryGetValue(slotToUse, out key) && key == a.ObjectId)
                            {
                                RabbitHoleProxy.ReservedEnterSlots.Remove(slotToUse);
                                RabbitHoleProxy.ReservedEnterSlotsPerPerson.Remove(slotToUse);
                                GetNextSim(slotToUse, a);
                            }
                        }
                        if (!flag)
                        {
                            return false;
                        }
                    }
                }
            }
            // From here the sim is inside: it joins the use list, and a riding sim's mount joins
            // too.
            RabbitHoleProxy.AddToUseList(a);
            if (simWeAreLeading != null)
            {
                RabbitHoleProxy.AddToUseList(simWeAreLeading);
            }
            // Cane and umbrella postures are dropped before the walk animation plays.
            a.PopCanePostureIfNecessary();
            Umbrella.PopUmbrellaPostureIfNecessary(a, true);
            this.AnimateDoorOpen(slotNumber);
            this.PlayWalkOutAnimation(a, simWeAreLeading, simRabbitHoleState);
            // A standing sim fades out and moves to the proxy's hiding spot. When riding, only the
            // mount is faded and moved, and Leading does nothing here.
            switch (simRabbitHoleState)
            {
                case SimRabbitHoleState.Standing:
                    a.FadeOut(true, false);
                    a.SetPosition(RabbitHoleProxy.PositionToHideSimInRabbitHole);
                    break;
                case SimRabbitHoleState.Leading:
                    break;
                case SimRabbitHoleState.Riding:
                    simWeAreLeading.FadeOut(true, false);
                    simWeAreLeading.SetPosition(RabbitHoleProxy.PositionToHideSimInRabbitHole);
                    break;
                default:
                    break;
            }
            this.AnimateDoorClose(slotNumber);
            // A sim or pet with a has-to-pee buff gets a full bladder motive on entering.
            if (a.BuffManager.HasAnyElement(new BuffNames[]
            {
                BuffNames.HasToPee,
                BuffNames.HasToPeePet
            }))
            {
                a.Motives.SetMax(CommodityKind.Bladder);
            }
            // InRabbitHolePosture marks the sim as inside, and AnimateExitRabbitHole pops it
            // again. The dynamic footprint stays disabled while the sim is hidden and is
            // re-enabled on exit.
            a.Posture = new InRabbitHolePosture(a, RabbitHoleProxy);
            a.SimRoutingComponent.DisableDynamicFootprint();
            a.RabbitHoleEnvironmentScore = GetInRabbitHoleEnvironmentScore(a);
            EventTracker.SendEvent(EventTypeId.kEnteredRabbithole, a, RabbitHoleProxy);
            // Ambient sounds start only for selectable sims. AnimateExitRabbitHole stops them once
            // no other selectable actor's interaction targets this rabbit hole.
            if (a.IsSelectable)
            {
                RabbitHoleProxy.StartAmbientSounds(a, this);
            }
            EventTracker.SendEvent(EventTypeId.kChangedInsideOutsideStatus, a);
            if (simWeAreLeading != null)
            {
                EventTracker.SendEvent(EventTypeId.kChangedInsideOutsideStatus, simWeAreLeading);
            }
            return true;
        }

        /// <summary>
        /// Picks the waiting sim nearest to the proxy by squared distance, skipping s and any guid
        /// that no longer resolves to a Sim, and gives it the slot's per-person reservation. Both
        /// callers remove the slot's entry first, so the Add does not meet an existing key; with no
        /// other waiter the slot is left unreserved. For example, waiters at squared distances 16
        /// and 9 give the reservation to the one at 9.
        /// </summary>
        private void GetNextSim(Slot slotToUse, Sim s)
        {
            float num = float.MaxValue;
            Sim sim = null;
            foreach (ObjectGuid current in RabbitHoleProxy.WaitingToEnterSims[slotToUse])
            {
                if (current != s.ObjectId)
                {
                    Sim sim2 = GameObject.GetObject(current) as Sim;
                    if (sim2 != null)
                    {
                        float distanceToObjectSquared = sim2.GetDistanceToObjectSquared(RabbitHoleProxy);
                        if (distanceToObjectSquared < num)
                        {
                            num = distanceToObjectSquared;
                            sim = sim2;
                        }
                    }
                }
            }
            if (sim != null)
            {
                RabbitHoleProxy.ReservedEnterSlotsPerPerson.Add(slotToUse, sim.ObjectId);
            }
        }
        /// <summary>
        /// By default, selectable sims skip the NPC exit spacing in AnimateExitRabbitHole;
        /// subclasses can override which sims skip it.
        /// </summary>
        protected virtual bool CanSimSkipExitWait(Sim sim)
        {
            return sim.IsSelectable;
        }

        protected Slot AnimateExitRabbitHole(Sim a)
        {
            // Slot 0 means no slot was chosen, so GetExitSlot picks a standing exit slot.
            return AnimateExitRabbitHole(a, 0u, null, SimRabbitHoleState.Standing);
        }

        protected Slot AnimateExitRabbitHole(Sim a, Sim horse, SimRabbitHoleState state)
        {
            return AnimateExitRabbitHole(a, 0u, horse, state);
        }

        protected Slot AnimateExitRabbitHole(Sim a, Slot slotToUse, Sim horse, SimRabbitHoleState state)
        {
            return AnimateExitRabbitHole(a, slotToUse, horse, state, false);
        }

        protected Slot AnimateExitRabbitHole(Sim a, Slot slotToUse, Sim horse, SimRabbitHoleState state, bool skipWait)
        {
            // NPCs leave one at a time: each sleeps in 30-tick steps until kNpcExitFreq sim
            // minutes have passed since TimeLastSimLeft. For example, with a spacing of 5 and the
            // last exit 2 minutes ago, the sim waits about 3 more minutes.
            if (!skipWait && !CanSimSkipExitWait(a))
            {
                while (SimClock.ElapsedTime(TimeUnit.Minutes, RabbitHoleProxy.TimeLastSimLeft) < RabbitHoleTuning.kNpcExitFreq)
                {
                    Simulator.Sleep(30u);
                }
            }

            // Stamped before a slot is chosen, so other waiting NPCs measure their spacing from
            // now.
            RabbitHoleProxy.TimeLastSimLeft = SimClock.CurrentTime();
            if (slotToUse == 0u)
            {
                // A non-null horse selects the mounted exit list; the slot stays reserved until
                // the finally block below.
                slotToUse = GetExitSlot(!(horse == null));
            }
            // GetExitSlot can sleep for up to 15 sim minutes, so the time is stamped again after
            // it returns.
            RabbitHoleProxy.TimeLastSimLeft = SimClock.CurrentTime();

            int slotNumber = RabbitHoleProxy.SlotToSlotInfo[slotToUse].Number;
            Vector3 vector;
            Vector3 vector2;
            try
            {
                vector = RabbitHoleProxy.GetPositionOfSlot(slotToUse);
                vector2 = RabbitHoleProxy.GetForwardOfSlot(slotToUse);
                // Standing and Riding place the actor or the mount on the slot. Leading puts the
                // sim on the slot and the horse 2.1 units behind it along the slot's forward
                // direction, facing the same way.
                switch (state)
                {
                    case SimRabbitHoleState.Standing:
                        a.SetPosition(vector);
                        a.SetForward(vector2);
                        a.FadeIn(true);
                        break;
                    case SimRabbitHoleState.Leading:
                        a.SetPosition(vector);
                        a.SetForward(vector2);
                        horse.SetPosition(vector + -vector2 * 2.1f);
                        horse.SetForward(vector2);
                        a.FadeIn(false);
                        horse.FadeIn(true);
                        break;
                    case SimRabbitHoleState.Riding:
                        horse.SetPosition(vector);
                        horse.SetForward(vector2);
                        horse.FadeIn(false);
                        a.FadeIn(true);
                        break;
                }
                this.AnimateDoorOpen(slotNumber);
                this.PlayWalkOutAnimation(a, horse, state);
                this.AnimateDoorClose(slotNumber);
            }
            finally
            {
                // The exit slot reservation is released even if placement or animation throws.
                RabbitHoleProxy.ReservedExitSlots.Remove(slotToUse);
            }
            RabbitHoleProxy.RemoveFromUseList(a);
            if (horse != null)
            {
                RabbitHoleProxy.RemoveFromUseList(horse);
            }
            // Pops the InRabbitHolePosture set on entry, then restores backpack and jetpack
            // postures.
            a.PopPosture();
            a.PushBackpackPostureIfNecessary();
            a.PushJetpackPostureIfNecessary();

            a.SimRoutingComponent.EnableDynamicFootprint();
            // float.MinValue resets the score that was set from GetInRabbitHoleEnvironmentScore on
            // entry.
            a.RabbitHoleEnvironmentScore = float.MinValue;
            EventTracker.SendEvent(EventTypeId.kExitedRabbithole, a, RabbitHoleProxy);
            if (horse != null)
            {
                horse.SimRoutingComponent.EnableDynamicFootprint();
                horse.RabbitHoleEnvironmentScore = float.MinValue;
                EventTracker.SendEvent(EventTypeId.kExitedRabbithole, horse, RabbitHoleProxy);
            }
            // Ambient sounds keep playing while any other selectable actor in the use list is
            // still running an interaction on this rabbit hole.
            bool flag = false;
            foreach (Sim current in RabbitHoleProxy.ActorsUsingMe)
            {
                InteractionInstance currentInteraction = current.CurrentInteraction;
                if (currentInteraction != null && currentInteraction.Target == this && current != a && current.IsSelectable)
                {
                    flag = true;
                }
            }
            if (!flag)
            {
                RabbitHoleProxy.StopAmbientSounds(this);
            }
            EventTracker.SendEvent(EventTypeId.kChangedInsideOutsideStatus, a);
            if (horse != null)
            {
                EventTracker.SendEvent(EventTypeId.kChangedInsideOutsideStatus, horse);
            }
            // Returned so callers route the sim away from the slot where it appeared.
            return slotToUse;
        }

        /// <summary>
        /// Plays the door-side walk animation on the rabbithole state machine, for entering and
        /// exiting alike. Riding casts the horse as x and the rider as y; Leading casts the sim as
        /// x and the horse as y. In both cases the horse's request for each state comes before the
        /// human's, and the client is disposed at the end. A null horse falls back to the solo
        /// animation.
        /// </summary>
        private void PlayWalkOutAnimation(Sim actor, Sim horse, SimRabbitHoleState state)
        {
            if (state == SimRabbitHoleState.Riding && horse != null)
            {
                StateMachineClient stateMachineClient = StateMachineClient.Acquire(actor, "rabbithole");
                stateMachineClient.SetActor("x", horse);
                stateMachineClient.SetActor("y", actor);
                stateMachineClient.EnterState("x", "EnterMounted");
                stateMachineClient.EnterState("y", "EnterMounted");
                stateMachineClient.RequestState(false, "x", "GoInsideMounted");
                stateMachineClient.RequestState(true, "y", "GoInsideMounted");
                stateMachineClient.RequestState(false, "x", "ExitMounted");
                stateMachineClient.RequestState(true, "y", "ExitMounted");
                stateMachineClient.Dispose();
                return;
            }

            if (state == SimRabbitHoleState.Leading && horse != null)
            {
                StateMachineClient stateMachineClient2 = StateMachineClient.Acquire(actor, "rabbithole");
                stateMachineClient2.SetActor("x", actor);
                stateMachineClient2.SetActor("y", horse);
                stateMachineClient2.EnterState("x", "EnterLeading");
                stateMachineClient2.EnterState("y", "EnterLeading");
                stateMachineClient2.RequestState(false, "y", "GoInsideLeading");
                stateMachineClient2.RequestState(true, "x", "GoInsideLeading");
                stateMachineClient2.RequestState(false, "y", "ExitLeading");
                stateMachineClient2.RequestState(true, "x", "ExitLeading");
                stateMachineClient2.Dispose();
                return;
            }
            PlayEnterSoloAnimation(actor);
        }

        protected virtual void PlayEnterSoloAnimation(Sim actor)
        {
            // Humans and other species use different solo clips; the non-human clip is taken from
            // the EP5 product version.
            if (actor.IsHuman)
            {
                actor.PlaySoloAnimation("a2o_rabbithole_enter_x", true);
                return;
            }
            actor.PlaySoloAnimation("ad2o_rabbithole_enter_x", true, ProductVersion.EP5);
        }


        /// <summary>
        /// Queues s for slotChosen and blocks until s may use the slot. Either the slot is neither
        /// reserved nor held, and s takes both reservations at the end, or another sim passes the
        /// per-person reservation to s, which then marks the slot reserved and returns. The holder
        /// seen at the start is remembered for the timeout below.
        /// </summary>
        private void WaitForEnterSlot(Slot slotChosen, Sim s)
        {
            DateAndTime dateAndTime = SimClock.CurrentTime();
           ObjectGuid simWithReservationFromLastItearation;
            RabbitHoleProxy.ReservedEnterSlotsPerPerson.TryGetValue(slotChosen, out simWithReservationFromLastItearation);
            List<ObjectGuid> list;
            // The queue for this slot is created on first use; s is appended here and removed
            // again by AnimateEnterRabbitHole.
            if (!RabbitHoleProxy.WaitingToEnterSims.TryGetValue(slotChosen, out list))
            {
                list = new List<ObjectGuid>();
                RabbitHoleProxy.WaitingToEnterSims.Add(slotChosen, list);
            }
            list.Add(s.ObjectId);
           ObjectGuid key;
            // Loops while anyone holds the per-person reservation or the slot is marked reserved,
            // idling s and sleeping 10 ticks per pass.
            while (RabbitHoleProxy.ReservedEnterSlotsPerPerson.TryGetValue(slotChosen, out key) || RabbitHoleProxy.ReservedEnterSlots.Contains(slotChosen))
            {
                s.LoopIdle();
                Simulator.Sleep(10u);
                if (key == s.ObjectId)
                {
                    RabbitHoleProxy.ReservedEnterSlots.Add(slotChosen);
                    return;
                }
                // Every 15 sim minutes the reserved mark is cleared. If the same valid sim still
                // holds the per-person reservation as at the last check, that reservation is
                // dropped. Otherwise the new holder is remembered and the timer restarts, so only
                // a holder unchanged across a whole 15-minute window loses the slot.
                if (SimClock.ElapsedTime(TimeUnit.Minutes, dateAndTime) > 15f)
                {
                    RabbitHoleProxy.ReservedEnterSlots.Remove(slotChosen);
                    if (key == simWithReservationFromLastItearation && key != ObjectGuid.InvalidObjectGuid)
                    {
                        RabbitHoleProxy.ReservedEnterSlotsPerPerson.Remove(slotChosen);
                    }
                    else
                    {
                        simWithReservationFromLastItearation = key;
                        dateAndTime = SimClock.CurrentTime();
                    }
                }
            }
            // The slot was free, so s takes both the reserved mark and the per-person reservation.
            RabbitHoleProxy.ReservedEnterSlots.Add(slotChosen);
            RabbitHoleProxy.ReservedEnterSlotsPerPerson.Add(slotChosen, s.ObjectId);
        }
        /// <summary>
        /// Reserves a free exit slot from the standing or mounted list, starting at a random index
        /// and walking forward with wrap-around. For example, with three slots and a start of 2 it
        /// checks 2, 0, then 1. If every slot is reserved, it sleeps 30 ticks and scans again, for
        /// up to 15 sim minutes.
        /// </summary>
        protected Slot GetExitSlot(bool isMounted)
        {
            DateAndTime dateAndTime = SimClock.CurrentTime();
            List<Slot> list = isMounted ? RabbitHoleProxy.MountedExitSlots : RabbitHoleProxy.ExitSlots;
            do
            {
                int @int = RandomUtil.GetInt(0, list.Count - 1);
                int num = @int;
               Slot st;
                do
                {
                    st = list[num];
                    if (!RabbitHoleProxy.ReservedExitSlots.Contains(st))
                    {
                        RabbitHoleProxy.ReservedExitSlots.Add(st);
                        return st;
                    }
                    num++;
                    if (num >= list.Count)
                    {
                        num = 0;
                    }
                }
                while (num != @int);
                Simulator.Sleep(30u);
            }
            while (SimClock.ElapsedTime(TimeUnit.Minutes, dateAndTime) < 15f);
            // Once the 15-minute limit passes, every exit reservation is cleared, including those
            // held by other exiting sims, and a random slot is taken and reserved.
            RabbitHoleProxy.ReservedExitSlots.Clear();
            Slot slot = list[RandomUtil.GetInt(0, list.Count - 1)];
            RabbitHoleProxy.ReservedExitSlots.Add(slot);
            return slot;
        }

        

        
        /// <summary>
        /// Product version passed with the Model parameter in GetRabbitHoleStateMachine; it is the
        /// base game unless a subclass overrides it.
        /// </summary>
        public virtual ProductVersion AnimationProductVersion
        {
            get
            {
                return ProductVersion.BaseGame;
            }
        }

     
        
        public void SetOverrideNameString(string value)
        {
            mNameOverride = value;
        }

        /// <summary>
        /// Get the Work in Rabbit Hole string to display in pie menu for the specified actor.
        /// </summary>
        /// <param name="actor">The actor viewing the pie menu.</param>
        /// <returns>The localized pie menu label for the object.</returns>
        public virtual string WorkInRabbitHoleName(Sim actor)
        {
            string interactionName;
            {
                // Localized with the actor's gender so that gendered translations match the
                // viewing sim.
                interactionName = Localization.LocalizeString(actor.IsFemale, "Gameplay/Abstracts/RabbitHole/WorkInRabbitHole:InteractionName", new object[0]);
            }

            return interactionName;
        }

        /// <summary>
        /// Acquires the generic rabbit hole state machine once and caches it. A failed acquire
        /// returns null without caching, so a later call tries again. The Model parameter and the
        /// doors are set up only on the first successful acquire.
        /// </summary>
        public StateMachineClient GetRabbitHoleStateMachine()
        {
            if (mStateMachineClient != null)
            {
                return mStateMachineClient;
            }
            mStateMachineClient = StateMachineClient.Acquire(RabbitHoleProxy, "RabbitHoleGeneric");
            if (mStateMachineClient == null)
            {
                return null;
            }
            mStateMachineClient.SetParameter("Model", this.GetModelNameForAnimation(), this.AnimationProductVersion);
            SetupStateMachineDoors();
            return mStateMachineClient;
        }

        protected virtual string GetModelNameForAnimation()
        {
            // Defaults to the lower-cased runtime type name; for example, a subclass named
            // BigTower gives bigtower.
            return GetType().Name.ToLower();
        }

        protected TNSNames UpdateFieldTripCommon(Sim sim, float totalTime, InteractionInstance.LoopData loopData, float funIncreasePerHour, float performanceIncreasePerHour, float[] tnsPercents, TNSNames[] tnsIds, bool doTNS)
        {
            float deltaTime = loopData.mDeltaTime;
            // Fun changes only for teens and younger, while school performance or experience
            // updates whenever the sim has a school.
            if (sim.SimDescription.TeenOrBelow)
            {
                // deltaTime is treated as minutes, so the per-hour rates are divided by 60. For
                // example, 30 minutes at 10 fun per hour adds 5 fun.
                sim.Motives.ChangeValue(CommodityKind.Fun, deltaTime * funIncreasePerHour / 60f);
            }
            if (sim.CareerManager != null && sim.CareerManager.School != null)
            {
                sim.CareerManager.School.UpdatePerformanceOrExperience(deltaTime * performanceIncreasePerHour / 60f);
            }
            if (doTNS)
            {
                // Returns the notification whose fraction of totalTime was crossed during this
                // tick, checking thresholds in order. For example, with totalTime 120, a threshold
                // of 0.5, and lifetime moving from 55 to 65, 55/120 is about 0.46 and 65/120 about
                // 0.54, so the id at that index is returned. num tracks the index, so tnsIds must
                // be at least as long as tnsPercents.
                int num = 0;
                float[] array = tnsPercents;
                for (int i = 0; i < array.Length; i++)
                {
                    float num2 = array[i];
                    if (loopData.mLifeTime / totalTime > num2 && (loopData.mLifeTime - deltaTime) / totalTime < num2)
                    {
                        return tnsIds[num];
                    }
                    num++;
                }
            }
            // When no threshold was crossed, or doTNS is false, the result is TNSNames.Invalid.
            return TNSNames.Invalid;
        }
    }
}
