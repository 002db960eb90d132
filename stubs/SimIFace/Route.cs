// Stand-in for the engine's Route: a routing request that keeps what it was asked (follower, destinations, options,
// rooms, objects to ignore) and plans it as straight lines between the start and the chosen destination point.
using System;
using System.Collections.Generic;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.RouteDestinations;

namespace Sims3.SimIFace
{
    /// <summary>
    /// Keeps a routing request together with a list of straight paths, and moves the follower
    /// itself. A Plan call fills the paths, StartFollowing puts the route in a static list, and
    /// each call of UpdateFollowers advances every listed route, raising route events and firing
    /// the registered callbacks as segments end. Segments are counted across all paths, and most
    /// queries walk the path list anew on each call. Static dictionaries hold portals, footprints,
    /// per-object settings and the route each follower is running, and every Route shares them. A
    /// route needs a Follower and is planned before StartFollowing, which refuses one with no
    /// segments and no successful plan.
    /// </summary>
    public delegate void RouteCallback(Route r, RouteEvent re);

    public delegate void RouteEventCallback(Route r, RouteEvent re);

    public delegate bool NaturalWaterBodyTest(Vector3 candidatePosition, Vector3 pointInWater);

    public class Route : IDisposable
    {
        [Flags]
        public enum RouteOption : ulong
        {
                None = 0x0uL,
                Unnamed = 0x8000000000000000uL,
                AllowUseTaxi = 0x1uL,
                TurnInPlace = 0x2uL,
                ConsiderSubwayRouting = 0x4uL,
                BackupLotLocation = 0x8uL,
                CanRouteAnywhere = 0x10uL,
                ExecutionFromNonSimTaskAllowed = 0x20uL,
                GeneratePushRequestIfStaticExists = 0x40uL,
                GivePreferenceToRoutesInRouteLotLocation = 0x80uL,
                ManageVehicleInLot = 0x100uL,
                ForceDestinationInWorld = 0x200uL,
                AutonomousHandleCanceled = 0x400uL,
                CanPushRoutingSim = 0x800uL,
                AssumeDestinationExists = 0x1000uL,
                ForcePlan = 0x2000uL,
                UpdateMovementSpeed = 0x4000uL,
                AllowRoutingSubParts = 0x8000uL,
                DestinationIsCar = 0x10000uL,
                UsesDynamicFootprint = 0x20000uL,
                ForceUseDynamicFootprint = 0x40000uL,
                CanTeleportToDestination = 0x80000uL,
                IgnoreMyBlocker = 0x100000uL,
                StayInRouteLotLocation = 0x200000uL,
                PlanForParentBoundary = 0x400000uL,
                RouteLocally = 0x800000uL,
                RouteToClosestAvailablePart = 0x1000000uL,
                LowLevelEmergency = 0x2000000uL,
                PreventRouteToDifferentWorld = 0x4000000uL,
                NoRouteLeadInFromOverlay = 0x8000000uL,
                DoLineOfSight = 0x10000000uL,
                DoLineOfSightCheckUserOverride = 0x20000000uL,
                UseEdgeRadialRouting = 0x40000000uL,
                EnablePlanningAsCar = 0x80000000uL,
                FollowerIsVehicle = 0x100000000uL,
                AllowGhostMovement = 0x200000000uL,
                EnableWaterPlanning = 0x400000000uL,
                LosDestinationsOnly = 0x800000000uL,
                IsVirtual = 0x1000000000uL,
                FollowerIsMedium = 0x2000000000uL,
                MustBeOutside = 0x4000000000uL,
                FavorDestLevel = 0x8000000000uL,
                AllowRunPath = 0x10000000000uL,
                EnableForceWalkAvoidance = 0x20000000000uL,
                IsPositionGoal = 0x40000000000uL,
                DontFaceDestination = 0x80000000000uL,
                EnableSubwayPlanning = 0x100000000000uL,
                PreferCheckerBoard = 0x200000000000uL,
                DoNotEmitDegenerateRoutesForRadialRangeGoals = 0x400000000000uL,
                IsRouteObjectOffLotAllowed = 0x800000000000uL,
                LeadingObjectIsEdgeRadial = 0x1000000000000uL,
                StayOffObjectsAtDest = 0x2000000000000uL,
                DontFinalizeBestDestinationAfterRefinement = 0x4000000000000uL,
                DisallowIntermediateOpps = 0x8000000000000uL,
                ForceInteraction = 0x10000000000000uL,
                DoLineOfSightTest = 0x20000000000000uL,
                PadDestinationByMotive = 0x40000000000000uL,
                RouteHome = 0x80000000000000uL,
                SetPlatformOnLink = 0x100000000000000uL,
                FlipPickOrder = 0x200000000000000uL,
                LimitDestination = 0x400000000000000uL,
                ConserveDestination = 0x800000000000000uL,
                AllowDoNotRouteUsingStrollerAnywhere = 0x1000000000000000uL,
                FailOnDoNotRouteUsingStroller = 0x2000000000000000uL,
                IgnoreUnRoutableAreas = 0x4000000000000000uL,
                UseDynamicFootprintDuringRoute = Unnamed,
                IgnoreGoalFootprints = Unnamed,
                PreferContainmentDestination = Unnamed,
                UseThinPath = Unnamed,
                AllowAlternateGoals = Unnamed,
                FaceTargetAtRouteEnd = Unnamed,
                PlaySynchronouslyAnimation = Unnamed,
                DoNotUseSlowZones = Unnamed,
                DisableRandomRadius = Unnamed,
                MustRouteToValidRoomWhenPlanning = Unnamed,
                PermitUnlicensedBridgeTraversal = Unnamed,
                CanSwim = Unnamed,
                DisableCarpoolRoute = Unnamed,
                HandleUnreservedSteps = Unnamed,
                IgnorePetMoving = Unnamed,
                ShiftShortGoalDistsToCircle = Unnamed,
                PlanForLargeInterval = Unnamed,
                IgnoreGoalHeights = Unnamed,
                IgnoreOtherMultitileObjects = Unnamed,
                Unk_45 = Unnamed,
                IgnoreSims = Unnamed,
                LimitAnchorAdjuster = Unnamed,
                DoRequirePlayerIntent = Unnamed,
                DoLineOfSightCheck = Unnamed,
                AllowPrimaryDestinationOutside = Unnamed,
                DisallowObjectCrossing = Unnamed,
                RestrictToValidRooms = Unnamed,
                DisallowGoalsInsideBuildings = Unnamed,
                DoGoalTerrainTypeCheck = Unnamed,
                CanPathSnap = Unnamed,
                AllowSmartGoalLocations = Unnamed,
                DoPreciseSloping = Unnamed,
                IgnoreRoutingSlots = Unnamed,
                AvoidNonFriendlyNPCs = Unnamed,
                RequireObjectAccessibility = Unnamed,
                RoutingIsTopLevelOfRoleSituation = Unnamed,
                RoutingIsPartOfIncorporealRoleSituation = Unnamed,
                IsRideable = Unnamed,
                NPCShouldUseSpecialFarAwayGoHere = Unnamed,
                ForceProcByteCodeIgnoreDistance = Unnamed,
                ConsiderTargetsInUseByRoutingSim = Unnamed,
                ConsiderRoutingSimInUse = Unnamed,
                ExecuteEdgeScripts = Unnamed,
                UseLineOfSight = Unnamed,
                StopAtSlot = Unnamed,
                DoLineOfSightChecksAtPoints = Unnamed,
                DoLosToOriginAtGoal = Unnamed,
                DoLineOfSightChecksAtPortals = Unnamed,
                DirectRouteOnly = Unnamed,
                UseRoutingSlots = Unnamed,
                DemursDuringComplexRouting = Unnamed,
                PreferredPathToAdjacentRoom = Unnamed,
                DemursDuringRouteFailure = Unnamed,
                ReRouteAroundObjects = Unnamed,
                DoLOSCheck = Unnamed,
                DisableMaximumCostChecking = Unnamed,
                AccountForFires = Unnamed,
                ObjectUsage = Unnamed,
                AllowHorseMeshHSidewalk = Unnamed,
                ForceHorseMeshHSidewalk = Unnamed,
                AllowSimMeshHSidewalk = Unnamed,
                IsFollowerRoute = Unnamed,
                HorseIsOnLot = Unnamed,
                BlockDestIfGoalLotDoesntMatch = Unnamed,
                RouteExtendsOutsideLot = Unnamed,
                PassageAndExit = Unnamed,
                PathThinWalls = Unnamed,
                DisallowWalking = Unnamed,
                DisallowRunning = Unnamed,
                DoLineOfSightForSelf = Unnamed,
                FindWalkablePointOnRoad = Unnamed,
                IgnorePreferredDistance = Unnamed,
                AllowCrossDomainBuildIndoors = Unnamed,
                PreferDrivingAwayFromCarAtEnd = Unnamed,
                DisableFGLTransitions = Unnamed,
                RouteFXRequired = Unnamed,
                RampGraphPathDoesPoseTransitions = Unnamed,
                AvoidOccupiedSlots = Unnamed,
                StopMotionBeforePathNodeUpdate = Unnamed,
                CheckLifoGoalsInBetween = Unnamed,
                DoNotSnapToPooledWater = Unnamed,
                GenerateDetourPoint = Unnamed,
                ContainDynamicObjectPath = Unnamed,
                PlanForVehicle = Unnamed,
                UseDefaultTerrain = Unnamed,
                AllowVehicleRouteToDifferentLot = Unnamed,
                CarryObject = Unnamed,
                DontIgnoreClosestPath = Unnamed,
                FollowPath = Unnamed,
                PassThroughFences = Unnamed,
                AvoidClothesOnLine = Unnamed,
                AvoidSellingHomes = Unnamed,
                UncappedMaxPenalty = Unnamed,
                AvoidWaterObjects = Unnamed,
                CheckForObstructionsOnEntry = Unnamed,
                HintMostlyForSims = Unnamed,
                Unknown = Unnamed,
                PrefersRouteHere = Unnamed,
                DesireInsideOnly = Unnamed,
                AllowNonInsideOutsideTransition = Unnamed,
                MustReachGoal = Unnamed,
                UseStreetParking = Unnamed,
                DesireFacePointA = Unnamed,
                AllowNeighborConnectionIfTargetRoomIsForSale = Unnamed,
                PlanToThePointOfTheNearestWalkableTile = Unnamed,
                AvoidDiagonalRoutingAroundTables = Unnamed,
                EndRouteAtNearestWalkableTile = Unnamed,
                AllowAutonomousCarUse = Unnamed,
                DisallowGoToStart = Unnamed,
                KeepAwayFromGhosts = Unnamed,
                PreferOutside = Unnamed,
                PreferKnownWorld = Unnamed,
                ConsiderIndoor = Unnamed,
                ConsiderObjectsOffLimits = Unnamed,
                AllowPathThroughObject = Unnamed,
                HackForUseWhileInOutfit = Unnamed,
                ComputeRotationInPlan = Unnamed,
                AllowWalkableFenceDestinationResultsToSucceed = Unnamed,
                AllowDiagonalDestinationResultsToSucceed = Unnamed,
                AllowFallback = Unnamed,
                UseWalkingRouteSlot = Unnamed,
                UsePreferredRouteSlot = Unnamed,
                AllowHandlesOutsideSlot = Unnamed,
                IgnoreMyActorData = Unnamed,
                MobilePostureOnly = Unnamed,
                ConsiderAgingStateWhenScoringRoutes = Unnamed,
                TryAtAnyOrientation = Unnamed,
                CanClimbFences = Unnamed,
                IsWalking = Unnamed,
                DoNotAvoidSims = Unnamed,
                UsePreferredHeight = Unnamed,
                DesireInteractionLocked = Unnamed,
                IsWallPathing = Unnamed,
                CanRevisitPortal = Unnamed,
                CanBreakPortalLocks = Unnamed,
                ForceNoSnap = Unnamed,
                DisallowGoalsOnBridges = Unnamed,
                LeaveSimRoutingPrintsOnLot = Unnamed,
                CutOverSimRoutingPrintsOverlappedByObjects = Unnamed,
                PermitUnmotorcyclistMotorcycleRoute = Unnamed,
                AllowUnsafeStart = Unnamed,
                GoingToSwim = Unnamed,
                AvoidSteepSlopes = Unnamed,
                AllowElevators = Unnamed,
                DesireSLPA = Unnamed,
                HandleAllSteps = Unnamed,
                PlaceRoutingSimAtStartSlot = Unnamed,
                PerformFootprintPathfindZoneChecks = Unnamed,
                UseRoutingFootprint = Unnamed,
                SourceExempt = Unnamed,
                DestExempt = Unnamed,
                CanPushOnExit = Unnamed,
                MakeDynamicObjectAdjustments = Unnamed,
                TurnFailuresAreWarnings = Unnamed,
                DontStopIfLODInterrupt = Unnamed,
                PreferSnappedToRoadSquares = Unnamed,
                MakeAllPortalDestinations0 = Unnamed,
                DesireIgnoreSubset = Unnamed,
                FirstPointAddedWithPositionOnObject = Unnamed,
                DoLOSChecking = Unnamed,
                AllowGetMoodTransitions = Unnamed,
                AllowSwimming = Unnamed,
                TerrainOnly = Unnamed,
                MustPassThroughFence = Unnamed,
                Unk_25 = Unnamed,
                ShouldRoute = Unnamed,
                Unk_26 = Unnamed,
                Unk_54 = Unnamed,
                IgnoreSimsRegardlessOfAges = Unnamed,
                ObjectStairwayRouting = Unnamed,
                IgnoreRoutingAroundOthers = Unnamed,
                IsRouteToQueueSlot = Unnamed,
                RouteIndoors = Unnamed,
                DoLineOfSightChecks = Unnamed,
                AvoidFootprints = Unnamed,
                PlanForCarry = Unnamed,
                DoRouteFail = Unnamed,
                DisableIntersectionPenalty = Unnamed,
                DriveAlongsideLot = Unnamed,
                LimitLineDrawToBlocker = Unnamed,
                DontRerouteOnLivePathBlock = Unnamed,
                AvoidLineOfSimPaths = Unnamed,
                HasUserLongPath = Unnamed,
                CanCrossAcrossLot = Unnamed,
                DisableTerrainSelfAvoidance = Unnamed,
                AllowRoutingToUnknownRooms = Unnamed,
                CanCrossPrivateLot = Unnamed,
                AllowOnlyInside = Unnamed,
                UnframedDestinationIsPreferred = Unnamed,
                NoQueueInteraction = Unnamed,
                CheckForHasParentOrInstanceOfType = Unnamed,
                CanWalkBetweenPools = Unnamed,
                PreferLongerContinuousTravel = Unnamed,
                IgnoreGoals = Unnamed,
                HintPreferNonOverlappingLotArea = Unnamed,
                UseRoutePeek = Unnamed,
                DebugOffLotToLotIndoorPreferred = Unnamed,
                DoLines = Unnamed,
                AudibleForSims = Unnamed,
                UseCheckpoints = Unnamed,
                AddGoalAtNearestPointOnWater = Unnamed,
                TestFreeAtJIPExitPosition = Unnamed,
                FollowRouting = Unnamed,
                DisallowCrouchedTransitions = Unnamed,
                AllowNonAdjacentStart = Unnamed,
                CanUseSidewalk = Unnamed,
                CanWadeWaterWithoutSticking = Unnamed,
                CanUseRoads = Unnamed,
                CanWalkAndDrive = Unnamed,
                DestinationSocial = Unnamed,
                RequireTargetAccessibility = Unnamed,
                ChooseLowestCostRouteToDestinationTag = Unnamed,
                IgnoreRoomsAdjacentToTargetLot = Unnamed,
                MustMeetTransitionInterruptionRequirements = Unnamed,
                MustFollowActionNodeLocations = Unnamed,
                CheckRatePondFreezeWhileRouting = Unnamed,
                IgnoreTargetDynamicFootprint = Unnamed,
                IgnoreSlotForObstructionCheck = Unnamed,
                CheckRoutingFootprints = Unnamed,
                IsMovingIntoServiceSituation = Unnamed,
                IgnoreTargetFootprint = Unnamed,
                CheckObjectLineOfSight = Unnamed,
                DoAllowSwim = Unnamed
        }

        [Flags]
        public enum RouteOption2 : ulong
        {
                None = 0x0uL,
                RouteObjectShouldBeEdgeRadial = 0x1uL,
                FollowerIsBoat = 0x2uL,
                ConsiderHoverTrainRouting = 0x4uL,
                IsBoatRoute = 0x8uL,
                UseVehicleCollisions = 0x10uL,
                CanCrossPublicLot = 0x20uL,
                FollowerUsesTurnHelperFootprint = 0x40uL,
                AllowAnyAgeAndSpecies = 0x80uL,
                DoBoatRoute = 0x100uL,
                AllowBackupTurnsWhenRoutingAway = 0x200uL,
                UseSwimPools = 0x400uL,
                UseShallowWaterFootprintForTurnAnimations = 0x800uL,
                AllowUIOperations = 0x1000uL,
                TryNotToMoveIsolatedLot = 0x2000uL,
                CanCrossBodyOfWater = 0x4000uL,
                AllowDiagonalTiles = 0x8000uL,
                DontSetEndOrientation = 0x10000uL,
                DisallowWading = 0x20000uL,
                AllowPartialRoutes = 0x40000uL,
                DestinationPassable = 0x80000uL,
                UseSwimRoute = 0x100000uL,
                ConsiderWater = 0x200000uL,
                DesireSLPA2 = 0x400000uL,
                ShouldBoatMaybePlanWalkRoute = 0x800000uL,
                EnableHoverbotPlanning = 0x1000000uL,
                DoNotPause = 0x2000000uL,
                AllowLandToWaterTransition = 0x4000000uL,
                AllowWaterToLandTransition = 0x8000000uL,
                AllowCallersZone = 0x10000000uL,
                GoingOutdoors = 0x20000000uL,
                AccountForPolygonsAndPortals = 0x40000000uL,
                AllowRoamingInOceanOrSim = 0x80000000uL,
                IsSplitPortalRoute = 0x100000000uL,
                DestinationRouteIsPortal = 0x200000000uL,
                EnableHoverTrainPlanning = 0x400000000uL,
                PathThroughProhibitingDoorsAllowed = 0x800000000uL,
                IfWaterIsBlocked = 0x1000000000uL,
                PermitSwimmingOnLot = 0x2000000000uL,
                NeedsOceanRoutePermission = 0x4000000000uL,
                SelfWalkbyWhenWander = 0x8000000000uL,
                UsesTurnHelperSize = 0x10000000000uL,
                TomorrowCounterForward = 0x20000000000uL,
                EndAsBoat = 0x40000000000uL,
                UseTwoFramesAnimationsForPortals = 0x80000000000uL,
                VehicleAllowWalkTransit = 0x100000000000uL,
                HasAnimateSimSweatFxObject = 0x200000000000uL,
                DropAdjacencyRequirement = 0x400000000000uL,
                MermaidsUseStreamlinedOceanRouting = 0x800000000000uL,
                DoGenerateNoCollisionTestPoints = 0x1000000000000uL,
                HintInCombat = 0x2000000000000uL,
                PassThroughDoor = 0x4000000000000uL,
                CheckSteepSlopeThreshold = 0x8000000000000uL,
                RollPointsRotationStartAlignment = 0x10000000000000uL,
                RollPointsRotationEndAlignment = 0x20000000000000uL,
                RollPointsRotationFinalAlignment = 0x40000000000000uL,
                CheckToSeeIfRestrictedAreaRoute = 0x80000000000000uL,
                AllowIntermediateLotRouteObjectRouting = 0x100000000000000uL,
                PreferOffMapTargets = 0x200000000000000uL,
                AllowWthinWaterTransition = 0x400000000000000uL
        }

        public enum SteeringOptions
        {
            None,
            AllowExterior,
            IgnoreWaterSurface,
            PeerSteering,
            WaterSteeringOnlyNoReset,
            PlacementMode,
            ForceSwim,
            OnSim__Curve180Degrees,
            swim
        }

        public enum GangwayRouteState
        {
            None,
            Entering,
            Exiting,
            Entry,
            Exit
        }

        public enum RouteMetaType
        {
            None,
            GoRabbitHole,
            GoToWork,
            VisitCommunity,
            GoCommunityLot,
            Curveless,
            EnteringLot,
            BuildingAndPortalsOnly,
            Inside,
            Within
        }

        public struct RouteOptionPair
        {
            public RouteOption mOptions;
            public RouteOption2 mOptions2;

            public RouteOptionPair(RouteOption options, RouteOption2 options2)
            {
                mOptions = options;
                mOptions2 = options2;
            }
        }

        public delegate void PostPlanDelegate(Route r, string routeType, string result);

        public delegate void AboutToPlanDelegate(Route r, string routeType, Vector3 point);

        private sealed class Path
        {
            public Vector3 Start;
            public Vector3 End;
            public Vector3[] Points;
            public PathData Data;
            public Quaternion EndOrientation = Quaternion.Identity;

            public float Length
            {
                get
                {
                    float length = 0f;
                    for (int i = 1; i < Points.Length; i++)
                    {
                        length += (Points[i] - Points[i - 1]).Length();
                    }
                    return length;
                }
            }
        }

        private sealed class Callback
        {
            public RouteCallback Function;
            public RouteCallbackType Type;
            public RouteCallbackCondition Condition;
            public bool Fired;
        }

        public static PostPlanDelegate PostPlanCallback;
        public static AboutToPlanDelegate AboutToPlanCallback;

        private static readonly Dictionary<string, object> sEngineSettings = new Dictionary<string, object>();
        private static readonly Dictionary<ulong, Vector3[]> sFootprints = new Dictionary<ulong, Vector3[]>();
        private static readonly Dictionary<ulong, List<PortalHandle>> sPortals = new Dictionary<ulong, List<PortalHandle>>();
        private static readonly Dictionary<ulong, Route> sActiveRoutes = new Dictionary<ulong, Route>();
        private static uint sNextHandle = 1u;
        private static readonly List<Route> sFollowing = new List<Route>();

        public const float kDefaultSpeedPerTick = 0.05f;

        private readonly List<RouteDestination> mDestinations = new List<RouteDestination>();
        private readonly List<Path> mPaths = new List<Path>();
        private readonly List<ObjectGuid> mIgnored = new List<ObjectGuid>();
        private readonly List<ObjectGuid> mIgnoredEndTurn = new List<ObjectGuid>();
        private readonly List<ObjectGuid> mForbiddenPortals = new List<ObjectGuid>();
        private List<Callback> mCallbacks = new List<Callback>();
        private RouteOption mOptions;
        private RouteOption2 mOptions2;
        private ulong mValidLotId;
        private int[] mValidRooms;
        private ulong[] mLockKeys;
        private Vector3 mPlanStart = Vector3.Invalid;
        private Vector3 mOriginalStart = Vector3.Invalid;
        private uint mCurrentSegment;
        private RouteMetaType mMetaType;
        private GangwayRouteState mGangwayState;
        private ObjectGuid mGangwayObject = ObjectGuid.InvalidObjectGuid;
        private ObjectGuid mPreferredPortal = ObjectGuid.InvalidObjectGuid;
        private uint mRouteActionResult;
        private RouteAnimationSpec mAnimationSpec;
        private bool mDisposed;
        private int mDestinationChanges;

        public IScriptProxy Follower;
        public uint FollowerAgeGenderSpecies;
        public RoutePlanResult PlanResult;
        public bool DoRouteFail = true;
        public int ExitReasonsInterrupt;
        public bool ExecutionFromNonSimTaskIsSafe;
        public bool ReplanAllowed = true;
        public bool RouteBackwards;
        public bool IgnoreGreetedStatusOnLot;
        public bool CanPlayReactionsAtEndOfRoute;
        public IHasScriptProxy DestObj;
        public float MinRadius;
        public float MaxRadius;
        public readonly uint Handle;

        public Route()
        {
            Handle = sNextHandle++;
        }

        public static Route Create(IScriptProxy follower, uint ageGenderSpecies)
        {
            Route route = new Route();
            route.Follower = follower;
            route.FollowerAgeGenderSpecies = ageGenderSpecies;
            return route;
        }

        public uint RouteHandle
        {
            get { return Handle; }
        }

        public bool IsActive
        {
            get { return Follower != null && sActiveRoutes.TryGetValue(Follower.ObjectId.Value, out Route r) && r == this; }
        }

        public uint LastSegment
        {
            get { return GetNumSegments() == 0u ? 0u : GetNumSegments() - 1u; }
        }

        public void SetOption(RouteOption option, bool on)
        {
            mOptions = on ? mOptions | option : mOptions & ~option;
        }

        // The options the stand-in keeps no bit of their own for share the Unnamed bit; they never read as set.
        public bool GetOption(RouteOption option)
        {
            return (mOptions & option) == option && option != RouteOption.None && option != RouteOption.Unnamed;
        }

        public void SetOption2(RouteOption2 option, bool on)
        {
            mOptions2 = on ? mOptions2 | option : mOptions2 & ~option;
        }

        public bool GetOption2(RouteOption2 option)
        {
            return (mOptions2 & option) == option && option != RouteOption2.None;
        }

        public void SetValidRooms(ulong lotId, int[] rooms)
        {
            mValidLotId = lotId;
            mValidRooms = rooms;
        }

        public void SetValidRooms(ulong lotId)
        {
            SetValidRooms(lotId, null);
        }

        public void SetLockKeys(ulong[] keys)
        {
            mLockKeys = keys;
        }

        public void SetRouteMetaType(RouteMetaType type)
        {
            mMetaType = type;
        }

        public RouteMetaType GetRouteMetaType()
        {
            return mMetaType;
        }

        public void SetPreferredPortal(ObjectGuid portal)
        {
            mPreferredPortal = portal;
        }

        public void SetRouteActionResult(uint result)
        {
            mRouteActionResult = result;
        }

        public void SetGangwayRouteState(GangwayRouteState state, ObjectGuid gangway)
        {
            mGangwayState = state;
            mGangwayObject = gangway;
        }

        public GangwayRouteState GetGangwayRouteState()
        {
            return mGangwayState;
        }

        public ObjectGuid GetGangwayRouteObjectId()
        {
            return mGangwayObject;
        }

        public void ClearGangwayRouteState()
        {
            mGangwayState = GangwayRouteState.None;
            mGangwayObject = ObjectGuid.InvalidObjectGuid;
        }

        public void AddObjectToIgnoreForRoute(ObjectGuid id)
        {
            if (!mIgnored.Contains(id))
            {
                mIgnored.Add(id);
            }
        }

        public void AddObjectsToIgnoreForRoute(ObjectGuid[] ids)
        {
            if (ids != null)
            {
                foreach (ObjectGuid id in ids)
                {
                    AddObjectToIgnoreForRoute(id);
                }
            }
        }

        public void RemoveObjectToIgnoreForRoute(ObjectGuid id)
        {
            mIgnored.Remove(id);
        }

        public void ClearObjectToIgnoreForRoute()
        {
            mIgnored.Clear();
        }

        public ObjectGuid[] GetObjectsToIgnoreForRoute()
        {
            return mIgnored.ToArray();
        }

        public void AddObjectToIgnoreForRouteEndTurn(ObjectGuid id)
        {
            mIgnoredEndTurn.Add(id);
        }

        public void AddObjectToForbiddenPortalList(ObjectGuid id)
        {
            mForbiddenPortals.Add(id);
        }

        public void ClearForbiddenPortalList()
        {
            mForbiddenPortals.Clear();
        }

        public void AddDestination(RouteDestination destination)
        {
            mDestinations.Add(destination);
            mDestinationChanges++;
        }

        public void ClearDestinationList()
        {
            mDestinations.Clear();
            mDestinationChanges++;
        }

        // Planning: every request ends in Plan(), which picks the destination of the highest weight that offers a point
        // (the nearest of those weighted alike) and lays one straight path to it.
        public RoutePlanResult Plan()
        {
            return PlanFromPoint(CurrentFollowerPosition());
        }

        public RoutePlanResult PlanFromPoint(Vector3 start)
        {
            if (AboutToPlanCallback != null)
            {
                AboutToPlanCallback(this, "Plan", start);
            }
            mPaths.Clear();
            mCurrentSegment = 0u;
            mPlanStart = start;
            if (mOriginalStart == Vector3.Invalid)
            {
                mOriginalStart = start;
            }
            RoutePlanResult result = new RoutePlanResult();
            RouteDestination best = null;
            Vector3 bestPoint = Vector3.Invalid;
            float bestDistance = float.MaxValue;
            foreach (RouteDestination destination in mDestinations)
            {
                Vector3 point = destination.GetGoalPoint(start);
                if (mValidLotId != 0uL)
                {
                    point = World.ClampToLot(mValidLotId, point);
                }
                float distance = (point - start).LengthSqr();
                if (point != Vector3.Invalid && (best == null || destination.Weight > best.Weight || (destination.Weight == best.Weight && distance < bestDistance)))
                {
                    best = destination;
                    bestPoint = point;
                    bestDistance = distance;
                }
            }
            if (start == Vector3.Invalid)
            {
                result.mType = RoutePlanResultType.NoValidStartPoints;
            }
            else if (best == null)
            {
                result.mType = RoutePlanResultType.NoPath;
            }
            else
            {
                // The route is this one straight line, or the pool detour above, drawn through
                // walls and objects alike, where the engine's planner routes around obstructions.
                // The ignored objects, valid rooms, lock keys and options take no part in planning
                // in this stub, and forbidden portals matter only for a pool.
                if (!PlanThroughPool(start, bestPoint))
                {
                    AddPath(start, bestPoint, PathType.Walk);
                }
                result.mType = RoutePlanResultType.Succeeded;
                result.mDestination = bestPoint;
                result.mDistanceTotal = (bestPoint - start).Length();
                result.mDestSlotNameHash = best.SlotNameHash;
                if (best.mTargetObject != null)
                {
                    DestObj = best.mTargetObject;
                }
            }
            PlanResult = result;
            if (PostPlanCallback != null)
            {
                PostPlanCallback(this, "Plan", result.mType.ToString());
            }
            return result;
        }

        private Path AddPath(Vector3 from, Vector3 to, PathType type)
        {
            Path path = new Path();
            path.Start = from;
            path.End = to;
            path.Points = new Vector3[] { from, to };
            path.Data.PathType = type;
            mPaths.Add(path);
            return path;
        }

        // A pool's water is entered and left through the pool itself, its routing slots the lanes of its portal: the route walks
        // to the pool's slot nearest on this side, goes through the pool as a portal path there, and walks on from the pool's
        // slot nearest that one on the other side.
        private bool PlanThroughPool(Vector3 start, Vector3 end)
        {
            bool startInPool = World.IsInPool(start);
            if (startInPool == World.IsInPool(end))
            {
                return false;
            }
            ObjectGuid pool = World.GetPoolObjectIdForPoolBelowPosition(startInPool ? start : end);
            if (!pool.IsValid || mForbiddenPortals.Contains(pool))
            {
                return false;
            }
            Vector3 near = NearestSlotPosition(pool, start, startInPool);
            Vector3 far = near != Vector3.Invalid ? NearestSlotPosition(pool, near, !startInPool) : Vector3.Invalid;
            if (far == Vector3.Invalid)
            {
                return false;
            }
            AddPath(start, near, PathType.Walk);
            Path portal = AddPath(near, near, PathType.Portal);
            portal.Data.ObjectId = pool;
            portal.Data.PortalStartPos = near;
            AddPath(far, end, PathType.Walk);
            return true;
        }

        private static Vector3 NearestSlotPosition(ObjectGuid owner, Vector3 from, bool inPool)
        {
            Vector3 best = Vector3.Invalid;
            foreach (Slot slot in Slots.GetRoutingSlotNames(owner))
            {
                Vector3 position = Slots.GetPositionOfSlot(owner, slot);
                if (Slots.IsSlotEnabled(owner, (uint)slot) && World.IsInPool(position) == inPool
                    && (best == Vector3.Invalid || (position - from).LengthSqr() < (best - from).LengthSqr()))
                {
                    best = position;
                }
            }
            return best;
        }

        public RoutePlanResult Replan()
        {
            return Plan();
        }

        public RoutePlanResult ReplanFromPoint(Vector3 start)
        {
            return PlanFromPoint(start);
        }

        private Vector3 CurrentFollowerPosition()
        {
            if (mPlanStart != Vector3.Invalid && (Follower == null || !Follower.ObjectId.IsValid))
            {
                return mPlanStart;
            }
            return Follower != null ? Objects.GetPosition(Follower.ObjectId) : mPlanStart;
        }

        private RoutePlanResult PlanTo(RouteDestination destination, Vector3 start)
        {
            mDestinations.Clear();
            mDestinations.Add(destination);
            return start == Vector3.Invalid ? Plan() : PlanFromPoint(start);
        }

        private static ObjectGuid IdOf(IHasScriptProxy obj)
        {
            return obj != null && obj.Proxy != null ? obj.Proxy.ObjectId : ObjectGuid.InvalidObjectGuid;
        }

        private RoutePlanResult PlanRadial(IHasScriptProxy obj, Vector3 start, Vector3 center, float min, float max, Vector3 coneVector, float coneDegrees, RouteDistancePreference distance, RouteOrientationPreference orientation, ulong lotId, int[] rooms)
        {
            RadialRangeDestination destination = new RadialRangeDestination();
            destination.mTargetObject = obj;
            destination.mCenterPoint = center;
            destination.mfMinRadius = min;
            destination.mfMaxRadius = max;
            destination.mConeVector = coneVector;
            destination.mfConeAngle = coneDegrees * (float)Math.PI / 180f;
            destination.mfPreferredSpacing = 0f;
            destination.mFacingPreference = orientation;
            MinRadius = min;
            MaxRadius = max;
            if (lotId != 0uL || rooms != null)
            {
                SetValidRooms(lotId, rooms);
            }
            DestObj = obj;
            return PlanTo(destination, start);
        }

        public RoutePlanResult PlanToPoint(Vector3 point)
        {
            return PlanToPointRadius(point, 0f);
        }

        public RoutePlanResult PlanToPointFromPoint(Vector3 start, Vector3 point)
        {
            return PlanRadial(null, start, point, 0f, 0f, Vector3.Zero, 360f, RouteDistancePreference.NoPreference, RouteOrientationPreference.NoPreference, 0uL, null);
        }

        public RoutePlanResult PlanToPointRadius(Vector3 point, float radius)
        {
            return PlanToPointRadius(point, radius, RouteOrientationPreference.NoPreference, 0uL, null);
        }

        public RoutePlanResult PlanToPointRadius(IHasScriptProxy obj, Vector3 point, float radius)
        {
            return PlanRadial(obj, Vector3.Invalid, point, 0f, radius, Vector3.Zero, 360f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, 0uL, null);
        }

        public RoutePlanResult PlanToPointRadius(Vector3 point, float radius, RouteOrientationPreference orientation, ulong lotId, int[] rooms)
        {
            return PlanRadial(null, Vector3.Invalid, point, 0f, radius, Vector3.Zero, 360f, RouteDistancePreference.PreferNearestToRouteOrigin, orientation, lotId, rooms);
        }

        public RoutePlanResult PlanToPointRadius(IHasScriptProxy obj, Vector3 point, float radius, RouteOrientationPreference orientation, ulong lotId, int[] rooms)
        {
            return PlanRadial(obj, Vector3.Invalid, point, 0f, radius, Vector3.Zero, 360f, RouteDistancePreference.PreferNearestToRouteOrigin, orientation, lotId, rooms);
        }

        public RoutePlanResult PlanToPointRadiusFromPoint(Vector3 start, Vector3 point, float radius)
        {
            return PlanRadial(null, start, point, 0f, radius, Vector3.Zero, 360f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, 0uL, null);
        }

        public RoutePlanResult PlanToPointRadiusFromPoint(Vector3 start, Vector3 point, float radius, Vector3 coneVector, float coneDegrees, RouteOrientationPreference orientation, ulong lotId, int[] rooms)
        {
            return PlanRadial(null, start, point, 0f, radius, coneVector, coneDegrees, RouteDistancePreference.PreferNearestToRouteOrigin, orientation, lotId, rooms);
        }

        public RoutePlanResult PlanToPointRadialRange(Vector3 point, float min, float max)
        {
            return PlanRadial(null, Vector3.Invalid, point, min, max, Vector3.Zero, 360f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, 0uL, null);
        }

        public RoutePlanResult PlanToPointRadialRange(IHasScriptProxy obj, Vector3 point, float min, float max)
        {
            return PlanRadial(obj, Vector3.Invalid, point, min, max, Vector3.Zero, 360f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, 0uL, null);
        }

        public RoutePlanResult PlanToPointRadialRange(Vector3 point, float min, float max, RouteDistancePreference distance, RouteOrientationPreference orientation, ulong lotId)
        {
            return PlanRadial(null, Vector3.Invalid, point, min, max, Vector3.Zero, 360f, distance, orientation, lotId, null);
        }

        public RoutePlanResult PlanToPointRadialRange(Vector3 point, float min, float max, RouteDistancePreference distance, RouteOrientationPreference orientation, ulong lotId, int[] rooms)
        {
            return PlanRadial(null, Vector3.Invalid, point, min, max, Vector3.Zero, 360f, distance, orientation, lotId, rooms);
        }

        public RoutePlanResult PlanToPointRadialRange(IHasScriptProxy obj, Vector3 point, float min, float max, RouteDistancePreference distance, RouteOrientationPreference orientation, ulong lotId, int[] rooms)
        {
            return PlanRadial(obj, Vector3.Invalid, point, min, max, Vector3.Zero, 360f, distance, orientation, lotId, rooms);
        }

        public RoutePlanResult PlanToPointRadialRange(Vector3 point, float min, float max, Vector3 coneVector, float coneDegrees, RouteDistancePreference distance, RouteOrientationPreference orientation, ulong lotId, int[] rooms)
        {
            return PlanRadial(null, Vector3.Invalid, point, min, max, coneVector, coneDegrees, distance, orientation, lotId, rooms);
        }

        public RoutePlanResult PlanToPointRadialRange(IHasScriptProxy obj, Vector3 point, float min, float max, Vector3 coneVector, float coneDegrees, RouteDistancePreference distance, RouteOrientationPreference orientation, ulong lotId, int[] rooms)
        {
            return PlanRadial(obj, Vector3.Invalid, point, min, max, coneVector, coneDegrees, distance, orientation, lotId, rooms);
        }

        public RoutePlanResult PlanToPointRadialRangeFromPoint(Vector3 start, Vector3 point, float min, float max)
        {
            return PlanRadial(null, start, point, min, max, Vector3.Zero, 360f, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.NoPreference, 0uL, null);
        }

        public RoutePlanResult PlanToPointRadialRangeFromPoint(Vector3 start, Vector3 point, float min, float max, RouteDistancePreference distance, RouteOrientationPreference orientation, ulong lotId, int[] rooms)
        {
            return PlanRadial(null, start, point, min, max, Vector3.Zero, 360f, distance, orientation, lotId, rooms);
        }

        public RoutePlanResult PlanToSlot(IHasScriptProxy obj, Slot slot)
        {
            return PlanToSlotFromPoint(Vector3.Invalid, obj, new Slot[] { slot });
        }

        public RoutePlanResult PlanToSlot(IHasScriptProxy obj, Slot[] slots)
        {
            return PlanToSlotFromPoint(Vector3.Invalid, obj, slots);
        }

        public RoutePlanResult PlanToSlot(IHasScriptProxy obj, Slot slot, bool exitSlot)
        {
            return PlanToSlotFromPoint(Vector3.Invalid, obj, new Slot[] { slot });
        }

        public RoutePlanResult PlanToSlot(IHasScriptProxy obj, Slot[] slots, float[] weights)
        {
            return PlanToSlotFromPoint(Vector3.Invalid, obj, slots, weights);
        }

        public RoutePlanResult PlanToSlotFromPoint(Vector3 start, IHasScriptProxy obj, Slot slot)
        {
            return PlanToSlotFromPoint(start, obj, new Slot[] { slot });
        }

        public RoutePlanResult PlanToSlot(IHasScriptProxy obj, Slot[] slots, ObjectGuid[] objectsToIgnore, bool exitSlot)
        {
            AddObjectsToIgnoreForRoute(objectsToIgnore);
            return PlanToSlotFromPoint(Vector3.Invalid, obj, slots);
        }

        public RoutePlanResult PlanToSlotFromPoint(Vector3 start, IHasScriptProxy obj, Slot[] slots)
        {
            return PlanToSlotFromPoint(start, obj, slots, null);
        }

        private RoutePlanResult PlanToSlotFromPoint(Vector3 start, IHasScriptProxy obj, Slot[] slots, float[] weights)
        {
            SlotArrayDestination destination = new SlotArrayDestination();
            destination.mTargetObject = obj;
            destination.mSlotTargets = new SlotArrayDestination.SlotTarget[slots != null ? slots.Length : 0];
            for (int i = 0; i < destination.mSlotTargets.Length; i++)
            {
                destination.mSlotTargets[i] = new SlotArrayDestination.SlotTarget();
                destination.mSlotTargets[i].mSlot = slots[i];
                destination.mSlotTargets[i].mWeight = weights != null && i < weights.Length ? weights[i] : 1f;
            }
            DestObj = obj;
            return PlanTo(destination, start);
        }

        public RoutePlanResult PlanToMatrix(ref Matrix44 target)
        {
            return PlanToPoint(target.pos.V3);
        }

        public RoutePlanResult PlanToMatrixFromPoint(ref Vector3 start, ref Matrix44 target)
        {
            return PlanToPointFromPoint(start, target.pos.V3);
        }

        public RoutePlanResult PlanToLotCore(ulong lotId)
        {
            Vector3 center = World.GetLotCenter(lotId);
            return center == Vector3.Invalid ? PlanResultOf(RoutePlanResultType.NoPath) : PlanToPointRadius(center, 1f, RouteOrientationPreference.NoPreference, lotId, null);
        }

        private RoutePlanResult PlanResultOf(RoutePlanResultType type)
        {
            RoutePlanResult result = new RoutePlanResult();
            result.mType = type;
            PlanResult = result;
            return result;
        }

        /// <summary>
        /// This only asks whether the point lies in the world. The engine's answer also depends on
        /// what obstructs the point, which this stub never checks.
        /// </summary>
        public bool IsPointRoutable(Vector3 point)
        {
            return World.IsPointInWorld(point);
        }

        /// <summary>
        /// This and the two methods below always report no obstruction in this stub, whatever
        /// stands at the point, unlike the engine, which names the obstructing object.
        /// </summary>
        public ObjectGuid IsPointObstructedBySim(Vector3 point)
        {
            return ObjectGuid.InvalidObjectGuid;
        }

        public ObjectGuid GetObstructionAtPoint(Vector3 point)
        {
            return ObjectGuid.InvalidObjectGuid;
        }

        public ObjectGuid GetObstructionAtWorldOrLotPoint(Vector3 point)
        {
            return ObjectGuid.InvalidObjectGuid;
        }

        // Paths and segments: each path is a polyline; segments are counted across all paths.
        public uint GetNumPaths()
        {
            return (uint)mPaths.Count;
        }

        private IEnumerable<Vector3[]> Segments()
        {
            foreach (Path path in mPaths)
            {
                for (int i = 1; i < path.Points.Length; i++)
                {
                    yield return new Vector3[] { path.Points[i - 1], path.Points[i] };
                }
            }
        }

        private Vector3[] Segment(uint index)
        {
            uint i = 0u;
            foreach (Vector3[] segment in Segments())
            {
                if (i++ == index)
                {
                    return segment;
                }
            }
            return null;
        }

        public uint GetNumSegments()
        {
            uint count = 0u;
            foreach (Vector3[] segment in Segments())
            {
                count++;
            }
            return count;
        }

        public uint GetCurrentSegment()
        {
            return mCurrentSegment;
        }

        public bool GetSegmentStartPoint(uint segment, out Vector3 point)
        {
            Vector3[] s = Segment(segment);
            point = s != null ? s[0] : Vector3.Invalid;
            return s != null;
        }

        public bool GetSegmentEndPoint(uint segment, out Vector3 point)
        {
            Vector3[] s = Segment(segment);
            point = s != null ? s[1] : Vector3.Invalid;
            return s != null;
        }

        public bool GetSegmentStartDirection(uint segment, out Vector3 direction)
        {
            Vector3[] s = Segment(segment);
            direction = s != null ? Direction(s[0], s[1]) : Vector3.Zero;
            return s != null;
        }

        public bool GetSegmentEndDirection(uint segment, out Vector3 direction)
        {
            return GetSegmentStartDirection(segment, out direction);
        }

        private static Vector3 Direction(Vector3 from, Vector3 to)
        {
            Vector3 d = to - from;
            d.Normalize();
            return d;
        }

        private Path PathAt(uint index)
        {
            return index < mPaths.Count ? mPaths[(int)index] : null;
        }

        public bool GetPathStartPoint(uint index, ref Vector3 point)
        {
            Path path = PathAt(index);
            if (path != null)
            {
                point = path.Start;
            }
            return path != null;
        }

        public bool GetPathEndPoint(uint index, ref Vector3 point)
        {
            Path path = PathAt(index);
            if (path != null)
            {
                point = path.End;
            }
            return path != null;
        }

        public bool GetPathStartDirection(uint index, ref Vector3 direction)
        {
            Path path = PathAt(index);
            if (path != null)
            {
                direction = Direction(path.Points[0], path.Points[Math.Min(1, path.Points.Length - 1)]);
            }
            return path != null;
        }

        public bool GetPathEndDirection(uint index, ref Vector3 direction)
        {
            Path path = PathAt(index);
            if (path != null)
            {
                direction = Direction(path.Points[Math.Max(0, path.Points.Length - 2)], path.End);
            }
            return path != null;
        }

        public void SetPathEndOrientation(uint index, Matrix44 orientation)
        {
            SetPathEndOrientation(index, Quaternion.MakeFromForwardVector(orientation.at.V3));
        }

        public void SetPathEndOrientation(uint index, Quaternion orientation)
        {
            Path path = PathAt(index);
            if (path != null)
            {
                path.EndOrientation = orientation;
            }
        }

        public float GetPathLength(uint index)
        {
            Path path = PathAt(index);
            return path != null ? path.Length : 0f;
        }

        /// <summary>
        /// This gives the whole path's length however much of it has been walked. In the engine the
        /// value shrinks as the follower moves along the path.
        /// </summary>
        public float GetPathDistanceRemaining(uint index)
        {
            return GetPathLength(index);
        }

        public PathData GetPathData(uint index)
        {
            Path path = PathAt(index);
            return path != null ? path.Data : new PathData();
        }

        public void SetPathData(ref PathData data)
        {
            if (mPaths.Count > 0)
            {
                mPaths[0].Data = data;
            }
        }

        public float GetRouteLength()
        {
            float length = 0f;
            foreach (Path path in mPaths)
            {
                length += path.Length;
            }
            return length;
        }

        public float GetDistanceRemaining()
        {
            float length = 0f;
            uint i = 0u;
            foreach (Vector3[] segment in Segments())
            {
                if (i++ >= mCurrentSegment)
                {
                    length += (segment[1] - segment[0]).Length();
                }
            }
            return length;
        }

        public Vector3 GetPointAtDistanceOnRoute(float distance, ref Vector3 forward, ref int pathIndex)
        {
            for (int p = 0; p < mPaths.Count; p++)
            {
                Vector3[] points = mPaths[p].Points;
                for (int i = 1; i < points.Length; i++)
                {
                    float length = (points[i] - points[i - 1]).Length();
                    if (distance <= length || (p == mPaths.Count - 1 && i == points.Length - 1))
                    {
                        forward = Direction(points[i - 1], points[i]);
                        pathIndex = p;
                        return points[i - 1] + forward * Math.Min(distance, length);
                    }
                    distance -= length;
                }
            }
            return Vector3.Invalid;
        }

        public Vector3 GetPointAtDistanceOnPathway(float distance, ref Vector3 forward, ref int pathIndex)
        {
            return GetPointAtDistanceOnRoute(distance, ref forward, ref pathIndex);
        }

        public uint GetSegmentAtDistanceBeforeEnd(float distance, bool fromEnd)
        {
            float remaining = GetRouteLength() - distance;
            uint i = 0u;
            foreach (Vector3[] segment in Segments())
            {
                remaining -= (segment[1] - segment[0]).Length();
                if (remaining <= 0f)
                {
                    return i;
                }
                i++;
            }
            return LastSegment;
        }

        public void CreateSegmentAtDistanceBeforeEndOfRoute(float distance)
        {
            Path path = mPaths.Count > 0 ? mPaths[mPaths.Count - 1] : null;
            if (path != null && path.Length > distance)
            {
                Vector3 forward = Direction(path.Points[path.Points.Length - 2], path.End);
                List<Vector3> points = new List<Vector3>(path.Points);
                points.Insert(points.Count - 1, path.End - forward * distance);
                path.Points = points.ToArray();
            }
        }

        public void Tesselate(float maxSegmentLength)
        {
            if (maxSegmentLength <= 0f)
            {
                return;
            }
            foreach (Path path in mPaths)
            {
                List<Vector3> points = new List<Vector3>();
                for (int i = 1; i < path.Points.Length; i++)
                {
                    Vector3 a = path.Points[i - 1];
                    Vector3 b = path.Points[i];
                    int pieces = Math.Max(1, (int)Math.Ceiling((b - a).Length() / maxSegmentLength));
                    for (int k = 0; k < pieces; k++)
                    {
                        points.Add(a + (b - a) * ((float)k / pieces));
                    }
                }
                points.Add(path.End);
                path.Points = points.ToArray();
            }
        }

        public Vector3 GetDestPoint()
        {
            return mPaths.Count > 0 ? mPaths[mPaths.Count - 1].End : PlanResult.mDestination;
        }

        public bool GetDestPoint(out Vector3 point)
        {
            point = GetDestPoint();
            return mPaths.Count > 0;
        }

        public Vector3 GetCurrentStartPoint()
        {
            Vector3 point;
            return GetSegmentStartPoint(mCurrentSegment, out point) ? point : mPlanStart;
        }

        public Vector3 GetPlanStartPoint()
        {
            return mPlanStart;
        }

        public Vector3 GetOriginalStartPoint()
        {
            return mOriginalStart;
        }

        public Vector3 GetApproximateOriginalDestination()
        {
            return PlanResult.mDestination;
        }

        public RouteInterestPoint[] GetInterestPointsForSegment(uint segment)
        {
            return new RouteInterestPoint[0];
        }

        public bool IsLoop()
        {
            return mPaths.Count > 0 && mPaths[0].Start.IsSimilarTo(mPaths[mPaths.Count - 1].End) && GetRouteLength() > 0f;
        }

        public void ClearPaths()
        {
            mPaths.Clear();
            mCurrentSegment = 0u;
        }

        public void ResetCurrentPath()
        {
            mCurrentSegment = 0u;
        }

        public void PopPath()
        {
            if (mPaths.Count > 0)
            {
                mPaths.RemoveAt(0);
            }
        }

        public void InsertRouteSubPathsAtIndex(uint index, Route other)
        {
            mPaths.InsertRange((int)Math.Min(index, (uint)mPaths.Count), other.mPaths);
        }

        public void InsertCustomPathAtIndex(int index, Vector3[] points, bool loop, bool smooth, PathType type)
        {
            if (points == null || points.Length == 0)
            {
                return;
            }
            Path path = new Path();
            path.Points = points.Length > 1 ? points : new Vector3[] { points[0], points[0] };
            path.Start = path.Points[0];
            path.End = path.Points[path.Points.Length - 1];
            // A skate (slide) or run path is followed on foot like a walk sub-path, in the sim's walk style.
            path.Data.PathType = type == PathType.Slide || type == PathType.Run ? PathType.Walk : type;
            mPaths.Insert(Math.Max(0, Math.Min(index, mPaths.Count)), path);
        }

        public void InsertCustomPathAtIndex(uint index, Vector3[] points, bool loop, bool smooth, PathType type)
        {
            InsertCustomPathAtIndex((int)index, points, loop, smooth, type);
        }

        public void InsertPortalSubPathAtIndex(uint index, ObjectGuid portal)
        {
            Vector3 position = Objects.GetPosition(portal);
            InsertCustomPathAtIndex(index, new Vector3[] { position, position }, false, false, PathType.Portal);
            mPaths[(int)Math.Min(index, (uint)mPaths.Count - 1)].Data.ObjectId = portal;
        }

        public bool TestShouldUsePortal(IHasScriptProxy portal)
        {
            return portal != null && portal.Proxy != null && !mForbiddenPortals.Contains(portal.Proxy.ObjectId);
        }

        // Splits a path whose polyline crosses itself at the crossing, so each part is a path of its own.
        public void SubdividePathsWithSelfIntersections()
        {
            for (int p = 0; p < mPaths.Count; p++)
            {
                Vector3[] points = mPaths[p].Points;
                for (int i = 1; i < points.Length; i++)
                {
                    for (int j = i + 2; j < points.Length; j++)
                    {
                        Vector3 hit;
                        if (SegmentsCross(points[i - 1], points[i], points[j - 1], points[j], out hit))
                        {
                            Path tail = new Path();
                            List<Vector3> rest = new List<Vector3>();
                            rest.Add(hit);
                            for (int k = j; k < points.Length; k++)
                            {
                                rest.Add(points[k]);
                            }
                            tail.Points = rest.ToArray();
                            tail.Start = hit;
                            tail.End = points[points.Length - 1];
                            tail.Data = mPaths[p].Data;
                            Vector3[] head = new Vector3[j];
                            Array.Copy(points, head, j - 1);
                            head[j - 1] = hit;
                            mPaths[p].Points = head;
                            mPaths[p].End = hit;
                            mPaths.Insert(p + 1, tail);
                            i = points.Length;
                            break;
                        }
                    }
                }
            }
        }

        private static bool SegmentsCross(Vector3 a, Vector3 b, Vector3 c, Vector3 d, out Vector3 hit)
        {
            hit = Vector3.Invalid;
            float denominator = (b.x - a.x) * (d.z - c.z) - (b.z - a.z) * (d.x - c.x);
            if (Math.Abs(denominator) < 1e-6f)
            {
                return false;
            }
            float t = ((c.x - a.x) * (d.z - c.z) - (c.z - a.z) * (d.x - c.x)) / denominator;
            float u = ((c.x - a.x) * (b.z - a.z) - (c.z - a.z) * (b.x - a.x)) / denominator;
            if (t <= 0f || t >= 1f || u <= 0f || u >= 1f)
            {
                return false;
            }
            hit = a + (b - a) * t;
            return true;
        }

        public void Append(Route other)
        {
            mPaths.AddRange(other.mPaths);
        }

        public void Replace(uint segment, Route other)
        {
            while (mPaths.Count > segment)
            {
                mPaths.RemoveAt(mPaths.Count - 1);
            }
            mPaths.AddRange(other.mPaths);
        }

        public void SmoothenSubPathConnections()
        {
            for (int i = 1; i < mPaths.Count; i++)
            {
                mPaths[i].Points[0] = mPaths[i - 1].End;
                mPaths[i].Start = mPaths[i - 1].End;
            }
        }

        public Route Clone()
        {
            Route route = ShallowCopy();
            route.mPaths.Clear();
            foreach (Path path in mPaths)
            {
                Path copy = new Path();
                copy.Start = path.Start;
                copy.End = path.End;
                copy.Points = (Vector3[])path.Points.Clone();
                copy.Data = path.Data;
                copy.EndOrientation = path.EndOrientation;
                route.mPaths.Add(copy);
            }
            route.mCallbacks = new List<Callback>(mCallbacks);
            return route;
        }

        public Route ShallowCopy()
        {
            Route route = Create(Follower, FollowerAgeGenderSpecies);
            route.mDestinations.AddRange(mDestinations);
            route.mPaths.AddRange(mPaths);
            route.mIgnored.AddRange(mIgnored);
            route.mOptions = mOptions;
            route.mOptions2 = mOptions2;
            route.mValidLotId = mValidLotId;
            route.mValidRooms = mValidRooms;
            route.mPlanStart = mPlanStart;
            route.mOriginalStart = mOriginalStart;
            route.PlanResult = PlanResult;
            route.DestObj = DestObj;
            route.mMetaType = mMetaType;
            return route;
        }

        // Callbacks: registered with a type and a condition; Notify fires them while the route is followed.
        public void RegisterCallback(RouteCallback function, RouteCallbackType type, RouteCallbackCondition condition)
        {
            Callback callback = new Callback();
            callback.Function = function;
            callback.Type = type;
            callback.Condition = condition;
            mCallbacks.Add(callback);
        }

        public void UnregisterCallback(RouteCallback function)
        {
            mCallbacks.RemoveAll(delegate(Callback c) { return c.Function == function; });
        }

        public void TransferCallbacksTo(Route other)
        {
            other.mCallbacks.AddRange(mCallbacks);
            mCallbacks.Clear();
        }

        // Fires the registered callbacks whose condition matches what just happened on the route; a distance condition is
        // checked on every event, so one already met fires as the route starts. TriggerOnce callbacks are dropped once fired.
        private void Notify(string happened, uint segment, RouteEvent routeEvent)
        {
            foreach (Callback callback in new List<Callback>(mCallbacks))
            {
                RouteCallbackCondition condition = callback.Condition;
                bool match;
                if (condition == null)
                {
                    match = happened == "RouteStart" && (callback.Type == RouteCallbackType.RouteStart || callback.Type == RouteCallbackType.AtStart);
                }
                else if (condition.Function != null)
                {
                    match = condition.Function(this, routeEvent);
                }
                else
                {
                    switch (condition.Kind)
                    {
                        case "EnteringSegment":
                            match = (happened == "RouteStart" || happened == "EnteringSegment") && segment == (uint)condition.Value;
                            break;
                        case "EnteringLastSegment":
                            match = (happened == "RouteStart" || happened == "EnteringSegment") && segment == LastSegment;
                            break;
                        case "LessThan":
                            match = routeEvent.DistanceRemaining < condition.Value && !callback.Fired;
                            break;
                        default:
                            match = condition.Kind == happened;
                            break;
                    }
                }
                if (match)
                {
                    callback.Fired = true;
                    if (callback.Type == RouteCallbackType.TriggerOnce)
                    {
                        mCallbacks.Remove(callback);
                    }
                    callback.Function(this, routeEvent);
                }
            }
        }

        public void AdvanceSegment()
        {
            if (mCurrentSegment < GetNumSegments())
            {
                mCurrentSegment++;
            }
        }

        /// <summary>
        /// Both overloads only store the spec, and nothing here reads it back. Following therefore
        /// moves at the speed given to StartFollowing whatever spec is set, while the engine's
        /// locomotion plays the animations the spec names.
        /// </summary>
        public void UpdateRouteAnimationSpec(ObjectGuid id, RouteAnimationSpec spec)
        {
            mAnimationSpec = spec;
        }

        public void UpdateRouteAnimationSpec(ObjectGuid id, RouteAnimationSpec spec, uint[] slaveSpecs, ulong[] slaveIds)
        {
            mAnimationSpec = spec;
        }

        /// <summary>
        /// This only moves the jig to the given position and always reports success. Both slots are
        /// ignored and nothing checks that the footprint fits, where the engine's placement can
        /// fail.
        /// </summary>
        public bool PlaceSocialFootprint(Slot slotA, Vector3 position, Slot slotB, ObjectGuid jig)
        {
            Objects.SetPosition(jig, position);
            return true;
        }

        public void Stop(StopMode mode)
        {
            sFollowing.Remove(this);
            if (Follower != null)
            {
                sActiveRoutes.Remove(Follower.ObjectId.Value);
            }
            mCurrentSegment = GetNumSegments();
        }

        public void Start()
        {
            if (Follower != null)
            {
                sActiveRoutes[Follower.ObjectId.Value] = this;
            }
        }

        private RouteEventCallback mFollowCallback;
        private float mSpeedPerTick;
        private float mDistanceTravelled;
        private int mTicksSinceTravellingEvent;

        // The engine's part of following a route: each simulator tick the follower moves along the planned paths by its
        // speed for each unit of game time the tick advances (a walk takes the same game time at any game speed); segment ends and arrival raise route events to the given handler and to the registered callbacks. A planned
        // route with nothing to walk still starts, and arrives on the next tick.
        public bool StartFollowing(RouteEventCallback callback, float speedPerTick)
        {
            if (Follower == null || (GetNumSegments() == 0u && !PlanResult.Succeeded()))
            {
                return false;
            }
            mFollowCallback = callback;
            mSpeedPerTick = speedPerTick > 0f ? speedPerTick : kDefaultSpeedPerTick;
            mDistanceTravelled = 0f;
            mCurrentSegment = 0u;
            Start();
            if (!sFollowing.Contains(this))
            {
                sFollowing.Add(this);
            }
            Raise(RouteEvent.tEventType.kEventTypeRouteStarted, "RouteStart", GetCurrentStartPoint(), 0u);
            return true;
        }

        public bool IsFollowing
        {
            get { return sFollowing.Contains(this); }
        }

        private void Raise(RouteEvent.tEventType type, string happened, Vector3 position, uint segment)
        {
            Vector3[] current = Segment(Math.Min(segment, LastSegment));
            Vector3 direction = current != null ? Direction(current[0], current[1]) : Vector3.Zero;
            ObjectGuid follower = Follower != null ? Follower.ObjectId : ObjectGuid.InvalidObjectGuid;
            RouteEvent routeEvent = new RouteEvent(type, position, GetPlanStartPoint(), direction, mDistanceTravelled, GetDistanceRemaining(), follower, segment, segment);
            if (mFollowCallback != null)
            {
                mFollowCallback(this, routeEvent);
            }
            Notify(happened, segment, routeEvent);
        }

        // Leaving a world: the routes its objects were following end with it (a loaded game's objects may take their ids).
        internal static void DropWorld()
        {
            sFollowing.Clear();
            sActiveRoutes.Clear();
        }

        internal static void UpdateFollowers()
        {
            foreach (Route route in new List<Route>(sFollowing))
            {
                route.Advance();
            }
        }

        private void Advance()
        {
            float step = GameUtils.IsPaused() ? 0f : mSpeedPerTick * GameUtils.GetGameTimeScale();
            ObjectGuid follower = Follower != null ? Follower.ObjectId : ObjectGuid.InvalidObjectGuid;
            // Every travelling-event interval (seconds, as the follower set it) of following, the follower hears where it is.
            object interval = GetSetting("TravellingEventInterval", follower);
            if (interval != null && ++mTicksSinceTravellingEvent >= (float)interval * StopWatch.kTicksPerSecond)
            {
                mTicksSinceTravellingEvent = 0;
                Raise(RouteEvent.tEventType.TravellingEvent, "Travelling", Objects.GetPosition(follower), mCurrentSegment);
            }
            while (step > 0f && IsFollowing)
            {
                Vector3[] segment = mCurrentSegment < FollowedSegments() ? Segment(mCurrentSegment) : null;
                if (segment == null)
                {
                    sFollowing.Remove(this);
                    Raise(RouteEvent.tEventType.kEventTypeAtDestination, "Ended", GetDestPoint(), LastSegment);
                    Stop(StopMode.StopNow);
                    return;
                }
                Vector3 position = Objects.GetPosition(follower);
                Vector3 toEnd = segment[1] - position;
                float left = toEnd.Length();
                if (left > step)
                {
                    Vector3 direction = toEnd / left;
                    // The follower slides in a straight line by setting its position, with no
                    // animation, collision or avoidance of other sims, unlike the engine's
                    // locomotion.
                    Objects.SetPosition(follower, position + direction * step);
                    Objects.SetForward(follower, direction);
                    mDistanceTravelled += step;
                    Notify("Moved", mCurrentSegment, new RouteEvent(RouteEvent.tEventType.TravellingEvent, position + direction * step, GetPlanStartPoint(), direction, mDistanceTravelled, GetDistanceRemaining() - (segment[1] - segment[0]).Length() + (left - step), follower, mCurrentSegment, mCurrentSegment));
                    return;
                }
                Objects.SetPosition(follower, segment[1]);
                mDistanceTravelled += left;
                step -= left;
                uint done = mCurrentSegment++;
                int changes = mDestinationChanges;
                Raise(RouteEvent.tEventType.kEventTypeSegmentComplete, "SegmentComplete", segment[1], done);
                // A segment callback that changed the destinations, so that the route's end is none of them, has the route go
                // on from here to the new ones.
                if (changes != mDestinationChanges && IsFollowing && !IsDestinationPoint(GetDestPoint()))
                {
                    PlanFromPoint(segment[1]);
                }
                if (mCurrentSegment <= LastSegment && Segment(mCurrentSegment) != null)
                {
                    Notify("EnteringSegment", mCurrentSegment, new RouteEvent(RouteEvent.tEventType.TravellingEvent, segment[1], GetPlanStartPoint(), Vector3.Zero, mDistanceTravelled, GetDistanceRemaining(), follower, mCurrentSegment, mCurrentSegment));
                }
            }
        }

        private bool IsDestinationPoint(Vector3 point)
        {
            foreach (RouteDestination destination in mDestinations)
            {
                if (destination.GetGoalPoint(point).IsSimilarTo(point))
                {
                    return true;
                }
            }
            return false;
        }

        // The engine follows the paths before a portal, the portal path and those after it each as a sub-path of their own, so
        // the gameplay's own action for the next one takes over there.
        private uint FollowedSegments()
        {
            uint count = 0u;
            for (int p = 0; p < mPaths.Count; p++)
            {
                count += (uint)(mPaths[p].Points.Length - 1);
                if (p + 1 < mPaths.Count && (mPaths[p].Data.PathType == PathType.Portal || mPaths[p + 1].Data.PathType == PathType.Portal))
                {
                    break;
                }
            }
            return count;
        }

        public void Dispose()
        {
            if (!mDisposed)
            {
                mDisposed = true;
                Stop(StopMode.StopNow);
                mCallbacks.Clear();
            }
        }

        // Engine-wide routing state: portals, footprints and per-object routing settings, kept as handed in.
        private static void Remember(string name, ObjectGuid id, object value)
        {
            sEngineSettings[name + ":" + id.Value] = value;
        }

        public static object GetSetting(string name, ObjectGuid id)
        {
            object value;
            return sEngineSettings.TryGetValue(name + ":" + id.Value, out value) ? value : null;
        }

        /// <summary>
        /// Portals are kept only for GetPortals and RemovePortals. No plan here routes through
        /// them, whereas the engine's planner takes sims through portals such as stairs. Portal
        /// handles draw on the same counter as route handles.
        /// </summary>
        public static PortalHandle AddPortal(ObjectGuid owner, Vector3 entry, Vector3 exit, float cost, PortalType type, RoutePortalFlags flags, CASAGSAvailabilityFlags availability)
        {
            PortalHandle handle = new PortalHandle(sNextHandle++, owner, entry, exit, cost, type, flags, availability);
            List<PortalHandle> list;
            if (!sPortals.TryGetValue(owner.Value, out list))
            {
                sPortals[owner.Value] = list = new List<PortalHandle>();
            }
            list.Add(handle);
            return handle;
        }

        public static void AddPortalLocationVariation(ObjectGuid owner, PortalHandle portal, Vector3 entryStart, Vector3 entryEnd, Vector3 exitStart, Vector3 exitEnd, CASAGSAvailabilityFlags availability)
        {
            portal.Variations.Add(new Vector3[] { entryStart, entryEnd, exitStart, exitEnd });
        }

        /// <summary>
        /// The cost and the age-gender flags are only recorded. The engine's planner weighs the
        /// cost when choosing a portal and lets the flags limit who may use it.
        /// </summary>
        public static void SetPortalCost(ObjectGuid owner, float cost) { Remember("PortalCost", owner, cost); }
        public static void SetPortalAgeGenderFlags(ObjectGuid owner, uint flags) { Remember("PortalAgeGenderFlags", owner, flags); }

        public static void RemovePortals(ObjectGuid owner)
        {
            sPortals.Remove(owner.Value);
        }

        public static PortalHandle[] GetPortals(ObjectGuid owner)
        {
            List<PortalHandle> list;
            return sPortals.TryGetValue(owner.Value, out list) ? list.ToArray() : new PortalHandle[0];
        }

        private static void AddNamedPortals(ObjectGuid owner, PortalType type)
        {
            Vector3 position = Objects.GetPosition(owner);
            AddPortal(owner, position, position, 1f, type, RoutePortalFlags.None, CASAGSAvailabilityFlags.All);
        }

        public static void AddPoolPortals(ObjectGuid owner)
        {
            AddNamedPortals(owner, PortalType.Pool);
        }

        public static void AddPlatformPortals(ObjectGuid owner)
        {
            AddNamedPortals(owner, PortalType.Platform);
        }

        public static void AddStairPortals(ObjectGuid owner)
        {
            AddNamedPortals(owner, PortalType.Stairs);
        }

        public static void AddWaterSlidePortals(ObjectGuid owner)
        {
            AddNamedPortals(owner, PortalType.WaterSlide);
        }

        public static void AddDivingBoardPortals(ObjectGuid owner)
        {
            AddNamedPortals(owner, PortalType.DivingBoard);
        }

        public static void SetOceanPortalOwner(ObjectGuid owner)
        {
            sEngineSettings["OceanPortalOwner"] = owner;
        }

        public static void SetPortalLockStatus(ulong lotId, bool locked)
        {
            sEngineSettings["PortalLock:" + lotId] = locked;
        }

        public static void MarkRoomForUpdate(ulong lotId, int roomId)
        {
            sEngineSettings["RoomUpdate:" + lotId + ":" + roomId] = true;
        }

        /// <summary>
        /// Footprints are stored but nothing plans around them, so routes here cross areas that the
        /// engine's planner avoids or penalises. The highImpassable, isPrivate and dynamic
        /// arguments are ignored.
        /// </summary>
        public static bool AddDiscourageFootprint(ulong id, Vector3[] vertices, bool highImpassable, bool isPrivate)
        {
            sFootprints[id] = vertices;
            return true;
        }

        public static bool AddDiscourageFootprint(ulong id, Vector3[] vertices, bool highImpassable, bool isPrivate, bool dynamic)
        {
            return AddDiscourageFootprint(id, vertices, highImpassable, isPrivate);
        }

        public static bool RemoveDiscourageFootprint(ulong id)
        {
            return sFootprints.Remove(id);
        }

        public static void AddPrivateFootprint(ulong id, Vector3[] vertices, bool isBoat)
        {
            sFootprints[id] = vertices;
        }

        public static void RemovePrivateFootprint(ulong id)
        {
            sFootprints.Remove(id);
        }

        public static Rect GetDynamicAvoidanceFootprintRectForAgeSpecies(CASAgeGenderFlags ageSpecies)
        {
            float half = FootprintHalfSize(ageSpecies);
            return new Rect(-half, -half, half, half);
        }

        public static Rect GetFootBoundaryRectForAgeSpecies(CASAgeGenderFlags ageSpecies)
        {
            float half = FootprintHalfSize(ageSpecies) * 0.5f;
            return new Rect(-half, -half, half, half);
        }

        private static float FootprintHalfSize(CASAgeGenderFlags ageSpecies)
        {
            CASAgeGenderFlags species = ageSpecies & CASAgeGenderFlags.SpeciesMask;
            if (species == CASAgeGenderFlags.Horse)
            {
                return 0.9f;
            }
            if (species != CASAgeGenderFlags.Human && species != CASAgeGenderFlags.None)
            {
                return 0.4f;
            }
            return (ageSpecies & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child)) != 0 ? 0.25f : 0.35f;
        }

        /// <summary>
        /// This always gives OkToIdleHere in this stub, whatever is near the object, unlike the
        /// engine, whose answer depends on the object's surroundings.
        /// </summary>
        public static RouteIsOkToIdleFlags IsOkToIdleAtCurrentLocation(ObjectGuid id, ulong[] ignore, float radius, CASAgeGenderFlags ageGenderSpecies)
        {
            return RouteIsOkToIdleFlags.OkToIdleHere;
        }

        /// <summary>
        /// This always gives NotBlocked in this stub, even with a sim or an object in the slot,
        /// where the engine reports a blocked slot.
        /// </summary>
        public static BlockedStatus IsSlotUnobstructed(ObjectGuid actor, ObjectGuid owner, uint slot, bool checkForSims, RouteOption options, ObjectGuid objectToIgnore, CASAgeGenderFlags ageGenderSpecies, bool isExitSlot)
        {
            return BlockedStatus.NotBlocked;
        }

        public static BlockedStatus IsSlotUnobstructed(ObjectGuid actor, ObjectGuid owner, Slot slot, bool checkForSims, RouteOption options, ObjectGuid objectToIgnore, CASAgeGenderFlags ageGenderSpecies, bool isExitSlot)
        {
            return IsSlotUnobstructed(actor, owner, (uint)slot, checkForSims, options, objectToIgnore, ageGenderSpecies, isExitSlot);
        }

        /// <summary>
        /// This always gives NotBlocked in this stub, even through a wall, unlike the engine, which
        /// tests the line between the two points against routing blockers.
        /// </summary>
        public static BlockedStatus RoutingBlockerCheck2d(Vector3 from, Vector3 to, RouteOption options, ObjectGuid owner, ObjectGuid ignore, CASAgeGenderFlags ageGenderSpecies)
        {
            return BlockedStatus.NotBlocked;
        }

        public static bool IsObjectRouting(ObjectGuid id, ref Vector3 destination, ref Vector3 routingDestination)
        {
            Route route;
            if (!sActiveRoutes.TryGetValue(id.Value, out route))
            {
                return false;
            }
            destination = route.PlanResult.mDestination;
            routingDestination = route.GetDestPoint();
            return true;
        }

        /// <summary>
        /// Sims are set on a circle around the anchors' centre, with no check of walls, objects or
        /// each other, and the result is always success. The engine's placement looks for free
        /// spots and can fail.
        /// </summary>
        public static bool PlaceGroupSocial(ulong[] anchorIds, ulong[] movingIds, out Vector3[] positions, out Vector3[] forwards, float separation)
        {
            Vector3 center = Vector3.Zero;
            foreach (ulong id in anchorIds)
            {
                center += Objects.GetPosition(new ObjectGuid(id));
            }
            center = anchorIds.Length > 0 ? center / anchorIds.Length : center;
            // One place a sim, the anchors first (where they stand, facing the middle), then the moving sims round them.
            positions = new Vector3[anchorIds.Length + movingIds.Length];
            forwards = new Vector3[anchorIds.Length + movingIds.Length];
            for (int i = 0; i < anchorIds.Length; i++)
            {
                positions[i] = Objects.GetPosition(new ObjectGuid(anchorIds[i]));
                Vector3 toCenter = center - positions[i];
                forwards[i] = toCenter.LengthSqr() > 0f ? toCenter.Normalize() : Vector3.UnitZ;
            }
            for (int i = 0; i < movingIds.Length; i++)
            {
                double angle = 2.0 * Math.PI * (i + 1) / (movingIds.Length + anchorIds.Length);
                Vector3 offset = new Vector3((float)Math.Sin(angle), 0f, (float)Math.Cos(angle)) * separation;
                positions[anchorIds.Length + i] = center + offset;
                forwards[anchorIds.Length + i] = -offset / Math.Max(separation, 0.0001f);
            }
            return true;
        }

        public static void CreateRouteToNaturalWaterBody(bool hitOnLot, Route route, Vector3 target, Vector3[] candidates, ulong lotId, LotLocation lotLocation, NaturalWaterBodyTest test)
        {
            Vector3 best = target;
            if (candidates != null)
            {
                foreach (Vector3 candidate in candidates)
                {
                    if (test == null || test(candidate, target))
                    {
                        best = candidate;
                        break;
                    }
                }
            }
            route.PlanToPoint(best);
        }

        /// <summary>
        /// The object jumps straight to the exit position and AnimationStarted is still reported,
        /// but no stair animation plays. In the engine the sim climbs the stairs.
        /// </summary>
        public static StairTraversalResult StartStairTraversal(ulong id, PortalRoutingSpec spec, RouteAnimationSpec animationSpec)
        {
            Objects.SetPosition(new ObjectGuid(id), spec.ExitPosition);
            return StairTraversalResult.AnimationStarted;
        }

        /// <summary>
        /// Both stations are ignored: the object's current position and world +Z come back. The
        /// engine gives a point and heading on the rail path between the stations.
        /// </summary>
        public static void GetPositionAndOrientationForRailPath(ObjectGuid id, int startStation, int endStation, out Vector3 position, out Vector3 direction)
        {
            position = Objects.GetPosition(id);
            direction = Vector3.UnitZ;
        }

        public static bool CanTransitionWalkstyle(uint fromState, uint toState, CASAgeGenderFlags ageSpecies)
        {
            return fromState != toState;
        }

        /// <summary>
        /// This is a fixed 1 for every object and spec here, where the engine derives the distance
        /// from the locomotion animation.
        /// </summary>
        public static float CalculateMinimumDistanceForLocomotionAnimSpec(ObjectGuid id, RouteAnimationSpec spec)
        {
            return 1f;
        }

        /// <summary>
        /// These setters only record their values. Of them, only the travelling-event interval is
        /// read back, by Advance. Car speeds, avoidance, steering and the rest change nothing in
        /// this stub, while the engine applies them to the object's movement.
        /// </summary>
        public static void SetIsPlayerObject(ObjectGuid id, bool value) { Remember("IsPlayerObject", id, value); }
        public static void SetFadePriority(ObjectGuid id, uint priority) { Remember("FadePriority", id, priority); }
        public static void SetDebugIdentifier(ObjectGuid id, string name) { Remember("DebugIdentifier", id, name); }
        public static void SetRouteSoundSpec(ObjectGuid id, RouteSoundSpec spec) { Remember("RouteSoundSpec", id, spec); }
        public static void SetCarSpeed(ObjectGuid id, float speed) { Remember("CarSpeed", id, speed); }
        public static void SetCarAcceleration(ObjectGuid id, float acceleration) { Remember("CarAcceleration", id, acceleration); }
        public static void SetCarSpeedGlobalMultiplier(float multiplier) { sEngineSettings["CarSpeedGlobalMultiplier"] = multiplier; }
        public static void SetMinimumDistanceForCarTravel(float distance) { sEngineSettings["MinimumDistanceForCarTravel"] = distance; }
        public static void SetMinimumDistanceForBoatTravel(float distance) { sEngineSettings["MinimumDistanceForBoatTravel"] = distance; }
        public static void SetTravellingEventInterval(ObjectGuid id, float interval) { Remember("TravellingEventInterval", id, interval); }
        public static void SetAvoidanceFieldSmoothing(ObjectGuid id, float value) { Remember("AvoidanceFieldSmoothing", id, value); }
        public static void SetAvoidanceFieldRangeScale(ObjectGuid id, float value) { Remember("AvoidanceFieldRangeScale", id, value); }
        public static void SetAvoidanceFieldUseAdvancedAvoidance(ObjectGuid id, bool value) { Remember("AdvancedAvoidance", id, value); }
        public static void SetAvoidanceFieldForSnorkeling(ObjectGuid id) { Remember("Snorkeling", id, true); }
        public static void ResetAvoidanceFieldForSnorkeling(ObjectGuid id) { Remember("Snorkeling", id, false); }
        public static void SetShouldHandleObstructionsEncountered(ObjectGuid id, bool value) { Remember("HandleObstructions", id, value); }
        public static void SetSteeringOption(ObjectGuid id, SteeringOptions option, bool on) { Remember("Steering" + option, id, on); }
        public static void ResetSteering(ObjectGuid id) { Remember("SteeringReset", id, true); }
        public static void ForcePlayWeatherEffectForTerrainType(ObjectGuid id, WeatherTerrainType type) { Remember("WeatherTerrainType", id, type); }
        public static void InitPairedAvoidance(ObjectGuid a, ObjectGuid b, CASAgeGenderFlags ageGenderSpecies) { Remember("PairedAvoidance", a, b); }
        public static void ShutdownPairedAvoidance(ObjectGuid a, ObjectGuid b, CASAgeGenderFlags ageGenderSpecies) { Remember("PairedAvoidance", a, null); }
    }
}
