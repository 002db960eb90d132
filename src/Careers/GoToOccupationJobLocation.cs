/*
 * A player-directed interaction that sends a sim to the lot or rabbit hole where one of their
 * occupation's jobs takes place. Definition.GetJobForLot turns the clicked terrain point, rabbit
 * hole or lot into a lot and asks the occupation for a job there, leaving out Renovation jobs.
 * Test, the name lookups, Init and Run all resolve the job through that method. Run gets the
 * travel interaction and target from the job and pushes the travel as a continuation. It then
 * marks the job active and current and, the first time, runs the job's setup, removing the pushed
 * travel if setup fails. Two derived definitions change only the test and name: one for academic
 * courses and one offered only on burning lots.
 */
using Sims3.Gameplay.Abstracts;
using static Sims3.Gameplay.ActiveCareer.ActiveCareers.InteriorDesigner;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Careers
{
	public sealed class GoToOccupationJobLocation : InteractionGameObjectHit<Sim, GameObject>, ICountsAsWorking
	{
		/// <summary>
		/// The job is resolved in Init and again in Run, and is null when the hit has no matching
		/// job.
		/// </summary>
		private Job mJob;

		/// <summary>
		/// Stays empty when Init finds no job.
		/// </summary>
		private string mInteractionName = string.Empty;

		public static readonly Definition Singleton = new Definition();

		/// <summary>
		/// Adds a check on top of the base Test: the target must be a Lot that has a fire.
		/// </summary>
		public static readonly FirefighterDefinition FirefighterSingleton = new FirefighterDefinition();

		public static readonly AcademicsCourseDefinition AcademicsCourseSingleton = new AcademicsCourseDefinition();

		public override void Init(ref InteractionInstanceParameters parameters)
		{
			base.Init(ref parameters);
			Definition definition = InteractionDefinition as Definition;
			// The job is cached here so GetInteractionName can return the localized text without
			// resolving it again.
			mJob = definition.GetJobForLot(Actor, parameters);
			if (mJob != null)
			{
				mInteractionName = mJob.Specification.JobStaticData.LocalizedJobInteraction;
			}
		}

		public override string GetInteractionName()
		{
			return mInteractionName;
		}

		protected override bool Run()
		{
			Definition definition = InteractionDefinition as Definition;
			// The job is resolved again from the current parameters, so the run fails if the sim
			// no longer has a job at the hit lot.
			mJob = definition.GetJobForLot(Actor, GetInteractionParameters());
			if (mJob == null)
			{
				return false;
			}
			Job job = mJob;
			InteractionDefinition interactionDefinition;
			GameObject target;
			// The job supplies both the definition and the target for getting there, and the run
			// ends if either one is null.
			job.GetInteractionDefinitionAndTargetToGoToWork(out interactionDefinition, out target);
			if (interactionDefinition == null || target == null)
			{
				return false;
			}
			InteractionInstance interactionInstance = interactionDefinition.CreateInstance(target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
			// The instance must implement ITakeSimToWorkLocation because SetTakingSimToWork is
			// called on it at the end. Otherwise the run fails before anything is pushed.
			ITakeSimToWorkLocation takeSimToWork = interactionInstance as ITakeSimToWorkLocation;
			if (takeSimToWork == null)
			{
				return false;
			}
			TerrainInteraction terrainInteraction = interactionInstance as TerrainInteraction;
			// A terrain interaction is aimed at the job lot's entrance point, and here the job is
			// activated before the push. Other interaction kinds are activated only after the
			// push.
			if (terrainInteraction != null)
			{
				terrainInteraction.SetTargetPosition(mJob.Lot.GetEntraceTargetPoint());
				job.CloseNewJobNotification();
				job.OnSimActivatedJob(Actor);
				job.SetCurrentJobLocation();
			}
			// A failed push is tolerated only when the target is the lot the sim already stands
			// on.
			if (!Actor.InteractionQueue.PushAsContinuation(interactionInstance, true) && Actor.LotCurrent != target)
			{
				return false;
			}
			if (!(interactionInstance is TerrainInteraction))
			{
				job.CloseNewJobNotification();
				job.OnSimActivatedJob(Actor);
				job.SetCurrentJobLocation();
			}
			// Setup runs once per job. After that, later runs stop here and return true.
			if (job.HasBeenSetup)
			{
				return true;
			}
			if (!job.SetupTasks())
			{
				// If setup fails, the already queued travel is pulled out and the job is cleaned
				// up, so the sim does not walk to a job that never started.
				Actor.InteractionQueue.RemoveInteractionByRef(interactionInstance);
				job.Cleanup();
				return false;
			}
			job.OnStartDisplayIntroductoryTns();
			// The earnings counter is reset only on the first, successful setup of a job.
			Actor.Occupation.MoneyEarnedFromLastJob = 0;
			takeSimToWork.SetTakingSimToWork();
			return true;
		}

		public override ThumbnailKey GetIconKey()
		{
			// RabbitHole and RabbitHoleLot destinations take their icon from the rabbit hole;
			// every other destination uses the lot's icon.
			if (mJob.JobDestinationType == JobDestinaitonType.RabbitHole || mJob.JobDestinationType == JobDestinaitonType.RabbitHoleLot)
			{
				return mJob.RabbitHole.GetThumbnailKey();
			}
			return mJob.Lot.GetThumbnailKey();
		}

		[DoesntRequireTuning]
		public class Definition : InteractionDefinition<Sim, GameObject, GoToOccupationJobLocation>
		{
			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// This interaction is never offered autonomously.
				return !isAutonomous;
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The job checks run only for user-directed requests, and only when the base test
				// has already passed.
				InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
				if (!parameters.Autonomous && IUtil.IsPass(interactionTestResult))
				{
					Sim sim = parameters.Actor as Sim;
					Job job = GetJobForLot(sim, parameters);
					if (job == null)
					{
						interactionTestResult = InteractionTestResult.GenericFail;
					}
					else if (job.JobDestinationType != JobDestinaitonType.RabbitHole && sim.LotCurrent == job.Lot && job.HasBeenSetup)
					{
						// It also fails when the sim is already on the job's lot and the job is
						// already set up. RabbitHole destinations skip this check and still pass.
						interactionTestResult = InteractionTestResult.GenericFail;
					}
					else if (job.Id == JobId.PromoteNewMovie || job.Id == JobId.PromoteNewMovieBars || job is Gig)
					{
						// Movie-promotion jobs and gigs must also pass the shared venue-visit
						// tests, which may set the greyed-out tooltip callback.
						if (!VisitCommunityLot.SharedVisitVenueTests(sim, job.Lot, ref greyedOutTooltipCallback))
						{
							interactionTestResult = InteractionTestResult.GenericFail;
						}
					}
				}
				return interactionTestResult;
			}

			public override string GetInteractionName(ref InteractionInstanceParameters parameters)
			{
				Job jobForLot = GetJobForLot(parameters.Actor as Sim, parameters);
				if (jobForLot == null)
				{
					return "Never Seen: GoToOccupationJobLocation";
				}
				return jobForLot.Specification.JobStaticData.LocalizedJobInteraction;
			}

			public Job GetJobForLot(Sim actor, InteractionInstanceParameters parameters)
			{
				Occupation occupation = actor.Occupation;
				if (occupation != null)
				{
					Lot lot = null;
					// The lot depends on the hit. A terrain hit gives the lot at the hit point, a
					// rabbit-hole target gives its lot, and any other target counts only if it is
					// itself a Lot.
					GameObjectHitType type = parameters.Hit.mType;
					if (type == GameObjectHitType.Terrain)
					{
						LotLocation lotLocation = LotLocation.Invalid;
						ulong lotAtPosition = World.GetLotLocation(parameters.Hit.mPoint, ref lotLocation);
						lot = LotManager.GetLot(lotAtPosition);
					}
					else if (parameters.Target is RabbitHole rabbitHole)
					{
						lot = rabbitHole.LotCurrent;
					}
					else
					{
						lot = (parameters.Target as Lot);
					}
					if (lot != null)
					{
						// Renovation jobs are filtered out, so for them this interaction finds no
						// job.
						Job result = occupation.FindJobForLot(lot, true);
						if (!(result is Renovation))
						{
							return result;
						}
					}
				}
				return null;
			}
		}

		[DoesntRequireTuning]
		public sealed class AcademicsCourseDefinition : Definition
		{
			public override string GetInteractionName(ref InteractionInstanceParameters parameters)
			{
				// The cast yields null for non-academic jobs, which then get the fallback name.
				AcademicJob jobForLot = GetJobForLot(parameters.Actor as Sim, parameters) as AcademicJob;
				if (jobForLot == null)
				{
					return "Never Seen: GoToOccupationJobLocation";
				}
				return Localization.LocalizeString(parameters.Actor.IsFemale, "Gameplay/Academics/AcademicCourse:AttendCourse", jobForLot.LocalizedCourseName);
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// This replaces the parent's test without calling base. Only a user-directed
				// request with no job at the hit fails; an autonomous request gets Pass from this
				// method.
				InteractionTestResult result = InteractionTestResult.Pass;
				if (!parameters.Autonomous)
				{
					Sim sim = parameters.Actor as Sim;
					Job jobForLot = GetJobForLot(sim, parameters);
					if (jobForLot == null)
					{
						result = InteractionTestResult.GenericFail;
					}
				}
				return result;
			}
		}

		[DoesntRequireTuning]
		public sealed class FirefighterDefinition : Definition, IUsableDuringFire
		{
			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (!base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
				{
					return false;
				}
				if (!(target is Lot lot))
				{
					return false;
				}
				// The interaction is offered only while the lot's fire manager reports a fire.
				return !lot.FireManager.NoFire;
			}
		}
	}
}
