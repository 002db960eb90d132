/*
 * Sends an academic-career Sim to a shared lecture situation. The spec constructor creates that
 * situation on the job's lot only when none exists yet, so later jobs reuse it. Going to work
 * joins it if it accepts the actor, otherwise yields nothing.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;

namespace Sims3.Gameplay.Academics
{
    public class AcademicsLecture : AcademicJob
    {
        protected override bool CanBeAutoPushed
        {
            get
            {
                return false;
            }
        }

        public AcademicsLecture()
        {
        }

        public AcademicsLecture(JobCreationSpec spec)
            : base(spec)
        {
            if (AcademicLectureSituation.Instance == null)
            {
                // The third argument is the job start time plus the available hours, for example 9
                // + 3 = 12.
                AcademicLectureSituation.Create(Lot, Actor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName, Specification.JobStaticData.JobStartTime + Specification.mHoursAvailable);
            }
        }

        public override void GetInteractionDefinitionAndTargetToGoToWork(out InteractionDefinition definition, out GameObject target)
        {
            // Both the existence check and CanJoin must pass; otherwise both out values are null.
            if (AcademicLectureSituation.Instance != null && AcademicLectureSituation.Instance.CanJoin(Actor))
            {
                definition = AttendAcademicLectureSituation.Singleton;
                target = Actor;
            }
            else
            {
                definition = null;
                target = null;
            }
        }

        protected override bool SetupTask(TaskId taskId)
        {
            // Prepares nothing, so setup always reports success.
            return true;
        }

        protected override void CleanupTask(TaskId taskId)
        {
        }
    }
}
