/*
 * Chains two story actions into one: validity needs both, multipliers multiply, demographics go to
 * both, and Execute runs A then B with a hook after each so subclasses can hand results from A to
 * B.
 */
using System.Collections.Generic;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.StoryProgression
{
    public abstract class CombinationAction : StoryAction
    {
        public StoryAction ActionA;
        public StoryAction ActionB;

        public CombinationAction(StoryAction actionA, StoryAction actionB, ActionTuning tuning)
            : base(tuning)
        {
            ActionA = actionA;
            ActionB = actionB;
        }

        /// <summary>
        /// Example: multipliers of 0.5 and 0.2 give 0.1, and a zero on either side zeroes the
        /// combination.
        /// </summary>
        public override float Multiplier()
        {
            return ActionA.Multiplier() * ActionB.Multiplier();
        }

        public override bool IsValid()
        {
            return ActionA.IsValid() && ActionB.IsValid();
        }

        public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
        {
            ActionA.UpdateDemographics(demographics);
            ActionB.UpdateDemographics(demographics);
        }

        /// <summary>
        /// The order is fixed. OnActionACompleted runs after A and before B, so it is where data
        /// created by A can reach B before B executes.
        /// </summary>
        public override void Execute()
        {
            ActionA.Execute();
            OnActionACompleted();
            ActionB.Execute();
            OnActionBCompleted();
        }

        public override string ToString()
        {
            return base.ToString() + ": " + ActionA.ToString() + ", " + ActionB.ToString();
        }

        protected virtual void OnActionACompleted() { }
        protected virtual void OnActionBCompleted() { }
    }
}
