/*
 * Lets a Sim route to a tapped point of pond or ocean and throw stones a tunable number of times,
 * with splash effects timed by alarms. Run loops the throw animation, and an animation event calls
 * CallbackStoneThrow. That callback disposes leftover effects, rolls a weighted splash pattern
 * into the shared mSplashesVfx queue and sets an alarm for when the stone lands. The alarm either
 * plays the queued splashes one by one, each scheduling the next, or plays a cluster all at once.
 * Cleanup disposes whatever is still queued, and the nested Definition admits only ocean hits or
 * liquid pond hits at a routable point.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Fishing
{
    internal sealed class SkipStone : TerrainInteraction, IPondInteraction, ICannotStartInPool
    {
        new public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Index order must match the switch in InitializeVfx (0 single, 1 two, 2 three, 3
        /// cluster); with all weights at 1f each pattern has a one-in-four chance.
        /// </summary>
        [Tunable, TunableComment("Range [float]:  0 - 10" +
            "  Description:  Weighted chance that a splash type will happen." +
            "  One Big Splash, Two Splashes, Three Small Splashes, Cluster of Small Splashes.")]
        private static float[] kChanceOfSplashType = new float[4] { 1f, 1f, 1f, 1f};

        /// <summary>
        /// Zero or a negative value makes the loop in Run execute no passes, so the Sim throws
        /// nothing.
        /// </summary>
        [Tunable, TunableComment("Range [integer]:  1-x" +
            "  Description:  The number of times a Sim will skip stones.")]
        private static int kTimesToSkipStones = 3;

        [Tunable, TunableComment("Time in Sim Seconds between skips on the water")]
        private static float kTimeBetweenSkips = 30f;

        [Tunable, TunableComment("Time in Sim Seconds before the stone hits the water")]
        private static float kTimeTillRockHitsWater = 45f;

        /// <summary>
        /// Shared by the throw callback, the alarm handlers and cleanup; it is null after disposal,
        /// which makes any alarm that fires later do nothing.
        /// </summary>
        private Queue<VisualEffect> mSplashesVfx;

        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_pond");

        public override void Cleanup()
        {
            // Disposes unplayed splashes and nulls the queue so alarms still pending after the
            // interaction ends find nothing to play.
            StopAndDisposeVfx();

            base.Cleanup();
        }

        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
        }

        protected override bool Run()
        {
            bool res = true;
            // *** Grab the position of the tap given in 3D space.
            Vector3 tapPosition = Hit.mPoint;
            // Route to fishing location
            if (!FishHere.RouteToFishingLocation(tapPosition, Actor, Hit.mType, Hit.mId))
            {
                // Returning before StandardEntry means no StandardExit or commodity updates are
                // needed on this path.
                return false;
            }

            StandardEntry();
            BeginCommodityUpdates();
            // Each pass re-enters the state machine and registers the handler for event 101 before
            // Throw plays, so every throw fires CallbackStoneThrow once.
            for (int i = kTimesToSkipStones; i > 0; --i)
            {
                EnterStateMachine("SkipStones", "Enter", "x");
                AddSynchronousOneShotScriptEventHandler(101u, CallbackStoneThrow);
                AnimateSim("Throw");
                AnimateSim("Exit");
            }

            // res is never changed after its initial true, so the interaction always reports
            // success once it reaches this point.
            EndCommodityUpdates(res);
            StandardExit();

            return res;
        }

        /// <summary>
        /// Does weighted random roll to see what FX should be played. 
        /// </summary>
        /// <returns>Returns false if cluster splashes were chosen, which are played all at once</returns>
        private bool InitializeVfx(Vector3 firstSplashLocation)
        {
            // The queue is replaced outright; CallbackStoneThrow disposes the previous one first.
            mSplashesVfx = new Queue<VisualEffect>();
            switch (RandomUtil.GetWeightedIndex(kChanceOfSplashType))
            {
                // Only the cluster returns false, which tells the caller to schedule
                // PlayClusterVfx instead of the chained PlaySkipVfx.
                case 3:
                    CreateClusterSplashPattern(firstSplashLocation);
                    return false; 

                case 2:
                    CreateThreeSplashPattern(firstSplashLocation);
                    break;

                case 1:
                    CreateTwoSplashPattern(firstSplashLocation);
                    break;

                case 0:
                default:
                    CreateSingleLargeSplash(firstSplashLocation);
                    break;
            }

            return true;
        }

        private void CreateSingleLargeSplash(Vector3 firstSplashLocation)
        {
            mSplashesVfx.Clear();
            VisualEffect vfx = VisualEffect.Create("ep7EnvSkipStoneLarge_main");
            vfx.SetPosAndOrient(firstSplashLocation, Vector3.UnitZ, Vector3.UnitY);
            mSplashesVfx.Enqueue(vfx);
        }

        private void CreateTwoSplashPattern(Vector3 firstSplashLocation)
        {
            // A unit vector from the Sim toward the splash spaces later splashes one unit apart,
            // moving away from the Sim. Example: Sim at (0,0,0), first splash at (3,0,4) gives
            // (0.6,0,0.8), so the second splash lands at (3.6,0,4.8).
            Vector3 directionTowardWater = firstSplashLocation - Actor.Position;
            directionTowardWater.Normalize();

            mSplashesVfx.Clear();
            VisualEffect vfx = VisualEffect.Create("ep7EnvSkipStoneMed_main");
            vfx.SetPosAndOrient(firstSplashLocation, Vector3.UnitZ, Vector3.UnitY);
            mSplashesVfx.Enqueue(vfx);

            vfx = VisualEffect.Create("ep7EnvSkipStoneSmall_main");
            vfx.SetPosAndOrient(firstSplashLocation + directionTowardWater, Vector3.UnitZ, Vector3.UnitY);
            mSplashesVfx.Enqueue(vfx);
        }

        private void CreateThreeSplashPattern(Vector3 firstSplashLocation)
        {
            Vector3 directionTowardWater = firstSplashLocation - Actor.Position;
            directionTowardWater.Normalize();

            mSplashesVfx.Clear();
            VisualEffect vfx = VisualEffect.Create("ep7EnvSkipStoneMed_main");
            vfx.SetPosAndOrient(firstSplashLocation, Vector3.UnitZ, Vector3.UnitY);
            mSplashesVfx.Enqueue(vfx);

            vfx = VisualEffect.Create("ep7EnvSkipStoneSmall_main");
            vfx.SetPosAndOrient(firstSplashLocation + directionTowardWater, Vector3.UnitZ, Vector3.UnitY);
            mSplashesVfx.Enqueue(vfx);

            vfx = VisualEffect.Create("ep7EnvSkipStoneTiny_main");
            // The third splash sits two units beyond the first along the same line.
            vfx.SetPosAndOrient(firstSplashLocation + directionTowardWater * 2.0f, Vector3.UnitZ, Vector3.UnitY);
            mSplashesVfx.Enqueue(vfx);
        }

        private void CreateClusterSplashPattern(Vector3 firstSplashLocation)
        {
            mSplashesVfx.Clear();
            VisualEffect vfx = VisualEffect.Create("ep7EnvSkipStoneMed_main");
            vfx.SetPosAndOrient(firstSplashLocation, Vector3.UnitZ, Vector3.UnitY);
            mSplashesVfx.Enqueue(vfx);

            // Six extra splashes, seven in all, each offset in X and Z by a random amount bounded
            // by 1, with height unchanged.
            for (int i = 1; i < 7; ++i)
            {
                Vector3 deltaFromFirstPosition = new Vector3(RandomUtil.GetFloat(1f), 0f, RandomUtil.GetFloat(1f));
                vfx = VisualEffect.Create("ep7EnvSkipStoneMed_main");
                vfx.SetPosAndOrient(firstSplashLocation + deltaFromFirstPosition, Vector3.UnitZ, Vector3.UnitY);
                mSplashesVfx.Enqueue(vfx);
            }
        }

        private void PlaySkipVfx()
        {
            // Plays one splash, then sets an alarm kTimeBetweenSkips later to play the next,
            // ending once the queue is empty or null. With defaults and three splashes they play
            // 45, 75 and 105 seconds after the throw event.
            if (mSplashesVfx != null && mSplashesVfx.Count > 0)
            {
                mSplashesVfx.Dequeue().SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);

                AlarmManager.Global.AddAlarm(kTimeBetweenSkips, TimeUnit.Seconds, PlaySkipVfx,
                    "Alarm For Skipping Stone", AlarmType.NeverPersisted, Actor);
            }
        }

        private void PlayClusterVfx()
        {
            // All queued splashes are submitted within this single alarm call, so the cluster
            // appears at once.
            while (mSplashesVfx != null && mSplashesVfx.Count > 0)
            {
                mSplashesVfx.Dequeue().SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
            }
        }

        private void StopAndDisposeVfx()
        {
            if (mSplashesVfx != null)
            {
                // Only effects still queued are stopped and disposed; effects already dequeued were
                // submitted as one-shots and free themselves.
                foreach (VisualEffect vfx in mSplashesVfx)
                {
                    if (vfx != null)
                    {
                        vfx.Stop();
                        vfx.Dispose();
                    }
                }

                // Nulling here stops any PlaySkipVfx chain still pending, because its null check
                // then fails.
                mSplashesVfx = null;
            }
        }

        private void CallbackStoneThrow(StateMachineClient smc, IEvent evt)
        {
            // A new throw can come before the last stone's splashes have all played; those
            // leftovers are stopped and dropped, not played.
            StopAndDisposeVfx();

            // Every throw uses the same Hit point, so each stone's first splash lands at the spot
            // that was tapped.
            if (InitializeVfx(Hit.mPoint))
            {
                AlarmManager.Global.AddAlarm(kTimeTillRockHitsWater, TimeUnit.Seconds, PlaySkipVfx,
                    "Alarm For Skipping Stone", AlarmType.NeverPersisted, Actor);
            }
            else
            {
                AlarmManager.Global.AddAlarm(kTimeTillRockHitsWater, TimeUnit.Seconds, PlayClusterVfx,
                    "Alarm For Skipping Stone", AlarmType.NeverPersisted, Actor);
            }
        }

        public bool TerrainIsWaterPond
        {
            get
            {
                // True only for pond hits; an ocean hit gives false even though the interaction
                // allows it.
                return Hit.mType == GameObjectHitType.Pond;
            }
        }

        private sealed class Definition : InteractionDefinition<Sim, Terrain, SkipStone>
        {
            protected override bool Test(Sim a, Terrain target, bool isAutonomous,
                ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Always passes; terrain-type and routing checks live in the parameters overload
                // below.
                return true;
            }

            /// <summary>
            /// Performs route test on the hit point.
            /// </summary>
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters,
                ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {

                GameObjectHit hit = parameters.Hit;

                GameObjectHitType type = hit.mType;
                // Ocean hits always pass; pond hits pass only while PondManager.ArePondsLiquid
                // returns true, and every other hit type fails.
                if (type != GameObjectHitType.Ocean && (type != GameObjectHitType.Pond
                    || (PondManager.ArePondsLiquid() == false)))
                {
                    return InteractionTestResult.Gen_BadTerrainType;
                }

                // Route test:
                Route route = parameters.Actor.CreateRoute();
                // The route is only probed for the hit point; the actual routing happens later in
                // Run through FishHere.RouteToFishingLocation.
                if (route.IsPointRoutable(hit.mPoint) == false)
                {
                    return InteractionTestResult.GenericFail;
                }

                // Do the base test as well.
                return base.Test(ref parameters, ref greyedOutTooltipCallback);
            }
        }
    }
}
