// Stand-in for the engine's CASCameraLerp: how the CAS camera moves to a newly asked pose.
namespace Sims3.SimIFace.CAS
{
    public enum CASCameraLerp
    {
        None = 0,
        Smooth = 1
    }
}
