/*
 * Base for stages whose progress is a signed distance to a goal, which subclasses supply through
 * CurrentDelta. Direction normalises signs: the delta is flipped for Negative stages so a positive
 * value always means work remains, and the rate is flipped for Positive stages so a finite
 * estimate needs a stored rate below zero. Subclasses call ComputeInitialDelta after setting their
 * own fields to fix the baseline. IsComplete, PortionComplete and TimeRemaining each latch
 * completion as soon as the normalised delta reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Interactions
{
    public abstract class DeltaStage : Stage
    {
        public enum Direction
        {
            Positive,   // e.g. skill gain or commodity gain
            Negative    // constant until one or more buffs go away
        }

        protected string mName;
        private bool mShowCompletionTime;
        protected bool mSelectable;
        private bool mVisibleProgress;

        protected bool mAlreadyCompleted;
        private float mCompletionFraction;

        private float mInitialDelta;
        private float mEstimatedRateOfChange;
        private float mEstimatedTotalTime;
        private DateAndTime mInitialTime;
        protected readonly Direction mDirection;

        StringBuilder mStringBuilder = new StringBuilder();

        protected abstract float CurrentDelta(Sim actor);

        public DeltaStage(string name, Sim actor, float estimatedRateOfChange, Direction direction, bool showCompletionTime,
            bool selectable, bool visibleProgress)
        {
            mName = name;
            mShowCompletionTime = showCompletionTime;
            mSelectable = selectable;
            mVisibleProgress = visibleProgress;
            mInitialTime = SimClock.CurrentTime();
            mDirection = direction;
            // Stores the rate with its sign flipped for Positive stages; ExpectedRateOfChange
            // flips it back, so callers see the value they passed.
            mEstimatedRateOfChange = estimatedRateOfChange * RateMultiplier();
        }

        protected DeltaStage()
        {
        }

        public void ResetEstimatedRateOfChange(float rateOfChange, Sim actor)
        {
            mEstimatedRateOfChange = rateOfChange * RateMultiplier();
            float remaining = TimeRemaining(actor);
            // A negative remaining time means there is no estimate, kept as -1. Otherwise the
            // total is the minutes spent since construction plus the new remaining time. Calling
            // TimeRemaining here may itself latch completion.
            mEstimatedTotalTime = (remaining < 0.0f) ? -1.0f :
                SimClock.ConvertFromTicks(SimClock.CurrentTicks - mInitialTime.Ticks, TimeUnit.Minutes) + remaining;
        }

        public override bool IsComplete(InteractionInstance instance)
        {
            if (mAlreadyCompleted)
            {
                return true;
            }
            float delta = CurrentDelta(instance.InstanceActor) * DeltaMultiplier();
            if (delta <= 0.0f)
            {
                mAlreadyCompleted = true;
                mCompletionFraction = 1.0f;
            }
            return mAlreadyCompleted;
        }

        public override float PortionComplete(InteractionInstance instance)
        {
            if (mAlreadyCompleted)
            {
                return 1.0f;
            }
            float delta = CurrentDelta(instance.InstanceActor) * DeltaMultiplier();

            if (delta <= 0.0f)
            {
                mAlreadyCompleted = true;
                mCompletionFraction = 1.0f;
            }
            else if (delta > mInitialDelta)
            {
                // Interactions will be put on hold, or chains given a different way to continue eventually.
                mCompletionFraction = 0.0f;
            }
            else
            {
                // Fraction of the starting distance covered: initial 40 and current 10 give (40 -
                // 10) / 40 = 0.75. Any positive delta above a zero baseline takes the branch
                // above, so this line never divides by zero.
                mCompletionFraction = (mInitialDelta - delta) / mInitialDelta;
            }
            return mCompletionFraction;
        }

        public override float TimeRemaining(InteractionInstance instance)
        {
            return TimeRemaining(instance.InstanceActor);
        }

        private float TimeRemaining(Sim actor)
        {
            if (mAlreadyCompleted)
            {
                return 0.0f;
            }

            float delta = CurrentDelta(actor) * DeltaMultiplier();

            if (delta <= 0.0f)
            {
                mAlreadyCompleted = true;
                mCompletionFraction = 1.0f;
                return 0.0f;
            }

            // A non-negative stored rate cannot close the gap, so -1 signals that no estimate
            // exists.
            if (mEstimatedRateOfChange >= 0.0f)
            {
                return -1.0f;
            }
            // Converts to minutes: a Positive stage given rate 10 stores -10, and a delta of 30
            // gives -60 * 30 / -10 = 180.
            return -60.0f * delta / mEstimatedRateOfChange;
        }

        public override float TotalTime()
        {
            return mEstimatedTotalTime;
        }

        protected void ComputeInitialDelta(Sim actor)
        {
            mInitialDelta = CurrentDelta(actor) * DeltaMultiplier();
            // Nothing left to do gives a zero baseline and zero total time; an unusable rate gives
            // -1, which Name treats as no estimate.
            if (mInitialDelta <= 0.0f) 
            {
                mInitialDelta = 0.0f;
                mEstimatedTotalTime = 0.0f;
            }
            else if (mEstimatedRateOfChange >= 0.0f)
            {
                mEstimatedTotalTime = -1.0f;
            }
            else
            {
                mEstimatedTotalTime = -60.0f * mInitialDelta / mEstimatedRateOfChange;
            }
        }

        protected virtual void UpdateInInteractionQueue(InteractionInstance instance)
        {
            // Re-baselines only while the interaction has not yet entered, so a queued stage
            // measures from the Sim's latest state rather than from when it was built.
            if (!instance.StandardEntryCalled)
            {
                ComputeInitialDelta(instance.InstanceActor);
            }
        }

		public override void Start()
		{
		}

        public override string Name
        {
            get
            {
                // The finish time is the current hour of day plus the unfinished share of the
                // total in hours, formatted by GetTextNearestHalfHour. At 14.0 with a 120-minute
                // total half done, 14 + 60 / 60 gives 15. The builder is reused, so it is cleared
                // first.
                if (mShowCompletionTime && mEstimatedTotalTime >= 0.0f)
                {
                    if (mStringBuilder.Length > 0)
                    {
                        mStringBuilder.Remove(0, mStringBuilder.Length);
                    }

                    mStringBuilder.Append(mName);
                    mStringBuilder.Append(" (");
                    mStringBuilder.Append(SimClockUtils.GetTextNearestHalfHour(SimClock.HoursPassedOfDay +
                        (mEstimatedTotalTime * (1.0f - Math.Min(1.0f, mCompletionFraction)) / 60.0f)));
                    mStringBuilder.Append(")");
                    return mStringBuilder.ToString();
                }
                return mName;
            }
        }

        public override bool Selectable
        {
            get { return mSelectable; }
        }

        public override bool VisibleProgress
        {
            get { return mVisibleProgress; }
        }

        public float ExpectedRateOfChange
        {
            get { return mEstimatedRateOfChange * RateMultiplier(); }
        }

        private float DeltaMultiplier()
        {
            return (mDirection == Direction.Positive) ? 1.0f : -1.0f;
        }

        private float RateMultiplier()
        {
            return (mDirection == Direction.Positive) ? -1.0f : 1.0f;
        }
    }
}
