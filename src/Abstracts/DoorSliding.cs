/*
 * A two-leaf sliding door. It sets the sliding door type on the state machine, is refused velvet
 * ropes by DoorDouble's slot check, and opens a leaf only when every leaf is Closed.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    #region DoorSliding

    public abstract class DoorSliding : DoorDouble, IBreakDoorNotAllowed
    {
        public DoorSliding()
        {
        }

        protected override StateMachineClient AcquireStateMachineClient()
        {
            StateMachineClient stateMachineClient = base.AcquireStateMachineClient();
            if (stateMachineClient != null)
            {
                stateMachineClient.SetParameter("doorType", "doorSliding");
            }
            return stateMachineClient;
        }

        protected override bool CanOpen(uint doorIndex, ObjectGuid simId)
        {
            bool value = true;
            // A Locked or Opened leaf anywhere blocks opening of either leaf, before the
            // DoorDouble and Door checks run.
            foreach (Door.tState state in mDoorStates)
            {
                value = value && (state == Door.tState.Closed);
            }
            return (value && base.CanOpen(doorIndex, simId));
        }
    }
    #endregion
}
