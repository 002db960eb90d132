/*
 * Sends a sim to a community lot, along with any household members, pets, date or horse that come
 * too, and decides what they do on arrival. The Definition tests (SharedVisitTests, then
 * SharedVisitVenueTests) decide whether the visit is offered. Run first handles special cases that
 * hand off to other interactions: a resort tower exit, a dog walk, or a re-queue with a standing
 * precondition. It then builds the follower list through GetFollowers, adjusts outfits, and tries
 * the front door before falling back to a planned route or a shell. The static NumSuccess and
 * NumFail counters are shared by all instances. VisitDiveLot reuses all of this with arrival
 * actions switched off.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Core
{
    public class VisitCommunityLot : Interaction<Sim, Lot>, ITakeSimToWorkLocation
    {
        /// <summary>
        /// Run copies this from the Definition at its start. When it is false, a successful
        /// autonomous arrival does not ask the venue to pick follow-up actions.
        /// </summary>
        private bool mLookForAutonomousActionsUponArrival = true;
        /// <summary>
        /// Set through SetTakingSimToWork as part of the ITakeSimToWorkLocation contract; Run
        /// itself never reads it.
        /// </summary>
        private bool mbTakingSimToWorkLocation;
        /// <summary>
        /// Null until Run fills it. Run treats a non-null list as already decided and skips its own
        /// follower search, which lets VisitCommunityLotWith set this list before calling base.Run.
        /// </summary>
        protected List<Sim> mFollowers;
        
        public static readonly InteractionDefinition Singleton = new Definition();
        public static readonly InteractionDefinition DateSingleton = new DateDefinition();
        /// <summary>
        /// The same visit with arrival actions disabled, through Definition(false).
        /// </summary>
        public static readonly InteractionDefinition NoAdditionalActionsSingleton = new Definition(false);
        
        /// <summary>
        /// Process-wide tallies shared by every instance. A success is any route that completed. A
        /// failure is a route that ended for a reason other than a higher-priority interaction or a
        /// user cancel.
        /// </summary>
        public static int NumSuccess = 0;
        public static int NumFail = 0;
        private const string sLocalizationKey = "Gameplay/Core/VisitCommunityLot";

        /// <summary>
        /// A bit mask over role types. A sim whose assigned role shares any bit with it skips the
        /// opening-hours check and the roller derby check in SharedVisitVenueTests.
        /// </summary>
        private const Role.RoleType kRoleTypesIgnoringHoursOfOperation = (Role.RoleType)201292759;

        protected static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            // Prefixes the name with this class's localization key, so "VisitNamedLot" becomes
            // "Gameplay/Core/VisitCommunityLot:VisitNamedLot".
            return Localization.LocalizeString(isFemale, "Gameplay/Core/VisitCommunityLot" + ":" + name, parameters);
        }

        public void SetTakingSimToWork()
        {
            this.mbTakingSimToWorkLocation = true;
        }

        public bool IsTakingSimToWork()
        {
            return this.mbTakingSimToWorkLocation;
        }

        protected override bool Run()
        {
            // Only Definition instances, DiveLotDefintion among them, carry the arrival flag.
            // DateDefinition is not a Definition, so dates fall to the else branch and use true.
            Definition def = this.InteractionDefinition as Definition;
            if (def != null)
            {
                this.mLookForAutonomousActionsUponArrival = def.mLookForAutonomousActionsUponArrival;
            }
            else
            {
                this.mLookForAutonomousActionsUponArrival = true;
            }
            // This branch needs every condition: an autonomous, homeless, human, child-or-older
            // sim on a resort lot, with no followers, no situation, no active role and no service.
            // Such a sim is sent out through a randomly chosen resort tower instead of routing. If
            // the lot has no tower or the push fails, the normal visit below runs.
            if (this.Target.CommercialLotSubType == CommercialLotSubType.kEP9_TheWatersEdge_Resort && this.Actor.IsHuman && this.Actor.SimDescription.ChildOrAbove && this.Actor.LotHome == null && this.Autonomous && this.NumFollowers == 0 && this.Actor.GetSituationOfType<Situation>() == null && !this.Actor.SimDescription.HasActiveRole && this.Actor.Service == null)
            {
                IResortTower[] towers = Target.GetObjects<IResortTower>();
                if (towers.Length > 0)
                {
                    IResortTower randomObjectFromList = RandomUtil.GetRandomObjectFromList<IResortTower>(towers);
                    InteractionInstance instance = randomObjectFromList.GetExitTowerDefinition().CreateInstance(randomObjectFromList, this.Actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), this.Autonomous, false);
                    if (this.Actor.InteractionQueue.PushAsContinuation(instance, false))
                    {
                        // In a non-service household, members with no sim in the world are created
                        // off screen at the resort and queued with the same tower-exit
                        // interaction. The visit itself then ends with success.
                        if (!Actor.Household.IsServiceNpcHousehold)
                        {
                            foreach (SimDescription description in Actor.Household.SimDescriptions)
                            {
                                if (description.IsHuman && description.ChildOrAbove && description.CreatedSim == null)
                                {
                                    Sim sim = description.InstantiateOffScreen(Target);
                                    InteractionInstance instance2 = randomObjectFromList.GetExitTowerDefinition().CreateInstance(randomObjectFromList, sim, new InteractionPriority(InteractionPriorityLevel.Autonomous), this.Autonomous, false);
                                    sim.InteractionQueue.Add(instance2);
                                }
                            }
                        }
                        return true;
                    }
                }
            }
            // Children cannot visit a sim pond lot; SharedVisitVenueTests applies the same rule.
            if (this.Target.CommercialLotSubType == CommercialLotSubType.kEP2_CommunitySimPond && this.Actor.SimDescription.Child)
            {
                return false;
            }

            // A false result from the carpool wait abandons the visit before any follower, outfit
            // or routing work is done.
            bool hasCarpool = CarpoolManager.WaitForCarpool(this.Actor);
            if (hasCarpool == false)
            {
                return false;
            }

            // An autonomous sim carrying a child that may not visit this venue gets a standing
            // posture precondition and is pushed again as a continuation. The pushed copy of this
            // interaction then does the actual visit.
            if (ShouldReenqueueWithStandingPrecondition())
            {
                ChildUtils.SetPosturePrecondition(this, CommodityKind.Standing);
                return this.Actor.InteractionQueue.PushAsContinuation(this, false); // Re-push ourselves to get both the standing precondition force navigate.
            }
            // Create followers, if we don't have any, and someone wants to go along.
            //
            if (this.mFollowers == null)
            {
                if (this.InteractionDefinition is DateDefinition)
                {
                    // Date: make an empty follower list.
                    this.mFollowers = new List<Sim>();
                }
                else
                {
                    // Non-date visits draw followers from the household by chance and by venue
                    // tuning; see GetFollowers.
                    this.mFollowers = GetFollowers(this.Actor);

                    if (this.Actor.IsNPC)
                    {
                        if (this.mFollowers.Count == 0)
                        {
                            // NPC are "followers" of their household horse
                            //
                            Sim horseOwnerSim;
                            // An NPC with nobody else coming may still bring a horse. The horse
                            // owner sim returned here becomes the only follower.
                            if (HorseManager.NpcShouldRideHorse(this.Actor, out horseOwnerSim))
                            {
                                this.mFollowers.Add(horseOwnerSim);
                            }

                        }
                        else if (Autonomous && RandomUtil.RandomChance01(Sim.GoForWalkWithDog.kChanceOfAutonomousDogWalk) && ((ICollection<CommercialLotSubType>)Sim.GoForWalkWithDog.kAcceptableCommercialLotSubTypes).Contains(Target.CommercialLotSubType))
                        {
                            // Handle NPCs walking their dogs.
                            foreach (Sim follower in this.mFollowers)
                            {
                                // Reached only for an autonomous NPC with followers, after the
                                // chance roll passes and the venue subtype is on the dog-walk
                                // list. The first follower the actor can walk becomes the target
                                // of a GoForWalkWithDog. That interaction goes next in the actor's
                                // queue with this lot as its destination, and the visit ends
                                // successfully without routing.
                                if (Sim.GoForWalkWithDog.ActorCanWalkTarget(this.Actor, follower))
                                {
                                    InteractionInstance walkDog = Sim.GoForWalkWithDog.Singleton.CreateInstance(follower, Actor, this.GetPriority(), Autonomous, false);
                                    (walkDog as Sim.GoForWalkWithDog).TargetLot = Target;

                                    this.Actor.InteractionQueue.AddNext(walkDog);
                                    
                                    return true;
                                }
                            }
                        }

                        // Each NPC follower, the horse owner included, is tied to the leader by a
                        // grouping situation before routing starts.
                        foreach (Sim follower in this.mFollowers)
                        {
                            GroupingSituation.StartGroupingSituation(this.Actor, follower, false);
                        }
                    }
                    else
                    {
                        // A player sim already in a group must confirm leaving it, and declining
                        // cancels the visit. The followers found above are kept either way.
                        GroupingSituation situation = this.Actor.GetSituationOfType<GroupingSituation>();
                        if (situation != null)
                        {
                            if (!situation.ConfirmLeaveGroup(Actor, "Gameplay/Situations/GroupingSituation" + ":" + "ContinueVisitAloneInteraction"))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            // When the actor switches to formal wear for a cocktail venue, every follower also
            // routes off the lot in formal wear.
            if (Sim.SwitchToFormalOutfitIfCocktail(this.Actor, Target))
            {
                foreach (Sim follower in mFollowers)
                {
                    follower.OutfitCategoryToUseForRoutingOffLot = OutfitCategories.Formal;
                }
            }
            //
            // If this is the Sim's work location, put on their work outfit.
            //
            Occupation occupation = this.Actor.Occupation;
            if (occupation != null)
            {
                // This applies when the sim is going to its own active-career lot while working is
                // allowed. A standing sim changes into work clothes on the spot. A sim in any
                // other posture only has the outfit set for routing off the lot.
                if (occupation.ActiveCareerLotID == this.Target.LotId && occupation.IsAllowedToWork())
                {
                    Actor.Occupation.EnsureSimHasOccupationOutfit();
                    if (this.Actor.Posture == this.Actor.Standing)
                    {
                        this.Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork);
                    }
                    else
                    {
                        OutfitCategories oc;
                        this.Actor.GetOutfitForClothingChange(Sim.ClothesChangeReason.GoingToWork, out oc);
                        this.Actor.OutfitCategoryToUseForRoutingOffLot = oc;
                    }
                }
            }
            //
            // Try to route through front door. If we fail, consider alternative routes.
            //
            bool fRoutedViaFrontDoor = false;
            // The venue type is read once here and reused for the arrival actions after routing.
            MetaAutonomyVenueType communityLotType = this.Target.LotCurrent.GetMetaAutonomyVenueType();

            Door frontDoor = this.Target.FindFrontDoor();
            if (frontDoor != null)
            {
                Route doorRoute = null;
                bool walkingUsingExitRoute = true;
                // Open venues pass false as walkingUsingExitRoute to RouteToFrontDoor; all other
                // lots pass true.
                if (this.Target.IsOpenVenue())
                {
                    walkingUsingExitRoute = false;
                }
                // Walking path inside front door
                Target.RouteToFrontDoor(this.Actor, Sim.MinDistanceFromDoorWhenVisiting, Sim.MaxDistanceFromDoorWhenGoingInside, ref frontDoor, walkingUsingExitRoute, ref doorRoute, false);
                // RouteToFrontDoor may replace frontDoor. A null doorRoute afterwards sends the
                // sim to the fallback routing below.
                if (doorRoute != null)
                {
                    // Route-fail handling is turned off for this attempt, since a failure here is
                    // not final.
                    doorRoute.DoRouteFail = false;
                    fRoutedViaFrontDoor = this.Actor.DoRouteWithFollowers(doorRoute, this.mFollowers);
                    // Followers are validated after each routing attempt, front door or fallback.
                    Lot.ValidateFollowers(this.mFollowers);
                }
            }
            //
            // If we didn't succeed, try other patterns
            //
            if (!fRoutedViaFrontDoor)
            {
                // Clears the RouteFailed reason left by the front-door attempt, so it does not
                // carry over into the fallback route or into the failure count at the end.
                this.Actor.RemoveExitReason(ExitReason.RouteFailed);
                Route route = this.Actor.CreateRoute();
                if (this.Autonomous)
                {
                    // The roll uses the chance of going by car. When it fails, DriveAlongsideLot
                    // is set to the rolled value, false. User-directed visits keep the route's
                    // default options.
                    bool bAutonomouslyWalk = RandomUtil.RandomChance(Lot.ChanceOfGoingToCommunityLotByCar);
                    if (!bAutonomouslyWalk)
                    {
                        route.SetOption(Route.RouteOption.DriveAlongsideLot, bAutonomouslyWalk);
                    }
                }
                route.SetRouteMetaType(Route.RouteMetaType.VisitCommunity);

                if (communityLotType == MetaAutonomyVenueType.Diving && this.Actor.SimDescription.IsMermaid)
                {
                    // Streamline mermaid trips in to reduce trip time and jerks from deep ocean routes.
                    Lot currentLot = this.Actor.LotCurrent;
                    if (currentLot != null && currentLot.IsHouseboatLot())
                    {
                        route.SetOption2(Route.RouteOption2.MermaidsUseStreamlinedOceanRouting, true);
                    }
                }

                // The route is planned to the lot itself first; the lot's shells are tried in
                // order only if that plan fails.
                Target.PlanToLotEx(route);
                RoutePlanResult result = route.PlanResult;
                if (!result.Succeeded())
                {
                    // The first shell whose route plans is used. If no shell plans, the last
                    // shell's route stands, or the failed lot route when the lot has no shells.
                    // DoRouteWithFollowers still runs and reports the outcome.
                    Shell[] shells = Target.GetObjects<Shell>();
                    foreach (Shell shell in shells)
                    {
                        route = shell.GetRouteToShell(this.Actor);
                        if (route.PlanResult.Succeeded())
                        {
                            break;
                        }
                    }
                }
                fRoutedViaFrontDoor = this.Actor.DoRouteWithFollowers(route, this.mFollowers);
                Lot.ValidateFollowers(this.mFollowers);
            }
            // Despite its name, fRoutedViaFrontDoor now holds the result of whichever route ran
            // last.
            if (fRoutedViaFrontDoor)
            {
                NumSuccess++;
                // Arrival actions are requested only for autonomous visits whose definition allows
                // them, first for the actor and then for each non-null follower. The loop iterates
                // a copy, so changes to mFollowers during those calls do not break it.
                if (this.Autonomous && this.mLookForAutonomousActionsUponArrival)
                {
                    this.Target.MakeSimDoSomethingAfterArrivingAtVenue(communityLotType, this.Actor);
                    if (this.mFollowers != null && this.mFollowers.Count > 0)
                    {
                        foreach (Sim sim in this.mFollowers.ToArray())
                        {
                            if (sim != null)
                            {
                                this.Target.MakeSimDoSomethingAfterArrivingAtVenue(communityLotType, sim);
                            }
                        }
                    }
                }
                // If we don't already have a situation for that follower, create one and keep them with us.
                if (!GroupingSituation.DoesGroupingSituationExistForFamily(Actor))
                {
                    GroupingSituation.StartGroupingSitatuationWithFollowers(this.Actor, this.mFollowers);
                }
            }
            else if ((this.Actor.ExitReason & ExitReason.HigherPriorityNext) == 0 && (this.Actor.ExitReason & ExitReason.UserCanceled) == 0)
            {
                NumFail++;
            }
            // A visit that ends on a fallback or shell route still returns success when that route
            // completed.
            return fRoutedViaFrontDoor;
        }

        /// <summary>
        /// Decides whether an autonomous sim carrying a child must stand and re-queue first. It
        /// returns false for user-directed visits and when no child is carried. With tuning
        /// present, a baby or toddler gives true only when its age is barred from the venue. Any
        /// other age, or missing tuning, gives true. Example: carrying a toddler to a venue whose
        /// ToddlersCanVisit is set gives false, and the sim goes with the child.
        /// </summary>
        private bool ShouldReenqueueWithStandingPrecondition()
        {
            if (!Autonomous)
            {
                return false;
            }

            if (Actor.CarryingChildPosture == null)
            {
                return false;
            }

            MetaAutonomyVenueType venue = Target.GetMetaAutonomyVenueType();

            MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning(venue);

            bool eligible = true;

            if (tuning != null)
            {
                CASAgeGenderFlags age = Actor.CarryingChildPosture.Child.SimDescription.Age;

                if (age == CASAgeGenderFlags.Baby)
                {
                    eligible = !tuning.BabiesCanVisit;
                }

                if (age == CASAgeGenderFlags.Toddler)
                {
                    eligible = !tuning.ToddlersCanVisit;
                }
            }

            return eligible;
        }

        /// <summary>
        /// For a plain visit, mFollowers is still null when Run's resort check reads this, so the
        /// count is zero there. VisitCommunityLotWith has already filled the list by that point.
        /// </summary>
        public int NumFollowers
        {
            get
            {
                if (this.mFollowers != null)
                {
                    return this.mFollowers.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Builds the follower list from the leader's household, using tuning for the venue type of
        /// Target.LotCurrent. It returns an empty list when there is no household, a service NPC
        /// household, a leader with an active role, or a fire station. Pets and humans get separate
        /// chance rolls, so either group, both or neither may come. Each member must be available
        /// as a follower and allowed by tuning, so a venue without tuning gets no followers.
        /// </summary>
        private List<Sim> GetFollowers(Sim leader)
        {
            MetaAutonomyVenueType venue = Target.LotCurrent.GetMetaAutonomyVenueType();

            MetaAutonomyTuning tuning = MetaAutonomyManager.GetTuning(venue);

            List<Sim> followers = new List<Sim>();

            Household household = leader.Household;

            if (household != null && !household.IsServiceNpcHousehold)
            {
                if (!leader.SimDescription.HasActiveRole)
                {
                    if (venue == MetaAutonomyVenueType.FireStation)
                    {
                        return followers;
                    }
                    // Pets
                    //
                    if (RandomUtil.RandomChance(Lot.ChanceOfBringingPetsToCommunityLot))
                    {
                        foreach (Sim person in leader.Household.Pets)
                        {
                            if (person.IsAvailableAsFollowerForMetaAutonomy(leader) && ((tuning != null) && tuning.AllowSimToFollow(person)))
                            {
                                followers.Add(person);
                            }
                        }
                    }

                    // Humans
                    //
                    if (RandomUtil.RandomChance(Lot.ChanceOfBringingOtherPeopleToCommunityLot))
                    {
                        foreach (Sim person in leader.Household.Sims)
                        {
                            if (person.IsAvailableAsFollowerForMetaAutonomy(leader) && ((tuning != null) && tuning.AllowSimToFollow(person)))
                            {
                                // The exclusion needs all three conditions: teen or younger, an
                                // NPC, and an autonomous trip to a nightlife venue. A
                                // player-controlled teen still comes along.
                                if (!person.SimDescription.TeenOrBelow || !person.IsNPC || !TestIsAutonomousToNightLifeVenue(Target, Autonomous))
                                {
                                    // No child/teens as nightclub followers.
                                    followers.Add(person);
                                }
                            }
                        }
                    }
                }
            }
            return followers;
        }

        /// <summary>
        /// Venue-independent checks used by the definitions. A residential lot must be one the sim
        /// can treat as home. A selectable sim below autonomy level One never visits autonomously.
        /// The sim must not already be on, or live on, the target. Autonomous visits need a venue
        /// type other than None. NPC teens and younger skip autonomous nightlife trips. A neighbor
        /// of the last player sim at home goes only when given a role.
        /// </summary>
        protected static bool SharedVisitTests(Sim a, Lot target, bool isAutonomous)
        {
            if (target.IsResidentialLot && !target.CanSimTreatAsHome(a))
            {
                return false;
            }

            if (isAutonomous && a.IsSelectable && AutonomyRestrictions.GetLevel(a.IsHuman) < AutonomyLevel.One)
            {
                return false;
            }

            if (a.LotCurrent == target)
            {
                return false;
            }

            if (a.LotHome == target)
            {
                return false;
            }

            if (isAutonomous && target.GetMetaAutonomyVenueType() == MetaAutonomyVenueType.None)
            {
                return false;
            }

            if (a.IsNPC && a.SimDescription.TeenOrBelow && VisitCommunityLot.TestIsAutonomousToNightLifeVenue(target, isAutonomous))
            {
                return false;
            }

            if (a.IsNeighborOfPlayerWhoIsLastOneAtHome && a.SimDescription.AssignedRole == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Venue-specific checks; a failure may leave a greyed-out tooltip in
        /// greyedOutTooltipCallback.
        /// </summary>
        public static bool SharedVisitVenueTests(Sim a, Lot target, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            float timeOfDayInHours = SimClock.HoursPassedOfDay;
            float minHourOfOperation = 0f;
            float maxHourOfOperation = 0f;
            float minHourOfOperationEmployee = 0f;

            Role role = a.SimDescription.AssignedRole;
            if (role == null || (role.Type & kRoleTypesIgnoringHoursOfOperation) == 0)
            {
                // Lots that report no hours of operation skip the time check.
                if (target.GetHoursOfOperation(ref minHourOfOperation, ref maxHourOfOperation))
                {
                    // Setup some buffer time for Sims who want to stop by.
                    minHourOfOperationEmployee = minHourOfOperation - Bartending.kTimeBeforeVenueOpenWhenAllowedToVisit;
                    // Sims may arrive up to Bartending.kTimeBeforeVenueOpenWhenAllowedToVisit
                    // hours before opening. With hours 10 to 22 and an allowance of 1, the window
                    // runs from 9 to 22. Outside the window, the tooltip shows the real opening
                    // hours, not the widened ones.
                    if (!SimClock.IsTimeBetweenTimes(timeOfDayInHours, minHourOfOperationEmployee, maxHourOfOperation))
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/MapTags/StoreMapTag:HoverText", new object[] { minHourOfOperation, maxHourOfOperation }));
                        return false;
                    }
                }

                // A roller derby venue can be visited only while it is open.
                if (target.CommercialLotSubType == CommercialLotSubType.kEP10_Roller_Derby_League_Venue && !target.IsOpenVenue())
                {
                    return false;
                }
            }

            // The resort closure check applies to every sim, whether or not it has a role.
            if (target.CommercialLotSubType == CommercialLotSubType.kEP9_TheWatersEdge_Resort)
            {
                Sims3.Gameplay.Controllers.ResortManager mgr = target.ResortManager;
                if (mgr != null && mgr.Closed)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Lot/SharedVisitVenueTests:ResortClosed"));
                    return false;
                }
            }

            // Children are refused at sim ponds whatever their role, matching the early return in
            // Run.
            if (target.CommercialLotSubType == CommercialLotSubType.kEP2_CommunitySimPond && a.SimDescription.Child)
            {
                return false;
            }

            return true;
        }

        protected static bool TestIsAutonomousToNightLifeVenue(Lot target, bool isAutonomous)
        {
            // True only for autonomous requests to a lot whose meta autonomy type Bartending
            // counts as nightlife. User-directed visits always give false.
            if (isAutonomous && Bartending.IsVenueNightlifeVenue(target.GetMetaAutonomyType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared by Singleton and NoAdditionalActionsSingleton; the two differ only in the arrival
        /// flag that Run copies.
        /// </summary>
        public class Definition : MetaInteractionScoredByVenue<Sim, Lot, VisitCommunityLot>
        {
            public bool mLookForAutonomousActionsUponArrival = true;

            public Definition()
            {
            }

            public Definition(bool lookForAutonomousActionsUponArrival)
            {
                this.mLookForAutonomousActionsUponArrival = lookForAutonomousActionsUponArrival;
            }

            /// <summary>
            /// Picks the label in this order. First, the work label when the lot is the actor's
            /// active-career lot and working is allowed. Next, the lot's own name for named
            /// non-diving lots. Then a key built from the venue type, such as
            /// "Gameplay/Core/VisitCommunityLot:Diving", if it is localized. Otherwise, the generic
            /// visit label.
            /// </summary>
            protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
            {
                Occupation occupation = actor.Occupation;

                if (occupation != null)
                {
                    if (occupation.ActiveCareerLotID == target.LotId && occupation.IsAllowedToWork())
                    {
                        return Localization.LocalizeString(actor.IsFemale, "Gameplay/Abstracts/RabbitHole/WorkInRabbitHole:InteractionName");
                    }
                }
                string lotName = target.Name;

                // Diving lots are labeled by venue type even when they have a name.
                if (!string.IsNullOrEmpty(lotName) && !target.IsDivingLot)
                {
                    return VisitCommunityLot.LocalizeString(actor.IsFemale, "VisitNamedLot", new object[] { lotName });
                }
                else
                {
                    string venueName = "Gameplay/Core/VisitCommunityLot" + ":" + target.GetMetaAutonomyVenueType().ToString();
                    if (Localization.HasLocalizationString(venueName))
                    {
                        return Localization.LocalizeString(actor.IsFemale, venueName);
                    }
                    else
                    {
                        return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/VisitLot" + ":" + "VisitLot");
                    }
                }
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The shared tests run first, so a failure there leaves greyedOutTooltipCallback
                // untouched.
                if (!SharedVisitTests(a, target, isAutonomous))
                {
                    return false;
                }

                if (!SharedVisitVenueTests(a, target, ref greyedOutTooltipCallback))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Used for dates: Test always passes and Run gives it an empty follower list. Its label
        /// has no generic fallback when the venue-type key is missing.
        /// </summary>
        private sealed class DateDefinition : MetaInteractionScoredByVenue<Sim, Lot, VisitCommunityLot>
        {

            protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
            {
                string lotName = target.Name;

                if (!string.IsNullOrEmpty(lotName))
                {
                    return VisitCommunityLot.LocalizeString(actor.IsFemale, "VisitNamedLot", new object[] { lotName });
                }
                else
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/VisitCommunityLot" + ":" + target.GetMetaAutonomyVenueType().ToString());
                }
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

    }

    /// <summary>
    /// A dive lot visit runs the same Run, with arrival actions turned off through
    /// DiveLotDefintion.
    /// </summary>
    public class VisitDiveLot : VisitCommunityLot
    {
        public static readonly InteractionDefinition DiveLotSingleton = new DiveLotDefintion();

        public class DiveLotDefintion : Definition
        {
            public DiveLotDefintion()
                : base(false)
            {
            }
        }
    }
}
