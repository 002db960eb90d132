/*
 * Story-progression action that enrolls a randomly chosen sim, young adult or older and not
 * already in an academic career, in a weighted-random suitable degree. The constructor chooses the
 * sim and degree and stores the id with a creation spec forced into the student state. IsValid
 * later checks only that the sim still exists and has no academic career. UpdateDemographics gives
 * each demographic the current description and that spec. Execute enrolls the sim with a randomly
 * chosen number of courses per day. The nested Factory creates the action for its single key.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.CAS;
using static Sims3.Gameplay.CAS.SimUtils;
using Sims3.Gameplay.Academics;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
    internal class EnrollAcademics : StoryAction
    {
        protected override bool IsMajorAction { get { return false; } }

        private class SimSearchContext
        {
            public SimSearchContext()
            {
            }

            public bool IsValid(SimDescription sim)
            {
                if (sim.YoungAdultOrAbove && sim.OccupationAsAcademicCareer == null)
                {
                    return true;
                }

                return false;
            }
        }


        #region State

        ulong mSimDescriptionId;
        SimCreationSpec mNewSim;
        AcademicDegreeNames mDegreeName;
        #endregion

        protected EnrollAcademics(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams) : base (tuning)
        {
            SimSearchContext searchContext = new SimSearchContext();
            SimDescription sim = SelectRandomSimDescription(new SimDescriptionPredicate(searchContext.IsValid), actionParams);

            // With no sim or an Undefined degree, the id stays 0 and IsValid returns false.
            if (sim != null)
            {
                mDegreeName = AcademicDegreeManager.ChooseWeightRandomSuitableDegree(sim);
                if (mDegreeName != AcademicDegreeNames.Undefined)
                {
                    mSimDescriptionId = sim.SimDescriptionId;
                    mNewSim = SimCreationSpec.MakeFromSimDescription(sim);
                    // The spec describes the sim as a student, for use by the demographics.
                    mNewSim.ForceToBeAcademicCareerStudent();
                }
            }            
        }

        public override bool IsValid()
        {
            if (mSimDescriptionId != 0)
            {
                SimDescription sim = SimDescription.Find(mSimDescriptionId);

                // Only the academic career is checked again here; age is not.
                if (sim != null && sim.OccupationAsAcademicCareer == null)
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
            if ((sim != null) && (mNewSim != null) && (mDegreeName != AcademicDegreeNames.Undefined))
            {
                // A random daily course count is chosen at execution time, not in the constructor.
                // The enrollment result is not used.
                UInt32 coursesPerDay = AcademicCareer.ChooseRandomCoursesPerDay();
                bool ok = AcademicCareer.EnrollSimInAcademicCareer(sim, mDegreeName, coursesPerDay);                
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
            private const string kEnrollAcademics = "EnrollAcademics";
            #endregion

            #region StoryActionFactory Standard Members
            public override string[] GetActionKeys()
            {
                return new string[] { kEnrollAcademics };
            }
            #endregion

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                // Returns null for any key other than its own.
                if (actionParams.ActionKey == kEnrollAcademics)
                {
                    return new EnrollAcademics(tuning, actionParams);
                }

                return null;
            }
        }
    }
}
