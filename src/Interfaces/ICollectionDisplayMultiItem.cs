/*
 * Empty marker interface; it declares nothing to implement.
 */
namespace Sims3.Gameplay.Interfaces
{
    public interface ICollectionDisplayMultiItem
    {
    }
}
