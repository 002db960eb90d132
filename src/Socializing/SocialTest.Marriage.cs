/*
 * Static predicates that decide whether a social interaction between an actor Sim and a target Sim
 * is offered, most sharing the signature (actor, target, topic, isAutonomous, ref
 * greyedOutTooltipCallback) and returning true when the interaction may run. The marriage group
 * forms a chain: TestProposeMarriage screens relationship and liking and then defers to
 * CanGetMarried, while TestGetMarried and TestGetMarriedUsingArch go through CanGetMarriedNow,
 * which runs CanGetMarried first and then applies household-size limits computed by
 * CountNumDependentsWithSingleParent. CanGetMarriedNow writes the greyed-out tooltip callback, and
 * TestAskToGoInside passes the callback on to TestImpressCelebritySocial; the other tests here do
 * not touch it. The remaining tests read traits, buffs, careers, situations and relationship bits,
 * or roll random chances. HasImminentRomance also changes state, because it removes the buff it
 * tests for.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using static Sims3.Gameplay.ChildAndTeenUpdates.BoardingSchool;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialTest
    {
        /// <summary>
        /// Going steady needs both Sims free of any partner other than each other, and not already
        /// partnered to each other. After checking the live Partner fields, it checks the mini
        /// description records of both Sims, so a partner or marriage recorded there also blocks
        /// the interaction.
        /// </summary>
        public static bool TestProposeGoingSteady(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Sims who are already partners cannot propose going steady again.
            if (actor.Partner == target.SimDescription)
            {
                return false;
            }
            if (actor.Partner != null && actor.Partner != target.SimDescription)
            {
                return false;
            }
            if (target.Partner != null && target.Partner != actor.SimDescription)
            {
                return false;
            }
            // MiniSimDescription.Find looks the record up by id; when it returns null the check is
            // skipped rather than failing the test.
            MiniSimDescription sim = MiniSimDescription.Find(actor.SimDescription.SimDescriptionId);
            if (sim != null)
            {
                if (sim.HasPartner || sim.IsMarried)
                {
                    return false;
                }
            }
            sim = MiniSimDescription.Find(target.SimDescription.SimDescriptionId);
            if (sim != null)
            {
                if (sim.HasPartner || sim.IsMarried)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shared eligibility check for proposing and for the wedding itself, run as a sequence of
        /// early-out rejections that ends in true. It never marries in a university world, rejects
        /// existing or recorded marriages, Ensorcelled Sims, non-Marryable descriptions and
        /// non-playable ghosts, and then checks partnership, the party requirement and household
        /// room. Proposals pass false for requiresParty and party weddings pass true.
        /// </summary>
        public static bool CanGetMarried(Sim actor, Sim target, bool requiresParty)
        {
            if (GameUtils.IsUniversityWorld())
            {
                return false;
            }
            if (actor.Partner != null && actor.Partner != target.SimDescription)
            {
                return false;
            }
            if (target.Partner != null && target.Partner != actor.SimDescription)
            {
                return false;
            }
            // Only the live married flags are tested here; the mini records are checked separately
            // below because they can say married when the live Sims do not.
            if (actor.IsMarried || target.IsMarried)
            {
                return false;
            }
            if (actor.BuffManager.HasElement(BuffNames.Ensorcelled) || target.BuffManager.HasElement(BuffNames.Ensorcelled))
            {
                return false;
            }
            MiniSimDescription sim = MiniSimDescription.Find(actor.SimDescription.SimDescriptionId);
            if (sim != null && sim.IsMarried)
            {
                return false;
            }
            sim = MiniSimDescription.Find(target.SimDescription.SimDescriptionId);
            if (sim != null && sim.IsMarried)
            {
                return false;
            }
            if (!actor.SimDescription.Marryable || !target.SimDescription.Marryable)
            {
                return false;
            }
            // A target who is not the actor's partner may only qualify when the target's home
            // world is not the current world, and even then the target's mini record, if there is
            // one, must name the actor as partner. A non-partner from the current world is always
            // rejected, so on the home world marriage requires being partners first.
            if (target.SimDescription != actor.Partner)
            {
                WorldName currentWorld = GameUtils.GetCurrentWorld();
                if (target.SimDescription.HomeWorld != currentWorld)
                {
                    // A missing mini record lets the visiting target through, because only a
                    // record naming a different partner rejects.
                    sim = MiniSimDescription.Find(target.SimDescription.SimDescriptionId);
                    if ((sim != null) && (sim.PartnerId != actor.SimDescription.SimDescriptionId))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            // With requiresParty set, it is enough for either Sim to be involved in a wedding
            // party; false is returned only when neither is.
            if (requiresParty && !WeddingParty.IsInvolvedInParty(actor) && !WeddingParty.IsInvolvedInParty(target))
            {
                return false;
            }
            // Only the actor's household is checked for room, and only when the two Sims live
            // apart; the target's household is not tested.
            Household household = actor.Household;
            if (household != target.Household)
            {
                if (!household.CanAddSimDescriptionToHousehold(target.SimDescription))
                {
                    return false;
                }
                // A pregnant target is checked for room for two of the target's species in the
                // actor's household rather than one, so the unborn child is counted as well.
                if ((target.SimDescription.Pregnancy != null) && !household.CanAddSpeciesToHousehold(target.SimDescription.Species, 2, true))
                {
                    return false;
                }
            }
            if ((actor.SimDescription.IsGhost && !actor.SimDescription.IsPlayableGhost) || (target.SimDescription.IsGhost && !target.SimDescription.IsPlayableGhost))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts how many humans and pets a household would bring along when it has exactly one
        /// young adult or older human, and reports zero for both otherwise. Each human adds one and
        /// a pregnant human one more; each non-human adds one and a pregnant one one more. For
        /// example one adult, two children and a pregnant teen give 1+2+1 = 4 humans, less the
        /// adult = 3.
        /// </summary>
        private static void CountNumDependentsWithSingleParent(Household household, out int numHumanDependents, out int numPetDependents)
        {
            // The shared NPC household is never counted, so Sims living there add nothing to the
            // limits in CanGetMarriedNow.
            if (household == Household.NpcHousehold)
            {
                numHumanDependents = 0;
                numPetDependents = 0;
                return;
            }
            // Both out parameters must be assigned before any return, so they are set to zero
            // before counting begins.
            numHumanDependents = 0;
            numPetDependents = 0;
            int num = 0;
            foreach (SimDescription description in household.AllSimDescriptions)
            {
                if (description.IsHuman)
                {
                    // Only young adults and older count towards the adult total, but they are
                    // still counted in numHumanDependents until the single adult is subtracted
                    // below.
                    if (description.YoungAdultOrAbove)
                    {
                        num++;
                    }
                    numHumanDependents++;
                    if (description.IsPregnant)
                    {
                        numHumanDependents++;
                    }
                }
                else
                {
                    numPetDependents++;
                    if (description.IsPregnant)
                    {
                        numPetDependents++;
                    }
                }
            }
            // With exactly one adult, that adult is removed from the human count. With zero or two
            // or more adults both counts become zero, so such households put no weight on the size
            // limits.
            if (num == 1)
            {
                numHumanDependents--;
            }
            else
            {
                numHumanDependents = 0;
                numPetDependents = 0;
            }
        }

        /// <summary>
        /// Wraps CanGetMarried with household-size limits for the moment of the wedding. The
        /// dependents of both households are summed against three caps: total of 9 or more, humans
        /// of 7 or more, or more than 6 pets rejects the wedding. For example single parents whose
        /// counts are 3 humans and 4 humans reach 7 and are refused with the tooltip set.
        /// </summary>
        public static bool CanGetMarriedNow(Sim actor, Sim target, bool requiresParty, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            bool flag = CanGetMarried(actor, target, requiresParty);
            if (flag)
            {
                int num;
                int num2;
                int num3;
                int num4;
                // The callback starts as null on every call, so the null test further down always
                // builds a fresh delegate.
                GreyedOutTooltipCallback callback = null;
                {
                    string reason = null;
                    // The first out pair is the actor's humans and pets, the second pair the
                    // target's; the caps below mix them by position.
                    CountNumDependentsWithSingleParent(actor.Household, out num, out num2);
                    CountNumDependentsWithSingleParent(target.Household, out num3, out num4);
                    if (num3 + num4 + num + num2 >= 9)
                    {
                        flag = false;
                    }
                    else if (num + num3 >= 7)
                    {
                        flag = false;
                    }
                    else if (num4 + num2 > 6)
                    {
                        flag = false;
                    }
                    else if (HolographicProjectionSituation.IsSimHolographicallyProjected(target) || HolographicProjectionSituation.IsSimHolographicallyProjected(actor))
                    {
                        flag = false;
                        return flag;
                    }
                    // The tooltip is installed only when the size caps failed; if CanGetMarried
                    // itself failed, the caller's callback is left unchanged.
                    if (!flag)
                    {
                        if (callback == null)
                        {
                            // The localized reason is produced only when the UI invokes the
                            // callback, and it chooses the pregnancy wording if either Sim is
                            // pregnant at that time rather than when the test ran.
                            callback = delegate
                            {
                                if (!actor.SimDescription.IsPregnant && !target.SimDescription.IsPregnant)
                                {
                                    reason = Localization.LocalizeString("Ui/Caption/MovingDialog:TooManySims", new object[0]);
                                }
                                else
                                {
                                    reason = Localization.LocalizeString("Ui/Caption/MovingDialog:TooManySims_Pregnant", new object[0]);
                                }
                                return reason;
                            };
                        }
                        greyedOutTooltipCallback = callback;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Offered only while the actor is outside and the impress-celebrity test fails for the
        /// same pair; the tooltip reference is passed through, so that test may set it.
        /// </summary>
        public static bool TestAskToGoInside(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!actor.IsOutside)
            {
                return false;
            }
            return !TestImpressCelebritySocial(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Proposal test, which only the player can trigger since autonomous requests are refused.
        /// It needs an existing relationship, liking at or above the marriage threshold unless the
        /// actor has the Inappropriate trait, and no Propose bit already set, and then defers to
        /// CanGetMarried without requiring a party.
        /// </summary>
        public static bool TestProposeMarriage(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // A non-robot actor cannot propose to a robot target; a robot actor is not limited by
            // this check.
            if (!actor.IsRobot && target.IsRobot)
            {
                return false;
            }
            if (isAutonomous)
            {
                return false;
            }
            // A null relationship means the two Sims have none yet, and the proposal is then
            // unavailable.
            Relationship relationship = Relationship.Get(actor, target, false);
            if (relationship == null)
            {
                return false;
            }
            if (!actor.TraitManager.HasElement(TraitNames.Inappropriate) && (relationship.LTR.Liking < SocialComponent.LikingThresholdForMarriageAvailability))
            {
                return false;
            }
            // The Propose bit on the long-term relationship blocks a second proposal to the same
            // Sim.
            if (relationship.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.Propose))
            {
                return false;
            }
            return CanGetMarried(actor, target, false);
        }

        /// <summary>
        /// Wedding during a wedding party, so CanGetMarried requires either Sim to be involved in a
        /// party.
        /// </summary>
        public static bool TestGetMarried(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return CanGetMarriedNow(actor, target, true, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Wedding by arch, which goes through the same household caps as the party wedding but
        /// does not need a party.
        /// </summary>
        public static bool TestGetMarriedUsingArch(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return CanGetMarriedNow(actor, target, false, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Rolls a fresh chance on every call, so repeated tests for the same pair can give
        /// different answers.
        /// </summary>
        public static bool RandomFiftyPercentChance(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return RandomUtil.RandomChance(50f);
        }

        public static bool GreatSuccessChance(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return RandomUtil.RandomChance(kGreatSuccessChanceRate);
        }

        /// <summary>
        /// Only Irresistible actors can succeed; those who are also Charismatic roll against the
        /// Charismatic rate instead of the Irresistible rate, and all others fail without a roll.
        /// </summary>
        public static bool SuaveSuccessChance(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.TraitManager.HasElement(TraitNames.Irresistible))
            {
                if (actor.TraitManager.HasElement(TraitNames.Charismatic))
                {
                    return RandomUtil.RandomChance(kSuaveCharismaticSuccessRate);
                }
                return RandomUtil.RandomChance(kSuaveIrresistibleSuccessRate);
            }
            return false;
        }

        /// <summary>
        /// Congratulating on a wedding is offered to anyone except the actor's own partner.
        /// </summary>
        public static bool IsWeddingCongratulationsAvailable(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return !(actor.Partner == target.SimDescription);
        }

        /// <summary>
        /// A Mooch actor asks for food only when neither the Stuffed nor the Meal buff is present.
        /// Age pairing allows teen-or-older with teen-or-older, or a child actor with any target
        /// aged child or older.
        /// </summary>
        public static bool TestMoochFood(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if ((actor.TraitManager.HasElement(TraitNames.Mooch) && !actor.BuffManager.HasElement(BuffNames.Stuffed)) && !actor.BuffManager.HasElement(BuffNames.Meal))
            {
                if ((target.SimDescription.TeenOrAbove && actor.SimDescription.TeenOrAbove) || (target.SimDescription.ChildOrAbove && actor.SimDescription.Child))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The actor must be standing or in a socializing posture. A teen or older actor qualifies
        /// only with the Childish trait, and that result returns before the robot check; for
        /// younger actors an EP11Bot target needs the RoboNannyChip trait.
        /// </summary>
        public static bool TestPlayTag(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!(actor.Posture.Satisfies(CommodityKind.Standing, null) || actor.Posture.Satisfies(CommodityKind.PostureSocializing, null)))
            {
                return false;
            }
            if (actor.SimDescription.TeenOrAbove)
            {
                return actor.TraitManager.HasElement(TraitNames.Childish);
            }
            if (target.IsEP11Bot && !target.TraitManager.HasElement(TraitNames.RoboNannyChip))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike TestPlayTag, this version checks the posture for null before asking about it, and
        /// it places no age or trait limits.
        /// </summary>
        public static bool TestPlayTagServoBot(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!((actor.Posture != null) && (actor.Posture.Satisfies(CommodityKind.Standing, null) || actor.Posture.Satisfies(CommodityKind.PostureSocializing, null))))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Beyond the posture rule, the actor must carry an object implementing IPlayCatchObject in
        /// their inventory.
        /// </summary>
        public static bool TestPlayCatch(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!(actor.Posture.Satisfies(CommodityKind.Standing, null) || actor.Posture.Satisfies(CommodityKind.PostureSocializing, null)))
            {
                return false;
            }
            IPlayCatchObject gameObject = actor.Inventory.Find<IPlayCatchObject>();
            if (gameObject != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A Mooch actor may ask for money only from a target in another household, with the same
        /// age pairing as TestMoochFood. An imaginary friend target that is not yet real is
        /// refused, while a real one or any other Sim passes.
        /// </summary>
        public static bool TestMoochMoney(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.TraitManager.HasElement(TraitNames.Mooch))
            {
                if ((target.SimDescription.TeenOrAbove && actor.SimDescription.TeenOrAbove) || (target.SimDescription.ChildOrAbove && actor.SimDescription.Child))
                {
                    if (actor.Household != target.Household)
                    {
                        OccultImaginaryFriend friend;
                        if (OccultImaginaryFriend.TryGetOccultFromSim(target, out friend) && !friend.IsReal)
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Offered only to an actor in the active household, and only when the target is a burglar
        /// who has been apprehended.
        /// </summary>
        public static bool TestSetBurglarFree(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return ((actor.Household != null) && actor.Household.IsActive) && BurglarSituation.HasBurglarBeenApprehended(target);
        }

        /// <summary>
        /// The result is inverted: it returns false only when the actor is a Political career Sim
        /// at or above the donation level and the target is selectable, and true in every other
        /// case.
        /// </summary>
        public static bool TestCampaignDonation(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Political political = actor.Occupation as Political;
            if (((political != null) && (political.Level >= Political.CampaignDonationLevel)) && target.IsSelectable)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Military graduates from either elementary or high boarding school can salute; other
        /// actors need the CanSalute trait.
        /// </summary>
        public static bool TestSalute(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            BoardingSchoolInfo boardingSchool = actor.SimDescription.BoardingSchool;
            if (boardingSchool != null)
            {
                if ((boardingSchool.GraduatedElementary == BoardingSchoolTypes.Military) || (boardingSchool.GraduatedHigh == BoardingSchoolTypes.Military))
                {
                    return true;
                }
            }
            return actor.HasTrait(TraitNames.CanSalute);
        }

        /// <summary>
        /// Only hippy boarding school graduates, from either level, get the peace-sign salute;
        /// there is no trait fallback.
        /// </summary>
        public static bool TestSalutePeaceSign(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            BoardingSchoolInfo boardingSchool = actor.SimDescription.BoardingSchool;
            return ((boardingSchool != null) && ((boardingSchool.GraduatedElementary == BoardingSchoolTypes.Hippy) || (boardingSchool.GraduatedHigh == BoardingSchoolTypes.Hippy)));
        }

        /// <summary>
        /// Available whenever the actor has any debuff on the stressed mood axis.
        /// </summary>
        public static bool HasWorriesToShare(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.BuffManager.HasDebuffOfAxis(MoodAxis.Stressed);
        }

        /// <summary>
        /// Outside an autograph session any actor is tested for a normal autograph by the career
        /// test. Inside a session the target must not be ignored and must be a seeker or an
        /// interrupted Sim, autonomous signing is limited to the session's maximum distance, and
        /// the career test is asked about an exclusive autograph.
        /// </summary>
        public static bool TestSignAutograph(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            AutographSessionSituation autographSessionSituation = AutographSessionSituation.GetAutographSessionSituation(actor);
            if (autographSessionSituation != null)
            {
                if (autographSessionSituation.IsInIgnoreList(target))
                {
                    return false;
                }
                if (!autographSessionSituation.IsInSeekersList(target) && !autographSessionSituation.IsInInterruptedList(target))
                {
                    return false;
                }
                if (isAutonomous && (actor.GetDistanceToObject(target) > AutographSessionSituation.MaxDistanceForAutonomousSign))
                {
                    return false;
                }
            }
            AutographType type = (autographSessionSituation == null) ? AutographType.Normal : AutographType.Exclusive;
            return Career.SignAutographCareerTest(actor, type);
        }

        /// <summary>
        /// Works only inside a promote-movie session; unlike autographs there is no seekers list,
        /// only the ignore list and the autonomous distance limit, which uses the autograph
        /// session's maximum distance.
        /// </summary>
        public static bool TestPromoteMovie(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            PromoteMovieSituation promoteMovieSituation = PromoteMovieSituation.GetPromoteMovieSituation(actor);
            if (promoteMovieSituation != null)
            {
                if (promoteMovieSituation.IsInIgnoreList(target))
                {
                    return false;
                }
                if (isAutonomous && (actor.GetDistanceToObject(target) > AutographSessionSituation.MaxDistanceForAutonomousSign))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rules as TestPromoteMovie, applied to the actor's hold-audition session.
        /// </summary>
        public static bool TestHoldAudition(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            HoldAuditionSituation holdAuditionSituation = HoldAuditionSituation.GetHoldAuditionSituation(actor);
            if (holdAuditionSituation != null)
            {
                if (holdAuditionSituation.IsInIgnoreList(target))
                {
                    return false;
                }
                if (isAutonomous && (actor.GetDistanceToObject(target) > AutographSessionSituation.MaxDistanceForAutonomousSign))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Free clinic sessions are excluded here even though they are vaccination sessions, and
        /// they are handled by TestDiagnose. The target must be unignored and either a seeker or
        /// interrupted, within the autograph distance when autonomous.
        /// </summary>
        public static bool TestVaccinate(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            VaccinationSessionSituation vaccinationSessionSituation = VaccinationSessionSituation.GetVaccinationSessionSituation(actor);
            if ((vaccinationSessionSituation != null) && !(vaccinationSessionSituation is FreeClinicSessionSituation))
            {
                if (vaccinationSessionSituation.IsInIgnoreList(target))
                {
                    return false;
                }
                if (!vaccinationSessionSituation.IsInSeekersList(target) && !vaccinationSessionSituation.IsInInterruptedList(target))
                {
                    return false;
                }
                if (isAutonomous && (actor.GetDistanceToObject(target) > AutographSessionSituation.MaxDistanceForAutonomousSign))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same list and distance rules as TestVaccinate, but only for a free clinic session.
        /// </summary>
        public static bool TestDiagnose(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            FreeClinicSessionSituation freeClinicSessionSituation = FreeClinicSessionSituation.GetFreeClinicSessionSituation(actor);
            if (freeClinicSessionSituation != null)
            {
                if (freeClinicSessionSituation.IsInIgnoreList(target))
                {
                    return false;
                }
                if (!freeClinicSessionSituation.IsInSeekersList(target) && !freeClinicSessionSituation.IsInInterruptedList(target))
                {
                    return false;
                }
                if (isAutonomous && (actor.GetDistanceToObject(target) > AutographSessionSituation.MaxDistanceForAutonomousSign))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when the actor's Medical career has a current MedicalJob whose target Sim is
        /// this target.
        /// </summary>
        public static bool TestFollowup(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Medical medical = actor.Occupation as Medical;
            if (medical != null)
            {
                MedicalJob currentJob = medical.CurrentJob as MedicalJob;
                if (currentJob != null && currentJob.TargetSim == target)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Needs a Medical actor at or above the experimental-drugs level and for whom the career
        /// reports that the drugs can be given.
        /// </summary>
        public static bool TestGiveExperimentalDrugs(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Medical medical = actor.Occupation as Medical;
            if (medical != null)
            {
                return medical.Level >= Medical.kLevelExperimentalDrugsAvailable && medical.CanGiveExperimentalDrugs();
            }
            return false;
        }

        /// <summary>
        /// RandomChance01 is used here, so kFollowUpOkChance is passed as a fraction rather than in
        /// the form the other rolls in this file use.
        /// </summary>
        public static bool RandomFollowUpChance(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return RandomUtil.RandomChance01(Medical.kFollowUpOkChance);
        }

        /// <summary>
        /// The emergency is looked up from the target, who must be its victim; the situation must
        /// still be running and must accept the actor as a possible doctor.
        /// </summary>
        public static bool TestMedicalAttention(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            MedicalEmergencySituation medicalEmergencySituation = MedicalEmergencySituation.GetMedicalEmergencySituation(target);
            if (medicalEmergencySituation != null)
            {
                if (medicalEmergencySituation.Victim != target)
                {
                    return false;
                }
                if (!medicalEmergencySituation.Running)
                {
                    return false;
                }
                if (medicalEmergencySituation.IsPossibleDoctor(actor))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A smooth recovery is offered only after a previous social between the pair that was not
        /// positive, and only when a relationship exists.
        /// </summary>
        public static bool TestSmoothRecovery(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Relationship relationship = Relationship.Get(actor, target, false);
            return ((relationship != null) && !relationship.PreviousRelationshipAttributes.WasPreviousSocialPositive);
        }

        /// <summary>
        /// The actor can say "watch this" again only after the elapsed calendar days pass the value
        /// stored on the actor.
        /// </summary>
        public static bool TestWatchThis(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (SimClock.ElapsedCalendarDays() > actor.DaredevilWatchThisTime)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both Sims must be past the teen stage; either being a teen or younger blocks it.
        /// </summary>
        public static bool SimsCanWooHoo(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.SimDescription.TeenOrBelow)
            {
                return false;
            }
            if (target.SimDescription.TeenOrBelow)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans every relationship of the target and returns on the first that has the BFF
        /// interaction bit set; the actor's own relationships play no part.
        /// </summary>
        public static bool TargetHasBFF(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            foreach (Relationship rel in Relationship.Get(target))
            {
                if ((rel.LTR.LTRInteractionBits & LongTermRelationship.InteractionBits.BFF) != LongTermRelationship.InteractionBits.None)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// NPC household members and Sims in a service role never count as unemployed. A target
        /// with no career manager, or one with no occupation, does.
        /// </summary>
        public static bool TargetIsUnemployed(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (target.Household == Household.NpcHousehold)
            {
                return false;
            }
            if (target.Service != null)
            {
                return false;
            }
            if (target.CareerManager != null && target.CareerManager.Occupation != null)
            {
                return false;
            }
            return true;
        }

        public static bool IsActorAGhostHunter(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.Occupation is GhostHunter;
        }

        public static bool IsActorAGhostHunterOnTheJob(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return GhostHunter.IsInteractionAvailable(actor, target.LotCurrent);
        }

        public static bool IsTargetAGhost(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return target.SimDescription.IsGhost;
        }

        /// <summary>
        /// Only the target's Partner field is compared, so the result depends on the target's side
        /// of the link.
        /// </summary>
        public static bool IsTargetPartnerOfActor(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (target.Partner == actor.SimDescription)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A test with a side effect: when either Sim has the ImminentRomance buff it is removed
        /// from both before returning true, so the buff is used up and a second call for the same
        /// pair returns false.
        /// </summary>
        public static bool HasImminentRomance(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.BuffManager.HasElement(BuffNames.ImminentRomance) || target.BuffManager.HasElement(BuffNames.ImminentRomance))
            {
                actor.BuffManager.RemoveElement(BuffNames.ImminentRomance);
                target.BuffManager.RemoveElement(BuffNames.ImminentRomance);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks only at rock, gem and metal objects in the actor's room on the actor's current
        /// lot, and returns true on the first whose Guid is Woohooium; an actor with no current lot
        /// never qualifies.
        /// </summary>
        public static bool NearWoohooium(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.LotCurrent != null)
            {
                List<RockGemMetalBase> objectsInRoom = actor.LotCurrent.GetObjectsInRoom<RockGemMetalBase>(actor.RoomId);
                foreach (RockGemMetalBase obj2 in objectsInRoom)
                {
                    if (obj2.Guid == RockGemMetal.Woohooium)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The &amp;&amp; stops early, so the partner check runs only after a Woohooium object has
        /// been found in the room.
        /// </summary>
        public static bool NearWoohooiumAndIsTargetPartnerOfActor(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return (NearWoohooium(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && IsTargetPartnerOfActor(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback));
        }
    }
}
