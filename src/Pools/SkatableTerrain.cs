/*
 * Base class for pond terrain that Sims ice skate on. It keeps a table of registered skaters and
 * their lanes, route vertex lists split into four corner segments, four corner points and cached
 * shoreline points, and builds routes from them for entering, lapping, spinning and leaving.
 * Subclasses fill the route data in CalculateSkatingRinkPaths and set capacity rules.
 * ClearPondRinkCalculations wipes that data, unregisters the Sims on the use list and removes
 * debug markers. A Sim must be registered with RegisterSkater before SetLaneForSkater can give it
 * a lane.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using System;
using System.Collections.Generic;
using Lane = Sims3.Gameplay.Objects.SkatingRink.Lane;
using Corner = Sims3.Gameplay.Objects.SkatingRink.Corner;
using Skate = Sims3.Gameplay.Objects.SkatingRink.Skate;

namespace Sims3.Gameplay.Pools
{
    public abstract class SkatableTerrain : GameObject, ISkatableObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        private const string kPondSingleSpinJig = "skatingPondSpinSingle_jig";
        private const string kPondCoupleSpinJig = "skatingPondSpinCouple_jig";
        /// <summary>
        /// Keyed by SimDescriptionId. A newly registered Sim holds Lane.Invalid until
        /// SetLaneForSkater runs. May be null, so every reader here checks for null first.
        /// </summary>
        protected Dictionary<ulong, Lane> mSkaters;
        /// <summary>
        /// Ids of debug markers made by DrawRink, passed by ref to the SkatingRink draw and undraw
        /// helpers.
        /// </summary>
        public List<ulong> mDrawObjects;
        /// <summary>
        /// One point list per corner segment, indexed 0 to 3. Null means the pond has no inside
        /// lane: IsLaneFull then reports Inside as full and GetAllRouteVerts returns null for it.
        /// </summary>
        protected List<Vector3>[] mInnerRouteVerts;
        /// <summary>
        /// With the outside limit of 4, MaxSkatersTotal starts at 6. ClearPondRinkCalculations sets
        /// both limits to 0, which makes every lane count as full.
        /// </summary>
        protected int mMaxSkatersInsideRoute = 2;
        protected int mMaxSkatersOutsideRoute = 4;
        protected List<Vector3>[] mOuterRouteVerts;
        /// <summary>
        /// Sets RotationModifier and decides whether outside-lane segments are joined in index
        /// order or in reverse.
        /// </summary>
        protected bool mIsClockwise = true;
        /// <summary>
        /// Four corner points indexed by the Corner value cast to int. GetCornerForSim treats index
        /// 0 as NW.
        /// </summary>
        protected Vector3[] mCornerVectors;
        /// <summary>
        /// Can be filled lazily from the first successful pond path in RouteUpToSkatingLocation.
        /// </summary>
        protected Vector3[] mShorelinePoints;

        public SkatableTerrain()
        {

        }

        public override void Dispose()
        {
            SkatableTerrain terrain = this;
            // Passing true also drops the shoreline points and unregisters users before the base
            // object is disposed.
            terrain.ClearPondRinkCalculations(true);
            base.Dispose();
        }

        /// <summary>
        /// With false, the shoreline points are kept; they are otherwise only refilled by the next
        /// RouteUpToSkatingLocation.
        /// </summary>
        protected void ClearPondRinkCalculations(bool clearShorelinePoints)
        {
            this.mCornerVectors = null;
            this.mOuterRouteVerts = null;
            this.mInnerRouteVerts = null;
            this.mMaxSkatersOutsideRoute = 0;
            this.mMaxSkatersInsideRoute = 0;

            if (clearShorelinePoints)
                this.mShorelinePoints = null;

            // Works on a copy because UnregisterSkater can call RemoveFromUseList, which changes
            // ActorsUsingMe while the loop runs.
            List<Sim> list = new List<Sim>(this.ActorsUsingMe);
            foreach (Sim s in list)
            {
                this.UnregisterSkater(s);
            }
            // Nulled only after the loop, because UnregisterSkater restores a Sim's routing
            // settings only while its id is still in mSkaters.
            this.mSkaters = null;
            SkatingRink.UndrawRink(ref this.mDrawObjects);
        }

        protected abstract void CalculateSkatingRinkPaths();
        public abstract bool CustomCanSkateOnRinkTest(ref GreyedOutTooltipCallback callback);

        /// <summary>
        /// Debug view. Each call appends markers to mDrawObjects, with one colour per corner index
        /// 0 to 3, pink for shoreline points and white for the object position.
        /// </summary>
        public void DrawRink()
        {
            if (mOuterRouteVerts != null)
            {
                SkatingRink.DrawVertexList(mOuterRouteVerts, ref mDrawObjects);
            }
            if (mInnerRouteVerts != null)
            {
                SkatingRink.DrawVertexList(mInnerRouteVerts, ref mDrawObjects);
            }
            if (mCornerVectors != null)
            {
                SkatingRink.DrawVert(mCornerVectors[0], new Color(0xFFFF8080), ref mDrawObjects);
                SkatingRink.DrawVert(mCornerVectors[1], new Color(0xFF80FF80), ref mDrawObjects);
                SkatingRink.DrawVert(mCornerVectors[2], new Color(0xFF8080FF), ref mDrawObjects);
                SkatingRink.DrawVert(mCornerVectors[3], new Color(0xFFFF80FF), ref mDrawObjects);
            }

            if (mShorelinePoints != null)
            {
                foreach (Vector3 vec in mShorelinePoints)
                {
                    SkatingRink.DrawVert(vec, new Color(0xFFFFC0C0), ref mDrawObjects);
                }
            }

            SkatingRink.DrawVert(this.Position, Color.White, ref mDrawObjects);
        }

        /// <summary>
        /// Resolves the point to a lot, then a pond id, then pond info, then the pond object.
        /// Returns null when the point is on no lot, there is no pond there, the info lookup fails
        /// or the object id is invalid.
        /// </summary>
        public static SkatableTerrain GetPondSkatingAreaAtPoint(Vector3 location)
        {
            PondInfo mPondInfo = PondInfo.Invalid;
            LotLocation mLotLoc = LotLocation.Invalid;
            ulong lotId = World.GetLotLocation(location, ref mLotLoc);
            if (lotId != 0L)
            {
                uint pondAtPoint = World.GetPondAtPoint(lotId, location);
                if ((pondAtPoint != 0u) && World.GetPondInfo(pondAtPoint, lotId, ref mPondInfo))
                {
                    ObjectGuid pondObjectId = new ObjectGuid(mPondInfo.mObjectID);
                    if (pondObjectId != ObjectGuid.InvalidObjectGuid)
                    {
                        return pondObjectId.ObjectFromId<SkatableTerrain>();
                    }
                }
            }
            return null;
        }

        public Vector3[] GetShorelinePoints()
        {
            return this.mShorelinePoints;
        }

        public bool IsIceRink
        {
            get { return true; }
        }

        public Sim.WalkStyle SlowSkate
        {
            get { return Sim.WalkStyle.IceSkateSlow; }
        }

        public Sim.WalkStyle BackwardSkate
        {
            get { return Sim.WalkStyle.IceSkateBackward; }
        }

        public Sim.WalkStyle SlowSkatePostStumble
        {
            get { return Sim.WalkStyle.IceSkateSlowPostStumble; }
        }

        public Sim.WalkStyle SlowSkatePostStumble2
        {
            get { return Sim.WalkStyle.IceSkateSlowPostStumble2; }
        }

        public Sim.WalkStyle FastSkate
        {
            get { return Sim.WalkStyle.IceSkate; }
        }

        public virtual bool RouteUpToSkatingLocation(Sim sim, Skate interaction, out int entranceUsed)
        {
            // Routes to the terrain hit point when the interaction has one, and otherwise to the
            // object's floor position.
            Vector3 pathEndPoint = interaction.PondTerrainHit == GameObjectHit.NoHit ? PositionOnFloor : interaction.PondTerrainHit.mPoint;
            entranceUsed = -1;
            bool flag = false;
            Vector3[] pondPath;
            flag = PondManager.RouteToSkatingLocation(pathEndPoint, sim, out pondPath);
            // The first successful non-empty pond path is cached as the shoreline points; later
            // paths never replace it.
            if (flag && mShorelinePoints == null && pondPath != null && pondPath.Length > 0)
            {
                mShorelinePoints = pondPath;
            }
            // Capacity is checked only after routing, so a Sim can finish the route and still get
            // false.
            return flag && this.HasRoomForAnotherSkaterToJoin();
        }

        /// <summary>
        /// Walks the Sim to the midpoint between its nearest corner and the first vertex of the
        /// neighbouring segment, facing along that gap. For example, corner 3 clockwise gives
        /// 3+1=4, (4+4)%4=0; corner 0 counterclockwise gives 0-1=-1, (-1+4)%4=3.
        /// </summary>
        public bool RouteInsideSkatingLocation(Sim sim, Skate interaction, int entranceUsed)
        {
            if (mOuterRouteVerts == null)
                return false;
            Corner corner = GetCornerForSim(sim);
            if (corner != Corner.Invalid)
            {
                int index = (int)corner;
                Vector3 cornerVec = mCornerVectors[index];
                int relOffsetIndex = index + RotationModifier;
                // Adding 4 first keeps the index non-negative, since C# % keeps the sign of a
                // negative operand.
                relOffsetIndex = (relOffsetIndex + 4) % 4;
                Vector3 otherPoint = mOuterRouteVerts[relOffsetIndex][0];

                Route route = sim.CreateRoute();
                route.SetOption(Route.RouteOption.ForceNoSnap, true);
                Vector3 avgVec = (cornerVec + otherPoint) / 2.0f;
                RouteDestinations.PointDestination dest = new RouteDestinations.PointDestination();
                dest.mPoint = avgVec;
                Vector3 lookAt = otherPoint - cornerVec;
                dest.mFacingDirection = lookAt.Normalize();
                route.AddDestination(dest);
                // Ignoring the pond object itself keeps it from blocking its own route.
                route.AddObjectToIgnoreForRoute(ObjectId);
                route.Plan();
                bool success = false;
                try
                {
                    // While on this list the Sim counts in GetTotalNumberOfSkaters and
                    // IsRinkOccupiedBySim. The finally block takes it off even if DoRoute throws.
                    AddToRoutingReferenceList(sim);
                    success = sim.DoRoute(route);
                }
                finally
                {
                    RemoveFromRoutingReferenceList(sim);
                }
                return success;
            }
            return false;
        }

        public void FinishedWaitingAtEntrance(int entranceUsed, Sim sim)
        {
        }

        public virtual void FinishedWaitingAtExit(int exit, Sim s, Skate interaction)
        {
        }

        /// <summary>
        /// Returns false and changes nothing for a Sim who is already registered.
        /// </summary>
        public bool RegisterSkater(Sim s)
        {
            ulong simId = s.SimDescription.SimDescriptionId;
            if ((mSkaters == null) || (!mSkaters.ContainsKey(simId)))
            {
                // Register the skater for this skating rink.
                Lazy.Set(ref mSkaters, simId, Lane.Invalid);

                // Set the avoidance field for the Skater.
                SimRoutingComponent routing = s.SimRoutingComponent;
                // Skaters get no pausing, a 1.5x avoidance range with 0.5 smoothing, no
                // obstruction handling and peer steering. UnregisterSkater sets fixed values back
                // (true, 1.0, 0, true, off), not whatever the Sim had before.
                routing.AllowPausingToLetOtherSimsPass = false;
                routing.SetAvoidanceFieldRangeScale(1.5f);
                routing.SetAvoidanceFieldSmoothing(0.5f);
                routing.SetShouldHandleObstructionsEncountered(false);
                routing.SetSteeringOption(Route.SteeringOptions.PeerSteering, true);

                // Disable LookAts for the skater.
                s.LookAtManager.DisableLookAts();

                // Add to use list if desired. Note that the skaters list is NOT the same as a
                // routing reference list, the two must be kept separate.
                if (AddToUseListWhenRegisteringSkater && !IsActorUsingMe(s))
                    AddToUseList(s);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing for a Sim who is not registered, including when mSkaters is null.
        /// </summary>
        public virtual void UnregisterSkater(Sim s)
        {
            ulong simId = s.SimDescription.SimDescriptionId;
            if ((mSkaters != null) && (mSkaters.ContainsKey(simId)))
            {
                Lazy.RemoveKey(ref mSkaters, simId);

                // Set the avoidance field for the Skater.
                SimRoutingComponent routing = s.SimRoutingComponent;
                routing.AllowPausingToLetOtherSimsPass = true;
                routing.SetAvoidanceFieldRangeScale(1.0f);
                routing.SetAvoidanceFieldSmoothing(0);
                routing.SetShouldHandleObstructionsEncountered(true);
                routing.SetSteeringOption(Route.SteeringOptions.PeerSteering, false);

                // Enable LookAts for the skater.
                s.LookAtManager.EnableLookAts();

                // Remove from use list if required, but only if they are using it.
                if (AddToUseListWhenRegisteringSkater && IsActorUsingMe(s))
                    RemoveFromUseList(s);
            }
        }

        public Dictionary<ulong, Lane> Skaters
        {
            get
            {
                return mSkaters;
            }
        }

        /// <summary>
        /// Returns Lane.Invalid both for an unregistered Sim and when no table exists.
        /// </summary>
        public Lane GetLaneForSkater(ulong simId)
        {
            Lane lane;
            if (Lazy.TryGetValue(mSkaters, simId, out lane))
                return lane;
            return Lane.Invalid;
        }

        protected int RotationModifier
        {
            get
            {
                return (mIsClockwise ? 1 : -1);
            }
        }

        /// <summary>
        /// Counts registered skaters already on the lane against its limit. Any lane other than
        /// Inside or Outside keeps max at 0, so 0 &gt;= 0 always reports it full, as does Inside
        /// when the pond has no inner route.
        /// </summary>
        public bool IsLaneFull(Lane lane)
        {
            int max = 0;
            switch (lane)
            {
                case Lane.Inside:
                    if (mInnerRouteVerts == null)
                        return true;
                    max = mMaxSkatersInsideRoute;
                    break;
                case Lane.Outside:
                    max = mMaxSkatersOutsideRoute;
                    break;
            }
            int num = 0;
            if (mSkaters != null)
                foreach (KeyValuePair<ulong, Lane> skater in mSkaters)
                {
                    if (skater.Value == lane)
                        num++;
                }
            return (num >= max);
        }

        /// <summary>
        /// Note this is very inefficient, so be mindful of that!
        /// </summary>
        /// <returns>Total count of Sims either registered in the skaters list OR on the routing reference list</returns>
        public int GetTotalNumberOfSkaters()
        {
            // Counts registered skaters, adds Sims routing in with a Skate aimed at this rink who
            // are not yet registered, then subtracts users whose Skate here is exiting. Example: 3
            // registered, 1 arriving and 1 exiting gives 3 + 1 - 1 = 3.
            int num = (mSkaters == null) ? 0 : mSkaters.Count;
            if (RoutingReferenceList != null)
            {
                foreach (Sim sim in RoutingReferenceList)
                {
                    Skate ski = sim.CurrentInteraction as Skate;
                    if (ski != null && ski.Target == this)
                    {
                        if (mSkaters == null || !mSkaters.ContainsKey(sim.SimDescription.SimDescriptionId))
                            num++;
                    }
                }
            }

            foreach (Sim sim in ActorsUsingMe)
            {
                Skate ski = sim.CurrentInteraction as Skate;
                if (ski != null && ski.Target == this && ski.IsExiting)
                {
                    // don't count this sim any more because they are 
                    // about to leave the rink.

                    num--;
                }
            }

            return num;
        }

        public int MaxSkatersTotal
        {
            get
            {
                return (mMaxSkatersInsideRoute + mMaxSkatersOutsideRoute);
            }
        }

        /// <summary>
        /// Returns true only when a registered Sim's lane actually changes. Lane.Invalid, an
        /// unknown Sim or the same lane give false.
        /// </summary>
        public bool SetLaneForSkater(ulong simId, Lane lane)
        {
            if (lane == Lane.Invalid || mSkaters == null || !mSkaters.ContainsKey(simId))
                return false;
            if (mSkaters[simId] == lane)
                return false;
            mSkaters[simId] = lane;
            return true;
        }

        /// <summary>
        /// Joins the four corner segments into one lap. The inside lane always runs 0 to 3. The
        /// outside lane runs 3 down to 0 when counterclockwise, while the point order inside each
        /// segment is kept.
        /// </summary>
        public List<Vector3> GetAllRouteVerts(Lane lane)
        {
            List<Vector3>[] routeVectors = null;
            switch (lane)
            {
                case Lane.Inside:
                    if (mInnerRouteVerts == null)
                        return null;
                    routeVectors = mInnerRouteVerts;
                    break;
                case Lane.Outside:
                    routeVectors = mOuterRouteVerts;
                    break;
            }
            List<Vector3> list = new List<Vector3>();
            if (lane == Lane.Inside || mIsClockwise)
            {
                for (int i = 0; i < 4; i++)
                    list.AddRange(routeVectors[i]);
            }
            else
            {
                for (int i = 3; i >= 0; i--)
                    list.AddRange(routeVectors[i]);
            }
            return list;
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing matches. Only Sims that are instantiated
        /// and currently in some Skate interaction are included.
        /// </summary>
        public List<ulong> GetSimsAssignedToLane(Lane lane)
        {
            List<ulong> list = null;
            if (mSkaters == null)
                return list;
            foreach (KeyValuePair<ulong, Lane> kvp in mSkaters)
            {
                if (kvp.Value == lane)
                {
                    Sim sim = SimDescription.GetCreatedSim(kvp.Key);
                    if (sim != null)
                    {
                        Skate ski = sim.CurrentInteraction as Skate;
                        if (ski != null)
                            Lazy.Add(ref list, kvp.Key);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Return the available slots for a single spin.
        /// </summary>
        public virtual Vector3[] GetSpinSlotPositions()
        {
            // The default is one slot at the object position; subclasses may offer more.
            return new Vector3[] { Position };
        }

        /// <summary>
        /// Get the route that both Sims will take to a couples spin.
        /// </summary>
        public List<Vector3> GetSpinRouteVerts(Vector3 spinSlotPos, bool isSingleSpin, bool isMaster, CouplesSpinJig spinJig, Corner ignoreCorner, out Corner cornerUsed)
        {
            bool isInner = false;
            List<Vector3>[] routeVectors = mOuterRouteVerts;
            if (mInnerRouteVerts != null)
            {
                routeVectors = mInnerRouteVerts;
                isInner = true;
            }

            // Determine which corner is closest to us
            List<int> closestCorners = new List<int>();
            // These are squared distances, so corners are compared without taking a square root.
            float closestSqrtDist = float.MaxValue;
            for (int i = 0; i < mCornerVectors.Length; i++)
            {
                if (ignoreCorner != (Corner)i)
                {
                    float sqrtDist = (mCornerVectors[i] - spinSlotPos).LengthSqr();
                    if (sqrtDist < closestSqrtDist)
                    {
                        closestSqrtDist = sqrtDist;
                        closestCorners.Clear();
                        closestCorners.Add(i);
                    }
                    else if (sqrtDist == closestSqrtDist)
                    {
                        closestCorners.Add(i);
                    }
                }
            }

            int startIndex = closestCorners[0];
            if (closestCorners.Count > 1)
                startIndex = RandomUtil.GetRandomObjectFromList(closestCorners);
            cornerUsed = (Corner)startIndex;

            List<Vector3> verts = new List<Vector3>();

            if (isInner || mIsClockwise)
            {
                for (int i = 0; i < 4; i++)
                {
                    int index = (i + startIndex) % 4;
                    verts.AddRange(routeVectors[index]);
                }
            }
            else
            {
                for (int i = 3; i >= 0; i--)
                {
                    int index = (i + startIndex) % 4;
                    verts.AddRange(routeVectors[index]);
                }
            }

            Vector3 spinSlot = spinSlotPos;
            if (!isSingleSpin)
                spinSlot = spinJig.GetPositionOfSlot(isMaster ? CouplesSpinJig.MasterSlot : CouplesSpinJig.SlaveSlot);

            verts.Add(spinSlot);

            return verts;
        }

        public bool CanSimExitNow(int exit, Sim s)
        {
            return true;
        }

        /// <summary>
        /// Both directions end at corner c+1 for the Sim's nearest corner c. For c=0, clockwise
        /// gives segments 1,2,3,0 and then corner 1. Counterclockwise gives points 2-3 of segment
        /// 1, then segments 0,3,2, then points 0-1 of segment 1, then corner 1.
        /// </summary>
        public List<Vector3> GetExitRouteVerts(Sim sim, int exitIndex)
         {
            List<Vector3> verts = new List<Vector3>();
            Corner corner = GetCornerForSim(sim);
            if (corner != Corner.Invalid)
            {
                int cornerIndex = (int)corner;
                cornerIndex = (cornerIndex + 1) % 4;

                if (mIsClockwise)
                    for (int i = 0; i < 4; i++)
                    {
                        verts.AddRange(mOuterRouteVerts[cornerIndex]);
                        cornerIndex = (cornerIndex + 1) % 4;
                    }
                else
                {
                    // Splits segment c+1 at point 2, so that segment must hold at least four
                    // points here.
                    int bailOutPoint = 2;
                    for (int i = bailOutPoint; i < 4; i++)
                        verts.Add(mOuterRouteVerts[cornerIndex][i]);
                    cornerIndex = (cornerIndex + 3) % 4;
                    for (int i = 0; i < 3; i++)
                    {
                        verts.AddRange(mOuterRouteVerts[cornerIndex]);
                        cornerIndex = (cornerIndex + 3) % 4;
                    }
                    for (int i = 0; i < bailOutPoint; i++)
                        verts.Add(mOuterRouteVerts[cornerIndex][i]);
                }

                verts.Add(mCornerVectors[cornerIndex]);
            }
            return verts;
        }

        /// <summary>
        /// Return the corner that this sim is currently closest to.
        /// </summary>
        public Corner GetCornerForSim(ulong simId)
        {
            if (mSkaters == null || mSkaters.Count == 0)
                return Corner.Invalid;
            Sim sim = SimDescription.GetCreatedSim(simId);
            if (sim == null)
                return Corner.Invalid;
            return GetCornerForSim(sim);
        }

        /// <summary>
        /// Picks the corner with the smallest squared distance. On a tie the lower index wins, so
        /// NW (index 0) is the default.
        /// </summary>
        private Corner GetCornerForSim(Sim sim)
        {
            Vector3 simPosition = sim.Position;

            // Determine which corner is closest to us
            float sqrtDist = (mCornerVectors[0] - simPosition).LengthSqr();
            Corner cornerUsing = Corner.NW;
            for (int i = 1; i < 4; i++)
            {
                float sqrtDist2 = (mCornerVectors[i] - simPosition).LengthSqr();
                if (sqrtDist2 < sqrtDist)
                {
                    sqrtDist = sqrtDist2;
                    cornerUsing = (Corner)i;
                }
            }
            return cornerUsing;
        }

        public bool JoinExitQueue(Sim s, ref int exitUsed)
        {
            exitUsed = -1;
            return true;
        }

        /// <summary>
        /// A Sim counts as here if registered, on the routing reference list, or on the use list
        /// with a Skate aimed at this rink.
        /// </summary>
        public bool IsRinkOccupiedBySim(Sim sim)
        {
            if (mSkaters != null && mSkaters.ContainsKey(sim.SimDescription.SimDescriptionId))
                return true;
            if (RoutingReferenceList != null && RoutingReferenceList.Contains(sim))
                return true;
            if (IsActorUsingMe(sim))
            {
                Skate ski = sim.CurrentInteraction as Skate;
                if (ski != null && ski.Target == this)
                    return true;
            }
            return false;
        }

        public bool AnimateGetIntoAndOutOfSkates
        {
            get
            {
                return false;
            }
        }

        public bool RouteOutOfSkatingLocation(Sim sim, int exitUsed)
        {
            // The exit index is ignored; the Sim is simply routed to the pond shore.
            return PondManager.RouteToShoreline(sim);
        }

        public string SingleSpinJigName
        {
            get { return kPondSingleSpinJig; }
        }

        public string CoupleSpinJigName
        {
            get { return kPondCoupleSpinJig; }
        }

        public bool RouteToBestWatchPosition(Sim sim)
        {
            // Emulate the GameObjectHit produced by the interaction test script call.
            var gameObjectHit = InteractionInstance.CreateFakeGameObjectHit(this.PositionOnFloor);

            // Builds a fake hit at the floor position and reuses fishing routing to reach a spot
            // to watch from.
            return FishHere.RouteToFishingLocation(gameObjectHit.mPoint, sim, gameObjectHit.mType, gameObjectHit.mId);
        }

        public abstract bool HasRoomForAnotherSkaterToJoin();
        public abstract IEnumerable<Sim> GetSimsForAskToJoinList(Sim actor);
        public abstract ISkatableObject GetSkatableObjectForAskToJoin(Sim simJoining);

        /// <summary>
        /// Decides whether registering also adds the Sim to the use list. ClearPondRinkCalculations
        /// unregisters only Sims found on that list.
        /// </summary>
        protected abstract bool AddToUseListWhenRegisteringSkater { get; }
    }
}
