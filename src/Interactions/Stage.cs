/*
 * Reports progress for one step of an interaction. The Stage overloads that take
 * IInteractionInstance cast the argument and forward it to the abstract InteractionInstance
 * versions. SimpleStage gets a completion fraction from a delegate it is given. It keeps the last
 * fraction and a completed flag, works out remaining time as total minutes times (1 - fraction),
 * and can add an estimated finish time to its name. TimedStage supplies its own delegate driven by
 * the sim clock. Start sets a tick deadline, Pause saves the ticks left, and ResetCompletionTime
 * moves both. mTotalTime is kept in minutes while mTimeLeft and mCompletionTime are in ticks.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.UI.Hud;
using System.Text;

namespace Sims3.Gameplay.Interactions
{
    [Persistable]
    public abstract class Stage : IStage
    {
        #region IStage Members

        public abstract float TotalTime();

        public abstract float TimeRemaining(InteractionInstance instance);

        public float TimeRemaining(IInteractionInstance instance)
        {
            // If the instance is not an InteractionInstance, the as cast passes null to the
            // abstract overload.
            return TimeRemaining(instance as InteractionInstance);
        }

        public abstract bool IsComplete(InteractionInstance instance);

        public bool IsComplete(IInteractionInstance instance)
        {
            return IsComplete(instance as InteractionInstance);
        }

        public abstract float PortionComplete(InteractionInstance instance);

        public float PortionComplete(IInteractionInstance instance)
        {
            return PortionComplete(instance as InteractionInstance);
        }

        public abstract void Start();

        public abstract string Name { get; }

        public abstract bool Selectable
        {
            get;
        }

        public abstract bool VisibleProgress
        {
            get;
        }

        public virtual ResourceKey GetIconKey()
        {
            // Stages have no icon by default; TimedStage overrides this to return a PNG key.
            return ResourceKey.kInvalidResourceKey;
        }

        #endregion
    }

    // base class for creating stages with arbitrary progress functions
    public class SimpleStage : Stage
    {
        // returns the completion fraction (0-1) for a particular instance
        public delegate float CompletionTest(InteractionInstance instance);

        // time that it takes to complete this stage
        protected float mTotalTime;

        // function that tracks our completion
        protected CompletionTest mCompletionTest;

        // name of the stage
        protected string mName;

        // show the completion time
        bool mShowCompletionTime = false;
        /// <summary>
        /// The fraction from the most recent PortionComplete call; Name reads it to estimate the
        /// finish time, and IsComplete never updates it.
        /// </summary>
        float mCompletionFraction = 0;

        protected bool mSelectable;
        bool mVisibleProgress;

        /// <summary>
        /// Set by both IsComplete and PortionComplete; while true, PortionComplete returns 1
        /// without calling the delegate.
        /// </summary>
        public bool mAlreadyCompleted = false;

        private StringBuilder mStringBuilder = new StringBuilder();

        public SimpleStage(string name, float timeToCompletion, CompletionTest completionTest, bool showCompletionTime, bool selectable, bool visibleProgress)
        {
            mName = name;
            mTotalTime = timeToCompletion;
            mCompletionTest = completionTest;
            mShowCompletionTime = showCompletionTime;
            mCompletionFraction = 0;
            mSelectable = selectable;
            mVisibleProgress = visibleProgress;
        }

        protected SimpleStage() { }

        public override bool IsComplete(InteractionInstance instance)
        {
            float result = mCompletionTest(instance);
            // The delegate runs on every call and its result overwrites the flag, so this can
            // clear a completion as well as set one.
            mAlreadyCompleted = result >= 1.0f;

            return mAlreadyCompleted;
        }


        public override float PortionComplete(InteractionInstance instance)
        {
            if (mAlreadyCompleted)
            {
                return 1.0f;
            }

            mCompletionFraction = mCompletionTest(instance);
            mAlreadyCompleted = mCompletionFraction >= 1;

            return mCompletionFraction;
        }

        public override float TimeRemaining(InteractionInstance instance)
        {
            return mTotalTime * (1.0f - PortionComplete(instance));
        }

        public override float TotalTime()
        {
            return mTotalTime;
        }

        public override void Start()
        {
        }

        public override string Name
        {
            get
            {
                if (mShowCompletionTime)
                {
                    // One builder is reused for every read, so it is emptied first to avoid
                    // stacking up earlier text.
                    if (mStringBuilder.Length > 0)
                    {
                        mStringBuilder.Remove(0, mStringBuilder.Length);
                    }

                    mStringBuilder.Append(mName);
                    mStringBuilder.Append(" (");
                    // The remaining minutes become hours and are added to the current hour of day,
                    // with the fraction capped at 1 so the remainder is never negative. For
                    // example, at hour 14.0 with 90 total minutes and fraction 0.5, the value is
                    // 14 + 45/60 = 14.75 before rounding to the nearest half hour.
                    mStringBuilder.Append(
                        SimClockUtils.GetTextNearestHalfHour(SimClock.HoursPassedOfDay +
                        (mTotalTime * (1.0f - Math.Min(1, mCompletionFraction))) / 60.0f)
                    );
                    mStringBuilder.Append(")");

                    return mStringBuilder.ToString();
                }
                else
                {
                    return mName;
                }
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
                return mVisibleProgress;
            }
        }
    }

    // Class for simple time-based stages

    public class TimedStage : SimpleStage
    {
        // Set to false whenever this isn't an active stage
        protected bool mbTimerActive = false;

        // Time remaining on the stage, in ticks
        protected float mTimeLeft;

        // The game time stamp when this stage will complete,
        // used when mbTimerActive is true
        protected long mCompletionTime;

        public TimedStage(string name, float timeToCompletion, bool showCompletionTime, bool selectable, bool visibleProgress)
            : base(name, timeToCompletion, null, showCompletionTime, selectable, visibleProgress)
        {
            // Remaining time is held in ticks, unlike mTotalTime, which stays in minutes.
            mTimeLeft = SimClock.ConvertToTicks(timeToCompletion, TimeUnit.Minutes);
            // The delegate is assigned here because an instance method cannot be referenced in the
            // base constructor call; it ignores its instance argument.
            mCompletionTest = new CompletionTest(CompletionFraction);
        }

        public TimedStage(string name, float timeToCompletion, float percentageAlreadyDone, bool showCompletionTime,
			bool selectable, bool visibleProgress)
            : base(name, timeToCompletion, null, showCompletionTime, selectable, visibleProgress)
        {
            // Only the part not yet done is left on the timer: 60 minutes at 0.25 done starts with
            // 45 minutes' worth of ticks.
            mTimeLeft = SimClock.ConvertToTicks(timeToCompletion * (1.0f-percentageAlreadyDone), TimeUnit.Minutes);
            mCompletionTest = new CompletionTest(CompletionFraction);
        }

        // A stage that shows its progress and can be picked, without showing the time left.
        public TimedStage(string name, float timeToCompletion)
            : this(name, timeToCompletion, false, true, true)
        {
        }

        protected TimedStage() { }

        public override void Start()
        {
            if (!mbTimerActive)
            {
                mbTimerActive = true;
                // The guard means a repeated Start does not move the deadline; the deadline is
                // always now plus the stored ticks left.
                mCompletionTime = SimClock.CurrentTime().Ticks + (long)mTimeLeft;
            }
        }

        public void Pause()
        {
            if (mbTimerActive)
            {
                // The ticks left are saved, clamped at zero, so a later Start continues from the
                // same point.
                mTimeLeft = Math.Max(mCompletionTime - SimClock.CurrentTime().Ticks, 0L);
            }
            mbTimerActive = false;
        }

        public override ResourceKey GetIconKey()
        {
            return ResourceKey.CreatePNGKey("hud_interactions_stage_time", 0);
        }

        private float CompletionFraction(InteractionInstance instance)
        {
            if (mbTimerActive)
            {
                // While running, the ticks left are recomputed from the deadline; while paused,
                // the saved value is used.
                mTimeLeft = Math.Max(mCompletionTime - SimClock.CurrentTime().Ticks, 0L);
            }

            float completionFraction = 1;

            // A zero total time counts as fully complete and also avoids dividing by zero.
            if (mTotalTime != 0)
            {
                // With 60 total minutes and 15 minutes' worth of ticks left, the result is 1 -
                // 0.25 = 0.75.
                completionFraction = 1.0f - (mTimeLeft / SimClock.ConvertToTicks(mTotalTime, TimeUnit.Minutes));
            }
	            return completionFraction;
        }

        public void ResetCompletionTime(float newCompletionTime)
        {
            // Only the difference is added, so time already spent still counts: changing 60 to 90
            // minutes adds 30 minutes of ticks to the time left.
            float diffTime = newCompletionTime - mTotalTime;
            mTotalTime = newCompletionTime;

            mTimeLeft += SimClock.ConvertToTicks(diffTime, TimeUnit.Minutes);
            // The deadline is rebuilt from now plus the adjusted ticks left, and this happens even
            // when the timer is paused.
            mCompletionTime = SimClock.CurrentTime().Ticks + (long)mTimeLeft;
        }
    }
}
