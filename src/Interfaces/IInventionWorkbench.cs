namespace Sims3.Gameplay.Interfaces
{
    // Marks an invention workbench.
    public interface IInventionWorkbench : IGameObject
    {
    }
}
