/*
 * Byte-backed competition levels (0 to 2) and competition kinds (0 to 2), numbered in declaration
 * order.
 */
namespace Sims3.Gameplay.Skills
{
    public enum CompetitionLevel : byte
    {
        Beginner = 0,
        Advanced,
        International
    }

    public enum CompetitionType : byte
    {
        Racing = 0,
        Jumping,
        CrossCountry,
    }
}
