/*
 * Runs a daycare situation in which a daycare owner's lot hosts a set of sims, tracked by
 * SimDescription ID in mSimDescIds. AddPerson assigns the role, records the ID and, for toddlers
 * and children, registers an age-transition listener kept in mEventListenersChildAgeUp.
 * RemovePerson and CleanUp undo both. The static helpers find a sim's daycare situation by
 * scanning its autonomy situation list, then check whether the sim is a member and how the other
 * sim relates to it. Subclasses supply Init and OnChildAgedUp, and may override
 * TerminateSituation, which is empty here.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using System.Collections.Generic;

using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.RouteDestinations;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public abstract class DaycareSituation : RootSituation
    {
        // These localization strings are here, otherwise we would have import the Excel files in Visual Studio
        // for Daycare/Focus. For now, it's fine, but if we decide to localize Daycare strings, we need to
        // remove this and create Excel files for them.
        private const string sLocalizationKey = "Gameplay/ActiveCareers/Daycare";

        // public so the interactions can directly fetch the reference
        public Daycare Daycare = null;

        /// <summary>
        /// Membership list checked by IsSimStillInSituation and GetDaycareSituationForChild.
        /// Entries are added by AddPerson and removed by RemovePerson or CleanUp.
        /// </summary>
        protected List<ulong> mSimDescIds = new List<ulong>();
        /// <summary>
        /// One listener per toddler or child ID. Each listener subscribes to every
        /// kSimAgeTransition event, so with three children a single age-up reaches
        /// ChildAgedUpEventListener three times.
        /// </summary>
        private Dictionary<ulong, EventListener> mEventListenersChildAgeUp = new Dictionary<ulong, EventListener>();

        protected abstract void Init();

        public abstract void OnChildAgedUp(SimDescription childSimDesc);

        /// <summary>
        /// Builds the key as the daycare prefix, a colon and the name, so "Foo" becomes
        /// "Gameplay/ActiveCareers/Daycare:Foo". isFemale and parameters are passed through
        /// unchanged.
        /// </summary>
        protected static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Returns a situation only for a toddler or child whose ID is in the first daycare
        /// situation found on that sim. A null sim or any other age gives null.
        /// </summary>
        public static DaycareSituation GetDaycareSituationForChild(Sim childSim)
        {
            if (childSim == null)
            {
                return null;
            }

            if (childSim.SimDescription.Age != CASAgeGenderFlags.Toddler && childSim.SimDescription.Age != CASAgeGenderFlags.Child)
            {
                return null;
            }

            DaycareSituation situation = GetDaycareSituationForSim(childSim);
            if (situation != null && situation.mSimDescIds.Contains(childSim.SimDescription.SimDescriptionId))
            {
                return situation;
            }
            return null;
        }

        /// <summary>
        /// Returns the first DaycareSituation in the sim's situation list, so any later daycare
        /// situation on the same sim is never returned.
        /// </summary>
        public static DaycareSituation GetDaycareSituationForSim(Sim sim)
        {
            foreach (Situation situation in sim.Autonomy.SituationComponent.Situations)
            {
                DaycareSituation daycareSituation = situation as DaycareSituation;
                if (daycareSituation != null)
                {
                    return daycareSituation;
                }
            }
            return null;
        }

        /// <summary>
        /// Symmetric: tries each sim in turn as the child and the other as the provider.
        /// </summary>
        public static bool IsInDaycareSituationWith(Sim simA, Sim simB)
        {
            return IsChildInDaycareSituationWithDaycareProvider(simA, simB) || IsChildInDaycareSituationWithDaycareProvider(simB, simA);
        }

        public static bool IsChildInDaycareSituationWithDaycareProvider(Sim child, Sim otherSim)
        {
            DaycareSituation situation = GetDaycareSituationForChild(child);
            // The provider test compares home lots rather than checking for the owner sim. Any
            // other sim whose LotHome equals the owner's home lot passes.
            return situation != null && situation.Daycare.OwnerDescription.LotHome == otherSim.LotHome;
        }

        /// <summary>
        /// Falls back to a babysitter check: otherSim must be performing a child-care service, be
        /// that service's active sim on the child's current lot, and the child must be in a
        /// DaycareWorkdaySituation. A transport situation does not qualify.
        /// </summary>
        public static bool IsChildInDaycareSituationWithDaycareProviderOrBabysitter(Sim child, Sim otherSim)
        {
            if (IsChildInDaycareSituationWithDaycareProvider(child, otherSim))
            {
                return true;
            }

            bool isActiveBabysitter = false;
            if (otherSim.IsPerformingAnyServiceOfType(ServiceType.ChildCareServices))
            {
                isActiveBabysitter = otherSim.Service.GetSimActiveOnLot(child.LotCurrent) == otherSim;
            }

            if (!isActiveBabysitter)
            {
                return false;
            }

            DaycareWorkdaySituation workdaySituation = GetDaycareSituationForChild(child) as DaycareWorkdaySituation;
            return workdaySituation != null;
        }

        #region Constructors
        protected DaycareSituation() {}
        /// <summary>
        /// Roots the situation on the owner's home lot through the base constructor.
        /// </summary>
        protected DaycareSituation(Daycare daycare) : base(daycare.OwnerDescription.LotHome)
        {           
            this.Daycare = daycare;
        }
        #endregion

        #region Accessors/Expanders
        public virtual bool OverrideActorInteractions
        {
            get { return false; }
        }

        public override bool AllowRoles
        {
            get { return false; }
        }

        public override bool AllowOutOfTown
        {
            get { return false; }
        }
        #endregion

        // Mixer generation

        public virtual List<InteractionObjectPair> GetAllInteractionsForActor(Sim actor, Sim target)
        {
            return new List<InteractionObjectPair>();
        }

        /// <summary>
        /// Removes the deleted sim only if it is still tracked. Deleting the daycare owner exits
        /// the whole situation.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            if (IsSimStillInSituation(participant))
            {
                RemovePerson(participant);
            }
            if (participant == Daycare.OwnerSim)
            {
                Exit();
            }
        }

        void AddExistingListener(EventListener listener)
        {
            if (listener != null)
            {
                EventTracker.AddListener(listener);
            }
        }

        /// <summary>
        /// Registers every stored age-up listener with EventTracker again after a load, so age
        /// transitions keep reaching this situation. AddExistingListener skips null entries.
        /// </summary>
        public override void PostLoad()
        {
            base.PostLoad();
            foreach (KeyValuePair<ulong, EventListener> eventListen in mEventListenersChildAgeUp)
            {
                AddExistingListener(eventListen.Value);
            }
        }

        public virtual void TerminateSituation()
        {
        }

        /// <summary>
        /// Leaving the active lot calls TerminateSituation, which does nothing unless a subclass
        /// overrides it.
        /// </summary>
        public override void OnBecameInactiveLot()
        {
            TerminateSituation();
        }

        /// <summary>
        /// Acts only on a tracked sim. After removal, a sim with a home lot is reset and sent home,
        /// while a homeless sim is reset and faded out.
        /// </summary>
        protected void ForceRemovePerson(Sim sim)
        {
            if ((sim != null) && IsSimStillInSituation(sim))
            {
                RemovePerson(sim);

                if (sim.LotHome != null)
                {
                    sim.SetToResetAndSendHome();
                }
                else
                {
                    sim.SetObjectToReset();

                    sim.FadeOut(false);
                }
            }
        }

        /// <summary>
        /// While this situation runs, only the daycare owner may age up; every other sim checked
        /// here is blocked.
        /// </summary>
        public override bool CanSimAgeUp(Sim s)
        {
            return (s == Daycare.OwnerSim);
        }

        /// <summary>
        /// Not persisted, so the duplicate-event check starts empty after a load.
        /// </summary>
        [Sims3.SimIFace.Persistable(false)]
        private Event mLastChildAgedUpEvent = null;

        /// <summary>
        /// Always returns Keep, so a listener never unregisters itself; only RemovePerson and
        /// CleanUp remove listeners.
        /// </summary>
        ListenerAction ChildAgedUpEventListener(Event e)
        {
            if (!(e is SimDescriptionEvent)) // this is all we listen for.
            {
                return ListenerAction.Keep;
            }

            SimDescription simDesc = (e as SimDescriptionEvent).SimDescription;
            
            // this could be another situation's listener
            if (!mEventListenersChildAgeUp.ContainsKey(simDesc.SimDescriptionId))
            {
                return ListenerAction.Keep;
            }

            // every per-child listener receives the same event; handle it only once
            if (e == mLastChildAgedUpEvent)
            {
                return ListenerAction.Keep;
            }
            mLastChildAgedUpEvent = e;

            OnChildAgedUp(simDesc);

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Registers at most one listener per ID, and only for toddlers and children.
        /// </summary>
        protected void AddAgeUpListenerIfChild(SimDescription simDesc)
        {
            if (simDesc.Age == CASAgeGenderFlags.Child || simDesc.Age == CASAgeGenderFlags.Toddler)
            {
                if (!mEventListenersChildAgeUp.ContainsKey(simDesc.SimDescriptionId))
                {
                    EventListener aListener = EventTracker.AddListener(EventTypeId.kSimAgeTransition, ChildAgedUpEventListener);
                    mEventListenersChildAgeUp.Add(simDesc.SimDescriptionId, aListener);
                }
            }
        }

        /// <summary>
        /// Order matters: base registration, then the role, then the ID that makes
        /// IsSimStillInSituation true, then the age-up listener.
        /// </summary>
        public override void AddPerson(Sim sim)
        {
            base.AddPerson(sim);
            sim.AssignRole(this);

            mSimDescIds.Add(sim.SimDescription.SimDescriptionId);

            AddAgeUpListenerIfChild(sim.SimDescription);
        }

        /// <summary>
        /// A sim without a SimDescription counts as not in the situation.
        /// </summary>
        protected bool IsSimStillInSituation(Sim sim)
        {
            return ((sim.SimDescription != null) && mSimDescIds.Contains(sim.SimDescription.SimDescriptionId));
        }

        /// <summary>
        /// Role removal is skipped for a destroyed sim, while the listener and ID are still cleared
        /// whenever the description exists.
        /// </summary>
        public virtual void RemovePerson(Sim sim)
        {
            if (sim != null)
            {
                if (!sim.HasBeenDestroyed)
                {
                    sim.RemoveRole(this);
                }

                if (sim.SimDescription != null)
                {
                    EventListener listener;
                    if (mEventListenersChildAgeUp.TryGetValue(sim.SimDescription.SimDescriptionId, out listener))
                    {
                        EventTracker.RemoveListener(listener);
                        mEventListenersChildAgeUp.Remove(sim.SimDescription.SimDescriptionId);
                    }

                    mSimDescIds.Remove(sim.SimDescription.SimDescriptionId);
                }
            }
        }

        /// <summary>
        /// base.CleanUp runs first, then every remaining participant is removed.
        /// </summary>
        protected override void CleanUp()
        {
            // Below is a sanity check to ensure no Sims are stuck in the situation (or returned to they're LotHome in a
            // non-initialized state).

            base.CleanUp();

            // copy list so we're not accessing data while enumerating
            List<ulong> listCopy = new List<ulong>(mSimDescIds);
            foreach (ulong simDescId in listCopy)
            {
                SimDescription simDesc = SimDescription.Find(simDescId);
                if (simDesc != null && simDesc.CreatedSim != null)
                {
                    // Goes through the virtual RemovePerson, so subclass overrides also run for
                    // instantiated sims.
                    RemovePerson(simDesc.CreatedSim);
                }
                else
                {
                    // No instantiated sim; clear the listener and id directly.
                    EventListener listener;
                    if (mEventListenersChildAgeUp.TryGetValue(simDescId, out listener))
                    {
                        EventTracker.RemoveListener(listener);
                        mEventListenersChildAgeUp.Remove(simDescId);
                    }
                    mSimDescIds.Remove(simDescId);
                }
            }
        }
    }
}
