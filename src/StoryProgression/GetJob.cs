/*
 * Story progression action that gives a jobless Sim of one age group a career. The constructor
 * does all the choosing: it picks a random eligible Sim, draws a weighted random career from
 * ChooseRandomCareer, and stores the Sim's id plus a creation spec carrying that career's guid,
 * branch and level. IsValid, UpdateDemographics, Execute and ToString each look the Sim up again
 * by that id. Factory maps three action keys to the teen, adult and elder variants.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.StoryProgression
{
    class GetJob : StoryAction
    {                               
        #region Private Constants

        /// <summary>
        /// Applied after the worker-count division, so with the default 2.0 a part-time career with
        /// 4 workers scores 1/4 * 2 = 0.5 in a downtown world.
        /// </summary>
        [Tunable, TunableComment("Range: [0,Inf] Score multiplier for making a part time job more attractive in downtown worlds")]
        private static float kDowntownWorldPTJobAttractivenessMultiplier = 2.0f;

        #endregion

        /// <summary>
        /// Stays 0 when the constructor found no eligible Sim or no career, and IsValid then
        /// reports the action as not runnable.
        /// </summary>
        private ulong mSimDescriptionId;
        /// <summary>
        /// Null in the same case, and Execute returns early when it is null.
        /// </summary>
        private SimUtils.SimCreationSpec mNewSim;
        private float mQuality;
        
        protected override bool IsMajorAction => false;

        protected GetJob(ActionTuning tuning, CASAgeGenderFlags age, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            SimSearchContext searchContext = new SimSearchContext(age);
            // The age filter is passed as the selection predicate, and a null result leaves the
            // action invalid.
            SimDescription sim = SelectRandomSimDescription(searchContext.IsValid, actionParams);
            if (sim != null)
            {
                CandidateJob career = ChooseRandomCareer(sim);
                if (career != null)
                {
                    mSimDescriptionId = sim.SimDescriptionId;
                    // The spec is built from the current Sim and then overwritten with the chosen
                    // career's guid, branch and level.
                    mNewSim = SimUtils.SimCreationSpec.MakeFromSimDescription(sim);
                    mNewSim.CareerChoice = career.CareerChoice.Guid;
                    mNewSim.CareerBranch = career.Branch;
                    mNewSim.CareerLevel = career.Level;
                    mQuality = career.Quality;
                }
            }
        }

        public override bool IsValid()
        {
            if (mSimDescriptionId == 0)
            {
                return false;
            }
            // The Sim may have been removed since construction, so it is looked up again.
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            if (sim != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the Sim's new career to the demographics.
        /// </summary>
        /// <param name="demographics">Used to update the sim (and its household) as necessary.</param>
        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            foreach (Demographics.Demographic demographic in demographics)
            {
                // Each demographic gets the current Sim together with the spec holding the chosen
                // career, so it can account for the change.
                demographic.Modify(sim, mNewSim);
            }
        }

        public override void Execute()
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            if (sim == null || mNewSim == null)
            {
                return;
            }
            // Resolves the stored guid back to a Career that has at least one location.
            Career career = FindCareer();
            // Uses the location closest to the Sim's in-world instance, and the occupation is only
            // acquired when such a location is found.
            CareerLocation bestCareerLocation = Career.FindClosestCareerLocation(sim.CreatedSim, career.Guid);
            bool skipDisplay = bestCareerLocation == null;
            bool join = false;
            if (!skipDisplay)
            {
                AcquireOccupationParameters param = new AcquireOccupationParameters(bestCareerLocation,false,true);
                join = !sim.AcquireOccupation(param);
            }
        }
        
        public override string ToString()
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            // Shows ??? when the Sim can no longer be found.
            return base.ToString() + ": " + (sim != null ? sim.FullName : "???");
        }
        #region Private Helper Methods

        private Career FindCareer()
        {
            if (mNewSim == null)
            {
                return null;
            }
            foreach (Career career in CareerManager.CareerList)
            {
                // Careers without locations are skipped, matching the filter in
                // ChooseRandomCareer, and the first guid match wins.
                if (career.Locations.Count > 0 && career.Guid == mNewSim.CareerChoice)
                {
                    return career;
                }
            }
            return null;
        }
        #endregion

        // Used internally for collecting information about Sims.
        private class SimSearchContext
        {
            CASAgeGenderFlags mAge;

            public SimSearchContext(CASAgeGenderFlags age)
            {
                mAge = age;
            }

            public bool IsValid(SimDescription sim)
            {
                // Service Sims never qualify, whatever their age.
                if (sim.IsServicePerson)
                {
                    return false;
                }
                // Age is a flag set, so any overlap with the requested flags counts, and the Sim
                // must also have a career manager and no occupation.
                if (((sim.Age & mAge) != 0) && sim.CareerManager != null && sim.CareerManager.Occupation == null)
                {
                    return true;
                }
                return false;            
            }
        }

        /// <summary>
        /// A candidate career with the branch and level to start at, whose Weight is its Quality.
        /// </summary>
        private class CandidateJob : IWeightable
        {
            public readonly Career CareerChoice;
            public readonly string Branch;
            public readonly int Level;
            public readonly float Quality;

            public CandidateJob(Career career, string branch, int level, float quality)
            {
                CareerChoice = career;
                Branch = branch;
                Level = level;
                Quality = quality;
            }

            public float Weight => Quality;
        }

        /// <summary>
        /// Search for a career for a given Sim.
        /// </summary>
        /// <param name="sim"></param>
        /// <returns></returns>
        private static CandidateJob ChooseRandomCareer(SimDescription sim)
        {
            CareerManager careerManager = sim.CareerManager;
            List<CandidateJob> acceptableCareers = new List<CandidateJob>();
            bool isDowntown = GameUtils.IsDowntownWorld(); 
            foreach (Career career in CareerManager.CareerList)
            {
                // Careers whose product version isn't installed are skipped.
                if (!GameUtils.IsInstalled(career.SupportedProductVersion))
                {
                    continue;
                }
                // A career the Sim retired from is never offered again.
                if (careerManager.RetiredCareer != null && careerManager.RetiredCareer.Guid == career.Guid)
                {
                    continue;
                }
                // School is not offered as a job.
                if (career is School)
                {
                    continue;
                }
                if (!career.CareerAgeTest(sim))
                {
                    continue;
                }
                // Base weight of 1, lowered by staffing and by current level, and raised downtown
                // for part-time jobs.
                float quality = 1;
                if (career.Locations.Count == 0)
                {
                    continue;
                }
                int workerCount = 0;
                foreach (CareerLocation location in career.Locations)
                {
                    workerCount += location.Workers.Count;
                }
                if (workerCount > 0)
                {
                    // Weight falls with staffing: 4 workers across all locations give 0.25, while
                    // an unstaffed career keeps 1.
                    quality /= workerCount;
                }
                if (isDowntown && career.IsPartTime)
                {
                    quality *= kDowntownWorldPTJobAttractivenessMultiplier;
                }
                Career existingCareer = sim.CareerManager.GetElement(career.Guid) as Career;
                // If the Sim already has an entry for this career, that entry is used so its
                // current branch and level carry over.
                Career selectedCareer = existingCareer ?? career;
                CareerLevel careerLevel = selectedCareer.CurLevel;
                if (careerLevel != null && careerLevel.Level > 0)
                {
                    // Higher levels weigh less, so at level 3 a weight of 0.5 becomes about 0.167,
                    // while level 0 or no level keeps the weight and starts with no branch at
                    // level 0.
                    quality /= careerLevel.Level;
                    acceptableCareers.Add(new CandidateJob(selectedCareer, careerLevel.BranchName, careerLevel.Level, quality));
                }
                else
                {
                    acceptableCareers.Add(new CandidateJob(selectedCareer, null, 0, quality));
                }
            }
            if (acceptableCareers.Count > 0)
            {
                // Picks one candidate using each candidate's Weight, and null is returned when no
                // career passed the filters.
                return RandomUtil.GetWeightedRandomObjectFromList(acceptableCareers.ToArray()) as CandidateJob;
            }
            return null;
        }

        // Creates get job actions for teens, adults and elders.
        private class Factory : StoryActionFactory
        {
            private const string kGetJobTeen = "Get Job (Teen)";
            private const string kGetJobAdult = "Get Job (Adult)";
            private const string kGetJobElder = "Get Job (Elder)";

            public override string[] GetActionKeys()
            {
                return new string[] { kGetJobTeen, kGetJobAdult, kGetJobElder };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                if (actionParams.ActionKey == kGetJobTeen)
                {
                    return new GetJob(tuning, CASAgeGenderFlags.Teen, actionParams);
                }
                if (actionParams.ActionKey == kGetJobAdult)
                {
                    return new GetJob(tuning, CASAgeGenderFlags.Adult, actionParams);
                }
                if (actionParams.ActionKey == kGetJobElder)
                {
                    return new GetJob(tuning, CASAgeGenderFlags.Elder, actionParams);
                }

                // Any other key yields no action.
                return null;
            }
        }
    }
}
