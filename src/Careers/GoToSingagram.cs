/*
 * A user-directed interaction that sends a singer to the target of one specific SingagramJob and
 * then queues the singing performance. Each Definition is built around one job instance. Its test
 * checks that the actor's occupation still lists that exact job, and CreateInstance copies the job
 * and its name into the new interaction before Init. Run picks how to travel based on where the
 * target stands: open terrain, a residential lot or a commercial lot, with no travel when the sim
 * is already on that lot. It then activates the job, sets it up on first use and records it on the
 * singer career. Finally it runs the travel inline and pushes the singing as a continuation.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Careers
{
	public sealed class GoToSingagram : InteractionGameObjectHit<Sim, GameObject>, ICountsAsWorking
	{
		[DoesntRequireTuning]
		public class Definition : InteractionDefinition<Sim, GameObject, GoToOccupationJobLocation>
		{
			/// <summary>
			/// This is null when the protected parameterless constructor is used, and then both
			/// tests fail.
			/// </summary>
			private SingagramJob mJob;

			protected Definition()
			{
			}

			public Definition(SingagramJob job)
			{
				mJob = job;
			}

			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return !isAutonomous && IsInteractionValid(a, target, mJob);
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
				if (!parameters.Autonomous && IUtil.IsPass(interactionTestResult))
				{
					if (mJob == null)
					{
						interactionTestResult = InteractionTestResult.GenericFail;
					}
				}
				return interactionTestResult;
			}

			/// <summary>
			/// Jobs are compared by reference, so a different singagram job with the same data does
			/// not match. Non-singagram jobs cast to null and never equal the non-null testJob.
			/// </summary>
			public static bool IsInteractionValid(Sim s, IGameObject target, SingagramJob testJob)
			{
				Occupation occupation = s.Occupation;
				if (occupation != null && testJob != null)
				{
					IEnumerable<Job> jobs = occupation.Jobs;
					if (jobs != null)
					{
						foreach (Job job in jobs)
						{
							if ((job as SingagramJob) == testJob)
							{
								return true;
							}
						}
					}
				}
				return false;
			}

			public override string GetInteractionName(ref InteractionInstanceParameters parameters)
			{
				if (mJob == null)
				{
					return "Error!  mJob is Null!  Show Dana Reyes.";
				}
				return mJob.Specification.JobStaticData.LocalizedJobInteraction;
			}

			protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
			{
				GoToSingagram goToSingagram = new GoToSingagram();
				// The job and name are copied before Init so the instance is complete as soon as
				// it is created.
				goToSingagram.mJob = mJob;
				if (mJob != null)
				{
					goToSingagram.mInteractionName = mJob.Specification.JobStaticData.LocalizedJobInteraction;
				}
				goToSingagram.Init(ref parameters);
				return goToSingagram;
			}
		}

		private SingagramJob mJob;

		private string mInteractionName = string.Empty;

		public override string GetInteractionName()
		{
			return mInteractionName;
		}

		protected override bool Run()
		{
			InteractionDefinition definition = null;
			InteractionInstance interaction = null;
			if (mJob == null)
			{
				return false;
			}
			// The sim changes outfit with a spin only when not already in the required category.
			if (Actor.CurrentOutfitCategory != (OutfitCategories)256u)
			{
				Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork, (OutfitCategories)256u);
			}
			LotLocation lotLocation = default(LotLocation);
			ulong lotId = World.GetLotLocation(mJob.Target.Position, ref lotLocation);
			// A lot id of zero means the target stands on no lot. The sim then walks straight to
			// its position, and the destination is flagged as ocean when the terrain there is
			// ocean.
			if (lotId == 0L)
			{
				definition = Terrain.GoHere.GetSingleton(Actor, mJob.Target.Position);
				interaction = definition.CreateInstance(Terrain.Singleton, Actor, GetPriority(), Autonomous, CancellableByPlayer);
				bool toOcean = World.GetTerrainType(mJob.Target.Position) == TerrainType.OCEAN_TILE;
				(interaction as Terrain.GoHere).SetDestination(mJob.Target.Position, toOcean);
			}
			else if (Actor.LotCurrent != mJob.Target.LotCurrent)
			{
				// The lot type decides the travel. A residential visit also greets the sim on the
				// target's lot first, and any other lot type ends the run.
				switch (World.GetLotType(lotId))
				{
				case LotType.Residential:
					definition = GoToLot.Singleton;
					Actor.GreetSimOnLot(mJob.Target.LotCurrent);
					break;
				case LotType.Commercial:
					definition = GoToCommunityLot.Singleton;
					break;
				default:
					return false;
				}
				interaction = definition.CreateInstance(LotManager.GetLot(lotId), Actor, GetPriority(), Autonomous, CancellableByPlayer);
			}
			// When the sim is already on the target's lot, interaction is still null here and no
			// travel takes place.
			mJob.CloseNewJobNotification();
			mJob.OnSimActivatedJob(Actor);
			mJob.SetCurrentJobLocation();
			if (!mJob.HasBeenSetup)
			{
				// Setup runs only on the first activation. If it fails, the job is cleaned up and
				// the run returns false before the career records the job.
				if (!mJob.SetupTasks())
				{
					Actor.InteractionQueue.RemoveInteractionByRef(interaction);
					mJob.Cleanup();
					return false;
				}
				mJob.OnStartDisplayIntroductoryTns();
				Actor.Occupation.MoneyEarnedFromLastJob = 0;
			}
			(Actor.Occupation as SingerCareer).SetCurrentSingagram(mJob);
			// The travel runs synchronously inside this Run rather than being queued, and if it
			// fails the singing is never queued.
			if (interaction != null && !interaction.RunInteraction())
			{
				return false;
			}
			InteractionObjectPair interactionFromJob = SingerCareer.GetSingagramInteractionFromJob(mJob);
			// The singing interaction is built from the job's interaction pair. If it cannot be
			// created, the run still reports success.
			InteractionInstanceParameters parameters = new InteractionInstanceParameters(interactionFromJob, Actor, GetPriority(), Autonomous, CancellableByPlayer);
			InteractionInstance instance = SingerCareer.SingAGram.Singleton.CreateInstanceFromParameters(ref parameters);
			if (instance != null)
			{
				Actor.InteractionQueue.PushAsContinuation(instance, false);
			}
			return true;
		}

		public override ThumbnailKey GetIconKey()
		{
			return mJob.Target.GetThumbnailKey();
		}
	}
}
