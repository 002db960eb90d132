/*
 * Runs routes for game objects (sims, boats, vehicles, large birds and marine life) by turning
 * each planned route into a queue of RouteAction steps and performing them one at a time. DoRoute
 * is the core: it may hand the route to a boat parent or a driver, seeds the queue with the action
 * for subpath 0, then loops on the head action, popping subpaths, replanning or restarting as each
 * result demands and asking GetRouteActionForSubPath for the next step. The queue,
 * mPreviousRouteAction and the water-entry counter are shared with OnReset, ForceRouteReplan,
 * KillRoute and the insert helpers, and DoRoute clears the queue whenever it exits. The RouteTo
 * helpers create a route with CreateRoute, plan it and pass it to DoRoute. Route events reach
 * subscribers through RoutingDelegate, and the PushSims family asks nearby sims to step aside,
 * optionally waiting for them to move.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Pools;
using static Sims3.Gameplay.Pools.Ocean;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Seasons;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ObjectComponents
{
    /// <summary>
    /// Subclasses supply CreateRoute, which every RouteTo helper and the turn-to-face planning use
    /// to get a route configured for the owner type; the rest of the routing loop is shared by all
    /// owners.
    /// </summary>
    public abstract class RoutingComponent : StaticObjectComponent
    {
        public const float kDestMovedTooFar = 0.175f;

        /// <summary>
        /// Queue of route steps for the route in progress. Index 0 is the action being performed.
        /// InsertRouteActionNext puts new steps at index 1, so they run right after the current
        /// one. The last entry is treated as the bottom-most action, and GetDestination,
        /// GetDistanceRemainingOnRoute and GetCurrentRoute read their route from it.
        /// </summary>
        protected List<RouteAction> mRouteActions = new List<RouteAction>();

        private const int kMaxActionCount = 30;

        /// <summary>
        /// Opaque path-type identifiers compared against PathData.PathType to pick the RouteAction
        /// that handles each subpath. The values must match what the route planner reports for each
        /// subpath, so they cannot be renumbered here on their own.
        /// </summary>
        private const PathType kPathTypeWalk = (PathType)1584002891;

        private const PathType kPathTypeRoad = unchecked((PathType)(-966784153));

        private const PathType kPathTypePortal = (PathType)1348865362;

        private const PathType kPathTypePortalTraversal = (PathType)1144997326;

        private const PathType kPathTypeHoverTrain = (PathType)1858382698;

        private const PathType kPathTypePond = unchecked((PathType)(-1985349929));

        private const PathType kPathTypeUfo = unchecked((PathType)(-1970913742));

        private const PathType kPathTypeBoat = unchecked((PathType)(-1924950774));

        private const PathType kPathTypeOcean = unchecked((PathType)(-1711228980));

        private const PathType kPathTypeStroller = unchecked((PathType)(-514019387));

        private const PathType kPathTypeWading = unchecked((PathType)(-375691819));

        private const PathType kPathTypeVehicle = unchecked((PathType)(-267509358));

        /// <summary>
        /// Held as a guid rather than a reference, so RoutingParent resolves the object again on
        /// each read instead of keeping it alive.
        /// </summary>
        protected ObjectGuid mRoutingParentGuid;

        /// <summary>
        /// Last action performed by the DoRoute loop. GetRouteActionForSubPath reads it to carry
        /// state from one subpath to the next, such as leaving the water after an ocean path or
        /// keeping a portal lane choice. The failure log also uses it to name the failing step.
        /// DoRoute sets it to null when it finishes, and OnReset does the same.
        /// </summary>
        protected RouteAction mPreviousRouteAction;

        /// <summary>
        /// Invoked once near the end of each DoRoute call that got past initial planning, with the
        /// owner and the overall success. It is not raised for the initial-plan failure or for the
        /// water-entry abort.
        /// </summary>
        private RouteActionsFinishedDelegate mRouteActionsFinishedHandlers;

        public static PrePlanProfileDelegate sPrePlanProfileCallback;

        public static PostPlanProfileDelegate sPostPlanProfileCallback;

        private const int kMaxWaterEntries = 10;

        /// <summary>
        /// Set once in Startup when the routing-failure trace channel logs at error level. It gates
        /// the detailed branch of LogFailure and LogCancellation, while the counters below are
        /// always updated.
        /// </summary>
        private static bool mbLogFailures;

        /// <summary>
        /// Static counters shared by all routing components. Each DoRoute that gets past the task
        /// and parent checks adds one call, each LogFailure adds one failure, and each
        /// LogCancellation adds one mid-route cancellation.
        /// </summary>
        private static ulong mnNumDoRouteCalls;

        private static ulong mnNumDoRouteFailures;

        private static ulong mnNumMidRouteCancellations;

        /// <summary>
        /// Counts how many times a GetInBoatRouteAction reached the queue head during one DoRoute
        /// call. It is zeroed before the action loop and on reset. Once it passes 10, DoRoute
        /// resets the owner instead of continuing, which stops a route that keeps re-entering water
        /// from cycling forever.
        /// </summary>
        private int mNumWaterEntriesThisRoute;

        public RoutingComponent()
        {
        }

        public RoutingComponent(GameObject o) : base(o)
        {
        }

        public abstract Route CreateRoute();

        /// <summary>
        /// Counts the failure even when detailed logging is off, then inspects the owner's lot and,
        /// for a sim, its current and next interaction targets. DoRoute calls it both for initial
        /// plan failures and for failures inside the action loop.
        /// </summary>
        public static void LogFailure(GameObject routingObject, RouteAction.FailureExplanation explanation, RoutePlanResult planResult, string errorText)
        {
            mnNumDoRouteFailures += (ulong)1;
            if (mbLogFailures)
            {
                if (routingObject.LotCurrent != null)
                {
                    string.IsNullOrEmpty(routingObject.LotCurrent.Address);
                }
                Sim simAsType = routingObject as Sim;
                if (simAsType != null)
                {
                    InteractionInstance actorsCurrentInteraction = simAsType.CurrentInteraction;
                    InteractionInstance nextInteraction = simAsType.InteractionQueue.GetNextInteraction();
                    if (actorsCurrentInteraction != null && actorsCurrentInteraction.Target != null && actorsCurrentInteraction.Target.LotCurrent != null)
                    {
                        string.IsNullOrEmpty(actorsCurrentInteraction.Target.LotCurrent.Address);
                    }
                    if (nextInteraction != null && nextInteraction.Target != null && nextInteraction.Target.LotCurrent != null)
                    {
                        string.IsNullOrEmpty(nextInteraction.Target.LotCurrent.Address);
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of LogFailure for routes cancelled partway. Unlike LogFailure, it tolerates
        /// a null routing object and checks it before reading the object's lot.
        /// </summary>
        public static void LogCancellation(GameObject routingObject, ExitReason exitReasons, string errorText)
        {
            mnNumMidRouteCancellations += (ulong)1;
            if (mbLogFailures)
            {
                if (routingObject != null && routingObject.LotCurrent != null)
                {
                    string.IsNullOrEmpty(routingObject.LotCurrent.Address);
                }
                Sim simAsType = routingObject as Sim;
                if (simAsType != null)
                {
                    InteractionInstance actorsCurrentInteraction = simAsType.CurrentInteraction;
                    InteractionInstance nextInteraction = simAsType.InteractionQueue.GetNextInteraction();
                    if (actorsCurrentInteraction != null && actorsCurrentInteraction.Target != null && actorsCurrentInteraction.Target.LotCurrent != null)
                    {
                        string.IsNullOrEmpty(actorsCurrentInteraction.Target.LotCurrent.Address);
                    }
                    if (nextInteraction != null && nextInteraction.Target != null && nextInteraction.Target.LotCurrent != null)
                    {
                        string.IsNullOrEmpty(nextInteraction.Target.LotCurrent.Address);
                    }
                }
            }
        }

        public static void LogTotals()
        {
            if (mbLogFailures)
            {
            }
        }

        /// <summary>
        /// Starts the sim and car routing subsystems before deciding whether failure logging is on.
        /// The flag is read only here, so a later change to the trace level has no effect until
        /// Startup runs again.
        /// </summary>
        public static void Startup()
        {
            SimRoutingComponent.SimStartup();
            CarRoutingComponent.CarStartup();
            if (EATrace.ShouldLog(LogLevel.Error, "RoutingFailures"))
            {
                mbLogFailures = true;
            }
        }

        /// <summary>
        /// Reports totals before the sim and car subsystems shut down, mirroring the order Startup
        /// used.
        /// </summary>
        public static void Shutdown()
        {
            LogTotals();
            SimRoutingComponent.SimShutdown();
            CarRoutingComponent.CarShutdown();
        }

        public override Type BaseType
        {
            get
            {
                return typeof(RoutingComponent);
            }
        }

        /// <summary>
        /// Abandons any route in progress. Only the head action gets OnReset, because it is the one
        /// mid-execution; queued actions are dropped without notice. Steering state kept under the
        /// owner's object id is reset. The dynamic footprint is switched off on the boat when
        /// riding one, or else on the owner, the same target DoRoute toggles around its action
        /// loop.
        /// </summary>
        public override void OnReset()
        {
            this.mNumWaterEntriesThisRoute = 0;
            if (this.mRouteActions.Count > 0)
            {
                RouteAction item = this.mRouteActions[0];
                if (item != null)
                {
                    item.OnReset();
                }
                this.mRouteActions.Clear();
            }
            this.mPreviousRouteAction = null;
            Route.ResetSteering(Owner.ObjectId);
            if (RoutingParent != null && RoutingParent is IBoat)
            {
                this.UpdateDynamicFootprint(RoutingParent as GameObject, false);
            }
            else
            {
                this.UpdateDynamicFootprint(Owner, false);
            }
            Sim owner = Owner as Sim;
            if (owner != null)
            {
                // Undoes any hoverboard posture that the route loop may have pushed while the sim
                // was outdoors.
                owner.RestoreUsedHoverboard();
            }
            base.OnReset();
        }

        /// <summary>
        /// True while any action is queued. DoRoute clears the queue on every exit, so between
        /// routes this stays false unless a caller inserts actions through the public insert
        /// methods.
        /// </summary>
        public virtual bool IsRouting
        {
            get
            {
                return this.mRouteActions.Count > 0;
            }
        }

        /// <summary>
        /// Object this one rides on, such as a boat. When it is set, DoRoute usually forwards
        /// routes to the parent's component instead of running them itself. Assigning null stores
        /// the invalid guid.
        /// </summary>
        public IGameObject RoutingParent
        {
            get
            {
                return GameObject.GetObject(this.mRoutingParentGuid);
            }
            set
            {
                if (value != null)
                {
                    this.mRoutingParentGuid = value.ObjectId;
                }
                else
                {
                    this.mRoutingParentGuid = ObjectGuid.InvalidObjectGuid;
                }
            }
        }

        /// <summary>
        /// The add and remove accessors are synchronized on this instance, so subscribers added
        /// from different tasks are combined into the handler without losing updates.
        /// </summary>
        public event RouteActionsFinishedDelegate OnRouteActionsFinished
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.mRouteActionsFinishedHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.mRouteActionsFinishedHandlers -= value;
            }
        }

        /// <summary>
        /// Reads the goal from the last queued action, which holds the route being followed. When
        /// nothing is routing, or the bottom action is not a follow action, dest falls back to the
        /// owner's current position and false is returned. Callers must therefore check the result
        /// rather than trust dest.
        /// </summary>
        public bool GetDestination(out Vector3 dest)
        {
            FollowRouteAction followRouteAction = this.GetBottomMostRouteAction() as FollowRouteAction;
            if (followRouteAction != null && followRouteAction.RouteToBeFollowed != null)
            {
                return followRouteAction.RouteToBeFollowed.GetDestPoint(out dest);
            }
            dest = Owner.Position;
            return false;
        }

        /// <summary>
        /// Null when GetDestination finds no destination; otherwise the lot under the goal point.
        /// </summary>
        public Lot GetDestinationLot()
        {
            Vector3 destination;
            if (this.GetDestination(out destination))
            {
                return LotManager.GetLotAtPoint(destination);
            }
            return null;
        }

        /// <summary>
        /// Returns 0 when no follow action is at the bottom of the queue, so callers cannot tell an
        /// idle owner from one that has just arrived.
        /// </summary>
        public float GetDistanceRemainingOnRoute()
        {
            FollowRouteAction followRouteAction = this.GetBottomMostRouteAction() as FollowRouteAction;
            if (followRouteAction != null && followRouteAction.RouteToBeFollowed != null)
            {
                return followRouteAction.RouteToBeFollowed.GetDistanceRemaining();
            }
            return 0f;
        }

        /// <summary>
        /// Bottom of the queue is the last list entry: for [A, B, C] it returns C, and for an empty
        /// queue it returns null.
        /// </summary>
        private RouteAction GetBottomMostRouteAction()
        {
            int count = this.mRouteActions.Count;
            if (count > 0)
            {
                return this.mRouteActions[count - 1];
            }
            return null;
        }

        /// <summary>
        /// Unlike GetDestination, this returns the follow action's route as is, which may be null.
        /// </summary>
        public Route GetCurrentRoute()
        {
            FollowRouteAction followRouteAction = this.GetBottomMostRouteAction() as FollowRouteAction;
            if (followRouteAction != null)
            {
                return followRouteAction.RouteToBeFollowed;
            }
            return null;
        }

        /// <summary>
        /// Builds an event in script and sends it through RoutingDelegate, so the same routing and
        /// travelling subscribers see it as they would see an engine event.
        /// </summary>
        public void SimulateRoutingEvent(RouteEvent.tEventType type, Vector3 eventPos, Vector3 eventSrc, Vector3 eventDir, float distTraveled, float distRemaining, ObjectGuid objId, uint data, uint data2)
        {
            RoutingComponent.RouteEventScriptSimulated rese = new RoutingComponent.RouteEventScriptSimulated(type, eventPos, eventSrc, eventDir, distTraveled, distRemaining, objId, data, data2);
            this.SimulateRoutingEvent(rese);
        }

        public void SimulateRoutingEvent(RoutingComponent.RouteEventScriptSimulated ress)
        {
            this.RoutingDelegate(ress);
        }

        /// <summary>
        /// Hook called by DoRoute after the initial plan succeeds and before any action is queued.
        /// An override may change the route, which is why DoRoute checks PlanResult again right
        /// after calling it.
        /// </summary>
        protected virtual void OnAboutToStartFollowingRoute(Route r)
        {
        }

        /// <summary>
        /// True as soon as any subpath is not of the boat type. For example, subpaths [boat, walk]
        /// return true at index 1, while [boat, boat] return false. A null or unsuccessfully
        /// planned route also returns false. DoRoute uses this to decide whether a boat route has a
        /// walking leg that the rider must handle.
        /// </summary>
        public static bool PlannedRouteHasNonBoatSubpath(Route r)
        {
            if (r != null && r.PlanResult.Succeeded())
            {
                for (uint i = 0u; i < r.GetNumPaths(); i += 1u)
                {
                    PathData pathData = r.GetPathData(i);
                    if (pathData.PathType != kPathTypeBoat)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Toggles the dynamic footprint of a sim, plus the slave sims its posture moves along, or
        /// of an owner whose routing component is a boat's. Owners of any other kind are left
        /// alone. DoRoute turns the footprint off before its action loop and back on afterward.
        /// </summary>
        public void UpdateDynamicFootprint(GameObject owner, bool bEnable)
        {
            Sim simOwner = owner as Sim;
            if (simOwner != null)
            {
                if (bEnable)
                {
                    simOwner.SimRoutingComponent.EnableDynamicFootprint();
                }
                else
                {
                    simOwner.SimRoutingComponent.DisableDynamicFootprint();
                }
                List<GameObject> list = null;
                bool slavesRoute;
                // Slaves are updated only when the posture reports that they route along with the
                // master; slave objects that are not sims, or that have no routing component, are
                // skipped.
                if (simOwner.Posture.HasSlaveRouteObjects(out list, out slavesRoute) && slavesRoute)
                {
                    foreach (GameObject gameObject in list)
                    {
                        Sim sim = gameObject as Sim;
                        if (sim != null)
                        {
                            SimRoutingComponent simRoutingComponent = sim.SimRoutingComponent;
                            if (simRoutingComponent != null)
                            {
                                if (bEnable)
                                {
                                    sim.SimRoutingComponent.EnableDynamicFootprint();
                                }
                                else
                                {
                                    sim.SimRoutingComponent.DisableDynamicFootprint();
                                }
                            }
                        }
                    }
                    return;
                }
            }
            else
            {
                BoatRoutingComponent boatRoutingComponent = owner.RoutingComponent as BoatRoutingComponent;
                if (boatRoutingComponent != null)
                {
                    if (bEnable)
                    {
                        boatRoutingComponent.EnableDynamicFootprint();
                        return;
                    }
                    boatRoutingComponent.DisableDynamicFootprint();
                }
            }
        }

        public virtual bool DoRoute(Route r)
        {
            Sim sim = Owner as Sim;
            // A sim's route must run on that sim's own task unless the route is flagged safe to
            // execute from another task. Otherwise the call returns false at once, without
            // planning, counting, logging or touching the queue.
            if (!r.ExecutionFromNonSimTaskIsSafe && sim != null && Simulator.CurrentTask != Owner.ObjectId)
            {
                GameObject gameObject = Simulator.CurrentTask.ObjectFromId<GameObject>();
                return false;
            }
            // A rider normally delegates to its parent. With a boat parent, the rider keeps the
            // route when the boat walk-route option is off, or when it is on and the successful
            // plan has a non-boat leg. In every other case, including any non-boat parent, the
            // parent's component runs the route and its result is returned.
            if (RoutingParent != null)
            {
                bool routeHere = false;
                if (RoutingParent is IBoat)
                {
                    if (!r.GetOption2(Route.RouteOption2.ShouldBoatMaybePlanWalkRoute))
                    {
                        routeHere = true;
                    }
                    else
                    {
                        RoutePlanResult planResult = r.PlanResult;
                        routeHere = planResult.Succeeded() && PlannedRouteHasNonBoatSubpath(r);
                    }
                }
                if (!routeHere)
                {
                    return RoutingParent.RoutingComponent.DoRoute(r);
                }
            }
            else if (Owner is IBoat)
            {
                // A boat hands a successfully planned route to its driver when the walk-route
                // option is off or the plan has a non-boat leg. With no driver, a failed plan, or
                // a boat-only plan under that option, the boat runs the route itself.
                RoutePlanResult planResult2 = r.PlanResult;
                if (planResult2.Succeeded() && (!r.GetOption2(Route.RouteOption2.ShouldBoatMaybePlanWalkRoute) || PlannedRouteHasNonBoatSubpath(r)))
                {
                    Sim driver = (Owner as IBoat).GetDriver();
                    if (driver != null)
                    {
                        return driver.RoutingComponent.DoRoute(r);
                    }
                }
            }
            // Drops any steps left in the queue so the loop starts from this route's first
            // subpath.
            this.mRouteActions.Clear();
            bool success = true;
            bool result;
            try
            {
                RouteAction.FailureExplanation failureExplanation = RouteAction.FailureExplanation.None;
                RoutingComponent.mnNumDoRouteCalls += (ulong)1;
                RoutePlanResult planResult3 = r.PlanResult;
                if (planResult3.Succeeded())
                {
                    this.OnAboutToStartFollowingRoute(r);
                    RoutePlanResult planResult4 = r.PlanResult;
                    if (planResult4.Succeeded())
                    {
                        // Seeds the queue with the action for subpath 0. Both arguments are r
                        // because nothing has been popped yet.
                        this.PushActionsForRoute(r, r);
                        if (sim != null)
                        {
                            // Backpack, cane and jetpack postures are pushed after the first step
                            // is queued and before any step runs.
                            sim.PushBackpackPostureIfNecessary();
                            sim.PushCanePostureIfNecessary();
                            sim.PushJetpackPostureIfNecessary();
                        }
                    }
                    else
                    {
                        success = false;
                    }
                }
                else
                {
                    success = false;
                }
                if (!success)
                {
                    // A failed initial plan never enters the action loop. The route's action
                    // result is set, false is returned, and the finally block still clears the
                    // queue and restores any hoverboard.
                    failureExplanation |= RouteAction.FailureExplanation.InitialPlanFailure;
                    RoutingComponent.LogFailure(Owner, RouteAction.FailureExplanation.InitialPlanFailure, r.PlanResult, "Initial Path Plan Failure (WILL NOT play route fail)");
                    r.SetRouteActionResult(2u);
                    result = false;
                }
                else
                {
                    // The footprint is switched off on the boat when riding one, otherwise on the
                    // owner, for the whole loop. The same target is switched back on after the
                    // loop ends normally.
                    if (this.RoutingParent != null && this.RoutingParent is IBoat)
                    {
                        this.UpdateDynamicFootprint(this.RoutingParent as GameObject, false);
                    }
                    else
                    {
                        this.UpdateDynamicFootprint(Owner, false);
                    }
                    bool actionsSucceeded = true;
                    Route route = r;
                    // Captured before moving, so the outerwear check after the loop can tell that
                    // a sim went from outside to inside.
                    bool isOutside = Owner.IsOutside;
                    this.mNumWaterEntriesThisRoute = 0;
                    // Each pass performs the head action. It then either removes that action and
                    // may queue the next subpath's step, or, on failure, merges flags and clears
                    // the queue. The loop ends once the queue is empty.
                    while (this.mRouteActions.Count != 0)
                    {
                        // A queue longer than 30 ends the route as failed. The queue is cleared
                        // without notifying its actions, and no failure flag is added.
                        if (this.mRouteActions.Count > 30)
                        {
                            actionsSucceeded = false;
                            this.mRouteActions.Clear();
                            break;
                        }
                        // Each time a get-in-boat step reaches the head, the count rises. On the
                        // eleventh entry within one call, a sim is reset and sent home and other
                        // owners are just reset. DoRoute then returns false at once, skipping the
                        // footprint restore, SetRouteActionResult and the finished handlers; only
                        // the finally block still runs.
                        GetInBoatRouteAction getInBoatRouteAction = this.mRouteActions[0] as GetInBoatRouteAction;
                        if (getInBoatRouteAction != null)
                        {
                            this.mNumWaterEntriesThisRoute++;
                            if (this.mNumWaterEntriesThisRoute > 10)
                            {
                                if (sim != null)
                                {
                                    sim.SetToResetAndSendHome();
                                }
                                else
                                {
                                    Owner.SetObjectToReset();
                                }
                                result = false;
                                return result;
                            }
                        }
                        // Re-checked on every pass, so a sim that steps outdoors partway through
                        // the route can pick up a hoverboard for the remaining steps.
                        if (sim != null && sim.IsOutside)
                        {
                            sim.PushHoverboardPostureIfNecessary();
                        }
                        RouteAction.ActionResult actionResult = this.mRouteActions[0].PerformAction();
                        // PerformAction can clear the queue itself (reset, kill, nested route; a sim
                        // whose social partner resets it from its own task); an empty queue here
                        // means the action abandoned the route, so it counts as an internal plan failure.
                        if (this.mRouteActions.Count == 0)
                        {
                            failureExplanation |= RouteAction.FailureExplanation.InternalPlanFailure;
                            actionsSucceeded = false;
                            break;
                        }
                        else
                        {
                            // A head action that was forcibly replanned has its pop-path result
                            // turned into follow-path. The current subpath is then not popped, and
                            // the next step is built from the freshly planned subpath 0.
                            if (this.mRouteActions[0].ForciblyReplanned && actionResult == RouteAction.ActionResult.ContinueAndPopPath)
                            {
                                actionResult = RouteAction.ActionResult.ContinueAndFollowPath;
                            }
                            // Recorded before any result handling, so both the failure log and the
                            // next GetRouteActionForSubPath call see the action that just ran.
                            this.mPreviousRouteAction = this.mRouteActions[0];
                            // Any result outside the five Continue variants is a failure. The
                            // action's own explanation flags are merged in, and the queue is
                            // cleared, which ends the loop.
                            if (actionResult != RouteAction.ActionResult.Continue && actionResult != RouteAction.ActionResult.ContinueAndPopPath && actionResult != RouteAction.ActionResult.ContinueAndPopPathAndReplan && actionResult != RouteAction.ActionResult.ContinueAndPopPathAndRestart && actionResult != RouteAction.ActionResult.ContinueAndFollowPath)
                            {
                                failureExplanation |= this.mPreviousRouteAction.FailureExplanations;
                                actionsSucceeded = false;
                                this.mRouteActions.Clear();
                            }
                            else
                            {
                                this.mRouteActions.RemoveAt(0);
                                // Popping is allowed only while more than one subpath remains or
                                // the route loops. With 3 subpaths, ContinueAndPopPath drops the
                                // first and queues the step for the new subpath 0. With 1 subpath,
                                // nothing is popped or queued, the queue empties, and the route
                                // ends as a success.
                                bool canPopPath = route.GetNumPaths() > 1u || route.IsLoop();
                                if (actionResult == RouteAction.ActionResult.ContinueAndPopPath && canPopPath || actionResult == RouteAction.ActionResult.ContinueAndPopPathAndRestart || actionResult == RouteAction.ActionResult.ContinueAndPopPathAndReplan)
                                {
                                    if (canPopPath)
                                    {
                                        route.PopPath();
                                    }
                                    // The replan starts from where the owner physically is. That
                                    // is the boat's floor position when riding one, a swimming
                                    // sim's actual position rather than the floor beneath it, or
                                    // otherwise the owner's floor position. Only without an owner
                                    // does it fall back to the start of the route's first subpath.
                                    if (actionResult == RouteAction.ActionResult.ContinueAndPopPathAndReplan)
                                    {
                                        Vector3 replanPosition = default(Vector3);
                                        if (this.RoutingParent != null && this.RoutingParent is IBoat)
                                        {
                                            replanPosition = this.RoutingParent.PositionOnFloor;
                                        }
                                        else if (Owner != null)
                                        {
                                            if (sim != null && sim.Posture is SwimmingInPool)
                                            {
                                                replanPosition = Owner.Position;
                                            }
                                            else
                                            {
                                                replanPosition = Owner.PositionOnFloor;
                                            }
                                        }
                                        else
                                        {
                                            route.GetPathStartPoint(0u, ref replanPosition);
                                        }
                                        route.ReplanFromPoint(replanPosition);
                                    }
                                    // A restart replans from the owner's floor position after
                                    // clearing three route options. It still ends this call as
                                    // failed, with CancelledByScript, and empties the queue.
                                    if (actionResult == RouteAction.ActionResult.ContinueAndPopPathAndRestart)
                                    {
                                        Vector3 restartPosition = default(Vector3);
                                        if (Owner != null)
                                        {
                                            restartPosition = Owner.PositionOnFloor;
                                        }
                                        else
                                        {
                                            route.GetPathStartPoint(0u, ref restartPosition);
                                        }
                                        route.SetOption((Route.RouteOption)16L, false);
                                        route.SetOption(Route.RouteOption.FirstPointAddedWithPositionOnObject, false);
                                        route.SetOption2(Route.RouteOption2.HasAnimateSimSweatFxObject, false);
                                        route.ReplanFromPoint(restartPosition);
                                        failureExplanation |= RouteAction.FailureExplanation.CancelledByScript;
                                        actionsSucceeded = false;
                                        this.mRouteActions.Clear();
                                    }
                                    else
                                    {
                                        // After a pop or a replan, the next subpath's step is
                                        // queued only if the plan still holds. Otherwise
                                        // ReplanFailure is recorded and the loop ends, even when
                                        // only a pop happened.
                                        RoutePlanResult planResult5 = route.PlanResult;
                                        if (planResult5.Succeeded())
                                        {
                                            this.PushActionsForRoute(r, route);
                                        }
                                        else
                                        {
                                            failureExplanation |= RouteAction.FailureExplanation.ReplanFailure;
                                            actionsSucceeded = false;
                                            this.mRouteActions.Clear();
                                        }
                                    }
                                }
                                else if (actionResult == RouteAction.ActionResult.ContinueAndFollowPath && r.GetNumPaths() > 0u)
                                {
                                    // Keeps the current subpath and queues a step for it again,
                                    // provided r still has subpaths and a good plan. A failed plan
                                    // counts as InternalPlanFailure. With no subpaths left,
                                    // nothing is queued and the loop ends.
                                    RoutePlanResult planResult6 = r.PlanResult;
                                    if (planResult6.Succeeded())
                                    {
                                        this.PushActionsForRoute(r, route);
                                    }
                                    else
                                    {
                                        failureExplanation |= RouteAction.FailureExplanation.InternalPlanFailure;
                                        actionsSucceeded = false;
                                        this.mRouteActions.Clear();
                                    }
                                }
                            }
                        }
                    }
                    this.mRouteActions.Clear();
                    // Written to the route on every normal exit from the loop, including success,
                    // when the value stays at None.
                    r.SetRouteActionResult((uint)failureExplanation);
                    if (!actionsSucceeded)
                    {
                        if (this.mPreviousRouteAction == null)
                        {
                            RoutingComponent.LogFailure(Owner, failureExplanation, r.PlanResult, "(Null mPreviousRouteAction failure)");
                        }
                        else
                        {
                            RoutingComponent.LogFailure(Owner, failureExplanation, r.PlanResult, "(failure in " + this.mPreviousRouteAction.ToString() + ")");
                        }
                    }
                    if (this.RoutingParent != null && this.RoutingParent is IBoat)
                    {
                        this.UpdateDynamicFootprint(this.RoutingParent as GameObject, true);
                    }
                    else
                    {
                        this.UpdateDynamicFootprint(Owner, true);
                    }
                    // Success needs every action to have continued and r's plan to still succeed
                    // after any replans made during the loop. A replan that left the plan failed
                    // makes the whole call fail.
                    success = (actionsSucceeded && route == r && r.PlanResult.Succeeded());
                    this.mPreviousRouteAction = null;
                    if (this.mRouteActionsFinishedHandlers != null)
                    {
                        // Handlers run before the outfit and mermaid adjustments below, so they
                        // see the sim as it arrived.
                        this.mRouteActionsFinishedHandlers(Owner, success);
                    }
                    // With seasons enabled, a human child-or-older sim that started outside, is
                    // inside after a successful route, and is wearing outerwear changes out of it.
                    if (SeasonsManager.Enabled && success && isOutside && sim != null && sim.IsHuman && sim.SimDescription.ChildOrAbove && !sim.IsOutside && sim.CurrentOutfitCategory == OutfitCategories.Outerwear)
                    {
                        sim.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.RemovingOuterwear);
                    }
                    if (sim != null)
                    {
                        // A short pool entry leaves a flag on the swimming posture. It is cleared
                        // once here, after the route, and a mature mermaid gets her tail put on at
                        // that point.
                        SwimmingInPool swimmingInPool = sim.Posture as SwimmingInPool;
                        if (swimmingInPool != null && swimmingInPool.UsedShortEntryAnimation)
                        {
                            swimmingInPool.UsedShortEntryAnimation = false;
                            if (sim.SimDescription.IsMatureMermaid)
                            {
                                OccultMermaid.PutOnTailWithSpin(sim.SimDescription);
                            }
                        }
                    }
                }
            }
            catch (ResetException)
            {
                // On reset, the head action gets OnReset just as in OnReset, the queue is dropped,
                // and the exception is rethrown to the caller.
                success = false;
                if (this.mRouteActions.Count > 0)
                {
                    RouteAction routeAction = this.mRouteActions[0];
                    if (routeAction != null)
                    {
                        routeAction.OnReset();
                    }
                }
                this.mRouteActions.Clear();
                throw;
            }
            catch (Exception)
            {
                success = false;
                throw;
            }
            finally
            {
                // Runs on every exit, including the early water-entry return and rethrown
                // exceptions, so this call never leaves steps queued and any hoverboard it pushed
                // is restored.
                this.mRouteActions.Clear();
                if (sim != null)
                {
                    sim.RestoreUsedHoverboard();
                }
            }
            return success;
        }

        /// <summary>
        /// Only the head action can take new paths, and only when it is a follow action; an idle
        /// owner, or one performing any other kind of step, returns false.
        /// </summary>
        public bool SubstitutePathsFromRoute(Route r)
        {
            if (this.mRouteActions.Count > 0)
            {
                FollowRouteAction followRouteAction = this.mRouteActions[0] as FollowRouteAction;
                if (followRouteAction != null)
                {
                    return followRouteAction.SubstitutePathsFromRoute(r);
                }
            }
            return false;
        }

        /// <summary>
        /// Always builds the step for subpath 0 of processedPath, because DoRoute pops finished
        /// subpaths off the front. A null step queues nothing, so the loop ends after the current
        /// action. r is passed along because the stroller case looks up the lot at r's current
        /// start point.
        /// </summary>
        private void PushActionsForRoute(Route r, Route processedPath)
        {
            RouteAction routeActionForSubPath = this.GetRouteActionForSubPath(r, 0u, processedPath);
            if (routeActionForSubPath != null)
            {
                this.InsertRouteActionNext(routeActionForSubPath);
            }
        }

        /// <summary>
        /// Reports whether the master sim moves other objects along with it, checking in order:
        /// slaves declared by the posture, then a stroller the sim is pushing, then a dog on a walk
        /// that is ready to follow. Each found object is appended to slaveObjects and set as an
        /// ignored obstacle on processedPath, so the route does not steer around its own
        /// companions. The child in a stroller is ignored but not appended. bSlavesRoute comes from
        /// the posture in the first case and is set true in the others.
        /// </summary>
        protected bool IsSlaveRoute(Sim masterRoutingSim, ref List<GameObject> slaveObjects, ref bool bSlavesRoute, Route processedPath)
        {
            if (masterRoutingSim != null)
            {
                List<GameObject> list = null;
                if (masterRoutingSim.Posture.HasSlaveRouteObjects(out list, out bSlavesRoute))
                {
                    foreach (GameObject gameObject in list)
                    {
                        slaveObjects.Add(gameObject);
                        if (processedPath != null)
                        {
                            processedPath.AddObjectToIgnoreForRoute(gameObject.ObjectId);
                        }
                    }
                    return true;
                }
                if (masterRoutingSim.CarryingChildPosture != null && masterRoutingSim.CarryingChildPosture.Stroller != null)
                {
                    slaveObjects.Add((GameObject)masterRoutingSim.CarryingChildPosture.Stroller);
                    if (processedPath != null)
                    {
                        processedPath.AddObjectToIgnoreForRoute(masterRoutingSim.CarryingChildPosture.Stroller.ObjectId);
                        processedPath.AddObjectToIgnoreForRoute(masterRoutingSim.CarryingChildPosture.Child.ObjectId);
                    }
                    bSlavesRoute = true;
                    return true;
                }
                Sim.GoForWalkWithDog goForWalkWithDog = masterRoutingSim.CurrentInteraction as Sim.GoForWalkWithDog;
                if (goForWalkWithDog != null && goForWalkWithDog.ReadyForSlaveRoute)
                {
                    slaveObjects.Add((GameObject)goForWalkWithDog.Target);
                    if (processedPath != null)
                    {
                        processedPath.AddObjectToIgnoreForRoute(goForWalkWithDog.Target.ObjectId);
                    }
                    bSlavesRoute = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the step for one subpath from the owner kind and the subpath's type. For sims,
        /// transition steps are checked first and returned in place of the follow step: leaving a
        /// stroller, leaving pond or ocean water, and putting away or pulling out an umbrella.
        /// </summary>
        public RouteAction GetRouteActionForSubPath(Route r, uint subPathIndex, Route processedPath)
        {
            // An out-of-range index returns null; for example, index 0 of a route whose subpaths
            // have all been popped.
            if (subPathIndex >= processedPath.GetNumPaths())
            {
                return null;
            }
            PathData pathData = processedPath.GetPathData(subPathIndex);
            Sim routerSim = Owner as Sim;
            if (routerSim != null)
            {
                List<GameObject> slaveObjects = new List<GameObject>();
                bool slavesRoute = false;
                // Slave detection runs for every sim subpath, not only walking ones, because it
                // also registers the slaves as ignored obstacles on processedPath.
                bool isSlaveRoute = this.IsSlaveRoute(routerSim, ref slaveObjects, ref slavesRoute, processedPath);
                routerSim.SimRoutingComponent.UpdateWalkStyle();
                SimWalkStyleRules style = new SimWalkStyleRules(routerSim);
                Sim.WalkStyle adjustedWalkStyleForRoute = style.GetAdjustedWalkStyleForRoute(processedPath);
                // A stroller is usable only on a stroller-type subpath, when the sim's requested
                // walk style allows a stroller and the style adjusted for this route is still a
                // walk. A sim already using a stroller in any other case is first taken out of it.
                bool canUseStroller = pathData.PathType == kPathTypeStroller;
                if (canUseStroller)
                {
                    canUseStroller = SimWalkStyleRules.CanUseStrollerForRequestedWalkStyle(routerSim.SimRoutingComponent.SimWalkStyle);
                }
                if (canUseStroller)
                {
                    canUseStroller = SimWalkStyleRules.IsWalking(adjustedWalkStyleForRoute);
                }
                if (!canUseStroller && routerSim.SimRoutingComponent.UsingStroller)
                {
                    return new GetOutOfStrollerRouteAction(routerSim, processedPath);
                }
                // A sim still in pond or ocean posture must leave the water first when the next
                // subpath does not match how it is moving. Wading continues only onto wading,
                // ocean or portal paths, and the listed pond styles continue only onto pond paths.
                // Other walk styles skip this check.
                PondAndOceanRoutingPosture pondAndOceanPosture = routerSim.Posture as PondAndOceanRoutingPosture;
                if (pondAndOceanPosture != null)
                {
                    switch (pondAndOceanPosture.WalkStyleToUse)
                    {
                        case Sim.WalkStyle.Wade:
                            if (pathData.PathType != kPathTypeWading && pathData.PathType != kPathTypeOcean && pathData.PathType != kPathTypePortal)
                            {
                                return new GoFromPondOrOceanWalkToStandingRouteAction(routerSim);
                            }
                            break;
                        case Sim.WalkStyle.Run:
                        case Sim.WalkStyle.IceSkate:
                        case Sim.WalkStyle.IceSkateSlow:
                        case Sim.WalkStyle.IceSkateSlowPostStumble:
                        case Sim.WalkStyle.IceSkateSlowPostStumble2:
                        case Sim.WalkStyle.CautiousWalkPond:
                            if (pathData.PathType != kPathTypePond)
                            {
                                return new GoFromPondOrOceanWalkToStandingRouteAction(routerSim);
                            }
                            break;
                    }
                }
                // Checked before the path-type switch, so an umbrella is put away ahead of any
                // step that needs it stowed.
                if (Umbrella.ShouldPutAwayUmbrella(routerSim, pathData.PathType, adjustedWalkStyleForRoute))
                {
                    return new Umbrella.PutAwayUmbrellaRouteAction(routerSim, processedPath);
                }
                switch (pathData.PathType)
                {
                    case kPathTypeWalk:
                    case kPathTypeRoad:
                        // Umbrellas come out only when more than 1.5 distance units of route
                        // remain and the umbrella rules agree for the adjusted walk style.
                        if (processedPath.GetDistanceRemaining() > 1.5f && Umbrella.ShouldStartUsingUmbrella(routerSim, adjustedWalkStyleForRoute))
                        {
                            return new Umbrella.PullOutUmbrellaRouteAction(routerSim, processedPath);
                        }
                        // After an ocean path, a walking subpath first needs the sim to get back
                        // to standing out of the water.
                        if (this.mPreviousRouteAction is FollowOceanPathAction)
                        {
                            return new GoFromPondOrOceanWalkToStandingRouteAction(routerSim);
                        }
                        if (!isSlaveRoute)
                        {
                            return new FollowSubPathRouteAction(Owner, processedPath);
                        }
                        return new FollowSubPathRouteAction(Owner, processedPath, slaveObjects, slavesRoute);
                    case kPathTypeOcean:
                        return new FollowOceanPathAction(routerSim, processedPath);
                    case kPathTypeWading:
                        return new StartWadingRouteAction(routerSim, processedPath);
                    case kPathTypePond:
                        return new PondManager.StartRoutingOnPondRouteAction(routerSim, processedPath);
                    case kPathTypeStroller:
                        {
                            // The sim must be carrying a child. With a stroller already attached,
                            // it follows the path with the stroller as a slave. Otherwise a
                            // stroller on the lot where the route currently starts is fetched and
                            // set as an ignored obstacle. If none is found, the sim walks the
                            // stroller path normally.
                            if (canUseStroller && routerSim.CarryingChildPosture != null)
                            {
                                if (routerSim.CarryingChildPosture.Stroller != null)
                                {
                                    return new FollowSubPathRouteAction(routerSim, processedPath, slaveObjects, slavesRoute);
                                }
                                Stroller stroller = Stroller.GetStroller(routerSim, LotManager.GetLotAtPoint(r.GetCurrentStartPoint()));
                                if (stroller != null)
                                {
                                    processedPath.AddObjectToIgnoreForRoute(stroller.ObjectId);
                                    return new GetInStrollerRouteAction(Owner as Sim, processedPath);
                                }
                            }
                            return new FollowSubPathRouteAction(Owner, processedPath);
                        }
                    case kPathTypeVehicle:
                        return new GetInVehicleRouteAction(Owner as Sim, processedPath);
                    case kPathTypeBoat:
                        {
                            // A sim seated in a boat follows the path in that boat, with
                            // passengers as slaves when the boat reports them. A sim not yet
                            // seated gets in a boat first.
                            SittingInBoat sittingInBoat = routerSim.Posture as SittingInBoat;
                            if (sittingInBoat != null)
                            {
                                IBoat boat = sittingInBoat.Container as IBoat;
                                if (boat != null)
                                {
                                    if (boat.IsSlaveRoute(ref slaveObjects, ref slavesRoute, processedPath))
                                    {
                                        return new BoatFollowSubPathRouteAction(boat as GameObject, processedPath, slaveObjects, slavesRoute);
                                    }
                                    return new BoatFollowSubPathRouteAction(boat as GameObject, processedPath);
                                }
                            }
                            return new GetInBoatRouteAction(Owner as Sim, processedPath);
                        }
                    case kPathTypeUfo:
                        return new GetInUFORouteAction(Owner as Sim, processedPath);
                    case kPathTypePortal:
                        {
                            // A missing portal object or portal component returns null, so nothing
                            // is queued. Route-through portals are walked, possibly with slaves;
                            // other portals are animated through and take no slaves.
                            GameObject portalObject = GameObject.GetObject(pathData.ObjectId);
                            if (portalObject == null || portalObject.PortalComponent == null)
                            {
                                return null;
                            }
                            if (portalObject.PortalComponent.GetPortalObjectType() == PortalObjectType.RouteThroughPortalObject)
                            {
                                if (!isSlaveRoute)
                                {
                                    return new PortalRouteThroughAction(Owner as Sim, processedPath, portalObject, pathData.PortalStartPos);
                                }
                                return new PortalRouteThroughAction(Owner as Sim, processedPath, portalObject, pathData.PortalStartPos, slaveObjects, slavesRoute);
                            }
                            return new PortalAnimateThroughAction(Owner as Sim, processedPath, portalObject, pathData.PortalStartPos);
                        }
                    case kPathTypePortalTraversal:
                        {
                            // Traversal keeps the lane preference from the route-through portal
                            // step that ran just before it. After any other step, no lane is
                            // preferred.
                            PortalRouteThroughAction previousPortalAction = this.mPreviousRouteAction as PortalRouteThroughAction;
                            bool preferredLaneSelected;
                            if (previousPortalAction != null)
                            {
                                preferredLaneSelected = previousPortalAction.PreferredLaneSelected;
                            }
                            else
                            {
                                preferredLaneSelected = false;
                            }
                            GameObject traversalObject = GameObject.GetObject(pathData.ObjectId);
                            if (traversalObject == null || traversalObject.PortalComponent == null)
                            {
                                return null;
                            }
                            if (!isSlaveRoute)
                            {
                                return new PortalTraversalAction(Owner as Sim, processedPath, traversalObject, pathData.PortalStartPos, preferredLaneSelected);
                            }
                            return new PortalTraversalAction(Owner as Sim, processedPath, traversalObject, pathData.PortalStartPos, preferredLaneSelected, slaveObjects, slavesRoute);
                        }
                    case kPathTypeHoverTrain:
                        return new GetInHoverTrainRouteAction(Owner as Sim, processedPath, pathData.ObjectId);
                }
            }
            else if (Owner is IBoat)
            {
                // A boat owner always follows its subpath directly, whatever the path type, with
                // passengers as slaves when the boat says they move along.
                IBoat boatOwner = Owner as IBoat;
                List<GameObject> alsoMovingBoatPassengers = new List<GameObject>();
                bool boatSlavesRoute = false;
                if (boatOwner.IsSlaveRoute(ref alsoMovingBoatPassengers, ref boatSlavesRoute, processedPath))
                {
                    return new BoatFollowSubPathRouteAction(Owner, processedPath, alsoMovingBoatPassengers, boatSlavesRoute);
                }
                return new BoatFollowSubPathRouteAction(Owner, processedPath);
            }
            else if (Owner is Vehicle)
            {
                // Vehicles follow walk, road, vehicle and portal paths with the vehicle step and
                // boat paths with the boat step. Any other type falls through to null.
                switch (pathData.PathType)
                {
                    case kPathTypePortal:
                    case kPathTypeWalk:
                    case kPathTypeRoad:
                    case kPathTypeVehicle:
                        return new VehicleFollowSubPathRouteAction(Owner, processedPath);
                    case kPathTypeBoat:
                        return new BoatFollowSubPathRouteAction(Owner, processedPath);
                }
            }
            else if (Owner is ILargeBird || Owner is MarineLifeBase)
            {
                // Large birds and marine life follow every path type with the plain follow step.
                return new FollowSubPathRouteAction(Owner, processedPath);
            }
            // An unhandled owner or path type returns null, so PushActionsForRoute queues nothing
            // and the route ends after the current step.
            return null;
        }

        public RouteAction GetCurrentRouteAction()
        {
            if (this.mRouteActions.Count > 0)
            {
                return this.mRouteActions[0];
            }
            return null;
        }

        public RouteAction GetPreviousRouteAction()
        {
            return this.mPreviousRouteAction;
        }

        /// <summary>
        /// Null when the action is first in the queue or absent from it; for example, in [A, B, C],
        /// the action before B is A and the action before A is null.
        /// </summary>
        public RouteAction GetRouteActionBefore(RouteAction routeAction)
        {
            int index = this.mRouteActions.IndexOf(routeAction);
            if (index >= 1 && index < this.mRouteActions.Count)
            {
                return this.mRouteActions[index - 1];
            }
            return null;
        }

        /// <summary>
        /// Null when the action is last in the queue or absent from it; for example, in [A, B, C],
        /// the action after B is C and the action after C is null.
        /// </summary>
        public RouteAction GetRouteActionAfter(RouteAction routeAction)
        {
            int index = this.mRouteActions.IndexOf(routeAction);
            if (index >= 0 && index < this.mRouteActions.Count - 1)
            {
                return this.mRouteActions[index + 1];
            }
            return null;
        }

        /// <summary>
        /// Nothing is inserted when the anchor is not queued. Insertion goes through
        /// InsertRouteActionAtIndex, so the new action's OnEnqueue still runs.
        /// </summary>
        public void InsertRouteActionAfter(RouteAction routeActionToInsertAfter, RouteAction routeActionToInsert)
        {
            int index = this.mRouteActions.IndexOf(routeActionToInsertAfter);
            if (index >= 0 && index < this.mRouteActions.Count)
            {
                this.InsertRouteActionAtIndex(index + 1, routeActionToInsert);
            }
        }

        /// <summary>
        /// Places the action right behind the one running and never in front of it: [A, B] becomes
        /// [A, X, B], and an empty queue becomes [X].
        /// </summary>
        public void InsertRouteActionNext(RouteAction routeAction)
        {
            if (this.mRouteActions.Count > 0)
            {
                this.InsertRouteActionAtIndex(1, routeAction);
                return;
            }
            this.InsertRouteActionAtIndex(0, routeAction);
        }

        public bool ContainsRouteAction(RouteAction action)
        {
            return this.mRouteActions != null && this.mRouteActions.Contains(action);
        }

        public bool IsCurrentRouteActionOfType<T>() where T : RouteAction
        {
            return this.mRouteActions.Count > 0 && this.mRouteActions[0] is T;
        }

        /// <summary>
        /// Scans from the head, so the earliest queued match wins; returns null when there is none.
        /// </summary>
        public T FindFirstRouteActionOfType<T>() where T : RouteAction
        {
            foreach (RouteAction current in this.mRouteActions)
            {
                if (current is T)
                {
                    T result = current as T;
                    return result;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Every insert path ends here, so each queued action is notified through OnEnqueue only
        /// after it is in the list.
        /// </summary>
        private void InsertRouteActionAtIndex(int index, RouteAction routeActionToInsert)
        {
            this.mRouteActions.Insert(index, routeActionToInsert);
            routeActionToInsert.OnEnqueue();
        }

        public event RouteEventCallback OnRoutingEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.mRoutingEventHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.mRoutingEventHandlers -= value;
            }
        }

        private event RouteTravelingEventCallback mOnRoutingTravellingEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.mTravellingEventHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.mTravellingEventHandlers -= value;
            }
        }

        public event RouteEventObstaclesEncounteredCallback OnRoutingObstaclesEncounteredEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.mObstaclesEncounteredHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.mObstaclesEncounteredHandlers -= value;
            }
        }

        /// <summary>
        /// Delegate equality compares both target and method, so the same method on the same object
        /// counts as registered even when wrapped in a new delegate instance.
        /// </summary>
        protected bool HasTravelingEventCallback(RouteTravelingEventCallback cb)
        {
            bool found = false;
            if (this.mTravellingEventHandlers != null)
            {
                Delegate callback = cb;
                Delegate[] invocationList = this.mTravellingEventHandlers.GetInvocationList();
                for (int i = 0; i < invocationList.Length; i++)
                {
                    Delegate @delegate = invocationList[i];
                    if (@delegate == callback)
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// A duplicate callback is not added twice, but the interval is always set for the owner's
        /// object id, so the most recent caller's interval applies to every travelling subscriber
        /// of this owner.
        /// </summary>
        public void AddTravellingEventCallback(RouteTravelingEventCallback cb, float interval)
        {
            if (!this.HasTravelingEventCallback(cb))
            {
                this.mTravellingEventHandlers += cb;
            }
            Route.SetTravellingEventInterval(Owner.ObjectId, interval);
        }

        /// <summary>
        /// This setter and the ones after it forward to static Route calls keyed by the owner's
        /// object id, not to any particular route instance.
        /// </summary>
        public void SetAvoidanceFieldRangeScale(float scale)
        {
            Route.SetAvoidanceFieldRangeScale(Owner.ObjectId, scale);
        }

        public void SetAvoidanceFieldSmoothing(float s)
        {
            Route.SetAvoidanceFieldSmoothing(Owner.ObjectId, s);
        }

        public void SetAvoidanceFieldForSnorkeling()
        {
            Route.SetAvoidanceFieldForSnorkeling(Owner.ObjectId);
        }

        public void ResetAvoidanceFieldForSnorkeling()
        {
            Route.ResetAvoidanceFieldForSnorkeling(Owner.ObjectId);
        }

        public void ForcePlayWeatherEffectForTerrainType(WeatherTerrainType weatherTerrainType)
        {
            Route.ForcePlayWeatherEffectForTerrainType(Owner.ObjectId, weatherTerrainType);
        }

        public void SetShouldHandleObstructionsEncountered(bool setOption)
        {
            Route.SetShouldHandleObstructionsEncountered(Owner.ObjectId, setOption);
        }

        public void SetAvoidanceFieldUseAdvancedAvoidance(bool useAdvancedAvoidance)
        {
            Route.SetAvoidanceFieldUseAdvancedAvoidance(Owner.ObjectId, useAdvancedAvoidance);
        }

        public void SetSteeringOption(Route.SteeringOptions steeringOption, bool isOn)
        {
            Route.SetSteeringOption(Owner.ObjectId, steeringOption, isOn);
        }

        /// <summary>
        /// Only a registered callback is removed. Once no subscribers remain, the travelling-event
        /// interval for the owner is set back to 0.
        /// </summary>
        public void RemoveTravellingEventCallback(RouteTravelingEventCallback cb)
        {
            if (this.HasTravelingEventCallback(cb))
            {
                this.mTravellingEventHandlers -= cb;
                if (this.mTravellingEventHandlers == null || this.mTravellingEventHandlers.GetInvocationList().Length == 0)
                {
                    Route.SetTravellingEventInterval(Owner.ObjectId, 0f);
                }
            }
        }

        /// <summary>
        /// Routing-event subscribers see every event. Travelling subscribers see only travelling
        /// events, and only while a step is queued; they also receive the head action's walk style,
        /// or Walk when the head is not a follow action. Always returns true.
        /// </summary>
        public bool RoutingDelegate(RouteEvent re)
        {
            if (this.mRoutingEventHandlers != null)
            {
                this.mRoutingEventHandlers(re);
            }
            if (this.mTravellingEventHandlers != null && re != null && re.EventType == RouteEvent.tEventType.TravellingEvent && this.mRouteActions.Count > 0)
            {
                RouteAction routeAction = this.mRouteActions[0];
                FollowRouteAction followRouteAction = routeAction as FollowRouteAction;
                this.mTravellingEventHandlers(re, (followRouteAction != null) ? followRouteAction.mWalkStyle : Sim.WalkStyle.Walk);
            }
            return true;
        }

        /// <summary>
        /// Returns false when nobody subscribes. With several subscribers, only the last one's
        /// return value counts, as with any multicast delegate.
        /// </summary>
        public bool RoutingEncounteredObstaclesDelegate(ref List<ObjectGuid> obstacles, bool bForceReplan)
        {
            return this.mObstaclesEncounteredHandlers != null && this.mObstaclesEncounteredHandlers(ref obstacles, bForceReplan);
        }

        /// <summary>
        /// Finds the first follow action in the queue, drops every step queued after it, and asks
        /// it to replan. If its route forbids replanning and this is not a load, a sim owner gets a
        /// Replan exit reason instead and nothing else changes; a non-sim owner replans anyway. On
        /// load, every remaining step also gets OnLoad, iterated over a copy so queue changes made
        /// during OnLoad cannot break the loop.
        /// </summary>
        private void ForceRouteReplan(bool load)
        {
            if (this.mRouteActions.Count > 0)
            {
                FollowRouteAction followRouteAction = null;
                int followIndex = -1;
                for (int i = 0; i < this.mRouteActions.Count; i++)
                {
                    followRouteAction = (this.mRouteActions[i] as FollowRouteAction);
                    if (followRouteAction != null)
                    {
                        followIndex = i;
                        break;
                    }
                }
                if (followIndex >= 0 && followRouteAction != null)
                {
                    if (followRouteAction.RouteToBeFollowed != null && !followRouteAction.RouteToBeFollowed.ReplanAllowed && !load)
                    {
                        Sim sim = this.Owner as Sim;
                        if (sim != null)
                        {
                            sim.AddExitReason(ExitReason.Replan);
                            return;
                        }
                    }
                    if (followIndex < this.mRouteActions.Count - 1)
                    {
                        this.mRouteActions.RemoveRange(followIndex + 1, this.mRouteActions.Count - (followIndex + 1));
                    }
                    followRouteAction.ForceReplan(load);
                }
                if (load)
                {
                    List<RouteAction> list = new List<RouteAction>(this.mRouteActions);
                    foreach (RouteAction current in list)
                    {
                        if (current != null)
                        {
                            current.OnLoad();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the head action. Queued steps are dropped without any notification.
        /// </summary>
        public void ClearQueuedActions()
        {
            if (this.mRouteActions.Count > 1)
            {
                this.mRouteActions.RemoveRange(1, this.mRouteActions.Count - 1);
            }
        }

        /// <summary>
        /// Build-buy changes and routing data changes both replan in non-load mode, so a route that
        /// forbids replanning cancels a sim's route through its exit reason instead.
        /// </summary>
        public void OnBuildBuyExit()
        {
            this.ForceRouteReplan(false);
        }

        public void OnRoutingDataChanged()
        {
            this.ForceRouteReplan(false);
        }

        /// <summary>
        /// Replans every routing object in load mode after a world load, which bypasses the
        /// replan-allowed check and also calls OnLoad on each queued step.
        /// </summary>
        public static void PostWorldLoad()
        {
            foreach (GameObject gameObject in Queries.GetObjects<GameObject>())
            {
                if (gameObject.RoutingComponent != null)
                {
                    gameObject.RoutingComponent.ForceRouteReplan(true);
                }
            }
        }

        /// <summary>
        /// Only a head follow action can be killed. With an empty queue or any other head step, the
        /// call does nothing.
        /// </summary>
        public void KillRoute(bool success)
        {
            if (this.mRouteActions.Count > 0)
            {
                FollowRouteAction followRouteAction = this.mRouteActions[0] as FollowRouteAction;
                if (followRouteAction != null)
                {
                    if (success)
                    {
                        followRouteAction.Kill(FollowRouteAction.KillType.Success, StopMode.GoalObject);
                        return;
                    }
                    followRouteAction.Kill(FollowRouteAction.KillType.Cancel, StopMode.GoalObject);
                }
            }
        }

        public bool RouteToSlot(IGameObject destObj, Slot slotName)
        {
            return this.RouteToSlot(destObj, slotName, false);
        }

        public bool RouteToSlot(IGameObject destObj, Slot slotName, bool ignorePetFacingTest)
        {
            return this.RouteToSlot(destObj, slotName, ignorePetFacingTest, ObjectGuid.InvalidObjectGuid);
        }

        /// <summary>
        /// Each RouteTo helper creates a route with CreateRoute, plans it, hands it to DoRoute and
        /// returns DoRoute's result. An invalid guid means no extra object is ignored.
        /// </summary>
        public bool RouteToSlot(IGameObject destObj, Slot slotName, bool ignorePetFacingTest, ObjectGuid objectToIgnoreForRoute)
        {
            Route route = this.CreateRoute();
            route.SetOption(Route.RouteOption.IgnorePetMoving, ignorePetFacingTest);
            if (objectToIgnoreForRoute != ObjectGuid.InvalidObjectGuid)
            {
                route.AddObjectToIgnoreForRoute(objectToIgnoreForRoute);
            }
            route.PlanToSlot(destObj, slotName);
            return this.DoRoute(route);
        }

        public bool RouteToSlot(IGameObject destObj, Slot[] slotNames)
        {
            int chosenSlotIndex;
            return this.RouteToSlot(destObj, slotNames, out chosenSlotIndex);
        }

        public bool RouteToSlot(IGameObject destObj, Slot[] slotNames, bool ignorePetFacingTest)
        {
            int chosenSlotIndex;
            return this.RouteToSlot(destObj, slotNames, out chosenSlotIndex, ignorePetFacingTest);
        }

        public bool RouteToSlot(IGameObject destObj, Slot[] slotNames, out int chosenSlotIndex)
        {
            return this.RouteToSlot(destObj, slotNames, Slot.Invalid, out chosenSlotIndex);
        }

        public bool RouteToSlot(IGameObject destObj, Slot[] slotNames, out int chosenSlotIndex, bool ignorePetFacingTest)
        {
            return this.RouteToSlot(destObj, slotNames, Slot.Invalid, out chosenSlotIndex, ignorePetFacingTest);
        }

        public bool RouteToSlot(IGameObject destObj, Slot[] slotNames, Slot preferredSlot, out int chosenSlotIndex)
        {
            return this.RouteToSlot(destObj, slotNames, preferredSlot, out chosenSlotIndex, false);
        }

        public bool RouteToSlot(IGameObject destObj, Slot[] slotNames, Slot preferredSlot, out int chosenSlotIndex, bool ignorePetFacingTest)
        {
            return this.RouteToSlot(destObj, slotNames, preferredSlot, out chosenSlotIndex, ignorePetFacingTest, ObjectGuid.InvalidObjectGuid);
        }

        /// <summary>
        /// A preferred slot is expressed as weights: 1 for the matching slot and 0 for the rest, so
        /// slots [A, B, C] with B preferred give [0, 1, 0]. After routing, the slot the planner
        /// picked is matched back to its first index in slotNames. Success also requires that index
        /// to be found; chosenSlotIndex stays -1 otherwise.
        /// </summary>
        public bool RouteToSlot(IGameObject destObj, Slot[] slotNames, Slot preferredSlot, out int chosenSlotIndex, bool ignorePetFacingTest, ObjectGuid objectToIgnoreForRoute)
        {
            Route route = this.CreateRoute();
            route.SetOption(Route.RouteOption.IgnorePetMoving, ignorePetFacingTest);
            if (objectToIgnoreForRoute != ObjectGuid.InvalidObjectGuid)
            {
                route.AddObjectToIgnoreForRoute(objectToIgnoreForRoute);
            }
            if (preferredSlot != Slot.Invalid)
            {
                float[] slotWeights = Array.CreateInstance(typeof(float), slotNames.Length) as float[];
                for (int i = 0; i < slotNames.Length; i++)
                {
                    if (slotNames[i] == preferredSlot)
                    {
                        slotWeights[i] = 1f;
                    }
                    else
                    {
                        slotWeights[i] = 0f;
                    }
                }
                route.PlanToSlot(destObj, slotNames, slotWeights);
            }
            else
            {
                route.PlanToSlot(destObj, slotNames);
            }
            bool result = this.DoRoute(route);
            Slot destSlot = (Slot)route.PlanResult.mDestSlotNameHash;
            chosenSlotIndex = -1;
            for (int j = 0; j < slotNames.Length; j++)
            {
                if (destSlot == slotNames[j])
                {
                    chosenSlotIndex = j;
                    break;
                }
            }
            return result && chosenSlotIndex >= 0;
        }

        public bool RouteToPoint(Vector3 v)
        {
            Route route = this.CreateRoute();
            route.PlanToPoint(v);
            return this.DoRoute(route);
        }

        public bool RouteToMatrix(ref Matrix44 mat)
        {
            Route route = this.CreateRoute();
            route.PlanToMatrix(ref mat);
            return this.DoRoute(route);
        }

        public bool RouteToObjectRadius(IGameObject destObj, float radius)
        {
            return this.RouteToObjectRadialRange(destObj, radius, -1f);
        }

        public bool RouteToObjectRadialRange(IGameObject destObj, float minRadius, float maxRadius)
        {
            return this.RouteToObjectRadialRange(destObj, minRadius, maxRadius, null);
        }

        /// <summary>
        /// The target's position is sampled before routing, and the goal is limited to the target's
        /// lot and room. If the object moved during the route, the call returns false even though
        /// the route finished, and it plays a route-failure balloon for a sim when the route allows
        /// it. A null target returns false without creating a route.
        /// </summary>
        public bool RouteToObjectRadialRange(IGameObject destObj, float minRadius, float maxRadius, Route.RouteOption[] additionalRouteOptions)
        {
            if (destObj != null)
            {
                Route route = this.CreateRoute();
                ulong lotId = 0uL;
                if (destObj.LotCurrent != null)
                {
                    lotId = destObj.LotCurrent.LotId;
                }
                Vector3 position = destObj.Position;
                route.SetOption((Route.RouteOption)65536L, true);
                route.SetOption(Route.RouteOption.TurnInPlace, false);
                if (additionalRouteOptions != null)
                {
                    Route.RouteOption[] array = additionalRouteOptions;
                    for (int i = 0; i < array.Length; i++)
                    {
                        Route.RouteOption option = array[i];
                        route.SetOption(option, true);
                    }
                }
                route.PlanToPointRadialRange(destObj, position, minRadius, maxRadius, RouteDistancePreference.PreferNoPreference, RouteOrientationPreference.NoPreference, lotId, new int[]
                {
                    destObj.RoomId
                });
                bool success = this.DoRoute(route);
                if (success && position != destObj.Position)
                {
                    if (route.DoRouteFail)
                    {
                        Sim sim = this.mScriptObject as Sim;
                        if (sim != null)
                        {
                            sim.PlayRouteFailure(destObj.GetThoughtBalloonThumbnailKey());
                        }
                    }
                    return false;
                }
                return success;
            }
            else
            {
                return false;
            }
        }

        public bool RouteTurnToFace(Vector3 point)
        {
            return this.RouteTurnToFace(point, 0uL, 0uL);
        }

        /// <summary>
        /// Applies the caller's add and remove option flags, plans an in-place turn through
        /// PlanRouteTurnToFace, then turns off line-of-sight checking before running the route.
        /// </summary>
        public bool RouteTurnToFace(Vector3 point, ulong routeOptionAddFlags, ulong routeOptionRemoveFlags)
        {
            Route route = this.CreateRoute();
            while (routeOptionAddFlags > 0uL)
            {
                ulong lowestAddBit = MathUtils.IsolateLowestBit(routeOptionAddFlags);
                route.SetOption((Route.RouteOption)routeOptionAddFlags, true);
                routeOptionAddFlags &= ~lowestAddBit;
            }
            while (routeOptionRemoveFlags > 0uL)
            {
                ulong lowestRemoveBit = MathUtils.IsolateLowestBit(routeOptionRemoveFlags);
                route.SetOption((Route.RouteOption)routeOptionRemoveFlags, false);
                routeOptionRemoveFlags &= ~lowestRemoveBit;
            }
            route = this.PlanRouteTurnToFace(route, point);
            route.SetOption(Route.RouteOption.DoLOSChecking, false);
            return this.DoRoute(route);
        }

        public Route CreateRouteTurnToFace(Vector3 target)
        {
            Route route = this.CreateRoute();
            return this.PlanRouteTurnToFace(route, target);
        }

        /// <summary>
        /// Builds a facing matrix at the owner's position whose forward axis is the horizontal
        /// direction to the target. For example, an owner at (0,0,0) facing a target at (3,5,4)
        /// gives direction (3,0,4), normalized to (0.6,0,0.8). When the target is at or straight
        /// above or below the owner, the horizontal direction is zero and the owner's current
        /// transform is kept.
        /// </summary>
        public Route PlanRouteTurnToFace(Route retRoute, Vector3 target)
        {
            Vector3 direction = target - base.Owner.Position;
            direction.y = 0f;
            Matrix44 pointTransform = default(Matrix44);
            if (direction.IsSimilarTo(Vector3.Zero))
            {
                pointTransform = base.Owner.Transform;
            }
            else
            {
                direction.Normalize();
                pointTransform.up = Vector4.UnitY;
                pointTransform.at = direction.V4;
                pointTransform.pos = base.Owner.Position.P4;
                pointTransform.right = Vector4.CrossProduct(pointTransform.up, pointTransform.at);
                if (pointTransform.right.IsSimilarTo(Vector4.Zero))
                {
                    pointTransform.up = Vector4.UnitX;
                    pointTransform.right = Vector4.UnitZ;
                }
                else
                {
                    pointTransform.right.Normalize();
                }
            }
            retRoute.SetOption((Route.RouteOption)2L, true);
            retRoute.PlanToMatrix(ref pointTransform);
            return retRoute;
        }

        public bool RouteToLot(ulong lotId)
        {
            Route route = this.CreateRoute();
            Lot.PlanToLot(lotId, route);
            return this.DoRoute(route);
        }

        public bool RouteToPointRadius(Vector3 point, float radius)
        {
            Route route = this.CreateRoute();
            route.PlanToPointRadius(point, radius);
            return this.DoRoute(route);
        }

        public bool RouteToPointRadialRange(Vector3 point, float minRadius, float maxRadius)
        {
            Route route = this.CreateRoute();
            route.PlanToPointRadialRange(point, minRadius, maxRadius);
            return this.DoRoute(route);
        }

        /// <summary>Routes to within radius of a possibly moving object, with no route callback.</summary>
        public bool RouteToDynamicObjectRadius(IGameObject destObj, float radius)
        {
            // Uses radius as both the inner and the outer bound, so the goal ring narrows to a
            // single circle.
            return this.RouteToDynamicObjectRadius(destObj, radius, radius, null);
        }

        /// <summary>Routes into the ring between minRadius and maxRadius around a possibly moving object.</summary>
        public bool RouteToDynamicObjectRadius(IGameObject destObj, float minRadius, float maxRadius)
        {
            return this.RouteToDynamicObjectRadius(destObj, minRadius, maxRadius, null);
        }

        public bool RouteToDynamicObjectRadius(IGameObject destObj, float radius, RouteCallback callback, params Route.RouteOption[] initRouteOptions)
        {
            return this.RouteToDynamicObjectRadius(destObj, radius, radius, callback, initRouteOptions);
        }

        /// <summary>
        /// Pairs any callback with the condition RouteCallbackConditions.LessThan(3f) and allows
        /// the route to fail.
        /// </summary>
        public bool RouteToDynamicObjectRadius(IGameObject destObj, float minRadius, float maxRadius, RouteCallback callback, params Route.RouteOption[] initRouteOptions)
        {
            return this.RouteToDynamicObjectRadiusWithCondition(true, destObj, minRadius, maxRadius, callback, RouteCallbackConditions.LessThan(3f), initRouteOptions);
        }

        public bool RouteToDynamicObjectRadiusWithCondition(IGameObject destObj, float minRadius, float maxRadius, RouteCallback callback, RouteCallbackCondition condition, params Route.RouteOption[] initRouteOptions)
        {
            return this.RouteToDynamicObjectRadiusWithCondition(true, destObj, minRadius, maxRadius, callback, condition, initRouteOptions);
        }

        public bool RouteToDynamicObjectRadiusWithCondition(bool canFail, IGameObject destObj, float minRadius, float maxRadius, RouteCallback callback, RouteCallbackCondition condition, params Route.RouteOption[] initRouteOptions)
        {
            return this.RouteToDynamicObjectRadiusWithCondition(canFail, destObj, minRadius, maxRadius, callback, condition, RouteCallbackType.None, initRouteOptions);
        }

        /// <summary>
        /// Plans twice. First it plans with short goal distances shifted onto the circle; if that
        /// route succeeds, it plans again without the shift toward the object's current position,
        /// so a target that moved is chased once more. A failed first route skips the second. The
        /// same route object is reused, so options and any registered callback carry over. destObj
        /// must have a current lot.
        /// </summary>
        public bool RouteToDynamicObjectRadiusWithCondition(bool canFail, IGameObject destObj, float minRadius, float maxRadius, RouteCallback callback, RouteCallbackCondition condition, RouteCallbackType routeCallbackType, params Route.RouteOption[] initRouteOptions)
        {
            Route route = this.CreateRoute();
            if (initRouteOptions != null)
            {
                Route.RouteOption[] array = initRouteOptions;
                for (int i = 0; i < array.Length; i++)
                {
                    Route.RouteOption option = array[i];
                    route.SetOption(option, true);
                }
            }
            route.DoRouteFail = canFail;
            route.SetOption(Route.RouteOption.ShiftShortGoalDistsToCircle, true);
            if (callback != null)
            {
                route.RegisterCallback(callback, routeCallbackType, condition);
            }
            route.PlanToPointRadialRange(destObj, destObj.Position, minRadius, maxRadius, Vector3.UnitZ, 360f, RouteDistancePreference.PreferNoPreference, RouteOrientationPreference.NoPreference, destObj.LotCurrent.LotId, new int[]
            {
                destObj.RoomId
            });
            bool success = this.DoRoute(route);
            if (success)
            {
                route.SetOption(Route.RouteOption.ShiftShortGoalDistsToCircle, false);
                route.PlanToPointRadialRange(destObj, destObj.Position, minRadius, maxRadius, Vector3.UnitZ, 360f, RouteDistancePreference.PreferNoPreference, RouteOrientationPreference.NoPreference, destObj.LotCurrent.LotId, new int[]
                {
                    destObj.RoomId
                });
                success = this.DoRoute(route);
            }
            return success;
        }

        public bool PushSims(Vector3 pos, float radius)
        {
            List<Sim> sims = new List<Sim>(Queries.GetObjects<Sim>(pos, radius));
            return this.PushSims(sims, SimRoutingComponent.PushSimsAwayDistanceMin, SimRoutingComponent.PushSimsAwayDistanceMax);
        }

        public bool PushSims(List<Sim> sims, bool bWait)
        {
            return RoutingComponent.PushSimsStatic(Owner as Sim, sims, SimRoutingComponent.PushSimsAwayDistanceMin, SimRoutingComponent.PushSimsAwayDistanceMax, false, bWait);
        }

        public bool PushSims(List<Sim> sims, float minPushAwayDist, float maxPushAwayDist)
        {
            return RoutingComponent.PushSimsStatic(Owner as Sim, sims, minPushAwayDist, maxPushAwayDist, false, true);
        }

        public bool PushSims(Vector3 pos, float radius, bool waitForPushes)
        {
            List<Sim> sims = new List<Sim>(Queries.GetObjects<Sim>(pos, radius));
            return RoutingComponent.PushSimsStatic(Owner as Sim, sims, SimRoutingComponent.PushSimsAwayDistanceMin, SimRoutingComponent.PushSimsAwayDistanceMax, false, waitForPushes);
        }

        /// <summary>
        /// Uses the actor's inherited priority for the push interactions, or a default priority
        /// when there is no actor, and never forces sims out of interactions.
        /// </summary>
        public static bool PushSimsStatic(Sim actor, List<Sim> sims, float minPushAwayDist, float maxPushAwayDist, bool allowPushOutOfConversation, bool waitForPushes)
        {
            InteractionPriority priority;
            if (actor != null)
            {
                priority = actor.InheritedPriority();
            }
            else
            {
                priority = default(InteractionPriority);
            }
            return RoutingComponent.PushSimsStatic(actor, sims, minPushAwayDist, maxPushAwayDist, allowPushOutOfConversation, waitForPushes, priority, false);
        }
        /// <summary>
        /// A transition interaction in progress takes precedence over the current interaction when
        /// deciding how a sim reacts to a push.
        /// </summary>
        public static InteractionInstance GetPushRelevantInteractionForSim(Sim s)
        {
            if (s.InteractionQueue.TransitionInteraction != null)
            {
                return s.InteractionQueue.TransitionInteraction;
            }
            return s.CurrentInteraction;
        }
        /// <summary>
        /// Asks each pushable sim other than the actor to move away. It returns true only if every
        /// candidate counted before filtering was pushed or was already being pushed by this actor.
        /// Sims dropped as unpushable or as being in a conversation still count toward the total,
        /// so 3 nearby sims with one unpushable can reach at most 2 of 3, and the call returns
        /// false.
        /// </summary>
        public static bool PushSimsStatic(Sim actor, List<Sim> sims, float minPushAwayDist, float maxPushAwayDist, bool allowPushOutOfConversation, bool waitForPushes, InteractionPriority priority, bool bForceAllowPushOutOfInteraction)
        {
            int pushedCount = 0;
            List<Sim> simsToBePushed = new List<Sim>(sims);
            if (actor != null)
            {
                simsToBePushed.Remove(actor);
            }
            int count = simsToBePushed.Count;
            RoutingComponent.RemoveNonPushableSims(actor, simsToBePushed);
            if (!allowPushOutOfConversation)
            {
                int i = 0;
                while (i < simsToBePushed.Count)
                {
                    if (simsToBePushed[i] == null || simsToBePushed[i].Conversation != null)
                    {
                        simsToBePushed.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            int remainingCount = simsToBePushed.Count;
            if (remainingCount > 0)
            {
                foreach (Sim current in simsToBePushed)
                {
                    InteractionInstance pushRelevantInteractionForSim = RoutingComponent.GetPushRelevantInteractionForSim(current);
                    SimRoutingComponent.BePushed bePushed = pushRelevantInteractionForSim as SimRoutingComponent.BePushed;
                    // A sim already walking a route gets a mid-route push request, unless its
                    // relevant interaction is already a push.
                    if (current.IsRouting && bePushed == null)
                    {
                        if (current.SimRoutingComponent.RequestMidRoutePush(actor, minPushAwayDist, maxPushAwayDist))
                        {
                            pushedCount++;
                        }
                    }
                    else
                    {
                        Interfaces.BePushedCanCancelResult bePushedCanCancelResult = Sims3.Gameplay.Interfaces.BePushedCanCancelResult.Disallow;
                        Interfaces.IBePushedCanCancel bePushedCanCancel = pushRelevantInteractionForSim as Interfaces.IBePushedCanCancel;
                        // A sim with no relevant interaction can always be pushed, and one already
                        // being pushed by this actor counts as done. Otherwise the interaction
                        // decides through IBePushedCanCancel, or the force flag allows pushing at
                        // higher priority.
                        if (pushRelevantInteractionForSim == null)
                        {
                            bePushedCanCancelResult = Sims3.Gameplay.Interfaces.BePushedCanCancelResult.Allow;
                        }
                        else
                        {
                            if (bePushed != null && bePushed.Pusher == actor)
                            {
                                pushedCount++;
                                continue;
                            }
                            if (bePushedCanCancel != null)
                            {
                                bePushedCanCancelResult = bePushedCanCancel.CanBePushedCancel(actor);
                            }
                            else if (bForceAllowPushOutOfInteraction)
                            {
                                bePushedCanCancelResult = Sims3.Gameplay.Interfaces.BePushedCanCancelResult.AllowForHigherPriority;
                            }
                        }
                        if (bePushedCanCancelResult != Sims3.Gameplay.Interfaces.BePushedCanCancelResult.Disallow)
                        {
                            SimRoutingComponent.BePushed pushInstance = SimRoutingComponent.BePushed.Singleton.CreateInstance(current, current, priority, false, false) as SimRoutingComponent.BePushed;
                            if (pushInstance != null)
                            {
                                pushInstance.Pusher = actor;
                                pushInstance.Hidden = true;
                                pushInstance.PushAwayDistanceMin = minPushAwayDist;
                                pushInstance.PushAwayDistanceMax = maxPushAwayDist;
                                // Allow queues the push next unconditionally and counts it.
                                // AllowForHigherPriority counts only if the push was queued and
                                // the sim received a higher-priority-next exit reason. Any other
                                // result skips the sim.
                                switch (bePushedCanCancelResult)
                                {
                                    case Sims3.Gameplay.Interfaces.BePushedCanCancelResult.Allow:
                                        {
                                            current.InteractionQueue.AddNext(pushInstance);
                                            pushedCount++;
                                            continue;
                                        }
                                    case Sims3.Gameplay.Interfaces.BePushedCanCancelResult.AllowForHigherPriority:
                                        break;
                                    default:
                                        continue;
                                }
                                if (current.InteractionQueue.AddNextIfPossible(pushInstance) && current.HasExitReason(ExitReason.HigherPriorityNext))
                                {
                                    pushedCount++;
                                }
                            }
                        }
                    }
                }
                // Each pass drops sims that were destroyed or are no longer involved in a push. If
                // any remain, the loop waits briefly and subtracts the sim minutes that actually
                // elapsed from the budget. It stops when no sims remain, when the budget goes
                // below zero, or when the actor's wait is cancelled.
                if (waitForPushes)
                {
                    if (actor != null)
                    {
                        actor.LoopIdle();
                    }
                    float minutesLeft = SimRoutingComponent.TotalSimMinutesToWaitForSimsToBePushed;
                    uint waitDuration = 10u;
                    bool doneWaiting = false;
                    do
                    {
                        int index = 0;
                        while (index < simsToBePushed.Count)
                        {
                            Sim sim = simsToBePushed[index];
                            if (sim.HasBeenDestroyed || (!sim.InteractionQueue.HasInteractionOfType(SimRoutingComponent.BePushed.Singleton) && !sim.SimRoutingComponent.IsInvolvedInPush))
                            {
                                simsToBePushed.RemoveAt(index);
                            }
                            else
                            {
                                index++;
                            }
                        }
                        doneWaiting = (simsToBePushed.Count == 0 || minutesLeft < 0f);
                        if (!doneWaiting)
                        {
                            DateAndTime t = SimClock.CurrentTime();
                            if (actor != null)
                            {
                                actor.WaitForExitReason(SimClock.ConvertFromTicks(waitDuration, TimeUnit.Minutes), ExitReason.TimedOut | ExitReason.UserCanceled | ExitReason.CanceledByScript | ExitReason.CancelledByPosture);
                                if (actor.HasExitReason(ExitReason.Canceled))
                                {
                                    doneWaiting = true;
                                }
                            }
                            else
                            {
                                Simulator.Sleep(waitDuration);
                            }
                            minutesLeft -= SimClock.ElapsedTime(TimeUnit.Minutes, t);
                        }
                    }
                    while (!doneWaiting);
                }
            }
            // Any cancel-type exit reason left on the actor makes the whole push fail, even if
            // every sim moved.
            bool result = true;
            if (actor != null)
            {
                result = (result && !actor.HasExitReason(ExitReason.TimedOut | ExitReason.UserCanceled | ExitReason.CanceledByScript | ExitReason.CancelledByPosture));
            }
            result = (result && pushedCount == count);
            return result;
        }

        public static bool PushSimsOutOfRectStatic(Sim actor, List<Sim> exceptions, ref Vector3 v0, ref Vector3 v1)
        {
            return RoutingComponent.PushSimsOutOfRectStatic(actor, exceptions, ref v0, ref v1, false, default(InteractionPriority));
        }

        /// <summary>
        /// Queries sims inside the circle that encloses the rectangle, then removes those outside
        /// its x and z bounds, so v0 must be the min corner and v1 the max. For example, corners
        /// (0,0,0) and (4,0,3) give center (2,0,1.5), diagonal 5 and radius 2.5, and sims are
        /// pushed between 3 and 6 units away.
        /// </summary>
        public static bool PushSimsOutOfRectStatic(Sim actor, List<Sim> exceptions, ref Vector3 v0, ref Vector3 v1, bool allowPushOutOfConversation, InteractionPriority priority)
        {
            Vector3 center = (v0 + v1) / 2f;
            Vector3 extent = v1 - v0;
            extent.y = 0f;
            float radius = extent.Length() / 2f;
            List<Sim> list = new List<Sim>(Queries.GetObjects<Sim>(center, radius));
            if (exceptions != null)
            {
                foreach (Sim current in exceptions)
                {
                    list.Remove(current);
                }
            }
            int i = 0;
            while (i < list.Count)
            {
                Sim sim = list[i];
                if (sim.Position.x < v0.x || sim.Position.x > v1.x || sim.Position.z < v0.z || sim.Position.z > v1.z)
                {
                    list.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            return RoutingComponent.PushSimsStatic(actor, list, radius + 0.5f, 2f * radius + 1f, allowPushOutOfConversation, true, priority, false);
        }

        /// <summary>
        /// A sim already being pushed by this same pusher stays pushable, so repeated calls keep
        /// it, while a sim being pushed by someone else does not. Any other sim is pushable if it
        /// is a toddler or older and its routing component allows pushing.
        /// </summary>
        public static bool IsSimPushable(Sim pushingSim, Sim pushedSim)
        {
            SimRoutingComponent.BePushed bePushed = pushedSim.CurrentInteraction as SimRoutingComponent.BePushed;
            if (bePushed != null && bePushed.Pusher == pushingSim)
            {
                return true;
            }
            if (bePushed == null && pushedSim.SimDescription.ToddlerOrAbove && pushedSim.SimRoutingComponent.CanBePushed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Filters in place, advancing the index only when nothing is removed, so neighbours
        /// shifted down by a removal are not skipped.
        /// </summary>
        public static void RemoveNonPushableSims(Sim actor, List<Sim> sims)
        {
            int i = 0;
            while (i < sims.Count)
            {
                Sim pushedSim = sims[i];
                if (!RoutingComponent.IsSimPushable(actor, pushedSim))
                {
                    sims.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// The owner is removed first, so a sim never counts itself as being in the way.
        /// </summary>
        public List<Sim> GetPushableSimsAtPos(Vector3 pos, float radius)
        {
            List<Sim> list = new List<Sim>(Queries.GetObjects<Sim>(pos, radius));
            list.Remove(Owner as Sim);
            RoutingComponent.RemoveNonPushableSims(Owner as Sim, list);
            return list;
        }

        public bool IsTherePushableSimAtPos(Vector3 pos, float radius)
        {
            return this.GetPushableSimsAtPos(pos, radius).Count > 0;
        }

        /// <summary>
        /// Backing delegates for the events above; each is null while nobody subscribes, which
        /// every invocation site checks before calling.
        /// </summary>
        private RouteEventCallback mRoutingEventHandlers;

        private RouteTravelingEventCallback mTravellingEventHandlers;

        private RouteEventObstaclesEncounteredCallback mObstaclesEncounteredHandlers;

        /// <summary>
        /// Value holder that stands in for an engine route event so script code can send events
        /// through RoutingDelegate. The clone constructor copies every field from another event but
        /// replaces its type. Dispose does nothing.
        /// </summary>
        public class RouteEventScriptSimulated : RouteEvent
        {
            protected RouteEvent.tEventType mEventType;

            protected Vector3 mEventPos;

            protected Vector3 mEventSrc;

            protected Vector3 mEventDir;

            protected float mDistanceTraveled;

            protected float mDistanceRemaining;

            protected ObjectGuid mObjectId;

            protected uint mData;

            protected uint mData2;

            private RouteEventScriptSimulated()
            {
            }

            public RouteEventScriptSimulated(RouteEvent.tEventType type, Vector3 eventPos, Vector3 eventSrc, Vector3 eventDir, float distTraveled, float distRemaining, ObjectGuid objId, uint data, uint data2)
            {
                this.Init(type, eventPos, eventSrc, eventDir, distTraveled, distRemaining, objId, data, data2);
            }

            public RouteEventScriptSimulated(RouteEvent.tEventType type, RouteEvent routeEventToClone)
            {
                this.Init(type, routeEventToClone.EventPosition, routeEventToClone.EventSource, routeEventToClone.EventDirection, routeEventToClone.DistanceTravelled, routeEventToClone.DistanceRemaining, routeEventToClone.ObjectID, routeEventToClone.Data, routeEventToClone.Data2);
            }

            private void Init(RouteEvent.tEventType type, Vector3 eventPos, Vector3 eventSrc, Vector3 eventDir, float distTraveled, float distRemaining, ObjectGuid objId, uint data, uint data2)
            {
                this.mEventType = type;
                this.mEventPos = eventPos;
                this.mEventSrc = eventSrc;
                this.mEventDir = eventDir;
                this.mDistanceTraveled = distTraveled;
                this.mDistanceRemaining = distRemaining;
                this.mObjectId = objId;
                this.mData = data;
                this.mData2 = data2;
            }

            public override void Dispose()
            {
            }

            public override RouteEvent.tEventType EventType
            {
                get
                {
                    return this.mEventType;
                }
            }

            public override Vector3 EventPosition
            {
                get
                {
                    return this.mEventPos;
                }
            }

            public override Vector3 EventSource
            {
                get
                {
                    return this.mEventSrc;
                }
            }

            public override Vector3 EventDirection
            {
                get
                {
                    return this.mEventDir;
                }
            }

            public override float DistanceTravelled
            {
                get
                {
                    return this.mDistanceTraveled;
                }
            }

            public override float DistanceRemaining
            {
                get
                {
                    return this.mDistanceRemaining;
                }
            }

            public override ObjectGuid ObjectID
            {
                get
                {
                    return this.mObjectId;
                }
            }

            public override uint Data
            {
                get
                {
                    return this.mData;
                }
            }

            public override uint Data2
            {
                get
                {
                    return this.mData2;
                }
            }
        }

        public delegate void PostPlanProfileDelegate(Route r, string routeType, string result);

        public delegate void PrePlanProfileDelegate(Route r, Vector3 point, Sim planner, string moveMode, Lot currentLot, Lot destinationLot);

        /// <summary>
        /// Signature raised by DoRoute when its action loop finishes, carrying the routing object
        /// and whether the route succeeded.
        /// </summary>
        public delegate void RouteActionsFinishedDelegate(GameObject routingObject, bool routeSuccess);

        public delegate void RouteEventCallback(RouteEvent re);

        /// <summary>
        /// Returned bool is passed back by RoutingEncounteredObstaclesDelegate; the obstacle list
        /// is passed by reference, so a handler can replace it.
        /// </summary>
        public delegate bool RouteEventObstaclesEncounteredCallback(ref List<ObjectGuid> obstacles, bool bForceReplan);

        public delegate void RouteTravelingEventCallback(RouteEvent re, Sim.WalkStyle style);
    }
}
