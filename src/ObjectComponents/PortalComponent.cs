/*
 * Hands out and tracks lanes through a portal object, where each lane is a pair of slots: a start
 * slot the sim approaches and a paired slot at the other end. LockRoutingLane picks a lane through
 * GetFreeRoutingLane, stores it in a dictionary keyed by Sim, and subscribes to that sim's
 * OnRouteActionsFinished so that OnSimRouteActionsFinished or FreeRoutingLane releases the lane
 * later. Subclasses supply the lane count, slots, start-slot ordering, per-lane flags and the
 * lock/unlock hooks. The route interrupt callbacks queue AcquireLaneRouteAction, which retries the
 * lock until it succeeds, an exit reason fires or a give-up time passes, with extra queueing for
 * elevator doors. GetPathToLane and GetPathThroughLane plan the approach route and the traversal
 * route for a locked lane.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
    public abstract class PortalComponent : StaticObjectComponent
    {
        /// <summary>
        /// Bit flags describing how a lane is planned and shared; a lane's flags come from
        /// GetLaneFlagsForLaneIndex and are copied into each LaneInfo built for it.
        /// </summary>
        [Flags]
        public enum LaneInfoFlags : int
        {
            None = 0,
            
            ForcePortalPlan = 1 << 0,
            PlanToSlotNotPosition = 1 << 1,
            PortalPlanIgnoresPortalObject = 1 << 2,
            ElevatorDoor = 1 << 3,
            NoLanesAvailableFailsRoute = 1 << 4,
            NoLanesAvailableSkipsAdditionalLaneChecks = 1 << 5,

            /// <summary>
            /// Default is the value the base GetLaneFlagsForLaneIndex returns for every lane index.
            /// </summary>
            Default = PortalPlanIgnoresPortalObject,
            /// <summary>
            /// Combined value 3 (bits 0 and 1); LaneInfo.IrregularLane is true only when both bits
            /// are present, so flags of 1 or 2 alone do not count.
            /// </summary>
            IrregularLane = ForcePortalPlan | PlanToSlotNotPosition,
        } 

        private enum LaneStatus
        {
            None,
            OnAtPortalObjectEventReceived,
            OnCompletedPortalObjectEventReceived
        } 

        /// <summary>
        /// Tells OnCreation or OnStartup whether to run mAddPortalsCallback; None leaves portal
        /// registration to hand-tool placement or to code outside this component.
        /// </summary>
        protected enum PortalAddInitTime
        {
            None,
            OnCreation,
            OnStartup
        }

        /// <summary>
        /// Together with kMaxWalkAwayRadius and kWaitingAreaConeAngle, this bounds the waiting spot
        /// planned in WaitForLaneAndPlantToItRouteInterruptCallback: between 0.75 and 3.0 from the
        /// sim, inside a 45-degree cone.
        /// </summary>
        private const float kMinWalkAwayRadius = 0.75f;
        private const float kMaxWalkAwayRadius = 3.0f;
        private const float kWaitingAreaConeAngle = 45.0f;

        public delegate void AddPortalsCallback();

        /// <summary>
        /// Not persisted, so it holds whatever was assigned in the current session; a non-null
        /// value also gates portal removal in OnHandToolPickup and re-adding in
        /// OnHandToolPlacement.
        /// </summary>
        [Persistable(false)]
        protected AddPortalsCallback mAddPortalsCallback;

        public abstract PortalObjectType GetPortalObjectType();

        public override Type BaseType
        {
            get { return typeof(PortalComponent); }
        }

        /// <summary>
        /// Reads the flags of lane 0 only, so it reports lane 0's setting even if other lanes
        /// return different flags.
        /// </summary>
        public bool NoLanesAvailableFailsRoute
        {
            get { return (LaneInfoFlags.NoLanesAvailableFailsRoute == (GetLaneFlagsForLaneIndex(0) & LaneInfoFlags.NoLanesAvailableFailsRoute)); }
        }

        /// <summary>
        /// Value type describing one locked lane: mLaneSlots[0] is the start slot chosen for the
        /// sim and mLaneSlots[1] is its paired slot; mLaneIndex is uint.MaxValue when no lane was
        /// found.
        /// </summary>
        public struct LaneInfo
        {
            public uint mLaneIndex;
            public Slot[] mLaneSlots;
            public LaneInfoFlags mLaneFlags;

            public LaneInfo(uint index, Slot[] slots, LaneInfoFlags flags)
            {
                mLaneIndex = index;
                mLaneSlots = slots;
                mLaneFlags = flags;
            }

            public void DEBUG_CheckLaneFlags(GameObject portalObject)
            {
            }

            public bool IrregularLane
            {
                // Unlike the other flag properties, which test for any matching bit, this one
                // requires every bit of the IrregularLane mask: flags 3 or 7 give true, and flags
                // 1 give false.
                get { return (LaneInfoFlags.IrregularLane == (mLaneFlags & LaneInfoFlags.IrregularLane)); }
            }
            public bool ForcePortalPlan
            {
                get { return (LaneInfoFlags.None != (mLaneFlags & LaneInfoFlags.ForcePortalPlan)); }
            }
            public bool PlanToSlotNotPosition
            {
                get { return (LaneInfoFlags.None != (mLaneFlags & LaneInfoFlags.PlanToSlotNotPosition)); }
            }
            public bool PortalPlanIgnoresPortalObject
            {
                get { return (LaneInfoFlags.None != (mLaneFlags & LaneInfoFlags.PortalPlanIgnoresPortalObject)); }
            }
            public bool ElevatorDoor
            {
                get { return (LaneInfoFlags.None != (mLaneFlags & LaneInfoFlags.ElevatorDoor)); }
            }
            public bool NoLanesAvailableFailsRoute
            {
                get { return (LaneInfoFlags.None != (mLaneFlags & LaneInfoFlags.NoLanesAvailableFailsRoute)); }
            }
            public bool NoLanesAvailableSkipsAdditionalLaneChecks
            {
                get { return (LaneInfoFlags.None != (mLaneFlags & LaneInfoFlags.NoLanesAvailableSkipsAdditionalLaneChecks)); }
            }
        }

        /// <summary>
        /// A list of the lanes locked by Sims
        /// </summary>
        private Dictionary<Sim, LaneInfo> mLockedLaneIndices = new Dictionary<Sim, LaneInfo>();

        public PortalComponent()
        {
        }

        public PortalComponent(GameObject o)
            : base(o)
        {
            RefreshDebugHoverText();
        }

        /// <summary>
        /// Override if porting portals to/from the hand tool
        /// </summary>
        protected virtual PortalAddInitTime ShouldAddPortalAtInit
        {
            get { return PortalAddInitTime.None; }
        }

        /// <summary>
        /// Adds portals on creation only when the init time is OnCreation and the callback is set,
        /// and not while the hand tool holds the owner; in that case OnHandToolPlacement adds them
        /// when the object is put down.
        /// </summary>
        public override void OnCreation()
        {
            if ((ShouldAddPortalAtInit == PortalAddInitTime.OnCreation) 
                && (World.HandToolGetObjectHeld() != Owner.ObjectId)
                && (mAddPortalsCallback != null))
            {
                mAddPortalsCallback();
            }

            base.OnCreation();
        }

        /// <summary>
        /// Same gating as OnCreation, applied to the OnStartup init time.
        /// </summary>
        public override void OnStartup()
        {
            if ((ShouldAddPortalAtInit == PortalAddInitTime.OnStartup) 
                && (World.HandToolGetObjectHeld() != Owner.ObjectId)
                && (mAddPortalsCallback != null))
            {
                mAddPortalsCallback();
            }

            base.OnStartup();
        }

        /// <summary>
        /// Looks up the object by id through the simulator proxy and runs its portal component's
        /// callback; if the proxy, the game object, the component or the callback is missing, it
        /// returns without doing anything.
        /// </summary>
        private static void InvokeAddPortalsCallback(ulong objectId)
        {
            IScriptProxy proxy = Simulator.GetProxy(new ObjectGuid(objectId));
            if (proxy != null)
            {
                GameObject portalObject = proxy.Target as GameObject;
                if (portalObject != null)
                {
                    PortalComponent portalComp = portalObject.PortalComponent;
                    if (portalComp != null)
                    {
                        if (portalComp.mAddPortalsCallback != null)
                        {
                            portalComp.mAddPortalsCallback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unhooks the lane-release handler from sims before disposal, so a later route completion
        /// does not call back into a disposed component.
        /// </summary>
        public override void Dispose()
        {
            ClearRouteActionDelegates();
            base.Dispose();
        }

        /// <summary>
        /// Reset also unhooks the handler; the locked-lane dictionary itself is not cleared here.
        /// </summary>
        public override void OnReset()
        {
            ClearRouteActionDelegates();
            base.OnReset();
        }

        /// <summary>
        /// Reaches only sims on the owner's use list; a sim that locked a lane without being added
        /// to that list (AddToUseListDuringTraversal false) is not visited by this loop.
        /// </summary>
        private void ClearRouteActionDelegates()
        {
            foreach (Sim sim in Owner.ActorsUsingMe)
            {
                if (sim.RoutingComponent != null)
                {
                    sim.RoutingComponent.OnRouteActionsFinished -= new RoutingComponent.RouteActionsFinishedDelegate(OnSimRouteActionsFinished);
                }
            }
        }

        public abstract uint GetNumLanes();
        /// <summary>
        /// Callers index [0] and [1] of the returned array (GetLaneIndexFromSlot, GetPairedSlot,
        /// IsFullyBlocked), so each lane needs at least two slots.
        /// </summary>
        public abstract Slot[] GetSlotsForLaneIndex(uint laneIndex);
        /// <summary>
        /// The returned slots are candidates for a lane's start; the implementation may clear
        /// preferredLaneSelected, which GetFreeRoutingLane initialises to true.
        /// </summary>
        public abstract List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected);
        protected abstract bool AddToUseListDuringTraversal { get; }
        protected abstract bool RemoveFromUseListAfterTraversal { get; }
        public abstract bool OnPortalStart(Sim s);
        public abstract bool CanUseUmbrella { get; }

        private void RefreshDebugHoverText()
        {
        }

        /// <summary>
        /// Removes the owner's portals from routing on pickup, but only for components that have an
        /// add callback to restore them on placement.
        /// </summary>
        public void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            if (mAddPortalsCallback != null)
            {
                if (Owner != null)
                {
                    Route.RemovePortals(Owner.ObjectId);
                }
            }
        }

        public void OnHandToolPlacement()
        {
            if (mAddPortalsCallback != null)
            {
                mAddPortalsCallback();
            }
        }

        /// <summary>
        /// A sim that already holds a lane gets true with preferredLaneSelected false and no second
        /// registration. Otherwise a lane from GetFreeRoutingLane is recorded; that lane can be an
        /// obstructed fallback, because GetFreeRoutingLane returns true for the first rejected
        /// candidate when no candidate passes every check.
        /// </summary>
        public virtual bool LockRoutingLane(Sim s, Vector3 preferredPos, bool checkForSims, Route.RouteOption routeOptions, out bool preferredLaneSelected)
        {
            PortalComponent.LaneInfo laneInfo;
            if (GetLaneInfo(s, out laneInfo))
            {
                preferredLaneSelected = false;
                return true;
            }
            if (GetFreeRoutingLane(s, preferredPos, checkForSims, routeOptions, out laneInfo, out preferredLaneSelected))
            {
                // The sim has no entry at this point because GetLaneInfo returned false;
                // Dictionary.Add throws on a duplicate key.
                mLockedLaneIndices.Add(s, laneInfo);
                // PortalAction subscribes before locking, so the handler is removed first to keep
                // a single subscription.
                s.RoutingComponent.OnRouteActionsFinished -= new RoutingComponent.RouteActionsFinishedDelegate(OnSimRouteActionsFinished);
                // The subscription is what releases the lane through OnSimRouteActionsFinished
                // once the sim's route actions end.
                s.RoutingComponent.OnRouteActionsFinished += new RoutingComponent.RouteActionsFinishedDelegate(OnSimRouteActionsFinished);
                OnLaneLocked(s, laneInfo);
                // The sim joins the owner's use list only once; OnSimRouteActionsFinished removes
                // it again under the same flag.
                if (AddToUseListDuringTraversal)
                {
                    if (!this.Owner.IsActorUsingMe(s))
                    {
                        this.Owner.AddToUseList(s);
                    }
                }
                RefreshDebugHoverText();

                return true;
            }
            RefreshDebugHoverText();
            return false;
        }

        /// <summary>
        /// Walks start slots nearest-first and takes the first lane that is unlocked, passes
        /// DoAdditionalLaneChecks and is unobstructed. Example: candidates A, B, C; A's lane is
        /// locked by another sim and is dropped; B is obstructed and is remembered as a fallback; C
        /// passes, so C's lane is returned with true. If C had failed too, B's lane would be
        /// returned with true; with no fallback and no candidates left, the result is false.
        /// </summary>
        private bool GetFreeRoutingLane(Sim s, Vector3 preferredPos, bool checkForSims, Route.RouteOption routeOptions, out PortalComponent.LaneInfo laneInfo, out bool preferredLaneSelected)
        {
            // Starts true and may be cleared by the subclass; it is also cleared whenever any
            // candidate is rejected, so it stays true only if the first candidate tried is
            // accepted.
            preferredLaneSelected = true;
            List<Slot> startingSlots = GetStartSlotsForApproachingSim(s, preferredPos, ref preferredLaneSelected);
            // Works on a copy so that removing rejected slots does not change the list the
            // subclass returned.
            List<Slot> remainingStartingSlots = new List<Slot>(startingSlots);
            // (Slot)0 is the "no slot" value throughout this method and in GetPairedSlot.
            Slot possibleLaneChoice = (Slot)0;
            Slot pairedLaneChoice = (Slot)0;

            Slot possibleLaneChoiceForErrorNoFreeLaneFound = (Slot)0;
            Slot pairedLaneChoiceForErrorNoFreeLaneFound = (Slot)0;

            uint bestLaneIndex = uint.MaxValue;
            // Zero slots are removed from the candidates; the assert reports them in debug builds.
            remainingStartingSlots.RemoveAll(delegate(Slot slot)
            {
                Debug.Assert(0 != (int)slot);
                return slot == (Slot)0;
            });
            while (remainingStartingSlots.Count > 0)
            {
                if (possibleLaneChoice != (Slot)0)
                    break;

                // Picks the remaining slot nearest to preferredPos, which AcquireLaneRouteAction
                // sets to the next PortalAction's start position when there is one.
                Slot currentBestSlot = Owner.GetNearestSlot(s, false, preferredPos, remainingStartingSlots.ToArray());
                Slot currentPairedSlot = GetPairedSlot(currentBestSlot);
                uint laneIndex = GetLaneIndexFromSlot(currentBestSlot);
                bool isLaneGood = true;
                // Any existing lock on the same lane index rejects the candidate. The one
                // exception is a lock whose start slot is this same slot on an elevator-door lane:
                // its break leaves isLaneGood true, and because it exits the whole loop, the first
                // matching entry decides.
                foreach (KeyValuePair<Sim, LaneInfo> pair in mLockedLaneIndices)
                {
                    if (pair.Value.mLaneIndex == laneIndex)
                    {
                        if (pair.Value.mLaneSlots[0] == currentBestSlot)
                        {
                            LaneInfo li = pair.Value;
                            if (li.ElevatorDoor)
                            {
                                // Special case!  Elevator doors allow more than one person to use them at the same time.
                                break; // Do not disable the lane.
                            }
                        }

                        isLaneGood = false;
                        break;
                    }
                }
                // Built before the checks so DoAdditionalLaneChecks can read the candidate's
                // flags.
                LaneInfo tmpLaneInfo = new LaneInfo(laneIndex, new Slot[] { currentBestSlot, currentPairedSlot }, GetLaneFlagsForLaneIndex(laneIndex));

                // A candidate that fails only the subclass checks becomes the fallback only if its
                // lane has NoLanesAvailableSkipsAdditionalLaneChecks and no fallback has been
                // recorded yet.
                if (isLaneGood && !DoAdditionalLaneChecks(preferredLaneSelected, s, tmpLaneInfo))
                {
                    isLaneGood = false;
                    if (tmpLaneInfo.NoLanesAvailableSkipsAdditionalLaneChecks && possibleLaneChoiceForErrorNoFreeLaneFound == (Slot)0)
                    {
                        possibleLaneChoiceForErrorNoFreeLaneFound = currentBestSlot;
                        pairedLaneChoiceForErrorNoFreeLaneFound = currentPairedSlot;
                    }
                }
                if (isLaneGood)
                {
                    // An obstructed candidate becomes the fallback whatever its flags, as long as
                    // none is recorded yet, so the earliest rejected candidate wins.
                    if (!IsLaneUnobstructed(new Slot[] { currentBestSlot, currentPairedSlot }, s, checkForSims, routeOptions))
                    {
                        isLaneGood = false;
                        if (possibleLaneChoiceForErrorNoFreeLaneFound == (Slot)0)
                        {
                            possibleLaneChoiceForErrorNoFreeLaneFound = currentBestSlot;
                            pairedLaneChoiceForErrorNoFreeLaneFound = currentPairedSlot;
                        }
                    }
                }
                if (!isLaneGood)
                {
                    remainingStartingSlots.Remove(currentBestSlot);
                    preferredLaneSelected = false;
                }
                else
                {
                    possibleLaneChoice = currentBestSlot;
                    bestLaneIndex = laneIndex;
                    pairedLaneChoice = currentPairedSlot;
                    break;
                }
            }

            // No candidate passed every check: return the fallback lane as a success, or report
            // failure with an empty lane.
            if (possibleLaneChoice == (Slot)0)
            {
                if (possibleLaneChoiceForErrorNoFreeLaneFound != (Slot)0)
                {
                    laneInfo.mLaneIndex = GetLaneIndexFromSlot(possibleLaneChoiceForErrorNoFreeLaneFound);
                    laneInfo.mLaneSlots = new Slot[]{ possibleLaneChoiceForErrorNoFreeLaneFound, pairedLaneChoiceForErrorNoFreeLaneFound };
                    laneInfo.mLaneFlags = GetLaneFlagsForLaneIndex(laneInfo.mLaneIndex);

                    laneInfo.DEBUG_CheckLaneFlags(Owner);
                    return true;
                }
                else
                {
                    // uint.MaxValue marks "no lane", the same value GetLaneIndexFromSlot and
                    // GetSimLaneIndex return when nothing matches.
                    laneInfo.mLaneIndex = uint.MaxValue;
                    laneInfo.mLaneSlots = new Slot[0];
                    laneInfo.mLaneFlags = GetLaneFlagsForLaneIndex(uint.MaxValue);

                    laneInfo.DEBUG_CheckLaneFlags(Owner);
                    return false;
                }
            }

            laneInfo.mLaneIndex = bestLaneIndex;
            laneInfo.mLaneSlots = new Slot[]{ possibleLaneChoice, pairedLaneChoice };
            laneInfo.mLaneFlags = GetLaneFlagsForLaneIndex(bestLaneIndex);

            laneInfo.DEBUG_CheckLaneFlags(Owner);
            return true;
        }

        /// <summary>
        /// Hook for subclass-specific lane rules; bPreferedLane tells whether the candidate is
        /// still the preferred one. The base accepts every lane.
        /// </summary>
        protected virtual bool DoAdditionalLaneChecks(bool bPreferedLane, Sim s, PortalComponent.LaneInfo laneInfo)
        {
            return true;
        }

        /// <summary>
        /// For elevator doors (judged by lane 0's flags) lane acquisition is inserted as the next
        /// route action. Other portals first send the sim to a waiting spot and then acquire the
        /// lane. Returns true on both paths.
        /// </summary>
        public bool WaitForLaneAndPlantToItRouteInterruptCallback(Sim s, Route interruptedPath)
        {
            RouteAction routingBehavior = new AcquireLaneRouteAction(s, Owner, interruptedPath);
            if (LaneInfoFlags.ElevatorDoor == (GetLaneFlagsForLaneIndex(0u) & LaneInfoFlags.ElevatorDoor))
            {
                s.RoutingComponent.InsertRouteActionNext(routingBehavior);
            }
            else
            {
                Route rt = this.ComponentCreateRoute(s);

                // The operator between two vectors here is a dot product. Example: object straight
                // ahead, dir (1,0,0), and slot side (1,0,0) give dot 1, so the side is flipped to
                // (-1,0,0) and the sim walks away from the object; a dot of exactly 0 also flips.
                Vector3 dir = Owner.Position - s.Position;
                Vector3 wayToWalk = Owner.GetSideOfSlot(Owner.GetNearestRoutingSlot(s.Position));
                float dot = dir * wayToWalk;
                if (0.0f <= dot)
                    wayToWalk *= -1.0f;

                // The waiting spot is searched around the sim's current position in the chosen
                // direction, limited to the sim's current lot and room.
                rt.PlanToPointRadialRange(null, s.Position, kMinWalkAwayRadius, kMaxWalkAwayRadius, wayToWalk, kWaitingAreaConeAngle, RouteDistancePreference.PreferNearestToDestination, RouteOrientationPreference.DontCare, s.LotCurrent.LotId, new int[] { s.RoomId });

                // Insert order matters: the walk runs next, and AcquireLaneRouteAction is placed
                // right after it, so the sim waits at the new spot before trying for a lane.
                FollowRouteAction followAction = new BasicFollowRouteAction(s, rt);
                s.RoutingComponent.InsertRouteActionNext(followAction);
                s.RoutingComponent.InsertRouteActionAfter(followAction, routingBehavior);
            }
            return true;
        }

        public virtual void OnLaneLocked(Sim s, LaneInfo laneInfo)
        {
        }

        public virtual void OnLaneUnlocked(Sim s, LaneInfo laneInfo)
        {
        }

        public virtual void OnAllLanesUnlocked()
        {
        }

        public virtual bool OnApproachingPortalObject(Sim sim)
        {
            return true;
        }

        public virtual bool CancelApproachingPortalObject(Sim sim)
        {
            return true;
        }

        public virtual void OnPortalActionReset(Sim sim)
        {
        }

        /// <summary>
        /// Runs when a locked sim's route actions end, whether or not the route succeeded: it frees
        /// the lane, undoes the use-list entry added during LockRoutingLane, and unsubscribes
        /// itself so it fires once per lock.
        /// </summary>
        public void OnSimRouteActionsFinished(GameObject routingObject, bool routeSuccess)
        {
            Sim sim = routingObject as Sim;
            if (sim != null)
            {
                FreeRoutingLane(sim);
                if (AddToUseListDuringTraversal)
                {
                    if (Owner.IsActorUsingMe(sim))
                    {
                        Owner.RemoveFromUseList(sim);
                    }
                }
                sim.RoutingComponent.OnRouteActionsFinished -= new RoutingComponent.RouteActionsFinishedDelegate(OnSimRouteActionsFinished);
            }
        }

        /// <summary>
        /// Calls the hook before clearing so subclasses can still act on all locks; it empties the
        /// owner's entire use list, not only the lane holders, and leaves sims'
        /// OnRouteActionsFinished subscriptions in place.
        /// </summary>
        public void FreeAllRoutingLanes()
        {
            OnAllLanesUnlocked();
            mLockedLaneIndices.Clear();
            Owner.ClearUseList();
            RefreshDebugHoverText();
        }

        /// <summary>
        /// For a sim without a lock, only the hover-text refresh runs. Otherwise OnLaneUnlocked
        /// gets the lane info before the entry is removed, then the use list and the subscription
        /// are cleaned up.
        /// </summary>
        public void FreeRoutingLane(Sim s)
        {
            if (mLockedLaneIndices.ContainsKey(s))
            {
                LaneInfo laneInfo;
                if (mLockedLaneIndices.TryGetValue(s, out laneInfo))
                {
                    OnLaneUnlocked(s, laneInfo);
                }
                bool shouldRemoveFromUseList = mLockedLaneIndices.Remove(s);
                // Removal from the use list requires that a lock was actually removed, and then
                // either RemoveFromUseListAfterTraversal, or an owner that is a Pool while the sim
                // is on its use list and not in the SwimmingInPool posture.
                shouldRemoveFromUseList = shouldRemoveFromUseList && (RemoveFromUseListAfterTraversal || ((Owner as Pool != null) && (s.Posture as SwimmingInPool == null) && (Owner.IsActorUsingMe(s))));
                if (shouldRemoveFromUseList)
                {
                    Owner.RemoveFromUseList(s);
                }
                s.RoutingComponent.OnRouteActionsFinished -= new RoutingComponent.RouteActionsFinishedDelegate(OnSimRouteActionsFinished);
            }
            RefreshDebugHoverText();
        }

        /// <summary>
        /// Get an existing lane info for a sim
        /// </summary>
        public virtual bool GetLaneInfo(Sim s, out PortalComponent.LaneInfo lane)
        {
            return mLockedLaneIndices.TryGetValue(s, out lane);
        }

        /// <summary>
        /// Returns uint.MaxValue for a sim with no locked lane.
        /// </summary>
        protected uint GetSimLaneIndex(Sim s)
        {
            LaneInfo laneInfo;
            if (mLockedLaneIndices.TryGetValue(s, out laneInfo))
            {
                return laneInfo.mLaneIndex;
            }
            return uint.MaxValue;
        }

        /// <summary>
        /// Plan to the slot used for starting the portal interaction for the sim
        /// </summary>
        public Route GetPathToLane(Sim sim, ref LaneInfo laneInfo)
        {
            // ComponentCreateRoute may return null; the caller then gets null back without any
            // planning.
            Route path = ComponentCreateRoute(sim);
            if (null != path)
            {
                // Limit the adjusted goals to values around the actual destination
                path.SetOption(Route.RouteOption.LimitAnchorAdjuster, false);
                // With this flag set, the owner's own footprint is not treated as an obstacle on
                // the way to the start slot.
                if (laneInfo.PortalPlanIgnoresPortalObject)
                {
                    path.AddObjectToIgnoreForRoute(Owner.ObjectId);
                }
                // Plans either to the slot itself or to the slot's position for the sim's age,
                // gender and species; both use the start slot mLaneSlots[0].
                if (laneInfo.PlanToSlotNotPosition)
                {
                    path.PlanToSlot(Owner, laneInfo.mLaneSlots[0], true);
                }
                else
                {
                   Vector3 p = Owner.GetPositionOfSlot(laneInfo.mLaneSlots[0], sim.SimDescription.AgeGenderSpecies, false);
                   path.PlanToPoint(p);
                }
            }
            return path;
        }

        /// <summary>
        /// Plan from portal start pos (+PortalSimulationOffset) to portal end pos (+PortalSimulationOffset)
        /// </summary>
        public Route GetPathThroughLane(Sim sim, ref LaneInfo laneInfo)
        {
            // The owner is always ignored here, regardless of the lane flags, and the route runs
            // between the lane's two slot positions; the final argument is false for the start
            // slot and true for the end slot, the same split IsLaneUnobstructed uses.
            Route path = ComponentCreateRoute(sim);
            if (null != path)
            {
                // Limit the adjusted goals to values around the actual destination
                path.SetOption(Route.RouteOption.LimitAnchorAdjuster, false);
                path.AddObjectToIgnoreForRoute(Owner.ObjectId);
                Vector3 p = Owner.GetPositionOfSlot(laneInfo.mLaneSlots[0], sim.SimDescription.AgeGenderSpecies, false);
                Vector3 dest = Owner.GetPositionOfSlot(laneInfo.mLaneSlots[1], sim.SimDescription.AgeGenderSpecies, true);
                path.PlanToPointFromPoint(p, dest);
            }
            return path;
        }

        /// <summary>
        /// For a sim holding a lane: idle, push sims within 0.6 of the far slot, clear and fire the
        /// sim's BridgeOrigin request, then fail the route if pushable sims are still there. A sim
        /// without a lane returns true unchanged.
        /// </summary>
        public bool PushSimsAtPortalDestRouteInterruptCallback(Sim s, Route interruptedPath)
        {
            LaneInfo laneInfo;
            if (GetLaneInfo(s, out laneInfo))
            {
                s.LoopIdle();
                s.PushSims(Owner.GetPositionOfSlot(laneInfo.mLaneSlots[1]), 0.6f);
                BridgeOrigin origin = s.BridgeOrigin;
                s.BridgeOrigin = null;
                if (origin != null)
                {
                    origin.MakeRequest();
                }

                List<Sim> pushableSims = s.RoutingComponent.GetPushableSimsAtPos(Owner.GetPositionOfSlot(laneInfo.mLaneSlots[1]), 0.6f);
                if (pushableSims.Count > 0)
                {
                    if (interruptedPath.DoRouteFail)
                    {
                        // The route-failure balloon shows the first sim still in the way, and only
                        // when the interrupted route asks for route-fail feedback.
                        s.PlayRouteFailure(pushableSims[0].GetThoughtBalloonThumbnailKey());
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The lane is freed even if OnPortalStop reports failure; that result is passed back to
        /// the caller.
        /// </summary>
        public bool OnPortalCompleted(Sim sim)
        {
            bool success = OnPortalStop(sim);
            FreeRoutingLane(sim);
            return success;
        }

        /// <summary>
        /// Linear search over every lane; the first lane whose start or end matches wins. Example:
        /// lanes 0=(A,B) and 1=(C,D) give D -&gt; 1, and an unknown slot gives uint.MaxValue.
        /// </summary>
        public virtual uint GetLaneIndexFromSlot(Slot routingSlot)
        {
            uint numLanes = GetNumLanes();
            for (uint i = 0; i < numLanes; ++i)
            {
                Slot[] laneSlots = GetSlotsForLaneIndex(i);
                if ((routingSlot == laneSlots[0]) || (routingSlot == laneSlots[1]))
                {
                    return i;
                }
            }
            return uint.MaxValue;
        }

        /// <summary>
        /// Returns the other end of the slot's lane: with lane 1=(C,D), C gives D and D gives C; a
        /// slot in no lane gives (Slot)0.
        /// </summary>
        public Slot GetPairedSlot(Slot routingSlot)
        {
            uint laneIndex = GetLaneIndexFromSlot(routingSlot);
            if (laneIndex != uint.MaxValue)
            {
                Slot[] laneSlots = GetSlotsForLaneIndex(laneIndex);
                if (routingSlot == laneSlots[0])
                {
                    return laneSlots[1];
                }
                else
                {
                    return laneSlots[0];
                }
            }
            return (Slot)0;
        }

        /// <summary>
        /// Also called with uint.MaxValue when no lane is found, so overrides receive that index
        /// too.
        /// </summary>
        protected virtual LaneInfoFlags GetLaneFlagsForLaneIndex(uint laneIndex)
        {
            return LaneInfoFlags.Default;
        }

        protected virtual bool OnPortalStop(Sim s)
        {
            return true;
        }

        public virtual bool UseStartAnimWhenExitingPortal 
        {
            get { return true; }
        }

        /// <summary>
        /// A lane counts as clear only when both ends are unobstructed; the start slot is checked
        /// with false and the paired slot with true as the last argument.
        /// </summary>
        public virtual bool IsLaneUnobstructed(Slot[] laneSlots, Sim s, bool checkForSims, Route.RouteOption routeOptions)
        {
            return (!this.Owner.IsRoutingSlotObstructed(s, laneSlots[0], s, checkForSims, routeOptions, s.SimDescription.AgeGenderSpecies, false) && !this.Owner.IsRoutingSlotObstructed(s, laneSlots[1], s, checkForSims, routeOptions, s.SimDescription.AgeGenderSpecies, true));
        }

        /// <summary>
        /// True only when every lane is obstructed, checked without other sims and without route
        /// options; locks are not considered, and with zero lanes it returns true.
        /// </summary>
        public virtual bool IsFullyBlocked(Sim sim)
        {
            uint numLanes = GetNumLanes();
            for (uint i = 0; i < numLanes; ++i)
            {
                Slot[] laneSlots = GetSlotsForLaneIndex(i);
                if (IsLaneUnobstructed(laneSlots, sim, false, (Route.RouteOption)0))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Virtual route factory used by both path planners and by the waiting-spot walk.
        /// </summary>
        public virtual Route ComponentCreateRoute(Sim s)
        {
            return s.CreateRoute();
        }

        /// <summary>
        /// Custom RouteAction for portals, to try to acquire a lane and handle queueing
        /// </summary>
        private class AcquireLaneRouteAction : RouteAction
        {
            public override GameObject RoutingObject
            {
		        get { return mRoutingSim; }
            }

            /// <summary>
            /// Fields are set once by the public constructor; mActionResult is shared between
            /// PerformAction and WaitInLine, and WaitInLine may overwrite it.
            /// </summary>
            private Sim mRoutingSim;
            private GameObject mPortalObject;
            private Route mRoute;
            private ActionResult mActionResult;

            private AcquireLaneRouteAction()
            {
            }

            public AcquireLaneRouteAction(Sim routingSim, GameObject portalObject, Route route)
            {
                mRoutingSim = routingSim;
                mPortalObject = portalObject;
                mRoute = route;
            }

            /// <summary>
            /// Terminate is set before AcquireLane runs, so a result WaitInLine assigns on its way
            /// to false (replan after a teleport skip, or Continue after a push request) is what
            /// gets returned; a successful acquisition returns Continue. The dynamic footprint is
            /// enabled only for the duration of the attempt.
            /// </summary>
            public override ActionResult PerformAction()
            {
                mRoutingSim.SimRoutingComponent.EnableDynamicFootprint();
                mActionResult = ActionResult.Terminate;
                if (AcquireLane())
                {
                    mActionResult = ActionResult.Continue;
                }
                mRoutingSim.SimRoutingComponent.DisableDynamicFootprint();
                return mActionResult;
            }

            /// <summary>
            /// Returns true to keep trying for a lane and false to stop, with mActionResult already
            /// set when stopping. A teleport skip is tried before waiting when the elevator has
            /// enough sims, and again after a timed-out wait. A push request ends the wait as
            /// cancelled by script; any other failed wait clears exit reasons and returns true.
            /// </summary>
            private bool WaitInLine(Sims3.Gameplay.Objects.Elevator.ElevatorDoors elevatorDoors)
            {
                if (elevatorDoors != null)
                {
                    elevatorDoors.Line.RemoveFromQueue(mRoutingSim);
                    if ((elevatorDoors.InteriorObj != null) && elevatorDoors.InteriorObj.ElevatorPortal.ElevatorHasEnoughSimsToTeleportSkip() && elevatorDoors.ElevatorDoorsPortal.TryTeleportSkip(mRoutingSim))
                    {
                        // After a teleport skip the remaining queued route actions are dropped and
                        // the route is replanned from the new position.
                        mActionResult = ActionResult.ContinueAndPopPathAndReplan;
                        mRoutingSim.RoutingComponent.ClearQueuedActions();
                        mRoutingSim.ClearExitReasons();
                        return false;
                    }
                    // The wait does not play a route failure, orders the line by proximity, and
                    // ends on a mid-route push, the default exit reasons or the pre-teleport-skip
                    // timeout.
                    bool waitForTurnResult = elevatorDoors.Line.WaitForTurn(mRoutingSim.CurrentInteraction, elevatorDoors, SimQueue.WaitBehavior.DontPlayRouteFail | SimQueue.WaitBehavior.OrderByProximity, ExitReason.MidRoutePushRequested | ExitReason.Default, Sims3.Gameplay.Objects.Elevator.ElevatorInterior.ElevatorSimQueueWaitBeforeTeleportSkipTime);
                    if (!waitForTurnResult)
                    {
                        if (mRoutingSim.HasExitReason(ExitReason.TimedOut))
                        {
                            if (elevatorDoors.ElevatorDoorsPortal.TryTeleportSkip(mRoutingSim))
                            {
                                mActionResult = ActionResult.ContinueAndPopPathAndReplan;
                                mRoutingSim.RoutingComponent.ClearQueuedActions();
                                mRoutingSim.ClearExitReasons();
                                return false;
                            }
                        }
                        else if (mRoutingSim.HasExitReason(ExitReason.MidRoutePushRequested))
                        {
                            AddFailureExplanation(FailureExplanation.CancelledByScript);
                            mActionResult = ActionResult.Continue;
                            return false;
                        }
                        mRoutingSim.ClearExitReasons();
                    }
                }
                return true;
            }

            /// <summary>
            /// Fails at once on any missing reference. Otherwise it may queue at elevator doors,
            /// tries one lock, and then polls until it locks, an exit reason fires or the give-up
            /// time passes.
            /// </summary>
            private bool AcquireLane()
            {
                if ((mRoutingSim == null) || (mPortalObject == null) || (mPortalObject.PortalComponent == null) || (mRoute == null))
                {
                    return false;
                }

                bool preferredLaneSelected;
                bool isElevatorDoor = (LaneInfoFlags.None != (mPortalObject.PortalComponent.GetLaneFlagsForLaneIndex(0) & LaneInfoFlags.ElevatorDoor));
                Sims3.Gameplay.Objects.Elevator.ElevatorDoors elevatorDoors = null;
                if (isElevatorDoor)
                {
                    elevatorDoors = mPortalObject as Sims3.Gameplay.Objects.Elevator.ElevatorDoors;
                }
                if (elevatorDoors != null)
                {
                    // A sim already inside the elevator skips the queue and is treated like an
                    // ordinary portal user for the rest of this method.
                    if ((elevatorDoors.InteriorObj != null) && elevatorDoors.InteriorObj.ElevatorPortal.IsSimInElevator(mRoutingSim))
                    {
                        elevatorDoors = null;
                    }
                    else if (!WaitInLine(elevatorDoors))
                    {
                        Simulator.Sleep(0);
                        return false;
                    }
                }

                // Prefers the start position of the PortalAction right after this action, so the
                // lane chosen matches where the portal traversal begins.
                Vector3 preferredPos = mRoutingSim.Position;
                PortalAction portalAction = mRoutingSim.RoutingComponent.GetRouteActionAfter(this) as PortalAction;
                if (portalAction != null)
                {
                    preferredPos = portalAction.PortalStartPos;
                }
                // When every lane is obstructed, the attempt fails without waiting.
                if (mPortalObject.PortalComponent.IsFullyBlocked(mRoutingSim))
                {
                    if (elevatorDoors != null)
                    {
                        elevatorDoors.Line.RemoveFromQueue(mRoutingSim);
                    }
                    return false;
                }
                if (mPortalObject.PortalComponent.LockRoutingLane(mRoutingSim, preferredPos, false, (Route.RouteOption)0, out preferredLaneSelected))
                {
                    if (elevatorDoors != null)
                    {
                        elevatorDoors.Line.RemoveFromQueue(mRoutingSim);
                    }
                    return true;
                }
                // Non-elevator portals wait up to 20 sim minutes and stop on Canceled; elevator
                // doors use ElevatorGiveUpTime and the current route's interrupt exit reasons
                // instead.
                float giveUpTimeMinutes = 20f;
                ExitReason exitReasons = ExitReason.Canceled;
                if (isElevatorDoor)
                {
                    giveUpTimeMinutes = Sims3.Gameplay.Objects.Elevator.ElevatorInterior.ElevatorGiveUpTime;
                    Route currentRoute = mRoutingSim.RoutingComponent.GetCurrentRoute();
                    if (currentRoute != null)
                    {
                        exitReasons = (ExitReason)currentRoute.ExitReasonsInterrupt;
                    }
                }
                mRoutingSim.LoopIdle();
                float timeStartedWait = SimClock.ElapsedTime(TimeUnit.Minutes);
                // Each pass waits up to 0.25 for an exit reason, refreshes the elevator line,
                // checks elapsed time and retries the lock. Example: a wait starting at minute 100
                // with a 20-minute limit breaks once the clock reads 120 or more.
                while (!mRoutingSim.WaitForExitReason(0.25f, exitReasons))
                {
                    if ((elevatorDoors != null) && !WaitInLine(elevatorDoors))
                    {
                        return false;
                    }
                    float currentTime = SimClock.ElapsedTime(TimeUnit.Minutes);
                    if ((currentTime - timeStartedWait) >= giveUpTimeMinutes)
                    {
                        break;
                    }
                    if (mPortalObject.PortalComponent.LockRoutingLane(mRoutingSim, preferredPos, false, (Route.RouteOption)0, out preferredLaneSelected))
                    {
                        if (elevatorDoors != null)
                        {
                            elevatorDoors.Line.RemoveFromQueue(mRoutingSim);
                        }
                        return true;
                    }
                }
                // After a timeout or an exit reason, the sim leaves the elevator line and
                // acquisition fails.
                if (elevatorDoors != null)
                {
                    elevatorDoors.Line.RemoveFromQueue(mRoutingSim);
                }
                return false;
            }
        }
    }
}
