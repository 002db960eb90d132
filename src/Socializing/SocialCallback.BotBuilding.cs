/*
 * Social-interaction callbacks, all sharing one signature of actor, target, interaction name,
 * topic and interaction instance, which the social system invokes when a social succeeds, starts
 * or finishes. They cover mermaid gossip (notifications, kelp gifts, shark summoning), lifeguard
 * and descendant notices and events, Doc's opportunity picks, robot tune-ups, bot-arena tribute
 * and promotion, cooking requests, powering down and changing the future. Tune-ups come in pairs:
 * the Started callback begins Bot Building skill gain and the Completed callback stops it, then
 * rolls quality upgrades, pays a tip and adds buffs. The pro variant also routes through
 * BeforeProTuneUp so the animation state machine gets an "isPro" parameter. The only shared state
 * is mLastDocHowCanIHelpChosenOpportunity, which keeps Doc from offering the same story arc twice
 * in a row.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Services;
using static Sims3.Gameplay.Services.TimeTraveler;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

#endregion

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialCallback
	{
		public static void OnAskAboutFishPartsSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Sim gossipSim;
			Sim listeningSim;
			bool mermaidSecret;
			// When GetMatureMermaid returns false, the callback ends here with no notification and
			// no kelp.
			if (!OccultMermaid.GetMatureMermaid(actor, target, out listeningSim, out gossipSim, out mermaidSecret))
			{
				return;
			}

			// Do the notifications.
			ObjectGuid gossipIconObjectId = gossipSim.ObjectId;
			ObjectGuid listeningSimObjectId = listeningSim.ObjectId;
			// The flags go gossip first, then listener, and LocalizeString uses them to pick
			// gendered wording for the two sims.
			bool[] femaleFlags = new bool[2] { gossipSim.IsFemale, listeningSim.IsFemale };
			var notificationStyle = StyledNotification.NotificationStyle.kSystemTarget;
			// Whether the mermaid secret is involved picks the "Mean" or the "Nice" notification
			// text.
			if (mermaidSecret)
			{
				listeningSim.ShowTNSIfSelectable(OccultMermaid.LocalizeString(femaleFlags, "TellAboutFishPartsMeanTNS", gossipSim, listeningSim), notificationStyle, gossipIconObjectId, listeningSimObjectId);
			}
			else
			{
				listeningSim.ShowTNSIfSelectable(OccultMermaid.LocalizeString(femaleFlags, "TellAboutFishPartsNiceTNS", gossipSim, listeningSim), notificationStyle, gossipIconObjectId, listeningSimObjectId);
			}

			// Only give Mermadic Kelp when the relationship is good enough and the gossip source is an NPC.
			Relationship r = actor.GetRelationship(target, false);
			// The relationship is read from actor to target. A missing relationship or a liking
			// below 20 gives no kelp, so 19.9 fails while exactly 20 passes.
			if ((r != null) && (r.CurrentLTRLiking >= 20f) && gossipSim.IsNPC)
			{
				IGameObject kelp = null;
				if (mermaidSecret)
				{
					// The secret branch makes the true variant of the kelp and shows no extra
					// notification. Only the non-secret branch announces the gift.
					kelp = MermadicKelp.MakeMermadicKelp(true);
				}
				else
				{
					kelp = MermadicKelp.MakeMermadicKelp(false);
					listeningSim.ShowTNSIfSelectable(OccultMermaid.LocalizeString(femaleFlags, "GiveMermadicKelpTNS", gossipSim, listeningSim), notificationStyle, gossipIconObjectId, listeningSimObjectId);
				}
				if (kelp != null)
				{
					// If the listener's inventory refuses the kelp, the object is destroyed rather
					// than left without an owner.
					if (listeningSim.TryAddObjectToInventory(kelp) == false)
					{
						kelp.Destroy();
					}
				}
			}
		}

		// Pre-finish of the TalkAboutSharks interaction to push another interaction from the result of the first.
		public static void OnTalkAboutSharks(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Sim gossipSim;
			Sim sharkSim;
			bool mermaidSecret;
			// The out parameters here come back as gossip sim and then shark sim, so sharkSim is
			// the one that may summon.
			if (!OccultMermaid.GetMatureMermaid(actor, target, out gossipSim, out sharkSim, out mermaidSecret))
			{
				return;
			}

			// NPC mermaids can attempt to summon sharks, regardless of their freindship with the gossip source, if she's a mermaid; we've already determined they can learn the secret
			// We need to leave this interaction before doing the SummonShark interaction or the animations will jittery fight each other.
			if (mermaidSecret && sharkSim.IsNPC)
			{
				// Both participants get a cancel exit reason, so the current social ends before
				// the summon runs.
				actor.AddExitReason(ExitReason.Canceled);
				target.AddExitReason(ExitReason.Canceled);

				// Setup the SummonSharkin interaction on the NPC mermaid at the request of their friend.
				InteractionInstance ii = OccultMermaid.SummonShark.Singleton.CreateInstance(sharkSim, sharkSim, new InteractionPriority(InteractionPriorityLevel.High), true, false);
				// AddNext places the summon directly after whatever the shark sim is running now.
				// A null instance means nothing is queued.
				if (ii != null)
				{
					sharkSim.InteractionQueue.AddNext(ii);
				}
			}
			return;
		}

		public static void OnLifeguardComplain(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The notification appears only when the target is selectable.
			target.ShowTNSIfSelectable(TNSNames.LifeguardComplain, actor, target, null);
			return;
		}

		public static void LifeguardMtMGood(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{ 
			actor.ShowTNSIfSelectable(TNSNames.LifeguardMtMGood, actor, target, null);
		}

		public static void LifeguardMtMBad(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The bad variant passes target before actor, the reverse of the good variant's order.
			actor.ShowTNSIfSelectable(TNSNames.LifeguardMtMBad, target, actor, null);
		}

		public static void GreetDescendantEvent(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			EventTracker.SendEvent(EventTypeId.kGreetDescendant, actor, target);
		}

		public static void GreetAncestorEvent(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The greet-descendant event is reused with the sims swapped, so the ancestor's
			// greeting is reported from the descendant's side.
			EventTracker.SendEvent(EventTypeId.kGreetDescendant, target, actor);

			// The stay-over is granted only when the target is a guest in a visit situation, is
			// selectable, and that visit is to descendants.
			if ((VisitSituation.FindVisitSituationInvolvingGuest(target) is VisitSituation visitSituation) && target.IsSelectable && visitSituation.IsVisitingDescendants == true)
			{
				visitSituation.AllowedToStayOver = true;
				// Notify the allow visit
				StyledNotification.Format descendantAllowedToStayOverNotification = new StyledNotification.Format(SocialCallback.LocalizeString(target.IsFemale, "DescendantStayOverAccepted", target.FirstName), target.ObjectId, StyledNotification.NotificationStyle.kSystemTarget);
				StyledNotification.Show(descendantAllowedToStayOverNotification);
			}
			// InviteIn runs whether or not the stay-over was granted.
			SocialCallback.InviteIn(actor, target, interaction, topic, i);
			return;
		}

		public static void AccuseRationalEvent(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			EventTracker.SendEvent(EventTypeId.kAccuseRational, actor, target);
		}

		public static void MeasureCheerProc(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			EventTracker.SendEvent(EventTypeId.kMeasureCheer, actor, target);
		}

		public static void SkyFallingEvent(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			EventTracker.SendEvent(EventTypeId.kSkyFalling, actor, target);
		}

		public static void SkyNotFallingEvent(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			EventTracker.SendEvent(EventTypeId.kSkyNotFalling, actor, target);
		}

		public static void DocHowCanIHelpFriendlyCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Without an opportunity manager nothing is offered, and the last-chosen index stays
			// unchanged.
			if (actor.OpportunityManager != null)
			{
				// First, select the new opportunity
				OpportunityNames chosenOpportunity = OpportunityNames.Undefined;
				int randomNum;
				// The roll repeats until it differs from the previous pick. If arc 2 was offered
				// last time, any roll of 2 is thrown away, and the switch handles values 0 through
				// 3.
				do
				{
					randomNum = RandomUtil.GetInt(0, 3);
				} while (randomNum == mLastDocHowCanIHelpChosenOpportunity);

				switch (randomNum)
				{
					case 0:
						chosenOpportunity = OpportunityNames.EP11_StoryArc_Descendant01;
						break;
					case 1:
						chosenOpportunity = OpportunityNames.EP11_StoryArc_Bots01;
						break;
					case 2:
						chosenOpportunity = OpportunityNames.EP11_StoryArc_FutureTour01;
						break;
					case 3:
						chosenOpportunity = OpportunityNames.EP11_StoryArc_Wasteland01;
						break;
				}

				// The index is stored before the opportunity is added, so the next call excludes
				// this arc.
				mLastDocHowCanIHelpChosenOpportunity = randomNum;

				// Tell Doc about the Opportunity
				actor.OpportunityManager.AddOpportunityNow(chosenOpportunity, true, false);
			}
		}

		public static void DocHowCanIHelpNeutralCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			StyledNotification.Format notification = new StyledNotification.Format(Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/DocHowCanIHelp:NeutralChatty", actor), target.ObjectId, StyledNotification.NotificationStyle.kSystemTarget);
			StyledNotification.Show(notification);
		}

		public static void OnUpgradeTraitChips(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (actor.SkillManager.HasElement(SkillNames.BotBuilding))
			{
				BotBuildingSkill botBuildingSkill = actor.SkillManager.GetElement(SkillNames.BotBuilding) as BotBuildingSkill;
				if (botBuildingSkill != null)
				{
					// The target's trait chip slots are raised to the maximum that the actor's Bot
					// Building skill allows.
					target.SimDescription.TraitChipManager.UpgradeNumTraitChips(botBuildingSkill.GetSimMaxAllowedUpgradeSlots());
					actor.SkillManager.AddSkillPoints(SkillNames.BotBuilding, kUpgradeChipSlotsSkillReward);

					// The level is read after the skill reward is added, so a level-up from this
					// very reward counts toward the quality roll.
					int botBuildingLevel = actor.SkillManager.GetSkillLevel(SkillNames.BotBuilding);
					CASRobotData casBotData = target.SimDescription.SupernaturalData as CASRobotData;
					bool didImprove = false;
					if (casBotData != null)
					{
						// Each pass raises quality by one on a successful kChanceToUpgrade roll.
						// It stops at the first failed roll or when quality reaches the skill
						// level, so level 5 with quality 3 can rise at most twice.
						while ((botBuildingLevel > casBotData.BotQualityLevel) && RandomUtil.RandomChance01(kChanceToUpgrade))
						{
							casBotData.BotQualityLevel++;
							didImprove = true;
						}
					}

					string tns;
					if (didImprove)
					{
						// casBotData is non-null here, because didImprove can only be true after
						// the loop ran on a robot data object.
						tns = Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:UpgradeTraitChipAndQualityTNS", new object[] { actor.Name, target.Name, Sims3.UI.Responder.Instance.HudModel.GetRobotCurrentQualityLevelString(casBotData.BotQualityLevel) });
					}
					else
					{
						tns = Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:UpgradeTraitChipTNS", new object[] { actor.Name, target.Name });
					}
					actor.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kSimTalking);
				}
			}
		}

		public static void OnTuneUpFriendlyStarted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Only EP11 bots gain maintenance. AddElement makes sure the actor has the skill
			// before StartSkillGain begins, and the matching Completed callback stops that gain.
			if (target.SimDescription.IsEP11Bot)
			{
				target.CurrentInteraction.AddMotiveDelta(CommodityKind.Maintenence, kTuneUpMaintenanceGains, true, true);
				actor.SkillManager.AddElement(SkillNames.BotBuilding);
				actor.SkillManager.StartSkillGain(SkillNames.BotBuilding, kTuneUpBotBuildingGaims);
			}
		}

		public static void OnTuneUpFriendlyCompleted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// This can be null when the actor has no Bot Building skill. The buff and notify steps
			// below are then skipped, but the tip and event still happen.
			BotBuildingSkill botBuildingSkill = actor.SkillManager.GetElement(SkillNames.BotBuilding) as BotBuildingSkill;

			// Determine if the bot got a quality upgrade.
			int botBuildingLevel = actor.SkillManager.GetSkillLevel(SkillNames.BotBuilding);
			// A negative level is clamped to 0 because the level indexes the min and max reward
			// tables below.
			if (botBuildingLevel < 0)
			{
				botBuildingLevel = 0;
			}

			// Determine if the bot got a quality upgrade.
			CASRobotData casBotData = target.SimDescription.SupernaturalData as CASRobotData;
			bool didImprove = false;
			if (casBotData != null)
			{
				while ((botBuildingLevel > casBotData.BotQualityLevel) && RandomUtil.RandomChance01(kChanceToUpgrade))
				{
					casBotData.BotQualityLevel++;
					didImprove = true;
				}
			}

			if (didImprove)
			{
				actor.ShowTNSIfSelectable(Localization.LocalizeString(target.IsFemale, "Gameplay/Servobots/TuneUp:UpgradedQuality", new object[] { target.Name, Sims3.UI.Responder.Instance.HudModel.GetRobotCurrentQualityLevelString(casBotData.BotQualityLevel) }), StyledNotification.NotificationStyle.kSimTalking);
			}

			actor.SkillManager.StopSkillGain(SkillNames.BotBuilding);
			// The tip is drawn between the table values for this level. It is paid and reported
			// only when actor and target live in different households, although
			// NotifyTuneUpComplete still receives the drawn amount.
			int moneyReward = RandomUtil.GetInt(kTuneUpMinReward[botBuildingLevel], kTuneUpMaxReward[botBuildingLevel]);
			if (actor.Household != target.Household)
			{
				actor.ModifyFunds(moneyReward);
				EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kEarnedTipFromTuneUp, actor, target, moneyReward));
			}
			actor.SkillManager.AddSkillPoints(SkillNames.BotBuilding, kTuneUpSkillReward);

			if (botBuildingSkill != null)
			{
				// Convert.ToUInt32 throws OverflowException for a negative amount, so the reward
				// tables must hold non-negative values.
				botBuildingSkill.NotifyTuneUpComplete(Convert.ToUInt32(moneyReward));

				BuffInstance ebuff;
				// WellTuned lasts for the buff's registered timeout, multiplied by the Domo
				// Arigato modifier when the actor has that perk. If the buff is not registered, no
				// buff is added.
				if (BuffManager.BuffDictionary.TryGetValue((ulong)BuffNames.WellTuned, out ebuff))
				{
					if (botBuildingSkill.IsDomoArigato)
					{
						target.BuffManager.AddElement(BuffNames.WellTuned, (ebuff.mTimeoutCount * botBuildingSkill.GetDomoArigatoModifier()), Origin.FromTuneUp);
					}
					else
					{
						target.BuffManager.AddElement(BuffNames.WellTuned, (ebuff.mTimeoutCount), Origin.FromTuneUp);
					}
				}
			}
		}

		public static void OnProTuneUpFriendlyStarted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// BeforeProTuneUp runs first so the state machine callback is in place before the
			// animation starts. After that, the steps match the regular tune-up but use the pro
			// tuning values.
			SocialCallback.BeforeProTuneUp(actor, target, interaction, topic, i);
			if (target.SimDescription.IsEP11Bot)
			{
				target.CurrentInteraction.AddMotiveDelta(CommodityKind.Maintenence, kProTuneUpMaintenanceGains, true, true);
				actor.SkillManager.AddElement(SkillNames.BotBuilding);
				actor.SkillManager.StartSkillGain(SkillNames.BotBuilding, kProTuneUpBotBuildingGains);
			}
		}

		public static void OnProTuneUpFriendlyCompleted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			BotBuildingSkill botBuildingSkill = actor.SkillManager.GetElement(SkillNames.BotBuilding) as BotBuildingSkill;

			// Determine if the bot got a quality upgrade.
			int botBuildingLevel = actor.SkillManager.GetSkillLevel(SkillNames.BotBuilding);
			if (botBuildingLevel < 0)
			{
				botBuildingLevel = 0;
			}

			// Determine if the bot got a quality upgrade.
			CASRobotData casBotData = target.SimDescription.SupernaturalData as CASRobotData;
			bool didImprove = false;
			if (casBotData != null)
			{
				while ((botBuildingLevel > casBotData.BotQualityLevel) && RandomUtil.RandomChance01(kChanceToUpgrade))
				{
					casBotData.BotQualityLevel++;
					didImprove = true;
				}
			}

			if (didImprove)
			{
				actor.ShowTNSIfSelectable(Localization.LocalizeString(target.IsFemale, "Gameplay/Servobots/TuneUp:UpgradedQuality", new object[] { target.Name, Sims3.UI.Responder.Instance.HudModel.GetRobotCurrentQualityLevelString(casBotData.BotQualityLevel) }), StyledNotification.NotificationStyle.kSimTalking);
			}

			actor.SkillManager.StopSkillGain(SkillNames.BotBuilding);

			// The pro tip is drawn from the regular tables and then scaled. The int cast
			// truncates, so with a multiplier of 1.5 a draw of 101 pays 151.
			int moneyReward = RandomUtil.GetInt(kTuneUpMinReward[botBuildingLevel], kTuneUpMaxReward[botBuildingLevel]);
			moneyReward = (int)(moneyReward * kProTuneUpCashBonusMultiplier);
			if (actor.Household != target.Household)
			{
				actor.ModifyFunds(moneyReward);
				EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kEarnedTipFromTuneUp, actor, target, moneyReward));
			}

			// Career performance is updated only for actors in the bot arena career, and the
			// performance UI is refreshed right after.
			BotArenaCareer botArenaCareer = actor.Occupation as BotArenaCareer;
			if (botArenaCareer != null)
			{
				botArenaCareer.UpdatePerformanceOrExperience(kProTuneUpCareerXPReward);
				actor.CareerManager.UpdatePerformanceUI(actor.Occupation);
			}
			actor.SkillManager.AddSkillPoints(SkillNames.BotBuilding, kProTuneUpSkillReward);

			if (botBuildingSkill != null)
			{
				// The super tune-up is recorded before the completion notice, and the same drawn
				// amount is passed whether or not it was paid.
				botBuildingSkill.AddSuperTuneUp();
				botBuildingSkill.NotifyTuneUpComplete(Convert.ToUInt32(moneyReward));
				
				BuffInstance ebuff;
				if (BuffManager.BuffDictionary.TryGetValue((ulong)BuffNames.WellTuned, out ebuff))
				{
					if (botBuildingSkill.IsDomoArigato)
					{
						target.BuffManager.AddElement(BuffNames.WellTuned, (ebuff.mTimeoutCount * botBuildingSkill.GetDomoArigatoModifier()), Origin.FromTuneUp);
					}
					else
					{
						target.BuffManager.AddElement(BuffNames.WellTuned, (ebuff.mTimeoutCount), Origin.FromTuneUp);
					}
				}
				// The ebuff out variable is reused for the second lookup. TunedForCompetition
				// follows the same duration rule as WellTuned.
				if (BuffManager.BuffDictionary.TryGetValue((ulong)BuffNames.TunedForCompetition, out ebuff))
				{
					if (botBuildingSkill.IsDomoArigato)
					{
						target.BuffManager.AddElement(BuffNames.TunedForCompetition, (ebuff.mTimeoutCount * botBuildingSkill.GetDomoArigatoModifier()), Origin.FromTuneUp);
					}
					else
					{
						target.BuffManager.AddElement(BuffNames.TunedForCompetition, (ebuff.mTimeoutCount), Origin.FromTuneUp);
					}
				}
			}

			// This event fires even when the actor has no Bot Building skill.
			EventTracker.SendEvent(EventTypeId.kPerformProTuneUp, actor, target);
		}

		public static void BeforeProTuneUp(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Instances that are not SocialInteractionA get no callback, so their state machine
			// never receives the pro parameter.
			SocialInteractionA sia = i as SocialInteractionA;
			if (sia != null)
			{
				sia.PostGetStateMachineCallback = AssignProTuneUpParams;
			}
		}

		public static void AssignProTuneUpParams(SocialInteractionA ii)
		{
			// This runs after the interaction obtains its state machine, which makes the animation
			// play the pro version.
			ii.SetParameter("isPro", true);
		}

		public static void OnScoutTributeFriendlyCompleted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Actors outside the bot arena career receive 0, and the notification still shows that
			// 0 amount.
			int moneyReward = 0;
			BotArenaCareer botArenaCareer = actor.Occupation as BotArenaCareer;
			if (botArenaCareer != null)
			{
				moneyReward = botArenaCareer.CalculateScoutRobotTributeAward(target);
			}
			actor.ModifyFunds(moneyReward);
			actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Servobots/Tribute:AwardedFunds", new object[] { moneyReward, target }), StyledNotification.NotificationStyle.kSimTalking);

			// A target already on a bot casino lot is left alone. Otherwise it goes to the first
			// bot casino found in AllLots, and if none exists it stays put.
			if (target.LotCurrent.CommercialLotSubType != CommercialLotSubType.kEP11_BotCasino)
			{
				// Visit the Casino after tribute is paid
				foreach (Lot lot in LotManager.AllLots)
				{
					if (lot.CommercialLotSubType == CommercialLotSubType.kEP11_BotCasino)
					{
						// All of the target's queued interactions are cancelled before the visit
						// is queued at critical NPC priority, and the queue skips a duplicate
						// visit.
						target.InteractionQueue.CancelAllInteractions();
						InteractionInstance visitCasinoIi = VisitCommunityLot.Singleton.CreateInstance(lot, target, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true);
						target.InteractionQueue.AddAfterCheckingForDuplicates(visitCasinoIi);
						break;
					}
				}
			}
			
			EventTracker.SendEvent(EventTypeId.kScoutRobotTribute, actor, target);
		}

		public static void OnPromoteGameFriendlyCompleted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// AddElement gives the actor the skill if it is missing. The event and the promotion
			// count happen only when the result is a BotBuildingSkill.
			BotBuildingSkill botBuildingSkill = actor.SkillManager.AddElement(SkillNames.BotBuilding) as BotBuildingSkill;
			if (botBuildingSkill != null)
			{
				EventTracker.SendEvent(EventTypeId.kPromoteCompetition, actor, target);
				botBuildingSkill.AddPromotedCompetition();
			}
		}

		public static void OnRequestCookMeal(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The recipe is the actor's favorite food, but the target does the cooking.
			Recipe recipe = Sims3.Gameplay.UI.Responder.Instance.CASModel.GetRecipe(actor.SimDescription.FavoriteFood) as Recipe;

			// Only food prep objects on the target's current lot count, and the one closest to the
			// target is used. If there is none, nothing is queued.
			List<IFoodPrepObject> foodPrepObjects = new List<IFoodPrepObject>(target.LotCurrent.GetObjects<IFoodPrepObject>());
			IFoodPrepObject closestFPO = GlobalFunctions.GetClosestObject<IFoodPrepObject>(foodPrepObjects, target as IGameObject);
			if (closestFPO != null)
			{
				// The meal is cooked as a group serving and placed only on a surface.
				InteractionInstance ii = closestFPO.CreatePrepareFoodInteraction(target, recipe.ToString(), true, Recipe.MealQuantity.Group, Recipe.MealDestination.SurfaceOnly);
				if (ii != null)
				{
					ii.SetPriority(new InteractionPriority(InteractionPriorityLevel.UserDirected));
					target.InteractionQueue.Add(ii);
				}
			}
		}

		public static void PushTuneUp(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The roles are reversed: the target is forced to start the Tune Up social on the
			// actor at high priority.
			Sim.ForceSocial(target, actor, "Tune Up", InteractionPriorityLevel.High, true);
		}

		public static void ApplySayPleaseBuff(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (target.BuffManager != null)
			{
				target.BuffManager.AddElement(BuffNames.YouDidntSayPlease, Origin.FromBeingInstructed);
			}
		}

		public static void SocialPowerDownSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			var powerDownDefinition = new Sim.PowerDown.Definition(true);
			// The target powers itself down, queued at user-directed priority with a duplicate
			// check.
			InteractionInstance powerDownInstance = powerDownDefinition.CreateInstance(target, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
			target.InteractionQueue.AddAfterCheckingForDuplicates(powerDownInstance);
		}

		public static void AfterFutureChange(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The callback acts only when the instance is HelpMeChangeTheFuture with its own
			// definition type, which supplies mCEType.
			if (i is HelpMeChangeTheFuture hMCTF)
			{
				if (hMCTF.InteractionDefinition is HelpMeChangeTheFuture.Definition definition)
				{
					CauseEffectService service = CauseEffectService.GetInstance();
					// Confirmation is asked only while the world is not already WorldChanged.
					// Answering No leaves the opportunities untouched.
					if (service.GetCurrentCauseEffectWorldState() != CauseEffectWorldState.WorldChanged)
					{
						if (TwoButtonDialog.Show(LocalizeString("AreYouSureChangeTheFutureDescription"), LocalizationHelper.Yes, LocalizationHelper.No) == false)
						{
							return;
						}
					}

					// Clear opportunity so we can add them now
					actor.OpportunityManager.ClearLastOpportunity(OpportunityCategory.Special);
					switch (definition.mCEType)
					{
						case CauseEffectWorldState.Dystopia:
							actor.OpportunityManager.AddOpportunityNow(OpportunityNames.EP11_Trigger_DystopiaFuture, true, false);
							break;
						case CauseEffectWorldState.Utopia:
							actor.OpportunityManager.AddOpportunityNow(OpportunityNames.EP11_Trigger_UtopiaFuture, true, false);
							break;
						// Any state other than Dystopia or Utopia picks one of the two future
						// triggers at random.
						default:
							OpportunityNames[] opportunities = new OpportunityNames[] {OpportunityNames.EP11_Trigger_DystopiaFuture, OpportunityNames.EP11_Trigger_UtopiaFuture };
							actor.OpportunityManager.AddOpportunityNow(RandomUtil.GetRandomObjectFromList<OpportunityNames>(opportunities), true, false);
							break;
					}
				}
			}
		}
	}
}
