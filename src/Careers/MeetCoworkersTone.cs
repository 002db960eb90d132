/*
 * Defines a career tone that raises Social while it is active and, at random intervals, introduces
 * the sim to one coworker or classmate who is outside their household and still a stranger. The
 * nested Definition builds instances. Test and ShouldAddTone decide whether the tone is offered,
 * both using AllCoworkersNotKnown. BeginCareerTone attaches a Social motive delta, which
 * EndCareerTone later removes through the shared mSocialDelta field. OnTimePassed compares elapsed
 * time with a randomly drawn threshold, marks one stranger as known, shows a notification, redraws
 * the threshold and clears the tone once no strangers remain; at school it also adjusts detention
 * on every call.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Careers
{
	/// <summary>
	/// This careerTone adds a bit of social, and every once in a while while running, 
	/// the sim will meet their co workers (set to MeetCoworkersTone.kMinMinutesToMeetCoworker 
	/// and MeetCoworkersTone.kMaxMinutesToMeetCoworker and will just randomly meet a 
	/// coworker between those times)
	/// </summary>
	public class MeetCoworkersTone : CareerTone
    {
        #region ToneDefinition
        /// <summary>
        /// Tone definition whose CreateToneOverride builds a fresh MeetCoworkersTone, so each
        /// instance draws its own first meeting threshold in the constructor.
        /// </summary>
        public class Definition : CareerToneDefinition
        {
            public Definition(string name)
                : base(name)
            { }

            protected override CareerTone CreateToneOverride()
            {
                return new MeetCoworkersTone();
            }
        }
        #endregion ToneDefinition
        #region Methods

        /// <summary>
        /// Prefix for this tone's strings; LocalizeString joins it to a suffix with a colon, so
        /// "NoOneElse" becomes "Gameplay/Careers/MeetCoworkersTone:NoOneElse".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Careers/MeetCoworkersTone";

        /// <summary>
        /// Localizes a string under this tone's localization key.
        /// </summary>
        /// <param name="isFemale">Gender of the sim.</param>
        /// <param name="name">Tail end of the local key string.</param>
        /// <param name="parameters">Localization parameters.</param>
        /// <returns>A localized string.</returns>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }
        #endregion Methods

        #region Members
        /// <summary>
        /// Range in minutes for the random wait before each meeting; with the defaults of 180 and
        /// 300, each wait lies between three and five hours.
        /// </summary>
        [Tunable]
        public static float kMinMinutesToMeetCoworker = 180;
        [Tunable]
        public static float kMaxMinutesToMeetCoworker = 300;

        [Tunable]
        [TunableComment("Amount of social gain for the Motive Delta associated with " +
            "being in this tone."
        )]
        private static float kSocialChange = 5f;

        /// <summary>
        /// Handle to the Social delta added in BeginCareerTone, kept so EndCareerTone can remove
        /// that exact delta; it stays null until the tone begins.
        /// </summary>
        private Autonomy.MotiveDelta mSocialDelta = null;

        protected float mTotalTimeToMeetNextCoworker;
		#endregion Members

        protected MeetCoworkersTone()
        {
            // Draws the first threshold; OnTimePassed redraws it after every meeting check.
            mTotalTimeToMeetNextCoworker = RandomUtil.GetFloat(kMinMinutesToMeetCoworker, kMaxMinutesToMeetCoworker);
        }

        /// <summary>
        /// Tests whether there is still a coworker outside the sim's household
        /// whom the sim has not met.
        /// </summary>
        /// <returns>true if any such coworker is still a stranger.</returns>
        protected bool AllCoworkersNotKnown()
        {
            foreach (SimDescription coworker in Career.Coworkers)
            {
                // Skips the owner and anyone in the owner's household, so only outside strangers
                // count.
                if ((coworker != Career.OwnerDescription) &&
                   (Career.OwnerDescription.Household != coworker.Household) &&
                   (Relationship.AreStrangers(Career.OwnerDescription, coworker)))
                {
                    return true;
                }
            }
            return false;
        }

        public override bool Test(InteractionInstance ii, out StringDelegate reason)
        {
            StringDelegate lambdaToAvoidInnerMethodWarning = null;
            reason = null;

            School school = Career as School;
            // A school sim in detention cannot use this tone, and no reason text is given.
            if ((school!=null)&&(school.CurentDetentionStatus == School.DetentionStatus.InDetention))
            {
                return false;
            }

            if (AllCoworkersNotKnown())
            {
                return true;
            } else {
                // The reason is a delegate, so the "NoOneElse" text is localized only when it is
                // asked for, using the actor's gender captured from ii.
                if (lambdaToAvoidInnerMethodWarning == null)
                {
                    lambdaToAvoidInnerMethodWarning = delegate(IInteractionInstance inst) 
                    {
                        return LocalizeString(ii.InstanceActor.IsFemale, "NoOneElse" );
                   };
                }

                reason = lambdaToAvoidInnerMethodWarning;
                return false;
            }
        }

        public override bool ShouldAddTone(Career career)
        {
            // Requires at least one coworker, and at least one outside stranger among them, before
            // the tone is added.
            return (career.Coworkers.Count > 0) && AllCoworkersNotKnown();
        }

        public override void OnTimePassed(InteractionInstance interactionInstance, float totalTime, float deltaTime)
        {
            // mTotalTimeToMeetNextCoworker is set in the constructor, and then
            // reset here when totalTime passes it
            if (totalTime >= mTotalTimeToMeetNextCoworker)
            {
                // Collects the same outside strangers that AllCoworkersNotKnown looks for; the
                // owner drops out through the household check, because the owner shares their own
                // household.
                List<SimDescription> coworkersNotKnown = new List<SimDescription>();
                foreach (SimDescription coworker in Career.Coworkers)
                {
                    // it's possible that the sim is actually a coworker of their own household
                    if (coworker.Household != Career.OwnerDescription.Household)
                    {
                        if (Relationship.AreStrangers(coworker, Career.OwnerDescription))
                        {
                            coworkersNotKnown.Add(coworker);
                        }
                    }
                }

                SimDescription sim = null;
                if (coworkersNotKnown.Count > 0)
                {
                    sim = RandomUtil.GetRandomObjectFromList(coworkersNotKnown);
                    if (sim != null)
                    {
                        // UpdateKnown and setting CareerKnown mark the chosen coworker as met,
                        // with their career known.
                        Relationship relation = Career.OwnerDescription.GetRelationship(sim, true);
                        relation.UpdateKnown();
                        relation.InformationAbout(sim).CareerKnown = true;
                    }

                }

                // A new threshold is drawn and mTotalTime is zeroed after each meeting check,
                // whether or not anyone was met.
                mTotalTimeToMeetNextCoworker = RandomUtil.GetFloat(kMinMinutesToMeetCoworker, kMaxMinutesToMeetCoworker);
                mTotalTime = 0;

                // The count was taken before the meeting. With one stranger, that one was just
                // met, so none remain; with zero, none were left. In both cases the all-met notice
                // is shown and the tone is cleared. With three strangers, one is met, two remain,
                // and the single-meeting notice is shown instead.
                if ( coworkersNotKnown.Count <= 1 )
                {
                    if (Career.ShouldShowNotification() == true)
                    {
                        string text = ( Career is School ? "Gameplay/Careers/MeetCoworkersTone:MetAllClassmatesText" : "Gameplay/Careers/MeetCoworkersTone:MetAllCoworkersText");
                        Career.ShowOccupationTNS(Localization.LocalizeString(Career.OwnerDescription.IsFemale, text, Career.OwnerDescription.CreatedSim));
                    }

                    interactionInstance.CurrentTone = null;
                } 
                else if (sim != null)
                {
                    if (Career.ShouldShowNotification() == true)
                    {
                        string text = (Career is School ? "Gameplay/Careers/MeetCoworkersTone:MeetClassmateText" : "Gameplay/Careers/MeetCoworkersTone:MeetCoworkerText");
                        Career.ShowOccupationTNS(Localization.LocalizeString(Career.OwnerDescription.IsFemale, text, Career.OwnerDescription.CreatedSim, sim));
                    }
                }
            } // if (totalTime>mTotalTimeToMeetNextCoworker)

            // Meeting classmates in school affects detention.
            if (Career is School)
            {
                // Runs on every call, not only when a meeting happens, so detention shifts by
                // DetentionChangeMeetFriends each time.
                School school = Career as School;
                school.UpdateDetention(school.SchoolTuning.DetentionChangeMeetFriends, false);
            }

        }

        protected override void BeginCareerTone(InteractionInstance interactionInstance)
        {
            // Social rises by kSocialChange while the tone is active; the delta is stored so
            // EndCareerTone can remove it.
            mSocialDelta = interactionInstance.AddMotiveDelta(CommodityKind.Social, kSocialChange);
            base.BeginCareerTone(interactionInstance);
        }

        protected override void EndCareerTone(InteractionInstance interactionInstance)
        {
            if (mSocialDelta != null)
            {
                // Removes only the delta this tone added; the null check covers a tone that ends
                // without having begun.
                interactionInstance.RemoveMotiveDelta(mSocialDelta);
            }
        }
	}
}
