/*
 * Static yes/no predicates that decide whether pet, horse, unicorn, alien and performance-career
 * social interactions are offered or succeed between an actor and a target. Every test except the
 * box-stall helper shares one signature: the two sims, the topic, whether the request is
 * autonomous, and a ref tooltip callback that some tests fill with a localized message just before
 * returning false. The tests mostly read buffs, motives, relationships, households and postures
 * without changing them. CleanHoovesProceduralTest builds on IsTargetNotWildHorseOrNPCUnicorn, and
 * TestHorseWooHoo relies on GetClosestAvailableBoxStallForWooHoo. FeedTreatRejectChance and
 * MindControlSuccessTest roll random numbers, so repeated calls with the same sims can disagree.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using System;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialTest
    {
        /// <summary>
        /// Runs the wild-horse and NPC-unicorn filter first and passes its own arguments through.
        /// Targets that fail that filter are rejected with no tooltip. Only targets that pass it
        /// reach the HygenicHooves check, which is the one case here that sets a tooltip naming the
        /// target.
        /// </summary>
        public static bool CleanHoovesProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (IsTargetNotWildHorseOrNPCUnicorn(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
            {
                if (target.BuffManager.HasElement(BuffNames.HygenicHooves))
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(target.IsFemale, "Gameplay/Actors/Sim/CleanHooves:AlreadyHasHygenicHooves", new object[] { target }));
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads only the target's Hygiene motive. The comparison is strict, so a value exactly at
        /// kCleanHoovesSmellyOrStinkyThreshold counts as clean enough and returns false.
        /// </summary>
        public static bool TargetHorseIsSmellyOrStinky(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (target.Motives.GetValue(CommodityKind.Hygiene) < PetSocialTunables.kCleanHoovesSmellyOrStinkyThreshold)
            {
                return true;
            }
            return false;
        }

        public static bool CalmDownHorseProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            BuffManager m = target.BuffManager;
            // The horse must be Spooked or Panicked. Without either buff there is nothing to calm,
            // and the test rejects it silently.
            if (!m.HasAnyElement(new BuffNames[] { BuffNames.Spooked, BuffNames.Panicked }))
            {
                return false;
            }
            // A horse that is being ridden can be calmed only by its own rider. An unridden target
            // passes this step whoever the actor is.
            if (target.IsInBeingRiddenPosture && !target.IsBeingRiddenBy(actor))
            {
                return false;
            }
            return true;
        }

        public static bool AdoptStrayTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // A null relationship means the two have no recorded relationship, so the adoption is
            // refused before any friendship check.
            Relationship relationship = Relationship.Get(actor, target, false);
            if (relationship == null || !relationship.AreFriends())
            {
                return false;
            }
            // Besides friendship, the target must be a stray and the actor's household must have
            // room for the target's species. The species check is made last, so a full household
            // only blocks strays that are already friends.
            if (target.IsStray && actor.Household.CanAddSpeciesToHousehold(target.SimDescription.Species))
            {
                return true;
            }
            return false;
        }

        public static bool BarkHissAtStrayTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (target.IsStray)
            {
                Relationship relationship = Relationship.Get(actor, target, false);
                // Any one of three conditions allows the bark or hiss: the actor has the
                // AggressivePet trait, there is no relationship, or liking is at or below
                // kBarkHissAtStrayMaxLTR. Because the comparison is <=, liking exactly equal to
                // the maximum still passes. Non-strays always fail.
                if (actor.TraitManager.HasElement(TraitNames.AggressivePet) || relationship == null || (relationship != null && relationship.CurrentLTRLiking <= PetSocialTunables.kBarkHissAtStrayMaxLTR))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool PetGroomProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Grooming needs two sims of the same species, and it is refused while either sim is
            // in a being-ridden posture.
            if (actor.SimDescription.Species != target.SimDescription.Species)
            {
                return false;
            }
            else if (actor.IsInBeingRiddenPosture || target.IsInBeingRiddenPosture)
            {
                return false;
            }
            return true;
        }

        public static bool IsTargetNotWildHorse(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return (!WildHorses.IsWildHorse(target));
        }

        public static bool IsTargetInBoxstall(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return (target.Posture is IInBoxStallPosture);
        }

        /// <summary>
        /// Shared filter that rejects wild horses and unicorns from the NPC pool.
        /// CleanHoovesProceduralTest calls it directly.
        /// </summary>
        public static bool IsTargetNotWildHorseOrNPCUnicorn(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return (!WildHorses.IsWildHorse(target) && !OccultUnicorn.IsNPCPoolUnicorn(target));
        }

        public static bool IsTargetWildHorse(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return (WildHorses.IsWildHorse(target));
        }

        public static bool FeedHarvestableHorseIsHungry(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // This test and the next differ only in the wild-horse condition. For a target whose
            // Hunger is below kHungerThreshold, exactly one of the two returns true. When Hunger
            // is at or above the threshold, both return false.
            return target.Motives.GetValue(CommodityKind.Hunger) < Sim.FeedHarvestable.kHungerThreshold && !WildHorses.IsWildHorse(target);
        }

        public static bool FeedHarvestableWildHorseIsHungry(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return target.Motives.GetValue(CommodityKind.Hunger) < Sim.FeedHarvestable.kHungerThreshold && WildHorses.IsWildHorse(target);
        }

        public static bool IsNpcUnicornAndIsHarvestableLifeFruit(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {

            // Both conditions are read from the target, but the fruit is found through the actor's
            // head interaction rather than through the topic.
            if (target.IsNPC && target.IsUnicorn)
            {
                // Only the interaction at the head of the actor's queue is inspected. If that
                // interaction is not a FeedHarvestable, or it feeds something other than
                // LifeFruit, the test fails.
                Sim.FeedHarvestable feedHarvestable = actor.InteractionQueue.GetHeadInteraction() as Sim.FeedHarvestable;
                if (feedHarvestable != null && feedHarvestable.Harvestable is Objects.FoodObjects.LifeFruit)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool AdoptWildHorseProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The checks run in a fixed order. A non-wild target is refused silently. A sim who
            // fails both the riding-skill check and the household-capacity check sees only the
            // riding-skill tooltip.
            if (!WildHorses.IsWildHorse(target))
            {
                return false;
            }
            else if (!RidingSkill.CanAdoptWildHorse(actor.SimDescription))
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/AdoptWildHorse:GreyedOutTooltipRidingSkillTooLow", new object[] { actor, target }));
                return false;
            }
            else if (!actor.Household.CanAddSpeciesToHousehold(target.SimDescription.Species))
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/AdoptWildHorse:GreyedOutTooltipTooManyFamilyMembers", new object[] { actor, target }));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Searches the box stalls on the target's current lot for one the pair can use. If the
        /// target is already the only occupant of a stall, that stall is returned at once without
        /// any route planning, even when a shorter stall was found earlier in the loop. Returns
        /// null when no stall is both usable and reachable.
        /// </summary>
        public static IBoxStall GetClosestAvailableBoxStallForWooHoo(Sim actor, Sim target)
        {
            IBoxStall boxStall = null;
            // Starting at float.MaxValue means the first stall with a successful route always
            // replaces the initial null.
            float routeLengthInMeters = float.MaxValue;
            foreach (IBoxStall stall in target.LotCurrent.GetObjects<IBoxStall>())
            {
                if (stall.HorseIsSoleOccupant(target))
                {
                    return stall;
                }

                // A stall that is in use is skipped unless the actor is its only occupant.
                if (stall.InUse && !stall.HorseIsSoleOccupant(actor))
                {
                    continue;
                }

                // The route is planned for the target, not the actor. It aims at a radial range of
                // up to 10 units around the stall's position and is limited to the stall's lot and
                // room. A stall whose plan fails is skipped.
                Route route = target.CreateRoute();
                RoutePlanResult routePlanResult = route.PlanToPointRadialRange(stall.Position, 0f, 10f, stall.ForwardVector, 3.14159274f, RouteDistancePreference.PreferShortestDistance, RouteOrientationPreference.None, stall.LotCurrent.LotId, new int[]
                {
                    stall.RoomId
                });
                if (!routePlanResult.Succeeded())
                {
                    continue;
                }

                float num = route.GetRouteLength();
                // The comparison is strict, so on a tie the earlier stall is kept. For example,
                // route lengths of 12, 8 and 8 select the second stall.
                if (num < routeLengthInMeters)
                {
                    boxStall = stall;
                    routeLengthInMeters = num;
                }
            }
            return boxStall;
        }

        public static bool TestHorseWooHoo(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // CanTryForBaby may set the tooltip through the shared ref. When it passes, a box
            // stall must also be found, and the route planning in the helper runs on every call.
            if (Pregnancy.CanTryForBaby(actor, target, ref greyedOutTooltipCallback))
            {
                return GetClosestAvailableBoxStallForWooHoo(actor, target) != null;
            }
            return false;
        }

        public static bool UnicornCurseTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Disallowed buffs on the target reject silently. That check comes before the
            // magic-point check, so the out-of-magic tooltip appears only for targets that could
            // otherwise be cursed.
            if (target.BuffManager.HasAnyElement(PetSocialTunables.kUnicornCurseDisallowBuffs))
            {
                return false;
            }

            if (!OccultUnicorn.UnicornMagicPointTest(actor.SimDescription))
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:UnicornOutOfMagic", new object[] { actor }));
                return false;
            }

            return true;
        }

        public static bool UnicornBlessTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Uses the same two-step order as UnicornCurseTest, but with the bless list of
            // disallowed buffs.
            if (target.BuffManager.HasAnyElement(PetSocialTunables.kUnicornBlessDisallowBuffs))
            {
                return false;
            }

            if (!OccultUnicorn.UnicornMagicPointTest(actor.SimDescription))
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:UnicornOutOfMagic", new object[] { actor }));
                return false;
            }

            return true;
        }

        public static bool UnicornCureTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {

            // The buff list is chosen by species: humans are checked against
            // kUnicornCureHumanBuffs and everyone else against kUnicornCurePetBuffs. A target with
            // no buff from the relevant list has nothing to cure and is rejected without a
            // tooltip.
            if (target.IsHuman)
            {
                if (!target.BuffManager.HasAnyElement(PetSocialTunables.kUnicornCureHumanBuffs))
                {
                    return false;
                }
            }
            else
            {
                if (!target.BuffManager.HasAnyElement(PetSocialTunables.kUnicornCurePetBuffs))
                {
                    return false;
                }
            }

            // The magic-point check runs only after a curable buff has been found.
            if (!OccultUnicorn.UnicornMagicPointTest(actor.SimDescription))
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim:UnicornOutOfMagic", new object[] { actor }));
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool UnicornInviteTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The target must be a unicorn and also belong to the NPC pool. Any other target is
            // refused silently.
            if (!target.IsUnicorn)
            {
                return false;
            }

            if(!OccultUnicorn.IsNPCPoolUnicorn(target))
            {
                return false;
            }

            Relationship relationship = actor.GetRelationship(target, false);
            // A missing relationship, or liking below kUnicornMinLtrForInvite, rejects the invite
            // with no tooltip.
            if (relationship == null || !(relationship.CurrentLTRLiking >= PetSocialTunables.kUnicornMinLtrForInvite))
            {
                return false;
            }

            if (!actor.Household.CanAddSpeciesToHousehold(target.SimDescription.Species))
            {
                // Unlike the other tooltips here, this one uses the overload without a gender flag
                // and passes no format arguments.
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Ui/Caption/MovingDialog:TooManyPets", new object[0]));
                return false;
            }

            return true;
        }

        public static bool UnicornInviteAcceptProcTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            int num = 0;

            // Walks the pets in the actor's household. Pets with no relationship to the actor are
            // ignored.
            foreach (Sim sim in actor.Household.Pets)
            {
                Relationship relationship = actor.GetRelationship(sim, false);
                if (relationship != null)
                {
                    // Any counted pet with negative liking ends the test with false at once. This
                    // happens before the skill check below, so a maxed WildlifeFriend skill cannot
                    // override it.
                    if (relationship.CurrentLTRLiking < 0f)
                    {
                        return false;
                    }
                    // Pets are compared by LTR score rather than by LTR type, so any relationship
                    // scoring at least as high as BestFriend counts.
                    int score = LTRData.Get(LongTermRelationshipTypes.BestFriend).Score;
                    if (LTRData.Get(relationship.CurrentLTR).Score >= score)
                    {
                        num++;
                        // The loop returns as soon as the count reaches
                        // kUnicornMinBfPetsForInvite. Pets later in the list are never examined.
                        // For example, with a minimum of 2, two best-friend pets listed first give
                        // true even if a third pet has negative liking.
                        if (num >= PetSocialTunables.kUnicornMinBfPetsForInvite)
                        {
                            return true;
                        }
                    }
                }
            }

            // If not enough best-friend pets were found, a WildlifeFriend skill at its maximum
            // level is accepted instead.
            Skill skill = actor.SkillManager.GetElement(SkillNames.WildlifeFriend);
            if (skill != null && skill.ReachedMaxLevel())
            {
                return true;
            }

            return false;
        }

        public static bool DoesActorKnowAUnicorn(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Scans every relationship the actor has and succeeds on the first other sim who is a
            // unicorn. The target itself plays no part.
            foreach (Relationship relationship in actor.SocialComponent.Relationships)
            {
                SimDescription otherSimDescription = relationship.GetOtherSimDescription(actor.SimDescription);
                if(otherSimDescription != null && otherSimDescription.IsUnicorn)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool BrushPetTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Only autonomous brushing of cats is limited. A cat with fewer hairballs than
            // kMinAmountHairballForBrush is not brushed autonomously. Requests that are not
            // autonomous, non-cats, and cats without a CatManager all pass.
            if (isAutonomous && target.IsCat)
            {
                CatManager catManager = target.SimDescription.CatManager;
                if(catManager != null && catManager.HairballCount < CatManager.kMinAmountHairballForBrush)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsRaccoonHungryTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The comparison is inclusive, so Hunger exactly at
            // kHungerThresholdForHigherChanceBite counts as hungry.
            return target.Motives.GetValue(CommodityKind.Hunger) <= Raccoon.kHungerThresholdForHigherChanceBite;
        }

        public static bool IsTargetAMailCarrier(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if(target.Service is IMailCarrier)
            {
                return true;
            }
            return false;
        }

        public static bool CheckTackle(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Passes when the actor is a kitten or puppy, or when the target's age is exactly
            // Child. The actor's age and the target's age are checked independently.
            return (actor.IsKitten || actor.IsPuppy || target.SimDescription.Age == CASAgeGenderFlags.Child);
        }

        /// <summary>
        /// A true result means the treat is rejected. Because of short-circuit evaluation, each
        /// random roll happens only when its hunger condition holds. A skittish pet above both
        /// hunger levels can therefore get two chances to reject.
        /// </summary>
        public static bool FeedTreatRejectChance(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            float value = target.Motives.GetValue(CommodityKind.Hunger);

            if ((value > PetSocialTunables.kFeedTreatHungerLevelCanRejectIfFull) && RandomUtil.RandomChance(PetSocialTunables.kFeedTreatChanceRejectIfFull))
            {
                return true;
            }

            if(target.HasTrait(TraitNames.SkittishPet) && (value > PetSocialTunables.kFeedTreatHungerLevelCanRejectSkittish) && RandomUtil.RandomChance(PetSocialTunables.kFeedTreatChanceRejectSkittish))
            {
                return true;
            }

            return false;
        }

        public static bool LeadHorseLHSTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Passes when the target has any one of the four tiredness or hunger buffs listed.
            return target.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.TiredPet, BuffNames.ExhaustedPet, BuffNames.VeryHungryPet, BuffNames.StarvingPet });
        }

        public static bool AskToBringInNewspaperProcTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Both sims must share the actor's home lot and both must be at home. These failures
            // return false without a tooltip.
            Lot lotHome = actor.LotHome;
            if(lotHome == null)
            {
                return false;
            }
            else if (lotHome != target.LotHome)
            {
                return false;
            }
            else if(!actor.IsAtHome || !target.IsAtHome)
            {
                return false;
            }

            INewspaper[] newspaperObjs = lotHome.GetObjects<INewspaper>();
            bool foundUnclaimedNewspaper = false;
            foreach(INewspaper r in newspaperObjs)
            {
                // A newspaper counts only if it has no parent, is not in any inventory and is not
                // in use. The first such paper ends the search.
                if(r.Parent == null && !r.InInventory && !r.InUse)
                {
                    foundUnclaimedNewspaper = true;
                    break;
                }
            }

            if (!foundUnclaimedNewspaper)
            {
                // This tooltip is set only when the home checks passed but no free newspaper was
                // found.
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Miscellaneous/Newspaper/BringInNewspaper:NoNewspaperGrayedOutTooltip"));
            }
            return foundUnclaimedNewspaper;
        }

        public static bool RubBellyProcTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Belly rubs need one human and one dog-species sim, in either role.
            if(actor.IsHuman && target.IsADogSpecies)
            {
                return true;
            }
            else if (target.IsHuman && actor.IsADogSpecies)
            {
                return true;
            }
            return false;
        }

        public static bool PetOnFloorProcTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // If either sim is in a PetSurfacePosture that reports it can be petted on a surface,
            // this floor version is refused. Sims in any other posture pass this check.
            PetSurfacePosture petPosture = actor.Posture as PetSurfacePosture;
            if (petPosture != null && petPosture.ICanBePetOnSurface)
            {
                return false;
            }

            petPosture = target.Posture as PetSurfacePosture;
            if (petPosture != null && petPosture.ICanBePetOnSurface)
            {
                return false;
            }

            return true;
        }

        public static bool PlayWithWallDancerFailureTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // A true result means the toy play fails. That happens when either sim's mood is
            // strictly below kCatToyWallDancerMiniumRequiredMood.
            return (actor.MoodManager.MoodValue < PetSocialTunables.kCatToyWallDancerMiniumRequiredMood || target.MoodManager.MoodValue < PetSocialTunables.kCatToyWallDancerMiniumRequiredMood);
        }

        public static bool MindControlSuccessTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Succeeds at random, with the chance computed from both sims by AlienUtils, so the
            // result varies between calls.
            if (RandomUtil.RandomChance(AlienUtils.GetMindControlSuccessChance(actor, target)))
            {
                return true;
            }
            return false;
        }

        public static bool MindControlTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Only evolved aliens qualify. The first group of checks rejects silently: the target
            // must not be selectable, and both sims must be on the actor's home lot.
            if (actor.SimDescription.IsAlienEvolved)
            {
                if (target.IsSelectable || actor.LotHome != actor.LotCurrent || target.LotCurrent != actor.LotHome)
                {
                    return false;
                }
                else if (target.SimDescription.IsAlien)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/ActorSystems/Alien:MindControlAlienTooltip", new object[] { actor }));
                    return false;
                }
                else if (actor.Motives.GetValue(CommodityKind.AlienBrainPower) < AlienUtils.kMindControlMinBrainPower)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/ActorSystems/Alien:NotEnoughBrainPowerTooltip", new object[] { actor }));
                    return false;
                }
                else if (target.BuffManager.HasElement(BuffNames.Servitude))
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/ActorSystems/Alien:MindControlAlreadyControlledTooltip", new object[] { target }));
                    return false;
                }
                return true;
            }
            return false;
        }

        public static bool ProbeTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Only evolved aliens can probe. An alien target is refused with a tooltip, and any
            // other target passes.
            if (actor.SimDescription.IsAlienEvolved)
            {
                if (target.SimDescription.IsAlien)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/ActorSystems/Alien:ProbeAlienTooltip", new object[] { actor }));
                    return false;
                }
                return true;
            }
            return false;
        }

        public static bool IsTargetSunburnedTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {

            // This test guards against a null BuffManager before asking for Sunburnt.
            return target.BuffManager != null && target.BuffManager.HasElement(BuffNames.Sunburnt);
        }

        public static bool IsNotEP4(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Passes only when GameUtils does not report EP4 as installed.
            return !GameUtils.IsInstalled(ProductVersion.EP4);
        }

        public static bool CanTalkAboutVocalSkills(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The actor's occupation must be a SingerCareer at or above
            // kTalkAboutVocalSkillsUnlockLevel. Any other occupation fails.
            SingerCareer singerCareer = actor.Occupation as SingerCareer;
            if (singerCareer != null && singerCareer.Level >= SingerCareer.kTalkAboutVocalSkillsUnlockLevel)
            {
                return true;
            }
            return false;
        }

        public static bool CanSellAlbum(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            SingerCareer singerCareer = actor.Occupation as SingerCareer;
            // Selling to a member of the actor's own household is refused before the career level
            // is checked.
            if (target.Household.Contains(actor.SimDescription))
            {
                return false;
            }

            if (singerCareer != null && singerCareer.Level >= SingerCareer.kSellAlbumUnlockLevel)
            {
                return true;
            }
            return false;
        }

        public static bool TestCancelSteadyGig(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Passes only when the actor has a performance career that holds a steady gig owned by
            // the target.
            if (actor.OccupationAsPerformanceCareer != null && actor.OccupationAsPerformanceCareer.TryToGetSteadyGigOwnedBySim(target) != null)
            {
                return true;
            }
            return false;
        }

        public static bool TestCanBoastAboutBullriding(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return (actor.BuffManager.HasElement(BuffNames.ConqueredTheBull));
        }

        public static bool TestCanBoastAboutWinningEatingContest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            BuffManager buffManager = actor.BuffManager;
            if (buffManager != null)
            {
                // Having the Winner buff is not enough on its own.
                BuffInstance buff = buffManager.GetElement(BuffNames.Winner);
                // Check if the "Winner" buff came from winning the eating contest (Origin)
                if (buff != null && buff.BuffOrigin == Origin.FromWinningEatingContest)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
