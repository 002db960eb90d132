/*
 * Defines two terrain-targeted "go here" interactions for boats. BoatHere's definition gates on
 * posture, whether the sim can get out into water, the current world and whether the clicked
 * terrain can be routed to. DoBoatHereRoute then picks what to route: the boat the actor sits in,
 * a nearby usable reserved boat after RouteToAndGetIn, or the actor himself. It plans a route to a
 * ring around the clicked point and runs it. WaterskiHere lets a speedboat passenger queue a
 * linked WaterskiDrive for the driver, sync with it, drop into the water behind the boat with a
 * tow rope effect and loop until done. Its Cleanup releases the shared boat state and the rope.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using static Sims3.Gameplay.Core.Terrain;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using static Sims3.Gameplay.Objects.Vehicles.Boat;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Objects.Vehicles
{
	/// <summary>
	/// Boat interaction allows the sim (only one) to go somewhere in a boat. A boat the sim sits in is routed to the
	/// destination; otherwise the sim swims to a nearby reserved boat and gets in, or routes there by himself.
	/// </summary>
	internal sealed class BoatHere : GoHere
	{
		/// <summary>
		/// Prefix for this interaction's strings; LocalizeString joins it to an entry name with a
		/// colon, so "InteractionName" becomes "Gameplay/Ocean/BoatHere:InteractionName".
		/// </summary>
		private const string sLocalizationKey = "Gameplay/Ocean/BoatHere";

        public static readonly InteractionDefinition BoatSingleton = new Definition();

        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_boat_around");

        /// <summary>
        /// DoBoatHereRoute compares this against a squared distance, so the default of 150 drops
        /// any reserved boat farther than 150 units away (22500 squared).
        /// </summary>
        [TunableComment("Positive floats. The distance below which a sim will attempt to swim to their boat, rather than teleporting to the boat to them, when doing a GetInBoatRouteAction.")]
        [Tunable]
        private static float kDistanceAttemptToSwimBackToReservedBoat = 150.0f;

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

		internal class Definition : InteractionDefinition<Sim, Terrain, BoatHere> 
        {
            /// <summary>
            /// A seated sim passes only if he drives the boat he sits in; sims not seated, or
            /// seated in a container that is not a Boat, skip that check. The sim must then be able
            /// to get out into water, and the tournament world is always refused.
            /// </summary>
            protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // A sim sitting in a boat may only do this as its driver
                SittingInBoat postureInBoat = a.Posture as SittingInBoat;
                if (postureInBoat != null)
                {
                    Boat boatSimSitInIt = postureInBoat.Container as Boat;
                    if (boatSimSitInIt != null)
                    {
                        if (boatSimSitInIt.Driver != a)
                        {
                            return false;
                        }
                    }
                }
                if (!Boat.CanSimGetOutIntoWater(a))
                {
                    return false;
                }
                WorldName currentWorld = GameUtils.GetCurrentWorld();
                if (currentWorld == WorldName.UniversityWorld_Tournament)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Results from the base test other than Pass come back unchanged; on Pass, a terrain
            /// hit must be routable for the actor, and any other hit type gives Gen_BadTerrainType.
            /// </summary>
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                if (result == InteractionTestResult.Pass)
                {
                    GameObjectHit hit = parameters.Hit;
                    if (hit.mType == GameObjectHitType.Terrain)
                    {
                        Route r = parameters.Actor.CreateRoute();
                        if (!r.IsPointRoutable(hit.mPoint))
                        {
                            return InteractionTestResult.GenericFail;
                        }
                    }
                    else
                    {
                        return InteractionTestResult.Gen_BadTerrainType;
                    }
                }
                return result;
            }

        	public override string GetInteractionName(ref InteractionInstanceParameters parameters)
			{
				return LocalizeString("InteractionName", new object[0]);
			}
		}

        #region GoHere Methods

        /// <summary>
        /// Delegates to the static method so the same routing can run for any sim and point, not
        /// just this interaction's actor and destination.
        /// </summary>
        protected override bool RouteActorToDestination()
        {
            return DoBoatHereRoute(Actor, Destination);
        }

        /// <summary>
        /// Returns true only when a route was planned and DoRoute on the chosen object succeeded; a
        /// failed plan or no object to route gives false.
        /// </summary>
        public static bool DoBoatHereRoute(Sim Actor, Vector3 destination)
        {
            // Display hydrophobic balloon
            if (Actor.HasTrait(TraitNames.Hydrophobic))
            {
                // The balloon is only shown; a hydrophobic sim still goes on to route.
                ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData("balloon_ocean");
                data.LowAxis = ThoughtBalloonAxis.kDislike;
                Actor.ThoughtBalloonManager.ShowBalloon(data);
            }

            GameObject routeObject = null;
            SittingInBoat sittingInBoat = Actor.Posture as SittingInBoat;
            if (sittingInBoat != null)
            {
                // Actor is sitting in a boat; route the boat.
                Boat boat = sittingInBoat.Container as Boat;
                if (boat != null)
                {
                    routeObject = boat;
                }
            }
            else
            {
                // The reserved boat is skipped if it hangs from a MooringPost, sits in an
                // inventory, lies beyond the swim distance or already has a driver. Only the
                // driver case also clears the reservation; the others keep it and just ignore the
                // boat for this route.
                Boat reservedBoat = Actor.GetReservedBoat();
                if (reservedBoat != null && reservedBoat.Parent != null && reservedBoat.Parent is MooringPost)
                {
                    reservedBoat = null;    
                }
                if (reservedBoat != null && reservedBoat.ItemComp != null && reservedBoat.ItemComp.InventoryParent != null)
                {
                    reservedBoat = null;
                }

                // A reserved boat that is too far away is not used.
                if (reservedBoat != null)
                {
                    // Squared lengths avoid a square root: a boat 200 units away gives 40000,
                    // which is above 22500, so it is dropped.
                    if ((reservedBoat.Position - Actor.Position).LengthSqr() > kDistanceAttemptToSwimBackToReservedBoat * kDistanceAttemptToSwimBackToReservedBoat)
                    {
                        reservedBoat = null;
                    }
                }
                // Someone else is driving it, so the actor gives up his reservation.
                if (reservedBoat != null && reservedBoat.Driver != null)
                {
                    Actor.SetReservedBoat(null);
                    reservedBoat = null;
                }

                // Actor is swimming; route the actor and send an action that will make him get in the boat.
                if (reservedBoat != null && reservedBoat.RouteToAndGetIn(Actor, true))
                {
                    routeObject = reservedBoat;
                }
                else
                {
                    routeObject = Actor;
                }
            }

            // In the not-seated branch routeObject is always set; it stays null only for a seated
            // actor whose container is not a Boat, which ends in false.
            if (routeObject != null)
            {
                Route route = routeObject.CreateRoute();
                if (sittingInBoat != null)
                {
                    // These options apply only when the actor is already seated, so only a boat
                    // being driven gets UI operations, the turn-helper lot option and water
                    // crossing.
                    route.SetOption2(Route.RouteOption2.AllowUIOperations, true);

                    Boat boat = sittingInBoat.Container as Boat;
                    route.SetOption2(Route.RouteOption2.TryNotToMoveIsolatedLot, boat != null && boat.UsesTurnHelperFootprint());

                    // Crossing water is allowed only when the boat and the destination are in the
                    // same body of water, as World reports it.
                    if (World.ArePointsInSameBodyOfWater(sittingInBoat.Container.Position, destination))
                    {
                        route.SetOption2(Route.RouteOption2.CanCrossBodyOfWater, true);
                    }
                }

                route.SetOption2(Route.RouteOption2.AllowDiagonalTiles, true);
                route.SetOption2(Route.RouteOption2.DontSetEndOrientation, true);
                route.SetOption(Route.RouteOption.PathThinWalls, true);
                // Walking stays allowed while running and wading are not.
                route.SetOption(Route.RouteOption.DisallowWalking, false);
                route.SetOption(Route.RouteOption.DisallowRunning, true);
                route.SetOption2(Route.RouteOption2.DisallowWading, true);

                // Any point from 0 to 3 units from the click counts as arrival, with candidate
                // points spaced 0.15 apart.
                RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
                radialRangeDestination.mCenterPoint = destination;
                radialRangeDestination.mfMinRadius = 0f;
                radialRangeDestination.mfMaxRadius = 3f;
                radialRangeDestination.mfPreferredSpacing = 0.15f;
                radialRangeDestination.ScoreFunctionWeights[2] = 1f;
                route.AddDestination(radialRangeDestination);

                RoutePlanResult result = route.Plan();
                if (result.Succeeded())
                {
                    // Only when the sim himself is routed, not a boat, is he taken out of his
                    // group situation before the route runs.
                    if (routeObject is Sim && Actor.IsInGroupingSituation())
                    {
                        // send sim back to their boat
                        GroupingSituation.RemoveSimFromGroupSituation(Actor);
                    }

                    return routeObject.DoRoute(route);
                }
            }
            return false;
        }

        /// <summary>
        /// The icon key combines the hashed icon name, a fixed resource type and a group id derived
        /// from the product version.
        /// </summary>
        public override ThumbnailKey GetIconKey()
        {
            ResourceKey kHereIconKey = new ResourceKey(kIconNameHash, 796721156u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10));
            ThumbnailKey thumbnail = new ThumbnailKey(kHereIconKey, ThumbnailSize.Medium);
            return thumbnail;
        }

        #endregion

    }


    /// <summary>
	/// Waterski interaction allows the sim to go waterski close to a boat.
	/// </summary>
	internal sealed class WaterskiHere : GoHere
    {
        public static readonly InteractionDefinition BoatSingleton = new Definition();

        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_boat_around");

        /// <summary>
        /// Slot on the boat that the far end of the rope effect is attached to.
        /// </summary>
        private const Slot kRopeTargetSlot = (Slot)831137836u;

        /// <summary>
        /// The rope and boat are set during RouteActorToDestination and released in Cleanup.
        /// </summary>
        private VisualEffect mRope = null;
        private BoatSpeedBoat mBoat;

        /// <summary>
        /// Cleanup stops the paired avoidance between boat and skier, clears the boat's WaterSkier
        /// and stops and disposes the rope before the base cleanup. Each part is skipped if it was
        /// never set up.
        /// </summary>
        public override void Cleanup()
        {
            if (mBoat != null && Actor != null)
            {
                Route.ShutdownPairedAvoidance(mBoat.ObjectId, Actor.ObjectId, Actor.SimDescription.AgeGenderSpecies);
                mBoat.WaterSkier = null;
                mBoat = null;
            }
            if (mRope != null)
            {
                mRope.Stop(VisualEffect.TransitionType.HardTransition);
                mRope.Dispose();
                mRope = null;
            }
            base.Cleanup();
        }

        internal class Definition : InteractionDefinition<Sim, Terrain, WaterskiHere>
        {
            /// <summary>
            /// This is the reverse of BoatHere's driver rule: the driver is refused, while
            /// passengers and sims not seated pass. There is no check on getting out into water,
            /// only the tournament world exclusion.
            /// </summary>
            protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                SittingInBoat postureInBoat = a.Posture as SittingInBoat;
                if (postureInBoat != null)
                {
                    Boat boatSimSitInIt = postureInBoat.Container as Boat;
                    if (boatSimSitInIt != null)
                    {
                        if (boatSimSitInIt.Driver == a)
                        {
                            return false;
                        }
                    }
                }
                WorldName currentWorld = GameUtils.GetCurrentWorld();
                if (currentWorld == WorldName.UniversityWorld_Tournament)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Non-Pass base results are returned as they are, and non-terrain hits give
            /// Gen_BadTerrainType.
            /// </summary>
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                if (result == InteractionTestResult.Pass)
                {
                    GameObjectHit hit = parameters.Hit;
                    if (hit.mType == GameObjectHitType.Terrain)
                    {
                        Vector3 point = hit.mPoint;
                        if (World.IsCameraRoutable(point.x, point.z))
                        {
                            return InteractionTestResult.Pass;
                        }
                    }
                    else
                    {
                        return InteractionTestResult.Gen_BadTerrainType;
                    }
                }
                return result;
            }

            public override string GetInteractionName(ref InteractionInstanceParameters parameters)
            {
                return "Waterski Here";
            }
        }

        /// <summary>
        /// The steps run in a fixed order: sync check, seated-passenger check, queuing the driver's
        /// WaterskiDrive, marking the skier, starting sync, getting out into the water, paired
        /// avoidance, posture check, rope, loop. Every failure after the drive is queued calls
        /// FinishLinkedInteraction so the driver is not left waiting.
        /// </summary>
        protected override bool RouteActorToDestination()
        {
            if (!SafeToSync())
            {
                return false;
            }

            SittingInBoat postureInBoat = Actor.Posture as SittingInBoat;
            if (postureInBoat != null)
            {
                mBoat = (postureInBoat.Container as BoatSpeedBoat);
                if (mBoat == null || mBoat.Driver == Actor)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            // Boat drive... 
            WaterskiDrive dr = WaterskiDrive.Singleton.CreateInstance(mBoat, mBoat.Driver, GetPriority(), Autonomous, CancellableByPlayer) as WaterskiDrive;
            dr.LinkedInteractionInstance = this;
            dr.Destination = Destination;
            if (!GetSyncTarget().InteractionQueue.AddNext(dr))
            {
                FinishLinkedInteraction(true);
                return false;
            }

            // WaterSkier is set before syncing; Cleanup clears it however the interaction ends.
            mBoat.WaterSkier = Actor;

            if (!StartSync(true))
            {
                FinishLinkedInteraction(true);
                return false;
            }

            // Determine a tangent position (as an offset to boat position) for Sim to intialize routing from.
            Vector3 startPos = mBoat.Position - mBoat.ForwardVector * (5.0f + 4.0f);

            mBoat.GetOut(Actor, Vector3.Invalid, false, true, (Houseboat)null, startPos);

            // Paired avoidance started here is shut down in Cleanup using the same two object ids.
            Route.InitPairedAvoidance(mBoat.ObjectId, Actor.ObjectId, Actor.SimDescription.AgeGenderSpecies);
            SwimmingInPool swimPosture = Actor.Posture as SwimmingInPool;
            // If getting out did not leave the sim in a swimming posture, the interaction stops
            // here.
            if (!(swimPosture is SwimmingInPool))
            {
                FinishLinkedInteraction(true);
                return false;
            }

            // Attach the tow rope VFX.
            mRope = VisualEffect.Create(Actor.SimDescription.TeenOrAbove ? "ep10WaterskiRopeAdult" : "ep10WaterskiRopeChild");
            mRope.ParentTo(Actor, Sim.FXJoints.RightHand);
            mRope.SetTargetObjectAndSlotOrBone(mBoat, kRopeTargetSlot, false);
            mRope.Start();

            Actor.SynchronizationLevel = Sim.SyncLevel.Routed;

            // so skiing gives proper skill build up and motive decay rates
            // and also so waterski shows up in the What's My Skill list
            Actor.SkillManager.AddElement(SkillNames.Waterskiing);

            // Commodity updates surround the loop, and EndCommodityUpdates receives the loop's
            // outcome.
            BeginCommodityUpdates();

            bool outcome = DoLoop(ExitReason.Default);

            // Sim is done with boat, allow boat driver to continue
            FinishLinkedInteraction(true);
            EndCommodityUpdates(outcome);
            WaitForSyncComplete();
            return outcome;
        }

        public override ThumbnailKey GetIconKey()
        {
            ResourceKey kHereIconKey = new ResourceKey(kIconNameHash, 796721156u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10));
            ThumbnailKey thumbnail = new ThumbnailKey(kHereIconKey, ThumbnailSize.Medium);
            return thumbnail;
        }
    }
}
