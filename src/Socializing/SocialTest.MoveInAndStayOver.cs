/*
 * Static predicates that decide whether a social interaction is offered or succeeds between two
 * sims. Most share one signature: actor, target, topic, an autonomy flag and a ref tooltip
 * callback, so they can serve as interchangeable social tests. Each reads state from the sims and
 * their relationship: age stage, household, lot, occult type, occupation and time of day. A few
 * have side effects: they set the topic's parameter to a chosen third sim, or assign a greyed-out
 * tooltip before failing. None keeps state of its own, so the tests can be called in any order.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Moving;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialTest
    {
        // Methods
        public static bool TestOpportunityDeliver(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback, float bonusToLiking)
        {
            // Passes true as the last argument, where most later tests pass false; a null result
            // still fails the test.
            Relationship relationship = Relationship.Get(actor, target, true);
            if (relationship == null)
            {
                return false;
            }
            // Applies only while the actor is running an interaction derived from
            // DeliverOpportunityBase; any other interaction fails.
            DeliverOpportunityBase currentInteraction = actor.CurrentInteraction as DeliverOpportunityBase;
            if (currentInteraction == null)
            {
                return false;
            }
            Opportunity opportunity = currentInteraction.GetOppportunity();
            // An opportunity whose Guid is Undefined is treated the same as having no opportunity.
            if ((opportunity == null) || (opportunity.Guid == OpportunityNames.Undefined))
            {
                return false;
            }
            // The bonus is added before comparing, and equality passes; with liking 30, bonus 15
            // and a required 40, 45 >= 40 succeeds, while with bonus 5 it gives 35 and fails.
            return ((relationship.LTR.Liking + bonusToLiking) >= opportunity.SharedData.mTargetInteractionLikingToAccept);
        }

        public static bool IsTargetSelectableWithPartnerAndNotRomanticInterestOfActor(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // All four must hold: a non-selectable actor, a selectable target, and a target
            // partner who exists and is not the actor.
            if (!actor.IsSelectable && target.IsSelectable && (target.Partner != null) && (target.Partner != actor.SimDescription))
            {
                Relationship relationship = Relationship.Get(actor, target, true);
                // Succeeds only when the long-term relationship lacks the Romantic interaction
                // bit; an existing romance blocks it.
                if (!relationship.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.Romantic))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsPartnerOfActor(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Compares SimDescription references, so an actor with no partner gives null here and
            // fails against any target.
            if (actor.Partner == target.SimDescription)
            {
                return true;
            }
            return false;
        }

        public static bool TeenMoodSwingTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Only the age stages matter; the topic and autonomy flag are ignored.
            return (actor.SimDescription.YoungAdultOrAbove && target.SimDescription.Teen);
        }

        public static bool TargetHatesTopic(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The topic's parameter names a third sim; the test asks how the target feels about
            // that sim.
            SimDescription parameter = topic.Parameter;
            if (parameter != null)
            {
                // Passing false means a missing relationship gives null, so a target who never met
                // the third sim fails rather than counting as hating them.
                Relationship relationship = Relationship.Get(target.SimDescription, parameter, false);
                if ((relationship != null) && !relationship.AreFriends())
                {
                    return true;
                }
            }
            return false;
        }

        public static bool MoochSmallMoneyCheck(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // A fresh random roll on every call, so repeated evaluations of the same pair can
            // disagree.
            return RandomUtil.RandomChance01(TuningValues.TraitTuning.MoochTraitSmallMoneyMoochChance);
        }

        public static bool MoochLargeMoneyCheck(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return RandomUtil.RandomChance01(TuningValues.TraitTuning.MoochTraitLargeMoneyMoochChance);
        }

        public static bool MergedHouseholdIsTooBig(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Sims already in one household never count as too big; otherwise the result is the
            // inverse of the merge check.
            return ((actor.Household != target.Household) && !actor.Household.CanMergeWithHousehold(target.Household, true));
        }

        public static bool FamilyOrientedSimWithFamilyMember(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The trait is checked on the target, not the actor; an engaged, married or closely
            // related pair then qualifies.
            if (target.HasTrait(TraitNames.FamilyOriented) && 
                (Relationship.AreFianceeOrSpouse(actor, target) || 
                 actor.Genealogy.IsSufficientlyRelatedToRuleOutRomance(target.Genealogy)))
            {
                return true;
            }
            return false;
        }

        public static bool MilitarySaluteImpressedCheck(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Both must hold a Military occupation at different levels; equal ranks, or either sim
            // outside the military, fail.
            if (((actor.Occupation is Military) && (target.Occupation is Military)) && (actor.Occupation.Level != target.Occupation.Level))
            {
                return true;
            }
            return false;
        }

        public static bool RequestAccepted(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Targets at child stage or younger accept every request, skipping the relationship
            // and mood checks.
            if (target.SimDescription.ChildOrBelow)
            {
                return true;
            }
            Relationship relationship = Relationship.Get(actor, target, false);
            if (relationship != null)
            {
                // Strictly greater: a mood of 50 against a threshold of 50 fails, while 51 passes.
                float moodThresholdToAcceptRequest = relationship.GetMoodThresholdToAcceptRequest(target);
                bool flag = target.MoodManager.MoodValue > moodThresholdToAcceptRequest;
                return flag;
            }
            return false;
        }

        /// <summary>
        /// Takes only the two sims, not the shared test signature; the requestee's mood is measured
        /// against its own threshold with the requester.
        /// </summary>
        public static bool IsMoodSignificantlyAboveThresholdForRequest(Sim requester, Sim requestee)
        {
            Relationship relationship = Relationship.Get(requester, requestee, false);
            if (relationship != null)
            {
                float moodThresholdToAcceptRequest = relationship.GetMoodThresholdToAcceptRequest(requestee);
                // The margin above threshold must strictly exceed the tuning value; mood 80 with
                // threshold 40 gives a margin of 40, which passes only if the tuning is below 40.
                // No relationship returns false.
                return ((requestee.MoodManager.MoodValue - moodThresholdToAcceptRequest) > SocialComponent.MoodThresholdForSignificantlyAbove);
            }
            return false;
        }

        private static bool CanTalkAboutLatestCrush(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Inverted: passes only when the actor cannot autonomously be romantic with the
            // target's gender.
            if (actor.SimDescription.CanAutonomouslyBeRomanticWithGender(target.SimDescription.Gender))
            {
                return false;
            }
            return true;
        }

        public static bool TestAskToMoveIn(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Both households must exist and differ; sims already living together cannot be asked
            // to move in.
            if (((actor.Household == null) || (target.Household == null)) || (actor.Household == target.Household))
            {
                return false;
            }
            // Only the currently active sim may make the request.
            if (actor != Sim.ActiveActor)
            {
                return false;
            }
            // Ghosts on either side are excluded unless they are playable ghosts.
            if ((actor.SimDescription.IsGhost && !actor.SimDescription.IsPlayableGhost) || (target.SimDescription.IsGhost && !target.SimDescription.IsPlayableGhost))
            {
                return false;
            }
            if (target.Service is GrimReaper)
            {
                return false;
            }
            OccultImaginaryFriend friend;
            // An imaginary friend that has not yet become real cannot move in.
            if (OccultImaginaryFriend.TryGetOccultFromSim(target, out friend) && !friend.IsReal)
            {
                return false;
            }
            // Fails for a target whose genie occult is tied to its lamp; the occult lookup runs
            // twice, once to test the type and once to read the flag.
            if (((target.OccultManager != null) && (target.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie != null)) && ((OccultGenie)target.OccultManager.GetOccultType(OccultTypes.Genie)).IsTiedToLamp)
            {
                return false;
            }
            // Witches are excluded on both sides, checked for the target first and then for the
            // actor.
            if ((target.OccultManager != null) && target.OccultManager.HasOccultType(OccultTypes.Witch))
            {
                return false;
            }
            if ((actor.OccultManager != null) && actor.OccultManager.HasOccultType(OccultTypes.Witch))
            {
                return false;
            }
            // Never offered in the university world, whatever the relationship.
            if (GameUtils.IsUniversityWorld())
            {
                return false;
            }
            Relationship relationship = Relationship.Get(actor, target, false);
            // Relationship.Get with false does not count as a relationship here; liking equal to
            // the move-in threshold passes.
            return ((relationship != null) && (relationship.LTR.Liking >= MovingSituation.RelationshipForMoveIn));
        }

        public static bool TestAskToBeRoommate(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Unlike the move-in test, the target's household is not required to exist; only the
            // actor's must.
            if ((actor.Household == null) || (actor.Household == target.Household))
            {
                return false;
            }
            if (actor != Sim.ActiveActor)
            {
                return false;
            }
            if ((actor.SimDescription.IsGhost && !actor.SimDescription.IsPlayableGhost) || (target.SimDescription.IsGhost && !target.SimDescription.IsPlayableGhost))
            {
                return false;
            }
            if (target.Service is GrimReaper)
            {
                return false;
            }
            OccultImaginaryFriend friend;
            if (OccultImaginaryFriend.TryGetOccultFromSim(target, out friend) && !friend.IsReal)
            {
                return false;
            }
            if (((target.OccultManager != null) && (target.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie != null)) && ((OccultGenie)target.OccultManager.GetOccultType(OccultTypes.Genie)).IsTiedToLamp)
            {
                return false;
            }
            // Roommate eligibility is decided by the roommate manager before any relationship is
            // read.
            if (!Household.RoommateManager.CanBeRoommate(target))
            {
                return false;
            }
            Relationship relationship = Relationship.Get(actor, target, false);
            // Short-circuit order: household capacity is checked first, then relationship
            // existence, then liking against the invite threshold (inclusive).
            return ((actor.Household.CanAddSimDescriptionToHousehold(target.SimDescription) && (relationship != null)) && (relationship.LTR.Liking >= RoommateManager.kRoommateLTRForInvite));
        }

        public static bool TestAskToForsakeFairy(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Only fairy targets qualify; the remaining checks are shared with the vampire,
            // werewolf and witch variants below.
            if (!target.SimDescription.IsFairy)
            {
                return false;
            }
            if (target.OpportunityManager == null)
            {
                return false;
            }
            // A target already holding the forsake opportunity gets a tooltip explaining why the
            // social is greyed out, and the test fails.
            if (target.OpportunityManager.HasOpportunity(OpportunityNames.EP7_ForsakeFairy))
            {
                greyedOutTooltipCallback = delegate
                {
                    return Localization.LocalizeString("Gameplay/Socializing/SocialInteraction/Forsake:FairyAlready", new object[0]);
                };
                return false;
            }
            // The relationship is fetched from the target's side with false, so a pair with no
            // relationship fails.
            Relationship relationship = target.GetRelationship(actor, false);
            if (relationship == null)
            {
                return false;
            }
            // Final rule: the pair must currently be romantic.
            return relationship.AreRomantic();
        }

        public static bool TestVampireToVampire(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Both sims must be vampires; any mixed pair fails.
            if (actor.SimDescription.IsVampire && target.SimDescription.IsVampire)
                return true;
            return false;
        }

        public static bool TestAskToForsakeVampire(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Same sequence as the fairy test: occult check, opportunity manager, existing forsake
            // opportunity with tooltip, then a romantic relationship.
            if (!target.SimDescription.IsVampire)
            {
                return false;
            }
            if (target.OpportunityManager == null)
            {
                return false;
            }
            if (target.OpportunityManager.HasOpportunity(OpportunityNames.EP7_ForsakeVampire))
            {
                greyedOutTooltipCallback = delegate
                {
                    return Localization.LocalizeString("Gameplay/Socializing/SocialInteraction/Forsake:VampireAlready", new object[0]);
                };
                return false;
            }
            Relationship relationship = target.GetRelationship(actor, false);
            if (relationship == null)
            {
                return false;
            }
            return relationship.AreRomantic();
        }

        public static bool TestAskToForsakeWerewolf(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Werewolf variant of the forsake test, differing only in the occult check,
            // opportunity name and tooltip string.
            if (!target.SimDescription.IsWerewolf)
            {
                return false;
            }
            if (target.OpportunityManager == null)
            {
                return false;
            }
            if (target.OpportunityManager.HasOpportunity(OpportunityNames.EP7_ForsakeWerewolf))
            {
                greyedOutTooltipCallback = delegate
                {
                    return Localization.LocalizeString("Gameplay/Socializing/SocialInteraction/Forsake:WerewolfAlready", new object[0]);
                };
                return false;
            }
            Relationship relationship = target.GetRelationship(actor, false);
            if (relationship == null)
            {
                return false;
            }
            return relationship.AreRomantic();
        }

        public static bool TestAskToForsakeWitch(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Witch variant of the forsake test, with the same order of checks.
            if (!target.SimDescription.IsWitch)
            {
                return false;
            }
            if (target.OpportunityManager == null)
            {
                return false;
            }
            if (target.OpportunityManager.HasOpportunity(OpportunityNames.EP7_ForsakeWitch))
            {
                greyedOutTooltipCallback = delegate
                {
                    return Localization.LocalizeString("Gameplay/Socializing/SocialInteraction/Forsake:WitchAlready", new object[0]);
                };
                return false;
            }
            Relationship relationship = target.GetRelationship(actor, false);
            if (relationship == null)
            {
                return false;
            }
            return relationship.AreRomantic();
        }

        public static bool TestBFF(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Relationship relationship = Relationship.Get(actor, target, false);
            // Inverted: passes when the pair is not already best friends; a missing relationship
            // also passes.
            if ((relationship != null) && ((relationship.LTR.LTRInteractionBits & LongTermRelationship.InteractionBits.BFF) != 0))
            {
                return false;
            }
            return true;
        }

        public static bool TestAskNPCToStayOver(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Player-directed only: autonomous use always fails. The actor is the host, at home
            // with a visiting target.
            if (isAutonomous)
            {
                return false;
            }
            if (!actor.IsAtHome)
            {
                return false;
            }
            // The two sims must share the current lot but have different home lots, so housemates
            // cannot invite each other.
            if (actor.LotCurrent != target.LotCurrent)
            {
                return false;
            }
            if (actor.LotHome == target.LotHome)
            {
                return false;
            }
            if (!actor.IsSelectable)
            {
                return false;
            }
            // Only inside the tuned hour window of the day; outside it the social is hidden.
            if (!SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, VisitSituation.AskToStayOverTimeStart, VisitSituation.AskToStayOverTimeEnd))
            {
                return false;
            }
            // Any target with a service role, such as a repair or delivery sim, is excluded.
            if (target.Service != null)
            {
                return false;
            }
            // The visitor must already be greeted on the host's lot.
            if (!target.IsGreetedOnLot(actor.LotCurrent))
            {
                return false;
            }
            OccultImaginaryFriend friend;
            if (OccultImaginaryFriend.TryGetOccultFromSim(target, out friend) && !friend.IsReal)
            {
                return false;
            }
            Relationship relationship = Relationship.Get(actor, target, false);
            if (relationship != null)
            {
                // A zero tick count means no stay-over was ever granted. Otherwise the stamp must
                // be at least the permission window old; a 2-day-old stamp fails whenever the
                // window is longer than 2 days. Both directions of the pair are checked.
                if ((relationship.mWhenAllowedToStayOverSimA.Ticks != 0L) && (SimClock.ElapsedTime(TimeUnit.Days, relationship.mWhenAllowedToStayOverSimA) < VisitSituation.AskToStayOverDaysPermission))
                {
                    return false;
                }
                if ((relationship.mWhenAllowedToStayOverSimB.Ticks != 0L) && (SimClock.ElapsedTime(TimeUnit.Days, relationship.mWhenAllowedToStayOverSimB) < VisitSituation.AskToStayOverDaysPermission))
                {
                    return false;
                }
            }
            SimDescription description = target.SimDescription;
            SimDescription description2 = actor.SimDescription;
            // Age stages must pair up: a child host needs a child guest, a teen needs a teen, and
            // a young adult or older needs a young adult or older.
            if (((description2.Child && !description.Child) || (description2.Teen && !description.Teen)) || (description2.YoungAdultOrAbove && !description.YoungAdultOrAbove))
            {
                return false;
            }
            // A target already listed as a guest in its own slumber party situation cannot be
            // asked again.
            SlumberParty situationOfType = target.GetSituationOfType<SlumberParty>();
            if ((situationOfType != null) && situationOfType.Guests.Contains(target))
            {
                return false;
            }
            return true;
        }

        public static bool TestAskToProm(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The actor must be going to prom, and neither sim may already have a date.
            if (!PromSituation.IsGoingToProm(actor))
            {
                return false;
            }
            if (PromSituation.HasPromDate(actor) || PromSituation.HasPromDate(target))
            {
                return false;
            }
            // The final gate is whether the actor may get romantic with the target; false is
            // passed for its second argument.
            if (!actor.CanGetRomantic(target, false))
            {
                return false;
            }
            return true;
        }

        public static bool TestAskToStayOver(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Mirror of the NPC stay-over test: here the target is at home and the selectable
            // actor is the visitor asking to stay.
            if (isAutonomous)
            {
                return false;
            }
            if (!target.IsAtHome)
            {
                return false;
            }
            if (actor.LotCurrent != target.LotCurrent)
            {
                return false;
            }
            if (actor.LotHome == target.LotHome)
            {
                return false;
            }
            if (!actor.IsSelectable)
            {
                return false;
            }
            if (!SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, VisitSituation.AskToStayOverTimeStart, VisitSituation.AskToStayOverTimeEnd))
            {
                return false;
            }
            // The visiting actor, not the target, must be greeted on the lot.
            if (!actor.IsGreetedOnLot(target.LotCurrent))
            {
                return false;
            }
            Relationship relationship = Relationship.Get(actor, target, false);
            if (relationship != null)
            {
                // Same cooldown as the host-side test: a non-zero stamp younger than the
                // permission window, in either direction, fails.
                if ((relationship.mWhenAllowedToStayOverSimA.Ticks != 0L) && (SimClock.ElapsedTime(TimeUnit.Days, relationship.mWhenAllowedToStayOverSimA) < VisitSituation.AskToStayOverDaysPermission))
                {
                    return false;
                }
                if ((relationship.mWhenAllowedToStayOverSimB.Ticks != 0L) && (SimClock.ElapsedTime(TimeUnit.Days, relationship.mWhenAllowedToStayOverSimB) < VisitSituation.AskToStayOverDaysPermission))
                {
                    return false;
                }
            }
            SimDescription description = actor.SimDescription;
            SimDescription description2 = target.SimDescription;
            // Same age pairing rule as the host-side test, with the roles of the two descriptions
            // swapped in naming only.
            if (((description.Child && !description2.Child) || (description.Teen && !description2.Teen)) || (description.YoungAdultOrAbove && !description2.YoungAdultOrAbove))
            {
                return false;
            }
            return true;
        }

        public static bool TestTalkAboutSimInRoom(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Scans the target's current lot for a third sim in the target's room who is not the
            // actor and not in a conversation with the actor.
            foreach (Sim sim in target.LotCurrent.GetSims())
            {
                if (((sim.RoomId == target.RoomId) && (sim != target)) && (sim != actor))
                {
                    if ((sim.Conversation == null) || !sim.Conversation.ContainsSim(actor))
                    {
                        // The first match, in the order GetSims returns, becomes the topic's
                        // parameter, so later social logic talks about that sim.
                        topic.UpdateParameter(sim.SimDescription);
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool TestMummyTopic(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.SimDescription.IsMummy;
        }

        public static bool TestFrankensteinTopic(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.SimDescription.IsFrankenstein;
        }

        public static bool TestFrankensteinInsultPunyBrain(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Requires a Frankenstein actor and a target with no occult type who is also not a
            // ghost.
            return (TestFrankensteinTopic(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && (!target.OccultManager.HasAnyOccultType() && !target.SimDescription.IsGhost));
        }

        public static bool TestFrankensteinThankForRepairing(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The target must be the sim recorded as the topic's parameter, meaning the one being
            // thanked.
            return (TestFrankensteinTopic(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && (target.SimDescription == topic.Parameter));
        }

        public static bool TestNotFrankenstein(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return !actor.SimDescription.IsFrankenstein;
        }

        public static bool TestLectureTeen(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Passes only when both sims share a home lot.
            if (actor.LotHome == target.LotHome)
            {
                return true;
            }
            return false;
        }

        public static bool TestLectureStudent(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Identical rule to the teen lecture: both sims must share a home lot.
            if (actor.LotHome == target.LotHome)
            {
                return true;
            }
            return false;
        }

        public static bool TestCopLectureTeen(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The actor must be in the police situation that breaks up a teen party, and the
            // target must be a teen.
            if ((actor.GetSituationOfType<PoliceBreakTeenPartySituation>() != null) && (target.SimDescription.Teen))
            {
                return true;
            }
            return false;
        }

        public static bool TestCopLectureStudent(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Same pattern for the juice kegger party situation, with the target young adult or
            // older.
            if ((actor.GetSituationOfType<PoliceBreakJuiceKeggerPartySituation>() != null) && (target.SimDescription.YoungAdultOrAbove))
            {
                return true;
            }
            return false;
        }

        public static bool TestMakeFunOf(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Same room scan as TestTalkAboutSimInRoom, but tolerant of a null topic.
            foreach (Sim sim in target.LotCurrent.GetSims())
            {
                if (((sim.RoomId == target.RoomId) && (sim != target)) && (sim != actor))
                {
                    if ((sim.Conversation == null) || !sim.Conversation.ContainsSim(actor))
                    {
                        // With no topic the match is still found and true returned, just without
                        // recording which sim it was.
                        if (topic != null)
                        {
                            topic.UpdateParameter(sim.SimDescription);
                        }
                        return true;
                    }
                }
            }
            return false;
        }        

        public static bool TestTalkAboutNewJob(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Any occupation counts except an academic career.
            return ((actor.Occupation != null) && (actor.OccupationAsAcademicCareer == null));
        }

        public static bool TestAnnounceEngagement(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The actor must be engaged, and the news is for someone other than the actor's
            // partner.
            return ((actor.Partner != target.SimDescription) && actor.IsEngaged);
        }

        public static bool TestTeenInsult(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return (actor.SimDescription.Teen && target.SimDescription.Teen);
        }

        public static bool TestWorryAboutRelationship(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Passes only when the target is the actor's partner.
            return (target.SimDescription == actor.Partner);
        }

        public static bool TestWorryAboutGrades(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The target must be the sim stored as the topic's parameter.
            return (target.SimDescription == topic.Parameter);
        }

        public static bool TestGossipAboutOther(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The parameter must be a third sim, neither the actor nor the target.
            return ((topic.Parameter != actor.SimDescription) && (topic.Parameter != target.SimDescription));
        }

        public static bool TestShareSecretGood(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Delegates entirely to the secrets system.
            return Secrets.WillShareGoodSecret(actor, target);
        }

        public static bool TestOnlineDatingChatSuccess(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Success and failure tests each call TestChatSuccess on their own and differ only in
            // the negation.
            return OnlineDatingManager.TestChatSuccess(actor, target);
        }

        public static bool TestOnlineDatingChatFailure(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return !OnlineDatingManager.TestChatSuccess(actor, target);
        }

        public static bool TestGirlTalk(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Both sims must be female; age is not checked.
            return (actor.IsFemale && target.IsFemale);
        }

        public static bool TestThankForCleaning(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Only the actor's location matters; the target and topic are ignored.
            if (!actor.IsAtHome)
            {
                return false;
            }
            return true;
        }

        public static bool TestThankForCooking(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The target must be the sim recorded as the topic's parameter, meaning the one who
            // cooked.
            return (target.SimDescription == topic.Parameter);
        }

        public static bool TestThankForFreeDrink(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Same parameter match as the cooking thanks, applied to a free drink.
            return (target.SimDescription == topic.Parameter);
        }

        public static bool TestThankForPromotion(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Besides the parameter match, the actor must hold an occupation for a promotion to
            // make sense.
            return ((target.SimDescription == topic.Parameter) && (actor.Occupation != null));
        }

        public static bool TestThankForTutoring(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Same parameter match rule as the other thank-you tests.
            return (target.SimDescription == topic.Parameter);
        }
    }
}
