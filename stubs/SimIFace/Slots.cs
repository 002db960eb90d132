// Stand-in for the engine's Slots: which object is parented to which slot of which other object, the slot names an object
// offers (as the host registers them, for an object or for every object of a model) and where a slot lies (at its owner's position,
// or where the host placed it from its owner, as a model's geometry or a built pool's lanes give it).
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public static class Slots
    {
        private sealed class Attachment
        {
            public ObjectGuid Parent;
            public uint Slot;
            public Vector3 Offset;
        }

        private static readonly Dictionary<ulong, Attachment> sParents = new Dictionary<ulong, Attachment>();
        private static readonly Dictionary<ulong, Slot[]> sContainmentSlots = new Dictionary<ulong, Slot[]>();
        private static readonly Dictionary<ulong, Slot[]> sRoutingSlots = new Dictionary<ulong, Slot[]>();
        private static readonly Dictionary<ResourceKey, Slot[]> sModelContainmentSlots = new Dictionary<ResourceKey, Slot[]>();
        private static readonly Dictionary<ResourceKey, Slot[]> sModelRoutingSlots = new Dictionary<ResourceKey, Slot[]>();
        private static readonly HashSet<string> sDisabledSlots = new HashSet<string>();
        private static readonly Dictionary<string, Vector3> sSlotOffsets = new Dictionary<string, Vector3>();

        public static Slot Hash(string name)
        {
            return (Slot)ResourceUtils.HashString32(name);
        }

        public static void SetSlotNames(ObjectGuid owner, Slot[] containmentSlots, Slot[] routingSlots)
        {
            sContainmentSlots[owner.Value] = containmentSlots ?? new Slot[0];
            sRoutingSlots[owner.Value] = routingSlots ?? new Slot[0];
        }

        // The slots of a model: every object created from that resource offers them.
        public static void SetSlotNames(ResourceKey model, Slot[] containmentSlots, Slot[] routingSlots)
        {
            sModelContainmentSlots[model] = containmentSlots ?? new Slot[0];
            sModelRoutingSlots[model] = routingSlots ?? new Slot[0];
        }

        public static Slot[] GetContainmentSlotNames(ObjectGuid owner)
        {
            return Find(sContainmentSlots, sModelContainmentSlots, owner);
        }

        public static Slot[] GetRoutingSlotNames(ObjectGuid owner)
        {
            return Find(sRoutingSlots, sModelRoutingSlots, owner);
        }

        private static Slot[] Find(Dictionary<ulong, Slot[]> byObject, Dictionary<ResourceKey, Slot[]> byModel, ObjectGuid owner)
        {
            Slot[] slots;
            ScriptProxy proxy = ScriptProxy.FindPreInit(owner);
            if (byObject.TryGetValue(owner.Value, out slots) || (proxy != null && byModel.TryGetValue(proxy.GetResourceKey(), out slots)))
            {
                return (Slot[])slots.Clone();
            }
            return new Slot[0];
        }

        // Where an object's slot lies from the object: right, up and forward of it, in metres.
        public static void SetSlotOffset(ObjectGuid owner, Slot slot, Vector3 offset)
        {
            sSlotOffsets[owner.Value + ":" + (uint)slot] = offset;
        }

        public static void SetSlotEnabled(ObjectGuid owner, uint slot, bool enabled)
        {
            string key = owner.Value + ":" + slot;
            if (enabled)
            {
                sDisabledSlots.Remove(key);
            }
            else
            {
                sDisabledSlots.Add(key);
            }
        }

        public static bool IsSlotEnabled(ObjectGuid owner, uint slot)
        {
            return !sDisabledSlots.Contains(owner.Value + ":" + slot);
        }

        public static bool IsSuccess(TransformParentingReturnCode code)
        {
            return code == TransformParentingReturnCode.Success;
        }

        public static TransformParentingReturnCode CanAttachToSlot(ObjectGuid child, ObjectGuid parent, uint slot, bool checkOccupied)
        {
            if (!child.IsValid || !parent.IsValid || child == parent || !IsSlotEnabled(parent, slot))
            {
                return TransformParentingReturnCode.InvalidParentSlot;
            }
            ObjectGuid occupant = GetContainedObject(parent, slot);
            return checkOccupied && occupant.IsValid && occupant != child ? TransformParentingReturnCode.InvalidParentSlot : TransformParentingReturnCode.Success;
        }

        public static TransformParentingReturnCode AttachToSlot(ObjectGuid child, ObjectGuid parent, uint slot, bool bindPose)
        {
            Vector3 offset = Vector3.Zero;
            Vector3 forward = Vector3.UnitZ;
            return AttachToSlot(child, parent, slot, bindPose, ref offset, ref forward, 0f);
        }

        public static TransformParentingReturnCode AttachToSlot(ObjectGuid child, ObjectGuid parent, uint slot, bool bindPose, bool forceBindPose)
        {
            return AttachToSlot(child, parent, slot, bindPose);
        }

        /// <summary>
        /// In this stub the child is only moved to the slot position plus offset, while bindPose,
        /// forward and angle are ignored and the child is never turned; the engine passes them on
        /// with the attachment.
        /// </summary>
        public static TransformParentingReturnCode AttachToSlot(ObjectGuid child, ObjectGuid parent, uint slot, bool bindPose, ref Vector3 offset, ref Vector3 forward, float angle)
        {
            TransformParentingReturnCode code = CanAttachToSlot(child, parent, slot, false);
            if (code != TransformParentingReturnCode.Success)
            {
                return code;
            }
            Attachment attachment = new Attachment();
            attachment.Parent = parent;
            attachment.Slot = slot;
            attachment.Offset = offset;
            sParents[child.Value] = attachment;
            Objects.SetPosition(child, GetPositionOfSlot(parent, slot) + offset);
            return code;
        }

        public static TransformParentingReturnCode AttachToSlot(ObjectGuid child, ObjectGuid parent, uint slot, bool bindPose, bool forceBindPose, ref Vector3 offset, ref Vector3 forward, float angle)
        {
            return AttachToSlot(child, parent, slot, bindPose, ref offset, ref forward, angle);
        }

        public static TransformParentingReturnCode AttachToSlot(ObjectGuid child, ObjectGuid parent, Slot slot, bool bindPose)
        {
            return AttachToSlot(child, parent, (uint)slot, bindPose);
        }

        public static TransformParentingReturnCode AttachToSlot(ObjectGuid child, ObjectGuid parent, Slot slot, bool bindPose, bool forceBindPose, ref Vector3 offset, ref Vector3 forward, float angle)
        {
            return AttachToSlot(child, parent, (uint)slot, bindPose, ref offset, ref forward, angle);
        }

        public static TransformParentingReturnCode AttachToBone(ObjectGuid child, ObjectGuid parent, uint bone, bool bindPose, ref Vector3 offset, ref Vector3 rotation, float angle)
        {
            return AttachToSlot(child, parent, bone, bindPose, ref offset, ref rotation, angle);
        }

        public static bool DetachFromSlot(ObjectGuid child)
        {
            return sParents.Remove(child.Value);
        }

        public static ObjectGuid GetParentId(ObjectGuid child)
        {
            Attachment attachment;
            return sParents.TryGetValue(child.Value, out attachment) ? attachment.Parent : ObjectGuid.InvalidObjectGuid;
        }

        /// <summary>
        /// In this stub isBone always comes back false, even after AttachToBone, because bones are
        /// kept as plain slots; the engine reports whether the parent point is a bone.
        /// </summary>
        public static Slot GetParentSlot(ObjectGuid child, ref bool isBone)
        {
            Attachment attachment;
            isBone = false;
            return sParents.TryGetValue(child.Value, out attachment) ? (Slot)attachment.Slot : Slot.None;
        }

        public static ObjectGuid GetContainedObject(ObjectGuid parent, uint slot)
        {
            foreach (KeyValuePair<ulong, Attachment> pair in sParents)
            {
                if (pair.Value.Parent == parent && pair.Value.Slot == slot)
                {
                    return new ObjectGuid(pair.Key);
                }
            }
            return ObjectGuid.InvalidObjectGuid;
        }

        public static ObjectGuid[] GetChildren(ObjectGuid parent, Slot slot)
        {
            List<ObjectGuid> children = new List<ObjectGuid>();
            foreach (KeyValuePair<ulong, Attachment> pair in sParents)
            {
                if (pair.Value.Parent == parent && pair.Value.Slot == (uint)slot)
                {
                    children.Add(new ObjectGuid(pair.Key));
                }
            }
            return children.ToArray();
        }

        public static Vector3 GetPositionOfSlot(ObjectGuid owner, uint slot)
        {
            Vector3 offset;
            if (!sSlotOffsets.TryGetValue(owner.Value + ":" + slot, out offset))
            {
                return Objects.GetPosition(owner);
            }
            Matrix44 transform = Objects.GetTransform(owner);
            return Objects.GetPosition(owner) + transform.right.V3 * offset.x + transform.up.V3 * offset.y + transform.at.V3 * offset.z;
        }

        public static Vector3 GetPositionOfSlot(ObjectGuid owner, uint slot, uint ageGenderSpecies, bool isExitSlot)
        {
            return GetPositionOfSlot(owner, slot);
        }

        public static Vector3 GetPositionOfSlot(ObjectGuid owner, Slot slot)
        {
            return GetPositionOfSlot(owner, (uint)slot);
        }

        public static Matrix44 GetMatrixOfSlot(ObjectGuid owner, Slot slot)
        {
            Vector3 position = GetPositionOfSlot(owner, slot);
            Matrix44 transform = Objects.GetTransform(owner);
            return new Matrix44(transform.right, transform.up, transform.at, position.P4);
        }

        public static Vector3 GetForwardOfSlot(ObjectGuid owner, Slot slot)
        {
            return GetMatrixOfSlot(owner, slot).at.V3;
        }

        public static Vector3 GetUpOfSlot(ObjectGuid owner, Slot slot)
        {
            return GetMatrixOfSlot(owner, slot).up.V3;
        }

        public static Vector3 GetSideOfSlot(ObjectGuid owner, Slot slot)
        {
            return GetMatrixOfSlot(owner, slot).right.V3;
        }
    }
}
