/*
 * Phone call aimed at one Sim, given at construction and returned as TargetSim.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Controllers;

public abstract class SimPhoneCall : PhoneCall
{
    Sim mSim;

    public override Sim TargetSim => mSim;

    protected SimPhoneCall()
    {
    }

    public SimPhoneCall(Sim sim) => mSim = sim;
}
