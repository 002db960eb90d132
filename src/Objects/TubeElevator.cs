/*
 * Lets sims ride stacked tube pieces between floors of a lot. Tubes are grouped into columns when
 * their corner-adjusted centers match and their levels run without gaps. A column is found with
 * GetElevatorColumnObjects and VerifyElevatorConnection, shaped with FixupGeometryStateonShaft,
 * and wired by the nested portal component, which adds one-way routing portals between every pair
 * of tubes in the column. When the router sends a sim through one of those portals, OnPortalStart
 * works out the target level and runs GotoFloor. Players can also pick GotoFloor from a per-floor
 * menu; it queues the sim on each tube, then climbs or descends one floor per animation loop while
 * stepping an index through the level-sorted shaft. Placement, deletion, reset, import and
 * new-game init rebuild geometry and portals.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Actors;
using Sims3.Metadata;
using Sims3.Gameplay;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Vehicles;

namespace Sims3.Gameplay.Objects
{
    /// <summary>
    /// A single tube piece. It owns its own wait queue and a floor height taken from its slots, and
    /// it carries a TubeElevatorPortalComponent that is added in OnStartup.
    /// </summary>
    public class TubeElevator : GameObject, ITubeElevatorObject,
        IPortalConnectionObject, IDoNotGetFogged, IHasPortalComponent,
        INotHauntable, IVGnomeObject
    {
        #region Constants
        /// <summary>
        /// Prefix for every string this class looks up; LocalizeString joins it to an entry name
        /// with a colon.
        /// </summary>
        private const string kLocalizationKey = "Gameplay/Objects/TubeElevator";
        #endregion

        #region Inner Portal Component
        /// <summary>
        /// Portal with one lane whose slots are the tube's bottom and top containment slots. The
        /// traversal itself is handed to the GotoFloor interaction in OnPortalStart.
        /// </summary>
        public class TubeElevatorPortalComponent : PortalComponent
        {
            public TubeElevatorPortalComponent()
            {
            }

            public TubeElevatorPortalComponent(GameObject o)
                : base(o)
            {

            }

            #region TubeElevator Portal Stuff
            /// <summary>
            /// Marks the portal as one the sim animates through rather than walks through;
            /// OnPortalStart supplies that animation by running GotoFloor.
            /// </summary>
            public override PortalObjectType GetPortalObjectType()
            {
                return PortalObjectType.AnimateThroughPortalObject;
            }
            protected override PortalAddInitTime ShouldAddPortalAtInit
            {
                get { return PortalAddInitTime.OnStartup; }
            }
            /// <summary>
            /// Left false because GotoFloor.Run adds the actor to the use list of every tube in the
            /// shaft, and its Cleanup removes it again.
            /// </summary>
            protected override bool AddToUseListDuringTraversal
            {
                get { return false; }
            }
            protected override bool RemoveFromUseListAfterTraversal
            {
                get { return false; }
            }
            public override bool CanUseUmbrella
            {
                get { return false; }
            }

            /// <summary>
            /// Every tube exposes exactly one lane, so the lane index passed to the slot and flag
            /// queries is always 0 in practice; both methods ignore it anyway.
            /// </summary>
            public override uint GetNumLanes()
            {
                return 1u;
            }

            protected override LaneInfoFlags GetLaneFlagsForLaneIndex(uint laneIndex)
            {
                return LaneInfoFlags.PlanToSlotNotPosition;
            }

            /// <summary>
            /// Order matters: index 0 is the bottom slot and index 1 is the top slot.
            /// IsLaneUnobstructed reads both indices, and OnLaneLocked reads index 0.
            /// </summary>
            public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
            {
                return new Slot[]{
                    GenericBottomSlot,
                    GenericTopSlot
                };
            }

            /// <summary>
            /// Returns a single start slot: whichever of bottom or top lies closer to preferredPos,
            /// using IsPositionAtBottomOfTube. If the owner is not a TubeElevator, the list comes
            /// back empty.
            /// </summary>
            public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
            {
                List<Slot> slots = new List<Slot>();
                TubeElevator elevatorParent = Owner as TubeElevator;
                if (elevatorParent != null)
                {
                    slots.Add(elevatorParent.IsPositionAtBottomOfTube(preferredPos) ? GenericBottomSlot : GenericTopSlot);
                }
                return slots;
            }

            public override void OnLaneLocked(Sim s, LaneInfo laneInfo)
            {
                // set the end routing orientation to be the same as the tube elevator when this portal is traversed
                PortalAction currAction = s.RoutingComponent.GetCurrentRouteAction() as PortalAction;
                if (currAction != null)
                {
                    // Copies the orientation of the lane's first slot into the end of path 0. This
                    // only happens when the current route action is a PortalAction; the base
                    // handling runs afterwards in every case.
                    currAction.RouteToBeFollowed.SetPathEndOrientation(0u, Slots.GetMatrixOfSlot(Owner.ObjectId, laneInfo.mLaneSlots[0]));
                }
                base.OnLaneLocked(s, laneInfo);
            }

            public override bool IsLaneUnobstructed(Slot[] laneSlots, Sim sim, bool checkForSims, Route.RouteOption routeOptions)
            {
                // The lane counts as clear only when neither the bottom nor the top slot is
                // obstructed; it expects at least two slots in laneSlots.
                return (!Owner.IsRoutingSlotObstructed(sim, laneSlots[0], sim, false, routeOptions) &&
                    !Owner.IsRoutingSlotObstructed(sim, laneSlots[1], sim, false, routeOptions));
            }

            public override void OnStartup()
            {
                // Sets the portal-adding callback to AddTubeElevatorPortals before the base
                // startup runs.
                mAddPortalsCallback = new AddPortalsCallback(AddTubeElevatorPortals);
                base.OnStartup();
            }

            // overwriting onportal start to route to a specific level
            public override bool OnPortalStart(Sim s)
            {
                PortalComponent.LaneInfo laneInfo;
                // Returns false, so the portal start fails, when the sim has no lane info, the
                // owner is not a tube elevator, or there is no current route.
                if (!GetLaneInfo(s, out laneInfo)) return false;

                TubeElevator target = Owner as TubeElevator;
                if (target == null) return false;

                Route route = s.RoutingComponent.GetCurrentRoute();
                if (route == null) return false;

                // laneInfo.mLaneSlots[0] is the slot the sim enters from. The start of path 1 in
                // the route is where the sim continues after the portal.
                Vector3 slotPt = target.GetSlotPosition(laneInfo.mLaneSlots[0]);
                Vector3 sinkPt = Vector3.Zero;
                route.GetPathStartPoint(1, ref sinkPt);

                // Converts the height gap into whole floors. Example: slot y 0, sink y 6.1,
                // PortalHeight 3 gives round(2.03) = 2, so a sim on level 1 gets endLevel 3.
                int endLevel = s.Level + (int)Math.Round((sinkPt.y - slotPt.y) / target.PortalHeight);

                // This constructor sets IsPortalInteraction to true, so Run skips its own approach
                // route because the router already brought the sim to the slot.
                TubeElevator.GotoFloor.Definition def = new TubeElevator.GotoFloor.Definition(s, (TubeElevator)Owner, endLevel);

                // govern the choosing based on the preferred level of the sim
                TubeElevator.GotoFloor interaction = (TubeElevator.GotoFloor)def.CreateInstance(Owner, s,
                    s.InteractionQueue.RunningInteraction.GetPriority(),
                    s.InteractionQueue.RunningInteraction.Autonomous,
                    s.InteractionQueue.RunningInteraction.CancellableByPlayer);

                // The interaction runs directly, not through the queue. It inherits priority,
                // autonomy and cancel behaviour from the sim's running interaction, and its result
                // becomes the portal start result.
                return interaction.RunInteraction();
            }

            /// <summary>
            /// Rebuilds the whole column's portals, not just this tube's. Every tube's existing
            /// portals are removed first, so calling this from any tube in the column gives the
            /// same final set.
            /// </summary>
            public void AddTubeElevatorPortals()
            {
                if (!Sims3.SimIFace.Objects.IsValid(Owner.ObjectId)) return;

                List<ITubeElevatorObject> elevatorColumn = GetElevatorColumnObjects(Owner as ITubeElevatorObject, false);
                if (elevatorColumn == null)
                {
                    return;
                }

                // Remove all the old paths.
                foreach (ITubeElevatorObject tube in elevatorColumn)
                {
                    Route.RemovePortals(tube.ObjectId);
                }

                // Add portals for each possible ending level.
                CASAGSAvailabilityFlags llFlags = CASAGSAvailabilityFlags.All;
                foreach (ITubeElevatorObject sourceElevatorObj in elevatorColumn)
                {
                    TubeElevator sourceElevator = sourceElevatorObj as TubeElevator;
                    if (sourceElevator == null)
                        continue;
                    // Portals from a tube leave from its bottom slot; only the top tube of the
                    // column also gets portals at its top slot.
                    Vector3 sourceBottom = sourceElevator.GetPositionOfSlot(GenericBottomSlot);

                    // do we need a topTargetElevator bit?
                    bool isTopLevelAndHasParentOnlyOneFloorBelow = VerifyElevatorIsTopLevel(sourceElevator);
                    // Vector3.Zero is only a filler; sourceTop is read only inside the branch
                    // guarded by the same flag.
                    Vector3 sourceTop = isTopLevelAndHasParentOnlyOneFloorBelow ?
                        sourceElevator.GetPositionOfSlot(GenericTopSlot) : Vector3.Zero;

                    foreach (ITubeElevatorObject targetElevatorObj in elevatorColumn)
                    {
                        TubeElevator targetElevator = targetElevatorObj as TubeElevator;
                        if (targetElevator == null)
                            continue;

                        Vector3 targetBottom = targetElevator.GetPositionOfSlot(GenericBottomSlot);

                        // if the tubes are not the same one... add portals
                        if (sourceElevatorObj != targetElevatorObj)
                        {
                            // One-way bottom-to-bottom portal, owned by the source tube. Since
                            // both loops cover every ordered pair, each pair gets a portal in each
                            // direction.
                            Route.AddPortal(sourceElevatorObj.ObjectId, sourceBottom,
                                targetBottom,
                                TUBE_ELEVATOR_COST, PortalType.PortalType_PortalPathAStar, RoutePortalFlags.OneWayPortal, llFlags);
                        }

                        // For the top tube, the inner loop also visits the top tube itself. That
                        // case links its top slot to its own bottom, which lets sims reach the
                        // floor above the highest tube.
                        if (isTopLevelAndHasParentOnlyOneFloorBelow)
                        {
                            Route.AddPortal(sourceElevatorObj.ObjectId, sourceTop,
                                targetBottom,
                                TUBE_ELEVATOR_COST, PortalType.PortalType_PortalPathAStar, RoutePortalFlags.OneWayPortal, llFlags);

                            // The return portal is registered under the target's object id, so it
                            // is removed when the target tube's portals are cleared.
                            Route.AddPortal(targetElevatorObj.ObjectId, targetBottom,
                                sourceTop,
                                TUBE_ELEVATOR_COST, PortalType.PortalType_PortalPathAStar, RoutePortalFlags.OneWayPortal, llFlags);
                        }

                    }
                }
            }
            #endregion
        }
        #endregion

        #region Tunables
        /// <summary>
        /// Passed as the capacity of each tube's SimQueue when the queue is constructed.
        /// </summary>
        [Tunable, TunableComment("kMaximumNumberOfSimsInLine: Maximum number of sims that should wait around before using this object.")]
        static int kMaximumNumberOfSimsInLine = 3;
        /// <summary>
        /// Passed to WaitForTurn once per tube in the shaft, so a sim may wait this long at each
        /// tube in turn.
        /// </summary>
        [Tunable, TunableComment("kTimeToWaitInLine: Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
        static float kTimeToWaitInLine = 15f;
        /// <summary>
        /// Path cost given to every portal that AddTubeElevatorPortals adds.
        /// </summary>
        private static float TUBE_ELEVATOR_COST = 10f;
        #endregion

        #region Public Slots
        /// <summary>
        /// GotoFloor also uses ContainmentSlot_3 as the final climbing position and
        /// ContainmentSlot_2 as the final descending position.
        /// </summary>
        public static Slot GenericTopSlot { get { return Slot.ContainmentSlot_1; } }
        public static Slot GenericBottomSlot { get { return Slot.ContainmentSlot_0; } }
        #endregion

        #region Public Properties
        /// <summary>
        /// Null when no component of that exact type is attached.
        /// </summary>
        public TubeElevator.TubeElevatorPortalComponent TubePortal
        {
            get { return PortalComponent as TubeElevator.TubeElevatorPortalComponent; }
        }

        /// <summary>
        /// Called on the default post world load.
        /// </summary>
        public static void PostWorldInit()
        {
            // Only for a new game; it rebuilds geometry and portals for every tube on every lot.
            if (GameStates.IsNewGame)
            {
                foreach (Lot lot in LotManager.AllLots)
                {
                    UpdateTubeElevatorsOnLot(lot);
                }
            }
        }
        #endregion

        #region IPortalConnectionObject Members
        /// <summary>
        /// Zero until OnStartup reads the slot positions.
        /// </summary>
        float mHeight = 0.0f;
        public float PortalHeight { get { return mHeight; } }
        #endregion

        #region Private Variables
        /// <summary>
        /// Each tube has its own queue; GotoFloor waits in the queue of every tube in the shaft.
        /// </summary>
        private SimQueue mQueue = new SimQueue(SimQueue.WaitLocation.StayAtCurrentLocation, kMaximumNumberOfSimsInLine);
        #endregion

        public TubeElevator() { }

        private static string LocalizeString(string name, params object[] parameters)
        {
            // Example: the name "Basement1" becomes the key
            // "Gameplay/Objects/TubeElevator:Basement1".
            return Localization.LocalizeString(kLocalizationKey + ":" + name, parameters);
        }

        public override SimQueue SimLine
        {
            get
            {
                return mQueue;
            }
        }

        public override void OnStartup()
        {
            base.OnStartup();

            // One floor's height, measured from bottom slot to top slot. OnPortalStart divides
            // vertical distances by it to count floors.
            mHeight = GetPositionOfSlot(GenericTopSlot).y - GetPositionOfSlot(GenericBottomSlot).y;

            // The component is added only after mHeight is set, and the default GotoFloor
            // definition is registered with the object.
            this.AddComponent<TubeElevatorPortalComponent>();

            AddInteraction(GotoFloor.Singleton);
        }

        protected override void DoReset(ResetInformation resetInformation)
        {
            // Portals are rebuilt or removed before the base reset runs.
            ValidatePortals();
            base.DoReset(resetInformation);
        }

        // Called each time a tube is moved.
        public override void LotChanged(Lot previousLot, int previousLevel, int previousRoomId)
        {
            base.LotChanged(previousLot, previousLevel, previousRoomId);
        }

        // Called each time a placed.
        public override void OnHandToolPlacement()
        {
            // Both pathing footprints are switched off first; FixupGeometryStateonShaft then turns
            // the right ones back on for each tube's position in its column.
            DisableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggle"));
            DisableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggleLV2"));
            // Geometry is fixed before portals are wired, because UpdateTubeElevatorsOnLot uses
            // the top-of-column test that the new stacking also decides.
            FixupGeometryStateonShaft(this);
            UpdateTubeElevatorsOnLot(LotCurrent);
            base.OnHandToolPlacement();
        }

        // Called each time an object is delete.
        public override void OnHandToolDeleted()
        {
            // Reruns geometry and portal wiring for the lot so the remaining tubes adjust.
            FixupGeometryStateonShaft(this);
            UpdateTubeElevatorsOnLot(LotCurrent);
            base.OnHandToolDeleted();
        }

        // Called each time an object is picked up or put down.
        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            base.OnHandToolPickup(pickupType);
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool returnValue = base.ImportContent(resKeyTable, objIdTable, reader);
            // Portals are rebuilt after the base import has restored the object's state.
            TubePortal.AddTubeElevatorPortals();

            return returnValue;
        }

        #region Slot Funcs
        public static Slot GetMatchingSlot(Slot slot)
        {
            // Swaps top and bottom; any other slot is returned unchanged.
            if (slot == GenericTopSlot)
            {
                return GenericBottomSlot;
            }
            else if (slot == GenericBottomSlot)
            {
                return GenericTopSlot;
            }

            return slot;
        }

        /// <summary>
        /// Determines whether or not a given position is closer to the bottom of this tube.
        /// </summary>
        /// <param name="position">The position to check.</param>
        /// <returns>True if <param name="position"/> is closer to the bottom of this tube.</returns>
        public bool IsPositionAtBottomOfTube(Vector3 position)
        {
            Vector3 botPos = GetPositionOfSlot(GenericBottomSlot);
            Vector3 topPos = GetPositionOfSlot(GenericTopSlot);

            // Compares squared distances, which gives the same ordering without a square root. A
            // tie counts as bottom.
            float distFromBottom = (position - botPos).LengthSqr();
            float distFromTop = (position - topPos).LengthSqr();

            return (distFromBottom <= distFromTop);
        }

        public static bool IsBottomSlot(Slot slot)
        {
            return (slot == GenericBottomSlot);
        }

        public bool IsSlotValid(Sim sim, Slot slot)
        {
            LotLocation inLoc = LotLocation.Invalid;
            World.GetLotLocationAtFloor(GetPositionOfSlot(slot), ref inLoc);
            // A slot is usable only if there is solid floor at its lot location and the routing
            // slot is not blocked for this sim.
            bool hasFloor = World.HasSolidFloor(LotCurrent.LotId, inLoc);
            bool isSlotObstructed = IsRoutingSlotObstructed(sim, slot);
            return hasFloor && !isSlotObstructed;
        }

        public Slot[] GetAllUnobstructedSlotLanes(Sim sim, Slot[] startingSlots)
        {
            List<Slot> returnSlots = new List<Slot>();
            foreach (Slot rootSlot in startingSlots)
            {
                Slot matchingSlot = TubeElevator.GetMatchingSlot(rootSlot);
                // A starting slot is kept only when it and its opposite end are both usable; the
                // input order is preserved.
                bool validSlots = IsSlotValid(sim, rootSlot) && IsSlotValid(sim, matchingSlot);
                if (validSlots) returnSlots.Add(rootSlot);

            }
            return returnSlots.ToArray();
        }
        #endregion

        #region Interaction Funcs
        private void ValidatePortals()
        {
            // When that product is installed, the whole column is rewired; otherwise only this
            // tube's portals are removed.
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                // wire and re-wire every one of these puppies on an update
                TubePortal.AddTubeElevatorPortals();
            }
            else
            {
                Route.RemovePortals(ObjectId);
            }
        }
        #endregion

        #region Portal Funcs
        public int GetAdjoiningRoom(int roomId)
        {
            // Given the bottom slot's room, returns the top slot's room; any other room id,
            // including an unknown one, maps to the bottom's room.
            int bottomRoomId = GetRoomIdOfSlot(GenericBottomSlot);
            if (roomId == bottomRoomId)
            {
                return GetRoomIdOfSlot(GenericTopSlot);
            }

            return bottomRoomId;
        }

        public int[] GetRoomConnections()
        {
            return new int[]{
                GetRoomIdOfSlot(GenericBottomSlot),
                GetRoomIdOfSlot(GenericTopSlot)
            };
        }

        public Vector3[] GetPortalOpenings()
        {
            return new Vector3[]{
                GetSlotPosition(GenericBottomSlot),
                GetSlotPosition(GenericTopSlot)
            };
        }

        public PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
        {
            // Toddlers and younger get a door restriction. Everyone else passes, whatever the
            // source and destination rooms.
            if (actor.SimDescription.ToddlerOrBelow)
            {
                return PortalRestriction.DoorRestriction;
            }
            return PortalRestriction.None;
        }

        private static bool IsSimAboveOrBelowLastElevator(TubeElevator elevator, Sim sim)
        {
            // True when the elevator exists and the sim is on a different level from it.
            return (elevator != null && sim.Level > elevator.Level) || (elevator != null && sim.Level < elevator.Level);
        }
        #endregion

        #region Interaction Definition
        /// <summary>
        /// Moves a sim through a column of tubes. Its Definition holds the level-sorted shaft, the
        /// index of the tube in use, and the floor to reach.
        /// </summary>
        private sealed class GotoFloor : Interaction<Sim, TubeElevator>, IJetpackInteraction
        {
            #region Constants
            [Tunable, TunableComment("kFutureSkillFailChance: Range: 0 - 100 Percent chance that a sim with the given Future skill level will fail.")]
            static float[] kFutureSkillFailChance = new float[] { 60, 60, 60, 50, 40, 30, 20, 10, 0 };
            /// <summary>
            /// Distance a ghost sim is routed forward after exiting.
            /// </summary>
            static float kGhostNudge = 0.5f;
            #endregion

            #region Interaction Definition
            /// <summary>
            /// Registered on each tube in OnStartup; AddInteractions expands it into one entry per
            /// reachable floor.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, TubeElevator, TubeElevator.GotoFloor>
            {
                string mLevelStr;
                /// <summary>
                /// Both -1 values mean no usable path. Run returns false when ShaftIndex is still
                /// -1 because a constructor bailed out.
                /// </summary>
                int mEndLevel = -1;
                int mCurShaftIndex = -1;
                bool mIsPortalInteraction;
                /// <summary>
                /// Sorted bottom to top by level. The same list object is handed to every
                /// definition built in one AddInteractions call.
                /// </summary>
                public List<TubeElevator> ElevatorShaft = new List<TubeElevator>();

                /// <summary>
                /// Run and ShiftSimDown update and read this index while the sim moves floor by
                /// floor.
                /// </summary>
                public int ShaftIndex { get { return mCurShaftIndex; } set { mCurShaftIndex = value; } }
                public int EndLevel { get { return mEndLevel; } set { mEndLevel = value; } }
                public bool IsPortalInteraction { get { return mIsPortalInteraction; } }

                /// <summary>
                /// Used only for the singleton; the menu entries come from the other constructors.
                /// </summary>
                public Definition() { }

                private Definition(string level)
                {
                    mLevelStr = level;
                }

                /// <summary>
                /// Private constructor to be used by GetInteractions().
                /// </summary>
                /// <param name="levelstr">String literal representing the floor level.</param>
                /// <param name="elevatorShaft">All of the tubes within the same elevator shaft as this object.</param>
                /// <param name="basefloorIndex">Index for the current level on the elevator shaft.</param>
                /// <param name="endingLevel">The last floor for this specific interaction definition.</param>
                private Definition(Sim actor, string levelstr, List<TubeElevator> elevatorShaft, int basefloorIndex,
                    int endingLevel)
                {
                    // When going down from the floor the base tube sits on, the index steps one
                    // tube lower. Run then routes to that lower tube's top slot, which is on the
                    // sim's floor. Example: levels [0,1,2], sim on 2 at index 2, ending 0 gives
                    // index 1.
                    if (actor.Level > endingLevel && actor.Level == elevatorShaft[basefloorIndex].Level)
                    {
                        basefloorIndex--;
                        // A negative index returns before any field is set, leaving ShaftIndex at
                        // -1 so Run refuses.
                        if (basefloorIndex < 0)
                        {
                            //Invalid situation, return.
                            return;
                        }
                    }

                    mLevelStr = levelstr;
                    ElevatorShaft = elevatorShaft;
                    mCurShaftIndex = basefloorIndex;
                    mEndLevel = endingLevel;
                    mIsPortalInteraction = false;
                }

                /// <summary>
                /// Built by OnPortalStart. It scans the target's column for the tube on
                /// endingLevel, or for the top tube when endingLevel is one above it, to name the
                /// entry.
                /// </summary>
                public Definition(Sim actor, TubeElevator target, int endingLevel)
                {
                    List<TubeElevator> elevatorShaft = new List<TubeElevator>();
                    elevatorShaft.Clear();
                    List<ITubeElevatorObject> elevatorColumn = GetElevatorColumnObjects((ITubeElevatorObject)target, false);
                    bool pathAdded = false;
                    foreach (ITubeElevatorObject elevatorTubeObj in elevatorColumn)
                    {
                        TubeElevator tube = elevatorTubeObj as TubeElevator;
                        if (tube == null)
                            continue;

                        elevatorShaft.Add(tube);
                        //get the number of floors in this elevator

                        if (tube.Level == endingLevel)
                        {
                            mLevelStr = GetFloorName(tube.Level, target);
                            pathAdded = true;
                        }
                        else if (VerifyElevatorIsTopLevel(tube) && tube.Level + 1 == endingLevel)
                        {
                            mLevelStr = GetFloorName(tube.Level + 1, target);
                            pathAdded = true;
                        }
                    }

                    // Bail out if the path isn't added for some reason.
                    if (!pathAdded) { return; }

                    // Sort the given elevator shaft.
                    elevatorShaft.Sort(new Comparison<TubeElevator>(ElevatorSorter));
                    // Index of the entered tube within the sorted shaft.
                    mCurShaftIndex = elevatorShaft.FindIndex((TubeElevator tube) => { return (tube == target); });

                    // Same downward step as the menu constructor, for a sim heading down from the
                    // entered tube's level.
                    if (actor.Level > endingLevel && actor.Level == elevatorShaft[mCurShaftIndex].Level)
                    {
                        mCurShaftIndex--;
                        if (mCurShaftIndex < 0)
                        {
                            return;
                        }
                    }
                    mEndLevel = endingLevel;
                    ElevatorShaft = elevatorShaft;
                    mIsPortalInteraction = true;
                }


                /// <summary>
                /// Places every floor entry under a submenu built from the GoToSpecificFloor string
                /// and an ellipsis.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { TubeElevator.LocalizeString("GoToSpecificFloor") + Localization.Ellipsis };
                }

                protected override string GetInteractionName(Sim actor, TubeElevator target, InteractionObjectPair iop)
                {
                    // The floor name set by the constructor, which GotoFloor.GetInteractionName
                    // wraps in a fuller phrase.
                    return mLevelStr;
                }

                /// <summary>
                /// The type check gives the same answer on every pass. The loop returns false at
                /// the first queued interaction whose definition is not this one while that check
                /// holds. An empty or missing queue always passes.
                /// </summary>
                protected override bool Test(Sim a, TubeElevator target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a != null && a.InteractionQueue != null && a.InteractionQueue.Count > 0)
                    {
                        foreach (InteractionInstance test in a.InteractionQueue.InteractionList)
                        {
                            // This catches cases where we're already in the Goto Floor interaction.
                            bool interactionSameType = a.InteractionQueue.HasInteractionOfType(GetType());
                            bool interactionSameLevel = test.InteractionDefinition == this;
                            if (interactionSameType && !interactionSameLevel)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }


                protected override void AddInteractions(InteractionObjectPair iop, Sim actor,
                    TubeElevator target, List<InteractionObjectPair> results)
                {
                    // Offered only from a tube on the actor's floor, or from the column's top tube
                    // when the actor stands one floor above it.
                    if (target.Level == actor.Level || (VerifyElevatorIsTopLevel(target)
                        && target.Level == actor.Level - 1))
                    {
                        List<TubeElevator> elevatorShaft = new List<TubeElevator>();
                        elevatorShaft.Clear();

                        // first get the complete shaft info of this object
                        List<ITubeElevatorObject> elevatorColumn = GetElevatorColumnObjects(
                            (ITubeElevatorObject)target, false);
                        foreach (ITubeElevatorObject elevatorTubeObj in elevatorColumn)
                        {
                            TubeElevator tube = elevatorTubeObj as TubeElevator;
                            if (tube == null)
                                continue;

                            elevatorShaft.Add(tube);
                        }

                        // doesn't matter which floor is our specific floor, sort from bottom floor to the top
                        // so we are guaranteed a level higher is going to be in a higher index
                        elevatorShaft.Sort(new Comparison<TubeElevator>(ElevatorSorter));
                        // baseFloorIndex is the clicked tube's place in the sorted shaft and is
                        // shared by every entry built below.
                        int baseFloorIndex = elevatorShaft.FindIndex((TubeElevator tube) => { return (tube == target); });

                        foreach (ITubeElevatorObject tubeObj in elevatorShaft)
                        {
                            string levelStr = string.Empty;
                            TubeElevator tube = tubeObj as TubeElevator;
                            if (tube != null)
                            {
                                levelStr = GetFloorName(tube.Level, target);
                            }

                            // One entry per tube level other than the actor's own floor.
                            if (tube.Level != actor.Level)
                            {
                                results.Add(new InteractionObjectPair(
                                    new TubeElevator.GotoFloor.Definition(actor, levelStr, elevatorShaft, baseFloorIndex, tube.Level), target));
                            }

                            // On top level, we have a special case... where we need to create an add extra level 3rd (aka + 1)
                            if (tubeObj == elevatorShaft[elevatorShaft.Count - 1]
                                && tube.Level + 1 != actor.Level)
                            {
                                results.Add(new InteractionObjectPair(
                                    new TubeElevator.GotoFloor.Definition(actor, GetFloorName(tube.Level + 1, target), elevatorShaft,
                                    baseFloorIndex, tube.Level + 1), target));
                            }
                        }
                    }
                }

                private string GetFloorName(int level, TubeElevator target)
                {
                    string floorName = null;

                    // extra tube check stuff
                    // need to check if its basement level or not
                    LotLocation location = LotLocation.Invalid;
                    ulong lotLocation = World.GetLotLocation(target.Position, ref location);
                    // deckLevel is 1 when a deck foundation sits at the target's lot location,
                    // otherwise 0.
                    int deckLevel = World.IsDeckFoundationAtLotLoc(lotLocation, (float)location.mX, (float)location.mZ, 0) ? 1 : 0;

                    // Levels below deckLevel use basement names. Example: with no deck, level -1
                    // gives "Basement1" and level 2 gives "FloorAboveGround2"; with a deck, level
                    // 0 gives "Basement0".
                    if (level < deckLevel)
                    {
                        floorName = LocalizeString("Basement" + Math.Abs(level));
                    }
                    else
                    {
                        floorName = LocalizeString("FloorAboveGround" + level);
                    }
                    return floorName;
                }
            }
            #endregion

            #region Goto Floor Interaction
            public override string GetInteractionName()
            {
                // Inserts the definition's floor name into the GoToSpecificFloorName string.
                return TubeElevator.LocalizeString("GoToSpecificFloorName", base.GetInteractionName());
            }

            protected override bool Run()
            {
                Definition def = InteractionDefinition as Definition;

                if (def.ShaftIndex == -1)
                    return false;

                //Need to wait until all of the users have vacated each tube before using the next one.
                //Specifically for level 2 tubes, we may still be using level 1 tube.
                foreach (TubeElevator t in def.ElevatorShaft)
                {
                    // Waits in turn on every tube's queue, bottom to top. Timing out or being
                    // refused at any tube aborts before anything is locked or moved.
                    if (!t.SimLine.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims,
                        ExitReason.Default, kTimeToWaitInLine))
                        return false;
                }
                
                //Add both scene actors to the target object's use list.
                foreach (TubeElevator t in def.ElevatorShaft)
                    t.AddToUseList(Actor);

                // The direction is fixed once here from the actor's level and EndLevel.
                bool movingUp = (Actor.Level < def.EndLevel);
                // Target starts as the tube at ShaftIndex and is reassigned as the sim moves along
                // the shaft.
                Target = def.ElevatorShaft[def.ShaftIndex];
                
                //"Peel out" of the top tube so the Sim doesn't clip on the way down.
                if ((!movingUp) && (def.ShaftIndex + 1 < def.ElevatorShaft.Count))
                {
                    // If the route below fails, this footprint stays off until Cleanup, which
                    // re-enables the pathing footprint on every tube.
                    def.ElevatorShaft[def.ShaftIndex + 1].DisableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggle"));
                }

                //We only need to route to our first slot if this is not a Portal-based interaction.
                if (!def.IsPortalInteraction)
                {
                    // Climbers start from the bottom slot and descenders from the top slot.
                    if (!Actor.RouteToSlot(Target, ((movingUp) ? GenericBottomSlot : GenericTopSlot))) 
                        return false;
                }

                //Restore the footprint that sims use for tube travel once we settle into the next elevator.
                if ((!movingUp) && (def.ShaftIndex + 1 < def.ElevatorShaft.Count))
                {
                    def.ElevatorShaft[def.ShaftIndex + 1].EnableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggle"));
                }

                StandardEntry(false);
                BeginCommodityUpdates();
                // ForceAnimation is switched back off in Cleanup.
                Animation.ForceAnimation(Actor.ObjectId, true);

                EnterStateMachine("TubeElevator", "Enter", "x", "TubeElevator");
                SetActor("TubeElevator", Target);

                AnimateSim("StartClimb");

                // Adds the skill element before reading its level so the lookup has a skill to
                // read.
                Actor.SkillManager.AddElement(SkillNames.Future);
                // Clamps to a valid table index: at least 1 and at most Length - 1, which is 8.
                int skillLevel = Math.Max(1, Actor.SkillManager.GetSkillLevel(SkillNames.Future));
                skillLevel = Math.Min(skillLevel, kFutureSkillFailChance.Length - 1);
                float failChance = kFutureSkillFailChance[skillLevel];
                // Children and younger, sims carrying a child, and pregnant sims never get the
                // fail animation.
                if (Actor.SimDescription.ChildOrBelow || Actor.Posture is CarryingChildPosture || Actor.SimDescription.IsPregnant)
                {
                    SetParameter("isFail", false);
                }
                else
                {
                    SetParameter("isFail", RandomUtil.RandomChance(failChance));
                }

                bool didStop = false;
                // One-shot handlers: they fire once, so they are added again after each floor
                // transition further down.
                AddOneShotScriptEventHandler(101u, ShiftSimUp);
                AddOneShotScriptEventHandler(102u, ShiftSimDown);
                int endFloor = def.EndLevel;
                
                //Skip over the animation in the end level if that's actually the level we started at.
                bool reachedEndFloor = false;
                // Climbing stops one floor short because FinishClimb covers the last floor.
                // Example: level 0 to EndLevel 2 gives endFloor 1.
                if (movingUp)
                {
                    --endFloor;
                }
                else
                {
                    // Descending stops one floor above the target. Example: from 3 to 1, endFloor
                    // is 2. If the sim already starts on endFloor, such as 2 to 1, reachedEndFloor
                    // is set so the index isn't stepped down twice.
                    ++endFloor;
                    reachedEndFloor = (Actor.Level == endFloor);
                }

                // Each pass either finishes, adding Finished to end the loop, or moves one tube
                // along; any other exit reason also ends the loop.
                while (!Actor.HasExitReason())
                {
                    AnimateSim((movingUp) ? "ClimbAFloor" : "DesAFloor");
                    if (Actor.Level == endFloor)
                    {
                        AnimateSim((movingUp) ? "FinishClimb" : "FinishDes");
                        //Make sure we end up in the right spot on the last slot (not sure if this is necessary anymore).
                        if (movingUp)
                        {
                            Actor.SetForward(Target.GetForwardOfSlot(Slot.ContainmentSlot_3));
                            Actor.SetPosition(Target, Slot.ContainmentSlot_3);
                        }
                        else
                        {
                            // Actor.Level equals endFloor here, so this test passes exactly when
                            // the descent did not start on endFloor. The index then drops one more
                            // tube, never below 0, so the final position uses the lower tube.
                            if ((Actor.Level > (endFloor - 1)) && (!reachedEndFloor))
                            {
                                if (def.ShaftIndex > 0)
                                {
                                    --def.ShaftIndex;
                                }
                                Target = def.ElevatorShaft[def.ShaftIndex];
                                SetActor("TubeElevator", Target);
                            }

                            Actor.SetForward(Target.GetForwardOfSlot(Slot.ContainmentSlot_2));
                            Actor.SetPosition(Target, Slot.ContainmentSlot_2);
                        }
                        // Adding Finished ends the loop; didStop records that the sim reached its
                        // floor normally.
                        Actor.AddExitReason(ExitReason.Finished);
                        didStop = true; 
                        continue;
                    }

                    AnimateSim((movingUp) ? "TransToNextFloor" : "TransDownToNextFloor");
                    //We've made it to the next level in the tube.
                    if (movingUp)
                        ++def.ShaftIndex;
                    else if (Actor.Level > endFloor - 1)
                        --def.ShaftIndex;

                    Target = def.ElevatorShaft[def.ShaftIndex];
                    SetActor("TubeElevator", def.ElevatorShaft[def.ShaftIndex]);

                    //Sims Eyeballs can't be turned off, so fix them up here
                    AddOneShotScriptEventHandler(101u, ShiftSimUp);
                    AddOneShotScriptEventHandler(102u, ShiftSimDown);
                }

                //Hide model from animation and reset the commodity updates and end the interaction.
                Actor.StartDefaultPose();
                // didStop tells the commodity update whether the interaction finished
                // successfully.
                EndCommodityUpdates(didStop);

                //If the case where the elevator did end up on the desired floor and did not do the "DesFinish" or "ClimbFinish", do it now, otherwise it would be skipped
                //if someone preemts this interaction or something. 
                if (!didStop)
                {
                    AnimateSim((movingUp) ? "ClimbAFloor" : "DesAFloor");
                    AnimateSim((movingUp) ? "FinishClimb" : "FinishDes");
                    //Make sure we end up in the right spot on the last slot.
                    if (movingUp)
                    {
                        Actor.SetForward(Target.GetForwardOfSlot(Slot.ContainmentSlot_3));
                        Actor.SetPosition(Target, Slot.ContainmentSlot_3);
                    }
                    else
                    {
                        Actor.SetForward(Target.GetForwardOfSlot(Slot.ContainmentSlot_2));
                        Actor.SetPosition(Target, Slot.ContainmentSlot_2);
                    }
                }

                AnimateSim("Exit");
                //Make sure we exit sims from the right side, we remove the finish
                //exit reason if it is a forced route (e.g. engine call)
                if(def.IsPortalInteraction)
                {
                    // Finished was added in the loop, so for portal use it is taken away again
                    // here.
                    Actor.RemoveExitReason(ExitReason.Finished);
                }
                // Loosely based off our base version, the stock "exit" needs to be re created because it holds the animations from the
                // tube elevators neck to create a very wony green flying ghost.
                else if (Actor.IsGhostOrHasGhostBuff)
                {
                    // Finished is taken off for the nudge route and put back afterwards, so the
                    // exit state StandardExit sees does not change.
                    bool wasFinished = false;
                    if (Actor.HasExitReason(ExitReason.Finished))
                    {
                        Actor.RemoveExitReason(ExitReason.Finished);
                        wasFinished = true;
                    }
                    Actor.RouteToPoint(Actor.Position + (Actor.ForwardVector * kGhostNudge));
                    if (wasFinished)
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }

                StandardExit(false);
                // True only when the loop reached the end floor itself.
                return didStop;
            }

            /// <summary>
            /// Runs even after an early false return from Run. It restores the pathing footprint on
            /// every tube, releases any use list the actor holds, and turns the top tube's
            /// second-level footprint back on.
            /// </summary>
            public override void Cleanup()
            {
                Definition def = InteractionDefinition as Definition;
                
                if (def.ElevatorShaft.Count > 0)
                {
                    foreach (TubeElevator t in def.ElevatorShaft)
                    {
                        //Restore tube-specific footprint nonsense.
                        t.EnableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggle"));

                        if (t.IsActorUsingMe(Actor))
                            t.RemoveFromUseList(Actor);
                    }
                    def.ElevatorShaft[def.ElevatorShaft.Count - 1].EnableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggleLV2"));
                }

                Animation.ForceAnimation(Actor.ObjectId, false);
                base.Cleanup();
            }
            #endregion

            #region Sacs Events
            /// <summary>
            /// Runs on animation event 101 and snaps the sim to slot 3 of the current Target.
            /// </summary>
            void ShiftSimUp(StateMachineClient smc, IEvent evt)
            {
                Actor.SetForward(Target.GetForwardOfSlot(Slot.ContainmentSlot_3));
                Actor.SetPosition(Target, Slot.ContainmentSlot_3);
            }

            void ShiftSimDown(StateMachineClient smc, IEvent evt)
            {
                // Runs on event 102 and reads the tube from the shaft index, which the loop keeps
                // in step with Target.
                Definition def = InteractionDefinition as Definition;
                TubeElevator tube = def.ElevatorShaft[def.ShaftIndex];

                Actor.SetForward(tube.GetForwardOfSlot(Slot.ContainmentSlot_2));
                Actor.SetPosition(tube, Slot.ContainmentSlot_2);
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Returns an empty list, never null, when obj or its lot is missing. Otherwise it returns
        /// every tube object on the lot that connects to obj; obj itself is included unless
        /// excluded, because an object always connects to itself.
        /// </summary>
        public static List<ITubeElevatorObject> GetElevatorColumnObjects(ITubeElevatorObject obj, bool bExcludeGivenElevatorObject)
        {
            List<ITubeElevatorObject> returnObjColumn = new List<ITubeElevatorObject>();
            if (obj == null || obj.LotCurrent == null)
                return returnObjColumn;

            List<ITubeElevatorObject> allTubeElevatorObjects =
                new List<ITubeElevatorObject>(obj.LotCurrent.GetObjects<ITubeElevatorObject>());

            foreach (ITubeElevatorObject testObject in allTubeElevatorObjects)
            {
                if (bExcludeGivenElevatorObject && testObject == obj)
                    continue;

                if (VerifyElevatorConnection(obj, testObject, allTubeElevatorObjects))
                {
                    returnObjColumn.Add(testObject);
                }

            }
            return returnObjColumn;
        }

        /// <summary>
        /// Collects every tube object on obj's lot whatever its position or level, so it mixes
        /// separate columns. It reads obj.LotCurrent without a null check.
        /// </summary>
        public static List<ITubeElevatorObject> GetDisJointElevatorColumnObjects(ITubeElevatorObject obj, bool bExcludeGivenElevatorObject)
        {
            List<ITubeElevatorObject> allTubeElevatorObjects =
                new List<ITubeElevatorObject>(obj.LotCurrent.GetObjects<ITubeElevatorObject>());

            List<ITubeElevatorObject> returnObjColumn = new List<ITubeElevatorObject>();
            foreach (ITubeElevatorObject testObject in allTubeElevatorObjects)
            {
                if (bExcludeGivenElevatorObject && testObject == obj)
                    continue;

                returnObjColumn.Add(testObject);
            }
            return returnObjColumn;
        }

        public static Vector2 ElevatorCenter(Vector2 pos, Vector3 fwd)
        {
            // rightXZ is forward turned a quarter turn, (fwd.z, -fwd.x).
            Vector2 fwdXZ = new Vector2(fwd.x, fwd.z);
            Vector2 rightXZ = new Vector2(fwdXZ.y, -fwdXZ.x);
            // Moves half a unit back along forward and half a unit to the right. Example: pos (10,
            // 20) with forward (0, 0, 1) gives (10.5, 19.5). Columns are matched on this point,
            // not on raw position.
            return new Vector2(pos.x -0.5f*fwdXZ.x +0.5f*rightXZ.x, pos.y - 0.5f * fwdXZ.y + 0.5f * rightXZ.y);
        }

        public static bool ApproxEqual(Vector2 a, Vector2 b)
        {
            float dx = a.x - b.x;
            float dy = a.y - b.y;
            // Squared distance under 0.1, which is about 0.32 units apart.
            return (dx * dx + dy * dy) < 0.1f;
        }

        /// <summary>
        /// True when no tube in the same column sits on a higher level. A tube standing alone is
        /// always the top.
        /// </summary>
        public static bool VerifyElevatorIsTopLevel(TubeElevator tube)
        {
            List<ITubeElevatorObject> toCheck = GetElevatorColumnObjects(tube, false);
            foreach (ITubeElevatorObject obj in toCheck)
            {
                if (obj != tube
                && ApproxEqual(ElevatorCenter(tube.PositionXZ, tube.ForwardVector), ElevatorCenter(obj.PositionXZ, obj.ForwardVector))
                && tube.Level < obj.Level)
                {
                    // Bail out if one tube that is in this vertical column is not directly below (stacked)
                    return false;
                }
            }
            return true;
        }

        public static void FixupGeometryStateonShaft(TubeElevator tube)
        {
            // sort them and make sure the highest level has a different geo and pathing state.
            List<ITubeElevatorObject> entireList = GetDisJointElevatorColumnObjects(tube, false);
            List<TubeElevator> disjointTubeColumn = new List<TubeElevator>();

            // extra safety to pull out only tube elevators
            foreach (ITubeElevatorObject t in entireList)
            {
                TubeElevator tElevator = t as TubeElevator;
                if (tElevator != null)
                {
                    disjointTubeColumn.Add(tElevator);
                }
            }

            // Ordered by level ascending; tubes on the same level may come out in either order.
            disjointTubeColumn.Sort(new Comparison<TubeElevator>(ElevatorSorter));

            // bail out if we cant even do a check on the tubes
            if (disjointTubeColumn.Count <= 0) { return; }

            // get the top one first
            disjointTubeColumn[disjointTubeColumn.Count - 1].SetGeometryState("Top");
            disjointTubeColumn[disjointTubeColumn.Count - 1].EnableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggleLV2"));
            disjointTubeColumn[disjointTubeColumn.Count - 1].EnableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggle"));

            // do a loop across it
            for (int i = 0; i < disjointTubeColumn.Count - 1; i++)
            {
                // 1 should be bottomshaft, 0 = topshaft
                if (VerifyElevatorIsTopLevel(disjointTubeColumn[i]))
                {
                    disjointTubeColumn[i].SetGeometryState("Top");
                    disjointTubeColumn[i].DisableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggle"));
                    disjointTubeColumn[i].EnableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggleLV2"));
                }
                else
                {
                    disjointTubeColumn[i].SetGeometryState("Bottom");
                    disjointTubeColumn[i].EnableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggle"));
                    disjointTubeColumn[i].DisableFootprint(ResourceUtils.HashString32("tubeElevator_ftp_pathingToggleLV2"));
                }
            }
        }

        public static void UpdateTubeElevatorsOnLot(Lot lot)
        {
            // wire and re-wire every one of these puppies on an update
            foreach (TubeElevator tube in lot.GetObjects<TubeElevator>())
            {
                FixupGeometryStateonShaft(tube);

                tube.TubePortal.AddTubeElevatorPortals();
            }
        }

        public static bool VerifyElevatorConnection(ITubeElevatorObject x, ITubeElevatorObject y, List<ITubeElevatorObject> toCheck)
        {
            // Different centers never connect, whatever their levels.
            if (!ApproxEqual(ElevatorCenter(x.PositionXZ, x.ForwardVector), ElevatorCenter(y.PositionXZ, y.ForwardVector))) 
                return false;

            // Get all the levels in between x and y, handling the inclusive case where positive is last.
            // check y. the true algorithm should be level exact match of y or if both coincide with
            // potential match that touches ground.
            List<int> levels = new List<int>();
            // Both endpoints count as present levels. A deck foundation at x's location also adds
            // level 0, which the column may span without its own tube there.
            levels.Add(x.Level);
            levels.Add(y.Level);

            // because the ground level elevators that touch the ground don't have a level... we have to create this special level case
            // get the level
            LotLocation llocation = LotLocation.Invalid;
            ulong lotlocation = World.GetLotLocation(x.Position, ref llocation);

            // consume def foundation level as a valid level to create the elevator connection
            if (World.IsDeckFoundationAtLotLoc(lotlocation, (float)llocation.mX, (float)llocation.mZ, 0))
            {
                levels.Add(0);
            }

            // look for an " almost" match that has to be there, which is we are going to look for a level that has its positions
            // on the x and z that mimic our positions' x and z.
            foreach (ITubeElevatorObject t in toCheck)
            {
 
                // if the two elevators approx equal, and if they're almost at the same position, we can validate this
                if (ApproxEqual(ElevatorCenter(t.PositionXZ, t.ForwardVector), ElevatorCenter(x.PositionXZ, x.ForwardVector)))
                {
                    levels.Add(t.Level);
                }
            }

            // check to see if its a valid elevator range.
            int step = (x.Level > y.Level) ? -1 : 1;
            // Walks from x's level toward y's, excluding y's own level, and fails on the first
            // missing floor. Example: tubes on 0 and 2 with nothing on 1 fail. Equal levels skip
            // the loop and return true.
            for (int level = x.Level; level != y.Level; level += step)
            {
                if (!levels.Contains(level))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sorts ascending by level, with ties compared as equal.
        /// </summary>
        private static int ElevatorSorter(TubeElevator x, TubeElevator y)
        {
            if (x.Level < y.Level)
            {
                return -1;
            }
            else if (x.Level == y.Level)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }
}
