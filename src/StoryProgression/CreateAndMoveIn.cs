/*
 * Pairs a household creation with a move-in. The creation action is built from the incoming
 * parameters and the move-in from its own key. In the constructor the move-in picks a lot from the
 * household spec, before any household exists, and after creation runs it receives the real
 * household id.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.StoryProgression
{
    internal class CreateAndMoveIn : CombinationAction
    {
        /// <summary>
        /// "Create Household" is the key CreateHousehold's factory returns, and only that
        /// sub-action gets the caller's parameters. If either cast fails, no lot is picked.
        /// </summary>
        private CreateAndMoveIn(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
            : base(StoryProgressionService.CreateAction(new StoryProgressionService.StoryActionCreationParams("Create Household", actionParams)),
            StoryProgressionService.CreateAction(new StoryProgressionService.StoryActionCreationParams("Move In Household (new)")),
            tuning)
        {
            CreateHousehold actionA = ActionA as CreateHousehold;
            MoveInHousehold actionB = ActionB as MoveInHousehold;
            if (actionA != null && actionB != null)
            {
                actionB.PickLotForHousehold(actionA.NewHousehold);
            }
        }

        protected override bool IsMajorAction
        {
            get { return false; }
        }

        /// <summary>
        /// This hook is needed because CreateHousehold sets HouseholdId only inside Execute, so B
        /// cannot learn it any earlier.
        /// </summary>
        protected override void OnActionACompleted()
        {
            CreateHousehold actionA = ActionA as CreateHousehold;
            MoveInHousehold actionB = ActionB as MoveInHousehold;
            if (actionA != null && actionB != null)
            {
                actionB.SetHouseholdId(actionA.HouseholdId);
            }
        }

        private class Factory : StoryActionFactory
        {
            public override string[] GetActionKeys()
            {
                return new string[] { "Create and Move In" };
            }

            public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
            {
                return new CreateAndMoveIn(tuning, actionParams);
            }
        }
    }
}
