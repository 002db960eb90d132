/*
 * Abstract base for active careers in which the Sim carries a digital portfolio object. When a job
 * is assigned, the career creates a portfolio out of the world, links it back to itself and places
 * it in the owner's inventory; disposal breaks that link. After a job is completed,
 * TryPushTakePhoto asks the subclass whether to take a photo and then queues a take-photo
 * interaction that saves into the portfolio and reports back through a notification. The nested
 * social interaction lends the portfolio to the animation state machine and returns it to
 * inventory afterwards, while DoesClientLikePortfolio rolls a tuned percentage chance for a
 * client's reaction.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.Gameplay.UI;
using Sims3.UI;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	public abstract class PortfolioActiveCareer : ActiveCareer
	{
		/// <summary>
		/// Persistable bundle that ties a completed job to its career and the callback to run once
		/// the photo for that job has been taken.
		/// </summary>
		[Persistable]
		public class PortfolioPhotoData
		{
			public PortfolioActiveCareer PortfolioActiveCareer;

			public JobId CompletedJobId;

			public TakePhotoDelegate OnPhotoTakenCallback;

			public PortfolioPhotoData()
			{
			}

			public PortfolioPhotoData(PortfolioActiveCareer portfolioActiveCareer, JobId completedJobId, TakePhotoDelegate onPhotoTakenCallback)
			{
				PortfolioActiveCareer = portfolioActiveCareer;
				CompletedJobId = completedJobId;
				OnPhotoTakenCallback = onPhotoTakenCallback;
			}
		}

		/// <summary>
		/// Social interaction in which the Sim shows the portfolio to another Sim; the portfolio
		/// leaves inventory for the animation and goes back in Cleanup.
		/// </summary>
		public sealed class SolicitJobWithPortfolio : SocialInteractionA
		{
			[DoesntRequireTuning]
			public sealed class Definition : SocialInteractionA.Definition
			{
				public Definition()
				{
				}

				public Definition(string text)
					 : base(text, new string[0], null, false)
				{
				}

				/// <summary>
				/// Builds the interaction through SocialInteractionA.Init so the social setup
				/// (actor, target, parameters) is applied before it runs.
				/// </summary>
				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					SocialInteractionA socialInteractionA = new SolicitJobWithPortfolio();
					socialInteractionA.Init(ref parameters);
					return socialInteractionA;
				}

				/// <summary>
				/// No test is applied here, so the interaction is never greyed out; callers decide
				/// when it is offered.
				/// </summary>
				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			/// <summary>
			/// Script event ids raised by the animation state machine; StateMachineSetup maps 100,
			/// 101 and 102 to the portfolio's NextPhoto, TurnOn and TurnOff.
			/// </summary>
			private const uint kNextPhotoEventId = 100u;

			private const uint kTurnOnEventId = 101u;

			private const uint kTurnOffEventId = 102u;

			/// <summary>
			/// True only when StateMachineSetup took the portfolio out of inventory, so Cleanup
			/// re-adds only what this interaction removed.
			/// </summary>
			private bool mRemovedPortfolio;

			public override void ConfigureInteraction()
			{
				base.ConfigureInteraction();
				// The setup must run after the state machine exists, because it sets the
				// "portfolio" actor and registers event handlers on it.
				PostGetStateMachineCallback = StateMachineSetup;
			}

			/// <summary>
			/// Returns without wiring anything if the actor's occupation is not a portfolio career
			/// or has no portfolio; the animation then runs without the prop.
			/// </summary>
			private void StateMachineSetup(SocialInteractionA ii)
			{
				PortfolioActiveCareer portfolioActiveCareer = Actor.Occupation as PortfolioActiveCareer;
				if (portfolioActiveCareer == null)
				{
					return;
				}
				IPortfolioDigital portfolio = portfolioActiveCareer.Portfolio;
				if (portfolio == null)
				{
					return;
				}
				if (Actor.Inventory.TryToRemove(portfolio))
				{
					mRemovedPortfolio = true;
				}
				// The portfolio is bound as the state machine actor even if TryToRemove failed,
				// for example when it was not in inventory.
				ii.mCurrentStateMachine.SetActor("portfolio", portfolio);
				ii.AddPersistentScriptEventHandler(kTurnOnEventId, portfolio.TurnOn);
				ii.AddPersistentScriptEventHandler(kTurnOffEventId, portfolio.TurnOff);
				ii.AddPersistentScriptEventHandler(kNextPhotoEventId, portfolio.NextPhoto);
			}

			public override void Cleanup()
			{
				if (mRemovedPortfolio)
				{
					PortfolioActiveCareer portfolioActiveCareer = Actor.Occupation as PortfolioActiveCareer;
					if (portfolioActiveCareer != null)
					{
						IPortfolioDigital portfolio = portfolioActiveCareer.Portfolio;
						// The Contains check stops the portfolio from being added twice if
						// something else already put it back.
						if (portfolio != null && !Actor.Inventory.Contains(portfolio))
						{
							Actor.TryAddObjectToInventory(portfolio);
						}
					}
					mRemovedPortfolio = false;
				}
				base.Cleanup();
			}
		}

		private const string sLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/PortfolioActiveCareer";

		[Tunable]
		[TunableComment("Base chance (0 to 100) of a client liking the portfolio ('client likes portfolio?' calculation).")]
		private static float kClientLikesPortfolioBaseChance = 40f;

		[Tunable]
		[TunableComment("The portfolio contribution to the 'client likes portfolio?' calculation.  We multiply the Portfolio's completion percentage (as an integer between 0 and 100) by this value.")]
		private static float kClientLikesPortfolioCompletionMultiplier = 0.2f;

		[Tunable]
		[TunableComment("The skill level contribution to the 'client likes portfolio?' calculation.  We multiply the skill level (which is typically a number between 0 and 10) by this value.")]
		private static float kClientLikesPortfolioSkillMultiplier = 2f;

		[Tunable]
		[TunableComment("The STC contribution to the 'client likes portfolio?' calculation when the STC is in a positive context.  We multiply the STC value (which is typically a number between 0 and 10000, with the second tier usually starting around 100 or 150, and the third tier usually starting around 200 or 300, see Socializing.xls) by this value.  You should probably specify a positive value here.")]
		private static float kClientLikesPortfolioStcPositiveMultiplier = 0.035f;

		[Tunable]
		[TunableComment("The STC contribution to the 'client likes portfolio?' calculation when the STC is in a negative context.  We multiply the STC value (which is typically a number between 0 and 10000, with the second tier usually starting around 100 or 150, and the third tier usually starting around 200 or 300, see Socializing.xls) by this value.  You should probably specify a negative (or zero) value here.")]
		private static float kClientLikesPortfolioStcNegativeMultiplier = -0.1f;

		[Tunable]
		[TunableComment("The LTR contribution to the 'client likes portfolio?' calculation when the LTR Liking value is positive.  We multiply the LTR value (see Socializing.xls for LTR thresholds) by this value.  You should probably specify a positive value here.")]
		private static float kClientLikesPortfolioLtrPositiveMultiplier = 0.5f;

		[Tunable]
		[TunableComment("The LTR contribution to the 'client likes portfolio?' calculation when the LTR Liking value is negative.  We multiply the LTR value (see Socializing.xls for LTR thresholds) by this value.  You should probably specify a negative (or zero) value here.")]
		private static float kClientLikesPortfolioLtrNegativeMultiplier = -1f;

		/// <summary>
		/// Set by GiveSimPortfolio and cleared by OnDispose; it stays null if creation or the
		/// inventory add failed.
		/// </summary>
		public Sims3.Gameplay.Interfaces.IPortfolioDigital Portfolio;

		/// <summary>
		/// Subclasses supply the social definitions for accepting, accepting while carrying,
		/// rejecting, and assessing needs.
		/// </summary>
		public abstract SocialInteractionA.Definition SocialDefinitionSolicitAccept
		{
			get;
		}

		public abstract SocialInteractionA.Definition SocialDefinitionSolicitAcceptCarrying
		{
			get;
		}

		public abstract SocialInteractionA.Definition SocialDefinitionSolicitReject
		{
			get;
		}

		public abstract SocialInteractionA.Definition SocialDefinitionAssessNeeds
		{
			get;
		}

		public PortfolioActiveCareer()
		{
		}

		public PortfolioActiveCareer(OccupationNames guid)
			 : base(guid)
		{
		}

		/// <summary>
		/// Clears the portfolio's back-reference before dropping the field, so the portfolio no
		/// longer points at a disposed career.
		/// </summary>
		public override void OnDispose()
		{
			if (Portfolio != null)
			{
				Portfolio.PortfolioCareer = null;
				Portfolio = null;
			}
			base.OnDispose();
		}

		/// <summary>
		/// A portfolio is created only when the career has none, so taking a new job keeps the
		/// existing one and its photos.
		/// </summary>
		public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
		{
			if (Portfolio == null)
			{
				GiveSimPortfolio();
			}
			base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
		}

		private void GiveSimPortfolio()
		{
			// The object name comes from the subclass; if the created object is not an
			// IPortfolioDigital the cast yields null and nothing is given.
			Portfolio = (GlobalFunctions.CreateObjectOutOfWorld(GetMedatorPortfolioName(), ProductVersion.EP3) as IPortfolioDigital);
			if (Portfolio == null)
			{
				return;
			}
			Portfolio.PortfolioCareer = this;
			// If there is no owner Sim or the inventory refuses it, the new object is destroyed so
			// no orphan portfolio is left in the world.
			if (OwnerSim == null || !OwnerSim.Inventory.TryToAdd(Portfolio))
			{
				Portfolio.Destroy();
				Portfolio = null;
			}
		}

		public abstract void OnSolicitJobAccepted(Sim client);

		public abstract void OnSolicitJobRejected(Sim client);

		protected virtual void CreatePortfolioPhotoData()
		{
		}

		/// <summary>
		/// Returns false when the dialog is declined, no suitable take-photo interaction exists, or
		/// it is not an ITakePhotoInteraction; otherwise returns whether the continuation was
		/// queued.
		/// </summary>
		public bool TryPushTakePhoto(Job completedJob)
		{
			bool result = ShowTakePhotoDialog(completedJob);
			// Runs whatever the dialog answered, before the early return.
			CreatePortfolioPhotoData();
			if (!result)
			{
				return result;
			}
			InteractionInstance bestInteractionForTakePhoto = Photography.GetBestInteractionForTakePhoto(OwnerDescription.CreatedSim);
			if (bestInteractionForTakePhoto == null)
			{
				return false;
			}
			ITakePhotoInteraction takePhotoInteraction = bestInteractionForTakePhoto as ITakePhotoInteraction;
			if (takePhotoInteraction == null)
			{
				return false;
			}
			// The photo is stored in this career's portfolio, and ShowPhotoTakenTns receives that
			// portfolio and the completed job's id when the photo is taken.
			takePhotoInteraction.PhotoDestinationGameObject = Portfolio;
			takePhotoInteraction.OnPhotoTakenCallback = ShowPhotoTakenTns;
			takePhotoInteraction.OccupationName = mCareerGuid;
			takePhotoInteraction.CompletedJobId = completedJob.Id;
			// Pushed as a continuation so the photo follows the Sim's current interaction instead
			// of waiting in the normal queue.
			return OwnerDescription.CreatedSim.InteractionQueue.PushAsContinuation(bestInteractionForTakePhoto, true);
		}

		protected abstract string GetMedatorPortfolioName();

		protected abstract bool ShowTakePhotoDialog(Job completedJob);

		/// <summary>
		/// Callback from the take-photo interaction; it ignores destinations that are not
		/// portfolios and otherwise shows the job title and the portfolio's new completion
		/// percentage.
		/// </summary>
		protected void ShowPhotoTakenTns(IGameObject photoDestinationGameObject, JobId jobCompletedId)
		{
			IPortfolioDigital portfolioDigital = photoDestinationGameObject as IPortfolioDigital;
			if (portfolioDigital == null)
			{
				return;
			}
			JobStaticData jobStaticData = Occupation.GetJobStaticData(Guid, jobCompletedId);
			Sim ownerSim = OwnerSim;
			string text = LocalizePortfolioActiveCareerString(ownerSim.IsFemale, "PhotoTakenDialogText", ownerSim, jobStaticData.LocalizedJobTitle, portfolioDigital.GetPercentComplete());
			ownerSim.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kSimTalking, ownerSim.ObjectId);
		}

		protected abstract SkillNames GetAssociatedSkill();

		/// <summary>
		/// Sums base chance, portfolio completion, skill level and relationship terms into a
		/// percentage. Example with default tuning: 40 + 50% complete × 0.2 (10) + skill 5 × 2 (10)
		/// + positive liking 20 × 0.5 (10) + positive STC 100 × 0.035 (3.5) = 73.5, so the roll
		/// succeeds 73.5% of the time.
		/// </summary>
		public bool DoesClientLikePortfolio(Sim client)
		{
			float num = kClientLikesPortfolioBaseChance;
			if (Portfolio != null)
			{
				float num2 = (float)Portfolio.GetPercentComplete() * kClientLikesPortfolioCompletionMultiplier;
				num += num2;
			}
			int skillLevel = OwnerSim.SkillManager.GetSkillLevel(GetAssociatedSkill());
			// Skill level 0 adds nothing.
			if (skillLevel > 0)
			{
				float num3 = (float)skillLevel * kClientLikesPortfolioSkillMultiplier;
				num += num3;
			}
			// Without an existing relationship the LTR and STC terms are skipped entirely.
			Relationship relationship = OwnerSim.GetRelationship(client, false);
			if (relationship != null)
			{
				// The sign of LTR/STC picks the multiplier, and the liking's magnitude is used, so
				// a negative liking with a negative multiplier lowers the chance; e.g. liking -20
				// with -1 gives -20. For STC, tuning a negative-context multiplier negative only
				// lowers the chance if the underlying value is positive.
				float num4 = relationship.LTR.IsPositive ? kClientLikesPortfolioLtrPositiveMultiplier : kClientLikesPortfolioLtrNegativeMultiplier;
				float num5 = Math.Abs((float)relationship.CurrentLTRLiking) * num4;
				num += num5;
				float num6 = relationship.STC.IsPositive ? kClientLikesPortfolioStcPositiveMultiplier : kClientLikesPortfolioStcNegativeMultiplier;
				float num7 = relationship.STC.CurrentCommodityValue * num6;
				num += num7;
			}
			// Clamped to 0..100 so large negative relationship terms or big bonuses stay within
			// RandomChance's percentage range.
			num = Math.Max(num, 0f);
			num = Math.Min(num, 100f);
			bool result = RandomUtil.RandomChance(num);
			return result;
		}

		/// <summary>
		/// Prefixes the name with this career's localization key and passes the gender so the
		/// gendered string variant is chosen.
		/// </summary>
		private static string LocalizePortfolioActiveCareerString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/ActiveCareer/ActiveCareers/PortfolioActiveCareer:" + name, parameters);
		}
	}
}
