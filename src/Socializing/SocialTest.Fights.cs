/*
 * Decides whether particular social interactions are available for an actor and a target. Each
 * public test has the same signature and returns a bool built from lot contents, buffs, traits,
 * ages, skills, careers, topics and relationships. The fight, slap and yell tests layer
 * trait-based refusals on top of liking thresholds from SocialComponent. Several tests pass the
 * ref tooltip callback on to Pregnancy, CanGetMarriedNow or shared helpers, so a reason set there
 * reaches the caller. TestJetPackWooHoo writes a tooltip itself. The methods only read game state
 * and share no fields, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Controllers;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace.RouteDestinations;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Tutorial;


using Sims3.UI.CAS;
using TraitNames = Sims3.Gameplay.ActorSystems.TraitNames;



namespace Sims3.Gameplay.Socializing
{
    public partial class SocialTest
    {
        /// <summary>
        /// Passes only on a residential lot and when IsActorInSameHouseholdOrHasLikingWithTarget
        /// accepts the pair; that helper gets the tooltip callback by ref, so any message it sets
        /// reaches the caller. The lot check runs first, so on a non-residential lot the helper is
        /// never called.
        /// </summary>
        public static bool TestRequestCleanUp(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!actor.LotCurrent.IsResidentialLot)
            {
                return false;
            }
            if (!IsActorInSameHouseholdOrHasLikingWithTarget(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Three homework checks run in order, each guarding the next dereference: no school, no
        /// homework object, or homework already complete each yield false before the
        /// household-or-liking check is reached.
        /// </summary>
        public static bool TestRequestDoYourHomework(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (target.School == null)
            {
                return false;
            }
            if (target.School.OwnersHomework == null)
            {
                return false;
            }
            if (target.School.OwnersHomework.IsComplete())
            {
                return false;
            }
            if (!IsActorInSameHouseholdOrHasLikingWithTarget(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires the target to have a school that reports it is allowed to work, then the shared
        /// household-or-liking check; a target with no school fails without the helper being
        /// called.
        /// </summary>
        public static bool TestRequestGoToSchool(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (target.School == null)
            {
                return false;
            }
            if (!target.School.IsAllowedToWork())
            {
                return false;
            }
            if (!IsActorInSameHouseholdOrHasLikingWithTarget(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fails for a target whose skill count is zero; one skill at any level is enough to go on
        /// to the household-or-liking check.
        /// </summary>
        public static bool TestPracticeYourSkills(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (target.SkillManager.NumSkillsSimHas == 0)
            {
                return false;
            }
            if (!IsActorInSameHouseholdOrHasLikingWithTarget(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Close relatives are ruled out first, through the target's genealogy compared with the
        /// actor's. After that both Sims need at least one of the two juiced buffs: an actor with
        /// ABitJuiced and a target with SuperJuiced passes, while a target with neither fails.
        /// </summary>
        public static bool TestJuicedLeapIntoArms(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Genealogy targetGene = target.Genealogy;
            Genealogy actorGene = actor.Genealogy;
            bool flag = targetGene.IsSufficientlyRelatedToRuleOutRomance(actorGene);
            if (flag)
            {
                return false;
            }
            bool actorHasJuiced = actor.BuffManager.HasElement(BuffNames.ABitJuiced) | actor.BuffManager.HasElement(BuffNames.SuperJuiced);
            bool targetHasJuiced = target.BuffManager.HasElement(BuffNames.ABitJuiced) | target.BuffManager.HasElement(BuffNames.SuperJuiced);
            if (actorHasJuiced && targetHasJuiced)
            {               
                return true;
            }
            return false;
        }

        /// <summary>
        /// Depends only on the actor carrying the NewIdentity buff; target, topic and autonomy play
        /// no part.
        /// </summary>
        public static bool TestGreetNewIdentity(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.BuffManager.HasElement(BuffNames.NewIdentity))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs at least one double bed anywhere on the actor's current lot plus the actor's
        /// romance check against the target; the count comes first, so a lot without a double bed
        /// never reaches CanGetRomantic.
        /// </summary>
        public static bool TestWooHoo(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.LotCurrent.CountObjects<IBedDouble>() != 0u && actor.CanGetRomantic(target, true);
        }

        /// <summary>
        /// Checks run in order: the common jetpack test, then the actor's Future skill level
        /// against kFutureSkillRequiredJetpackWoohoo, then a search for room to place the
        /// fly-around jig, then romance. Only the space check writes a tooltip, so a reason is
        /// shown only when the Sims get that far but lack room.
        /// </summary>
        public static bool TestJetPackWooHoo(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!Sims3.Gameplay.Objects.Jetpack.JetpackTestCommon(actor, target))
            {
                return false;
            }
            // Check minimum skill level                      
            if (actor.SkillManager.GetSkillLevel(SkillNames.Future) < SocialTest.kFutureSkillRequiredJetpackWoohoo)
            {
                return false;
            }
            SocialJig socialJig = null;
            // socialJig starts null and is filled by ref; here only the returned success flag
            // decides the result.
            if (!Sims3.Gameplay.Objects.Jetpack.CheckSpaceForFlyAroundJig(actor, target, ref socialJig, true, true))
            {
                // The localized message takes the target as its parameter, so the text can refer
                // to that Sim.
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/EP11/Jetpack:NotEnoughSpace", new object[] { target }));
                return false;
            }
            return actor.CanGetRomantic(target, true);
        }

        /// <summary>
        /// Same as TestWooHoo with one more gate: the actor must carry the HerbCinnamon buff,
        /// tested before the bed count.
        /// </summary>
        public static bool TestSpicyWooHoo(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!actor.BuffManager.HasElement(BuffNames.HerbCinnamon))
            {
                return false;
            }
            return actor.LotCurrent.CountObjects<IBedDouble>() != 0u && actor.CanGetRomantic(target, true);
        }

        /// <summary>
        /// Combines the juiced leap rules with the bed rule: no close relatives, a double bed on
        /// the actor's lot, and a juiced buff on both Sims. Without a double bed the buffs are
        /// never read and the result is false.
        /// </summary>
        public static bool TestJuicedWooHoo(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Genealogy targetGene = target.Genealogy;
            Genealogy actorGene = actor.Genealogy;
            bool flag = targetGene.IsSufficientlyRelatedToRuleOutRomance(actorGene);
            if (flag)
            {
                return false;
            }
            if (actor.LotCurrent.CountObjects<IBedDouble>() != 0u)
            {
                bool actorHasJuiced = actor.BuffManager.HasElement(BuffNames.ABitJuiced) | actor.BuffManager.HasElement(BuffNames.SuperJuiced);
                bool targetHasJuiced = target.BuffManager.HasElement(BuffNames.ABitJuiced) | target.BuffManager.HasElement(BuffNames.SuperJuiced);
                if (actorHasJuiced && targetHasJuiced)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses a pet house in place of a double bed; the count must be nonzero before
        /// Pregnancy.CanTryForBaby runs, and that call gets the tooltip callback so its reason can
        /// be shown.
        /// </summary>
        public static bool TestPetWooHoo(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.LotCurrent.CountObjects<IPetHouse>() != 0u && Pregnancy.CanTryForBaby(actor, target, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Never offered autonomously, so only a player-directed choice can pass. The lot null
        /// check guards the bed count that follows; once a double bed is found, the pregnancy rules
        /// decide and may set the tooltip.
        /// </summary>
        public static bool TestTryForBaby(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (isAutonomous)
            {
                return false;
            }
            if (actor.LotCurrent == null)
            {
                return false;
            }
            if (actor.LotCurrent.CountObjects<IBedDouble>() == 0u)
            {
                return false;
            }
            return Pregnancy.CanTryForBaby(actor, target, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Player-only like TestTryForBaby; passes when the container of the actor's current
        /// posture implements IVibratingBed, so the actor must already be in such a bed.
        /// </summary>
        public static bool TestCanVibrateBed(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (isAutonomous)
            {
                return false;
            }
            if (actor.Posture.Container is IVibratingBed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans athletic objects on the actor's lot and passes at the first one that can train a
        /// Sim, provided the target is on a non-residential lot, on a greeted lot, or at home. An
        /// empty array returns false before the loop.
        /// </summary>
        public static bool TestTrainSim(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            IGameObject[] objects = actor.LotCurrent.GetObjects<AthleticGameObject>();
            if (objects.Length == 0)
            {
                return false;
            }
            foreach (AthleticGameObject athleticGameObject in objects)
            {
                // The target condition does not depend on the object, so it only matters once some
                // object reports it can train.
                if (athleticGameObject.CanObjectTrainSim() && (!target.LotCurrent.IsResidentialLot || target.IsOnAGreetedLot || target.IsAtHome))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Blocked only while the target has the AwesomeParty buff; every other case passes.
        /// </summary>
        public static bool TestWoo(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (target.BuffManager.HasElement(BuffNames.AwesomeParty))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Depends only on the actor's WentToLocation buff.
        /// </summary>
        public static bool TestTalkAboutTrip(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
                    if (actor.BuffManager.HasElement(BuffNames.WentToLocation))
                    {
                        return true;
                    }
                    return false;
        }

        /// <summary>
        /// Depends only on the actor's ImKindOfABigDeal buff.
        /// </summary>
        public static bool TestTalkAboutTour(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.BuffManager.HasElement(BuffNames.ImKindOfABigDeal))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// All three must hold, evaluated left to right: the pair are strangers, the actor's
        /// Charisma skill is visible to the player, and TestCharismaGreets passes; the last also
        /// gets the tooltip callback.
        /// </summary>
        public static bool TestCharmingIntro(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return Relationship.AreStrangers(actor, target) && actor.SkillManager.IsPlayerVisible(SkillNames.Charisma) && TestCharismaGreets(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Shares AnyChildrenInTheRoom with TestCooOverChildren, so both topics become available
        /// under the same condition.
        /// </summary>
        public static bool TestComplainAboutChildren(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return AnyChildrenInTheRoom(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        public static bool TestCooOverChildren(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return AnyChildrenInTheRoom(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Allowed only when the two are not blood related.
        /// </summary>
        public static bool TestCriticizeFamily(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return !actor.Genealogy.IsBloodRelated(target.Genealogy);
        }

        /// <summary>
        /// Walks the Sims on the actor's lot and passes at the first child-or-younger Sim whose
        /// room id matches the actor's; the target and the other parameters play no part.
        /// </summary>
        private static bool AnyChildrenInTheRoom(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            foreach (Sim sim in actor.LotCurrent.GetSims())
            {
                if (sim.SimDescription.ChildOrBelow && sim.RoomId == actor.RoomId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Passes when LotManager reports the actor's room id as outside;
        /// TestComplainAboutBeingStuckInside below is its exact negation, so for any room exactly
        /// one of the two holds.
        /// </summary>
        public static bool TestEnthuseAboutOutdoors(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return LotManager.RoomIdIsOutside(actor.RoomId);
        }

        public static bool TestComplainAboutBeingStuckInside(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return !LotManager.RoomIdIsOutside(actor.RoomId);
        }

        /// <summary>
        /// Needs at least one Pool object on the actor's lot.
        /// </summary>
        public static bool TestExpressFearOfSwimming(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.LotCurrent.CountObjects<Pool>() != 0u;
        }

        /// <summary>
        /// Needs at least one painting on the actor's lot.
        /// </summary>
        public static bool TestComplainAboutArt(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.LotCurrent.CountObjects<IPainting>() != 0u;
        }

        /// <summary>
        /// Needs at least one fishing spot on the actor's lot.
        /// </summary>
        public static bool TestEnthuseAboutFishing(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.LotCurrent.CountObjects<FishingSpot>() != 0u;
        }

        /// <summary>
        /// Any residential lot qualifies; no dishes are counted.
        /// </summary>
        public static bool TestComplainAboutDirtyDishes(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.LotCurrent.IsResidentialLot;
        }

        /// <summary>
        /// Passes on a park lot or on a lot whose meta autonomy type is Pool; any other lot fails.
        /// </summary>
        public static bool TestComplainAboutOutdoors(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.LotCurrent.IsPark)
            {
                return true;
            }
            if (actor.LotCurrent.GetMetaAutonomyType == Lot.MetaAutonomyType.Pool)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the net worth of the household that owns the actor's current lot, not the actor's
        /// own household. A net worth of 15000 or less passes; a lot with no household fails on the
        /// null check.
        /// </summary>
        public static bool TestComplainAboutPoorHouse(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.LotCurrent != null && actor.LotCurrent.Household != null && actor.LotCurrent.Household.NetWorth() <= 15000;
        }

        /// <summary>
        /// Mirror of TestComplainAboutPoorHouse with a floor of 55000; a worth between the two
        /// bounds, such as 30000, passes neither, so at most one of the two topics is available on
        /// a lot.
        /// </summary>
        public static bool TestEnthuseAboutPoshHouse(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.LotCurrent != null && actor.LotCurrent.Household != null && actor.LotCurrent.Household.NetWorth() >= 55000;
        }

        /// <summary>
        /// Counts Sim objects on the lot: five or more must be present while the lot's household
        /// has fewer than five members. Seven Sims on a lot owned by a household of three passes; a
        /// household of five never passes however many visit.
        /// </summary>
        public static bool TestComplainAboutAllThePeople(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.LotCurrent.CountObjects<Sim>() >= 5u && actor.LotCurrent.Household != null && actor.LotCurrent.Household.Sims.Count < 5;
        }

        /// <summary>
        /// Passes while the actor's TraitAthletic commodity value is below zero.
        /// </summary>
        public static bool TestExpressNeedForExercise(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.Autonomy.Motives.GetValue(CommodityKind.TraitAthletic) < 0f;
        }

        /// <summary>
        /// Passes only while the actor is in a negative mood; TestPredictThingsWillGoWrong is its
        /// negation.
        /// </summary>
        public static bool TestComplainAboutLife(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.MoodManager.IsInNegativeMood;
        }

        /// <summary>
        /// Offered to any actor who is not a fairy.
        /// </summary>
        public static bool TestComplainAboutFairy(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return !actor.SimDescription.IsFairy;
        }

        public static bool TestPredictThingsWillGoWrong(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return !actor.MoodManager.IsInNegativeMood;
        }

        /// <summary>
        /// Fury-fueled fights: neither Sim may be an imaginary friend in non-real form, the two
        /// must share an age band, and the actor must carry FistsofFury.
        /// </summary>
        public static bool TestFightFury(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            
                    OccultImaginaryFriend imaginaryFriend;          
                    // TryGetOccultFromSim must succeed before IsReal is read; a Sim without that
                    // occult passes this check.
                    if ((OccultImaginaryFriend.TryGetOccultFromSim(actor, out imaginaryFriend )) && (!imaginaryFriend.IsReal))
                        {
                            return false;
                        }

                    OccultImaginaryFriend imaginaryFriend2;
                    if ((OccultImaginaryFriend.TryGetOccultFromSim(target, out imaginaryFriend2)) && (!imaginaryFriend2.IsReal))
                    {
                        return false;
                    }
                   
            // The nested test passes only when both are teen-or-below or both are
            // young-adult-or-above. For a teen actor and an adult target the outer condition holds
            // because the target is not teen-or-below, and the inner one fails because the actor
            // is not young-adult-or-above, so the result is false.
            if (!actor.SimDescription.TeenOrBelow || !target.SimDescription.TeenOrBelow)
            {
                if (!actor.SimDescription.YoungAdultOrAbove || !target.SimDescription.YoungAdultOrAbove )
                {
                    return false;
                }
            }
           
            if (actor.BuffManager.HasElement(BuffNames.FistsofFury))
            {
                return true;
            }       
            return false;
        }

        /// <summary>
        /// A fight is never offered while TestBarBrawl accepts the same pair, so at most one of the
        /// two is available. Next come the imaginary-friend and age-band rules shared with
        /// TestFightFury. An actor with FistsofFury passes at that point without the burglar, riot,
        /// liking or family checks. The remaining rules split on whether the target is a burglar.
        /// </summary>
        public static bool TestFight(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Check to see if the Sim is already bar-brawling
            if (TestBarBrawl(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
            {
                return false;
            }
            OccultImaginaryFriend imaginaryFriend;
            if ((OccultImaginaryFriend.TryGetOccultFromSim(actor, out imaginaryFriend)) && (!imaginaryFriend.IsReal))
            {
                return false;
            }

            OccultImaginaryFriend imaginaryFriend2;
            if ((OccultImaginaryFriend.TryGetOccultFromSim(target, out imaginaryFriend2)) && (!imaginaryFriend2.IsReal))
            {
                return false;
            }

            if (!actor.SimDescription.TeenOrBelow || !target.SimDescription.TeenOrBelow)
            {
                if (!actor.SimDescription.YoungAdultOrAbove || !target.SimDescription.YoungAdultOrAbove)
                {
                    return false;
                }
            }
            if (actor.BuffManager.HasElement(BuffNames.FistsofFury))
            {
                return true;
            }

            // Check for duing a burglary - Target is a burglar
            if ( target.Service as Burglar != null)
            {
                BurglarSituation burglarSituation = ServiceSituation.FindServiceSituationInvolving(target) as BurglarSituation;
                if ((burglarSituation != null && (burglarSituation.HasBeenApprehended || burglarSituation.HasBeenDefeated)) || target.LotCurrent != Household.ActiveHousehold.LotHome)
                {
                    return false;
                }
                if ((actor.IsBrave) || (actor.BuffManager.HasElement(BuffNames.OddlyPowerful) || actor.TraitManager.HasElement(TraitNames.CanApprehendBurglar)))
                {
                        return true;
                 }
                 return false;
            }
            else // not tested for burgulary
            {
                // Check to see if the actor is rioting
                if (actor != null && actor.Autonomy != null && actor.Autonomy.SituationComponent != null && actor.Autonomy.SituationComponent.Situations != null)
                {
                    foreach (Situation situation in actor.Autonomy.SituationComponent.Situations)
                    {
                        ImprovedProtestSituation impSituation = situation as ImprovedProtestSituation;
                        if (impSituation != null)
                        {
                            if (impSituation.Child is ImprovedProtestSituation.Riot)
                            {
                                return true;
                            }
                        }
                    }
                }

                // Check for liking
                Sims3.Gameplay.Socializing.Relationship relationship = Sims3.Gameplay.Socializing.Relationship.Get(actor, target, false);

                // Check for MeanSpirited
                if (actor.HasTrait(TraitNames.MeanSpirited))
                {
                    if (relationship != null)
                    {
                        // Not when actor is in a household with target
                        if ((actor.Household.Contains(target.SimDescription)) && relationship.LTR.Liking >= 0) 
                        {
                            return false;
                        }
                        // Not when actor is in a romantic or platonic relationship with target
                        if (relationship.AreFriendsOrRomantic())
                        {
                            return false;
                        }

                        // Not when they are family
                        if (target.Genealogy.IsParentOrStepParent(actor.Genealogy))
                        {
                            return false;
                        }
                    }
                }
                // Retained base game default settings
                {
                    // Applies to every actor: liking at or above SocialComponent.kFightLikingValue
                    // refuses, as does the parent-or-step-parent relation. With lower liking, or
                    // no relationship, and no such relation, the fight is allowed.
                    if (relationship != null && relationship.LTR.Liking >= SocialComponent.kFightLikingValue)
                    {
                        return false;
                    }
                    // Not when they are family
                    if (target.Genealogy.IsParentOrStepParent(actor.Genealogy))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Follows the same pattern as the non-burglar part of TestFight, but uses kSlapLikingValue
        /// and calls IsParentOrStepParent on the actor's genealogy with the target's. There are no
        /// age, occult, buff or burglar checks.
        /// </summary>
        public static bool TestSlap(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Check for liking
            Sims3.Gameplay.Socializing.Relationship relationship = Sims3.Gameplay.Socializing.Relationship.Get(actor, target, false);

            // Check for MeanSpirited
            if (actor.HasTrait(TraitNames.MeanSpirited))
            {
                if (relationship != null)
                {
                    // Not when actor is in a household with target
                    if ((actor.Household.Contains(target.SimDescription)) && relationship.LTR.Liking >= 0)
                    {
                        return false;
                    }
                    // Not when actor is in a romantic or platonic relationship with target
                    if (relationship.AreFriendsOrRomantic())
                    {
                        return false;
                    }
                    // Not when they are family
                    if (actor.Genealogy.IsParentOrStepParent(target.Genealogy))
                    {
                        return false;
                    }
                }
            }
            // Retained base game default settings
            {
                // Applies to every actor, mean-spirited or not: liking at or above
                // kSlapLikingValue refuses, and a missing relationship sets no limit.
                if (relationship != null && relationship.LTR.Liking >= SocialComponent.kSlapLikingValue)
                {
                    return false;
                }
                // Not when they are family
                if (actor.Genealogy.IsParentOrStepParent(target.Genealogy))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Liking plays no part here: only the parent-or-step-parent relation, asked of the actor's
        /// genealogy, blocks a diva slap.
        /// </summary>
        public static bool TestDivaSlap(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {            
            Sims3.Gameplay.Socializing.Relationship.Get(actor, target, false);

            // Not when they are family
            if (actor.Genealogy.IsParentOrStepParent(target.Genealogy))
            {
                return false;
            }
                        
            return true;
        }

        public static bool TestYellAt(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The trait and buff override is tested before liking, so a mean-spirited or
            // hot-headed actor, or one with PrankedNegative, can yell even at a Sim they like.
            // Otherwise liking at or above kYellAtLikingValue refuses, and a missing relationship
            // allows the yell.
            Sims3.Gameplay.Socializing.Relationship relationship = Sims3.Gameplay.Socializing.Relationship.Get(actor, target, false);

            // Mean-spirited, hot-headed or negatively pranked sims can always yell
            if (actor.HasTrait(TraitNames.MeanSpirited) || actor.HasTrait(TraitNames.HotHeaded) || actor.BuffManager.HasElement(BuffNames.PrankedNegative))
            {
                return true;
            }

            if (relationship != null && relationship.LTR.Liking >= SocialComponent.kYellAtLikingValue)
            {
                return false;
            }
            return true;
        }

        // Test based on whether or not a sim has made another sim their nemesis or positive feelings between them

        public static bool TestDeclareNemesis(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Refuses when the long-term relationship already carries the MakeEnemy interaction
            // bit or is positive; with no relationship, or one that is not positive and lacks that
            // bit, the declaration is allowed.
            Relationship relationship = Sims3.Gameplay.Socializing.Relationship.Get(actor, target, false);
            if (relationship != null)
            {
                if ((relationship.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.MakeEnemy)) || relationship.LTR.IsPositive)
                {
                    return false;
                }
            }
            return true;
        }    

        public static bool TestDeliverOpportunity(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Passes when any opportunity in the actor's list reports itself valid for this
            // target; an empty list gives false.
            foreach (Opportunity current in actor.OpportunityManager.List)
            {
                if (current.IsValid(actor, target))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool TestBabyGender(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // TestBabyGender and TestAskBabyGender call the same Pregnancy check with the
            // arguments swapped: here the target comes first, in TestAskBabyGender the actor does.
            return Pregnancy.CanAskToDetermineBabyGender(target, actor);
        }

        public static bool TestAskBabyGender(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return Pregnancy.CanAskToDetermineBabyGender(actor, target);
        }

        public static bool TestMedicalAdvice(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // All three must hold: the target is pregnant, the actor's occupation is Medical, and
            // its level is at least Medical.LevelToGiveMedicalAdvice; the type test short-circuits
            // before the level is compared.
            return target.SimDescription.IsPregnant && actor.Occupation is Medical && actor.Occupation.Level >= Medical.LevelToGiveMedicalAdvice;
        }

        public static bool TestHavePrivateWedding(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // CanGetMarriedNow runs first with its third argument false and can set the tooltip; a
            // pair that may marry is still refused if either Sim is hosting a party.
            if (!CanGetMarriedNow(actor, target, false, ref greyedOutTooltipCallback))
            {
                return false;
            }
            if ((Party.IsHostAtAParty(actor) || Party.IsHostAtAParty(target)))
            {
                return false;
            }
            return true;
        }

        public static bool TestINamedAStarAfterYou(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Scans the target's active topics for one whose topic key is "NamedStarAfter" and
            // whose parameter is the actor's description, so the target must hold that topic about
            // this actor. The using block disposes the enumerator even on the early return.
            using (IEnumerator<ActiveTopic> enumerator = target.SocialComponent.ActiveTopics.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ActiveTopic current = enumerator.Current;
                    if (current.Data.ActiveTopic == "NamedStarAfter" && current.Parameter == actor.SimDescription)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool TestSpeakAboutOther(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Keeps the talk about a third Sim: the topic's parameter must be neither the target's
            // nor the actor's description.
            return target.SimDescription != topic.Parameter && actor.SimDescription != topic.Parameter;
        }

        public static bool TestTalkAboutCelestialObject(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // GetSkill can return null when the actor lacks Logic, which fails the test before
            // HasDiscoveredObjects is called.
            LogicSkill skill = actor.SkillManager.GetSkill<LogicSkill>(SkillNames.Logic);
            return skill != null && skill.HasDiscoveredObjects();
        }

        public static bool TestTutorSim(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The tutor must be teen or older and the pupil teen or younger, so two teens qualify.
            // The pupil then needs a school and the actor needs Logic at or above
            // LogicSkill.SkillLevelForSchoolTutor; a missing Logic skill gives false.
            if (!actor.SimDescription.TeenOrAbove || !target.SimDescription.TeenOrBelow)
            {
                return false;
            }
            if (target.School != null)
            {
                LogicSkill skill = actor.SkillManager.GetSkill<LogicSkill>(SkillNames.Logic);
                if (skill != null && skill.SkillLevel >= LogicSkill.SkillLevelForSchoolTutor)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
