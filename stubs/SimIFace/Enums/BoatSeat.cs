// Stand-in for the engine's BoatSeat: the seats of a boat.
namespace Sims3.SimIFace.Enums
{
    public enum BoatSeat
    {
        right = 0,
        left = 1,
        middle = 2,
        FrontLeft = 3,
        Back = 4,
        RearLeft = 5,
        Passenger = 6,
        Driver = 7,
        Captain = 8,
        Front = 9
    }
}
