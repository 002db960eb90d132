// Stand-in for the engine's Objects: the transform and display state of each world object, by ObjectGuid. The stand-in's ground is flat at height 0, so an object's height above the floor is its y.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public static class Objects
    {
        private sealed class State
        {
            public Vector3 Position = Vector3.Zero;
            public Vector3 Forward = Vector3.UnitZ;
            public bool DropShadow = true;
            public bool VisibleForLOS = true;
            public bool InValidSpatialConfiguration = true;

            public State Copy()
            {
                return (State)MemberwiseClone();
            }
        }

        private static readonly Dictionary<ulong, State> sStates = new Dictionary<ulong, State>();

        public static bool IsValid(ObjectGuid id)
        {
            return id.IsValid && (ScriptProxy.FindPreInit(id) != null || sStates.ContainsKey(id.Value));
        }

        public static void Remove(ObjectGuid id)
        {
            sStates.Remove(id.Value);
        }

        internal static Dictionary<ulong, object> Save(IEnumerable<ulong> ids)
        {
            Dictionary<ulong, object> saved = new Dictionary<ulong, object>();
            foreach (ulong id in ids)
            {
                State state;
                if (sStates.TryGetValue(id, out state))
                {
                    saved[id] = state.Copy();
                }
            }
            return saved;
        }

        internal static void Load(Dictionary<ulong, object> saved)
        {
            foreach (KeyValuePair<ulong, object> entry in saved)
            {
                sStates[entry.Key] = ((State)entry.Value).Copy();
            }
        }

        public static Vector3 GetPosition(ObjectGuid id)
        {
            State state = Find(id);
            return state != null ? state.Position : Vector3.Invalid;
        }

        public static Vector3 GetDisplayPosition(ObjectGuid id)
        {
            return GetPosition(id);
        }

        public static void SetPosition(ObjectGuid id, Vector3 position)
        {
            State state = Get(id);
            if (state != null)
            {
                Vector3 previous = state.Position;
                state.Position = position;
                World.OnObjectMoved(id, previous, position);
            }
        }

        public static Vector3 GetForward(ObjectGuid id)
        {
            State state = Find(id);
            return state != null ? state.Forward : Vector3.UnitZ;
        }

        public static void SetForward(ObjectGuid id, Vector3 forward)
        {
            State state = Get(id);
            if (state != null && forward.LengthSqr() > 0f)
            {
                forward.Normalize();
                state.Forward = forward;
            }
        }

        // The angle turns the object about the up axis, from +z towards +x.
        public static void SetRotation(ObjectGuid id, float angle)
        {
            SetForward(id, new Vector3((float)Math.Sin(angle), 0f, (float)Math.Cos(angle)));
        }

        public static Matrix44 GetTransform(ObjectGuid id)
        {
            Vector3 forward = GetForward(id);
            Vector3 right = Vector3.CrossProduct(Vector3.UnitY, forward);
            right.Normalize();
            Vector3 up = Vector3.CrossProduct(forward, right);
            return new Matrix44(right.V4, up.V4, forward.V4, GetPosition(id).P4);
        }

        public static void SetTransform(ObjectGuid id, Matrix44 transform)
        {
            SetPosition(id, transform.pos.V3);
            SetForward(id, transform.at.V3);
        }

        public static float GetHeightAboveFloor(ObjectGuid id)
        {
            State state = Find(id);
            return state != null ? state.Position.y : 0f;
        }

        // Objects have no meshes here, so an object's box, in its own space, is its origin.
        public static BoundingBox GetBoundingBox(ObjectGuid id)
        {
            return new BoundingBox(Vector3.Zero, Vector3.Zero);
        }

        public static void EnableDropShadow(ObjectGuid id, bool enable)
        {
            State state = Get(id);
            if (state != null)
            {
                state.DropShadow = enable;
            }
        }

        public static void SetVisibleForLOS(ObjectGuid id, bool visible)
        {
            State state = Get(id);
            if (state != null)
            {
                state.VisibleForLOS = visible;
            }
        }

        public static bool IsVisibleForLOS(ObjectGuid id)
        {
            State state = Find(id);
            return state != null && state.VisibleForLOS;
        }

        public static void DoPreLeavingValidSpatialConfiguration(ObjectGuid id)
        {
            State state = Get(id);
            if (state != null)
            {
                state.InValidSpatialConfiguration = false;
            }
        }

        public static void DoPostReachingValidSpatialConfiguration(ObjectGuid id)
        {
            State state = Get(id);
            if (state != null)
            {
                state.InValidSpatialConfiguration = true;
            }
        }

        private static State Find(ObjectGuid id)
        {
            State state;
            if (sStates.TryGetValue(id.Value, out state))
            {
                return state;
            }
            return Get(id);
        }

        // An object the simulator knows gets its transform entry on first use.
        private static State Get(ObjectGuid id)
        {
            State state;
            if (!sStates.TryGetValue(id.Value, out state))
            {
                if (!id.IsValid || ScriptProxy.FindPreInit(id) == null)
                {
                    return null;
                }
                state = new State();
                // A new object stands where its creation put it.
                Simulator.ObjectInitParameters init = Simulator.GetObjectInitParameters(id);
                if (init != null)
                {
                    state.Position = init.CreateAtPosition;
                    state.Forward = init.CreateFacing;
                }
                sStates[id.Value] = state;
            }
            return state;
        }
    }
}
