// Stand-in for the engine's CAS VoiceVariationType: which of the voices of a sim's age the sim speaks with.
namespace Sims3.SimIFace.CAS
{
    public enum VoiceVariationType
    {
        None = 0,
        Voice1 = 1,
        Voice2 = 2,
        Voice3 = 3,
        Voice4 = 4
    }
}
