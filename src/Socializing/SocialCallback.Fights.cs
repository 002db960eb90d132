/*
 * Decides who wins fight-style socials between two Sims and applies what follows, for ordinary
 * fights, burglar and police encounters, and the tomb mummy attack. It also holds smaller social
 * callbacks for degrees, boredom, slaps, nemesis declarations and staying over. Every callback
 * takes the actor, the target, the interaction name, the topic and the interaction instance. The
 * fight deciders store the result in SocialInteractionA.ActorWinsFight and attach a reaction
 * broadcaster. AfterFight later reads that flag, disposes the broadcaster and applies buffs,
 * burglar or police state changes, or disgrace events. For the mummy, the decider registers
 * AssignTombMummyAttackParams, which sets MummyVictoryBehavior for AfterTombMummyAttack to read.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Academics;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.CelebritySystem;
using static Sims3.UI.StyledNotification;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.FoodObjects;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialCallback
	{
		#region Callback Methods
		// This method is expanded with the Tomb Mummy.
		public static void DecideWinnerOfFightGeneral(Sim actor, Sim target, string interaction, 
			ActiveTopic topic, InteractionInstance i, bool isTombMummy)
		{
			// Only a SocialInteractionA can hold the winner flag and the broadcaster, so any other
			// instance type leaves with nothing decided.
			SocialInteractionA social = i as SocialInteractionA;
			if (social == null)
				return;

			// A Bonehilda on either side settles the fight at once. The actor is checked first, so
			// if both are Bonehilda the actor wins. These early returns also skip the broadcaster
			// and the pet startle check at the end.
			if (actor.SimDescription.IsBonehilda)
			{
				social.ActorWinsFight = true;
				return;
			}
			else if (target.SimDescription.IsBonehilda)
			{
				social.ActorWinsFight = false;
				return;
			}
			else
			{
				Athletic athletic3 = actor.SkillManager.GetSkill<Athletic>(SkillNames.Athletic);
				Athletic athletic4 = target.SkillManager.GetSkill<Athletic>(SkillNames.Athletic);
				// A Sim without the Athletic skill counts as not a bodybuilder.
				bool actorIsBodybuilder = (athletic3 != null) ? athletic3.IsBodyBuilder() : false;
				bool targetIsBodybuilder = (athletic4 != null) ? athletic4.IsBodyBuilder() : false;

				int actorMartialArtsSkillLevel = actor.SkillManager.GetSkillLevel(SkillNames.MartialArts);
				int targetMartialArtsSkillLevel = target.SkillManager.GetSkillLevel(SkillNames.MartialArts);

				// Any martial arts level above zero counts the same; the two levels are never
				// compared with each other.
				bool actorHasMartialArts = (actorMartialArtsSkillLevel > 0);
				bool targetHasMartialArts = (targetMartialArtsSkillLevel > 0);
				bool actorWinsFight = false;

				// The checks below run only when both Sims or neither have martial arts. Otherwise
				// the branch at 110 lets the actor win if only the actor has it, and
				// actorWinsFight stays false when only the target has it. The order of precedence
				// is the Loser trait, then bodybuilding, then a random roll.
				if (actorHasMartialArts == targetHasMartialArts)
				{
					// Check "loser" trait.
					if (actor.HasTrait(TraitNames.Loser) && !target.HasTrait(TraitNames.Loser))
						actorWinsFight = false;
					else if (!actor.HasTrait(TraitNames.Loser) && target.HasTrait(TraitNames.Loser))
						actorWinsFight = true;
					else if (actorIsBodybuilder && !targetIsBodybuilder)
						actorWinsFight = true;
					else if (targetIsBodybuilder && !actorIsBodybuilder)
						actorWinsFight = false;
					else
					{
						float baseChanceForActor = (isTombMummy) ? Socializing.SocialCallback.kTombMummyAttackBaseVictoryChance : 0.5f;
						// Negative skill levels are treated as zero. For example, actor Athletic 6
						// and target Athletic 2 add 4 × AthleticSkillFightModifier to the base
						// chance. A stronger target makes this term negative.
						float chanceToBeatModification = (Math.Max(0, actor.SkillManager.GetSkillLevel(SkillNames.Athletic))
							- Math.Max(0, target.SkillManager.GetSkillLevel(SkillNames.Athletic))) * Conversation.AthleticSkillFightModifier;

						float modificationDueToTraits = 0.0f;
						float modificationForPerson = 0.0f;
						// Each side gets one flat bonus, however many of these conditions it
						// meets. When both sides qualify, the two bonuses cancel to zero.
						if (actor.HasTrait(TraitNames.Brave)
							|| actor.BuffManager.HasElement(BuffNames.OddlyPowerful)
							|| actor.HasTrait(TraitNames.Evil)
							|| actor.HasTrait(TraitNames.MeanSpirited))
						{
							modificationDueToTraits += Conversation.TraitSimFightModifier;
						}
						if (target.HasTrait(TraitNames.Brave)
							|| target.BuffManager.HasElement(BuffNames.OddlyPowerful)
							|| target.HasTrait(TraitNames.Evil)
							|| target.HasTrait(TraitNames.MeanSpirited))
						{
							modificationDueToTraits -= Conversation.TraitSimFightModifier;
						}
						// Check if the actor can apprehend burglars.
						if (actor.HasTrait(TraitNames.CanApprehendBurglar))
						{
							// This bonus is assigned rather than added, and it applies only to the
							// actor.
							modificationForPerson = Police.PoliceFightModifier;
						}

						// The sum is not clamped before the roll. With base 0.5, an athletic term
						// of 0.1 and a trait term of 0.1, the actor wins with chance 0.7.
						float chanceForActor = baseChanceForActor
							+ chanceToBeatModification + modificationDueToTraits + modificationForPerson;
						actorWinsFight = (RandomUtil.RandomChance01(chanceForActor));
					}
				}
				else if (actorHasMartialArts)
				{
					actorWinsFight = true;
				}

				social.ActorWinsFight = actorWinsFight;

			}
			// The broadcaster invites nearby Sims to run ReactToFight while the fight lasts.
			// AfterFight disposes of it.
			social.SocialBroadcaster = new ReactionBroadcaster(actor, SocialInteractionA.ReactToFightBroadcaster, ReactToFight);
			PetStartleBehavior.CheckForStartle(actor, StartleType.Fight);
		}

		public static void DecideWinnerOfFight(Sim actor, Sim target, string interaction,
			ActiveTopic topic, InteractionInstance i)
		{
			DecideWinnerOfFightGeneral(actor, target, interaction, topic, i, false);
		}

		/// <summary>
		/// Skips the fighter, the fighter's current target and any Sim already running a reaction.
		/// It then picks a random reaction aimed at a random one of the two fighters.
		/// </summary>
		private static void ReactToFight(Sim s, ReactionBroadcaster broadcaster)
		{
			Sim broadcasterSim = broadcaster.BroadcastingObject as Sim;
			if (s == broadcasterSim)
				return;
			if ((broadcasterSim != null) && (broadcasterSim.CurrentInteraction != null) && (s == broadcasterSim.CurrentInteraction.Target as Sim))
				return;

			if (broadcasterSim.CurrentInteraction == null)
				return;

			if (s.InteractionQueue.HasInteractionOfType(ReactionInteraction.Singleton))
				return;

			Sim target = broadcasterSim.CurrentInteraction.Target as Sim;
			if (target == s)
				return;
			if (s.IsSleeping)
			{
				// A sleeping observer is given a Finished exit reason so that it can react.
				s.AddExitReason(ExitReason.Finished);
			}

			ReactionTypes[] reactions;
			if (s.HasTrait(TraitNames.Evil))
			{
				// Evil observers get EvilLaugh as a fourth option, so each reaction has a 1 in 4
				// chance instead of 1 in 3.
				reactions = new ReactionTypes[] {
					ReactionTypes.Cheer,
					ReactionTypes.PointLaugh,
					ReactionTypes.Watch,
					ReactionTypes.EvilLaugh,
				};
			}
			else
			{
				reactions = new ReactionTypes[] {
					ReactionTypes.Cheer,
					ReactionTypes.PointLaugh,
					ReactionTypes.Watch,
				};
			}

			// There is an even chance of reacting to the attacker or to its target.
			Sim targetToReactTo = RandomUtil.CoinFlip() ? broadcasterSim : target;

			s.PlayReaction
				(
					RandomUtil.GetRandomObjectFromList(reactions), 
					targetToReactTo, 
					ReactionSpeed.CriticalWithRoute
				);
		}

		/// <summary>
		/// Runs after the fight animation. It reads the winner chosen by the decider and handles a
		/// burglar target separately from an ordinary fight.
		/// </summary>
		public static void AfterFight(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			SocialInteractionA social = i as SocialInteractionA;
			if (social != null)
			{
				// Make sure the SI guy gets Top Dog and not the challenger.
				if (social.ActorWinsFight == true && actor.OccultManager.HasOccultType(OccultTypes.Werewolf))
				{
					actor.BuffManager.AddElement(BuffNames.TopDog, Origin.FromFight);
				}
				else if (target.OccultManager.HasOccultType(OccultTypes.Werewolf))
				{
					target.BuffManager.AddElement(BuffNames.TopDog, Origin.FromFight);
				}

				// AddElement is called before Fought, so both Sims have a Charisma skill whose
				// fight is recorded.
				Charisma charisma = actor.SkillManager.AddElement(SkillNames.Charisma) as Charisma;
				charisma.Fought();
				charisma = target.SkillManager.AddElement(SkillNames.Charisma) as Charisma;
				charisma.Fought();

				// kFought is sent in both directions, so each Sim is the subject of one event.
				EventTracker.SendEvent(EventTypeId.kFought, actor, target);
				EventTracker.SendEvent(EventTypeId.kFought, target, actor);

				// Releasing the broadcaster here stops observers from being invited to react after
				// the fight has ended.
				if (social.SocialBroadcaster != null)
				{
					social.SocialBroadcaster.Dispose();
					social.SocialBroadcaster = null;
				}

				// A burglar target replaces the usual disgrace events and punishment with service
				// situation changes.
				if (target.Service is Burglar)
				{
					BurglarSituation burglarSituation = ServiceSituation.FindServiceSituationInvolving(target) as BurglarSituation;
					// An already apprehended burglar ends the callback here. This also skips the
					// Canceled exit reasons at the bottom.
					if (burglarSituation != null && burglarSituation.HasBeenApprehended)
					{
						return;
					}

					bool actorIsPolice = actor.Service is Police;
					// Winning against the burglar marks it defeated. Only a winner who is not a
					// police officer gets the Winner buff.
					if (social.ActorWinsFight)
					{
						burglarSituation.HasBeenDefeated = true;
						if (!actorIsPolice)
						{
							actor.BuffManager.AddElement(BuffNames.Winner, Origin.FromWinningFight);
						}
						List<Sim> assignedSims = new List<Sim>();
						Police police = Police.Instance;
						if (police != null)
						{
							// Only Sims assigned to the active household's home lot are looked up,
							// and only the first of them is used below.
							assignedSims = police.GetSimsAssignedToLot(Household.ActiveHousehold.LotHome);
						}
						bool isPoliceOnTheWay = false;
						if (assignedSims.Count > 0)
						{
							Sim assignedPoliceman = assignedSims[0];
							PoliceSituation policeSituation = ServiceSituation.FindServiceSituationInvolving(assignedPoliceman) as PoliceSituation;
							// The officer's situation must exist and must not be leaving. Then the
							// burglar waits to be apprehended. An arrest is pushed only if the
							// officer is already on the home lot.
							if (policeSituation != null && !(policeSituation.Child is PoliceSituation.Leave))
							{
								if (!actorIsPolice)
								{
									PoliceSituation.SimWonFight(assignedPoliceman);
								}
								BurglarSituation.SetToWaitToBeApprehendedState(target);
								if (assignedPoliceman.LotCurrent == Household.ActiveHousehold.LotHome)
								{
									PoliceSituation.SetToArrestingBurglarState(assignedPoliceman, target);
									isPoliceOnTheWay = true;
								}
							}
						}
						// With no officer able to make the arrest, the burglar leaves
						// unsuccessfully.
						if (!isPoliceOnTheWay)
						{
							BurglarSituation.SetToLeavingUnsuccessfulState(target);
						}
					}
					else
					{
						// A losing officer stops trying before the burglar is told to leave, and
						// then moves on to showing disappointment.
						if (actorIsPolice)
						{
							PoliceSituation policeSituation = ServiceSituation.FindServiceSituationInvolving(actor) as PoliceSituation;
							policeSituation.StopTrying = true;
						}
						burglarSituation.SetToLeave();

						if (actorIsPolice)
						{
							PoliceSituation.SetToExpressDisappointmentState(actor);
						}
					}
				}
				else
				{
					// On a community lot, both fighters are reported for a disgraceful action,
					// each with the other Sim as TargetId.
					if (actor.LotCurrent.IsCommunityLot)
					{
						// Fighting is bad, and we are on a public location, so everyone around should know this too, they must have seen what just happened!
						DisgracefulActionEvent de = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, actor
							, DisgracefulActionType.MurderAttempt);
						de.TargetId = target.SimDescription.SimDescriptionId;
						EventTracker.SendEvent(de);

						de = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, target
							, DisgracefulActionType.MurderAttempt);
						de.TargetId = actor.SimDescription.SimDescriptionId;
						EventTracker.SendEvent(de);
					}

					Sim loser;
					Sim winner;
					// Only a losing actor gets Humiliated. A target that loses does not get that
					// buff here.
					if (social.ActorWinsFight)
					{
						winner = actor;
						loser = target;
					}
					else
					{
						winner = target;
						loser = actor;
						loser.BuffManager.AddElement(BuffNames.Humiliated, Origin.FromLosingFight);
					}
					TraitFunctions.SearchForEvilSimToTriggerLaugh(loser);
					// The Winner buff goes only to a winner who has the Loser trait.
					if (winner.HasTrait(TraitNames.Loser))
					{
						winner.BuffManager.AddElement(BuffNames.Winner, Origin.FromWinningFight);
					}
					if (loser.HasTrait(TraitNames.Coward))
					{
						TraitFunctions.CowardTraitPushRunAwayInteraction(loser, winner);
					}
					// The cry plays only when the loser is the actor and has the Loser trait.
					if (loser.HasTrait(TraitNames.Loser) && loser == actor)
					{
						loser.PlayReaction(ReactionTypes.Cry, ReactionSpeed.AfterInteraction);
					}

					// Both fighters are punished whoever won.
					Punishment.ApplyDeviantBehaviorToSim(actor, Punishment.DeviantBehaviorType.Fight);
					Punishment.ApplyDeviantBehaviorToSim(target, Punishment.DeviantBehaviorType.Fight);
				}
				// Every path that reaches this point, burglar or not, ends with both Sims given
				// Canceled exit reasons.
				actor.AddExitReason(ExitReason.Canceled);
				target.AddExitReason(ExitReason.Canceled);
			}
		}

		/// <summary>
		/// Makes sure both Sims have Athletic, then starts gain at the werewolf practice fight
		/// rate. StopAthleticSkillGain ends the same gain.
		/// </summary>
		public static void StartAthleticSkillGain(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (actor.SkillManager == null || target.SkillManager == null)
				return;

			if (actor.SkillManager.HasElement(SkillNames.Athletic) == false)
			{
				actor.SkillManager.AddElement(SkillNames.Athletic);
			}
			if (target.SkillManager.HasElement(SkillNames.Athletic) == false)
			{
				target.SkillManager.AddElement(SkillNames.Athletic);
			}
			Skill skill1 = actor.SkillManager.GetElement(SkillNames.Athletic);
			Skill skill2 = target.SkillManager.GetElement(SkillNames.Athletic);
			skill1.StartSkillGain(OccultWerewolf.kAthleticGainRateFromPracticeFight, true);
			skill2.StartSkillGain(OccultWerewolf.kAthleticGainRateFromPracticeFight, true);
		}
		public static void StopAthleticSkillGain(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (actor.SkillManager == null || target.SkillManager == null)
				return;

			// Expects the Athletic skills that StartAthleticSkillGain made sure of.
			Skill skill1 = actor.SkillManager.GetElement(SkillNames.Athletic);
			Skill skill2 = target.SkillManager.GetElement(SkillNames.Athletic);
			skill1.StopSkillGain();
			skill2.StopSkillGain();
		}

		public static void AfterWhatFor(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			SocialInteractionA social = i as SocialInteractionA;
			if (social != null)
			{
				// AfterFight runs in full first, and the extra kGiveSimWhatFor event follows. The
				// event is still sent when AfterFight returned early for an apprehended burglar.
				SocialCallback.AfterFight(actor, target, interaction, topic, i);

				EventTracker.SendEvent(EventTypeId.kGiveSimWhatFor, actor, target);
			}
		}

		public static void DecideWinnerOfTombMummyAttack(Sim actor, Sim target, string interaction, ActiveTopic topic, 
			InteractionInstance i)
		{
			SocialInteractionA social = i as SocialInteractionA;
			if (social == null)
				return;

			// The relationship is created if it is missing, then forced to Spouse and given 300
			// Friendly. AfterTombMummyAttack removes it again.
			Relationship relationship = actor.GetRelationship(target, true);
			relationship.LTR.ForceChangeState(Sims3.UI.Controller.LongTermRelationshipTypes.Spouse);
			relationship.STC.Update(actor, target, CommodityTypes.Friendly, 300.0f);

			MummySnacks snack = target.Inventory.Find<MummySnacks>();
			// If the target carries a Mummy Snack, the mummy takes it instead of fighting. The
			// static flag is cleared once the notification is shown, so later snack encounters
			// skip the notification while it stays false.
			if (snack != null && target.Inventory.TryToRemove(snack))
			{
				if (MummySnacks.ShowTombMummyTNS && target.IsSelectable)
				{
					target.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Objects/FoodObjects/Morsel:TombMummyAteSnackTNS",
						new object[] { actor, snack, target }),	NotificationStyle.kGameMessagePositive, actor.ObjectId, target.ObjectId);
					MummySnacks.ShowTombMummyTNS = false;
				}
				snack.Destroy();
				// The snack path sets no winner and registers no post-callback, so
				// AssignTombMummyAttackParams does not run for it. IgnoreLoopState is set
				// directly, as the existing comment explains.
				social.MummyVictoryBehavior = MummyAttackResults.TookMummySnacks;

				// Not calling assign parameters because we don't want the iterations.
				social.IgnoreLoopState = true;
				return;
			}

			// A robot target always beats the mummy. Any other target goes through the general
			// decider with the mummy's base victory chance.
			if (target.SimDescription.IsRobot)
			{
				social.ActorWinsFight = false;
			}
			else
			{
				DecideWinnerOfFightGeneral(actor, target, interaction, topic, i, true);
			}

			// This callback is registered only after the winner is known. It sets the animation
			// parameters once the interaction has its state machine.
			social.PostGetStateMachineCallback = new SocialInteractionA.SocialInteractionSetupCallback(AssignTombMummyAttackParams);
		}

		/// <summary>
		/// Runs only when the mummy wins. It rolls kTombMummyAttackMummysCurseChance for the curse,
		/// but a target with Full Of Life can't be cursed and is knocked out instead. Each outcome
		/// sets a matching state machine parameter. A mummy loss leaves everything unset.
		/// </summary>
		public static void AssignTombMummyAttackParams(SocialInteractionA ii)
		{
			if (ii.ActorWinsFight)
			{
				if (RandomUtil.RandomChance01(kTombMummyAttackMummysCurseChance) 
					&& !ii.Target.BuffManager.HasElement(BuffNames.FullOfLife))
				{
					ii.MummyVictoryBehavior = MummyAttackResults.GiveCurse;
					ii.SetParameter("mummysCurse", true);
				}
				else
				{
					ii.MummyVictoryBehavior = MummyAttackResults.KnockOut;
					ii.SetParameter("knockedOut", true);
				}
			}
		}

		public static void AfterTombMummyAttack(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Get the mummy Sarcophagus anyway.
			ISarcophagus sarcophagus = null;
			// Keeps the first sarcophagus in the mummy's room that belongs to this mummy. It stays
			// null if none is found.
			foreach (ISarcophagus i_loop in actor.LotCurrent.GetObjectsInRoom<ISarcophagus>(actor.RoomId))
			{
				if (i_loop.IsTombMummysSarcophagus(actor))
				{
					sarcophagus = i_loop;
					break;
				}
			}


			// Leave the conversation.
			actor.SocialComponent.LeaveConversation();

			// Removing the relationship undoes the forced Spouse and Friendly state set before the
			// attack.
			Relationship relationship = actor.GetRelationship(target, false);
			if (relationship != null)
			{
				Relationship.RemoveRelationship(relationship);
			}

			// Leaving the conversation and removing the relationship above happen even when the
			// instance is not a SocialInteractionA.
			SocialInteractionA social = i as SocialInteractionA;
			if (social == null)
				return;

			Sim winningSim;
			Sim losingSim;
			if (social.ActorWinsFight)
			{
				winningSim = actor;
				losingSim = target;
			}
			else
			{
				winningSim = target;
				losingSim = actor;
			}

			if (winningSim == actor)
			{
				switch (social.MummyVictoryBehavior)
				{
					case MummyAttackResults.GiveCurse:
						losingSim.BuffManager.AddElement(BuffNames.MummysCurse, Origin.FromMummyEncounter);
						break;
					case MummyAttackResults.KnockOut:
						losingSim.BuffManager.AddElement(BuffNames.KnockedOut, Origin.FromMummyEncounter);
						break;
				}

				// Add fear to the Sim beyond the pushed interactions (this helps to signal exterior observers
				// that the Sim has indeed been scared).
				Sims3.Gameplay.ActorSystems.BuffFear.GiveFear(losingSim, kTombMummyAttackFearBuffMoodValue, Origin.FromMummyEncounter);

				if (sarcophagus != null)
				{
					// Cancel all of the mummy's intentions.
					actor.InteractionQueue.CancelAllInteractions();

					bool tookMummySnack = (social.MummyVictoryBehavior == MummyAttackResults.TookMummySnacks);
					// After taking snacks the mummy always tries to return to its sarcophagus.
					// Otherwise a roll chooses between returning and wandering.
					if (tookMummySnack || RandomUtil.RandomChance01(kTombMummyAttackReturnToSarcophagusChance))
					{
						if (sarcophagus.TombMummyPushReturnToSarcophagus(actor, tookMummySnack))
							return;
					}
					else
					{
						if (sarcophagus.TombMummyPushWander(actor))
							return;
					}
				}
			}
			else
			{
				// When the mummy loses, the event is sent from the target's side, the target's
				// tomb stats count the defeat, and the mummy disintegrates if its sarcophagus was
				// found.
				EventTracker.SendEvent(EventTypeId.kDefeatedMummy, target, actor);
				target.SimDescription.TombStats.IncrementMummysDefeated();

				if (sarcophagus != null)
				{
					sarcophagus.TombMummyPushDisintegrate(actor);
				}
				return;
			}
		}
		#endregion


		public static void LearnAboutDegree(Sim actor, Sim target, string interaction, ActiveTopic topic,
			InteractionInstance i)
		{
			BragAboutDegree brag = i as BragAboutDegree;
			if (brag != null)
			{
				// The relationship is created if needed. The degree is recorded in what is known
				// about the actor, taken from the brag instance.
				Relationship relationship = Relationship.Get(actor, target, true);
				relationship.InformationAbout(actor).LearnAboutDegree(brag.DegreeName);
			}
		}

		public static void OnAskedAboutDegree(Sim actor, Sim target, string interaction, ActiveTopic topic, 
			InteractionInstance i)
		{
			AskAboutDegree ask = i as AskAboutDegree;
			if (ask != null && ask.TalkedAboutDegree != null)
			{
				Relationship relationship = Relationship.Get(actor, target, true);
				// DegreeGuid is cast to AcademicDegreeNames so the target's degree can be
				// recorded, and the notification names the degree.
				relationship.InformationAbout(target).LearnAboutDegree((AcademicDegreeNames)ask.TalkedAboutDegree.DegreeGuid);

				actor.ShowTNSIfSelectable
					(
					Localization.LocalizeString("EP09/Academics/Degrees:OnAskAbout", 
					new object[] 
					{ 
						actor, 
						target,
						ask.TalkedAboutDegree.DegreeName,
					}),
					NotificationStyle.kSimTalking
					);
			}
		}

		public static void OnAskedAboutDegreeFail(Sim actor, Sim target, string interaction, ActiveTopic topic,
			InteractionInstance i)
		{
			// This failure notification is shown with no other checks.
			actor.ShowTNSIfSelectable
				(
				Localization.LocalizeString("EP09/Academics/Degrees:OnAskAboutDegreeFail",
				new object[] 
				{ 
					actor, 
					target,
				}),
				NotificationStyle.kCelebrityUpdate
				);	
		}

		public static void OnAskedAboutMajor(Sim actor, Sim target, string interaction, ActiveTopic topic,
			InteractionInstance i)
		{
			AskAboutDegree ask = i as AskAboutDegree;
			if (ask != null && ask.TalkedAboutDegree != null)
			{
				actor.ShowTNSIfSelectable
					(
					Localization.LocalizeString("EP09/Academics/Degrees:OnAskAboutMajor",
					new object[] 
					{ 
						actor, 
						target,
						ask.TalkedAboutDegree.DegreeName,
					}),
					NotificationStyle.kSimTalking
					);
			}
		}

		public static void OnEnquireAboutGrade(Sim actor, Sim target, string interaction, ActiveTopic topic,
			InteractionInstance i)
		{
			// The grade letter is appended to the key. For a grade letter "B" the key ends in
			// "GradeResponseB".
			string key = "Gameplay/Academics/AcademicCareer:GradeResponse" + actor.OccupationAsAcademicCareer.GetGradeAsLetter();
			actor.ShowTNSIfSelectable(Localization.LocalizeString(key, new object[] { actor }), NotificationStyle.kGameMessagePositive);
		}

		#region Care About Me Pittfalls
		public static void BeforeBoreToDeath(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			List<Sim> list = new List<Sim>();
			list.Add(actor);
			list.Add(target);

			// Sims within the no-sense-of-humor boredom distance yawn with a bored balloon. The
			// actor and target list is passed as the list argument.
			ReactionInteraction.OneShotReaction(actor, TraitTuning.NoSenseOfHumorTraitDistanceToBeBored, ReactionTypes.Yawn, ReactionSpeed.Immediate, false, list, "balloon_moodlet_bored", InteractionPriorityLevel.NonCriticalNPCBehavior);
		}

		public static void AfterBoreToDeath(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The target yawns, then a high-priority pass-out is queued to run next.
			target.PlayReaction(ReactionTypes.Yawn, ReactionSpeed.Immediate);

			// Setting the IgnoreExhaustedBuff flag on the pass-out interaction instance causes the buff
			// to be re-added.
			BuffExhausted.PassOut passOut = BuffExhausted.PassOut.Singleton.CreateInstance(target, target, new InteractionPriority
				(InteractionPriorityLevel.High), false, false) as BuffExhausted.PassOut;
			passOut.IgnoreExhaustedBuff = true;
			target.InteractionQueue.AddNext(passOut);
		}
		#endregion

		#region Slap
		public static void AfterSlap(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (target.HasTrait(TraitNames.Coward))
			{
				TraitFunctions.CowardTraitPushRunAwayInteraction(target, actor);
			}
			// Downtrodden is added only when the target's Social motive is below the slap or
			// failed flirt threshold.
			if (target.Motives.GetValue(CommodityKind.Social) < BuffDowntrodden.GainBuffFromSlapOrFailedFlirtsSocialThreshold)
			{
				target.BuffManager.AddElement(BuffNames.Downtrodden, Origin.None);
			}
		}
		#endregion

		#region Declare Nemesis
		public static void AfterDeclareNemesis(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (target.HasTrait(TraitNames.Coward))
			{
				// A cowardly target's Bladder motive drops by 200.
				target.Motives.ChangeValue(CommodityKind.Bladder, -200);
			}
		}
		#endregion

		#region Stay Over With Opposite of Night Owl
		public static void OnAskNPCToStayOverAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Delegates to OnStayOver with true for the accepted case.
			OnStayOver(actor, target, true);
		}
		#endregion

	}
}
