/*
 * Static yes/no tests that decide whether a Sim may be offered, or autonomously pick, a social
 * interaction, mostly for mermaids, robots, tune-ups, jetpacks and a few expansion-specific
 * socials. Nearly all share the signature (actor, target, topic, isAutonomous, ref
 * greyedOutTooltipCallback); a few set the callback when they fail so the player sees why the
 * option is greyed out. Many tests are built from others: the mermaid tests chain through a common
 * test and an underwater test, and the tune-up tests chain through TestCanBeTunedUpCommon and each
 * other. TestTuneUpSuccess and ShowOffFlyingSkillsSuccessChance are random rolls that read tuning
 * tables, so the same inputs can give different results. FindATeenOrBelowWithinRadius does the
 * search behind IsTeenOrBelowNearbyPosition.
 */
using System.Collections;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.TimeTravel;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Fishing;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialTest
	{
		#region Methods
		/// <summary>
		/// Runs cheap checks in order and stops at the first failure. The age must allow nudity, a
		/// bathing clothes change must resolve to the Naked category, the Sim must not be
		/// Bonehilda, must not be singed, and must carry no transform buff.
		/// </summary>
		public static bool CanSimSwitchToNakedOutfitForSketching(Sim target)
		{
			if (!target.AcceptableClothingCategoryForAge(OutfitCategories.Naked))
			{
				return false;
			}
			OutfitCategories outfitCategories;
			
			// The bathing clothes-change lookup is used as a probe. It passes only when that
			// change succeeds and lands on Naked, so any Sim whose bathing outfit is something
			// else fails here.
			bool flag = target.GetOutfitForClothingChange(Sim.ClothesChangeReason.GoingToBathe, out outfitCategories);
			if (!flag || outfitCategories != OutfitCategories.Naked)
			{
				return false;
			}
			if (target.SimDescription.IsBonehilda)
			{
				return false;
			}
			// A Singed outfit and either singed buff each block the switch.
			if (target.CurrentOutfitCategory == OutfitCategories.Singed || target.BuffManager.HasElement(BuffNames.Singed) || target.BuffManager.HasElement(BuffNames.SingedElectricity))
			{
				return false;
			}
			return !target.BuffManager.HasTransformBuff();
		}

		public static bool IsTeenOrBelowNearbyPosition(Vector3 position, float radius)
		{
			return SocialTest.FindATeenOrBelowWithinRadius(position, radius) != null;
		}

		/// <summary>
		/// Builds a candidate list from two sources and returns the first teen-or-younger Sim
		/// found, or null. The sources are every Sim on the lot containing the position, with no
		/// distance limit, and, only when the position is outdoors, Sims within the radius. When
		/// the position is indoors the radius is never used.
		/// </summary>
		public static Sim FindATeenOrBelowWithinRadius(Vector3 position, float radius)
		{
			Sim sim = null;
			LotLocation lot = default(LotLocation);
			// A lot hash of ulong.MaxValue is treated below as "no lot at this position".
			ulong lotHash = World.GetLotLocation(position, ref lot);
			bool flag = World.IsPositionOutside(position);
			List<Sim> list = new List<Sim>();
			
			if (lotHash != ulong.MaxValue)
			{
				Lot lot2 = LotManager.GetLot(lotHash);
				if (lot2 != null)
				{
					list.AddRange(lot2.GetSims());
				}
			}
			if (flag)
			{
				List<Sim> list2 = new List<Sim>((IEnumerable<Sim>)Queries.GetObjects<Sim>(position, radius));
				foreach (Sim current in list2)
				{
					// Off-lot Sims, Sims with no current lot, and every Sim when there is no lot
					// are added. Sims on this lot were already added above, so the filter keeps
					// them from appearing twice.
					if (current.LotCurrent == null || lotHash == ulong.MaxValue || current.LotCurrent.LotId != lotHash)
					{
						list.Add(current);
					}
				}
			}
			foreach (Sim current2 in list)
			{
				if (current2.SimDescription.TeenOrBelow && current2.ObjectId.IsValid)
				{
					// Example: a position inside a house gives flag false, so only lot Sims are
					// checked, and a child anywhere on that lot is returned. On an open street
					// with no lot, a nearby child is returned only if it is outside.
					if (current2.LotCurrent != null && current2.LotCurrent.LotId == lotHash)
					{
						sim = current2;
						break;
					}
					if (flag && current2.IsOutside)
					{
						sim = current2;
						break;
					}
				}
			}
			return sim;
		}

		/// <summary>
		/// Only user-directed requests pass. The actor must not already have the junior mascot
		/// trait, must be able to change clothes given any occult state, and must not be pregnant.
		/// </summary>
		public static bool TestAskForMascotTraining(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (isAutonomous)
			{
				return false;
			}
			if (actor.TraitManager.HasElement(TraitNames.JuniorMascotHiddenTrait))
			{
				return false;
			}
			if (actor.OccultManager.DisallowClothesChange())
			{
				return false;
			}
			if (actor.SimDescription.IsPregnant)
			{
				return false;
			}
			
			
			// The target counts as a mascot through a mascot service, a mascot role, or the
			// UniversityMascot check, whichever matches first.
			if (target.IsPerformingAnyServiceOfType(ServiceType.UniversityMascot) || target.SimDescription.AssignedRole is UniversityMascotRole)
			{
				return true;
			}
			return UniversityMascot.IsActiveMascot(target);
		}

		/// <summary>
		/// Fails at once unless some lot holds the MermaidsSecret discovery.
		/// WhosTheSelectableSimAndWhosMerm then sorts the pair into sim and sim2, and fails if it
		/// cannot.
		/// </summary>
		public static bool MermaidShowHiddenIslandProcCommonTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Lot randomLotWithDiscoveryType = UnchartedIslandMarker.GetRandomLotWithDiscoveryType(UnchartedIslandMarker.DiscoveryType.MermaidsSecret);
			if (randomLotWithDiscoveryType == null)
			{
				return false;
			}
			Sim sim = null;
			Sim sim2 = null;
			if (!OccultMermaid.WhosTheSelectableSimAndWhosMerm(actor, target, ref sim, ref sim2))
			{
				return false;
			}
			Relationship relationship = Relationship.Get(sim2, sim, true);
			// Passes only when the test runs autonomously, sim2 is the selected Sim, and sim is an
			// NPC from another household on the same lot. sim2's liking toward sim must also reach
			// MinLTRToBeShownTheWay. The liking check comes last in the chain, so the
			// relationship's LTR is read only after every other condition holds.
			return sim2 == PlumbBob.SelectedActor && sim.IsNPC && isAutonomous && sim.Household != sim2.Household && sim.LotCurrent == sim2.LotCurrent && relationship.LTR.Liking >= OccultMermaid.ShowHiddenCay.MinLTRToBeShownTheWay;
		}

		public static bool MermaidShowHiddenIslandProcLandTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!MermaidShowHiddenIslandProcCommonTest(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
			{
				return false;
			}
			// The land variant needs neither Sim to be scuba diving; the water variant below needs
			// both to be.
			bool flag = actor.Posture is ScubaDiving;
			bool flag2 = target.Posture is ScubaDiving;
			return !flag && !flag2;
		}

		public static bool MermaidShowHiddenIslandProcWaterTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!MermaidShowHiddenIslandProcCommonTest(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback))
			{
				return false;
			}
			bool flag = actor.Posture is ScubaDiving;
			bool flag2 = target.Posture is ScubaDiving;
			return flag && flag2;
		}

		public static bool MermaidUnderwaterSocialProcTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Needs both Sims underwater on the same lot and exactly one of them a mature mermaid.
			return UnderwaterSocialProcTest(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && MermaidSocialProcTest(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		public static bool MermaindInviteOnLandSocialTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Adds a different-household requirement on top of the underwater mermaid test.
			return actor.Household != target.Household && MermaidUnderwaterSocialProcTest(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		public static bool UnderwaterSocialProcTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Both Sims must share a current lot and both must be in the ScubaDiving posture.
			return actor.LotCurrent == target.LotCurrent && actor.Posture is ScubaDiving && target.Posture is ScubaDiving;
		}

		public static bool MermaidSocialProcTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The != acts as an exclusive or. A mermaid and a non-mermaid pass; two mermaids, or
			// two non-mermaids, fail.
			return actor.SimDescription.IsMatureMermaid != target.SimDescription.IsMatureMermaid;
		}

		public static bool MermaidAskAboutFishPartsSocialTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Unlike the symmetric mermaid test, this one is directional: only a non-mermaid actor
			// may ask a mature-mermaid target.
			return UnderwaterSocialProcTest(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && !actor.SimDescription.IsMatureMermaid && target.SimDescription.IsMatureMermaid;
		}

		public static bool MermaidLandBeAskedAboutSecretSocialProcTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return UnchartedIslandMarker.DoesMarkerOfTypeExist(UnchartedIslandMarker.DiscoveryType.MermaidsSecret) && MermaidSocialProcTest(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		public static bool LifeguardM2MLevelTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			
			// The actor's occupation must be Lifeguard at or above the level set in
			// Lifeguard.kCustomLevelForM2M.
			return actor.Occupation is Lifeguard && actor.Occupation.Level >= Lifeguard.kCustomLevelForM2M;
		}

		public static bool DoesActorOwnResortTargetIsOn(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Rules out Sims in the same household, targets on a non-commercial lot, and resort
			// workers before searching the actor's property list.
			if (actor.Household == target.Household || target.LotCurrent.LotType != LotType.Commercial || ResortManager.IsResortWorker(target))
			{
				return false;
			}
			if (actor.Household.RealEstateManager != null)
			{
				// Passes when any resort-type property owned by the actor has the lot id of the
				// lot the target is on. With no real estate manager the result is false.
				foreach (PropertyData current in actor.Household.RealEstateManager.AllProperties)
				{
					if (current.LotType == CommercialLotSubType.kEP10_Resort && current.LotId == target.LotCurrent.LotId)
					{
						return true;
					}
				}
			}
			return false;
		}

		public static bool AskToChangePortTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Lot lotHome = actor.LotHome;
			Lot lotHome2 = target.LotHome;
			// The target must be at its own home, the two Sims must live on different lots, and
			// both of those lots must be houseboats.
			return !(target.LotCurrent != lotHome2) && !(lotHome == lotHome2) && lotHome.IsHouseboatLot() && lotHome2.IsHouseboatLot();
		}

		public static bool TargetNotInBedPosture(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !(target.Posture is IBedPosture);
		}

		public static bool TestDocHowCanIHelp(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Requires the future world and at least one recorded trip to the future. A count of
			// zero fails.
			if (!GameUtils.IsFutureWorld())
			{
				return false;
			}
			
			CauseEffectService instance = CauseEffectService.GetInstance();
			return instance.GetTimesTraveledToFuture() != 0;
		}

		public static bool TestDocHowCanIHelpOpportunity(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			OpportunityManager opportunityManager = actor.OpportunityManager;
			// A missing opportunity manager counts as having no special opportunity.
			return opportunityManager != null && opportunityManager.HasOpportunity(OpportunityCategory.Special);
		}

		public static bool TestSocialNetworkingValid(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Only targets currently serving as a TimeTraveler are excluded; targets with no
			// service pass.
			return target.Service == null || !(target.Service is TimeTraveler);
		}

		public static bool TestChargedWithDisaster(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return actor.BuffManager.HasElement(BuffNames.ChargedWithDisaster);
		}

		public static bool TestElectrifiedKiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// An already-singed target cannot be shocked again, and the actor must carry the
			// ChargedWithDisaster buff.
			return target.CurrentOutfitCategory != OutfitCategories.Singed && actor.BuffManager.HasElement(BuffNames.ChargedWithDisaster);
		}

		public static bool TestIsActorRobot(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return actor.SimDescription.IsEP11Bot;
		}

		public static bool TestIsTargetRobot(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsEP11Bot;
		}

		public static bool TestIsTargetActiveRobot(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!target.SimDescription.IsEP11Bot)
			{
				return false;
			}
			// A bot with no Robot occult entry fails, just as a shut-down bot does.
			OccultRobot occultRobot = target.OccultManager.GetOccultType(OccultTypes.Robot) as OccultRobot;
			return occultRobot != null && !occultRobot.IsShutdown;
		}

		public static bool TestUpgradeTraitSlots(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			BotBuildingSkill botBuildingSkill = actor.SkillManager.GetElement(SkillNames.BotBuilding) as BotBuildingSkill;
			// Passes when the actor's bot-building skill allows more upgrade slots than the target
			// has now. For example, a maximum of 3 against 2 current slots passes; 3 against 3
			// fails. An actor without the skill fails.
			return target.SimDescription.IsEP11Bot && botBuildingSkill != null && botBuildingSkill.GetSimMaxAllowedUpgradeSlots() > target.SimDescription.TraitChipManager.NumTraitSlots;
		}

		public static bool TestForSentience(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsEP11Bot && target.SimDescription.TraitChipManager != null && target.SimDescription.TraitChipManager.HasElement((ulong)TraitChip.ChipID.Sentience);
		}

		public static bool TestTuneUpSuccess(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			BotBuildingSkill botBuildingSkill = actor.SkillManager.GetElement(SkillNames.BotBuilding) as BotBuildingSkill;
			if (botBuildingSkill != null)
			{
				// Returns true with the probability stored in kChanceToFailTuneUp at the actor's
				// skill level. An actor without the skill uses entry 0.
				return RandomUtil.RandomChance01(SocialTest.kChanceToFailTuneUp[botBuildingSkill.SkillLevel]);
			}
			return RandomUtil.RandomChance01(SocialTest.kChanceToFailTuneUp[0]);
		}

		public static bool TestCanBeTunedUpCommon(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// The maintenance limit applies only to autonomous tune-ups of a bot target: the
			// target's maintenance must be at or below kMinMaintenenceToAutoTuneUp. User-directed
			// requests skip that limit. In every case neither Sim may be carrying a pet or a
			// child.
			return (!isAutonomous || !target.SimDescription.IsEP11Bot || target.Motives.GetValue(CommodityKind.Maintenence) <=  kMinMaintenenceToAutoTuneUp) && !(target.Posture is CarryingPetPosture) && !(target.Posture is CarryingChildPosture) && !(actor.Posture is CarryingPetPosture) && !(actor.Posture is CarryingChildPosture);
		}

		public static bool TestCanBeTunedUp(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Fails whenever the pro tune-up test passes, so for the same pair only one of the two
			// tune-up options is offered.
			return SocialTest.TestCanBeTunedUpCommon(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && !SocialTest.TestCanBeProTunedUp(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && target.SimDescription.IsEP11Bot;
		}

		public static bool TestCanBeProTunedUp(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			BotArenaCareer botArenaCareer = actor.Occupation as BotArenaCareer;

			// The pro version additionally requires the actor to be on the mechanic branch of the
			// BotArenaCareer.
			return SocialTest.TestCanBeTunedUpCommon(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && botArenaCareer != null && botArenaCareer.IsMechanicBranch() && target.SimDescription.IsEP11Bot;
		}

		public static bool TestCanAskForTuneUp(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Passes for any bot actor. The autonomous low-maintenance case is one instance of
			// that, so non-bots always fail.
			return (isAutonomous && actor.SimDescription.IsEP11Bot && actor.Motives.GetValue(CommodityKind.Maintenence) < kMinMaintenenceToAutoTuneUp) || actor.SimDescription.IsEP11Bot;
		}

		public static bool TestGiveDesignation(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Only a bot actor may give a designation, only to a stranger, and only when the
			// celebrity rules allow the two to socialize.
			return Relationship.AreStrangers(actor, target) && actor.SimDescription.IsEP11Bot && CelebrityManager.CanSocialize(actor, target);
		}

		public static bool TestForGardnerChip(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Needs the Gardner chip and at least one plant that Plant.GetAPlantThatNeedsTending
			// finds for the target.
			return target.SimDescription.TraitChipManager != null && target.SimDescription.TraitChipManager.HasElement((ulong)TraitChip.ChipID.Gardner) && Plant.GetAPlantThatNeedsTending(target) != null;
		}

		public static bool TestForHandiBotChip(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Needs the Handibot chip, a home lot, and a broken object on that home lot.
			return target.SimDescription.TraitChipManager != null && target.SimDescription.TraitChipManager.HasElement((ulong)TraitChip.ChipID.Handibot) && target.LotHome != null && target.LotHome.FindBrokenObject() != null;
		}

		public static bool TestInstructToExplainFunction(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsEP11Bot;
		}

		public static bool TestAskToCookMeal(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.SimDescription.IsEP11Bot && target.SimDescription.TraitChipManager.HasElement((ulong)TraitChip.ChipID.Cook);
		}

		public static bool TestVentAnger(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// This test and the next two each pair the bot check with one mood-mode buff: angry
			// for venting, sad for crying, happy for joking.
			return actor.SimDescription.IsEP11Bot && actor.BuffManager.HasElement(BuffNames.ServobotAngryMode);
		}

		public static bool TestHaveGoodCry(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return actor.SimDescription.IsEP11Bot && actor.BuffManager.HasElement(BuffNames.ServobotSadMode);
		}

		public static bool TestJokeAround(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return actor.SimDescription.IsEP11Bot && actor.BuffManager.HasElement(BuffNames.ServobotHappyMode);
		}

		public static bool TestCanBeScouted(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			BotArenaCareer botArenaCareer = actor.Occupation as BotArenaCareer;
			// An actor outside the BotArenaCareer, or one who has not unlocked scouting, fails
			// silently with no tooltip.
			if (botArenaCareer == null || !botArenaCareer.ScoutRobotCompetitionUnlocked())
			{
				return false;
			}
			// When the world has no arena at all, the test fails and sets a NoArena tooltip so the
			// player sees the reason.
			if (Queries.CountObjects<IServoBotArena>() == 0u)
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/EP11/ServoBotArena/ToolTips:NoArena", new object[0]));
				return false;
			}
			// A target can be scouted if it is a bot or if a non-null buff manager shows the
			// RobotForm buff.
			return target.SimDescription.IsEP11Bot || (target.BuffManager != null && target.BuffManager.HasElement(BuffNames.RobotForm));
		}

		public static bool TestCanBePromoted(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Both Sims must be human, and the actor must be on the game warden branch of the
			// BotArenaCareer.
			if (!actor.SimDescription.IsHuman || !target.SimDescription.IsHuman)
			{
				return false;
			}
			BotArenaCareer botArenaCareer = actor.Occupation as BotArenaCareer;
			return botArenaCareer != null && botArenaCareer.IsGameWardenBranch();
		}

		public static bool ShowOffFlyingSkillsSuccessChance(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SkillManager != null)
			{
				// A negative Future skill level is clamped to 0 so it can index the success-chance
				// table. With no skill manager the roll is skipped and the result is false.
				int num = actor.SkillManager.GetSkillLevel(SkillNames.Future);
				if (num < 0)
				{
					num = 0;
				}
				float chance = Jetpack.kShowOffSucccessChance[num];
				return RandomUtil.RandomChance(chance);
			}
			return false;
		}

		public static bool TestJetPackSlowDance(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Checks run in order: the shared jetpack test, then the Future skill minimum, then
			// room for the fly-around jig. Only a lack of room sets a tooltip, and that tooltip
			// names the target.
			if (!Jetpack.JetpackTestCommon(actor, target))
			{
				return false;
			}
			if (actor.SkillManager.GetSkillLevel(SkillNames.Future) < kFutureSkillRequiredJetpackSlowDance)
			{
				return false;
			}
			SocialJig socialJig = null;
			if (!Jetpack.CheckSpaceForFlyAroundJig(actor, target, ref socialJig, true, true))
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/EP11/Jetpack:NotEnoughSpace", new object[]
				{
					target
				}));
				return false;
			}
			return true;
		}

		public static bool CanFlyAroundWith(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!Jetpack.JetpackTestCommon(actor, target))
			{
				return false;
			}
			// Strangers cannot fly together. This test, the shared jetpack test and the skill
			// check all fail silently.
			if (Relationship.AreStrangers(actor, target))
			{
				return false;
			}
			if (actor.SkillManager.GetSkillLevel(SkillNames.Future) < kFutureSkillRequiredJetpackFlyAroundWith)
			{
				return false;
			}
			// The target may hold a jetpack either in its inventory or as its active jetpack. With
			// neither, a gendered tooltip built with target.IsFemale explains the failure.
			Jetpack jetpack = target.Inventory.Find<Jetpack>();
			if (jetpack == null)
			{
				jetpack = target.GetActiveJetpack();
			}
			if (jetpack == null)
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(target.IsFemale, "Gameplay/Objects/EP11/Jetpack/ToolTips:NoJetPack", new object[]
				{
					target
				}));
				return false;
			}
			// The shared jetpack test runs again with the roles swapped, and only after the target
			// is known to have a jetpack, so both Sims must be able to fly.
			if (!Jetpack.JetpackTestCommon(target, actor))
			{
				return false;
			}
			SocialJig socialJig = null;
			if (!Jetpack.CheckSpaceForFlyAroundJig(actor, target, ref socialJig, true, true))
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/EP11/Jetpack:NotEnoughSpace", new object[]
				{
					target
				}));
				return false;
			}
			return true;
		}

		public static bool TestTargetHasMoodAdjusterChip(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Needs a bot target whose chip manager holds the Mood chip.
			return target.SimDescription.IsEP11Bot && target.SimDescription.TraitChipManager != null && target.SimDescription.TraitChipManager.HasElement((ulong)TraitChip.ChipID.Mood);
		}

		public static bool TestForHoloProjectionAvailable(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Besides the Hologram chip, DoesSimExistToProject must find a Sim to project. It
			// receives the tooltip callback by ref and so can set it when it fails.
			return target.SimDescription.IsEP11Bot && target.SimDescription.TraitChipManager != null && target.SimDescription.TraitChipManager.HasElement((ulong)TraitChip.ChipID.Hologram) && Sim.ProjectHologram.DoesSimExistToProject(actor, ref greyedOutTooltipCallback);
		}
		#endregion

	}
}
