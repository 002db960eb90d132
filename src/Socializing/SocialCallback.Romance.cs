/*
 * Static callbacks that social interactions invoke when they are accepted, rejected or reach an
 * outcome. Each callback receives the acting sim, the target sim, the interaction name, the topic
 * and the triggering interaction instance. The callbacks apply side effects: buffs, motive
 * changes, relationship bits and liking, event tracker notifications, and follow-up interactions
 * pushed onto a queue. Several of them chain into shared helpers. The kiss variants all end in
 * OnKiss, RunPostWoohoo runs RunPostWooHooInternal, and the break-up callback works on full sim
 * relationships or, failing that, on mini-sim relationships. This part keeps no fields of its own
 * and reads tuning constants such as kBeFriskyFunGain and kBreakUpLTRFromBeingAsked.
 */
using Sims3.UI;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using System.Collections.Generic;

namespace Sims3.Gameplay.Socializing
{
	/*
	Social Callbacks that 
	1) require additional actions outside of scope of the listener
	or
	2) handle additional behaviors associated with certain socials (generic or simulation-specific kissing behaviors etc.
	
	Generally...if you simply need to tweak what a core social does, use an event listener.  
	*/
	public partial class SocialCallback
	{
		#region WooHoo
		/// <summary>
		/// Sends kWooHooed twice, once with the actor as subject and once with the roles swapped,
		/// so listeners keyed on either sim see the event. It then applies the shared aftermath.
		/// </summary>
		public static void RunPostWoohoo(Sim actor, Sim target, IGameObject obj)
		{
			EventTracker.SendEvent(new WooHooEvent(EventTypeId.kWooHooed, actor, target, obj));
			EventTracker.SendEvent(new WooHooEvent(EventTypeId.kWooHooed, target, actor, obj));
			RunPostWooHooInternal(actor, target);
		}

		/// <summary>
		/// Each sim's first-woohoo check runs separately. For example, if only the target is new, a
		/// single kHadFirstWoohoo event fires, with the target as subject and the actor as the
		/// other sim.
		/// </summary>
		private static void RunPostWooHooInternal(Sim actor, Sim target)
		{
			SimDescription actorSimDescription = actor.SimDescription;
			if (!actorSimDescription.HadFirstWooHoo)
			{
				actorSimDescription.SetFirstWooHoo();
				EventTracker.SendEvent(EventTypeId.kHadFirstWoohoo, actor, target);
			}
			SimDescription targetSimDescription = target.SimDescription;
			if (!targetSimDescription.HadFirstWooHoo)
			{
				targetSimDescription.SetFirstWooHoo();
				EventTracker.SendEvent(EventTypeId.kHadFirstWoohoo, target, actor);
			}
			// A null relationship skips only the bit updates; the first-woohoo handling above and
			// the human-only steps below still run.
			Relationship relationship = Relationship.Get(actor, target, true);
			if (relationship != null)
			{
				// Both Kissed and WooHoo bits are added, so a woohoo also counts as a kiss in the
				// long-term relationship.
				relationship.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.Kissed);
				relationship.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.WooHoo);
			}
			// Only the actor's species is checked. When the actor is not human, cheating events,
			// disgrace checks and all buffs below are skipped for both sims.
			if (actor.IsHuman)
			{
				SocialComponent.SendCheatingEvents(actor, target, true);
				CelebrityManager.WoohooDisgraceChecks(actor, target);
				// Stride of Pride goes to both sims only when they live in different households
				// and are neither engaged nor married. Two housemates never get it, and neither
				// does a married couple living apart.
				if (actor.Household != target.Household && !Relationship.AreFianceeOrSpouse(actor, target))
				{
					actor.BuffManager.AddElement(BuffNames.StrideOfPride, Origin.FromWooHooOffHome);
					target.BuffManager.AddElement(BuffNames.StrideOfPride, Origin.FromWooHooOffHome);
				}
				// Called in both directions so each sim can receive Incredible Time based on the
				// other sim's reputation.
				AddIncredibleTimeBuffIfNecessary(actor, target);
				AddIncredibleTimeBuffIfNecessary(target, actor);
			}
		}
		#endregion

		#region Conversation Callbacks
		/// <summary>
		/// All three radical-idea outcomes send kDescribeRadicalIdea for the actor. They differ
		/// only in the buff: friendly adds SharedGreatIdea, neutral adds nothing, and boring adds
		/// WastedGreatIdea.
		/// </summary>
		public static void OnRadicalIdeaFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.BuffManager.AddElement(BuffNames.SharedGreatIdea, Origin.None);
			EventTracker.SendEvent(EventTypeId.kDescribeRadicalIdea, actor);
		}
		public static void OnRadicalIdeaNeutral(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			EventTracker.SendEvent(EventTypeId.kDescribeRadicalIdea, actor);
		}
		public static void OnRadicalIdeaBoring(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.BuffManager.AddElement(BuffNames.WastedGreatIdea, Origin.None);
			EventTracker.SendEvent(EventTypeId.kDescribeRadicalIdea, actor);
		}
		#endregion
		#region Be Frisky
		/// <summary>
		/// Raises Fun by reading the current value and writing back that value plus
		/// kBeFriskyFunGain, for each sim, and then hands the same arguments to OnWooHoo.
		/// </summary>
		public static void OnBeFriskyAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.Motives.SetValue(CommodityKind.Fun, actor.Motives.GetValue(CommodityKind.Fun) + kBeFriskyFunGain);
			target.Motives.SetValue(CommodityKind.Fun, target.Motives.GetValue(CommodityKind.Fun) + kBeFriskyFunGain);
			OnWooHoo(actor, target, interaction, topic, i);
		}
		#endregion
		#region Various helper methods
		/// <summary>
		/// Gives the target IncredibleTime when the actor's reputation is Casanova or DonJuan,
		/// using the origin that names that reputation. Any other reputation leaves the origin at
		/// None, and nothing is added.
		/// </summary>
		private static void AddIncredibleTimeBuffIfNecessary(Sim actor, Sim target)
		{
			Origin origin = Origin.None;
			Reputation reputation = actor.SimDescription.Reputation;
			switch (reputation)
			{
			case Reputation.Casanova:
				origin = Origin.FromWooHooWithCasanovaReputatedSim;
				break;
			case Reputation.DonJuan:
				origin = Origin.FromWooHooWithDonJuanReputatedSim;
				break;
			}
			// Origin.None serves as the marker for a reputation that earns no buff.
			if (origin != Origin.None)
			{
				target.BuffManager.AddElement(BuffNames.IncredibleTime, origin);
			}
		}
		#endregion

		#region Spar
		public static void OnSparAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The spar is created with the target as its target and the actor running it.
			// Priority, autonomy and player cancellability are copied from the triggering
			// interaction. The spar is then pushed as a continuation on the actor's queue.
			InteractionInstance interactionInstance = Skills.MartialArts.Spar.Singleton.CreateInstance(target, actor, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
			if (interactionInstance != null)
			{
				actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
			}
		}
		public static void OnChallengeSparAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Same as a plain spar, but the instance must cast to Spar so its match type can be
			// set to Tournament. A failed cast pushes nothing.
			Skills.MartialArts.Spar spar = Skills.MartialArts.Spar.Singleton.CreateInstance(target, actor, i.GetPriority(), i.Autonomous, i.CancellableByPlayer) as Skills.MartialArts.Spar;
			if (spar != null)
			{
				spar.mSparMatchType = Skills.MartialArts.SparMatchType.Tournament;
				actor.InteractionQueue.PushAsContinuation(spar, true);
			}
		}
		#endregion

		#region Performance Careers
		/// <summary>
		/// Returns quietly when either sim or the actor's current lot is null.
		/// </summary>
		public static void OnPerformanceChallengeAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if(actor == null || target == null || actor.LotCurrent == null) {
				return;
			} 
			
			IShowController[] showControllers = actor.LotCurrent.GetObjects<IShowController>();
			// Only the first show controller found on the lot is used. Nothing happens unless that
			// controller's owner holds a Proprietor role. In that case the duel is registered and
			// both sims are pushed to watch the show.
			if(showControllers.Length > 0 && showControllers[0].OwnerProprietor != null)
			{
				Gameplay.Roles.Proprietor proprietor = showControllers[0].OwnerProprietor.SimDescription.AssignedRole as Gameplay.Roles.Proprietor;
				if (proprietor != null)
				{
					proprietor.AddPerformanceDuelToSimFest(actor, target);
					showControllers[0].PushWatchTheShowOntoSim(actor);
					showControllers[0].PushWatchTheShowOntoSim(target);
				}
			}
		}
		/// <summary>
		/// XP is granted only when the actor's occupation is a PerformanceArtistCareer. The
		/// accepted and rejected handlers differ only in the XP constant they pass.
		/// </summary>
		public static void OnHaveConversationWithSelfAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			PerformanceArtistCareer performanceArtistCareer = actor.Occupation as PerformanceArtistCareer;
			if (performanceArtistCareer != null)
			{
				performanceArtistCareer.UpdateXp(PerformanceCareer.PerformanceTrick.kXPforPerformingPerformanceArtistTricks);
			}
		}
		public static void OnHaveConversationWithSelfRejected(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			PerformanceArtistCareer performanceArtistCareer = actor.Occupation as PerformanceArtistCareer;
			if (performanceArtistCareer != null)
			{
				performanceArtistCareer.UpdateXp(PerformanceCareer.PerformanceTrick.kXPforFailingPerformanceArtistTricks);
			}
		}
		public static void OnTalkAboutVocalSkillAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The singer check is a cast, but XP is applied through the PerformanceCareer
			// reference, which is the same object.
			PerformanceCareer performanceCareer = actor.OccupationAsPerformanceCareer;
			SingerCareer singerCareer = performanceCareer as SingerCareer;
			if (singerCareer != null)
			{
				performanceCareer.UpdateXp(SingerCareer.kTalkAboutVocalSkillsXP);
			}
		}

		public static void OnTalkAboutVocalSkillRejected(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			PerformanceCareer performanceCareer = actor.OccupationAsPerformanceCareer;
			SingerCareer singerCareer = performanceCareer as SingerCareer;
			if (singerCareer != null)
			{
				performanceCareer.UpdateXp(SingerCareer.kTalkAboutVocalSkillsFailXP);
			}
		}
		#endregion

		#region Compliment
		/// <summary>
		/// Two independent checks that can both apply. A Snob target gains liking from any
		/// compliment. A Diva target gains liking only when the interaction name is exactly
		/// "Compliment Diva", and also gets WellDuh. Each branch records the matching trait in the
		/// relationship's information about the target.
		/// </summary>
		public static void OnComplimented(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			if (target.TraitManager.HasElement(TraitNames.Snob))
			{
				Relationship relationship = Relationship.Get(actor, target, true);
				if (relationship != null)
				{
					relationship.LTR.UpdateLiking(SocialComponent.kLikingIncreaseForSnobWhenComplimented);
					relationship.InformationAbout(target).LearnTrait(TraitNames.Snob, actor.SimDescription, target.SimDescription);
				}
			}
			if (target.TraitManager.HasElement(TraitNames.Diva) && interaction == "Compliment Diva")
			{
				Relationship relationship2 = Relationship.Get(actor, target, true);
				if (relationship2 != null)
				{
					relationship2.LTR.UpdateLiking(SocialComponent.kLikingIncreaseForDivaWhenComplimented);
					relationship2.InformationAbout(target).LearnTrait(TraitNames.Diva, actor.SimDescription, target.SimDescription);
					target.BuffManager.AddElement(BuffNames.WellDuh, Origin.FromSocialization);
				}
			}
		}
		#endregion

		#region Ghost Interactions
		/// <summary>
		/// Fades the target out, then reports EvictGhost task completion for the actor, with the
		/// target as the subject of the task.
		/// </summary>
		public static void OnConvincedToMoveOn(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			target.FadeOut(true, true);
			Occupation.SimCompletedTask(actor, TaskId.EvictGhost, target);
		}
		#endregion

		#region Try For Baby
		public static void OnTryForBaby(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Prefers the interaction's own try-for-baby handling when it implements
			// IWooHooSocialInteraction. Otherwise it falls back to the nearest bed for the pair,
			// and if no bed is found nothing happens.
			IWooHooSocialInteraction social = i as IWooHooSocialInteraction;
			if (social != null)
			{
				social.PushTryForBaby(actor, target);
				return;
			}
			IBed bed = FindNearestBed(actor, target);
			if (bed != null)
			{
				bed.MakeSimsTryForBabyOnMe(actor, target);
			}
		}
		#endregion

		#region Kiss
		public static void OnSparkKiss(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// HadFirstKiss is read for each sim before OnKiss runs, and OnKiss calls SetFirstKiss
			// on both descriptions. The buffs therefore reflect each sim's state before this kiss.
			if (!actor.SimDescription.HadFirstKiss)
			{
				actor.BuffManager.AddElement(BuffNames.FirstServoKiss, Origin.FromSocialization);
			}
			else
			{
				actor.BuffManager.AddElement(BuffNames.GreatServoKiss, Origin.FromSocialization);
			}
			if (!target.SimDescription.HadFirstKiss)
			{
				target.BuffManager.AddElement(BuffNames.FirstServoKiss, Origin.FromSocialization);
			}
			else
			{
				target.BuffManager.AddElement(BuffNames.GreatServoKiss, Origin.FromSocialization);
			}
			OnKiss(actor, target, interaction, topic, i);
		}
		public static void OnCinnamonKiss(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Only the target receives the cinnamon buff; the rest is ordinary kiss handling.
			target.BuffManager.AddElement(BuffNames.HerbCinnamon, Origin.FromSocialization);
			OnKiss(actor, target, interaction, topic, i);
		}
		public static void OnKiss(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The action key is taken from the definition when it is a
			// SocialInteractionA.Definition, and is otherwise the empty string. The key decides
			// the Dramatic reactions and is also carried in the kSimKissed event.
			SocialInteractionA.Definition definition = i.InteractionDefinition as SocialInteractionA.Definition;
			string text = string.Empty;
			if (definition != null)
			{
				text = definition.ActionKey;
			}
			// Only the "First Kiss" action makes Dramatic sims play JoyousCrying, each reacting
			// toward the other sim.
			if (text == "First Kiss")
			{
				if (actor.HasTrait(TraitNames.Dramatic))
				{
					actor.PlayReaction(ReactionTypes.JoyousCrying, new InteractionPriority(InteractionPriorityLevel.High), target, ReactionSpeed.NowOrLater);
				}
				if (target.HasTrait(TraitNames.Dramatic))
				{
					target.PlayReaction(ReactionTypes.JoyousCrying, new InteractionPriority(InteractionPriorityLevel.High), actor, ReactionSpeed.NowOrLater);
				}
			}
			// SetFirstKiss is called in both directions on every kiss, not just the first one.
			actor.SimDescription.SetFirstKiss(target.SimDescription);
			target.SimDescription.SetFirstKiss(actor.SimDescription);
			// If either sim has the GreatKisser trait, both sims get the GreatKisser buff.
			if (actor.TraitManager.HasElement(TraitNames.GreatKisser) || target.TraitManager.HasElement(TraitNames.GreatKisser))
			{
				actor.BuffManager.AddElement(BuffNames.GreatKisser, Origin.FromSocialization);
				target.BuffManager.AddElement(BuffNames.GreatKisser, Origin.FromSocialization);
			}
			// Requires both night time and a full moon. When both hold, it adds the buff and sends
			// kKissedUnderFullMoon for each sim.
			if (SimClock.IsNightTime() && SimClock.IsFullMoon())
			{
				actor.BuffManager.AddElement(BuffNames.KissedUnderFullMoon, Origin.None);
				target.BuffManager.AddElement(BuffNames.KissedUnderFullMoon, Origin.None);
				EventTracker.SendEvent(EventTypeId.kKissedUnderFullMoon, actor);
				EventTracker.SendEvent(EventTypeId.kKissedUnderFullMoon, target);
			}
			// Every kiss clears Downtrodden from both sims.
			actor.BuffManager.RemoveElement(BuffNames.Downtrodden);
			target.BuffManager.RemoveElement(BuffNames.Downtrodden);
			EventTracker.SendEvent(new SimTargetSocialEvent(EventTypeId.kSimKissed, actor, target, text));
		}
		public static void OnReboundKiss(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Runs the full kiss handling first, then forces the relationship into
			// RomanticInterest.
			OnKiss(actor, target, interaction, topic, i);
			Relationship relationship = Relationship.Get(actor, target, true);
			relationship.ForceChangeState(LongTermRelationshipTypes.RomanticInterest);
		}
		public static void OnKissMakeup(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Unlike the rebound kiss, this one forces the RomanticInterest state without any kiss
			// bookkeeping.
			Relationship relationship = Relationship.Get(actor, target, true);
			relationship.ForceChangeState(LongTermRelationshipTypes.RomanticInterest);
		}
		#endregion

		#region Kiss-The-Toad
		public static void OnKissTheToadSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The notification wording is chosen by the target's gender. After the kiss handling,
			// the ToadSim buff is removed from the target and a high-priority Friendly Hug is
			// forced between the target and the actor.
			actor.ShowTNSIfSelectable(LocalizeString(target.IsFemale, "KissTheToadSuccessTNS", new object[]{(target)}), StyledNotification.NotificationStyle.kGameMessagePositive);
			Audio.StartObjectSound(actor.ObjectId, "sting_ep7_toadified_suc", false);
			OnKiss(actor, target, interaction, topic, i);
			target.BuffManager.RemoveElement(BuffNames.ToadSim);
			Sim.ForceSocial(target, actor, "Friendly Hug", InteractionPriorityLevel.High, true);
		}
		public static void OnKissTheToadCriticalFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The failure plays its own sound and notification and does ordinary kiss handling,
			// but keeps the target's ToadSim buff.
			actor.ShowTNSIfSelectable(LocalizeString(target.IsFemale, "KissTheToadCriticalFailureTNS", new object[]{(actor), (target)}), StyledNotification.NotificationStyle.kGameMessagePositive);
			Audio.StartObjectSound(actor.ObjectId, "sting_ep7_toadified_fail", false);
			OnKiss(actor, target, interaction, topic, i);
		}

		#endregion

		#region  Massage
		public static void OnGotMassage(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The event names the target first, making the sim who received the massage its
			// subject.
			EventTracker.SendEvent(EventTypeId.kGotMassage, target, actor);
		}
		#endregion
		#region Bff
		public static void OnBFFAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Both sims are flagged as having a BFF. FindAndRemoveBFF then runs in each direction
			// with false.
			actor.SimDescription.HasBFF = true;
			target.SimDescription.HasBFF = true;
			LongTermRelationship.FindAndRemoveBFF(actor, target, false);
			LongTermRelationship.FindAndRemoveBFF(target, actor, false);
		}
		#endregion
		#region Insult
		public static void OnTeenInsulted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Scans every sim within kSnubbedDistance of the target. Each teen bystander other
			// than the pair who already has a relationship with the target loses liking, gets a
			// Friendly short-term update and laughs at the target.
			foreach (Sim current in Queries.GetObjects<Sim>(target.Position, SocialComponent.kSnubbedDistance))
			{
				if (current != actor && current != target && current.SimDescription.Teen)
				{
					Relationship relationship = Relationship.Get(current, target, false);
					// Bystanders with no relationship to the target are skipped entirely.
					if (relationship != null)
					{
						relationship.LTR.UpdateLiking(SocialComponent.kSnubbedLikingPenalty);
						relationship.STC.Update(target, current, CommodityTypes.Friendly, SocialComponent.kSnubbedInsultingSTCAmount);
						current.PlayReaction(ReactionTypes.EnemyLaugh, target, ReactionSpeed.AfterInteraction);
					}
				}
			}
			// Sent whether or not any bystander reacted.
			EventTracker.SendEvent(EventTypeId.kSnubbedSim, actor, target);
		}
		#endregion
		#region Occult
		/// <summary>
		/// Accepting produces no side effect here.
		/// </summary>
		public static void RenounceOccultAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
		}
		#endregion
		#region Break Up
		public static void BreakUpRequestSucceded(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// With a full partner description, the break-up uses the partner's relationships.
			// Otherwise it falls back to mini-sim descriptions.
			if (target.Partner != null)
			{
				// previousLTR stays Undefined when the partner has no relationship with the
				// target. In that case the Betrayed buff below is not added.
				Sims3.UI.Controller.LongTermRelationshipTypes previousLTR = LongTermRelationshipTypes.Undefined;
				SimDescription targetPartner = target.Partner;
				SimDescription targetSim = target.SimDescription;
				Relationship targetSocialRelationship = targetPartner.GetRelationship(targetSim, true);
				Relationship actorSocialRelationship = targetPartner.GetRelationship(actor.SimDescription, true);

				if (targetSocialRelationship != null)
				{
					// The state is captured before BreakUpDescriptions runs, so the Betrayed buff
					// reflects the relationship as it was before the break-up.
					previousLTR = targetSocialRelationship.CurrentLTR;
					targetSocialRelationship.SetInteractionBitsAfterBreakup();
					// Adjusts the partner's liking of the target by kBreakUpLTRFromBeingAsked.
					targetSocialRelationship.LTR.SetLiking(targetSocialRelationship.LTR.Liking + kBreakUpLTRFromBeingAsked);
				}

				// Do the actual BreakUp
				BreakUpDescriptions(targetSim, targetPartner, false);

				// After triggers such as buffs
				Sim partnerSim = targetPartner.CreatedSim;
				// The Betrayed buff needs the partner to be instantiated, because partnerSim is
				// null otherwise.
				if (partnerSim != null && previousLTR != LongTermRelationshipTypes.Undefined)
				{
					BuffBetrayed.AddBuff(partnerSim, targetSim, previousLTR, Origin.FromBreakingUp);
				}
				// The partner turns on the actor who asked for the break-up: the MakeEnemy bit is
				// set, liking drops to -100, and the betrayal is recorded.
				if (actorSocialRelationship != null)
				{
					actorSocialRelationship.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.MakeEnemy);
					actorSocialRelationship.LTR.SetLiking(-100);
					actorSocialRelationship.LTR.OnIHaveBeenBetrayed(targetPartner);
				}

				// The message names the partner, and its wording is chosen by the partner's
				// gender.
				actor.ShowTNSIfSelectable(LocalizeString(targetPartner.IsFemale, "AskBreakUpSuccess", new object[]{(targetPartner)}), StyledNotification.NotificationStyle.kSimTalking, target.ObjectId);
			}
			else
			{
				// Try finding the mini-sim
				MiniSimDescription targetMSD = Sims3.Gameplay.CAS.MiniSimDescription.Find(target.SimDescription.SimDescriptionId);
				// Mini-sim path: the target's and partner's mini descriptions must both be found,
				// and the actor's must also exist. Otherwise the method returns without changing
				// anything.
				if (targetMSD != null)
				{
					MiniSimDescription partnerMSD = MiniSimDescription.Find(targetMSD.PartnerId);
					if (partnerMSD != null)
					{
						MiniSimDescription actorMSD = MiniSimDescription.Find(actor.SimDescription.SimDescriptionId);
						if (actorMSD == null) return;
						// These are four directed mini relationships. Any of them may be null, and
						// both helpers skip a null relationship.
						MiniRelationship targetPartnerRelationship = partnerMSD.GetMiniRelationship(targetMSD) as Sims3.Gameplay.CAS.MiniRelationship;
						MiniRelationship partnerRelationship = targetMSD.GetMiniRelationship(partnerMSD) as Sims3.Gameplay.CAS.MiniRelationship;
						MiniRelationship actorRelationship = partnerMSD.GetMiniRelationship(actorMSD) as Sims3.Gameplay.CAS.MiniRelationship;
						MiniRelationship partnerToActorRelationship = actorMSD.GetMiniRelationship(partnerMSD) as Sims3.Gameplay.CAS.MiniRelationship;

						// Update the partner's perspective on mini
						BreakUpUpdateTargetPartner(targetPartnerRelationship, partnerMSD);

						// Update the mini's perspective on the partner
						BreakUpUpdateTargetPartner(partnerRelationship, targetMSD);

						// Break things up
						partnerMSD.PartnerSimDescriptionId = 0;
						// Partner ids are cleared on both sides after the commitment bits are
						// rewritten and before the actor-side enmity is applied.
						targetMSD.PartnerSimDescriptionId = 0;

						// Update the partners relationship with the actor
						BreakUpUpdateActorPartner(actorRelationship, partnerMSD);

						// Update the actors relationship with the partner
						BreakUpUpdateActorPartner(partnerToActorRelationship, actorMSD);

						// Refreshes the actor's socializing UI so the changed relationships show
						// up.
						actor.SocialComponent.UpdateSocializingUI();

						actor.ShowTNSIfSelectable(LocalizeString(partnerMSD.IsFemale, "AskBreakUpSuccess", new object[]{partnerMSD}), StyledNotification.NotificationStyle.kSimTalking, target.ObjectId);
					}
				}
			}
		}

		/// <summary>
		/// Strips commitment bits, then records the end of the relationship. Marry becomes Divorce;
		/// otherwise Propose or MakeCommitment becomes BreakUp; with none of these, no end bit is
		/// added. For example, a relationship with only Propose set ends with BreakUp. The value is
		/// then shifted by kBreakUpLTRFromBeingAsked and the LTR is recomputed for the owner.
		/// </summary>
		public static void BreakUpUpdateTargetPartner(MiniRelationship r, MiniSimDescription ownerMSD)
		{
			if (r != null)
			{
				// Both flags are read before the bits are removed, because the removals would
				// otherwise erase them.
				bool isMarriedOrEngaged = r.HasInteractionBitSet(LongTermRelationship.InteractionBits.Marry);
				bool hasMadeCommitment = r.HasInteractionBitSet(LongTermRelationship.InteractionBits.Propose) || r.HasInteractionBitSet(LongTermRelationship.InteractionBits.MakeCommitment);
				r.RemoveInteractionBit(LongTermRelationship.InteractionBits.Propose);
				r.RemoveInteractionBit(LongTermRelationship.InteractionBits.MakeCommitment);
				r.RemoveInteractionBit(LongTermRelationship.InteractionBits.Marry);
				r.RemoveInteractionBit(LongTermRelationship.InteractionBits.HaveParentsBlessed);
				if (isMarriedOrEngaged)
				{
					r.AddInteractionBit(LongTermRelationship.InteractionBits.Divorce);
				}
				else if (hasMadeCommitment)
				{
					r.AddInteractionBit(LongTermRelationship.InteractionBits.BreakUp);
				}
				r.Value += SocialCallback.kBreakUpLTRFromBeingAsked;
				r.UpdateLTR(ownerMSD);
			}
		}

		/// <summary>
		/// Makes the relationship hostile: the MakeEnemy bit is set, the value is set to -100, and
		/// the LTR is recomputed for the owner.
		/// </summary>
		private static void BreakUpUpdateActorPartner(MiniRelationship r, MiniSimDescription ownerMSD)
		{
			if (r != null)
			{
				r.AddInteractionBit(LongTermRelationship.InteractionBits.MakeEnemy);
				r.Value = -100;
				r.UpdateLTR(ownerMSD);
			}
		}

		public static void BreakUpRequestFailed(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The wording is chosen by the target's gender, while the message names the target's
			// partner.
			actor.ShowTNSIfSelectable(LocalizeString(target.IsFemale, "AskBreakUpFail", new object[]{(target.Partner)}), StyledNotification.NotificationStyle.kSimTalking, target.ObjectId);
		}		
		#endregion
		#region Trait Incompatibility Callback
		public static void OnTraitIncompatibility(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Relationship relationship = Relationship.Get(actor, target, false);
			// Only a positive short-term commodity is touched; it is replaced with Romantic at 1.
			if (relationship != null && relationship.STC.IsPositive)
			{
				relationship.STC.Set(actor, target, CommodityTypes.Romantic, 1f);
			}
		}
		#endregion
		#region Invite Over Callback
		public static void OnInvitedOver(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Builds a GoHome to the actor's home lot with the target as the only follower, at the
			// triggering interaction's priority.
			GoHome home = GoHome.Singleton.CreateInstance(actor.LotHome, actor, i.GetPriority(), false, true) as GoHome;
			home.SimFollowers = new List<Sim>();
			home.SimFollowers.Add(target);
			// The target is greeted on the home lot before the push. kInvitedSimOver is sent only
			// when the continuation push succeeds.
			target.GreetSimOnLot(actor.LotHome);
			if (actor.InteractionQueue.PushAsContinuation(home, true))
			{
				EventTracker.SendEvent(EventTypeId.kInvitedSimOver, actor, target);
			}
		}
		#endregion

	}
}
