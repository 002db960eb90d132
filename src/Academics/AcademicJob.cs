/*
 * A Job base that also owns alarms and stores a localized course name. It offers two ways to open
 * a job, and both share a timeout measured from the job's start time.
 */
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Academics
{
    public abstract class AcademicJob : Job, IAlarmOwner
    {
        protected string mLocalizedCourseName;

        public string LocalizedCourseName
        {
            get { return mLocalizedCourseName; }
            set { mLocalizedCourseName = value; }
        }
        public AcademicJob() {}
        public AcademicJob(JobCreationSpec spec) : base(spec) {}
        public override void MakeMapTagForRandomJobVisible()
        {
          MapTagEnabled = true;
          // The timeout is the hours until the start time plus the hours the job stays available;
          // a job starting in 3 hours with 2 hours available times out in 5.
          SetTimeoutAlarm(SimClock.HoursUntil(Specification.mStartTime) + Specification.mHoursAvailable);
        }
        public void ActivateJobForNPC()
        {
          // Sets bMapTagEnabled directly rather than through MapTagEnabled, then pushes the job to
          // be performed before arming the same timeout.
          bMapTagEnabled = true;
          PushPerformJob();
          SetTimeoutAlarm(SimClock.HoursUntil(Specification.mStartTime) + Specification.mHoursAvailable);
        }
    }
}
