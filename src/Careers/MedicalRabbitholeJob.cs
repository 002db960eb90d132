/*
 * Runs a medical job's stay inside a rabbit hole and shows two job notifications during it.
 * ConfigureInteraction builds one timed stage from the bound MedicalJob's cached duration, and
 * InRabbitHole does the same when no stages exist yet. InRabbitHole then loops until LoopDel sees
 * that the stage is complete. LoopDel shows the start notification once the stay passes
 * kTimeBeforeShowingStartTns, and the update notification once it has also passed the computed
 * midpoint. A completed loop reports the MedicalRabbitholeJob task to the occupation.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Careers
{
    public class MedicalRabbitholeJob : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>, ITakeSimToWorkLocation
    {
        [Tunable, TunableComment("Range:  float  " +
        "Description:  Num minutes before showing start tns")]
        static float kTimeBeforeShowingStartTns = 5f;

        /// <summary>
        /// Each notification is shown at most once per interaction; LoopDel clears these flags
        /// after showing it.
        /// </summary>
        bool mbShowStartTns = true;
        bool mbShowUpdateTns = true;

        bool mbTakingSimToWorkLocation;
        MedicalJob mJob;
        float mTimeToShowUpdateTns;

        public MedicalRabbitholeJob()
        {
        }

        public void SetTakingSimToWork()
        {
            mbTakingSimToWorkLocation = true;
        }

        public bool IsTakingSimToWork()
        {
            return mbTakingSimToWorkLocation;
        }

        public override void ConfigureInteraction()
        {
            Medical occupation = Actor.Occupation as Medical;

            if (occupation != null)
            {
                MedicalJob job = (InteractionDefinition as MedicalRabbitholeJob.Definition).mJob as MedicalJob;

                if (job != null)
                {
                    // GetInRabbitholeDuration caches its draw, so this stage and InRabbitHole's
                    // jobTime have the same length.
                    TimedStage stage = new TimedStage(GetInteractionName(), job.GetInRabbitholeDuration(), false, true, true);
                    Stages = new List<Stage>(new Stage[] { stage });
                }
            }
        }

        protected override bool InRabbitHole()
        {
            // Builds the stages here if ConfigureInteraction has not already done so.
            if (mStages == null)
            {
                ConfigureInteraction();
            }

            Medical occupation = Actor.Occupation as Medical;

            if (occupation == null)
            {
                return false;
            }

            mJob = (InteractionDefinition as MedicalRabbitholeJob.Definition).mJob as MedicalJob;

            if (mJob == null)
            {
                return false;
            }

            float jobTime = mJob.GetInRabbitholeDuration();

            if (jobTime == 0)
            {
                return false;
            }

            // The update notification time falls halfway through the stay once the start delay is
            // taken off; for a stay of 65 and the default delay of 5 it is (65 - 5) / 2 = 30.
            mTimeToShowUpdateTns = (jobTime - kTimeBeforeShowingStartTns) / 2;

            BeginCommodityUpdates();
            StartStages();

            // Keeps looping until ExitReason.Finished, which LoopDel adds once the stage is
            // complete.
            bool completed = DoLoop(
                ExitReason.Finished,
                new InteractionInstance.InsideLoopFunction(LoopDel),
                null);

            EndCommodityUpdates(completed);

            if (completed)
            {
                Occupation.SimCompletedTask(Actor, TaskId.MedicalRabbitholeJob, null);
            }

            // An interrupted loop still returns true but does not report the task.
            return true;
        }

        private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData ld)
        {
            Stage stage = ActiveStage;

            if (stage.IsComplete(this))
            {
                Actor.AddExitReason(ExitReason.Finished);
                return;
            }

            float spentInRabbitholeTime = ld.mLifeTime;

            // Nothing is shown before the start delay, so when the update time falls earlier (for
            // a stay of 11 it is 3), both notifications appear on the same tick.
            if (spentInRabbitholeTime >= kTimeBeforeShowingStartTns)
            {
                if (mbShowStartTns)
                {
                    mJob.ShowStartTns(Actor);
                    mbShowStartTns = false;
                }

                if (mbShowUpdateTns)
                {
                    if (spentInRabbitholeTime >= mTimeToShowUpdateTns)
                    {
                        mJob.ShowUpdateTns(Actor);
                        mbShowUpdateTns = false;
                    }
                }
            }
        }

        public sealed class Definition : InteractionDefinition<Sim, RabbitHole, MedicalRabbitholeJob>
        {
            public Job mJob;

            private Definition()
            {
            }

            public Definition(Job job)
            {
                mJob = job;
            }

            protected override bool Test(Sim actor, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (mJob == null)
                {
                    return false;
                }

                // Offered only to the sim whose occupation owns the bound job; a definition with
                // no job fails the test.
                if (mJob.Occupation == actor.Occupation)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
