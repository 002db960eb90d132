/*
 * Story-progression action that picks a random sim with no academic occupation and no completed
 * degree, and grants them a completed degree. The constructor chooses the sim and degree and
 * stores only the sim's id, plus a creation spec describing the sim as a graduate. IsValid later
 * looks the sim up by that id and repeats the same checks. UpdateDemographics hands each
 * demographic the current description and the modified spec, and Execute force-adds the degree.
 * The nested Factory creates the action for its single action key.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.CAS;
using static Sims3.Gameplay.CAS.SimUtils;
using Sims3.Gameplay.Academics;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
    internal class AddAcademicsDegree : StoryAction
    {
        protected override bool IsMajorAction { get { return false; } }

        private class SimSearchContext
        {
            public SimSearchContext()
            {
            }

            /// <summary>
            /// These are the same conditions the outer IsValid checks again, by id, before the
            /// action runs.
            /// </summary>
            public bool IsValid(SimDescription sim)
            {
                if ((sim != null) && (sim.CareerManager != null)
                    && (sim.CareerManager.OccupationAsAcademicCareer == null)
                    && (sim.CareerManager.DegreeManager != null)
                    && (sim.CareerManager.DegreeManager.HasCompletedAnyDegree() == false))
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

        /// <summary>
        /// If no sim qualifies or no suitable degree is found, mSimDescriptionId stays 0 and
        /// mNewSim stays null, so IsValid returns false.
        /// </summary>
        protected AddAcademicsDegree(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams) : base (tuning)
        {
            SimSearchContext searchContext = new SimSearchContext();
            SimDescription sim = SelectRandomSimDescription(new SimDescriptionPredicate(searchContext.IsValid), actionParams);

            if (sim != null)
            {
                mDegreeName = AcademicDegreeManager.ChooseWeightRandomSuitableDegree(sim);
                if (mDegreeName != AcademicDegreeNames.Undefined)
                {
                    mSimDescriptionId = sim.SimDescriptionId;
                    mNewSim = SimCreationSpec.MakeFromSimDescription(sim);
                    // The spec is a copy that describes the sim after graduating, for use by
                    // UpdateDemographics.
                    mNewSim.IsAcademicDegreeGraduate = true;
                }
            }            
        }

        public override bool IsValid()
        {
            // Zero means the constructor found no usable sim.
            if (mSimDescriptionId != 0)
            {
                SimDescription sim = SimDescription.Find(mSimDescriptionId);

                if (sim != null && sim.CareerManager != null 
                    && (sim.CareerManager.OccupationAsAcademicCareer == null)
                    && (sim.CareerManager.DegreeManager != null)
                    && (sim.CareerManager.DegreeManager.HasCompletedAnyDegree() == false))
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

            if ((sim != null) && (mNewSim != null) && (sim.CareerManager != null))
            {
                AcademicDegreeManager degreeManager = sim.CareerManager.DegreeManager;

                if (degreeManager != null)
                {
                    // The returned degree is not used further.
                    AcademicDegree degree = degreeManager.ForceAddCompletedDegree(sim, mDegreeName);                    
                }                
            }
        }

        public override string ToString()
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);

            // Shows "???" when the sim can no longer be found.
            return base.ToString() + ": " + ((sim != null) ? sim.FullName : "???");
        }

        private class Factory : Sims3.Gameplay.StoryProgression.StoryActionFactory
        {
            #region Action Names
            private const string kAddAcademicsDegree = "AddAcademicsDegree";
            #endregion

            #region StoryActionFactory Standard Members
            public override string[] GetActionKeys()
            {
                return new string[] { kAddAcademicsDegree };
            }
            #endregion

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                // Returns null for any key other than its own.
                if (actionParams.ActionKey == kAddAcademicsDegree)
                {
                    return new AddAcademicsDegree(tuning, actionParams);
                }

                return null;
            }
        }
    }
}
