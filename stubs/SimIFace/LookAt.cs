// Stand-in for the engine's look-at tasks (LookAt, ILookAtTask): a sim's head and torso turning toward a target, kept as the settings it was given and whether it runs.
namespace Sims3.SimIFace
{
    public interface ILookAtTask
    {
        ulong TargetObjectId { get; set; }
        uint TargetSlotNameHash { get; set; }
        float RightTiltness { get; set; }
        float LookTowardsCurveRate { get; set; }
        float LookTowardsSpeed { get; set; }
        float LookAwaySpeed { get; set; }
        float AttenuatorPitch { get; set; }
        float AttenuatorYaw { get; set; }
        float TorsoThreshold { get; set; }
        float TorsoPercent { get; set; }
        int BlendInFrames { get; set; }
        void EnableIt();
        void StopIt(bool hardStop);
    }

    public static class LookAt
    {
        private sealed class LookAtTask : ILookAtTask
        {
            public ObjectGuid Owner;
            public int Priority;
            public LookAtJointFilter JointFilter;
            public bool HardStopped;

            public ulong TargetObjectId { get; set; }
            public uint TargetSlotNameHash { get; set; }
            public float RightTiltness { get; set; }
            public float LookTowardsCurveRate { get; set; }
            public float LookTowardsSpeed { get; set; }
            public float LookAwaySpeed { get; set; }
            public float AttenuatorPitch { get; set; }
            public float AttenuatorYaw { get; set; }
            public float TorsoThreshold { get; set; }
            public float TorsoPercent { get; set; }
            public int BlendInFrames { get; set; }
            public bool Enabled { get; private set; }

            public void EnableIt()
            {
                // In this stub, enabling and stopping only record flags and settings; no head, eye
                // or torso joint is turned, whereas the engine's look-at task animates the sim
                // toward its target.
                Enabled = true;
                HardStopped = false;
            }

            // A soft stop lets the head blend back; either way the task no longer runs.
            public void StopIt(bool hardStop)
            {
                Enabled = false;
                HardStopped = hardStop;
            }
        }

        public static ILookAtTask CreateLookAtTask(IScriptProxy owner, int priority, LookAtJointFilter jointFilter)
        {
            LookAtTask task = new LookAtTask();
            task.Owner = owner != null ? owner.ObjectId : ObjectGuid.InvalidObjectGuid;
            task.Priority = priority;
            task.JointFilter = jointFilter;
            return task;
        }
    }
}
