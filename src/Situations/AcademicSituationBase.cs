/*
 * Runs a university class on a lot for one major: collects students, brings in the professor,
 * hands off to a subclass state, and sends everyone home when the class ends. The constructor
 * subscribes to object destruction and lot changes, sets an alarm at the end time and enters
 * FindStudentSims, which moves to InstantiateProfessor, which calls GoToAfterInitializationState;
 * the alarm then moves the situation to EverybodyLeave. Each participant gets the situation's
 * role, frozen decay except for the listed commodities, and the subclass's driving motive through
 * SetupMotives; RemoveSim undoes all three. CleanUp drops the alarm and subscriptions and calls
 * RemoveSim for the professor and each student.
 */
namespace Sims3.Gameplay.Situations
{
    using Sims3.Gameplay;
    using Sims3.Gameplay.Academics;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.SimIFace.Enums;
    using System;
    using System.Collections.Generic;
    using Sims3.Gameplay.Actors;

    public abstract class AcademicSituationBase : RootSituation
    {
        /// <summary>
        /// Student cap used by CanJoin and by the second pass of FindStudentSims; AddPerson does
        /// not check it.
        /// </summary>
        public static readonly int kMaxStudents = 8;
        [Tunable, TunableComment("This applies to both Lecture and Class Activity")]
        public static float kAcademicPerformancePerHour = 5f;
        /// <summary>
        /// These commodities keep decaying while every other motive of a participant is frozen.
        /// </summary>
        [Tunable, TunableComment("Description:  List of Commodities that won't be frozen for the situation.")]
        private static CommodityKind[] kCommoditiesNotToFreeze = new CommodityKind[] { CommodityKind.Juiced, CommodityKind.AcademicPerformance, CommodityKind.UniversityStudy };
        protected AcademicDegreeNames mMajor;
        private AlarmHandle mExitSituationHandle = AlarmHandle.kInvalidHandle;
        protected float mEndTime;
        protected Sim mProfessor;
        protected List<Sim> mStudents;

        protected AcademicSituationBase()
        {
        }

        public AcademicSituationBase(Lot lot, AcademicDegreeNames major, float endTime) : base(lot)
        {
            this.mMajor = major;
            this.mEndTime = endTime;
            this.mProfessor = null;
            // 10 is only the initial list capacity, not a limit.
            this.mStudents = new List<Sim>(10);
            World.OnObjectPendingDestructionEventHandler += new EventHandler(this.OnObjectPendingDestruction);
            Sim.OnLotChangedEvent += new Sim.OnLotChanged(this.OnSimChangedLot);
            // The delay is computed by SimClock.HoursUntil from mEndTime; when it fires, the
            // situation moves to EverybodyLeave.
            this.mExitSituationHandle = AlarmManager.AddAlarm(SimClock.HoursUntil(this.mEndTime), TimeUnit.Hours, new AlarmTimerCallback(this.GoToEverybodyLeaveState), "ExitAcademicSituationAlarm", AlarmType.AlwaysPersisted, null);
            base.SetState(new FindStudentSims(this));
        }

        protected override void CleanUp()
        {
            // The handle is reset so a later CleanUp does not remove the same alarm again;
            // GoToEverybodyLeaveState resets it once the alarm has fired.
            if (this.mExitSituationHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.RemoveAlarm(this.mExitSituationHandle);
                this.mExitSituationHandle = AlarmHandle.kInvalidHandle;
            }

            // A new delegate with the same target and method compares equal, so this removes the
            // handler added in the constructor.
            World.OnObjectPendingDestructionEventHandler -= new EventHandler(this.OnObjectPendingDestruction);
            Sim.OnLotChangedEvent -= new Sim.OnLotChanged(this.OnSimChangedLot);
            if (this.mProfessor != null)
            {
                this.RemoveSim(this.mProfessor);
            }

            // Students stay in the list; only their role, frozen decay and driving motive are
            // undone.
            foreach (Sim sim in this.mStudents)
            {
                this.RemoveSim(sim);
            }

            this.CleanUpInstance();
            base.CleanUp();
        }

        protected override void OnParticipantDeleted(Sim participant)
        {
            // Participants are matched by SimDescriptionId, not by object reference.
            if ((this.mProfessor != null) && (participant.SimDescription.SimDescriptionId == this.mProfessor.SimDescription.SimDescriptionId))
            {
                this.RemoveSim(this.mProfessor);
                this.mProfessor = null;
            }

            foreach (Sim sim in this.mStudents)
            {
                if (participant.SimDescription.SimDescriptionId == sim.SimDescription.SimDescriptionId)
                {
                    // The loop breaks right after Remove because changing a list while a foreach
                    // runs over it throws on the next step.
                    this.RemoveSim(sim);
                    this.mStudents.Remove(sim);
                    break;
                }
            }
        }

        private void OnObjectPendingDestruction(object sender, EventArgs e)
        {
            // Only object-destruction arguments are handled; any other event data is ignored.
            World.OnObjectPendingDestructionEventArgs args = e as World.OnObjectPendingDestructionEventArgs;
            if (args != null)
            {
                if ((this.mProfessor != null) && (args.ObjectId == this.mProfessor.ObjectId))
                {
                    this.RemoveSim(this.mProfessor);
                    this.mProfessor = null;
                }

                foreach (Sim sim in this.mStudents)
                {
                    if (args.ObjectId == sim.ObjectId)
                    {
                        this.RemoveSim(sim);
                        this.mStudents.Remove(sim);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only students are checked; the professor is never removed for changing lots.
        /// </summary>
        private void OnSimChangedLot(Sim sim, Lot oldLot, Lot newLot)
        {
            foreach (Sim sim2 in this.mStudents)
            {
                if (sim.SimDescription.SimDescriptionId == sim2.SimDescription.SimDescriptionId)
                {
                    // A student stays if they arrive on this lot, or if their current
                    // VisitCommunityLot targets this lot, which keeps Sims still travelling here.
                    if ((newLot != null) && (newLot.LotId == this.Lot.LotId))
                    {
                        return;
                    }

                    VisitCommunityLot currentInteraction = sim.InteractionQueue.GetCurrentInteraction() as VisitCommunityLot;
                    if ((currentInteraction != null) && (currentInteraction.Target.LotId == this.Lot.LotId))
                    {
                        return;
                    }

                    // Returning right after Remove ends the loop before the modified list is
                    // enumerated again.
                    this.RemoveSim(sim2);
                    this.mStudents.Remove(sim2);
                    return;
                }
            }
        }

        /// <summary>
        /// Requires an academic career in this major. After that, selectable Sims, the professor
        /// and current students are always accepted, and other Sims only while fewer than 8
        /// students are enrolled; so with 8 students a selectable Sim still joins and the count
        /// goes to 9.
        /// </summary>
        public bool CanJoin(Sim actor)
        {
            if (actor.OccupationAsAcademicCareer == null)
            {
                return false;
            }

            if (actor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName != this.mMajor)
            {
                return false;
            }

            if (((actor.IsSelectable || (actor == this.mProfessor)) || this.mStudents.Contains(actor)) || (this.mStudents.Count < kMaxStudents))
            {
                return true;
            }
            return false;
        }

        public override void AddPerson(Sim s)
        {
            // Skips the professor and duplicates; there is no cap check here.
            if ((this.mProfessor != s) && !this.mStudents.Contains(s))
            {
                this.mStudents.Add(s);
                this.SetupMotives(s);
            }
        }

        internal void SetupMotives(Sim s)
        {
            // Each call here is undone by the matching call in RemoveSim.
            s.AssignRole(this);
            s.Motives.FreezeDecayEverythingExcept(false, kCommoditiesNotToFreeze);
            s.Motives.CreateMotive(this.DrivingCommodity);
        }

        internal void RemoveSim(Sim s)
        {
            s.RemoveRole(this);
            s.Motives.RestoreDecays();
            s.Motives.RemoveMotive(this.DrivingCommodity);
        }

        public abstract void GoToAfterInitializationState();
        public abstract void CleanUpInstance();
        protected void GoToEverybodyLeaveState()
        {
            base.SetState(new EverybodyLeave(this));
            // Called from the end-time alarm, so the handle has already fired and is only cleared.
            this.mExitSituationHandle = AlarmHandle.kInvalidHandle;
        }

        public abstract CommodityKind DrivingCommodity { get; }
        public AcademicDegreeNames Major
        {
            get
            {
                return this.mMajor;
            }
        }

        public class EverybodyLeave : ChildSituation<AcademicSituationBase>
        {
            private AlarmHandle mHandle = AlarmHandle.kInvalidHandle;

            private EverybodyLeave()
            {
            }

            public EverybodyLeave(AcademicSituationBase parent) : base(parent)
            {
            }

            public override void Init(AcademicSituationBase parent)
            {
                // Everyone is sent home 5 minutes of game time after this state starts.
                this.mHandle = AlarmManager.AddAlarm(5f, TimeUnit.Minutes, new AlarmTimerCallback(this.GoHomeAndQuit), "AcademicSituationBase Go Home", AlarmType.AlwaysPersisted, null);
            }

            private void GoHomeAndQuit()
            {
                try
                {
                    // Null or destroyed Sims are skipped; each Sim still present is sent home and
                    // gets an attended-class event for the major.
                    if ((base.Parent.mProfessor != null) && !base.Parent.mProfessor.HasBeenDestroyed)
                    {
                        Sim.MakeSimGoHome(base.Parent.mProfessor, false);
                        EventTracker.SendEvent(new AcademicEvent(EventTypeId.kAttendedUniversityClass, base.Parent.mProfessor, base.Parent.Major));
                    }

                    foreach (Sim sim in base.Parent.mStudents)
                    {
                        if ((sim != null) && !sim.HasBeenDestroyed)
                        {
                            Sim.MakeSimGoHome(sim, false);
                            EventTracker.SendEvent(new AcademicEvent(EventTypeId.kAttendedUniversityClass, sim, base.Parent.Major));
                        }
                    }
                }
                finally
                {
                    // The state exits even if sending a Sim home throws.
                    base.Exit();
                }
            }

            protected override void CleanUp()
            {
                // Removes the go-home alarm if the state ends before it fires.
                AlarmManager.RemoveAlarm(this.mHandle);
                base.CleanUp();
            }
        }

        public class FindStudentSims : ChildSituation<AcademicSituationBase>
        {
            private FindStudentSims()
            {
            }

            public FindStudentSims(AcademicSituationBase parent) : base(parent)
            {
            }

            public override void Init(AcademicSituationBase parent)
            {
                try
                {
                    // Two passes: the first adds every selectable Sim in the major regardless of
                    // the cap; the second fills the remaining places with other Sims in the major.
                    // For example, 3 selectable Sims leave room for 5 more, and if the first pass
                    // already reached 8, the second pass is skipped.
                    foreach (ulong simId in AcademicCareer.sAcademicSims)
                    {
                        SimDescription description = SimDescription.Find(simId);
                        if (((description != null) && (description.CreatedSim != null)) && (description.CreatedSim.IsSelectable && (description.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName == parent.mMajor)))
                        {
                            parent.AddPerson(description.CreatedSim);
                        }
                    }

                    if (parent.mStudents.Count < AcademicSituationBase.kMaxStudents)
                    {
                        foreach (ulong simId2 in AcademicCareer.sAcademicSims)
                        {
                            SimDescription description2 = SimDescription.Find(simId2);
                            if (((description2 != null) && (description2.CreatedSim != null)) && ((description2.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName == parent.mMajor) && !parent.mStudents.Contains(description2.CreatedSim)))
                            {
                                parent.AddPerson(description2.CreatedSim);
                                // The cap is checked only after each add, so the second pass stops
                                // at exactly 8.
                                if (parent.mStudents.Count >= AcademicSituationBase.kMaxStudents)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    parent.SetState(new InstantiateProfessor(parent));
                }
                catch (Exception exception)
                {
                    // On failure the state exits and the exception is thrown again.
                    base.Exit();
                    throw exception;
                }
            }
        }

        public class InstantiateProfessor : ChildSituation<AcademicSituationBase>
        {
            private InstantiateProfessor()
            {
            }

            public InstantiateProfessor(AcademicSituationBase parent) : base(parent)
            {
            }

            public override void Init(AcademicSituationBase parent)
            {
                // Finding and instantiating the professor is deferred to a one-shot simulator task
                // instead of running inside Init.
                Simulator.AddObject(new OneShotFunctionTask(new Function(this.InstantiateProfessorDelegate)));
            }

            public void InstantiateProfessorDelegate()
            {
                try
                {
                    SimDescription professorForMajor = AcademicCareer.GetProfessorForMajor(base.Parent.mMajor);
                    if (professorForMajor != null)
                    {
                        // The professor is instantiated on the situation's lot only if no Sim
                        // exists for them yet.
                        if (professorForMajor.CreatedSim == null)
                        {
                            professorForMajor.Instantiate(base.Parent.Lot);
                        }

                        base.Parent.mProfessor = professorForMajor.CreatedSim;
                        base.Parent.SetupMotives(professorForMajor.CreatedSim);
                    }

                    // Moves on to the subclass state even when no professor is found, in which
                    // case mProfessor stays null.
                    base.Parent.GoToAfterInitializationState();
                }
                catch (Exception exception)
                {
                    base.Exit();
                    throw exception;
                }
            }
        }
    }
}
