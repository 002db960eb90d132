// Stand-in for the engine's PathNodeType: the kinds of path nodes.
namespace Sims3.SimIFace
{
    public enum PathNodeType
    {
        VehicleDrivePath = 0,
        DrivePath = 1,
        PondBoatPath = 2,
        RabbitHoleConstraint = 3
    }
}
