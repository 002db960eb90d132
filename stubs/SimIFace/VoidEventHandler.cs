// Stand-in for the engine's VoidEventHandler: a handler that takes and returns nothing.
namespace Sims3.SimIFace
{
    public delegate void VoidEventHandler();
}
