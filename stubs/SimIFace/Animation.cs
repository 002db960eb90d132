// Stand-in for the engine's Animation: per object, the clips and poses the gameplay asked to play and the animation modes it switched; clips are known by the hash of their names, and a clip exists once the host has added it.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public static class Animation
    {
        internal sealed class State
        {
            public List<ClipInfo> Clips = new List<ClipInfo>();
            public bool Forced;
            public bool LookAtsHidden;
            public bool ScubaDiving;
            public bool LargeAnimalEvalNode;
            public bool ForceDiscontinuousOnParenting = true;
            public bool TransformController;
            public ResourceKey Rig;
            public Dictionary<string, Vector3> Bones = new Dictionary<string, Vector3>();
            public Dictionary<uint, uint> RandomControllers = new Dictionary<uint, uint>();
        }

        private static readonly Dictionary<ulong, State> sStates = new Dictionary<ulong, State>();
        private static readonly HashSet<ulong> sClips = new HashSet<ulong>();
        private static uint sNextController = 1u;

        public static void AddClip(string name)
        {
            sClips.Add(GetClipInstanceId(name));
        }

        public static ulong GetClipInstanceId(string name)
        {
            return ResourceUtils.HashString32(name);
        }

        // The age variant of a clip is chosen when it plays, so the id is the clip name's for every age.
        public static uint GetClipInstanceIdForAges(string name, uint ages, uint flags)
        {
            return ResourceUtils.HashString32(name);
        }

        public static bool ClipExists(ulong clipId)
        {
            return sClips.Contains(clipId);
        }

        public static bool ClipExists(ulong clipId, uint groupId)
        {
            return sClips.Contains(clipId);
        }

        public static bool ClipExists(string name, ProductVersion version)
        {
            return sClips.Contains(GetClipInstanceId(name));
        }

        public static void PlayAnimation(ObjectGuid obj, uint priority, ResourceKey clip)
        {
            Play(obj, priority, clip, false);
        }

        public static void PlayAnimation(ObjectGuid obj, uint priority, ResourceKey clip, float speed, bool allowOrphan)
        {
            Play(obj, priority, clip, false);
        }

        public static void PlayProcedurallyMotionAccumulatedAnimation(ObjectGuid obj, uint priority, ResourceKey clip, Vector3 start, Vector3 end)
        {
            Play(obj, priority, clip, false);
            Objects.SetPosition(obj, end);
        }

        public static void StartPose(ObjectGuid obj, uint priority, ResourceKey pose)
        {
            Play(obj, priority, pose, true);
        }

        // Clips carry no motion here, so a clip moves its object by nothing.
        public static Vector3 MeasureControllerDistanceTravelled(ObjectGuid obj, ResourceKey clip)
        {
            return Vector3.Zero;
        }

        public static void StopAllAnimation(ObjectGuid obj)
        {
            State state = Find(obj);
            if (state != null)
            {
                state.Clips.Clear();
                state.RandomControllers.Clear();
            }
        }

        public static void ForceAnimation(ObjectGuid obj, bool force)
        {
            Get(obj).Forced = force;
        }

        public static void SetLookAtsHidden(ObjectGuid obj, bool hidden)
        {
            Get(obj).LookAtsHidden = hidden;
        }

        public static void EnableScubaDivingMode(ObjectGuid obj, bool mermaid)
        {
            Get(obj).ScubaDiving = true;
        }

        public static void DisableScubaDivingMode(ObjectGuid obj, bool mermaid)
        {
            Get(obj).ScubaDiving = false;
        }

        public static void EnableLargeAnimalEvalNode(ObjectGuid obj)
        {
            Get(obj).LargeAnimalEvalNode = true;
        }

        public static void DisableLargeAnimalEvalNode(ObjectGuid obj)
        {
            Get(obj).LargeAnimalEvalNode = false;
        }

        public static void DisableForceDiscontinuousOnParenting(ObjectGuid obj)
        {
            Get(obj).ForceDiscontinuousOnParenting = false;
        }

        public static void CreateTransformController(ObjectGuid obj)
        {
            Get(obj).TransformController = true;
        }

        public static void SetBonePosition(ObjectGuid obj, string bone, Vector3 position, float blendTime)
        {
            Get(obj).Bones[bone] = position;
        }

        public static uint StartRandomClipController(ObjectGuid obj, uint priority, float blendTime, ResourceKey trackMask, ResourceKey[] clips, float[] chances, float[] repeats)
        {
            uint id = sNextController++;
            Get(obj).RandomControllers[id] = priority;
            return id;
        }

        public static void StopRandomClipController(ObjectGuid obj, uint priority, uint controllerId)
        {
            State state = Find(obj);
            if (state != null)
            {
                state.RandomControllers.Remove(controllerId);
            }
        }

        internal static State Find(ObjectGuid obj)
        {
            State state;
            return sStates.TryGetValue(obj.Value, out state) ? state : null;
        }

        internal static State Get(ObjectGuid obj)
        {
            State state = Find(obj);
            if (state == null)
            {
                state = new State();
                sStates[obj.Value] = state;
            }
            return state;
        }

        // A new clip replaces the ones of the same or lower priority, as a higher-priority track would.
        private static void Play(ObjectGuid obj, uint priority, ResourceKey clip, bool loop)
        {
            State state = Get(obj);
            state.Clips.RemoveAll(delegate(ClipInfo c) { return c.mPriority <= priority; });
            ClipInfo info = new ClipInfo();
            info.mName = ResourceUtils.UnHash(clip.InstanceId);
            info.mKey = clip;
            info.mPriority = priority;
            info.mLooping = loop;
            state.Clips.Add(info);
        }
    }
}
