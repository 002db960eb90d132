/*
 * Runs a single-task job in which a sim goes into a rabbit hole for a random length of time.
 * GenericRabbitHoleJob carries one GenericRabbitHoleTask and draws the stay length from its static
 * data's duration range. When the job completes, it passes the owner's created sim to an optional
 * callback. GenericRabbitHoleJobInteraction's Definition binds one job and is offered only to the
 * sim whose occupation owns that job. Its InRabbitHole asks the job for a duration, runs a timed
 * loop and reports the task to the occupation once the loop finishes.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Careers
{
    public class GenericRabbitHoleJob : Job
    {
        /// <summary>
        /// Optional hook; when set, OnCompletion invokes it after the base completion logic has
        /// run.
        /// </summary>
        public Callback CallbackOnCompletion = null;

        public GenericRabbitHoleJob()
        {
        }

        public GenericRabbitHoleJob(JobCreationSpec spec)
            : base(spec)
        {
            mTasks = new List<TaskId>();
            mTasks.Add(TaskId.GenericRabbitHoleTask);
            // A separate copy of mTasks, so the pending list can shrink as tasks finish while
            // mTasks keeps the full set.
            mPendingTasks = new List<TaskId>(mTasks);
        }

        protected override bool SetupTask(TaskId taskId)
        {
            // No per-task setup is needed, so every task id is accepted and CleanupTask has
            // nothing to undo.
            return true;
        }

        protected override void CleanupTask(TaskId taskId)
        {
        }

        protected override void OnCompletion()
        {
            base.OnCompletion();

            if (CallbackOnCompletion != null)
            {
                CallbackOnCompletion(Occupation.OwnerDescription.CreatedSim, 0);
            }
        }

        public float GetInRabbitholeDuration()
        {
            JobStaticData data = Specification.JobStaticData;

            if (data != null)
            {
                // Read as a two-entry range: index 0 is the minimum and index 1 the maximum, so
                // the array must hold at least two entries.
                int[] sQueryJobTimeInRabbitHoleBounds = data.RabbitHoleDurationMinMax;

                int min = sQueryJobTimeInRabbitHoleBounds[0];
                int max = sQueryJobTimeInRabbitHoleBounds[1];

                // Drawn fresh on each call, so two calls can return different lengths;
                // InRabbitHole calls it once and uses that value for both the stage and the loop.
                return RandomUtil.GetInt(min, max);
            }

            // Without static data the duration is 0, which makes InRabbitHole return false without
            // running the loop.
            return 0;
        }
    }

    public class GenericRabbitHoleJobInteraction : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>, ITakeSimToWorkLocation
    {
        GenericRabbitHoleJob mJob;
        bool mbTakingSimToWorkLocation;

        public sealed class Definition : InteractionDefinition<Sim, RabbitHole, GenericRabbitHoleJobInteraction>
        {
            public GenericRabbitHoleJob mJob;

            private Definition()
            {
            }

            public Definition(GenericRabbitHoleJob job)
            {
                mJob = job;
            }

            protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (mJob == null)
                {
                    return false;
                }	
                
                // Only the sim whose occupation is the job's own occupation sees the interaction;
                // any other sim, or a definition with no job, fails the test.
                if (mJob.Occupation == a.Occupation)
                {
                    return true;
                }

                return false;
            }

            protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
            {
                if (mJob != null)
                {
                    // The label comes from the bound job, so each job can name the interaction
                    // differently.
                    return mJob.JobInteractionName;
                }

                return base.GetInteractionName(actor, target, iop);
            }
        }   

        public void SetTakingSimToWork()
        {
            mbTakingSimToWorkLocation = true;
        }

        public bool IsTakingSimToWork()
        {
            return mbTakingSimToWorkLocation;
        }

        protected override bool InRabbitHole()
        {
            // The job is taken from the definition that created this interaction, so the
            // interaction works with whichever job was bound when it was offered.
            mJob = (InteractionDefinition as GenericRabbitHoleJobInteraction.Definition).mJob;

            // Reward jobs are activated and given their current location here, once the sim is
            // already inside the rabbit hole.
            if (mJob.Id == JobId.GetRewardFromRabbitHole)
            {
                mJob.OnSimActivatedJob(Actor);
                mJob.SetCurrentJobLocation();
            }

            float jobTime = mJob.GetInRabbitholeDuration();
            
            if (jobTime == 0)
            {
                return false;
            }

            TimedStage stage = new TimedStage(GetInteractionName(), jobTime, false, false, true);

            // A single timed stage of the same length drives the progress shown for this
            // interaction.
            Stages = new List<Stage>(new Stage[] { stage });
            StartStages();

            BeginCommodityUpdates();

            // completed is true only when the timed loop ran the full jobTime; after an early exit
            // the task is not reported.
            bool completed = DoTimedLoop(jobTime, ExitReason.Default);

            EndCommodityUpdates(completed);

            if (completed)
            {
                Occupation.SimCompletedTask(Actor, TaskId.GenericRabbitHoleTask, null);
            }

            // Returns true whether or not the loop completed; only a zero duration yields false.
            return true;
        }
    }
}
