/*
 * Raises or lowers one sim's celebrity level as a story progression action. The factory turns one
 * of two action keys into an instance. The constructor picks a random eligible sim through
 * SimSearchContext and records that sim's id with a creation spec holding the level it should end
 * at. Multiplier scales the action's weight by the sim's career level and family funds, and
 * IsValid rechecks that the sim still qualifies. UpdateDemographics passes the recorded spec to
 * each demographic, and Execute applies the recorded level, each method finding the sim again by
 * its stored id.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
    class CelebrityLevelModification : StoryAction
    {
        /// <summary>
        /// Compared with &gt;= in Multiplier, so a sim exactly at this level already gets the
        /// multipliers; a sim whose Occupation is not an Occupation counts as level 0.
        /// </summary>
        [Tunable, TunableComment("If the sim is above this career threshold, there is a higher chance of leveling up and lower chance of leveling down. Range: [0, MaximumCareerLevel]. Initial GPE default: 7.")]
        protected static int kCareerLevelThreshold = 7; // Should be less than maximum career level

        /// <summary>
        /// Index 0 scales the level-up weight and index 1 scales the level-down weight; Multiplier
        /// reads both indexes, so the array needs at least two entries.
        /// </summary>
        [Tunable, TunableComment("The first number is applied as a mutipler whenever a sim is above the career threshold and wants to perform celebrity level up. The second number is used if the celebrity's career level is above the threshold but we are considering him for a celebrity level down. Size: 2. Range: [0, Infinity]. Initial GPE default: 1.5f and 0.4f.")]
        protected static float[] kCareerLevelThresholdMultiplers = new float[] { 1.5f, 0.1f }; // Make it more likely that we promote a celebrity from a good career

        /// <summary>
        /// Also compared with &gt;= against FamilyFunds, so funds of exactly this amount qualify.
        /// </summary>
        [Tunable, TunableComment("If the sim's family funds are above this threshold, there is a higher chance of leveling up and lower chance of leveling down. Range: [0, int.MaxValue]. Initial GPE default: 50000.")]
        protected static int kHouseholdWorthThreshold = 50000;

        /// <summary>
        /// Same layout as the career multipliers, and both factors stack when a sim passes both
        /// thresholds.
        /// </summary>
        [Tunable, TunableComment("The first number is applied as a mutipler whenever a sim's family funds are above the money threshold and wants to perform celebrity level up. The second number is used if the celebrity family funds are above the threshold but we are considering him for a celebrity level down. Size: 2. Range: [0, Infinity]. Initial GPE default: 1.5f and 0.4f.")]
        protected static float[] kHouseholdWorthThresholdMultiplers = new float[] { 1.5f, 0.1f }; // Make it more likely that we give a promotion to people from rich families

        /// <summary>
        /// Stays 0 when the constructor found no sim, and IsValid returns false for 0.
        /// </summary>
        ulong mSimDescriptionId;
        /// <summary>
        /// Snapshot of the chosen sim with the celebrity level already changed; UpdateDemographics
        /// and Execute both take the target level from it instead of recomputing it.
        /// </summary>
        SimUtils.SimCreationSpec mNewSim;
        LevelChangeType mType;

        protected override bool IsMajorAction
        {
            get
            {
                return false;
            }
        }

        protected enum LevelChangeType
        {
            LevelUp,
            LevelDown
        }

        /// <summary>
        /// If no sim passes the search, the id stays 0 and mNewSim stays null, which gives an
        /// action that IsValid rejects.
        /// </summary>
        protected CelebrityLevelModification(ActionTuning tuning, LevelChangeType type, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(tuning)
        {
            mType = type;
            SimSearchContext context = new SimSearchContext(type);

            // Candidates must pass context.IsValid, so the chosen sim has a home lot, is outside
            // special households and can move in the requested direction.
            SimDescription creationSim = SelectRandomSimDescription(new SimDescriptionPredicate(context.IsValid), actionParams);
            if (creationSim != null)
            {
                mSimDescriptionId = creationSim.SimDescriptionId;
                mNewSim = SimUtils.SimCreationSpec.MakeFromSimDescription(creationSim);

                switch (mType)
                {
                    case LevelChangeType.LevelUp:
                        // No ceiling check here, because the search already excludes sims at
                        // HighestLevel.
                        mNewSim.CelebrityLevel++;
                        break;
                    case LevelChangeType.LevelDown:
                        // Level down is floored at 0, so a spec at level 0 is left unchanged; the
                        // search already excludes sims at level 0.
                        if (mNewSim.CelebrityLevel > 0)
                        {
                            mNewSim.CelebrityLevel--;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Starts from the base weight and applies up to two factors. Example with the defaults and
        /// a base of 1: a sim at career level 8 with 60000 funds gets 1.5 * 1.5 = 2.25 for a level
        /// up and 0.1 * 0.1 = 0.01 for a level down; with only the funds over the threshold, the
        /// results are 1.5 and 0.1.
        /// </summary>
        public override float Multiplier()
        {
            float multiplier = base.Multiplier();

            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            Occupation career = sim.Occupation as Occupation;
            int careerLevel = (career == null) ? 0 : career.Level;
            int familyFunds = sim.FamilyFunds;

            switch ( mType )
            {
                case LevelChangeType.LevelUp:
                    if (careerLevel >= kCareerLevelThreshold)
                    {
                        multiplier *= kCareerLevelThresholdMultiplers[0];
                    }
                    if (familyFunds >= kHouseholdWorthThreshold)
                    {
                        multiplier *= kHouseholdWorthThresholdMultiplers[0];
                    }
                    break;
                case LevelChangeType.LevelDown:
                    if (careerLevel >= kCareerLevelThreshold)
                    {
                        multiplier *= kCareerLevelThresholdMultiplers[1];
                    }
                    if (familyFunds >= kHouseholdWorthThreshold)
                    {
                        multiplier *= kHouseholdWorthThresholdMultiplers[1];
                    }
                    break;
            }

            return multiplier;
        }

        /// <summary>
        /// Rechecks the live sim instead of trusting the search: a level up needs CanBeCelebrity, a
        /// level down needs IsCelebrity, and a sim that can no longer be found is invalid.
        /// </summary>
        public override bool IsValid()
        {
            if (mSimDescriptionId == 0)
            {
                return false;
            }
            
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            if (sim != null)
            {
                switch (mType)
                {
                    case LevelChangeType.LevelUp:
                        return sim.CanBeCelebrity;
                    case LevelChangeType.LevelDown:
                        return sim.IsCelebrity;
                }
            }

            return false;
        }

        public override void UpdateDemographics(IEnumerable<Sims3.Gameplay.StoryProgression.Demographics.Demographic> demographics)
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            // Update household
            foreach (Demographics.Demographic demographic in demographics)
            {
                // Each demographic gets the current sim and the spec with the changed level, so it
                // can count the sim at its new celebrity level.
                demographic.Modify(sim, mNewSim);
            }
        }

        public override void Execute()
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            if ((sim != null) && (mNewSim != null))
            {
                switch (mType)
                {
                    case LevelChangeType.LevelUp:
                    case LevelChangeType.LevelDown:
                        // Sets the level captured in the spec at construction instead of stepping
                        // the current level, so a level that changed in the meantime is
                        // overwritten with that captured target.
                        sim.CelebrityManager.ForceSetLevel(mNewSim.CelebrityLevel);
                        break;
                }
            }
        }

        public override string ToString()
        {
            SimDescription sim = SimDescription.Find(mSimDescriptionId);
            // Falls back to "???" when the id no longer resolves to a sim.
            return base.ToString() + ": " + ((sim != null) ? sim.FullName : "???");
        }

        /// <summary>
        /// Maps the two action keys to the two level change types; any other key yields null.
        /// </summary>
        private class Factory : StoryActionFactory
        {
            const string kLevelUp = "CelebrityLevelUp";
            const string kLevelDown = "CelebrityLevelDown";

            public override string[] GetActionKeys()
            {
                return new string[] { kLevelUp, kLevelDown };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                if (actionParams.ActionKey == kLevelUp)
                {
                    return new CelebrityLevelModification(tuning, LevelChangeType.LevelUp, actionParams);
                }
                else if (actionParams.ActionKey == kLevelDown)
                {
                    return new CelebrityLevelModification(tuning, LevelChangeType.LevelDown, actionParams);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Carries the level change type into the predicate that SelectRandomSimDescription calls
        /// for each candidate.
        /// </summary>
        class SimSearchContext
        {
            LevelChangeType mType;

            public SimSearchContext(LevelChangeType type)
            {
                mType = type;
            }

            public bool IsValid(SimDescription sim)
            {
                CelebrityManager manager = sim.CelebrityManager;
                // Sims without a celebrity manager are never candidates.
                if (manager == null)
                {
                    return false;
                }

                bool valid = false;
                // Only sims with a home lot outside a special household are considered, in either
                // direction.
                if (sim.LotHome != null && !sim.Household.IsSpecialHousehold)
                {
                    switch (mType)
                    {
                        case LevelChangeType.LevelUp:
                            // A sim already at HighestLevel is excluded, so the constructor's
                            // increment cannot go past it.
                            valid = sim.CanBeCelebrity && manager.Level != CelebrityManager.HighestLevel;
                            break;
                        case LevelChangeType.LevelDown:
                            valid = manager.Level != 0;
                            break;
                    }
                }

                return valid;
            }
        }
    }
}
