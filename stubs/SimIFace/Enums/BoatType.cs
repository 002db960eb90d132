// Stand-in for the engine's BoatType: the kinds of boats.
namespace Sims3.SimIFace.Enums
{
    public enum BoatType
    {
        PaddleBoat = 0,
        RowBoat = 1,
        SailBoat = 2,
        Speedboat = 3,
        WaterScooter = 4,
        SpeedFishingBoat = 5,
        Paddleboat = 6,
        Raft = 7,
        SpeedBoat = 8,
        Rowboat = 9,
        FishingBoat = 10,
        MotorBoat = 11,
        Kayak = 12,
        Jetski = 13,
        Houseboat = 14,
        NormalBoat = 15,
        WindsurfingBoat = 16
    }
}
