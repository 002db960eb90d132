/*
 * Defines terrain interactions that pets and horses use at ponds, lagoons, carpets and open
 * ground. Drinking routes the actor to the shoreline through DrinkFromPondHelper, runs one
 * commodity stage that refills a motive chosen by the definition while a loop animation plays, and
 * then restores look-ats on exit. Carpet play has two parts: a wrapper checks the spot using the
 * internal interaction's own test and pushes that interaction as a continuation. The internal
 * interaction rolls its outcome at configuration time. Pee interactions route to the clicked point
 * and queue the sim's own pee interaction next, with routing turned off. Cat fishing picks a fish
 * type by a random choice weighted by skill.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Services;
using Sims3.UI.GameEntry;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Core
{
    public partial class Terrain : GameObject, ICanHaveInvalidObjectId
    {
        public sealed partial class CatFishHere : TerrainInteraction, IPondInteraction
        {
            /// <summary>
            /// Definition for cat fishing. The parameters overload filters by hit type and only
            /// calls base.Test for liquid ponds or mermaid lagoons. The simple overload checks the
            /// actor itself.
            /// </summary>
            public sealed class Definition : InteractionDefinition<global::Sims3.Gameplay.Actors.Sim, Terrain, CatFishHere>
            {
                protected override bool Test(global::Sims3.Gameplay.Actors.Sim a, Terrain target, bool isAutonomous,  ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only cats qualify; every other actor falls through to false.
                    if (a.IsCat)
                    {
                        CatHuntingSkill skill = a.SkillManager.GetSkill<CatHuntingSkill>(SkillNames.CatHunting);
                        // A cat with no hunting skill object, or whose skill cannot yet catch
                        // fish, is rejected before the fatigue check.
                        if (skill != null && skill.CanCatchPreyOfType(CatHuntingSkill.PreyType.Fish))
                        {
                            // The result now depends only on the pet fatigue test, which may also
                            // set the greyed-out tooltip.
                            return PetManager.PetSkillFatigueTest(a, ref greyedOutTooltipCallback);
                        }
                    }
                    return false;
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Ponds count only while PondManager reports them as liquid, so a frozen pond
                    // fails here. Mermaid lagoons pass whatever the pond state.
                    if ((parameters.Hit.mType == GameObjectHitType.Pond && PondManager.ArePondsLiquid()) ||
                        parameters.Hit.mType == GameObjectHitType.MermaidLagoon)
                    {
                        return base.Test(ref parameters, ref greyedOutTooltipCallback);
                    }
                    // Any other hit, including a frozen pond, is reported as a bad terrain type.
                    return InteractionTestResult.Gen_BadTerrainType;
                }
            }
            [Tunable, TunableComment("Description:  Min To Max time the cat  does pre-pounce animations for")]
            private static float[] kMinMaxPrePounceTime = { 1f, 5f };
            [Tunable, TunableComment("Description:  If the cat's hunger is below this when they're done fishing they'll eat the fish instead of putting it in their inventory")]
            private static float kEatFishHungerThreshold = -50f;
            [Tunable, TunableComment("  Description:  If the cat eats the fish they gain this much hunger")]
            private static float kHungerGainFromEating = 30f;

            [Tunable, TunableComment("Description:  The min and max chances for success, will lerp between these values based on your hunting skill")]
            private static float[] kMinMaxSuccesChance = { 30f, 75f };

            /// <summary>
            /// True only for ordinary ponds; a mermaid lagoon hit gives false even though the
            /// definition accepts it.
            /// </summary>
            public bool TerrainIsWaterPond => Hit.mType == GameObjectHitType.Pond;

            /// <summary>
            /// The new modifier hides an inherited Singleton, so CatFishHere.Singleton resolves to
            /// this definition.
            /// </summary>
            public new static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// State machine event handler that turns the actor around and steps it a short way.
            /// The forward vector is rotated half a turn, the actor moves 0.283 along the reversed
            /// direction, its height is snapped to the terrain, and it faces the reversed
            /// direction.
            /// </summary>
            void SnapOnExit(StateMachineClient sender, IEvent evt)
            {
                Vector3 vector = Actor.ForwardVector;

                // A yaw of pi radians (180 degrees) about the vertical axis, so a forward vector
                // of (0,0,1) becomes (0,0,-1).
                Matrix44 Matrix = Quaternion.MakeFromEulerAngles(0f, 3.1415927f, 0f).ToMatrix();
                vector = Matrix.TransformVector(vector);
                // The offset runs along the flipped vector, so the actor moves back relative to
                // its old facing.
                Actor.SetPosition(Actor.Position + 0.283f * vector);
                Vector3 vector2 = Actor.Position;
                // Only y is replaced, with the terrain height at the new x and z, so the actor
                // ends on the ground rather than at its earlier height.
                vector2.y = World.GetTerrainHeight(vector2.x, vector2.z);
                Actor.SetPosition(vector2);
                Actor.SetForward(vector);
            }

            /// <summary>
            /// Chooses the caught fish. Every fish type whose prey data covers the cat's current
            /// hunting level becomes a candidate. Its weight is interpolated between its min and
            /// max weight across its skill range, and one candidate is drawn in proportion to those
            /// weights.
            /// </summary>
            FishType GetCaughtFishType()
            {
                int skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.CatHunting);
                List<FishType> list = new List<FishType>();
                List<float> list2 = new List<float>();
                foreach (KeyValuePair<FishType, FishData> current in Fish.sFishData)
                {
                    CatHuntingComponent.PreyData preyData = current.Value.PreyData;
                    // Both range ends are inclusive; fish without prey data never become
                    // candidates.
                    if (preyData != null && skillLevel >= preyData.MinSkillLevel && skillLevel <= preyData.MaxSkillLevel)
                    {
                        // Example: skill range 2 to 6, weights 10 to 30, cat level 4 gives a
                        // weight of 20.
                        float item = MathHelpers.LinearInterpolate(preyData.MinSkillLevel, preyData.MaxSkillLevel, (float)preyData.MinWeight, (float)preyData.MaxWeight, skillLevel);
                        list2.Add(item);
                        // The two lists stay parallel, so weight i belongs to fish type i; the
                        // drawn index reads back into the type list.
                        list.Add(current.Key);
                    }
                }
                // If no fish type covers the level, both lists are empty, and the outcome depends
                // on how GetWeightedIndex handles an empty array.
                int weightedIndex = RandomUtil.GetWeightedIndex(list2.ToArray());
                return list[weightedIndex];
            }
        }


        /// <summary>
        /// Shared steps for drinking interactions: building the drinking stage and routing to a
        /// shoreline spot.
        /// </summary>
        public static class DrinkFromPondHelper
        {
            /// <summary>
            /// Length of the single commodity stage built in SetupStage.
            /// </summary>
            [Tunable, TunableComment("The time for drink water")]
            static float kDrinkTime = 5f;

            /// <summary>
            /// Replaces any existing stages with one commodity stage that updates the given
            /// commodity over kDrinkTime, then starts it. The callers run BeginCommodityUpdates
            /// before calling this.
            /// </summary>
            public static void SetupStage(Sim actor, InteractionInstance ii, CommodityKind commodity)
            {
                string label = Localization.LocalizeString(actor.IsFemale, "Gameplay/Abstracts/ScriptObject/DrinkFromPond:StageName", new object[0]);
                CommodityStage commodityStage = new CommodityStage(actor, commodity, label, ii.GetCommodityUpdate(commodity), kDrinkTime);
                ii.Stages = new List<Stage>(new Stage[] { commodityStage });
                ii.StartStages();
            }

            /// <summary>
            /// Returns false if no shoreline places are found near trySpot, if planned routing
            /// fails, or if the final turn to face the water fails. It returns true once the sim is
            /// facing the spot.
            /// </summary>
            public static bool RouteToDrinkLocation(Vector3 trySpot, Sim Actor, GameObjectHitType hitType, ulong hitObjectId)
            {
                Vector3[] positions;
                Quaternion[] orientations;
                // The positions and orientations filled in here are used only when building the
                // route toward the natural water body.
                if (!World.FindPlacesOnShoreline(Actor.Proxy, trySpot, 6u, false, out positions, out orientations))
                {
                    return false;
                }

                Route route = Actor.CreateRoute();
                route.SetOption(Route.RouteOption.EnableWaterPlanning, true);
                route.SetOption(Route.RouteOption.DoNotEmitDegenerateRoutesForRadialRangeGoals, true);
                route.SetOption(Route.RouteOption.DoLineOfSightCheckUserOverride, false);
                LotLocation lotLocation = LotLocation.Invalid;
                // The lot id and location come from trySpot. flag3 records whether that id is
                // zero, and the route builder receives it.
                ulong lotId = World.GetLotLocation(trySpot, ref lotLocation);
                bool flag2 = true;
                // The level is forced to 0 before the location is handed to the route builder.
                lotLocation.mLevel = 0;
                bool flag3 = lotId == 0UL;
                // When the spot has a nonzero lot id and the sim is already near the shoreline, no
                // route is planned and the sim only turns. Otherwise, goals toward the water body
                // are added to the route.
                if (!flag3 && World.IsSimNearShoreline(Actor.Proxy, trySpot))
                {
                    flag2 = false;
                }
                else
                {
                    Route.CreateRouteToNaturalWaterBody(flag3, route, trySpot, positions, lotId, lotLocation, null);
                }

                // The route is planned and walked only when goals were added in the branch above.
                if (flag2)
                {
                    route.Plan();
                    if (!Actor.DoRoute(route))
                    {
                        return false;
                    }
                }

                // The turn to face the water runs even when no walking happened. The two numeric
                // arguments are passed as given.
                if (!Actor.RouteTurnToFace(trySpot, 18014398509481984L, 35184372088832L))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Generic definition base whose tests match DrinkFromPond.Definition; derived classes
            /// supply the motive through MotiveGainedFromDrinking.
            /// </summary>
            public abstract class DrinkFromPondDefinition<TInteraction> : InteractionDefinition<global::Sims3.Gameplay.Actors.Sim, Terrain, TInteraction> where TInteraction : InteractionInstance, new()
            {
                public abstract CommodityKind MotiveGainedFromDrinking { get; }

                protected override bool Test(global::Sims3.Gameplay.Actors.Sim a, Terrain target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Always passes; all filtering is done by the hit type in the parameters
                    // overload.
                    return true;
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The same pond and lagoon rule as the cat fishing test: liquid ponds or
                    // mermaid lagoons only.
                    if ((parameters.Hit.mType == GameObjectHitType.Pond && PondManager.ArePondsLiquid()) ||
                        parameters.Hit.mType == GameObjectHitType.MermaidLagoon)
                    {
                        return base.Test(ref parameters, ref greyedOutTooltipCallback);
                    }
                    return InteractionTestResult.Gen_BadTerrainType;
                }
            }
        }


        /// <summary>
        /// Drinking interaction for dogs and cats, reached through DogCatSingleton.
        /// </summary>
        public  sealed class DrinkFromPond : TerrainInteraction, IPondInteraction
        {
            /// <summary>
            /// Abstract base shared by the dog/cat and horse definitions. MotiveGainedFromDrinking
            /// names the commodity that SetupStage refills.
            /// </summary>
            public abstract class Definition<TInteraction> : InteractionDefinition<global::Sims3.Gameplay.Actors.Sim, Terrain, TInteraction>
                where TInteraction : InteractionInstance, new()
            {
                public abstract CommodityKind MotiveGainedFromDrinking { get;}

                protected override bool Test(global::Sims3.Gameplay.Actors.Sim a, Terrain target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if ((parameters.Hit.mType == GameObjectHitType.Pond && PondManager.ArePondsLiquid()) ||
                        parameters.Hit.mType == GameObjectHitType.MermaidLagoon)
                    {
                        return base.Test(ref parameters, ref greyedOutTooltipCallback);
                    }
                    return InteractionTestResult.Gen_BadTerrainType;
                }
            }

            /// <summary>
            /// Dog and cat variant, tuned by default to refill Hunger.
            /// </summary>
            sealed class DogCatDefinition : Definition<DrinkFromPond>
            {
                [Tunable, TunableComment("Description:  This should match the commodity that gets updated in the tuning tool")]
                static CommodityKind kMotiveGainedFromDrinking = CommodityKind.Hunger;
                public override CommodityKind MotiveGainedFromDrinking => kMotiveGainedFromDrinking;
            }

            /// <summary>
            /// True only for ordinary pond hits, not mermaid lagoons.
            /// </summary>
            public bool TerrainIsWaterPond
            {
                get
                {
                    if (Hit.mType == GameObjectHitType.Pond)
                    {
                        return true;
                    }
                    return false;
                }
            }
            public static readonly InteractionDefinition DogCatSingleton = new DogCatDefinition();
            
            /// <summary>
            /// The icon shows the acting pet rather than the terrain.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                return Actor.GetThumbnailKey();
            }

            /// <summary>
            /// Routes to the shoreline, enters the DrinkFromPond state machine with the actor as x,
            /// starts commodity updates, sends the drink event and disables look-ats. It then runs
            /// the single drinking stage inside the loop and plays Exit. The DoLoop result is both
            /// the value passed to EndCommodityUpdates and the return value, so an interrupted
            /// drink reports false.
            /// </summary>
            protected override bool Run()
            {
                // A failed route returns before any state machine or commodity work starts, so
                // there is nothing to undo.
                if (!Terrain.DrinkFromPondHelper.RouteToDrinkLocation(Hit.mPoint, Actor, Hit.mType, Hit.mId))
                {
                    return false;
                }
                StandardEntry();
                EnterStateMachine("DrinkFromPond", "Enter", "x");
                BeginCommodityUpdates();
                EventTracker.SendEvent(EventTypeId.kDrinkFromPond, Actor);
                Actor.LookAtManager.DisableLookAts();
                // The motive is read through a cast to DogCatDefinition, the only definition this
                // class exposes.
                Terrain.DrinkFromPondHelper.SetupStage(Actor, this, (InteractionDefinition as DogCatDefinition).MotiveGainedFromDrinking);
                AnimateSim("Loop");
                // The loop runs until the drinking stage completes or an exit reason ends it.
                bool flag = DoLoop(ExitReason.Default);
                EndCommodityUpdates(flag);
                AnimateSim("Exit");
                // Look-ats are turned back on only after the Exit animation, mirroring the earlier
                // disable.
                Actor.LookAtManager.EnableLookAts();
                StandardExit();
                return flag;
            }
        }

        /// <summary>
        /// Horse drinking, run as a mounted interaction so that a rider is animated along with the
        /// horse.
        /// </summary>
        public sealed class HorseDrinkFromPond : MountedInteraction, IPondInteraction
        {
            /// <summary>
            /// Refills HorseThirst by default and uses its own localized interaction name.
            /// </summary>
            private sealed class HorseDefinition : DrinkFromPond.Definition<HorseDrinkFromPond>
            {
                [Tunable, TunableComment("Description:  This should match the commodity that gets updated in the tuning tool")]
                static CommodityKind kMotiveGainedFromDrinking = CommodityKind.HorseThirst;
                public override CommodityKind MotiveGainedFromDrinking => kMotiveGainedFromDrinking;
                
                protected override string GetInteractionName(global::Sims3.Gameplay.Actors.Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Abstracts/ScriptObject/DrinkFromPond:InteractionName", new object[0]);
                }
            }

            public static readonly InteractionDefinition HorseSingleton = new HorseDefinition();

            /// <summary>
            /// Holds the unicorn rainbow effect across animation events and Cleanup. It is passed
            /// by ref so the OccultUnicorn helpers can set or stop it.
            /// </summary>
            VisualEffect mUnicornVFX;

            public override ThumbnailKey GetIconKey()
            {
                return Actor.GetThumbnailKey();
            }

            /// <summary>
            /// Follows the same sequence as DrinkFromPond.Run with a rider added. After routing,
            /// StartMountedSync must succeed. Any sync target is then bound as actor y and animated
            /// through Enter, Loop and Exit along with the horse. StopMountedSync runs last, after
            /// StandardExit.
            /// </summary>
            protected override bool Run()
            {
                if (!Terrain.DrinkFromPondHelper.RouteToDrinkLocation(Hit.mPoint, Actor, Hit.mType, Hit.mId))
                {
                    return false;
                }
                if (!StartMountedSync())
                {
                    return false;
                }
                // May be null, for example with no rider, so every step for y below is guarded.
                Sim syncTarget = GetSyncTarget();
                StandardEntry();
                EnterStateMachine("DrinkFromPond", "Enter", "x");
                if (syncTarget != null)
                {
                    SetActor("y", syncTarget);
                    EnterState("y", "Enter");
                }
                BeginCommodityUpdates();
                // One handler is registered for two event ids. Persistent handlers stay registered
                // across state changes in the machine.
                mCurrentStateMachine.AddPersistentScriptEventHandler(201u, UnicornVFXEventDelegate);
                mCurrentStateMachine.AddPersistentScriptEventHandler(202u, UnicornVFXEventDelegate);
                EventTracker.SendEvent(EventTypeId.kDrinkFromPond, Actor);
                Actor.LookAtManager.DisableLookAts();
                // The motive is read through a cast to HorseDefinition, the definition behind
                // HorseSingleton.
                Terrain.DrinkFromPondHelper.SetupStage(Actor, this, (InteractionDefinition as HorseDefinition).MotiveGainedFromDrinking);
                AnimateSim("Loop");
                if (syncTarget != null)
                {
                    Animate("y", "Loop");
                }
                bool flag = DoLoop(ExitReason.Default);
                EndCommodityUpdates(flag);
                AnimateSim("Exit");
                if (syncTarget != null)
                {
                    Animate("y", "Exit");
                }
                Actor.LookAtManager.EnableLookAts();
                StandardExit();
                StopMountedSync();
                return flag;
            }

            /// <summary>
            /// Forwards state machine events to the OccultUnicorn helper together with the stored
            /// effect.
            /// </summary>
            void UnicornVFXEventDelegate(StateMachineClient sender, IEvent evt)
            {
                OccultUnicorn.HandleUnicornRainbowEvent(evt, ref mUnicornVFX, Actor);
            }

            /// <summary>
            /// Stops any rainbow effect still held before base cleanup, so it does not outlive the
            /// interaction.
            /// </summary>
            public override void Cleanup()
            {
                OccultUnicorn.StopUnicornRainbowVfx(ref mUnicornVFX);
                base.Cleanup();
            }

            public bool TerrainIsWaterPond
            {
                get
                {
                    if (Hit.mType == GameObjectHitType.Pond)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Carpet play entry point: it checks the spot, then hands the work to PlayOnCarpetInternal
        /// as a continuation.
        /// </summary>
        sealed class PlayOnCarpet : TerrainInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            new sealed class Definition : InteractionDefinition<global::Sims3.Gameplay.Actors.Sim, Terrain, PlayOnCarpet>
            {
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Lot hits are rejected before any other work.
                    if (parameters.Hit.mType == GameObjectHitType.Lot)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }

                    // The parameters are cloned for the internal interaction on Terrain.Singleton,
                    // so that its test (build-mode and pool checks) runs on the same hit. Any
                    // failure and tooltip are returned unchanged.
                    InteractionInstanceParameters parameters2 = parameters.CloneForNewInteraction(PlayOnCarpetInternal.Singleton, Terrain.Singleton);
                    InteractionTestResult result2 = PlayOnCarpetInternal.Singleton.Test(ref parameters2, ref greyedOutTooltipCallback);
                    if (result2 != InteractionTestResult.Pass)
                    {
                        return result2;
                    }

                    // Past the internal test, only a Medium terrain surface passes; every other
                    // surface fails.
                    TerrainTypes surfaceType = World.GetTerrainSurfaceType(parameters.Hit.mPoint);
                    if (surfaceType == TerrainTypes.Medium)
                    {
                        return InteractionTestResult.Pass;
                    }
                    return InteractionTestResult.Def_TestFailed;
                }

                protected override bool Test(global::Sims3.Gameplay.Actors.Sim actor, Terrain target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    throw new Exception("The method or operation is not implemented.  "
                        +"Overriding the InteractionInstanceParameters version of Test means that this should never be called.");
                }

                /// <summary>
                /// Borrows the internal interaction's name so both show the same text.
                /// </summary>
                protected override string GetInteractionName(global::Sims3.Gameplay.Actors.Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    return PlayOnCarpetInternal.Singleton.GetInteractionName(actor, Terrain.Singleton,
                        new InteractionObjectPair(PlayOnCarpetInternal.Singleton, Terrain.Singleton));
                }
            }

            public override ThumbnailKey GetIconKey()
            {
                return Actor.GetThumbnailKey();
            }

            /// <summary>
            /// Creates the internal instance with this one's priority, autonomy and cancel setting.
            /// Hit is copied so it routes to the same point, and the instance is pushed as a
            /// continuation. The result is whether the push succeeded.
            /// </summary>
            protected override bool Run()
            {
                PlayOnCarpetInternal instance = PlayOnCarpetInternal.Singleton.CreateInstance(Terrain.Singleton, Actor,
                    GetPriority(), Autonomous, CancellableByPlayer) as PlayOnCarpetInternal;
                instance.Hit = Hit;
                return Actor.InteractionQueue.TryPushAsContinuation(this, instance);
            }
        }

        public sealed class PlayOnCarpetInternal : TerrainInteraction
        {
            [Tunable,TunableComment("Min loop time for playing on carpet")]
            public static float kLoopTimeMin = 15;
            [Tunable, TunableComment("Max loop time for playing on carpet")]
            public static float kLoopTimeMax = 30;

            [Tunable, TunableComment("Min loop time for playing on carpet if cat has whacked out buff")]
            public static float kLoopTimeWhackedOutMin = 5;
            [Tunable, TunableComment("Max loop time for playing on carpet if cat has whacked out buff")]
            public static float kLoopTimeWhackedOutMax = 10;

			[Tunable, TunableComment("Chance (0 - 100) of catching claw on carpet and geting \"Me-Ouch!\" buff.")]
			public static float kCatchClawOnCarpetChance = 30;

            /// <summary>
            /// Rolls the outcome once, at configuration time. With kCatchClawOnCarpetChance percent
            /// the cat catches its claws and no stage is created. Otherwise a timed stage is
            /// created with a random length: 5 to 10 if the cat is WhackedOut, or 15 to 30 by
            /// default.
            /// </summary>
            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
				if (RandomUtil.RandomChance(Terrain.PlayOnCarpetInternal.kCatchClawOnCarpetChance)) {
					mCatchClaws = true;
				}
                else {
                    float totalTime = 0;
                    // Example: a WhackedOut cat gets a time such as 7.3, drawn from the 5 to 10
                    // range.
                    if (Actor.BuffManager.HasElement(BuffNames.WhackedOut)) {
                        totalTime = RandomUtil.GetFloat(kLoopTimeWhackedOutMin, kLoopTimeWhackedOutMax);
                    }
                    else {
                        totalTime = RandomUtil.GetFloat(kLoopTimeMin, kLoopTimeMax);
                    }

                    // The stage completes once the rolled play time is up.
                    TimedStage timedStage = new TimedStage(GetInteractionName(), totalTime);
                    Stages = new List<Stage>(new Stage[] { timedStage });
                    ActiveStage = timedStage;
                }						
            }
			
            public override ThumbnailKey GetIconKey()
            {
                return Actor.GetThumbnailKey();
            }

            /// <summary>
            /// Set only in ConfigureInteraction, and Run branches on it. The play branch relies on
            /// the stage created there.
            /// </summary>
            bool mCatchClaws = false;

            /// <summary>
            /// Does nothing if routing to the hit point fails. In the claw branch complete stays
            /// false, so commodity updates end as incomplete, no kPlayOnCarpet event is sent, and
            /// Run returns false even though the buff was applied.
            /// </summary>
            protected override bool Run()
            {
                if (Actor.RouteToPoint(Hit.mPoint))
                {
                    BeginCommodityUpdates();
					if (!mCatchClaws) {
                        // Stages are started only on the play branch, because only that branch
                        // created a stage.
                        StartStages();
                    }
                    AcquireStateMachine("rug");
                    SetActorAndEnter("x", Actor, "Enter");
                    bool complete = false;
                    if (!mCatchClaws)
                    {
                        // The no-yield call lets DoLoop begin while the Play animation runs.
                        AnimateSimNoYield("Play");
                        complete = DoLoop(ExitReason.Default);
                    } else {
						AnimateSim("CatchClaw");
                        Actor.BuffManager.AddElement(BuffNames.MeOuch, Origin.FromCarpet);
					}
                    AnimateSim("Exit");
                    EndCommodityUpdates(complete);
                    if (complete)
                    {
                        EventTracker.SendEvent(EventTypeId.kPlayOnCarpet, Actor, Target);
                    }
                    return complete;
                }
                return false;
            }

            /// <summary>
            /// Hides the inherited Singleton so PlayOnCarpetInternal.Singleton resolves to this
            /// definition.
            /// </summary>
            public new static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<global::Sims3.Gameplay.Actors.Sim, Terrain,
                PlayOnCarpetInternal>
            {
                protected override bool Test(global::Sims3.Gameplay.Actors.Sim actor, Terrain target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Extra checks run only after the base test passes; any other base result is
                    // returned unchanged.
                    InteractionTestResult basePass = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (basePass == InteractionTestResult.Pass)
                    {
                        GameObjectHit hit = parameters.Hit;
                        switch (hit.mType)
                        {
                            // Hits made in build-mode delete or portal-removal modes always fail.
                            case GameObjectHitType.BuildBuyDeleteMode:
                            case GameObjectHitType.BuildBuyPortalRemovalMode:
                                return InteractionTestResult.Def_TestFailed;
                            default:
                                // Points inside a pool fail; any other hit type passes.
                                if (World.IsInPool(hit.mPoint))
                                {
                                    return InteractionTestResult.Def_TestFailed;
                                }
                                return InteractionTestResult.Pass;
                        }
                    }
                    return basePass;
                }
            }
        }


        /// <summary>
        /// Dog peeing on a chosen spot: the dog routes there, then DogPeeStart is queued to run
        /// next.
        /// </summary>
        public sealed class DogPeeHere : TerrainInteraction
        {
            public sealed class Definition : InteractionDefinition<global::Sims3.Gameplay.Actors.Sim, Terrain, DogPeeHere>
            {
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult interactionTestResult = base.Test(ref parameters,
                        ref greyedOutTooltipCallback);

                    if (!InteractionDefinitionUtilities.IsPass(interactionTestResult))
                    {
                        return interactionTestResult;
                    }

                    // Only plain terrain, natural lake, grass, grass starter and sand hits are
                    // accepted.
                    if (parameters.Hit.mType != GameObjectHitType.Terrain &&
                        parameters.Hit.mType != GameObjectHitType.NaturalLake &&
                        parameters.Hit.mType != GameObjectHitType.Grass &&
                        parameters.Hit.mType != GameObjectHitType.GrassStarter &&
                        parameters.Hit.mType != GameObjectHitType.Sand)
                    {
                        return InteractionTestResult.GenericFail;
                    }

                    // Sloped points fail, with a localized tooltip explaining why.
                    if (GlobalFunctions.IsPointOnHill(parameters.Hit.mPoint))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(parameters.Actor.IsFemale,
                            "Gameplay/Core/Terrain/DogPee:NotOnSlope", parameters.Actor));
                        return InteractionTestResult.GenericFail;
                    }

                    // Last check: a route created for the actor must be able to reach the point.
                    // This route is used only for the query.
                    Route route = parameters.Actor.CreateRoute();
                    return InteractionDefinitionUtilities.FromBool(route.IsPointRoutable(parameters.Hit.mPoint));
                }

                protected override bool Test(global::Sims3.Gameplay.Actors.Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();


            public override ThumbnailKey GetIconKey()
            {
                return Actor.GetThumbnailKey();
            }

            /// <summary>
            /// Routing happens here, so DoNotRoute keeps DogPeeStart from routing again. AddNext
            /// places it next in the queue, and the result is whether it was added.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToPoint(Hit.mPoint))
                {
                    return false;
                }
                Sim.DogPeeStart normalInstance = Sim.DogPeeStart.Singleton.CreateInstance(Actor, Actor, GetPriority(), Autonomous, CancellableByPlayer) as Sim.DogPeeStart;
                normalInstance.DoNotRoute = true;
                return Actor.InteractionQueue.AddNext(normalInstance);
            }
        }


        public sealed partial class CatPeeHere : TerrainInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();


            public override ThumbnailKey GetIconKey()
            {
                return Actor.GetThumbnailKey();
            }

            /// <summary>
            /// Same flow as DogPeeHere.Run, but it queues CatPeeStart with routing turned off after
            /// this interaction has reached the point.
            /// </summary>
            protected override bool Run()
            {
                if (!Actor.RouteToPoint(Hit.mPoint))
                {
                    return false;
                }
                Sim.CatPeeStart normalInstance = Sim.CatPeeStart.Singleton.CreateInstance(Actor, Actor, GetPriority(), Autonomous, CancellableByPlayer) as Sim.CatPeeStart;
                normalInstance.DoNotRoute = true;
                return Actor.InteractionQueue.AddNext(normalInstance);

            }
        }
    }
}
