// Stand-in for the engine's YesOrNo: a yes/no value as tuning writes it.
namespace Sims3.SimIFace.Enums
{
    public enum YesOrNo
    {
        yes = 0,
        no = 1,
        YES = 2,
        NO = 3
    }
}
