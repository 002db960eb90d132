/*
 * Terrain-targeted interactions that let a Sim clean floor tiles, absorb a puddle as a plant Sim,
 * splash in outdoor puddles, or stare at a nearby object. MopPuddle and MopBurnt share one loop in
 * Mopping.Run. That loop repeatedly asks for the closest remaining tile, routes there and plays
 * the mop animation against a temporary jig for a timed loop. It then hands the tile to the
 * subclass's OnTileMopped, which clears it and raises events. Each Definition's parameterized Test
 * checks the clicked hit point (terrain type, puddle or burnt state, outdoors, blocking objects)
 * before deferring to base.Test. The mopping jig is destroyed either at the end of Run or in
 * Cleanup, so an interrupted interaction does not leave it in the world.
 */
namespace Sims3.Gameplay.Core
{
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Careers;
    using Sims3.Gameplay.Controllers;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.RealEstate;
    using Sims3.Gameplay.Services;
    using Sims3.Gameplay.ThoughtBalloons;
    using Sims3.Gameplay.TuningValues;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Utilities;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.Skills;
    using Sims3.SimIFace;
    using Sims3.UI;
    using System.Collections.Generic;
    using Queries = Sims3.Gameplay.Queries;


    public partial class Terrain : Abstracts.GameObject, ICanHaveInvalidObjectId
    {
        private sealed partial class AbsorbPuddle : PuddleInteraction
        {
            /// <summary>
            /// Shared definition instance through which this interaction is offered; the same
            /// pattern is used by every interaction in this file.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Handles a single tile for the plant-Sim variant: route, check that the tile can be
            /// mopped, play AbsorbPuddle for PuddleManager.TimeToMopPuddle, then remove the puddle.
            /// Routing failure and a blocked tile both set ExitReason.RouteFailed, so a caller
            /// looping over tiles can stop on HasExitReason. It follows the same steps as
            /// Mopping.MopTile, but removes the puddle itself instead of calling a subclass hook,
            /// and it exits through the "Exit" state.
            /// </summary>
            private void AbsorbTile(ulong lotId, Vector3 pos, IGameObject jig)
            {
                LotLocation loc = new LotLocation();
                // The tile is read at floor level so that CanMopPuddle and RemovePuddle address
                // the same lot location the puddle sits on.
                World.GetLotLocationAtFloor(pos, ref loc);
                if (!RouteToPuddle(lotId, pos, true))
                {
                    base.Actor.AddExitReason(ExitReason.RouteFailed);
                    return;
                }
                Abstracts.GameObject blocker;
                // The blocker out parameter is only used on the failure branch, to show what stood
                // in the way.
                if (PuddleManager.CanMopPuddle(lotId, loc, out blocker, false))
                {
                    if (World.IsOnPlatform(pos))
                    {
                        // On a platform the point is raised by 0.1875 before SetPosition and
                        // SetForward, so both the jig placement and its facing vector use the
                        // raised point.
                        pos.y += 0.1875f;
                    }
                    jig.SetPosition(pos);
                    jig.SetForward(pos - base.Actor.Position);
                    jig.AddToWorld();
                    // Clears other Sims away from the tile before the animation starts at that
                    // spot.
                    base.Actor.PushSims(pos, 1f);
                    base.mCurrentStateMachine.EnterState("x", "Enter");
                    AnimateSim("AbsorbPuddle");
                    // The puddle is removed only when the timed loop runs to completion; if it is
                    // cut short, the puddle stays, but the exit animation and jig removal still
                    // run.
                    if (DoTimedLoop(PuddleManager.TimeToMopPuddle))
                    {
                        PuddleManager.RemovePuddle(lotId, loc);
                    }
                    AnimateSim("Exit");
                    jig.RemoveFromWorld();
                }
                else
                {
                    // The route-failure balloon shows the blocking object's thumbnail, then
                    // RouteFailed stops any caller loop.
                    base.Actor.PlayRouteFailure(blocker.GetThoughtBalloonThumbnailKey());
                    base.Actor.AddExitReason(ExitReason.RouteFailed);
                }
            }

            /// <summary>
            /// Test valid target tile
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Terrain, AbsorbPuddle>, IOverridesVisualType, IHasTraitIcon
            {
                /// <summary>
                /// Only plant Sims pass the actor test, so other Sims never see this option.
                /// </summary>
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return actor.SimDescription.IsPlantSim;
                }


                /// <summary>
                /// The clicked point must pass TestTargetTile first; only then are the remaining
                /// checks in base.Test consulted.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (TestTargetTile(parameters.Hit.mPoint))
                    {
                        return base.Test(ref parameters, ref greyedOutTooltipCallback);
                    }
                    return InteractionTestResult.GenericFail;
                }

                /// <summary>
                /// Reporting the Trait visual type lets the menu draw this option with the icon
                /// returned by GetTraitIcon.
                /// </summary>
                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }

                public ResourceKey GetTraitIcon(Sim actor, Abstracts.GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_PlantSim_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
                }
            }
        }

        /// <summary>
        /// Shared mopping behaviour for MopPuddle and MopBurnt. Subclasses decide which tiles count
        /// (GetValidTiles, TestTile) and what "cleaned" means (OnTileMopped), while this class owns
        /// the jig, the state machine and the tile-by-tile loop.
        /// </summary>
        public abstract class Mopping : PuddleInteraction
        {
            /// <summary>
            /// The icon name is hashed once, when the type initialises, and reused by every
            /// GetIconKey call.
            /// </summary>
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_mop");

            /// <summary>
            /// Temporary jig bound to the "mopJig" actor of the state machine. It is owned by this
            /// instance and destroyed by whichever of Run or Cleanup reaches it first; setting it
            /// to null afterwards stops the other from destroying it twice.
            /// </summary>
            private IGameObject mJig;

            /// <summary>
            /// Called only after a tile's full timed loop finishes; implementations clear the tile
            /// and send cleaning events.
            /// </summary>
            protected abstract void OnTileMopped(ulong lotId, LotLocation location);
            /// <summary>
            /// Creates the jig and state machine, then mops tiles until none remain or an exit
            /// reason appears. Example: with three puddles on the lot, the Sim mops the one nearest
            /// the click, then the one nearest that spot, then the last. GetClosestPuddle then
            /// returns Vector3.Invalid and the loop ends with objectCleaned true. Run returns true
            /// even when no tile was mopped.
            /// </summary>
            protected override bool Run()
            {
                // The jig must exist before the state machine is acquired, because it is bound as
                // the "mopJig" actor just below.
                this.mJig = GlobalFunctions.CreateJigFromObject("TrashPileIndoor");
                base.mCurrentStateMachine = StateMachineClient.Acquire(base.Actor, "cleaningMop");
                base.mCurrentStateMachine.SetActor("x", base.Actor);
                base.mCurrentStateMachine.SetActor("mopJig", this.mJig);
                LotLocation loc = new LotLocation();
                Vector3 pos = base.Hit.mPoint;
                // The lot id comes from the clicked point, and every later tile search and removal
                // uses this same lot.
                ulong lotId = World.GetLotLocation(base.Hit.mPoint, ref loc);
                base.BeginCommodityUpdates();
                // The fun-motive hook runs only when the definition implements the
                // cleaning-definition interface; both mopping definitions in this file do.
                CleanableComponent.ICleaningInteractionDefinition definition = this.InteractionDefinition as CleanableComponent.ICleaningInteractionDefinition;
                if (definition != null)
                {
                    definition.SetFunMotive(base.Actor, this);
                }
                bool objectCleaned = false;
                while (true)
                {
                    // The search starts from the last mopped position, so the Sim moves to
                    // whichever remaining tile is nearest to where it just finished.
                    pos = base.GetClosestPuddle(lotId, pos);
                    if (pos == Vector3.Invalid)
                    {
                        break;
                    }
                    this.MopTile(lotId, pos, this.mJig);
                    // MopTile sets RouteFailed when it cannot reach or mop a tile; any exit reason
                    // ends the whole loop, not just the current tile.
                    if (base.Actor.HasExitReason())
                    {
                        break;
                    }
                    // Task credit and objectCleaned are recorded only after MopTile returns
                    // without an exit reason.
                    Occupation.SimCompletedTask(base.Actor, TaskId.MopPuddle);
                    objectCleaned = true;
                }
                // The jig is released here rather than waiting for Cleanup; the null check in
                // Cleanup then finds nothing to do.
                if (this.mJig != null)
                {
                    this.mJig.Destroy();
                    this.mJig = null;
                }
                // Passing objectCleaned means commodity updates count as successful only if at
                // least one tile was finished.
                base.EndCommodityUpdates(objectCleaned);
                return true;
            }

            /// <summary>
            /// Handles one tile for the mopping subclasses: route, check the tile, play "MopUp"
            /// over a timed loop, then call OnTileMopped. On routing or blocking failure it sets
            /// RouteFailed, which Run reads to stop looping.
            /// </summary>
            private void MopTile(ulong lotId, Vector3 pos, IGameObject jig)
            {
                LotLocation loc = new LotLocation();
                // Floor-level lot location, so that OnTileMopped receives the tile the Sim
                // actually stands over.
                World.GetLotLocationAtFloor(pos, ref loc);
                if (!RouteToPuddle(lotId, pos, true))
                {
                    base.Actor.AddExitReason(ExitReason.RouteFailed);
                    return;
                }
                Abstracts.GameObject blocker;
                if (PuddleManager.CanMopPuddle(lotId, loc, out blocker, false))
                {
                    if (World.IsOnPlatform(pos))
                    {
                        pos.y += 0.1875f;
                    }
                    jig.SetPosition(pos);
                    jig.SetForward(pos - base.Actor.Position);
                    jig.AddToWorld();
                    base.Actor.PushSims(pos, 1f);
                    base.mCurrentStateMachine.EnterState("x", "Enter");
                    AnimateSim("MopUp");
                    // OnTileMopped runs only when the timed loop completes; an interrupted loop
                    // leaves the tile dirty but still plays the exit animation and removes the
                    // jig.
                    if (DoTimedLoop(PuddleManager.TimeToMopPuddle))
                    {
                        OnTileMopped(lotId, loc);
                    }
                    AnimateSim("exit");
                    jig.RemoveFromWorld();
                }
                else
                {
                    // Shows the blocking object in the route-failure balloon before ending the
                    // loop with RouteFailed.
                    base.Actor.PlayRouteFailure(blocker.GetThoughtBalloonThumbnailKey());
                    base.Actor.AddExitReason(ExitReason.RouteFailed);
                }
            }

            /// <summary>
            /// Covers interruptions that leave Run before its own teardown, so the jig is not left
            /// behind.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mJig != null)
                {
                    this.mJig.Destroy();
                    this.mJig = null;
                }
                base.Cleanup();
            }
            public override ThumbnailKey GetIconKey()
            {
                // Small icon built from the hashed name, with the type and group values passed
                // through unchanged.
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Small);
            }
        }
        /// <summary>
        /// Mops water puddles: tiles come from World.GetPuddles, and mopping a tile removes its
        /// puddle through PuddleManager.
        /// </summary>
        public class MopPuddle : Terrain.Mopping
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Converts each puddle lot location around the floor location of pos into a world
            /// position. For example, two puddle tiles give an array of two Vector3 values, and no
            /// puddles give an empty array.
            /// </summary>
            protected override Vector3[] GetValidTiles(ulong lotId, Vector3 pos)
            {
                LotLocation location = new LotLocation();
                World.GetLotLocationAtFloor(pos, ref location);
                LotLocation[] puddles = World.GetPuddles(lotId, location);
                List<Vector3> result = new List<Vector3>();
                foreach (LotLocation point2 in puddles)
                {
                    Vector3 item = Vector3.Invalid;
                    World.GetWorldPosition(lotId, point2, ref item);
                    result.Add(item);
                }
                return result.ToArray();
            }

            /// <summary>
            /// Both events are sent before the puddle is removed, with the terrain as the cleaned
            /// target.
            /// </summary>
            protected override void OnTileMopped(ulong lotId, LotLocation location)
            {
                EventTracker.SendEvent(EventTypeId.kCleanedObject, base.Actor, base.Target);
                EventTracker.SendEvent(EventTypeId.kMopped, base.Actor);
                PuddleManager.RemovePuddle(lotId, location);
            }

            /// <summary>
            /// Delegates to the static test so that the per-tile check and the menu check apply the
            /// same rule.
            /// </summary>
            protected override bool TestTile(Vector3 pos)
            {
                return TestMoppingTile(pos);
            }

            /// <summary>
            /// Determine if the given position is a valid mopping puddle
            /// </summary>
            public static bool TestMoppingTile(Vector3 pos)
            {
                // Two conditions must both hold: the terrain type at the point is Puddle, and the
                // containing lot tile actually has a puddle.
                if (World.GetTerrainType(pos) == TerrainType.Puddle)
                {
                    LotLocation loc = LotLocation.Invalid;
                    ulong lotId = World.GetLotLocation(pos, ref loc);
                    // A lot id of 0 is rejected before HasPuddle is asked about it.
                    return ((lotId != 0) && World.HasPuddle(lotId, loc));
                }
                return false;
            }

            /// <summary>
            /// Test valid target tile
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Terrain, MopPuddle>, CleanableComponent.ICleaningInteractionDefinition, CleanableComponent.INeatUsableWhileObjectIsDirty, IImaginaryFriendAllowedInteractionDefinition
            {
                /// <summary>
                /// Always passes; all filtering happens in the hit-based overload below.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }


                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only terrain hits qualify, so a click that lands on an object over a puddle
                    // fails here.
                    if (((parameters.Hit.mType == GameObjectHitType.Terrain) && TestMoppingTile(parameters.Hit.mPoint)))
                    {
                        return base.Test(ref parameters, ref greyedOutTooltipCallback);
                    }
                    return InteractionTestResult.GenericFail;
                }

                /// <summary>
                /// Called from Mopping.Run through the cleaning-definition interface when the
                /// interaction starts.
                /// </summary>
                public void SetFunMotive(Sim actor, InteractionInstance interaction)
                {
                    TraitFunctions.SetFunMotive(actor, interaction);
                }
            }
        }

        /// <summary>
        /// Cleans burnt floor tiles: tiles come from World.GetBurntTiles, and mopping a tile clears
        /// its burnt flag.
        /// </summary>
        public class MopBurnt : Terrain.Mopping
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            #region Interaction
            
            /// <summary>
            /// Same conversion as MopPuddle.GetValidTiles, but over burnt tiles around the floor
            /// location of pos.
            /// </summary>
            protected override Vector3[] GetValidTiles(ulong lotId, Vector3 pos)
            {
                LotLocation location = new LotLocation();
                World.GetLotLocationAtFloor(pos, ref location);
                LotLocation[] burnts = World.GetBurntTiles(lotId, location);
                List<Vector3> result = new List<Vector3>();
                foreach (LotLocation point2 in burnts)
                {
                    Vector3 item = Vector3.Invalid;
                    World.GetWorldPosition(lotId, point2, ref item);
                    result.Add(item);
                }
				return result.ToArray();
            }

            /// <summary>
            /// Events are sent first, then SetBurnt(false) restores the tile.
            /// </summary>
            protected override void OnTileMopped(ulong lotId, LotLocation location)
            {
                EventTracker.SendEvent(EventTypeId.kCleanedObject, base.Actor, base.Target);
                EventTracker.SendEvent(EventTypeId.kMopped, base.Actor);
                World.SetBurnt(lotId, location, false);
            }

            protected override bool TestTile(Vector3 pos)
            {
                return TestMoppingTile(pos);
            }

            /// <summary>
            /// Determine if the given position is a valid burnt tile
            /// </summary>
            public static bool TestMoppingTile(Vector3 pos)
            {
                // A point qualifies only when the terrain type there is reported as Puddle, the
                // lot id is nonzero and the lot tile is flagged burnt.
                if (World.GetTerrainType(pos) == TerrainType.Puddle)
                {
                    LotLocation loc = LotLocation.Invalid;
                    ulong lotId = World.GetLotLocation(pos, ref loc);
                    return ((lotId != 0) && World.IsBurnt(lotId, loc));
                }
				return false;
            }

            #endregion Interaction

            #region InteractionDefinition
            /// <summary>
            /// Test valid target tile
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Terrain, MopBurnt>, CleanableComponent.ICleaningInteractionDefinition, CleanableComponent.INeatUsableWhileObjectIsDirty, IImaginaryFriendAllowedInteractionDefinition
            {
                /// <summary>
                /// Always passes; the hit-point test in the overload below decides availability.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }


                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Requires a terrain hit whose point passes MopBurnt.TestMoppingTile before
                    // base.Test is consulted.
                    if (((parameters.Hit.mType == GameObjectHitType.Terrain) && MopBurnt.TestMoppingTile(parameters.Hit.mPoint)))
                    {
                        return base.Test(ref parameters, ref greyedOutTooltipCallback);
                    }
                    return InteractionTestResult.GenericFail;
                }

                /// <summary>
                /// Invoked by Mopping.Run through the cleaning-definition interface.
                /// </summary>
                public void SetFunMotive(Sim actor, InteractionInstance interaction)
                {
                    TraitFunctions.SetFunMotive(actor, interaction);
                }
            }
            #endregion
        }

        /// <summary>
        /// The Sim routes to a puddle and splashes until kTimeToSplash minutes pass or the puddle
        /// stops being valid. Validity is checked once after routing and again on every loop
        /// callback, using the position saved in mPuddlePos.
        /// </summary>
        public class SplashInPuddle : PuddleInteraction
        {
            /// <summary>
            /// Saved by Run so that LoopDelegate can keep re-validating the same point.
            /// </summary>
            private Vector3 mPuddlePos = Vector3.Invalid;
            /// <summary>
            /// Compared against the loop lifetime in LoopDelegate; with 15, Finished is added on
            /// the first callback after the lifetime exceeds 15.
            /// </summary>
            [Tunable, TunableComment("How long to splash in puddle, in Sim minutes.")]
            private static float kTimeToSplash = 15f;
            [Tunable, TunableComment("Autonomy score multiplier for children wanting to splash in puddles")]
            public static float kChildAutonomyMultiplier = 1.5f;
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Medium-sized PNG icon, unlike the small hashed icons used by the mopping
            /// interactions.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("iq_puddlesplash", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8)), ThumbnailSize.Medium);
            }

            /// <summary>
            /// Routes, re-validates, then runs the splash loop. Returns false whenever routing or
            /// validation fails, before StandardEntry, so Cleanup skips re-enabling look-ats in
            /// that case.
            /// </summary>
            protected override bool Run()
            {
                this.mPuddlePos = base.Hit.mPoint;
                LotLocation loc = LotLocation.Invalid;
                ulong lotId = World.GetLotLocation(this.mPuddlePos, ref loc);
                // Lot ids 0 and ulong.MaxValue are both treated as "not on a lot"; these points
                // use the radial world route instead of RouteToPuddle.
                if ((lotId == ulong.MaxValue) || (lotId == 0))
                {
                    if (!RouteToWorldLotPuddle(base.Actor, this.mPuddlePos))
                    {
                        return false;
                    }
                }
                else if (!RouteToPuddle(lotId, this.mPuddlePos, false))
                {
                    return false;
                }
                Abstracts.GameObject blocker;
                // The puddle may have vanished or been covered while the Sim walked, so existence
                // and the outdoors rule are checked again. A balloon appears only if an object is
                // the cause.
                if (!IsPuddleValid(this.mPuddlePos, true, true, out blocker))
                {
                    if (blocker != null)
                    {
                        base.Actor.PlayRouteFailure(blocker.GetThoughtBalloonThumbnailKey());
                    }
                    base.Actor.AddExitReason(ExitReason.RouteFailed);
                    return false;
                }
                // The state machine is entered before StandardEntry; look-ats are disabled only
                // after entry, which is what Cleanup's StandardEntryCalled check relies on.
                EnterStateMachine("PuddleUpdate", "Enter", new string[] { "x" });
                StandardEntry();
                BeginCommodityUpdates();
                base.Actor.LookAtManager.DisableLookAts();
                AnimateSim("Loop");
                // DoLoop calls LoopDelegate on each pass until one of its exit reasons, or another
                // one, ends the loop; the result drives commodity success and the return value.
                bool succeeded = DoLoop(ExitReason.Default, new InsideLoopFunction(this.LoopDelegate), null);
                EndCommodityUpdates(succeeded);
                AnimateSim("Exit");
                StandardExit();
                return succeeded;
            }

            /// <summary>
            /// Per-pass checks: a Frankenstein short-out push, the time limit, and whether the
            /// puddle is still valid (present, outdoors, unblocked). Either failed check adds
            /// Finished.
            /// </summary>
            private void LoopDelegate(StateMachineClient smc, LoopData ld)
            {
                // The short-out push is issued on every loop callback while a Frankenstein Sim
                // splashes.
                if (base.Actor.SimDescription.IsFrankenstein)
                {
                    OccultFrankenstein.PushFrankensteinShortOut(base.Actor);
                }
                if (ld.mLifeTime > kTimeToSplash)
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                }
                if (!IsPuddleValid(this.mPuddlePos, true, true))
                {
                    base.Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Re-enables look-ats only if StandardEntry ran, because Run disables them only after
            /// entry.
            /// </summary>
            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    base.Actor.LookAtManager.EnableLookAts();
                }
                base.Cleanup();
            }

            /// <summary>
            /// Existence is not required here (false); only the outdoors rule and the blocker scan
            /// apply to candidate tiles.
            /// </summary>
            protected override bool TestTile(Vector3 pos)
            {
                return IsPuddleValid(pos, false, true);
            }

            /// <summary>
            /// Uses the lot's rain puddles regardless of pos.
            /// </summary>
            protected override Vector3[] GetValidTiles(ulong lotId, Vector3 pos)
            {
                return World.GetRainPuddles(lotId).ToArray();
            }

            /// <param name="outdoorsOnly">Whether to restrict puddles to be located outdoors</param>
            public static bool IsHitPointValid(GameObjectHit hitPoint, bool outdoorsOnly)
            {
                // Terrain, fountain, direct and world-lot hits are checked against the puddle
                // rules; any other hit type fails at once.
                switch (hitPoint.mType)
                {
                    case GameObjectHitType.Terrain:
                    case GameObjectHitType.Fountain:
                    case GameObjectHitType.Direct:
                    case GameObjectHitType.WorldLot:
                        if (IsPuddleValid(hitPoint.mPoint, true, outdoorsOnly))
                        {
                            return true;
                        }
                        break;
                }
                return false;
            }

            /// <summary>
            /// Convenience overload for callers that do not need to know what blocked the puddle.
            /// </summary>
            public static bool IsPuddleValid(Vector3 worldPos, bool checkPuddleExists, bool outdoorsOnly)
            {
                Abstracts.GameObject gameObject;
                return IsPuddleValid(worldPos, checkPuddleExists, outdoorsOnly, out gameObject);
            }

            /// <summary>
            /// Checks in order: outdoors, puddle existence, blocking objects. A rain puddle at the
            /// position satisfies existence. Otherwise the lot id must be neither 0 nor MaxValue
            /// and the tile must have a puddle. Example: a point with lot id 0 and no rain puddle
            /// fails; the same point with a rain puddle passes and skips the blocker scan, so
            /// blocker stays null.
            /// </summary>
            public static bool IsPuddleValid(Vector3 worldPos, bool checkPuddleExists, bool outdoorsOnly, out Abstracts.GameObject blocker)
            {
                blocker = null;
                LotLocation lotLoc = LotLocation.Invalid;
                ulong lotId = World.GetLotLocation(worldPos, ref lotLoc);
                if (outdoorsOnly && !World.IsPositionOutside(worldPos))
                {
                    return false;
                }
                if (checkPuddleExists && (!World.HasRainPuddle(lotId, worldPos) && ((lotId == ulong.MaxValue) || (lotId == 0) || !World.HasPuddle(lotId, lotLoc))))
                {
                    return false;
                }
                if ((lotId != ulong.MaxValue) && (lotId != 0))
                {
                    ObjectGuid[] guids = World.GetObjects(lotId, lotLoc);
                    foreach (ObjectGuid guid in guids)
                    {
                        IScriptProxy proxy = Simulator.GetProxy(guid);
                        if (proxy != null)
                        {
                            Abstracts.GameObject baseTarget = proxy.Target as Abstracts.GameObject;
                            // An object blocks when it fails the placement check for both the Lot
                            // and RoomBuild product types; the first such object is reported and
                            // ends the scan.
                            if (((baseTarget != null) && !baseTarget.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.Lot)) && !baseTarget.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.RoomBuild))
                            {
                                blocker = baseTarget;
                                return false;
                            }
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Copies the World.GetPuddles result for LotLocation.Invalid into a new list that the
            /// caller may modify.
            /// </summary>
            public static List<LotLocation> GetNonRainPuddlesOnLot(ulong lotId)
            {
                return new List<LotLocation>(World.GetPuddles(lotId, LotLocation.Invalid));
            }

            /// <summary>
            /// Routes the actor into a radial range around worldPos, facing the center. After
            /// arriving, it drops a temporary footprint at the actor's position to see whether
            /// another Sim overlaps that spot. If one does, it plays a route failure naming that
            /// Sim and returns false even though the route itself succeeded.
            /// </summary>
            public static bool RouteToWorldLotPuddle(Sim actor, Vector3 worldPos)
            {
                Route r = actor.CreateRoute();
                RouteDestinations.RadialRangeDestination rd = new RouteDestinations.RadialRangeDestination();
                rd.mCenterPoint = worldPos;
                rd.mFacingPreference = RouteOrientationPreference.TowardCenter;
                rd.mfMinRadius = 0f;
                rd.mfPreferredSpacing = 0.1f;
                r.AddDestination(rd);
                r.Plan();
                bool routeSucceeded = actor.DoRoute(r);
                if (routeSucceeded)
                {
                    IGameObject footprint = null;
                    Sim blockingSim = null;
                    try
                    {
                        footprint = GlobalFunctions.CreateObject("DynamicFootprintPlacement", actor.Position, actor.Level, actor.Position);
                        // The overlap query runs only when creation returned a real object rather
                        // than a FailureObject.
                        if ((footprint != null) && !(footprint is FailureObject))
                        {
                            // The actor always overlaps its own footprint, so the first Sim other
                            // than the actor becomes the blocker.
                            Sim[] sims = Queries.GetSimsIntersectingFootprint(footprint.ObjectId, (uint)Slots.Hash("footprintShape"), 0f);
                            foreach (Sim s in sims)
                            {
                                if (s != actor)
                                {
                                    blockingSim = s;
                                    break;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The finally block destroys the footprint even if the query throws, so no
                        // placement object lingers.
                        if (footprint != null)
                        {
                            footprint.Destroy();
                            footprint = null;
                        }
                    }
                    if (blockingSim != null)
                    {
                        actor.PlayRouteFailure(blockingSim);
                        routeSucceeded = false;
                    }
                }
                return routeSucceeded;
            }

            /// <summary>
            /// Test valid target tile
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Terrain, SplashInPuddle>
            {
                /// <summary>
                /// Always passes; availability depends only on the hit test in the overload below.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }


                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Menu use requires the hit to pass the puddle rules with outdoorsOnly set, so
                    // indoor puddles are never offered.
                    if (!IsHitPointValid(parameters.Hit, true))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }
            }
        }
        public partial class Contemplate : TerrainInteraction
        {
            /// <summary>
            /// Hashed once and used for the small contemplate icon.
            /// </summary>
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_contemplate");
            private const string sLocalizationKey = "Gameplay/Actors/Contemplate";

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Prefixes the name with the contemplate table path. For example, "InteractionName"
            /// becomes "Gameplay/Actors/Contemplate:InteractionName".
            /// </summary>
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/Actors/Contemplate:" + name, parameters);
            }

            /// <summary>
            /// The destination defaults to the clicked point; SetDestination lets other code
            /// replace it before Run.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                base.Destination = parameters.Hit.mPoint;
            }

            public void SetDestination(Vector3 destination)
            {
                base.Destination = destination;
            }

            public override void ConfigureInteraction()
            {
                // A single timed stage whose length comes from
                // GeniusTraitContemplateLengthInMinutes; the flag arguments are passed as shown.
                TimedStage stage = new TimedStage(base.GetInteractionName(), TraitTuning.GeniusTraitContemplateLengthInMinutes, false, true, false);
                base.Stages = new List<Stage>(new Stage[] { stage });
            }

            /// <summary>
            /// Picks random candidate objects and tries to route near the destination inside each
            /// one's room, dropping candidates whose route fails. Example: with three candidates
            /// where the first two picks cannot be reached, both are removed and the Sim
            /// contemplates the third. If every route fails, the Sim shows a bored reaction and Run
            /// returns false.
            /// </summary>
            protected override bool Run()
            {
                LotLocation loc = new LotLocation();
                ulong lotId = World.GetLotLocation(base.Destination, ref loc);
                // Candidate objects are taken around the clicked destination, within
                // GeniusTraitContemplateDistance.
                Abstracts.GameObject[] objects = Queries.GetObjects<Abstracts.GameObject>(base.Destination, TraitTuning.GeniusTraitContemplateDistance);
                List<Abstracts.GameObject> valid_targets = new List<Abstracts.GameObject>();
                foreach (Abstracts.GameObject obj2 in objects)
                {
                    // Jigs are excluded, as are objects that fail CanBeRepossessed(false).
                    if (obj2.CanBeRepossessed(false) && !(obj2 is Jig))
                    {
                        valid_targets.Add(obj2);
                    }
                }
                while (valid_targets.Count > 0)
                {
                    Abstracts.GameObject random = RandomUtil.GetRandomObjectFromList(valid_targets);
                    Route r = base.Actor.CreateRoute();
                    // The route aims at the destination within 0.3 to 1 of it, but is limited to
                    // the chosen object's room, so the Sim stands near the click inside that room.
                    r.PlanToPointRadialRange(base.Destination, 0.3f, 1f, RouteDistancePreference.PreferNearestToDestination, RouteOrientationPreference.None, lotId, new int[] { random.RoomId });
                    if (base.Actor.DoRoute(r))
                    {
                        base.StandardEntry(false);
                        base.StartStages();
                        base.Actor.RouteTurnToFace(random.Position);
                        base.Actor.LookAtManager.SetInteractionLookAt(random, 80, LookAtJointFilter.Head);
                        ThoughtBalloonManager.BalloonData thought = new ThoughtBalloonManager.BalloonData(random.GetThoughtBalloonThumbnailKey());
                        base.Actor.ThoughtBalloonManager.ShowBalloon(thought);
                        base.BeginCommodityUpdates();
                        base.EnterStateMachine("Contemplate", "Enter", new string[] { "x" });
                        base.AnimateSim("Contemplate");
                        bool succeeded = base.DoLoop(ExitReason.Default);
                        base.AnimateSim("Exit");
                        if (succeeded)
                        {
                            // The Fascinated buff is granted only when the loop ended
                            // successfully.
                            base.Actor.BuffManager.AddElement(BuffNames.Fascinated, Origin.FromInterestingObject);
                        }
                        base.EndCommodityUpdates(succeeded);
                        base.Actor.LookAtManager.ClearInteractionLookAt();
                        base.StandardExit(false);
                        // Returns true once a route succeeded, whether or not the loop itself
                        // succeeded.
                        return true;
                    }
                    valid_targets.Remove(random);
                }
                base.Actor.PlayReaction(ReactionTypes.Bored, ReactionSpeed.Immediate);
                return false;
            }

            /// <summary>
            /// Clears the look-at for interrupted runs as well, unless the actor has already been
            /// destroyed.
            /// </summary>
            public override void Cleanup()
            {
                if (!base.Actor.HasBeenDestroyed)
                {
                    base.Actor.LookAtManager.ClearInteractionLookAt();
                }
                base.Cleanup();
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Small);
            }

            private sealed partial class Definition : InteractionDefinition<Sim, Terrain, Contemplate>
            {
                /// <summary>
                /// The display name is localized for the actor's gender, with the target passed as
                /// the string parameter.
                /// </summary>
                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
                {
                    return LocalizeString(a.IsFemale, "InteractionName", new object[] { target });
                }
            }
        }
    }
}
