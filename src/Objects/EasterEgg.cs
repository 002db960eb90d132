/*
 * Defines the egg object for the spring egg hunt and the two interactions that use it. Each egg
 * gets a random painted material and a glow effect, and registers PickUpEgg and SearchForEggs on
 * startup. SearchForEggs keeps a sim wandering the festival lot. On a random roll it pushes
 * PickUpEgg on the nearest egg with ShouldPushSearchAfter set, and PickUpEgg then pushes
 * SearchForEggs back as a continuation, so the two alternate until the sim exits or the lot's
 * EggHuntController reports no eggs left. Picking up removes the egg from that controller,
 * destroys it and gives a special egg, a gnome or a festival ticket.
 */
using System;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;

namespace Sims3.Gameplay.Objects
{
    public class EasterEgg : GameObject
    {
        /// <summary>
        /// Material state names for the painted eggs; an egg's index into this array is also used
        /// to paint the held prop during pickup.
        /// </summary>
        public static string[] kColorMaterialStates = new string[]
            { 	"eggHuntPaintedBlue",
                "eggHuntPaintedGreen",
                "eggHuntPaintedPink",
                "eggHuntPaintedPurple",
                "eggHuntPaintedRed"
            };

        /// <summary>
        /// Chosen in OnCreation; PickUpEgg reads it so the animation prop matches the egg on the
        /// ground.
        /// </summary>
        int mEggColorIndex;
        /// <summary>
        /// Glow effect handle; null means no effect is running, which StartFx and StopFx both rely
        /// on.
        /// </summary>
        VisualEffect mGlowEffect;


        public override void OnCreation()
        {
            // The color is fixed at creation and its index kept, so later code can reuse the same
            // material name.
            mEggColorIndex = RandomUtil.GetInt(0, kColorMaterialStates.Length - 1);
            SetMaterial(kColorMaterialStates[mEggColorIndex]);
            base.OnCreation();
        }
        public override void OnStartup()
        {
            // Both interactions are added to every egg, so a sim can start a search by clicking an
            // egg as well as terrain.
            AddInteraction(PickUpEgg.Singleton);
            AddInteraction(SearchForEggs.Singleton);
            StartFx();
            base.OnStartup();
        }

        public override void Destroy()
        {
            // Stops the glow before removal so the effect is disposed and not left playing.
            StopFx();

            // If the lot still has an egg hunt controller, the egg is taken off its placed list;
            // for an egg no longer on that list the removal changes nothing.
            EggHuntController lotUsedByEgg = LotCurrent.CurrEggHuntController;
            if (lotUsedByEgg != null)
            {
                lotUsedByEgg.RemoveEggAndAreMoreEggsAvailable(this);
            }
            base.Destroy();
        }

        /// <summary>
        /// Creates an effect only when none exists, so repeated calls leave a single glow; call
        /// StopFx first to restart it.
        /// </summary>
        public void StartFx()
        {
            if (mGlowEffect == null)
            {
                mGlowEffect = VisualEffect.Create("ep8EasterEggGlow");
                mGlowEffect.ParentTo(this, Slot.Root);
                mGlowEffect.Start();
            }
        }

        /// <summary>
        /// Stops, disposes and clears the effect so a later StartFx creates a fresh one; does
        /// nothing when no effect is running.
        /// </summary>
        public void StopFx()
        {
            if (mGlowEffect != null)
            {
                mGlowEffect.Stop();
                mGlowEffect.Dispose();
                mGlowEffect = null;
            }
        }   
        

        /// <summary>
        /// Routes the sim to the egg, plays the pickup animation with a prop copy of the egg,
        /// removes and destroys the egg, then rolls a reward.
        /// </summary>
        private sealed class PickUpEgg : Interaction<Sim, EasterEgg>
        {
            /// <summary>
            /// Radius passed to RouteToObjectRadius; the sim stops within this distance of the egg.
            /// </summary>
            [Tunable]
            [TunableComment("Range for a sim to route to an egg before picking it up.")]
            private static float kRadiusToRouteToPickUp = 0.7f;

            /// <summary>
            /// Percent chance checked first for each picked egg; with the default 3.0, about 3
            /// pickups in 100 give a fancy egg.
            /// </summary>
            [Tunable]
            [TunableComment("Range: 0-100.0f. Chance that an egg will be a special egg when picked up.")]
            private static float kChanceForSpecialEgg = 3.0f;
            /// <summary>
            /// Rolled only when the special egg roll fails, so with the defaults the gnome chance
            /// is 0.97 × 2% ≈ 1.94%, and a festival ticket comes the remaining ≈ 95.06%.
            /// </summary>
            [Tunable]
            [TunableComment("Range: 0.0-100.0f. Chance that a spring gnome will be received when finding eggs.")]
            private static float kChanceForSpringGnome = 2.0f;

            /// <summary>
            /// Materials for the fancy egg reward; one is picked at random for each prize.
            /// </summary>
            private static string[] kFancyColorMaterialStates = new string[]
                {   "eggHuntFancyBlue",
                    "eggHuntFancyPink",
                    "eggHuntFancyPurple",
                    "eggHuntFancyRed",
                    "eggHuntFancyWhite"
                };

            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, EasterEgg, PickUpEgg>
            {
                /// <summary>
                /// When true, Run pushes SearchForEggs as a continuation afterward; SearchForEggs
                /// sets it through the bool constructor, while the shared Singleton leaves it
                /// false.
                /// </summary>
                public bool ShouldPushSearchAfter = false;
                public Definition() {}
                public Definition(bool shouldPushSearchAfter)
                {
                    ShouldPushSearchAfter = shouldPushSearchAfter;
                }
                /// <summary>
                /// No conditions here; Run does its own checks on the egg after routing.
                /// </summary>
                protected override bool Test(Sim a, EasterEgg target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                // Read before routing; when null, the controller bookkeeping and the empty-lot
                // notice are skipped.
                EggHuntController lotUsedByEgg = Target.LotCurrent.CurrEggHuntController;

                bool routeSuccess = false;
                // Up to three route attempts, sleeping 30 between failures; the loop ends at the
                // first success.
                int routeAttempts = 3;
                while (!routeSuccess && routeAttempts > 0)
                {
                    routeAttempts--;
                    routeSuccess = Actor.RouteToObjectRadius(Target, kRadiusToRouteToPickUp);
                    if (!routeSuccess)
                        Simulator.Sleep(30);
                }
                // Local copy, so the flag can be cleared when the lot runs out of eggs without
                // changing the definition.
                bool shouldPushSearchAfter = (InteractionDefinition as Definition).ShouldPushSearchAfter;
                // Checked after routing because another sim may have started using or destroyed
                // the egg meanwhile; the search still resumes when requested.
                if (Target == null || Target.InUse || Target.HasBeenDestroyed)
                {
                    if (shouldPushSearchAfter)
                    {
                        PushSearchForEggs();
                    }
                    return false;
                }
                // An egg the sim cannot reach is taken out of the controller's list and destroyed,
                // so searches stop choosing it; the search resumes only if eggs remain.
                if (!routeSuccess)
                {
                    if(lotUsedByEgg != null)
                    {
                        if (!lotUsedByEgg.RemoveEggAndAreMoreEggsAvailable(Target))
                            shouldPushSearchAfter = false;
                    }
                    if (shouldPushSearchAfter)
                    {
                        PushSearchForEggs();
                    }
                    DestroyObject(Target);
                    return false;
                }

                // The animation runs before the egg is removed from the controller, so the egg
                // stays counted while the pickup plays.
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("EggHuntPickup", "Enter", "x");

                // The prop is created out of world and given the same painted material as the
                // target, so the sim appears to lift this egg.
                mEggProp = GlobalFunctions.CreateProp("accessoryEasterEgg", ProductVersion.EP8, Vector3.OutOfWorld, 0, Vector3.UnitZ);
                World.ObjectSetMaterial(mEggProp, kColorMaterialStates[Target.mEggColorIndex], 0, true);
                mCurrentStateMachine.SetPropActor("eggProp", mEggProp);
                // Animation event 101 fires HideEgg, which stops the glow and fades the real egg
                // out as the prop takes its place.
                AddOneShotScriptEventHandler(101, HideEgg);
                AnimateSim("Exit");
                EndCommodityUpdates(true);
                EventTracker.SendEvent(EventTypeId.kFoundAnyEgg, Actor);
                StandardExit();

                // if no more eggs available, do TNS and don't push another search
                if (lotUsedByEgg != null && !lotUsedByEgg.RemoveEggAndAreMoreEggsAvailable(Target))
                {
                    shouldPushSearchAfter = false;
                    // More than one expected day left in the season picks the lot-empty notice;
                    // one day or less picks the season-end notice.
                    TNSNames tns = (SeasonsManager.ExpectedDaysUntilEndOfSeason > 1) ? TNSNames.EggHuntLotEmptyWarningNotification
                                        : TNSNames.EggHuntSeasonEndWarningNotification;
                    Actor.ShowTNSIfSelectable(tns, Actor, Target);
                }

                // Destroyed whether or not eggs remain; the reward below does not use the egg
                // object.
                DestroyObject(Target);

                // success depending on chance
                if (RandomUtil.RandomChance(kChanceForSpecialEgg))
                {
                    // The fancy egg gets a random material and goes to the inventory; the cheer,
                    // event and Eggcellent buff follow whatever TryToAdd returns.
                    IGameObject eggPrize = GlobalFunctions.CreateObjectOutOfWorld("FancyEasterEgg", ProductVersion.EP8);

                    string mat = RandomUtil.GetRandomStringFromList(kFancyColorMaterialStates);
                    eggPrize.SetMaterial(mat);

                    Actor.Inventory.TryToAdd(eggPrize);
                    Actor.PlayReaction(ReactionTypes.Cheer, ReactionSpeed.ImmediateWithoutOverlay);
                    EventTracker.SendEvent(EventTypeId.kFoundSpecialEgg, Actor);
                    Actor.BuffManager.AddElement(BuffNames.Eggcellent, Origin.FromFindingSpecialEgg);
                }
                else if (RandomUtil.RandomChance(kChanceForSpringGnome))
                {
                    IGameObject gnome = GlobalFunctions.CreateObjectOutOfWorld("magicGnomeSpring", ProductVersion.EP8);
                    // The notice, cheer and event follow only when the gnome fits in the
                    // inventory.
                    if (Actor.Inventory.TryToAdd(gnome))
                    {
                        Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/EasterEgg/PickUpEgg:ReceivedSpringGnome"),
                                StyledNotification.NotificationStyle.kSystemMessage, Actor.ObjectId, gnome.ObjectId);
                        Actor.PlayReaction(ReactionTypes.Cheer, ReactionSpeed.ImmediateWithoutOverlay);
                        EventTracker.SendEvent(EventTypeId.kReceivedSeasonalGnome);
                    }
                }
                else
                {
                    // Default reward when both rolls fail.
                    IGameObject festivalTicket = GlobalFunctions.CreateObjectOutOfWorld("FestivalTicket", ProductVersion.EP8);
                    Actor.Inventory.TryToAdd(festivalTicket);
                    EventTracker.SendEvent(EventTypeId.kCollectedFestivalTickets, Actor, festivalTicket);
                }

                
                // False here if the definition did not ask for a search or the controller reported
                // no eggs left.
                if (shouldPushSearchAfter)
                {
                    PushSearchForEggs();
                }

                return true;
            }

            /// <summary>
            /// Handler for animation event 101; the 0.1 fade time hides the egg almost at once.
            /// </summary>
            void HideEgg(StateMachineClient smc, IEvent evt)
            {
                Target.StopFx();
                Target.SetOpacity(0, 0.1f);
            }

            /// <summary>
            /// Set in Run once the prop exists; Cleanup destroys it so an interrupted pickup does
            /// not leave the prop behind.
            /// </summary>
            ObjectGuid mEggProp = ObjectGuid.InvalidObjectGuid;
            public override void Cleanup()
            {
                if (mEggProp.IsValid)
                {
                    Simulator.DestroyObject(mEggProp);
                    mEggProp = ObjectGuid.InvalidObjectGuid;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Targets the actor's current lot and keeps this interaction's autonomy and cancel
            /// settings, queued to run right after this one.
            /// </summary>
            void PushSearchForEggs()
            {
                InteractionInstance searchForEggsInter = SearchForEggs.Singleton.CreateInstance(Actor.LotCurrent, Actor, Actor.InheritedPriority(),
                   Autonomous, CancellableByPlayer);
                this.TryPushAsContinuation(searchForEggsInter);
            }
        }

        /// <summary>
        /// Wander-and-search interaction on a festival lot, targeted at an egg, a lot or a terrain
        /// point. Each pass either sends the sim to the nearest egg, quits if fun is maxed, or
        /// wanders and plays a search animation.
        /// </summary>
        public class SearchForEggs : InteractionGameObjectHit<Sim, GameObject>
        {
            [Tunable]
            [TunableComment("Range: 0-100.0f. Chance to go to an egg vs. a random wander, while Searching for Eggs.")]
            static float kChanceToFindEgg = 15.0f;
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, GameObject, SearchForEggs>
            {
                protected override bool Test(Sim a, GameObject target, bool isAutonomous,
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
                /// <summary>
                /// A hit of type None goes straight to the base test. An object hit must be an
                /// EasterEgg. Any other hit must be an outdoor point on a Spring Festival lot that
                /// is not a fence, wall, pool or upper floor, is routable for the actor, and lies
                /// on a lot whose controller still has eggs. The pool check below then applies to
                /// every non-None hit.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    GameObjectHitType type = parameters.Hit.mType;
                    if (type != GameObjectHitType.None)
                    {
                        Vector3 position = parameters.Hit.mPoint;
                        if (type == GameObjectHitType.Intersection)
                        {
                            if (!(parameters.Target is EasterEgg))
                            {
                                return InteractionTestResult.GenericBlocked;
                            }
                        }
                        else
                        {
                            // The lot under the point supplies both the venue check and the egg
                            // controller.
                            Lot lotAtTarget = LotManager.GetLotAtPoint(position);
                            if (!World.IsPositionOutside(position) || lotAtTarget.GetMetaAutonomyVenueType() != MetaAutonomyVenueType.SpringFestival)
                            {
                                return InteractionTestResult.GenericFail;
                            }

                            switch (type)
                            {
                                case GameObjectHitType.Fence:
                                case GameObjectHitType.FencePost:
                                case GameObjectHitType.LotBoundaryWall:
                                case GameObjectHitType.Pool:
                                case GameObjectHitType.PoolDecking:
                                case GameObjectHitType.UpperLevelFloor:
                                case GameObjectHitType.Wall:
                                    return InteractionTestResult.Gen_BadTerrainType;
                                default:
                                    {
                                        // Routability is tested with a route built for the acting
                                        // sim.
                                        Route route = parameters.Actor.CreateRoute();
                                        if (!route.IsPointRoutable(position))
                                        {
                                            return InteractionTestResult.GenericFail;
                                        }
                                        EggHuntController controller = lotAtTarget.CurrEggHuntController;
                                        if (controller == null || controller.NumEggsLeft == 0)
                                        {
                                            return InteractionTestResult.GenericFail;
                                        }
                                    }
                                    break;
                            }
                        }
                        // Resolves the floor level and lot cell at the point; this runs for egg
                        // hits as well as terrain hits.
                        LotLocation lotLocation = LotLocation.Invalid;
                        ulong level = World.GetLotLocationAtFloor(position, ref lotLocation);
                        if(World.HasPool(level, lotLocation))   // prevent sims from searching for eggs in the pool
                        {
                            return InteractionTestResult.Gen_BadTerrainType;
                        }
                    }
                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }
            }

            protected override bool Run()
            {
                // The lot comes from the egg's lot, the lot itself, or the lot under the clicked
                // point, in that order.
                Lot lot;
                if (Target is EasterEgg)
                {
                    lot = Target.LotCurrent;
                }
                else if (Target is Lot)
                {
                    lot = Target as Lot;
                }
                else
                {
                    lot = LotManager.GetLotAtPoint(Hit.mPoint);
                }
                // Routes to the lot first when the sim is elsewhere; a failed route ends the
                // interaction without searching.
                if (Actor.LotCurrent != lot)
                {
                    if (!Actor.RouteToLot(lot.LotId))
                        return false;
                }
                BeginCommodityUpdates();
                // Each pass ends with an exit reason or a wander.
                while (!Actor.HasExitReason())
                {
                    if (RandomUtil.RandomChance(kChanceToFindEgg))
                    {
                        // Finished is added even when no egg is found, so a successful roll always
                        // ends this search; the pushed pickup carries ShouldPushSearchAfter true
                        // and brings the search back.
                        EasterEgg easterEgg = GlobalFunctions.GetClosestObject<EasterEgg>(Actor, true, true);
                        if (easterEgg != null)
                        {
                            PickUpEgg.Definition def = new PickUpEgg.Definition(true);
                            InteractionInstance result = def.CreateInstance(easterEgg, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                            Actor.InteractionQueue.PushAsContinuation(result, true);
                        }
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                    else if (Actor.Motives.IsMax(CommodityKind.Fun) && RandomUtil.RandomChance(Objects.EggHuntController.kMaxedFunChanceToQuit))
                    {
                        // just leave hunt if super bored and the chance hits
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                    else
                    {
                        // Wanders a distance between 3 and 20; the animation name is built from
                        // GetInt(1, 3), so a roll of 2 gives a_eggHunt_search2_x.
                        Actor.Wander(3.0f, 20.0f, RouteDistancePreference.NoPreference, new int[1] {0}, false);
                        Actor.PlaySoloAnimation("a_eggHunt_search" + RandomUtil.GetInt(1, 3).ToString() + "_x", ProductVersion.EP8);
                    }
                    // Sent on every pass, including the one that ends the search.
                    EventTracker.SendEvent(EventTypeId.kGoOnAnEggHunt, Actor);
                }
                EndCommodityUpdates(true);
                return true;
            }
        }
    }
}
