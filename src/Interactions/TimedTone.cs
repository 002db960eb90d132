using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Interactions
{
    // A tone that follows how long it has been on: each update hands the subclass the sim
    // minutes since the tone began and since the last update.
    public abstract class TimedTone : Tone
    {
        private DateAndTime mBeginTime = DateAndTime.Invalid;
        private DateAndTime mLastUpdateTime = DateAndTime.Invalid;

        public override void Begin(InteractionInstance interactionInstance)
        {
            mBeginTime = SimClock.CurrentTime();
            mLastUpdateTime = mBeginTime;
            BeginTone(interactionInstance);
        }

        public override void Update(InteractionInstance interactionInstance)
        {
            float totalTime = SimClock.ElapsedTime(TimeUnit.Minutes, mBeginTime);
            float deltaTime = SimClock.ElapsedTime(TimeUnit.Minutes, mLastUpdateTime);
            mLastUpdateTime = SimClock.CurrentTime();
            OnTimePassed(interactionInstance, totalTime, deltaTime);
        }

        public virtual void BeginTone(InteractionInstance interactionInstance)
        {
        }

        public virtual void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
        {
        }
    }
}
