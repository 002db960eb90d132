/*
 * Delivers a thank-you phone call from a given sim to the call's target sim. Whether the call is
 * answered or missed, a selectable recipient sees a talking-sim notification built from the
 * Firefighter thanks string, and the recipient's liking toward the caller rises by
 * ActiveFireFighter.kRelIncFromGratefulSim.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    internal class GratefulPhoneCall : SimPhoneCall
    {
        /// <summary>
        /// The thanking sim, named in the message and used as the other side of the relationship
        /// update.
        /// </summary>
        private CAS.SimDescription mCaller;
        protected GratefulPhoneCall ()
        {
        }

        public GratefulPhoneCall (Sim sim, CAS.SimDescription caller) : base (sim)
        {
            mCaller = caller;
        }

        protected override void OnAnswered ()
        {
            // A non-selectable recipient gets neither the notification nor the liking change.
            if (TargetSim.IsSelectable)
            {
                string message = Localization.LocalizeString ("Gameplay/ActiveCareer/ActiveCareers/Firefighter:ThanksTNS", new object[] { mCaller, TargetSim });
                StyledNotification.Format format = new StyledNotification.Format (message, StyledNotification.NotificationStyle.kSimTalking);
                // With no instantiated sim for the caller, the notification shows the caller's
                // medium thumbnail instead.
                Sim callerSim = mCaller.CreatedSim;
                if (callerSim != null)
                {
                    format.mObject1 = callerSim.ObjectId;
                }
                else
                {
                    format.mObject1Key = mCaller.GetThumbnailKey (ThumbnailSize.Medium, 0);
                }
                StyledNotification.Show (format);
                Relationship relationship = Relationship.Get (TargetSim.SimDescription, mCaller, true);
                relationship.LTR.UpdateLiking (ActiveFireFighter.kRelIncFromGratefulSim);
            }
        }

        protected override void OnMissed ()
        {
            // A missed call still delivers the thanks and the liking gain.
            OnAnswered ();
        }

        public override PhoneCall.AnswerType GetAnswerType ()
        {
            return PhoneCall.AnswerType.BeQueried;
        }
    }
}
