/*
 * Three blog kinds, 0 to 2; Total is their count (3), and None comes after it at 4.
 */
namespace Sims3.Gameplay.Skills
{
    public enum BlogAppTypes
    {
        Personal = 0,
        Reviewer = 1,
        News = 2,
        Total = 3,
        None = 4
    }
}
