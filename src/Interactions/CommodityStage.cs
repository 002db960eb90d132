/*
 * Tracks a motive filling toward its maximum at a fixed gain rate, without letting the stage be
 * shorter than a minimum time. The total is fixed when the stage is built and again on Start,
 * using whichever of fill time and minimum is larger. A flag records which one won, so time
 * remaining, completion and progress all follow the same measure. Completion latches once reached.
 */
using System;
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
    public class CommodityStage : Stage
    {
        private CommodityKind mKind;
        private Sim mActor;
        private string mInteractionName;
        private float mGainRate;
        private float mMinStageTime;
        private float mTotalTime;
        private DateAndTime mStartingTime;
        private bool mComplete;
        private bool mUseMinTime;
        private bool mStarted;

        protected CommodityStage()
        {
        }

        public CommodityStage(Sim actor, CommodityKind kind, string name, float gainRate, float minStageTime)
        {
            mActor = actor;
            mKind = kind;
            mInteractionName = name;
            mGainRate = gainRate;
            mMinStageTime = minStageTime;
            mStartingTime = SimClock.CurrentTime();
            CalculateAndSetTotalTime();
        }

        /// <summary>
        /// Chooses the longer of fill time and minimum: with fill 30 and minimum 60 the stage uses
        /// 60 and counts elapsed minutes. A total of zero or less becomes 1, so PortionComplete
        /// never divides by zero.
        /// </summary>
        private void CalculateAndSetTotalTime()
        {
            float temp = CalculateTimeUntilMax();
            if (temp >= mMinStageTime)
            {
                mTotalTime = temp;
                mUseMinTime = false;
            }
            else
            {
                mTotalTime = mMinStageTime;
                mUseMinTime = true;
            }
            if (mTotalTime <= 0.0f)
            {
                mTotalTime = 1.0f;
            }
        }

        private float CalculateTimeUntilMax()
        {
            float currentValue = mActor.Motives.GetValue(mKind);
            // Multiplying by 60 gives minutes, the unit the minimum time is compared in: maximum
            // 100, current 40 and rate 30 give 60 / 30 * 60 = 120. This is recomputed live, so it
            // rises again if the motive falls.
            float timeUntilMax = (mActor.Motives.GetMax(mKind) - currentValue) / mGainRate * 60.0f;
            return timeUntilMax;
        }

        private float CalculateMinStageTimeRemaining()
        {
            if (mStarted)
            {
                // Before Start nothing has elapsed; afterwards the remainder is clamped at zero.
                float elapsedTime = SimClock.ElapsedTime(TimeUnit.Minutes, mStartingTime);
                return Math.Max(mMinStageTime - elapsedTime, 0.0f);
            }
            return mMinStageTime;
        }

        public override string Name
        {
            get { return mInteractionName; }
        }

        public override bool Selectable
        {
            get { return false;}
        }

        public override bool VisibleProgress
        {
            get { return true; }
	    }

        public override float TotalTime()
        {
            return mTotalTime;
        }

        public override float TimeRemaining(InteractionInstance instance)
        {
            if (mUseMinTime)
            {
                return CalculateMinStageTimeRemaining();
            }
            else
            {
                return CalculateTimeUntilMax();
            }
        }

        public override bool IsComplete(InteractionInstance instance)
        {
            if (mComplete)
            {
                return true;
            }
            mComplete = (TimeRemaining(instance) <= 0.0f);
            return mComplete;
        }

        public override float PortionComplete(InteractionInstance instance)
        {
            if (mComplete)
            {
                return 1.0f;
            }
            // With total 120 and 30 remaining this gives 0.75. The result is not clamped, so a
            // motive falling after the total was fixed can make it negative.
            return (mTotalTime - TimeRemaining(instance)) / mTotalTime;
        }

        public override void Start()
        {
            // Recomputes the total because the motive may have changed while the interaction
            // waited, then restarts the clock that the minimum time counts from.
            CalculateAndSetTotalTime();
            mStartingTime = SimClock.CurrentTime();
            mStarted = true;
        }
    }
}
