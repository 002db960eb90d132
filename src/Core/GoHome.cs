/*
 * Defines the interactions that send a sim to its home lot, keep an NPC idling at home, and open
 * build mode on an owned lot. GoHome.Definition decides whether going home can be offered or
 * picked autonomously, and scores it from late-hour and home-population tuning. GoHome.Run waits
 * for any carpool and takes NPCs and their followers out of group situations. It then tries up to
 * three looser and looser routes, counting each success or failure. InsideShellGoHome reuses that
 * run logic with a simpler test and posture preconditions. BuildOnThisLot resolves a lot from the
 * click hit in Init and enters build mode on it in Run.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay;

namespace Sims3.Gameplay.Core
{
    /// <summary>
    /// Routes the actor, with optional followers, onto its home lot. As an IPreventSocialization it
    /// also answers which sims may start socials while it is queued.
    /// </summary>
    public class GoHome : Interaction<Sim, Lot>, IPreventSocialization
    {
        public class Definition : MetaInteractionDefinition<Sim, Lot, GoHome>, IUsableWhileOnFire, IUsableDuringFire, IUsableDuringBirthSequence
        {
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                Lot lotHome = target;
                // Only the actor's own home lot is a valid target, so the interaction fails on
                // every other lot.
                if (lotHome != a.LotHome)
                {
                    return false;
                }
                // A sim already at home always fails. Autonomous requests also fail on a lot the
                // sim can treat as home, while a user order still passes.
                if (a.LotHome == a.LotCurrent || (isAutonomous && a.LotCurrent.CanSimTreatAsHome(a)))
                {
                    return false;
                }
                // A sim checked in at a resort under local autonomy stays, unless it is starving,
                // exhausted or desperate for the bathroom and the current lot can't meet that
                // need. For example, starving on a lot with no hunger source lets the test go on.
                if (isAutonomous && a.LotCurrent.IsCheckedInResort(a) && a.Autonomy.IsRunningLocalAutonomy && (!a.BuffManager.HasAnyElement(BuffNames.Starving, BuffNames.StarvingPet) || a.LotCurrent.SatisfiesCommodity(CommodityKind.Hunger)) && (!a.BuffManager.HasAnyElement(BuffNames.Exhausted, BuffNames.ExhaustedPet) || a.LotCurrent.SatisfiesCommodity(CommodityKind.Energy)) && (!a.BuffManager.HasAnyElement(BuffNames.ReallyHasToPee, BuffNames.ReallyHasToPeePet) || a.LotCurrent.SatisfiesCommodity(CommodityKind.Bladder)))
                {
                    return false;
                }
                if (a.Parent is HoverTrain)
                {
                    return false;
                }
                // flag marks an urgent reason that skips the curfew and trick-or-treat checks
                // below. Reasons are an unmet starving or exhausted need, or StressInteractionTest
                // returning true for a non-selectable sim.
                bool flag = false;
                // Only autonomous requests whose restriction level has a numeric value below 5 go
                // through the switch. Other levels and all user requests pass through unchanged.
                if (isAutonomous && (int)AutonomyRestrictions.GetLevel(a.IsHuman) < 5)
                {
                    switch (AutonomyRestrictions.GetLevel(a.IsHuman))
                    {
                        // At both off levels and at level One, a selectable sim never goes home
                        // autonomously, while a non-selectable sim falls through with flag unset.
                        case AutonomyLevel.OffForSelectableSims:
                            if (!a.IsSelectable)
                            {
                                break;
                            }
                            return false;
                        case AutonomyLevel.OffForAllSims:
                            if (!a.IsSelectable)
                            {
                                break;
                            }
                            return false;
                        case AutonomyLevel.One:
                            if (!a.IsSelectable)
                            {
                                break;
                            }
                            return false;
                        // At level Two, a selectable sim that is starving on a lot with no hunger
                        // source sets flag. Otherwise it needs the current lot to allow selectable
                        // sims to go home autonomously.
                        case AutonomyLevel.Two:
                            if (a.IsSelectable)
                            {
                                if (!a.BuffManager.HasAnyElement(BuffNames.Starving, BuffNames.StarvingPet) || a.LotCurrent.SatisfiesCommodity(CommodityKind.Hunger))
                                {
                                    if (!a.LotCurrent.SelectableSimsCanGoHomeAutonomously(a))
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    flag = true;
                                }
                            }
                            else if (a.Motives.StressInteractionTest())
                            {
                                flag = true;
                            }
                            break;
                        // Level Three adds exhaustion on a lot with no energy source as a second
                        // urgent reason. For example, a selectable sim that is exhausted but not
                        // starving sets flag and skips the lot permission check.
                        case AutonomyLevel.Three:
                            if (a.IsSelectable)
                            {
                                if (!a.BuffManager.HasAnyElement(BuffNames.Starving, BuffNames.StarvingPet) || a.LotCurrent.SatisfiesCommodity(CommodityKind.Hunger))
                                {
                                    if (!a.BuffManager.HasAnyElement(BuffNames.Exhausted, BuffNames.ExhaustedPet) || a.LotCurrent.SatisfiesCommodity(CommodityKind.Energy))
                                    {
                                        if (!a.LotCurrent.SelectableSimsCanGoHomeAutonomously(a))
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        flag = true;
                                    }
                                }
                                else
                                {
                                    flag = true;
                                }
                            }
                            else if (a.Motives.StressInteractionTest())
                            {
                                flag = true;
                            }
                            break;
                    }
                }
                // Without an urgent reason, a bad teen out after curfew and any sim in a
                // trick-or-treat situation do not head home autonomously.
                if (isAutonomous && !flag)
                {
                    if (a.SimDescription.Teen && a.BuffManager.HasElement(BuffNames.OutAfterCurfew) && a.IsBadTeen())
                    {
                        return false;
                    }
                    if (a.GetSituationOfType<TrickOrTreatSituation>() != null)
                    {
                        return false;
                    }
                }
                return true;
            }
            /// <summary>
            /// Bubble-up reads the target lot's commodity map, so what the lot advertises feeds
            /// this meta interaction's autonomy scoring.
            /// </summary>
            public override CommodityInteractionMap GetCommodityInteractionMapsForBubbleUp(Lot target)
            {
                return target.Map;
            }
            /// <summary>
            /// Returns base score plus a late-hour bonus. The bonus is the GoHomeWhenItsLate
            /// intensity (the downtown value in a downtown world) at the actor's bedtime, except
            /// when checked in at a resort under local autonomy. Under local autonomy the base
            /// score is the default scoring. Otherwise ScoreMetaObject compares the cached count of
            /// sims at or heading home with the GoHomeToFillQuota target for the current hour.
            /// </summary>
            public override float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy.Autonomy autonomy)
            {
                float num = 0f;
                Sim actor = autonomy.Actor;
                if (actor.IsTimeForBed && (!autonomy.IsRunningLocalAutonomy || !actor.LotCurrent.IsCheckedInResort(actor)))
                {
                    if (GameUtils.IsDowntownWorld())
                    {
                        num = MetaAutonomyManager.GetTuning(MetaAutonomyVenueType.GoHomeWhenItsLate).Intensity_Downtown;
                    }
                    else
                    {
                        num = MetaAutonomyManager.GetTuning(MetaAutonomyVenueType.GoHomeWhenItsLate).Intensity;
                    }
                }
                float num2 = 0f;
                if (autonomy.IsRunningLocalAutonomy)
                {
                    num2 = base.CalculateScore(interactionObjectPair, autonomy);
                }
                else
                {
                    float getCachedNumSimsAtHomeOrGoingHome = (float)Sim.GetCachedNumSimsAtHomeOrGoingHome;
                    MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning(MetaAutonomyVenueType.GoHomeToFillQuota);
                    float targetPop = Autonomy.Autonomy.GetDesiredNumSimsForMetaObject(null, tuning, (float)SimClock.Hours24);
                    float intensity = tuning.GetIntensity(null, autonomy.Actor);
                    num2 = Autonomy.Autonomy.ScoreMetaObject(0f, getCachedNumSimsAtHomeOrGoingHome, targetPop, intensity);
                }
                // If the home lot neighbours the player's and holds no sims, the same late-hour
                // intensity is added again under the same resort exclusion. At bedtime with such
                // an empty home, the intensity therefore counts twice.
                if (actor.LotHome.IsNeighborOfPlayer() && (!autonomy.IsRunningLocalAutonomy || !actor.LotCurrent.IsCheckedInResort(actor)) && actor.LotHome.GetSimsCount() == 0)
                {
                    if (GameUtils.IsDowntownWorld())
                    {
                        num2 += MetaAutonomyManager.GetTuning(MetaAutonomyVenueType.GoHomeWhenItsLate).Intensity_Downtown;
                    }
                    else
                    {
                        num2 += MetaAutonomyManager.GetTuning(MetaAutonomyVenueType.GoHomeWhenItsLate).Intensity;
                    }
                }
                return num2 + num;
            }
            /// <summary>
            /// Picks a localized name by lot subtype: each fixed subtype value maps to its own key.
            /// The first check also needs a vacation world and the last a future world, and any
            /// other lot falls back to the default name.
            /// </summary>
            protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
            {
                if (GameUtils.IsOnVacation() && target.CommercialLotSubType == (CommercialLotSubType)24u)
                {
                    return Localization.LocalizeString("Gameplay/Core/Lot/GoToBaseCamp:InteractionName", new object[0]);
                }
                if (target != null && target.CommercialLotSubType == (CommercialLotSubType)70u)
                {
                    return Localization.LocalizeString("Gameplay/Core/Lot/GoToDormitory:InteractionName", new object[0]);
                }
                if (target != null && target.CommercialLotSubType == (CommercialLotSubType)71u)
                {
                    return Localization.LocalizeString("Gameplay/Core/Lot/GoToFraternity:InteractionName", new object[0]);
                }
                if (target != null && target.CommercialLotSubType == (CommercialLotSubType)72u)
                {
                    return Localization.LocalizeString("Gameplay/Core/Lot/GoToSorority:InteractionName", new object[0]);
                }
                if (GameUtils.IsFutureWorld() && target.CommercialLotSubType == (CommercialLotSubType)83u)
                {
                    return Localization.LocalizeString("Gameplay/Core/Lot/GoToBaseCampFuture:InteractionName", new object[0]);
                }
                return base.GetInteractionName(actor, target, iop);
            }
        }

        private const string sLocalizationKey = "Gameplay/Core/GoHome";

        public const string kBasecampIconName = "w_buyvacationhome";

        public const string kFutureBasecampIconName = "iq_go_home_future";

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Hash of the default icon name, computed once and used for the icon key outside vacation
        /// and future worlds.
        /// </summary>
        public static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_home");

        /// <summary>
        /// Sims that route along with the actor. Run may create this list to add an NPC's horse,
        /// and it is passed to every route attempt.
        /// </summary>
        public List<Sim> SimFollowers;

        /// <summary>
        /// Walk style requested just before routing; the zero value leaves the actor's current
        /// style alone.
        /// </summary>
        public Sim.WalkStyle WalkStyle;

        /// <summary>
        /// Static counters of Run outcomes. NumSuccess grows on every successful route; NumFail
        /// grows only when the failure was not caused by a higher-priority interaction or a user
        /// cancel.
        /// </summary>
        public static int NumSuccess = 0;

        public static int NumFail = 0;

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Core/GoHome:" + name, parameters);
        }

        /// <summary>
        /// Checks run in order and the first match decides. A selectable simB always passes. simB
        /// fails when it is nearly home, or when it is on another lot and more than 10 away from
        /// simA. A mount link between the two running interactions passes, and the common social
        /// test decides the rest.
        /// </summary>
        public bool SocializationAllowed(Sim simA, Sim simB)
        {
            if (simB.IsSelectable)
            {
                return true;
            }
            float distanceToObject = simB.GetDistanceToObject(simB.LotHome);
            if (distanceToObject < Sim.NearlyHomeDistanceMeaningUnavailableForSocials)
            {
                return false;
            }
            if (simA.LotCurrent != simB.LotCurrent && simB.GetDistanceToObject(simA) > 10f)
            {
                return false;
            }
            if (simB.InteractionQueue.GetHeadInteraction() == this)
            {
                Sim.Mount mount = simB.InteractionQueue.RunningInteraction as Sim.Mount;
                if (mount != null && mount.LinkedInteractionInstance == simA.InteractionQueue.RunningInteraction)
                {
                    return true;
                }
            }
            return SocialInteraction.SocializationAllowedCommonTest(simA, simB);
        }

        /// <summary>
        /// Text shown when a social is refused, gendered by simB and filled with simB's
        /// description.
        /// </summary>
        public string GreyedOutTooltipText(Sim simA, Sim simB)
        {
            string keyName = "Gameplay/Socializing/SocialInteractionA:CannotSocializeWhileGoingHome";
            return Localization.LocalizeString(simB.IsFemale, keyName, simB.SimDescription);
        }

        /// <summary>
        /// Vacation worlds take precedence over the future world. Otherwise the key is built from
        /// the precomputed name hash and fixed resource numbers.
        /// </summary>
        public override ThumbnailKey GetIconKey()
        {
            if (GameUtils.IsOnVacation())
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey(kBasecampIconName, 0u), ThumbnailSize.Medium);
            }
            if (GameUtils.IsFutureWorld())
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("iq_go_home_future", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP11)), ThumbnailSize.Medium);
            }
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
        }

        /// <summary>
        /// Besides the base exit cleanup, cancels any baby or toddler transition interaction tied
        /// to this one.
        /// </summary>
        protected override void CleanupAfterExitReason()
        {
            base.CleanupAfterExitReason();
            base.Actor.InteractionQueue.CancelBabyOrToddlerTransitionTargetInteraction(this);
        }

        /// <summary>
        /// An NPC still in the Hot outfit category switches back to its previous outfit, and a
        /// boarding-school sim loses temporary cab use, before base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            if (base.Actor.IsNPC && base.Actor.CurrentOutfitCategory == OutfitCategories.Hot)
            {
                base.Actor.SwitchToPreviousOutfitWithoutSpin();
            }
            if (base.Actor.SimDescription.BoardingSchool != null)
            {
                base.Actor.SimDescription.BoardingSchool.CanTemporarilyUseCab = false;
            }
            base.Cleanup();
        }

        /// <summary>
        /// Returns false at once if the carpool wait fails. Then up to three routes are tried: the
        /// into-lot or post-box plan, a plain PlanToLot route, and a PlanToLot route with an extra
        /// option. Each success adds to NumSuccess and runs a begin/end commodity update pair.
        /// </summary>
        protected override bool Run()
        {
            if (!CarpoolManager.WaitForCarpool(base.Actor))
            {
                return false;
            }
            VisitSituation.OnSimLeavingLot(base.Actor);
            if (base.Actor.IsNPC)
            {
                GroupingSituation.RemoveSimFromGroupSituation(base.Actor);
                if (SimFollowers != null)
                {
                    foreach (Sim simFollower in SimFollowers)
                    {
                        GroupingSituation.RemoveSimFromGroupSituation(simFollower);
                    }
                }
            }
            // flag holds when the actor rides or is being ridden and has no followers. Routing is
            // then planned for the parent sim when there is one, else for the actor.
            bool flag = (SimFollowers == null || SimFollowers.Count == 0) && (base.Actor.IsInBeingRiddenPosture || base.Actor.IsInRidingPosture);
            Sim sim = ((!flag) ? base.Actor : (base.Actor.Parent as Sim ?? base.Actor));
            Route route = sim.CreateRoute();
            // A user-directed vacation trip in daylight may aim at the lot's post box. Otherwise,
            // or when that plan fails, the route goes into the lot, and a failed plan is retried
            // once as a curveless route.
            if (!TryPlanToPostBox(route))
            {
                Target.PlanRouteIntoLot(route, true, sim);
            }
            if (!route.PlanResult.Succeeded())
            {
                route.SetRouteMetaType(Route.RouteMetaType.Curveless);
                Target.PlanRouteIntoLot(route, true, sim);
            }
            Sim horse;
            // When riding, the plan only supplies a destination. Unless the pair carries
            // callbacks, a RideHere continuation to that point is pushed, and Run ends with the
            // push result.
            if (flag)
            {
                if (!(base.InteractionObjectPair is IopWithCallbacks))
                {
                    Terrain.RideHere rideHere = Terrain.RideHere.SkipGoHereTestsSingleton.CreateInstance(Terrain.Singleton, base.Actor, GetPriority(), Autonomous, CancellableByPlayer) as Terrain.RideHere;
                    rideHere.SetDestination(route.GetDestPoint());
                    if (base.Actor.InteractionQueue.PushAsContinuation(rideHere, false))
                    {
                        return true;
                    }
                    return false;
                }
            }
            else if (base.Actor.IsNPC && HorseManager.NpcShouldRideHorse(base.Actor, out horse))
            {
                if (SimFollowers == null)
                {
                    SimFollowers = new List<Sim>();
                }
                SimFollowers.Add(horse);
            }
            if (WalkStyle != 0)
            {
                base.Actor.RequestWalkStyle(WalkStyle);
            }
            // The first two attempts turn off route-fail handling; only the last attempt sets
            // DoRouteFail.
            route.DoRouteFail = false;
            // On this first attempt, standing on the target lot counts as success even if the
            // route failed.
            if (base.Actor.DoRouteWithFollowers(route, SimFollowers) || base.Actor.LotCurrent == Target)
            {
                NumSuccess++;
                BeginCommodityUpdates();
                EndCommodityUpdates(true);
                return true;
            }
            // Followers are validated before retrying, and a canceled actor stops here without
            // adding to NumFail.
            Lot.ValidateFollowers(SimFollowers);
            if (base.Actor.HasExitReason(ExitReason.Canceled))
            {
                return false;
            }
            route = base.Actor.CreateRoute();
            Target.PlanToLot(route);
            route.DoRouteFail = false;
            if (base.Actor.DoRouteWithFollowers(route, SimFollowers))
            {
                NumSuccess++;
                BeginCommodityUpdates();
                EndCommodityUpdates(true);
                return true;
            }
            route = base.Actor.CreateRoute();
            // The final attempt sets an extra route option to the actor's IsHuman value before
            // planning to the lot.
            route.SetOption((Route.RouteOption)1152921504606846976L, base.Actor.IsHuman);
            Target.PlanToLot(route);
            route.DoRouteFail = true;
            if (base.Actor.DoRouteWithFollowers(route, SimFollowers))
            {
                NumSuccess++;
                BeginCommodityUpdates();
                EndCommodityUpdates(true);
                return true;
            }
            // Failures caused by a higher-priority interaction or a user cancel are not counted.
            // Otherwise a sim stuck in a tomb room gets a negative notice if selectable, and
            // NumFail grows.
            if ((base.Actor.ExitReason & ExitReason.HigherPriorityNext) == 0 && (base.Actor.ExitReason & ExitReason.UserCanceled) != ExitReason.UserCanceled)
            {
                if (TombRoomManager.IsObjectInATombRoom(base.Actor))
                {
                    base.Actor.ShowTNSIfSelectable(LocalizeString(base.Actor.IsFemale, "RouteFailInTombTNS", base.Actor), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, base.Actor.ObjectId);
                }
                NumFail++;
            }
            return false;
        }

        /// <summary>
        /// Applies only to a user-directed non-NPC with an opportunity manager, on vacation,
        /// strictly between sunrise and sunset, with no opportunity for the current world. It plans
        /// a radial-range route around the target lot's post box using the travel min and max
        /// distances, limited to the post box's room. It returns whether that planning succeeded;
        /// any unmet condition or missing post box returns false, so Run plans into the lot
        /// instead.
        /// </summary>
        private bool TryPlanToPostBox(Route r)
        {
            if (!Autonomous && !base.Actor.IsNPC && base.Actor.OpportunityManager != null && GameUtils.IsOnVacation())
            {
                float hours = SimClock.Hours24;
                if (World.GetSunriseTime() < hours && hours < World.GetSunsetTime() && !base.Actor.OpportunityManager.HasOpportunity(GameUtils.GetCurrentWorld()))
                {
                    Lot target = base.Target;
                    PostBoxJobBoard postBox = target.FindPostBox();
                    if (postBox != null)
                    {
                        RoutePlanResult num = r.PlanToPointRadialRange(postBox, postBox.Position, TravelUtil.kMinimumAndMaximumDistanceForRadialRangeRouteOnArrival[0], TravelUtil.kMinimumAndMaximumDistanceForRadialRangeRouteOnArrival[1], RouteDistancePreference.NoPreference, RouteOrientationPreference.NoPreference, target.LotId, new int[1] { postBox.RoomId });
                        return num.Succeeded();
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Reuses GoHome's Run and cleanup, but with its own definition, test and localization prefix.
    /// </summary>
    public class InsideShellGoHome : GoHome
    {
        [DoesntRequireTuning]
        public class InsideShellDefinition : InteractionDefinition<Sim, Lot, InsideShellGoHome>, IUsableWhileOnFire, IUsableDuringFire, IUsableDuringBirthSequence
        {
            /// <summary>
            /// Adds standing with value 1 and three carrying options with value 0 as posture
            /// precondition options for the new instance.
            /// </summary>
            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                InteractionInstance interactionInstance = base.CreateInstance(ref parameters);
                PosturePreconditionOptionsData posturePreconditionOptionsData = new PosturePreconditionOptionsData();
                posturePreconditionOptionsData.AddOption(new PosturePreconditionSetData(CommodityKind.Standing, 1f));
                posturePreconditionOptionsData.AddOption(new PosturePreconditionSetData(CommodityKind.CarryingChild, 0f));
                posturePreconditionOptionsData.AddOption(new PosturePreconditionSetData(CommodityKind.CarryingPet, 0f));
                posturePreconditionOptionsData.AddOption(new PosturePreconditionSetData(CommodityKind.CarryingHoloPet, 0f));
                interactionInstance.PosturePreconditions = new PreconditionOptions(posturePreconditionOptionsData);
                return interactionInstance;
            }

            /// <summary>
            /// Only the home lot qualifies, and the sim must be away from it, or on it but inside a
            /// public residential room. None of GoHome's autonomy or need checks apply.
            /// </summary>
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                Lot lotHome = target;
                if (lotHome != a.LotHome)
                {
                    return false;
                }
                if (a.LotHome == a.LotCurrent && !a.IsInPublicResidentialRoom)
                {
                    return false;
                }
                return true;
            }

            protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
            {
                // Resolves to InsideShellGoHome.LocalizeString, so the key uses the
                // Gameplay/Core/Lot/GoHome prefix rather than GoHome's.
                return LocalizeString(actor.IsFemale, "InteractionName");
            }
        }

        private const string sLocalizationKey = "Gameplay/Core/Lot/GoHome";

        public static readonly InteractionDefinition Singleton = new InsideShellDefinition();

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Core/Lot/GoHome:" + name, parameters);
        }
    }

    public class StayHome : Interaction<Sim, Lot>
    {
        protected class Definition : MetaInteractionDefinition<Sim, Lot, StayHome>
        {
            /// <summary>
            /// Offered only to non-selectable sims not running local autonomy, whose target is
            /// their home lot, who are on that lot, and whose room id is not 0.
            /// </summary>
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a.Autonomy.ShouldRunLocalAutonomy || a.IsSelectable)
                {
                    return false;
                }
                Lot lotHome = target;
                if (lotHome != a.LotHome || a.LotHome != a.LotCurrent || a.RoomId == 0)
                {
                    return false;
                }
                return true;
            }

            public override CommodityInteractionMap GetCommodityInteractionMapsForBubbleUp(Lot target)
            {
                return target.Map;
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Yields the simulator for 30 and then returns true, so the interaction ends on its own.
        /// </summary>
        protected override bool Run()
        {
            Simulator.Sleep(30u);
            return true;
        }
    }

    internal class BuildOnThisLot : ImmediateInteraction<Sim, GameObject>
    {
        [DoesntRequireTuning]
        private class Definition : ActorlessInteractionDefinition<Sim, GameObject, BuildOnThisLot>, IAllowedOnClosedVenues
        {
            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
            {
                return LocalizeString("InteractionName");
            }

            /// <summary>
            /// Checks the active sim rather than a. It passes when that sim is in its home world
            /// and its household's real-estate manager finds the target as a property. Lots of one
            /// fixed subtype value are still excluded.
            /// </summary>
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (Sim.ActiveActor.SimDescription.HomeWorld == GameUtils.GetCurrentWorld() && Sim.ActiveActor.Household.RealEstateManager.FindProperty(target as Lot) != null)
                {
                    Lot lot = target as Lot;
                    if (lot != null && lot.CommercialLotSubType == (CommercialLotSubType)81u)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }

            public override string[] GetPath(bool isFemale)
            {
                // Places the interaction under the localized real-estate interactions path.
                return new string[] { Localization.LocalizeString("Gameplay/Core/Lot:RealEstateInteractionsPath") };
            }
        }

        [DoesntRequireTuning]
        private sealed class DebugDefinition : ActorlessInteractionDefinition<Sim, GameObject, BuildOnThisLot>, IAllowedOnClosedVenues, Interfaces.IScubaDivingInteractionDefinition
        {
            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
            {
                return LocalizeString("InteractionName");
            }

            /// <summary>
            /// The debug definition shares the name but always passes, adding no ownership or world
            /// check.
            /// </summary>
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        private const string sLocalizationKey = "Gameplay/Core/BuildOnThisLot";

        public static readonly InteractionDefinition DebugSingleton = new DebugDefinition();

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Lot resolved in Init from the click hit; Run acts only on this field, not on Target.
        /// </summary>
        protected Lot mLot;

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Core/BuildOnThisLot:" + name, parameters);
        }

        /// <summary>
        /// Terrain hits resolve the lot by point and other hits by object id. If neither finds a
        /// lot, Target is used when it is a Lot; otherwise mLot stays null.
        /// </summary>
        public override void Init(ref InteractionInstanceParameters parameters)
        {
            base.Init(ref parameters);
            if (parameters.Hit.mType == GameObjectHitType.NonInteractableTerrain)
            {
                mLot = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
            }
            else
            {
                mLot = LotManager.GetLot(parameters.Hit.mId);
            }
            if (mLot == null)
            {
                mLot = Target as Lot;
            }
        }

        /// <summary>
        /// Turns on the build/buy cheat flag for the lot and enters build mode. A null lot or a
        /// world lot is skipped, and the result is true either way.
        /// </summary>
        protected override bool Run()
        {
            if (mLot != null && !mLot.IsWorldLot)
            {
                mLot.BuildBuyOnThisLotCheatEnabled = true;
                GameStates.TransitionToBuildMode(mLot, null);
            }
            return true;
        }
    }
}
