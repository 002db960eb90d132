/*
 * Career tone for slacking off. While active, it replaces the interaction's normal Fun change with
 * a fixed destress rate and, unless the Sim is a Professional Slacker, lowers the career's hourly
 * performance bonus. BeginCareerTone sends a slack-off event and records the delta and the applied
 * modifier, so EndCareerTone can undo both and re-enable the regular Fun delta. For School
 * careers, each time step pushes detention by the slack-off tuning, and the tone is unavailable
 * while in detention. For Medical careers, the tone excludes the watch-TV dream and reports
 * elapsed time as TV watching.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Actors;
using Sims3.UI.Hud;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Careers
{
    public class TakeItEasyTone : CareerTone
    {
        [TunableAttribute]
        private static float kPerformanceModifier = -3.0f;
        [TunableAttribute,TunableCommentAttribute("This value replaces the career's regular fun modifier per hour completley with its own")]
        private static float kTakeItEasyDestressPerHour = 30.0f;

        /// <summary>
        /// Handle from AddMotiveDelta, kept so EndCareerTone removes this exact delta.
        /// </summary>
        MotiveDelta TakeItEasyDestressDelta;
        /// <summary>
        /// Amount added to PerformanceBonusPerHour (0 for Professional Slackers); EndCareerTone
        /// subtracts it, so begin and end always balance.
        /// </summary>
        private float mPerformanceModifier;

        public class Definition : CareerToneDefinition
        {
            public Definition(string name) : base(name)
            { }

            protected override CareerTone CreateToneOverride()
            {
                return new TakeItEasyTone();
            }
        }

        public override bool Test(InteractionInstance inst, out StringDelegate reason)
        {
            reason = null;

            School schoolCareer = this.Career as School;
            if (schoolCareer != null && schoolCareer.CurentDetentionStatus == School.DetentionStatus.InDetention)
            {
                return false;
            }

            return true;
        }

        protected override void BeginCareerTone(InteractionInstance interactionInstance)
        {
            EventTracker.SendEvent(new HasGuidEvent<OccupationNames>(EventTypeId.kCareerSlackOff, Career.OwnerDescription.CreatedSim, Career));
            // The career's own Fun delta is disabled first so the added delta replaces it rather
            // than stacking; EndCareerTone re-enables it after removing the replacement.
            interactionInstance.DisableMotiveDelta(CommodityKind.Fun);
            TakeItEasyDestressDelta = interactionInstance.AddMotiveDelta(CommodityKind.Fun, kTakeItEasyDestressPerHour);

            if (!interactionInstance.InstanceActor.TraitManager.HasElement(TraitNames.ProfessionalSlacker))
            {
                mPerformanceModifier = kPerformanceModifier;
                this.Career.PerformanceBonusPerHour += mPerformanceModifier; 
            }
            else
            {
                mPerformanceModifier = 0;
            }

            if (this.Career is Medical)
            {
                // Added here and removed in EndCareerTone, so the exclusion lasts only while the
                // tone is active.
                interactionInstance.AddExcludedDream(DreamNames.watch_tv); 
            }
        }

        protected override void EndCareerTone(InteractionInstance interactionInstance)
        {
            interactionInstance.RemoveMotiveDelta(TakeItEasyDestressDelta);
            interactionInstance.EnableMotiveDelta(CommodityKind.Fun);

            this.Career.PerformanceBonusPerHour -= mPerformanceModifier;

            if (this.Career is Medical)
            {
                interactionInstance.RemoveExcludedDream(DreamNames.watch_tv);
            }
        }

        public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
        {
            if (Career is School)
            {
                School school = Career as School;
                // Runs on every time step, so detention moves by the slack-off amount once per
                // update.
                school.UpdateDetention(school.SchoolTuning.DetentionChangeSlackOff, false);
            }

            if (Career is Medical &&
                this.Career.OwnerDescription.CreatedSim != null)
            {
                // deltaTime is forwarded as the time watched; the check above keeps the event from
                // being sent without an instantiated Sim.
                EventTracker.SendEvent(new TimePassedEvent(EventTypeId.kWatchedTv,
                Career.OwnerDescription.CreatedSim, null, deltaTime));
            }
        }
    }
}
