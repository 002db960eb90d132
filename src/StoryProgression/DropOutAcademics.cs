/*
 * Story-progression action that makes a randomly chosen academic student who is not a professor
 * quit their academic career. The constructor stores the sim's id and a creation spec with the
 * career fields emptied, describing the sim after dropping out. IsValid repeats the selection test
 * on the current description found by id. UpdateDemographics passes the description and that spec
 * to each demographic, and Execute quits the job. The nested Factory creates the action for its
 * single key.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Academics;
using Sims3.Gameplay.CAS;
using static Sims3.Gameplay.CAS.SimUtils;
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
    internal class DropOutAcademics : StoryAction
    {
        #region StoryAction implementation

        protected override bool IsMajorAction { get { return false; } }

        private class SimSearchContext
        {
            public SimSearchContext()
            {
            }

            public bool IsValid(SimDescription sim)
            {
                // Professors are excluded, so only students are picked.
                if ((sim != null) && (sim.OccupationAsAcademicCareer != null) && (sim.OccupationAsAcademicCareer.IsProfessor == false))
                {
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region State

        ulong mSimDescriptionId;
        SimCreationSpec mNewSim;
        #endregion

        protected DropOutAcademics(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            SimSearchContext searchContext = new SimSearchContext();
            SimDescription sim = SelectRandomSimDescription(new SimDescriptionPredicate(searchContext.IsValid), actionParams);

            // If no sim qualifies, the id stays 0, which makes IsValid return false.
            if (sim != null)
            {
                mSimDescriptionId = sim.SimDescriptionId;
                mNewSim = SimCreationSpec.MakeFromSimDescription(sim);
                // No career, level 0 and no branch describe the sim's state after quitting, for
                // the demographics.
                mNewSim.CareerChoice = OccupationNames.Undefined;
                mNewSim.CareerLevel = 0;
                mNewSim.CareerBranch = null;
            }            
        }

        public override bool IsValid()
        {
            if (mSimDescriptionId != 0)
            {
                SimDescription sim = SimDescription.Find(mSimDescriptionId);

                if (sim != null &&( sim.OccupationAsAcademicCareer != null) && (sim.OccupationAsAcademicCareer.IsProfessor == false))
                {
                    return true;
                }
            }

            return false;
        }

        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);

            foreach (Demographics.Demographic demo in demographics)
            {
                demo.Modify(sim, mNewSim);
            }
        }

        public override void Execute()
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            if ((sim != null) && (mNewSim != null))
            {
                AcademicCareer career = sim.CareerManager.OccupationAsAcademicCareer;

                // The academic career is read again at execution time; if the sim no longer has
                // one, nothing happens.
                if (career == null)
                {
                    return;
                }

                // kQuit is passed as the reason for leaving.
                career.LeaveJob(Career.LeaveJobReason.kQuit);                
            }
        }

        public override string ToString()
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);

            return base.ToString() + ": " + ((sim != null) ? sim.FullName : "???");
        }

        private class Factory : Sims3.Gameplay.StoryProgression.StoryActionFactory
        {
            #region Action Names
            private const string kDropOutAcademics = "DropOutAcademics";
            #endregion

            #region StoryActionFactory Standard Members
            public override string[] GetActionKeys()
            {
                return new string[] { kDropOutAcademics };
            }
            #endregion

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                // Returns null for any key other than its own.
                if (actionParams.ActionKey == kDropOutAcademics)
                {
                    return new DropOutAcademics(tuning, actionParams);
                }

                return null;
            }
        }
    }
}
