/*
 * Empty marker parameters; RabbitHoleDoorJig destroys itself when it is created without them.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    public class DoorJigParams : Simulator.ObjectInitParameters
    {

    }
}
