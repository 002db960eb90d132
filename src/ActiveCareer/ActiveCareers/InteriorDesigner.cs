/*
 * Implements the interior designer active career, whose jobs are home renovations on client lots.
 * Static helpers find the acting Sim's renovation on a lot and gate interactions, build localized
 * job and report strings, and work out build and buy mode discounts. One renovation at a time is
 * held in the static ActiveRenovation, whose setter moves the build/buy mode event handlers from
 * the old renovation to the new one. The occupation overrides create renovation jobs:
 * ChooseNewRandomJobToCreate weights the level's customer job ids together with the queued specs
 * in sPendingJobData, picks a lot and samples specs until one can be filled in, and CreateJob then
 * turns that spec into a Renovation.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	public partial class InteriorDesigner : PortfolioActiveCareer
	{
		public InteriorDesigner()
		{
		}

		public InteriorDesigner(OccupationNames guid) : base(guid)
		{
		}

		/// <summary>
		/// Resolves the lot from the click target and succeeds only when the actor's own renovation
		/// on that lot has its map tag enabled. The career and renovation found are handed back to
		/// the caller through the out parameters.
		/// </summary>
		public static InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback, out InteriorDesigner career, out InteriorDesigner.Renovation renovation)
		{
			if (!InteriorDesigner.TryGetCareerAndRenovationForLot(parameters.Actor as Sim, InteriorDesigner.GetLotHit(ref parameters), out career, out renovation))
			{
				return IUtil.FromBool(false);
			}
			if (career == null)
			{
				return InteractionTestResult.Tuning_NoCareer;
			}
			if (renovation == null)
			{
				return IUtil.FromBool(false);
			}
			return IUtil.FromBool(renovation.MapTagEnabled);
		}

		/// <summary>
		/// Resolution order matters: a Lot target is used as is, a terrain click uses the lot under
		/// the hit point, and a Sim target gives that Sim's home lot rather than the lot it stands
		/// on. Any other object gives the lot it is currently on.
		/// </summary>
		private static Lot GetLotHit(ref InteractionInstanceParameters parameters)
		{
			Lot lot = parameters.Target as Lot;
			if (lot != null)
			{
				return lot;
			}
			if (parameters.Target is Terrain)
			{
				return LotManager.GetLotAtPoint(parameters.Hit.mPoint);
			}
			Sim sim = parameters.Target as Sim;
			if (sim != null)
			{
				return sim.LotHome;
			}
			return parameters.Target.LotCurrent;
		}

		/// <summary>
		/// Stricter than Test: the renovation must also be started, and a non-null client must be
		/// the renovation's own client. With testInteractions set, it also fails when the actor
		/// already has a completion social or an interaction with the given name queued, or when
		/// the client has an evaluation queued, so the same step cannot be queued twice.
		/// </summary>
		private static InteractionTestResult TestHelper(Sim actor, Lot lot, Sim client, bool testInteractions, string name)
		{
			InteriorDesigner interiorDesigner;
			InteriorDesigner.Renovation renovation;
			if (!InteriorDesigner.TryGetCareerAndRenovationForLot(actor, lot, out interiorDesigner, out renovation))
			{
				return IUtil.FromBool(false);
			}
			if (interiorDesigner == null)
			{
				return InteractionTestResult.Tuning_NoCareer;
			}
			if (renovation == null)
			{
				return IUtil.FromBool(false);
			}
			if (!renovation.MapTagEnabled || !renovation.Started)
			{
				return IUtil.FromBool(false);
			}
			if (client != null && client != renovation.Client)
			{
				return IUtil.FromBool(false);
			}
			if (testInteractions)
			{
				foreach (InteractionInstance current in actor.InteractionQueue.InteractionList)
				{
					if (current is InteriorDesigner.CompleteRenovationSocial || current.GetInteractionName() == name)
					{
						return IUtil.FromBool(false);
					}
				}
				if (renovation.Client.InteractionQueue.HasInteractionOfType(InteriorDesigner.EvaluateRenovation.Singleton))
				{
					return IUtil.FromBool(false);
				}
			}
			return IUtil.FromBool(true);
		}

		/// <summary>
		/// Keys are built from the job id's enum name plus a suffix, and the client's sex selects
		/// the gendered variant of the string.
		/// </summary>
		public static string LocalizeJobDescription(SimDescription client, JobId jobId)
		{
			return Localization.LocalizeString(client.IsFemale, "Gameplay/Excel/InteriorDesigner/JobStrings:" + jobId + "Description", new object[0]);
		}

		public static string LocalizeJobRequirementPreamble(JobId jobId)
		{
			return Localization.LocalizeString("Gameplay/Excel/InteriorDesigner/JobStrings:" + jobId + "RequirementPreamble", new object[0]);
		}

		public static string LocalizeReportMissingRequirementPreamble(Sim client, JobId jobId)
		{
			return Localization.LocalizeString(client.IsFemale, "Gameplay/Excel/InteriorDesigner/JobStrings:" + jobId + "MissingRequirementPreamble", new object[0]);
		}

		public static string LocalizeReportString(Sim client, string key, params object[] p)
		{
			return Localization.LocalizeString(client.IsFemale, "Gameplay/Excel/InteriorDesigner/ReportStrings:" + key, p);
		}

		/// <summary>
		/// When the trait owner is the client, the plain Bonus string is used with no arguments.
		/// Otherwise the Secondary string is used, worded for the owner's sex and given the owner
		/// as its argument.
		/// </summary>
		public static string LocalizeReportString(Sim client, TraitNames trait, Sim traitOwner)
		{
			if (traitOwner == client)
			{
				return Localization.LocalizeString(client.IsFemale, "Gameplay/Excel/InteriorDesigner/ReportStrings:Trait" + trait + "Bonus", new object[0]);
			}
			return Localization.LocalizeString(traitOwner.IsFemale, "Gameplay/Excel/InteriorDesigner/ReportStrings:Trait" + trait + "BonusSecondary", new object[]
			{
				traitOwner
			});
		}

		public static string LocalizeString(IActor sim, string key, params object[] p)
		{
			// A null actor falls back to the non-female form instead of failing.
			return Localization.LocalizeString(sim != null && sim.IsFemale, "Gameplay/Excel/InteriorDesigner/Strings:" + key, p);
		}

		internal static void ParseStaticData()
		{
		}

		public static InteriorDesigner.Renovation ActiveRenovation
		{
			get
			{
				return InteriorDesigner.sActiveRenovation;
			}
			// The old renovation first leaves build/buy mode if it had entered it, and its
			// handlers are removed before the swap. The handlers are then added again only for a
			// non-null value, so clearing the property leaves nothing subscribed.
			set
			{
				if (InteriorDesigner.sActiveRenovation != null)
				{
					if (InteriorDesigner.sActiveRenovation.EnteredBuildBuy)
					{
						InteriorDesigner.sActiveRenovation.OnExitBuildBuy();
					}
					LotManager.EnteringBuildBuyMode -= new VoidEventHandler(InteriorDesigner.OnEnterBuildBuy);
					LotManager.ExitingBuildBuyMode -= new VoidEventHandler(InteriorDesigner.OnExitBuildBuy);
				}
				InteriorDesigner.sActiveRenovation = value;
				if (InteriorDesigner.sActiveRenovation != null)
				{
					LotManager.EnteringBuildBuyMode += new VoidEventHandler(InteriorDesigner.OnEnterBuildBuy);
					LotManager.ExitingBuildBuyMode += new VoidEventHandler(InteriorDesigner.OnExitBuildBuy);
				}
			}
		}

		public static void ClearPendingJobDataStatics()
		{
			if (InteriorDesigner.sPendingJobData != null)
			{
				InteriorDesigner.sPendingJobData.Clear();
			}
			// The list is cleared before it is replaced. The constant only sets the starting
			// capacity and does not limit how many specs can be added.
			InteriorDesigner.sPendingJobData = new List<InteriorDesigner.RenovationCreationSpec>(InteriorDesigner.kMaximumLengthOfPendingEventDrivenJobQueue);
		}

		/// <summary>
		/// Collects the distinct job ids over every career level, then the distinct task ids of
		/// those jobs, and calls GetTypeForTask once for each. Its results are discarded, and the
		/// command always returns 1.
		/// </summary>
		internal static int OnCheatConsoleCommand(object[] parameters)
		{
			List<JobId> list = new List<JobId>();
			foreach (OccupationLevelStaticData current in Occupation.GetOccupationStaticData(OccupationNames.InteriorDesigner).LevelStaticDataMap.Values)
			{
				JobId[] randomCustomerJobIds = current.RandomCustomerJobIds;
				for (int i = 0; i < randomCustomerJobIds.Length; i++)
				{
					JobId item = randomCustomerJobIds[i];
					if (!list.Contains(item))
					{
						list.Add(item);
					}
				}
			}
			List<TaskId> list2 = new List<TaskId>();
			foreach (JobId current2 in list)
			{
				JobStaticData jobStaticData = Occupation.GetJobStaticData(OccupationNames.InteriorDesigner, current2);
				if (jobStaticData != null)
				{
					foreach (TaskCreationStaticData taskCreationStaticData in jobStaticData.Tasks)
					{
						if (!list2.Contains(taskCreationStaticData.Id))
						{
							list2.Add(taskCreationStaticData.Id);
						}
					}
				}
			}
			foreach (TaskId id in list2)
			{
				InteriorDesigner.GetTypeForTask(id);
			}
			return 1;
		}

		private static void OnEnterBuildBuy()
		{
			// The handler unsubscribes itself so that entering reacts once. OnExitBuildBuy
			// subscribes it again, so each exit re-arms the next entry.
			LotManager.EnteringBuildBuyMode -= new VoidEventHandler(InteriorDesigner.OnEnterBuildBuy);
			if (InteriorDesigner.ActiveRenovation != null)
			{
				InteriorDesigner.ActiveRenovation.OnEnterBuildBuy();
			}
		}

		private static void OnExitBuildBuy()
		{
			LotManager.EnteringBuildBuyMode += new VoidEventHandler(InteriorDesigner.OnEnterBuildBuy);
			if (InteriorDesigner.ActiveRenovation != null)
			{
				InteriorDesigner.ActiveRenovation.OnExitBuildBuy();
				// The job tracker UI is refreshed after leaving build/buy mode so that it reflects
				// what changed there.
				InteriorDesigner.ActiveRenovation.Worker.CareerManager.UpdateJobTrackerUI();
			}
		}

		/// <summary>
		/// Only the actor's current occupation is checked. The first job whose lot matches decides
		/// the result, so if that job is not a Renovation the method returns false without looking
		/// at later jobs.
		/// </summary>
		public static bool TryGetCareerAndRenovationForLot(Sim actor, Lot lot, out InteriorDesigner career, out InteriorDesigner.Renovation renovation)
		{
			career = (actor.CareerManager.Occupation as InteriorDesigner);
			if (career == null || career.Jobs == null)
			{
				renovation = null;
				return false;
			}
			foreach (Job current in career.Jobs)
			{
				if (current.Lot == lot)
				{
					renovation = (current as InteriorDesigner.Renovation);
					return renovation != null;
				}
			}
			renovation = null;
			return false;
		}

		public static bool ShouldApplyDefaultBuybackFactor(GameObject gameObject)
		{
			return InteriorDesigner.ActiveRenovation != null && InteriorDesigner.ActiveRenovation.ShouldApplyDefaultBuybackFactor(gameObject);
		}

		public static float GetBuyDiscount(Sim sim, Lot lot)
		{
			return InteriorDesigner.GetBuildBuyDiscount(sim, lot, false);
		}

		public static float GetBuildDiscount(Sim sim, Lot lot)
		{
			return InteriorDesigner.GetBuildBuyDiscount(sim, lot, true);
		}

		/// <summary>
		/// If the Sim lives on the lot, every member of its household is checked; otherwise, only
		/// the active renovation's worker is checked, and only when that renovation is on this lot.
		/// The first designer at or above kLevelToGetBuildBuyDiscount returns the build or buy
		/// factor. For example, a non-designer shopping at home still gets the discount if a
		/// housemate is a qualifying designer. If no one qualifies, the result is 0.
		/// </summary>
		private static float GetBuildBuyDiscount(Sim sim, Lot lot, bool build)
		{
			List<Sim> list = new List<Sim>();
			if (sim.LotHome == lot && sim.Household != null)
			{
				list.AddRange(sim.Household.Sims);
			}
			else if (InteriorDesigner.ActiveRenovation != null && InteriorDesigner.ActiveRenovation.Lot == lot)
			{
				list.Add(InteriorDesigner.ActiveRenovation.Worker);
			}
			foreach (Sim current in list)
			{
				InteriorDesigner interiorDesigner = current.CareerManager.Occupation as InteriorDesigner;
				if (interiorDesigner != null && interiorDesigner.Level >= InteriorDesigner.kLevelToGetBuildBuyDiscount)
				{
					return build ? InteriorDesigner.kBuildModeDiscountFactor : InteriorDesigner.kBuyModeDiscountFactor;
				}
			}
			return 0f;
		}

		public static void ClearEventListeners()
		{
			// Only the static reference is dropped. Nothing here unregisters the listener.
			InteriorDesigner.sInteriorDesignerEventListener = null;
		}

		public override SocialInteractionA.Definition SocialDefinitionSolicitAccept
		{
			// Each access builds a new definition object.
			get
			{
				return new PortfolioActiveCareer.SolicitJobWithPortfolio.Definition("Solicit Job Interior Designer Accept");
			}
		}

		public override SocialInteractionA.Definition SocialDefinitionSolicitAcceptCarrying
		{
			get
			{
				return new PortfolioActiveCareer.SolicitJobWithPortfolio.Definition("Solicit Job Interior Designer Accept Carrying");
			}
		}

		public override SocialInteractionA.Definition SocialDefinitionSolicitReject
		{
			get
			{
				return new PortfolioActiveCareer.SolicitJobWithPortfolio.Definition("Solicit Job Interior Designer Reject");
			}
		}

		public override SocialInteractionA.Definition SocialDefinitionAssessNeeds
		{
			get
			{
				return new SocialInteractionA.Definition("Assess Needs Interior Designer", new string[0], null, false);
			}
		}

		public override void AddUnforgettableActiveTopics()
		{
			ActiveTopic.AddToSim(this.OwnerSim, "Interior Designer Career");
		}

		public override bool IsActiveCareerAvailable()
		{
			return true;
		}

		public override void OnOwnerBecameSelectable()
		{
			base.OnOwnerBecameSelectable();
			// Listeners are registered here, in SetAttributesForNewJob and at the start of
			// ChooseNewRandomJobToCreate.
			this.AddEventListeners();
		}

		public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
		{
			base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);
			this.AddEventListeners();
		}

		/// <summary>
		/// Any spec that is not a renovation spec yields no job.
		/// </summary>
		protected override Job CreateJob(JobCreationSpec spec)
		{
			InteriorDesigner.RenovationCreationSpec renovationCreationSpec = spec as InteriorDesigner.RenovationCreationSpec;
			if (renovationCreationSpec == null)
			{
				return null;
			}
			return new InteriorDesigner.Renovation(renovationCreationSpec);
		}

		public override void AddInteractionsForJobMapTag(Job job, List<InteractionObjectPair> interactions)
		{
			InteriorDesigner.Renovation renovation = job as InteriorDesigner.Renovation;
			if (renovation == null)
			{
				base.AddInteractionsForJobMapTag(job, interactions);
				return;
			}
			// Accepted renovations offer entering renovation mode, visiting and completing, all
			// targeted at the job's lot.
			if (renovation.Accepted)
			{
				interactions.Add(new InteractionObjectPair(InteriorDesigner.EnterRenovationMode.Singleton, job.Lot));
				interactions.Add(new InteractionObjectPair(VisitLot.Singleton, job.Lot));
				interactions.Add(new InteractionObjectPair(InteriorDesigner.CompleteRenovation.Singleton, job.Lot));
				return;
			}
			// The dialog singleton is shared, so its Renovation field is set just before the pair
			// is added. The most recent call decides which renovation it shows.
			InteriorDesigner.ShowOpportunityDialog.Singleton.Renovation = renovation;
			interactions.Add(new InteractionObjectPair(InteriorDesigner.ShowOpportunityDialog.Singleton, Sim.ActiveActor));
		}

		/// <summary>
		/// Registers listeners, prunes the pending event-driven specs, and builds a candidate list
		/// from those pending specs plus a new spec for each non-event-driven job id of the current
		/// level. Each spec is then weighted, the lots that already hold a job are removed, a
		/// destination lot is chosen, and specs are sampled by weight until one can be filled in.
		/// </summary>
		protected override bool ChooseNewRandomJobToCreate(OccupationStaticData careerStaticData, OccupationLevelStaticData levelStaticData, out JobCreationSpec jobCreationSpec)
		{
			this.AddEventListeners();
			InteriorDesigner.InteriorDesignerEventListener.PrunePendingJobData();
			var dictionary = new Dictionary<JobId, float>(levelStaticData.RandomCustomerJobIds.Length);
			// The copy lets specs be removed from the candidate list while sPendingJobData keeps
			// its own entries.
			var list = new List<InteriorDesigner.RenovationCreationSpec>(InteriorDesigner.sPendingJobData);
			for (int i = 0; i < levelStaticData.RandomCustomerJobIds.Length; i++)
			{
				JobId key = levelStaticData.RandomCustomerJobIds[i];
				dictionary[key] = (float)levelStaticData.RandomCustomerJobIdWeights[i];
				if (!JobIsEventDriven(key))
				{
					list.Add(new InteriorDesigner.RenovationCreationSpec(this, key));
				}
			}
			foreach (InteriorDesigner.RenovationCreationSpec renovationCreationSpec in list)
			{
				float weight;
				// A job tuned for this level gets its tuned weight, cut to a tenth if the job is
				// on cooldown; for example, a weight of 5 becomes 0.5. Pending specs for jobs this
				// level does not offer get a weight of 0.
				if (dictionary.TryGetValue(renovationCreationSpec.JobId, out weight))
				{
					renovationCreationSpec.Weight = weight;
					if (base.IsJobProhibitedDueToCooldown(renovationCreationSpec.JobId, 0uL))
					{
						renovationCreationSpec.Weight *= 0.1f;
					}
				}
				else
				{
					renovationCreationSpec.Weight = 0f;
				}
			}


			List<Lot> list2;
			if (base.TryGetCandidateResidentialLots(out list2))
			{
				int j = 0;
				// The index only advances when nothing is removed, so the element that moves into
				// slot j is still checked.
				while (j < list2.Count)
				{
					if (this.HasJobAtLot(list2[j]))
					{
						list2.RemoveAt(j);
					}
					else
					{
						j++;
					}
				}
			}
			// The null check covers the case where TryGetCandidateResidentialLots fails and leaves
			// the list unset.
			if (list2 != null && list2.Count > 0)
			{
				Lot lot;
				if (this.SelectDestinationLotForRandomJob(list2, OwnerDescription.Household, out lot))
				{
					while (list.Count > 0)
					{
						InteriorDesigner.RenovationCreationSpec renovationCreationSpec2 = RandomUtil.GetWeightedRandomObjectFromList<InteriorDesigner.RenovationCreationSpec>(list);
						// The generic rabbit hole job does not go through lot filling. It builds a
						// base spec from static data, or fails if that job has no static data.
						if (renovationCreationSpec2.JobId == JobId.GenericRabbitHoleJob)
						{
							jobCreationSpec = null;
							JobStaticData jobStaticData;
							if (!careerStaticData.JobStaticDataMap.TryGetValue((uint)renovationCreationSpec2.JobId, out jobStaticData))
							{
								return false;
							}
							return base.InitializeBaseJobCreationSpec(ref jobCreationSpec, renovationCreationSpec2.JobId, jobStaticData);
						}
						else if (this.TryChooseLotAndFillInJobCreationSpec(renovationCreationSpec2, list2, lot.LotId, false) && renovationCreationSpec2.ValidForDays > InteriorDesigner.kMinimumJobValidityLength)
						{
							// Removing the spec from the pending queue stops it being offered
							// again. This happens even when its static data then turns out to be
							// missing.
							InteriorDesigner.sPendingJobData.Remove(renovationCreationSpec2);
							if (renovationCreationSpec2.JobStaticData != null)
							{
								renovationCreationSpec2.mOccupation = this;
								jobCreationSpec = renovationCreationSpec2;
								return true;
							}
						}
						// Every spec that fails is dropped from the candidate list, so the loop
						// ends when the list is empty.
						list.Remove(renovationCreationSpec2);
					}
				}
			}
			jobCreationSpec = null;
			return false;
		}

		/// <summary>
		/// Unlike ChooseNewRandomJobToCreate, the job ids are tried uniformly at random and without
		/// weights, and only the client's home lot is considered. The first spec that can be filled
		/// in gets the client as its primary client and is passed to the base class. The method
		/// returns false if the client has no home or no job fits.
		/// </summary>
		public override bool CreateRandomJobForCustomer(Sim client)
		{
			OccupationLevelStaticData currentLevelStaticData = base.GetCurrentLevelStaticData();
			List<JobId> list = new List<JobId>(currentLevelStaticData.RandomCustomerJobIds);
			List<Lot> list2 = new List<Lot>(1);
			if (client.LotHome != null)
			{
				list2.Add(client.LotHome);
				ulong lotId = client.LotHome.LotId;
				while (list.Count > 0)
				{
					JobId randomObjectFromList = RandomUtil.GetRandomObjectFromList<JobId>(list);
					if (!JobIsEventDriven(randomObjectFromList))
					{
						InteriorDesigner.RenovationCreationSpec renovationCreationSpec = new InteriorDesigner.RenovationCreationSpec(this, randomObjectFromList);
						if (this.TryChooseLotAndFillInJobCreationSpec(renovationCreationSpec, list2, lotId, false))
						{
							renovationCreationSpec.PrimaryClient = client.SimDescription;
							return base.TryCreateJobForCustomer(renovationCreationSpec, currentLevelStaticData);
						}
					}
					list.Remove(randomObjectFromList);
				}
			}
			return false;
		}

		/// <summary>
		/// Refuses when the designer has no home, the client's home is missing, is the designer's
		/// own home, is not residential or has virtual residential slots. It also refuses on
		/// vacation, and in the future world when the career is not available there.
		/// </summary>
		public override bool CanCreateRandomJobForCustomer(Sim client)
		{
			if (base.OwnerSim == null || base.OwnerSim.LotHome == null || client.LotHome == null || base.OwnerSim.LotHome == client.LotHome || !client.LotHome.IsResidentialLot)
			{
				return false;
			}
			if (client.LotHome.HasVirtualResidentialSlots)
			{
				return false;
			}
			if (GameUtils.IsOnVacation() || (GameUtils.IsFutureWorld() && !this.AvailableInFutureWorld))
			{
				return false;
			}
			OccupationLevelStaticData currentLevelStaticData = base.GetCurrentLevelStaticData();
			List<JobId> list = new List<JobId>(currentLevelStaticData.RandomCustomerJobIds);
			List<Lot> list2 = new List<Lot>(1);
			if (client.LotHome != null)
			{
				list2.Add(client.LotHome);
				ulong lotId = client.LotHome.LotId;
				// Runs the same check as CreateRandomJobForCustomer but in list order. It only
				// reports whether some spec can be filled in and does not create a job.
				foreach (JobId current in list)
				{
					if (!JobIsEventDriven(current))
					{
						InteriorDesigner.RenovationCreationSpec jobCreationSpec = new InteriorDesigner.RenovationCreationSpec(this, current);
						if (this.TryChooseLotAndFillInJobCreationSpec(jobCreationSpec, list2, lotId, false))
						{
							bool result = true;
							return result;
						}
					}
				}
			}
			return false;
		}

		public override bool TryCreateJobCreationSpec(JobId jobId, Lot lot, out JobCreationSpec jobCreationSpec)
		{
			InteriorDesigner.RenovationCreationSpec jobCreationSpec2 = new InteriorDesigner.RenovationCreationSpec(this, jobId, lot.LotId);
			List<Lot> list = new List<Lot>(1);
			list.Add(lot);
			// The flag passed here differs from the random paths. The result is also rejected if
			// the fill-in step picked any lot other than the one requested.
			if (this.TryChooseLotAndFillInJobCreationSpec(jobCreationSpec2, list, lot.LotId, true) && jobCreationSpec2.LotId == lot.LotId)
			{
				jobCreationSpec = jobCreationSpec2;
				return true;
			}
			jobCreationSpec = null;
			return false;
		}

		public override bool CanInterview()
		{
			// Interviewing is unlocked at kMinLevelForDiscussRenovation.
			return this.Level >= InteriorDesigner.kMinLevelForDiscussRenovation;
		}

		public override bool CanInterview(SimDescription interviewee)
		{
			if (!this.CanInterview())
			{
				return false;
			}
			InteriorDesigner interiorDesigner;
			InteriorDesigner.Renovation renovation;
			// A Sim can be interviewed only if the designer has a renovation on that Sim's home
			// lot.
			return InteriorDesigner.TryGetCareerAndRenovationForLot(base.OwnerSim, interviewee.LotHome, out interiorDesigner, out renovation);
		}

		public override void SimInterviewed(SimDescription interviewee)
		{
			InteriorDesigner interiorDesigner;
			InteriorDesigner.Renovation renovation;
			if (InteriorDesigner.TryGetCareerAndRenovationForLot(base.OwnerSim, interviewee.LotHome, out interiorDesigner, out renovation))
			{
				// Interviewing a client feeds into that renovation's discussion step.
				renovation.DiscussRenovation();
			}
		}

		protected override string GetOccupationJoiningTnsTextPrefix()
		{
			return Localization.LocalizeString(this.OwnerSim.IsFemale, "Gameplay/ActiveCareer/ActiveCareers/InteriorDesigner:PortfolioMailedTns", new object[]
			{
				this.OwnerSim,
				this.Portfolio
			});
		}

		protected override string GetMedatorPortfolioName()
		{
			return "portfolioDigitalInteriorDesigner";
		}

		protected override bool ShowTakePhotoDialog(Job completedJob)
		{
			string text = Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/InteriorDesigner:TakePhotoDialogText", new object[]
			{
				completedJob.JobTitle
			});
			string text2 = Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/InteriorDesigner:TakePhotoYesText", new object[0]);
			string text3 = Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/InteriorDesigner:TakePhotoNoText", new object[0]);
			// The answer from the dialog is returned as is. Declining also shows a notification to
			// the designer when the designer is selectable.
			bool result = TwoButtonDialog.Show(text, text2, text3);
			if (!result)
			{
				this.OwnerSim.ShowTNSIfSelectable(TNSNames.DeclinedPhotoMessage);
			}
			return result;
		}

		protected override SkillNames GetAssociatedSkill()
		{
			return SkillNames.Painting;
		}

		public override void OnSolicitJobAccepted(Sim client)
		{
			// Only sets a flag; nothing is pushed here.
			this.AutoPushPerformJobOnAcquire = true;
		}

		public override void OnSolicitJobRejected(Sim client)
		{
			string text = Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/InteriorDesigner:SolicitJobRejectedTns", new object[]
			{
				this.OwnerSim,
				client
			});
			this.OwnerSim.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, this.OwnerSim.ObjectId);
		}

		private const string kShowOpportunityDialogKeySuffix = "ShowOpportunityDialog";

		/// <summary>
		/// Static, so all designers share at most one active renovation. Assign it through
		/// ActiveRenovation so that the event handlers stay in step with it.
		/// </summary>
		private static InteriorDesigner.Renovation sActiveRenovation;

		private static InteriorDesigner.InteriorDesignerEventListener sInteriorDesignerEventListener;
	}
}
