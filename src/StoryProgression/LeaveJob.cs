/*
 * Story progression action that picks one random sim of a given age band who holds a career, then
 * makes them quit, retire, or, in the Fired case, calls DemoteSim on their career. The nested
 * factory maps each action key to an age mask and a LeaveType. The constructor uses
 * SimSearchContext.IsValid as the filter for SelectRandomSimDescription and stores the chosen
 * sim's id plus a SimCreationSpec copy with no career choice. IsValid, UpdateDemographics, Execute
 * and ToString each look the sim up again by that stored id, so a sim that is gone makes the
 * action invalid or a no-op.
 */
using Sims3.Gameplay.CAS;
using static Sims3.Gameplay.CAS.SimUtils;
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System.Collections.Generic;
namespace Sims3.Gameplay.StoryProgression
{
    internal class LeaveJob : StoryAction
    {
        /// <summary>
        /// Chosen per action key by the factory; it selects both the eligibility rule in
        /// SimSearchContext and the Career call made in Execute.
        /// </summary>
        protected enum LeaveType
        {
            Quit,
            Fired,
            Retire
        }

        #region StoryActionFactory
        private class Factory : StoryActionFactory
        {
            #region Internal Actions
            private const string kQuitJobTeen = "Quit Job (Teen)";
            private const string kQuitJobAdult = "Quit Job (Adult)";
            private const string kQuitJobElder = "Quit Job (Elder)";
            private const string kGetFiredTeen = "Get Fired (Teen)";
            private const string kGetFiredAdult = "Get Fired (Adult)";
            private const string kGetFiredElder = "Get Fired (Elder)";
            private const string kRegireElder = "Retire (Elder)";
            #endregion

            /// <summary>
            /// CreateAction matches keys by string equality, so each key listed here needs a
            /// matching branch there.
            /// </summary>
            public override string[] GetActionKeys()
            {
                return new string[] { kQuitJobTeen, kQuitJobAdult, kQuitJobElder, kGetFiredTeen, kGetFiredElder, kGetFiredAdult, kRegireElder };
            }

            /// <summary>
            /// Teen keys match only teens, Adult keys the combined YoungAdult|Adult mask, and Elder
            /// keys only elders; Retire is offered only for elders. An unknown key returns null. If
            /// the constructor finds no sim, the returned action reports itself invalid.
            /// </summary>
            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                if (actionParams.ActionKey == kQuitJobTeen)
                    return new LeaveJob(tuning, CASAgeGenderFlags.Teen, LeaveType.Quit, actionParams);
                else if (actionParams.ActionKey == kQuitJobAdult)
                    return new LeaveJob(tuning, CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult, LeaveType.Quit, actionParams);
                else if (actionParams.ActionKey == kQuitJobElder)
                    return new LeaveJob(tuning, CASAgeGenderFlags.Elder, LeaveType.Quit, actionParams);
                else if (actionParams.ActionKey == kGetFiredTeen)
                    return new LeaveJob(tuning, CASAgeGenderFlags.Teen, LeaveType.Fired, actionParams);
                else if (actionParams.ActionKey == kGetFiredAdult)
                    return new LeaveJob(tuning, CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult, LeaveType.Fired, actionParams);
                else if (actionParams.ActionKey == kGetFiredElder)
                    return new LeaveJob(tuning, CASAgeGenderFlags.Elder, LeaveType.Fired, actionParams);
                else if (actionParams.ActionKey == kRegireElder)
                    return new LeaveJob(tuning, CASAgeGenderFlags.Elder, LeaveType.Retire, actionParams);
                else
                    return null;
            }
        }
        #endregion

        /// <summary>
        /// Carries the age mask and leave type into the candidate filter, since
        /// SelectRandomSimDescription takes only a SimDescription predicate.
        /// </summary>
        private class SimSearchContext
        {
            private CASAgeGenderFlags mAge;
            private LeaveType mLeaveType;

            public SimSearchContext(CASAgeGenderFlags age, LeaveType type)
            {
                mAge = age;
                mLeaveType = type;
            }

            public bool IsValid(SimDescription sim)
            {
                // Age is tested as a bit mask; any age flag set by the factory matches,
                // so "Adult" keys pick young adults and adults.
                if (((sim.Age & mAge) != 0))
                {
                    // Only sims whose occupation is a Career qualify; other occupations and sims
                    // with no career manager are rejected.
                    if ((sim.CareerManager != null) && (sim.CareerManager.OccupationAsCareer != null))
                    {
                        // Bosses are excluded from quitting and firing but may still be picked to
                        // retire.
                        if (mLeaveType != LeaveType.Retire && sim.CareerManager.IsBoss)
                            return false;
                        Career career = sim.CareerManager.OccupationAsCareer;
                        if (mLeaveType == LeaveType.Retire)
                        {
                            // Retiring needs a career that allows it and a sim who has no retired
                            // career recorded yet.
                            if (!career.CanRetire() || (sim.CareerManager.RetiredCareer != null))
                                return false;
                        }
                        // Firing only targets entry-level sims: a sim at level 3 is rejected,
                        // while one at level 1 passes.
                        if (mLeaveType == LeaveType.Fired && career.CurLevel.Level > 1)
                            return false;
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Zero means no sim was selected, and IsValid treats that as invalid.
        /// </summary>
        private ulong mSimDescriptionId;
        /// <summary>
        /// Snapshot of the chosen sim, used as the after state for demographics; it stays null when
        /// no sim is found, which makes Execute do nothing.
        /// </summary>
        private SimCreationSpec mNewSim;
        private LeaveType mLeaveType;

        protected LeaveJob(ActionTuning tuning, CASAgeGenderFlags age, LeaveType type, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
			SimSearchContext context = new SimSearchContext(age, type);
			SimDescription sd = SelectRandomSimDescription(context.IsValid, actionParams);
            if (sd != null)
            {
                mSimDescriptionId = sd.SimDescriptionId;
                mNewSim = SimCreationSpec.MakeFromSimDescription(sd);
                mLeaveType = type;
                // Clearing the career choice makes the spec describe the sim as they will be after
                // leaving work.
                mNewSim.CareerChoice = OccupationNames.Undefined;
            }
        }

        protected override bool IsMajorAction
        {
            get { return false; }
        }

        /// <summary>
        /// Rechecked separately from construction, since the sim may have been removed or lost the
        /// career in the meantime.
        /// </summary>
        public override bool IsValid()
        {
            if (mSimDescriptionId == 0)
                return false;
            SimDescription sim = SimDescription.Find(mSimDescriptionId);

            return ((sim != null) && (sim.CareerManager.OccupationAsCareer != null));
        }

        /// <summary>
        /// Each demographic receives the current sim and the career-less spec, so it can compare
        /// the sim before and after leaving.
        /// </summary>
        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            SimDescription oldSim = SimDescription.Find(mSimDescriptionId);
            foreach (Demographics.Demographic d in demographics)
            {
                d.Modify(oldSim, mNewSim);
            }
        }

        public override void Execute()
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            if (sim != null && mNewSim != null)
            {
                // The career is read again here rather than taken from construction, and the
                // method stops if it is gone.
                Career c = sim.CareerManager.OccupationAsCareer;
                if (c == null)
                    return;
                switch (mLeaveType)
                {
                    // The Fired case calls DemoteSim on the career rather than LeaveJob.
                    case LeaveType.Fired:
                        c.DemoteSim();
                        break;
                    case LeaveType.Quit:
                        c.LeaveJob(Career.LeaveJobReason.kQuit);
                        break;
                    case LeaveType.Retire:
                        c.Retire();
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the sim's name, or ??? once the id no longer resolves.
        /// </summary>
        public override string ToString()
        {
            SimDescription sd = SimDescription.Find(mSimDescriptionId);
            return base.ToString() + ": " + (sd != null ? sd.FullName : "???");
        }
    }
}
