using System.Collections.Generic;
using System.Text;

using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Interactions
{
    /// <summary>
    /// Progress stage that ends at a fixed time of day instead of after a fixed duration; progress
    /// comes from sim-clock minutes elapsed since construction.
    /// </summary>
    public class TimeOfDayStage : Stage
    {
        string mName;
        float mTotalTimeMinutes;
        bool mAlreadyCompleted = false;
        float mTimeCreatedInMinutes;
        float mTimeOfCompletion;
        bool mSelectable = true;

        StringBuilder mStringBuilder = new StringBuilder();

        public TimeOfDayStage(string name, float timeOfCompletion, float maxDurationInHours)
        {
            mName = name;

            mTimeOfCompletion = timeOfCompletion;
            // Duration is the time from now until the completion hour; for example, created at
            // 14:30 with a completion time of 17 gives 2.5 hours, so 150 minutes.
            mTotalTimeMinutes = SimClock.HoursUntil(timeOfCompletion) * 60.0f;
            mTimeCreatedInMinutes = SimClock.ElapsedTime(TimeUnit.Minutes);

            // Edge case - If a player enters a home that got unloaded while time was being skipped, all the sims will use this stage.  After the time it took
            // to arrive at the lot get removed from the duration value, these time of day stages might show 0 as the time remaining.  (The duration is 0)  When 
            // the sim tries to interact with the object the work stuff is on, they will be removed from the rabbit hole.
            if (mTotalTimeMinutes > (maxDurationInHours * 60.0f))
            {
                mAlreadyCompleted = true;
            }
        }

        protected TimeOfDayStage() { }

        public override float TotalTime()
        {
            return mTotalTimeMinutes;
        }

        // Return in Sim minutes, how much time is left in this interaction stage
        public override float TimeRemaining(InteractionInstance instance)
        {
            // For example, 150 total minutes at 0.4 complete leaves 90 minutes.
            return mTotalTimeMinutes * (1-PortionComplete(instance));
        }

        public override bool IsComplete(InteractionInstance instance)
        {
            if (mAlreadyCompleted) return true;

            float completion = PortionComplete(instance);
            // Once completion is reached the flag stays set and later calls return true without
            // reading the clock.
            mAlreadyCompleted = (completion >= 1 ? true : false);
            return mAlreadyCompleted;
        }

        public override float PortionComplete(InteractionInstance instance)
        {
            if (mAlreadyCompleted) return 1.0f;

            float elapsedTimeMinutesTemp = mTimeCreatedInMinutes;

            // A zero duration divides to infinity, or to NaN when no time has passed; NaN is not
            // >= 1, so it is returned as-is.
            float portionComplete = SimClock.ElapsedTimeInMinutes(ref elapsedTimeMinutesTemp) / mTotalTimeMinutes;

            if (portionComplete >= 1)
            {
                mAlreadyCompleted = true;
                return 1.0f;
            }
            return portionComplete;
        }

        public override void Start()
        {

        }

        /// <summary>
        /// Reuses one builder to produce "name (time)", with the completion time rounded to the
        /// nearest half hour.
        /// </summary>
        public override string Name
        {
            get
            {
                // Clearing the builder first stops text from earlier reads piling up.
                if (mStringBuilder.Length > 0)
                {
                    mStringBuilder.Remove(0, mStringBuilder.Length);
                }
                mStringBuilder.Append(mName);
                mStringBuilder.Append(" (");
                mStringBuilder.Append(SimClockUtils.GetTextNearestHalfHour(mTimeOfCompletion));
                mStringBuilder.Append(")");
                return mStringBuilder.ToString();
            }
        }

        public override bool Selectable
        {
            get
            {
                return mSelectable;
            }
        }

        public override bool VisibleProgress
        {
            get
            {
                return true;
            }
        }

        public float TimeOfCompletion
        {
            get
            {
                return mTimeOfCompletion;
            }
        }

        public void SetSelectable(bool selectable)
        {
            mSelectable = selectable;
        }

        public override ResourceKey GetIconKey()
        {
            return ResourceKey.CreatePNGKey("hud_interactions_stage_time", 0);
        }
    }
}
