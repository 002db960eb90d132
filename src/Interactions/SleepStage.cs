/*
 * Tracks sleep until energy is full, plus an optional oversleep when full energy would come only a
 * little before the Sim's wakeup time. The expected total is computed at construction and again on
 * each check while the interaction is queued. Once the interaction has entered, progress is
 * elapsed minutes over that total. When energy reaches its maximum with oversleep time still
 * pending, the interaction's stage list is replaced by a single timed stage that continues from
 * the share already slept.
 */
using System;
using System.Collections.Generic;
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
using Sims3.Gameplay.TuningValues;


namespace Sims3.Gameplay.Interactions
{
    public class SleepStage : SimpleStage
    {
        private float mRealTotalTime;
        private float mExpectedRateOfChange;
        private DateAndTime mInteractionStartTime;
        private bool mInteractionStartTimeSet;
        private Sim mActor;

        protected SleepStage()
        {
        }

        [Tunable, TunableComment("Range;  Sim hours.  Description:  Number of Sim hours before wakeup time at which a Sim will " +
            "oversleep, even if fully rested.  Say wakeup time is 6a.m. and the Sim is at full energy at 2am.  Then if this tunable is set to 4, the Sim will oversleep.")]
        private static float kHoursBeforeWakeupTimeToOversleep = 4.0f;

        [Tunable]
        [TunableComment("Range: 0.0f to 24.0f.  Description:  If a Sim is able to oversleep, it will attempt to oversleep by the amount specified by this variable (in terms of Sim hours).")]
        public static float kOversleepAmountInHours = 2.0f;

        public SleepStage(string name, Sim actor, float expectedRateOfChange, bool showCompletionTime,
            bool selectable, bool visibleProgress)
            : base(name, float.MaxValue, null, showCompletionTime, selectable, visibleProgress)
        {
            mExpectedRateOfChange = expectedRateOfChange;
            mActor = actor;
            mCompletionTest = new CompletionTest(CompletionFraction);
            UpdateOversleepTime();
        }

        public void UpdateOversleepTime()
        {
            if (mExpectedRateOfChange > 0)
            {
                float timeToMax = mActor.Motives.GetMax(CommodityKind.Energy) - mActor.Motives.GetValue(CommodityKind.Energy);
                // Hours until energy is full at the expected rate, compared directly with
                // HoursUntilWakeupTime below; mTotalTime holds the same span times 60.
                mRealTotalTime = timeToMax / mExpectedRateOfChange;
                mTotalTime = 60.0f * mRealTotalTime;

                // Oversleeps only when wakeup comes after full energy, but by less than the
                // tunable window. Waking in 6 hours with energy full in 3 leaves a gap of 3, under
                // the default 4, so the smaller of the oversleep amount and that gap, here 2, is
                // added.
                if (mActor.HoursUntilWakeupTime > mRealTotalTime &&
                    mActor.HoursUntilWakeupTime - mRealTotalTime < kHoursBeforeWakeupTimeToOversleep)
                {
                    float timeToOversleepHours;
                    if (mActor.TraitManager.HasAnyElement(new TraitNames[] { TraitNames.CouchPotato, TraitNames.HeavySleeper }))
                    {
                        timeToOversleepHours = TraitTuning.CouchPotatoTraitOversleepAmountInHours;
                    }
                    else
                    {
                        timeToOversleepHours = kOversleepAmountInHours;
                    }

                    float overSleepMinutes = Math.Min(timeToOversleepHours, mActor.HoursUntilWakeupTime - mRealTotalTime);
                    mTotalTime += overSleepMinutes;
                }
            }
            else
            {
                // A rate of zero or less can never fill energy, so the stage completes at once.
                mAlreadyCompleted = true;
            }
        }

        protected float CompletionFraction(InteractionInstance instance)
        {
            // While still queued, keep the estimate current and report no progress.
            if (!instance.StandardEntryCalled)
            {
                UpdateOversleepTime();
                return 0.0f;
            }

            // The progress clock starts at the first check after entry, not at construction.
            if (!mInteractionStartTimeSet)
            {
                mInteractionStartTimeSet = true;
                mInteractionStartTime = SimClock.CurrentTime();
            }

            bool actorEnergyAtMax = instance.InstanceActor.Motives.IsMax(CommodityKind.Energy);
            if (actorEnergyAtMax)
            {
                // Switches only if this stage is active and more than 0.25 of the total lies
                // beyond the time needed to fill energy. The new timed stage becomes the only
                // stage, is started and made active, the interaction drops to autonomous priority,
                // and the queue is told it changed.
                if (instance.StandardEntryCalled && instance.ActiveStage == this && mTotalTime - mRealTotalTime * 60.0f > 0.25f)
                {
                    // Actor energy is at max, change this stage to oversleep stage
                    TimedStage overSleep = new TimedStage(Localization.LocalizeString("Gameplay/Objects/Beds/BedSleep:SleepStage"),
                        mTotalTime * 60.0f, mRealTotalTime * 60.0f / mTotalTime, false, true, true);
                    instance.Stages = new List<Stage>(new Stage[] { overSleep });
                    overSleep.Start();
                    instance.ActiveStage = overSleep;
                    instance.SetPriority(InteractionPriorityLevel.Autonomous);
                    if (instance.InstanceActor.InteractionQueue != null)
                    {
                        instance.InstanceActor.InteractionQueue.FireQueueChanged();
                    }
                }
                return 1.0f;
            }
            else
            {
                // Not clamped, so progress can pass 1 if sleep runs past the estimate before
                // energy is full.
                return SimClock.ElapsedTime(TimeUnit.Minutes, mInteractionStartTime) / mTotalTime;
            }
        }

        public override ResourceKey GetIconKey()
        {
            return ResourceKey.CreatePNGKey("hud_interactions_stage_time", 0);
        }
    }
}
