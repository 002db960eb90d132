// Stand-in for the engine's AnimationUtil and ClipInfo: the clips active on an object, its rig, and whether its clips may be interrupted.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public struct ClipInfo
    {
        public string mName;
        public ResourceKey mKey;
        public uint mPriority;
        public bool mLooping;
    }

    public static class AnimationUtil
    {
        public sealed class ActiveClips
        {
            private readonly List<ClipInfo> mClips;

            public ActiveClips(List<ClipInfo> clips)
            {
                mClips = new List<ClipInfo>(clips);
            }

            public uint Count
            {
                get { return (uint)mClips.Count; }
            }

            public ClipInfo this[uint index]
            {
                get { return mClips[(int)index]; }
            }

            // Two snapshots are equal when they hold the same clips in the same order.
            public static bool operator ==(ActiveClips a, ActiveClips b)
            {
                if (ReferenceEquals(a, b))
                {
                    return true;
                }
                if (ReferenceEquals(a, null) || ReferenceEquals(b, null) || a.mClips.Count != b.mClips.Count)
                {
                    return false;
                }
                for (int i = 0; i < a.mClips.Count; i++)
                {
                    if (!a.mClips[i].Equals(b.mClips[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            public static bool operator !=(ActiveClips a, ActiveClips b)
            {
                return !(a == b);
            }

            public override bool Equals(object obj)
            {
                return this == (obj as ActiveClips);
            }

            public override int GetHashCode()
            {
                int hash = mClips.Count;
                foreach (ClipInfo clip in mClips)
                {
                    hash = hash * 31 + (clip.mName != null ? clip.mName.GetHashCode() : 0);
                }
                return hash;
            }
        }

        private static readonly Dictionary<ulong, uint> sUninterruptible = new Dictionary<ulong, uint>();

        public static ActiveClips GetActiveClips(ObjectGuid obj)
        {
            Animation.State state = Animation.Find(obj);
            return new ActiveClips(state != null ? state.Clips : new List<ClipInfo>());
        }

        public static void SetRig(ObjectGuid obj, ResourceKey rig)
        {
            Animation.Get(obj).Rig = rig;
        }

        public static void SetRig(IHasScriptProxy obj, ResourceKey rig)
        {
            if (obj != null && obj.Proxy != null)
            {
                SetRig(obj.Proxy.ObjectId, rig);
            }
        }

        public static void StopAllAnimation(IHasScriptProxy obj)
        {
            if (obj != null && obj.Proxy != null)
            {
                Animation.StopAllAnimation(obj.Proxy.ObjectId);
            }
        }

        // Clips at or below the priority stay uninterruptible until allowed again.
        public static void SetClipInterruptible(IHasScriptProxy obj, AnimationPriority priority, bool interruptible)
        {
            if (obj == null || obj.Proxy == null)
            {
                return;
            }
            ulong id = obj.Proxy.ObjectId.Value;
            if (interruptible)
            {
                sUninterruptible.Remove(id);
            }
            else
            {
                sUninterruptible[id] = (uint)priority;
            }
        }

        public static bool IsClipInterruptible(ObjectGuid obj, uint priority)
        {
            uint limit;
            return !sUninterruptible.TryGetValue(obj.Value, out limit) || priority > limit;
        }
    }
}
