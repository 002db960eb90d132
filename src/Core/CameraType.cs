/*
 * Camera kinds numbered 0 to 3 in order; kMainCamera is the default.
 */
namespace Sims3.Gameplay.Core
{
    public enum CameraType
    {
        kMainCamera,
        kTargetCamera,
        kFlyCamera,
        kEditInGameCamera
    }
}
