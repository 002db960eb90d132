// Stand-in for the engine's MotionFlags: the camera motions the player holds (CameraController.SetMotion sets or clears them).
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum MotionFlags : uint
    {
        None = 0u,
        Forward = 1u << 0,
        Backward = 1u << 1,
        Left = 1u << 2,
        Right = 1u << 3,
        Up = 1u << 4,
        Down = 1u << 5,
        RotateLeft = 1u << 6,
        RotateRight = 1u << 7,
        ZoomIn = 1u << 8,
        ZoomOut = 1u << 9
    }
}
