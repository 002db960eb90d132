/*
 * Static callbacks that run side effects when a social interaction resolves, all taking the same
 * actor, target, interaction name, topic and instance arguments. The influence callbacks do
 * nothing unless EP9 is installed, some also require a minimum target influence level, and they
 * hand amounts to ModulateInfluence. Increases are scaled by each sim's gain modifier, while
 * decreases pass one flat amount. The Before callbacks only register a PostGetStateMachineCallback
 * on the SocialInteractionA, so the matching Init runs later on that same instance. The rest
 * adjust relationships, party score, notifications, opportunities or queues, or show speech
 * balloons over the target and send tracker events, keeping no state of their own.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialCallback
	{
		/// <summary>
		/// Raises rebel influence for both sims with no level gate, unlike
		/// AddRebelInfluenceIfTargetHasLevel. Each side gets kRebelSocialInfluenceIncrease times
		/// that sim's rebel gain modifier, but only when the modifier is above 1. A modifier of 1.5
		/// yields 1.5 times the base, while 0.8 or 1 leaves the base unchanged, so a low modifier
		/// never shrinks the gain.
		/// </summary>
		public static void AddRebelInfluence(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Without EP9 installed the callback does nothing, so the influence skills are never
			// touched.
			if (GameUtils.IsInstalled(ProductVersion.EP9) == true)
			{
				float rebelSkillModifierActor = 1;
				float rebelSkillModifierTarget = 1;

				// The modifier is read twice when it passes; the first call only decides whether
				// it replaces the default of 1.
				if (actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceRebel) > 1)
				{
					rebelSkillModifierActor = actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceRebel); 
				}

				if (target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceRebel) > 1)
				{
					rebelSkillModifierTarget = target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceRebel);
				}

				// The actor amount goes first and the target amount second; swapping them would
				// credit each sim with the other's modifier.
				ModulateInfluence(actor, target, SkillNames.InfluenceRebel, kRebelSocialInfluenceIncrease * rebelSkillModifierActor, kRebelSocialInfluenceIncrease * rebelSkillModifierTarget);
			}
		}

		/// <summary>
		/// Lowers rebel influence through the four-argument ModulateInfluence with one flat
		/// kRebelSocialInfluenceDecrease; gain modifiers are not applied to decreases.
		/// </summary>
		public static void SubtractRebelInfluence(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{ 
			if (GameUtils.IsInstalled(ProductVersion.EP9) == true)
			{
				ModulateInfluence(actor, target, SkillNames.InfluenceRebel, kRebelSocialInfluenceDecrease);
			}
		}

		/// <summary>
		/// Same scaling as AddRebelInfluence, but for nerd influence and only when the target's
		/// nerd level is strictly greater than kTargetSocialInfluenceLevel.
		/// </summary>
		public static void AddNerdInfluenceIfTargetHasLevel(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (GameUtils.IsInstalled(ProductVersion.EP9) == true)
			{
				// The gate reads the target, not the actor; a target exactly at
				// kTargetSocialInfluenceLevel fails the strict comparison, so neither sim gains
				// anything.
				if (target.SkillManager.GetSkillLevel(SkillNames.InfluenceNerd) > kTargetSocialInfluenceLevel)
				{
					float nerdSkillModifierActor = 1;
					float nerdSkillModifierTarget = 1;

					if (actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceNerd) > 1)
					{
						nerdSkillModifierActor = actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceNerd);
					}

					if (target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceNerd) > 1)
					{
						nerdSkillModifierTarget = target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceNerd);
					}

					ModulateInfluence(actor, target, SkillNames.InfluenceNerd, kNerdSocialInfluenceIncrease * nerdSkillModifierActor, kNerdSocialInfluenceIncrease * nerdSkillModifierTarget);
				}
			}
		}

		/// <summary>
		/// Uses the same gate as the add variant, so gains and losses apply to the same targets;
		/// the decrease is flat, without modifiers.
		/// </summary>
		public static void SubtractNerdInfluenceIfTargetHasLevel(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (GameUtils.IsInstalled(ProductVersion.EP9) == true)
			{
				if (target.SkillManager.GetSkillLevel(SkillNames.InfluenceNerd) > kTargetSocialInfluenceLevel)
				{
					ModulateInfluence(actor, target, SkillNames.InfluenceNerd, kNerdSocialInfluenceDecrease);
				}
			}
		}

		/// <summary>
		/// Socialite counterpart of the nerd-gated increase: the target's socialite level must
		/// exceed kTargetSocialInfluenceLevel, and each sim's modifier counts only above 1.
		/// </summary>
		public static void AddSocialiteInfluenceIfTargetHasLevel(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (GameUtils.IsInstalled(ProductVersion.EP9) == true)
			{
				if (target.SkillManager.GetSkillLevel(SkillNames.InfluenceSocialite) > kTargetSocialInfluenceLevel)
				{
					float socialiteSkillModifierActor = 1;
					float socialiteSkillModifierTarget = 1;

					if (actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceSocialite) > 1)
					{
						socialiteSkillModifierActor = actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceSocialite);
					}

					if (target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceSocialite) > 1)
					{
						socialiteSkillModifierTarget = target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceSocialite);
					}

					ModulateInfluence(actor, target, SkillNames.InfluenceSocialite, kSocialiteSocialInfluenceIncrease * socialiteSkillModifierActor, kSocialiteSocialInfluenceIncrease * socialiteSkillModifierTarget);
				}
			}
		}

		/// <summary>
		/// Flat socialite decrease behind the same target-level gate as the add variant.
		/// </summary>
		public static void SubtractSocialiteInfluenceIfTargetHasLevel(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (GameUtils.IsInstalled(ProductVersion.EP9) == true)
			{
				if (target.SkillManager.GetSkillLevel(SkillNames.InfluenceSocialite) > kTargetSocialInfluenceLevel)
				{
					ModulateInfluence(actor, target, SkillNames.InfluenceSocialite, kSocialiteSocialInfluenceDecrease);
				}
			}
		}

		/// <summary>
		/// Level-gated form of AddRebelInfluence; the scaling is identical, and only the check on
		/// the target's rebel level is added.
		/// </summary>
		public static void AddRebelInfluenceIfTargetHasLevel(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (GameUtils.IsInstalled(ProductVersion.EP9) == true)
			{
				if (target.SkillManager.GetSkillLevel(SkillNames.InfluenceRebel) > kTargetSocialInfluenceLevel)
				{
					float rebelSkillModifierActor = 1;
					float rebelSkillModifierTarget = 1;

					if (actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceRebel) > 1)
					{
						rebelSkillModifierActor = actor.SkillManager.GetSkillGainModifier(SkillNames.InfluenceRebel);
					}

					if (target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceRebel) > 1)
					{
						rebelSkillModifierTarget = target.SkillManager.GetSkillGainModifier(SkillNames.InfluenceRebel);
					}

					ModulateInfluence(actor, target, SkillNames.InfluenceRebel, kRebelSocialInfluenceIncrease * rebelSkillModifierActor, kRebelSocialInfluenceIncrease * rebelSkillModifierTarget);
				}
			}
		}

		/// <summary>
		/// Flat rebel decrease, applied only when the target's rebel level exceeds
		/// kTargetSocialInfluenceLevel.
		/// </summary>
		public static void SubtractRebelInfluenceIfTargetHasLevel(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (GameUtils.IsInstalled(ProductVersion.EP9) == true)
			{
				if (target.SkillManager.GetSkillLevel(SkillNames.InfluenceRebel) > kTargetSocialInfluenceLevel)
				{
					ModulateInfluence(actor, target, SkillNames.InfluenceRebel, kRebelSocialInfluenceDecrease);
				}
			}
		}

		/// <summary>
		/// Applies the rebel gain first and then sends the gizmo event. The event is still sent
		/// when EP9 is absent, because only AddRebelInfluence checks for it.
		/// </summary>
		public static void ShowOffNewGizmoEventAndAddRebelInfluence(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			AddRebelInfluence(actor, target, interaction, topic, i);
			ShowOffNewGizmoEvent(actor, target, interaction, topic, i);
		}

		public static void ShowOffNewGizmoEvent(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Sends kShowOffGizmo carrying both sims, so listeners receive both the actor and the
			// target.
			EventTracker.SendEvent(EventTypeId.kShowOffGizmo, actor, target);
		}

		/// <summary>
		/// Only registers ShowOffNewGizmoInit as the PostGetStateMachineCallback, so gizmo creation
		/// waits until the interaction has its state machine. Instances that are not
		/// SocialInteractionA are left untouched.
		/// </summary>
		public static void BeforeShowOffNewGizmo(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (i is SocialInteractionA)
			{
				(i as SocialInteractionA).PostGetStateMachineCallback = ShowOffNewGizmoInit;
			}
		}

		/// <summary>
		/// Same as BeforeShowOffNewGizmo except that it installs the boring initializer, which
		/// passes true to CreateGizmos.
		/// </summary>
		public static void BeforeShowOffNewGizmoBoring(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (i is SocialInteractionA)
			{
				(i as SocialInteractionA).PostGetStateMachineCallback = ShowOffNewGizmoInitBoring;
			}
		}

		/// <summary>
		/// Called later through the hook; a SocialInteractionA that is not a ShowOffNewGizmo
		/// returns without change, so the hook has no effect on other socials.
		/// </summary>
		public static void ShowOffNewGizmoInit(SocialInteractionA ii)
		{
			Sim.ShowOffNewGizmo showOffInteraction = ii as Sim.ShowOffNewGizmo;

			if (showOffInteraction == null)
			{
				return;
			}
			// False selects the non-boring gizmo setup; ShowOffNewGizmoInitBoring passes true
			// instead.
			showOffInteraction.CreateGizmos(false);
		}

		public static void ShowOffNewGizmoInitBoring(SocialInteractionA ii)
		{
			Sim.ShowOffNewGizmo showOffInteraction = ii as Sim.ShowOffNewGizmo;

			if (showOffInteraction == null)
			{
				return;
			}
			showOffInteraction.CreateGizmos(true);
		}

		/// <summary>
		/// Defers AskToEndorseCoolness.Init until the state machine exists, the same way the gizmo
		/// callbacks defer CreateGizmos.
		/// </summary>
		public static void BeforeEndorseCoolness(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (i is SocialInteractionA)
			{
				(i as SocialInteractionA).PostGetStateMachineCallback = EndorseCoolnessInit;
			}
		}

		public static void EndorseCoolnessInit(SocialInteractionA ii)
		{
			Sim.AskToEndorseCoolness endorseCoolnessInteraction = ii as Sim.AskToEndorseCoolness;

			if (endorseCoolnessInteraction == null)
			{
				return;
			}
			endorseCoolnessInteraction.Init();
		}

		/// <summary>
		/// Raises the actor's liking toward TheOtherSim, not toward target, and shows a positive
		/// notice. It returns early when the instance is not AskToEndorseCoolness or when
		/// TheOtherSim is null, since both the relationship and the message need that sim.
		/// </summary>
		public static void AfterEndorseCoolness(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{	
			Sim.AskToEndorseCoolness endorseCoolnessInteraction = i as Sim.AskToEndorseCoolness;

			if (endorseCoolnessInteraction == null)
			{
				return;
			}
			if (endorseCoolnessInteraction.TheOtherSim == null)
			{
				return;
			}
			Relationship relFrom = actor.GetRelationship(endorseCoolnessInteraction.TheOtherSim, true);
			relFrom.LTR.UpdateLiking(Sim.AskToEndorseCoolness.LTRFromCoolnessEndorsement);
			// The wording follows the target's gender and names TheOtherSim; ShowTNSIfSelectable
			// shows it only when the actor is selectable.
			actor.ShowTNSIfSelectable(LocalizeString(target.IsFemale, "CoolnessEndorsedTNS", new object[]
			{
				endorseCoolnessInteraction.TheOtherSim
			}),
			StyledNotification.NotificationStyle.kGameMessagePositive, actor.ObjectId, target.ObjectId);
		}

		/// <summary>
		/// The socialite gain always runs. The party bonus is added only when the actor is in a
		/// party and that party is a BonfireParty. kPerformSchoolCheer is sent once for each sim.
		/// </summary>
		public static void AfterSchoolCheerSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			AddSocialiteInfluence(actor, target, interaction, topic, i);
			IParty partyForSim = Sims3.Gameplay.Situations.Party.GetPartyForSim(actor);
			if (partyForSim != null)
			{
				var bonfireParty = partyForSim as BonfireParty;
				if (bonfireParty != null)
				{
					bonfireParty.AddBonusPointsToPartyScore(kSchoolCheerBonfireBonusPartyScore);
				}
			}

			Sims3.Gameplay.EventSystem.EventTracker.SendEvent(EventTypeId.kPerformSchoolCheer, actor);
			Sims3.Gameplay.EventSystem.EventTracker.SendEvent(EventTypeId.kPerformSchoolCheer, target);
		}

		/// <summary>
		/// Gives the actor influence in whichever category the target is strongest in. Ties go
		/// nerd, then socialite, then rebel: nerd 3, socialite 5, rebel 5 picks socialite. If every
		/// level is 0 nothing happens, and actors who are children or younger are skipped before
		/// any lookup.
		/// </summary>
		public static void AddHighestInfluence(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (actor.SimDescription.ChildOrBelow)
			{
				return;
			}
			int nerdInfluenceLevel = target.SkillManager.GetSkillLevel(SkillNames.InfluenceNerd);
			int socialiteInfluenceLevel = target.SkillManager.GetSkillLevel(SkillNames.InfluenceSocialite);
			int rebelInfluenceLevel = target.SkillManager.GetSkillLevel(SkillNames.InfluenceRebel);

			int highestInfluenceLevel = Math.Max(nerdInfluenceLevel, socialiteInfluenceLevel);
			highestInfluenceLevel = Math.Max(highestInfluenceLevel, rebelInfluenceLevel);

			SkillNames influenceSkillToImprove = SkillNames.None;
			if (highestInfluenceLevel > 0)
			{
				if (highestInfluenceLevel == nerdInfluenceLevel)
				{
					influenceSkillToImprove = SkillNames.InfluenceNerd;
				} 
				else if (highestInfluenceLevel == socialiteInfluenceLevel)
				{
					influenceSkillToImprove = SkillNames.InfluenceSocialite;
				}
				else 
				{
					influenceSkillToImprove = SkillNames.InfluenceRebel;
				} 

				// The actor may not have the chosen skill yet, so it is added before points are
				// given.
				Skill influenceSkill = actor.SkillManager.GetElement(influenceSkillToImprove);
				if (influenceSkill == null)
				{
					influenceSkill = actor.SkillManager.AddElement(influenceSkillToImprove);
				}

				// Y is tested before X, so a level above both thresholds gets only
				// kInfluenceToAddY. A level above neither still leaves the skill added to the
				// actor but gives no points.
				if (highestInfluenceLevel > kInfluenceLevelThresholdY)
				{
					influenceSkill.AddPoints(kInfluenceToAddY);
				}
				else if (highestInfluenceLevel > kInfluenceLevelThresholdX)
				{
					influenceSkill.AddPoints(kInfluenceToAddX);
				}
			}
		}

		/// <summary>
		/// Only an actor found as organizer of an ImprovedProtestSituation scores; the target is
		/// handed to that situation. Without EP9 or without such a protest nothing changes.
		/// </summary>
		public static void AddToProtestScoreFromHandoutFlyer(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (GameUtils.IsInstalled(ProductVersion.EP9) == true)
			{
				ImprovedProtestSituation protestSituation = ImprovedProtestSituation.FindProtestByOrganizer(actor);

				if (protestSituation != null)
				{
					protestSituation.AddToProtestScoreFromHandoutFlyer(target);
				}
			}
		}

		public static void OnAskForHerbSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Gives the actor one random herb, with no EP9 check.
			Sims3.Gameplay.Objects.FoodObjects.Herb.AddRandomHerb(actor, 1);
		}

		/// <summary>
		/// Shows the acceptance notice anchored on the target and worded by the actor's gender. It
		/// then registers the target's description as a local visitor with CollegeGraduation.
		/// </summary>
		public static void OnInvitedToUniversityGraduation(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			string result = LocalizeString(actor.IsFemale, "InvitedToUniversityGraduationAccept", new object[]
			{
				actor.SimDescription
			});
			StyledNotification.Format notification = new StyledNotification.Format(result, target.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
			StyledNotification.Show(notification);
			Sims3.Gameplay.Academics.CollegeGraduation.AddLocalVisitor(target.SimDescription);
		}

		/// <summary>
		/// Shows the rejection text in the same positive style but does not add the target as a
		/// visitor.
		/// </summary>
		public static void OnInvitedToUniversityGraduationNeutral(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			string result = LocalizeString(actor.IsFemale, "InvitedToUniversityGraduationReject", new object[]
			{
				actor.SimDescription
			});
			StyledNotification.Format notification = new StyledNotification.Format(result, target.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
			StyledNotification.Show(notification);
		}

		/// <summary>
		/// The speech balloon appears over the target, not the actor, and no influence changes.
		/// </summary>
		public static void BerateIgnoranceOnInsulting (Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_berate_brain_1");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
		}

		public static void BerateIgnoranceOnSteamed(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_berate_brain_2");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
			// Nerd experience goes to the actor through InfluenceSkill.RewardInfluenceSkillExp
			// rather than ModulateInfluence. The target's influence is unchanged, and no EP9 check
			// or gain modifier applies here.
			InfluenceSkill.RewardInfluenceSkillExp(actor, SkillNames.InfluenceNerd, kNerdSocialInfluenceIncrease);
		}

		/// <summary>
		/// The three EnthuseAboutComic outcomes differ only in the balloon image; each sends
		/// kEnthuseAboutComicBooks for the actor whatever the result.
		/// </summary>
		public static void EnthuseAboutComicAwkward(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_enthuse_about_comic_books_2");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
			EventTracker.SendEvent(EventTypeId.kEnthuseAboutComicBooks, actor);
		}
		public static void EnthuseAboutComicFriendly(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_enthuse_about_comic_books_1");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
			EventTracker.SendEvent(EventTypeId.kEnthuseAboutComicBooks, actor);
		}
		public static void EnthuseAboutComicInsulting(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_enthuse_about_comic_books_2");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
			EventTracker.SendEvent(EventTypeId.kEnthuseAboutComicBooks, actor);
		}

		/// <summary>
		/// Every BoastAboutGameSkill outcome sends kBoastGamerSkillz for the actor; only the
		/// balloon image differs.
		/// </summary>
		public static void BoastAboutGameSkillImpressive(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_boast_about_gamer_skillz_1");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
			EventTracker.SendEvent(EventTypeId.kBoastGamerSkillz, actor);
		}
		public static void BoastAboutGameSkillFriendly(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_boast_about_gamer_skillz_1");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
			EventTracker.SendEvent(EventTypeId.kBoastGamerSkillz, actor);
		}
		public static void BoastAboutGameSkillBoring(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_boast_about_gamer_skillz_2");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
			EventTracker.SendEvent(EventTypeId.kBoastGamerSkillz, actor);
		}

		/// <summary>
		/// The ComplainAboutVideoGame outcomes reuse the gamer-boast balloon images and send
		/// kComplainAboutVideoGames for the actor.
		/// </summary>
		public static void ComplainAboutVideoGameFriendly(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_boast_about_gamer_skillz_2");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
			EventTracker.SendEvent(EventTypeId.kComplainAboutVideoGames, actor);
		}
		public static void ComplainAboutVideoGameNeutral(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_boast_about_gamer_skillz_2");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
			EventTracker.SendEvent(EventTypeId.kComplainAboutVideoGames, actor);
		}
		public static void ComplainAboutVideoGameBoring(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_boast_about_gamer_skillz_1");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
			EventTracker.SendEvent(EventTypeId.kComplainAboutVideoGames, actor);
		}

		/// <summary>
		/// No event is sent for university talk; the awkward variant differs only by setting
		/// LowAxis to kDislike.
		/// </summary>
		public static void TalkAboutUniversityFriendly(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_university");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
		}
		public static void TalkAboutUniversityAwkward(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("ep9_balloon_university");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
		}

		/// <summary>
		/// Neither roommate callback sends an event; the two differ only in whether LowAxis is set.
		/// </summary>
		public static void ComplainAboutRoomateInsulting(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("balloon_house");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
		}
		public static void ComplainAboutRoomateFriendly(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("balloon_house");
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
			target.ThoughtBalloonManager.ShowBalloon(balloonData);
		}

		public static void PushChatSocial(Sim actor, Sim target, string Interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The target, not the actor, is forced to start Chat with the actor at high priority.
			Sim.ForceSocial(target, actor, "Chat", InteractionPriorityLevel.High, true);
		}

		public static void AskForTutoringAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The tutoring instance is created with target and actor in that order at
			// user-directed priority. It is pushed as a continuation on the actor's queue, so it
			// follows the current social.
			InteractionInstance interactionInstance = Sims3.Gameplay.Actors.Sim.Tutoring.SingletonA.CreateInstance(target, actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
			actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
		}

		public static void AskForExtraCreditAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Adds the extra-credit opportunity to the actor immediately once the request is
			// accepted.
			actor.OpportunityManager.AddOpportunityNow(OpportunityNames.EP9_Academics_Professor_ExtraCredit, true, false);
		}
	}
}
