/*
 * Career tone that lets a Sim sleep at work. While active, it adds an energy gain to the
 * interaction and, unless the Sim is a Professional Slacker, lowers the career's hourly
 * performance bonus. BeginCareerTone keeps the motive delta and the applied modifier in fields, so
 * EndCareerTone removes exactly what was added. Test offers the tone only to an instantiated Sim
 * with the Heavy Sleeper or Light Sleeper trait.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Careers
{
    public class SleepAtWorkTone : CareerTone
    {
        [TunableAttribute, TunableCommentAttribute("Range: 0 to 100.0f.  Description:  This tunable value is the amount of energy the Sim will gain per hour while using the 'sleep in ready room' tone.")]
        private static float kEnergyPerSimHour = 20.0f;

        [TunableAttribute, TunableCommentAttribute("Performance modifier while sleeping.")]
        private static float kPerformanceModifier = -3.0f;

        /// <summary>
        /// Handle returned by AddMotiveDelta in BeginCareerTone; EndCareerTone passes it back to
        /// RemoveMotiveDelta to stop the energy gain.
        /// </summary>
        MotiveDelta energyDelta;
        /// <summary>
        /// Amount actually added to PerformanceBonusPerHour, which is 0 for Professional Slackers,
        /// so EndCareerTone subtracts the same value. With default tuning a non-slacker goes -3 on
        /// begin and back +3 on end.
        /// </summary>
        private float mPerformanceModifier;

        public class Definition : CareerToneDefinition
        {
            public Definition(string toneName) : base(toneName)
            { }

            protected override CareerTone CreateToneOverride()
            {
                return new SleepAtWorkTone();
            }
        }

        public override bool Test(InteractionInstance inst, out StringDelegate reason)
        {
            reason = null;

            Sim sim = this.Career.OwnerDescription.CreatedSim;
            // With no instantiated Sim the traits can't be checked, so the tone is refused.
            if (sim != null)
            {
                if (sim.HasTrait(TraitNames.HeavySleeper) || sim.HasTrait(TraitNames.LightSleeper))
                {
                    return true;
                }
            }

            return false;
        }

        protected override void BeginCareerTone(InteractionInstance interactionInstance)
        {
            energyDelta = interactionInstance.AddMotiveDelta(CommodityKind.Energy, kEnergyPerSimHour);

            if (!interactionInstance.InstanceActor.TraitManager.HasElement(TraitNames.ProfessionalSlacker))
            {
                mPerformanceModifier = kPerformanceModifier;
                this.Career.PerformanceBonusPerHour += mPerformanceModifier;
            }
            else
            {
                mPerformanceModifier = 0;
            }
        }

        public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
        {
        }

        protected override void EndCareerTone(InteractionInstance interactionInstance)
        {
            interactionInstance.RemoveMotiveDelta(energyDelta);
            this.Career.PerformanceBonusPerHour -= mPerformanceModifier; 
        }
    }
}
