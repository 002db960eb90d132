/*
 * Describes one academic study tone: it keeps a localization key name, a motive multiplier and an
 * option to block the tone while the actor is fatigued from studying. Name and Description look up
 * text under a fixed localization prefix. Test checks fatigue before handing off to the base tone
 * test.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Academics
{
    public class AcademicStudyTone : Tone
    {
        protected string mStringKeyName;

        protected float mMotiveMultiplier;

        protected bool mDisableToneIfFatigued;

        private const string sLocalizationKey = "Gameplay/Academics/AcademicStudyTone";

        private static string LocalizeString(string name, params object[] parameters)
        {
            // Joins the prefix, a colon and the name, so key "Focus" becomes
            // "Gameplay/Academics/AcademicStudyTone:Focus".
            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Academics/AcademicStudyTone" + ":" + name, parameters);
        }

        public AcademicStudyTone()
        {
        }

        public AcademicStudyTone(string stringKeyName, float motiveMultiplier, bool disableToneIfFatigued = false)
        {
            this.mStringKeyName = stringKeyName;
            this.mMotiveMultiplier = motiveMultiplier;
            this.mDisableToneIfFatigued = disableToneIfFatigued;
        }

        public string GetToneKeyName()
        {
            return this.mStringKeyName;
        }

        /// <summary>
        /// Fails only when fatigue blocking is on and the actor has the StudyFatigue buff; in every
        /// other case the base Tone test decides.
        /// </summary>
        public override bool Test(InteractionInstance ii, out StringDelegate reason)
        {
            if (this.mDisableToneIfFatigued)
            {
                if (ii.InstanceActor.BuffManager.HasElement(Sims3.Gameplay.ActorSystems.BuffNames.StudyFatigue))
                {
                    // The reason is a delegate, so its text is built only when asked for, using
                    // the actor's gender and the actor as the text parameter.
                    reason = delegate (IInteractionInstance inst)
                    {
                        return Sims3.Gameplay.Utilities.Localization.LocalizeString((inst.IInstanceActor as Sim).IsFemale, "Gameplay/Objects/Academics/Study:TooStressed", new object[]
						{
							inst.IInstanceActor as Sim
						});
                    };
                    return false;
                }
            }
            return base.Test(ii, out reason);
        }

        public override string Name()
        {
            return AcademicStudyTone.LocalizeString(this.mStringKeyName, new object[0]);
        }

        public override string Description()
        {
            // Uses the name key with Tone's shared description suffix appended.
            return AcademicStudyTone.LocalizeString(this.mStringKeyName + Tone.sDescriptionKey, new object[0]);
        }

        public float GetToneMotiveMultiplier()
        {
            return this.mMotiveMultiplier;
        }
    }
}
