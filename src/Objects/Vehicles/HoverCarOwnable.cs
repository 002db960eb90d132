/*
 * Abstract base joining CarOwnable with IFutureObject; only subclasses can construct it.
 */
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public abstract class HoverCarOwnable : CarOwnable, IFutureObject
    {
        protected HoverCarOwnable()
        {
        }
    }
}
