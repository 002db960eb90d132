// Stand-in for the engine's Queries: finds the script objects of a type among those the engine knows, on a lot, in a room,
// or near a point, answering arrays of that type.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public static class Queries
    {
        private static Array Find(Type type, Predicate<ObjectGuid> where)
        {
            List<object> found = new List<object>();
            foreach (ITask task in ScriptProxy.AllTasks)
            {
                ScriptProxy proxy = task as ScriptProxy;
                if (proxy != null && proxy.Initialized && type.IsInstanceOfType(proxy.Target) && (where == null || where(proxy.ObjectId)))
                {
                    found.Add(proxy.Target);
                }
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                result.SetValue(found[i], i);
            }
            return result;
        }

        private static bool OnLot(ObjectGuid id, ulong lotId, int roomId)
        {
            LotLocation location = LotLocation.Invalid;
            return World.GetLotLocation(Objects.GetPosition(id), ref location) == lotId && (roomId == int.MinValue || location.mRoom == roomId);
        }

        public static Array GetObjects(Type type)
        {
            return Find(type, null);
        }

        public static Array GetObjects(Type type, ulong lotId)
        {
            return Find(type, delegate(ObjectGuid id) { return OnLot(id, lotId, int.MinValue); });
        }

        public static Array GetObjects(Type type, ulong lotId, int roomId)
        {
            return Find(type, delegate(ObjectGuid id) { return OnLot(id, lotId, roomId); });
        }

        public static Array GetObjects(Type type, Vector3 center, float radius)
        {
            return Find(type, delegate(ObjectGuid id) { return (Objects.GetPosition(id) - center).LengthSqr() <= radius * radius; });
        }

        public static Array GetGlobalObjects(Type type)
        {
            return Find(type, delegate(ObjectGuid id) { return World.GetManagerIdForObject(id) == World.GlobalObjectManagerId.Value; });
        }

        public static uint CountObjects(Type type) { return (uint)GetObjects(type).Length; }
        public static uint CountObjects(Type type, ulong lotId) { return (uint)GetObjects(type, lotId).Length; }
        public static uint CountObjects(Type type, ulong lotId, int roomId) { return (uint)GetObjects(type, lotId, roomId).Length; }
        public static uint CountObjects(Type type, Vector3 center, float radius) { return (uint)GetObjects(type, center, radius).Length; }
        public static uint CountGlobalObjects(Type type) { return (uint)GetGlobalObjects(type).Length; }

        public static Array GetSimsIntersectingFootprint(Type type, ObjectGuid owner, uint footprint, float radius)
        {
            return Find(type, delegate(ObjectGuid id) { return id != owner && World.ObjectFootprintContainsPoint(owner, footprint, Objects.GetPosition(id)); });
        }

        public static Array GetObjectsIntersectingObject(Type type, ObjectGuid owner)
        {
            BoundingBox box = Objects.GetBoundingBox(owner);
            Vector3 position = Objects.GetPosition(owner);
            return Find(type, delegate(ObjectGuid id)
            {
                Vector3 p = Objects.GetPosition(id) - position;
                return id != owner && p.x >= box.min.x && p.x <= box.max.x && p.y >= box.min.y && p.y <= box.max.y && p.z >= box.min.z && p.z <= box.max.z;
            });
        }
    }
}
