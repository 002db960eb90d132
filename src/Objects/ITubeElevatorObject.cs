/*
 * This is an empty marker interface: implementing it only tags an IGameObject with this type.
 */
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Objects
{
    public interface ITubeElevatorObject : IGameObject
    {
    }
}
