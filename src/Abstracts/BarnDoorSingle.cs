/*
 * A one-leaf barn door with the same proxy life cycle as the two-leaf one. The proxy on the level
 * above is made after base placement, and it is removed on pickup and in Dispose before the base
 * door is disposed. The door sets its own two-story door type on the state machine and reports a
 * single leaf.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    #region BarnDoorSingle

    public abstract class BarnDoorSingle : DoorSingle, IBarnDoor, IBreakDoorNotAllowed
    {
        /// <summary>
        /// Upper-level proxy, or null when none was made or it has already been destroyed.
        /// </summary>
        GameObject mSecondFloorProxyObject;

        #region HandlingCreationPlacement
        public override void OnHandToolPlacement()
        {
            base.OnHandToolPlacement();

            BarnDoorHelper.SharedOnHandToolPlacement(this, ref mSecondFloorProxyObject);
        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            base.OnHandToolPickup(pickupType);

            BarnDoorHelper.SharedOnHandToolPickup(this, ref mSecondFloorProxyObject);
        }
        #endregion

        protected override StateMachineClient AcquireStateMachineClient()
        {
            StateMachineClient stateMachineClient = base.AcquireStateMachineClient();
            if (stateMachineClient != null)
            {
                stateMachineClient.SetParameter("doorType", "door2x1TwoStory");
            }

            return stateMachineClient;
        }

        public override void Dispose()
        {
            BarnDoorHelper.DestroyProxyObject(ref mSecondFloorProxyObject);
            base.Dispose();
        }

        public override int GetNumDoors()
        {
            return 1;
        }
    }
    #endregion
}
