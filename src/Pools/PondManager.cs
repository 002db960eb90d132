/*
 * Resolves world positions to ponds and drives what sims do on them. A point inside a lot maps to
 * that lot's LotPond object, and a point off any lot maps to a WorldPond looked up by id. Shared
 * static state is built by OnStartup and released by OnShutdown: a table of world ponds plus one
 * hidden helper object that stands in for them as a game object. Until OnStartup runs, lookups of
 * world ponds return null. The rest routes sims to shorelines, cancels pond interactions when the
 * pond state changes, gates the skating and debug terrain interactions, and picks a sim's posture
 * when a route starts onto a pond.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Routing;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Pools
{
    /// <summary>
    /// Every member is static; the two PersistableStatic fields are the only mutable state shared
    /// between these methods and the nested interactions.
    /// </summary>
    public static class PondManager
    {
        // ------------------ globals ----------------------

        static readonly string sLocalizationKey = "Gameplay/Pools/Pond:";
        
        /// <summary>
        /// Read only in StartRoutingOnPondRouteAction, compared with &gt;= against the sim's
        /// Skating level. With 3, a level-3 sim crosses frozen ice on skates even without a skate
        /// interaction, while a level-2 sim does the cautious walk; occult skaters skip this check.
        /// </summary>
        [Tunable] 
        [TunableComment("Range: non negative ints. Minimum skating skill required to skate across a pond instead of using cautious walk")]
        static int kMinSkateLevelToAutoSkateAcrossPonds = 3;

        [TunableComment("Range: positive floats in sim mins. When sims do a cautious walk on the pond, this is the frequency at which we roll for stumbling")]
        [Tunable]
        public static float kCautiousWalkStumbleCheckFrequency = 5f;

        [TunableComment("Range: positive floats 0-100. When sims do a cautious walk on the pond, this is the chance they'll stumble whenever we check for stumbling")]
        [Tunable]
        public static float kCautiousWalkStumbleChance = 75f;

        [TunableComment( "Range: positive ints. In the worst case, if a sim can't route to a place on the pond shoreline after this many tries, we will teleport them to a safe location." )]
        [Tunable]
        public static int kNumTriesToRouteOffPondBeforeTeleporting = 3;

        [Tunable]
        [TunableComment("Range: positive floats. If ice is melting/freezing and pond freezing level is above this threshold, we'll show the unstable ice tooltip. This is to make it clear to players taht even though the ice looks frozen, you can't skate on it just yet.")]
        public static float kPondFreezeLevelToShowUnstableIceTooltip = 60f;

        [TunableComment("Range: positive floats. When clicking on a world pond and doing ask to join, sims within this tunable radius of the actor will show up in the dialog box.")]
        [Tunable]
        public static float kWorldPondAskToJoinQueryRadius = 100f;

        [Tunable]
        [TunableComment("Range: positive floats. When clicking on a world pond and trying to get the closest skating area, if none are in this radius, we'll try to create a new skating area.")]
        public static float kWorldPondSelectClosestSkatingAreaMaxRadius = 100f;

        // ------------------ Globals **update PersistenceImpl** ---------------------
        [PersistableStatic(false)]
        static PairedListDictionary<uint, WorldPond> sWorldPonds = null;

        /// <summary>
        /// Shared by all world ponds, unlike sWorldPonds above, which holds one WorldPond per
        /// engine pond id on lot 0. Both stay null on worlds with no world ponds, so every reader
        /// null-checks them.
        /// </summary>
        [PersistableStatic(false)]
        static WorldPondHelper sWorldPondObject = null;


        // ------------------------------ localization ---------------------------------
        public static string LocalizeString(string name, params object[] parameters)
        {
            // The name is appended directly, so "Foo" becomes the prefix above followed by "Foo".
            return Localization.LocalizeString(sLocalizationKey + name, parameters);
        }

        // ------------------------------ public ---------------------------------

        // sim tried to jump in the water, so instead just route them to the edge
        public static bool RouteToShoreline(Sim sim)
        {
            // did we click on a pond?
            Vector3 pos = sim.PositionOnFloor;
            // A sim not standing on any pond has nothing to route away from, so this counts as
            // success. Otherwise three strategies are tried in order: the pond's own shoreline
            // points, an engine shoreline search, and, for world ponds only, the nearest swimming
            // point.
            IPond pond = GetPondAtPoint(pos);
            if (pond == null)
            {
                return true;
            }

            // Null or empty output from the pond falls back to the engine search around the sim in
            // GetPositionsOnShoreline.
            Vector3[] posArray = pond.GetShorelinePoints(pos);
            if (posArray == null || posArray.Length <= 0)
            {
                posArray = PondManager.GetPositionsOnShoreline(sim);
            }
            
            // Make a route list
            if (posArray != null && posArray.Length > 0)
            {
                Route r = sim.CreateRoute();
                r.SetOption(Route.RouteOption.IsVirtual, true); //no reservations
                LotLocation lotLoc;
                lotLoc = new LotLocation();
                ulong lotId = World.GetLotLocation(sim.Position, ref lotLoc);
                // posArray supplies the destination candidates. If planning fails, control falls
                // through to the swimming-point fallback instead of returning.
                Route.CreateRouteToNaturalWaterBody(false, r, sim.Position, posArray, lotId, lotLoc, null);
                RoutePlanResult result = r.Plan();
                if (result.Succeeded())
                    return sim.DoRoute(r);
            }

            // A lot pond whose shoreline route could not be planned gets no second attempt and the
            // method returns false.
            if (pond is WorldPond)
            {
                Vector3 swimmingPoint = Vector3.Zero;
                Vector3 swimmingPointNormal = Vector3.Zero;
                if (World.GetNearestSwimmingPoint(sim.PositionOnFloor, ref swimmingPoint, ref swimmingPointNormal))
                {
                    Route r = sim.CreateRoute();
                    r.SetOption(Route.RouteOption.IsVirtual, true); //no reservations
                    r.SetOption(Route.RouteOption.HandleUnreservedSteps, true);
                    r.SetOption(Route.RouteOption.HandleAllSteps, true);

                    if (r.PlanToPoint(swimmingPoint).Succeeded())
                    {
                        return sim.DoRoute(r);
                    }
                }
            }

			// False means no route could be planned. When a route was planned, the result of
			// DoRoute is returned instead.
			return false;
        }

		/// <summary>
		/// Searches the shoreline around the sim first. If that finds nothing, it searches again
		/// from the representative position of the pond under the sim, unless that position is
		/// Vector3.Invalid. The result can still be null or empty, which callers must handle.
		/// </summary>
		public static Vector3[] GetPositionsOnShoreline(Sim sim)
		{
            Vector3[] posResults = null;
            Quaternion[] quatResults;
            World.FindPlacesOnShoreline(sim.Proxy, sim.Position, 24, true, out posResults, out quatResults);

            if (posResults == null || posResults.Length == 0)
            {
                IPond pondRepAdjustedTo = GetPondAtPoint(sim.Position);
                if (pondRepAdjustedTo != null && pondRepAdjustedTo.RepresentativePondPosition() != Vector3.Invalid)
                {
                    World.FindPlacesOnShoreline(sim.Proxy, (pondRepAdjustedTo as IPond).RepresentativePondPosition(), 24, true, out posResults, out quatResults);
                }
            }
		    return posResults;
		}

        /// <summary>
        /// Finds shoreline places around trySpot and returns false at once if the search fails. It
        /// then routes the actor unless the actor is already close enough, and finishes by turning
        /// the actor to face trySpot. It returns true only when the route (if any) and the turn
        /// both succeed.
        /// </summary>
        public static bool RouteToSkatingLocation(Vector3 trySpot, Sim Actor, out Vector3[] posResults )
        {
            Quaternion[] quatResults;
            if( !World.FindPlacesOnShoreline( Actor.Proxy, trySpot, 24, true, out posResults, out quatResults ) )
                return false;
            
            Route r = Actor.CreateRoute();
            r.SetOption(Route.RouteOption.HandleUnreservedSteps, true);
            r.SetOption(Route.RouteOption.IsVirtual, false); //This fixes an odd issue for ducks where they would not be able to find shoreline points to consider they weren't reserving things.
            LotLocation lotLoc;
            lotLoc = LotLocation.Invalid;
            ulong lotId = World.GetLotLocation(trySpot, ref lotLoc);
            bool doRoute = true;
            // The level is forced to 0 before the lot location is handed to the route builder,
            // whatever floor the lookup reported at trySpot.
            lotLoc.mLevel = 0;
            // A lot id of 0 means trySpot is off every lot, the same test GetPondAtPoint uses to
            // pick a world pond. On a lot, a sim already near the shoreline at trySpot skips
            // routing and only turns.
            bool bCreateRouteToWater = ( lotId == 0 );
            if (!bCreateRouteToWater && World.IsSimNearShoreline(Actor.Proxy, trySpot))
            {
                doRoute = false;
            }
            else
            {
                Route.CreateRouteToNaturalWaterBody(bCreateRouteToWater, r, trySpot, posResults, lotId, lotLoc, null);
            }
    
            if (doRoute)
            {
                r.Plan();
                if (Actor.DoRoute(r) == false)
                    return false;
            }
           

            // Runs on both branches, so a sim that skipped routing still ends facing the spot.
            if (Actor.RouteTurnToFace(trySpot) == false)
                return false;

            return true;
        }

        // Returns true if no sims are using any lot pond or the world pond
        public static bool AllPondsClear()
        {
            // The first LotPond with UseCount above zero stops the scan. The world helper is
            // checked separately, so with no lot ponds and no helper the result is true.
            LotPond[] lotPondObjs = Queries.GetObjects<LotPond>();
            bool bResult = true;

            foreach (LotPond obj in lotPondObjs)
            {
                if (obj.UseCount > 0)
                {
                    bResult = false;
                    break;
                }
            }

            // also check the world pond
            if (WorldPondSingleton != null && WorldPondSingleton.UseCount > 0)
                bResult = false;

            return bResult;
        }

        public static void FinalizePondChangingToMeltingState()
        {
            // Only world ponds lose their skating areas here; lot ponds are not touched. It does
            // nothing before OnStartup or on worlds without world ponds.
            if (sWorldPonds != null)
                foreach (WorldPond wp in sWorldPonds.Values)
                    wp.DestroyAllSkatingAreas();
        }

        public static void OnPondStateChanged()
        {
            // Every LotPond refreshes its state, then the sims on its lot are told to stop pond
            // interactions. Ponds on the world lot or with no lot are skipped here, because the
            // world lot is handled once through the helper below. Two lot ponds on the same lot
            // make that lot's sims be processed twice.
            LotPond[] lotPondObjs = Queries.GetObjects<LotPond>();
            foreach (LotPond obj in lotPondObjs)
            {
                obj.ObjectStateChanged(true);

                if( obj.LotCurrent != null && !obj.LotCurrent.IsWorldLot )
                {
                    TellSimsOnLotToStopPondInteractions(obj.LotCurrent, obj);
                }
            }

            if (WorldPondSingleton != null)
            {
                WorldPondSingleton.ObjectStateChanged(true);

                // We want to send in the world lot here to make sure it's not null in this function if there are any sims in any world lots:
                Lot worldLot = LotManager.GetWorldLot();
                if (worldLot != null)
                {
                    TellSimsOnLotToStopPondInteractions(worldLot, WorldPondSingleton);
                }
            }
        }

        /// <summary>
        /// Lounging sims whose previous posture was swimming in the world helper get a
        /// high-priority GetOutOfPool queued next. Lounging sims never get cancelled. Every other
        /// actor whose current interaction is an IPondInteraction on water-pond terrain gets
        /// CanceledByScript and a dislike speech balloon. The pond argument only supplies the
        /// balloon's thumbnail.
        /// </summary>
        static void TellSimsOnLotToStopPondInteractions( Lot lot, GameObject pond )
        {
            foreach( Sim actor in lot.GetAllActors() )
            {
                if( actor.Posture is PoolLounger.RelaxingPosture )
                {
                    // check if the sim is laying in the pond... if they are let them get out of the pond first
                    SwimmingInPool swimmingPosture = actor.Posture.PreviousPosture as SwimmingInPool;
                    if( swimmingPosture != null )
                    {
                        // A lounger whose swimming container is anything other than the world
                        // helper, such as a lot pond, has no exit queued.
                        WorldPondHelper wp = swimmingPosture.Container as WorldPondHelper;
                        if( wp != null )
                        {
                            InteractionInstance exitPoolChoice = GetOutOfPool.Singleton.CreateInstance(wp, actor, 
                                new InteractionPriority(InteractionPriorityLevel.High), false, false);
                            if( exitPoolChoice != null )
                            {
                                actor.InteractionQueue.AddNext( exitPoolChoice );
                            }
                        }
                    }

                    // Skips the cancel-and-balloon step below for every lounger, whether or not an
                    // exit was queued.
                    continue;
                }

                InteractionInstance iObj = actor.CurrentInteraction;
                IPondInteraction pondInteractionInProgress = iObj as IPondInteraction;
                if( pondInteractionInProgress != null && pondInteractionInProgress.TerrainIsWaterPond )
                {
                    actor.AddExitReason(ExitReason.CanceledByScript);

                    // also play a balloon
                    ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(pond.GetThoughtBalloonThumbnailKey());
                    bd.LowAxis = ThoughtBalloonAxis.kDislike;
                    bd.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                    bd.mPriority = ThoughtBalloonPriority.High;
                    actor.ThoughtBalloonManager.ShowBalloon(bd);
                }
            }
        }

        // ------------------------------ query/const access ---------------------------------

        public static bool ArePondsLiquid()
        {
            // With seasons off, ponds are always liquid and never frozen. With seasons on, any
            // PondState other than Liquid or FrozenSolid makes both this method and ArePondsFrozen
            // return false.
            return !SeasonsManager.Enabled || SeasonsManager.CurrentPondState == PondState.Liquid;
        }

        public static bool ArePondsFrozen()
        {
            return SeasonsManager.Enabled && SeasonsManager.CurrentPondState == PondState.FrozenSolid;
        }

        /// <summary>
        /// The engine returns a pond id scoped to the lot containing the point, and 0 for no pond.
        /// For lot id 0 the id is looked up in the world-pond table. For any other lot, the pond
        /// info gives the object id of the LotPond. The result is null when there is no pond, the
        /// world id is unknown, the info lookup fails or the object id is invalid.
        /// </summary>
        public static IPond GetPondAtPoint(Vector3 location)
        {
            // Remember the pond map is per lot, so we need to grab the lot the target is on
            LotLocation lotLoc = LotLocation.Invalid;
            ulong lotId = World.GetLotLocation(location, ref lotLoc);

            uint worldPondId = World.GetPondAtPoint(lotId, location);
            // 0 means invalid
            if (worldPondId != 0)
            {
                if (lotId == 0)
                {
                    // Returns null when the id is not in the table.
                    return GetWorldPondFromId(worldPondId);
                }

                PondInfo pondInfoOut = PondInfo.Invalid;
                if (World.GetPondInfo(worldPondId, lotId, ref pondInfoOut))
                {
                    // Wraps the raw object id from the pond info so the LotPond instance can be
                    // fetched. The result is cast with "as", so it is null if that object is not a
                    // LotPond.
                    ObjectGuid pondObjGuid = new ObjectGuid(pondInfoOut.mObjectID);
                    if (pondObjGuid != ObjectGuid.InvalidObjectGuid)
                        return pondObjGuid.ObjectFromId<LotPond>() as IPond;
                }
            }

            return null;
        }

        /// <summary>
        /// The single helper object for all world ponds, not a WorldPond itself. It is null before
        /// OnStartup finds world ponds and again after OnShutdown.
        /// </summary>
        public static WorldPondHelper WorldPondSingleton
        {
            get { return sWorldPondObject; }
        }

        // ------------------------------ Singletons ---------------------------------
        public static void OnStartup()
        {
            // The table and helper are built only when sWorldPonds is still null and lot 0 reports
            // at least one pond id. The OnStartUp loop below runs on every call, so calling this
            // twice starts each WorldPond twice.
            if (sWorldPonds == null)
            {
                uint[] pondIds = null;
                if (World.GetAllPondIds(0, ref pondIds))
                {
                    if (pondIds != null)
                    {
                        if (pondIds.Length > 0)
                        {
                            sWorldPonds = new PairedListDictionary<uint, WorldPond>();
                            foreach (uint id in pondIds)
                            {
                                sWorldPonds.Add(id, new WorldPond(id));
                            }
                            // this creates the temporary rep object:
                            sWorldPondObject = GlobalFunctions.CreateObjectOutOfWorld("WorldPondHelper") as WorldPondHelper;

                            // Passes an all-bits-set mask to SetHiddenFlags, then adds InWorld
                            // even though the helper was created out of world.
                            sWorldPondObject.SetHiddenFlags(unchecked((HiddenFlags)(0xFFFFFFFF)));
                            sWorldPondObject.AddFlags(GameObject.FlagField.InWorld);
                        }
                    }
                }
            }
            if (sWorldPonds != null)
            {
                foreach (WorldPond wp in sWorldPonds.Values)
                {
                    wp.OnStartUp();
                }
            }
        }

        /// <summary>
        /// Each WorldPond gets OnShutDown before the table is cleared and nulled, then the helper
        /// is destroyed. Afterwards GetPondAtPoint returns null for points off every lot, and a
        /// later OnStartup can rebuild both.
        /// </summary>
        public static void OnShutdown()
        {
            if (sWorldPonds != null)
            {
                foreach (WorldPond wp in sWorldPonds.Values)
                {
                    wp.OnShutDown();
                }
                sWorldPonds.Clear();
                sWorldPonds = null;
            }

            if ( sWorldPondObject != null )
            {
                sWorldPondObject.Destroy();
                sWorldPondObject = null;
            }
        }

        static WorldPond GetWorldPondFromId( uint worldPondId )
        {
            WorldPond worldPondObjectOutput = null;
            if (Lazy.TryGetValue<PairedListDictionary<uint, WorldPond>, uint, WorldPond>(sWorldPonds, worldPondId, out worldPondObjectOutput))
                return worldPondObjectOutput;

            return null;
        }

        /// <summary>
        /// Returns the table's own value collection, or null rather than an empty sequence when no
        /// table exists, so callers must null-check.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<WorldPond> GetAllWorldPonds()
        {
            if (sWorldPonds != null)
                return sWorldPonds.Values;
            
            return null;
        }

        /// <summary>
        /// Offered on terrain clicks over a pond. Run resolves the skatable terrain for the actor
        /// at the click and pushes a SkatingRink.Skate continuation carrying the original hit
        /// point.
        /// </summary>
        public class IceSkateHere : Sims3.Gameplay.Interactions.TerrainInteraction
        {
            sealed class Definition : InteractionDefinition<Sim, Terrain, IceSkateHere>
            {
                /// <summary>
                /// Always passes; the real gating is in the parameters overload below.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// The base test always runs before the pond skate check, which decides the
                /// tooltip. If base passes and the pond refuses, the pond's tooltip shows and
                /// Def_TestFailed is returned. If base fails and the pond allows, base's tooltip
                /// and result are used. If both fail, the result is Def_TestFailed with no tooltip
                /// set.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
                {
                    GameObjectHit hit = parameters.Hit;
                    if( hit.mType == GameObjectHitType.Terrain )
                    {
                        IPond pond = GetPondAtPoint( hit.mPoint );
                        if( pond == null )
                            return InteractionTestResult.Gen_BadTerrainType;

                        GreyedOutTooltipCallback fail = null;
                        InteractionTestResult result = base.Test(ref parameters, ref fail );
                        bool success = InteractionDefinitionUtilities.IsPass( result );

                        GreyedOutTooltipCallback testPondResult = null;
                        if( !pond.CanSkateOnPond( parameters.Actor as Sim, ref testPondResult ) )
                        {
                            if( success )
                                greyedOutTooltipCallback = testPondResult;

                            return InteractionTestResult.Def_TestFailed;
                        }

                        if( !success )
                            greyedOutTooltipCallback = fail;

                        return result;
                    }
                    else
                        return InteractionTestResult.Gen_BadTerrainType;
                }
            }
            public static readonly InteractionDefinition Singleton = new IceSkateHere.Definition();

            public override ThumbnailKey GetIconKey()
            {
                // Uses the skating rink's icon hash rather than the pond's, so this entry shows a
                // skate icon.
                return new ThumbnailKey( new ResourceKey( SkatingRink.kIceSkateIconNameHash, 0x2F7D0004, ResourceUtils.ProductVersionToGroupId( ProductVersion.EP8 ) ), ThumbnailSize.Medium );
            }

            protected override bool Run()
            {
                IPond pond = GetPondAtPoint(Hit.mPoint);

                if( pond == null )
                    return false;

                // A pond with no skatable terrain for this actor at the click fails the
                // interaction.
                SkatableTerrain sa = pond.GetSkatableTerrainForActor( Actor, Hit.mPoint, true );

                if( sa == null )
                    return false;

                // Handing over Hit lets the skate interaction use the clicked point. If no Skate
                // instance is produced, Run returns true without pushing anything.
                SkatingRink.Skate i = SkatingRink.Skate.Singleton.CreateInstance( sa, Actor, GetPriority(), Autonomous, CancellableByPlayer ) as SkatingRink.Skate;
                if( i != null )
                {
                    i.PondTerrainHit = Hit;
                    return TryPushAsContinuation(i);

                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Unlike IceSkateHere, it needs an existing pond skating area under the click, not just a
        /// pond, so it is only offered where a skating area is found at that point.
        /// </summary>
        public class WatchSkatersHere : Sims3.Gameplay.Interactions.TerrainInteraction
        {
            sealed class Definition : InteractionDefinition<Sim, Terrain, WatchSkatersHere>
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
                {
                    GameObjectHit hit = parameters.Hit;
                    if( hit.mType == GameObjectHitType.Terrain )
                    {
                        SkatableTerrain sa = SkatableTerrain.GetPondSkatingAreaAtPoint( hit.mPoint );

                        if( sa == null )
                            return InteractionTestResult.Gen_BadTerrainType;

                        // Reuses the rink's shared watch test, and a failure here sets no tooltip.
                        if( !SkatingRink.SharedCanWatchSkatersTest( parameters.Actor as Sim, sa ) )
                            return InteractionTestResult.Def_TestFailed;

                        return base.Test(ref parameters, ref greyedOutTooltipCallback );
                    }
                    else
                        return InteractionTestResult.Gen_BadTerrainType;
                }
            }

            public static readonly InteractionDefinition Singleton = new WatchSkatersHere.Definition();

            public override ThumbnailKey GetIconKey()
            {
                // Uses LotPond's icon with group 0, unlike the versioned group IceSkateHere uses.
                return new ThumbnailKey( new ResourceKey( LotPond.kIconNameHash, 0x2F7D0004, 0 ), ThumbnailSize.Medium );
            }

            protected override bool Run()
            {
                SkatableTerrain sa = SkatableTerrain.GetPondSkatingAreaAtPoint( Hit.mPoint );

                if( sa == null )
                    return false;

                SkatingRink.WatchSkaters i = SkatingRink.WatchSkaters.Singleton.CreateInstance( sa, Actor, GetPriority(), Autonomous, CancellableByPlayer ) as SkatingRink.WatchSkaters;
                // A missing instance counts as success; otherwise the result is whether the
                // continuation was pushed.
                return i == null || TryPushAsContinuation(i);
            }
        }

        /// <summary>
        /// Offered only when the pond has no debug draw objects and allows drawing, while the
        /// undraw interaction below needs draw objects to exist. So the two are never offered
        /// together for the same pond.
        /// </summary>
        public sealed class DEBUG_DrawPondSkateRink : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            [DoesntRequireTuning]
            sealed class Definition : ImmediateInteractionDefinition<Sim, Terrain, DEBUG_DrawPondSkateRink>
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    // Fixed unlocalized label, unlike the localized strings elsewhere in this
                    // class.
                    return "DEBUG_DrawSkateRink";
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
                {
                    GameObjectHit hit = parameters.Hit;
                    if( hit.mType == GameObjectHitType.Terrain )
                    {
                        IPond pond = GetPondAtPoint(hit.mPoint);
                        if (pond == null)
                            return InteractionTestResult.Gen_BadTerrainType;

                        if( pond.DEBUG_HasDrawObjects() )
                            return InteractionTestResult.GenericFail;

                        if( !pond.DEBUG_CanDrawSkateRink() )
                            return InteractionTestResult.GenericFail;

                        return base.Test(ref parameters, ref greyedOutTooltipCallback );
                    }
                    else
                    {
                        return InteractionTestResult.Gen_BadTerrainType;
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new DEBUG_DrawPondSkateRink.Definition();

            protected override bool Run()
            {
                IPond pond = GetPondAtPoint(Hit.mPoint);

                if( pond == null )
                    return false;

                pond.DEBUG_DrawSkateRink();

                return true;
            }
        }

        /// <summary>
        /// Removes the debug skate-rink drawing that DEBUG_DrawPondSkateRink creates, and is only
        /// offered while draw objects exist.
        /// </summary>
        public sealed class DEBUG_UndrawPondSkateRink : ImmediateInteractionGameObjectHit<Sim, Terrain>
        {
            [Sims3.Gameplay.Autonomy.DoesntRequireTuning]
            sealed class Definition : ImmediateInteractionDefinition<Sim, Terrain, DEBUG_UndrawPondSkateRink>
            {
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    return "DEBUG_UndrawSkateRink";
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
                {
                    GameObjectHit hit = parameters.Hit;
                    if( hit.mType == GameObjectHitType.Terrain )
                    {
                        IPond pond = GetPondAtPoint(hit.mPoint);
                        if (pond == null)
                            return InteractionTestResult.Gen_BadTerrainType;

                        if( !pond.DEBUG_HasDrawObjects() )
                            return InteractionTestResult.GenericFail;

                        return base.Test(ref parameters, ref greyedOutTooltipCallback );
                    }
                    else
                    {
                        return InteractionTestResult.Gen_BadTerrainType;
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new DEBUG_UndrawPondSkateRink.Definition();

            protected override bool Run()
            {
                // The pond is looked up again from Hit because the test keeps no reference to it.
                IPond pond = GetPondAtPoint(Hit.mPoint);
                
                if( pond == null )
                    return false;

                pond.DEBUG_UndrawSkateRink();

                return true;
            }
        }

        /// <summary>
        /// Runs when a route begins onto a pond. It terminates if the sim was interrupted, makes
        /// the route non-virtual and replans if ponds are not FrozenSolid, and otherwise puts the
        /// sim into a pond routing posture if needed before following the subpath.
        /// </summary>
        public class StartRoutingOnPondRouteAction : FollowSubPathRouteAction
        {
            StartRoutingOnPondRouteAction() { }
            public StartRoutingOnPondRouteAction(Sim routingSim, Route r)
                : base(routingSim, r)
            { }


            public override RouteAction.ActionResult PerformAction()
            {
                Sim routingSim = RoutingObject as Sim;

                try
                {
                    // Interrupts are checked before anything else, so a cancelled sim never
                    // changes posture.
                    if (routingSim.HasExitReason((ExitReason)mRoute.ExitReasonsInterrupt))
                    {
                        AddFailureExplanation(FailureExplanation.CancelledByScript);
                        return RouteAction.ActionResult.Terminate;
                    }

                    // Liquid water, or any not fully frozen state, drops this pond subpath and
                    // forces a new non-virtual plan.
                    if (!ArePondsFrozen())
                    {
                        mRoute.SetOption(Route.RouteOption.IsVirtual, false);
                        return RouteAction.ActionResult.ContinueAndPopPathAndReplan;
                    }

                    // A sim already in the pond posture skips straight to following the subpath.
                    Ocean.PondAndOceanRoutingPosture pondPosture = routingSim.Posture as Ocean.PondAndOceanRoutingPosture;
                    if (pondPosture == null)
                    {
                        Sim.WalkStyle pathType = Sim.WalkStyle.CautiousWalkPond;
                        bool isFastSkaterInRoutedInteraction = false;
                        IPond pond = GetPondAtPoint(routingSim.Position);
                        if (pond == null)
                        {
                            // Also tries the point one forward vector ahead, which covers a sim
                            // standing just before the pond edge. If both lookups miss, the route
                            // ends.
                            pond = GetPondAtPoint(routingSim.Position + routingSim.ForwardVector);
                            if (pond == null)
                            {
                                AddFailureExplanation(FailureExplanation.CancelledByScript);
                                return RouteAction.ActionResult.Terminate;
                            } 

                        }
                        // The posture needs a GameObject: the LotPond itself, or the shared helper
                        // for world ponds. The route terminates if the helper is missing.
                        GameObject goPond = pond as LotPond;
                        if (goPond == null)
                        {
                            goPond = WorldPondSingleton;
                            if (goPond == null)
                            {
                                AddFailureExplanation(FailureExplanation.CancelledByScript);
                                return RouteAction.ActionResult.Terminate;
                            }
                        }
                        // A Skate interaction counts as skating here when its target is this
                        // LotPond, or a WorldPondSkatingArea while on a world pond. It also
                        // supplies the occult and outfit flags. Example: a non-occult level-3 sim
                        // with no skate interaction, clothes allowed and not a fast skater gets
                        // IceSkateSlow plus a new skate outfit, because shouldChangeOutfit
                        // defaults to true.
                        SkatingRink.Skate skateInteraction = routingSim.CurrentInteraction as SkatingRink.Skate;
                        bool isOccultSkater = false;
                        bool shouldChangeOutfit = true;
                        if (skateInteraction != null)
                        {
                            if (skateInteraction.Target is WorldPondSkatingArea && goPond == WorldPondSingleton)
                            {
                                isFastSkaterInRoutedInteraction = true;
                            }
                            else if (goPond == skateInteraction.Target)
                            {
                                isFastSkaterInRoutedInteraction = true;
                            }
                            isOccultSkater = skateInteraction.IsOccultSkater;
                            shouldChangeOutfit = skateInteraction.ShouldChangeOutfit;
                        }
                        // An occult skater whose interaction targets another pond skips the skill
                        // check and does the cautious walk.
                        if (!isOccultSkater && !isFastSkaterInRoutedInteraction
                             && routingSim.SkillManager.GetSkillLevel(SkillNames.Skating) >= kMinSkateLevelToAutoSkateAcrossPonds)
                        {
                            isFastSkaterInRoutedInteraction = true;
                        }
                        if (isFastSkaterInRoutedInteraction)
                        {
                            if (!routingSim.OccultManager.DisallowClothesChange() || isOccultSkater)
                            {
                                if (isOccultSkater)
                                {
                                    // Occult skaters run across the ice without changing outfit.
                                    pathType = Sim.WalkStyle.Run;
                                    pondPosture = new Ocean.PondAndOceanRoutingPosture(routingSim, pathType, goPond);
                                }
                                else
                                {
                                    if (SkatingRink.Skate.IsFastSkater(routingSim))
                                    {
                                        pathType = Sim.WalkStyle.IceSkate;
                                    }
                                    else
                                    {
                                        pathType = Sim.WalkStyle.IceSkateSlow;
                                    }
                                    if (shouldChangeOutfit)
                                    {
                                        // Starts at -1; CreateSkateOutfit writes the outfit to
                                        // use, and the posture receives that index.
                                        int outfitIndex = -1;
                                        SkatingRink.Skate.CreateSkateOutfit(routingSim, true, ref outfitIndex);
                                        pondPosture = new Ocean.PondAndOceanRoutingPosture(routingSim, pathType, goPond, outfitIndex);
                                    }
                                    else
                                    {
                                        pondPosture = new Ocean.PondAndOceanRoutingPosture(routingSim, pathType, goPond);
                                    }
                                }
                            }
                            else
                            {
                                // A qualifying sim whose occult state forbids clothes changes, and
                                // who is not an occult skater, falls back to the cautious walk.
                                pondPosture = new Ocean.PondAndOceanRoutingPosture(routingSim, pathType, goPond);
                            }
                        }
                        else
                        {
                            pondPosture = new Ocean.PondAndOceanRoutingPosture(routingSim, pathType, goPond);
                        }
                        // The enter animation plays only after the posture is assigned, and any
                        // pending push is then cleared.
                        routingSim.Posture = pondPosture;
                        pondPosture.AnimateEnterPostureIfNecessary();
                        routingSim.SimRoutingComponent.ClearPush();
                    }

                    return base.PerformAction();
                }
                finally
                {
                    // Runs on every exit, including terminate, replan and exceptions, so the sim
                    // can be pushed again.
                    routingSim.SimRoutingComponent.DisallowBeingPushed = false;
                }
            }

            /// <summary>
            /// Builds a fresh action from the same sim and route; it carries nothing else.
            /// </summary>
            public override FollowRouteAction Clone()
            {
                return new StartRoutingOnPondRouteAction(RoutingObject as Sim, mRoute);
            }

            /// <summary>
            /// Always forces the start animation for this action.
            /// </summary>
            public override bool ForceUseStartAnim
            {
                get { return true; }
            }
        }
    }
}
