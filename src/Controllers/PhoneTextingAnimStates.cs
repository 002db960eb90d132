namespace Sims3.Gameplay.Controllers
{
    // How a Sim's phone shows an incoming text: ringing for a new message that wants an answer
    // (e.g. an invitation), or the missed-call look for news of something already missed.
    public enum PhoneTextingAnimStates
    {
        Ringing,
        MissedCall
    }
}
