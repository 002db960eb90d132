/*
 * Three invention kinds, numbered implicitly 0 to 2, with Widget as the default.
 */
namespace Sims3.Gameplay.Skills
{
    public enum InventionType
    {
        Widget,
        Toy,
        Invention
    }
}
