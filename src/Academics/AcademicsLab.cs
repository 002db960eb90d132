/*
 * Gives an academic career a job whose hours are spent in one shared lab situation instead of a
 * per-task situation. It also defines two small data holders. The first spec-based job to be
 * constructed creates that situation if none exists. Going to work then becomes joining it through
 * AttendAcademicLabSituation, or nothing if the actor cannot join.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;

using Diag = System.Diagnostics;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Academics
{
    /// <summary>
    /// Setup and cleanup hooks are no-ops because all the work lives in the shared
    /// AcademicLabSituation.Instance.
    /// </summary>
    public class AcademicsLab : AcademicJob
    {

        /// <summary>
        /// This constructor does not touch the situation; only the spec-based constructor below can
        /// create it.
        /// </summary>
        public AcademicsLab()
        {
        }

        public AcademicsLab(JobCreationSpec spec)
            : base(spec)
        {

            // Later jobs find Instance already set and reuse it. The end time is the job start
            // hour plus mHoursAvailable, so a start of 10 with 3 hours available gives 13. This
            // dereferences Actor.OccupationAsAcademicCareer, so the actor must already hold an
            // academic career when the spec is applied.
            if (AcademicLabSituation.Instance == null)
            {
                // Odd place to create it, but being safe.
                AcademicLabSituation.Create(Lot, Actor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName, Specification.JobStaticData.JobStartTime + Specification.mHoursAvailable);
            }
        }

        /// <summary>
        /// Returning false opts this job out of auto-pushing.
        /// </summary>
        protected override bool CanBeAutoPushed
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Both out parameters are always assigned. With no situation, or when CanJoin rejects the
        /// actor, both are null and the caller has nothing to push.
        /// </summary>
        public override void GetInteractionDefinitionAndTargetToGoToWork(out InteractionDefinition definition, out GameObject target)
        {
            if (null != AcademicLabSituation.Instance && AcademicLabSituation.Instance.CanJoin(Actor))
            {
                definition = AttendAcademicLabSituation.Singleton;
                // Attending is pushed on the actor itself, not on the lot or another object.
                target = Actor;
            }
            else
            {
                definition = null;
                target = null;
            }
        }

        // No special setup needed for us here, we handled it in our constructor
        protected override bool SetupTask(TaskId taskId)
        {
            return true;
        }

        // No cleanup needed for our special situation, as we don't start a special
        // situation per-task like many other careers do.
        protected override void CleanupTask(TaskId taskId)
        {
        }

    }    
    /// <summary>
    /// Helper struct used to package enrollment info
    /// </summary>
    public struct EnrollmentData
    {
        public AcademicDegreeNames AcademicDegreeName
        {
            get
            {
                return this.mAcademicDegreeName;
            }
            set
            {
                this.mAcademicDegreeName = value;
            }
        }
        AcademicDegreeNames mAcademicDegreeName;


        /// <summary>
        /// Unsigned, so a course load can never be negative; no upper bound is checked.
        /// </summary>
        public uint CourseLoad
        {
            get
            {
                return this.mCourseLoad;
            }
            set
            {
                this.mCourseLoad = value;
            }
        }
        uint mCourseLoad;
    }

    /// <summary>
    /// Persistable pair of an unsigned sub score and a signed scholarship amount; neither setter
    /// validates its range.
    /// </summary>
    [Persistable]
    public class SUATData
    {
        public uint SubScore
        {
            get
            {
                return mSubScore;
            }
            set
            {
                mSubScore = value;
            }
        }
        uint mSubScore;

        public int Scholarship
        {
            get
            {
                return mScholarship;
            }
            set
            {
                mScholarship = value;
            }
        }

        int mScholarship;

    }
}
