/*
 * Career tone for working hard. It raises the career's hourly performance bonus by a fixed amount
 * and adds a negative Fun (stress) delta, which Workaholics receive scaled down. Test refuses the
 * tone in three cases: during school detention, when Fun is below the overworked limit or the
 * Overworked buff is present, or when mood is below the mood limit. When Fun or mood blocks it,
 * Test returns a localized reason callback. OnTimePassed adds the Overworked buff and ends the
 * tone once Fun drops below the limit. It also sends a crunch event for game developer careers and
 * moves school detention by the work-hard tuning.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Careers
{
    public class WorkHardTone : CareerTone
    {
        [TunableAttribute]
        private static float kPerformanceModifier = 5.0f;
        [TunableAttribute, TunableCommentAttribute("This value is additive.  It will be combined with the regular job's stress level")]
        private static float kWorkHardStressPerSimHour = -50.0f;
        [TunableAttribute,TunableCommentAttribute("Range: Motive value.  Description:  Fun/Stress motive value below which the Sim gets overworked.  If a Sim has the overworked buff, he/she cannot select the 'work hard' tone.  Should be higher than the stress limit.")]
        private static float kOverworkedStressLimit = -50.0f;
        [TunableCommentAttribute("Range: Mood value.  Description:  Minimum amount of mood for a Sim to select this tone."), TunableAttribute]
        private static float kWorkHardMoodLimit = -50.0f;
        [TunableAttribute]
        private static float kWorkaholicTraitStressMultiplier = 0.1f;

        /// <summary>
        /// Delta handle created in BeginCareerTone and removed in EndCareerTone.
        /// </summary>
        MotiveDelta mWorkHardStressDelta;

        public class Definition : CareerToneDefinition
        {
            public Definition(string name) : base(name)
            { }

            protected override CareerTone CreateToneOverride()
            {
                return new WorkHardTone();
            }
        }
        #region StringDelegates - These delegate them multicast, so make reusable ones static

        /// <summary>
        /// Casts the actor to Sim for the gender flag and name token, so the interaction's actor
        /// must be a Sim when the reason is shown.
        /// </summary>
        static StringDelegate kTooStressedReasonCallback = new StringDelegate((IInteractionInstance ii) =>
        {
            return Localization.LocalizeString((ii.IInstanceActor as Sim).IsFemale, "Gameplay/Careers/WorkHardTone:TooStressed",
                                               (ii.IInstanceActor as Sim));
        });

        static StringDelegate kTooUnhappyReasonCallback = new StringDelegate((IInteractionInstance ii) =>
        {
            return Localization.LocalizeString((ii.IInstanceActor as Sim).IsFemale, "Gameplay/Careers/WorkHardTone:TooUnhappy",
                                                   (ii.IInstanceActor as Sim));
        });

        #endregion

        public override bool Test(InteractionInstance inst, out StringDelegate reason)
        {
            reason = null;

            School schoolCareer = this.Career as School;
            if (schoolCareer != null && schoolCareer.CurentDetentionStatus == School.DetentionStatus.InDetention)
            {
                return false;
            }

            // Sims cannot use this tone if they're overworked or below happy.
            if (inst.InstanceActor.Motives.GetValue(CommodityKind.Fun) < kOverworkedStressLimit || inst.InstanceActor.BuffManager.HasElement(BuffNames.Overworked))
            {
                // Stress is checked before mood, so a Sim who is both overworked and too unhappy
                // gets this reason.
                reason = kTooStressedReasonCallback;
                return false;
            }
            else if (inst.InstanceActor.MoodManager.MoodValue < kWorkHardMoodLimit)
            {
                reason = kTooUnhappyReasonCallback;
                return false;
            }
            return true;
        }

        protected override void BeginCareerTone(InteractionInstance interactionInstance)
        {
            if (interactionInstance.InstanceActor.TraitManager.HasElement(TraitNames.Workaholic))
            {
                // With default tuning a Workaholic gets -50 * 0.1 = -5 Fun per hour instead of
                // -50.
                mWorkHardStressDelta = interactionInstance.AddMotiveDelta(CommodityKind.Fun,
                    kWorkHardStressPerSimHour * kWorkaholicTraitStressMultiplier, true, true);
            }
            else
            {
                mWorkHardStressDelta = interactionInstance.AddMotiveDelta(CommodityKind.Fun, kWorkHardStressPerSimHour, true, true);
            }

            // Applied regardless of traits, unlike the sleep and take-it-easy tones, so
            // EndCareerTone subtracts the tunable directly instead of a stored value.
            this.Career.PerformanceBonusPerHour += kPerformanceModifier;
        }

        protected override void EndCareerTone(InteractionInstance interactionInstance)
        {
            interactionInstance.RemoveMotiveDelta(mWorkHardStressDelta);

            this.Career.PerformanceBonusPerHour -= kPerformanceModifier;
        }

        public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
        {
            // Cannot stay overworked for too long.
            if (interactionInstance.InstanceActor.Motives.GetValue(CommodityKind.Fun) < kOverworkedStressLimit)
            {
                // The buff also makes Test refuse this tone until the buff is gone, even after Fun
                // recovers.
                interactionInstance.InstanceActor.BuffManager.AddElement(BuffNames.Overworked, Origin.FromWorkingHard);
                // Clearing CurrentTone drops the tone as soon as the Sim is overworked.
                interactionInstance.CurrentTone = null;
            }

            if (Career.OwnerDescription != null &&
                Career.OwnerDescription.CreatedSim != null &&
                Career is GameDeveloperCareer)
            {
                // Sent on every time step while a game developer works hard.
                EventTracker.SendEvent(new CrunchAtWorkEvent(EventTypeId.kGameDevBarThenCrunch, 
                    Career.OwnerDescription.CreatedSim, 0, true));
            }

            if (Career is School)
            {
                School school = Career as School;
                school.UpdateDetention(school.SchoolTuning.DetentionChangeWorkHard, false);
            }
        }
    }
}
