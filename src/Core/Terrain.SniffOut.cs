/*
 * Defines terrain interactions in which a pet searches the ground, plus a beach-sand shortcut and
 * cat pond fishing. In the dog search family, ConfigureInteraction first copies distances and a
 * random deadline from the definition, then collects candidate lots around Destination. Run then
 * loops SniffLoop, routing to random spots on those lots, until the deadline passes. After that,
 * RunPostLoopingBehavior performs the payoff, which subclasses replace: dig and keep an item, dig
 * and bring it to a sim, or tag dig spots on the map. The hole object made during digging is
 * shared state that Cleanup removes unless it has been made visible.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.PetObjects;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;

namespace Sims3.Gameplay.Core;

public partial class Terrain : GameObject, ICanHaveInvalidObjectId
{
    /// <summary>
    /// Lets an autonomous sim start sand play where it stands by building a PlayInSand aimed at the
    /// terrain and handing it off as a continuation.
    /// </summary>
    public class AutonomousPlayInSand : ImmediateInteraction<Sim, Sim>
    {
        [DoesntRequireTuning]
        private class Definition : SoloSimInteractionDefinition<AutonomousPlayInSand>
        {
            /// <summary>
            /// Passes only when the sim's current lot is a community lot of the beach subtype;
            /// every other lot, residential ones included, fails.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a.LotCurrent.IsCommunityLot && a.LotCurrent.CommercialLotSubType == CommercialLotSubType.kBeachNoFilter)
                {
                    return true;
                }

                return false;
            }
        }

        public static ISoloInteractionDefinition Singleton = new Definition();

        /// <summary>
        /// The new PlayInSand gets a planar-constraint hit at the actor's own position, so it plays
        /// where the sim already is. Its priority and autonomy are copied from this interaction so
        /// the handoff keeps the same standing in the queue.
        /// </summary>
        protected override bool Run()
        {
            PlayInSand playInSand = PlayInSand.Singleton.CreateInstance(Terrain.Singleton, Actor, GetPriority(), Autonomous, CancellableByPlayer) as PlayInSand;
            playInSand.Hit = new GameObjectHit(GameObjectHitType.GeometryPlanarConstraint);
            playInSand.Hit.mPoint = Actor.Position;
            return Actor.InteractionQueue.PushAsContinuation(playInSand, false);
        }
    }

    public class SniffOut : TerrainInteraction
    {
        /// <summary>
        /// Carries the wander settings that SetupInteractionVars copies into each instance; the
        /// generic T lets each subclass have its own definition type.
        /// </summary>
        public class Definition<T> : InteractionDefinition<Sim, Terrain, T> where T : SniffOut, new()
        {
            public float MinDistanceToWander;

            public float MaxDistanceToWander;

            public float MinTimeToWander;

            public float MaxTimeToWander;

            /// <summary>
            /// Vector3.Invalid means no override, so the instance keeps the Destination it already
            /// had.
            /// </summary>
            public Vector3 StartingPoint = Vector3.Invalid;

            public Definition(float minDistanceToWander, float maxDistanceToWander, float minTimeToWander, float maxTimeToWander)
            {
                MinDistanceToWander = minDistanceToWander;
                MaxDistanceToWander = maxDistanceToWander;
                MinTimeToWander = minTimeToWander;
                MaxTimeToWander = maxTimeToWander;
            }

            public Definition(float minDistanceToWander, float maxDistanceToWander, Vector3 startingPoint, float minTimeToWander, float maxTimeToWander)
            {
                MinDistanceToWander = minDistanceToWander;
                MaxDistanceToWander = maxDistanceToWander;
                MinTimeToWander = minTimeToWander;
                MaxTimeToWander = maxTimeToWander;
                StartingPoint = startingPoint;
            }

            /// <summary>
            /// Falls back to the class tunables: 10 to 100 distance and 30 to 120 sim minutes,
            /// unless tuning changes them.
            /// </summary>
            public Definition()
            {
                MinDistanceToWander = kMinimumDistanceToWander;
                MaxDistanceToWander = kMaximumDistanceToWander;
                MinTimeToWander = kMinimumTimeToWander;
                MaxTimeToWander = kMaximumTimeToWander;
            }

            public Definition(Vector3 startingPoint)
            {
                MinDistanceToWander = kMinimumDistanceToWander;
                MaxDistanceToWander = kMaximumDistanceToWander;
                MinTimeToWander = kMinimumTimeToWander;
                MaxTimeToWander = kMaximumTimeToWander;
                StartingPoint = startingPoint;
            }

            /// <summary>
            /// Always passes; the real checks live in the parameter-based Test below.
            /// </summary>
            protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // A failure from the base test is passed through unchanged so its specific reason
                // survives.
                InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                if (interactionTestResult != InteractionTestResult.Pass)
                {
                    return interactionTestResult;
                }

                // When the hit carries a nonzero type, the clicked point itself must pass the
                // shared go-here tests, be routable and lie on one of kValidTerrainTypes.
                // Otherwise only the fatigue check applies.
                if (parameters.Hit.mType != 0)
                {
                    if (!GoHere.SharedGoHereTests(ref parameters))
                    {
                        return InteractionTestResult.GenericFail;
                    }

                    Route route = parameters.Actor.CreateRoute();
                    if (!route.IsPointRoutable(parameters.Hit.mPoint))
                    {
                        return InteractionTestResult.GenericFail;
                    }

                    TerrainTypes terrainSurfaceType = World.GetTerrainSurfaceType(parameters.Hit.mPoint);
                    // The first matching terrain type decides the result; a point on, say, Mud
                    // matches none and yields Gen_BadTerrainType even though CheckCanDig would
                    // accept mud.
                    foreach (TerrainTypes terrainTypes in kValidTerrainTypes)
                    {
                        if (terrainSurfaceType == terrainTypes)
                        {
                            // A fatigue failure fills greyedOutTooltipCallback, so the menu shows
                            // the option greyed out rather than hidden.
                            if (!PetManager.PetSkillFatigueTest(parameters.Actor as Sim, ref greyedOutTooltipCallback))
                            {
                                return InteractionTestResult.GenericFail;
                            }

                            return InteractionTestResult.Pass;
                        }
                    }

                    return InteractionTestResult.Gen_BadTerrainType;
                }

                if (!PetManager.PetSkillFatigueTest(parameters.Actor as Sim, ref greyedOutTooltipCallback))
                {
                    return InteractionTestResult.GenericFail;
                }

                return InteractionTestResult.Pass;
            }
        }

        public class SniffOutDefinition : Definition<SniffOut>
        {
            public SniffOutDefinition()
            {
            }
        }

        [Tunable]
        [TunableComment("Minimum distance for dog to wander while searching")]
        private static float kMinimumDistanceToWander = 10f;

        [Tunable]
        [TunableComment("Maximum distance for dog to wander while searching")]
        private static float kMaximumDistanceToWander = 100f;

        [Tunable]
        [TunableComment("Minimum time for dog to wander while searching in sim minutes")]
        private static float kMinimumTimeToWander = 30f;

        [Tunable]
        [TunableComment("Maximum time for dog to wander while searching in sim minutes")]
        private static float kMaximumTimeToWander = 120f;

        [Tunable]
        [TunableComment("Time it should take the dog to dig up an item")]
        private static float kTimeToDig = 5f;

        [Tunable]
        [TunableComment("The time of the hole to fade out")]
        private static float kFadeDuration = 5f;

        /// <summary>
        /// Used only by the click test above; hole placement uses the separate list in CheckCanDig,
        /// which also allows Mud, Gravel and Leaves.
        /// </summary>
        [Tunable]
        [TunableComment("Valid terrrain types for sniffing out.")]
        private static TerrainTypes[] kValidTerrainTypes = new TerrainTypes[7]
        {
            TerrainTypes.Grass,
            TerrainTypes.Dirt,
            TerrainTypes.Sand,
            TerrainTypes.Brick,
            TerrainTypes.Clay,
            TerrainTypes.MediumGrass,
            TerrainTypes.TallGrass
        };

        public static readonly InteractionDefinition SniffOutSingleton = new SniffOutDefinition();

        /// <summary>
        /// Stays Invalid until SetupInteractionVars runs; Run refuses to start while it is Invalid.
        /// </summary>
        protected DateAndTime TimeToWanderTill = DateAndTime.Invalid;

        protected float MinDistanceToWander;

        protected float MaxDistanceToWander;

        /// <summary>
        /// Null when the actor lacks the dog hunting skill; Run then returns false before any
        /// animation.
        /// </summary>
        protected DogHuntingSkill mSkill;

        /// <summary>
        /// Created by PlaceHoleAndRouteToIt and cleared by Cleanup only while still hidden.
        /// </summary>
        protected DogDigHole mHole;

        /// <summary>
        /// When true, an empty nearby search widens to every lot in the world; LocateCollectable
        /// turns this off.
        /// </summary>
        protected bool mAllowOutOfRangeLots = true;

        /// <summary>
        /// Filled once per instance by SetupLotCandidates and read by both routing methods.
        /// </summary>
        private List<Lot> mCandidateLots = new List<Lot>();

        public override ThumbnailKey GetIconKey()
        {
            ThumbnailKey iconKey = Actor.GetThumbnailKey();
            iconKey.mSize = ThumbnailSize.Large;
            return iconKey;
        }

        /// <summary>
        /// Order matters: SetupInteractionVars must set Destination and MaxDistanceToWander before
        /// SetupLotCandidates uses them as the search centre and radius.
        /// </summary>
        public override void ConfigureInteraction()
        {
            base.ConfigureInteraction();
            SetupInteractionVars();
            SetupLotCandidates();
        }

        /// <summary>
        /// DoLoop keeps calling SniffLoop until an exit reason is set; SniffLoop adds Finished once
        /// the deadline passes.
        /// </summary>
        protected override bool Run()
        {
            if (mSkill == null || TimeToWanderTill == DateAndTime.Invalid)
            {
                return false;
            }

            BeginCommodityUpdates();
            EnterStateMachine("DogHunt", "Enter", "x");
            bool flag = DoLoop(ExitReason.Default, SniffLoop, mCurrentStateMachine);
            if (flag)
            {
                // Finished is removed before the payoff so the timed dig loop that follows is not
                // cut short by the reason that ended the sniffing.
                Actor.RemoveExitReason(ExitReason.Finished);
                RunPostLoopingBehavior();
            }

            // Commodity updates stop with success only when the loop finished normally.
            EndCommodityUpdates(flag);
            return flag;
        }

        /// <summary>
        /// Takes lots within MaxDistanceToWander of Destination's x/z position. If none qualify, it
        /// may fall back to all lots. For example, a dog far from any community lot or its home
        /// still gets a list, unless out-of-range lots are disabled.
        /// </summary>
        private void SetupLotCandidates()
        {
            List<Lot> list = LotManager.LotsWithinRadialRange(new Vector2(Destination.x, Destination.z), MaxDistanceToWander);
            foreach (Lot lot in list)
            {
                if (IsCandidateLot(lot))
                {
                    mCandidateLots.Add(lot);
                }
            }

            if (mCandidateLots.Count == 0 && mAllowOutOfRangeLots)
            {
                foreach (Lot lot2 in LotManager.Lots)
                {
                    if (IsCandidateLot(lot2))
                    {
                        mCandidateLots.Add(lot2);
                    }
                }
            }
        }

        /// <summary>
        /// With no candidate lots this returns true without moving. The loop then just plays the
        /// sniff states in place until the deadline.
        /// </summary>
        protected bool RouteToRandomLocation()
        {
            if (mCandidateLots.Count == 0)
            {
                return true;
            }

            Lot randomObjectFromList = RandomUtil.GetRandomObjectFromList(mCandidateLots);
            RadialRangeDestination radialRangeDestination = new RadialRangeDestination();
            // Picks a random spot on a random candidate lot, and any point within 3 units of it
            // counts as arrival.
            radialRangeDestination.mCenterPoint = randomObjectFromList.GetRandomPosition(false, true);
            radialRangeDestination.mfMaxRadius = 3f;
            radialRangeDestination.ScoreFunctionWeights[6] = 1f;
            Route route = Actor.CreateRoute();
            route.SetValidRooms(randomObjectFromList.LotId, new int[1]);
            route.AddDestination(radialRangeDestination);
            route.Plan();
            // A false result makes SniffLoop skip the sniff animations for that pass.
            return Actor.DoRoute(route);
        }

        /// <summary>
        /// A lot qualifies if it is a community lot, the actor's household home, or a lot where the
        /// actor has been greeted.
        /// </summary>
        private bool IsCandidateLot(Lot lot)
        {
            return lot.IsCommunityLot || lot == Actor.Household.LotHome || Actor.IsGreetedOnLot(lot);
        }

        /// <summary>
        /// The hole is created out of the world and only added once a diggable spot is found. It
        /// starts with geometry state "none", so it stays unseen until DigUpSpot reveals it. Any
        /// failure after creation destroys the hole, so no stray object is left behind.
        /// </summary>
        protected bool PlaceHoleAndRouteToIt()
        {
            Lot randomObjectFromList = RandomUtil.GetRandomObjectFromList(mCandidateLots);
            Vector3 position = randomObjectFromList.GetRandomPosition(false, true);
            Vector3 forward = Vector3.Invalid;
            if (position != Vector3.Invalid)
            {
                World.FindGoodLocationParams parameters = new World.FindGoodLocationParams(position);
                parameters.PlacementCheckFunc = CheckCanDig;
                mHole = GlobalFunctions.CreateObjectOutOfWorld("dogDigHole", ProductVersion.EP5) as DogDigHole;
                // CheckCanDig is the placement filter, so the returned position and facing are on
                // diggable terrain near the random lot point.
                if (GlobalFunctions.FindGoodLocation(mHole, parameters, out position, out forward))
                {
                    mHole.SetPosition(position);
                    mHole.SetForward(forward);
                    mHole.SetGeometryState("none");
                    mHole.AddToWorld();
                    // Success requires the actor to reach the hole's slot; placement alone is not
                    // enough.
                    if (mHole.RouteToSlot(Actor))
                    {
                        return true;
                    }
                }

                mHole.Destroy();
                return false;
            }

            return false;
        }

        /// <summary>
        /// Placement callback for FindGoodLocation: accepts ten surface types and rejects every
        /// other, such as Concrete or water.
        /// </summary>
        private bool CheckCanDig(float posX, float posY, float posZ, float absAngle)
        {
            switch (World.GetTerrainSurfaceType(new Vector3(posX, posY, posZ)))
            {
                case TerrainTypes.Grass:
                case TerrainTypes.MediumGrass:
                case TerrainTypes.TallGrass:
                case TerrainTypes.Dirt:
                case TerrainTypes.Clay:
                case TerrainTypes.Sand:
                case TerrainTypes.Brick:
                case TerrainTypes.Mud:
                case TerrainTypes.Gravel:
                case TerrainTypes.Leaves:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads the definition as Definition&lt;SniffOut&gt;, so subclasses with other definition
        /// types override this method. The deadline is now plus a Gaussian-distributed span between
        /// the min and max minutes; with the defaults that is somewhere in 30 to 120 sim minutes.
        /// </summary>
        protected virtual void SetupInteractionVars()
        {
            Definition<SniffOut> definition = InteractionDefinition as Definition<SniffOut>;
            if (definition.StartingPoint != Vector3.Invalid)
            {
                Destination = definition.StartingPoint;
            }

            MinDistanceToWander = definition.MinDistanceToWander;
            MaxDistanceToWander = definition.MaxDistanceToWander;
            float span = RandomUtil.RandomFloatGaussianDistribution(definition.MinTimeToWander, definition.MaxTimeToWander);
            TimeToWanderTill = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Minutes, span);
            mSkill = Actor.SimDescription.SkillManager.GetSkill<DogHuntingSkill>(SkillNames.DogHunting);
        }

        /// <summary>
        /// Runs once per loop pass; each pass routes to a fresh random spot, then plays the hunt
        /// start and sniff states.
        /// </summary>
        protected virtual void SniffLoop(StateMachineClient smc, InteractionInstance.LoopData data)
        {
            if (SimClock.CurrentTime() <= TimeToWanderTill)
            {
                if (!RouteToRandomLocation())
                {
                    // The RouteFailed exit reason is cleared and this pass ends without animation;
                    // the next pass tries a new spot.
                    Actor.RemoveExitReason(ExitReason.RouteFailed);
                    return;
                }

                smc.RequestState("x", "HuntStart");
                smc.RequestState("x", "SniffGround");
            }
            else
            {
                // Setting Finished is what makes DoLoop return and lets Run move on to the payoff.
                Actor.AddExitReason(ExitReason.Finished);
            }
        }

        /// <summary>
        /// The dig animation and its kTimeToDig timed loop run whether or not a hole was placed;
        /// only the event and the hole reveal depend on that. The method returns true in every
        /// case, so callers always go on to grant the find.
        /// </summary>
        protected bool DigUpSpot()
        {
            bool flag = PlaceHoleAndRouteToIt();
            mCurrentStateMachine.RequestState("x", "HuntStart");
            mCurrentStateMachine.RequestState("x", "SniffGround");
            mCurrentStateMachine.RequestState("x", "Dig");
            DoTimedLoop(kTimeToDig);
            if (flag)
            {
                EventTracker.SendEvent(EventTypeId.kDogDigHole, Actor, Target);
                // Fades the hole in over kFadeDuration; once visible, Cleanup no longer destroys
                // it.
                mHole.SetHoleVisiable(kFadeDuration);
            }

            mCurrentStateMachine.RequestState("x", "ExitSomethingFound");
            return true;
        }

        /// <summary>
        /// The base payoff asks the skill for a huntable item and puts it in the dog's inventory.
        /// </summary>
        protected virtual void RunPostLoopingBehavior()
        {
            if (DigUpSpot())
            {
                mSkill.GetHuntableAndAddToInventory();
            }
        }

        /// <summary>
        /// Only a hole that never became visible is destroyed here; a revealed hole outlives the
        /// interaction.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (mHole != null && !mHole.IsHoleVisiable())
            {
                mHole.Destroy();
                mHole = null;
            }
        }
    }

    /// <summary>
    /// Variant that digs up an item and then has the dog present it to a chosen sim.
    /// </summary>
    public sealed class SniffOutCollectableAndReturn : SniffOut
    {
        public class SniffOutCollectableAndReturnDefinition : Definition<SniffOutCollectableAndReturn>
        {
            public Sim ReturnToSim;

            public bool RetrieveByType;

            public CollectedRgmType CollectableType;

            /// <summary>
            /// Without a type, the find is whatever the skill picks; RetrieveByType stays false.
            /// </summary>
            public SniffOutCollectableAndReturnDefinition(Sim returnToSim, Vector3 startingPoint)
                : base(startingPoint)
            {
                ReturnToSim = returnToSim;
            }

            /// <summary>
            /// Requests a find of a specific collectable type.
            /// </summary>
            public SniffOutCollectableAndReturnDefinition(Sim returnToSim, CollectedRgmType typeToSniffOut, Vector3 startingPoint)
                : base(startingPoint)
            {
                ReturnToSim = returnToSim;
                RetrieveByType = true;
                CollectableType = typeToSniffOut;
            }

            public SniffOutCollectableAndReturnDefinition()
            {
            }
        }

        private Sim mReturnToSim;

        private bool mRetrieveByType;

        private CollectedRgmType mCollectableType;

        /// <summary>
        /// Repeats the base setup against this definition type, then copies the return target and
        /// the type-filter settings.
        /// </summary>
        protected override void SetupInteractionVars()
        {
            SniffOutCollectableAndReturnDefinition sniffOutCollectableAndReturnDefinition = InteractionDefinition as SniffOutCollectableAndReturnDefinition;
            if (sniffOutCollectableAndReturnDefinition.StartingPoint != Vector3.Invalid)
            {
                Destination = sniffOutCollectableAndReturnDefinition.StartingPoint;
            }

            MinDistanceToWander = sniffOutCollectableAndReturnDefinition.MinDistanceToWander;
            MaxDistanceToWander = sniffOutCollectableAndReturnDefinition.MaxDistanceToWander;
            float span = RandomUtil.RandomFloatGaussianDistribution(sniffOutCollectableAndReturnDefinition.MinTimeToWander, sniffOutCollectableAndReturnDefinition.MaxTimeToWander);
            TimeToWanderTill = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Minutes, span);
            mSkill = Actor.SimDescription.SkillManager.GetSkill<DogHuntingSkill>(SkillNames.DogHunting);
            mReturnToSim = sniffOutCollectableAndReturnDefinition.ReturnToSim;
            mRetrieveByType = sniffOutCollectableAndReturnDefinition.RetrieveByType;
            mCollectableType = sniffOutCollectableAndReturnDefinition.CollectableType;
        }

        /// <summary>
        /// Fetches a huntable, by type when requested, adds it to inventory, and then pushes a
        /// present-object interaction at mReturnToSim carrying that item.
        /// </summary>
        protected override void RunPostLoopingBehavior()
        {
            if (DigUpSpot())
            {
                IGameObject huntable = null;
                if (mRetrieveByType)
                {
                    huntable = mSkill.GetHuntable(mCollectableType);
                    mSkill.AddHuntableToInventory(huntable);
                }
                else
                {
                    huntable = mSkill.GetHuntable();
                    mSkill.AddHuntableToInventory(huntable);
                }

                InteractionDefinition interactionToPush = new Sims3.Gameplay.Actors.Sim.PresentObjectToSim.Definition(huntable);
                // The present interaction targets mReturnToSim with the dog as actor and inherits
                // this interaction's priority and autonomy.
                Actor.InteractionQueue.PushAsContinuation(interactionToPush.CreateInstance(mReturnToSim, Actor, GetPriority(), Autonomous, CancellableByPlayer), true);
            }
        }
    }

    /// <summary>
    /// Variant that sniffs briefly, then marks existing dig spots on the map instead of digging.
    /// </summary>
    public sealed class LocateCollectable : SniffOut
    {
        public class LocateCollectableDefinition : Definition<LocateCollectable>
        {
            public CollectedRgmType CollectableType;

            public LocateCollectableDefinition(CollectedRgmType typeToLocate)
                : base(Vector3.Invalid)
            {
                CollectableType = typeToLocate;
            }

            public LocateCollectableDefinition()
            {
            }

            /// <summary>
            /// Expands into one menu entry per huntable type the dog's skill allows; a dog without
            /// the skill gets no entries.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
            {
                DogHuntingSkill skill = actor.SkillManager.GetSkill<DogHuntingSkill>(SkillNames.DogHunting);
                if (skill != null)
                {
                    List<CollectedRgmType> validHuntableTypes = skill.GetValidHuntableTypes();
                    foreach (CollectedRgmType item in validHuntableTypes)
                    {
                        results.Add(new InteractionObjectPair(new LocateCollectableDefinition(item), iop.Target));
                    }
                }
            }

            /// <summary>
            /// Gem and Metal have their own labels; every other type falls through to the rock
            /// label.
            /// </summary>
            protected override string GetInteractionName(Sim actor, Terrain target, InteractionObjectPair iop)
            {
                return CollectableType switch
                {
                    CollectedRgmType.Gem => Localization.LocalizeString("Gameplay/Core/Terrain:LocateHuntableTypeGem"),
                    CollectedRgmType.Metal => Localization.LocalizeString("Gameplay/Core/Terrain:LocateHuntableTypeMetal"),
                    _ => Localization.LocalizeString("Gameplay/Core/Terrain:LoacateHuntableTypeRock"),
                };
            }

            /// <summary>
            /// Groups the per-type entries under a single submenu.
            /// </summary>
            public override string[] GetPath(bool isFemale)
            {
                return new string[1] { Localization.LocalizeString("Gameplay/Core/Terrain:LocateCollectable") };
            }
        }

        [Tunable]
        [TunableComment("Minimum distance for dog to wander while locating")]
        private static float kMinimumDistanceToWanderForLocate = 5f;

        [Tunable]
        [TunableComment("Maximum distance for dog to wander while locating")]
        private static float kMaximumDistanceToWanderForLocate = 20f;

        [Tunable]
        [TunableComment("Minimum time for dog to wander while locating in sim minutes")]
        private static float kMinimumTimeToWanderForLocate = 5f;

        [Tunable]
        [TunableComment("Maximum time for dog to wander while locating in sim minutes")]
        private static float kMaximumTimeToWanderForLocate = 10f;

        /// <summary>
        /// Created with the parameterless constructor, so its CollectableType is the enum default;
        /// AddInteractions supplies the typed entries.
        /// </summary>
        public static InteractionDefinition Singleton = new LocateCollectableDefinition();

        private CollectedRgmType mCollectableType;

        public override ThumbnailKey GetIconKey()
        {
            ResourceKey key = ResourceKey.CreatePNGKey("w_hunting_dog_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
            return new ThumbnailKey(key, ThumbnailSize.Medium);
        }

        /// <summary>
        /// Uses the locate tunables instead of the definition's values: 5 to 20 distance and a
        /// deadline Gaussian-drawn from 5 to 10 minutes. Out-of-range lots are disabled so the
        /// search stays local.
        /// </summary>
        protected override void SetupInteractionVars()
        {
            LocateCollectableDefinition locateCollectableDefinition = InteractionDefinition as LocateCollectableDefinition;
            if (locateCollectableDefinition.StartingPoint != Vector3.Invalid)
            {
                Destination = locateCollectableDefinition.StartingPoint;
            }

            MinDistanceToWander = kMinimumDistanceToWanderForLocate;
            MaxDistanceToWander = kMaximumDistanceToWanderForLocate;
            float span = RandomUtil.RandomFloatGaussianDistribution(kMinimumTimeToWanderForLocate, kMaximumTimeToWanderForLocate);
            TimeToWanderTill = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Minutes, span);
            mSkill = Actor.SimDescription.SkillManager.GetSkill<DogHuntingSkill>(SkillNames.DogHunting);
            mCollectableType = locateCollectableDefinition.CollectableType;
            mAllowOutOfRangeLots = false;
        }

        /// <summary>
        /// Clears old dog huntable tags first so each run shows only its own marks. The spots are
        /// taken from a world-wide query, not from the candidate lots.
        /// </summary>
        protected override void RunPostLoopingBehavior()
        {
            Actor.MapTagManager.RemoveMapTagsOfType(MapTagType.DogHuntable);
            DogDigSpot[] objects = Queries.GetObjects<DogDigSpot>();
            if (objects.Length > 0)
            {
                // A random count, at least 1, of dig spots is tagged and set to the chosen type,
                // in query order. With 4 spots and a draw of 2, only the first two returned are
                // marked.
                int num = RandomUtil.GetInt(1, objects.Length);
                for (int i = 0; i < num; i++)
                {
                    DogHuntingMapTag tag = new DogHuntingMapTag(mCollectableType, objects[i], Actor);
                    Actor.MapTagManager.AddTag(tag);
                    objects[i].SetCollectableType(mCollectableType);
                }

                DogHuntingSkill skill = Actor.SkillManager.GetSkill<DogHuntingSkill>(SkillNames.DogHunting);
                // Starts the skill's map-tag alarm and switches the camera to map view only for
                // the active sim when it is not already in map view.
                skill.StartMapTagAlarm();
                if (!CameraController.IsMapViewModeEnabled() && Actor.IsActiveSim)
                {
                    Camera.ToggleMapView();
                }
            }
            else
            {
                // When no dig spot exists, the player gets a negative notification and no tags are
                // added.
                Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Core/Terrain:NoCollectableFound", Actor), StyledNotification.NotificationStyle.kGameMessageNegative);
            }
        }
    }

    public sealed partial class CatFishHere : TerrainInteraction, IPondInteraction
    {
        private const string kLocalizationPrefix = "Gameplay/Abstracts/ScriptObject/CatFishHere:";

        public override ThumbnailKey GetIconKey()
        {
            return Actor.GetThumbnailKey();
        }

        /// <summary>
        /// Ensures the cat has the hunting skill, adding it if missing, then routes to a drinking
        /// spot at the pond hit. A failure in either step returns false before any animation. After
        /// that the run always returns true; success or failure shows only in the exit animation
        /// and the commodity flag.
        /// </summary>
        protected override bool Run()
        {
            CatHuntingSkill catHuntingSkill = Actor.SkillManager.GetSkill<CatHuntingSkill>(SkillNames.CatHunting);
            if (catHuntingSkill == null)
            {
                catHuntingSkill = Actor.SkillManager.AddElement(SkillNames.CatHunting) as CatHuntingSkill;
                if (catHuntingSkill == null)
                {
                    return false;
                }
            }

            if (!DrinkFromPondHelper.RouteToDrinkLocation(Hit.mPoint, Actor, Hit.mType, Hit.mId))
            {
                return false;
            }

            StandardEntry();
            EnterStateMachine("CatHuntInPond", "Enter", "x");
            AddOneShotScriptEventHandler(101u, SnapOnExit);
            BeginCommodityUpdates();
            AnimateSim("PrePounceLoop");
            // The pre-pounce wait is a random length between the two tuned bounds; a cancel here
            // exits through ExitPrePounce with no catch roll.
            bool flag = DoTimedLoop(RandomUtil.GetFloat(kMinMaxPrePounceTime[0], kMinMaxPrePounceTime[1]));
            if (flag)
            {
                EventTracker.SendEvent(EventTypeId.kGoFishingCat, Actor);
                AnimateSim("FishLoop");
                // The catch chance scales linearly with skill level from the first tuned chance at
                // level 0 to the second at the maximum level. With 20% and 80% and a max of 10,
                // level 5 gives 50%.
                flag = RandomUtil.InterpolatedChance(0f, catHuntingSkill.MaxSkillLevel, kMinMaxSuccesChance[0], kMinMaxSuccesChance[1], catHuntingSkill.SkillLevel);
                if (flag)
                {
                    FishType caughtFishType = GetCaughtFishType();
                    Fish fish = Fish.CreateFishOfRandomWeight(caughtFishType, Actor.SimDescription);
                    catHuntingSkill.RegisterCaughtPrey(fish);
                    if (fish.CatHuntingComponent != null)
                    {
                        fish.CatHuntingComponent.SetCatcher(Actor);
                    }

                    fish.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.Full);
                    // Binds the fish to the "fish" actor slot so the exit animations show it.
                    SetActor("fish", fish);
                    // A cat at or below the hunger threshold eats the fish at once, destroying it
                    // and gaining hunger. Otherwise it keeps a bitten fish in inventory.
                    if (Actor.Motives.GetValue(CommodityKind.Hunger) <= kEatFishHungerThreshold)
                    {
                        string text = Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/CatFishHere:EatFishTns", Actor, fish.GetLocalizedName(), fish.Weight);
                        Actor.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessagePositive);
                        AnimateSim("ExitEat");
                        fish.Destroy();
                        Actor.Motives.ChangeValue(CommodityKind.Hunger, kHungerGainFromEating);
                    }
                    else
                    {
                        string text2 = Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/CatFishHere:PutFishInInventoryTns", Actor, fish.GetLocalizedName(), fish.Weight);
                        Actor.ShowTNSIfSelectable(text2, StyledNotification.NotificationStyle.kGameMessagePositive);
                        AnimateSim("ExitInventory");
                        fish.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.Bitten);
                        // When the inventory cannot take the fish, it is destroyed rather than
                        // left in the world.
                        if (!Actor.Inventory.TryToAdd(fish))
                        {
                            fish.Destroy();
                        }
                    }
                }
                else
                {
                    AnimateSim("ExitFailure");
                }
            }
            else
            {
                AnimateSim("ExitPrePounce");
            }

            EndCommodityUpdates(flag);
            StandardExit();
            return true;
        }
    }
}
