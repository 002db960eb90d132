// Stand-in for the engine's ValidatePlacementDelegate: an extra check a placement search calls on each candidate spot.
namespace Sims3.SimIFace
{
    public delegate bool ValidatePlacementDelegate(float x, float y, float z, float yaw);
}
