/*
 * Models a trash object whose TrashUnits count picks its Small, Medium or Large model, and which
 * can be turned into a carried bag or a potty bag. An age alarm moves it from Fresh to Old to
 * Ancient; each step swaps the stink or flies effect and the disgust reaction broadcaster, and
 * rats can be added on top. Sims pick piles up, merge nearby ones and carry them to a container
 * through PutHeldTrashInCan. That routine chooses a waste chute, recycle bin or trash can, routes
 * there, and hands off to PlaceTrashInCan. PutTrashDown is the fallback when disposal fails. Pets
 * and raccoons use a shared timed interaction base. OnCreation and ImportContent both refresh the
 * model before starting the age effects.
 */
using System.Collections.Generic;
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.PetSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using StateMachine = Sims3.SimIFace.StateMachine;
using Sims3.Gameplay.Skills;
using Vector3 = Sims3.SimIFace.Vector3;


namespace Sims3.Gameplay.Objects.Miscellaneous
{
    /// <summary>
    /// One class covers floor piles, carried trash bags and potty bags; the flags mIsBag and
    /// mIsPottyBag tell them apart. It also serves as a carryable, a throw-away item, a
    /// treasure-spawn item and a suction target through the interfaces listed here.
    /// </summary>
    public class TrashPile : GameObject, ICustomCarryable, IHasRouteRadius, IThrowAwayable, IControlHowSimsAcquireMe, ITreasureSpawnableObject, IPlaySpecialAcquisitionBehavior, ISuctionable, IAllowCatchFlies
    {
        #region Nested Classes

        /// <summary>
        /// Small, Medium and Large come from TrashUnits in TrashPileSize, and Bag overrides them
        /// when mIsBag is set. The numeric values 0, 1 and 2 index the three-entry distance arrays
        /// in PetBaseInteraction.GetRoutingDistance, so their order must match those arrays.
        /// </summary>
        public enum PileSize
        {
            Small,	
            Medium,
            Large,
            Bag
        }

        /// <summary>
        /// The age of the trash pile determines whether or not it stinks and attracts flies
        /// </summary>
        public enum PileAge : byte
        {
            /// <summary>
            /// Stored as a byte by ExportContent and checked with Enum.IsDefined on import, so
            /// reordering or renumbering these values changes how saved piles load.
            /// </summary>
            Fresh,
            Old,
            Ancient
        }

        /// <summary>
        /// Lets PetBaseInteraction.Run read the loop duration and animation node from whatever
        /// generic Definition created it, without knowing that definition's type argument.
        /// </summary>
        [SimIFace.Persistable]
        public interface IPetBaseInteractionDefinition
        {
            float MinutesToRunInteraction
            {
                get;
            }

            string JazzNode
            {
                get;
            }
        }

        /// <summary>
        /// Picks up the pile, merges up to kMaxPilesPickUp nearby matching piles into it, and
        /// disposes of the combined units. CustomCarryable put-down also routes through this
        /// interaction.
        /// </summary>
        public class DisposeTrash : Interaction<Sim, TrashPile>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// This prefix is joined to names with ":" by the nested LocalizeString below. It is
            /// separate from the outer class's sLocalizationKey, which already ends in a colon.
            /// </summary>
            const string sLocalizationKey = "Gameplay/Objects/Miscellaneous/TrashPile/DisposeTrash";
            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            private sealed class Definition : InteractionDefinition<IActor, TrashPile, DisposeTrash>, IProvidesTraitShortcutName
            {
                /// <summary>
                /// The interaction is offered only when all of these hold. A residential lot must
                /// have a trash can. The pile is either held by this actor, or is neither parented
                /// nor in use. The pile has a current lot. Rats are only handled by brave Sims. The
                /// actor, when it is a Sim, can service the pile.
                /// </summary>
                protected override bool Test(IActor a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A pile in inventory is judged by the actor's lot rather than its own.
                    Lot lot = target.InInventory ? a.LotCurrent : target.LotCurrent;
                    if (lot.LotType == global::Sims3.SimIFace.LotType.Residential && !Trashcan.IsTrashCanOnLot(lot))
                    {
                        return false;
                    }

                    // A pile already in this actor's hands passes even though it has a parent, so
                    // a carried pile can still be disposed.
                    if (target.Parent != a)
                    {

                        if ((target.Parent != null) || (target.InUse))
                        {
                            return false;
                        }
                    }
                    if (target.LotCurrent == null)
                    {
                        return false;
                    }
                    if (target.mRats != null && !((Sim)a).IsBrave)
                    {
                        return false;
                    }

                    Sim simA = a as Sim;
                    if (simA != null && !target.IsServiceableBySim(simA))
                    {
                        return false;
                    }

                    return true;
                }

                public string GetTraitShortcutName(global::Sims3.Gameplay.Actors.Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(sLocalizationKey + ":TraitInteractionName");
                }

                /// <summary>
                /// The menu label changes to the recycle wording when the pile is recyclable and
                /// its lot has at least one RecycleBin.
                /// </summary>
                protected override string GetInteractionName(IActor actor, TrashPile target, InteractionObjectPair iop)
                {
                    if (CanBeRecycled(target))
                    {
                        return LocalizeString("RecycleInteractionName");
                    }
                    return base.GetInteractionName (actor, target, iop);
                }
            }

            /// <summary>
            /// The pile is picked up unless it is already held. Rats on it are cleared, then
            /// same-type piles nearby are absorbed one at a time until the count limit is reached
            /// or no candidate is found. All absorbed units go to disposal together.
            /// </summary>
            protected override bool Run()
            {
                // If it was dropped...
                if (Target.OverrideHidden && Hidden)
                {
                    Hidden = false;
                }
                // EventCallbackSwitchToBag is tied to script event 101 of the pickup, so the pile
                // turns into a bag during the animation. If the pickup fails, the interaction ends
                // before any merging.
                if ((Target.Parent != Actor) && (!CarrySystem.PickUp(Actor, Target, new SacsEventHandler(Target.EventCallbackSwitchToBag), 101u)))
                {
                    return false;
                }

                // Removing the rats here also ends their scare broadcasts, since those stay alive
                // only while the rats exist.
                Target.RemoveRats();

                BeginCommodityUpdates();
                // Now we have to do a little magic to find all the
                // piles next to us and play the pickup anim again
                int trashCount = 1;
                // The ignore list starts with the carried pile so the closest-object search never
                // returns it. Every pile that is looked at but not merged is added, so later
                // passes skip it.
                List<TrashPile> ignorePileList = new List<TrashPile>();
                ignorePileList.Add(Target);
                TrashPile trashPile = null;
                // Worked case with kMaxPilesPickUp at 3: the carried pile counts as 1. After
                // merging two nearby piles of 5 and 10 units into a 5-unit target, trashCount is 3
                // and the loop stops with Target.TrashUnits at 20.
                do
                {
                    trashPile = GlobalFunctions.GetClosestObject<TrashPile>(Actor, true, false, ignorePileList);

                    if (trashPile != null && trashPile.OverrideHidden && Hidden)
                    {
                        Hidden = false;
                    }

                    // Some trash pile should not combine together
                    if ((trashPile != null) && (trashPile.mIsRecyclePile == Target.mIsRecyclePile))
                    {
                        if (trashPile.mRats != null && !Actor.IsBrave)
                        {
                            ignorePileList.Add(trashPile);
                        } 
                        else
                        {
                            // The actor walks to within 1 unit of the other pile before trying to
                            // absorb it.
                            Route r = Actor.CreateRoute();
                            r.PlanToPointRadialRange(trashPile.Position, 1f, 1f);
                            if (Actor.DoRoute(r))
                            {
                                // The in-use and parent checks repeat after routing, because
                                // another actor may have taken the pile while this one was walking
                                // to it.
                                if ((!trashPile.InUse) && (trashPile.Parent == null))
                                {
                                    trashPile.RemoveRats();
                                    // Replays the pickup animation for the extra pile, then
                                    // returns the carry graph to its holding state.
                                    Actor.CarryStateMachine.RequestState("x", "PickUpAnother");
                                    Actor.CarryStateMachine.RequestState("x", "Carry");
                                    // Units are added to the carried pile before the other pile is
                                    // destroyed, so the combined total is what PutHeldTrashInCan
                                    // records in the container.
                                    Target.TrashUnits += trashPile.TrashUnits;
                                    trashPile.Destroy();
                                    trashCount++;
                                }
                                else
                                {
                                    ignorePileList.Add(trashPile);
                                }
                            }
                            else
                            {
                                ignorePileList.Add(trashPile);
                            }

                        }
                    }
                    else
                    {
                        ignorePileList.Add(trashPile);
                    }
                }
                while ((trashCount < kMaxPilesPickUp) && (trashPile != null));

                // forceOutdoor is false here, so the indoor-capable search through
                // Trashcan.FindBestTrashCan is used. The disposal result is not checked, and Run
                // reports true either way.
                TrashPile.PutHeldTrashInCan(this, false, Target.TrashUnits);

                EndCommodityUpdates(true);

                return true;
            }
        }

        /// <summary>
        /// Pushed onto Sims by the rats broadcaster created in AddRats. It plays the coward
        /// reaction animation and has no other effect on the pile.
        /// </summary>
        private sealed class FreakOut : Interaction<Sim, TrashPile>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, TrashPile, FreakOut>
            {
                protected override bool Test(Sim a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                BeginCommodityUpdates();

                Actor.PlaySoloAnimation("a_reactRats_coward_x", true);

                EndCommodityUpdates(true);

                return true;
            }
        }

        /// <summary>
        /// Offered only while rats are present. A brave reaction animation plays, then the rats and
        /// their broadcasters are cleared.
        /// </summary>
        private sealed class Shoo : Interaction<Sim, TrashPile>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, TrashPile, Shoo>
            {
                protected override bool Test(Sim a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (target.mRats != null);
                }
            }

            protected override bool Run()
            {
                // First route to the pile
                if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, Target.CarryRouteToObjectRadius))
                {
                    return false;
                }

                // Start the interaction
                this.StandardEntry();

                BeginCommodityUpdates();

                Actor.PlaySoloAnimation("a_reactToRats_brave_x", true);

                Target.RemoveRats();

                EndCommodityUpdates(true);

                this.StandardExit();
                return true;
            }
        }

        /// <summary>
        /// Pets digging through this trash pile
        /// </summary>
        public abstract class PetBaseInteraction : Interaction<Sim, TrashPile>
        {
            /// <summary>
            /// Each pet subclass passes its own tunable duration and animation node name through
            /// the two-argument constructor. The parameterless constructor leaves them at 0 and
            /// null.
            /// </summary>
            public class Definition<TInteraction> : InteractionDefinition<Sim, TrashPile, TInteraction>, IPetBaseInteractionDefinition where TInteraction : PetBaseInteraction, new()
            {
                public float mMinutesToRunInteraction;
                public string mJazzNode;

                public Definition()
                { }

                public Definition(float minutesToRunInteraction, string jazzNode)
                {
                    mMinutesToRunInteraction = minutesToRunInteraction;
                    mJazzNode = jazzNode;
                }

                protected override bool Test(Sim a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Pets with the BestBehaviorPet trait never choose these interactions on their
                    // own, but a player can still direct them to.
                    if(isAutonomous && a.TraitManager.HasElement(TraitNames.BestBehaviorPet))
                    {
                        return false;
                    }

                    // PetInteractionTest rules out bags and recycle piles, which also keeps the
                    // Bag index out of GetRoutingDistance.
                    return target.PetInteractionTest();
                }

                public float MinutesToRunInteraction
                {
                    get 
                    {
                        return mMinutesToRunInteraction;
                    }
                }

                public string JazzNode
                {
                    get
                    {
                        return mJazzNode;
                    }
                }
            }

            /// <summary>
            /// Each array holds routing radii for Small, Medium and Large piles in that order,
            /// indexed by the PileSize value.
            /// </summary>
            protected abstract float[] SmallDistances
            {
                get;
            }
            protected abstract float[] MediumDistances
            {
                get;
            }
            protected abstract float[] LargeDistances
            {
                get;
            }

            /// <summary>
            /// The pet routes to a size-dependent radius, faces the pile and enters the
            /// PetTrashPiles state machine with the definition's loop node. Then PreLoopRun runs,
            /// the timed loop runs for MinutesToRunInteraction, and the machine plays Exit.
            /// PostInteractionRun runs after StandardExit whether or not the loop result was true.
            /// </summary>
            protected override bool Run()
            {
                TrashPile.IPetBaseInteractionDefinition definition = InteractionDefinition as TrashPile.IPetBaseInteractionDefinition;

                float routingDistance = GetRoutingDistance();

                if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, routingDistance))
                {
                    return false;
                }

                if (!Actor.RouteTurnToFace(Target.Position))
                {
                    return false;
                }

                // Start the interaction
                this.StandardEntry();

                this.BeginCommodityUpdates();

                EnterStateMachine("PetTrashPiles", "Enter", "x", "trashPile");
                AnimateSim(definition.JazzNode);

                PreLoopRun();

                // The loop result is passed to EndCommodityUpdates and becomes the interaction's
                // return value.
                bool result = DoTimedLoop(definition.MinutesToRunInteraction, ExitReason.Default);

                AnimateSim("Exit");

                EndCommodityUpdates(result);

                this.StandardExit();

                PostInteractionRun();

                return result;
            }

            virtual protected void PostInteractionRun()
            {}

            virtual protected void PreLoopRun()
            {

            }

            /// <summary>
            /// Adult full-size dogs use LargeDistances and child-or-younger dogs use
            /// SmallDistances; every other actor uses MediumDistances. Example with PetDigThrough
            /// tuning: a puppy at a Large pile reads SmallDistances at index 2, giving 0.2.
            /// </summary>
            private float GetRoutingDistance()
            {
                var sd = Actor.SimDescription;
                var distances = MediumDistances;

                if (sd.AdultOrAbove && sd.IsFullSizeDog)
                {
                    distances = LargeDistances;
                }
                else if (sd.ChildOrBelow && sd.IsADogSpecies)
                {
                    distances = SmallDistances;
                }

                // PileSize.Bag would be index 3, past the end of the three-entry arrays.
                // Definition.Test excludes bags, so that index is not reached through the normal
                // test.
                return distances[(int)Target.TrashPileSize];
            }
        }
        /// <summary>
        /// Pet digging interaction. It differs from the other pet interactions only in its loop
        /// node, tuning and the event sent before the loop.
        /// </summary>
        public sealed class PetDigThrough : PetBaseInteraction
        {
            private sealed class PetDigDefinition : Definition<PetDigThrough>
            {
                public PetDigDefinition() : base(kMinutesToRunInteraction, "DigLoop")
                {}

                protected override string GetInteractionName(Sim actor, TrashPile target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "PetDigThrough", new object[0]);
                }
            }

            [Tunable, TunableComment("The amount of time this interaction should last, in sim minutes.  0.0+")]
            private static float kMinutesToRunInteraction = 10;

            /// <summary>
            /// With these values the pet stops farther from small piles than from large ones: 0.6
            /// for Small and 0.2 for Large.
            /// </summary>
            [Tunable, TunableComment("Adult Large Dog - The routing distance for small, medium, and large trash piles, respectively.")]
            private static float[] kLargeRouteDistanceToTrashPile = new float[] { 0.6f, 0.4f, 0.2f };

            [Tunable, TunableComment("Adult Small Dog & Cats - The routing distance for small, medium, and large trash piles, respectively.")]
            private static float[] kMediumRouteDistanceToTrashPile = new float[] { 0.6f, 0.4f, 0.2f };

            [Tunable, TunableComment("Puppies - The routing distance for small, medium, and large trash piles, respectively.")]
            private static float[] kSmallRouteDistanceToTrashPile = new float[] { 0.6f, 0.4f, 0.2f };

            public static readonly InteractionDefinition Singleton = new PetDigDefinition();

            protected override float[] SmallDistances
            {
                get
                {
                    return kSmallRouteDistanceToTrashPile;
                }
            }

            protected override float[] MediumDistances
            {
                get
                {
                    return kMediumRouteDistanceToTrashPile;
                }
            }

            protected override float[] LargeDistances
            {
                get
                {
                    return kLargeRouteDistanceToTrashPile;
                }
            }

            /// <summary>
            /// Sends the dig event once, after the animation starts and before the timed loop.
            /// </summary>
            protected override void PreLoopRun()
            {
                EventTracker.SendEvent(EventTypeId.kDigThroughGarbage, Actor, Target);
            }
        }

        /// <summary>
        /// Pet play interaction. It has the same structure as PetDigThrough, with its own loop
        /// node, tuning and event.
        /// </summary>
        private sealed class PetPlayIn : PetBaseInteraction
        {
            private sealed class PlayInDefinition : Definition<PetPlayIn>
            {
                public PlayInDefinition() : base(kMinutesToRunInteraction, "PlayLoop")
                {}

                protected override string GetInteractionName(Sim actor, TrashPile target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "PetPlayIn", new object[0]);
                }
            }

            [Tunable, TunableComment("The amount of time this interaction should last, in sim minutes.  0.0+")]
            private static float kMinutesToRunInteraction = 10;

            [Tunable, TunableComment("Adult Large Dog - The routing distance for small, medium, and large trash piles, respectively.")]
            private static float[] kLargeRouteDistanceToTrashPile = new float[] { 0.6f, 0.4f, 0.2f };

            [Tunable, TunableComment("Adult Small Dog & Cats - The routing distance for small, medium, and large trash piles, respectively.")]
            private static float[] kMediumRouteDistanceToTrashPile = new float[] { 0.6f, 0.4f, 0.2f };

            [Tunable, TunableComment("Puppies - The routing distance for small, medium, and large trash piles, respectively.")]
            private static float[] kSmallRouteDistanceToTrashPile = new float[] { 0.6f, 0.4f, 0.2f };

            public static readonly InteractionDefinition Singleton = new PlayInDefinition();

            protected override float[] SmallDistances
            {
                get
                {
                    return kSmallRouteDistanceToTrashPile;
                }
            }

            protected override float[] MediumDistances
            {
                get
                {
                    return kMediumRouteDistanceToTrashPile;
                }
            }

            protected override float[] LargeDistances
            {
                get
                {
                    return kLargeRouteDistanceToTrashPile;
                }
            }

            protected override void PreLoopRun()
            {
                EventTracker.SendEvent(EventTypeId.kPlayInTrashPile, Actor, Target);
            }
        }

        /// <summary>
        /// Pet eating interaction. It can make the pet nauseous and shrinks the pile by one size
        /// step afterward.
        /// </summary>
        private sealed class PetEat : PetBaseInteraction
        {
            private sealed class EatDefinition : Definition<PetEat>
            {
                public EatDefinition() : base(kMinutesToRunInteraction, "EatLoop")
                {}

                protected override string GetInteractionName(Sim actor, TrashPile target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "PetEat", new object[0]);
                }
            }

            /// <summary>
            /// Multiplied by PetManager.GetSkittishPetNausousMultiplier for the actor before the
            /// chance roll in PostInteractionRun.
            /// </summary>
            [Tunable, TunableComment("The chance the pet will get the nauseous buff after eating the trash. 0.0 - 1.0")]
            private static float kChanceToGetNauseousBuff = 65f;

            [Tunable, TunableComment("The amount of time this interaction should last, in sim minutes.  0.0+")]
            private static float kMinutesToRunInteraction = 10;

            [Tunable, TunableComment("Adult Large Dog - The routing distance for small, medium, and large trash piles, respectively.")]
            private static float[] kLargeRouteDistanceToTrashPile = new float[] { 0.6f, 0.4f, 0.2f };

            [Tunable, TunableComment("Adult Small Dog & Cats - The routing distance for small, medium, and large trash piles, respectively.")]
            private static float[] kMediumRouteDistanceToTrashPile = new float[] { 0.6f, 0.4f, 0.2f };

            [Tunable, TunableComment("Puppies - The routing distance for small, medium, and large trash piles, respectively.")]
            private static float[] kSmallRouteDistanceToTrashPile = new float[] { 0.6f, 0.4f, 0.2f };

            public static readonly InteractionDefinition Singleton = new EatDefinition();

            protected override float[] SmallDistances
            {
                get
                {
                    return kSmallRouteDistanceToTrashPile;
                }
            }

            protected override float[] MediumDistances
            {
                get
                {
                    return kMediumRouteDistanceToTrashPile;
                }
            }

            protected override float[] LargeDistances
            {
                get
                {
                    return kLargeRouteDistanceToTrashPile;
                }
            }

            /// <summary>
            /// Runs after the loop has finished. It first rolls for the nauseous buff, then takes
            /// one size step off the pile.
            /// </summary>
            protected override void PostInteractionRun()
            {
                base.PostInteractionRun();

                if (RandomUtil.RandomChance(kChanceToGetNauseousBuff * PetManager.GetSkittishPetNausousMultiplier(Actor)))
                {
                    Actor.BuffManager.AddElement(BuffNames.NauseousPet, Origin.FromEatingTrash);
                }

                // Large drops to kTrashUnitsMedium, which is 10 and shows the Medium model. Medium
                // drops to 1 unit, which is Small. Small fades out. Bags cannot reach this switch
                // because the test excludes them.
                switch(Target.TrashPileSize)
                {
                case PileSize.Large:
                    Target.TrashUnits = kTrashUnitsMedium;
                    Target.UpdateVisualState();
                    break;
                case PileSize.Medium:
                    Target.TrashUnits = 1;
                    Target.UpdateVisualState();
                    break;
                case PileSize.Small:
                    Target.FadeOut(false, true);
                    break;
                }
            }

            /// <summary>
            /// Sends the eat event before the loop, so it fires even if the loop is later cut
            /// short.
            /// </summary>
            protected override void PreLoopRun()
            {
                EventTracker.SendEvent(EventTypeId.kEatTrashPile, Actor, Target);
            }
        }

        /// <summary>
        /// Rummage through this trash pile
        /// </summary>
        public class RaccoonRummage : PetBaseInteraction
        {
            /// <summary>
            /// Raccoon rummage definition. It uses the RummageLoop node and the raccoon's own
            /// duration tuning.
            /// </summary>
            private sealed class RummageDefinition : Definition<RaccoonRummage>
            {
                public RummageDefinition() : base(kMinutesToRunInteraction, "RummageLoop")
                {}

                protected override string GetInteractionName(Sim actor, TrashPile target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "RaccoonRummage", new object[0]);
                }
            }

            [Tunable, TunableComment("The amount of time the Raccoon will rummage in sim minutes.  0.0+")]
            private static float kMinutesToRunInteraction = 10f;

            /// <summary>
            /// One array backs all three size properties, so the actor's age and species do not
            /// change the radius. Here the radius grows with pile size: 0.2 for Small, 0.6 for
            /// Large.
            /// </summary>
            [Tunable, TunableComment("The distance to get from a small, medium, and large trash pile, respectively")]
            private static float[] kRouteDistanceToTrashPile = new float[] { 0.2f, 0.4f, 0.6f };

            public static readonly InteractionDefinition Singleton = new RummageDefinition();

            protected override float[] SmallDistances
            {
                get
                {
                    return kRouteDistanceToTrashPile;
                }
            }

            protected override float[] MediumDistances
            {
                get
                {
                    return kRouteDistanceToTrashPile;
                }
            }

            protected override float[] LargeDistances
            {
                get
                {
                    return kRouteDistanceToTrashPile;
                }
            }
        }

        /// <summary>
        /// Disposal that always uses outdoor containers, unless the actor is on a houseboat lot. A
        /// successful disposal counts as the TakingOutTrash absolving action for punishment.
        /// </summary>
        public class DisposeOutside : Interaction<Sim, TrashPile>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, TrashPile, DisposeOutside>
            {
                protected override string GetInteractionName(Sim a, TrashPile target, InteractionObjectPair interaction)
                {
                    // Reuses the DisposeTrash string table entry for its menu name.
                    return Localization.LocalizeString("Gameplay/Objects/Miscellaneous/TrashPile/DisposeTrash:InteractionName");
                }

                /// <summary>
                /// Only checks that the actor can service the pile. Unlike DisposeTrash, it ignores
                /// rats, trash cans on the lot and whether the pile is in use.
                /// </summary>
                protected override bool Test(Sim a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.IsServiceableBySim(a))
                    {
                        return false;
                    }
                    return true;
                }
            }

            protected override bool Run()
            {
                // If it was dropped...
                if ((Target.Parent != Actor) && (!CarrySystem.PickUp(Actor, Target)))
                {
                    Actor.CarryStateMachine.SetActor("trashpile", null);
                    return false;
                }

                BeginCommodityUpdates();

                // forceOutdoor true limits the search to TrashcanOutside and RecycleBinOutdoor
                // plus waste chutes. It also stops retries on bin or can routing failures.
                bool succesfulDispose = TrashPile.PutHeldTrashInCan(this, true, Target.TrashUnits);

                EndCommodityUpdates(true);

                // The absolving action is applied only on real disposal, but Run reports true
                // either way.
                if (succesfulDispose)
                {
                    Punishment.ApplyAbsolvingActionToSim(Actor, Punishment.AbsolvingActionType.TakingOutTrash);
                }

                return true;
            }
        }

        /// <summary>
        /// An immediate debug-style interaction that only strips the Disgusted buff from the actor.
        /// It is not registered in OnStartup or AddDebugInteractions.
        /// </summary>
        private sealed class RemoveDisgustedBuff : ImmediateInteraction<Sim, TrashPile>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, TrashPile, RemoveDisgustedBuff>
            {
                protected override string GetInteractionName(Sim a, TrashPile target, InteractionObjectPair interaction)
                {
                    return "Remove Disgusted Buff";
                }

                protected override bool Test(Sim a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }


            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Actor.BuffManager.RemoveElement(BuffNames.Disgusted);
                return true;
            }
        }
        #endregion

        #region Routing
        /// <summary>
        /// Schedules the Fresh-to-Old alarm. For a pile already Old or Ancient, as after import, it
        /// runs that stage's callback right away to rebuild effects and broadcasters. For Old,
        /// AlarmCallbackFreshToOld replaces the new alarm with a full kMinutesToAncient countdown.
        /// For Ancient, AlarmCallbackOldToAncient removes the alarm entirely.
        /// </summary>
        protected virtual void CreateAlarmAndStartAgeEffects()
        {
            // The alarm is AlwaysPersisted, so it survives saves together with the TrashPileAge
            // field.
            mAgeAlarm = AddAlarm(kMinutesToOld, TimeUnit.Minutes, new AlarmTimerCallback(AlarmCallbackFreshToOld), "TrashPileAdult", AlarmType.AlwaysPersisted);

            if(TrashPileAge == PileAge.Old)
            {
                AlarmCallbackFreshToOld();
            }
            else if (TrashPileAge == PileAge.Ancient)
            {
                AlarmCallbackOldToAncient();
            }
        }

        /// <summary>
        /// Used by the pet definitions for gendered names. The name is appended directly, since
        /// sLocalizationKey already ends in a colon.
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }

        private static readonly string sLocalizationKey = "Sims3/Gameplay/Objects/Miscellaneous/TrashPile:";

        #endregion

        #region Animation
        /// <summary>
        /// The size of this pile determines the size of graphical pile that it appears as.
        /// </summary>
        public PileSize TrashPileSize
        {
            // Bag wins over every other state. A potty bag reports Small whatever its units.
            // Otherwise, with the default tuning of 10 and 15: 5 units is Small, 10 to 14 is
            // Medium, and 15 or more is Large.
            get
            {
                if(mIsBag)
                {               
                    return PileSize.Bag;
                }
                else if(TrashUnits < kTrashUnitsMedium || mIsPottyBag)
                {
                    return PileSize.Small;
                } 
                else if(TrashUnits < kTrashUnitsLarge)
                {
                    return PileSize.Medium;
                }
                else
                {
                    return PileSize.Large;
                }
            }
        }

        /// <summary>
        /// Marks the object as a carried bag and refreshes its model. Called from the pickup event
        /// callback and from CreateTrashBag.
        /// </summary>
        public void SwitchToBag()
        {
            mIsBag = true;
            UpdateVisualState();
        }

        /// <summary>
        /// Potty bags keep their own geometry state in UpdateVisualState, and they are destroyed
        /// rather than restored on reset.
        /// </summary>
        public void SwitchToPottyBag()
        {
            mIsPottyBag = true;
            UpdateVisualState();
        }

        /// <summary>
        /// Set on piles spawned by CreateFairyTrapTrashPiles and checked when DisposeTrash starts.
        /// </summary>
        public bool OverrideHidden
        {
            get
            {
                return mOverrideHidden;
            }
            set
            {
                mOverrideHidden = value;
            }
        }

        public bool isSlotRoute
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Reports areFliesSpawned, which is true only after the Ancient stage started a flies
        /// effect and before the pile becomes a bag or is disposed.
        /// </summary>
        public bool EnableCatchFlies
        {
            get
            {
                return areFliesSpawned;
            }
        }

        /// <summary>
        /// Call after any change to TrashUnits, mIsBag or mIsPottyBag; every mutator in this class
        /// does so. Potty bag geometry takes priority over the size-based states.
        /// </summary>
        public virtual void UpdateVisualState()
        {
            

            if (mIsPottyBag)
            {
                SetGeometryState("trashBagPotty");
            }
            else 
            {
                switch(TrashPileSize)
                {
                case PileSize.Bag:
                    SetGeometryState("Bag");
                    break;
                case PileSize.Small:
                    SetGeometryState("Small");
                    break;
                case PileSize.Medium:
                    SetGeometryState("Medium");
                    break;
                case PileSize.Large:
                    SetGeometryState("Large");
                    break;
                }
            }

            // Drop shadows show only for floor piles. Both bag forms disable them.
            global::Sims3.SimIFace.Objects.EnableDropShadow(ObjectId, !mIsPottyBag && !mIsBag);
        }
        #endregion

        #region State Machine Event Callbacks
        /// <summary>
        /// Pickup event handler. It stops and releases the stink or flies effect and clears the
        /// flies flag before turning the pile into a bag. The disgust broadcaster and the age alarm
        /// keep running.
        /// </summary>
        public void EventCallbackSwitchToBag(StateMachineClient sender, IEvent evt)
        {
            if(StinkEffect != null)
            {
                StinkEffect.Stop();
                StinkEffect.Dispose();
                StinkEffect = null;
            }
            areFliesSpawned = false;
            SwitchToBag();
        }

        /// <summary>
        /// Put-down event handler. A potty bag is made invisible at once, because PutTrashDown
        /// spawns a separate pile in its place and fades the bag. Any other bag returns to its
        /// size-based pile model.
        /// </summary>
        public void EventCallbackSwitchToPile(StateMachineClient sender, IEvent evt)
        {
            if(mIsPottyBag)
            {
                SetOpacity(0f, 0f);
            }
            else
            {
                mIsBag = false;
                mIsPottyBag = false;
                UpdateVisualState();
            }            
        }

        /// <summary>
        /// Default handler for the container's dispose event. It takes the bag out of the world and
        /// off the actor's hand. PutHeldTrashInCan callers can replace it with nukeBagHandler.
        /// </summary>
        public void EventCallbackNukeBag(StateMachineClient sender, IEvent evt)
        {
            RemoveFromWorld();
            UnParent();
        }

        /// <summary>
        /// Registered for dispose animation events 110 and 111 to fade the bag as it goes into the
        /// container.
        /// </summary>
        public void EventCallbackFadeOutBag(StateMachineClient sender, IEvent evt)
        {
            SetOpacityTransition(1f, 0.1f, 0f);
        }

        /// <summary>
        /// Registered for event 777 when PlaceTrashInCan builds a replacement bag that starts
        /// invisible.
        /// </summary>
        public void EventCallbackFadeInBag(StateMachineClient sender, IEvent evt)
        {
            FadeIn();
        }
        #endregion

        #region Game Methods
        /// <summary>
        /// Sends the saw-trash-pile event on every call, without any condition.
        /// </summary>
        public void SendEventIfNeeded(Sim sim)
        {
            EventTracker.SendEvent(EventTypeId.kSawTrashPile, sim, this);
        }

        [Tunable]
        static Sims3.Gameplay.Abstracts.GameObject.EnvironmentMotive kEnvironmentTuning = new Sims3.Gameplay.Abstracts.GameObject.EnvironmentMotive();

        /// <summary>
        /// Environment hit for a fresh trash pile.
        /// </summary>
        [Tunable, TunableComment("Environment hit for a fresh trash pile.")]
        static float kEnvironmentFreshPile = -10;

		/// <summary>
		/// Environment hit for the middle-aged pile.
		/// </summary>
		[Tunable, TunableComment("Environment hit for the middle-aged trash pile.")]
		static float kEnvironmentOldPile = -20;

		/// <summary>
		/// Environment hit for the oldest pile.
		/// </summary>
		[Tunable, TunableComment("Environment hit for the oldest trash pile.")]
		static float kEnvironmentAncientPile = -30;

        /// <summary>
        /// Tuning shared by every pile. The per-Sim score itself comes from GetEnvironmentScore.
        /// </summary>
        public override global::Sims3.Gameplay.Abstracts.GameObject.EnvironmentMotive EnvironmentTuning
        {
            get {
                return kEnvironmentTuning;
            }
        }

        /// <summary>
        /// How many minutes that this pile will stay around before going "Old." (stinks)
        /// </summary>
		[Tunable, TunableComment("How many minutes until the trash pile becomes old.")]
		static float kMinutesToOld = 30.0f;

        /// <summary>
        /// How many minutes after it becomes Old that this trash pile will become Ancient. (flies)
        /// </summary>
        [Tunable, TunableComment("How many minutes until the trash pile becomes ancient.")]
        static float kMinutesToAncient = 90.0f;

        /// <summary>
        /// When a trash pile's trash units is >= to this, it will use the medium sized model.
        /// </summary>
        [Tunable, TunableComment("When a trash pile's trash units is >= to this, it will use the medium sized model.")]
        public static int kTrashUnitsMedium = 10;

        /// <summary>
        /// When a trash pile's trash units is >= to this, it will use the large sized model.
        /// </summary>
        [Tunable, TunableComment("When a trash pile's trash units is >= to this, it will use the large sized model.")]
        public static int kTrashUnitsLarge = 15;


        /// <summary>
        /// The max number of trash piles a Sim can pick up before needing to dispose of them.
        /// </summary>
        [Tunable, TunableComment("The max number of trash piles a Sim can pick up before needing to dispose of them.")]
        static int kMaxPilesPickUp = 3;
        #endregion

        #region Old and Withered (Attributes)
        /// <summary>
        /// Caps loop passes in PutHeldTrashInCan before a routing failure ends with the trash put
        /// down.
        /// </summary>
        [Tunable, TunableComment("The maximum number of times a Sim will try to throw something away.")]
        static int kMaxDisposeTries = 5;

        /// <summary>
        /// Used to broadcast the disgusted buff when the trash is old.
        /// </summary>
        [Tunable, TunableComment("Used to broadcast the disgusted buff when the trash is old.")]
        static ReactionBroadcasterParams kAdultDisgustedBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Used to broadcast the disgusted buff when the trash is ancient.
        /// </summary>
        [Tunable, TunableComment("Used to broadcast the disgusted buff when the trash is ancient.")]
        static ReactionBroadcasterParams kElderDisgustedBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Used to broadcast the scared of rats reaction.
        /// </summary>
        [Tunable, TunableComment("Used to broadcast the scared of rats reaction.")]
        static ReactionBroadcasterParams kRatsBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Used to broadcast the scared of rats for pets reaction.
        /// </summary>
        [Tunable, TunableComment("Used to broadcast the scared of rats for pets reaction.")]
        static ReactionBroadcasterParams kRatsPetBroadcastParams = new ReactionBroadcasterParams();
        #endregion

        #region Constants
        /// <summary>
        /// Used by the parameterless constructor and as the import default. At 5 units a pile is
        /// Small under the default tuning.
        /// </summary>
        private const int kTrashPileDefaultUnits = 5;
        #endregion

        #region Data
        /// <summary>
        /// Property keys for ExportContent and ImportContent. Each pair must keep the same key and
        /// type in both methods for saved piles to load.
        /// </summary>
        const uint kTrashPileUnits = 0xA9EEEC9;
        const uint kTrashPileAge = 0xA9EEECB;
        const uint kExportGuidIsOnSpawner = 0x8DAF9CB;
        #endregion

        #region Persisted Properties

        /// <summary>
        /// The amount of trash in this pile.
        /// </summary>
        public int TrashUnits;

        /// <summary>
        /// What is this pile's age - stinky, ancient, whatever.
        /// </summary>
        public PileAge TrashPileAge;

        public int SlotIndex;
        #endregion

        #region CtorsAndCreation
        public TrashPile()
            : this(kTrashPileDefaultUnits)
        { }

        /// <summary>
        /// Sets only the trash units. Age starts at its default, Fresh, and the alarm is created
        /// later in OnCreation or ImportContent.
        /// </summary>
        public TrashPile(int t)
        {
            TrashUnits = t;
        }

        /// <summary>
        /// Reads the recycle flag from the init parameters when they are present, and leaves it
        /// false otherwise. The model is refreshed before the age effects start, so stink effect
        /// names match the current size.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();

            TrashPileInitParameters initParams = Simulator.GetObjectInitParameters(this.ObjectId) as TrashPileInitParameters;
            if (initParams != null)
            {
                mIsRecyclePile = initParams.IsRecyclePile;
            }           

            UpdateVisualState();            

            // Set up an alarm to progress the state of this pile
            CreateAlarmAndStartAgeEffects();
        }

        /// <summary>
        /// Adds the item component that makes the pile a smelly, disgust-causing source. The
        /// Trashcan and Sim types are passed in its type list. Then it registers the Sim and pet
        /// interactions. A pile in inventory loses its spawner flag, so the hand tool can pick it
        /// up again.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<ItemComponent>(BuffNames.Disgusted, ReactionTypes.Smelly, new List<Type>(new Type[] { typeof(Trashcan), typeof(Sim) }));

            AddInteraction(DisposeTrash.Singleton);
            AddInteraction(Shoo.Singleton);
            AddInteraction(PetDigThrough.Singleton);
            AddInteraction(PetPlayIn.Singleton);
            AddInteraction(PetEat.Singleton);
            AddInteraction(RaccoonRummage.Singleton);
            AddInteraction(Sims3.Gameplay.InteractionsShared.CatchFlies.Singleton);

            if (InInventory)
            {
                mIsOnSpawner = false;
            }
        }

        /// <summary>
        /// Debug-only interactions for moving the pile and forcing size or age transitions.
        /// </summary>
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUGPlayWithCounter.Singleton);
            debugInteractions.Add(DEBUG_GoToObject.Singleton);
            debugInteractions.Add(DEBUG_MakeSmall.Singleton);
            debugInteractions.Add(DEBUG_MakeMedium.Singleton);
            debugInteractions.Add(DEBUG_MakeLarge.Singleton);
            debugInteractions.Add(DEBUG_MakeAdult.Singleton);
            debugInteractions.Add(DEBUG_MakeElder.Singleton);
        }

        #endregion

        #region Debugging interactions

        /// <summary>
        /// Debug move: a pile on the floor is carried to the nearest normal surface, and a pile
        /// with a parent is put on the floor and unparented. If no surface is found, the
        /// interaction fails to start.
        /// </summary>
        public class DEBUGPlayWithCounter : Interaction<Sim, TrashPile>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, TrashPile, DEBUGPlayWithCounter>
            {
                protected override string GetInteractionName(Sim a, TrashPile target, InteractionObjectPair interaction)
                {
                    return "Play With Counter";
                }

                protected override bool Test(Sim s, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Pick up the object to test
            /// </summary>
            protected override bool Run()
            {
                if (Target.Parent == null)
                {
                    ISurface surface = global::Sims3.Gameplay.GlobalFunctions.FindNearestSurfaceOfType(Target, SurfaceType.Normal, Target);
                    if (surface == null)
                    {
                        Actor.AddExitReason(ExitReason.FailedToStart);
                        return false;
                    }
                    if (!CarrySystem.PickUp(Actor, Target)) return false;
                    if (!CarrySystem.PutDownOnSurface(Actor, surface, SurfaceType.Normal)) return false;
                }
                else
                {
                    if (!CarrySystem.PickUp(Actor, Target)) return false;
                    CarrySystem.PutDownOnFloor(Actor);
                    Target.UnParent();
                }
                return true;
            }
        }


        /// <summary>
        /// Debug routing test: the actor walks to within 15 units of the pile.
        /// </summary>
        public class DEBUG_GoToObject : Interaction<Sim, TrashPile>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, TrashPile, DEBUG_GoToObject>
            {
                protected override bool Test(Sim a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, TrashPile target, InteractionObjectPair iop)
                {
                    return "GoToObject (debug interaction, non-localized)";
                }
            }            

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // First route to the pile
                if (!Actor.RouteToObjectRadius(Target, 15.0f))
                {
                    return false;
                }

                return true;
            }
        }

        private sealed class DEBUG_MakeSmall : ImmediateInteraction<Sim, TrashPile>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TrashPile, DEBUG_MakeSmall>
            {
                protected override string GetInteractionName(Sim a, TrashPile target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Make Small";
                }

                protected override bool Test(Sim a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (target.TrashPileSize != PileSize.Small);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// 1 unit is below kTrashUnitsMedium, so the Small model is shown.
            /// </summary>
            protected override bool Run()
            {
                Target.TrashUnits = 1;
                Target.UpdateVisualState();

                return true;
            }
        }


        private sealed class DEBUG_MakeMedium : ImmediateInteraction<Sim, TrashPile>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TrashPile, DEBUG_MakeMedium>
            {
                protected override string GetInteractionName(Sim a, TrashPile target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Make Medium";
                }

                protected override bool Test(Sim a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (target.TrashPileSize != PileSize.Medium);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Exactly the Medium threshold; 10 units with the default tuning.
                Target.TrashUnits = kTrashUnitsMedium;
                Target.UpdateVisualState();

                return true;
            }
        }

        private sealed class DEBUG_MakeLarge : ImmediateInteraction<Sim, TrashPile>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TrashPile, DEBUG_MakeLarge>
            {
                protected override string GetInteractionName(Sim a, TrashPile target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Make Large";
                }

                protected override bool Test(Sim a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (target.TrashPileSize != PileSize.Large);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Exactly the Large threshold; 15 units with the default tuning.
                Target.TrashUnits = kTrashUnitsLarge;
                Target.UpdateVisualState();

                return true;
            }
        }

        private sealed class DEBUG_MakeAdult : ImmediateInteraction<Sim, TrashPile>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TrashPile, DEBUG_MakeAdult>
            {
                protected override string GetInteractionName(Sim a, TrashPile target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Make Adult";
                }

                protected override bool Test(Sim a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (target.TrashPileAge == PileAge.Fresh);
                }
            }
            
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Moves the pending Fresh-to-Old alarm to fire now, so the normal callback runs. This
            /// is only offered while the pile is Fresh.
            /// </summary>
            protected override bool Run()
            {
                AlarmManager alarmManager = Target.LotCurrent.AlarmManager;

                alarmManager.SetNewAlarmTime(Target.mAgeAlarm, 0.0f, TimeUnit.Minutes);
                return true;
            }
        }

        private sealed class DEBUG_MakeElder : ImmediateInteraction<Sim, TrashPile>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, TrashPile, DEBUG_MakeElder>
            {
                protected override string GetInteractionName(Sim a, TrashPile target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Make Elder";
                }

                protected override bool Test(Sim a, TrashPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (target.TrashPileAge == PileAge.Old);
                }
            }
            
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Offered only while Old, when mAgeAlarm holds the Old-to-Ancient alarm, so firing it
            /// now makes the pile Ancient.
            /// </summary>
            protected override bool Run()
            {
                AlarmManager alarmManager = Target.LotCurrent.AlarmManager;

                alarmManager.SetNewAlarmTime(Target.mAgeAlarm, 0.0f, TimeUnit.Minutes);
                return true;
            }
        }

        #endregion
        #region Data Input / Output
        /// <summary>
        /// Writes units, age as a byte and the spawner flag after the base data.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool flag = base.ExportContent(resKeyTable, objIdTable, writer);
            writer.WriteInt32(TrashPile.kTrashPileUnits, TrashUnits);
            writer.WriteByte(TrashPile.kTrashPileAge, (byte)TrashPileAge);
            writer.WriteBool(kExportGuidIsOnSpawner, mIsOnSpawner);
            return flag;
        }

        /// <summary>
        /// Missing values fall back to 5 units, spawner off and age 255. An age of 255 or any
        /// undefined byte becomes Fresh. Example: a saved age byte of 2 gives Ancient, so
        /// CreateAlarmAndStartAgeEffects runs AlarmCallbackOldToAncient at once, restoring flies
        /// and leaving no age alarm pending.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool flag = base.ImportContent(resKeyTable, objIdTable, reader);
            reader.ReadInt32(TrashPile.kTrashPileUnits, out TrashUnits, TrashPile.kTrashPileDefaultUnits);
            reader.ReadBool(kExportGuidIsOnSpawner, out mIsOnSpawner, false);
            byte b;
            reader.ReadByte(TrashPile.kTrashPileAge, out b, 255);
            // PileAge is byte-backed, so Enum.IsDefined accepts the byte read here directly.
            if ((b == 255) || (!Enum.IsDefined(typeof(PileAge), b)))
            {
                TrashPileAge = PileAge.Fresh;
            }
            else
            {
                TrashPileAge = (PileAge)b;
            }

            UpdateVisualState();

            CreateAlarmAndStartAgeEffects();
            return flag;
        }
        #endregion

        #region Age States
        /// <summary>
        /// Raises the age to Old, starts the adult disgust broadcaster and a size-matched stink
        /// effect, then replaces the alarm with the Ancient countdown. Bags get no stink effect,
        /// and small piles get none in the future world.
        /// </summary>
        private void AlarmCallbackFreshToOld()
        {
            // We go from fresh to old. 
            // We now need to start stinking.
            TrashPileAge = PileAge.Old;
            
            mDisgustedEffectBroadcast = new ReactionBroadcaster(this, kAdultDisgustedBroadcastParams, BuffSmelly.OnEnterBroadcastCallback, BuffSmelly.OnExitBroadcastCallback);

            string stinkEffectName = null;
            if (TrashPileSize == PileSize.Small)
            {
                if ((!GameUtils.IsFutureWorld()))
                {
                    stinkEffectName = "trashStinkSmall";
                }
            } else if (TrashPileSize == PileSize.Medium) {
                stinkEffectName = "trashStinkMed";
            } else if (TrashPileSize == PileSize.Large) {
                stinkEffectName = "trashStinkLarge";
            }
            if (stinkEffectName != null) {
                StinkEffect = VisualEffect.Create(stinkEffectName);
                // Effects are parented to the same slot that the flies and rats effects use.
                StinkEffect.ParentTo(this, (Slot)831137836u);
                StinkEffect.Start();
            }

            // Now change our alarm to spawn the flies when we are Ancient
            RemoveAlarm(mAgeAlarm);
            // The Ancient countdown starts from the moment this runs, so a pile loaded as Old
            // waits the full kMinutesToAncient again.
            mAgeAlarm = AddAlarm(kMinutesToAncient, TimeUnit.Minutes, new AlarmTimerCallback(this.AlarmCallbackOldToAncient), "TrashPileElder", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Raises the age to Ancient and moves the disgust broadcaster to the elder parameters,
        /// creating it if the Old stage never ran. It removes the age alarm, since no later stage
        /// exists. The stink effect is replaced by a flies effect for Small, Medium and Large
        /// piles; a bag gets no effect and keeps the flies flag false.
        /// </summary>
        private void AlarmCallbackOldToAncient()
        {
            TrashPileAge = PileAge.Ancient;

            if (mDisgustedEffectBroadcast == null)
            {
                mDisgustedEffectBroadcast = new ReactionBroadcaster(this, kElderDisgustedBroadcastParams, BuffSmelly.OnEnterBroadcastCallback, BuffSmelly.OnExitBroadcastCallback);
            }
            else
            {
                mDisgustedEffectBroadcast.BroadcasterParams = kElderDisgustedBroadcastParams;
            }
            RemoveAlarm(mAgeAlarm);

            if (StinkEffect != null)
            {
                StinkEffect.Stop();
                StinkEffect.Dispose();
                StinkEffect = null;
            }
            string flyEffectName = null;
            areFliesSpawned = false;
            if (TrashPileSize == PileSize.Small)
            {
                areFliesSpawned = true;
                flyEffectName = "trashStinkNFliesSmall";
            }
            else if (TrashPileSize == PileSize.Medium)
            {
                areFliesSpawned = true;
                flyEffectName = "trashStinkNFliesMed";
            }
            else if (TrashPileSize == PileSize.Large)
            {
                areFliesSpawned = true;
                flyEffectName = "trashStinkNFliesLarge";
            }
            if (flyEffectName != null)
            {
                StinkEffect = VisualEffect.Create(flyEffectName);
                StinkEffect.ParentTo(this, (Slot)831137836u);
                StinkEffect.Start();
            }

        }

        #endregion

        #region Attribute Methods
        /// <summary>
        /// Slob and StinkySim Sims are unaffected. Everyone else gets the tunable hit for the
        /// current age: -10 Fresh, -20 Old, -30 Ancient by default.
        /// </summary>
        public override float GetEnvironmentScore(Sim sim)
        {
            if (sim.TraitManager.HasElement(TraitNames.Slob) || sim.TraitManager.HasElement(TraitNames.StinkySim))
            {
                return 0f;
            }

            if (TrashPileAge == PileAge.Ancient)
            {
                return kEnvironmentAncientPile;
            }

            if (TrashPileAge == PileAge.Old)
            {
                return kEnvironmentOldPile;
            }

            return kEnvironmentFreshPile;
        }
        #endregion

        #region Misc
        /// <summary>
        /// Stops the stink or flies effect, cancels the pending age alarm and disposes the disgust
        /// broadcaster before the base cleanup. The alarm handle is reset so it is not removed
        /// twice.
        /// </summary>
        public override void Dispose()
        {
            // Remove the visuals and alarm

            if (StinkEffect != null)
            {
                StinkEffect.Stop();
                StinkEffect.Dispose();
                StinkEffect = null;
            }

            if (mAgeAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mAgeAlarm);
                mAgeAlarm = AlarmHandle.kInvalidHandle;
            }

            if (mDisgustedEffectBroadcast != null)
            {
                mDisgustedEffectBroadcast.Dispose();
                mDisgustedEffectBroadcast = null;
            }

            areFliesSpawned = false;

            base.Dispose();
        }
        
        /// <summary>
        /// Gets the thumbnail key for this object.
        /// </summary>
        /// <returns>The thumbnail key of the indoor trash model.</returns>
        public override ThumbnailKey GetThumbnailKey()
        {
            // Every pile form uses the indoor trash model for its thumbnail.
            ResourceKey resourceKey = UIUtils.GetModelResourceKey("trashIndoor");

            return new ThumbnailKey(resourceKey, ThumbnailSize.Medium);
        } 

        public override bool CanBeSold()
        {
            return false;
        }

        /// <summary>
        /// A potty bag is destroyed on reset rather than kept. Any other pile drops its bag state
        /// and returns to its floor model and bind pose before the base reset.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            if(mIsPottyBag)
            {
                Destroy();
                return;
            }

            mIsBag = false;
            UpdateVisualState();
            ResetBindPose();

            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Objects still on a treasure spawner cannot be picked up with the hand tool.
        /// </summary>
        public override bool HandToolAllowUserPickup()
        {
            if (mIsOnSpawner)
            {
                return false;
            }
            return base.HandToolAllowUserPickup();
        }

        public bool ShouldBeThrownAway()
        {
            return true;
        }

        /// <summary>
        /// Throwing away skips any container and destroys the pile, which still sends the cleanup
        /// event through Destroy.
        /// </summary>
        public void ThrowAwayImmediately()
        {
            Destroy();
        }

        public bool IsRecycleable
        {
            get
            {
                return mIsRecyclePile;
            }
        }

        /// <summary>
        /// Every destruction through this method, including piles merged in DisposeTrash, sends the
        /// cleaned-or-threw-away event first.
        /// </summary>
        public override void Destroy()
        {
            EventTracker.SendEvent(EventTypeId.kCleanedOrThrewAwayObject);
            base.Destroy();
        }
        #endregion
        
        #region Rats
        /// <summary>
        /// A non-null mRats is what DisposeTrash and Shoo test for rats. The two broadcasters push
        /// FreakOut onto Sims and ReactNegativePet onto pets nearby.
        /// </summary>
        public void AddRats()
        {
            mRats = VisualEffect.Create("rats");
            mRats.ParentTo(this, (Slot)831137836u);
            mRats.Start();
            mRatsBroadcast = new ReactionBroadcaster(this, kRatsBroadcastParams, FreakOut.Singleton);
            mRatsPetBroadcast = new ReactionBroadcaster(this, kRatsPetBroadcastParams, PetReactions.ReactNegativePet.Singleton);
        }

        /// <summary>
        /// Each part is null-checked and then cleared, so callers can run this whether or not rats
        /// are present.
        /// </summary>
        void RemoveRats()
        {
            if (mRatsBroadcast != null)
            {
                mRatsBroadcast.Dispose();
                mRatsBroadcast = null;
            }

            if (mRatsPetBroadcast != null)
            {
                mRatsPetBroadcast.Dispose();
                mRatsPetBroadcast = null;
            }

            if (mRats != null)
            {
                mRats.Stop();
                mRats.Dispose();
                mRats = null;
            }
        }
        #endregion

        #region Static Methods

        #region Static Factory Methods
        /// <summary>
        /// Builds an indoor pile out of the world, turns it into a bag and puts it in the Sim's
        /// right hand inside the carry system. PutHeldTrashInCan can then find it there.
        /// </summary>
        public static TrashPile CreateTrashBag(Sim sim)
        {
            TrashPile trashBag = GlobalFunctions.CreateObject("TrashPileIndoor", Vector3.Origin, 0, Vector3.UnitZ) as TrashPile;
            trashBag.RemoveFromWorld();
            trashBag.SwitchToBag();

            sim.ParentToRightHand(trashBag);
            CarrySystem.EnterWhileHolding(sim, trashBag);
            return trashBag;
        }

        /// <summary>
        /// Returns the potty bag out of the world and unparented. Placing or holding it is up to
        /// the caller.
        /// </summary>
        public static TrashPile CreatePottyBag()
        {
            TrashPile pottyBag = GlobalFunctions.CreateObject("TrashBag", Vector3.Origin, 0, Vector3.UnitZ) as TrashPile;
            pottyBag.RemoveFromWorld();
            pottyBag.SwitchToPottyBag();

            return pottyBag;
        }
        #endregion

        #region Other Static Methods - Public
        /// <summary>
        /// Uses the default nuke handler, EventCallbackNukeBag, for the dispose animation.
        /// </summary>
        public static bool PutHeldTrashInCan(InteractionInstance interaction, bool forceOutdoor, int numTrashUnits)
        {
            return PutHeldTrashInCan(interaction, forceOutdoor, numTrashUnits, null);
        }

        /// <summary>
        /// Function used to Throw away the held trash. Will throw it away in the closest waste chute, trash can or recycle bin.
        /// The Sim routes to the nearest container; containers that cannot be reached are
        /// remembered and ruled off of the dumping target list.
        /// </summary>
        /// <param name="interaction">The interaction of the Sim dumping the held trash.</param>
        /// <param name="forceOutdoor">Sets whether closest outdoor can or closest indoor overall, to some certain degeree.</param>
        /// <param name="numTrashUnits">The trash units of the held trash.</param>
        /// <param name="nukeBagHandler">Optional handler that runs when the bag goes into the container.</param>
        /// <returns>True if the Sim succesfully Disposed of the Trash pile, False otherwise.</returns>
        public static bool PutHeldTrashInCan(InteractionInstance interaction, bool forceOutdoor, int numTrashUnits, SacsEventHandler nukeBagHandler)
        {
            // Works on whatever the actor holds in the right hand, which need not be a TrashPile.
            Sim actor = interaction.InstanceActor;
            GameObject trash = actor.GetObjectInRightHand();

            List<Trashcan> trashCansToIgnore = new List<Trashcan>();
            List<RecycleBin> recycleBinsToIgnore = new List<RecycleBin>();
            int numTries = 0;
            List<WasteChute> wastechutesToIgnore = new List<WasteChute>();

            // Houseboat lots always use the general search, whatever forceOutdoor the caller
            // passed.
            bool onHouseboat = actor.LotCurrent.IsHouseboatLot();
            if(onHouseboat)
            {
                forceOutdoor = false;
            }

            // With nothing in hand, the method returns false without any put-down.
            if (trash == null)
            {
                return false;
            }

            bool isRecyclable = (trash is IThrowAwayable) ? (trash as IThrowAwayable).IsRecycleable : false;

            WasteChute wasteChute = null;
            Trashcan can = null;
            RecycleBin recycleBin = null;
            IAcceptsGarbage canToUse = null;

            // Each pass fills in any candidate slot that is empty: waste chute, trash can, and
            // recycle bin when the held item is recyclable. It then tries chute, bin and can in
            // that order of preference, and the loop ends once one is routed to.
            do
            {
                if(wasteChute == null)
                {
                    wasteChute = GlobalFunctions.GetClosestObject<WasteChute>(actor, false, true, wastechutesToIgnore);
                }
                // Find the closest and try to route and dump until there is a succesful destination.
                if (forceOutdoor)
                {
                    // Outdoor searches pass no ignore list, so after a failed route the same
                    // object would be found again. The bin and can branches below therefore give
                    // up instead of retrying in outdoor mode.
                    if (can == null)
                    {
                        can = GlobalFunctions.GetClosestObject<TrashcanOutside>(actor, false, true, null);
                    }
                    if (isRecyclable && recycleBin == null)
                    {
                        recycleBin = GlobalFunctions.GetClosestObject<RecycleBinOutdoor>(actor, false, true, null);
                    }
                }
                else
                {
                    if (can == null)
                    {
                        can = Trashcan.FindBestTrashCan(actor, trashCansToIgnore);
                    }

                    if (isRecyclable && recycleBin == null)
                    {
                        recycleBin = RecycleBin.FindBestRecycleBin(actor, recycleBinsToIgnore);
                    }
                }
                // Disposal ends when the actor is canceled or no candidate remains. invalidPath is
                // true only when no can was found and none had been rejected; the held trash is
                // then faded out after being put down. On a houseboat a route failure plays
                // instead and the trash is kept.
                if (actor.HasExitReason(ExitReason.Canceled) || (wasteChute == null && can == null && recycleBin == null))
                {
                    bool invalidPath = (can == null && trashCansToIgnore.Count == 0);
                    if(invalidPath)
                    {
                        if(onHouseboat)
                        {
                            actor.PlayRouteFailure();
                            invalidPath = false;
                        }
                    }
                    TrashPile.PutTrashDown(actor, trash, invalidPath);
                    return false;
                }

                // The chute is used unless a bin or can is strictly closer. Example: chute 5, bin
                // 3 uses the bin; chute 4, can 4 keeps the chute.
                if(wasteChute != null)
                {
                    bool useWasteChute = true;

                    float wasteChuteDistance = actor.GetDistanceToObject(wasteChute);
                    if (recycleBin != null && actor.GetDistanceToObject(recycleBin) < wasteChuteDistance)
                    {
                        // if we've got a recycle bin and it's closer than the waste chute, prefer it over the waste chute
                        // if the waste chute and bin are equal in distance, prefer the waste chute
                        useWasteChute = false;
                    }

                    if (can != null && actor.GetDistanceToObject(can) < wasteChuteDistance)
                    {
                        // if we've got a can and it's closer than the waste chute, prefer it over the chute
                        useWasteChute = false;
                    }

                    if(useWasteChute)
                    {
                        if (!wasteChute.RouteToCan(actor, true))
                        {
                            // Clears ObjectStateChanged from the actor before the next candidate
                            // is tried.
                            actor.RemoveExitReason(ExitReason.ObjectStateChanged);
                            // Chute retries are allowed in both indoor and outdoor modes, because
                            // the chute search always uses wastechutesToIgnore.
                            if (numTries < kMaxDisposeTries)
                            {
                                wastechutesToIgnore.Add(wasteChute);
                                wasteChute = null;
                            }
                            else
                            {
                                TrashPile.PutTrashDown(actor, trash, false);
                                return false;
                            }
                        }
                        else
                        {
                            canToUse = wasteChute;
                        }
                    }
                    
                }

                // A bin is tried only if no chute was chosen this pass. A failure in outdoor mode,
                // or after the retry limit, puts the trash down.
                if(canToUse == null && recycleBin != null)
                {
                    if (!recycleBin.RouteToCan(actor, true))
                    {
                        actor.RemoveExitReason(ExitReason.ObjectStateChanged);
                        if (!forceOutdoor && numTries < kMaxDisposeTries)
                        {
                            recycleBinsToIgnore.Add(recycleBin);
                            recycleBin = null;
                        }
                        else
                        {
                            TrashPile.PutTrashDown(actor, trash, false);
                            return false;
                        }
                    }
                    else
                    {
                        canToUse = recycleBin;
                    }
                }

                // The can is the last choice in each pass. It follows the same rules as the bin
                // for ignoring and giving up.
                if(canToUse == null && can != null)
                {
                    // This will make the Sim route directly to the can
                    if (!can.RouteToCan(actor, true))
                    {
                        actor.RemoveExitReason(ExitReason.ObjectStateChanged);
                        if (!forceOutdoor && numTries < kMaxDisposeTries)
                        {
                            trashCansToIgnore.Add(can);
                            can = null;
                        }
                        else
                        {
                            TrashPile.PutTrashDown(actor, trash, false);
                            return false;
                        }
                    }
                    else
                    {
                        canToUse = can;
                    }
                }

                // numTries counts passes, not failures per container. With kMaxDisposeTries at 5,
                // any routing failure on the sixth pass puts the trash down.
                numTries++;
            } while (canToUse == null);


            // A booby-trapped outdoor can that fires scatters new piles around the can. The method
            // then returns false without placing anything.
            TrashcanOutside outsideCan = canToUse as TrashcanOutside;
            if (outsideCan != null)
            {
                bool canTriggerTrap = (outsideCan.BoobyTrapComponent != null) ? outsideCan.BoobyTrapComponent.CanTriggerTrap(actor.SimDescription) : false;
                if (canTriggerTrap)
                {
                    if (outsideCan.TriggerTrap(actor))
                    {
                        CreateFairyTrapTrashPiles(outsideCan);
                        return false;
                    }
                }
            }

            return PlaceTrashInCan(interaction, canToUse, numTrashUnits, nukeBagHandler);
        }

        /// <summary>
        /// Takes over once the actor stands at the chosen container. It marks the container in use,
        /// recovers a tipped container first, and then either plays the dispose animation and
        /// credits the units, or puts the trash down when the container is busy or full.
        /// </summary>
        private static bool PlaceTrashInCan(InteractionInstance interaction, IAcceptsGarbage canToUse, int numTrashUnits, SacsEventHandler nukeBagHandler)
        {
            Sim actor = interaction.InstanceActor;
            GameObject trash = actor.GetObjectInRightHand();


            // A container already in use is not shared; the trash is put down and false is
            // returned.
            if (canToUse.InUse)
            {
                PutTrashDown(actor, trash, false);
                return false;
            } 

            // Adding the container to the interaction's clear list means its in-use mark is
            // cleared when the interaction ends, even on the early returns below.
            interaction.AddObjectToClearInUseList(canToUse);
            canToUse.AddToUseList(actor);

            StateMachineClient stateMachineClient = canToUse.GetStateMachine(actor, false);
            // A tipped container is set upright first. The trash is put down, the actor routes to
            // the container's slot and picks it up, then picks the trash back up and routes to the
            // container again.
            if (canToUse.IsTippedOver)
            {
                PutTrashDown(actor, trash, false);


                if(!actor.RouteToSlot(canToUse, (Slot)824351304u))
                {
                    return false;
                }


                canToUse.PickUpCan(actor, stateMachineClient);

                bool successfulPickup;
                TrashPile trashToCarry = (trash as TrashPile);
                if (trashToCarry != null)
                {
                    // A TrashPile is picked up with the bag-switch handler on event 101, the same
                    // way DisposeTrash does it. Other carryables use the plain pickup.
                    successfulPickup = CarrySystem.PickUp(actor, trashToCarry, new SacsEventHandler(trashToCarry.EventCallbackSwitchToBag), 101u);
                }
                else if (trash is ICarryable)
                {
                    successfulPickup = CarrySystem.PickUp(actor, trash as ICarryable);
                }
                else if (trash is ICustomCarryable)
                {
                    successfulPickup = CarrySystem.PickUp(actor, trash as ICustomCarryable);
                }
                else
                {
                    successfulPickup = false;
                }

                // On a failed pickup the trash stays on the floor, where it was put down earlier.
                if (!successfulPickup)
                {
                    canToUse.RemoveFromUseList(actor);
                    return false;
                }

                if(!canToUse.RouteToCan(actor, false))
                {
                    PutTrashDown(actor, trash, false);
                    return false;
                }
                
            }

            // A container reporting full skips this block. It is released, and the trash is put
            // down at the end.
            if (!canToUse.IsCanFull())
            {
                // Create new trash pile because the carried one was turned into a bag
                TrashPile trashPile = trash as TrashPile;
                // A held object that is not a TrashPile is destroyed and replaced by an invisible
                // indoor bag in the actor's hand. That bag fades in on event 777, so the dispose
                // animation always has a TrashPile to bind as trashbag.
                if(trashPile == null)
                {
                    trashPile = GlobalFunctions.CreateObject("TrashPileIndoor", Vector3.Origin, 0, Vector3.UnitZ) as TrashPile;
                    trashPile.RemoveFromWorld();
                    trash.RemoveFromWorld();
                    trash.UnParent();
                    interaction.DestroyObject(trash);
                    trashPile.SetOpacity(0f, 0f);
                    trashPile.SwitchToBag();
                    trashPile.AddToUseList(actor);
                    actor.ParentToRightHand(trashPile);
                    stateMachineClient.AddSynchronousOneShotScriptEventHandler(777u, new SacsEventHandler(trashPile.EventCallbackFadeInBag));
                }

                
                // The lid prop id is kept outside the try so the finally block destroys the prop
                // even if an exception stops the animation sequence.
                ObjectGuid lidProp = ObjectGuid.InvalidObjectGuid;
                try
                {

                    // Lidded containers take the bag on event 103 and open and close the lid on
                    // 104 and 105. Lidless ones take the bag on 106. In both cases a
                    // caller-supplied nukeBagHandler replaces EventCallbackNukeBag.
                    if (canToUse.HasLid())
                    {
                        stateMachineClient.AddSynchronousOneShotScriptEventHandler(103u, nukeBagHandler != null ? nukeBagHandler : new SacsEventHandler(trashPile.EventCallbackNukeBag));
                        stateMachineClient.AddSynchronousOneShotScriptEventHandler(104u, new SacsEventHandler(canToUse.EventCallbackRemoveLid));
                        stateMachineClient.AddSynchronousOneShotScriptEventHandler(105u, new SacsEventHandler(canToUse.EventCallbackAddLid));
                        Trashcan trashCan = canToUse as Trashcan;
                        if (trashCan != null)
                        {
                            lidProp = trashCan.SetupLidProp(stateMachineClient);
                        }
                    }
                    else
                    {
                        stateMachineClient.AddSynchronousOneShotScriptEventHandler(106u, nukeBagHandler != null ? nukeBagHandler : new SacsEventHandler(trashPile.EventCallbackNukeBag));
                    }

                    // Leaves the carry graph while keeping the bag in hand, so the container's own
                    // state machine can drive it as its trashbag actor.
                    CarrySystem.ExitAndKeepHolding(actor);
                    stateMachineClient.SetActor("trashbag", trashPile);
                    stateMachineClient.AddSynchronousOneShotScriptEventHandler(110u, new SacsEventHandler(trashPile.EventCallbackFadeOutBag));
                    stateMachineClient.AddSynchronousOneShotScriptEventHandler(111u, new SacsEventHandler(trashPile.EventCallbackFadeOutBag));
                    stateMachineClient.RequestState("x", "Dispose");

                    EventTracker.SendEvent(EventTypeId.kCleanedObject, actor);

                    // The Recycled buff needs both a recyclable item and a recycle bin or waste
                    // chute. A recyclable pile put in an ordinary can gives no buff.
                    bool isRecyclable = (trash is IThrowAwayable) ? (trash as IThrowAwayable).IsRecycleable : false;
                    if (isRecyclable)
                    {
                        if ((canToUse as RecycleBin) != null || (canToUse as WasteChute) != null)
                        {
                            actor.BuffManager.AddElement(BuffNames.Recycled, Origin.FromRecycling);
                        }
                    }

                    // If the container reports breakage, the broken exit animation plays instead
                    // of the normal one.
                    if (canToUse.CheckForBreakage(actor))
                    {
                        stateMachineClient.RequestState("x", "ExitBroken");
                    }
                    else
                    {
                        stateMachineClient.RequestState("x", "Exit");
                    }

                    interaction.DestroyObject(trashPile);

                    // The container's fill count goes up by the units passed in by the caller. For
                    // DisposeTrash that is the merged total.
                    canToUse.TrashUnitsUsed += numTrashUnits;
                    canToUse.RemoveFromUseList(actor);
                }
                finally
                {

                    if (lidProp != ObjectGuid.InvalidObjectGuid)
                    {
                        Simulator.DestroyObject(lidProp);
                        lidProp = ObjectGuid.InvalidObjectGuid;

                    }
                }

                return true;
            }
            // Full container: it is released before the trash is put down, so it is not left in
            // use.
            canToUse.RemoveFromUseList(actor);
            PutTrashDown(actor, trash, false);
            return false;
        }

        /// <summary>
        /// A TrashPile is put down with EventCallbackSwitchToPile on event 102, so a bag turns back
        /// into a pile on the floor. destroyTrash fades the object out after it has been put down.
        /// </summary>
        public static void PutTrashDown(Sim sim, GameObject trash, bool destroyTrash)
        {
            TrashPile trashPile = trash as TrashPile;
            if (trashPile != null)
            {
                CarrySystem.PutDownOnFloor(sim, new SacsEventHandler(trashPile.EventCallbackSwitchToPile), 102u);

                TrashPile trashPileTrash = trash as TrashPile;
                // A potty bag is replaced by a new pile at its floor position. That pile is a
                // recycling pile if the bag was one, and an indoor pile otherwise, and it keeps
                // the bag's units. The new pile fades in and the bag is always faded out.
                if (trashPileTrash != null && trashPileTrash.mIsPottyBag)
                {
                    TrashPile pile;
                    if (trashPileTrash.mIsRecyclePile)
                    {
                        pile = GlobalFunctions.CreateObject("recyclingPile", trashPileTrash.PositionOnFloor, trashPileTrash.Level, trashPileTrash.ForwardVector, null, new TrashPileInitParameters(true)) as TrashPile;
                    }
                    else
                    {
                        pile = GlobalFunctions.CreateObject("TrashPileIndoor", trashPileTrash.PositionOnFloor, trashPileTrash.Level, trashPileTrash.ForwardVector) as TrashPile;
                    }
                    pile.AddToWorld();
                    pile.SetOpacity(0f, 0f);

                    pile.TrashUnits = trashPileTrash.TrashUnits;
                    pile.UpdateVisualState();
                    pile.FadeIn();
                    destroyTrash = true;
                }
            }
            else
            {
                CarrySystem.PutDownOnFloor(sim);
            }
            if (destroyTrash)
            {
                trash.FadeOut(true, true);
            }
            return;
        }

        /// <summary>
        /// Spawns RandomUtil.GetInt(1, 5) Medium piles around the trapped can. Each has
        /// OverrideHidden set and kTrashUnitsMedium units. A pile that finds no good location is
        /// destroyed instead of placed.
        /// </summary>
        public static void CreateFairyTrapTrashPiles(TrashcanOutside outsideCan)
        {
            Vector3 position;
            Vector3 forward;
            World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(outsideCan.Position);

            int numPiles = RandomUtil.GetInt(1, 5);

            for(int i = 0; i < numPiles; i++)
            {
                TrashPile pile = GlobalFunctions.CreateObjectOutOfWorld("TrashPileIndoor") as TrashPile;

                if(pile != null)
                {
                    pile.OverrideHidden = true;
                    pile.TrashUnits = TrashPile.kTrashUnitsMedium;
                    pile.UpdateVisualState();

                    bool validPosition = GlobalFunctions.FindGoodLocation(pile, fglParams, out position, out forward);

                    if(validPosition)
                    {
                        pile.SetPosition(position);
                        pile.SetForward(forward);
                        pile.AddToWorld();
                    }
                    else
                    {
                        pile.Destroy();
                    }
                }
            }
        }

        /// <summary>
        /// True only for a non-null, recyclable item whose lot holds at least one RecycleBin.
        /// DisposeTrash uses it for its menu label.
        /// </summary>
        public static bool CanBeRecycled(global::Sims3.Gameplay.Interfaces.IThrowAwayable toThrowAway)
        {
            return (toThrowAway != null) && (toThrowAway.IsRecycleable) && (toThrowAway.LotCurrent.CountObjects<RecycleBin>() != 0u);
        }
        #endregion
        #endregion

        /// <summary>
        /// Pets cannot use bags or recycle piles; every pet and raccoon definition test relies on
        /// this check.
        /// </summary>
        private bool PetInteractionTest()
        {
            return (TrashPileSize != PileSize.Bag) && (!IsRecycleable);
        }        

        #region ICustomCarryable Implementations
        /// <summary>
        /// Route radius for carrying this object, also used by Shoo.
        /// </summary>
        public float CarryRouteToObjectRadius
        {
            get
            {
                return 1f;
            }
        }
        public string CustomCarryGraphName
        {
            get
            {
                return "CarryTrash";
            }
        }
        public string CustomCarryGraphObjectName
        {
            get
            {
                return "trashpile";
            }
        }

        /// <summary>
        /// For this object, putting it down means disposing of it: a DisposeTrash instance is
        /// created for the Sim at its inherited priority, with the given failure callback.
        /// </summary>
        public InteractionInstance PutDownHeldObject(Sim parent, Callback onFailureCallback)
        {
            return DisposeTrash.Singleton.CreateInstanceWithCallbacks(this, parent, parent.InheritedPriority(), false, true, null, null, onFailureCallback);
        }
        #endregion

        #region ITreasureSpawnableObject Members

        /// <summary>
        /// Places the pile in the world at a good spot near the actor instead of giving it to the
        /// actor.
        /// </summary>
        public void GetAcquiredBySim(Sim actor)
        {
            AddToWorld();
            GlobalFunctions.PlaceAtGoodLocation(this, new World.FindGoodLocationParams(actor.Position), true);
        }

        public void OnTreasureCollected(global::Sims3.Gameplay.Actors.Sim s, bool playCollectionBehavior)
        {

        }

        /// <summary>
        /// Always reports collected, so spawner logic never treats a pile as still uncollected.
        /// </summary>
        public bool HasBeenCollected
        {
            get
            {
                return true;
            }
        }

        public bool IsOnSpawner
        {
            get
            {
                return mIsOnSpawner;
            }
            set
            {
                mIsOnSpawner = value;
            }
        }

        /// <summary>
        /// Shows a positive notification naming the actor, but only if the actor is selectable.
        /// </summary>
        public void PlayAcquisitionBehavior(global::Sims3.Gameplay.Actors.Sim actor)
        {
            string message = Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Miscellaneous/TrashPile:TrashCollectedTNS", new object[] { actor });
            actor.ShowTNSIfSelectable(message, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, actor.ObjectId);
        }
        #endregion

        #region ISuctionable Members
        /// <summary>
        /// Always returns true when sucked up, whatever the out-of-control state.
        /// </summary>
        public bool OnSuctioned(global::Sims3.Gameplay.Actors.Sim actor, bool isOutOfControl)
        {
            return true;
        }

        #endregion

        #region Rat Fields
        /// <summary>
        /// All three are created in AddRats and cleared in RemoveRats; mRats alone signals that
        /// rats are present.
        /// </summary>
        private VisualEffect mRats;
        private ReactionBroadcaster mRatsBroadcast;
        private ReactionBroadcaster mRatsPetBroadcast;
        #endregion

		#region Stinky Fields & Their Disgusted buff
		/// <summary>
		/// Holds either the Old-stage stink effect or the Ancient-stage flies effect, never both.
		/// It is cleared when the pile becomes a bag and in Dispose.
		/// </summary>
		public VisualEffect StinkEffect;
		/// <summary>
		/// Created at Old with adult parameters, switched to elder parameters at Ancient, and
		/// disposed in Dispose.
		/// </summary>
		ReactionBroadcaster mDisgustedEffectBroadcast;
		#endregion

        #region Spawner Things
        /// <summary>
        /// Persisted through ExportContent. It blocks hand-tool pickup and is cleared when the
        /// object starts up in inventory.
        /// </summary>
        private bool mIsOnSpawner;

        private bool mIsBag;

        private bool mIsPottyBag;

        /// <summary>
        /// Set only from TrashPileInitParameters in OnCreation. It decides merging in DisposeTrash,
        /// the type of pile rebuilt from a potty bag, and recycling eligibility.
        /// </summary>
        private bool mIsRecyclePile;
        #endregion

        private bool areFliesSpawned;

        private bool mOverrideHidden;

        /// <summary>
        /// Starts invalid so Dispose can tell whether an alarm was ever scheduled.
        /// </summary>
        private AlarmHandle mAgeAlarm = AlarmHandle.kInvalidHandle;
    }
}
