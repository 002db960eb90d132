/*
 * Empty interface joining IGameObject and IBandInstrument, adding no members of its own.
 */
namespace Sims3.Gameplay.Interfaces
{
    public interface ILaserHarp : IGameObject, IBandInstrument
    {
    }
}
