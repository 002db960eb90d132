/*
 * Defines a windsurfing board: a single-seat boat that a sim carries in inventory, launches into
 * the ocean, sails along a roaming path, and then parks again. The nested GoWindsurfing
 * interaction picks or creates a board, routes the sim to the chosen ocean point, places the board
 * and seats the sim, and sails a path cut into fixed-length segments; at each segment it may swap
 * in a trick or fall walk style. Route hooks on the board time the ride and turn it into
 * Windsurfing skill points. The board swaps between in-use, floor and wall models, keeping its
 * design patterns and turning on the matching footprint. Adult and child subclasses differ only in
 * model name and allowed age.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.EventSystem;
using ResourceKey = Sims3.SimIFace.ResourceKey;
using RouteEvent = Sims3.SimIFace.RouteEvent;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Routing;
using Sims3.Metadata;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class WindSurfboard : BoatSingleOccupancy, IViewable
    {
        #region Tuning
        /// <summary>
        /// Indexed directly by Windsurfing skill level, so its 11 entries cover levels 0 through 10
        /// and the level must stay in that range. Level 0 gives a 5% chance per segment.
        /// </summary>
        [Tunable, TunableComment("Range: 0-1.0; Chance of performing a trick during each route segment of GoWindsurfing interaction per windsurfing skill level.")]
        public static float[] kPerformTrickChances = new float[] { 
                /*beginner*/ .05f,  
                .1f, 
                .15f, 
                .2f, 
                .3f, 
                .4f, 
                .5f, 
                .6f, 
                .7f, 
                /*ok*/ .8f, 
                /*ninja*/ .9f};

        /// <summary>
        /// Read at the same skill-level index as kPerformTrickChances, and only after that roll has
        /// already chosen to try a trick.
        /// </summary>
        [Tunable, TunableComment("Range: 0-1.0; Chance of succeeding when performing a trick per level of windsurfing skill.")]
        public static float[] kSucceedTrickChances = new float[] { 
                /*beginner*/ .25f, // 1
                .25f,            // 2
                .25f,            // 3
                .5f,             // 4
                .5f,             // 5
                .5f,             // 6
                .5f,             // 7
                .75f,            // 8
                /*ok*/ .9f,      // 9 
                .95f,            // 10
                /*ninja*/ 1f};     // 11

        /// <summary>
        /// Multiplied by the hours between route start and PostScriptAdaptorRoute; for example, a
        /// 1.5 hour ride gives 200 × 1.5 = 300 points.
        /// </summary>
        [Tunable, TunableComment("Unit: skill points / hour; Amount of Windsurfing skill a sim gains per hour when using the WindSurfBoard to route.")]
        public static float kSkillPointsPerHour = 200f;

        [Tunable, TunableComment("Unit: Sim meters; Min view distance when sims route to view the surf board.")]
        public static float kViewMinDist = 2f;

        [Tunable, TunableComment("Unit: Sim meters; Max view distance when sims route to view the surf board.")]
        public static float kViewMaxDist = 4f;

        #endregion

        #region Constants

        /// <summary>
        /// Prefix that LocalizeString puts in front of every key passed to it.
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay/Objects/HobbiesSkills/WindSurfboard:";

        #endregion

        #region Properties

        /// <summary>
        /// The constructor and SetModelAndSlurp build model and footprint names from this;
        /// subclasses override it.
        /// </summary>
        protected virtual string BaseModelName
        {
            get
            {
                return "windsurfingBoardAdult";
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Set by GoWindsurfing while it owns the ride, so the route-finished hooks leave the sim
        /// aboard; Cleanup sets it back to false.
        /// </summary>
        protected bool mStayInBoatAfterRoute = false;
        /// <summary>
        /// Returned by both walk-style getters, so changing it during a ride changes the board and
        /// rider animation once the steering adaptor is forced to refresh.
        /// </summary>
        protected Sim.WalkStyle mCurrentWalkStyle = Sim.WalkStyle.BoatWindSurfBoard;
        /// <summary>
        /// Kept at long.MaxValue when no ride is being timed, so the elapsed time comes out
        /// negative and GiveSkillTrackedPoints awards nothing.
        /// </summary>
        protected long mRouteBeginTicks = long.MaxValue; // used to track skill gained per route

        /// <summary>
        /// Remembers the last hand-tool placement mode, so the later model-change callbacks know
        /// whether to choose the wall or the floor model.
        /// </summary>
        bool mbHandToolPlacementOnWall = false;

        /// <summary>
        /// Name hashes set once in the constructor; UpdateFootprint turns exactly one of these
        /// three on at a time.
        /// </summary>
        private uint mFloorFootprint;
        private uint mWallFootprint;
        private uint mInUseFootprint;

        /// <summary>
        /// Starts as InUse; RefreshModel briefly sets it to None so the model gets reapplied.
        /// </summary>
        protected WindSurfboardModelState mCurrentModelState = WindSurfboardModelState.InUse;
        
        #endregion
        #region WindSurfBoardInteractions

        /// <summary>
        /// Sails the sim on a board over open ocean from a point clicked in the world, and owns the
        /// board for the length of the ride.
        /// </summary>
        public sealed class GoWindsurfing : TerrainInteraction, ITransitionForcesGetOutIntoWater 
        {
            /// <summary>
            /// Passed to CreateRoamingBoatPath to set how long the open sailing path is.
            /// </summary>
            [Tunable, TunableComment("The path length tuning for roaming (open) paths. (Waterskiing version)")]
            private static GameObject.RunAroundPathLengthTuning kPathLengthTuningRoamingWaterskiing = new GameObject.RunAroundPathLengthTuning();

            public static readonly InteractionDefinition Singleton = new GoWindsurfing.Definition();

            /// <summary>
            /// The typed Test always passes; the real checks are in the parameter overload.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Terrain, GoWindsurfing>
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                 /// <summary>
                 /// Allows only a clicked point that is camera-routable, hits the ocean and lies on
                 /// a world lot; after that the base test decides.
                 /// </summary>
                 public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                 {
                    GameObjectHit hit = parameters.Hit;
                    Vector3 vector = hit.mPoint;
                    if (!World.IsCameraRoutable(vector.x, vector.z))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    if (hit.mType != GameObjectHitType.Ocean)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    Lot lotAtPoint = LotManager.GetLotAtPoint(vector);
                    if (lotAtPoint == null || !lotAtPoint.IsWorldLot)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                 }
            }

            /// <summary>
            /// Binds the acting sim, so a method group with the item-test signature can be passed
            /// to Inventory.Find.
            /// </summary>
            [Persistable(false)]
            private class ValidSurfboardHelper
            {
                private Sim mSim;

                public ValidSurfboardHelper(Sim a)
                {
                    mSim = a;
                }

                public bool CanUseNow(WindSurfboard board)
                {
                    // Accepts a board that is not in use and that the sim may use as an owned
                    // vehicle.
                    return !board.InUse && board.OwnableCarCanBeUsedBy(mSim, false);
                }

                public bool CanUseNowItemTest(IGameObject obj, object data)
                {
                    WindSurfboard board = obj as WindSurfboard;
                    return board != null && CanUseNow(board);
                }
            }

            /// <summary>
            /// Tessellation length of the sailing path, and also the minimum distance between
            /// walk-style changes.
            /// </summary>
            const float kTrickDistance = 20f;
            /// <summary>
            /// Distance remaining on the path when the walk style was last changed; the segment
            /// callback compares against it.
            /// </summary>
            float mLastWalkstyleChangeDistance;

            public WindSurfboard mBoard;
            /// <summary>
            /// True only when Run made the board out of the world instead of taking it from
            /// inventory, so Cleanup knows to destroy it.
            /// </summary>
            bool mCreatedBoard;

            /// <summary>
            /// Set when the fall animation unparents the sim mid-path; Run then leaves the sim
            /// swimming instead of getting out normally.
            /// </summary>
            bool mFailTrickFinish;

            // randomly choose a trick walkstyle
            static readonly Sim.WalkStyle[] kTrickWalkStyles = new Sim.WalkStyle[]
            {
                Sim.WalkStyle.BoatWindSurfBoardTrick1,
                Sim.WalkStyle.BoatWindSurfBoardTrick2,
                Sim.WalkStyle.BoatWindSurfBoardTrick3,
                Sim.WalkStyle.BoatWindSurfBoardTrick4
            };
            #region Overrides of V2Interaction

            public override ThumbnailKey GetIconKey()
            {
                // Icon taken from the windsurfing expansion's resource group.
                ResourceKey windsurfIconKey = ResourceKey.CreatePNGKey("w_go_windsurfing", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10));
                ThumbnailKey windsurfThumb = new ThumbnailKey(windsurfIconKey, ThumbnailSize.Medium);
                return windsurfThumb;
            }

            protected override bool Run()
            {
                // The helper is used only for the inventory search below; it is cleared right
                // after.
                ValidSurfboardHelper helper = new ValidSurfboardHelper(Actor);

                // First choice is the preferred boat, but only if it is a free windsurf board held
                // in the sim's own inventory.
                if (mBoard == null)
                {
                    //check for owned / preferred
                    IOwnableVehicle preferredBoat = Actor.GetPreferredBoat();
                    if (preferredBoat is WindSurfboard &&
                        !preferredBoat.InUse &&
                        !preferredBoat.PendingUse &&
                        Actor.Inventory.Contains(preferredBoat))
                    {
                        mBoard = preferredBoat as WindSurfboard;
                    }
                }
                if (mBoard == null)
                {
                    mBoard = Actor.Inventory.Find<WindSurfboard>(helper.CanUseNowItemTest);
                }
                helper = null;

                // No usable board was found, so a temporary one is made for the sim's age group;
                // the child model goes to children and the regular board to everyone else.
                if (mBoard == null)
                {
                    mCreatedBoard = true;

                    if (Actor.SimDescription.Child)
                    {
                        mBoard = GlobalFunctions.CreateObjectOutOfWorld("BoatWindsurfBoardChild", ProductVersion.EP10) as WindSurfboard;
                    }
                    else
                    {
                        mBoard = GlobalFunctions.CreateObjectOutOfWorld("BoatWindsurfBoard", ProductVersion.EP10) as WindSurfboard;
                    }
                }

                if (mBoard == null)
                {
                    return false;
                }

                // The sim leaves any grouping situation before sailing off alone.
                if (Actor.IsInGroupingSituation())
                {
                    GroupingSituation.RemoveSimFromGroupSituation(Actor);
                }

                // if on boat and not driver, get off using animation
                SittingInBoat currentlySitting = Actor.Posture as SittingInBoat;
                // A passenger in another boat is first taken out into the water; if that
                // interaction can't be made or is cancelled, Run fails.
                if (currentlySitting != null)
                {
                    Boat boatSitting = currentlySitting.Container as Boat;
                    if (boatSitting != null && boatSitting.Driver != Actor)
                    {
                        InteractionInstance specialInteraction = Boat.GetOutOfBoat.GetOutIntoWaterSingleton.CreateInstance(boatSitting, Actor, GetPriority(), Autonomous,
                            false);
                        if (specialInteraction != null)
                        {
                            if (!specialInteraction.RunInteraction())
                            {
                                // canceled, die
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                // route to destination
                mBoard.mStayInBoatAfterRoute = true;
                // Indoor cross-domain routing and partial routes both let the sim start from
                // almost anywhere and still get near the water.
                Route route = Actor.CreateRoute();
                route.SetOption(Route.RouteOption.AllowCrossDomainBuildIndoors, true);
                route.SetOption2(Route.RouteOption2.AllowPartialRoutes, true);

                currentlySitting = Actor.Posture as SittingInBoat;
                // Boat routing is used when the sim is already seated in a boat, or when the
                // destination is farther than the boat threshold (the squared lengths are
                // compared, so no square root is needed).
                if (currentlySitting != null ||
                    ((Actor.Position - Destination).LengthSqr() > (Boat.kDistanceToDestinationSoSimWillBoat * Boat.kDistanceToDestinationSoSimWillBoat)))
                {
                    route.SetOption2(Route.RouteOption2.DoBoatRoute, true);
                }

                // Any end point within 5 meters of the clicked spot counts as arrival.
                route.PlanToPointRadialRange(Destination, 0f, 5f); 
                if (!Actor.DoRoute(route))
                {
                    return false;
                }

                // if on boat and not driver (you may already have been placed in driver seat), get off using animation
                currentlySitting = Actor.Posture as SittingInBoat;
                // After arriving, the sim may be sitting in a boat even as driver, so this step
                // gets out into the water whatever the seat.
                if (currentlySitting != null)
                {
                    Boat boatSitting = currentlySitting.Container as Boat;
                    if (boatSitting != null)
                    {
                        InteractionInstance specialInteraction = Boat.GetOutOfBoat.GetOutIntoWaterSingleton.CreateInstance(boatSitting, Actor, GetPriority(), Autonomous,
                            false);
                        if (specialInteraction != null)
                        {
                            if (!specialInteraction.RunInteraction())
                            {
                                // canceled, die
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                Vector3 pos;
                Vector3 forward;

                bool boardNeedsPositioning = false;

                // if not in inventory, board wont be near, run a route to it and place it in world
                if (Actor.Parent != mBoard)
                {
                    // A board that is not the sim's parent is not in the water yet, so a spot is
                    // searched around the sim with the given depth bounds.
                    World.FindGoodLocationParams params1 = new World.FindGoodLocationParams(Actor.Position);
                    if (!GlobalFunctions.FindGoodLocationOnWorldAtCustomDepth(mBoard, params1, 3f, 999f, out pos, out forward))
                        return false;

                    // Snaps the launch point to the sea surface.
                    pos.y = World.GetSeaLevel();
                    boardNeedsPositioning = true;
                }
                else
                {
                    pos = mBoard.Position;
                    forward = mBoard.ForwardVector;
                }

                bool finishedPath = false;

                // Lets the board roam freely on the ocean as a boat route, and accepts a partial
                // path.
                const Route.RouteOption2 roamingChoice = Route.RouteOption2.AllowRoamingInOceanOrSim | Route.RouteOption2.DoBoatRoute |
                                                        Route.RouteOption2.AllowPartialRoutes; 

                // Planned from the launch point and heading, before the board is taken out of
                // inventory, so a failed plan leaves the board where it is.
                Route roamingBoatPath = mBoard.CreateRoamingBoatPath(kPathLengthTuningRoamingWaterskiing, null, 0ul, (ulong)roamingChoice, pos, forward);

               

                if (roamingBoatPath.PlanResult.Succeeded())
                {
                    // Only a board that has just been launched is pulled out of its inventory,
                    // placed (which switches to the in-use model), and given the sim as driver.
                    // The fades hide the jump onto the board.
                    if (boardNeedsPositioning)
                    {
                        // Finally officially park the boat on the work by placing it out of inventory
                        ItemComponent itemComponent = mBoard.ItemComp as ItemComponent;
                        if (itemComponent != null && itemComponent.InventoryParent != null)
                        {
                            itemComponent.InventoryParent.RemoveByForce (mBoard);
                        }

                        mBoard.PlaceAt(pos, forward, Actor);

                        Actor.FadeOut(true, 0.5f, null);
                        mBoard.PutInDriver(Actor);

                        Actor.FadeIn(true, 0.5f);
                    }

                    BeginCommodityUpdates();

                    // Cutting the path into 20 meter segments makes the segment-complete callback
                    // fire often enough to roll for tricks.
                    roamingBoatPath.Tesselate(kTrickDistance);
                    roamingBoatPath.RegisterCallback(WindSurfingRouteCallback, RouteCallbackType.Boat,
                                                     RouteCallbackConditions.SegmentComplete);

                    // Starting the mark at the full path length means the first style roll happens
                    // after about 20 meters of sailing.
                    mLastWalkstyleChangeDistance = roamingBoatPath.GetDistanceRemaining();

                    // Animation events from the board's clips drive the fall sequence handled in
                    // OnWindSurfingXEvent.
                    roamingBoatPath.RegisterCallback(OnWindSurfingXEvent, RouteCallbackType.Boat,
                                                     RouteCallbackConditions.AnimationTriggeredEvent);

                    // The board, not the sim, follows the path; the sim rides along through
                    // IsSlaveRoute.
                    finishedPath = mBoard.DoRoute(roamingBoatPath);

                    roamingBoatPath.UnregisterCallback(OnWindSurfingXEvent);

                    EndCommodityUpdates(finishedPath);
                }
                else
                {
                    Actor.PlayRouteFailure(mBoard);
                }

                if (finishedPath)
                {
                    EventTracker.SendEvent(EventTypeId.kGoneWindsurfing, Actor, mBoard);
                }

                // After a fall the sim is no longer parented to the board, so it is put into an
                // ocean swimming posture with its default pose. The board then lets go of the sim
                // and parks.
                if (mFailTrickFinish)
                {
                    // put sim where the board was and route into the water, set a timer to fade them out and go back to inventory
                    SwimmingInPool swimmingInPoolPosture = new SwimmingInPool(Ocean.Singleton, Actor);
                    Actor.Posture = swimmingInPoolPosture;
                    Actor.RequestWalkStyle(Sim.WalkStyle.SwimInPool);
                    swimmingInPoolPosture.StartSwimmingUpdates(false);

                    ResourceKey posePieceKey = Actor.GetDefaultPoseResourceKey(swimmingInPoolPosture);
                    Animation.PlayAnimation(Actor.ObjectId, 10000u, posePieceKey);

                    mBoard.ReleaseSim(Actor, false);
                    mBoard.Park(null, Actor);
                }
                else
                {
                    // The force flag gets the sim off even though mStayInBoatAfterRoute is still
                    // true.
                    mBoard.GetOutAndPark(true, true);
                }

                return finishedPath;
            }

            /// <summary>
            /// Runs after each tessellated segment. A new style is rolled only while more than 20 m
            /// remain and at least 20 m have passed since the last change. For example, with the
            /// last change at 100 m and 75 m left, 25 &gt; 20 triggers a roll. If no boat steering
            /// adaptor is found, the mark stays put and the check runs again on the next segment.
            /// </summary>
            void WindSurfingRouteCallback(Route r, RouteEvent re)
            {
                float dist = r.GetDistanceRemaining();
                if (dist > kTrickDistance)
                {
                    if (((mLastWalkstyleChangeDistance - dist) > kTrickDistance))
                    {
                        mBoard.mCurrentWalkStyle = DecideWalkStyle();
                        FollowRouteAction frAction = mBoard.RoutingComponent.GetCurrentRouteAction() as FollowRouteAction;
                        if (frAction != null)
                        {
                            BoatSteeringAdaptor bsAdaptor = frAction.SteeringAdaptor as BoatSteeringAdaptor;
                            if (bsAdaptor != null)
                            {
                                bsAdaptor.ForceUpdateWalkStyle(r);
                                mLastWalkstyleChangeDistance = dist;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Handles only three event codes from the animation; any other code is ignored.
            /// </summary>
            void OnWindSurfingXEvent(Route r, RouteEvent re)
            {
                switch(re.Data)
                {
                    case 101: // Sim UnParents
                        if (mBoard != null && Actor != null)
                        {
                            Actor.UnParent(mBoard.Position, mBoard.ForwardVector);
                            mFailTrickFinish = true; // needed because we killed the path
                        }
                        break;
                    case 102: // Board fades away
                        if (mBoard != null)
                        {
                            mBoard.FadeOut(false, false);
                        }
                        break;
                    case 103: // Facepalm
                        if (Actor != null)
                        {
                            EventTracker.SendEvent(EventTypeId.kFellOffBoard, Actor, mBoard);
                        }
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Rolls twice at the sim's skill level: first whether to try a trick, then whether it
            /// succeeds. At level 3, 20% of segments try a trick and half of those succeed, so
            /// about 10% get a random trick style and 10% the fail style. The other 80% keep plain
            /// sailing.
            /// </summary>
            Sim.WalkStyle DecideWalkStyle()
            {
                Sim.WalkStyle style = Sim.WalkStyle.BoatWindSurfBoard;
                int currentSkill = Actor.SkillManager.GetSkillLevel(SkillNames.Windsurfing);

                if (currentSkill >= 0 && RandomUtil.RandomChance01(kPerformTrickChances[currentSkill]))
                {
                    if (RandomUtil.RandomChance01(kSucceedTrickChances[currentSkill]))
                    {
                        style = RandomUtil.GetRandomObjectFromList<Sim.WalkStyle>(kTrickWalkStyles);
                    }
                    else
                    {
                        style = Sim.WalkStyle.BoatWindSurfBoardFail; //1st walkstyle
                                                  
                    }
                }

                return style;
            }

            #region Overrides of GoGoWindsurfing

            /// <summary>
            /// A board made for this ride is destroyed; a borrowed board has its walk style and
            /// stay-aboard flag reset, so later ordinary routes behave normally.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();

                if (mBoard != null)
                {
                    if (mCreatedBoard)
                    {
                        mBoard.Destroy();
                    }
                    else
                    {
                        mBoard.mCurrentWalkStyle = Sim.WalkStyle.BoatWindSurfBoard;
                        mBoard.mStayInBoatAfterRoute = false;
                    }

                    mBoard = null;
                }
            }

            #endregion

            #endregion

        }

        #endregion

        #region constructors

        /// <summary>
        /// BaseModelName is virtual, so these hashes use the subclass names even while the base
        /// constructor runs.
        /// </summary>
        public WindSurfboard()
        {
            mFloorFootprint = ResourceUtils.HashString32(BaseModelName + "Floor_ftp_placementPathingShape");
            mWallFootprint = ResourceUtils.HashString32(BaseModelName + "Wall_ftp_placementShape");
            mInUseFootprint = ResourceUtils.HashString32(BaseModelName + "_ftp_placement");
        }
        #endregion

        public override void OnCreation()
        {
            base.OnCreation();
            // Turns on the footprint for the starting state without changing the model.
            UpdateFootprint(mCurrentModelState);
        }

        public override void OnStartup()
        {
            base.OnStartup();
            // Add the view object interaction.
            base.AddInteraction(ViewObjects.Singleton);

            // Find the proper model name
            RefreshModel();
        }

        public override void OnLoad()
        {
            base.OnLoad();
            // The saved model state is put back on load via RefreshModel.
            RefreshModel();
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            if (!base.ImportContent(resKeyTable, objIdTable, reader))
            {
                return false;
            }

            // Reapplies the model for the imported state once the base import succeeds.
            RefreshModel();

            return true;
        }

        public override void OnHandToolPlacementModeChanged(HandToolPlacementMode mode)
        {
            // The footprint switches first so placement tests use the right shape; the model
            // follows in the later hand-tool callbacks.
            mbHandToolPlacementOnWall = mode == HandToolPlacementMode.Wall;
            UpdateFootprint(mbHandToolPlacementOnWall ? WindSurfboardModelState.Wall : WindSurfboardModelState.Floor);
            base.OnHandToolPlacementModeChanged(mode);
        }

        public override void HandToolLetScriptChangeModel(Vector3 testPos)
        {
            UpdateModelInternal(mbHandToolPlacementOnWall);
            if (!mbHandToolPlacementOnWall)
            {
                // A floor board has any elevation offset cleared, which a wall placement might
                // otherwise leave behind.
                World.ObjectSetElevationOffset(ObjectId, 0);
            }
            base.HandToolLetScriptChangeModel(testPos);
        }

        public override void OnHandToolPlacementOnTerrain()
        {
            UpdateModelInternal(mbHandToolPlacementOnWall);
            UpdateFootprint(mCurrentModelState);
            base.OnHandToolPlacementOnTerrain();
        }

        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            return true;
        }

        /// <summary>
        /// Setting the state to None defeats the equality check in SetModelAndSlurp, so the old
        /// state is fully reapplied. A saved state of None still stays unchanged.
        /// </summary>
        public void RefreshModel()
        {
            WindSurfboardModelState old = mCurrentModelState;
            mCurrentModelState = WindSurfboardModelState.None;
            SetModelAndSlurp(old);
        }

        private void UpdateModelInternal (bool bOnWall)
        {
            if (bOnWall)
            {
                SetModelAndSlurp (WindSurfboardModelState.Wall);
            }
            else
            {
                SetModelAndSlurp (WindSurfboardModelState.Floor);
            }
        }

        /// <summary>
        /// Returns early if the state is unchanged. InUse uses the bare base name and Wall and
        /// Floor add a suffix; for example, the adult wall model is windsurfingBoardAdultWall.
        /// Patterns are extracted before SetModel and reapplied afterward, so the design carries
        /// over to the new mesh.
        /// </summary>
        protected void SetModelAndSlurp(WindSurfboardModelState state)
        {
            if (mCurrentModelState == state)
            {
                return;
            }

            string name = BaseModelName;
            switch (state)
            {
                case WindSurfboardModelState.InUse:
                    break;
                case WindSurfboardModelState.Wall:
                    name += "Wall";
                    break;
                case WindSurfboardModelState.Floor:
                    name += "Floor";
                    break;
                default:
                {
                    break;
                }
            }

            mCurrentModelState = state;

            var colorOverridesLocal = new SortedList<string, bool>();

            // Extract the current patterns on the object
            SortedList<string, Complate> patterns = null;
            patterns = Complate.ExtractPatterns(ObjectId, colorOverridesLocal);

            // Set the new model
            SetModel(name, ProductVersion.EP10);

            // Build the design swaps.
            DesignModeSwap designSwap = Complate.SetupDesignSwap(ObjectId, patterns, false, colorOverridesLocal);
            if (designSwap != null)
                designSwap.ApplyToObject();

            UpdateFootprint(mCurrentModelState);
        }

        /// <summary>
        /// Turns all three footprints off, then on again only the one for the state; None leaves
        /// none turned on.
        /// </summary>
        private void UpdateFootprint(WindSurfboardModelState modelState)
        {
            DisableFootprint(mFloorFootprint);
            DisableFootprint(mWallFootprint);
            DisableFootprint(mInUseFootprint);

            switch (modelState)
            {
                case WindSurfboardModelState.InUse:
                    EnableFootprint(mInUseFootprint);
                    break;
                case WindSurfboardModelState.Wall:
                    EnableFootprint(mWallFootprint);
                    break;
                case WindSurfboardModelState.Floor:
                    EnableFootprint(mFloorFootprint);
                    break;
                default:
                    break;
            }
        }

        protected override string GetVehiclePostureNameKey()
        {
            return "Gameplay/Excel/Skills/SkillList:Windsurfing";
        }

        /// <summary>
        /// Adds the driver as a slave rider, so the sim moves with the board, and keeps the driver
        /// from blocking the board's path.
        /// </summary>
        public override bool IsSlaveRoute(ref List<GameObject> slaveRiders, ref bool bSlavesRoute, Route processedPath)
        {
            slaveRiders.Add(Driver);
            bSlavesRoute = false;

            if (processedPath != null)
            {
                // Ignore the Sim's collisions or play a sploosh if the Sim is steering.
                processedPath.AddObjectToIgnoreForRoute(Driver.ObjectId);
            }

            return true;
        }

        public override string GetObjectStateMachineName()
        {
            return "WindsurfingBoat";
        }

        public override Sim.WalkStyle GetRiderWalkStyle(GameObject rider, bool isSlow)
        { 
            return mCurrentWalkStyle;
        }

        public override Sim.WalkStyle GetBoatWalkStyle(bool isSlow)
        {
            return mCurrentWalkStyle;
        }

        public override Sims3.SimIFace.Enums.BoatType GetBoatType()
        {
            return Sims3.SimIFace.Enums.BoatType.WindsurfingBoat;
        }

        public override void SetStateMachineParameters(Sim mSim, StateMachineClient CurrentStateMachine, Slot mSeatSlot)
        {
            // Enters the EnterSim state directly, with none of the other seat parameters used.
            CurrentStateMachine.EnterState("boat", "EnterSim"); // boat
        }

        public override void PlaceAt(Vector3 carPos, Vector3 carFwd, Sim sim)
        {
            // The in-use model is set before the base placement, so the board appears in the water
            // in its sailing form.
            SetModelAndSlurp(WindSurfboardModelState.InUse);
            base.PlaceAt(carPos, carFwd, sim);
        }

        /// <summary>
        /// Timing starts only when a driver is aboard; PostScriptAdaptorRoute turns the time into
        /// points.
        /// </summary>
        public override void OnRouteStarted()
        {
            base.OnRouteStarted();

            if (Driver != null)
            {
                StartSkillTracking();
                // set & lock until overwritten
                Driver.SkillManager.AddElement(SkillNames.Windsurfing);
            }
        }

        public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
        {
            // Honors mStayInBoatAfterRoute, so during GoWindsurfing the sim stays on the board.
            GetOutAndPark(atDestination, false);
        }

        public override void OnRouteFinishedAsBoat()
        {
            // Driver is read before getting out, so the sim's own route can still be found
            // afterward. Clearing DoBoatRoute there makes the rest of that route run on foot.
            Sim driver = Driver;

            GetOutAndPark(true, false);
            if (driver != null && driver.RoutingComponent != null)
            {
                Route currentRoute = driver.RoutingComponent.GetCurrentRoute();
                if(currentRoute != null)
                {
                    currentRoute.SetOption2(Route.RouteOption2.DoBoatRoute, false);
                }
            }
        }

        /// <summary>
        /// Does nothing without a driver. Otherwise it gets the sim out, trying water first if
        /// asked, then parks on the driver's current lot; unless forced, it skips this while the
        /// stay-aboard flag is set.
        /// </summary>
        void GetOutAndPark(bool tryWaterFirst, bool force)
        {
            Sim driver = Driver;

            if (driver != null)
            {
                if (force || !mStayInBoatAfterRoute)
                {
                    Sim[] participants = new Sim[] { driver };
                    GetOut(participants, false, tryWaterFirst);
                    Park(driver.LotCurrent, driver);
                }
            }
        }

        public override void PostScriptAdaptorRoute()
        {
            // an interaction drops off the player at its destination
            GiveSkillTrackedPoints();
           
            base.PostScriptAdaptorRoute();
        }

        public override void StartBoatIdle(bool testForInInventory)
        {
            // do nothing
        }

        /// <summary>
        /// Only a board in the sim's own inventory qualifies; where ownership matters, it must also
        /// be the preferred boat, and the base owned-vehicle check must pass.
        /// </summary>
        public override bool CanBeUsedBy(Sim s, bool bIgnoreCanDrive)
        {
            if (s.Inventory.Contains(this) == false)
            {
                return false;
            }

            // Check to see if ownership is meaningful and if the vehicle is not 
            // the preferred car. If so fail this test
            return ((IsOwnershipMeaningful(s) == false || s.GetPreferredBoat() == this) &&
                base.OwnableCarCanBeUsedBy(s, bIgnoreCanDrive));
        }

        protected override bool CanSetReservedBoat()
        {
            return false;
        }

        public override void Park(Core.Lot targetlot, Sim driver, bool onReset)
        {
            // Switches to the floor model before parking, so a parked board shows the floor mesh
            // and footprint.
            SetModelAndSlurp(WindSurfboardModelState.Floor);

            base.Park(null, driver, onReset);
        }

        #region EventListeners

        protected override void OnCarEntered(Sim s)
        {
            base.OnCarEntered(s);
            // pose windsurfboard and sim 
            PoseBoardAndSimForRoute(s);
        }

        protected void PoseBoardAndSimForRoute(Sim s)
        {
            // Clip names take an age prefix, c for children and a otherwise; a child's board clip
            // is c2o_windsurfing_pose_board, and the sim gets the matching x clip.
            string clipHead = "2o_windsurfing_pose_";
            if(s.SimDescription.Child)
            {
                clipHead = "c" + clipHead;
            }
            else
            {
                clipHead = "a" + clipHead;
            }

            ulong key = Animation.GetClipInstanceId(clipHead + "board"); 
            Animation.StartPose(ObjectId, 10000, new ResourceKey(key, (uint)0x6B20C4F3, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)));

            key = Animation.GetClipInstanceId(clipHead + "x");
            Animation.StartPose(s.ObjectId, 10000, new ResourceKey(key, (uint)0x6B20C4F3, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)));

            // follow up these poses in the interaction
        }

        #endregion

        /// <summary>
        /// These overrides are empty, so the generic boat idle and get-out-into-water state-machine
        /// steps do nothing for this board.
        /// </summary>
        public override void GetSimIntoIdleForSpecificBoat(StateMachineClient smc, bool yield)
        {
            return;
        }

        protected override void DoSpecificBoatStateMachineBehaviorOnGetOutIntoWater(Sim actor, Slot seatSlot, StateMachineClient smc)
        {
            return;
        }

        public override void WaitForSimToFinishIdle(StateMachineClient smc, string stateName)
        {
            return;
        }

        public override void WaitForSimToStartIdle(StateMachineClient smc, string stateName)
        {
            return;
        }

        #region SkillTracking

        protected void StartSkillTracking()
        {
            mRouteBeginTicks = SimClock.CurrentTicks;
        }

        protected void GiveSkillTrackedPoints()
        {
            // Hours since StartSkillTracking; positive only while a ride is being timed. The mark
            // is then reset, so the same time can't count twice.
            float hours = SimClock.ConvertFromTicks(SimClock.CurrentTicks - mRouteBeginTicks, TimeUnit.Hours);
            if (hours > 0 && Driver != null)
            {
                Driver.SkillManager.AddSkillPoints(SkillNames.Windsurfing, kSkillPointsPerHour * hours);
            }
            mRouteBeginTicks = long.MaxValue;
        }

        #endregion

        #region IArtPerformance interface

        /// <summary>
        /// Always reports that there are no object-specific artistic effects.
        /// </summary>
        public bool ArtisticObjectSpecificEffects(Sim actor, ref string jazzState)
        {
            return false;
        }

        #endregion

        #region IViewable

        public string GetViewInteractionName(Sim actor)
        {
            return Localization.LocalizeString("Gameplay/InteractionsShared/ViewObjects:ViewObject");
        }

        public GameObject GetViewRouteTarget()
        {
            return this;
        }

        public float MinDistanceFromObjectToView
        {
            get { return WindSurfboard.kViewMinDist; }
        }

        public float MaxDistanceFromObjectToView
        {
            get { return WindSurfboard.kViewMaxDist; }
        }

        /// <summary>
        /// Viewable only while it sits as a floor or wall model, not while being sailed or with no
        /// model state.
        /// </summary>
        public bool IsViewable(Sim viewingSim)
        {
            return (mCurrentModelState == WindSurfboardModelState.Floor
                || mCurrentModelState == WindSurfboardModelState.Wall);
        }

        public void OnView(Sim viewingSim)
        {
        }
        #endregion
        #region Localization Helpers

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }
        #endregion

        /// <summary>
        /// Stored as a short; Wall and Floor follow InUse as 2 and 3.
        /// </summary>
        protected enum WindSurfboardModelState : short
        {
            None = 0,
            InUse = 1,
            Wall,
            Floor,
        }
    }

    public class WindSurfBoardAdult : WindSurfboard
    {

        protected override string BaseModelName
        {
            get { return "windsurfingBoardAdult"; }
        }

        protected override bool ValidAgeToUse(SimDescription desc, bool bIgnoreCanDrive)
        {
            // Teens and older; children use the child subclass.
            return desc.TeenOrAbove;
        }
    }

    public class WindSurfBoardChild : WindSurfboard
    {

        protected override string BaseModelName
        {
            get { return "windsurfingBoardChild"; }
        }

        protected override bool ValidAgeToUse(SimDescription desc, bool bIgnoreCanDrive)
        {
            // Accepts child sims only.
            return desc.Child;
        }
    }

}
