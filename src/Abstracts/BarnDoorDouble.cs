/*
 * A two-leaf barn door that opens outward and keeps a companion proxy object on the level above.
 * Hand-tool placement creates the proxy through BarnDoorHelper after the base door has been
 * placed. Pickup and Dispose both hand the field back to the helper to destroy it, so the field
 * holds at most one live proxy.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Abstracts
{
    #region BarnDoorDouble

    public abstract class BarnDoorDouble : DoorDouble, IBarnDoor, IBreakDoorNotAllowed
    {
        /// <summary>
        /// Proxy on the level above. It is set and cleared only through BarnDoorHelper, and it is
        /// null when the product defines no proxy.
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
                stateMachineClient.SetParameter("doorType", "door4x1TwoStory");
            }

            return stateMachineClient;
        }

        protected override void SetSacsParameters(StateMachineClient smcDoor, uint doorIndex, CommonDoor.tSide doorSide)
        {
            base.SetSacsParameters(smcDoor, doorIndex, doorSide);
            YesOrNo index = YesOrNo.yes;
            // Every leaf is marked as opening outward; for example, leaf 1 sets the parameter
            // outward1 to yes.
            smcDoor.SetParameter("outward" + doorIndex, index);
        }

        public override void Dispose()
        {
            BarnDoorHelper.DestroyProxyObject(ref mSecondFloorProxyObject);
            base.Dispose();
        }

        public override int GetNumDoors()
        {
            return 2;
        }
    }
    #endregion
}
