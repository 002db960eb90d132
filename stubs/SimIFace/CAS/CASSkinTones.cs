// Stand-in for the engine's CAS skin tone groups and alma maters (the school a sim's degree is from).
namespace Sims3.SimIFace.CAS
{
    public enum CASSkinTones
    {
        NoSkinTone = 0,
        kNone = NoSkinTone,
        HumanSkinTone = 1,
        Smurf = 2,
        All = 3
    }

    public enum AlmaMater
    {
        None = 0,
        Normal = 1,
        Unknown = 2
    }
}
