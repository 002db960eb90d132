// Stand-in for the engine's video recorder: its settings and status. The stand-in captures nothing: a recording that is
// started ends at once with an empty video under a new key, and a snapshot is a key made from the snapshot name.
namespace Sims3.SimIFace.VideoRecording
{
    public enum Status
    {
        Stopped,
        Recording,
        Error
    }

    public enum Quality
    {
        Low,
        Medium,
        High,
        Ultra
    }

    public enum FrameSize
    {
        a128_x_128,
        a320_x_240,
        a640_x_480,
        a1280_x_720
    }

    public class Settings
    {
        public bool RecordToDatabase;
        public Quality Quality = Quality.Medium;
        public FrameSize FrameSize = FrameSize.a640_x_480;
        public bool AudioEnabled;
    }

    public static class VideoRecorder
    {
        public delegate void StatusChangedHandler();

        public static event StatusChangedHandler StatusChanged;

        public static Settings Settings = new Settings();
        public static string SnapshotFileName = "Snapshot";
        private static Status sStatus = Status.Stopped;
        private static ResourceKey sLastVideoKey = ResourceKey.kInvalidResourceKey;
        private static int sCount;

        public static Status Status
        {
            get { return sStatus; }
        }

        public static ResourceKey LastVideoKey
        {
            get { return sLastVideoKey; }
        }

        public static void Start()
        {
            // StatusChanged fires twice before Start returns, once for Recording and once for
            // Stopped. A later Stop fires nothing because the status is already Stopped, so a
            // listener never sees a recording that is still in progress, unlike the engine's
            // recorder, which records until it is stopped.
            SetStatus(Status.Recording);
            sLastVideoKey = new ResourceKey(ResourceUtils.HashString64("Video_" + ++sCount), ResourceUtils.HashString32("ResourceType:Video"), 0u);
            SetStatus(Status.Stopped);
        }

        public static void Stop()
        {
            SetStatus(Status.Stopped);
        }

        public static ResourceKey TakeSnapshot()
        {
            sLastVideoKey = ResourceKey.CreatePNGKey(SnapshotFileName + "_" + ++sCount, 0u);
            return sLastVideoKey;
        }

        private static void SetStatus(Status status)
        {
            if (sStatus != status)
            {
                sStatus = status;
                if (StatusChanged != null)
                {
                    StatusChanged();
                }
            }
        }
    }
}
