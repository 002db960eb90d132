/*
 * Runs a free clinic as a variant of the vaccination session, where seekers ask the Vaccinator for
 * a diagnosis instead of a vaccination. Joining sims get a "Diagnose" situation social aimed at
 * the Vaccinator. PushAskInteraction queues an AskForDiagnosis, links it back to this situation
 * and records the sim as a seeker. IsAskingAlready keeps a sim from being pushed a second ask. The
 * other overrides point localization at this class's key and return the free-clinic tunables
 * declared at the end in place of the vaccination values.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Careers;

namespace Sims3.Gameplay.Situations
{
    /* A VaccinationSessionSituation in which the diagnoser holds a free clinic.
     * For description of the intended behaviours, see VaccinationSessionSituation.
     */
    
    public class FreeClinicSessionSituation : VaccinationSessionSituation
    {
        private FreeClinicSessionSituation()
        {
        }

        private FreeClinicSessionSituation(Sim diagnoser, Lot lot) : base(diagnoser, lot)
        {
        }

        /// <summary>
        /// Both constructors are private, so this factory is the only way to build a session from
        /// outside the class.
        /// </summary>
        public static FreeClinicSessionSituation Create(Sim diagnoser, Lot lot)
        {
            return new FreeClinicSessionSituation(diagnoser, lot);
        }

        /// <summary>
        /// Returns the first free clinic session in the sim's situation list, or null if there is
        /// none. Any other situation type, including a plain vaccination session, gives null from
        /// the as-cast and is skipped.
        /// </summary>
        public static FreeClinicSessionSituation GetFreeClinicSessionSituation(Sim sim)
        {
            FreeClinicSessionSituation cse = null;
            List<Situation> situations = sim.Autonomy.SituationComponent.Situations;
            foreach (Situation situation in situations)
            {
                cse = (situation as FreeClinicSessionSituation);
                if (cse != null)
                {
                    return cse;
                }
            }
            return null;
        }

        protected override void AddInteraction(Sim sim)
        {
            // Builds a social definition keyed "Diagnose" with no extra strings and no topic.
            // IsAskingAlready matches on this same key, so the two strings must stay in step.
            SituationSocial.Definition localDefinition = new SituationSocial.Definition("Diagnose", new string[0], (Socializing.ActiveTopic)null, false);
            // Registers the social for this sim with the Vaccinator as target, and passes the
            // diagnose definition's type by its full name as a string.
            AddSituationSpecificInteraction(sim, Vaccinator, localDefinition, null, null, null, "Sims3.Gameplay.Autonomy.Diagnose+Definition");
        }

        protected override void PushAskInteraction(Sim s)
        {
            Sim.AskForVaccinationState state;
            float babyRestTime;
            Sim.AskForDiagnosis AskInteraction = null;
            // When RetrieveAskForVaccinationState returns true, the ask resumes from the saved
            // state and babyRestTime. Otherwise it starts at WaitingForVaccinatorToArrive and no
            // rest time is passed.
            if (RetrieveAskForVaccinationState(s, out state, out babyRestTime)) {
                AskInteraction = Sim.PushAskForDiagnosis(s, Vaccinator,
                    new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, 1f), state, babyRestTime);
            } else {
                AskInteraction = Sim.PushAskForDiagnosis(s, Vaccinator,
                    new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, 1f), Sim.AskForVaccinationState.WaitingForVaccinatorToArrive);
            }
            // The ask is tied back to this session through its VaccinationSessionSituation
            // property before the sim is counted as a seeker.
            AskInteraction.VaccinationSessionSituation = this;
            AddVaccinationSeeker(s);
        }

        protected override bool IsAskingAlready(Sim sim)
        {
            SocialInteractionB withVaccinatorSocial;
            SocialInteractionB.Definition definition;
            // A sim counts as already asking if its queue holds an AskForDiagnosis, or a received
            // social whose definition key is "Diagnose". That second case covers a sim already
            // being diagnosed, so it is not given another ask.
            foreach (InteractionInstance interaction in sim.InteractionQueue.InteractionList) {
                if (interaction is Sim.AskForDiagnosis) {
                    return true;
                }
                withVaccinatorSocial = interaction as SocialInteractionB;
                if (withVaccinatorSocial != null) {
                    definition = withVaccinatorSocial.InteractionDefinition as SocialInteractionB.Definition;
                    if (definition != null && definition.Key == "Diagnose") {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reports a successful free clinic, with the Vaccinator as the sim the event is about.
        /// </summary>
        protected override void SendEventSuccessfullyHeld()
        {
            EventTracker.SendEvent(EventTypeId.kHeldSuccessfulFreeClinic, Vaccinator);
        }

        protected override TaskId Task
        {
            get { return TaskId.FreeHealthClinic; }
        }

        /// <summary>
        /// Keys are built as this prefix, a colon and the name. For example, a name "X" looks up
        /// "Gameplay/Situations/FreeClinicSessionSituation:X", and the gendered overload uses the
        /// same key.
        /// </summary>
        const string sLocalizationKey = "Gameplay/Situations/FreeClinicSessionSituation";
        protected override string LocalizeString(string name, params object[] parameters) {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        protected override string LocalizeString(bool isFemale, string name, params object[] parameters) {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        public override string GetLocalizeKey()
        {
            return sLocalizationKey;
        }

        /// <summary>
        /// Two percentages split results into three rating bands. With 75 and 90, a session at 80%
        /// success falls in the middle band.
        /// </summary>
        protected override int[] SuccessRatingThreshold
        {
            get
            {
                return kFreeClinicSuccessRatingThreshold;
            }
        }

        /// <summary>
        /// Only the starting group comes from this count; more sims can join later through the
        /// broadcaster, up to the cap below.
        /// </summary>
        public override int NumSimsToInitiallyBring
        {
            get
            {
                return kFreeClinicNumSimsToInitiallyBring;
            }
        }

        public override int MaxSimsInSessionAtAnyOneTime
        {
            get
            {
                return kFreeClinicMaxSimsInSessionAtAnyOneTime;
            }
        }

        public override float MaxDistanceForAutonomousSign
        {
            get
            {
                return kFreeClinicMaxDistanceForAutonomousSign;
            }
        }

        public override int VaccinationSessionMaxDurationInHours
        {
            get
            {
                return kFreeClinicSessionMaxDurationInHours;
            }
        }

        protected override float[] PerformanceChanges
        {
            get
            {
                return kFreeClinicPerformanceChanges;
            }
        }

        protected override float HandledSimBonus
        {
            get
            {
                return kFreeClinicHandledSimBonus;
            }
        }

        protected override float IgnoredSimPenalty
        {
            get
            {
                return kFreeClinicIgnoredSimPenalty;
            }
        }

        /// <summary>
        /// Static tunables are shared by every free clinic session, so changing one changes them
        /// all.
        /// </summary>
        [Tunable, TunableComment("The thresholds (by %success) for the 'ratings' of a clinic session when it's done.  This affects only the flavor text in the TNS.  Format: (TotalSimsTreatedBadToAverageThreshold, TotalSimsTreatedAverageToGoodThreshold)")]
        static int[] kFreeClinicSuccessRatingThreshold = new int[] { 75, 90 };

        [Tunable, TunableComment("Number of random Sims we bring from around town to come to start the free clinic Session.  Note that more Sims than this will ultimately be involved in the free clinic Session due to being sucked in by the broadcaster.")]
        static int kFreeClinicNumSimsToInitiallyBring = 6;

        [Tunable, TunableComment("Max Sims that the free clinic Session will hold.  Setting this too high will cause performance problems.  If a new Sim routes into the broadcaster but the free clinic Session already has this max number of free clinic seekers then the new Sim will continue on their way & not ask for an free clinic.")]
        static int kFreeClinicMaxSimsInSessionAtAnyOneTime = 10;

        [Tunable, TunableComment("Max number of tiles between the free clinic Sim and the Fan in order for the free clinic Sim to *autonomously* free clinic.  This prevents the free clinic Sim from autonomously routing to another Lot to free clinic (since the radius of the reaction broadcaster for the free clinic Session is so large).")]
        static float kFreeClinicMaxDistanceForAutonomousSign = 10.0f;

        /// <summary>
        /// The default of 2 is the smallest value the tuning note allows.
        /// </summary>
        [Tunable, TunableComment("Max number of Sim hours that the free clinic session will last for.  Time starts when free clinic Sim enters the range of the broadcaster (and hence doesn't start if they route fail before getting there). MUST be greater than 1 (i.e. 2 or more) because we're popping up a TNS with 1 hour remaining telling Players they have 1 hour left, if this is an issue come see Robin.")]
        static int kFreeClinicSessionMaxDurationInHours = 2;

        /// <summary>
        /// Three values, matching the three bands created by the two success thresholds above; the
        /// lowest value is negative, so a poor session lowers career performance.
        /// </summary>
        [Tunable, TunableComment("Career performance change based on success thresholds")]
        static float[] kFreeClinicPerformanceChanges = new float[] { -25.0f, 15.0f, 25.0f };

        /// <summary>
        /// A positive career performance change tied to each sim the clinic handles.
        /// </summary>
        [Tunable, TunableComment("Career performance change based on handling a sim")]
        static float kFreeClinicHandledSimBonus = 15.0f;

        /// <summary>
        /// The value is negative, so this entry lowers career performance where the ignored-sim
        /// penalty is applied.
        /// </summary>
        [Tunable, TunableComment("Career performance change based on handling a sim")]
        static float kFreeClinicIgnoredSimPenalty = -20.0f;
    }
}
