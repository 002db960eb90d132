/*
 * Extends IGameObject and IBandInstrument and adds no members itself.
 */
namespace Sims3.Gameplay.Interfaces
{
    public interface IBassGuitar : IGameObject, IBandInstrument
    {
    }
}
