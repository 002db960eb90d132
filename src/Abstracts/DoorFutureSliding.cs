/*
 * A futuristic two-leaf sliding door that uses its own state machine door type. It lets a leaf
 * open only while every leaf is Closed, and then defers to the DoorSliding and DoorDouble checks.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    #region DoorFutureSliding

    public abstract class DoorFutureSliding : DoorSliding, IBreakDoorNotAllowed
    {
        public DoorFutureSliding()
        {
        }

        protected override StateMachineClient AcquireStateMachineClient()
        {
            StateMachineClient stateMachineClient = base.AcquireStateMachineClient();
            if (stateMachineClient != null)
            {
                stateMachineClient.SetParameter("doorType", "doorSlidingDouble2x1");
            }
            return stateMachineClient;
        }

        protected override bool CanOpen(uint doorIndex, ObjectGuid simId)
        {
            bool value = true;
            // For example, if leaf 0 is Opened, the check for leaf 1 fails here, and ToOpen
            // returns true without animating.
            foreach (Door.tState state in mDoorStates)
            {
                value = value && (state == Door.tState.Closed);
            }
            return (value && base.CanOpen(doorIndex, simId));
        }
    }
    #endregion
}
