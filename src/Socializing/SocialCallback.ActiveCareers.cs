/*
 * Reaction callbacks for social interactions tied to active careers, the stylist, portfolio and
 * performance careers, celebrities and fairies. Every handler shares one signature (actor, target,
 * interaction name, topic, instance). Each one responds to a social that started, finished, was
 * accepted or was rejected, by showing notifications, queuing follow-up interactions, adding buffs
 * or skill points, sending EventTracker events or updating career state. The two string-returning
 * helpers supply menu text from the actor's active career. Celebrity impress handlers come in
 * Success/Failure pairs that share a Common helper. Failure first checks for an auto-reject trait
 * and ends by offering a thought-balloon hint.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Skills;
using Tutorial = Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;

using Audio = Sims3.SimIFace.Audio;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialCallback
	{
		/// <summary>
		/// The notification text is the "InviteOverNeutralReject" string, filled with the actor's
		/// description and localized by the actor's gender. It is attached to the target's object
		/// id and uses the positive game-message style.
		/// </summary>
		public static void OnInvitedOverNeutral(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			string titleText = LocalizeString(actor.IsFemale, "InviteOverNeutralReject", new object[] { actor.SimDescription });
			StyledNotification.Format format = new StyledNotification.Format(titleText, target.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
			StyledNotification.Show(format);
		}
		public static void OnAskToPoseAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The Pose interaction goes on the target's queue and is built around the actor. It
			// copies the social's priority, autonomy and player-cancel flag.
			target.InteractionQueue.Add(new Skills.Photography.Pose.Definition(actor).CreateInstance(actor, target, i.GetPriority(), i.Autonomous, i.CancellableByPlayer));
		}
		public static void BuyFromRegister(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The rewards shop opens only for a player-directed social, when no modal dialog would
			// clash, and when the target's assigned role is a SpecialMerchant; otherwise the call
			// does nothing. HasActiveRole is tested before AssignedRole is read.
			if ((!i.Autonomous) && target.SimDescription.HasActiveRole && UIUtils.IsOkayToStartModalDialog() && target.SimDescription.AssignedRole.Type == Role.RoleType.SpecialMerchant)
			{
				AdventureRewardsShopDialog.Show();
			}
		}
		public static void OnFinishTalkingAboutTour(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			string titleText = LocalizeString(actor.IsFemale, "FinishTalkAboutTour", new object[] { actor.SimDescription });
			StyledNotification.Format format = new StyledNotification.Format(titleText, target.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
			StyledNotification.Show(format);
		}
		public static void OnFinishTeachingSong(Sim actor, Sim target, string interaction, ActiveTopic topci, InteractionInstance i)
		{
			// A song is learned only when the instance really is a TeachSongInteraction and was
			// not cancelled. Any other instance, or a cancelled one, leaves the target's
			// compositions unchanged.
			ActorSystems.SingingInfo.TeachSongInteraction teachSongInteraction = i as ActorSystems.SingingInfo.TeachSongInteraction;
			if (teachSongInteraction != null && !teachSongInteraction.Cancelled)
			{
				target.SimDescription.Singing.CompositionLearned(teachSongInteraction.PickedSong);
			}
		}
		/// <summary>
		/// The key, target and parameter are ignored; the label is whatever text the actor's
		/// current active career supplies for assessing needs.
		/// </summary>
		public static string AssessNeedsLocalizedName(string key, Sim actor, Sim target, Sims3.Gameplay.CAS.SimDescription parameter)
		{
			ActiveCareer.ActiveCareer career = actor.CareerManager.OccupationAsActiveCareer;
			return career.SocializationTextAssessNeeds;
		}
		/// <summary>
		/// Accepting passes true to AssessSim and rejecting passes false. Only acceptance sends
		/// kActiveCareerDescribeServices.
		/// </summary>
		public static void OnAssessNeedsAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			ActiveCareer.ActiveCareer career = actor.CareerManager.OccupationAsActiveCareer;
			career.AssessSim(target, true);
			actor.ShowTNSIfSelectable(TNSNames.AssessNeedsAccepted, actor, target, new object[] { target, actor });
			EventTracker.SendEvent(EventTypeId.kActiveCareerDescribeServices, actor);
		}
		public static void OnAssessNeedsRejected(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.ShowTNSIfSelectable(TNSNames.AssessNeedsRejected, actor, target, new object[] { target, actor });

			ActiveCareer.ActiveCareer career = actor.CareerManager.OccupationAsActiveCareer;
			career.AssessSim(target, false);
		}
		/// <summary>
		/// As with the assess-needs label, only the actor's active career decides the text; the
		/// other arguments are unused.
		/// </summary>
		public static string SolicitJobLocalizedName(string key, Sim actor, Sim target, Sims3.Gameplay.CAS.SimDescription parameter)
		{
			ActiveCareer.ActiveCareer career = actor.CareerManager.OccupationAsActiveCareer;
			return career.SocializationTextSolicitJob;
		}
		/// <summary>
		/// Also reached from OnPortfolioSolicitJobAccepted, so its lot checks and job creation
		/// apply there too.
		/// </summary>
		public static void SolicitJobAssignJob(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// No job is offered when both sims share a home lot (including both having none), when
			// the target has no home, or when that home is not residential.
			if (actor.LotHome == target.LotHome || target.LotHome == null || !target.LotHome.IsResidentialLot)
			{
				return;
			}
			ActiveCareer.ActiveCareer career = actor.CareerManager.OccupationAsActiveCareer;
			// The sting, the kActiveCareerFindCustomer event and the AssessSim call all depend on
			// CreateRandomJobForCustomer returning true. A failed job creation leaves no trace.
			if (career != null && career.CreateRandomJobForCustomer(target))
			{
				if (actor.IsSelectable)
				{
					Audio.StartSound("sting_on_the_spot_job_get");
				}
				EventTracker.SendEvent(EventTypeId.kActiveCareerFindCustomer, actor);
				career.AssessSim(target, false);
			}
		}
		public static void OnStartMakeoverFreestyle(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Styling.PreMakeover(target, actor);
		}
		/// <summary>
		/// Passed to PostMakeover as its completion callback. It lets Styling compute the
		/// relationship change and the incomplete-job notice. It then grants the freestyle styling
		/// points only if CAS reported that some property changed.
		/// </summary>
		private static void OnMakeoverFreestyleCompleted(Sim stylee, Sim styler, SkillLevel styleeReactionType, Sims3.Gameplay.Skills.Styling.MakeoverOutcome makeoverOutcome, out float relationshipChange, out bool showedJobIncompleteTns)
		{
			Styling.OnMakeoverCompletedByUserDirectedStyler(stylee, styler, styleeReactionType, makeoverOutcome, out relationshipChange, out showedJobIncompleteTns);
			if (CASChangeReporter.Instance.GetPropertyChanged(CASChangeReporter.ChangeFlags.Any))
			{
				Skill stylingSkill = styler.SkillManager.AddElement(SkillNames.Styling);
				stylingSkill.AddPoints(Stylist.StylingSkillPointsPerMakeoverFreestyle);
			}
		}
		/// <summary>
		/// The outcome is computed once and reused for the epic-failure outfit, the reaction choice
		/// and PostMakeover.
		/// </summary>
		public static void OnFinishMakeoverFreestyle(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			bool playerIsInfinityStylee = false;
			Sims3.Gameplay.Skills.Styling.MakeoverOutcome makeoverOutcome = Styling.GetMakeoverOutcome(target, actor, true);
			bool playerStyleeEpicFail = makeoverOutcome == Sims3.Gameplay.Skills.Styling.MakeoverOutcome.EpicFailure;
			bool outfitChanged;
			try
			{
				if (playerStyleeEpicFail)
				{
					// On an epic failure the failure outfit is loaded before CAS opens, so CAS
					// starts from it.
					Styling.LoadMakeoverEpicFailureOutfitForCasOverride(target);
				}
				// DisplayCAS may set playerIsInfinityStylee through the ref argument. The finally
				// block then releases the interaction-state semaphore, even if CAS throws.
				outfitChanged = Styling.DisplayCAS(target, actor, ref playerIsInfinityStylee, playerStyleeEpicFail);
			}
			finally
			{
				if (playerIsInfinityStylee)
				{
					GameStates.ReleaseInteractionStateChangeSemaphore();
				}
			}
			// If the player changed nothing in CAS, the reactions, the animation and PostMakeover
			// are all skipped, and no skill points are given.
			if (!CASChangeReporter.Instance.GetPropertyChanged(CASChangeReporter.ChangeFlags.Any))
			{
				return;
			}
			// The stylist's reaction level is derived from the customer's, so both animations stay
			// consistent.
			SkillLevel styleeReactionType = Styling.GetCustomerReactionType(target, actor, makeoverOutcome, false);
			SkillLevel stylerReactionType = Styling.GetStylerReactionType(styleeReactionType);

			// In the StylistActiveCareer state machine, "x" is the customer (target) and "y" is
			// the stylist (actor).
			StateMachineClient stylistStateMachine = StateMachineClient.Acquire(actor, "StylistActiveCareer");
			stylistStateMachine.SetActor("x", target);
			stylistStateMachine.SetActor("y", actor);

			// The clothes-spin animation plays only when DisplayCAS reported that the outfit did
			// not change.
			stylistStateMachine.SetParameter("doClothesSpin", !outfitChanged);
			stylistStateMachine.SetParameter("customerReactionType", styleeReactionType);
			stylistStateMachine.SetParameter("stylistReactionType", stylerReactionType);

			stylistStateMachine.EnterState("x", "Enter");
			stylistStateMachine.EnterState("y", "Enter");

			actor.LoopIdle();

			// The customer reaction is requested before PostMakeover runs, and the exits and the
			// stylist reaction are requested after it.
			stylistStateMachine.RequestState("x", "Customer Reaction");

			Styling.PostMakeover(target, actor, makeoverOutcome, false, styleeReactionType, true, true, OnMakeoverFreestyleCompleted);
			stylistStateMachine.RequestState(false, "x", "Exit");
			stylistStateMachine.RequestState("y", "Stylist Reaction");
			stylistStateMachine.RequestState("y", "Exit");
		}
		public static void OnFinishDiscussFashion(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			EventTracker.SendEvent(EventTypeId.kDiscussedFashion, actor, target);
		}
		/// <summary>
		/// The actor idles, then each sim gets a continuation. The giving half goes on the actor's
		/// queue, and the receiving half, created with the sims swapped, goes on the target's
		/// queue. Both reuse the original social's priority and flags.
		/// </summary>
		public static void OnFinishGiveFashionAdvice(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.LoopIdle();
			InteractionInstance finishAdvice = Stylist.FinishGiveFashionAdvice.Singleton.CreateInstance(target, actor, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
			InteractionInstance receives = Stylist.FinishReceiveFashionAdvice.Singleton.CreateInstance(actor, target, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
			actor.InteractionQueue.PushAsContinuation(finishAdvice, true);
			target.InteractionQueue.PushAsContinuation(receives, true);
		}
		/// <summary>
		/// Same pairing as fashion advice, but with the bad-makeover finish interactions.
		/// </summary>
		public static void OnFinishGiveBadMakeover(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.LoopIdle();
			InteractionInstance finishAdvice = Stylist.FinishGiveBadMakeover.Singleton.CreateInstance(target, actor, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
			InteractionInstance receives = Stylist.FinishReceiveBadMakeover.Singleton.CreateInstance(actor, target, i.GetPriority(), i.Autonomous, i.CancellableByPlayer);
			actor.InteractionQueue.PushAsContinuation(finishAdvice, true);
			target.InteractionQueue.PushAsContinuation(receives, true);
		}
		public static void OnFinishRejectUglyClient(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The three trait checks are independent. A sim that is evil, mean-spirited and a snob
			// gets all three buffs.
			if (actor.TraitManager.HasElement(TraitNames.Evil))
			{
				actor.BuffManager.AddElement(BuffNames.FiendishlyDelighted, ActorSystems.Origin.FromRejectingClient);
			}
			if (actor.TraitManager.HasElement(TraitNames.MeanSpirited))
			{
				actor.BuffManager.AddElement(BuffNames.SmuglySatisfied, ActorSystems.Origin.FromRejectingClient);
			}
			if (actor.TraitManager.HasElement(TraitNames.Snob))
			{
				actor.BuffManager.AddElement(BuffNames.IAmBetterLooking, ActorSystems.Origin.FromRejectingClient);
			}
			// The target always gets exactly one buff: Flattered if Insane, otherwise Appalled.
			if (target.TraitManager.HasElement(TraitNames.Insane))
			{
				target.BuffManager.AddElement(BuffNames.Flattered, ActorSystems.Origin.FromBeingRejectedAsClient);
			}
			else
			{
				target.BuffManager.AddElement(BuffNames.Appalled, ActorSystems.Origin.FromBeingRejectedAsClient);
			}
			Stylist.Makeover makeover;
			// If the rejected sim is the target of the stylist's current makeover job, that job
			// ends with the kQuit reason.
			if (Stylist.IsStyleeJobTarget(target, actor, out makeover))
			{
				makeover.LeaveJob(Career.LeaveJobReason.kQuit);
			}
		}
		public static void OnFinishJoinStylistActiveCareer(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			ActiveCareer.ActiveCareer.OfferActiveCareer(actor, OccupationNames.Stylist);
		}

		// Portfolio
		public static void OnPortfolioSolicitJobAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Does nothing unless the actor's occupation is a PortfolioActiveCareer. On acceptance
			// the career is told and the target is assessed, then SolicitJobAssignJob may also
			// create a job.
			PortfolioActiveCareer career = actor.Occupation as PortfolioActiveCareer;
			if (career == null)
			{
				return;
			}
			career.OnSolicitJobAccepted(target);
			career.AssessSim(target, false);
			SolicitJobAssignJob(actor, target, interaction, topic, i);
		}
		public static void OnPortfolioSolicitJobRejected(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Rejection plays the lose sting only for a selectable actor. The career is then told
			// and the target assessed, with no job attempt.
			PortfolioActiveCareer career = actor.Occupation as PortfolioActiveCareer;
			if (career == null)
			{
				return;
			}
			if (actor.IsSelectable)
			{
				Sims3.SimIFace.Audio.StartSound("sting_on_the_spot_job_lose");
			}
			career.OnSolicitJobRejected(target);
			career.AssessSim(target, false);
		}

		/// <summary>
		/// Performance-career variant: it only forwards the accept or reject to the career, with no
		/// assessment and no job creation.
		/// </summary>
		public static void OnSolicitJobAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			PerformanceCareer career = actor.OccupationAsPerformanceCareer;
			if (career == null)
			{
				return;
			}
			career.OnSolicitJobAccepted(target);
		}
		public static void OnSolicitJobRejected(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			PerformanceCareer career = actor.OccupationAsPerformanceCareer;
			if (career == null)
			{
				return;
			}
			if (actor.IsSelectable)
			{
				Sims3.SimIFace.Audio.StartSound("sting_on_the_spot_job_lose");
			}
			career.OnSolicitJobRejected(target);
		}

		// Celebrities
		public static void OnGreetCelebrityAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// When a relationship exists, the actor gets kAbsoluteCelebrityImpressThreshold
			// impress points with the celebrity. With no relationship only the notification is
			// shown.
			Relationship relation = Relationship.Get(actor, target, false);
			if (relation != null)
			{
				relation.AddImpressCelebrityPoints(CelebrityManager.kAbsoluteCelebrityImpressThreshold, actor);
			}
			actor.ShowTNSIfSelectable(TNSNames.CelebrityGreetAccepted, null, target, new object[] { actor, target });
		}
		public static void OnGreetCelebrityRejectNice(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Both rejection variants differ only in the notification. Each triggers the
			// impress-a-celebrity tutorial lesson for the actor.
			actor.ShowTNSIfSelectable(TNSNames.CelebrityGreetRejectNice, target, actor, new object[] { actor, target });
			Tutorial.Tutorialette.TriggerLesson(Tutorial.Lessons.CelebritySystemImpressACelebrity, actor);
		}
		public static void OnGreetCelebrityRejectMean(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.ShowTNSIfSelectable(TNSNames.CelebrityGreetRejectMean, target, actor, new object[] { actor, target });
			Tutorial.Tutorialette.TriggerLesson(Tutorial.Lessons.CelebritySystemImpressACelebrity, actor);
		}
		/// <summary>
		/// Runs before the animation so the target's socializing posture has an impress progress
		/// meter for the actor.
		/// </summary>
		public static void ImpressCelebrityCallbackBeforeAnimation(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Sim.SocializingPosture posture = target.Posture as Sim.SocializingPosture;
			posture.EnsureCelebrityImpressProgressMeter(actor);
		}
		public static void OnGiveGiftAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Accept and reject share DoAcceptReject, which receives the same GiveGift instance
			// either way.
			Sim.GiveGift ggi = i as Sim.GiveGift;
			InteractionDefinition gift = ggi.Gift;
			Sim.GiveGift.DoAcceptReject(actor, target, ggi);
		}
		public static void OnGiveGiftReject(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Sim.GiveGift ggi = i as Sim.GiveGift;
			Sim.GiveGift.DoAcceptReject(actor, target, ggi);
		}
		// Talk About Skill
		public static void OnImpressCelebrityTalkAboutSkillSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			OnImpressCelebrityTalkAboutSkillCommon(actor, target, interaction, topic, i);
		}
		public static void OnImpressCelebrityTalkAboutSkillFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// AutoRejectSkill returns a trait when the celebrity dismisses the topic outright.
			// That trait is shown before the points are applied.
			Trait trait = CelebrityManager.AutoRejectSkill(actor, target);
			if (trait != null)
			{
				ShowRejectedTrait(actor, target, trait);
			}
			OnImpressCelebrityTalkAboutSkillCommon(actor, target, interaction, topic, i);
			target.CelebrityManager.ConsiderThoughtBalloonImpressHint(actor);
		}
		private static void OnImpressCelebrityTalkAboutSkillCommon(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The skill comes from the actor's current interaction definition, not from the
			// instance argument. The skill id, cast to ulong, keys the impress record.
			TalkAboutSkill.Definition definition = actor.CurrentInteraction.InteractionDefinition as TalkAboutSkill.Definition;
			float meterIncrease = CelebrityManager.GetCelebrityImpressPointsForTalkAboutSkill(actor, target, definition.Skill, true);
			UpdateCelebrityImpressProgress(actor, target, meterIncrease, CelebrityManager.CelebrityImpressType.Skill, (ulong)definition.Skill);
		}
		// Talk About Occupation
		public static void OnImpressCelebrityTalkAboutOccupationSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			OnImpressCelebrityTalkAboutOccupationCommon(actor, target, interaction, topic, i);
		}
		public static void OnImpressCelebrityTalkAboutOccupationFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Trait trait = CelebrityManager.AutoRejectOccupation(actor, target);
			if (trait != null)
			{
				ShowRejectedTrait(actor, target, trait);
			}
			OnImpressCelebrityTalkAboutOccupationCommon(actor, target, interaction, topic, i);
			target.CelebrityManager.ConsiderThoughtBalloonImpressHint(actor);
		}
		private static void OnImpressCelebrityTalkAboutOccupationCommon(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Unemployment talk is scored separately and recorded with key 0. A real occupation
			// uses its occupation id as the key.
			TalkAboutOccupation.Definition definition = actor.CurrentInteraction.InteractionDefinition as TalkAboutOccupation.Definition;
			float meterIncrease = 0f;
			if (definition.Unemployment)
			{
				meterIncrease = CelebrityManager.GetCelebrityImpressPointsForTalkAboutUnemployment(actor, target, true);
				UpdateCelebrityImpressProgress(actor, target, meterIncrease, CelebrityManager.CelebrityImpressType.Unemployment, 0);
			}
			else
			{
				meterIncrease = CelebrityManager.GetCelebrityImpressPointsForTalkAboutOccupation(actor, target, definition.Occupation, true);
				UpdateCelebrityImpressProgress(actor, target, meterIncrease, CelebrityManager.CelebrityImpressType.Occupation, (ulong)definition.Occupation);
			}
		}
		// Talk About Wealth
		public static void OnImpressCelebrityTalkAboutWealthSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			OnImpressCelebrityTalkAboutWealthCommon(actor, target, interaction, topic, i);
		}
		public static void OnImpressCelebrityTalkAboutWealthFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			Trait trait = CelebrityManager.AutoRejectWealth(actor, target);
			if (trait != null)
			{
				ShowRejectedTrait(actor, target, trait);
			}
			OnImpressCelebrityTalkAboutWealthCommon(actor, target, interaction, topic, i);
			target.CelebrityManager.ConsiderThoughtBalloonImpressHint(actor);
		}
		/// <summary>
		/// Wealth has no sub-topic, so it always records key 0.
		/// </summary>
		private static void OnImpressCelebrityTalkAboutWealthCommon(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			float meterIncrease = CelebrityManager.GetCelebrityImpressPointsForTalkAboutWealth(actor, target, true);
			UpdateCelebrityImpressProgress(actor, target, meterIncrease, CelebrityManager.CelebrityImpressType.Wealth, 0);
		}
		// Name Drop
		public static void OnImpressCelebrityNameDropSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			OnImpressCelebrityNameDropCommon(actor, target, interaction, topic, i);
		}
		public static void OnImpressCelebrityNameDropFailure(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Name dropping never auto rejects traits.
			OnImpressCelebrityNameDropCommon(actor, target, interaction, topic, i);
			target.CelebrityManager.ConsiderThoughtBalloonImpressHint(actor);
		}
		private static void OnImpressCelebrityNameDropCommon(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The name-dropped sim is the interaction's selected object. If that is not a
			// SimDescription, no impress progress is made.
			SimDescription sim = actor.CurrentInteraction.GetSelectedObject() as SimDescription;
			if (sim != null)
			{
				float meterIncrease = CelebrityManager.GetCelebrityImpressPointsForNameDrop(actor, target, sim, true);
				UpdateCelebrityImpressProgress(actor, target, meterIncrease, CelebrityManager.CelebrityImpressType.NameDrop, 0);
			}
		}

		public static void OnAskForFairyDustSuccess(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The jar count is rolled from 1 up to kNumberOfFairyDustJarsGranted. For example, a
			// roll of 2 runs the loop twice and tries to add two jars of the EP8 fairy-dust
			// object.
			int numberToAddToActorInventory = RandomUtil.GetInt(1, kNumberOfFairyDustJarsGranted);
			for (int i2 = 0; i2 < numberToAddToActorInventory; i2++)
			{
				actor.TryAddObjectToInventory("accessoryJarFairyDust", ProductVersion.EP8);
			}
		}

		public static void OnAskForToadKiss(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The target, not the actor, is forced into the "Kiss the Toad" social with the actor,
			// at High priority.
			Sim.ForceSocial(target, actor, "Kiss the Toad", InteractionPriorityLevel.High, true);
		}

		public static void OnAskPlayFairTagAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The play-tag continuation goes on the actor's queue at user-directed priority. It is
			// created as not autonomous and not player-cancellable.
			InteractionInstance continuation = Sim.FairyWerewolfPlayTag.Singleton.CreateInstance(target, actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, false);
			actor.InteractionQueue.PushAsContinuation(continuation, true);
		}

		public static void OnBestowFlightOfFelictyAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Only a fairy actor grants the gift. The target gets FlightOfFelicity, and both the
			// prank event and the fairy-gift event are sent.
			if (actor.SimDescription.IsFairy)
			{
				target.BuffManager.AddElement(BuffNames.FlightOfFelicity, ActorSystems.Origin.FromFairy);
				EventTracker.SendEvent(EventTypeId.kPrankedASim, actor, target);
				EventTracker.SendEvent(EventTypeId.kGotAFairyGift, target);
			}
		}
	}
}
