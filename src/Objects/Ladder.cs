/*
 * Lets Sims route between the two ends of a ladder along two lanes. Left uses slots 1 and 4, right
 * uses slots 2 and 5. On startup a LadderPortalComponent adds a routing portal each way for every
 * unobstructed lane, and the portals are rebuilt on leaving build/buy mode and after import. When
 * a route crosses the ladder, OnPortalStart runs a PortalClimb, which waits in the shared Line
 * queue, animates the climb and places the Sim at the far end of its lane. A climb started
 * directly by the player first picks a lane and routes the Sim to that lane's starting slot.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Metadata;
using Slot = Sims3.SimIFace.Slot;
using Route = Sims3.SimIFace.Route;

namespace Sims3.Gameplay.Objects
{
    public class Ladder : GameObject, IPortalConnectionObject, IHasPortalComponent, INotHauntable, IBuildBuyListener
    {
        #region Innerclass
        /// <summary>
        /// Describes the ladder's lanes to the routing system, adds its portals at startup and
        /// turns a portal traversal into a climb interaction. The use-list overrides both return
        /// false, so traversal neither adds the Sim to the use list nor removes it.
        /// </summary>
        public class LadderPortalComponent : PortalComponent
        {
            public LadderPortalComponent() : base() { }
            public LadderPortalComponent(GameObject o) : base(o) { } 

            public override PortalObjectType GetPortalObjectType()
            {
                return PortalObjectType.AnimateThroughPortalObject;
            }

            protected override PortalComponent.PortalAddInitTime ShouldAddPortalAtInit
            {
                get { return PortalComponent.PortalAddInitTime.OnStartup; }
            }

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
            /// Every lane gets the same flag, whatever its index.
            /// </summary>
            protected override LaneInfoFlags GetLaneFlagsForLaneIndex(uint laneIndex)
            {
                return LaneInfoFlags.PlanToSlotNotPosition;
            }

            /// <summary>
            /// Two lanes, one for each array in kLanes.
            /// </summary>
            public override uint GetNumLanes()
            {
                return (uint) Ladder.kLanes.Length;
            }

            public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
            {
                // laneIndex indexes kLanes directly, so any value other than 0 or 1 throws
                // IndexOutOfRangeException.
                return Ladder.kLanes[laneIndex];
            }

            /// <summary>
            /// Returns the start slots of both lanes at the end nearer preferredPos, with the
            /// preferred lane first. At the top the right lane always leads, giving slot 2 then
            /// slot 1. At the bottom the left lane leads only when the Sim's current route action
            /// is this ladder's portal and the next path ends nearer the top-left slot than the
            /// top-right one. For example, squared distances of 4 to the left and 9 to the right
            /// give slot 4 then slot 5.
            /// </summary>
            public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
            {
                List<Slot> list = new List<Slot>();
                Ladder ladder = Owner as Ladder;
                if (ladder == null)
                {
                    // preferredLaneSelected is left unchanged on this early return.
                    return list;
                }

                bool useLeft = false;
                bool preferredPosAtBottom = ladder.IsPositionAtBottom(preferredPos);
                if (preferredPosAtBottom)
                {
                    PortalAction portalAction = s.RoutingComponent.GetCurrentRouteAction() as PortalAction;
                    if (portalAction != null && portalAction.PortalObject == Owner)
                    {
                        Route route = portalAction.RouteToBeFollowed;

                        uint currPath = route.GetCurrentSegment();
                        uint nextPath = currPath + 1;

                        // On the last path of the route there is no next end point, so the right
                        // lane keeps priority.
                        if (nextPath < route.GetNumPaths())
                        {
                            Vector3 nextEndPoint = Vector3.Invalid;
                            route.GetPathEndPoint(nextPath, ref nextEndPoint);

                            Vector3 ladderLeft = Owner.GetPositionOfSlot(Ladder.kRoutingSlotTopLeft);
                            Vector3 ladderRight = Owner.GetPositionOfSlot(Ladder.kRoutingSlotTopRight);

                            float distLeft = (ladderLeft - nextEndPoint).LengthSqr();
                            float distRight = (ladderRight - nextEndPoint).LengthSqr();

                            useLeft = (distLeft < distRight);
                        }
                    }
                }

                int indexBottomOrTop = preferredPosAtBottom ? Ladder.kIndexBottom : Ladder.kIndexTop;
                if (useLeft)
                {
                    list.Add(Ladder.kLaneLeft[indexBottomOrTop]);
                    list.Add(Ladder.kLaneRight[indexBottomOrTop]);
                }
                else
                {
                    list.Add(Ladder.kLaneRight[indexBottomOrTop]);
                    list.Add(Ladder.kLaneLeft[indexBottomOrTop]);
                }
                preferredLaneSelected = false;
                return list;
            }

            /// <summary>
            /// A lane is clear only when both of its slots are unobstructed, so laneSlots needs at
            /// least two entries.
            /// </summary>
            public override bool IsLaneUnobstructed(Slot[] laneSlots, Sim sim, bool checkForSims, Route.RouteOption routeOptions)
            {
                return !Owner.IsRoutingSlotObstructed(sim, laneSlots[0], sim, false, routeOptions) && !Owner.IsRoutingSlotObstructed(sim, laneSlots[1], sim, false, routeOptions);
            }

            public override void OnStartup()
            {
                // The callback is assigned before base.OnStartup, so it is already in place while
                // the base component starts up.
                this.mAddPortalsCallback = new PortalComponent.AddPortalsCallback(this.AddPortals);
                base.OnStartup();
            }

            /// <summary>
            /// Adds a portal in each direction between the two slots of each unobstructed lane,
            /// both at kPortalCost. A lane blocked at either end gets no portal. Nothing is removed
            /// here, so OnExitBuildBuyMode clears the old portals before calling it.
            /// </summary>
            public void AddPortals()
            {
                // Returns without adding any portals when the owner's object id is no longer
                // valid.
                if (!Sims3.SimIFace.Objects.IsValid(this.Owner.ObjectId))
                {
                    return;
                }
                ObjectGuid objectId = this.Owner.ObjectId;
                Slot[][] array = Ladder.kLanes;
                Vector3 a;
                Vector3 b;
                foreach (Slot[] array2 in array)
                {
                    if (this.IsLaneUnobstructed(array2, null, false, (Route.RouteOption)0uL))
                    {
                        a = this.Owner.GetPositionOfSlot(array2[0]);
                        b = this.Owner.GetPositionOfSlot(array2[1]);
                        Route.AddPortal(objectId, a, b, Ladder.kPortalCost, (PortalType)45250, (RoutePortalFlags)1, (CASAGSAvailabilityFlags)2047uL);
                        Route.AddPortal(objectId, b, a, Ladder.kPortalCost, (PortalType)45250, (RoutePortalFlags)1, (CASAGSAvailabilityFlags)2047uL);
                    }
                }
            }

            /// <summary>
            /// Starts a climb for a Sim reaching this portal. It fails when no lane info is found
            /// or the owner is not a Ladder. Climbing up or down is chosen by which end the Sim is
            /// nearer. Priority, autonomy and cancellability are copied from the Sim's running
            /// interaction.
            /// </summary>
            public override bool OnPortalStart(Sim s)
            {
                PortalComponent.LaneInfo laneInfo;
                if (!this.GetLaneInfo(s, out laneInfo))
                {    
                    return false;
                }
                Ladder target = Owner as Ladder;
                if (target == null)
                {
                    return false;
                }

                InteractionInstance current = s.InteractionQueue.RunningInteraction;
                InteractionDefinition interactionDefinition = target.IsPositionAtBottom(s.Position) ? Ladder.PortalClimb.ClimbUpSingleton : Ladder.PortalClimb.ClimbDownSingleton;
                Ladder.PortalClimb portalClimb = interactionDefinition.CreateInstance(target, s, current.GetPriority(), current.Autonomous, current.CancellableByPlayer) as Ladder.PortalClimb;
                // The lane comes from the routing system and IsPortalAction is set, so Run skips
                // its own lane choice and routing.
                portalClimb.LaneIndex = laneInfo.mLaneIndex;
                portalClimb.IsPortalAction = true;
                return portalClimb.RunInteraction();
            }
        }
        #endregion

        private const Slot kGenericTopSlot = Slot.RoutingSlot_0;
        private const Slot kRoutingSlotTopLeft = Slot.RoutingSlot_1;
        private const Slot kRoutingSlotTopRight = Slot.RoutingSlot_2;
        private const Slot kGenericBottomSlot = Slot.RoutingSlot_3;
        private const Slot kRoutingSlotBottomLeft = Slot.RoutingSlot_4;
        private const Slot kRoutingSlotBottomRight = Slot.RoutingSlot_5;    
        /// <summary>
        /// Index into a lane array: element 0 is the slot at the top end (1 or 2) and element 1 the
        /// slot at the bottom end (4 or 5).
        /// </summary>
        private const int kIndexTop = 0;
        private const int kIndexBottom = 1;
        private const int kIndexLeft = 0;
        private const int kIndexRight = 1;

        /// <summary>
        /// Gives the queue that PortalClimb waits in.
        /// </summary>
        public override Sims3.Gameplay.ActorSystems.SimQueue SimLine
        {
            get
            {
                return this.Line;
            }
        }
        private static readonly string sLocalizationKey = "Sims3/Gameplay/Objects/Ladder:";
        public SimQueue Line = new SimQueue(SimQueue.WaitLocation.StayAtCurrentLocation, Ladder.kMaxNumSimsInLine);
        private static readonly Slot[] kLaneLeft = new Slot[]
    	{
    		Slot.RoutingSlot_1,
    		Slot.RoutingSlot_4
    	};
        private static readonly Slot[] kLaneRight = new Slot[]
    	{
    		Slot.RoutingSlot_2,
    		Slot.RoutingSlot_5
    	};
        /// <summary>
        /// Lane 0 is left and lane 1 is right, and PortalClimb.LaneIndex uses this order.
        /// </summary>
        private static readonly Slot[][] kLanes = new Slot[][]
    	{
    		Ladder.kLaneLeft,
    		Ladder.kLaneRight
    	};
        /// <summary>
        /// Applied to both directions of every portal added in AddPortals.
        /// </summary>
        [Tunable]
        [TunableComment("Float. Cost of using portal.")]
        private static float kPortalCost = 1f;
        [Tunable]
        [TunableComment("Int. How many Sims can wait to use ladder.")]
        private static int kMaxNumSimsInLine = 3;
        /// <summary>
        /// Timeout passed to Line.WaitForTurn; a climb that does not get its turn in time fails.
        /// </summary>
        [Tunable]
        [TunableComment("Float. Max Sims minutes a Sim will wait in line to use ladder.")]
        private static float kMaxWaitTime = 30f;
        /// <summary>
        /// Read by DiscourageSimFromUsing.
        /// </summary>
        [Tunable]
        [TunableComment("Traits that avoid using ladders.")]
        private static Sims3.Gameplay.ActorSystems.TraitNames[] kTraitsThatAvoidLadders = new TraitNames[]
    	{
            TraitNames.CouchPotato,
    		TraitNames.Coward
    	};

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(Ladder.sLocalizationKey + name, parameters);
        }

        public override void OnStartup()
        {
            // The portal component is added before the two climb interactions are registered.
            this.AddComponent<Ladder.LadderPortalComponent>(new object[0]);
            base.AddInteraction(Ladder.PortalClimb.ClimbUpSingleton);
            base.AddInteraction(Ladder.PortalClimb.ClimbDownSingleton);
        }

        /// <summary>
        /// Placement is rejected only when both slot 1 and slot 2 are obstructed. errorStr is set
        /// only in that case.
        /// </summary>
        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            if (!base.IsRoutingSlotObstructed(null, Slot.RoutingSlot_1) || !base.IsRoutingSlotObstructed(null, Slot.RoutingSlot_2))
            {
                return true;
            }
            errorStr = Localization.LocalizeString("Ui/Feedback/BuildBuy/Errors:LadderPlacement", new object[0]);
            return false;
        }

        public PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
        {
            // No room pair or Sim is restricted.
            return PortalRestriction.None;
        }

        /// <summary>
        /// Returns the room at the other end. With connections [5, 7], room 5 gives 7, 7 gives 5,
        /// and any other room, say 9, gives 5. When both ends are in one room, that room is
        /// returned.
        /// </summary>
        public int GetAdjoiningRoom(int roomId)
        {
            int[] roomConnections = this.GetRoomConnections();
            if (roomId != roomConnections[0])
            {
                return roomConnections[0];
            }
            return roomConnections[1];
        }

        /// <summary>
        /// One room per end: the first from slot 0 and the second from slot 3.
        /// </summary>
        public int[] GetRoomConnections()
        {
            int roomId = World.GetRoomId(GetPositionOfSlot(Slot.RoutingSlot_0));
            int roomId2 = World.GetRoomId(GetPositionOfSlot(Slot.RoutingSlot_3));
            return new int[]
            {
                roomId,
                roomId2
            };
        }

        public Vector3[] GetPortalOpenings()
        {
            return new Vector3[]
            {
                GetPositionOfSlot(Slot.RoutingSlot_1),
                GetPositionOfSlot(Slot.RoutingSlot_2),
                GetPositionOfSlot(Slot.RoutingSlot_3)
            };
        }

        public void OnEnterBuildBuyMode()
        {
        }

        public void OnExitBuildBuyMode()
        {
            // Old portals are removed before they are re-added, so lanes are checked again against
            // whatever changed in build/buy mode.
            Route.RemovePortals(ObjectId);
            (PortalComponent as LadderPortalComponent).AddPortals();
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // Portals are re-added after the base import has run.
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);
            (PortalComponent as LadderPortalComponent).AddPortals();
            return result;
        }

        /// <summary>
        /// True when pos is strictly nearer slot 3 than slot 0, comparing squared distances. A tie
        /// counts as the top, so squared distances of 4 to both slots give false.
        /// </summary>
        private bool IsPositionAtBottom(Vector3 pos)
        {
            Vector3 positionOfSlot = GetPositionOfSlot(Slot.RoutingSlot_0);
            Vector3 positionOfSlot2 = GetPositionOfSlot(Slot.RoutingSlot_3);
            float d = (pos - positionOfSlot).LengthSqr();
            float d2 = (pos - positionOfSlot2).LengthSqr();
            return d2 < d;
        }

        /// <summary>
        /// A slot is usable only when there is solid floor at its lot location and it is not
        /// obstructed for the Sim. The floor is checked first.
        /// </summary>
        public bool IsSlotValid(Sim sim, Slot slot)
        {
            Sims3.SimIFace.LotLocation lotLocation = Sims3.SimIFace.LotLocation.Invalid;
            Vector3 positionOfSlot = GetPositionOfSlot(slot);
            World.GetLotLocationAtFloor(positionOfSlot, ref lotLocation);
            if (!World.HasSolidFloor(LotCurrent.LotId, lotLocation))
            {
                return false;
            }
            if (IsRoutingSlotObstructed(sim, slot))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True for elders and for Sims with any trait in kTraitsThatAvoidLadders.
        /// </summary>
        public bool DiscourageSimFromUsing(Sim sim)
        {
            if (sim.SimDescription.Elder)
            {
                return true;
            }
            if (sim.TraitManager.HasAnyElement(Ladder.kTraitsThatAvoidLadders))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Climbs the ladder either as one step of a route through the portal or as an interaction
        /// chosen directly. Up or down is fixed by its definition.
        /// </summary>
        private class PortalClimb : Interaction<Sim, Ladder>
        {
            private sealed class Definition : InteractionDefinition<Sim, Ladder, Ladder.PortalClimb>
            {
                public bool StartingFromBottom;

                private Definition()
                {
                }

                public Definition(bool startingFromBottom)
                {
                    this.StartingFromBottom = startingFromBottom;
                }

                /// <summary>
                /// Only the definition matching the end the Sim is nearer passes, so a Sim is
                /// offered either Climb Up or Climb Down, never both.
                /// </summary>
                protected override bool Test(Sim a, Ladder target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsPositionAtBottom(a.Position) != StartingFromBottom)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Ladder target, InteractionObjectPair iop)
                {
                    if (StartingFromBottom)
                    {
                        return Ladder.LocalizeString("ClimbUp");
                    }
                    return Ladder.LocalizeString("ClimbDown");
                }
            }

            public static readonly InteractionDefinition ClimbUpSingleton = new Ladder.PortalClimb.Definition(true);

            public static readonly InteractionDefinition ClimbDownSingleton = new Ladder.PortalClimb.Definition(false);

            /// <summary>
            /// 0 for the left lane and 1 for the right. It is set by OnPortalStart for portal
            /// climbs and chosen in Run otherwise.
            /// </summary>
            public uint LaneIndex;

            public bool IsPortalAction;

            private bool mStartingFromBottom;

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                // The definition is expected to be a PortalClimb.Definition; any other kind makes
                // this cast null and the next line throws.
                Ladder.PortalClimb.Definition definition = parameters.InteractionDefinition as Ladder.PortalClimb.Definition;
                this.mStartingFromBottom = definition.StartingFromBottom;
            }

            protected override bool Run()
            {
                // Waits in the ladder's line, cutting ahead of lower-priority Sims, for at most
                // kMaxWaitTime.
                if (!Target.Line.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, Ladder.kMaxWaitTime))
                {
                    return false;
                }
                // Lane choice for direct climbs compares squared distances from the Sim to slots 1
                // and 2 and tries the nearer lane first. If that slot is invalid it falls back to
                // the other lane. When both are invalid the Sim plays a route failure and the
                // climb fails.
                if (!IsPortalAction)
                {
                    Vector3 positionOfSlot = Target.GetPositionOfSlot(Slot.RoutingSlot_1);
                    Vector3 positionOfSlot2 = Target.GetPositionOfSlot(Slot.RoutingSlot_2);
                    float d = (positionOfSlot - Actor.Position).LengthSqr();
                    float d2 = (positionOfSlot2 - Actor.Position).LengthSqr();
                    if (d2 < d)
                    {
                        if (Target.IsSlotValid(Actor, Slot.RoutingSlot_2))
                        {
                            this.LaneIndex = 1u;
                        }
                        else if (Target.IsSlotValid(Actor, Slot.RoutingSlot_1))
                        {
                            this.LaneIndex = 0u;
                        }
                        else
                        {
                            Actor.PlayRouteFailure();
                            return false;
                        }
                    }
                    else if (Target.IsSlotValid(Actor, Slot.RoutingSlot_1))
                    {
                        this.LaneIndex = 0u;
                    }
                    else if (Target.IsSlotValid(Actor, Slot.RoutingSlot_2))
                    {
                        this.LaneIndex = 1u;
                    }
                    else
                    {
                        Actor.PlayRouteFailure();
                        return false;
                    }                
                    // Routes to the lane's bottom slot when climbing up and to its top slot when
                    // climbing down.
                    Slot destSlot = this.mStartingFromBottom ? Ladder.kLanes[(int)this.LaneIndex][1] : Ladder.kLanes[(int)this.LaneIndex][0];
                    if (!Actor.RouteToSlot(Target, destSlot))
                    {
                        return false;
                    }
                }
                this.StandardEntry();
                // True for the right lane, passed to the animation as EnterOrExitRight.
                bool flag = this.LaneIndex == 1u;
                string text = this.mStartingFromBottom ? "EnterBottom" : "EnterTop";
                // Climbing up snaps the Sim to slot 3's position and facing before the animation
                // starts.
                if (this.mStartingFromBottom)
                {
                    Vector3 positionOfSlot3 = Target.GetPositionOfSlot(Slot.RoutingSlot_3);
                    Vector3 forwardOfSlot = Target.GetForwardOfSlot(Slot.RoutingSlot_3);
                    Actor.SetPosition(positionOfSlot3);
                    Actor.SetForward(forwardOfSlot);
                }
                base.EnterStateMachine("ladder", text, "x", "ladder");
                base.SetParameter("EnterOrExitRight", flag);
                if (!this.mStartingFromBottom)
                {
                    // When climbing down, the Sim is placed at the bottom slot during the
                    // animation when event 101 fires. When climbing up, placement waits until
                    // after the exit and the default pose.
                    base.AddSynchronousOneShotScriptEventHandler(101u, new SacsEventHandler(this.OnAnimateClimbDown));
                }
                base.AnimateSim("Exit");
                this.StandardExit();
                if (this.mStartingFromBottom)
                {
                    this.Actor.StartDefaultPose();
                    this.PositionSim();
                }
                return true;
            }

            private void OnAnimateClimbDown(StateMachineClient sender, IEvent evt)
            {
                this.PositionSim();
            }

            /// <summary>
            /// Puts the Sim at the far end of its lane. After climbing up that is the top slot,
            /// with the slot's forward reversed. After climbing down it is the bottom slot, facing
            /// the slot's forward.
            /// </summary>
            private void PositionSim()
            {
                Slot[] array = Ladder.kLanes[(int)this.LaneIndex];
                Slot slot = this.mStartingFromBottom ? array[0] : array[1];
                Vector3 positionOfSlot = Target.GetPositionOfSlot(slot);
                Vector3 forwardOfSlot = Target.GetForwardOfSlot(slot);
                if (this.mStartingFromBottom)
                {
                    forwardOfSlot *= -1f;
                }
                this.Actor.SetPosition(positionOfSlot);
                this.Actor.SetForward(forwardOfSlot);
            }
        }
    }
}
