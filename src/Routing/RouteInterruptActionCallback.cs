/*
 * Callback signature that takes a Sim and the interrupted Route and returns a bool.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Routing
{
    public delegate bool RouteInterruptActionCallback(Sim sim, Route interruptedPath);
}
