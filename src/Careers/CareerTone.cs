/*
 * Gives career-specific tones a shared game-minute timer. Begin binds the tone to a career,
 * falling back to the actor's occupation when none is set, then resets the timer and records
 * itself as that career's last tone. Each Update adds the minutes since the previous update and
 * passes the running total and the step to OnTimePassed. Subclasses react through the protected
 * hooks. CareerToneDefinition keeps a tone name and builds tones through a subclass factory.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Careers
{
    [Persistable]
    public abstract class CareerTone : Tone
    {
        private Career mCareer;
        /// <summary>
        /// Begin sets this before timing starts, and each Update measures the elapsed minutes from
        /// it.
        /// </summary>
        private DateAndTime mLastUpdateTime = DateAndTime.Invalid;
        protected float mTotalTime;

        public Career Career
        {
            get { return mCareer; }
            set { mCareer = value; }
        }

        public override string Name()
        {
            // The key comes from the runtime class name, so a subclass named X reads
            // "Gameplay/Careers/X:Name", and renaming it changes the key.
            return Localization.LocalizeString("Gameplay/Careers/" + this.GetType().Name + ":Name");
        }

        public override string Description()
        {
            return Localization.LocalizeString("Gameplay/Careers/" + this.GetType().Name + ":" + sDescriptionKey);
        }

        public virtual bool ShouldAddTone(Career career)
        {
            // The career is stored even when it is null, so Begin then falls back to the actor's
            // occupation.
            mCareer = career;
            return career != null;
        }

        public override bool Test(InteractionInstance ii, out StringDelegate reason)
        {
            reason = null;
            return true;
        }

        public override void Begin(InteractionInstance interactionInstance)
        {
            if (mCareer == null && interactionInstance.InstanceActor != null)
            {
                mCareer = interactionInstance.InstanceActor.Occupation as Career;
            }
            mTotalTime = 0f;
            mLastUpdateTime = SimClock.CurrentTime();
            if (mCareer != null)
            {
                mCareer.LastTone = this;
            }
            BeginCareerTone(interactionInstance);
        }

        public override void End(InteractionInstance interactionInstance, Tone newTone)
        {
            EndCareerTone(interactionInstance);
        }

        public override void Update(InteractionInstance interactionInstance)
        {
            // Example: a previous update at 10:00 and a call at 10:05 give a deltaTime of 5, which
            // is added to mTotalTime.
            float deltaTime = SimClock.ElapsedTime(TimeUnit.Minutes, mLastUpdateTime);
            mLastUpdateTime = SimClock.CurrentTime();
            mTotalTime += deltaTime;
            OnTimePassed(interactionInstance, mTotalTime, deltaTime);
        }

        public virtual void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
        {
        }

        protected virtual void BeginCareerTone(InteractionInstance interactionInstance)
        {
        }

        protected virtual void EndCareerTone(InteractionInstance interactionInstance)
        {
        }
    }

    public abstract class CareerToneDefinition
    {
        private string mToneName;

        protected CareerToneDefinition(string toneName)
        {
            mToneName = toneName;
        }

        public string ToneName
        {
            get { return mToneName; }
        }

        /// <summary>
        /// Each call returns whatever the subclass factory builds.
        /// </summary>
        public CareerTone CreateTone()
        {
            return CreateToneOverride();
        }

        protected abstract CareerTone CreateToneOverride();
    }
}
