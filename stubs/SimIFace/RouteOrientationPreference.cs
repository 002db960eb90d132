// Stand-in for the engine's RouteOrientationPreference: how a routing sim should face at its destination.
namespace Sims3.SimIFace
{
    public enum RouteOrientationPreference
    {
        None = 0,
        TowardsObject = 1,
        NoPreference = 2,
        PreferAnyOrientation = 3,
        Straight = 4,
        YesPreferCurrentPlus180 = 5,
        YesTowardsObject = 6,
        AwayFromObject = 7,
        TowardsDestination = 8,
        CenterPoint = 9,
        ToObject = 10,
        AgainstAgent = 11,
        DontCare = 12,
        AwayFromRouteDestination = 13,
        TowardsTarget = 14,
        KeepCenterInFront = 15,
        TowardsCone = 16,
        AwayFromGoal = 17,
        ToDestObject = 18,
        Default = 19,
        Center = 20,
        Backwards = 21,
        AcceptAnyOrientation = 22,
        TowardCenter = 23,
        AnyAngle = 24,
        Towards = 25
    }
}
