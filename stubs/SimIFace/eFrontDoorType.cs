// Stand-in for the engine's eFrontDoorType: which of a lot's front doors is meant (the one set by the player, computed, any...).
namespace Sims3.SimIFace
{
    public enum eFrontDoorType
    {
        All = 0,
        Any = 1,
        AutoUseExclusively = 2,
        Calculated = 3,
        Default = 4,
        Main = 5,
        Override = 6,
        Player = 7,
        User = 8,
        UserIfPossible = 9,
        kAll = 10,
        kDefault = 11,
        kDefaultFrontDoor = 12,
        kFormalOnly = 13,
        kNormal = 14
    }
}
