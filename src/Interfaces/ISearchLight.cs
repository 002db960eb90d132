/*
 * Game-object interface with two parameterless calls, TurnOn and TurnOff.
 */
namespace Sims3.Gameplay.Interfaces
{
    public interface ISearchLight : IGameObject
    {
        void TurnOn();
        void TurnOff();
    }
}
