/*
 * Lets an actor place an object into an empty containment slot of the clicked target, chosen by
 * nearness to the click point. Init stores the hit point, and a subclass then calls AttachObject,
 * which finds the closest free slot on the target's proxy and reparents the object there. The
 * nested definition offers the interaction only when some object lies within range of the target
 * and the target has an empty containment slot.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.InteractionsShared
{
    public abstract class AttachObjectTempHack : ImmediateInteraction<IActor, IGameObject>
    {
        public Vector3 Point;

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            base.Init(ref parameters);
            // AttachObject reads this point, so Init must run first.
            Point = parameters.Hit.mPoint;
        }

        Slot GetClosestSlot(ObjectGuid objId, Vector3 pos)
        {
            uint retVal = 0u;
            // Comparing squared distances avoids a square root, and starting at float.MaxValue
            // lets the first empty slot win.
            float minDistSqr = float.MaxValue;

            Slot[] containmentSlotNames = Slots.GetContainmentSlotNames(objId);

            foreach (Slot snapSlotName in containmentSlotNames)
            {
                uint slot = (uint)snapSlotName;
                Vector3 slotPos = Slots.GetPositionOfSlot(objId, slot);
                Vector3 diff = slotPos - pos;
                float dist = diff.LengthSqr();
                // Occupied slots are skipped. If every slot is full or none exist, retVal stays 0,
                // so slot 0 is returned to mean "no slot".
                if (dist < minDistSqr && Slots.GetContainedObject(objId, slot) == ObjectGuid.InvalidObjectGuid)
                {
                    retVal = slot;
                    minDistSqr = dist;
                }
            }

            return (Slot)retVal;
        }

        protected bool AttachObject(IGameObject attachObject)
        {
            if (attachObject == null)
            {
                return true;
            }

            IGameObject proxyObj = Target;
            ObjectGuid guid = proxyObj.Proxy.ObjectId;
            Slot closestSlot = GetClosestSlot(guid, Point);
            // A result of 0 means no free slot, so the object stays where it is, though the call
            // still reports true.
            if ((uint)closestSlot != 0u)
            {
                // The object is first detached from any current parent and then parented to the
                // chosen slot.
                attachObject.UnParent();
                attachObject.ParentToSlot(Target, closestSlot);
            }
            return true;
        }

        [DoesntRequireTuning]
        protected abstract class Definition<SnapType, TInteraction> : ImmediateInteractionDefinition<IActor, IGameObject, TInteraction>
            where TInteraction : InteractionInstance, IImmediateInteraction, new()
        {
            public const float RANGE = 40.0f;

            public static IGameObject InRangeObject(IGameObject target)
            {
                // Returns the first object within RANGE of the target's position, or null if there
                // is none.
                IGameObject[] allObjects = new List<IGameObject>(Queries.GetObjects<IGameObject>(target.Position, RANGE)).ToArray();
                if (allObjects.Length <= 0)
                {
                    return null;
                }
                return allObjects[0];
            }

            bool HasAvailableSlots(IGameObject obj)
            {
                Slot[] slotList = obj.GetContainmentSlots();
                foreach (Slot slot in slotList)
                {
                    if (obj.GetContainedObject(slot) == null)
                    {
                        return true;
                    }
                }
                return false;
            }

            protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (InRangeObject(target) != null)
                {
                    if (HasAvailableSlots(target))
                        return true;
                }
                return false;
            }
        }
    }
}
