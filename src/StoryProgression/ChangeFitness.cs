/*
 * Applies a small random change to the body shape of one randomly selected sim, as a minor
 * story-progression action. The factory turns one of four action keys into a constructor call with
 * a signed cap on either fitness or weight. The constructor picks the sim, draws the change,
 * clamps it and stores the sim's id plus a spec holding the planned shape. IsValid,
 * UpdateDemographics and Execute each look the sim up again by that stored id and work from the
 * same planned spec.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.StoryProgression
{
    class ChangeFitness : StoryAction
    {
        /// <summary>
        /// The third constructor argument moves fitness and the fourth moves weight, so "Pig Out"
        /// and "Diet" change only weight and "Exercise" and "Slack Off" change only fitness.
        /// </summary>
        private class Factory : StoryActionFactory
        {
            private const string kIncreaseFat = "Pig Out";
            private const string kDecreaseFat = "Diet";
            private const string kIncreaseFit = "Exercise";
            private const string kDecreaseFit = "Slack Off";

            public override string[] GetActionKeys()
            {
                return new string[] { kIncreaseFat, kDecreaseFat, kIncreaseFit, kDecreaseFit };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                if (actionParams.ActionKey == kIncreaseFat)
                {
                    return new ChangeFitness(tuning, actionParams, 0, kMaxBodyShapeChange);
                }
                else if (actionParams.ActionKey == kDecreaseFat)
                {
                    return new ChangeFitness(tuning, actionParams, 0, -kMaxBodyShapeChange);
                }
                else if (actionParams.ActionKey == kIncreaseFit)
                {
                    return new ChangeFitness(tuning, actionParams, kMaxBodyShapeChange, 0); ;
                }
                else if (actionParams.ActionKey == kDecreaseFit)
                {
                    return new ChangeFitness(tuning, actionParams, -kMaxBodyShapeChange, 0);
                }
                // An unrecognised key produces no action.
                return null;
            }
        }

        /// <summary>
        /// Used as an absolute cap; the factory negates it for the decreasing actions.
        /// </summary>
        [TunableComment("[Range: [0,1] Maximum amount that fitness/fatness/thinness can change in one go")]
        [Tunable]
        private static float kMaxBodyShapeChange = 0.5f;
        
        /// <summary>
        /// Stays 0 when no sim could be selected, which makes IsValid return false.
        /// </summary>
        private ulong mSimDescriptionId;
        private SimUtils.SimCreationSpec mNewSim;

        protected override bool IsMajorAction
        {
            get
            {
                return false;
            }
        }

        protected ChangeFitness(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams, float fitnessAmount, float fatnessAmount)
            : base(tuning)
        {
            SimDescription simDesc = SelectRandomSimDescription(null, actionParams);
            if (simDesc != null)
            {
                // Each delta is drawn from the range between 0 and its signed cap, so an axis
                // whose cap is 0 gets no change.
                float deltaFitness = RandomUtil.GetFloat(0, fitnessAmount);
                float deltaFatness = RandomUtil.GetFloat(0, fatnessAmount);
                float newFitness = simDesc.Fitness + deltaFitness;
                float newWeight = simDesc.Weight + deltaFatness;

                // Fitness is clamped to [0,1] and weight to [-1,1]; for example, a weight of 0.8
                // plus a drawn 0.4 gives 1.2, which is stored as 1.0.
                if (newFitness > 1.0f)
                {
                    newFitness = 1.0f;
                }
                else if (newFitness < 0f)
                {
                    newFitness = 0f;
                }

                if (newWeight > 1.0f)
                {
                    newWeight = 1.0f;
                }
                else if (newWeight < -1.0f)
                {
                    newWeight = -1.0f;
                }

                mSimDescriptionId = simDesc.SimDescriptionId;
                // The plan is a spec copied from the current description with only fitness and
                // weight replaced; Execute applies those two values.
                mNewSim = SimUtils.SimCreationSpec.MakeFromSimDescription(simDesc);
                mNewSim.Fitness = newFitness;
                mNewSim.Weight = newWeight;
            }
        }

        public override bool IsValid()
        {
            if (mSimDescriptionId == 0)
            {
                return false;
            }
            SimDescription desc = SimDescription.Find(mSimDescriptionId);
            if (desc != null)
            {
                return true;
            }
            return false;
        }

        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            // Pairs the sim's current description with the planned spec for every demographic.
            SimDescription simDesc = SimDescription.Find(mSimDescriptionId);
            foreach (Demographics.Demographic demo in demographics)
            {
                demo.Modify(simDesc, mNewSim);
            }
        }

        public override void Execute()
        {
            SimDescription simDesc = SimDescription.Find(mSimDescriptionId);
            // Does nothing if the sim can no longer be found or no plan was made.
            if (simDesc != null && mNewSim!=null)
            {
                simDesc.ForceSetBodyShape(mNewSim.Weight, mNewSim.Fitness);
            }
        }

        public override string ToString()
        {
            SimDescription simDesc = SimDescription.Find(mSimDescriptionId);
            return base.ToString() + ": " + ((simDesc != null) ? simDesc.FullName : "???");
        }
    }
}
