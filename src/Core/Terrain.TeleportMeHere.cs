/*
 * Defines the player and autonomous actions a Sim can take on a clicked point of the terrain: the
 * Genius contemplate check, an instant teleport, a teleport through an owned teleporter, climbing
 * stairs out of a fogged tomb room, viewing a spot, and playing in sand. Most instances take their
 * target from the click (Hit) and either act directly in Run or build another interaction and push
 * it as a continuation. TeleportMeHere holds per-instance state: a reserved tile object and a
 * timeout alarm. Run and Cleanup both release that state, so it is freed whether or not the
 * teleport happens.
 */
using System;
using System.Reflection;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;
using StateMachineClient = Sims3.SimIFace.StateMachineClient;
using ResourceKey = Sims3.SimIFace.ResourceKey;
using Route = Sims3.SimIFace.Route;
using RouteDestination = Sims3.SimIFace.RouteDestination;
using Slot = Sims3.SimIFace.Slot;

namespace Sims3.Gameplay.Core
{
    public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        public partial class Contemplate : TerrainInteraction
        {
            private sealed partial class Definition : InteractionDefinition<Sim, Terrain, Terrain.Contemplate>
            {
                /// <summary>
                /// Passes only for a non-null Sim with the Genius trait who is not Fascinated and
                /// not swimming, standing on a residential lot or a lot with a venue type. An
                /// active Sim also needs a qualifying object within GeniusTraitContemplateDistance;
                /// any other Sim only needs more than one object counted there.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a != null && a.TraitManager.HasElement(TraitNames.Genius) && !a.BuffManager.HasElement(BuffNames.Fascinated) && !(a.Posture is SwimmingInPool))
                    {
                        if (a.LotCurrent.IsResidentialLot || a.LotCurrent.GetMetaAutonomyVenueType() != MetaAutonomyVenueType.None)
                        {
                            if (a.IsActiveSim)
                            {
                                GameObject[] objects = Queries.GetObjects<GameObject>(a.Position, TraitTuning.GeniusTraitContemplateDistance);
                                foreach (GameObject gameObject in objects)
                                {
                                    // The first object that can be repossessed and is not a Jig is
                                    // enough; if the loop finds none, control falls through to the
                                    // final false.
                                    if (gameObject.CanBeRepossessed(false) && !(gameObject is Jig))
                                    {
                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                // Count must be strictly greater than one, so a count of 1 fails
                                // and a count of 2 passes.
                                return Queries.CountObjects<GameObject>(a.Position, TraitTuning.GeniusTraitContemplateDistance) > 1u;
                            }
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Moves the actor instantly to Destination, which Init takes from the click.
        /// SetAndReserveDestination can later replace it and keep a reserved-tile object at the
        /// spot. An optional timeout alarm pulls the instance from the queue if it never starts.
        /// </summary>
        public class TeleportMeHere : TerrainInteraction, ICannotStartInPool
        {
            [Tunable]
            [TunableComment("Lerp duration to show sim teleport. Positive float. Initial GPE default: 2f")]
            public static float kCameraLerpDuration = 2f;
            [Tunable]
            [TunableComment("Zoom at which the camera will focus on the sim after the teleport. Positive float. Initial GPE default: 8f")]
            public static float kCameraZoomAfterLerp = 8f;
            [TunableComment("Pitch at which the camera will focus on the sim after the teleport. Positive float. Initial GPE default: -30f")]
            [Tunable]
            public static float kCameraPitchAfterLerp = -30f;
            /// <summary>
            /// Read by StartTimeout; with the default of 15, an instance still queued 15 Sim
            /// minutes after StartTimeout is removed.
            /// </summary>
            [Tunable]
            [TunableComment("Max amount of time in Sim minutes the interaction will stay in the queue without running before failing. Used in emergencies for Moving. Positive float. Initial GPE default: 15.0f")]
            public static float kTimeoutTime = 15f;
            /// <summary>
            /// Icon resource returned by GetIconKey.
            /// </summary>
            public static ResourceKey teleporterResourceKey = new ResourceKey(3733uL, 832458525u, 0u);
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Holds the pending timeout alarm, or kInvalidHandle when none is pending or it has
            /// been removed.
            /// </summary>
            private AlarmHandle mTimeoutAlarm = AlarmHandle.kInvalidHandle;
            /// <summary>
            /// Tile object owned by this instance; DestroyReservedTile destroys it when it is
            /// replaced and at Cleanup.
            /// </summary>
            private IGameObject ReservedTile;
            /// <summary>
            /// Generic so subclasses can share the cheat-localized name and the CanSimTeleport
            /// check while creating their own instance type.
            /// </summary>
            public class BaseDefinition<II> : InteractionDefinition<Sim, Terrain, II>, IUsableWhileOnFire, IUsableDuringFire, IUsableDuringBirthSequence where II : Sims3.Gameplay.Interactions.InteractionInstance, new()
            {
                protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    return Cheats.LocalizeString("TeleportMeHere");
                }

                /// <summary>
                /// The Sim-level test always passes; the actual availability check is the parameter
                /// overload below, which works from the hit point.
                /// </summary>
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Decides entirely by CanSimTeleport on the clicked hit; the actor is passed as
                /// null when it is not a Sim.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return CanSimTeleport(parameters.Hit, parameters.Actor as Sim);
                }
            }

            /// <summary>
            /// Carries the VFX options that Run reads. PlayVFX defaults to true and
            /// TeleportVfxSuffix to null unless a constructor sets them.
            /// </summary>
            public class Definition : BaseDefinition<TeleportMeHere>
            {
                public bool PlayVFX = true;
                public string TeleportVfxSuffix;

                public Definition()
                {
                }

                public Definition(bool playVFX)
                {
                    PlayVFX = playVFX;
                }

                public Definition(bool playVFX, string teleportVfxSuffix)
                {
                    PlayVFX = playVFX;
                    TeleportVfxSuffix = teleportVfxSuffix;
                }
            }

            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey result = new ThumbnailKey(teleporterResourceKey, ThumbnailSize.Large);
                return result;
            }

            /// <summary>
            /// Destination starts as the clicked point; the SetAndReserveDestination overloads can
            /// overwrite it before Run.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                Destination = parameters.Hit.mPoint;
                base.Init(ref parameters);
            }

            public override bool Test()
            {
                return true;
            }

            /// <summary>
            /// Destroys any tile held earlier, then creates a new ReservedTile at the destination
            /// on the floor level that World.GetLotLocation reports. If that lookup leaves location
            /// as Invalid, its mLevel is still used.
            /// </summary>
            public void SetAndReserveDestination(Vector3 destination)
            {
                DestroyReservedTile();
                Destination = destination;
                LotLocation location = LotLocation.Invalid;
                World.GetLotLocation(Destination, ref location);
                ReservedTile = GlobalFunctions.CreateObject("ReservedTile", Destination, location.mLevel, Vector3.UnitZ) as GameObject;
            }

            /// <summary>
            /// Takes over an existing tile object. Passing the tile already held keeps it alive and
            /// only refreshes Destination. A different tile replaces and destroys the old one and
            /// has its model hidden. reservedTile must not be null, because its Position is read
            /// unconditionally.
            /// </summary>
            public void SetAndReserveDestination(IGameObject reservedTile)
            {
                if (ReservedTile != reservedTile)
                {
                    DestroyReservedTile();
                    ReservedTile = reservedTile;
                    ReservedTile.SetHiddenFlags(HiddenFlags.Model);
                }
                Destination = reservedTile.Position;
            }

            /// <summary>
            /// Returns true for any TeleportMeHere, including TeleporterTeleportMe instances.
            /// </summary>
            public override bool ShouldReplace(InteractionInstance interaction)
            {
                return interaction is TeleportMeHere;
            }

            /// <summary>
            /// Schedules TimeoutCallback kTimeoutTime Sim minutes from now. The alarm is of the
            /// DeleteOnReset type, and its handle is kept so Run and Cleanup can remove it.
            /// </summary>
            public void StartTimeout()
            {
                mTimeoutAlarm = Actor.AddAlarm(kTimeoutTime, TimeUnit.Minutes, TimeoutCallback, "TeleportMeHere timeout alarm", AlarmType.DeleteOnReset);
            }

            /// <summary>
            /// Removes this instance from the actor's queue; Run cancels the alarm first, so this
            /// only affects an instance that has not started running.
            /// </summary>
            private void TimeoutCallback()
            {
                Actor.InteractionQueue.RemoveInteractionByRef(this);
            }

            /// <summary>
            /// Called from both Run and Cleanup; resetting the handle to kInvalidHandle means the
            /// second call passes the invalid handle instead of a stale one.
            /// </summary>
            private void RemoveTimeout()
            {
                Actor.RemoveAlarm(mTimeoutAlarm);
                mTimeoutAlarm = AlarmHandle.kInvalidHandle;
            }

            /// <summary>
            /// Releases both resources this instance owns, the reserved tile and the timeout alarm,
            /// after the base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();
                DestroyReservedTile();
                RemoveTimeout();
            }

            /// <summary>
            /// The null check and reset make repeated calls harmless; both setters and Cleanup call
            /// it.
            /// </summary>
            private void DestroyReservedTile()
            {
                if (ReservedTile != null)
                {
                    ReservedTile.Destroy();
                    ReservedTile = null;
                }
            }

            /// <summary>
            /// Extension point that Run calls right after the teleport; it does nothing here.
            /// </summary>
            protected virtual void PostTeleport()
            {
            }

            /// <summary>
            /// Cancels the timeout, reads the VFX options, teleports the actor to Destination with
            /// fixed flags, runs PostTeleport, and always reports success.
            /// </summary>
            protected override bool Run()
            {
                RemoveTimeout();
                bool playVFX = true;
                string teleportVfxSuffix = null;
                // Cast with as because the definition may be another BaseDefinition subclass. In
                // that case the defaults of playVFX true and a null suffix are used.
                Definition obj = InteractionDefinition as Definition;
                if (obj != null)
                {
                    playVFX = obj.PlayVFX;
                    teleportVfxSuffix = obj.TeleportVfxSuffix;
                }
                Teleport(Actor, Destination, null, false, false, playVFX, true, true, teleportVfxSuffix);
                PostTeleport();
                return true;
            }
        }

        /// <summary>
        /// Teleports through a teleporter object on the actor's home lot instead of directly. It
        /// keeps the base Init for Destination and replaces Run, so PostTeleport is not called.
        /// </summary>
        public class TeleporterTeleportMe : TeleportMeHere
        {
            /// <summary>
            /// Derives from InteractionDefinition directly rather than BaseDefinition, so it
            /// supplies its own name and test.
            /// </summary>
            public class TeleporterTeleportMeDefinition : InteractionDefinition<Sim, Terrain, TeleporterTeleportMe>, IUsableWhileOnFire, IUsableDuringFire, IUsableDuringBirthSequence
            {
                protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    return LocalizeString("TeleportHere");
                }

                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Passes only when the base test passes, the actor is on its home lot, that lot
                /// has at least one ITeleporter, and the clicked lot differs from the current one;
                /// CanSimTeleport then decides. For example, a click inside the home lot returns
                /// GenericFail.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters,ref greyedOutTooltipCallback);
                    if (result != InteractionTestResult.Pass)
                    {
                        return result;
                    }
                    IActor actor = parameters.Actor;
                    if (actor != null && actor.LotCurrent == actor.LotHome && Queries.CountObjects<ITeleporter>(actor.LotHome) > 0)
                    {
                        // The hit's object id is treated as a lot guid, so a click on the current
                        // lot is rejected here.
                        Lot lot = GetObject<Lot>(new ObjectGuid(parameters.Hit.mId));
                        if (lot != actor.LotCurrent)
                        {
                            return CanSimTeleport(parameters.Hit, actor as Sim);
                        }
                    }
                    return InteractionTestResult.GenericFail;
                }
            }

            public static TeleporterTeleportMeDefinition Singleton = new TeleporterTeleportMeDefinition();
            private const string sLocalizationKey = "Gameplay/Core/Terrain/TeleporterTeleportMe/TeleporterTeleportMe";
            private ITeleporter mTeleporter;

            /// <summary>
            /// Builds the full key as the class key, a colon and the name, e.g.
            /// "…/TeleporterTeleportMe:TeleportHere".
            /// </summary>
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Core/Terrain/TeleporterTeleportMe/TeleporterTeleportMe:" + name, parameters);
            }

            /// <summary>
            /// Chooses the home-lot teleporter with the shortest successful route plan to its
            /// RoutingSlot_0. The first success is always taken; later ones only replace it if
            /// strictly shorter, so planned distances 12, 8, 8 pick the second. If no plan
            /// succeeds, mTeleporter stays null and Run returns false.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                // Skips the search when a teleporter is already set on this instance.
                if (mTeleporter == null)
                {
                    ITeleporter[] objects = Queries.GetObjects<ITeleporter>(Actor.LotHome);
                    float num = 0f;
                    foreach (ITeleporter teleporter in objects)
                    {
                        RoutePlanResult routePlanResult = Actor.CreateRoute().PlanToSlot(teleporter, Slot.RoutingSlot_0);
                        if (routePlanResult.Succeeded() && (mTeleporter == null || routePlanResult.mDistanceTotal < num))
                        {
                            num = routePlanResult.mDistanceTotal;
                            mTeleporter = teleporter;
                        }
                    }
                }
            }

            /// <summary>
            /// Shows the chosen teleporter's own thumbnail forced to Large; without a teleporter it
            /// returns a default key.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                if (mTeleporter != null)
                {
                    ThumbnailKey result = mTeleporter.GetThumbnailKey();
                    result.mSize = ThumbnailSize.Large;
                    return result;
                }
                return default(ThumbnailKey);
            }

            /// <summary>
            /// Hands the actor and Destination to the teleporter; fails only when Init found no
            /// reachable teleporter.
            /// </summary>
            protected override bool Run()
            {
                if (mTeleporter != null)
                {
                    mTeleporter.TeleportMeToDestination(Actor, Destination);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Offered on clicks inside a fogged tomb room that contains visible stairs outside the
        /// fog; Run pushes a ClimbStairs on the nearest visible stairs in the clicked room.
        /// </summary>
        private sealed class UseStairs : TerrainInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Terrain, Terrain.UseStairs>, IUsableInFoggedRoom, InteractionDefinition
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Checks in order: the point must be in a fogged room, the lot id at the point
                /// must not be ulong.MaxValue, and the clicked room must hold stairs that are not
                /// hidden. The room is found through GetLotLocation's mRoom.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!TombRoomManager.IsPointInAFoggedRoom(parameters.Hit.mPoint))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                    LotLocation location = new LotLocation();
                    World.GetLotLocation(parameters.Hit.mPoint, ref location);
                    // A lot id of ulong.MaxValue is rejected before any room query runs on that
                    // lot.
                    if (lotAtPoint.LotId == ulong.MaxValue)
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    foreach (IPortalConnectionObject portal in lotAtPoint.GetObjectsInRoom<IPortalConnectionObject>(location.mRoom))
                    {
                        Stairs stairs = portal as Stairs;
                        // The stairs themselves must lie outside fog, even though the clicked
                        // point is inside it.
                        if (stairs != null && !stairs.IsHidden && !TombRoomManager.IsObjectInAFoggedRoom(stairs))
                        {
                            return base.Test(ref parameters, ref greyedOutTooltipCallback);
                        }
                    }
                    return InteractionTestResult.GenericFail;
                }
            }

            /// <summary>
            /// Repeats the room lookup from the test and picks the closest stairs that are not
            /// hidden; it does not recheck fog. ClimbStairs inherits this instance's priority,
            /// autonomy and cancellability and replaces it as a continuation. Returns false when no
            /// stairs are found.
            /// </summary>
            protected override bool Run()
            {
                Lot lotAtPoint = LotManager.GetLotAtPoint(Hit.mPoint);
                LotLocation location = new LotLocation();
                World.GetLotLocation(Hit.mPoint, ref location);
                Stairs closestObject = GlobalFunctions.GetClosestObject<Stairs>(lotAtPoint.GetObjectsInRoom<Stairs>(location.mRoom), Actor, (Stairs s) => !s.IsHidden);
                if (closestObject != null)
                {
                    Stairs.ClimbStairs climbStairs = Stairs.ClimbStairs.Singleton.CreateInstance(closestObject, Actor, GetPriority(), Autonomous, CancellableByPlayer) as Stairs.ClimbStairs;
                    return Actor.InteractionQueue.PushAsContinuation(climbStairs, false);
                }
                return false;
            }
        }

        /// <summary>
        /// Routes the actor to a spot within viewing range of the clicked point, plays one of
        /// NumOfReactions reaction states, then idles between kMinViewingTime and kMaxViewingTime
        /// Sim minutes.
        /// </summary>
        public sealed class View : TerrainInteraction
        {
            private sealed class Definition : InteractionDefinition<Sim, Terrain, View>
            {
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// On top of the base test, passes only when the hit type is TerrainObject.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (result == InteractionTestResult.Pass)
                    {
                        return InteractionDefinitionUtilities.FromBool(parameters.Hit.mType == GameObjectHitType.TerrainObject);
                    }
                    return result;
                }
            }

            private const string sLocalizationKey = "Gameplay/InteractionsShared/ViewObjects";
            [Tunable]
            [TunableComment("Range: 0 to 100. Description: How important to when performing the View interaction on fountains, paintings, sculptures etc.")]
            private static int kLookAtPriorityForViewInteraction = 30;
            [TunableComment("Range: Sim Minutes.  The minimum time a Sim will stop to look at a viewable")]
            [Tunable]
            private static float kMinViewingTime = 5f;
            [TunableComment("Range: Sim Minutes.  The maximum time a Sim will stop to look at a viewable")]
            [Tunable]
            private static float kMaxViewingTime = 25f;
            [Tunable]
            [TunableComment("Description: Min distance from click on fountain to view")]
            private static float kMinDistanceFromFountainClickToView = 1f;
            [Tunable]
            [TunableComment("Description: Max distance from click on fountain to view")]
            private static float kMaxDistanceFromFountainClickToView = 10f;
            /// <summary>
            /// Target number of candidate goal points; CreateRouteToPosition divides the ring's
            /// area by it to get goal spacing.
            /// </summary>
            private const float kNumPointsToTestForView = 120f;
            /// <summary>
            /// Lower bound that CreateRouteToPosition clamps goal spacing to.
            /// </summary>
            private const float kMinimumSpacingFactorForView = 0.3f;
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_view_fountain");
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Number of reaction states; Run requests the state named by a number from 0 to
            /// NumOfReactions - 1.
            /// </summary>
            public static ulong NumOfReactions = 6uL;

            public static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/InteractionsShared/ViewObjects:" + name, parameters);
            }

            public static int LookAtPriorityForViewInteraction
            {
                get
                {
                    return kLookAtPriorityForViewInteraction;
                }
            }

            public static float MinDistanceFromFountainClickToView
            {
                get
                {
                    return kMinDistanceFromFountainClickToView;
                }
            }

            public static float MaxDistanceFromFountainClickToView
            {
                get
                {
                    return kMaxDistanceFromFountainClickToView;
                }
            }

            public static string DefaultInteractionName
            {
                get
                {
                    return LocalizeString("ViewObject");
                }
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
            }

            /// <summary>
            /// Uses the fountain click range of 1 to 10 by default.
            /// </summary>
            public static bool RouteToPosition(Sim actor, Vector3 position)
            {
                return RouteToPosition(actor, position, kMinDistanceFromFountainClickToView, kMaxDistanceFromFountainClickToView);
            }

            /// <summary>
            /// Returns null only for a null actor. The look target is raised 1.35 above the point.
            /// A Sim already in range who can see the target and is not swimming only gets a
            /// turn-to-face route. Otherwise the route goes to a ring between the two radii,
            /// replanned with the centre lowered by 1 if the first plan fails. The route is
            /// returned even when planning failed.
            /// </summary>
            public static Route CreateRouteToPosition(Sim actor, Vector3 position, float fMinDistanceFromObjectToView, float fMaxDistanceFromObjectToView)
            {
                if (actor == null)
                {
                    return null;
                }
                Vector3 vector = position;
                vector.y += 1.35f;
                Vector3 vector2 = vector - actor.Position;
                float num = vector2.Length();
                if (!(actor.Posture is SwimmingInPool) && num >= fMinDistanceFromObjectToView && num <= fMaxDistanceFromObjectToView && actor.CanSeePoint(vector))
                {
                    return actor.SimRoutingComponent.PlanRouteTurnToFace(actor.CreateRoute(), vector);
                }
                Route route = actor.CreateRoute();
                RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
                radialRangeDestination.mCenterPoint = vector;
                radialRangeDestination.mfMinRadius = fMinDistanceFromObjectToView;
                radialRangeDestination.mfMaxRadius = fMaxDistanceFromObjectToView;
                radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsObject;
                radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
                // Spacing is the square root of the ring area divided by 120. For radii 1 and 10:
                // π·99 ≈ 311.0, /120 ≈ 2.59, root ≈ 1.61. For radii 1 and 1.1 the result is about
                // 0.074, which the clamp raises to 0.3.
                float f = (float)Math.PI * (radialRangeDestination.mfMaxRadius * radialRangeDestination.mfMaxRadius - radialRangeDestination.mfMinRadius * radialRangeDestination.mfMinRadius);
                float num2 = (float)Math.Sqrt(f / 120f);
                if (num2 < 0.3f)
                {
                    num2 = 0.3f;
                }
                radialRangeDestination.mfPreferredSpacing = num2;
                route.AddDestination(radialRangeDestination);
                route.SetOption(Route.RouteOption.DoLineOfSight, true);
                route.SetOption(Route.RouteOption.DoGoalTerrainTypeCheck, true);
                route.SetOption(Route.RouteOption.CanPathSnap, false);
                route.SetOption(Route.RouteOption.AllowSmartGoalLocations, true);
                RoutePlanResult routePlanResult = route.Plan();
                if (!routePlanResult.Succeeded())
                {
                    // Second attempt with the ring centre one unit lower, otherwise set up the
                    // same way as the first.
                    radialRangeDestination.mCenterPoint.y -= 1f;
                    route = actor.CreateRoute();
                    route.AddDestination(radialRangeDestination);
                    route.SetOption(Route.RouteOption.DoLineOfSight, true);
                    route.SetOption(Route.RouteOption.DoGoalTerrainTypeCheck, true);
                    route.SetOption(Route.RouteOption.CanPathSnap, false);
                    route.SetOption(Route.RouteOption.AllowSmartGoalLocations, true);
                    routePlanResult = route.Plan();
                }
                // Uses the result of whichever plan ran last. A goal on a bridge restricts the
                // route to the room at the original position on that lot and replans.
                if (World.GetTerrainType(routePlanResult.mDestination) == TerrainType.Bridge)
                {
                    Lot lotAtPoint = LotManager.GetLotAtPoint(position);
                    if (lotAtPoint != null)
                    {
                        LotLocation roomAt = default(LotLocation);
                        World.GetLotLocation(position, ref roomAt);
                        ulong lotId = lotAtPoint.LotId;
                        route.SetValidRooms(lotId, new int[1]
                        {
                        World.GetRoomId(lotId, roomAt)
                        });
                        routePlanResult = route.Plan();
                    }
                }
                return route;
            }

            /// <summary>
            /// Fails only when no route could be built; otherwise the outcome of DoRoute decides.
            /// </summary>
            public static bool RouteToPosition(Sim actor, Vector3 position, float fMinDistanceFromObjectToView, float fMaxDistanceFromObjectToView)
            {
                Route route = CreateRouteToPosition(actor, position, fMinDistanceFromObjectToView, fMaxDistanceFromObjectToView);
                if (route == null)
                {
                    return false;
                }
                return actor.DoRoute(route);
            }

            protected override bool Run()
            {
                // Routing uses Destination, the click point from the base Init.
                if (!RouteToPosition(Actor, Destination, kMinDistanceFromFountainClickToView, kMaxDistanceFromFountainClickToView))
                {
                    return false;
                }
                // Repeated after routing so the interaction stops if the test no longer passes
                // once the actor arrives.
                if (!Test())
                {
                    return false;
                }
                StandardEntry();
                StateMachineClient stateMachineClient = StateMachineClient.Acquire(Actor, "viewobjectinteraction");
                stateMachineClient.SetActor("x", Actor);
                stateMachineClient.EnterState("x", "Enter");
                BeginCommodityUpdates();
                StartStages();
                // Reaction index: actor id plus the truncated sum of the destination coordinates,
                // modulo NumOfReactions. With id 1000 and destination (10.7, 2.2, 5.9), the sum
                // 18.8 truncates to 18, 1018 % 6 = 4, and state "4" is requested. The same Sim at
                // the same spot gets the same reaction.
                ulong num = (Actor.ObjectId.mValue + (ulong)(Destination.x + Destination.y + Destination.z)) % NumOfReactions;
                stateMachineClient.RequestState("x", num.ToString());
                Actor.LookAtManager.ClearInteractionLookAt();
                EndCommodityUpdates(true);
                stateMachineClient.RequestState("x", "Exit");
                Actor.BridgeOrigin = Actor.Posture.Idle();
                // After the reaction state machine exits, the Sim stays between 5 and 25 Sim
                // minutes by default.
                Actor.WaitAndGroupTalk(kMinViewingTime, kMaxViewingTime);
                StandardExit();
                return true;
            }
        }

        /// <summary>
        /// User-directed sand play on a sand surface: children always, teens and older only with
        /// the EP10 product version installed. Run builds a jig object and pushes the interaction
        /// it provides.
        /// </summary>
        public class PlayInSand : InteractionGameObjectHit<Sim, Terrain>
        {
            private sealed class Definition : InteractionDefinition<Sim, Terrain, PlayInSand>
            {
                /// <summary>
                /// Autonomous requests always fail; teens and older fail unless EP10 is installed,
                /// so children always pass this step.
                /// </summary>
                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous)
                    {
                        return false;
                    }
                    if (!GameUtils.IsInstalled(ProductVersion.EP10) && a.SimDescription.TeenOrAbove)
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// The clicked surface must be sand. With EP10 installed, the actor must also be a
                /// Sim and the point must not be Zero, OutOfWorld or Invalid. On a resort lot, a
                /// selectable Sim who has not checked in at a lot they don't control fails with a
                /// check-in tooltip. A missing resort manager, or a closed resort on a lot the
                /// player doesn't control, also fails.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (result == InteractionTestResult.Pass)
                    {
                        Vector3 mPoint = parameters.Hit.mPoint;
                        if (!World.SurfaceIs(mPoint, World.SurfaceClass.Sand))
                        {
                            result = InteractionTestResult.GenericFail;
                        }
                        if (result == InteractionTestResult.Pass && GameUtils.IsInstalled(ProductVersion.EP10))
                        {
                            Sim sim = parameters.Actor as Sim;
                            if (sim == null || mPoint == Vector3.Zero || mPoint == Vector3.OutOfWorld || mPoint == Vector3.Invalid)
                            {
                                result = InteractionTestResult.GenericFail;
                            }
                            else
                            {
                                Lot lotAtPoint = LotManager.GetLotAtPoint(mPoint);
                                if (lotAtPoint != null)
                                {
                                    if (lotAtPoint.CommercialLotSubType == CommercialLotSubType.kEP10_Resort)
                                    {
                                        if (sim.IsSelectable && !lotAtPoint.IsControllable && !lotAtPoint.IsCheckedInResort(sim))
                                        {
                                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(sim.IsFemale, "Gameplay/Objects/Resort/ResortFrontDesk:CheckInFirst"));
                                            result = InteractionTestResult.GenericFail;
                                        }
                                        ResortManager resortManager = lotAtPoint.ResortManager;
                                        // Applied after the check-in test, so a closed or
                                        // manager-less resort fails even for a checked-in Sim.
                                        if (resortManager == null || (!lotAtPoint.IsControllable && resortManager.Closed))
                                        {
                                            result = InteractionTestResult.GenericFail;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Stays null unless the static constructor finds and builds the picker definition.
            /// </summary>
            public static readonly InteractionDefinition PickerSingleton = null;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Looks up the picker definition type by its assembly-qualified name at runtime. If
            /// the type or its parameterless constructor is not found, PickerSingleton remains
            /// null.
            /// </summary>
            static PlayInSand()
            {
                string typeName = "Sims3.Gameplay.Objects.Environment.PlayInSandJig+PlayInSandTerrainPicker+Definition,Sims3GameplayObjects";
                Type type = Type.GetType(typeName);
                if (type != null)
                {
                    ConstructorInfo constructor = type.GetConstructor(new Type[0]);
                    if (constructor != null)
                    {
                        object obj = constructor.Invoke(new object[0]);
                        PickerSingleton = (InteractionDefinition)obj;
                    }
                }
            }

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(GlobalFunctions.CreateProductKey("SculptureSandCastleHigh", ProductVersion.BaseGame), ThumbnailSize.Large);
            }

            /// <summary>
            /// Children get the base-game jig; older Sims get the EP10 jig only when EP10 is
            /// installed, and otherwise Run returns false. The jig is created out of the world. Its
            /// InteractHere builds the real interaction, which is pushed as a continuation. The
            /// finally block destroys the jig whenever the push did not succeed or an exception was
            /// thrown, so a failed attempt leaves no jig behind. On success the jig is not
            /// destroyed here.
            /// </summary>
            protected override bool Run()
            {
                bool flag = false;
                IInteractHere interactHere = null;
                if (Actor.SimDescription.Child)
                {
                    interactHere = (IInteractHere)GlobalFunctions.CreateObjectOutOfWorld("playInSand_jig", ProductVersion.BaseGame);
                }
                else if (GameUtils.IsInstalled(ProductVersion.EP10))
                {
                    interactHere = (IInteractHere)GlobalFunctions.CreateObjectOutOfWorld("adultSandcastle_jig", ProductVersion.EP10);
                }
                if (interactHere == null)
                {
                    return false;
                }
                try
                {
                    InteractionInstance interactionInstance = interactHere.InteractHere(GetInteractionParameters());
                    if (interactionInstance != null)
                    {
                        flag = Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
                    }
                }
                finally
                {
                    if (!flag)
                    {
                        interactHere.Destroy();
                        interactHere = null;
                    }
                }
                return flag;
            }
        }
    }
}
