/*
 * Runs an interaction in which a pet scratches, or with dogs chews, an object whose repairable
 * type is Scratched, wearing it down until it breaks or the time runs out. Definition.Test filters
 * out unsuitable objects and pets. Run works out a radial routing band from the object's footprint
 * and species- and age-specific tunables, routes, turns to face, picks a duration and loops.
 * ScratchLoopCallback advances breakage at random intervals and ends the loop on breakage or
 * timeout. Run must set mPlayTime and mStartBreakageTime before DoLoop, because the callback reads
 * them together with mUpdateBreakageTime.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Routing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;


namespace Sims3.Gameplay.InteractionsShared
{
    public sealed class ScratchObject : Interaction<Sim, GameObject>
    {
        /// <summary>
        /// Index 0 is the lower bound and index 1 the upper. Run picks mStartBreakageTime from this
        /// range, so with both values at 5 breakage always starts after 5 minutes.
        /// </summary>
        [Tunable, TunableComment("Range in sim minutes before breakage is updated for the object.  Randomly selected between these two values.")]
        private static float[] kWaitTimeBeforeUpdatingBreakage = { 5f, 5f };

        /// <summary>
        /// After each breakage update, the next one is scheduled at the current loop lifetime plus
        /// a value drawn from this range.
        /// </summary>
        [Tunable, TunableComment("Range in sim minutes between updating breakage.  Randomly selected after each breakage update.")]
        private static float[] kTimeBetweenUpdatingBreakage = { 5f, 5f };

        /// <summary>
        /// Run uses this range instead of kScratchTimeMinMax when the actor has the WhackedOut
        /// buff.
        /// </summary>
        [Tunable, TunableComment("[Min,Max] Num Sim Mins cat with 'whacked out' buff should do this interaction instead of normal amount of time. Actual will be randomly picked between the 2")]
        private static int[] kWhackedOutScratchTimeMinMax = { 5, 10 };

        [Tunable, TunableComment("[Min,Max] Num Sim Mins Normal amount of time a cat will scratch this object for. Actual will be randomly picked between the 2")]
        private static int[] kScratchTimeMinMax = { 25, 30 };


        /// <summary>
        /// These five values give the species and age floor for both ends of the routing band
        /// worked out in Run.
        /// </summary>
        [Tunable, TunableComment("Range: Positive Float. Description: Min distance away from scratched object that adult/elder large dogs will route to.")]
        private static float kLargeDogScratchMinRoutingDistance = 1.0f;

        [Tunable, TunableComment("Range: Positive Floats. Description: Min distance away from scratched object that adult/elder little dogs will route to.")]
        private static float kLittleDogScratchMinRoutingDistance = 0.7f;

        [Tunable, TunableComment("Range: Positive Floats. Description: Min distance away from scratched object that puppies will route to.")]
        private static float kPuppyScratchMinRoutingDistance = 0.3f;

        [Tunable, TunableComment("Range: Positive Floats. Description: Min distance away from scratched object that adult/elder cats will route to.")]
        private static float kCatScratchMinRoutingDistance = 0.5f;

        [Tunable, TunableComment("Range: Positive Floats. Description: Min distance away from scratched object that kittens will route to.")]
        private static float kKittenScratchMinRoutingDistance = 0.25f;

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Both are thresholds on the loop lifetime. mUpdateBreakageTime starts at 0, so only
        /// mStartBreakageTime delays the first breakage update.
        /// </summary>
        private float mStartBreakageTime = 0;
        private float mUpdateBreakageTime = 0;

		/// <summary>
		/// A value of 0 turns off the timeout check in ScratchLoopCallback. Run sets it from a
		/// range before looping.
		/// </summary>
		private int mPlayTime = 0;

        private sealed class Definition : InteractionDefinition<Sim, GameObject, ScratchObject>
        {
            /// <summary>
            /// Apart from the Best Behavior trait check, these tests apply to both autonomous and
            /// user-directed use. The first failing test refuses the interaction.
            /// </summary>
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                RepairableComponent repairable = target.Repairable;

                // Only objects that are repairable and whose damage type is Scratched qualify, and
                // an object that is already broken is refused next.
                if (repairable == null || repairable.ObjectRepairableType != RepairableComponent.RepairableType.Scratched)
                {
                    return false;
                }

                if (repairable.Broken)
                {
                    return false;
                }

                // Pets with the trait "Best Behavior" won't scratch the furniture so that they avoid consequences of the play/eat/chew furniture BMG.
                if (isAutonomous && a.TraitManager.HasElement(TraitNames.BestBehaviorPet))
                {
                    return false;
                }

                // Since the object doesn't look good to begin with if in build/buy mode, don't allow the scratching if in build/buy mode, to avoid the 
                // user thinking that the object is indeed natively not looking good
                if ( target.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.BuildMode) || target.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.BuyMode) )
                {
                    return false;
                }

                // don't allow object scratching if the object is above the standard floor - maybe it could be placed on top of a table
                if (target.HeightAboveFloor > 0f)
                {
                    return false;
                }

                // Don't allow in pools (no floor there)
                if (World.IsInPool(target.Position))
                {
                    return false;
                }

                // don't allow it if a pet desires to use it sleeping in it
                if ( target is IPetBed && target.InUse ) 
                {
                    return false;
                }

                // A gnome that has been kicked over cannot be scratched.
                IAmGnome gnome = target as IAmGnome;
                if ( gnome != null && gnome.KickedOver )
                {
                    return false;
                }

                return true;
            }

            protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
            {
                // Dog species get a dog-specific localized name, while cats and any other species
                // use the base name.
                if (actor.IsADogSpecies)
                {
                    return Localization.LocalizeString("Gameplay/Abstracts/GameObject/ScratchObject:DogInteractionName", actor, target);
                }

                return base.GetInteractionName(actor, target, iop);
            }
        }

        protected override bool Run()
        {
            bool canTurnToFace = true;

            // The default footprint comes from the bounding box. An object that implements the
            // override interface supplies its own vector and can turn off the facing step.
            Vector3 boundingVector = this.Target.BoundingBox.max - this.Target.BoundingBox.min;
            IOverridePetScratchRoutingBehavior overridePetScratchingRoutingBehavior = Target as IOverridePetScratchRoutingBehavior;
            if (overridePetScratchingRoutingBehavior != null)
            {
                boundingVector = overridePetScratchingRoutingBehavior.BoundingVector;
                canTurnToFace = overridePetScratchingRoutingBehavior.ShouldTurnToFace;
            }
            // The height is zeroed so that the length and the smaller side below measure only the
            // floor footprint.
            boundingVector.y = 0f;

            // The 0.5 start value is always replaced: Cat, and any species not listed, share the
            // cat or kitten branch.
            float scratchMinRoutingDistance = 0.5f;
            switch (Actor.SimDescription.Species)
            {
                case CASAgeGenderFlags.Dog:
                    // Puppies of either dog size use the puppy distance.
                    scratchMinRoutingDistance = (Actor.IsPuppy ? kPuppyScratchMinRoutingDistance : kLargeDogScratchMinRoutingDistance);
                    break;
                case CASAgeGenderFlags.LittleDog:
                    scratchMinRoutingDistance = (Actor.IsPuppy ? kPuppyScratchMinRoutingDistance : kLittleDogScratchMinRoutingDistance);
                    break;
                case CASAgeGenderFlags.Cat:
                default:
                    scratchMinRoutingDistance = (Actor.IsKitten ? kKittenScratchMinRoutingDistance : kCatScratchMinRoutingDistance);
                    break;
            }

            // The outer radius is half the footprint diagonal plus 0.2, but no less than the
            // species floor. For a 2 by 1 footprint, 2.236 / 2 + 0.2 = 1.318, which is above an
            // adult cat's 0.5.
            float routingDistance = System.Math.Max(boundingVector.Length() / 2f + (float)0.20, scratchMinRoutingDistance);
            // The inner radius starts as the smaller footprint side, shortened for kittens by 0.5
            // and for puppies by the puppy distance. For the 2 by 1 adult cat this is max(1, 0.5)
            // = 1, which gives a band from 1 to 1.318.
            float routingDistanceForReducingInMin = System.Math.Min(boundingVector.x, boundingVector.z);

            // min distance that pet needs to get away from scratchid object to be able to scratch
            if (Actor.IsKitten)
            {
                // kittens can get a little closer without falling off the scratched object
                routingDistanceForReducingInMin -= (float)0.5;
            }
            else if (Actor.IsPuppy)
            {
                routingDistanceForReducingInMin -= kPuppyScratchMinRoutingDistance;
            }

            float scratchDistanceMin = System.Math.Max(routingDistanceForReducingInMin, scratchMinRoutingDistance);

            // This cap keeps the band from being inverted. A 3 by 3 footprint gives an outer
            // radius of 4.243 / 2 + 0.2 = 2.321, so the inner 3 is reduced to 2.321.
            if (scratchDistanceMin > routingDistance)
            {
                scratchDistanceMin = routingDistance;
            }

            Route route = Actor.CreateRoute();
            route.SetOption(Route.RouteOption.PlanToThePointOfTheNearestWalkableTile, true);
            route.SetOption(Route.RouteOption.AvoidDiagonalRoutingAroundTables, true);
            // Only adult dogs of full size end their route at the nearest walkable tile.
            route.SetOption(Route.RouteOption.EndRouteAtNearestWalkableTile, !Actor.IsPuppy && Actor.IsFullSizeDog);

            // The goal is limited to the target's lot and to the target's own room.
            route.PlanToPointRadialRange(this.Target, Target.Position, scratchDistanceMin, routingDistance, RouteDistancePreference.NoPreference, RouteOrientationPreference.AwayFromGoal, this.Target.LotCurrent.LotId, new int[] { Target.RoomId });

            // If routing fails, Run returns before StandardEntry, so no animation, events or
            // commodity updates take place.
            if (!Actor.DoRoute(route))
            {
                return false;
            }

            // Turning to face the object and be parallel to it makes the pet scratch the object with the side it is facing, 
            // instead of coming at an angle to the object, which looks more natural.
            if (canTurnToFace)
            {
                // Run tries to face the object while standing parallel to it, then falls back to
                // simply facing its position, and aborts only when both fail.
                if (!Actor.RouteTurnToFaceAndBeParallel(Target))
                {
                    if (!Actor.RouteTurnToFace(Target.Position))
                    {
                        return false;
                    }
                }
            }

            // band instruments can be scratched, just don't allow it if someone is singing into the mic
            if (Target is IBandInstrument && Target.InUse)
            {
                // This check comes after routing and turning, so the pet may walk over and then
                // stop without scratching.
                return false;
            }
			if (Actor.BuffManager.HasElement(BuffNames.WhackedOut))
			{
				mPlayTime = RandomUtil.GetInt(kWhackedOutScratchTimeMinMax[0], kWhackedOutScratchTimeMinMax[1]);
			}
			else
			{
				mPlayTime = RandomUtil.GetInt(kScratchTimeMinMax[0], kScratchTimeMinMax[1]);
			}

			// Only the first breakage update is delayed by this value, and later ones follow
			// kTimeBetweenUpdatingBreakage.
			this.mStartBreakageTime = RandomUtil.GetFloat(kWaitTimeBeforeUpdatingBreakage[0], kWaitTimeBeforeUpdatingBreakage[1]);

			StandardEntry();
			EnterStateMachine("ScratchObject", "Enter", "x");
			AnimateSim("Scratch Loop");
			// Cats send the scratch event, and every other species sends the chew event.
			if (Actor.IsCat)
			{
				EventTracker.SendEvent(EventTypeId.kScratchFurniture, Actor, Target);
			}
			else
			{
				EventTracker.SendEvent(EventTypeId.kChewFurniture, Actor, Target);
			}

			// chewing/scratching does use up commodities
			BeginCommodityUpdates();
			// The result of DoLoop is passed to EndCommodityUpdates and is also what Run returns.
			bool succeeded = DoLoop(ExitReason.Default, new InsideLoopFunction(ScratchLoopCallback), mCurrentStateMachine);

			EndCommodityUpdates(succeeded);
			AnimateSim("Exit");
			StandardExit();

			return succeeded;
		}

        /// <summary>
        /// Both thresholds must be passed for a breakage update. With a start of 5, an update at
        /// lifetime 6 schedules the next one after 6 + 5 = 11.
        /// </summary>
        public void ScratchLoopCallback(StateMachineClient smc, LoopData ld)
        {
            if (ld.mLifeTime > this.mStartBreakageTime && ld.mLifeTime > this.mUpdateBreakageTime)
            {
                RepairableComponent repairComponent = Target.Repairable;

                if (repairComponent != null)
                {
                    // Each update runs UpdateBreakage and also forces another break increment.
                    // When that leaves the object broken, an exit reason is added, so the loop
                    // stops on a broken object.
                    repairComponent.UpdateBreakage(Actor);
                    repairComponent.ForceIncrementBreaks();

                    if (repairComponent.Broken)
                    {
                        Actor.AddExitReason(ExitReason.Default);
                    }
                }
                // The next update is rescheduled even when the object has no repairable component.
                this.mUpdateBreakageTime = ld.mLifeTime + RandomUtil.GetFloat(kTimeBetweenUpdatingBreakage[0], kTimeBetweenUpdatingBreakage[1]);
            }

            // For example, with mPlayTime set to 27 the loop ends at the first callback whose
            // lifetime is over 27, with ExitReason.Finished.
            if (mPlayTime != 0)
            {
				if (ld.mLifeTime > mPlayTime)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
            }
        }
    }
}
