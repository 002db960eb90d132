/*
 * Callbacks that run when social interactions finish: inviting visitors indoors or into a resort
 * VIP room, letting a sim in, shooing, saying goodbye, breaking up and divorcing, mooching, the
 * daredevil dare, asking for a raise and trading test answers. Each public callback takes the same
 * actor, target, interaction name, topic and instance arguments and turns the outcome into queued
 * interactions, buffs, funds or notifications. Group entry points fan out to single-sim helpers:
 * InviteIn to InviteInSingleTarget, AllowedInHelper to AllowedInSingleActorHelper. Divorce and
 * BreakUp share BreakUpDescriptions, which clears partners before choosing a reaction, and the two
 * mooch-money callbacks share AfterMoochMoney.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialCallback
	{
		public static void InviteIn(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// A mascot whose intro situation accepts the invite is handled by that situation
			// alone, and the method returns before any visitor logic runs.
			if (target.Service is UniversityMascot)
			{
				MascotIntroSituation situationOfType = target.GetSituationOfType<MascotIntroSituation>();
				if (situationOfType.RegisterInviteIn(actor, target))
				{
					return;
				}
			}
			VisitSituation situationOfType2 = target.GetSituationOfType<VisitSituation>();
			if (situationOfType2 != null)
			{
				// Sims following the visitor are invited first, one by one, so a group at the door
				// comes in together with the target.
				VisitSituation.VisitorWantsToComeIn visitorWantsToComeIn = situationOfType2.Child as VisitSituation.VisitorWantsToComeIn;
				if (visitorWantsToComeIn != null && visitorWantsToComeIn.Followers != null)
				{
					foreach (Sim current in visitorWantsToComeIn.Followers)
					{
						SocialCallback.InviteInSingleTarget(actor, current, interaction, topic, i);
					}
				}
			}
			SocialCallback.InviteInSingleTarget(actor, target, interaction, topic, i);
			SocialCallback.SetBestLevelToDisplayForSim(actor);
			if (target.IsHuman)
			{
				// The host is queued to go inside their own home lot next, at the priority of the
				// interaction that triggered this callback. A human service sim also gets the
				// hang-out outcome.
				InteractionInstance interaction2 = GoInsideLot.Singleton.CreateInstance(actor.LotHome, actor, i.GetPriority(), false, true);
				actor.InteractionQueue.AddNext(interaction2);
				if (target.Service != null)
				{
					SocialCallback.OnAskedToHangOut(actor, target, interaction, topic, i);
				}
			}
		}

		public static void InviteToVIP(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (target.IsHuman)
			{
				Lot lotCurrent = actor.LotCurrent;
				if (lotCurrent != null)
				{
					// Looks first for a room the actor is registered to by sim id, then for any
					// room that lists the actor as a guest; the first match wins.
					ResortManager.VIPRoomData vIPRoomData = lotCurrent.ResortManager.FindVIPRoomDataBySimId(actor.SimDescription.SimDescriptionId);
					if (vIPRoomData == null)
					{
						foreach (ResortManager.VIPRoomData current in lotCurrent.ResortManager.VIPRooms)
						{
							if (current.IsGuest(actor.SimDescription.SimDescriptionId))
							{
								vIPRoomData = current;
								break;
							}
						}
					}
					if (vIPRoomData != null)
					{
						if (!lotCurrent.ResortManager.IsCheckedIn(target))
						{
							// The target is checked in until the actor's check-out. For example,
							// 2.5 days left truncates to 2 when cast, and adding 1 checks the
							// target in for 3 days.
							DateAndTime checkOutDateAndTime = lotCurrent.ResortManager.GetCheckOutDateAndTime(actor);
							DateAndTime elapsed = checkOutDateAndTime - SimClock.CurrentTime();
							int daysToStay = (int)SimClock.ConvertFromTicks(elapsed.Ticks, TimeUnit.Days) + 1;
							List<Sim> list = new List<Sim>();
							list.Add(target);
							lotCurrent.ResortManager.CheckInSim(target, daysToStay, vIPRoomData.GroupId, list);
						}
						else
						{
							// A target who is already checked in is removed from every room's
							// guest list so they end up a guest of this room only. They are
							// assigned this room only when no room is registered to them.
							foreach (ResortManager.VIPRoomData current2 in lotCurrent.ResortManager.VIPRooms)
							{
								current2.RemoveGuest(target.SimDescription.SimDescriptionId);
							}
							if (lotCurrent.ResortManager.FindVIPRoomDataBySimId(target.SimDescription.SimDescriptionId) == null)
							{
								lotCurrent.ResortManager.UpdateAssignedVIPRoom(target, vIPRoomData.GroupId);
							}
						}
						vIPRoomData.AddGuest(target.SimDescription.SimDescriptionId);
						// The target is pushed to route through the room's first door at
						// user-directed priority, and only when that door object still resolves.
						CommonDoor commonDoor = vIPRoomData.DoorIds[0].ObjectFromId<CommonDoor>();
						if (commonDoor != null)
						{
							InteractionInstance interaction2 = Sim.RouteThroughDoor.Singleton.CreateInstance(commonDoor, target, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false);
							target.InteractionQueue.AddNext(interaction2);
						}
					}
				}
			}
		}

		private static void InviteInSingleTarget(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Runs for non-human targets as well; only humans get the queued interaction that
			// walks them inside.
			VisitSituation.OnInvitedIn(target);
			if (target.IsHuman)
			{
				GoInsideLotAndSocialize goInsideLotAndSocialize = GoInsideLotAndSocialize.Singleton.CreateInstance(actor, target, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true) as GoInsideLotAndSocialize;
				goInsideLotAndSocialize.Delay = 1;
				target.InteractionQueue.Add(goInsideLotAndSocialize);
			}
		}

		public static void InviteEveryoneIn(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Counter for staggering entry: the first invited sim gets delay 1, the next 2, and so
			// on, so visitors do not all start at once.
			int num = 1;
			foreach (Sim current in actor.LotHome.GetSims())
			{
				// Only sims on the host's lot who do not live there and are not service sims are
				// invited. Selectable sims are marked invited but get no queued walk-in, which
				// leaves them under player control.
				if (!current.IsAtHome && current.Service == null)
				{
					VisitSituation.OnInvitedIn(current);
					if (!current.IsSelectable)
					{
						GoInsideLotAndSocialize goInsideLotAndSocialize = GoInsideLotAndSocialize.Singleton.CreateInstance(actor, current, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true) as GoInsideLotAndSocialize;
						goInsideLotAndSocialize.Delay = num++;
						current.InteractionQueue.Add(goInsideLotAndSocialize);
					}
				}
			}
			InteractionInstance interaction2 = GoInsideLot.Singleton.CreateInstance(actor.LotHome, actor, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), false, true);
			actor.InteractionQueue.AddNext(interaction2);
		}

		public static void AllowedIn(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			SocialCallback.AllowedInHelper(actor, target);
		}

		private static void AllowedInSingleActorHelper(Sim actor, Sim target)
		{
			// A sim is let in only while the host is at home and the sim stands on the host's home
			// lot; otherwise nothing happens.
			if (target.IsAtHome && actor.LotCurrent == target.LotHome)
			{
				VisitSituation.OnInvitedIn(actor);
				actor.InteractionQueue.Add(GoInsideLot.Singleton.CreateInstance(target.LotHome, actor, new InteractionPriority(InteractionPriorityLevel.High), false, true));
			}
		}

		public static void AllowedInHelper(Sim actor, Sim target)
		{
			// Followers of a visitor whose situation is in the host-outside state are let in along
			// with the visitor.
			VisitSituation situationOfType = actor.GetSituationOfType<VisitSituation>();
			if (situationOfType != null)
			{
				VisitSituation.HostOutside hostOutside = situationOfType.Child as VisitSituation.HostOutside;
				if (hostOutside != null && hostOutside.Followers != null)
				{
					foreach (Sim current in hostOutside.Followers)
					{
						SocialCallback.AllowedInSingleActorHelper(current, target);
					}
				}
			}
			SocialCallback.AllowedInSingleActorHelper(actor, target);
			SocialCallback.SetBestLevelToDisplayForSim(actor);
		}

		public static void Shoo(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Service sims are dismissed through the service callback. Ghosts either head back to
			// their grave or, on the other half of a coin flip, play a refusal animation and stay.
			// Everyone else is shooed to another room at privacy priority.
			if (target.Service != null)
			{
				SocialCallback.OnServiceWorkerDismissed(actor, target, interaction, topic, i);
			}
			else
			{
				if (target.SimDescription.IsGhost)
				{
					if (RandomUtil.CoinFlip())
					{
						Urnstone urnstone = Urnstone.FindGhostsGrave(target);
						target.InteractionQueue.Add(Urnstone.ReturnToGrave.Singleton.CreateInstance(urnstone, target, new InteractionPriority(InteractionPriorityLevel.High), true, true));
					}
					else
					{
						target.PlaySoloAnimation("a_ghost_RefuseLeave_x", false);
					}
				}
				else
				{
					InteractionDefinition singleton = PrivacySituation.BeShooedToNextRoom.Singleton;
					InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Privacy);
					InteractionInstance interaction2 = singleton.CreateInstance(actor, target, priority, false, true);
					target.InteractionQueue.Add(interaction2);
				}
			}
		}

		public static void Goodbye(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Service sims are sent away by the services system first. If the target is not a
			// service sim, whichever side is visiting goes home, checking the target before the
			// actor.
			bool flag = Sims3.Gameplay.Services.Services.SetServiceSimToLeave(target);
			if (!flag)
			{
				if (VisitSituation.IsVisiting(target))
				{
					Sim.MakeSimGoHome(target, false, new InteractionPriority(InteractionPriorityLevel.High));
				}
				else if (VisitSituation.IsVisiting(actor))
				{
					Sim.MakeSimGoHome(actor, false, new InteractionPriority(InteractionPriorityLevel.High));
				}
				else
				{
					// Neither sim is visiting, so the actor leaves the conversation and the target
					// is pushed 5 to 10 units away as a hidden interaction, then dropped from any
					// group situation.
					actor.SocialComponent.LeaveConversation();
					SimRoutingComponent.BePushed bePushed = SimRoutingComponent.BePushed.Singleton.CreateInstance(target, target, target.InheritedPriority(), false, false) as SimRoutingComponent.BePushed;
					if (bePushed != null)
					{
						bePushed.Pusher = actor;
						bePushed.Hidden = true;
						bePushed.PushAwayDistanceMin = 5f;
						bePushed.PushAwayDistanceMax = 10f;
						target.InteractionQueue.AddNext(bePushed);
					}
					GroupingSituation.RemoveSimFromGroupSituation(target, GroupingSituation.LeavingReasons.AskToLeave);
				}
			}
		}

		public static void GoodbyeAndHug(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			SocialCallback.Goodbye(actor, target, interaction, topic, i);
			// The goodbye outcome runs first, then the hug.
			SocialCallback.OnHug(actor, target, interaction, topic, i);
		}

		public static void BreakUp(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			SocialCallback.BreakUpDescriptions(actor.SimDescription, target.SimDescription, false);
		}

		public static void Divorce(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			SocialCallback.BreakUpDescriptions(actor.SimDescription, target.SimDescription, true);
			// Each spouse sends a disgraceful-action event whose target id is the other spouse, so
			// both sides are recorded.
			DisgracefulActionEvent disgracefulActionEvent = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, actor, DisgracefulActionType.Divorce);
			disgracefulActionEvent.TargetId = target.SimDescription.SimDescriptionId;
			EventTracker.SendEvent(disgracefulActionEvent);
			disgracefulActionEvent = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, target, DisgracefulActionType.Divorce);
			disgracefulActionEvent.TargetId = actor.SimDescription.SimDescriptionId;
			EventTracker.SendEvent(disgracefulActionEvent);
		}

		public static void BreakUpDescriptions(SimDescription actor, SimDescription target, bool isMarriage)
		{
			// Partner links are cleared before the reactions so the relationship change applies to
			// sims who are already single.
			SocialCallback.BreakUpDescriptionsShared(actor, target);
			if (target.TraitManager.HasElement(TraitNames.Loser) && target.CreatedSim != null)
			{
				target.CreatedSim.PlayReaction(ReactionTypes.Cry, ReactionSpeed.AfterInteraction);
			}
			List<Sim> list = new List<Sim>();
			if (actor.CreatedSim != null)
			{
				list.Add(actor.CreatedSim);
			}
			if (target.CreatedSim != null)
			{
				list.Add(target.CreatedSim);
			}
			// The relationship is fetched with the create flag set, so the betrayal is recorded
			// even when no relationship existed yet.
			Relationship relationship = Relationship.Get(actor, target, true);
			relationship.LTR.OnIHaveBeenBetrayed(target);
			if (isMarriage)
			{
				// A divorce is witnessed only when at least one of the pair is instantiated; a
				// plain breakup shocks onlookers within 10 units of the target, leaving out the
				// two sims involved.
				if (list.Count != 0)
				{
					SocialCallback.ReactToDivorce(list);
				}
			}
			else if (target.CreatedSim != null)
			{
				ReactionInteraction.OneShotReaction(target.CreatedSim, 10f, ReactionTypes.Shocked, ReactionSpeed.Immediate, true, list);
			}
			EventTracker.SendEvent(EventTypeId.kBreakUp, actor.CreatedSim, target.CreatedSim);
		}

		public static void BreakUpDescriptionsShared(SimDescription actor, SimDescription target)
		{
			// Each side is cleared only if its partner is the other sim. If only one side points
			// at the other, only that side is cleared.
			if (actor.Partner == target)
			{
				SocialCallback.BreakUpCleanUp(actor);
			}
			if (target.Partner == actor)
			{
				SocialCallback.BreakUpCleanUp(target);
			}
		}

		private static void BreakUpCleanUp(SimDescription desc)
		{
			// The partner is cleared on the full description, on the instantiated sim's romance
			// buffs and romance topic, and on the mini description's partner id.
			desc.Partner = null;
			Sim createdSim = desc.CreatedSim;
			if (createdSim != null)
			{
				BuffManager buffManager = createdSim.BuffManager;
				buffManager.RemoveElement(BuffNames.NewlyEngaged);
				buffManager.RemoveElement(BuffNames.FirstKiss);
				buffManager.RemoveElement(BuffNames.FirstRomance);
				buffManager.RemoveElement(BuffNames.JustMarried);
				buffManager.RemoveElement(BuffNames.WeddingDay);
				buffManager.RemoveElement(BuffNames.ParentsBlessing);
				createdSim.CheckRemoveRomanceTopic();
			}
			MiniSimDescription miniSimDescription = MiniSimDescription.Find(desc.SimDescriptionId);
			if (miniSimDescription != null)
			{
				miniSimDescription.PartnerSimDescriptionId = 0uL;
			}
		}

		private static void ReactToDivorce(List<Sim> ignoredSims)
		{
			// True when both divorcing sims are instantiated, which makes index 1 valid. Callers
			// pass a non-empty list, so index 0 is always set.
			bool flag = false;
			if (ignoredSims.Count > 1)
			{
				flag = true;
			}
			Sim sim = ignoredSims[0];
			Sim[] objects = Queries.GetObjects<Sim>(sim.Position, 10f);
			if (objects.Length == 0)
			{
				return;
			}
			// Witnesses are appended to the list as they are found, so indexes 0 and 1 still name
			// the divorcing pair. Each nearby sim gets the buff at most once: blood relatives
			// first, then friends of either spouse.
			Sim[] array = objects;
			for (int i = 0; i < array.Length; i++)
			{
				Sim sim2 = array[i];
				if (!ignoredSims.Contains(sim2))
				{
					bool flag2 = false;
					if (sim2.Genealogy.IsBloodRelated(ignoredSims[0].Genealogy) || (flag && sim2.Genealogy.IsBloodRelated(ignoredSims[1].Genealogy)))
					{
						sim2.BuffManager.AddElement(BuffNames.WitnessedDivorce, Origin.FromDivorce);
						ignoredSims.Add(sim2);
						flag2 = true;
					}
					if (!flag2 && SocialCallback.CheckFriendsForReactToDivorce(sim2, ignoredSims[0]))
					{
						ignoredSims.Add(sim2);
						flag2 = true;
					}
					if (!flag2 && flag && SocialCallback.CheckFriendsForReactToDivorce(sim2, ignoredSims[1]))
					{
						ignoredSims.Add(sim2);
					}
				}
			}
			// Everyone now in the list, whether divorcing or already given the witness buff, is
			// handed to the shocked reaction, so only the remaining onlookers react.
			ReactionInteraction.OneShotReaction(sim, 10f, ReactionTypes.Shocked, ReactionSpeed.Immediate, true, ignoredSims);
		}

		private static bool CheckFriendsForReactToDivorce(Sim nearby, Sim divorcing)
		{
			// Creation is turned off here, so a sim with no relationship to the spouse is simply
			// skipped.
			Relationship relationship = Relationship.Get(nearby, divorcing, false);
			if (relationship != null)
			{
				LTRData lTRData = LTRData.Get(relationship.LTR.CurrentLTR);
				// The witness buff needs liking strictly above the tuning threshold for the
				// current long-term relationship state.
				if (lTRData.Liking > SocialCallback.kWitnessDivorceThreshold)
				{
					nearby.BuffManager.AddElement(BuffNames.WitnessedDivorce, Origin.FromDivorce);
					return true;
				}
			}
			return false;
		}

		public static void RemoveStressBuff(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Removes one random stressed-axis debuff and does nothing when the sim has none.
			BuffNames buffNames = actor.BuffManager.RandomDebuffOfAxis(MoodAxis.Stressed);
			if (buffNames != BuffNames.Undefined)
			{
				actor.BuffManager.RemoveElement(buffNames);
			}
		}

		public static void AfterMoochSmallMoney(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			SocialCallback.AfterMoochMoney(actor, target, TraitTuning.MoochTraitSmallMoneyMoochSkill, Math.Max(0, actor.SkillManager.GetSkillLevel(SkillNames.Mooch)));
		}

		public static void AfterMoochLargeMoney(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// A large mooch reads the payout table two levels above the actor's mooch skill level;
			// a small mooch reads the actor's own level.
			SocialCallback.AfterMoochMoney(actor, target, TraitTuning.MoochTraitLargeMoneyMoochSkill, Math.Max(0, actor.SkillManager.GetSkillLevel(SkillNames.Mooch)) + 2);
		}

		public static void AfterMoochMoney(Sim actor, Sim target, float moochSkillPoints, int moochSkillLevel)
		{
			Skill skill = actor.SkillManager.AddElement(SkillNames.Mooch);
			// Children and teens gain mooch points only up to their age's level cap; adults gain
			// them without a cap.
			if (actor.SimDescription.Child)
			{
				skill.AddSkillPointsLevelClamped(moochSkillPoints, TraitTuning.MoochTraitChildSkill);
			}
			else if (actor.SimDescription.Teen)
			{
				skill.AddSkillPointsLevelClamped(moochSkillPoints, TraitTuning.MoochTraitTeenSkill);
			}
			else
			{
				skill.AddPoints(moochSkillPoints);
			}
			int num = Mooch.MoochAmounts[moochSkillLevel];
			// The quadruple roll comes first, and the double roll only happens when it fails, so
			// both can never stack. For example, an entry of 100 that wins the quad roll becomes
			// 400, and a Gaussian factor of 0.9 then gives 360.
			if (RandomUtil.RandomChance01(TraitTuning.MoochTraitMoneyQuadChance))
			{
				num *= 4;
			}
			else if (RandomUtil.RandomChance01(TraitTuning.MoochTraitMoneyDoubleChance))
			{
				num *= 2;
			}
			num = (int)((float)num * RandomUtil.RandomFloatGaussianDistribution(TraitTuning.MoochTraitMoneyRandomBegin, TraitTuning.MoochTraitMoneyRandomEnd));
			actor.ModifyFunds(num);
			string text = LocalizeString(actor.IsFemale, "MoochMoney", new object[]
			{
				actor,
				num,
				target
			});
			// The notification goes to the player only when the actor is selectable; funds change
			// either way.
			actor.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, target.ObjectId);
		}

		public static void AfterMoochFood(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			IFoodContainer foodContainer = Recipe.CreateRandomSnackAndPutInInventory(actor);
			if (foodContainer != null)
			{
				foodContainer.PushEatInteraction(actor);
			}
		}

		public static void DaredevilWatchThis(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The dare motive lasts only for this callback and is removed at the end, after the
			// chosen action has been queued.
			actor.Motives.CreateMotive(actor, actor.Autonomy.InteractionScorer, CommodityKind.DaredevilOnDare);
			int @int = RandomUtil.GetInt(2);
			bool flag = false;
			if (@int == 0)
			{
				// Picks a random other sim on the actor's current lot. The dare is a kiss only on
				// a coin flip while the actor is neither miserable nor uncomfortable; otherwise it
				// is a slap.
				List<Sim> list = new List<Sim>(actor.LotCurrent.GetSims());
				list.Remove(actor);
				Sim randomObjectFromList = RandomUtil.GetRandomObjectFromList<Sim>(list);
				string text;
				if (RandomUtil.CoinFlip() && actor.MoodManager.MoodFlavor != MoodFlavor.Miserable && actor.MoodManager.MoodFlavor != MoodFlavor.Uncomfortable)
				{
					text = "Kiss";
				}
				else
				{
					text = "Slap";
				}
				SocialInteractionA.Definition definition = new SocialInteractionA.Definition(text, new string[0], null, false);
				InteractionInstance interaction2 = definition.CreateInstance(randomObjectFromList, actor, i.GetPriority(), false, true);
				if (interaction2 != null && interaction2.Test())
				{
					actor.InteractionQueue.AddNext(interaction2);
					flag = true;
				}
			}
			else if (@int == 1)
			{
				SocialCallback.DaredevilEatWorm(actor, target);
				flag = true;
			}
			else if (@int == 2)
			{
				InteractionInstance interaction3 = actor.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.DaredevilOnDare, actor.LotCurrent, AutonomySearchType.AllSimsAndObjects);
				if (interaction3 != null && interaction3.Test())
				{
					// Marks the actor as performing and starts a reaction broadcaster; an alarm
					// clears the performing flag after 45 minutes and is deleted on reset.
					actor.DaredevilPerforming = true;
					actor.DaredevilBroadcaster = new ReactionBroadcaster(actor, TraitTuning.DaredevilTraitWatchThisBroadcaster, TraitFunctions.DaredevilReactionCallback);
					actor.AddAlarm(45f, TimeUnit.Minutes, delegate
					{
						actor.DaredevilPerforming = false;
					}, "Daredevil: Watch This End", AlarmType.DeleteOnReset);
					actor.InteractionQueue.AddNext(interaction3);
					flag = true;
				}
			}
			// Any branch that queued nothing falls back to eating a worm, so every dare produces
			// some action.
			if (!flag)
			{
				SocialCallback.DaredevilEatWorm(actor, target);
			}
			// The dare time is stamped and the adrenaline buff granted whichever branch ran.
			actor.DaredevilWatchThisTime = SimClock.ElapsedCalendarDays();
			actor.BuffManager.AddElement(BuffNames.AdrenalineRush, Origin.FromBeingDaring);
			actor.Motives.RemoveMotive(CommodityKind.DaredevilOnDare);
		}

		public static void DaredevilEatWorm(Sim actor, Sim target)
		{
			// Actor x and target y both enter, play the eat-worm state and exit, in that order, on
			// one state machine.
			StateMachineClient stateMachineClient = StateMachineClient.Acquire(actor, "socialTrait_daredevil");
			stateMachineClient.SetActor("x", actor);
			stateMachineClient.SetActor("y", target);
			stateMachineClient.EnterState("x", "Enter");
			stateMachineClient.EnterState("y", "Enter");
			stateMachineClient.RequestState(false, "x", "EatWorm");
			stateMachineClient.RequestState(true, "y", "EatWorm");
			stateMachineClient.RequestState(false, "x", "Exit");
			stateMachineClient.RequestState(true, "y", "Exit");
		}

		public static void PayRise(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// A raise is given only when the actor's occupation is a career; other occupations get
			// nothing.
			Career careerCorrectWorkplace = actor.CareerManager.OccupationAsCareer;
			if (careerCorrectWorkplace != null)
			{
				careerCorrectWorkplace.GiveRaise(true);
			}
		}

		public static void AskForTestAnswersSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Asking variants pass target then actor to the notification, while offering variants
			// pass actor then target. Only success changes state, with the asker gaining the
			// stolen-answers buff.
			actor.ShowTNSIfSelectable(TNSNames.AskForTestAnswersSuccess, target, actor, new object[]
			{
				actor
			});
			actor.BuffManager.AddElement(BuffNames.StolenTestAnswers, Origin.FromSocialization);
		}

		public static void AskForTestAnswersNeutral(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.ShowTNSIfSelectable(TNSNames.AskForTestAnswersNeutral, target, actor, new object[]
			{
				actor
			});
		}

		public static void AskForTestAnswersFail(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.ShowTNSIfSelectable(TNSNames.AskForTestAnswersFail, target, actor, new object[]
			{
				actor
			});
		}

		public static void OfferTestAnswersSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.ShowTNSIfSelectable(TNSNames.OfferTestAnswersSuccess, actor, target, new object[]
			{
				actor,
				target
			});
			// When offering succeeds, the buff goes to the target who received the answers, not
			// the actor.
			target.BuffManager.AddElement(BuffNames.StolenTestAnswers, Origin.FromSocialization);
		}

		public static void OfferTestAnswersNeutral(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.ShowTNSIfSelectable(TNSNames.OfferTestAnswersNeutral, actor, target, new object[]
			{
				actor,
				target
			});
		}

		public static void OfferTestAnswersFail(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.ShowTNSIfSelectable(TNSNames.OfferTestAnswersFail, actor, target, new object[]
			{
				actor,
				target
			});
		}
	}
}
