/*
 * Anchors a houseboat to a lot. The gangway stores the docked boat's object id. It builds
 * replacement boats at a slot on itself that depends on the boat's size, and it moves any
 * household living on the old houseboat lot onto the new lot or sends it home. It owns a docking
 * footprint that pushes sims aside before the footprint is enabled. Route callbacks watch sims
 * crossing between deck and boat: while a sim is close to the crossing they ignore the gangway as
 * an obstacle, freeze the boat and block interrupts, and they restore everything once the sim is
 * past. The gangway's grab geometry follows build/buy mode.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects.Island
{
    public class Gangway : GameObject, IBuildBuyListener, ICannotBeDestroyedByMeteor, ICantBeDetonated, INotHauntable
    {
        #region Data

        /// <summary>
        /// Slot whose position marks the connection point; the route callbacks compare route start
        /// and end points against it to tell which side of the crossing a sim is on.
        /// </summary>
        public const Slot kSlotGangwayConnection = (Slot)0x31229A4Cu;
        /// <summary>
        /// Footprint switched on by EnableDockingFootprint and off by DisableDockingFootprint.
        /// </summary>
        public const uint kDockingFootprintHash = 0x4B4C2596u;

        /// <summary>
        /// Geometry state names chosen by SetGrabGeoState: grabOn when grabbable, grabOff
        /// otherwise.
        /// </summary>
        const string kGeoStateGrabOn = "grabOn";
        const string kGeoStateGrabOff = "grabOff";

        /// <summary>
        /// The callbacks act once less than kApproachDistance + 0.5 = 5.5 units of the first path
        /// remain; for example, 5.4 remaining triggers the freeze and 6 does not.
        /// </summary>
        public const float kApproachDistance = 5f; //sweet spot for routing to and from gangway

        /// <summary>
        /// Id of the linked houseboat, or InvalidObjectGuid when none is set; GetHouseboat resolves
        /// it to the live object on each call.
        /// </summary>
        ObjectGuid mHouseboatId = ObjectGuid.InvalidObjectGuid;
        public ObjectGuid HouseboatId
        {
            get { return mHouseboatId; }
        }
        #endregion

        #region Localization

        static readonly string sLocalizationKey = "Sims3/Gameplay/Objects/Island/Gangway:";

        /// <summary>
        /// Appends name to the gangway key prefix before the lookup.
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }
        #endregion

        #region Debug

        /// <summary>
        /// Debug action that builds a houseboat of a chosen size and docks it here without creating
        /// a lot.
        /// </summary>
        class DEBUG_CreateHouseboat : ImmediateInteraction<Sim, Gangway>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {

                // The size travels on the per-size Definition instance made in AddInteractions, so
                // the cast recovers which menu entry was picked.
                Definition _this = InteractionDefinition as Definition;
                Target.CreateAndDockHouseboat(_this.Size, false/*no lot*/);

                return true;
            }

            [DoesntRequireTuning]
            private class Definition : ActorlessInteractionDefinition<Sim, Gangway, DEBUG_CreateHouseboat>
            {
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "DEBUG: Create And Dock Houseboat..." };
                }

                protected override string GetInteractionName(Sim actor, Gangway target, InteractionObjectPair iop)
                {
                    return Size.ToString();
                }

                protected override bool Test(Sim actor, Gangway target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Expands the single registered definition into one menu entry per HouseboatSize
                /// except None, each labelled by GetInteractionName with its size name.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Gangway target, List<InteractionObjectPair> results)
                {
                    foreach (HouseboatSize iterSize in Enum.GetValues(typeof(HouseboatSize)))
                    {
                        if (iterSize == HouseboatSize.None)
                        {
                            continue;
                        }

                        Definition interaction = new Definition();
                        interaction.Size = iterSize;
                        results.Add(new InteractionObjectPair(interaction, target));
                    }
                }

                /// <summary>
                /// Stays None on the shared Singleton; only the copies made in AddInteractions get
                /// a real size.
                /// </summary>
                public HouseboatSize Size = HouseboatSize.None;
            }
        }
        #endregion

        #region Lot.Delete Support

        /// <summary>
        /// Sets the grab geometry on load to match whether the game is in a build/buy-like state,
        /// without waiting for a mode change.
        /// </summary>
        public override void OnStartup()
        {
            RefreshGrabGeoState();
        }

        protected override void AddDebugInteractions(System.Collections.Generic.List<InteractionDefinition> debugInteractions)
        {
            debugInteractions.Add(DEBUG_CreateHouseboat.Singleton);

            base.AddDebugInteractions(debugInteractions);
        }

        protected override void AddBuildBuyInteractions(System.Collections.Generic.List<InteractionDefinition> buildBuyInteractions)
        {
            // The same debug action is also offered in build/buy mode.
            buildBuyInteractions.Add(DEBUG_CreateHouseboat.Singleton);

            base.AddBuildBuyInteractions(buildBuyInteractions);
        }

        public override void Dispose()
        {
            // Tells the linked houseboat its port gangway is going away before the gangway itself
            // is disposed.
            Houseboat houseboat = GetHouseboat();
            if (houseboat != null)
            {
                houseboat.OnPortGangwayDisposed();
            }

            base.Dispose();
        }
        #endregion

        #region Hand Tool

        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            // Placement is refused once the current lot counts more than one Gangway.
            uint numGangways = LotCurrent.CountObjects<Gangway>();
            if (numGangways > 1)
            {
                errorStr = Localization.LocalizeString("Gameplay/Objects/Gangway:OneOnly", new object[0]);
                return false;
            }

            return true;
        }
        #endregion

        #region Houseboats

        /// <summary>
        /// Changes the size of the docked houseboat.
        /// Creates a replacement houseboat and re-homes sims resident on the old houseboat lot to the new one.
        /// </summary>
        public ulong ChangeHouseboatSize(HouseboatSize size)
        {
            // Record the occupants of the old houseboat lot:
            Household oldHouseboatLotOccupants = null;
            
            Houseboat oldHouseboat = GetHouseboat();
            if (oldHouseboat != null)
            {
                // Same size: nothing is rebuilt, and 0 is returned rather than the current lot id.
                if (oldHouseboat.Size == size)
                {
                    return 0;
                }
                // Clears the link first so that GetHouseboat no longer returns the boat being torn
                // down.
                UnsetHouseboat();

                Lot houseboatLot = oldHouseboat.GetHouseboatLot();
                if (houseboatLot != null)
                {
                    if (houseboatLot.Household != null)
                    {
                        // The household is moved out and kept in oldHouseboatLotOccupants before
                        // sims are kicked off and the lot is deleted, so it can be re-homed
                        // afterwards.
                        oldHouseboatLotOccupants = houseboatLot.MoveOut(houseboatLot.Household);
                        BinCommon.KickSimsOffLot(houseboatLot, true);
                    }

                    World.DeleteHouseboatLot(houseboatLot.LotId);
                    // The lot has now been deleted, but the backing houseboat still exists and is still rendered.
                    // (It is removed from exported island lots automatically.)
                }
                else
                {
                    // With no lot there is nothing to delete, so the houseboat object is destroyed
                    // directly.
                    oldHouseboat.Destroy();
                }
            }

            // Create and place a new houseboat:
            if (size == HouseboatSize.None)
            {
                // Size None means no replacement: displaced occupants get a virtual home and each
                // sim is sent home. The method then returns 0, which it also does when no
                // houseboat was linked.
                if (oldHouseboatLotOccupants != null)
                {
                    // Move old occupants home:
                    oldHouseboatLotOccupants.FindSuitableVirtualHome();
                    foreach (SimDescription sim in oldHouseboatLotOccupants.AllSimDescriptions)
                    {
                        MidlifeCrisisManager.OnMoved(sim);
                        sim.SendSimHome();
                    }
                }
                return 0;
            }
            else
            {
                // A houseboat lot is created only when the edit-in-game mode switch is absent;
                // when the switch is present, the new boat has no lot.
                bool createHouseboatLot = (Sims3.SimIFace.Environment.HasEditInGameModeSwitch == false);

                Houseboat newHouseboat = CreateAndDockHouseboat(size, createHouseboatLot);

                // Move old occupants onto the new houseboat lot:
                if (oldHouseboatLotOccupants != null)
                {
                    // The new lot can be null when no lot was created. In that case the removed
                    // occupants are sent home instead.
                    Lot newHouseboatLot = newHouseboat.GetHouseboatLot();
                    // With a lot, the whole household moves in; otherwise the same send-home steps
                    // as in the None case run.
                    if (newHouseboatLot != null)
                    {
                        newHouseboatLot.MoveIn(oldHouseboatLotOccupants);
                    }
                    else
                    {
                        oldHouseboatLotOccupants.FindSuitableVirtualHome();
                        foreach (SimDescription sim in oldHouseboatLotOccupants.AllSimDescriptions)
                        {
                            MidlifeCrisisManager.OnMoved(sim);
                            sim.SendSimHome();
                        }
                    }
                }

                return newHouseboat.GetHouseboatLotId();
            }
        }

        /// <summary>
        /// Creates the boat for this size out of world and optionally attaches a lot. It places the
        /// boat at the docking slot given by HouseboatUtils, and only then adds it to the world,
        /// links it to this gangway and marks it docked.
        /// </summary>
        Houseboat CreateAndDockHouseboat(HouseboatSize size, bool createHouseboatLot)
        {
            HouseboatInfo hbInfo = HouseboatUtils.GetInfo(size);

            Houseboat newHouseboat = GlobalFunctions.CreateObjectOutOfWorld(hbInfo.MedatorInstance, hbInfo.ProductVersion) as Houseboat;
            if (createHouseboatLot)
            {
                newHouseboat.CreateAndAttachHouseboatLot();
            }

            // Each size has its own docking slot, so boats of different sizes sit at different
            // offsets from the gangway.
            Slot dockingSlot = hbInfo.DockingSlot;
            Vector3 positionOfSlot = GetPositionOfSlot(dockingSlot);
            Vector3 forwardOfSlot = GetForwardOfSlot(dockingSlot);

            newHouseboat.SetPosition(positionOfSlot);
            newHouseboat.SetForward(forwardOfSlot);
            newHouseboat.AddToWorld();
            newHouseboat.SetPortGangway(this);
            newHouseboat.SetDocked();

            return newHouseboat;
        }

        /// <summary>
        /// Looks the boat up by id on every call; returns null when no id is set.
        /// </summary>
        public Houseboat GetHouseboat()
        {
            if (mHouseboatId == ObjectGuid.InvalidObjectGuid)
            {
                // Not set:
                return null;
            }

            Houseboat houseboat = GameObject.GetObject<Houseboat>(mHouseboatId);
            return houseboat;
        }
        public void UnsetHouseboat()
        {
            mHouseboatId = ObjectGuid.InvalidObjectGuid;
        }
        public void SetHouseboat(Houseboat houseboat)
        {
            mHouseboatId = houseboat.ObjectId;
        }

        /// <summary>
        /// Returns the linked boat's lot id, or 0 when no houseboat is linked.
        /// </summary>
        public ulong GetHouseboatLotId()
        {
            Houseboat houseboat = GetHouseboat();
            if (houseboat != null)
            {
                return houseboat.GetHouseboatLotId();
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region Footprints

        /// <summary>
        /// Pushes sims out of the docking footprint, passing 10 to the push, and returns false if
        /// the push call fails. When waitForPush is true, any sims still intersecting the footprint
        /// are reported through blockers and the method returns false instead of enabling it. On
        /// every other path blockers stays null.
        /// </summary>
        public bool EnableDockingFootprint(bool waitForPush, out Sim[] blockers)
        {
            blockers = null;

            if (!PushSimsFromFootprint(kDockingFootprintHash, null, null, waitForPush, 10f, true))
            {
                return false;
            }

            if (waitForPush)
            {
                // Passes kSimRadius, so a sim counts as a blocker when its radius overlaps the
                // footprint.
                Sim[] collisionActors = Queries.GetSimsIntersectingFootprint(ObjectId, kDockingFootprintHash, kSimRadius);
                if (collisionActors.Length > 0)
                {
                    blockers = collisionActors;
                    return false;
                }
            }

            return EnableFootprint(kDockingFootprintHash);
        }
        public void DisableDockingFootprint()
        {
            DisableFootprint(kDockingFootprintHash);
        }
        #endregion

        #region Grab Geo

        /// <summary>
        /// Matches the grab geometry to the current game state.
        /// </summary>
        void RefreshGrabGeoState()
        {
            SetGrabGeoState(GameStates.IsBuildBuyLikeState);
        }

        void SetGrabGeoState(bool grabbable)
        {
            SetGeometryState(grabbable ? kGeoStateGrabOn : kGeoStateGrabOff);
        }
        #endregion

        #region Routing

        /// <summary>
        /// Acts only when the route follower is a Sim. Disabling sets the multi-portal exit-reason
        /// interrupt, makes the sim ignore obstacles and forbids replanning, so the route cannot be
        /// replanned mid-crossing. Enabling undoes all three.
        /// </summary>
        static void SetExitReasonsInterruptOnRoute(Route r, bool enable)
        {
            Sim simToToggle = r.Follower.Target as Sim;
            if (simToToggle != null)
            {
                if (enable)
                {
                    simToToggle.RestoreExitReasonsInterruptForMultiPortalRouteWithValidation();
                    simToToggle.SimRoutingComponent.StopIgnoringObstacles();
                    r.ReplanAllowed = true;
                }
                else
                {
                    simToToggle.SetExitReasonsInterruptForMultiPortalRouteWithValidation();
                    simToToggle.SimRoutingComponent.StartIgnoringObstacles();
                    r.ReplanAllowed = false;
                }
            }
        }

        /// <summary>
        /// Prepares a route leaving the boat: interrupts and replanning off, gangway ignored as an
        /// obstacle, route tagged Exiting through this gangway. ExitHouseboatRouteCallback later
        /// reverses these steps.
        /// </summary>
        public void FixupExitRoute(Route r)
        {
            SetExitReasonsInterruptOnRoute(r, false);

            // Should only be necessary for move objects but make sure that collisions with the
            // houseboat and gangway are ignored:
            r.AddObjectToIgnoreForRoute(this.ObjectId);

            r.SetGangwayRouteState(Route.GangwayRouteState.Exiting, this.ObjectId);
        }
        /// <summary>
        /// Runs on route events while a sim leaves the boat. It stops the route if the boat is
        /// missing or not Docked, and handles routes whose second path belongs to the boat's swim
        /// jig. It re-tags the route Exiting while the first path ends at the connection point, and
        /// tears the setup down once the first path starts there.
        /// </summary>
        public void ExitHouseboatRouteCallback(Route r, RouteEvent re)
        {
            // Do we have a houseboat that is docked?
            Houseboat houseboat = GetHouseboat();
            if (houseboat == null || houseboat.CurrentStatus != Houseboat.Status.Docked)
            {
                // No, we either don't have or are in the process of docking or undocking:
                r.UnregisterCallback(ExitHouseboatRouteCallback);
                r.Stop(StopMode.StopAtNearestEndPoint);
                return;
            }

            // We may go between the boat and the deck via the "swim" jig.
            // If that is the route's final destination, we don't want to unignore the gangway until
            // we reach the "swim" jig, or it would fall through the boat and drown.

            uint numPaths = r.GetNumPaths();
            if (numPaths > 1)
            {
                // Path index 1 owned by the swim jig means the sim crosses via the jig rather than
                // the gangway.
                PathData pd = r.GetPathData(1);
                ObjectGuid objGuid = pd.ObjectId;
                if (objGuid.IsValid)
                {
                    HouseboatJig swimJig = houseboat.GetHouseboatJig();

                    if (swimJig != null && swimJig.ObjectId == objGuid)
                    {
                        Vector3 routeToSwimJigPos = swimJig.GetPositionOfSlot((Slot)0x31229A4Eu);
                        
                        // First, detect whether we're routing to the swim jig:
                        Vector3 routeEndPt = new Vector3();
                        r.GetPathEndPoint(0u, ref routeEndPt);
                        
                        Vector3 toJigVec = routeEndPt - routeToSwimJigPos;
                        // A squared length below 0.00001 puts the two points within about 0.003
                        // units, so they are treated as the same point; the later checks use the
                        // same test.
                        if (toJigVec.LengthSqr() < 0.00001F)
                        {
                            // Second, detect whether we're approaching the end:
                            float remainingDist = r.GetPathDistanceRemaining(0);
                            // Within 5.5 units of the jig the boat is frozen and interrupts are
                            // turned off; farther away nothing changes yet.
                            if (remainingDist < kApproachDistance + 0.5F)
                            {
                                // Third, freeze the boat now so that it doesn't move into the gangway:
                                houseboat.FreezeHouseboatMovement();

                                SetExitReasonsInterruptOnRoute(r, false);
                            }
                        }

                        // Returning here skips the clean-up below for every jig route.
                        return;
                    }
                }
            }

            Vector3 routeEnd = new Vector3();
            r.GetPathEndPoint(0u, ref routeEnd);
            
            Vector3 gangwayPos = GetPositionOfSlot(Gangway.kSlotGangwayConnection);
            Vector3 toGangway = routeEnd - gangwayPos;
            // The first path ends at the connection point, so the sim is still heading onto the
            // gangway: the gangway stays ignored and the Exiting state is set again.
            if (toGangway.LengthSqr() < 0.00001F)
            {
                r.AddObjectToIgnoreForRoute(this.ObjectId);

                r.SetGangwayRouteState(Route.GangwayRouteState.Exiting, this.ObjectId);
            }
            else
            {
                Vector3 startPt = new Vector3();
                r.GetPathStartPoint(0u, ref startPt);
                if ((startPt - gangwayPos).LengthSqr() < 0.00001F)
                {
                    // No, at this point we've completely passed the gangway and are ready to stop considering the
                    // gangway during obstacle planning and the startup of the route.

                    r.RemoveObjectToIgnoreForRoute(this.ObjectId);
                    r.UnregisterCallback(ExitHouseboatRouteCallback);
                    SetExitReasonsInterruptOnRoute(r, true);

                    // Unset the exit route flag on the gangway:
                    r.ClearGangwayRouteState();
                }
            }
        }
        /// <summary>
        /// Mirror of FixupExitRoute for a route boarding the boat, tagged Entering instead.
        /// </summary>
        public void FixupEnterRoute(Route r)
        {
            SetExitReasonsInterruptOnRoute(r, false);

            // Should only be necessary for move objects but make sure that collisions with the
            // houseboat and gangway are ignored:
            r.AddObjectToIgnoreForRoute(this.ObjectId);

            r.SetGangwayRouteState(Route.GangwayRouteState.Entering, this.ObjectId);
        }
        /// <summary>
        /// Runs on route events while a sim boards, and stops the route when the boat is missing or
        /// not Docked. While the first path ends at the connection point, it acts only inside 5.5
        /// units: it ignores the gangway, freezes the boat and disables interrupts. A path starting
        /// at that point re-tags the route Entering. Once the sim's current lot is the houseboat
        /// lot, the setup is restored and the callback removed.
        /// </summary>
        public void EnterHouseboatRouteCallback(Route r, RouteEvent re)
        {
            // Do we have a houseboat that is docked?
            Houseboat houseboat = GetHouseboat();
            if (houseboat == null || houseboat.CurrentStatus != Houseboat.Status.Docked)
            {
                // No, we either don't have or are in the process of docking or undocking:
                r.UnregisterCallback(EnterHouseboatRouteCallback);
                r.Stop(StopMode.StopAtNearestEndPoint);
                return;
            }

            Vector3 routeEndPt = new Vector3();
            r.GetPathEndPoint(0u, ref routeEndPt);

            Vector3 gangwayPos = GetPositionOfSlot(Gangway.kSlotGangwayConnection);
            Vector3 toGangway = routeEndPt - gangwayPos;
            if (toGangway.LengthSqr() < 0.00001F)
            {
                // We're routing towards the gangway. Check if we're approaching it:
                float remainingDist = r.GetPathDistanceRemaining(0);
                if (remainingDist < kApproachDistance + 0.5F)
                {
                    // Now, ignore the gangway:
                    r.AddObjectToIgnoreForRoute(this.ObjectId);

                    // Freeze the houseboat:
                    houseboat.FreezeHouseboatMovement();

                    SetExitReasonsInterruptOnRoute(r, false);
                }
                return;
            }

            Vector3 startPt = new Vector3();
            r.GetPathStartPoint(0u, ref startPt);
            // The sim has reached the gangway and is continuing onto the boat, so the route keeps
            // the Entering state.
            if ((startPt - gangwayPos).LengthSqr() < 0.00001F)
            {
                r.SetGangwayRouteState(Route.GangwayRouteState.Entering, this.ObjectId);
                return;
            }

            Sim simOnRoute = r.Follower.Target as Sim;
            // Clean-up waits until the sim's current lot is the houseboat lot; until then each
            // event leaves the setup in place.
            if (simOnRoute != null && simOnRoute.LotCurrent.LotId == houseboat.GetHouseboatLotId())
            {
                r.RemoveObjectToIgnoreForRoute(this.ObjectId);
                r.UnregisterCallback(EnterHouseboatRouteCallback);
                SetExitReasonsInterruptOnRoute(r, true);

                r.ClearGangwayRouteState();
            }
        }
        #endregion

        #region IBuildBuyListener implementation

        /// <summary>
        /// Build/buy listener: grab geometry is on while in the mode and off after it.
        /// </summary>
        public void OnEnterBuildBuyMode()
        {
            SetGrabGeoState(true);
        }
        public void OnExitBuildBuyMode()
        {
            SetGrabGeoState(false);
        }
        #endregion
    }
}
