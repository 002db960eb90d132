/*
 * Moves a dog to a point in a pool or fountain as a variant of terrain GoHere. Its definition
 * allows it only when the clicked spot lies in a pool and the dog's energy is at least
 * kEnergyThresholdForSwimming. The definition also picks a localization key, which CreateInstance
 * stores on the instance for its queue name. For a hydrophobic dog that is not yet swimming,
 * RouteActorToDestination first runs it between unblocked edge slots, barking and showing dislike
 * balloons. It then routes the dog to within 1 meter of the destination. Ghosts that arrive are
 * dropped into the pool, and a failed plan sends a dry dog to the pool edge before playing a route
 * failure.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;
using System.Collections.Generic;

namespace Sims3.Gameplay.Pools
{
    public sealed class DoggySwimHere : Terrain.GoHere
    {
        /// <summary>
        /// Set by Definition.CreateInstance and read by GetInteractionName.
        /// </summary>
        private string mInteractionQueueNameKey;
        [TunableComment("Number of slots that a Hydrophobic dog will route before jumping in.")]
        [Tunable]
        private static int[] kNumberOfTimesForHydrophobicDogToRouteToOtherSlots = new int[] { 3, 5 };
        [TunableComment("Chance that a hydrophobic dog will show the hates swimming icon after routing to edge of pool.")]
        [Tunable]
        private static float kChanceToShowHydrophobicThoughtBalloon = 1f;
        public new static readonly InteractionDefinition Singleton = new Definition();
        [TunableComment("If the dog has an energy level lower than this value they cannot swim in the pool.")]
        [Tunable]
        public static float kEnergyThresholdForSwimming = 10f;
        [Tunable]
        [TunableComment("Base Chance of doing a corgi flop entry")]
        public static float kBaseChanceToDoCorgiFlop = 0.2f;
        [TunableComment("New chance that kTraitsThatAreMoreLikelyToCorgiFlop traits will do the corgi flop entry.")]
        [Tunable]
        public static float kIncreasedChanceToDoCorgiFlop = 0.8f;
        [TunableComment("List of traits that never corgi flop.")]
        [Tunable]
        public static TraitNames[] kTraitsThatNeverCorgiFlop = new TraitNames[]
{
			TraitNames.AdventurousPet,
			TraitNames.AgilePet
};
        [TunableComment("List of traits that have an increased chance to corgi flop.")]
        [Tunable]
        public static TraitNames[] kTraitsThatAreMoreLikelyToCorgiFlop = new TraitNames[]
{
			TraitNames.ShyPet,
			TraitNames.SkittishPet
};
        [TunableComment("List of traits that will always corgi flop.")]
        [Tunable]
        public static TraitNames[] kTraitsThatAlwaysCorgiFlop = new TraitNames[]
{
			TraitNames.HydrophobicPet
};
        /// <summary>
        /// GetIconKey combines this hash with a fixed resource type and a zero group.
        /// </summary>
        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_swimmingpool");

        public override string GetInteractionName()
        {
            // Localizes the key captured at creation, passing the actor as the string's argument.
            return Localization.LocalizeString(mInteractionQueueNameKey, new object[] { Actor });
        }

        public override void SetDestination(Vector3 newDestination, DestinationType destinationType)
        {
            Destination = newDestination;
            // Whatever destinationType is passed in, the stored type is always OnTerrain.
            mDestinationType = DestinationType.OnTerrain;
        }

        public Pool GetDestinationPool()
        {
            // The pool is looked up from the destination point on every call, not cached.
            return Pool.GetPoolNearestPoint(Destination);
        }

        protected override bool RouteActorToDestination()
        {
            bool flag = this.Actor.HasTrait(TraitNames.HydrophobicPet);
            Route route = this.Actor.CreateRoute();
            Pool poolNearestPoint = Pool.GetPoolNearestPoint(this.Destination);
            bool result = false;
            // The reluctance sequence runs only for hydrophobic dogs that are not already in a
            // swimming posture.
            if (flag && !(this.Actor.Posture is SwimmingInPool))
            {
                this.RequestWalkStyle(Sim.WalkStyle.PetRun);
                List<Slot> list = new List<Slot>();
                // Gathers the outside slots that are unblocked for this dog's age, gender and
                // species. The later random runs draw from this same list.
                foreach (Slot current in poolNearestPoint.PoolPortalComponent.GetRoutingSlotsForGroup(PoolPortalComponent.RoutingSlotGroup.Outside))
                {
                    if (Route.IsSlotUnobstructed(this.Actor.ObjectId, poolNearestPoint.ObjectId, current, false, Route.RouteOption.None, ObjectGuid.InvalidObjectGuid, this.Actor.SimDescription.AgeGenderSpecies, false) == BlockedStatus.Unblocked)
                    {
                        list.Add(current);
                    }
                }
                // This option is set on the route reused for the planning and random runs below.
                route.SetOption(Route.RouteOption.AllowHandlesOutsideSlot, true);
                RoutePlanResult routePlanResult = route.PlanToSlot(poolNearestPoint, list.ToArray(), null, true);
                if (routePlanResult.Succeeded())
                {
                    // The planned route is not executed. The dog instead routes to the chosen
                    // slot's position. The balloon appears only if it arrives, but the bark plays
                    // whenever the plan succeeded.
                    bool flag2 = this.Actor.RouteToPoint(poolNearestPoint.GetPositionOfSlot((Slot)route.PlanResult.mDestSlotNameHash, this.Actor.SimDescription.AgeGenderSpecies, false));
                    if (flag2)
                    {
                        ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("balloon_swimmingpool");
                        balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
                        this.Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
                    }
                    this.Actor.PlaySoloAnimation("ad_idle_stand_bark_x", true, ProductVersion.EP5);
                }
                // With the default bounds {3, 5}, this draws a count of extra runs in the 3 to 5
                // range. Because slots are drawn independently, the same slot can be picked more
                // than once.
                int num = RandomUtil.GetInt(kNumberOfTimesForHydrophobicDogToRouteToOtherSlots[0], kNumberOfTimesForHydrophobicDogToRouteToOtherSlots[1]);
                for (int i = 0; i < num; i++)
                {
                    Slot randomObjectFromList = RandomUtil.GetRandomObjectFromList<Slot>(list);
                    RoutePlanResult routePlanResult2 = route.PlanToSlot(poolNearestPoint, randomObjectFromList, true);
                    // The balloon, shown every time at the default chance of 1, and the bark
                    // follow only a run that was both planned and completed. Failed runs are
                    // skipped silently.
                    if (routePlanResult2.Succeeded() && this.Actor.DoRoute(route))
                    {
                        if (RandomUtil.RandomChance01(kChanceToShowHydrophobicThoughtBalloon))
                        {
                            ThoughtBalloonManager.BalloonData balloonData2 = new ThoughtBalloonManager.BalloonData("balloon_swimmingpool");
                            balloonData2.LowAxis = ThoughtBalloonAxis.kDislike;
                            this.Actor.ThoughtBalloonManager.ShowBalloon(balloonData2);
                        }
                        this.Actor.PlaySoloAnimation("ad_idle_stand_bark_x", true, ProductVersion.EP5);
                    }
                }
                // The running walk style is dropped before the final approach.
                this.UnrequestWalkStyle(Sim.WalkStyle.PetRun);
            }
            // A fresh route for the final approach is used by every dog, swimming or not,
            // hydrophobic or not.
            route = this.Actor.CreateRoute();
            route.SetOption(Route.RouteOption.IgnoreMyActorData, true);
            route.SetOption(Route.RouteOption.MobilePostureOnly, false);
            route.SetOption(Route.RouteOption.ConsiderAgingStateWhenScoringRoutes, true);
            // Accepts any point from 0 to 1 meter around Destination, with candidate points spaced
            // 0.15 meters apart.
            RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
            radialRangeDestination.mCenterPoint = this.Destination;
            radialRangeDestination.mfMinRadius = 0f;
            radialRangeDestination.mfMaxRadius = 1f;
            radialRangeDestination.mfPreferredSpacing = 0.15f;
            radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
            route.AddDestination(radialRangeDestination);
            RoutePlanResult routePlanResult3 = route.Plan();
            if (routePlanResult3.Succeeded())
            {
                // result becomes true only if this final route is planned and completed.
                result = this.Actor.DoRoute(route);
                // A ghost that arrived without entering a swimming posture is put into the pool
                // directly with DropIn.
                if (result && this.Actor.SimDescription.IsGhost && !(this.Actor.Posture is SwimmingInPool))
                {
                    if (poolNearestPoint != null)
                    {
                        poolNearestPoint.DropIn(this.Actor);
                    }
                }
            }
            else
            {
                // When the plan fails, a dog not yet swimming still routes to an unblocked outside
                // slot of the pool, and that outcome is ignored. Every failure path then plays the
                // route failure with the pool's thumbnail and returns false.
                if (!(this.Actor.Posture is SwimmingInPool))
                {
                    List<Slot> list2 = new List<Slot>();
                    foreach (Slot current2 in poolNearestPoint.PoolPortalComponent.GetRoutingSlotsForGroup(PoolPortalComponent.RoutingSlotGroup.Outside))
                    {
                        if (Route.IsSlotUnobstructed(this.Actor.ObjectId, poolNearestPoint.ObjectId, current2, false, Route.RouteOption.None, ObjectGuid.InvalidObjectGuid, this.Actor.SimDescription.AgeGenderSpecies, false) == BlockedStatus.Unblocked)
                        {
                            list2.Add(current2);
                        }
                    }
                    route = this.Actor.CreateRoute();
                    RoutePlanResult routePlanResult4 = route.PlanToSlot(poolNearestPoint, list2.ToArray(), null, true);
                    if (routePlanResult4.Succeeded())
                    {
                        this.Actor.RouteToPoint(poolNearestPoint.GetPositionOfSlot((Slot)route.PlanResult.mDestSlotNameHash, this.Actor.SimDescription.AgeGenderSpecies, false));
                    }
                }
                this.Actor.PlayRouteFailure(poolNearestPoint.GetThoughtBalloonThumbnailKey());
            }
            return result;
        }

        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(DoggySwimHere.kIconNameHash, 796721156u, 0u), ThumbnailSize.Small);
        }

        private sealed class Definition : InteractionDefinition<Sim, Terrain, DoggySwimHere>
        {
            protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The actor/target test always passes. All real gating happens in the
                // parameter-based overload below.
                return true;
            }

            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Any result other than Pass from the base test is returned unchanged.
                InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                if (interactionTestResult == InteractionTestResult.Pass)
                {
                    bool flag = false;
                    bool flag2 = false;
                    // A hit on a swimming pool or a pool top counts as in the pool. A terrain hit
                    // counts only if its point lies in a pool. Any other hit type leaves flag2
                    // false, so the test fails with no tooltip.
                    switch (parameters.Hit.mType)
                    {
                        case GameObjectHitType.SwimmingPool:
                        case GameObjectHitType.SwimmingPoolTop:
                            flag2 = true;
                            break;
                        case GameObjectHitType.Terrain:
                            flag2 = World.IsInPool(parameters.Hit.mPoint);
                            break;
                    }
                    if (flag2)
                    {
                        // For example, a dog with energy 5 against the default threshold of 10 is
                        // greyed out with a low-energy tooltip, and flag stays false.
                        if (parameters.Actor.Motives.GetValue(CommodityKind.Energy) < DoggySwimHere.kEnergyThresholdForSwimming)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Terrain.GoHere.LocalizeString("DoggySwimEnergyTooLow", new object[]
                            {
                                parameters.Actor
                            }));
                        }
                        else
                        {
                            flag = true;
                        }
                    }
                    return InteractionDefinitionUtilities.FromBool(flag);
                }
                return interactionTestResult;
            }

            public override string GetInteractionName(ref InteractionInstanceParameters parameters)
            {
                string key = this.GetInteractionNameKey(ref parameters);
                return Localization.LocalizeString(key, new object[]
                {
                    parameters.Actor
                });
            }

            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                DoggySwimHere doggySwimHere = base.CreateInstance(ref parameters) as DoggySwimHere;
                // The key is computed once, while the hit parameters are at hand, and kept for
                // GetInteractionName on the instance.
                doggySwimHere.mInteractionQueueNameKey = this.GetInteractionNameKey(ref parameters);
                return doggySwimHere;
            }

            private string GetInteractionNameKey(ref InteractionInstanceParameters parameters)
            {
                // A dog already swimming in the pool nearest the clicked point gets SwimHere.
                // Otherwise, a SwimmingPool hit gets SwimInFountain. Any other hit, including pool
                // tops and terrain, gets SwimInPool.
                if (parameters.Actor.Posture is SwimmingInPool && parameters.Actor.Posture.Container == Pool.GetPoolNearestPoint(parameters.Hit.mPoint))
                {
                    return "Gameplay/Pools:SwimHere";
                }
                if (parameters.Hit.mType == GameObjectHitType.SwimmingPool)
                {
                    return "Gameplay/Pools:SwimInFountain";
                }
                return "Gameplay/Pools:SwimInPool";
            }
        }
    }
}
