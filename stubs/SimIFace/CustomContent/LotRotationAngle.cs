// Stand-in for the engine's LotRotationAngle and LotPosition: how exported lot contents are turned and placed when imported.
namespace Sims3.SimIFace.CustomContent
{
    public enum LotRotationAngle
    {
        Default = 0,
        Deg000 = 1,
        Rotated0 = Deg000,
        Deg090 = 2,
        Deg180 = 3,
        Deg270 = 4,
        Wizard = 5,
        Invalid = -1
    }

    public enum LotPosition
    {
        Default = 0,
        Unknown = -1
    }
}
