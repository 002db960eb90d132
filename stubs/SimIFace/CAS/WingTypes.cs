// Stand-in for the engine's CAS WingTypes: the wing models a fairy can wear.
namespace Sims3.SimIFace.CAS
{
    public enum WingTypes
    {
        None = 0,
        MaxWingFx = 1,
        Type1 = 2,
        Default = 3,
        Type6 = 4
    }
}
