/*
 * Static predicates that decide whether a social interaction is offered between an actor and a
 * target, plus a few that decide whether it succeeds. Every method only reads game state and
 * returns a bool; some also set the ref tooltip callback so the option shows greyed out with a
 * reason instead of being hidden. Several tests share private helpers: the ask-to-leave tests use
 * SimCanBeAskedToLeave, the two cheating tests call CommonCheatingTest with the arguments swapped,
 * and Fire and Dismiss both use CanFire. The pet variants screen out unicorns and wild horses,
 * then defer to the general test. The success checks rerun the matching availability test before
 * applying a performance threshold or a random roll.
 */
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Utilities;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialTest
	{
		/// <summary>
		/// Only the actor's Schmoozer trait matters here; the target is not consulted.
		/// </summary>
		public static bool TestComplimentTopic(Sim actor, Sim target)
		{
			return actor.HasTrait(TraitNames.Schmoozer);
		}

		public static bool TestAskToLeavePet(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Unicorns and wild horses are screened out first; every other pet goes through the
			// same rules as a human target.
			if (target.IsUnicorn || WildHorses.IsWildHorse(target))
			{
				return false;
			}
			return SocialTest.TestAskToLeave(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		public static bool TestAskToLeave(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Only the target's eligibility counts. A tooltip that SimCanBeAskedToLeave sets for a
			// broken time portal passes back to the caller through the ref parameter.
			return SocialTest.SimCanBeAskedToLeave(target, ref greyedOutTooltipCallback);
		}

		public static bool TestBlackmail(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The cast yields null for any occupation other than PrivateEye, or for no occupation,
			// so the test fails without a tooltip.
			PrivateEye privateEye = actor.Occupation as PrivateEye;
			if (privateEye == null)
			{
				return false;
			}
			if (privateEye.HasBlackmailOpportunityWithSim(target))
			{
				return true;
			}
			return false;
		}

		public static bool BlackmailSucceeds(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The actor's occupation is read directly a few lines below, so this is only
			// meaningful for an actor who has one. Both levels are clamped to 0..10 before they
			// index the modifier arrays, so a logic level of 12 uses the level-10 entry.
			int num = actor.SkillManager.GetSkillLevel(SkillNames.Logic);
			num = MathUtils.Clamp(num, 0, 10);
			int level = actor.Occupation.Level;
			level = MathUtils.Clamp(level, 0, 10);
			float num2 = PrivateEye.kBlackmailBaseChanceSuccess * PrivateEye.kBlackmailChanceModifierPerLogicLevel[num] * PrivateEye.kBlackmailChanceModifierPerPrivateEyeLevel[level];
			// The product of the base chance and both multipliers is treated as a probability in
			// 0..1. For example, a base of 0.5 with modifiers of 1.2 and 1.0 gives a 0.6 chance.
			return RandomUtil.RandomChance01(num2);
		}

		public static bool TestAskToHangOut(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Children and younger can't use this social. Targets already in a visit situation are
			// excluded next.
			if (actor.SimDescription.ChildOrBelow)
			{
				return false;
			}
			if (VisitSituation.IsSocializing(target))
			{
				return false;
			}
			Lot lotCurrent = target.LotCurrent;
			// LotCurrent can be null; in that case the newspaper-delivery exclusion is skipped and
			// the test passes.
			if (lotCurrent != null)
			{
				if (lotCurrent.HasVirtualResidentialSlots && target.IsPerformingAnyServiceOfType(ServiceType.NewspaperDelivery))
				{
					return false;
				}
			}
			return true;
		}

		public static bool TestAskEveryoneToLeave(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Only a host at home can use this. The target must pass the same eligibility rules as
			// a single ask-to-leave.
			if (!actor.IsAtHome)
			{
				return false;
			}
			if (!SocialTest.SimCanBeAskedToLeave(target, ref greyedOutTooltipCallback))
			{
				// The tooltip is cleared so that a reason raised by the eligibility check never
				// shows on this group social.
				greyedOutTooltipCallback = null;
				return false;
			}
			// When ParentsLeavingTownSituation.BreakUpPartyTest holds for this pair, this social
			// is withheld.
			if (ParentsLeavingTownSituation.BreakUpPartyTest(actor, target))
			{
				return false;
			}
			int num = 0;
			List<Sim> sims = actor.LotHome.GetSims();
			// The loop counts sims on the actor's home lot who are not at home there and who could
			// be asked to leave. For example, three visitors of whom one is a burglar give a count
			// of 2, so the social is offered.
			for (int i = 0; i < sims.Count; i++)
			{
				Sim sim = sims[i];
				if (!sim.IsAtHome)
				{
					if (SocialTest.SimCanBeAskedToLeave(sim, ref greyedOutTooltipCallback))
					{
						num++;
					}
				}
			}
			// The loop may have set a tooltip while checking some other visitor, so it is cleared
			// before returning.
			greyedOutTooltipCallback = null;
			return num >= 2;
		}

		/// <summary>
		/// These rules are shared by every ask-to-leave test. Each excluding case returns false,
		/// and only the broken-portal case gives a reason.
		/// </summary>
		private static bool SimCanBeAskedToLeave(Sim sim, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (FutureHobo.IsSimFutureHobo(sim) || TimeTravelerRole.IsSimTimeTravelerRole(sim))
			{
				// LotCurrent is dereferenced directly here, so this branch expects the sim to be
				// on a lot.
				CommercialLotSubType commercialLotSubType = sim.LotCurrent.CommercialLotSubType;
				if (commercialLotSubType == CommercialLotSubType.kEP11_TimeTravelerLot)
				{
					return false;
				}
			}
			// Firable service sims, burglars, police who are not in a socializing police
			// situation, and paparazzi can't be asked to leave.
			if ((sim.Service != null && sim.CanBeFired) || (sim.Service is Burglar || (sim.Service is Police && !PoliceSituation.IsPoliceSocializing(sim)) || RolePaparazzi.IsSimPaparazzi(sim)))
			{
				return false;
			}
			OccultImaginaryFriend occultImaginaryFriend;
			// An imaginary friend that is not yet real can't be asked to leave.
			if (OccultImaginaryFriend.TryGetOccultFromSim(sim, out occultImaginaryFriend) && !occultImaginaryFriend.IsReal)
			{
				return false;
			}
			if (sim.OccultManager != null)
			{
				OccultGenie occultGenie = sim.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
				if (occultGenie != null && occultGenie.IsTiedToLamp)
				{
					return false;
				}
				// A time-traveler sim can't leave while the opportunity portal is broken. The
				// tooltip names the sim and asks for the portal to be repaired.
				if (sim.OccultManager.HasOccultType(OccultTypes.TimeTraveler) && CauseEffectService.OpportunityPortal != null && CauseEffectService.OpportunityPortal.IsBroken)
				{
					greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/Miscellaneous/TimePortal:MustRepairTimePortal", new object[]
					{
						sim
					}));
					return false;
				}
			}
			// As a last step, a child who is in a daycare situation can't be sent away.
			return DaycareSituation.GetDaycareSituationForChild(sim) == null;
		}

		public static bool TestShoo(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// These are the same service, burglar, police and paparazzi exclusions as
			// SimCanBeAskedToLeave. The imaginary-friend, genie and daycare rules are not applied
			// here.
			if ((target.Service != null && target.CanBeFired) || (target.Service is Burglar || (target.Service is Police && !PoliceSituation.IsPoliceSocializing(target)) || RolePaparazzi.IsSimPaparazzi(target)))
			{
				return false;
			}
			if (target.OccultManager != null && target.OccultManager.HasOccultType(OccultTypes.TimeTraveler) && CauseEffectService.OpportunityPortal != null && CauseEffectService.OpportunityPortal.IsBroken)
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/Miscellaneous/TimePortal:MustRepairTimePortal", new object[]
				{
					actor
				}));
				return false;
			}
			return true;
		}

		public static bool TestSpar(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			MartialArts skill = actor.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);
			MartialArts skill2 = target.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);
			// Both sims need a MartialArts skill that allows sparring. Missing skills and
			// pregnancy hide the social silently.
			if (skill == null || !skill.CanSpar || skill2 == null || !skill2.CanSpar)
			{
				return false;
			}
			if (actor.SimDescription.IsVisuallyPregnant || target.SimDescription.IsVisuallyPregnant)
			{
				return false;
			}
			// Only the actor's motives are checked. Failing them greys the social out with a
			// fatigue tooltip rather than hiding it.
			if (!MartialArts.IsSimsMotiveSparWorthy(actor))
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/HobbiesSkills/BoardBreaker:CannotBeFatigued", new object[]
				{
					actor
				}));
				return false;
			}
			return true;
		}

		public static bool TestChallengeSpar(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			MartialArts skill = actor.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);
			MartialArts skill2 = target.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);
			// All paths except the fatigue-passing one in Beijing end at the final return false. A
			// tooltip is set only when the challenger matches this target.
			if (skill != null && skill.CanParticipateInTournaments)
			{
				if (skill2 != null && skill2.CanParticipateInTournaments)
				{
					SimDescription tournamentChallenger = skill.TournamentChallenger;
					if (tournamentChallenger != null)
					{
						// Casting to object makes this a reference comparison: the stored
						// challenger must be this exact target's SimDescription.
						if ((object)tournamentChallenger == target.SimDescription)
						{
							// With the right challenger but the wrong world, the tooltip says
							// sparring is only possible in China.
							if (GameUtils.GetCurrentWorld() == WorldName.Beijing)
							{
								if (MartialArts.IsSimsMotiveSparWorthy(actor))
								{
									return true;
								}
								greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/HobbiesSkills/BoardBreaker:CannotBeFatigued", new object[]
								{
									actor
								}));
							}
							else
							{
								greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(MartialArts.LocalizeString(actor.IsFemale, "CanSparOnlyInChina", new object[]
								{
									actor,
									target
								}));
							}
						}
					}
				}
			}
			return false;
		}

		public static bool TestInviteIn(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Offered until the target has been greeted on the actor's home lot.
			return !target.IsGreetedOnLot(actor.LotHome);
		}

		public static bool TestInviteInPet(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Unicorns and wild horses are excluded, then the human invite-in rule applies.
			if (target.IsUnicorn || WildHorses.IsWildHorse(target))
			{
				return false;
			}
			return SocialTest.TestInviteIn(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		public static bool TestInviteEveryoneIn(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Service sims are refused. Beyond that, the target itself is not checked for
			// greeting; only the head count matters.
			if (target.Service != null)
			{
				return false;
			}
			if (!actor.IsAtHome)
			{
				return false;
			}
			int num = 0;
			// Without a home lot the count stays 0 and the test fails.
			if (actor.LotHome != null)
			{
				List<Sim> sims = actor.LotHome.GetSims();
				for (int i = 0; i < sims.Count; i++)
				{
					Sim sim = sims[i];
					if (!sim.IsAtHome)
					{
						// The loop counts visitors on the home lot who have not been greeted
						// there. At least two are needed, mirroring the ask-everyone-to-leave
						// rule.
						if (!sim.IsGreetedOnLot(actor.LotHome))
						{
							num++;
						}
					}
				}
			}
			return num >= 2;
		}

		public static bool TestInviteToVIP(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.Service != null)
			{
				return false;
			}
			// The sims must already have a relationship. Boyfriend and fiance partners are
			// excluded.
			Relationship relationship = actor.GetRelationship(target, false);
			if (relationship == null)
			{
				return false;
			}
			if (relationship.CurrentLTR == LongTermRelationshipTypes.Boyfriend || relationship.CurrentLTR == LongTermRelationshipTypes.Fiance)
			{
				return false;
			}
			Lot lotCurrent = actor.LotCurrent;
			Lot lotCurrent2 = target.LotCurrent;
			// Both sims must be on the same lot, and that lot must be a VIP resort.
			if (lotCurrent != lotCurrent2 || lotCurrent.CommercialLotSubType != CommercialLotSubType.kEP11_ResortVIP)
			{
				return false;
			}
			// Members of the same household skip the age rules. Otherwise young adults and older
			// can't invite teens or younger, teens can invite only teens, and children only
			// children.
			if (actor.Household != target.Household)
			{
				if (actor.SimDescription.YoungAdultOrAbove && target.SimDescription.TeenOrBelow)
				{
					return false;
				}
				if (actor.SimDescription.Teen && !target.SimDescription.Teen)
				{
					return false;
				}
				if (actor.SimDescription.Child && !target.SimDescription.Child)
				{
					return false;
				}
			}
			// Finally, the actor must be a guest staying in the VIP area of this lot.
			if (lotCurrent.IsStayInResortVIP(actor))
			{
				return true;
			}
			return false;
		}

		public static bool TestInviteOver(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The actor must be away from home, and the target must not share the actor's home
			// lot.
			if (actor.IsAtHome)
			{
				return false;
			}
			if (actor.LotHome == target.LotHome)
			{
				return false;
			}
			// Blood relatives skip this rule. Anyone else must be on the same side of the child
			// boundary as the actor.
			if (!actor.SimDescription.IsBloodRelated(target.SimDescription))
			{
				if (actor.SimDescription.ChildOrBelow && !target.SimDescription.ChildOrBelow)
				{
					return false;
				}
				if (!actor.SimDescription.ChildOrBelow && target.SimDescription.ChildOrBelow)
				{
					return false;
				}
			}
			// A target with the angry-ghost motive can't be invited over.
			if (target.Motives != null && target.Motives.HasMotive(CommodityKind.BeAngryGhost))
			{
				return false;
			}
			if (target.SimDescription.HasActiveRole)
			{
				Proprietor proprietor = target.SimDescription.AssignedRole as Proprietor;
				if (proprietor != null)
				{
					IShowController showController = proprietor.RoleGivingObject as IShowController;
					if (showController != null)
					{
						// A proprietor whose role comes from a show controller is refused while
						// the current hour is inside the role times. For example, with times 18 to
						// 23, an hour of 20 refuses the invite.
						float hoursPassedOfDay = SimClock.HoursPassedOfDay;
						float num;
						float num2;
						showController.GetRoleTimes(out num, out num2);
						if (SimClock.IsTimeBetweenTimes(hoursPassedOfDay, num, num2))
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		public static bool TestEmbrace(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Unflirty actors need liking of at least 80 with the target, and with no relationship
			// they are refused. Every other actor passes.
			if (actor.TraitManager.HasElement(TraitNames.Unflirty))
			{
				Relationship relationship = Relationship.Get(actor, target, false);
				if (relationship != null && relationship.LTR.Liking >= 80f)
				{
					return true;
				}
				return false;
			}
			return true;
		}

		public static bool TestAskForFood(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// A teen or younger asks a young adult or older who has some cooking skill and is on
			// their own home lot.
			if (!actor.SimDescription.TeenOrBelow)
			{
				return false;
			}
			if (!target.SimDescription.YoungAdultOrAbove)
			{
				return false;
			}
			if (target.SkillManager.GetSkillLevel(SkillNames.Cooking) < 1)
			{
				return false;
			}
			if (target.LotCurrent != target.LotHome)
			{
				return false;
			}
			return true;
		}

		public static bool TestAskForPromotion(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Boss identity is compared by SimDescription. The actor's level must be below the
			// configured ceiling for asking.
			if (actor.Occupation != null && actor.Occupation.Boss == target.SimDescription && actor.Occupation.Level < Conversation.AskForPromotionMaximumLevel)
			{
				return true;
			}
			return false;
		}

		public static bool ShouldReceivePromotion(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Success requires availability plus performance at or above the normal minimum, or a
			// Schmoozer meeting its own minimum. Because of the OR, the trait only helps when that
			// minimum is lower: with 80 and 60, a Schmoozer at 70 succeeds.
			return SocialTest.TestAskForPromotion(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && (actor.Occupation.Performance >= SocialComponent.kAskForPromotionMinPerformanceSuccess || (actor.HasTrait(TraitNames.Schmoozer) && actor.Occupation.Performance >= SocialComponent.kAskForPromotionMinPerformanceSuccessSchmoozer));
		}

		public static bool TestAskForRaise(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Unlike promotion, a raise has no level ceiling; only the boss relationship matters.
			if (actor.Occupation != null && actor.Occupation.Boss == target.SimDescription)
			{
				return true;
			}
			return false;
		}

		public static bool ShouldReceiveRaise(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// This uses the same two-threshold rule as promotions, with the raise constants.
			return SocialTest.TestAskForRaise(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && (actor.Occupation.Performance >= SocialComponent.kAskForRaiseMinPerformanceSuccess || (actor.HasTrait(TraitNames.Schmoozer) && actor.Occupation.Performance >= SocialComponent.kAskForRaiseMinPerformanceSuccessSchmoozer));
		}

		public static bool TestAskAboutOccupation(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Service sims and sims in an academic career are excluded. Otherwise the social is
			// offered until the target's career is known to the actor.
			if (target.Service != null)
			{
				return false;
			}
			if (target.OccupationAsAcademicCareer != null)
			{
				return false;
			}
			Relationship relationship = Relationship.Get(actor, target, false);
			return relationship == null || !relationship.InformationAbout(target).CareerKnown;
		}

		public static bool TestFire(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Fire and Dismiss both depend only on whether the target can be fired; the actor is
			// ignored.
			return SocialTest.CanFire(actor, target);
		}

		public static bool TestDismiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return SocialTest.CanFire(actor, target);
		}

		private static bool CanFire(Sim actor, Sim target)
		{
			return target.CanBeFired;
		}

		public static bool TestAskForHand(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The target must be a parent or step-parent of the actor's partner.
			SimDescription partner = actor.Partner;
			if (partner == null || !partner.Genealogy.IsParentOrStepParent(target.Genealogy))
			{
				return false;
			}
			Relationship relationship = Relationship.Get(actor.SimDescription, partner, false);
			// The actor and partner must be engaged or married, and the parents' blessing bit must
			// not be set yet. With no relationship the test fails.
			if (relationship != null && !relationship.HasInteractionBitSet(LongTermRelationship.InteractionBits.HaveParentsBlessed))
			{
				if (relationship.LTR.CurrentLTR == LongTermRelationshipTypes.Engaged || relationship.LTR.CurrentLTR == LongTermRelationshipTypes.Married)
				{
					return true;
				}
			}
			return false;
		}

		public static bool TestAskAboutPartner(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Not offered toward the actor's own partner. Otherwise it is offered until the actor
			// knows the target's partner.
			if (actor.Partner != null && actor.Partner == target.SimDescription)
			{
				return false;
			}
			Relationship relationship = Relationship.Get(actor, target, false);
			return relationship == null || !relationship.InformationAbout(target).PartnerKnown;
		}

		public static bool TestAskSign(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Relationship relationship = Relationship.Get(actor, target, false);
			// Offered until the sign is known, and never for an EP11 bot target.
			return (relationship == null || !relationship.InformationAbout(target).SignKnown) && !target.SimDescription.IsEP11Bot;
		}

		public static bool TestAskAlmaMater(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			bool result = true;
			// The conditions are combined with the non-short-circuiting &=, so every line runs
			// even after one fails. The test needs EP8 or EP9, an alma mater or any degree entry,
			// and the alma mater still unknown.
			result &= (GameUtils.IsInstalled(ProductVersion.EP8) || GameUtils.IsInstalled(ProductVersion.EP9));
			bool flag = target.SimDescription.AlmaMater != AlmaMater.None;
			bool flag2 = target.CareerManager != null && target.CareerManager.DegreeManager != null && target.CareerManager.DegreeManager.GetDegreeEntries().Count != 0;
			result &= (flag || flag2);
			Relationship relationship = Relationship.Get(actor, target, false);
			result &= (relationship == null || !relationship.InformationAbout(target).AlmaMaterKnown);
			return result;
		}

		public static bool TestQuitJob(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// This is the same check as TestAskForRaise: the target must be the actor's boss.
			if (actor.Occupation != null && actor.Occupation.Boss == target.SimDescription)
			{
				return true;
			}
			return false;
		}

		public static bool TestBegForJobBack(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.CareerManager.QuitCareers.Count > 0)
			{
				Occupation occupation = target.CareerManager.Occupation;
				if (occupation != null)
				{
					// A quit career matches when the target was its boss and it has the same Guid
					// as the target's current occupation. The first match with a non-null
					// CareerLoc makes the social available.
					foreach (Occupation current in actor.CareerManager.QuitCareers.Values)
					{
						if (current.Boss != null && current.Boss == target.SimDescription)
						{
							if (current.Guid == occupation.Guid)
							{
								if (occupation.CareerLoc != null)
								{
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		public static bool TestExpressCondolencesToVictim(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// This is the complement of TestExpressSympathyForVictim: offered only when the target
			// is the topic's parameter.
			if (target.SimDescription == topic.Parameter)
			{
				return true;
			}
			return false;
		}

		public static bool TestExpressSympathyForVictim(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Offered to everyone except the victim named by the topic.
			if (target.SimDescription == topic.Parameter)
			{
				return false;
			}
			return true;
		}

		public static bool TestAccuseOfCheating(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The target is the betrayer and the actor the victim. TestConfessCheating passes the
			// arguments the other way round.
			return SocialTest.CommonCheatingTest(target, actor);
		}

		public static bool TestWhatDoTheySayAboutMe(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The social needs a selectable actor with non-zero reputation, and is not offered
			// toward the actor's partner.
			return actor.IsSelectable && actor.SimDescription.Reputation != 0 && actor.Partner != target.SimDescription;
		}

		public static bool TestConfessCheating(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return SocialTest.CommonCheatingTest(actor, target);
		}

		private static bool CommonCheatingTest(Sim betrayer, Sim victim)
		{
			Relationship relationship = Relationship.Get(betrayer, victim, false);
			BuffBetrayed.BuffInstanceBetrayed buffInstanceBetrayed;
			// The pair must be romantic, and the victim must not already feel betrayed by this
			// betrayer. The betrayer must have more than one active romance, so one romance alone
			// never counts as cheating.
			return relationship != null && relationship.AreRomantic() && !BuffBetrayed.DoesSimFeelBetrayed(victim, betrayer.SimDescription, out buffInstanceBetrayed) && RomanceVisibilityState.GetActiveRomanceCount(betrayer.SimDescription) > 1;
		}

		public static bool TestTellAboutBetrayersOtherRelationship(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return SocialTest.CanActorTellTargetAboutTargetsIgnoranceOfBetrayal(actor, target);
		}

		public static bool CanActorTellTargetAboutTargetsIgnoranceOfBetrayal(Sim actor, Sim target)
		{
			RomanceVisibilityState romanceVisibilityState = RomanceVisibilityState.GetRomanceVisibilityState(actor.SimDescription, target.SimDescription);
			// An active romance visibility state between actor and target blocks telling.
			// Otherwise the result depends only on whether the target has a recorded betrayer.
			if (romanceVisibilityState != null && romanceVisibilityState.IsActive)
			{
				return false;
			}
			SimDescription simDescription;
			return RomanceVisibilityState.TryGetBetrayer(target, out simDescription);
		}

		public static bool TestStop(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Selectable targets can't be stopped. Others must be busy with an interaction and not
			// in a conversation that includes the actor.
			if (target.IsSelectable)
			{
				return false;
			}
			return target.CurrentInteraction != null && (target.Conversation == null || !target.Conversation.Members.Contains(actor));
		}

		public static bool IsActorInSameHouseholdOrHasLikingWithTarget(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The checks run in order from cheapest to broadest: same household, blood relation,
			// liking strictly above the family-social minimum, and finally valid daycare provider
			// for the target's workday situation.
			if (actor.Household == target.Household)
			{
				return true;
			}
			if (actor.Genealogy.IsBloodRelated(target.Genealogy))
			{
				return true;
			}
			Relationship relationship = actor.GetRelationship(target, false);
			if (relationship != null && relationship.LTR.Liking > Conversation.kMinimumLikingForFamilyOrientedSocials)
			{
				return true;
			}
			DaycareWorkdaySituation daycareWorkdaySituation = DaycareSituation.GetDaycareSituationForSim(target) as DaycareWorkdaySituation;
			return daycareWorkdaySituation != null && daycareWorkdaySituation.IsValidDaycareProvider(actor);
		}

		public static bool TestRequestGoToBed(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// A young adult or older can send a teen or younger to bed only if they also pass the
			// family-or-liking check above.
			return target.SimDescription.TeenOrBelow && actor.SimDescription.YoungAdultOrAbove && SocialTest.IsActorInSameHouseholdOrHasLikingWithTarget(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}
	}
}
