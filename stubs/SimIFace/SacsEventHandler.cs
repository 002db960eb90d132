// Stand-in for the engine's SacsEventHandler: a handler the gameplay registers on an animation state machine client.
namespace Sims3.SimIFace
{
    public delegate void SacsEventHandler(StateMachineClient sender, IEvent evt);
}
