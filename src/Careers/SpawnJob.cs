/*
 * Offers a sim with an occupation one immediate interaction per job id available at its current
 * level, aimed at the lot the player targets, and either creates that job there or leaves an
 * existing one. AddInteractions builds a Definition for each job id that has static data. The
 * public Test resolves the target lot and, for a cancel definition, copies the matching job's
 * details. The protected Test rejects the world lot and academic careers, then builds and caches
 * the creation spec. Run uses that cached spec to create the job, or leaves the job with the
 * stored reason, and shows a notification.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Careers
{
    internal sealed class SpawnJob : ImmediateInteraction<Sim, GameObject>
    {
        /// <summary>
        /// Prefix for every string key; LocalizeString joins it to a name with a colon, so
        /// "CreationSuccess" looks up "Gameplay/Careers/SpawnJob:CreationSuccess".
        /// </summary>
        const string sLocalizationKey = "Gameplay/Careers/SpawnJob";

        static string LocalizeString(string name, params object[] parameters)
        { return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters); }

        /// <summary>
        /// Returns true after a cancel, or when the occupation reports that the job was created;
        /// the creation path returns false when creation fails.
        /// </summary>
        protected override bool Run()
        {
            Definition dInteractionDef = this.InteractionDefinition as SpawnJob.Definition;
            // Cancel definitions skip creation entirely; Job is set by the public Test only when
            // this occupation has a job on the target lot.
            if (dInteractionDef.CancelJob)
            {
                dInteractionDef.Job.LeaveJob(dInteractionDef.CancelReason);
                return true;
            }
            // Try to create the job
            bool flag =
                dInteractionDef.Occupation.TryCreateJobForCustomer(dInteractionDef.JobCreationSpec,
                dInteractionDef.Occupation.GetCurrentLevelStaticData());

            // Determine what UI GenericTNS to display.
            if (flag)
            {
                // Display job creation notification
                // {0.String} {1.String} job has been created at {2.String}.
                string s = LocalizeString("CreationSuccess",
                    dInteractionDef.JobCreationSpec.JobStaticData.LocalizedJobTitle,
                    dInteractionDef.Occupation.OwnerDescription,
                    dInteractionDef.JobCreationSpec.mLot.Name);
                // Success uses the positive style and failure below uses the negative one; both
                // messages pass the job title, the occupation's owner description and the lot name
                // in that order.
                Actor.ShowTNSIfSelectable(s, StyledNotification.NotificationStyle.kGameMessagePositive);
            }
            else
            {
                // Display job creation notification
                // {0.String} {1.String} job can not be created at {2.String}.
                string s2 = LocalizeString("CreationFail",
                    dInteractionDef.JobCreationSpec.JobStaticData.LocalizedJobTitle,
                    dInteractionDef.Occupation.OwnerDescription,
                    dInteractionDef.JobCreationSpec.mLot.Name);
                Actor.ShowTNSIfSelectable(s2, StyledNotification.NotificationStyle.kGameMessageNegative);
            }
            // If successful returns true
            return flag;
        }

        /// <summary>
        /// Definition with no occupation or job data; AddInteractions on it produces the per-job
        /// definitions, and with JobData null its Test passes while its name and path use the
        /// defaults.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        sealed class Definition : ImmediateInteractionDefinition<Sim, GameObject, SpawnJob>
        {
            /// <summary>
            /// These fields are filled in stages: the constructors set the occupation, job id and
            /// data, the public Test fills Lot (and the job details for cancels), and the protected
            /// Test fills JobCreationSpec.
            /// </summary>
            public Occupation Occupation;

            public Lot Lot;

            public Job Job;

            public JobId JobId;

            public JobStaticData JobData;

            public JobCreationSpec JobCreationSpec;

            /// <summary>
            /// Set only by the cancel constructor; it switches Run from creating a job to calling
            /// LeaveJob on Job with CancelReason.
            /// </summary>
            public bool CancelJob;

            public Career.LeaveJobReason CancelReason;

            public Definition() { }

            // Job Interaction Ctor
            Definition(Occupation occupation, JobId jobId, JobStaticData jobData)
            {
                this.Occupation = occupation;
                this.JobId = jobId;
                this.JobData = jobData;
            }

            // Job Cancel Interaction Ctor
            Definition(Occupation occupation, Career.LeaveJobReason cancelReason)
            {
                this.CancelJob = true;
                this.Occupation = occupation;
                this.CancelReason = cancelReason;
            }

            /// <summary>
            /// Per-job entries are labelled with the job title; the definition without job data
            /// shows the generic localized name.
            /// </summary>
            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
            {
                if (this.JobData == null)
                {
                    return SpawnJob.LocalizeString("InteractionName", new object[0]);
                }
                return this.JobData.LocalizedJobTitle;
            }

            /// <summary>
            /// Per-job entries are grouped under a submenu labelled with the generic name, while
            /// the definition without job data keeps the base path.
            /// </summary>
            public override string[] GetPath(bool isFemale)
            {
                if (this.JobData == null)
                {
                    return base.GetPath(isFemale);
                }
                return new string[]
                {
                    SpawnJob.LocalizeString("InteractionName", new object[0])
                };
            }

            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Prevent spawning on world lot.
                if (this.Lot == LotManager.GetWorldLot())
                {
                    return false;
                }

                // Academic careers are excluded.
                if (this.Occupation is AcademicCareer)
                {
                    return false;
                }

                if (CancelJob)
                {
                    // A cancel entry is offered only when the public Test found a job on this lot
                    // and copied its static data.
                    return (this.JobData != null);
                }
                else if (this.JobData == null)
                {
                    return true;
                }
                else
                {
                    // Only create the jobs JobCreationSpec once for testing.
                    if (this.JobCreationSpec != null)
                    {
                        // The spec, and so its start time, is fixed at the first successful test;
                        // later tests reuse it even if the clock has moved on.
                        return true;
                    }
                    // Check for valid JobSpec requirements.
                    if (this.Occupation.TryCreateJobCreationSpec(this.JobId, this.Lot, out this.JobCreationSpec))
                    {
                        // Set job spec start time.
                        this.JobCreationSpec.mStartTime = SimClock.CurrentTime();
                        return true;
                    }
                    else
                    {
                        // Prevent interaction from being enabled.
                        // CreateSpecFailTooltip = Conditions not met to create this job.
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(SpawnJob.LocalizeString("CreateSpecFailTooltip", new object[0]));
                        return false;
                    }
                }
            }

            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Lot is resolved only while it is null, so once set it is reused for every later
                // test of this definition.
                if (this.Lot == null)
                {
                    this.Lot = (parameters.Target as Lot);
                    // If not a lot then try the terrain.
                    if (this.Lot == null)
                    {
                        if (parameters.Target is Terrain)
                        {
                            // A terrain target uses the lot under the clicked point.
                            this.Lot = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                        }
                        else
                        {
                            // Example is object has moved off current lot.
                            this.Lot = parameters.Target.LotCurrent;
                        }
                    }
                }
                if (CancelJob)
                {
                    // Takes the first job whose lot matches; without a match, Job, JobCreationSpec
                    // and JobData keep their earlier values.
                    if (this.Occupation.HasJobAtLot(this.Lot))
                    {
                        foreach (Job job in this.Occupation.Jobs)
                        {
                            if (job.Lot == this.Lot)
                            {
                                this.Job = job;
                                this.JobId = this.Job.Id;
                                this.JobCreationSpec = this.Job.Specification;
                                this.JobData = this.JobCreationSpec.JobStaticData;
                                break;
                            }
                        }
                    }
                }
                return base.Test(ref parameters, ref greyedOutTooltipCallback);
            }

            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
            {
                // Only for sims with occupations.
                if (actor.Occupation != null)
                {
                    // One entry per job id at the occupation's current level; ids with no static
                    // data are skipped, so the list of added entries can be empty.
                    List<JobId> jobIds = actor.Occupation.GetJobIdsForCurrentLevel();
                    foreach (JobId id in jobIds)
                    {
                        JobStaticData jobData = Occupation.GetJobStaticData(actor.Occupation.Guid, id);

                        if (jobData != null)
                        {
                            // Each entry gets its own Definition instance, so per-job state such
                            // as Lot and JobCreationSpec is not shared between entries.
                            results.Add(new InteractionObjectPair(new SpawnJob.Definition(actor.Occupation, id, jobData), target));
                        }
                    }
                }
            }
        }
    }
}
