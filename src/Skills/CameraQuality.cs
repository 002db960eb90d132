namespace Sims3.Gameplay.Skills
{
    // The grade of a camera, set in each camera's tuning (CameraTuning.CameraQuality) and shown
    // by the photography screen while a photo is framed: from a basic camera up to a
    // professional one.
    public enum CameraQuality
    {
        Low,
        Medium,
        High,
        Professional
    }
}
