namespace Sims3.Gameplay.Interfaces
{
    // Marks a container whose contents sit inside another container, so carrying treats a child of it as nested.
    public interface INestedContainment
    {
    }
}
