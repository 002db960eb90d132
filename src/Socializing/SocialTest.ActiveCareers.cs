/*
 * Holds the availability and acceptance predicates for many social interactions. Every one takes
 * the same five arguments: actor, target, topic, autonomy flag and a tooltip callback by
 * reference. None of them reads topic. Several share helpers: the kiss tests run through TestKiss2
 * into TestKissBase. The complaint tests scan the actor's current lot with IsBrokenObjectOnLot or
 * IsCleanableObjectOnLot. The celebrity and skill tests build their nice and mean reject variants
 * on one accept predicate. The callback is written only by GiveGiftProceduralTest, by
 * TestRejectUglyClient, or by the styling and tattooing checks it is passed to.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using System;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Services;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.UI;

namespace Sims3.Gameplay.Socializing
{
    public partial class SocialTest
    {
        /// <summary>
        /// Checks in order. A toad on either side blocks the kiss. An autonomous kiss needs the
        /// target to be the actor's partner, or the actor to have the Inappropriate or Insane
        /// trait. A player-directed kiss is otherwise always allowed. No tooltip is set on any
        /// path.
        /// </summary>
        public static bool TestKissBase(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (isToad(actor, target))
            {
                return false;
            }
            if (isAutonomous)
            {
                if ((actor.Partner == target.SimDescription || (actor.TraitManager.HasElement(TraitNames.Inappropriate) || actor.TraitManager.HasElement(TraitNames.Insane))))
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when either sim has the ToadSim buff. When the actor has no buff manager, the
        /// result is false and the target is never looked at.
        /// </summary>
        public static bool isToad(Sim actor, Sim target)
        {
            return (actor.BuffManager != null && (actor.BuffManager.HasElement(BuffNames.ToadSim) || target.BuffManager.HasElement(BuffNames.ToadSim)));
        }

        /// <summary>
        /// Members of one household always pass. Otherwise an existing relationship must report
        /// friends or romantic, and a missing relationship counts as neither.
        /// </summary>
        public static bool TestAskAboutRecentAction(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.Household == target.Household)
            {
                return true;
            }
            Relationship relationship = Relationship.Get(actor, target, false);
            if (relationship != null && relationship.AreFriendsOrRomantic())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The answer is exactly what TestTargetHasWork returns for the same arguments.
        /// </summary>
        public static bool TestAskAboutMissingWork(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return TestTargetHasWork(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// True if any bathtub on the lot the actor stands on is broken.
        /// </summary>
        public static bool TestComplainAboutBrokenBathtub(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return IsBrokenObjectOnLot<IBathtub>(actor.LotCurrent);
        }

        /// <summary>
        /// Female actors only count objects implementing IToilet. Any other actor checks
        /// IToiletOrUrinal, so a broken urinal also qualifies.
        /// </summary>
        public static bool TestComplainAboutBrokenToilet(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.IsFemale)
            {
                return IsBrokenObjectOnLot<IToilet>(actor.LotCurrent);
            }
            return IsBrokenObjectOnLot<IToiletOrUrinal>(actor.LotCurrent);
        }

        public static bool TestWhineAboutBrokenTV(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return IsBrokenObjectOnLot<ITelevision>(actor.LotCurrent);
        }

        public static bool TestWhineAboutBrokenComputer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return IsBrokenObjectOnLot<IComputer>(actor.LotCurrent);
        }

        /// <summary>
        /// Walks every object of the given interface type on the lot and returns true at the first
        /// one with a RepairableComponent marked Broken. Objects that are not GameObjects, or have
        /// no repairable component, are skipped. A lot with no matching objects gives false.
        /// </summary>
        public static bool IsBrokenObjectOnLot<Type>(Lot lot) where Type : class
        {
            foreach (Type t in lot.GetObjects<Type>())
            {
                GameObject go = t as GameObject;
                if (go != null)
                {
                    RepairableComponent rc = go.Repairable;
                    if ((rc != null) && rc.Broken)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True if any bathtub on the actor's current lot needs cleaning.
        /// </summary>
        public static bool TestComplainAboutDirtyBathtub(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return IsCleanableObjectOnLot<IBathtub>(actor.LotCurrent);
        }

        /// <summary>
        /// Uses the same gender split as the broken-toilet test, so only male actors can complain
        /// about a dirty urinal.
        /// </summary>
        public static bool TestComplainAboutDirtyToilet(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.IsFemale)
            {
                return IsCleanableObjectOnLot<IToilet>(actor.LotCurrent);
            }
            return IsCleanableObjectOnLot<IToiletOrUrinal>(actor.LotCurrent);
        }

        /// <summary>
        /// Mirrors IsBrokenObjectOnLot but tests CleanableComponent.NeedsToBeCleaned. It stops at
        /// the first dirty match and returns false when nothing matches.
        /// </summary>
        public static bool IsCleanableObjectOnLot<Type>(Lot lot) where Type : class
        {
            foreach (Type t in lot.GetObjects<Type>())
            {
                GameObject go = t as GameObject;
                if (go != null)
                {
                    CleanableComponent cc = go.Cleanable;
                    if ((cc != null) && cc.NeedsToBeCleaned)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Available only while the actor carries the Fired buff.
        /// </summary>
        public static bool TestHasBeenFired(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.BuffManager.HasElement(BuffNames.Fired);
        }

        public static bool TestTalkAboutOutdoors(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.IsOutside;
        }

        /// <summary>
        /// The target must have a partner who is not the actor. When target.Partner is null, the
        /// MiniSimDescription found by id decides. A missing record, no partner, or the actor as
        /// partner each give false. After that, a relationship must exist and the check on liking
        /// is strict. Liking exactly equal to kAskToBreakUpWithLikingValue passes, while anything
        /// below fails. The actor must also know who the target's partner is.
        /// </summary>
        public static bool TestAskToBreakUpWith(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (target.Partner == null)
            {
                MiniSimDescription mssd = MiniSimDescription.Find(target.SimDescription.SimDescriptionId);
                if (mssd != null)
                {
                    if ((!mssd.HasPartner || mssd.PartnerId == actor.SimDescription.SimDescriptionId))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (target.Partner == actor.SimDescription)
                {
                    return false;
                }
            }
            // This point is reached only when the target has a partner other than the actor.
            Relationship rel = actor.GetRelationship(target, false);
            if (rel != null)
            {
                if (rel.LTR.Liking < SocialComponent.kAskToBreakUpWithLikingValue)
                {
                    return false;
                }
                if (rel.InformationAbout(target).PartnerKnown)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A truce is offered only when the long-term relationship carries the MakeEnemy
        /// interaction bit. A missing relationship gives false.
        /// </summary>
        public static bool TestProposeTruce(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Relationship rel = actor.GetRelationship(target, false);
            if ((rel != null) && rel.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.MakeEnemy))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shares TestKiss2 with TestMakeOut, so both need a prior kiss.
        /// </summary>
        public static bool TestKissOnCheek(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return TestKiss2(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        public static bool TestMakeOut(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return TestKiss2(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// The relationship must exist and have the Kissed bit before TestKissBase runs. Because
        /// &amp;&amp; short-circuits, the toad and autonomy checks are never reached for sims who
        /// have not kissed.
        /// </summary>
        private static bool TestKiss2(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Relationship relation = Relationship.Get(actor, target, false);
            return ((relation != null) && (relation.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.Kissed) && TestKissBase(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback)));
        }

        /// <summary>
        /// Needs both the Photography skill and some camera in the actor's inventory.
        /// </summary>
        public static bool TestAskToPose(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.SkillManager.HasElement(SkillNames.Photography) && Photography.GetBestCameraFromInventory(actor) != null;
        }

        public static bool TestTombMummyAttackMummySnacks(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // True when at least one MummySnacks is found in the target's inventory.
            return target.Inventory.FindAll<MummySnacks>(true).Count > 0;
        }

        /// <summary>
        /// A selectable actor can never trigger this autonomously. The target needs an assigned
        /// role, and a target with no role gives false. For the six merchant role types, a
        /// role-giving object on a different lot than the target blocks the sale. Any other role
        /// type, or a merchant with no role-giving object, passes.
        /// </summary>
        public static bool TestCanBuyFromRegister(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.IsSelectable)
            {
                if (isAutonomous)
                {
                    return false;
                }
            }
            Role role = target.SimDescription.AssignedRole;
            if (role != null)
            {
                // Lists the merchant role types whose register must share the target's lot. For
                // example, a PetStoreMerchant whose role giver sits elsewhere returns false.
                if ((((role.Type == Role.RoleType.LocationMerchant) || (role.Type == Role.RoleType.GenericMerchant)) || (((role.Type == Role.RoleType.PetStoreMerchant) || (role.Type == Role.RoleType.HobbyShopMerchant)) || (role.Type == Role.RoleType.PotionShopMerchant))) || (role.Type == Role.RoleType.BotShopMerchant))
                {
                    IRoleGiver roleGiver = target.SimDescription.AssignedRole.RoleGivingObject;
                    if (roleGiver != null)
                    {
                        if (roleGiver.LotCurrent != target.LotCurrent)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fails if either sim is married, checked first on the live Sim. It then checks each
        /// MiniSimDescription record that exists, so a marriage recorded only there still blocks.
        /// Finally both sims must be marryable.
        /// </summary>
        public static bool TestCanCancelWedding(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.IsMarried || target.IsMarried)
            {
                return false;
            }
            MiniSimDescription mssd = MiniSimDescription.Find(actor.SimDescription.SimDescriptionId);
            if (mssd != null)
            {
                if (mssd.IsMarried)
                {
                    return false;
                }
            }
            mssd = MiniSimDescription.Find(target.SimDescription.SimDescriptionId);
            if (mssd != null)
            {
                if (mssd.IsMarried)
                {
                    return false;
                }
            }
            if (!actor.SimDescription.Marryable || !target.SimDescription.Marryable)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the actor's interior-designer career and a renovation on the target's home lot.
        /// The renovation must be accepted, the target must be its client, and the designer must be
        /// able to interview. Short-circuiting keeps reno and designer from being read when the
        /// lookup fails.
        /// </summary>
        public static bool TestDiscussRenovation(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Sims3.Gameplay.ActiveCareer.ActiveCareers.InteriorDesigner designer;
            Sims3.Gameplay.ActiveCareer.ActiveCareers.InteriorDesigner.Renovation reno;
            return ((((Sims3.Gameplay.ActiveCareer.ActiveCareers.InteriorDesigner.TryGetCareerAndRenovationForLot(actor, target.LotHome, out designer, out reno) && reno.Accepted) && (target == reno.Client)) && designer.CanInterview()));
        }

        /// <summary>
        /// Only an active firefighter who has completed at least one job can tell the story.
        /// </summary>
        public static bool TestTellFirefightingStory(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
	        ActiveFireFighter firefighter = actor.Occupation as ActiveFireFighter;
            return ((firefighter != null) && firefighter.CompletedAJob);
        }

        /// <summary>
        /// Freestyle makeovers and bad makeovers share the same gate.
        /// </summary>
        public static bool TestMakeoverFreestyle(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return TestMakeoverWithClothesSpin(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        public static bool TestGiveBadMakeover(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return TestMakeoverWithClothesSpin(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// The actor must be in the Stylist active career at or above
        /// FreestyleMakeoverUnlockJobLevel. The target must pass Styling.CanSimReceiveMakeover,
        /// which gets the callback by reference and may set the greyed-out tooltip.
        /// </summary>
        private static bool TestMakeoverWithClothesSpin(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Stylist stylist = actor.CareerManager.OccupationAsActiveCareer as Stylist;
            if (stylist == null)
            {
                return false;
            }

            if (stylist.Level < Stylist.FreestyleMakeoverUnlockJobLevel)
            {
                return false;
            }

            if (!Sims3.Gameplay.Skills.Styling.CanSimReceiveMakeover(target, actor, isAutonomous, ref greyedOutTooltipCallback))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same shape as the makeover gate, but the level threshold is
        /// GiveFashionAdviceUnlockJobLevel.
        /// </summary>
        public static bool TestGiveFashionAdvice(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Stylist stylist = actor.CareerManager.OccupationAsActiveCareer as Stylist;
            if (stylist == null)
            {
                return false;
            }

            if (stylist.Level < Stylist.GiveFashionAdviceUnlockJobLevel)
            {
                return false;
            }

            if (!Sims3.Gameplay.Skills.Styling.CanSimReceiveMakeover(target, actor, isAutonomous, ref greyedOutTooltipCallback))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the stylist level is checked here, and the target is never tested.
        /// </summary>
        public static bool TestComplimentFashionSense(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Stylist stylist = actor.CareerManager.OccupationAsActiveCareer as Stylist;
            if (stylist == null)
            {
                return false;
            }

            if (stylist.Level < Stylist.ComplimentFashionSenseUnlockJobLevel)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Like the compliment test, this checks the stylist level alone, with its own unlock
        /// constant.
        /// </summary>
        public static bool TestInsultFashionSense(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Stylist stylist = actor.CareerManager.OccupationAsActiveCareer as Stylist;
            if (stylist == null)
            {
                return false;
            }

            if (stylist.Level < Stylist.InsultFashionSenseUnlockJobLevel)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sims with the Good trait never reject, and a non-stylist actor always fails. The last
        /// step requires the target to be the stylist's current stylee job target.
        /// </summary>
        public static bool TestRejectUglyClient(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.TraitManager.HasElement(TraitNames.Good))
            {
                return false;
            }
            Stylist stylist = actor.CareerManager.OccupationAsActiveCareer as Stylist;
            if (stylist == null)
            {
                return false;
            }
            // Any tooltip that CanSimReceiveMakeover set is discarded to null, so this failure
            // shows no greyed-out reason.
            if (!Sims3.Gameplay.Skills.Styling.CanSimReceiveMakeover(target, actor, isAutonomous, ref greyedOutTooltipCallback))
            {
                greyedOutTooltipCallback = null;
                return false;
            }

            return Stylist.IsStyleeJobTarget(target, actor);
        }

        /// <summary>
        /// Chat is hidden while the target's posture container is a double bed. It is otherwise
        /// always available.
        /// </summary>
        public static bool TestChat(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if ((target.Posture.Container is IBedDouble))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delegates entirely to the tattooing outfit check, which may set the tooltip.
        /// </summary>
        public static bool TestCanGiveTattoo(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return Sims3.Gameplay.Skills.Tattooing.IsSimInValidOutfit(target, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Works for any active career, not just one. It needs the career to exist and the target
        /// not yet assessed by it.
        /// </summary>
        public static bool TestAssessNeeds(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Sims3.Gameplay.ActiveCareer.ActiveCareer currentCareer = actor.CareerManager.OccupationAsActiveCareer;
            return (currentCareer != null && !currentCareer.HasSimBeenAssessed(target, false));
        }

        /// <summary>
        /// A sim already in the Stylist occupation cannot be offered the job. Otherwise the result
        /// is the career's availability.
        /// </summary>
        public static bool TestJoinStylistActiveCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if ((actor.Occupation is Stylist))
            {
                return false;
            }
            return Stylist.IsStylistActiveCareerAvailable();
        }

        /// <summary>
        /// Ghost Hunter occupation below kSuperGhostGunLevelAcquired. Together with
        /// TestShowOffSuperGhostGun, exactly one of the two holds for any ghost hunter.
        /// </summary>
        public static bool TestShowOffGhostGun(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.Occupation != null && actor.Occupation.mCareerGuid == OccupationNames.GhostHunter && actor.Occupation.Level < Sims3.Gameplay.ActiveCareer.ActiveCareers.GhostHunter.kSuperGhostGunLevelAcquired;
        }

        /// <summary>
        /// Uses &gt;= so that at exactly kSuperGhostGunLevelAcquired the super gun test passes and
        /// the plain one fails.
        /// </summary>
        public static bool TestShowOffSuperGhostGun(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return actor.Occupation != null && actor.Occupation.mCareerGuid == OccupationNames.GhostHunter && actor.Occupation.Level >= Sims3.Gameplay.ActiveCareer.ActiveCareers.GhostHunter.kSuperGhostGunLevelAcquired;
        }

        /// <summary>
        /// Exact complement of TestImpressCelebritySocial. For any pair, one of the two is
        /// available.
        /// </summary>
        public static bool TestCharismaGreets(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return CelebrityManager.CanSocialize(actor, target);
        }

        public static bool TestImpressCelebritySocial(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return !CelebrityManager.CanSocialize(actor, target);
        }

        /// <summary>
        /// Accepts when the actor's celebrity level delta toward the target is at most
        /// kCelebrityLevelDeltaForGreetAccept. A delta equal to the constant still accepts.
        /// </summary>
        public static bool IsGreetCelebrityAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            int celebrityLevelDelta = actor.CelebrityManager.GetCelebrityLevelDelta(target.SimDescription);
            return celebrityLevelDelta <= CelebrityManager.kCelebrityLevelDeltaForGreetAccept;
        }

        /// <summary>
        /// A rejection where the target has none of the traits in kTraitsForRejectMean. Its
        /// counterpart below requires at least one.
        /// </summary>
        public static bool IsGreetCelebrityRejectNice(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return (!IsGreetCelebrityAccept(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && !target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean));
        }

        /// <summary>
        /// With the nice variant, this splits every non-accepted greeting by the target's traits.
        /// </summary>
        public static bool IsGreetCelebrityRejectMean(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return (!IsGreetCelebrityAccept(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean));
        }

        /// <summary>
        /// Each gate returns false on its own. The gates, in order: an existing relationship, the
        /// target not in a service that prevents socializing, and the multi-level pie menu that
        /// would be shown. Only the final no-gift case sets a tooltip.
        /// </summary>
        public static bool GiveGiftProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.GetRelationship(target, false) == null)
            {
                return false;
            }

            if (SocialComponent.IsInServicePreventingSocialization(target))
            {
                return false;
            }

            if (!SocialComponent.WouldShowMultiLevelSocialPieMenu(actor, target))
            {
                return false;
            }

            // A target with an imaginary friend occult must be in its real form to receive gifts.
            OccultImaginaryFriend occultFromSim;
            if (OccultImaginaryFriend.TryGetOccultFromSim(target, out occultFromSim))
            {
                if (!occultFromSim.IsReal)
                {
                    return false;
                }
            }
            if (!Sim.GiveGift.Definition.DoesGiftForTargetSimExist(actor, target))
            {
                // The localized "NoGiftsToGive" text is picked by the actor's gender and passed
                // with no format arguments.
                greyedOutTooltipCallback = Sims3.Gameplay.Interactions.InteractionInstance.CreateTooltipCallback(Sim.GiveGift.GiveGiftLocalizeString(actor.IsFemale, "NoGiftsToGive", new object[0x0]));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The actor's current interaction is cast to GiveGift. If it is another type, null is
        /// passed to CalculateAcceptReject as the interaction.
        /// </summary>
        public static bool GiveGiftAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Sim.GiveGift interaction = actor.InteractionQueue.GetCurrentInteraction() as Sim.GiveGift;
            bool accepted = Sim.GiveGift.CalculateAcceptReject(actor, target, interaction);
            return accepted;
        }

        /// <summary>
        /// The buy decision comes entirely from the actor's SingerCareer.
        /// </summary>
        public static bool SellAlbumAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            SingerCareer singerCareer = actor.Occupation as SingerCareer;
            bool willBuy = singerCareer.DecideWhetherToBuyAlbum(actor, target);
            return willBuy;
        }

        /// <summary>
        /// Falls back to false when the current interaction is not a GiveTrackMix. Otherwise the
        /// mix decides.
        /// </summary>
        public static bool GiveTrackMixAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            bool accepted = false;
            Sim.GiveTrackMix mix = actor.CurrentInteraction as Sim.GiveTrackMix;
            if (mix != null)
            {
                accepted = mix.DecideWhetherToGiveTrackMix(actor, target);
            }
            return accepted;
        }

        /// <summary>
        /// The same cast-and-delegate pattern as the track-mix test, using SellRemixAlbum.
        /// </summary>
        public static bool SellRemixAlbumAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            bool accepted = false;
            Sim.SellRemixAlbum remix = actor.CurrentInteraction as Sim.SellRemixAlbum;
            if (remix != null)
            {
                accepted = remix.DecideWhetherToSellRemixAlbum(actor, target);
            }
            return accepted;
        }

        /// <summary>
        /// The same cast-and-delegate pattern, using TalkAboutDJSkill. Any other current
        /// interaction gives false.
        /// </summary>
        public static bool TalkAboutDJSkillAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            bool accepted = false;
            Sim.TalkAboutDJSkill skill = actor.CurrentInteraction as Sim.TalkAboutDJSkill;
            if (skill != null)
            {
                accepted = skill.DecideWhetherToTalkAboutDJSkill(actor, target);
            }
            return accepted;
        }

        /// <summary>
        /// Reads the skill from the definition of the actor's current TalkAboutSkill interaction. A
        /// non-null auto-reject result ends with false before any impress points are computed.
        /// Otherwise the impress points for that skill decide whether the social is accepted.
        /// </summary>
        public static bool IsTalkAboutSkillAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            TalkAboutSkill.Definition definition = actor.InteractionQueue.GetCurrentInteraction().InteractionDefinition as TalkAboutSkill.Definition;
            SkillNames skill = definition.Skill;
            if (CelebrityManager.AutoRejectSkill(actor, target) != null)
            {
                // Always reject...
                return false;
            }

            float celebrityImpressPointsForTalkAboutSkill = CelebrityManager.GetCelebrityImpressPointsForTalkAboutSkill(actor, target, skill, false);
            return CelebrityManager.DoImpressPointsTriggerAcceptingSocial(actor, target, celebrityImpressPointsForTalkAboutSkill);
        }

        /// <summary>
        /// Reruns the accept test instead of reusing a stored result. A nice rejection also needs
        /// the target to lack every trait in kTraitsForRejectMean.
        /// </summary>
        public static bool IsTalkAboutSkillRejectNice(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return (!IsTalkAboutSkillAccept(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && !target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean));
        }

        /// <summary>
        /// Reruns the accept test, then requires at least one trait from kTraitsForRejectMean on
        /// the target.
        /// </summary>
        public static bool IsTalkAboutSkillRejectMean(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return (!IsTalkAboutSkillAccept(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && target.TraitManager.HasAnyElement(CelebrityManager.kTraitsForRejectMean));
        }
   
    }
}
