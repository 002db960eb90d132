/*
 * Five statue kinds, 1 to 5, with Undefined as 0 and Count as 6, one past the last kind.
 */
namespace Sims3.Gameplay.TimeTravel
{
    public enum TimeStatueType
    {
        Undefined = 0,
        TimeKeeper = 1,
        ParentOfRobotics = 2,
        Entertainer = 3,
        Philanthropist = 4,
        Trendsetter = 5,
        Count = 6
    }
}
