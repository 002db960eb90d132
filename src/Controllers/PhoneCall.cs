/*
 * Models one phone call as a state machine driven through the phone service. A call starts
 * Pending; Pickup moves it to PickedUp and stops the ringing. Answer then moves it to Answered and
 * runs OnAnswered, while Abort, or hanging up before answering, moves it to Missed. Subclasses
 * supply the answer type and may override the query response, chat hook, targets, and answer name
 * and icon.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Controllers {
    [Persistable]
    public abstract class PhoneCall {
        /// <summary>
        /// Pending is the first member, so a new call's zero-initialised status is already Pending
        /// without the constructor setting it.
        /// </summary>
        protected enum AnswerStatus {
            Pending,
            PickedUp,
            Answered,
            Missed
        }

        public enum AnswerType {
            JustHangUp,
            Chat,
            BeFired,
            BeWarned,
            BeQueried
        }

        public enum QueryResponse {
            JustHangUp,
            RespondPositively,
            RespondNegatively,
            Chat
        }

        /// <summary>
        /// Each constructor takes the current value and then increments it, so the first call gets
        /// id 0 and the next gets 1.
        /// </summary>
        [PersistableStatic]
        static uint sNextCallId;

        AnswerStatus mAnswerStatus;

        uint mCallId;

        public abstract AnswerType GetAnswerType();

        protected PhoneCall() {
            mCallId = sNextCallId;
            sNextCallId++;
        }

        /// <summary>
        /// Only a Pending call can be picked up; any other state returns false and is left
        /// unchanged.
        /// </summary>
        public bool Pickup() {
            if (mAnswerStatus == AnswerStatus.Pending) {
                mAnswerStatus = AnswerStatus.PickedUp;
                PhoneService.CeaseRinging(this);

                return true;
            }
            return false;
        }

        public bool Hangup() {
            // A picked-up but unanswered call goes through Abort(true), so it ends as Missed and
            // OnMissed runs. An answered call is only stopped. Pending and Missed calls return
            // false.
            if (mAnswerStatus == AnswerStatus.PickedUp) {
                Abort(true);
                PhoneService.StopCall(this);
                return true;
            }
            else if (mAnswerStatus == AnswerStatus.Answered)
            {
                PhoneService.StopCall(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needs a prior Pickup; a Pending call cannot be answered directly.
        /// </summary>
        public bool Answer() {
            if (mAnswerStatus == AnswerStatus.PickedUp) {
                mAnswerStatus = AnswerStatus.Answered;
                OnAnswered();
                return true;
            }
            return false;
        }

        /// <summary>
        /// With callMissed false the status still becomes Missed, but the OnMissed hook is skipped.
        /// Answered or already Missed calls return false.
        /// </summary>
        public bool Abort(bool callMissed) {
            if (mAnswerStatus == AnswerStatus.Pending || mAnswerStatus == AnswerStatus.PickedUp) {
                mAnswerStatus = AnswerStatus.Missed;
                PhoneService.StopCall(this);
                if (callMissed) {
                    OnMissed();
                }
                return true;
            }
            return false;
        }

        public virtual QueryResponse GetQueryResponse(Sim sim) {
            return QueryResponse.RespondPositively;
        }

        protected virtual void OnAnswered() {
        }

        protected virtual void OnMissed() {
        }

        public virtual void OnChat(InteractionInstance instance) {
        }

        public virtual Sim TargetSim {
            get { return null; }
        }

        public virtual Household TargetHousehold {
            get { return null; }
        }

        public virtual string GetAnswerInteractionName() {
            return null;
        }

        public virtual bool GetAnswerIconKey(out ThumbnailKey thumbnail) {
            thumbnail = ThumbnailKey.kInvalidThumbnailKey;
            return false;
        }

        public bool IsPending {
            get { return (mAnswerStatus == AnswerStatus.Pending); }
        }

        /// <summary>
        /// True only between Pickup and Answer or Abort.
        /// </summary>
        public bool InProgress {
            get { return (mAnswerStatus == AnswerStatus.PickedUp); }
        }

        public uint CallId {
            get { return mCallId; }
        }
    }

    public abstract class HouseholdPhoneCall : PhoneCall {
        Household mHousehold;

        protected HouseholdPhoneCall() {
        }

        public HouseholdPhoneCall(Household household) {
            mHousehold = household;
        }

        public override Household TargetHousehold {
            get { return mHousehold; }
        }
    }
}
