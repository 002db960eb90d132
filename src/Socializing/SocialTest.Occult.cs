/*
 * Static availability tests for the partial SocialTest class, all sharing one signature (actor,
 * target, topic, isAutonomous, ref tooltip callback) and each returning whether a social
 * interaction may be offered or succeeds. They cover performance careers, werewolves, fairies,
 * witches, zombies, protection socials and weather or venue conditions. Werewolf "form" is judged
 * by the werewolf occult type together with the Werewolf or FeralChange buff. Several tests are
 * built by chaining others, passing the tooltip reference along. TestCanHavePerformanceDuel is the
 * only one here that assigns the tooltip itself. The tests keep no state of their own; they read
 * Sim managers and static tunables.
 */
using System;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Seasons;


using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Skills;


using Sims3.Gameplay.Tutorial;



using Sims3.Gameplay.UI;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Controllers;
using Sims3.Metadata;
using Sims3.Gameplay;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;
namespace Sims3.Gameplay.Socializing
{
	public partial class SocialTest
	{
		/// <summary>
		/// Passes only when the actor's performance career allows challenging the target and at
		/// least one show controller on the actor's current lot qualifies and can still accept a
		/// duel. If shows qualify but none has time left, it also sets a greyed-out tooltip
		/// explaining why.
		/// </summary>
		public static bool TestCanHavePerformanceDuel(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// These early exits return false without touching the tooltip, so the social is hidden
			// rather than greyed out.
			if (((actor == null) || (actor.Occupation == null)) || (actor.LotCurrent == null))
			{
				return false;
			}
			PerformanceCareer occupationAsPerformanceCareer = actor.OccupationAsPerformanceCareer;
			if (occupationAsPerformanceCareer == null)
			{
				return false;
			}
			if (!occupationAsPerformanceCareer.CanChallengeSimToPerformanceDuel(target))
			{
				return false;
			}
			// The search uses the lot the actor is on; the target's location is not consulted.
			IShowController[] objects = actor.LotCurrent.GetObjects<IShowController>();
			if (objects.Length == 0)
			{
				return false;
			}
			// canAcceptDuel wins over notEnoughTime. For example, with show A out of time and show
			// B with time, in either order, the result is canAcceptDuel true and notEnoughTime
			// false, because an accepting show clears the flag and a later out-of-time show cannot
			// set it again.
			bool canAcceptDuel = false;
			bool notEnoughTime = false;
			foreach (IShowController show in objects)
			{
				// A show qualifies only if it has an owner, is in SimFest, and both the actor and
				// the target pass its performer test.
				if (((show.OwnerProprietor != null) && show.InSimFest) && (show.BasicPerformerTest(actor) && show.BasicPerformerTest(target)))
				{
					Proprietor proprietor = show.OwnerProprietor.SimDescription.AssignedRole as Proprietor;
					if (proprietor.IsThereTimeToStillAcceptNewDuel())
					{
						canAcceptDuel = true;
						notEnoughTime = false;
					}
					else if (!canAcceptDuel)
					{
						notEnoughTime = true;
					}
				}
			}
			// If no show qualified at all, notEnoughTime is still false and the callback is left
			// as the caller passed it.
			if (!canAcceptDuel)
			{
				if (notEnoughTime)
				{
					// The delegate looks up the localized string only when the UI calls it, not
					// when the test runs.
					greyedOutTooltipCallback = delegate
					{
						return Localization.LocalizeString("Gameplay/Objects/Performance/ShowStage:NotEnoughTimeInSimFest", new object[0]);
					};
				}
				return false;
			}
			return true;
		}
		/// <summary>
		/// Only a performance career at or above the tunable level passes; any other occupation, or
		/// none, fails. The target is not examined.
		/// </summary>
		public static bool EverHeardOfMeTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Occupation != null)
			{
				PerformanceCareer career = actor.Occupation as PerformanceCareer;
				if (career == null)
				{
					return false;
				}
				return (career.Level >= ShowtimeSocialTunables.kLevelToSocialEverHeardOfMe);
			}
			return false;
		}
		/// <summary>
		/// Passes when the actor's performance career has a gig today; the target plays no part.
		/// </summary>
		public static bool EnthuseAboutUpcomingShowTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Occupation != null)
			{
				PerformanceCareer career = actor.Occupation as PerformanceCareer;
				if (career != null)
				{
					Gig gig = career.GetTodaysGig();
					if (gig != null)
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// The chance passed in grows with career level, for example level 3 gives 30 and level 10
		/// gives 100. With no occupation the test always fails.
		/// </summary>
		public static bool CareerSocialsAccept(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Occupation == null)
			{
				return false;
			}
			return RandomUtil.RandomChance((actor.Occupation.Level * 10));
		}
		/// <summary>
		/// Offered only to a target whose assigned role is a Proprietor, and only while the actor
		/// has no performance career yet.
		/// </summary>
		public static bool TestAskToJoinPerformanceCareer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!(target.SimDescription.AssignedRole is Proprietor))
			{
				return false;
			}
			if (actor.OccupationAsPerformanceCareer != null)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Depends only on the actor carrying the WhatJustHappened buff; the target is ignored.
		/// </summary>
		public static bool TestApologizeForBecomingWerewolf(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.BuffManager.HasElement(BuffNames.WhatJustHappened))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Checks only the werewolf occult type, so it passes in any form; a missing OccultManager
		/// counts as not a werewolf.
		/// </summary>
		public static bool TestSimIsAWerewolf(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ((actor.OccultManager != null) && actor.OccultManager.HasOccultType(OccultTypes.Werewolf))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Same as the actor-side check but applied to the target.
		/// </summary>
		public static bool TestTargetIsAWerewolf(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ((target.OccultManager != null) && target.OccultManager.HasOccultType(OccultTypes.Werewolf))
			{
				return true;
			}
			return false;
		}
		public static bool TestSimIsAWerewolfInHumanForm(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Counts as human form when the Sim is a werewolf but does not have the
			// Werewolf buff.
			if (((actor.OccultManager != null) && actor.OccultManager.HasOccultType(OccultTypes.Werewolf)) && (!actor.BuffManager.HasElement(BuffNames.Werewolf)))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// The bite needs a target with no occult type of any kind, not an alien and without the
		/// OnceBittenTwiceShy buff. The actor needs enough Lycanthropy skill and must be in
		/// werewolf form.
		/// </summary>
		public static bool TestSimIsAWerewolfAndCanBite(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.OccultManager.HasAnyOccultType())
			{
				return false;
			}
			if (target.SimDescription.IsAlien)
			{
				return false;
			}
			if (target.BuffManager.HasElement(BuffNames.OnceBittenTwiceShy))
			{
				return false;
			}
			// An actor without a SkillManager is treated as lacking the skill.
			if ((actor.SkillManager == null) || (actor.SkillManager.GetSkillLevel(SkillNames.Lycanthropy) < OccultWerewolf.kMinLycanthropyToBite))
			{
				return false;
			}
			// This is checked last, so it runs only once every target and skill condition has
			// passed.
			return TestSimIsAWerewolfInWerewolfForm(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}
		/// <summary>
		/// Werewolf form means having the werewolf occult type and the Werewolf buff at the same
		/// time.
		/// </summary>
		public static bool TestSimIsAWerewolfInWerewolfForm(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ((actor.OccultManager != null) && actor.OccultManager.HasOccultType(OccultTypes.Werewolf))
			{
				if (actor.BuffManager.HasElement(BuffNames.Werewolf))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Only the Werewolf buff is checked on both sims, not the occult type. A null BuffManager
		/// on either side makes the test fail.
		/// </summary>
		public static bool TestSimInWerewolfFormTalkingToSimInWerewolfForm(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (((actor.BuffManager != null) && actor.BuffManager.HasElement(BuffNames.Werewolf)) && ((target.BuffManager != null) && target.BuffManager.HasElement(BuffNames.Werewolf)))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Feral form is marked by the FeralChange buff on a werewolf.
		/// </summary>
		public static bool TestSimIsAWerewolfInFeralForm(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (((actor.OccultManager != null) && actor.OccultManager.HasOccultType(OccultTypes.Werewolf)) && actor.BuffManager.HasElement(BuffNames.FeralChange))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Mirrors TestSimIsAWerewolfInWerewolfForm, but for the target.
		/// </summary>
		public static bool TestSimIsTalkingToSimInWerewolfForm(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (((target.OccultManager != null) && target.OccultManager.HasOccultType(OccultTypes.Werewolf)) && target.BuffManager.HasElement(BuffNames.Werewolf))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Only the actor is examined; the target is ignored. An actor without an OccultManager
		/// passes.
		/// </summary>
		public static bool TestSimIsNotAWerewolfTalkingToSim(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ((actor.OccultManager != null) && actor.OccultManager.HasOccultType(OccultTypes.Werewolf))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Passes for a non-werewolf actor facing a target that is in werewolf form.
		/// </summary>
		public static bool TestNonWereWolfSimTalkingToSimInWereWolfForm(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (TestSimIsNotAWerewolfTalkingToSim(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && TestSimIsTalkingToSimInWerewolfForm(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback));
		}
		/// <summary>
		/// Passes when both sims are werewolves in any form.
		/// </summary>
		public static bool TestWerewolfTalkingToWerewolf(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (((actor.OccultManager != null) && actor.OccultManager.HasOccultType(OccultTypes.Werewolf)) && ((target.OccultManager != null) && target.OccultManager.HasOccultType(OccultTypes.Werewolf)));
		}
		/// <summary>
		/// A null actor fails. Otherwise the actor must have no occult type, must not be an alien,
		/// and must face a target in werewolf form. The actor's occult types are read through
		/// SimDescription here rather than through the Sim.
		/// </summary>
		public static bool TestSimAskingForWerewolfCurse(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor != null)
			{
				if (!actor.SimDescription.OccultManager.HasAnyOccultType() && !actor.SimDescription.IsAlien)
				{
					if (TestSimIsTalkingToSimInWerewolfForm(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// General romance eligibility is checked first, then both sims must carry the Werewolf
		/// buff.
		/// </summary>
		public static bool TestNuzzleRomanticCheck(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!actor.CanGetRomantic(target, false))
			{
				return false;
			}
			return TestSimInWerewolfFormTalkingToSimInWerewolfForm(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}
		/// <summary>
		/// The actor must have a wand according to MagicWand.HasWand, and the target must be in
		/// werewolf form.
		/// </summary>
		public static bool TestWerewolfPlayFetchWithWand(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!MagicWand.HasWand(actor))
			{
				return false;
			}
			if ((target.OccultManager != null) && target.OccultManager.HasOccultType(OccultTypes.Werewolf))
			{
				if (target.BuffManager.HasElement(BuffNames.Werewolf))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Both sims need the hidden witch trait, a Spellcasting skill at or above the ninth entry
		/// of MagicWand.kSpellLevels, and a wand. Any missing piece on either side fails the test.
		/// </summary>
		public static bool TestMagicWandEquipped(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!actor.HasTrait(TraitNames.WitchHiddenTrait))
			{
				return false;
			}
			if (!target.HasTrait(TraitNames.WitchHiddenTrait))
			{
				return false;
			}
			SpellcastingSkill element = actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
			SpellcastingSkill skill2 = target.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
			if ((element == null) || (skill2 == null))
			{
				return false;
			}
			if ((element.SkillLevel < MagicWand.kSpellLevels[8]) || (skill2.SkillLevel < MagicWand.kSpellLevels[8]))
			{
				return false;
			}
			if (!MagicWand.HasWand(actor) || !MagicWand.HasWand(target))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Passes only when the actor is a zombie and the target is not.
		/// </summary>
		public static bool TestIsActorZombifiedAndIsTargetEdible(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (actor.SimDescription.IsZombie && !target.SimDescription.IsZombie);
		}
		/// <summary>
		/// Request and Demand share the same skill and posture gates but split on the demand
		/// traits. An actor with any trait in kTraitsToDemandAGift fails Request and can pass
		/// Demand, so for any one actor the two tests never both pass. The actor must also not be a
		/// toad.
		/// </summary>
		public static bool TestShouldRequestFairyGift(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The target needs FairyMagic at least equal to the lowest of the three trick
			// thresholds. For example, thresholds of 2, 4 and 6 give 2.
			int num = Math.Min(Math.Min(OccultFairy.FairySocialPlayTrick.kRequiredleLevelForFlightOfFelicity, OccultFairy.FairySocialPlayTrick.kRequiredleLevelForGoldenToad), OccultFairy.FairySocialPlayTrick.kRequiredleLevelForInnerBeauty);
			if (target.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < num)
			{
				return false;
			}
			// Each sim must be standing or in the socializing posture; any other posture fails.
			if (!actor.Posture.Satisfies(CommodityKind.Standing, null) && !actor.Posture.Satisfies(CommodityKind.PostureSocializing, null))
			{
				return false;
			}
			if (!target.Posture.Satisfies(CommodityKind.Standing, null) && !target.Posture.Satisfies(CommodityKind.PostureSocializing, null))
			{
				return false;
			}
			if (actor.TraitManager.HasAnyElement(OccultFairy.kTraitsToDemandAGift))
			{
				return false;
			}
			if (actor.BuffManager.HasElement(BuffNames.ToadSim))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Demand variant. It passes only when the shared gates hold, the actor is not a toad, and
		/// the actor has at least one demand trait.
		/// </summary>
		public static bool TestShouldDemandFairyGift(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			int num = Math.Min(Math.Min(OccultFairy.FairySocialPlayTrick.kRequiredleLevelForFlightOfFelicity, OccultFairy.FairySocialPlayTrick.kRequiredleLevelForGoldenToad), OccultFairy.FairySocialPlayTrick.kRequiredleLevelForInnerBeauty);
			if (target.SkillManager.GetSkillLevel(SkillNames.FairyMagic) < num)
			{
				return false;
			}
			if (!actor.Posture.Satisfies(CommodityKind.Standing, null) && !actor.Posture.Satisfies(CommodityKind.PostureSocializing, null))
			{
				return false;
			}
			if (!target.Posture.Satisfies(CommodityKind.Standing, null) && !target.Posture.Satisfies(CommodityKind.PostureSocializing, null))
			{
				return false;
			}
			if (actor.BuffManager.HasElement(BuffNames.ToadSim))
			{
				return false;
			}
			if (actor.TraitManager.HasAnyElement(OccultFairy.kTraitsToDemandAGift))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// The pair checks are directional: a fairy actor with a human target passes here but fails
		/// TestSimToFairy.
		/// </summary>
		public static bool TestFairyToSim(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SimDescription.IsFairy && target.SimDescription.IsHuman)
			{
				return true;
			}
			return false;
		}
		public static bool TestSimToFairy(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SimDescription.IsHuman && target.SimDescription.IsFairy)
			{
				return true;
			}
			return false;
		}
		public static bool TestFairyToFairy(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SimDescription.IsFairy && target.SimDescription.IsFairy)
			{
				return true;
			}
			return false;
		}
		public static bool TestFairyToWerewolf(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SimDescription.IsFairy && target.SimDescription.IsWerewolf)
			{
				return true;
			}
			return false;
		}
		public static bool TestFairyToVampire(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SimDescription.IsFairy && target.SimDescription.IsVampire)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Needs both the StarvingForMoonlight buff on the actor and night time by the game clock.
		/// </summary>
		public static bool LamentMoonlessNightTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (actor.BuffManager.HasElement(BuffNames.StarvingForMoonlight) && SimClock.IsNightTime());
		}
		/// <summary>
		/// Each trick test blocks targets whose OccultManager disallows clothes changes, then
		/// compares the actor's own FairyMagic skill with that trick's threshold. The gift tests,
		/// by contrast, read the target's skill.
		/// </summary>
		public static bool TestFairySkillLevelForFlightOfFelicity(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ((target.OccultManager != null) && target.OccultManager.DisallowClothesChange())
			{
				return false;
			}
			return (actor.SkillManager.GetSkillLevel(SkillNames.FairyMagic) >= OccultFairy.FairySocialPlayTrick.kRequiredleLevelForFlightOfFelicity);
		}
		public static bool TestFairySkillLevelForGoldenToad(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ((target.OccultManager != null) && target.OccultManager.DisallowClothesChange())
			{
				return false;
			}
			return (actor.SkillManager.GetSkillLevel(SkillNames.FairyMagic) >= OccultFairy.FairySocialPlayTrick.kRequiredleLevelForGoldenToad);
		}
		public static bool TestFairySkillLevelForInnerBeauty(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ((target.OccultManager != null) && target.OccultManager.DisallowClothesChange())
			{
				return false;
			}
			return (actor.SkillManager.GetSkillLevel(SkillNames.FairyMagic) >= OccultFairy.FairySocialPlayTrick.kRequiredleLevelForInnerBeauty);
		}
		/// <summary>
		/// The outcome is up to the actor's fortune teller career, which is asked about the target
		/// by its SimDescriptionId.
		/// </summary>
		public static bool TestAcceptPrivateReading(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			FortuneTellerCareer occupation = actor.Occupation as FortuneTellerCareer;
			return occupation.CanGiveSimAPrivateReading(target.SimDescription.SimDescriptionId);
		}
		/// <summary>
		/// Because of short-circuit evaluation, the Historian buff is checked only after
		/// TestAskAboutRecentAction passes.
		/// </summary>
		public static bool TestHasVisitedVaultOfAntiquity(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (TestAskAboutRecentAction(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && actor.BuffManager.HasElement(BuffNames.Historian))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Both sims must carry the PromiseToProtect buff.
		/// </summary>
		public static bool TestProtectorBuffs(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.BuffManager.HasElement(BuffNames.PromiseToProtect) && target.BuffManager.HasElement(BuffNames.PromiseToProtect))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Service people and sims with an active role are always excluded. After that,
		/// player-directed use always passes, while autonomous use needs the actor to have a trait
		/// from Sim.kMakePromiseToProtectTraits, so an empty list makes it fail autonomously.
		/// </summary>
		public static bool TestMakePromiseToProtect(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ((target.SimDescription.IsServicePerson || target.SimDescription.HasActiveRole))
			{
				return false;
			}
			if (isAutonomous)
			{
				TraitNames[] kMakePromiseToProtectTraits = Sim.kMakePromiseToProtectTraits;
				for (int i = 0; i < kMakePromiseToProtectTraits.Length; i++)
				{
					TraitNames item = kMakePromiseToProtectTraits[i];
					if (actor.TraitManager.HasElement(item))
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				return true;
			}
		}
		/// <summary>
		/// Same autonomy rule using kAskToBeProtectedTraits, but with no service or role exclusion
		/// for the target.
		/// </summary>
		public static bool TestAskToBeProtect(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (isAutonomous)
			{
				TraitNames[] kAskToBeProtectedTraits = Sim.kAskToBeProtectedTraits;
				for (int i = 0; i < kAskToBeProtectedTraits.Length; i++)
				{
					TraitNames item = kAskToBeProtectedTraits[i];
					if (actor.TraitManager.HasElement(item))
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				return true;
			}
		}
		/// <summary>
		/// Same autonomy pattern using kConfessToWatchingWhileSleepingTraits.
		/// </summary>
		public static bool TestConfessToWatchingWhileSleeping(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (isAutonomous)
			{
				TraitNames[] kConfessToWatchingWhileSleepingTraits = Sim.kConfessToWatchingWhileSleepingTraits;
				for (int i = 0; i < kConfessToWatchingWhileSleepingTraits.Length; i++)
				{
					TraitNames item = kConfessToWatchingWhileSleepingTraits[i];
					if (actor.TraitManager.HasElement(item))
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				return true;
			}
		}
		/// <summary>
		/// Pure chance from the vampire tunable; neither sim affects the result.
		/// </summary>
		public static bool HypnoticGazeSuccess(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (RandomUtil.RandomChance(OccultVampire.kHypnoticGazeSuccessChance))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Counts any occult type on the target, or a ghost target according to TargetIsGhost.
		/// </summary>
		public static bool TestTargetIsOccult(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (((target.OccultManager != null) && target.OccultManager.HasAnyOccultType()) || TargetIsGhost(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Applies only the service-person and active-role exclusion, with no trait or autonomy
		/// gating.
		/// </summary>
		public static bool TestAskForProtection(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if ((target.SimDescription.IsServicePerson || target.SimDescription.HasActiveRole))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Snowball fights need seasons enabled and deep snow. The inside and outside variants are
		/// split only by where the target stands.
		/// </summary>
		public static bool TestSnowballFightTargetIsInside(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (!target.IsOutside && (SeasonsManager.Enabled && (SeasonsManager.CurrentSnowLevel == SnowLevel.Deep)));
		}
		public static bool TestSnowballFightTargetIsOutside(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (target.IsOutside && (SeasonsManager.Enabled && (SeasonsManager.CurrentSnowLevel == SnowLevel.Deep)));
		}
		/// <summary>
		/// Water balloon variants check only the target's location, with no weather condition.
		/// </summary>
		public static bool TestWaterBalloonFightTargetIsInside(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !target.IsOutside;
		}
		public static bool TestWaterBalloonFightTargetIsOutside(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.IsOutside;
		}
		/// <summary>
		/// Looks for contest stands on the actor's current lot that are in the world and have room
		/// for two sims. The first such stand passes the test, and a lot with none fails it.
		/// </summary>
		public static bool ChallengeToHotdogEatingContestTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			IHotdogEatingContestStand[] objects = actor.LotCurrent.GetObjects<IHotdogEatingContestStand>();
			foreach (IHotdogEatingContestStand standObject in objects)
			{
				if (((IGameObject) standObject).InWorld && ((IEatingContestStand) standObject).HasRoomForSpecifiedNumberOfSims(2))
				{
					return true;
				}
			}
			return false;
		}
	}
}
