/*
 * Career tone that runs for a fixed time and then invokes a completion callback. The Definition
 * holds the callback and a duration in hours and hands both to each tone it creates. OnTimePassed
 * compares total time in minutes with that duration; once it is exceeded, it resets the time
 * counter, calls the callback with the career and clears the tone. The tone is not offered at
 * career level 10, and Test always passes.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Careers
{
    public class TakeARiskTone : CareerTone
    {
        public delegate void CompleteDelegate(Career c);
        public TakeARiskTone.CompleteDelegate mOnCompleteDelegate;

        /// <summary>
        /// Duration in hours; OnTimePassed multiplies it by 60 to compare against totalTime in
        /// minutes.
        /// </summary>
        public float mDurationHours;

        protected TakeARiskTone(TakeARiskTone.CompleteDelegate del, float durationToComplete) 
        {
            mOnCompleteDelegate = del;
            mDurationHours = durationToComplete;
        }

        /// <summary>
        /// Leaves the callback null and the duration 0; OnTimePassed calls the callback, so tones
        /// that run are expected to come from the Definition.
        /// </summary>
        protected TakeARiskTone() { }

        public class Definition : CareerToneDefinition
        {
            TakeARiskTone.CompleteDelegate mTheDelegate;
            float mDuration;

            public Definition(string name, TakeARiskTone.CompleteDelegate del, float durationToCompleteHours) : base(name)
            {
                mTheDelegate = del;
                mDuration = durationToCompleteHours;

            }

            protected override CareerTone CreateToneOverride()
            {
                return new TakeARiskTone(mTheDelegate, mDuration);
            }
        }

        public override bool ShouldAddTone(Career career)
        {
            if (career.CurLevel.Level == 10)
            {
                return false;
            }

            return base.ShouldAddTone(career);
        }

        public override bool Test(InteractionInstance inst, out StringDelegate reason)
        {
            reason = null;
            return true;
        }

        public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
        {
            //Convert duration into minutes.
            if (totalTime > mDurationHours * 60)
            {
                // With a 2-hour duration this fires once totalTime passes 120. Zeroing the
                // inherited time counter restarts the count before the callback runs.
                mTotalTime = 0;
                mOnCompleteDelegate(Career);
                //kick back to regular
                interactionInstance.CurrentTone = null;
            }

        }
    }
}
